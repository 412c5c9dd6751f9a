using System.Collections.Generic;
using System.Runtime.Caching;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController
    {
        // the last-modified stamps updateCache writes and CheckUpdatedDatas reads, per key
        private static readonly ObjectCache Cache = MemoryCache.Default;

        // the appSettings keys GetApiKey/GetAllApiKeys may hand out (client ids and API keys,
        // never secretKey or the client secrets)
        private static readonly List<string> AllowedKeys = new List<string>
        {
            "googleApiKey",
            "youtubeApiKey",
            "yammerClientId",
            "instagramClientID",
            "office365ClientId",
            "office365Tenant",
            "office365Authority",
            "office365RedirectUri"
        };
    }
}
