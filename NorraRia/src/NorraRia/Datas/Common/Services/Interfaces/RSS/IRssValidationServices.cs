using NorraRia.Models.Container;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Interfaces.RSS
{
    /// <summary>
    /// Checks of a feed, of its mapping and of the transformed XML (RssValidationService).
    /// </summary>
    public interface IRssValidationService
    {
        Task<RssValidationResult> ValidateFeedAsync(string sourceXml);
        Task<RssValidationResult> ValidateMappingAsync(RssMappingModel mapping, string sourceXml);
        Task<RssValidationResult> ValidateTransformationAsync(string transformedXml);
        Task<RssValidationResult> ValidateUrlAsync(string url);
        RssValidationResult ValidateSize(string content, int maxSizeKb = 5000);
        RssValidationResult ValidateEncoding(string content, string declaredEncoding);
    }

    /// <summary>
    /// The downloaded media of a RecordSet, by original URL (RssMediaMappingService).
    /// </summary>
    public interface IRssMediaMappingService
    {
        Task<RssMediaMapping> LoadMappingAsync(int recordSetId);
        Task SaveMappingAsync(RssMediaMapping mapping);
        Task<string> AddOrUpdateMediaAsync(int recordSetId, string originalUrl, string localFileName, long fileSize, string contentType);
        Task<RssMediaInfo?> GetMediaByUrlAsync(int recordSetId, string originalUrl);
        Task<int> CleanOrphanedMediasAsync(int recordSetId, string recordsetXml);
        Task UpdateReferenceCountsAsync(int recordSetId, string recordsetXml);
    }
}
