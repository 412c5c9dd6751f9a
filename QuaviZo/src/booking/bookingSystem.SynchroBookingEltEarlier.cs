/*
 * Keeps the event lists of two paired rooms in step. On its first call for a pairing element, the
 * method turns the booking and room ids into cached list indexes. On later calls it reuses them
 * and acts only when both rooms are ready and something has changed. Room 2 events are matched
 * against room 1 first: matched room 1 copies are marked, and unmatched room 2 events are either
 * deleted or copied into room 1. Unmarked room 1 events are then handled the same way towards room
 * 2. A creation whose reason reports a conflict becomes an error entry on bs.tse with a prepared
 * message text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;
using System.Data.SqlServerCe;
using System.Net.Sockets;
using chilkat;
using System.Net.Mail;
using QuaviZo.sources;

using System.Security.Cryptography;

using System.Globalization;

using Google.Apis;
using Google.Apis.Services;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Auth;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;


namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Returns true only when a synchronisation pass runs to its end. It returns false when the
        /// pair can't be resolved, when either room has a zero count or isn't ready, or when
        /// neither count changed and the last pass was at most ten minutes ago. bt is changed in
        /// place (loaded, the cached indexes, TELREVEXRoomEvents). The rooms get new lastCount,
        /// tvtrCopie, ready and lastDateSynchro values. telrevexActionLog is only handed on to
        /// handleActionsLogEltInSynchroBoolingElt.
        /// </summary>
        public async Task<bool> testSynchroBookingElt(TELREVEXBookingSynchro bs, TELREVEXBookingSynchroElt bt, string root, TELREVEXActionLog telrevexActionLog)
        {

            // Resolution runs only while loaded is false. Once it is set, the cached Belt, Bat and
            // Room indexes are used as they stand on every later call, without being searched
            // again.
            if (bt.loaded == false)
            {
                // Any zero booking or room id, or an absent or empty element list, leaves loaded
                // false. The check just below then ends the call, and the search is tried again on
                // the next call.
                if ((bt.bookingID1 != 0) && (bt.bookingID2 != 0) && (bt.roomID1 != 0) && (bt.roomID2 != 0) && (p != null) && (p.TELREVEXBookingElts != null) && (p.TELREVEXBookingElts.Count > 0))
                {
                    // done stops the outer and middle loops once room 1 is found. The break inside
                    // only leaves the room loop, so the flag is what ends the building loop.
                    bool done = false;

                    // Booking elements are matched on idBElt, then each of its buildings is
                    // scanned for a room whose id equals roomID1. The first hit in list order
                    // wins, even if another element or building holds the same room id.
                    for (int i = 0; i < p.TELREVEXBookingElts.Count && done == false; i++)
                    {
                        if (p.TELREVEXBookingElts[i].idBElt == bt.bookingID1)
                        {
                            if ((p.TELREVEXBookingElts[i].Batiments != null) && (p.TELREVEXBookingElts[i].Batiments.Count > 0))
                            {
                                for (int j = 0; j < p.TELREVEXBookingElts[i].Batiments.Count && done == false; j++)
                                {
                                    Batiment Be = p.TELREVEXBookingElts[i].Batiments[j];
                                    if ((Be.Rooms != null) && (Be.Rooms.Count > 0))
                                    {
                                        for (int k = 0; k < Be.Rooms.Count; k++)
                                        {
                                            if (Be.Rooms[k].id == bt.roomID1)
                                            {
                                                done = true;
                                                // Belt is stored one above the list index, and every
                                                // lookup below subtracts one again. For example, a
                                                // match at i = 2 stores 3, which is read back as
                                                // index 2. Bat and Room are stored as plain indexes.
                                                bt.Belt1 = i + 1;
                                                bt.Bat1 = j;
                                                bt.Room1 = k;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }
                    // Same search for the second side, using bookingID2 and roomID2. It has its
                    // own flag, so the first side's result has no effect on it.
                    bool done1 = false;
                    for (int i = 0; i < p.TELREVEXBookingElts.Count && done1 == false; i++)
                    {
                        if (p.TELREVEXBookingElts[i].idBElt == bt.bookingID2)
                        {
                            if ((p.TELREVEXBookingElts[i].Batiments != null) && (p.TELREVEXBookingElts[i].Batiments.Count > 0))
                            {

                                for (int j = 0; j < p.TELREVEXBookingElts[i].Batiments.Count && done1 == false; j++)
                                {
                                    Batiment Be = p.TELREVEXBookingElts[i].Batiments[j];
                                    if ((Be.Rooms != null) && (Be.Rooms.Count > 0))
                                    {

                                        for (int k = 0; k < Be.Rooms.Count; k++)
                                        {
                                            if (Be.Rooms[k].id == bt.roomID2)
                                            {
                                                done1 = true;
                                                bt.Belt2 = i + 1;
                                                bt.Bat2 = j;
                                                bt.Room2 = k;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }

                    // Both rooms must be found. If only one is, its indexes stay written on bt but
                    // loaded remains false, and the whole search repeats on the next call.
                    if ((done == true) && (done1 == true))
                    {
                        bt.loaded = true;
                    }
                    else
                    {
                    }
                }
            }
            if (bt.loaded == false)
            {
                AjouteDebugSynchro("testSynchroBookingElt return false for " + bt.name);
                return false;
            }

            // These indexes are read without bounds checks. They only point at the right rooms
            // while p.TELREVEXBookingElts and its buildings and rooms keep the order they had when
            // the pairing was resolved.
            Room r1 = p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1].Rooms[bt.Room1];
            Room r2 = p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2].Rooms[bt.Room2];

            AjouteDebugSynchro("testSynchroBookingElt entre room=" + r1.name + " id=" + r1.id + "count=" + r1.count + " and room=" + r2.name + " id=" + r2.id + " count=" + r2.count);

            // Both rooms need a count above zero and ready set to true. ready is set false below
            // after each create or delete, so a pair that just changed is skipped until ready
            // becomes true again.
            if ((r1.count > 0) && (r2.count > 0) && (r1.ready == true) && (r2.ready == true))
            {
                bool doit1 = false;
                // A count that differs from the one saved at the previous pass is enough to
                // trigger a run on its own.
                if ((r1.lastCount != r1.count) || (r2.lastCount != r2.count))
                {
                    doit1 = true;
                }
                // The 1900-01-01 value marks a room never synchronised, and then only the count
                // rule applies. Otherwise a gap of more than ten minutes since r1's last pass
                // forces a run even with unchanged counts. A last pass at 09:00 and a call at
                // 09:11 gives 11 minutes and runs; a call at 09:08 gives 8 minutes and doesn't.
                // Only r1's timestamp is tested.
                if (r1.lastDateSynchro != new DateTime(1900, 1, 1))
                {
                    TimeSpan ts = DateTime.Now - r1.lastDateSynchro;
                    if (ts.TotalMinutes > 10) doit1 = true;
                }

                // When neither rule fires, the method returns false without reading or writing
                // either calendar.
                if (doit1 == true)
                {
                    AjouteDebugSynchro("testSynchroBookingElt démarre procédure");
                    // The pairing's event list is reset to empty at the start of each run; nothing
                    // in this method fills it afterwards.
                    bt.TELREVEXRoomEvents = new List<TELREVEXRoomEvent>();
                    // Counts are saved before any calendar call. A pass that throws or stops
                    // midway still counts as seen, so the next call only reruns through the
                    // ten-minute rule or a new count change.
                    r1.lastCount = r1.count;
                    r2.lastCount = r2.count;

                    // Matching works on copies, so flags can be set without altering the rooms'
                    // own tvtr lists. flag 1 tags room 1 copies and flag 2 tags room 2 copies. The
                    // copies are built in list order, so index i in r1.tvtrCopie lines up with
                    // index i in r1.tvtr.
                    r1.tvtrCopie = new List<TELREVEXRoomEvent>();
                    r2.tvtrCopie = new List<TELREVEXRoomEvent>();
                    if (r1.tvtr != null && r1.tvtr.Count > 0)
                    {
                        for (int i = 0; i < r1.tvtr.Count; i++)
                        {
                            TELREVEXRoomEvent re = r1.tvtr[i].copie();
                            re.flag = 1;
                            r1.tvtrCopie.Add(re);
                        }
                    }
                    else
                    {
                        // An empty room 1 list leaves r1.tvtrCopie empty. Every room 2 event is
                        // then unmatched in the first pass, and the second pass has nothing to do.
                        AjouteDebugSynchro("testSynchroBookingElt pas d'événement dans R1 (" + r1.name + ")!!");
                    }
                    if (r2.tvtr != null && r2.tvtr.Count > 0)
                    {
                        for (int i = 0; i < r2.tvtr.Count; i++)
                        {
                            TELREVEXRoomEvent re = r2.tvtr[i].copie();
                            re.flag = 2;
                            r2.tvtrCopie.Add(re);
                        }
                    }
                    else
                    {
                        AjouteDebugSynchro("testSynchroBookingElt pas d'événement dans R2 (" + r2.name + ")!!");

                    }
                    // First pass. Each room 2 event looks for a room 1 copy with an equal start,
                    // an equal end and a name that compareName accepts. The partner found has its
                    // flag cleared to 0, which keeps it out of the second pass below.
                    if (r2.tvtrCopie != null && r2.tvtrCopie.Count > 0)
                    {
                        for (int k = 0; k < r2.tvtrCopie.Count; k++)
                        {
                            TELREVEXRoomEvent re = r2.tvtrCopie[k];
                            // doit starts true, meaning no partner has been found. It only turns
                            // false through an exact match or through the action-log call below.
                            bool doit = true;
                            if (r1.tvtrCopie != null && r1.tvtrCopie.Count > 0)
                            {
                                for (int i = 0; i < r1.tvtrCopie.Count; i++)
                                {
                                    TELREVEXRoomEvent ret = r1.tvtrCopie[i];
                                    if (re.startTime == ret.startTime && re.endTime == ret.endTime)
                                    {
                                        if (compareName(re.name,ret.name))
                                        {
                                            ret.flag = 0;
                                            AjouteDebugSynchro("r2.tvtrCopie trouvé identique pour name=" + re.name + " start:" + re.startTime.ToString("dd/MM/yyyy HH:mm") + " end:" + re.endTime.ToString("dd/MM/yyyy HH:mm"));
                                            doit = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // An equal start with a different end is not treated as a
                                        // match. handleActionsLogEltInSynchroBoolingElt decides
                                        // from the original room 1 event and this room 2 copy
                                        // whether the room 2 event still needs handling. The scan
                                        // goes on, so a later call of the same kind can replace
                                        // this value, and a later exact match sets it false and
                                        // stops the scan.
                                        if (re.startTime == ret.startTime)
                                        {
                                            doit = handleActionsLogEltInSynchroBoolingElt(r1.tvtr[i], r2.tvtrCopie[k], telrevexActionLog);
                                        }
                                    }
                                }
                            }
                            // An unmatched room 2 event is either removed from room 2 or copied
                            // into room 1, depending on its synchro value.
                            if (doit == true)
                            {
                                AjouteDebugSynchro("r2.tvtrCopie pas identique pour name=" + re.name + " re.synchro=" + re.synchro + " start:" + re.startTime.ToString("dd/MM/yyyy HH:mm") + " end:" + re.endTime.ToString("dd/MM/yyyy HH:mm"));
                                // Events created by this method carry synchro = 1, so a non-zero
                                // synchro marks an event as already synchronised. With no partner
                                // left in room 1, such an event is deleted from room 2 rather than
                                // copied back. The returned string of the delete is not checked.
                                if (re.synchro != 0)
                                {
                                    AjouteDebugSynchro("r2.tvtrCopie doit supprimer événement dans calendrier2 pour " + r2.name + " title=" + re.name);
                                    // The delete uses room 2's booking element and building
                                    // through the cached indexes (Belt2 minus one) and targets the
                                    // event by its idEvent.
                                    string res = await deleteEventASync(p.TELREVEXBookingElts[bt.Belt2 - 1], p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2], r2, re.idEvent);
                                    r2.ready = false;
                                }
                                else
                                {
                                    TELREVEXRoomEvent re2 = re.copie();
                                    // The record for room 1 gets room 1's id and an empty eventId,
                                    // and takes its dates, title and other fields from the room 2
                                    // event. synchro = 1 is set so the new copy is recognised as
                                    // synchronised on later passes. faitArgument is called only
                                    // after every field is set.
                                    TELREVEXRoomEventBDD rev = new TELREVEXRoomEventBDD();
                                    rev.roomId = r1.id;
                                    rev.eventId = "";
                                    rev.StartDate = re.startTime;
                                    rev.EndDate = re.endTime;
                                    rev.title = re.name;
                                    rev.description = re.description;
                                    rev.recurrence = re.recurrence;
                                    rev.exception = re.exception;
                                    rev.recurringEventId = re.recurringEventId;
                                    rev.alterName = re.alterName;
                                    rev.colorID = re.colorID;
                                    rev.author = re.author;
                                    rev.authorEmail = re.authorMail;
                                    rev.authorId = re.authorId;
                                    rev.status = re.status;
                                    rev.doNotShow = re.doNotShow;
                                    rev.anonymous = re.anonymous;
                                    rev.synchro = 1;
                                    rev.faitArgument();
                                    AjouteDebugSynchro("doit créer événement dans b1 " + re.start_time + " " + re.end_time + " " + re.name);

                                    // Before creating, room 1's events for the event's day are
                                    // read into a copy of r1, with its id set again on the copy.
                                    // This catches an identical event that the cached tvtr list
                                    // doesn't hold yet.
                                    Room r = r1.copie();
                                    r.id = r1.id;

                                    bool doitjj = true;
                                    try
                                    {

                                        // dts is midnight of the event's start day. A start at
                                        // 10:30 gives 00:00 of the same day, so the lookup covers
                                        // the whole day.
                                        DateTime dts = new DateTime(re.startTime.Year, re.startTime.Month, re.startTime.Day);
                                        chercheEvenementsRoomJour(p.TELREVEXBookingElts[bt.Belt1 - 1], p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1], r, true, 0, null, true, dts, 1, false);
                                        if (r.tvtr != null && r.tvtr.Count > 0)
                                        {
                                            for (int jj = 0; jj < r.tvtr.Count; jj++)
                                            {
                                                TELREVEXRoomEvent ret = r.tvtr[jj];
                                                AjouteDebugSynchro("testSynchroBookingElt R[" + jj + "] name=" + ret.name + " synchro=" + ret.synchro + " start:" + ret.startTime.ToString("MM-dd HH:mm") + " end:" + ret.endTime.ToString("MM-dd HH:mm"));
                                                // An event with the same start, the same end and an
                                                // exactly equal name (plain ==, not compareName)
                                                // blocks the creation. The loop doesn't break, so
                                                // every event of the day is still logged.
                                                if (re.startTime == ret.startTime && re.endTime == ret.endTime)
                                                {
                                                    if (re.name == ret.name)
                                                    {
                                                        AjouteDebugSynchro("testSynchroBookingElt trouvé identique R");
                                                        doitjj = false;
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // If the day lookup throws, doitjj is still true, so the
                                        // creation below is still attempted.
                                        AjouteDebugSynchro("testSynchroBooking catch error1: " + ex.Message);
                                    }

                                    try
                                    {
                                        if (doitjj == true)
                                        {
                                            AjouteDebugSynchro("testSynchroBookingElt cree event description=" + rev.description);
                                            // creeEvent writes the record into room 1, and r1 is
                                            // then marked not ready. rev.reason is read right
                                            // after the call; a value starting with
                                            // "conflitDetected" sends the flow into conflict
                                            // reporting.
                                            string res = await creeEvent(p.TELREVEXBookingElts[bt.Belt1 - 1], p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1], r1, rev);
                                            r1.ready = false;
                                            if (rev.reason.StartsWith("conflitDetected") == true)
                                            {
                                                // An error entry is built only when canSendMail is
                                                // true on bs.tse. Otherwise the conflict leaves no
                                                // trace beyond the created event.
                                                if (bs.tse.canSendMail == true)
                                                {
                                                    string VALMEZAEventName = "";
                                                    string VALMEZAEventAuthorMail = "";
                                                    string VALMEZAEventAuthor = "";
                                                    string VALMEZAEventStartTime = "";
                                                    string VALMEZAEventEndTime = "";
                                                    AjouteDebugSynchro("conflitDetected");

                                                    // The reason is split on '¤'. Field 0 holds the
                                                    // conflict marker, and fields 1 to 5 hold the other
                                                    // event's name, author mail, author, start and end.
                                                    // With too few fields all five stay empty strings.
                                                    List<String> sl = rev.reason.Split('¤').ToList();
                                                    if (sl != null && sl.Count > 3)
                                                    {
                                                        VALMEZAEventName = sl[1];
                                                        VALMEZAEventAuthorMail = sl[2];
                                                        VALMEZAEventAuthor = sl[3];
                                                        VALMEZAEventStartTime = sl[4];
                                                        VALMEZAEventEndTime = sl[5];
                                                    }
                                                    // Calendar names may start with "mail:", which is
                                                    // removed here so they can be compared with author
                                                    // addresses; for example "mail:abc" becomes "abc".
                                                    string mail1 = r1.calendarName;
                                                    if (mail1.StartsWith("mail:")) mail1 = mail1.Replace("mail:", "");
                                                    string mail2 = r2.calendarName;
                                                    if (mail2.StartsWith("mail:")) mail2 = mail2.Replace("mail:", "");
                                                    string evmailOBRELIA = "";
                                                    string evmailVALMEZA = "";
                                                    // Comparison ignores case through ToLower. An author
                                                    // whose address equals either room's calendar
                                                    // address is dropped, so only the address of a
                                                    // person other than the two calendars is kept for
                                                    // the message.
                                                    if (rev.authorEmail.ToLower() != mail1.ToLower() && rev.authorEmail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailOBRELIA = rev.authorEmail;
                                                    }
                                                    if (VALMEZAEventAuthorMail.ToLower() != mail1.ToLower() && VALMEZAEventAuthorMail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailVALMEZA = VALMEZAEventAuthorMail;
                                                    }
                                                    // The entry points back to the pairing through bt.id
                                                    // and both room ids. Side 1 holds the event just
                                                    // created in room 1, and side 2 holds the event it
                                                    // clashed with.
                                                    TELREVEXBookingSynchroErrorsElt t = new TELREVEXBookingSynchroErrorsElt();
                                                    t.id = bt.id;
                                                    t.roomID1 = bt.roomID1;
                                                    t.roomID2 = bt.roomID2;
                                                    t.roomName1 = r1.name;
                                                    t.roomName2 = r2.name;
                                                    t.mail1 = evmailOBRELIA;
                                                    t.mail2 = evmailVALMEZA;
                                                    t.title1 = rev.title;
                                                    t.title2 = VALMEZAEventName;
                                                    t.startDate1 = rev.StartDate;
                                                    t.endDate1 = rev.EndDate;
                                                    t.newItem = true;
                                                    CultureInfo provider = new CultureInfo("fr-FR");
                                                    try
                                                    {
                                                        // The texts are parsed with fr-FR and the exact
                                                        // "dd/MM/yyyy HH:mm" pattern. On success, the
                                                        // strings are cut to short times for the message
                                                        // text. On failure, both dates keep their default
                                                        // value and the raw strings go into the message
                                                        // unchanged.
                                                        t.startDate2 = DateTime.ParseExact(VALMEZAEventStartTime, "dd/MM/yyyy HH:mm", provider);
                                                        t.endDate2 = DateTime.ParseExact(VALMEZAEventEndTime, "dd/MM/yyyy HH:mm", provider);
                                                        VALMEZAEventStartTime = t.startDate2.ToShortTimeString();
                                                        VALMEZAEventEndTime = t.endDate2.ToShortTimeString();
                                                    }
                                                    catch
                                                    {

                                                    }
                                                    // compare on bs.tse decides whether this entry is
                                                    // already held. Only a new entry gets a message,
                                                    // lastSent, a place in BElts and modifs = true; a
                                                    // repeat is only logged.
                                                    if (bs.tse.compare(t) == false)
                                                    {
                                                        // The message shape depends on which addresses
                                                        // survived the filter: only the conflicting event's
                                                        // author, both authors, or only the created event's
                                                        // author. If neither survived, a general text naming
                                                        // both authors as they were read is written instead.
                                                        if (evmailOBRELIA != "" || evmailVALMEZA != "")
                                                        {
                                                            if (evmailOBRELIA == "")
                                                            {
                                                                string messageForMail2 = "message devant être envoyé à " + evmailVALMEZA + "<br />";
                                                                messageForMail2 += "la réservation du " + rev.StartDate.ToShortDateString() + " à " + VALMEZAEventStartTime + " pour la salle " + r2.name + " <br />";
                                                                messageForMail2 += "Titre VALMEZA: " + VALMEZAEventName + " <br />";
                                                                messageForMail2 += "est en conflit avec une autre réservation chez OBRELIA:<br />";
                                                                messageForMail2 += "Titre: OBRELIA: " + rev.title + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                t.messageForMail = messageForMail2;
                                                            }
                                                            else
                                                            if (evmailOBRELIA != "" && evmailVALMEZA != "")
                                                            {
                                                                string messageForMail2 = "message devant être envoyé à " + evmailOBRELIA + " et à " + evmailVALMEZA + "<br />";
                                                                messageForMail2 += "Les réservations du " + rev.StartDate.ToShortDateString() + " pour la salle " + r1.name + " sont en conflit <br />";
                                                                messageForMail2 += "Calendrier OBRELIA, événement: " + rev.title + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                messageForMail2 += "Calendrier VALMEZA, événement: " + VALMEZAEventName + " débutant à " + VALMEZAEventStartTime + "<br />";
                                                                t.messageForMail = messageForMail2;
                                                            }
                                                            else
                                                            {
                                                                string messageForMail2 = "message devant être envoyé à " + evmailOBRELIA + "<br />";
                                                                messageForMail2 += "la réservation du " + rev.StartDate.ToShortDateString() + " à " + rev.StartDate.ToShortTimeString() + " pour la salle " + r1.name + " <br />";
                                                                messageForMail2 += "Titre: " + rev.title + " <br />";
                                                                messageForMail2 += "est en conflit avec une autre réservation chez VALMEZA:<br />";
                                                                messageForMail2 += "Titre : " + VALMEZAEventName + ", débutant à " + VALMEZAEventStartTime + "<br />";
                                                                t.messageForMail = messageForMail2;

                                                            }
                                                        }
                                                        else
                                                        {
                                                            t.messageForMail = "conflit VALMEZA & OBRELIA dans la salle:" + r1.name + " le " + rev.StartDate.ToShortDateString() + "<br />";
                                                            t.messageForMail += "événement OBRELIA: " + rev.title + " début:" + rev.StartDate.ToShortTimeString() + " fin:" + rev.EndDate.ToShortTimeString() + " auteur=" + rev.authorEmail + "<br />";
                                                            t.messageForMail += "évenement VALMEZA:  " + VALMEZAEventName + " début:" + VALMEZAEventStartTime + " auteur=" + VALMEZAEventAuthorMail + "<br />";
                                                        }
                                                        // The entry is only stored with its time stamp; no
                                                        // mail is sent from this method.
                                                        t.lastSent = DateTime.Now;
                                                        bs.tse.BElts.Add(t);
                                                        bs.tse.modifs = true;
                                                    }
                                                    else
                                                    {
                                                        AjouteDebugSynchro("testSynchroBookingElt trouvé même élément en erreur " + myTELREVEXHelper.SerializeObject(t));
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            AjouteDebugSynchro("testSynchroBookingElt ne crée pas dans 1");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception from creeEvent or from the conflict block
                                        // is logged here, and the loop moves on to the next room 2
                                        // event.
                                        AjouteDebugSynchro("testSynchroBooking catch error2: " + ex.Message);
                                    }



                                }
                            }
                        }
                    }
                    // Second pass. Every room 1 copy, matched or not, is first passed to
                    // handleActionsLogEltInSynchroBoolingElt with no room 2 event. Only copies
                    // still flagged 1, meaning no partner was found in room 2, and approved by
                    // that call are acted on.
                    if (r1.tvtrCopie != null && r1.tvtrCopie.Count > 0)
                    {
                        for (int k = 0; k < r1.tvtrCopie.Count; k++)
                        {
                            TELREVEXRoomEvent re = r1.tvtrCopie[k];
                            bool doit = handleActionsLogEltInSynchroBoolingElt(re, null, telrevexActionLog);
                            if (re.flag == 1 && doit == true)
                            {
                                // Mirror of the room 2 rule: a synchronised room 1 event without a
                                // partner is deleted from room 1, and any other is copied into
                                // room 2.
                                if (re.synchro != 0)
                                {
                                    AjouteDebugSynchro("testSynchroBookingElt doit supprimer événement dans calendrier1 pour " + r1.name + " title=" + re.name);
                                    string res = await deleteEventASync(p.TELREVEXBookingElts[bt.Belt1 - 1], p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1], r1, re.idEvent);
                                    r1.ready = false;
                                }
                                else
                                {
                                    // The record for room 2 is built from the room 1 event as in
                                    // the first pass, including synchro = 1 and room 2's id.
                                    TELREVEXRoomEventBDD rev = new TELREVEXRoomEventBDD();
                                    rev.roomId = r2.id;
                                    rev.eventId = "";
                                    rev.StartDate = re.startTime;
                                    rev.EndDate = re.endTime;
                                    // When special equals 1 on the pairing, the title gets a fixed
                                    // approval-request prefix. Whether a later pass pairs the two
                                    // events again then depends on what compareName does with the
                                    // changed name.
                                    if (bt.special == 1) rev.title = "Demande d'approbation de VALMEZA : " + re.name; else rev.title = re.name;
                                    rev.description = re.description;
                                    rev.recurrence = re.recurrence;
                                    rev.exception = re.exception;
                                    rev.recurringEventId = re.recurringEventId;
                                    rev.colorID = re.colorID;
                                    rev.alterName = re.alterName;
                                    rev.author = re.author;
                                    rev.authorEmail = re.authorMail;
                                    rev.authorId = re.authorId;
                                    rev.status = re.status;
                                    rev.synchro = 1;
                                    rev.doNotShow = re.doNotShow;
                                    rev.anonymous = re.anonymous;
                                    rev.faitArgument();
                                    AjouteDebugSynchro("doit créer événement dans b2 " + re.start_time + " " + re.end_time + " " + re.name);
                                    // Same day check as in the first pass, run on a copy of r2
                                    // with its id set again. Here the name test goes through
                                    // compareName instead of plain equality.
                                    Room r = r2.copie();
                                    r.id = r2.id;

                                    bool doitjj = true;
                                    try
                                    {
                                        // Midnight of the start day again, so the lookup in room 2
                                        // covers the whole day of the event.
                                        DateTime dts = new DateTime(re.startTime.Year, re.startTime.Month, re.startTime.Day);
                                        chercheEvenementsRoomJour(p.TELREVEXBookingElts[bt.Belt2 - 1], p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2], r, true, 0, null, true, dts, 1, false);
                                        if (r.tvtr != null && r.tvtr.Count > 0)
                                        {
                                            for (int jj = 0; jj < r.tvtr.Count; jj++)
                                            {
                                                TELREVEXRoomEvent ret = r.tvtr[jj];
                                                AjouteDebugSynchro("testSynchroBookingElt R1[" + jj + "] name=" + ret.name + " synchro=" + ret.synchro + " start:" + ret.startTime.ToString("MM-dd HH:mm") + " end:" + ret.endTime.ToString("MM-dd HH:mm"));
                                                if (re.startTime == ret.startTime && re.endTime == ret.endTime && compareName(re.name, ret.name))
                                                {
                                                    AjouteDebugSynchro("testSynchroBookingElt trouvé identique R2");
                                                    doitjj = false;
                                                }

                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed lookup leaves doitjj true, so the creation
                                        // below still runs.
                                        AjouteDebugSynchro("testSynchroBooking catch error2: " + ex.Message);
                                    }

                                    try
                                    {
                                        if (doitjj == true)
                                        {
                                            AjouteDebugSynchro("testSynchroBookingElt doit créer événementne crée pas dans 2 description=" + rev.description);
                                            // The record is written into room 2, and r2 is then
                                            // marked not ready. The conflict test on rev.reason
                                            // follows the same rule as in the first pass.
                                            string res = await creeEvent(p.TELREVEXBookingElts[bt.Belt2 - 1], p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2], r2, rev);
                                            r2.ready = false;
                                            if (rev.reason.StartsWith("conflitDetected") == true)
                                            {
                                                if (bs.tse.canSendMail == true)
                                                {
                                                    string VALMEZAEventName = "";
                                                    string VALMEZAEventAuthorMail = "";
                                                    string VALMEZAEventAuthor = "";
                                                    string VALMEZAEventStartTime = "";
                                                    string VALMEZAEventEndTime = "";
                                                    AjouteDebugSynchro("conflitDetected");

                                                    // Same '¤' split as above, giving the name, author
                                                    // mail, author, start and end of the event in
                                                    // conflict.
                                                    List<String> sl = rev.reason.Split('¤').ToList();
                                                    if (sl != null && sl.Count > 3)
                                                    {
                                                        VALMEZAEventName = sl[1];
                                                        VALMEZAEventAuthorMail = sl[2];
                                                        VALMEZAEventAuthor = sl[3];
                                                        VALMEZAEventStartTime = sl[4];
                                                        VALMEZAEventEndTime = sl[5];
                                                    }
                                                    string mail1 = r1.calendarName;
                                                    if (mail1.StartsWith("mail:")) mail1 = mail1.Replace("mail:", "");
                                                    string mail2 = r2.calendarName;
                                                    if (mail2.StartsWith("mail:")) mail2 = mail2.Replace("mail:", "");
                                                    string evmailOBRELIA = "";
                                                    string evmailVALMEZA = "";
                                                    // In this direction the roles are swapped: the
                                                    // created event belongs to room 2 and the parsed
                                                    // conflict to room 1. As in the first direction, an
                                                    // author who is a person is kept (rev's in
                                                    // evmailOBRELIA, the conflict's in evmailVALMEZA);
                                                    // the mail1 and mail2 fields below take them swapped.
                                                    if (rev.authorEmail.ToLower() != mail1.ToLower() && rev.authorEmail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailOBRELIA = rev.authorEmail;
                                                    }
                                                    if (VALMEZAEventAuthorMail.ToLower() != mail1.ToLower() && VALMEZAEventAuthorMail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailVALMEZA = VALMEZAEventAuthorMail;
                                                    }
                                                    // Compared with the first direction, the sides are
                                                    // swapped: side 2 holds the event just created in
                                                    // room 2, and side 1 holds the parsed event it
                                                    // clashed with, matching the room ids stored on the
                                                    // entry.
                                                    TELREVEXBookingSynchroErrorsElt t = new TELREVEXBookingSynchroErrorsElt();
                                                    t.id = bt.id;
                                                    t.roomID1 = bt.roomID1;
                                                    t.roomID2 = bt.roomID2;
                                                    t.roomName1 = r1.name;
                                                    t.roomName2 = r2.name;
                                                    t.mail2 = evmailOBRELIA;
                                                    t.mail1 = evmailVALMEZA;
                                                    t.title2 = rev.title;
                                                    t.title1 = VALMEZAEventName;
                                                    t.startDate2 = rev.StartDate;
                                                    t.endDate2 = rev.EndDate;
                                                    // The parsed dates go to side 1. In this direction
                                                    // the strings are not shortened afterwards, so the
                                                    // message shows them as they were read.
                                                    CultureInfo provider = new CultureInfo("fr-FR");
                                                    try
                                                    {
                                                        t.startDate1 = DateTime.ParseExact(VALMEZAEventStartTime, "dd/MM/yyyy HH:mm", provider);
                                                        t.endDate1 = DateTime.ParseExact(VALMEZAEventEndTime, "dd/MM/yyyy HH:mm", provider);
                                                    }
                                                    catch
                                                    {

                                                    }
                                                    // As above, only an entry that compare doesn't find
                                                    // already held is given a message and added to BElts
                                                    // with modifs set.
                                                    if (bs.tse.compare(t) == false)
                                                    {
                                                        if (evmailOBRELIA != "" || evmailVALMEZA != "")
                                                        {
                                                            if (evmailOBRELIA == "")
                                                            {
                                                                // Messages from this direction carry a "(2)" marker,
                                                                // which tells apart texts written by the room 1 to
                                                                // room 2 pass.
                                                                string messageForMail2 = "message devant être envoyé à " + evmailVALMEZA + " (2)<br />";
                                                                messageForMail2 += "La réservation du " + rev.StartDate.ToShortDateString() + " à " + VALMEZAEventStartTime + " pour la salle " + r2.name + " <br />";
                                                                messageForMail2 += "Titre VALMEZA: " + VALMEZAEventName + " <br />";
                                                                messageForMail2 += "est en conflit avec une autre réservation chez OBRELIA:<br />";
                                                                messageForMail2 += "Titre OBRELIA " + rev.title + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                t.messageForMail = messageForMail2;
                                                            }
                                                            else
                                                            if (evmailOBRELIA != "" && evmailVALMEZA != "")
                                                            {
                                                                string messageForMail2 = "message devant être envoyé à " + evmailOBRELIA + " et à " + evmailVALMEZA + " (2)<br />";
                                                                messageForMail2 += "Les réservations du " + rev.StartDate.ToShortDateString() + " pour la salle " + r1.name + " sont en conflit <br />";
                                                                messageForMail2 += "Calendrier OBRELIA, événement: " + rev.title + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                messageForMail2 += "Calendrier VALMEZA, événement: " + VALMEZAEventName + " débutant à " + VALMEZAEventStartTime + "<br />";
                                                                t.messageForMail = messageForMail2;
                                                            }
                                                            else
                                                            {
                                                                string messageForMail2 = "message devant être envoyé à " + evmailOBRELIA + " (2)<br />";
                                                                messageForMail2 += "La réservation du " + rev.StartDate.ToShortDateString() + " à " + rev.StartDate.ToShortTimeString() + " pour la salle " + r1.name + " <br />";
                                                                messageForMail2 += "Titre: " + rev.title + " <br />";
                                                                messageForMail2 += "est en conflit avec une autre réservation chez VALMEZA:<br />";
                                                                messageForMail2 += "Titre : " + VALMEZAEventName + ", débutant à " + VALMEZAEventStartTime + "<br />";
                                                                t.messageForMail = messageForMail2;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            t.messageForMail = "conflit VALMEZA & OBRELIA dans la salle:" + r1.name + " le " + rev.StartDate.ToShortDateString() + " (2)<br />";
                                                            t.messageForMail += "événement VALMEZA: " + rev.title + " début:" + rev.StartDate.ToShortTimeString() + " fin:" + rev.EndDate.ToShortTimeString() + " auteur=" + rev.authorEmail + "<br />";
                                                            t.messageForMail += "évenement OBRELIA:  " + VALMEZAEventName + " début:" + VALMEZAEventStartTime + " auteur=" + VALMEZAEventAuthorMail + "<br />";
                                                        }
                                                        t.lastSent = DateTime.Now;
                                                        bs.tse.BElts.Add(t);
                                                        bs.tse.modifs = true;
                                                    }
                                                    else
                                                    {
                                                        AjouteDebugSynchro("testSynchroBookingElt trouvé même élément en erreur " + myTELREVEXHelper.SerializeObject(t));
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            AjouteDebugSynchro("testSynchroBookingElt ne crée pas dans 2");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Failures while creating in room 2 or while reporting its
                                        // conflict are logged, and the loop goes on with the next
                                        // room 1 copy.
                                        AjouteDebugSynchro("testSynchroBooking catch error2: " + ex.Message);
                                    }

                                }
                            }
                        }
                    }

                    // Both rooms get the end time of this pass, which the ten-minute rule reads on
                    // the next call. The early returns leave these stamps unchanged.
                    r1.lastDateSynchro = DateTime.Now;
                    r2.lastDateSynchro = DateTime.Now;
                    AjouteDebug("testSynchroBookingElt fin de procédure");
                    return true;
                }
                // Reached when neither count changed and the last pass was no more than ten
                // minutes ago.
                return false;
            }

            // Reached when either room has a zero count or isn't ready, for example right after a
            // pass changed one of its calendars.
            AjouteDebugSynchro("testSynchroBookingElt not ready for " + bt.name);
            return false;

        }

    }
}
