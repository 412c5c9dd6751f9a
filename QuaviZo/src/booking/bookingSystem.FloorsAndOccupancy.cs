/*
 * Builds per-floor booking files for a building and decides, from occupancy sensors, whether a
 * room's reservation should be released or a room booked. The two floor builders take each room
 * tied to a floor through floorID or a floorIDrf entry and add its room info with cloud plan
 * paths. They collect its events, from the room's cached tvtr list or from SQL queries that also
 * expand recurring occurrences, and add all floors of the building. They then write
 * TVToolsDir\misc\booking\<floor id + 100000>.xml and call avertirRoom. chercheEvenementsBatiment1
 * walks the rooms, sets a change code from each room's V2 job list, fetches its events and ends
 * with one refaitEvenementsRoomMultiple call. The release and reserve checks read the room's
 * sensors through findCapteurFromRoom and compare idle or busy minutes with the building's
 * thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using QuaviZo.Helper;

namespace QuaviZo.booking
{
    partial class bookingSystem 
    {
        #region events

        /// <summary>
        /// Rebuilds one floor's booking file from the rooms' cached event lists (tvtr). The window
        /// starts at today's midnight, or nbreJours2 days earlier when that is positive and below
        /// nbreJours, and lasts nbreJours days with a minimum of 2. Example: nbreJours 7 and
        /// nbreJours2 2 on day D give startDate D-2 and endDate D+5. Any exception is logged and
        /// swallowed, and f.lastSaved is set afterwards whether or not the file was written.
        /// </summary>
        public void refaitEvenementsFloor(TELREVEXBookingElt t, Batiment bat, Floor f )
        {
            int fId = f.id;
            AjouteDebug("refaitEvenementsFloor for " + t.filename + " id=" + fId);

            try
            {
                // A new booking object is built on each call, so fields not assigned below, such
                // as lastModified before a room raises it, keep whatever its constructor sets.
                TELREVEXBooking myTELREVEXBooking = new TELREVEXBooking();
                DateTime dt = DateTime.Now;
                myTELREVEXBooking.startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);

                int j = t.nbreJours;   // number of period
                // Windows shorter than two days are widened to two, so nbreJours 0 or 1 both give
                // a two-day span.
                if (j < 2) j = 2;
                int j2 = t.nbreJours2;
               
               
                // The start moves back only when nbreJours2 is strictly between 0 and j, which
                // keeps at least one day of the window from today onward. With nbreJours 7 and
                // nbreJours2 7 no shift happens and the window starts today.
                if (j2 > 0 && j2 < j)
                {
                    // calcul la date de debut , on calcul à partir d'aujourd'hui - nbreJours2
                    myTELREVEXBooking.startDate = myTELREVEXBooking.startDate.AddDays(-j2);
                }
                // endDate follows the possibly shifted start, so the span is j days in both cases.
                myTELREVEXBooking.endDate = myTELREVEXBooking.startDate.AddDays(j);

                myTELREVEXBooking.rlu= t.rlu;

                int nroomOnFloor = 0;
                // Each room of the building is tested against this floor. A room matched both by
                // floorID and by floorIDrf entries still yields a single room info, because r is
                // reset per room and added once.
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    Room r = null;
                    if (bat.Rooms[i].floorID == fId) {
                        nroomOnFloor++;
                        r = bat.Rooms[i];
                    }

                    // Entries in floorIDrf whose id equals the floor id also attach the room to
                    // this floor. A null or empty list leaves only the floorID test.
                    if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count > 0 )
                    {
                        for (int j1 = 0; j1 < bat.Rooms[i].floorIDrf.Count; j1++)
                        {
                            if (bat.Rooms[i].floorIDrf[j1].id == fId)
                            {
                                nroomOnFloor++;
                                r = bat.Rooms[i];
                            }
                        }
                    }
                    if (r != null)
                    {
                        // The room info returned by copieRI(0) is what goes into the file; only
                        // its two floor plan fields are set here, from this floor's plan names.
                        TELREVEXRoomInfo ri = r.copieRI(0);
                        // convert name to plan URL (pour Android)
                        if (f.planName != "")
                        {
                            // The plan name becomes a cloud path. Example: "plan 1.png" becomes
                            // "TELREVEXCloud:/Medias/videos/plan%201.png". An empty name leaves
                            // the field as copieRI returned it.
                            ri.floorPlan = "TELREVEXCloud:\\Medias\\videos\\" + f.planName;
                            // Backslashes become slashes before spaces are encoded. The same three
                            // steps are used for each plan field converted in this file.
                            ri.floorPlan = ri.floorPlan.Replace('\\', '/');
                            ri.floorPlan = ri.floorPlan.Replace(" ", "%20");
                        }
                        // planName2 is handled on its own, so an empty second plan name leaves
                        // floorPlan2 as copieRI returned it even when the first plan was
                        // converted.
                        if (f.planName2 != "")
                        {
                            ri.floorPlan2 = "TELREVEXCloud:\\Medias\\videos\\" + f.planName2;
                            ri.floorPlan2 = ri.floorPlan2.Replace('\\', '/');
                            ri.floorPlan2 = ri.floorPlan2.Replace(" ", "%20");
                        }

                        // The room info is added before its events are examined, so rooms without
                        // events still appear in the file.
                        myTELREVEXBooking.TELREVEXRoomInfos.Add(ri);

                        // Only rooms with at least one cached event can raise lastModified or add
                        // events.
                        if (r.tvtr.Count > 0)
                        {
                            AjouteDebug("refaitEvenementsFloor event for room=" + bat.Rooms[i].name + " count=" + r.tvtr.Count);

                            // lastModified ends as the latest lastModified among the rooms of this
                            // floor that have events.
                            if (myTELREVEXBooking.lastModified < r.lastModified)
                            {
                                myTELREVEXBooking.lastModified = r.lastModified;
                            }

                            // The event cutoff is rebuilt for each room: today's midnight, moved
                            // back by nbreJours2 under the same rule as startDate, plus the room's
                            // own nbreJour. Example: nbreJours2 2 and nbreJour 3 give tomorrow's
                            // midnight as the cutoff.
                            dt = DateTime.Now;
                            dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);

                            if (j2 > 0 && j2 < j)
                            {
                                // calcul la date de debut , on calcul à partir d'aujourd'hui - nbreJours2
                                dt = dt.AddDays(-j2);
                            }
                            dt = dt.AddDays(r.nbreJour);
                            for (int k = 0; k < r.tvtr.Count; k++)
                            {
                                // Only an upper bound is applied: events starting before the
                                // cutoff are kept, including ones earlier than startDate.
                                if (r.tvtr[k].startTime < dt)
                                myTELREVEXBooking.TELREVEXRoomEvents.Add(r.tvtr[k]);
                            }
                        }
                        else
                        {
                            AjouteDebug("refaitEvenementsFloor no event for room " + bat.Rooms[i].name);
                        }
                    }
                }
               
                // All floors of the building are sent, not only the one being rebuilt, each with
                // its plan names turned into cloud paths.
                myTELREVEXBooking.floors = new List<TELREVEXFloor>();
                for (int i = 0; i < bat.Floors.Count; i++)
                {
                    // on veut les URL dans plans
                    TELREVEXFloor tf = bat.Floors[i].copie();

                    // convert name to plan URL (pour Android)
                    if (tf.planName != "")
                    {
                        tf.planName = "TELREVEXCloud:\\Medias\\videos\\" + tf.planName;
                        tf.planName = tf.planName.Replace('\\', '/');
                        tf.planName = tf.planName.Replace(" ", "%20");
                    }
                    if (tf.planName2 != "")
                    {
                        tf.planName2 = "TELREVEXCloud:\\Medias\\videos\\" + tf.planName2;
                        tf.planName2 = tf.planName2.Replace('\\', '/');
                        tf.planName2 = tf.planName2.Replace(" ", "%20");
                    }
                    // Floor entries carry a converted planMask. The room infos above get floorPlan
                    // and floorPlan2 only.
                    if (tf.planMask != "")
                    {
                        tf.planMask = "TELREVEXCloud:\\Medias\\videos\\" + tf.planMask;
                        tf.planMask = tf.planMask.Replace('\\', '/');
                        tf.planMask = tf.planMask.Replace(" ", "%20");
                    }
                 

                    myTELREVEXBooking.floors.Add(tf);
                }

             
                // The file name uses the floor id plus 100000, so floor 12 becomes 100012.xml. The
                // offset value, not f.id, is what avertirRoom receives below.
                fId+= 100000;
                string fileName = fId +".xml";


                // logo, flags and calendarNum are taken from the booking element as they stand.
                myTELREVEXBooking.logo = t.logo;

                // flags
                myTELREVEXBooking.flags = t.flags;

                myTELREVEXBooking.calendarNum = t.calendarNum;

                // on passe l'url pour envoyer des cleodes  (encryptée android)
                if (bat.IPX800URL != "")
                {
                    // Credentials are sent only when a relay URL is set. Otherwise these fields
                    // keep whatever the new TELREVEXBooking holds.
                    myTELREVEXBooking.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    myTELREVEXBooking.IPX800User = encryptStringAndroid(bat.IPX800User);
                    myTELREVEXBooking.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }



                // The path is built with backslash separators under TVToolsDir. creeTousDirectory
                // receives the full file path and runs before write.
                string filePath = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\" + fileName;
                myTELREVEXHelper.creeTousDirectory(filePath);

                // le parametre 1 est traité pour removeEmptyBox, parametre2 ->CroppingWidescreen
                t.metArgument();

                AjouteDebug("name1=" + t.filename + " param1=" + t.Param1);
                // regarde si on calcul les timezone à ajouter.
                myTELREVEXBooking.timeZone2 = t.btimezone;
                // The three time zone strings are taken from the element; no zone conversion
                // happens in this method.
                myTELREVEXBooking.timeZoneID = t.btimezoneStd;
                myTELREVEXBooking.timeZoneIANA = t.btimezoneIANA;

                // write runs before avertirRoom, so if write throws, the notification is skipped
                // and the catch logs the message.
                myTELREVEXBooking.write(filePath);
                avertirRoom(t, fId);
                
            }
            catch (Exception e)
            {
                AjouteDebug("refaitEvenementsFloor Exception: " + e.Message);
            }
            // This runs after the try/catch, so f.lastSaved gets the current time even when the
            // rebuild failed.
            f.lastSaved = DateTime.Now;

           
        }


        /// <summary>
        /// Rebuilds the floor files of a building. With mode false each floor is rebuilt; with mode
        /// true, regardeSiDoitRefaireEvenementFloor decides for each floor. A null or empty Floors
        /// list does nothing. Failures inside refaitEvenementsFloor are caught there, so they do
        /// not stop the other floors; anything else thrown in the loop ends it and is logged here.
        /// </summary>
        public void refaitEvenementsFloors(TELREVEXBookingElt t, Batiment bat, bool mode)
        {
            try
            {

                if (bat.Floors != null && bat.Floors.Count > 0)
                {
                    for (int i = 0; i < bat.Floors.Count; i++)
                    {
                        bool doit = true;
                        if (mode)
                        {
                            doit = regardeSiDoitRefaireEvenementFloor(t,bat,bat.Floors[i]);
                        }
                        if (doit)
                        {

                            refaitEvenementsFloor(t, bat, bat.Floors[i]);
                        }

                    }
                }
                
            }
            catch (Exception e)
            {
                AjouteDebug("refaitEvenementsFloors Exception: " + e.Message);
            }
        }
        #endregion

        #region events tvtools

        /// <summary>
        /// refait les evenements et les envoie à l'ipad suivant le floor du batiment
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bat"></param>
        private void refaitEvenementsFloorsTVTools(TELREVEXBookingElt t, Batiment bat, Room r)
        {
            // recherche le floor de la room
            try
            {

                // The room's floors are found by scanning bat.Floors. A floor is rebuilt when its
                // id equals r.floorID or matches an entry of r.floorIDrf, and each match makes its
                // own refaitEvenementsFloorTVTools call.
                if (bat.Floors != null && bat.Floors.Count > 0)
                {
                    for (int i = 0; i < bat.Floors.Count; i++)
                    {
                        // findroom using id and its floorId
                        if (r.floorID == bat.Floors[i].id)
                        {

                            refaitEvenementsFloorTVTools(t, bat, bat.Floors[i]);
                        }

                        if (r.floorIDrf != null && r.floorIDrf.Count > 0)
                        {
                            for (int j = 0; j < r.floorIDrf.Count; j++)
                            {
                                if (r.floorIDrf[j].id == bat.Floors[i].id)
                                {

                                    refaitEvenementsFloorTVTools(t, bat, bat.Floors[i]);
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("refaitEvenementsFloors Exception: " + e.Message);
            }
        }


        /// <summary>
        /// Rebuilds one floor file from database events instead of the rooms' cached lists. For
        /// each room on the floor it queries single events and recurring occurrences and converts
        /// each one with getTELREVEXRoomEvent. It writes to the same path as refaitEvenementsFloor,
        /// using the same date window. Afterwards, even on failure, f.lastModified is set and
        /// updateLastModifFloorSQL(f.id, 0) is called.
        /// </summary>
        private void refaitEvenementsFloorTVTools(TELREVEXBookingElt t, Batiment bat, Floor f)
        {
            int fId = f.id;
            AjouteDebug("refaitEvenementsFloor pour Batiment " + bat.name + " id=" + fId);
            try
            {
                TELREVEXBooking myTELREVEXBooking = new TELREVEXBooking();
                DateTime dt = DateTime.Now;
                myTELREVEXBooking.startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);

                int j = t.nbreJours;   // number of period
                // Same two-day minimum and nbreJours2 rule as refaitEvenementsFloor, so both
                // builders compute identical startDate and endDate values.
                if (j < 2) j = 2;
                int j2 = t.nbreJours2;


                if (j2 > 0 && j2 < j)
                {
                    // calcul la date de debut , on calcul à partir d'aujourd'hui - nbreJours2
                    myTELREVEXBooking.startDate = myTELREVEXBooking.startDate.AddDays(-j2);
                }

                // startDate is the beginning of the business = 0h00 effective
                // With every evetns, we should calculate diff between startdate and starttime to make effective

                myTELREVEXBooking.endDate = myTELREVEXBooking.startDate.AddDays(j);


                myTELREVEXBooking.rlu = t.rlu;
                // Bits 17 and 21 of t.Flags1 are passed through to getTELREVEXRoomEvent for every
                // event.
                bool calpriv = getBitFromValue(t.Flags1, 17);

                // Get timeZone values
                bool timeZoneWinActive = getBitFromValue(t.Flags1, 21);
           
               

                TimeZoneInfo localTimeZoneInfo = null;
                TimeZoneInfo fromTimeZoneInfo = null;
                // Zone objects are created only when btimezoneStd is not empty; otherwise both
                // stay null for getTELREVEXRoomEvent. FindSystemTimeZoneById throws for an id the
                // system does not know, which lands in the catch below, so no file is written for
                // this floor.
                if(t.btimezoneStd!="")
                {
                    localTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
                    // The second zone passed on is the machine's own zone, TimeZoneInfo.Local.
                    fromTimeZoneInfo = TimeZoneInfo.Local;
                }
                int nroomOnFloor = 0;
                // Rooms are matched as in refaitEvenementsFloor: by floorID or by any floorIDrf
                // entry, with one room info per room.
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    Room r = null;
                    if (bat.Rooms[i].floorID == fId)
                    {
                        nroomOnFloor++;
                        r = bat.Rooms[i];
                    }


                    if (bat.Rooms[i].floorIDrf != null && bat.Rooms[i].floorIDrf.Count > 0)
                    {
                        for (int j1 = 0; j1 < bat.Rooms[i].floorIDrf.Count; j1++)
                        {
                            if (bat.Rooms[i].floorIDrf[j1].id == fId)
                            {
                                nroomOnFloor++;
                                r = bat.Rooms[i];
                            }
                        }
                    }

                    if (r != null)
                    {
                        TELREVEXRoomInfo ri = r.copieRI(0);
                        // convert name to plan URL (pour Android)
                        if (f.planName != "")
                        {
                            ri.floorPlan = "TELREVEXCloud:\\Medias\\videos\\" + f.planName;
                            ri.floorPlan = ri.floorPlan.Replace('\\', '/');
                            ri.floorPlan = ri.floorPlan.Replace(" ", "%20");
                        }
                        if (f.planName2 != "")
                        {
                            ri.floorPlan2 = "TELREVEXCloud:\\Medias\\videos\\" + f.planName2;
                            ri.floorPlan2 = ri.floorPlan2.Replace('\\', '/');
                            ri.floorPlan2 = ri.floorPlan2.Replace(" ", "%20");
                        }

                        myTELREVEXBooking.TELREVEXRoomInfos.Add(ri);


                        // dt is today's midnight without the nbreJours2 shift. It is the date
                        // given to the single-event query and to each master-event lookup, while
                        // the recurring query receives startDate, which may lie nbreJours2 days
                        // earlier.
                        dt = DateTime.Now;
                        dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);


                        // recupère les events
                        List<TELREVEXRoomTVToolsEventBDD> ee = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomTVToolsEventsSQL(r.id, "", 6, dt, 2);
                        // recupère les events recurring
                        List<TELREVEXRoomTVToolsEventRecurBDD> er = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomTVToolsEventsRecurSQL(r.id, 4, myTELREVEXBooking.startDate, 2);
                        // Each recurring occurrence becomes an event by looking up its master
                        // event through eventId and taking the first result. Occurrences whose
                        // lookup returns null or nothing are dropped.
                        if(er!=null && er.Count >0)
                        {
                            // ee may be null when the room has no single events; it is created
                            // here so occurrences can still be appended.
                            if (ee == null) ee = new List<TELREVEXRoomTVToolsEventBDD>();

                            for(int ji=0; ji < er.Count; ji++)
                            {
                                List<TELREVEXRoomTVToolsEventBDD> el = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomTVToolsEventsSQL(er[ji].eventId, "", 0, dt, 1);
                                if(el != null && el.Count > 0)
                                {
                                    // The occurrence's dates and markers are set on the object
                                    // returned by copie(), not on el[0].
                                    TELREVEXRoomTVToolsEventBDD e = el[0].copie();
                                    e.StartDate = er[ji].StartDate;
                                    e.EndDate = er[ji].EndDate;
                                    // The occurrence counter is stored negated, so compteur 3
                                    // becomes -3. recurrenceType is 2 and recurringEventId holds
                                    // the master event id.
                                    int compt = -er[ji].compteur;
                                    e.compteur = compt;
                                    e.recurrenceType = 2;
                                    e.recurringEventId = er[ji].eventId;
                                    ee.Add(e);
                                }
                            }


                        }
                        // Unlike refaitEvenementsFloor, no per-room nbreJour cutoff applies here;
                        // each event returned by the queries is converted and added.
                        if (ee != null && ee.Count > 0)
                        {
                            if (myTELREVEXBooking.lastModified < r.lastModified)
                            {
                                myTELREVEXBooking.lastModified = r.lastModified;
                            }
                            for (int k = 0; k < ee.Count; k++)
                            {
                                // calpriv, timeZoneWinActive and the two zone objects are the same
                                // for each event of the floor.
                                TELREVEXRoomEvent  e = getTELREVEXRoomEvent(r, ee[k], calpriv, timeZoneWinActive, localTimeZoneInfo, fromTimeZoneInfo);
                                
                                myTELREVEXBooking.TELREVEXRoomEvents.Add(e);
                            }
                            
                            
                        }
                        else
                        {
                            AjouteDebug("refaitEvenementsFloor no event for room " + bat.Rooms[i].name);
                        }
                    }
                }
                
                // ajoute les plans 
                myTELREVEXBooking.floors = new List<TELREVEXFloor>();
                // Floor plans are converted exactly as in refaitEvenementsFloor, for all floors of
                // the building.
                for (int i = 0; i < bat.Floors.Count; i++)
                {
                    // on veut les URL dans plans
                    TELREVEXFloor tf = bat.Floors[i].copie();

                    // convert name to plan URL (pour Android)
                    if (tf.planName != "")
                    {
                        tf.planName = "TELREVEXCloud:\\Medias\\videos\\" + tf.planName;
                        tf.planName = tf.planName.Replace('\\', '/');
                        tf.planName = tf.planName.Replace(" ", "%20");
                    }
                    if (tf.planName2 != "")
                    {
                        tf.planName2 = "TELREVEXCloud:\\Medias\\videos\\" + tf.planName2;
                        tf.planName2 = tf.planName2.Replace('\\', '/');
                        tf.planName2 = tf.planName2.Replace(" ", "%20");
                    }
                    if (tf.planMask != "")
                    {
                        tf.planMask = "TELREVEXCloud:\\Medias\\videos\\" + tf.planMask;
                        tf.planMask = tf.planMask.Replace('\\', '/');
                        tf.planMask = tf.planMask.Replace(" ", "%20");
                    }


                    myTELREVEXBooking.floors.Add(tf);
                }

              
                // Same naming as refaitEvenementsFloor, so both builders write the same file for a
                // given floor and the later write replaces the earlier one.
                fId += 100000;
                string fileName = fId + ".xml";


                myTELREVEXBooking.logo = t.logo;

                // flags
                myTELREVEXBooking.flags = t.flags;


                myTELREVEXBooking.calendarNum = t.calendarNum;

                // on passe l'url pour envoyer des cleodes  (encryptée android)
                if (bat.IPX800URL != "")
                {
                    myTELREVEXBooking.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    myTELREVEXBooking.IPX800User = encryptStringAndroid(bat.IPX800User);
                    myTELREVEXBooking.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }



                string filePath = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\" + fileName;
                myTELREVEXHelper.creeTousDirectory(filePath);

                // le parametre 1 est traité pour removeEmptyBox, parametre2 ->CroppingWidescreen
                t.metArgument();

                AjouteDebug("refaitEvenementsFloor save"+  t.filename + " param1=" + t.Param1);

                // regarde si on calcul les timezone à ajouter.
                myTELREVEXBooking.timeZone2 = t.btimezone;
                myTELREVEXBooking.timeZoneID = t.btimezoneStd;
                myTELREVEXBooking.timeZoneIANA = t.btimezoneIANA;

             
                // write runs before avertirRoom, so a write failure skips the notification.
                myTELREVEXBooking.write(filePath);
                avertirRoom(t, fId);

            }
            catch (Exception e)
            {
                AjouteDebug("refaitEvenementsFloor Exception: " + e.Message);
            }
            // This runs after the catch together with updateLastModifFloorSQL(f.id, 0), so both
            // run even when building the file failed.
            f.lastModified = DateTime.Now;
            myTELREVEXHelper.TELREVEX.telrevexEVW.updateLastModifFloorSQL(f.id, 0);

        }


        #endregion
        /// <summary>
        /// chercher les evenements d'un batiment à partir du type Nouveau  type ancien avec parametres aussi nouveau.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bat"></param>
        /// <param name="delay"></param>
        /// <param name="force"></param>
        public void chercheEvenementsBatiment1(TELREVEXBookingElt t, Batiment bat,int delay, bool force)
        {
            // Rooms are handled in list order. The final refaitEvenementsRoomMultiple runs once,
            // after the loop, and only for a non-empty room list. The task state for delay is
            // checked for each enabled room, and a stop returns at once, which also skips that
            // final call.
            try
            {

                AjouteDebug("chercheEvenementsBatiment1 " + t.filename);

                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {

                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        // Bit 6 of a room's Flags1 disables it. Such a room is only logged: it
                        // gets no change code, no lastError reset and no event fetch.
                        bool ee = getBitFromValue(bat.Rooms[i].Flags1, 6);
                        if (!ee)
                        {
                            // cherche fichier JobTVTV2
                            List<GeneralParams> GPs = null;
                            // Bit 9 of the element's Flags1 skips the job lookup, so GPs stays
                            // null for chercheEvenementsRoom.
                            ee = getBitFromValue(t.Flags1, 9);
                            if (!ee)
                            {
                                GPs = getJobFilesListV2(bat.Rooms[i].id);
                                if (GPs != null && GPs.Count > 0)
                                {
                                    AjouteDebug("Room= " + bat.Rooms[i].name + " jobsV2 found");
                                    // The list is walked backwards so RemoveAt(z) never shifts an
                                    // entry not yet visited. Entries with var1 == 1 are removed
                                    // and set change to 5; if other entries remain, change becomes
                                    // 1. Example: var1 values [1, 0] leave one entry and change 1,
                                    // while [1] alone leaves an empty list and change 5.
                                    bool doit = true;
                                    // traité les recalculSMTP
                                    for (int z = GPs.Count - 1; z >= 0; z--)
                                    {
                                        if (GPs[z].var1 == 1)
                                        {
                                            AjouteDebug("demande du wa pour recharger calendrier");
                                            doit = false;
                                            bat.Rooms[i].change = 5;
                                            GPs.RemoveAt(z);
                                        }
                                    }
                                    // if it's not smtp job
                                    if (doit)
                                    {
                                        // With no var1 == 1 entry, the room gets change 1 and
                                        // every job entry is passed on.
                                        bat.Rooms[i].change = 1;
                                    }
                                    else
                                    {
                                        if (GPs.Count > 0) { bat.Rooms[i].change = 1;}
                                    }

                                }
                            }
                            // ecrit les argument en string
                            bat.Rooms[i].metArgument();

                            // force not to check for errors for getEvent because we are in force mode!
                            bat.Rooms[i].lastError = new DateTime(1900, 1, 1);
                            // break immediately if asked!
                            if (taskStates[delay] != (int)BOOKINGSYSTEMTASK.IS_RUNNING) return;

                            // Reached only while the task for delay is still running. GPs arrives
                            // null when bit 9 is set, and otherwise as getJobFilesListV2 returned
                            // it minus its var1 == 1 entries.
                            AjouteDebug("chercheEvenementsBatiment1 name=" + bat.Rooms[i].name + " confirmation=" + bat.Rooms[i].codeConfirmation);
                            chercheEvenementsRoom(t, bat, bat.Rooms[i], force, 0, GPs, false, true);
            
                        }
                        else
                        {
                            AjouteDebug("chercheEvenementsBatiment1 name=" + bat.Rooms[i].name + " disabled!!");
                        }




                    }
                    // Runs once after the loop, even when all rooms were disabled.
                    refaitEvenementsRoomMultiple(t, bat, 0, null, force);
                   

                }

            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsBatiment1 Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns true when the building has at least one sensor and at least one room with a
        /// non-zero idCapteur, stopping at the first such room. It does not check that the room's
        /// idCapteur matches any sensor in bat.capteurs.
        /// </summary>
        public bool chercheSiDoitTraiterCapteurs(Batiment bat)
        {
            if (bat.capteurs != null && bat.capteurs.Count > 0)
            {

                AjouteDebug("capteur pour Batiment " + bat.name);
                // cherche pour les rooms les capteurs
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
            // Also reached when sensors exist but every room has idCapteur 0.
            AjouteDebug("NO capteur pour Batiment " + bat.name);
            return false;
        }

       
        /// <summary>
        /// regarde s'il faut liberer la salle suite à un batiment
        /// </summary>
        /// <param name="r"></param>
        /// <param name="bat"></param>
        /// <param name="startTime"></param>
        /// <param name="occupied"></param>
        /// <returns></returns>
        public bool regardeSiDoitLibererSalle(Room r, Batiment bat, DateTime startTime, ref bool occupied)
        {
            // Returns true when the reservation should be released for inactivity. At least one
            // counted sensor must report occupancy 0, none may report 1, and the idle time must
            // exceed bat.cleodeLiberation minutes unless that value is 0. A sensor counts only
            // when bit 1 of its Flags and bit 1 of bat.cleodeFlags are set, so with that building
            // bit clear the result is false. occupied becomes true when a counted sensor reports
            // 1; otherwise the caller's value is kept.
            int freeOccupancy = 0;
            int busyOccupancy = 0;

            DateTime dtnow = DateTime.Now;
            // Starts at 1900 so the first free sensor's occupancyDate replaces it; afterwards it
            // holds the latest occupancyDate among free sensors.
            DateTime lastOccupancyDate = new DateTime(1900, 1, 1);
            DateTime occupancyChangeDateMin;

            if (r.idCapteur != 0)
            {
                // Detailed traces are written only for the room whose id equals idDebug; other
                // rooms get the ordinary logs.
                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " idcapteur=" + r.idCapteur);
                // Type 0 sensors are asked for first. The IPX800 lookup runs only when this
                // returns null, not when it returns an empty list.
                List<capteur> capteurs = findCapteurFromRoom(bat, r, 0);
                if (capteurs != null)
                {
                    for (int i = 0; i < capteurs.Count; i++)
                    {

                        capteur c = capteurs[i];

                        // prend ceux actif
                        bool status = getBitFromValue(c.Flags, 1);
                        if (status)
                        {
                            // regarde si la date du battery n'est pas trop vieille! on prend tout le day
                            TimeSpan ts1 = new TimeSpan(2, 0, 0);
                            // Each pass sets dtnow to two hours before Now. An active sensor whose batDate
                            // is not after it is ignored for the decision. dtnow is reset to Now
                            // before the idle time is measured.
                            dtnow = DateTime.Now.Subtract(ts1);
                            // A stale sensor does not vote. When batteryTooOldMessage is false, a
                            // stale sensor logs and sets it, and a later fresh sensor clears it so
                            // the next stale reading logs again.
                            if (c.batDate > dtnow)
                            {

                                r.batteryTooOldMessage = false;
                                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle ici1");

                                // is it really empty? 
                                bool mode = getBitFromValue(bat.cleodeFlags, 1);
                                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle mode=false occupancy=" + c.occupancy + " flag=" + mode);
                                // Occupancy values other than 0 and 1 are ignored. The
                                // non-short-circuit & gives the same result as && here because
                                // both sides are plain booleans.
                                if (c.occupancy == 0 & mode)
                                {
                                    freeOccupancy = 1;

                                    // on prend la plus grande date 
                                    if (lastOccupancyDate < c.occupancyDate)
                                        lastOccupancyDate = c.occupancyDate;
                                    
                                }
                                else if (c.occupancy == 1 & mode)
                                {
                                    // il y a une activité
                                    busyOccupancy = 1;
                                }
                            }
                            else
                            {
                                // est ce que le capteur ne marche plus depuis ??
                                if (!r.batteryTooOldMessage)
                                {
                                    r.batteryTooOldMessage = true;
                                   
                                    if (r.id == idDebug)
                                    {
                                        AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + c.batDate.ToShortDateString() + " " + c.batDate.ToShortTimeString());
                                    }

                                    AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + c.batDate.ToShortDateString() + " " + c.batDate.ToShortTimeString());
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
                    // on cherche les capteurs IPX800
                    capteurs = findCapteurFromRoom(bat, r, (int)CAPTEUR_TYPE.IPX_800 );
                    if (capteurs != null)
                    {
                        // IPX800 sensors skip the battery age test; only their active bit and the
                        // building mode bit are checked.
                        for (int i = 0; i < capteurs.Count; i++)
                        {

                            capteur c = capteurs[i];

                            // prend ceux actif
                            bool status = getBitFromValue(c.Flags, 1);
                            if (status)
                            {
                                // is it really empty? 
                                bool mode = getBitFromValue(bat.cleodeFlags, 1);
                                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalleIPX mode=false occupancy=" + c.occupancy + " flag=" + mode);
                                if (c.occupancy == 0 & mode)
                                {
                                    freeOccupancy = 1;

                                    // on prend la plus grande  date 
                                    if (lastOccupancyDate < c.occupancyDate)
                                        lastOccupancyDate = c.occupancyDate;

                                }
                                else if (c.occupancy == 1 & mode)
                                {
                                    // il y a une activité
                                    busyOccupancy = 1;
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
                        // With no IPX800 sensor either, both counters stay 0, so the result is
                        // false and occupied is untouched.
                        if (r.id == idDebug)
                        {
                            AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle cannot find capteur for this room!");
                        }
                    }
                }

            }
            else
            {
                // A room with idCapteur 0 is never released by this check.
                if (r.id == idDebug)
                {
                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle capteur id=0!");
                }
            }
            // A single busy sensor blocks the release even when others read free.
            if (freeOccupancy == 1 && busyOccupancy == 0)
            {
                bool doit = false;

                // on calcul l'heure ou la salle est devenue libre.
                // on prend le max entre la date ou la salle se libere et la date de debut de la reunion
                if ( startTime > lastOccupancyDate) occupancyChangeDateMin = startTime;
                else occupancyChangeDateMin = lastOccupancyDate;


                // Idle time is counted from the later of the meeting start and the latest free
                // occupancyDate, so it cannot begin before the meeting. Example: start 10:00, last
                // change 10:12, now 10:30 and cleodeLiberation 15 give 18 minutes, above 15, so
                // the room is released. At 10:25 the idle time is 13 minutes and the result is
                // false.
                if (idDebug == r.id) AjouteDebug("regardeSiDoitLibererSalle startTime=" + startTime.ToShortDateString()+ " " +startTime.ToShortTimeString() + " occupancyDate=" + lastOccupancyDate.ToShortDateString() + " " + lastOccupancyDate.ToShortTimeString() + " duree=" + bat.cleodeLiberation);

                // calcul le temps depouis lequel la salle est vide
                dtnow = DateTime.Now;
                TimeSpan ts2 = dtnow.Subtract(occupancyChangeDateMin);

                // si le temps est nul, on doit liberer immédiatement!
                int tps = bat.cleodeLiberation;
                // cleodeLiberation 0 releases at once, whatever the idle time. Otherwise the idle
                // minutes must strictly exceed the threshold, so exactly tps minutes is not
                // enough.
                if (tps == 0)
                {
                    AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " doit libérer la salle immédiatement!");
                    AjouteDebugCleode(bat.id, "Room:" + r.name + ". Doit libérer la salle immédiatement suite à une détection d'inactivité!");

                    doit = true;
                }
                else
                {  
                    // on test pour n miute pour ne pas libérer avant la startTime de reservation
                    if (ts2.TotalMinutes > tps)
                    {
                        AjouteDebug("regardeSiDoitLibererSalle for room=" + r.name + " doit libérer la salle!");
                        AjouteDebugCleode(bat.id, "Room:" + r.name + ". Doit libérer la salle après une inactivé de " + ts2.TotalMinutes + " mn.");
                        doit = true;
                    }

                }
                if (doit) return true;

            }
            // RAZ message Room pas occupee
            if (busyOccupancy == 1)
            {
                // occupied is only ever raised here, never cleared, so free rooms whose delay has
                // not run out leave it as passed in.
                occupied = true;
            }

            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="r"></param>
        /// <param name="bat"></param>
        /// <param name="startTime"></param>
        /// <returns></returns>
        public bool regardeSiDoitReserverSalle(Room r, Batiment bat, DateTime startTime, ref bool occupied)
        {
            // Returns true when the room should be booked because counted sensors show activity;
            // freeOccupancy is set when a counted sensor reports occupancy 1. The busy time runs
            // from the earliest occupancyDate among those sensors and must exceed
            // bat.cleodeReservation minutes, unless that value is 0. Sensors reporting 0 do not
            // block the booking, unlike the busy veto in regardeSiDoitLibererSalle.
            int freeOccupancy = 0;
          
            DateTime dtnow = DateTime.Now;
            // Starts at Now so any earlier occupancyDate lowers it. A sensor whose occupancyDate
            // is later than this moment leaves it at Now, which gives a near-zero busy time that
            // leads to a booking only with a threshold of 0.
            DateTime occupancyChangeDateMin = DateTime.Now;

            if (r.idCapteur != 0)
            {
                List<capteur> capteurs = findCapteurFromRoom(bat, r, 0);
                if (capteurs != null)
                {
                    for (int i = 0; i < capteurs.Count; i++)
                    {

                        capteur c = capteurs[i];

                        // prend ceux actif
                        bool status = getBitFromValue(c.Flags, 1);
                        if (status)
                        {
                            // regarde si la date du battery n'est pas trop vieille! on prend tout le day
                            TimeSpan ts1 = new TimeSpan(2, 0, 0);
                            // dtnow is set to two hours before Now on each pass and is reset to Now
                            // before the occupied time is computed.
                            dtnow = DateTime.Now.Subtract(ts1);
                            // Same two-hour battery freshness rule as the release check. Stale
                            // sensors set batteryTooOldMessage, but here they log only for the
                            // debug room.
                            if (c.batDate > dtnow)
                            {
                                r.batteryTooOldMessage = false;
                                // is it really empty? 
                                bool mode = getBitFromValue(bat.cleodeFlags, 1);
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle mode=false occupancy=" + c.occupancy + " flag=" + mode + " occupancyDate=" + c.occupancyDate.ToLongDateString() + " " + c.occupancyDate.ToLongTimeString());
                                }
                                // Only occupancy 1 counts here; 0 and other values are ignored.
                                if (c.occupancy == 1 & mode)
                                {
                                    freeOccupancy = 1;

                                    // on prend la plus petite date (le niveau de l'occupancy n'a pas bougé depuis....
                                    if (occupancyChangeDateMin > c.occupancyDate)
                                        occupancyChangeDateMin = c.occupancyDate;

                                }
                            }
                            else
                            {
                                // est ce que le capteur ne marche plus depuis ??
                                if (!r.batteryTooOldMessage)
                                {
                                    r.batteryTooOldMessage = true;
                                   
                                    if (r.id == idDebug)
                                    {
                                        AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle for room=" + r.name + " date for battery too old! " + c.batDate.ToShortDateString() + " " + c.batDate.ToShortTimeString());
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
                    // on cherche les capteurs IPX800
                    capteurs = findCapteurFromRoom(bat, r, (int)CAPTEUR_TYPE.IPX_800);
                    // IPX800 sensors again skip the battery test and are used only when the type 0
                    // lookup returned null.
                    if (capteurs != null)
                    {
                        for (int i = 0; i < capteurs.Count; i++)
                        {

                            capteur c = capteurs[i];

                            // prend ceux actif
                            bool status = getBitFromValue(c.Flags, 1);
                            if (status)
                            {
                                // is it really empty? 
                                bool mode = getBitFromValue(bat.cleodeFlags, 1);
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLibererSalle mode=false occupancy=" + c.occupancy + " flag=" + mode + " occupancyDate=" + c.occupancyDate.ToLongDateString() + " " + c.occupancyDate.ToLongTimeString());
                                }
                                if (c.occupancy == 1 & mode)
                                {
                                    freeOccupancy = 1;

                                    // on prend la plus petite date (le niveau de l'occupancy n'a pas bougé depuis....
                                    if (occupancyChangeDateMin > c.occupancyDate)
                                        occupancyChangeDateMin = c.occupancyDate;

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
                AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " occupe" + freeOccupancy + " idcapteur=" + r.idCapteur);
            }

            if (freeOccupancy == 1)
            {
                bool doit = false;

                // on calcul l'heure depuis lequel la salle est devenue occupée.
                dtnow = DateTime.Now;
                // Example: earliest busy occupancyDate 9:50, now 10:00 and cleodeReservation 5
                // give 10 minutes, above 5, so the result is true. With cleodeReservation 10 the
                // result is false, because the test is strictly greater.
                TimeSpan ts2 = dtnow.Subtract(occupancyChangeDateMin);

                if (r.id == idDebug)
                {
                    AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " salle occupée depuis " + ts2.TotalMinutes + " minutes!");
                }

                // si le temps est nul, on doit réserver immédiatement!
                int tps = bat.cleodeReservation;
                // The immediate-booking message is logged for any room, not only the debug room.
                if (tps == 0)
                {
                    if (r.id == idDebug)
                    {
                        AjouteDebugCleode(bat.id, "regardeSiDoitReserverSalle for room=" + r.name + " doit réserver la salle immédiatement!");
                    }
                    AjouteDebugCleode(bat.id, "Room:" + r.name + ". Doit réserver la salle immédiatement suite à une détection d'activité");

                    doit = true;
                }
                else
                {
                    if (ts2.TotalMinutes > tps )
                    {
                        string mes = "Room:" + r.name + ". Doit réserver la salle suite à une activité détectée depuis " + ts2.TotalMinutes + " mn.";
                        if (r.id == idDebug)
                        {
                            AjouteDebugCleode(bat.id, mes);
                        }
                        doit = true;
                    }

                }
                return doit;

            }


            return false;
        }
        /// <summary>
        /// regarde si une des IPX800 du batiment demande le clignottage
        /// </summary>
        /// <param name="bat"></param>
        public bool chercheSiDoitClignotter(Batiment bat )
        {
            // Returns true at the first IPX800 whose generalClignFL is set and logs its index and
            // name. A null or empty list, no set flag, or an exception gives false.
            try
            {
                if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                {
                    string name = "";
                    for (int i=0; i < bat.IPX800s.Count; i++)
                    {
                        if (bat.IPX800s[i].generalClignFL)
                        {
                            name = bat.IPX800s[i].name;
                            AjouteDebugCleode(bat.id, "chercheSiDoitClignotter trouvé id=" + i + " name=" + name );
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheSiDoitClignotter Exception: " + e.Message);
            }
            return false;

        }


    }
}
