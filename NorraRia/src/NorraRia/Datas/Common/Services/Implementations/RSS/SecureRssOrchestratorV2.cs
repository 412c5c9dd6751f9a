/*
 * Runs an RSS request through a fixed chain of processing steps and turns the outcome into a
 * result object. The steps are resolved once from the service provider when the orchestrator is
 * built, sorted by their Order, and then reused by every call. Per-call state lives only in an
 * RssProcessingContext that each step receives in turn. The main ProcessRssFeedAsync(request)
 * walks the steps under a two-minute budget and stops at the first failure unless that step asks
 * to continue. Refresh, validation, preview and the url-based overload each build a request with a
 * different mode, delegate to it, and reshape its result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline;
using NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// SecureRssOrchestratorV2 - Orchestrateur RSS sécurisé avec pipeline d'étapes.
    /// Chaque étape a une responsabilité unique et peut être testée indépendamment.
    /// </summary>
    public class SecureRssOrchestratorV2 : IRssOrchestrator
    {
        #region Champs privés

        /// <summary>
        /// Used only while building the pipeline, so the steps are resolved once and held for the
        /// orchestrator's whole lifetime.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Supplies the stored metadata (source URL, encoding) of an existing RecordSet; refresh
        /// and preview rebuild their requests from it.
        /// </summary>
        private readonly IRssPersistenceService _persistenceService;
        private readonly ILogger<SecureRssOrchestratorV2> _logger;
        /// <summary>
        /// Built once in the constructor and only read afterwards, so concurrent calls share the
        /// same step instances and all run-specific data has to travel through the context.
        /// </summary>
        private readonly List<IRssProcessingStep> _pipeline;

        #endregion

        #region Constructeur

        /// <summary>
        /// Each dependency is null-checked first; GetRequiredService then throws if any step type
        /// is not registered, so construction fails instead of producing a partial pipeline.
        /// </summary>
        public SecureRssOrchestratorV2(
            IServiceProvider serviceProvider,
            IRssPersistenceService persistenceService,
            ILogger<SecureRssOrchestratorV2> logger)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _persistenceService = persistenceService ?? throw new ArgumentNullException(nameof(persistenceService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Initialiser le pipeline d'étapes
            _pipeline = InitializePipeline();
        }

        /// <summary>
        /// Initialise le pipeline avec les étapes dans l'ordre d'exécution.
        /// </summary>
        private List<IRssProcessingStep> InitializePipeline()
        {
            // This list order is only a starting point: sorting by Order decides execution, and
            // because LINQ OrderBy is stable, steps with equal Order keep the order listed here.
            var steps = new List<IRssProcessingStep>
            {
                _serviceProvider.GetRequiredService<SecurityValidationStepV2>(),
                _serviceProvider.GetRequiredService<MappingDetectionStep>(),
                _serviceProvider.GetRequiredService<PluginApplicationStep>(),
                _serviceProvider.GetRequiredService<TransformationStep>(),
                _serviceProvider.GetRequiredService<PluginExecutionStep>(),
                _serviceProvider.GetRequiredService<HtmlSanitizationStep>(),
                _serviceProvider.GetRequiredService<TranslationStep>(),
                _serviceProvider.GetRequiredService<MediaProcessingStep>(),
                _serviceProvider.GetRequiredService<PersistenceStep>()
            };

            // Trier par ordre d'exécution
            return steps.OrderBy(s => s.Order).ToList();
        }

        #endregion

        #region Méthodes principales

        /// <summary>
        /// Traite un flux RSS de bout en bout avec le pipeline V2.
        /// </summary>
        public async Task<RssProcessingResult> ProcessRssFeedAsync(RssProcessingRequest request)
        {
            // Validation du contrat d'entrée
            if (request == null || string.IsNullOrWhiteSpace(request.Url))
            {
                // CreateErrorResult is called with no error codes, so Errors stays empty and the
                // caller sees only Message; no timing, context or trace is produced.
                return CreateErrorResult("Requête invalide ou URL manquante");
            }

            // The two-minute budget covers the whole run, not each step, and disposal at method
            // end releases its timer. The literal 2 in the log and messages below repeats this
            // value and does not follow it automatically.
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            var stopwatch = Stopwatch.StartNew();

            // The context carries the request and token plus everything steps produce
            // (RecordSetId, TransformResult, Statistics, Warnings, Trace) from one step to the
            // next.
            var context = new RssProcessingContext
            {
                Request = request,
                StartTime = DateTime.UtcNow,
                CancellationToken = cts.Token
            };

            // Initialiser le trace si demandé
            if (request.AdditionalData?.ContainsKey("doc-trace") == true &&
                request.AdditionalData["doc-trace"]?.ToString() == "true")
            {
                // Tracing starts only when AdditionalData holds a "doc-trace" entry whose
                // ToString() is exactly lowercase "true"; a string "true" enables it, a string
                // "TRUE" does not.
                context.Trace = new Models.RSS.Tracing.ExecutionTrace
                {
                    Url = request.Url,
                    Mode = request.Mode,
                    StartTime = DateTime.UtcNow
                };
                _logger.LogInformation($"[TRACE] Trace d'exécution activé pour {request.Url}");
            }

            // Le résultat trace l'état courant de l'exécution
            var result = new RssProcessingResult
            {
                Statistics = context.Statistics
            };

            try
            {
                _logger.LogInformation($"[SECURE_RSS_V2] Début traitement - URL: {request.Url}, Mode: {request.Mode}, Timeout: {2}min");
                
                // Exécuter chaque étape du pipeline
                foreach (var step in _pipeline)
                {
                    // Vérifier l'annulation avant de commencer une nouvelle étape
                    if (cts.Token.IsCancellationRequested)
                    {
                        // Checked before each step, this catches a timeout that fired after the
                        // previous step finished. GLOBAL_TIMEOUT has no '|', so ValidateFeedAsync
                        // files it under VALIDATION_ERROR.
                        _logger.LogWarning($"[SECURE_RSS_V2] Traitement annulé par timeout global après {stopwatch.ElapsedMilliseconds}ms");
                        result.Success = false;
                        result.Message = $"Traitement annulé: timeout de {2} minutes dépassé";
                        result.Errors.Add("GLOBAL_TIMEOUT");
                        break;
                    }
                    
                    // A skipped step adds nothing to Errors and does not affect whether the run
                    // succeeds.
                    if (step.CanSkip(context))
                    {
                        _logger.LogDebug($"[SECURE_RSS_V2] Skip étape: {step.StepName}");
                        continue;
                    }

                    _logger.LogInformation($"[SECURE_RSS_V2] Exécution étape: {step.StepName}");
                    
                    // IMPORTANT: Exécuter l'étape avec le token de timeout global
                    // pour que le timeout s'applique à toutes les étapes
                    var stepTask = step.ExecuteAsync(context);
                    
                    // Attendre avec timeout global - dès que le timeout est atteint, on arrête
                    var completedTask = await Task.WhenAny(
                        stepTask, 
                        Task.Delay(Timeout.Infinite, cts.Token)
                    );
                    
                    // WhenAny races the step against a delay that ends only when the token is
                    // cancelled, and it does not throw, so a timeout shows up as the delay task
                    // winning. The orchestrator then stops waiting, but the step itself stops only
                    // if it observes context.CancellationToken. The entry "TIMEOUT|StepName" is
                    // later split into code TIMEOUT and the step name.
                    if (completedTask != stepTask)
                    {
                        // Le timeout global a été atteint
                        _logger.LogError($"[SECURE_RSS_V2] Timeout global atteint pendant l'étape {step.StepName}");
                        result.Success = false;
                        result.Message = $"Timeout global de {2} minutes atteint pendant '{step.StepName}'";
                        result.Errors.Add($"TIMEOUT|{step.StepName}");
                        break; // Sortir de la boucle des étapes
                    }
                    
                    // Récupérer le résultat de l'étape
                    var stepResult = await stepTask;
                    
                    // stepTask was awaited just above only after it won the race, so that await
                    // does not block; an exception thrown inside the step surfaces there and ends
                    // up in the catch below.
                    if (!stepResult.Success)
                    {
                        _logger.LogError($"[SECURE_RSS_V2] Échec étape {step.StepName}: {stepResult.Message}");
                        result.Success = false;
                        result.Message = $"Échec à l'étape '{step.StepName}': {stepResult.Message}";
                        // Format: ERROR_CODE|Message si ErrorCode disponible, sinon juste Message
                        var errorEntry = !string.IsNullOrEmpty(stepResult.ErrorCode) 
                            ? $"{stepResult.ErrorCode}|{stepResult.Message}" 
                            : stepResult.Message;
                        // With ErrorCode "X" and Message "bad feed" the entry is "X|bad feed";
                        // with no code it is just "bad feed".
                        result.Errors.Add(errorEntry);
                        
                        // Si l'étape indique de continuer malgré l'échec
                        if (stepResult.ContinuePipeline)
                        {
                            // A failed step that continues still leaves its entry in Errors, so
                            // the run ends unsuccessful even if every later step succeeds.
                            continue;
                        }
                        break;
                    }

                    _logger.LogInformation($"[SECURE_RSS_V2] Étape {step.StepName} réussie en {stepResult.ElapsedMilliseconds}ms");
                }

                // Si pas d'erreurs → succès
                if (!result.Errors.Any())
                {
                    // Success is set true only here, so any entry in Errors, whether from a
                    // failure, a timeout or a continued failure, keeps the run unsuccessful.
                    result.Success = true;
                    result.RecordSetId = context.RecordSetId;
                    result.Message = BuildSuccessMessage(context);
                    // Items holds the items of the run as the plug-in step left them (its JSON of
                    // their fields); the failure paths never assign it. GeneratePreviewAsync takes
                    // its items and TotalItems from here.
                    result.Items = System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, object>>>(context.TransformResult?.TransformedJson ?? "[]")
                        .Select(fields => new Models.Shared.PreviewItem { Fields = fields }).ToList();
                    
                    // Logs both ItemsProcessed counters at warning level; since result.Statistics
                    // was assigned from context.Statistics, they show whether the steps' updates
                    // reached the result.
                    _logger.LogWarning(
                        $"[DEBUG RSS V2] Stats après succès - Context.ItemsProcessed: {context.Statistics.ItemsProcessed}, " +
                        $"Result.ItemsProcessed: {result.Statistics.ItemsProcessed}");
                }

                // Ajouter les warnings
                result.Warnings.AddRange(context.Warnings);
            }
            catch (Exception ex)
            {
                // Errors receives ex.ToString(), which includes the stack trace, while Message
                // holds only ex.Message. Context warnings are not copied on this path, because
                // that AddRange sits inside the try after the loop.
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur inattendue");
                result.Success = false;
                result.Message = $"Erreur inattendue: {ex.Message}";
                result.Errors.Add(ex.ToString());
            }
            finally
            {
                // Runs on every path, so failed and timed-out runs still report elapsed time, and
                // any trace is attached whatever the outcome.
                stopwatch.Stop();
                result.Statistics.ProcessingTimeMs = stopwatch.ElapsedMilliseconds;

                // Inclure le trace dans le résultat
                if (context.Trace != null)
                {
                    result.ExecutionTrace = context.Trace;
                    _logger.LogDebug($"[SECURE_RSS_V2] ExecutionTrace incluse dans le résultat");
                }

                _logger.LogInformation(
                    $"[SECURE_RSS_V2] Traitement terminé - " +
                    $"Succès: {result.Success}, RecordSet: {result.RecordSetId}, " +
                    $"Items: {result.Statistics.ItemsProcessed}, Temps: {stopwatch.ElapsedMilliseconds}ms");
            }

            return result;
        }

        /// <summary>
        /// Rafraîchit un RecordSet existant.
        /// </summary>
        public async Task<RssProcessingResult> RefreshRssFeedAsync(int recordSetId, RefreshOptions? options = null)
        {
            // With no options, a default RefreshOptions supplies DownloadMedia, MaxItems and
            // PreserveRecentFiles.
            options ??= new RefreshOptions();
            
            _logger.LogInformation($"[SECURE_RSS_V2] Rafraîchissement RecordSet {recordSetId}");

            try
            {
                // Charger le RecordSet existant via le service
                var existingMetadata = await _persistenceService.LoadMetadataAsync(recordSetId);
                // An unknown id returns an error before any pipeline run, with no Errors entries.
                if (existingMetadata == null)
                {
                    return CreateErrorResult($"RecordSet {recordSetId} introuvable");
                }

                // Créer une requête basée sur le RecordSet existant
                var request = new RssProcessingRequest
                {
                    Url = existingMetadata.SourceUrl,
                    Encoding = existingMetadata.Encoding,
                    Mode = ProcessingMode.Update,
                    ExistingRecordSetId = recordSetId,
                    DownloadMedia = options.DownloadMedia,
                    MaxItems = options.MaxItems,
                    PreserveRecentFiles = options.PreserveRecentFiles
                };

                // ProcessRssFeedAsync catches its own failures, so the catch below mainly sees
                // failures from LoadMetadataAsync; the exception message then appears in both
                // Message and the single Errors entry.
                return await ProcessRssFeedAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur rafraîchissement RecordSet {recordSetId}");
                return CreateErrorResult($"Erreur rafraîchissement: {ex.Message}", ex.Message);
            }
        }

        /// <summary>
        /// Valide un flux RSS sans le sauvegarder.
        /// </summary>
        public async Task<RssValidationResult> ValidateFeedAsync(string url, string? encoding = null)
        {
            try
            {
                _logger.LogInformation($"[SECURE_RSS_V2] Validation flux - URL: {url}");

                var request = new RssProcessingRequest
                {
                    Url = url,
                    Encoding = encoding,
                    Mode = ProcessingMode.ValidateOnly
                };

                // Runs the full pipeline in ValidateOnly mode; whether a given step runs in that
                // mode is decided by its CanSkip.
                var result = await ProcessRssFeedAsync(request);

                var validation = new RssValidationResult
                {
                    IsValid = result.Success
                };

                // A rejected request from the early return has no Errors entries, so IsValid comes
                // back false with no error listed.
                if (!result.Success)
                {
                    foreach (var error in result.Errors)
                    {
                        // Parser les erreurs formatées "CODE|Message"
                        if (error.Contains('|'))
                        {
                            // Splitting with a limit of 2 keeps any later '|' inside the message:
                            // "TIMEOUT|Mapping" gives code TIMEOUT and message "Mapping", and
                            // "A|b|c" gives A and "b|c".
                            var parts = error.Split('|', 2);
                            validation.AddError(parts[0], parts[1]);
                        }
                        else
                        {
                            validation.AddError("VALIDATION_ERROR", error);
                        }
                    }
                }

                return validation;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur validation flux {url}");
                var errorResult = new RssValidationResult { IsValid = false };
                errorResult.AddError("VALIDATION_ERROR", $"Erreur validation: {ex.Message}");
                return errorResult;
            }
        }

        /// <summary>
        /// Génère un aperçu sans créer de RecordSet.
        /// </summary>
        public async Task<RssPreviewResult> GeneratePreviewAsync(int recordSetId, int maxItems = 10)
        {
            try
            {
                _logger.LogInformation($"[SECURE_RSS_V2] Génération preview RecordSet {recordSetId}");

                // Charger le RecordSet existant via le service
                var metadata = await _persistenceService.LoadMetadataAsync(recordSetId);
                if (metadata == null)
                {
                    return new RssPreviewResult
                    {
                        Success = false,
                        ErrorMessage = $"RecordSet {recordSetId} introuvable"
                    };
                }

                // Reuses the stored source URL and encoding, caps the run at maxItems, and turns
                // media downloads off.
                var request = new RssProcessingRequest
                {
                    Url = metadata.SourceUrl,
                    Encoding = metadata.Encoding,
                    Mode = ProcessingMode.Preview,
                    ExistingRecordSetId = recordSetId,
                    MaxItems = maxItems,
                    DownloadMedia = false // Pas de téléchargement pour preview
                };

                var result = await ProcessRssFeedAsync(request);

                // TotalItems is the count of items returned by this capped run, not the number of
                // items in the feed.
                return new RssPreviewResult
                {
                    Success = result.Success,
                    Items = result.Items,
                    ErrorMessage = result.Success ? null : result.Message,
                    TotalItems = result.Items.Count,
                    RecordSetId = recordSetId
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"[SECURE_RSS_V2] Erreur génération preview {recordSetId}");
                return new RssPreviewResult
                {
                    Success = false,
                    ErrorMessage = $"Erreur preview: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Méthode de compatibilité avec l'interface existante.
        /// </summary>
        public async Task<RssProcessingResult> ProcessRssFeedAsync(
            string url, 
            int recordSetId, 
            RssProcessingOptions? options = null)
        {
            _logger.LogInformation($"[SECURE_RSS_V2] Appel méthode de compatibilité");

            // Always runs in Update mode with PreserveRecentFiles true. Without options, media is
            // downloaded and MaxItems is 10; options override only those two values and Encoding.
            var request = new RssProcessingRequest
            {
                Url = url,
                ExistingRecordSetId = recordSetId,
                Mode = ProcessingMode.Update,
                DownloadMedia = options?.DownloadMedia ?? true,
                MaxItems = options?.MaxItems ?? 10,
                Encoding = options?.Encoding,
                PreserveRecentFiles = true
            };

            return await ProcessRssFeedAsync(request);
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Gets a fresh ProcessingStatistics tied to no context; errors may be empty, as in the
        /// invalid-request and missing-RecordSet cases.
        /// </summary>
        private RssProcessingResult CreateErrorResult(string message, params string[] errors)
        {
            var result = new RssProcessingResult
            {
                Success = false,
                Message = message,
                Statistics = new ProcessingStatistics()
            };
            result.Errors.AddRange(errors);
            return result;
        }

        /// <summary>
        /// Both numbers come from the context's statistics as the steps left them; for example, 12
        /// items processed and 3 media downloaded give "... - 12 items, 3 médias".
        /// </summary>
        private string BuildSuccessMessage(RssProcessingContext context)
        {
            var items = context.Statistics.ItemsProcessed;
            var media = context.Statistics.MediaDownloaded;
            
            return $"Flux traité avec succès (SÉCURISÉ V2) - {items} items, {media} médias";
        }

        #endregion
    }
}
