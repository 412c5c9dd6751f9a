using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    /// <summary>
    /// The task types DeviceEnrichment and DeviceInfoUpdate the scheduler names. Their work (device
    /// data enriched from DataHub) is not in the repository: no implementation is registered, so the
    /// scheduler records their runs as failed.
    /// </summary>
    public abstract class DeviceEnrichmentTask : ISchedulableTask
    {
        public abstract Task<TaskExecutionResult> ExecuteAsync(string customParameters, TaskExecution execution = null);
    }

    public abstract class DeviceInfoUpdateTask : ISchedulableTask
    {
        public abstract Task<TaskExecutionResult> ExecuteAsync(string customParameters, TaskExecution execution = null);
    }
}
