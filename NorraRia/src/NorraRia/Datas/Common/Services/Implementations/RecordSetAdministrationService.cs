using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Forced update of a RecordSet: its source goes through the RSS pipeline (SecureRssOrchestratorV2)
    /// into its cache (MediasDir/misc/cache/rss/Id/recordset.xml); LastFetch on success, the failure
    /// count and message otherwise. New releases: items (link and title) not in the cache before.
    /// </summary>
    public class RecordSetAdministrationService : IRecordSetAdministrationService
    {
        private readonly IRecordsetCacheRepository _repository;
        private readonly IRssOrchestrator _rssOrchestrator;
        private readonly ITVToolsConfiguration _configuration;
        private readonly ILogger<RecordSetAdministrationService> _logger;

        public RecordSetAdministrationService(
            IRecordsetCacheRepository repository,
            IRssOrchestrator rssOrchestrator,
            ITVToolsConfiguration configuration,
            ILogger<RecordSetAdministrationService> logger)
        {
            _repository = repository;
            _rssOrchestrator = rssOrchestrator;
            _configuration = configuration;
            _logger = logger;
        }

        public async Task<RecordSetUpdateResult> ForceRecordsetUpdate(string hash)
        {
            // All RecordSets are loaded and filtered in memory. The first one matching the hash is
            // used.
            var recordSet = (await _repository.GetAllRecordSetsAsync()).FirstOrDefault(r => r.Hash == hash);
            if (recordSet == null)
            {
                return new RecordSetUpdateResult { Success = false, Message = $"RecordSet {hash} introuvable" };
            }

            var recordsetFile = Path.Combine(_configuration.MediasDir, "misc", "cache", "rss", recordSet.Id.ToString(), "recordset.xml");
            // Keys are read before the pipeline rewrites the file. With no file yet, the set is
            // empty and every item of a first fetch counts as new.
            var before = ReadItemKeys(recordsetFile);

            var result = await _rssOrchestrator.ProcessRssFeedAsync(recordSet.SourceUrl, recordSet.Id);
            if (!result.Success)
            {
                _logger.LogWarning($"[RECORDSET_ADMIN] RecordSet {recordSet.Id}: {result.Message}");
                // The failure count is the loaded value plus one. The message and local time are
                // stored with it.
                await _repository.UpdateRecordSetErrorStateAsync(recordSet.Id, recordSet.ConsecutiveFailures + 1, result.Message, DateTime.Now);
                return new RecordSetUpdateResult { Success = false, Message = result.Message };
            }

            await _repository.UpdateLastFetchAsync(recordSet.Id);
            // The error state is reset only when there were failures, which avoids a needless
            // write.
            if (recordSet.ConsecutiveFailures > 0)
            {
                await _repository.UpdateRecordSetErrorStateAsync(recordSet.Id, 0, null, null);
            }

            // This counts distinct link|title keys absent before. Removed items do not lower the
            // count, and a retitled item counts as new.
            var newReleases = ReadItemKeys(recordsetFile).Count(k => !before.Contains(k));
            return new RecordSetUpdateResult { Success = true, NewReleasesCount = newReleases, Message = result.Message };
        }

        private static HashSet<string> ReadItemKeys(string recordsetFile)
        {
            if (!File.Exists(recordsetFile))
            {
                return new HashSet<string>();
            }
            return XDocument.Load(recordsetFile).Descendants("Item")
                .Select(i => (string)i.Element("Link") + "|" + (string)i.Element("Title"))
                .ToHashSet();
        }
    }
}
