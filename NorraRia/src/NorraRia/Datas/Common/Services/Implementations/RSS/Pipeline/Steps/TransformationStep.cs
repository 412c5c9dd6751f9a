using System.Diagnostics;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Turns the feed into the RecordSet's TVToolsDatas XML (and JSON) with the mapping.
    /// </summary>
    public class TransformationStep : IRssProcessingStep
    {
        private readonly IRssTransformService _transformService;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger<TransformationStep> _logger;

        public string StepName => "Transformation";
        public int Order => 3;

        public TransformationStep(
            IRssTransformService transformService,
            ILocalizationService localizationService,
            ILogger<TransformationStep> logger)
        {
            _transformService = transformService ?? throw new ArgumentNullException(nameof(transformService));
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool CanSkip(RssProcessingContext context)
        {
            return context.Request.Mode == ProcessingMode.ValidateOnly;
        }

        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            context.LogStepStart(nameof(TransformationStep));

            var result = await _transformService.TransformAsync(new TransformRequest
            {
                SourceXml = context.ProcessedContent ?? context.RawContent,
                Mapping = context.Mapping,
                Options = new TransformOptions { MaxItems = context.Request.MaxItems }
            });
            context.TransformResult = result;
            context.Statistics.ItemsProcessed = result.Items.Count;

            if (!result.Success)
            {
                var error = string.Join("; ", result.Errors);
                _logger.LogError($"[TransformStep] Échec transformation: {error}");
                context.LogStepEnd(nameof(TransformationStep), null, false, error);
                return new StepResult
                {
                    Success = false,
                    ErrorCode = "TRANSFORM_FAILED",
                    Message = string.Format(_localizationService.GetStringOrDefault("RSS.Pipeline.Transform.Error", "Transformation error: {0}"), error),
                    ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
                };
            }

            context.LogStepEnd(nameof(TransformationStep), new Dictionary<string, object> { ["items"] = result.Items.Count });
            return new StepResult
            {
                Success = true,
                Message = string.Format(_localizationService.GetStringOrDefault("RSS.Pipeline.Transform.Success", "{0} item(s) transformed"), result.Items.Count),
                ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
            };
        }
    }
}
