/*
 * Reads and writes room calendars for the booking system through Microsoft Graph and Google
 * Calendar. On the Graph side, GetAccessToken gets an app-only token from the tenant's token
 * endpoint. CreateEventGraphAsync fetches such a token itself and posts an event to the room's
 * mailbox, while DeleteEventGraphWithTokenAsync works with a token supplied by the caller. On the
 * Google side, chercheEvenementsRoomG and chercheEvenementsRoomGRecurrence build a user credential
 * from the stored data in the booking element's url. Each then finds the account calendar whose
 * summary equals the room name and lists its events within a date window, passing each one to
 * retrieveElement or retrieveElementAvecOccurrence. chercheEvenementsRoomG can also register a
 * push channel through Subscribe, then hands the one or two filled TELREVEXBooking packages to
 * gereSaveEvents.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Services;
using QuaviZo;
using QuaviZo.sources;
using QuaviZo.Helper;
using CalendarService = Google.Apis.Calendar.v3.CalendarService;
using Channel = Google.Apis.Calendar.v3.Data.Channel;
using File = Google.Apis.Drive.v2.Data.File;


namespace QuaviZo.booking
{

    internal partial class bookingSystem
    {
        /// <summary>
        /// Uses the OAuth2 client-credentials grant against
        /// {LoginBaseUrl}/{tenant}/oauth2/v2.0/token and returns the access_token field of the JSON
        /// reply. A non-success status throws with the status code and reason phrase, so callers
        /// must catch it or let it propagate.
        /// </summary>
        internal static async Task<string> GetAccessToken(string tenant, string clientId, string clientSecret, string scope)
        {
            string url = string.Format(bookingSettings.LoginBaseUrl + "/{0}/oauth2/v2.0/token", tenant);
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

                // The four pairs are sent as a form body; grant_type client_credentials asks for a
                // token for the application itself, with no signed-in user.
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
                    var jsonResponse = await response.Content.ReadAsStringAsync();
                    // The reply is parsed as an untyped dynamic object, and only its access_token
                    // member is read.
                    dynamic tokenResponse = JsonConvert.DeserializeObject(jsonResponse);
                    return tokenResponse.access_token.ToString();
                }
                else
                {
                    throw new Exception($"Failed to obtain access token. HTTP {response.StatusCode}: {response.ReasonPhrase}");
                }
            }
        }

        #region eg
        public string chercheEvenementsRoomEG(TELREVEXBookingElt t, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl, bool modeStats)
        {
            try
            {


            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsRoomEG Exception: " + ex.Message);
            }

            return "";
        }

        public string chercheStatsEG(TELREVEXBookingElt t, Batiment bat, Room r,
            System.DateTime startDate, int nbJours)
        {
            try
            {


            }
            catch (Exception ex)
            {
                AjouteDebug("chercheStatsEG Exception: " + ex.Message);
            }

            return "";

        }


        public bool verifieNotificationsEG(TELREVEXBookingElt t, Batiment bat, Room r)
        {
            try
            {

                // nothing to do here

            }
            catch (Exception ex)
            {
                AjouteDebug("verifieNotificationsEG Exception: " + ex.Message);
            }

            return false;
        }


        /// <summary>
        /// Returns the Graph id of the new event, or an empty string when the request fails. The
        /// token comes from GetAccessToken, which is called before the try block, so a token
        /// failure reaches the caller as an exception instead of being logged here.
        /// </summary>
        public async Task<string> CreateEventGraphAsync(TELREVEXBookingElt Be, Batiment bat, Room r, TELREVEXRoomEventBDD rev, string accessToken)
        {
            string debugMess = "";

            string tenant = Be.office365TenantId;
            // The booking element's user field serves as the application's client id, and its
            // password field holds the encrypted client secret that myTELREVEXHelper.Decrypt turns
            // back into plain text.
            string clientId = Be.user;
            string clientSecret = myTELREVEXHelper.Decrypt(Be.password);
            // The .default scope asks for whatever application permissions have already been
            // granted to this client id in the tenant.
            string scope = "https://graph.microsoft.com/.default";
            accessToken = await GetAccessToken(tenant, clientId, clientSecret, scope);

            try
            {

                AjouteDebug("CreateEventGraph " + rev.title + " room=" + r.name + " r.calendarName=" + r.calendarName);

                rev.reason = "";

                // calendarName may carry a "mail:" prefix; for example "mail:abc" becomes "abc".
                // The stripped value is used both as the mailbox in the URL and as the resource
                // attendee's address.
                string calendarId = r.calendarName;
                if (calendarId.StartsWith("mail:"))
                {
                    calendarId = calendarId.Substring(5);
                }

                // Build the request URL
                string requestUrl = $"{bookingSettings.GraphBaseUrl}/v1.0/users/{calendarId}/events";
                AjouteDebug("CreateEventGraph URL = " + requestUrl);

                // Create the event data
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
                            // The room is invited as a resource attendee under its own mailbox
                            // address. Start and end are serialized as wall-clock times with no
                            // offset, and Graph reads them in the zone named by Be.btimezoneStd.
                            emailAddress = new
                            {
                                address = calendarId,
                                name = r.name
                            },
                            type = "resource"
                        }
                    }
                };

                // A new HttpClient is created and disposed for this single request, carrying the
                // fresh token as a Bearer header.
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    // The anonymous object is serialized as UTF-8 JSON. A start at 14:30 is sent
                    // as ...T14:30:00 because of the yyyy-MM-ddTHH:mm:ss format.
                    var jsonContent = new StringContent(JsonConvert.SerializeObject(eventData), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(requestUrl, jsonContent);

                    // On success, the id of the created event is read from the JSON reply.
                    // rev.faitArgument and rev.putArgument1 run only after Graph has accepted the
                    // event, and before the id is returned.
                    if (response.IsSuccessStatusCode)
                    {
                        var jsonResponse = await response.Content.ReadAsStringAsync();
                        dynamic result = JsonConvert.DeserializeObject(jsonResponse);
                        string eventId = result.id;
                        AjouteDebug("Event created successfully: " + eventId);

                        rev.faitArgument();
                        rev.putArgument1();

                        return eventId;
                    }
                    else
                    {
                        string errorResponse = await response.Content.ReadAsStringAsync();
                        // The error body is included in the exception message. The catch below
                        // logs it, and the method then returns an empty string.
                        throw new Exception($"Error creating event: {response.StatusCode}, {errorResponse}");
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("Error creating event: " + ex.Message);
                debugMess = debugMess + "Error creating event: " + ex.Message + "\r\n";
            }

            return "";
        }

        /// <summary>
        /// Deletes one event with the caller's token and returns eventId on success. A non-success
        /// status or an exception is logged, and the method returns an empty string, so it never
        /// throws to the caller.
        /// </summary>
        public async Task<string> DeleteEventGraphWithTokenAsync(string accessToken, string calendarId, string eventId)
        {
            try
            {
                // Log the event deletion attempt
                AjouteDebug($"DeleteEventGraphAsync: calendarId={calendarId}, eventId={eventId}");

                // Construct the request URL to delete the event
                string requestUrl = $"{bookingSettings.GraphBaseUrl}/v1.0/me/calendars/{calendarId}/events/{eventId}";

                using (var httpClient = new HttpClient())
                {
                    // Add the access token to the Authorization header
                    httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                    // Make the DELETE request
                    var response = await httpClient.DeleteAsync(requestUrl);

                    // Any 2xx status counts as deleted, including a reply with an empty body.
                    if (response.IsSuccessStatusCode)
                    {
                        // Log success
                        AjouteDebug("Event deleted successfully.");
                        return eventId;
                    }
                    else
                    {
                        // Read the response content for error details
                        string errorContent = await response.Content.ReadAsStringAsync();
                        AjouteDebug($"Error deleting event: {response.StatusCode}, {errorContent}");
                    }
                }
            }
            catch (Exception ex)
            {
                // Log any errors
                AjouteDebug($"DeleteEventGraphAsync Exception: {ex.Message}");
            }

            return "";
        }


        #endregion

        #region google
        /// <summary>
        /// Builds the booking packages for room r from its Google calendar. It serializes the first
        /// package and returns it only when mode is 1; in other modes, and whenever something
        /// fails, it returns an empty string.
        /// </summary>
        public string chercheEvenementsRoomG(TELREVEXBookingElt Be, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl)
        {
            string ss = "";
            int nbEvents = 0;
            try
            {
                try
                {
                    // Be.url is the source of the stored Google credential data used by
                    // StoredResponse further down. Without it there is nothing to authorize with,
                    // so the method stops before any work is done.
                    if (Be.url == null || Be.url == "") return "";

                    if (p.modeDebug) AjouteDebug("chercheEvenementsRoomG for bat: " + bat.name + " for room:" + r.name);

                    List<String> mailAdresses = new List<string>();
                    TELREVEXBooking danstvt = new TELREVEXBooking();
                    TELREVEXBooking danstvtv2 = null;
                    DateTime startTime1 = DateTime.Now;
                    // The window starts at midnight today, local time.
                    danstvt.startDate = new DateTime(startTime1.Year, startTime1.Month, startTime1.Day, 0, 0, 0);

                    int nbJours = Be.nbreJours;
                    // The window is at least two days long: a setting of 0, 1 or -1 all become 2
                    // here.
                    if (nbJours < 2) nbJours = 2;

                    int nbJoursAvant = Be.nbreJours2;

                    // nbreJours2 moves the start back only if it is positive and shorter than the
                    // window. For example, with nbJours 7 and nbreJours2 3, the window starts
                    // three days ago and ends four days ahead.
                    if (nbJoursAvant > 0 && nbJoursAvant < nbJours)
                    {
                        danstvt.startDate = danstvt.startDate.AddDays(-nbJoursAvant);
                    }

                    danstvt.endDate = danstvt.startDate.AddDays(nbJours);

                    danstvt.logo = Be.logo;
                    danstvt.flags = Be.flags;
                    danstvt.calendarNum = Be.calendarNum;

                    // The IPX800 address and credentials are copied into the package only after
                    // encryptStringAndroid, and only when the building has an IPX800 URL.
                    if (bat.IPX800URL != "")
                    {

                        danstvt.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                        danstvt.IPX800User = encryptStringAndroid(bat.IPX800User);
                        danstvt.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                    }

                    // A second, longer package is built only in mode 0 with a nonzero nbreJours1.
                    // It shares the start of the first package and extends its end when nbreJours1
                    // is longer. For example, with nbJours 7 and nbreJours1 14, it covers 14 days.
                    if (mode == 0 && Be.nbreJours1 != 0)
                    {
                        danstvtv2 = new TELREVEXBooking();
                        danstvtv2.startDate = danstvt.startDate;
                        danstvtv2.endDate = danstvt.endDate;
                        if (Be.nbreJours1 != 0 && Be.nbreJours1 > nbJours) danstvtv2.endDate = danstvt.startDate.AddDays(Be.nbreJours1);

                        danstvtv2.logo = Be.logo;
                        danstvtv2.flags = Be.flags;
                        danstvtv2.calendarNum = Be.calendarNum;



                        if (bat.IPX800URL != "")
                        {

                            danstvtv2.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                            danstvtv2.IPX800User = encryptStringAndroid(bat.IPX800User);
                            danstvtv2.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                        }
                    }
                    else danstvtv2 = null;

                    // When the building has several rooms, each package lists every room's info;
                    // otherwise it lists only room r.
                    if (bat.Rooms.Count > 1)
                    {

                        // many rooms
                        for (int k = 0; k < bat.Rooms.Count; k++)
                        {
                            // The same TELREVEXRoomInfo instance is added to both packages, so a
                            // later change to it through one package also shows in the other.
                            TELREVEXRoomInfo tmpR = bat.Rooms[k].copieRI(1);
                            danstvt.TELREVEXRoomInfos.Add(tmpR);
                            if (danstvtv2 != null) danstvtv2.TELREVEXRoomInfos.Add(tmpR);
                        }
                    }
                    else
                    {
                        // one room
                        TELREVEXRoomInfo tmpR = r.copieRI(1);
                        danstvt.TELREVEXRoomInfos.Add(tmpR);
                        if (danstvtv2 != null) danstvtv2.TELREVEXRoomInfos.Add(tmpR);
                    }

                    // room events

                    r.tvtr = new List<TELREVEXRoomEvent>();



                    // The query start repeats the package start computation: midnight today, moved
                    // back by nbJoursAvant under the same condition.
                    DateTime startTime = new DateTime(startTime1.Year, startTime1.Month, startTime1.Day, 0, 0, 0);

                    if (nbJoursAvant > 0 && nbJoursAvant < nbJours)
                    {
                        startTime = startTime.AddDays(-nbJoursAvant);
                    }

                    int nbJours1 = Be.nbreJours;
                    // nbreJours -1 selects a week view that starts on Monday of the current week.
                    // Sunday (0) steps back 6 days, Monday (1) stays, and other days step back
                    // day-1; Thursday (4), for example, steps back 3. This shift is added on top
                    // of any nbJoursAvant shift, and the week is 7 days long.
                    if (Be.nbreJours == -1)
                    {

                        // cas semaine
                        int day = (int)startTime1.DayOfWeek;
                        if (day == 0) startTime = startTime.AddDays(-6);
                        else
                        {
                            if (day > 1)
                            {
                                day--;
                                startTime = startTime.AddDays(-day);
                            }
                        }

                        nbJours1 = 7;
                    }
                    else
                    {
                        if (nbJours1 < 2) nbJours1 = 2;
                    }

                    int nbJours2 = nbJours1;
                    // nbJours2 is the longer bound, used when nbreJours1 exceeds the short one,
                    // matching the length of the second package.
                    if (Be.nbreJours1 != 0 && Be.nbreJours1 > nbJours1) nbJours2 = Be.nbreJours1;


                    // The query runs up to endTime2. retrieveElement receives both ends along with
                    // both packages.
                    DateTime endTime1 = startTime.AddDays(nbJours1);
                    DateTime endTime2 = startTime.AddDays(nbJours2);

                    if (p.modeDebug) AjouteDebug("for room:" + r.name + " startTime=" + startTime.ToShortDateString() + " endTime=" + endTime2.ToShortDateString());
                    AjouteDebug("for room:" + r.name + " startTime=" + startTime.ToShortDateString() + " endTime=" + endTime2.ToShortDateString());


                    StoredResponse jsonResponse = new StoredResponse(Be.url);

                    // Authorization runs synchronously through .Result, with SavedDataStore over
                    // the stored response as its token store and "user" as the key. Any failure is
                    // therefore thrown wrapped in an AggregateException, which is why the catch
                    // below also logs the inner exception.
                    UserCredential userCredential = GoogleWebAuthorizationBroker.AuthorizeAsync
                         (
                         new ClientSecrets()
                         {
                             ClientId = "YOUR_GOOGLE_CLIENT_ID",
                             ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                         },
                         new[] {
                    CalendarService.Scope.Calendar,
                         },
                         "user",
                         CancellationToken.None,
                         new SavedDataStore(jsonResponse)
                         ).Result;


                    // Create the service.
                    var service = new DriveService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = userCredential,
                        ApplicationName = "Drive API Sample",
                    });


                    // Both the Drive and the Calendar services use the same credential. The Drive
                    // service is only passed on to retrieveElement, and the Calendar service does
                    // all the queries here.
                    var service1 = new CalendarService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = userCredential,
                        ApplicationName = "Calendar API Sample",
                    });

                    if (p.modeDebug) AjouteDebug("service created");

                    // All calendars visible to the account are listed, and the room's calendar is
                    // the first whose Summary is exactly equal to r.name; the break below stops
                    // the search at that first match. r.calendarId is refreshed from it on each
                    // call.
                    CalendarList list = service1.CalendarList.List().Execute();
                    IList<CalendarListEntry> calendarItems = list.Items;
                    if (calendarItems != null && calendarItems.Count > 0)
                    {
                        if (p.modeDebug) AjouteDebug("Calendars Count for this account: " + calendarItems.Count);

                        int j;
                        for (j = 0; j < calendarItems.Count; j++)
                        {
                            if (r.name == calendarItems[j].Summary)
                            {
                                if (r.calendarId != calendarItems[j].Id)
                                {

                                    r.calendarId = calendarItems[j].Id;
                                }

                                if (p.modeDebug) AjouteDebug(calendarItems[j].Summary + ": Must retreive Items for this Calendar");
                                if (p.modeDebug) AjouteDebug("calendarID:" + calendarItems[j].Id);

                                // google watch
                                if (r.googleWatchEvent == 0)
                                {
                                    // googleWatchEvent 0 means no watch decision has been made
                                    // yet. If googleWatchEventDate is already in the past, a
                                    // channel is registered and the flag becomes 1; otherwise it
                                    // becomes 2. In both cases this branch is skipped on later
                                    // calls until something resets the flag to 0.
                                    double d2 = DateTime.Now.Subtract(r.googleWatchEventDate).TotalMinutes;
                                    if (d2 > 0)
                                    {
                                        AjouteDebug("!!! googleWatchEvent !!! for " + r.name + " id=" + calendarItems[j].Id);
                                        // Subscribe logs its own failures and does not throw, so
                                        // the flag is set to 1 even when the watch request fails.
                                        Subscribe(service1, calendarItems[j]);
                                        r.googleWatchEvent = 1;
                                    }
                                    else
                                    {
                                        r.googleWatchEvent = 2;
                                    }
                                }

                                // gere les jobs
                                gereJobs(r.id, r.name, calendarItems[j].Id, service1, gpl);


                                // SingleEvents true expands recurring series into single
                                // instances, which Google requires when results are ordered by
                                // StartTime. A single request is made and the next page token is
                                // not followed, so at most one page of up to p.maxEvents events
                                // reaches retrieveElement.
                                EventsResource.ListRequest request = service1.Events.List(calendarItems[j].Id);

                                if (request != null)
                                {
                                    request.TimeMin = startTime;
                                    request.TimeMax = endTime2;
                                    request.SingleEvents = true;
                                    request.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;
                                    request.MaxResults = p.maxEvents;
                                    Events eventss = request.Execute();

                                    foreach (var eventItem in eventss.Items)
                                    {

                                        retrieveElement(eventItem, r, service, danstvt, danstvtv2, mailAdresses, startTime, endTime2, endTime1);
                                    }

                                }

                                
                                // The package timestamps are only ever raised to the room's
                                // lastModified, never lowered.
                                if (danstvt.lastModified < r.lastModified)
                                {

                                    danstvt.lastModified = r.lastModified;

                                    if (danstvtv2 != null)
                                    {

                                        danstvtv2.lastModified = r.lastModified;
                                    }
                                }

                                break;
                            }
                        }

                        // j reaches Count only when no calendar name matched the room. In that
                        // case only a debug line is written, and the packages go on with room
                        // infos but no events from this pass.
                        if (j >= calendarItems.Count)
                        {

                            if (p.modeDebug) AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                        }
                    }
                    

                    // gereSaveEvents runs whether or not a calendar matched, and receives both
                    // packages together with force and mode.
                    gereSaveEvents(Be, r, danstvt, danstvtv2, force, mode);
                
                    nbEvents = danstvt.TELREVEXRoomEvents.Count;



                    // Only mode 1 produces a return value. logo, flags and calendarNum are copied
                    // again just before danstvt is serialized to a string.
                    if (mode == 1)
                    {
                        // mode read
                        danstvt.logo = Be.logo;
                        danstvt.flags = Be.flags;
                        danstvt.calendarNum = Be.calendarNum;

                        ss = danstvt.SerializeObjectToString(danstvt);
                    }


                }
                catch (Exception e)
                {
                    // Logs the message, the stack trace and, if present, the inner exception; the
                    // method then returns an empty string.
                    AjouteDebug("chercheEvenements Exception: " + e.Message);

                    AjouteDebug(e.StackTrace.ToString());

                    if (e.InnerException != null)
                    {

                        AjouteDebug("inner exception= " + e.InnerException.Message);
                        AjouteDebug("inner exception stack trace= " + e.InnerException.StackTrace.ToString());

                    }
                }

                if (p.modeDebug) AjouteDebug("");
            }
            catch (Exception ex)
            {
                // The outer catch covers anything thrown while logging in the inner catch or in
                // the debug line after it.
                if (ex.Message != null) AjouteDebug("chercheEvenementsRoomG for bat: " + bat.name + " for romm:" + r.name + " error=" + ex.Message);
            }

            return ss;
        }


        /// <summary>
        /// Lists files with GetFiles and logs each one's title, original name, modification time,
        /// MIME type and kind. A file without ModifiedDate makes the DateTime cast throw, which
        /// ends the loop at that file and is logged by the catch.
        /// </summary>
        public void testeGoogleDrive(DriveService service)
        {
            try
            {
                List<File> all = GetFiles(service, null);

                if (all != null && all.Count > 0)
                {

                    for (int i = 0; i < all.Count; i++)
                    {
                        DateTime date = (DateTime)all[i].ModifiedDate;

                        AjouteDebug("testeGoogleDrive[" + i + "] title=" + all[i].Title
                            + " name=" + all[i].OriginalFilename
                            + " date=" + date.ToShortDateString() + " " + date.ToShortTimeString()
                            + " type=" + all[i].MimeType
                            + " kind=" + all[i].Kind
                            );
                    }

                }
                else
                {
                    AjouteDebug("testeGoogleDrive null or nothing");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testeGoogleDrive Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Uses the same authorization and calendar lookup as chercheEvenementsRoomG, but over a
        /// window given by the caller and without expanding recurrences. ss is never assigned, so
        /// the method returns an empty string on every path; the listed events are handed to
        /// retrieveElementAvecOccurrence together with r.
        /// </summary>
        public string chercheEvenementsRoomGRecurrence(TELREVEXBookingElt Be, Room r, DateTime startTime, DateTime endTime1)
        {
            string ss = "";
            try
            {
                try
                {

                    AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name);

                    // Stops before authorization when there is no stored credential data.
                    if (Be.url == null || Be.url == "") return "";

                    AjouteDebug("chercheEvenementsRoomGRecurrence OK");

                    if (p != null && p.modeDebug) AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name);

                    List<String> mailAdresses = new List<string>();
                    TELREVEXBooking danstvt = new TELREVEXBooking();


                    StoredResponse jsonResponse = new StoredResponse(Be.url);

                    AjouteDebug("chercheEvenementsRoomG P1a");
                    UserCredential userCredential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                         new ClientSecrets()
                         {
                             ClientId = "YOUR_GOOGLE_CLIENT_ID",
                             ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                         },
                         new[] {
                    CalendarService.Scope.Calendar,
                         },
                         "user",
                         CancellationToken.None,
                         new SavedDataStore(jsonResponse)
                         ).Result;

                    AjouteDebug("chercheEvenementsRoomG P1b");

                    // Create the service.
                    var service = new DriveService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = userCredential,
                        ApplicationName = "Drive API Sample",
                    });

                    AjouteDebug("chercheEvenementsRoomG P2");

                    var service1 = new CalendarService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = userCredential,
                        ApplicationName = "Calendar API Sample",
                    });

                    if (p.modeDebug) AjouteDebug("service created");

                    CalendarList list = service1.CalendarList.List().Execute();
                    IList<CalendarListEntry> calendarItems = list.Items;
                    if (calendarItems != null && calendarItems.Count > 0)
                    {
                        AjouteDebug("Calendars Count for this account: " + calendarItems.Count);

                        if (p != null && p.modeDebug) AjouteDebug("Calendars Count for this account: " + calendarItems.Count);

                        int j;
                        for (j = 0; j < calendarItems.Count; j++)
                        {
                            // As in chercheEvenementsRoomG, the first calendar whose Summary
                            // equals r.name is used, and its id is stored in r.calendarId.
                            if (r.name == calendarItems[j].Summary)
                            {
                                if (r.calendarId != calendarItems[j].Id)
                                {

                                    r.calendarId = calendarItems[j].Id;
                                }

                                AjouteDebug(calendarItems[j].Summary + ": Must retreive Items for this Calendar");
                                if (p != null && p.modeDebug) AjouteDebug(calendarItems[j].Summary + ": Must retreive Items for this Calendar");
                                if (p != null && p.modeDebug) AjouteDebug("calendarID:" + calendarItems[j].Id);

                                EventsResource.ListRequest request = service1.Events.List(calendarItems[j].Id);

                                if (request != null)
                                {
                                    request.TimeMin = startTime;
                                    request.TimeMax = endTime1;
                                    // SingleEvents false makes Google return each recurring series
                                    // as one master event carrying its recurrence rules, not as
                                    // separate instances. For that reason no StartTime ordering is
                                    // requested here.
                                    request.SingleEvents = false;
                                    // p.maxEvents sets the page size when p exists; without p the
                                    // request asks for 2500. As above, only the first page is
                                    // read.
                                    if (p != null)
                                    {
                                        AjouteDebug("p.maxEvents=" + p.maxEvents);

                                        request.MaxResults = p.maxEvents;
                                        if (p != null && p.modeDebug) AjouteDebug("p.maxEvents=" + p.maxEvents);
                                    }
                                    else
                                    {
                                        request.MaxResults = 2500;
                                    }

                                    // r.tvtr is emptied only once a matching calendar has been
                                    // found, just before its events are listed.
                                    r.tvtr = new List<TELREVEXRoomEvent>();



                                    Events eventss = request.Execute();

                                    foreach (var eventItem in eventss.Items)
                                    {
                                        retrieveElementAvecOccurrence(eventItem, r, service);
                                    }



                                }
                                break;
                            }
                        }

                        // No matching calendar leaves r untouched, and only a debug line is
                        // written.
                        if (j >= calendarItems.Count)
                        {

                            if (p != null && p.modeDebug) AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                        }
                    }

                }
                catch (Exception e)
                {
                    AjouteDebug("chercheEvenementsRoomGRecurrence Exception: " + e.Message);

                    AjouteDebug(e.StackTrace.ToString());

                    if (e.InnerException != null)
                    {

                        AjouteDebug("inner exception= " + e.InnerException.Message);
                        AjouteDebug("inner exception stack trace= " + e.InnerException.StackTrace.ToString());

                    }
                }

                // Placed outside the inner try, so a failure here is caught by the outer handler.
                if (p.modeDebug) AjouteDebug("");
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name + " error=" + ex.Message);
            }

            return ss;
        }








        /// <summary>
        /// Asks Google to push change notifications for calendar cal to a web hook, using a channel
        /// id that is a new GUID on every call and an empty parameter dictionary. Exceptions from
        /// the watch request are logged and not rethrown.
        /// </summary>
        private void Subscribe(CalendarService service, CalendarListEntry cal)
        {
            var headers = new Dictionary<string, string>();

            Channel channel_resource = new Channel();
            channel_resource.Id = System.Guid.NewGuid().ToString();
            channel_resource.Type = "web_hook";
            channel_resource.Params__ = headers;

            // The base address is the lowercased bufSX[10] entry with everything from its last '/'
            // removed; for example "a/b/c" becomes "a/b". A value without any '/' is kept whole.
            string url = myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10].ToLower();
            int k = url.LastIndexOf('/');
            if (k != -1)
            {
                url = url.Substring(0, k);
            }


            // Notifications are sent to /TELREVEXSite/default.aspx under that base address.
            channel_resource.Address = url + "/TELREVEXSite/default.aspx";
            try
            {


                // The channel that Google returns is not kept or used after this call.
                Channel res =
                       service.Events.Watch(channel_resource, cal.Id).Execute();

            }
            catch (Exception ex)
            {
                AjouteDebug("google subscribe Exception: " + ex.Message);
            }
        }


        #endregion
    }
}
