/*
 * Keeps, for each record set, a JSON file that maps cached media file names to their source URL,
 * URL and content hashes, size, dates and reference count, stored beside the media files in
 * <MediasDir>/misc/cache/rss/<recordSetId>/. There is no in-memory cache: the add, lookup, recount
 * and cleanup methods each load the whole file, work on it and, where they change it, write it
 * back. AddOrUpdateMediaAsync records a downloaded file and GetMediaByUrlAsync finds it again by
 * URL. CleanOrphanedMediasAsync first has UpdateReferenceCountsAsync recount references in the
 * record set's XML, then deletes entries and files that nothing references. Load, lookup, recount
 * and cleanup errors are logged and turned into empty results, while save and add errors are
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS;

/// <summary>
/// Service de gestion des mappings média RSS
/// </summary>
public class RssMediaMappingService : IRssMediaMappingService
{
  private readonly ILogger<RssMediaMappingService> _logger;
  /// <summary>
  /// Root of the per-record-set folders; each folder holds both the cached media files and
  /// media-mapping.json.
  /// </summary>
  private readonly string _cacheBasePath;
  private readonly JsonSerializerOptions _jsonOptions;

  public RssMediaMappingService(ITVToolsConfiguration config, ILogger<RssMediaMappingService> logger)
  {
    _cacheBasePath = Path.Combine(config.MediasDir, "misc", "cache", "rss");
    _logger = logger;
    // Indented output keeps the mapping file readable, and case-insensitive names let it load even
    // if property casing differs.
    _jsonOptions = new JsonSerializerOptions
    {
      WriteIndented = true,
      PropertyNameCaseInsensitive = true
    };
  }

  public async Task<RssMediaMapping> LoadMappingAsync(int recordSetId)
  {
    try
    {
      var mappingPath = GetMappingFilePath(recordSetId);

      if (!File.Exists(mappingPath))
      {
        _logger.LogDebug($"[RSS_MEDIA_MAPPING] Aucun fichier de mapping trouvé pour RecordSet {recordSetId}");
        // A missing file is not an error: a new empty mapping with case-insensitive file-name keys
        // is returned but not written to disk.
        return new RssMediaMapping
        {
          RecordSetId = recordSetId,
          LastUpdated = DateTime.UtcNow,
          Mappings = new Dictionary<string, RssMediaInfo>(StringComparer.OrdinalIgnoreCase)
        };
      }

      var json = await File.ReadAllTextAsync(mappingPath);
      // If the JSON is the literal null, the log line below throws, and like any read or parse
      // error this falls into the catch, which returns an empty mapping the caller cannot tell
      // from a missing file.
      var mapping = JsonSerializer.Deserialize<RssMediaMapping>(json, _jsonOptions);

      _logger.LogDebug($"[RSS_MEDIA_MAPPING] Mapping chargé pour RecordSet {recordSetId}: {mapping.Mappings.Count} entrées");
      return mapping;
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, $"[RSS_MEDIA_MAPPING] Erreur lors du chargement du mapping pour RecordSet {recordSetId}");
      return new RssMediaMapping
      {
        RecordSetId = recordSetId,
        LastUpdated = DateTime.UtcNow,
        Mappings = new Dictionary<string, RssMediaInfo>(StringComparer.OrdinalIgnoreCase)
      };
    }
  }

  /// <summary>
  /// Creates the record set folder if needed, stamps LastUpdated on the caller's object and
  /// replaces the whole file; failures are logged and rethrown.
  /// </summary>
  public async Task SaveMappingAsync(RssMediaMapping mapping)
  {
    try
    {
      var mappingPath = GetMappingFilePath(mapping.RecordSetId);
      var directoryPath = Path.GetDirectoryName(mappingPath);

      if (!Directory.Exists(directoryPath))
      {
        Directory.CreateDirectory(directoryPath);
      }

      mapping.LastUpdated = DateTime.UtcNow;
      var json = JsonSerializer.Serialize(mapping, _jsonOptions);

      await File.WriteAllTextAsync(mappingPath, json);
      _logger.LogDebug($"[RSS_MEDIA_MAPPING] Mapping sauvegardé pour RecordSet {mapping.RecordSetId}: {mapping.Mappings.Count} entrées");
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, $"[RSS_MEDIA_MAPPING] Erreur lors de la sauvegarde du mapping pour RecordSet {mapping.RecordSetId}");
      throw;
    }
  }

  /// <summary>
  /// Entries are keyed by local file name, not by URL. The content hash is read from the file
  /// already at &lt;root&gt;/&lt;recordSetId&gt;/&lt;localFileName&gt;, so the file should be
  /// written before this call; otherwise ContentHash is stored as an empty string.
  /// </summary>
  public async Task<string> AddOrUpdateMediaAsync(int recordSetId, string originalUrl, string localFileName, long fileSize, string contentType)
  {
    try
    {
      var mapping = await LoadMappingAsync(recordSetId);

      var urlHash = ComputeHash(originalUrl);
      var localFilePath = Path.Combine(_cacheBasePath, recordSetId.ToString(), localFileName);
      var contentHash = await ComputeFileHashAsync(localFilePath);

      // An update keeps DownloadDate and ReferenceCount; a new entry starts at zero references and
      // relies on the cleanup age check until the XML refers to it.
      if (mapping.Mappings.TryGetValue(localFileName, out var existingMedia))
      {
        // Mise à jour d'un média existant
        existingMedia.OriginalUrl = originalUrl;
        existingMedia.UrlHash = urlHash;
        existingMedia.ContentHash = contentHash;
        existingMedia.FileSize = fileSize;
        existingMedia.ContentType = contentType;
        existingMedia.LastUsedDate = DateTime.UtcNow;

        _logger.LogDebug($"[RSS_MEDIA_MAPPING] Mise à jour du média {localFileName} pour RecordSet {recordSetId}");
      }
      else
      {
        // Ajout d'un nouveau média
        mapping.Mappings[localFileName] = new RssMediaInfo
        {
          OriginalUrl = originalUrl,
          LocalFileName = localFileName,
          UrlHash = urlHash,
          ContentHash = contentHash,
          FileSize = fileSize,
          ContentType = contentType,
          DownloadDate = DateTime.UtcNow,
          LastUsedDate = DateTime.UtcNow,
          ReferenceCount = 0
        };

        _logger.LogDebug($"[RSS_MEDIA_MAPPING] Ajout du média {localFileName} pour RecordSet {recordSetId}");
      }

      await SaveMappingAsync(mapping);
      return localFileName;
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, $"[RSS_MEDIA_MAPPING] Erreur lors de l'ajout/mise à jour du média {localFileName} pour RecordSet {recordSetId}");
      throw;
    }
  }

  /// <summary>
  /// Linear scan over all entries that matches on either the MD5 of the URL or the exact URL
  /// string; the first match in dictionary order wins, and any error returns null, like not found.
  /// </summary>
  public async Task<RssMediaInfo?> GetMediaByUrlAsync(int recordSetId, string originalUrl)
  {
    try
    {
      var mapping = await LoadMappingAsync(recordSetId);
      var urlHash = ComputeHash(originalUrl);

      // Chercher par hash d'URL ou par URL d'origine
      var media = mapping.Mappings.Values.FirstOrDefault(m =>
          m.UrlHash == urlHash || m.OriginalUrl == originalUrl);

      if (media != null)
      {
        _logger.LogDebug($"[RSS_MEDIA_MAPPING] Média trouvé pour URL {originalUrl}: {media.LocalFileName}");
      }

      return media;
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, $"[RSS_MEDIA_MAPPING] Erreur lors de la recherche du média pour URL {originalUrl}");
      return null;
    }
  }

  public async Task<int> CleanOrphanedMediasAsync(int recordSetId, string recordsetXml)
  {
    try
    {
      // This copy is replaced after the recount; if the recount fails, it only logs, so cleanup
      // then works from the counts previously saved on disk.
      var mapping = await LoadMappingAsync(recordSetId);
      var cacheDir = Path.Combine(_cacheBasePath, recordSetId.ToString());

      if (!Directory.Exists(cacheDir))
      {
        _logger.LogWarning($"[RSS_MEDIA_MAPPING] Répertoire cache inexistant pour RecordSet {recordSetId}");
        return 0;
      }

      // Mettre à jour les compteurs de référence avant le nettoyage
      await UpdateReferenceCountsAsync(recordSetId, recordsetXml);

      // Recharger le mapping après mise à jour des compteurs
      mapping = await LoadMappingAsync(recordSetId);

      // Identifier les médias non référencés
      var orphanedMedias = mapping.Mappings
          .Where(kvp => kvp.Value.ReferenceCount == 0)
          .ToList();

      // deletedCount only counts files actually deleted, while deletedEntries also holds entries
      // whose file was already gone, so the mapping can be rewritten while the method returns 0.
      int deletedCount = 0;
      var deletedEntries = new List<string>();

      // SUPPRIMER COMPLETEMENT les médias orphelins (fichiers + mapping)
      foreach (var kvp in orphanedMedias)
      {
        var localFileName = kvp.Key;
        var mediaInfo = kvp.Value;
        var filePath = Path.Combine(cacheDir, localFileName);

        try
        {
          if (File.Exists(filePath))
          {
            // Uses the file's last write time, so a rewritten file counts as new again.
            var timeSinceCreation = DateTime.UtcNow - File.GetLastWriteTimeUtc(filePath);

            // Grace period for files downloaded but not yet referenced in the saved XML: an orphan
            // written 3 minutes ago is kept, one written 6 minutes ago is deleted with its entry.
            if (timeSinceCreation > TimeSpan.FromMinutes(5))
            {
              File.Delete(filePath);
              deletedEntries.Add(localFileName); // Supprimer du mapping aussi
              deletedCount++;

              _logger.LogInformation($"[RSS_MEDIA_MAPPING] Fichier orphelin supprimé: {localFileName} (URL: {mediaInfo.OriginalUrl})");
            }
            else
            {
              _logger.LogDebug($"[RSS_MEDIA_MAPPING] Fichier orphelin conservé (trop récent): {localFileName}");
            }
          }
          else
          {
            // Le fichier n'existe déjà plus, supprimer du mapping aussi
            deletedEntries.Add(localFileName);
            _logger.LogDebug($"[RSS_MEDIA_MAPPING] Entrée orpheline retirée (fichier inexistant): {localFileName}");
          }
        }
        catch (Exception ex)
        {
          // A failure on one file is logged and skipped; its entry stays in the mapping and the
          // loop goes on with the next orphan.
          _logger.LogWarning(ex, $"[RSS_MEDIA_MAPPING] Impossible de supprimer le fichier orphelin: {localFileName}");
        }
      }

      // Supprimer du mapping les entrées pour les fichiers supprimés
      foreach (var localFileName in deletedEntries)
      {
        mapping.Mappings.Remove(localFileName);
      }

      // Sauvegarder le mapping nettoyé SEULEMENT s'il y a eu des changements
      if (deletedEntries.Count > 0)
      {
        await SaveMappingAsync(mapping);
      }

      if (deletedCount > 0)
      {
        _logger.LogInformation($"[RSS_MEDIA_MAPPING] {deletedCount} fichier(s) média orphelin(s) supprimé(s) pour RecordSet {recordSetId}");
      }

      return deletedCount;
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, $"[RSS_MEDIA_MAPPING] Erreur lors du nettoyage des médias orphelins pour RecordSet {recordSetId}");
      return 0;
    }
  }

  /// <summary>
  /// Resets every count to zero, then adds one for each reference found in the XML and saves, so
  /// counts always reflect only the latest XML. On error nothing is saved and the exception is
  /// swallowed.
  /// </summary>
  public async Task UpdateReferenceCountsAsync(int recordSetId, string recordsetXml)
  {
    try
    {
      var mapping = await LoadMappingAsync(recordSetId);

      // Remettre à zéro tous les compteurs
      foreach (var media in mapping.Mappings.Values)
      {
        media.ReferenceCount = 0;
      }

      // Rechercher les références dans le XML
      var pattern = @"TVTCloud:Medias/misc/cache/rss/\d+/(dcfile\d+\.\w+)";
      // Example: the text TVTCloud:Medias/misc/cache/rss/12/dcfile3.jpg captures dcfile3.jpg. The
      // folder number is not compared with recordSetId, and files not named dcfile<digits>.<ext>
      // are never counted, so cleanup treats them as orphans.
      var matches = Regex.Matches(recordsetXml, pattern, RegexOptions.IgnoreCase);

      foreach (Match match in matches)
      {
        if (match.Groups.Count > 1)
        {
          var fileName = match.Groups[1].Value;
          // Each occurrence counts, so a file referenced twice ends with a count of 2; names
          // absent from the mapping are ignored.
          if (mapping.Mappings.TryGetValue(fileName, out var media))
          {
            media.ReferenceCount++;
            media.LastUsedDate = DateTime.UtcNow;
          }
        }
      }

      await SaveMappingAsync(mapping);
      _logger.LogDebug($"[RSS_MEDIA_MAPPING] Compteurs de référence mis à jour pour RecordSet {recordSetId}");
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, $"[RSS_MEDIA_MAPPING] Erreur lors de la mise à jour des compteurs pour RecordSet {recordSetId}");
    }
  }

  #region Private Methods

  private string GetMappingFilePath(int recordSetId)
  {
    return Path.Combine(_cacheBasePath, recordSetId.ToString(), "media-mapping.json");
  }

  /// <summary>
  /// Returns the MD5 of the UTF-8 bytes as 32 lower-case hex characters: BitConverter gives a form
  /// like AB-01-..., which becomes ab01....
  /// </summary>
  private string ComputeHash(string input)
  {
    using var md5 = MD5.Create();
    var bytes = Encoding.UTF8.GetBytes(input);
    var hash = md5.ComputeHash(bytes);
    return BitConverter.ToString(hash).Replace("-", "").ToLower();
  }

  /// <summary>
  /// Returns an empty string when the file is missing or cannot be read. The hash runs on the
  /// thread pool, and the stream stays open until that work completes because the using scope ends
  /// after the await.
  /// </summary>
  private async Task<string> ComputeFileHashAsync(string filePath)
  {
    try
    {
      if (!File.Exists(filePath)) return string.Empty;

      using var md5 = MD5.Create();
      using var stream = File.OpenRead(filePath);
      var hash = await Task.Run(() => md5.ComputeHash(stream));
      return BitConverter.ToString(hash).Replace("-", "").ToLower();
    }
    catch (Exception ex)
    {
      _logger.LogWarning(ex, $"[RSS_MEDIA_MAPPING] Impossible de calculer le hash du fichier {filePath}");
      return string.Empty;
    }
  }

  #endregion
}
