using Microsoft.Playwright;

namespace SybeVik.Tests
{
    /// <summary>
    /// SybeVik as SybeVikApp starts it, on Kestrel (a free port), driven through its pages and their
    /// circuit by Debian's Chromium (package chromium) through Playwright.
    /// </summary>
    public class SybeVikBrowser : SybeVikApp, IAsyncLifetime
    {
        private IPlaywright playwright;
        private IBrowser browser;

        public SybeVikBrowser()
        {
            UseKestrel(0);
        }

        public async Task InitializeAsync()
        {
            StartServer();
            playwright = await Playwright.CreateAsync();
            browser = await playwright.Chromium.LaunchAsync(new BrowserTypeLaunchOptions { ExecutablePath = "/usr/bin/chromium" });
        }

        /// <summary>
        /// A page of a new master admin, signed in through the login form (on the admin page).
        /// </summary>
        public async Task<IPage> SignedInPageAsync()
        {
            string email = AddUser(4) + "@test";
            IPage page = await browser.NewPageAsync(new BrowserNewPageOptions { BaseURL = ClientOptions.BaseAddress.ToString() });
            await page.GotoAsync("/account/login");
            await page.FillAsync("input[name=email]", email);
            await page.FillAsync("input[name=password]", "secret1");
            await page.ClickAsync("button[type=submit]");
            await page.WaitForURLAsync("**/admin/advanced-config");
            return page;
        }

        public async Task DisposeAsync()
        {
            await browser.CloseAsync();
            playwright.Dispose();
        }
    }
}
