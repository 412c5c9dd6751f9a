using System.Security.Cryptography;
using System.Text;

namespace NorraRia.Models.Recordset
{
    /// <summary>
    /// The names RecordSetUpdateTask reads: Name (the title) and Hash (UrlHash, or the SHA-256 of
    /// SourceUrl in hexadecimal when the row has none: NVARCHAR(64) holds it).
    /// </summary>
    public partial class RecordSetCacheModel
    {
        public string Name => Title;

        public string Hash => !string.IsNullOrEmpty(UrlHash)
            ? UrlHash
            : Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(SourceUrl ?? ""))).ToLowerInvariant();
    }

    /// <summary>
    /// Progress of a batch of RecordSet updates (the last ones processed first in RecentRecordSets).
    /// </summary>
    public class RecordSetUpdateBatchResult
    {
        public int TotalRecordSets { get; set; }
        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }
        public int SkippedCount { get; set; }
        public List<RecordSetUpdateEntry> RecentRecordSets { get; set; } = new List<RecordSetUpdateEntry>();
    }

    public class RecordSetUpdateEntry
    {
        public int RecordSetId { get; set; }
        public string? RecordSetTitle { get; set; }
        public string? Status { get; set; }
        public DateTime ProcessedAt { get; set; }
        public int ItemsCount { get; set; }
        public string? SourceType { get; set; }
        public string? ErrorMessage { get; set; }
    }

    /// <summary>
    /// What a forced update of a RecordSet gave: success, how many items are new, a message.
    /// </summary>
    public class RecordSetUpdateResult
    {
        public bool Success { get; set; }
        public int NewReleasesCount { get; set; }
        public string Message { get; set; } = "";
    }
}
