/*
 * Reports on the RecordSet cache by combining three sources: hit and miss counters kept in memory,
 * the active and expired RecordSet lists from the cache repository, and the size and free space of
 * the drive holding the cache folder. RecordRequest feeds the counters. They are static and
 * guarded by one lock, so every instance of the service reads and writes the same totals.
 * GetCacheStatisticsAsync and GetCacheHitRatioAsync turn those totals into percentages, and
 * GetStorageMetricsAsync reads the drive. AlertOnThresholdAsync calls the storage and statistics
 * methods plus the repository and turns values past fixed limits into alerts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations;

/// <summary>
/// Service for monitoring RecordSet cache usage, performance, and storage metrics
/// </summary>
public class CacheMonitoringService : ICacheMonitoringService
{
    /// <summary>
    /// Source of the active and expired RecordSet lists; each call fetches fresh lists and this
    /// class keeps none of them between calls.
    /// </summary>
    private readonly IRecordsetCacheRepository _cacheRepository;
    private readonly ITVToolsConfiguration _configuration;
    private readonly ILogger<CacheMonitoringService> _logger;
    /// <summary>
    /// Folder named RecordSetCache under the media directory; only its path root is used, to choose
    /// the drive measured by GetStorageMetricsAsync.
    /// </summary>
    private readonly string _cacheBasePath;
    
    // In-memory cache statistics tracking
    private static readonly Dictionary<string, int> _requestCount = new();
    /// <summary>
    /// Per-RecordSet hit counts, keyed like _requestCount; RecordRequest adds a key to both
    /// dictionaries together and bumps a hit only alongside a request, so a hit count never exceeds
    /// the request count for the same key.
    /// </summary>
    private static readonly Dictionary<string, int> _hitCount = new();
    /// <summary>
    /// One lock covers both dictionaries, so a reader summing them sees requests and hits from the
    /// same moment.
    /// </summary>
    private static readonly object _statsLock = new();

    /// <summary>
    /// Null dependencies are rejected at construction rather than failing on first use.
    /// </summary>
    public CacheMonitoringService(
        IRecordsetCacheRepository cacheRepository,
        ITVToolsConfiguration configuration,
        ILogger<CacheMonitoringService> logger)
    {
        _cacheRepository = cacheRepository ?? throw new ArgumentNullException(nameof(cacheRepository));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // When MediasDir is null the fixed fallback folder is used instead.
        _cacheBasePath = Path.Combine(configuration.MediasDir ?? @"C:\TVTools\Cache", "RecordSetCache");
    }

    /// <summary>
    /// Builds a snapshot from the counters and the repository. It sets an average response time of
    /// 50 ms when the hit rate is above 50 and 500 ms otherwise, so exactly 50% gives 500 ms; media
    /// file count and cache size stay at zero. Errors are logged and rethrown.
    /// </summary>
    public async Task<CacheStatistics> GetCacheStatisticsAsync()
    {
        try
        {
            var stats = new CacheStatistics
            {
                Timestamp = DateTime.Now,
                RecordSetsByType = new Dictionary<string, int>(),
                CacheSizeByType = new Dictionary<string, long>()
            };

            // Get basic statistics
            var totalRequests = 0;
            var totalHits = 0;
            lock (_statsLock)
            {
                // Sums across every RecordSet key; both totals are read under the lock so a
                // concurrent RecordRequest cannot land between the two reads.
                totalRequests = _requestCount.Values.Sum();
                totalHits = _hitCount.Values.Sum();
                var totalMisses = totalRequests - totalHits;
                
                // Example: 3 hits out of 4 requests gives a hit rate of 75 and a miss rate of 25.
                // With no requests both are 0 instead of dividing by zero, which the alert check
                // later reads as a low hit rate.
                stats.CacheHitRate = totalRequests > 0 ? (double)totalHits / totalRequests * 100 : 0;
                stats.CacheMissRate = totalRequests > 0 ? (double)totalMisses / totalRequests * 100 : 0;
            }

            // Get RecordSet counts
            var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
            // TotalRecordSets counts every entry the repository returns as active, while
            // ActiveRecordSets keeps only those whose RefCount is above zero; a null list counts
            // as zero for both.
            stats.TotalRecordSets = activeRecordSets?.Count ?? 0;
            stats.ActiveRecordSets = activeRecordSets?.Count(rs => rs.RefCount > 0) ?? 0;
            
            var expiredRecordSets = await _cacheRepository.GetExpiredRecordSetsAsync();
            stats.ExpiredRecordSets = expiredRecordSets?.Count ?? 0;

            // Media file statistics are not collected
            stats.TotalMediaFiles = 0;
            stats.TotalCacheSize = 0;

            // Estimate average response time from the hit rate
            stats.AverageResponseTime = TimeSpan.FromMilliseconds(stats.CacheHitRate > 50 ? 50 : 500);

            return stats;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting cache statistics");
            throw;
        }
    }

    /// <summary>
    /// Maps each active RecordSet's SourceUrl to its RefCount. If two RecordSets share a SourceUrl,
    /// the later one in the list overwrites the earlier, and a null list yields an empty map.
    /// </summary>
    public async Task<Dictionary<string, int>> GetActiveUsersPerRecordSetAsync()
    {
        try
        {
            var result = new Dictionary<string, int>();
            
            var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
            if (activeRecordSets != null)
            {
                foreach (var recordSet in activeRecordSets)
                {
                    result[recordSet.SourceUrl] = recordSet.RefCount;
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting active users per RecordSet");
            throw;
        }
    }

    /// <summary>
    /// Gives the same totals as GetCacheStatisticsAsync, as raw counts plus a ratio. StartDate is
    /// midnight today, yet nothing in this class clears the counters, so they cover every request
    /// recorded since the type was loaded.
    /// </summary>
    public async Task<CacheHitRatio> GetCacheHitRatioAsync()
    {
        try
        {
            var hitRatio = new CacheHitRatio
            {
                StartDate = DateTime.Today,
                EndDate = DateTime.Now,
                HitsByType = new Dictionary<string, long>(),
                MissesByType = new Dictionary<string, long>()
            };

            lock (_statsLock)
            {
                hitRatio.TotalRequests = _requestCount.Values.Sum();
                hitRatio.CacheHits = _hitCount.Values.Sum();
                hitRatio.CacheMisses = hitRatio.TotalRequests - hitRatio.CacheHits;
                hitRatio.HitRatio = hitRatio.TotalRequests > 0 ? (double)hitRatio.CacheHits / hitRatio.TotalRequests * 100 : 0;
            }

            // Get hit/miss by source type
            var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
            if (activeRecordSets != null)
            {
                // RecordSets without a SourceType are grouped under unknown.
                var sourceTypeGroups = activeRecordSets.GroupBy(rs => rs.SourceType ?? "unknown");
                
                // No per-type tracking exists, so the totals are distributed as an estimate
                foreach (var group in sourceTypeGroups)
                {
                    // Every group receives 30% of the overall totals regardless of its size: with
                    // 200 hits and three groups, each shows 60 hits, so the per-type values need
                    // not add up to the total.
                    hitRatio.HitsByType[group.Key] = (long)(hitRatio.CacheHits * 0.3); // Simulate 30% hit rate distribution
                    hitRatio.MissesByType[group.Key] = (long)(hitRatio.CacheMisses * 0.3);
                }
            }

            return hitRatio;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting cache hit ratio");
            throw;
        }
    }

    /// <summary>
    /// Reads the total and free space of the drive that holds the cache folder; cache size, its
    /// share of the disk and file count are left at zero.
    /// </summary>
    public async Task<StorageMetrics> GetStorageMetricsAsync()
    {
        try
        {
            await Task.CompletedTask;

            var metrics = new StorageMetrics
            {
                Timestamp = DateTime.Now,
                SizeByFileType = new Dictionary<string, long>(),
                TopDirectories = new List<DirectoryMetrics>()
            };

            // Simplified storage metrics calculation
            var driveInfo = new DriveInfo(Path.GetPathRoot(_cacheBasePath));
            // Because DriveInfo is built from the path root, these figures describe the whole
            // drive, not the cache folder.
            metrics.TotalDiskSpace = driveInfo.TotalSize;
            // Used space is total minus the space available to the current user, so space withheld
            // by quotas counts as used.
            metrics.UsedDiskSpace = driveInfo.TotalSize - driveInfo.AvailableFreeSpace;
            metrics.AvailableDiskSpace = driveInfo.AvailableFreeSpace;
            // Example: a 500 GB drive with 100 GB available gives a usage of 80.
            metrics.UsagePercentage = (double)metrics.UsedDiskSpace / metrics.TotalDiskSpace * 100;
            
            // Cache size is not measured
            metrics.CacheSize = 0;
            metrics.CacheSizePercentage = 0;

            metrics.FileCount = 0;

            return metrics;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting storage metrics");
            throw;
        }
    }

    /// <summary>
    /// Each check adds at most one alert. If any step throws, the error is logged and the alerts
    /// gathered before it are returned rather than rethrown.
    /// </summary>
    public async Task<List<CacheAlert>> AlertOnThresholdAsync()
    {
        var alerts = new List<CacheAlert>();

        try
        {
            // The called methods log and rethrow, so a failure reading the drive is logged twice
            // and ends here with an empty list.
            var storageMetrics = await GetStorageMetricsAsync();
            
            // Check disk space thresholds (90% critical, 80% warning)
            if (storageMetrics.UsagePercentage > 90)
            {
                alerts.Add(new CacheAlert
                {
                    Id = Guid.NewGuid(),
                    Type = CacheAlertType.DiskSpaceLow,
                    Severity = CacheAlertSeverity.Critical,
                    Message = $"Disk space critically low: {storageMetrics.UsagePercentage:F1}% used",
                    Timestamp = DateTime.Now,
                    Details = $"Used: {storageMetrics.UsedDiskSpace}, Available: {storageMetrics.AvailableDiskSpace}",
                    IsResolved = false,
                    Metadata = new Dictionary<string, object>
                    {
                        ["UsedSpace"] = storageMetrics.UsedDiskSpace,
                        ["TotalSpace"] = storageMetrics.TotalDiskSpace,
                        ["AvailableSpace"] = storageMetrics.AvailableDiskSpace
                    }
                });
            }
            else if (storageMetrics.UsagePercentage > 80)
            {
                // The else-if means a drive above 90% gets only the critical alert, not both. At
                // 85% only this warning is added, and at exactly 80% no alert is added.
                alerts.Add(new CacheAlert
                {
                    Id = Guid.NewGuid(),
                    Type = CacheAlertType.DiskSpaceLow,
                    Severity = CacheAlertSeverity.Warning,
                    Message = $"Disk space running low: {storageMetrics.UsagePercentage:F1}% used",
                    Timestamp = DateTime.Now,
                    Details = $"Used: {storageMetrics.UsedDiskSpace}, Available: {storageMetrics.AvailableDiskSpace}",
                    IsResolved = false,
                    Metadata = new Dictionary<string, object>
                    {
                        ["UsedSpace"] = storageMetrics.UsedDiskSpace,
                        ["AvailableSpace"] = storageMetrics.AvailableDiskSpace
                    }
                });
            }

            // Check cache size threshold (10% of disk)
            if (storageMetrics.CacheSizePercentage > 10)
            {
                alerts.Add(new CacheAlert
                {
                    Id = Guid.NewGuid(),
                    Type = CacheAlertType.CacheSizeExceeded,
                    Severity = CacheAlertSeverity.Warning,
                    Message = $"Cache size is significant: {storageMetrics.CacheSizePercentage:F1}% of disk",
                    Timestamp = DateTime.Now,
                    Details = $"Cache size: {storageMetrics.CacheSize} bytes",
                    IsResolved = false,
                    Metadata = new Dictionary<string, object>
                    {
                        ["CacheSize"] = storageMetrics.CacheSize,
                        ["DiskPercentage"] = storageMetrics.CacheSizePercentage
                    }
                });
            }

            // Duplicate media files are not counted
            var duplicateCount = 0;
            if (duplicateCount > 100)
            {
                alerts.Add(new CacheAlert
                {
                    Id = Guid.NewGuid(),
                    Type = CacheAlertType.MaintenanceRequired,
                    Severity = CacheAlertSeverity.Warning,
                    Message = $"High number of duplicate media files: {duplicateCount}",
                    Timestamp = DateTime.Now,
                    Details = $"Found {duplicateCount} duplicate media files",
                    IsResolved = false,
                    Metadata = new Dictionary<string, object>
                    {
                        ["DuplicateCount"] = duplicateCount
                    }
                });
            }

            // Check for expired RecordSets
            var expiredRecordSets = await _cacheRepository.GetExpiredRecordSetsAsync();
            // For a null list the lifted comparison is false, so no alert is raised; exactly 50
            // expired RecordSets also raise none.
            if (expiredRecordSets?.Count > 50)
            {
                alerts.Add(new CacheAlert
                {
                    Id = Guid.NewGuid(),
                    Type = CacheAlertType.MaintenanceRequired,
                    Severity = CacheAlertSeverity.Information,
                    Message = $"Many expired RecordSets found: {expiredRecordSets.Count}",
                    Timestamp = DateTime.Now,
                    Details = $"Found {expiredRecordSets.Count} expired RecordSets",
                    IsResolved = false,
                    Metadata = new Dictionary<string, object>
                    {
                        ["ExpiredCount"] = expiredRecordSets.Count
                    }
                });
            }

            // Check cache hit ratio
            var cacheStats = await GetCacheStatisticsAsync();
            // The hit rate is 0 when no requests have been recorded, so this warning fires until
            // recorded hits bring the rate to 50 or above.
            if (cacheStats.CacheHitRate < 50)
            {
                alerts.Add(new CacheAlert
                {
                    Id = Guid.NewGuid(),
                    Type = CacheAlertType.SlowPerformance,
                    Severity = CacheAlertSeverity.Warning,
                    Message = $"Cache hit rate is low: {cacheStats.CacheHitRate:F1}%",
                    Timestamp = DateTime.Now,
                    Details = $"Hit rate: {cacheStats.CacheHitRate:F1}%, Miss rate: {cacheStats.CacheMissRate:F1}%",
                    IsResolved = false,
                    Metadata = new Dictionary<string, object>
                    {
                        ["HitRate"] = cacheStats.CacheHitRate,
                        ["MissRate"] = cacheStats.CacheMissRate
                    }
                });
            }

            return alerts;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating alerts");
            // Returning the partial list means one failed check cannot make alert generation
            // throw.
            return alerts;
        }
    }

    // Records a cache request for the hit/miss statistics
    public void RecordRequest(string recordSetId, bool isHit)
    {
        // Each call counts one request for the id and, when isHit is true, one hit. The first call
        // for a new id adds it to both dictionaries, which is why _hitCount can be incremented
        // without its own key check. A null id throws from the dictionary lookup.
        lock (_statsLock)
        {
            if (!_requestCount.ContainsKey(recordSetId))
            {
                _requestCount[recordSetId] = 0;
                _hitCount[recordSetId] = 0;
            }
            
            _requestCount[recordSetId]++;
            if (isHit)
            {
                _hitCount[recordSetId]++;
            }
        }
    }
}
