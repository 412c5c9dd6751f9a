using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace SybeVik.Tests
{
    /// <summary>
    /// The layout's language selector (its menu opened by Bootstrap's script): switches the admin page
    /// to English and back, and the choice holds on the pages that follow, circuit included.
    /// </summary>
    public class LanguageSelectorTests : IClassFixture<SybeVikBrowser>
    {
        private readonly SybeVikBrowser app;

        public LanguageSelectorTests(SybeVikBrowser app)
        {
            this.app = app;
        }

        [Fact]
        public async Task Selector_SwitchesTheAdminPageToEnglishAndBack_ChoiceHoldsOnTheNextPage()
        {
            IPage page = await app.SignedInPageAsync();
            await Expect(page.Locator("h3").First).ToContainTextAsync("Configuration Avancée");

            await page.ClickAsync("#languageDropdown");
            await page.ClickAsync(".dropdown-item:has-text('English')");
            await Expect(page.Locator("h3").First).ToContainTextAsync("Advanced Configuration");

            await page.GotoAsync("/admin/ring-autofill");
            await Expect(page.GetByRole(AriaRole.Button, new() { Name = "Remplir" })).ToBeEnabledAsync(); // its circuit has started
            await Expect(page.Locator("#languageDropdown")).ToContainTextAsync("English");

            await page.GotoAsync("/admin/advanced-config");
            await Expect(page.Locator("h3").First).ToContainTextAsync("Advanced Configuration");
            await page.ClickAsync("#languageDropdown");
            await page.ClickAsync(".dropdown-item:has-text('Français')");
            await Expect(page.Locator("h3").First).ToContainTextAsync("Configuration Avancée");
        }
    }
}
