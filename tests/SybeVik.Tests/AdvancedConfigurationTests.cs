using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace SybeVik.Tests
{
    /// <summary>
    /// The advanced configuration page (BlazorOnly policy, master admin): opens for a signed-in
    /// master admin, is refused to anyone else.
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
            // The user added with 4 is the one this page opens for; the user added with 0 in the
            // refusal test is not.
            HttpClient client = await app.SignedInClientAsync(4);

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Decoding entities first lets "Configuration Avancée" match however the accented
            // letter is encoded in the HTML.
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
            // Redirects are not followed, so the test sees the redirect itself rather than the
            // login page it leads to.
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            // Only the path prefix is fixed; the query after it is not checked.
            Assert.StartsWith("/account/login", response.Headers.Location.PathAndQuery);
        }

        [Fact]
        public async Task SignedInUserNotMasterAdmin_Refused()
        {
            HttpClient client = await app.SignedInClientAsync(0);

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            // A signed-in user without the right is also sent to login, not given a 403.
            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            Assert.Contains("/account/login", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task SignInByName_WithoutEmail_OpensThePage()
        {
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // An empty email must not block sign-in by name; the login answers with a redirect to
            // this page.
            Assert.Equal("/admin/advanced-config", (await app.LoginAsync(client, app.AddUser(4, email: ""), "secret1")).Headers.Location?.OriginalString);

            HttpResponseMessage response = await client.GetAsync("/admin/advanced-config");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Configuration Avancée", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task UsersSharingAName_EachSignsInByNameWithHisOwnRights()
        {
            string name = app.AddUser(4);
            // Same name, other password and rights: the password alone decides which account signs
            // in.
            app.AddUser(0, name, "secret2");
            HttpClient plain = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            HttpClient admin = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // Both logins redirect to the page, so only the next request shows whose rights the
            // session carries.
            Assert.Equal("/admin/advanced-config", (await app.LoginAsync(plain, name, "secret2")).Headers.Location?.OriginalString);
            // "secret1" is the password AddUser gives when none is passed, as in the test above.
            await app.LoginAsync(admin, name, "secret1");

            Assert.Contains("/account/login", (await plain.GetAsync("/admin/advanced-config")).Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/admin/advanced-config")).StatusCode);
        }

        [Fact]
        public async Task WrongPassword_NotSignedIn()
        {
            HttpClient client = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

            HttpResponseMessage login = await app.LoginAsync(client, app.AddUser(4), "wrong");

            // A failed password sends the user back to login with error=1 rather than signing him
            // in.
            Assert.Equal("/account/login?error=1", login.Headers.Location?.OriginalString);
        }
    }
}
