/*
 * Serves the booking-consent screen for the signed-in user's booking element. It reads that
 * element's pending consent requests, runs one action chosen by mode (approve one or all, delete
 * the booking of one or all, or drop every request row), then returns the requests that remain and
 * have not ended before today. All state comes from the per-user view bag: the user record, the
 * booking element, the helper that reaches the SQL event store, and a cached booking model.
 * Elements in mode 6 approve by updating TV-tools booking rows directly; other elements go through
 * the booking model's verifieEvent. Two private helpers compute how busy each quarter-hour of a
 * given hour is.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Runs one consent action, then returns the consent list. mode 1 approves the request
        /// whose compteur equals requestId. mode 2 approves every pending request. mode 3 deletes
        /// every request's booking and then all request rows. mode 4 deletes the booking of the
        /// request matching requestId. mode 5 drops all request rows without touching bookings. Any
        /// other value, such as 0, only lists. res.error carries "OK" on approval success or an
        /// error text, and products holds the list unless a check ends the call early.
        /// </summary>
        [HttpPost]
        [Authorize]
        public async Task<bookingDatas2> getConsentList(int mode, int requestId)
        {
            // The fr-FR culture is used only to format start dates in log entries, so their
            // separators do not depend on the server culture.
            CultureInfo provider = new CultureInfo("fr-FR");
            bookingDatas2 res = new bookingDatas2();

            // getViewBag(true) supplies every later input: the user, the booking element, the
            // store helper and the cached booking model v.m.
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                res.error = "no viewbag";
                return res;
            }
            if (v.userEmail == "")
            { res.error = "no user email"; return res; }

            if (v.telrevexUser == null)
            {
                AjouteDebug("getConsentList no user!");
                res.error = "error";
                return res;
            }
            // The booking element is loaded lazily when the flag says it has not been set yet. The
            // null check below catches the case where loading still left nothing.
            if (!v.setTELREVEXBookingElt)
                setUserTELREVEXBookingElt(v);
            if (v.telrevexBookingElt == null)
            {
                AjouteDebug("getConsentList v.telrevexBookingElt is null!!");
                res.error = "v.telrevexBookingElt is null";
                return res;
            }

            // Bits 4 to 7 of webAccessval1 hold the booking user type: masking with 240 keeps
            // those bits and dividing by 16 shifts them down. For example, 37 (binary 0010 0101)
            // masks to 32, and 32 / 16 = 2.
            int bookingUserType = (v.telrevexUser.webAccessval1 & 240) / 16;
            // Access needs a non-zero rights[41] or a booking user type of 1 or 2. Without either,
            // the call stops here for every mode, before any event is read.
            if((v.telrevexUser.R.rights[41] == 0)&&(bookingUserType!= 1)&&(bookingUserType!= 2))
            {
                AjouteDebug("getConsentList mode=1 only for admin");

                res.error = "not authorized";
                return res;
            }
            // Any exception below, including one from an awaited mail or delete, is caught at the
            // end and reported in res.error. Store writes already made before the throw stay in
            // place.
            try
            {
                logs log;
                // Mode 6 elements record consent on TV-tools booking rows updated in SQL; other
                // elements hand the changed request to the booking model. Both branches then use
                // the same list-building step.
                if (v.telrevexBookingElt.mode == 6)
                {
                    // Pending requests are read with kind 3 for the element's idBElt. If there are
                    // none, the call returns "no event" before the switch, so even mode 5 does
                    // nothing on an empty list.
                    List<TELREVEXRoomEventBDD> events = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomEventsSQL(v.telrevexBookingElt.idBElt, "", 3);
                    if (events == null || events.Count == 0)
                    {
                        res.error = "no event";
                        return res;
                    }
                    // cur holds the index of the request an action works on, with -1 meaning no
                    // match.
                    int cur = -1;
                    AjouteDebug("getConsentList mode=" + mode);
                    AjouteDebug("getConsentList events=" + SerializeObject(events));

                    switch (mode)
                    {
                        // Approve one: the loop stops at the first event whose compteur equals
                        // requestId.
                        case 1:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                AjouteDebug("getConsentList events[i].compteur =" + events[i].compteur + " requestId=" + requestId);
                                if (events[i].compteur == requestId)
                                {
                                    cur = i;
                                    break;
                                }
                            }
                            if (cur != -1)
                            {
                                // putArgument is called before status is read, so the status test
                                // runs on the event after that call.
                                events[cur].putArgument();
                                AjouteDebug("getConsentList found events[i].compteur =" + events[cur].compteur + " status=" + events[cur].status);
                                // Only status 1 requests are approved. Any other status leaves the
                                // request row in the store and only writes a debug line.
                                if (events[cur].status == 1)
                                {
                                    // verifie si la room existe toujours
                                    Room r = null;
                                    Batiment bat = null;
                                    // Looks up the room with the request's roomId and its
                                    // building. The break leaves only the room loop, so the
                                    // building scan goes on and a later building holding the same
                                    // id replaces the match.
                                    for (int ii = 0; ii < v.telrevexBookingElt.Batiments.Count; ii++)
                                    {
                                        Batiment b = v.telrevexBookingElt.Batiments[ii];
                                        if (b.Rooms != null && b.Rooms.Count > 0)
                                        {
                                            for (int j = 0; j < b.Rooms.Count; j++)
                                            {
                                                if (b.Rooms[j].id == events[cur].roomId)
                                                {
                                                    r = b.Rooms[j];
                                                    bat = b;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                            AjouteDebug("getConsentList: no room for bat " + b.name);
                                    }
                                    // eventId is text. If it does not parse as an integer, the
                                    // empty catch leaves id at 0 and the lookup below runs with 0.
                                    int id = 0;
                                    try
                                    {
                                        id = Int32.Parse(events[cur].eventId);
                                    }
                                    catch { }
                                    // Reads the TV-tools booking back by its numeric id. A null
                                    // result ends the whole call with "no event1"; otherwise only
                                    // the first entry is used.
                                    List<TELREVEXRoomTVToolsEventBDD> tvtoolsEvents = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomTVToolsEventsSQL(id, "", 0, new DateTime(1900, 1, 1), 1);
                                    if (tvtoolsEvents == null)
                                    {
                                        AjouteDebug("getConsentList  no event1");
                                        res.error = "no event1";
                                        return res;
                                    }
                                    TELREVEXRoomTVToolsEventBDD rev = tvtoolsEvents[0];
                                    // The stored booking must be in the same room and building as
                                    // the matched request, or the call ends with "no event2"
                                    // before anything is written.
                                    if ((rev.roomId != r.id) || (rev.batId != bat.id))
                                    {
                                        AjouteDebug("getConsentList not same room!");
                                        res.error = "no event2";
                                        return res;
                                    }
                                    // Consent is stored on the booking itself: status 0 plus the
                                    // approving user's name, counter and current time. The room's
                                    // and building's last-modified markers are then updated as
                                    // well.
                                    rev.putArgument();
                                    rev.status = 0;
                                    rev.consentName = v.telrevexUser.Name;
                                    rev.consentId = v.telrevexUser.Compteur;
                                    rev.consentDate = DateTime.Now;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomTVToolsEventUpdateSQL(rev);
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.BatimentUpdateLastModifiedEventSQL(bat.id);

                                    // nbreJour sets how many days from today count toward the
                                    // regeneration window below; zero is treated as one day.
                                    int nbreJour = r.nbreJour;
                                    if (nbreJour == 0)
                                        nbreJour = 1;

                                    // The window runs from today's midnight to that midnight plus
                                    // nbreJour days. With nbreJour 0 and a call at 14:00, the
                                    // window is today 00:00 to tomorrow 00:00, so a booking
                                    // starting at 18:00 today falls inside.
                                    DateTime ddt1 = DateTime.Now;
                                    DateTime ddt = new DateTime(ddt1.Year, ddt1.Month, ddt1.Day);
                                    ddt1 = ddt.AddDays(nbreJour);

                                    // Only a booking starting inside the window regenerates the
                                    // room's booking file and rebuilds the building's floor
                                    // events. Later bookings leave those generated outputs
                                    // unchanged by this call.
                                    if ((rev.StartDate >= ddt) && (rev.StartDate <= ddt1))
                                    {
                                        genereBookingFile(v, v.telrevexBookingElt, bat, r, true);

                                        refaitEvenementsFloors(v, v.telrevexBookingElt, bat, false);
                                    }

                                    // Log type 33 records an approval. Param1 joins the room name,
                                    // the start time as day/month/year hours:minutes with a
                                    // trailing colon, and the title.
                                    log = new logs();
                                    log.dt = DateTime.Now;
                                    log.idElt = 0;
                                    log.idUser = v.telrevexUser.Compteur;
                                    log.type = 33;
                                    log.Param1 = events[cur].roomName + " " + events[cur].StartDate.ToString("dd/MM/yyyy HH:mm:", provider) + " " + events[cur].title;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);

                                    // "OK" is set before the mail is awaited and the request row
                                    // is deleted, so a failure in either step replaces it through
                                    // the exception handler.
                                    res.error = "OK";
                                    // Mail kind 0 is sent for approvals; the deletion paths send
                                    // kind 2.
                                    await prepareMailForConsent(v, r, events[cur], 0, false);
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[cur].compteur, "", 0);

                                }
                                else
                                    AjouteDebug("getConsentList strange status!=1");

                            }
                            else
                                AjouteDebug("getConsentList not found");

                            break;
                        // Approve all: each status 1 request is approved as in mode 1, but without
                        // the date-window regeneration. A "no event1" or "no event2" return ends
                        // the call mid-loop: earlier approvals stay committed, and later requests
                        // and the bulk delete are skipped.
                        case 2:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                cur = i;
                                events[cur].putArgument();
                                if (events[cur].status == 1)
                                {                                    // verifie si la room existe toujours
                                    Room r = null;
                                    Batiment bat = null;
                                    for (int ii = 0; ii < v.telrevexBookingElt.Batiments.Count; ii++)
                                    {
                                        Batiment b = v.telrevexBookingElt.Batiments[ii];
                                        if (b.Rooms != null && b.Rooms.Count > 0)
                                        {
                                            for (int j = 0; j < b.Rooms.Count; j++)
                                            {
                                                if (b.Rooms[j].id == events[cur].roomId)
                                                {
                                                    r = b.Rooms[j];
                                                    bat = b;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                            AjouteDebug("verifyIfRommIsAccessible: no room for bat " + b.name);
                                    }

                                    int id = 0;
                                    try
                                    {
                                        id = Int32.Parse(events[cur].eventId);
                                    }
                                    catch { }
                                    List<TELREVEXRoomTVToolsEventBDD> tvtoolsEvents = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomTVToolsEventsSQL(id, "", 0, new DateTime(1900, 1, 1), 1);
                                    if (tvtoolsEvents == null)
                                    {
                                        AjouteDebug("getConsentList  no event1");
                                        res.error = "no event1";
                                        return res;
                                    }
                                    // As in mode 1, only the first TV-tools entry returned for the
                                    // parsed id is compared and updated.
                                    TELREVEXRoomTVToolsEventBDD rev = tvtoolsEvents[0];
                                    if ((rev.roomId != r.id) || (rev.batId != bat.id))
                                    {
                                        AjouteDebug("getConsentList not same room!");
                                        res.error = "no event2";
                                        return res;
                                    }
                                    rev.putArgument();
                                    rev.status = 0;
                                    rev.consentName = v.telrevexUser.Name;
                                    rev.consentId = v.telrevexUser.Compteur;
                                    rev.consentDate = DateTime.Now;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomTVToolsEventUpdateSQL(rev);
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.BatimentUpdateLastModifiedEventSQL(bat.id);

                                    res.error = "OK";
                                    await prepareMailForConsent(v, r, events[cur], 0, false);
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[cur].compteur, "", 0);
                                    r = null;
                                    bat = null;
                                }
                            }
                            // After the loop, every request row of the element is removed with
                            // kind 1 keyed by idBElt, including rows whose status was not 1. The
                            // local list is then emptied, so the response lists nothing.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(v.telrevexBookingElt.idBElt, "", 1);
                            events = new List<TELREVEXRoomEventBDD>();

                            log = new logs();
                            log.dt = DateTime.Now;
                            log.idElt = 0;
                            log.idUser = v.telrevexUser.Compteur;
                            log.type = 33;
                            log.Param1 = "Agree all consents";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);

                            break;
                        // Delete all: each request's booking is removed through deleteBookingEvent
                        // and a kind 2 mail is sent with no room. The title is taken from Param2
                        // first, so the mail gets that value as the title.
                        case 3:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                cur = i;
                                events[cur].title = events[cur].Param2;
                                TELREVEXAwesomiumParams tvres = await deleteBookingEvent(v, events[cur].roomId, events[cur].eventId, "", false, true);
                                await prepareMailForConsent(v, null, events[cur], 2, false);

                            }
                            // Request rows are removed in one call only after every booking has
                            // been handled. If an exception occurs in the loop, all request rows
                            // stay in place.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(v.telrevexBookingElt.idBElt, "", 1);
                            events = new List<TELREVEXRoomEventBDD>();

                            log = new logs();
                            log.dt = DateTime.Now;
                            log.idElt = 0;
                            log.idUser = v.telrevexUser.Compteur;
                            // Log type 34 records deletions, both for all requests and for a
                            // single request in mode 4.
                            log.type = 34;
                            log.Param1 = "delete all consents";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);

                            break;
                        // Reject one: the loop has no break, so the last event whose compteur
                        // equals requestId is chosen.
                        case 4:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                if (events[i].compteur == requestId)
                                    cur = i;
                            }

                            if (cur != -1)
                            {
                                // verifie si la room existe toujours
                                Room r = null;
                                Batiment bat = null;
                                // The building scan stops once a room is found, so the first
                                // building holding the roomId is used. If no building holds it, r
                                // stays null and is passed that way to the mail.
                                for (int ii = 0; (ii < v.telrevexBookingElt.Batiments.Count) && (r == null); ii++)
                                {
                                    Batiment b = v.telrevexBookingElt.Batiments[ii];
                                    if (b.Rooms != null && b.Rooms.Count > 0)
                                    {
                                        for (int j = 0; j < b.Rooms.Count; j++)
                                        {
                                            if (b.Rooms[j].id == events[cur].roomId)
                                            {
                                                r = b.Rooms[j];
                                                bat = b;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                        AjouteDebug("verifyIfRommIsAccessible: no room for bat " + b.name);

                                }
                                // Unlike approval, this path does not test the status, so the
                                // booking is deleted whatever state the request is in.
                                events[cur].title = events[cur].Param2;
                                TELREVEXAwesomiumParams tvres = await deleteBookingEvent(v, events[cur].roomId, events[cur].eventId, "", false, true);
                                await prepareMailForConsent(v, r, events[cur], 2, false);
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[cur].compteur, "", 0);

                                log = new logs();
                                log.dt = DateTime.Now;
                                log.idElt = 0;
                                log.idUser = v.telrevexUser.Compteur;
                                log.type = 34;
                                log.Param1 = events[cur].roomName + " " + events[cur].StartDate.ToString("dd/MM/yyyy HH:mm:", provider) + " " + events[cur].title;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);
                                // Removing the entry keeps the rejected request out of the
                                // response, to match its row deleted above.
                                events.RemoveAt(cur);
                            }


                            break;

                        // Clears all request rows of the element without deleting bookings or
                        // sending mail, and logs type 35.
                        case 5:
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(v.telrevexBookingElt.idBElt, "", 1);
                            events = new List<TELREVEXRoomEventBDD>();

                            log = new logs();
                            log.dt = DateTime.Now;
                            log.idElt = 0;
                            log.idUser = v.telrevexUser.Compteur;
                            log.type = 35;
                            log.Param1 = "delete all consent datas";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);
                            break;
                    }
                    // Today's midnight is the cutoff used by the listing below.
                    DateTime dt1 = DateTime.Now;
                    DateTime dt = new DateTime(dt1.Year, dt1.Month, dt1.Day, 0, 0, 0);

                    AjouteDebug("getConsentList event count=" + events.Count + " events=" + SerializeObject(events));

                    // Each remaining request that ended before today's midnight is deleted from
                    // the store and left out. The others are returned with Param2 as title and
                    // compteur as requestId, the value that modes 1 and 4 expect back.
                    res.products = new List<PEvents2>();
                    for (int i = 0; i < events.Count; i++)
                    {
                        PEvents2 pe = new PEvents2();
                        pe._StartDate = events[i].StartDate;
                        pe._EndDate = events[i].EndDate;

                        // For example, a request that ended yesterday at 23:00 is purged here even
                        // when mode is 0, so a plain listing call also prunes old rows.
                        if (events[i].EndDate < dt)
                        {
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[i].compteur, "", 0);
                        }
                        else
                        {
                            pe.title = events[i].Param2;
                            pe.siteName = events[i].siteName;
                            pe.roomName = events[i].roomName;
                            pe.siteId = events[i].siteId;
                            pe.roomId = events[i].roomId;
                            pe.id = events[i].eventId;
                            pe.status = events[i].status;
                            pe.linked = events[i].linked;
                            pe.author = events[i].author;
                            pe.requestId = events[i].compteur;
                            res.products.Add(pe);
                        }
                    }
                }
                else
                {
                    // Reads the same kind 3 request rows as the mode 6 path. Here, approvals go
                    // through the booking model instead of TV-tools rows.
                    List<TELREVEXRoomEventBDD> events = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomEventsSQL(v.telrevexBookingElt.idBElt, "", 3);
                    if (events == null || events.Count == 0)
                    {
                        res.error = "no event";
                        return res;
                    }
                    int cur = -1;

                  
                    // Every mode other than 0 makes sure v.m holds a booking model. It is built
                    // once from the booking file name without extension, localDir and the user
                    // email, and later calls reuse it through the view bag.
                    if (mode != 0)
                    {
                        if (v.m == null)
                        {
                            DateTime ddt = DateTime.Now;
                            string bookingFilename = Path.GetFileNameWithoutExtension(v.telrevexBookingElt.filename);
                            v.m = new myBookingModel(ddt, bookingFilename, localDir, 0, 0, 0, v.userEmail, 0, false, false, "", 1);
                            if (v.m == null)
                            {
                                AjouteDebug("getConsentList v.m == null!!!");
                                res.error = "v.m == null!";
                                return res;
                            }
                        }
                    }

                    AjouteDebug("getConsentList mode=" + mode);
                    
                    switch (mode)
                    {
                        // Approve one: the loop has no break, so the last event whose compteur
                        // equals requestId is chosen.
                        case 1:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                AjouteDebug("getConsentList events[i].compteur =" + events[i].compteur + " requestId=" + requestId);
                                if (events[i].compteur == requestId)
                                    cur = i;
                            }
                            if (cur != -1)
                            {
                                AjouteDebug("getConsentList events[i].compteur =" + events[cur].compteur + " requestId=" + requestId);

                                // Param2 becomes the title and limitedUpdate is set to 1 before
                                // putArgument and the status test.
                                events[cur].title = events[cur].Param2;
                                events[cur].limitedUpdate = 1;
                                events[cur].putArgument();
                                if (events[cur].status == 1)
                                {
                                    // verifie si la room existe toujours
                                    Room r = null;
                                    Batiment bat = null;
                                    for (int ii = 0; ii < v.telrevexBookingElt.Batiments.Count; ii++)
                                    {
                                        Batiment b = v.telrevexBookingElt.Batiments[ii];
                                        if (b.Rooms != null && b.Rooms.Count > 0)
                                        {
                                            for (int j = 0; j < b.Rooms.Count; j++)
                                            {
                                                if (b.Rooms[j].id == events[cur].roomId)
                                                {
                                                    r = b.Rooms[j];
                                                    bat = b;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                            AjouteDebug("verifyIfRommIsAccessible: no room for bat " + b.name);
                                    }
                                    AjouteDebug("getConsentList title= " + events[cur].title);
                                    AjouteDebug("getConsentList found " + events[cur].eventId);
                                    // The consent fields, mustDoIt and limitedUpdate are all set
                                    // before faitArgument, and faitArgument runs before
                                    // verifieEvent receives the event.
                                    events[cur].status = 0;
                                    events[cur].consentName = v.telrevexUser.Name;
                                    events[cur].consentId = v.telrevexUser.Compteur;
                                    events[cur].consentDate = DateTime.Now;
                                    events[cur].mustDoIt = true;
                                    events[cur].limitedUpdate = 1;
                                    events[cur].faitArgument();
                                    // verifieEvent signals success with a result starting "ID:".
                                    // Any other text is treated as failure and returned as "error:
                                    // " followed by that text.
                                    string res1 = await v.m.verifieEvent(events[cur]);
                                    if (res1.StartsWith("ID:"))
                                    {
                                        log = new logs();
                                        log.dt = DateTime.Now;
                                        log.idElt = 0;
                                        log.idUser = v.telrevexUser.Compteur;
                                        log.type = 33;
                                        log.Param1 = events[cur].roomName + " " + events[cur].StartDate.ToString("dd/MM/yyyy HH:mm:", provider) + " " + events[cur].title;
                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);

                                        AjouteDebug("getConsentList success");
                                        // On success, a GeneralParams with var1 = 1 is written to
                                        // the room's job file. creeTousDirectory first creates any
                                        // folders missing from that path.
                                        string filename = getJobFilenameV2(v, events[cur].roomId);
                                        GeneralParams gp = new GeneralParams();
                                        gp.var1 = 1;
                                        creeTousDirectory(filename);
                                        gp.write(filename);
                                        res.error = "OK";
                                        await prepareMailForConsent(v, r, events[cur], 0, false);
                                    }
                                    else
                                    {
                                        AjouteDebug("getConsentList error=" + res1);
                                        res.error = "error: " + res1;
                                    }

                                    // The request row is deleted whether verifieEvent succeeded or
                                    // not, so a failed approval does not stay pending.
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[cur].compteur, "", 0);

                                }
                                else
                                    AjouteDebug("getConsentList not found");

                                // The matched entry is removed from the response even when its
                                // status was not 1, although in that case its row stays in the
                                // store.
                                events.RemoveAt(cur);
                            }

                            break;
                        // Approve all through the booking model, with one verifieEvent per status
                        // 1 request. A failing request does not stop the loop.
                        case 2:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                cur = i;
                                events[cur].limitedUpdate = 1;

                                events[cur].title = events[cur].Param2;

                                events[cur].putArgument();
                                if (events[cur].status == 1)
                                {
                                    // verifie si la room existe toujours
                                    Room r = null;
                                    Batiment bat = null;
                                    for (int ii = 0; ii < v.telrevexBookingElt.Batiments.Count; ii++)
                                    {
                                        Batiment b = v.telrevexBookingElt.Batiments[ii];
                                        if (b.Rooms != null && b.Rooms.Count > 0)
                                        {
                                            for (int j = 0; j < b.Rooms.Count; j++)
                                            {
                                                if (b.Rooms[j].id == events[cur].roomId)
                                                {
                                                    r = b.Rooms[j];
                                                    bat = b;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                            AjouteDebug("verifyIfRommIsAccessible: no room for bat " + b.name);
                                    }
                                    events[cur].status = 0;
                                    events[cur].consentName = v.telrevexUser.Name;
                                    events[cur].consentId = v.telrevexUser.Compteur;
                                    events[cur].consentDate = DateTime.Now;

                                    events[cur].mustDoIt = true;

                                    events[cur].faitArgument();
                                    string res1 = await v.m.verifieEvent(events[cur]);
                                    if (res1.StartsWith("ID:"))
                                    {
                                        string filename = getJobFilenameV2(v, events[cur].roomId);
                                        GeneralParams gp = new GeneralParams();
                                        gp.var1 = 1;
                                        creeTousDirectory(filename);
                                        gp.write(filename);
                                        // A success sets "OK" only when no earlier request failed,
                                        // while each failure overwrites res.error. With A failing
                                        // and then B succeeding, the result is A's error. With A
                                        // succeeding and then B failing, it is B's.
                                        if(!res.error.StartsWith("error"))
                                        {
                                            res.error = "OK";
                                        }

                                        await prepareMailForConsent(v, r, events[cur], 0, false);

                                    }
                                    else
                                        res.error = "error: " + res1;

                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[cur].compteur, "", 0);

                                    r = null;
                                    bat = null;
                                }
                            }
                            // As in mode 6, all request rows of the element are then dropped in
                            // one call, whatever their status, and the list is emptied.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(v.telrevexBookingElt.idBElt, "", 1);
                            events = new List<TELREVEXRoomEventBDD>();

                            log = new logs();
                            log.dt = DateTime.Now;
                            log.idElt = 0;
                            log.idUser = v.telrevexUser.Compteur;
                            log.type = 33;
                            log.Param1 = "Agree all consents";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);

                            break;
                        // Same delete-all flow as in mode 6: each booking is deleted and mailed
                        // about, then the rows are removed and a type 34 log entry is written.
                        case 3:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                cur = i;
                                events[cur].title = events[cur].Param2;
                                TELREVEXAwesomiumParams tvres = await deleteBookingEvent(v, events[cur].roomId, events[cur].eventId, "", false, true);
                                await prepareMailForConsent(v, null, events[cur], 2, false);

                            }
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(v.telrevexBookingElt.idBElt, "", 1);
                            events = new List<TELREVEXRoomEventBDD>();

                            log = new logs();
                            log.dt = DateTime.Now;
                            log.idElt = 0;
                            log.idUser = v.telrevexUser.Compteur;
                            log.type = 34;
                            log.Param1 = "delete all consents";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);

                            break;
                        // Same reject-one flow as in mode 6, using the last matching compteur and
                        // no status test.
                        case 4:
                            cur = -1;
                            for (int i = 0; i < events.Count; i++)
                            {
                                if (events[i].compteur == requestId)
                                    cur = i;
                            }

                            if (cur != -1)
                            {
                                // verifie si la room existe toujours
                                Room r = null;
                                Batiment bat = null;
                                // The scan stops at the first building holding the roomId; if none
                                // holds it, r stays null for the mail.
                                for (int ii = 0; (ii < v.telrevexBookingElt.Batiments.Count)&&(r==null); ii++)
                                {
                                    Batiment b = v.telrevexBookingElt.Batiments[ii];
                                    if (b.Rooms != null && b.Rooms.Count > 0)
                                    {
                                        for (int j = 0; j < b.Rooms.Count; j++)
                                        {
                                            if (b.Rooms[j].id == events[cur].roomId)
                                            {
                                                r = b.Rooms[j];
                                                bat = b;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                        AjouteDebug("verifyIfRommIsAccessible: no room for bat " + b.name);

                                }
                                events[cur].title = events[cur].Param2;
                                TELREVEXAwesomiumParams tvres = await deleteBookingEvent(v, events[cur].roomId, events[cur].eventId, "", false,true);
                                await prepareMailForConsent(v, r, events[cur], 2, false);
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[cur].compteur, "", 0);

                                log = new logs();
                                log.dt = DateTime.Now;
                                log.idElt = 0;
                                log.idUser = v.telrevexUser.Compteur;
                                log.type = 34;
                                log.Param1 = events[cur].roomName + " " + events[cur].StartDate.ToString("dd/MM/yyyy HH:mm:", provider) + " " + events[cur].title;
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);
                                events.RemoveAt(cur);
                            }

                            break;
                        // Drops every request row without deleting bookings or sending mail,
                        // logged as type 35.
                        case 5:
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(v.telrevexBookingElt.idBElt, "", 1);
                            events = new List<TELREVEXRoomEventBDD>();

                            log = new logs();
                            log.dt = DateTime.Now;
                            log.idElt = 0;
                            log.idUser = v.telrevexUser.Compteur;
                            log.type = 35;
                            log.Param1 = "delete all consent datas";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.sauveLogs(log, log.idUser);
                            break;
                    }
                    DateTime dt1 = DateTime.Now;
                    DateTime dt = new DateTime(dt1.Year, dt1.Month, dt1.Day, 0, 0, 0);

                    AjouteDebug("getConsentList event count=" + events.Count + " events=" + SerializeObject(events));

                    // Same listing as the mode 6 path: rows ended before today's midnight are
                    // purged, and the rest are returned.
                    res.products = new List<PEvents2>();
                    for (int i = 0; i < events.Count; i++)
                    {
                        PEvents2 pe = new PEvents2();
                        pe._StartDate = events[i].StartDate;
                        pe._EndDate = events[i].EndDate;

                        if (events[i].EndDate < dt)
                        {
                           v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXRoomEventDeleteSQL(events[i].compteur, "", 0);
                        }
                        else
                        {
                            pe.title = events[i].Param2;
                            pe.siteName = events[i].siteName;
                            pe.roomName = events[i].roomName;
                            pe.siteId = events[i].siteId;
                            pe.roomId = events[i].roomId;
                            pe.id = events[i].eventId;
                            pe.status = events[i].status;
                            pe.linked = events[i].linked;
                            pe.author = events[i].author;
                            pe.requestId = events[i].compteur;
                            res.products.Add(pe);
                        }
                    }


                }

            }
            catch (Exception e)
            {
                // The exception message is returned to the caller in res.error, and products stays
                // as it was when the failure happened.
                AjouteDebug("getConsentList Exception error:" + e.Message.ToString());
                res.error = "Exception error: " + e.Message.ToString();
            }
            return res;
        }

        /// <summary>
        /// Returns a quarter-hour occupancy code for the hour starting at dtStart. Each busy
        /// quarter adds 2, 4, 8 or 16 in time order, and a fully busy hour (30) is reported as 1.
        /// For example, the first and third quarters busy give 2 + 8 = 10, and a free hour gives 0.
        /// </summary>
        private int searchAppointmentsHeure(string path, Product prod, List<TELREVEXRoomTVToolsEventBDD> myEvents, DateTime dtStart)
        {
            int i = 0;
            if (searchAppointments(path, prod, myEvents, dtStart))
                i += 2;

            // dtStart is moved forward in place, so each check covers the next 15 minutes.
            dtStart = dtStart.AddMinutes(15);
            if (searchAppointments(path, prod, myEvents, dtStart))
                i += 4;

            dtStart = dtStart.AddMinutes(15);
            if (searchAppointments(path, prod, myEvents, dtStart))
                i += 8;

            dtStart = dtStart.AddMinutes(15);
            if (searchAppointments(path, prod, myEvents, dtStart))
                i += 16;

            // 30 is 2 + 4 + 8 + 16, so a fully busy hour is returned as 1.
            if (i == 30)
                i = 1;
            return i;
        }

        /// <summary>
        /// Returns true when any event overlaps the 15-minute slot starting at dtStart. The slot is
        /// half-open, so an event ending exactly at dtStart or starting exactly at dtEnd does not
        /// count. For example, a 10:00 to 10:15 event leaves the 10:15 slot free. An empty list
        /// gives false.
        /// </summary>
        private bool searchAppointments(string path, Product prod, List<TELREVEXRoomTVToolsEventBDD> myEvents, DateTime dtStart)
        {
            DateTime dtEnd = dtStart.AddMinutes(15);
            for (int i = 0; i < myEvents.Count; i++)
            {
                TELREVEXRoomTVToolsEventBDD rev = myEvents[i];
                if ((rev.StartDate < dtEnd) && (rev.EndDate > dtStart))
                {
                    return true;
                }
            }

            return false;
        }


    }
}
