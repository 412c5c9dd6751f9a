using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces.RSS.Plugins;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Plugins
{
    /// <summary>
    /// Runs the registered transform plug-ins (IRssTransformPlugin) that accept a document, by
    /// descending Priority, each on the previous one's output.
    /// </summary>
    public class RssPluginManager : IRssPluginManager
    {
        private readonly List<IRssTransformPlugin> _plugins;
        private readonly ILogger<RssPluginManager> _logger;

        public RssPluginManager(IEnumerable<IRssTransformPlugin> plugins, ILogger<RssPluginManager> logger)
        {
            _plugins = plugins.ToList();
            _logger = logger;
        }

        public List<IRssTransformPlugin> FindApplicablePlugins(XDocument document, string? sourceUrl)
        {
            return _plugins.Where(p => p.IsEnabled && p.CanTransform(document, sourceUrl))
                .OrderByDescending(p => p.Priority)
                .ToList();
        }

        public async Task<RssTransformReport> ApplyTransformsWithReportAsync(XDocument document, RssTransformContext context)
        {
            var report = new RssTransformReport();
            context.Logger ??= _logger;
            var current = document;
            // Applicability and order are decided once, against the input document and not the
            // intermediate results. A plug-in that accepts the original still runs after an
            // earlier plug-in has changed it.
            foreach (var plugin in FindApplicablePlugins(document, context.SourceUrl))
            {
                var detail = new RssTransformDetail { PluginName = plugin.Name };
                try
                {
                    var result = await plugin.TransformAsync(current, context);
                    // A result that claims success without a document counts as a failure, so
                    // current keeps the last good document.
                    detail.Success = result.Success && result.Document != null;
                    detail.ErrorMessage = result.ErrorMessage;
                    detail.DurationMs = result.TransformDurationMs;
                    if (detail.Success)
                    {
                        current = result.Document!;
                        // Only a successful plug-in sets FinalDocument. If none succeeds, it keeps
                        // RssTransformReport's default.
                        report.FinalDocument = current;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation escapes instead of becoming a plug-in failure, and the partial
                    // report is dropped.
                    throw;
                }
                catch (Exception ex)
                {
                    // Any other exception fails only this plug-in. The next one runs on the last
                    // good document.
                    _logger.LogError(ex, $"[PLUGINS] {plugin.Name}: erreur de transformation");
                    detail.Success = false;
                    detail.ErrorMessage = ex.Message;
                }
                report.TransformDetails.Add(detail);
            }
            return report;
        }
    }
}
