using System.Xml.Linq;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;
using NorraRia.Models.RSS.Tracing;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline
{
    /// <summary>
    /// One step of the RSS pipeline; the orchestrator runs them by Order.
    /// </summary>
    public interface IRssProcessingStep
    {
        string StepName { get; }
        int Order { get; }
        bool CanSkip(RssProcessingContext context);
        Task<StepResult> ExecuteAsync(RssProcessingContext context);
    }

    public class StepResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string ErrorCode { get; set; }
        public bool ContinuePipeline { get; set; }
        public long ElapsedMilliseconds { get; set; }
    }

    /// <summary>
    /// State of one run, handed from step to step.
    /// </summary>
    public class RssProcessingContext
    {
        public RssProcessingRequest Request { get; set; }
        public DateTime StartTime { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public ProcessingStatistics Statistics { get; set; } = new ProcessingStatistics();
        public ExecutionTrace Trace { get; set; }
        public List<string> Warnings { get; set; } = new List<string>();

        public int RecordSetId { get; set; }
        public SecureDownloadResult SecureDownloadResult { get; set; }
        public string RawContent { get; set; }
        public string ProcessedContent { get; set; }
        public XDocument XmlDocument { get; set; }
        public RssMappingModel Mapping { get; set; }
        public bool MappingModified { get; set; }
        public TransformResult TransformResult { get; set; }

        public bool IsTracingEnabled()
        {
            return Trace != null;
        }

        public void LogStepStart(string stepName)
        {
            Trace?.Steps.Add(new StepTrace { StepName = stepName, StartTime = DateTime.UtcNow });
        }

        public void LogStepEnd(string stepName, Dictionary<string, object> data = null, bool success = true, string error = null)
        {
            if (Trace == null)
            {
                return;
            }
            var step = Trace.Steps.LastOrDefault(s => s.StepName == stepName && s.EndTime == null);
            if (step == null)
            {
                step = new StepTrace { StepName = stepName, StartTime = DateTime.UtcNow };
                Trace.Steps.Add(step);
            }
            step.EndTime = DateTime.UtcNow;
            step.Data = data;
            step.Success = success && error == null;
            step.Error = error;
        }
    }
}
