using System.Text.Json;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.Container;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// The mapping of a RecordSet, kept in its metadata.json ("Mapping"); detection gives the
    /// standard fields of the feed's type (RSS 2.0, Atom, RDF).
    /// </summary>
    public class RssMappingService : IRssMappingService
    {
        private readonly IRssPersistenceService _persistenceService;
        private readonly IRssTransformService _transformService;
        private readonly IContainerConfigSharedService _containerConfigService;
        private readonly ILogger<RssMappingService> _logger;

        public RssMappingService(IRssPersistenceService persistenceService, IRssTransformService transformService, IContainerConfigSharedService containerConfigService, ILogger<RssMappingService> logger)
        {
            _persistenceService = persistenceService;
            _transformService = transformService;
            _containerConfigService = containerConfigService;
            _logger = logger;
        }

        /// <summary>
        /// The mapping chosen in the container configuration ("mapping" of metadata.json) first,
        /// else the one the pipeline saved last ("Mapping").
        /// </summary>
        public async Task<RssMappingModel?> LoadMappingAsync(int recordSetId)
        {
            // A configured mapping wins even when the pipeline has saved a newer one.
            var configured = await _containerConfigService.LoadMappingConfigurationAsync(recordSetId);
            if (configured != null)
            {
                return configured;
            }
            var metadata = await _persistenceService.LoadMetadataAsync(recordSetId);
            return metadata?.Mapping;
        }

        public async Task SaveMappingAsync(int recordSetId, RssMappingModel mapping)
        {
            // This is a read-modify-write. Existing metadata fields are kept and only Mapping is
            // replaced. Without metadata.json, the new file holds just RecordSetId and the
            // mapping.
            var metadata = await _persistenceService.LoadMetadataAsync(recordSetId) ?? new NorraRia.Models.RSS.RecordSetMetadata { RecordSetId = recordSetId };
            metadata.Mapping = mapping;
            await _persistenceService.SaveMetadataAsync(recordSetId, metadata);
        }

        public async Task<RssMappingModel?> DetectOptimalMappingAsync(string rawContent)
        {
            // Empty or whitespace content returns null without calling detection.
            if (string.IsNullOrWhiteSpace(rawContent))
            {
                return null;
            }
            var feedType = await _transformService.DetectFeedTypeAsync(rawContent);
            _logger.LogInformation($"[RSS_MAPPING] Type de flux détecté: {feedType}");
            var mapping = new RssMappingModel { FeedType = feedType };
            // Only an exact, case-sensitive "atom" changes fields: Atom feeds use summary and
            // updated. RSS 2.0, RDF and any other type keep RssMappingModel's defaults.
            if (feedType == "atom")
            {
                mapping.Description = "summary";
                mapping.PubDate = "updated";
            }
            return mapping;
        }
    }
}
