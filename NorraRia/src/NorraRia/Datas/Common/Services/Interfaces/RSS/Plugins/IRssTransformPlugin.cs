using System.Xml.Linq;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Common.Services.Interfaces.RSS.Plugins
{
    /// <summary>
    /// A plug-in that transforms the parsed source feed before its transformation to the
    /// RecordSet's XML (PluginApplicationStep); the highest Priority runs first.
    /// </summary>
    public interface IRssTransformPlugin
    {
        string PluginId { get; }
        string Name { get; }
        string Description { get; }
        string Version { get; }
        int Priority { get; }
        bool IsEnabled { get; }
        bool CanTransform(XDocument document, string? sourceUrl);
        Task<RssTransformResult> TransformAsync(XDocument document, RssTransformContext context);
    }

    /// <summary>
    /// What a transform plug-in gets: the feed's URL and encoding, the run's cancellation and a logger.
    /// </summary>
    public class RssTransformContext
    {
        public string? SourceUrl { get; set; }
        public string? Encoding { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public ILogger? Logger { get; set; }
    }

    /// <summary>
    /// A transform plug-in's answer: the transformed document, or why not.
    /// </summary>
    public class RssTransformResult
    {
        public bool Success { get; set; }
        public XDocument? Document { get; set; }
        public string? ErrorMessage { get; set; }
        public long TransformDurationMs { get; set; }
        public Dictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();
        public List<string> Warnings { get; set; } = new List<string>();

        public static RssTransformResult CreateSuccess(XDocument document, Dictionary<string, object>? metadata = null)
        {
            return new RssTransformResult { Success = true, Document = document, Metadata = metadata ?? new Dictionary<string, object>() };
        }

        public static RssTransformResult CreateFailure(string errorMessage)
        {
            return new RssTransformResult { Success = false, ErrorMessage = errorMessage };
        }
    }

    /// <summary>
    /// The transform plug-ins of the host (registered as IRssTransformPlugin).
    /// </summary>
    public interface IRssPluginManager
    {
        List<IRssTransformPlugin> FindApplicablePlugins(XDocument document, string? sourceUrl);
        Task<RssTransformReport> ApplyTransformsWithReportAsync(XDocument document, RssTransformContext context);
    }

    /// <summary>
    /// The document after all applicable plug-ins (null when none transformed it) and what each did.
    /// </summary>
    public class RssTransformReport
    {
        public XDocument? FinalDocument { get; set; }
        public List<RssTransformDetail> TransformDetails { get; set; } = new List<RssTransformDetail>();
    }

    public class RssTransformDetail
    {
        public string PluginName { get; set; } = "";
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public long DurationMs { get; set; }
    }
}
