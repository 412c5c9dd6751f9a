using System.Threading.Channels;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Scheduling;

namespace NorraRia.Datas.Common.Services.Scheduling
{
    /// <summary>
    /// The task lock of the stored procedures TryAcquireTaskLock/ReleaseTaskLock (UpdateDatabaseStructure),
    /// as plain statements: expired locks go, then the lock is taken when no other holds it.
    /// </summary>
    public class DistributedTaskLock : IDistributedTaskLock
    {
        private readonly string _connectionString;

        public DistributedTaskLock(ITVToolsConfiguration tvToolsConfiguration)
        {
            _connectionString = tvToolsConfiguration.ConnectionString;
        }

        public async Task<bool> TryAcquireAsync(int taskId, string instanceId, TimeSpan duration)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // One batch. Expired locks are removed first, so a lock left by a stopped instance
            // stops blocking the task once ExpiresAt has passed. UPDLOCK and HOLDLOCK keep another
            // instance from inserting the same TaskId between the check and the insert.
            using var command = new SqlCommand(
                "DELETE FROM TaskLocks WHERE ExpiresAt < GETUTCDATE(); " +
                "INSERT INTO TaskLocks (TaskId, LockedBy, LockedAt, ExpiresAt) SELECT @TaskId, @InstanceId, GETUTCDATE(), DATEADD(SECOND, @LockDuration, GETUTCDATE()) " +
                "WHERE NOT EXISTS (SELECT 1 FROM TaskLocks WITH (UPDLOCK, HOLDLOCK) WHERE TaskId = @TaskId); SELECT @@ROWCOUNT;", connection);
            command.Parameters.AddWithValue("@TaskId", taskId);
            command.Parameters.AddWithValue("@InstanceId", instanceId);
            // Whole seconds only: a duration of 90.9 s becomes 90 s.
            command.Parameters.AddWithValue("@LockDuration", (int)duration.TotalSeconds);
            // @@ROWCOUNT is that of the INSERT: 1 when this instance took the lock, 0 when another
            // instance holds it.
            return Convert.ToInt32(await command.ExecuteScalarAsync()) == 1;
        }

        public async Task ReleaseAsync(int taskId, string instanceId)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // Matches LockedBy too, so an instance never removes a lock held by another instance.
            using var command = new SqlCommand("DELETE FROM TaskLocks WHERE TaskId = @TaskId AND LockedBy = @InstanceId;", connection);
            command.Parameters.AddWithValue("@TaskId", taskId);
            command.Parameters.AddWithValue("@InstanceId", instanceId);
            await command.ExecuteNonQueryAsync();
        }

        public async Task ForceReleaseAsync(int taskId)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            // Removes the lock whoever holds it.
            using var command = new SqlCommand("DELETE FROM TaskLocks WHERE TaskId = @TaskId;", connection);
            command.Parameters.AddWithValue("@TaskId", taskId);
            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Sets TaskExecutions.LastHeartbeat of a running execution every 30 seconds, as UpdateTaskHeartbeat does.
    /// </summary>
    public class TaskHeartbeatFactory : ITaskHeartbeatFactory
    {
        private readonly string _connectionString;
        private readonly ILogger<TaskHeartbeatFactory> _logger;

        public TaskHeartbeatFactory(ITVToolsConfiguration tvToolsConfiguration, ILogger<TaskHeartbeatFactory> logger)
        {
            _connectionString = tvToolsConfiguration.ConnectionString;
            _logger = logger;
        }

        public IDisposable CreateHeartbeat(int executionId)
        {
            // The first beat comes after 30 seconds, not at once; disposing the returned Timer
            // stops the beats.
            return new Timer(_ => Beat(executionId), null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are caught and logged here, because one
        /// escaping a Timer callback would end the process.
        /// </summary>
        private void Beat(int executionId)
        {
            try
            {
                using var connection = new SqlConnection(_connectionString);
                connection.Open();
                // Status = Running: once the execution has finished, a beat updates no row.
                using var command = new SqlCommand("UPDATE TaskExecutions SET LastHeartbeat = GETUTCDATE() WHERE Id = @ExecutionId AND Status = @Running;", connection);
                command.Parameters.AddWithValue("@ExecutionId", executionId);
                command.Parameters.AddWithValue("@Running", (int)TaskExecutionStatus.Running);
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "[TASK_HEARTBEAT] Heartbeat of execution {ExecutionId} failed", executionId);
            }
        }
    }

    public class BackgroundTaskQueue : IBackgroundTaskQueue
    {
        /// <summary>
        /// Unbounded: WriteAsync completes without waiting for room, and the queue has no size
        /// limit.
        /// </summary>
        private readonly Channel<BackgroundTaskQueueItem> _queue = Channel.CreateUnbounded<BackgroundTaskQueueItem>();

        public ValueTask EnqueueAsync(BackgroundTaskQueueItem item)
        {
            return _queue.Writer.WriteAsync(item);
        }

        public ValueTask<BackgroundTaskQueueItem> DequeueAsync(CancellationToken cancellationToken)
        {
            return _queue.Reader.ReadAsync(cancellationToken);
        }

        public int GetQueueDepth()
        {
            return _queue.Reader.Count;
        }
    }

    /// <summary>
    /// The scheduler's hosted part: at start the executions left running by a previous process are
    /// closed and old ones removed; then every Scheduler:CheckIntervalSeconds (default 60) the due tasks
    /// are queued, and the queued ones run one after the other.
    /// </summary>
    public class TaskSchedulerHostedService : BackgroundService
    {
        private readonly ITaskSchedulerService _scheduler;
        private readonly IBackgroundTaskQueue _queue;
        private readonly ILogger<TaskSchedulerHostedService> _logger;
        private readonly TimeSpan _checkInterval;

        public TaskSchedulerHostedService(ITaskSchedulerService scheduler, IBackgroundTaskQueue queue, Microsoft.Extensions.Configuration.IConfiguration configuration, ILogger<TaskSchedulerHostedService> logger)
        {
            _scheduler = scheduler;
            _queue = queue;
            _logger = logger;
            // A missing, non-numeric, zero or negative value gives 60 seconds; "30" gives 30.
            _checkInterval = TimeSpan.FromSeconds(int.TryParse(configuration["Scheduler:CheckIntervalSeconds"], out int seconds) && seconds > 0 ? seconds : 60);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Lets StartAsync return, so the host can start its other services while the cleaning
            // runs.
            await Task.Yield();
            try
            {
                // Runs before the first check, so executions left running by a previous process
                // are closed before any task starts again.
                await _scheduler.CleanOrphanedRunningExecutionsAsync();
                await _scheduler.CleanOldExecutionsAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[TASK_SCHEDULER] Start-up cleaning failed");
            }
            // Started without await: the queue is drained while the loop below checks for due
            // tasks, and the runner is awaited only after the loop ends.
            Task runner = RunQueuedTasksAsync(stoppingToken);
            while (!stoppingToken.IsCancellationRequested)
            {
                await _scheduler.CheckAndExecutePendingTasksAsync();
                try
                {
                    // Cancellation during the wait ends the loop without an exception.
                    await Task.Delay(_checkInterval, stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
            // ExecuteTaskNowAsync is not given the token, so a task already running completes
            // before the runner returns and this method ends.
            await runner;
        }

        private async Task RunQueuedTasksAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                BackgroundTaskQueueItem item;
                try
                {
                    item = await _queue.DequeueAsync(stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                try
                {
                    // One task at a time: the next item is dequeued only after this one completes.
                    await _scheduler.ExecuteTaskNowAsync(item.TaskId);
                }
                catch (Exception ex)
                {
                    // A failing task is logged and the loop goes on with the next item.
                    _logger.LogError(ex, "[TASK_SCHEDULER] Queued task {TaskId} failed", item.TaskId);
                }
            }
        }
    }
}
