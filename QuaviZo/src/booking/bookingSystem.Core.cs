/*
 * Sets up a booking service instance and the helpers it relies on. The constructor picks the log
 * file, sets up a helper and the working folders, reads a debug id, and loads the booking elements
 * with their buildings from the database. In mode 0 it also writes the IPX800 configuration file
 * and starts the background tasks. The other methods serve requests afterwards: findRoom refreshes
 * one room, getJobFilesListV2 takes queued command files for an id and deletes them, and the event
 * methods route create, get and delete calls by each element's mode. Results go out as strings or
 * GeneralParams, and failures are written to the logs instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Mail;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;

namespace QuaviZo.booking
{
    internal partial class bookingSystem
    {
        public string TVToolsDir;
        public string TVToolsOptionsDir;
        public int idDebug = 0;
        /// <summary>
        /// Starts false and becomes true only once the helper is built and at least one booking
        /// element survives filtering.
        /// </summary>
        public bool success = false;
        public string error = "";
        /// <summary>
        /// Holds the booking parameters and the filtered element list. It stays null when the
        /// database type is not 2 or no element is left, and findRoom checks for that case.
        /// </summary>
        public QuaviZo.sources.TVTBookingParam p = null;
        public QuaviZo.sources.TVTDisposition tvtDispo = null;
        public QuaviZo.Helper.helper myTVTHelper;
        bool currentDay = false;
        public bool mustTLS10 = false;
        public bool mustCleode = false;
        public List<System.Threading.Tasks.Task> tasks = null;
        public List<int> taskStates = null;
        public System.Threading.Tasks.Task capteurTask = null;
        public int capteurTaskState = 0;
        public string localDir = "";
        public System.Threading.Tasks.Task googleSynchroTask = null;
        public int googleSynchroTaskState = 0;
        public int googleSynchroTaskMustUpdate = 0;
        public List<string> googleSynchroTaskDirectoryIDs = null;
        public List<string> googleSynchroTaskDirectoryID2s = null;
        private DateTime lastTraiteErreurs = new DateTime(2018, 1, 1);
        /// <summary>
        /// Describes a named MAPI extended property "tvt1" that holds a string array, so Exchange
        /// Web Services calls can request or set it through this one definition.
        /// </summary>
        private readonly ExtendedPropertyDefinition _extendedPropEventId = new ExtendedPropertyDefinition(new Guid("{00020329-0000-0000-C000-000000000046}"), "tvt1", MapiPropertyType.StringArray);
        public string paramsC = "";
        public QuaviZo.sources.TVTBookingSynchro bs = null;

        public bookingSystem(string TVToolsDir1, string localDir1, int mode, string paramsC1)
        {
            localDir = localDir1;
            // logfile is static, so it must be set before verifieDebug2 and AjouteDebug2 read it,
            // and every instance shares it; building a second instance points it at that
            // instance's folder.
            logfile = localDir + "\\masterLog1.txt";            

            verifieDebug2();
            AjouteDebug2("enter init TVTBooking");
            

            paramsC = paramsC1;
            AjouteDebug2("paramsC=" + paramsC);
            // Only mode 0 sets the process-wide ServicePointManager protocol to TLS 1.2 alone,
            // which affects every later connection made through it in the process. Mode 0 is also
            // the only mode that starts the background tasks further down.
            if (mode == 0)
            {
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            }

            // These fields are reset so that a failed run below leaves a known state: no
            // parameters, no tasks and success false.
            success = false;
            p = null;
            error = "";
            tasks = null;

            TVToolsDir = TVToolsDir1; 

            try
            {

                myTVTHelper = new QuaviZo.Helper.helper(localDir, TVToolsDir,"logBookings");
                // A helper that reports an error leaves success false, so the database loading
                // below is skipped and only the folders are created.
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
                // When the helper constructor throws, myTVTHelper stays null; the first
                // creeTousDirectory call below then throws, and the outer catch logs it.
                AjouteDebug2("myTVTHelper Exception: " + ex.Message);
            }

            if (mode == 0)
            {

                verifieDebugLum();
                verifieDebugGoogleSync();
                if (myTVTHelper != null)
                {
                    // The Google synchronisation log under the options folder gets the same 2 MB
                    // size limit as the main log.
                    string verifF = myTVTHelper.TVToolsOptionsDir + "\\prive\\dotnet\\TVTBooking\\LogSynchro.txt";
                    verifieDebugCustom(verifF);
                }
            }

            try
            {
                // A dummy file name is passed so that its chain of folders gets created; the same
                // pattern repeats for the error, notification and IPX800 folders.
                string jobFile = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\jobsV2\\test.txt";
                myTVTHelper.creeTousDirectory(jobFile);

                jobFile = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\errorJobs\\test.txt";
                myTVTHelper.creeTousDirectory(jobFile);


                jobFile = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\googleNotifs\\test.txt";
                myTVTHelper.creeTousDirectory(jobFile);

                jobFile = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\IPX800\\files\\test.txt";
                myTVTHelper.creeTousDirectory(jobFile);

                try
                {
                    // idDebug is the whole content of this file parsed as an integer, so a file
                    // holding "42" and a newline gives 42. A missing file or non-numeric text
                    // leaves the value at 0, because the exception is swallowed.
                    string sfile = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\idDebug.txt";
                    if (System.IO.File.Exists(sfile))
                    {
                        StreamReader F = new StreamReader(sfile);
                        string dat = F.ReadToEnd();
                        F.Close();
                        F.Dispose();

                        idDebug = int.Parse(dat);
                    }
                }
                catch { }


                if (success)
                {

                    // The error message below ties typeBase 2 to SQL Server, and only that
                    // database type loads booking data.
                    int typeBase = myTVTHelper.mySingletonForTVT.myTVTOptions.typeBase;

                    if (typeBase == 2)
                    {

                        // The database definition is updated before any query, so that the user,
                        // element and building reads that follow run against the updated
                        // definition.
                        myTVTHelper.TVT.tvtEVW.updateDatabaseDefinition();

                        myTVTHelper.TVT.tvt.TVTUserL = myTVTHelper.TVT.tvtEVW.getTVTUserList(myTVTHelper.TVT.selectedCompaniesLevel, false);

                        p = new QuaviZo.sources.TVTBookingParam();

                        p.TVTBookingElts = myTVTHelper.TVT.tvtEVW.getTVTRoomBookingElts(myTVTHelper.TVT.selectedCompaniesLevel, 0);

                        if (mode == 0 && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
                        {
                            // The loop runs backwards so that RemoveAt(i) only shifts entries that
                            // were already visited, and no element is skipped.
                            for (int i = p.TVTBookingElts.Count - 1; i >= 0; i--)
                            {

                                bool keep = true;

                                // A set result from getBitFromValue on Flags1 with 24 marks the
                                // element as disabled. Three exact filenames are also forced to
                                // that state.
                                bool deleted = this.getBitFromValue(p.TVTBookingElts[i].Flags1, 24);

                                if (p.TVTBookingElts[i].filename == "FFA.xml" || p.TVTBookingElts[i].filename == "gpsa3.xml" | p.TVTBookingElts[i].filename == "Dorrera Office365") deleted = true;

                                if (deleted)
                                {
                                    keep = false;
                                    myTVTHelper.AjouteDebug("booking remove " + p.TVTBookingElts[i].filename + " because solution is disabled");
                                    p.TVTBookingElts.RemoveAt(i);
                                }
                                else
                                {
                                    myTVTHelper.AjouteDebug("booking keep " + p.TVTBookingElts[i].filename);
                                }

                                if (keep)
                                {


                                    // Buildings are loaded only for elements that are kept.
                                    // generateIPXFile reads these Batiments lists just after the
                                    // loop, so it has to run after it.
                                    p.TVTBookingElts[i].Batiments = myTVTHelper.TVT.tvtEVW.getBatimentSQL(p.TVTBookingElts[i].idBElt, 0);

                                }
                            }

                            if (mode == 0)
                            {
                                generateIPXFile();
                            }
                        }


                        // An empty list after filtering nulls p and clears success; findRoom then
                        // answers with "no booking element!".
                        if (p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
                        {

                            // putParams runs on the filtered list, so removed elements are not
                            // part of what it handles.
                            p.putParams();

                            if (mode == 0)
                            {

                                myTVTHelper.AjouteDebug("booking initialized with " + p.TVTBookingElts.Count + " elements");

                                if (p.maxEvents < 50) p.maxEvents = 50;
                                p.maxEvents = 1000;

                                // The three tasks start in this order only in mode 0 and only when
                                // elements exist: Google synchronisation first, then the sensor
                                // task, then the main task.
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

                        //je force la création du  directory Cleeod même s'il n'est pas utilisé
                        string verifDir = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Cleode\\files\\toto.txt";
                        myTVTHelper.creeTousDirectory(verifDir);

                        //Je force la création de du directory messages même s'il n'est pas utilisé
                        verifDir = myTVTHelper.TVT.TVToolsLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Messages\\toto.txt";
                        myTVTHelper.creeTousDirectory(verifDir);
                    }
                    else
                    {
                        // Any other database type leaves p null and success true, with this
                        // message in error.
                        error = "not a SQL Server Database!";
                        AjouteDebug(error);
                    }
                }
                else
                {
                    AjouteDebug2("success=false!");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("bookingSystem Exception: "+ex.Message);
                AjouteDebug2("bookingSystem Exception: " + ex.Message);
            }            

            AjouteDebug2("quit init TVTBooking");
        }

        /// <summary>
        /// Deletes the shared log once it passes 2097152 bytes (2 × 1024 × 1024), and the next
        /// AjouteDebug2 call starts a new file. A missing file makes FileInfo.Length throw, and
        /// that exception is swallowed.
        /// </summary>
        public static void verifieDebug2()
        {
            try
            {
                long fileLength = 0;
                System.IO.FileInfo fi1 = new System.IO.FileInfo(logfile);
                fileLength = fi1.Length;

                if (fileLength > 2097152)
                {
                    System.IO.File.Delete(logfile);
                }

            }
            catch
            {
            }
        }


        /// <summary>
        /// Applies the same 2 MB delete rule to a caller-given path; the parameter hides the static
        /// logfile field inside this method.
        /// </summary>
        public static void verifieDebugCustom(string logfile)
        {
            try
            {
                long fileLength = 0;
                System.IO.FileInfo fi1 = new System.IO.FileInfo(logfile);
                fileLength = fi1.Length;

                if (fileLength > 2097152)
                {
                    System.IO.File.Delete(logfile);
                }

            }
            catch
            {
            }
        }


        /// <summary>
        /// Appends one line made of the current local time in the culture's default format, a colon
        /// and the message. It is static so the constructor can log before the helper exists, and
        /// it swallows every I/O error so that logging never throws.
        /// </summary>
        static void AjouteDebug2(string mes)
        {
            try
            {
                StreamWriter F;

                if (System.IO.File.Exists(logfile))
                {
                    F = System.IO.File.AppendText(logfile); ;
                }
                else
                {
                    F = System.IO.File.CreateText(logfile);
                }

                F.WriteLine(System.DateTime.Now.ToString() + ":" + mes);
                
                F.Flush();
                F.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Groups IPX800 entries by building id in dom. A building id already present gets ipx
        /// appended to its list; otherwise a new entry is added that copies the building's capteur
        /// and capteurLum values. For example, two IPX800s on building 5 produce one entry for id 5
        /// holding both. A null dom or domBats adds nothing.
        /// </summary>
        public void generateIPXFile1(ref QuaviZo.sources.domoticServerExchange dom, QuaviZo.sources.Batiment bat, QuaviZo.sources.IPX800 ipx)
        {
            if (dom == null || dom.domBats == null) return;
            for (int i = 0; i < dom.domBats.Count; i++)
            {
                if (dom.domBats[i].batId == bat.id)
                {
                    dom.domBats[i].ipx800s.Add(ipx);
                    return;
                }
            }
            QuaviZo.sources.domoticServerExchangeBat fg = new QuaviZo.sources.domoticServerExchangeBat();
            fg.zigbeeCapteur = bat.capteur;
            fg.zigbeeCapteurLum = bat.capteurLum;
            fg.batId = bat.id;

            fg.ipx800s.Add(ipx);
            dom.domBats.Add(fg);

            
        }

        /// <summary>
        /// Walks every element, then each building, then each IPX800, and merges them through
        /// generateIPXFile1. The result is serialized and written to IPX800\config.xml under the
        /// options folder. CreateText overwrites any earlier file, and nothing is written when no
        /// IPX800 was found, so a stale config.xml stays as it was.
        /// </summary>
        public void generateIPXFile()
        {
            try
            {
                QuaviZo.sources.domoticServerExchange dom = new QuaviZo.sources.domoticServerExchange();
                

                if (p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
                {
                    for (int i = 0; i < p.TVTBookingElts.Count; i++)
                    {

                        if (p.TVTBookingElts[i].Batiments != null && p.TVTBookingElts[i].Batiments.Count > 0)
                        {
                            for (int j = 0; j < p.TVTBookingElts[i].Batiments.Count; j++)
                            {
                                if ((p.TVTBookingElts[i].Batiments[j].IPX800s != null && p.TVTBookingElts[i].Batiments[j].IPX800s.Count > 0))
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
                    AjouteDebug("generateIPXFile save " + dom.domBats.Count + " record");

                    string text1 = myTVTHelper.SerializeObject(dom);

                    string filename01 = myTVTHelper.TVToolsOptionsDir + "\\prive\\dotnet\\TVTBooking\\IPX800\\config.xml";
                    myTVTHelper.creeTousDirectory(filename01);

                    StreamWriter F1 = System.IO.File.CreateText(filename01);
                    F1.Write(text1);
                    F1.Close();
                    F1.Dispose();
                }
                else
                {
                    AjouteDebug("generateIPXFile nothing to save!!!");
                }
            }
            catch (Exception ex) { AjouteDebug("generateIPXFile Exception: " + ex.Message); }

        }

        /// <summary>
        /// Refreshes one room on request. gp.command1 holds the room id, and text that does not
        /// parse gives id 0. The reply has com 10 and var1 0 on success; every failure sets var1 1
        /// and puts a message in command1. The checks run in order: elements loaded, room found,
        /// room not disabled, building found, and building linked to an element.
        /// </summary>
        public QuaviZo.sources.GeneralParams findRoom(QuaviZo.sources.GeneralParams gp, bool crypted)
        {
            QuaviZo.sources.GeneralParams generalParams = new QuaviZo.sources.GeneralParams();
            generalParams.com = 10;

            int idRoom = 0;
            try { idRoom = int.Parse(gp.command1); } catch { }

            if (p!=null && p.TVTBookingElts != null && p.TVTBookingElts.Count != 0)
            {
                QuaviZo.sources.Room r = myTVTHelper.TVT.tvtEVW.findRoom(myTVTHelper.TVT.selectedCompaniesLevel, idRoom);

                if(r!=null)
                {
                    // Bit 6 of the room's Flags1 marks it as disabled, which ends the request with
                    // "room is disabled".
                    bool disabled = getBitFromValue(r.Flags1, 6);
                    if (!disabled)
                    {
                        QuaviZo.sources.Batiment batLocal = myTVTHelper.TVT.tvtEVW.findBatiment(r.site);

                        if (batLocal != null)
                        {
                            for (int i1 = 0; i1 < p.TVTBookingElts.Count; i1++)
                            {
                                // The first element whose idBElt equals the building's bookingElt
                                // is used. The building and room are attached to it, and putParams
                                // runs again before events are fetched.
                                if (p.TVTBookingElts[i1].idBElt == batLocal.bookingElt)
                                {
                                    p.TVTBookingElts[i1].metArgument();

                                    p.TVTBookingElts[i1].Batiments.Add(batLocal);

                                    batLocal.Rooms.Add(r);

                                    p.putParams();

                                    // An empty marker file misc\booking\<id>.txt, for example
                                    // misc\booking\17.txt, exists only while the room's events are
                                    // fetched, and it is deleted afterwards whatever the outcome.
                                    string fdebug = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + idRoom + ".txt";
                                    try
                                    {
                                        myTVTHelper.creeTousDirectory(fdebug);
                                        StreamWriter file1 = System.IO.File.CreateText(fdebug);
                                        file1.Close();
                                        file1.Dispose();
                                    }
                                    catch { }


                                    try
                                    {
                                        List<QuaviZo.sources.GeneralParams> gpl = new List<QuaviZo.sources.GeneralParams>();
                                        gpl.Add(gp);

                                        string res2 = chercheEvenementsRoom(p.TVTBookingElts[i1], batLocal, r, true, 1, gpl, false, false);

                                        // An empty string from chercheEvenementsRoom counts as
                                        // failure, and any other result counts as success.
                                        if (res2 != "")
                                        {
                                            generalParams.var1 = 0;
                                        }
                                        else
                                        {
                                            generalParams.var1 = 1;
                                            generalParams.command1 = "cannot get datas for room id=" + idRoom + " name=" + r.name;
                                        }

                                        r.closeConnection();
                                    }
                                    catch (Exception ex)
                                    {
                                        AjouteDebug("chercheEvenementsBatiment1 Exception: " + ex.Message);

                                        generalParams.var1 = 1;
                                        generalParams.command1 = "cannot get datas for room id=" + idRoom + " name=" + r.name + " exception=" + ex.Message;
                                    }

                                    try { File.Delete(fdebug); } catch { }

                                    return generalParams;

                                }
                            }
                            generalParams.var1 = 1;
                            generalParams.command1 = "cannot find booking configuration for room id=" + idRoom +" name=" + r.name;
                        }
                        else
                        {
                            generalParams.var1 = 1;
                            generalParams.command1 = "cannot find batiment for room id=" + idRoom + " name=" + r.name;
                        }
                    }
                    else
                    {
                        generalParams.var1 = 1;
                        generalParams.command1 = "room is disabled";
                    }
                }
                else
                {
                    generalParams.var1 = 1;
                    generalParams.command1 = "cannot find room id=" + idRoom;
                }
            }
            else
            {
                generalParams.var1 = 1;
                generalParams.command1 = "no booking element!";
            }
            return generalParams;
        }


        /// <summary>
        /// Collects the queued commands for one id from the jobsV2 folder. A file matches when its
        /// name starts with "config_&lt;id&gt;_": for id 12, config_12_a.xml matches but
        /// config_123_a.xml does not. Every matching file is deleted after the scan, including
        /// files that failed to load, so each command is read at most once. The method returns null
        /// when nothing loaded.
        /// </summary>
        public List<QuaviZo.sources.GeneralParams> getJobFilesListV2(int id)
        {
            List<QuaviZo.sources.GeneralParams> liste = null;
            List<string> filesToDelete = null;
            try
            {
                string currentDir = TVToolsDir + "\\prive\\dotnet\\TVTBooking\\jobsV2"; 

                string[] filenames = Directory.GetFiles(currentDir);

                int comptage = 0;
                string cherche = "config_" + id + "_";
                foreach (string fileName in filenames)
                {
                    string just = Path.GetFileName(fileName);
                    if (just.StartsWith(cherche))
                    {
                        if (filesToDelete == null) filesToDelete = new List<string>();

                        filesToDelete.Add(fileName);

                        try
                        {
                            QuaviZo.sources.GeneralParams gpo = new QuaviZo.sources.GeneralParams();
                            // load returns a new object or null; a null result is only logged when
                            // debug mode is on, and its file is still deleted.
                            gpo = gpo.load(fileName);

                            if (gpo == null)
                            {
                                if (p.modeDebug) AjouteDebug("pas pu charger GeneralParam: " + fileName);
                            }
                            else
                            {
                                if (liste == null) liste = new List<QuaviZo.sources.GeneralParams>();
                                liste.Add(gpo);
                                if (p.modeDebug) AjouteDebug("one NV commande for room id " + id);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex.Message != null)
                            {
                                AjouteDebug("getJobFilesListV2 error1=" + ex.Message);
                            }
                        }

                        comptage++;
                    }
                }
                if (p.modeDebug)
                {
                    if (comptage != 0) AjouteDebug("getJobFilesList id=" + id + " count=" + comptage);
                }

                // Deletion happens after the whole scan, so a file is never removed while the loop
                // is still reading the folder.
                deleteJobFilesList(filesToDelete);
            }
            catch (Exception ex)
            {
                if (ex.Message != null)
                {
                    AjouteDebug("getJobFilesListV2 error=" + ex.Message);
                }
            }

            return liste;
        }



        public void getMeetingJobsV2(QuaviZo.sources.TVTBookingElt t)
        {
        }


        public void createMeeting(QuaviZo.sources.TVTBookingElt t,int roomID, string subject, string description, string attendees, string emails, DateTime start, DateTime end)
        {
        }


        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        public string decryptStringAndroid(string source)
        {
            string dest = "";

            if (source == "") return dest;

            try
            {

                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";

                crypt.KeyLength = 256;

                crypt.PaddingScheme = 0;

                //  The output encoding will be hex.
                crypt.EncodingMode = "hex";

                string ivHex = "000102030405060708090A0B0C0D0E0F";
                crypt.SetEncodedIV(ivHex, "hex");

                string keyHex = "YOUR_AES256_KEY_HEX";
                crypt.SetEncodedKey(keyHex, "hex");

                dest = crypt.DecryptStringENC(source);


            }
            catch (Exception er2) { AjouteDebug("decryptStringAndroid Exception: " + er2.Message); }

            return dest;


        }


        [System.Reflection.Obfuscation(Feature = "virtualization", Exclude = false)]
        public string encryptStringAndroid(string source)
        {
            string dest = "";

            if (source == "") return dest;

            try
            {

                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";

                crypt.KeyLength = 256;

                crypt.PaddingScheme = 0;

                //  The output encoding will be hex.
                crypt.EncodingMode = "hex";

                string ivHex = "000102030405060708090A0B0C0D0E0F";
                crypt.SetEncodedIV(ivHex, "hex");

                string keyHex = "YOUR_AES256_KEY_HEX";
                crypt.SetEncodedKey(keyHex, "hex");

                dest = crypt.EncryptStringENC(source);


            }
            catch (Exception er2) { AjouteDebug("encryptStringAndroid Exception: " + er2.Message); }

            return dest;


        }


        /// <summary>
        /// Deletes each path on its own, so one failure is logged and the remaining files are still
        /// tried. A null or empty list does nothing.
        /// </summary>
        public void deleteJobFilesList(List<string> jobFiles)
        {
            if (jobFiles != null && jobFiles.Count > 0)
            {
                for (int j = 0; j < jobFiles.Count; j++)
                {
                    
                    try
                    {
                        System.IO.File.Delete(jobFiles[j]);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message != null)
                        {
                            AjouteDebug("cannot delete " + jobFiles[j] + " error=:" + ex.Message);
                        }
                    }
                }
                jobFiles = null;
            }
        }





        /// <summary>
        /// Routes event creation by t.mode. Mode 0 runs creeEventG synchronously and drops its
        /// debug text. Mode 1 uses the Graph path when the result of getBitFromValue on Flags1 with
        /// 15 is set, and creeEventE otherwise. Mode 4, any other mode and any exception return an
        /// empty string.
        /// </summary>
        public async Task<string> creeEvent(QuaviZo.sources.TVTBookingElt t,QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, QuaviZo.sources.TVTRoomEventBDD rev)
        {
            bool use_microsoft_graph = this.getBitFromValue(t.Flags1, 15);
            try
            {

                switch (t.mode)
                {
                    case 0:
                        string debugMess = "";
                        return creeEventG(t, bat, r, rev, ref debugMess);
                    case 1:
                        if(use_microsoft_graph)
                            return await CreateEventGraphAsync(t, bat, r, rev, "");
                        else
                            return await creeEventE(t, bat, r, rev);
                    case 4:
                        break;
                }
            }
            catch (Exception ex) { AjouteDebug("creeEvent Exception: " + ex.Message); }
            return "";
        }

        /// <summary>
        /// Only mode 1 fetches an event, passing recurrenceMode through to getEventE; every other
        /// mode, and any exception, returns null.
        /// </summary>
        public async Task<QuaviZo.sources.TVTRoomEventBDD> getEvent(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, QuaviZo.sources.TVTRoomEventBDD rev, int recurrenceMode = 0)
        {
            try
            {

                switch (t.mode)
                {
                    case 1:
                        return await getEventE(t, bat, r, rev,recurrenceMode);
                    case 0:
                    case 4:
                        break;
                }
            }
            catch (Exception ex) { AjouteDebug("creeEvent Exception: " + ex.Message); }
            return null;
        }



        /// <summary>
        /// Asynchronous delete that uses the same mode routing and Graph flag as creeEvent and
        /// returns an empty string for other modes or on an exception.
        /// </summary>
        public async Task<string> deleteEventASync(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, string appID)
        {
            bool use_microsoft_graph = this.getBitFromValue(t.Flags1, 15);
            try
            {

                switch (t.mode)
                {
                    case 0:
                        string debugMess = "";
                        return deleteEventG(t, bat, r, appID, ref debugMess);
                    case 1:
                        if (use_microsoft_graph)
                            return await DeleteEventGraphWithTokenAsync("", "",appID);
                        else
                        {
                            return await deleteEventEASync(t, bat, r, appID);
                        }
                    case 4:
                        break;
                }
            }
            catch (Exception ex) { AjouteDebug("creeEvent Exception: " + ex.Message); }
            return "";
        }
        
        /// <summary>
        /// Synchronous delete that routes mode 0 and mode 1 to their handlers and passes debugMess
        /// back by reference; modes 2 and 4 return an empty string.
        /// </summary>
        public string deleteEvent(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, string appID, ref string debugMess)
        {
            try
            {

                switch (t.mode)
                {
                    case 0:
                        return deleteEventG(t, bat, r, appID, ref debugMess);
                    case 1:
                        return deleteEventE(t, bat, r, appID, ref debugMess);
                    case 2:
                        break;
                    case 4:
                        break;
                }
            }
            catch (Exception ex) { AjouteDebug("creeEvent Exception: " + ex.Message); }
            return "";
        }



        /// <summary>
        /// Goes through the building's rooms whose calendarName starts with "Ids=", such as
        /// "Ids=3,7,9", and re-fetches their events. An id of 0 calls chercheEvenementsRoomMultiple
        /// once for each listed entry, three times in that example. A nonzero id calls it only for
        /// entries equal to it, and non-numeric entries parse to 0 and never match.
        /// </summary>
        public void refaitEvenementsRoomMultiple(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, int id, List<QuaviZo.sources.GeneralParams> gpl, bool force)
        {
            //cherche dans les room de ce bat si il sont une room multiple et si elle contient les room de ce bat
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    if (bat.Rooms[i].calendarName.StartsWith("Ids="))
                    {
                        string ids2 = bat.Rooms[i].calendarName.Substring(4);
                        List<String> ids = ids2.Split(',').ToList();
                        if (ids.Count > 0)
                        {
                            for (int j = 0; j < ids.Count; j++)
                            {
                                bool peutEtre = false;
                                if (id == 0)
                                {
                                    peutEtre = true;
                                }
                                else
                                {
                                    int id1 = 0;
                                    try { id1 = int.Parse(ids[j]); } catch { }
                                    if (id1 != 0 && id1 == id)
                                    {
                                        peutEtre = true;
                                    }
                                }
                                if (peutEtre) chercheEvenementsRoomMultiple(t, bat, bat.Rooms[i], force, 0, gpl, false);

                            }
                        }
                    }
                }
            }
        }
    }
}
