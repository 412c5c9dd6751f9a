/*
 * Handles incoming data that arrives as files under the local tools directory: comma-separated
 * sensor records, serialized IPX800 snapshots and Google notification files, plus a background
 * loop that runs the Google synchronisation from time to time. Each directory scanner reads every
 * matching file and passes its content to a parser. It collects each path as it goes and deletes
 * the collected files after the loop, ignoring delete errors. Sensor records and IPX800 snapshots
 * look up a Batiment, lock it, reload its sensors with chargeCapteurs and send state changes
 * through gereCapteurCommande. Google notifications either queue a Drive folder ID in a list
 * shared under lock with geregoogleSynchroTask, or update the watch dates of rooms whose
 * calendarId matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Parses one record of exactly five comma-separated fields: building id, timestamp,
        /// command, parameter and address. Any other field count is ignored without a log line, so
        /// an address that contains a comma drops the record. For example, "12,dd/MM/yyyy HH:mm:ss
        /// value,3,1,ABC" gives batID 12, numCom 3, numParam 1 and address ABC.
        /// </summary>
        public void traiteCleodeOneFile(string com)
        {
            if (com == null) return;
            if (com == "") return;

            try
            {
                List<string> result = com.Split(',').ToList();
                if (result.Count == 5)
                {
                    int batID = 0;
                    // Each integer field that does not parse falls back to 0 through the empty
                    // catch, and processing goes on with that 0.
                    try { batID = int.Parse(result[0]); } catch { }

                    CultureInfo prov = new CultureInfo("fr-FR");
                    // The timestamp must match the French-culture pattern exactly. If it does not,
                    // ParseExact throws, the outer catch logs the error and the whole record is
                    // dropped.
                    DateTime dt = DateTime.ParseExact(result[1], "dd/MM/yyyy HH:mm:ss", prov);

                    int numCom = 0;
                    try { numCom = int.Parse(result[2]); } catch { }

                    int numParam = 0;
                    try { numParam = int.Parse(result[3]); } catch { }


                    string addrZigBee = result[4];

                    AjouteDebug("traiteCleodeOneFile batID=" + batID + " date=" + dt.ToString("yyyy-MM-dd HH:mm:ss", prov) + " com=" + numCom + " numParam=" + numParam + " string=" + addrZigBee);

                    AjouteDebugCleode(batID, "traiteCleodeOneFile batID=" + batID + " date=" + dt.ToString("yyyy-MM-dd HH:mm:ss", prov) + " com=" + numCom + " numParam=" + numParam + " string=" + addrZigBee);

                    // Commands 99 and 98 update a building or an IPX800 entry directly and return
                    // before any sensor lookup. Every other command goes on to sensor processing.
                    bool traiteCapteur = true;
                    switch (numCom)
                    {
                        // Command 99 passes the parameter to BatimentUpdateUbeeLastModified, but
                        // only for a non-zero building id.
                        case 99:
                            {
                                traiteCapteur = false;
                                if (batID != 0)
                                {
                                    myTVTHelper.TVT.tvtEVW.BatimentUpdateUbeeLastModified(batID, numParam);
                                }
                                break;
                            }
                        // For command 98 the fifth field holds a numeric IPX800 id instead of an
                        // address. If it does not parse, the id stays 0 and the update is skipped.
                        case 98:
                            {
                                traiteCapteur = false;
                                int ipxId = 0;
                                try { ipxId = int.Parse(addrZigBee); } catch { }

                                AjouteDebug("traiteCleodeOneFile case 98, ipxId=" + ipxId + " stringParam="+ addrZigBee);
                                if (ipxId != 0)
                                {
                                    AjouteDebugCleode(batID, "IPX800UpdateLastModified ipxId=" + ipxId + " numParam=" + numParam);
                                    myTVTHelper.TVT.tvtEVW.IPX800UpdateLastModified(ipxId, numParam);
                                }
                                break;
                            }
                    }
                    if (!traiteCapteur) return;

                    // A building id that cannot be resolved, including one that fell back to 0,
                    // ends processing with a debug log.
                    Batiment bat = findBatiment(batID);
                    if (bat == null)
                    {
                        AjouteDebug("traiteCleodeOneFile batiment NON trouve pour id=" + batID);
                        return;
                    }

                    // traiteIPX800OneFile locks the same Batiment instance, so sensor reloads and
                    // commands for one building from both sources never interleave.
                    lock (bat)
                    {
                        // Sensors are reloaded before the lookup, and reloaded again at the end of
                        // the block once the commands have been applied.
                        chargeCapteurs(bat);
                        capteur cap = null;

                        cap = findCapteur(batID, addrZigBee);
                        if (cap != null)
                        {
                            AjouteDebugCleode(bat.id, "traiteCleodeOneFile capteur trouve pour IEEE=" + addrZigBee + " id=" + cap.id + " numCom=" + numCom + " numParam=" + numParam);
                            AjouteDebug("traiteCleodeOneFile capteur trouve pour IEEE=" + addrZigBee + " id=" + cap.id + " numCom=" + numCom + " numParam=" + numParam);
                        }
                        else
                        {
                            AjouteDebugCleode(bat.id, "traiteCleodeOneFile capteur NON trouve pour IEEE=" + addrZigBee);
                            AjouteDebug("traiteCleodeOneFile capteur NON trouve pour IEEE=" + addrZigBee);

                        }
                        // An address not yet known for this building creates a sensor row. The id
                        // returned by capteurAddSQL becomes the sensor's id.
                        if (cap == null)
                        {
                            cap = new capteur();
                            cap.batID = batID;
                            cap.IEEE = addrZigBee;
                            cap.id = myTVTHelper.TVT.tvtEVW.capteurAddSQL(cap);
                            AjouteDebugCleode(bat.id, "traiteCleodeOneFile capteur créé avec id=" + cap.id);
                            AjouteDebug("traiteCleodeOneFile capteur créé avec id=" + cap.id);
                        }
                        // An id of 0 means the sensor could not be resolved or created, so no
                        // command is sent for it.
                        if (cap.id == 0)
                        {
                            AjouteDebugCleode(bat.id, "traiteCleodeOneFile id capteur=0 !!!!");
                            AjouteDebug("traiteCleodeOneFile id capteur=0 !!!!");

                            return;
                        }
                        Room room = null;
                        // Finds the sensor's room by linear search, only to build a log line. For
                        // command 3, a parameter of 1 is logged as movement and any other value as
                        // inactivity.
                        if (cap.roomID != 0)
                        {
                            for (int i = 0; i < bat.Rooms.Count; i++)
                            {
                                Room r = bat.Rooms[i];
                                if (r.id == cap.roomID)
                                {
                                    room = bat.Rooms[i];
                                    string textToLog = "";
                                    switch (numCom)
                                    {
                                        case 3:
                                            {
                                                if (numParam == 1)
                                                    textToLog = "Room:" + r.name + ". Mouvement détecté";
                                                else
                                                    textToLog = "Room:" + r.name + ". Inactivité détectée";
                                                break;
                                            }
                                    }
                                    if (textToLog != "") AjouteDebugCleode(batID, textToLog);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("traiteCleodeOneFile pas de capteur associé!");
                        }

                        if (numCom == 3)
                        {
                            AjouteDebugCleode(bat.id, "avant gereCapteurCommande occupancy = " + numParam);
                        }
                        // Every sensor command, including 2 and 3, is forwarded with the record's
                        // own timestamp rather than the current time.
                        myTVTHelper.TVT.tvtEVW.gereCapteurCommande(cap.id, numCom, numParam, dt, "");

                        // Command 2 runs a hysteresis on the value, with an upper threshold of 27
                        // and a lower one of 24. alarmSentValue remembers the last value reported,
                        // and 0 means nothing is recorded. The mail text converts the value
                        // through getPCBattery.
                        if (numCom == 2)
                        {
                            // metArgument runs before the alarm fields are read. faitArgument runs
                            // after each change to them, before command 4 is sent with Param1.
                            cap.metArgument();

                            int seuilHaut = 27;
                            int seuilBas = 24;
                            // Reset rule: a recorded alarm is cleared when the new value is above
                            // both the recorded value and 27. The 1900-01-01 date marks "no
                            // alarm". For example, recorded 22 and new 28 clears it, while new 26
                            // leaves it. A cleared value above 27 never reaches the send block
                            // below.
                            if (cap.alarmSentValue != 0)
                            {
                                if (numParam > cap.alarmSentValue)
                                {
                                    if (numParam > seuilHaut)
                                    {
                                        cap.alarmSentValue = 0;
                                        cap.alarmSentDate = new DateTime(1900, 1, 1);
                                        cap.faitArgument();
                                        myTVTHelper.TVT.tvtEVW.gereCapteurCommande(cap.id, 4, 0, dt, cap.Param1);
                                    }
                                }
                            }
                            // Send rule: the value must be at most 27, and either nothing is
                            // recorded, or the value is below 24 while the recorded value is above
                            // 24. Trace: with nothing recorded, 26 sends and records 26. Then 25
                            // sends nothing because it is not below 24. Then 23 sends and records
                            // 23. Then 22 sends nothing because the recorded 23 is already at or
                            // below 24.
                            if (numParam <= seuilHaut)
                            {
                                bool dosend = false;
                                if (cap.alarmSentValue == 0)
                                {
                                    dosend = true;
                                }
                                else
                                {
                                    if (numParam < seuilBas)
                                    {
                                        if (cap.alarmSentValue <= seuilBas)
                                        {

                                        }
                                        else
                                        {
                                            dosend = true;
                                        }

                                    }
                                    else
                                    {

                                    }
                                }
                                if (dosend)
                                {
                                    cap.alarmSentValue = numParam;
                                    // The alarm date uses the local clock, not the record's
                                    // timestamp dt.
                                    cap.alarmSentDate = DateTime.Now;
                                    cap.faitArgument();
                                    myTVTHelper.TVT.tvtEVW.gereCapteurCommande(cap.id, 4, 0, dt, cap.Param1);

                                    // Builds an HTML-style body with a "<br/>" line break. The
                                    // room name is included when the sensor's room was found,
                                    // otherwise only the IEEE address. The body is written to the
                                    // Cleode debug log.
                                    string doubleRC = "<br/>\r\n";

                                    List<string> mailadresses = getMailAddress(batID, 1);
                                    string textes = "";
                                    textes = textes + "ceci est un mail envoyé de manière automatique par le cloud TVTools" + doubleRC;
                                    if (room != null)
                                    {
                                        textes = textes + "ZMove salle " + room.name + " (IEEE=" + cap.IEEE + ") battery=" + getPCBattery(numParam) + "%";
                                    }
                                    else
                                    {
                                        textes = textes + "ZMove IEEE=" + cap.IEEE + " battery=" + getPCBattery(numParam) + "%";
                                    }
                                    AjouteDebugCleode(bat.id, "doit envoyer mal pour battery:" + textes);

                                    string objet = "Cloud:" + helper.TVTSchedulerName + " - ZMOVE battery report";
                                }
                            }

                            AjouteDebugCleode(bat.id, "avant gereCapteurCommande occupancy = " + numParam);
                        }

                        // The second reload comes after the command has been handled for this
                        // sensor, while the building lock is still held.
                        chargeCapteurs(bat);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a bad timestamp, drops only this record. traiteCleodeFile
                // calls this method separately for each record, so the other records in the same
                // file are still processed.
                AjouteDebug("traiteCleodeOneFile Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Every IPX800 entry in the exchange object is processed with the same timestamp, which
        /// traiteIPX800Files takes from the file's last write time.
        /// </summary>
        public void traiteIPX800File(nsDataExchange opt, DateTime dt)
        {
            if (opt == null) return;
            if (opt.ipxs == null) return;
            if (opt.ipxs.Count == 0) return;
            for (int ab = 0; ab < opt.ipxs.Count; ab++)
            {
                traiteIPX800OneFile(opt.ipxs[ab], dt);
            }
        }

        /// <summary>
        /// Handles one input of one IPX800. The sensor is looked up by building, IPX800 id, input
        /// number and the type value 21. It returns true only when a sensor exists and its stored
        /// occupancy differs from the new state (0 or 1). In that case command 3 is sent with the
        /// state.
        /// </summary>
        public bool traiteIPX800OneInput(Batiment bat, int batId, int ipxId, int numInput, DateTime dt, int state)
        {
            capteur cap;
            try
            {

                cap = null;
                cap = findCapteurIPX800(batId, ipxId, numInput, 21);

                if (cap == null) return false;
                // An unchanged state returns false, so repeated snapshots with the same bits send
                // no commands.
                if (cap.occupancy == state) return false;

                AjouteDebugCleode(bat.id, "traiteIPX800OneInput change state for capteur pour batId=" + batId + ", ipxId=" + ipxId + " entrée=" + numInput + " capteurId=" + cap.id + " state=" + state);
                myTVTHelper.TVT.tvtEVW.gereCapteurCommande(cap.id, 3, state, dt, "");

                bool traitedInRoom = false;
                Room room = null;
                // The room lookup only decides which log line is written. It does not affect the
                // return value.
                if (cap.roomID != 0)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        Room r = bat.Rooms[i];
                        if (r.id == cap.roomID)
                        {
                            room = bat.Rooms[i];
                            string textToLog = "";
                            if (state == 1) textToLog = "Room:" + r.name + ". Mouvement détecté pour Ipx";
                            else textToLog = "Room:" + r.name + ". Inactivité détectée pour Ipx";
                            traitedInRoom = true;
                            AjouteDebugCleode(batId, textToLog);
                            break;
                        }
                    }
                }
                if (!traitedInRoom)
                {
                    AjouteDebugCleode(bat.id, "traiteIPX800OneInput cannot find any room for this capteur");
                }

                return true;
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as "no change" by the final return false.
                AjouteDebug("traiteIPX800OneInput Exception: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Handles one output. Output states are stored shifted by one: a clear bit becomes 1 and a
        /// set bit becomes 2. The shifted value is compared with the stored occupancy, so a set bit
        /// with occupancy already at 2 sends nothing and returns false.
        /// </summary>
        public bool traiteIPX800OneOutput(Batiment bat, int batId, int ipxId, int numInput, DateTime dt, int state)
        {
            capteur cap;
            try
            {

                cap = null;
                cap = findCapteurIPX800(batId, ipxId, numInput, (int)CAPTEUR_TYPE.IPX_800);

                if (cap == null) return false;
                state = state + 1;
                if (cap.occupancy == state) return false;

                AjouteDebugCleode(bat.id, "traiteIPX800OneOutput change state for capteur batId=" + batId + ", ipxId=" + ipxId + " sortie=" + numInput + " capteurId=" + cap.id + " state=" + state);
                myTVTHelper.TVT.tvtEVW.gereCapteurCommande(cap.id, 3, state, dt, "");
                return true;
            }
            catch (Exception e)
            {
                AjouteDebug("traiteIPX800OneOutput Exception: " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Applies one IPX800 snapshot. I1 and I2 hold input bits and O1 and O2 hold output bits.
        /// Each bit becomes one input or output number, and a change is sent only for those whose
        /// state differs from the stored sensor state.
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
                // Both the building id and the IPX800 id must be non-zero. A 0 in either drops the
                // snapshot.
                if (ipxe.ipxBatId == 0 || ipxe.ipxId == 0)
                {
                    AjouteDebug("traiteIPX800OneFile ids null!");
                    return;
                }

                // The raw values are saved before the building lookup, so they are stored even
                // when the building cannot be found in memory.
                myTVTHelper.TVT.tvtEVW.IPX800ValsLastModified(ipxe.ipxId, ipxe.I1, ipxe.I2, ipxe.O1, ipxe.O2);
                int batId = ipxe.ipxBatId;
                Batiment bat = findBatiment(batId);
                if (bat == null)
                {
                    AjouteDebug("traiteIPX800OneFile batiment NON trouve pour id=" + batId);
                    return;
                }

                // The building lock serialises this method with traiteCleodeOneFile. Each matching
                // IPX800 object is also locked while its four fields are written. The loop does
                // not stop at the first match, so every entry with that id receives the values.
                lock (bat)
                {
                    bool canSave = false;
                    bool oneSent;
                    if (bat.IPX800s != null && bat.IPX800s.Count > 0)
                    {
                        bool foundID = false;
                        for (int i = 0; i < bat.IPX800s.Count; i++)
                        {

                            if (bat.IPX800s[i].id == ipxe.ipxId)
                            {
                                lock (bat.IPX800s[i])
                                {
                                    bat.IPX800s[i].input1 = ipxe.I1;
                                    bat.IPX800s[i].input2 = ipxe.I2;
                                    bat.IPX800s[i].output1 = ipxe.O1;
                                    bat.IPX800s[i].output2 = ipxe.O2;
                                    foundID = true;
                                }
                            }
                        }
                        if (!foundID)
                        {
                            AjouteDebugCleode(bat.id, "traiteIPX800OneFile pas trouvé id=" + ipxe.ipxId + " dans ipx dans bat!!!");
                        }
                    }
                    else
                    {
                        AjouteDebugCleode(bat.id, "no IPX800 found for batiment=" + bat.name + " !!!");
                    }

                    canSave = false;
                    chargeCapteurs(bat);

                    // Bit layout: bits 0 to 29 of I1 map to inputs 1 to 30, and bits 0 to 23 of I2
                    // map to inputs 31 to 54. For example, bit 2 of I2 is input 33. The two output
                    // loops below map O1 and O2 to outputs in the same way.
                    for (int num = 0; num < 30; num++)
                    {
                        int state = 0;
                        bool active = myTVTHelper.getBitFromValue(ipxe.I1, num);
                        if (active) state = 1;
                        oneSent = traiteIPX800OneInput(bat, ipxe.ipxBatId, ipxe.ipxId, num + 1, dt, state);
                        if (oneSent) canSave = true;
                    }

                    for (int num = 0; num < 24; num++)
                    {
                        int state = 0;
                        bool active = myTVTHelper.getBitFromValue(ipxe.I2, num);
                        if (active) state = 1;
                        oneSent = traiteIPX800OneInput(bat, ipxe.ipxBatId, ipxe.ipxId, num + 31, dt, state);
                        if (oneSent) canSave = true;
                    }


                    for (int num = 0; num < 30; num++)
                    {
                        int state = 0;
                        bool active = myTVTHelper.getBitFromValue(ipxe.O1, num);
                        if (active) state = 1;
                        oneSent = traiteIPX800OneOutput(bat, ipxe.ipxBatId, ipxe.ipxId, num + 1, dt, state);
                        if (oneSent) canSave = true;
                    }

                    for (int num = 0; num < 24; num++)
                    {
                        int state = 0;
                        bool active = myTVTHelper.getBitFromValue(ipxe.O2, num);
                        if (active) state = 1;
                        oneSent = traiteIPX800OneOutput(bat, ipxe.ipxBatId, ipxe.ipxId, num + 31, dt, state);
                        if (oneSent) canSave = true;
                    }

                    // Sensors are reloaded a second time only if at least one input or output
                    // actually changed.
                    if (canSave)
                    {
                        chargeCapteurs(bat);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteIPX800OneFile Exception: " + e.Message);
            }
        }

        /// <summary>
        /// A file can hold several records separated by '!'. Each record is parsed on its own, and
        /// empty segments are ignored by the empty-string check in traiteCleodeOneFile.
        /// </summary>
        public void traiteCleodeFile(string com)
        {
            if (com == null) return;
            if (com == "") return;
            List<string> res = com.Split('!').ToList();
            if (res.Count > 0)
            {
                for (int ab = 0; ab < res.Count; ab++)
                {
                    traiteCleodeOneFile(res[ab]);
                }
            }
        }

        /// <summary>
        /// Updates one room from a Google watch notification. The expiration text is parsed with
        /// the current culture. A later date than the stored one is saved and persisted. A parse
        /// failure is logged, and the remaining steps still run.
        /// </summary>
        public void traiteGoogleNotifRoom(Room r, int val, string expirationDate)
        {
            AjouteDebug("!!!! traiteGoogleNotifRoom name=" + r.name + " val=" + val + " expirationDate="+expirationDate);

            try
            {
                DateTime dateExp = DateTime.Parse(expirationDate);
                AjouteDebug("!!!! traiteGoogleNotifRoom name=" + r.name + " après date");
                if (r.googleWatchEventDate < dateExp)
                {
                    AjouteDebug("!!!! traiteGoogleNotifRoom name=" + r.name + " update date");
                    r.googleWatchEventDate = dateExp;
                    r.faitArgument();
                    myTVTHelper.TVT.tvtEVW.RoomUpdateSQL(r);
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("chercheEvenementsMain exception error:" + e.Message);
            }
            // 1900-01-01 means "no date yet". In that case the current time is stored and
            // persisted.
            if (r.googleWatchEventDate == new DateTime(1900, 1, 1))
            {
                AjouteDebug("!!!! traiteGoogleNotifRoom save DATE for name=" + r.name);
                r.googleWatchEventDate = System.DateTime.Now;
                r.faitArgument();
                myTVTHelper.TVT.tvtEVW.RoomUpdateSQL(r);
            }


            // A watch state of 0 or 1 moves to 2, and any other value is left as it is.
            if (r.googleWatchEvent == 1 || r.googleWatchEvent == 0)
            {
                r.googleWatchEvent = 2;
            }
            // Only a value of 1 raises the signal flag. The signal date is stamped only if it is
            // still at the 1900-01-01 marker, so the first signal time is kept.
            if (val == 1)
            {
                r.googleWatchSignal = true;
                if (r.googleWatchSignalDate == new DateTime(1900, 1, 1))
                {
                    r.googleWatchSignalDate = System.DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Appends the id only if the list does not already contain it, so the list holds each id
        /// once. The empty-list branch skips the search.
        /// </summary>
        void ajouteAListeMDB(string id, ref List<string> devices)
        {
            if (devices.Count == 0)
            {
                devices.Add(id);
            }
            else
            {
                bool res = devices.Any(cus => cus == id);
                if (!res)
                {
                    devices.Add(id);
                }
            }
        }

        /// <summary>
        /// command1 carries either a Drive file URL or text that starts with a calendar id followed
        /// by '/'. The first form queues a folder id for synchronisation. The second updates the
        /// rooms that use that calendar, with var1 as the signal value and command2 as the
        /// expiration text.
        /// </summary>
        public void traiteGoogleNotif(GeneralParams gp)
        {
            try
            {
                int lastSlashIndex = 0;

                if (gp == null) return;
                if (gp.command1 == "") return;
                string toSearch = "https://www.googleapis.com/drive/v2/files/";
                if (gp.command1.StartsWith(toSearch))
                {
                    // The id is the text between the fixed Drive files prefix and the first '?'.
                    // For example, prefix + "abc?x=1" gives "abc". Without a '?' nothing is
                    // queued.
                    string idToGet = gp.command1.Substring(toSearch.Length);
                    lastSlashIndex = idToGet.IndexOf('?');
                    if (lastSlashIndex != -1)
                    {
                        idToGet = idToGet.Substring(0, lastSlashIndex);
                        AjouteDebugGoogleSync("traiteGoogleNotif directoryID=" + idToGet);
                        // The queue is filled under the same lock that geregoogleSynchroTask uses
                        // to copy and clear it. Setting googleSynchroTaskMustUpdate to 1 makes the
                        // loop synchronise on its next one-second tick instead of waiting for the
                        // periodic run.
                        lock (googleSynchroTaskDirectoryIDs)
                        {
                            googleSynchroTaskMustUpdate = 1;
                            ajouteAListeMDB(idToGet, ref googleSynchroTaskDirectoryIDs);
                        }
                        AjouteDebugGoogleSync("traiteGoogleNotif fin");
                    }

                }
                else
                {

                    // Keeps the text before the first '/' as the calendar id and writes it back
                    // into gp.command1. For example, "cal1/events" becomes "cal1". Text without a
                    // '/' is ignored.
                    lastSlashIndex = gp.command1.IndexOf('/');
                    if (lastSlashIndex == -1) return;
                    gp.command1 = gp.command1.Substring(0, lastSlashIndex);

                    // Scans every building and room of every booking element. Every room whose
                    // calendarId matches is updated, not only the first one.
                    if (p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count > 0)
                    {
                        for (int i = 0; i < p.TVTBookingElts.Count; i++)
                        {
                            TVTBookingElt tbe = p.TVTBookingElts[i];
                            // Each booking element has its own try, so an error in one element
                            // does not stop the scan of the others.
                            try
                            {
                                if (tbe.Batiments != null && tbe.Batiments.Count > 0)
                                {
                                    for (int k = 0; k < tbe.Batiments.Count; k++)
                                    {
                                        Batiment b = tbe.Batiments[k];
                                        if (b.Rooms != null && b.Rooms.Count > 0)
                                        {
                                            for (int kk = 0; kk < b.Rooms.Count; kk++)
                                            {
                                                Room r = b.Rooms[kk];
                                                AjouteDebugGoogleSync("traiteGoogleNotif compare command1=" + gp.command1 + " avec " + r.calendarId + " name=" + r.name);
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
                            catch (Exception e)
                            {
                                if (e.Message != null) AjouteDebugGoogleSync("traiteGoogleNotif exception error:" + e.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebugGoogleSync("traiteGoogleNotif1 exception error:" + e.Message);
            }
        }

        public void traiteGoogleSynchroFile(ref TVTBookingAllGoogleSync gs, string filename)
        {
        }

        /// <summary>
        /// Works as mark-and-sweep over gs.Elts, which survives between runs because
        /// geregoogleSynchroTask creates it once. Every element's done flag is cleared, then each
        /// sync_*.xml file in the googleSync folder is processed. Elements that are still not done
        /// afterwards are removed.
        /// </summary>
        public void traiteGoogleSynchro(ref TVTBookingAllGoogleSync gs)
        {
            try
            {
                AjouteDebugGoogleSync("traiteGoogleSynchro count=" + gs.Elts.Count);
                if (gs.Elts.Count > 0)
                {
                    for (int i = 0; i < gs.Elts.Count; i++)
                    {
                        gs.Elts[i].done = false;
                    }
                }


                // If this folder does not exist, GetFiles throws and the catch below logs the
                // error. In that case the sweep is skipped and no element is removed.
                string googleSyncDir = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\googleSync";

                foreach (string pathfile in System.IO.Directory.GetFiles(googleSyncDir, "sync_*.xml"))
                {
                    traiteGoogleSynchroFile(ref gs, pathfile);

                }
                if (gs.Elts.Count > 0)
                {
                    // The loop runs backwards so that RemoveAt does not shift elements that have
                    // not yet been checked.
                    for (int i = gs.Elts.Count - 1; i >= 0; i--)
                    {
                        if (!gs.Elts[i].done)
                        {
                            AjouteDebugGoogleSync("delete config for TVToolsDir " + gs.Elts[i].name);
                            gs.Elts.RemoveAt(i);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteGoogleSynchro Exception: " + e.Message);

            }

        }

        /// <summary>
        /// Each notif_*.xml file is loaded with GeneralParams.load and handled. Its path is
        /// recorded before loading, so files that load as null are also deleted. If anything in the
        /// loop throws, the deletion step is skipped and all files stay for the next call.
        /// </summary>
        public void traiteGoogleNotifs()
        {
            try
            {
                List<string> filesToDelete = new List<string>();



                string googleNotifsDir = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\googleNotifs";

                foreach (string pathfile in System.IO.Directory.GetFiles(googleNotifsDir, "notif_*.xml"))
                {
                    filesToDelete.Add(pathfile);
                    GeneralParams gp = new GeneralParams();
                    gp = gp.load(pathfile);
                    if (gp != null)
                    {
                        traiteGoogleNotif(gp);
                    }
                }
                if (filesToDelete.Count > 0)
                {
                    for (int i = 0; i < filesToDelete.Count; i++)
                    {
                        try
                        {
                            System.IO.File.Delete(filesToDelete[i]);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteGoogleNotifs Exception: " + e.Message);

            }
        }

        /// <summary>
        /// Each F_*.txt file is read whole and closed before its records are processed. Deletion
        /// happens after all files are handled. There is no per-file try here, so an exception from
        /// one file ends the scan and skips every deletion.
        /// </summary>
        public void traiteCleodeFiles()
        {
            try
            {
                List<string> filesToDelete = new List<string>();

                string cleodeFilesDir = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Cleode\\files";

                foreach (string pathfile in System.IO.Directory.GetFiles(cleodeFilesDir, "F_*.txt"))
                {
                    System.IO.StreamReader myStreamReader = new System.IO.StreamReader(pathfile);
                    string messageText = myStreamReader.ReadToEnd();
                    myStreamReader.Close();
                    myStreamReader.Dispose();
                    filesToDelete.Add(pathfile);
                    traiteCleodeFile(messageText);
                }
                if (filesToDelete.Count > 0)
                {
                    for (int i = 0; i < filesToDelete.Count; i++)
                    {
                        try
                        {
                            System.IO.File.Delete(filesToDelete[i]);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteCleodeFiles Exception: " + e.Message);

            }
        }

        /// <summary>
        /// Each F_ID_*.xml file is deserialised into an nsDataExchange. Unlike the sensor scanner,
        /// each file has its own try, so one bad file does not stop the others.
        /// </summary>
        public void traiteIPX800Files()
        {
            try
            {
                List<string> filesToDelete = new List<string>();

                string ipxFilesDir = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\IPX800\\files";

                foreach (string pathfile in System.IO.Directory.GetFiles(ipxFilesDir, "F_ID_*.xml"))
                {
                    try
                    {
                        // The file's last write time becomes the timestamp for every state change
                        // taken from it.
                        System.IO.FileInfo myFileInfo = new System.IO.FileInfo(pathfile);
                        System.IO.StreamReader myStreamReader = new System.IO.StreamReader(pathfile);
                        string messageText = myStreamReader.ReadToEnd();
                        myStreamReader.Close();
                        myStreamReader.Dispose();
                        // The path is queued for deletion before deserialisation, so files that
                        // fail to deserialise are deleted too.
                        filesToDelete.Add(pathfile);
                        nsDataExchange opt = new nsDataExchange();
                        opt = (nsDataExchange)myTVTHelper.DeserializeObjectString(messageText, opt);

                        if (opt != null)
                        {
                            traiteIPX800File(opt, myFileInfo.LastWriteTime);
                        }
                        else
                        {
                            AjouteDebug("traiteIPX800Files cannot load nsDataExchange");
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("traiteIPX800Files Exception: " + e.Message);
                    }
                }
                if (filesToDelete.Count > 0)
                {
                    for (int i = 0; i < filesToDelete.Count; i++)
                    {
                        try
                        {
                            System.IO.File.Delete(filesToDelete[i]);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteIPX800Files Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Background loop that keeps running while googleSynchroTaskState is IS_RUNNING and sleeps
        /// one second per pass. Changing that state from elsewhere stops it. The state is set to
        /// IS_FINISHED on every exit, including after an exception.
        /// </summary>
        public void geregoogleSynchroTask()
        {
            try
            {
                AjouteDebugGoogleSync("geregoogleSynchroTask");
                googleSynchroTaskState = (int)BOOKINGSYSTEMTASK.IS_RUNNING;
                googleSynchroTaskMustUpdate = 0;
                googleSynchroTaskDirectoryIDs = new List<string>();

                // lastI starts at 600, so the first pass reaches 601 and synchronises at once.
                // After that a run happens once lastI climbs from 0 back to 601, which is about
                // 601 passes of one second each, or earlier when a notification sets the flag.
                int lastI = 600;
                TVTBookingAllGoogleSync gs = new TVTBookingAllGoogleSync();
                while (googleSynchroTaskState == (int)BOOKINGSYSTEMTASK.IS_RUNNING)
                {
                    lastI++;
                    if (lastI > 600 || googleSynchroTaskMustUpdate == 1)
                    {
                        lastI = 0;
                        googleSynchroTaskDirectoryID2s = null;
                        // The queued folder ids are copied into googleSynchroTaskDirectoryID2s and
                        // the queue is cleared under the lock. Ids that arrive during the
                        // synchronisation are therefore kept for the next run. When nothing is
                        // queued, the copy stays null.
                        lock (googleSynchroTaskDirectoryIDs)
                        {
                            AjouteDebugGoogleSync("googleSynchroTaskDirectoryIDs.Count=" + googleSynchroTaskDirectoryIDs.Count);
                            if (googleSynchroTaskDirectoryIDs.Count > 0)
                            {
                                googleSynchroTaskDirectoryID2s = new List<string>();
                                for (int y = 0; y < googleSynchroTaskDirectoryIDs.Count; y++)
                                {
                                    googleSynchroTaskDirectoryID2s.Add(googleSynchroTaskDirectoryIDs[y]);
                                }
                                googleSynchroTaskDirectoryIDs.Clear();
                            }
                            googleSynchroTaskMustUpdate = 0;
                        }
                        traiteGoogleSynchro(ref gs);
                    }

                    System.Threading.Thread.Sleep(1000);
                }
                AjouteDebugGoogleSync("geregoogleSynchroTask quit");
            }
            catch (Exception e)
            {
                AjouteDebugGoogleSync("geregoogleSynchroTask Exception: " + e.Message);

            }
            googleSynchroTaskState = (int)BOOKINGSYSTEMTASK.IS_FINISHED;
        }

        /// <summary>
        /// Two names match when they are equal, or when one is the other with one of two fixed
        /// prefixes in front, such as "TR : ". Only one prefix level is handled, so "TR : TR : X"
        /// does not match "X".
        /// </summary>
        public bool compareName(string name1, string name2)
        {
            if (name1 == name2) return true;
            else if ("TR : " + name1 == name2) return true;
            else if ("TR : " + name2 == name1) return true;
            else if ("Demande d'approbation de VALMEZA : " + name2 == name1) return true;
            else if ("Demande d'approbation de VALMEZA : " + name1 == name2) return true;
            else return false;
        }
        /// <summary>
        /// Returns false as soon as any action log element's eventId equals the idEvent of re1 or
        /// re2. A null event is skipped. It returns true when there is no match, when the log is
        /// null, and when an exception occurs.
        /// </summary>
        public bool handleActionsLogEltInSynchroBoolingElt(TVTRoomEvent re1, TVTRoomEvent re2, TVTActionLog tvtActionLog)
        {
            try
            {
                if (tvtActionLog == null) return true;
                if (tvtActionLog.BElts.Count > 0)
                {
                    for (int i = 0; i < tvtActionLog.BElts.Count; i++)
                    {
                        if (re1 != null)
                        {
                            if (tvtActionLog.BElts[i].eventId == re1.idEvent)
                            {
                                AjouteDebug("handleActionsLogEltInSynchroBoolingElt found R1=" + re1.name + " id=" + re1.idEvent);
                                return false;
                            }

                        }
                        if (re2 != null)
                        {
                            if (tvtActionLog.BElts[i].eventId == re2.idEvent)
                            {
                                AjouteDebug("handleActionsLogEltInSynchroBoolingElt found R2=" + re2.name + " id=" + re2.idEvent);
                                return false;
                            }

                        }
                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("handleActionsLogEltInSynchroBoolingElt exception: " + e.Message);
            }
            return true;
        }

    }
}
