/*
 * Loads a booking configuration from the database, syncs room calendars and drives room and
 * building lights from room occupancy. The constructor connects through the helper, loads the
 * booking elements and their buildings, writes an IPX800 export file and, in mode 0, starts the
 * background tasks. Most calendar methods switch on the element's mode and hand off to
 * mode-specific methods (the switch comments mark 0 as Google, 1 as Exchange and 5 as iCal). Light
 * commands are never sent directly; each one is written as an XML job file under wsNew\jobs.
 * findRoom and chercheEvenementsRoom share one marker file per room so that a scheduled pass skips
 * a room while a findRoom request is working on it.
 */
using System.Reflection;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Identity.Client;
using Chilkat;
using System.Drawing.Imaging;
using Microsoft.Exchange.WebServices.Data;
using DDay.iCal;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Read from idDebug.txt by the constructor; stays 0 if the file is missing or does not
        /// parse as an integer.
        /// </summary>
        public int idDebug;
        public string TVToolsDir;
        public string TVToolsOptionsDir;
        public string localDir = "";
        public QuaviZo.Helper.helper myTELREVEXHelper;
        /// <summary>
        /// Passed by ref into the helper constructor, which sets it; the constructor then sets it
        /// again: true only when booking elements remain after loading.
        /// </summary>
        public bool success;
        private DateTime lastTraiteErreurs = new DateTime(2018, 1, 1);
        /// <summary>
        /// Booking parameters and element list; set to null when the database yields no usable
        /// element, so callers such as findRoom test it for null before use.
        /// </summary>
        public QuaviZo.sources.TELREVEXBookingParam p;
        public QuaviZo.sources.TELREVEXDisposition telrevexDispo;
        public string error = "";
        private bool currentDay;
        /// <summary>
        /// Picks TLS 1.0 or TLS 1.2 in mode 0 and, in the constructor, decides which mode-1 booking
        /// elements are kept by comparing against flag bit 3.
        /// </summary>
        public bool mustTLS10;
        public bool mustCleode;
        /// <summary>
        /// Set to null in the constructor before startTask runs.
        /// </summary>
        public List<System.Threading.Tasks.Task> tasks;  
        public List<int> taskStates;
        public System.Threading.Tasks.Task capteurTask;
        public int capteurTaskState;
        public System.Threading.Tasks.Task googleSynchroTask;
        public int googleSynchroTaskState;
        public int googleSynchroTaskMustUpdate;
        public List<string> googleSynchroTaskDirectoryIDs;
        public List<string> googleSynchroTaskDirectoryID2s;
        string _graphAPIEndpoint = "https://graph.microsoft.com/v1.0/me";
        string[] _scopes = new[] { "https://outlook.office.com/mail.read" };
        PublicClientApplication PublicClientApp;
        public int idBElt;
        AuthenticationResult authResult;
        /// <summary>
        /// Static, so every instance writes to the same masterLog1.txt; each construction points it
        /// at the new instance's localDir.
        /// </summary>
        static string logfile;
        /// <summary>
        /// Order matters here: logfile must be set before verifieDebug2 and AjouteDebug2 run, since
        /// both read the static path. The helper is built next; if it throws, myTELREVEXHelper
        /// stays null and the following try block fails at its first directory call, which is
        /// logged and ends setup with success false.
        /// </summary>
        public bookingSystem(string TVToolsDir1, string localDir1,int mode) // mode 0 = booking engine 1= web
        {
            localDir = localDir1;
            logfile = localDir + @"\masterLog1.txt";
            verifieDebug2();
            AjouteDebug2("enter init TELREVEXBooking");
            // The process-wide security protocol is set only by the engine; mode 1 leaves
            // ServicePointManager as it is.
            if (mode == 0)
            {
                if (mustTLS10)
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls;
                }
                else
                {
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                }
            }
            success = false;
            p = null;
            error = "";
            tasks = null;
            TVToolsDir = TVToolsDir1;
            try
            {
                    // error and success are filled in by the helper through ref; a non-empty error
                    // is logged but setup goes on.
                    myTELREVEXHelper = new Helper.helper(localDir, TVToolsDir, "logBookings", ref error, ref success);
                    if (error != "")
                    {
                        AjouteDebug2("myTELREVEXHelper error: " + error);
                    }
            }
            catch (Exception e)
            {
                AjouteDebug2("myTELREVEXHelper Exception: " + e.Message);
            }            
            verifieDebugLum();
            verifieDebugGoogleSync();
            try
            {
                // Each working folder is passed to creeTousDirectory as a path ending in a file
                // name, the same pattern used before files are written in generateIPXFile and
                // envoieCommandeLumWebSocket.
                string s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\jobsV2\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\errorJobs\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\googleNotifs\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                s = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\IPX800\files\test.txt";
                myTELREVEXHelper.creeTousDirectory(s);
                // A missing, empty or non-numeric idDebug.txt is ignored; the empty catch leaves
                // idDebug at its previous value.
                try
                {

                        string file3 = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\idDebug.txt";
                        if (System.IO.File.Exists(file3))
                        {
                            System.IO.StreamReader reader1;
                            reader1 = new System.IO.StreamReader(file3);
                            string strFileName = reader1.ReadToEnd();
                            reader1.Close();
                            reader1.Dispose();
                            idDebug = int.Parse(strFileName);
                        }
                }
                catch {}
                if (success)
                    {
                        // Only typeBase 2 goes on to load booking data; any other value sets error
                        // to the message below and leaves p null.
                        if (myTELREVEXHelper.mySingletonForTELREVEX.myTELREVEXOptions.typeBase == 2)
                        {
                           
                            AjouteDebug("database connexion: succeeded");
                            myTELREVEXHelper.TELREVEX.telrevexEVW.updateDatabaseDefinition();
                            myTELREVEXHelper.TELREVEX.telrevex.TELREVEXUserL = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserList(myTELREVEXHelper.TELREVEX.selectedCompaniesLevel, false);
                            p=new QuaviZo.sources.TELREVEXBookingParam();                           
                            // The last argument 0 is passed as is to the database layer.
                            p.TELREVEXBookingElts = myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXRoomBookingElts(myTELREVEXHelper.TELREVEX.selectedCompaniesLevel,0);                            
                            // The filtering and building loading below run only for the engine; in
                            // web mode elements keep no Batiments from this step.
                            if ((mode == 0) && (p.TELREVEXBookingElts != null) && (p.TELREVEXBookingElts.Count != 0))
                            {
                                // Walks backwards so that RemoveAt(i) does not shift an element
                                // that has not been visited yet. With three elements, removing
                                // index 2 leaves indexes 1 and 0 still to visit in place.
                                for (int i = p.TELREVEXBookingElts.Count - 1; i >= 0; i--)
                                {
                                    bool exec = true;
                                    // Only mode-1 elements are filtered: one is kept when flag bit
                                    // 3 is set and mustTLS10 is true, or when the bit is clear and
                                    // mustTLS10 is false. A removed element sets exec false so it
                                    // is not touched again after RemoveAt.
                                    if (p.TELREVEXBookingElts[i].mode == 1)
                                    {
                                        exec = true;
                                        if (getBitFromValue(p.TELREVEXBookingElts[i].flags, 3) == true)
                                        {
                                            if (mustTLS10 == false)
                                            {
                                                exec = false;
                                                myTELREVEXHelper.AjouteDebug("booking remove "+ p.TELREVEXBookingElts[i].filename);
                                                p.TELREVEXBookingElts.RemoveAt(i);
                                            }
                                        }
                                        else
                                        {
                                            if (mustTLS10 == true)
                                            {
                                                exec = false;
                                                myTELREVEXHelper.AjouteDebug("booking remove " + p.TELREVEXBookingElts[i].filename);
                                                p.TELREVEXBookingElts.RemoveAt(i);
                                            }
                                        }
                                    }

                                    if (exec == true)
                                    {
                                        // Loads the element's buildings; generateIPXFile below
                                        // reads the IPX800 lists from them, so this has to finish
                                        // for every element first.
                                        p.TELREVEXBookingElts[i].Batiments = myTELREVEXHelper.TELREVEX.telrevexEVW.getBatimentSQL(p.TELREVEXBookingElts[i].idBElt, 0);
                                    }

                                }
                                generateIPXFile();
                            }
                            // Tested again because the filter above can remove every element; in
                            // that case p is dropped and success is false.
                            if ((p.TELREVEXBookingElts != null ) && (p.TELREVEXBookingElts.Count != 0))
                            {
                                p.putParams();
                                if (mode == 0)
                                {
                                    myTELREVEXHelper.AjouteDebug("booking initialized with "+ p.TELREVEXBookingElts.Count.ToString() +" elements");                                 
                                    if (p.maxEvents < 50) { p.maxEvents = 50; }
                                p.maxEvents = 1000;

                                    // Background work starts only in engine mode, in this order:
                                    // Google sync, sensor task, then the main task, after
                                    // putParams has run on p.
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
                            // These two folders are created whether or not booking elements were
                            // found.
                            string fileName12 = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\Cleode\files\toto.txt";
                            myTELREVEXHelper.creeTousDirectory(fileName12);
                            string fileName13 = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\Messages\toto.txt";
                            myTELREVEXHelper.creeTousDirectory(fileName13);
                        }
                        else
                        {
                            error = "not a SQL Server Database!";
                            AjouteDebug(error);
                        }
                    }
                    else
                    {
                        AjouteDebug2("success=false!");
                    }                                
            }
            catch (System.Exception e)
            {               
                AjouteDebug("bookingSystem Exception: " + e.Message);
                AjouteDebug2("bookingSystem Exception: " + e.Message);
            }
          
            AjouteDebug2("quit init TELREVEXBooking");
        }

        /// <summary>
        /// Deletes the shared master log once it exceeds 2 MiB (2097152 bytes) so it restarts
        /// empty; a missing file makes FileInfo.Length throw, which the empty catch swallows.
        /// </summary>
        static public void verifieDebug2()
        {
           
            try
            {
                System.IO.FileInfo fi1 = new System.IO.FileInfo(logfile);
                if (fi1.Length > 2097152)
                {
                    System.IO.File.Delete(logfile);
                }
            }
            catch
            {
            }


        }
        /// <summary>
        /// Appends a line stamped with the local time in the current culture's format, creating the
        /// file when it does not exist. Write failures are swallowed so logging never interrupts
        /// the caller.
        /// </summary>
        static void AjouteDebug2(string mes)
        {
            try
            {   
                StreamWriter fichier;
                if (System.IO.File.Exists(logfile))
                {
                    fichier = System.IO.File.AppendText(logfile);
                }
                else
                {
                    fichier = System.IO.File.CreateText(logfile);
                }
                fichier.WriteLine(DateTime.Now.ToString() + ":" + mes);
                fichier.Flush();
                fichier.Close();
            }
            catch
            { }



        }

        // genere le fichier d'IP800 contenant export vers server domotique
        public void generateIPXFile1(ref QuaviZo.sources.domoticServerExchange dom, QuaviZo.sources.Batiment bat, QuaviZo.sources.IPX800 ipx)
        {
            // Groups IPX800 boxes by building id in dom.domBats. If an entry for bat.id exists,
            // ipx is appended and the method returns; otherwise one entry is created with the
            // building's sensor settings. For example, two boxes on building 5 give one entry
            // holding both.
            if ((dom == null) || (dom.domBats == null))
            {
                return;
            }
            // Linear search; the first entry whose batId matches wins.
            for(int i=0;i< dom.domBats.Count;i++)
            {
                if (dom.domBats[i].batId == bat.id)
                {
                    dom.domBats[i].ipx800s.Add(ipx);
                    return;
                }
            }
            QuaviZo.sources.domoticServerExchangeBat domb = new QuaviZo.sources.domoticServerExchangeBat();
            domb.zigbeeCapteur = bat.capteur;
            domb.zigbeeCapteurLum = bat.capteurLum;
            domb.batId = bat.id;
            domb.ipx800s.Add(ipx);
            dom.domBats.Add(domb);
        }

        
        // genere le fichier d'IP800 contenant export vers server domotique
        public void generateIPXFile()
        {
            try
            {
               
                // Walks element → building → IPX800 and gathers every box into one exchange
                // object, then serializes it to IPX800\config.xml under the helper's
                // TVToolsOptionsDir.
                QuaviZo.sources.domoticServerExchange dom = new QuaviZo.sources.domoticServerExchange();
                if ((p.TELREVEXBookingElts != null) && (p.TELREVEXBookingElts.Count != 0))
                {
                    for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                    {
                        if ((p.TELREVEXBookingElts[i].Batiments != null) && (p.TELREVEXBookingElts[i].Batiments.Count > 0))
                        {
                            for(int j=0;j< p.TELREVEXBookingElts[i].Batiments.Count;j++)
                            {
                                if ((p.TELREVEXBookingElts[i].Batiments[j].IPX800s != null) && (p.TELREVEXBookingElts[i].Batiments[j].IPX800s.Count > 0))
                                {
                                    for(int k=0;k< p.TELREVEXBookingElts[i].Batiments[j].IPX800s.Count;k++)
                                    {
                                        generateIPXFile1(ref dom, p.TELREVEXBookingElts[i].Batiments[j], p.TELREVEXBookingElts[i].Batiments[j].IPX800s[k]);
                                    }
                                }
                            }
                        }
                    }
                }
                // When no box is found nothing is written, so a config.xml from an earlier run
                // stays on disk as it was.
                if ((dom.domBats != null) && (dom.domBats.Count > 0))
                {
                    AjouteDebug("generateIPXFile save " + dom.domBats.Count.ToString() + " record");
                    string xmlresp = myTELREVEXHelper.SerializeObject(dom);     
                    string filen = myTELREVEXHelper.TVToolsOptionsDir + @"\prive\dotnet\TELREVEXBooking\IPX800\config.xml";
                    myTELREVEXHelper.creeTousDirectory(filen);
                    
                    StreamWriter fichier;
                    // CreateText overwrites any existing config.xml with the new XML.
                    fichier = System.IO.File.CreateText(filen);
                    fichier.Write(xmlresp);                    
                    fichier.Close();
                    fichier.Dispose();
                }
                else
                {
                    AjouteDebug("generateIPXFile nothing to save!!!");
                }

            }
            catch (System.Exception e)
            {
                AjouteDebug("generateIPXFile Exception: " + e.Message);
            }
        }


        // fonction permettant de voir si une salle existe
        public QuaviZo.sources.GeneralParams findRoom(QuaviZo.sources.GeneralParams gp,bool crypted)
        {            
            QuaviZo.sources.GeneralParams gp1 = new QuaviZo.sources.GeneralParams();
            gp1.com = 10; // response
            int roomID = 0;
            try
            {
                roomID = int.Parse(gp.command1);
            }
            catch { }
            if ((p != null) && (p.TELREVEXBookingElts != null) && (p.TELREVEXBookingElts.Count != 0))
            {
                // Three lookups in sequence: the room by id, its building by r.site, then the
                // booking element whose idBElt equals the building's bookingElt. Each miss leads
                // to its own failure message below.
                QuaviZo.sources.Room r = myTELREVEXHelper.TELREVEX.telrevexEVW.findRoom(myTELREVEXHelper.TELREVEX.selectedCompaniesLevel, roomID);
                if (r != null)
                {
                    QuaviZo.sources.Batiment b = myTELREVEXHelper.TELREVEX.telrevexEVW.findBatiment(r.site);
                    if (b != null)
                    {
                        for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                        {
                            if (p.TELREVEXBookingElts[i].idBElt == b.bookingElt)
                            {
                                // Attaches the building to the element and the room to the
                                // building in memory before fetching, so that the fetch and
                                // putParams see them.
                                p.TELREVEXBookingElts[i].metArgument();
                                p.TELREVEXBookingElts[i].Batiments.Add(b);
                                b.Rooms.Add(r);
                                
                                p.putParams();
                               
                                // Marker file named after the room id. While it exists,
                                // chercheEvenementsRoom in mode 0 skips this room. The call below
                                // uses mode 1, so it bypasses that check and is not blocked by its
                                // own marker.
                                string fileNam = myTELREVEXHelper.TELREVEX.TVToolsDir + @"\misc\booking\" + roomID.ToString() + ".txt";
                                try
                                {
                                    myTELREVEXHelper.creeTousDirectory(fileNam);
                                    StreamWriter fichier1;
                                    fichier1 = System.IO.File.CreateText(fileNam);
                                    fichier1.Close();
                                    fichier1.Dispose();
                                }
                                catch { }

                                try {

                                    List<QuaviZo.sources.GeneralParams> gpl = new List<QuaviZo.sources.GeneralParams>();
                                    gpl.Add(gp);
                                    // Called with force true, mode 1 and modeStats true, passing
                                    // the original request as the only job. A non-empty return
                                    // counts as success.
                                    string ret = chercheEvenementsRoom(p.TELREVEXBookingElts[i], b, r, true,1, gpl,true);
                                    if (ret != "")
                                    {
                                        gp1.var1 = 0;
                                    }
                                    else
                                    {
                                        gp1.var1 = 1;
                                        gp1.command1 = "cannot get datas for room id=" + roomID.ToString() + " name=" + r.name;                                     
                                    }
                                     r.closeConnection();                                    
                                    
                                }
                                catch (System.Exception e)
                                {
                                    AjouteDebug("chercheEvenementsBatiment1 Exception: " + e.Message);
                                    gp1.var1 = 1;
                                    gp1.command1 = "cannot get datas for room id=" + roomID.ToString() + " name=" + r.name + " exception=" + e.Message;
                                    
                                }

                                   // The marker file is removed on both success and exception
                                   // paths before returning, so the scheduled pass can reach the
                                   // room again.
                                   try
                                    {
                                        System.IO.File.Delete(fileNam);
                                    }
                                    catch { }
                                    return gp1;
                            }
                        }
                        // Reached only when no booking element matches the building's bookingElt.
                        gp1.var1 = 1;
                        gp1.command1 = "cannot find booking configuration for room id=" + roomID.ToString() + " name=" + r.name;
                    }
                    else
                    {
                        gp1.var1 = 1;
                        gp1.command1 = "cannot find batiment for room id=" + roomID.ToString() + " name=" + r.name;
                    }
                }
                else
                {
                    gp1.var1 = 1;
                    gp1.command1 = "cannot find room id=" + roomID.ToString();
                }
            }
            else
            {
                gp1.var1 = 1;
                gp1.command1 = "no booking element!";
            }
            return gp1;
        }

        /// <summary>
        /// Collects the pending jobs for one room from the jobsV2 folder: files whose names start
        /// with config_&lt;id&gt;_. For id 1 this matches config_1_ab.xml but not config_12_ab.xml,
        /// because the underscore follows the id.
        /// </summary>
        public List<QuaviZo.sources.GeneralParams> getJobFilesListV2(int id)
        {
            
            List<QuaviZo.sources.GeneralParams> gpl = null;            
            List<string> toDelete = null;
            try
            {                
                string directory = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\jobsV2";
                int count = 0;                
                string f1 = "config_" + id.ToString() + "_";
                foreach (var file in Directory.GetFiles(directory))
                {
                    // Every matching file is queued for deletion whether or not it loads, so a
                    // file that cannot be read is dropped rather than retried.
                    if (Path.GetFileName(file).StartsWith(f1))
                    {
                        if (toDelete == null)
                        {
                            toDelete = new List<string>();
                        }
                        toDelete.Add(file);
                        try
                        {
                            QuaviZo.sources.GeneralParams pm = new QuaviZo.sources.GeneralParams();
                            // load returns the parsed parameters, or null when the file cannot be
                            // read as GeneralParams; null is only logged in debug mode.
                            pm = pm.load(file);
                            if (pm == null)
                            {
                                if (p.modeDebug == true)
                                {
                                    AjouteDebug("pas pu charger GeneralParam: "+file);
                                }
                            }
                            else
                            {
                                if (gpl == null)
                                {
                                    gpl = new List<QuaviZo.sources.GeneralParams>();
                                }
                                gpl.Add(pm);
                                if (p.modeDebug == true)
                                {
                                    AjouteDebug("one NV commande for room id " + id.ToString());
                                }
                            }
                        }
                        catch (Exception excep)
                        {

                            if (excep.Message != null)
                            {
                                string message1 = "getJobFilesListV2 error1=" + excep.Message;
                                AjouteDebug(message1);
                            }
                        }
                        count++;
                    }
                }
                if ((p.modeDebug == true) && (count > 0))
                {
                    AjouteDebug("getJobFilesList id=" + id.ToString() + " count=" + count.ToString());
                }
                // Deletion happens only after the whole folder has been scanned. If GetFiles
                // throws, the outer catch runs instead and no file is deleted.
                deleteJobFilesList(toDelete);                
            }
            catch (Exception excep)
            {

                if (excep.Message != null)
                {
                    string message1 = "getJobFilesListV2 error=" + excep.Message;
                    AjouteDebug(message1);
                }
            }
            // Null rather than an empty list when no job file loaded, so callers must check for
            // null.
            return gpl;
        }

       
        public void getMeetingJobsV2(QuaviZo.sources.TELREVEXBookingElt t)
        {
          
        }

       

        // cree un meeting
        public void createMeeting(QuaviZo.sources.TELREVEXBookingElt t,int roomID, string subject,string description,string attendees, string emails, DateTime start, DateTime end)
        {          
        }

        /// <summary>
        /// Reverses encryptStringAndroid: hex-encoded AES-256 CBC ciphertext in, plain text out,
        /// via Chilkat Crypt2 with the same key, IV and padding settings. Empty input returns an
        /// empty string without creating the crypt object. Any exception is logged and also yields
        /// an empty string.
        /// </summary>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public string decryptStringAndroid(string source)
        {
            string ret = "";
            if( source == "")
            {
                return ret;
            }
            try
            {
                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";
                crypt.KeyLength = 256;
                crypt.PaddingScheme = 0;
                crypt.EncodingMode = "hex";
                string iv = "000102030405060708090A0B0C0D0E0F";
                bool success2 = crypt.SetEncodedIV(iv, "hex");
                string key = "YOUR_AES256_KEY_HEX";
                success2 = crypt.SetEncodedKey(key, "hex");
                ret = crypt.DecryptStringENC(source);

            }
            catch (Exception e)
            {
                AjouteDebug("decryptStringAndroid Exception: " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Encrypts text with AES-256 in CBC mode through Chilkat Crypt2 and returns the ciphertext
        /// hex-encoded. Algorithm, key, IV and padding match decryptStringAndroid, so its output
        /// decrypts there. Empty input, or an exception, returns an empty string.
        /// </summary>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public string encryptStringAndroid(string source)
        {
            string ret = "";
            if (source == "")
            {
                return ret;
            }
            try
            {
                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";
                crypt.KeyLength = 256;
                crypt.PaddingScheme = 0;
                crypt.EncodingMode = "hex";
                string iv = "000102030405060708090A0B0C0D0E0F";
                bool success2 = crypt.SetEncodedIV(iv, "hex");
                string key = "YOUR_AES256_KEY_HEX";
                success2 = crypt.SetEncodedKey(key, "hex");
                ret = crypt.EncryptStringENC(source);
            }
            catch (Exception e)
            {
                AjouteDebug("encryptStringAndroid Exception: " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Deletes each path on its own; a failure is logged and the loop goes on to the next file.
        /// A null or empty list does nothing.
        /// </summary>
        public void deleteJobFilesList(List<string>jobFiles)
        {
            if (jobFiles != null)
            {
                if (jobFiles.Count > 0)
                {
                    for (int i = 0; i < jobFiles.Count; i++)
                    {
                        try
                        {
                            System.IO.File.Delete(jobFiles[i]);
                        }
                        catch (Exception excep)
                        {

                            if (excep.Message != null)
                            {
                                string message1 = "cannot delete " + jobFiles[i] + " error=:" + excep.Message;
                                AjouteDebug(message1);
                            }
                        }
                    }
                    jobFiles = null;
                }
            }
        }

        /// <summary>
        /// Only modes 0 and 1 create an event, and both go to creeEventE; every other mode, and any
        /// exception, returns an empty string. The recurrence, exception, recurringEventId and
        /// color arguments are not forwarded.
        /// </summary>
        public async Task<string> creeEvent(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, string appID, DateTime startDate, DateTime endDate, string mytext, string description, string recurrence, string exception, string recurringEventId,int color)
        {
            try
            {
               switch (t.mode)
                {
                    case 0:
                    case 1: return await creeEventE(t, bat, r, appID, startDate, endDate, mytext, description);
                    case 2: break;
                    case 3: break;
                    case 4: break;                  
                    default: break;
                }
            }
            catch (System.Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }
            return "";            
        }

        /// <summary>
        /// Mode 0 goes to deleteEventG and mode 1 to deleteEventE, both passing debugMess by ref.
        /// Every other mode returns an empty string.
        /// </summary>
        public string deleteEvent(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, string appID,ref string debugMess)
        {
            try
            {
                switch (t.mode)
                {
                    case 0: return deleteEventG(t, bat, r, appID,ref debugMess);
                    case 1: return deleteEventE(t, bat, r, appID, ref debugMess);
                    case 2: break;
                    case 3: break;
                    case 4: break;
                    default: break;
                }
            }
            catch (System.Exception e)
            {
                AjouteDebug("creeEvent Exception: " + e.Message);
            }
            return "";

        }



        // refait les evenemnt de plusieurs rooms
        public void refaitEvenementsRoomMultiple(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat,int id,List<QuaviZo.sources.GeneralParams> gpl)
        {            
            // Finds each room of the building whose calendarName lists ids, such as Ids=1,2, and
            // rebuilds its events when id is among them. With calendarName Ids=1,2 and id 2,
            // chercheEvenementsRoomMultiple runs once for that room with force false and mode 0.
            if ((bat.Rooms != null) && (bat.Rooms.Count > 0))
            {
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    if (bat.Rooms[i].calendarName.StartsWith("Ids="))
                    {
                        List<string> idsS =  bat.Rooms[i].calendarName.Substring(4).Split(',').ToList<string>();
                        if (idsS.Count > 0)
                        {
                            for (int j = 0; j < idsS.Count; j++)
                            {
                                int idn = 0;
                                try
                                {
                                    // An entry that is not a number parses to 0 and is ignored; an
                                    // id listed twice triggers two calls.
                                    idn = int.Parse(idsS[j]);
                                }
                                catch { }
                                if ((idn != 0) && (idn == id))
                                {
                                    this.chercheEvenementsRoomMultiple(t, bat, bat.Rooms[i], false, 0, gpl, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        // cherche les evenements dans google calendar ou EWS
        public string  chercheEvenementsRoom(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, bool force,int mode, List<QuaviZo.sources.GeneralParams> gpl, bool modeStats)
        {
            string rs = "";
            try
            {
               
                if (r.calendarName.StartsWith("Ids=") == false)   // cherche les evenements pas sur ceux dont calendarName est sous la forme lastewsDirName=Ids=1,2
                {
                   
                    bool ok = true;
                    // Mode 0 is the scheduled pass. A room with an error in the last 15 minutes is
                    // skipped, with change and lastEWSDate reset so it is not queued again at
                    // once. A room with a marker file from findRoom is also skipped.
                    if (mode == 0)
                    {
                        DateTime now = System.DateTime.Now;
                        TimeSpan ts = now.Subtract(r.lastError);
                        if (ts.TotalMinutes < 15) // 15 mn
                        {
                            int itm = 60 - (int)ts.TotalMinutes;
                            if (p.modeDebug == true)
                            {
                                AjouteDebug("cannot work on room name=" + r.name + " , due to lastError= " + r.lastError.ToShortDateString() + ' ' + r.lastError.ToShortTimeString() + ". restart in " + itm.ToString() +" min");
                            }
                            r.change = 0;
                            r.lastEWSDate = System.DateTime.Now;
                            return "";
                        }
                        string fileName13 = myTELREVEXHelper.TELREVEX.TVToolsDir + @"\misc\booking\" + r.id.ToString() + ".txt";
                        if (File.Exists(fileName13) == true)
                        {
                            AjouteDebug("cannot work on room name=" + r.name + " , due to WebSocket job");
                            return "";
                        }
                    }
                    switch (t.mode)
                    {
                        case 0: rs= chercheEvenementsRoomG(t, bat, r, force, mode,gpl); break; // google
                        case 1: rs= chercheEvenementsRoomE(t, bat, r, force, mode, gpl, modeStats); break;
                        case 2: chercheEvenementsRoomRequea(t, bat, r, force); break;
                        case 4: chercheEvenementsRoomGRR(t, bat, r, force,mode); break;
                        case 5: chercheEvenementsRoomICal(t, bat, r, force, mode); break;
                        default: break;
                    }                    
                    // Runs after the fetch so that combined rooms are rebuilt from this room's
                    // fresh data.
                    refaitEvenementsRoomMultiple(t,bat,r.id,gpl);
                }
            }
            catch (System.Exception e)
            {
                AjouteDebug("chercheEvenementsRoom Exception: " + e.Message);
            }
            // In normal mode the room is marked as handled, even when the fetch threw; findRoom
            // passes modeStats true and leaves these fields as they were.
            if (modeStats == false)
            {
                r.change = 0;
                r.lastEWSDate = System.DateTime.Now;
            }
            return rs;
        }



        // cherche les evenements dans google calendar ou EWS
        public string chercheEvenementsRoomAvecRecurrence(QuaviZo.sources.TELREVEXBookingElt t,QuaviZo.sources.Room r, DateTime dtStart, DateTime dtEnd)
        {
            string rs = "";
            try
            {

                switch (t.mode)
                {
                    case 0: rs = chercheEvenementsRoomGRecurrence(t, r, dtStart, dtEnd);break;
                    case 1: break;
                    case 2: break;
                    case 3: break;                  
                    case 4:break;                   
                    default: break;
                }               
            }
            catch (System.Exception e)
            {
                AjouteDebug("chercheEvenementsRoomAvecRecurrence Exception: " + e.Message);
            }
            return rs;
        }

        //cherche les stats sur une room depuis startDate pour n jours
        public string chercheStatsRoom(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r,DateTime startDate, int nbJours)
        {
            switch (t.mode)
            {
                case 0: return chercheStatsG(t, bat, r,  startDate,  nbJours); // google
                case 1: return chercheStatsE(t, bat, r, startDate, nbJours);  // exchange
                case 2: break;
                case 3: break;
                case 4: break;
                default: break;
            }            
            return "";
        }


        /// <summary>
        /// Modes 0, 1 and 5 go to their own notification checks; every other mode returns false.
        /// </summary>
        public bool verifieNotifications(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r)
        {
            switch (t.mode)
            {
                case 0: return verifieNotificationsG(t, bat, r); // google              
                case 1: return verifieNotificationsE(t, bat, r); // exchange
                case 5: return verifieNotificationsICal(t, bat, r); // ical
                case 2: break;              
                case 4: break;
                default: break;
            }
            return false;
        }

        // gestion des lumiere d'extinction
        public bool getBatimentDoitAllumeEteint1(QuaviZo.sources.Batiment bat)
        {
            DateTime now = System.DateTime.Now;
            if (bat.capteurLumDays != 0)
            {
                int nu = (int)now.DayOfWeek;
                if (getBitFromValue(bat.capteurLumDays, nu) == true)
                {
                    return false;
                }
            }
            int nowm = now.Hour * 60 + now.Minute;
            // An end before the start means the window crosses midnight. With start 1320 (22:00)
            // and end 360 (06:00), 23:00 gives 1380, which is at or after 1320, so the result is
            // true; 12:00 gives 720, which matches neither test.
            if (bat.capteurLumEnd < bat.capteurLumStart)
            {
                if ((nowm <= bat.capteurLumEnd) || (nowm >= bat.capteurLumStart))
                {
                    return true;
                }
            }
            else
            {
                if ((nowm >= bat.capteurLumStart) && (nowm <= bat.capteurLumEnd))
                {
                    return true;
                }
            }
            return false;
        }

        // gestion des lumiere d'extinction
        public void getBatimentDoitAllumeEteint(QuaviZo.sources.Batiment bat)
        {
            if ((bat.capteurLumStart == 0) && (bat.capteurLumEnd == 0))
            {
                return;
            }
            bool found = false;
            if ((bat.IPX800s != null) && (bat.IPX800s.Count > 0))
            {
                for (int i = 0; i < bat.IPX800s.Count; i++)
                {
                    if (bat.IPX800s[i].generalLumFL == true)
                    {
                        found = true;
                    }
                }
            }
            if (found == false)
            {
                return;
            }
            bool ret1= getBatimentDoitAllumeEteint1(bat);
            for (int i = 0; i < bat.IPX800s.Count; i++)
            {
                if (bat.IPX800s[i].generalLumFL == true)
                {
                    // generalLumOutput is 1-based, and 0 is treated as 1. Output 3 checks bit 2 of
                    // output1, and the command then names output 3 again after bit++.
                    int bit = bat.IPX800s[i].generalLumOutput;
                    if (bit == 0)
                    {
                        bit = 1;
                    }
                    bit--;
                    bool savedBit= getBitFromValue(bat.IPX800s[i].output1, bit);
                    if (savedBit != ret1)  // allume si else sa change
                    {
                        AjouteDebugLum("getBatimentDoitAllumeEteint " + bat.IPX800s[i].name + " saved=" + savedBit.ToString() + " must=" + ret1.ToString()+" for output="+ (bit+1).ToString());
                        int val1 = 0;
                        if (ret1 == true)
                        {
                            val1 = 1;
                        }                       
                        // output1 is updated in memory before sending, so the next call sees the
                        // new state and does not repeat the command.
                        bat.IPX800s[i].output1 = setValueFromBit(bat.IPX800s[i].output1, bit, ret1);
                        bit++;
                        // Command 12 takes "boxId,output,value". For box 7, output 3, on, this
                        // gives "7,3,1".
                        string param=bat.IPX800s[i].id.ToString() + "," + bit.ToString() + "," + val1.ToString();
                        envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param); // pour USB et IP800
                    }
                }
            }
        }

        // gestion des lumiere en fonction des capteurs de lumiere
        public void gereBatimentLum(QuaviZo.sources.TELREVEXBookingElt t, QuaviZo.sources.Batiment bat)
        {
            try
            {
                // gestion des lumiere d'extinction
                getBatimentDoitAllumeEteint(bat);
               
                if ((bat.Rooms != null)&&(bat.Rooms.Count > 0))
                {
                    for(int i=0;i< bat.Rooms.Count;i++)
                    {
                        QuaviZo.sources.Room r = bat.Rooms[i];
                        if (r.idCapteurLum != 0)
                        {
                            List<QuaviZo.sources.capteur> capteurs = findCapteurFromRoom(bat, r, 1);
                            QuaviZo.sources.capteur capteur = null;                          
                            if (capteurs != null)
                            {
                                // Only the first sensor returned is used.
                                capteur = capteurs[0];
                            }
                            if (capteur != null)
                            {                               
                                bool change = false;
                                DateTime now = System.DateTime.Now;
                                TimeSpan ts = now.Subtract(capteur.occupancyDate);
                                // A state older than 24 hours is sent again even when unchanged,
                                // which refreshes a lamp that may have drifted.
                                if (ts.TotalHours > 24)
                                {
                                    change = true;
                                }
                                int roomOccupancy = 1; // green                                
                                if (r.occupied == true)
                                {
                                    roomOccupancy = 2; // red
                                }
                                if (capteur.occupancy != roomOccupancy)
                                {
                                    change = true;
                                }
                                
                                                               
                                if (change == true)
                                {
                                    
                                    AjouteDebugLum("Set Green/Red for Room= "+r.name+ " light found hours=" +ts.TotalHours.ToString() + " roomOccupancy="+roomOccupancy.ToString()+" c.occupancy="+ capteur.occupancy.ToString());
                                    // mettre a jour capteurs pour le temps
                                    capteur.occupancy = roomOccupancy;
                                    capteur.occupancyDate = now;                                    
                                    // Stores the new state and time through the database layer
                                    // with command 3 before the lamp command is queued.
                                    myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(r.idCapteurLum, 3, capteur.occupancy, capteur.occupancyDate, "");
                                    // get sonoff
                                    string sonoff = "";
                                    // When the room also has a presence sensor (type 0), its IEEE
                                    // is appended after "*" to the target of the colour command.
                                    if (r.idCapteur != 0)
                                    {
                                        List<QuaviZo.sources.capteur> capteurs2 = findCapteurFromRoom(bat, r, 0);
                                        QuaviZo.sources.capteur capteur2 = null;
                                        if (capteurs2 != null)
                                        {
                                            capteur2 = capteurs2[0];
                                        }
                                        if (capteur2 != null)
                                        {
                                            sonoff = "*" + capteur2.IEEE;
                                        }
                                    }
                                    // changer la lampe en vert si vert ou rouge sinn
                                    if (capteur.occupancy == 1)
                                    {
                                        // Command 10 with colour code "12" for green and "11" for
                                        // red, sent to the light sensor's IEEE.
                                        envoieCommandeLumWebSocket(bat.domoticServerID, capteur.IEEE + sonoff, 10, "12"); // change couleur du zigbee                                        
                                        string s = "Room:" + r.name + ". Allume en VERT";
                                        AjouteDebugCleode(bat.id, s);
                                    }
                                    else
                                    {
                                        envoieCommandeLumWebSocket(bat.domoticServerID, capteur.IEEE + sonoff, 10, "11");  // change couleur du zigbee                                                                                                                                             
                                        string s = "Room:" + r.name + ". Allume en ROUGE";
                                        AjouteDebugCleode(bat.id, s);
                                    }
                                }
                               
                            }
                            else // cas ou IPX800
                            {

                                // lumiere par occupation
                                capteurs = findCapteurFromRoom(bat, r, 22);
                                capteur = null;
                                if (capteurs != null)
                                {
                                    capteur = capteurs[0];
                                }
                                if (capteur != null)
                                {
                                    
                                    bool change = false;
                                    DateTime now = System.DateTime.Now;
                                    TimeSpan ts = now.Subtract(capteur.occupancyDate);
                                    if (ts.TotalHours > 24)
                                    {
                                        change = true;
                                    }
                                    int roomOccupancy = 1; // green                                
                                    if (r.occupied == true)
                                    {
                                        roomOccupancy = 2; // red
                                    }
                                    if (capteur.occupancy != roomOccupancy)
                                    {
                                        change = true;
                                    }

                                    

                                    if (change == true)
                                    {

                                        AjouteDebugLum("SetIPX Green/Red for Room= " + r.name + " light found hours=" + ts.TotalHours.ToString() + " roomOccupancy=" + roomOccupancy.ToString() + " c.occupancy=" + capteur.occupancy.ToString());
                                        // mettre a jour capteurs pour le temps
                                        capteur.occupancy = roomOccupancy;
                                        capteur.occupancyDate = now;
                                        myTELREVEXHelper.TELREVEX.telrevexEVW.gereCapteurCommande(r.idCapteurLum, 3, capteur.occupancy, capteur.occupancyDate,"");
                                       
                                        // changer la lampe en vert si vert ou rouge sinn
                                        if (capteur.occupancy == 1)
                                        {
                                            // Command 12 with "ipxId,port,value": 0 for green
                                            // (free), 1 for red (occupied).
                                            string param = capteur.ipx800ID.ToString() + "," + capteur.ipx800Port.ToString() + ",0";
                                            envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                                            string s = "RoomIPX:" + r.name + ". Allume en VERT param="+param;
                                            AjouteDebugCleode(bat.id, s);
                                        }
                                        else
                                        {
                                            string param = capteur.ipx800ID.ToString() + "," + capteur.ipx800Port.ToString() + ",1";
                                            envoieCommandeLumWebSocket(bat.domoticServerID, "", 12, param);
                                            string s = "RoomIPX:" + r.name + ". Allume en ROUGE param=" + param;
                                            AjouteDebugCleode(bat.id, s);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }   
                
            }
             catch (System.Exception e)
            {
                AjouteDebug("gereBatimentLum Exception: " + e.Message);
            }

        }

        /// <summary>
        /// Queues a lighting command as an XML file for domotic server id. The file name
        /// lum_&lt;id&gt;_&lt;suffix&gt;.xml uses the last 12 hex digits of a new Guid, so jobs
        /// queued in a row get distinct files. The GeneralParams carries com 9, the command in
        /// var3, the parameters in command1, the current Ticks in command2 and the target IEEE in
        /// command3.
        /// </summary>
        public void envoieCommandeLumWebSocket(int id, string IEEE, int com, string param)
        {
            Guid guid = Guid.NewGuid();
            string suuid = guid.ToString();
            int index = suuid.LastIndexOf('-');
            if (index != -1)
            {
                suuid = suuid.Substring(index + 1);
                string s = myTELREVEXHelper.TVToolsOptionsDir + @"\wsNew\jobs\lum_" + id.ToString() + "_" + suuid + ".xml";
                AjouteDebugLum("envoieCommandeWebSocket to " + id.ToString() + "_" + suuid + " com=" + com.ToString() + " for " + param);
                myTELREVEXHelper.creeTousDirectory(s);
                try
                {
                    QuaviZo.sources.GeneralParams gp = new QuaviZo.sources.GeneralParams();
                    gp.com = 9; //booking
                    gp.var1 = 0;
                    gp.var2 = 0;
                    gp.var3 = com;
                    gp.command1 = param;
                    gp.command2 = System.DateTime.Now.Ticks.ToString();
                    gp.command3 = IEEE;
                    // Write failures are swallowed; the command is then lost, with only the debug
                    // line above left as a trace.
                    gp.write(s);                        
                }
                catch
                {
                }
            }
            else
            {                    
                AjouteDebugLum("envoieCommandeWebSocket cannot create guid!!");
            }
        }

        /// <summary>
        /// Deletes logLum.txt once it grows beyond 2 MiB so it restarts empty; a missing file
        /// throws inside the inner try and is ignored.
        /// </summary>
        public void verifieDebugLum()
        {
            try
            {
                string fileName1 = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\logLum.txt";
                try
                {
                    System.IO.FileInfo fi1 = new System.IO.FileInfo(fileName1);
                    if (fi1.Length > 2097152)
                    {
                        System.IO.File.Delete(fileName1);
                    }
                }
                catch
                {
                }
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// Appends a time-stamped line to logLum.txt under TVToolsDir, creating the file when
        /// needed; every failure is swallowed.
        /// </summary>
        public void AjouteDebugLum(string mes)
        {
            try
            {
                string fileName2 = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\logLum.txt";
                StreamWriter fichier;
                if (System.IO.File.Exists(fileName2))
                {
                    fichier = System.IO.File.AppendText(fileName2);
                }
                else
                {
                    fichier = System.IO.File.CreateText(fileName2);
                }
                fichier.WriteLine(DateTime.Now.ToString() + ":" + mes);
                fichier.Flush();
                fichier.Close();
                fichier.Dispose();
            }
            catch (System.Exception)
            {
            }
        }


        /// <summary>
        /// Same 2 MiB limit for LogGoogleSync.txt, run once from the constructor before setup.
        /// </summary>
        public void verifieDebugGoogleSync()
        {
            try
            {
                string fileName1 = TVToolsDir + @"\prive\dotnet\TELREVEXBooking\LogGoogleSync.txt";
                try
                {
                    System.IO.FileInfo fi1 = new System.IO.FileInfo(fileName1);
                    if (fi1.Length > 2097152)
                    {
                        System.IO.File.Delete(fileName1);
                    }
                }
                catch
                {
                }
            }
            catch (System.Exception)
            {

            }
        }

    }
}
