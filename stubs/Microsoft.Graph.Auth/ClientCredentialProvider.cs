// Stand-in for Microsoft.Graph.Auth, which no registry serves. Only the member that DorvoMex calls,
// written from that call: new ClientCredentialProvider(confidentialClientApplication) handed to
// GraphServiceClient. Each request gets an app-only bearer token from MSAL (client credentials, scope
// <graph>/.default). When $TVT_LOGIN_URL is set (as for the booking code), the token is asked there
// (<TVT_LOGIN_URL>/<tenant>) instead of the application's own authority.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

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
            var builder = ClientApplication.AcquireTokenForClient(new[] { Scope });
            string loginUrl = Environment.GetEnvironmentVariable("TVT_LOGIN_URL");
            if (!string.IsNullOrEmpty(loginUrl))
            {
                string tenant = new Uri(ClientApplication.Authority).AbsolutePath.Trim('/');
#pragma warning disable CS0618 // request-level authority: the only way to point an already built application elsewhere
                builder = builder.WithAuthority(loginUrl.TrimEnd('/') + "/" + tenant, false);
#pragma warning restore CS0618
            }
            AuthenticationResult result = await builder.ExecuteAsync().ConfigureAwait(false);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
        }
    }
}
