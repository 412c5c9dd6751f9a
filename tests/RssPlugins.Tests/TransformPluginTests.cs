using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NorraRia;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.RSS;

namespace RssPlugins.Tests
{
    /// <summary>
    /// NorraRia's own transform plug-ins (PluginApplicationStep, before the transformation), on a
    /// podcast feed served on 127.0.0.1.
    /// </summary>
    public class TransformPluginTests
    {
        private const string Podcast = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0"" xmlns:itunes=""http://www.itunes.com/dtds/podcast-1.0.dtd""><channel><title>Cast</title><link>http://127.0.0.1/</link><description>d</description>
<item><link>http://127.0.0.1/e1</link><description>&lt;b&gt;Weekly&lt;/b&gt; news about the new tools</description><itunes:author>Ann</itunes:author>
<pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
</channel></rss>";

        [Fact]
        public async Task PodcastItemWithoutTitle_GetsOneFromItsDescriptionBeforeTransformation()
        {
            var mediasDir = Directory.CreateTempSubdirectory("rssplugins").FullName;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await server.GetContextAsync(); } catch { return; }
                    var bytes = Encoding.UTF8.GetBytes(Podcast);
                    ctx.Response.ContentType = "application/rss+xml; charset=utf-8";
                    await ctx.Response.OutputStream.WriteAsync(bytes);
                    ctx.Response.Close();
                }
            });
            try
            {
                var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
                {
                    ["TVTools:MediasDir"] = mediasDir,
                    ["TVTools:TVToolsDir"] = mediasDir,
                    ["Plugins:Directory"] = Path.Combine(mediasDir, "no-plugins")
                }).Build();
                var services = new ServiceCollection();
                services.AddLogging();
                services.AddSingleton<IConfiguration>(configuration);
                services.AddNorraRiaServices(configuration);
                using var provider = services.BuildServiceProvider();
                using var scope = provider.CreateScope();
                var orchestrator = scope.ServiceProvider.GetRequiredService<IRssOrchestrator>();

                var result = await orchestrator.ProcessRssFeedAsync(new RssProcessingRequest
                {
                    Url = $"http://127.0.0.1:{port}/podcast.xml",
                    Mode = ProcessingMode.Update,
                    ExistingRecordSetId = 77,
                    DownloadMedia = false
                });

                Assert.True(result.Success, result.Message + " " + string.Join(" ", result.Errors));
                var item = XDocument.Load(Path.Combine(mediasDir, "misc", "cache", "rss", "77", "recordset.xml")).Descendants("Item").Single();
                // MalformedRssFixerPlugin ran on the source feed: the RecordSet item has a title
                Assert.Equal("Weekly news about the new tools", (string)item.Element("Title"));
            }
            finally
            {
                server.Stop();
                Directory.Delete(mediasDir, true);
            }
        }
    }
}
