/*
 * Calls one controller action per test through the served app and reads its effect back. Each test
 * sets up its own state: a user logged in through Admin, often changed by a setup lambda, and for
 * booking a configuration stored directly through the core's database. The action is called with
 * Admin.Post or Get, which assert a 200 answer. The effect is read from a following action's JSON,
 * from the database through Admin.Db(), or from files under the host's folders. Guid suffixes keep
 * rows from tests in the shared "host" collection apart, and an answer of "null" is the JSON form
 * of a null result.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>
    /// One call per action group of the controller (booking, widgets and feeds, stats and logs,
    /// licences and orders, support requests, legal texts, the genericCommand dispatcher, diagnostics), made
    /// through the served app with a logged-in user's token, and its effect read back.
    /// </summary>
    [Collection("host")]
    public class ServiceActionTests
    {
        private readonly HostFixture host;

        public ServiceActionTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void BookingMadeInARoomIsReadBack()
        {
            // a booking configuration of the app's own calendar (mode 6) with one site and one room,
            // stored as the booking settings store it
            TVToolsLocalDatabase db = Admin.Db();
            // A unique file name lets the Find on the next lines pick exactly this configuration
            // out of all those the database lists.
            string file = "be" + Guid.NewGuid().ToString("N") + ".xml";
            var be = new TVTBookingElt { filename = file, mode = 6, url = "", nbreJours = 2 };
            var site = new Batiment { name = "site" };
            site.Rooms.Add(new Room { name = "room", calendarId = "" });
            be.Batiments.Add(site);
            db.TVTBookingUpdate(be, 0);
            // The configuration's id is set only when it is stored, so it is read back here.
            TVTBookingElt stored = db.getTVTRoomBookingElts(0, 0).Find(x => x.filename == file);
            // The first site of the stored configuration supplies the database ids of the site and
            // its room.
            Batiment bat = db.getBatimentSQL(stored.idBElt, 0)[0];
            // Ties the user to this booking configuration, so the room is theirs to book.
            var user = new Admin(host, u => u.bookingConfigurationNum = stored.idBElt);
            // Tomorrow, in the dd/MM/yyyy form of the app's date strings, keeps the slot in the
            // future.
            string day = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy");

            // The answer is a JSON string such as "ID:17"; ToString on a string token gives the
            // bare text.
            string id = JToken.Parse(user.Post("bookingCreateEvent", new { roomId = bat.Rooms[0].id, startDate = day + " 10:00:00", endDate = day + " 11:00:00",
                title = "Weekly review", description = "", eventId = "", attachment1 = "", attachment2 = "", attachment3 = "" })).ToString();
            Assert.StartsWith("ID:", id);
            // Substring(3) drops the "ID:" prefix, so "ID:17" becomes "17".
            JObject booking = JObject.Parse(user.Post("bookingGetEvent2", new { var1 = bat.id, var2 = bat.Rooms[0].id, command1 = id.Substring(3) }));

            Assert.Equal("Weekly review", (string)booking["title"]);
            Assert.Equal(day + " 10:00:00", (string)booking["startDate"]);
            // The author is recorded as the logged-in user's email.
            Assert.Equal(user.User.email, (string)booking["author"]);
        }

        [Fact]
        public void EditedSeriesIsRefusedOnlyWhereItMeetsAnotherBooking()
        {
            // a daily series from tomorrow 10:00, edited once as it is and once stretched onto a day that another booking holds
            TVToolsLocalDatabase db = Admin.Db();
            string file = "be" + Guid.NewGuid().ToString("N") + ".xml";
            var be = new TVTBookingElt { filename = file, mode = 6, url = "", nbreJours = 2 };
            var site = new Batiment { name = "site" };
            site.Rooms.Add(new Room { name = "room", calendarId = "" });
            be.Batiments.Add(site);
            db.TVTBookingUpdate(be, 0);
            TVTBookingElt stored = db.getTVTRoomBookingElts(0, 0).Find(x => x.filename == file);
            int room = db.getBatimentSQL(stored.idBElt, 0)[0].Rooms[0].id;
            var user = new Admin(host, u => u.bookingConfigurationNum = stored.idBElt);
            Func<int, string> day = d => DateTime.Today.AddDays(d).ToString("dd/MM/yyyy");
            // A count of 0 sends no RecurBooking, which makes a single booking; any other count
            // sends a daily recurrence with endAfter set to that count.
            Func<string, int, int, string> book = (eventId, d, count) => JToken.Parse(user.Post("bookingCreateEvent", new { roomId = room, startDate = day(d) + " 10:00:00",
                endDate = day(d) + " 11:00:00", title = "Stand-up", description = "", eventId, attachment1 = "", attachment2 = "", attachment3 = "",
                RecurBooking = count == 0 ? null : new { recurrenceType = 0, dailyEveryMode = 1, endMode = 1, endAfter = count } })).ToString();

            // From day 1, three occurrences cover days 1 to 3.
            string id = book("", 1, 3).Substring(3);
            // A single booking on day 5, outside the series.
            Assert.StartsWith("ID:", book("", 5, 0));

            // Re-editing with three occurrences keeps days 1 to 3, which miss day 5.
            Assert.StartsWith("ID:", book(id, 1, 3));
            // Six occurrences cover days 1 to 6, which include day 5, so the edit is refused.
            Assert.StartsWith("Error", book(id, 1, 6));
        }

        [Fact]
        public void YearlySeriesOnAWeekdayWithoutItsOrdinalTakesTheFirstOne()
        {
            // a yearly series on a Monday of tomorrow's month, the ordinal left at 0 as a monthly series may leave it
            TVToolsLocalDatabase db = Admin.Db();
            string file = "be" + Guid.NewGuid().ToString("N") + ".xml";
            var be = new TVTBookingElt { filename = file, mode = 6, url = "", nbreJours = 2 };
            var site = new Batiment { name = "site" };
            site.Rooms.Add(new Room { name = "room", calendarId = "" });
            be.Batiments.Add(site);
            db.TVTBookingUpdate(be, 0);
            TVTBookingElt stored = db.getTVTRoomBookingElts(0, 0).Find(x => x.filename == file);
            int room = db.getBatimentSQL(stored.idBElt, 0)[0].Rooms[0].id;
            var user = new Admin(host, u => u.bookingConfigurationNum = stored.idBElt);
            DateTime day = DateTime.Today.AddDays(1);

            string id = JToken.Parse(user.Post("bookingCreateEvent", new { roomId = room, startDate = day.ToString("dd/MM/yyyy") + " 10:00:00",
                endDate = day.ToString("dd/MM/yyyy") + " 11:00:00", title = "Yearly review", description = "", eventId = "", attachment1 = "", attachment2 = "", attachment3 = "",
                RecurBooking = new { recurrenceType = 3, yearlyMode = 1, yearlyMonth = day.Month, yearlyWeekDay = 1, monthlyThe = 0, endMode = 2 } })).ToString();

            Assert.StartsWith("ID:", id);
            // Reads the occurrences stored for the new event id from now on.
            var occurrences = db.getTVTRoomTVToolsEventsRecurSQL(int.Parse(id.Substring(3)), 2, DateTime.Now);
            Assert.NotEmpty(occurrences);
            // A Monday falling on day 1 to 7 of its month is that month's first Monday; the
            // message names any date that breaks this.
            Assert.All(occurrences, o => Assert.True(o.StartDate.DayOfWeek == DayOfWeek.Monday && o.StartDate.Day <= 7, o.StartDate.ToString("dd/MM/yyyy")));
        }

        [Fact]
        public void FirstRssFeedIsRegistered()
        {
            // an RSS feed validated for a widget when the app has no feed definitions yet
            var user = new Admin(host);
            string name = "news" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The feed parameters are serialized to an XML string, and the feed name is unique to
            // this run.
            string feed = new TVTAwesomiumParams { var1 = 7, command2 = "http://127.0.0.1:9/" + name + ".xml", command4 = name }.saveMyXMLToString();

            string text = user.Post("validateRSSParameters", new { base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(feed)) });

            Assert.NotEqual("null", text);
            JObject answer = JObject.Parse(text);
            Assert.Equal("", (string)answer["error"]);
            TVTAwesomiumParams registered = new TVTAwesomiumParams().loadFromString(Encoding.UTF8.GetString(Convert.FromBase64String((string)answer["base64"])));
            // The registered cache path is built from the feed name:
            // webaccess_<name>/recordset.xml.
            Assert.Equal("TVTCloud:/Medias/misc/cache/rss/webaccess_" + name + "/recordset.xml", registered.command3);
        }

        [Fact]
        public void FacebookWidgetSettingsAreKept()
        {
            var user = new Admin(host);
            string page = "page-" + Guid.NewGuid().ToString("N").Substring(0, 6);

            string saved = user.Post("setFacebookData", new { pageID = page, appID = "app-1", appsecretID = "s" });

            // The save answers "1".
            Assert.Equal("1", saved);
            Assert.Equal(page, (string)JObject.Parse(user.Get("getFacebookData"))["pageID"]);
        }

        [Fact]
        public void LoginIsListedInTheUserLogs()
        {
            var user = new Admin(host);

            // The level passed is the user's own id.
            JArray entries = JArray.Parse(user.Post("getUserLogsDetails?level=" + user.User.Compteur, null));

            // The login done in Admin's constructor should leave an entry of type 20 for this
            // user.
            Assert.Contains(entries, e => (int)e["type"] == 20 && (int)e["idUser"] == user.User.Compteur);
        }

        [Fact]
        public void LicencesAndOrdersAreRefusedOutsideTheVendorsClouds()
        {
            var admin = new Admin(host);

            // Both actions answer JSON null for this app.
            Assert.Equal("null", admin.Post("getLicences?userID=" + admin.User.Compteur, null));
            Assert.Equal("null", admin.Post("getLCommandes", new { com = 1 }));
        }

        [Fact]
        public void SupportRequestMadeIsListed()
        {
            var user = new Admin(host);
            string title = "Screen stays black " + Guid.NewGuid().ToString("N").Substring(0, 6);

            string made = user.Post("genericCommand", new { com = 111, var1 = 1, command2 = title, command3 = "Jane", command4 = "<p>since monday</p>",
                command5 = "", command7 = "", command8 = "", command9 = "" });
            JArray listed = JArray.Parse(user.Post("getTVToolsDemands", new { com = 1 }));

            Assert.Equal("OK", (string)JObject.Parse(made)["command1"]);
            // The unique title finds this test's request among any others already listed.
            Assert.Contains(listed, d => (string)d["Title"] == title && (string)d["AuthorName"] == "Jane");
        }

        [Fact]
        public void LegalSettingsOfAFolderAreReadBack()
        {
            // a folder of the shared media area (Medias\_default\...), which every user may read
            // (the area's folders are taken when other tests made them already)
            TVToolsLocalDatabase db = Admin.Db();
            // Reuses the named folder when the lookup finds it and creates it only otherwise, so
            // runs and tests share Medias/_default.
            Func<int, string, MediaItems> folderIn = (level, name) => db.chercheMediaItemFromNameSQL(name, level, 1) ?? db.createMediaItems(level, 1, 1, 0, name, name, 0, 0);
            MediaItems shared = folderIn(folderIn(0, "Medias").compteur, "_default");
            // A new legal folder is made on every run, so its settings start empty.
            MediaItems folder = db.createMediaItems(shared.compteur, 1, 1, 0, "legal", "legal", 0, 0);
            var user = new Admin(host);

            JObject saved = JObject.Parse(user.Post("saveLegalParameters", new { id = folder.compteur, villePourMeteo = "Paris, France" }));
            // The settings come back as an array; the first element is read.
            JObject read = (JObject)JArray.Parse(user.Post("getLegalParameters?id=" + folder.compteur, null))[0];

            // "Paris, France" becomes Paris__France: the comma and the space each turn into an
            // underscore.
            Assert.Equal("TVTCloud:/Medias/misc/meteo/towns/Paris__France.xml", (string)saved["villePourAndroid"]);
            Assert.Equal("OK", (string)read["message"]);
            Assert.Equal("Paris, France", (string)read["villePourMeteo"]);
        }

        [Fact]
        public void GenericCommandSavesTheProfileAndIgnoresAnUnknownCode()
        {
            var user = new Admin(host);

            string saved = user.Post("genericCommand", new { com = 42, command1 = "", command2 = "", command3 = "", command4 = "", command5 = "web note" });
            // Code 9999 is handled by no branch, so the answer is JSON null.
            string unknown = user.Post("genericCommand", new { com = 9999, command5 = "other note" });

            Assert.Equal("OK", (string)JObject.Parse(saved)["command1"]);
            Assert.Equal("null", unknown);
            // The note is appended to the stored info after a ,webaccess_info: marker.
            Assert.EndsWith(",webaccess_info:web note", Admin.Db().getTVTUserSQL(user.User.email).info);
        }

        [Fact]
        public void TechnicianAssignmentIsNotDeletedByAUserWithoutUserAdministration()
        {
            // The setup runs after the constructor sets right 41 to 1, so this clears it again.
            var user = new Admin(host, u => u.R.rights[41] = 0);
            // The assignment is stored directly, with this user as both technician and level.
            EveryWhereTechnicien made = Admin.Db().EveryWhereTechnicienAddSQL(new EveryWhereTechnicien { TechnicienId = user.User.Compteur, userLevelId = user.User.Compteur,
                Created = DateTime.UtcNow, LastUpdated = DateTime.UtcNow, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1) });

            // Command 115 is sent with var1 2 and the assignment's id, asking for it to be
            // deleted.
            string answer = user.Post("genericCommand", new { com = 115, var1 = 2, var4 = made.compteur });

            Assert.Equal("Error: not authorized", (string)JObject.Parse(answer)["command1"]);
            // The assignment is still stored, so the refusal removed nothing.
            Assert.Single(Admin.Db().getEveryWhereTechnicienSQL(made.compteur, "", 3));
        }

        [Fact]
        public void MemoryDiagnosticsAreAnsweredAndLogged()
        {
            var user = new Admin(host);

            // The report arrives as a JSON string; ToString on the token gives its bare text.
            string report = JToken.Parse(user.Get("getMemoryDiag")).ToString();

            Assert.Contains(" | WS=", report);
            Assert.Contains(" | ViewBags=", report);
            // The same report is written to logAPI.txt under the host's app data folder, prefixed
            // by "getMemoryDiag: ".
            Assert.Contains("getMemoryDiag: " + report, File.ReadAllText(Path.Combine(host.AppDataDir, "logAPI.txt")));
        }
    }
}
