namespace NorraRia.Models.Scheduling;

/// <summary>
/// Categorizes an automated process.
///
/// Pick the closest match for the work that was actually performed; use <see cref="Custom"/>
/// for ad-hoc invocations and anything not yet modeled.
/// </summary>
public enum TaskType
{
    /// <summary>V_UpdateAllRecords_New + downstream snapshot update. <c>/database/recordsetupdate</c>.</summary>
    RecordSetUpdate,

    /// <summary>File-and-FTP routing. <c>/filecopy/FileAndFTPCopy</c>.</summary>
    FileImport,

    /// <summary>RSS feed scrape. <c>/rss/scraperssfeed</c>.</summary>
    RssUpdate,

    /// <summary>Pre-fetches Solum + manufacturer URLs. <c>/tools/cacheurls</c>.</summary>
    UrlCache,

    /// <summary>File/folder cleanup. <c>/tools/recordcleanup</c>.</summary>
    Cleanup,

    /// <summary>Device enrichment. <c>/devices</c>.</summary>
    DeviceEnrichment,

    /// <summary>Per-device info refresh. <c>/devicemaintenance/deviceinfoupdate</c>.</summary>
    DeviceInfoUpdate,

    /// <summary>SPC database file management. <c>/solum/spcFileManage</c>.</summary>
    SolumManagement,

    /// <summary>Database health sequence. <c>/databasemaintenance/dailymaintenance</c>.</summary>
    MediaDatabaseMaintenance,

    /// <summary>Ad-hoc / unplanned functionality; the workflow name should describe the work.</summary>
    Custom,

    /// <summary>
    /// Pre-replication SQL Agent pipeline. The scheduler runs the daily maintenance job and
    /// reports its success back to the caller.
    /// </summary>
    DailyMaintenance,
}
