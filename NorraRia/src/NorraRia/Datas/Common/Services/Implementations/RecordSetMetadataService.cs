/*
 * Reads and writes RecordSet metadata as JSON files with Newtonsoft.Json. It also builds a new
 * metadata object from a container configuration and refreshes its item count and timestamps.
 * UpdateMetadataAsync relies on the RecordSet and Timestamps objects that
 * CreateMetadataFromConfigurationAsync fills in. Field data types are guessed from keywords in
 * each selected field's path and display name. Besides the logger no state is kept, and file
 * errors are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Recordset.Metadata;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Service de gestion des métadonnées des RecordSets
    /// </summary>
    public class RecordSetMetadataService : IRecordSetMetadataService
    {
        private readonly ILogger<RecordSetMetadataService> _logger;

        public RecordSetMetadataService(ILogger<RecordSetMetadataService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Lit les métadonnées depuis un fichier JSON
        /// </summary>
        public async Task<RecordSetMetadataV2?> ReadMetadataAsync(string filePath)
        {
            try
            {
                // A missing file raises FileNotFoundException inside the try. The catch below logs
                // it like any read or parse error, then rethrows it.
                if (!File.Exists(filePath))
                {
                    throw new FileNotFoundException($"Le fichier metadata.json n'existe pas : {filePath}");
                }

                var jsonContent = await File.ReadAllTextAsync(filePath);
                // Newtonsoft returns null for a JSON null literal, hence the nullable result.
                return JsonConvert.DeserializeObject<RecordSetMetadataV2>(jsonContent);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Erreur lors de la lecture des métadonnées : {filePath}");
                throw;
            }
        }

        /// <summary>
        /// Écrit les métadonnées dans un fichier JSON
        /// </summary>
        public async Task WriteMetadataAsync(RecordSetMetadataV2 metadata, string filePath)
        {
            try
            {
                // Produces indented output, omits null properties and writes ISO 8601 dates.
                // File.WriteAllTextAsync below replaces any existing file at that path.
                var settings = new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat
                };

                var jsonContent = JsonConvert.SerializeObject(metadata, settings);
                await File.WriteAllTextAsync(filePath, jsonContent);

                _logger.LogInformation($"Métadonnées sauvegardées : {filePath}");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Erreur lors de l'écriture des métadonnées : {filePath}");
                throw;
            }
        }

        /// <summary>
        /// Crée des métadonnées à partir d'une configuration de container
        /// </summary>
        public async Task<RecordSetMetadataV2> CreateMetadataFromConfigurationAsync(int recordSetId, ContainerConfiguration configuration)
        {
            // The three timestamps come from separate DateTime.UtcNow calls and can differ by a
            // few ticks. A null FieldMappings becomes an empty dictionary, and SourceFields stays
            // an empty list when SelectedFields is null.
            var metadata = new RecordSetMetadataV2
            {
                RecordSet = new RecordSetInfo
                {
                    Id = recordSetId,
                    Version = "1.0",
                    ItemCount = 0,
                    Timestamps = new TimestampInfo
                    {
                        Created = DateTime.UtcNow,
                        LastModified = DateTime.UtcNow,
                        Generated = DateTime.UtcNow
                    }
                },
                Source = new MetadataSourceInfo
                {
                    Url = configuration.SourceUrl,
                    Type = configuration.SourceType,
                    Encoding = "AUTO",
                    IsStandardRss = false,
                    CreatedFrom = "ContainerConfig"
                },
                FieldMapping = configuration.FieldMappings ?? new Dictionary<string, string>(),
                SourceFields = new List<SourceField>(),
                MediaDownloads = new List<MediaDownloadInfo>(),
                Format = "TVToolsDatas"
            };

            // Ajouter les champs sélectionnés comme SourceField
            if (configuration.SelectedFields != null)
            {
                // Only entries with Selected set are kept, in their original order, and each one
                // is typed by DetermineDataType.
                metadata.SourceFields = configuration.SelectedFields
                    .Where(f => f.Selected)
                    .Select(f => new SourceField
                    {
                        Path = f.Path,
                        DisplayName = f.DisplayName,
                        DataType = DetermineDataType(f.Path, f.DisplayName)
                    })
                    .ToList();
            }

            // The work is synchronous, and Task.FromResult only wraps the object already built.
            return await Task.FromResult(metadata);
        }

        /// <summary>
        /// Met à jour les informations de métadonnées avec les données du contenu
        /// </summary>
        public async Task UpdateMetadataAsync(RecordSetMetadataV2 metadata, int itemCount)
        {
            // Expects RecordSet and its Timestamps to be non-null. Created is left untouched.
            metadata.RecordSet.ItemCount = itemCount;
            metadata.RecordSet.Timestamps.LastModified = DateTime.UtcNow;
            metadata.RecordSet.Timestamps.Generated = DateTime.UtcNow;
            
            await Task.CompletedTask;
        }

        /// <summary>
        /// Détermine le type de données d'un champ à partir de son chemin et nom d'affichage
        /// </summary>
        private string DetermineDataType(string path, string displayName)
        {
            // Path and display name are joined with a space and lowercased, so a keyword in either
            // one matches. A null part becomes empty in the concatenation.
            var pathLower = (path + " " + displayName).ToLower();
            
            // Checks run in order and the first match wins. "enclosure/@url" contains "url" and
            // yields "url", not "image". "updated" contains "date" and yields "date".
            if (pathLower.Contains("date") || pathLower.Contains("pubdate") || pathLower.Contains("published"))
                return "date";
            if (pathLower.Contains("link") || pathLower.Contains("url") || pathLower.Contains("href") || pathLower.Contains("identifier"))
                return "url";
            if (pathLower.Contains("image") || pathLower.Contains("img") || pathLower.Contains("enclosure") || pathLower.Contains("thumbnail"))
                return "image";
            
            // Anything without a listed keyword defaults to text.
            return "text";
        }
    }
}
