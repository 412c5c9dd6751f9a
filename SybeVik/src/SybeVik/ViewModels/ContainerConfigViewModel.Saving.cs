using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;
using NorraRia.Models.Recordset;

namespace SybeVik.ViewModels; public partial class ContainerConfigViewModel : INotifyPropertyChanged, IDisposable
{
    /// <summary>
    /// Checks the title and the temporary record set, then saves the mapping and title either to
    /// the record set being edited or to the new one, which is marked permanent first.
    /// </summary>
    private async Task Save()
    {
        try
        {
            // The finally block clears IsLoading, so the early returns below also end the loading
            // state.
            IsLoading = true;

            // Validation du titre avant sauvegarde
            if (string.IsNullOrWhiteSpace(RecordSetTitle))
            {
                // Message holds HTML markup for an icon, so the text around it has to stay valid
                // markup.
                Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Le titre est obligatoire.";
                MessageType = "error";
                return;
            }

            // Vérifier qu'un RecordSet temporaire existe
            if (!TemporaryRecordSetId.HasValue)
            {
                Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : Aucun RecordSet à sauvegarder.";
                MessageType = "error";
                return;
            }

            // Logique différente selon le mode (édition vs création)
            if (EditingRecordSetId.HasValue)
            {
                // MODE ÉDITION : Mettre à jour le RecordSet existant
                _logger.LogInformation($"Mode édition : Sauvegarde de la configuration pour RecordSet {EditingRecordSetId.Value}");

                // Sauvegarder le mapping configuré
                await SaveMappingConfiguration(EditingRecordSetId.Value);

                // Mettre à jour le titre dans le cache
                await _cacheService.UpdateRecordSetTitleAsync(EditingRecordSetId.Value, RecordSetTitle);

                // Appliquer le mapping depuis le cache (pas de re-téléchargement)
                _logger.LogInformation($"[NO_DOWNLOAD] Application du mapping depuis le cache pour RecordSet {EditingRecordSetId.Value}");
                // A failure here is only logged, because the mapping and title have already been
                // stored above, so the save is still reported as a success.
                try
                {
                    // With no record set or no SourceUrl, nothing is reprocessed and the edit is
                    // still reported as updated.
                    var existingRecordSet = await _recordSetAdminService.GetRecordSetByIdAsync(EditingRecordSetId.Value);
                    if (existingRecordSet != null && !string.IsNullOrEmpty(existingRecordSet.SourceUrl))
                    {
                        // The feed is processed again from the cache with the current Mapping,
                        // asking for no media download and at most 10 items.
                        var request = new RssProcessingRequest
                        {
                            Url = existingRecordSet.SourceUrl,
                            ExistingRecordSetId = EditingRecordSetId.Value,
                            Mode = ProcessingMode.ValidateOnly,
                            DownloadMedia = false,
                            MaxItems = 10,
                            Mapping = Mapping
                        };

                        var result = await _rssOrchestrator.ProcessRssFeedAsync(request);
                        if (result.Success)
                        {
                            Message = $"<i class='bi bi-check-circle text-success'></i> RecordSet #{EditingRecordSetId.Value} mis à jour avec succès (depuis cache).";
                        }
                        else
                        {
                            Message = $"<i class='bi bi-check-circle text-success'></i> RecordSet #{EditingRecordSetId.Value} mis à jour. Avertissement : {result.Message}";
                        }
                    }
                    else
                    {
                        Message = $"<i class='bi bi-check-circle text-success'></i> RecordSet #{EditingRecordSetId.Value} mis à jour.";
                    }
                }
                catch (Exception cacheEx)
                {
                    _logger.LogWarning(cacheEx, $"Erreur lors de l'application du mapping depuis le cache pour RecordSet {EditingRecordSetId.Value}");
                    Message = $"<i class='bi bi-check-circle text-success'></i> RecordSet #{EditingRecordSetId.Value} mis à jour (mapping sauvegardé).";
                }

                MessageType = "success";
            }
            else
            {
                // MODE CRÉATION : Sauvegarder nouveau RecordSet avec son ID final
                var finalRecordSetId = TemporaryRecordSetId.Value;

                // Any InvalidOperationException from marking the record set permanent is taken to
                // mean it is already permanent, and the mapping and title are still saved after
                // it.
                try
                {
                    // Marquer le RecordSet comme permanent
                    await _cacheService.MarkRecordSetAsPermanentAsync(finalRecordSetId);

                    Message = $"<i class='bi bi-check-circle text-success'></i> RecordSet {finalRecordSetId} créé et sauvegardé avec succès.";

                    _logger.LogInformation($"RecordSet {finalRecordSetId} marqué comme permanent");
                }
                catch (InvalidOperationException)
                {
                    // RecordSet déjà permanent, continuer
                    Message = $"<i class='bi bi-check-circle text-success'></i> RecordSet {finalRecordSetId} mis à jour avec succès.";
                    _logger.LogInformation($"RecordSet {finalRecordSetId} déjà permanent - données mises à jour");
                }

                // Sauvegarder la configuration de mapping pour le RecordSet final
                await SaveMappingConfiguration(finalRecordSetId);

                // Mettre à jour le titre dans le cache
                await _cacheService.UpdateRecordSetTitleAsync(finalRecordSetId, RecordSetTitle);

                // Appliquer le mapping depuis le cache (pas de re-téléchargement)
                _logger.LogInformation($"[NO_DOWNLOAD] Application du mapping depuis le cache pour RecordSet {finalRecordSetId}");
                // A failure here is only logged and the user message is left as set above, since
                // the record set is already permanent with its mapping and title stored.
                try
                {
                    var existingRecordSet = await _recordSetAdminService.GetRecordSetByIdAsync(finalRecordSetId);
                    if (existingRecordSet != null && !string.IsNullOrEmpty(existingRecordSet.SourceUrl))
                    {
                        var request = new RssProcessingRequest
                        {
                            Url = existingRecordSet.SourceUrl,
                            ExistingRecordSetId = finalRecordSetId,
                            Mode = ProcessingMode.ValidateOnly,
                            DownloadMedia = false,
                            MaxItems = 10,
                            Mapping = Mapping
                        };

                        var result = await _rssOrchestrator.ProcessRssFeedAsync(request);
                        if (result.Success)
                        {
                            _logger.LogInformation($"RecordSet {finalRecordSetId} mis à jour avec succès depuis le cache");
                        }
                        else
                        {
                            _logger.LogWarning($"Avertissement lors de la mise à jour depuis le cache du RecordSet {finalRecordSetId}: {result.Message}");
                        }
                    }
                }
                catch (Exception cacheEx)
                {
                    _logger.LogWarning(cacheEx, $"Erreur lors de l'application du mapping depuis le cache pour RecordSet {finalRecordSetId}");
                }
            }

            // This is reached in both modes even when reapplying the mapping failed, since those
            // failures are only logged.
            MessageType = "success";

            // Nettoyer en création, rafraîchir l'interface en édition
            if (!EditingRecordSetId.HasValue)
            {
                // After a creation the form is cleared, while an edit keeps its fields and
                // refreshes the mapping view.
                ResetForm();
            }
            else
            {
                await RefreshEditingInterface();
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erreur lors de la sauvegarde");
            Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : " + ex.Message;
            MessageType = "error";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// A standard RSS feed is made permanent directly. A custom mapping needs an active session and
    /// at least one selected field. Without a session only an error message is shown.
    /// </summary>
    private async Task CompleteAndSaveAsync()
    {
        try
        {
            IsLoading = true;
            Message = "Sauvegarde en cours...";

            if (!TemporaryRecordSetId.HasValue)
            {
                // This is caught below and shown to the user as an error message.
                throw new InvalidOperationException("Aucun RecordSet temporaire disponible");
            }

            // The standard RSS path needs neither a session nor selected fields.
            if (IsStandardRss)
            {
                // Pour un flux RSS standard, pas besoin de traitement supplémentaire
                await _cacheService.MarkRecordSetAsPermanentAsync(TemporaryRecordSetId.Value);
                Message = $"<i class='bi bi-check-circle text-success'></i> Flux RSS standard sauvegardé (RecordSet ID: {TemporaryRecordSetId.Value})";
                MessageType = "success";

                // Ne nettoyer que si c'est une nouvelle création, pas une édition
                if (!EditingRecordSetId.HasValue)
                {
                    // An edit keeps the form so the user can keep working on the same record set.
                    ResetForm();
                }
            }
            else if (!string.IsNullOrEmpty(SessionId))
            {
                // Pour un fichier XML ou RSS avec mapping personnalisé

                // S'assurer qu'il y a au moins un champ sélectionné
                var selectedFields = AvailableFields?.Where(f => f.DefaultSelected).ToList();
                // A null AvailableFields gives a null list and gets the same warning as an empty
                // one, and returning here leaves the record set temporary.
                if (selectedFields == null || !selectedFields.Any())
                {
                    Message = "<i class='bi bi-exclamation-triangle text-warning'></i> Aucun champ sélectionné. Veuillez sélectionner au moins un champ.";
                    MessageType = "warning";
                    return;
                }

                // S'assurer que le cache XML est à jour
                await ProcessXmlAsync();

                // Marquer comme permanent
                await _cacheService.MarkRecordSetAsPermanentAsync(TemporaryRecordSetId.Value);

                // Traiter les médias si nécessaire
                var cachePath = Path.Combine(_mediaPath, "misc", "cache", "rss", TemporaryRecordSetId.Value.ToString());
                // For record set 42 this is _mediaPath/misc/cache/rss/42/recordset.xml.
                var cachedXmlPath = Path.Combine(cachePath, "recordset.xml");

                // Si le XML est en cache, télécharger les médias qu'il référence
                if (File.Exists(cachedXmlPath))
                {
                    var xmlContent = await File.ReadAllTextAsync(cachedXmlPath);
                    // When no media is downloaded the message is the same as when no cached XML
                    // exists.
                    var downloadedCount = await ProcessMediaDownloads(xmlContent, cachePath); if (downloadedCount > 0) { Message = $"<i class='bi bi-check-circle text-success'></i> Configuration sauvegardée (RecordSet ID: {TemporaryRecordSetId.Value}). {downloadedCount} médias téléchargés."; } else { Message = $"<i class='bi bi-check-circle text-success'></i> Configuration sauvegardée (RecordSet ID: {TemporaryRecordSetId.Value})."; }
                }
                else
                {
                    Message = $"<i class='bi bi-check-circle text-success'></i> Configuration sauvegardée (RecordSet ID: {TemporaryRecordSetId.Value}).";
                }

                MessageType = "success";

                // Ne nettoyer que si c'est une nouvelle création, pas une édition
                if (!EditingRecordSetId.HasValue)
                {
                    ResetForm();
                }
            }
            else
            {
                Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : Aucune session active.";
                MessageType = "error";
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erreur lors de la sauvegarde");
            Message = "<i class='bi bi-exclamation-triangle text-danger'></i> Erreur : " + ex.Message;
            MessageType = "error";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Rafraîchit l'interface utilisateur après une sauvegarde en mode édition
    /// Évite la disparition de l'apparence Mapping FluxRSS
    /// </summary>
    private async Task RefreshEditingInterface()
    {
        // Errors are logged and not rethrown, so the save that called this still shows its success
        // message.
        try
        {
            _logger.LogInformation($"[REFRESH_UI] Rafraîchissement de l'interface après sauvegarde pour RecordSet {EditingRecordSetId}");

            // IMPORTANT: Vérifier que les champs sont toujours présents avant rafraîchissement
            if (AvailableFields == null || !AvailableFields.Any())
            {
                // Essayer de restaurer depuis les données en cache si disponibles
                if (!string.IsNullOrEmpty(_currentSourceData))
                {
                    _logger.LogInformation("[REFRESH_UI] Rechargement des AvailableFields car interface vide");
                    // AnalyzeAsRss creates a new SessionId and may reapply the mapping, and it
                    // throws InvalidOperationException on failure, which the catch below only
                    // logs.
                    await AnalyzeAsRss(_currentSourceData);
                }
            }

            // FIXE CRITIQUE: Forcer les propriétés d'interface pour maintenir le mode mapping
            if (HasCustomMapping())
            {
                // These flags are forced after the fields are reloaded so that a custom mapping
                // keeps the mapping view open even if the reload marked the source as standard
                // RSS.
                IsStandardRss = false;
                ShowMapping = true;
                ShowFieldSelection = true;
                _logger.LogInformation("[REFRESH_UI] Interface de mapping maintenue active car mapping personnalisé détecté");
            }

            // Recharger les données de mapping pour s'assurer de l'état correct
            if (EditingRecordSetId.HasValue)
            {
                // The flag is set while the saved mapping loads and cleared once
                // LoadMappingConfiguration returns.
                _isLoadingMapping = true;
                bool mappingLoaded = await LoadMappingConfiguration(EditingRecordSetId.Value);
                _isLoadingMapping = false;

                // Si le mapping a été rechargé, resynchroniser les champs
                if (mappingLoaded && AvailableFields != null)
                {
                    // Fields are resynchronised only when a mapping was actually loaded and fields
                    // exist to receive it.
                    PrepareFieldsForMapping();
                    _logger.LogInformation("[REFRESH_UI] Mapping rechargé et champs resynchronisés");
                }
            }

            // Regénérer la preview
            await GeneratePreviewFromCache();

            // Déclencher le rafraîchissement de l'interface
            OnPropertyChanged(nameof(ShowMapping));
            // These notifications are raised explicitly because the flags above may have been
            // assigned directly.
            OnPropertyChanged(nameof(ShowFieldSelection));
            OnPropertyChanged(nameof(IsStandardRss));

            _logger.LogInformation("[REFRESH_UI] Interface rafraîchie avec succès");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erreur lors du rafraîchissement de l'interface");
        }
    }

    /// <summary>
    /// Clears the session, previews and fields but leaves RecordSetTitle, Mapping and both record
    /// set ids as they are.
    /// </summary>
    private void ResetForm()
    {
        SessionId = "";
        PreviewHtml = "";
        XmlStructureHtml = "";
        AvailableFields = new List<FieldDefinition>();
        CanPreview = false;
        CanSave = false;
        _currentSourceData = null; // Effacer les données sources en cache
        SourceEncoding = "AUTO"; // Réinitialiser l'encodage détecté
        _isWorkingWithExistingRecordSet = false; // IMPORTANT: Reset du flag lors du nettoyage
    }

    /// <summary>
    /// Fields are taken from the source XML first. If none are found, the config service analyses
    /// SourcePath. If that also fails, SourceType becomes xml and the same data goes to
    /// AnalyzeAsXml. Any exception reaches the caller as InvalidOperationException.
    /// </summary>
    private async Task AnalyzeAsRss(string xmlData)
    {
        try
        {
            // IMPORTANT: Toujours analyser directement le XML source pour récupérer tous les champs
            // (y compris ceux qui ont été mappés en RecordSetCache)
            _logger.LogInformation("AnalyzeAsRss - Analyse du flux RSS pour extraction des champs sources");

            // Extraire les champs depuis le flux RSS
            var autoFields = ExtractFieldsFromSourceXml(xmlData);

            // A null list and an empty list both lead to the fallback analysis below.
            if (autoFields?.Count > 0)
            {
                _logger.LogInformation($"Champs sources détectés: {autoFields.Count}");

                // IMPORTANT: Activer les propriétés nécessaires pour l'affichage
                ShowXmlTree = true;
                XmlStructureHtml = GenerateSourceXmlHtml(xmlData);
                _logger.LogInformation($"XmlStructureHtml généré, longueur: {XmlStructureHtml?.Length ?? 0}");

                AvailableFields = autoFields;
                // Each analysis opens a new session, and edit mode is flagged on that session only
                // when an existing record set is being edited.
                SessionId = GenerateId();

                // Activer le mode édition dans le cache
                if (EditingRecordSetId.HasValue)
                {
                    _configService.SetEditMode(SessionId, true);
                }
                // The repeat element is always item on this path.
                RepeatElement = "item";
                SourceInfo = CreateSourceInfoFromXml(xmlData);

                // Définir le titre par défaut seulement s'il n'y en a pas déjà un
                if (string.IsNullOrWhiteSpace(RecordSetTitle))
                {
                    if (!string.IsNullOrEmpty(SourceInfo?.Title))
                    {
                        RecordSetTitle = SourceInfo.Title;
                    }
                    else
                    {
                        // With no feed title, a SourcePath of feeds/news.xml gives "Flux RSS -
                        // news".
                        RecordSetTitle = "Flux RSS - " + Path.GetFileNameWithoutExtension(SourcePath);
                    }
                }
                else
                {
                    _logger.LogInformation("Titre existant préservé: " + RecordSetTitle);
                }

                // Sauvegarder le titre dans le cache temporaire
                if (!string.IsNullOrWhiteSpace(RecordSetTitle) && TemporaryRecordSetId.HasValue)
                {
                    // The title is written to the cache only when a temporary record set exists.
                    await _cacheService.UpdateRecordSetTitleAsync(TemporaryRecordSetId.Value, RecordSetTitle);
                    _logger.LogInformation("Titre sauvegardé pour le flux RSS: " + RecordSetTitle);
                }

                // Vérifier si on a déjà des données de mapping sauvegardées
                // IMPORTANT: Ne pas écraser les mappings existants depuis la fenêtre d'édition
                if (!_hasMappingConfigured || !Mapping.IsValid)
                {
                    _logger.LogInformation("[PIPELINE] Pas de mapping existant valide - Auto-sélection des champs");
                    // Fields are selected automatically only when no mapping is configured or the
                    // current one is invalid, so a mapping loaded for editing is kept.
                    AutoSelectAndMapFields();
                }
                else
                {
                    _logger.LogInformation("[PIPELINE] Mapping existant préservé - Title: " + Mapping.Title + ", Description: " + Mapping.Description);
                    // Préparer les champs pour l'affichage du mapping sans écraser le mapping existant
                    PrepareFieldsForMapping();
                }
                ShowFieldSelection = true;
                ShowMapping = true;

                // Si on a un mapping, traiter et appliquer depuis le cache sans re-téléchargement
                if (Mapping.IsValid)
                {
                    // The cache is updated before the preview is rebuilt so that the preview shows
                    // the mapping just applied.
                    _logger.LogInformation("Application du mapping - Title: " + Mapping.Title + ", Description: " + Mapping.Description);
                    _logger.LogInformation($"AVANT ApplyMappingAndUpdateCache - TemporaryRecordSetId: {TemporaryRecordSetId}");

                    // Appliquer le mapping depuis le cache (pas de re-téléchargement)
                    await ApplyMappingFromCache();

                    // Regénérer la preview avec le mapping
                    await RefreshPreview();

                    _logger.LogInformation($"APRÈS ApplyMappingAndUpdateCache - TemporaryRecordSetId: {TemporaryRecordSetId}");
                }
                else
                {
                    _logger.LogWarning("Mapping invalide après auto-sélection");
                    _logger.LogWarning("Mapping.Title: " + Mapping.Title + ", Mapping.Description: " + Mapping.Description);
                }
            }
            else
            {
                _logger.LogWarning("Aucun champ source détecté, utilisation de l'analyse par défaut");
                // Fallback vers l'analyse standard
                var rssAnalysisResult = await _configService.AnalyzeSourceAsync(SourcePath, "rss");
                if (rssAnalysisResult.Success && rssAnalysisResult.AvailableFields?.Count > 0)
                {
                    AvailableFields = rssAnalysisResult.AvailableFields;
                    // Here the session id comes from the analysis result instead of being
                    // generated locally.
                    SessionId = rssAnalysisResult.SessionId;
                    // Activer le mode édition dans le cache
                    if (EditingRecordSetId.HasValue)
                    {
                        _configService.SetEditMode(SessionId, true);
                    }
                    RepeatElement = "item";
                    SourceInfo = rssAnalysisResult.SourceInfo;
                    ShowFieldSelection = true;
                    ShowMapping = true;
                }
                else
                {
                    _logger.LogWarning("Analyse RSS échouée, bascule en mode XML");
                    // Fallback vers traitement XML simple
                    SourceType = "xml";
                    await AnalyzeAsXml(xmlData);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erreur lors de l'analyse RSS");
            // The original exception is kept as the inner exception.
            throw new InvalidOperationException("Erreur lors de l'analyse RSS", ex);
        }
    }
}
