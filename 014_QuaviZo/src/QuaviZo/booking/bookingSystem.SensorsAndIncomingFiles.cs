/*
 * Part of bookingSystem that writes per-room booking files and handles incoming sensor and
 * calendar notifications. Room event lists are written to XML under the booking directory only
 * when they differ from the stored copy, and a second "_full" file is handled the same way; a
 * per-room confirmation file, when present, sets the confirmed flag on matching events. Sensor
 * reports arrive either as comma-separated text records joined by '!' or as IPX800 bit masks. Both
 * paths lock the Batiment, reload its capteurs from the database and record changes through
 * telrevexEVW.gereCapteurCommande. Google notifications either queue a Drive directory ID for the
 * synchro task or mark matching rooms for rereading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviZo.sources;
using QuaviZo.Helper;
using System.IO;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        //est-ce que l'on a des confirmations sur une room?
        public void gereConfirmations(Room r)
        {
            try
            {
                // With no events on the room there is nothing to confirm, so the confirmation file
                // is not even looked for.
                if (r.tvtr == null || r.tvtr.Count == 0) return;
                // Path is BraraLinDir\misc\booking\{roomId}_confirmed.xml; for room id 7 that is
                // ...\misc\booking\7_confirmed.xml.
                string confirmationfullfilename = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking\\" + r.id.ToString() + "_confirmed.xml";
                AjouteDebug("gereConfirmations filename=" + confirmationfullfilename);
                // A missing file leaves every event's confirmed flag as it was; it is not reset to
                // false.
                if (File.Exists(confirmationfullfilename) == false) return;
                TELREVEXBookingConfirmations confirmations = new TELREVEXBookingConfirmations();
                confirmations = confirmations.load(confirmationfullfilename);
                // load can yield null or an empty list; in both cases no event is touched.
                if (confirmations != null && confirmations.Elts != null && confirmations.Elts.Count > 0)
                {
                    // Every event is compared with every confirmation entry. If two entries share
                    // an id, the later one in the list wins. For example, entries (id 5, true)
                    // then (id 5, false) leave event 5 unconfirmed.
                    for (int i = 0; i < r.tvtr.Count; i++)
                    {
                        TELREVEXRoomEvent tvtre = r.tvtr[i];
                        for (int j = 0; j < confirmations.Elts.Count; j++)
                        {
                            if (tvtre.idEvent == confirmations.Elts[j].id)
                            {
                                tvtre.confirmed = confirmations.Elts[j].confirmed;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure is only logged. Events updated before the exception keep their new
                // flags.
                AjouteDebug("gereConfirmations Exception: " + ex.Message);
            }
        }

        //une room a changé, on sauvegarde fichier et avertit si besoin
        //b est simple, b1 est complet
        public void gereSaveEvents(TELREVEXBookingElt Be, Room r, TELREVEXBooking b, TELREVEXBooking b1, bool force, int mode)
        {
            // The short name "{roomId}.xml" is also handed to gereSaveEvents1, which derives the
            // "_full" file name from it.
            string shortfilenametosave = r.id.ToString() + ".xml";
            try
            {
                //on met les flags à jour
                b.logo = Be.logo;
                // logo, flags and calendarNum are copied from the element before the comparison.
                // The object that is compared and written therefore carries the element's current
                // values.
                b.flags = Be.flags;
                b.calendarNum = Be.calendarNum;

                //on lit l'ancien fichier
                string toutletempsfilename = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking\\" + shortfilenametosave;
                //on crée directory si besoin
                myTELREVEXHelper.creeTousDirectory(toutletempsfilename);

                // A write happens when force is true, when no old file exists, or when the old
                // file cannot be loaded. Only a successful compare that returns true suppresses
                // it.
                bool saveAlways = true;
                if (force == false)
                {
                    TELREVEXBooking oldCalendar = new TELREVEXBooking();
                    if (File.Exists(toutletempsfilename) == false)
                    {
                        if(p.modeDebug) AjouteDebug("No old calendar file (1)" + toutletempsfilename);
                    }
                    else
                    {
                        // The loaded object replaces the empty instance. A null result is treated
                        // the same as a missing file.
                        oldCalendar = oldCalendar.load(toutletempsfilename);
                        if (oldCalendar != null)
                        {
                            //on compare
                            string er = "";
                            // compare fills er with a description of the difference, which is
                            // logged only in the not-equal case.
                            if (oldCalendar.compare(b, ref er) == true)
                            {
                                saveAlways = false;
                            }
                            else
                            {
                                AjouteDebug("pas les mêmes! " + er);
                            }
                        }
                        else
                        {
                            if (p.modeDebug) AjouteDebug("No old calendar file " + toutletempsfilename);
                        }
                    }
                }


                // The element is pointed at the new booking object whether or not it is written to
                // disk.
                Be.b = b;

                if (saveAlways == true)
                {
                    // The logged telrevex count is "0" when the room has no event list, so the
                    // message is built even for rooms without events.
                    AjouteDebug("filename= " + shortfilenametosave + " Not same events for room=" + r.name + ". Events count=" + b.TELREVEXRoomEvents.Count.ToString() + " telrevex=" + (r.tvtr == null ? "0" : r.tvtr.Count.ToString()));
                    //on sauvegarde le nouveau
                    b.write(toutletempsfilename);


                    // Only mode 0 notifies screens and stamps lastSaved; any other mode writes the
                    // file silently.
                    if (mode == 0)
                    {
                        //on avertit s'il y a des écrans
                        avertirRoom(Be, r.id);

                        // lastSaved changes only on an actual write in mode 0, not when the
                        // content was unchanged.
                        r.lastSaved = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here is logged, but the full-events file below is still processed
                // because that call sits outside the try.
                AjouteDebug("gereSaveEvents Exception: " + ex.Message);
            }

            //on fait le calendrier aussi du booking
            gereSaveEvents1(Be, b1, shortfilenametosave, force);
        }

        //une room a changé, on sauvegarde fichier et avertit si besoin pour fichier aussi avec tous les events
        //b est simple, b1 est complet
        public void gereSaveEvents1(TELREVEXBookingElt Be, TELREVEXBooking b1, string filename, bool force)
        {
            try
            {
                // A null full booking skips the "_full" file entirely; the simple file has already
                // been handled by the caller.
                if (b1 == null) return;

                //on met les flags à jour
                b1.logo = Be.logo;
                b1.flags = Be.flags;
                b1.calendarNum = Be.calendarNum;


                // The name is derived from the short name: "7.xml" becomes "7_full.xml".
                string file1 = Path.GetFileNameWithoutExtension(filename) + "_full" + Path.GetExtension(filename);

                //on lit l'ancien fichier
                string toutletempsfilename = myTELREVEXHelper.TELREVEX.BraraLinDir + "\\misc\\booking\\" + file1;
                myTELREVEXHelper.creeTousDirectory(toutletempsfilename);

                // The same write rules apply as for the simple file: force, no old file or an
                // unreadable old file all lead to a write.
                bool saveAlways = true;
                if (force == false)
                {
                    TELREVEXBooking oldCalendar = new TELREVEXBooking();
                    if (File.Exists(toutletempsfilename) == false)
                    {
                        if (p.modeDebug) AjouteDebug("No old calendar file for full events (1)" + toutletempsfilename);
                    }
                    else
                    {
                        oldCalendar = oldCalendar.load(toutletempsfilename);
                        if (oldCalendar != null)
                        {
                            //on compare
                            string er = "";
                            // Unlike the simple file, a difference found here is not logged with
                            // its er text.
                            if (oldCalendar.compare(b1, ref er) == true)
                            {
                                saveAlways = false;
                            }
                        }
                        else
                        {
                            if (p.modeDebug) AjouteDebug("No old calendar file for full events " + toutletempsfilename);
                        }
                    }
                }


                if (saveAlways == true)
                {
                    AjouteDebug("Not same full events. Save calendars events");
                    //on sauvegarde le nouveau
                    b1.write(toutletempsfilename);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. The log label differs from the method name.
                AjouteDebug("gereSaveFullEvents Exception: " + ex.Message);
            }
        }
        /// <summary>
        /// Writes a message to a per-batiment log named Logs_{idBat}.txt under BraraLinOptionsDir.
        /// Any exception is swallowed, so logging cannot break the caller.
        /// </summary>
        public void AjouteDebugCleode(int idBat, string mes)
        {
            try
            {
                string pathLogs = myTELREVEXHelper.BraraLinOptionsDir + "\\prive\\dotnet\\TELREVEXBooking\\Cleode\\Logs_" + idBat.ToString() + ".txt";
                myTELREVEXHelper.mySingletonForTELREVEX.log.WriteLine(pathLogs, mes);
            }
            catch
            {

            }
        }
        //écrit dans Logs.txt
        public void AjouteDebug(string name)
        {
            // Both AjouteDebug and AjouteDebug1 forward to the same helper logger.
            myTELREVEXHelper.AjouteDebug(name);
        }
        public void AjouteDebug1(string mes)
        {
            myTELREVEXHelper.AjouteDebug(mes);
        }

        //lance la tache en charge de lire les caisses Google gs=google sync
        public void startGoogleSynchroTask()
        {
            try
            {
                AjouteDebug("startgoogleSynchroTask starting");

                // The state is set to init before the task starts, so the wait loop below never
                // sees a value left over from an earlier run.
                googleSynchroTaskState = (int)stateBooking.init;
                googleSynchroTaskMustUpdate = 0;
                // mustUpdate is cleared before the task starts. traiteGoogleNotif sets it to 1
                // when a directory ID is queued.
                googleSynchroTask = Task.Factory.StartNew(() => { geregoogleSynchroTask(); });

                //attention, très important, mais très moche , sinon task.state = waitingForActivation
                while (googleSynchroTaskState == (int)stateBooking.init)
                {
                    // The caller blocks here, polling every 100 ms, until something moves
                    // googleSynchroTaskState off init. If that never happens, this method never
                    // returns.
                    System.Threading.Thread.Sleep(100);
                }
                AjouteDebug("startgoogleSynchroTask started");
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("startgoogleSynchroTask exception error:" + ex.Message);
                }
            }

        }
        //lance la tache en charge de lire les capteurs
        public void startCapteurTask()
        {
            try
            {
                AjouteDebug("startCapteurTask starting");

                // The same start-and-wait pattern as the Google task, using capteurTaskState
                // instead.
                capteurTaskState = (int)stateBooking.init;
                capteurTask = Task.Factory.StartNew(() => { gereCapteurTask(); });

                //attention, très important, mais très moche , sinon task.state = waitingForActivation
                while (capteurTaskState == (int)stateBooking.init)
                {
                    // This blocks until the capteur task state leaves init.
                    System.Threading.Thread.Sleep(100);
                }
                AjouteDebug("startCapteurTask started");
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("startCapteurTask exception error:" + ex.Message);
                }
            }

        }

        //on recherche le capteur parmi les batiments
        public capteur findCapteur(int batID, string IEEE)
        {
            // Searches every booking element's batiments with the given id and returns the first
            // capteur whose IEEE string equals the argument. It returns null when nothing matches
            // or p is empty.
            if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
            {
                for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                {
                    TELREVEXBookingElt Be = p.TELREVEXBookingElts[k];
                    try
                    {
                        if (Be.Batiments != null && Be.Batiments.Count > 0)
                        {
                            for (int j = 0; j < Be.Batiments.Count; j++)
                            {
                                Batiment bat = Be.Batiments[j];
                                // Matching batiments in all elements are searched in turn. A
                                // batiment with the right id but no matching sensor does not stop
                                // the search.
                                if (bat.id == batID)
                                {
                                    if (bat.capteurs != null && bat.capteurs.Count > 0)
                                    {
                                        for (int i = 0; i < bat.capteurs.Count; i++)
                                        {
                                            // One log line is written per candidate sensor, so
                                            // large batiments produce many lines per lookup.
                                            AjouteDebug("findCapteur compare " + bat.capteurs[i].IEEE + " avec " + IEEE);
                                            if (bat.capteurs[i].IEEE == IEEE)
                                            {
                                                AjouteDebug("findCapteur trouvé!");
                                                // Comparison is exact and case-sensitive string
                                                // equality.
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
            // Reached only when no element, batiment or sensor matched, or every element threw
            // while being searched.
            AjouteDebug("findCapteur return null!");

            return null;
        }
        /// <summary>
        /// Same walk as findCapteur, but a sensor matches on three values at once: IPX800 id, port
        /// number and ctype.
        /// </summary>
        public capteur findCapteurIPX800(int batID, int ipxId, int numInput, int ctype)
        {
            if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
            {
                for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                {
                    TELREVEXBookingElt Be = p.TELREVEXBookingElts[k];
                    try
                    {
                        if (Be.Batiments != null && Be.Batiments.Count > 0)
                        {
                            for (int j = 0; j < Be.Batiments.Count; j++)
                            {
                                Batiment bat = Be.Batiments[j];
                                if (bat.id == batID)
                                {
                                    if (bat.capteurs != null && bat.capteurs.Count > 0)
                                    {
                                        for (int i = 0; i < bat.capteurs.Count; i++)
                                        {
                                            // Including ctype lets one IPX port number serve as
                                            // both an input sensor and an output sensor, matched
                                            // separately by CTYPE_IPX_BUT and CTYPE_IPX_LUM.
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



        //on recherche le capteur dans la room parmi les caters du bat, type=0 pour capteur occupancy,1 pour lum
        public List<capteur> findCapteurFromRoom(Batiment bat, Room r, int type)
        {
            // The result stays null, not an empty list, when no sensor matches. A null bat, or a
            // null room once sensors exist, also ends in null through the catch.
            List<capteur> listCaptors = null;
            try
            {
                if (bat.capteurs != null && bat.capteurs.Count > 0)
                {
                    for (int i = 0; i < bat.capteurs.Count; i++)
                    {
                        // A sensor must match both the room id and the exact ctype; the occupancy
                        // group that includes CTYPE_IPX_BUT is not merged here.
                        if (bat.capteurs[i].roomID == r.id)
                        {
                            if (bat.capteurs[i].ctype == type)
                            {
                                if (listCaptors == null)
                                {
                                    listCaptors = new List<capteur>();
                                }
                                listCaptors.Add(bat.capteurs[i]);
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return listCaptors;
        }
        //on met le capteur dans la room
        public void updateCapteurFromRoom(Batiment bat, capteur c)
        {
            try
            {
                if (bat.capteurs != null && bat.capteurs.Count > 0)
                {
                    for (int i = 0; i < bat.capteurs.Count; i++)
                    {
                        if (bat.capteurs[i].id == c.id)
                        {
                            // Only entries whose stored ctype is 0 or CTYPE_IPX_BUT are replaced.
                            // Other sensor types with the same id are left untouched.
                            if (bat.capteurs[i].ctype == 0 || bat.capteurs[i].ctype == capteur.CTYPE_IPX_BUT)
                            {
                                // The list slot receives the result of c.copie(), and every entry
                                // with a matching id is replaced.
                                bat.capteurs[i] = c.copie();
                            }
                        }
                    }
                }
            }
            catch
            {

            }

        }

        //recherche le batiment en läissant les param lock
        public Batiment findBatiment(int batID)
        {
            // Returns the first batiment with this id across all booking elements, or null. It
            // takes no lock itself; callers such as traiteCleodeOneFile lock the returned object.
            if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
            {
                for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                {
                    TELREVEXBookingElt Be = p.TELREVEXBookingElts[k];
                    try
                    {
                        if (Be.Batiments != null && Be.Batiments.Count > 0)
                        {
                            for (int j = 0; j < Be.Batiments.Count; j++)
                            {
                                Batiment bat = Be.Batiments[j];
                                if (bat.id == batID)
                                {
                                    // Later elements holding the same batiment id are never
                                    // reached.
                                    return bat;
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
        /// Replaces bat.capteurs with a fresh database read, then links sensors to rooms.
        /// </summary>
        public void chargeCapteurs(Batiment bat)
        {
            //les capteurs
            bat.capteurs = myTELREVEXHelper.TELREVEX.telrevexEVW.getCapteursSQL(bat.id, 0);
            // Rooms whose sensor no longer exists keep their previous idCapteur or idCapteurLum,
            // because nothing is cleared here.
            if (bat.capteurs != null && bat.capteurs.Count > 0)
            {
                if (bat.Rooms != null && bat.Rooms.Count > 0)
                {
                    for (int i = 0; i < bat.capteurs.Count; i++)
                    {
                        capteur c = bat.capteurs[i];
                        // Sensors without a room are skipped for occupancy linking only.
                        if (c.roomID != 0)
                        {
                            if (c.ctype == 0 || c.ctype == capteur.CTYPE_IPX_BUT)
                            {
                                // An occupancy sensor (ctype 0 or CTYPE_IPX_BUT) is linked only
                                // when the Flags bit selected by index 1 is set.
                                if (getBitFromValue(c.Flags, 1) == true)
                                {
                                    for (int j = 0; j < bat.Rooms.Count; j++)
                                    {
                                        Room r = bat.Rooms[j];
                                        if (r.id == c.roomID)
                                        {
                                            // The first room with the matching id is taken. If
                                            // several sensors point at one room, the last one in
                                            // the list sets idCapteur.
                                            r.idCapteur = c.id;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Light sensors (ctype 1 or CTYPE_IPX_LUM) are linked without any flag
                        // test. As with occupancy, the last match for a room wins.
                        if (c.ctype == 1 || c.ctype == capteur.CTYPE_IPX_LUM)
                        {
                            for (int j = 0; j < bat.Rooms.Count; j++)
                            {
                                Room r = bat.Rooms[j];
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
        }

        /// <summary>
        /// Maps a raw value to a percentage. Values of 32 or more give 100 and values of 20 or less
        /// give 0. In between the steps are uneven: 31→95, 26→50, 22→10, 21→5.
        /// </summary>
        public int getPCBattery(int num)
        {
            if (num >= 32) return 100;
            if (num <= 20) return 0;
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
        //traite un fichier com=1, numparam=1,20,100
        public void traiteCleodeOneFile(String com)
        {
            // Empty segments, such as the trailing one left by a '!' at the end of a batch, are
            // ignored.
            if (com == null || com == "") return;
            try
            {
                // The fields are batID, date, command number, command parameter and the IEEE or
                // IPX id string.
                List<String> lst = com.Split(',').ToList();
                // Any record without exactly five fields is dropped silently. This includes a
                // record whose last field itself contains a comma.
                if (lst.Count == 5)
                {//option+','+date+','+valeur1+','+valeur+',' + param;
                    int batID = 0;
                    // A non-numeric batID becomes 0, which later matches no batiment. numCom and
                    // numParam below fall back to 0 the same way.
                    try { batID = Int32.Parse(lst[0]); }
                    catch { }

                    System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                    // The date must be exactly "dd/MM/yyyy HH:mm:ss". Any other form throws, and
                    // the outer catch then abandons the whole record.
                    DateTime dt = DateTime.ParseExact(lst[1], "dd/MM/yyyy HH:mm:ss", provider);


                    int numCom = 0;
                    try { numCom = Int32.Parse(lst[2]); }
                    catch { }

                    int numParam = 0;
                    try { numParam = Int32.Parse(lst[3]); }
                    catch { }

                    string Param = lst[4];

                    AjouteDebug("traiteCleodeOneFile batID=" + batID.ToString() + " date=" + dt.ToString("yyyy-MM-dd HH:mm:ss", provider) + " com=" + numCom.ToString() + " numParam=" + numParam.ToString() + " string=" + Param);
                    AjouteDebugCleode(batID, "traiteCleodeOneFile batID=" + batID.ToString() + " date=" + dt.ToString("yyyy-MM-dd HH:mm:ss", provider) + " com=" + numCom.ToString() + " numParam=" + numParam.ToString() + " string=" + Param);


                    //test le batiment entier
                    bool batOk = true;
                    // Command 99 only refreshes the batiment's Ubee timestamp with numParam and
                    // skips all sensor handling.
                    if (numCom == 99)
                    {//on lit le Ubee
                        batOk = false;
                        if (batID != 0)
                        {
                            myTELREVEXHelper.TELREVEX.telrevexEVW.BatimentUpdateUbeeLastModified(batID, numParam);
                        }
                    }
                    else if (numCom == 98)
                    {//on lit le Ipx800
                        // Command 98 reads the fifth field as an IPX800 id. An unparseable or zero
                        // id leaves nothing updated.
                        batOk = false;
                        int ipxId = 0;
                        try
                        {
                            ipxId = Int32.Parse(Param);
                        }
                        catch { }
                        AjouteDebug("traiteCleodeOneFile case 98, ipxId=" + ipxId.ToString() + " stringParam=" + Param);
                        if (ipxId != 0)
                        {
                            AjouteDebugCleode(batID, "IPX800UpdateLastModified ipxId=" + ipxId.ToString() + " numParam=" + numParam.ToString());
                            myTELREVEXHelper.TELREVEX.telrevexEVW.IPX800UpdateLastModified(ipxId, numParam);
                        }
                    }
                    // Reached for every command other than 99 and 98.
                    if (batOk == true)
                    {


                        //bat
                        Batiment bat = null;
                        bat = findBatiment(batID);
                        // A record for an unknown batiment is dropped after logging.
                        if (bat == null)
                        {
                            AjouteDebug("traiteCleodeOneFile batiment NON trouve pour id=" + batID.ToString());
                            return;
                        }
                        // Locking the batiment serialises this sensor update with IPX800
                        // processing, which locks the same object.
                        lock (bat)
                        {
                            // The reload before the lookup makes changes made directly in the
                            // database visible to findCapteur.
                            chargeCapteurs(bat);
                            capteur c = null;
                            // findCapteur searches by batID across all booking elements, not only
                            // the bat just locked.
                            c = findCapteur(batID, Param);
                            if (c != null)
                            {
                                AjouteDebugCleode(bat.id, "traiteCleodeOneFile capteur trouve pour IEEE=" + Param + " id=" + c.id.ToString() + " numCom=" + numCom.ToString() + " numParam=" + numParam.ToString());

                                AjouteDebug("traiteCleodeOneFile capteur trouve pour IEEE=" + Param + " id=" + c.id.ToString() + " numCom=" + numCom.ToString() + " numParam=" + numParam.ToString());
                            }
                            else
                            {
                                AjouteDebugCleode(bat.id, "traiteCleodeOneFile capteur NON trouve pour IEEE=" + Param);

                                AjouteDebug("traiteCleodeOneFile capteur NON trouve pour IEEE=" + Param);
                            }
                            if (c == null)
                            {
                                // An unknown IEEE string creates a new sensor row with only batID
                                // and IEEE set. Its roomID is 0, so no room is linked for this
                                // record.
                                c = new capteur();
                                c.batID = batID;
                                c.IEEE = Param;
                                c.id = myTELREVEXHelper.TELREVEX.telrevexEVW.capteurAddSQL(c);

                                AjouteDebugCleode(bat.id, "traiteCleodeOneFile capteur créé avec id=" + c.id.ToString());

                                AjouteDebug("traiteCleodeOneFile capteur créé avec id=" + c.id.ToString());


                            }
                            // An id of 0 means the insert produced no usable row, and nothing is
                            // recorded.
                            if (c.id == 0)
                            {
                                AjouteDebugCleode(bat.id, "traiteCleodeOneFile id capteur=0 !!!!");

                                AjouteDebug("traiteCleodeOneFile id capteur=0 !!!!");
                                return;
                            }

                            Room r = null;
                            // r stays null when the sensor has no room or its room is not in
                            // bat.Rooms. The battery mail text below then uses the IEEE-only
                            // wording.
                            if (c.roomID != 0)
                            {
                                for (int i = 0; i < bat.Rooms.Count; i++) //faire un for sur room
                                {
                                    Room r1 = bat.Rooms[i];
                                    if (r1.id == c.roomID)
                                    {
                                        r = bat.Rooms[i];
                                        string mys = "";
                                        // Only command 3 produces a room message: numParam 1 logs
                                        // movement, and any other value logs inactivity.
                                        if (numCom == 3)
                                        {
                                            if (numParam == 1)
                                            {
                                                mys = "Room:" + r1.name + ". Mouvement détecté";
                                            }
                                            else
                                            {
                                                mys = "Room:" + r1.name + ". Inactivité détectée";
                                            }
                                        }
                                        if (mys != "")
                                        {
                                            AjouteDebugCleode(batID, mys);
                                        }
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("traiteCleodeOneFile pas de capteur associé!");
                            }

                            //com=3, numparam=occupancy
                            //com=4, numparam=0 ou 1, mais ne bouge pas, on en a pas besoin
                            //com=1, numparam=1,20,100 attendu "capteurstart"
                            //com=2, numparam=1,20,39 attendu "MAJ batterie(39%)"
                            //param=id
                            //valeur1=param dans commande capteur

                            //on met dans base
                            if (numCom == 3)
                            {
                                AjouteDebugCleode(bat.id, "avant gereCapteurCommande occupancy = " + numParam.ToString());
                            }
                            // Every command except 99 and 98 is stored with its parameter and
                            // timestamp.
                            myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(c.id, numCom, numParam, dt, "");


                            //zmove, on mémorise le value battery
                            if (numCom == 2)
                            {
                                //action
                                c.metArgument();
                                // 27 is the alarm threshold and 24 the lower threshold for a
                                // second alarm. Trace: at 26 with no alarm, an alarm is raised and
                                // 26 is stored. At 25 nothing happens, because 25 is not below 24.
                                // At 23 (below 24, stored 26 above 24) the alarm is raised again
                                // and 23 is stored.
                                int value = 27;
                                int value1 = 24;

                                // The alarm re-arms once a reading exceeds both the stored alarm
                                // value and 27. For example, stored 23 and a reading of 30 clear
                                // the value and date back to their defaults.
                                if (c.alarmSentValue != 0 && numParam > c.alarmSentValue && numParam > value)
                                {
                                    c.alarmSentValue = 0;
                                    c.alarmSentDate = new DateTime(1900, 1, 1);
                                    c.faitArgument();
                                    // After the fields change, faitArgument runs before command 4
                                    // is recorded with c.Param1; the same order is used when an
                                    // alarm is raised below.
                                    myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(c.id, 4, 0, dt, c.Param1);
                                }
                                // Readings of 27 or less are candidates for an alarm.
                                if (numParam <= value)
                                {
                                    bool ok = false;
                                    // With no alarm stored, any reading of 27 or less raises one.
                                    // With one stored, only a drop below 24 from a stored value
                                    // above 24 raises another.
                                    if (c.alarmSentValue != 0)
                                    {
                                        if (numParam < value1 && c.alarmSentValue > value1)
                                        {
                                            ok = true;
                                        }
                                    }
                                    else
                                    {
                                        ok = true;
                                    }
                                    if (ok == true)
                                    {


                                        // The reading that triggered the alarm is stored, so later
                                        // readings are compared against it.
                                        c.alarmSentValue = numParam;
                                        c.alarmSentDate = System.DateTime.Now;
                                        c.faitArgument();
                                        myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(c.id, 4, 0, dt, c.Param1);

                                        string crlf = "<br/>\r\n";
                                        List<string> addresses = getMailAddress(batID, 1);
                                        string mybody = "";
                                        mybody += "ceci est un mail envoyé de manière automatique par le cloud BraraLin" + crlf;
                                        if (r != null)
                                        {
                                            // The percentage shown comes from getPCBattery, so a
                                            // raw 26 appears as 50%.
                                            mybody += "ZMove salle " + r.name + " (IEEE=" + c.IEEE + ") battery=" + getPCBattery(numParam).ToString() + "%";
                                        }
                                        else
                                        {
                                            mybody += "ZMove IEEE=" + c.IEEE + " battery=" + getPCBattery(numParam).ToString() + "%";
                                        }
                                        // The composed body is written to the batiment's Cleode
                                        // log.
                                        AjouteDebugCleode(bat.id, "doit envoyer mal pour battery:" + mybody);
                                    }
                                }
                                AjouteDebugCleode(bat.id, "avant gereCapteurCommande occupancy = " + numParam.ToString());
                            }

                            // The final reload picks up the new sensor row and the database
                            // changes just recorded.
                            chargeCapteurs(bat); //au cas où lors de la mise à jour, on s'est trompé
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors, including a bad date, are logged, and processing stops for this record
                // only.
                AjouteDebug("traiteCleodeOneFile Exception: " + ex.Message);
            }

        }
        public void traiteIPX800File(nsDataExchange opt, DateTime dt)
        {
            // Each IPX800 entry in the exchange object is processed with the same timestamp.
            if (opt == null || opt.ipxs == null || opt.ipxs.Count <= 0) return;
            for (int k = 0; k < opt.ipxs.Count; k++)
            {
                traiteIPX800OneFile(opt.ipxs[k], dt);
            }
        }
        /// <summary>
        /// Returns true only when a CTYPE_IPX_BUT sensor exists on this IPX input and its stored
        /// occupancy differs from state. The new state is then recorded as command 3.
        /// </summary>
        public bool traiteIPX800OneInput(Batiment bat, int batId, int ipxId, int numInput, DateTime dt, int state)
        {
            try
            {
                capteur c = null;
                c = findCapteurIPX800(batId, ipxId, numInput, capteur.CTYPE_IPX_BUT);
                if (c != null)
                {
                    // An unchanged state records nothing, which keeps repeated identical reports
                    // from filling the database.
                    if (c.occupancy == state)
                    {
                        return false;
                    }

                    AjouteDebugCleode(bat.id, "traiteIPX800OneInput change state for capteur pour batId=" + batId.ToString() + ", ipxId=" + ipxId.ToString() + " entrée=" + numInput.ToString() + " capteurId=" + c.id.ToString() + " state=" + state.ToString());
                    myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(c.id, 3, state, dt, "");

                    bool ok1 = false;
                    // The room lookup only decides which log line is written; the recorded command
                    // does not depend on it.
                    if (c.roomID != 0)
                    {
                        for (int i = 0; i < bat.Rooms.Count; i++) //faire un for sur room
                        {
                            Room r1 = bat.Rooms[i];
                            if (r1.id == c.roomID)
                            {
                                Room r = bat.Rooms[i];
                                string mys = "";
                                if (state == 1)
                                {
                                    mys = "Room:" + r1.name + ". Mouvement détecté pour Ipx";
                                }
                                else
                                {
                                    mys = "Room:" + r1.name + ". Inactivité détectée pour Ipx";
                                }
                                ok1 = true;
                                AjouteDebugCleode(batId, mys);
                                break;
                            }
                        }
                    }
                    if (ok1 == false)
                    {
                        AjouteDebugCleode(bat.id, "traiteIPX800OneInput cannot find any room for this capteur");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("traiteIPX800OneInput Exception: " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Same scheme as traiteIPX800OneInput, but it looks up CTYPE_IPX_LUM sensors by output
        /// number.
        /// </summary>
        public bool traiteIPX800OneOutput(Batiment bat, int batId, int ipxId, int numInput, DateTime dt, int state)
        {
            try
            {
                capteur c = null;
                c = findCapteurIPX800(batId, ipxId, numInput, capteur.CTYPE_IPX_LUM);
                if (c != null)
                {
                    // Output states are shifted by one before the comparison: bit 0 gives
                    // occupancy 1 and bit 1 gives occupancy 2.
                    state++;
                    if (c.occupancy == state)
                    {
                        return false;
                    }

                    AjouteDebugCleode(bat.id, "traiteIPX800OneOutput change state for capteur batId=" + batId.ToString() + ", ipxId=" + ipxId.ToString() + " sortie=" + numInput.ToString() + " capteurId=" + c.id.ToString() + " state=" + state.ToString());
                    myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(c.id, 3, state, dt, "");

                    return true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("traiteIPX800OneOutput Exception: " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Applies one IPX800's raw input and output masks to its batiment and to the matching
        /// sensors.
        /// </summary>
        public void traiteIPX800OneFile(nsDataExchangeIPX ipxe, DateTime dt)
        {
            try
            {
                if (ipxe == null)
                {
                    AjouteDebug("traiteIPX800OneFile ipxe null!");
                    return;
                }
                // Entries without a batiment id or an IPX id are rejected before anything is
                // written.
                if (ipxe.ipxBatId == 0 || ipxe.ipxId == 0)
                {
                    AjouteDebug("traiteIPX800OneFile ids null!");
                    return;
                }

                //on avertit avec lastupdate ipx
                myTELREVEXHelper.TELREVEX.telrevexEVW.IPX800ValsLastModified(ipxe.ipxId, ipxe.I1, ipxe.I2, ipxe.O1, ipxe.O2);

                // The raw values were already sent to the database above. They are kept even when
                // the batiment lookup below fails.
                int batId = ipxe.ipxBatId;


                //bat
                Batiment bat = null;
                bat = findBatiment(batId);
                if (bat == null)
                {
                    AjouteDebug("traiteIPX800OneFile batiment NON trouve pour id=" + batId.ToString());
                    return;
                }
                // This lock serialises with traiteCleodeOneFile on the same batiment, and each
                // IPX800 entry is also locked while its values change.
                lock (bat)
                {
                    if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                    {
                        bool ok = false;
                        for (int k = 0; k < bat.IPX800s.Count; k++)
                        {
                            // There is no break, so every IPX800 entry carrying this id receives
                            // the new masks.
                            if (bat.IPX800s[k].id == ipxe.ipxId)
                            {
                                lock (bat.IPX800s[k])
                                {
                                    //on met à jour les IPX dans le bat
                                    bat.IPX800s[k].input1 = ipxe.I1;
                                    bat.IPX800s[k].input2 = ipxe.I2;
                                    bat.IPX800s[k].output1 = ipxe.O1;
                                    bat.IPX800s[k].output2 = ipxe.O2;
                                    ok = true;
                                }
                            }
                        }
                        if (ok == false)
                        {
                            AjouteDebugCleode(bat.id, "traiteIPX800OneFile pas trouvé id=" + ipxe.ipxId.ToString() + " dans ipx dans bat!!!");
                        }
                    }
                    else
                    {
                        AjouteDebugCleode(bat.id, "no IPX800 found for batiment=" + bat.name + " !!!");
                    }

                    // Set when at least one input or output sensor changed state, and used to
                    // decide on a final reload.
                    bool changeOneMvt = false;
                    //on remplit dans la base occupancy pour les capteurs
                    chargeCapteurs(bat);
                    //inputs
                    for (int i = 0; i < 30; i++)
                    {
                        // Each bit gives state 1 when set and 0 when clear. Bits 0 to 29 of I1
                        // become inputs 1 to 30.
                        int state = 0;
                        if (myTELREVEXHelper.getBitFromValue(ipxe.I1, i) == true)
                        {
                            state = 1;
                        }
                        if (traiteIPX800OneInput(bat, ipxe.ipxBatId, ipxe.ipxId, i + 1, dt, state) == true)
                        {
                            changeOneMvt = true;
                        }

                    }
                    for (int i = 0; i < 24; i++)
                    {
                        int state = 0;
                        if (myTELREVEXHelper.getBitFromValue(ipxe.I2, i))
                        {
                            state = 1;
                        }
                        // Bits 0 to 23 of I2 continue the numbering at 31, so bit 2 of I2 is input
                        // 33.
                        if (traiteIPX800OneInput(bat, ipxe.ipxBatId, ipxe.ipxId, i + 31, dt, state) == true)
                        {
                            changeOneMvt = true;
                        }
                    }

                    //outputs
                    for (int i = 0; i < 30; i++)
                    {
                        int state = 0;
                        if (myTELREVEXHelper.getBitFromValue(ipxe.O1, i))
                        {
                            state = 1;
                        }
                        // Outputs use the same numbering: O1 bits map to outputs 1 to 30, and O2
                        // bits to 31 to 54.
                        if (traiteIPX800OneOutput(bat, ipxe.ipxBatId, ipxe.ipxId, i + 1, dt, state) == true)
                        {
                            changeOneMvt = true;
                        }

                    }
                    for (int i = 0; i < 24; i++)
                    {
                        int state = 0;
                        if (myTELREVEXHelper.getBitFromValue(ipxe.O2, i))
                        {
                            state = 1;
                        }
                        if (traiteIPX800OneOutput(bat, ipxe.ipxBatId, ipxe.ipxId, i + 31, dt, state) == true)
                        {
                            changeOneMvt = true;
                        }
                    }

                    // A reload is needed only when something was recorded. The reload before the
                    // loops already served the comparisons.
                    if (changeOneMvt == true)
                    {
                        chargeCapteurs(bat);
                    }
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("traiteIPX800OneFile Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Splits a batch on '!' and hands each record to traiteCleodeOneFile. A failure in one
        /// record does not stop the others.
        /// </summary>
        public void traiteCleodeFile(String com)
        {
            if (com == null || com == "") return;

            List<String> lst1 = com.Split('!').ToList();
            if (lst1.Count > 0)
            {
                for (int j = 0; j < lst1.Count; j++)
                {
                    traiteCleodeOneFile( lst1[j]);
                }
            }
        }

        //on notifie depuis calendrier Google
        public void traiteGoogleNotifRoom(Room r, int val, String expirationDate)
        {
            // The room is dereferenced outside the try, so a null room throws to the caller.
            AjouteDebug("!!!! traiteGoogleNotifRoom name=" + r.name + " val=" + val.ToString() + " expirationDate=" + expirationDate);
            try
            {
                // An expiration string that cannot be parsed is logged by the catch, and the steps
                // after it still run.
                DateTime expDate = DateTime.Parse(expirationDate);
                AjouteDebug("!!!! traiteGoogleNotifRoom name=" + r.name + " après date");


                // The stored expiration only moves forward; older or equal dates are ignored.
                if (r.googleWatchEventDate < expDate)
                {
                    AjouteDebug("!!!! traiteGoogleNotifRoom name=" + r.name + " update date");
                    r.googleWatchEventDate = expDate;
                    r.faitArgument();
                    myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateSQL(r);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("chercheEvenementsMain exception error:" + ex.Message);
                }
            }
            // If the stored watch date is still the default sentinel after the step above, it is
            // set to now and persisted.
            if (r.googleWatchEventDate == new DateTime(1900, 1, 1))
            {
                AjouteDebug("!!!! traiteGoogleNotifRoom save DATE for name=" + r.name);
                r.googleWatchEventDate = DateTime.Now;
                r.faitArgument();
                myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateSQL(r);
            }
            // States const_no and const_ok become const_mustreread. Other states are left alone.
            if (r.googleWatchEvent == (int)nsGoogleWatchEvent.const_no || r.googleWatchEvent == (int)nsGoogleWatchEvent.const_ok)
            {
                r.googleWatchEvent = (int)nsGoogleWatchEvent.const_mustreread;
            }
            // Only a Reread value raises the signal flag. The signal date keeps its first value
            // until it is reset elsewhere.
            if (val == (int)nsGoogleWatchEvent.Reread)
            {
                r.googleWatchSignal = true;

                if (r.googleWatchSignalDate == new DateTime(1900, 1, 1))
                {
                    r.googleWatchSignalDate = DateTime.Now;
                }
            }

        }
        /// <summary>
        /// Appends id only when it is not already present, so each ID appears once. The empty-list
        /// branch gives the same result.
        /// </summary>
        void ajouteAListeMDB(String id, ref List<String> devices)
        {
            if (devices.Count == 0)
            {
                devices.Add(id);
            }
            else
            {
                if (devices.Any(cus => cus == id) == false)
                {
                    devices.Add(id);
                }
            }
        }
        //ou sur notification googlecalendar mis dans gp (generalParam)
        public void traiteGoogleNotif(GeneralParams gp)
        {
            try
            {
                int pos = 0;

                // A null parameter or an empty command1 is ignored.
                if (gp == null) return;
                if (gp.command1 == "") return;
                //notification calendrier
                string mys0 = "https://www.googleapis.com/drive/v2/files/";
                // A command1 starting with the Drive files prefix carries a directory ID for the
                // synchro task. Anything else is treated as a calendar notification.
                if (gp.command1.StartsWith(mys0))  //c'est un directoryID pour googleSynchroFile
                {
                    string directoryID = gp.command1.Substring(mys0.Length);
                    pos = directoryID.IndexOf('?');
                    // The ID is the text between the prefix and the first '?': a remainder
                    // "abc?alt=json" gives "abc". Without a '?' the notification is ignored.
                    if (pos != -1)
                    {
                        directoryID = directoryID.Substring(0, pos);
                        AjouteDebugGoogleSync("traiteGoogleNotif directoryID="+directoryID);
                        // The lock guards the shared ID list and the mustUpdate flag. Code using
                        // googleSynchroTaskDirectoryIDs from the synchro task would need the same
                        // lock.
                        lock (googleSynchroTaskDirectoryIDs)
                        {
                            googleSynchroTaskMustUpdate = 1;
                            ajouteAListeMDB(directoryID, ref googleSynchroTaskDirectoryIDs);
                        }
                        AjouteDebugGoogleSync("traiteGoogleNotif fin");

                    }
                }
                else //calendrier
                {

                    // Calendar notifications must contain a '/'; without one nothing happens.
                    pos = gp.command1.IndexOf('/');
                    if (pos != -1)
                    {

                        // command1 is cut in place at the first '/', so the caller's gp also sees
                        // the shortened value: "cal1/events" becomes "cal1".
                        gp.command1 = gp.command1.Substring(0, pos);

                        if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
                        {
                            for (int k = 0; k < p.TELREVEXBookingElts.Count; k++)
                            {
                                TELREVEXBookingElt Be = p.TELREVEXBookingElts[k];
                                try
                                {
                                    if (Be.Batiments != null && Be.Batiments.Count > 0)
                                    {
                                        for (int j = 0; j < Be.Batiments.Count; j++)
                                        {
                                            Batiment bat = Be.Batiments[j];
                                            if (bat.Rooms != null && bat.Rooms.Count > 0)
                                            {
                                                for (int l = 0; l < bat.Rooms.Count; l++)
                                                {
                                                    Room r = bat.Rooms[l];
                                                    AjouteDebugGoogleSync("traiteGoogleNotif compare command1=" + gp.command1 + " avec " + r.calendarId + " name=" + r.name);

                                                    // Every room whose calendarId matches is notified,
                                                    // across all elements and batiments, with gp.var1 as
                                                    // the value and gp.command2 as the expiration.
                                                    if (r.calendarId == gp.command1)
                                                    {
                                                        AjouteDebugGoogleSync("!!!!!!! traiteGoogleNotif found");
                                                        traiteGoogleNotifRoom(r, gp.var1, gp.command2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception inside one booking element is logged, and the
                                    // remaining elements are still searched.
                                    if (ex.Message != null)
                                    {
                                        AjouteDebugGoogleSync("traiteGoogleNotif exception error:" + ex.Message);
                                    }
                                }


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebugGoogleSync("traiteGoogleNotif1 exception error:" + ex.Message);
                }
            }


        }
        public void traiteGoogleSynchroFile(ref TELREVEXBookingAllGoogleSync gs, string filename)
        {
        }

        //recherche les configurations à traiter
        public void traiteGoogleSynchro(ref TELREVEXBookingAllGoogleSync gs)
        {
            try
            {
                // gs and gs.Elts are assumed non-null; otherwise the catch logs the error.
                AjouteDebugGoogleSync("traiteGoogleSynchro count=" + gs.Elts.Count);
                if (gs.Elts.Count > 0)
                {
                    for (int i = 0; i < gs.Elts.Count; i++)
                    {
                        // Clearing done first marks every entry as unseen before the files are
                        // read.
                        gs.Elts[i].done = false; //pour detecter celles existantes mais plus dans xml en suppriment ensuite
                    }
                }
                // The sync_*.xml files are read from
                // BraraLinLocalDirectory\prive\dotnet\TELREVEXBooking\googleSync.
                string myProfile = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory;
                string pathLogs = myProfile + "\\prive\\dotnet\\TELREVEXBooking\\googleSync";

                //on lit les fichiers xml=BraraLinDir, rType,delai,sortie1,sortie2,Etat1,Etat2,Param1..
                foreach (string f in Directory.GetFiles(pathLogs, "sync_*.xml"))
                {
                    traiteGoogleSynchroFile(ref gs, f);

                }
                if (gs.Elts.Count > 0)
                {
                    // Entries whose done flag is still false after the file pass are removed. The
                    // loop runs backwards so RemoveAt does not shift entries that have not been
                    // visited.
                    for (int i = gs.Elts.Count - 1; i >= 0; i--)
                    {
                        if (!gs.Elts[i].done)
                        {
                            AjouteDebugGoogleSync( "delete config for BraraLinDir " + gs.Elts[i].name);
                            gs.Elts.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing directory makes GetFiles throw. The error is logged, and the removal
                // pass is then skipped.
                AjouteDebug("traiteGoogleSynchro Exception: " + ex.Message);
            }
        }
    }
}
