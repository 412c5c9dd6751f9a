/*
 * Reads a room's calendar events from the Google Calendar API for a date window, runs queued
 * booking jobs that create, extend, end or delete calendar events, and downloads Drive files and
 * calendar attachments into a local temp folder. chercheStatsG authorizes through a token store
 * built from the booking element's url, finds the calendar whose title equals the room name and
 * hands each event in the window to retrieveElement together with a Drive service. gereJobs reads
 * GeneralParams entries, keeps those whose config id and room name match, and sends each to the
 * creeEvent, modifieEvent, endEvent, deleteEvent or ajouteConfirmation method chosen by its
 * command code. The Drive helpers skip a download when the local file's last-write time already
 * equals the Drive modified date, and then stamp that date onto the file so the next call can skip
 * it. zipFiles packs the misc\booking folder with an external archiver process and then writes a
 * tick-count marker file.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Globalization;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Download;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using System.IO;
using System.Threading;
using QuaviZo.Helper;
using System.Diagnostics;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        #region retreive
        
        /// <summary>
        /// Resets r.tvtr, and updates r.calendarId when the matching calendar's id differs, before
        /// asking the calendar for events. It returns the empty string on every path and logs
        /// failures instead of throwing. The window runs from startDate to startDate plus nbJours
        /// days. For example, startDate at midnight and nbJours 7 give a window that ends at
        /// midnight seven days later.
        /// </summary>
        public string chercheStatsG(TELREVEXBookingElt Be, Batiment bat, Room r, DateTime startDate, int nbJours)
        {
            string resultat = "";
            int nbEvents = 0;

            // Two try levels are used. The inner one logs API failures and still reaches the
            // closing debug lines. The outer one catches anything thrown by that logging,
            // including an exception raised while building the message text.
            try
            {
                try
                {
                    // Without a url there is no token source for the authorization broker, so the
                    // method returns before any network call.
                    if (Be.url == null || Be.url == "") return "";

                    AjouteDebug("chercheStatsG for bat: " + bat.name + " for romm:" + r.name);

                    List<string> lst = new List<string>();
                    DateTime dtMin = startDate;
                    int nbJoursMax = nbJours;
                    DateTime dtMax = dtMin.AddDays(nbJoursMax);
                    DateTime dtMax2 = dtMin.AddDays(nbJoursMax);

                    // The room's event list is replaced rather than cleared, so each call starts
                    // from a new empty list.
                    r.tvtr = new List<TELREVEXRoomEvent>();

                    // The storage is wrapped in a SavedDataStore and passed as the broker's data
                    // store, so the OAuth token for the "user" key is read and saved through it
                    // rather than through the default file store.
                    StoredResponse storage = new StoredResponse(Be.url);

                    // .Result blocks the calling thread until authorization finishes. If the store
                    // holds no usable token, the broker may start the interactive browser flow.
                    UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                                                 new ClientSecrets
                                                 {
                                                     ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",
                                                     ClientSecret = "YOUR_CLIENT_SECRET"
                                                 },
                                                 new[] { CalendarService.Scope.Calendar },
                                                 "user",
                                                 CancellationToken.None,
                                                 new SavedDataStore(storage)).Result;

                    // The Drive service shares the calendar credential. Here it is only passed on
                    // to retrieveElement.
                    var service1 = new DriveService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Drive API Sample",
                    });

                    var service = new CalendarService(new BaseClientService.Initializer()
                    {
                        HttpClientInitializer = credential,
                        ApplicationName = "Calendar API Sample",
                    });
                    // Every debug line guarded by p.modeDebug is verbose tracing. Lines without
                    // that guard are always logged.
                    if (p.modeDebug) AjouteDebug("service created");

                    // A single list request is made and no page token is followed, so only the
                    // calendars in the first returned page are searched.
                    CalendarList CalendarListResult = service.CalendarList.List().Execute();

                    IList<CalendarListEntry> CalendarListEntries = CalendarListResult.Items;

                    if (CalendarListEntries != null && CalendarListEntries.Count > 0)
                    {
                        if (p.modeDebug) AjouteDebug("Calendars Count for this account: " + CalendarListEntries.Count);

                        int i = 0;
                        for (i = 0; i < CalendarListEntries.Count; i++)
                        {
                            CalendarListEntry calendarListEntry = CalendarListEntries[i];

                            // The calendar is chosen by comparing its display title (Summary) with
                            // the room name. The break below means the first calendar with that
                            // title wins.
                            if (r.name == calendarListEntry.Summary)
                            {
                                // The id is cached on the room so later calls, such as the event
                                // jobs in gereJobs, can address this calendar directly.
                                if (r.calendarId != calendarListEntry.Id)
                                {
                                    r.calendarId = calendarListEntry.Id;
                                }
                                if (p.modeDebug) AjouteDebug(calendarListEntry.Summary + ": Must retreive Items for this Calendar");
                                if (p.modeDebug) AjouteDebug("calendarID:" + calendarListEntry.Id);

                                EventsResource.ListRequest cal = service.Events.List(calendarListEntry.Id);
                                if (cal != null)
                                {
                                    // TimeMin and TimeMax keep the events that overlap the window.
                                    // SingleEvents expands recurring events into individual
                                    // instances, which the Calendar API requires before results
                                    // can be ordered by start time.
                                    cal.TimeMin = dtMin;
                                    cal.TimeMax = dtMax;
                                    cal.SingleEvents = true;
                                    cal.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;
                                    // p.maxEvents caps the number of events in the single returned
                                    // page. Events beyond that cap are not requested, because no
                                    // next page is fetched.
                                    cal.MaxResults = p.maxEvents;

                                    Google.Apis.Calendar.v3.Data.Events events = cal.Execute();

                                    foreach (Google.Apis.Calendar.v3.Data.Event ev in events.Items)
                                    {
                                        retrieveElement(ev, r, service1, null, null, lst, dtMin, dtMax, dtMax2);
                                    }
                                }

                                // Leaving at the first match keeps i below Count. The check after
                                // the loop relies on this to tell a match from no match.
                                break;
                            }
                        }
                        // i reaches Count only when the loop ran to its end without finding a
                        // calendar titled like the room.
                        if (i >= CalendarListEntries.Count)
                        {
                            if (p.modeDebug) AjouteDebug(r.name + ": do not retreive Items for this Calendar");
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("chercheStatsG Exception: " + e.Message);
                }
                AjouteDebug("fin de chercheStatsG nombre d'events:" + nbEvents);
                if (p.modeDebug) AjouteDebug("");
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("chercheStatsG for bat: " + bat.name + " for romm:" + r.name + " error=" + ex.Message);
            }
            return resultat;
        }
        #endregion

        /// <summary>
        /// The folder is archived first. The ticks file is written only after compresseZip has
        /// returned, which happens once the archiver exits or is killed. The file holds
        /// DateTime.Now.Ticks, the count of 100-nanosecond intervals since year 1, which acts as a
        /// save marker.
        /// </summary>
        public void zipFiles()
        {
            compresseZip(myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking.zip", myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking");

            // StreamWriter with only a path overwrites any existing bfiles.txt rather than
            // appending to it.
            StreamWriter sw = new StreamWriter(myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\bfiles.txt");
            sw.Write(DateTime.Now.Ticks);
            sw.Flush();
            sw.Close();
            sw.Dispose();

            AjouteDebug("XMLs saved.");
        }

        /// <summary>
        /// Starts the archiver with the add command and zip format for sourceDir into filename. It
        /// then waits for the process without reading its output. Every exception, including a
        /// failure to start the executable, is logged and swallowed, so the caller cannot tell
        /// success from failure.
        /// </summary>
        public void compresseZip(string filename, string sourceDir)
        {
            try
            {
                AjouteDebug("compresseZip start");

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "7za.exe";
                // Both paths are wrapped in double quotes so paths containing spaces stay single
                // arguments.
                psi.Arguments = "a -tzip \"" + filename + "\" \"" + sourceDir + "\"";
                psi.WorkingDirectory = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc";

                Process process = null;
                process = Process.Start(psi);

                // A short pause is taken before the first exit check.
                Thread.Sleep(200);

                if (process != null)
                {
                    // The process is polled once per second for up to 300 checks, about five
                    // minutes in total, and the loop breaks as soon as it has exited.
                    for (int i = 0; i < 300; i++)
                    {
                        if (process.HasExited)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                }
                if (process != null)
                {
                    // A process still running after the polling window is killed, so this method
                    // never waits longer than that window.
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
                if (e.Message != null) AjouteDebug("compresseZip for " + filename + " error=" + e.Message);
            }
        }

        /// <summary>
        /// Books the room from the current minute, with seconds dropped, until now plus min
        /// minutes, rounded up to the next quarter hour. Example: at 10:07:42 with min 60, the
        /// start is 10:07 and 11:07 rounds to an end of 11:15. At 14:52 with min 0, the minute 52
        /// is past 45, so the end becomes 15:00.
        /// </summary>
        public void creeEvent(CalendarService service, string calendarID, string roomName, int min)
        {
            try
            {
                if (p.modeDebug) AjouteDebug("try to create event for room=" + roomName +
                    " calendarID=" + calendarID + " duration=" + min + " min");

                // modifie pour etre a la minute juste au dessus
                DateTime nowd = DateTime.Now;
                // Seconds and sub-seconds are cut so the start falls on a whole minute. The same
                // value is reused later as the event start.
                DateTime nowd0 = new DateTime(nowd.Year, nowd.Month, nowd.Day, nowd.Hour, nowd.Minute, 0);

                nowd = nowd0.AddMinutes(min);
                DateTime endt = nowd;
                // Minute 0 keeps its hour. Minutes 1–15, 16–30 and 31–45 map to :15, :30 and :45.
                if (nowd.Minute == 0)
                {
                    endt = new DateTime(nowd.Year, nowd.Month, nowd.Day, nowd.Hour, 0, 0);
                }
                if (nowd.Minute > 0 && nowd.Minute <= 15)
                {
                    endt = new DateTime(nowd.Year, nowd.Month, nowd.Day, nowd.Hour, 15, 0);
                }
                if (nowd.Minute > 15 && nowd.Minute <= 30)
                {
                    endt = new DateTime(nowd.Year, nowd.Month, nowd.Day, nowd.Hour, 30, 0);
                }
                if (nowd.Minute > 30 && nowd.Minute <= 45)
                {
                    endt = new DateTime(nowd.Year, nowd.Month, nowd.Day, nowd.Hour, 45, 0);
                }
                // Past :45 the hour is advanced first and the minute set to 0. AddHours carries
                // across days, so 23:50 becomes 00:00 on the next day.
                if (nowd.Minute > 45)
                {
                    nowd = nowd.AddHours(1);
                    endt = new DateTime(nowd.Year, nowd.Month, nowd.Day, nowd.Hour, 0, 0);
                }
                var newEvent = new Google.Apis.Calendar.v3.Data.Event()
                {
                    Summary = "Last Minute Booking",
                    Location = roomName,
                    Start = new EventDateTime()
                    {
                        DateTime = new DateTime(nowd0.Year, nowd0.Month, nowd0.Day, nowd0.Hour, nowd0.Minute, 0),
                    },
                    End = new EventDateTime()
                    {
                        DateTime = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, endt.Minute, 0),
                    }
                };
                // Insert(...).Execute() sends the request synchronously and returns the created
                // event. API errors surface as exceptions and reach the catch below.
                Google.Apis.Calendar.v3.Data.Event _event = service.Events.Insert(newEvent, calendarID).Execute();
                if (_event == null)
                {
                    AjouteDebug("cannot create event for calendarID=" + calendarID);
                }
                else
                {
                    if (p.modeDebug) AjouteDebug("event created for calendarID=" + calendarID);

                    if (p.modeDebug) AjouteDebug("start Time=" + nowd0.ToLongTimeString());
                    if (p.modeDebug) AjouteDebug("end Time=" + endt.ToLongTimeString());
                }
            }
            catch (Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Creates an event with the exact start and end given; unlike the minute-based overload,
        /// nothing is rounded. The room name is stored as the location.
        /// </summary>
        public void creeEvent(CalendarService service, string calendarID, string roomName, DateTime startt, DateTime endt, string subject, int color, string author)
        {
            try
            {
                if (p.modeDebug) AjouteDebug("try to create event for room=" + roomName +
                    " calendarID=" + calendarID);
                var newEvent = new Google.Apis.Calendar.v3.Data.Event()
                {
                    Summary = subject,

                    Location = roomName,
                    Start = new EventDateTime()
                    {
                        DateTime = startt
                    },
                    End = new EventDateTime()
                    {
                        DateTime = endt
                    }
                };
                // The description is set only for a non-empty author, giving text of the form
                // "reserved by <author>".
                if (author != "") newEvent.Description = "reserved by " + author;

                // A color of 0 leaves the calendar's default color. Any other value is sent as its
                // decimal string as the event's color id.
                if (color != 0) newEvent.ColorId = color.ToString();

                Google.Apis.Calendar.v3.Data.Event _event = service.Events.Insert(newEvent, calendarID).Execute();
                if (_event == null)
                {
                    AjouteDebug("cannot create event for calendarID=" + calendarID);
                }
                else
                {
                    if (p.modeDebug) AjouteDebug("event created for calendarID=" + calendarID);

                    if (p.modeDebug) AjouteDebug("start Time=" + startt.ToLongTimeString());
                    if (p.modeDebug) AjouteDebug("end Time=" + endt.ToLongTimeString());
                }
            }
            catch (Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Moves an event's end by min minutes, which may be negative, and rounds it up to the next
        /// quarter hour. It then writes the event back, or deletes it in modeSpecialPost when it
        /// would last five minutes or less. Example: an end at 11:00 with min 20 gives 11:20, which
        /// rounds to 11:30.
        /// </summary>
        public void modifieEvent(CalendarService service, string calendarID, string eventID, int min)
        {
            try
            {
                if (p.modeDebug) AjouteDebug("try to modify event for calendarID=" + calendarID +
                        " eventId=" + eventID + " duration=" + min + " min");

                EventsResource.GetRequest cal = service.Events.Get(calendarID, eventID);

                Google.Apis.Calendar.v3.Data.Event _event = cal.Execute();
                if (_event == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                }
                else
                {
                    // Only timed events are changed. An all-day event carries a Date instead of a
                    // DateTime, so it is left untouched.
                    if (_event.End.DateTime.HasValue)
                    {
                        DateTime endt = _event.End.DateTime.Value;

                        endt = endt.AddMinutes(min);

                        // arrondi a 15 prochaine minute
                        DateTime endt2 = endt;
                        if (endt.Minute == 0)
                        {
                            endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 0, 0);
                        }
                        if (endt.Minute > 0 && endt.Minute <= 15)
                        {
                            endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 15, 0);
                        }
                        if (endt.Minute > 15 && endt.Minute <= 30)
                        {
                            endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 30, 0);
                        }
                        if (endt.Minute > 30 && endt.Minute <= 45)
                        {
                            endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 45, 0);
                        }
                        if (endt.Minute > 45)
                        {
                            endt = endt.AddHours(1);
                            endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 0, 0);
                        }

                        // Seconds are zeroed so the stored end sits on a whole minute.
                        _event.End.DateTime = new DateTime(endt2.Year, endt2.Month, endt2.Day, endt2.Hour, endt2.Minute, 0);
                        if (p.modeSpecialPost)
                        {
                            DateTime endt3 = _event.End.DateTime.Value;
                            DateTime startt3 = _event.Start.DateTime.Value;
                            TimeSpan diff = endt3.Subtract(startt3);
                            int secsd = (int)diff.TotalSeconds;
                            // The absolute value is taken, so an end that falls up to five minutes
                            // before the start also counts as short.
                            if (secsd < 0) secsd = -secsd;
                            // 300 seconds is five minutes. Example: start 10:12 and a new end of
                            // 10:15 give 180 seconds, so the event is deleted instead of updated.
                            if (secsd <= 300)
                            {
                                string s = service.Events.Delete(calendarID, eventID).Execute();
                            }
                            else
                            {
                                _event = service.Events.Update(_event, calendarID, eventID).Execute();
                            }
                        }
                        else
                        {
                            _event = service.Events.Update(_event, calendarID, eventID).Execute();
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
        /// Same as the other modifieEvent, except the rounding step is chosen by arrondi. A value
        /// of 15 uses the quarter-hour table. Any other non-zero value rounds up to the next
        /// multiple of arrondi minutes. A value of 0 keeps the shifted end and only drops its
        /// seconds.
        /// </summary>
        public void modifieEvent(CalendarService service, string calendarID, string eventID, int min, int arrondi)
        {
            try
            {
                if (p.modeDebug) AjouteDebug("try to modify event for calendarID=" + calendarID +
                        " eventId=" + eventID + " duration=" + min + " min" + " arrondi=" + arrondi);

                EventsResource.GetRequest cal = service.Events.Get(calendarID, eventID);

                Google.Apis.Calendar.v3.Data.Event _event = cal.Execute();
                if (_event == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                }
                else
                {
                    if (_event.End.DateTime.HasValue)
                    {
                        DateTime endt = _event.End.DateTime.Value;

                        endt = endt.AddMinutes(min);

                        DateTime endt2 = endt;

                        if (arrondi == 15)
                        {
                            if (endt.Minute == 0)
                            {
                                endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 0, 0);
                            }
                            if (endt.Minute > 0 && endt.Minute <= 15)
                            {
                                endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 15, 0);
                            }
                            if (endt.Minute > 15 && endt.Minute <= 30)
                            {
                                endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 30, 0);
                            }
                            if (endt.Minute > 30 && endt.Minute <= 45)
                            {
                                endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 45, 0);
                            }
                            if (endt.Minute > 45)
                            {
                                endt = endt.AddHours(1);
                                endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, 0, 0);
                            }
                        }
                        else if (arrondi != 0)
                        {
                            // Integer division gives a ceiling. Example: minute 37 with arrondi 10
                            // gives (37+9)/10 = 4, and 4 × 10 = 40. Minute 0 stays 0.
                            int minutes = ((endt.Minute + arrondi - 1) / arrondi) * arrondi;
                            // A result of 60 or more carries into the next hour. Example: minute
                            // 58 with arrondi 7 gives 63, which becomes the next hour at :03.
                            if (minutes >= 60)
                            {
                                endt = endt.AddHours(1);
                                minutes = minutes - 60;
                            }
                            endt2 = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, minutes, 0);

                        }
                        _event.End.DateTime = new DateTime(endt2.Year, endt2.Month, endt2.Day, endt2.Hour, endt2.Minute, 0);
                        if (p.modeSpecialPost)
                        {
                            DateTime endt3 = _event.End.DateTime.Value;
                            DateTime startt3 = _event.Start.DateTime.Value;
                            TimeSpan diff = endt3.Subtract(startt3);
                            int secsd = (int)diff.TotalSeconds;
                            if (secsd < 0) secsd = -secsd;
                            if (secsd <= 300)
                            {
                                string s = service.Events.Delete(calendarID, eventID).Execute();
                            }
                            else
                            {
                                _event = service.Events.Update(_event, calendarID, eventID).Execute();
                            }
                        }
                        else
                        {
                            _event = service.Events.Update(_event, calendarID, eventID).Execute();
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
        /// Sets the event's end to one minute before now, truncated to the minute, but never
        /// earlier than the event's start. Example: with a start of 10:00 and now 10:32:40, the end
        /// becomes 10:31.
        /// </summary>
        public void endEvent(CalendarService service, string calendarID, string eventID)
        {
            try
            {
                if (p.modeDebug) AjouteDebug("try to end event for calendarID=" + calendarID +
                        " eventId=" + eventID);

                EventsResource.GetRequest cal = service.Events.Get(calendarID, eventID);

                Google.Apis.Calendar.v3.Data.Event _event = cal.Execute();
                if (_event == null)
                {
                    AjouteDebug("There is no event stored in the calendar with that id");
                }
                else
                {
                    if (_event.End.DateTime != null)
                    {
                        DateTime endt = DateTime.Now;
                        endt = endt.AddMinutes(-1);
                        // For an event that has not started yet, the end is pulled back to its
                        // start, giving a zero-length event. In modeSpecialPost that zero length
                        // falls under the five-minute rule and the event is deleted.
                        if (_event.Start.DateTime > endt) endt = _event.Start.DateTime.Value;

                        _event.End.DateTime = new DateTime(endt.Year, endt.Month, endt.Day, endt.Hour, endt.Minute, 0);

                        if (p.modeSpecialPost)
                        {
                            DateTime endt3 = _event.End.DateTime.Value;
                            DateTime startt3 = _event.Start.DateTime.Value;
                            TimeSpan diff = endt3.Subtract(startt3);
                            int secsd = (int)diff.TotalSeconds;
                            if (secsd < 0) secsd = -secsd;
                            if (secsd <= 300)
                            {
                                string s = service.Events.Delete(calendarID, eventID).Execute();
                            }
                            else
                            {
                                _event = service.Events.Update(_event, calendarID, eventID).Execute();
                            }
                        }
                        else
                        {
                            _event = service.Events.Update(_event, calendarID, eventID).Execute();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("endEvent Exception: " + e.Message);
            }
        }

        public void deleteEvent(CalendarService service, string calendarID, string eventID)
        {
            try
            {
                if (p.modeDebug) AjouteDebug("try to delete event for calendarID=" + calendarID +
                        " eventId=" + eventID);

                // The code reads the returned string as follows: null is logged, any non-empty
                // text is logged as an error, and the empty string is taken as success.
                string s = service.Events.Delete(calendarID, eventID).Execute();
                if (s == null)
                {
                    AjouteDebug("Delete return null");
                }
                else
                {
                    if (s != "") AjouteDebug("must be an error=" + s);
                    else
                    {
                        if (p.modeDebug) AjouteDebug("succeeded");
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Runs each queued job whose command1, parsed as an int, equals idBElt and whose command2
        /// equals roomName. command3 selects the action. Text that does not parse leaves 0, and
        /// code 0 matches no case, so such a job does nothing. Each job's action has its own
        /// try/catch, so a failing job is logged and the loop goes on to the next one.
        /// </summary>
        public void gereJobs(int idBElt, string roomName, string calendarID, CalendarService service, List<GeneralParams> gpl)
        {
            try
            {
                if (gpl == null || gpl.Count == 0) return;

                for (int i = 0; i < gpl.Count; i++)
                {
                    GeneralParams gp = gpl[i];
                    if (gp != null)
                    {
                        int configID = 0;
                        try
                        {
                            // An unparsable config id stays 0, so such an entry can only match an
                            // idBElt of 0.
                            configID = int.Parse(gp.command1);
                        }
                        catch
                        {
                        }
                        if (p.modeDebug) AjouteDebug("configID: " + configID + " idBElt:" + idBElt);
                        if (configID == idBElt)
                        {
                            if (p.modeDebug) AjouteDebug("same configID roomName=" + roomName + " compare to " + gp.command2);
                            if (gp.command2 == roomName)
                            {
                                if (p.modeDebug) AjouteDebug("same roomName");

                                if (p.modeDebug) AjouteDebug("com=: " + gp.command3);
                                int com = 0;
                                try
                                {
                                    com = int.Parse(gp.command3);
                                }
                                catch
                                { }
                                try
                                {
                                    switch (com)
                                    {
                                        // Code 1 is a last-minute booking; command4 gives the
                                        // duration in minutes and defaults to 60.
                                        case 1:
                                            AjouteDebug1("room:" + roomName + " must add a Last Minute Booking event");

                                            int min = 60; //default value...
                                            try
                                            {
                                                min = int.Parse(gp.command4);
                                            }
                                            catch
                                            { }
                                            creeEvent(service, calendarID, gp.command2, min);
                                            break;
                                        // Code 2 moves the end of event command4 by command5
                                        // minutes (60 by default), rounded to a quarter hour.
                                        case 2:
                                            AjouteDebug1("room:" + roomName + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4);

                                            int min2 = 60; //default value...
                                            try
                                            {
                                                min2 = int.Parse(gp.command5);
                                            }
                                            catch
                                            { }
                                            modifieEvent(service, calendarID, gp.command4, min2);
                                            break;
                                        // Code 3 ends event command4 now; code 4 deletes it.
                                        case 3:
                                            AjouteDebug1("room:" + roomName + " must end event ID=" + gp.command4);
                                            endEvent(service, calendarID, gp.command4);
                                            break;
                                        case 4:
                                            AjouteDebug1("room:" + roomName + " must delete event ID=" + gp.command4);
                                            deleteEvent(service, calendarID, gp.command4);
                                            break;
                                        // Code 5 creates a full event from command4 and command5,
                                        // read as day/month/year with 24-hour time. The quotes
                                        // around the slashes make them literal separators, so the
                                        // culture's date separator does not matter. A mismatched
                                        // format throws FormatException, which the per-job catch
                                        // logs, skipping this job.
                                        case 5:
                                            CultureInfo fr = new CultureInfo("fr-FR");
                                            DateTime startt = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", fr);
                                            DateTime endt = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", fr);
                                            string subj;
                                            string author = "";
                                            // command6 holds the subject, optionally followed by
                                            // '¤' and the author's name. The text is split at the
                                            // first '¤'; without one, the whole text becomes the
                                            // subject and the author is left empty.
                                            int n = gp.command6.IndexOf('¤');
                                            if (n != -1)
                                            {
                                                author = gp.command6.Substring(n + 1);
                                                subj = gp.command6.Substring(0, n);
                                            }
                                            else
                                            {
                                                subj = gp.command6;
                                            }
                                            creeEvent(service, calendarID, gp.command2, startt, endt, subj, 0, author);

                                            AjouteDebug1("room:" + roomName + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + subj);

                                            break;
                                        // Code 6 works like code 2 but takes its rounding step
                                        // from command6. An unparsable value leaves 0, which means
                                        // no rounding.
                                        case 6:
                                            AjouteDebug1("room:" + roomName + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + " arrondi=" + gp.command6);

                                            int min3 = 60; //default value...
                                            try
                                            {
                                                min3 = int.Parse(gp.command5);
                                            }
                                            catch
                                            { }
                                            int arrondi = 0; //default value...
                                            try
                                            {
                                                arrondi = int.Parse(gp.command6);
                                            }
                                            catch
                                            { }
                                            modifieEvent(service, calendarID, gp.command4, min3, arrondi);
                                            break;
                                        // Code 7 hands the event reference in command4, with the
                                        // base directory, to ajouteConfirmation.
                                        case 7:
                                            ajouteConfirmation(idBElt, gp.command4, myTELREVEXHelper.TELREVEX.BraraLinDir);
                                            break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (e.Message != null) AjouteDebug("gereJobs error1: " + e.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("gereJobs error: " + e.Message);
            }
        }

        #region GoogleDrive
        /// <summary>
        /// Downloads a Drive file to misc\temp\googleDrive\&lt;id&gt;&lt;ext&gt; and returns the
        /// matching TELREVEXCloud path.
        /// </summary>
        public string downloadFileMain(DriveService _service, Google.Apis.Drive.v2.Data.File file)
        {
            // res is the local file path and res2 is the TELREVEXCloud path returned to the
            // caller. res2 stays empty only when file is null or something throws before it is
            // built. Once built, it is returned whatever downloadFile reports.
            string res = "";
            string res2 = "";
            try
            {
                if (file != null)
                {
                    String nomFichier = file.OriginalFilename;
                    string s = Path.GetExtension(nomFichier);

                    res = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\temp\\googleDrive\\" + file.Id + Path.GetExtension(nomFichier);
                    res2 = "TELREVEXCloud:Medias/misc/temp/googleDrive/" + file.Id + Path.GetExtension(nomFichier);
                    AjouteDebug("downloadFileMain must download " + res + " to " + res2);
                    bool mustDownload2 = true;
                    // A download is skipped only when Drive reports a modified date and the local
                    // file's last-write time equals it exactly.
                    if (file.ModifiedDate != null)
                    {
                        if (File.Exists(res))
                        {
                            FileInfo fi = new FileInfo(res);
                            if (fi.LastWriteTime == file.ModifiedDate.Value)
                            {
                                // same date, do not download
                                mustDownload2 = false;
                                AjouteDebug("downloadFileMain same date, do not download");
                            }
                        }
                    }
                    if (mustDownload2)
                    {
                        myTELREVEXHelper.creeTousDirectory(res);
                        downloadFile(_service, file, res);
                        // The Drive modified date is stamped onto the new local file. This is what
                        // lets the date check above skip the next download.
                        if (file.ModifiedDate != null)
                        {
                            if (File.Exists(res))
                            {
                                FileInfo fi = new FileInfo(res);
                                fi.LastWriteTime = file.ModifiedDate.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("downloadFileMain Exception: " + e.Message);
            }
            return res2;
        }
        /// <summary>
        /// Same date-gated download as downloadFileMain, but into a path the caller chooses and
        /// with logging through AjouteDebugGoogleSync. It returns true for any non-null file that
        /// gets through without an exception, even if downloadFile itself fails. It returns false
        /// for a null file or after an exception.
        /// </summary>
        public bool downloadFileMain2(DriveService _service, Google.Apis.Drive.v2.Data.File file, string res)
        {
            try
            {
                if (file != null)
                {
                    bool mustDownload2 = true;
                    if (file.ModifiedDate != null)
                    {
                        if (File.Exists(res))
                        {
                            FileInfo fi = new FileInfo(res);
                            if (fi.LastWriteTime == file.ModifiedDate.Value)
                            {
                                // same date, do not download
                                mustDownload2 = false;
                                AjouteDebugGoogleSync("downloadFileMain2 same date, do not download");
                            }
                        }
                    }
                    if (mustDownload2)
                    {
                        myTELREVEXHelper.creeTousDirectory(res);
                        downloadFile(_service, file, res);
                        if (file.ModifiedDate != null)
                        {
                            if (File.Exists(res))
                            {
                                FileInfo fi = new FileInfo(res);
                                fi.LastWriteTime = file.ModifiedDate.Value;
                            }
                        }
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                AjouteDebugGoogleSync("downloadFileMain2 Exception: " + e.Message);
            }
            return false;
        }
        /// <summary>Download a file</summary>

        /// <param name="_service">Drive API service instance.</param>
        /// <param name="_fileResource">Drive File instance.</param>

        /// <param name="_saveTo">location of where to save the file including the file name to save it as.</param>
        public bool downloadFile(DriveService _service, Google.Apis.Drive.v2.Data.File _fileResource, string _saveTo)
        {
            // A Drive file without a DownloadUrl has no content to fetch, so the method returns
            // false without touching the disk.
            if (!String.IsNullOrEmpty(_fileResource.DownloadUrl))
            {
                try
                {
                    // Going through the service's HttpClient sends the request with the service's
                    // credential. The whole body is buffered in memory, .Result blocks until it
                    // arrives, and WriteAllBytes then overwrites any existing file at _saveTo.
                    var x = _service.HttpClient.GetByteArrayAsync(_fileResource.DownloadUrl);

                    byte[] arrBytes = x.Result;

                    System.IO.File.WriteAllBytes(_saveTo, arrBytes);
                    AjouteDebug("downloadFile: ok");
                    return true;
                }
                catch (Exception e)
                {
                    AjouteDebug("downloadFile: an error occurred: " + e.Message);
                    return false;
                }
            }
            else
            {
                // The file doesn't have any content stored on Drive.
                AjouteDebug("downloadFile: The file doesn't have any content stored on Drive.");
                return false;
            }
        }
        /// <summary>
        /// Retrieve all files in this user's account that match the search query
        /// </summary>
        /// <param name="service">a Valid authenticated DriveService</param>
        /// <param name="search">Drive search query, or null for all files</param>
        /// <returns>List of Google.Apis.Drive.v2.Data.File resource representing the files in the account that match the search string.</returns>
        public List<Google.Apis.Drive.v2.Data.File> GetFiles(DriveService service, String search)
        {
            // Files found before an error are kept, so a failure part-way through paging returns a
            // partial list instead of throwing.
            List<Google.Apis.Drive.v2.Data.File> r = new List<Google.Apis.Drive.v2.Data.File>();
            try
            {
                FilesResource.ListRequest request = service.Files.List();
                // Each request asks for up to 1000 files per page. The loop follows NextPageToken
                // until the API stops returning one, or until a page has no Items.
                request.MaxResults = 1000;
                //https://developers.google.com/drive/v2/web/search-parameters?hl=fr
                if (search != null)
                {
                    request.Q = search;
                }
                FileList files = request.Execute();
                while (files.Items != null)
                {
                    foreach (Google.Apis.Drive.v2.Data.File file in files.Items)
                    {
                        r.Add(file);
                    }
                    if (files.NextPageToken == null)
                        break;

                    request.PageToken = files.NextPageToken;
                    files = request.Execute();
                }
            }
            catch (Exception e)
            {
                AjouteDebug("Google GetFiles error=" + e.Message);
            }
            return r;
        }

        /// <summary>
        /// Resolves a calendar attachment to a local copy and returns its TELREVEXCloud path, or ""
        /// when neither the Drive nor the public download works.
        /// </summary>
        public string downloadFileMainHead(DriveService service1, Google.Apis.Calendar.v3.Data.EventAttachment att)
        {
            string res = "";
            try
            {
                // mustRetreive switches to the public download link when the Drive API returns no
                // file or throws.
                bool mustRetreive = false;
                // first try with Google Drive...
                try
                {
                    var request2 = service1.Files.Get(att.FileId);
                    Google.Apis.Drive.v2.Data.File imageFile = request2.Execute();
                    if (imageFile == null)
                    {
                        // try another way
                        mustRetreive = true;
                    }
                    else
                    {
                        // downloadFileMain catches its own errors, so a failure inside it returns
                        // without setting mustRetreive and does not trigger the public-link
                        // fallback.
                        res = downloadFileMain(service1, imageFile);
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("downloadFileMainHead Exception1: " + e.Message);
                    mustRetreive = true;
                }
                if (mustRetreive)
                {
                    try
                    {
                        string urlP = "https://drive.google.com/uc?export=download&id=" + att.FileId;
                        string ext = "";
                        try
                        {
                            // The extension is taken from the title without its leading dot. When
                            // the title has none, the part of the MIME type after its last '/' is
                            // used instead, for example "image/png" becomes "png".
                            ext = Path.GetExtension(att.Title);
                        }
                        catch
                        { }
                        if (ext.StartsWith("."))
                        {
                            ext = ext.Substring(1);
                        }
                        else
                        {
                            try
                            {
                                ext = att.MimeType;
                            }
                            catch
                            { }
                            if (ext != "")
                            {
                                int j = ext.LastIndexOf('/');
                                if (j != -1)
                                {
                                    ext = ext.Substring(j + 1);
                                }
                            }
                        }

                        string suffix = "";
                        // A title containing "dispo_" or "logo_", in any letter case, adds "_"
                        // plus the title without its extension to the local name. Example: FileId
                        // X with title "logo_room.png" is saved as X_logo_room.png.
                        bool c = att.Title.IndexOf("dispo_", StringComparison.OrdinalIgnoreCase) >= 0;
                        if (c)
                        {
                            suffix = "_" + Path.GetFileNameWithoutExtension(att.Title);
                        }
                        c = att.Title.IndexOf("logo_", StringComparison.OrdinalIgnoreCase) >= 0;
                        if (c)
                        {
                            suffix = "_" + Path.GetFileNameWithoutExtension(att.Title);
                        }

                        string res2 = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\temp\\googleDrive\\" + att.FileId + suffix + "." + ext;
                        myTELREVEXHelper.TELREVEX.creeTousDirectory(res2);

                        // An existing file at this path is reused as is. Unlike the Drive route,
                        // there is no date check here, so a changed attachment is not fetched
                        // again under the same name.
                        if (File.Exists(res2))
                        {
                            // already downloaded
                        }
                        else
                        {
                            AjouteDebug("downloadFileMain must download " + urlP + " to " + res2);

                            Uri myUri = new Uri(urlP);

                            using (WebClient wc = new WebClient())
                            {
                                wc.DownloadFile(myUri, res2);
                            }
                        }

                        // The cloud path is set only after the file exists or was downloaded. An
                        // exception earlier in this block leaves res as the empty string.
                        res = "TELREVEXCloud:Medias/misc/temp/googleDrive/" + att.FileId + suffix + "." + ext;
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("Attachments Exception2: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("downloadFileMainHead Exception: " + e.Message);
            }

            return res;
        }
        #endregion //GoogleDrive
    }
}
