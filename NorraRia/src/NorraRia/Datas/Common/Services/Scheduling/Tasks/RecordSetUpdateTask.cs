/*
 * Refreshes recordsets on a schedule. It reads JSON options and picks active recordsets, either
 * from explicit ids or from the whole repository, optionally in a batch. It keeps those whose last
 * fetch is older than their update frequency and forces an update of each by its Hash, one at a
 * time. Each outcome feeds the counters and a localized DetailedLog entry. After the loop, a
 * Results dictionary, a localized multi-line summary and a closing entry are built, and Success
 * holds only when no item failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Models.Recordset;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    public partial class RecordSetUpdateTask : ISchedulableTask
    {
        private readonly ILogger<RecordSetUpdateTask> _logger;
        private readonly IStringLocalizer<RecordSetUpdateTask> _localizer;
        private readonly IRecordSetAdministrationService _recordSetService;
        private readonly IRssOrchestrator _rssOrchestrator;
        private readonly IRecordsetCacheRepository _cacheRepository;
        private readonly IServiceProvider _serviceProvider;
        private readonly ITaskSchedulerService _taskSchedulerService;
        private readonly IScheduledTaskRepository _taskRepository;

        public RecordSetUpdateTask(
            ILogger<RecordSetUpdateTask> logger,
            IStringLocalizer<RecordSetUpdateTask> localizer,
            IRecordSetAdministrationService recordSetService,
            IRssOrchestrator rssOrchestrator,
            IRecordsetCacheRepository cacheRepository,
            IServiceProvider serviceProvider,
            ITaskSchedulerService taskSchedulerService,
            IScheduledTaskRepository taskRepository)
        {
            _logger = logger;
            _localizer = localizer;
            _recordSetService = recordSetService;
            _rssOrchestrator = rssOrchestrator;
            _cacheRepository = cacheRepository;
            _serviceProvider = serviceProvider;
            _taskSchedulerService = taskSchedulerService;
            _taskRepository = taskRepository;
        }

        public async Task<TaskExecutionResult> ExecuteAsync(string customParameters, TaskExecution execution = null)
        {
            // Null, empty or whitespace input gives default parameters. The JSON is parsed before
            // any recordset is read, so an exception from Deserialize leaves the method without
            // returning a result.
            var parameters = !string.IsNullOrWhiteSpace(customParameters)
                ? JsonSerializer.Deserialize<TaskUpdateParameters>(customParameters)
                : new TaskUpdateParameters();

            // On the BatchSize path this is a deferred LINQ query. Each later Count() enumerates
            // it again and re-runs the due check against the current clock.
            var recordSets = await GetRecordSetsToProcess(parameters);
            // ItemsProcessed counts every selected recordset, including those that turn out not to
            // be due, unlike Attempted in Results.
            var result = new TaskExecutionResult
            {
                ItemsProcessed = recordSets.Count(),
                DetailedLog = new List<DetailedLogEntry>()
            };
            // When BatchSize applies, GetRecordSetsToProcess filters for due sets before the batch
            // cut, so the batch is filled with due sets; this filter covers the other paths.
            var dueRecordSets = recordSets.Where(rs => ShouldUpdateRecordSet(rs)).ToList();

            _logger.LogInformation("[RECORDSET_UPDATE] After filtering: {0} RecordSets due for update", dueRecordSets.Count);
            _logger.LogInformation("[RECORDSET_UPDATE] Found {0} RecordSets due for update out of {1} total", dueRecordSets.Count, recordSets.Count());

            // When nothing is due, the run still reports success. DetailedLog stays empty and
            // Results is never filled.
            if (!dueRecordSets.Any())
            {
                _logger.LogWarning("[RECORDSET_UPDATE] No RecordSets due for update. Checking if this is expected...");
                _logger.LogInformation("Total eligible RecordSets: {0}", recordSets.Count());
                _logger.LogInformation("[RECORDSET_UPDATE] Due for update after filtering: {0} RecordSets", dueRecordSets.Count);

                result.Success = true;
                result.ResultSummary = "No RecordSets were due for update";
                return result;
            }

            _logger.LogInformation("[RECORDSET_UPDATE] Processing {0} RecordSets", dueRecordSets.Count);
            result.DetailedLog.Add(new DetailedLogEntry
            {
                Message = string.Format(_localizer["Start"], dueRecordSets.Count),
                StepName = "Start",
                Details = string.Format(_localizer["StartDetails"], dueRecordSets.Count),
                Level = "Info"
            });
            _logger.LogInformation("[RECORDSET_UPDATE] Processing {0} RecordSets", dueRecordSets.Count);

            var processedCount = 0;
            foreach (var recordSet in dueRecordSets)
            {
                // The cap compares against processedCount, which only grows at the end of the try
                // block, so sets that threw don't use up the cap. With a cap of 2, if the first
                // set throws and the next two return results, three updates are attempted.
                if (parameters.MaxTasksPerExecution.HasValue && processedCount >= parameters.MaxTasksPerExecution)
                    break;

                try
                {
                    // Members of the recordset are bound at run time. A missing Id, Name or Hash
                    // throws inside the try and is handled by the catch below.
                    dynamic recordSetDynamic = recordSet;
                    _logger.LogDebug("[RECORDSET_UPDATE] Updating RecordSet {0} - {1}", (object)recordSetDynamic.Id, (object)recordSetDynamic.Name);

                    // Duration spans the forced update and the logging after it, measured on local
                    // wall-clock time.
                    var updateStartTime = DateTime.Now;
                    // The update is addressed by the recordset's Hash, while logs and entries
                    // identify it by Id.
                    var updateResult = await _recordSetService.ForceRecordsetUpdate(recordSetDynamic.Hash);
                    
                    if (updateResult.Success)
                    {
                        if (updateResult.NewReleasesCount > 0)
                        {
                            _logger.LogInformation("[RECORDSET_UPDATE] RecordSet {0} had {1} new releases", 
                                (object)recordSetDynamic.Id, (object)updateResult.NewReleasesCount);
                        }
                        else
                        {
                            _logger.LogDebug("[RECORDSET_UPDATE] RecordSet {0} updated without new releases", (object)recordSetDynamic.Id);
                        }
                        _logger.LogInformation("[RECORDSET_UPDATE] RecordSet {0} updated successfully: {1}", (object)recordSetDynamic.Id, (object)updateResult.Message);
                        // A successful result counts as succeeded whether or not it brought new
                        // releases. NewReleasesCount only changes the log level and the
                        // ProcessedItems value.
                        result.ItemsSucceeded++;

                        result.DetailedLog.Add(new DetailedLogEntry
                        {
                            Message = string.Format(_localizer["Success"], recordSetDynamic.Name, updateResult.NewReleasesCount),
                            StepName = "RecordSetUpdate",
                            RecordSetId = recordSetDynamic.Id,
                            RecordSetName = recordSet.Name,
                            Details = string.Format(_localizer["SuccessDetails"], recordSetDynamic.Id, updateResult.NewReleasesCount),
                            Level = "Success",
                            ProcessedItems = updateResult.NewReleasesCount,
                            Duration = DateTime.Now - updateStartTime
                        });
                    }
                    else
                    {
                        _logger.LogWarning("[RECORDSET_UPDATE] RecordSet {0} update failed: {1}", (object)recordSetDynamic.Id, (object)updateResult.Message);
                        // A result with Success false is counted as failed without an exception.
                        // It still advances processedCount and still waits for the delay below.
                        result.ItemsFailed++;
                        
                        result.DetailedLog.Add(new DetailedLogEntry
                        {
                            Message = string.Format(_localizer["Error"], recordSetDynamic.Name, updateResult.Message),
                            StepName = "RecordSetUpdate",
                            RecordSetId = recordSetDynamic.Id,
                            RecordSetName = recordSet.Name,
                            Details = string.Format(_localizer["ErrorDetails"], recordSetDynamic.Id, updateResult.Message),
                            Level = "Error"
                        });
                    }

                    processedCount++;
                    // A zero or negative delay skips waiting. The delay runs only after a returned
                    // result, never after an exception.
                    if (parameters.DelayBetweenTasksMs > 0)
                        await Task.Delay(parameters.DelayBetweenTasksMs);
                }
                catch (Exception ex)
                {
                    // An exception counts as a failure but does not advance processedCount. Its
                    // entry's Details carries ex.ToString(), stack trace included.
                    result.ItemsFailed++;
                    _logger.LogError(ex, "[RECORDSET_UPDATE] Error updating RecordSet {0}: {1}", (object)((dynamic)recordSet).Id, ex.Message);
                    
                    result.DetailedLog.Add(new DetailedLogEntry
                    {
                        Message = string.Format(_localizer["Exception"], ex.Message),
                        StepName = "RecordSetUpdate",
                        RecordSetId = ((dynamic)recordSet).Id,
                        RecordSetName = ((dynamic)recordSet).Name,
                        Details = string.Format(_localizer["ExceptionDetails"], ((dynamic)recordSet).Id, ex.ToString()),
                        Level = "Error"
                    });
                }
            }

            // Recordsets skipped because of MaxTasksPerExecution count as neither succeeded nor
            // failed, so a capped run can still report success.
            result.Success = result.ItemsFailed == 0;
            result.Results = new Dictionary<string, object>
            {
                ["TotalRecordSets"] = recordSets.Count(),
                ["DueForUpdate"] = dueRecordSets.Count,
                ["Attempted"] = processedCount,
                ["Succeeded"] = result.ItemsSucceeded,
                ["Failed"] = result.ItemsFailed
            };

            // The lines after the separator repeat the due, succeeded and failed counts under
            // different localized keys. Changing one block does not change the other.
            var summaryBuilder = new System.Text.StringBuilder();
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryHeader"]));
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryTotal"], recordSets.Count()));
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryDue"], dueRecordSets.Count));
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryProcessed"], processedCount));
            summaryBuilder.AppendLine(string.Format(_localizer["SummarySuccess"], result.ItemsSucceeded));
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryFailed"], result.ItemsFailed));
            summaryBuilder.AppendLine("---");
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryChecked"], dueRecordSets.Count));
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryUpdated"], result.ItemsSucceeded));
            summaryBuilder.AppendLine(string.Format(_localizer["SummaryFailedFinal"], result.ItemsFailed));

            result.ResultSummary = summaryBuilder.ToString();

            // The closing entry is logged as Warning whenever at least one recordset failed,
            // matching result.Success.
            result.DetailedLog.Add(new DetailedLogEntry
            {
                Message = _localizer["Complete"],
                StepName = "Complete",
                Details = string.Format(_localizer["CompleteDetails"], result.ItemsSucceeded, result.ItemsFailed),
                Level = result.Success ? "Success" : "Warning"
            });

            return result;
        }

        /// <summary>
        /// With explicit ids, only the first 100 are looked up one by one, and each is kept only if
        /// found and active. That path checks neither due-ness nor BatchSize. Without ids, all
        /// active sets are returned, narrowed to due ones and cut to BatchSize when BatchSize is
        /// positive. Null parameters fall through to the all-active path.
        /// </summary>
        private async Task<IEnumerable<dynamic>> GetRecordSetsToProcess(TaskUpdateParameters parameters)
        {
            _logger.LogDebug("[RECORDSET_UPDATE] GetRecordSetsToProcess called");

            if (parameters?.SpecificRecordSetIds?.Any() == true)
            {
                _logger.LogInformation("[RECORDSET_UPDATE] Processing specific RecordSet IDs: " + string.Join(", ", parameters.SpecificRecordSetIds));
                var specificRecordSets = new List<dynamic>();
                // Ids past the first 100 are dropped without a warning, although the info log
                // above lists them all.
                foreach (var id in parameters.SpecificRecordSetIds.Take(100))
                {
                    var recordSet = await _cacheRepository.GetRecordSetByIdAsync(id);
                    if (recordSet is not null && recordSet.IsActive)
                    {
                        specificRecordSets.Add(recordSet);
                        _logger.LogDebug($"[RECORDSET_UPDATE] Added RecordSet {id} to process list");
                    }
                    else
                    {
                        _logger.LogWarning($"[RECORDSET_UPDATE] RecordSet {id} not found or inactive");
                    }
                }

                return specificRecordSets;
            }
            else
            {
                _logger.LogInformation("[RECORDSET_UPDATE] Retrieving all active RecordSets from repository...");
                var allRecordSets = await _cacheRepository.GetActiveRecordSetsAsync();
                _logger.LogInformation($"[RECORDSET_UPDATE] Repository returned {allRecordSets?.Count() ?? 0} active RecordSets");

                // The lifted comparison is false when parameters is null. With 50 active sets, 20
                // of them due and BatchSize 5, the first 5 due sets in repository order are
                // returned.
                if (parameters?.BatchSize > 0)
                    return allRecordSets.Where(rs => ShouldUpdateRecordSet(rs)).Take(parameters.BatchSize);

                return allRecordSets;
            }
        }

        /// <summary>
        /// Decides whether a recordset is due. A null or non-positive UpdateFrequency is
        /// overwritten with 30 on the object itself, so any later reader of that object sees 30. A
        /// recordset never fetched is always due. Otherwise it is due only when local time since
        /// LastFetch is strictly greater than the frequency in minutes. With frequency 30, a fetch
        /// 45 minutes ago is due, but one exactly 30 minutes ago is not.
        /// </summary>
        private bool ShouldUpdateRecordSet(dynamic recordSet)
        {
            if (recordSet.UpdateFrequency == null || recordSet.UpdateFrequency <= 0)
            {
                _logger.LogDebug($"[RECORDSET_UPDATE] RecordSet {recordSet.Id} has no UpdateFrequency, using default 30 minutes");
                recordSet.UpdateFrequency = 30;
            }

            if (recordSet.LastFetch == null)
            {
                _logger.LogDebug($"[RECORDSET_UPDATE] RecordSet {recordSet.Id} has never been fetched - needs update");
                return true;
            }

            // These explicit casts throw at run time if the stored values can't be converted. The
            // due filter in ExecuteAsync runs outside the per-item try, so such a failure ends the
            // whole run.
            var lastFetch = (DateTime)recordSet.LastFetch;
            var updateFrequencyMinutes = (int)recordSet.UpdateFrequency;
            
            // LastFetch is compared against local DateTime.Now, so the elapsed time is only
            // meaningful if LastFetch is stored in the same local time.
            var timeSinceLastUpdate = DateTime.Now - lastFetch;
            var needsUpdate = timeSinceLastUpdate > TimeSpan.FromMinutes(updateFrequencyMinutes);
            
            _logger.LogDebug($"[RECORDSET_UPDATE] RecordSet {recordSet.Id}: LastFetch={lastFetch:yyyy-MM-dd HH:mm:ss}, UpdateFrequency={recordSet.UpdateFrequency}min, TimeSince={timeSinceLastUpdate.TotalMinutes:F2}min, NeedsUpdate={needsUpdate}");
            
            return needsUpdate;
        }
    }
}
