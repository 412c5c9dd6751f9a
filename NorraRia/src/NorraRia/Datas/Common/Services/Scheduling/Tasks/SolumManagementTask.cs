/*
 * Runs one pass of the Solum integration. It reads optional JSON parameters, reads the token
 * status, asks the ESL service to refresh the token if needed, and then reads the status again.
 * Labels are synced and images updated only when that second status is "OK". The outcome goes into
 * a TaskExecutionResult whose Details holds indented JSON from one of three builders: success,
 * failed token, or exception. A metrics handle is opened before the try block and completed on
 * both the normal and the exception path.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Solum;
using NorraRia.Models.Solum;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    /// <summary>
    /// Independent task to manage Solum integration
    /// Handles token refresh, label synchronization and image updates periodically
    /// </summary>
    public class SolumManagementTask : ISchedulableTask
    {
        /// <summary>
        /// Each collaborator is required; the constructor rejects null, so the rest of the class
        /// uses them without checks.
        /// </summary>
        private readonly ISolumEslService _solumService;
        private readonly ISolumSyncService _syncService;
        private readonly ISolumMetricsService _metricsService;
        private readonly ILogger<SolumManagementTask> _logger;

        /// <summary>
        /// Throws ArgumentNullException as soon as any dependency is missing, so a misconfigured
        /// task fails at construction rather than on its first scheduled run.
        /// </summary>
        public SolumManagementTask(
            ISolumEslService solumService,
            ISolumSyncService syncService,
            ISolumMetricsService metricsService,
            ILogger<SolumManagementTask> logger)
        {
            _solumService = solumService ?? throw new ArgumentNullException(nameof(solumService));
            _syncService = syncService ?? throw new ArgumentNullException(nameof(syncService));
            _metricsService = metricsService ?? throw new ArgumentNullException(nameof(metricsService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// customParameters may be null, empty or a JSON object such as {"forceRefresh": true}. A
        /// null execution starts metrics with a null id. Failures raised inside the try block come
        /// back in the result instead of being thrown.
        /// </summary>
        public async Task<TaskExecutionResult> ExecuteAsync(string customParameters, TaskExecution execution = null)
        {
            var result = new TaskExecutionResult();
            var startTime = DateTime.UtcNow;
            
            // Start metrics tracking
            var metrics = _metricsService.StartExecution(execution?.Id);
            
            // Everything after the metrics handle is created runs inside this block, so the handle
            // is available to both the normal and the exception completion paths.
            try
            {
                _logger.LogInformation("[SOLUM_TASK] ========== Starting Solum Management Task ==========");
                _logger.LogInformation("[SOLUM_TASK] Custom parameters: {Params}", customParameters ?? "None");
                
                // Parse custom parameters
                bool forceRefresh = false;
                // Only becomes true when forceRefresh parses as true; it affects the logged mode
                // and nothing else.
                bool isManualExecution = false;
                
                // Null or empty input skips parsing and keeps both flags false; whitespace-only
                // text reaches Parse and fails there as a JsonException.
                if (!string.IsNullOrEmpty(customParameters))
                {
                    try
                    {
                        var paramsJson = JsonDocument.Parse(customParameters);
                        // TryGetProperty and GetBoolean throw InvalidOperationException when the
                        // root is not an object or the value is not true/false. That exception is
                        // not caught below, so it reaches the outer catch and fails the run.
                        if (paramsJson.RootElement.TryGetProperty("forceRefresh", out var forceRefreshElement))
                        {
                            forceRefresh = forceRefreshElement.GetBoolean();
                            isManualExecution = forceRefresh; // forceRefresh implies manual execution
                        }
                    }
                    catch (JsonException ex)
                    {
                        // Malformed JSON only logs a warning; the run continues with both flags
                        // false.
                        _logger.LogWarning("[SOLUM_TASK] Failed to parse custom parameters: {Error}", ex.Message);
                    }
                }
                
                _logger.LogInformation("[SOLUM_TASK] Execution mode: {Mode} (forceRefresh: {Force})", 
                    isManualExecution ? "MANUAL" : "SCHEDULED", forceRefresh);
                
                // Check token status before refresh
                var statusBefore = await _solumService.GetTokenStatusAsync();
                _logger.LogInformation("[SOLUM_TASK] Token status BEFORE: {Status}, Expires at: {Expires} UTC, Minutes until expiration: {Minutes}", 
                    statusBefore.Status, statusBefore.ExpiresAt?.ToUniversalTime(), statusBefore.MinutesUntilExpiration);
                
                // Check if token needs refresh and perform it
                _logger.LogInformation("[SOLUM_TASK] Checking if token needs refresh (force: {Force})...", forceRefresh);
                // Whether a refresh actually happens is decided inside the service; forceRefresh
                // is only passed through.
                await _solumService.CheckAndRefreshTokenIfNeededAsync(forceRefresh);
                
                // Check token status after refresh
                var statusAfter = await _solumService.GetTokenStatusAsync();
                _logger.LogInformation("[SOLUM_TASK] Token status AFTER: {Status}, Expires at: {Expires} UTC, Minutes until expiration: {Minutes}", 
                    statusAfter.Status, statusAfter.ExpiresAt?.ToUniversalTime(), statusAfter.MinutesUntilExpiration);
                
                // Synchronize labels if needed
                int labelsSynced = 0;
                // Label sync needs both a usable token and ShouldSync. The three branches log why
                // it was skipped: a bad token is a warning, and a sync interval that has not yet
                // elapsed is only debug.
                if (statusAfter.Status == "OK" && _syncService.ShouldSync())
                {
                    _logger.LogInformation("[SOLUM_TASK] Synchronizing labels from API...");
                    
                    // The same literal pair is passed to the image update, so labels and images
                    // are handled for the same target.
                    labelsSynced = await _syncService.SyncLabelsAsync("TVT", "0001");
                    
                    _logger.LogInformation("[SOLUM_TASK] Labels synchronized: {Count}", labelsSynced);
                }
                else if (statusAfter.Status != "OK")
                {
                    _logger.LogWarning("[SOLUM_TASK] Skipping label sync: token status is {Status}", statusAfter.Status);
                }
                else
                {
                    _logger.LogDebug("[SOLUM_TASK] Skipping label sync: not yet time for sync interval");
                }
                
                // Check and update images (only if token is OK)
                int imagesUpdated = 0;
                // Image updates depend only on the token status, not on ShouldSync, so they still
                // run when label sync is skipped for the interval.
                if (statusAfter.Status == "OK")
                {
                    _logger.LogInformation("[SOLUM_TASK] Checking and updating images (intelligent scheduling)...");
                    // The metrics handle is passed in so the image step can record into the same
                    // execution that is completed later.
                    imagesUpdated = await _solumService.CheckAndUpdateImagesAsync("TVT", "0001", metrics);
                    _logger.LogInformation("[SOLUM_TASK] Images updated: {Count}", imagesUpdated);
                }
                
                // Measured before metrics completion, so the reported time excludes
                // CompleteExecutionAsync.
                var elapsed = DateTime.UtcNow - startTime;
                
                // Build result details
                if (statusAfter.Status == "OK")
                {
                    result.Success = true;
                    // The token step always counts as one item, even when no refresh occurred. For
                    // example, 5 labels and 3 images give 1 + 5 + 3 = 9.
                    result.ItemsProcessed = 1 + labelsSynced + imagesUpdated; // Token refresh + labels + images
                    result.Details = BuildSuccessDetails(statusBefore, statusAfter, labelsSynced, imagesUpdated, elapsed);
                    
                    _logger.LogInformation("[SOLUM_TASK] ✅ Task completed successfully in {Elapsed}ms", elapsed.TotalMilliseconds);
                }
                else
                {
                    result.Success = false;
                    // Combines the status string and the service's error text; the same text also
                    // goes into Details.
                    result.ErrorMessage = $"Token status is {statusAfter.Status}: {statusAfter.ErrorMessage}";
                    result.Details = BuildErrorDetails(statusBefore, statusAfter, elapsed);
                    
                    _logger.LogError("[SOLUM_TASK] ❌ Task failed: {Error}", result.ErrorMessage);
                }
                
                // Complete metrics tracking
                await _metricsService.CompleteExecutionAsync(metrics, statusAfter);
                
                // Logged only on the normal path; the catch block has its own error log.
                _logger.LogInformation("[SOLUM_TASK] ========== Solum Management Task Completed ==========");
            }
            catch (Exception ex)
            {
                // Elapsed time is recomputed here because the try block's value is out of scope.
                var elapsed = DateTime.UtcNow - startTime;
                _logger.LogError(ex, "[SOLUM_TASK] ❌ Unhandled exception in Solum Management Task");
                
                result.Success = false;
                // Only the exception message goes into ErrorMessage; its type and the first stack
                // line go into Details.
                result.ErrorMessage = $"Exception: {ex.Message}";
                result.Details = BuildExceptionDetails(ex, elapsed);
                
                // Try to complete metrics even on error
                try
                {
                    // The status is fetched again because statusAfter may never have been set.
                    // This call can fail too, so it sits in its own try.
                    var errorStatus = await _solumService.GetTokenStatusAsync();
                    await _metricsService.CompleteExecutionAsync(metrics, errorStatus);
                }
                catch (Exception statusEx)
                {
                    // A failure here is only logged, so it never replaces the result built from
                    // the original exception.
                    _logger.LogWarning(statusEx, "[SOLUM_TASK] Failed to complete metrics after exception");
                }
            }
            
            // Reached on every path that does not throw, so callers read success or failure from
            // the result.
            return result;
        }
        
        /// <summary>
        /// Builds result details JSON for successful execution
        /// </summary>
        private string BuildSuccessDetails(SolumTokenStatus statusBefore, SolumTokenStatus statusAfter, 
            int labelsSynced, int imagesUpdated, TimeSpan elapsed)
        {
            // refreshPerformed is inferred, not reported by the service. It is true when the token
            // was not "OK" beforehand or when the expiry changed across the refresh call. An
            // unchanged expiry on an already OK token gives false. errors is fixed at 0.
            var details = new
            {
                success = true,
                elapsedTime = $"{elapsed.TotalSeconds:F1}s",
                tokenBefore = new
                {
                    status = statusBefore.Status,
                    expiresAt = statusBefore.ExpiresAt?.ToUniversalTime(),
                    minutesUntilExpiration = statusBefore.MinutesUntilExpiration,
                    healthIndicator = statusBefore.HealthIndicator
                },
                tokenAfter = new
                {
                    status = statusAfter.Status,
                    expiresAt = statusAfter.ExpiresAt?.ToUniversalTime(),
                    minutesUntilExpiration = statusAfter.MinutesUntilExpiration,
                    healthIndicator = statusAfter.HealthIndicator,
                    lastRefreshAt = statusAfter.LastRefreshAt
                },
                summary = new
                {
                    refreshPerformed = (statusBefore.Status != "OK" || 
                                       (statusAfter.ExpiresAt != statusBefore.ExpiresAt)),
                    labelsSynced = labelsSynced,
                    imagesUpdated = imagesUpdated,
                    errors = 0
                }
            };
            
            // Property names are serialized as declared in the anonymous type. WriteIndented makes
            // the stored Details multi-line.
            return JsonSerializer.Serialize(details, new JsonSerializerOptions { WriteIndented = true });
        }
        
        /// <summary>
        /// Builds result details JSON for failed execution
        /// </summary>
        private string BuildErrorDetails(SolumTokenStatus statusBefore, SolumTokenStatus statusAfter, TimeSpan elapsed)
        {
            // Carries the status and expiry from both reads. The service's error text appears both
            // at top level and under tokenAfter.
            var details = new
            {
                success = false,
                elapsedTime = $"{elapsed.TotalSeconds:F1}s",
                error = statusAfter.ErrorMessage,
                tokenBefore = new
                {
                    status = statusBefore.Status,
                    expiresAt = statusBefore.ExpiresAt?.ToUniversalTime()
                },
                tokenAfter = new
                {
                    status = statusAfter.Status,
                    expiresAt = statusAfter.ExpiresAt?.ToUniversalTime(),
                    error = statusAfter.ErrorMessage
                }
            };
            
            return JsonSerializer.Serialize(details, new JsonSerializerOptions { WriteIndented = true });
        }
        
        /// <summary>
        /// Builds result details JSON for exception
        /// </summary>
        private string BuildExceptionDetails(Exception ex, TimeSpan elapsed)
        {
            // Keeps the exception's short type name, not its full name. stackTrace is only the
            // text before the first '\n' and is null when the exception has no stack trace.
            var details = new
            {
                success = false,
                elapsedTime = $"{elapsed.TotalSeconds:F1}s",
                exception = new
                {
                    type = ex.GetType().Name,
                    message = ex.Message,
                    stackTrace = ex.StackTrace?.Split('\n').FirstOrDefault()
                }
            };
            
            // Serialized with the same indented options as the other two builders.
            return JsonSerializer.Serialize(details, new JsonSerializerOptions { WriteIndented = true });
        }
    }
}
