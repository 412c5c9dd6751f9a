/*
 * Deletes or counts the encoding-config.json files found in each immediate subdirectory of
 * MediasDir/misc/cache/rss, where each subdirectory stands for one RecordSet. Cleanup deletes a
 * file only when a metadata.json sits next to it, while counting ignores that condition, so the
 * count can be higher than what cleanup removes. Both methods build the cache path from the
 * injected configuration's MediasDir, and log errors and return a number instead of throwing.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Common.Services.Utilities
{
    /// <summary>
    /// Utilitaire pour nettoyer les anciens fichiers encoding-config.json du cache
    /// </summary>
    public class EncodingConfigCleanupUtility
    {
        /// <summary>
        /// Only MediasDir is read from it, as the root of the RSS cache path.
        /// </summary>
        private readonly ITVToolsConfiguration _configuration;
        private readonly ILogger<EncodingConfigCleanupUtility> _logger;

        public EncodingConfigCleanupUtility(ITVToolsConfiguration configuration, ILogger<EncodingConfigCleanupUtility> logger)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Nettoie tous les fichiers encoding-config.json du cache RSS
        /// </summary>
        /// <returns>Nombre de fichiers supprimés</returns>
        public async Task<int> CleanupObsoleteEncodingConfigFiles()
        {
            // Declared outside the try so the outer catch can return how many files were already
            // deleted instead of zero.
            int deletedCount = 0;

            try
            {
                // Returns 0 without touching the disk when MediasDir is null or empty.
                if (string.IsNullOrEmpty(_configuration?.MediasDir))
                {
                    _logger.LogError("Configuration.MediasDir est null ou vide.");
                    return 0;
                }

                // Obtenir le répertoire du cache RSS
                var cacheDir = Path.Combine(_configuration.MediasDir, "misc", "cache", "rss");

                // A missing cache directory is treated as nothing to clean, so it is logged at
                // information level rather than as an error.
                if (!Directory.Exists(cacheDir))
                {
                    _logger.LogInformation("Répertoire cache RSS non trouvé, aucun nettoyage nécessaire");
                    return 0;
                }

                // Parcourir tous les sous-répertoires de recordsets
                var recordSetDirs = Directory.GetDirectories(cacheDir);

                // Only the first level of subdirectories is scanned, and nested folders are not
                // searched.
                foreach (var recordSetDir in recordSetDirs)
                {
                    var encodingConfigFile = Path.Combine(recordSetDir, "encoding-config.json");

                    if (File.Exists(encodingConfigFile))
                    {
                        // A per-file try lets one failing delete be logged while the loop goes on
                        // with the remaining directories, and the failed file is not counted.
                        try
                        {
                            // Vérifier que le fichier metadata.json existe aussi (pour confirmer que c'est un cache TVTools)
                            var metadataFile = Path.Combine(recordSetDir, "metadata.json");

                            // metadata.json marks the folder as a cache directory, and without it
                            // the file is kept and only a warning is logged.
                            if (File.Exists(metadataFile))
                            {
                                // Supprimer le fichier encoding-config.json
                                File.Delete(encodingConfigFile);
                                deletedCount++;

                                // The folder name is logged as the RecordSet id.
                                var recordSetId = Path.GetFileName(recordSetDir);
                                _logger.LogInformation("Fichier encoding-config.json supprimé pour RecordSet {RecordSetId}", recordSetId);
                            }
                            else
                            {
                                _logger.LogWarning("metadata.json manquant dans {RecordSetDir}, encoding-config.json conservé", recordSetDir);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Erreur lors de la suppression de {EncodingConfigFile}", encodingConfigFile);
                        }
                    }
                }

                _logger.LogInformation("Nettoyage terminé : {DeletedCount} fichiers encoding-config.json supprimés", deletedCount);
                return deletedCount;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du nettoyage des fichiers encoding-config.json");
                // Returns the partial count gathered before the failure.
                return deletedCount;
            }
        }

        /// <summary>
        /// Compte les fichiers encoding-config.json existants sans les supprimer
        /// </summary>
        /// <returns>Nombre de fichiers trouvés</returns>
        public async Task<int> CountObsoleteEncodingConfigFiles()
        {
            try
            {
                if (string.IsNullOrEmpty(_configuration?.MediasDir))
                {
                    _logger.LogError("Configuration.MediasDir est null ou vide.");
                    return 0;
                }

                // This path must match the one built in CleanupObsoleteEncodingConfigFiles, or the
                // count would describe a different folder.
                var cacheDir = Path.Combine(_configuration.MediasDir, "misc", "cache", "rss");

                if (!Directory.Exists(cacheDir))
                    return 0;

                int foundCount = 0;
                var recordSetDirs = Directory.GetDirectories(cacheDir);

                foreach (var recordSetDir in recordSetDirs)
                {
                    var encodingConfigFile = Path.Combine(recordSetDir, "encoding-config.json");
                    // Counted whether or not metadata.json exists; for example, 5 files found with
                    // 2 lacking metadata.json means cleanup would delete only 3.
                    if (File.Exists(encodingConfigFile))
                    {
                        foundCount++;
                    }
                }

                _logger.LogInformation("{Count} fichiers encoding-config.json trouvés dans le cache", foundCount);
                return foundCount;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du comptage des fichiers encoding-config.json");
                // Unlike cleanup, any error here returns 0 rather than a partial count.
                return 0;
            }
        }
    }
}
