/*
 * A plugin for the enrichment stage that selects RSS preview items with a missing or short
 * description and passes each one, with an XPath selector chosen by the feed's domain, to
 * EnrichItemAsync. The selector table built in the constructor drives everything: its keys are
 * advertised as supported URL patterns, matched by substring in CanProcess, and looked up by exact
 * host in ProcessAsync through GetDomain. ProcessAsync assumes CanProcess has already returned
 * true, since it dereferences context.Items and context.FeedUrl without null checks. A null there
 * ends in the catch block as a failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.Extensions.Logging;
using TVTools.Plugins.Interfaces;
using TVTools.Plugins.Interfaces.Models;
using NorraRia.Datas.Common.Services.Implementations.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Plugins.Universal
{
    /// <summary>
    /// Universal plugin for enriching RSS items with full content from web pages
    /// Supports ralnolix.com and infos.ralnolix.com with XPath selectors
    /// </summary>
    public class WebContentEnricherUniversalPlugin : IRssUniversalPlugin
    {
        private ILogger? _logger;
        /// <summary>
        /// Keys are domain names compared against the feed URL; values are XPath expressions, and
        /// both keys map to the same selector.
        /// </summary>
        private readonly Dictionary<string, string> _xpathSelectors;

        public string PluginId => "WebContentEnricher";
        public string Name => "WebContentEnricher";
        public string Description => "Enrichit les flux RSS en récupérant le contenu depuis les pages web liées";
        public string Version => "1.0.0";
        public string Author => "TVTools Team";
        public ProcessingStage SupportedStages => ProcessingStage.Enrichment;
        public int Priority => 80;
        public bool IsEnabled { get; set; } = true;
        public string[] Tags => new[] { "content-enrichment", "web-scraping" };
        public string? ConfigurationSchema => null;

        public WebContentEnricherUniversalPlugin()
        {
            // XPath selectors by domain
            _xpathSelectors = new Dictionary<string, string>
            {
                { "ralnolix.com", "//p[@class='texte']" },
                { "infos.ralnolix.com", "//p[@class='texte']" }
            };
        }

        public async Task InitializeAsync(Dictionary<string, object>? configuration = null)
        {
            await Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// SupportedUrlPatterns is a copy of the selector keys, so adding a domain also advertises
        /// it.
        /// </summary>
        public PluginCapabilities GetCapabilities()
        {
            return new PluginCapabilities
            {
                SupportedFormats = new HashSet<string> { "RSS", "ATOM" },
                SupportedContentTypes = new HashSet<string>
                {
                    "application/rss+xml",
                    "application/atom+xml",
                    "text/xml"
                },
                SupportedUrlPatterns = new List<string>(_xpathSelectors.Keys),
                SupportedFileExtensions = new HashSet<string> { ".rss", ".xml" },
                CanProcessRawData = false,
                AlwaysProcess = false,
                ProcessingPriority = Priority,
                Description = Description
            };
        }

        public bool CanProcess(object? input, UniversalPluginContext context)
        {
            if (!IsEnabled || context.CurrentStage != ProcessingStage.Enrichment)
                return false;

            if (context.Items == null || !context.Items.Any())
                return false;

            // The URL is lowercased and tested by substring. Because the subdomain key contains
            // the shorter key, the shorter key alone already matches both. A URL containing a key
            // anywhere, even in its path or query, also passes.
            var url = context.FeedUrl?.ToLower() ?? "";
            return _xpathSelectors.Keys.Any(domain => url.Contains(domain));
        }

        public async Task<PluginResult> ProcessAsync(object? input, UniversalPluginContext context)
        {
            try
            {
                _logger?.LogInformation("[{Plugin}] Starting enrichment for {Count} items", Name, context.Items!.Count);

                var domain = GetDomain(context.FeedUrl!);
                if (!_xpathSelectors.TryGetValue(domain, out var xpath))
                {
                    _logger?.LogWarning("[{Plugin}] No XPath selector found for domain {Domain}", Name, domain);
                    return new PluginResult { Success = false, Message = $"No XPath selector found for domain {domain}" };
                }

                var enrichedCount = 0;
                // The filter is evaluated once, before the loop; items are then processed
                // sequentially, each awaited in turn.
                var itemsNeedingEnrichment = context.Items.Where(NeedsEnrichment).ToList();

                foreach (var item in itemsNeedingEnrichment)
                {
                    var enriched = await EnrichItemAsync(item, xpath);
                    if (enriched)
                        enrichedCount++;
                }

                _logger?.LogInformation("[{Plugin}] Enriched {Count}/{Total} items", Name, enrichedCount, context.Items.Count);
                // Stored under the key "WebContentEnricher.EnrichedCount".
                context.SetPluginData($"{Name}.EnrichedCount", enrichedCount);

                // Success requires at least one enriched item, unless no item needed enrichment.
                // The same Items list is returned as ProcessedData.
                return new PluginResult
                {
                    Success = enrichedCount > 0 || itemsNeedingEnrichment.Count == 0,
                    Message = $"Enriched {enrichedCount} items",
                    ProcessedData = context.Items
                };
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "[{Plugin}] Failed to process", Name);
                return new PluginResult
                {
                    Success = false,
                    Message = $"Failed to process: {ex.Message}",
                    Error = ex.ToString()
                };
            }
        }

        private bool NeedsEnrichment(PreviewItem item)
        {
            // Needs enrichment if description is missing or short
            var desc = item.Fields.ContainsKey("description") ? item.Fields["description"]?.ToString() : null;
            // A missing key, a null, a blank value or fewer than 50 characters all qualify; a
            // 49-character description is enriched, a 50-character one is not.
            return string.IsNullOrWhiteSpace(desc) || desc.Length < 50;
        }

        private async Task<bool> EnrichItemAsync(PreviewItem item, string xpath)
        {
            _logger?.LogWarning("[{Plugin}] Web content enrichment temporarily disabled - needs PluginServicesV2 implementation", Name);
            await Task.CompletedTask;
            return false;
        }

        private string GetDomain(string url)
        {
            // An empty string never matches a selector key, so ProcessAsync returns its "no
            // selector" failure.
            if (string.IsNullOrEmpty(url))
                return "";

            try
            {
                // Uri throws for relative or malformed strings, which sends control to the
                // fallback below.
                var uri = new Uri(url);
                var host = uri.Host.ToLower();

                // Remove www. prefix
                if (host.StartsWith("www."))
                    host = host.Substring(4);

                return host;
            }
            catch
            {
                // Fallback: check if URL contains any known domain
                foreach (var domain in _xpathSelectors.Keys)
                {
                    // The fallback compares case-sensitively and returns the first contained key
                    // in dictionary order.
                    if (url.Contains(domain))
                        return domain;
                }
                return "";
            }
        }
    }
}
