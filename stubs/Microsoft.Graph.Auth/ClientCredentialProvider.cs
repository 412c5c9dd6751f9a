// Stand-in for Microsoft.Graph.Auth, which no registry serves. Only the member that DorvoMex calls,
// written from that call: new ClientCredentialProvider(confidentialClientApplication) handed to
// GraphServiceClient. Each request gets an app-only bearer token from MSAL (client credentials, scope
// <graph>/.default). When $TVT_LOGIN_URL is set (runs point it at this machine), the token is asked
// there instead, as the booking code asks it: POST <TVT_LOGIN_URL>/<tenant>/oauth2/v2.0/token with the
// application's client id and secret (MSAL itself only talks HTTPS to its configured cloud).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph.Auth
{
    public class ClientCredentialProvider : IAuthenticationProvider
    {
        public ClientCredentialProvider(IConfidentialClientApplication confidentialClientApplication, string scope = "https://graph.microsoft.com/.default")
        {
            ClientApplication = confidentialClientApplication;
            Scope = scope;
        }

        public IConfidentialClientApplication ClientApplication { get; private set; }

        public string Scope { get; private set; }

        public async Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            string loginUrl = Environment.GetEnvironmentVariable("TVT_LOGIN_URL");
            string token;
            if (string.IsNullOrEmpty(loginUrl))
            {
                AuthenticationResult result = await ClientApplication.AcquireTokenForClient(new[] { Scope }).ExecuteAsync().ConfigureAwait(false);
                token = result.AccessToken;
            }
            else
            {
                token = await tokenFrom(loginUrl.TrimEnd('/')).ConfigureAwait(false);
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        private async Task<string> tokenFrom(string loginUrl)
        {
            IAppConfig cfg = ClientApplication.AppConfig;
            string tenant = cfg.TenantId ?? new Uri(ClientApplication.Authority).AbsolutePath.Trim('/');
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", cfg.ClientId },
                { "client_secret", cfg.ClientSecret ?? "" },
                { "scope", Scope }
            });
            using (HttpResponseMessage response = await http.PostAsync(loginUrl + "/" + tenant + "/oauth2/v2.0/token", form).ConfigureAwait(false))
            {
                string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new MsalServiceException("token_request_failed", "The token endpoint answered " + (int)response.StatusCode + ": " + text);
                return (string)JObject.Parse(text)["access_token"];
            }
        }

        private static readonly HttpClient http = new HttpClient();
    }
}
