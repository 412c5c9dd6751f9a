using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Databases.Scheduling.Interfaces
{
    /// <summary>
    /// Repository interface for DailyMaintenanceProgress operations.
    /// </summary>
    public interface IDailyMaintenanceProgressRepository
    {
        /// <summary>
        /// Gets the currently active (in-progress) daily maintenance checkpoint.
        /// Returns null if no active checkpoint exists.
        /// </summary>
        Task<DailyMaintenanceProgressEntry?> GetActiveProgressAsync();

        /// <summary>
        /// Creates a new progress checkpoint linked to a scheduler execution.
        /// </summary>
        Task<DailyMaintenanceProgressEntry> CreateProgressAsync(int executionId, string subTaskName, int? totalItems = null);

        /// <summary>
        /// Updates the progress checkpoint with the current item being processed.
        /// </summary>
        Task UpdateCheckpointAsync(int progressId, string? currentItem, int itemsProcessed);

        /// <summary>
        /// Marks the progress checkpoint as complete with the given status.
        /// </summary>
        Task CompleteProgressAsync(int progressId, ProgressStatus status);

        /// <summary>
        /// Abandons stale in-progress checkpoints that have been running longer than the specified timeout.
        /// Returns the number of checkpoints abandoned.
        /// </summary>
        Task<int> AbandonStaleProgressAsync(TimeSpan timeout);

        /// <summary>
        /// Gets the progress checkpoint associated with a specific scheduler execution.
        /// </summary>
        Task<DailyMaintenanceProgressEntry?> GetProgressByExecutionIdAsync(int executionId);
    }
}
