using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TVTools.Plugins.Interfaces;
using TVTools.Plugins.Interfaces.Models;

namespace SampleRssPlugin
{
    /// <summary>
    /// Enhanced sample RSS plugin demonstrating the new plugin system features.
    /// This plugin enhances RSS items by adding metadata, categories, and quality scores.
    /// </summary>
    public class EnhancedRssPlugin : IRssUniversalPlugin
    {
        private Dictionary<string, object> _configuration;

        public EnhancedRssPlugin()
        {
            _configuration = new Dictionary<string, object>();
        }

        #region Metadata Properties

        public string PluginId => "enhanced-rss-plugin";
        public string Name => "Enhanced RSS Plugin";
        public string Description => "Sample plugin that enhances RSS items with additional metadata";
        public string Version => "1.0.0";
        public string Author => "TVTools Team";
        public int Priority => 500; // Medium priority
        public ProcessingStage SupportedStages => ProcessingStage.PostTransform;
        public bool IsEnabled { get; set; } = true;
        public string[] Tags => new[] { "rss", "enhancement", "metadata" };
        public string ConfigurationSchema => null; // No configuration needed for this plugin

        #endregion

        #region Initialization

        /// <summary>
        /// A null configuration keeps the existing empty dictionary instead of clearing it. A given
        /// dictionary is stored by reference.
        /// </summary>
        public Task InitializeAsync(Dictionary<string, object> configuration = null)
        {
            if (configuration != null)
            {
                _configuration = configuration;
            }
            return Task.CompletedTask;
        }

        #endregion

        #region Processing

        /// <summary>
        /// The result follows SupportedStages, not the stage in context. With PostTransform alone,
        /// raw strings are rejected and any List&lt;PreviewItem&gt; is accepted.
        /// </summary>
        public bool CanProcess(object input, UniversalPluginContext context)
        {
            // Can process string (pre-process) or List<PreviewItem> (post stages)
            if (input is string)
            {
                return SupportedStages.HasFlag(ProcessingStage.PreProcess);
            }

            return input is List<PreviewItem> && 
                   (SupportedStages.HasFlag(ProcessingStage.PostProcess) ||
                    SupportedStages.HasFlag(ProcessingStage.PostTransform) ||
                    SupportedStages.HasFlag(ProcessingStage.PrePersist));
        }

        public async Task<PluginResult> ProcessAsync(object input, UniversalPluginContext context)
        {
            try
            {
                context.Services?.Logger?.LogInformation(
                    "[{Name}] Processing stages: {Stages}", 
                    Name, SupportedStages);

                // The output stays the same object as the input when no stage flag matches.
                var output = input;

                // Process based on supported stages
                if (SupportedStages.HasFlag(ProcessingStage.PreProcess))
                {
                    output = await PreProcessRawContent(input, context);
                }
                else if (SupportedStages.HasFlag(ProcessingStage.PostProcess))
                {
                    output = await PostProcessItems(input, context);
                }
                else if (SupportedStages.HasFlag(ProcessingStage.PostTransform))
                {
                    output = await EnhanceTransformedItems(input, context);
                }
                else if (SupportedStages.HasFlag(ProcessingStage.PrePersist))
                {
                    output = await PrepareForPersistence(input, context);
                }

                return new PluginResult
                {
                    Success = true,
                    Output = output,
                    Metadata = new Dictionary<string, object>
                    {
                        ["ProcessedBy"] = Name
                    }
                };
            }
            catch (Exception ex)
            {
                context.Services?.Logger?.LogError(ex, "[{Name}] Error processing", Name);
                // On failure, Output is the original input object. The items in it may already be
                // partly changed, because every stage edits PreviewItem.Fields in place.
                return new PluginResult
                {
                    Success = false,
                    Output = input,
                    ErrorMessage = $"Error in {Name}: {ex.Message}"
                };
            }
        }

        private Task<object> PreProcessRawContent(object input, UniversalPluginContext context)
        {
            if (input is string content)
            {
                context.Services?.Logger?.LogDebug(
                    "[{Name}] PreProcessing: Content length = {Length}", 
                    Name, content.Length);

                // Add namespace if missing
                if (!content.Contains("xmlns:media") && content.Contains("<rss"))
                {
                    content = content.Replace("<rss", 
                        "<rss xmlns:media=\"http://search.yahoo.com/mrss/\"");
                    
                    context.Services?.Logger?.LogDebug(
                        "[{Name}] Added media namespace to RSS", Name);
                }

                return Task.FromResult<object>(content);
            }

            return Task.FromResult(input);
        }

        private Task<object> PostProcessItems(object input, UniversalPluginContext context)
        {
            if (input is List<PreviewItem> items)
            {
                context.Services?.Logger?.LogInformation(
                    "[{Name}] PostProcessing: {Count} items", 
                    Name, items.Count);

                // Add processing metadata
                foreach (var item in items)
                {
                    // The timestamp uses the round-trip "o" format in UTC, so it sorts as text and
                    // is parsed back the same way on any host.
                    item.Fields["plugin_processed"] = DateTime.UtcNow.ToString("o");
                    item.Fields["plugin_name"] = Name;

                    // Extract and add hashtags
                    if (item.Fields.TryGetValue("description", out var description) && description is string desc)
                    {
                        var hashtags = ExtractHashtags(desc);
                        if (hashtags.Any())
                        {
                            // The field is set only when at least one tag is found, so a hashtags
                            // key from an earlier run stays unchanged when the current description
                            // has none.
                            item.Fields["hashtags"] = string.Join(", ", hashtags);
                            
                            context.Services?.Logger?.LogDebug(
                                "[{Name}] Found hashtags: {Hashtags}", 
                                Name, string.Join(", ", hashtags));
                        }
                    }

                    // Add category based on keywords
                    var category = DetermineCategory(item);
                    if (!string.IsNullOrEmpty(category))
                    {
                        item.Fields["auto_category"] = category;
                    }
                }

                return Task.FromResult<object>(items);
            }

            return Task.FromResult(input);
        }

        private Task<object> EnhanceTransformedItems(object input, UniversalPluginContext context)
        {
            if (input is List<PreviewItem> items)
            {
                context.Services?.Logger?.LogInformation(
                    "[{Name}] PostTransformation: Enhancing {Count} items", 
                    Name, items.Count);

                foreach (var item in items)
                {
                    // Calculate quality score
                    var qualityScore = CalculateQualityScore(item);
                    // The score is stored as an int, while the other fields this class adds hold
                    // strings, a bool or a timestamp string.
                    item.Fields["quality_score"] = qualityScore;

                    // Add quality badge based on score
                    if (qualityScore >= 80)
                    {
                        item.Fields["quality_badge"] = "High Quality";
                    }
                    else if (qualityScore >= 50)
                    {
                        item.Fields["quality_badge"] = "Medium Quality";
                    }
                    else
                    {
                        item.Fields["quality_badge"] = "Low Quality";
                    }
                }

                return Task.FromResult<object>(items);
            }

            return Task.FromResult(input);
        }

        private Task<object> PrepareForPersistence(object input, UniversalPluginContext context)
        {
            if (input is List<PreviewItem> items)
            {
                context.Services?.Logger?.LogInformation(
                    "[{Name}] PrePersistence: Finalizing {Count} items", 
                    Name, items.Count);

                // Final processing before saving
                foreach (var item in items)
                {
                    // Add final metadata
                    item.Fields["plugin_version"] = Version;
                    item.Fields["processing_complete"] = true;

                    // Summary of enhancements
                    var enhancements = new List<string>();
                    if (item.Fields.ContainsKey("hashtags")) enhancements.Add("hashtags");
                    if (item.Fields.ContainsKey("auto_category")) enhancements.Add("category");
                    if (item.Fields.ContainsKey("quality_score")) enhancements.Add("quality");

                    if (enhancements.Any())
                    {
                        item.Fields["enhancements_applied"] = string.Join(", ", enhancements);
                    }
                }

                return Task.FromResult<object>(items);
            }

            return Task.FromResult(input);
        }

        private List<string> ExtractHashtags(string text)
        {
            var hashtags = new List<string>();
            // Only spaces count as separators, so a hashtag followed by a tab, a newline or
            // punctuation such as "#news," keeps those characters and counts as a different tag.
            var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var word in words)
            {
                if (word.StartsWith("#") && word.Length > 1)
                {
                    hashtags.Add(word);
                }
            }

            // Duplicates are removed before the limit, so up to five distinct tags are kept in
            // first-seen order. The comparison is case-sensitive, so "#AI" and "#ai" both stay.
            return hashtags.Distinct().Take(5).ToList();
        }

        /// <summary>
        /// The categories are checked in a fixed order and the first match wins, so an entry
        /// mentioning both "software" and "market" gets Technology. The matches are substrings, so
        /// "marketing" counts as Business.
        /// </summary>
        private string DetermineCategory(PreviewItem item)
        {
            // ToLower uses the current culture, so keyword matching can depend on the host locale.
            // Missing or null fields become empty strings, so an entry with neither field returns
            // "".
            var title = item.Fields.GetValueOrDefault("title")?.ToString()?.ToLower() ?? "";
            var description = item.Fields.GetValueOrDefault("description")?.ToString()?.ToLower() ?? "";
            var combined = title + " " + description;

            if (combined.Contains("technology") || combined.Contains("software") || combined.Contains("programming"))
                return "Technology";
            if (combined.Contains("business") || combined.Contains("finance") || combined.Contains("market"))
                return "Business";
            if (combined.Contains("health") || combined.Contains("medical") || combined.Contains("wellness"))
                return "Health";
            if (combined.Contains("sports") || combined.Contains("football") || combined.Contains("basketball"))
                return "Sports";
            if (combined.Contains("entertainment") || combined.Contains("movie") || combined.Contains("music"))
                return "Entertainment";

            // An empty result tells the caller to leave auto_category unset, not to write an empty
            // value.
            return "";
        }

        /// <summary>
        /// Sums fixed weights for present, non-blank fields: title 20, description 20 plus 10 when
        /// over 100 characters, link 20, pubDate 15, and any key naming image, media or thumbnail
        /// 15. For example, title, a 150-character description and a link with no date or media
        /// score 20 + 30 + 20 = 70.
        /// </summary>
        private int CalculateQualityScore(PreviewItem item)
        {
            var score = 0;

            // Has title (20 points)
            if (item.Fields.ContainsKey("title") && !string.IsNullOrWhiteSpace(item.Fields["title"]?.ToString()))
                score += 20;

            // Has description (20 points), long description (10 more points)
            if (item.Fields.ContainsKey("description") && !string.IsNullOrWhiteSpace(item.Fields["description"]?.ToString()))
            {
                // Length is measured on the untrimmed string, so surrounding whitespace counts
                // toward the 100-character bonus.
                var descLength = item.Fields["description"]?.ToString()?.Length ?? 0;
                score += 20;
                if (descLength > 100) score += 10;
            }

            // Has link (20 points)
            if (item.Fields.ContainsKey("link") && !string.IsNullOrWhiteSpace(item.Fields["link"]?.ToString()))
                score += 20;

            // Has date (15 points)
            if (item.Fields.ContainsKey("pubDate") && !string.IsNullOrWhiteSpace(item.Fields["pubDate"]?.ToString()))
                score += 15;

            // Has image/media (15 points)
            if (item.Fields.Keys.Any(k => k.Contains("image") || k.Contains("media") || k.Contains("thumbnail")))
                score += 15;

            // The weights add up to exactly 100, so the cap never changes the result with these
            // weights; it only matters if a weight is raised.
            return Math.Min(score, 100);
        }

        #endregion

        public Task DisposeAsync()
        {
            // No resources to dispose
            return Task.CompletedTask;
        }
    }
}
