/*
 * Downloads the feed's media for an existing record set and rewrites the transformed XML so that
 * items point at the stored files. CanSkip leaves the step out unless media download was requested
 * in a mode other than Preview or ValidateOnly, a record set id exists and the transform result
 * does not report zero media items. ExecuteAsync builds the processing options, passes the
 * transformed XML to the media processor and swaps in the returned XML. Failures are logged and
 * turned into warnings; the step always reports success, so the pipeline continues with the XML it
 * already had.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Étape de traitement des médias du flux RSS
    /// </summary>
    public class MediaProcessingStep : IRssProcessingStep
    {
        private readonly IRssMediaProcessor _mediaProcessor;
        private readonly IRssConfigurationService _configService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger<MediaProcessingStep> _logger;

        public string StepName => "Media Processing";
        /// <summary>
        /// Runs after mapping detection and before persistence (6), so the XML rewritten here is
        /// the version that gets saved.
        /// </summary>
        public int Order => 5;

        public MediaProcessingStep(
            IRssMediaProcessor mediaProcessor,
            IRssConfigurationService configService,
            ILocalizationService localizationService,
            ILogger<MediaProcessingStep> logger)
        {
            _mediaProcessor = mediaProcessor ?? throw new ArgumentNullException(nameof(mediaProcessor));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The conditions are checked in order. The last test is true only when a transform result
        /// exists and its media list is empty.
        /// </summary>
        public bool CanSkip(RssProcessingContext context)
        {
            // Skip si pas de téléchargement de médias, en mode preview ou validation
            if (!context.Request.DownloadMedia ||
                context.Request.Mode == ProcessingMode.Preview ||
                context.Request.Mode == ProcessingMode.ValidateOnly)
            {
                return true;
            }

            // Skip si pas de RecordSetId (nouveau flux)
            if (!context.Request.ExistingRecordSetId.HasValue)
            {
                return true;
            }

            // Skip si pas d'items transformés
            return context.TransformResult?.MediaItems.Count == 0;
        }

        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            context.LogStepStart(nameof(MediaProcessingStep));

            try
            {
                // Obtenir le RecordSetId
                if (!context.Request.ExistingRecordSetId.HasValue)
                {
                    // Repeats the CanSkip guard: without a record set id the step ends with
                    // success and an elapsed time of 0 instead of failing.
                    _logger.LogWarning("[MediaStep] Pas de RecordSetId - skip traitement médias");
                    context.LogStepEnd(nameof(MediaProcessingStep),
                        new Dictionary<string, object> { ["skipped"] = true, ["reason"] = "No RecordSetId" });

                    return new StepResult
                    {
                        Success = true,
                        Message = _localizationService.GetStringOrDefault(
                            "RSS.Pipeline.Media.NoRecordSetId",
                            "No RecordSetId to process media"),
                        ElapsedMilliseconds = 0
                    };
                }

                var recordSetId = context.Request.ExistingRecordSetId.Value;
                // Published on the context; the mapping step reads context.RecordSetId before the
                // request id when it reloads a modified mapping.
                context.RecordSetId = recordSetId;

                // Options come from the request when given, otherwise from configuration sized by
                // MaxItems, falling back to int.MaxValue when MaxItems is unset.
                // PreserveRecentFiles from the request then overrides the value from either
                // source.
                _logger.LogInformation($"[MediaStep] Début traitement médias pour RecordSet {recordSetId}");

                // Préparer les options de traitement
                var options = context.Request.MediaOptions ??
                    _configService.GetMediaProcessingOptions(context.Request.MaxItems ?? int.MaxValue);

                // Appliquer les options de la requête
                options.PreserveRecentFiles = context.Request.PreserveRecentFiles;

                // Traiter les médias
                var updatedXml = await _mediaProcessor.ProcessMediaAndUpdateXmlAsync(
                    context.TransformResult!.TransformedXml,
                    recordSetId,
                    options);

                stopwatch.Stop();

                // Mettre à jour le XML avec les chemins TVTCloud
                if (!string.IsNullOrEmpty(updatedXml))
                {
                    // Only a non-empty result replaces TransformedXml; a null or empty return
                    // leaves the earlier XML in place for persistence.
                    context.TransformResult.TransformedXml = updatedXml;

                    // Vérifier le résultat
                    if (updatedXml.Contains("TVTCloud:"))
                    {
                        // The TVTCloud: marker check only chooses the log level and does not
                        // change the result.
                        _logger.LogInformation("[MediaStep] Chemins TVTCloud ajoutés au XML");
                    }
                    else
                    {
                        _logger.LogWarning("[MediaStep] Aucun chemin TVTCloud trouvé dans le XML mis à jour");
                    }
                }

                _logger.LogInformation($"[MediaStep] Traitement médias terminé en {stopwatch.ElapsedMilliseconds}ms");

                context.LogStepEnd(nameof(MediaProcessingStep));

                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Media.Success",
                        "Media processing completed"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
            catch (Exception ex)
            {
                // Any failure is downgraded to a warning. TransformedXml keeps its earlier value,
                // because it is only assigned after the processor call returns.
                _logger.LogError(ex, "[MediaStep] Erreur lors du traitement des médias");

                context.Warnings.Add(string.Format(
                    _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Media.Error",
                        "Media processing error: {0}"),
                    ex.Message));

                context.LogStepEnd(nameof(MediaProcessingStep), error: "Media error but continuing: " + ex.Message);

                // Continuer sans les médias
                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Media.ErrorContinueWithoutDownload",
                        "Media error - continuing without download"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
        }
    }
}
