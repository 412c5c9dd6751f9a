using NorraRia.Datas.Common.Services.Implementations.RSS;

namespace NorraRia.Datas.Databases.RSS.Interfaces
{
    /// <summary>
    /// The rss.app request slots shared by all NorraRia processes (DistributedRssAppRateLimiter):
    /// a slot is taken when the last request of any process is older than the minimum delay.
    /// No table or implementation in the repository yet.
    /// </summary>
    public interface IRssAppRateLimiterRepository
    {
        Task<bool> TryAcquireSlotAsync(string processId, string operationName, double minimumDelayMs);
        Task<RateLimiterStats> GetStatsAsync();
        Task<bool> ForceCleanupAsync();
    }
}
