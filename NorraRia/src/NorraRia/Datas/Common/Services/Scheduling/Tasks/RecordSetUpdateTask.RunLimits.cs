namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    /// <summary>
    /// The run settings RecordSetUpdateTask.ExecuteAsync reads besides those of RecordSetUpdateTask.Parameters.cs: a cap on the
    /// RecordSets updated per run (none when null) and a pause after each one.
    /// </summary>
    internal partial class TaskUpdateParameters
    {
        public int? MaxTasksPerExecution { get; set; }
        public int DelayBetweenTasksMs { get; set; }
    }
}
