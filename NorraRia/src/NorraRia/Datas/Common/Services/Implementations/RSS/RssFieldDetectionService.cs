/*
 * Discovers which fields an RSS or Atom feed offers, so that they can be chosen for mapping, and
 * reads back a mapping saved earlier. Both public loaders look in a per-record-set cache folder
 * under the configured media directory. Fields are taken from a saved list in metadata.json when
 * it has entries. Otherwise the cached source.xml is parsed, the first item or entry is sampled,
 * and each of its direct children becomes a field with a path, a guessed data type, a short sample
 * value and a default-selected flag. Every failure is logged and turned into an empty list or null
 * rather than thrown.
 */
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    public class RssFieldDetectionService : IRssFieldDetectionService
    {
        private readonly ILogger<RssFieldDetectionService> _logger;
        /// <summary>
        /// Supplies MediasDir, the root of the per-record-set cache folders; when it is null, a
        /// fixed drive path is used instead.
        /// </summary>
        private readonly ITVToolsConfiguration _configuration;

        // Namespaces XML courants dans RSS/Atom
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace DublinCore = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace Content = "http://purl.org/rss/1.0/modules/content/";
        private static readonly XNamespace MediaRss = "http://search.yahoo.com/mrss/";

        public RssFieldDetectionService(
            ILogger<RssFieldDetectionService> logger,
            ITVToolsConfiguration configuration)
        {
            _logger = logger;
            _configuration = configuration;
        }

        public async Task<List<RssFieldInfo>> LoadAvailableFieldsAsync(int recordSetId)
        {
            try
            {
                // The cache folder is <media root>/misc/cache/rss/<recordSetId>, the same layout
                // LoadExistingMappingAsync builds.
                var configDir = _configuration.MediasDir ?? @"d:\Medias";
                var cacheDir = Path.Combine(configDir, "misc", "cache", "rss", recordSetId.ToString());
                var metadataPath = Path.Combine(cacheDir, "metadata.json");
                
                // Vérifier si les champs existent dans metadata.json
                if (File.Exists(metadataPath))
                {
                    // A metadata.json whose field list is missing, unreadable or empty yields an
                    // empty list, so control falls through to XML detection instead of returning
                    // nothing.
                    var fields = await LoadFieldsFromMetadataAsync(metadataPath);
                    if (fields?.Count > 0)
                    {
                        _logger.LogInformation($"[FIELD_DETECTION] {fields.Count} champs chargés depuis metadata.json pour RecordSet {recordSetId}");
                        return fields;
                    }
                }
                
                // Sinon, faire une détection depuis source.xml
                var sourceXmlPath = Path.Combine(cacheDir, "source.xml");
                
                if (File.Exists(sourceXmlPath))
                {
                    // The whole feed is read into memory as text, because DetectFieldsFromXmlAsync
                    // parses from a string.
                    var xmlContent = await File.ReadAllTextAsync(sourceXmlPath);
                    var detectedFields = await DetectFieldsFromXmlAsync(xmlContent);
                    
                    _logger.LogInformation($"[FIELD_DETECTION] {detectedFields.Count} champs détectés depuis source.xml pour RecordSet {recordSetId}");
                    return detectedFields;
                }

                _logger.LogWarning($"[FIELD_DETECTION] Aucun fichier source trouvé pour RecordSet {recordSetId}");
                return new List<RssFieldInfo>();
            }
            catch (Exception ex)
            {
                // Any I/O or parsing failure ends as an empty list, so callers can't tell "no
                // fields" apart from "error" except through the log.
                _logger.LogError(ex, $"[FIELD_DETECTION] Erreur lors du chargement des champs pour RecordSet {recordSetId}");
                return new List<RssFieldInfo>();
            }
        }

        private async Task<List<RssFieldInfo>> LoadFieldsFromMetadataAsync(string metadataPath)
        {
            try
            {
                var json = await File.ReadAllTextAsync(metadataPath);
                // Newtonsoft leaves nested JSON values as JToken instances when the target type is
                // object, which is why the next steps test for JArray.
                var metadata = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                
                if (metadata?.ContainsKey("availableFields") == true)
                {
                    var fieldsObj = metadata["availableFields"];
                    // Each array entry is read property by property, so a missing property gets
                    // its default ("" or false, and "text" for DataType) instead of failing the
                    // whole load.
                    if (fieldsObj is JArray fieldsArray)
                    {
                        var fields = new List<RssFieldInfo>();
                        foreach (var field in fieldsArray)
                        {
                            fields.Add(new RssFieldInfo
                            {
                                Path = field["Path"]?.ToString() ?? "",
                                DisplayName = field["DisplayName"]?.ToString() ?? "",
                                SampleValue = field["SampleValue"]?.ToString() ?? "",
                                DefaultSelected = field["DefaultSelected"]?.ToObject<bool>() ?? false,
                                DataType = field["DataType"]?.ToString() ?? "text"
                            });
                        }
                        return fields;
                    }
                    
                    // Essayer de désérialiser directement
                    var fieldsJson = JsonConvert.SerializeObject(fieldsObj);
                    return JsonConvert.DeserializeObject<List<RssFieldInfo>>(fieldsJson) ?? new List<RssFieldInfo>();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[FIELD_DETECTION] Erreur lors du chargement depuis {metadataPath}");
            }

            return new List<RssFieldInfo>();
        }

        public async Task<List<RssFieldInfo>> DetectFieldsFromXmlAsync(string xmlContent)
        {
            // Parsing and walking the document runs on a thread-pool thread, and errors are caught
            // inside the lambda, so the returned task completes normally with whatever fields were
            // collected.
            return await Task.Run(() =>
            {
                var fields = new List<RssFieldInfo>();
                
                try
                {
                    // Malformed XML throws here and is caught below, giving an empty list.
                    var doc = XDocument.Parse(xmlContent);
                    XElement? sampleItem = null;
                    // Stays "rss" for every non-Atom document, including the fallback case below,
                    // and only decides which standard-field list IsStandardField applies.
                    string feedType = "rss"; // Détecter si c'est RSS ou Atom
                    
                    // Détecter le type de feed
                    if (doc.Root?.Name.Namespace == Atom)
                    {
                        feedType = "atom";
                        sampleItem = doc.Descendants(Atom + "entry").FirstOrDefault();
                    }
                    else
                    {
                        // RSS - essayer différents namespaces pour rdf:RDF
                        sampleItem = doc.Descendants("item").FirstOrDefault();
                        if (sampleItem == null)
                        {
                            sampleItem = doc.Descendants(XName.Get("item", "http://purl.org/rss/1.0/")).FirstOrDefault();
                        }
                    }
                    
                    if (sampleItem == null)
                    {
                        // Dernier essai - chercher n'importe quel élément item ou entry
                        sampleItem = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "entry" || e.Name.LocalName == "item");
                    }
                    
                    if (sampleItem != null)
                    {
                        // Only the first item is sampled, so a field that appears only in later
                        // items is never detected. The empty prefix makes the top-level paths bare
                        // element names.
                        ExtractFieldsFromElement(sampleItem, "", fields, new HashSet<string>());
                        
                        // Marquer les champs standards comme sélectionnés par défaut
                        foreach (var field in fields)
                        {
                            // Runs after extraction so that the derived attribute fields are
                            // marked too. For example, "link/@href" contains "link" and
                            // "enclosure/@url" contains "enclosure", so both come out selected.
                            field.DefaultSelected = IsStandardField(field.Path, feedType);
                        }
                    }
                    
                    _logger.LogInformation($"[FIELD_DETECTION] {fields.Count} champs détectés depuis XML ({feedType})");
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"[FIELD_DETECTION] Erreur lors de la détection depuis XML");
                }
                
                return fields;
            });
        }

        /// <summary>
        /// Looks only at the direct children of element and never recurses. processedPaths is
        /// shared across the call, so a repeated child such as a second category keeps only the
        /// first one's sample value.
        /// </summary>
        private void ExtractFieldsFromElement(XElement element, string pathPrefix, List<RssFieldInfo> fields, HashSet<string> processedPaths)
        {
            foreach (var child in element.Elements())
            {
                // Paths are built from local names plus any namespace prefix, so two children with
                // the same name and prefix map to one path and only the first one seen is kept.
                var fieldPath = BuildFieldPath(child, pathPrefix);
                
                // Éviter les doublons
                if (processedPaths.Contains(fieldPath))
                    continue;
                    
                processedPaths.Add(fieldPath);
                
                // Détecter le type de données
                var dataType = DetectDataType(child);
                
                // Extraire une valeur d'exemple
                var sampleValue = ExtractSampleValue(child);
                
                // Créer l'info du champ
                fields.Add(new RssFieldInfo
                {
                    Path = fieldPath,
                    DisplayName = child.Name.LocalName,
                    SampleValue = sampleValue,
                    DataType = dataType,
                    DefaultSelected = false // Sera mis à jour dans DetectFieldsFromXmlAsync
                });
                
                // Pour les éléments avec attributs importants, créer des champs dérivés
                if (child.Name.LocalName == "link" && child.HasAttributes)
                {
                    // Only href, rel and type become extra fields. Each is addressed as
                    // "<path>/@<attribute>", for example "link/@href".
                    foreach (var attr in child.Attributes())
                    {
                        if (attr.Name.LocalName == "href" || attr.Name.LocalName == "rel" || attr.Name.LocalName == "type")
                        {
                            var attrPath = $"{fieldPath}/@{attr.Name.LocalName}";
                            if (!processedPaths.Contains(attrPath))
                            {
                                processedPaths.Add(attrPath);
                                fields.Add(new RssFieldInfo
                                {
                                    Path = attrPath,
                                    DisplayName = $"{child.Name.LocalName}@{attr.Name.LocalName}",
                                    SampleValue = attr.Value,
                                    DataType = "text",
                                    DefaultSelected = false
                                });
                            }
                        }
                    }
                }
                
                // Pour les enclosures, créer un champ dérivé pour l'URL
                if (child.Name.LocalName == "enclosure" && child.Attribute("url") != null)
                {
                    var urlPath = $"{fieldPath}/@url";
                    if (!processedPaths.Contains(urlPath))
                    {
                        processedPaths.Add(urlPath);
                        fields.Add(new RssFieldInfo
                        {
                            Path = urlPath,
                            DisplayName = $"enclosure@url",
                            SampleValue = child.Attribute("url")?.Value ?? "",
                            DataType = "url",
                            DefaultSelected = false
                        });
                    }
                }
                
                // Pour category avec terme, créer un champ dérivé
                if (child.Name.LocalName == "category" && child.Attribute("term") != null)
                {
                    var termPath = $"{fieldPath}/@term";
                    if (!processedPaths.Contains(termPath))
                    {
                        processedPaths.Add(termPath);
                        fields.Add(new RssFieldInfo
                        {
                            Path = termPath,
                            DisplayName = $"category@term",
                            SampleValue = child.Attribute("term")?.Value ?? "",
                            DataType = "text",
                            DefaultSelected = false
                        });
                    }
                }
            }
        }

        /// <summary>
        /// For example, a Dublin Core creator declared with prefix "dc" gives "dc:creator", while
        /// an Atom title stays "title".
        /// </summary>
        private string BuildFieldPath(XElement element, string pathPrefix)
        {
            string elementName = element.Name.LocalName;
            
            // Ajouter le namespace si présent
            if (element.Name.Namespace != null && 
                element.Name.Namespace != XNamespace.None &&
                element.Name.Namespace != Atom &&
                !string.IsNullOrEmpty(element.Name.Namespace.NamespaceName))
            {
                // Looks the prefix up from the namespace declarations in scope. A namespace
                // declared as the default (no prefix), such as RSS 1.0's, gives null or empty here
                // and the bare local name is kept.
                var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
                if (!string.IsNullOrEmpty(prefix))
                {
                    elementName = $"{prefix}:{elementName}";
                }
            }
            
            return string.IsNullOrEmpty(pathPrefix) 
                ? elementName 
                : $"{pathPrefix}/{elementName}";
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: name rules before content rules.
        /// "guid" is therefore "url" even when its text isn't a URL, and "pubDate" (lower-cased
        /// "pubdate") is "date" through the "date" substring.
        /// </summary>
        private string DetectDataType(XElement element)
        {
            var name = element.Name.LocalName.ToLower();
            // Value is the concatenated text of all descendants, so a container element is judged
            // by the text of its children.
            var value = element.Value;
            
            // Détecter par le nom
            if (name.Contains("date") || name == "pubdate" || name == "published" || name == "updated" || name == "created")
                return "date";
                
            if (name.Contains("url") || name == "link" || name == "guid" || name == "id")
                return "url";
                
            // Name-based, so any name containing "media" or "image" is typed "image", whatever its
            // content.
            if (name == "enclosure" || name.Contains("image") || name.Contains("thumbnail") || name.Contains("media"))
                return "image";
                
            if (name == "category" || name == "tag")
                return "category";
                
            // Détecter par le contenu
            if (!string.IsNullOrWhiteSpace(value))
            {
                // URL
                if (value.StartsWith("http://") || value.StartsWith("https://"))
                    return "url";
                    
                // Date
                if (DateTime.TryParse(value, out _))
                    return "date";
                    
                // HTML
                if (value.Contains("<") && value.Contains(">"))
                    return "html";
            }
            
            return "text";
        }

        private string ExtractSampleValue(XElement element)
        {
            // Whitespace is trimmed before measuring, so surrounding indentation doesn't count
            // toward the limit.
            var value = element.Value?.Trim() ?? "";
            
            // Limiter la longueur de l'exemple
            if (value.Length > 200)
            {
                // 197 characters plus "..." keeps a truncated sample at exactly 200 characters. A
                // 250-character value becomes its first 197 characters followed by the ellipsis.
                value = value.Substring(0, 197) + "...";
            }
            
            return value;
        }

        /// <summary>
        /// feedType is compared case-insensitively, and anything other than "atom" gets the RSS
        /// list.
        /// </summary>
        private bool IsStandardField(string path, string feedType)
        {
            // Champs standards RSS/Atom qui devraient être sélectionnés par défaut
            var standardFields = feedType?.ToLower() == "atom" 
                ? new[] { "title", "summary", "content", "link", "updated", "published", "id", "author/name", "category" }
                : new[] { "title", "description", "link", "pubdate", "guid", "category", "author", "enclosure" };
                
            // Extraire le nom du champ depuis le chemin
            var fieldName = path.Split('/').Last().ToLower();
                
            // The substring test is broad: a path such as "image/title" contains "title" and is
            // selected, as is any path containing "link".
            return standardFields.Any(f => 
                fieldName == f || 
                path.ToLower().Contains(f));
        }
        
        /// <summary>
        /// Charge le mapping existant depuis metadata.json
        /// </summary>
        public async Task<RssMappingInfo?> LoadExistingMappingAsync(int recordSetId)
        {
            try
            {
                var configDir = _configuration.MediasDir ?? @"d:\Medias";
                var cacheDir = Path.Combine(configDir, "misc", "cache", "rss", recordSetId.ToString());
                var metadataPath = Path.Combine(cacheDir, "metadata.json");
                
                if (!File.Exists(metadataPath))
                {
                    _logger.LogInformation($"[FIELD_DETECTION] Pas de metadata.json pour RecordSet {recordSetId}");
                    return null;
                }
                
                var json = await File.ReadAllTextAsync(metadataPath);
                var metadata = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
                
                if (metadata?.ContainsKey("mapping") == true)
                {
                    var mappingObj = metadata["mapping"];
                    // Properties are read by exact name ("Title", "Link", and so on), so a saved
                    // mapping with other casing gives empty strings here.
                    if (mappingObj is JObject mappingJson)
                    {
                        return new RssMappingInfo
                        {
                            Title = mappingJson["Title"]?.ToString() ?? "",
                            Description = mappingJson["Description"]?.ToString() ?? "",
                            Link = mappingJson["Link"]?.ToString() ?? "",
                            PubDate = mappingJson["PubDate"]?.ToString() ?? "",
                            Category = mappingJson["Category"]?.ToString() ?? "",
                            Rights = mappingJson["Rights"]?.ToString() ?? "",
                            Enclosure = mappingJson["Enclosure"]?.ToString() ?? "",
                            FeedType = mappingJson["FeedType"]?.ToString() ?? ""
                        };
                    }
                    
                    // Essayer de désérialiser directement
                    var mappingJson2 = JsonConvert.SerializeObject(mappingObj);
                    return JsonConvert.DeserializeObject<RssMappingInfo>(mappingJson2);
                }
                
                // A metadata.json that exists but has no mapping is treated like a missing file:
                // null, with an information log instead of an error.
                _logger.LogInformation($"[FIELD_DETECTION] Pas de mapping dans metadata.json pour RecordSet {recordSetId}");
                return null;
            }
            catch (Exception ex)
            {
                // Errors never reach the caller; a corrupt metadata.json looks the same as having
                // no mapping.
                _logger.LogError(ex, $"[FIELD_DETECTION] Erreur lors du chargement du mapping pour RecordSet {recordSetId}");
                return null;
            }
        }
    }
}
