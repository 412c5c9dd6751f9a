using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Resolves where a RecordSet's cache folder lives. Public and private RecordSets use different
    /// roots.
    /// </summary>
    public class RecordSetPathService : IRecordSetPathService
    {
        private readonly ILogger<RecordSetPathService> _logger;
        private readonly ITVToolsConfiguration _tvToolsConfig;

        public RecordSetPathService(
            ILogger<RecordSetPathService> logger,
            ITVToolsConfiguration tvToolsConfig)
        {
            _logger = logger;
            _tvToolsConfig = tvToolsConfig;
        }

        /// <summary>
        /// Détermine le chemin du cache pour un RecordSet donné
        /// </summary>
        public string GetRecordSetCachePath(RecordSetCacheModel recordSet, string mediasDir)
        {
            // A public RecordSet with Id 42 resolves to <mediasDir>/misc/cache/rss/42. A private
            // one resolves to <MediaRootPath>/_cache/rss/42 and ignores mediasDir.
            if (!recordSet.IsPrivate)
            {
                // RecordSet publics
                return Path.Combine(mediasDir, "misc", "cache", "rss", recordSet.Id.ToString());
            }
            else
            {
                // MediaRootPath contient déjà le chemin complet jusqu'au dossier racine du media
                // Le cache se trouve directement dans ce dossier
                if (string.IsNullOrEmpty(recordSet.MediaRootPath))
                {
                    throw new InvalidOperationException($"RecordSet privé {recordSet.Id} sans MediaRootPath");
                }

                // Validation runs before the path is combined, so a rejected MediaRootPath throws
                // instead of returning a path.
                if (!ValidateMediaRootPath(recordSet.MediaRootPath))
                {
                    throw new System.Security.SecurityException($"MediaRootPath invalide pour RecordSet {recordSet.Id}");
                }
                
                // Le cache est stocké dans _cache/rss/{recordSetId} dans le dossier media
                return Path.Combine(recordSet.MediaRootPath, "_cache", "rss", recordSet.Id.ToString());
            }
        }

        /// <summary>
        /// Valide qu'un chemin mediaRootPath est sûr (anti path traversal)
        /// </summary>
        public bool ValidateMediaRootPath(string path)
        {
            // The cheap string checks run before GetFullPath. Any "..", even inside a name like
            // "a..b", causes rejection.
            if (string.IsNullOrWhiteSpace(path))
                return false;

            // Interdire les tentatives de path traversal
            if (path.Contains(".."))
                return false;
            
            // Interdire les chemins avec ~ (home directory)
            if (path.Contains("~"))
                return false;

            // Vérifier que le chemin est absolu
            if (!Path.IsPathRooted(path))
                return false;

            // Vérifier que le chemin est dans la zone autorisée (MediasDir)
            try
            {
                // GetFullPath can throw on malformed paths; that case is caught below and returns
                // false. The prefix check against MediasDir ignores case.
                var fullPath = Path.GetFullPath(path);
                var baseMediasDir = _tvToolsConfig.MediasDir;
                var baseTrimmed = baseMediasDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var fullTrimmed = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                
                // Le chemin doit commencer par MediasDir
                if (!string.Equals(fullTrimmed, baseTrimmed, StringComparison.OrdinalIgnoreCase)
                    && !fullPath.StartsWith(baseTrimmed + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogWarning("Tentative d'accès hors de {MediasDir}: {Path}", baseMediasDir, path);
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur validation path: {Path}", path);
                return false;
            }

            return true;
        }
    }
}
