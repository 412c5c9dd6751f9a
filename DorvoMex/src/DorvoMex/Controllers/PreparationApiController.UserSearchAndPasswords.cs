/*
 * Provides the API actions behind user search, activity logs, unique IDs and password changes,
 * plus private helpers for demo accounts, licences and masterDb folder processing. Every public
 * action first calls getViewBag(true) and returns null or 0 when no view bag comes back. Access to
 * other users' data requires a non-zero value at index 41 of the caller's rights array, and for
 * logs and passwords also verifieSiUserEstAccessible. The password actions take Base64 ciphertext,
 * decrypt it with DecryptStringFromBytes, check the caller's current password against its stored
 * hash with verifieHash, then store a new hash through TVTUserUpdate. The folder helpers walk a
 * directory tree recursively, skipping temp, IDs and RECYCLER, and edit or build masterDb.xml
 * files in it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns the company's users that findIfUserIsAUserOfAdmin places under the caller. It
        /// returns null when there is no view bag or user, when right 41 is zero, when the company
        /// has no users, or when an exception occurs. If users exist but none pass the filters, the
        /// result is an empty list rather than null.
        /// </summary>
        [Authorize]
        [HttpPost]
        public List<userSearchResult> searchUser()
        {
            try
            {
                AjouteDebug("searchUser");
                myViewBag v = getViewBag(true);
                if (v == null)
                    return null;
                if (v.tvtUser == null)
                    return null;
                // Right 41 gates this whole search: a zero there gives the caller the same null as
                // a missing session.
                if (v.tvtUser.R.rights[41] == 0)
                    return null;
                QuaviZo.Helper.helper myTVTHelper = getDatabaseHelper();
                // Loads every user of the company in one call; the filtering below happens in
                // memory over this list.
                List<QuaviZo.sources.TVTUser> myT = myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(myTVTHelper.TVT.myCompanyID, false, 0, 0, "");
                if (myT != null && myT.Count > 0)
                {
                    List<userSearchResult> COut = new List<userSearchResult>();
                    for (int i = 0; i < myT.Count; i++)
                    {
                        // Names starting with an underscore are excluded before any ownership
                        // check runs.
                        if (!myT[i].Name.StartsWith("_"))
                        {
                            // Asks, per user, whether it belongs under the caller, passing the
                            // listed user's Compteur and the caller's Compteur.
                            bool aff = findIfUserIsAUserOfAdmin(v, myT[i].Compteur, v.tvtUser.Compteur);
                            if (aff)
                            {
                                // getFullUserName2 receives the whole user list as well as the
                                // entry. ajouteAListeUser returns the list it worked on, so the
                                // result is reassigned to COut.
                                string fUserName = getFullUserName2(v, myT[i], myT, "");
                                COut = ajouteAListeUser(v, myT[i], COut, fUserName);
                            }
                        }
                    }
                    // List.Sort with no comparer uses userSearchResult's default ordering; if that
                    // type has none, Sort throws and the catch turns the call into a null result.
                    COut.Sort();
                    AjouteDebug("searchUser fin");
                    return COut;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("searchUser Exception:" + e.Message.ToString());
            }
            return null;
        }
        /// <summary>
        /// Reloads comptesDemoZenbetecL from zenbetecDemo.csv in localDir. The first line is
        /// treated as a header, and each later line contributes its first semicolon-separated
        /// field. When the file is missing, the existing list is kept unchanged and only a debug
        /// line is written.
        /// </summary>
        void comptesDemoZenbetec()
        {
            string filename = localDir + "\\zenbetecDemo.csv";
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    // A fresh list replaces the old one only after the file is found, so names
                    // from earlier loads never accumulate.
                    comptesDemoZenbetecL = new List<string>();
                    System.IO.StreamReader file = new System.IO.StreamReader(filename, Encoding.Default);
                    // Discards the header line before reading data.
                    file.ReadLine();
                    while (true)
                    {
                        string line = file.ReadLine();
                        // Reading stops at end of file and also at the first blank line, so rows
                        // after a blank line are ignored.
                        if (line == null || line == "")
                            break;
                        // For a line "abc;1;2" the first field is "abc" and is added. A line
                        // beginning with ';' has an empty first field and is skipped.
                        List<string> ba = line.Split(';').ToList();
                        if (ba.Count > 0)
                        {
                            if (ba[0] != null && ba[0] != "")
                            {
                                AjouteDebug("comptesDemoZenbetec add: " + ba[0]);
                                comptesDemoZenbetecL.Add(ba[0]);
                            }
                        }
                    }
                    // Close is reached only when reading finishes normally; an exception jumps
                    // straight to the catch.
                    file.Close();
                    AjouteDebug("comptesDemoZenbetec load: " + comptesDemoZenbetecL.Count);
                }
                else
                    AjouteDebug("comptesDemoZenbetec cannot find " + filename);
            }
            catch (Exception e)
            {
                AjouteDebug(" readNorvanixOfficeLocation exception=" + e.Message);
            }
        }
        /// <summary>
        /// Wraps the single result of getUserRightsOne in a one-element list, or returns null when
        /// that call gives null.
        /// </summary>
        IEnumerable<DorvoMex.Models.userRights> getUserRights(int id = 0, bool force = false)
        {
            userRights myCEU = getUserRightsOne(id, force);
            if (myCEU == null)
                return null;
            List<userRights> Out = new List<userRights>();
            Out.Add(myCEU);
            return Out;
        }
        /// <summary>
        /// Builds a LORSADEX connection through configureLORSADEX and logs only when its status is
        /// true. A false status is silent, while a null connection or any thrown error ends in the
        /// catch log.
        /// </summary>
        void testeConnexionLORSADEX()
        {
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return;
            }
            try
            {
                LORSADEXConnection myCon = configureLORSADEX(v, true);

                if (myCon.status == true)
                {
                    AjouteDebug("testeConnexionLORSADEX succeeded!");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testeConnexionLORSADEX Exception error:" + e.Message.ToString());
            }
        }
        /// <summary>
        /// Returns today's log entries for the user whose Compteur equals level, together with all
        /// users getAllChildUsers finds beneath it, each with a readable type label and a detail
        /// string. A caller may always read its own logs. Reading another user's logs needs right
        /// 41 and a successful verifieSiUserEstAccessible. As a side effect, the result is also
        /// serialized to getUserLogsDetails.xml before it is returned.
        /// </summary>
        [Authorize]
        [HttpPost]
        public List<userLogs> getUserLogsDetails(int level)
        {
            try
            {
                if (level == 0)
                {
                    AjouteDebug("getUserLogsDetails id=0 or password is empty!");
                    return null;
                }
                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    return null;
                }

                QuaviZo.sources.TVTUser cutilisateur = null;
                // When the id is the caller's own, the session user object is reused instead of
                // querying the database.
                if (level == v.tvtUser.Compteur)
                {
                    cutilisateur = v.tvtUser;
                }
                else
                {
                    cutilisateur = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(level);
                }
                if (cutilisateur == null)
                {
                    AjouteDebug("getUserLogsDetails cannot get BraraLin user id=" + level);
                    return null;
                }
                
                cutilisateur.putArgument();
                // Access checks apply only when the target differs from the caller.
                if (cutilisateur.Compteur != v.tvtUser.Compteur)
                {
                    if (v.tvtUser.R.rights[41] == 0)
                    {
                        return null;
                    }
                    if (!verifieSiUserEstAccessible(v, cutilisateur))
                    {
                        return null;
                    }
                }
                AjouteDebug("getUserLogsDetails P1");
                System.Globalization.CultureInfo frCI = new System.Globalization.CultureInfo("fr-FR");
                DateTime _Day = DateTime.Now;
                // ins becomes a comma list of user ids for the log query. For level 12 with
                // children 15 and 20 it reads "12,15,20".
                string ins = level.ToString();
                // dictU is filled only from getAllChildUsers' result, so a log row gets a userName
                // only when its idUser appears there. Duplicate ids in that result would make Add
                // throw, which the outer catch turns into null.
                Dictionary<int, QuaviZo.sources.TVTUser> dictU = new Dictionary<int, QuaviZo.sources.TVTUser>();
                List<QuaviZo.sources.TVTUser> myT = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, 0, 0, "");
                if (myT != null && myT.Count > 0)
                {
                    List<QuaviZo.sources.TVTUser> UL = getAllChildUsers(cutilisateur, null, myT);
                    if (UL != null && UL.Count > 0)
                    {
                        for (int i = 0; i < UL.Count; i++)
                        {
                            ins += "," + UL[i].Compteur;
                            dictU.Add(UL[i].Compteur, UL[i]);
                        }
                    }
                }
                AjouteDebug("getUserLogsDetails P2 ins=" + ins);
                // The same current moment is passed as both dates of the query. _Day is
                // overwritten later while decoding parameters, but only after this call has used
                // it.
                List<QuaviZo.sources.logs> myLogs = v.myTVTHelper.TVT.tvtEVW.getlogsSQL(0, 0, 6, _Day, _Day, ins);
                if (myLogs != null && myLogs.Count > 0)
                {
                    AjouteDebug("getUserLogsDetails myLogs.Count=" + myLogs.Count);
                    List<userLogs> Out = new List<userLogs>();
                    for (int i = 0; i < myLogs.Count; i++)
                    {
                        userLogs ul = new userLogs();
                        ul.idUser = myLogs[i].idUser;
                        if (dictU.ContainsKey(myLogs[i].idUser)) ul.userName = dictU[myLogs[i].idUser].Name;

                        ul.id = myLogs[i].id;
                        ul.idElt = myLogs[i].idElt;
                        ul.dt = myLogs[i].dt;
                        ul.type = myLogs[i].type;
                        // Maps the numeric type to a label. Type 12 and type 14 split on idElt
                        // being 1, and any unlisted type, such as 13, becomes "Unknown".
                        switch (myLogs[i].type)
                        {
                            case 1: ul.typeS = "create/update schedule"; break;
                            case 2: ul.typeS = "create/update timeblock"; break;
                            case 3: ul.typeS = "create/update timeblock element"; break;
                            case 4: ul.typeS = "delete timeblock"; break;
                            case 5: ul.typeS = "delete timeblock element"; break;
                            case 6: ul.typeS = "delete schedule"; break;
                            case 7: ul.typeS = "update schedule level parameters"; break;
                            case 8: ul.typeS = "update group parameters"; break;
                            case 9: ul.typeS = "update MediaItem parameter"; break;
                            case 10: ul.typeS = "create/update design"; break;
                            case 11: ul.typeS = "delete MediaItem"; break;
                            case 12: if (myLogs[i].idElt == 1) ul.typeS = "disconnect"; else ul.typeS = "connect"; break;
                            case 14: if (myLogs[i].idElt == 1) ul.typeS = "publish all"; else ul.typeS = "publish"; break;
                            case 15: ul.typeS = "DorvoMex: insert"; break;
                            case 16: ul.typeS = "DorvoMex: update"; break;
                            case 17: ul.typeS = "DorvoMex: delete"; break;
                            case 18: ul.typeS = "rename Directory"; break;
                            case 30: ul.typeS = "Booking: Create"; break;
                            case 31: ul.typeS = "Booking: Update"; break;
                            case 32: ul.typeS = "Booking: Delete"; break;
                            case 33: ul.typeS = "Booking: Consent: confirm"; break;
                            case 34: ul.typeS = "Booking: Consent: delete"; break;
                            case 35: ul.typeS = "Booking: Consent clear"; break;
                            default: ul.typeS = "Unknown"; break;
                        }


                        // Builds ul.Param from Param1 in a way that depends on the log type. Parse
                        // errors are swallowed, so a bad entry keeps whatever Param it had, and
                        // the fallback below then applies.
                        switch (myLogs[i].type)
                        {
                            // Param1 holds comma-separated key=value pairs. For
                            // "date=03/02/1900,level=7", _Day becomes 3 Feb 1900 and tit becomes
                            // "Wednesday.xml", giving Param = full name of level 7 +
                            // "\Wednesday.xml".
                            case 1:
                            case 14:
                                try
                                {
                                    // Starting at 1 Jan 1900 means an entry without date= maps to
                                    // "schedule.xml". A date outside the listed ones leaves tit
                                    // empty, so Param ends with a bare backslash.
                                    _Day = new DateTime(1900, 1, 1);
                                    string val = "";
                                    string tit = "";
                                    int levelc = 0;
                                    List<string> ba = myLogs[i].Param1.Split(',').ToList();
                                    if (ba != null && ba.Count > 0)
                                    {
                                        for (int j = 0; j < ba.Count; j++)
                                        {
                                            if (ba[j].StartsWith("date="))
                                            {
                                                val = ba[j].Substring(5);
                                                // Dates are parsed strictly as dd/MM/yyyy with
                                                // French culture.
                                                _Day = DateTime.ParseExact(val, "dd/MM/yyyy", frCI);
                                            }
                                            if (ba[j].StartsWith("level="))
                                            {
                                                val = ba[j].Substring(6);
                                                levelc = int.Parse(val);
                                            }
                                        }
                                        if (_Day == new DateTime(1900, 1, 1)) tit = "schedule.xml";
                                        if (_Day == new DateTime(1900, 2, 1)) tit = "Monday.xml";
                                        if (_Day == new DateTime(1900, 2, 2)) tit = "Tuesday.xml";
                                        if (_Day == new DateTime(1900, 2, 3)) tit = "Wednesday.xml";
                                        if (_Day == new DateTime(1900, 2, 4)) tit = "Thursday.xml";
                                        if (_Day == new DateTime(1900, 2, 5)) tit = "Friday.xml";
                                        if (_Day == new DateTime(1900, 2, 6)) tit = "Saturday.xml";
                                        if (_Day == new DateTime(1900, 2, 7)) tit = "Sunday.xml";
                                        // The level path is resolved through the caller's user
                                        // (v.tvtUser), not the user who wrote the log.
                                        ul.Param = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, levelc) + "\\" + tit;
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                                break;
                            // Reads mei= and typeSEI= from Param1. For "mei=42,typeSEI=2" the
                            // result is "group:42". Any other typeSEI, including a missing one
                            // (0), resolves a media item name for mei through
                            // getFullMediaItemName1.
                            case 3:
                                try
                                {
                                    string val = "";
                                    int mei = 0;
                                    int type = 0;
                                    List<string> ba = myLogs[i].Param1.Split(',').ToList();
                                    if (ba != null && ba.Count > 0)
                                    {
                                        for (int j = 0; j < ba.Count; j++)
                                        {
                                            if (ba[j].StartsWith("mei="))
                                            {
                                                val = ba[j].Substring(4);
                                                mei = int.Parse(val);
                                            }
                                            if (ba[j].StartsWith("typeSEI="))
                                            {
                                                val = ba[j].Substring(8);
                                                type = int.Parse(val);
                                            }
                                        }
                                        switch (type)
                                        {
                                            // Uses += so the text is appended to whatever ul.Param
                                            // already holds.
                                            default: ul.Param += getFullMediaItemName1(v, mei, ""); break;
                                            case 2: ul.Param += "group:" + mei; break;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                                break;
                            // These types show Param1 verbatim.
                            case 15:
                            case 16:
                            case 17:
                            case 18:
                                {
                                    ul.Param = myLogs[i].Param1;
                                    break;
                                }
                            // For media item and design changes, the name is looked up from idElt
                            // only when Param1 is empty and idElt is non-zero.
                            case 9:
                            case 10:
                                if (myLogs[i].Param1 == "")
                                {
                                    if (myLogs[i].idElt != 0)
                                    {
                                        ul.Param += getFullMediaItemName1(v, myLogs[i].idElt, "");
                                    }
                                }
                                break;
                            // Types 11 to 13 and every type without a case here get no special
                            // detail, leaving them to the fallback below.
                            case 11:
                                break;
                            case 12:
                                break;
                            case 13:
                                break;
                        }
                        // If nothing above filled Param with text, the raw Param1 is shown
                        // instead.
                        if (ul.Param == "" && myLogs[i].Param1 != "") ul.Param = myLogs[i].Param1;
                        Out.Add(ul);

                    }

                    // Overwrites getUserLogsDetails.xml in the application directory on every
                    // call. If the Configuration entry is missing or the write fails, the catch
                    // makes the whole action return null even though Out was built.
                    var settings = HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                    string serializationFile1 = settings.applicationDir + "\\getUserLogsDetails.xml";
                    TextWriter writer = File.CreateText(serializationFile1);
                    writer.Write(SerializeObject(Out));
                    writer.Flush();
                    writer.Close();
                    return Out;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getUserLogsDetails Exception error:" + e.Message.ToString());
            }
            // Reached for level 0, for a denied caller, when no logs exist, and after any
            // exception.
            AjouteDebug("getUserLogsDetails nothing to return");
            return null;
        }
        /// <summary>
        /// Delegates to the database layer's createUniqueIDSQL for the given userId and returns its
        /// id. It returns 0 when there is no view bag or when an exception occurs.
        /// </summary>
        [Authorize]
        [HttpPost]
        public int createUniqueIDSQL(int userId)
        {
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null)
                {
                    return 0;
                }

                int myUI = v.myTVTHelper.TVT.tvtEVW.createUniqueIDSQL(userId);
                AjouteDebug("createUniqueIDSQL uniqueID:" + myUI + " for user:" + userId);
                return myUI;
            }
            catch (Exception e)
            {
                AjouteDebug("createUniqueIDSQL Exception error:" + e.Message.ToString());
            }
            return 0;
        }
        /// <summary>
        /// Walks the tree under root\dirName depth-first, or under root itself when dirName is
        /// empty, skipping temp, IDs and RECYCLER in any letter case. In every masterdb.xml found,
        /// bit 16 of flag2 is set and the file is saved. A file whose flag2 already has that bit
        /// set is left untouched.
        /// </summary>
        void strechPdf(string dirName, string root)
        {
            AjouteDebug("strechPdf dirName=" + dirName+ " root=" + root);
            string backupDir = root + @"\" + dirName;
            if (dirName == "") backupDir = root;
            try
            {
                string[] dirs = System.IO.Directory.GetDirectories(backupDir);
                foreach (string dir in dirs)
                {
                    // Only the last path segment is passed on, and the current directory becomes
                    // the new root, so the paths rebuild correctly at each level.
                    string dn = dir.Substring(dir.LastIndexOf('\\') + 1);
                    bool doit = true;
                    if (dn.Equals("temp", StringComparison.InvariantCultureIgnoreCase)) doit = false;
                    if (dn.Equals("IDs", StringComparison.InvariantCultureIgnoreCase)) doit = false;
                    if (dn.Equals("RECYCLER", StringComparison.InvariantCultureIgnoreCase)) doit = false;
                    if (doit)
                    {
                        // Each recursive call has its own try/catch, so an error in one subfolder
                        // is logged and the parent continues with its remaining folders and files.
                        strechPdf(dn, backupDir);
                    }
                }
                QuaviZo.sources.myXML myMasterDB = null;
                string[] files = System.IO.Directory.GetFiles(backupDir);
                foreach (string file in files)
                {
                    string filename = file.ToLower();
                    // The match is on the lowercased full path containing "masterdb.xml", so any
                    // name ending that way also matches.
                    if (filename.Contains("masterdb.xml"))
                    {
                        myMasterDB = new QuaviZo.sources.myXML();
                        myMasterDB = myMasterDB.loadMyXML(file);
                        if (myMasterDB != null)
                        {
                            if ((myMasterDB.flag2 & 16) == 0)
                            {
                                AjouteDebug("strechPdf must set in " + file);
                                // Adding 16 is safe only because the bit was just checked to be
                                // clear. For example, flag2 of 5 becomes 21.
                                myMasterDB.flag2 += 16;
                                myMasterDB.saveMyXML(file,false,false);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                if (e.Message != null)
                {
                    AjouteDebug("strechPdf catch error1: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Mirrors the model tree under root into rootd and also copies every model file into
        /// root2\all. For each model file it appends one row to the folder's own masterDb.xml and
        /// one row to the shared myxmlHead. orderHeadMax is passed by reference so head numbering
        /// continues across folders. Subfolders are processed before the folder's own files, so
        /// deeper models receive lower head numbers.
        /// </summary>
        void createRecordsFromModels(string dirName, string root, string rootd, QuaviZo.sources.myXML myxmlHead, ref int orderHeadMax,string root2, string rootMasterDb)
        {
            System.Globalization.CultureInfo frCI = new System.Globalization.CultureInfo("fr-FR");
            string backupDir = root + @"\" + dirName;
            string backupDird = rootd + @"\" + dirName;
            if (dirName == "") backupDir = root;
            if (dirName == "") backupDird = rootd;
            try
            {
                string[] dirs = System.IO.Directory.GetDirectories(backupDir);
                foreach (string dir in dirs)
                {
                    string dn = dir.Substring(dir.LastIndexOf('\\') + 1);
                    bool doit = true;
                    if (dn.Equals("temp", StringComparison.InvariantCultureIgnoreCase)) doit = false;
                    if (dn.Equals("IDs", StringComparison.InvariantCultureIgnoreCase)) doit = false;
                    if (dn.Equals("RECYCLER", StringComparison.InvariantCultureIgnoreCase)) doit = false;
                    if (doit)
                    {
                        createRecordsFromModels(dn, backupDir, backupDird, myxmlHead, ref orderHeadMax, root2, rootMasterDb);
                    }
                }
                // The template copy and load happen once per folder, on its first file. A folder
                // with no files gets no masterDb.xml at all.
                bool first = true;
                QuaviZo.sources.myXML myMasterDB = null;
                QuaviZo.sources.myXML myxmlDev = null;
                int orderDevMax = 1;
                int orderMasterDbMax = 1;
                string filenameVDF = backupDird + @"\masterDb.xml";
                string[] files = System.IO.Directory.GetFiles(backupDir);
                foreach (string file in files)
                {
                    if (first)
                    {
                        first = false;

                        string src = rootMasterDb;
                        // When the template file is missing, the load below still runs against any
                        // masterDb.xml already at the destination. If that load gives null, this
                        // folder's files are skipped.
                        if (!System.IO.File.Exists(src))
                        {
                            AjouteDebug("createMasterDbTVT  cannot find " + src);
                        }
                        else
                        {
                            AjouteDebug("createMasterDbTVT  create " + filenameVDF);
                            creeTousDirectory(filenameVDF);
                            System.IO.File.Copy(src, filenameVDF, true);
                        }

                        myMasterDB = new QuaviZo.sources.myXML();
                        myMasterDB = myMasterDB.loadMyXML(filenameVDF);
                    }
                    if (myMasterDB != null)
                    {
                        string destFile = backupDird + @"\" + System.IO.Path.GetFileName(file);
                        AjouteDebug("createMasterDbTVT  copy" + destFile);
                        System.IO.File.Copy(file, destFile, true);

                        // Each model needs a thumbnail named temp\<model>_xml.jpg beside it. If it
                        // is missing, File.Copy throws and the rest of the folder is abandoned
                        // without saving its masterDb.xml.
                        string ICO = backupDir + @"\temp\" + System.IO.Path.GetFileNameWithoutExtension(file) + "_xml.jpg";
                        string destico = backupDird + @"\temp\masterDb\id_" + orderMasterDbMax + ".jpg";

                        creeTousDirectory(destico);
                        System.IO.File.Copy(ICO, destico, true);
                        AjouteDebug("createMasterDbTVT  copy" + destico);


                        destFile = root2 + @"\all\" + System.IO.Path.GetFileName(file);

                        System.IO.File.Copy(file, destFile, true);

                        destico = root2 + @"\all\temp\masterDb\id_" + orderHeadMax + ".jpg";
                        creeTousDirectory(destico);
                        System.IO.File.Copy(ICO, destico, true);
                        myxmlDev = new QuaviZo.sources.myXML();
                        // myxmlDev is loaded from the thumbnail path just written; its
                        // previewDesign is used below only when the load returns non-null.
                        myxmlDev = myxmlDev.loadMyXML(destico);
                        

                        AjouteDebug("AddMediasToPlayListOne P1");
                        int j = 0;


                        // Field 0 gets separate numbering in the two files: the folder counter
                        // goes to masterDb and the shared counter goes to the head. Both XML files
                        // must have at least as many fields as written here, and the head at least
                        // as many as masterDb, or an index error aborts the folder.
                        QuaviZo.sources.myRecord myr = new QuaviZo.sources.myRecord();
                        myr.val = orderMasterDbMax.ToString();
                        myMasterDB.fields[j].records.Add(myr);
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = orderHeadMax.ToString();
                        myxmlHead.fields[j++].records.Add(myr);
                        orderMasterDbMax++;
                        // The head counter is advanced before the xml Order field is written. With
                        // orderHeadMax at 1, the first file gets head id "1" and head order "2",
                        // and the next file gets id "2" and order "3".
                        orderHeadMax = orderHeadMax + 1;

                        //----------TVTypeName
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = System.IO.Path.GetFileNameWithoutExtension(file);
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------Is Valid
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = "1";
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        // ----------Design Name
                        myr = new QuaviZo.sources.myRecord();
                        if (myxmlDev != null) myr.val = myxmlDev.previewDesign;
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        // ----------xml Order
                        myr = new QuaviZo.sources.myRecord();
                        // The folder-local order starts at 1 and advances once per file,
                        // independently of the head counter.
                        myr.val = orderDevMax.ToString();
                        myMasterDB.fields[j].records.Add(myr);
                        orderDevMax++;
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = orderHeadMax.ToString();
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------Design Thumb
                        myr = new QuaviZo.sources.myRecord();
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------Last Modified
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = DateTime.Now.ToString("dd/MM/yyyy HH:mm", frCI);
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------TVTTypeCode
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = "Server";
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------IsSystemValue
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = "true";
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------Keywords
                        myr = new QuaviZo.sources.myRecord();
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------Description
                        myr = new QuaviZo.sources.myRecord();
                        myr.val = System.IO.Path.GetFileNameWithoutExtension(file);
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);
                        //----------ProductName
                        myr = new QuaviZo.sources.myRecord();
                        myMasterDB.fields[j].records.Add(myr);
                        myxmlHead.fields[j++].records.Add(myr);


                        AjouteDebug("AddMediasToPlayListOne P2");
                        // Pads every remaining field with an empty record, so each field of
                        // masterDb gains exactly one record per file.
                        while (j < myMasterDB.fields.Count)
                        {
                            myr = new QuaviZo.sources.myRecord();
                            myMasterDB.fields[j].records.Add(myr);
                            myxmlHead.fields[j++].records.Add(myr);
                        }


                    }
                }
                // masterDb is saved only when at least one file was seen and its load succeeded.
                // The head is saved by the caller, not here.
                if (!first && myMasterDB != null)
                {
                    myMasterDB.saveMyXML(filenameVDF,false,false);
                }



            }
            catch (System.Exception e)
            {
                if (e.Message != null)
                {
                    AjouteDebug("createRecordsFromModels catch error1: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Copies the default masterdb.xml to the all folder of the reference directory and loads
        /// it as the shared head. It then runs createRecordsFromModels over the model tree with the
        /// reference directory as both mirror root and root2, and saves the head. If the head load
        /// returns null, the final save throws out of this method, since it has no catch.
        /// </summary>
        void createRecordsFromModelsHead()
        {

            string backupDir = @"D:\Medias\misc\Databases\EVAL\Modeles";
            string MasterDBTVT = @"D:\Medias\misc\Databases\_default\masterdb.xml";
            
            string backupDird = @"D:\medias\misc\Databases\demotec\reference";
            
            int orderHeadMax = 1;
            
            QuaviZo.sources.myXML myxmlData = null;


            string filenameVDF = backupDird + @"\all\masterDb.xml";
            string src = MasterDBTVT;
            if (!System.IO.File.Exists(src))
            {
                AjouteDebug("createMasterDbTVT  cannot find " + src);
            }
            else
            {
                AjouteDebug("createMasterDbTVT  create " + filenameVDF);
                creeTousDirectory(filenameVDF);
                System.IO.File.Copy(src, filenameVDF, true);
            }

            myxmlData = new QuaviZo.sources.myXML();
            myxmlData = myxmlData.loadMyXML(filenameVDF);


            createRecordsFromModels("", backupDir, backupDird, myxmlData, ref orderHeadMax, backupDird, MasterDBTVT);

            myxmlData.saveMyXML(filenameVDF,false,false);
        }
        /// <summary>
        /// Changes the caller's own password. command1 carries the new password and command2 the
        /// current one, both as Base64 ciphertext. It returns 1 on success and 0 on any failure.
        /// </summary>
        [Authorize]
        [HttpPost]
        public int changeUserPasswordUser(QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            if (tvtParams == null) return 0;
            if (tvtParams.command1 != null && tvtParams.command1 != "") tvtParams.command1 = tvtParams.command1.Trim();
            if (tvtParams.command2 != null && tvtParams.command2 != "") tvtParams.command2 = tvtParams.command2.Trim();
            string password = tvtParams.command1;
            string adminPassword = tvtParams.command2;
            // Only empty strings are rejected here. A null command passes, then fails at Replace
            // inside the try, and the call returns 0.
            if (password == "" || adminPassword == "")
            {
                AjouteDebug("changeUserPasswordUser or password is empty!");
                return 0;
            }
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return 0;
            }
            try
            {
                byte[] keybytes = Encoding.UTF8.GetBytes("8080808080808080");
                byte[] iv = Encoding.UTF8.GetBytes("8080808080808080");
                // Turns spaces back into '+' characters, which form or URL decoding changes into
                // spaces in Base64 text.
                password = password.Replace(" ", "+");
                byte[] encrypted = Convert.FromBase64String(password);
                string decriptedPassword = DecryptStringFromBytes(encrypted, keybytes, iv);
                password = decriptedPassword;
                adminPassword = adminPassword.Replace(" ", "+");
                encrypted = Convert.FromBase64String(adminPassword);
                decriptedPassword = DecryptStringFromBytes(encrypted, keybytes, iv);
                adminPassword = decriptedPassword;

                string pass = v.tvtUser.Password;
                // The decrypted current password must match the stored hash before anything is
                // written.
                if (!v.myTVTHelper.verifieHash(adminPassword, pass))
                {
                    AjouteDebug("changeUserPasswordUser: adminPassword not ok");
                    return 0;
                }
                // The user object is edited between putArgument and faitArgument before being
                // saved, the same order changeUserPassword2 follows.
                v.tvtUser.putArgument();
                v.tvtUser.Password = v.myTVTHelper.passwordHash(password);
                v.tvtUser.lastModified = DateTime.Now;
                v.tvtUser.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(v.tvtUser);
                return 1;
            }
            catch (Exception e)
            {
                AjouteDebug("changeUserPassword2 Exception error:" + e.Message.ToString());
            }
            return 0;
        }
        /// <summary>
        /// Checks each licence item at the caller's starting level against the codes returned by
        /// getAllLicences for key 1051. It only writes debug lines and changes no data.
        /// </summary>
        void verifieLicences(myViewBag v)
        {
            try
            {
                List<QuaviZo.sources.TVTLicenceItem> lll = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemListSQL(v.tvtUser.startingLevel, 2, "");
                if (lll == null || lll.Count == 0) return;
                AjouteDebug("verifieLicences count=" + lll.Count);
                int licenceKey = 1051;
                List<LLicence1> ll1 = getAllLicences(v, licenceKey);
                if (ll1 == null)
                {
                    AjouteDebug("verifieLicences cannot get ll1");
                    return;
                }
                AjouteDebug("verifieLicences ll1.count=" + ll1.Count);
                for (int i = 0; i < lll.Count; i++)
                {
                    bool found = false;
                    for (int j = 0; j < ll1.Count; j++)
                    {
                        // Codes are rewritten with convertToLicenceWithMinus inside the inner loop
                        // while the outer index is 0, and later comparisons use the rewritten
                        // values.
                        if (i==0)
                        {
                            ll1[j].Code = convertToLicenceWithMinus(ll1[j].Code);
                        }
                        if (lll[i].name == ll1[j].Code)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // For an unmatched item, its level is looked up. A debug line is written
                        // when the level is missing, or when its lowercased full name contains the
                        // fixed obnotec\ad segment.
                        List<QuaviZo.sources.ScheduleLevels> myL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, lll[i].level, 0, "");
                        if (myL == null || myL.Count==0)
                        {
                            AjouteDebug("verifieLicences " + lll[i].name + " not found! cannot find level=" + lll[i].level+" id="+lll[i].compteur + ")");
                        }
                        else
                        {
                            string FullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, myL[0].compteur);
                            FullName = FullName.ToLower();
                            if (FullName.Contains(@"obnotec\ad"))
                            {
                                AjouteDebug("verifieLicences " + lll[i].name + " not found! level=" + FullName);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                AjouteDebug("verifieLicences Exception error:" + e.Message.ToString());
            }
        }
        /// <summary>
        /// Sets the password of the user whose id is var1 after checking the caller's current
        /// password. The same rights rules as getUserLogsDetails apply when the target is another
        /// user. It returns 1 on success and 0 otherwise.
        /// </summary>
        [Authorize]
        [HttpPost]
        public async Task<int> changeUserPassword2(QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            if (tvtParams == null) return 0;
            if (tvtParams.command1 != null && tvtParams.command1 != "") tvtParams.command1 = tvtParams.command1.Trim();
            if (tvtParams.command2 != null && tvtParams.command2 != "") tvtParams.command2 = tvtParams.command2.Trim();
            string password = tvtParams.command1;
            string adminPassword = tvtParams.command2;
            int id = tvtParams.var1;
            if (id == 0 || password == "" || adminPassword == "")
            {
                AjouteDebug("changeUserPassword id=0 or password is empty!");
                return 0;
            }
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return 0;
            }
            // Decryption runs outside the try here, so malformed Base64 or a failed decryption
            // throws out of the action instead of returning 0.
            byte[] keybytes = Encoding.UTF8.GetBytes("8080808080808080");
            byte[] iv = Encoding.UTF8.GetBytes("8080808080808080");
            password = password.Replace(" ", "+");
            byte[] encrypted = Convert.FromBase64String(password);
            string decriptedPassword = DecryptStringFromBytes(encrypted, keybytes, iv);
            password = decriptedPassword;
            adminPassword = adminPassword.Replace(" ", "+");
            encrypted = Convert.FromBase64String(adminPassword);
            decriptedPassword = DecryptStringFromBytes(encrypted, keybytes, iv);
            adminPassword = decriptedPassword;
            AjouteDebug("gereFentavan passwords received");
            if (!v.myTVTHelper.verifieHash(adminPassword, v.tvtUser.Password))
            {
                AjouteDebug("changeUserPassword2: adminPassword not ok");
                return 0;
            }
            // When right 41 is set, the single-letter new passwords "a", "b" and "c" run other
            // routines and return 0 without changing any password. "a" and "c" do so only when
            // getNomCloud returns one specific host name; otherwise they fall through and are
            // stored as the new password.
            if (password == "a" && v.tvtUser.R.rights[41] != 0)
            {
                string nomCloud = getNomCloud(v);
                if (nomCloud == "prod12.braralin.example")
                {
                    AjouteDebug("gereFentavan 3");
                    tvtParams = new QuaviZo.sources.TVTAwesomiumParams();
                    tvtParams.var1 = 3;
                    await gereFentavan(v, tvtParams);
                    return 0;
                }
            }
            if (password == "b" && v.tvtUser.R.rights[41] != 0)
            {
                gereFentavanTest(v,70);
                return 0;
            }
            if (password == "c" && v.tvtUser.R.rights[41] != 0)
            {
                string nomCloud = getNomCloud(v);
                if (nomCloud == "norraro.zenbetec.example")
                {
                    zenbetecGetList(v, tvtParams);
                    return 0;
                }
            }
            // "d" runs listTVRDJV2Databases and then continues, so "d" is also stored as the
            // target's new password.
            if (password == "d" && v.tvtUser.R.rights[41] != 0)
            {
                listTVRDJV2Databases(v);
            }
            try
            {

                string pass = v.tvtUser.Password;
                if (!v.myTVTHelper.verifieHash(adminPassword, pass))
                {
                    AjouteDebug("changeUserPassword2: adminPassword not ok");
                    return 0;
                }
                QuaviZo.sources.TVTUser u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(id);
                if (u == null)
                {
                    AjouteDebug("changeUserPassword2 cannot get BraraLin user id=" + id);
                    return 0;
                }
                u.putArgument();
                // Changing another user's password needs right 41 and verifieSiUserEstAccessible.
                // Changing one's own needs only the verified current password.
                if (u.Compteur != v.tvtUser.Compteur)
                {
                    if (v.tvtUser.R.rights[41] == 0)
                    {
                        return 0;
                    }
                    if (!verifieSiUserEstAccessible(v, u))
                    {
                        return 0;
                    }
                }
                // Only a hash of the decrypted new password is stored, never the plain text.
                u.Password = v.myTVTHelper.passwordHash(password);
                u.lastModified = DateTime.Now;
                u.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(u);

                AjouteDebug("changeUserPassword2 done");
                return 1;
            }
            catch (Exception e)
            {
                AjouteDebug("changeUserPassword2 Exception error:" + e.Message.ToString());
            }
            return 0;
        }
    }
}
