using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace NorraRia.Tests
{
    public class TelsaRaAuthenticationTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public TelsaRaAuthenticationTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task TokenOpensAnAuthorizedCallThatIsRefusedWithoutIt()
        {
            // AddUser returns the new user's email.
            string email = _app.AddUser("Test user", "secret1");
            HttpClient client = _app.CreateClient();

            HttpResponseMessage refused = await client.GetAsync("/api/v1/SettingsGlobal/GetWebApiSettings");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

            HttpResponseMessage badLogin = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = email, Password = "wrong" });
            Assert.Equal(HttpStatusCode.Unauthorized, badLogin.StatusCode);
            // param3 holds the stored password hash. Sending the hash itself as the password must
            // fail.
            string storedHash = (string)_app.Scalar("SELECT param3 FROM users WHERE email=@email", ("@email", email));
            HttpResponseMessage hashLogin = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = email, Password = storedHash });
            Assert.Equal(HttpStatusCode.Unauthorized, hashLogin.StatusCode);

            HttpResponseMessage login = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = email, Password = "secret1" });
            JsonElement tokens = await login.Content.ReadFromJsonAsync<JsonElement>();
            string accessToken = tokens.GetProperty("AccessToken").GetString();

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/SettingsGlobal/GetWebApiSettings");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            HttpResponseMessage settings = await client.SendAsync(request);
            JsonElement basic = await settings.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(email, basic.GetProperty("Email").GetString());
            // 4 is the company of the users AddUser creates.
            Assert.Equal(4, basic.GetProperty("CompanyId").GetInt32());
        }

        [Fact]
        public async Task UsersSharingANameSignInByNameEachWithHisOwnPassword()
        {
            // Two users share one display name. Username accepts the name, and the password
            // decides which of them signs in.
            string name = "Dana " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string first = _app.AddUser(name, "secret1"), second = _app.AddUser(name, "secret2");
            HttpClient client = _app.CreateClient();

            foreach ((string email, string password) in new[] { (first, "secret1"), (second, "secret2") })
            {
                HttpResponseMessage login = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = name, Password = password });
                JsonElement tokens = await login.Content.ReadFromJsonAsync<JsonElement>();
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/SettingsGlobal/GetWebApiSettings");
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokens.GetProperty("AccessToken").GetString());
                JsonElement basic = await (await client.SendAsync(request)).Content.ReadFromJsonAsync<JsonElement>();
                // Each token must open the account of the user whose password was given.
                Assert.Equal(email, basic.GetProperty("Email").GetString());
            }
        }
    }
}
