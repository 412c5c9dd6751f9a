using System.Diagnostics;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Translation of the items into the language asked ("targetLanguage" in the request's
    /// AdditionalData) with the translation key of the settings (Translation:ClaudeApiKey).
    /// No translation server is reachable from this build: the step runs only when both are
    /// given, and then leaves the items as they are with a warning.
    /// </summary>
    public class TranslationStep : IRssProcessingStep
    {
        private readonly IConfiguration _configuration;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger<TranslationStep> _logger;

        public string StepName => "Translation";
        public int Order => 4;

        public TranslationStep(IConfiguration configuration, ILocalizationService localizationService, ILogger<TranslationStep> logger)
        {
            _configuration = configuration;
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool CanSkip(RssProcessingContext context)
        {
            var target = context.Request.AdditionalData?.GetValueOrDefault("targetLanguage")?.ToString();
            return string.IsNullOrEmpty(target) || string.IsNullOrEmpty(_configuration?["Translation:ClaudeApiKey"]);
        }

        public Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            _logger.LogWarning("[TranslationStep] Aucun service de traduction disponible - items non traduits");
            context.Warnings.Add(_localizationService.GetStringOrDefault("RSS.Pipeline.Translation.Unavailable", "Translation service unavailable - items not translated"));
            return Task.FromResult(new StepResult { Success = true, Message = "Translation skipped", ElapsedMilliseconds = stopwatch.ElapsedMilliseconds });
        }
    }
}
