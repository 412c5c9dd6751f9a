/*
 * Turns feed XML text into a list of RssItem records and channel metadata, accepting RSS 2.0, RSS
 * 1.0 (RDF) and Atom. ParseRss first rewrites the raw text with CleanXmlContent, parses it, then
 * picks one parser from the root element's name. Each parser fills item fields from plain
 * elements, with Dublin Core or Atom alternatives, and asks a matching image finder for the
 * Enclosure. GetFeedInfo reads only channel-level fields and parses the text without cleaning.
 * Every level logs and swallows its own exceptions, so callers get empty or partial results
 * instead of exceptions; the static logger is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Implementations
{
    public static class TolerantRssParser
    {
        /// <summary>
        /// Built once, at type initialization, from its own console-only factory, so this output
        /// does not depend on any logging the host application configures.
        /// </summary>
        private static readonly ILogger _logger = LoggerFactory.Create(builder => builder.AddConsole()).CreateLogger(typeof(TolerantRssParser));

        // Namespaces communs dans les flux RSS
        private static readonly XNamespace RdfNs = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        /// <summary>
        /// Dublin Core namespace, searched when the plain RSS element for a field is missing or
        /// empty (date, subject, creator, identifier and others).
        /// </summary>
        private static readonly XNamespace DcNs = "http://purl.org/dc/elements/1.1/";
        /// <summary>
        /// Used to recognise an Atom document by its root element and to look up every Atom child
        /// element, which would not match without the namespace.
        /// </summary>
        private static readonly XNamespace AtomNs = "http://www.w3.org/2005/Atom";

        /// <summary>
        /// Each property starts as an empty string, so a failed or partial parse still hands
        /// callers non-null values.
        /// </summary>
        public class FeedInfo
        {
            public string Title { get; set; } = "";
            public string Description { get; set; } = "";
            public string Link { get; set; } = "";
        }

        /// <summary>
        /// Checks the formats in a fixed order: any root with an unnamespaced channel child, then
        /// an rdf:RDF root, then an Atom feed root. Invalid XML is caught and logged, and the
        /// result keeps its empty defaults. A root matching none of the three also yields all-empty
        /// fields.
        /// </summary>
        public static FeedInfo GetFeedInfo(string xmlContent)
        {
            var info = new FeedInfo();

            try
            {
                var doc = XDocument.Parse(xmlContent);

                // Format RSS 2.0
                var channel = doc.Root?.Element("channel");
                // Does not check the root's name, so any document whose root has an unnamespaced
                // channel child is read as RSS 2.0 here.
                if (channel != null)
                {
                    info.Title = GetElementValue(channel, "title");
                    info.Description = GetElementValue(channel, "description");
                    info.Link = GetElementValue(channel, "link");
                    return info;
                }

                // Format RSS 1.0 (RDF)
                if (doc.Root?.Name == RdfNs + "RDF")
                {
                    // In RSS 1.0 the channel is a child of rdf:RDF, and it is matched by local
                    // name so its namespace prefix does not matter.
                    var channelElement = doc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "channel");
                    if (channelElement != null)
                    {
                        info.Title = GetElementValue(channelElement, "title");
                        info.Description = GetElementValue(channelElement, "description");
                        info.Link = GetElementValue(channelElement, "link");
                    }
                    // Returns even when no channel element exists, leaving the fields empty rather
                    // than trying the Atom branch.
                    return info;
                }

                // Format Atom
                if (doc.Root?.Name == AtomNs + "feed")
                {
                    info.Title = GetElementValue(doc.Root, "title");
                    info.Description = GetElementValue(doc.Root, "subtitle");
                    // Takes the first link whose rel is "alternate" or that has no rel at all, so
                    // a leading rel="self" link is skipped and the page link after it is used.
                    var linkElement = doc.Root.Elements(AtomNs + "link")
                        .FirstOrDefault(l => l.Attribute("rel")?.Value == "alternate" ||
                                             !l.Attributes("rel").Any());
                    info.Link = linkElement?.Attribute("href")?.Value ?? "";
                    return info;
                }
            }
            catch (Exception ex)
            {
                // Only an exception thrown before any field is set can reach here in practice, so
                // the info returned is normally still all empty.
                _logger.LogError(ex, "Erreur lors de la récupération des infos du flux");
            }

            return info;
        }

        /// <summary>
        /// A null maxItems means no limit. The limit is checked only after each item is added, so a
        /// value of 0 or less still returns one item whenever the feed has at least one.
        /// </summary>
        public static List<RssItem> ParseRss(string xmlContent, int? maxItems = null)
        {
            var items = new List<RssItem>();

            try
            {
                // Pré-traitement : corriger les erreurs XML communes dans les flux RDF
                xmlContent = CleanXmlContent(xmlContent);

                // Parses the cleaned text; an exception here skips format detection and leaves the
                // list empty.
                var doc = XDocument.Parse(xmlContent);

                // Détecter le format du flux
                if (doc.Root?.Name == RdfNs + "RDF")
                {
                    _logger.LogInformation("Format RSS 1.0 (RDF) détecté");
                    // Anything that is neither rdf:RDF nor an Atom feed falls through to the RSS
                    // 2.0 parser, which returns an empty list when it finds no channel.
                    items = ParseRdfRss(doc, maxItems);
                }
                else if (doc.Root?.Name == AtomNs + "feed")
                {
                    _logger.LogInformation("Format Atom détecté");
                    items = ParseAtomFeed(doc, maxItems);
                }
                else
                {
                    _logger.LogInformation("Format RSS 2.0 ou non standard détecté");
                    items = ParseRss20(doc, maxItems);
                }

                _logger.LogInformation($"Parser tolérant a extrait {items.Count} items");
            }
            catch (Exception ex)
            {
                // Catches failures from cleaning or XDocument.Parse; the per-format parsers catch
                // their own errors, so a parse that got that far keeps its items.
                _logger.LogError(ex, "Erreur lors du parsing du flux RSS");
            }

            return items;
        }

        /// <summary>
        /// RSS 1.0 places item elements beside the channel as direct children of rdf:RDF, so they
        /// are collected from the root by local name, whatever their namespace.
        /// </summary>
        private static List<RssItem> ParseRdfRss(XDocument doc, int? maxItems)
        {
            var items = new List<RssItem>();

            try
            {
                // RSS 1.0 utilise des namespaces
                var items1 = doc.Root.Elements().Where(e => e.Name.LocalName == "item").ToList();
                _logger.LogInformation($"Trouvé {items1.Count} items RDF");

                foreach (var item in items1)
                {
                    try
                    {
                        // Logs at most the first 200 characters of the serialized item, so short
                        // items are logged whole without an out-of-range substring.
                        _logger.LogDebug($"Item RDF: {item.ToString().Substring(0, Math.Min(200, item.ToString().Length))}...");

                        var defaultNs = item.GetDefaultNamespace();
                        var rssNs = XNamespace.Get("http://purl.org/rss/1.0/");

                        // The field lookups return an empty string, never null, when an element is
                        // missing; a missing date therefore reaches ParseDate as "" and becomes a
                        // null PubDate.
                        var rssItem = new RssItem
                        {
                            // Dans RSS 1.0, le namespace RSS 1.0 est le namespace par défaut
                            Title = GetElementValueNs(item, rssNs, "title") ?? GetElementValueAnyNs(item, "title"),
                            Description = GetElementValueNs(item, rssNs, "description") ?? GetElementValueAnyNs(item, "description"),
                            Link = GetElementValueNs(item, rssNs, "link") ?? GetElementValueAnyNs(item, "link") ?? item.Attribute(RdfNs + "about")?.Value,
                            PubDate = ParseDate(GetElementValueAnyNs(item, "date") ?? GetElementValueNs(item, DcNs, "date")),
                            Category = GetElementValueAnyNs(item, "subject") ?? GetElementValueNs(item, DcNs, "subject"),
                            Author = GetElementValueNs(item, DcNs, "creator") ?? GetElementValueNs(item, DcNs, "author")
                        };

                        // Essayer d'extraire le contenu complet s'il est présent
                        var contentNs = XNamespace.Get("http://purl.org/rss/1.0/modules/content/");
                        // Text taken through GetElementValue has already had tags stripped and
                        // entities decoded, so content:encoded HTML arrives here as plain text.
                        var fullContent = GetElementValueNs(item, contentNs, "encoded") ?? GetElementValueAnyNs(item, "encoded") ?? GetElementValueAnyNs(item, "content");

                        // Utiliser le contenu complet s'il est disponible et plus long que la description
                        if (!string.IsNullOrEmpty(fullContent) && fullContent.Length > rssItem.Description?.Length)
                        {
                            _logger.LogInformation($"Contenu complet trouvé ({fullContent.Length} caractères) au lieu de description ({rssItem.Description?.Length ?? 0} caractères)");
                            // Replaces the description only when the full content is strictly
                            // longer; for example, a 120-character description and a
                            // 3400-character encoded body give the 3400-character text, while
                            // equal lengths keep the description.
                            rssItem.Description = fullContent;
                        }

                        _logger.LogInformation($"Item parsé - Title: '{rssItem.Title}', Link: '{rssItem.Link}', Date: '{rssItem.PubDate}'");

                        // Chercher si l'item a une image via différentes sources
                        rssItem.Enclosure = FindImageInRdfItem(item);


                        // The item is added before the limit check, which makes maxItems an
                        // inclusive count: a limit of 5 stops right after the fifth item.
                        items.Add(rssItem);

                        if (maxItems.HasValue && items.Count >= maxItems.Value)
                        {
                            _logger.LogInformation($"Limite de {maxItems.Value} items atteinte");
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing item is logged and skipped; the loop goes on with the next
                        // one, so one bad entry does not lose the rest of the feed.
                        _logger.LogWarning(ex, "Erreur lors du parsing d'un item RDF");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du parsing RDF");
            }

            return items;
        }

        /// <summary>
        /// Atom entries are read only as direct Atom-namespace children of the feed root; entries
        /// in any other namespace are ignored.
        /// </summary>
        private static List<RssItem> ParseAtomFeed(XDocument doc, int? maxItems)
        {
            var items = new List<RssItem>();

            try
            {
                var entries = doc.Root.Elements(AtomNs + "entry");

                foreach (var entry in entries)
                {
                    try
                    {
                        // FirstNonEmpty prefers summary over content and published over updated;
                        // for example, an entry with an empty summary but a content body uses the
                        // content text.
                        var rssItem = new RssItem
                        {
                            Title = GetElementValueNs(entry, AtomNs, "title"),
                            Description = FirstNonEmpty(GetElementValueNs(entry, AtomNs, "summary"), GetElementValueNs(entry, AtomNs, "content")),
                            PubDate = ParseDate(FirstNonEmpty(GetElementValueNs(entry, AtomNs, "published"), GetElementValueNs(entry, AtomNs, "updated"))),
                            Guid = GetElementValueNs(entry, AtomNs, "id")
                        };

                        // Link dans Atom est un attribut
                        var linkElement = entry.Elements(AtomNs + "link")
                            .FirstOrDefault(l => l.Attribute("rel")?.Value == "alternate" ||
                                                 !l.Attributes("rel").Any());
                        // Same link rule as GetFeedInfo: the first alternate or rel-less link;
                        // with none found the Link is an empty string rather than null.
                        rssItem.Link = linkElement?.Attribute("href")?.Value ?? "";

                        var authorElement = entry.Element(AtomNs + "author");
                        if (authorElement != null)
                        {
                            // Atom nests the author's name inside the author element, so only the
                            // first author's name child is read.
                            rssItem.Author = GetElementValueNs(authorElement, AtomNs, "name");
                        }

                        var categoryElement = entry.Element(AtomNs + "category");
                        if (categoryElement != null)
                        {
                            // Only the first category is kept, and its label comes from the term
                            // attribute, not from element text.
                            rssItem.Category = categoryElement.Attribute("term")?.Value ?? "";
                        }

                        // Chercher si l'item a une image
                        rssItem.Enclosure = FindImageInAtomEntry(entry);

                        items.Add(rssItem);

                        // Inclusive limit, checked after the add, as in the RDF parser.
                        if (maxItems.HasValue && items.Count >= maxItems.Value)
                            break;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Erreur lors du parsing d'une entrée Atom");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du parsing Atom");
            }

            return items;
        }

        /// <summary>
        /// Expects an unnamespaced channel child of the root and reads only its unnamespaced item
        /// children; without a channel it logs a warning and returns an empty list.
        /// </summary>
        private static List<RssItem> ParseRss20(XDocument doc, int? maxItems)
        {
            var items = new List<RssItem>();

            try
            {
                var channel = doc.Root?.Element("channel");
                if (channel == null)
                {
                    _logger.LogWarning("Pas de canal trouvé dans le flux RSS");
                    return items;
                }

                var rssItems = channel.Elements("item");

                foreach (var itemElement in rssItems)
                {
                    try
                    {
                        // Debug: afficher tous les sous-éléments
                        var allSubElements = itemElement.Elements().Where(e => e.Name.NamespaceName == "http://purl.org/dc/elements/1.1/").ToList();
                        // Diagnostic only: logs each Dublin Core child with its value cut to 50
                        // characters, using Math.Min so short values are not cut out of range.
                        if (allSubElements.Any())
                        {
                            _logger.LogInformation("=== Item avec champs Dublin Core ===");
                            foreach (var sub in allSubElements)
                            {
                                _logger.LogInformation($"DC: {sub.Name.LocalName} = {sub.Value?.Substring(0, Math.Min(50, sub.Value.Length))}...");
                            }
                        }

                        // Debug: afficher les éléments trouvés
                        var titleValue = GetElementValueAnyNs(itemElement, "title");
                        // Each value is computed once and then used both for the log lines below
                        // and for building the item.
                        var dcTitleValue = GetElementValueNs(itemElement, DcNs, "title");
                        var descValue = GetElementValueAnyNs(itemElement, "description");
                        var dcDescValue = GetElementValueNs(itemElement, DcNs, "description");
                        var dateValue = GetElementValueAnyNs(itemElement, "pubDate");
                        var dcDateValue = GetElementValueNs(itemElement, DcNs, "date");

                        _logger.LogInformation($"Title: '{titleValue}' | DC Title: '{dcTitleValue}'");
                        _logger.LogInformation($"Description: '{descValue?.Substring(0, Math.Min(50, descValue?.Length ?? 0))}...' | DC Description: '{dcDescValue?.Substring(0, Math.Min(50, dcDescValue?.Length ?? 0))}...'");
                        _logger.LogInformation($"PubDate: '{dateValue}' | DC Date: '{dcDateValue}'");

                        // The any-namespace lookup already matches dc:title or dc:description by
                        // local name when no plain element exists. Fields with different names,
                        // such as pubDate against dc:date, rely on FirstNonEmpty to reach the
                        // Dublin Core value.
                        var rssItem = new RssItem
                        {
                            Title = titleValue ?? dcTitleValue,
                            Description = descValue ?? dcDescValue,
                            Link = GetElementValueAnyNs(itemElement, "link") ?? GetElementValueNs(itemElement, DcNs, "link"),
                            PubDate = ParseDate(FirstNonEmpty(dateValue, dcDateValue)),
                            Guid = FirstNonEmpty(GetElementValueAnyNs(itemElement, "guid"), GetElementValueNs(itemElement, DcNs, "identifier")),
                            Category = FirstNonEmpty(GetElementValueAnyNs(itemElement, "category"), GetElementValueNs(itemElement, DcNs, "subject")),
                            Author = FirstNonEmpty(GetElementValueAnyNs(itemElement, "author"), GetElementValueNs(itemElement, DcNs, "creator"))
                        };

                        // Essayer d'extraire du contenu RSS 2.0 s'il est présent
                        var contentNs = XNamespace.Get("http://purl.org/rss/1.0/modules/content/");
                        var fullContent = GetElementValueNs(itemElement, contentNs, "encoded") ?? GetElementValueAnyNs(itemElement, "encoded") ?? GetElementValueAnyNs(itemElement, "content") ?? GetElementValueNs(itemElement, DcNs, "content");

                        // Utiliser le contenu complet s'il est disponible et plus long que la description
                        if (!string.IsNullOrEmpty(fullContent) && fullContent.Length > rssItem.Description?.Length)
                        {
                            _logger.LogInformation($"Contenu complet trouvé ({fullContent.Length} caractères) au lieu de description ({rssItem.Description?.Length ?? 0} caractères)");
                            // Same rule as the RDF parser: the stripped full content replaces the
                            // description only when it is strictly longer.
                            rssItem.Description = fullContent;
                        }

                        _logger.LogInformation($"==> Item final: Title='{rssItem.Title}', Date='{rssItem.PubDate}', Description='{rssItem.Description?.Substring(0, Math.Min(50, rssItem.Description?.Length ?? 0))}...'");

                        // Chercher image/thumbnail
                        rssItem.Enclosure = FindImageInRss20Item(itemElement);

                        // The item is kept even when its title, link and date are all empty,
                        // because no field is required.
                        items.Add(rssItem);

                        if (maxItems.HasValue && items.Count >= maxItems.Value)
                        {
                            _logger.LogInformation($"Limite de {maxItems.Value} items atteinte");
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Per-item failures are logged and that item is dropped; later items are
                        // still parsed.
                        _logger.LogWarning(ex, "Erreur lors du parsing d'un item RSS");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du parsing RSS 2.0");
            }

            return items;
        }

        /// <summary>
        /// Tries a child element whose local name contains "image", "img" or "thumbnail" in any
        /// case, then an img tag or bare image URL in the description. Returns an empty string when
        /// nothing is found.
        /// </summary>
        private static string FindImageInRdfItem(XElement item)
        {
            // Chercher dans le namespace RSS
            var imageElement = item.Elements().FirstOrDefault(e =>
                e.Name.LocalName.ToLower().Contains("image") ||
                e.Name.LocalName.ToLower().Contains("img") ||
                e.Name.LocalName.ToLower().Contains("thumbnail"));

            if (imageElement != null)
            {
                // Element text counts only if it is a well-formed absolute URI; otherwise the url
                // attribute is tried, and that value is returned without any URI check.
                var imageUrl = imageElement.Value?.Trim();
                if (!string.IsNullOrEmpty(imageUrl) && Uri.IsWellFormedUriString(imageUrl, UriKind.Absolute))
                    return imageUrl;

                imageUrl = imageElement.Attribute("url")?.Value;
                if (!string.IsNullOrEmpty(imageUrl))
                    return imageUrl;
            }

            // Chercher dans la description pour des balises img
            var descriptionElement = item.Element("description") ?? item.Elements()
                .FirstOrDefault(e => e.Name.LocalName.Equals("description", StringComparison.OrdinalIgnoreCase));
            // Decoding entities turns escaped markup such as &lt;img into a real tag, so the regex
            // below can also find images in entity-encoded descriptions.
            var description = System.Net.WebUtility.HtmlDecode(descriptionElement?.Value?.Trim() ?? "");
            if (!string.IsNullOrEmpty(description))
            {
                // Captures the src value of the first img tag, quoted with either single or double
                // quotes; unquoted src values are not matched.
                var imgMatch = Regex.Match(description, @"<img[^>]+src=[""']([^""']+)[""']", RegexOptions.IgnoreCase);
                if (imgMatch.Success)
                {
                    _logger.LogInformation("Image trouvée dans la description: " + imgMatch.Groups[1].Value);
                    return imgMatch.Groups[1].Value;
                }

                // Chercher des URL d'image directes
                var imageUrlMatch = Regex.Match(description, @"https?://[^\s<>""']+\.(?:jpg|jpeg|png|gif|webp)", RegexOptions.IgnoreCase);
                // Matches the first http or https URL ending in jpg, jpeg, png, gif or webp in any
                // case; a query string after the extension is left out of the match.
                if (imageUrlMatch.Success)
                {
                    _logger.LogInformation("URL d'image trouvée dans la description: " + imageUrlMatch.Value);
                    return imageUrlMatch.Value;
                }
            }

            // An empty string, never null, marks "no image", and callers store it as the Enclosure
            // as is.
            return "";
        }

        /// <summary>
        /// Prefers an Atom enclosure link with an image/ MIME type, then the first img tag in the
        /// decoded content. The summary is never searched.
        /// </summary>
        private static string FindImageInAtomEntry(XElement entry)
        {
            var link = entry.Elements(AtomNs + "link")
                .FirstOrDefault(l => l.Attribute("rel")?.Value == "enclosure" &&
                                     l.Attribute("type")?.Value?.StartsWith("image/") == true);

            if (link != null)
            {
                // Returns here whenever a matching link exists, even if its href is missing, so
                // the content is only searched when no such link is present.
                return link.Attribute("href")?.Value ?? "";
            }

            // Chercher dans le contenu
            var content = System.Net.WebUtility.HtmlDecode(entry.Element(AtomNs + "content")?.Value?.Trim() ?? "");
            if (!string.IsNullOrEmpty(content))
            {
                var imgMatch = Regex.Match(content, @"<img[^>]+src=[""']([^""']+)[""']", RegexOptions.IgnoreCase);
                if (imgMatch.Success)
                {
                    return imgMatch.Groups[1].Value;
                }
            }

            return "";
        }

        /// <summary>
        /// Tries three sources in order: an RSS enclosure, then a Media RSS content element, then
        /// the widest Media RSS thumbnail. Each step has its own try block, so an error in one
        /// moves on to the next instead of ending the search.
        /// </summary>
        private static string FindImageInRss20Item(XElement itemElement)
        {
            // Chercher dans enclosure avec type image
            try
            {
                var enclosure = itemElement.Element("enclosure");
                if (enclosure != null)
                {
                    var url = enclosure.Attribute("url")?.Value ?? "";
                    var type = enclosure.Attribute("type")?.Value ?? "";

                    // An enclosure counts when it has a url and either no type or an image/ type;
                    // an audio/mpeg enclosure, for example, is passed over.
                    if (!string.IsNullOrEmpty(url) && (string.IsNullOrEmpty(type) || type.StartsWith("image/")))
                    {
                        return url;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de la lecture de l'enclosure");
            }

            // Chercher dans media:content
            try
            {
                // A Media RSS element is recognised by a namespace URI containing "media" or
                // "mrss", so variants of the Yahoo namespace are also accepted.
                var mediaContent = itemElement.Elements()
                    .FirstOrDefault(e => e.Name.LocalName == "content" &&
                                       (e.Name.NamespaceName.Contains("media") ||
                                        e.Name.NamespaceName.Contains("mrss") ||
                                        e.Name.NamespaceName == "http://search.yahoo.com/mrss/"));

                if (mediaContent != null)
                {
                    // Returns whenever such a content element exists, even if its url is missing,
                    // so thumbnails are only searched when there is no media content element at
                    // all.
                    return mediaContent.Attribute("url")?.Value ?? "";
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de la lecture de media:content");
            }

            // Chercher dans media:thumbnail
            try
            {
                var thumbnailElements = itemElement.Elements()
                    .Where(e => e.Name.LocalName == "thumbnail" &&
                               (e.Name.NamespaceName.Contains("media") ||
                                e.Name.NamespaceName.Contains("mrss") ||
                                e.Name.NamespaceName == "http://search.yahoo.com/mrss/"))
                    .ToList();

                if (thumbnailElements.Any())
                {
                    XElement? bestThumbnail = null;
                    // A thumbnail must have a width above 0 to win. One without a parsable width
                    // is taken only as long as nothing has been chosen yet. For widths [none, 150,
                    // 600] the first is chosen, then replaced by 150 and then by 600; for [none,
                    // 0] the first stays.
                    int maxSize = 0;

                    foreach (var thumbnail in thumbnailElements)
                    {
                        var widthAttribute = thumbnail.Attribute("width");
                        if (widthAttribute != null && int.TryParse(widthAttribute.Value, out int width))
                        {
                            if (width > maxSize)
                            {
                                maxSize = width;
                                bestThumbnail = thumbnail;
                            }
                        }
                        else if (bestThumbnail == null)
                        {
                            bestThumbnail = thumbnail;
                        }
                    }

                    if (bestThumbnail != null)
                    {
                        return bestThumbnail.Attribute("url")?.Value ?? "";
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de la lecture de media:thumbnail");
            }



            return "";
        }

        /// <summary>
        /// Rewrites the raw text before parsing, so these regex fixes see markup that
        /// XDocument.Parse would reject.
        /// </summary>
        private static string CleanXmlContent(string xmlContent)
        {
            // Supprimer les balises <a> mal placées dans les titres
            xmlContent = Regex.Replace(xmlContent, @"<title>\s*<a[^>]*>([^<]*)</a>\s*</title>", "<title>$1</title>");

            // Gérer les balises CDATA si malformées
            xmlContent = Regex.Replace(xmlContent, @"<!\[CDATA\[(.*?)\]\]>", m =>
            {
                // Every CDATA section becomes entity-escaped text, and the match is lazy so it
                // stops at the first "]]>". Escaping "&" first keeps the later "&lt;" and "&gt;"
                // from being escaped again. For example, "<b>A & B</b>" becomes "&lt;b&gt;A &amp;
                // B&lt;/b&gt;", which the parser reads back as the original text.
                var content = m.Groups[1].Value;
                // S'assurer que les & dans CDATA sont bien traités
                content = content.Replace("&", "&amp;")
                                .Replace("<", "&lt;")
                                .Replace(">", "&gt;");
                return content;
            }, RegexOptions.Singleline);

            // Corriger l'attribut ref="self" mal orthographié en rel="self"
            xmlContent = Regex.Replace(xmlContent, @"<atom:link([^>]*)\sref=""self""", @"<atom:link$1 rel=""self""");

            // S'assurer que la déclaration XML est correcte
            if (xmlContent.StartsWith("?xml version="))
            {
                // Restores a missing "<" only when the text begins exactly with "?xml version=";
                // leading whitespace or a byte-order mark stops the match.
                xmlContent = "<" + xmlContent;
            }

            return xmlContent;
        }

        /// <summary>
        /// Looks only for an unnamespaced child with exactly this name; a namespaced element of the
        /// same local name is not found.
        /// </summary>
        private static string GetElementValue(XElement? parent, string elementName)
        {
            try
            {
                var element = parent?.Element(elementName);
                return GetElementValue(element);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de la récupération de l'élément " + elementName);
                return "";
            }
        }

        /// <summary>
        /// Returns "" both when the element is missing and when it is empty, so callers cannot tell
        /// the two cases apart.
        /// </summary>
        private static string GetElementValueNs(XElement? parent, XNamespace ns, string elementName)
        {
            try
            {
                var element = parent?.Element(ns + elementName);
                return GetElementValue(element);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"Erreur lors de la récupération de l'élément {{{ns}}}{elementName}");
                return "";
            }
        }

        /// <summary>
        /// First tries an exact unnamespaced child, then the first child in document order whose
        /// local name matches ignoring case. For example, "link" can match an atom:link that has no
        /// text and return "" from it.
        /// </summary>
        private static string GetElementValueAnyNs(XElement? parent, string elementName)
        {
            try
            {
                // Chercher d'abord sans namespace
                var element = parent?.Element(elementName);
                if (element != null)
                    return GetElementValue(element);

                // Chercher ensuite dans tous les éléments enfants par nom local
                element = parent?.Elements()
                    .FirstOrDefault(e => e.Name.LocalName.Equals(elementName, StringComparison.OrdinalIgnoreCase));

                if (element != null)
                    return GetElementValue(element);

                return "";
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de la récupération de l'élément " + elementName + " (any namespace)");
                return "";
            }
        }

        /// <summary>
        /// Value joins the text of all descendants. The result is trimmed, anything shaped like a
        /// tag is removed, then entities are decoded; because decoding comes last, an encoded
        /// "&amp;lt;b&amp;gt;" ends up as a literal "&lt;b&gt;".
        /// </summary>
        private static string GetElementValue(XElement? element)
        {
            if (element == null) return "";

            try
            {
                var value = element.Value?.Trim() ?? "";
                // Nettoyer les balises HTML résiduelles si nécessaire
                value = Regex.Replace(value, @"<[^>]+>", "");
                // Décoder les caractères HTML
                value = System.Net.WebUtility.HtmlDecode(value);
                return value;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de l'extraction de la valeur de l'élément");
                return "";
            }
        }

        private static string FirstNonEmpty(string? first, string? second)
        {
            // Returns the first argument unless it is null or empty, then the second, and never
            // returns null: ("", null) gives "".
            return string.IsNullOrEmpty(first) ? second ?? "" : first;
        }

        /// <summary>
        /// Returns null for a null or empty string. Otherwise it tries each exact format in order,
        /// then a general invariant-culture parse, and logs a warning and returns null if all fail.
        /// </summary>
        private static DateTime? ParseDate(string? dateStr)
        {
            if (string.IsNullOrEmpty(dateStr))
                return null;

            var formats = new[]
            {
                "ddd, dd MMM yyyy HH:mm:ss zzz",  // RFC 2822 standard
                "ddd, dd MMM yyyy HH:mm:ss GMT",
                "ddd, dd MMM yyyy HH:mm:ss",
                "dd MMM yyyy HH:mm:ss zzz",
                "dd MMM yyyy HH:mm:ss",
                "yyyy-MM-dd'T'HH:mm:sszzz",        // ISO 8601
                "yyyy-MM-dd'T'HH:mm:ss",
                "yyyy-MM-dd HH:mm:ss",
                "yyyy-MM-dd",
                "dd/MM/yyyy HH:mm:ss",
                "dd/MM/yyyy"
            };

            dateStr = dateStr.Trim();

            foreach (var format in formats)
            {
                // Invariant culture keeps English day and month names working whatever the
                // server's culture; AdjustToUniversal shifts values that carry an offset to UTC.
                if (DateTime.TryParseExact(dateStr, format, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal, out var date))
                {
                    return date;
                }
            }

            // Essai de parsing générique
            if (DateTime.TryParse(dateStr, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal, out var genericDate))
            {
                return genericDate;
            }

            _logger.LogWarning("Impossible de parser la date : " + dateStr);
            return null;
        }
    }
}
