/*
 * Keeps the calendars of two rooms in step for one synchronisation pair, in a single async pass of
 * the partial bookingSystem class. testSynchroBookingElt first resolves the pair's two room IDs to
 * positions inside p.TELREVEXBookingElts and caches them on bt. It then copies each room's loaded
 * event list and matches the copies against each other by start, end and name. Each event left
 * unmatched is either deleted, when it is itself a synced copy, or created in the other room's
 * calendar, and creations that come back with a conflict reason are queued as error entries in
 * bs.tse. The method reads and writes shared state on the Room objects (count, lastCount, ready,
 * lastDateSynchro, tvtrCopie) and on bt, so both rooms' events must be loaded and the rooms marked
 * ready before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviZo.sources;
using System.Globalization;
using System.Net;
namespace QuaviZo.booking
{
    partial class bookingSystem
    {
       
        /// <summary>
        /// Returns true only when a full sync pass ran. It returns false when the pair cannot be
        /// resolved, when either room is empty or not ready, or when neither event count changed
        /// and the 10-minute interval has not passed.
        /// </summary>
        public async Task<bool> testSynchroBookingElt(TELREVEXBookingSynchro bs, TELREVEXBookingSynchroElt bt, string root, TELREVEXActionLog telrevexActionLog)
        {
            // The position lookup runs only while bt.loaded is false. After it succeeds, the
            // cached indices are reused as they are, so they assume p.TELREVEXBookingElts and its
            // buildings and rooms keep the same order between calls.
            if (!bt.loaded)
            {
                // A zero in any of the four IDs, or a null or empty p.TELREVEXBookingElts, leaves
                // bt unloaded, and the method then returns false at the check below.
                if (bt.bookingID1 != 0 && bt.bookingID2 != 0 && bt.roomID1 != 0 && bt.roomID2 != 0 && p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
                {
                    // done ends all three loops once room 1 is found: the k loop uses break, and
                    // the j and i loops test !done in their conditions.
                    bool done = false;

                    for (int i = 0; i < p.TELREVEXBookingElts.Count && !done; i++)
                    {
                        // Only booking elements whose idBElt equals bookingID1 are searched. If
                        // several share that id, the first one containing roomID1 wins.
                        if (p.TELREVEXBookingElts[i].idBElt == bt.bookingID1){
                            // Elements with a null or empty building list are passed over without
                            // error.
                            if (p.TELREVEXBookingElts[i].Batiments != null && p.TELREVEXBookingElts[i].Batiments.Count > 0)
                            {
                                for (int j = 0; j < p.TELREVEXBookingElts[i].Batiments.Count && !done; j++)
                                {
                                    Batiment Be = p.TELREVEXBookingElts[i].Batiments[j];
                                    // Buildings with no rooms are skipped, and the j loop moves on
                                    // to the next building.
                                    if (Be.Rooms != null && Be.Rooms.Count > 0)
                                    {
                                        for (int k = 0; k < Be.Rooms.Count; k++)
                                        {
                                            if (Be.Rooms[k].id == bt.roomID1)
                                            {
                                                done = true;
                                                // Belt1 is stored 1-based and every later use
                                                // subtracts 1. For example, a match at i = 2 stores
                                                // Belt1 = 3 and reads element 2 again. Bat1 and
                                                // Room1 stay 0-based.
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
                    // Side 2 has its own flag, so it is looked up even when side 1 was not found.
                    // In that case the pair still stays unloaded.
                    bool done1 = false;
                    for (int i = 0; i < p.TELREVEXBookingElts.Count && !done1; i++)
                    {
                        // The second side is searched with the same rules as the first, including
                        // the first-match-wins order.
                        if (p.TELREVEXBookingElts[i].idBElt == bt.bookingID2)
                        {

                            if (p.TELREVEXBookingElts[i].Batiments != null && p.TELREVEXBookingElts[i].Batiments.Count > 0)
                            {
                                for (int j = 0; j < p.TELREVEXBookingElts[i].Batiments.Count && !done1; j++)
                                {
                                    Batiment Be = p.TELREVEXBookingElts[i].Batiments[j];
                                    if (Be.Rooms != null && Be.Rooms.Count > 0)
                                    {
                                        for (int k = 0; k < Be.Rooms.Count; k++)
                                        {
                                            if (Be.Rooms[k].id == bt.roomID2)
                                            {
                                                done1 = true;
                                                // Same 1-based convention as Belt1, undone by Belt2
                                                // - 1 wherever room 2 is reached.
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
                    // The pair is marked loaded only when both rooms were found. Otherwise the
                    // whole lookup is tried again on the next call.
                    if (done & done1) bt.loaded = true;
                }
            }

            // This covers both a lookup that failed just now and a bt that was never resolvable
            // because of a zero ID.
            if (!bt.loaded)
            {
                AjouteDebugSynchro("testSynchroBookingElt return false for " + bt.name);
                return false;
            }
            // The rooms are reached through the cached indices, with - 1 undoing the 1-based Belt
            // values.
            Room r1 = p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1].Rooms[bt.Room1];
            Room r2 = p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2].Rooms[bt.Room2];
            AjouteDebugSynchro("testSynchroBookingElt entre room=" + r1.name + " id=" + r1.id + "count=" + r1.count + " and room=" + r2.name + " id=" + r2.id + " count=" + r2.count);
            // Both rooms need at least one loaded event and must be ready. After any create or
            // delete, this method sets the written room's ready to false, so the pair stays idle
            // at this test until ready is true again.
            if (r1.count > 0 && r2.count > 0 && r1.ready && r2.ready)
                {
                    // doit is set when either room's event count differs from the count saved at
                    // the last pass, or when room 1's last pass is more than 10 minutes old.
                    // Example: counts 5 and 3 with lastCount 5 and 3 and a pass 12 minutes ago
                    // gives 12 > 10, so the pass runs; at 8 minutes the method returns false.
                    bool doit = false;
                    if (r1.lastCount != r1.count || r2.lastCount != r2.count)
                    {
                        doit = true;
                    }
                    // The fixed year-1900 value is treated as having no previous pass, so the
                    // timer rule is skipped and only a count change can start a pass. Only r1's
                    // date is tested here; r2's is written alongside it at the end.
                    if (r1.lastDateSynchro != new DateTime(1900, 1, 1))
                    {
                        // Measured against the local clock (DateTime.Now), which is also the clock
                        // used for the stamps written at the end.
                        TimeSpan ts = (DateTime.Now - r1.lastDateSynchro);
                        if (ts.TotalMinutes > 10) { doit = true; }
                    }
                    if (doit)
                    {
                        AjouteDebugSynchro("testSynchroBookingElt démarre procédure");
                        // The pair's event list is reset to empty at the start of each pass.
                        bt.TELREVEXRoomEvents = new List<TELREVEXRoomEvent>();
                        // lastCount is saved before any calendar write. A pass whose writes fail
                        // part-way is therefore not restarted by the count rule, only by the
                        // 10-minute rule.
                        r1.lastCount = r1.count;
                        r2.lastCount = r2.count;
                        // The work is done on copies so flags can be set freely. Flag 1 marks a
                        // copy from room 1 and flag 2 a copy from room 2. A room-1 copy gets flag
                        // 0 once it finds an identical room-2 event.
                        r1.tvtrCopie = new List<TELREVEXRoomEvent>();
                        r2.tvtrCopie = new List<TELREVEXRoomEvent>();
                        if (r1.tvtr != null && r1.tvtr.Count > 0)
                        {
                            for (int j = 0; j < r1.tvtr.Count; j++)
                            {
                                // tvtrCopie is filled in the same order as tvtr. The matching loop
                                // below relies on this when it passes r1.tvtr[j] for the copy
                                // found at position j.
                                TELREVEXRoomEvent re = r1.tvtr[j].copie();
                                re.flag = 1;
                                r1.tvtrCopie.Add(re);
                            }
                        }
                        else
                        {
                            // An empty room 1 leaves its copy list empty. Every room-2 event then
                            // counts as unmatched and goes on to be deleted or copied.
                            AjouteDebugSynchro("testSynchroBookingElt pas d'événement dans R1 (" + r1.name + ")!!");
                        }
                        if (r2.tvtr != null && r2.tvtr.Count > 0)
                        {
                            for (int j = 0; j < r2.tvtr.Count; j++)
                            {
                                TELREVEXRoomEvent re = r2.tvtr[j].copie();
                                re.flag = 2;
                                r2.tvtrCopie.Add(re);
                            }
                        }
                        else
                        {
                            // An empty room 2 skips the first direction. Every room-1 copy keeps
                            // flag 1 and is handled by the second direction.
                            AjouteDebugSynchro("testSynchroBookingElt pas d'événement dans R2 (" + r2.name + ")!!");
                        }

                        // First direction: each room-2 event is looked for among the room-1
                        // copies. If doit1 is still true afterwards, room 2 holds something room 1
                        // lacks.
                        if (r2.tvtrCopie != null && r2.tvtrCopie.Count > 0)
                        {
                            for (int k = 0; k < r2.tvtrCopie.Count; k++)
                            {
                                TELREVEXRoomEvent re = r2.tvtrCopie[k];
                                bool doit1 = true;
                                if (r1.tvtrCopie != null && r1.tvtrCopie.Count > 0)
                                {
                                    for (int j = 0; j < r1.tvtrCopie.Count; j++)
                                    {
                                        TELREVEXRoomEvent ret = r1.tvtrCopie[j];
                                    
                                        // An exact match needs equal start and equal end, and
                                        // compareName must accept the two names. If start and end
                                        // are equal but compareName rejects the names, nothing is
                                        // changed and the scan goes on.
                                        if (re.startTime == ret.startTime && re.endTime == ret.endTime)
                                        {
                                            if (compareName(re.name, ret.name))
                                            {
                                                // Flag 0 on the room-1 copy keeps the second
                                                // direction from copying that event back into room
                                                // 2. The break keeps that copy's match from being
                                                // undone by later entries.
                                                ret.flag = 0;
                                                AjouteDebugSynchro("r2.tvtrCopie trouvé identique pour name=" + re.name + " start:" + re.startTime.ToString("dd/MM/yyyy HH:mm") + " end:" + re.endTime.ToString("dd/MM/yyyy HH:mm"));
                                                doit1 = false;
                                                break;
                                            }
                                        }
                                        else {
                                            // With the same start but a different end, the action
                                            // log decides through
                                            // handleActionsLogEltInSynchroBoolingElt, which
                                            // receives the original room-1 event and the room-2
                                            // copy. Its answer overwrites doit1, so when several
                                            // room-1 events share the start, the last answer
                                            // counts unless an exact match breaks the loop
                                            // afterwards.
                                            if (re.startTime == ret.startTime) {
                                                doit1 = handleActionsLogEltInSynchroBoolingElt(r1.tvtr[j], r2.tvtrCopie[k], telrevexActionLog);                                                                
                                            }
                                        }
                                    }
                                }
                                if (doit1)
                                {
                                    AjouteDebugSynchro("r2.tvtrCopie pas identique pour name=" + re.name +" re.synchro=" + re.synchro + " start:" + re.startTime.ToString("dd/MM/yyyy HH:mm") + " end:" + re.endTime.ToString("dd/MM/yyyy HH:mm"));
                                    // rev.synchro is set to 1 on every event this method creates.
                                    // A room-2 event read back with a non-zero synchro and no
                                    // counterpart in room 1 is therefore deleted instead of being
                                    // copied into room 1.
                                    if (re.synchro != 0)
                                    {
                                        AjouteDebugSynchro("r2.tvtrCopie doit supprimer événement dans calendrier2 pour "+r2.name + " title=" + re.name);

                                        // The event is removed by its idEvent from room 2's
                                        // calendar. Marking room 2 not ready makes the next calls
                                        // return false at the ready test until room 2 is ready
                                        // again.
                                        string res = await deleteEventASync(p.TELREVEXBookingElts[bt.Belt2 - 1], p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2],r2,re.idEvent);
                                        r2.ready = false;
                                    }
                                    else
                                    {
                                        TELREVEXRoomEvent re2 = re.copie();
                                        // rev describes the new room-1 event. It targets r1.id,
                                        // takes its times, title and metadata from the room-2
                                        // event, and carries synchro = 1 so later passes recognise
                                        // it as a synced copy.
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
                                        // Before writing, room 1's calendar is checked again for
                                        // the event's day. That day's events are read into a copy
                                        // of r1, and the copy's tvtr is then scanned for the same
                                        // event.
                                        Room r = r1.copie();
                                        r.id = r1.id;
                                        bool doitjj=true;

                                        try
                                        {
                                            // startDate drops the time of day. For example, an
                                            // event at 14:30 on a given day is looked up from
                                            // midnight of that day.
                                            DateTime startDate = new DateTime(re.startTime.Year, re.startTime.Month, re.startTime.Day);
                                            chercheEvenementsRoomJour(p.TELREVEXBookingElts[bt.Belt1 - 1], p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1], r, true, 0, null, true, startDate, 1, false);
                                            if (r.tvtr !=null && r.tvtr.Count > 0)
                                            {
                                                for (int jj=0;jj<r.tvtr.Count;jj++) {
                                                    TELREVEXRoomEvent ret = r.tvtr[jj];
                                                    AjouteDebugSynchro("testSynchroBookingElt R[" + jj + "] name=" + ret.name + " synchro=" + ret.synchro + " start:" + ret.startTime.ToString("MM-dd HH:mm") + " end:" + ret.endTime.ToString("MM-dd HH:mm"));
                                                    // A hit needs equal start, equal end and equal name
                                                    // text. This check compares names with ==, while the
                                                    // other matching steps in this method use
                                                    // compareName.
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
                                            // A failed lookup is only logged. doitjj stays true,
                                            // so the event is still created.
                                            AjouteDebugSynchro("testSynchroBooking catch error1: " + ex.Message);
                                        }
                                        try
                                        {
                                            if (doitjj)
                                            {
                                                AjouteDebugSynchro("testSynchroBookingElt cree event description="+rev.description);
                                                // The conflict test below reads rev.reason after
                                                // this call; the returned string is not consulted.
                                                string res = await creeEvent(p.TELREVEXBookingElts[bt.Belt1 - 1], p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1], r1, rev);
                                                // Room 1 has just been written, so it is marked not
                                                // ready. The pair then waits at the ready test until
                                                // room 1 is ready again.
                                                r1.ready = false;
                                                // An error entry is built only when rev.reason
                                                // starts with conflitDetected and bs.tse.canSendMail
                                                // is true.
                                                if (rev.reason.StartsWith("conflitDetected") && bs.tse.canSendMail) {
                                                    string VALMEZAEventName = "";
                                                    string VALMEZAEventAuthorMail = "";
                                                    string VALMEZAEventAuthor = "";
                                                    string VALMEZAEventStartTime = "";
                                                    string VALMEZAEventEndTime = "";
                                                    AjouteDebugSynchro("conflitDetected");
                                                    // The reason is split on '¤'. Parts 1 to 5 are read
                                                    // as the conflicting event's name, author mail,
                                                    // author, start and end, and they stay empty when
                                                    // the split gives three parts or fewer.
                                                    List<string> sl = rev.reason.Split('¤').ToList();
                                                    if (sl != null && sl.Count > 3)
                                                    {
                                                        VALMEZAEventName = sl[1];
                                                        VALMEZAEventAuthorMail = sl[2];
                                                        VALMEZAEventAuthor = sl[3];
                                                        VALMEZAEventStartTime = sl[4];
                                                        VALMEZAEventEndTime = sl[5];
                                                    }
                                                    // A calendar name may carry a mail: prefix. Removing
                                                    // it leaves the room calendar's address, which is
                                                    // compared below ignoring letter case. Replace
                                                    // removes every occurrence of the prefix, not only
                                                    // the leading one.
                                                    string mail1 = r1.calendarName;
                                                    if (mail1.StartsWith("mail:")) mail1 = mail1.Replace("mail:","");
                                                    string mail2 = r2.calendarName;
                                                    if (mail2.StartsWith("mail:")) mail2 = mail2.Replace("mail:", "");
                                                    string evmailOBRELIA = "";
                                                    string evmailVALMEZA = "";
                                                    // An author address is kept only when it is neither
                                                    // room calendar's address. For example, an
                                                    // authorEmail equal to mail2 in any letter case
                                                    // leaves evmailOBRELIA empty.
                                                    if (rev.authorEmail.ToLower() != mail1.ToLower() && rev.authorEmail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailOBRELIA = rev.authorEmail;
                                                    }
                                                    if (VALMEZAEventAuthorMail.ToLower() != mail1.ToLower() && VALMEZAEventAuthorMail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailVALMEZA = VALMEZAEventAuthorMail;
                                                    }
                                                    // t keeps the new room-1 event in the *1 fields and
                                                    // the conflicting event in the *2 fields. newItem is
                                                    // set true only in this direction.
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
                                                    // The conflicting event's times are parsed as
                                                    // dd/MM/yyyy HH:mm under fr-FR, and on success the
                                                    // strings are shortened to times for the message. A
                                                    // parse failure is swallowed: the dates stay as t
                                                    // was built, and the strings stay as received.
                                                    CultureInfo provider = new CultureInfo("fr-FR");
                                                    try
                                                    {
                                                        t.startDate2 = DateTime.ParseExact(VALMEZAEventStartTime, "dd/MM/yyyy HH:mm", provider);
                                                        t.endDate2 = DateTime.ParseExact(VALMEZAEventEndTime, "dd/MM/yyyy HH:mm", provider);
                                                        VALMEZAEventStartTime = t.startDate2.ToShortTimeString();
                                                        VALMEZAEventEndTime = t.endDate2.ToShortTimeString();
                                                    }
                                                    catch { }
                                                    // bs.tse.compare reports whether an equivalent entry
                                                    // is already queued. Only entries it does not know
                                                    // get a message and are added, so a conflict seen
                                                    // again on a later pass is only logged.
                                                    if (!bs.tse.compare(t)) {
                                                        // The message depends on which addresses survived.
                                                        // The cases are only evmailVALMEZA, both, only
                                                        // evmailOBRELIA, or neither; the last gives a
                                                        // summary naming both authors and room 1.
                                                        if (evmailOBRELIA != "" || evmailVALMEZA !="")
                                                        {
                                                            if (evmailOBRELIA == "")
                                                            {
                                                                // Only the conflicting event's author is addressed,
                                                                // so the text starts from that event and names room
                                                                // 2.
                                                                string messageForMail = "message devant être envoyé à " + WebUtility.HtmlEncode(evmailVALMEZA) + "<br />";
                                                                messageForMail += "la réservation du " + rev.StartDate.ToShortDateString() + " à " + WebUtility.HtmlEncode(VALMEZAEventStartTime) + " pour la salle " + WebUtility.HtmlEncode(r2.name) + " <br />";
                                                                messageForMail += "Titre VALMEZA: " + WebUtility.HtmlEncode(VALMEZAEventName) + " <br />";
                                                                messageForMail += "est en conflit avec une autre réservation chez OBRELIA:<br />";
                                                                messageForMail += "Titre: OBRELIA: " + WebUtility.HtmlEncode(rev.title) + ", débutant à " + rev.StartDate.ToShortTimeString()+"<br />"; 
                                                                t.messageForMail = messageForMail;
                                                            }
                                                            else
                                                            {
                                                                // Both authors are addressed, and the text lists
                                                                // both events under room 1's name.
                                                                if (evmailOBRELIA != "" && evmailVALMEZA != "")
                                                                {
                                                                    string messageForMail = "message devant être envoyé à " + WebUtility.HtmlEncode(evmailOBRELIA) + " et à " +WebUtility.HtmlEncode(evmailVALMEZA) + "<br />";
                                                                    messageForMail += "Les réservations du " + rev.StartDate.ToShortDateString() + " pour la salle " + WebUtility.HtmlEncode(r1.name) + " sont en conflit <br />";
                                                                    messageForMail += "Calendrier OBRELIA, événement: " + WebUtility.HtmlEncode(rev.title) + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                    messageForMail += "Calendrier VALMEZA, événement: " + WebUtility.HtmlEncode(VALMEZAEventName) + " débutant à " + WebUtility.HtmlEncode(VALMEZAEventStartTime) + "<br />";
                                                                    t.messageForMail = messageForMail;
                                                                }
                                                                else
                                                                {
                                                                    // Only the new event's author is addressed, so the
                                                                    // text starts from the new event's title and start
                                                                    // time and then names the conflicting event.
                                                                    string messageForMail = "message devant être envoyé à " + WebUtility.HtmlEncode(evmailOBRELIA) +"<br />";
                                                                    messageForMail += "la réservation du " + rev.StartDate.ToShortDateString() + " à " +rev.StartDate.ToShortTimeString() + " pour la salle " + WebUtility.HtmlEncode(r1.name) + " <br />";
                                                                    messageForMail += "Titre: " + WebUtility.HtmlEncode(rev.title) + " <br />";
                                                                    messageForMail += "est en conflit avec une autre réservation chez VALMEZA:<br />";
                                                                    messageForMail += "Titre : " + WebUtility.HtmlEncode(VALMEZAEventName) + ", débutant à " + WebUtility.HtmlEncode(VALMEZAEventStartTime) + "<br />";
                                                                    t.messageForMail = messageForMail;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // With no author left to write to, the conflict
                                                            // summary lists both events with their authors'
                                                            // addresses.
                                                            t.messageForMail = "conflit VALMEZA & OBRELIA dans la salle:" + WebUtility.HtmlEncode(r1.name) + " le " + rev.StartDate.ToShortDateString() + "<br />";
                                                            t.messageForMail += "événement OBRELIA: " + WebUtility.HtmlEncode(rev.title) + " début:" + rev.StartDate.ToShortTimeString() + " fin:" + rev.EndDate.ToShortTimeString() + " auteur=" + WebUtility.HtmlEncode(rev.authorEmail) + "<br />";
                                                            t.messageForMail += "évenement VALMEZA:  " + WebUtility.HtmlEncode(VALMEZAEventName) + " début:" + WebUtility.HtmlEncode(VALMEZAEventStartTime) + " auteur=" + WebUtility.HtmlEncode(VALMEZAEventAuthorMail) + "<br />";
                                                        }                                                   
                                                        // lastSent records when the entry was queued, and
                                                        // modifs marks bs.tse as changed.
                                                        t.lastSent = DateTime.Now;
                                                        bs.tse.BElts.Add(t);                                      
                                                        bs.tse.modifs = true;
                                                    }
                                                    else
                                                    {
                                                      // Already-known conflicts are only logged, with t
                                                      // serialised for inspection.
                                                      AjouteDebugSynchro("testSynchroBookingElt trouvé même élément en erreur " + myTELREVEXHelper.SerializeObject(t));
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                // Reached when room 1 already holds an event with
                                                // the same start, end and name on that day.
                                                AjouteDebugSynchro("testSynchroBookingElt ne crée pas dans 1");
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // Creation and conflict failures are logged, and the
                                            // loop continues with the next room-2 event.
                                            AjouteDebugSynchro("testSynchroBooking catch error2: " + ex.Message);
                                        }
                                    }

                                }
                            }

                        }
                        // Second direction: room-1 copies still flagged 1 had no exact match in
                        // room 2. Each is deleted or copied into room 2, mirroring the first
                        // direction.
                        if (r1.tvtrCopie != null && r1.tvtrCopie.Count > 0)
                        {
                            for (int j = 0; j < r1.tvtrCopie.Count; j++)
                            {
                                TELREVEXRoomEvent re = r1.tvtrCopie[j];
                                // The action log is consulted for every room-1 copy, matched ones
                                // included, because the call comes before the flag test. A copy is
                                // acted on only when its flag is still 1 and the log returns true.
                                bool doit1 = handleActionsLogEltInSynchroBoolingElt(re, null, telrevexActionLog);
                                if (re.flag == 1 & doit1)
                                {
                                    // Same rule as for room 2: a synced copy with no counterpart
                                    // is removed from room 1's calendar, and room 1 is marked not
                                    // ready.
                                    if (re.synchro != 0)
                                    {
                                        AjouteDebugSynchro("testSynchroBookingElt doit supprimer événement dans calendrier1 pour "+r1.name + " title=" + re.name);
                                        string res = await deleteEventASync(p.TELREVEXBookingElts[bt.Belt1 - 1], p.TELREVEXBookingElts[bt.Belt1 - 1].Batiments[bt.Bat1],r1,re.idEvent);
                                        r1.ready = false;
                                    }
                                    else
                                    {
                                        // rev targets r2.id and carries synchro = 1, like the
                                        // room-1 copies made above.
                                        TELREVEXRoomEventBDD rev = new TELREVEXRoomEventBDD();
                                        rev.roomId = r2.id;
                                        rev.eventId = "";
                                        rev.StartDate = re.startTime;
                                        rev.EndDate = re.endTime;
                                        // When bt.special is 1, the room-2 title gets a fixed
                                        // prefix before the original name. The day check below
                                        // still compares re.name.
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
                                        // Same recheck against room 2's events for the event's
                                        // day, this time matching names with compareName.
                                        Room r = r2.copie();
                                        r.id = r2.id;
                                        bool doitjj=true;
                                        try
                                        {
                                            DateTime startDate = new DateTime(re.startTime.Year, re.startTime.Month, re.startTime.Day);
                                            chercheEvenementsRoomJour(p.TELREVEXBookingElts[bt.Belt2 - 1], p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2], r, true, 0, null, true, startDate, 1, false);
                                            if (r.tvtr != null && r.tvtr.Count > 0)
                                            {
                                                for (int jj = 0; jj < r.tvtr.Count; jj++)
                                                {
                                                    TELREVEXRoomEvent ret = r.tvtr[jj];
                                                    AjouteDebugSynchro("testSynchroBookingElt R1[" + jj + "] name=" + ret.name + " synchro=" + ret.synchro + " start:" + ret.startTime.ToString("MM-dd HH:mm") + " end:" + ret.endTime.ToString("MM-dd HH:mm"));
                                                    if (re.startTime == ret.startTime && re.endTime == ret.endTime)
                                                    {
                                                        if (compareName(re.name, ret.name))
                                                        {
                                                            AjouteDebugSynchro("testSynchroBookingElt trouvé identique R2");
                                                            doitjj = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed lookup is only logged. doitjj stays true,
                                            // so the event is still created in room 2.
                                            AjouteDebugSynchro("testSynchroBooking catch error2: " + ex.Message);
                                        }
                                        try
                                        {
                                            if (doitjj)
                                            {
                                                AjouteDebugSynchro("testSynchroBookingElt doit créer événementne crée pas dans 2 description="+rev.description);
                                                // Room 2 is written and marked not ready, which
                                                // holds the pair at the ready test until room 2 is
                                                // ready again.
                                                string res = await creeEvent(p.TELREVEXBookingElts[bt.Belt2 - 1], p.TELREVEXBookingElts[bt.Belt2 - 1].Batiments[bt.Bat2], r2, rev);
                                                r2.ready = false;
                                                // Same gate as the first direction: a
                                                // conflitDetected reason and permission to send
                                                // mail.
                                                if (rev.reason.StartsWith("conflitDetected") && bs.tse.canSendMail)
                                                {
                                                    string VALMEZAEventName = "";
                                                    string VALMEZAEventAuthorMail = "";
                                                    string VALMEZAEventAuthor = "";
                                                    string VALMEZAEventStartTime = "";
                                                    string VALMEZAEventEndTime = "";
                                                    AjouteDebugSynchro("conflitDetected");
                                                    // The reason is parsed as in the first direction:
                                                    // parts 1 to 5 give the conflicting event's name,
                                                    // author mail, author, start and end.
                                                    List<string> sl = rev.reason.Split('¤').ToList();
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
                                                    // The same address filter as above drops authors
                                                    // whose address is one of the two room calendars.
                                                    if (rev.authorEmail.ToLower() != mail1.ToLower() && rev.authorEmail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailOBRELIA = rev.authorEmail;
                                                    }
                                                    if (VALMEZAEventAuthorMail.ToLower() != mail1.ToLower() && VALMEZAEventAuthorMail.ToLower() != mail2.ToLower())
                                                    {
                                                        evmailVALMEZA = VALMEZAEventAuthorMail;
                                                    }
                                                    // The fields are mirrored so that room 1's side
                                                    // stays in the *1 fields. The conflicting event goes
                                                    // to mail1, title1 and the parsed startDate1 and
                                                    // endDate1, and the new room-2 event fills the *2
                                                    // fields. Unlike the first direction, newItem is not
                                                    // set.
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
                                                    // Parsing works as in the first direction, but the
                                                    // strings are not shortened afterwards. A failure
                                                    // leaves startDate1 and endDate1 as t was built.
                                                    CultureInfo provider = new CultureInfo("fr-FR");
                                                    try
                                                    {
                                                        t.startDate1 = DateTime.ParseExact(VALMEZAEventStartTime, "dd/MM/yyyy HH:mm", provider);
                                                        t.endDate1 = DateTime.ParseExact(VALMEZAEventEndTime, "dd/MM/yyyy HH:mm", provider);
                                                    }
                                                    catch { }
                                                    // Queued only when bs.tse.compare does not already
                                                    // know an equivalent entry.
                                                    if (!bs.tse.compare(t))
                                                    {
                                                        // The same four address cases as the first direction
                                                        // are used, but here rev is the event written to
                                                        // room 2.
                                                        if (evmailOBRELIA != "" || evmailVALMEZA != "")
                                                        {
                                                            if (evmailOBRELIA == "")
                                                            {
                                                                string messageForMail = "message devant être envoyé à " + WebUtility.HtmlEncode(evmailVALMEZA) + "<br />";
                                                                messageForMail += "La réservation du " + rev.StartDate.ToShortDateString() + " à " + WebUtility.HtmlEncode(VALMEZAEventStartTime) + " pour la salle " + WebUtility.HtmlEncode(r2.name) + " <br />";
                                                                messageForMail += "Titre VALMEZA: " + WebUtility.HtmlEncode(VALMEZAEventName) + " <br />";
                                                                messageForMail += "est en conflit avec une autre réservation chez OBRELIA:<br />";
                                                                messageForMail += "Titre OBRELIA " + WebUtility.HtmlEncode(rev.title) + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                t.messageForMail = messageForMail;
                                                            }
                                                            else
                                                            {
                                                                if (evmailOBRELIA != "" && evmailVALMEZA != "")
                                                                {
                                                                    string messageForMail = "message devant être envoyé à " + WebUtility.HtmlEncode(evmailOBRELIA) + " et à " + WebUtility.HtmlEncode(evmailVALMEZA) + "<br />";
                                                                    messageForMail += "Les réservations du " + rev.StartDate.ToShortDateString() + " pour la salle " + WebUtility.HtmlEncode(r1.name) + " sont en conflit <br />";
                                                                    messageForMail += "Calendrier OBRELIA, événement: " + WebUtility.HtmlEncode(rev.title) + ", débutant à " + rev.StartDate.ToShortTimeString() + "<br />";
                                                                    messageForMail += "Calendrier VALMEZA, événement: " + WebUtility.HtmlEncode(VALMEZAEventName) + " débutant à " + WebUtility.HtmlEncode(VALMEZAEventStartTime) + "<br />";
                                                                    t.messageForMail = messageForMail;
                                                                }
                                                                else
                                                                {
                                                                    string messageForMail = "message devant être envoyé à " + WebUtility.HtmlEncode(evmailOBRELIA) + "<br />";
                                                                    messageForMail += "La réservation du " + rev.StartDate.ToShortDateString() + " à " +rev.StartDate.ToShortTimeString() + " pour la salle " + WebUtility.HtmlEncode(r1.name) + " <br />";
                                                                    messageForMail += "Titre: " + WebUtility.HtmlEncode(rev.title) + " <br />";
                                                                    messageForMail += "est en conflit avec une autre réservation chez VALMEZA:<br />";
                                                                    messageForMail += "Titre : " + WebUtility.HtmlEncode(VALMEZAEventName) + ", débutant à " + WebUtility.HtmlEncode(VALMEZAEventStartTime)+"<br />";
                                                                    t.messageForMail = messageForMail;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // In this summary, rev is labelled as the VALMEZA
                                                            // event and the reason's event as the OBRELIA one,
                                                            // the reverse of the first direction's labels.
                                                            t.messageForMail = "conflit VALMEZA & OBRELIA dans la salle:" + WebUtility.HtmlEncode(r1.name) + " le " + rev.StartDate.ToShortDateString() + "<br />";
                                                            t.messageForMail += "événement VALMEZA: " + WebUtility.HtmlEncode(rev.title) + " début:" + rev.StartDate.ToShortTimeString() + " fin:" + rev.EndDate.ToShortTimeString() + " auteur=" + WebUtility.HtmlEncode(rev.authorEmail) + "<br />";
                                                            t.messageForMail += "évenement OBRELIA:  " + WebUtility.HtmlEncode(VALMEZAEventName) + " début:" + WebUtility.HtmlEncode(VALMEZAEventStartTime) + " auteur=" + WebUtility.HtmlEncode(VALMEZAEventAuthorMail) + "<br />";
                                                        }
                                                        // Stamped, added and flagged in the same way as in
                                                        // the first direction.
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
                                            else
                                            {
                                                // Reached when room 2 already holds an event with
                                                // the same start and end and a name that compareName
                                                // accepts on that day.
                                                AjouteDebugSynchro("testSynchroBookingElt ne crée pas dans 2");
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Logged and skipped, so the remaining room-1 copies
                                            // are still processed.
                                            AjouteDebugSynchro("testSynchroBooking catch error2: " + ex.Message);
                                        }
                        
                                    }

                                }
                            }
                        }
                        // Both rooms get the same pass time, and the 10-minute rule reads only
                        // r1's stamp. The stamps are written even when some creates or deletes
                        // failed, because those failures were caught above.
                        r1.lastDateSynchro = DateTime.Now;
                        r2.lastDateSynchro = DateTime.Now;

                        AjouteDebug("testSynchroBookingElt fin de procédure");
                        // true means a pass ran, not that every write succeeded.
                        return true;
                    }
                    else
                    {
                        // Neither count changed and room 1's last pass is at most 10 minutes old,
                        // or it has no previous pass.
                        return false;
                    }

                }
                else
                {
                    // An empty or not-ready room on either side skips the pass.
                    AjouteDebugSynchro("testSynchroBookingElt not ready for "+bt.name);
                    return false;
                }

        }

    }

}
