/*
 * Settles which field mapping the RSS pipeline will use and stores it on the context for the later
 * steps. CanSkip short-circuits the step when the request already carries a valid mapping, copying
 * it onto the context, or when only validation was asked for. Otherwise ExecuteAsync tries its
 * sources in a fixed order: a forced reload after a plugin changed the mapping, then the mapping
 * stored for an existing record set, then auto-detection from the raw feed content. It then fixes
 * the feed type for Atom documents and reports the outcome. Every path, including a thrown
 * exception, returns success, so the pipeline goes on even with a null or invalid mapping.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Étape de détection de mapping pendant le pipeline
    /// </summary>
    public class MappingDetectionStep : IRssProcessingStep
    {
        private readonly IRssMappingService _mappingService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger<MappingDetectionStep> _logger;

        public string StepName => "Mapping Detection";
        /// <summary>
        /// Position 2 in the step order, so it runs before the media step (5) and the persistence
        /// step (6), which saves the mapping chosen here.
        /// </summary>
        public int Order => 2;

        public MappingDetectionStep(
            IRssMappingService mappingService,
            ILocalizationService localizationService,
            ILogger<MappingDetectionStep> logger)
        {
            _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Has a side effect: when the request mapping is valid it is assigned to context.Mapping
        /// here, because a skipped step never reaches ExecuteAsync to do it. A null or invalid
        /// request mapping falls through, and then the step is skipped only in ValidateOnly mode.
        /// </summary>
        public bool CanSkip(RssProcessingContext context)
        {
            // Utiliser le mapping fourni si présent
            if (context.Request.Mapping != null && context.Request.Mapping.IsValid)
            {
                context.Mapping = context.Request.Mapping;
                _logger.LogInformation("[MappingStep] Utilisation du mapping fourni dans la requête");
                return true;
            }

            // Skip en mode validation seule
            return context.Request.Mode == ProcessingMode.ValidateOnly;
        }

        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            context.LogStepStart(nameof(MappingDetectionStep));

            try
            {
                _logger.LogInformation("[MappingStep] Début détection du mapping");

                // Utiliser le mapping fourni ou détecter automatiquement
                var mapping = context.Request.Mapping;

                // Si le mapping a été modifié par un plugin, le recharger
                if (context.MappingModified)
                {
                    // Prefers an id already set on the context by an earlier step, then the
                    // request's existing id, with 0 meaning none. Example: context.RecordSetId 0
                    // and ExistingRecordSetId 42 give 42; with both unset the result is 0, nothing
                    // is reloaded and the request mapping stays in play.
                    var effectiveRecordSetId = context.RecordSetId > 0 ? context.RecordSetId : context.Request.ExistingRecordSetId ?? 0;
                    if (effectiveRecordSetId > 0)
                    {
                        _logger.LogInformation("[MappingStep] Le mapping a été modifié par un plugin, rechargement forcé pour RecordSet {Id}", effectiveRecordSetId);
                        // The reload replaces the request mapping even when it returns null, in
                        // which case the auto-detection below takes over.
                        var reloadedMapping = await _mappingService.LoadMappingAsync(effectiveRecordSetId);
                        mapping = reloadedMapping;
                        if (mapping != null)
                        {
                            _logger.LogInformation("[MappingStep] Mapping rechargé après modification: " +
                                $"Description='{mapping.Description}', Enclosure='{mapping.Enclosure}', IsValid={mapping.IsValid}");

                            // Réinitialiser le flag après rechargement
                            context.MappingModified = false;
                        }
                        else
                        {
                            // MappingModified stays true on this path, because only a non-null
                            // reload clears it.
                            _logger.LogWarning("[MappingStep] Impossible de recharger le mapping modifié");
                        }
                    }
                }
                else if (mapping == null)
                {
                    // Essayer de charger le mapping existant
                    if (context.Request.ExistingRecordSetId.HasValue)
                    {
                        // Reached only when no plugin changed the mapping and the request gave
                        // none at all; a request mapping that exists but is invalid skips this
                        // load and goes straight to auto-detection.
                        _logger.LogInformation($"[MappingStep] Chargement mapping pour RecordSet {context.Request.ExistingRecordSetId}");

                        var loadedMapping = await _mappingService.LoadMappingAsync(
                            context.Request.ExistingRecordSetId.Value);
                        mapping = loadedMapping;
                        if (mapping != null)
                        {
                            _logger.LogInformation("[MappingStep] Mapping chargé: " +
                                $"Description='{mapping.Description}', PubDate='{mapping.PubDate}', IsValid={mapping.IsValid}");
                        }
                        else
                        {
                            _logger.LogWarning($"[MappingStep] Aucun mapping trouvé pour RecordSet {context.Request.ExistingRecordSetId}");
                        }
                    }
                }

                // Si toujours pas de mapping ou invalide, détecter automatiquement
                if (mapping == null || !mapping.IsValid)
                {
                    // Runs for a null or invalid result from any earlier source and analyses
                    // context.RawContent. The detected mapping is kept even when it is null or
                    // invalid; only the log level tells the two outcomes apart.
                    _logger.LogInformation("[MappingStep] Auto-détection du mapping");

                    var detectedMapping = await _mappingService.DetectOptimalMappingAsync(context.RawContent);
                    mapping = detectedMapping;
                    if (mapping != null && mapping.IsValid)
                    {
                        _logger.LogInformation("[MappingStep] Mapping auto-détecté avec succès");
                    }
                    else
                    {
                        _logger.LogWarning("[MappingStep] Échec de l'auto-détection du mapping");
                    }
                }

                // Vérifier et corriger le feedType si nécessaire
                if (mapping != null && !string.IsNullOrEmpty(context.RawContent))
                {
                    try
                    {
                        // The content is parsed here only to inspect the root element; a parse
                        // failure is caught below and leaves the mapping as it is.
                        var xmlDoc = XDocument.Parse(context.RawContent);
                        // The root counts as Atom when its default namespace is the Atom namespace
                        // or its local name is feed in any letter case.
                        var rootNs = xmlDoc.Root?.GetDefaultNamespace();

                        // Si c'est un flux Atom mais que le mapping dit RSS, corriger
                        if (rootNs?.NamespaceName == "http://www.w3.org/2005/Atom" || xmlDoc.Root?.Name.LocalName.ToLower() == "feed")
                        {
                            // Only a mapping not already marked atom is touched, so a mapping
                            // corrected once is not changed again.
                            if (mapping.FeedType != "atom")
                            {
                                _logger.LogInformation("[MappingStep] Correction du FeedType de '" + mapping.FeedType + "' vers 'atom'");
                                // Field names are renamed only when they hold the exact RSS
                                // defaults: description becomes summary and pubDate becomes
                                // updated, while a field mapped to any other element name keeps
                                // its value.
                                mapping.FeedType = "atom";

                                // S'assurer que les mappings sont corrects pour Atom
                                if (mapping.Description == "description")
                                    mapping.Description = "summary";
                                if (mapping.PubDate == "pubDate")
                                    mapping.PubDate = "updated";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Not rethrown: content that cannot be parsed as XML keeps the mapping it
                        // already had.
                        _logger.LogWarning(ex, "[MappingStep] Impossible de vérifier le type de flux");
                    }
                }

                // Assigned even when null or invalid, so later steps must check the mapping
                // themselves.
                context.Mapping = mapping;

                stopwatch.Stop();

                // A missing or invalid mapping is not treated as a failure: a localized warning is
                // added and the step still returns success.
                if (mapping == null || !mapping.IsValid)
                {
                    context.Warnings.Add(_localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Mapping.InvalidOrNotFound",
                        "Invalid or missing mapping - using default values"));

                    context.LogStepEnd(nameof(MappingDetectionStep),
                        new Dictionary<string, object> { ["mappingFound"] = false, ["warning"] = "Using default mapping" });

                    return new StepResult
                    {
                        Success = true,
                        Message = _localizationService.GetStringOrDefault(
                            "RSS.Pipeline.Mapping.UsingDefault",
                            "Default mapping will be used"),
                        ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                    };
                }

                context.LogStepEnd(nameof(MappingDetectionStep));

                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Mapping.Success",
                        "Mapping detected successfully"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
            catch (Exception ex)
            {
                // Any exception from loading or detection becomes a warning. context.Mapping is
                // not assigned on this path, so it keeps whatever it held before the step ran.
                _logger.LogError(ex, "[MappingStep] Erreur lors de la détection du mapping");

                context.Warnings.Add(string.Format(
                    _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Mapping.Error",
                        "Mapping error: {0}"),
                    ex.Message));

                context.LogStepEnd(nameof(MappingDetectionStep), error: "Mapping error but continuing: " + ex.Message);

                // Continuer avec mapping par défaut
                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Mapping.ErrorContinueWithDefault",
                        "Mapping error - continuing with default values"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
        }
    }
}
