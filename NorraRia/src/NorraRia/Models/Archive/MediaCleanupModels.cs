namespace NorraRia.Models.Archive
{
    /// <summary>
    /// misc/config/media_cleanup_config.json of the medias folder: archiving of unused media files,
    /// per cloud (host name of the medias URL).
    /// </summary>
    public class MediaCleanupConfig
    {
        public bool Enabled { get; set; }
        public MediaCleanupGlobalSettings? GlobalSettings { get; set; }
        public List<MediaCleanupCloudConfig>? Clouds { get; set; }
    }

    public class MediaCleanupGlobalSettings
    {
        public bool? DryRunMode { get; set; }
        public int? MonthsThreshold { get; set; }
        public int? MaxArchivesPerRun { get; set; }
    }

    public class MediaCleanupCloudConfig
    {
        public string? CloudName { get; set; }
        public bool Enabled { get; set; }
        public List<MediaCleanupTargetFolder>? TargetFolders { get; set; }
    }

    public class MediaCleanupTargetFolder
    {
        public int FolderId { get; set; }
        public string? FolderPath { get; set; }
        public string? Description { get; set; }
    }

    /// <summary>
    /// A media file found unused and old enough to be archived.
    /// </summary>
    public class MediaCleanupCandidate
    {
        public int Compteur { get; set; }
        public string? Name { get; set; }
        public string? FullPath { get; set; }
        public DateTime LastModified { get; set; }
        public int ParentFolderId { get; set; }
        public string? ParentFolderPath { get; set; }
        public long FileSize { get; set; }
    }
}
