using System.Collections.Generic;
using NorraRia.Models.Container;

namespace NorraRia.Models.RSS
{
    /// <summary>
    /// What the RSS pipeline is asked to do (mode of the run).
    /// </summary>
    public enum ProcessingMode
    {
        New,
        Update,
        Refresh,
        Preview,
        ValidateOnly
    }

    /// <summary>
    /// A request for the RSS pipeline.
    /// </summary>
    public class RssProcessingRequest
    {
        public string Url { get; set; }
        public string Encoding { get; set; }
        /// <summary>
        /// A request that sets no mode runs as New; ExistingRecordSetId stays null unless the
        /// caller sets it.
        /// </summary>
        public ProcessingMode Mode { get; set; } = ProcessingMode.New;
        public int? ExistingRecordSetId { get; set; }
        /// <summary>
        /// Both flags default to true, so a bare request downloads media and keeps recent files.
        /// </summary>
        public bool DownloadMedia { get; set; } = true;
        public int? MaxItems { get; set; }
        public bool PreserveRecentFiles { get; set; } = true;
        public RssMappingModel Mapping { get; set; }
        public NorraRia.Datas.Common.Services.Interfaces.RSS.RssMediaProcessingOptions MediaOptions { get; set; }
        /// <summary>
        /// Initialised so callers can add entries without a null check.
        /// </summary>
        public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Figures of a pipeline run.
    /// </summary>
    public class ProcessingStatistics
    {
        public int ItemsProcessed { get; set; }
        public int MediaDownloaded { get; set; }
        public long ProcessingTimeMs { get; set; }
        public long PluginTransformTimeMs { get; set; }
        public long PersistenceTimeMs { get; set; }
    }

    /// <summary>
    /// What the pipeline answers.
    /// </summary>
    public class RssProcessingResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public int RecordSetId { get; set; }
        /// <summary>
        /// Errors, Warnings, Items and Statistics start non-null; ExecutionTrace stays null unless
        /// a run attaches one.
        /// </summary>
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();
        public List<NorraRia.Models.Shared.PreviewItem> Items { get; set; } = new List<NorraRia.Models.Shared.PreviewItem>();
        public ProcessingStatistics Statistics { get; set; } = new ProcessingStatistics();
        public Tracing.ExecutionTrace ExecutionTrace { get; set; }
    }

    public class RefreshOptions
    {
        public bool DownloadMedia { get; set; } = true;
        public int? MaxItems { get; set; }
        public bool PreserveMapping { get; set; }
        public bool PreserveRecentFiles { get; set; } = true;
    }

    public class RssProcessingOptions
    {
        public bool DownloadMedia { get; set; } = true;
        public int? MaxItems { get; set; }
        public string Encoding { get; set; }
    }

    public partial class RssValidationResult
    {
        public bool IsValid { get; set; }
        /// <summary>
        /// Keyed by error code, so each code holds one message.
        /// </summary>
        public Dictionary<string, string> Errors { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Writes through the indexer, so a second error with the same code replaces the first
        /// message. It leaves IsValid untouched; the caller sets that itself.
        /// </summary>
        public void AddError(string code, string message)
        {
            Errors[code] = message;
        }
    }

    public class RssPreviewResult
    {
        public bool Success { get; set; }
        public List<NorraRia.Models.Shared.PreviewItem> Items { get; set; } = new List<NorraRia.Models.Shared.PreviewItem>();
        public string ErrorMessage { get; set; }
        public int TotalItems { get; set; }
        public int RecordSetId { get; set; }
    }

    /// <summary>
    /// The files of a RecordSet's cache folder (MediasDir/misc/cache/rss/id).
    /// </summary>
    public class CacheFiles
    {
        public string SourceXml { get; set; }
        public string RecordsetXml { get; set; }
        public string RecordsetJson { get; set; }
        /// <summary>
        /// Null until a metadata.json has been read into it.
        /// </summary>
        public RecordSetMetadata Metadata { get; set; }
    }

    /// <summary>
    /// metadata.json of a RecordSet's cache folder.
    /// </summary>
    public class RecordSetMetadata
    {
        public int RecordSetId { get; set; }
        public string SourceUrl { get; set; }
        public string SourceType { get; set; }
        public string Format { get; set; }
        public string Encoding { get; set; }
        public DateTime? LastFetch { get; set; }
        public DateTime? LastTransform { get; set; }
        public DateTime? NextRefresh { get; set; }
        public bool HasTransformError { get; set; }
        /// <summary>
        /// TransformErrors and ExtendedData have no initialiser and are null until assigned.
        /// </summary>
        public List<string> TransformErrors { get; set; }
        /// <summary>
        /// Typed as object, so its shape is whatever the writer of metadata.json put there.
        /// </summary>
        public object Media { get; set; }
        public Dictionary<string, object> ExtendedData { get; set; }
        public RssMappingModel Mapping { get; set; }
    }

    /// <summary>
    /// Result of the secure download of a feed.
    /// </summary>
    public class SecureDownloadResult
    {
        public string Content { get; set; }
        public string DetectedEncoding { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// A long, so content past int.MaxValue bytes still fits.
        /// </summary>
        public long ContentLength { get; set; }
    }

    // transformation RSS/Atom -> TVToolsDatas (RssTransformService)
    public class TransformRequest
    {
        public string SourceXml { get; set; }
        public string SourceType { get; set; }
        public RssMappingModel Mapping { get; set; }
        public TransformOptions Options { get; set; }
    }

    public class TransformOptions
    {
        public int? MaxItems { get; set; }
        /// <summary>
        /// Nullable so an unset option can be told apart from an explicit false.
        /// </summary>
        public bool? IncludeJson { get; set; }
        public bool? ValidateOutput { get; set; }
    }

    public class TransformMetadata
    {
        public string SourceFormat { get; set; }
        public string SourceEncoding { get; set; }
        public int ItemCount { get; set; }
        public int MediaCount { get; set; }
    }

    public class TransformResult
    {
        public bool Success { get; set; }
        public string TransformedXml { get; set; }
        public string TransformedJson { get; set; }
        /// <summary>
        /// Items, MediaItems and Errors start empty; Metadata is null until a transform fills it.
        /// </summary>
        public List<RssItem> Items { get; set; } = new List<RssItem>();
        public List<MediaItem> MediaItems { get; set; } = new List<MediaItem>();
        public List<string> Errors { get; set; } = new List<string>();
        public TransformMetadata Metadata { get; set; }
    }

    public class RssItem
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public DateTime? PublishDate { get; set; }
        public string Category { get; set; }
        public string Author { get; set; }
        public string Rights { get; set; }
        public List<MediaItem> Media { get; set; } = new List<MediaItem>();
    }

    public class MediaItem
    {
        public string Url { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Size, Width and Height are null when the feed gives none.
        /// </summary>
        public long? Size { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public bool IsChannelImage { get; set; }
    }
}

namespace NorraRia.Models.RSS.Tracing
{
    /// <summary>
    /// Trace of a pipeline run (doc-trace), saved beside the RecordSet's cache.
    /// </summary>
    public class ExecutionTrace
    {
        public string Url { get; set; }
        public ProcessingMode Mode { get; set; }
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Null until the run ends.
        /// </summary>
        public DateTime? EndTime { get; set; }
        public bool Success { get; set; }
        public int RecordSetId { get; set; }
        public List<StepTrace> Steps { get; set; } = new List<StepTrace>();
    }

    public class StepTrace
    {
        public string StepName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// A step counts as successful unless it is explicitly marked false.
        /// </summary>
        public bool Success { get; set; } = true;
        public string Error { get; set; }
        /// <summary>
        /// No initialiser; null until a step records data.
        /// </summary>
        public Dictionary<string, object> Data { get; set; }
    }
}
