using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Playwright;
using NorraRia.Datas.Common.Services.Archive;
using NorraRia.Datas.Databases.Medias.Interfaces;
using QuaviZo.sources;
using static Microsoft.Playwright.Assertions;

namespace SybeVik.Tests
{
    /// <summary>
    /// The advanced configuration page's tabs used as a master admin would, in Chromium.
    /// </summary>
    public class AdvancedConfigurationTabsTests : IClassFixture<SybeVikBrowser>
    {
        private readonly SybeVikBrowser app;

        public AdvancedConfigurationTabsTests(SybeVikBrowser app)
        {
            this.app = app;
        }

        [Fact]
        public async Task RssManualTest_ShowsItsTrace()
        {
            // The page's labels are French, so the clicks below locate them by their French text.
            var (feeds, url) = LocalServer.Serve("<?xml version=\"1.0\" encoding=\"utf-8\"?><rss version=\"2.0\"><channel><title>Flux</title><link>http://127.0.0.1/</link><description>d</description>"
                + "<item><title>Nouvelle</title><link>http://127.0.0.1/a</link><description>Le texte</description></item></channel></rss>");
            // Disposes the feed server when the test ends, pass or fail.
            using var _ = feeds;
            IPage page = await app.SignedInPageAsync();
            await Expect(page.Locator("#languageDropdown")).ToBeVisibleAsync(); // its circuit has started

            await page.FillAsync("#manualUrl", url);
            // Leaving the field raises its change event, so the URL is bound before the test is
            // started.
            await page.Locator("#manualUrl").BlurAsync();
            await page.ClickAsync("text=Lancer le test");
            // The trace button appears only once the run over the local feed has finished, hence
            // the 60-second wait.
            await page.ClickAsync("text=Voir trace", new() { Timeout = 60000 });

            ILocator trace = page.Locator(".modal-body pre");
            // The trace shows the request as JSON, including the URL entered above.
            await Expect(trace).ToContainTextAsync("\"Url\": \"" + url + "\"");
            await Expect(trace).ToContainTextAsync("PersistenceStep");
        }

        [Fact]
        public async Task MediaCleanupSaved_IsWhatTheArchivingServiceRunsWith()
        {
            using IServiceScope scope = app.Services.CreateScope();
            IMediaItemRepository medias = scope.ServiceProvider.GetRequiredService<IMediaItemRepository>();
            // The unique folder name lets the selector below match exactly this folder across
            // runs; the file is placed inside it through level.
            MediaItems folder = await medias.CreateAsync(new MediaItems { type = 1, dirType = 1, level = 0, name = "campagnes" + Guid.NewGuid().ToString("N").Substring(0, 8) }, "tester");
            MediaItems old = await medias.CreateAsync(new MediaItems { type = 1, dirType = 0, level = folder.compteur, name = "old.mp4" }, "tester");
            // The file is backdated two years. The test relies on that being old enough for the
            // cleanup to archive it.
            using (SqlConnection connection = new SqlConnection(app.ConnectionString))
            {
                connection.Open();
                using SqlCommand command = new SqlCommand("UPDATE MediaItems SET lastModified = @old WHERE compteur = @id", connection);
                command.Parameters.AddWithValue("@old", DateTime.Now.AddYears(-2));
                command.Parameters.AddWithValue("@id", old.compteur);
                command.ExecuteNonQuery();
            }
            IPage page = await app.SignedInPageAsync();
            await Expect(page.Locator("#languageDropdown")).ToBeVisibleAsync(); // its circuit has started
            await page.ClickAsync("text=Archivage Media");

            // live, with the folder chosen in the folder selector as its target
            await page.CheckAsync("#mcEnabled");
            // Dry run off, so files are actually archived; WasDryRun and the LIVE badge check
            // this.
            await page.UncheckAsync("#mcDryRun");
            await page.ClickAsync("text=Ajouter un dossier");
            await page.ClickAsync("text=Parcourir");
            await page.ClickAsync("li.list-group-item:has-text('" + folder.name + "')");
            await page.GetByRole(AriaRole.Button, new() { Name = "OK", Exact = true }).ClickAsync();
            await page.ClickAsync(".modal-footer button:has-text('Enregistrer')");
            // The service runs only after the confirmation appears, so it reads the configuration
            // just saved.
            await Expect(page.GetByText("Configuration enregistree")).ToBeVisibleAsync();
            ArchiveResult result = await scope.ServiceProvider.GetRequiredService<IArchivedFilesService>().ArchiveUnusedFilesAsync(new HashSet<int>());
            await page.ClickAsync("text=Actualiser");

            Assert.True(result.Success);
            Assert.False(result.WasDryRun);
            // Exactly one: old.mp4 is the only file in the chosen folder.
            Assert.Equal(1, result.FilesArchived);
            Assert.True((await medias.GetByIdAsync(old.compteur)).archived);
            await Expect(page.Locator(".badge.bg-success")).ToContainTextAsync("LIVE");
            // The log folder shown on the page must be the media_cleanup folder under
            // medias/misc/logs.
            await Expect(page.Locator("body")).ToContainTextAsync(Path.Combine("medias", "misc", "logs", "media_cleanup"));
        }
    }
}
