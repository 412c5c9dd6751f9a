/*
 * Builds per-floor booking display files and reads occupancy sensors for a building.
 * refaitEvenementsFloors and refaitEvenementsFloorsTVTools choose floors and pass each one to a
 * floor builder. The builder gathers that floor's rooms and their events, adds copies of every
 * floor with rewritten plan paths, writes an XML file named from the floor id, and then calls
 * avertirRoom. chercheEvenementsBatiment1 refreshes each enabled room from its job files and then
 * rebuilds the multi-room view. The regardeSiDoit methods turn sensor readings into release or
 * booking decisions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using QuaviZo.sources;


using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using ICSdecoder;
using DDay.iCal;
using ImageProcessor;
using System.Net.NetworkInformation;
using WinProps;
using System.Net.Mail;
using QuaviZo.booking;
using System.Web;
using Microsoft.Graph;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Rebuilds the display file for one floor from the events already held in memory on each
        /// room (r.tvtr). Any exception inside the build is caught and logged, so the caller's loop
        /// over floors carries on. f.lastSaved is set after the try block, so it is updated even
        /// when the build fails part way through.
        /// </summary>
        public void refaitEvenementsFloor(TVTBookingElt t, Batiment bat, Floor f)
        {
            int floorId = f.id;
            AjouteDebug("refaitEvenementsFloor for " + t.filename + " id=" + floorId.ToString());
            try
            {
                TVTBooking TVTToDisplay = new TVTBooking();
                DateTime dnow = DateTime.Now;
                // The display window starts at local midnight today. The start may be moved back
                // by nbreJours2 days, and the window spans nbreDays days from that start.
                TVTToDisplay.startDate = new DateTime(dnow.Year, dnow.Month, dnow.Day, 0, 0, 0);
                int nbreDays = t.nbreJours;
                // nbreJours is raised to a minimum of 2, so a value of 0 or 1 still gives a
                // two-day window.
                if (nbreDays < 2) nbreDays = 2;
                int nbreDays2 = t.nbreJours2;
                // The window moves back only when nbreJours2 is positive and smaller than the
                // window length. For example, nbreJours=7 and nbreJours2=3 give a start of today
                // minus 3 days and an end of today plus 4 days. nbreJours2=7 with nbreJours=7
                // leaves the start at today.
                if (nbreDays2 > 0 && nbreDays2 < nbreDays)
                {
                    TVTToDisplay.startDate = TVTToDisplay.startDate.AddDays(-nbreDays2);
                }
                TVTToDisplay.endDate = TVTToDisplay.startDate.AddDays(nbreDays);
                TVTToDisplay.rlu = t.rlu;
                int nbreRoom = 0;
                // Every room in the building is scanned. A room belongs to this floor if its
                // primary floorID matches or if any entry in its floorIDrf list matches.
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    Room r = null;
                    if (bat.Rooms[i].floorID == floorId)
                    {
                        nbreRoom++;
                        r = bat.Rooms[i];
                    }
                    // A room that matches through floorIDrf, or through both floorID and
                    // floorIDrf, is still added only once, because r holds a single reference and
                    // is used once after the checks.
                    if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count > 0)
                    {
                        for (int j = 0; j < bat.Rooms[i].floorIDrf.Count; j++)
                        {
                            if (bat.Rooms[i].floorIDrf[j].id == floorId)
                            {
                                nbreRoom++;
                                r = bat.Rooms[i];
                            }
                        }
                    }
                    if (r != null)
                    {
                        // The room info is a copy from copieRI, so the plan paths written below
                        // change only the copy that is serialized, not the Room object.
                        TVTRoomInfo tri = r.copieRI(0);
                        // Plan names are turned into paths: the prefix is added, backslashes
                        // become forward slashes, and spaces become %20. For example, "plan A.png"
                        // becomes "TVTCloud:/Medias/videos/plan%20A.png". An empty name leaves the
                        // copied value as it was.
                        if (f.planName != "")
                        {
                            tri.floorPlan = "TVTCloud:\\Medias\\videos\\" + f.planName;
                            tri.floorPlan = tri.floorPlan.Replace('\\', '/');
                            tri.floorPlan = tri.floorPlan.Replace(" ", "%20");

                        }
                        if (f.planName2 != "")
                        {
                            tri.floorPlan2 = "TVTCloud:\\Medias\\videos\\" + f.planName2;
                            tri.floorPlan2 = tri.floorPlan2.Replace('\\', '/');
                            tri.floorPlan2 = tri.floorPlan2.Replace(" ", "%20");

                        }

                        // The room info is added even when the room has no events, so rooms with
                        // no bookings still appear in the file.
                        TVTToDisplay.TVTRoomInfos.Add(tri);
                        if (r.tvtr.Count > 0)
                        {
                            AjouteDebug("refaitEvenementsFloor event for room=" + bat.Rooms[i].name + " count=" +
                                        r.tvtr.Count.ToString());
                            // The file's lastModified becomes the latest lastModified among the
                            // rooms that contributed events. Rooms with no events do not raise it.
                            if (TVTToDisplay.lastModified < r.lastModified)
                            {
                                TVTToDisplay.lastModified = r.lastModified;
                            }
                            // The event cutoff is recomputed from the same midnight and the same
                            // nbreJours2 shift as the window start, but it extends by the room's
                            // own nbreJour instead of the file's nbreDays. For example, with a
                            // shift of 3 and nbreJour=5, the cutoff is today plus 2 days.
                            dnow = DateTime.Now;
                            DateTime date = new DateTime(dnow.Year, dnow.Month, dnow.Day, 0, 0, 0);
                            if (nbreDays2 > 0 && nbreDays2 < nbreDays)
                            {
                                date = date.AddDays(-nbreDays2);
                            }
                            date = date.AddDays(r.nbreJour);
                            for (int j = 0; j < r.tvtr.Count; j++)
                            {
                                // Only events that start before the cutoff are kept. No lower
                                // bound is applied here, so earlier events still in tvtr are
                                // included.
                                if (r.tvtr[j].startTime < date)
                                    TVTToDisplay.TVTRoomEvents.Add(r.tvtr[j]);
                            }
                        }
                        else
                        {
                            AjouteDebug("refaitEvenementsFloor no event for room " + bat.Rooms[i].name);
                        }
                    }
                }
                // The floors list holds a copy of every floor in the building, not only the floor
                // being rebuilt. It is created again on each call.
                TVTToDisplay.floors = new List<TVTFloor>();
                for (int i = 0; i < bat.Floors.Count; i++)
                {
                    // copie() gives a TVTFloor, so the path rewriting below leaves bat.Floors
                    // unchanged. planMask is rewritten the same way as the two plan names.
                    TVTFloor tf = bat.Floors[i].copie();
                    if (tf.planName != "")
                    {
                        tf.planName = "TVTCloud:\\Medias\\videos\\" + tf.planName;
                        tf.planName = tf.planName.Replace('\\', '/');
                        tf.planName = tf.planName.Replace(" ", "%20");

                    }
                    if (tf.planName2 != "")
                    {
                        tf.planName2 = "TVTCloud:\\Medias\\videos\\" + tf.planName2;
                        tf.planName2 = tf.planName2.Replace('\\', '/');
                        tf.planName2 = tf.planName2.Replace(" ", "%20");

                    }
                    if (tf.planMask != "")
                    {
                        tf.planMask = "TVTCloud:\\Medias\\videos\\" + tf.planMask;
                        tf.planMask = tf.planMask.Replace('\\', '/');
                        tf.planMask = tf.planMask.Replace(" ", "%20");

                    }
                    TVTToDisplay.floors.Add(tf);
                }
                // The output file name and the id passed to avertirRoom are the floor id plus
                // 100000. For example, floor 7 gives "100007.xml".
                floorId += 100000;
                string id = floorId.ToString() + ".xml";
                TVTToDisplay.logo = t.logo;
                TVTToDisplay.flags = t.flags;
                TVTToDisplay.calendarNum = t.calendarNum;


                // The three connection fields are filled only when a URL is set. Each one goes
                // through encryptStringAndroid before it is stored in the file. With an empty URL
                // they keep the TVTBooking defaults.
                if (bat.IPX800URL != "")
                {
                    TVTToDisplay.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    TVTToDisplay.IPX800User = encryptStringAndroid(bat.IPX800User);
                    TVTToDisplay.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }


                // The file is written under TVToolsDir in misc\booking. creeTousDirectory is
                // called with the full file path before write.
                string path1 = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + id;
                myTVTHelper.creeTousDirectory(path1);
                t.metArgument();
                AjouteDebug("name1=" + t.filename + " param1=" + t.Param1);
                TVTToDisplay.timeZone2 = t.btimezone;
                TVTToDisplay.timeZoneID = t.btimezoneStd;
                TVTToDisplay.timeZoneIANA = t.btimezoneIANA;
                // write runs before avertirRoom, so the file on disk is already updated when the
                // notification is sent with the offset id.
                TVTToDisplay.write(path1);
                avertirRoom(t, floorId);
            }
            catch (Exception ex)
            {
                AjouteDebug("refaitEvenementsFloor Exception: " + ex.Message);
            }
            // This line is outside the try block, so a failed rebuild still records the attempt
            // time.
            f.lastSaved = DateTime.Now;
        }

        /// <summary>
        /// Goes through every floor of the building. When mode is true,
        /// regardeSiDoitRefaireEvenementFloor decides for each floor whether it is rebuilt. When
        /// mode is false, every floor is rebuilt. A null or empty floor list does nothing.
        /// </summary>
        public void refaitEvenementsFloors(TVTBookingElt t, Batiment bat ,bool mode)
        {
            try
            {
                if (bat.Floors != null && bat.Floors.Count > 0)
                {
                    for (int i = 0; i < bat.Floors.Count; i++)
                    {
                        bool toBeDone = true;
                        // Because refaitEvenementsFloor catches its own exceptions, one failing
                        // floor does not stop the rest of this loop.
                        if (mode)
                        {
                            toBeDone = regardeSiDoitRefaireEvenementFloor(t, bat, bat.Floors[i]);
                        }
                        if (toBeDone)
                        {
                            refaitEvenementsFloor(t, bat, bat.Floors[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("refaitEvenementsFloors Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds, from database events, the floors that room r belongs to: its primary floor and
        /// any floor listed in floorIDrf. Each match triggers its own call to
        /// refaitEvenementsFloorTVTools.
        /// </summary>
        private void refaitEvenementsFloorsTVTools( TVTBookingElt t, Batiment bat, Room r)
        {
            try
            {
                if (bat.Floors != null && bat.Floors.Count > 0)
                {
                    for (int i = 0; i < bat.Floors.Count; i++)
                    {
                        if (r.floorID == bat.Floors[i].id)
                        {
                            refaitEvenementsFloorTVTools( t, bat, bat.Floors[i]);
                        }
                        // The floorIDrf entries are checked for every floor in the outer loop, so
                        // the primary floor and the floorIDrf entries are compared against the
                        // same floor id each time.
                        if (r.floorIDrf != null && r.floorIDrf.Count > 0)
                        {
                            for (int j = 0; j < r.floorIDrf.Count; j++)
                            {
                                if(r.floorIDrf[j].id == bat.Floors[i].id)
                                {
                                    refaitEvenementsFloorTVTools(t, bat, bat.Floors[i]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("refaitEvenementsFloors Exception: " + ex.Message);
            }
        }


        /// <summary>
        /// Same output format as refaitEvenementsFloor, but each room's events come from SQL
        /// queries through tvtEVW and are converted by getTVTRoomEvent instead of being copied from
        /// r.tvtr. After the try block, the floor's lastModified is set and updateLastModifFloorSQL
        /// is called, even if the build threw.
        /// </summary>
        private void refaitEvenementsFloorTVTools(TVTBookingElt t, Batiment bat, Floor f)
        {
            int floorId = f.id;
            AjouteDebug("refaitEvenementsFloor pour Batiment " + bat.name + " id=" + floorId.ToString());
            try
            {
                TVTBooking TVTToDisplay = new TVTBooking();
                DateTime dnow = DateTime.Now;
                TVTToDisplay.startDate = new DateTime(dnow.Year, dnow.Month, dnow.Day, 0, 0, 0);
                int nbreDays = t.nbreJours;
                if (nbreDays < 2) nbreDays = 2;
                int nbreDays2 = t.nbreJours2;
                if (nbreDays2 > 0 && nbreDays2 < nbreDays)
                {
                    TVTToDisplay.startDate = TVTToDisplay.startDate.AddDays(-nbreDays2);
                }
                TVTToDisplay.endDate = TVTToDisplay.startDate.AddDays(nbreDays);
                TVTToDisplay.rlu = t.rlu;
                // Bits 17 and 21 of t.Flags1 are read once and passed to getTVTRoomEvent for every
                // event in the floor.
                bool membreSeulement = getBitFromValue(t.Flags1, 17);
                bool AQSeulement = getBitFromValue(t.Flags1, 21);
                TimeZoneInfo tzi1 = null;
                TimeZoneInfo tzi2 = null;
                // A time zone is resolved only when btimezoneStd is set. It is then paired with
                // the local zone for getTVTRoomEvent, and otherwise both arguments are null.
                // FindSystemTimeZoneById throws when the id is unknown, and the catch block then
                // skips the whole file.
                if (t.btimezoneStd != "")
                {
                    tzi1 = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
                    tzi2 = TimeZoneInfo.Local;
                }

                int nbreRoom = 0;
                // Room selection works as in refaitEvenementsFloor: a room on this floor by
                // floorID or by any floorIDrf entry is added once.
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    Room r = null;
                    if (bat.Rooms[i].floorID == floorId)
                    {
                        nbreRoom++;
                        r = bat.Rooms[i];
                    }
                    if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count > 0)
                    {
                        for (int j = 0; j < bat.Rooms[i].floorIDrf.Count; j++)
                        {
                            if (bat.Rooms[i].floorIDrf[j].id == floorId)
                            {
                                nbreRoom++;
                                r = bat.Rooms[i];
                            }
                        }
                    }
                    if (r != null)
                    {
                        TVTRoomInfo tri = r.copieRI(0);

                        if (f.planName != "")
                        {
                            tri.floorPlan = "TVTCloud:\\Medias\\videos\\" + f.planName;
                            tri.floorPlan = tri.floorPlan.Replace('\\', '/');
                            tri.floorPlan = tri.floorPlan.Replace(" ", "%20");

                        }
                        if (f.planName2 != "")
                        {
                            tri.floorPlan2 = "TVTCloud:\\Medias\\videos\\" + f.planName2;
                            tri.floorPlan2 = tri.floorPlan2.Replace('\\', '/');
                            tri.floorPlan2 = tri.floorPlan2.Replace(" ", "%20");

                        }

                        TVTToDisplay.TVTRoomInfos.Add(tri);


                        // The direct-event query starts from today's midnight. It does not apply
                        // the nbreJours2 shift, unlike the recurring query below, which uses
                        // TVTToDisplay.startDate.
                        dnow = DateTime.Now;
                        DateTime date = new DateTime(dnow.Year, dnow.Month, dnow.Day, 0, 0, 0);
                        List<QuaviZo.sources.TVTRoomTVToolsEventBDD> tevents = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(r.id, "", 6, date, 2);
                        // Each recurring entry gives the occurrence's start, end and counter, plus
                        // an eventId that refers to the master event.
                        List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD> tes = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(r.id, 4, TVTToDisplay.startDate, 2);
                        if (tes != null && tes.Count > 0)
                        {
                            // tevents may be null from the first query. A list is created here so
                            // that occurrences can still be added when the room has no direct
                            // events.
                            if (tevents == null) tevents = new List<QuaviZo.sources.TVTRoomTVToolsEventBDD>();
                            for (int j = 0; j < tes.Count; j++)
                            {
                                // For each occurrence, the master event is loaded by its eventId
                                // and only the first result is used. If nothing is found, that
                                // occurrence is skipped.
                                List<QuaviZo.sources.TVTRoomTVToolsEventBDD> test = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(tes[j].eventId, "", 0, date, 1);
                                if (test != null && test.Count > 0)
                                {
                                    // The master is copied so that each occurrence gets its own
                                    // object with the occurrence's dates, leaving the loaded
                                    // master unchanged.
                                    QuaviZo.sources.TVTRoomTVToolsEventBDD rte = test[0].copie();
                                    rte.StartDate = tes[j].StartDate;
                                    rte.EndDate = tes[j].EndDate;
                                    // The occurrence counter is stored negated, so a counter of 3
                                    // is saved as -3 on the copied event.
                                    int compteur1 = -tes[j].compteur;
                                    rte.compteur = compteur1;
                                    rte.recurrenceType = 2; //on simule une recurence: le calcul se basera sur sartDate et endDate
                                    rte.recurringEventId = tes[j].eventId;
                                    tevents.Add(rte);
                                }
                            }
                        }

                        // Direct events and expanded occurrences are converted together. Each one
                        // becomes a TVTRoomEvent through getTVTRoomEvent, using the room, the two
                        // flags and the time zone pair.
                        if (tevents != null && tevents.Count > 0)
                        {
                            if (TVTToDisplay.lastModified < r.lastModified)
                            {
                                TVTToDisplay.lastModified = r.lastModified;
                            }
                            for (int j = 0; j < tevents.Count; j++)
                            {
                                TVTRoomEvent test = getTVTRoomEvent(r, tevents[j],
                                                                    membreSeulement, AQSeulement, tzi1, tzi2);
                                TVTToDisplay.TVTRoomEvents.Add(test);
                            }
                        }
                        else
                        {
                            AjouteDebug("refaitEvenementsFloor no event for room " + bat.Rooms[i].name);
                        }
                    }
                }
                // As in refaitEvenementsFloor, copies of all the building's floors are added with
                // prefixed, slash-converted and %20-encoded planName, planName2 and planMask.
                TVTToDisplay.floors = new List<TVTFloor>();
                for (int i = 0; i < bat.Floors.Count; i++)
                {
                    TVTFloor tf = bat.Floors[i].copie();
                    if (tf.planName != "")
                    {
                        tf.planName = "TVTCloud:\\Medias\\videos\\" + tf.planName;
                        tf.planName = tf.planName.Replace('\\', '/');
                        tf.planName = tf.planName.Replace(" ", "%20");
                    }
                    if (tf.planName2 != "")
                    {
                        tf.planName2 = "TVTCloud:\\Medias\\videos\\" + tf.planName2;
                        tf.planName2 = tf.planName2.Replace('\\', '/');
                        tf.planName2 = tf.planName2.Replace(" ", "%20");

                    }
                    if (tf.planMask != "")
                    {
                        tf.planMask = "TVTCloud:\\Medias\\videos\\" + tf.planMask;
                        tf.planMask = tf.planMask.Replace('\\', '/');
                        tf.planMask = tf.planMask.Replace(" ", "%20");
                    }
                    TVTToDisplay.floors.Add(tf);
                }
                // The file name and the avertirRoom id use the same plus-100000 offset as
                // refaitEvenementsFloor, so both builders write to the same file for a given
                // floor.
                floorId += 100000;
                string id = floorId.ToString() + ".xml";
                TVTToDisplay.logo = t.logo;
                TVTToDisplay.flags = t.flags;
                TVTToDisplay.calendarNum = t.calendarNum;

                if (bat.IPX800URL != "")
                {
                    TVTToDisplay.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    TVTToDisplay.IPX800User = encryptStringAndroid(bat.IPX800User);
                    TVTToDisplay.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }
                string path1 = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + id;
                myTVTHelper.creeTousDirectory(path1);
                t.metArgument();
                AjouteDebug("refaitEvenementsFloor save" + t.filename + " param1=" + t.Param1);
                TVTToDisplay.timeZone2 = t.btimezone;
                TVTToDisplay.timeZoneID = t.btimezoneStd;
                TVTToDisplay.timeZoneIANA = t.btimezoneIANA;
                TVTToDisplay.write(path1);
                avertirRoom(t, floorId);
            }
            catch (Exception ex)
            {
                AjouteDebug("refaitEvenementsFloor Exception: " + ex.Message);
            }
            // These updates sit outside the try block. The floor's modification time is refreshed
            // in memory and through updateLastModifFloorSQL even when the build failed.
            f.lastModified = DateTime.Now;
            myTVTHelper.TVT.tvtEVW.updateLastModifFloorSQL(f.id,0);
        }


        /// <summary>
        /// Refreshes events for every enabled room of the building, then rebuilds the multi-room
        /// view with refaitEvenementsRoomMultiple. The delay index selects an entry in taskStates,
        /// which is checked before each room. Exceptions are logged, and any rooms not yet
        /// processed are skipped.
        /// </summary>
        public void chercheEvenementsBatiment1( TVTBookingElt t, Batiment bat, int delay, bool force)
        {
            try
            {
                AjouteDebug("chercheEvenementsBatiment1 " + t.filename);
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        // Bit 6 of a room's Flags1 marks it as disabled. Disabled rooms are only
                        // logged and never queried.
                        bool isDisabled = getBitFromValue(bat.Rooms[i].Flags1, 6);
                        if (isDisabled == false)
                        {
                            List<GeneralParams> gps = null;
                            // When bit 9 of t.Flags1 is set, job files are not read. gps stays
                            // null, and the room's change value is left as it was.
                            bool noJobsFile = getBitFromValue(t.Flags1, 9);
                            if (noJobsFile == false)
                            {
                                gps = getJobFilesListV2(bat.Rooms[i].id);
                                if (gps != null && gps.Count > 0)
                                {
                                    AjouteDebug("Room= " + bat.Rooms[i].name + " jobsV2 found");
                                    //maj de change
                                    bool flag = true;
                                    // The loop runs backwards so that RemoveAt(j) does not shift
                                    // entries that have not been visited yet. Every job with var1
                                    // == 1 is taken out of the list that is passed on.
                                    for (int j = gps.Count - 1; j >= 0; j--)
                                    {
                                        if (gps[j].var1 == 1)
                                        {
                                            AjouteDebug("demande du wa pour recharger calendrier");
                                            flag = false;
                                            bat.Rooms[i].change = 5;
                                            gps.RemoveAt(j);
                                        }
                                    }
                                    // Resulting change values: no var1 == 1 job gives 1. Only var1
                                    // == 1 jobs give 5. A mix gives 1. For example, var1 values
                                    // [1, 0] leave one job and set change to 1, while [1] leaves
                                    // none and keeps 5.
                                    if (flag)
                                    {
                                        bat.Rooms[i].change = 1;
                                    }
                                    else
                                    {
                                        //il reste des jobsV2
                                        if (gps.Count > 0)
                                        {
                                            bat.Rooms[i].change = 1;
                                        }
                                    }
                                }
                            }
                            // metArgument and the lastError reset happen before the taskStates
                            // check, so the room in progress is updated even if the loop stops at
                            // the next line.
                            bat.Rooms[i].metArgument();
                            //pour etre certain de tout lire
                            bat.Rooms[i].lastError = new DateTime(1900, 1, 1);
                            // If the task state for this delay slot is no longer 1, the method
                            // returns at once. The remaining rooms and
                            // refaitEvenementsRoomMultiple are skipped.
                            if (taskStates[delay] != 1) return;
                            AjouteDebug("chercheEvenementsBatiment1 name="+ bat.Rooms[i].name + " confirmation=" + bat.Rooms[i].codeConfirmation.ToString());
                            // The filtered job list, or null, is handed to chercheEvenementsRoom
                            // together with the force flag.
                            chercheEvenementsRoom(t, bat, bat.Rooms[i], force, 0, gps,false, true);
                        }
                        else
                        {
                            AjouteDebug("chercheEvenementsBatiment1 name=" + bat.Rooms[i].name + " disabled!!");
                        }
                    }
                    // Runs once after all rooms are done. It is reached only if the taskStates
                    // check passed for every enabled room.
                    refaitEvenementsRoomMultiple(t, bat, 0, null, force);
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsBatiment1 Exception: " + ex.Message);
            }
        }
       

        /// <summary>
        /// Returns true only when the building has at least one sensor and at least one room has a
        /// non-zero idCapteur. It returns at the first such room.
        /// </summary>
        public bool chercheSiDoitTraiterCapteurs(Batiment bat)
        {
            if (bat.capteurs != null && bat.capteurs.Count > 0)
            {
                AjouteDebug("capteur pour Batiment " + bat.name);
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        if (bat.Rooms[i].idCapteur != 0)
                        {
                            AjouteDebug("OUI il faut traiter les capteurs");
                            return true;
                        }
                    }
                }
            }
            AjouteDebug("NO capteur pour Batiment " + bat.name);
            return false;
        }
        /// <summary>
        /// Decides from sensor readings whether a booked room should be released. It returns true
        /// when a sensor reports occupancy 0, no sensor reports 1, and the idle time has passed
        /// cleodeLiberation minutes. Bit 1 of bat.cleodeFlags must be set for any reading to count.
        /// occupied is set to true only when a sensor reports 1. Otherwise it is left as the caller
        /// passed it.
        /// </summary>
        public bool regardeSiDoitLibererSalle(Room r, Batiment bat, DateTime startTime, ref bool occupied)
        {
            // occupancy is set to 1 here when a sensor reports an empty room (cap.occupancy == 0).
            // agenda is set to 1 when a sensor reports cap.occupancy == 1.
            int occupancy = 0;
            int agenda = 0;

            bool IPXCapteur = true;
            DateTime tnow = DateTime.Now;
            DateTime tevenDate;
            // The 1900 start value lets the first sensor's occupancyDate replace it, so tevenInit
            // ends up as the latest occupancyDate among the empty readings.
            DateTime tevenInit= new DateTime(1900, 1, 1);

            if (r.idCapteur != 0)
            {
                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " idcapteur=" + r.idCapteur.ToString());
                // Sensors are looked up with type 0 first. Only when that returns null is type 21
                // tried.
                List<capteur> lcap = findCapteurFromRoom(bat, r, 0);
                if (lcap != null)
                {
                    for (int j = 0; j < lcap.Count; j++)
                    {
                        capteur cap = lcap[j];
                        bool normal = getBitFromValue(cap.Flags, 1);
                        if (normal)
                        {
                            // A type 0 sensor counts only if bit 1 of its Flags is set and its
                            // batDate is less than two hours old.
                            System.TimeSpan ted = new TimeSpan(2, 0, 0);
                            tnow = DateTime.Now.Subtract(ted);
                            // batteryTooOldMessage limits the stale-battery log to once until a
                            // fresh reading clears the flag again.
                            if (cap.batDate > tnow)
                            {
                                r.batteryTooOldMessage = false;
                                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle ici1");
                                bool flagOccup = getBitFromValue(bat.cleodeFlags, 1);
                                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle mode=false occupancy=" + cap.occupancy.ToString() + " flag=" + flagOccup.ToString());
                                if ((cap.occupancy == 0) && flagOccup)
                                {
                                    occupancy = 1;

                                    if (tevenInit < cap.occupancyDate) tevenInit = cap.occupancyDate;
                                    //il peut y avoir plusieurs capteurs, 
                                    //on retient le + grand occupancyDate
                                }
                                else
                                {
                                    if ((cap.occupancy == 1) && flagOccup)
                                    {
                                        agenda = 1;
                                    }
                                }

                            }
                            else
                            {
                                if (!r.batteryTooOldMessage)
                                {
                                    r.batteryTooOldMessage = true;
                                    if (r.id == idDebug)
                                    {
                                        AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + cap.batDate.ToShortDateString() + " " + cap.batDate.ToShortTimeString());
                                    }
                                   
                                     AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + cap.batDate.ToShortDateString() + " " + cap.batDate.ToShortTimeString());
                                    
                                }
                            }
                        }
                        else
                        {
                            if (r.id == idDebug)
                            {
                                AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle pas normal");
                            }
                        }

                    }
                }
                else
                {
                    // The type 21 path uses the same occupancy rules but has no battery-date check
                    // and does not touch batteryTooOldMessage.
                    lcap = findCapteurFromRoom(bat, r, 21);
                    if (lcap != null)
                    {
                        for (int j = 0; j < lcap.Count; j++)
                        {
                            capteur cap = lcap[j];
                            bool normal = getBitFromValue(cap.Flags, 1);
                            if (normal)
                            {
                                bool flagOccup = getBitFromValue(bat.cleodeFlags, 1);
                                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalleIPX mode=false occupancy=" + cap.occupancy.ToString() + " flag=" + flagOccup.ToString());
                                if ((cap.occupancy == 0) && flagOccup)
                                {
                                    occupancy = 1;

                                    if (tevenInit < cap.occupancyDate) tevenInit = cap.occupancyDate;
                                    //il peut y avoir plusieurs capteurs, 
                                    //on retient le + grand occupancyDate
                                }
                                else
                                {
                                    if ((cap.occupancy == 1) && flagOccup)
                                    {
                                        agenda = 1;
                                    }
                                }

                            }
                            else
                            {
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalleIPX pas normal");
                                }
                            }

                        }
                    }
                    else
                    {
                        if (r.id == idDebug)
                        {
                            AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle cannot find capteur for this room!");
                        }
                    }
                }

            }
            else
            {
                if (r.id == idDebug)
                {
                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle capteur id=0!");
                }
            }

            // Any sensor reporting 1 blocks release, even if other sensors report 0.
            if ((occupancy == 1) && (agenda == 0))
            {
                // Idle time is measured from the later of startTime and the latest empty reading.
                // For example, startTime 10:00, occupancyDate 10:20 and now 10:40 give 20 minutes.
                if (startTime > tevenInit)
                {
                    tevenDate = startTime;
                }
                else
                {
                    tevenDate = tevenInit;
                }
                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle startTime=" + startTime.ToShortDateString() + " " + startTime.ToShortTimeString() +" occupancyDate=" + tevenInit.ToShortDateString() + " "+  tevenInit.ToShortTimeString() +" duree=" + bat.cleodeLiberation.ToString());
                tnow = DateTime.Now;
                System.TimeSpan t1 = tnow.Subtract(tevenDate);

                int duree = bat.cleodeLiberation;
                // A cleodeLiberation of 0 releases at once, without checking elapsed time.
                if (duree == 0)
                {
                    AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " doit libérer la salle immédiatement!");
                    string message1 = "Room:" + r.name + ". Doit libérer la salle immédiatement suite à une détection d'inactivité!";
                    AjouteDebugCleode(bat.id, message1);
                    return true;
                }
                else
                {
                    // The comparison is strictly greater than. With duree 15, 20 idle minutes
                    // release the room, and exactly 15 do not.
                    if (t1.TotalMinutes > duree)
                    {
                        AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " doit libérer la salle!");
                        string message1 = "Room:" + r.name + ". Doit libérer la salle après une inactivé de " + t1.TotalMinutes.ToString() + " mn.";
                        AjouteDebugCleode(bat.id, message1);
                        return true;
                    }
                }

            }
            if (agenda == 1)
            {
                occupied = true;
            }
            return false;
        }
        /// <summary>
        /// Decides from sensor readings whether a free room should be booked. It returns true when
        /// a counted sensor reports occupancy 1 and activity has lasted more than cleodeReservation
        /// minutes, or at once when that value is 0. Sensor lookup, the bit 1 flag checks and the
        /// two-hour battery rule work as in regardeSiDoitLibererSalle.
        /// </summary>
        public bool regardeSiDoitReserverSalle(Room r, Batiment bat, DateTime startTime, ref bool occupied)
        {
            int occupancy = 0;
            DateTime tnow = DateTime.Now;
            DateTime tevenDate;
            // Starting at now means tevenInit becomes the earliest occupancyDate among active
            // sensors, if any date is earlier than now. Otherwise it stays at now and the elapsed
            // time is about zero.
            DateTime tevenInit = DateTime.Now;
            if (r.idCapteur != 0)
            {
                List<capteur> lcap = findCapteurFromRoom(bat, r, 0);
                if (lcap != null)
                {
                    for (int j = 0; j < lcap.Count; j++)
                    {
                        capteur cap = lcap[j];
                        bool normal = getBitFromValue(cap.Flags, 1);
                        if (normal)
                        {
                            System.TimeSpan ted = new TimeSpan(2, 0, 0);
                            tnow = DateTime.Now.Subtract(ted);
                            if (cap.batDate > tnow)
                            {
                                r.batteryTooOldMessage = false;
                                bool flagOccup = getBitFromValue(bat.cleodeFlags, 1);
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle mode=false occupancy=" + cap.occupancy.ToString() + " flag=" + flagOccup.ToString() +  " occupancyDate=" + cap.occupancyDate.ToLongDateString() + " " + cap.occupancyDate.ToLongTimeString());
                                }
                                if ((cap.occupancy == 1) && flagOccup)
                                {
                                    occupancy = 1;
                                    if (tevenInit > cap.occupancyDate) tevenInit = cap.occupancyDate;
                                }
                            }
                            else
                            {
                                if (!r.batteryTooOldMessage)
                                {
                                    r.batteryTooOldMessage = true;
                                    if (r.id == idDebug)
                                    {
                                        AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + cap.batDate.ToShortDateString() + " " + cap.batDate.ToShortTimeString());
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (r.id == idDebug)
                            {
                                AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle pas normal");
                            }
                        }

                    }
                }
                else
                {
                    lcap = findCapteurFromRoom(bat, r, 21);
                    if (lcap != null)
                    {
                        for (int j = 0; j < lcap.Count; j++)
                        {
                            capteur cap = lcap[j];
                            bool normal = getBitFromValue(cap.Flags, 1);
                            if (normal)
                            {

                                bool flagOccup = getBitFromValue(bat.cleodeFlags, 1);
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle mode=false occupancy=" + cap.occupancy.ToString() + " flag=" + flagOccup.ToString() + " occupancyDate=" + cap.occupancyDate.ToLongDateString() + " " + cap.occupancyDate.ToLongTimeString());
                                }
                                if ((cap.occupancy == 1) && flagOccup)
                                {
                                    occupancy = 1;
                                    if (tevenInit > cap.occupancyDate) tevenInit = cap.occupancyDate;
                                }

                            }
                            else
                            {
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle pas normal");
                                }
                            }

                        }
                    }
                    else
                    {
                        if (r.id == idDebug)
                        {
                            AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle cannot find capteur for this room!");
                        }
                    }
                }

            }
            else
            {
                if (r.id == idDebug)
                {
                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle capteur id=0!");
                }
            }
            if (r.id == idDebug)
            {
                AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " occupe" + occupancy.ToString() + " idcapteur=" + r.idCapteur.ToString());
            }

            // For example, with the earliest activity at 9:50, now 10:05 and duree 10, the elapsed
            // 15 minutes is greater than 10, so the method returns true.
            if (occupancy == 1)
            {
                tnow = DateTime.Now;
                System.TimeSpan t1 = tnow.Subtract(tevenInit);

                if (r.id == idDebug)
                {
                    AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " salle occupée depuis " + t1.TotalMinutes.ToString() + " minutes!");
                }
                int duree = bat.cleodeReservation;
                if (duree == 0)
                {
                    if (r.id == idDebug)
                    {
                        AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " doit réserver la salle immédiatement!");
                    }
                    string message1 = "Room:" + r.name + ". Doit réserver la salle immédiatement suite à une détection d'activité";
                    AjouteDebugCleode(bat.id, message1);
                    return true;
                }
                else
                {
                    // Unlike the release path, the log message here is written only for the debug
                    // room.
                    if (t1.TotalMinutes > duree)
                    {
                        string message1 = "Room:" + r.name + ". Doit réserver la salle suite à une activité détectée depuis " + t1.TotalMinutes.ToString() + " mn.";
                        if (r.id == idDebug)
                        {
                            AjouteDebugCleode(bat.id, message1);
                        }
                        return true;
                    }
                }

            }
            return false;
        }


        #region Pour clignotter


        /// <summary>
        /// Returns true at the first entry in bat.IPX800s whose generalClignFL is set. It returns
        /// false when the list is null or empty, when no entry is flagged, or when an exception is
        /// caught and logged.
        /// </summary>
        public bool chercheSiDoitClignotter(Batiment bat)
        {
            try
            {
                if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                {
                    string message = "";
                    for (int i = 0; i < bat.IPX800s.Count; i++)
                    {
                        if (bat.IPX800s[i].generalClignFL)
                        {
                            message = bat.IPX800s[i].name;
                            AjouteDebugCleode(bat.id, "chercheSiDoitClignotter trouvé id=" + i.ToString() + " name=" + message);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheSiDoitClignotter Exception: " + ex.Message);
            }
            return false;
        }


        #endregion



    }
}
