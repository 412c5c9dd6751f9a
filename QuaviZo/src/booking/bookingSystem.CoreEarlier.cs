/*
 * Sets up and runs the room booking engine. The constructor opens the logs, builds the helper,
 * creates the working folders and reads a debug id and the visitor JSON configuration. For
 * database type 2 it then loads the booking elements and, in mode 0, drops disabled ones, attaches
 * their buildings, writes the IPX800 config, saves the parameters and starts the background tasks.
 * The other members work on the shared state the constructor leaves behind (`p`, `myTVTHelper`,
 * `config`): they rebuild visitor XML files from room events, refresh one room on demand, consume
 * job files, encrypt or decrypt strings, and route event create, get and delete calls to the
 * calendar back-end chosen by each element's `mode`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TVTBooking2.TVToolsService;
using QuaviZo.Helper;
using QuaviZo.sources;
using DDay.iCal;


namespace QuaviZo.booking
{
    partial class bookingSystem
    {

        /// <summary>
        /// Root folder given to the constructor; the `jobsV2`, `errorJobs`, `googleNotifs` and
        /// `IPX800\files` working folders and the `misc` paths are built under it.
        /// </summary>
        public string TVToolsDir;

        public string TVToolsOptionsDir;

        /// <summary>
        /// Created in the constructor and used by nearly every method here for database access,
        /// logging and folder creation; it can be null if the helper's constructor throws, and then
        /// the later setup steps fail and are logged.
        /// </summary>
        public helper myTVTHelper;

        public TVToolsService1 oservice;

        /// <summary>
        /// Caps the static `logfile` at 2 * 1024 * 1024 = 2,097,152 bytes by deleting the whole
        /// file once it is larger, so the next `AjouteDebug2` starts a fresh file; a missing file
        /// makes `FileInfo.Length` throw, and that is swallowed.
        /// </summary>
        public static void verifieDebug2()
        {
            try
            {
                long length = 0;
                FileInfo fi = new FileInfo(logfile);
                length = fi.Length;
                if (length > 2 * 1024 * 1024)
                {
                    File.Delete(logfile);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Applies the same 2 MB delete-when-larger rule to any given path; the constructor uses it
        /// for `LogSynchro.txt` in mode 0, and any IO exception is ignored.
        /// </summary>
        public static void verifieDebugCustom(string logfile)
        {
            try
            {
                long length = 0;
                FileInfo fi = new FileInfo(logfile);
                length = fi.Length;
                if (length > 2 * 1024 * 1024)
                {
                    File.Delete(logfile);
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Appends one line, made of `DateTime.Now` and the message joined by a colon, to the
        /// static `logfile`, creating the file if it does not exist. It opens and closes the writer
        /// on every call, and any exception is dropped, so logging never reaches the caller.
        /// </summary>
        static void AjouteDebug2(string mes)
        {
            try
            {

                StreamWriter swd1;
                if (File.Exists(logfile))
                {
                    swd1 = File.AppendText(logfile);
                }
                else
                {
                    swd1 = File.CreateText(logfile);
                }
                swd1.WriteLine(DateTime.Now.ToString() + ":" + mes);
                swd1.Flush();
                swd1.Close();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Loaded from `idDebug.txt` under the local directory during construction; it stays 0 when
        /// that file is missing or its content does not parse as an integer.
        /// </summary>
        public int idDebug = 0;

        string tvtoolsDir = "";

        // las erreur de connexion signalée
        public string error = "";

        /// <summary>
        /// Set true once the helper loads without an error string; on the type-2 database path it
        /// is set again, true only if at least one booking element remains.
        /// </summary>
        public bool success = false;

        // New param stuff
        public TVTBookingParam p = null;

        public TVTDisposition tvtDispo = null;

        bool currentDay = false;

        public bool mustTLS10 = false;

        public bool mustCleode = false;

        public List<Task> tasks = null;

        public List<int> taskStates = null;

        public Task capteurTask = null;

        public int capteurTaskState = 0;

        /// <summary>
        /// Base folder for `masterLog1.txt`; it must be set before any `AjouteDebug2` call because
        /// that method writes to the static `logfile` built from it.
        /// </summary>
        public string localDir = "";

       // google synchro task
        public Task googleSynchroTask = null;

        public int googleSynchroTaskState = 0;

        public int googleSynchroTaskMustUpdate = 0;

        public List<string> googleSynchroTaskDirectoryIDs = null;

        public List<string> googleSynchroTaskDirectoryID2s = null;

        /// <summary>
        /// Stored from the constructor argument; in the shown code it is only written to the log.
        /// </summary>
        public string paramsC = "";

        public TVTBookingSynchro bs = null;

        DateTime lastTraiteErreurs = new DateTime(2018, 1, 1);

        /// <summary>
        /// Describes a named, string-typed extended property `tvt1` under a fixed property-set
        /// GUID, in the form Exchange Web Services needs for reading or writing that property on
        /// calendar items.
        /// </summary>
        readonly Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition _extendedPropEventId =
               new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(
                  new Guid("{" + "00020329-0000-0000-C000-000000000046" + "}"),
                  "tvt1",
                  Microsoft.Exchange.WebServices.Data.MapiPropertyType.String);

        /// <summary>
        /// `mode` 0 is the full service start (TLS setting, log trimming, element filtering, IPX
        /// file, background tasks); any other mode only loads and saves the parameters. Every
        /// failure is logged rather than thrown, so the caller checks `success`, `p` and `error`
        /// afterwards.
        /// </summary>
        public bookingSystem(string TVToolsDir1, string localDir1, int mode, string paramsC1)
        {
            localDir = localDir1;
            // `logfile` is static, so this assignment redirects `AjouteDebug2` and `verifieDebug2`
            // for every instance; it has to come before those calls below.
            logfile = localDir + "\\masterLog1.txt";

            verifieDebug2();
            AjouteDebug2("enter init TVTBooking");
            paramsC = paramsC1;

            AjouteDebug2("paramsC=" + paramsC);

            // Assigning `Tls12` replaces the process-wide protocol set, so every later HTTPS
            // connection in the process uses TLS 1.2.
            if (mode == 0)
            {
                // adapté a Windows7
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            }

            // Resets the result state so that an early failure leaves `success` false and `p` and
            // `tasks` null.
            success = false;
            p = null;
            error = "";
            tasks = null;
            this.TVToolsDir = TVToolsDir1;

            try
            {
                // The helper reports problems through its `error` string rather than an exception;
                // `success` becomes true only when that string is empty.
                myTVTHelper = new helper(localDir, TVToolsDir, "logBookings");
                if (myTVTHelper.error != "")
                {
                    AjouteDebug2("myTVTHelper error: " + myTVTHelper.error);
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug2("myTVTHelper Exception: " + ex.Message);
            }
            string lf = "";
            if (mode == 0)
            {
                verifieDebugLum();
                verifieDebugGoogleSync();
                // This null check only protects the `LogSynchro.txt` path. If the helper is null,
                // the first `creeTousDirectory` call below throws, and the outer catch logs it and
                // skips the rest of setup.
                if (myTVTHelper != null)
                {
                    lf = myTVTHelper.TVToolsOptionsDir + "\\prive\\dotnet\\TVTBooking\\LogSynchro.txt";
                    verifieDebugCustom(lf);
                }
            }

            try
            {
                // Each call gets a file path inside one working folder: `jobsV2` (which
                // `getJobFilesListV2` reads), `errorJobs`, `googleNotifs` and `IPX800\files`.
                string fichier = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\jobsV2\\test.txt";
                myTVTHelper.creeTousDirectory(fichier);

                fichier = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\errorJobs\\test.txt";
                myTVTHelper.creeTousDirectory(fichier);

                fichier = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\googleNotifs\\test.txt";
                myTVTHelper.creeTousDirectory(fichier);

                fichier = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\IPX800\\files\\test.txt";
                myTVTHelper.creeTousDirectory(fichier);

                try
                {
                    // This path uses `TVToolsLocalDirectory`, not `TVToolsDir`. Read or parse
                    // errors are swallowed, so `idDebug` keeps its previous value of 0.
                    lf = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\idDebug.txt";
                    if (File.Exists(lf))
                    {
                        StreamReader sr = new StreamReader(lf);
                        string content = sr.ReadToEnd();
                        sr.Close();
                        sr.Dispose();
                        idDebug = Int32.Parse(content);
                    }
                }
                catch
                {

                }


                // Database setup runs only when the helper loaded cleanly; otherwise only the
                // `success=false` line is logged.
                if (success)
                {
                    // pour les RENMEVIA visiteurs
                    try
                    {
                       
                        // If the file is missing, `config` keeps its current value;
                        // `ProcessRENMEVIAVisiteurs` returns early while it is null. Any exception
                        // here is logged, and setup continues with the database.
                        if (File.Exists(RENMEVIAVisiteurConfigPath))
                        {

                            var configContenu = File.ReadAllText(RENMEVIAVisiteurConfigPath);

                            config = Newtonsoft.Json.JsonConvert.DeserializeObject<RENMEVIAVisiteurConfig>(configContenu);

                            if (config == null)
                            {
                                AjouteDebug("RENMEVIAVisiteur configuration not well loaded");
                            }else
                            {
                                // Deserialization can give a config whose `Items` is null, so the
                                // count is logged only when the list exists.
                                if (config.Items != null)
                                    AjouteDebug("RENMEVIAVisiteur item count=" + (config.Items.Count()).ToString());
                            }

                        }
                        else
                        {
                            AjouteDebug("no RENMEVIAVisiteur configuration found for path" + RENMEVIAVisiteurConfigPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("RENMEVIAVisiteur Exception: " + ex.Message);
                    }
                    // Only `typeBase` 2 is handled; any other value records the "not a SQL Server
                    // Database!" error and leaves `p` null.
                    int stype = myTVTHelper.mySingletonForTVT.myTVTOptions.typeBase;


                    switch (stype)
                    {
                        case 2:
                            {
                                // The database definition is updated before the user list and
                                // booking elements are read from it.
                                myTVTHelper.TVT.tvtEVW.updateDatabaseDefinition();
                                myTVTHelper.TVT.tvt.TVTUserL = myTVTHelper.TVT.tvtEVW.getTVTUserList(myTVTHelper.TVT.selectedCompaniesLevel, false);
                              

                                p = new TVTBookingParam();

                                // The elements are read for the selected companies level; this
                                // list becomes the working set for every other method via `p`.
                                p.TVTBookingElts = myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(myTVTHelper.TVT.selectedCompaniesLevel, 0);

                                // Filtering and building loading happen only in mode 0 and only
                                // when elements were returned; in other modes the elements are
                                // saved without `Batiments` being loaded here.
                                if (mode == 0 && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
                                {
                                    // The loop walks backwards so that `RemoveAt(j)` only shifts
                                    // elements already visited. For example, removing index 3 of 5
                                    // leaves indices 0 to 2, which are still to be checked, in
                                    // place.
                                    for (int j = p.TVTBookingElts.Count - 1; j >= 0 ; j--)
                                    {
                                        bool cont = true;
                                        // A set bit 24 in `Flags1` is logged as "solution is
                                        // disabled" and removes the element.
                                        bool mf1 = getBitFromValue(p.TVTBookingElts[j].Flags1, 24);

                                        // These three filenames are removed whatever their flag
                                        // bits say.
                                        if (p.TVTBookingElts[j].filename == "FFA.xml" || p.TVTBookingElts[j].filename == "gpsa3.xml" || p.TVTBookingElts[j].filename == "Dorrera Office365")
                                        {
                                            mf1 = true;
                                        }

                                        if (mf1)
                                        {
                                            cont = false;
                                            myTVTHelper.AjouteDebug("booking remove " + p.TVTBookingElts[j].filename + " because solution is disabled");
                                            p.TVTBookingElts.RemoveAt(j);

                                        }else
                                        {
                                            myTVTHelper.AjouteDebug("booking keep " + p.TVTBookingElts[j].filename);
                                        }

                                        
                                        // `cont` stops the building lookup after a removal, when
                                        // index `j` no longer refers to the element just checked.
                                        if (cont)
                                        {
                                            // Buildings are loaded per element by its `idBElt`;
                                            // `generateIPXFile` walks these `Batiments` lists
                                            // afterwards.
                                            p.TVTBookingElts[j].Batiments = myTVTHelper.TVT.tvtEVW.getBatimentSQL(p.TVTBookingElts[j].idBElt, 0);
                                        }
                                    }
                                    // Called after the loop so every kept element already has its
                                    // buildings and IPX800 lists.
                                    if (mode == 0)
                                    {
                                        generateIPXFile();
                                    }
                                    
                                }
                                // If filtering leaves no element, `p` becomes null and `success`
                                // false; methods that test `p`, such as `findRoom`, then answer
                                // "no booking element!".
                                if (p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
                                {
                                    // sauvegarde des paramètres dans un fichier
                                    p.putParams();

                                    if (mode == 0)
                                    {
                                        myTVTHelper.AjouteDebug("booking initialized with " + p.TVTBookingElts.Count.ToString() + " elements");

                                        // The final value of `maxEvents` is 1000 whatever value
                                        // was loaded.
                                        if (p.maxEvents < 50)
                                            p.maxEvents = 50;

                                        p.maxEvents = 1000;

                                        // The Google synchro task, the sensor task and the main
                                        // task are started in that order, and only in mode 0 after
                                        // the parameters are saved.
                                        startGoogleSynchroTask();
                                        startCapteurTask();

                                        startTask();
                                    }

                                    success = true;
                                }
                                else
                                {
                                    p = null;
                                    success = false;
                                }

                                // The `Cleode\files` and `Messages` folders under the local
                                // directory are created whether or not any elements remained.
                                lf = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Cleode\\files\\toto.txt";
                                myTVTHelper.creeTousDirectory(lf);

                                lf = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Messages\\toto.txt";
                                myTVTHelper.creeTousDirectory(lf);
                                break;
                            }
                        default:
                            {
                                // The error text is kept in `error` for the caller; `p` stays
                                // null.
                                error = "not a SQL Server Database!";
                                AjouteDebug(error);
                                break;
                            }
                    }
                }
                else
                {
                    AjouteDebug2("success=false!");
                }
            }
            catch (Exception ex)
            {
                // The exception is written to both logs because the helper-side log may not be
                // usable when setup fails.
                AjouteDebug("bookingSystem Exception: " + ex.Message);
                AjouteDebug2("bookingSystem Exception: " + ex.Message);
            }
            AjouteDebug2("quit init TVTBooking");
        }


        /// <summary>
        /// Groups IPX800 units by building id in `dom`. If an entry for `bat.id` exists, the unit
        /// is appended to it; otherwise a new entry is created with the building's two sensor
        /// fields. For example, building 7 with two units gives one entry holding both. A null
        /// `dom` or `dom.domBats` returns without change.
        /// </summary>
        public void generateIPXFile1(ref domoticServerExchange dom, Batiment bat, IPX800 ipx)
        {
            if (dom == null || dom.domBats == null)
                return;

            for (int j = 0; j < dom.domBats.Count; j++)
            {
                if (dom.domBats[j].batId == bat.id)
                {
                    dom.domBats[j].ipx800s.Add(ipx);
                    return;
                }
            }
            domoticServerExchangeBat dx1 = new domoticServerExchangeBat();
            dx1.zigbeeCapteur = bat.capteur;
            dx1.zigbeeCapteurLum = bat.capteurLum;
            dx1.batId = bat.id;
            dx1.ipx800s.Add(ipx);
            dom.domBats.Add(dx1);

        }



        /// <summary>
        /// Rebuilds a visitor display file from a room's events. It loads the `myXML` at `name`,
        /// empties every field's records, then writes one row per event: order, index, guest
        /// columns, start and end. The file is saved to `name` and `name.old`. It returns null when
        /// the file is unusable, has no room id, or an exception occurs.
        /// </summary>
        myXML transformeRENMEVIAVisiteur(string name, bool justCurrentDay) {
            try
            {
                myXML xml = new myXML();

                xml = xml.loadMyXML(name);

              
                // At least two fields are needed because the first two columns of each row hold
                // the order and the index; the first field must also have a records list.
                if (xml == null || xml.fields==null || xml.fields.Count < 2 || xml.fields[0].records==null)
                {
                    AjouteDebug("transformeRENMEVIAVisiteur return null");
                    return null;
                }

                // `canvaType` carries the room id used to query events; 0 means no room is
                // configured.
                if (xml.canvaType == 0)
                {
                    AjouteDebug("transformeRENMEVIAVisiteur pas de roomId dans canvaType");
                    return null;
                }

               

                // Every field is emptied so the file is rebuilt from scratch; when no events are
                // found, it is saved with empty columns.
                for(int i = 0; i < xml.fields.Count; i++)
                {
                    xml.fields[i].records = new List<myRecord>();
                }

                int roomId = xml.canvaType;

                DateTime dt = System.DateTime.Now;

                // filtre des evenements

                // normal  =1
                // à venir =2
                // en cours=3
                // passé   =4 
                // avec startDate=5
                // today =  6

                List<TVTRoomTVToolsEventBDD> events = null;

                // Filter code 1 is "normal" and 6 is "today", per the table above; for today the
                // reference time is first cut back to midnight of the current day.
                if (!justCurrentDay)
                {
                    events = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(roomId, "", 1, dt, 1);
                }else
                {
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                    events = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(roomId, "", 6, dt, 1); // aujourd'hui
                }
                    if (events != null && events.Count > 0)
                {
                    // Sorting and then reversing puts the events in the reverse of their own
                    // comparison order before the rows are numbered.
                    events.Sort();

                    events.Reverse();

                    // The guest column count is fixed by the first event whose title splits into
                    // more than three parts, so later rows are cut or padded to that width.
                    int guestCount = 0;

                    int iordre = 0;

                    for (int i = 0; i < events.Count; i++)
                    {
                        // The title holds the guest values separated by `|`.
                        string guests = events[i].title;

                        int k = 0;

                        // The first two columns of a row both receive the 1-based position of the
                        // event, so the first event gets "1" in both.
                        iordre = i + 1;

                        myRecord rec1 = new myRecord();
                        rec1.val = iordre.ToString() ; // order
                        xml.fields[k++].records.Add(rec1);

                        rec1 = new myRecord();
                        rec1.val = iordre.ToString() ; // index
                        xml.fields[k++].records.Add(rec1);



                        // Guests fill columns from index 2 up to, but not including, the last two
                        // columns, which are kept for start and end. Example with 9 fields and
                        // title `A|B|C|D|E`: `k` runs from 2 while below 7, so all five guests
                        // land in columns 2 to 6, `guestCount` becomes 5, and start and end go to
                        // columns 7 and 8.
                        if (guests != "")
                        {
                            List<string> guestslist = guests.Split(new char[] { '|' }).ToList();

                            // Three or fewer parts are treated as no guest list: the row gets
                            // empty guest cells only when `guestCount` is already known, and none
                            // otherwise.
                            if (guestslist != null && guestslist.Count > 3)
                            {
                                int j = 0;
                                // Once `guestCount` is set, extra guests beyond it are dropped,
                                // and the loop also stops before the two date columns.
                                for (j = 0; j < guestslist.Count && k < xml.fields.Count-2 && (j<guestCount || guestCount==0); j++)
                                {
                                    rec1 = new myRecord();
                                    rec1.val = guestslist[j];
                                    xml.fields[k++].records.Add(rec1);
                                }
                                if (guestCount == 0)
                                {
                                    guestCount = j;
                                } else
                                {
                                    // Shorter guest lists are padded with empty cells up to
                                    // `guestCount`, so the columns stay aligned with the first
                                    // full row.
                                    if (j < guestCount)
                                    {
                                        for (; j < guestCount; j++)
                                        {
                                            rec1 = new myRecord();
                                            rec1.val = "";
                                            xml.fields[k++].records.Add(rec1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (guestCount != 0)
                                {
                                    for(int j=0;j< guestCount; j++)
                                    {
                                        rec1 = new myRecord();
                                        rec1.val = "";
                                        xml.fields[k++].records.Add(rec1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (guestCount != 0)
                            {
                                for (int j = 0; j < guestCount; j++)
                                {
                                    rec1 = new myRecord();
                                    rec1.val = "";
                                    xml.fields[k++].records.Add(rec1);
                                }
                            }
                        }

                        rec1 = new myRecord();
                        // The sentinel date compared here means "no date" and gives an empty cell;
                        // real values are written as `dd/MM/yyyy HH:mm`.
                        if (events[i].StartDate != new DateTime(1900,1,1))
                        {
                            rec1.val = events[i].StartDate.ToString("dd/MM/yyyy HH:mm");
                               
                        }
                        else
                        {
                            rec1.val = "";
                        }
                        xml.fields[k++].records.Add(rec1);

                        rec1 = new myRecord();
                        if (events[i].EndDate != new DateTime(1900, 1, 1))
                        {
                            // An end time of exactly 23:59 is written as an empty cell, so events
                            // that run to the end of the day show no end.
                            if (events[i].EndDate.Hour == 23 && events[i].EndDate.Minute == 59)
                            {
                                rec1.val = "";
                            } else
                            {
                                rec1.val = events[i].EndDate.ToString("dd/MM/yyyy HH:mm");
                            }
                                
                        }
                        else
                        {
                            rec1.val = "";
                        }
                        xml.fields[k++].records.Add(rec1);
                    }

                }
                else
                {
                    AjouteDebug("transformeRENMEVIAVisiteur aucun event ou mauvaise configuration (roomId=" +xml.canvaType.ToString() + ")");
                }

                // A save error is only logged; the `.old` copy is still written and the object is
                // still returned.
                xml.saveMyXML(name,false,false);
                if (xml.error != null && xml.error != "" ){
                    AjouteDebug("transformeRENMEVIAVisiteur for name=" + name + " xml.error=" + xml.error);
                }

                xml.saveMyXML(name + ".old", false, false);

                return xml;

            }
            catch (Exception ex)
            {
                AjouteDebug("transformeRENMEVIAVisiteur error: " + ex.Message);

            }
            // Reached only after an exception, which is logged.
            return null;
        }


        /// <summary>
        /// Rebuilds the visitor file of every configuration item whose `RoomId` equals the given
        /// room, so two items for one room are both processed. An exception on one item is logged
        /// and the loop moves to the next item; the rebuilt XML objects are not used.
        /// </summary>
        public void ProcessRENMEVIAVisiteurs(int RoomId)
        {
            try
            {
                if (config == null)
                {
                    AjouteDebug("ProcessRENMEVIAVisiteurs: pas de configuration trouvée à " + RENMEVIAVisiteurConfigPath);
                    return;
                }

                if (config.Items == null || config.Items.Count == 0)
                {
                    AjouteDebug("ProcessRENMEVIAVisiteurs: aucun item à traiter");
                    return;
                }

                AjouteDebug("ProcessRENMEVIAVisiteurs for rommId=" + RoomId.ToString());

                // Parcours de la classe RENMEVIAVisiteurConfig
                foreach (var item in config.Items)
                {
                    try
                    {
                        if (RoomId == item.RoomId)
                        {
                            AjouteDebug("ProcessRENMEVIAVisiteurs: doit traiter " + item.RoomId.ToString() + " path=" + item.MyXMLPath);
                            myXML xml = transformeRENMEVIAVisiteur(item.MyXMLPath, item.JustCurrentDay);
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("ProcessRENMEVIAVisiteurs: erreur pour roomId=" + item.RoomId.ToString() + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ProcessRENMEVIAVisiteurs error: " + ex.Message);
            }
        }





        /// <summary>
        /// Collects every IPX800 from every building of every booking element into `dom`, merged by
        /// building id through `generateIPXFile1`. It serializes the result to `IPX800\config.xml`
        /// under the options folder. When nothing is found, nothing is written and any previous
        /// file stays. It needs `p` to be set; any exception, including a null `p`, is logged.
        /// </summary>
        public void generateIPXFile()
        {
            try
            {
                domoticServerExchange dom = new domoticServerExchange();

                if (p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
                {
                    for (int i = 0; i < p.TVTBookingElts.Count; i++)
                    {
                        if (p.TVTBookingElts[i].Batiments != null && p.TVTBookingElts[i].Batiments.Count > 0)
                        {
                            for (int j = 0; j < p.TVTBookingElts[i].Batiments.Count; j++)
                            {
                                if (p.TVTBookingElts[i].Batiments[j].IPX800s != null && p.TVTBookingElts[i].Batiments[j].IPX800s.Count > 0)
                                {
                                    for (int k = 0; k < p.TVTBookingElts[i].Batiments[j].IPX800s.Count; k++)
                                    {
                                        generateIPXFile1(ref dom, p.TVTBookingElts[i].Batiments[j], p.TVTBookingElts[i].Batiments[j].IPX800s[k]);
                                    }
                                }
                            }
                        }
                    }
                }
                if (dom.domBats != null && dom.domBats.Count > 0)
                {
                    AjouteDebug("generateIPXFile save " + dom.domBats.Count.ToString() + " record");
                    string ser1 = myTVTHelper.SerializeObject(dom);

                    string outputFilename = myTVTHelper.TVToolsOptionsDir + "\\prive\\dotnet\\TVTBooking\\IPX800\\config.xml";

                    myTVTHelper.creeTousDirectory(outputFilename);

                    // `File.CreateText` overwrites an existing file, so the config always reflects
                    // the current element list.
                    StreamWriter sw = File.CreateText(outputFilename);
                    sw.Write(ser1);

                    sw.Close();
                    sw.Dispose();
                }else
                {
                    AjouteDebug("generateIPXFile nothing to save!!!");
                }
            }catch(Exception ex)
            {
                AjouteDebug("generateIPXFile Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// Handles an on-demand refresh of one room whose id is in `gp.command1`; text that is not
        /// a number becomes 0. The reply always has `com` 10. Every lookup failure sets `var1` to 1
        /// with a message in `command1`. After the fetch, `var1` is 0 when `chercheEvenementsRoom`
        /// returns a non-empty string, and 1 with a message when it returns an empty one.
        /// </summary>
        public GeneralParams findRoom(GeneralParams gp, bool crypted)
        {
            GeneralParams gpr = new GeneralParams();

            gpr.com = 10;

            int ii = 0;

            try
            {

                ii = Int32.Parse(gp.command1);
            }
            catch
            { }

            if (p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
            {
                Room room = myTVTHelper.TVT.tvtEVW.findRoom(myTVTHelper.TVT.selectedCompaniesLevel, ii);
                if (room != null)
                {
                    // A set bit 6 in the room's `Flags1` gives the "room is disabled" answer.
                    bool rd = getBitFromValue(room.Flags1, 6);
                    if (!rd)
                    {

                    Batiment bat = myTVTHelper.TVT.tvtEVW.findBatiment(room.site);

                    if (bat != null)
                    {
                        // Only the first element whose `idBElt` equals the building's `bookingElt`
                        // is used; the method returns from inside this loop.
                        for (int i = 0; i < p.TVTBookingElts.Count; i++)
                        {
                            if (p.TVTBookingElts[i].idBElt == bat.bookingElt)
                            {
                                // The building and room are attached before `putParams`, so the
                                // saved parameters include them.
                                p.TVTBookingElts[i].metArgument();
                                p.TVTBookingElts[i].Batiments.Add(bat);
                                bat.Rooms.Add(room);
                                // sauvegarde de param
                                p.putParams();

                                // An empty marker file `misc\booking\<id>.txt` (for example
                                // `42.txt`) is created before the fetch and deleted after it
                                // whatever the outcome; failures to create or delete it are
                                // ignored.
                                String fn = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + ii.ToString() + ".txt";
                                try
                                {
                                    myTVTHelper.creeTousDirectory(fn);
                                    StreamWriter sw;
                                    sw = File.CreateText(fn);
                                    sw.Close();
                                    sw.Dispose();
                                }
                                catch
                                {

                                }
                                try
                                {
                                    List<GeneralParams> gpl = new List<GeneralParams>();
                                    gpl.Add(gp);

                                    // The request is passed on as a one-item list so the fetch
                                    // receives the caller's `GeneralParams`.
                                    string erreur = chercheEvenementsRoom(p.TVTBookingElts[i], bat, room, true, 1, gpl,true,false);

                                    if (erreur != "")
                                    {
                                        gpr.var1 = 0;
                                    }
                                    else
                                    {
                                        gpr.var1 = 1;
                                        gpr.command1 = "cannot get datas for room id=" + ii.ToString() + " name=" + room.name;
                                    }

                                    // The room connection is closed only when the fetch returns
                                    // normally; the exception path does not reach this call.
                                    room.closeConnection();
                                }
                                catch (Exception ex)
                                {

                                    AjouteDebug("chercheEvenementsBatiment1 Exception: " + ex.Message);
                                    gpr.var1 = 1;
                                    gpr.command1 = "cannot get datas for room id=" + ii.ToString() + " name=" + room.name + " exception=" + ex.Message;
                                }
                                try
                                {
                                    System.IO.File.Delete(fn);
                                }
                                catch
                                {

                                }
                                return gpr;
                            }
                        }
                        // Reached only when no booking element matched the building.
                        gpr.var1 = 1;
                        gpr.command1 = "cannot find booking configuration for room id=" + ii.ToString() + " name=" + room.name;
                    }
                    else
                    {
                        gpr.var1 = 1;
                        gpr.command1 = "cannot find batiment for room id=" + ii.ToString() + " name=" + room.name;
                    }
                    }
                    else
                    {
                        gpr.var1 = 1;
                        gpr.command1 = "room is disabled";
                    }
                }
                else
                {
                    gpr.var1 = 1;
                    gpr.command1 = "cannot find room id=" + ii.ToString();
                }

            }
            else
            {
                gpr.var1 = 1;
                gpr.command1 = "no booking element!";
            }
            return gpr;
        }


        /// <summary>
        /// Consumes the job files of one room from `jobsV2`. A file matches when its name starts
        /// with `config_&lt;id&gt;_`; id 12 matches `config_12_a` but not `config_123_a`, thanks to
        /// the trailing underscore. Every matched file is deleted after the scan, including files
        /// that failed to load, so each job is read once. Returns null when no file loaded or the
        /// folder cannot be read.
        /// </summary>
        public List<GeneralParams> getJobFilesListV2(int id)
        {
            List<GeneralParams> gpl = null;

            List<string> jobFiles = null;
            try
            {
                string path = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\jobsV2";
                int count = 0;

                string prefixe = "config_" + id.ToString() + "_";
                foreach (var filename in Directory.GetFiles(path))
                {
                    string name = Path.GetFileName(filename);
                    if (name.StartsWith(prefixe))
                    {
                        {
                            if (jobFiles == null)
                                jobFiles = new List<string>();

                            jobFiles.Add(filename);
                            try
                            {
                                GeneralParams gp = new GeneralParams();

                                // `load` returns a new object or null; a null result is only
                                // logged in debug mode and the file still counts toward `count`.
                                gp = gp.load(filename);

                                if (gp == null)
                                {
                                    if (p.modeDebug)
                                        AjouteDebug("pas pu charger GeneralParam: " + filename);
                                }
                                else
                                {
                                    if (gpl == null)
                                        gpl = new List<GeneralParams>();
                                    gpl.Add(gp);
                                    if (p.modeDebug)
                                        AjouteDebug("one NV commande for room id " + id.ToString());
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ex.Message != null)
                                {
                                    string mes = "getJobFilesListV2 error1=" + ex.Message;
                                    AjouteDebug(mes);
                                }
                            }
                            count++;
                        }
                    }
                }

                if (p.modeDebug)
                {
                    if(count!=0)
                     AjouteDebug("getJobFilesList id=" + id.ToString() + " count=" + count.ToString());
                }

                // Deletion happens after the whole scan so that each file has been read before it
                // is removed.
                deleteJobFilesList(jobFiles);

            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    string mes = "getJobFilesListV2 error=" + ex.Message;
                    AjouteDebug(mes);
                }

            }
            return gpl;
        }

        /// <summary>
        /// meeting bookings and callings booking v2
        /// </summary>
        /// <param name="t"></param>
        public void getMeetingJobsV2(TVTBookingElt t)
        {


        }

        public void createMeeting(TVTBookingElt t, int roomID, string subject, string description, string attendees, string emails, DateTime start, DateTime end)
        {
            return;
        }


        /// <summary>
        /// Decrypts a hex-encoded string with AES-256 in CBC mode through Chilkat `Crypt2`, using
        /// the fixed IV and key set below. It uses the same settings as `encryptStringAndroid`, so
        /// each reverses the other. Empty input and any exception give an empty result.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        public string decryptStringAndroid(string source)
        {
            string destination = "";
            if (source == "")
                return destination;
            try
            {
                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();

                //  Algorithms include:
                //  (notes: 3des requires 24/32/40/48 hex char key)
                //  aes: requires 16/24/32 hex char key
                //  blowfish2: requires 16 hex char key
                //  rc2: requires 2-128 hex char key
                //  rc4: requires 5-256 hex char key
                //  rc5: requires 2-128 hex char key
                //  twofish: requires 16/24/32 hex char key
                //  des: requires 16 hex char key
                crypt.CryptAlgorithm = "aes";


                crypt.CipherMode = "cbc";
                // A 256-bit key length means the key is 32 bytes, that is 64 hex characters.
                crypt.KeyLength = 256;
                crypt.PaddingScheme = 0;
                // Hex encoding mode makes `DecryptStringENC` read its input as hex text, and
                // `EncryptStringENC` write its output as hex.
                crypt.EncodingMode = "hex";
                string ivHex = "000102030405060708090A0B0C0D0E0F";

                crypt.SetEncodedIV(ivHex, "hex");
                string keyHex = "<AES_KEY_HEX>";
                crypt.SetEncodedKey(keyHex, "hex");

                destination = crypt.DecryptStringENC(source);
            }
            catch (Exception ex)
            {
                AjouteDebug("decryptStringAndroid Exception: " + ex.Message);
            }
            return destination;
        }

        /// <summary>
        /// Encrypts a string with the same algorithm, mode, key length, padding scheme, IV and key
        /// as `decryptStringAndroid`, and returns the ciphertext as hex; empty input or an
        /// exception gives an empty result.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        public string encryptStringAndroid(string source)
        {
            string destination = "";
            if (source == "")
                return destination;
            try
            {
                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();

                //  Algorithms include:
                //  (notes: 3des requires 24/32/40/48 hex char key)
                //  aes: requires 16/24/32 hex char key
                //  blowfish2: requires 16 hex char key
                //  rc2: requires 2-128 hex char key
                //  rc4: requires 5-256 hex char key
                //  rc5: requires 2-128 hex char key
                //  twofish: requires 16/24/32 hex char key
                //  des: requires 16 hex char key
                crypt.CryptAlgorithm = "aes";

                crypt.CipherMode = "cbc";
                crypt.KeyLength = 256;
                crypt.PaddingScheme = 0;
                crypt.EncodingMode = "hex";
                string ivHex = "000102030405060708090A0B0C0D0E0F";

                crypt.SetEncodedIV(ivHex, "hex");
                string keyHex = "<AES_KEY_HEX>";
                crypt.SetEncodedKey(keyHex, "hex");

                destination = crypt.EncryptStringENC(source);
            }
            catch (Exception ex)
            {
                AjouteDebug("encryptStringAndroid Exception: " + ex.Message);
            }
            return destination;
        }

        /// <summary>
        /// Deletes each listed file separately, so one failure is logged and the rest are still
        /// attempted; a null or empty list does nothing.
        /// </summary>
        public void deleteJobFilesList(List<string> jobFiles)
        {
            if (jobFiles != null && jobFiles.Count > 0)
            {
                for (int j = 0; j < jobFiles.Count; j++)
                {
                    try
                    {
                        File.Delete(jobFiles[j]);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message != null)
                        {
                            string mes = "cannot delete " + jobFiles[j] + " error=:" + ex.Message;
                            AjouteDebug(mes);
                        }
                    }
                }
                jobFiles = null;
            }
        }

        /// <summary>
        /// création d'un event dans le calendrier du serveur (ou google calendar)
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bat"></param>
        /// <param name="r"></param>
        /// <param name="rev"></param>
        /// <returns></returns>
        public async Task<string> creeEvent(TVTBookingElt t, Batiment bat, Room r, TVTRoomEventBDD rev)
        {
            // Bit 15 of `Flags1` chooses Microsoft Graph, but only for mode 1. Mode 0 goes to the
            // synchronous `creeEventG`, and any other mode returns an empty string, as does any
            // exception, which is logged.
            bool use_microsoft_graph = getBitFromValue(t.Flags1, 15);
            try
            {
                switch (t.mode)
                {
                    case 0:
                        {
                            string debugMess = "";
                            return creeEventG(t, bat, r, rev, ref debugMess);
                        }
                    case 1:
                        {
                            if (use_microsoft_graph)
                                return await CreateEventGraphAsync(t, bat, r, rev, "");
                            return await creeEventE(t, bat, r, rev);
                        }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("creeEvent Exception: " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// récupère un event depuis le calendrier
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bat"></param>
        /// <param name="r"></param>
        /// <param name="rev"></param>
        /// <returns></returns>
        public async Task<TVTRoomEventBDD> getEvent(TVTBookingElt t, Batiment bat, Room r, TVTRoomEventBDD rev, int recurrenceMode=0)
        {
            try
            {
                // Only mode 1 is handled, passing `recurrenceMode` through; every other mode, and
                // any exception, returns null.
                switch (t.mode)
                {
                    case 1:
                        {
                            return await getEventE(t, bat, r, rev,recurrenceMode);
                        }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("creeEvent Exception: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// suppression d'un event
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bat"></param>
        /// <param name="r"></param>
        /// <param name="appID"></param>
        /// <returns></returns>
        public async Task<string> deleteEventASync(TVTBookingElt t, Batiment bat, Room r, string appID)
        {
            // Same routing as `creeEvent`: mode 0 uses `deleteEventG`, and mode 1 uses Graph when
            // bit 15 is set, with two empty strings and the appointment id, or Exchange otherwise.
            // Other modes return an empty string.
            bool use_microsoft_graph = getBitFromValue(t.Flags1, 15);

            try
            {
                switch (t.mode)
                {
                    case 0:
                        {
                            string debugMess = "";
                            return deleteEventG(t, bat, r, appID, ref debugMess);
                        }
                    case 1:
                        {
                            if (use_microsoft_graph)
                                return await DeleteEventGraphWithTokenAsync("", "", appID);
                            return await deleteEventEASync(t, bat, r, appID);
                        }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("creeEvent Exception: " + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// The synchronous delete does not check bit 15, so mode 1 always goes to `deleteEventE`;
        /// mode 2 and unknown modes return an empty string without action.
        /// </summary>
        public string deleteEvent(TVTBookingElt t, Batiment bat, Room r, string appID, ref string debugMess)
        {
            try
            {
                switch (t.mode)
                {
                    case 0:
                        {
                            return deleteEventG(t, bat, r, appID, ref debugMess);
                        }
                    case 1:
                        {
                            return deleteEventE(t, bat, r, appID, ref debugMess);
                        }
                    case 2:
                        {

                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("creeEvent Exception: " + ex.Message);
            }
            return "";
        }


        /// <summary>
        /// pour les rooms multiples
        /// </summary>
        /// <param name="t"></param>
        /// <param name="bat"></param>
        /// <param name="id"></param>
        /// <param name="gpl"></param>
        public void refaitEvenementsRoomMultiple(TVTBookingElt t, Batiment bat, int id, List<GeneralParams> gpl, bool force)
        {
            // Rooms whose `calendarName` starts with `Ids=` list comma-separated ids. With `id` 0,
            // the multiple-room search runs once per listed id, so `Ids=4,9` gives two calls for
            // that room. Otherwise it runs only for entries equal to `id`: 9 gives one call, 5
            // gives none.
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (int j = 0; j < bat.Rooms.Count; j++)
                {
                    if (bat.Rooms[j].calendarName.StartsWith("Ids="))
                    {
                        // `Substring(4)` strips the `Ids=` prefix, leaving only the list.
                        string idss = bat.Rooms[j].calendarName.Substring(4);
                        List<string> ids = idss.Split(new char[] { ',' }).ToList();

                        if (ids.Count > 0)
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                bool mustTreat = false;
                                if (id == 0)
                                {
                                    mustTreat = true;
                                }
                                else
                                {
                                    int jj = 0;
                                    try
                                    {
                                        jj = Int32.Parse(ids[i]);
                                    }
                                    catch
                                    {

                                    }
                                    // Entries that fail to parse stay 0 and can never match a
                                    // requested id.
                                    if (jj != 0 && jj == id)
                                    {
                                        mustTreat = true;
                                    }
                                }
                                if (mustTreat)
                                {
                                    chercheEvenementsRoomMultiple(t, bat, bat.Rooms[j], force, 0, gpl, false);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
