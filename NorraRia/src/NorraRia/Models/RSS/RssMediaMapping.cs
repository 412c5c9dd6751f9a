namespace NorraRia.Models.RSS
{
    /// <summary>
    /// A RecordSet's downloaded media, keyed by local file name.
    /// </summary>
    public class RssMediaMapping
    {
        public int RecordSetId { get; set; }
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Keys compare case-insensitively, so "A.jpg" and "a.jpg" share one entry. Assigning
        /// another dictionary through the setter drops this comparer unless the new one carries it.
        /// </summary>
        public Dictionary<string, RssMediaInfo> Mappings { get; set; } = new Dictionary<string, RssMediaInfo>(StringComparer.OrdinalIgnoreCase);
    }

    public class RssMediaInfo
    {
        public string OriginalUrl { get; set; } = "";
        public string LocalFileName { get; set; } = "";
        public string UrlHash { get; set; } = "";
        public string ContentHash { get; set; } = "";
        public long FileSize { get; set; }
        public string ContentType { get; set; } = "";
        public DateTime DownloadDate { get; set; }
        public DateTime LastUsedDate { get; set; }
        /// <summary>
        /// Plain counter; nothing here keeps it in step with the mappings that reference the file.
        /// </summary>
        public int ReferenceCount { get; set; }
    }
}
