using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling
{
    /// <summary>
    /// A job the task scheduler runs: its ScheduledTask's CustomParameters (JSON) and the execution
    /// being logged.
    /// </summary>
    public interface ISchedulableTask
    {
        Task<TaskExecutionResult> ExecuteAsync(string customParameters, TaskExecution execution = null);
    }
}
