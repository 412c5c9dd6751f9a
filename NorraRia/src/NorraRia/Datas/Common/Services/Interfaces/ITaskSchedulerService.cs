using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ITaskSchedulerService
    {
        /// <summary>
        /// The only synchronous member; it returns the list directly.
        /// </summary>
        List<Task> GetRunningBackgroundTasks();
        Task<List<ScheduledTask>> GetAllTasksAsync();
        Task<ScheduledTask> GetTaskByIdAsync(int taskId);
        Task<ScheduledTask> CreateTaskAsync(ScheduledTask task);
        Task<ScheduledTask> UpdateTaskAsync(ScheduledTask task);
        Task<bool> DeleteTaskAsync(int taskId);
        Task<bool> ToggleTaskAsync(int taskId, bool isEnabled);
        Task<bool> ExecuteTaskNowAsync(int taskId);
        Task CheckAndExecutePendingTasksAsync();
        Task<List<TaskExecution>> GetTaskExecutionsAsync(int taskId, int maxResults = 100);
        Task<Dictionary<int, TaskExecutionStatus>> GetCurrentStatusAsync();
        /// <summary>
        /// retentionDays defaults to 21; TaskSchedulerHostedService calls this method without an
        /// argument at start, so 21 days applies there.
        /// </summary>
        Task CleanOldExecutionsAsync(int retentionDays = 21);
        /// <summary>
        /// Called at start by TaskSchedulerHostedService, before CleanOldExecutionsAsync and before
        /// the first check for due tasks.
        /// </summary>
        Task<int> CleanOrphanedRunningExecutionsAsync();
    }
}
