using Microsoft.Data.SqlClient;
using NorraRia.Datas.Configuration.Implementations;

namespace NorraRia.Datas.Configuration.Interfaces
{
    /// <summary>
    /// Taken from the public members of UpdateDatabaseStructure.
    /// </summary>
    public interface IUpdateDatabaseStructure
    {
        /// <summary>
        /// The caller passes the connection. The helpers these methods use neither open nor close
        /// it.
        /// </summary>
        Task CreateAITrackingTablesAsync(SqlConnection connection);
        Task AddDeploymentColumnsToComputersAsync(SqlConnection connection);
        Task AddEligibilityColumnsToComputersAsync(SqlConnection connection);
    }
}
