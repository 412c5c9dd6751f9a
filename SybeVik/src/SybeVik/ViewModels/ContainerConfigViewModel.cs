using System.ComponentModel;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;

namespace SybeVik.ViewModels;

public partial class ContainerConfigViewModel : INotifyPropertyChanged, IDisposable
{
    private async Task LoadSourceAsync()
    {
        try
        {
            IsLoading = true;
            Message = string.Empty;

            // En mode édition, conserver les champs existants jusqu'à la confirmation
            // Ne pas vider AvailableFields pour éviter "No available fields to map"
            if (!EditingRecordSetId.HasValue || AvailableFields == null || !AvailableFields.Any())
            {
                AvailableFields?.Clear();
                _logger.LogInformation("[LOAD_SOURCE] AvailableFields vidés car mode création ou pas de champs existants");
            }
            else
            {
                _logger.LogInformation("[LOAD_SOURCE] Conservation des {Count} AvailableFields existants en mode édition", AvailableFields.Count);
            }

            XmlStructureHtml = string.Empty;
            PreviewHtml = string.Empty;
            ShowXmlTree = false;

            // IMPORTANT: Réinitialiser l'état du mapping quand on charge une nouvelle URL
            // SAUF si on est en mode édition avec un mapping déjà configuré
            if (!EditingRecordSetId.HasValue || !_hasMappingConfigured)
            {
                ShowFieldSelection = false;
                ShowMapping = false;
                _logger.LogInformation("[LOAD_SOURCE] Interface mapping masquée car mode création ou pas de mapping");
            }
            else
            {
                _logger.LogInformation("[LOAD_SOURCE] Conservation de l'interface mapping en mode édition");
            }
            CanSaveDirectly = false;
            IsStandardRss = false;
            // Cleared so that no id from a previous URL survives. Both branches below assign it
            // again before any .Value read.
            TemporaryRecordSetId = null; // Réinitialiser aussi l'ID du RecordSet

            // IMPORTANT: En mode création, s'assurer que le titre est bien vide
            // car l'utilisateur doit saisir un nouveau titre pour chaque flux différent
            if (!EditingRecordSetId.HasValue && !string.IsNullOrWhiteSpace(RecordSetTitle))
            {
                _logger.LogInformation("Mode création : réinitialisation du titre précédent '{PreviousTitle}' avant de charger la nouvelle URL", RecordSetTitle);
                RecordSetTitle = "";
            }

            // Utiliser le service de cache pour créer ou récupérer un RecordSet temporaire
            if (EditingRecordSetId.HasValue)
            {
                _logger.LogInformation("Mode édition : Utilisation du RecordSet existant {RecordSetId}", EditingRecordSetId.Value);
                TemporaryRecordSetId = EditingRecordSetId.Value;
                _isWorkingWithExistingRecordSet = true;
                Message = "<i class='bi bi-info-circle text-info'></i> Mode édition : mise à jour du RecordSet existant...";

                // En mode édition, TOUJOURS charger le mapping depuis la base de données
                // car EditingRecordSetId a déjà l'ID du RecordSet à éditer
                _isLoadingMapping = true;
                _logger.LogInformation("[PIPELINE] Mode édition - Chargement du mapping pour RecordSet {RecordSetId}", EditingRecordSetId.Value);

                // Charger le mapping depuis la base de données AVANT de charger les données sources
                var hasMapping = await LoadMappingConfiguration(EditingRecordSetId.Value);

                _isLoadingMapping = false;
                // A mapping counts as configured only when it loaded and is valid. A stored but
                // invalid mapping leaves the flag false.
                _hasMappingConfigured = hasMapping && Mapping.IsValid;
                _logger.LogInformation("[PIPELINE] Mapping chargé: {Success}, IsValid: {IsValid}, hasMappingConfigured: {HasMapping}",
                    hasMapping, Mapping.IsValid, _hasMappingConfigured);
            }
            else
            {
                // Créer un RecordSet temporaire pour tester le flux
                var newRecordSetId = await _cacheService.CreateTemporaryRecordSetAsync(SourcePath, SourceType, null);
                TemporaryRecordSetId = newRecordSetId;

                // Vérifier si un RecordSet existe déjà pour cette URL
                var existingRecordSetId = await _cleanupService.GetExistingRecordSetIdAsync(SourcePath);
                // The record set counts as existing only when the id the cache service just
                // returned equals the one already registered for this URL. Any other result is
                // handled as a new feed with no mapping.
                if (existingRecordSetId.HasValue && existingRecordSetId.Value == TemporaryRecordSetId.Value)
                {
                    _logger.LogInformation("RecordSet existant utilisé : {RecordSetId} pour l'URL {Url}",
                        existingRecordSetId.Value, SourcePath);
                    _isWorkingWithExistingRecordSet = true;
                    Message = "<i class='bi bi-info-circle text-info'></i> Flux existant détecté, mise à jour des données...";

                    // Charger le mapping existant AVANT de charger les données sources
                    _isLoadingMapping = true;
                    _logger.LogInformation("[PIPELINE] RecordSet existant - Chargement du mapping pour RecordSet {RecordSetId}", existingRecordSetId.Value);
                    var hasMapping = await LoadMappingConfiguration(existingRecordSetId.Value);
                    _isLoadingMapping = false;
                    _hasMappingConfigured = hasMapping && Mapping.IsValid;
                    _logger.LogInformation("[PIPELINE] Mapping chargé pour RecordSet existant: {Success}, IsValid: {IsValid}",
                        hasMapping, Mapping.IsValid);
                    _logger.LogInformation("RecordSet existant utilisé: {RecordSetId}", existingRecordSetId.Value);
                }
                else
                {
                    _logger.LogInformation("Nouveau RecordSet créé : {RecordSetId} pour l'URL {Url}",
                        TemporaryRecordSetId.Value, SourcePath);
                    _isWorkingWithExistingRecordSet = false;
                    Message = "<i class='bi bi-hourglass-split text-warning'></i> Nouveau flux, téléchargement des données...";
                    _hasMappingConfigured = false; // Nouveau flux = pas de mapping
                }
            }

            MessageType = "info";
            OnPropertyChanged(nameof(Message));

            // Télécharger les données (depuis le cache si c'est un flux existant)
            // ⚠️ Mode édition/existant = utiliser le cache local
            if (_isWorkingWithExistingRecordSet && TemporaryRecordSetId.HasValue)
            {
                _logger.LogInformation("Mode édition/existant : tentative de chargement depuis le cache pour RecordSet {RecordSetId}", TemporaryRecordSetId.Value);
                var cachedSource = await _encodingAwareDownloadService.GetCachedSourceAsync(TemporaryRecordSetId.Value);
                // Whitespace-only cache content counts as no cache and triggers a fresh download
                // from SourcePath.
                if (!string.IsNullOrWhiteSpace(cachedSource))
                {
                    _currentSourceData = cachedSource;
                    _logger.LogInformation("Source XML chargé depuis le cache, length: {Length}", _currentSourceData?.Length ?? 0);
                }
                else
                {
                    _logger.LogInformation("Pas de cache trouvé, téléchargement depuis la source");
                    _currentSourceData = await LoadDataFromSource(SourcePath);
                    _logger.LogInformation("Original XML downloaded, length: {Length}", _currentSourceData?.Length ?? 0);
                }
            }
            else
            {
                // Nouveau flux = téléchargement normal
                _currentSourceData = await LoadDataFromSource(SourcePath);
                _logger.LogInformation("Original XML downloaded, length: {Length}", _currentSourceData?.Length ?? 0);
            }

            // Vérifier si les données sont compressées gzip (par signature binaire)
            // Sécuriser l'accès par index
            bool isGzipData = false;
            // Needs at least two chars, so the index reads below can never go out of range. Null,
            // empty or one-char data counts as not gzip.
            if (!string.IsNullOrEmpty(_currentSourceData) && _currentSourceData.Length >= 2)
            {
                // Only the low byte of each UTF-16 char is compared with the gzip signature 0x1f
                // 0x8b, so this holds only when the bytes were decoded one char per byte. When it
                // matches, the HTML check below is skipped.
                byte first = (byte)_currentSourceData[0];
                byte second = (byte)_currentSourceData[1];
                isGzipData = first == 0x1f && second == 0x8b;
            }

            // Si ce n'est pas du gzip et que c'est une page HTML, diagnostiquer
            if (!isGzipData && !string.IsNullOrEmpty(_currentSourceData))
            {
                if (_currentSourceData.TrimStart().StartsWith("<html", StringComparison.OrdinalIgnoreCase) ||
                    _currentSourceData.TrimStart().StartsWith("<!DOCTYPE html", StringComparison.OrdinalIgnoreCase))
                {
                    _logger.LogError("Page HTML d'erreur reçue au lieu d'un flux RSS");

                    // Afficher un message d'erreur explicite
                    Message = "<i class='bi bi-exclamation-triangle text-danger'></i> <strong>Erreur : L'URL retourne une page HTML au lieu d'un flux RSS.</strong><br/>" +
                            "Causes possibles :<br/>" +
                            "• L'URL est incorrecte ou a changé<br/>" +
                            "• Le serveur nécessite une authentification<br/>" +
                            "• Un pare-feu ou proxy bloque l'accès<br/>" +
                            "• Le serveur détecte et bloque les requêtes automatisées";
                    MessageType = "error";

                    // Afficher le contenu HTML dans XmlStructureHtml pour diagnostic
                    ShowXmlTree = true;
                    // Caps the diagnostic preview at 500 chars: a 1,200-char page shows its first
                    // 500 chars followed by "...". The text is HTML-encoded because it is placed
                    // inside markup.
                    var htmlPreview = _currentSourceData.Length > 500 ? _currentSourceData.Substring(0, 500) + "..." : _currentSourceData;
                    XmlStructureHtml = $"<div class='alert alert-danger'><h5>Contenu HTML reçu :</h5><pre>{System.Web.HttpUtility.HtmlEncode(htmlPreview)}</pre></div>";

                    // Extraire le message d'erreur du serveur si disponible
                    var titleMatch = System.Text.RegularExpressions.Regex.Match(_currentSourceData, @"<title>([^<]+)</title>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (titleMatch.Success)
                    {
                        Message += $"<br/><br/><strong>Message du serveur :</strong> {System.Web.HttpUtility.HtmlEncode(titleMatch.Groups[1].Value)}";
                    }

                    // Extraire l'ID de support si présent (pour les sessions EPG)
                    var supportIdMatch = System.Text.RegularExpressions.Regex.Match(_currentSourceData, @"support ID[^<]*:\s*<?\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (supportIdMatch.Success)
                    {
                        Message += $"<br/><strong>ID de support :</strong> {supportIdMatch.Groups[1].Value}";
                    }

                    OnPropertyChanged(nameof(Message));
                    OnPropertyChanged(nameof(MessageType));
                    OnPropertyChanged(nameof(ShowXmlTree));
                    OnPropertyChanged(nameof(XmlStructureHtml));
                    // Stops before anything is cached or processed, so an HTML error page never
                    // reaches the record set cache.
                    return;
                }
            }

            // Afficher l'encoding détecté
            if (SourceEncoding != "AUTO")
            {
                Message += $"<br/><i class='bi bi-info-circle text-info'></i> Encoding détecté dans le XML : <strong>{SourceEncoding}</strong>";
                MessageType = "info";
                OnPropertyChanged(nameof(Message));
                OnPropertyChanged(nameof(MessageType));
            }

            _logger.LogInformation("[PIPELINE] État du mapping AVANT traitement RSS:");
            _logger.LogInformation("[PIPELINE] - hasMappingConfigured: {Has}", _hasMappingConfigured);
            _logger.LogInformation("[PIPELINE] - Mapping.IsValid: {Valid}", Mapping?.IsValid);
            _logger.LogInformation("[PIPELINE] - Mapping.Title: '{Title}'", Mapping?.Title);
            _logger.LogInformation("[PIPELINE] - Mapping.Description: '{Desc}'", Mapping?.Description);

            // Sauvegarder les données dans le cache du RecordSet
            if (!string.IsNullOrEmpty(_currentSourceData))
            {
                // IMPORTANT: Utiliser SaveToRecordSetCacheAsync qui écrit aussi le header.xml
                var saveSuccess = await _encodingAwareDownloadService.SaveToRecordSetCacheAsync(
                    TemporaryRecordSetId.Value,
                    _currentSourceData,
                    SourceEncoding
                );

                if (!saveSuccess)
                {
                    _logger.LogError("Impossible de sauvegarder les données dans le cache");
                    Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : Impossible de sauvegarder dans le cache";
                    MessageType = "error";
                    return;
                }

                _logger.LogInformation("Données sauvegardées dans le cache avec encoding {Encoding}", SourceEncoding);

                // Charger le mapping depuis la DB AVANT le traitement RSS
                // pour éviter que CreateDefaultMapping() utilise ses hardcoded fields
                if (TemporaryRecordSetId.HasValue && (EditingRecordSetId.HasValue || _isWorkingWithExistingRecordSet))
                {
                    _logger.LogInformation("[PIPELINE FIX] Chargement du mapping AVANT traitement RSS");
                    // In edit mode EditingRecordSetId equals TemporaryRecordSetId (set above), so
                    // both choices name the same record set.
                    var recordSetIdToUse = EditingRecordSetId ?? TemporaryRecordSetId.Value;
                    _isLoadingMapping = true;
                    var mappingLoaded = await LoadMappingConfiguration(recordSetIdToUse);
                    _isLoadingMapping = false;
                    if (mappingLoaded)
                    {
                        // Unlike the earlier loads, this sets the flag on load success alone,
                        // without checking Mapping.IsValid. A failed load leaves the earlier value
                        // of _hasMappingConfigured as it was.
                        _hasMappingConfigured = true;
                        _logger.LogInformation("[PIPELINE FIX] Mapping chargé avec succès: Title='{Title}', Description='{Desc}'",
                            Mapping?.Title, Mapping?.Description);
                    }
                }

                if (_rssOrchestrator == null)
                {
                    _logger.LogError("IRssOrchestrator n'est pas injecté - utilisation de l'ancien système");
                    Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Service RSS non disponible";
                    MessageType = "error";
                    return;
                }
                
                // Vérifier d'abord si les métadonnées existent
                var recordSetId = EditingRecordSetId ?? TemporaryRecordSetId.Value;
                // The presence of this file alone picks the path. With a record set id of 42 it is
                // checked at <_mediaPath>/misc/cache/rss/42/metadata.json. If it is present the
                // feed is refreshed, otherwise it is processed as new.
                var cachePath = Path.Combine(_mediaPath, "misc", "cache", "rss", recordSetId.ToString());
                var metadataPath = Path.Combine(cachePath, "metadata.json");
                bool metadataExists = File.Exists(metadataPath);

                _logger.LogInformation("[METADATA_CHECK] RecordSet {RecordSetId}", recordSetId);
                _logger.LogInformation("[METADATA_CHECK] CachePath: {CachePath}", cachePath);
                _logger.LogInformation("[METADATA_CHECK] MetadataPath: {MetadataPath}", metadataPath);
                _logger.LogInformation("[METADATA_CHECK] Metadata.json existe: {Exists}", metadataExists);
                _logger.LogInformation("[METADATA_CHECK] EditingRecordSetId.HasValue: {HasValue}", EditingRecordSetId.HasValue);

                RssProcessingResult result;

                if (metadataExists)
                {
                    // Utiliser la méthode Refresh pour les flux avec métadonnées
                    _logger.LogInformation("[PROCESSING_PATH] Métadonnées existantes - utilisation de RefreshRssFeedAsync pour RecordSet {RecordSetId}", recordSetId);
                    // A refresh keeps the stored mapping, and MaxItems comes from the processing
                    // configuration.
                    var refreshOptions = new RefreshOptions
                    {
                        PreserveMapping = true,
                        MaxItems = _processingConfig.MaxItemsPerFeed,
                        // CRITIQUE: Activer la préservation des fichiers récents pour éviter la perte de données
                        PreserveRecentFiles = true
                    };
                    // Refresh is keyed by record set id only. The URL is not passed on this path.
                    result = await _rssOrchestrator.RefreshRssFeedAsync(recordSetId, refreshOptions);
                }
                else
                {
                    // Première création - utiliser ProcessRssFeedAsync
                    _logger.LogInformation("[PROCESSING_PATH] Aucune métadonnée - utilisation de ProcessRssFeedAsync pour RecordSet {RecordSetId}", recordSetId);

                    _logger.LogInformation("[PROCESSING_PATH] Creating ProcessRssFeedAsync request with URL: {Url}, Mode: {Mode}", SourcePath, ProcessingMode.New);
                    var request = new RssProcessingRequest
                    {
                        Url = SourcePath,
                        ExistingRecordSetId = recordSetId,
                        Mode = ProcessingMode.New,
                        Mapping = (Mapping != null && Mapping.IsValid == true) ? Mapping : null,
                        MaxItems = _processingConfig.MaxItemsPerFeed, // De appsettings.json pour le test statique
                        // CRITIQUE: Activer la préservation des fichiers récents pour éviter la perte de données
                        PreserveRecentFiles = true
                    };

                    _logger.LogInformation("[PROCESSING_PATH] Calling ProcessRssFeedAsync...");
                    result = await _rssOrchestrator.ProcessRssFeedAsync(request);
                    _logger.LogInformation("[PROCESSING_PATH] ProcessRssFeedAsync returned: Success={Success}, Message={Message}", result.Success, result.Message);
                }
                
                if (result.Success)
                {
                    _logger.LogInformation("RSS processing succeeded: {Message}", result.Message);

                    // Plus besoin de charger depuis le fichier, les données sont déjà en cache
                    _logger.LogInformation("[PIPELINE] Traitement RSS terminé - métadonnées et recordset.xml créés");
                }
                else
                {
                    // All errors are joined with ", " into a single log entry and a single user
                    // message.
                    _logger.LogError("RSS processing failed: {Errors}", string.Join(", ", result.Errors));
                    Message = $"<i class='bi bi-exclamation-triangle text-danger'></i> Erreur de transformation : {string.Join(", ", result.Errors)}";
                    MessageType = "error";
                    return;
                }
            }
            else
            {
                _logger.LogError("Aucune donnée source à traiter");
                Message = $"<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : Aucune donnée source à traiter";
                MessageType = "error";
                return;
            }

            // Analyser la structure
            if (SourceType == "xml")
            {
                // Mode XML : l'utilisateur a choisi XML, ne pas détecter RSS
                _logger.LogInformation("Mode XML sélectionné par l'utilisateur, analyse comme XML");
                await AnalyzeAsXml(_currentSourceData);
            }
            else if (SourceType == "rss")
            {
                // IMPORTANT: D'abord vérifier si c'est un flux standard RSS
                IsStandardRss = await CheckIfStandardRss(_currentSourceData);

                // Standard feeds allow saving directly and use the cached preview. Mapping is
                // offered only when extra fields exist.
                if (IsStandardRss)
                {
                    // Flux RSS standard : Title et Description existent
                    // PROPOSER le mapping mais autoriser la sauvegarde directe
                    Message = "<i class='bi bi-check-circle text-success'></i> <strong>Flux RSS standard détecté !</strong> Les champs Title et Description sont présents.";
                    MessageType = "success";
                    CanSaveDirectly = true;  // Autoriser la sauvegarde directe
                    UsesCachedPreview = true; // Utiliser le cache pour éviter HttpRequestException dans l'aperçu
                    CanSave = true;  // Activer le bouton pour les flux standards

                    // Afficher aussi le flux original
                    ShowXmlTree = true;
                    XmlStructureHtml = GenerateSourceXmlHtml(_currentSourceData);

                    // Un flux RSS peut avoir Title et Description standard MAIS aussi des champs supplémentaires
                    // Dans ce cas, on PROPOSE le mapping mais on AUTORISE la sauvegarde directe
                    var hasNonStandardFields = await CheckIfHasNonStandardFields(_currentSourceData);

                    if (hasNonStandardFields)
                    {
                        // Flux RSS avec champs supplémentaires : proposer le mapping
                        _logger.LogInformation("Flux RSS standard avec champs supplémentaires détectés - activation du mapping optionnel");
                        await AnalyzeAsRss(_currentSourceData);
                        ShowMapping = true;
                        ShowFieldSelection = true;

                        // IMPORTANT : Ne PAS générer de SessionId pour les flux RSS standards avec champs supplémentaires
                        // L'aperçu doit être calculé depuis le serveur (cache) pour refléter les préférences utilisateur
                        SessionId = null; // Réinitialise le SessionId pour forcer l'utilisation du cache
                    }

                    _logger.LogInformation("Standard RSS detected for RecordSet: {RecordSetId}", TemporaryRecordSetId.Value);

                    // Extraire le vrai titre du flux RSS pour l'utiliser comme titre par défaut
                    // MAIS seulement si aucun titre n'est déjà défini (mode création avec URL saisie manuellement)
                    if (!_isWorkingWithExistingRecordSet || string.IsNullOrWhiteSpace(RecordSetTitle))
                    {
                        try
                        {
                            // Malformed XML makes Parse throw. The catch below turns that into the
                            // file-name fallback instead of failing the whole load.
                            var doc = System.Xml.Linq.XDocument.Parse(_currentSourceData);
                            // Element names here have no namespace, so only an un-namespaced
                            // root/channel/title matches. A namespaced channel gives null and
                            // falls through to SourceInfo.Title.
                            var channelTitle = doc.Root?.Element("channel")?.Element("title")?.Value;

                            // Utiliser le titre du channel RSS comme titre par défaut
                            if (!string.IsNullOrEmpty(channelTitle))
                            {
                                RecordSetTitle = channelTitle;
                            }
                            else if (SourceInfo?.Title != null)
                            {
                                // Only null is tested here, so an empty SourceInfo.Title is used
                                // as it is.
                                RecordSetTitle = SourceInfo.Title;
                            }
                            else
                            {
                                // Fallback final si aucun titre trouvé
                                RecordSetTitle = "Flux RSS - " + Path.GetFileNameWithoutExtension(SourcePath);
                            }
                        }
                        catch
                        {
                            // En cas d'erreur de parsing, utiliser un fallback
                            RecordSetTitle = "Flux RSS - " + Path.GetFileNameWithoutExtension(SourcePath);
                        }
                    }
                    else
                    {
                        _logger.LogInformation("Titre existant préservé: {Title}", RecordSetTitle);
                    }

                    // Sauvegarder le titre si on a obtenu un nouveau titre valide
                    if (!string.IsNullOrWhiteSpace(RecordSetTitle))
                    {
                        // Sauvegarder au cache et en base de données via le service cache (sans toucher au compteur d'erreurs)
                        if (TemporaryRecordSetId.HasValue)
                        {
                            // Saved through the cache service under the temporary id, which in
                            // edit mode is the edited record set.
                            await _cacheService.UpdateRecordSetTitleAsync(TemporaryRecordSetId.Value, RecordSetTitle);
                            _logger.LogInformation("Titre sauvegardé pour le flux RSS standard: {Title}", RecordSetTitle);
                        }
                    }

                    // Générer l'aperçu depuis le flux standard
                    await GeneratePreviewFromStandardRss();
                }
                else
                {
                    // Flux RSS non standard : Title ou Description manquant
                    _logger.LogInformation("Flux RSS non standard détecté, analyse en mode RSS pour mapping");

                    // Vérifier si un mapping existe déjà
                    if (_hasMappingConfigured)
                    {
                        // Flux déjà configuré : appliquer le mapping existant
                        _logger.LogInformation("[PIPELINE] Flux non-standard avec mapping configuré détecté");
                        _logger.LogInformation("[PIPELINE] Mapping actuel: Title='{Title}', Description='{Desc}'", Mapping?.Title, Mapping?.Description);

                        Message = "<i class='bi bi-arrow-repeat'></i> Application du mapping configuré...";
                        MessageType = "info";
                        OnPropertyChanged(nameof(Message));
                        OnPropertyChanged(nameof(MessageType));

                        // Appliquer le mapping depuis le cache XML
                        await ApplyMappingFromCache();

                        // Afficher message de succès
                        Message = "<i class='bi bi-check-circle text-success'></i> Mapping appliqué avec succès";
                        MessageType = "success";
                        OnPropertyChanged(nameof(Message));
                        OnPropertyChanged(nameof(MessageType));

                        // Charger les champs disponibles AVANT de générer l'aperçu
                        _logger.LogInformation("[PIPELINE] Analyse du flux RSS pour charger les champs disponibles");
                        await AnalyzeAsRss(_currentSourceData);

                        // Générer l'aperçu directement depuis le cache avec le mapping appliqué
                        await GeneratePreviewFromCache();
                    }
                    else
                    {
                        // Flux non configuré : essayer de détecter automatiquement (Dublin Core)
                        _logger.LogInformation("[PIPELINE] Flux non-standard SANS mapping configuré - Détection automatique");
                        _logger.LogInformation("[PIPELINE] Vérification avant détection: Mapping existant = {HasMapping}, " +
                            "Mapping.IsValid = {IsValid}, _hasMappingConfigured = {HasConfigured}",
                            Mapping != null ? "OUI" : "NON", Mapping?.IsValid, _hasMappingConfigured);

                        // Seulement tenter la détection si pas déjà configuré
                        if (Mapping == null || Mapping.IsValid != true)
                        {
                            // Essayer de détecter automatiquement le mapping optimal (Dublin Core)
                            var detectedMapping = DetectOptimalMapping(_currentSourceData);
                            if (detectedMapping != null && detectedMapping.IsValid)
                            {
                                _logger.LogInformation("[DUBLIN CORE] Mapping détecté automatiquement avec succès");
                                Mapping = detectedMapping;
                                _hasMappingConfigured = true;

                                // Sauvegarder la configuration détectée
                                if (TemporaryRecordSetId.HasValue)
                                {
                                    // The detected mapping is saved before it is applied from the
                                    // cache, so the stored configuration and the applied one are
                                    // the same.
                                    await SaveMappingConfiguration(TemporaryRecordSetId.Value);
                                }

                                // Appliquer le mapping détecté depuis le cache
                                await ApplyMappingFromCache();

                                Message = "<i class='bi bi-check-circle text-success'></i> Mapping Dublin Core détecté et appliqué automatiquement";
                                MessageType = "success";
                                OnPropertyChanged(nameof(Message));
                                OnPropertyChanged(nameof(MessageType));

                                // Analyser en mode RSS pour charger les champs disponibles ET activer l'interface
                                await AnalyzeAsRss(_currentSourceData);
                                ShowMapping = true;
                                ShowFieldSelection = true;
                                _logger.LogInformation("Activation de l'affichage du mapping pour flux avec Dublin Core");

                                // Re-vérifier si c'est maintenant un flux standard avec le mapping appliqué
                                if (SourceType == "rss")
                                {
                                    // The check is repeated after the detected mapping is applied,
                                    // because the earlier check found the feed non-standard. Only
                                    // a positive result changes CanSaveDirectly.
                                    IsStandardRss = await CheckIfStandardRss(_currentSourceData);
                                    if (IsStandardRss)
                                    {
                                        CanSaveDirectly = true;  // Autoriser la sauvegarde directe
                                        _logger.LogInformation("Standard RSS detected (with Dublin Core) for RecordSet: {RecordSetId}", TemporaryRecordSetId.Value);
                                    }
                                }

                                // FORCER le rafraîchissement de l'aperçu après application du mapping
                                // IMPORTANT : Réinitialiser le SessionId pour utiliser le cache
                                SessionId = null;
                                _logger.LogInformation("SessionId réinitialisé pour utiliser le cache");
                                
                                await GeneratePreviewFromCache();
                                // Ends the method on success, so the manual-configuration fallback
                                // below runs only when detection found no valid mapping.
                                return;
                            }
                        }
                        else
                        {
                            // Mapping existant - le forcer
                            _logger.LogInformation("[PIPELINE] Utilisation du mapping existant: Title='{Title}', Description='{Desc}'",
                                Mapping.Title, Mapping.Description);
                            _hasMappingConfigured = true;

                            // Appliquer le mapping existant depuis le cache
                            await ApplyMappingFromCache();

                            Message = "<i class='bi bi-check-circle text-success'></i> Mapping existant appliqué avec succès";
                            MessageType = "success";
                            OnPropertyChanged(nameof(Message));
                            OnPropertyChanged(nameof(MessageType));

                            // IMPORTANT: Analyser en mode RSS pour charger les champs disponibles AVANT de générer l'aperçu
                            await AnalyzeAsRss(_currentSourceData);

                            ShowMapping = true;
                            ShowFieldSelection = true;

                            // Re-vérifier si c'est maintenant un flux standard avec le mapping appliqué
                            if (SourceType == "rss")
                            {
                                IsStandardRss = await CheckIfStandardRss(_currentSourceData);
                                if (IsStandardRss)
                                {
                                    CanSaveDirectly = true;  // Autoriser la sauvegarde directe
                                    _logger.LogInformation("Standard RSS detected (with custom mapping) for RecordSet: {RecordSetId}", TemporaryRecordSetId.Value);
                                }
                            }

                            // FORCER le rafraîchissement de l'aperçu après application du mapping
                            // IMPORTANT : Réinitialiser le SessionId pour utiliser le cache
                            SessionId = null;
                            _logger.LogInformation("SessionId réinitialisé pour utiliser le cache");
                            
                            await GeneratePreviewFromCache();
                            // Ends the method here for the same reason: the manual fallback is
                            // only for feeds with no usable mapping at all.
                            return;
                        }

                        // Fallback : analyse personnalisée pour configuration manuelle
                        _logger.LogInformation("[PIPELINE] Aucun mapping trouvé, analyse pour configuration manuelle");

                        // Message d'information approprié selon le type de flux
                        if (_currentSourceData.Contains("<rdf:RDF") || _currentSourceData.Contains("http://www.w3.org/1999/02/22-rdf-syntax-ns#"))
                        {
                            Message = "<i class='bi bi-info-circle text-warning'></i> Flux RSS 1.0 (RDF) détecté. Analyse en cours pour le mapping des champs...";
                        }
                        else
                        {
                            Message = "<i class='bi bi-info-circle text-warning'></i> Flux RSS avec champs personnalisés détecté. Analyse en cours pour le mapping...";
                        }

                        MessageType = "warning";

                        await AnalyzeAsRss(_currentSourceData);

                        // SessionId is cleared only when there is a record set to read the cached
                        // preview from.
                        if (TemporaryRecordSetId.HasValue)
                        {
                            // IMPORTANT : Réinitialiser le SessionId pour utiliser le cache
                            SessionId = null;
                            _logger.LogInformation("SessionId réinitialisé car utilisation du cache pour RecordSet {RecordSetId}", TemporaryRecordSetId.Value);
                        }

                        // Vérifier si c'est un flux standard RSS pour l'autorisation directe
                        if (SourceType == "rss")
                        {
                            IsStandardRss = await CheckIfStandardRss(_currentSourceData);
                            if (IsStandardRss)
                            {
                                CanSaveDirectly = true;  // Autoriser la sauvegarde directe
                                    _logger.LogInformation("Standard RSS detected for RecordSet: {RecordSetId}", TemporaryRecordSetId.Value);
                            }
                        }
                    }
                }
            }
            else
            {
                // Every source type other than "xml" and "rss" falls here and always uses the
                // cached preview.
                UsesCachedPreview = true; // EPG : utilise toujours le cache
            }
        }
        catch (Exception ex)
        {
            Message = $"<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : {ex.Message}";
            MessageType = "error";
        }
        finally
        {
            // Garder la visibilité activée si on a des données XML
            // Pour les URLs XML, toujours afficher le contenu même s'il y a eu une erreur de parsing
            if (!string.IsNullOrEmpty(_currentSourceData) && string.IsNullOrEmpty(XmlStructureHtml))
            {
                ShowXmlTree = true;
                XmlStructureHtml = GenerateSourceXmlHtml(_currentSourceData);
                _logger.LogInformation("Génération du flux originel en fin de processus");
            }
            IsLoading = false;
        }
    }
}
