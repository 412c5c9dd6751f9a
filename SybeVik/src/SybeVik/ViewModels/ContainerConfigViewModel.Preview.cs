/*
 * Builds the preview shown while a container feed is being configured. GeneratePreviewAsync picks
 * one of three routes: it applies the saved mapping from cache, signals a reload of the cached
 * record set, or asks the configuration service to build HTML and item data for the session. The
 * cache-based routes produce no data themselves. They raise a change notification for
 * TemporaryRecordSetId, optionally through the InvokeAsync dispatcher, so listeners reload. Other
 * helpers parse RSS or item-list XML into an HTML table or a structure dump, or turn an item list
 * into JSON. Results are reported through shared state: PreviewHtml, Message, MessageType,
 * CanSave, IsLoading and _isUpdatingPreview.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Container;

namespace SybeVik.ViewModels
{
    public partial class ContainerConfigViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Reads the children of Items/Item under the root and maps each to seven string
        /// properties, using an empty string for any missing element. It wraps them with a count
        /// and a UTC timestamp in "yyyy-MM-dd HH:mm:ss" form. Example: a root with two Item
        /// children gives an items array of two and totalItems 2. A root with no Items gives an
        /// empty array and 0.
        /// </summary>
        private string ConvertXmlToJson(string xml)
        {
            try
            {
                // Parse throws on malformed or null text, and the catch below turns that into
                // "{}". A failed conversion therefore differs from an empty list, which still
                // yields the wrapper object.
                var doc = System.Xml.Linq.XDocument.Parse(xml);
                
                // Trouve tous les items
                var items = doc.Root?.Element("Items")?.Elements("Item") ?? Enumerable.Empty<System.Xml.Linq.XElement>();
                
                // Convertit chaque item en dictionnaire
                var jsonItems = items.Select(item => new
                {
                    Title = item.Element("Title")?.Value ?? "",
                    Description = item.Element("Description")?.Value ?? "",
                    Category = item.Element("Category")?.Value ?? "",
                    Link = item.Element("Link")?.Value ?? "",
                    Enclosure = item.Element("Enclosure")?.Value ?? "",
                    PubDate = item.Element("PubDate")?.Value ?? "",
                    Rights = item.Element("Rights")?.Value ?? ""
                }).ToList();
                
                // Crée le JSON final
                var jsonDoc = new
                {
                    TVToolsDatas = new
                    {
                        Items = jsonItems,
                        TotalItems = jsonItems.Count,
                        TimeStamp = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
                    }
                };
                
                return JsonSerializer.Serialize(jsonDoc, new JsonSerializerOptions
                {
                    WriteIndented = true,
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la conversion XML vers JSON");
                // Callers get a valid but empty JSON object rather than an exception.
                return "{}";
            }
        }
        
        /// <summary>
        /// The routes are tried in order, and the first that applies returns. First: a non-standard
        /// feed with source data, a default-selected field, a temporary record set and a valid
        /// mapping. Second: a temporary record set with UsesCachedPreview. Third: a non-empty
        /// SessionId. If none applies, only an error message is set.
        /// </summary>
        private async Task GeneratePreviewAsync()
        {
            try
            {
                // Set before any other work so that the finally block below clears it on every
                // exit, including the early returns.
                IsLoading = true;
                Message = "Génération de l'aperçu...";
                
                // Diagnostic trace of the state that decides the route. The null-conditional
                // accesses let a null Mapping log as an empty value.
                _logger.LogInformation("[PIPELINE] GeneratePreviewAsync - DÉBUT");
                _logger.LogInformation($"[PIPELINE] - TemporaryRecordSetId: {TemporaryRecordSetId}");
                _logger.LogInformation($"[PIPELINE] - Mapping.IsValid: {Mapping?.IsValid}");
                _logger.LogInformation($"[PIPELINE] - Mapping.Title: '{Mapping?.Title}'");
                _logger.LogInformation($"[PIPELINE] - Mapping.Description: '{Mapping?.Description}'");
                _logger.LogInformation($"[PIPELINE] - _hasMappingConfigured: {_hasMappingConfigured}");
                
                _logger.LogInformation($"Generating preview - SessionId: {SessionId}");
                
                // Pour les flux non standards, utiliser directement les données sources
                if (!IsStandardRss && !string.IsNullOrEmpty(_currentSourceData))
                {
                    // Vérifier s'il a un mapping sauvegardé
                    if (AvailableFields?.Any(f => f.DefaultSelected) == true)
                    {
                        // Recharger le mapping depuis le cache s'il existe
                        if (TemporaryRecordSetId.HasValue && Mapping.IsValid)
                        {
                            _logger.LogInformation($"Application du mapping depuis le cache pour le RecordSet {TemporaryRecordSetId.Value}");
                            // Awaited so that the notification below is raised only after the
                            // mapping step has finished.
                            await ApplyMappingFromCache();
                            _logger.LogInformation($"Génération de l'aperçu depuis le RecordSet {TemporaryRecordSetId.Value}");
                            // With a dispatcher, the notification and the re-render callback run
                            // through it. Without one, only the property-change event fires and
                            // StateHasChanged is not called.
                            if (InvokeAsync != null)
                            {
                                await InvokeAsync(async () =>
                                {
                                    OnPropertyChanged(nameof(TemporaryRecordSetId));
                                    StateHasChanged?.Invoke();
                                });
                            }
                            else
                            {
                                OnPropertyChanged(nameof(TemporaryRecordSetId));
                            }
                            // This route sets the success message and CanSave itself. The cached
                            // route below leaves them to GeneratePreviewFromCache.
                            Message = "Aperçu généré avec succès";
                            CanSave = true;
                            // Skips the session path. The finally block still resets IsLoading.
                            return;
                        }
                    }
                }
                
                // Utiliser le RecordSet en cache si disponible
                if (TemporaryRecordSetId.HasValue && UsesCachedPreview)
                {
                    _logger.LogInformation($"Génération de l'aperçu depuis le cache pour RecordSet {TemporaryRecordSetId.Value}");
                    // The cached route needs UsesCachedPreview to be true in addition to a record
                    // set id.
                    await GeneratePreviewFromCache();
                    return;
                }
                
                // Sinon, utiliser la session de configuration normale
                if (!string.IsNullOrEmpty(SessionId))
                {
                    
                    // The session route sends only the fields marked DefaultSelected, each flagged
                    // as selected, to the configuration service.
                    _logger.LogInformation($"Generating preview data - SessionId: {SessionId}");


                    // Sélectionner automatiquement les champs par défaut
                    var selectedFields = AvailableFields
                        .Where(f => f.DefaultSelected)
                        .Select(f => new FieldSelection
                        {
                            Path = f.Path,
                            DisplayName = f.DisplayName,
                            Selected = true
                        })
                        .ToList();
                    
                    // Générer l'aperçu HTML
                    var htmlResult = await _configService.GeneratePreviewAsync(SessionId, selectedFields, 5);
                    
                    // A failed HTML result leaves the previous PreviewHtml in place and does not
                    // change the message. Only the data result below decides Message and CanSave.
                    if (htmlResult.Success)
                    {
                        PreviewHtml = htmlResult.PreviewHtml;
                    }
                    
                    // Générer l'aperçu des données
                    var dataResult = await _configService.GeneratePreviewDataAsync(SessionId, selectedFields, 5);
                    
                    // On failure CanSave is left as it was, so a save enabled by an earlier
                    // preview stays enabled.
                    if (dataResult.Success)
                    {
                        // Mettre à jour les données d'aperçu
                        PreviewData = dataResult.Items;
                        
                        // The count comes from the service's TotalItems, not from the length of
                        // Items.
                        Message = $"Aperçu généré avec succès ({dataResult.TotalItems} éléments)";
                        CanSave = true;
                    }
                    else
                    {
                        Message = $"Erreur : {dataResult.ErrorMessage}";
                    }
                }
                else
                {
                    // Reached when SessionId is null or empty and neither cache route applied.
                    Message = "Impossible de générer l'aperçu : session non initialisée";
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération de l'aperçu");
                // The raw exception text is shown to the user, while the full exception goes to
                // the log.
                Message = $"Erreur : {ex.Message}";
            }
            finally
            {
                IsLoading = false;
            }
        }
        
        /// <summary>
        /// Loads the stored XML for the temporary record set in "xml" form. It falls back to
        /// _currentSourceData when there is no id, the cache call throws, or the result is empty.
        /// It then keeps at most the first 10 items, flattens each into a dictionary and renders
        /// them as a table.
        /// </summary>
        private async Task GeneratePreviewFromStandardRss()
        {
            try
            {
                // Récupérer les données depuis le cache ou les données sources
                string xmlData = null;
                if (TemporaryRecordSetId.HasValue)
                {
                    try
                    {
                        // A cache failure is caught here rather than by the outer catch, so the
                        // fallback to the source data still runs.
                        xmlData = await _cacheService.GetRecordSetDataAsync(TemporaryRecordSetId.Value, "xml");
                        _logger.LogInformation($"Données chargées depuis le cache pour l'aperçu, longueur: {xmlData?.Length ?? 0}");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Impossible de charger depuis le cache, utilisation des données source");
                    }
                }
                
                // Fallback sur les données source si le cache est vide
                if (string.IsNullOrEmpty(xmlData))
                {
                    // If the source data is also null or empty, Parse below throws and the outer
                    // catch shows the error alert.
                    xmlData = _currentSourceData;
                    _logger.LogWarning("Utilisation des données source pour l'aperçu car pas de données dans le cache");
                }
                
                var doc = System.Xml.Linq.XDocument.Parse(xmlData);
                var items = new List<Dictionary<string, string>>();
                
                // Traiter les items du RecordSet sauvegardé
                IEnumerable<System.Xml.Linq.XElement> rssItems;
                // Matching on the local name means a namespaced root with this name is also
                // treated as the item-list layout. Any other root is read as RSS 2.0 channel/item.
                if (doc.Root?.Name.LocalName == "TVToolsDatas")
                {
                    // C'est déjà bien formaté par le CacheService
                    rssItems = doc.Root.Element("Items")?.Elements("Item") ?? Enumerable.Empty<System.Xml.Linq.XElement>();
                }
                else
                {
                    // C'est du RSS brut
                    rssItems = doc.Root?.Element("channel")?.Elements("item") ?? 
                              Enumerable.Empty<System.Xml.Linq.XElement>();
                }
                
                // Prendre les 10 premiers items pour l'aperçu
                foreach (var item in rssItems.Take(10))
                {
                    // One dictionary per item. Repeated child names overwrite, so with two
                    // category elements only the second value is kept.
                    var itemData = new Dictionary<string, string>();
                    
                    // Extraire les champs de l'item
                    foreach (var field in item.Elements())
                    {
                        var fieldName = field.Name.LocalName;
                        // Keys use the local name, so differently namespaced children with the
                        // same local name also overwrite each other.
                        itemData[fieldName] = field.Value;
                        
                        // Aussi capturer avec le préfixe de namespace
                        var prefix = field.GetPrefixOfNamespace(field.Name.Namespace);
                        // A prefix exists only when one is declared in scope for the element's
                        // namespace. Elements in the default or empty namespace are stored under
                        // their local name only. Example: dc:date is stored under both "date" and
                        // "dc:date".
                        if (!string.IsNullOrEmpty(prefix))
                        {
                            var fullName = $"{prefix}:{fieldName}";
                            itemData[fullName] = field.Value;
                        }
                    }
                    
                    items.Add(itemData);
                }
                
                // Générer un aperçu visuel en HTML
                GenerateStandardRssPreviewHtml(items);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération de l'aperçu RSS standard");
                // Any parse or extraction failure replaces the whole preview with a single alert
                // block.
                PreviewHtml = "<div class='alert alert-danger'>Erreur lors de la génération de l'aperçu</div>";
            }
        }
        
        /// <summary>
        /// Builds a four-column table and assigns it to PreviewHtml in one step at the end. For
        /// each column, GetFieldValue is tried with fixed candidate keys first. The key named in
        /// the corresponding Mapping property is used only when those keys produce nothing.
        /// </summary>
        private void GenerateStandardRssPreviewHtml(List<Dictionary<string, string>> items)
        {
            var html = new System.Text.StringBuilder();
            html.Append("<div class='rss-preview'>");
            
            // En-tête avec info
            html.Append("<div class='alert alert-info mb-3'>");
            html.Append("<i class='bi bi-info-circle'></i> ");
            // The count is the number of dictionaries passed in, which the RSS caller caps at 10.
            html.Append($"Aperçu des {items.Count} premiers articles du flux RSS");
            html.Append("</div>");
            
            // Table
            html.Append("<table class='table table-hover'>");
            html.Append("<thead><tr>");
            html.Append("<th style='width: 30%'>Title</th>");
            html.Append("<th style='width: 40%'>Description</th>");
            html.Append("<th style='width: 15%'>Date</th>");
            html.Append("<th style='width: 15%'>Image</th>");
            html.Append("</tr></thead>");
            
            html.Append("<tbody>");
            foreach (var item in items)
            {
                html.Append("<tr>");
                
                // Title
                var title = GetFieldValue(item, "Title", "title");
                // A null title shows the fallback text. The value is HTML-encoded before being
                // inserted into the cell.
                html.Append($"<td class='fw-bold text-primary'>{System.Web.HttpUtility.HtmlEncode(title ?? "Sans titre")}</td>");
                
                // Description - chercher plusieurs variantes
                var description = GetFieldValue(item, "Description", "description");
                
                // Debug détaillé
                _logger.LogInformation($"Recherche de la description pour l'item '{title}':");
                // Math.Min keeps Substring in range: a description shorter than 50 characters is
                // logged whole, and a null one logs as empty.
                _logger.LogInformation($"  - Valeur trouvée: '{description?.Substring(0, Math.Min(50, description?.Length ?? 0))}'...");
                _logger.LogInformation($"  - Mapping Description: '{Mapping?.Description}'");
                
                // Essayer avec le mapping si pas trouvé
                if (string.IsNullOrEmpty(description) && !string.IsNullOrEmpty(Mapping?.Description))
                {
                    _logger.LogInformation($"  - Tentative avec le mapping: '{Mapping.Description}'");
                    // The mapping key may be a prefixed name such as "dc:description", which works
                    // because items are stored under both plain and prefixed keys.
                    description = GetFieldValue(item, Mapping.Description);
                    _logger.LogInformation($"  - Valeur via mapping: '{description?.Substring(0, Math.Min(50, description?.Length ?? 0))}'...");
                }
                
                _logger.LogInformation($"  - Clés disponibles dans l'item: {string.Join(", ", item.Keys)}");
                // Nettoyer la description des balises HTML potentielles
                if (!string.IsNullOrEmpty(description))
                {
                    // Tags are stripped before truncating, so markup does not count toward the
                    // 150-character limit. Example: 200 characters of text become the first 150
                    // plus "...", 153 in all.
                    description = System.Text.RegularExpressions.Regex.Replace(description, @"<[^>]+>", "");
                    if (description.Length > 150)
                    {
                        description = description.Substring(0, 150) + "...";
                    }
                }
                // Encoding happens after stripping and truncation, so entities created by encoding
                // cannot be cut in half.
                html.Append($"<td class='text-muted small'>{System.Web.HttpUtility.HtmlEncode(description ?? "")}</td>");
                
                // Date - chercher plusieurs variantes
                var pubDate = GetFieldValue(item, "PubDate", "pubDate", "pubdate", "dcdate", "dc:date");
                if (string.IsNullOrEmpty(pubDate) && !string.IsNullOrEmpty(Mapping?.PubDate))
                {
                    pubDate = GetFieldValue(item, Mapping.PubDate);
                }
                
                // TryParse uses the current culture. A value it cannot parse, or a missing one,
                // renders as "-" instead of throwing.
                if (!string.IsNullOrEmpty(pubDate) && DateTime.TryParse(pubDate, out var date))
                {
                    // Shown as day/month/year with 24-hour time.
                    html.Append($"<td class='text-nowrap'>{date:dd/MM/yyyy HH:mm}</td>");
                }
                else
                {
                    html.Append("<td>-</td>");
                }
                
                // Image/Enclosure - chercher plusieurs variantes
                var enclosure = GetFieldValue(item, "Enclosure", "enclosure", "dcenclosure");
                if (string.IsNullOrEmpty(enclosure) && !string.IsNullOrEmpty(Mapping?.Enclosure))
                {
                    enclosure = GetFieldValue(item, Mapping.Enclosure);
                }
                
                // There are three outcomes: a value with the cloud prefix, an absolute well-formed
                // URI, or anything else, which shows "-" just like a missing value.
                if (!string.IsNullOrEmpty(enclosure))
                {
                    // Vérifier si c'est une image du cloud
                    if (enclosure.StartsWith("TVTCloud:"))
                    {
                        // GetFileName keeps the text after the last directory separator. Example:
                        // "TVTCloud:folder/pic.jpg" gives "pic.jpg".
                        var fileName = System.IO.Path.GetFileName(enclosure);
                        html.Append($"<td><span class='badge bg-success'>✓ {System.Web.HttpUtility.HtmlEncode(fileName)}</span></td>");
                    }
                    else if (Uri.IsWellFormedUriString(enclosure, UriKind.Absolute))
                    {
                        // External images get only a generic badge. The URI itself is not written
                        // into the table.
                        html.Append("<td><span class='badge bg-secondary'>Image externe</span></td>");
                    }
                    else
                    {
                        html.Append("<td>-</td>");
                    }
                }
                else
                {
                    html.Append("<td>-</td>");
                }
                
                html.Append("</tr>");
            }
            html.Append("</tbody>");
            
            html.Append("</table>");
            html.Append("</div>");
            
            // Assigned once at the end, so bindings never see a half-built table.
            PreviewHtml = html.ToString();
        }
        
        
        /// <summary>
        /// Returns HTML instead of setting PreviewHtml. It shows the first item found in RSS 2.0
        /// channel/item, then RSS 1.0 item, then the Items/Item layout, then Atom entry. When none
        /// matches, it dumps the document tree down to depth 3.
        /// </summary>
        private string GenerateSourceXmlHtml(string xmlData)
        {
            // Génère un aperçu de la structure XML source
            try
            {
                var doc = System.Xml.Linq.XDocument.Parse(xmlData);
                var html = new System.Text.StringBuilder();
                
                html.Append("<div class='alert alert-info'>Structure XML source du flux</div>");
                html.Append("<div style='font-family: monospace; background: #f5f5f5; padding: 1rem; max-height: 400px; overflow-y: auto;'>");
                
                // Trouver le premier item pour montrer la structure
                System.Xml.Linq.XElement firstItem = null;
                // Label for the item wrapper. It stays "item" for both RSS branches.
                string containerName = "item";
                
                // Pour RSS - chercher dans channel
                firstItem = doc.Root?.Element("channel")?.Element("item");
                
                // Pour RSS 1.0 (RDF) - chercher directement
                if (firstItem == null)
                {
                    // Uses the namespace bound to the "rss" prefix on the root if declared,
                    // otherwise the standard RSS 1.0 namespace.
                    var rss10Ns = doc.Root?.GetNamespaceOfPrefix("rss") ?? 
                                  System.Xml.Linq.XNamespace.Get("http://purl.org/rss/1.0/");
                    firstItem = doc.Root?.Elements(rss10Ns + "item")?.FirstOrDefault();
                }
                
                // Pour format personnalisé TVTools
                if (firstItem == null)
                {
                    firstItem = doc.Root?.Element("Items")?.Element("Item");
                    // Set in this branch even if the lookup failed. In that case the Atom branch
                    // below overwrites it with "entry".
                    containerName = "Item";
                }
                
                // Pour Atom - chercher entry
                if (firstItem == null)
                {
                    var atomNs = System.Xml.Linq.XNamespace.Get("http://www.w3.org/2005/Atom");
                    firstItem = doc.Root?.Elements(atomNs + "entry")?.FirstOrDefault();
                    containerName = "entry";
                }
                
                // When every lookup fails, containerName is unused and the tree dump is shown
                // instead.
                if (firstItem != null)
                {
                    html.Append($"<strong>&lt;{containerName}&gt;</strong><br/>");
                    
                    // Afficher tous les éléments de l'item
                    foreach (var field in firstItem.Elements())
                    {
                        // Prefixed names are shown as written in the document. Default-namespace
                        // elements show their local name only.
                        var prefix = field.GetPrefixOfNamespace(field.Name.Namespace);
                        var fieldName = !string.IsNullOrEmpty(prefix) ? 
                                       $"{prefix}:{field.Name.LocalName}" : 
                                       field.Name.LocalName;
                        
                        var value = field.Value?.Trim();
                        // Values are trimmed, then cut to 100 characters plus "...".
                        if (value?.Length > 100)
                            value = value.Substring(0, 100) + "...";
                        
                        html.Append($"&nbsp;&nbsp;<span style='color: #0066cc;'>&lt;{fieldName}&gt;</span>");
                        // Element values and attribute values are HTML-encoded, while tag names
                        // are written with escaped angle brackets.
                        html.Append($"<span style='color: #666;'>{System.Web.HttpUtility.HtmlEncode(value)}</span>");
                        html.Append($"<span style='color: #0066cc;'>&lt;/{fieldName}&gt;</span><br/>");
                        
                        // Attributs si présents
                        foreach (var attr in field.Attributes())
                        {
                            // Attributes are listed after the element line, using local names
                            // only.
                            html.Append($"&nbsp;&nbsp;&nbsp;&nbsp;<span style='color: #008000;'>@{attr.Name.LocalName}=\"{System.Web.HttpUtility.HtmlEncode(attr.Value)}\"</span><br/>");
                        }
                    }
                    html.Append($"<strong>&lt;/{containerName}&gt;</strong>");
                }
                else
                {
                    // Montrer la structure du XML même si pas de Items
                    html.Append("<strong>Structure du document :</strong><br/>");
                    // The dump starts at the root with level 0.
                    RenderXmlNode(doc.Root, html, 0);
                }
                
                html.Append("</div>");
                return html.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération du HTML de structure");
                // Returns an alert fragment instead of throwing, so callers can insert the result
                // directly.
                return "<div class='alert alert-danger'>Erreur lors de l'affichage de la structure XML</div>";
            }
        }
        
        /// <summary>
        /// Renders one element and, recursively, its children as escaped-markup lines. A leaf with
        /// text shows its value inline. Any other element opens a new line for its children, then
        /// repeats its indent before the closing tag.
        /// </summary>
        private void RenderXmlNode(System.Xml.Linq.XElement element, System.Text.StringBuilder html, int level)
        {
            // Levels 0 to 3 are printed. Example: a great-great-grandchild of the root is at level
            // 4 and is silently omitted, along with everything below it.
            if (element == null || level > 3) return; // Limiter la profondeur
            
            // Produces two &nbsp; per level. For example, level 2 gives four.
            var indent = new string('&', level * 2).Replace("&", "&nbsp;");
            var nodeName = element.Name.LocalName;
            
            // Only the local name is shown, so prefixes are dropped in this dump.
            html.Append($"{indent}<span style='color: #0066cc;'>&lt;{nodeName}</span>");
            
            // Attributs
            foreach (var attr in element.Attributes())
            {
                html.Append($" <span style='color: #008000;'>{attr.Name.LocalName}=\"{System.Web.HttpUtility.HtmlEncode(attr.Value)}\"</span>");
            }
            
            html.Append("<span style='color: #0066cc;'>&gt;</span>");
            
            // Valeur ou enfants
            if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value))
            {
                var value = element.Value.Trim();
                // Inline values are cut to 50 characters plus "...".
                if (value.Length > 50)
                    value = value.Substring(0, 50) + "...";
                html.Append($"<span style='color: #666;'>{System.Web.HttpUtility.HtmlEncode(value)}</span>");
            }
            else
            {
                // Elements with children, or with only blank text, take this branch. An empty leaf
                // therefore prints its opening tag, a line break and its closing tag.
                html.Append("<br/>");
                // Enfants
                foreach (var child in element.Elements())
                {
                    RenderXmlNode(child, html, level + 1);
                }
                // Repeating the indent aligns the closing tag with the opening tag after the
                // children's lines.
                html.Append($"{indent}");
            }
            
            html.Append($"<span style='color: #0066cc;'>&lt;/{nodeName}&gt;</span><br/>");
        }
        
        // Méthode pour rafraîchir l'aperçu après application du mapping
        private async Task RefreshPreview()
        {
            // Does nothing unless a temporary record set exists. The notification makes listeners
            // reload that record set, and the message it sets contains icon markup.
            try
            {
                // Si on a un RecordSetId temporaire (mapping déjà appliqué)
                if (TemporaryRecordSetId.HasValue)
                {
                    _logger.LogInformation($"Rafraîchissement de l'aperçu pour RecordSet {TemporaryRecordSetId.Value}");
                    
                    // Éviter les appels multiples
                    if (_isUpdatingPreview)
                    {
                        // A second call that arrives while an earlier one is awaiting the
                        // dispatcher returns here without notifying.
                        _logger.LogInformation("Mise à jour de la preview déjà en cours, on skip");
                        return;
                    }
                    
                    // The flag is raised before the await so overlapping calls see it. The inner
                    // finally clears it even when the notification throws.
                    _isUpdatingPreview = true;
                    try
                    {
                
                        _logger.LogInformation($"RefreshPreview: Rafraîchissement pour RecordSetId = {TemporaryRecordSetId.Value}");
                        
                        // Forcer le rechargement de l'aperçu avec le nouveau RecordSetId
                        if (InvokeAsync != null)
                        {
                            await InvokeAsync(async () =>
                            {
                                OnPropertyChanged(nameof(TemporaryRecordSetId));
                                StateHasChanged?.Invoke();
                            });
                        }
                        else
                        {
                            OnPropertyChanged(nameof(TemporaryRecordSetId));
                        }
                        
                        Message = "<i class='bi bi-check-circle text-success'></i> Mapping appliqué et aperçu mis à jour";
                        // MessageType pairs with Message so the view can pick a style.
                        MessageType = "success";
                    }
                    finally
                    {
                        _isUpdatingPreview = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors du rafraîchissement de l'aperçu");
                // The flag is cleared here too, so an error cannot leave later refreshes
                // permanently blocked.
                _isUpdatingPreview = false;
            }
        }
        
        /// <summary>
        /// Loads no data itself. It raises the TemporaryRecordSetId change, and a re-render when a
        /// dispatcher is set, so listeners reload from the cache. Then it enables saving.
        /// </summary>
        private async Task GeneratePreviewFromCache()
        {
            try
            {
                // Met seulement à jour l'affichage via le TemporaryRecordSetId
                if (!TemporaryRecordSetId.HasValue)
                {
                    _logger.LogWarning("GeneratePreviewFromCache: Pas de RecordSetId temporaire");
                    // With no record set id it only logs, leaving Message and CanSave unchanged.
                    return;
                }
                
                _logger.LogInformation($"GeneratePreviewFromCache: Génération de la preview depuis le cache pour RecordSet {TemporaryRecordSetId.Value}");
                
                // Forcer un refresh pour que le ContainerConfig reload les données
                if (InvokeAsync != null)
                {
                    await InvokeAsync(async () =>
                    {
                        OnPropertyChanged(nameof(TemporaryRecordSetId));
                        StateHasChanged?.Invoke();
                    });
                }
                else
                {
                    OnPropertyChanged(nameof(TemporaryRecordSetId));
                }
                
                // Reached only after the notification completes. If the notification throws, the
                // catch below sets an error message and leaves CanSave as it was.
                CanSave = true;
                Message = "Preview générée depuis le cache";
                MessageType = "success";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la génération de la preview depuis le cache");
                // The error is shown with the raw exception text and MessageType "error".
                Message = $"Erreur : {ex.Message}";
                MessageType = "error";
            }
        }
    }
}
