/*
 * Holds three helpers for the RecordSet update task. One reads an optional JSON string into
 * TaskUpdateParameters and keeps the default for any key that is absent, of the wrong JSON kind or
 * out of range. One turns a batch result into a progress JSON snapshot. One scans the active
 * RecordSets from the cache repository and only logs those that devices have not used, changing
 * nothing. The parse and the scan share the class logger and log and swallow their own exceptions,
 * so callers go on with defaults or without a report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Scheduling;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Models.Recordset;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    /// <summary>
    /// Task for updating RecordSets from their original sources
    /// </summary>
    public partial class RecordSetUpdateTask : ISchedulableTask
    {
        /// <summary>
        /// Parse custom JSON parameters for task configuration
        /// </summary>
        private TaskUpdateParameters ParseCustomParameters(string json)
        {
            // Starts from defaults; fields set before an exception stay set, so a later failure
            // can return partly filled parameters.
            var parameters = new TaskUpdateParameters();

            try
            {
                // A null or malformed string, or a root that is not an object, throws here or at
                // the first TryGetProperty, landing in the catch below.
                using var document = JsonDocument.Parse(json);
                var root = document.RootElement;

                // Parse forceUpdate
                if (root.TryGetProperty("forceUpdate", out var forceUpdateElement) &&
                    forceUpdateElement.ValueKind == JsonValueKind.True)
                {
                    // Only a literal JSON true counts; "true" as a string or 1 leaves the default.
                    parameters.ForceUpdate = true;
                }

                // Parse batchSize
                if (root.TryGetProperty("batchSize", out var batchSizeElement) &&
                    batchSizeElement.ValueKind == JsonValueKind.Number)
                {
                    // GetInt32 throws for non-integers or values outside int range (e.g. 2.5),
                    // which skips recordSetIds parsing entirely via the catch.
                    var batchSize = batchSizeElement.GetInt32();
                    // Accepts 1 to 100; 0 or 150 silently keep the default batch size.
                    if (batchSize > 0 && batchSize <= 100)
                    {
                        parameters.BatchSize = batchSize;
                    }
                }

                // Parse recordSetIds for specific RecordSets
                if (root.TryGetProperty("recordSetIds", out var idsElement) &&
                    idsElement.ValueKind == JsonValueKind.Array)
                {
                    var ids = new List<int>();
                    foreach (var idElement in idsElement.EnumerateArray())
                    {
                        // Non-numeric entries and ids of zero or below are dropped; duplicates are
                        // kept, so [3, "x", -1, 3] yields [3, 3].
                        if (idElement.ValueKind == JsonValueKind.Number)
                        {
                            var id = idElement.GetInt32();
                            if (id > 0)
                                ids.Add(id);
                        }
                    }

                    // The count is checked after filtering; 101 valid ids discard the whole list
                    // instead of truncating it, as does an empty result.
                    if (ids.Count > 0 && ids.Count <= 100) // Limit to 100 IDs
                    {
                        parameters.SpecificRecordSetIds = ids;
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error parsing custom parameters, using defaults");
            }

            return parameters;
        }

        /// <summary>
        /// Build progress JSON for real-time monitoring
        /// </summary>
        private string BuildProgressJson(RecordSetUpdateBatchResult batchResult, int totalRecordSets)
        {
            // queuedForUpdateCount and remainingToProcess are always reported as 0.
            // progressPercent is processed over expected times 100, rounded with Math.Round's
            // default half-to-even: 7 of 20 gives 35, 1 of 8 gives 12.5 then 12; expected of 0
            // gives 0 rather than dividing by zero.
            var progressAnalysis = new
            {
                totalRecordSetsExpected = totalRecordSets,
                totalProcessed = batchResult.TotalRecordSets,
                successCount = batchResult.SuccessCount,
                failureCount = batchResult.FailureCount,
                skippedCount = batchResult.SkippedCount,
                queuedForUpdateCount = 0,
                remainingToProcess = 0,
                progressPercent = totalRecordSets > 0 ? (int)Math.Round((double)batchResult.TotalRecordSets / totalRecordSets * 100) : 0,
                recentRecordSets = batchResult.RecentRecordSets.Select(rs => new
                {
                    id = rs.RecordSetId,
                    title = rs.RecordSetTitle,
                    status = rs.Status,
                    processedAt = rs.ProcessedAt,
                    itemsCount = rs.ItemsCount,
                    sourceType = rs.SourceType,
                    errorMessage = rs.ErrorMessage
                }).ToList()
            };

            // Property names are written exactly as declared in the anonymous objects, so the
            // camelCase keys above form the output format.
            return JsonSerializer.Serialize(progressAnalysis);
        }

        /// <summary>
        /// Check for unused RecordSets (report only, no deactivation)
        /// </summary>
        private async Task CheckUnusedRecordSetsAsync()
        {
            try
            {
                _logger.LogInformation("Checking for unused RecordSets (report-only mode)...");

                // Get active RecordSets
                var activeRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();

                // A null or empty list returns before any summary line is logged.
                if (activeRecordSets == null || !activeRecordSets.Any())
                    return;

                // The cutoff is taken once, so every RecordSet in this scan is compared against
                // the same instant.
                var unusedThreshold = DateTime.UtcNow.AddDays(-90); // 90 days threshold
                var unusedCount = 0;
                var neverUsedCount = 0;

                foreach (var recordSet in activeRecordSets)
                {
                    // Check if RecordSet has been accessed by devices recently
                    if (recordSet.LastDeviceAccess.HasValue && recordSet.LastDeviceAccess.Value < unusedThreshold)
                    {
                        // Only RecordSets whose last device access is strictly older than 90 days
                        // count; ones accessed more recently match neither branch.
                        unusedCount++;
                        _logger.LogWarning($"[UNUSED] RecordSet {recordSet.Id} '{recordSet.Title}' not used since {recordSet.LastDeviceAccess.Value:yyyy-MM-dd} ({(DateTime.UtcNow - recordSet.LastDeviceAccess.Value).TotalDays:F0} days)");
                    }
                    else if (!recordSet.LastDeviceAccess.HasValue)
                    {
                        // RecordSet never used by any device - check creation date
                        var createdDate = recordSet.LastFetch; // Using LastFetch as proxy for creation
                        // With no device access recorded, age is measured from LastFetch.
                        var daysSinceCreation = (DateTime.UtcNow - createdDate).TotalDays;

                        // Strictly over seven days; a RecordSet fetched six days ago is not
                        // reported.
                        if (daysSinceCreation > 7) // More than a week old and never used
                        {
                            neverUsedCount++;
                            _logger.LogWarning($"[NO-DEVICE] RecordSet {recordSet.Id} '{recordSet.Title}' created {daysSinceCreation:F0} days ago but never used by any device");
                        }
                    }
                }

                // The summary and the report-only note appear only when at least one RecordSet was
                // flagged.
                if (unusedCount > 0 || neverUsedCount > 0)
                {
                    _logger.LogWarning($"Found {unusedCount} unused RecordSets (>90 days) and {neverUsedCount} RecordSets never used by devices");
                    _logger.LogInformation("NOTE: Auto-deactivation for unused RecordSets is currently DISABLED (report-only mode)");
                }
                else
                {
                    _logger.LogInformation("All RecordSets are actively used");
                }
            }
            catch (Exception ex)
            {
                // Repository or logging failures end the scan here without rethrowing, so the
                // caller cannot tell a failed check from a clean one.
                _logger.LogError(ex, "Error checking unused RecordSets");
            }
        }
    }
}
