using System.Diagnostics;
using System.Xml.Linq;
using HtmlAgilityPack;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Removes from the items' HTML what a player must not run: scripts, frames, objects, event
    /// attributes and javascript: links.
    /// </summary>
    public class HtmlSanitizationStep : IRssProcessingStep
    {
        private static readonly string[] ForbiddenElements = { "script", "style", "iframe", "object", "embed", "form", "link", "meta", "base" };

        private readonly ILocalizationService _localizationService;
        private readonly ILogger<HtmlSanitizationStep> _logger;

        public string StepName => "HTML Sanitization";
        public int Order => 4;

        public HtmlSanitizationStep(ILocalizationService localizationService, ILogger<HtmlSanitizationStep> logger)
        {
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool CanSkip(RssProcessingContext context)
        {
            return context.Request.Mode == ProcessingMode.ValidateOnly ||
                   string.IsNullOrEmpty(context.TransformResult?.TransformedXml);
        }

        public Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            context.LogStepStart(nameof(HtmlSanitizationStep));

            var doc = XDocument.Parse(context.TransformResult.TransformedXml);
            int cleaned = 0;
            foreach (var field in doc.Descendants("Item").Elements().Where(e => !e.HasElements && e.Value.Contains('<')))
            {
                var sanitized = Sanitize(field.Value);
                if (sanitized != field.Value)
                {
                    field.Value = sanitized;
                    cleaned++;
                }
            }
            if (cleaned > 0)
            {
                context.TransformResult.TransformedXml = doc.Declaration + Environment.NewLine + doc.ToString();
            }

            _logger.LogInformation($"[HtmlSanitizationStep] {cleaned} champ(s) nettoyé(s)");
            context.LogStepEnd(nameof(HtmlSanitizationStep), new Dictionary<string, object> { ["cleaned"] = cleaned });
            return Task.FromResult(new StepResult
            {
                Success = true,
                Message = string.Format(_localizationService.GetStringOrDefault("RSS.Pipeline.Html.Success", "{0} field(s) sanitized"), cleaned),
                ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
            });
        }

        private static string Sanitize(string html)
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);
            foreach (var node in htmlDoc.DocumentNode.Descendants().Where(n => ForbiddenElements.Contains(n.Name)).ToList())
            {
                node.Remove();
            }
            foreach (var node in htmlDoc.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element))
            {
                foreach (var attribute in node.Attributes.ToList())
                {
                    if (attribute.Name.StartsWith("on", StringComparison.OrdinalIgnoreCase) ||
                        attribute.Value.TrimStart().StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                    {
                        attribute.Remove();
                    }
                }
            }
            return htmlDoc.DocumentNode.OuterHtml;
        }
    }
}
