using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Implementations;

namespace NorraRia.Datas.Databases.Users.Interfaces
{
    /// <summary>
    /// Taken from the public members of LogsRepository.
    /// </summary>
    public interface ILogsRepository
    {
        Task<List<QuaviZo.sources.logs>> GetLogsAsync(int id, int type, int mode, DateTime startDate, DateTime endDate, string idList);
        Task<int> InsertLogAsync(QuaviZo.sources.logs log);
        /// <summary>
        /// DeleteLogsAsync takes the same id, type and mode as GetLogsAsync, but no date range or
        /// idList.
        /// </summary>
        Task<bool> DeleteLogsAsync(int id, int type, int mode);
        Task<bool> DeleteAllUserLogsAsync(int userId);
        Task<bool> CleanupLogsAsync();
    }
}
