using System.Text;
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace SybeVik.Tests
{
    /// <summary>
    /// The container configuration page (ContainerConfigViewModel): a feed's URL loaded into a
    /// temporary RecordSet through NorraRia's pipeline and previewed; an address that does not answer refused.
    /// </summary>
    public class ContainerConfigTests : IClassFixture<SybeVikBrowser>
    {
        private readonly SybeVikBrowser app;

        public ContainerConfigTests(SybeVikBrowser app)
        {
            this.app = app;
        }

        [Fact]
        public async Task ContainerPage_PreviewsTheItemsOfAFeed_RefusesAnAddressThatDoesNotAnswer()
        {
            // The feed declares ISO-8859-1 and is served in Latin1, so "Première" only matches if
            // the declared encoding is honoured. The second item has no pubDate and must still be
            // previewed.
            const string feed = @"<?xml version=""1.0"" encoding=""ISO-8859-1""?>
<rss version=""2.0""><channel><title>Actualités du réseau</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>Première nouvelle</title><link>http://127.0.0.1/a</link><description>Le texte de la première</description><pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
<item><title>Seconde nouvelle</title><link>http://127.0.0.1/b</link><description>Le texte de la seconde</description></item>
</channel></rss>";
            // A fresh file name on each run.
            var (server, url) = LocalServer.Serve(feed, $"feed{Guid.NewGuid():N}.xml", "application/rss+xml", Encoding.Latin1);
            IPage page = await app.SignedInPageAsync();
            await page.GotoAsync("/admin/container-config");
            ILocator load = page.GetByRole(AriaRole.Button, new() { Name = "Charger" });
            // Typing starts only once the page has enabled the button.
            await Expect(load).ToBeEnabledAsync();
            try
            {
                await page.FillAsync("input[placeholder^=URL]", url);
                // Blurring fires the change that commits the URL before Charger reads it.
                await page.Locator("input[placeholder^=URL]").BlurAsync();
                await load.ClickAsync();

                await Expect(page.Locator(".alert-success")).ToContainTextAsync("Flux RSS standard détecté");
                await Expect(page.Locator("body")).ToContainTextAsync("Aperçu des 2 premiers articles");
                await Expect(page.Locator("body")).ToContainTextAsync("Première nouvelle");
                await Expect(page.Locator("body")).ToContainTextAsync("Le texte de la seconde");
            }
            finally
            {
                // Stopped in finally so the server does not outlive a failed assertion; the
                // address then refuses connections for the check below.
                server.Stop();
            }

            await page.FillAsync("input[placeholder^=URL]", url.Replace("/feed", "/gone"));  // the stopped server's address
            await page.Locator("input[placeholder^=URL]").BlurAsync();
            await load.ClickAsync();

            await Expect(page.Locator(".alert-danger")).ToContainTextAsync("Erreur");
        }
    }
}
