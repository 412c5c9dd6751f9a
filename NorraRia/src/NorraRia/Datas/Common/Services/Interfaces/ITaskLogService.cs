
namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface ITaskLogService
    {
        Task<List<TaskLogEntry>> GetRecentRecordSetUpdateLogsAsync(int maxEntries = 50);
        Task<List<TaskLogEntry>> GetRecordSetUpdateLogsSinceAsync(DateTime since, int maxEntries = 100);
    }

    /// <summary>
    /// A line of the admin site's log file ("yyyy-MM-dd HH:mm:ss.fff +hh:mm [LEVEL] message"), its
    /// category the first [TAG] of the message.
    /// </summary>
    public class TaskLogEntry
    {
        public DateTime Timestamp { get; set; }
        public string Level { get; set; }
        public string Message { get; set; }
        public string? Category { get; set; }
    }
}
