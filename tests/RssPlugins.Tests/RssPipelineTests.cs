using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NorraRia;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.RSS;

namespace RssPlugins.Tests
{
    /// <summary>
    /// A feed served over HTTP on 127.0.0.1, run through NorraRia's pipeline as NorraRia wires it,
    /// with the two plug-ins loaded from the plug-ins folder.
    /// </summary>
    public class RssPipelineTests
    {
        /// <summary>
        /// Item 3 repeats item 1's title and link. Item 4 carries a script and an onclick in CDATA
        /// for the HTML step.
        /// </summary>
        private const string Feed = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0""><channel><title>News</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>New software release</title><link>http://127.0.0.1/a</link>
<description>A long description of the new programming tools that came out today, with enough words to pass one hundred characters.</description>
<pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
<item><title>Market news</title><link>http://127.0.0.1/b</link><description>Short text</description><pubDate>Sat, 12 Dec 2026 11:00:00 GMT</pubDate></item>
<item><title>New software release</title><link>http://127.0.0.1/a</link><description>The same item again</description></item>
<item><title>Only a title</title><link>http://127.0.0.1/c</link><description><![CDATA[<p onclick=""x()"">Hi<script>alert(1)</script></p>]]></description></item>
</channel></rss>";

        private static ServiceProvider BuildServices(string mediasDir)
        {
            // Plug-ins load from the build's plugins folder next to the test binaries; logs and
            // the cache go under the temp folder.
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["TVTools:MediasDir"] = mediasDir,
                ["TVTools:TVToolsDir"] = mediasDir,
                ["Plugins:Directory"] = Path.Combine(AppContext.BaseDirectory, "plugins"),
                ["Plugins:LogsDir"] = Path.Combine(mediasDir, "logs"),
                // the filter's history of earlier runs is kept in memory only here
                ["Plugins:Settings:duplicate-filter:persistHistory"] = "false"
            }).Build();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<IConfiguration>(configuration);
            // The same registration the application uses, so the pipeline and its plug-ins are the
            // real ones.
            services.AddNorraRiaServices(configuration);
            return services.BuildServiceProvider();
        }

        [Fact]
        public async Task Feed_GoesThroughBothPlugins_DuplicatesDroppedAndItemsScored()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rsspipeline").FullName;
            var (server, url) = LocalServer.Serve(Feed);
            try
            {
                using var provider = BuildServices(mediasDir);
                using var scope = provider.CreateScope();
                var orchestrator = scope.ServiceProvider.GetRequiredService<IRssOrchestrator>();

                // ExistingRecordSetId names the cache folder read below; DownloadMedia false keeps
                // media from being fetched.
                var result = await orchestrator.ProcessRssFeedAsync(new RssProcessingRequest
                {
                    Url = url,
                    Mode = ProcessingMode.Update,
                    ExistingRecordSetId = 42,
                    DownloadMedia = false
                });

                // On failure the message carries the pipeline's errors.
                Assert.True(result.Success, result.Message + " " + string.Join(" ", result.Errors));
                // Four items in, with the repeat dropped.
                Assert.Equal(3, result.Statistics.ItemsProcessed);

                var recordset = XDocument.Load(Path.Combine(mediasDir, "misc", "cache", "rss", "42", "recordset.xml"));
                var items = recordset.Descendants("Item").ToList();
                // Feed order is kept, and the first occurrence of the duplicate is the one that
                // stays.
                Assert.Equal(new[] { "New software release", "Market news", "Only a title" }, items.Select(i => (string)i.Element("Title")));
                // EnhancedRssPlugin: title 20 + long description 30 + link 20 + date 15
                Assert.Equal("85", (string)items[0].Element("quality_score"));
                Assert.Equal("High Quality", (string)items[0].Element("quality_badge"));
                // The short description scores below the first item, so the badge drops a level.
                Assert.Equal("Medium Quality", (string)items[1].Element("quality_badge"));
                // DuplicateFilterPlugin marks what it keeps
                Assert.All(items, i => Assert.Equal("true", (string)i.Element("duplicate_check_performed")));
                // the HTML step took the script and the event attribute out
                var html = (string)items[2].Element("Description");
                Assert.DoesNotContain("script", html);
                Assert.DoesNotContain("onclick", html);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assert fails; the temp
                // folder goes with it.
                server.Stop();
                Directory.Delete(mediasDir, true);
            }
        }

        [Fact]
        public async Task Feed_NotXml_StopsAtSecurityStep()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rsspipeline").FullName;
            var (server, url) = LocalServer.Serve("<html><body>not a feed");
            try
            {
                using var provider = BuildServices(mediasDir);
                using var scope = provider.CreateScope();
                var orchestrator = scope.ServiceProvider.GetRequiredService<IRssOrchestrator>();

                var result = await orchestrator.ProcessRssFeedAsync(new RssProcessingRequest { Url = url, Mode = ProcessingMode.Update, ExistingRecordSetId = 43, DownloadMedia = false });

                Assert.False(result.Success);
                // Exactly one error, and it starts with the step's code and "|".
                Assert.StartsWith("INVALID_XML|", result.Errors.Single());
                // Nothing is persisted for a feed rejected at this step.
                Assert.False(File.Exists(Path.Combine(mediasDir, "misc", "cache", "rss", "43", "recordset.xml")));
            }
            finally
            {
                server.Stop();
                Directory.Delete(mediasDir, true);
            }
        }
    }
}
