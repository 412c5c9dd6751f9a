using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Scheduling;

namespace NorraRia.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// This polls every 200 ms, up to 100 times (about 20 s), until done accepts the list. done
        /// is checked before each fetch.
        /// </summary>
        private static async Task<List<TaskExecution>> ExecutionsAsync(ITaskSchedulerService scheduler, int taskId, Func<List<TaskExecution>, bool> done)
        {
            List<TaskExecution> executions = new List<TaskExecution>();
            for (int i = 0; i < 100 && !done(executions); i++)
            {
                await Task.Delay(200);
                executions = await scheduler.GetTaskExecutionsAsync(taskId, 10);
            }
            return executions;
        }

        [Fact]
        public async Task DueTaskIsRunByTheSchedulerAndItsFailureRecorded()
        {
            using NorraRiaApp app = new NorraRiaApp();
            using WebApplicationFactory<Program> scheduled = app.WithWebHostBuilder(b => b.UseSetting("Scheduler:CheckIntervalSeconds", "1"));
            // The services come from the host with the 1-second check interval, so its background
            // loop picks the task up quickly.
            ITaskSchedulerService scheduler = scheduled.Services.GetRequiredService<ITaskSchedulerService>();
            ScheduledTask task = await scheduler.CreateTaskAsync(new ScheduledTask { TaskName = "device info " + Guid.NewGuid().ToString("N"), TaskType = TaskType.DeviceInfoUpdate, IsEnabled = true, RecurrenceType = RecurrenceType.Interval, IntervalMinutes = 60 });
            // Clearing NextExecutionDate and saving it through the repository makes the task due
            // at once.
            task.NextExecutionDate = null;
            await scheduled.Services.GetRequiredService<NorraRia.Datas.Databases.Scheduling.Interfaces.IScheduledTaskRepository>().UpdateTaskAsync(task);

            List<TaskExecution> executions = await ExecutionsAsync(scheduler, task.Id, e => e.Any(x => x.Status == TaskExecutionStatus.Failed));

            TaskExecution execution = Assert.Single(executions);
            Assert.Equal(TaskExecutionStatus.Failed, execution.Status);
            // The failure message names the task class that failed.
            Assert.Contains("DeviceInfoUpdateTask", execution.ErrorMessage);
            // the execution is stored first, then the task, then the lock is released
            ScheduledTask after = await scheduler.GetTaskByIdAsync(task.Id);
            for (int i = 0; i < 50 && (after.ConsecutiveFailures == 0 || Convert.ToInt64(app.Scalar("SELECT COUNT(*) FROM TaskLocks WHERE TaskId = @id", ("@id", task.Id))) != 0); i++)
            {
                await Task.Delay(100);
                after = await scheduler.GetTaskByIdAsync(task.Id);
            }
            Assert.Equal(1, after.ConsecutiveFailures);
            // After a failure the next run is still pushed one interval (60 min) ahead; 50 minutes
            // leaves margin.
            Assert.True(after.NextExecutionDate > DateTime.UtcNow.AddMinutes(50));
            Assert.Equal(0L, Convert.ToInt64(app.Scalar("SELECT COUNT(*) FROM TaskLocks WHERE TaskId = @id", ("@id", task.Id))));
            await scheduler.DeleteTaskAsync(task.Id);
        }

        [Fact]
        public async Task TaskLockedByAnotherInstanceIsNotRun()
        {
            using NorraRiaApp app = new NorraRiaApp();
            ITaskSchedulerService scheduler = app.Services.GetRequiredService<ITaskSchedulerService>();
            IDistributedTaskLock taskLock = app.Services.GetRequiredService<IDistributedTaskLock>();
            // IsEnabled is false so the background loop never runs it; ExecuteTaskNowAsync runs it
            // anyway.
            ScheduledTask task = await scheduler.CreateTaskAsync(new ScheduledTask { TaskName = "locked " + Guid.NewGuid().ToString("N"), TaskType = TaskType.DeviceEnrichment, IsEnabled = false, RecurrenceType = RecurrenceType.Interval, IntervalMinutes = 60 });

            Assert.True(await taskLock.TryAcquireAsync(task.Id, "other-instance", TimeSpan.FromMinutes(5)));
            // While another owner holds the lock the run is refused and no execution is recorded.
            Assert.False(await scheduler.ExecuteTaskNowAsync(task.Id));
            Assert.Empty(await scheduler.GetTaskExecutionsAsync(task.Id, 10));

            // Only the owner that took the lock can release it, so the same owner name is passed
            // here.
            await taskLock.ReleaseAsync(task.Id, "other-instance");
            Assert.True(await scheduler.ExecuteTaskNowAsync(task.Id));
            Assert.Equal(TaskExecutionStatus.Failed, Assert.Single(await scheduler.GetTaskExecutionsAsync(task.Id, 10)).Status);
            await scheduler.DeleteTaskAsync(task.Id);
        }
        [Fact]
        public async Task RecordSetUpdateTaskRunsAndItsExecutionIsCompleted()
        {
            using NorraRiaApp app = new NorraRiaApp();
            ITaskSchedulerService scheduler = app.Services.GetRequiredService<ITaskSchedulerService>();
            // No RecordSet has id 999999999. The run must still complete with nothing to do, and
            // it is not counted as a failure.
            ScheduledTask task = await scheduler.CreateTaskAsync(new ScheduledTask { TaskName = "recordsets " + Guid.NewGuid().ToString("N"), TaskType = TaskType.RecordSetUpdate, IsEnabled = false, RecurrenceType = RecurrenceType.Interval, IntervalMinutes = 10, CustomParameters = "{\"SpecificRecordSetIds\":[999999999]}" });

            Assert.True(await scheduler.ExecuteTaskNowAsync(task.Id));

            TaskExecution execution = Assert.Single(await scheduler.GetTaskExecutionsAsync(task.Id, 10));
            Assert.True(execution.Status == TaskExecutionStatus.Completed, execution.ErrorMessage);
            Assert.NotNull(execution.EndTime);
            Assert.Equal(0, (await scheduler.GetTaskByIdAsync(task.Id)).ConsecutiveFailures);
            await scheduler.DeleteTaskAsync(task.Id);
        }
    }
}
