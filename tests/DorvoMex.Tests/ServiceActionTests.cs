using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>
    /// One call per action group of the controller (booking, widgets and feeds, stats and logs,
    /// licences and orders, support requests, the genericCommand dispatcher, diagnostics), made
    /// through the served app with a logged-in user's token, and its effect read back.
    /// </summary>
    [Collection("host")]
    public class ServiceActionTests
    {
        private const string Password = "s3cret-Pass";
        private readonly HostFixture host;

        public ServiceActionTests(HostFixture host)
        {
            this.host = host;
        }

        // a user whose rights slot 41 (the administrator's) is set
        private static void Administrator(TVTUser u)
        {
            u.rightString = string.Join(",", Enumerable.Repeat("0", 41)) + ",1";
        }

        private (HttpStatusCode status, string body) Call(string token, HttpMethod method, string action, string json = null)
        {
            var request = new HttpRequestMessage(method, "api/PreparationApi/" + action);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = host.Client.SendAsync(request).Result;
            return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void BookingMadeInARoomIsReadBack()
        {
            // a booking configuration of the app's own calendar (mode 6) with one site and one room,
            // stored as the booking settings store it
            TVToolsLocalDatabase db = host.Database();
            string file = "be" + Guid.NewGuid().ToString("N") + ".xml";
            var be = new TVTBookingElt { filename = file, mode = 6, url = "", nbreJours = 2 };
            var site = new Batiment { name = "site" };
            site.Rooms.Add(new Room { name = "room", calendarId = "" });
            be.Batiments.Add(site);
            db.TVTBookingUpdate(be, 0);
            TVTBookingElt stored = db.getTVTRoomBookingElts(0, 0).Find(x => x.filename == file);
            Batiment bat = db.getBatimentSQL(stored.idBElt, 0)[0];
            TVTUser user = host.StoreUser(Password, u => { Administrator(u); u.bookingConfigurationNum = stored.idBElt; });
            string token = host.Token(user.email, Password);
            string day = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy");

            var created = Call(token, HttpMethod.Post, "bookingCreateEvent",
                "{\"roomId\":" + bat.Rooms[0].id + ",\"startDate\":\"" + day + " 10:00:00\",\"endDate\":\"" + day + " 11:00:00\"," +
                "\"title\":\"Weekly review\",\"description\":\"\",\"eventId\":\"\",\"attachment1\":\"\",\"attachment2\":\"\",\"attachment3\":\"\"}");
            string id = JToken.Parse(created.body).ToString();
            Assert.StartsWith("ID:", id);
            var read = Call(token, HttpMethod.Post, "bookingGetEvent2",
                "{\"var1\":" + bat.id + ",\"var2\":" + bat.Rooms[0].id + ",\"command1\":\"" + id.Substring(3) + "\"}");

            JObject booking = JObject.Parse(read.body);
            Assert.Equal("Weekly review", (string)booking["title"]);
            Assert.Equal(day + " 10:00:00", (string)booking["startDate"]);
            Assert.Equal(user.email, (string)booking["author"]);
        }

        [Fact]
        public void FacebookWidgetSettingsAreKept()
        {
            TVTUser user = host.StoreUser(Password);
            string token = host.Token(user.email, Password);
            string page = "page-" + Guid.NewGuid().ToString("N").Substring(0, 6);

            var saved = Call(token, HttpMethod.Post, "setFacebookData", "{\"pageID\":\"" + page + "\",\"appID\":\"app-1\",\"appsecretID\":\"s\"}");
            var read = Call(token, HttpMethod.Get, "getFacebookData");

            Assert.Equal("1", saved.body);
            Assert.Equal(page, (string)JObject.Parse(read.body)["pageID"]);
        }

        [Fact]
        public void LoginIsListedInTheUserLogs()
        {
            TVTUser user = host.StoreUser(Password);
            string token = host.Token(user.email, Password);

            var logs = Call(token, HttpMethod.Post, "getUserLogsDetails?level=" + user.Compteur);

            JArray entries = JArray.Parse(logs.body);
            Assert.Contains(entries, e => (int)e["type"] == 20 && (int)e["idUser"] == user.Compteur);
        }

        [Fact]
        public void LicencesAndOrdersAreRefusedOutsideTheVendorsClouds()
        {
            TVTUser admin = host.StoreUser(Password, Administrator);
            TVTUser other = host.StoreUser(Password, u => u.Admin = admin.Compteur);
            string token = host.Token(admin.email, Password);

            var licences = Call(token, HttpMethod.Post, "getLicences?userID=" + other.Compteur);
            var orders = Call(token, HttpMethod.Post, "getLCommandes", "{\"com\":1}");

            Assert.Equal((HttpStatusCode.OK, "null"), licences);
            Assert.Equal((HttpStatusCode.OK, "null"), orders);
        }

        [Fact]
        public void SupportRequestMadeIsListed()
        {
            TVTUser user = host.StoreUser(Password);
            string token = host.Token(user.email, Password);
            string title = "Screen stays black " + Guid.NewGuid().ToString("N").Substring(0, 6);

            var made = Call(token, HttpMethod.Post, "genericCommand",
                "{\"com\":111,\"var1\":1,\"command2\":\"" + title + "\",\"command3\":\"Jane\",\"command4\":\"<p>since monday</p>\",\"command5\":\"\",\"command7\":\"\",\"command8\":\"\",\"command9\":\"\"}");
            var listed = Call(token, HttpMethod.Post, "getTVToolsDemands", "{\"com\":1}");

            Assert.Equal("OK", (string)JObject.Parse(made.body)["command1"]);
            Assert.Contains(JArray.Parse(listed.body), d => (string)d["Title"] == title && (string)d["AuthorName"] == "Jane");
        }

        [Fact]
        public void GenericCommandSavesTheProfileAndIgnoresAnUnknownCode()
        {
            TVTUser user = host.StoreUser(Password);
            string token = host.Token(user.email, Password);

            var saved = Call(token, HttpMethod.Post, "genericCommand",
                "{\"com\":42,\"command1\":\"\",\"command2\":\"\",\"command3\":\"\",\"command4\":\"\",\"command5\":\"web note\"}");
            var unknown = Call(token, HttpMethod.Post, "genericCommand", "{\"com\":9999,\"command5\":\"other note\"}");

            Assert.Equal("OK", (string)JObject.Parse(saved.body)["command1"]);
            Assert.Equal((HttpStatusCode.OK, "null"), unknown);
            Assert.EndsWith(",webaccess_info:web note", host.Database().getTVTUserSQL(user.email, 0, 0).info);
        }

        [Fact]
        public void MemoryDiagnosticsAreAnsweredAndLogged()
        {
            TVTUser user = host.StoreUser(Password);
            string token = host.Token(user.email, Password);

            var diag = Call(token, HttpMethod.Get, "getMemoryDiag");

            string report = JToken.Parse(diag.body).ToString();
            Assert.Contains(" | WS=", report);
            Assert.Contains(" | ViewBags=", report);
            Assert.Contains("getMemoryDiag: " + report, File.ReadAllText(Path.Combine(host.AppDataDir, "logAPI.txt")));
        }
    }
}
