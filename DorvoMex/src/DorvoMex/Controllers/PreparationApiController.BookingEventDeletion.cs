/*
 * Serves booking operations for the preparation API: reading a room's upcoming calendar entries,
 * issuing a long-life token for a user, deleting a booking event, returning a room's stored XML
 * and checking building access. Every operation takes the per-request myViewBag, which carries the
 * caller (tvtUser), the booking configuration (tvtBookingElt), an optional booking model (m) and
 * the data helper. Results go back in a TVTAwesomiumParams: command1 holds a status such as "OK"
 * or "not Authorized…", and command2 holds the payload. The access checks read v.tvtBookingElt, so
 * it must be filled first; deleteBookingEvent does this itself through setUserTVTBookingElt when
 * v.setTVTBookingElt is false. The deletion path then splits on the booking mode: mode 6 works on
 * server-side event rows, and any other mode goes through the booking model and its linked-room
 * calendars.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Http;
using System.Net;
using System.Net.Http;
using QuaviZo.sources;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DorvoMex.Models;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using QuaviZo.booking;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Lists what a room's calendar holds over the next seven days. Authorization needs the
        /// caller's booking configuration number to equal bookingId and siteId to be among the
        /// configured buildings. The booking element's mode then picks the source: 0 reads the
        /// Google calendar whose summary equals the room name, and 1 asks the internal API.
        /// command2 gathers one text line per event.
        /// </summary>
        private async Task<TVTAwesomiumParams> testBookingRoom(myViewBag v, int bookingId, int siteId, int roomId)
        {
            TVTAwesomiumParams tr_tvtbap = new TVTAwesomiumParams();

            try
            {
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    tr_tvtbap.command1 = "not Authorized";
                    return tr_tvtbap;
                }
                if (!verifyIfBatimentIsAccessible(v, siteId))
                {
                    tr_tvtbap.command1 = "not Authorized1";
                    return tr_tvtbap;
                }
                // Stays "not implemented" if a later check exits without setting a status; it is
                // overwritten to "error" just before the mode switch.
                tr_tvtbap.command1 = "not implemented";
                Room r = v.myTVTHelper.TVT.tvtEVW.findRoom(v.myTVTHelper.TVT.myCompanyID, roomId);
                if (r == null)
                {
                    tr_tvtbap.command1 = "error: room not found";
                    AjouteDebug("testBookingRoom room not found for ID=" + roomId);
                    // Returns null rather than the params object, so the caller gets no status
                    // text for an unknown room.
                    return null;
                }
                TVTBookingParam p = new TVTBookingParam();
                p.TVTBookingElts = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(v.myTVTHelper.TVT.myCompanyID, bookingId);
                // The booking configuration must resolve to exactly one element; zero or several
                // are treated as not authorized.
                if (p.TVTBookingElts == null || p.TVTBookingElts.Count != 1)
                {
                    AjouteDebug("testBookingRoom not Authorized4");
                    tr_tvtbap.command1 = "not Authorized";
                    return tr_tvtbap;
                }
                TVTBookingElt Be = p.TVTBookingElts[0];
                // Loads the element's stored settings into its fields, so mode and googleKey are
                // filled before they are read below.
                Be.metArgument();
                CultureInfo culture = new CultureInfo("fr-FR");
                AjouteDebug("testBookingRoom Be.mode=" + Be.mode);
                int nbEv = 0;

                tr_tvtbap.command1 = "error";
                switch (Be.mode)
                {
                    case 0:
                        //with google
                        tr_tvtbap.command2 += "getAppointmentsForRoom " + r.name; tr_tvtbap.command2 += "\r\n";
                        DateTime dt = DateTime.Now;
                        // The window starts at local midnight today and spans seven days, so the
                        // events of today that have already passed are included.
                        DateTime startTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        DateTime endTime = startTime.AddDays(7);

                        // The Google token is read from and written to the booking element's
                        // stored key through SavedDataStore, so the interactive broker can reuse
                        // it instead of prompting. .Result blocks this async method until
                        // authorization completes.
                        StoredResponse myStoredResponse = new StoredResponse(Be.googleKey);
                        UserCredential credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                          new ClientSecrets
                          {
                              ClientId = "YOUR_GOOGLE_CLIENT_ID",
                              ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                          },
                          new[] { CalendarService.Scope.Calendar },
                          "user",
                          System.Threading.CancellationToken.None, new SavedDataStore(myStoredResponse)).Result;

                        // Create the service.
                        CalendarService service = new CalendarService(new Google.Apis.Services.BaseClientService.Initializer
                        {
                            HttpClientInitializer = credential,
                            ApplicationName = "Calendar API Sample"
                        });

                        Google.Apis.Drive.v2.DriveService driveService = new Google.Apis.Drive.v2.DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                        {
                            HttpClientInitializer = credential,
                            ApplicationName = "Drive API Sample",
                        });
                        // The Drive "About" call is used only to log which account the token
                        // belongs to.
                        Google.Apis.Drive.v2.Data.About about = driveService.About.Get().Execute();
                        AjouteDebug("token from " + about.User.EmailAddress);

                        CalendarList calendarList = service.CalendarList.List().Execute();
                        IList<CalendarListEntry> items = calendarList.Items;
                        tr_tvtbap.command2 += "getAppointments from " + startTime.ToLongDateString() + " to " + endTime.ToLongDateString();
                        tr_tvtbap.command2 += "\r\n";
                        if (items != null && (items.Count > 0))
                        {

                            for (int i = 0; i < items.Count; i++)
                            {
                                CalendarListEntry item = items[i];
                                // A calendar belongs to the room only when its Summary exactly
                                // equals the room name; several calendars with the same name would
                                // each be read.
                                if (r.name == item.Summary)
                                {
                                    EventsResource.ListRequest request = service.Events.List(item.Id); ;
                                    if (request != null)
                                    {
                                        request.TimeMin = startTime;
                                        request.TimeMax = endTime;
                                        // SingleEvents expands recurring series into separate
                                        // occurrences, which ordering by StartTime requires;
                                        // MaxResults caps the count at p.maxEvents.
                                        request.SingleEvents = true;
                                        request.OrderBy = EventsResource.ListRequest.OrderByEnum.StartTime;
                                        request.MaxResults = p.maxEvents;
                                        Google.Apis.Calendar.v3.Data.Events resEvents = request.Execute();
                                        foreach (Google.Apis.Calendar.v3.Data.Event resq in resEvents.Items)
                                        {
                                            try
                                            {
                                                DateTime? dtem;
                                                DateTime startTimeEvent;
                                                DateTime endTimeEvent;

                                                // Timed events carry Start.DateTime and all-day
                                                // events carry only the Start.Date string, so both
                                                // forms are handled.
                                                dtem = resq.Start.DateTime;
                                                if (dtem == null)
                                                {
                                                    if (resq.Start.Date == null)
                                                    {
                                                        AjouteDebug(" for " + resq.Summary + " Start.DateTime and Date are null! Forget it");
                                                    }
                                                    // The null check only logs. Convert.ToDateTime on a
                                                    // null string yields DateTime.MinValue, so such an
                                                    // event is still listed with that start.
                                                    startTimeEvent = Convert.ToDateTime(resq.Start.Date);
                                                }
                                                else
                                                {
                                                    dtem = resq.Start.DateTime;
                                                    DateTime d = (DateTime)((dtem != null) ? dtem : startTime);
                                                    // The API value is converted to server local time
                                                    // before formatting, so the listed times follow the
                                                    // server's time zone.
                                                    startTimeEvent = d.ToLocalTime();
                                                }
                                                dtem = resq.End.DateTime;
                                                if (dtem == null)
                                                {
                                                    if (resq.End.Date == null)
                                                    {
                                                        AjouteDebug(" for " + resq.Summary + " End.DateTime and Date are null! Forget it");
                                                    }
                                                    endTimeEvent = Convert.ToDateTime(resq.End.Date);
                                                }
                                                else
                                                {
                                                    dtem = resq.End.DateTime;
                                                    DateTime d = (DateTime)((dtem != null) ? dtem : startTime);
                                                    endTimeEvent = d.ToLocalTime();
                                                }

                                                // An event whose Status is null is not listed at
                                                // all; others are listed unless their status text
                                                // contains "event.canceled".
                                                if (resq.Status != null)
                                                {
                                                    string status = resq.Status;
                                                    if (!status.Contains("event.canceled"))
                                                    {
                                                        tr_tvtbap.command2 += "Appointment: " + resq.Summary + " start_time: " + startTimeEvent.ToString("yyyy-MM-dd HH:mm:ss")
                                                        + " end_time: " + endTimeEvent.ToString("yyyy-MM-dd HH:mm:ss");
                                                        tr_tvtbap.command2 += "\r\n";
                                                        nbEv++;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure on one event is written into command2
                                                // and the loop goes on with the next event.
                                                tr_tvtbap.command2 += "error retrieveElement:" + ex.Message.ToString();
                                                tr_tvtbap.command2 += "\r\n";
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    case 1:// api tvtools
                        // Status is set to OK before the await; if getAppointmentsForRoom throws,
                        // the outer catch replaces it with "exception error".
                        tr_tvtbap.command1 = "OK";
                        tr_tvtbap.command2 = await getAppointmentsForRoom(v, Be, r);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any mode not handled by the switch leaves command1 as "error"; an exception
                // anywhere above ends here.
                tr_tvtbap.command1 = "exception error";
                if (ex.Message != null) AjouteDebug("deleteBookingRoom error:" + ex.Message);
            }
            AjouteDebug("testBookingRoom status=" + tr_tvtbap.command1);
            AjouteDebug("testBookingRoom result=" + tr_tvtbap.command2);

            return tr_tvtbap;
        }

        /// <summary>
        /// Issues a long-life token for user userId, authorized by the caller's own password. The
        /// password arrives AES-encrypted and base64-encoded.
        /// </summary>
        private TVTAwesomiumParams getlonglifeToken(myViewBag v, int userId, string encodedPassword)
        {
            TVTAwesomiumParams tr_tvtbap = new TVTAwesomiumParams();

            try
            {
                // Loads the target user and its rights string; an unknown id is reported in
                // command1 with that id.
                TVTUser u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userId);
                if (u == null)
                {
                    AjouteDebug("getlonglifeToken cannot get TVTools user for id=" + userId);
                    tr_tvtbap.command1 = "getlonglifeToken cannot get TVTools user for id = " + userId;
                    return tr_tvtbap;
                }
                AjouteDebug("getlonglifeToken for user=" + u.email);
                u.putArgument();
                u.R.chargeRights(u.rightString);
                AjouteDebug("getlonglifeToken get rightString=" + u.rightString);

                // A caller acting for another user needs right 41 and must be able to reach that
                // user; a caller asking for itself skips both checks.
                if (u.Compteur != v.tvtUser.Compteur)
                {
                    if (v.tvtUser.R.rights[41] == 0)
                    {
                        tr_tvtbap.command1 = "Authorization problem";
                        return tr_tvtbap;
                    }
                    if (!verifieSiUserEstAccessible(v, u))
                    {
                        tr_tvtbap.command1 = "Authorization problem1";
                        return tr_tvtbap;
                    }
                }

                String dkey = "YOUR_AES_KEY_16B";

                // Key and vector are the UTF-8 bytes of the same string, so the string must give a
                // length that AES accepts (16, 24 or 32 bytes).
                byte[] key = Encoding.UTF8.GetBytes(dkey);
                byte[] vector = Encoding.UTF8.GetBytes(dkey);

                // Puts back '+' characters that URL form decoding turned into spaces, since they
                // are valid base64 symbols and FromBase64String would fail without them.
                encodedPassword = encodedPassword.Replace(" ", "+");
                byte[] tmp = Convert.FromBase64String(encodedPassword);
                String adminPassword = DecryptStringFromBytes(tmp, key, vector);

                // The decrypted text is checked against the caller's (v.tvtUser) password hash,
                // not the target user's.
                if (!v.myTVTHelper.verifieHash(adminPassword, v.tvtUser.Password))
                {
                    AjouteDebug("getlonglifeToken: adminPassword not ok");
                    tr_tvtbap.command1 = "Authorization problem2";
                    return tr_tvtbap;
                }

                tr_tvtbap.command1 = "OK";
                // The token is always made for the target's email. It carries the caller's Admin
                // level when the caller's userType is non-zero, and level 0 otherwise.
                if (v.tvtUser.userType != 0)
                {
                    tr_tvtbap.command2 = createToken(u.email, true, "", v.tvtUser.Admin, "", "").Token;
                }
                else
                {
                    tr_tvtbap.command2 = createToken(u.email, true, "", 0, "", "").Token;
                }
            }
            catch (Exception ex)
            {
                tr_tvtbap.command1 = "exception error";
                if (ex.Message != null) AjouteDebug("getlonglifeToken error:" + ex.Message);
            }
            AjouteDebug("getlonglifeToken status=" + tr_tvtbap.command1);
            // Only the token length is logged, not the token itself.
            AjouteDebug("getlonglifeToken result length=" + (tr_tvtbap.command2 == null ? 0 : tr_tvtbap.command2.Length));
            return tr_tvtbap;
        }

        /// <summary>
        /// Deletes one booking event from a room and returns the status in command1.
        /// recurringEventId, when non-empty, replaces eventId in the model-based path. doitAvertir
        /// controls the consent mail. doNotRestart skips regenerating the display files or writing
        /// the job file. A null return means the event or its recurrence could not be found in
        /// server mode.
        /// </summary>
        private async Task<TVTAwesomiumParams> deleteBookingEvent(myViewBag v, int roomId, string eventId, string recurringEventId = "", bool doitAvertir = true, bool doNotRestart = false)
        {
            TVTAwesomiumParams tr_tvtbap = new TVTAwesomiumParams();

            try
            {
                AjouteDebug("deleteBookingEvent P3");
                if (!v.setTVTBookingElt)
                {
                    AjouteDebug("deleteBookingEvent setUserTVTBookingElt=false");
                    // Fills v.tvtBookingElt from the user's configuration when it has not been
                    // loaded yet, because every check below reads it.
                    setUserTVTBookingElt(v);
                }
                if (v.tvtBookingElt == null)
                {
                    AjouteDebug("deleteBookingEvent: tvtBookingElt=null!");
                    tr_tvtbap.command1 = "not Authorized3";
                    return tr_tvtbap;
                }
                if (v.tvtBookingElt.Batiments == null || v.tvtBookingElt.Batiments.Count == 0)
                {
                    AjouteDebug("deleteBookingEvent: v.tvtBookingElt.Batiments == null");
                    tr_tvtbap.command1 = "not Authorized3";
                    return tr_tvtbap;
                }
                // The room must belong to one of the buildings the caller may access.
                if (!verifyIfRommIsAccessible(v, roomId))
                {
                    AjouteDebug("deleteBookingEvent: verifyIfRommIsAccessible not Authorized");
                    tr_tvtbap.command1 = "not Authorized2";
                    return tr_tvtbap;
                }
                AjouteDebug("deleteBookingEvent P4");
                if (v.tvtUser.R.rights[41] == 0)
                {
                    // Bits 4-7 of webAccessval1 hold the booking user type. For example, 0x4A &
                    // 0xF0 = 0x40, and 0x40 / 16 = 4, a read-only user. Only callers without right
                    // 41 are checked.
                    int bookingUserType = (v.tvtUser.webAccessval1 & 0xF0) / 16;
                    if (bookingUserType == 4)
                    {
                        AjouteDebug("deleteBookingEvent user is only a reader: not authorized! " + v.tvtUser.Name);
                        tr_tvtbap.command1 = "not Authorized2";
                        return tr_tvtbap;
                    }
                }

                // Mode 6 keeps events in the server database, so deletion works on SQL rows
                // instead of on a calendar model.
                if (v.tvtBookingElt.mode == 6)//data on server
                {
                    AjouteDebug("deleteBookingEvent eventId=" + eventId);
                    int id = 0;

                    // A non-numeric eventId leaves id at 0.
                    try { id = Int32.Parse(eventId); }
                    catch { }

                    TVTRoomTVToolsEventRecurBDD recur = null;
                    TVTRoomTVToolsEventBDD rev;
                    // A negative id names one occurrence of a recurring event: its absolute value
                    // selects a recurrence row, and that row's eventId leads to the parent event.
                    if (id < 0) //recurring event
                    {
                        List<TVTRoomTVToolsEventRecurBDD> recurl = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(-id, 0, DateTime.Now, 1);
                        id = 0;
                        if (recurl != null && recurl.Count > 0)
                        {
                            AjouteDebug("deleteBookingEvent recurl found");
                            recur = recurl[0];
                            id = recurl[0].eventId;
                        }
                        if (id == 0)
                        {
                            AjouteDebug("deleteBookingEvent id1=0");
                            return null;
                        }

                        // The 1900 start date means the parent event is looked up by id with no
                        // date limit.
                        List<TVTRoomTVToolsEventBDD> events1 = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(id, "", 0, new DateTime(1900, 1, 1), 1);
                        if (events1 == null || events1.Count == 0)
                        {
                            AjouteDebug("deleteBookingEvent events1=null");
                            return null;
                        }
                        AjouteDebug("bookingCreateEvent A2");
                        rev = events1[0];
                        rev.putArgument();
                        // The event must belong to the room that was checked for access above,
                        // otherwise the request is refused.
                        if (rev.roomId != roomId)
                        {
                            AjouteDebug("deleteBookingEvent not same room1!");
                            tr_tvtbap.command1 = "not Authorized2";
                            return tr_tvtbap;
                        }

                        // For a recurring parent, the occurrence's recurrence rows are removed.
                        // The occurrence's day (time dropped) is then appended to Param2 as a
                        // dd/MM/yyyy text, separated by ';' from earlier entries. The event is
                        // saved, and the occurrences are rebuilt by createRfc5545Events.
                        if (rev.myRecurBooking != null)
                        {
                            AjouteDebug("bookingCreateEvent A3");
                            v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventRecurDeleteSQL(id, 1);

                            if (rev.Param2 != "") rev.Param2 += ";";
                            DateTime dtv = new DateTime(recur.StartDate.Year, recur.StartDate.Month, recur.StartDate.Day);
                            CultureInfo culture = new CultureInfo("fr-FR");
                            rev.Param2 += dtv.ToString("dd/MM/yyyy", culture);
                            v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(rev);
                            v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventRecurDeleteSQL(id, 1);
                            createRfc5545Events(v, rev, true);
                        }

                    }
                    else
                    {
                        AjouteDebug("deleteBookingEvent id=" + id);
                        List<TVTRoomTVToolsEventBDD> events = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(id, "", 0, new DateTime(1900, 1, 1), 1);
                        if (events == null || events.Count == 0)
                        {
                            AjouteDebug("deleteBookingEvent no event");
                            return null;
                        }
                        rev = events[0];
                        if (rev.roomId != roomId)
                        {
                            AjouteDebug("deleteBookingEvent not same room!");
                            tr_tvtbap.command1 = "not Authorized2";
                            return tr_tvtbap;
                        }
                        // Removes the matching room-event rows, the event row itself and all of
                        // its recurrence rows, in that order.
                        v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, id.ToString(), 2);
                        v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventDeleteSQL(id, "", 0);
                        v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventRecurDeleteSQL(id, 1);
                    }
                    // Marks the room and its building as modified so later readers can notice the
                    // change.
                    v.myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(roomId);
                    v.myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(rev.batId);

                    Room r = v.myTVTHelper.TVT.tvtEVW.findRoom(v.myTVTHelper.TVT.myCompanyID, roomId);
                    if (r != null)
                    {
                        AjouteDebug("deleteBookingEvent room found");
                        r.metArgument();
                        Batiment bat = null;

                        List<Batiment> bats = v.myTVTHelper.TVT.tvtEVW.getBatiments(rev.batId, 1);
                        // The building is used only when exactly one row matches rev.batId;
                        // otherwise bat stays null and no regeneration or mail follows.
                        if (bats != null && bats.Count == 1)
                        {
                            AjouteDebug("deleteBookingEvent batiment found");
                            TVTBookingElt tbe = new TVTBookingElt();
                            bat = bats[0];
                            bat.metArgument();
                        }
                        int nbreJour = r.nbreJour;
                        // A room with nbreJour 0 counts as one day. Example: deleted at any time
                        // today with nbreJour 0, the window runs from today's midnight to
                        // tomorrow's midnight.
                        if (nbreJour == 0) nbreJour = 1;
                        DateTime dt = DateTime.Now;
                        dt = new DateTime(dt.Year, dt.Month, dt.Day);
                        DateTime dt1 = dt.AddDays(nbreJour);
                        if (!doNotRestart)
                        {
                            // Display files are rebuilt only when the deleted event starts inside
                            // the room's displayed window, since an event outside it does not
                            // change what is shown.
                            if (bat != null)
                                if (rev.StartDate >= dt && rev.StartDate <= dt1)
                                {
                                    AjouteDebug("deleteBookingEvent doit sauver");
                                    genereBookingFile(v, v.tvtBookingElt, bat, r, true);
                                    refaitEvenementsFloors(v, v.tvtBookingElt, bat, false);
                                }
                        }

                        logs log = new logs();
                        log.dt = DateTime.Now;
                        log.idElt = 0;
                        log.idUser = v.tvtUser.Compteur;
                        // Log type 32 records an event deletion. Param1 holds the room name, then
                        // the start formatted "dd/MM/yyyy HH:mm:" and the title.
                        log.type = 32;
                        if (rev != null)
                        {
                            CultureInfo culture = new CultureInfo("fr-FR");
                            log.Param1 = "room=" + r.name + rev.StartDate.ToString("dd/MM/yyyy HH:mm:", culture) + " " + rev.title;
                        }
                        else
                        {
                            log.Param1 = "room=" + r.name + " id=" + eventId;
                        }
                        v.myTVTHelper.TVT.tvtEVW.sauveLogs(log, log.idUser);

                        tr_tvtbap.command1 = "OK";

                        // A consent mail with code 2 is prepared only when the building is known,
                        // because the room event sent in the mail is built from it.
                        if (rev != null & doitAvertir)
                        {
                            if (bat != null)
                            {
                                AjouteDebug("deleteBookingEvent doit avertir");
                                TVTRoomEventBDD rev2 = createTVTRoomEventBDDFromTVToolsEvent(v, bat, r, rev);
                                await prepareMailForConsent(v, r, rev2, 2);
                            }
                        }
                    }
                }
                else
                {
                    // The booking model is created lazily from the configuration's file name
                    // without extension and is kept on the view bag for later calls.
                    if (v.m == null)
                    {
                        DateTime dt = DateTime.Now;
                        String bookingFilename = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                        v.m = new myBookingModel(dt, bookingFilename, localDir, 0, 0, 0, v.userEmail, 0, false, false, "", 1);
                        if (v.m == null)
                        {
                            tr_tvtbap.command1 = "not Authorized3";
                            return tr_tvtbap;
                        }
                    }
                    AjouteDebug("deleteBookingEvent P4a");
                    Room r = v.m.getRoomFromRoomID(roomId);
                    if (r == null)
                    {
                        AjouteDebug("deleteBookingEvent cannot find room id=" + roomId);
                        tr_tvtbap.command1 = "not found";
                        return tr_tvtbap;
                    }
                    AjouteDebug("deleteBookingEvent P5");

                    r.metArgument();
                    // Stays "not found" unless the matching appointment is found and handled
                    // below.
                    tr_tvtbap.command1 = "not found";

                    AjouteDebug("deleteBookingEvent eventId=" + eventId);
                    if (r.appointments != null && r.appointments.Count > 0)
                    {
                        int curI = -1;
                        // Ids are matched by substring, because a linked-room appointment's real
                        // id joins several ids. After both loops curI is the last appointment
                        // whose real id contains eventId, or -1 when none does.
                        for (int i = 0; i < r.appointments.Count; i++)
                        {
                            if (r.calendarName.StartsWith("Ids=") && r.appointments[i].AppointmentRealId.Contains(eventId))
                            {
                                AjouteDebug("deleteBookingEvent ids" + r.appointments[i].Text + " id =" + r.appointments[i].AppointmentRealId);
                                curI = i;
                            }
                        }
                        for (int i = 0; i < r.appointments.Count; i++)
                        {
                            if (r.appointments[i].AppointmentRealId.Contains(eventId))
                            {
                                AjouteDebug("deleteBookingEvent " + r.appointments[i].Text + " id =" + r.appointments[i].AppointmentRealId);
                                curI = i;
                            }
                        }
                        if (curI != -1)
                        {
                            AjouteDebug("deleteBookingEvent recurringEventId=" + recurringEventId);
                            // A non-empty recurringEventId makes the lookup and deletion below
                            // target the whole series instead of the single occurrence.
                            if (recurringEventId != "") eventId = recurringEventId;

                            TVTRoomEventBDD rev = null;
                            AjouteDebug("deleteBookingEvent eventId=" + eventId);


                            booking resa2 = await bookingGetEvent(0, r.id, eventId);

                            AjouteDebug("deleteBookingEvent resa2");
                            if (resa2 != null)
                            {
                                // Only an event returned with status 1 gives the author and time
                                // details for the log and mail; otherwise rev stays null.
                                if (resa2.status == 1)
                                {
                                    AjouteDebug("deleteBookingEvent P1");
                                    rev = new TVTRoomEventBDD();
                                    rev.roomId = r.id;
                                    rev.roomName = r.name;
                                    rev.eventId = eventId;
                                    rev.StartDate = r.appointments[curI].StartDate;
                                    rev.EndDate = r.appointments[curI].EndDate;
                                    rev.title = r.appointments[curI].Text;
                                    rev.author = resa2.author;
                                    rev.authorId = resa2.authorId;
                                    rev.authorEmail = resa2.authorEmail;
                                }
                            }

                            AjouteDebug("deleteBookingEvent r.calendarName=" + r.calendarName);
                            // A calendar name beginning with "Ids=" marks a room built from linked
                            // rooms; other rooms delete from their own calendar.
                            if (!r.calendarName.StartsWith("Ids="))
                            {
                                AjouteDebug("deleteBookingEvent A1");
                                v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, eventId, 2);
                                AjouteDebug("deleteBookingEvent A2");


                                string ret = await v.m.deleteEventASync(roomId, eventId);



                                AjouteDebug("deleteBookingEvent A3 res=" + ret);

                                // The model reports a successful deletion by a result starting
                                // with "ID:"; any other text is returned as the error.
                                if (ret.StartsWith("ID:"))
                                {
                                    logs log = new logs();
                                    log.dt = DateTime.Now;
                                    log.idElt = 0;
                                    log.idUser = v.tvtUser.Compteur;
                                    log.type = 32;
                                    if (rev != null)
                                    {
                                        CultureInfo culture = new CultureInfo("fr-FR");
                                        log.Param1 = "room=" + r.name + rev.StartDate.ToString("dd/MM/yyyy HH:mm:", culture) + " " + rev.title;
                                    }
                                    else
                                    {
                                        log.Param1 = "room=" + r.name + " id=" + eventId;
                                    }
                                    v.myTVTHelper.TVT.tvtEVW.sauveLogs(log, log.idUser);
                                    AjouteDebug("deleteBookingEvent P2");
                                    tr_tvtbap.command1 = "OK";

                                    if (!doNotRestart)
                                    {
                                        // Writes a params file with var1 = 1 at the room's job
                                        // path, creating the folders first.
                                        string filename = getJobFilenameV2(v, roomId);
                                        GeneralParams gp = new GeneralParams();
                                        gp.var1 = 1;
                                        creeTousDirectory(filename);
                                        gp.write(filename);
                                    }

                                    if (rev != null & doitAvertir)
                                    {
                                        AjouteDebug("deleteBookingEvent doit avertir");
                                        await prepareMailForConsent(v, r, rev, 2);
                                    }

                                }
                                else
                                {

                                    AjouteDebug("deleteBookingEvent cannot delete ret=" + ret);
                                    tr_tvtbap.command1 = "error: " + ret;
                                }
                            }
                            else // linked rooms
                            {
                                v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, r.appointments[curI].AppointmentRealId, 2);

                                // The real id holds one event id per linked room, separated by
                                // '¤', and the calendar name holds the room ids after "Ids=".
                                // Example: "Ids=12,15" with real id "a¤b" deletes "a" from room 12
                                // and "b" from room 15.
                                List<string> evl = r.appointments[curI].AppointmentRealId.Split(new char[] { '¤' }).ToList();
                                String idl = r.calendarName.Substring(4);
                                AjouteDebug("deleteBookingEvent idl=" + idl);
                                List<string> ids = idl.Split(new char[] { ',' }).ToList();
                                if (ids.Count > 0 && evl.Count == ids.Count)
                                {
                                    AjouteDebug("deleteBookingEvent P3 evl.Count=" + evl.Count);
                                    for (int i = 0; i < ids.Count; i++)
                                    {
                                        int idr = 0;
                                        try { idr = Int32.Parse(ids[i]); } catch { }
                                        // A room id that does not parse as a number is skipped.
                                        if (idr != 0)
                                        {
                                            v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, evl[i], 2);
                                            string ret = await v.m.deleteEventASync(idr, evl[i]);
                                        }
                                    }
                                    tr_tvtbap.command1 = "OK";
                                    AjouteDebug("deleteBookingEvent Paprès");
                                }
                                else
                                {
                                    AjouteDebug("deleteBookingEvent delete linked room: not same count " + ids.Count + " " + evl.Count);
                                    // When the counts differ, the pairing is unknown, so every
                                    // event id is deleted from every linked room.
                                    if (ids.Count > 0 && evl.Count > 0)
                                    {
                                        for (int i = 0; i < ids.Count; i++)
                                        {
                                            int idr = 0;
                                            try { idr = Int32.Parse(ids[i]); } catch { }
                                            if (idr != 0)
                                            {
                                                for (int j = 0; j < evl.Count; j++)
                                                {
                                                    v.myTVTHelper.TVT.tvtEVW.TVTRoomEventDeleteSQL(0, evl[j], 2);
                                                    string ret = await v.m.deleteEventASync(idr, evl[j]);
                                                }
                                            }
                                        }
                                    }
                                }
                                // Here rev may still be null if bookingGetEvent found nothing with
                                // status 1.
                                if (doitAvertir)
                                {
                                    await prepareMailForConsent(v, r, rev, 2);
                                }
                            }
                            // Returns whatever status the branch set; the results of the per-room
                            // deletions do not change it.
                            return tr_tvtbap;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("deleteBookingRoom error:" + ex.Message);

                tr_tvtbap.command1 = "error";
            }
            return tr_tvtbap;
        }

        /// <summary>
        /// Returns a room's stored XML booking data in command2, after the same configuration and
        /// building checks as testBookingRoom.
        /// </summary>
        private TVTAwesomiumParams getBookingDatasRoom(myViewBag v, int bookingId, int siteId, int roomId)
        {
            TVTAwesomiumParams tr_tvtbap = new TVTAwesomiumParams();

            try
            {
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    tr_tvtbap.command1 = "not Authorized";
                    return tr_tvtbap;
                }
                if (!verifyIfBatimentIsAccessible(v, siteId))
                {
                    tr_tvtbap.command1 = "not Authorized1";
                    return tr_tvtbap;
                }
                tr_tvtbap.command1 = "not implemented";
                Room r = v.myTVTHelper.TVT.tvtEVW.findRoom(v.myTVTHelper.TVT.myCompanyID, roomId);
                if (r == null)
                {
                    tr_tvtbap.command1 = "error: room not found";
                    AjouteDebug("getBookingDatasRoom room not found for ID=" + roomId);
                    // Returns null rather than the params object for an unknown room.
                    return null;
                }
                // The path is relative and keyed by room id; for roomId 42 it is
                // "misc\booking\42.xml".
                String xmlfn = "misc\\booking\\" + roomId + ".xml";
                string xmltext = v.myTVTHelper.loadFile(xmlfn, 0, false, 1);
                // An empty text means no data, which becomes an error status.
                if (xmltext != "")
                {
                    tr_tvtbap.command1 = "OK";
                    tr_tvtbap.command2 = xmltext;
                }
                else
                {
                    AjouteDebug("getBookingDatasRoom cannot find " + xmlfn);
                    tr_tvtbap.command1 = "error: no data found";
                }
            }

            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("deleteBookingRoom error:" + ex.Message);

                tr_tvtbap.command1 = "error";
            }
            return tr_tvtbap;
        }

        /// <summary>
        /// True only when batimentId matches a building in the caller's loaded booking
        /// configuration. A missing configuration, an empty building list or an exception all give
        /// false.
        /// </summary>
        private bool verifyIfBatimentIsAccessible(myViewBag v, int batimentId)
        {
            try
            {
                if (v.tvtBookingElt == null)
                {
                    AjouteDebug("verifyIfBatimentIsAccessible: tvtBookingElt=null!");
                    return false;
                }
                if (v.tvtBookingElt.Batiments == null || v.tvtBookingElt.Batiments.Count == 0)
                {
                    return false;
                }
                for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++)
                {
                    QuaviZo.sources.Batiment b = v.tvtBookingElt.Batiments[i];
                    if (b.id == batimentId) return true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("verifyIfBatimentIsAccessible Exception error:" + ex.Message.ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns the first configured building whose room list contains roomId, or null when none
        /// does, when the configuration is not loaded, or when an exception occurs.
        /// </summary>
        private Batiment getBatimentFromRoom(myViewBag v, int roomId)
        {
            try
            {
                if (v.tvtBookingElt == null)
                {
                    AjouteDebug("getBatimentFromRoom: tvtBookingElt=null!");
                    return null;
                }
                if (v.tvtBookingElt.Batiments == null || v.tvtBookingElt.Batiments.Count == 0)
                {
                    return null;
                }
                for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++)
                {
                    QuaviZo.sources.Batiment b = v.tvtBookingElt.Batiments[i];
                    if (b.Rooms != null && b.Rooms.Count > 0)
                    {
                        for (int j = 0; j < b.Rooms.Count; j++)
                        {
                            if (b.Rooms[j].id == roomId)
                            {
                                AjouteDebug("getBatimentFromRoom: room found");
                                return b;
                            }
                        }
                    }
                    else
                    {
                        // A building with no rooms is only logged, and the search moves on to the
                        // next building.
                        AjouteDebug("getBatimentFromRoom: no room for bat " + b.name);
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getBatimentFromRoom Exception error:" + ex.Message.ToString());
            }
            return null;
        }
    }

}
