/*
 * Reads feed XML passed in as a string (RSS 2.0 with a channel, RSS 1.0/RDF with items under the
 * root, Atom entries, or a TVToolsDatas root with Items/Item), describes it, and persists a field
 * mapping per record set. The fields built from the first item's child elements and attributes,
 * each typed by DetermineDataType, are what AutoSelectAndMapFields matches against keyword lists
 * to fill and mark an RssMappingModel, so extraction has to run before auto-mapping. The mapping
 * is then written to and read from metadata.json under the configured media directory, in a folder
 * named after the record-set id, and saving keeps the file's other top-level keys. The remaining
 * public methods give a read-only preview or summary of the same XML. The only instance state is
 * the logger, configuration and media path fixed in the constructor, so calls share nothing but
 * the files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Web;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.Container;

namespace NorraRia.Datas.Common.Services.Shared
{

    /// <summary>
    /// Service partagé pour la génération des flux de conteneurs
    /// Utilisable par WebSite et API via injection de dépendances
    /// </summary>
    public class ContainerConfigSharedService : IContainerConfigSharedService
    {
        private readonly ILogger<ContainerConfigSharedService> _logger;
        private readonly ITVToolsConfiguration _configuration;
        /// <summary>
        /// Root folder for the per-record-set cache, set once from MediasDir and never changed
        /// afterwards, so every other method can rely on a non-empty value.
        /// </summary>
        private readonly string _mediaPath;

        /// <summary>
        /// Fails fast: a null logger or configuration throws ArgumentNullException, and a null or
        /// empty MediasDir throws InvalidOperationException, so no instance exists without a media
        /// path.
        /// </summary>
        public ContainerConfigSharedService(
            ILogger<ContainerConfigSharedService> logger,
            ITVToolsConfiguration configuration)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            if (string.IsNullOrEmpty(_configuration?.MediasDir))
            {
                throw new InvalidOperationException("Configuration.MediasDir is required but not set.");
            }

            _mediaPath = _configuration.MediasDir;
        }

        /// <summary>
        /// Vérifie si le flux XML est un flux RSS standard (Title + Description)
        /// </summary>
        /// <param name="xmlData">Données XML source</param>
        /// <returns>True si le flux contient les champs standards RSS</returns>
        public async Task<bool> CheckIfStandardRssAsync(string xmlData)
        {
            // Any parse error or other exception is logged and reported as false, so malformed XML
            // and a non-standard feed look the same to the caller.
            try
            {
                var xDoc = XDocument.Parse(xmlData);

                // Déterminer le chemin du premier élément selon le type de flux
                IEnumerable<XElement> items = null;

                // Only two root names are recognised; RDF, Atom or any other root leaves items
                // null and the method returns false without inspecting any element.
                if (xDoc.Root?.Name.LocalName == "TVToolsDatas")
                {
                    // TVToolsDatas XML - chercher dans /TVToolsDatas/Items/Item
                    items = xDoc.Root.Element("Items")?.Elements("Item") ?? Enumerable.Empty<XElement>();
                }
                else if (xDoc.Root?.Name.LocalName == "rss")
                {
                    // RSS avec ou sans namespaces
                    var channel = xDoc.Root.Element("channel");
                    if (channel != null)
                    {
                        items = channel.Elements("item");
                    }
                }

                // An rss root without a channel, or a feed with zero items, also ends here as
                // false.
                if (items == null || !items.Any())
                {
                    return false;
                }

                // Prendre le premier élément pour vérifier les champs
                var firstItem = items.First();
                bool hasStandardTitle = false;
                bool hasStandardDescription = false;

                // Vérifier les éléments directs (sans namespace)
                foreach (var element in firstItem.Elements())
                {
                    // Only elements in no namespace count, so a dc:title or an element in a
                    // default namespace declared on the item is ignored; for example an item with
                    // title and dc:description gives hasStandardTitle true, hasStandardDescription
                    // false and a false result.
                    if (element.Name.Namespace == XNamespace.None || element.Name.Namespace == "")
                    {
                        string elementName = element.Name.LocalName;
                        
                        // Vérifier les champs RSS standards
                        if (elementName.Equals("title", StringComparison.OrdinalIgnoreCase) ||
                            elementName.Equals("Title", StringComparison.OrdinalIgnoreCase))
                        {
                            hasStandardTitle = true;
                        }
                        
                        if (elementName.Equals("description", StringComparison.OrdinalIgnoreCase) ||
                            elementName.Equals("Description", StringComparison.OrdinalIgnoreCase))
                        {
                            hasStandardDescription = true;
                        }
                    }
                }

                _logger.LogInformation($"CheckIfStandardRss: hasStandardTitle={hasStandardTitle}, hasStandardDescription={hasStandardDescription}");
                // Both flags must be true, and only the first item is examined, so later items
                // with other fields do not change the result; the comparison ignores case, so
                // TITLE counts as well.
                return hasStandardTitle && hasStandardDescription;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la vérification RSS standard");
                return false;
            }
        }

        /// <summary>
        /// Génère le HTML pour visualiser la structure d'un XML source
        /// </summary>
        /// <param name="xmlData">Données XML source</param>
        /// <returns>HTML décrivant la structure du XML</returns>
        public string GenerateSourceXmlHtml(string xmlData)
        {
            try
            {
                // A parse failure jumps to the catch and returns an error block instead of
                // throwing.
                var xDoc = XDocument.Parse(xmlData);
                var html = new StringBuilder();

                html.Append("<div class='alert alert-info'>Structure XML source du flux</div>");
                html.Append("<div style='font-family: monospace; background: #f5f5f5; padding: 1rem; max-height: 400px; overflow-y: auto;'>");

                // Chercher le premier item (RSS sans namespace)
                XElement? firstItem = null;
                // Label for the wrapper tag in the preview; it ends up matching whichever lookup
                // below found the item.
                string itemName = "item";

                // RSS sans namespace
                firstItem = xDoc.Root?.Element("channel")?.Element("item");
                
                // Lookups run in a fixed order and stop at the first hit: RSS 2.0 channel/item,
                // then RSS 1.0 items directly under the root, then TVToolsDatas Items/Item, then
                // an Atom entry.
                if (firstItem == null)
                {
                    // Essayer avec namespace RSS 1.0
                    var xDocRoot = xDoc.Root;
                    // Uses the namespace bound to an rss prefix on the root when one exists,
                    // otherwise the fixed RSS 1.0 namespace URI that RDF-style items are placed
                    // in.
                    var nsRss = xDocRoot?.GetNamespaceOfPrefix("rss") ?? XNamespace.Get("http://purl.org/rss/1.0/");

                    firstItem = xDoc.Root?.Elements(nsRss + "item")?.FirstOrDefault();
                }
                
                if (firstItem == null)
                {
                    // Structure TVToolsDatas
                    firstItem = xDoc.Root?.Element("Items")?.Element("Item");
                    // itemName is only reassigned when the earlier lookups failed, so an RSS item
                    // found above keeps the lowercase label.
                    itemName = "Item";
                }
                
                if (firstItem == null)
                {
                    // Fallback: Atom
                    var xNamespace = XNamespace.Get("http://www.w3.org/2005/Atom");
                    firstItem = xDoc.Root?.Elements(xNamespace + "entry")?.FirstOrDefault();
                    // Reached only when the three lookups above failed; if the Atom lookup fails
                    // too, firstItem stays null and the generic tree view below is used, leaving
                    // the label unused.
                    itemName = "entry";
                }

                if (firstItem != null)
                {
                    html.Append($"<strong>&lt;{itemName}&gt;</strong><br/>");

                    foreach (var element in firstItem.Elements())
                    {
                        // GetPrefixOfNamespace returns null when no prefix is bound, which
                        // includes elements in a default namespace, so an element in a prefixed
                        // namespace shows as dc:creator while one in a default namespace shows
                        // only its local name.
                        var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
                        var elementName = !string.IsNullOrEmpty(prefix) 
                            ? $"{prefix}:{element.Name.LocalName}" 
                            : element.Name.LocalName;

                        var value = element.Value?.Trim();
                        // Value is the concatenated text of the element and all its descendants;
                        // it is trimmed and cut to 100 characters plus "..." so a long description
                        // cannot flood the preview box.
                        if (value?.Length > 100)
                        {
                            value = value.Substring(0, 100) + "...";
                        }

                        html.Append($"&nbsp;&nbsp;<span style='color: #0066cc;'>&lt;{elementName}&gt;</span>");
                        // Text and attribute values are HTML-encoded before insertion, while the
                        // tags are written with &lt; and &gt; entities so the browser shows them
                        // as text.
                        html.Append($"<span style='color: #666;'>{HttpUtility.HtmlEncode(value)}</span>");
                        html.Append($"<span style='color: #0066cc;'>&lt;/{elementName}&gt;</span><br/>");

                        // Afficher les attributs
                        foreach (var attr in element.Attributes())
                        {
                            // Attributes are listed under their element with an @ marker and local
                            // name only; namespace declarations written on the element are
                            // attributes in LINQ to XML and appear here too.
                            html.Append($"&nbsp;&nbsp;&nbsp;&nbsp;<span style='color: #008000;'>@{attr.Name.LocalName}=\"{HttpUtility.HtmlEncode(attr.Value)}\"</span><br/>");
                        }
                    }

                    html.Append($"<strong>&lt;/{itemName}&gt;</strong>");
                }
                else
                {
                    // Afficher la structure générale
                    html.Append("<strong>Structure du document :</strong><br/>");
                    // Fallback when no item layout matched: the root is drawn as a depth- and
                    // width-limited tree by RenderXmlNode.
                    RenderXmlNode(xDoc.Root, html, 0);
                }

                html.Append("</div>");

                return html.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération du HTML de structure");
                // Returns a ready-made HTML error block so the caller can insert the result
                // without checking for failure.
                return "<div class='alert alert-danger'>Erreur lors de l'affichage de la structure XML</div>";
            }
        }

        /// <summary>
        /// Extrait les champs disponibles dynamiquement depuis le XML source
        /// </summary>
        /// <param name="xmlData">Données XML source</param>
        /// <returns>Liste des champs disponibles</returns>
        public List<FieldDefinition> ExtractFieldsFromSourceXml(string xmlData)
        {
            // Created before the try so the caller always receives a list: empty when parsing
            // fails or no item is found, and holding the fields gathered so far if an exception
            // occurs mid-loop.
            var fields = new List<FieldDefinition>();

            try
            {
                var xDoc = XDocument.Parse(xmlData);

                // Chercher le premier item dans le flux
                XElement? firstItem = null;
                
                // Essayer avec RSS standard
                firstItem = xDoc.Root?.Element("channel")?.Element("item");

                // Essayer avec RSS 1.0 (avec namespaces)
                if (firstItem == null)
                {
                    // Unlike the HTML preview, this lookup does not consult an rss prefix on the
                    // root and uses only the fixed RSS 1.0 namespace URI.
                    var nsRss = XNamespace.Get("http://purl.org/rss/1.0/");
                    firstItem = xDoc.Root?.Elements(nsRss + "item")?.FirstOrDefault();
                }

                // Essayer avec structure TVToolsDatas
                if (firstItem == null)
                {
                    firstItem = xDoc.Root?.Element("Items")?.Element("Item");
                }

                // Essayer avec Atom
                if (firstItem == null)
                {
                    var xNamespace = XNamespace.Get("http://www.w3.org/2005/Atom");
                    firstItem = xDoc.Root?.Elements(xNamespace + "entry")?.FirstOrDefault();
                }

                // An unrecognised layout, such as an rss root with no item, returns the empty list
                // after a warning.
                if (firstItem == null)
                {
                    _logger.LogWarning("Aucun item trouvé dans le flux");
                    return fields;
                }

                // Parcourir les éléments de l'item
                foreach (var element in firstItem.Elements())
                {
                    var field = new FieldDefinition();
                    var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
                    
                    // Path and DisplayName are identical for element fields: a prefix bound in the
                    // document wins; an element in the RSS content module namespace with no bound
                    // prefix still gets the content: form, such as content:encoded; anything else
                    // uses its bare local name.
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        field.Path = $"{prefix}:{element.Name.LocalName}";
                        field.DisplayName = $"{prefix}:{element.Name.LocalName}";
                    }
                    else if (element.Name.Namespace?.NamespaceName == "http://purl.org/rss/1.0/modules/content/")
                    {
                        field.Path = $"content:{element.Name.LocalName}";
                        field.DisplayName = $"content:{element.Name.LocalName}";
                    }
                    else
                    {
                        field.Path = element.Name.LocalName;
                        field.DisplayName = element.Name.LocalName;
                    }

                    // Déterminer le type de données
                    field.DataType = DetermineDataType(element);

                    // Valeur d'exemple
                    field.SampleValue = element.Value?.Trim();
                    // Samples are capped at 200 characters plus "...", twice the preview cap; the
                    // data type above was computed from the full, untruncated value.
                    if (field.SampleValue?.Length > 200)
                    {
                        field.SampleValue = field.SampleValue.Substring(0, 200) + "...";
                    }

                    // Marquer comme non sélectionné par défaut
                    field.DefaultSelected = false;

                    // Each element field is added before its attributes, so the list keeps
                    // document order; AutoSelectAndMapFields relies on that order to decide which
                    // field wins a target.
                    fields.Add(field);

                    // Ajouter les attributs comme champs séparés
                    foreach (var attr in element.Attributes())
                    {
                        // Attribute fields are typed "text" without inspection; an enclosure
                        // element with a url attribute gives Path "enclosure/@url" and DisplayName
                        // "enclosure (@url)", and being text they are candidates for the Title and
                        // Description fallbacks.
                        var attrField = new FieldDefinition
                        {
                            Path = $"{field.Path}/@{attr.Name.LocalName}",
                            DisplayName = $"{field.DisplayName} (@{attr.Name.LocalName})",
                            DataType = "text",
                            SampleValue = attr.Value,
                            DefaultSelected = false
                        };
                        fields.Add(attrField);
                    }
                }

                _logger.LogInformation($"Champs extraits du XML source: {string.Join(", ", fields.Select(f => f.DisplayName))}");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de l'extraction des champs source");
            }

            // Exceptions are swallowed after logging, so a failure can only be told apart from a
            // feed with no fields through the log.
            return fields;
        }

        /// <summary>
        /// Sélectionne automatiquement les champs appropriés et met à jour le mapping
        /// </summary>
        /// <param name="availableFields">Champs disponibles dans le flux</param>
        /// <param name="mapping">Mapping à mettre à jour</param>
        public void AutoSelectAndMapFields(List<FieldDefinition> availableFields, RssMappingModel mapping)
        {
            // Null input leaves the mapping untouched, including its previous values; otherwise
            // every target is cleared first so no old path survives.
            if (availableFields == null || mapping == null)
                return;

            // Réinitialiser le mapping actuel
            mapping.Title = "";
            mapping.Description = "";
            mapping.Link = "";
            mapping.Enclosure = "";
            mapping.PubDate = "";
            mapping.Category = "";
            mapping.Rights = "";

            // Patterns de reconnaissance automatique pour chaque champ
            var patterns = new Dictionary<string, string[]>
            {
                ["Title"] = new[] { "title", "titre", "headline", "heading", "name", "nom", "subject", "sujet", "dc:title" },
                ["Description"] = new[] { "description", "desc", "summary", "resume", "content", "contenu", "body", "text", "texte", "abstract", "dc:description", "content:encoded", "encoded" },
                ["Link"] = new[] { "link", "lien", "url", "href", "permalink", "source", "dc:identifier" },
                ["Enclosure"] = new[] { "enclosure", "image", "img", "thumbnail", "thumb", "media", "picture", "photo", "imageurl", "image_url" },
                ["PubDate"] = new[] { "pubdate", "date", "published", "publishedat", "published_at", "created", "createdat", "created_at", "datetime", "timestamp", "dc:date" },
                ["Category"] = new[] { "category", "categorie", "tag", "tags", "section", "type", "dc:subject" },
                ["Rights"] = new[] { "rights", "copyright", "license", "licence", "author", "auteur", "creator", "dc:rights", "dc:creator" }
            };

            // Analyser chaque champ disponible et mapper automatiquement
            foreach (var field in availableFields)
            {
                // Comparer aussi avec le nom local (sans préfixe) pour les champs avec namespaces
                var fieldNameLower = field.DisplayName.ToLower().Replace("_", "").Replace("-", "");
                // Names are lowercased with underscores and hyphens removed, and the part after
                // the last colon is kept as well, so "DC:Creator" gives "dc:creator" and local
                // name "creator"; keywords are matched as substrings of either form.
                var localFieldName = fieldNameLower.Contains(":") 
                    ? fieldNameLower.Split(':').Last() 
                    : fieldNameLower;

                // Targets that already hold a path are skipped, so the first field in list order
                // that matches a target keeps it; once one target's keywords match, the loop
                // breaks even if that target's type check rejects the field, so the field is not
                // offered to any other target.
                foreach (var pattern in patterns)
                {
                    var fieldType = pattern.Key;
                    var keywords = pattern.Value;

                    // Vérifier si le champ n'est pas déjà mappé
                    var currentMapping = fieldType switch
                    {
                        "Title" => mapping.Title,
                        "Description" => mapping.Description,
                        "Link" => mapping.Link,
                        "Enclosure" => mapping.Enclosure,
                        "PubDate" => mapping.PubDate,
                        "Category" => mapping.Category,
                        "Rights" => mapping.Rights,
                        _ => null
                    };

                    // Example: "dc:creator" has local name "creator", which contains only a Rights
                    // keyword ("created" is not a substring of it), so it becomes the Rights path.
                    if (!string.IsNullOrEmpty(currentMapping))
                        continue;

                    // Vérifier si le nom du champ correspond
                    if (keywords.Any(k => fieldNameLower.Contains(k) || localFieldName.Contains(k)))
                    {
                        // Vérifier aussi le type de données pour plus de précision
                        switch (fieldType)
                        {
                            // Title, Description, Category and Rights accept any data type once a
                            // keyword matches; Link, Enclosure and PubDate also demand a matching
                            // type.
                            case "Title":
                                mapping.Title = field.Path;
                                field.DefaultSelected = true;
                                break;

                            case "Description":
                                mapping.Description = field.Path;
                                field.DefaultSelected = true;
                                break;

                            case "Link":
                                // A link needs type "url" or "http" in its normalised name: a link
                                // element is typed "url" by its name and accepted, while a source
                                // element holding plain text is typed "text", rejected, and left
                                // unmapped by this loop.
                                if (field.DataType == "url" || fieldNameLower.Contains("http"))
                                {
                                    mapping.Link = field.Path;
                                    field.DefaultSelected = true;
                                }
                                break;

                            case "Enclosure":
                                // Enclosure takes fields typed "image" or "url"; an attribute
                                // field such as "enclosure (@url)" is typed "text", so it passes
                                // neither this check nor the Link check.
                                if (field.DataType == "image" || field.DataType == "url")
                                {
                                    mapping.Enclosure = field.Path;
                                    field.DefaultSelected = true;
                                }
                                break;

                            case "PubDate":
                                // PubDate accepts fields typed "date", which DetermineDataType
                                // gives to names containing date or time and to values
                                // DateTime.TryParse accepts.
                                if (field.DataType == "date" || field.DataType == "datetime")
                                {
                                    mapping.PubDate = field.Path;
                                    field.DefaultSelected = true;
                                }
                                break;

                            case "Category":
                                mapping.Category = field.Path;
                                field.DefaultSelected = true;
                                break;

                            case "Rights":
                                mapping.Rights = field.Path;
                                field.DefaultSelected = true;
                                break;
                        }

                        // Si on a trouvé le champ, passer au suivant
                        break;
                    }
                }
            }

            // Si aucun titre n'a été trouvé, prendre le premier champ texte non sélectionné
            if (string.IsNullOrEmpty(mapping.Title))
            {
                // Fallback when no keyword matched: the first unclaimed field typed "text" becomes
                // the title; html, url, image and date fields are never chosen here.
                var titleField = availableFields.FirstOrDefault(f => f.DataType == "text" && !f.DefaultSelected);
                if (titleField != null)
                {
                    mapping.Title = titleField.Path;
                    titleField.DefaultSelected = true;
                }
            }

            // Si aucune description n'a été trouvée, prendre le premier autre champ texte non sélectionné
            if (string.IsNullOrEmpty(mapping.Description))
            {
                // Same fallback for Description, excluding the title's path so one field is not
                // mapped twice; with fewer than two unclaimed text fields Description can stay
                // empty.
                var descField = availableFields.FirstOrDefault(f => 
                    f.DataType == "text" && !f.DefaultSelected && f.Path != mapping.Title);
                if (descField != null)
                {
                    mapping.Description = descField.Path;
                    descField.DefaultSelected = true;
                }
            }
        }

        /// <summary>
        /// Crée des informations sur la source RSS depuis le XML
        /// </summary>
        /// <param name="xmlData">Données XML source</param>
        /// <returns>Informations sur la source</returns>
        public SourceInfo CreateSourceInfoFromXml(string xmlData)
        {
            // Created before the try so a SourceInfo is always returned; a parse failure leaves it
            // with the generic title and a zero count.
            var sourceInfo = new SourceInfo();

            try
            {
                var xDoc = XDocument.Parse(xmlData);

                // Titre du flux
                var title = xDoc.Root?.Element("channel")?.Element("title")?.Value;
                // The title is read only from an unqualified channel/title under the root, as in
                // RSS 2.0; namespaced channels, Atom feeds and documents without that path get the
                // generic "Flux RSS/XML" label.
                if (!string.IsNullOrEmpty(title))
                {
                    sourceInfo.Title = title;
                }
                else
                {
                    // Peut-être un flux RDF
                    sourceInfo.Title = "Flux RSS/XML";
                }

                // Compter les items
                IEnumerable<XElement>? items = null;

                // Item lookup uses the same root-name test as CheckIfStandardRssAsync, with RSS
                // 1.0 items under the root as the catch-all; an Atom feed falls into that branch
                // and counts zero items.
                if (xDoc.Root?.Name.LocalName == "rss")
                {
                    items = xDoc.Root.Element("channel")?.Elements("item");
                }
                else if (xDoc.Root?.Name.LocalName == "TVToolsDatas")
                {
                    items = xDoc.Root.Element("Items")?.Elements("Item");
                }
                else
                {
                    // RDF - essayer avec le namespace RSS
                    var nsRss = XNamespace.Get("http://purl.org/rss/1.0/");
                    items = xDoc.Root?.Elements(nsRss + "item");
                }

                // items is null only when an rss or TVToolsDatas root lacks its channel or Items
                // element, and then ItemCount, HasImages and ImageCount are not set here.
                if (items != null)
                {
                    sourceInfo.ItemCount = items.Count();

                    // Compter les items contenant des images
                    int imageCount = 0;
                    // An item counts once however many image-like children it has: a child
                    // qualifies if its local name contains "enclosure" or "image" in any case, or
                    // its text, descendants included, contains ".jpg" or ".png" spelled exactly in
                    // lowercase.
                    foreach (var item in items)
                    {
                        // Chercher directement les valeurs qui contiennent des URLs d'images
                        var hasImage = item.Elements().Any(e =>
                            e.Name.LocalName.ToLower().Contains("enclosure") ||
                            e.Name.LocalName.ToLower().Contains("image") ||
                            e.Value?.Contains(".jpg") == true ||
                            e.Value?.Contains(".png") == true);

                        if (hasImage)
                        {
                            imageCount++;
                        }
                    }

                    // For example 10 items of which 3 carry an enclosure give ItemCount 10,
                    // ImageCount 3 and HasImages true.
                    sourceInfo.HasImages = imageCount > 0;
                    sourceInfo.ImageCount = imageCount;
                }

                // Vérifier si on a besoin du parser tolérant
                sourceInfo.UsedTolerantParser = xmlData.Contains("xmlns:") || xmlData.Contains("rdf:RDF");
            }
            catch (Exception ex)
            {
                // A parse error skips the UsedTolerantParser test on the raw text, which otherwise
                // is true whenever the text contains "xmlns:" or "rdf:RDF"; only Title and
                // ItemCount are reset here.
                _logger.LogError(ex, "Erreur lors de la création de SourceInfo");
                sourceInfo.Title = "Flux RSS/XML";
                sourceInfo.ItemCount = 0;
            }

            return sourceInfo;
        }

        /// <summary>
        /// Sauvegarde la configuration du mapping
        /// </summary>
        /// <param name="recordSetId">ID du RecordSet</param>
        /// <param name="mapping">Le mapping à sauvegarder</param>
        /// <param name="sourceType">Type de source (xml/rss)</param>
        /// <param name="isStandardRss">Est-ce un RSS standard</param>
        public async Task SaveMappingConfigurationAsync(int recordSetId, RssMappingModel mapping, string sourceType, bool isStandardRss, string sourceEncoding)
        {
            try
            {
                // Same path scheme as LoadMappingConfigurationAsync: record set 42 uses
                // misc/cache/rss/42/metadata.json under MediasDir.
                var cacheFolder = Path.Combine(_mediaPath, "misc", "cache", "rss", recordSetId.ToString());
                var metadataPath = Path.Combine(cacheFolder, "metadata.json");

                // Lire ou créer le fichier metadata
                var metadata = new Dictionary<string, object>();
                // Existing top-level keys are carried over so other data in metadata.json survives
                // a save; only the old mapping is dropped because it is rebuilt below.
                if (File.Exists(metadataPath))
                {
                    var json = await File.ReadAllTextAsync(metadataPath);
                    try
                    {
                        // JSON that fails to parse, or whose root is not an object so
                        // EnumerateObject throws, lands in the bare catch, and the save continues
                        // from an empty dictionary, discarding the old content.
                        using var doc = JsonDocument.Parse(json);
                        foreach (var property in doc.RootElement.EnumerateObject())
                        {
                            if (property.Name != "mapping") // Ne pas copier l'ancien mapping
                            {
                                // Values are converted to plain CLR objects so the serializer can
                                // write them back in the same shape; the JsonDocument is disposed
                                // when the try block ends.
                                metadata[property.Name] = DeserializeJsonValue(property.Value);
                            }
                        }
                    }
                    catch
                    {
                        // Fichier corrompu, on repart sur un nouveau
                        metadata = new Dictionary<string, object>();
                    }
                }

                // Ajouter la configuration du mapping
                var mappingData = new Dictionary<string, string>
                {
                    ["Title"] = mapping?.Title ?? "",
                    ["Description"] = mapping?.Description ?? "",
                    ["Link"] = mapping?.Link ?? "",
                    ["Enclosure"] = mapping?.Enclosure ?? "",
                    ["PubDate"] = mapping?.PubDate ?? "",
                    ["Category"] = mapping?.Category ?? "",
                    ["Rights"] = mapping?.Rights ?? ""
                };

                // A null mapping is stored as seven empty strings rather than omitted, so a later
                // load yields a model with empty paths.
                metadata["mapping"] = mappingData;
                metadata["sourceType"] = sourceType;
                metadata["isStandardRss"] = isStandardRss;
                metadata["sourceEncoding"] = sourceEncoding;
                // These keys overwrite any earlier values; lastConfigUpdate is written in UTC and
                // comes back on the next save as a plain string.
                metadata["lastConfigUpdate"] = DateTime.UtcNow;

                // Sauvegarder le fichier avec les caractères spéciaux encodés correctement
                var jsonOptions = new JsonSerializerOptions 
                { 
                    WriteIndented = true,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                };
                var updatedJson = JsonSerializer.Serialize(metadata, jsonOptions);
                // The per-record folder is created when missing; write errors reach the caller.
                Directory.CreateDirectory(cacheFolder);
                // Replaces the whole file in one call; Encoding.UTF8 emits a byte order mark,
                // which File.ReadAllTextAsync detects when loading.
                await File.WriteAllTextAsync(metadataPath, updatedJson, Encoding.UTF8);

                _logger.LogInformation($"Configuration du mapping sauvegardée dans {metadataPath}");
                _logger.LogInformation($"Mapping: Title={mappingData["Title"]}, Description={mappingData["Description"]}");
            }
            catch (Exception ex)
            {
                // Every failure is logged and then passed on to the caller.
                _logger.LogError(ex, "Erreur lors de la sauvegarde de la configuration du mapping");
                throw;
            }
        }

        /// <summary>
        /// Charge la configuration du mapping sauvegardée
        /// </summary>
        /// <param name="recordSetId">ID du RecordSet</param>
        /// <returns>Le mapping sauvegardé ou null</returns>
        public async Task<RssMappingModel?> LoadMappingConfigurationAsync(int recordSetId)
        {
            // Every failure here, including unreadable files, invalid JSON and non-string mapping
            // values, is logged and turned into null, while the save path rethrows.
            try
            {
                var cacheFolder = Path.Combine(_mediaPath, "misc", "cache", "rss", recordSetId.ToString());
                var metadataPath = Path.Combine(cacheFolder, "metadata.json");

                // A record set that was never saved has no file and returns null without an error
                // log.
                if (!File.Exists(metadataPath))
                {
                    _logger.LogInformation($"Aucune configuration trouvée pour RecordSet {recordSetId}");
                    return null;
                }

                var json = await File.ReadAllTextAsync(metadataPath);
                
                // Deserializing to JsonElement gives a standalone element with nothing to dispose;
                // a root that is not an object makes TryGetProperty throw and ends in the catch.
                var jsonElement = JsonSerializer.Deserialize<JsonElement>(json);
                // A file holding only other metadata, with no mapping key, also yields null.
                if (jsonElement.TryGetProperty("mapping", out var mappingObj))
                {
                    var mapping = new RssMappingModel();

                    // Each key is optional: a missing key leaves that property at the model's
                    // default, a JSON null gives null, and a number or other non-string value
                    // throws and makes the whole load return null.
                    if (mappingObj.TryGetProperty("Title", out var titleElement))
                        mapping.Title = titleElement.GetString();
                    if (mappingObj.TryGetProperty("Description", out var descriptionElement))
                        mapping.Description = descriptionElement.GetString();
                    if (mappingObj.TryGetProperty("Link", out var linkElement))
                        mapping.Link = linkElement.GetString();
                    if (mappingObj.TryGetProperty("Enclosure", out var enclosureElement))
                        mapping.Enclosure = enclosureElement.GetString();
                    if (mappingObj.TryGetProperty("PubDate", out var pubDateElement))
                        mapping.PubDate = pubDateElement.GetString();
                    if (mappingObj.TryGetProperty("Category", out var categoryElement))
                        mapping.Category = categoryElement.GetString();
                    if (mappingObj.TryGetProperty("Rights", out var rightsElement))
                        mapping.Rights = rightsElement.GetString();

                    _logger.LogInformation($"Configuration chargée pour RecordSet {recordSetId}");
                    return mapping;
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du chargement de la configuration du mapping");
                return null;
            }
        }

        /// <summary>
        /// Détermine le type de données basé sur le contenu de l'élément
        /// </summary>
        public string DetermineDataType(XElement element)
        {
            // Value covers the element's own and descendant text, trimmed; the name checks below
            // run first on the lowercased local name, so the name decides before the content is
            // looked at.
            var value = element.Value?.Trim() ?? "";
            var elementName = element.Name.LocalName.ToLower();

            // Vérifier les patterns de dates
            if (elementName.Contains("date") || elementName.Contains("time") || 
                elementName == "pubdate" || elementName == "published" || 
                elementName == "created" || elementName == "updated")
            {
                // Any name containing "date" or "time" is a date, such as pubdate, updated or
                // lastbuilddate; the exact-name tests add only published and created.
                return "date";
            }

            // Vérifier les patterns d'URL
            if (elementName.Contains("url") || elementName.Contains("link") || 
                elementName.Contains("href") || elementName == "guid" || 
                elementName == "identifier")
            {
                // Checked before images, so mediaUrl, lowercased to mediaurl, is typed "url"
                // rather than "image"; guid and identifier are urls by name even when their value
                // is not a link.
                return "url";
            }

            // Vérifier les images (enclosure généralement)
            if (elementName.Contains("image") || elementName.Contains("img") || 
                elementName.Contains("photo") || elementName.Contains("picture") ||
                elementName.Contains("thumbnail") || elementName == "enclosure" ||
                elementName.Contains("media"))
            {
                // Names that passed neither earlier test go on to the value checks, where an
                // absolute well-formed URI is "image" when it contains a listed extension or
                // "/image" (case-sensitive, so .JPG stays "url"), and "url" otherwise.
                return "image";
            }

            // Vérifier si c'est une URL absolue (peut être une image)
            if (Uri.IsWellFormedUriString(value, UriKind.Absolute))
            {
                // Vérifier si c'est une image par l'extension
                if (value.Contains(".jpg") || value.Contains(".jpeg") || 
                    value.Contains(".png") || value.Contains(".gif") || 
                    value.Contains(".webp") || value.Contains("/image"))
                    return "image";
                
                return "url";
            }

            // Vérifier si c'est une date par le format
            if (DateTime.TryParse(value, out _))
            {
                // DateTime.TryParse uses the current culture, so which strings count as dates
                // depends on the server's culture; an empty value fails the URI, date and HTML
                // tests and ends as "text".
                return "date";
            }

            // Vérifier si c'est du HTML
            if (value.StartsWith("<") && value.EndsWith(">") && value.Contains("</"))
            {
                // Needs a leading '<', a trailing '>' and a closing tag, so "<p>Hi</p>" is html
                // but "<br/>" alone is text; since Value holds only text, this catches markup
                // stored as escaped text or CDATA, not child elements.
                return "html";
            }

            // Sinon c'est du texte
            return "text";
        }

        /// <summary>
        /// Rendu récursif d'un nœud XML pour l'affichage HTML
        /// </summary>
        /// <param name="element">Élément à rendre</param>
        /// <param name="html">StringBuilder pour construire le HTML</param>
        /// <param name="level">Niveau d'indentation</param>
        private void RenderXmlNode(XElement element, StringBuilder html, int level)
        {
            // Recursion stops past depth 3, so the root and three levels below it are drawn; a
            // null element draws nothing.
            if (element == null || level > 3) return;

            // Builds two &nbsp; per level, so level 2 gives four spaces.
            var indent = new string('&', level * 2).Replace("&", "&nbsp;");
            var elementName = element.Name.LocalName;

            // Tag and attribute names show only local names, dropping any prefix, unlike the item
            // view in GenerateSourceXmlHtml.
            html.Append($"{indent}<span style='color: #0066cc;'>&lt;{elementName}</span>");

            // Ajouter les attributs
            foreach (var attr in element.Attributes())
            {
                html.Append($" <span style='color: #008000;'>{attr.Name.LocalName}=\"{HttpUtility.HtmlEncode(attr.Value)}\"</span>");
            }

            html.Append("<span style='color: #0066cc;'>&gt;</span>");

            // Si c'est un élément texte simple
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
            {
                // Leaf text is trimmed and cut to 50 characters plus "..."; an element with
                // children shows none of its own text.
                var value = element.Value.Trim();
                if (value.Length > 50)
                {
                    value = value.Substring(0, 50) + "...";
                }
                html.Append($"<span style='color: #666;'>{HttpUtility.HtmlEncode(value)}</span>");
            }

            // An element with children puts them on separate lines and its closing tag after them,
            // indented like its opening tag; a leaf keeps its opening tag, value and closing tag
            // on one line.
            if (element.HasElements)
            {
                html.Append("<br/>");
                // Only the first five child elements of each node are drawn, so a feed with
                // hundreds of items shows five; with the depth cap this bounds the output size.
                foreach (var child in element.Elements().Take(5)) // Limiter à 5 enfants
                {
                    RenderXmlNode(child, html, level + 1);
                }
                // For a node at depth 3 its children return at once, so only the line break,
                // indent and closing tag appear.
                html.Append($"{indent}");
            }

            html.Append($"<span style='color: #0066cc;'>&lt;/{elementName}&gt;</span><br/>");
        }

        /// <summary>
        /// Désérialiser une valeur JSON en objet C# standard
        /// </summary>
        private object? DeserializeJsonValue(JsonElement element)
        {
            // Turns a JsonElement into plain CLR values so the save path can re-serialize kept
            // keys: numbers that fit Int32 become int and others double (2.5 stays 2.5, 3000000000
            // becomes a double), arrays become object arrays and objects dictionaries,
            // recursively, and any other kind keeps its raw JSON text.
            return element.ValueKind switch
            {
                JsonValueKind.String => element.GetString(),
                JsonValueKind.Number => element.TryGetInt32(out var intValue) ? (object)intValue : element.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                JsonValueKind.Array => element.EnumerateArray().Select(DeserializeJsonValue).ToArray(),
                JsonValueKind.Object => element.EnumerateObject().ToDictionary(p => p.Name, p => DeserializeJsonValue(p.Value)),
                _ => element.GetRawText()
            };
        }
    }
}
