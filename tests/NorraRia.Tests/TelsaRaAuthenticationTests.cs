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
            string email = "user" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test";
            _app.Scalar("INSERT INTO users (Name, email, company_ID, param3) VALUES (@name, @email, 4, @pwd)", ("@name", "Test user"), ("@email", email), ("@pwd", "secret1"));
            HttpClient client = _app.CreateClient();

            HttpResponseMessage refused = await client.GetAsync("/api/v1/SettingsGlobal/GetWebApiSettings");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

            HttpResponseMessage badLogin = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = email, Password = "wrong" });
            Assert.Equal(HttpStatusCode.Unauthorized, badLogin.StatusCode);

            HttpResponseMessage login = await client.PostAsJsonAsync("/api/v1/Authentication/Authenticate", new { Username = email, Password = "secret1" });
            JsonElement tokens = await login.Content.ReadFromJsonAsync<JsonElement>();
            string accessToken = tokens.GetProperty("AccessToken").GetString();

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "/api/v1/SettingsGlobal/GetWebApiSettings");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            HttpResponseMessage settings = await client.SendAsync(request);
            JsonElement basic = await settings.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(email, basic.GetProperty("Email").GetString());
            Assert.Equal(4, basic.GetProperty("CompanyId").GetInt32());
        }
    }
}
