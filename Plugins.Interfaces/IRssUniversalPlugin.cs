using TVTools.Plugins.Interfaces.Models;

namespace TVTools.Plugins.Interfaces
{
    /// <summary>
    /// What every plug-in tells about itself.
    /// </summary>
    public interface IPlugin
    {
        string PluginId { get; }
        string Name { get; }
        string Description { get; }
        string Version { get; }
        string Author { get; }
        int Priority { get; }
        bool IsEnabled { get; set; }

        Task InitializeAsync(Dictionary<string, object> configuration = null);
        Task DisposeAsync();
    }

    /// <summary>
    /// An RSS plug-in run by the pipeline at the stages it names.
    /// </summary>
    public interface IRssUniversalPlugin : IPlugin
    {
        ProcessingStage SupportedStages { get; }
        string[] Tags { get; }
        string ConfigurationSchema { get; }

        bool CanProcess(object input, UniversalPluginContext context);
        Task<PluginResult> ProcessAsync(object input, UniversalPluginContext context);
    }

    /// <summary>
    /// Stages of the pipeline where a plug-in may run (a plug-in names one or more).
    /// </summary>
    [Flags]
    public enum ProcessingStage
    {
        None = 0,
        PreProcess = 1,
        PostTransform = 2,
        FilterProcessing = 4,
        Enrichment = 8,
        PostProcess = 16,
        PrePersist = 32
    }

    /// <summary>
    /// Level of a message a plug-in logs through the pipeline.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical
    }

    /// <summary>
    /// What a plug-in gets from the pipeline at each call.
    /// </summary>
    public partial class UniversalPluginContext
    {
        public ProcessingStage CurrentStage { get; set; }
        public string FeedUrl { get; set; }
        public int RecordSetId { get; set; }
        public string MediasDir { get; set; }
        public PluginServices Services { get; set; }
    }

    /// <summary>
    /// The pipeline's services handed to the plug-ins (its logger).
    /// </summary>
    public class PluginServices
    {
        public Microsoft.Extensions.Logging.ILogger Logger { get; set; }

        public void Log(string message, LogLevel level = LogLevel.Information)
        {
            if (Logger != null) Microsoft.Extensions.Logging.LoggerExtensions.Log(Logger, (Microsoft.Extensions.Logging.LogLevel)(int)level, message);
        }

        public void LogInformation(string message) => Log(message, LogLevel.Information);
        public void LogWarning(string message) => Log(message, LogLevel.Warning);
        public void LogError(string message) => Log(message, LogLevel.Error);
    }

    /// <summary>
    /// What a plug-in hands back: its output (the items, maybe filtered) and a few figures.
    /// </summary>
    public partial class PluginResult
    {
        public bool Success { get; set; }
        public object Output { get; set; }
        public string ErrorMessage { get; set; }
        public Dictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();
    }
}
