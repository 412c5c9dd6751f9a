using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.RSS;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Service de transformation RSS/Atom → TVToolsDatas
    /// </summary>
    public class RssTransformService : IRssTransformService
    {
        private readonly ILogger<RssTransformService> _logger;
        
        // Namespaces XML communs (TOUJOURS qualifier au site d'usage)
        private static readonly XNamespace DublinCore = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace MediaRss = "http://search.yahoo.com/mrss/";
        private static readonly XNamespace Content = "http://purl.org/rss/1.0/modules/content/";
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private static readonly XNamespace Rss10 = "http://purl.org/rss/1.0/";
        
        public RssTransformService(
            ILogger<RssTransformService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Transforme un flux RSS/Atom en format TVToolsDatas
        /// </summary>
        public async Task<TransformResult> TransformAsync(TransformRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.SourceXml))
            {
                return new TransformResult 
                { 
                    Success = false, 
                    Errors = new List<string> { "Requête invalide ou XML source vide" }
                };
            }

            var result = new TransformResult
            {
                Metadata = new TransformMetadata
                {
                    SourceFormat = request.SourceType ?? await DetectFeedTypeAsync(request.SourceXml),
                    SourceEncoding = DetectEncoding(request.SourceXml)
                }
            };

            try
            {
                // Log du mapping utilisé pour debug
                _logger.LogInformation($"[RSS_TRANSFORM] Début transformation - Type: {result.Metadata.SourceFormat}, " +
                    $"Mapping: {(request.Mapping?.IsValid == true ? "Personnalisé" : "Par défaut")}");
                    
                if (request.Mapping?.IsValid == true)
                {
                    _logger.LogInformation($"[RSS_TRANSFORM] Détails du mapping - Description: '{request.Mapping.Description}', " +
                        $"PubDate: '{request.Mapping.PubDate}', Category: '{request.Mapping.Category}'");
                }
                
                // Nettoyer et parser le XML
                var cleanedXml = CleanXmlContent(request.SourceXml);
                // A parse failure here is caught below and reported as Success false, with the
                // exception message added to Errors.
                var doc = XDocument.Parse(cleanedXml);
                
                // Extraire les items selon le format
                // Edge case: Limite par défaut de 10 items si non spécifiée
                int maxItems = request.Options?.MaxItems ?? 10;
                var items = await ExtractItemsAsync(doc, result.Metadata.SourceFormat, request.Mapping, maxItems);
                result.Items = items;
                result.Metadata.ItemCount = items.Count;
                
                // Générer le XML TVToolsDatas
                result.TransformedXml = await GenerateTVToolsXmlAsync(items, request.Options);
                
                // Générer aussi le JSON si demandé
                if (request.Options?.IncludeJson ?? true)
                {
                    result.TransformedJson = await GenerateJsonAsync(items);
                }
                
                // Extraire les médias
                result.MediaItems = ExtractMediaItems(items);
                result.Metadata.MediaCount = result.MediaItems.Count;
                
                // Valider la sortie
                if (request.Options?.ValidateOutput ?? true)
                {
                    // Validation assouplie : vérifier la structure XML globale
                    result.Success = await ValidateTransformedXmlAsync(result.TransformedXml);
                }
                else
                {
                    result.Success = true;
                }

                _logger.LogInformation($"[RSS_TRANSFORM] Transformation terminée - {result.Metadata.ItemCount} items, {result.Metadata.MediaCount} médias");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[RSS_TRANSFORM] Erreur lors de la transformation");
                result.Success = false;
                result.Errors.Add($"Erreur de transformation: {ex.Message}");
            }

            return result;
        }

        /// <summary>
        /// Détecte le type de flux
        /// </summary>
        public async Task<string> DetectFeedTypeAsync(string sourceXml)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var cleanedXml = CleanXmlContent(sourceXml);
                    var doc = XDocument.Parse(cleanedXml);
                    var root = doc.Root;
                    
                    var rootName = root.Name.LocalName.ToLower();
                    
                    // Atom requires both the local name "feed" and the Atom namespace. A feed
                    // without the namespace falls through to the RSS default.
                    if (rootName == "feed" && root.Name.Namespace == Atom)
                    {
                        _logger.LogDebug("[RSS_TRANSFORM] Type détecté: Atom");
                        return "atom";
                    }
                    else if (rootName == "rdf" || root.Name.NamespaceName.Contains("rdf"))
                    {
                        _logger.LogDebug("[RSS_TRANSFORM] Type détecté: RDF/RSS 1.0");
                        return "rdf";
                    }
                    else if (rootName == "rss")
                    {
                        var version = root.Attribute("version")?.Value;
                        // An "rss" root with version "1.0" is treated as RDF, so items are
                        // extracted with RSS 1.0 rules.
                        var type = version == "1.0" ? "rdf" : "rss";
                        _logger.LogDebug($"[RSS_TRANSFORM] Type détecté: RSS {version}");
                        return type;
                    }
                    
                    // Par défaut, considérer comme RSS 2.0
                    _logger.LogDebug("[RSS_TRANSFORM] Type par défaut: RSS 2.0");
                    return "rss";
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur détection du type de flux");
                    // A source that cannot be parsed is still reported as "rss". TransformAsync
                    // then fails on its own parse step.
                    return "rss"; // Default fallback
                }
            });
        }

        /// <summary>
        /// Valide le XML transformé
        /// </summary>
        public async Task<bool> ValidateTransformedXmlAsync(string transformedXml)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var doc = XDocument.Parse(transformedXml);
                    
                    // Vérifier la racine
                    if (doc.Root?.Name.LocalName != "TVToolsDatas")
                    {
                        _logger.LogWarning("[RSS_TRANSFORM] XML transformé n'a pas la racine TVToolsDatas");
                        return false;
                    }
                    
                    // Vérifier la présence d'items
                    var items = doc.Root.Descendants("Item").ToList();
                    if (!items.Any())
                    {
                        // Un flux vide est valide (edge case: toutes les dates filtrées, etc.)
                        _logger.LogWarning("[RSS_TRANSFORM] Aucun item valide trouvé (flux vide ou items filtrés)");
                        // No items is a pass, so an empty feed, or one where every item was
                        // filtered out, still succeeds.
                        return true; // Passer en accepte la validation
                    }
                    
                    // Compter les items sans titre
                    // (tolérance pour les problèmes de mapping ou flux partiellement mal formés)
                    int itemsWithoutTitle = 0;
                    foreach (var item in items)
                    {
                        var title = item.Element("Title")?.Value;
                        if (string.IsNullOrWhiteSpace(title))
                        {
                            itemsWithoutTitle++;
                            _logger.LogWarning("[RSS_TRANSFORM] Item sans titre trouvé - toléré");
                        }
                    }
                    
                    // Si TOUS les items sont sans titre, rejeter (probablement un mauvais mapping)
                    if (itemsWithoutTitle == items.Count)
                    {
                        _logger.LogError("[RSS_TRANSFORM] Aucun item n'a de titre - flux rejeté");
                        return false;
                    }
                    
                    if (itemsWithoutTitle > 0)
                    {
                        _logger.LogWarning($"[RSS_TRANSFORM] {itemsWithoutTitle}/{items.Count} items sans titre - accepté");
                    }
                    
                    _logger.LogDebug($"[RSS_TRANSFORM] Validation réussie - {items.Count} items");
                    return true;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur validation XML transformé");
                    return false;
                }
            });
        }

        /// <summary>
        /// Extrait les URLs de médias
        /// </summary>
        public async Task<string[]> ExtractMediaUrlsAsync(string transformedXml)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var doc = XDocument.Parse(transformedXml);
                    var urls = new List<string>();
                    
                    // Extraire de la balise Media principale
                    var mediaElements = doc.Descendants("Media");
                    foreach (var mediaElement in mediaElements)
                    {
                        var url = mediaElement.Value?.Trim();
                        if (!string.IsNullOrWhiteSpace(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute))
                        {
                            urls.Add(url);
                        }
                    }
                    
                    // Extraire des balises Media*
                    var extraMediaUrls = doc.Descendants()
                        .Where(e => e.Name.LocalName.StartsWith("Media") && !string.IsNullOrWhiteSpace(e.Value))
                        .Select(e => e.Value.Trim())
                        .Where(url => Uri.IsWellFormedUriString(url, UriKind.Absolute));
                    
                    urls.AddRange(extraMediaUrls);
                    
                    return urls.Distinct().ToArray();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur extraction URLs médias");
                    return Array.Empty<string>();
                }
            });
        }

        #region Private Methods

        /// <summary>
        /// Extrait les items du flux
        /// </summary>
        private async Task<List<RssItem>> ExtractItemsAsync(XDocument doc, string feedType, 
            NorraRia.Models.Container.RssMappingModel mapping, int? maxItems = null)
        {
            return await Task.Run(() =>
            {
                var items = new List<RssItem>();
                
                try
                {
                    // Extraire l'image du channel pour les items sans image (1 fois seulement)
                    string? channelImageUrl = null;
                    var channelElement = doc.Descendants("channel").FirstOrDefault();
                    if (channelElement != null)
                    {
                        // Chercher media:thumbnail au niveau channel
                        var channelThumbnail = channelElement.Element(MediaRss + "thumbnail");
                        if (channelThumbnail != null)
                        {
                            channelImageUrl = channelThumbnail.Attribute("url")?.Value;
                            // The channel image is found only among RSS "channel" descendants, and
                            // only the first channel is used. Atom feeds therefore never get a
                            // fallback image.
                            _logger.LogDebug($"[RSS_TRANSFORM] Image du channel trouvée (media:thumbnail): {channelImageUrl}");
                        }
                        
                        // Chercher itunes:image au niveau channel
                        if (string.IsNullOrEmpty(channelImageUrl))
                        {
                            var itunesNamespace = XNamespace.Get("http://www.itunes.com/dtds/podcast-1.0.dtd");
                            var itunesImage = channelElement.Element(itunesNamespace + "image");
                            if (itunesImage != null)
                            {
                                channelImageUrl = itunesImage.Attribute("href")?.Value;
                                _logger.LogDebug($"[RSS_TRANSFORM] Image du channel trouvée (itunes:image): {channelImageUrl}");
                            }
                        }
                        
                        // Chercher image/url au niveau channel (RSS 2.0)
                        if (string.IsNullOrEmpty(channelImageUrl))
                        {
                            var imageElement = channelElement.Element("image")?.Element("url");
                            if (imageElement != null)
                            {
                                channelImageUrl = imageElement.Value;
                                _logger.LogDebug($"[RSS_TRANSFORM] Image du channel trouvée (image/url): {channelImageUrl}");
                            }
                        }
                    }
                    
                    // Déterminer l'élément d'item (en minuscules pour comparaison insensible à la casse)
                    string itemElementName = feedType == "atom" ? "entry" : "item";
                    
                    // Chercher les items indépendamment des namespaces, en comparant seulement le nom local
                    var itemElements = doc.Descendants()
                        .Where(e => e.Name.LocalName.ToLower() == itemElementName)
                        .ToList();
                    
                    _logger.LogDebug($"[RSS_TRANSFORM] {itemElements.Count} items trouvés");
                    
                    // Extraire chaque item
                    var filteredCount = 0;
                    foreach (var itemElement in itemElements)
                    {
                        var rssItem = ExtractItem(itemElement, feedType, mapping);
                        if (rssItem != null)
                        {
                            // Si aucun média trouvé dans l'item, utiliser l'image du channel comme fallback
                            if (!rssItem.Media.Any() && !string.IsNullOrEmpty(channelImageUrl))
                            {
                                _logger.LogDebug($"[RSS_TRANSFORM] Item sans média - utilisation de l'image du channel comme fallback");
                                rssItem.Media.Add(new MediaItem 
                                { 
                                    Url = channelImageUrl, 
                                    Type = "image/jpeg",
                                    IsChannelImage = true 
                                });
                            }
                            
                            items.Add(rssItem);
                        }
                        else
                        {
                            filteredCount++;
                        }
                    }
                    
                    if (filteredCount > 0)
                    {
                        _logger.LogInformation($"[RSS_TRANSFORM VERSION 1.0.7] {filteredCount} items vides filtrés sur {itemElements.Count} - {items.Count} items valides conservés");
                    }

                    // Edge case: Limitation du nombre d'items si spécifiée
                    // Policy:
                    // - Par défaut (non spécifié): Limite à 10 items
                    // - Si spécifié: Respecter la valeur demandée
                    // - Permet de contrôler la taille de la réponse et améliorer les performances
                    if (maxItems.HasValue && maxItems.Value > 0)
                    {
                        if (items.Count > maxItems.Value)
                        {
                            // Garder les N items les plus récents
                            items = items
                                .OrderByDescending(item => item.PublishDate ?? DateTime.MinValue) // Les plus récents en premier
                                .Take(maxItems.Value)
                                .ToList();

                            _logger.LogInformation($"[RSS_TRANSFORM] Limitation appliquée - {maxItems.Value} items gardés sur {itemElements.Count} trouvés");
                        }
                    }
                    
                    // Log final : afficher un échantillon du premier item valide
                    if (items.Any())
                    {
                        var sample = items.First();
                        _logger.LogDebug($"[RSS_TRANSFORM] Échantillon transformé - " +
                            $"Title: {sample.Title?.Substring(0, Math.Min(50, sample.Title.Length))}..., " +
                            $"Description: {(string.IsNullOrEmpty(sample.Description) ? "VIDE" : "OK")}");
                    }
                }
                catch (Exception ex)
                {
                    // If an error occurs part way, the items gathered so far are still returned,
                    // not an empty list.
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur extraction des items");
                }

                return items;
            });
        }

        /// <summary>
        /// Extrait un item individuel
        /// </summary>
        private RssItem? ExtractItem(XElement itemElement, string feedType, 
            NorraRia.Models.Container.RssMappingModel? mapping)
        {
            try
            {
                var rssItem = new RssItem();

                // Si mapping personnalisé fourni, l'utiliser
                if (mapping?.IsValid == true)
                {
                    _logger.LogDebug($"[RSS_TRANSFORM] Extraction avec mapping - Element: {itemElement.Name}, Title mapping: {mapping.Title}");
                    _logger.LogDebug($"[RSS_TRANSFORM] Mapping complet - Title: '{mapping.Title}', Description: '{mapping.Description}', " +
                        $"Link: '{mapping.Link}', Category: '{mapping.Category}', PubDate: '{mapping.PubDate}', Rights: '{mapping.Rights}'");
                    
                    // Extraction avec mapping personnalisé
                    rssItem.Title = ExtractFieldWithMapping(itemElement, mapping.Title ?? "", feedType);
                    rssItem.Description = ExtractFieldWithMapping(itemElement, mapping.Description ?? "", feedType);
                    rssItem.Link = ExtractFieldWithMapping(itemElement, mapping.Link ?? "", feedType);
                    rssItem.Category = ExtractFieldWithMapping(itemElement, mapping.Category ?? "", feedType);
                    rssItem.Rights = ExtractFieldWithMapping(itemElement, mapping.Rights ?? "", feedType);
                    
                    var pubDateStr = ExtractFieldWithMapping(itemElement, mapping.PubDate ?? "", feedType);
                    rssItem.PublishDate = ParseDate(pubDateStr);
                    
                    // Debug l'extraction du mapping
                    var enclosureUrl = ExtractFieldWithMapping(itemElement, mapping.Enclosure, feedType);
                    _logger.LogInformation($"[RSS_TRANSFORM] Extraction enclosure - Mapping: '{mapping.Enclosure}', URL extraite: '{enclosureUrl ?? "NULL"}'");
                    
                    if (!string.IsNullOrWhiteSpace(enclosureUrl))
                    {
                        var mappedEnclosureType = itemElement.Elements("enclosure")
                            .FirstOrDefault(e => WebUtility.HtmlDecode(e.Attribute("url")?.Value ?? "") == enclosureUrl)?
                            .Attribute("type")?.Value ?? "";
                        if (IsAudioVideoMedia(mappedEnclosureType, enclosureUrl))
                        {
                            _logger.LogDebug($"[RSS_TRANSFORM] Enclosure audio/vidéo ignorée: {enclosureUrl}");
                        }
                        else
                        {
                            // Audio and video URLs are skipped. Otherwise the type is set to
                            // image/jpeg, so a mapped enclosure counts as an image when the output
                            // XML is built.
                            rssItem.Media.Add(new MediaItem { Url = enclosureUrl, Type = "image/jpeg" });
                            _logger.LogInformation($"[RSS_TRANSFORM] Media ajouté avec URL: {enclosureUrl}");
                        }
                    }
                    else
                    {
                        // Vérifier manuellement si l'enclosure existe
                        var enclosureElement = itemElement.Element("enclosure");
                        if (enclosureElement != null)
                        {
                            var urlAttr = enclosureElement.Attribute("url")?.Value;
                            _logger.LogWarning($"[RSS_TRANSFORM] Enclosure trouvée mais non extraite - URL attribut: '{urlAttr ?? "NULL"}', Mapping: '{mapping.Enclosure}'");
                        }
                        else
                        {
                            _logger.LogWarning($"[RSS_TRANSFORM] Pas d'élément enclosure trouvé dans l'item");
                        }
                    }
                }
                else
                {
                    // Extraction par défaut selon le type de flux
                    rssItem = ExtractItemDefault(itemElement, feedType);
                }

                // Extraire les médias supplémentaires (même avec mapping)
                ExtractAdditionalMedia(itemElement, rssItem);

                // Edge case: Items complètement vides (toutes les valeurs null/vides)
                // Décision: Ignorer complètement ces items (ne pas les inclure dans le flux)
                // Raison: Un item sans aucune information n'a pas de valeur pour les utilisateurs
                // Policy:
                // - Si title OU description OU link OU media présent → conserver l'item
                // - Si TOUT est null/vide → ignorer l'item (retourner null)
                if (IsItemEmpty(rssItem))
                {
                    _logger.LogWarning("[RSS_TRANSFORM] Item vide détecté (pas de titre ni contenu) - ignoré");
                    return null;
                }

                return rssItem;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[RSS_TRANSFORM] Erreur extraction item");
                return null;
            }
        }

        /// <summary>
        /// Vérifie si un item est complètement vide (aucune donnée utile)
        /// </summary>
        private bool IsItemEmpty(RssItem item)
        {
            if (item == null) return true;

            // Vérifier si au moins une donnée significative est présente
            bool hasTitle = !string.IsNullOrWhiteSpace(item.Title);
            bool hasDescription = !string.IsNullOrWhiteSpace(item.Description);
            bool hasLink = !string.IsNullOrWhiteSpace(item.Link);
            bool hasMedia = item.Media != null && item.Media.Any();

            // Si aucun champ significatif n'est rempli, l'item est vide
            return !hasTitle && !hasDescription && !hasLink && !hasMedia;
        }

        /// <summary>
        /// Convertit le HTML en texte en conservant les informations importantes
        /// </summary>
        /// <param name="htmlContent">Contenu HTML à convertir</param>
        /// <param name="preserveImportantInfo">Si true, préserve les liens et autres infos importantes</param>
        /// <returns>Texte nettoyé avec informations importantes préservées</returns>
        private string ConvertHtmlToText(string htmlContent, bool preserveImportantInfo = true)
        {
            if (string.IsNullOrWhiteSpace(htmlContent))
                return htmlContent;

            try
            {
                // 1. Décoder les entités HTML d'abord
                var text = WebUtility.HtmlDecode(htmlContent);
                
                // 2. Si c'est déjà du texte pur, le retourner
                if (!text.Contains('<') && !text.Contains('>'))
                    return text.Trim();
                
                if (preserveImportantInfo)
                {
                    // 3. Extraire les informations importantes avant suppression
                    var smartText = ExtractSmartTextFromHtml(text);
                    if (!string.IsNullOrEmpty(smartText))
                        return smartText;
                }
                
                // 4. Fallback : suppression simple des balises HTML
                // Décision du développeur : supprimer et mettre un espace
                text = System.Text.RegularExpressions.Regex.Replace(text, @"<[^>]+>", " ");
                
                // 5. Nettoyer les espaces multiples et sauts de ligne
                text = System.Text.RegularExpressions.Regex.Replace(text, @"\s+", " ");
                
                // 6. Retourner le texte nettoyé
                return text.Trim();
            }
            catch (Exception ex)
            {
                // En cas d'erreur, retourner le contenu original
                _logger.LogWarning(ex, "[RSS_TRANSFORM] Erreur lors de la conversion HTML vers texte");
                return htmlContent;
            }
        }
        
        /// <summary>
        /// Traite le contenu d'un champ selon son type de mapping
        /// </summary>
        /// <param name="content">Contenu à traiter</param>
        /// <param name="fieldMapping">Le mapping du champ (ex: "title", "description", etc.)</param>
        /// <returns>Contenu traité</returns>
        private string ProcessFieldContent(string content, string fieldMapping)
        {
            if (string.IsNullOrWhiteSpace(content))
                return content;
            
            try
            {
                // Décoder les entités HTML d'abord
                var decodedContent = WebUtility.HtmlDecode(content);
                
                // Détecter si on doit convertir le HTML en texte
                bool shouldConvertHtml = ShouldConvertHtmlToText(fieldMapping, decodedContent);
                
                if (shouldConvertHtml)
                {
                    var converted = ConvertHtmlToText(decodedContent, preserveImportantInfo: true);
                    
                    // Log pour debug si la conversion a changé le contenu
                    if (decodedContent != converted && _logger.IsEnabled(LogLevel.Debug))
                    {
                        var originalPreview = decodedContent.Length > 100 ? 
                            decodedContent.Substring(0, 100) + "..." : 
                            decodedContent;
                        var convertedPreview = converted.Length > 100 ? 
                            converted.Substring(0, 100) + "..." : 
                            converted;
                        
                        _logger.LogDebug($"[RSS_TRANSFORM] HTML converti pour '{fieldMapping}': '{originalPreview}' -> '{convertedPreview}'");
                    }
                    
                    return converted;
                }
                
                // Pas de conversion nécessaire, retourner tel quel
                return decodedContent;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, $"[RSS_TRANSFORM] Erreur lors du traitement du champ '{fieldMapping}'");
                return content; // En cas d'erreur, retourner le contenu original
            }
        }
        
        /// <summary>
        /// Détermine si le contenu d'un champ doit être converti de HTML en texte
        /// </summary>
        private bool ShouldConvertHtmlToText(string fieldMapping, string content)
        {
            // Conditions pour conversion :
            // 1. Le contenu contient du HTML (balises)
            if (!content.Contains('<') || !content.Contains('>'))
                return false;
            
            // 2. Le champ est typiquement du contenu riche (content, summary, description)
            var richContentFields = new[] { "content", "summary", "description" };
            var fieldName = fieldMapping.ToLowerInvariant();
            
            // The field name is matched by substring, so "content:encoded", "description" and
            // "dc:description" all count as rich content.
            if (richContentFields.Any(f => fieldName.Contains(f)))
                return true;
            
            // 3. Le contenu junk typique contient "posted a photo:" ou autres patterns
            if (content.Contains("posted a photo:") && content.Contains("<img"))
                return true;
            
            // 4. Le contenu est principalement du HTML avec peu de texte pur
            var htmlTags = System.Text.RegularExpressions.Regex.Matches(content, @"<[^>]+>").Count;
            // Three or more tags trigger conversion on any field. For example, a title holding
            // "<b>x</b><br>" has three tags and is converted.
            if (htmlTags >= 3) // Au moins 3 balises HTML
                return true;
            
            return false;
        }
        
        
        /// <summary>
        /// Extrait du texte intelligent depuis du HTML en préservant les liens et infos importantes
        /// </summary>
        private string? ExtractSmartTextFromHtml(string html)
        {
            try
            {
                // Pattern pour "username posted a photo: description"
                var photoPattern = @"<a[^>]*>([^<]+)</a>\s*posted\s+a\s+photo:.*?<img[^>]*alt=[""']([^""']+)[""'][^>]*>";
                var photoMatch = System.Text.RegularExpressions.Regex.Match(html, photoPattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                
                if (photoMatch.Success)
                {
                    var username = photoMatch.Groups[1].Value.Trim();
                    var altText = photoMatch.Groups[2].Value.Trim();
                    
                    // Format: "username posted a photo: description" ou juste description
                    return $"{username} posted a photo: {altText}";
                }
                
                // Texte brut hors balises, pour ne pas remplacer un contenu rédigé par un fragment
                var plainText = System.Text.RegularExpressions.Regex.Replace(
                    System.Text.RegularExpressions.Regex.Replace(html, @"<[^>]+>", " "), @"\s+", " ").Trim();
                
                // Pattern pour "username: title" 
                var titlePattern = @"<a[^>]*title=[""']([^""']+)[""'][^>]*>([^<]*)</a>";
                var titleMatch = System.Text.RegularExpressions.Regex.Match(html, titlePattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                
                if (titleMatch.Success && (plainText.Length == 0 || plainText == titleMatch.Groups[2].Value.Trim()))
                {
                    var title = titleMatch.Groups[1].Value.Trim();
                    var displayName = titleMatch.Groups[2].Value.Trim();
                    
                    // When the anchor has no text, only its title attribute is returned. Otherwise
                    // the result is "text: title".
                    return string.IsNullOrEmpty(displayName) ? title : $"{displayName}: {title}";
                }
                
                // Pattern pour extraire juste les alt des images importantes
                var imgPattern = @"<img[^>]*alt=[""']([^""']+)[""'][^>]*>";
                var imgMatch = System.Text.RegularExpressions.Regex.Match(html, imgPattern, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                
                if (imgMatch.Success && plainText.Length == 0)
                {
                    var altText = imgMatch.Groups[1].Value.Trim();
                    if (!string.IsNullOrEmpty(altText))
                        return $"Image: {altText}";
                }
                
                return null; // Aucun pattern spécifique trouvé
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Extrait un champ avec mapping personnalisé
        /// </summary>
        private string? ExtractFieldWithMapping(XElement item, string mapping, string feedType)
        {
            if (string.IsNullOrWhiteSpace(mapping))
                return null;

            string? result = null;
            
            try
            {
                // Gestion des XPath simples (ex: @rel=alternate/@href)
                if (mapping.Contains("@"))
                {
                    result = ExtractWithXPath(item, mapping, feedType);
                    return result; // Retourner directement, pas de traitement HTML pour les URLs
                }
                
                // Gestion des namespaces
                if (mapping.StartsWith("dc:"))
                {
                    var localName = mapping.Substring(3);
                    var element = item.Element(DublinCore + localName);
                    var dcValue = element?.Value;
                    
                    // Debug pour les tags
                    if (!string.IsNullOrWhiteSpace(dcValue))
                    {
                        _logger.LogTrace($"[RSS_TRANSFORM] Dublin Core '{mapping}' = '{dcValue.Substring(0, Math.Min(50, dcValue.Length))}'...");
                    }
                    
                    // Traiter le contenu selon son type
                    result = dcValue != null ? ProcessFieldContent(dcValue, mapping) : null;
                    return result;
                }
                
                if (mapping.StartsWith("media:"))
                {
                    var localName = mapping.Substring(6);
                    var mediaValue = item.Element(MediaRss + localName)?.Value;
                    result = mediaValue != null ? ProcessFieldContent(mediaValue, mapping) : null;
                    return result;
                }
                
                if (mapping.StartsWith("content:"))
                {
                    var localName = mapping.Substring(8);
                    var contentValue = item.Element(Content + localName)?.Value;
                    result = contentValue != null ? ProcessFieldContent(contentValue, mapping) : null;
                    return result;
                }
                
                // Mapping avec namespace Atom
                if (feedType == "atom")
                {
                    var atomValue = item.Element(Atom + mapping)?.Value;
                    if (atomValue != null)
                    {
                        _logger.LogDebug($"[RSS_TRANSFORM] Trouvé '{mapping}' dans namespace Atom");
                        atomValue = ProcessFieldContent(atomValue, mapping);
                    }
                    result = atomValue;
                    return result;
                }
                
                // Mapping simple sans namespace (fallback pour RSS 2.0)
                var directElement = item.Element(mapping);
                var directValue = directElement?.Value;
                
                if (directValue == null)
                {
                    // Si pas trouvé sans namespace, essayer avec namespace RSS 1.0
                    var rss10Element = item.Element(Rss10 + mapping);
                    directValue = rss10Element?.Value;
                    if (directValue != null)
                    {
                        _logger.LogDebug($"[RSS_TRANSFORM] Trouvé '{mapping}' dans namespace RSS 1.0");
                    }
                }
                
                result = directValue != null ? ProcessFieldContent(directValue, mapping) : null;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[RSS_TRANSFORM] Erreur extraction champ '{mapping}': {ex.Message}");
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Extrait avec XPath simple
        /// </summary>
        private string? ExtractWithXPath(XElement item, string xpath, string feedType)
        {
            // Support basique des XPath courants
            if (xpath == "link[@rel='alternate']/@href")
            {
                var linkElement = feedType == "atom" ?
                    item.Elements(Atom + "link").FirstOrDefault(e => e.Attribute("rel")?.Value == "alternate") :
                    item.Elements("link").FirstOrDefault(e => e.Attribute("rel")?.Value == "alternate");
                var href = linkElement?.Attribute("href")?.Value;
                // Décoder les entités HTML dans l'URL
                return href != null ? WebUtility.HtmlDecode(href) : null;
            }
            
            if (xpath == "enclosure/@url")
            {
                var enclosureElement = item.Element("enclosure");
                var url = enclosureElement?.Attribute("url")?.Value;
                // Décoder les entités HTML dans l'URL
                return url != null ? WebUtility.HtmlDecode(url) : null;
            }
            
            if (xpath == "media:content/@url")
            {
                var mediaContentElement = item.Element(MediaRss + "content");
                var url = mediaContentElement?.Attribute("url")?.Value;
                // Décoder les entités HTML dans l'URL
                return url != null ? WebUtility.HtmlDecode(url) : null;
            }
            
            if (xpath == "link[@rel='enclosure']/@href")
            {
                var linkElement = feedType == "atom" ?
                    item.Elements(Atom + "link").FirstOrDefault(e => e.Attribute("rel")?.Value == "enclosure") :
                    item.Elements("link").FirstOrDefault(e => e.Attribute("rel")?.Value == "enclosure");
                var href = linkElement?.Attribute("href")?.Value;
                // Décoder les entités HTML dans l'URL
                return href != null ? WebUtility.HtmlDecode(href) : null;
            }
            
            if (xpath == "category/@term")
            {
                var categoryElement = feedType == "atom" ? item.Element(Atom + "category") : item.Element("category");
                var term = categoryElement?.Attribute("term")?.Value;
                // Décoder les entités HTML dans la valeur
                return term != null ? WebUtility.HtmlDecode(term) : null;
            }

            return null;
        }

        /// <summary>
        /// Extraction par défaut selon le type
        /// </summary>
        private RssItem ExtractItemDefault(XElement item, string feedType)
        {
            var rssItem = new RssItem();

            if (feedType == "atom")
            {
                rssItem.Title = item.Element(Atom + "title")?.Value ?? item.Element("title")?.Value;
                rssItem.Description = item.Element(Atom + "summary")?.Value ?? item.Element("summary")?.Value;
                // The rel="alternate" link is preferred, and the first Atom link of any kind is
                // the fallback.
                rssItem.Link = item.Elements(Atom + "link")
                    .FirstOrDefault(e => e.Attribute("rel")?.Value == "alternate")?.Attribute("href")?.Value ??
                    item.Element(Atom + "link")?.Attribute("href")?.Value;
                // Atom entries use "updated" as the publication date. "published" is not read
                // here.
                rssItem.PublishDate = ParseDate(item.Element(Atom + "updated")?.Value ?? 
                                       item.Element("updated")?.Value);
                rssItem.Category = item.Element(Atom + "category")?.Attribute("term")?.Value;
            }
            else // RSS
            {
                rssItem.Title = item.Element("title")?.Value ?? item.Element(Rss10 + "title")?.Value;
                
                // Priorité pour la description : description > rss:description > dc:description
                // Décision du développeur : utiliser description en priorité, puis content:encoded
                var description = item.Element("description")?.Value ??
                                 item.Element(Rss10 + "description")?.Value ??
                                 item.Element(DublinCore + "description")?.Value;
                
                // Utiliser content:encoded si pas de description ou s'il est plus long
                var contentEncoded = item.Element(Content + "encoded")?.Value;
                if (!string.IsNullOrWhiteSpace(contentEncoded))
                {
                    if (string.IsNullOrWhiteSpace(description) || contentEncoded.Length > description.Length)
                    {
                        _logger.LogDebug($"[RSS_TRANSFORM] Utilisation de content:encoded ({contentEncoded.Length} caractères) au lieu de description ({description?.Length ?? 0} caractères)");
                        description = contentEncoded;
                    }
                }
                
                rssItem.Description = description;
                
                rssItem.Link = item.Element("link")?.Value ??
                              item.Element(Rss10 + "link")?.Value;
                rssItem.PublishDate = ParseDate(item.Element("pubDate")?.Value ??
                                       item.Element(DublinCore + "date")?.Value);
                rssItem.Category = item.Element("category")?.Value ??
                                  item.Element(DublinCore + "subject")?.Value;
                rssItem.Author = item.Element("author")?.Value ??
                                item.Element(DublinCore + "creator")?.Value;
            }

            return rssItem;
        }

        /// <summary>
        /// Extrait les médias additionnels (media:content, enclosure, media:group, etc.)
        /// </summary>
        private void ExtractAdditionalMedia(XElement item, RssItem rssItem)
        {
            // media:group (conteneur pour plusieurs media:content)
            var mediaGroup = item.Element(MediaRss + "group");
            if (mediaGroup != null)
            {
                var groupContents = mediaGroup.Elements(MediaRss + "content");
                foreach (var content in groupContents)
                {
                    var mimeType = content.Attribute("type")?.Value ?? "";
                    var url = content.Attribute("url")?.Value ?? "";
                    
                    // FILTRE STRICT audio/vidéo dans media:group
                    if (IsImageMedia(mimeType, url))
                    {
                        var mediaItem = new MediaItem
                        {
                            Url = url,
                            Type = mimeType,
                            Size = long.TryParse(content.Attribute("fileSize")?.Value, out var size) ? size : null,
                            Width = int.TryParse(content.Attribute("width")?.Value, out var w) ? w : null,
                            Height = int.TryParse(content.Attribute("height")?.Value, out var h) ? h : null
                        };
                        
                        // media:group = image principale de cette news, prendre seulement le premier
                        if (!string.IsNullOrWhiteSpace(mediaItem.Url) &&
                            !rssItem.Media.Any(m => m.Url == mediaItem.Url))
                        {
                            rssItem.Media.Add(mediaItem);
                            // Only the first acceptable image in a media:group is kept. Later
                            // duplicates are skipped, so the break runs only after a new URL has
                            // been added.
                            break; // PREMIER SEULEMENT - évite les centaines d'images de scènes
                        }
                    }
                }
            }
            else
            {
                // media:content directs (pas d'enclosure associée implicitement)
                var mediaContents = item.Elements(MediaRss + "content");
                foreach (var content in mediaContents)
                {
                    var mimeType = content.Attribute("type")?.Value ?? "";
                    var url = content.Attribute("url")?.Value ?? "";
                    
                    // FILTRE STRICT : SEULEMENT les images, PAS audio/vidéo  
                    if (IsImageMedia(mimeType, url))
                    {
                        var mediaItem = new MediaItem
                        {
                            Url = url,
                            Type = mimeType,
                            Size = long.TryParse(content.Attribute("fileSize")?.Value, out var size) ? size : null,
                            Width = int.TryParse(content.Attribute("width")?.Value, out var w) ? w : null,
                            Height = int.TryParse(content.Attribute("height")?.Value, out var h) ? h : null
                        };
                        
                        if (!string.IsNullOrWhiteSpace(mediaItem.Url) &&
                            !rssItem.Media.Any(m => m.Url == mediaItem.Url))
                        {
                            rssItem.Media.Add(mediaItem);
                        }
                    }
                }
            }

            // media:thumbnail - TOUJOURS extraire les thumbnails (même avec mapping personnalisé)
            var thumbnails = item.Elements(MediaRss + "thumbnail");
            foreach (var thumb in thumbnails)
            {
                // Traiter comme des images avec type explicite pour forcer le filtrage
                var url = thumb.Attribute("url")?.Value;
                if (!string.IsNullOrWhiteSpace(url) && 
                    !rssItem.Media.Any(m => m.Url == url))
                {
                    rssItem.Media.Add(new MediaItem
                    {
                        Url = url,
                        Type = "image/jpeg", // Forcer type image pour thumbnails
                        Width = int.TryParse(thumb.Attribute("width")?.Value, out var w) ? w : null,
                        Height = int.TryParse(thumb.Attribute("height")?.Value, out var h) ? h : null
                    });
                }
            }

            // enclosure (images seulement, audio sera filtré ensuite)
            var enclosures = item.Elements("enclosure");
            foreach (var enc in enclosures)
            {
                var url = enc.Attribute("url")?.Value ?? "";
                var type = enc.Attribute("type")?.Value ?? "";
                
                // FILTRE ENCLOSURE STRICT : seulement images acceptées
                if (type.StartsWith("audio/", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogDebug($"[RSS_TRANSFORM] Enclosure audio ignorée: {type} - {url.Substring(0, Math.Min(50, url.Length))}...");
                    // Skip audio enclosures - ne pas les ajouter aux médias
                    continue;
                }
                
                if (IsImageMedia(type, url) && !string.IsNullOrWhiteSpace(url) &&
                    !rssItem.Media.Any(m => m.Url == url))
                {
                    rssItem.Media.Add(new MediaItem
                    {
                        Url = url,
                        Type = type,
                        Size = long.TryParse(enc.Attribute("length")?.Value, out var size) ? size : null
                    });
                }
            }

            // FILTRE FINAL : Si aucun média image trouvé, chercher dans content/description (seulement si aucun média trouvé)
            if (!rssItem.Media.Any())
            {
                ExtractImagesFromContent(item, rssItem);
            }
        }

        /// <summary>
        /// Détermine si un média est de type audio/vidéo (exclusion)
        /// </summary>
        private bool IsAudioVideoMedia(string mimeType, string url)
        {
            // Vérifier par type MIME
            if (!string.IsNullOrWhiteSpace(mimeType))
            {
                if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase) ||
                    mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase) ||
                    mimeType.Contains("mp3", StringComparison.OrdinalIgnoreCase) ||
                    mimeType.Contains("mp4", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            
            // Vérifier par extension d'URL
            if (!string.IsNullOrWhiteSpace(url))
            {
                var lowerUrl = url.ToLowerInvariant();
                var audioVideoExtensions = new[] 
                {
                    ".mp3", ".mp4", ".m4a", ".wav", ".avi", ".mov", ".wmv", ".flv", ".webm", ".ogg", ".mpeg", ".mpg"
                };
                
                if (audioVideoExtensions.Any(ext => lowerUrl.Contains(ext)))
                {
                    return true;
                }
            }
            
            return false;
        }
        
        /// <summary>
        /// Détermine si un média est une image valide (filtre strict)
        /// </summary>
        private bool IsImageMedia(string mimeType, string url)
        {
            // Vérifier par type MIME
            if (!string.IsNullOrWhiteSpace(mimeType))
            {
                if (mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                
                // Exclure explicitement audio/video
                if (mimeType.StartsWith("audio/", StringComparison.OrdinalIgnoreCase) ||
                    mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase) ||
                    mimeType.Contains("mp3", StringComparison.OrdinalIgnoreCase) ||
                    mimeType.Contains("mp4", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            
            // Vérifier par extension d'URL
            if (!string.IsNullOrWhiteSpace(url))
            {
                var lowerUrl = url.ToLowerInvariant();
                var imageExtensions = new[] 
                {
                    ".jpg", ".jpeg", ".png", ".gif", ".webp", ".svg", ".bmp", ".ico"
                };
                
                // Extensions are matched by substring anywhere in the URL, so a query such as
                // "?f=a.png" counts. The image check runs before the exclusion check, so a URL
                // that holds both ".jpg" and ".mp4" is treated as an image.
                if (imageExtensions.Any(ext => lowerUrl.Contains(ext)))
                {
                    return true;
                }
                
                // Exclure explicitement audio/video par extension
                var excludedExtensions = new[] 
                {
                    ".mp3", ".mp4", ".m4a", ".wav", ".avi", ".mov", ".wmv", ".flv", ".webm"
                };
                
                if (excludedExtensions.Any(ext => lowerUrl.Contains(ext)))
                {
                    return false;
                }
            }
            
            // Si pas d'infos claires, accepter par défaut (priorité aux images)
            return string.IsNullOrWhiteSpace(mimeType); // Accepter si pas de type MIME
        }

        /// <summary>
        /// Extrait les images depuis le HTML du contenu
        /// </summary>
        private void ExtractImagesFromContent(XElement item, RssItem rssItem)
        {
            // Chercher dans content:encoded d'abord
            var contentEncoded = item.Element(Content + "encoded")?.Value;
            if (!string.IsNullOrWhiteSpace(contentEncoded))
            {
                ExtractImagesFromHtml(contentEncoded, rssItem);
            }
            
            // Si pas d'images et description disponible, essayer description aussi
            if (!rssItem.Media.Any() && !string.IsNullOrWhiteSpace(rssItem.Description))
            {
                // The description passed here has already been through ProcessFieldContent in the
                // mapped path, which may have removed its img tags. In that case only the
                // content:encoded scan can find images.
                ExtractImagesFromHtml(rssItem.Description, rssItem);
            }
        }

        /// <summary>
        /// Extrait les images depuis le HTML brut
        /// </summary>
        private void ExtractImagesFromHtml(string html, RssItem rssItem)
        {
            if (string.IsNullOrWhiteSpace(html))
                return;
                
            // Pattern pour balises img avec src
            var imgPattern = @"<img[^>]+src\s*=\s*[""']([^""']+)[""'][^>]*>";
            
            var matches = System.Text.RegularExpressions.Regex.Matches(html, imgPattern, 
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                if (match.Groups.Count > 1)
                {
                    var url = match.Groups[1].Value;
                    
                    // Décoder les entités HTML
                    url = WebUtility.HtmlDecode(url);
                    
                    // Vérifier que c'est une URL d'image valide
                    if (!string.IsNullOrWhiteSpace(url) && IsImageMedia("", url))
                    {
                        // Éviter les doublons
                        if (!rssItem.Media.Any(m => m.Url == url))
                        {
                            rssItem.Media.Add(new MediaItem
                            {
                                Url = url,
                                Type = "image/jpeg" // Défaut pour images extraites du HTML
                            });
                            
                            // Limiter à 3 images max par item pour éviter l'explosion
                            if (rssItem.Media.Count >= 3)
                                break;
                        }
                    }
                }
            }
            
            // Pattern alternatif pour images directes dans le texte
            if (!rssItem.Media.Any())
            {
                // Only http or https URLs that end in one of these extensions match. Nothing in
                // the pattern stops a query string from following the extension.
                var directUrlPattern = @"https?://[^\s<>""']+\.(?:jpg|jpeg|png|gif|webp)";
                var directMatches = System.Text.RegularExpressions.Regex.Matches(html, directUrlPattern,
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    
                foreach (System.Text.RegularExpressions.Match match in directMatches)
                {
                    var url = match.Value;
                    
                    if (!rssItem.Media.Any(m => m.Url == url))
                    {
                        rssItem.Media.Add(new MediaItem
                        {
                            Url = url,
                            Type = "image/jpeg"
                        });
                        
                        if (rssItem.Media.Count >= 1) // Max 1 seule image pour directs, plus conservateur
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Génère le XML TVToolsDatas
        /// </summary>
        private async Task<string> GenerateTVToolsXmlAsync(List<RssItem> items, TransformOptions? options)
        {
            return await Task.Run(() =>
            {
                _logger.LogInformation($"[RSS_TRANSFORM] Génération XML TVToolsDatas pour {items.Count} items");
                
                var builder = new StringBuilder();
                builder.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                builder.AppendLine("<TVToolsDatas>");
                
                // Pas de header Source - supprimé pour correspondre au format attendu
                
                // Items
                builder.AppendLine("  <Items>");
                foreach (var item in items)
                {
                    builder.AppendLine("    <Item>");
                    builder.AppendLine($"      <Title>{XmlEncode(item.Title)}</Title>");
                    builder.AppendLine($"      <Description>{XmlEncode(item.Description)}</Description>");
                    builder.AppendLine($"      <Category>{XmlEncode(item.Category)}</Category>");
                    builder.AppendLine($"      <Link>{XmlEncode(item.Link)}</Link>");
                    
                    // Enclosure avec attribut type si disponible - FILTRER les audios
                    // IMPORTANT: Chercher spécifiquement une IMAGE, pas juste le premier média
                    string enclosureUrl = "";
                    string enclosureType = "";
                    
                    if (item.Media.Any())
                    {
                        // Chercher d'abord un média de type image/*, puis une URL image sans type
                        var imageMedia = item.Media.FirstOrDefault(m => 
                            m.Type?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) == true);
                        if (imageMedia == null)
                        {
                            imageMedia = item.Media.FirstOrDefault(m => 
                                string.IsNullOrEmpty(m.Type) && IsImageUrl(m.Url));
                        }
                        
                        // Si aucun média image trouvé, NE PAS utiliser le premier média au hasard
                        // (car c'est souvent du junk = titre, description, etc.)
                        if (imageMedia != null)
                        {
                            enclosureUrl = imageMedia.Url ?? "";
                            enclosureType = imageMedia.Type ?? "";
                        }
                        else
                        {
                            // Log pour debug - aucun média image trouvé
                            var debugMedia = item.Media.FirstOrDefault();
                            if (debugMedia != null)
                            {
                                _logger.LogDebug($"[RSS_TRANSFORM] Média non-image ignoré - Type: {debugMedia.Type}, URL: {debugMedia.Url?.Substring(0, Math.Min(50, debugMedia.Url?.Length ?? 0))}...");
                            }
                        }
                    }
                    
                    if (!string.IsNullOrEmpty(enclosureUrl))
                    {
                        // Si on a un type, l'utiliser; sinon laisser vide pour forcer le filtrage
                        if (!string.IsNullOrEmpty(enclosureType))
                        {
                            builder.AppendLine($"      <Enclosure type=\"{XmlEncode(enclosureType)}\">{XmlEncode(enclosureUrl)}</Enclosure>");
                        }
                        else
                        {
                            builder.AppendLine($"      <Enclosure>{XmlEncode(enclosureUrl)}</Enclosure>");
                        }
                    }
                    else
                    {
                        // An empty Enclosure element is always written so that every Item carries
                        // the same set of child elements.
                        builder.AppendLine("      <Enclosure></Enclosure>");
                    }
                    
                    // Date formatée RFC 822
                    var pubDate = "";
                    if (item.PublishDate.HasValue)
                    {
                        // The date is printed with a literal 'GMT' and no conversion, so the
                        // stored DateTime is taken to be UTC already. "ddd" and "MMM" use
                        // invariant English names, for example "Mon, 03 Jun 2024 08:05:00 GMT".
                        pubDate = item.PublishDate.Value.ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'", 
                            CultureInfo.InvariantCulture);
                    }
                    builder.AppendLine($"      <PubDate>{pubDate}</PubDate>");
                    
                    builder.AppendLine($"      <Rights>{XmlEncode(item.Rights)}</Rights>");
                    
                    builder.AppendLine("    </Item>");
                }
                builder.AppendLine("  </Items>");
                
                builder.AppendLine("</TVToolsDatas>");
                
                var result = builder.ToString();
                _logger.LogInformation($"[RSS_TRANSFORM] XML généré: {result.Length} caractères");
                
                // Log les premiers 500 caractères pour debug
                _logger.LogDebug($"[RSS_TRANSFORM] Aperçu XML: {result.Substring(0, Math.Min(500, result.Length))}...");
                
                return result;
            });
        }

        /// <summary>
        /// Génère le JSON
        /// </summary>
        private async Task<string> GenerateJsonAsync(List<RssItem> items)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var jsonObject = items.Select(item => new
                    {
                        item.Title,
                        item.Description,
                        item.Link,
                        PublicationDate = item.PublishDate?.ToString("yyyy-MM-dd HH:mm:ss"),
                        item.Category,
                        item.Author,
                        item.Rights,
                        Media = item.Media.Select(m => new { m.Url, m.Type, m.Size })
                    });

                    return System.Text.Json.JsonSerializer.Serialize(jsonObject, new JsonSerializerOptions
                    {
                        WriteIndented = true,
                        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "[RSS_TRANSFORM] Erreur génération JSON");
                    return "[]";
                }
            });
        }

        /// <summary>
        /// Extrait tous les médias des items
        /// </summary>
        private List<MediaItem> ExtractMediaItems(List<RssItem> items)
        {
            var mediaItems = new List<MediaItem>();
            
            foreach (var item in items)
            {
                mediaItems.AddRange(item.Media);
            }
            
            // Media items are de-duplicated by URL alone, across all items, so the first one seen
            // with each URL is kept.
            return mediaItems.Distinct(new MediaItemComparer()).ToList();
        }

        /// <summary>
        /// Détecte l'encodage du XML
        /// </summary>
        private string DetectEncoding(string xml)
        {
            try
            {
                // Matches the first encoding="..." anywhere in the text, which is normally the one
                // in the XML declaration. If none is found, "UTF-8" is reported.
                var encodingMatch = Regex.Match(xml, @"encoding\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase);
                if (encodingMatch.Success)
                {
                    return encodingMatch.Groups[1].Value;
                }
            }
            catch { }
            
            return "UTF-8"; // Default
        }

        /// <summary>
        /// Parse une date RSS/Atom
        /// </summary>
        private DateTime? ParseDate(string? dateStr)
        {
            // Utiliser le parser robuste créé pour Edge case
            var result = RssDateParser.ParseDate(dateStr);

            if (!result.HasValue && !string.IsNullOrWhiteSpace(dateStr))
            {
                _logger.LogWarning($"[RSS_TRANSFORM] Impossible de parser la date: '{dateStr}'");
            }

            return result;
        }

        /// <summary>
        /// Échappe le XML
        /// </summary>
        private string XmlEncode(string? text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            
            // TVT-SPECIFIC: Protéger les balises TVToolsDatas et RTF courantes AVANT l'encodage
            // Ces balises peuvent apparaître dans le contenu des flux et doivent être préservées
            text = text.Replace("<TVTPar />", "{{TVTPAR_PLACEHOLDER}}")
                      .Replace("<TVTPar/>", "{{TVTPAR_PLACEHOLDER}}")
                      .Replace("\\par ", "{{RTFPAR_PLACEHOLDER}}");
            
            // Protéger les entités XML existantes pour éviter la double encodage
            var entityMap = new Dictionary<string, string>
            {
                {"&amp;", "{{AMP_ENTITY}}"},
                {"&lt;", "{{LT_ENTITY}}"},
                {"&gt;", "{{GT_ENTITY}}"},
                {"&quot;", "{{QUOT_ENTITY}}"},
                {"&apos;", "{{APOS_ENTITY}}"}
            };

            // Remplacer temporairement les entités existantes
            foreach (var entity in entityMap)
            {
                // Entities already present are hidden first so the next step does not escape them
                // a second time. For example, "a &amp; b" stays "a &amp; b" instead of becoming "a
                // &amp;amp; b", while a bare "a & b" becomes "a &amp; b".
                text = text.Replace(entity.Key, entity.Value);
            }

            // Maintenant encoder seulement les caractères non protégés
            text = text.Replace("&", "&amp;")
                      .Replace("<", "&lt;")
                      .Replace(">", "&gt;")
                      .Replace("\"", "&quot;");

            // Restaurer les entités protégées
            foreach (var entity in entityMap)
            {
                // The placeholder texts must not occur in feed content, or such content would be
                // turned into markup when the placeholders are restored.
                text = text.Replace(entity.Value, entity.Key);
            }
            
            // TVT-SPECIFIC: Restaurer les balises TVToolsDatas et RTF après l'encodage
            text = text.Replace("{{TVTPAR_PLACEHOLDER}}", "<TVTPar />")
                      .Replace("{{RTFPAR_PLACEHOLDER}}", "\\par ");

            return text;
        }

        /// <summary>
        /// Nettoie et corrige les problèmes communs dans les flux RSS/Atom malformés
        /// </summary>
        private string CleanXmlContent(string xmlContent)
        {
            if (string.IsNullOrWhiteSpace(xmlContent))
                return xmlContent;
            
            // Corriger les problèmes communs dans les flux mal formés
            xmlContent = System.Text.RegularExpressions.Regex.Replace(xmlContent, 
                @"<atom:link([^>]*)\sref=""self""", 
                @"<atom:link$1 rel=""self""");
                
            // Corriger les déclarations XML manquantes de '<'
            if (xmlContent.StartsWith("?xml version="))
            {
                xmlContent = "<" + xmlContent;
            }
            
            // Corriger les titres mal formés avec balises HTML (WordPress)
            // Pattern: <title><a href="...">Title</a></title> -> <title>Title</title>
            xmlContent = System.Text.RegularExpressions.Regex.Replace(xmlContent, 
                @"<title>\s*<a[^>]*>([^<]*)</a>\s*</title>", 
                @"<title>$1</title>");
            
            return xmlContent;
        }
        
        /// <summary>
        /// Vérifie si une URL semble être une image basé sur son extension
        /// </summary>
        private bool IsImageUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
                
            var lowerUrl = url.ToLowerInvariant();
            var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".webp", ".bmp", ".svg", ".tiff", ".tif", ".ico" };
            
            try
            {
                // Unlike IsImageMedia, this method requires an absolute URI and matches only the
                // end of the path. A relative URL throws here and gives false.
                var uri = new Uri(url);
                var path = uri.AbsolutePath.ToLowerInvariant();
                
                foreach (var ext in imageExtensions)
                {
                    if (path.EndsWith(ext))
                        return true;
                }
                
                // Exclure explicitement les autres formats médias
                var excludedExtensions = new[] { ".mp3", ".mp4", ".m4a", ".wav", ".avi", ".mov", ".wmv", ".flv", ".webm", ".ogg", ".m4v" };
                foreach (var ext in excludedExtensions)
                {
                    // This exclusion does not change the result, because the method returns false
                    // after the loop anyway.
                    if (path.EndsWith(ext) || url.ToLowerInvariant().Contains(ext))
                        return false;
                }
            }
            catch
            {
                return false; // URL malformée
            }
            
            return false;
        }
        
        /// <summary>
        /// This table is not read anywhere in the shown code, because dates are parsed through
        /// RssDateParser.
        /// </summary>
        private static readonly string[] DateFormats = new[]
        {
            "ddd, dd MMM yyyy HH:mm:ss zzz",        // RSS 2.0 standard
            "ddd, dd MMM yyyy HH:mm:ss 'GMT'",       // RFC 822
            "yyyy-MM-dd'T'HH:mm:ssK",                // ISO 8601
            "yyyy-MM-dd'T'HH:mm:ss.fffK",            // ISO avec millisecondes
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd",
            "dd/MM/yyyy HH:mm:ss",
            "dd/MM/yyyy"
        };

        private class MediaItemComparer : IEqualityComparer<MediaItem>
        {
            public bool Equals(MediaItem? x, MediaItem? y)
            {
                // Two null URLs compare equal, so at most one item with a null URL survives
                // Distinct.
                return x?.Url == y?.Url;
            }

            public int GetHashCode(MediaItem obj)
            {
                return obj?.Url?.GetHashCode() ?? 0;
            }
        }

        #endregion
    }
}
