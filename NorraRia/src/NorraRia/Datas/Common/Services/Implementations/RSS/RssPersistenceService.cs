/*
 * Keeps a file-system cache for RSS record sets, with one folder per positive record set id under
 * MediasDir/misc/cache/rss holding source.xml, recordset.xml, recordset.json and metadata.json.
 * Every method that touches disk first rejects ids of zero or less, resolves the folder with
 * Path.GetFullPath and refuses a path outside the base. SaveCacheFilesAsync writes the non-blank
 * texts and hands the metadata to SaveMetadataAsync, which merges into any existing metadata.json.
 * LoadMetadataAsync reads that file back as a typed object. Errors are logged and turned into
 * false or null instead of being thrown.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS;

/// <summary>
/// Implémentation du service de persistance RSS
/// Utilise le File System avec la configuration TVToolsConfiguration.MediasDir
/// </summary>
public class RssPersistenceService : IRssPersistenceService
{
    /// <summary>
    /// Root of the cache, fixed at construction; every folder and file path in the class is built
    /// from it.
    /// </summary>
    private readonly string _cacheBasePath;
    private readonly ILogger<RssPersistenceService> _logger;

    public RssPersistenceService(
        ITVToolsConfiguration config,
        ILogger<RssPersistenceService> logger)
    {
        // Example: MediasDir "D:\medias" gives D:\medias\misc\cache\rss, and record set 42 is then
        // stored in D:\medias\misc\cache\rss\42.
        _cacheBasePath = Path.Combine(config.MediasDir, "misc", "cache", "rss");
        _logger = logger;
    }

    /// <summary>
    /// Returns true once the folder exists and each non-blank part has been written. Blank or null
    /// parts are skipped with a warning rather than failing, so true does not mean all four files
    /// are present. Any exception, including a null files argument, is caught and gives false.
    /// </summary>
    public async Task<bool> SaveCacheFilesAsync(int recordSetId, CacheFiles files)
    {
        try
        {
            // VALIDATION DU RECORDSET ID pour éviter path traversal
            if (recordSetId <= 0)
            {
                _logger.LogError($"[RSS_PERSISTENCE] RecordSetId invalide: {recordSetId}");
                return false;
            }

            // A positive int prints as digits only, so the folder is always a direct child of the
            // base.
            string cacheDir = Path.Combine(_cacheBasePath, recordSetId.ToString());

            // Vérifier que le chemin résultant reste dans _cacheBasePath (sécurité)
            string resolvedPath = Path.GetFullPath(cacheDir);
            string expectedBase = Path.GetFullPath(_cacheBasePath);

            // The comparison ignores case, and the base is resolved with GetFullPath the same way
            // as the candidate so both sides use the same form.
            if (!resolvedPath.StartsWith(expectedBase, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError($"[RSS_PERSISTENCE] TENTATIVE PATH TRAVERSAL DÉTECTÉE! RecordSetId: {recordSetId}, Path: {cacheDir}");
                return false;
            }

            _logger.LogInformation($"[RSS_PERSISTENCE] SaveCacheFilesAsync pour RecordSet {recordSetId}");
            _logger.LogInformation($"[RSS_PERSISTENCE] CacheDir: {cacheDir}");

            // Créer le dossier si nécessaire
            Directory.CreateDirectory(cacheDir);

            // Écrire source.xml
            string sourcePath;
            // WriteAllTextAsync replaces an existing file. Skipping a blank part therefore leaves
            // the source.xml from an earlier call in place rather than clearing it.
            if (!string.IsNullOrWhiteSpace(files.SourceXml))
            {
                sourcePath = Path.Combine(cacheDir, "source.xml");
                await File.WriteAllTextAsync(sourcePath, files.SourceXml, Encoding.UTF8);
                _logger.LogInformation($"[RSS_PERSISTENCE] source.xml sauvegardé: {sourcePath}");
            }
            else
            {
                _logger.LogWarning("[RSS_PERSISTENCE] source.xml vide ou null, non sauvegardé");
            }

            // Écrire recordset.xml
            if (!string.IsNullOrWhiteSpace(files.RecordsetXml))
            {
                // The same local variable is reused as the target path for each file in turn.
                sourcePath = Path.Combine(cacheDir, "recordset.xml");
                // Debug: Vérifier le contenu avant sauvegarde
                _logger.LogInformation($"[RSS_PERSISTENCE] [DEBUG] RecordsetXml length avant sauvegarde: {files.RecordsetXml.Length}");
                if (files.RecordsetXml.Contains("TVTCloud:"))
                {
                    _logger.LogInformation($"[RSS_PERSISTENCE] [DEBUG] RecordsetXml contient des chemins TVTCloud");
                    // Counts occurrences by splitting. For example, "a TVTCloud:x b TVTCloud:y"
                    // splits into 3 pieces, which gives 2.
                    int tvTCloudCount = files.RecordsetXml.Split("TVTCloud:").Length - 1;
                    _logger.LogInformation($"[RSS_PERSISTENCE] [DEBUG] Nombre de chemins TVTCloud trouvés: {tvTCloudCount}");
                }
                else
                {
                    _logger.LogWarning($"[RSS_PERSISTENCE] [DEBUG] ATTENTION: RecordsetXml ne contient PAS de chemins TVTCloud!");
                    // Logs at most the first 500 characters so a large document does not flood the
                    // log.
                    string preview = files.RecordsetXml.Length > 500 ? files.RecordsetXml.Substring(0, 500) : files.RecordsetXml;
                    _logger.LogWarning($"[RSS_PERSISTENCE] [DEBUG] Aperçu du contenu: {preview}...");
                }
                await File.WriteAllTextAsync(sourcePath, files.RecordsetXml, Encoding.UTF8);
                _logger.LogInformation($"[RSS_PERSISTENCE] recordset.xml sauvegardé: {sourcePath}");
                // Debug: Lire le fichier sauvegardé pour vérifier
                if (File.Exists(sourcePath))
                {
                    // Reads back the file just written only to log its length and whether the
                    // marker is still there. What it finds never changes the return value.
                    string savedContent = await File.ReadAllTextAsync(sourcePath, Encoding.UTF8);
                    _logger.LogInformation($"[RSS_PERSISTENCE] [DEBUG] Fichier sauvegardé, length: {savedContent.Length}");
                    if (savedContent.Contains("TVTCloud:"))
                    {
                        _logger.LogInformation($"[RSS_PERSISTENCE] [DEBUG] Fichier sauvegardé contient des chemins TVTCloud");
                    }
                    else
                    {
                        _logger.LogWarning($"[RSS_PERSISTENCE] [DEBUG] ATTENTION: Fichier sauvegardé ne contient PAS de chemins TVTCloud!");
                    }
                }
            }
            else
            {
                _logger.LogWarning("[RSS_PERSISTENCE] recordset.xml vide ou null, non sauvegardé");
            }

            // Écrire recordset.json
            if (!string.IsNullOrWhiteSpace(files.RecordsetJson))
            {
                sourcePath = Path.Combine(cacheDir, "recordset.json");
                await File.WriteAllTextAsync(sourcePath, files.RecordsetJson, Encoding.UTF8);
                _logger.LogInformation($"[RSS_PERSISTENCE] recordset.json sauvegardé: {sourcePath}");
            }
            else
            {
                _logger.LogWarning("[RSS_PERSISTENCE] recordset.json vide ou null, non sauvegardé");
            }

            // Écrire metadata.json
            if (files.Metadata != null)
            {
                // The bool returned by SaveMetadataAsync is not checked here. A failure inside it
                // is logged there, but this method still logs success and returns true.
                await SaveMetadataAsync(recordSetId, files.Metadata);
                _logger.LogInformation($"[RSS_PERSISTENCE] metadata.json sauvegardé pour RecordSet {recordSetId}");
            }
            else
            {
                _logger.LogWarning("[RSS_PERSISTENCE] metadata.json null, non sauvegardé");
            }

            _logger.LogInformation($"[RSS_PERSISTENCE] Tous les fichiers de cache sauvegardés pour RecordSet {recordSetId}");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_PERSISTENCE] Erreur sauvegarde cache RecordSet {recordSetId}");
            return false;
        }
    }

    /// <summary>
    /// Returns null for an invalid id, a path outside the base, a missing file, or a read or parse
    /// error, so callers cannot tell these cases apart. Deserialization uses default options, which
    /// match property names case-sensitively against the keys SaveMetadataAsync writes.
    /// </summary>
    public async Task<RecordSetMetadata?> LoadMetadataAsync(int recordSetId)
    {
        try
        {
            // VALIDATION DU RECORDSET ID pour éviter path traversal
            if (recordSetId <= 0)
            {
                _logger.LogError($"[RSS_PERSISTENCE] RecordSetId invalide: {recordSetId}");
                return null;
            }

            string metadataPath = Path.Combine(_cacheBasePath, recordSetId.ToString(), "metadata.json");

            // Vérifier que le chemin résultant reste dans _cacheBasePath (sécurité)
            string resolvedPath = Path.GetFullPath(metadataPath);
            string expectedBase = Path.GetFullPath(_cacheBasePath);

            if (!resolvedPath.StartsWith(expectedBase, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError($"[RSS_PERSISTENCE] TENTATIVE PATH TRAVERSAL DÉTECTÉE! RecordSetId: {recordSetId}");
                return null;
            }

            // A missing file is logged as an error that points at the MediasDir configuration,
            // because the folder is derived from that setting.
            if (!File.Exists(metadataPath))
            {
                _logger.LogError($"[RSS_PERSISTENCE] Configuration invalide - metadata.json introuvable pour RecordSet {recordSetId} dans {_cacheBasePath}. Vérifiez la configuration MediasDir.");
                return null;
            }

            string json = await File.ReadAllTextAsync(metadataPath, Encoding.UTF8);
            RecordSetMetadata? metadata = JsonSerializer.Deserialize<RecordSetMetadata>(json);

            _logger.LogDebug($"[RSS_PERSISTENCE] Métadonnées chargées pour RecordSet {recordSetId}");
            return metadata;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_PERSISTENCE] Erreur chargement métadonnées RecordSet {recordSetId}");
            return null;
        }
    }

    /// <summary>
    /// Merges rather than replaces: keys already in metadata.json that this method does not set are
    /// carried over unchanged, and then the known fields are overwritten.
    /// </summary>
    public async Task<bool> SaveMetadataAsync(int recordSetId, RecordSetMetadata metadata)
    {
        try
        {
            // VALIDATION DU RECORDSET ID pour éviter path traversal
            if (recordSetId <= 0)
            {
                _logger.LogError($"[RSS_PERSISTENCE] RecordSetId invalide: {recordSetId}");
                return false;
            }

            string cacheDir = Path.Combine(_cacheBasePath, recordSetId.ToString());

            // Vérifier que le chemin résultant reste dans _cacheBasePath (sécurité)
            string resolvedPath = Path.GetFullPath(cacheDir);
            string expectedBase = Path.GetFullPath(_cacheBasePath);

            if (!resolvedPath.StartsWith(expectedBase, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError($"[RSS_PERSISTENCE] TENTATIVE PATH TRAVERSAL DÉTECTÉE! RecordSetId: {recordSetId}");
                return false;
            }

            Directory.CreateDirectory(cacheDir);

            string metadataPath = Path.Combine(cacheDir, "metadata.json");

            // Charger les métadonnées existantes pour préserver les propriétés
            Dictionary<string, object> finalMetadata = new();
            // If the existing file cannot be read or is not a JSON object, the warning is logged
            // and the file is rebuilt from the new values alone.
            if (File.Exists(metadataPath))
            {
                try
                {
                    string existingJson = await File.ReadAllTextAsync(metadataPath);
                    // With object as the value type, each value comes back as a JsonElement. When
                    // serialized again it reproduces the same JSON, so unknown keys keep their
                    // shape.
                    Dictionary<string, object>? existing = JsonSerializer.Deserialize<Dictionary<string, object>>(existingJson);
                    if (existing != null)
                    {
                        foreach (KeyValuePair<string, object> kvp in existing)
                        {
                            // Copying into the new dictionary lets the assignments below overwrite
                            // by key without a separate existence check.
                            finalMetadata[kvp.Key] = kvp.Value;
                        }
                        _logger.LogDebug($"[RSS_PERSISTENCE] Propriétés existantes préservées: {string.Join(", ", existing.Keys)}");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, $"[RSS_PERSISTENCE] Impossible de lire le metadata existant - création nouveau fichier");
                }
            }

            // Écraser avec les nouvelles valeurs
            finalMetadata["RecordSetId"] = metadata.RecordSetId;
            // These ten keys are always assigned, even when the new value is null, so a null here
            // replaces a stored value with null in the file.
            finalMetadata["SourceUrl"] = metadata.SourceUrl;
            finalMetadata["SourceType"] = metadata.SourceType;
            finalMetadata["Format"] = metadata.Format;
            finalMetadata["Encoding"] = metadata.Encoding;
            finalMetadata["LastFetch"] = metadata.LastFetch;
            finalMetadata["LastTransform"] = metadata.LastTransform;
            finalMetadata["NextRefresh"] = metadata.NextRefresh;
            finalMetadata["Media"] = metadata.Media;
            finalMetadata["ExtendedData"] = metadata.ExtendedData;

            // Sauvegarder le Mapping si disponible
            if (metadata.Mapping != null)
            {
                // Mapping is only written when present. For example, saving metadata with Mapping
                // null keeps the mapping from the previous file instead of erasing it.
                finalMetadata["Mapping"] = metadata.Mapping;
            }

            JsonSerializerOptions options = new() { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            string json = JsonSerializer.Serialize(finalMetadata, options);

            // The whole file is rewritten in one call with the merged content.
            await File.WriteAllTextAsync(metadataPath, json, Encoding.UTF8);

            _logger.LogInformation($"[RSS_PERSISTENCE] metadata.json sauvegardé pour RecordSet {recordSetId}");
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"[RSS_PERSISTENCE] Erreur sauvegarde métadonnées RecordSet {recordSetId}");
            return false;
        }
    }

    public async Task<int> CleanupOldCacheAsync(int recordSetId, int keepDays = 7)
    {
        // Pour l'instant, pas de nettoyage de cache
        await Task.CompletedTask;
        return 0;
    }

    /// <summary>
    /// Checks only that the folder exists and that recordset.xml exists and holds non-whitespace
    /// text. It does not look at the other files or check that the XML is well-formed.
    /// </summary>
    public async Task<bool> VerifyCacheIntegrityAsync(int recordSetId)
    {
        try
        {
            // VALIDATION DU RECORDSET ID pour éviter path traversal
            if (recordSetId <= 0)
            {
                _logger.LogError($"[RSS_PERSISTENCE] RecordSetId invalide: {recordSetId}");
                return false;
            }

            string cacheDir = Path.Combine(_cacheBasePath, recordSetId.ToString());

            // Vérifier que le chemin résultant reste dans _cacheBasePath (sécurité)
            string resolvedPath = Path.GetFullPath(cacheDir);
            string expectedBase = Path.GetFullPath(_cacheBasePath);

            if (!resolvedPath.StartsWith(expectedBase, StringComparison.OrdinalIgnoreCase))
            {
                _logger.LogError($"[RSS_PERSISTENCE] TENTATIVE PATH TRAVERSAL DÉTECTÉE! RecordSetId: {recordSetId}");
                return false;
            }

            if (!Directory.Exists(cacheDir))
            {
                return false;
            }

            string recordsetPath = Path.Combine(cacheDir, "recordset.xml");
            if (!File.Exists(recordsetPath))
            {
                return false;
            }

            // Vérifier que le fichier n'est pas vide
            string content = await File.ReadAllTextAsync(recordsetPath);
            // A file that is empty or holds only whitespace counts as a broken cache.
            if (string.IsNullOrWhiteSpace(content))
            {
                return false;
            }

            return true;
        }
        catch
        {
            // Every exception, including I/O errors while reading, gives false without being
            // logged, unlike the other methods.
            return false;
        }
    }
}
