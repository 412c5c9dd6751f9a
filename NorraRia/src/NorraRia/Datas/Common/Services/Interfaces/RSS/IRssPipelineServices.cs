using NorraRia.Models.Container;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Interfaces.RSS
{
    /// <summary>
    /// Runs a feed through the RSS pipeline (SecureRssOrchestratorV2).
    /// </summary>
    public interface IRssOrchestrator
    {
        /// <summary>
        /// Two ProcessRssFeedAsync overloads: one takes a request object, the other a url, a
        /// recordSetId and optional options.
        /// </summary>
        Task<RssProcessingResult> ProcessRssFeedAsync(RssProcessingRequest request);
        Task<RssProcessingResult> RefreshRssFeedAsync(int recordSetId, RefreshOptions? options = null);
        Task<RssValidationResult> ValidateFeedAsync(string url, string? encoding = null);
        /// <summary>
        /// maxItems defaults to 10 when omitted.
        /// </summary>
        Task<RssPreviewResult> GeneratePreviewAsync(int recordSetId, int maxItems = 10);
        Task<RssProcessingResult> ProcessRssFeedAsync(string url, int recordSetId, RssProcessingOptions? options = null);
    }

    /// <summary>
    /// The cache files of a RecordSet (MediasDir/misc/cache/rss/id).
    /// </summary>
    public interface IRssPersistenceService
    {
        Task<bool> SaveCacheFilesAsync(int recordSetId, CacheFiles files);
        Task<RecordSetMetadata?> LoadMetadataAsync(int recordSetId);
        Task<bool> SaveMetadataAsync(int recordSetId, RecordSetMetadata metadata);
        /// <summary>
        /// keepDays defaults to 7; the result is an int.
        /// </summary>
        Task<int> CleanupOldCacheAsync(int recordSetId, int keepDays = 7);
        Task<bool> VerifyCacheIntegrityAsync(int recordSetId);
    }

    /// <summary>
    /// The mapping of a feed: detected from the feed, kept in the RecordSet's metadata.
    /// </summary>
    public interface IRssMappingService
    {
        Task<RssMappingModel?> LoadMappingAsync(int recordSetId);
        Task SaveMappingAsync(int recordSetId, RssMappingModel mapping);
        Task<RssMappingModel?> DetectOptimalMappingAsync(string rawContent);
    }

    public interface IRssConfigurationService
    {
        int DefaultMaxItems { get; }
        int PreviewMaxItems { get; }
        bool PreserveRecentFiles { get; }
        int CacheExpirationMinutes { get; }
        int FileAgeThresholdHours { get; }
        int MaxMediaFileSizeMB { get; }
        int RssDownloadTimeoutSeconds { get; }
        int MediaDownloadTimeoutSeconds { get; }
        RssSecuritySettings SecuritySettings { get; }
        /// <summary>
        /// overrideMaxItems is optional and defaults to null.
        /// </summary>
        RssMediaProcessingOptions GetMediaProcessingOptions(int? overrideMaxItems = null);
    }

    /// <summary>
    /// Downloads the media of a RecordSet and points its XML at the local copies.
    /// </summary>
    public interface IRssMediaProcessor
    {
        Task<string> ProcessMediaAndUpdateXmlAsync(string transformedXml, int recordSetId, RssMediaProcessingOptions options);
    }

    public interface IRssTransformService
    {
        Task<TransformResult> TransformAsync(TransformRequest request);
        Task<string> DetectFeedTypeAsync(string sourceXml);
        Task<bool> ValidateTransformedXmlAsync(string transformedXml);
        Task<string[]> ExtractMediaUrlsAsync(string transformedXml);
    }
    /// <summary>
    /// RSS:Security settings (appsettings.json).
    /// </summary>
    public class RssSecuritySettings
    {
        /// <summary>
        /// Defaults kept unless they are set: 10 MB, 5 redirects, 60 requests per minute.
        /// </summary>
        public int MaxRssSizeMB { get; set; } = 10;
        public int MaxRedirects { get; set; } = 5;
        public int RequestsPerMinute { get; set; } = 60;
    }

    /// <summary>
    /// The int members start at 0, PreserveRecentFiles at false and MediasDir at null until they
    /// are set; IRssConfigurationService.GetMediaProcessingOptions returns this type.
    /// </summary>
    public class RssMediaProcessingOptions
    {
        public int MaxItems { get; set; }
        public bool PreserveRecentFiles { get; set; }
        public string MediasDir { get; set; }
        public int FileAgeThresholdHours { get; set; }
        public int MaxFileSizeMB { get; set; }
        public int DownloadTimeoutSeconds { get; set; }
    }

}
