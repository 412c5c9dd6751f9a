/*
 * Finds image URLs for feed items by trying several places in a fixed order: enclosure links,
 * Media RSS content and thumbnail extensions, Atom-style metadata, and finally img tags in the
 * item's HTML summary. ExtractImageUrl(SyndicationItem) returns the first hit as a single string,
 * while ExtractAllImageUrls gathers every candidate as ImageInfo records tagged with where each
 * came from. The XElement overloads work on raw XML with small path strings such as
 * element/@attribute. Failures are logged and turned into an empty string or a partial list, so
 * callers get no exceptions from parsing.
 */
using Microsoft.Extensions.Logging;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    public class RssImageExtractor : IRssImageExtractor
    {
        private readonly ILogger<RssImageExtractor> _logger;
        /// <summary>
        /// Exact namespace URIs treated as Media RSS; IsMediaNamespace also accepts any namespace
        /// containing "media" or "mrss", and the prefixed-path lookup in ExtractImageUrl(XElement,
        /// string) uses this list as a fallback.
        /// </summary>
        private readonly string[] _mediaNamespaces = new[]
        {
            "http://search.yahoo.com/mrss/",
            "http://www.rssboard.org/media-rss"
        };

        public RssImageExtractor(ILogger<RssImageExtractor> logger)
        {
            // A null logger fails here at construction, so later code can log without null checks.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Extrait l'image depuis un flux Atom (utilisé par HBR)
        /// </summary>
        private string ExtractAtomImage(SyndicationItem item)
        {
            // Atom fallback used by ExtractImageUrl only after the enclosure, media:content and
            // media:thumbnail checks found nothing; it returns the first hit from three sources in
            // order, or "" if none match.
            if (item == null || item.ElementExtensions == null)
                return "";

            try
            {
                // 1. Essayer d'abord l'élément feature-image-title (HBR)
                foreach (var ext in item.ElementExtensions)
                {
                    // Matched by local name only, so an extension with this name in any namespace
                    // is used.
                    if (ext.OuterName == "feature-image-title")
                    {
                        using (var reader = ext.GetReader())
                        {
                            // Reads the element's text; if the element holds child elements the
                            // reader throws, and the catch below turns that into "".
                            var imageTitle = reader.ReadElementContentAsString();
                            if (!string.IsNullOrEmpty(imageTitle))
                            {
                                // Pour HBR, construire l'URL de l'image à partir du titre
                                var imageUrl = $"https://hbr.org/resources/images/article_assets/{imageTitle}-383x215.jpg";
                                _logger.LogDebug($"Image HBR construite depuis feature-image-title: {imageUrl}");
                                return imageUrl;
                            }
                        }
                    }
                }

                // 2. Vérifier les author URIs (certains feeds mettent les images ici)
                foreach (var author in item.Authors ?? Enumerable.Empty<SyndicationPerson>())
                {
                    // IsImageUrl only checks for a known extension in the text, so an author URI
                    // like a profile page without one is skipped.
                    if (!string.IsNullOrEmpty(author.Uri) &&
                        IsImageUrl(author.Uri))
                    {
                        _logger.LogDebug($"Image trouvée dans author/uri: {author.Uri}");
                        return author.Uri;
                    }
                }

                // 3. Chercher dans les links pour des images
                var imageLink = item.Links?.FirstOrDefault(l =>
                    l.RelationshipType == "image" ||
                    l.RelationshipType == "thumbnail" ||
                    (l.MediaType != null && l.MediaType.StartsWith("image/")));

                // Only the first link matching any of the three tests is used, in the order the
                // item lists its links.
                if (imageLink != null)
                {
                    _logger.LogDebug($"Image trouvée dans link rel='{imageLink.RelationshipType}': {imageLink.Uri}");
                    return imageLink.Uri?.ToString() ?? "";
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de l'extraction d'image Atom");
            }

            return "";
        }

        /// <summary>
        /// Collects image entries from Media RSS extensions, first from media:group children and
        /// then, only if the groups yielded nothing, from top-level media:content; direct
        /// media:content is ignored whenever any group supplied an image.
        /// </summary>
        private List<ImageInfo> ExtractAllMediaContents(SyndicationElementExtensionCollection extensions)
        {
            var mediaContents = new List<ImageInfo>();
            if (extensions == null)
                return mediaContents;

            _logger.LogDebug($"ExtractAllMediaContents - Nombre d'extensions: {extensions.Count}");

            foreach (var ext in extensions)
            {
                _logger.LogDebug($"Extension: {ext.OuterName}, Namespace: {ext.OuterNamespace}");

                // A media:group is read as raw XML and parsed with LINQ to XML because its
                // media:content children are not separate extensions on the item.
                if (ext.OuterName == "group" && IsMediaNamespace(ext.OuterNamespace))
                {
                    _logger.LogDebug("media:group trouvé!");
                    // Traiter media:group
                    try
                    {
                        using (var reader = ext.GetReader())
                        {
                            var outerXml = reader.ReadOuterXml();
                            var groupElement = XElement.Parse(outerXml);

                            // Only the first 200 characters go into the debug log; Math.Min keeps
                            // Substring in range for shorter groups.
                            _logger.LogDebug($"Contenu media:group: {outerXml.Substring(0, Math.Min(200, outerXml.Length))}...");

                            // Chercher tous les media:content dans le group
                            foreach (var content in groupElement.Elements())
                            {
                                // Children are matched by local name alone, so a "content" element
                                // in any namespace inside the group is accepted.
                                if (content.Name.LocalName == "content")
                                {
                                    var mediaInfo = ExtractMediaInfoFromXElement(content, "media:content");
                                    if (mediaInfo != null && IsImageUrl(mediaInfo.Url))
                                    {
                                        mediaContents.Add(mediaInfo);
                                        _logger.LogDebug($"media:content ajouté: {mediaInfo.Url} ({mediaInfo.Width}x{mediaInfo.Height})");
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A malformed group is logged and skipped; the loop then goes on to the
                        // next extension.
                        _logger.LogError(ex, "Erreur lors de la lecture de media:group");
                    }
                }
            }

            // Si aucune image dans un group, chercher media:content directement
            if (!mediaContents.Any())
            {
                foreach (var ext in extensions)
                {
                    if (ext.OuterName == "content" && IsMediaNamespace(ext.OuterNamespace))
                    {
                        var mediaInfo = ExtractMediaInfo(ext, "media:content");
                        if (mediaInfo != null && IsImageUrl(mediaInfo.Url))
                        {
                            mediaContents.Add(mediaInfo);

                        }
                    }
                }
            }

            return mediaContents;
        }

        /// <summary>
        /// Builds an ImageInfo from a parsed element's attributes; the url attribute is required,
        /// and width or height that is missing or not an integer (for example "100px") becomes
        /// null.
        /// </summary>
        private ImageInfo ExtractMediaInfoFromXElement(XElement element, string source)
        {
            if (element == null)
                return null;

            var url = element.Attribute("url")?.Value;
            if (string.IsNullOrEmpty(url))
                return null;

            return new ImageInfo
            {
                Url = url,
                Type = element.Attribute("type")?.Value,
                Width = int.TryParse(element.Attribute("width")?.Value, out var w) ? w : null,
                Height = int.TryParse(element.Attribute("height")?.Value, out var h) ? h : null,
                Source = source
            };
        }

        /// <summary>
        /// Main single-image lookup: enclosure, then largest media:content, then largest
        /// media:thumbnail, then the Atom checks, then the first img in the summary HTML. Each step
        /// runs only if the previous ones found nothing.
        /// </summary>
        public string ExtractImageUrl(SyndicationItem item)
        {
            if (item == null)
                return "";

            try
            {
                // Logger tous les media du flux pour debug
                _logger.LogDebug($"Début extraction image pour item: {item.Title?.Text}");

                // Essayer d'abord la méthode existante
                var enclosureLink = item.Links?.FirstOrDefault(l => l.RelationshipType == "enclosure");
                // Only the first enclosure link is tried; if its URL has no image extension the
                // search moves on to media extensions.
                if (enclosureLink != null)
                {
                    if (IsImageUrl(enclosureLink.Uri?.ToString()))
                    {
                        _logger.LogInformation($"Image trouvée dans enclosure: {enclosureLink.Uri}");
                        return enclosureLink.Uri?.ToString() ?? "";
                    }
                }

                // Chercher dans toutes les media:content (et media:group)
                _logger.LogDebug($"Recherche dans media:content/media:group pour {item.Title?.Text}");

                // D'abord, extraire toutes les media:content disponibles
                var mediaContents = ExtractAllMediaContents(item.ElementExtensions);

                _logger.LogDebug($"Nombre de media:content trouvés: {mediaContents.Count}");

                // Width decides the pick and a missing width counts as 0. For widths 300, none and
                // 1200 the 1200 entry wins; if all widths are missing, the earliest entry in the
                // list is chosen.
                if (mediaContents.Any())
                {
                    // Choisir la meilleure image (priorité à la plus grande)
                    var bestImage = mediaContents
                        .Where(m => IsImageUrl(m.Url))
                        .OrderByDescending(m => m.Width ?? 0)
                        .ThenBy(m => mediaContents.IndexOf(m))
                        .FirstOrDefault();

                    if (bestImage != null)
                    {
                        _logger.LogInformation($"Image trouvée dans media:content: {bestImage.Url} (largeur: {bestImage.Width ?? 0}px)");
                        return bestImage.Url;
                    }
                }

                // Thumbnails are ranked like media:content but are accepted without the
                // image-extension check.
                var thumbnails = ExtractAllThumbnails(item.ElementExtensions);
                if (thumbnails.Any())
                {
                    var bestThumbnail = thumbnails
                        .OrderByDescending(t => t.Width ?? 0)
                        .ThenBy(t => thumbnails.IndexOf(t))
                        .First();

                    _logger.LogInformation($"Image trouvée dans media:thumbnail: {bestThumbnail.Url} (largeur: {bestThumbnail.Width ?? 0}px)");
                    return bestThumbnail.Url;
                }


                // Essayer d'extraire l'image depuis le flux Atom (HBR utilise le format Atom)
                var atomImage = ExtractAtomImage(item);
                if (!string.IsNullOrEmpty(atomImage))
                {
                    _logger.LogInformation($"Image trouvée dans flux Atom: {atomImage}");
                    return atomImage;
                }
                // Only Summary is searched; an item whose markup lives elsewhere yields "" here.
                var htmlImage = ExtractImageFromHtml(item.Summary?.Text);
                if (!string.IsNullOrEmpty(htmlImage))
                {
                    _logger.LogDebug($"Image trouvée dans la description HTML: {htmlImage}");
                    return htmlImage;
                }

                return "";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de l'extraction d'image depuis SyndicationItem");
                return "";
            }
        }

        public string ExtractImageUrl(XElement element, string imagePath)
        {
            if (element == null || string.IsNullOrEmpty(imagePath))
                return "";

            try
            {
                var paths = imagePath.Split('/');

                // Attribute form needs exactly two segments with the second starting with '@';
                // "media:content/@url" gives element "media:content" and attribute "url".
                if (paths.Length == 2 && paths[1].StartsWith("@"))
                {
                    // Attribut (media:content/@url, image/@href)
                    var elementName = paths[0];
                    var attributeName = paths[1].Substring(1);

                    XElement targetElement = null;

                    // For a prefixed name the prefix is matched as a substring of the namespace
                    // URI, or the namespace must be one of the known media URIs. For
                    // "media:content" any child named content whose namespace contains "media"
                    // qualifies, and the first one in document order wins.
                    if (elementName.Contains(":"))
                    {
                        var prefix = elementName.Split(':')[0];
                        var localName = elementName.Split(':')[1];
                        targetElement = element.Elements()
                            .FirstOrDefault(e =>
                                e.Name.LocalName == localName &&
                                (e.Name.NamespaceName.Contains(prefix) ||
                                 _mediaNamespaces.Any(ns => e.Name.NamespaceName == ns)));
                    }
                    else
                    {
                        // An unprefixed name is looked up in no namespace, so a child in a default
                        // namespace is not found this way.
                        targetElement = element.Element(elementName);
                    }

                    if (targetElement != null)
                    {
                        var imageUrl = targetElement.Attribute(attributeName)?.Value;
                        if (!string.IsNullOrEmpty(imageUrl))
                        {
                            _logger.LogDebug($"Image trouvée via chemin {imagePath}: {imageUrl}");
                            return imageUrl;
                        }
                    }
                }
                else if (!paths[0].Contains("/"))
                {
                    // Élément direct (coverImage, pageImage)
                    var imageElement = element.Element(paths[0]);
                    if (imageElement != null)
                    {
                        // Text content is trimmed so surrounding whitespace or line breaks in the
                        // element do not end up in the URL.
                        var imageUrl = imageElement.Value?.Trim();
                        if (!string.IsNullOrEmpty(imageUrl))
                        {
                            _logger.LogDebug($"Image trouvée dans l'élément {paths[0]}: {imageUrl}");
                            return imageUrl;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Erreur lors de l'extraction d'image avec le chemin: {imagePath}");
            }

            return "";
        }

        /// <summary>
        /// Gathers every candidate image in source order: enclosures, top-level media:content,
        /// media:thumbnail, then img tags in the summary. Media:group contents are not included,
        /// and repeated URLs are not merged.
        /// </summary>
        public List<ImageInfo> ExtractAllImageUrls(SyndicationItem item)
        {
            var images = new List<ImageInfo>();
            if (item == null)
                return images;

            try
            {
                // 1. Enclosure
                foreach (var link in item.Links ?? Enumerable.Empty<SyndicationLink>())
                {
                    if (link.RelationshipType == "enclosure")
                    {
                        if (IsImageUrl(link.Uri?.ToString()))
                        {
                            images.Add(new ImageInfo
                            {
                                Url = link.Uri?.ToString() ?? "",
                                Type = link.MediaType,
                                Size = link.Length > 0 ? link.Length : null,
                                Source = "enclosure"
                            });
                        }
                    }
                }

                // 2. Media content
                foreach (var ext in item.ElementExtensions ?? Enumerable.Empty<SyndicationElementExtension>())
                {
                    if (ext.OuterName == "content" && IsMediaNamespace(ext.OuterNamespace))
                    {
                        var imageInfo = ExtractMediaInfo(ext, "media:content");
                        if (imageInfo != null && IsImageUrl(imageInfo.Url))
                        {
                            images.Add(imageInfo);
                        }
                    }
                }

                // 3. Media thumbnail
                images.AddRange(ExtractAllThumbnails(item.ElementExtensions));

                // 4. Description/Content
                var descriptionImages = ExtractAllImagesFromHtml(item.Summary?.Text);
                foreach (var url in descriptionImages)
                {
                    images.Add(new ImageInfo
                    {
                        Url = url,
                        Source = "description"
                    });
                }

                return images;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de l'extraction de toutes les images");
                // On an error the images found before the failure are still returned.
                return images;
            }
        }

        /// <summary>
        /// Runs ExtractImageUrl once per pattern and records each hit with the pattern itself as
        /// Source, so the result has at most one entry per pattern; null or empty patterns yield
        /// nothing.
        /// </summary>
        public List<ImageInfo> ExtractAllImageUrls(XElement element, string[] searchPatterns)
        {
            var images = new List<ImageInfo>();

            if (element == null || searchPatterns == null)
                return images;

            foreach (var pattern in searchPatterns)
            {
                var url = ExtractImageUrl(element, pattern);
                if (!string.IsNullOrEmpty(url))
                {
                    images.Add(new ImageInfo
                    {
                        Url = url,
                        Source = pattern
                    });
                }
            }

            return images;
        }

        /// <summary>
        /// Returns the url attribute of the first extension with the given name, checking the media
        /// namespace only when checkNamespace is true; an extension that fails to read is logged
        /// and the search continues.
        /// </summary>
        private string ExtractFromElementExtensions(SyndicationElementExtensionCollection extensions,
            string elementName, bool checkNamespace)
        {
            if (extensions == null)
                return "";

            foreach (var ext in extensions)
            {
                if (ext.OuterName == elementName)
                {
                    if (!checkNamespace || IsMediaNamespace(ext.OuterNamespace))
                    {
                        try
                        {
                            using (var reader = ext.GetReader())
                            {
                                // MoveToAttribute works because GetReader leaves the reader on the
                                // extension's root element.
                                if (reader.MoveToAttribute("url"))
                                {
                                    return reader.Value;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning(ex, $"Erreur lors de la lecture de {elementName}");
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns every media:thumbnail extension that has a url, in feed order and without the
        /// image-extension check.
        /// </summary>
        private List<ImageInfo> ExtractAllThumbnails(SyndicationElementExtensionCollection extensions)
        {
            var thumbnails = new List<ImageInfo>();

            if (extensions == null)
                return thumbnails;

            foreach (var ext in extensions)
            {
                if (ext.OuterName == "thumbnail" && IsMediaNamespace(ext.OuterNamespace))
                {
                    var info = ExtractMediaInfo(ext, "media:thumbnail");
                    if (info != null)
                    {
                        thumbnails.Add(info);
                    }
                }
            }

            return thumbnails;
        }

        /// <summary>
        /// Reads url, type, width and height from the extension's root attributes; it returns null
        /// when there is no url or the read fails, and callers rely on that null to skip the entry.
        /// </summary>
        private ImageInfo ExtractMediaInfo(SyndicationElementExtension ext, string source)
        {
            try
            {
                using var reader = ext.GetReader();

                // Chercher l'URL dans les attributs
                string url = null;
                string type = null;
                int? width = null;
                int? height = null;

                while (reader.MoveToNextAttribute())
                {
                    // Names are lowercased, so "URL" or "Width" match too; a width that is not a
                    // whole number leaves the value null.
                    switch (reader.Name.ToLower())
                    {
                        case "url":
                            url = reader.Value;
                            break;
                        case "type":
                            type = reader.Value;
                            break;
                        case "width":
                            if (int.TryParse(reader.Value, out int w)) width = w;
                            break;
                        case "height":
                            if (int.TryParse(reader.Value, out int h)) height = h;
                            break;
                    }
                }

                if (!string.IsNullOrEmpty(url))
                {
                    return new ImageInfo
                    {
                        Url = url,
                        Type = type,
                        Width = width,
                        Height = height,
                        Source = source
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"Erreur lors de l'extraction des infos de {source}");
            }

            return null;
        }

        /// <summary>
        /// Namespace test by substring: any URI containing "media" or "mrss" passes, so related
        /// namespaces beyond the two listed are also accepted.
        /// </summary>
        private bool IsMediaNamespace(string nameSpace)
        {
            if (string.IsNullOrEmpty(nameSpace))
                return false;

            return nameSpace.Contains("media") ||
                   nameSpace.Contains("mrss") ||
                   _mediaNamespaces.Contains(nameSpace);
        }

        /// <summary>
        /// Case-insensitive substring test for common image extensions anywhere in the URL, so
        /// "a/photo.PNG?w=300" passes even with a query string, while a URL with no extension
        /// fails.
        /// </summary>
        private bool IsImageUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp", ".svg" };
            var lowerUrl = url.ToLower();

            return imageExtensions.Any(ext => lowerUrl.Contains(ext));
        }

        private string ExtractImageFromHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";

            try
            {
                // Captures the src value of an img tag quoted with either ' or "; for <img
                // class="x" src='p.png'> the captured group is p.png. Only the first match is
                // returned.
                var imgPattern = @"<img[^>]+src=[""']([^""']+)[""']";
                var match = Regex.Match(html, imgPattern, RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de l'extraction d'image depuis HTML");
            }

            return "";
        }

        /// <summary>
        /// Same pattern as ExtractImageFromHtml, but every match is collected in document order; on
        /// an error the matches added so far are returned.
        /// </summary>
        private List<string> ExtractAllImagesFromHtml(string html)
        {
            var images = new List<string>();

            if (string.IsNullOrEmpty(html))
                return images;

            try
            {
                var imgPattern = @"<img[^>]+src=[""']([^""']+)[""']";
                var matches = Regex.Matches(html, imgPattern, RegexOptions.IgnoreCase);

                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        images.Add(match.Groups[1].Value);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Erreur lors de l'extraction des images depuis HTML");
            }

            return images;
        }
    }
}
