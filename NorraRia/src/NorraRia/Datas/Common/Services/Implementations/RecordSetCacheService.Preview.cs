using System.Text;
using Microsoft.Extensions.Logging;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// The container configuration's RecordSets: a temporary one (RefCount -1, 24 h) per new URL, the
    /// RecordSet already kept for a URL, its processed data (recordset.xml / recordset.json of its
    /// cache folder), made permanent (RefCount 0, no expiry) when the configuration is saved.
    /// </summary>
    public partial class RecordSetCacheService
    {
        private readonly string _cacheBasePath;

        public async Task<int> CreateTemporaryRecordSetAsync(string sourceUrl, string? sourceType, int? updateFrequency)
        {
            // Any RecordSet for the URL is reused, whether temporary or permanent, so a URL gets
            // one RecordSet.
            RecordSetCacheModel? existing = await _repository.GetRecordSetBySourceUrlAsync(sourceUrl);
            if (existing != null)
            {
                return existing.Id;
            }
            // The new row is temporary (RefCount -1) and expires after 24 h.
            int id = await _repository.CreateTemporaryRecordSetAsync(sourceUrl, _cacheBasePath, sourceType, updateFrequency);
            _logger.LogInformation("Temporary RecordSet {Id} for {Url}", id, sourceUrl);
            return id;
        }

        public async Task<int?> GetExistingRecordSetIdAsync(string sourceUrl)
        {
            RecordSetCacheModel? existing = await _repository.GetRecordSetBySourceUrlAsync(sourceUrl);
            // Temporary RecordSets (RefCount below 0) are reported as not existing.
            return existing != null && existing.RefCount >= 0 ? existing.Id : null;
        }

        public async Task<string?> GetRecordSetDataAsync(int recordSetId, string format)
        {
            // Any format other than "json" reads the XML file. A file not yet produced returns
            // null.
            string path = Path.Combine(_cacheBasePath, recordSetId.ToString(), format == "json" ? "recordset.json" : "recordset.xml");
            return File.Exists(path) ? await File.ReadAllTextAsync(path, Encoding.UTF8) : null;
        }

        public async Task MarkRecordSetAsPermanentAsync(int recordSetId)
        {
            RecordSetCacheModel? recordSet = await _repository.GetRecordSetByIdAsync(recordSetId);
            if (recordSet == null)
            {
                throw new InvalidOperationException($"RecordSet {recordSetId} introuvable");
            }
            // Only a temporary count is raised to 0. A positive RefCount is left as it is.
            if (recordSet.RefCount < 0)
            {
                await _repository.UpdateRefCountAsync(recordSetId, 0);
            }
            // The expiry is always cleared, so the cleanup never deletes this RecordSet.
            await _repository.SetExpirationDateAsync(recordSetId, null);
        }

        public Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string? title)
        {
            return _repository.UpdateRecordSetTitleAsync(recordSetId, title);
        }
    }
}
