using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Recordset;
using NorraRia.Datas.Databases.Recordset.Implementations;

namespace NorraRia.Datas.Databases.Recordset.Interfaces
{
    /// <summary>
    /// Taken from the public members of RecordsetCacheRepository.
    /// </summary>
    public interface IRecordsetCacheRepository
    {
        Task<RecordSetCacheModel?> GetRecordSetByIdAsync(int id);
        Task<int> CreateRecordSetAsync(string sourceUrl, string cachePath, string? sourceType, int? updateFrequency);
        Task<RecordSetCacheModel?> GetRecordSetBySourceUrlAsync(string sourceUrl);
        Task UpdateLastAccessAsync(int id);
        Task UpdateLastFetchAsync(int id);
        Task DeleteRecordSetAsync(int id);
        /// <summary>
        /// These change the count relative to its current value. UpdateRefCountAsync takes an
        /// absolute refCount.
        /// </summary>
        Task IncrementRefCountAsync(int id);
        Task DecrementRefCountAsync(int id);
        Task<List<RecordSetCacheModel>> GetActiveRecordSetsAsync();
        /// <summary>
        /// daysThreshold defaults to 0 when omitted.
        /// </summary>
        Task<List<RecordSetCacheModel>> GetExpiredRecordSetsAsync(int daysThreshold = 0);
        Task<List<RecordSetCacheModel>> GetUnusedRecordSetsAsync(DateTime lastAccessThreshold);
        Task<List<RecordSetCacheModel>> GetRecordSetsToUpdateAsync();
        Task SetExpirationDateAsync(int id, DateTime? expiresAt);
        Task<int> CreateTemporaryRecordSetAsync(string sourceUrl, string cachePath, string? sourceType, int? updateFrequency);
        Task<List<RecordSetCacheModel>> GetTemporaryRecordSetsAsync();
        Task<List<RecordSetCacheModel>> GetAllRecordSetsAsync();
        Task UpdateRefCountAsync(int id, int refCount);
        /// <summary>
        /// Takes the same sourceUrl as GetRecordSetBySourceUrlAsync, and both return null-able
        /// models.
        /// </summary>
        Task<RecordSetCacheModel?> GetByUrlAsync(string sourceUrl);
        Task<bool> UpdateRecordSetTitleAsync(int recordSetId, string? title);
        Task<bool> UpdateRecordSetSourceTypeAsync(int recordSetId, string? sourceType);
        Task<bool> UpdateRecordSetFrequencyAsync(int recordSetId, int frequencyMinutes);
        Task UpdateLastDeviceAccessAsync(int recordSetId);
        Task<List<RecordSetCacheModel>> GetFeaturedAsync();
        Task<List<RecordSetCacheModel>> GetByMediaRootIdAsync(int mediaRootId);
        Task<bool> UpdateRecordSetErrorStateAsync(int recordSetId, int consecutiveFailures, string? lastErrorMessage, DateTime? lastErrorDate);
        Task<bool> DeactivateRecordSetAsync(int recordSetId, string deactivationType, string reason);
        /// <summary>
        /// deactivationType and reason are optional and default to null. The call returns an int
        /// rather than a bool.
        /// </summary>
        Task<int> SetAllActiveStatusAsync(bool isActive, string? deactivationType = null, string? reason = null);
        Task<bool> ReactivateRecordSetAsync(int recordSetId);
        Task<RecordSetCacheModel?> GetAnyTemporaryRecordSetAsync();
        Task UpdateRecordSetSourceAsync(int recordSetId, string sourceUrl, string? sourceType);
        /// <summary>
        /// Temporary record sets are looked up by a session id that UpdateRecordSetSessionIdAsync
        /// stores.
        /// </summary>
        Task<RecordSetCacheModel?> GetTemporaryRecordSetForSessionAsync(string sessionId);
        Task UpdateRecordSetSessionIdAsync(int recordSetId, string sessionId);
    }
}
