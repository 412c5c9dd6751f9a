using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ISolumLabelHistoryRepository
    {
        Task<int> AddAsync(SolumLabelHistoryModel history);
        /// <summary>
        /// limit defaults to 50 when the caller leaves it out.
        /// </summary>
        Task<List<SolumLabelHistoryModel>> GetByLabelCodeAsync(string labelCode, int limit = 50);
        Task<List<SolumLabelHistoryModel>> GetByLabelCodeAndDateRangeAsync(string labelCode, DateTime startDate, DateTime endDate);
        Task<SolumLabelHistoryModel?> GetByIdAsync(int id);
        Task<int> DeleteOlderThanAsync(DateTime beforeDate);
        /// <summary>
        /// operationType defaults to null in both methods that take it, so callers may omit it.
        /// </summary>
        Task<int> CountSuccessfulOperationsAsync(string labelCode, SolumOperationType? operationType = null);
        Task<SolumLabelHistoryModel?> GetLastOperationAsync(string labelCode, SolumOperationType? operationType = null);
    }
}
