using System.Net;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Archive;
using SybeVik.Components.Pages.Admin;

namespace SybeVik.Tests
{
    /// <summary>
    /// The advanced configuration page (BlazorOnly policy, master admin): opens for a signed-in
    /// master admin, is refused to anyone else; its tabs used as a master admin would.
    /// </summary>
    public class AdvancedConfigurationTests : IClassFixture<SybeVikApp>
    {
        private readonly SybeVikApp app;

        public AdvancedConfigurationTests(SybeVikApp app)
        {
            this.app = app;
        }

        [Fact]
        public async Task MasterAdmin_SeesTheTabs()
        {
            HttpClient client = await app.SignedInClientAsync(4);

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            string html = WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync());
            Assert.Contains("Configuration Avancée", html);
            foreach (string tab in new[] { "Tests RSS", "API Keys DataHub", "OAuth Clients", "Archivage Media", "Maintenance Quotidienne" })
            {
                Assert.Contains(tab, html);
            }
        }

        [Fact]
        public async Task NotSignedIn_SentToLogin()
        {
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.StartsWith("/account/login", response.Headers.Location.PathAndQuery);
        }

        [Fact]
        public async Task SignedInUserNotMasterAdmin_Refused()
        {
            HttpClient client = await app.SignedInClientAsync(0);

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Contains("/account/login", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task SignInByName_OpensThePage()
        {
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            Assert.Equal("/admin/advanced-config", (await app.LoginAsync(client, app.AddUser(4), "secret1")).Headers.Location?.OriginalString);

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Configuration Avancée", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task WrongPassword_NotSignedIn()
        {
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            HttpResponseMessage login = await app.LoginAsync(client, app.AddUser(4), "wrong");

            Assert.Equal("/account/login?error=1", login.Headers.Location?.OriginalString);
        }

        /// <summary>
        /// The page with SybeVikApp's services (the given scope's), shown to a new master admin signed in
        /// by name; its buttons are clicked as in the browser.
        /// </summary>
        private BunitContext PageContext(IServiceScope scope)
        {
            BunitContext context = new BunitContext();
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.AddAuthorization().SetAuthorized(app.AddUser(4));
            context.Services.AddFallbackServiceProvider(scope.ServiceProvider);
            return context;
        }

        [Fact]
        public async Task RssManualTest_ShowsItsTrace()
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            await using WebApplication feeds = builder.Build();
            feeds.MapGet("/feed.xml", () => Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel><title>Flux</title><link>http://127.0.0.1/</link><description>d</description>"
                + "<item><title>Nouvelle</title><link>http://127.0.0.1/a</link><description>Le texte</description></item></channel></rss>", "application/rss+xml"));
            await feeds.StartAsync();
            string url = feeds.Urls.First() + "/feed.xml";
            using IServiceScope scope = app.Services.CreateScope();
            using BunitContext context = PageContext(scope);
            IRenderedComponent<AdvancedConfiguration> page = context.Render<AdvancedConfiguration>();

            page.Find("#manualUrl").Change(url);
            page.FindAll("button").First(b => b.TextContent.Contains("Lancer le test")).Click();
            page.WaitForAssertion(() => Assert.Contains("Voir trace", page.Markup), TimeSpan.FromSeconds(60));
            page.FindAll("button").First(b => b.TextContent.Contains("Voir trace")).Click();

            string trace = page.WaitForElement(".modal-body pre").TextContent;
            Assert.Contains("\"Url\": \"" + url + "\"", trace);
            Assert.Contains("PersistenceStep", trace);
        }

        [Fact]
        public async Task MediaCleanupSaved_IsWhatTheArchivingServiceRunsWith()
        {
            using IServiceScope scope = app.Services.CreateScope();
            using BunitContext context = PageContext(scope);
            IRenderedComponent<AdvancedConfiguration> page = context.Render<AdvancedConfiguration>();
            page.FindAll("button").First(b => b.TextContent.Contains("Archivage Media")).Click();

            page.WaitForElement("#mcEnabled").Change(true);
            page.Find("#mcDryRun").Change(false);
            page.FindAll("button").First(b => b.TextContent.Contains("Enregistrer")).Click();
            page.WaitForElement("div.mt-2.text-success");
            ArchiveResult result = await scope.ServiceProvider.GetRequiredService<IArchivedFilesService>().ArchiveUnusedFilesAsync(new HashSet<int>());
            page.FindAll("button").First(b => b.TextContent.Contains("Actualiser")).Click();

            Assert.True(result.Success);
            Assert.False(result.WasDryRun);
            page.WaitForAssertion(() => Assert.Contains("LIVE", page.Find(".badge.bg-success").TextContent));
            Assert.Contains(Path.Combine("medias", "misc", "logs", "media_cleanup"), page.Markup);
        }
    }
}
