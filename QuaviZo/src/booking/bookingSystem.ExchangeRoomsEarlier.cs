/*
 * Builds the event lists for a booking room, either by merging saved XML files named after other
 * room ids or by fetching from Exchange through getAppointmentsForRoom. It also decides when a
 * room should be polled again and adds form files to Exchange appointments. Both search methods
 * follow the same order: clamp the day count, reset r.tvtr and r.bp, fill r.tvtr, copy the
 * building's room infos, keep only events inside the window, call gereSaveEvents, and serialize
 * the set only when mode is 1. State is shared through fields of the Room object (credentials,
 * url, nbreJour counters, tvtr, lastModified, error flags), which these methods overwrite in
 * place. When Flags1 has bits 15 and 16 both set, the three Exchange entry points hand the work to
 * their EG counterparts, and exceptions are caught and written to AjouteDebug rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using Microsoft.Exchange.WebServices.Data;
using QuaviZo.Helper;
using QuaviZo.sources;
using System.Security.Cryptography;
using Microsoft.Exchange.WebServices.Auth;
using System.Net.Http;
using DDay.iCal;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        // returns the md5 hash of a string
        public string computeMD5(string name)
        {
            // Each of the 16 hash bytes is written as two lowercase hex digits, so a successful
            // result is always 32 characters; the input is read as ASCII, so non-ASCII characters
            // become question marks before hashing.
            try {
                string MD5String = "";
                MD5 md5Hash = MD5.Create();
                byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(name));
                foreach (byte b in data) MD5String += b.ToString("x2");
                return MD5String;
            } catch { }
            // Any failure, such as a null name reaching GetBytes, ends here and yields an empty
            // string instead of an exception.
            return ""; 
        }


        // ???????????????????                                    ******************** Exchange ********************            
        // download a file attachment and return url
        public string downloadFileExchange(FileAttachment fileAttachment)
        {
            // Both stay empty when fileAttachment is null, so the caller then gets an empty string
            // back.
            string path = "";
            string inUrl = "";
            try {

                if (fileAttachment != null) {

                    path = fileAttachment.Name;
                    // The local file name is the MD5 of the attachment Id rather than its display
                    // name, so two attachments with the same display name get different files and
                    // the same attachment always maps to the same file; only the display name's
                    // extension is kept.
                    string hairpin = computeMD5(fileAttachment.Id);
                    path = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\files\\" + hairpin + Path.GetExtension(path);
                    // The returned reference uses the same hashed name and extension as the local
                    // file, placed under the cloud media booking folder.
                    inUrl = "TELREVEXCloud:Medias/misc/booking/files/" + hairpin + Path.GetExtension(path);                   

                    AjouteDebug("downloadFileExchange must download " + path + " to " + inUrl);
                    bool mustDownload = true;
                    // The attachment's modification time acts as the cache key: it is compared
                    // with the local file's write time below and stamped onto the file after a
                    // download.
                    DateTime dt = fileAttachment.LastModifiedTime;

                    if (File.Exists(path)) {
                        FileInfo fi = new FileInfo(path);
                        // Exact equality is required; any difference, earlier or later, leads to a
                        // new download.
                        if (fi.LastWriteTime == dt) {
                            mustDownload = false;
                            AjouteDebug("downloadFileMain same date, do not download");
                        }
                    }

                    if (mustDownload) {
                        myTELREVEXHelper.creeTousDirectory(path);
                        fileAttachment.Load(path);
                        if (File.Exists(path)) {
                            FileInfo fi = new FileInfo(path);
                            // Stamping the attachment's time on the file is what lets the next
                            // call skip the download when the attachment has not changed.
                            fi.LastWriteTime = dt;
                        }
                    }
                }
            } catch (Exception ex) {
                // inUrl is assigned before the download starts, so if Load throws, the reference
                // is still returned even though the local file may not exist.
                AjouteDebug("downloadFileExchange Exception: " + ex.Message);                
            }
            return inUrl;
        }


        // ???????????????????    ******************** Not Exchange (multipoint) ********************      
        // Multipoint
        // gère le XML multipoint              
        public string chercheEvenementsRoomMultiple(TELREVEXBookingElt t, Batiment bat, Room r,
            bool force, int mode, List<GeneralParams> gpl, bool modeStats)
        {
            // strOut is filled only when mode is 1; in other modes the method saves the sets and
            // returns an empty string.
            string strOut = "";
            int nb = 0;
            try {
                TELREVEXBooking tvtbd = new TELREVEXBooking();
                TELREVEXBooking tvtbd1 = null;
                DateTime dtn = DateTime.Now;
                // The window starts at local midnight today, and with nbreJours below 2 it still
                // spans two days; for example, nbreJours 0 gives today 00:00 to the day after
                // tomorrow 00:00.
                tvtbd.startDate = new DateTime(dtn.Year, dtn.Month, dtn.Day, 0, 0, 0);
                int nbj = t.nbreJours;
                if (nbj < 2) nbj = 2;
                tvtbd.endDate = tvtbd.startDate.AddDays(nbj);
                // A second booking set is built only in mode 0 when nbreJours1 is set, and it is
                // longer only if nbreJours1 exceeds the clamped nbj: nbreJours 3 with nbreJours1 7
                // gives a 7-day second set, while nbreJours1 2 leaves it at 3 days.
                if (mode == 0 && t.nbreJours1 != 0) {
                    tvtbd1 = new TELREVEXBooking();
                    tvtbd1.startDate = tvtbd.startDate;
                    tvtbd1.endDate = tvtbd.endDate;
                    if (t.nbreJours1 != 0 && t.nbreJours1 > nbj)
                        tvtbd1.endDate = tvtbd.startDate.AddDays(t.nbreJours1);
                } else tvtbd1 = null;

                // The room keeps the raw day counts, and nbreJour is clamped to 2 separately
                // because it later bounds which events enter the first set.
                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;

                if (r.nbreJour < 2) r.nbreJour = 2;
                // The event list is rebuilt from scratch on every call, so events from earlier
                // runs do not carry over.
                r.tvtr = new List<TELREVEXRoomEvent>();
                r.bp = null;

                AjouteDebug("chercheEvenementsRoomMultiple:" + tvtbd.startDate.ToShortDateString() + " " + tvtbd.startDate.ToShortTimeString() + " to " + tvtbd.endDate.ToShortDateString() + " " + tvtbd.endDate.ToShortTimeString());

                // With several rooms in the building, every room's info is copied into both sets;
                // otherwise only this room's is. The same copied object is added to both sets.
                if (bat.Rooms.Count > 1) {
                    for (int i = 0; i < bat.Rooms.Count; i++) {
                        TELREVEXRoomInfo tri = bat.Rooms[i].copieRI(0);
                        tvtbd.TELREVEXRoomInfos.Add(tri);
                        if (tvtbd1 != null) tvtbd1.TELREVEXRoomInfos.Add(tri);
                    }
                } else {
                    TELREVEXRoomInfo tri = r.copieRI(0);
                    tvtbd.TELREVEXRoomInfos.Add(tri);
                    if (tvtbd1 != null) tvtbd1.TELREVEXRoomInfos.Add(tri);
                }

                // attention, a=id pour multiple
                string idl = r.calendarName.Substring(4);
                AjouteDebug("chercheEvenementsRoomMultiple idl=" + idl);
                // The text after the first four characters of calendarName is split on commas; for
                // an idl of 12,ab,15 the ids 12 and 15 are loaded, while ab fails int.Parse, stays
                // 0 and is skipped. A calendarName shorter than four characters makes Substring
                // throw, so the outer catch logs it and an empty string is returned.
                List<string> lcn = idl.Split(',').ToList();
                if (lcn.Count > 0) {
                    for (int i = 0; i < lcn.Count; i++) {
                        int id = 0;
                        try {
                            id = int.Parse(lcn[i]);
                        } catch { }
                        if (id != 0) {
                            // Each id maps to a file named id_full.xml in the booking folder; a
                            // missing or unreadable file is only logged, and the remaining ids
                            // still load.
                            string fn = id.ToString() + "_full.xml";
                            string strPath = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\" + fn;
                            AjouteDebug("chercheEvenementsRoomMultiple charge " + strPath);
                            TELREVEXBooking tvtbd2 = new TELREVEXBooking();
                            if (File.Exists(strPath)) {
                                tvtbd2 = tvtbd2.load(strPath);
                                if (tvtbd2 != null) {
                                    if (tvtbd2.TELREVEXRoomEvents != null && tvtbd2.TELREVEXRoomEvents.Count > 0) {
                                        for (int j = 0; j < tvtbd2.TELREVEXRoomEvents.Count; j++) {
                                            TELREVEXRoomEvent tvtre = tvtbd2.TELREVEXRoomEvents[j].copie();
                                            bool bAdd = true;
                                            if (r.tvtr.Count > 0) {
                                                for (int k = 0; k < r.tvtr.Count; k++) {
                                                    // Two events count as the same booking when both
                                                    // start time and name match. The entry already kept
                                                    // absorbs the newer one's idEvent, joined with ¤,
                                                    // its linked becomes 0, and a ¤8,1 marker in its
                                                    // extented is switched to ¤8,0.
                                                    if (r.tvtr[k].startTime == tvtre.startTime && r.tvtr[k].name == tvtre.name) {
                                                        bAdd = false;
                                                        r.tvtr[k].linked = 0;
                                                        r.tvtr[k].idEvent = r.tvtr[k].idEvent + "¤" + tvtre.idEvent;
                                                        if (r.tvtr[k].extented.Contains("¤8,")) {
                                                            r.tvtr[k].extented = r.tvtr[k].extented.Replace("¤8,1", "¤8,0");
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            // An event seen for the first time gets this room's id
                                            // and linked 1, and is tagged with an 8,1 entry in
                                            // extented: an existing ¤8,0 becomes ¤8,1, an empty
                                            // value becomes 8,1, and any other value gets ¤8,1
                                            // appended.
                                            if (bAdd) {
                                                tvtre.id = r.id;
                                                tvtre.linked = 1;
                                                if (tvtre.extented.Contains("¤8,")) {
                                                    tvtre.extented = tvtre.extented.Replace("¤8,0", "¤8,1");
                                                } else {
                                                    if (tvtre.extented == "") tvtre.extented = "8,1";
                                                    else tvtre.extented += "¤8,1";
                                                }
                                                r.tvtr.Add(tvtre);
                                            }
                                        }
                                    } else {
                                        AjouteDebug("chercheEvenementsRoomMultiple no event in " + strPath);
                                    }
                                    // The room's lastModified follows the newest lastModified
                                    // among the loaded files, including files that had no events.
                                    if (r.lastModified < tvtbd2.lastModified) r.lastModified = tvtbd2.lastModified;
                                } else {
                                    AjouteDebug("chercheEvenementsRoomMultiple cannot load1 " + strPath);
                                }
                            } else {
                                AjouteDebug("chercheEvenementsRoomMultiple cannot load " + strPath);
                            }
                        }
                    }
                }

                if (r.tvtr.Count > 0) {

                    // Both sets take the room's newest modification time when it is later than
                    // their own.
                    if (tvtbd.lastModified < r.lastModified) {
                        tvtbd.lastModified = r.lastModified;
                        if (tvtbd1 != null) {
                            tvtbd1.lastModified = r.lastModified;
                        }
                    }

                    // The cutoff is today's midnight plus the clamped r.nbreJour. With nbreJour 3,
                    // only events starting before midnight three days ahead go into the first set,
                    // while the second set, when it exists, receives every event whatever its
                    // date.
                    dtn = DateTime.Now;
                    dtn = new DateTime(dtn.Year, dtn.Month, dtn.Day, 0, 0, 0);
                    dtn = dtn.AddDays(r.nbreJour);

                    for (int j = 0; j < r.tvtr.Count; j++) {
                        if (r.tvtr[j].startTime < dtn) tvtbd.TELREVEXRoomEvents.Add(r.tvtr[j]);
                        if (tvtbd1 != null) tvtbd1.TELREVEXRoomEvents.Add(r.tvtr[j]);
                    }
                }

                // Saving happens even when no events were found, so an empty set is still passed
                // to gereSaveEvents.
                gereSaveEvents(t, r, tvtbd, tvtbd1, force, mode);
                // nb counts only the events in the first, day-limited set, and that is the number
                // reported in the final log line.
                nb = tvtbd.TELREVEXRoomEvents.Count;
                // Only mode 1 returns data: the set is stamped with the config's logo, flags and
                // calendar number, then serialized to a string.
                if (mode == 1) {
                    tvtbd.logo = t.logo;
                    tvtbd.flags = t.flags;
                    tvtbd.calendarNum = t.calendarNum;
                    strOut = tvtbd.SerializeObjectToString(tvtbd);
                }
            } catch (Exception ex) {
                AjouteDebug("chercheEvenementsRoomMultiple Exception: " + ex.Message);
            }
            AjouteDebug("chercheEvenementsRoomMultiple nombre d'events:" + nb.ToString());
            if (p.modeDebug) AjouteDebug("");
            return strOut;
        }

        // ???????????????????    ******************** Exchange ********************      
        // gère connexion Exchange
        public string chercheEvenementsRoomE(TELREVEXBookingElt t, Batiment bat, Room r, 
            bool force, int mode, List<GeneralParams> gpl, bool modeStats, DateTime dtSpecial, int nbJourSpecial)
        {
            // The result is an empty string on any early exit, after an Exchange error, in stats
            // mode, or whenever mode is not 1.
            string strOut = "";
            int nb = 0;
            try {
                AjouteDebug("chercheEvenements Exchange for config0:" + t.filename + 
                            " for batiment:" + bat.name + " for room:" + r.name);

                     // M2 one Calendar attention idle mais avec notification
                if (getBitFromValue(t.Flags1, 15) && getBitFromValue(t.Flags1, 16)) {
                    // With bits 15 and 16 of Flags1 both set, the whole request and its return
                    // value come from chercheEvenementsRoomEG; dtSpecial and nbJourSpecial are not
                    // passed on.
                    return chercheEvenementsRoomEG(t, bat, r, force, mode, gpl, modeStats);
                }

                // Unless bit 4 of Flags1 is set, the room is skipped when the config and room have
                // no password at all. The test is either all four fields empty or all four null,
                // so a mix of empty and null values passes through.
                bool bkp = getBitFromValue(t.Flags1, 4);
                if (!bkp) {
                    if (t.password == "" && t.cryptedPassword == "" && r.password == "" && r.cryptedPassword == "") {
                        return "";
                    }
                    if (t.password == null && t.cryptedPassword == null && r.password == null && r.cryptedPassword == null) {
                        return "";
                    }
                }

                // sécurité redondance suppression salle
                if (r.calendarName == "doNot") return "";

                // Bit 4 of flags, not Flags1, is copied to r.bookinPolicy further down.
                bool bkp1 = getBitFromValue(t.flags, 4);

                AjouteDebug("chercheEvenements Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);

                TELREVEXBooking tvtbd = new TELREVEXBooking();
                TELREVEXBooking tvtbd1 = null;

                DateTime dtn = DateTime.Now;
                tvtbd.startDate = new DateTime(dtn.Year, dtn.Month, dtn.Day, 0, 0, 0);
                int nbj = t.nbreJours;
                if (nbj < 2) nbj = 2;
                tvtbd.endDate = tvtbd.startDate.AddDays(nbj);

                // infos IPX800
                if (bat.IPX800URL != "") {
                    // The three IPX800 settings reach the booking set only through
                    // encryptStringAndroid, and only when the building has a URL.
                    tvtbd.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    tvtbd.IPX800User = encryptStringAndroid(bat.IPX800User);
                    tvtbd.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }

                if (mode == 0 && t.nbreJours1 != 0) {
                    tvtbd1 = new TELREVEXBooking();
                    tvtbd1.startDate = tvtbd.startDate;
                    tvtbd1.endDate = tvtbd.endDate;
                    if (t.nbreJours1 != 0 && t.nbreJours1 > nbj)
                        tvtbd1.endDate = tvtbd.startDate.AddDays(t.nbreJours1);
                } else tvtbd1 = null;

                bool bp = false;
                // The room takes its server URL from the config on every call: a non-empty
                // exchange2007URL wins and sets exchange2007Mode, otherwise exchange2010URL is
                // used.
                if (t.exchange2007URL != null && t.exchange2007URL != "") {
                    r.url = t.exchange2007URL;
                    r.exchange2007Mode = true;
                } else {
                    r.url = t.exchange2010URL;
                }
                // Room-level user and password take precedence. The config's values are used only
                // when the room's are empty, and password and cryptedPassword are copied together
                // as a pair.
                if (r.user == "") {
                    r.user = t.user;
                }
                if (r.password == "" && r.cryptedPassword == "") { // on ne fait pas concat de cryptedPassword, on garde la plus à jour
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }

                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;

                if (r.nbreJour < 2) r.nbreJour = 2;

                // hasParfs is set here when parfs or parfsNot is on, but this method never clears
                // it.
                if (r.parfs || r.parfsNot) {
                    bp = true;
                }
                if (bp) {
                    r.hasParfs = true;
                }

                r.bookinPolicy = bkp1;
                r.tvtr = new List<TELREVEXRoomEvent>();
                r.bp = null;

                AjouteDebug("chercheEvenements Exchange for config name" + r.name + " id=" +
                                r.id.ToString() + " startDate=" + tvtbd.startDate.ToShortDateString() +
                                " " + tvtbd.startDate.ToShortTimeString() + " to " +
                                tvtbd.endDate.ToShortDateString() + " " + tvtbd.endDate.ToShortTimeString());

                // update the exchange calendar
                string debugStr = ""; // debug
                string debugMess = ""; // info for admin about error
                // r.tvtr was reset to an empty list just above, so any events read afterwards come
                // from this call. The start date here is the fixed 1900-01-01, whereas
                // chercheStatsE passes the caller's start date.
                bool bError = getAppointmentsForRoom(t, r, bat, gpl, new DateTime(1900, 1, 1), 
                                                     modeStats, ref debugMess, ref debugStr, dtSpecial, nbJourSpecial);

                // On failure the room is flagged with the error time and its connection is closed.
                // The error is recorded both through RoomUpdateErrorSQL and in
                // TELREVEXBookingErrors with debugStr, while debugMess only goes to the debug log.
                if (bError) {
                    r.error = true;
                    r.lastError = DateTime.Now;
                    r.closeConnection();
                    myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateErrorSQL(r.id, r.lastError);
                    TELREVEXBookingErrors.ajouteErreur(t.idBElt, bat.id, r.id, r.name, 
                        debugStr, 0, t.filename, bat.name);
                    AjouteDebug("debugMess =" + debugMess);
                } else {
                    r.error = false;
                }

                tvtbd.rlu = t.rlu;
                if (tvtbd1 != null) {
                    tvtbd1.rlu = t.rlu;
                }

                // Room infos are added even after an error, but in that case the set is neither
                // saved nor serialized.
                if (bat.Rooms.Count > 1) {
                    for (int i = 0; i < bat.Rooms.Count; i++) {
                        TELREVEXRoomInfo tri = bat.Rooms[i].copieRI(0);
                        tvtbd.TELREVEXRoomInfos.Add(tri);
                        if (tvtbd1 != null) tvtbd1.TELREVEXRoomInfos.Add(tri);
                    }
                } else {
                    TELREVEXRoomInfo tri = r.copieRI(0);
                    tvtbd.TELREVEXRoomInfos.Add(tri);
                    if (tvtbd1 != null) tvtbd1.TELREVEXRoomInfos.Add(tri);
                }

                // M2 refacto avec cette condition
                if (!bError && !modeStats) {
                    // Events are handled only on a successful, non-stats run; after an error or in
                    // stats mode, the method ends with an empty result.
                    if (r.tvtr.Count > 0) {
                        // gereConfirmations works on the room's full event list, before the window
                        // filter below.
                        gereConfirmations(r);

                        if (tvtbd.lastModified < r.lastModified) {
                            tvtbd.lastModified = r.lastModified;
                            if (tvtbd1 != null) {
                                tvtbd1.lastModified = r.lastModified;
                            }
                        }

                        dtn = DateTime.Now;
                        dtn = new DateTime(dtn.Year, dtn.Month, dtn.Day, 0, 0, 0);
                        dtn = dtn.AddDays(r.nbreJour);

                        // This uses the same cutoff rule as the multipoint path: the first set
                        // keeps events starting before today plus r.nbreJour days, and the second
                        // set takes them all.
                        for (int j = 0; j < r.tvtr.Count; j++) {
                            if (r.tvtr[j].startTime < dtn) tvtbd.TELREVEXRoomEvents.Add(r.tvtr[j]);
                            if (tvtbd1 != null) tvtbd1.TELREVEXRoomEvents.Add(r.tvtr[j]);
                        }
                    }

                    // r.count is raised each time gereSaveEvents reports true, and is forced to at
                    // least 1 after a successful run, so a room whose save never reported true
                    // still ends with count 1.
                    if (gereSaveEvents(t, r, tvtbd, tvtbd1, force, mode)) {
                        r.count++;  // keep outside to reset cache           
                    }
                    if (r.count == 0) r.count++;

                    nb = tvtbd.TELREVEXRoomEvents.Count;
                    if (mode == 1) {
                        tvtbd.logo = t.logo;
                        tvtbd.flags = t.flags;
                        tvtbd.calendarNum = t.calendarNum;
                        strOut = tvtbd.SerializeObjectToString(tvtbd);
                    }
                } else {
                    if (bError) {
                        AjouteDebug(r.name + " chercheEvenements error! nbre d'events=" + r.tvtr.Count.ToString());
                    }
                }
            } catch (Exception ex) {
                AjouteDebug("chercheEvenements Exception: " + ex.Message);
            }
            if (p.modeDebug) AjouteDebug("");
            return strOut;
        }

        // ???????????????????    ******************** Exchange ********************      
        // gère connexion Exchange (mode stats)
        public string chercheStatsE(TELREVEXBookingElt t, Batiment bat, Room r, DateTime startDate, int nbJours)
        {
            string strOut = "";
            int nb = 0;
            try {
                // This follows the same delegation rule as chercheEvenementsRoomE when bits 15 and
                // 16 of Flags1 are both set.
                if (getBitFromValue(t.Flags1, 15) && getBitFromValue(t.Flags1, 16)) {
                    return chercheStatsEG(t, bat, r, startDate, nbJours);
                }
                // The password check applies only when office365Token is 0, and unlike
                // chercheEvenementsRoomE it looks only at the config, not at the room.
                if (t.office365Token == 0) {
                    if (t.password == "" && t.cryptedPassword == "") return "";
                    if (t.password == null && t.cryptedPassword == null) return "";
                }

                AjouteDebug("chercheStats Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);

                List<string> lsalles = new List<string>();
                r.tvtr = new List<TELREVEXRoomEvent>();
                r.bp = null;

                if (t.exchange2007URL != null && t.exchange2007URL != "") {
                    r.url = t.exchange2007URL;
                    r.exchange2007Mode = true;
                } else {
                    r.url = t.exchange2010URL;
                }
                if (r.user == "") {
                    r.user = t.user;
                }
                if (r.password == "" && r.cryptedPassword == "") { // on ne fait pas concat de cryptedPassword, on garde la plus à jour
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }

                // The room's three day counters are replaced by the requested span during the
                // fetch (nbJours, with the other two set to zero) and restored afterwards, so
                // later normal runs keep their own window. For example, a room with nbreJour 5
                // queried for 30 days fetches with 30, then goes back to 5.
                int save2 = r.nbreJour2;
                int save1 = r.nbreJour1;
                int save = r.nbreJour;
                r.nbreJour = nbJours;
                r.nbreJour1 = 0;
                r.nbreJour2 = 0;

                string debugStr = "";
                string debugMess = "";
                // Here modeStats is true and gpl is null, and startDate is the caller's value
                // rather than the fixed 1900 date used for normal fetches.
                getAppointmentsForRoom(t, r, bat, null, startDate, true, ref debugMess, ref debugStr, 
                                       DateTime.Now, 0);

                r.nbreJour2 = save2;
                r.nbreJour1 = save1;
                r.nbreJour = save;
            } catch (Exception ex) {
                AjouteDebug("chercheEvenements Exception: " + ex.Message);
            }
            if (p.modeDebug) AjouteDebug("");
            return strOut;
        }

        // ???????????????????    // Exchange/non exchange ********************      
        // gère connexion Exchange
        public bool verifieNotificationsE(TELREVEXBookingElt t, Batiment bat, Room r)
        {
            // timeFreq is the minimum number of minutes since r.lastEWSDate before another fetch
            // is requested; it stays at 1 when notifications are off.
            int timeFreq = 1;

            DateTime dtn = DateTime.Now;

            // A calendarName of doNot stops polling for the room, and bits 15 and 16 of Flags1
            // hand the decision to verifieNotificationsEG.
            if (r.calendarName == "doNot") return false;  // sécurité redondance suppression salle            
            else if (getBitFromValue(t.Flags1, 15) && getBitFromValue(t.Flags1, 16)) {
                    return verifieNotificationsEG(t, bat, r);
            } else {
                TimeSpan ts;

                // With notifications on but stateNotify false, the interval is 5 minutes. With
                // stateNotify true it is 60, unless the last notification change is 32 minutes old
                // or more; then the connection is closed and the interval drops to 0, so the room
                // is refreshed at once.
                if (r.notifications) {
                    if (!r.stateNotify) { // eviter le spam
                        timeFreq = 5;
                    } else {
                        ts = dtn.Subtract(r.lastChangeNotify);
                        if (ts.TotalMinutes >= 32) { // on relance
                            r.closeConnection();
                            timeFreq = 0;
                            AjouteDebug("verifieNotificationsE for room " + r.name + " lastChangeNotify too old! " +
                                        r.lastChangeNotify.ToShortDateString() + " " + r.lastChangeNotify.ToShortTimeString());
                        } else timeFreq = 60; // 120mne fonctionne pas car on prend frequence un peu plus tard!
                    }
                }
                ts = dtn.Subtract(r.lastEWSDate);

                // Returning true also sets r.change to 1. For example, with notifications on,
                // stateNotify true, the last change 10 minutes ago and the last fetch 45 minutes
                // ago, 45 is below 60, so the result is false; with notifications off, the same
                // room returns true once a minute has passed.
                if (ts.TotalMinutes >= (double)timeFreq) {
                    AjouteDebug("verifieNotificationsE for room " + r.name + " ts.TotalMinutes=" + ((int)ts.TotalMinutes).ToString() + " minutes=" + timeFreq.ToString());
                    r.change = 1;
                    return true;
                } else return false;
            }
        }

        // for Exchange ajoute une pj depuis le formulaire
        public void addAttachment(Appointment app, string attachment)
        {
            // The attachment string is split on semicolons. Two parts add a file named by the
            // first part, read from the path in the second; three parts first remove an existing
            // attachment named by the first part and then add the other two. Without a semicolon,
            // nothing happens.
            try {
                AjouteDebug("appointment attachment=" + attachment);
                if (!attachment.Contains(';')) return;
                List<string> lpj = attachment.Split(';').ToList();
                if (lpj != null && lpj.Count == 2) {
                    AjouteDebug("appointment attachment " + lpj[0] + " " + lpj[1]);
                    app.Attachments.AddFileAttachment(lpj[0], lpj[1]);
                } else {
                    try {
                        if (lpj != null && lpj.Count == 3) {
                            if (app.HasAttachments) {
                                AttachmentCollection atts = app.Attachments;
                                if (atts != null) {
                                    // Only the first three existing attachments are compared, and
                                    // at most one is removed.
                                    for (int i = 0; i < atts.Count && i < 3; i++) { // au cas fou
                                        AjouteDebug("addAttachment compare " + atts[i].Name + " avec " + lpj[0]);
                                        if (atts[i].Name == lpj[0]) {
                                            app.Attachments.RemoveAt(i);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    } catch (Exception ex) {
                        AjouteDebug("appointment attachment1: " + ex.Message);
                    }
                    // The add runs even when the removal step threw or found no match. With four
                    // or more parts, the removal is skipped and the second and third parts are
                    // added.
                    AjouteDebug("appointment attachment " + lpj[1] + " " + lpj[2]);
                    app.Attachments.AddFileAttachment(lpj[1], lpj[2]);
                }
            } catch (Exception ex) {
                AjouteDebug("addAttachment Exception: " + ex.Message);
            }
        }
        public void addAttachments(Appointment app, string attachment1 = "", string attachment2 = "", string attachment3 = "")
        {
            // Each non-empty argument is handled on its own, in order. Because addAttachment
            // catches its own exceptions, a failing one does not stop the others, and a null
            // argument is passed on and fails there.
            if (attachment1 == "" && attachment2 == "" && attachment3 == "") {
                AjouteDebug("addAttachment no attachment");
            } else {
                if (attachment1 != "") {
                    addAttachment(app, attachment1);
                }
                if (attachment2 != "") {
                    addAttachment(app, attachment2);
                }
                if (attachment3 != "") {
                    addAttachment(app, attachment3);
                }
            }
        }        
    }
}
