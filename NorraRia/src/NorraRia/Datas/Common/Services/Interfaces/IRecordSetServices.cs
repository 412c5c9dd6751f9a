using System.ServiceModel.Syndication;
using System.Xml.Linq;
using NorraRia.Models.Recordset;
using NorraRia.Models.Recordset.Metadata;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Where a RecordSet's cache lives (RecordSetPathService).
    /// </summary>
    public interface IRecordSetPathService
    {
        string GetRecordSetCachePath(RecordSetCacheModel recordSet, string mediasDir);
        bool ValidateMediaRootPath(string path);
    }

    /// <summary>
    /// Unused RecordSets: listed, deactivated, deletion planned (RecordSetLifecycleService).
    /// </summary>
    public interface IRecordSetLifecycleService
    {
        /// <summary>
        /// This method and DeactivateUnusedRecordSetsAsync both default to 90 days; change them
        /// together to keep listing and deactivation in step.
        /// </summary>
        Task<List<RecordSetCacheModel>> GetUnusedRecordSetsAsync(int daysSinceLastDeviceAccess = 90);
        Task<int> DeactivateUnusedRecordSetsAsync(int daysThreshold = 90);
        Task<bool> ScheduleDeletionAsync(int recordSetId, DateTime deletionDate);
        Task<List<RecordSetCacheModel>> GetRecordSetsScheduledForDeletionAsync();
    }

    /// <summary>
    /// A RecordSet's metadata.json, V2 layout (RecordSetMetadataService).
    /// </summary>
    public interface IRecordSetMetadataService
    {
        /// <summary>
        /// Nullable result; callers must handle null before reading the metadata.
        /// </summary>
        Task<RecordSetMetadataV2?> ReadMetadataAsync(string filePath);
        Task WriteMetadataAsync(RecordSetMetadataV2 metadata, string filePath);
        Task<RecordSetMetadataV2> CreateMetadataFromConfigurationAsync(int recordSetId, ContainerConfiguration configuration);
        Task UpdateMetadataAsync(RecordSetMetadataV2 metadata, int itemCount);
    }

    /// <summary>
    /// Edits of XML data files and users' stats (XmlDataService).
    /// </summary>
    public interface IXmlDataService
    {
        Task<string> UpdateXmlPropertyAsync(string filePath, int recordId, string property, string value);
        Task<string> UpdateAttendanceDataAsync(string filePath, int recordId, int actionType, string value = "");
        Task<bool> SaveUserStatsAsync(string userId, string statsData);
        Task<string> GetUserInfoAsync(int userId);
    }

    /// <summary>
    /// Images of a feed's item (RssImageExtractor).
    /// </summary>
    public interface IRssImageExtractor
    {
        /// <summary>
        /// Two overloads: one reads a parsed SyndicationItem, the other a raw XElement with an
        /// explicit imagePath.
        /// </summary>
        string ExtractImageUrl(SyndicationItem item);
        string ExtractImageUrl(XElement element, string imagePath);
        List<ImageInfo> ExtractAllImageUrls(SyndicationItem item);
        /// <summary>
        /// Same split as ExtractImageUrl; this overload takes an array of searchPatterns rather
        /// than a single path.
        /// </summary>
        List<ImageInfo> ExtractAllImageUrls(XElement element, string[] searchPatterns);
    }

    /// <summary>
    /// An image found in an item: where it was found (enclosure, media:content, description ...).
    /// </summary>
    public class ImageInfo
    {
        /// <summary>
        /// Url starts as an empty string rather than null; Type, Width, Height, Size and Source
        /// stay null unless set.
        /// </summary>
        public string Url { get; set; } = "";
        public string? Type { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public long? Size { get; set; }
        public string? Source { get; set; }
    }

    /// <summary>
    /// Fields of a RecordSet's source (RssFieldDetectionService).
    /// </summary>
    public interface IRssFieldDetectionService
    {
        Task<List<RssFieldInfo>> LoadAvailableFieldsAsync(int recordSetId);
        Task<List<RssFieldInfo>> DetectFieldsFromXmlAsync(string xmlContent);
        /// <summary>
        /// Nullable result, unlike the two list methods above.
        /// </summary>
        Task<RssMappingInfo?> LoadExistingMappingAsync(int recordSetId);
    }

    /// <summary>
    /// Path, DisplayName and SampleValue start empty rather than null; DataType starts as "text"
    /// and DefaultSelected as false.
    /// </summary>
    public class RssFieldInfo
    {
        public string Path { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string SampleValue { get; set; } = "";
        public string DataType { get; set; } = "text";
        public bool DefaultSelected { get; set; }
    }

    /// <summary>
    /// Every member starts as an empty string, so an unset mapping entry reads "" rather than null.
    /// </summary>
    public class RssMappingInfo
    {
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string Link { get; set; } = "";
        public string PubDate { get; set; } = "";
        public string Category { get; set; } = "";
        public string Rights { get; set; } = "";
        public string Enclosure { get; set; } = "";
        public string FeedType { get; set; } = "";
    }
}
