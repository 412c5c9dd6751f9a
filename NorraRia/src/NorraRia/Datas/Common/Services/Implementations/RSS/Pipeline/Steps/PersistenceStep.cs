/*
 * Writes the pipeline's results for an existing record set: first the chosen mapping, then the
 * cache files built from the source and transformed content, then optionally the execution trace.
 * The id is taken from the request and stored on the context; without an id the step ends with
 * success and saves nothing. Unlike the mapping and media steps, a failure while saving the
 * mapping or the cache files returns Success false with ContinuePipeline false and the
 * PERSISTENCE_ERROR code. Trace writing has its own catch, so a failure there only logs a warning.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Étape de persistance des données RSS
    /// </summary>
    public class PersistenceStep : IRssProcessingStep
    {
        private readonly IRssPersistenceService _persistenceService;
        private readonly IRssMappingService _mappingService;
        private readonly ILocalizationService _localizationService;
        private readonly ITVToolsConfiguration _tvToolsConfig;
        private readonly ILogger<PersistenceStep> _logger;

        public string StepName => "Data Persistence";
        /// <summary>
        /// Comes after the mapping step (2) and the media step (5), so it sees the chosen mapping
        /// and the XML with rewritten media paths.
        /// </summary>
        public int Order => 6;

        public PersistenceStep(
            IRssPersistenceService persistenceService,
            IRssMappingService mappingService,
            ILocalizationService localizationService,
            ITVToolsConfiguration tvToolsConfig,
            ILogger<PersistenceStep> logger)
        {
            _persistenceService = persistenceService ?? throw new ArgumentNullException(nameof(persistenceService));
            _mappingService = mappingService ?? throw new ArgumentNullException(nameof(mappingService));
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _tvToolsConfig = tvToolsConfig ?? throw new ArgumentNullException(nameof(tvToolsConfig));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Only ValidateOnly skips saving; Preview mode still runs this step.
        /// </summary>
        public bool CanSkip(RssProcessingContext context)
        {
            // Skip en mode validation seule
            return context.Request.Mode == ProcessingMode.ValidateOnly;
        }

        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            context.LogStepStart(nameof(PersistenceStep));

            try
            {
                _logger.LogInformation("[PersistenceStep] Début sauvegarde des données");

                // Obtenir le RecordSetId
                if (!context.Request.ExistingRecordSetId.HasValue)
                {
                    _logger.LogWarning("[PersistenceStep] Pas de RecordSetId - skip persistance");
                    // Reports success but records the step end with an error text, so the step log
                    // shows why nothing was saved.
                    context.LogStepEnd(nameof(PersistenceStep), error: "No RecordSetId");

                    return new StepResult
                    {
                        Success = true,
                        Message = _localizationService.GetStringOrDefault(
                            "RSS.Pipeline.Persistence.NoRecordSetId",
                            "No RecordSetId for persistence"),
                        ElapsedMilliseconds = 0
                    };
                }

                var recordSetId = context.Request.ExistingRecordSetId.Value;
                context.RecordSetId = recordSetId; // Stocker dans le contexte pour les steps suivants

                // Sauvegarder le mapping si modifié
                if (context.Mapping != null && context.Mapping.IsValid)
                {
                    // Saved on every run whenever the mapping is valid, with no check for changes;
                    // with a null or invalid mapping the save call is not made.
                    await _mappingService.SaveMappingAsync(recordSetId, context.Mapping);
                    _logger.LogInformation("[PersistenceStep] Mapping sauvegardé");
                }

                // Préparer les données pour la sauvegarde

                // Debug: Vérifier les données avant création des CacheFiles
                _logger.LogInformation("[PersistenceStep] Données reçues:");
                // Lengths fall back to 0 for null content, so these log lines never throw.
                _logger.LogInformation("[PersistenceStep] - RawContent length: {Length}", context.RawContent?.Length ?? 0);
                _logger.LogInformation("[PersistenceStep] - ProcessedContent length: {Length}", context.ProcessedContent?.Length ?? 0);
                _logger.LogInformation("[PersistenceStep] - TransformResult.TransformedXml length: {Length}", context.TransformResult?.TransformedXml?.Length ?? 0);

                // Afficher un extrait du TransformedXml dans les logs
                if (!string.IsNullOrEmpty(context.TransformResult?.TransformedXml))
                {
                    try
                    {
                        // Parsed only to log the root name. A malformed document is logged as an
                        // error but does not stop the save below, which still writes the string as
                        // it is.
                        var doc = System.Xml.Linq.XDocument.Parse(context.TransformResult.TransformedXml);
                        _logger.LogInformation("[PersistenceStep] TransformResult.TransformedXml root: {Root}",
                            doc.Root?.Name.LocalName);

                        // Extraire seulement un échantillon pour éviter les logs trop volumineux
                        var xmlPreview = context.TransformResult.TransformedXml.Length > 300
                            ? context.TransformResult.TransformedXml.Substring(0, 300) + "..."
                            : context.TransformResult.TransformedXml;
                        // Example: a 1200-character document logs its first 300 characters
                        // followed by ..., while a document of 300 characters or fewer is logged
                        // whole.
                        _logger.LogInformation("[PersistenceStep] TransformResult.TransformedXml preview: {Xml}",
                            xmlPreview);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "[PersistenceStep] Failed to parse TransformResult.TransformedXml");
                    }
                }
                else
                {
                    _logger.LogWarning("[PersistenceStep] TransformResult.TransformedXml is empty or null!");
                }

                // SourceXml prefers the processed content and falls back to the raw download when
                // it is null or empty; the transformed XML and JSON become empty strings when
                // there is no transform result. In the metadata, the detected encoding wins over
                // the requested one. LastFetch is set only in Update and Refresh modes and
                // LastTransform only when the transform succeeded. The error fields are set only
                // when a transform result exists with Success false, so a missing result counts as
                // neither success nor error.
                var cacheFiles = new CacheFiles
                {
                    SourceXml = !string.IsNullOrEmpty(context.ProcessedContent) ? context.ProcessedContent : context.RawContent,
                    RecordsetXml = context.TransformResult?.TransformedXml ?? "",
                    RecordsetJson = context.TransformResult?.TransformedJson ?? "",
                    Metadata = new RecordSetMetadata
                    {
                        RecordSetId = recordSetId,
                        SourceUrl = context.Request.Url,
                        SourceType = "rss",
                        Encoding = context.SecureDownloadResult?.DetectedEncoding ?? context.Request.Encoding,
                        LastFetch = context.Request.Mode == ProcessingMode.Update || context.Request.Mode == ProcessingMode.Refresh
                            ? DateTime.Now
                            : null,
                        LastTransform = context.TransformResult?.Success == true ? DateTime.Now : null,
                        HasTransformError = context.TransformResult?.Success == false,
                        TransformErrors = context.TransformResult?.Success == false
                            ? context.TransformResult.Errors
                            : null
                    }
                };

                // Debug: Vérifier le TransformedXml avant sauvegarde
                if (!string.IsNullOrEmpty(cacheFiles.RecordsetXml) && cacheFiles.RecordsetXml.Contains("TVTCloud:"))
                {
                    // The TVTCloud: check only logs whether the media step rewrote paths; an empty
                    // RecordsetXml logs nothing at all.
                    _logger.LogInformation("[PersistenceStep] XML contient des chemins TVTCloud");
                }
                else if (!string.IsNullOrEmpty(cacheFiles.RecordsetXml))
                {
                    _logger.LogWarning("[PersistenceStep] XML ne contient pas de chemins TVTCloud");
                }

                // Sauvegarder les fichiers
                await _persistenceService.SaveCacheFilesAsync(recordSetId, cacheFiles);

                stopwatch.Stop();
                // The recorded persistence time covers the mapping save, the logging and the cache
                // file write, but not the trace file written afterwards.
                context.Statistics.PersistenceTimeMs = stopwatch.ElapsedMilliseconds;

                _logger.LogInformation($"[PersistenceStep] Sauvegarde terminée en {stopwatch.ElapsedMilliseconds}ms");

                // Sauvegarder le trace d'exécution si activé
                if (context.IsTracingEnabled() && context.Trace != null)
                {
                    try
                    {
                        // The trace is marked successful only here, after the cache files were
                        // saved, and its end time is in UTC, while the metadata above uses local
                        // time.
                        context.Trace.EndTime = DateTime.UtcNow;
                        context.Trace.Success = true;
                        context.Trace.RecordSetId = recordSetId;

                        // A null MediasDir falls back to a relative path, which resolves against
                        // the process's current directory. Example: record set 42 writes its trace
                        // under that directory in misc, cache, rss, 42.
                        var mediaDir = _tvToolsConfig.MediasDir ?? "wwwroot/media";
                        var traceDir = Path.Combine(
                            mediaDir,
                            "misc",
                            "cache",
                            "rss",
                            recordSetId.ToString());

                        if (!Directory.Exists(traceDir))
                        {
                            // CreateDirectory also creates any missing parent folders along the
                            // path.
                            Directory.CreateDirectory(traceDir);
                        }

                        var tracePath = Path.Combine(traceDir, "execution_trace.json");

                        var jsonOptions = new System.Text.Json.JsonSerializerOptions
                        {
                            WriteIndented = true,
                            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                        };

                        var traceJson = System.Text.Json.JsonSerializer.Serialize(context.Trace, jsonOptions);
                        // Replaces any trace file left by an earlier run for the same record set.
                        // The JSON is indented and omits null properties.
                        await File.WriteAllTextAsync(tracePath, traceJson);

                        _logger.LogInformation("[PersistenceStep] Trace d'exécution sauvegardé: {Path}", tracePath);
                    }
                    catch (Exception traceEx)
                    {
                        // Not rethrown, so a trace problem cannot turn an already completed save
                        // into a failed step.
                        _logger.LogWarning(traceEx, "[PersistenceStep] Impossible de sauvegarder le trace d'exécution");
                    }
                }

                context.LogStepEnd(nameof(PersistenceStep));

                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Persistence.Success",
                        "Data saved successfully"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[PersistenceStep] Erreur lors de la sauvegarde");
                context.LogStepEnd(nameof(PersistenceStep), null, false, ex.Message);

                // The stopwatch is not stopped on this path, so ElapsedMilliseconds is read while
                // it is still running. The exception message fills the {0} placeholder of the
                // localized text.
                return new StepResult
                {
                    Success = false,
                    Message = string.Format(
                        _localizationService.GetStringOrDefault(
                            "RSS.Pipeline.Persistence.Error",
                            "Persistence error: {0}"),
                        ex.Message),
                    ErrorCode = "PERSISTENCE_ERROR",
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds,
                    ContinuePipeline = false
                };
            }
        }
        
        private async Task SaveEnrichedXmlForDebugAsync(int recordSetId, string processedContent, RssProcessingContext context)
        {
            try
            {
                // Seulement en mode debug ou développement
                var isDebugMode = Environment.GetEnvironmentVariable("RSS_DEBUG") == "true" ||
                                  _logger.IsEnabled(Microsoft.Extensions.Logging.LogLevel.Debug);

                if (!isDebugMode)
                    return;

                var cacheDir = Path.Combine(Path.Combine("d:\\Medias", "misc", "cache", "rss", recordSetId.ToString()));
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }

                var enrichedPath = Path.Combine(cacheDir, "enriched.debug.xml");

                var doc = XDocument.Parse(processedContent);

                // Ajouter des commentaires informatifs au début du document
                var formattedXml = doc.ToString();
                var debugXml = $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                    "<!-- \n" +
                    "    DEBUG FILE - XML après plugins, avant transformation TVTools\n" +
                    $"    Généré le : {DateTime.Now:yyyy-MM-dd HH:mm:ss}\n" +
                    "    Pipeline RSS V2 - Étape 3 (après PluginApplicationStep)\n" +
                    "    \n" +
                    "    Plugins appliqués :\n" +
                    "    - MalformedRssFixerPlugin (priorité 200)\n" +
                    "    - ITunesRssPlugin (priorité 100)  \n" +
                    "    - WebContentEnricherPlugin (priorité 80)\n" +
                    "    \n" +
                    "    Ce fichier montre le RSS enrichi AVANT transformation en format TVTools.\n" +
                    "    Pour voir l'original : source.xml\n" +
                    "    Pour voir le résultat final : recordset.xml\n" +
                    "-->\n" +
                    $"{formattedXml}";

                await File.WriteAllTextAsync(enrichedPath, debugXml);

                _logger.LogDebug("[Debug] XML enrichi sauvegardé dans : {Path}", enrichedPath);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Impossible de sauvegarder le XML enrichi pour debug");
            }
        }
    }
}
