/*
 * Runs a scheduled media maintenance job in three steps: it syncs the media database, collects the
 * media IDs still referenced, and then archives files outside that set. ExecuteAsync runs the
 * steps strictly in order and returns early when sync fails, so archiving never runs on an
 * unsynced database. Before each step it writes the current phase as a small JSON object into the
 * optional execution's ExecutionDetails. The outcome is a TaskExecutionResult whose summary text
 * comes from BuildSuccessDetails, and any exception is turned into a failed result instead of
 * being rethrown.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Archive;
using NorraRia.Datas.Common.Services.MediaDatabase;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    /// <summary>
    /// Combined task that performs MediasDatabases synchronization followed by archiving.
    /// This ensures archive only runs after sync completes successfully.
    /// </summary>
    public class MediaDatabaseMaintenanceTask : ISchedulableTask
    {
        /// <summary>
        /// Supplies both the sync step and the set of referenced media IDs that the archive step is
        /// checked against.
        /// </summary>
        private readonly IMediaDatabaseSyncService _syncService;
        private readonly IArchivedFilesService _archiveService;
        private readonly ILogger<MediaDatabaseMaintenanceTask> _logger;

        /// <summary>
        /// Each dependency is checked for null here, so ExecuteAsync can use them without further
        /// checks.
        /// </summary>
        public MediaDatabaseMaintenanceTask(
            IMediaDatabaseSyncService syncService,
            IArchivedFilesService archiveService,
            ILogger<MediaDatabaseMaintenanceTask> logger)
        {
            _syncService = syncService ?? throw new ArgumentNullException(nameof(syncService));
            _archiveService = archiveService ?? throw new ArgumentNullException(nameof(archiveService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<TaskExecutionResult> ExecuteAsync(
            string customParameters,
            TaskExecution? execution = null,
            CancellationToken cancellationToken = default)
        {
            var result = new TaskExecutionResult();
            // Started before the try so that both the success path and the catch block can report
            // elapsed time.
            var stopwatch = Stopwatch.StartNew();

            try
            {
                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] ========== Starting Media Database Maintenance Task ==========");
                // A null parameter string is logged as "None", but an empty string is logged as
                // empty.
                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] Custom parameters: {Params}", customParameters ?? "None");

                // Parse parameters
                var parameters = ParseParameters(customParameters);

                // Step 1: Synchronization
                if (execution != null)
                {
                    // The execution object is optional, so progress is only recorded when a caller
                    // passes one; each later phase overwrites this value.
                    execution.ExecutionDetails = System.Text.Json.JsonSerializer.Serialize(new { phase = "sync", message = "Starting synchronization..." });
                }

                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] Step 1: Synchronizing MediasDatabases...");
                var syncResult = await _syncService.SyncAsync(cancellationToken);

                // Returning here skips steps 2 and 3 and the closing banner log, and leaves
                // Details unset on the result.
                if (!syncResult.Success)
                {
                    _logger.LogError("[MEDIA_DB_MAINTENANCE] Sync failed: {Error}", syncResult.ErrorMessage);
                    result.Success = false;
                    result.ErrorMessage = $"Sync failed: {syncResult.ErrorMessage}";
                    return result;
                }

                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] Sync completed: {Duplicates} duplicates removed, {Deleted} orphans deleted", 
                    syncResult.DuplicatesRemoved, syncResult.EntriesDeleted);

                // Step 2: Get referenced IDs
                if (execution != null)
                {
                    execution.ExecutionDetails = System.Text.Json.JsonSerializer.Serialize(new { phase = "get_references", message = "Getting referenced media IDs..." });
                }

                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] Step 2: Getting referenced media IDs...");
                // The IDs are fetched after sync so that they reflect the database once duplicates
                // and orphans are gone.
                var referencedMediaIds = await _syncService.GetReferencedMediaIdsAsync(cancellationToken);
                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] Found {Count} referenced media IDs", referencedMediaIds.Count);

                // Step 3: Archive unused files
                if (execution != null)
                {
                    // Unlike the earlier phases, this payload also carries referencedCount, so an
                    // observer can see how large the keep-set was.
                    execution.ExecutionDetails = System.Text.Json.JsonSerializer.Serialize(new { 
                        phase = "archive", 
                        message = "Archiving unused files...",
                        referencedCount = referencedMediaIds.Count
                    });
                }

                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] Step 3: Archiving unused files...");
                // Files whose media ID is in referencedMediaIds are the ones meant to survive; the
                // service decides which of the rest it archives.
                var archiveResult = await _archiveService.ArchiveUnusedFilesAsync(referencedMediaIds, cancellationToken);
                // Stopped after the archive call, so the reported duration covers sync, the
                // reference lookup and archiving together.
                stopwatch.Stop();

                // Step 4: Build final result
                if (archiveResult.Success)
                {
                    result.Success = true;
                    // Only archived files count as processed items; sync duplicates and orphans
                    // appear only in Details and the log.
                    result.ItemsProcessed = archiveResult.FilesArchived;
                    result.Details = BuildSuccessDetails(syncResult, archiveResult, stopwatch.Elapsed);

                    // Seconds are truncated by the int cast, so 12.9 s is logged as 12.
                    _logger.LogInformation(
                        "[MEDIA_DB_MAINTENANCE] Task completed successfully in {Duration}s. " +
                        "Sync: {Duplicates} duplicates, {Orphans} orphans. " +
                        "Archive: {Scanned} scanned, {Candidates} candidates, {Archived} archived ({Size} MB freed)",
                        (int)stopwatch.Elapsed.TotalSeconds,
                        syncResult.DuplicatesRemoved,
                        syncResult.EntriesDeleted,
                        archiveResult.TotalScanned,
                        archiveResult.CandidatesFound,
                        archiveResult.FilesArchived,
                        archiveResult.TotalSizeFreed / 1024 / 1024);

                    // A dry run still counts as success, so this note is the only log sign that
                    // nothing was moved.
                    if (archiveResult.WasDryRun)
                    {
                        _logger.LogInformation("[MEDIA_DB_MAINTENANCE] NOTE: Archive was in DRY RUN mode - no files were actually archived");
                    }
                }
                else
                {
                    result.Success = false;
                    result.ErrorMessage = archiveResult.ErrorMessage;
                    // Sync changes have already been applied at this point, and this message makes
                    // clear that only the archive phase failed.
                    result.Details = $"Archive failed after sync completed. Error: {archiveResult.ErrorMessage}";
                    _logger.LogError("[MEDIA_DB_MAINTENANCE] Archive failed: {Error}", archiveResult.ErrorMessage);
                }

                _logger.LogInformation("[MEDIA_DB_MAINTENANCE] ========== Media Database Maintenance Task Completed ==========");
            }
            catch (Exception ex)
            {
                // Any exception from the three steps lands here, including an
                // OperationCanceledException thrown when the token is cancelled, so cancellation
                // becomes a failed result instead of propagating.
                stopwatch.Stop();
                _logger.LogError(ex, "[MEDIA_DB_MAINTENANCE] Unhandled exception");
                
                result.Success = false;
                result.ErrorMessage = $"Exception: {ex.Message}";
                // Reports milliseconds and only the exception type name; the message is kept
                // separately in ErrorMessage.
                result.Details = $"Task failed after {stopwatch.ElapsedMilliseconds}ms with exception: {ex.GetType().Name}";
            }

            return result;
        }

        /// <summary>
        /// Turns the task's JSON parameter string into MediaDatabaseMaintenanceParameters, falling
        /// back to defaults instead of failing the task.
        /// </summary>
        private MediaDatabaseMaintenanceParameters ParseParameters(string customParameters)
        {
            // Null or empty input gives an object whose nullable options stay null and whose skip
            // flags are false.
            if (string.IsNullOrEmpty(customParameters))
            {
                return new MediaDatabaseMaintenanceParameters();
            }

            try
            {
                // Case-insensitive matching lets "dryRunMode" and "DryRunMode" bind to the same
                // property.
                var options = new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                
                return System.Text.Json.JsonSerializer.Deserialize<MediaDatabaseMaintenanceParameters>(customParameters, options);
            }
            catch (Exception ex)
            {
                // Malformed JSON, including a whitespace-only string, makes Deserialize throw, and
                // the task then goes on with defaults.
                _logger.LogWarning(ex, "[MEDIA_DB_MAINTENANCE] Failed to parse parameters, using defaults");
                return new MediaDatabaseMaintenanceParameters();
            }
        }

        /// <summary>
        /// Builds the pipe-separated summary stored in result.Details on success.
        /// </summary>
        private string BuildSuccessDetails(
            Common.Services.MediaDatabase.MediaDatabaseSyncResult sync,
            ArchiveResult archive,
            TimeSpan duration)
        {
            // Size is divided by 1024 twice to go from bytes to MB, so 5,242,880 freed bytes show
            // as 5 MB; " (DRY RUN)" is appended only when the archive did not move files.
            return $"Duration: {(int)duration.TotalSeconds}s | " +
                   $"Sync: {sync.DuplicatesRemoved} duplicates, {sync.EntriesDeleted} orphans | " +
                   $"Archive: {archive.TotalScanned} scanned, {archive.CandidatesFound} candidates, " +
                   $"{archive.FilesArchived} archived, {archive.TotalSizeFreed / 1024 / 1024} MB freed" +
                   (archive.WasDryRun ? " (DRY RUN)" : "");
        }
    }

    /// <summary>
    /// Parameters for MediaDatabaseMaintenanceTask
    /// </summary>
    public class MediaDatabaseMaintenanceParameters
    {
        /// <summary>
        /// If true, simulate archive operation without actually moving files
        /// </summary>
        public bool? DryRunMode { get; set; }

        /// <summary>
        /// Number of months - files older than this are candidates for archiving
        /// </summary>
        public int? MonthsThreshold { get; set; }

        /// <summary>
        /// Maximum files to archive in one run (null = unlimited)
        /// </summary>
        public int? MaxArchivesPerRun { get; set; }
        
        /// <summary>
        /// If true, skip the sync phase and only run archive
        /// </summary>
        public bool SkipSync { get; set; }
        
        /// <summary>
        /// If true, skip the archive phase and only run sync
        /// </summary>
        public bool SkipArchive { get; set; }
    }
}
