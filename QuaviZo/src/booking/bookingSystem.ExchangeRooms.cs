/*
 * Loads room bookings and turns them into TVTBooking results, and also handles appointment
 * attachments. chercheEvenementsRoomE fills a Room's connection settings and day counts from its
 * TVTBookingElt, then calls getAppointmentsForRoom. chercheEvenementsRoomMultiple instead merges
 * events from saved XML files of other calendars. Both then trim the events gathered in r.tvtr
 * into a main result and an optional wider result1, and pass them to gereSaveEvents. chercheStatsE
 * runs the same fetch for statistics with temporarily overridden day counts. verifieNotificationsE
 * decides when a room is due for a new fetch. The Room object passed in is shared state: these
 * methods write its fields, and later calls read them back.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using System.Data.SqlClient;
using System.Data;

using QuaviZo.sources;

using DDay.iCal;
using DDay.iCal.Serialization.iCalendar;

using Microsoft.Exchange.WebServices.Data;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Encodes name as ASCII, so any non-ASCII character becomes '?', and hashes the bytes with
        /// MD5. Each of the 16 hash bytes is appended as two lowercase hex digits, giving a
        /// 32-character string. Any exception, including a null name, returns "" instead of a
        /// partial hash.
        /// </summary>
        public string computeMD5(string name)
        {
            string hash="";
            try
            {
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] data = System.Text.Encoding.ASCII.GetBytes(name);
                data = md5.ComputeHash(data);
                foreach (byte b in data) hash += b.ToString("x2");  
            }
            catch
            {
				 return "";
			}            
            return hash;
        }

        /// <summary>
        /// Caches an attachment under a local name built from the MD5 of its Id plus the extension
        /// of its display name, so two attachments with the same name still get separate files. It
        /// returns the matching "TVTCloud:" path rather than the local one. A null attachment
        /// returns "". Once that path is built, it is returned even if the download later fails.
        /// </summary>
        public string downloadFileExchange(FileAttachment fileAttachment)
        {
            string lfilename = "";
            string fi = "";
            try
            {
                if (fileAttachment != null)
                {
                    string name = fileAttachment.Name;
                    string md5 = computeMD5(fileAttachment.Id);
                    lfilename = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\files\\" + md5 + System.IO.Path.GetExtension(name);
                    fi = "TVTCloud:Medias/misc/booking/files/" + md5 + Path.GetExtension(name);
                    AjouteDebug("downloadFileExchange must download " + lfilename + " to " + fi);
                    bool mustDownload = true;
                    // The attachment's LastModifiedTime is used as a version stamp. After a
                    // download it is written onto the local file, so on the next call an unchanged
                    // attachment matches exactly and the file is not loaded again.
                    DateTime d = fileAttachment.LastModifiedTime;
                    if (File.Exists(lfilename))
                    {
                        FileInfo fileInfo = new FileInfo(lfilename);
                        if (fileInfo.LastWriteTime == d)
                        {
                            mustDownload = false;
                            AjouteDebug("downloadFileMain same date, do not download");
                        }
                    }
                    if (mustDownload)
                    {
                        // Called with the full file path before Load writes the attachment there.
                        myTVTHelper.creeTousDirectory(lfilename);
                        fileAttachment.Load(lfilename);
                        // Re-checks that the file exists because Load may not have produced it.
                        // Setting LastWriteTime on a missing file would throw, and the exception
                        // would only be logged.
                        if (File.Exists(lfilename))
                        {
                            FileInfo fileInfo = new FileInfo(lfilename);
                            fileInfo.LastWriteTime = d;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("downloadFileExchange Exception: " + e.Message );
            }
            return fi;
        }


        /// <summary>
        /// Builds a booking for a room whose events come from other calendars' saved
        /// "&lt;id&gt;_full.xml" files, not from a server. Events with the same startTime and name
        /// across files are merged into one, with their idEvent values joined by "¤". For example,
        /// ids "12,7" that both hold "Meeting" at 10:00 give a single event with idEvent "a¤b" and
        /// linked 0. Only mode 1 returns a serialized result; the other modes return "".
        /// </summary>
        public string chercheEvenementsRoomMultiple(TVTBookingElt t, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl, bool modeStats)
        {
            string s = "";
            int nb = 0;
            try
            {
                TVTBooking result = new TVTBooking();
                TVTBooking result1 = null;
                DateTime startDate = DateTime.Now;
                // The window starts at midnight today and lasts nbreJours days, with at least 2.
                // For example, nbreJours 0 becomes 2, so the end is midnight two days ahead.
                result.startDate = new System.DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                int nbJour = t.nbreJours;
               
                if (nbJour < 2) nbJour = 2;
                result.endDate = result.startDate.AddDays(nbJour);
     
                // result1 is built only in mode 0 when nbreJours1 is non-zero. It keeps the same
                // start, and its end moves out only when nbreJours1 is larger than nbJour. For
                // example, nbJour 3 and nbreJours1 7 give start + 7 days, while nbreJours1 1 keeps
                // start + 3.
                if (mode == 0 && t.nbreJours1 != 0)
                {
                    result1 = new TVTBooking();
                    result1.startDate = result.startDate;
                    result1.endDate = result.endDate;

                    if (t.nbreJours1 != 0 && t.nbreJours1 > nbJour)
                        result1.endDate = result.startDate.AddDays(t.nbreJours1);
                }
                else result1 = null;
               
                // Copies the day counts onto the room. The 2-day minimum applies to nbreJour
                // alone, and that value later sets the cutoff for the main result.
                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;
                
                if (r.nbreJour < 2) r.nbreJour = 2;
                // Clears the event list and r.bp before merging, so events from an earlier call do
                // not pile up.
                r.tvtr = new List<TVTRoomEvent>();
                r.bp = null;               
                AjouteDebug("chercheEvenementsRoomMultiple:" + result.startDate.ToShortDateString() + " " + result.startDate.ToShortTimeString() + " to " + result.endDate.ToShortDateString() + " " + result.endDate.ToShortTimeString());
               
                // With several rooms in the building, every room's info is listed. Otherwise only
                // r is. Each TVTRoomInfo instance is added to both results.
                if (bat.Rooms.Count > 1)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        TVTRoomInfo TVTRoomInfo = bat.Rooms[i].copieRI(0);
                       
                        result.TVTRoomInfos.Add(TVTRoomInfo);

                        if (result1 != null)
                            result1.TVTRoomInfos.Add(TVTRoomInfo);
                    }
                }
                else
                {
                    TVTRoomInfo TVTRoomInfo = r.copieRI(0);
                   
                    result.TVTRoomInfos.Add(TVTRoomInfo);

                    if (result1 != null)
                        result1.TVTRoomInfos.Add(TVTRoomInfo);
                }

                // The first four characters of calendarName are skipped, and the rest is read as
                // comma-separated calendar ids. A name shorter than four characters throws, and
                // the outer catch then returns "".
                String idl = r.calendarName.Substring(4);
                AjouteDebug("chercheEvenementsRoomMultiple idl=" + idl);
                List<string> idls = idl.Split(',').ToList();
                if (idls.Count > 0)
                {
                    for (int i = 0; i < idls.Count; i++)
                    {
                        // An entry that is not a number leaves intidl at 0 and is skipped, so 0
                        // can never be used as an id.
                        int intidl = 0;
                        try
                        {
                            intidl = int.Parse(idls[i]);
                        }
                        catch{}
                        if (intidl != 0)
                        {
                            string filename = intidl + "_full.xml";
                            string filenames = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + filename;
                            AjouteDebug("chercheEvenementsRoomMultiple charge " + filenames);
                            TVTBooking result2 = new TVTBooking();
                            if (File.Exists(filenames))
                            {
                                // load returns the object to use in place of result2. null means
                                // the file could not be read.
                                result2 = result2.load(filenames);
                                if (result2 != null)
                                {
                                    if (result2.TVTRoomEvents != null && result2.TVTRoomEvents.Count > 0)
                                    {
                                        for (int j = 0; j < result2.TVTRoomEvents.Count; j++)
                                        {
                                            TVTRoomEvent tvtr = result2.TVTRoomEvents[j].copie();
                                            bool newe = true;
                                            if (r.tvtr.Count > 0)
                                            {
                                                // Scans the events merged so far for one with the
                                                // same startTime and name. The first match takes the
                                                // new idEvent, and its "¤8,1" marker is turned back
                                                // to "¤8,0".
                                                for (int i2 = 0; i2 < r.tvtr.Count; i2++)
                                                {
                                                    if (r.tvtr[i2].startTime == tvtr.startTime && r.tvtr[i2].name == tvtr.name)
                                                    {
                                                        newe = false;
                                                        r.tvtr[i2].linked = 0;
                                                        r.tvtr[i2].idEvent = r.tvtr[i2].idEvent + "¤" + tvtr.idEvent;
                                                        if (r.tvtr[i2].extented.Contains("¤8,"))
                                                        {
                                                            r.tvtr[i2].extented = r.tvtr[i2].extented.Replace("¤8,1", "¤8,0");
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            if (newe)
                                            {
                                                // A first-seen event gets this room's id and linked
                                                // 1. Its extented marker 8 is set to 1, either by
                                                // replacing "¤8,0" or by appending "8,1" (with a "¤"
                                                // separator when extented is not empty).
                                                tvtr.id = r.id;
                                                tvtr.linked = 1;
                                                if (tvtr.extented.Contains("¤8,"))
                                                {
                                                    tvtr.extented = tvtr.extented.Replace("¤8,0", "¤8,1");
                                                }
                                                else
                                                {
                                                    if (tvtr.extented == "")
                                                        tvtr.extented = "8,1";
                                                    else
                                                        tvtr.extented += "¤8,1";
                                                }
                                                r.tvtr.Add(tvtr);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug("chercheEvenementsRoomMultiple no event in " + filenames);
                                    }
                                    // r.lastModified keeps the newest lastModified across all
                                    // loaded files.
                                    if (r.lastModified < result2.lastModified)
                                        r.lastModified = result2.lastModified;
                                }
                                else
                                {
                                    AjouteDebug("chercheEvenementsRoomMultiple cannot load1 " + filenames);
                                }
                            }
                            else
                            {
                                AjouteDebug("chercheEvenementsRoomMultiple cannot load " + filenames);
                            }
                        }
                    }
                }
                
                if (r.tvtr.Count > 0)
                {
                    if (result.lastModified < r.lastModified)
                    {
                        result.lastModified = r.lastModified;
                        if (result1 != null)
                        {
                            result1.lastModified = r.lastModified;
                        }
                    }
                    // The cutoff is midnight today plus r.nbreJour days. Only events starting
                    // before it go into result, while result1 gets every merged event.
                    startDate = DateTime.Now;
                    startDate = new System.DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                    startDate = startDate.AddDays(r.nbreJour);
                    for (int i = 0; i < r.tvtr.Count; i++)
                    {
                        if (r.tvtr[i].startTime < startDate)
                            result.TVTRoomEvents.Add(r.tvtr[i]);
                        if (result1 != null)
                            result1.TVTRoomEvents.Add(r.tvtr[i]);
                    }
                }
                // Called even when no event was found, so an empty result still goes through
                // gereSaveEvents. Its return value is not used here.
                gereSaveEvents(t, r, result, result1, force, mode);
                nb = result.TVTRoomEvents.Count;
                if (mode == 1)
                {
                    result.logo = t.logo;
                    result.flags = t.flags;
                    result.calendarNum = t.calendarNum;
                    s = result.SerializeObjectToString(result);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsRoomMultiple Exception: " + e.Message);
            }
            AjouteDebug("chercheEvenementsRoomMultiple nombre d'events:" + nb);
            // In debug mode an empty line is logged to separate runs.
            if (p.modeDebug) AjouteDebug("");
            return s;
        }



        /// <summary>
        /// Fetches a room's events from the server and builds the same result pair as
        /// chercheEvenementsRoomMultiple. When bits 15 and 16 of Flags1 are both set, the whole
        /// call goes to chercheEvenementsRoomEG, and dtSpecial and nbJourSpecial are not passed on.
        /// </summary>
        public string chercheEvenementsRoomE(TVTBookingElt t, Batiment bat, Room r, bool force, int mode, List<GeneralParams> gpl, bool modeStats,DateTime dtSpecial,int nbJourSpecial)
        {
            string s = "";
            int nb = 0;
            try
            {
                AjouteDebug("chercheEvenements Exchange for config0:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);
                if (getBitFromValue(t.Flags1,15) && getBitFromValue(t.Flags1,16))
                {
                    return chercheEvenementsRoomEG(t, bat, r, force, mode, gpl, modeStats);
                }
                // Bit 4 of Flags1 skips the credential check. Otherwise the method returns "" when
                // all four password fields are "", or when all four are null.
                bool isoffice365 = getBitFromValue(t.Flags1, 4);
                if (!isoffice365)
                {
                    if (t.password == "" && t.cryptedPassword == "" && r.password == "" && r.cryptedPassword == "")
                    {
                        return "";
                    }
                    if (t.password == null && t.cryptedPassword == null && r.password == null && r.cryptedPassword == null)
                    {
                        return "";
                    }
                }
                // A calendarName of "doNot" turns the room off, and "" is returned.
                if (r.calendarName == "doNot") return "";
                // Bit 4 of t.flags, unlike bit 4 of Flags1 above, becomes r.bookinPolicy.
                bool b = getBitFromValue(t.flags, 4);

                AjouteDebug("chercheEvenements Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);
                TVTBooking result = new TVTBooking();
                TVTBooking result1 = null;
                DateTime startDate = DateTime.Now;
                result.startDate = new System.DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                int nbJour = t.nbreJours;
                if (nbJour < 2) nbJour = 2;
               
                result.endDate = result.startDate.AddDays(nbJour);
                        
                // The IPX800 settings go into the result only when the building has a URL, and
                // each value is passed through encryptStringAndroid first.
                if (bat.IPX800URL != "")
                {
                    result.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    result.IPX800User = encryptStringAndroid(bat.IPX800User);
                    result.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }
                
                if (mode == 0 && t.nbreJours1 != 0)
                {
                    result1 = new TVTBooking();
                    result1.startDate = result.startDate;
                    result1.endDate = result.endDate;

                    if (t.nbreJours1 != 0 && t.nbreJours1 > nbJour)
                        result1.endDate = result.startDate.AddDays(t.nbreJours1);
                }
                else result1 = null;
                
                bool hasParfs = false;
                
                // A non-empty exchange2007URL takes priority and sets exchange2007Mode. Otherwise
                // exchange2010URL is used.
                if (t.exchange2007URL != null && t.exchange2007URL != "")
                {
                    r.url = t.exchange2007URL;
                    r.exchange2007Mode = true;
                }
                else
                {
                    r.url = t.exchange2010URL;
                }
               
                // The room's own user and password win. Values taken from t are written into r, so
                // on later calls r already counts as having its own credentials.
                if (r.user == "")
                {
                    r.user = t.user;
                }
                if (r.password == "" && r.cryptedPassword == "")
                {
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }
                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;
              
                if (r.nbreJour < 2) r.nbreJour = 2;
                // r.hasParfs is only ever set to true here.
                if (r.parfs || r.parfsNot)
                {
                    hasParfs = true;
                }

                if (hasParfs)
                {
                    r.hasParfs = true;
                }
                r.bookinPolicy = b;
                r.tvtr = new List<TVTRoomEvent>();
                r.bp = null;
                AjouteDebug("chercheEvenements Exchange for config name" + r.name + " id=" + r.id + " startDate=" + result.startDate.ToShortDateString() + " " + result.startDate.ToShortTimeString()  + " to " + result.endDate.ToShortDateString() + " " + result.endDate.ToShortTimeString());
                
                String debugMess = "";
                String debugMess1 = "";

                // A true return is handled as a failure. The room is flagged, its connection is
                // closed, the error time is saved through RoomUpdateErrorSQL, and debugMess1 is
                // stored in TVTBookingErrors. The 1900-01-01 date is passed as the start argument.
                bool rc = getAppointmentsForRoom(t, r, bat, gpl, new System.DateTime(1900,1,1), modeStats, ref debugMess, ref debugMess1, dtSpecial, nbJourSpecial);
                if (rc)
                {
                    r.error = true;
                    r.lastError = DateTime.Now;
                    r.closeConnection();
                    myTVTHelper.TVT.tvtEVW.RoomUpdateErrorSQL(r.id, r.lastError);
                    TVTBookingErrors.ajouteErreur(t.idBElt, bat.id, r.id, r.name, debugMess1, 0, t.filename, bat.name);
                    AjouteDebug("debugMess =" + debugMess);
                }
                else
                {
                    r.error = false;    
                }
                result.rlu = t.rlu;
                if (result1 != null)
                {
                    result1.rlu = t.rlu;
                }
                // Room infos are added whether or not the fetch failed. The rule for one room
                // versus several is the same as in chercheEvenementsRoomMultiple.
                if (bat.Rooms.Count > 1)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        TVTRoomInfo TVTRoomInfo = bat.Rooms[i].copieRI(0);
                        result.TVTRoomInfos.Add(TVTRoomInfo);

                        if (result1 != null)
                            result1.TVTRoomInfos.Add(TVTRoomInfo);
                    }
                }
                else
                {
                    TVTRoomInfo TVTRoomInfo = r.copieRI(0);
                   
                    result.TVTRoomInfos.Add(TVTRoomInfo);

                    if (result1 != null)
                        result1.TVTRoomInfos.Add(TVTRoomInfo);
                }

                // Events are trimmed and saved only after a fetch that did not fail and outside
                // stats mode. Otherwise nothing is saved and "" is returned.
                if (!rc && !modeStats)
                {
                    if (r.tvtr.Count > 0)
                    {
                        // gereConfirmations runs on the full event list, before the cutoff
                        // filtering below.
                        gereConfirmations(r);
                        if (result.lastModified < r.lastModified)
                        {
                            result.lastModified = r.lastModified;
                            if (result1 != null)
                            {
                                result1.lastModified = r.lastModified;
                            }
                        }
                        startDate = DateTime.Now;
                        startDate = new System.DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
                        startDate = startDate.AddDays(r.nbreJour);
                        for (int i = 0; i < r.tvtr.Count; i++)
                        {
                            if (r.tvtr[i].startTime < startDate)
                                result.TVTRoomEvents.Add(r.tvtr[i]);
                            if (result1 != null)
                                result1.TVTRoomEvents.Add(r.tvtr[i]);
                        }                       
                    }
                    // count goes up when gereSaveEvents returns true, and is then forced to at
                    // least 1. For example, count 0 with a save that returns false ends at 1.
                    if (gereSaveEvents(t, r, result, result1, force, mode))
                    {
                        r.count++;
                    }
                    if (r.count == 0) r.count++;
                    nb = result.TVTRoomEvents.Count;
                    if (mode == 1)
                    {
                        result.logo = t.logo;
                        result.flags = t.flags;
                        result.calendarNum = t.calendarNum;
                        s = result.SerializeObjectToString(result);
                    }
                }
                else
                {
                    if (rc)
                    {
                        AjouteDebug(r.name + " chercheEvenements error! nbre d'events=" + r.tvtr.Count);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenements Exception: " + e.Message);
            }
            if (p.modeDebug) AjouteDebug("");
            return s;
        }


        /// <summary>
        /// Runs a stats-mode fetch for the room over nbJours days from startDate. It returns ""
        /// unless the call goes to chercheStatsEG; the useful output is what getAppointmentsForRoom
        /// leaves on r. Here the credential check depends on office365Token and reads only t's
        /// passwords.
        /// </summary>
        public string chercheStatsE(TVTBookingElt t, Batiment bat, Room r, DateTime startDate, int nbJours)
        {
            string s = "";
            try
            {
                if (getBitFromValue(t.Flags1, 15) && getBitFromValue(t.Flags1, 16))
                {
                    return chercheStatsEG(t, bat, r, startDate, nbJours);
                }
                if (t.office365Token == 0)
                {
                    if (t.password == "" && t.cryptedPassword == "") return "";
                    if (t.password == null && t.cryptedPassword == null) return "";
                }
                AjouteDebug("chercheStats Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);
                r.tvtr = new List<TVTRoomEvent>();
                r.bp = null;
                if (t.exchange2007URL != null && t.exchange2007URL != "")
                {
                    r.url = t.exchange2007URL;
                    r.exchange2007Mode = true;
                }
                else
                {
                    r.url = t.exchange2010URL;
                }

                if (r.user == "")
                {
                    r.user = t.user;
                }
                if (r.password == "" && r.cryptedPassword == "")
                {
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }

                // The room's day counts are saved, replaced with nbJours, 0 and 0 for the fetch,
                // and then restored. The restore runs only if the call returns normally; an
                // exception leaves the overridden counts on r.
                int nbJour2 = r.nbreJour2;
                int nbJour1 = r.nbreJour1;
                int nbJour = r.nbreJour;
                r.nbreJour = nbJours;
                r.nbreJour1 = 0;
                r.nbreJour2 = 0;
                String debugMess1 = "";
                String debugMess = "";
                // gpl is passed as null, the stats flag as true, the special date as now and the
                // special day count as 0.
                getAppointmentsForRoom( t, r, bat, null, startDate, true, ref debugMess1, ref debugMess, DateTime.Now, 0);
                r.nbreJour2 = nbJour2;
                r.nbreJour1 = nbJour1;
                r.nbreJour = nbJour;
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenements Exception: " + e.Message);
            }
            if (p.modeDebug) AjouteDebug("");
            return s;
        }

        /// <summary>
        /// Returns true and sets r.change to 1 when the time since r.lastEWSDate reaches a
        /// threshold. The threshold is 1 minute without notifications and 5 minutes when
        /// notifications are on but stateNotify is false. With active notifications it is 60
        /// minutes, or 0 when the last notification is 32 or more minutes old. For example, a fetch
        /// 10 minutes ago gives false with fresh active notifications, and true when stateNotify is
        /// false.
        /// </summary>
        public bool verifieNotificationsE(TVTBookingElt t, Batiment bat, Room r)
        {
            int minutes = 1;
            DateTime now = DateTime.Now;
            if (r.calendarName == "doNot") return false;
            else if (getBitFromValue(t.Flags1, 15) && getBitFromValue(t.Flags1, 16))
            {
                return verifieNotificationsEG(t, bat, r);
            }
            else
            {
                if (r.notifications)
                {
                    if (r.stateNotify == false)
                    {
                        minutes = 5;
                    }
                    else
                    {
                        TimeSpan ts = now.Subtract(r.lastChangeNotify);
                        if (ts.TotalMinutes >= 32)
                        {
                            // Stale notifications close the connection, and minutes 0 makes the
                            // check below always true, so a new fetch follows.
                            r.closeConnection();
                            minutes = 0;
                            AjouteDebug("verifieNotificationsE for room " + r.name + " lastChangeNotify too old! " + r.lastChangeNotify.ToShortDateString() + " " + r.lastChangeNotify.ToShortTimeString());
                        }
                        else
                        {
                            minutes = 60;
                        }
                    }
                }
                TimeSpan tsE = now.Subtract(r.lastEWSDate);
                if (tsE.TotalMinutes >= minutes)
                {
                    AjouteDebug("verifieNotificationsE for room " + r.name + " ts.TotalMinutes=" + (int)tsE.TotalMinutes+ " minutes=" + minutes);
                    r.change = 1;
                    return true;
                }
                else return false;
            }
        }
        /// <summary>
        /// Reads an attachment spec. Text without ';' is ignored. "name;path" adds the file at path
        /// under that name. "old;name;path" first removes an existing attachment called old, then
        /// adds the new file.
        /// </summary>
        public void addAttachment(Appointment app, string attachment)
        {
            try {
                AjouteDebug("appointment attachment=" + attachment);
                if(!attachment.Contains(';')) return;
                List<String> sl = attachment.Split(';').ToList();
                if (sl != null && sl.Count == 2)
                {
                    AjouteDebug("appointment attachment " + sl[0] + " " + sl[1]);
                    app.Attachments.AddFileAttachment(sl[0], sl[1]);
                }
                else
                {
                    // Any count other than 2 ends up in this branch. Removal is tried only for
                    // exactly 3 parts, but sl[1] and sl[2] are added whenever there are 3 or more
                    // parts. For example, "a;b;c;d" adds name b with path c. A failed removal is
                    // logged, and the add still goes ahead.
                    try
                    {
                        if (sl != null && sl.Count == 3)
                        {
                            if (app.HasAttachments)
                            {
                                AttachmentCollection rac = app.Attachments;
                                if (rac != null)
                                {
                                    // Only the first three existing attachments are compared with
                                    // the old name.
                                    for (int j = 0; j < rac.Count && j < 3; j++)
                                    {
                                        AjouteDebug("addAttachment compare " + rac[j].Name + " avec " + sl[0]);
                                        if (rac[j].Name == sl[0])
                                        {
                                            // The loop stops right after RemoveAt, so the indices
                                            // it would still read never shift.
                                            app.Attachments.RemoveAt(j);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("appointment attachment1: " + e.Message);
                    }
                    AjouteDebug("appointment attachment " + sl[1] + " " + sl[2]);
                    app.Attachments.AddFileAttachment(sl[1], sl[2]);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("addAttachment Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Passes each non-empty spec to addAttachment in the order 1, 2, 3. A null argument is not
        /// "" and is passed on as well; addAttachment then logs the exception it raises.
        /// </summary>
        public void addAttachments(Appointment app, string attachment1 = "", string attachment2 = "", string attachment3 = "")
        {
            if (attachment1 == "" && attachment2 == "" && attachment3 == "")
            {
                AjouteDebug("addAttachment no attachment");
            }
            else
            {
                if (attachment1 != "")
                {
                    addAttachment(app, attachment1);
                }
                if (attachment2 != "")
                {
                    addAttachment(app, attachment2);
                }
                if (attachment3 != "")
                {
                    addAttachment(app, attachment3);
                }
            }
        }
    }
}
