/*
 * Reads and changes room calendars through the Google Calendar API, runs queued booking jobs
 * against them, and handles a few file tasks. chercheEvenementsRoomGRecurrence and chercheStatsG
 * authorize with a credential store built from Be.url, list the account's calendars, pick the
 * first one whose Summary equals the room name, copy its Id into r.calendarId and hand each listed
 * event to the retrieveElement methods together with a Drive service. gereJobs walks GeneralParams
 * records and, for those matching the configuration id and room, calls creeEvent, modifieEvent,
 * endEvent or deleteEvent on one event through the CalendarService it is given. Subscribe
 * registers a web_hook watch channel, zipFiles and compresseZip pack a folder with an external
 * 7za.exe, and downloadFileMain keeps a local copy of a Drive file. All methods share the p flags
 * (modeDebug, maxEvents, modeSpecialPost) and log through AjouteDebug. Exceptions are caught and
 * logged rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Threading;
using System.IO;
using System.Diagnostics;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.ComponentModel;


using System.Globalization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Services;
using Google.Apis.Auth;
using Google.Apis.Util;

using QuaviZo.Helper;
using QuaviZo.sources;


namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Loads the events of one room's calendar between startTime and endTime1 without expanding
        /// recurring events, and passes each one to retrieveElementAvecOccurrence with the room and
        /// a Drive service. The returned string is empty on every path. The visible effects are on
        /// r: calendarId is set to the matching calendar and tvtr is replaced with a new empty list
        /// before the events are handed on.
        /// </summary>
        public String chercheEvenementsRoomGRecurrence(TELREVEXBookingElt Be, QuaviZo.sources.Room r, DateTime startTime, DateTime endTime1)
        {
            string retour = "";

            try
            {
                try
                {
                    AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name);

                    // A room configuration without a url has no credential store to read, so the
                    // method stops here before any authorization or network call.
                    if (Be.url == null || Be.url == "")
                    {
                        return "";
                    }

                    AjouteDebug("chercheEvenementsRoomGRecurrence OK");

                    if (p != null)
                    {
                        if (p.modeDebug)
                        {
                            AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name);
                        }
                    }

                    List<string> temp = new List<string>();

                    TELREVEXBooking Bg = new TELREVEXBooking();

                    StoredResponse responseFrom = new StoredResponse(Be.url);
                    AjouteDebug("chercheEvenementsRoomG P1a");
                    // The credential store is a SavedDataStore built around
                    // StoredResponse(Be.url), so the stored authorization for this configuration
                    // is reused. `.Result` blocks the calling thread until the authorization task
                    // completes, and a failure surfaces as an exception caught below.
                    UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                            new ClientSecrets
                            {
                                ClientId = "YOUR_CLIENT_ID",
                                ClientSecret = "YOUR_CLIENT_SECRET"
                            },
                            new[] { CalendarService.Scope.Calendar },
                            "user", CancellationToken.None, new SavedDataStore(responseFrom)).Result;
                    AjouteDebug("chercheEvenementsRoomG P1b");
                    // The Drive service shares the calendar credential and is passed down with
                    // each event, so the retrieval methods can reach Drive files as well as
                    // calendar data.
                    DriveService driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Drive API Sample"
                    });
                    AjouteDebug("chercheEvenementsRoomG P2");

                    CalendarService service = new CalendarService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Calendar API Sample"
                    });


                    if (p.modeDebug)
                    {
                        AjouteDebug("service created");
                    }

                    // Calendars are found by listing every calendar the account can see. The room
                    // is then matched by display name (Summary), not by a stored id.
                    var request1 = service.CalendarList.List();
                    var result1 = request1.Execute();

                    if (result1.Items != null && result1.Items.Count > 0)
                    {
                        AjouteDebug("Calendars Count for this account: " + result1.Items.Count.ToString());


                        if (p.modeDebug)
                        {
                            AjouteDebug("Calendars Count for this account: " + result1.Items.Count.ToString());
                        }

                        int k = 0;
                        // The loop breaks at the first calendar whose Summary equals r.name. Later
                        // calendars with the same name are ignored, and k stays below Count
                        // whenever a match was found.
                        for (k = 0; k < result1.Items.Count; k++)
                        {

                            CalendarListEntry entry = result1.Items[k];
                            if (r.name == entry.Summary)
                            {

                                // The room keeps the id of the calendar it matched, so later calls
                                // such as creeEvent or gereJobs can address that calendar
                                // directly.
                                if (r.calendarId != entry.Id)
                                {
                                    r.calendarId = entry.Id;
                                }


                                AjouteDebug(entry.Summary + ": Must retreive Items for this Calendar");

                                if (p.modeDebug)
                                {
                                    AjouteDebug(entry.Summary + ": Must retreive Items for this Calendar");
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug("calendarID:" + entry.Id);
                                }

                                EventsResource.ListRequest request2 = service.Events.List(entry.Id);

                                if (request2 == null)
                                {
                                    break;
                                }
                                request2.TimeMin = startTime;
                                request2.TimeMax = endTime1;

                                // With SingleEvents false, a recurring series is returned as its
                                // master event rather than as one item per occurrence. This is the
                                // difference from chercheStatsG.
                                request2.SingleEvents = false;

                                // The page size comes from p.maxEvents, or 2500 when p is null.
                                // Only this single page is read, because result2 is not followed
                                // with further page requests.
                                if (p != null)
                                {
                                    AjouteDebug("p.maxEvents=" + p.maxEvents.ToString());
                                    request2.MaxResults = p.maxEvents;
                                    if (p.modeDebug)
                                    {
                                        AjouteDebug("p.maxEvents=" + p.maxEvents.ToString());
                                    }
                                }
                                else
                                {
                                    request2.MaxResults = 2500;
                                }

                                // The event list is reset just before Execute. If the request
                                // throws, the room is left with an empty list rather than with
                                // events from an earlier call.
                                r.tvtr = new List<TELREVEXRoomEvent>();

                                var result2 = request2.Execute();
                                foreach (var eventItem in result2.Items)
                                {
                                    retrieveElementAvecOccurrence(eventItem, r, driveService);
                                }

                                break;

                            }

                        }
                        // k reaches Count only when the loop ran to the end without a match. This
                        // case therefore means that no calendar on the account is named after the
                        // room.
                        if (k >= result1.Items.Count)
                        {
                            if (p.modeDebug)
                            {
                                AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // API and authorization failures end up here and are logged together with any
                    // inner exception. The method still returns normally with an empty string.
                    AjouteDebug("chercheEvenementsRoomGRecurrence Exception: " + e.Message);
                    AjouteDebug(e.StackTrace.ToString());
                    if (e.InnerException != null)
                    {
                        AjouteDebug("inner exception= " + e.InnerException.Message);
                        AjouteDebug("inner exception stack trace= " + e.InnerException.StackTrace.ToString());
                    }
                }

                if (p.modeDebug)
                {
                    AjouteDebug("");
                }
            }
            catch (Exception e2)
            {
                // The outer catch covers the statements that follow the inner try/catch, so an
                // error there is logged with the room name instead of being thrown.
                if (e2.Message != null)
                {
                    AjouteDebug("chercheEvenementsRoomGRecurrence for room:" + r.name + " error=" + e2.Message);
                }
            }

            return retour;
        }

        /// <summary>
        /// Asks the Calendar API to send change notifications for cal's events to a web_hook
        /// address derived from a configured value. Each call uses a new GUID as the channel id, so
        /// calling it twice registers two separate channels.
        /// </summary>
        private void Subscribe(CalendarService service, CalendarListEntry cal)
        {
            Dictionary<string, string> h = new Dictionary<string, string>();

            Channel body = new Channel();

            body.Id = System.Guid.NewGuid().ToString();
            body.Type = "web_hook";

            // The channel carries an empty parameter dictionary, so no extra options are sent with
            // the watch request.
            body.Params__ = h;


            // The address is lowercased, and everything from its last '/' onward is dropped before
            // the page name is appended. For example, "a/b/c" becomes
            // "a/b/TELREVEXSite/default.aspx". An address without '/' is kept whole.
            string address = myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10].ToLower();

            int l = address.LastIndexOf('/');

            if (l != -1)
            {
                address = address.Substring(0, l);
            }


            body.Address = address + "/TELREVEXSite/default.aspx";

            try
            { 
                // A rejected or failed watch request is only logged, and the caller gets no
                // indication that the subscription did not happen.
                service.Events.Watch(body, cal.Id).Execute();
            }
            catch (Exception e)
            {
                AjouteDebug("google subscribe Exception: " + e.Message);
            }


        }

        /// <summary>
        /// Loads the events of one room's calendar for nbJours days from startDate, with recurring
        /// events expanded into single occurrences sorted by start time. Each occurrence goes to
        /// retrieveElement along with the shared temp list and the window bounds. Like the
        /// recurrence variant, it sets r.calendarId and resets r.tvtr, and it returns an empty
        /// string.
        /// </summary>
        public String chercheStatsG(TELREVEXBookingElt Be, Batiment bat, QuaviZo.sources.Room r, DateTime startDate, int nbJours)
        {
            string retour = "";

            int nb = 0;

            try
            {
                try
                {

                    if (Be.url == null || Be.url == "")
                    {
                        return "";
                    }


                    AjouteDebug("chercheStatsG for bat: " + bat.name + " for romm:" + r.name);

                    List<string> temp = new List<string>();

                    // The window runs from startDate to startDate plus nbJours days. For example,
                    // nbJours 7 queries one week, and both endTime1 and stopDate hold that same
                    // end point.
                    DateTime dt = startDate;
                    int nba = nbJours;
                    DateTime stopDate = dt.AddDays(nba);

                    DateTime startTime = dt;
                    DateTime endTime1 = dt.AddDays(nba);

                    // The room's list is cleared before authorization here. Any later failure,
                    // including a missing calendar, still leaves the room with an empty event
                    // list.
                    r.tvtr = new List<TELREVEXRoomEvent>();

                    StoredResponse responseFrom = new StoredResponse(Be.url);
                    UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                            new ClientSecrets
                            {
                                ClientId = "YOUR_CLIENT_ID",
                                ClientSecret = "YOUR_CLIENT_SECRET"
                            },
                            new[] { CalendarService.Scope.Calendar },
                            "user", CancellationToken.None, new SavedDataStore(responseFrom)).Result;

                    DriveService driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Drive API Sample"
                    });

                    CalendarService service = new CalendarService(new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Calendar API Sample"
                    });

                    if (p.modeDebug)
                    {
                        AjouteDebug("service created");
                    }

                    var request1 = service.CalendarList.List();
                    var result1 = request1.Execute();

                    if (result1.Items != null && result1.Items.Count > 0)
                    {
                        if (p.modeDebug)
                        {
                            AjouteDebug("Calendars Count for this account: " + result1.Items.Count.ToString());
                        }

                        int k = 0;
                        for (k = 0; k < result1.Items.Count; k++)
                        {

                            CalendarListEntry entry = result1.Items[k];
                            if (r.name == entry.Summary)
                            {

                                if (r.calendarId != entry.Id)
                                {
                                    r.calendarId = entry.Id;
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug(entry.Summary + ": Must retreive Items for this Calendar");
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug("calendarID:" + entry.Id);
                                }

                                EventsResource.ListRequest request2 = service.Events.List(entry.Id);

                                if (request2 == null)
                                {
                                    break;
                                }
                                request2.TimeMin = startTime;
                                request2.TimeMax = endTime1;
                                // SingleEvents true expands each recurring series into its
                                // individual occurrences within the window. Ordering by StartTime
                                // is only accepted by the API together with this setting.
                                request2.SingleEvents = true;
                                request2.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;
                                // p is dereferenced here without the fallback the recurrence
                                // variant uses, so the page size always comes from p.maxEvents.
                                request2.MaxResults = p.maxEvents;

                                var result2 = request2.Execute();
                                foreach (var eventItem in result2.Items)
                                {
                                    // The same temp list and window bounds are passed for every
                                    // event, so retrieveElement receives shared state across the
                                    // whole calendar.
                                    retrieveElement(eventItem, r, driveService, null, null, temp, startTime, endTime1, stopDate);
                                }
                                // Only the first calendar matching the room name is read. Later
                                // ones with the same name are skipped.
                                break;

                            }

                        }
                        if (k >= result1.Items.Count)
                        {
                            if (p.modeDebug)
                            {
                                AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("chercheStatsG Exception: " + e.Message);
                }

                AjouteDebug("fin de chercheStatsG nombre d'events:" + nb.ToString());

                if (p.modeDebug)
                {
                    AjouteDebug("");
                }
            }
            catch (Exception e2)
            {
                if (e2.Message != null)
                {
                    AjouteDebug("chercheStatsG for bat: " + bat.name + " for romm:" + r.name + " error=" + e2.Message);
                }
            }

            return retour;

        }


        /// <summary>
        /// Compresses misc\booking into misc\booking.zip, then overwrites misc\bfiles.txt with the
        /// current DateTime ticks. compresseZip waits until the archiver exits or is killed, so the
        /// tick value is written only after the zip step has ended.
        /// </summary>
        public void zipFiles()
        {
            compresseZip(myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking.zip", myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking");

            string bfiles = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\bfiles.txt";
            // StreamWriter on a path replaces any earlier content, so the file holds only the
            // latest tick value.
            StreamWriter fd = new StreamWriter(bfiles);
            fd.Write(DateTime.Now.Ticks.ToString());
            fd.Flush();
            fd.Close();
            fd.Dispose();

            AjouteDebug("XMLs saved.");

        }

        /// <summary>
        /// Runs 7za.exe in add mode with zip format to put sourceDir into the archive filename,
        /// then waits for it. The executable is resolved by its bare name, and the working
        /// directory is misc under TVToolsDir. Any failure, including a missing executable, is
        /// logged and not rethrown.
        /// </summary>
        public void compresseZip(string filename, string sourceDir)
        {
            try
            {

                AjouteDebug("compresseZip start");

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "7za.exe";

                // Both paths are wrapped in double quotes so that folders containing spaces reach
                // 7za as single arguments.
                psi.Arguments = "a -tzip \"" + filename + "\" \"" + sourceDir + "\"";

                psi.WorkingDirectory = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc";
                Process process = null;

                process = Process.Start(psi);

                // After a 200 ms start delay the process is polled once per second up to 300
                // times, which bounds the wait at about five minutes.
                Thread.Sleep(200);
                if (process != null)
                {

                    for (int j = 0; j < 300; j++)
                    {
                        if (process.HasExited)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                // An archiver still running after the polling limit is killed, so the method never
                // waits past that bound. The archive may then be incomplete.
                if (process != null)
                {
                    if (!process.HasExited)
                    {

                        process.Kill();
                    }
                    process.Close();
                    process.Dispose();
                    process = null;
                }


                AjouteDebug("compresseZip end");
            }
            catch (Exception e)
            {
                string b1 = e.Message;
                if (b1 != null)
                {
                    AjouteDebug("compresseZip for " + filename+ " error="+b1); ;
                }
            }
        }

        /// <summary>
        /// Creates a "Last Minute Booking" event in calendarID that starts at the current minute
        /// and lasts at least min minutes. The end is rounded up to the next quarter hour. The room
        /// name goes into Location, and an insert failure is only logged.
        /// </summary>
        public void creeEvent(CalendarService service, string calendarID, string roomName, int min)
        {
            try
            {

                if (p.modeDebug)
                {
                    AjouteDebug("try to create event for room="+roomName+" calendarID=" + calendarID + " duration=" + min.ToString() + " min");

                }

                DateTime now = DateTime.Now;

                // Seconds are dropped from the start time. For example, 10:07:42 becomes 10:07:00,
                // which keeps the start and the rounded end on whole minutes.
                DateTime start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);

                now = start.AddMinutes(min);

                DateTime end = now;

                // The end is rounded up to a quarter hour. For example, a start of 10:07 with min
                // 60 gives 11:07, which falls in 1–15 and becomes 11:15. An end of 11:30 stays
                // 11:30.
                if (now.Minute == 0)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                }
                if (now.Minute > 0 && now.Minute <= 15)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 15, 0);
                }

                if (now.Minute > 15 && now.Minute <= 30)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 30, 0);
                }

                if (now.Minute > 30 && now.Minute <= 45)
                {
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 45, 0);

                }


                // Minutes 46–59 roll over to the next full hour. For example, 10:50 becomes 11:00,
                // and AddHours also carries across midnight into the next day.
                if (now.Minute > 45)
                {
                    now = now.AddHours(1);
                    end = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);

                }


                Event n = new Event();
                n.Summary = "Last Minute Booking";
                n.Location = roomName;
                n.Start = new EventDateTime();
                n.Start.DateTime = new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0);
                n.End = new EventDateTime();
                n.End.DateTime = new DateTime(end.Year, end.Month, end.Day, end.Hour, end.Minute, 0);

                // The insert is executed immediately. A null result is logged as a failure, while
                // an API error goes to the catch below.
                Event createdEvent1 = service.Events.Insert(n, calendarID).Execute();

                if (createdEvent1 == null)
                {
                    AjouteDebug("cannot create event for calendarID=" + calendarID);
                }
                else
                {

                    if (p.modeDebug)
                    {
                        AjouteDebug("event created for calendarID=" + calendarID);
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("start Time=" + start.ToLongTimeString());
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("end Time=" + end.ToLongTimeString());
                    }

                }

            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }


        /// <summary>
        /// Creates an event with the exact start and end given, with subject as its title and
        /// roomName as its Location. No rounding is applied here, unlike the minutes-based
        /// overload.
        /// </summary>
        public void creeEvent(CalendarService service, string calendarID, string roomName, DateTime startt, DateTime endt, string subject,int color,String author)
        {
            try
            {

                if (p.modeDebug)
                {
                    AjouteDebug("try to create event for room=" + roomName + " calendarID=" + calendarID);

                }

                Event n = new Event();
                n.Summary = subject;
                // An empty author leaves the description unset. Otherwise the description reads
                // "reserved by " followed by the author.
                if (author != "")
                {
                    n.Description = "reserved by " + author;
                }

                n.Location = roomName;
                n.Start = new EventDateTime();
                n.Start.DateTime = startt;
                n.End = new EventDateTime();
                n.End.DateTime = endt;

                // A color of 0 leaves the calendar's default color. Any other value is sent as its
                // decimal text, for example 5 becomes "5".
                if (color != 0)
                {
                    n.ColorId = color.ToString();
                }
                Event createdEvent1 = service.Events.Insert(n, calendarID).Execute();

                if (createdEvent1 == null)
                {
                    AjouteDebug("cannot create event for calendarID=" + calendarID);
                }
                else
                {
                    if (p.modeDebug)
                    {
                        AjouteDebug("event created for calendarID=" + calendarID);
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("start Time=" + startt.ToLongTimeString());
                    }
                    if (p.modeDebug)
                    {
                        AjouteDebug("end Time=" + endt.ToLongTimeString());
                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }

        }




        /// <summary>
        /// Extends event eventID's end by min minutes and rounds it up to a quarter hour, then
        /// saves it. When p.modeSpecialPost is set and the new end is within five minutes of the
        /// start, the event is deleted instead. Events whose end has no DateTime, such as all-day
        /// events, are left untouched.
        /// </summary>
        public void modifieEvent(CalendarService service, string calendarID, string eventID, int min)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to modify event for calendarID=" + calendarID + " eventId="+eventID+" duration=" + min.ToString() + " min");

                }

                Event eventConcerned = service.Events.Get(calendarID, eventID).Execute();
                if (eventConcerned == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                    return;
                }

                if (eventConcerned.End.DateTime != null)
                {
                    DateTime end;

                    end = eventConcerned.End.DateTime.Value;
                    end = end.AddMinutes(min);
                    
                    DateTime endf = end;

                    // The rounding matches creeEvent. For example, an end of 14:20 plus 10 gives
                    // 14:30, which stays. An end of 14:31 becomes 14:45, and 14:50 becomes 15:00.
                    // Seconds are dropped, so 14:00:30 ends at 14:00.
                    if (end.Minute == 0)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);
                    }
                    if (end.Minute > 0 && end.Minute <= 15)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 15, 0);
                    }

                    if (end.Minute > 15 && end.Minute <= 30)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 30, 0);
                    }

                    if (end.Minute > 30 && end.Minute <= 45)
                    {
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 45, 0);

                    }


                    if (end.Minute > 45)
                    {
                        end = end.AddHours(1);
                        endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);

                    }

                    eventConcerned.End.DateTime = new DateTime(endf.Year, endf.Month, endf.Day, endf.Hour, endf.Minute, 0);

                    // In this mode, the distance between start and the new end is taken as an
                    // absolute number of seconds. A start of 10:00 with an end of 10:04 gives 240
                    // seconds, which is at most 300, so the event is deleted rather than updated.
                    if (p.modeSpecialPost)
                    {
                        DateTime end9 = eventConcerned.End.DateTime.Value;

                        endf = eventConcerned.Start.DateTime.Value;

                        TimeSpan k = end9.Subtract(endf);
                        int tps = (int)k.TotalSeconds;
                        if (tps < 0)
                        {
                            tps = -tps;
                        }
                        if (tps <= 5 * 60)
                        {
                            service.Events.Delete(calendarID, eventID).Execute(); ;

                        }
                        else
                        {
                            Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                        }
                    }
                    else
                    {
                        Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                    }

                    
                }


            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }

        /// <summary>
        /// Extends eventID's end by min minutes and then rounds it up to a multiple of arrondi
        /// minutes before saving. The same five-minute delete rule under p.modeSpecialPost applies.
        /// </summary>
        public void modifieEvent(CalendarService service, string calendarID, string eventID, int min, int arrondi)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to modify event for calendarID=" + calendarID + " eventId=" + eventID + " duration=" + min.ToString() + " min arrondi="+arrondi.ToString());

                }

                Event eventConcerned = service.Events.Get(calendarID, eventID).Execute();
                if (eventConcerned == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                    return;
                }

                if (eventConcerned.End.DateTime != null)
                {
                    DateTime end;

                    end = eventConcerned.End.DateTime.Value;
                    end = end.AddMinutes(min);

                    DateTime endf = end;

                    // With arrondi 0 no rounding happens, and the shifted end is kept apart from
                    // its seconds being dropped when it is written back.
                    if (arrondi != 0)
                    {


                        // An arrondi of 15 uses the same quarter-hour table as the other
                        // modifieEvent overload.
                        if (arrondi == 15)
                        {
                            if (end.Minute == 0)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);
                            }
                            if (end.Minute > 0 && end.Minute <= 15)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 15, 0);
                            }

                            if (end.Minute > 15 && end.Minute <= 30)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 30, 0);
                            }

                            if (end.Minute > 30 && end.Minute <= 45)
                            {
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 45, 0);

                            }


                            if (end.Minute > 45)
                            {
                                end = end.AddHours(1);
                                endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);

                            }
                        }
                        else
                        {
                            int mn = end.Minute;

                            // Integer division rounds the minute up to the next multiple of
                            // arrondi. For example, with arrondi 10, a minute of 23 gives
                            // (23+9)/10 = 3, and 3×10 = 30. A minute that is already a multiple,
                            // such as 20, stays 20.
                            mn = (end.Minute + arrondi - 1) / arrondi;
                            mn *= arrondi;
                            // A result of 60 or more moves into the next hour. For example, with
                            // arrondi 10, minute 55 gives 60, which becomes hour+1 and minute 0,
                            // so 14:55 ends at 15:00.
                            if (mn >= 60)
                            {
                                end = end.AddHours(1);
                                mn -= 60;
                            }
                            endf = new DateTime(end.Year, end.Month, end.Day, end.Hour, mn, 0);
                        }
                    }

                    eventConcerned.End.DateTime = new DateTime(endf.Year, endf.Month, endf.Day, endf.Hour, endf.Minute, 0);

                    // The same rule as the quarter-hour overload applies: a resulting duration of
                    // 300 seconds or less, in either direction, deletes the event instead of
                    // updating it.
                    if (p.modeSpecialPost)
                    {
                        DateTime end9 = eventConcerned.End.DateTime.Value;

                        endf = eventConcerned.Start.DateTime.Value;

                        TimeSpan k = end9.Subtract(endf);
                        int tps = (int)k.TotalSeconds;
                        if (tps < 0)
                        {
                            tps = -tps;
                        }
                        if (tps <= 5 * 60)
                        {
                            service.Events.Delete(calendarID, eventID).Execute(); ;

                        }
                        else
                        {
                            Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                        }
                    }
                    else
                    {
                        Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                    }
                }


            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }

        /// <summary>
        /// Cuts event eventID short so that it ends one minute before now, truncated to the minute.
        /// The end is never set earlier than the event's start. Events whose end has no DateTime
        /// are left as they are.
        /// </summary>
        public void endEvent(CalendarService service, string calendarID, string eventID)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to end event for calendarID=" + calendarID + " eventId=" + eventID);

                }

                Event eventConcerned = service.Events.Get(calendarID, eventID).Execute();
                if (eventConcerned == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                    return;
                }

                if (eventConcerned.End.DateTime != null)
                {
                    DateTime end;

                    // Subtracting a minute keeps the end before the current minute. For example,
                    // now 10:30:45 gives an end of 10:29:00 once the seconds are dropped.
                    end = DateTime.Now;
                    end = end.AddMinutes(-1);

                    // For an event that has not started yet, the end is set to its start, which
                    // makes the event zero-length.
                    if (eventConcerned.Start.DateTime > end)
                    {
                        end = eventConcerned.Start.DateTime.Value;
                    }
                    eventConcerned.End.DateTime = new DateTime(end.Year, end.Month, end.Day, end.Hour, end.Minute, 0);

                    // A zero-length or very short result, within 300 seconds of the start, deletes
                    // the event in this mode. Otherwise the shortened event is saved.
                    if (p.modeSpecialPost)
                    {
                        DateTime end9 = eventConcerned.End.DateTime.Value;

                        DateTime end8 = eventConcerned.Start.DateTime.Value;

                        TimeSpan k = end9.Subtract(end8);
                        int tps = (int)k.TotalSeconds;
                        if (tps < 0)
                        {
                            tps = -tps;
                        }
                        if (tps <= 5 * 60)
                        {
                            service.Events.Delete(calendarID, eventID).Execute(); ;

                        }
                        else
                        {
                            Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                        }
                    }
                    else
                    {
                        Event updatedEvent = service.Events.Update(eventConcerned, calendarID, eventID).Execute();
                    }




                }


            }
            catch (Exception e)
            {

                AjouteDebug("endEvent Exception: " + e.Message);

            }

        }


        /// <summary>
        /// Deletes eventID from calendarID and logs the outcome. A null result, a non-empty result
        /// and an empty result are each logged differently, and exceptions are only logged.
        /// </summary>
        public void deleteEvent(CalendarService service, string calendarID, string eventID)
        {
            try
            {
                if (p.modeDebug)
                {
                    AjouteDebug("try to delete event for calendarID=" + calendarID + " eventId=" + eventID);

                }

                string r = service.Events.Delete(calendarID, eventID).Execute();

                if (r == null)
                {
                    AjouteDebug("Delete return null");
                }
                else
                {
                    if (r != "")
                    {
                        AjouteDebug("must be an error=" + r);
                    }
                    else
                    {
                        if (p.modeDebug)
                        {
                            AjouteDebug("succeeded");
                        }
                    }
                }

            }
            catch (Exception e)
            {

                AjouteDebug("creeEvent Exception: " + e.Message);

            }

        }



        /// <summary>
        /// Runs the job records in gpl that belong to configuration idBElt and room roomName.
        /// command1 holds the configuration id, command2 the room name and command3 the action
        /// code, and the remaining fields are arguments for that action. Each record is handled in
        /// its own try, so a failing job is logged and the next one still runs.
        /// </summary>
        public void gereJobs(int idBElt,string roomName,string calendarID,CalendarService service, List<GeneralParams> gpl)
        {


            try
            {
                // A null or empty job list does nothing.
                if (gpl == null)
                {
                    return;
                }
                if (gpl.Count == 0)
                {
                    return;
                }


                for (int k = 0; k < gpl.Count; k++)
                {
                    GeneralParams gp = gpl[k];
                    if (gp != null)
                    {
                        int i = 0;
                        try
                        {
                            // An unparseable command1 leaves i at 0. Such a record therefore
                            // counts as matching when idBElt is 0.
                            i = Int32.Parse(gp.command1);
                        }
                        catch
                        {
                        }

                        if (p.modeDebug)
                        {
                            AjouteDebug("configID: " + i.ToString() + " idBElt:"+idBElt.ToString());
                        }

                        if (i == idBElt) // same config
                        {

                            if (p.modeDebug)
                            {
                                AjouteDebug("same configID roomName="+roomName+" compare to "+ gp.command2);
                            }

                            // The room name must match exactly, including case, for the job to
                            // run.
                            if (gp.command2 == roomName)
                            {
                                if (p.modeDebug)
                                {
                                    AjouteDebug("same roomName");
                                }

                                if (p.modeDebug)
                                {
                                    AjouteDebug("com=: "+gp.command3);
                                }

                                int com = 0;

                                try
                                {
                                    // An unparseable command3 leaves com at 0. No case handles 0,
                                    // so the record is skipped silently.
                                    com = Int32.Parse(gp.command3);
                                }
                                catch
                                {
                                }

                                try
                                {
                                    switch (com)
                                    {
                                        case 1: // create Event Last Minute Booking for x min
                                            {
                                                AjouteDebug1("room:" + roomName + " must add a Last Minute Booking event");

                                                // Code 1 takes its duration from command4. If
                                                // command4 does not parse, the booking lasts 60
                                                // minutes before quarter-hour rounding.
                                                int mn = 60;

                                                try
                                                {
                                                    mn = Int32.Parse(gp.command4);
                                                }
                                                catch
                                                {

                                                }

                                                creeEvent(service, calendarID, gp.command2, mn);

                                                break;
                                            }

                                        case 2: // add x min for appointment ID
                                            {

                                                AjouteDebug1("room:" + roomName + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4);

                                                // Code 2 reads the event id from command4 and the
                                                // minutes from command5, defaulting to 60 when
                                                // command5 does not parse.
                                                int mn = 60;

                                                try
                                                {
                                                    mn = Int32.Parse(gp.command5);
                                                }
                                                catch
                                                {

                                                }

                                                modifieEvent(service, calendarID, gp.command4, mn);

                                                break;
                                            }

                                        case 3: // end appointment ID
                                            {
                                                AjouteDebug1("room:" + roomName + " must end event ID=" + gp.command4);
                                                // Code 3 ends the event in command4 at the current
                                                // time, as described in endEvent.
                                                endEvent(service, calendarID, gp.command4);
                                                break;
                                            }

                                        case 4: // delete appointment ID
                                            {
                                                AjouteDebug1("room:" + roomName + " must delete event ID=" + gp.command4);
                                                // Code 4 deletes the event whose id is in command4.
                                                deleteEvent(service, calendarID, gp.command4);
                                                break;
                                            }
                                        case 5: // 5|datedeb|dateEND|subject¤author
                                            {
                                                CultureInfo culture = new CultureInfo("fr-FR");
                                                // Dates must match "dd/MM/yyyy HH:mm" exactly, as
                                                // day/month/year with 24-hour time. ParseExact
                                                // throws on any other format, and the per-record
                                                // catch below logs the error and skips the job.
                                                DateTime dateDeb = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", culture);
                                                DateTime dateEnd = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", culture);

                                                string subject = "";
                                                string author = "";

                                                // command6 is split at the first ¤ into subject and
                                                // author. For example, "Team sync¤Admin" gives
                                                // subject "Team sync" and author "Admin". Without ¤,
                                                // the whole text is the subject and the author stays
                                                // empty.
                                                int p1 = gp.command6.IndexOf('¤');
                                                if (p1!=-1)
                                                {
                                                    author= gp.command6.Substring(p1 + 1);
                                                    subject = gp.command6.Substring(0, p1);
                                                }
                                                else
                                                {
                                                    subject = gp.command6;
                                                }

                                                // The event is created with no color (0), so the
                                                // calendar default applies.
                                                creeEvent(service, calendarID, gp.command2, dateDeb, dateEnd, subject,0,author);
                                                AjouteDebug1("room:" + roomName + " must create a full event: startDate="+ gp.command4 + " enddate=" + gp.command5 + " name="+ subject);

                                                break;
                                            }
                                        case 6: // delay + durée
                                            {

                                                AjouteDebug1("room:" + roomName + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4+" arrondi="+gp.command6);

                                                int mn = 60;

                                                try
                                                {
                                                    mn = Int32.Parse(gp.command5);
                                                }
                                                catch
                                                {

                                                }

                                                // Code 6 takes its rounding step from command6. An
                                                // unparseable value gives 0, which means the end is
                                                // extended by command5 minutes without rounding.
                                                int aa = 0;

                                                try
                                                {
                                                    aa = Int32.Parse(gp.command6);
                                                }
                                                catch
                                                {

                                                }

                                                modifieEvent(service, calendarID, gp.command4, mn, aa);
                                                break;
                                            }
                                    }
                                }
                                catch (Exception e1)
                                {
                                    if (e1.Message != null)
                                    {
                                        AjouteDebug("gereJobs error1: " + e1.Message);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                string err = e.Message;


                if (err != null)
                {
                    AjouteDebug("gereJobs error: " + err);
                }


            }

        }

        /// <summary>
        /// Downloads a Drive file to misc\temp\googleDrive under TVToolsDir, named after the file
        /// id plus the extension of its original name. It returns the matching TELREVEXCloud path.
        /// The download is skipped when the local copy's write time already equals the file's
        /// ModifiedDate. A null file returns an empty string.
        /// </summary>
        public string downloadFileMain(Google.Apis.Drive.v2.DriveService _service,Google.Apis.Drive.v2.Data.File file)
        {

            string realPath="";
            string localPath = "";

            try
            {

                if (file != null)
                {
                    string filename = file.OriginalFilename;

                    string ext = Path.GetExtension(filename); ;

                    localPath = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\temp\\googleDrive\\" + file.Id+ ext;

                    // realPath is set before the download is attempted, so the cloud path is
                    // returned even when the download then throws.
                    realPath = "TELREVEXCloud:Medias/misc/temp/googleDrive/" + file.Id + ext;

                    AjouteDebug("downloadFileMain must download " + localPath+" to " + realPath);

                    bool download = true;

                    // Without a ModifiedDate the cache check is skipped, and the file is
                    // downloaded on every call.
                    DateTime? dde = file.ModifiedDate;

                    if (dde != null)
                    { 
                        if (File.Exists(localPath))
                        { 
                            FileInfo fi = new FileInfo(localPath);

                            // An exact match between the local write time and the remote modified
                            // time is taken to mean that the copy is up to date.
                            if (fi.LastWriteTime == dde)
                            {
                                download = false;
                                AjouteDebug("downloadFileMain same date, do not download");
                            }
                        }
                    }

                    if (download)
                    {
                        // The directories for localPath are created first so that downloadFile can
                        // write into them.
                        myTELREVEXHelper.creeTousDirectory(localPath);
                        downloadFile(_service, file, localPath);


                        if (dde != null)
                        {
                            if (File.Exists(localPath))
                            {
                                FileInfo fi = new FileInfo(localPath);
                                // Stamping the downloaded file with the remote ModifiedDate is
                                // what lets the comparison above skip the download on the next
                                // call.
                                fi.LastWriteTime = dde.Value;
                            } 
                        }
                    }
                }

            }

            catch (Exception e)
            {
                AjouteDebug("downloadFileMain Exception: " + e.Message);
            }
            return realPath;
        }



    }
}
