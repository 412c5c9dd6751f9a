/*
 * Turns stored room bookings into display events, fetches each room's events through a routine
 * chosen by the provider mode, and drives each building's occupancy and general lights.
 * chercheEvenementsBatimentChange is the per-building pass that ties these together. It reads each
 * room's pending job files and sets Room.change from them. It then uses change, lastError and
 * notification checks to decide whether to refetch the room, updates the lights, rebuilds floors
 * once if any room was refetched, and finally notifies rooms. Light commands and room
 * notifications are written as job files for a separate sender to pick up. Each of the two logs
 * has a helper that deletes it once it passes a size cap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.IO;
using QuaviZo.Helper;
using QuaviZo.sources;
using DDay.iCal;
using System.Net.Sockets;


namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Builds a display event from a stored booking row. mustAddTitle chooses between title
        /// plus description, or the author as name with an empty description. Start and end are
        /// converted only when both zones are given: the stored time is read as wall-clock time in
        /// localZone and re-expressed in zone. For example, 10:00 in a UTC+1 localZone becomes
        /// 04:00 in a UTC-5 zone. Any exception is logged and null is returned, so callers must
        /// check for null.
        /// </summary>
        private TELREVEXRoomEvent getTELREVEXRoomEvent(Room r, TELREVEXRoomTVToolsEventBDD rte, bool mustAddTitle, bool mustAddAuthor, TimeZoneInfo zone, TimeZoneInfo localZone)
        {
            try
            {
                TELREVEXRoomEvent temp = new TELREVEXRoomEvent();
                temp.id = rte.compteur;
                if (mustAddTitle)
                {
                    temp.name = rte.title;
                    temp.description = rte.description;
                }
                else
                {
                    temp.name = rte.author;
                    temp.description = "";
                }
                temp.room_name = r.name;
                DateTime d = rte.StartDate;
                if ((zone != null) && (localZone != null))
                {
                    // ConvertTimeToUtc throws when a Local-kind value is paired with a source zone
                    // other than the machine's local zone. Setting the kind to Unspecified lets
                    // localZone alone decide the offset.
                    d = DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
                    DateTime convertedTime = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                    d = TimeZoneInfo.ConvertTimeFromUtc(convertedTime, zone);
                }
                // Both a formatted string and the DateTime itself are kept, and each holds the
                // converted value.
                temp.start_time = d.ToString("yyyy-MM-dd HH:mm:ss");
                temp.startTime = d;

                // The end time goes through the same localZone-to-zone conversion as the start, so
                // both ends always share one zone.
                d = rte.EndDate;
                if ((zone != null) && (localZone != null))
                {
                    d = DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
                    DateTime convertedTime = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                    d = TimeZoneInfo.ConvertTimeFromUtc(convertedTime, zone);
                }
                temp.end_time = d.ToString("yyyy-MM-dd HH:mm:ss");

                temp.endTime = d;
                temp.idEvent = rte.compteur.ToString();
                temp.author = rte.author;

                temp.participants = rte.participants;
                if (rte.attachment1 != "")
                {
                    // Attachment fields are "display name;path". With no ';' nothing is set, and
                    // any parts after the second are ignored. Only an empty string skips this
                    // block; a null field throws at Split and the whole event comes back null. For
                    // example, "Plan.pdf;plan.pdf" gives attName1 "Plan.pdf" and attachment1
                    // "TELREVEXCloud:/Medias/misc/Booking/files/plan.pdf".
                    string[] att = rte.attachment1.Split(';');
                    if ((att != null) && (att.Count() > 1))
                    {
                        // Contains matches the marker anywhere in the path, not only as a prefix.
                        // Any path that holds it is kept as is, and all others get the booking
                        // files folder prepended.
                        if (!att[1].Contains("TELREVEXCloud:"))
                        {
                            //we don't have TELREVEXCloud
                            temp.attachment1 = "TELREVEXCloud:/Medias/misc/Booking/files/" + att[1];
                        }
                        else
                        {
                            temp.attachment1 = att[1];
                        }
                        temp.attName1 = att[0];
                    }
                }
                // The second attachment follows the same "name;path" parsing and prefixing rules
                // as the first.
                if (rte.attachment2 != "")
                {
                    string[] att = rte.attachment2.Split(';');
                    if ((att != null) && (att.Count() > 1))
                    {
                        if (!att[1].Contains("TELREVEXCloud:"))
                        {
                            //we don't have TELREVEXCloud
                            temp.attachment2 = "TELREVEXCloud:/Medias/misc/Booking/files/" + att[1];
                        }
                        else
                        {
                            temp.attachment2 = att[1];
                        }
                        temp.attName2 = att[0];
                    }
                }
                // The third attachment follows the same rules again, so all three slots behave
                // alike.
                if (rte.attachment3 != "")
                {
                    string[] att = rte.attachment3.Split(';');
                    if ((att != null) && (att.Count() > 1))
                    {
                        if (!att[1].Contains("TELREVEXCloud:"))
                        {
                            //we don't have TELREVEXCloud
                            temp.attachment3 = "TELREVEXCloud:/Medias/misc/Booking/files/" + att[1];
                        }
                        else
                        {
                            temp.attachment3 = att[1];
                        }
                        temp.attName3 = att[0];
                    }
                }
                temp.colorID = rte.colorID;
                temp.categories = rte.categories;
                temp.location = rte.location;
                temp.alterName = rte.alterName;
                temp.recurrence = rte.recurrence;
                temp.exception = rte.exception;
                temp.recurringEventId = rte.recurringEventId.ToString();
                temp.placeN = rte.placeN;
                temp.placeT = rte.placeT;
                temp.signage_name = r.signageName;

                temp.status = rte.status;

                temp.linked = rte.linked;
                // realAuthor always takes the stored author, whichever branch above filled name.
                temp.realAuthor = rte.author;
                temp.authorMail = rte.authorMail;
                temp.recurrenceType = rte.recurrenceType;
                temp.synchro = rte.synchro;
                temp.confCode = rte.confCode.ToString();
                temp.doNotShow = rte.doNotShow;
                temp.anonymous = rte.anonymous;

                return temp;
            }
            catch (Exception ex)
            {
                AjouteDebug("getTELREVEXRoomEvent Exception: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Refreshes one room's events from its booking provider, then, unless asked not to,
        /// rebuilds the room's multiple-event data. Rooms whose calendarName starts with "Ids="
        /// skip the fetch but still reach the rebuild. Only provider modes 0 and 1 produce a
        /// returned string. Modes 2, 4 and 5 run but return "", and any other mode fetches nothing.
        /// Unless modeStats is set, change and lastEWSDate are reset at the end, even after an
        /// exception.
        /// </summary>
        public string chercheEvenementsRoom(TELREVEXBookingElt t, Batiment bat, Room r, bool force, Int32 mode, List<GeneralParams> gpl, bool modeStats, bool neRefaitPasMulitple = false)
        {
            string huevent = "";
            try
            {
                if (r.calendarName.StartsWith("Ids=") == false)
                {
                    if (mode == 0)
                    {
                        DateTime n = DateTime.Now;
                        TimeSpan ts = n.Subtract(r.lastError);
                        // Mode 0 backs off for 15 minutes after the room's last recorded error.
                        // The logged restart figure is 60 minus the elapsed minutes, so 5 minutes
                        // elapsed logs 55. This early return resets change and lastEWSDate even
                        // when modeStats is set.
                        if ((int)ts.TotalMinutes < 15)
                        {
                            int tz = 60 - (int)ts.TotalMinutes;
                            if (p.modeDebug) AjouteDebug("cannot work on room name=" + r.name + " , due to lastError= " + r.lastError.ToShortDateString() + " " + r.lastError.ToShortTimeString() + ". restart in " + tz.ToString() + " min");
                            r.change = 0;
                            r.lastEWSDate = DateTime.Now;
                            return "";
                        }

                        //il y a wsSender qui peut etre en train de travailler sur ce fichier
                        //par exemple pour faire un fichier pdf
                        string tf = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\" + r.id.ToString() + ".txt";
                        // Unlike the error back-off, this return skips the reset at the end of the
                        // method. r.change keeps its value, so the room is still seen as changed
                        // on the next pass.
                        if (File.Exists(tf))
                        {
                            AjouteDebug("cannot work on room name=" + r.name + " , due to WebSocket job");
                            return "";
                        }
                    }
                    // Mode 1 fetches from the current time with a day count of 0.
                    // chercheEvenementsRoomJour is the variant that passes a caller-chosen start
                    // and day count.
                    switch (t.mode)
                    {
                        case 0:
                            huevent = chercheEvenementsRoomG(t, bat, r, force, mode, gpl);
                            break;
                        case 1:
                            huevent = chercheEvenementsRoomE(t, bat, r, force, mode, gpl, modeStats, DateTime.Now, 0);
                            break;
                        case 2:
                            chercheEvenementsRoomRequea(t, bat, r, force);
                            break;
                        case 4: //GRR
                            chercheEvenementsRoomGRR(t, bat, r, force, mode);
                            break;
                        case 5: //ICal
                            chercheEvenementsRoomICal(t, bat, r, force, mode);
                            break;
                    }
                }

                // The building pass always passes false here, so it rebuilds the multiple-event
                // data after every refetch.
                if (!neRefaitPasMulitple)
                {
                    refaitEvenementsRoomMultiple(t, bat, r.id, gpl, force);
                }
                else
                {
                    AjouteDebug("ne refait pas refaitEvenementsRoomMultiple");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsRoom Exception: " + ex.Message);
            }
            // Clearing change stops the building pass from fetching this room again until a new
            // notification or job sets it. lastEWSDate records the time of this attempt, whether
            // or not it succeeded.
            if (!modeStats)
            {
                r.change = 0;
                r.lastEWSDate = DateTime.Now;
            }

            return huevent;
        }

        /// <summary>
        /// Same guards, dispatch and final reset as chercheEvenementsRoom, with two differences.
        /// Mode 1 fetches from dtSpecial for nbJourSpecial days. The multiple-event data is never
        /// rebuilt here.
        /// </summary>
        public string chercheEvenementsRoomJour(TELREVEXBookingElt t, Batiment bat, Room r, bool force, Int32 mode, List<GeneralParams> gpl, bool modeStats, DateTime dtSpecial, Int32 nbJourSpecial, bool neRefaitPasMulitple = false)
        {
            string huevent = "";
            try
            {
                if (r.calendarName.StartsWith("Ids=") == false)
                {

                    if (mode == 0)
                    {
                        DateTime n = DateTime.Now;
                        TimeSpan ts = n.Subtract(r.lastError);
                        if ((int)ts.TotalMinutes < 15)
                        {
                            int tz = 60 - (int)ts.TotalMinutes;
                            if (p.modeDebug) AjouteDebug("cannot work on room name=" + r.name + " , due to lastError= " + r.lastError.ToShortDateString() + " " + r.lastError.ToShortTimeString() + ". restart in " + tz.ToString() + " min");
                            r.change = 0;
                            r.lastEWSDate = DateTime.Now;
                            return "";
                        }

                        //il y a wsSender qui peut etre en train de travailler sur ce fichier
                        //par exemple pour faire un fichier pdf
                        string tf = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\" + r.id.ToString() + ".txt";
                        if (File.Exists(tf))
                        {
                            AjouteDebug("cannot work on room name=" + r.name + " , due to WebSocket job");
                            return "";
                        }
                    }

                    switch (t.mode)
                    {
                        case 0:
                            huevent = chercheEvenementsRoomG(t, bat, r, force, mode, gpl);
                            break;
                        case 1:
                            huevent = chercheEvenementsRoomE(t, bat, r, force, mode, gpl, modeStats, dtSpecial, nbJourSpecial);
                            break;
                        case 2:
                            chercheEvenementsRoomRequea(t, bat, r, force);
                            break;
                        case 4: //GRR
                            chercheEvenementsRoomGRR(t, bat, r, force, mode);
                            break;
                        case 5: //ICal
                            chercheEvenementsRoomICal(t, bat, r, force, mode);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsRoom Exception: " + ex.Message);
            }
            if (!modeStats)
            {
                r.change = 0;
                r.lastEWSDate = DateTime.Now;
            }

            return huevent;
        }

        /// <summary>
        /// Expands recurring events between dtStart and dtEnd. Only provider mode 0 does any work;
        /// every other mode returns "". Exceptions are logged and also give "".
        /// </summary>
        public string chercheEvenementsRoomAvecRecurrence(TELREVEXBookingElt t, Room r, DateTime dtStart, DateTime dtEnd)
        {
            string huevent = "";
            try
            {
                switch (t.mode)
                {
                    case 0:
                        huevent = chercheEvenementsRoomGRecurrence(t, r, dtStart, dtEnd);
                        break;
                    case 1:
                        break;
                    case 2:
                        break;
                    case 4:
                        break;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsRoomAvecRecurrence Exception: " + ex.Message);
            }
            return huevent;
        }

        /// <summary>
        /// Returns usage statistics for nbJours days from startDate, only for modes 0 and 1; other
        /// modes give "". There is no try/catch, so provider exceptions reach the caller.
        /// </summary>
        public string chercheStatsRoom(TELREVEXBookingElt t, Batiment bat, Room r, DateTime startDate, Int32 nbJours)
        {
            switch (t.mode)
            {
                case 0:
                    return chercheStatsG(t, bat, r, startDate, nbJours);
                case 1:
                    return chercheStatsE(t, bat, r, startDate, nbJours);
                case 2:
                    break;
                case 4:
                    break;
            }
            return "";

        }

        /// <summary>
        /// Checks the provider for change notifications on this room, for modes 0, 1 and 5; other
        /// modes return false. The building pass ignores the result and reads r.change after the
        /// call.
        /// </summary>
        public bool verifieNotifications(TELREVEXBookingElt t, Batiment bat, Room r)
        {
            switch (t.mode)
            {
                case 0:
                    return verifieNotificationsG(t, bat, r);
                case 1:
                    return verifieNotificationsE(t, bat, r);
                case 2:
                    break;
                case 4:
                    break;
                case 5:
                    return verifieNotificationsICal(t, bat, r);
            }

            return false;
        }

        /// <summary>
        /// Decides whether the building's general lights should be on now. A set bit in
        /// capteurLumDays, indexed by DayOfWeek (0 for Sunday to 6 for Saturday), forces off for
        /// the whole day. Start and end are minutes since midnight, and both bounds are inclusive.
        /// When end is before start, the window wraps past midnight. For example, start 1200 and
        /// end 360 give on at 23:00 (1380) and off at 12:00 (720).
        /// </summary>
        public bool getBatimentDoitAllumeEteint1(Batiment bat)
        {
            DateTime n = DateTime.Now;
            Int32 curDay = (int)n.DayOfWeek;
            Int32 totalMinutes = n.Hour * 60 + n.Minute;
            if (bat.capteurLumDays != 0)
            {
                bool bDay = getBitFromValue(bat.capteurLumDays, curDay);
                if (bDay)
                {
                    return false;
                }
            }

            if (bat.capteurLumEnd < bat.capteurLumStart)
            {
                if ((totalMinutes <= bat.capteurLumEnd) || (totalMinutes >= bat.capteurLumStart)) return true;
            }
            else
            {
                if ((totalMinutes >= bat.capteurLumStart) && (totalMinutes <= bat.capteurLumEnd)) return true;
            }
            return false;
        }

        /// <summary>
        /// Drives the general-light output of each IPX800 flagged generalLumFL. The method does
        /// nothing when both time bounds are 0 or when no device is flagged. A command is queued
        /// only when the cached output1 bit differs from the wanted state. That command is code 12
        /// with "deviceId,port,value", where port is 1-based and value is 1 for on. For example,
        /// generalLumOutput 3 tests bit 2 and sends "id,3,1" to switch on.
        /// </summary>
        public void getBatimentDoitAllumeEteint(Batiment bat)
        {
            if ((bat.capteurLumStart == 0) && (bat.capteurLumEnd == 0))
            {
                return;
            }

            bool bfound = false;
            if (bat.IPX800s != null && bat.IPX800s.Count > 0)
            {
                for (Int32 i = 0; i < bat.IPX800s.Count; i++)
                {
                    if (bat.IPX800s[i].generalLumFL)
                    {
                        bfound = true;
                    }
                }
            }
            if (!bfound) return;

            bool outputValue = getBatimentDoitAllumeEteint1(bat);
            for (Int32 i = 0; i < bat.IPX800s.Count; i++)
            {
                if (bat.IPX800s[i].generalLumFL)
                {
                    Int32 generalLumOutput = bat.IPX800s[i].generalLumOutput;
                    // An output of 0 is treated as port 1, so the bit index below is never
                    // negative for 0.
                    if (generalLumOutput == 0) generalLumOutput = 1;
                    generalLumOutput--; //to be port number =0
                    bool bDevice = getBitFromValue(bat.IPX800s[i].output1, generalLumOutput);
                    if (bDevice != outputValue)
                    {
                        AjouteDebugLum("getBatimentDoitAllumeEteint " + bat.IPX800s[i].name + " saved=" + bDevice.ToString() + " must=" + outputValue.ToString() + " for output=" + (generalLumOutput + 1).ToString());
                        Int32 value = 0;
                        if (outputValue) value = 1;
                        // The cached bit is updated as soon as the command is queued. The next
                        // pass therefore sees a match and does not queue the same command again.
                        bat.IPX800s[i].output1 = setValueFromBit(bat.IPX800s[i].output1, generalLumOutput, outputValue);
                        generalLumOutput++;

                        string param = bat.IPX800s[i].id.ToString() + "," + generalLumOutput.ToString() + "," + value.ToString();
                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                    }
                }
            }
        }

        /// <summary>
        /// Updates the building's general lights, then each room's free/occupied light. A room with
        /// a light sensor id is first looked up as a type-1 sensor and otherwise as a type-22
        /// IPX800 relay. The light state is 1 for free (green) or 2 for occupied (red). It is
        /// resent when it differs from the sensor's stored state or was last sent more than 24
        /// hours ago. Any exception ends the pass for all remaining rooms.
        /// </summary>
        public void gereBatimentLum(TELREVEXBookingElt t, Batiment bat)
        {
            try
            {
                getBatimentDoitAllumeEteint(bat);
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        Room r = bat.Rooms[i];
                        if (r.idCapteurLum != 0)
                        {
                            List<capteur> capteurs = findCapteurFromRoom(bat, r, 1);
                            capteur c = null;
                            // Only null is checked here. A non-null but empty list makes [0]
                            // throw, and the outer catch then skips every remaining room.
                            if (capteurs != null) c = capteurs[0];
                            if (c != null)
                            {
                                bool bup = false;
                                DateTime n = DateTime.Now;
                                TimeSpan ts = n.Subtract(c.occupancyDate);
                                // The 24-hour check resends the current colour once a day even
                                // when occupancy has not changed.
                                if (ts.TotalHours > 24) bup = true;
                                int roomOccupancy = 1;
                                if (r.occupied)
                                    roomOccupancy = 2;

                                if (c.occupancy != roomOccupancy)
                                    bup = true;
                                if (bup)
                                {
                                    AjouteDebugLum("Set Green/Red for Room= " + r.name + " light found hours=" + ts.TotalHours.ToString() + " roomOccupancy=" + roomOccupancy.ToString() + " c.occupancy=" + c.occupancy.ToString());
                                    c.occupancy = roomOccupancy;
                                    c.occupancyDate = n;

                                    //ON GARDE I A JOUR LE CAPTEUR
                                    myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(r.idCapteurLum, 3, c.occupancy, c.occupancyDate, "");

                                    // When the room also has an occupancy sensor (type 0), its
                                    // IEEE is appended after "*", so the command targets both
                                    // addresses in one string.
                                    string s4 = "";
                                    if (r.idCapteur != 0)
                                    {
                                        List<capteur> capteurs4 = findCapteurFromRoom(bat, r, 0);
                                        capteur c4 = null;
                                        if (capteurs4 != null) c4 = capteurs4[0];
                                        if (c4 != null)
                                        {
                                            s4 = "*" + c4.IEEE;
                                        }
                                    }

                                    //s'il faut allumer au vert
                                    if (c.occupancy == 1)
                                    {
                                        // Command 10 with "12" sets green; "11" sets red below.
                                        envoieCommandeLumWebSocket(bat.domoticServerID, c.IEEE + s4, 10, "12");
                                        string mess = "Room:" + r.name + ". Allume en VERT";
                                        AjouteDebugCleode(bat.id, mess);
                                    }
                                    else
                                    {
                                        envoieCommandeLumWebSocket(bat.domoticServerID, c.IEEE + s4, 10, "11"); //red
                                        string mess = "Room:" + r.name + ". Allume en ROUGE";
                                        AjouteDebugCleode(bat.id, mess);
                                    }
                                }
                            }
                            else
                            {
                                //ON EST EN IPX800
                                capteurs = findCapteurFromRoom(bat, r, 22);
                                c = null;
                                if (capteurs != null) c = capteurs[0];
                                if (c != null)
                                {
                                    bool bup = false;
                                    DateTime n = DateTime.Now;
                                    TimeSpan ts = n.Subtract(c.occupancyDate);
                                    if (ts.TotalHours > 24) bup = true;
                                    int roomOccupancy = 1;
                                    if (r.occupied)
                                        roomOccupancy = 2;

                                    if (c.occupancy != roomOccupancy)
                                        bup = true;
                                    if (bup)
                                    {
                                        AjouteDebugLum("SetIPX Green/Red for Room= " + r.name + " light found hours=" + ts.TotalHours.ToString() + " roomOccupancy=" + roomOccupancy.ToString() + " c.occupancy=" + c.occupancy.ToString());
                                        c.occupancy = roomOccupancy;
                                        c.occupancyDate = n;

                                        //ON GARDE I A JOUR LE CAPTEUR
                                        myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(r.idCapteurLum, 3, c.occupancy, c.occupancyDate, "");

                                        //s'il faut allumer au vert
                                        if (c.occupancy == 1)
                                        {
                                            // For the IPX800 relay, the third field is 0 for green
                                            // and 1 for red, sent as command 12 to the sensor's
                                            // device and port.
                                            string param = c.ipx800ID.ToString() + "," + c.ipx800Port.ToString() + ",0";
                                            envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                                            string mess = "RoomIPX:" + r.name + ". Allume en VERT param=" + param;
                                            AjouteDebugCleode(bat.id, mess);
                                        }
                                        else
                                        {
                                            string param = c.ipx800ID.ToString() + "," + c.ipx800Port.ToString() + ",1";
                                            envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                                            string mess = "RoomIPX:" + r.name + ". Allume en ROUGE param=" + param;
                                            AjouteDebugCleode(bat.id, mess);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("gereBatimentLum Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Queues a light command by writing a job file named lum_{id}_{suffix}.xml, where the
        /// suffix is the last group of a new GUID (12 hex digits). The file holds com 9, the
        /// command code in var3, the parameters in command1, the current ticks in command2 and the
        /// target IEEE in command3. Any write failure is swallowed, so the command is silently
        /// dropped.
        /// </summary>
        public void envoieCommandeLumWebSocket(Int32 id, string IEEE, Int32 com, string param)
        {
            Guid guid = Guid.NewGuid();
            string jobGuid = guid.ToString();
            int index = jobGuid.LastIndexOf('-');
            if (index != -1)
            {
                jobGuid = jobGuid.Substring(index + 1); //retrieve last GUID part

                string apiFile7 = myTELREVEXHelper.TVToolsOptionsDir + "\\wsNew\\jobs\\lum_" + id.ToString() + "_" + jobGuid + ".xml";

                AjouteDebugLum("envoieCommandeWebSocket to " + id.ToString() + "_" + jobGuid + " com=" + com.ToString() + " for " + param);

                myTELREVEXHelper.creeTousDirectory(apiFile7);

                try
                {
                    GeneralParams inp = new GeneralParams();
                    inp.com = 9;
                    inp.var1 = 0;
                    inp.var2 = 0;
                    inp.var3 = com;
                    inp.command1 = param;
                    // Local-time ticks record when the command was queued.
                    inp.command2 = DateTime.Now.Ticks.ToString();
                    inp.command3 = IEEE;
                    inp.write(apiFile7);
                }
                catch
                {
                    //no need to write file I assume, just skip the notification
                }
            }
            else
            {
                AjouteDebugLum("envoieCommandeWebSocket cannot create guid!!");
            }
        }

        /// <summary>
        /// Deletes the light log once it exceeds 2 MiB (2,097,152 bytes), so the next
        /// AjouteDebugLum starts a new file. A missing file makes FileInfo.Length throw, and that
        /// exception is swallowed.
        /// </summary>
        public void verifieDebugLum()
        {
            try
            {
                string path = TVToolsDir + "\\prive\\dotnet\\TELREVEXBooking\\logLum.txt";
                try
                {
                    long size = 0;
                    FileInfo f = new FileInfo(path);
                    size = f.Length;
                    if (size > (1048576 * 2))
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends one line, "local time:message", to the light log. Any I/O error, for example a
        /// locked file, is swallowed and the message is lost.
        /// </summary>
        public void AjouteDebugLum(string mes)
        {
            try
            {
                StreamWriter sw;
                string path = TVToolsDir + "\\prive\\dotnet\\TELREVEXBooking\\logLum.txt";
                if (File.Exists(path))
                {
                    sw = File.AppendText(path);
                }
                else
                {
                    sw = File.CreateText(path);
                }
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same 2 MiB cap as verifieDebugLum, applied to the Google sync log.
        /// </summary>
        public void verifieDebugGoogleSync()
        {
            try
            {
                string path = TVToolsDir + "\\prive\\dotnet\\TELREVEXBooking\\LogGoogleSync.txt";
                try
                {
                    long size = 0;
                    FileInfo f = new FileInfo(path);
                    size = f.Length;
                    if (size > (1048576 * 2))
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends one "local time:message" line to the Google sync log, with any I/O error
        /// swallowed as in AjouteDebugLum.
        /// </summary>
        public void AjouteDebugGoogleSync(string mes)
        {
            try
            {
                StreamWriter sw;
                string path = TVToolsDir + "\\prive\\dotnet\\TELREVEXBooking\\LogGoogleSync.txt";
                if (File.Exists(path))
                {
                    sw = File.AppendText(path);
                }
                else
                {
                    sw = File.CreateText(path);
                }
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Runs one change-detection pass for a building. Flags1 bit 9 chooses how rooms are
        /// notified. When it is set, avertirID is null and avertirRoom writes one job file per room
        /// straight away. Otherwise room IDs are collected and sent together through avertiNV at
        /// the end. Rooms with Flags1 bit 6 set, or with an "Ids=" calendar name, are skipped.
        /// Pending job files are read only in the collecting mode.
        /// </summary>
        public void chercheEvenementsBatimentChange(TELREVEXBookingElt t, Batiment bat, Int32 delay)
        {
            try
            {
                bool sendTo = getBitFromValue(t.Flags1, 9);
                if (sendTo)
                {
                    t.avertirID = null;
                }
                else
                {
                    t.avertirID = new List<Int32>();
                }

                if (bat.mustCleode == true) regardeSiDoitLiberer(bat);

                getMeetingJobsV2(t);

                bool bHasChange = false;
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        bool bActiveCalendar = getBitFromValue(bat.Rooms[i].Flags1, 6);
                        if (bActiveCalendar == false)
                        {
                            if (bat.Rooms[i].calendarName.StartsWith("Ids=") == false)
                            {
                                List<GeneralParams> jobsv3 = null;
                                sendTo = getBitFromValue(t.Flags1, 9);
                                if (!sendTo)
                                {
                                    jobsv3 = getJobFilesListV2(bat.Rooms[i].id);
                                    if (jobsv3 != null && jobsv3.Count > 0)
                                    {
                                        AjouteDebug("Room= " + bat.Rooms[i].name + " jobsV2 found (1)");
                                        bool bdi = true;
                                        // Walking backwards keeps RemoveAt from shifting entries
                                        // that have not been visited yet. Entries with var1 == 1
                                        // are reload requests: they set change to 5 and are
                                        // dropped from the list.
                                        for (int j = jobsv3.Count - 1; j >= 0; j--)
                                        {
                                            if (jobsv3[j].var1 == 1)
                                            {
                                                //c'est une demande du wa pour recharger le fichier
                                                AjouteDebug("demande du wa pour recharger calendrier");
                                                bdi = false;
                                                bat.Rooms[i].change = 5;
                                                jobsv3.RemoveAt(j);
                                            }
                                        }

                                        // Any other job sets change to 1, even when a reload
                                        // request was also found. For example, one reload plus one
                                        // other job gives change 5, then 1, so the room goes
                                        // through the default branch instead of an immediate
                                        // refetch.
                                        if (bdi)
                                        {
                                            bat.Rooms[i].change = 1;
                                        }
                                        else
                                        {
                                            if (jobsv3.Count > 0)
                                            {
                                                bat.Rooms[i].change = 1;
                                            }
                                        }
                                    }
                                }
                                try
                                {
                                    // This provider handles the room itself from the job list, and
                                    // the change switch below is skipped.
                                    if (t.mode == (int)formBookingProviders.providersList.P_TVTBOOKING)
                                    {
                                        traiteTVToolsCalendarEvents(t, bat, bat.Rooms[i], jobsv3);
                                    }
                                    else
                                    {

                                        // The change codes are handled as follows. 4 means
                                        // notifications have ended: refetch once 4 seconds have
                                        // passed since lastChangeNotify. 3 means an error: record
                                        // it. 5 means refetch now. Everything else checks the
                                        // provider's notifications, but only when 10 minutes have
                                        // passed since lastError.
                                        switch (bat.Rooms[i].change)
                                        {
                                            case 4:
                                                DateTime d = DateTime.Now;
                                                TimeSpan ts1 = d.Subtract(bat.Rooms[i].lastChangeNotify);
                                                // Refetching waits until more than 4 seconds
                                                // separate this pass from lastChangeNotify. Until
                                                // then change stays 4 and the check repeats on the
                                                // next pass.
                                                if (ts1.TotalSeconds > 4)
                                                {
                                                    AjouteDebug("Room= " + bat.Rooms[i].name + " receive end of notifications");
                                                    bat.Rooms[i].change = 0;
                                                    bat.Rooms[i].closeConnection();
                                                    bat.Rooms[i].lastChangeNotify = d;
                                                    chercheEvenementsRoom(t, bat, bat.Rooms[i], false, 0, jobsv3, false, false);
                                                    bHasChange = true;
                                                }
                                                break;
                                            case 3:
                                                AjouteDebug("Room= " + bat.Rooms[i].name + " set last Error.");
                                                bat.Rooms[i].lastError = DateTime.Now;
                                                // Once stored, this error makes
                                                // chercheEvenementsRoom in mode 0 skip the room for
                                                // 15 minutes. The default branch here also waits 10
                                                // minutes before checking notifications again.
                                                myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateErrorSQL(bat.Rooms[i].id, bat.Rooms[i].lastError);
                                                bat.Rooms[i].change = 0;
                                                break;
                                            case 5:
                                                chercheEvenementsRoom(t, bat, bat.Rooms[i], false, 0, jobsv3, false, false);
                                                bHasChange = true;
                                                break;
                                            default:
                                                d = DateTime.Now;
                                                TimeSpan ts = d.Subtract(bat.Rooms[i].lastError);
                                                if ((int)ts.TotalMinutes >= 10)
                                                {
                                                    //here we check server notifications
                                                    verifieNotifications(t, bat, bat.Rooms[i]);
                                                    if (bat.Rooms[i].change != 0)
                                                    {
                                                        bool bdo = true;
                                                        // A change of 2 is refetched only once 6 seconds
                                                        // have passed since lastChange.
                                                        if (bat.Rooms[i].change == 2)
                                                        {
                                                            d = DateTime.Now;
                                                            ts = d.Subtract(bat.Rooms[i].lastChange);
                                                            if (ts.TotalSeconds < 6)
                                                            {
                                                                bdo = false;
                                                            }
                                                        }
                                                        if (bdo)
                                                        {
                                                            if (p.modeDebug) AjouteDebug("testeExchangeNotif détecté pour room=" + bat.Rooms[i].name);
                                                            // When this task's state is no longer 1, the whole
                                                            // pass ends here. Lights, floor rebuilds and the
                                                            // batched notification are skipped, even for rooms
                                                            // already refetched in this pass.
                                                            if (taskStates[delay] != 1) return;
                                                            chercheEvenementsRoom(t, bat, bat.Rooms[i], false, 0, jobsv3, false, false);
                                                            bHasChange = true;
                                                        }
                                                    }
                                                }
                                                break;
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    AjouteDebug("chercheEvenementsBatimentChange Exception1: " + ex.Message);
                                }

                            }
                        }
                    }
                }
                // Lights are handled only for buildings with a domotic server. mustClign selects
                // blinking instead of the occupancy colours.
                if (bat.domoticServerID != 0)
                {
                    if (bat.mustClign)
                        regardeSiDoitClignotter(bat);
                    else
                        gereBatimentLum(t, bat);
                }
                // Floors are rebuilt once per pass, only if at least one room was refetched.
                if (bHasChange)
                {
                    refaitEvenementsFloors(t, bat, true);
                }

                sendTo = getBitFromValue(t.Flags1, 9);
                if (sendTo)
                {

                }
                else
                {
                    // In collecting mode, every room ID gathered during the pass goes out in a
                    // single notification.
                    if ((t.avertirID != null) && (t.avertirID.Count > 0)) avertiNV(t.avertirID);
                }
            }

            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsBatimentChange Exception: " + ex.Message);
            }
        }


        /// <summary>
        /// Sends notification 36 with the room IDs joined by commas, for example "3,7,12".
        /// Duplicate IDs are kept.
        /// </summary>
        public void avertiNV(List<Int32> roomIds)
        {
            string mesIP = "";
            mesIP = string.Join(",", roomIds);

            AjouteDebug("avertiNV:" + mesIP);
            sendNotificationEveryWhere(36, 0, 0, mesIP, "");
        }

        /// <summary>
        /// When avertirID is null (Flags1 bit 9 set), writes an empty job_{id}.txt file that serves
        /// as the signal for that room. Otherwise the ID is queued for avertiNV, and the same ID
        /// may be added more than once.
        /// </summary>
        private void avertirRoom(TELREVEXBookingElt t, Int32 id)
        {
            if (t.avertirID == null)
            {
                string apiFile = myTELREVEXHelper.TVToolsOptionsDir + "\\wsNew\\jobs\\job_" + id.ToString() + ".txt";
                AjouteDebug("avertirRoom WS file=" + apiFile);
                myTELREVEXHelper.creeTousDirectory(apiFile);

                StreamWriter sw = null;
                try
                {
                    sw = File.CreateText(apiFile);
                    sw.Close();
                    sw.Dispose();
                }
                catch
                {
                    //no need to write file I assume, just skip the notification
                }
            }
            else
            {
                t.avertirID.Add(id);
            }
        }

        /// <summary>
        /// Returns true as soon as any room on this floor was saved after the floor. A room counts
        /// when its floorID matches, or when one of its floorIDrf entries has the floor's id. Any
        /// exception, such as a null Rooms list, is logged and gives false.
        /// </summary>
        public bool regardeSiDoitRefaireEvenementFloor(TELREVEXBookingElt t, Batiment bat, Floor f)
        {
            try
            {
                int floorID = f.id;
                for (Int32 i = 0; i < bat.Rooms.Count; i++)
                {
                    if (bat.Rooms[i].floorID == floorID)
                    {
                        Room r = bat.Rooms[i];
                        if (r.lastSaved > f.lastSaved)
                        {
                            AjouteDebug("regardeSiDoitRefaireEvenementFloor floor=" + f.name + " room=" + r.name + " date=" + r.lastEWSDate.ToShortDateString() + " " + r.lastEWSDate.ToShortTimeString() + " lastSaved=" + f.lastSaved.ToShortDateString() + " " + f.lastSaved.ToShortTimeString());
                            return true;
                        }
                    }
                    if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count > 0)
                    {
                        for (int j = 0; j < bat.Rooms[i].floorIDrf.Count; j++)
                        {
                            if (bat.Rooms[i].floorIDrf[j].id == floorID)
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
            catch (Exception ex)
            {
                AjouteDebug("regardeSiDoitRefaireEvenementFloor Exception: " + ex.Message);
            }
            return false;
        }
    }
}
