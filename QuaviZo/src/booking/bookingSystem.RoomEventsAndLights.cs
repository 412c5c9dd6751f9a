/*
 * Keeps each building's booking data current and drives the room status lights, as part of the
 * bookingSystem class. chercheEvenementsBatimentChange is the polling entry point: it turns
 * pending job files and each room's change code into calls to chercheEvenementsRoom. That method
 * skips rooms with a recent error or a pending job file, then dispatches on the booking mode to a
 * mode-specific fetcher. After the room loop, the polling step drives the lights, either as a
 * building-wide relay output from a daily time window or as a green/red state per room, and it
 * rebuilds floors when any room was refetched. Light commands are written as job files under
 * wsNew\jobs, and two plain-text logs are appended to and trimmed here. The room fields change,
 * lastError, lastChange, lastChangeNotify and lastEWSDate carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using System.Linq;

using System.IO;


using Microsoft.Exchange.WebServices.Data;
using System.Data.SqlServerCe;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Builds the display form of one stored booking for room r by copying the record field by
        /// field, shifting its times between zones and expanding attachment paths. zone and
        /// localZone are only applied when both are given.
        /// </summary>
        private TVTRoomEvent getTVTRoomEvent(Room r, TVTRoomTVToolsEventBDD rte, bool mustAddTitle, bool mustAddAuthor, TimeZoneInfo zone, TimeZoneInfo localZone)
        {
            try
            {
                TVTRoomEvent tvtRE = new TVTRoomEvent();
                tvtRE.id = rte.compteur;

                // When titles are not wanted, the author stands in as the event name and the
                // description is blanked, so no title or description text reaches the output.
                if (mustAddTitle)
                {
                    tvtRE.name = rte.title;
                    tvtRE.description = rte.description;
                }
                else
                {
                    tvtRE.name = rte.author;
                    tvtRE.description = "";
                }
                tvtRE.room_name = r.name;

                // Stored times are read as wall-clock times in localZone, turned into UTC, then
                // into zone. For example, with localZone at UTC+1 and zone at UTC+3, a stored
                // 10:00 becomes 09:00 UTC and then 12:00. SpecifyKind(Unspecified) is needed
                // because ConvertTimeToUtc rejects a Local or Utc kind that does not match the
                // source zone.
                DateTime dts = rte.StartDate;
                if ((zone != null) && (localZone != null))
                {
                    dts = DateTime.SpecifyKind(dts, DateTimeKind.Unspecified);
                    DateTime d1 = TimeZoneInfo.ConvertTimeToUtc(dts, localZone);
                    dts = TimeZoneInfo.ConvertTimeFromUtc(d1, zone);
                }
                // Each time is kept twice: as a sortable text form with seconds, and as the
                // converted DateTime for code that compares times.
                tvtRE.start_time = dts.ToString("yyyy-MM-dd HH:mm:ss");
                tvtRE.startTime = dts;

                dts = rte.EndDate;
                if ((zone != null) && (localZone != null))
                {
                    dts = DateTime.SpecifyKind(dts, DateTimeKind.Unspecified);
                    DateTime d1 = TimeZoneInfo.ConvertTimeToUtc(dts, localZone);
                    dts = TimeZoneInfo.ConvertTimeFromUtc(d1, zone);
                }
                tvtRE.end_time = dts.ToString("yyyy-MM-dd HH:mm:ss");
                tvtRE.endTime = dts;
                tvtRE.idEvent = rte.compteur.ToString();
                tvtRE.author = rte.author;
                tvtRE.participants = rte.participants;

                // An attachment is stored as "display name;file path". The path is given the
                // booking files folder prefix unless it already holds "TVTCloud:".
                if (rte.attachment1 != "")
                {
                    string[] parts = rte.attachment1.Split(';');

                    // A value without a ';' gives a single part, so the attachment and its name
                    // are left unset rather than half filled.
                    if ((parts != null) && (parts.Count() > 1))
                    {
                        // For example, "Agenda;a1b2.pdf" gives attName1 "Agenda" and attachment1
                        // "TVTCloud:/Medias/misc/Booking/files/a1b2.pdf".
                        // "Agenda;TVTCloud:/x/a.pdf" keeps the path as it is.
                        if (!parts[1].Contains("TVTCloud:"))
                        {
                            tvtRE.attachment1 = "TVTCloud:/Medias/misc/Booking/files/" + parts[1];
                        }
                        else
                        {
                            tvtRE.attachment1 = parts[1];
                        }
                        tvtRE.attName1 = parts[0];
                    }
                }

                if (rte.attachment2 != "")
                {
                    string[] parts = rte.attachment2.Split(';');

                    if ((parts != null) && (parts.Count() > 1))
                    {
                        if (!parts[1].Contains("TVTCloud:"))
                        {
                            tvtRE.attachment2 = "TVTCloud:/Medias/misc/Booking/files/" + parts[1];
                        }
                        else
                        {
                            tvtRE.attachment2 = parts[1];
                        }
                        tvtRE.attName2 = parts[0];
                    }
                }

                if (rte.attachment3 != "")
                {
                    string[] parts = rte.attachment3.Split(';');

                    if ((parts != null) && (parts.Count() > 1))
                    {
                        if (!parts[1].Contains("TVTCloud:"))
                        {
                            tvtRE.attachment3 = "TVTCloud:/Medias/misc/Booking/files/" + parts[1];
                        }
                        else
                        {
                            tvtRE.attachment3 = parts[1];
                        }
                        tvtRE.attName3 = parts[0];
                    }
                }

                tvtRE.colorID = rte.colorID;
                tvtRE.categories = rte.categories;
                tvtRE.location = rte.location;
                tvtRE.alterName = rte.alterName;
                tvtRE.recurrence = rte.recurrence;
                tvtRE.exception = rte.exception;
                // The recurring event id and the conference code are turned into strings for the
                // display type.
                tvtRE.recurringEventId = rte.recurringEventId.ToString();
                tvtRE.placeN = rte.placeN;
                tvtRE.placeT = rte.placeT;
                tvtRE.signage_name = r.signageName;
                tvtRE.status = rte.status;
                tvtRE.linked = rte.linked;
                // realAuthor always holds the author, even when name was replaced by the author
                // above, so the true author is still known whichever naming was chosen.
                tvtRE.realAuthor = rte.author;
                tvtRE.authorMail = rte.authorMail;
                tvtRE.recurrenceType = rte.recurrenceType;
                tvtRE.synchro = rte.synchro;
                tvtRE.confCode = rte.confCode.ToString();
                tvtRE.doNotShow = rte.doNotShow;
                tvtRE.anonymous = rte.anonymous;

                return tvtRE;
            }
            catch (Exception e)
            {
                // Any exception while mapping is logged and the method returns null, so callers
                // must expect null instead of a partial event.
                AjouteDebug("getTVTRoomEvent Exception: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Fetches the events of one room from its booking backend and returns the backend's JSON,
        /// or "" for modes that return nothing. Afterwards it reruns the multi-room rebuild for the
        /// room unless told not to. mode 0 is the polling call from
        /// chercheEvenementsBatimentChange, and only that mode is held back by a recent error or a
        /// pending job file.
        /// </summary>
        public String chercheEvenementsRoom(TVTBookingElt t, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl, bool modeStats, bool neRefaitPasMulitple = false)
        {
            String retJson = "";

            try
            {
                // Rooms whose calendar name starts with "Ids=" are not fetched from any backend.
                // They still reach the multi-room rebuild below.
                if (!r.calendarName.StartsWith("Ids="))
                {
                    if (mode == 0)
                    {
                        DateTime now = DateTime.Now;
                        TimeSpan span = now.Subtract(r.lastError);

                        // A room that failed less than 15 minutes ago is skipped. For example, an
                        // error at 10:00 blocks polling until 10:15.
                        if (span.TotalMinutes < 15)
                        {
                            int attente = 60 - (int)span.TotalMinutes;
                            if (p.modeDebug) AjouteDebug("cannot work on room name=" + r.name + " , due to lastError= " + r.lastError.ToShortDateString() + " " + r.lastError.ToShortTimeString() + ". restart in " + attente + " min");
                            // Resetting change and lastEWSDate here marks the room as handled, so
                            // the caller does not retry it on every pass while it is blocked.
                            r.change = 0;
                            r.lastEWSDate = DateTime.Now;
                            return "";
                        }

                        // A per-room file under misc\booking marks a job in progress. The method
                        // then returns at once, without the multi-room rebuild and without
                        // resetting change, so the room stays pending for a later pass.
                        string roomJobFile = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + r.id + ".txt";
                        if (System.IO.File.Exists(roomJobFile))
                        {
                            AjouteDebug("cannot work on room name=" + r.name + " , due to WebSocket job");
                            return "";
                        }
                    }

                    // Only modes 0 and 1 return JSON. Modes 2, 4 and 5 update through their own
                    // methods and leave retJson empty, and any other mode fetches nothing. Mode 1
                    // is given the current time and 0 extra days.
                    switch (t.mode)
                    {
                        case 0: retJson = chercheEvenementsRoomG(t, bat, r, force, mode, gpl); break;
                        case 1: retJson = chercheEvenementsRoomE(t, bat, r, force, mode, gpl, modeStats, DateTime.Now, 0); break;
                        case 2: chercheEvenementsRoomRequea(t, bat, r, force); break;
                        case 4: chercheEvenementsRoomGRR(t, bat, r, force, mode); break;
                        case 5: chercheEvenementsRoomICal(t, bat, r, force, mode); break;
                    }
                }

                // The rebuild runs for every room that got past the early returns, "Ids=" rooms
                // included, and it runs after the backend fetch so that it sees the fresh events.
                if (!neRefaitPasMulitple)
                {
                    refaitEvenementsRoomMultiple(t, bat, r.id, gpl, force);
                }
                else
                {
                    AjouteDebug("ne refait pas refaitEvenementsRoomMultiple");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsRoom Exception: " + e.Message);
            }

            // This reset runs even after a caught exception. Stats runs leave change and
            // lastEWSDate alone, so they do not disturb the polling state.
            if (!modeStats)
            {
                r.change = 0;
                r.lastEWSDate = DateTime.Now;
            }

            return retJson;
        }

        /// <summary>
        /// Same gating and dispatch as chercheEvenementsRoom, except that mode 1 receives the
        /// caller's start date and day count. No multi-room rebuild follows.
        /// </summary>
        public String chercheEvenementsRoomJour(TVTBookingElt t, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl, bool modeStats, DateTime dtSpecial, int nbJourSpecial,bool neRefaitPasMulitple = false)
        {
            String retJson = "";

            try
            {
                if (!r.calendarName.StartsWith("Ids="))
                {
                    if (mode == 0)
                    {
                        DateTime now = DateTime.Now;
                        TimeSpan span = now.Subtract(r.lastError);

                        if (span.TotalMinutes < 15)
                        {
                            int attente = 60 - (int)span.TotalMinutes;
                            if (p.modeDebug) AjouteDebug("cannot work on room name=" + r.name + " , due to lastError= " + r.lastError.ToShortDateString() + " " + r.lastError.ToShortTimeString() + ". restart in " + attente + " min");
                            r.change = 0;
                            r.lastEWSDate = DateTime.Now;
                            return "";
                        }

                        string roomJobFile = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + r.id + ".txt";
                        if (System.IO.File.Exists(roomJobFile))
                        {
                            AjouteDebug("cannot work on room name=" + r.name + " , due to WebSocket job");
                            return "";
                        }
                    }

                    switch (t.mode)
                    {
                        case 0: retJson = chercheEvenementsRoomG(t, bat, r, force, mode, gpl); break;
                        // dtSpecial and nbJourSpecial go only to the mode 1 fetcher. The other
                        // modes ignore them.
                        case 1: retJson = chercheEvenementsRoomE(t, bat, r, force, mode, gpl, modeStats, dtSpecial, nbJourSpecial); break;
                        case 2: chercheEvenementsRoomRequea(t, bat, r, force); break;
                        case 4: chercheEvenementsRoomGRR(t, bat, r, force, mode); break;
                        case 5: chercheEvenementsRoomICal(t, bat, r, force, mode); break;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsRoom Exception: " + e.Message);
            }

            if (!modeStats)
            {
                r.change = 0;
                r.lastEWSDate = DateTime.Now;
            }

            return retJson;
        }

        /// <summary>
        /// Fetches a room's events between dtStart and dtEnd with recurrences taken into account.
        /// Only mode 0 does anything, and every other mode returns "". Exceptions are logged and
        /// also give "".
        /// </summary>
        public String chercheEvenementsRoomAvecRecurrence(TVTBookingElt t, Room r, DateTime dtStart, DateTime dtEnd)
        {
            String retJson = "";

            try
            {
                switch (t.mode)
                {
                    case 0: retJson = chercheEvenementsRoomGRecurrence(t, r,dtStart, dtEnd); break;
                    case 1: break;
                    case 2: break;
                    case 4: break;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsRoomAvecRecurrence Exception: " + e.Message);
            }

            return retJson;
        }
        
        /// <summary>
        /// Returns stats for nbJours days from startDate, for modes 0 and 1 only, and "" otherwise.
        /// There is no try/catch, so backend exceptions reach the caller.
        /// </summary>
        public String chercheStatsRoom(TVTBookingElt t, Batiment bat, Room r, DateTime startDate, int nbJours)
        {
            switch (t.mode)
            {
                case 0: return chercheStatsG(t, bat, r, startDate, nbJours);
                case 1: return chercheStatsE(t, bat, r, startDate, nbJours);
                case 2: break;
                case 4: break;
            }
            return "";
        }
        
        /// <summary>
        /// Checks the backend's change notifications for one room and returns the backend's answer.
        /// Modes 2, 4 and any unlisted mode return false without checking.
        /// </summary>
        public bool verifieNotifications(TVTBookingElt t, Batiment bat, Room r)
        {
            switch (t.mode)
            {
                case 0: return verifieNotificationsG(t, bat, r);
                case 1: return verifieNotificationsE(t, bat, r);
                case 2: break;
                case 4: break;
                case 5: return verifieNotificationsICal(t, bat, r);
            }

            return false;
        }
        /// <summary>
        /// Decides whether the building-wide light should be on at this moment, from an
        /// excluded-days bitmask and a daily window given in minutes since midnight.
        /// </summary>
        public bool getBatimentDoitAllumeEteint1(Batiment bat)
        {
            DateTime now = DateTime.Now;

            // capteurLumDays is read as a bitmask indexed by DayOfWeek (Sunday 0 through Saturday
            // 6). A set bit for today forces the light off whatever the time, and 0 means no day
            // is excluded.
            if (bat.capteurLumDays != 0)
            {
                int day = (int)now.DayOfWeek;
                bool flag = getBitFromValue(bat.capteurLumDays, day);
                if (flag)
                {
                    return false;
                }
            }

            // The current time in minutes since midnight. For example, 14:35 gives 14*60+35 = 875.
            int val1 = now.Hour * 60 + now.Minute;

            // An end earlier than the start means the window crosses midnight. With start 1320
            // (22:00) and end 360 (06:00), 23:30 (1410) and 05:00 (300) are on, while 12:00 (720)
            // is off.
            if (bat.capteurLumEnd < bat.capteurLumStart)
            {
                if ((val1 <= bat.capteurLumEnd) || (val1 >= bat.capteurLumStart)) return true;
            }
            else
            {
                // A normal window is inclusive at both ends. With start 480 and end 1080, both
                // 08:00 and 18:00 count as on.
                if ((val1 >= bat.capteurLumStart) && (val1 <= bat.capteurLumEnd)) return true;
            }

            return false;
        }
        /// <summary>
        /// Switches the building-wide light output on every IPX800 flagged for it, to match
        /// getBatimentDoitAllumeEteint1. A command is sent only when the cached relay bit differs
        /// from the wanted state.
        /// </summary>
        public void getBatimentDoitAllumeEteint(Batiment bat)
        {
            // Start and end both at 0 is read as "no window configured", and the light is left
            // untouched.
            if ((bat.capteurLumStart == 0) && (bat.capteurLumEnd == 0))
            {
                return;
            }

            // The desired state is only computed when at least one IPX800 has generalLumFL set.
            bool doDouble = false;
            if (bat.IPX800s != null && bat.IPX800s.Count>0)
            {
                for (int i = 0; i < bat.IPX800s.Count; i++)
                {
                    if (bat.IPX800s[i].generalLumFL)
                    {
                        doDouble = true;
                    }
                }
            }

            if (!doDouble) return;

            bool flag = getBatimentDoitAllumeEteint1(bat);

            for (int i = 0; i < bat.IPX800s.Count; i++)
            {
                if (bat.IPX800s[i].generalLumFL)
                {
                    // generalLumOutput is 1-based, with 0 treated as output 1. It is lowered by
                    // one to index bits in output1, and raised again before sending. For example,
                    // output 3 reads bit 2 and sends "id,3,…".
                    int outp = bat.IPX800s[i].generalLumOutput;
                    if (outp == 0) outp = 1;

                    outp--;

                    bool flagc = getBitFromValue(bat.IPX800s[i].output1, outp);


                    // output1 is the cached state of the relays. Comparing against it stops the
                    // same command from being resent on every pass.
                    if (flagc != flag)
                    {
                        AjouteDebugLum("getBatimentDoitAllumeEteint " + bat.IPX800s[i].name + " saved=" + flagc.ToString() + " must=" + flag.ToString() + " for output=" + (outp+1).ToString());

                        int valGreen = 0;
                        if (flag) valGreen = 1;

                        // The cache is updated before the command file is written, so a failed
                        // write is not retried until the wanted state changes again.
                        bat.IPX800s[i].output1 = setValueFromBit(bat.IPX800s[i].output1, outp, flag);

                        outp++;

                        // Command 12 carries "IPX800 id,output number,0 or 1", with 1 meaning on.
                        String param = bat.IPX800s[i].id + "," + outp + "," + valGreen;
                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                    }
                }
            }
        }
        /// <summary>
        /// Runs the lights for one building: first the building-wide output, then a green (free) or
        /// red (occupied) state for each room that has idCapteurLum set. The state comes from the
        /// room's occupied flag. Exceptions are logged and stop the rest of the pass.
        /// </summary>
        public void gereBatimentLum(TVTBookingElt t, Batiment bat)
        {
            try
            {
                getBatimentDoitAllumeEteint(bat);

                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        Room r = bat.Rooms[i];

                        // A room with idCapteurLum at 0 has no status light and is skipped. The
                        // first sensor found with lookup kind 1 is used, and if there is none an
                        // IPX_800 sensor is tried instead.
                        if (r.idCapteurLum != 0)
                        {
                            List<capteur> lc = findCapteurFromRoom(bat, r, 1);
                            capteur cc = null;
                            if (lc != null) cc = lc[0];

                            if (cc != null)
                            {
                                // A command is needed when the cached state differs from the
                                // room's state. It is also resent at least once a day (more than
                                // 24 hours since the last send), even when nothing changed.
                                bool mustDo = false;

                                DateTime dtn = DateTime.Now;
                                TimeSpan ts = dtn.Subtract(cc.occupancyDate);
                                if (ts.TotalHours > 24) mustDo = true;

                                // Occupancy codes: 1 is green (free) and 2 is red (occupied). They
                                // are compared with the sensor's cached occupancy.
                                int occSave = 1; // vert
                                if (r.occupied) occSave = 2; //rouge

                                if (cc.occupancy != occSave)
                                {
                                    mustDo = true;
                                }

                                if (mustDo)
                                {
                                    AjouteDebugLum("Set Green/Red for Room= " + r.name + " light found hours=" + ts.TotalHours + " roomOccupancy=" + occSave + " c.occupancy=" + cc.occupancy);
                                    cc.occupancy = occSave;
                                    cc.occupancyDate = dtn;

                                    // The new state and time are recorded through
                                    // gereCapteurCommande with code 3, keyed on the room's
                                    // idCapteurLum.
                                    myTVTHelper.TVT.tvtEVW.gereCapteurCommande(r.idCapteurLum, 3, cc.occupancy, cc.occupancyDate, "");

                                    String idieee2 = "";

                                    // When the room also has a presence sensor (idCapteur), its
                                    // IEEE is appended after a '*', so one command reaches both
                                    // devices, for example "A1*B2".
                                    if (r.idCapteur != 0)
                                    {
                                        List<capteur> lc2 = findCapteurFromRoom(bat, r, 0);
                                        capteur cc2 = null;
                                        if (lc2 != null) cc2 = lc2[0];

                                        if (cc2 != null)
                                        {
                                            idieee2 = "*" + cc2.IEEE;
                                        }
                                    }


                                    // Command 10 is sent with "12" for green and "11" for red, to
                                    // the IEEE target built above.
                                    if (cc.occupancy == 1)
                                    {
                                        envoieCommandeLumWebSocket(bat.domoticServerID, cc.IEEE+idieee2, 10, "12");

                                        AjouteDebugCleode(bat.id, "Room:" + r.name + ". Allume en VERT");
                                    }
                                    else
                                    {
                                        envoieCommandeLumWebSocket(bat.domoticServerID, cc.IEEE+ idieee2, 10, "11");

                                        AjouteDebugCleode(bat.id, "Room:" + r.name + ". Allume en ROUGE");
                                    }
                                }
                            }
                            else
                            {
                                // Fallback for a light wired to an IPX800 relay. It uses the same
                                // 24-hour resend and change test, but the command is sent as a
                                // relay switch instead of a device command.
                                lc = findCapteurFromRoom(bat, r, (int)CAPTEUR_TYPE.IPX_800);
                                cc = null;
                                if (lc != null) cc = lc[0];

                                if (cc != null)
                                {
                                    bool mustDo = false;

                                    DateTime dtn = DateTime.Now;
                                    TimeSpan ts = dtn.Subtract(cc.occupancyDate);
                                    if (ts.TotalHours > 24) mustDo = true;

                                    int occSave = 1; // vert
                                    if (r.occupied) occSave = 2; //rouge

                                    if (cc.occupancy != occSave)
                                    {
                                        mustDo = true;
                                    }

                                    if (mustDo)
                                    {
                                        AjouteDebugLum("SetIPX Green/Red for Room= " + r.name + " light found hours=" + ts.TotalHours + " roomOccupancy=" + occSave + " c.occupancy=" + cc.occupancy);
                                        cc.occupancy = occSave;
                                        cc.occupancyDate = dtn;

                                        // The state is recorded under idCapteurLum, even though
                                        // the sensor here came from the IPX_800 lookup.
                                        myTVTHelper.TVT.tvtEVW.gereCapteurCommande(r.idCapteurLum, 3, cc.occupancy, cc.occupancyDate, "");

                                        // Green turns the relay off ("…,0") and red turns it on
                                        // ("…,1"), both through command 12 with
                                        // "ipx800ID,port,state".
                                        if (cc.occupancy == 1)
                                        {
                                            String param = cc.ipx800ID+","+cc.ipx800Port+ ",0";
                                            
                                            envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);

                                            AjouteDebugCleode(bat.id, "RoomIPX:" + r.name + ". Allume en VERT param="+param);
                                        }
                                        else
                                        {
                                            String param = cc.ipx800ID + "," + cc.ipx800Port + ",1";
                                            
                                            envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);

                                            AjouteDebugCleode(bat.id, "RoomIPX:" + r.name + ". Allume en ROUGE param="+param);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereBatimentLum Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Queues a light command for the domotic server id by writing a uniquely named job file
        /// under wsNew\jobs, and does not wait for it to run. com is the command code, param its
        /// argument, and IEEE the target device, which may be empty.
        /// </summary>
        public void envoieCommandeLumWebSocket(int id, String IEEE, int com, String param)
        {
            System.Guid newGuid = System.Guid.NewGuid();

            String guid = newGuid.ToString();
            // The suffix is the last group of a fresh GUID, which in the default format is 12 hex
            // digits after the final '-', so two commands queued together get different file
            // names.
            int index = guid.LastIndexOf('-');

            if (index != -1)
            {
                guid = guid.Substring(index + 1);

                // File name pattern: lum_{server id}_{guid suffix}.xml. All folders on the path
                // are created first.
                string lumJobFile = myTVTHelper.TVToolsOptionsDir + "\\wsNew\\jobs\\lum_" + id + "_" + guid + ".xml";
                AjouteDebugLum("envoieCommandeWebSocket to " + id+"_"+guid+" com="+com+" for "+param);

                myTVTHelper.creeTousDirectory(lumJobFile);

                try
                {
                    GeneralParams gp = new GeneralParams();
                    // The job is stored as a GeneralParams record with com 9 and the light command
                    // code in var3. command2 holds the creation time in ticks, and command3 holds
                    // the device IEEE.
                    gp.com = 9;
                    gp.var1 = 0;
                    gp.var2 = 0;
                    gp.var3 = com;
                    gp.command1 = param;
                    gp.command2 = DateTime.Now.Ticks.ToString();
                    gp.command3 = IEEE;

                    // A failed write is silently dropped, so the command is lost and nothing is
                    // logged.
                    gp.write(lumJobFile);
                }
                catch { }
            }
            else
            {
                AjouteDebugLum("envoieCommandeWebSocket cannot create guid!!");
            }
        }

        /// <summary>
        /// Deletes logLum.txt once it grows past 2097152 bytes (2 MiB), so that AjouteDebugLum
        /// starts a new file. A missing file makes FileInfo.Length throw, and that is swallowed.
        /// </summary>
        public void verifieDebugLum()
        {
            try
            {
                string file1 = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\logLum.txt";

                try
                {
                    Int64 len = 0;

                    FileInfo fi = new FileInfo(file1);
                    len = fi.Length;
                    if (len > 2097152)
                    {
                        File.Delete(file1);
                    }
                }
                catch { }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Appends one line to logLum.txt, prefixed with the local date and time and ':'. Every
        /// failure is swallowed, so logging never breaks the light logic.
        /// </summary>
        public void AjouteDebugLum(string mes)
        {
            try
            {
                StreamWriter w;


                string file = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\logLum.txt";

                // The file is created when it does not exist, and appended to otherwise. The
                // writer is flushed and closed after each line, so each entry is on disk before
                // the method returns.
                if (File.Exists(file))
                {
                    w = File.AppendText(file);
                }
                else
                {
                    w = File.CreateText(file);
                }

                w.WriteLine(DateTime.Now.ToString() + ":" + mes);
                w.Flush();
                w.Close();
                w.Dispose();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same size check as verifieDebugLum, for LogGoogleSync.txt with the same 2 MiB limit.
        /// </summary>
        public void verifieDebugGoogleSync()
        {
            try
            {
                string file1 = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\LogGoogleSync.txt";

                try
                {
                    Int64 len = 0;

                    FileInfo fi = new FileInfo(file1);
                    len = fi.Length;
                    if (len > 2097152)
                    {
                        File.Delete(file1);
                    }
                }
                catch { }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Same timestamped append as AjouteDebugLum, writing to LogGoogleSync.txt, with every
        /// error swallowed.
        /// </summary>
        public void AjouteDebugGoogleSync(string mes)
        {
            try
            {
                StreamWriter w;


                string file = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\LogGoogleSync.txt";

                if (File.Exists(file))
                {
                    w = File.AppendText(file);
                }
                else
                {
                    w = File.CreateText(file);
                }

                w.WriteLine(DateTime.Now.ToString() + ":" + mes);
                w.Flush();
                w.Close();
                w.Dispose();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// One polling pass over a building. It loads pending jobs, decides per room from its
        /// change code whether to refetch, then runs the lights, rebuilds floors when needed and
        /// reports the touched rooms. delay selects this task's slot in taskStates, which is
        /// checked before each notification-driven refetch.
        /// </summary>
        public void chercheEvenementsBatimentChange(TVTBookingElt t, Batiment bat, int delay)
        {
            try
            {
                // Bit 9 of t.Flags1 selects how rooms are reported. When it is set, avertirID is
                // null and avertirRoom writes a job file at once. Otherwise ids are collected here
                // and passed to avertiNV at the end of the pass.
                bool flag2 = getBitFromValue(t.Flags1, 9);
                if (flag2)
                {
                    t.avertirID = null;
                }
                else
                {
                    t.avertirID = new List<int>();
                }
                // Runs regardeSiDoitLiberer before any room is fetched, when the building's
                // mustCleode flag is set.
                if (bat.mustCleode) regardeSiDoitLiberer(bat);

                getMeetingJobsV2(t);

                bool refaitFloors = false;
                if ((bat.Rooms != null) && (bat.Rooms.Count > 0))
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        // Rooms with bit 6 of their Flags1 set, and "Ids=" rooms, are skipped
                        // entirely.
                        bool flag1 = getBitFromValue(bat.Rooms[i].Flags1, 6);
                        if (!flag1)
                        {

                            if (!bat.Rooms[i].calendarName.StartsWith("Ids="))
                            {

                                List<GeneralParams> jobsFileV2 = null;

                                flag2 = getBitFromValue(t.Flags1, 9);

                                // Job files are only read when bit 9 is clear. With it set,
                                // jobsFileV2 stays null for the whole room.
                                if (!flag2)
                                {
                                    jobsFileV2 = getJobFilesListV2(bat.Rooms[i].id);

                                    if ((jobsFileV2 != null) && (jobsFileV2.Count > 0))
                                    {
                                        AjouteDebug("Room= " + bat.Rooms[i].name + " jobsV2 found (1)");

                                        bool demandeFlux = true;

                                        // Jobs with var1 == 1 ask for a full calendar reload
                                        // (change 5) and are removed. The loop walks backwards so
                                        // that RemoveAt does not shift the items still to be
                                        // checked.
                                        for (int j = jobsFileV2.Count - 1; j >= 0; j--)
                                        {
                                            if (jobsFileV2[j].var1 == 1)
                                            {
                                                AjouteDebug("demande du wa pour recharger calendrier");
                                                demandeFlux = false;
                                                bat.Rooms[i].change = 5;
                                                jobsFileV2.RemoveAt(j);
                                            }
                                        }
                                        if (demandeFlux)
                                        {
                                            bat.Rooms[i].change = 1;
                                        }
                                        else
                                        {
                                            // Other jobs left after a reload request still set
                                            // change 1. For example, jobs [var1=1, var1=0] end
                                            // with change 1, while [var1=1] alone ends with change
                                            // 5.
                                            if (jobsFileV2.Count > 0)
                                            {
                                                bat.Rooms[i].change = 1;
                                            }
                                        }
                                    }
                                }
                                
                                try
                                {
                                    // Mode 6 rooms go to traiteTVToolsCalendarEvents with the jobs
                                    // and bypass the change codes below.
                                    if (t.mode == 6)
                                    {
                                        traiteTVToolsCalendarEvents(t, bat, bat.Rooms[i],jobsFileV2);
                                    }
                                    else
                                    {
                                        switch (bat.Rooms[i].change)
                                        {
                                            // Change 4 marks the end of a burst of notifications.
                                            // The fetch waits until more than 4 seconds have
                                            // passed since lastChangeNotify, so a burst leads to a
                                            // single refetch.
                                            case 4:
                                                {
                                                    DateTime now = DateTime.Now;
                                                    TimeSpan span = now.Subtract(bat.Rooms[i].lastChangeNotify);

                                                    if (span.TotalSeconds > 4)
                                                    {
                                                        AjouteDebug("Room= " + bat.Rooms[i].name + " receive end of notifications");
                                                        bat.Rooms[i].change = 0;
                                                        bat.Rooms[i].closeConnection();
                                                        bat.Rooms[i].lastChangeNotify = now;
                                                        chercheEvenementsRoom(t, bat, bat.Rooms[i], false, 0, jobsFileV2, false);
                                                        refaitFloors = true;
                                                    }
                                                    break;
                                                }
                                            // Change 3 records an error. lastError is saved in
                                            // memory and through RoomUpdateErrorSQL, which blocks
                                            // the default branch for 10 minutes and mode 0 fetches
                                            // for 15.
                                            case 3:
                                                {
                                                    AjouteDebug("Room= " + bat.Rooms[i].name + " set last Error.");
                                                    bat.Rooms[i].lastError = DateTime.Now;
                                                    myTVTHelper.TVT.tvtEVW.RoomUpdateErrorSQL(bat.Rooms[i].id, bat.Rooms[i].lastError);
                                                    bat.Rooms[i].change = 0;
                                                    break;
                                                }
                                            // Change 5 is a reload requested by a job, and the
                                            // room is refetched at once.
                                            case 5:
                                                {
                                                    chercheEvenementsRoom(t, bat, bat.Rooms[i], false, 0, jobsFileV2, false);
                                                    refaitFloors = true;
                                                    break;
                                                }
                                            default:
                                                {
                                                    DateTime now = DateTime.Now;
                                                    TimeSpan span = now.Subtract(bat.Rooms[i].lastError);

                                                    // Other codes, 0, 1 and 2 included, poll the backend
                                                    // only when at least 10 minutes have passed since
                                                    // the last error. change is read again after
                                                    // verifieNotifications has run.
                                                    if (span.TotalMinutes >= 10)
                                                    {
                                                        verifieNotifications(t, bat, bat.Rooms[i]);

                                                        if (bat.Rooms[i].change != 0)
                                                        {
                                                            bool doIt = true;

                                                            // Change 2 waits until at least 6 seconds have
                                                            // passed since lastChange before refetching, so that
                                                            // closely spaced updates are grouped together.
                                                            if (bat.Rooms[i].change == 2)
                                                            {
                                                                DateTime now1 = DateTime.Now;
                                                                TimeSpan span1 = now1.Subtract(bat.Rooms[i].lastChange);

                                                                if (span1.TotalSeconds < 6)
                                                                {
                                                                    doIt = false;
                                                                }
                                                            }

                                                            if (doIt)
                                                            {

                                                                if (p.modeDebug) AjouteDebug("testeExchangeNotif détecté pour room=" + bat.Rooms[i].name);

                                                                // If this task's state in taskStates is no longer
                                                                // IS_RUNNING, the whole pass ends here and the
                                                                // lights, floor rebuild and room reporting are all
                                                                // skipped.
                                                                if (taskStates[delay] != (int)BOOKINGSYSTEMTASK.IS_RUNNING) return; //le process a été arrêté

                                                                chercheEvenementsRoom(t, bat, bat.Rooms[i], false, 0, jobsFileV2, false);
                                                                refaitFloors = true;
                                                            }
                                                        }
                                                    }
                                                    break;
                                                }
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    AjouteDebug("chercheEvenementsBatimentChange Exception1: " + e.Message);
                                }
                            }
                        }
                    }
                }

                // Lights are only driven for buildings linked to a domotic server. Blink mode
                // replaces the normal green/red handling.
                if (bat.domoticServerID != 0)
                {
                    if (bat.mustClign)
                        regardeSiDoitClignotter(bat);
                    else
                        gereBatimentLum(t, bat);
                }
                // Floors are rebuilt once per pass, and only when at least one room was refetched.
                if (refaitFloors)
                {
                    refaitEvenementsFloors(t, bat, true);
                }

                flag2 = getBitFromValue(t.Flags1, 9);
                if (flag2)
                {

                }
                else
                {
                    // In collect mode, each id that avertirRoom added during the pass is passed on
                    // in one call.
                    if (t.avertirID != null && t.avertirID.Count > 0)
                        avertiNV(t.avertirID);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsBatimentChange Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Joins the room ids with commas and logs them. For example, [3, 7] logs "avertiNV:3,7".
        /// Duplicates are kept as they are.
        /// </summary>
        public void avertiNV(List<int> roomIds)
        {
            string liste = string.Join(",", roomIds);

            AjouteDebug("avertiNV:" + liste);
        }
        /// <summary>
        /// Signals that room id changed, either straight away through a file or by adding it to
        /// t.avertirID, depending on the mode chosen in chercheEvenementsBatimentChange.
        /// </summary>
        private void avertirRoom(TVTBookingElt t, int id)
        {
            // With no list to collect into, an empty file job_{id}.txt is created under wsNew\jobs
            // as the signal. Creation errors are ignored.
            if (t.avertirID == null)
            {
                string wsJobFile = myTVTHelper.TVToolsOptionsDir + "\\wsNew\\jobs\\job_" + id + ".txt";
                AjouteDebug("avertirRoom WS file=" + wsJobFile);
                myTVTHelper.creeTousDirectory(wsJobFile);
                try
                {
                    StreamWriter w = System.IO.File.CreateText(wsJobFile);
                    w.Close();
                    w.Dispose();
                }
                catch { }
            }
            else
            {
                t.avertirID.Add(id);
            }


        }

        /// <summary>
        /// Returns true as soon as a room belonging to floor f was saved after the floor was last
        /// saved. A room belongs to the floor either through its floorID or as an entry in its
        /// floorIDrf list.
        /// </summary>
        public bool regardeSiDoitRefaireEvenementFloor(TVTBookingElt t, Batiment bat, Floor f)
        {
            try
            {
                int id = f.id;

                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    if (bat.Rooms[i].floorID == id)
                    {
                        Room r = bat.Rooms[i];
                        // The comparison uses lastSaved on both sides. lastEWSDate appears only in
                        // the log message.
                        if (r.lastSaved > f.lastSaved)
                        {
                            AjouteDebug("regardeSiDoitRefaireEvenementFloor floor=" + f.name + " room=" + r.name + " date=" + r.lastEWSDate.ToShortDateString() + " " + r.lastEWSDate.ToShortTimeString() + " lastSaved=" + f.lastSaved.ToShortDateString() + " " + f.lastSaved.ToShortTimeString());
                            return true;
                        }

                    }

                    // floorIDrf lists further floors that the room belongs to, and these are
                    // checked with the same lastSaved test.
                    if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count>0)
                    {
                        for(int j = 0; j < bat.Rooms[i].floorIDrf.Count; j++)
                        {
                            if (bat.Rooms[i].floorIDrf[j].id == id)
                            {
                                if (bat.Rooms[i].lastSaved > f.lastSaved)
                                {
                                    AjouteDebug("regardeSiDoitRefaireEvenementFloor1 floor=" + f.name + " room=" + bat.Rooms[i].name + " date=" + bat.Rooms[i].lastEWSDate.ToShortDateString() + " " + bat.Rooms[i].lastEWSDate.ToShortTimeString() + " lastSaved=" + f.lastSaved.ToShortDateString() + " " + f.lastSaved.ToShortTimeString());
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as bat.Rooms being null, is logged, and the method falls
                // through to return false.
                AjouteDebug("regardeSiDoitRefaireEvenementFloor Exception: " + e.Message);
            }
            return false;
        }
    }
}
