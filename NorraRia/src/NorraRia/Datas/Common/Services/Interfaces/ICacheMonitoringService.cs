using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ICacheMonitoringService
    {
        Task<CacheStatistics> GetCacheStatisticsAsync();
        Task<Dictionary<string, int>> GetActiveUsersPerRecordSetAsync();
        Task<CacheHitRatio> GetCacheHitRatioAsync();
        Task<StorageMetrics> GetStorageMetricsAsync();
        Task<List<CacheAlert>> AlertOnThresholdAsync();
        /// <summary>
        /// The only synchronous member; every other member here returns a Task.
        /// </summary>
        void RecordRequest(string recordSetId, bool isHit);
    }
}
