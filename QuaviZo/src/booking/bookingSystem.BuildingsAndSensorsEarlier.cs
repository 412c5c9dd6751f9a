/*
 * Evaluates each building's rooms on a timer-driven basis and drives its lights, occupancy and
 * booking files from that state. regardeSiDoitClignotter compares the current time with each
 * room's events and sends light commands over the websocket whenever a room's blink or lit flag
 * changes. regardeSiDoitLiberer derives occupancy from the events and the sensor checks, then
 * queues releases, extensions or new automatic bookings on the Room objects through change, addEv
 * and addEv1. chercheEvenementsBatiment is the long-running worker for one building: it runs the
 * head refresh, then polls every second until its slot in taskStates leaves 1. The rest are shared
 * helpers: bit flags, saving booking XML only when it differs from the file on disk, logging,
 * starting background tasks, sensor and building lookups, and a battery-percentage table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;

using System.Drawing.Imaging;
using System.Globalization;

using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using QuaviZo.sources;
using QuaviZo.Helper;
using Chilkat;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Scans the building's controllers for blink settings, then checks each room's events and
        /// sends light commands only for rooms whose blink or lit state has changed since the last
        /// pass.
        /// </summary>
        public void regardeSiDoitClignotter(Batiment bat)
        {
            try
            {
                // Stays -1 unless some controller has generalClignFL set; in that case the method
                // returns without touching any room.
                int idCapteur = -1;

                // Defaults, kept whenever the controller's mode string is empty, does not split
                // into exactly three parts, or a part fails to parse.
                int delaiAVantFinEvenement    = 5;     // mn.
                int dureeAllumage             = 10;    // sec
                int dureeExtinction           = 5;     // sec


                if (bat.IPX800s != null)
                {
                    if (bat.IPX800s.Count > 0)
                    {
                        string name = "";
                        // The scan stops at the first flagged controller with a non-empty mode
                        // string. If no flagged controller has a mode, idCapteur ends on the last
                        // flagged one and the defaults stay.
                        for (int i = 0; i < bat.IPX800s.Count; i++)
                        {
                            if (bat.IPX800s[i].generalClignFL)
                            {
                                name = bat.IPX800s[i].name;
                                idCapteur = i;
                                if (bat.IPX800s[i].generalClignMode != "")
                                {
                                    // The mode is read as three comma-separated integers in this
                                    // order: minutes before the end of an event, the lit duration
                                    // and the off duration. For example, "3,8,4" gives a 3-minute
                                    // delay.
                                    List<string> res = bat.IPX800s[i].generalClignMode.Split(',').ToList();
                                    if (res.Count == 3)
                                    {
                                        // Each part is parsed on its own, so "x,8,4" keeps the
                                        // default delay of 5 but still takes 8 and 4.
                                        try
                                        {
                                            delaiAVantFinEvenement = int.Parse(res[0]);
                                        }
                                        catch { }
                                        try
                                        {
                                            dureeAllumage = int.Parse(res[1]);
                                        }
                                        catch { }
                                        try
                                        {
                                            dureeExtinction = int.Parse(res[2]);
                                        }
                                        catch { }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                // Nothing below runs without a flagged controller. Only its mode string is used,
                // in the debug line.
                if (idCapteur == -1) return;


                DateTime baseDt = new DateTime(2000, 1, 1);
                DateTime dtNow = DateTime.Now;
                AjouteDebug("regardeSiDoitClignotter delaiAvantFinEvenement=" + delaiAVantFinEvenement.ToString() + " dureeAllumage=" + dureeAllumage.ToString() + " dureeExtinction=" + dureeExtinction.ToString() + " string=" + bat.IPX800s[idCapteur].generalClignMode);
                // The French culture is used only to format the event times in the debug messages.
                CultureInfo p = new CultureInfo("fr-FR");

                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        // Each room has its own try block, so an exception in one room is logged
                        // and the loop moves on to the next room.
                        try
                        {
                            Room r = bat.Rooms[i];

                            // Both flags are recomputed from scratch on every pass and start
                            // false. A room with no running event therefore turns blinking and
                            // lighting off.
                            bool clignotte = false;                            
                            bool allume = false;

                            if ((r.tvtr != null) && (r.tvtr.Count > 0))     
                            {
                                for (int j = 0; j < r.tvtr.Count; j++)
                                {
                                    TVTRoomEvent r1 = r.tvtr[j];
                                    // Only events running now count. The start is inclusive and
                                    // the end is exclusive.
                                    if ((r1.startTime <= dtNow) && (r1.endTime > dtNow))
                                    {
                                        // The near-end test runs before the start test and breaks
                                        // out, so an event shorter than the delay blinks rather
                                        // than lights. Example with a delay of 5: an event ending
                                        // at 10:00 with now at 9:57 leaves 3 minutes, which is
                                        // under 5, so the room blinks.
                                        if (r1.endTime.Subtract(dtNow).TotalMinutes < delaiAVantFinEvenement)
                                        {
                                            clignotte = true;
                                             AjouteDebug("!!! doit clignotter pour " + r.name + " start=" + r1.startTime.ToString("yyyy-MM-dd HH:mm:ss", p) + " end=" + r1.endTime.ToString("yyyy-MM-dd HH:mm:ss", p));
                                            break;                                            
                                        }
                                        // Example: an event that started at 9:57 with now at 9:59
                                        // is 2 minutes in, which is under 5, so the room is set
                                        // lit. After the first 5 minutes neither flag is set until
                                        // the near-end window.
                                        if ((dtNow.Subtract(r1.startTime).TotalMinutes< 5))     // pas clingotter pendant les 5 premières minutes
                                        {
                                            allume = true;
                                             AjouteDebug("!!! doit s'allumer pour " + r.name + " start=" + r1.startTime.ToString("yyyy-MM-dd HH:mm:ss", p) + " end=" + r1.endTime.ToString("yyyy-MM-dd HH:mm:ss", p));
                                            break;
                                        }
                                    }
                                }
                            }
                            // Commands are sent only when the state changes. The new value is
                            // stored in memory and in SQL before the light lookup, so a room
                            // without a light logs the error once per change and is not retried on
                            // later passes.
                            if (r.clign != clignotte)
                            {
                                r.clign = clignotte;
                                myTVTHelper.TVT.tvtEVW.RoomUpdateClignSQL(r.id, r.clign);
                                
                                // Type 22 sensors attached to the room are the candidate lights.
                                List<capteur> caps = findCapteurFromRoom(bat, r, 22);  // lumiere smart
                                capteur cap = null;
                                // findCapteurFromRoom returns either null or a list with at least
                                // one element, so indexing element 0 after the null check cannot
                                // go out of range. Only the first matching light receives the
                                // command.
                                if (caps != null) cap = caps[0];
                                if (cap == null)
                                {
                                    AjouteDebugLum("room:" + r.name + ". cannot find a lum!");
                                }
                                else if (clignotte)
                                {
                                    // The payload is "controllerId,port,1" to start and "...,0" to
                                    // stop, sent with command code 14 for the blink state.
                                    string vals = cap.ipx800ID.ToString() + "," + cap.ipx800Port.ToString() + ",1";
                                    envoieCommandeLumWebSocket(bat.domoticServerID, "", 14, vals);
                                    string s = "RoomIPX:" + r.name + ". Clign: démarre Clignottement param=" + vals;
                                    AjouteDebugLum(s);
                                }
                                else
                                {
                                    string vals = cap.ipx800ID.ToString() + "," + cap.ipx800Port.ToString() + ",0";
                                    envoieCommandeLumWebSocket(bat.domoticServerID, "", 14, vals);
                                    string s = "RoomIPX:" + r.name + ". Clign: état normal param=" + vals;
                                    AjouteDebugLum(s);
                                }
                            }
                            // The lit state follows the same change-only rule as blinking, but it
                            // is stored through its own SQL update and sent with command code 12.
                            if (r.clign1 != allume)
                            {
                                r.clign1 = allume;
                                myTVTHelper.TVT.tvtEVW.RoomUpdateClign1SQL(r.id, r.clign1);

                                List<capteur> caps = findCapteurFromRoom(bat, r, 22);  // lumiere smart
                                capteur cap = null;
                                if (caps != null) cap = caps[0];
                                if (cap == null)
                                {
                                    AjouteDebugLum("room:" + r.name + ". cannot find a lum!");
                                    // Skips to the next room. Nothing else follows in the loop
                                    // body, so this only avoids dereferencing a null light.
                                    continue;
                                }
                                
                                if (allume)
                                {
                                    string vals = cap.ipx800ID.ToString() + "," + cap.ipx800Port.ToString() + ",1";
                                    envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, vals);
                                    string s = "RoomIPX:" + r.name + ". Démarrée-Démarée param=" + vals;
                                    AjouteDebugLum(s);
                                }
                                else
                                {
                                    string vals = cap.ipx800ID.ToString() + "," + cap.ipx800Port.ToString() + ",0";
                                    envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, vals);
                                    string s = "RoomIPX:" + r.name + ". Démarrée-éteinte param=" + vals;
                                    AjouteDebugLum(s);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AjouteDebug("regardeSiDoitClignotter Exception1: " + ex.Message);
                        }
                    }
                }
                AjouteDebug("gardeSiDoitClignotter fin");
            }
            catch (Exception ex)
            {
                // Failures outside the per-room loop, such as while reading the controller
                // settings, end the pass and are only logged.
                AjouteDebug("regardeSiDoitClignotter Exception: " + ex.Message);
            }


        }



            /// <summary>
            /// Recomputes each room's occupied flag. For a running event it asks
            /// regardeSiDoitLibererSalle whether to release it early or keep it occupied, extending
            /// an automatic reservation when it is about to end. With no running event, it asks
            /// regardeSiDoitReserverSalle whether to queue a new booking. The work is only flagged
            /// through change, addEv and addEv1; this method applies nothing to any calendar.
            /// </summary>
            public void regardeSiDoitLiberer(Batiment bat)
        {
            DateTime baseDt = new DateTime(2000, 1, 1);
            DateTime dtNow = DateTime.Now;
            
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    try
                    {
                        // Becomes false once any event covers the current time. Only then is a new
                        // reservation considered.
                        bool mustCreateEv = true;
                        Room r = bat.Rooms[i];

                        // calcul occupied sur présence activité
                        bool b2 = false;
                        // The loop assumes r.tvtr is sorted by start time, because it stops at the
                        // first event that has not started yet.
                        if (r.tvtr != null && r.tvtr.Count > 0)
                        {
                            for (int j=0; j<r.tvtr.Count; j++)
                            {
                                TVTRoomEvent r1 = r.tvtr[j];
                                // Occupancy starts as true if any event is running now. The
                                // release and force checks below can override it.
                                if ((r1.startTime <= dtNow) && (r1.endTime > dtNow)) b2 = true;
                                if (r1.startTime > dtNow) break;
                                // An event whose start or end equals the 2000-01-01 sentinel is
                                // skipped for release and extension. It can still have set b2 on
                                // the line before.
                                if ((r1.endTime == baseDt) || (r1.startTime == baseDt)) continue;

                                if ((dtNow>=r1.startTime)&&(dtNow<= r1.endTime))
                                {
                                    mustCreateEv = false;
                                    bool mustForceOccupied = false;
                                    // mustForceOccupied is an output of the call. A release takes
                                    // priority over forcing the room occupied.
                                    bool mustLib = regardeSiDoitLibererSalle(r, bat, r1.startTime, ref mustForceOccupied);
                                    if (mustLib)
                                    {
                                        AjouteDebug("regardeSiDoitLiberer (bat): doit libérer room=" + r.name);
                                        // Marks the room for processing elsewhere and treats it as
                                        // free from now on.
                                        r.change = 1;
                                        

                                        b2 = false;
                                    }
                                    else if (mustForceOccupied)
                                    {
                                        b2 = true;
                                        // Only reservations that carry this exact description can
                                        // be extended automatically. User bookings are only forced
                                        // occupied.
                                        if (r1.description == "automatic reservation by TVTools due to sensor activity")
                                        {
                                            DateTime dtCheck = DateTime.Now;
                                            // Extension is attempted when under 3 minutes remain,
                                            // and it lasts dureeRallonge, which is 5 minutes.
                                            if (r1.endTime.Subtract(dtCheck).TotalMinutes < 3)
                                            {
                                                bool peutRallonger = false;
                                                int dureeRallonge = 5;
                                                // The room can only be extended if the next booking
                                                // starts no earlier than the end of the extension. The
                                                // last booking in the list can always be extended.
                                                // For example, for a booking ending at 10:00 a next
                                                // booking starting at 10:05 allows it, but one at 10:01 does not.
                                                if (j < r.tvtr.Count - 1)
                                                {
                                                    dtCheck = dtCheck.AddMinutes(-5);
                                                    if ((r.tvtr[j + 1].startTime != baseDt) && (r.tvtr[j + 1].startTime >= r1.endTime.AddMinutes(dureeRallonge))) peutRallonger = true;
                                                }
                                                else peutRallonger = true;

                                                // The extension is queued on addEv1 together with
                                                // the event id, and change flags the room for
                                                // processing. This pass does not modify the event
                                                // list itself.
                                                if (peutRallonger)
                                                {
                                                    AjouteDebug("on peut rallonger1");
                                                    string s = "Room:" + r.name + ". Etend l'événement en cours de " + dureeRallonge.ToString() + " mn.";
                                                    AjouteDebugCleode(bat.id, s);
                                                    r.change = 1;
                                                    r.addEv1 = new addEventClass();
                                                    r.addEv1.duree = dureeRallonge;
                                                    r.addEv1.ID = r1.idEvent;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // Reached only when no event covers the current time, so any new booking
                        // cannot overlap a running one.
                        if (mustCreateEv)
                        {
                            bool capteurMajE = false;
                            // The 1900 date and the ref flag are passed straight to the sensor
                            // check. The decision comes entirely from regardeSiDoitReserverSalle.
                            bool mustCreateEvent = regardeSiDoitReserverSalle(r, bat, new DateTime(1900, 1, 1), ref capteurMajE);
                            if (mustCreateEvent)
                            {
                                bool mustCreateEvent2 = true; 
                                if(r.id==idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLiberer (bat): doit réserver room=" + r.name);
                                }
                                AjouteDebug("regardeSiDoitLiberer (bat): doit réserver room=" + r.name);
                                // on cherche la libérationsuivante
                                if (bat.cleodeEventDuration1 < 2) bat.cleodeEventDuration1 = 15;
                                // Any configured duration under 2 minutes has already been
                                // replaced by 15, and that replacement is written back to the
                                // building object, so it lasts for later passes.
                                int finalDuration = bat.cleodeEventDuration1;
                                if ((r.tvtr!=null) && (r.tvtr.Count > 0))
                                {
                                    for (int j = 0; j < r.tvtr.Count; j++)
                                    {
                                        TVTRoomEvent r1 = r.tvtr[j];
                                        // Only the first event that starts at or after now is
                                        // examined, which relies on the sorted order. If there is
                                        // no such event, the full duration is used.
                                        if (r1.startTime >= dtNow)
                                        {
                                            TimeSpan t1 = r1.startTime.Subtract(dtNow);
                                            // Example with a duration of 15: a next booking 10
                                            // minutes away leaves too small a gap and no event is
                                            // created. A next booking 40 minutes away allows a
                                            // 15-minute event. Minutes are truncated, so a
                                            // 14.9-minute gap counts as 14.
                                            if ((int)t1.TotalMinutes < bat.cleodeEventDuration1)
                                            {
                                                mustCreateEvent2 = false;
                                                AjouteDebug("regardeSiDoitLiberer (bat): pas de place pour réserver");
                                                string s = "Room:" + r.name + ". Pas de plage disponible pour créer un événement de " + bat.cleodeEventDuration1.ToString() + " mn.";
                                                AjouteDebugCleode(bat.id, s);
                                            }
                                            else
                                            {
                                                AjouteDebug("regardeSiDoitLiberer (bat): oui place pour réserver");
                                                if ((int)t1.TotalMinutes < finalDuration) finalDuration = (int)t1.TotalMinutes;
                                                string s = "Room:" + r.name + ". Plage disponible pour créer un événement de " + finalDuration.ToString() + " mn.";
                                                AjouteDebugCleode(bat.id, s);
                                            }
                                            break;
                                        }
                                    }
                                }
                                // The new booking is only queued on addEv with its duration, and
                                // the room counts as occupied right away.
                                if (mustCreateEvent2)
                                {
                                    AjouteDebug("!!!doitGererReservation must create event, duration=" + finalDuration.ToString());
                                    AjouteDebugCleode(bat.id, "Room:" + r.name + " must create event, duration=" + finalDuration.ToString());
                                    r.change = 1;
                                    r.addEv = new addEventClass();
                                    r.addEv.duree = finalDuration;
                                    b2 = true;
                                }
                            }
                            else
                            {
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLiberer (bat): false");
                                }
                            }
                        }

                        // Occupancy is written to SQL and logged only when it changes, which
                        // avoids a database write on every pass.
                        if (r.occupied != b2)
                        {
                            string s = "libre";
                            if (b2) s = "occupée";
                            AjouteDebugLum("room " + r.name + " state changed to " + s);
                            r.occupied = b2;
                            myTVTHelper.TVT.tvtEVW.RoomUpdateOccupiedSQL(r.id, r.occupied);
                        }
                    }
                    catch(Exception ex)
                    {
                        AjouteDebug("regardeSiDoitLiberer Exception: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Initial or reload refresh of one building's events, with two paths chosen by the booking
        /// element's mode.
        /// </summary>
        public void chercheEvenementsBatimentHead(TVTBookingElt t, Batiment bat, int delay)
        {
            // Modes other than 6 take the calendar path. Mode 6 generates the booking files of
            // each room directly.
            if (t.mode != 6)
            {
                // cas normal
                bool b1 = getBitFromValue(t.Flags1, 9);    // CLEODE flag NV
                // Bit 9 of Flags1 turns notifications off. A null avertirID means nothing to
                // notify, while an empty list accepts IDs.
                if (b1) t.avertirID = null; // pas de message
                else t.avertirID = new List<int>();

                getMeetingJobsV2(t);
                chercheEvenementsBatiment1(t, bat, delay, true);
                refaitEvenementsFloors(t, bat, false);
                
                b1 = getBitFromValue(t.Flags1, 9);    // CLEODE flag NV
                if (b1)
                {
                }
                else
                {
                    // avertiNV is called only when notifications are on and the list is non-empty
                    // after the calls above.
                    if ((t.avertirID != null) && (t.avertirID.Count > 0)) avertiNV(t.avertirID);
                }
            }
            else
            {
                AjouteDebug("chercheEvenementsBatimentHead for TVTools solution " + t.filename);
                // Floors are refreshed only when the building has rooms, because that loop sits
                // inside this check.
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    AjouteDebug("chercheEvenementsBatimentHead ici1");
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        // Rooms with bit 6 of Flags1 set are skipped and logged as disabled.
                        bool b1 = getBitFromValue(bat.Rooms[i].Flags1, 6);    // virtual room flag
                        if (!b1)
                        {
                            bat.Rooms[i].metArgument();                           
                            // lastError is reset to 1900-01-01 before each room's booking file is
                            // generated.
                            bat.Rooms[i].lastError = new DateTime(1900, 1, 1);
                            genereBookingFile(t, bat, bat.Rooms[i], true);
                        }
                        else
                        {
                            AjouteDebug("chercheEvenementsBatimentHead name=" + bat.Rooms[i].name + " disabled!!");
                        }
                    }
                    if (bat.Floors != null && bat.Floors.Count > 0)
                    {
                        AjouteDebug("chercheEvenementsBatimentHead ici2");
                        for (int i = 0; i < bat.Floors.Count; i++)
                        {
                            refaitEvenementsFloorTVTools(t, bat, bat.Floors[i]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Worker body for one building, identified by its indexes in p.TVTBookingElts and
        /// Batiments. mdelay is both the slot in taskStates and the number of seconds to wait
        /// before starting. It runs until another party moves that slot away from 1, then closes
        /// the rooms' connections and sets the slot to 2.
        /// </summary>
        public void chercheEvenementsBatiment(int mi, int mj, int mdelay)
        {
            int i, j , delay;

            i = mi;
            j = mj;
            delay = mdelay;
            try
            {
                // The slot is set to 1 first, so the loop below keeps running until something
                // outside this method changes it.
                taskStates[delay] = 1;
                AjouteDebug("chercheEvenementsBatiment " + i.ToString() +" "+j.ToString()+" "+delay.ToString());


                TVTBookingElt Be = p.TVTBookingElts[i];
                Be.metArgument();
                Batiment bat = Be.Batiments[j];
                bat.metArgument();
                
                // attend que le master ai une chance de passer avant
                Thread.Sleep(delay*1000);

                // The sensor and blink flags are computed before the head refresh, and again after
                // every reload.
                bat.mustCleode = chercheSiDoitTraiterCapteurs(bat);
                bat.mustClign = chercheSiDoitClignotter(bat);
                chercheEvenementsBatimentHead(Be, bat, delay);

                int cpt = 0;
                // Each iteration sleeps about one second, so changing the slot stops the worker
                // within roughly a second plus the time the current calls take.
                while (taskStates[delay] == 1)
                {
                    cpt++;
                    // The counter has to pass 60, so the stats and reload checks run every 61
                    // iterations, about once a minute.
                    if (cpt > 60)       // toutes les minutes
                    {
                        cpt = 0;
                        regardeSiDoitFaireStats(Be, bat);

                        if (regardeSiDoitRechargerBat(Be, bat))
                        {
                            // Mode 2 reloads the building from SQL. An empty or null result keeps
                            // the current building.
                            List<Batiment> l = myTVTHelper.TVT.tvtEVW.getBatimentSQL(bat.id, 2);
                            if (l != null && l.Count > 0)
                            {
                                // The old rooms' connections are closed before the object is
                                // replaced, because only the new object is closed at the end.
                                closeConnections(bat);

                                bat = l[0];
                                // The new object is written back into the shared list, so lookups
                                // such as findBatiment and findCapteur see the reloaded building.
                                Be.Batiments[j] = bat;

                                AjouteDebug("chercheEvenementsBatiment must reload " + bat.name);
                                bat.metArgument();

                                bat.mustCleode = chercheSiDoitTraiterCapteurs(bat);
                                bat.mustClign = chercheSiDoitClignotter(bat);

                                chercheEvenementsBatimentHead(Be, bat, delay);
                            }
                        }
                    }
                    Thread.Sleep(1000);
                  
                    // vérifie si pas une demande de calendrier provenant de plugin piloter ou BDD changée
                    chercheEvenementsBatimentChange(Be, bat, delay);                   
                }

                // Reached only by a normal exit from the loop. After an exception, the catch logs
                // it and the slot is still set to 2 below.
                closeConnections(bat);
                AjouteDebug("chercheEvenementsBatiment END "+ i.ToString() + " " + j.ToString() + " " + delay.ToString());
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenementsBatiment Exception: " + e.Message);
            }

            // A value of 2 marks the worker as finished, on both the normal and the exception
            // path.
            taskStates[delay] = 2;
        }

        /// <summary>
        /// Closes each room's connection. The first exception stops the loop, so later rooms stay
        /// open, and the error is logged.
        /// </summary>
        public void closeConnections(Batiment bat)
        {
            AjouteDebug("closeConnections");
            try
            {
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int k = 0; k < bat.Rooms.Count; k++)
                    {
                        bat.Rooms[k].closeConnection();
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("closeConnections exception=" + e.Message);
            }
            AjouteDebug("closeConnections fin");
        }

        /// <summary>
        /// Sets or clears bit numByte and leaves the other bits unchanged. Example: val 5 (binary
        /// 101) with numByte 2 and bit false gives 1, and with bit true it stays 5.
        /// </summary>
        public int setValueFromBit(int val, int numByte, bool bit)
        {
            int bb = 1 << numByte;

            if ((val & bb) != 0)
            {
                val -= bb;
            }
            if (bit)
            {
                val += bb;
            }
            return val;
        }
        /// <summary>
        /// Tests bit numByte. Example: val 512 with numByte 9 gives true.
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int bb = 1 << numByte;

            if ((val & bb) != 0) return true;
            return false;
        }

        /// <summary>
        /// Copies the confirmed flag from the room's "&lt;id&gt;_confirmed.xml" file onto the
        /// events with the same idEvent. Events without a match keep their current value.
        /// </summary>
        public void gereConfirmations(Room r)
        {
            try
            {
                if (r.tvtr == null || r.tvtr.Count == 0) return;

                // The path is under the misc\booking directory, keyed by room id.
                string filename = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + r.id.ToString() + "_confirmed.xml";
                AjouteDebug("gereConfirmations filename=" + filename);

                // charge les events confirmés du mail
                if (!File.Exists(filename)) return;

                TVTBookingConfirmations confs = new TVTBookingConfirmations();
                // load replaces the instance. A null result is handled by the check below.
                confs = confs.load(filename);
                
                if (confs != null  && confs.Elts != null && confs.Elts.Count > 0)
                {
                    for (int j = 0; j < r.tvtr.Count; j++)
                    {
                        TVTRoomEvent ev = r.tvtr[j];
                        for (int k = 0;  k < confs.Elts.Count; k++)
                        {
                            // Every matching entry is applied, so if an id is listed twice the
                            // last entry wins.
                            if (ev.idEvent == confs.Elts[k].id)
                            {
                                ev.confirmed = confs.Elts[k].confirmed;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                AjouteDebug("gereConfirmations Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Saves the room's events to "&lt;roomId&gt;.xml" when they differ from the file on disk
        /// or when force is set, then always handles the full-events file. The return value comes
        /// only from gereSaveEvents1, so it reports whether the full file was written.
        /// </summary>
        public bool gereSaveEvents(TVTBookingElt Be, Room r, TVTBooking b, TVTBooking b1, bool force, int mode)
        {
            string filename = r.id.ToString() + ".xml";

            try
            {
                b.logo = Be.logo;
                b.flags = Be.flags;
                b.calendarNum = Be.calendarNum;
                string fullFilename = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + filename;
                myTVTHelper.creeTousDirectory(fullFilename);
                bool b2 = true;

                // When force is false, the save is skipped only if an existing file loads and
                // compares equal. A missing file or a null load means the file is saved.
                if (!force)
                {
                    TVTBooking bOld = new TVTBooking();
                    if (!File.Exists(fullFilename))
                    {
                        if (p.modeDebug) AjouteDebug("No old calendar file (1)" + fullFilename);
                    }
                    else
                    {
                        bOld = bOld.load(fullFilename);
                        if (bOld != null)
                        {
                            
                            string diff = "";
                            if (bOld.compare(b, ref diff))
                            {
                                // on fait rien
                                b2 = false;
                            }
                            else
                            {
                                AjouteDebug("pas les mêmes! " + diff);
                            }
                        }
                        else
                        {
                            if(p.modeDebug) AjouteDebug("No old calendar file " + fullFilename);

                        }
                    }
                }
               
                // The element always holds the latest booking, whether or not the file is written.
                Be.b = b;
                if (b2)
                {
                    
                    AjouteDebug("filename= " + filename + " Not same events for room=" + r.name + ". Events count=" + b.TVTRoomEvents.Count.ToString() + " tvt=" + (r.tvtr != null ? r.tvtr.Count.ToString() : "null"));
                    
                    Be.metArgument();
                    AjouteDebug("name2=" + Be.filename + " param1=" + Be.Param1);
                    // The time-zone fields are copied from the element after metArgument and just
                    // before the write.
                    b.timeZone2 = Be.btimezone;
                    b.timeZoneID = Be.btimezoneStd;
                    b.timeZoneIANA = Be.btimezoneIANA;
                    b.write(fullFilename);
                    
                    // Only mode 0 notifies the room and records lastSaved.
                    if (mode == 0)
                    {
                        avertirRoom(Be, r.id);
                        r.lastSaved = DateTime.Now;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereSaveEvents Exception: " + e.Message);
            }
            // Runs even if the block above threw, so the full file is still considered.
            return gereSaveEvents1(Be, b1, filename, force);
        }


        public void getBookingDatasFromTVToolsDatabase(TVTBookingElt Be, TVTBooking b1)
        {
            try
            {
                // Does nothing for a null booking or one without events.
                if (b1 == null || b1.TVTRoomEvents == null || b1.TVTRoomEvents.Count == 0) return;
                
                for (int i=0; i<b1.TVTRoomEvents.Count; i++)
                {
                    TVTRoomEvent ev1 = b1.TVTRoomEvents[i];
                    List<TVTRoomEventBDD> l = myTVTHelper.TVT.tvtEVW.getTVTRoomEventsSQL(0, ev1.idEvent, 2);

                    if (l != null && l.Count>0)
                    {
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getBookingDatasFromTVToolsDatabase Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Same compare-and-write logic as gereSaveEvents, but for the full events in b1 and the
        /// "_full" file. Returns true only when that file is written, and false when b1 is null,
        /// the contents are equal or an exception occurs.
        /// </summary>
        public bool gereSaveEvents1(TVTBookingElt Be, TVTBooking b1, string filename, bool force)
        {
            try
            {
                if (b1 == null) return false;

                b1.logo = Be.logo;
                b1.flags = Be.flags;
                b1.calendarNum = Be.calendarNum;
                // Example: "12.xml" becomes "12_full.xml".
                string filename1 = Path.GetFileNameWithoutExtension(filename) + "_full" + Path.GetExtension(filename);
                string fullFilename = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + filename1;
                myTVTHelper.creeTousDirectory(fullFilename);
                bool b2 = true;

                // The difference text is not logged here, unlike in gereSaveEvents.
                if (!force)
                {
                    TVTBooking b = new TVTBooking();
                    if (!File.Exists(fullFilename))
                    {
                        if (p.modeDebug) AjouteDebug("gereSaveEvents1 : No old calendar file for full events (1)" + fullFilename);
                    }
                    else
                    {
                        b = b.load(fullFilename);
                        if (b != null)
                        {

                            string diff = "";
                            if (b.compare(b1, ref diff))
                            {
                                // on fait rien
                                b2 = false;
                            }
                        }
                        else
                        {
                            if (p.modeDebug) AjouteDebug("gereSaveEvents1: No old calendar file for full events " + fullFilename);

                        }
                    }
                }
                if (b2)
                {
                    AjouteDebug("gereSaveEvents1  :Not same full events. Save calendars events");

                    // Runs before the write, and only when a write happens.
                    getBookingDatasFromTVToolsDatabase(Be, b1);                    
                    Be.metArgument();
                    AjouteDebug("name=" + Be.filename + " param1=" + Be.Param1);
                    b1.timeZone2 = Be.btimezone;
                    b1.timeZoneID = Be.btimezoneStd;
                    b1.timeZoneIANA = Be.btimezoneIANA;
                    b1.write(fullFilename);
                    return true;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereSaveFullEvents Exception: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Appends to a per-building log "Logs_&lt;idBat&gt;.txt". Exceptions are swallowed so that
        /// logging never interrupts the caller.
        /// </summary>
        public void AjouteDebugCleode(int idBat, string mes)
        {
            try
            {
                string filename = myTVTHelper.TVToolsOptionsDir+"\\prive\\dotnet\\TVTBooking\\Cleode\\Logs_" + idBat.ToString() + ".txt";
                myTVTHelper.mySingletonForTVT.log.WriteLine(filename, mes);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends to the shared synchro log. Any failure is ignored.
        /// </summary>
        public void AjouteDebugSynchro(string mes)
        {
            try
            {
                string filename = myTVTHelper.TVToolsOptionsDir+ "\\prive\\dotnet\\TVTBooking\\LogSynchro.txt";
                myTVTHelper.mySingletonForTVT.log.WriteLine(filename, mes);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Both AjouteDebug and AjouteDebug1 forward to the helper's debug log.
        /// </summary>
        public void AjouteDebug(string name)
        {
            myTVTHelper.AjouteDebug(name);
        }

        public void AjouteDebug1(string mes)
        {
            myTVTHelper.AjouteDebug(mes);
        }



        /// <summary>
        /// Starts the Google synchro loop on the task factory and blocks the caller until the task
        /// moves googleSynchroTaskState away from 0. This method never changes it, so if the task
        /// never does, the wait never ends.
        /// </summary>
        public void startGoogleSynchroTask()
        {
            try
            {
                AjouteDebug("startgoogleSynchroTask starting");
                googleSynchroTaskState = 0;
                googleSynchroTaskMustUpdate = 0;
                googleSynchroTask = System.Threading.Tasks.Task.Factory.StartNew(() => geregoogleSynchroTask());
                // Polls every 100 ms. The flag is not read under a lock.
                while (googleSynchroTaskState == 0)
                {
                    Thread.Sleep(100);
                }
                AjouteDebug("startgoogleSynchroTask started");
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("startgoogleSynchroTask exception error:" + ex.Message);

            }
        }
        /// <summary>
        /// Same start-and-wait pattern for the sensor task, using capteurTaskState.
        /// </summary>
        public void startCapteurTask()
        {
            try
            {
                AjouteDebug("startCapteurTask starting");
                capteurTaskState = 0;
                capteurTask = System.Threading.Tasks.Task.Factory.StartNew(() => gereCapteurTask());
                while (capteurTaskState == 0)
                {
                    Thread.Sleep(100);
                }
                AjouteDebug("startCapteurTask started");
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("startCapteurTask exception error:" + ex.Message);

            }
        }


        /// <summary>
        /// Searches all booking elements for the building with batID and returns the first sensor
        /// whose IEEE string matches exactly, or null. Every comparison is logged.
        /// </summary>
        public capteur findCapteur(int batID, string IEEE)
        {
            if (p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
            {
                for (int i = 0; i < p.TVTBookingElts.Count; i++)
                {
                    TVTBookingElt Be = p.TVTBookingElts[i];
                    try
                    {
                        if (Be.Batiments != null && Be.Batiments.Count > 0)
                        {
                            for (int j = 0; j < Be.Batiments.Count; j++)
                            {
                                Batiment bat = Be.Batiments[j];
                                // The search does not stop at the first building with this id, so
                                // a duplicate id in a later element is also searched.
                                if (bat.id != batID) continue;
                                if (bat.capteurs != null && bat.capteurs.Count > 0)
                                {
                                    for (int k = 0; k < bat.capteurs.Count; k++)
                                    {
                                        AjouteDebug("findCapteur compare " + bat.capteurs[k].IEEE + " avec " + IEEE);
                                        // The comparison is an exact, case-sensitive string
                                        // equality.
                                        if (bat.capteurs[k].IEEE == IEEE)
                                        {
                                            AjouteDebug("findCapteur trouvé!");
                                            return bat.capteurs[k];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            AjouteDebug("findCapteur return null!");

            return null;
        }
        /// <summary>
        /// Same building search as findCapteur, but a sensor must match the controller id, the port
        /// and the type all at once.
        /// </summary>
        public capteur findCapteurIPX800(int batID, int ipxId, int numInput, int ctype)
        {
            if (p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
            {
                for (int i = 0; i < p.TVTBookingElts.Count; i++)
                {
                    TVTBookingElt Be = p.TVTBookingElts[i];
                    try
                    {
                        if (Be.Batiments != null && Be.Batiments.Count > 0)
                        {
                            for (int j = 0; j < Be.Batiments.Count; j++)
                            {
                                Batiment bat = Be.Batiments[j];
                                if (bat.id != batID) continue;
                                if (bat.capteurs != null && bat.capteurs.Count > 0)
                                {
                                    for (int k = 0; k < bat.capteurs.Count; k++)
                                    {
                                        if(bat.capteurs[k].ipx800ID == ipxId && bat.capteurs[k].ipx800Port == numInput && bat.capteurs[k].ctype == ctype)
                                        {
                                            return bat.capteurs[k];
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the sensors of the given type attached to room r, or null when none match. It
        /// never returns an empty list.
        /// </summary>
        public List<capteur> findCapteurFromRoom(Batiment bat, Room r, int type)
        {
            List<capteur> res = null;
            try
            {

                if (bat.capteurs != null && bat.capteurs.Count > 0)
                {
                    for (int k = 0; k < bat.capteurs.Count; k++)
                    {
                        if (bat.capteurs[k].roomID == r.id)
                        {
                            if (bat.capteurs[k].ctype == type)
                            {
                                // The list is created on the first match, which is why callers can
                                // test for null instead of checking Count.
                                if(res == null) res = new List<capteur>();
                                res.Add(bat.capteurs[k]);
                            }
                        }
                    }
                }                
            }
            catch {
            }
            // If an exception occurs, the matches found so far are returned.
            return res;
        }

        /// <summary>
        /// Replaces the building's copy of sensor c, matched by id, with a new copy from c.copie().
        /// Only entries of type 0 or 21 are replaced, the same types that chargeCapteurs links to
        /// Room.idCapteur.
        /// </summary>
        public void updateCapteurFromRoom(Batiment bat, capteur c)
        {
            try
            {
                if (bat.capteurs != null && bat.capteurs.Count > 0)
                {
                    for (int k = 0; k < bat.capteurs.Count; k++)
                    {
                        if (bat.capteurs[k].id == c.id)
                        {
                            if (bat.capteurs[k].ctype == 0 || bat.capteurs[k].ctype == 21)
                            {
                                bat.capteurs[k] = c.copie();
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the first building with this id across all booking elements, or null.
        /// </summary>
        public Batiment findBatiment(int batID)
        {
            if (p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
            {
                for (int i = 0; i < p.TVTBookingElts.Count; i++)
                {
                    TVTBookingElt Be = p.TVTBookingElts[i];
                    try
                    {
                        if (Be.Batiments != null && Be.Batiments.Count > 0)
                        {
                            for (int j = 0; j < Be.Batiments.Count; j++)
                            {
                                if (Be.Batiments[j].id == batID) return Be.Batiments[j];
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Reloads the building's sensors from SQL and links them to rooms. Types 0 and 21 set
        /// Room.idCapteur, and types 1 and 22 set Room.idCapteurLum. No linking happens when the
        /// building has no rooms.
        /// </summary>
        public void chargeCapteurs(Batiment bat)
        {
            bat.capteurs = myTVTHelper.TVT.tvtEVW.getCapteursSQL(bat.id, 0);
            if((bat.capteurs != null) && (bat.capteurs.Count > 0) && (bat.Rooms != null) && (bat.Rooms.Count>0))
            {
                for (int i = 0; i < bat.capteurs.Count; i++)
                {
                    capteur cap = bat.capteurs[i];
                    // A roomID of 0 means the sensor is not attached to a room.
                    if ((cap.roomID != 0) && (cap.ctype == 0 || cap.ctype==21))
                    {
                        // Only sensors with bit 1 of Flags set are linked. If several qualify for
                        // one room, the last one in the list wins.
                        bool b = getBitFromValue(cap.Flags, 1);
                        if (b)     // capteur est actif
                        {
                            for (int j = 0; j < bat.Rooms.Count; j++)
                            {
                                Room r = bat.Rooms[j];
                                if (r.id == cap.roomID)
                                {
                                    r.idCapteur = cap.id;
                                    break;
                                }
                            }
                        }
                    }
                    // Light links ignore the active bit. A room's idCapteurLum ends up as the last
                    // matching light.
                    if (cap.ctype == 1 || cap.ctype == 22)
                    {
                        for (int j = 0; j < bat.Rooms.Count; j++)
                        {
                            Room r = bat.Rooms[j];
                            if (r.id == cap.roomID)
                            {
                                r.idCapteurLum = cap.id;
                                break;
                            }
                        }
                    }
                }
            }
        }
    
    /// <summary>
    /// Maps num to a percentage by a fixed table. Values of 32 or more give 100, and values of 20
    /// or less give 0.
    /// </summary>
    public int getPCBattery(int num)
        {
            
            if(num >= 32)
            {
                return 100;
            }
            else if(num <= 20)
            {
                return 0;
            }
            // Values from 21 to 31 follow the table. For example, 27 gives 60 and 21 gives 5. The
            // default case cannot be reached after the range checks above.
            switch (num)
            {
                case 31: return 95;
                case 30: return 90;
                case 29: return 80;
                case 28: return 70;
                case 27: return 60;
                case 26: return 50;
                case 25: return 40;
                case 24: return 30;
                case 23: return 20;
                case 22: return 10;
                case 21: return 5;
                default: return 0;
            }
        }
    }
}
