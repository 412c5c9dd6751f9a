/*
 * Converts RSS, generic XML or JSON text into a fixed XML document. The document's root is
 * TVToolsDatas, with one Item per source record holding Title, Description, Category, Link,
 * Enclosure, PubDate and Rights. TransformToRssAsync picks a parser by source type, and each
 * parser flattens every record into a dictionary from string keys to text values. BuildRssXml then
 * looks up each output field through the caller's mapping from field name to source key. The RSS
 * and XML parsers hand off to each other by root element name, so either source type reaches the
 * same parsing code for a given document, and no state is kept between calls.
 */
using NorraRia.Datas.Common.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace NorraRia.Datas.Common.Services
{
    public class DataSourceTransformer : IDataSourceTransformer
    {
        /// <summary>
        /// The work runs synchronously and the result is wrapped in an already completed task. The
        /// xmlNode argument only matters to the XML paths; JSON ignores it.
        /// </summary>
        public async Task<string> TransformToRssAsync(string sourceData, string sourceType, Dictionary<string, string> mapping, string xmlNode = null)
        {
            List<Dictionary<string, object>> items = new List<Dictionary<string, object>>();

            // A null sourceType throws NullReferenceException here before any parsing; the
            // comparison is otherwise case-insensitive, so "RSS" and "Json" are accepted.
            switch (sourceType.ToLower())
            {
                case "rss":
                    items = ParseRssWithNamespaces(sourceData, xmlNode);
                    break;
                case "xml":
                    items = ParseXml(sourceData, xmlNode);
                    break;
                case "json":
                    items = ParseJson(sourceData);
                    break;
                default:
                    throw new NotSupportedException($"Type de source non supporté : {sourceType}");
            }

            // Construire le flux RSS au format TVToolsDatas avec le mapping
            string rssXml = BuildRssXml(items, mapping);
            // Task.FromResult wraps a value that is already computed, so awaiting it never yields.
            return await Task.FromResult(rssXml);
        }

        /// <summary>
        /// Reads RSS 2.0 (rss/channel/item) or RSS 1.0 (RDF root with item children) into one
        /// dictionary per item, looking only at each item's direct child elements. Any other root
        /// is sent to ParseXml. Every failure, including one from that fallback, is rethrown as
        /// InvalidOperationException.
        /// </summary>
        private List<Dictionary<string, object>> ParseRssWithNamespaces(string xmlData, string xmlNode)
        {
            var items = new List<Dictionary<string, object>>();
            
            try
            {
                // Malformed XML throws here and is wrapped by the catch below.
                XDocument doc = XDocument.Parse(xmlData);
                IEnumerable<XElement> itemElements = null;
                
                // Détecter et gérer les flux RSS
                if (doc.Root?.Name.LocalName == "rss")
                {
                    // Lookup by plain name matches only a channel element in no namespace.
                    var channel = doc.Root.Element("channel");
                    if (channel != null)
                    {
                        itemElements = channel.Elements("item");
                    }
                }
                else if (doc.Root?.Name.LocalName.Equals("RDF", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // RSS 1.0 (RDF)
                    itemElements = doc.Root.Elements().Where(e => e.Name.LocalName.Equals("item", StringComparison.OrdinalIgnoreCase));
                }
                
                // Si aucun item RSS trouvé, traiter comme XML générique (sauf racine rss/RDF : liste vide)
                if (itemElements == null || !itemElements.Any())
                {
                    if (doc.Root?.Name.LocalName == "rss" ||
                        doc.Root?.Name.LocalName.Equals("RDF", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        return items;
                    }
                    Console.WriteLine("ParseRssWithNamespaces - Aucun item RSS trouvé, tentative de parsing XML générique");
                    // ParseXml sends only rss or RDF roots back here, and this branch is reached
                    // only for other roots, so the two methods cannot call each other in a loop.
                    return ParseXml(xmlData, xmlNode);
                }
                
                foreach (var item in itemElements)
                {
                    var itemData = new Dictionary<string, object>();
                    
                    // Parcourir tous les éléments de l'item
                    foreach (var element in item.Elements())
                    {
                        // Grandchildren are not visited separately; their text is folded into this
                        // element's Value.
                        string localName = element.Name.LocalName;
                        string namespaceName = element.Name.NamespaceName;
                        // The prefix comes from the namespace declarations in scope; an element in
                        // no namespace or in a default namespace has no prefix, so only the plain
                        // keys are written for it.
                        string prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
                        // XElement.Value concatenates all descendant text, so a nested element
                        // yields one joined string.
                        string value = element.Value.Trim();
                        
                        // Elements with blank text still contribute their attributes below, which
                        // is how empty tags such as enclosure keep their url.
                        if (!string.IsNullOrEmpty(value))
                        {
                            // Stocker avec le nom simple
                            itemData[localName] = value;
                            
                            // Si l'élément a un namespace, on le stocke aussi avec le préfixe
                            if (!string.IsNullOrEmpty(prefix))
                            {
                                // For example, a dc:creator element with text X yields three keys:
                                // "creator", "dc:creator" and "item.dc:creator". A later sibling
                                // with the same name overwrites the earlier values.
                                itemData[$"{prefix}:{localName}"] = value;
                            }
                            
                            // Construire le path avec namespace préfixé (ex: media:content)
                            string elementPath = !string.IsNullOrEmpty(prefix) 
                                ? $"item.{prefix}:{localName}" 
                                : $"item.{localName}";
                            
                            itemData[elementPath] = value;
                        }
                        
                        // Gérer les attributs (souvent importants pour media:content, enclosure, etc.)
                        foreach (var attr in element.Attributes())
                        {
                            // Attribute keys use the form name/@attr, for example
                            // "enclosure/@url". ExtractXmlData uses path@attr instead, so a
                            // mapping must match the parser that actually ran.
                            string attrPath = $"{localName}/@{attr.Name.LocalName}";
                            itemData[attrPath] = attr.Value;
                            
                            // Avec préfixe si disponible
                            if (!string.IsNullOrEmpty(prefix))
                            {
                                itemData[$"{prefix}:{localName}/@{attr.Name.LocalName}"] = attr.Value;
                            }
                        }
                    }
                    
                    // An item with neither text nor attributes in its children produces no keys
                    // and is dropped, so the output can have fewer items than the feed.
                    if (itemData.Count > 0)
                    {
                        items.Add(itemData);
                        
                        // Debug du premier item
                        if (items.Count == 1)
                        {
                            // Logs at most the first ten keys of the first kept item, each value
                            // cut to 50 characters plus an ellipsis.
                            Console.WriteLine($"Premier item extrait avec {itemData.Count} champs:");
                            foreach (var kvp in itemData.Take(10))
                            {
                                string shortValue = kvp.Value?.ToString() ?? "";
                                if (shortValue.Length > 50)
                                    shortValue = shortValue.Substring(0, 50) + "...";
                                Console.WriteLine($"  - {kvp.Key}: {shortValue}");
                            }
                        }
                    }
                }
                
                Console.WriteLine($"ParseRssWithNamespaces - Total items extraits: {items.Count}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Erreur lors du parsing RSS avec namespaces: {ex.Message}");
                // The original exception is kept as InnerException.
                throw new InvalidOperationException($"Erreur lors du parsing RSS : {ex.Message}", ex);
            }
            
            return items;
        }

        /// <summary>
        /// Selects item elements by the xmlNode path and flattens each one recursively through
        /// ExtractXmlData. When the root is rss or RDF, it defers to ParseRssWithNamespaces, which
        /// produces a different key format.
        /// </summary>
        private List<Dictionary<string, object>> ParseXml(string xmlData, string xmlNode)
        {
            var items = new List<Dictionary<string, object>>();
            
            try
            {
                XDocument doc = XDocument.Parse(xmlData);
                IEnumerable<XElement> itemElements;

                // Debug logging
                Console.WriteLine($"ParseXml - xmlNode: '{xmlNode}'");
                Console.WriteLine($"ParseXml - Root element: {doc.Root?.Name}");
                
                // Detect RSS feeds and automatically switch to RSS parsing
                if (doc.Root?.Name.LocalName == "rss" || 
                    doc.Root?.Name.LocalName.Equals("RDF", StringComparison.OrdinalIgnoreCase) == true)
                {
                    Console.WriteLine($"ParseXml - Détection de flux RSS, utilisation de ParseRssWithNamespaces");
                    // The xmlNode argument is passed along so that ParseRssWithNamespaces could
                    // fall back here with it.
                    return ParseRssWithNamespaces(xmlData, xmlNode);
                }

                // Three forms are accepted. A slash path walks down from the root's children. A
                // bare name matches every descendant with that local name, including the root
                // itself and nested matches. An empty value takes the root's direct children.
                if (!string.IsNullOrEmpty(xmlNode))
                {
                    // Handle paths like "channel/item" or "RDF/item" or "channel/item/extension:element"
                    if (xmlNode.Contains('/'))
                    {
                        // Names are compared by local name only, so a namespaced element is found
                        // by its name without the prefix.
                        var parts = xmlNode.Split('/');
                        
                        // Special handling for RDF/RSS 1.0 feeds: items are direct children of RDF root, not inside channel
                        if (parts[0].Equals("RDF", StringComparison.OrdinalIgnoreCase) &&
                            doc.Root?.Name.LocalName.Equals("RDF", StringComparison.OrdinalIgnoreCase) == true)
                        {
                            if (parts.Length > 1)
                            {
                                string itemName = parts[1];
                                itemElements = doc.Root.Elements().Where(e => e.Name.LocalName.Equals(itemName, StringComparison.OrdinalIgnoreCase));
                                Console.WriteLine($"ParseXml - RDF mode: Found {itemElements.Count()} '{itemName}' elements");
                            }
                            else
                            {
                                // If just "RDF", return the RDF root element itself
                                itemElements = doc.Root.Elements();
                            }
                        }
                        else if (parts[0] == "channel" && doc.Root?.Name.LocalName == "rss")
                        {
                            // Look for channel element - handle namespace
                            var channel = doc.Root.Element(doc.Root.GetDefaultNamespace() + "channel") ??
                                         doc.Root.Element("channel");
                            
                            if (channel != null && parts.Length > 1)
                            {
                                string itemName = parts[1];
                                itemElements = channel.Elements().Where(e => e.Name.LocalName == itemName);
                                Console.WriteLine($"ParseXml - Found {itemElements.Count()} '{itemName}' elements in channel");
                            }
                            else
                            {
                                itemElements = Enumerable.Empty<XElement>();
                                Console.WriteLine("ParseXml - No channel found or invalid path");
                            }
                        }
                        else
                        {
                            // Generic XML path navigation
                            var currentElements = new List<XElement> { doc.Root };
                            // The first segment names a child of the root, not the root. For
                            // example, "catalog/book" under a library root selects every
                            // library/catalog/book element across all catalog branches.
                            foreach (var part in parts)
                            {
                                // Empty segments are skipped, so a leading slash or a doubled
                                // slash changes nothing.
                                if (!string.IsNullOrEmpty(part))
                                {
                                    currentElements = currentElements
                                        .SelectMany(e => e.Elements()
                                            .Where(el => el.Name.LocalName == part))
                                        .ToList();
                                    Console.WriteLine($"ParseXml - Searching for '{part}', found {currentElements.Count()} elements");
                                }
                            }
                            itemElements = currentElements;
                        }
                    }
                    else
                    {
                        // Simple element name without path - search all descendants
                        itemElements = doc.Descendants().Where(e => e.Name.LocalName == xmlNode);
                        Console.WriteLine($"ParseXml - Searching for single element '{xmlNode}', found {itemElements.Count()} elements");
                    }
                }
                else
                {
                    // No xmlNode specified, get root-level elements as items
                    itemElements = doc.Root.Elements();
                    Console.WriteLine($"ParseXml - No xmlNode specified, using root elements: {itemElements.Count()}");
                }

                // itemElements is often a deferred LINQ query, so each Count, Any and foreach runs
                // it again over the same unchanged document.
                if (itemElements == null || !itemElements.Any())
                {
                    Console.WriteLine("ParseXml - WARNING: No elements found!");
                    
                    // Try auto-detection for RSS with namespaces
                    if (doc.Root?.Name.LocalName == "rss")
                    {
                        var channel = doc.Root.Element("channel");
                        if (channel != null)
                        {
                            var autoItems = channel.Elements("item");
                            Console.WriteLine($"ParseXml - Auto-detected RSS items: {autoItems.Count()}");
                            itemElements = autoItems;
                        }
                    }
                    // Handle RDF/RSS 1.0 feeds automatically
                    else if (doc.Root?.Name.LocalName.Equals("RDF", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        var rdfItems = doc.Root.Elements().Where(e => e.Name.LocalName.Equals("item", StringComparison.OrdinalIgnoreCase));
                        Console.WriteLine($"ParseXml - Auto-detected RDF/RSS 1.0 items: {rdfItems.Count()}");
                        itemElements = rdfItems;
                    }
                }

                // Each element is flattened with an empty prefix, so every key path starts with
                // the element's own name; for an item element it becomes "item.title".
                foreach (var element in itemElements)
                {
                    var item = new Dictionary<string, object>();
                    
                    // Extraction récursive pour capturer tous les namespaces
                    ExtractXmlData(element, item, "");
                    
                    if (item.Count > 0)
                    {
                        items.Add(item);
                    }
                }

                Console.WriteLine($"ParseXml - Total items extracted: {items.Count}");
            }
            catch (Exception ex)
            {
                // Exceptions, including those wrapped by ParseRssWithNamespaces, are wrapped once
                // more with an XML message.
                throw new InvalidOperationException($"Erreur lors du parsing XML : {ex.Message}", ex);
            }

            return items;
        }

        /// <summary>
        /// Walks one element and its descendants depth-first, writing into the shared item
        /// dictionary. The prefix argument is the dotted path of the parent, or empty for the top
        /// element.
        /// </summary>
        private void ExtractXmlData(XElement element, Dictionary<string, object> item, string prefix)
        {
            string localName = element.Name.LocalName;
            string namespaceName = element.Name.NamespaceName;
            
            // Construire la clé avec préfixe si namespace présent
            string key = localName;
            string namespacePrefix = null;
            
            // Only an element with a namespace and a resolvable prefix gets a prefixed key such as
            // "media:content". In a default namespace the key stays the local name.
            if (!string.IsNullOrEmpty(namespaceName))
            {
                namespacePrefix = element.GetPrefixOfNamespace(element.Name.Namespace);
                if (!string.IsNullOrEmpty(namespacePrefix))
                {
                    key = $"{namespacePrefix}:{localName}";
                }
            }
            
            // Construire le chemin complet pour cet élément
            string currentPath = string.IsNullOrEmpty(prefix) ? key : $"{prefix}.{key}";
            
            // Debug: afficher chaque élément trouvé qui pourrait correspondre au mapping
            if (key.Contains(":") || localName == "title" || localName == "link" || 
                localName == "description" || localName == "date" || localName == "creator")
            {
                // Debug output for names likely to be mapped; the value is cut to at most 50
                // characters, and Math.Min keeps Substring within range for short values.
                Console.WriteLine($"ExtractXmlData - Element: {key}, Path: {currentPath}, Value: {element.Value?.Substring(0, Math.Min(50, element.Value.Length))}");
            }

            // Si c'est un élément feuille (pas d'enfants), extraire sa valeur
            if (!element.HasElements)
            {
                // For example, title with text X under item stores "item.title" and "title". A
                // namespaced leaf such as dc:date also gets "dc:date", which here equals the path
                // key's last segment. Identical local names at different depths overwrite each
                // other under the plain key, and the last one visited wins.
                string value = element.Value.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    // Stocker avec différentes clés pour faciliter l'accès
                    
                    // Clé avec chemin complet (ex: "item.media:content")
                    item[currentPath] = value;
                    
                    // Clé simple (ex: "title")
                    item[localName] = value;
                    
                    // Si namespace, stocker aussi avec le préfixe (ex: "media:content")
                    if (!string.IsNullOrEmpty(namespaceName) && !string.IsNullOrEmpty(namespacePrefix))
                    {
                        item[$"{namespacePrefix}:{localName}"] = value;
                    }
                }
                
                // Extraire aussi les attributs
                foreach (var attr in element.Attributes())
                {
                    // Attributes are recorded only on leaf elements and even when the leaf has no
                    // text. For example, an empty media:content with url u gives
                    // "item.media:content@url" = u.
                    string attrPath = $"{currentPath}@{attr.Name.LocalName}";
                    item[attrPath] = attr.Value;
                }
            }
            else
            {
                // Si c'est un élément avec des enfants, traverser récursivement
                
                // D'abord extraire le texte direct s'il y en a
                var directText = element.Nodes().OfType<XText>().FirstOrDefault()?.Value?.Trim();
                // Only the first text node directly under the element is kept; text between or
                // after child elements is not recorded.
                if (!string.IsNullOrEmpty(directText))
                {
                    item[currentPath] = directText;
                    item[localName] = directText;
                }
                
                // Puis traverser tous les enfants
                foreach (var childElement in element.Elements())
                {
                    // Children get this element's full path as their prefix, so depth shows as
                    // dot-separated segments.
                    ExtractXmlData(childElement, item, currentPath);
                }
            }
        }

        /// <summary>
        /// Accepts three shapes. A top-level array yields one item per element. An object yields
        /// one item per element of its first array-valued property, and its other properties are
        /// not read. An object with no array property becomes a single item. Parse errors are
        /// rethrown as InvalidOperationException.
        /// </summary>
        private List<Dictionary<string, object>> ParseJson(string jsonData)
        {
            var items = new List<Dictionary<string, object>>();
            
            try
            {
                var jsonToken = JToken.Parse(jsonData);

                if (jsonToken is JArray jsonArray)
                {
                    // Si c'est un tableau, traiter chaque objet
                    foreach (var element in jsonArray)
                    {
                        var item = new Dictionary<string, object>();
                        // Array elements that are plain values store nothing, because
                        // ExtractJsonData needs a non-empty path, and are then dropped by the
                        // count check.
                        ExtractJsonData(element, item, "");
                        if (item.Count > 0)
                        {
                            items.Add(item);
                        }
                    }
                }
                else if (jsonToken is JObject jsonObject)
                {
                    // Si l'objet contient un tableau, traiter le premier trouvé
                    var arrays = jsonObject.Properties()
                                           .Where(p => p.Value is JArray)
                                           .Select(p => p.Value as JArray);

                    // The first array is the first array-valued property in document order. For
                    // example, {"meta":{},"items":[...],"more":[...]} uses "items".
                    var arrayProperties = arrays as JArray[] ?? arrays.ToArray();
                    
                    if (arrayProperties.Any())
                    {
                        // Take the first array found, typically "items" or similar
                        var foundArray = arrayProperties.FirstOrDefault();

                        if (foundArray != null)
                        {
                            foreach (var element in foundArray)
                            {
                                var item = new Dictionary<string, object>();
                                ExtractJsonData(element, item, "");
                                if (item.Count > 0)
                                {
                                    items.Add(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Si pas de tableau, traiter l'objet lui-même comme un seul 'item'
                        var item = new Dictionary<string, object>();
                        // For example, {"a":{"b":"x"}} gives one item with the single key "a.b" =
                        // x.
                        ExtractJsonData(jsonToken, item, "");
                        if (item.Count > 0)
                        {
                            items.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Erreur lors du parsing JSON : {ex.Message}", ex);
            }

            return items;
        }

        /// <summary>
        /// Flattens a token into dotted property paths, recursing through objects. Arrays at any
        /// depth are skipped, and a primitive is stored only when it has a non-empty path.
        /// </summary>
        private void ExtractJsonData(JToken token, Dictionary<string, object> item, string prefix)
        {
            switch (token.Type)
            {
                // Each property extends the path with a dot, so keys mirror the nesting:
                // data.title, data.author.name.
                case JTokenType.Object:
                    foreach (var prop in token.Children<JProperty>())
                    {
                        string newPrefix = string.IsNullOrEmpty(prefix) 
                            ? prop.Name 
                            : $"{prefix}.{prop.Name}";
                        
                        ExtractJsonData(prop.Value, item, newPrefix);
                    }
                    break;

                // Array contents, including arrays of objects, contribute no keys at all.
                case JTokenType.Array:
                    // Les tableaux imbriqués sont ignorés
                    break;

                default:
                    // Pour les valeurs primitives, les stocker avec leur chemin hiérarchique complet
                    // Pas de normalisation des points en underscores pour respecter le mapping
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        // Values that render as an empty string are not stored, so an empty JSON
                        // string leaves the key absent rather than blank.
                        string value = token.ToString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            item[prefix] = value;
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Builds one Item per parsed record in the same order, always with the same seven
        /// children. A field missing from the mapping, or a source key that cannot be found,
        /// becomes an empty element, and PubDate goes through FormatDate.
        /// </summary>
        private string BuildRssXml(List<Dictionary<string, object>> items, Dictionary<string, string> mapping)
        {
            var doc = new XDocument(
                new XElement("TVToolsDatas",
                    new XElement("Items",
                        items.Select(item => new XElement("Item",
                            new XElement("Title", GetMappedValue(item, mapping.GetValueOrDefault("Title")) ?? ""),
                            new XElement("Description", GetMappedValue(item, mapping.GetValueOrDefault("Description")) ?? ""),
                            new XElement("Category", GetMappedValue(item, mapping.GetValueOrDefault("Category")) ?? ""),
                            new XElement("Link", GetMappedValue(item, mapping.GetValueOrDefault("Link")) ?? ""),
                            new XElement("Enclosure", GetMappedValue(item, mapping.GetValueOrDefault("Enclosure")) ?? ""),
                            new XElement("PubDate", FormatDate(GetMappedValue(item, mapping.GetValueOrDefault("PubDate")))),
                            new XElement("Rights", GetMappedValue(item, mapping.GetValueOrDefault("Rights")) ?? "")
                        ))
                    )
                )
            );

            // XDocument.ToString returns indented XML without an XML declaration.
            return doc.ToString();
        }

        /// <summary>
        /// Resolves a mapping path against a flattened item in a fixed order: exact key, then the
        /// same path without a leading "item.", then the first key that ends with the path or
        /// equals it ignoring case. Null is returned for an empty path or when nothing matches.
        /// </summary>
        private string? GetMappedValue(Dictionary<string, object> item, string? fieldPath)
        {
            if (string.IsNullOrEmpty(fieldPath))
                return null;

            // Recherche directe
            if (item.ContainsKey(fieldPath))
            {
                return item[fieldPath]?.ToString();
            }

            // Si le chemin commence par 'item.', essayer sans le préfixe
            if (fieldPath.StartsWith("item."))
            {
                // Five characters is the length of "item.", so "item.title" is retried as "title".
                string pathWithoutPrefix = fieldPath.Substring(5);
                if (item.ContainsKey(pathWithoutPrefix))
                {
                    return item[pathWithoutPrefix]?.ToString();
                }
            }

            // Recherche par suffixe ou insensible à la casse
            var matchingKeys = item.Keys.Where(k => 
                k.EndsWith(fieldPath) || 
                k.EndsWith("." + fieldPath) ||
                k.Equals(fieldPath, StringComparison.OrdinalIgnoreCase)
            ).ToList();

            // The suffix test also matches partial names: "creator" finds "dc:creator", and "link"
            // would also match a key such as "atom:link". The winner is the first matching key in
            // dictionary enumeration.
            if (matchingKeys.Any())
            {
                return item[matchingKeys.First()]?.ToString();
            }

            // Lists at most ten available keys to help correct the mapping.
            Console.WriteLine($"Aucune valeur trouvée pour le mapping '{fieldPath}' dans l'item");
            Console.WriteLine($"Clés disponibles: {string.Join(", ", item.Keys.Take(10))}");
            return null;
        }

        /// <summary>
        /// Rewrites any value DateTime.TryParse accepts under the current culture into
        /// year-month-day hours:minutes, dropping seconds and any offset text. Values it cannot
        /// parse pass through unchanged, and null or empty becomes an empty string.
        /// </summary>
        private string FormatDate(string? dateStr)
        {
            if (string.IsNullOrEmpty(dateStr))
                return "";

            if (DateTime.TryParse(dateStr, out var date))
            {
                return date.ToString("yyyy-MM-dd HH:mm");
            }

            return dateStr;
        }
    }
}
