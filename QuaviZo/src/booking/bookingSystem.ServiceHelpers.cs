// Members of bookingSystem that the engine calls and that stand in none of the copies
// (013, 014, 004), written from their calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;
using QuaviZo.sources;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PeltaRex")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("QuaviZo.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TVTBooking")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DorvoMex")]

namespace QuaviZo.booking
{
    public enum BOOKINGSYSTEMTASK { IS_STOPPED = 0, IS_RUNNING = 1, IS_FINISHED = 2 }

    public enum CAPTEUR_TYPE { ZIGBEE = 0, IPX_800 = 22 }

    /// <summary>
    /// The RENMEVIA visitor configuration: the rooms whose visitors list (a myXML file) is rebuilt.
    /// </summary>
    public class RENMEVIAVisiteurConfig : bookingXmlFile<RENMEVIAVisiteurConfig>
    {
        public List<RENMEVIAVisiteurConfigItem> Items = new List<RENMEVIAVisiteurConfigItem>();
    }

    public class RENMEVIAVisiteurConfigItem
    {
        public int RoomId;
        public string MyXMLPath = "";
        public bool JustCurrentDay;
    }

    partial class bookingSystem
    {
        /// <summary>
        /// The helper under its other name: one field.
        /// </summary>
        public QuaviZo.Helper.helper myTELREVEXHelper
        {
            get { return myTVTHelper; }
            set { myTVTHelper = value; }
        }

        // 0 not tried, 1 failed, 2 connected (connectToCloud5)
        public int connected = 0;
        public int IDMachine = 0;
        public int myCompanyID = 0;

        public string RENMEVIAVisiteurConfigPath
        {
            get { return TVToolsDir + "\\prive\\dotnet\\TVTBooking\\RENMEVIAVisiteurConfig.xml"; }
        }

        private RENMEVIAVisiteurConfig _config = null;
        public RENMEVIAVisiteurConfig config
        {
            get
            {
                if (_config == null && File.Exists(RENMEVIAVisiteurConfigPath)) _config = new RENMEVIAVisiteurConfig().load(RENMEVIAVisiteurConfigPath);
                return _config;
            }
        }

        private bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Connects r.myService for the room (GetExchangeService sets it).
        /// </summary>
        public async System.Threading.Tasks.Task GetExchangeServiceHead(TVTBookingElt Be, Room r)
        {
            if (r.myService == null) await GetExchangeService(Be, r);
        }

        /// <summary>
        /// The id of the folder named folderName under baseFolderId, or null.
        /// </summary>
        public FolderId FindPublicFolder(ExchangeService myService, FolderId baseFolderId, string folderName)
        {
            FolderView folderView = new FolderView(100, 0);
            FindFoldersResults folderResults = myService.FindFolders(baseFolderId, folderView);
            foreach (Folder folder in folderResults)
            {
                if (String.Equals(folder.DisplayName, folderName, StringComparison.OrdinalIgnoreCase)) return folder.Id;
            }
            AjouteDebug("FindPublicFolder: " + folderName + " not found");
            return null;
        }

        /// <summary>
        /// Reads the appointments of the room's calendar folder (fId, or the room's own calendar
        /// when null) into r.tvtr, from startDate (today for 1 January 1900) for the longer of the room's
        /// two numbers of days (nbreJour, nbreJour1 for the full file), as the Graph path reads.
        /// </summary>
        public void getAppointments(ExchangeService myService, FolderId fId, Room r, Batiment bat, TVTBookingElt Be, bool publicFolder, List<GeneralParams> gpl, DateTime startDate, bool modeStats, ref string debugMess, ref string error, DateTime dtSpecial, int nbJourSpecial)
        {
            try
            {
                DateTime start = nbJourSpecial > 0 ? dtSpecial.Date : startDate == new DateTime(1900, 1, 1) ? DateTime.Today : startDate.Date;
                DateTime end = start.AddDays(nbJourSpecial > 0 ? nbJourSpecial : Math.Max(1, Math.Max(r.nbreJour, r.nbreJour1)));
                if (fId == null) fId = new FolderId(WellKnownFolderName.Calendar, r.calendarName != "" ? r.calendarName : r.user);
                CalendarFolder calendar = CalendarFolder.Bind(myService, fId);
                FindItemsResults<Appointment> appointments = calendar.FindAppointments(new CalendarView(start, end, 1000));
                r.tvtr = new List<TVTRoomEvent>();
                foreach (Appointment a in appointments)
                {
                    TVTRoomEvent e1 = new TVTRoomEvent();
                    e1.id = r.id;
                    e1.idEvent = a.Id.UniqueId;
                    e1.name = a.Subject;
                    e1.startTime = a.Start;
                    e1.endTime = a.End;
                    e1.start_time = a.Start.ToString("yyyy-MM-dd HH:mm:ss");
                    e1.end_time = a.End.ToString("yyyy-MM-dd HH:mm:ss");
                    e1.location = a.Location ?? "";
                    if (a.Organizer != null)
                    {
                        e1.author = a.Organizer.Name ?? "";
                        e1.authorMail = a.Organizer.Address ?? "";
                    }
                    e1.room_name = r.name;
                    e1.signage_name = r.signageName != "" ? r.signageName : r.name;
                    r.tvtr.Add(e1);
                }
                debugMess += "getAppointments " + r.name + ": " + r.tvtr.Count + " events\r\n";
            }
            catch (Exception e)
            {
                error = "getAppointments error: " + e.Message;
                debugMess += error + "\r\n";
                AjouteDebug(error);
            }
        }

        /// <summary>
        /// Reads the room's events between start and end from Microsoft Graph (calendarView of
        /// the room's mailbox) into r.tvtr. The address comes from the setting TVT_GRAPH_URL.
        /// </summary>
        public async System.Threading.Tasks.Task getAppointmentsForRoomForMicrosoftGraph2(Room r, Batiment bat, TVTBookingElt Be, List<GeneralParams> gpl, DateTime start, DateTime end, bool modeStats)
        {
            string token = await GetExchangeServiceToken(Be);
            string mail = r.calendarId != "" ? r.calendarId : r.user;
            string url = bookingSettings.GraphBaseUrl + "/v1.0/users/" + Uri.EscapeDataString(mail) + "/calendarView?startDateTime="
                + start.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'") + "&endDateTime=" + end.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");
            using (HttpClient client = new HttpClient())
            {
                if (!string.IsNullOrEmpty(token)) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                string json = await client.GetStringAsync(url);
                JObject o = JObject.Parse(json);
                r.tvtr = new List<TVTRoomEvent>();
                foreach (JToken ev in o["value"] ?? new JArray())
                {
                    TVTRoomEvent e1 = new TVTRoomEvent();
                    e1.id = r.id;
                    e1.idEvent = (string)ev["id"] ?? "";
                    e1.name = (string)ev["subject"] ?? "";
                    e1.startTime = DateTime.Parse((string)ev["start"]["dateTime"], System.Globalization.CultureInfo.InvariantCulture);
                    e1.endTime = DateTime.Parse((string)ev["end"]["dateTime"], System.Globalization.CultureInfo.InvariantCulture);
                    e1.start_time = e1.startTime.ToString("yyyy-MM-dd HH:mm:ss");
                    e1.end_time = e1.endTime.ToString("yyyy-MM-dd HH:mm:ss");
                    e1.author = (string)ev["organizer"]?["emailAddress"]?["name"] ?? "";
                    e1.authorMail = (string)ev["organizer"]?["emailAddress"]?["address"] ?? "";
                    e1.room_name = r.name;
                    e1.signage_name = r.signageName != "" ? r.signageName : r.name;
                    r.tvtr.Add(e1);
                }
            }
        }

        /// <summary>
        /// The stored Office 365 token ("refresh#access" after a 9-character prefix) of user in tenant, or "".
        /// </summary>
        public string loadEWSToken2(string user, string tenant)
        {
            string f = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\tokens\\" + tenant + "_" + user + ".txt";
            if (!File.Exists(f)) return "";
            return File.ReadAllText(f).Trim();
        }

        /// <summary>
        /// Mail sent by the scanner: a mail job (GeneralParams com 1) in its jobs folder.
        /// </summary>
        public void mySendMail(List<string> emails, string subject, string body, string attachment, bool html, int mode)
        {
            GeneralParams gpLoc = new GeneralParams();
            gpLoc.com = 1;
            gpLoc.command1 = subject;
            gpLoc.command2 = body;
            gpLoc.command3 = string.Join(";", emails);
            gpLoc.command4 = attachment;
            gpLoc.var1 = html ? 1 : 0;
            gpLoc.var2 = mode;
            string dPath = TVToolsOptionsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobs\\mail_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xml";
            myTVTHelper.creeTousDirectory(dPath);
            gpLoc.write(dPath);
        }

        /// <summary>
        /// Creates the Google event of rev (creeEventG with rev's fields); returns the new event id.
        /// </summary>
        public string creeEventG(TVTBookingElt t, Batiment bat, Room r, TVTRoomEventBDD rev, ref string debugMess)
        {
            int color = 0;
            int.TryParse(rev.colorID, out color);
            return creeEventG(t, bat, r, rev.eventId, rev.StartDate, rev.EndDate, rev.title, rev.description, rev.recurrence, rev.exception, rev.recurringEventId, color, ref debugMess);
        }

        /// <summary>
        /// Creates the Exchange event from its fields (creeEventE with a TVTRoomEventBDD made of them).
        /// </summary>
        public async Task<string> creeEventE(TVTBookingElt Be, Batiment bat, Room r, string appID, DateTime startDate, DateTime endDate, string mytext, string description)
        {
            TVTRoomEventBDD rev = new TVTRoomEventBDD();
            rev.eventId = appID;
            rev.StartDate = startDate;
            rev.EndDate = endDate;
            rev.title = mytext;
            rev.description = description;
            rev.roomId = r.id;
            rev.roomName = r.name;
            return await creeEventE(Be, bat, r, rev);
        }
    }

    /// <summary>
    /// Addresses of the calendar servers reached over HTTP, from settings (environment), so that runs
    /// and tests point them at this machine.
    /// </summary>
    public static class bookingSettings
    {
        public static string GraphBaseUrl
        {
            get { return (Environment.GetEnvironmentVariable("TVT_GRAPH_URL") ?? "https://graph.microsoft.com").TrimEnd('/'); }
        }

        // the Microsoft identity platform that issues the Graph tokens
        public static string LoginBaseUrl
        {
            get { return (Environment.GetEnvironmentVariable("TVT_LOGIN_URL") ?? "https://login.microsoftonline.com").TrimEnd('/'); }
        }
    }
}

namespace QuaviZo.booking
{
    /// <summary>
    /// The engine writes its side logs as log.WriteLine(file, message), log being the helper's log name.
    /// </summary>
    static class bookingLogWriter
    {
        public static void WriteLine(this string log, string fname, string mes)
        {
            File.AppendAllText(fname, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + mes + "\r\n");
        }
    }
}
