namespace NorraRia.Models.Recordset
{
    /// <summary>
    /// RecordSet cache figures of CacheMonitoringService (rates in percent).
    /// </summary>
    public class CacheStatistics
    {
        public DateTime Timestamp { get; set; }
        public int TotalRecordSets { get; set; }
        public int ActiveRecordSets { get; set; }
        public int ExpiredRecordSets { get; set; }
        public int TotalMediaFiles { get; set; }
        public long TotalCacheSize { get; set; }
        /// <summary>
        /// Both rates are in percent, so 0 to 100, not 0 to 1.
        /// </summary>
        public double CacheHitRate { get; set; }
        public double CacheMissRate { get; set; }
        public TimeSpan AverageResponseTime { get; set; }
        /// <summary>
        /// The per-type dictionaries have no initialiser and are null until filled.
        /// </summary>
        public Dictionary<string, int> RecordSetsByType { get; set; }
        public Dictionary<string, long> CacheSizeByType { get; set; }
    }

    public class CacheHitRatio
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public long TotalRequests { get; set; }
        public long CacheHits { get; set; }
        public long CacheMisses { get; set; }
        public double HitRatio { get; set; }
        public Dictionary<string, long> HitsByType { get; set; }
        public Dictionary<string, long> MissesByType { get; set; }
    }

    public class StorageMetrics
    {
        public DateTime Timestamp { get; set; }
        public long TotalDiskSpace { get; set; }
        public long UsedDiskSpace { get; set; }
        public long AvailableDiskSpace { get; set; }
        public double UsagePercentage { get; set; }
        public long CacheSize { get; set; }
        public double CacheSizePercentage { get; set; }
        public int FileCount { get; set; }
        public Dictionary<string, long> SizeByFileType { get; set; }
        /// <summary>
        /// Its element type carries no members.
        /// </summary>
        public List<DirectoryMetrics> TopDirectories { get; set; }
    }

    /// <summary>
    /// Named by StorageMetrics.TopDirectories; no caller fills one.
    /// </summary>
    public class DirectoryMetrics
    {
    }

    public class CacheAlert
    {
        /// <summary>
        /// Defaults to Guid.Empty; whoever raises an alert must assign one to tell alerts apart.
        /// </summary>
        public Guid Id { get; set; }
        public CacheAlertType Type { get; set; }
        public CacheAlertSeverity Severity { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public string Details { get; set; }
        /// <summary>
        /// A new alert starts unresolved.
        /// </summary>
        public bool IsResolved { get; set; }
        public Dictionary<string, object> Metadata { get; set; }
    }

    public enum CacheAlertType
    {
        DiskSpaceLow,
        CacheSizeExceeded,
        MaintenanceRequired,
        SlowPerformance
    }

    /// <summary>
    /// Underlying values run 0, 1, 2 in declaration order, so comparing severities by value depends
    /// on this order.
    /// </summary>
    public enum CacheAlertSeverity
    {
        Information,
        Warning,
        Critical
    }
}
