using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Removes the temporary RecordSets (RefCount -1, made for a preview) once they have expired.
    /// </summary>
    public partial class RecordSetCacheService : IRecordSetCacheService
    {
        private readonly IRecordsetCacheRepository _repository;
        private readonly ILogger<RecordSetCacheService> _logger;

        public RecordSetCacheService(IRecordsetCacheRepository repository, ILogger<RecordSetCacheService> logger, NorraRia.Datas.Configuration.Interfaces.ITVToolsConfiguration configuration)
        {
            // This is the same MediasDir/misc/cache/rss root the RSS pipeline writes each
            // RecordSet folder under.
            _cacheBasePath = Path.Combine(configuration.MediasDir, "misc", "cache", "rss");
            _repository = repository;
            _logger = logger;
        }

        public async Task CleanupTemporaryRecordSetsAsync()
        {
            List<RecordSetCacheModel> temporary = await _repository.GetTemporaryRecordSetsAsync();
            foreach (RecordSetCacheModel recordSet in temporary)
            {
                // A RecordSet without ExpiresAt is never deleted here. The comparison uses local
                // time, so ExpiresAt must be stored as local time.
                if (recordSet.ExpiresAt.HasValue && recordSet.ExpiresAt.Value < DateTime.Now)
                {
                    _logger.LogInformation("Deleting expired temporary RecordSet {Id} ({Url})", recordSet.Id, recordSet.SourceUrl);
                    await _repository.DeleteRecordSetAsync(recordSet.Id);
                }
            }
        }
    }
}
