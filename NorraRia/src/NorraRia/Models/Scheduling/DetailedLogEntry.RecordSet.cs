namespace NorraRia.Models.Scheduling
{
    /// <summary>
    /// What RecordSetUpdateTask adds to a log line: the RecordSet, its items, how long it took.
    /// </summary>
    public partial class DetailedLogEntry
    {
        public int? RecordSetId { get; set; }
        public string RecordSetName { get; set; }
        public int? ProcessedItems { get; set; }
        public TimeSpan? Duration { get; set; }
    }
}
