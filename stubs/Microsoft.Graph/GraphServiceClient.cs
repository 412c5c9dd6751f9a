// Stand-in for the old (v4, request-builder) Microsoft Graph SDK. Only the members that DorvoMex calls,
// written from those calls: new GraphServiceClient(authProvider),
// Users[id].CheckMemberGroups(groupIds).Request().PostAsync(). The request goes to the Graph REST API at
// $TVT_GRAPH_URL (default https://graph.microsoft.com) + "/v1.0", as the booking code's Graph calls do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    /// <summary>Signs each Graph request (adds its Authorization header).</summary>
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>A Graph call that did not succeed (the HTTP status and the body Graph answered).</summary>
    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }
    }

    public class GraphServiceClient
    {
        private static readonly HttpClient http = new HttpClient();

        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
        {
            AuthenticationProvider = authenticationProvider;
            BaseUrl = (Environment.GetEnvironmentVariable("TVT_GRAPH_URL") ?? "https://graph.microsoft.com").TrimEnd('/') + "/v1.0";
        }

        public IAuthenticationProvider AuthenticationProvider { get; private set; }

        public string BaseUrl { get; set; }

        public GraphServiceUsersCollectionRequestBuilder Users
        {
            get { return new GraphServiceUsersCollectionRequestBuilder(this, BaseUrl + "/users"); }
        }

        internal async Task<JObject> PostJsonAsync(string url, object body)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Post, url))
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                if (AuthenticationProvider != null)
                    await AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
                using (var response = await http.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new ServiceException("Code: " + (int)response.StatusCode + " " + response.ReasonPhrase + "\n" + text);
                    return JObject.Parse(text);
                }
            }
        }
    }

    public class GraphServiceUsersCollectionRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal GraphServiceUsersCollectionRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public UserRequestBuilder this[string id]
        {
            get { return new UserRequestBuilder(client, url + "/" + Uri.EscapeDataString(id)); }
        }
    }

    public class UserRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;

        internal UserRequestBuilder(GraphServiceClient client, string url)
        {
            this.client = client;
            this.url = url;
        }

        public DirectoryObjectCheckMemberGroupsRequestBuilder CheckMemberGroups(IEnumerable<string> groupIds)
        {
            return new DirectoryObjectCheckMemberGroupsRequestBuilder(client, url + "/checkMemberGroups", groupIds);
        }
    }

    public class DirectoryObjectCheckMemberGroupsRequestBuilder
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly IEnumerable<string> groupIds;

        internal DirectoryObjectCheckMemberGroupsRequestBuilder(GraphServiceClient client, string url, IEnumerable<string> groupIds)
        {
            this.client = client;
            this.url = url;
            this.groupIds = groupIds;
        }

        public DirectoryObjectCheckMemberGroupsRequest Request()
        {
            return new DirectoryObjectCheckMemberGroupsRequest(client, url, groupIds);
        }
    }

    public class DirectoryObjectCheckMemberGroupsRequest
    {
        private readonly GraphServiceClient client;
        private readonly string url;
        private readonly IEnumerable<string> groupIds;

        internal DirectoryObjectCheckMemberGroupsRequest(GraphServiceClient client, string url, IEnumerable<string> groupIds)
        {
            this.client = client;
            this.url = url;
            this.groupIds = groupIds;
        }

        /// <summary>POST {"groupIds":[...]}: answers the ids among them that the user is a member of.</summary>
        public async Task<DirectoryObjectCheckMemberGroupsCollectionPage> PostAsync()
        {
            JObject answer = await client.PostJsonAsync(url, new { groupIds = (groupIds ?? Enumerable.Empty<string>()).ToList() }).ConfigureAwait(false);
            var page = new DirectoryObjectCheckMemberGroupsCollectionPage();
            var values = answer["value"] as JArray;
            if (values != null)
                page.AddRange(values.Select(v => (string)v));
            return page;
        }
    }

    public class DirectoryObjectCheckMemberGroupsCollectionPage : List<string>
    {
    }
}
