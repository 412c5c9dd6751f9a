using System.Diagnostics;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Plugins;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Models.RSS;
using TVTools.Plugins.Interfaces;
using TVTools.Plugins.Interfaces.Models;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Pipeline.Steps
{
    /// <summary>
    /// Runs the universal plug-ins on the transformed items, stage after stage; the items they
    /// keep, with the fields they add, become the RecordSet's items.
    /// </summary>
    public class PluginExecutionStep : IRssProcessingStep
    {
        private static readonly ProcessingStage[] ItemStages =
        {
            ProcessingStage.PostTransform, ProcessingStage.FilterProcessing, ProcessingStage.Enrichment,
            ProcessingStage.PostProcess, ProcessingStage.PrePersist
        };

        // element of a TVToolsDatas item <-> field name of the plug-ins
        private static readonly Dictionary<string, string> FieldNames = new Dictionary<string, string>
        {
            ["Title"] = "title", ["Description"] = "description", ["Link"] = "link", ["PubDate"] = "pubDate",
            ["Category"] = "category", ["Enclosure"] = "enclosure", ["Rights"] = "rights"
        };

        private readonly IUnifiedPluginManager _pluginManager;
        private readonly ITVToolsConfiguration _tvToolsConfig;
        private readonly ILocalizationService _localizationService;
        private readonly ILogger<PluginExecutionStep> _logger;

        public string StepName => "Plugin Execution";
        public int Order => 4;

        public PluginExecutionStep(
            IUnifiedPluginManager pluginManager,
            ITVToolsConfiguration tvToolsConfig,
            ILocalizationService localizationService,
            ILogger<PluginExecutionStep> logger)
        {
            _pluginManager = pluginManager ?? throw new ArgumentNullException(nameof(pluginManager));
            _tvToolsConfig = tvToolsConfig;
            _localizationService = localizationService ?? throw new ArgumentNullException(nameof(localizationService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool CanSkip(RssProcessingContext context)
        {
            return context.Request.Mode == ProcessingMode.ValidateOnly ||
                   context.TransformResult?.Success != true ||
                   string.IsNullOrEmpty(context.TransformResult.TransformedXml);
        }

        public async Task<StepResult> ExecuteAsync(RssProcessingContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            context.LogStepStart(nameof(PluginExecutionStep));

            var doc = XDocument.Parse(context.TransformResult.TransformedXml);
            var itemsElement = doc.Root?.Element("Items");
            if (itemsElement == null)
            {
                context.LogStepEnd(nameof(PluginExecutionStep), new Dictionary<string, object> { ["skipped"] = "no Items" });
                return new StepResult { Success = true, Message = "No items", ElapsedMilliseconds = stopwatch.ElapsedMilliseconds };
            }

            // each item keeps its element, so that attributes (enclosure type) stay as they were
            var originals = new Dictionary<PreviewItem, XElement>(ReferenceEqualityComparer.Instance);
            var items = new List<PreviewItem>();
            foreach (var element in itemsElement.Elements("Item"))
            {
                var item = ToPreviewItem(element);
                originals[item] = element;
                items.Add(item);
            }
            var applied = new List<string>();
            var pluginContext = new UniversalPluginContext
            {
                FeedUrl = context.Request.Url,
                RecordSetId = context.Request.ExistingRecordSetId ?? context.RecordSetId,
                MediasDir = _tvToolsConfig?.MediasDir,
                Services = new PluginServices { Logger = _logger }
            };

            foreach (var stage in ItemStages)
            {
                pluginContext.CurrentStage = stage;
                foreach (var plugin in await _pluginManager.GetPluginsForStageAsync(stage))
                {
                    pluginContext.Items = items;
                    if (!plugin.CanProcess(items, pluginContext))
                    {
                        continue;
                    }
                    var result = await plugin.ProcessAsync(items, pluginContext);
                    if (result.Success && result.Output is List<PreviewItem> output)
                    {
                        items = output;
                        applied.Add(plugin.Name);
                    }
                    else
                    {
                        // a failing plug-in leaves the items as they were
                        context.Warnings.Add(string.Format(
                            _localizationService.GetStringOrDefault("RSS.Pipeline.Plugin.PluginError", "[Plugin {0}] {1}"),
                            plugin.Name, result.ErrorMessage));
                    }
                }
            }

            itemsElement.ReplaceNodes(items.Select(i => ToElement(i, originals.TryGetValue(i, out var e) ? e : null)).ToList());
            context.TransformResult.TransformedXml = doc.Declaration + Environment.NewLine + doc.ToString();
            context.TransformResult.TransformedJson = System.Text.Json.JsonSerializer.Serialize(items.Select(i => i.Fields));
            context.Statistics.ItemsProcessed = items.Count;
            context.Statistics.PluginTransformTimeMs = stopwatch.ElapsedMilliseconds;

            _logger.LogInformation($"[PluginExecutionStep] {applied.Count} plugin(s) appliqué(s): {string.Join(", ", applied)} - {items.Count} items");
            context.LogStepEnd(nameof(PluginExecutionStep), new Dictionary<string, object> { ["plugins"] = applied, ["items"] = items.Count });
            return new StepResult
            {
                Success = true,
                Message = string.Format(_localizationService.GetStringOrDefault("RSS.Pipeline.Plugin.Success", "{0} plugin(s) applied successfully"), applied.Count),
                ElapsedMilliseconds = stopwatch.ElapsedMilliseconds
            };
        }

        private static PreviewItem ToPreviewItem(XElement element)
        {
            var item = new PreviewItem();
            foreach (var child in element.Elements())
            {
                var name = FieldNames.TryGetValue(child.Name.LocalName, out var field) ? field : XmlConvert.DecodeName(child.Name.LocalName);
                item.Fields[name] = child.Value;
            }
            return item;
        }

        private static XElement ToElement(PreviewItem item, XElement original)
        {
            var element = original != null ? new XElement(original) : new XElement("Item");
            foreach (var field in item.Fields)
            {
                var name = FieldNames.FirstOrDefault(p => p.Value == field.Key).Key ?? XmlConvert.EncodeLocalName(field.Key);
                var child = element.Element(name);
                if (child == null)
                {
                    element.Add(new XElement(name, ToText(field.Value)));
                }
                else if (child.Value != ToText(field.Value))
                {
                    child.Value = ToText(field.Value);
                }
            }
            return element;
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null: return "";
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
                default: return System.Text.Json.JsonSerializer.Serialize(value);
            }
        }
    }
}
