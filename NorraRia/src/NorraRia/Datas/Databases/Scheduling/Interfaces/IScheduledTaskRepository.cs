using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Databases.Scheduling.Interfaces
{
    /// <summary>
    /// Scheduled tasks (table ScheduledTasks) and their executions (table TaskExecutions).
    /// </summary>
    public interface IScheduledTaskRepository
    {
        Task<List<ScheduledTask>> GetAllTasksAsync();
        /// <summary>
        /// Answers null when no task has that id.
        /// </summary>
        Task<ScheduledTask> GetTaskByIdAsync(int taskId);
        Task<List<ScheduledTask>> GetTasksReadyToExecuteAsync();
        Task<ScheduledTask> CreateTaskAsync(ScheduledTask task);
        Task<ScheduledTask> UpdateTaskAsync(ScheduledTask task);
        Task<bool> DeleteTaskAsync(int taskId);
        /// <summary>
        /// Writes the new row id back into execution.Id.
        /// </summary>
        Task LogExecutionAsync(TaskExecution execution);
        Task UpdateExecutionAsync(TaskExecution execution);
        Task<List<TaskExecution>> GetTaskExecutionsAsync(int taskId, int maxResults);
        /// <summary>
        /// Running executions are never removed, whatever their age.
        /// </summary>
        Task<int> DeleteExecutionsOlderThanAsync(DateTime cutoffDate);
    }
}
