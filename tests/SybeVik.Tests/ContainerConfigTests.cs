using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using SybeVik.ViewModels;

namespace SybeVik.Tests
{
    /// <summary>
    /// The container configuration (ContainerConfigViewModel as SybeVik registers it): a feed's URL
    /// loaded into a temporary RecordSet through NorraRia's pipeline and previewed.
    /// </summary>
    public class ContainerConfigTests : IClassFixture<SybeVikApp>
    {
        private readonly SybeVikApp app;

        public ContainerConfigTests(SybeVikApp app)
        {
            this.app = app;
        }

        private static (HttpListener, string) StartServer(string body, string contentType, Encoding encoding)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    byte[] bytes = encoding.GetBytes(body);
                    ctx.Response.ContentType = contentType;
                    ctx.Response.ContentLength64 = bytes.Length;
                    await ctx.Response.OutputStream.WriteAsync(bytes);
                    ctx.Response.Close();
                }
            });
            return (listener, $"http://127.0.0.1:{port}/feed{Guid.NewGuid():N}.xml");
        }

        [Fact]
        public async Task StandardFeed_PreviewShowsItsItems()
        {
            const string feed = @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<rss version=""2.0""><channel><title>Actualités du réseau</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>Première nouvelle</title><link>http://127.0.0.1/a</link><description>Le texte de la première</description><pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
<item><title>Seconde nouvelle</title><link>http://127.0.0.1/b</link><description>Le texte de la seconde</description></item>
</channel></rss>";
            var (server, url) = StartServer(feed, "application/rss+xml", Encoding.Latin1);
            try
            {
                using IServiceScope scope = app.Services.CreateScope();
                ContainerConfigViewModel viewModel = scope.ServiceProvider.GetRequiredService<ContainerConfigViewModel>();
                viewModel.SourcePath = url;

                await viewModel.LoadSource();

                Assert.True(viewModel.MessageType == "success", viewModel.Message);
                Assert.True(viewModel.IsStandardRss);
                Assert.True(viewModel.CanSave);
                Assert.Equal("ISO-8859-1", viewModel.SourceEncoding);
                Assert.Equal("Actualités du réseau", viewModel.RecordSetTitle);
                Assert.NotNull(viewModel.TemporaryRecordSetId);
                string preview = WebUtility.HtmlDecode(viewModel.PreviewHtml);
                Assert.Contains("Aperçu des 2 premiers articles", preview);
                Assert.Contains("Première nouvelle", preview);
                Assert.Contains("Le texte de la seconde", preview);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task HtmlPage_RefusedWithItsTitle()
        {
            var (server, url) = StartServer("<!DOCTYPE html><html><head><title>Accès refusé</title></head><body>no</body></html>", "text/html; charset=utf-8", Encoding.UTF8);
            try
            {
                using IServiceScope scope = app.Services.CreateScope();
                ContainerConfigViewModel viewModel = scope.ServiceProvider.GetRequiredService<ContainerConfigViewModel>();
                viewModel.SourcePath = url;

                await viewModel.LoadSource();

                Assert.Equal("error", viewModel.MessageType);
                Assert.Contains("page HTML", viewModel.Message);
                Assert.Contains("Accès refusé", WebUtility.HtmlDecode(viewModel.Message));
                Assert.Equal("", viewModel.PreviewHtml);
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
