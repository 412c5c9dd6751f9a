/*
 * Spaces out calls to the RSS.app service so that requests are at least 1100 ms apart, both within
 * one instance and across processes. ExecuteWithRateLimitAsync first takes a local one-slot
 * semaphore. It then polls the repository for a shared slot tagged with this instance's process
 * id, runs the caller's operation while still holding the semaphore, and retries failures after a
 * growing delay. Slot bookkeeping lives behind IRssAppRateLimiterRepository. GetStatsAsync and
 * ForceCleanupAsync expose it and turn repository exceptions into an unhealthy stats object or
 * false.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using NorraRia.Datas.Databases.RSS.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    public class DistributedRssAppRateLimiter
    {
        private readonly ILogger<DistributedRssAppRateLimiter> _logger;
        private readonly IRssAppRateLimiterRepository _repository;
        /// <summary>
        /// Computed once at construction from the machine name, the process id and the constructing
        /// thread's managed id, for example "HOST-4242-1"; every slot request from this instance
        /// carries this same value.
        /// </summary>
        private readonly string _processId;
        /// <summary>
        /// Initial and maximum count of 1, so only one ExecuteWithRateLimitAsync call per instance
        /// runs its operation at a time while the others queue here.
        /// </summary>
        private readonly SemaphoreSlim _localSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Passed to the repository as 1100.0 milliseconds; RateLimiterStats.MinimumDelayMs holds
        /// the same figure separately, so changing only one makes the stats disagree with the
        /// limiter.
        /// </summary>
        private readonly TimeSpan _minimumDelay = TimeSpan.FromMilliseconds(1100);

        public DistributedRssAppRateLimiter(
            IRssAppRateLimiterRepository repository,
            ILogger<DistributedRssAppRateLimiter> logger)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _processId = $"{Environment.MachineName}-{Environment.ProcessId}-{Thread.CurrentThread.ManagedThreadId}";
        }

        public async Task<T> ExecuteWithRateLimitAsync<T>(
            Func<Task<T>> operation,
            string operationName = "RSS.app request",
            Func<Exception, Task> onError = null,
            int maxRetries = 1)
        {
            int retryCount = 0;

            // The catch filter below retries only the first maxRetries - 1 failures, so the last
            // failure propagates unchanged. With maxRetries = 3, failures one and two are retried
            // and the third exception reaches the caller; with the default of 1 nothing is caught.
            // The closing InvalidOperationException is reached only when maxRetries is zero or
            // less, because then the loop never runs.
            while (retryCount < maxRetries)
            {
                try
                {
                    // The timeout exception is thrown before the inner try, so Release is never
                    // called for a wait that did not acquire; the retry filter still catches it
                    // like any other failure.
                    bool acquired = await _localSemaphore.WaitAsync(TimeSpan.FromSeconds(30));
                    if (!acquired)
                    {
                        throw new TimeoutException("Failed to acquire local semaphore within 30 seconds");
                    }

                    try
                    {
                        // The local semaphore stays held through both the distributed wait and the
                        // operation, so a slow operation also delays every other caller of this
                        // instance.
                        await WaitForDistributedSlotAsync(operationName);
                        return await operation();
                    }
                    finally
                    {
                        _localSemaphore.Release();
                    }
                }
                catch (Exception ex) when (retryCount < maxRetries - 1)
                {
                    retryCount++;
                    _logger?.LogWarning("[DISTRIBUTED_RSS_LIMITER] Retry {Retry}/{MaxRetries} for {Operation}: {Error}", 
                        retryCount, maxRetries, operationName, ex.Message);
                    
                    if (onError != null)
                    {
                        await onError(ex);
                    }
                    
                    // Linear back-off: 1000 ms after the first failure, 2000 ms after the second,
                    // and so on; onError has already run before the delay starts.
                    await Task.Delay(1000 * retryCount);
                }
            }

            throw new InvalidOperationException($"Max retries ({maxRetries}) exceeded for operation: {operationName}");
        }

        public async Task<RateLimiterStats> GetStatsAsync()
        {
            try
            {
                return await _repository.GetStatsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[DISTRIBUTED_RSS_LIMITER] Error getting stats");
                // Failure is reported as data instead of being thrown; with IsHealthy false,
                // StatusDescription shows this error message.
                return new RateLimiterStats { IsHealthy = false, ErrorMessage = ex.Message };
            }
        }

        public async Task<bool> ForceCleanupAsync()
        {
            try
            {
                return await _repository.ForceCleanupAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[DISTRIBUTED_RSS_LIMITER] Error during force cleanup");
                return false;
            }
        }

        /// <summary>
        /// Polls TryAcquireSlotAsync every 500 ms for up to two minutes, which is roughly 240
        /// attempts plus the time each call takes. If none succeeds, it asks the repository for a
        /// forced cleanup. Only when that reports true does it make one final attempt; otherwise it
        /// throws TimeoutException, which the caller's retry filter may catch.
        /// </summary>
        private async Task WaitForDistributedSlotAsync(string operationName)
        {
            var startTime = DateTime.UtcNow;
            var maxWaitTime = TimeSpan.FromMinutes(2);
            
            while (DateTime.UtcNow - startTime < maxWaitTime)
            {
                if (await _repository.TryAcquireSlotAsync(_processId, operationName, _minimumDelay.TotalMilliseconds))
                {
                    _logger.LogDebug("[DISTRIBUTED_RSS_LIMITER] Lock acquired for {Operation}", operationName);
                    return;
                }

                _logger.LogDebug("[DISTRIBUTED_RSS_LIMITER] Waiting for RSS.app slot (operation: {Operation})", operationName);
                await Task.Delay(500);
            }

            _logger.LogWarning("[DISTRIBUTED_RSS_LIMITER] Timeout waiting for slot, forcing cleanup for {Operation}", operationName);
            
            if (await _repository.ForceCleanupAsync())
            {
                if (await _repository.TryAcquireSlotAsync(_processId, operationName, _minimumDelay.TotalMilliseconds))
                {
                    _logger.LogInformation("[DISTRIBUTED_RSS_LIMITER] Lock acquired after cleanup for {Operation}", operationName);
                    return;
                }
            }

            throw new TimeoutException($"Failed to acquire distributed lock within {maxWaitTime.TotalMinutes} minutes for operation: {operationName}");
        }
    }

    /// <summary>
    /// Snapshot filled by the repository or, on failure, by GetStatsAsync; the three computed
    /// properties derive display values from the stored ones.
    /// </summary>
    public class RateLimiterStats
    {
        public bool IsHealthy { get; set; }
        public string ErrorMessage { get; set; }
        public int ActiveEntries { get; set; }
        public int ActiveProcesses { get; set; }
        public DateTime? LastRequest { get; set; }
        public TimeSpan? TimeSinceLastRequest { get; set; }
        public bool CanMakeRequest { get; set; }
        public double MinimumDelayMs => 1100;
        /// <summary>
        /// Remaining wait before the next allowed request. With TimeSinceLastRequest at 400 ms and
        /// CanMakeRequest false, the result is 1100 - 400 = 700. Past 1100 ms, Max clamps it to 0.
        /// It is also 0 when a request may be made or no last request is known.
        /// </summary>
        public double TimeUntilNextRequestMs => TimeSinceLastRequest.HasValue && !CanMakeRequest
            ? Math.Max(0, MinimumDelayMs - TimeSinceLastRequest.Value.TotalMilliseconds)
            : 0;
        /// <summary>
        /// French status text: ready when a request can be made, otherwise the remaining
        /// milliseconds with no decimals, and the error message when unhealthy.
        /// </summary>
        public string StatusDescription => IsHealthy
            ? CanMakeRequest
                ? "✅ Prêt - Peut faire une requête"
                : $"⏳ En attente - {TimeUntilNextRequestMs:F0}ms restantes"
            : $"❌ Erreur: {ErrorMessage}";
    }
}
