/*
 * Creates and deletes room calendar events through the Microsoft Graph REST API, and reads a
 * room's Google Calendar events into booking objects. The Graph path first gets an app-only token
 * with the client-credentials grant, then posts or deletes events over HttpClient. The Google path
 * authorizes with tokens stored behind the booking element's url and finds the calendar whose
 * summary equals the room name. It lists that calendar's events over a date window built from the
 * element's day counts, hands each event to retrieveElement, and then to gereSaveEvents. Most
 * failures are written through AjouteDebug and turned into an empty or default return;
 * GetAccessToken is the only method here that throws on purpose.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;

using System.Linq;

using System.Data.SqlServerCe;

using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Auth;

using Chilkat;

using System.Threading;
using System.Threading.Tasks;
using DDay.iCal;
using System.Net.Http;
using System.Net.Http.Headers;
using QuaviZo.migration;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using static System.Net.WebRequestMethods;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;

using File = System.IO.File;
using Calendar = Google.Apis.Calendar.v3.Calendar;
using Event = Google.Apis.Calendar.v3.Data.Event;
using Channel = Google.Apis.Calendar.v3.Data.Channel;
using System.Net.Sockets;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Runs the OAuth 2.0 client-credentials grant against the tenant's v2.0 token endpoint and
        /// returns the access_token text from the JSON reply. It throws on a non-success status
        /// instead of returning a marker value. CreateEventGraphAsync calls it outside its try
        /// block, so that exception reaches the caller of CreateEventGraphAsync as a faulted task.
        /// </summary>
        private async Task<string> GetAccessToken(string tenant, string clientId, string clientSecret, string scope)
        {
            var url = $"https://login.microsoftonline.com/{tenant}/oauth2/v2.0/token";

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

                // The form body carries the four fields of the client-credentials grant. The scope
                // is passed through unchanged; CreateEventGraphAsync passes the Graph ".default"
                // scope.
                var postData = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("client_id", clientId),
                    new KeyValuePair<string, string>("scope", scope),
                    new KeyValuePair<string, string>("client_secret", clientSecret),
                    new KeyValuePair<string, string>("grant_type", "client_credentials")
                });

                var response = await client.PostAsync(url, postData);

                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    // Deserializing to dynamic lets the token be read by member name. A reply
                    // without an access_token member makes the next line throw rather than return
                    // an empty token.
                    dynamic tokenResponse = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResponse);
                    return tokenResponse.access_token.ToString();
                }
                else
                {
                    // Only the status code and reason phrase go into the message; the response
                    // body is not read on this path.
                    throw new Exception($"Failed to obtain access token. HTTP {response.StatusCode}: {response.ReasonPhrase}");
                }
            }
        }

        public string chercheEvenementsRoomEG(TELREVEXBookingElt t, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl, bool modeStats)
        {
            string res = "";

            try
            {
            }
            catch (Exception exc)
            {
                AjouteDebug("chercheEvenementsRoomEG Exception: " + exc.Message);
            }

            return res;
        }

        public string chercheStatsEG(TELREVEXBookingElt t, Batiment bat, Room r, DateTime startDate, int nbJours)
        {
            string res = "";

            try
            {
            }
            catch (Exception exc)
            {
                AjouteDebug("chercheStatsEG Exception: " + exc.Message);
            }

            return res;
        }

        public bool verifieNotificationsEG(TELREVEXBookingElt t, Batiment bat, Room r)
        {
            bool modif = false;

            try
            {
            }
            catch (Exception exc)
            {
                AjouteDebug("verifieNotificationsEG Exception: " + exc.Message);
            }

            return modif;
        }      
        /// <summary>
        /// Builds a Graph event for the room's mailbox and POSTs it, returning the new event id, or
        /// "" on any failure caught below. Every call fetches a new token from the booking
        /// element's tenant id, Be.user as client id and the decrypted Be.password as secret. That
        /// token replaces whatever was passed in as accessToken. On success it updates rev,
        /// regenerates the booking file and rebuilds the floor events before returning, so those
        /// side effects happen only when Graph accepted the event.
        /// </summary>
        public async Task<string> CreateEventGraphAsync(TELREVEXBookingElt Be, Batiment bat, Room r, TELREVEXRoomEventBDD rev, string accessToken)
        {
            string debugMess = "";
            string tenant = Be.office365TenantId;
            string clientId = Be.user;
            string clientSecret = myTELREVEXHelper.Decrypt(Be.password);
            string scope = "https://graph.microsoft.com/.default";
            // This call sits before the try, so a token failure propagates to the caller instead
            // of being logged and returning "".
            accessToken = await GetAccessToken(tenant, clientId, clientSecret, scope);

            try
            {
                AjouteDebug("CreateEventGraph " + rev.title+" room="+r.name+ " r.calendarName=" + r.calendarName);

                // The reason is cleared before the attempt. A failure below does not set it again.
                rev.reason = "";

                string calendarId = r.calendarName;
                // Graph addresses the mailbox by its bare address, so a "mail:" prefix on the
                // stored calendar name is dropped for the URL and the resource attendee.
                if (calendarId.StartsWith("mail:"))
                {
                    calendarId = calendarId.Substring(5);
                }
                // Posting to users/{address}/events creates the event in that mailbox's default
                // calendar.
                string requestUrl = $"https://graph.microsoft.com/v1.0/users/{calendarId}/events";

                AjouteDebug("CreateEventGraph URL = " + requestUrl);

                // Newtonsoft serializes this anonymous object with its member names as the JSON
                // field names Graph expects. Start and end are written without an offset, for
                // example a 14:30 start becomes "...T14:30:00". Graph therefore reads them in the
                // zone named by Be.btimezoneStd.
                var eventData = new
                {
                    subject = rev.title,
                    body = new
                    {
                        contentType = "HTML",
                        content = rev.description
                    },
                    start = new
                    {
                        dateTime = rev.StartDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                        timeZone = Be.btimezoneStd
                    },
                    end = new
                    {
                        dateTime = rev.EndDate.ToString("yyyy-MM-ddTHH:mm:ss"),
                        timeZone = Be.btimezoneStd
                    },
                    location = new
                    {
                        displayName = r.name
                    },
                    attendees = new[]
                    {
                        new
                        {
                            // The room mailbox is added as a resource attendee, using the same
                            // prefix-free address that forms the URL.
                            emailAddress = new
                            {
                                address = calendarId,
                                name = r.name
                            },
                            type = "resource" // Resource attendees
                        }
                    }
                };

                using (var client = new HttpClient())
                {
                    // Prepare the HTTP request
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    var jsonContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(eventData), Encoding.UTF8, "application/json");

                    // Send the request
                    var response = await client.PostAsync(requestUrl, jsonContent);

                    // Check the response status
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResponse = await response.Content.ReadAsStringAsync();

                        dynamic result = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResponse);

                        // The dynamic id value is converted to string on assignment. This is the
                        // id later needed to delete the event.
                        string eventId = result.id;
                        AjouteDebug("Event created successfully: "+eventId);
                        // These steps run in order and only after a 2xx reply: rev is updated
                        // first, then genereBookingFile regenerates the room's booking file, then
                        // refaitEvenementsFloors rebuilds the building's floor events.
                        rev.faitArgument();
                        rev.putArgument1();
                        genereBookingFile(Be, bat, r, true);
                        refaitEvenementsFloors(Be, bat, false);

                        return eventId;

                    }
                    else
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        // The Graph error body is put into the exception, which the catch below
                        // only logs. The caller sees only the "" return.
                        throw new Exception($"Error creating event: {response.StatusCode}, {errorResponse}");
                    }
                }
            }
            catch(Exception exc)
            {
                // Any failure from the POST onward ends here. Callers tell failure apart from
                // success by the empty string.
                AjouteDebug("Error creating event: " + exc.Message);
                debugMess = debugMess+"Error creating event: " + exc.Message+"\r\n";
            }

            return "";
        }
        /// <summary>
        /// Sends a DELETE for one event using the token supplied by the caller. It returns eventId
        /// on a 2xx status and string.Empty otherwise. Both HTTP errors and exceptions are logged,
        /// never thrown.
        /// </summary>
        public async Task<string> DeleteEventGraphWithTokenAsync(string accessToken, string calendarId, string eventId)
        {

            try
            {
                AjouteDebug("DeleteEventGraphAsync: calendarId=" + calendarId + ", eventId=" + eventId);
                string requestUrl = $"https://graph.microsoft.com/v1.0/me/calendars/{calendarId}/events/{eventId}";

                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    HttpResponseMessage response = await httpClient.DeleteAsync(requestUrl);

                    if (response.IsSuccessStatusCode)
                    {
                        AjouteDebug("Event deleted successfully.");
                        return eventId;
                    }
                    else
                    {
                        string errorContent = await response.Content.ReadAsStringAsync();
                        AjouteDebug($"Error deleting event: {response.StatusCode}, {errorContent}");
                    }
                }
            }
            catch (Exception exc)
            {
                AjouteDebug("DeleteEventGraphAsync Exception: " + exc.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads one room's Google Calendar events and fills a TELREVEXBooking with them. In mode 0
        /// it may also fill a second booking, tBookingS, that covers a longer span. Both are then
        /// handed to gereSaveEvents. Only in mode 1 is the result returned, as the serialized
        /// booking; every other path returns "". Errors are logged by two nested catch blocks, and
        /// the method never throws.
        /// </summary>
        public string chercheEvenementsRoomG(TELREVEXBookingElt Be, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl)
        {
            string res = "";
            int nbEvents = 0;

            try
            {
                try
                {
                    // With no stored-token url there is nothing to authorize against, so the
                    // method returns at once and leaves the room untouched.
                    if (Be.url == null || Be.url == "") return "";

                    if (p.modeDebug) AjouteDebug("chercheEvenementsRoomG for bat: " + bat.name + " for room:" + r.name);

                    List<string> Rooms = new List<string>();

                    TELREVEXBooking tBooking = new TELREVEXBooking();
                    TELREVEXBooking tBookingS = null;

                    // lecture des parmetres à partir de maintenant GeneralParams11
                    DateTime n = DateTime.Now;
                    // The booking window starts at midnight today.
                    tBooking.startDate = new DateTime(n.Year, n.Month, n.Day, 0, 0, 0);

                    int sp = Be.nbreJours;

                    // The span is at least two days, whatever nbreJours holds.
                    if (sp < 2) sp = 2;

                    int sp2 = Be.nbreJours2;
                    // nbreJours2 moves the start back only when it is positive and smaller than
                    // the span. For example, with nbreJours 7 and nbreJours2 3, the window begins
                    // three days ago and ends four days ahead.
                    if ((sp2 > 0) && (sp2 < sp))
                    {
                        tBooking.startDate = tBooking.startDate.AddDays(-sp2);
                    }

                    tBooking.endDate = tBooking.startDate.AddDays(sp);

                    tBooking.logo = Be.logo;
                    tBooking.flags = Be.flags;
                    tBooking.calendarNum = Be.calendarNum;

                    // The IPX800 connection values are copied, encrypted with
                    // encryptStringAndroid, only when the building has a non-empty IPX800 URL.
                    if (bat.IPX800URL != "")
                    {
                        tBooking.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                        tBooking.IPX800User = encryptStringAndroid(bat.IPX800User);
                        tBooking.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                    }

                    // The second booking exists only in mode 0 with a non-zero nbreJours1. It
                    // shares the first booking's start, and its end stretches to nbreJours1 days
                    // when that is longer. For example, sp 7 and nbreJours1 14 give a 14-day
                    // second booking.
                    if (mode == 0 && Be.nbreJours1 != 0)
                    {
                        tBookingS = new TELREVEXBooking();
                        tBookingS.startDate = tBooking.startDate; // ok que que l'usage est d'envoyer les informations de présence min 
                        tBookingS.endDate = tBooking.endDate;

                        if (Be.nbreJours1 != 0 && Be.nbreJours1 > sp)
                            tBookingS.endDate = tBooking.startDate.AddDays(Be.nbreJours1);

                        tBookingS.logo = Be.logo;
                        tBookingS.flags = Be.flags;
                        tBookingS.calendarNum = Be.calendarNum;

                        if (bat.IPX800URL != "")
                        {
                            tBookingS.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                            tBookingS.IPX800User = encryptStringAndroid(bat.IPX800User);
                            tBookingS.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                        }
                    }
                    else
                        tBookingS = null;

                    // With several rooms in the building, every room's info is copied; otherwise
                    // only this room's. The same TELREVEXRoomInfo object is added to both
                    // bookings, so they share those instances.
                    if (bat.Rooms.Count > 1)
                    {
                        for (int j = 0; j < bat.Rooms.Count; j++)
                        {
                            TELREVEXRoomInfo tR = (bat.Rooms[j].copieRI(1));
                            tBooking.TELREVEXRoomInfos.Add(tR);
                            if (tBookingS != null)
                                tBookingS.TELREVEXRoomInfos.Add(tR);
                        }
                    }
                    else
                    {
                        TELREVEXRoomInfo tR = r.copieRI(1);
                        tBooking.TELREVEXRoomInfos.Add(tR);
                        if (tBookingS != null)
                            tBookingS.TELREVEXRoomInfos.Add(tR);
                    }

                    // The room's event list is reset before events are fetched, so it holds only
                    // this run's results.
                    r.tvtr = new List<TELREVEXRoomEvent>();

                    // The query window is recomputed from the same rules as tBooking.startDate,
                    // including the nbreJours2 shift.
                    DateTime startTime = new DateTime(n.Year, n.Month, n.Day, 0,0,0);
                    if ((sp2 > 0) && (sp2 < sp))
                    {
                        startTime = startTime.AddDays(-sp2);
                    }

                    int nbJours = Be.nbreJours;

                    // An nbreJours of -1 selects a Monday-to-Sunday week. Sunday (0) moves back
                    // six days, Monday (1) stays, and any later day moves back one day less than
                    // its number. For example, Thursday (4) moves back three days to Monday.
                    if (Be.nbreJours == -1)
                    {
                        int jourSemaine = (int)n.DayOfWeek;
                        if (jourSemaine == 0)
                        {
                            startTime = startTime.AddDays(-6);
                        }
                        else
                        {
                            if (jourSemaine > 1)
                            {
                                jourSemaine--;
                                startTime = startTime.AddDays(-jourSemaine);
                            }
                        }

                        nbJours = 7;
                    }
                    else
                    {
                        if (nbJours < 2)
                            nbJours = 2;
                    }

                    int maxJours = nbJours;
                    // maxJours is the longer of the display span and nbreJours1. Only the query
                    // uses it, while endTime keeps the shorter span. For example, nbJours 7 and
                    // nbreJours1 14 query 14 days, and retrieveElement receives both the 7-day and
                    // the 14-day ends.
                    if (Be.nbreJours1 != 0)
                    {
                        if (Be.nbreJours1 > nbJours)
                            maxJours = Be.nbreJours1;
                    }

                    DateTime endTime = startTime.AddDays(nbJours);
                    DateTime endTimeMax = startTime.AddDays(maxJours);

                    if (p.modeDebug) AjouteDebug("for room:" + r.name + " startTime=" + startTime.ToShortDateString() + " endTime=" + endTimeMax.ToShortDateString());
                    AjouteDebug("for room:" + r.name + " startTime=" + startTime.ToShortDateString() + " endTime=" + endTimeMax.ToShortDateString());

                    // The Google tokens are loaded through a SavedDataStore built on Be.url. The
                    // .Result call blocks until authorization finishes, and any failure arrives
                    // wrapped in an AggregateException. This is why the catch below also logs the
                    // inner exception.
                    StoredResponse storedResponse = new StoredResponse(Be.url);
                    UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                                        new ClientSecrets
                                        {
                                            ClientId = "YOUR_GOOGLE_CLIENT_ID",
                                            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                                        },
                                        new[] { CalendarService.Scope.Calendar },
                                        "user",
                                        CancellationToken.None,
                                        new SavedDataStore(storedResponse)
                                    ).Result;

                    // The Drive service shares the same credential and is passed down to
                    // retrieveElement for each event.
                    DriveService driveService = new DriveService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Drive API Sample",
                    });

                    CalendarService service = new CalendarService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Calendar API Sample",
                    });

                    if (p.modeDebug) AjouteDebug("service created");

                    CalendarList calendarList = service.CalendarList.List().Execute();
                    IList<CalendarListEntry> calendars = calendarList.Items;

                    if (calendars != null && calendars.Count > 0)
                    {
                        if (p.modeDebug) AjouteDebug("Calendars Count for this account: " + calendars.Count.ToString());
                        int i = 0;

                        for (i = 0; i < calendars.Count; i++)
                        {
                            CalendarListEntry calendar = calendars[i];

                            // The calendar is chosen by an exact match between its summary and the
                            // room name, and the first match wins because of the break below. Its
                            // id is stored on the room.
                            if (r.name == calendar.Summary)
                            {
                                if (r.calendarId != calendar.Id)
                                {
                                    r.calendarId = calendar.Id;
                                }

                                if (p.modeDebug) AjouteDebug(calendar.Summary + ": Must retreive Items for this Calendar");
                                if (p.modeDebug) AjouteDebug("calendarID:" + calendar.Id);

                                // A subscription is attempted only while googleWatchEvent is 0. It
                                // is made when the stored googleWatchEventDate has passed, and the
                                // flag becomes 1; otherwise the flag becomes 2. Once the flag is
                                // non-zero, this method never subscribes again.
                                if (r.googleWatchEvent == 0) // pas de subscription Google Watch
                                {
                                    if (DateTime.Now.Subtract(r.googleWatchEventDate).TotalMinutes > 0)// renouvelle la subscription
                                    {
                                        AjouteDebug("!!! googleWatchEvent !!! for " + r.name + " id=" + calendar.Id);
                                        Subscribe(service, calendar);
                                        r.googleWatchEvent = 1;
                                    }
                                    else
                                        r.googleWatchEvent = 2;
                                }

                                // gereJobs runs for the matched calendar before its events are
                                // listed.
                                gereJobs(r.id, r.name, calendar.Id, service, gpl);

                                EventsResource.ListRequest listRequest = service.Events.List(calendar.Id);
                                if (listRequest != null)
                                {
                                    listRequest.TimeMin = startTime;
                                    listRequest.TimeMax = endTimeMax;

                                    // SingleEvents expands recurring series into separate
                                    // instances. Google accepts ordering by start time only in
                                    // that mode.
                                    listRequest.SingleEvents = true;
                                    listRequest.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;

                                    // A single Execute call reads one page of at most p.maxEvents
                                    // events within the window.
                                    listRequest.MaxResults = p.maxEvents;

                                    Events events1 = listRequest.Execute();

                                    foreach (var eventItem in events1.Items)
                                    {
                                        retrieveElement(eventItem, r, driveService, tBooking, tBookingS, Rooms, startTime, endTimeMax, endTime);
                                    }
                                }

                                // The booking's lastModified is raised to the room's value, never
                                // lowered, and the second booking follows it.
                                if (tBooking.lastModified < r.lastModified)
                                {
                                    tBooking.lastModified = r.lastModified;

                                    if (tBookingS != null)
                                    {
                                        tBookingS.lastModified = r.lastModified;
                                    }
                                }

                                break;
                            }
                        }

                        // The loop leaves i equal to Count only when no calendar matched, since a
                        // match breaks out early.
                        if (i >= calendars.Count)
                        {
                            if (p.modeDebug) AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                        }
                    }

                    // gereSaveEvents runs even when no calendar matched. In that case the bookings
                    // carry room infos but no events from this run.
                    gereSaveEvents(Be, r, tBooking, tBookingS, force, mode);

                    nbEvents = tBooking.TELREVEXRoomEvents.Count;

                    // Logo, flags and calendar number are set again just before serialization, so
                    // the returned text carries the element's current values.
                    if (mode == 1)
                    {
                        tBooking.logo = Be.logo;
                        tBooking.flags = Be.flags;
                        tBooking.calendarNum = Be.calendarNum;
                        res = tBooking.SerializeObjectToString(tBooking);
                    }
                }
                catch (Exception exc)
                {
                    // The full stack trace and any inner exception are logged, because .Result
                    // failures hide the real cause inside the inner exception.
                    AjouteDebug("chercheEvenements Exception: " + exc.Message);
                    AjouteDebug(exc.StackTrace.ToString());
                    if (exc.InnerException != null)
                    {
                        AjouteDebug("inner exception= " + exc.InnerException.Message);
                        AjouteDebug("inner exception stack trace= " + exc.InnerException.StackTrace.ToString());
                    }
                }

                if (p.modeDebug) AjouteDebug("");
            }
            catch (Exception exc2)
            {
                if (exc2.Message != null) AjouteDebug("chercheEvenementsRoomG for bat: " + bat.name + " for romm:" + r.name + " error=" + exc2.Message);
            }

            return res;
        }       
        /// <summary>
        /// Lists Drive files through GetFiles(service, null) and logs each file's title, original
        /// name, modified date and time, MIME type and kind. A file whose ModifiedDate has no value
        /// throws at .Value; the catch logs that and the remaining files are skipped.
        /// </summary>
        public void testeGoogleDrive(DriveService service)
        {
            try
            {
                List<Google.Apis.Drive.v2.Data.File> files = GetFiles(service, null);

                if (files != null && files.Count > 0)
                {
                    for (var i = 0; i < files.Count; i++)
                    {
                        var d = files[i].ModifiedDate.Value;
                        AjouteDebug("testeGoogleDrive[" + i.ToString() + "] title=" + files[i].Title + " name=" + files[i].OriginalFilename + " date=" + d.ToShortDateString() + " " + d.ToShortTimeString() + " type=" + files[i].MimeType + " kind=" + files[i].Kind);
                    }
                }
                else
                {
                    AjouteDebug("testeGoogleDrive null or nothing");
                }
            }
            catch (Exception exc)
            {
                AjouteDebug("testeGoogleDrive Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Uses the same authorization and summary-based calendar match as chercheEvenementsRoomG,
        /// but over a window supplied by the caller. It builds no booking and saves nothing. Each
        /// listed event goes to retrieveElementAvecOccurrence with the room and Drive service, and
        /// the method always returns "".
        /// </summary>
        public string chercheEvenementsRoomGRecurrence(TELREVEXBookingElt Be, Room r, DateTime startTime, DateTime endTime1)
        {
            string res = "";
            int nbEvents = 0;

            try
            {
                try
                {
                    AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name);

                    if (Be.url == null || Be.url == "") return "";

                    AjouteDebug("chercheEvenementsRoomGRecurrence OK");

                    if (p != null && p.modeDebug) AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name);

                    List<string> Rooms = new List<string>();

                    TELREVEXBooking tBooking = new TELREVEXBooking();
                    TELREVEXBooking tBookingS = null;

                    StoredResponse storedResponse = new StoredResponse(Be.url);

                    AjouteDebug("chercheEvenementsRoomG P1a");

                    UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                                        new ClientSecrets
                                        {
                                            ClientId = "YOUR_GOOGLE_CLIENT_ID",
                                            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                                        },
                                        new[] { CalendarService.Scope.Calendar },
                                        "user",
                                        CancellationToken.None,
                                        new SavedDataStore(storedResponse)
                                    ).Result;

                    AjouteDebug("chercheEvenementsRoomG P1b");

                    DriveService driveService = new DriveService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Drive API Sample",
                    });

                    AjouteDebug("chercheEvenementsRoomG P2");

                    CalendarService service = new CalendarService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Calendar API Sample",
                    });

                    if (p.modeDebug) AjouteDebug("service created");

                    CalendarList calendarList = service.CalendarList.List().Execute();
                    IList<CalendarListEntry> calendars = calendarList.Items;

                    if (calendars != null && calendars.Count > 0)
                    {
                        AjouteDebug("Calendars Count for this account: " + calendars.Count.ToString());
                        if (p != null && p.modeDebug) AjouteDebug("Calendars Count for this account: " + calendars.Count.ToString());
                        int i = 0;

                        for (i = 0; i < calendars.Count; i++)
                        {
                            CalendarListEntry calendar = calendars[i];

                            if (r.name == calendar.Summary)
                            {
                                if (r.calendarId != calendar.Id)
                                {
                                    r.calendarId = calendar.Id;
                                }

                                AjouteDebug(calendar.Summary + ": Must retreive Items for this Calendar");
                                if (p != null && p.modeDebug) AjouteDebug(calendar.Summary + ": Must retreive Items for this Calendar");
                                if (p != null && p.modeDebug) AjouteDebug("calendarID:" + calendar.Id);

                                EventsResource.ListRequest listRequest = service.Events.List(calendar.Id);
                                if (listRequest != null)
                                {
                                    listRequest.TimeMin = startTime;
                                    listRequest.TimeMax = endTime1;

                                    // With SingleEvents false, a recurring series comes back as
                                    // its master event rather than as expanded instances.
                                    // retrieveElementAvecOccurrence receives it in that form.
                                    listRequest.SingleEvents = false;

                                    // When p is null, the cap falls back to 2500 results.
                                    if (p != null)
                                    {
                                        AjouteDebug("p.maxEvents=" + p.maxEvents.ToString());
                                        listRequest.MaxResults = p.maxEvents;
                                        if (p != null && p.modeDebug) AjouteDebug("p.maxEvents=" + p.maxEvents.ToString());
                                    }
                                    else
                                    {
                                        listRequest.MaxResults = 2500;
                                    }

                                    // The room's event list is reset only when a list request
                                    // exists, just before it runs. A room whose calendar is not
                                    // found keeps its previous list.
                                    r.tvtr = new List<TELREVEXRoomEvent>();

                                    Events events1 = listRequest.Execute();

                                    foreach (var eventItem in events1.Items)
                                    {
                                        retrieveElementAvecOccurrence(eventItem, r,driveService);
                                    }
                                }

                                break;
                            }
                        }

                        if (i >= calendars.Count)
                        {
                            if (p != null && p.modeDebug) AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                        }
                    }
                }
                catch (Exception exc)
                {
                    AjouteDebug("chercheEvenementsRoomGRecurrence Exception: " + exc.Message);
                    AjouteDebug(exc.StackTrace.ToString());
                    if (exc.InnerException != null)
                    {
                        AjouteDebug("inner exception= " + exc.InnerException.Message);
                        AjouteDebug("inner exception stack trace= " + exc.InnerException.StackTrace.ToString());
                    }
                }

                if (p.modeDebug) AjouteDebug("");
            }
            catch (Exception exc2)
            {
                if (exc2.Message != null) AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name + " error=" + exc2.Message);
            }

            return res;
        }        
        /// <summary>
        /// Registers a Google Calendar push channel of type web_hook on the given calendar. The
        /// notification address comes from the configured string bufSX[10], lower-cased and cut at
        /// its last '/', then joined with "/TELREVEXSite/default.aspx". For example, "x/y/z"
        /// becomes "x/y/TELREVEXSite/default.aspx".
        /// </summary>
        private void Subscribe(CalendarService service, CalendarListEntry cal)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            Channel body = new Channel();
            // A fresh GUID is used for every call, so each subscription gets a distinct channel
            // id.
            body.Id = System.Guid.NewGuid().ToString();
            body.Type = "web_hook";
            body.Params__ = dic;

            string web = myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10].ToLower();
            int pos = web.LastIndexOf('/');
            // When the string has no '/', it is used whole before the page path is appended.
            if (pos != -1)
            {
                web = web.Substring(0, pos);
            }

            body.Address = web+"/TELREVEXSite/default.aspx";

            try
            {
                // Watch failures are only logged. The caller in chercheEvenementsRoomG still sets
                // googleWatchEvent to 1 afterwards.
                Channel responseChannel = service.Events.Watch(body, cal.Id).Execute();
            }
            catch (Exception exc)
            {
                AjouteDebug("google subscribe Exception: " + exc.Message);
            }
        }
    }
}
