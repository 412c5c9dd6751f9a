/*
 * Runs the RSS plugins over the parsed feed XML as one step of the processing pipeline, and does
 * not stop the pipeline in any path. ExecuteAsync makes sure the context holds an XDocument,
 * parsing ProcessedContent if needed. It asks the plugin manager which plugins fit that document
 * and the request URL, then applies them and collects a report. It writes the final document back
 * to both ProcessedContent and XmlDocument, and turns failed plugins into warnings. Every return
 * reports Success = true, including parse failures and exceptions.
 */
namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Microsoft.Extensions.Logging;
    using NorraRia.Datas.Common.Services.Interfaces;
    using NorraRia.Datas.Common.Services.Interfaces.RSS.Plugins;

    /// <summary>
    /// Étape de pipeline qui applique les transformations des plugins RSS.
    /// Opère sur le XML parsé pour des transformations structurées.
    /// </summary>
    public class PluginApplicationStep : IRssProcessingStep
    {
        /// <summary>
        /// The same manager both selects the applicable plugins and applies them, so the selection
        /// and the transforms come from one source.
        /// </summary>
        private readonly IRssPluginManager _pluginManager;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger<PluginApplicationStep> _logger;

        /// <summary>
        /// Nom de l'étape.
        /// </summary>
        public string StepName => "Plugin Application";

        /// <summary>
        /// Ordre d'exécution.
        /// </summary>
        public int Order => 3;

        /// <summary>
        /// Initialise une nouvelle instance de PluginApplicationStep.
        /// </summary>
        public PluginApplicationStep(
            IRssPluginManager pluginManager,
            ILocalizationService localizationService,
            ILogger<PluginApplicationStep> logger)
        {
            // Null dependencies are rejected here, so ExecuteAsync can use all three fields
            // without checks.
            _pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Vérifie si l'étape peut être sautée.
        /// </summary>
        public bool CanSkip(RssProcessingContext context)
        {
            // Returns true only for Preview and ValidateOnly; every other mode runs the plugins.
            return context.Request.Mode == NorraRia.Models.RSS.ProcessingMode.Preview ||
                   context.Request.Mode == NorraRia.Models.RSS.ProcessingMode.ValidateOnly;
        }

        /// <summary>
        /// Exécute l'application des plugins.
        /// </summary>
        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            // Started before the try so that every return, including the catch path, can report
            // the elapsed time in ElapsedMilliseconds.
            var stopwatch = Stopwatch.StartNew();

            try
            {
                _logger.LogInformation("[PluginStep] Début application des plugins RSS");

                // Travailler directement sur le XML parsé
                var xmlDoc = context.XmlDocument;
                // A document parsed by an earlier step is reused; only when none exists is
                // ProcessedContent parsed here.
                if (xmlDoc == null)
                {
                    // Si pas de XML parsé, essayer de parser le contenu traité
                    try
                    {
                        // XDocument.Parse throws on null or malformed content, and the catch below
                        // handles that. On success the document is stored on the context so later
                        // steps see the same object.
                        xmlDoc = XDocument.Parse(context.ProcessedContent);
                        context.XmlDocument = xmlDoc;
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is logged as a warning only: the step reports success,
                        // no plugin runs and ProcessedContent is left unchanged.
                        _logger.LogWarning(ex, "[PluginStep] Impossible de parser le XML - skip plugins");
                        return new StepResult
                        {
                            Success = true,
                            Message = _localizationService.GetStringOrDefault(
                                "RSS.Pipeline.Plugin.XmlNotParsable",
                                "XML not parsable - plugins ignored"),
                            ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                        };
                    }
                }

                // Créer le contexte pour les plugins
                var transformContext = new RssTransformContext
                {
                    SourceUrl = context.Request.Url,
                    Encoding = context.SecureDownloadResult?.DetectedEncoding ?? context.Request.Encoding
                };

                // Trouver les plugins applicables
                var applicablePlugins = _pluginManager.FindApplicablePlugins(xmlDoc, context.Request.Url);

                // An empty selection ends the step early with success, and
                // ApplyTransformsWithReportAsync is never called.
                if (!applicablePlugins.Any())
                {
                    _logger.LogInformation("[PluginStep] Aucun plugin applicable trouvé");
                    return new StepResult
                    {
                        Success = true,
                        Message = _localizationService.GetStringOrDefault(
                            "RSS.Pipeline.Plugin.NoApplicablePlugins",
                            "No applicable plugins"),
                        ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                    };
                }

                _logger.LogInformation($"[PluginStep] {applicablePlugins.Count} plugin(s) applicables");

                // Appliquer les plugins directement sur le XML
                var transformReport = await _pluginManager.ApplyTransformsWithReportAsync(xmlDoc, transformContext);

                // Measured from the start of the step, so this figure also includes any XML
                // parsing and the plugin lookup, not only the transforms.
                context.Statistics.PluginTransformTimeMs = stopwatch.ElapsedMilliseconds;

                // Mettre à jour le contenu avec le XML transformé
                if (transformReport.FinalDocument != null)
                {
                    // The string and the document are replaced together so that later steps
                    // reading either one see the same transformed feed. XDocument.ToString writes
                    // the XML without its declaration.
                    context.ProcessedContent = transformReport.FinalDocument.ToString();
                    context.XmlDocument = transformReport.FinalDocument;

                    // Collecter les erreurs/warnings des plugins
                    foreach (var detail in transformReport.TransformDetails)
                    {
                        // Each failed plugin becomes one warning. With the default format, a
                        // plugin named A that fails with the message "bad" adds "[Plugin A] bad".
                        if (!detail.Success)
                        {
                            context.Warnings.Add(string.Format(
                                _localizationService.GetStringOrDefault(
                                    "RSS.Pipeline.Plugin.PluginError",
                                    "[Plugin {0}] {1}"),
                                detail.PluginName,
                                detail.ErrorMessage));
                        }
                    }

                    // Only successful details are counted. With three details of which one failed,
                    // this list holds two names and the message reads "2 plugin(s) applied
                    // successfully".
                    var appliedPlugins = transformReport.TransformDetails.Where(d => d.Success).Select(d => d.PluginName).ToList();
                    _logger.LogInformation($"[PluginStep] {appliedPlugins.Count} plugins appliqués: {string.Join(", ", appliedPlugins)}");

                    return new StepResult
                    {
                        Success = true,
                        Message = string.Format(
                            _localizationService.GetStringOrDefault(
                                "RSS.Pipeline.Plugin.Success",
                                "{0} plugin(s) applied successfully"),
                            appliedPlugins.Count),
                        ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                    };
                }

                // A null FinalDocument leaves ProcessedContent and XmlDocument as they were before
                // the plugins ran.
                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Plugin.NoTransformationApplied",
                        "No transformation applied"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
            catch (Exception ex)
            {
                // Any exception inside the step ends here. It is logged and its message is added
                // to the warnings, and the step still returns success so the pipeline continues.
                // Changes already made to the context stay in place, such as a document parsed
                // earlier in this call.
                _logger.LogError(ex, "[PluginStep] Erreur lors de l'application des plugins");
                context.Warnings.Add(string.Format(
                    _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Plugin.Error",
                        "Plugin error: {0}"),
                    ex.Message));

                // Ne pas bloquer - continuer sans transformation
                return new StepResult
                {
                    Success = true,
                    Message = _localizationService.GetStringOrDefault(
                        "RSS.Pipeline.Plugin.ErrorContinueWithoutTransform",
                        "Plugin error - continuing without transformation"),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }
        }
    }
}
