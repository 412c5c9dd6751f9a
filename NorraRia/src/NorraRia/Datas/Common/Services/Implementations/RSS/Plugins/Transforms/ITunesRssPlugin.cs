/*
 * Detects RSS documents that declare an iTunes podcast namespace and builds a copy of them with
 * standard RSS elements and tvtools-metadata elements derived from the iTunes tags. CanTransform
 * only checks the namespace declarations on the root. TransformAsync then resolves the actual
 * XNamespace, runs ProcessChannelMetadata on the root's channel child and ProcessItemMetadata on
 * every item element, and reports counts in the result's Metadata. Both helpers only append
 * elements and share a counter passed by ref, so metadataExtracted totals every element added
 * across the channel and all items. ParseDuration converts iTunes duration text into seconds for
 * the item pass.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using NorraRia.Datas.Common.Services.Interfaces.RSS.Plugins;

namespace NorraRia.Datas.Common.Services.Implementations.RSS.Plugins.Transforms
{
    /// <summary>
    /// Plugin de transformation pour les flux RSS iTunes/Apple Podcast
    /// Extrait les métadonnées iTunes et les normalise
    /// </summary>
    public class ITunesRssPlugin : IRssTransformPlugin
    {
        /// <summary>
        /// These two exact URIs are what GetITunesNamespace looks up, whereas CanTransform accepts
        /// any declared namespace by substring.
        /// </summary>
        private const string ITUNES_NAMESPACE = "http://www.itunes.com/dtds/podcast-1.0.dtd";
        private const string ITUNES_NAMESPACE_ALT = "http://www.apple.com/itunes/dtds/podcast-1.0.dtd";
        
        public string PluginId => "itunes-rss-transform";
        
        public string Name => "iTunes Podcast RSS Transformer";
        
        public string Description => "Transforme les flux RSS de podcasts iTunes/Apple avec extraction des métadonnées iTunes (durée, auteur, catégories)";
        
        public string Version => "1.0.0";
        
        public int Priority => 100;
        
        public bool IsEnabled => true;
        
        public bool CanTransform(XDocument document, string? sourceUrl)
        {
            if (document?.Root == null) return false;
            
            try
            {
                // Check for iTunes namespace
                var namespaces = document.Root.Attributes()
                    .Where(a => a.IsNamespaceDeclaration)
                    .Select(a => a.Value)
                    .ToList();
                    
                // Only declarations on the root element are examined, so a namespace declared on a
                // deeper element is not seen. Because the match is a substring test, a URI can
                // pass here that GetITunesNamespace later fails to resolve, and TransformAsync
                // then returns a failure.
                return namespaces.Any(ns => 
                    ns.Contains("itunes.com") || 
                    ns.Contains("apple.com/itunes"));
            }
            catch
            {
                return false;
            }
        }
        
        public async Task<RssTransformResult> TransformAsync(XDocument document, RssTransformContext context)
        {
            var stopwatch = Stopwatch.StartNew();
            
            try
            {
                context.CancellationToken.ThrowIfCancellationRequested();
                
                // Create a copy to avoid modifying original
                var transformedDoc = new XDocument(document);
                
                // Get iTunes namespace
                var itunesNs = GetITunesNamespace(transformedDoc);
                // Reached when the root declares an iTunes-like URI that is neither constant,
                // under a prefix other than "itunes".
                if (itunesNs == null)
                {
                    return RssTransformResult.CreateFailure("Namespace iTunes non trouvé");
                }
                
                // itemsTransformed counts items that got at least one addition; metadataExtracted
                // counts every appended element, channel and items together.
                var itemsTransformed = 0;
                var metadataExtracted = 0;
                
                // Process channel for channel-level iTunes data
                var channel = transformedDoc.Root?.Element("channel");
                // The channel must be a direct child of the root, as in RSS 2.0; without it, items
                // are still processed.
                if (channel != null)
                {
                    ProcessChannelMetadata(channel, itunesNs, ref metadataExtracted);
                }
                
                // Process items
                var items = transformedDoc.Descendants("item").ToList();
                // Descendants matched unnamespaced item elements at any depth, not only under
                // channel. The list was built before the loop so that appends made inside it do
                // not disturb enumeration, and its Count feeds totalItems.
                foreach (var item in items)
                {
                    // Checked once per item, so a long feed can be cancelled between items.
                    context.CancellationToken.ThrowIfCancellationRequested();
                    
                    if (ProcessItemMetadata(item, itunesNs, ref metadataExtracted))
                    {
                        itemsTransformed++;
                    }
                }
                
                var result = RssTransformResult.CreateSuccess(transformedDoc);
                result.TransformDurationMs = stopwatch.ElapsedMilliseconds;
                result.Metadata["itemsTransformed"] = itemsTransformed;
                result.Metadata["metadataExtracted"] = metadataExtracted;
                result.Metadata["totalItems"] = items.Count;
                
                // An informational message goes into Warnings whenever at least one item changed.
                if (itemsTransformed > 0)
                {
                    result.Warnings.Add($"Transformé {itemsTransformed} items avec métadonnées iTunes");
                }
                
                context.Logger?.LogInformation("iTunes RSS transformé: {Items} items, {Metadata} métadonnées extraites en {Duration}ms", 
                    itemsTransformed, metadataExtracted, stopwatch.ElapsedMilliseconds);
                
                return result;
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the caller sees the cancellation instead of a failure result.
                throw;
            }
            catch (Exception ex)
            {
                context.Logger?.LogError(ex, "Erreur lors de la transformation iTunes RSS");
                // Any other exception, including from the helpers, becomes a failure result; only
                // the copy was modified, so the input document is unchanged.
                return RssTransformResult.CreateFailure($"Erreur de transformation: {ex.Message}");
            }
        }
        
        private XNamespace? GetITunesNamespace(XDocument document)
        {
            var rootElement = document.Root;
            if (rootElement == null) return null;
            
            // Try common prefixes
            var prefix = rootElement.GetPrefixOfNamespace(ITUNES_NAMESPACE) 
                      ?? rootElement.GetPrefixOfNamespace(ITUNES_NAMESPACE_ALT);
                      
            // A prefix was found for one of the two constant URIs.
            if (!string.IsNullOrEmpty(prefix))
            {
                return rootElement.GetNamespaceOfPrefix(prefix);
            }
            
            // Try default itunes prefix
            if (rootElement.GetNamespaceOfPrefix("itunes") != null)
            {
                // This fallback accepts whatever URI is bound to the prefix "itunes".
                return rootElement.GetNamespaceOfPrefix("itunes");
            }
            
            return null;
        }
        
        private void ProcessChannelMetadata(XElement channel, XNamespace itunesNs, ref int metadataCount)
        {
            // Extract iTunes author
            var itunesAuthor = channel.Element(itunesNs + "author")?.Value;
            // The iTunes author becomes managingEditor only when that element is missing or blank;
            // an existing value is kept.
            if (!string.IsNullOrWhiteSpace(itunesAuthor))
            {
                var existingAuthor = channel.Element("managingEditor")?.Value;
                if (string.IsNullOrWhiteSpace(existingAuthor))
                {
                    channel.Add(new XElement("managingEditor", itunesAuthor));
                    metadataCount++;
                }
            }
            
            // Extract iTunes categories
            var itunesCategories = channel.Elements(itunesNs + "category")
                .Select(c => c.Attribute("text")?.Value)
                .Where(c => !string.IsNullOrWhiteSpace(c))
                .ToList();
                
            if (itunesCategories.Any())
            {
                foreach (var category in itunesCategories)
                {
                    // Check if category doesn't already exist
                    if (!channel.Elements("category").Any(c => c.Value == category))
                    {
                        channel.Add(new XElement("category", category));
                        metadataCount++;
                    }
                }
            }
            
            // Extract iTunes image
            var itunesImage = channel.Element(itunesNs + "image")?.Attribute("href")?.Value;
            // Added whenever href is non-blank, without looking for an existing podcast-image
            // entry.
            if (!string.IsNullOrWhiteSpace(itunesImage))
            {
                channel.Add(new XElement("tvtools-metadata",
                    new XAttribute("type", "podcast-image"),
                    itunesImage
                ));
                metadataCount++;
            }
        }
        
        private bool ProcessItemMetadata(XElement item, XNamespace itunesNs, ref int metadataCount)
        {
            var hasTransformation = false;
            
            // Extract iTunes summary/description
            var itunesSummary = item.Element(itunesNs + "summary")?.Value;
            var description = item.Element("description")?.Value;
            
            // The summary is copied as CDATA only when the item has no description or a blank one.
            if (!string.IsNullOrWhiteSpace(itunesSummary) && string.IsNullOrWhiteSpace(description))
            {
                item.Add(new XElement("description", new XCData(itunesSummary)));
                metadataCount++;
                hasTransformation = true;
            }
            
            // Extract itunes:subtitle
            var itunesSubtitle = item.Element(itunesNs + "subtitle")?.Value;
            // A non-blank subtitle is always added as a metadata element.
            if (!string.IsNullOrWhiteSpace(itunesSubtitle))
            {
                item.Add(new XElement("tvtools-metadata",
                    new XAttribute("type", "subtitle"),
                    itunesSubtitle
                ));
                metadataCount++;
                hasTransformation = true;
            }
            
            // Extract itunes:duration and normalize
            var itunesDuration = item.Element(itunesNs + "duration")?.Value;
            if (!string.IsNullOrWhiteSpace(itunesDuration))
            {
                var normalizedDuration = ParseDuration(itunesDuration);
                // For example, "1:02:03" gives 3723 and yields an element with seconds="3723" and
                // the original text. Zero or negative results, including unparsable text, add
                // nothing.
                if (normalizedDuration > 0)
                {
                    item.Add(new XElement("tvtools-metadata",
                        new XAttribute("type", "duration"),
                        new XAttribute("seconds", normalizedDuration),
                        itunesDuration
                    ));
                    metadataCount++;
                    hasTransformation = true;
                }
            }
            
            // Add author if missing
            var itunesAuthor = item.Element(itunesNs + "author")?.Value;
            if (!string.IsNullOrWhiteSpace(itunesAuthor))
            {
                var existingAuthor = item.Element("author")?.Value;
                if (string.IsNullOrWhiteSpace(existingAuthor))
                {
                    item.Add(new XElement("author", itunesAuthor));
                    metadataCount++;
                    hasTransformation = true;
                }
            }
            
            // Extract episode info if available
            var itunesEpisode = item.Element(itunesNs + "episode")?.Value;
            var itunesSeason = item.Element(itunesNs + "season")?.Value;
            // A single element carries either or both attributes and counts as one addition.
            if (!string.IsNullOrWhiteSpace(itunesEpisode) || !string.IsNullOrWhiteSpace(itunesSeason))
            {
                var episodeInfo = new XElement("tvtools-metadata",
                    new XAttribute("type", "episode-info"));
                    
                if (!string.IsNullOrWhiteSpace(itunesEpisode))
                {
                    episodeInfo.Add(new XAttribute("episode", itunesEpisode));
                }
                
                if (!string.IsNullOrWhiteSpace(itunesSeason))
                {
                    episodeInfo.Add(new XAttribute("season", itunesSeason));
                }
                
                item.Add(episodeInfo);
                metadataCount++;
                hasTransformation = true;
            }
            
            // Process item-level iTunes image
            var itunesImage = item.Element(itunesNs + "image")?.Attribute("href")?.Value;
            if (!string.IsNullOrWhiteSpace(itunesImage))
            {
                // Only an enclosure whose type starts with "image/" suppresses the addition; an
                // audio enclosure does not.
                var hasEnclosure = item.Elements("enclosure")
                    .Any(e => e.Attribute("type")?.Value?.StartsWith("image/") == true);
                    
                if (!hasEnclosure)
                {
                    // The type is always set to image/jpeg, whatever the URL points to.
                    item.Add(new XElement("enclosure",
                        new XAttribute("url", itunesImage),
                        new XAttribute("type", "image/jpeg")
                    ));
                    metadataCount++;
                    hasTransformation = true;
                }
            }
            
            // True when any of the blocks above appended an element.
            return hasTransformation;
        }
        
        private int ParseDuration(string duration)
        {
            if (string.IsNullOrWhiteSpace(duration)) return 0;
            
            try
            {
                // Format: HH:MM:SS or MM:SS or seconds
                var parts = duration.Split(':');
                
                // A plain number is taken as seconds: "90" gives 90, while "123.5" fails int
                // parsing and gives 0.
                if (parts.Length == 1)
                {
                    // Just seconds
                    return int.TryParse(duration, out int seconds) ? seconds : 0;
                }
                else if (parts.Length == 2)
                {
                    // MM:SS
                    return int.TryParse(parts[0], out int minutes) && int.TryParse(parts[1], out int secs) 
                        ? minutes * 60 + secs 
                        : 0;
                }
                else if (parts.Length == 3)
                {
                    // HH:MM:SS
                    return int.TryParse(parts[0], out int hours) && 
                           int.TryParse(parts[1], out int minutes) && 
                           int.TryParse(parts[2], out int secs)
                        ? hours * 3600 + minutes * 60 + secs
                        : 0;
                }
            }
            catch
            {
                // Ignore parsing errors
            }
            
            // Reached for four or more colon-separated parts; the caller treats 0 as "no
            // duration".
            return 0;
        }
    }
}
