namespace NorraRia.Models.Scheduling
{
    /// <summary>
    /// A row of ScheduledTasks (columns named by UpdateDatabaseStructure's default tasks). Dates are UTC,
    /// StartTime/EndTime are local times of day bounding the runs.
    /// </summary>
    public partial class ScheduledTask
    {
        public int Id { get; set; }
        public string TaskName { get; set; } = "";
        public TaskType TaskType { get; set; }
        public string Description { get; set; } = "";
        public bool IsEnabled { get; set; }
        public RecurrenceType RecurrenceType { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
        public int? IntervalMinutes { get; set; }
        public int? OriginalIntervalMinutes { get; set; }
        public string CustomParameters { get; set; } = "{}";
        public DateTime CreatedDate { get; set; }
        public DateTime? LastExecutionDate { get; set; }
        public DateTime? NextExecutionDate { get; set; }
        public int ConsecutiveFailures { get; set; }
    }

    /// <summary>
    /// A row of TaskExecutions: one run of a scheduled task.
    /// </summary>
    public partial class TaskExecution
    {
        public int Id { get; set; }
        public int ScheduledTaskId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public TaskExecutionStatus Status { get; set; }
        public string InstanceId { get; set; } = "";
        public DateTime? LastHeartbeat { get; set; }
        public string ErrorMessage { get; set; }
        public int ItemsProcessed { get; set; }
        public string ExecutionDetails { get; set; }
        public long ExecutionTimeMs { get; set; }
    }

    /// <summary>
    /// What a task's ExecuteAsync answers.
    /// </summary>
    public partial class TaskExecutionResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string Details { get; set; }
        public int ItemsProcessed { get; set; }
        public int ItemsSucceeded { get; set; }
        public int ItemsFailed { get; set; }
        public string ResultSummary { get; set; }
        public Dictionary<string, object> Results { get; set; }
        public List<DetailedLogEntry> DetailedLog { get; set; }
    }

    public partial class DetailedLogEntry
    {
        public string Message { get; set; }
        public string StepName { get; set; }
        public string Details { get; set; }
        public string Level { get; set; }
    }

    /// <summary>
    /// Values as the stored procedure CleanZombieTasks reads them (1 running, 3 failed).
    /// </summary>
    public enum TaskExecutionStatus
    {
        Pending = 0,
        Running = 1,
        Completed = 2,
        Failed = 3
    }

    /// <summary>
    /// RecordSetUpdate 1 and DeviceEnrichment 5 as the default tasks are stored; the others' numbers
    /// are not written anywhere.
    /// </summary>
    public enum TaskType
    {
        RecordSetUpdate = 1,
        FileImport = 2,
        DeviceEnrichment = 5,
        DeviceInfoUpdate = 6,
        SolumManagement = 7
    }

    /// <summary>
    /// Daily 1 as the default tasks are stored.
    /// </summary>
    public enum RecurrenceType
    {
        Interval = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3
    }
}
