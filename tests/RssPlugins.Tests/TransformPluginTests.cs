using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NorraRia;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.Container;
using NorraRia.Models.RSS;

namespace RssPlugins.Tests
{
    /// <summary>
    /// NorraRia's own transform plug-ins (PluginApplicationStep, before the transformation) and the
    /// container configuration's mapping, on feeds served on 127.0.0.1, through the pipeline as
    /// NorraRia wires it.
    /// </summary>
    public class TransformPluginTests
    {
        /// <summary>
        /// The item has no title, an HTML-escaped description with bold markup, and an
        /// itunes:author. The expected title is the description's text with that markup gone.
        /// </summary>
        private const string Podcast = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0"" xmlns:itunes=""http://www.itunes.com/dtds/podcast-1.0.dtd""><channel><title>Cast</title><link>http://127.0.0.1/</link><description>d</description>
<item><link>http://127.0.0.1/e1</link><description>&lt;b&gt;Weekly&lt;/b&gt; news about the new tools</description><itunes:author>Ann</itunes:author>
<pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
</channel></rss>";

        /// <summary>
        /// The item carries both a description and a summary, so the mapping test can show which
        /// one reaches Description.
        /// </summary>
        private const string WithSummary = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0""><channel><title>News</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>First</title><link>http://127.0.0.1/1</link><description>Long text of the first item</description><summary>Short first</summary>
<pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
</channel></rss>";

        /// <summary>
        /// The pubDate is given in EST rather than GMT.
        /// </summary>
        private const string NamedZone = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0""><channel><title>News</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>Morning</title><link>http://127.0.0.1/m</link><description>Morning news</description>
<pubDate>Sat, 12 Dec 2026 10:00:00 EST</pubDate></item>
</channel></rss>";

        /// <summary>
        /// The description is escaped twice: one layer gives a p element, and the inner br must
        /// remain literal text.
        /// </summary>
        private const string EscapedTagAsText = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0""><channel><title>Tips</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>Line breaks</title><link>http://127.0.0.1/t</link><description>&lt;p&gt;Write &amp;lt;br&amp;gt; for a line break&lt;/p&gt;</description>
<pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
</channel></rss>";

        private static ServiceProvider Services(string mediasDir)
        {
            // MediasDir and TVToolsDir both point at the temp folder, so every cache file lands
            // under it. The plug-in directory is a subfolder no test creates.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["TVTools:MediasDir"] = mediasDir,
                ["TVTools:TVToolsDir"] = mediasDir,
                ["Plugins:Directory"] = Path.Combine(mediasDir, "no-plugins")
            }).Build();
            var services = new ServiceCollection();
            services.AddLogging();
            // Registering the built configuration lets services that take IConfiguration receive
            // these in-memory values.
            services.AddSingleton<IConfiguration>(configuration);
            services.AddNorraRiaServices(configuration);
            return services.BuildServiceProvider();
        }

        private static async Task<XElement> RunAsync(IServiceProvider provider, string url, int recordSetId, string mediasDir)
        {
            // Update mode with ExistingRecordSetId selects the cache folder named by that id.
            // DownloadMedia false keeps the run to the feed text.
            var result = await provider.GetRequiredService<IRssOrchestrator>().ProcessRssFeedAsync(new RssProcessingRequest
            {
                Url = url,
                Mode = ProcessingMode.Update,
                ExistingRecordSetId = recordSetId,
                DownloadMedia = false
            });
            // The failure message joins result.Message and every error, so a failed run shows its
            // cause.
            Assert.True(result.Success, result.Message + " " + string.Join(" ", result.Errors));
            // Only the first Item is read, since every feed constant holds a single item.
            return XDocument.Load(Path.Combine(mediasDir, "misc", "cache", "rss", recordSetId.ToString(), "recordset.xml")).Descendants("Item").First();
        }

        [Fact]
        public async Task PodcastItemWithoutTitle_GetsOneFromItsDescriptionBeforeTransformation()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rssplugins").FullName;
            var (server, url) = LocalServer.Serve(Podcast);
            // Disposing the listener through using stops the server even when an assertion throws.
            using var _ = server;
            try
            {
                // The provider and scope are disposed at the end of the try block, before finally
                // deletes the folder they wrote into.
                using var provider = Services(mediasDir);
                using var scope = provider.CreateScope();
                var item = await RunAsync(scope.ServiceProvider, url, 77, mediasDir);
                // MalformedRssFixerPlugin ran on the source feed: the RecordSet item has a title
                Assert.Equal("Weekly news about the new tools", (string)item.Element("Title"));
            }
            finally
            {
                Directory.Delete(mediasDir, true);
            }
        }

        [Fact]
        public async Task PubDateWithANamedTimeZone_KeepsItsDate()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rssplugins").FullName;
            var (server, url) = LocalServer.Serve(NamedZone);
            using var _ = server;
            try
            {
                using var provider = Services(mediasDir);
                using var scope = provider.CreateScope();
                var item = await RunAsync(scope.ServiceProvider, url, 79, mediasDir);
                // 10:00 EST is 15:00 GMT because EST is five hours behind. This value shows the
                // zone was converted, not dropped.
                Assert.Equal("Sat, 12 Dec 2026 15:00:00 GMT", (string)item.Element("PubDate"));
            }
            finally
            {
                Directory.Delete(mediasDir, true);
            }
        }

        [Fact]
        public async Task DescriptionShowingATagAsText_KeepsItAsTextInTheFixedSource()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rssplugins").FullName;
            var (server, url) = LocalServer.Serve(EscapedTagAsText);
            using var _ = server;
            try
            {
                using var provider = Services(mediasDir);
                using var scope = provider.CreateScope();
                await RunAsync(scope.ServiceProvider, url, 80, mediasDir);
                // source.xml is the feed as fixed before transformation. Last() picks the item's
                // description, because the channel's own description comes first in document
                // order.
                var source = XDocument.Load(Path.Combine(mediasDir, "misc", "cache", "rss", "80", "source.xml"));
                // The expected value equals the feed's parsed text, so the inner escape must not
                // become a real br element.
                Assert.Equal("<p>Write &lt;br&gt; for a line break</p>", (string)source.Descendants("description").Last());
            }
            finally
            {
                Directory.Delete(mediasDir, true);
            }
        }

        [Fact]
        public async Task PreviewOfARecordSet_ListsItsItems()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rssplugins").FullName;
            var (server, url) = LocalServer.Serve(WithSummary);
            using var _ = server;
            try
            {
                using var provider = Services(mediasDir);
                using var scope = provider.CreateScope();
                await RunAsync(scope.ServiceProvider, url, 81, mediasDir);
                // The preview is looked up by id alone, so the run just before it must have
                // created record set 81.
                var preview = await scope.ServiceProvider.GetRequiredService<IRssOrchestrator>().GeneratePreviewAsync(81);
                Assert.True(preview.Success, preview.ErrorMessage);
                Assert.Equal(1, preview.TotalItems);
                Assert.Equal("First", preview.Items[0].Title);
            }
            finally
            {
                Directory.Delete(mediasDir, true);
            }
        }

        [Fact]
        public async Task MappingOfTheContainerConfiguration_IsTheOneThePipelineUses()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rssplugins").FullName;
            var (server, url) = LocalServer.Serve(WithSummary);
            using var _ = server;
            try
            {
                using var provider = Services(mediasDir);
                using var scope = provider.CreateScope();
                // The record set's cache folder is made first, so it exists when the mapping is
                // saved.
                Directory.CreateDirectory(Path.Combine(mediasDir, "misc", "cache", "rss", "78"));
                // The mapping's Description = "summary" routes the item's summary element into
                // Description.
                await scope.ServiceProvider.GetRequiredService<IContainerConfigSharedService>()
                    .SaveMappingConfigurationAsync(78, new RssMappingModel { Description = "summary" }, "rss", true, "UTF-8");

                // Reusing id 78 makes the run pick up the saved mapping, so Description is
                // expected to be "Short first" rather than the longer description text.
                var item = await RunAsync(scope.ServiceProvider, url, 78, mediasDir);
                Assert.Equal("Short first", (string)item.Element("Description"));
            }
            finally
            {
                Directory.Delete(mediasDir, true);
            }
        }
    }
}
