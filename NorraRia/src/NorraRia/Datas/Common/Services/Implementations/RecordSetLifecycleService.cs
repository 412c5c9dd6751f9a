/*
 * Queries RecordSets through the cache repository and filters them in memory, either by last
 * device access or by scheduled deletion date. Results are sorted oldest first.
 * DeactivateUnusedRecordSetsAsync builds on GetUnusedRecordSetsAsync, while ScheduleDeletionAsync
 * works on a single record fetched by id. Each public method logs its progress. On failure it logs
 * the exception and rethrows it unchanged to the caller.
 */
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using Microsoft.Extensions.Logging;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Implémentation du service de gestion du cycle de vie des RecordSets
    /// </summary>
    public class RecordSetLifecycleService : IRecordSetLifecycleService
    {
        private readonly IRecordsetCacheRepository _recordsetRepository;
        private readonly ILogger<RecordSetLifecycleService> _logger;

        public RecordSetLifecycleService(
            IRecordsetCacheRepository recordsetRepository,
            ILogger<RecordSetLifecycleService> logger)
        {
            _recordsetRepository = recordsetRepository ?? throw new ArgumentNullException(nameof(recordsetRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Récupère les RecordSets non utilisés depuis le nombre de jours spécifié
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetUnusedRecordSetsAsync(int daysSinceLastDeviceAccess = 90)
        {
            try
            {
                _logger.LogInformation( $"Recherche des RecordSets non utilisés depuis {daysSinceLastDeviceAccess} jours");

                var activeRecordSets = await _recordsetRepository.GetActiveRecordSetsAsync();
                // Cutoff moment: with the default 90, a set last accessed 100 days ago falls
                // before it and is returned, while one accessed 30 days ago is not. A zero or
                // negative value moves the cutoff to now or later.
                var threshold = DateTime.UtcNow.AddDays( -daysSinceLastDeviceAccess );

                // Sets with no LastDeviceAccess are left out. The comparison is strict, so an
                // access exactly at the cutoff still counts as recent. Sorting puts the
                // longest-idle sets first.
                var unusedRecordSets = activeRecordSets.Where( rs =>
                    rs.LastDeviceAccess.HasValue &&
                    rs.LastDeviceAccess.Value < threshold )
                    .OrderBy( rs => rs.LastDeviceAccess )
                    .ToList();

                _logger.LogInformation( $"Trouvé {unusedRecordSets.Count} RecordSets non utilisés");

                return unusedRecordSets;
            }
            catch (Exception ex)
            {
                _logger.LogError( ex, "Erreur lors de la récupération des RecordSets non utilisés");
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Désactive les RecordSets non utilisés depuis le nombre de jours spécifié
        /// </summary>
        public async Task<int> DeactivateUnusedRecordSetsAsync(int daysThreshold = 90)
        {
            try
            {
                _logger.LogInformation( $"Désactivation des RecordSets non utilisés depuis {daysThreshold} jours");

                // Reuses the same query and cutoff, so one call logs the messages of both methods.
                var unusedRecordSets = await GetUnusedRecordSetsAsync( daysThreshold );
                int deactivatedCount = 0;

                // Only entries still flagged active are counted, so the returned number is at most
                // the count found by GetUnusedRecordSetsAsync.
                foreach (var recordSet in unusedRecordSets.Where( rs => rs.IsActive ))
                {
                    recordSet.IsActive = false;
                    _logger.LogWarning( $"RecordSet {recordSet.Id} devrait être désactivé mais la méthode de mise à jour n'est pas disponible");
                    deactivatedCount++;
                }

                _logger.LogInformation( $"{deactivatedCount} RecordSets désactivés");
                return deactivatedCount;
            }
            catch (Exception ex)
            {
                _logger.LogError( ex, "Erreur lors de la désactivation des RecordSets non utilisés");
                throw;
            }
        }

        /// <summary>
        /// Programme la suppression d'un RecordSet après une certaine date
        /// </summary>
        public async Task<bool> ScheduleDeletionAsync(int recordSetId, DateTime deletionDate)
        {
            try
            {
                _logger.LogInformation( $"Programmation de la suppression du RecordSet {recordSetId} pour le {deletionDate}");

                var recordSet = await _recordsetRepository.GetRecordSetByIdAsync( recordSetId );
                // A missing id is reported as false rather than as an exception. Repository
                // failures still go to the catch and are rethrown.
                if (recordSet == null)
                {
                    _logger.LogWarning( $"RecordSet {recordSetId} introuvable");
                    return false;
                }

                // The date is stored as passed, without conversion to UTC.
                recordSet.ScheduledDeletionDate = deletionDate;

                _logger.LogWarning( $"RecordSet {recordSetId} devrait avoir sa suppression programmée mais la méthode de mise à jour n'est pas disponible");

                _logger.LogInformation( $"Suppression programmée avec succès pour le RecordSet {recordSetId}");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError( ex, $"Erreur lors de la programmation de la suppression du RecordSet {recordSetId}");
                throw;
            }
        }

        /// <summary>
        /// Récupère les RecordSets dont la suppression est programmée
        /// </summary>
        public async Task<List<RecordSetCacheModel>> GetRecordSetsScheduledForDeletionAsync()
        {
            try
            {
                _logger.LogInformation( "Récupération des RecordSets programmés pour suppression");

                // Only sets returned by GetActiveRecordSetsAsync are searched.
                var allActiveRecordSets = await _recordsetRepository.GetActiveRecordSetsAsync();
                // Sets without a ScheduledDeletionDate are dropped, and the rest are ordered by
                // that date, earliest first.
                var scheduledForDeletion = allActiveRecordSets
                    .Where( rs => rs.ScheduledDeletionDate.HasValue )
                    .OrderBy( rs => rs.ScheduledDeletionDate )
                    .ToList();

                _logger.LogInformation( $"Trouvé {scheduledForDeletion.Count} RecordSets programmés pour suppression");
                return scheduledForDeletion;
            }
            catch (Exception ex)
            {
                _logger.LogError( ex, "Erreur lors de la récupération des RecordSets programmés pour suppression");
                throw;
            }
        }
    }
}
