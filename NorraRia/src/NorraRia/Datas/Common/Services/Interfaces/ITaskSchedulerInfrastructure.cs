namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// A lock per scheduled task shared by all instances over one database (table TaskLocks).
    /// </summary>
    public interface IDistributedTaskLock
    {
        Task<bool> TryAcquireAsync(int taskId, string instanceId, TimeSpan duration);
        Task ReleaseAsync(int taskId, string instanceId);
        Task ForceReleaseAsync(int taskId);
    }

    /// <summary>
    /// Keeps TaskExecutions.LastHeartbeat of a running execution fresh until disposed.
    /// </summary>
    public interface ITaskHeartbeatFactory
    {
        IDisposable CreateHeartbeat(int executionId);
    }

    /// <summary>
    /// The tasks found due, waiting to be run in the background.
    /// </summary>
    public interface IBackgroundTaskQueue
    {
        ValueTask EnqueueAsync(BackgroundTaskQueueItem item);
        ValueTask<BackgroundTaskQueueItem> DequeueAsync(CancellationToken cancellationToken);
        int GetQueueDepth();
    }

    public class BackgroundTaskQueueItem
    {
        public int TaskId { get; }

        public BackgroundTaskQueueItem(int taskId)
        {
            TaskId = taskId;
        }
    }

    /// <summary>
    /// Where the work being done comes from (a scheduled task, ...), for the logs.
    /// </summary>
    public interface IExecutionContextService
    {
        void SetContext(ExecutionSource source, string correlationId, string userLogin, string taskName);
    }

    public enum ExecutionSource
    {
        Scheduled
    }
}
