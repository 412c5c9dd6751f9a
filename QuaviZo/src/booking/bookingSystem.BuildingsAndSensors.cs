/*
 * Runs per-building booking work. chercheEvenementsBatiment is a worker loop for one building: it
 * starts after a staggered delay, reloads the building's events, calls
 * chercheEvenementsBatimentChange every second, and about once a minute runs statistics and may
 * reload the building from the database. Room-level rules read each room's tvtr event list to
 * drive its light (blink before an event ends, switch on at its start) and to release, extend or
 * create reservations; room flags are persisted through telrevexEVW only when they change. Events
 * are saved as two XML files per room, the second carrying a _full suffix, and each is rewritten
 * only when it differs from the stored copy. Helpers find buildings and sensors across
 * p.TELREVEXBookingElts, pack flag bits, and write log lines that swallow their own errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuaviZo.sources;

namespace QuaviZo.booking
{   
    partial class bookingSystem
    {
        /// <summary>
        /// Drives each room's light from its current event. The light blinks when the running event
        /// ends within delaiAvantFinEvenement minutes, and switches on during the event's first 5
        /// minutes. A command goes out only when the computed state differs from r.clign or
        /// r.clign1, so repeated calls in the same state send nothing. The building needs a flagged
        /// entry in IPX800s, or the method returns without touching any room.
        /// </summary>
        public void regardeSiDoitClignotter(QuaviZo.sources.Batiment bat)
        {
            try
            {

                // -1 means no entry in IPX800s has generalClignFL set; the method returns after
                // the scan in that case.
                int ipxid = -1;

                // These defaults apply when generalClignMode is empty, has other than three parts,
                // or a part fails to parse. Each part is parsed on its own, so "3,x,8" sets the
                // first and third values and keeps the middle default of 10.
                int delaiAvantFinEvenement = 5;
                int dureeAllumage = 10;
                int dureeExtinction = 5;

                if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                {
                    string ipxname = "";
                    // The loop stops at the first flagged entry with a non-empty mode string. A
                    // flagged entry with an empty string still records its index, but scanning
                    // goes on, so a later flagged entry can replace it.
                    for (int k = 0; k < bat.IPX800s.Count; k++)
                    {
                        if (bat.IPX800s[k].generalClignFL == true)
                        {
                            
                            ipxname = bat.IPX800s[k].name;
                            ipxid = k;
                            if (bat.IPX800s[k].generalClignMode != "")
                            {
                                // Example: "3,10,5" splits into three parts, giving
                                // delaiAvantFinEvenement=3, dureeAllumage=10 and
                                // dureeExtinction=5. "3,10" has two parts, so all defaults stay.
                                List<string> genClignMode = bat.IPX800s[k].generalClignMode.Split(',').ToList();

                                if (genClignMode.Count == 3)
                                {
                                    try
                                    {
                                        delaiAvantFinEvenement = int.Parse(genClignMode[0]);
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        dureeAllumage = int.Parse(genClignMode[1]);
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        dureeExtinction = int.Parse(genClignMode[2]);
                                    }
                                    catch
                                    {
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
                if (ipxid == -1)
                {
                    return;
                }

                DateTime dt1 = new DateTime(2000, 1, 1);
                DateTime now = DateTime.Now;

                AjouteDebug("regardeSiDoitClignotter delaiAvantFinEvenement=" + delaiAvantFinEvenement + " dureeAllumage=" + dureeAllumage + " dureeExtinction=" + dureeExtinction + " string=" + bat.IPX800s[ipxid].generalClignMode);

                // The fr-FR culture only formats the times written to the debug lines below.
                CultureInfo ci = new CultureInfo("fr-FR");
                
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {

                        // Each room has its own try block, so an exception in one room is logged
                        // and the remaining rooms are still processed.
                        try
                        {

                            QuaviZo.sources.Room r = bat.Rooms[i];
                            bool doitClignotter = false;
                            bool doitAllumer = false;
                            if (r.tvtr != null && r.tvtr.Count > 0)
                            {
                                for (int j = 0; j < r.tvtr.Count; j++)
                                {
                                    QuaviZo.sources.TVTRoomEvent tre = r.tvtr[j];

                                    // Only an event running now counts: its start is at or before
                                    // now and its end is strictly after now. The first such event
                                    // that triggers either case decides, through the break.
                                    if (tre.startTime <= now && tre.endTime > now)
                                    {
                                        // Worked example with delaiAvantFinEvenement=5 and an
                                        // event from 10:00 to 11:00. At 10:56 only 4 minutes
                                        // remain, so the light blinks. At 10:03 the event started
                                        // 3 minutes ago, so the light switches on. At 10:30
                                        // neither holds and the scan moves to the next event.
                                        // Blinking wins because it is tested first.
                                        if (tre.endTime.Subtract(now).TotalMinutes < delaiAvantFinEvenement)
                                        {
                                            doitClignotter = true;
                                            AjouteDebug("!!! doit clignotter pour " + r.name + " start=" + tre.startTime.ToString("yyyy-MM-dd HH:mm:ss", ci) + " end=" + tre.endTime.ToString("yyyy-MM-dd HH:mm:ss", ci));
                                            break;
                                        }
                                        else
                                            if (now.Subtract(tre.startTime).TotalMinutes < 5)
                                        {
                                            doitAllumer = true;
                                            AjouteDebug("!!! doit s'allumer pour " + r.name + " start=" + tre.startTime.ToString("yyyy-MM-dd HH:mm:ss", ci) + " end=" + tre.endTime.ToString("yyyy-MM-dd HH:mm:ss", ci));
                                            break;
                                        }
                                    }
                                }
                            }
                            // The new state is saved via RoomUpdateClignSQL before any command is
                            // sent. r.clign changes even when no sensor is found, so the command
                            // is not retried on the next call.
                            if (r.clign != doitClignotter)
                            {
                                r.clign = doitClignotter;
                                myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateClignSQL(r.id, r.clign);
                                // findCapteurFromRoom returns null, not an empty list, when the
                                // room has no sensor of this type; only the first match is used.
                                List<QuaviZo.sources.capteur> cs = findCapteurFromRoom(bat, r, (int)CAPTEUR_TYPE.IPX_800); //recherche des capteurs de luminosité pour la salle en cours
                                QuaviZo.sources.capteur cc = null;
                                if (cs != null)
                                    cc = cs[0];
                                if (cc == null)
                                {
                                    AjouteDebugLum("room:" + r.name + ". cannot find a lum!");
                                }
                                else
                                {
                                    if (doitClignotter)
                                    {
                                        // The parameter is "ipx800ID,ipx800Port,1" to start
                                        // blinking and ends in 0 to stop. It is sent as command 14
                                        // to the building's domoticServerID.
                                        string param = cc.ipx800ID + "," + cc.ipx800Port + ",1";
                                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 14, param);
                                        AjouteDebugLum("RoomIPX:" + r.name + ". Clign: démarre Clignottement param=" + param);
                                    }
                                    else
                                    {
                                        string param = cc.ipx800ID + "," + cc.ipx800Port + ",0";
                                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 14, param);
                                        AjouteDebugLum("RoomIPX:" + r.name + ". Clign: état normal param=" + param);
                                    }
                                }
                            }

                            // Same pattern as the blink state, but kept in r.clign1, saved with
                            // RoomUpdateClign1SQL, and sent as command 12.
                            if (r.clign1 != doitAllumer)
                            {
                                r.clign1 = doitAllumer;
                                myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateClign1SQL(r.id, r.clign1);
                                List<QuaviZo.sources.capteur> cs = findCapteurFromRoom(bat, r, (int)CAPTEUR_TYPE.IPX_800); //recherche des capteurs de luminosité pour la salle en cours
                                QuaviZo.sources.capteur cc = null;
                                if (cs != null)
                                    cc = cs[0];
                                if (cc == null)
                                {
                                    AjouteDebugLum("room:" + r.name + ". cannot find a lum!");
                                }
                                else
                                {
                                    if (doitAllumer)
                                    {
                                        string param = cc.ipx800ID + "," + cc.ipx800Port + ",1";
                                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                                        AjouteDebugLum("RoomIPX:" + r.name + ". Démarrée-Démarée param=" + param);
                                    }
                                    else
                                    {
                                        string param = cc.ipx800ID + "," + cc.ipx800Port + ",0";
                                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                                        AjouteDebugLum("RoomIPX:" + r.name + ". Démarrée-éteinte param=" + param);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            AjouteDebug("regardeSiDoitClignotter Exception1: " + e.Message);
                        }
                    }
                }

                AjouteDebug("gardeSiDoitClignotter fin");

            }
            catch (Exception e)
            {
                AjouteDebug("regardeSiDoitClignotter Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Recomputes each room's occupancy from its event list and queues booking changes on the
        /// room. A change is one of three: release of the current event (change=1), a 5-minute
        /// extension of an automatic reservation (addEv1), or a new reservation when no event is
        /// current (addEv). r.occupied is written through RoomUpdateOccupiedSQL only when it
        /// changes.
        /// </summary>
        public void regardeSiDoitLiberer(QuaviZo.sources.Batiment bat)
        {
            // dt1 marks an unset start or end time, and events carrying it are skipped by the
            // current-event handling.
            DateTime dt1 = new DateTime(2000, 1, 1);
            DateTime now = DateTime.Now;
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    
                    try
                    {
                        // ifaut stays true while no valid event covers now; only then is creating
                        // a new reservation considered.
                        bool ifaut = true;
                        QuaviZo.sources.Room r = bat.Rooms[i];
                        bool isOccupied = false;
                        if (r.tvtr != null && r.tvtr.Count > 0)
                        {
                            for (int j = 0; j < r.tvtr.Count; j++)
                            {
                                QuaviZo.sources.TVTRoomEvent tre = r.tvtr[j];

                                // isOccupied is set by any event running now, even one skipped
                                // just below for a dt1 time.
                                if (tre.startTime <= now && tre.endTime > now)
                                {
                                    isOccupied = true;
                                }
                                // This break relies on tvtr being ordered by start time: every
                                // event after the first future one is ignored.
                                if (tre.startTime > now)
                                    break;

                                if (tre.endTime == dt1 || tre.startTime == dt1)
                                    continue;
                                // Here the end is inclusive, unlike the occupancy test above, so
                                // an event ending exactly now still counts as current.
                                if (now >= tre.startTime && now <= tre.endTime)
                                {
                                    ifaut = false;
                                    bool enretard = false;
                                    // regardeSiDoitLibererSalle decides on release and reports
                                    // lateness through enretard. A release clears isOccupied and
                                    // flags the room with change=1.
                                    bool doitLiberer = regardeSiDoitLibererSalle(r, bat, tre.startTime, ref enretard);

                                    if (doitLiberer == true)
                                    {
                                        AjouteDebug("regardeSiDoitLiberer (bat): doit libérer room=" + r.name);
                                        r.change = 1;
                                        isOccupied = false;
                                    }
                                    else
                                    {
                                        if(enretard)
                                        {
                                            isOccupied = true;
                                            // Only automatic reservations whose description
                                            // matches this exact text are extended, and only in
                                            // their last 3 minutes while enretard is set.
                                            if (tre.description == "automatic reservation by BraraLin due to sensor activity")
                                            {
                                                DateTime now2 = DateTime.Now;
                                                if (tre.endTime.Subtract(now2).TotalMinutes < 3)
                                                {
                                                    bool faitIt = false;
                                                    int newdur = 5;
                                                    
                                                    // If this is the last event, the extension is always
                                                    // requested. Otherwise the next event needs a real
                                                    // start (not dt1) no earlier than the end of the
                                                    // extension.
                                                    if (j < r.tvtr.Count - 1) //nex evenement assez loin?
                                                    {
                                                        now2 = now2.AddMinutes(-5);
                                                        // Example: the current event ends at 10:30 and
                                                        // newdur=5, so the next event must start at 10:35 or
                                                        // later. A next event at 10:34 blocks the extension,
                                                        // and so does one whose start is dt1.
                                                        if (r.tvtr[j + 1].startTime != dt1 && r.tvtr[j + 1].startTime >= tre.endTime.AddMinutes(newdur))
                                                        {
                                                            faitIt = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        faitIt = true;
                                                    }
                                                    if (faitIt == true)
                                                    {
                                                        AjouteDebug("on peut rallonger1");
                                                        AjouteDebugCleode(bat.id, "Room:" + r.name + ". Etend l'événement en cours de " + newdur + " mn.");

                                                        // The extension is only queued on the room: addEv1
                                                        // carries the event ID and the extra minutes, and
                                                        // change=1 marks the room.
                                                        r.change = 1;
                                                        r.addEv1 = new QuaviZo.sources.addEventClass();
                                                        r.addEv1.duree = newdur;
                                                        r.addEv1.ID = tre.idEvent;
                                                    }
                                                }

                                            }

                                        }
                                    }
                                }
                            }
                        }
                        if (ifaut == true)
                        {
                            bool enretard = false;
                            // regardeSiDoitReserverSalle is asked with 1900-01-01 as its date
                            // argument; its enretard result is not read here.
                            if (regardeSiDoitReserverSalle(r, bat, new DateTime(1900, 1, 1), ref enretard) == true)
                            {
                                bool faut1 = true;

                                // idDebug selects one room whose decisions are also written to the
                                // building's log.
                                if (r.id == idDebug)
                                {
                                    AjouteDebugCleode(bat.id, "regardeSiDoitLiberer (bat): doit réserver room=" + r.name);
                                }


                                AjouteDebug("regardeSiDoitLiberer (bat): doit réserver room=" + r.name);
                                // A configured duration below 2 minutes is replaced by 15 on the
                                // building itself, so the corrected value stays for later rooms
                                // and later calls.
                                if (bat.cleodeEventDuration1 < 2)
                                    bat.cleodeEventDuration1 = 15;
                                int dureeReserv=bat.cleodeEventDuration1;
                                if (r.tvtr != null && r.tvtr.Count > 0)
                                {
                                    // Only the first event starting at or after now matters.
                                    // Example with a 15-minute duration: a next event 40 minutes
                                    // away allows a 15-minute reservation, while one 10 minutes
                                    // away blocks it. With no future event, the full duration is
                                    // used.
                                    for (int j = 0; j < r.tvtr.Count; j++)
                                    {
                                        QuaviZo.sources.TVTRoomEvent tre = r.tvtr[j];
                                        if (tre.startTime >= now)
                                        {
                                            TimeSpan ts1 = tre.startTime.Subtract(now);
                                            if (ts1.TotalMinutes < bat.cleodeEventDuration1)
                                            {
                                                faut1 = false;
                                                AjouteDebug("regardeSiDoitLiberer (bat): pas de place pour réserver");
                                                AjouteDebugCleode(bat.id, "Room:" + r.name + ". Pas de plage disponible pour créer un événement de "+bat.cleodeEventDuration1+" mn.");
                                            }
                                            else
                                            {
                                                AjouteDebug("regardeSiDoitLiberer (bat): oui place pour réserver");
                                                if ((int)(ts1.TotalMinutes) < dureeReserv)
                                                {
                                                    dureeReserv = (int)ts1.TotalMinutes;
                                                }
                                                AjouteDebugCleode(bat.id, "Room:" + r.name + ". Plage disponible pour créer un événement de " + dureeReserv + " mn.");
                                            }
                                            break;
                                        }
                                    }
                                }
                            
                                // The reservation is queued in r.addEv with change=1, and the room
                                // counts as occupied at once.
                                if (faut1 == true)
                                {
                                    AjouteDebug("!!!doitGererReservation must create event, duration="+dureeReserv);
                                    AjouteDebugCleode(bat.id, "Room:" + r.name+" must create event, duration="+ dureeReserv);
                                    r.change = 1;
                                    r.addEv = new QuaviZo.sources.addEventClass();
                                    r.addEv.duree = dureeReserv;
                                                                
                                    isOccupied = true;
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
                        // Occupancy is persisted only on change, so a room whose state did not
                        // move costs no database write.
                        if (r.occupied != isOccupied)
                        {
                            string v = "libre";
                            if (isOccupied)
                                v = "occupée";
                            AjouteDebugLum("room " + r.name + " state changed to " + v);
                            r.occupied = isOccupied;
                            myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateOccupiedSQL(r.id, r.occupied);
                        }

                    }
                    catch (Exception e)
                    {
                        AjouteDebug("regardeSiDoitLiberer Exception: " + e.Message);
                    }

                }

                
            }

        }

        /// <summary>
        /// Reloads a building's events. For any mode other than 6, it fetches meeting jobs, looks
        /// up building events and rebuilds floor events. It then notifies the IDs gathered in
        /// avertirID, unless bit 9 of t.Flags1 disables mail. For mode 6, it regenerates a booking
        /// file for every room whose Flags1 bit 6 is clear, then rebuilds each floor's events.
        /// </summary>
        public void chercheEvenementsBatimentHead(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, int delay)
        {
            if (t.mode != 6)
            {
                // avertirID is null when mail is disabled and a fresh empty list otherwise, so it
                // starts empty on every reload.
                bool b = getBitFromValue(t.Flags1, 9);      //don't send mail
                if (b == true)
                {
                    t.avertirID = null;
                }
                else
                {
                    t.avertirID = new List<int>();
                }

                getMeetingJobsV2(t);

                chercheEvenementsBatiment1(t, bat, delay, true);

                refaitEvenementsFloors(t, bat, false); //pour mettre à jour evenements sur floors
                // The bit is read again after the calls above, so a change to t.Flags1 made during
                // them is honoured.
                b = getBitFromValue(t.Flags1, 9);      //don't send mail

                if (b == true)
                {
                    //ne pas envoyer les mails
                }
                else
                {
                    // avertiNV runs only when at least one ID was collected.
                    if (t.avertirID != null && t.avertirID.Count > 0)
                        avertiNV(t.avertirID);
                }
            }
            else //for a BraraLin solution
            {
                AjouteDebug("chercheEvenementsBatimentHead for BraraLin solution " + t.filename);

                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    AjouteDebug("chercheEvenementsBatimentHead ici1");
                    for (int k = 0; k < bat.Rooms.Count; k++)
                    {
                        bool b = getBitFromValue(bat.Rooms[k].Flags1, 6); //l'origine est dans une salle désactivée
                        if (b == false) //l'origine est dans une salle activée
                        {
                            // lastError is reset to 1900-01-01 before each room's booking file is
                            // regenerated.
                            bat.Rooms[k].metArgument();
                            bat.Rooms[k].lastError = new DateTime(1900, 1, 1);
                            genereBookingFile(t, bat, bat.Rooms[k], true);
                        }
                        else
                        {
                            AjouteDebug("chercheEvenementsBatimentHead name=" + bat.Rooms[k].name + " disabled!!");
                        }
                    }

                    // Floors are rebuilt only inside the branch where the building has rooms.
                    if (bat.Floors != null && bat.Floors.Count > 0)
                    {
                        AjouteDebug("chercheEvenementsBatimentHead ici2");
                        for (int k = 0; k < bat.Floors.Count; k++)
                        {
                            refaitEvenementsFloorTVTools(t, bat, bat.Floors[k]); //pour mettre à jour evenements sur floors
                        }
                    }
                }


            }
        }
        
        /// <summary>
        /// Worker loop for p.TELREVEXBookingElts[mi].Batiments[mj]. mdelay is both a start delay in
        /// seconds and this worker's slot in taskStates, so each worker needs its own delay value.
        /// The slot reads 1 while running and 2 once ended.
        /// </summary>
        public void chercheEvenementsBatiment(int mi, int mj, int mdelay)
        {

            // i and j are read once at start. The building object at t.Batiments[j] may be swapped
            // on reload, but its position stays fixed.
            int i = mi;
            int j = mj;
            int delay = mdelay;

            try
            {
                // Setting the slot to IS_RUNNING here keeps the loop below alive. Setting it to
                // any other value stops this worker after its current pass.
                taskStates[delay] = (int)BOOKINGSYSTEMTASK.IS_RUNNING;
                AjouteDebug("chercheEvenementsBatiment " + i + " " + j + " " + delay);
                QuaviZo.sources.TVTBookingElt t = p.TELREVEXBookingElts[i];
                t.metArgument();
                QuaviZo.sources.Batiment bat = t.Batiments[j];
                bat.metArgument();
                // Sleeping delay seconds staggers the workers. Example: slot 3 waits 3 seconds
                // before its first reload.
                Thread.Sleep(delay * 1000);
                // mustCleode and mustClign are computed here and again after each reload, never in
                // between.
                bat.mustCleode = chercheSiDoitTraiterCapteurs(bat);
                bat.mustClign = chercheSiDoitClignotter(bat);

                chercheEvenementsBatimentHead(t, bat, delay);


                int iter = 0;
                //loop until we must stop
                while (taskStates[delay] == (int)BOOKINGSYSTEMTASK.IS_RUNNING)
                {
                    iter++;
                    // iter counts one-second passes and resets when it reaches 61. Statistics and
                    // the reload check therefore run about every 61 seconds, plus the time spent
                    // in each pass.
                    if (iter > 60)
                    {
                        iter = 0;
                        //statistics
                        regardeSiDoitFaireStats(t, bat);

                        if (regardeSiDoitRechargerBat(t, bat))
                        {
                            // On reload, the old rooms' connections are closed first. The fresh
                            // building then replaces the old one in t.Batiments[j], so lookups
                            // such as findBatiment and findCapteur reach the new object and its
                            // rooms.
                            List<Batiment> batl = myTELREVEXHelper.TELREVEX.telrevexEVW.getBatimentSQL(bat.id, 2);
                            if (batl != null && batl.Count > 0)
                            {
                                closeConnections(bat);
                                bat = batl[0];
                                t.Batiments[j] = bat;
                                AjouteDebug("chercheEvenementsBatiment must reload " + bat.name);

                                bat.metArgument();
                                bat.mustCleode = chercheSiDoitTraiterCapteurs(bat);
                                bat.mustClign = chercheSiDoitClignotter(bat);
                                chercheEvenementsBatimentHead(t, bat, delay);

                            }
                        }
                    }

                    Thread.Sleep(1000);

                    // chercheEvenementsBatimentChange runs after every one-second sleep, whether
                    // or not the minute tasks ran.
                    chercheEvenementsBatimentChange(t, bat, delay);

                }

                // Reached when the slot leaves IS_RUNNING; room connections are closed before the
                // end is logged.
                closeConnections(bat);

                AjouteDebug("chercheEvenementsBatiment END " + i + " " + j + " " + delay);
            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsBatiment Exception: " + ex.Message);
            }
            // This line sits outside the try block, so the slot ends as IS_FINISHED whether the
            // loop stopped normally or an exception ended it.
            taskStates[delay] = (int)BOOKINGSYSTEMTASK.IS_FINISHED;
        }

        /// <summary>
        /// Closes each room's connection. The try wraps the whole loop, so an exception in one room
        /// leaves the rooms after it unclosed and is only logged.
        /// </summary>
        public void closeConnections(QuaviZo.sources.Batiment bat)
        {
            AjouteDebug("closeConnections");
            try
            {
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int j = 0; j < bat.Rooms.Count; j++)
                    {
                        bat.Rooms[j].closeConnection();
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
        /// Returns val with bit number numByte forced to bit: the bit is cleared if set, then added
        /// back when bit is true. Example: val=5 (binary 101), numByte=2, bit=false gives 1. val=5,
        /// numByte=1, bit=true gives 7. numByte is a bit index, not a byte index.
        /// </summary>
        public int setValueFromBit(int val, int numByte, bool bit)
        {
            int booleanBit = 1 << numByte; //powfer 2 
            if ((val & booleanBit) != 0) //already set 
            {
                val -= (booleanBit);
            }
            if (bit)
            {
                val += (booleanBit);
            }
            return val;
        }

        /// <summary>
        /// Tests bit number numByte of val. Example: getBitFromValue(512, 9) is true because 512
        /// has bit 9 set, and getBitFromValue(512, 8) is false.
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int booleanBit = 1 << numByte; //powfer 2 
            if ((val & booleanBit) != 0) //  et logique
                return true;
            else
                return false;
        }



        /// <summary>
        /// Copies confirmation states from {room id}_confirmed.xml in the booking directory onto
        /// the room's events, matching on idEvent. It does nothing when the room has no events, the
        /// file is missing, or the file loads with no elements. If several entries share an id, the
        /// last one wins.
        /// </summary>
        public void gereConfirmations(QuaviZo.sources.Room r)
        {
            try
            {

                if (r.tvtr == null || r.tvtr.Count == 0)
                    return;

                string fname = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking\\" + r.id + "_confirmed.xml";

                AjouteDebug("gereConfirmations filename=" + fname);

                if (!File.Exists(fname))
                    return;

                QuaviZo.sources.TVTBookingConfirmations b1 = new QuaviZo.sources.TVTBookingConfirmations();
                b1 = b1.load(fname);
                if (b1 != null && b1.Elts != null && b1.Elts.Count > 0)
                {
                    for (int j = 0; j < r.tvtr.Count; j++)
                    {

                        QuaviZo.sources.TVTRoomEvent trt = r.tvtr[j];
                        for (int i = 0; i < b1.Elts.Count; i++)
                        {
                            if (trt.idEvent == b1.Elts[i].id)
                            {
                                trt.confirmed = b1.Elts[i].confirmed;
                            }
                        }
                    }
                }
            }

            catch (Exception e)
            {
                AjouteDebug("gereConfirmations Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the room's event list b to {room id}.xml in the booking directory. It then always
        /// hands b1 to gereSaveEvents1 for the _full file and returns that result, so the return
        /// value only says whether the full file was rewritten. The first write is skipped when
        /// force is false and the stored file compares equal to b.
        /// </summary>
        public bool gereSaveEvents(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Room r, QuaviZo.sources.TVTBooking b, QuaviZo.sources.TVTBooking b1, bool force, int mode)
        {
            string fname = r.id + ".xml";

            try
            {

                b.logo = Be.logo;
                b.flags = Be.flags;
                b.calendarNum = Be.calendarNum;

                string ffname = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking\\" + fname;

                myTELREVEXHelper.creeTousDirectory(ffname);
                // different starts true, so a missing file, a failed load or force=true all lead
                // to a write.
                bool different = true;
                if (force == false) //not mode force
                {
                    QuaviZo.sources.TVTBooking b1old = new QuaviZo.sources.TVTBooking();
                    if (!File.Exists(ffname))
                    {
                        if (p.modeDebug) AjouteDebug("No old calendar file (1)" + ffname);
                    }
                    else
                    {
                        b1old = b1old.load(ffname);
                        if (b1old != null)
                        {
                            string erreur = "";
                            if (b1old.compare(b, ref erreur))
                            {
                                different = false;
                            }
                            else
                            {
                                AjouteDebug("pas les mêmes! " + erreur);
                            }
                        }
                        else
                        {
                            if (p.modeDebug) AjouteDebug("No old calendar file " + ffname);
                        }
                    }
                }

                // Be.b is set to the new list whether or not the file is written.
                Be.b = b;
                if (different)
                {
                    AjouteDebug("filename= " + fname + " Not same events for room=" + r.name + ". Events count=" + b.TELREVEXRoomEvents.Count + " telrevex=" + r.tvtr.Count);
                    Be.metArgument();
                    AjouteDebug("name2=" + Be.filename + " param1=" + Be.Param1);


                    // Time zone fields are copied from Be just before writing, after metArgument
                    // has run.
                    b.timeZone2 = Be.btimezone;
                    b.timeZoneID = Be.btimezoneStd;
                    b.timeZoneIANA = Be.btimezoneIANA;
                    b.write(ffname);

                    // Only mode 0 notifies the room and stamps lastSaved, and only when the file
                    // was actually rewritten.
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

            // Runs even after an exception above, since it is outside the try block.
            return gereSaveEvents1(Be, b1, fname, force);

        }

        /// <summary>
        /// Queries the database for each event of b1 by idEvent; returns at once when b1 is null or
        /// holds no events.
        /// </summary>
        public void getBookingDatasFromBraraLinDatabase(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.TVTBooking b1)
        {
            try
            {

                if (b1 == null || b1.TELREVEXRoomEvents == null || b1.TELREVEXRoomEvents.Count == 0)
                    return;

                for (int i = 0; i < b1.TELREVEXRoomEvents.Count; i++)
                {

                    QuaviZo.sources.TVTRoomEvent tre = b1.TELREVEXRoomEvents[i];
                    List<QuaviZo.sources.TVTRoomEventBDD> elts = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomEventsSQL(0, tre.idEvent, 2);
                }
            }

            catch (Exception e)
            {
                AjouteDebug("getBookingDatasFromBraraLinDatabase Exception: " + e.Message);
            }

        }


        /// <summary>
        /// Writes b1 to a file named after filename with _full added before the extension, so
        /// 12.xml becomes 12_full.xml. Returns true only when the file was written. It returns
        /// false when b1 is null, when the stored copy compares equal, or when an exception occurs.
        /// </summary>
        public bool gereSaveEvents1(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.TVTBooking b1, string filename, bool force)
        {

            try
            {

                if (b1 == null)
                    return false;

                b1.logo = Be.logo;
                b1.flags = Be.flags;
                b1.calendarNum = Be.calendarNum;

                // GetFileNameWithoutExtension and GetExtension split the name, so any directory
                // part of filename is dropped and the file always lands in the booking directory.
                string fname = Path.GetFileNameWithoutExtension(filename) + "_full" + Path.GetExtension(filename); ;

                string ffname = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking\\" + fname;

                myTELREVEXHelper.creeTousDirectory(ffname);
                bool different = true;
                if (force == false) //not mode force
                {
                    QuaviZo.sources.TVTBooking b1old = new QuaviZo.sources.TVTBooking();
                    if (!File.Exists(ffname))
                    {
                        if (p.modeDebug) AjouteDebug("gereSaveEvents1 : No old calendar file for full events (1)" + ffname);
                    }
                    else
                    {
                        b1old = b1old.load(ffname);
                        if (b1old != null)
                        {
                            string erreur = "";
                            if (b1old.compare(b1, ref erreur))
                            {
                                different = false;
                            }
                        }
                        else
                        {
                            if (p.modeDebug) AjouteDebug("gereSaveEvents1: No old calendar file for full events " + ffname);
                        }
                    }
                }


                if (different)
                {
                    AjouteDebug("gereSaveEvents1  :Not same full events. Save calendars events");

                    // The database lookups for the events run only when a write is due, and before
                    // the file is written.
                    getBookingDatasFromBraraLinDatabase(Be, b1);
                    Be.metArgument();
                    AjouteDebug("name=" + Be.filename + " param1=" + Be.Param1);

                    b1.timeZone2 = Be.btimezone;
                    b1.timeZoneID = Be.btimezoneStd;
                    b1.timeZoneIANA = Be.btimezoneIANA;
                    b1.write(ffname);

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
        /// Appends mes to a per-building log file named Logs_{idBat}.txt. Any exception is
        /// swallowed, so logging never interrupts the caller.
        /// </summary>
        public void AjouteDebugCleode(int idBat, String mes)

        {
            try
            {
                string fname = myTELREVEXHelper.BraraLinOptionsDir + "\\prive\\dotnet\\TELREVEXBooking\\Cleode\\Logs_" + idBat + ".txt";
                myTELREVEXHelper.mySingletonForTELREVEX.log.WriteLine(fname, mes);
            }
            catch
            {

            }

        }
        /// <summary>
        /// Same as AjouteDebugCleode, but writes to a single synchronisation log file shared by all
        /// buildings.
        /// </summary>
        public void AjouteDebugSynchro(string mes)

        {
            try
            {
                string fname = myTELREVEXHelper.BraraLinOptionsDir + "\\prive\\dotnet\\TELREVEXBooking\\LogSynchro.txt";

                myTELREVEXHelper.mySingletonForTELREVEX.log.WriteLine(fname, mes);
            }
            catch
            {

            }
        }
        public void AjouteDebug(String name)
        {
            myTELREVEXHelper.AjouteDebug(name);
        }
        public void AjouteDebug1(String mes)

        {
            myTELREVEXHelper.AjouteDebug(mes);
        }

        /// <summary>
        /// Resets both state fields to 0, starts geregoogleSynchroTask, then polls every 100 ms
        /// until that task moves googleSynchroTaskState off 0. The call does not return before that
        /// change.
        /// </summary>
        public void startGoogleSynchroTask()
        {
            try
            {
                AjouteDebug("startgoogleSynchroTask starting");
                googleSynchroTaskState = 0;
                googleSynchroTaskMustUpdate = 0;
                googleSynchroTask = Task.Factory.StartNew(() => geregoogleSynchroTask());
                while (googleSynchroTaskState == 0)
                {
                    Thread.Sleep(100);
                }

                AjouteDebug("startgoogleSynchroTask started");
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("startgoogleSynchroTask exception error:" + e.Message);
            }


        }

        /// <summary>
        /// Same handshake as startGoogleSynchroTask: waits in 100 ms steps until gereCapteurTask
        /// moves capteurTaskState off 0.
        /// </summary>
        public void startCapteurTask()
        {
            try
            {
                AjouteDebug("startCapteurTask starting");
                capteurTaskState = 0;
                capteurTask = Task.Factory.StartNew(() => gereCapteurTask());
                while (capteurTaskState == 0)
                {
                    Thread.Sleep(100);
                }

                AjouteDebug("startCapteurTask started");
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("startCapteurTask exception error:" + e.Message);
            }


        }

        /// <summary>
        /// Searches every booking element and building for the building with batID, then returns
        /// its first sensor whose IEEE equals the given string, using an ordinal, case-sensitive
        /// comparison. Every comparison is logged. Returns null when nothing matches; an exception
        /// inside one booking element skips to the next.
        /// </summary>
        public QuaviZo.sources.capteur findCapteur(int batID, string IEEE)
        {
            if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count != 0)
            {
                for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                {
                    QuaviZo.sources.TVTBookingElt t = p.TELREVEXBookingElts[k];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (int j = 0; j < t.Batiments.Count; j++)
                            {
                                QuaviZo.sources.Batiment bat = t.Batiments[j];
                                if (bat.id == batID)
                                {
                                    if (bat.capteurs != null && bat.capteurs.Count > 0)
                                    {
                                        for (int i = 0; i < bat.capteurs.Count; i++)
                                        {
                                            AjouteDebug("findCapteur compare " + bat.capteurs[i].IEEE + " avec " + IEEE);
                                            if (bat.capteurs[i].IEEE == IEEE)
                                            {
                                                AjouteDebug("findCapteur trouvé!");
                                                return bat.capteurs[i];
                                            }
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
        /// Like findCapteur, but a sensor matches only when ipx800ID, ipx800Port and ctype all
        /// agree. Returns the first match or null, without logging.
        /// </summary>
        public QuaviZo.sources.capteur findCapteurIPX800(int batID, int ipxId, int numInput, int ctype)
        {
            if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count != 0)
            {
                for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                {
                    QuaviZo.sources.TVTBookingElt t = p.TELREVEXBookingElts[k];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (int j = 0; j < t.Batiments.Count; j++)
                            {
                                QuaviZo.sources.Batiment bat = t.Batiments[j];
                                if (bat.id == batID)
                                {
                                    if (bat.capteurs != null && bat.capteurs.Count > 0)
                                    {
                                        for (int i = 0; i < bat.capteurs.Count; i++)
                                        {
                                            if (bat.capteurs[i].ipx800ID == ipxId && bat.capteurs[i].ipx800Port == numInput && bat.capteurs[i].ctype == ctype)
                                            {
                                                return bat.capteurs[i];
                                            }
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
        /// Returns every sensor of the building whose roomID equals r.id and whose ctype equals
        /// type, in list order. It returns null instead of an empty list when none match or an
        /// exception occurs, so callers must test for null.
        /// </summary>
        public List<QuaviZo.sources.capteur> findCapteurFromRoom(QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, int type)
        {
            List<QuaviZo.sources.capteur> ret = null;
            try
            {
                if (bat.capteurs != null && bat.capteurs.Count > 0)
                {
                    for (int i = 0; i < bat.capteurs.Count; i++)
                    {
                        if (bat.capteurs[i].roomID == r.id)
                        {
                            if (bat.capteurs[i].ctype == type)
                            {
                                if (ret == null)
                                    ret = new List<QuaviZo.sources.capteur>();
                                ret.Add(bat.capteurs[i]);
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return ret;
        }

        /// <summary>
        /// Replaces each stored sensor that has c's id with c.copie(), but only where the stored
        /// sensor's ctype is 0 or 21; sensors of other types stay as they are.
        /// </summary>
        public void updateCapteurFromRoom(QuaviZo.sources.Batiment bat, QuaviZo.sources.capteur c)
        {
            try
            {
                if (bat.capteurs != null && bat.capteurs.Count > 0)
                {
                    for (int i = 0; i < bat.capteurs.Count; i++)
                    {
                        if (bat.capteurs[i].id == c.id)
                        {
                            if (bat.capteurs[i].ctype == 0 || bat.capteurs[i].ctype == 21)
                                bat.capteurs[i] = c.copie();
                        }
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Returns the first building with batID across all booking elements, or null. An exception
        /// in one element moves the search on to the next.
        /// </summary>
        public QuaviZo.sources.Batiment findBatiment(int batID)
        {
            if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count != 0)
            {
                for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                {
                    QuaviZo.sources.TVTBookingElt t = p.TELREVEXBookingElts[k];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (int j = 0; j < t.Batiments.Count; j++)
                            {
                                if (t.Batiments[j].id == batID)
                                    return t.Batiments[j];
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
        /// Reloads the building's sensors from the database and links them to rooms. Sensors with
        /// ctype 0 or 21, a non-zero roomID and Flags bit 1 set fill r.idCapteur. Sensors with
        /// ctype 1 or IPX_800 fill r.idCapteurLum. When several sensors fit one room, the last in
        /// the list wins. Links are only set, never cleared, so a room with no match keeps its
        /// earlier value.
        /// </summary>
        public void chargeCapteurs(QuaviZo.sources.Batiment bat)
        {
            bat.capteurs = myTELREVEXHelper.TELREVEX.telrevexEVW.getCapteursSQL(bat.id, 0);
            if (bat.capteurs != null && bat.capteurs.Count > 0 && bat.Rooms != null && bat.Rooms.Count>0)
            {
                for (int k = 0; k < bat.capteurs.Count; k++)
                {
                    QuaviZo.sources.capteur c = bat.capteurs[k];
                    if (c.roomID != 0 && (c.ctype==0 || c.ctype==21))
                    {
                        bool Valid = getBitFromValue(c.Flags, 1);
                        if (Valid)
                        {
                            for (int j = 0; j < bat.Rooms.Count; j++)
                            {
                                QuaviZo.sources.Room r = bat.Rooms[j];
                                if (r.id == c.roomID)
                                {
                                    r.idCapteur = c.id;
                                    break;
                                }
                            }
                        }
                    }

                    // These types are linked without a Flags check and without the non-zero roomID
                    // test used above.
                    if (c.ctype == 1 || c.ctype == (int)CAPTEUR_TYPE.IPX_800)
                    {
                        for (int j = 0; j < bat.Rooms.Count; j++)
                        {
                            QuaviZo.sources.Room r = bat.Rooms[j];
                            if (r.id == c.roomID)
                            {
                                r.idCapteurLum = c.id;
                                break;
                            }
                        }
                    }


                }

            }

        }

        /// <summary>
        /// Maps num to a percentage: 32 and above gives 100, and 20 and below gives 0. Values from
        /// 21 to 31 follow the table, so 27 gives 60 and 22 gives 10.
        /// </summary>
        public int getPCBattery(int num)
        {
            if (num >= 32)
                return 100;
            if (num <= 20)
                return 0;
            switch (num)
            {
                case 31:
                    return 95;
                case 30:
                    return 90;
                case 29:
                    return 80;
                case 28:
                    return 70;
                case 27:
                    return 60;
                case 26:
                    return 50;
                case 25:
                    return 40;
                case 24:
                    return 30;
                case 23:
                    return 20;
                case 22:
                    return 10;
                case 21:
                    return 5;
            }

            return 0;
        }


    }


}
