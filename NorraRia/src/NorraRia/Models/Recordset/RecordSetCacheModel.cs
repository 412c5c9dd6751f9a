namespace NorraRia.Models.Recordset
{
    /// <summary>
    /// A row of RecordSetCache (a cached feed or data source shared by containers).
    /// </summary>
    public partial class RecordSetCacheModel
    {
        public int Id { get; set; }
        public string SourceUrl { get; set; }
        public string UrlHash { get; set; }
        public string CachePath { get; set; }
        /// <summary>
        /// LastFetch and LastAccess are non-nullable and read DateTime.MinValue when never set.
        /// </summary>
        public DateTime LastFetch { get; set; }
        public DateTime LastAccess { get; set; }
        public int RefCount { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public string SourceType { get; set; }
        public int? UpdateFrequency { get; set; }
        public string Title { get; set; }
        public bool IsPrivate { get; set; }
        public int? MediaRootId { get; set; }
        public string MediaRootPath { get; set; }
        public int? CreatorUserId { get; set; }
        /// <summary>
        /// A new instance starts inactive and unfeatured; set IsActive when creating a live row.
        /// </summary>
        public bool IsActive { get; set; }
        public DateTime? LastDeviceAccess { get; set; }
        public DateTime? DeactivatedDate { get; set; }
        public string DeactivationReason { get; set; }
        public DateTime? ScheduledDeletionDate { get; set; }
        /// <summary>
        /// Starts at 0 in a new instance.
        /// </summary>
        public int ConsecutiveFailures { get; set; }
        public string LastErrorMessage { get; set; }
        public DateTime? LastErrorDate { get; set; }
        public string DeactivationType { get; set; }
        public bool IsFeatured { get; set; }
        /// <summary>
        /// Null unless the row is featured.
        /// </summary>
        public int? FeaturedOrder { get; set; }
        public DateTime? FeaturedDate { get; set; }
        public int? FeaturedByUserId { get; set; }
    }
}
