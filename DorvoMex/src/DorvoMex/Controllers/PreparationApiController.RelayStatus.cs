using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns "Offline", the channel's relay ison value as text ("True" or "False" for a
        /// boolean), or "error" when data or relays are absent.
        /// </summary>
        private async Task<string> getStatus(string id, string auth_key, string endpoint, HttpClient options)
        {
            using (HttpClient client = new HttpClient())
            {
                string Final_id = id;
                string Channel = "0";
                // An id like "abc:1" sends "abc" as the device id and sets Channel to "1"; parts
                // after a second colon are ignored.
                if (id.Contains(":")) 
                {
                    string[] Array_id = id.Split(':');
                    Final_id = Array_id[0];
                    Channel = Array_id[1];
                }
                // The endpoint is asked on the server of the caller's client (its BaseAddress).
                string url = new Uri(options.BaseAddress, endpoint).ToString();
                var formData = new Dictionary<string, string>
                {
                    { "id", Final_id },
                    { "auth_key", auth_key },
                };
                var content = new FormUrlEncodedContent(formData);
                var response = await client.PostAsync(url, content);
                // A non-success status throws here instead of returning "error".
                response.EnsureSuccessStatusCode();
                var responseContent = await response.Content.ReadAsStringAsync();
                dynamic json = JObject.Parse(responseContent);

                // Check if data is present
                if (json != null && json["data"] != null)
                {
                    dynamic data = json["data"];

                    // Check if the device is offline
                    if (data["online"] != null)
                    {
                        // A missing online field is not taken as offline.
                        bool isOnline = data["online"];
                        if (!isOnline)
                        {
                            return "Offline";
                        }
                    }

                    // Check if device_status holds relays
                    if (data["device_status"] != null)
                    {
                        dynamic device_status = data["device_status"];
                        // An empty relays array throws rather than returning "error".
                        if (device_status["relays"] != null)
                        {
                            // Return state of the relay for the requested channel
                            return device_status["relays"][int.Parse(Channel)]["ison"].ToString();
                        }
                    }
                }
            }
            // Something not ok
            return "error";
        }
    }
}
