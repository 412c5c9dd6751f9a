using System.Net;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Archive;
using NorraRia.Datas.Databases.Medias.Interfaces;
using QuaviZo.sources;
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
        /// by name, once it has loaded that user.
        /// </summary>
        private IRenderedComponent<AdvancedConfiguration> RenderPage(BunitContext context, IServiceScope scope)
        {
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.AddAuthorization().SetAuthorized(app.AddUser(4));
            context.Services.AddFallbackServiceProvider(scope.ServiceProvider);
            IRenderedComponent<AdvancedConfiguration> page = context.Render<AdvancedConfiguration>();
            page.WaitForState(() => page.RenderCount > 1);
            return page;
        }

        /// <summary>
        /// A click on the first element of the page that shows the text, done when its handler is.
        /// </summary>
        private static Task Click(IRenderedComponent<AdvancedConfiguration> page, string text, string selector = "button")
        {
            return page.FindAll(selector).First(e => e.TextContent.Contains(text)).ClickAsync(new MouseEventArgs());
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
            using BunitContext context = new BunitContext();
            IRenderedComponent<AdvancedConfiguration> page = RenderPage(context, scope);

            await page.Find("#manualUrl").ChangeAsync(url);
            await Click(page, "Lancer le test");
            await Click(page, "Voir trace");

            string trace = page.Find(".modal-body pre").TextContent;
            Assert.Contains("\"Url\": \"" + url + "\"", trace);
            Assert.Contains("PersistenceStep", trace);
        }

        [Fact]
        public async Task MediaCleanupSaved_IsWhatTheArchivingServiceRunsWith()
        {
            using IServiceScope scope = app.Services.CreateScope();
            IMediaItemRepository medias = scope.ServiceProvider.GetRequiredService<IMediaItemRepository>();
            MediaItems folder = await medias.CreateAsync(new MediaItems { type = 1, dirType = 1, level = 0, name = "campagnes" + Guid.NewGuid().ToString("N").Substring(0, 8) }, "tester");
            MediaItems old = await medias.CreateAsync(new MediaItems { type = 1, dirType = 0, level = folder.compteur, name = "old.mp4" }, "tester");
            using (SqlConnection connection = new SqlConnection(app.ConnectionString))
            {
                connection.Open();
                using SqlCommand command = new SqlCommand("UPDATE MediaItems SET lastModified = @old WHERE compteur = @id", connection);
                command.Parameters.AddWithValue("@old", DateTime.Now.AddYears(-2));
                command.Parameters.AddWithValue("@id", old.compteur);
                command.ExecuteNonQuery();
            }
            using BunitContext context = new BunitContext();
            IRenderedComponent<AdvancedConfiguration> page = RenderPage(context, scope);
            await Click(page, "Archivage Media");

            // live, with the folder chosen in the folder selector as its target
            await page.Find("#mcEnabled").ChangeAsync(true);
            await page.Find("#mcDryRun").ChangeAsync(false);
            await Click(page, "Ajouter un dossier");
            await Click(page, "Parcourir");
            page.WaitForAssertion(() => Assert.Contains(folder.name, page.Markup));
            await Click(page, folder.name, "li.list-group-item");
            await Click(page, "OK");
            await Click(page, "Enregistrer", ".modal-footer button");
            ArchiveResult result = await scope.ServiceProvider.GetRequiredService<IArchivedFilesService>().ArchiveUnusedFilesAsync(new HashSet<int>());
            await Click(page, "Actualiser");

            Assert.True(result.Success);
            Assert.False(result.WasDryRun);
            Assert.Equal(1, result.FilesArchived);
            Assert.True((await medias.GetByIdAsync(old.compteur)).archived);
            Assert.Contains("LIVE", page.Find(".badge.bg-success").TextContent);
            Assert.Contains(Path.Combine("medias", "misc", "logs", "media_cleanup"), page.Markup);
        }
    }
}
