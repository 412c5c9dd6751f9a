using System.Diagnostics;

namespace SybeVik.Components.Shared
{
    /// <summary>
    /// OAuth clients and, on the central OAuth router (OAuth:IsCentralRouter), its federated servers.
    /// </summary>
    public abstract partial class AdminDashboardBase
    {
        /// <summary>
        /// GetValue&lt;bool&gt; gives false when the key is absent, so the federated-server part
        /// stays off unless it is configured.
        /// </summary>
        protected bool IsCentralOAuthRouter => Configuration.GetValue<bool>("OAuth:IsCentralRouter");

        protected List<OAuthClient> oauthClients = new();
        protected bool oauthClientsLoading;
        protected bool showClientModal;
        protected bool showDeleteConfirm;
        protected OAuthClient editingClient;
        protected OAuthClient clientToDelete;
        protected OAuthClientForm clientForm = new();
        protected string clientFormError = "";
        protected bool clientFormSaving;
        protected bool oauthSyncing;
        protected OAuthSyncResult oauthSyncResult;

        protected List<FederatedServer> federatedServers = new();
        protected bool federatedServersLoading;
        protected bool showServerModal;
        protected bool showServerDeleteConfirm;
        protected FederatedServer editingServer;
        protected FederatedServer serverToDelete;
        protected FederatedServer serverForm = new();
        protected string serverFormError = "";
        protected bool serverFormSaving;
        protected bool serverFormTesting;
        protected string serverFormTestResult = "";
        protected bool serverFormTestSuccess;
        protected int serverTesting;
        protected string serverTestResult = "";
        protected bool serverTestSuccess;

        protected async Task SwitchToOAuthTab()
        {
            activeTab = "oauth-clients";
            await LoadOAuthClients();
        }

        protected async Task LoadOAuthClients()
        {
            oauthClientsLoading = true;
            // LoadAsync returns a new empty list when the file is missing, so oauthClients is not
            // null after this.
            oauthClients = await ConfigStore.LoadAsync<List<OAuthClient>>("oauth-clients");
            oauthClientsLoading = false;
        }

        protected void ShowAddClientModal()
        {
            editingClient = null;
            clientForm = new OAuthClientForm { IsActive = true };
            clientFormError = "";
            showClientModal = true;
        }

        protected void ShowEditClientModal(OAuthClient client)
        {
            editingClient = client;
            clientForm = new OAuthClientForm
            {
                ClientId = client.ClientId,
                ClientName = client.ClientName,
                ClientSecret = client.ClientSecret,
                RedirectUrisText = string.Join("\n", client.GetRedirectUrisList()),
                IsActive = client.IsActive
            };
            clientFormError = "";
            showClientModal = true;
        }

        protected void CloseClientModal()
        {
            showClientModal = false;
        }

        protected async Task SaveClient()
        {
            // One redirect URI per line, trimmed, with blank lines dropped: "a\n\n b " gives ["a",
            // "b"].
            var uris = (clientForm.RedirectUrisText ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (string.IsNullOrWhiteSpace(clientForm.ClientId) || string.IsNullOrWhiteSpace(clientForm.ClientName) || uris.Length == 0)
            {
                clientFormError = LocalizationService.GetString("OAuth.Admin.Required", "Client ID, nom et au moins une URI sont requis");
                return;
            }
            // Every remaining line must parse as an absolute URI, so relative paths are refused.
            if (uris.Any(u => !Uri.TryCreate(u, UriKind.Absolute, out _)))
            {
                clientFormError = LocalizationService.GetString("OAuth.Admin.InvalidUri", "URI de redirection invalide");
                return;
            }
            clientFormSaving = true;
            // Reads the stored list again instead of using the one on screen, so that changes
            // saved since the tab was loaded are kept when the whole list is written back.
            var clients = await ConfigStore.LoadAsync<List<OAuthClient>>("oauth-clients");
            // Ids are compared after trimming, so " abc" and "abc" are the same client, and a
            // stored client with this id is updated in place.
            var client = clients.FirstOrDefault(c => c.ClientId == clientForm.ClientId.Trim());
            if (client == null)
            {
                if (editingClient == null && clients.Any(c => c.ClientId == clientForm.ClientId.Trim()))
                {
                    clientFormError = LocalizationService.GetString("OAuth.Admin.Exists", "Ce Client ID existe déjà");
                    clientFormSaving = false;
                    return;
                }
                client = new OAuthClient { ClientId = clientForm.ClientId.Trim(), CreatedAt = DateTime.Now };
                clients.Add(client);
            }
            else if (editingClient == null)
            {
                // When adding (no client being edited), an id that is already stored is refused
                // rather than overwritten.
                clientFormError = LocalizationService.GetString("OAuth.Admin.Exists", "Ce Client ID existe déjà");
                clientFormSaving = false;
                return;
            }
            client.ClientName = clientForm.ClientName.Trim();
            client.ClientSecret = clientForm.ClientSecret;
            // Stored back joined by '\n', the format that GetRedirectUrisList splits.
            client.RedirectUris = string.Join("\n", uris);
            client.IsActive = clientForm.IsActive;
            await ConfigStore.SaveAsync("oauth-clients", clients);
            clientFormSaving = false;
            showClientModal = false;
            await LoadOAuthClients();
        }

        protected void ConfirmDeleteClient(OAuthClient client)
        {
            clientToDelete = client;
            showDeleteConfirm = true;
        }

        protected async Task DeleteClient()
        {
            var clients = await ConfigStore.LoadAsync<List<OAuthClient>>("oauth-clients");
            clients.RemoveAll(c => c.ClientId == clientToDelete?.ClientId);
            await ConfigStore.SaveAsync("oauth-clients", clients);
            showDeleteConfirm = false;
            clientToDelete = null;
            await LoadOAuthClients();
        }

        /// <summary>
        /// Sends the active clients to every active federated server (POST ServerUrl/api/oauth/clients/sync,
        /// X-API-Key = the server's lookup key).
        /// </summary>
        protected async Task SyncOAuthClientsToAllServers()
        {
            oauthSyncing = true;
            var total = Stopwatch.StartNew();
            var result = new OAuthSyncResult();
            // Only active clients are sent, so an inactive client is simply absent from the
            // payload.
            var clients = (await ConfigStore.LoadAsync<List<OAuthClient>>("oauth-clients")).Where(c => c.IsActive).ToList();
            // Inactive servers are skipped and get no entry in the result.
            foreach (var server in (await ConfigStore.LoadAsync<List<FederatedServer>>("federated-servers")).Where(s => s.IsActive))
            {
                var watch = Stopwatch.StartNew();
                var serverResult = new OAuthServerSyncResult { ServerId = server.ServerId, ServerName = server.WorkspaceName };
                try
                {
                    // A TimeoutMs of zero or below falls back to 5000 ms, the same default as a
                    // new server.
                    using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(server.TimeoutMs > 0 ? server.TimeoutMs : 5000) };
                    using var request = new HttpRequestMessage(HttpMethod.Post, server.ServerUrl.TrimEnd('/') + "/api/oauth/clients/sync")
                    {
                        Content = System.Net.Http.Json.JsonContent.Create(clients)
                    };
                    request.Headers.Add("X-API-Key", server.LookupApiKey);
                    using var response = await http.SendAsync(request);
                    serverResult.Success = response.IsSuccessStatusCode;
                    if (serverResult.Success)
                    {
                        // Updated is the number of clients sent, not a count reported by the
                        // server; Added and Deleted stay 0.
                        serverResult.Updated = clients.Count;
                    }
                    else
                    {
                        serverResult.ErrorMessage = $"HTTP {(int)response.StatusCode}";
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException)
                {
                    // Network errors, timeouts (raised as TaskCanceledException) and a malformed
                    // ServerUrl are recorded on this server's result, and the loop goes on to the
                    // next server.
                    serverResult.ErrorMessage = ex.Message;
                }
                // Includes the time spent on a failed attempt, up to the timeout.
                serverResult.ElapsedMs = watch.ElapsedMilliseconds;
                result.ServerResults.Add(serverResult);
            }
            result.TotalElapsedMs = total.ElapsedMilliseconds;
            oauthSyncResult = result;
            oauthSyncing = false;
        }

        protected async Task SwitchToFederatedServersTab()
        {
            activeTab = "federated-servers";
            await LoadFederatedServers();
        }

        protected async Task LoadFederatedServers()
        {
            federatedServersLoading = true;
            // Sorted by DisplayOrder; OrderBy is stable, so servers with equal values keep their
            // file order.
            federatedServers = (await ConfigStore.LoadAsync<List<FederatedServer>>("federated-servers")).OrderBy(s => s.DisplayOrder).ToList();
            federatedServersLoading = false;
        }

        protected void ShowAddServerModal()
        {
            editingServer = null;
            serverForm = new FederatedServer { IsActive = true, TimeoutMs = 5000 };
            serverFormError = serverFormTestResult = "";
            showServerModal = true;
        }

        protected void ShowEditServerModal(FederatedServer server)
        {
            editingServer = server;
            // The modal edits a shallow copy, so cancelling it leaves the listed server unchanged;
            // all of its members are strings or value types.
            serverForm = (FederatedServer)server.Clone();
            serverFormError = serverFormTestResult = "";
            showServerModal = true;
        }

        protected void CloseServerModal()
        {
            showServerModal = false;
        }

        protected async Task SaveServer()
        {
            // Uri.TryCreate returns false for a null or relative URL.
            if (string.IsNullOrWhiteSpace(serverForm.ServerId) || string.IsNullOrWhiteSpace(serverForm.WorkspaceName) ||
                !Uri.TryCreate(serverForm.ServerUrl, UriKind.Absolute, out _) || string.IsNullOrWhiteSpace(serverForm.LookupApiKey))
            {
                serverFormError = LocalizationService.GetString("OAuth.Router.Required", "ID, nom, URL valide et API Key sont requis");
                return;
            }
            serverFormSaving = true;
            var servers = await ConfigStore.LoadAsync<List<FederatedServer>>("federated-servers");
            if (editingServer == null)
            {
                if (servers.Any(s => s.ServerId == serverForm.ServerId))
                {
                    serverFormError = LocalizationService.GetString("OAuth.Router.Exists", "Cet ID de serveur existe déjà");
                    serverFormSaving = false;
                    return;
                }
                // The new Id is the highest stored Id + 1, or 1 for an empty list: with ids 1, 2
                // and 5 the new one is 6. If the highest entry is deleted, its Id is given out
                // again.
                serverForm.Id = servers.Count == 0 ? 1 : servers.Max(s => s.Id) + 1;
                servers.Add(serverForm);
            }
            else
            {
                // Replaces the whole stored entry with the form, counters included, at the same
                // position.
                servers[servers.FindIndex(s => s.Id == editingServer.Id)] = serverForm;
            }
            await ConfigStore.SaveAsync("federated-servers", servers);
            serverFormSaving = false;
            showServerModal = false;
            await LoadFederatedServers();
        }

        protected async Task ToggleServerActive(FederatedServer server)
        {
            // Flips the stored copy rather than the argument, then reloads so the list shows what
            // was saved.
            var servers = await ConfigStore.LoadAsync<List<FederatedServer>>("federated-servers");
            var stored = servers.FirstOrDefault(s => s.Id == server.Id);
            if (stored != null)
            {
                stored.IsActive = !stored.IsActive;
                await ConfigStore.SaveAsync("federated-servers", servers);
            }
            await LoadFederatedServers();
        }

        protected void ConfirmDeleteServer(FederatedServer server)
        {
            serverToDelete = server;
            showServerDeleteConfirm = true;
        }

        protected async Task DeleteServer()
        {
            var servers = await ConfigStore.LoadAsync<List<FederatedServer>>("federated-servers");
            servers.RemoveAll(s => s.Id == serverToDelete?.Id);
            await ConfigStore.SaveAsync("federated-servers", servers);
            showServerDeleteConfirm = false;
            serverToDelete = null;
            await LoadFederatedServers();
        }

        protected async Task TestServer(FederatedServer server)
        {
            // Holds the Id of the server under test; 0 means none, since saved ids start at 1.
            serverTesting = server.Id;
            (serverTestSuccess, serverTestResult) = await TestConnectionAsync(server);
            // The counters are updated on a fresh load, so only the test outcome changes the
            // stored entry.
            var servers = await ConfigStore.LoadAsync<List<FederatedServer>>("federated-servers");
            var stored = servers.FirstOrDefault(s => s.Id == server.Id);
            if (stored != null)
            {
                if (serverTestSuccess)
                {
                    stored.SuccessCount++;
                    stored.LastSuccessfulLookup = DateTime.Now;
                    // A success clears the previous error message.
                    stored.LastError = null;
                }
                else
                {
                    stored.FailureCount++;
                    stored.LastError = serverTestResult;
                }
                await ConfigStore.SaveAsync("federated-servers", servers);
            }
            serverTesting = 0;
            await LoadFederatedServers();
        }

        protected async Task TestNewServer()
        {
            serverFormTesting = true;
            (serverFormTestSuccess, serverFormTestResult) = await TestConnectionAsync(serverForm);
            serverFormTesting = false;
        }

        private static async Task<(bool, string)> TestConnectionAsync(FederatedServer server)
        {
            // An invalid URL is reported without sending any request.
            if (!Uri.TryCreate(server.ServerUrl, UriKind.Absolute, out var uri))
            {
                return (false, "URL invalide");
            }
            var watch = Stopwatch.StartNew();
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromMilliseconds(server.TimeoutMs > 0 ? server.TimeoutMs : 5000) };
                // A GET on ServerUrl itself, not on the sync endpoint; any 2xx status counts as
                // success.
                using var request = new HttpRequestMessage(HttpMethod.Get, uri);
                // The key header is sent only when one is set, whereas the sync always adds it.
                if (!string.IsNullOrEmpty(server.LookupApiKey))
                {
                    request.Headers.Add("X-API-Key", server.LookupApiKey);
                }
                using var response = await http.SendAsync(request);
                // Gives a result such as "HTTP 200 (134 ms)".
                return (response.IsSuccessStatusCode, $"HTTP {(int)response.StatusCode} ({watch.ElapsedMilliseconds} ms)");
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                return (false, ex.Message);
            }
        }
    }

    public class OAuthClient
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUris { get; set; } = "";
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }

        public List<string> GetRedirectUrisList()
        {
            return (RedirectUris ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }
    }

    public class OAuthClientForm
    {
        public string ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientSecret { get; set; }
        public string RedirectUrisText { get; set; }
        public bool IsActive { get; set; }
    }

    public class OAuthSyncResult
    {
        public List<OAuthServerSyncResult> ServerResults { get; set; } = new();
        public long TotalElapsedMs { get; set; }
        /// <summary>
        /// True also when there are no results, because All on an empty list is true.
        /// </summary>
        public bool AllSuccessful => ServerResults.All(s => s.Success);
    }

    public class OAuthServerSyncResult
    {
        public string ServerId { get; set; }
        public string ServerName { get; set; }
        public bool Success { get; set; }
        public int Added { get; set; }
        public int Updated { get; set; }
        public int Deleted { get; set; }
        public string ErrorMessage { get; set; }
        public long ElapsedMs { get; set; }
    }

    public class FederatedServer : ICloneable
    {
        public int Id { get; set; }
        public string ServerId { get; set; }
        public string WorkspaceName { get; set; }
        public string WorkspaceIcon { get; set; }
        public string ServerUrl { get; set; }
        public string LookupApiKey { get; set; }
        /// <summary>
        /// Same 5000 ms that the requests use when TimeoutMs is zero or below.
        /// </summary>
        public int TimeoutMs { get; set; } = 5000;
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; }
        public string LastError { get; set; }
        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }
        public DateTime? LastSuccessfulLookup { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
