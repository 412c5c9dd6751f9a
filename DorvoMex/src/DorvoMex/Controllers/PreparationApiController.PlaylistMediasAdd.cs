/*
 * Handles three playlist operations against file-based master databases: appending authorized
 * media as new rows, provisioning a full playlist workspace for another user, and listing pending
 * record validations for moderators. AddMediasToPlayList checks the caller's rights, keeps only
 * the media ids the caller may reach, resolves the target master databases and calls
 * AddMediasToPlayListOne once per database. Each such call loads the database XML, appends one row
 * per media to every column list, saves the file and then pushes a counter refresh.
 * createPlaylistFromUser chains directory, media item, file, user, schedule and publish calls in a
 * fixed order, each step using ids returned by earlier ones. Failures are logged through
 * AjouteDebug and end in a null result rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using Newtonsoft.Json;
using QuaviZo.sources;
using DorvoMex.Models;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2;
using Google.Apis.Admin.Directory.directory_v1;
using System.Net.Http;
using System.Text;
using System.Data;
using System.Web.Configuration;
using System.Linq.Expressions;
using System.Globalization;



namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        // AddMediasToPlayList
        // l'appelant doit etre connecté
        // l'utilisateur doit être autorisé à accéder aux medias
        // l'utilisateur doit être autorisé à accéder aux playLists
        // l'utilisateur ne doit pas être en lecture seule
        //
        // Permet "d'ajouter" des medias dans les master DB sélectionnées
        //
        // Paramètres:
        // - command4 donne la liste des id des medias à ajouter, séparés par des virgules
        // - command1 donne optionnellement le num ID de la master database courante
        // - command3 donne optionnellement le nom de la masterDataBase courante
        //
        // - var1 si 1 le media doit être validé
        // - var2 si 0 interdire l'ajout sur plus de 4 master DB
        //        si 1 accepter l'ajout sur plusieurs master DB
        // - var3 donne la durée d'affichage par défaut du media
        // - command5 donne la condition et command6 le tvtParam1
        //
        private TVTAwesomiumParams AddMediasToPlayList(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Every exit other than the two result branches returns null, including any exception
            // caught below, so a null result alone does not show which check failed.
            try
            {
                TVTAwesomiumParams ret = new TVTAwesomiumParams();

                // command4 carries the media ids and is required. At least one of command1 or
                // command3 must also be set, because getSelectedMasterDB receives both to resolve
                // the target databases.
                if (tvtParams.command4 == "" || tvtParams.command4 == null) { return null; }
                if ((tvtParams.command1 == "" || tvtParams.command1 == null) && (tvtParams.command3 == "" || tvtParams.command3 == null)) { return null; }

                // webAccessRights is read as a bit field. Both bit 20 and bit 1 must be set, and
                // either one clear ends the call before anything is logged about the parameters.
                bool b = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 20);
                if (!b)
                {
                    AjouteDebug("AddMediasToPlayList user cannot use medias for user " + v.tvtUser.email);
                    return null;
                }
                b = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 1);
                if (!b)
                {
                    AjouteDebug("AddMediasToPlayList user cannot access databases for user " + v.tvtUser.email);
                    return null;
                }
                // The low four bits of webAccessval1 form a user type; for example webAccessval1 =
                // 0x325 gives 0x325 & 15 = 5. Types 4 and 5 are rejected here and checked again
                // before any write.
                if ((v.tvtUser.webAccessval1 & 15) == 5) { AjouteDebug("AddMediasToPlayList cannot access playlist from user=" + v.userEmail); return null; }
                if ((v.tvtUser.webAccessval1 & 15) == 4) { AjouteDebug("AddMediasToPlayList read only access to playlists from user=" + v.userEmail); return null; }

                AjouteDebug("AddMediasToPlayList command4=" + tvtParams.command4);
                AjouteDebug("AddMediasToPlayList command1=" + tvtParams.command1);
                AjouteDebug("AddMediasToPlayList command3=" + tvtParams.command3);
                AjouteDebug("AddMediasToPlayList command5=" + tvtParams.command5);
                AjouteDebug("AddMediasToPlayList command6=" + tvtParams.command6);

                // Split never returns null and always yields at least one entry. Empty pieces,
                // such as those from "12,,15", fail to parse further down and are logged as not
                // valid.
                List<string> mediaIds = tvtParams.command4.Split(',').ToList();
                if (mediaIds == null || mediaIds.Count == 0) { return null; }

                // tester les mediaIds
                List<int> validateMedias = new List<int>();
                for (int i = 0; i < mediaIds.Count; i++)
                {
                    // id stays 0 when Int32.Parse throws, so non-numeric text, overflowing numbers
                    // and ids of zero or below all take the invalid branch instead of aborting the
                    // batch.
                    int id = 0;
                    try
                    {
                        id = Int32.Parse(mediaIds[i]);
                    }
                    catch { }
                    if (id > 0)
                    {
                        // The media id is turned into its stored relative path, with any trailing
                        // backslash trimmed, because the access check works on names rather than
                        // ids.
                        String uu = getFullMediaItemName1(v, id, "");
                        uu = uu.TrimEnd('\\');
                        // A null result from verifyIfUserCanAccessMedia means the caller cannot
                        // reach this media. It is skipped and the remaining ids are still
                        // processed.
                        if (verifyIfUserCanAccessMedia(v, uu, 0, false, null, false) == null)
                        {
                            AjouteDebug("AddMediasToPlayList NOT authorized for ID=" + id + " name=" + uu);
                            continue;
                        }
                        AjouteDebug("AddMediasToPlayList authorized for ID=" + id + " name=" + uu);

                        validateMedias.Add(id);
                    }
                    else
                    {
                        AjouteDebug("AddMediasToPlayList Ids[" + i + "] not valid: " + mediaIds[i]);
                    }
                }
                // Nothing is written unless at least one id survives both parsing and the access
                // check.
                if (validateMedias.Count == 0) { return null; }

                // trouver les databases sur lesquelles on devra dupliquer le media
                List<int> masterDbId = getSelectedMasterDB(v, tvtParams.command1, tvtParams.command3, false);
                // The list holds media-item ids of master databases; each entry is later resolved
                // to a masterdb.xml path by AddMediasToPlayListOne.
                if (masterDbId == null || masterDbId.Count == 0)
                {
                    AjouteDebug("AddMediasToPlayList error=no masterDb selected");
                    return null;
                }
                // With var2 = 0 and, say, 6 selected databases, nothing is written and command1
                // comes back as "Info:6", so the caller gets the count and can resend with var2 =
                // 1 to go ahead.
                if (tvtParams.var2 == 0 && masterDbId.Count > 4)
                {
                    ret.command1 = "Info:" + masterDbId.Count;
                    return ret;
                }

                // on demande la validation
                bool mustValidate = false;
                // Only var1 == 1 requests validation; any other value, including 0 or 2, leaves
                // mustValidate false.
                if (tvtParams.var1 == 1) mustValidate = true;

                // The same low-nibble user type is passed to every per-database call, where type 3
                // switches on the validation payload and the pending-validation insert.
                int databaseUserType = v.tvtUser.webAccessval1 & 15;
                if (databaseUserType == 4 || databaseUserType == 5)
                {
                    AjouteDebug("AddMediasToPlayList from user=" + v.userEmail + " who is a reader!!!");
                    return null;
                }

                // Databases are processed one after another, and each call catches its own
                // exceptions, so one failing database does not stop the others.
                for (int i = 0; i < masterDbId.Count; i++)
                {
                    AddMediasToPlayListOne(v, validateMedias, masterDbId[i], mustValidate, databaseUserType, tvtParams.var3, tvtParams.command5, tvtParams.command6);
                }

                // The count reports how many databases were attempted, not how many were written,
                // because AddMediasToPlayListOne returns nothing and logs its own failures.
                ret.command1 = "OK:" + masterDbId.Count;
                AjouteDebug("AddMediasToPlayList return " + ret.command1);
                return ret;
            }
            catch (Exception ex)
            {
                AjouteDebug("AddMediasToPlayList Exception error:" + ex.Message);
            }

            // Reached only after an exception; the message goes to the debug log and the caller
            // gets null.
            return null;
        }

        // Ajouter un id à la liste des medias supprimés
        private void addMediaIdToDeletedMediaList(int id)
        {
            // Keeps a comma-separated id list in deleted.txt under the configured application
            // directory. For example, a file holding "12,15" becomes "12,15,20" after a call with
            // id 20; a missing file becomes "20".
            try
            {
                AjouteDebug("addMediaIdToDeletedMediaList delete id=" + id);

                // The configuration object is read from the application state, so this needs a
                // live HttpContext; a missing context or configuration throws and is caught below.
                configuration conf = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                string deletedFile = conf.applicationDir + "\\deleted.txt";

                string content = "";
                // The whole file is read into memory first because it is deleted and recreated
                // rather than appended to.
                if (File.Exists(deletedFile))
                {
                    StreamReader sr1 = new StreamReader(deletedFile);
                    content = sr1.ReadToEnd();
                    sr1.Close();
                    sr1.Dispose();
                }
                // A failed delete is ignored; File.CreateText below truncates an existing file
                // anyway.
                try { File.Delete(deletedFile); } catch { }
                // A comma is added only when earlier ids exist, so the file never starts with a
                // separator.
                if (content != "") content += ',';
                content += id.ToString();

                StreamWriter sw1;
                // The file is rewritten with the old content plus the new id in one write.
                sw1 = File.CreateText(deletedFile);
                sw1.Write(content);
                sw1.Flush();
                sw1.Close();
            }
            catch (Exception ex)
            {
                // Any IO error is logged and swallowed, so the caller cannot tell whether the id
                // was recorded.
                AjouteDebug("addMediaIdToDeletedMediaList Exception error:" + ex.Message);
            }
        }


        private void AddMediasToPlayListOne(myViewBag v, List<int> validatedIds, int databaseId, bool mustValidate, int databaseUserType, int duration, string tvtcond, string tvtparam1)
        {
            try
            {
                // Bits 8 to 11 of webAccessval1 give the caller's level: 3840 is 0xF00, so
                // webAccessval1 = 0x325 gives (0x325 & 0xF00) >> 8 = 3. Here 3 is a level, not the
                // type 3 tested below.
                int myRight = (v.tvtUser.webAccessval1 & 3840) >> 8;

                AjouteDebug("AddMediasToPlayListOne databaseId=" + databaseId);

                // trouver le nom de la base de données
                String nn = getFullMediaItemName1(v, databaseId, "");
                // The media-item path of the database id is used both under the Databases folder
                // to build the physical file and, without a folder, as nomdb for saveLogForMDB.
                String masterDb = mediasDir + "\\misc\\Databases\\" + nn + "masterdb.xml";
                String nomdb = nn + "masterdb.xml";
                // nn is trimmed only after both names are built, so those names keep its trailing
                // separator while later uses get the bare path.
                nn = nn.TrimEnd('\\');

                // verifie que la base existe
                if (!System.IO.File.Exists(masterDb))
                {
                    AjouteDebug("AddMediasToPlayListOne database doesn't exist " + masterDb);
                    return;
                }
                // The name without extension is compared case-insensitively with "masterDb", so
                // "masterdb.xml" and "MasterDB.xml" both pass.
                string fileName = System.IO.Path.GetFileNameWithoutExtension(masterDb);
                if (String.Compare(fileName, "masterDb", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    AjouteDebug("AddMediasToPlayListOne this is not a masterDB! " + masterDb);
                    return;
                }
                // Stripping the mediasDir\misc\ prefix leaves a path such as
                // Databases\Shop\masterdb.xml. That relative name is what getIDFromName resolves
                // to databaseId2, the id later used for the SQL link and the counter refresh.
                String tt = mediasDir + "\\misc\\";
                tt = masterDb.Substring(tt.Length);
                int databaseId2 = getIDFromName(v, tt);

                // loadMyXML returns the loaded object, which replaces the empty instance; each
                // entry of fields is one column whose records list holds that column's value for
                // every row.
                QuaviZo.sources.myXML mMDB = new QuaviZo.sources.myXML();
                mMDB = mMDB.loadMyXML(masterDb);
                // Fewer than two columns, or a failed load, is treated as an empty database and
                // ends this database without writing.
                if (mMDB == null || mMDB.fields == null || mMDB.fields.Count < 2)
                {
                    AjouteDebug("AddMediasToPlayListOne no record in database " + masterDb);
                    return;
                }

                AjouteDebug("AddMediasToPlayListOne OK1 databaseID2=" + databaseId2);

                // trouver l'id le plus eleve dans les records
                int max1 = 0;
                // max1 tracks the highest value in column 0 (ID) and max2 the highest in column 4
                // (tvtSPos); values that fail to parse count as 0.
                int max2 = 0; // pour tvtSPos !!!! Non unique
                int recId = 0;
                // Rows are indexed by position, so row r is fields[c].records[r] in every column
                // c; this relies on all columns having the same length.
                for (recId = 0; recId < mMDB.fields[0].records.Count; recId++)
                {
                    int ii = 0;
                    try { ii = Int32.Parse(mMDB.fields[0].records[recId].val); } catch { };
                    if (max1 < ii) max1 = ii;
                    ii = 0;
                    try { ii = Int32.Parse(mMDB.fields[4].records[recId].val); } catch { };
                    if (max2 < ii) max2 = ii;
                }
                // Both maxima move one past the highest value found. For IDs 3, 7 and 5 the first
                // new row gets ID 8.
                max1++;
                max2++;

                // var1 persists the next free ID between calls. If it holds "12" while the highest
                // row ID is 7, new rows start at 12, so IDs of removed rows are not handed out
                // again; an unreadable var1 counts as 0.
                int savedNextId = 0;
                try { savedNextId = Int32.Parse(mMDB.var1); } catch { };

                if (savedNextId > max1)
                {
                    max1 = savedNextId;
                }

                // fr-FR with explicit formats gives day-first dates such as 05/03/2024 14:30
                // regardless of the server culture.
                CultureInfo frFR1 = new CultureInfo("fr-FR");
                int startId = 0;

                // Each validated media becomes one new row, appended to the end of every column in
                // column order.
                for (int i = 0; i < validatedIds.Count; i++)
                {
                    // origName points at the media file under the videos folder and is used only
                    // to read its modification time.
                    String masterPath = getFullMediaItemName1(v, validatedIds[i], "");
                    masterPath = masterPath.TrimEnd('\\');
                    String origName = mediasDir + "\\videos\\" + masterPath;

                    // DTS stays empty when the file is missing or cannot be read; otherwise it
                    // holds the UTC last write time, such as MediaLastModified:05/03/2024
                    // 14:30:00, and becomes the row's Description.
                    String DTS = "";
                    try
                    {
                        if (System.IO.File.Exists(origName))
                        {
                            System.IO.FileInfo fileInfo = new System.IO.FileInfo(origName);
                            DateTime v1 = fileInfo.LastWriteTimeUtc;
                            DTS = "MediaLastModified:" + v1.ToString("dd/MM/yyyy HH:mm:ss", frFR1);
                        }
                    }
                    catch { }


                    AjouteDebug("AddMediasToPlayListOne P1 " + validatedIds[i] + " origName=" + origName + " dts=" + DTS);

                    // implanter le référence vers le media uniquement
                    int ii2 = 0;

                    // ii2 walks the columns in a fixed order, so each new record must be added in
                    // exactly the order of the column layout; columns 1 and 2 get empty records.
                    myRecord R = new myRecord();
                    R.val = max1.ToString();
                    mMDB.fields[ii2++].records.Add(R); // ID

                    R = new myRecord();
                    mMDB.fields[ii2++].records.Add(R); // Status

                    R = new myRecord();
                    mMDB.fields[ii2++].records.Add(R); // Options

                    R = new myRecord();
                    R.val = DTS;
                    mMDB.fields[ii2++].records.Add(R); // Description

                    R = new myRecord();
                    R.val = max2.ToString();
                    mMDB.fields[ii2++].records.Add(R); // tvtSPos

                    // The media item is loaded from SQL for its condition, title, duration and
                    // level; when it is missing the row is still written with fallbacks.
                    QuaviZo.sources.MediaItems me1 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, validatedIds[i]);
                    if (me1 == null) { AjouteDebug("AddMediasToPlayListOne big problem mi not found"); }
                    else
                    {
                        me1.putArgument();
                    }

                    // An explicit command5 condition wins over the media's own. Otherwise only a
                    // media with dirType 0 and type 1 contributes its condSEI, and for those a
                    // media-to-database link is also created in SQL using databaseId2.
                    R = new myRecord();
                    if (tvtcond != "") R.val = tvtcond;
                    else
                    {
                        if (me1 != null)
                        {
                            // Est-ce qu'il y a un cond SEI dans la diffusion
                            if (me1.dirType == 0 && me1.type == 1)
                            {
                                if (me1.condSEI != "")
                                {
                                    R.val = me1.condSEI;
                                }
                                v.myTVTHelper.TVT.tvtEVW.createTVTMediasDatabasesSQL(validatedIds[i], databaseId2, true);
                            }
                        }
                    }
                    // DateModification is local server time, unlike the UTC time stored in
                    // Description.
                    mMDB.fields[ii2++].records.Add(R); // Condition
                    R = new myRecord();
                    R.val = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", frFR1);
                    mMDB.fields[ii2++].records.Add(R); // DateModification

                    // Pour le workflow de validation
                    R = new myRecord();
                    // Type 3 users always get a serialized recordValidation in tvtUpdateWeb, with
                    // mustValidateNewRecord set from mustValidate. The XML is UTF-8 encoded,
                    // Base64 encoded and given a data:application/xml;base64, prefix.
                    if (databaseUserType == 3)
                    {
                        recordValidation v1 = new recordValidation();
                        v1.tvtbyLevel = myRight;
                        if (!mustValidate) v1.mustValidateNewRecord = 0; else v1.mustValidateNewRecord = 1;
                        v1.tvtby = v.tvtUser.Name;
                        v1.tvtbyEmail = v.tvtUser.email;
                        v1.tvtbyDate = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", frFR1);
                        byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(SerializeObject(v1));
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.Append(Convert.ToBase64String(plainTextBytes));
                        String str = sb.ToString();
                        str = "data:application/xml;base64," + str;
                        R.val = str;
                        // Only type 3 users who requested validation add an entry to the
                        // validation list, under the new row ID max1 with type 1 and the same
                        // encoded payload.
                        if (mustValidate)
                        {
                            databaseValidationInsert(v, masterDb, max1, 1, str);
                        }
                    }
                    else
                    {
                        // Other users with a nonzero level bit field get the same payload with
                        // mustValidateNewRecord forced to 0; users at level 0 get only their name.
                        if (myRight != 0)
                        {
                            recordValidation v1 = new recordValidation();
                            v1.tvtbyLevel = myRight;
                            v1.mustValidateNewRecord = 0;
                            v1.tvtby = v.tvtUser.Name;
                            v1.tvtbyEmail = v.tvtUser.email;
                            v1.tvtbyDate = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm", frFR1);
                            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(SerializeObject(v1));
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.Append(Convert.ToBase64String(plainTextBytes));
                            String str = sb.ToString();
                            str = "data:application/xml;base64," + str;
                            R.val = str;
                        }
                        else
                        {
                            R.val = v.tvtUser.Name;
                        }
                    }
                    mMDB.fields[ii2++].records.Add(R); // tvtUpdateWeb
                    R = new myRecord();
                    // tvtPublished is "true" only when validation was requested by a user who is
                    // not type 3; without validation, or for type 3, it is "false".
                    if (!mustValidate) R.val = "false";
                    else
                    {
                        if (databaseUserType == 3)
                        {
                            R.val = "false"; // n'est pas publié
                        }
                        else
                        {
                            R.val = "true";
                        }
                    }
                    mMDB.fields[ii2++].records.Add(R); // tvtPublished
                    R = new myRecord();
                    // The stored path is turned into a cloud URL. For Clips\My clip.mp4 it gives
                    // TVTCloud:/Medias/videos/Clips/My%20clip.mp4; only spaces are escaped. The
                    // media id is also kept on the record.
                    R.val = "TVTCloud:/Medias/videos/" + masterPath;
                    R.val = R.val.Replace("\\", "/");
                    R.val = R.val.Replace(" ", "%20");
                    R.id = validatedIds[i];
                    mMDB.fields[ii2++].records.Add(R); // Filename
                    R = new myRecord();
                    // The title falls back to the file name whenever the media item is missing or
                    // its title is empty.
                    if (me1 != null)
                    {
                        if (me1.title != "") R.val = "Media : " + me1.title;
                        else R.val = "Media : " + System.IO.Path.GetFileName(masterPath);
                    }
                    else
                    {
                        R.val = "Media : " + System.IO.Path.GetFileName(masterPath);
                    }
                    mMDB.fields[ii2++].records.Add(R); // Titre
                    R = new myRecord();
                    // Param1 is a display time in whole seconds. A media duration in milliseconds
                    // takes priority, so 12500 gives 12 through integer division; otherwise var3
                    // is used, and a result of 0 becomes 15.
                    int param1 = 0; // combien de tps affiché le media
                    if (me1 != null)
                    {
                        if (me1.duration != 0) param1 = me1.duration / 1000;
                        else
                        {
                            param1 = duration;
                        }
                    }
                    else
                    {
                        param1 = duration;
                    }
                    if (param1 == 0) param1 = 15;
                    R.val = param1.ToString();
                    mMDB.fields[ii2++].records.Add(R); // Param1

                    // tvtParam1 is appended only when command6 is not empty; otherwise that column
                    // falls to the padding loop below.
                    if (tvtparam1 != "")
                    {
                        R = new myRecord();
                        R.val = tvtparam1;
                        mMDB.fields[ii2++].records.Add(R); // tvtParam1
                    }

                    // The loop that follows pads every remaining column with an empty record, so
                    // all columns keep the same length whatever the layout holds beyond the
                    // written ones.
                    AjouteDebug("AddMediasToPlayListOne P2");

                    // mettre des champs vides dans les derniers records
                    while (ii2 < mMDB.fields.Count)
                    {
                        R = new myRecord();
                        mMDB.fields[ii2++].records.Add(R);
                    }

                    // memoriser le startid
                    if (i == 0)
                    {
                        // startId keeps the first ID written in this database and is reported only
                        // in the saveLogForMDB message.
                        startId = max1;
                    }

                    // When chercherPropertyParent returns true for the media's level, the stats
                    // flag is set to 1 in the Condition column of the row just added.
                    if (me1 != null)
                    {
                        // on essaye de mettre la propriété level de media
                        bool b = chercherPropertyParent(v, 1, me1.level);
                        if (b == true)
                        {
                            // ref1 is the index of the row appended in this iteration, since every
                            // column has just grown by one.
                            int ref1 = mMDB.fields[0].records.Count - 1;
                            if (mMDB.fields[5].records[ref1].val != "")
                            {
                                // The existing condition string is parsed with trailing commas
                                // trimmed, marked with stats = 1 and serialized again with
                                // metConditions.
                                timeConditions tc = prendConditions(v, mMDB.fields[5].records[ref1].val.TrimEnd(','));
                                tc.stats = 1;
                                String newConditions = metConditions(v, tc);
                                // When the rebuilt text differs from the compared condition, both
                                // versions are passed to saveLogForCondition before the row is
                                // overwritten.
                                if (newConditions != mMDB.fields[5].records[i].val)
                                {
                                    // save pour voir comment cela a changé
                                    saveLogForCondition(v, mMDB.fields[5].records[i].val, newConditions);
                                }
                                mMDB.fields[5].records[ref1].val = newConditions;


                            }
                            else
                            {
                                // An empty condition is replaced by a fresh timeConditions whose
                                // only change is stats = 1.
                                timeConditions tc = new timeConditions();
                                tc.stats = 1;
                                mMDB.fields[5].records[ref1].val = metConditions(v, tc);
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("AddMediasToPlayListOne mi=null!!");

                    }

                    // on recontrolle les record
                    String ee = "";
                    // Each new row is checked through verifieSiRecordValide; the messages it
                    // returns are only logged and the row stays in place.
                    verifieSiRecordValide(v, mMDB, mMDB.fields[0].records.Count - 1, ref ee);
                    if (ee != "")
                    {
                        AjouteDebug("verifieSiRecordValide1 name=" + masterDb + "\r\n" + ee);
                    }

                    // Both counters advance per media, so a batch of three starting at 12 uses IDs
                    // 12, 13 and 14.
                    max1++;
                    max2++;
                    AjouteDebug("AddMediasToPlayListOne P3");
                }
                // Writing the next free ID back into var1 before saving lets the next call
                // continue after 14 in that example, even if those rows are later removed.
                mMDB.var1 = max1.ToString();
                mMDB.saveMyXML(masterDb, false, false);
                // The file is saved once per database after all rows are added, so an exception
                // inside the loop leaves the file on disk unchanged.
                saveLogForMDB(v, mMDB, masterDb, nomdb, "AddMediasToPlayListOne count=" + mMDB.fields[0].records.Count + " id=" + startId,
                    v.tvtUser, tvtcond);
                if (mMDB.error != "") { AjouteDebug("!!!! saveMyXMLP3 for " + masterDb + " Error=" + mMDB.error); }

                // var5 is read from the saved database, with 0 when missing or unreadable, and
                // passed to the counter broadcast along with databaseId2.
                int var5 = 0;
                try { var5 = Int32.Parse(mMDB.var5); } catch { }

                sendCommandEveryWhereMasterDbUpdateCounters(v, databaseId2, var5, 0);
                return;

            }
            catch (Exception ex)
            {
                // Exceptions end work on this database only; the calling loop continues with the
                // next one.
                AjouteDebug("AddMediasToPlayListOne Exception error:" + ex.Message);
            }
        }


        // createPlaylistFromUser
        // comme son nom l'indique. On crée une playliste pour un user
        private TVTAwesomiumParams createPlaylistFromUser(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Provisioning runs as a sequence of creates with no rollback, so a null return after
            // the first directory is created leaves the directories, items and files made so far
            // in place.
            try
            {
                TVTAwesomiumParams ret = new TVTAwesomiumParams();

                // var1 carries the target user id; 0 is rejected before any rights check or log.
                int userId = tvtParams.var1;
                if (userId == 0) { return null; }
                AjouteDebug("createPlaylistFromUser usedId=" + userId);

                // est-ce que l'utilisateur courant a le droit de créer une organisation
                if (v.tvtUser.R.rights[41] == 0) { AjouteDebug("createPlaylistFromUser cuurent logged user cannot create site admin!"); return null; }

                // Rights slot 41 of the caller must be nonzero, and the target must be a different
                // user than the caller.
                if (userId == v.tvtUser.Compteur) { AjouteDebug("createPlaylistFromUser userId== v.tvtUser.Compteur!"); return null; }

                // putArgument is called on each loaded object before its fields are read, here and
                // for the admin, the schedule level and the media items.
                TVTUser user = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userId);
                if (user == null)
                {
                    AjouteDebug("createPlaylistFromUser cannot get TVTools user id=" + userId);
                    return null;
                }
                user.putArgument();

                // verifieSiUserEstAccessible decides whether the caller may manage this user; a
                // false result ends the call without changes.
                if (!verifieSiUserEstAccessible(v, user)) { return null; }

                TVTUser admin = null;
                // trouver le niveau root administrable par l'utilisateur
                if (user.Admin == v.tvtUser.Compteur) admin = v.tvtUser;
                else
                {
                    // The admin whose startingLevel becomes the parent schedule level is the
                    // caller when the caller is the user's admin, otherwise the user's admin
                    // loaded from SQL.
                    admin = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(user.Admin);
                    admin.putArgument();
                }
                int haschedLevel = admin.startingLevel;
                AjouteDebug("createPlaylistFromUser must create schedule level " + user.Name + " in level " + haschedLevel);

                // The parent level must come back as exactly one entry; its paramSL and
                // masterLevel are copied to the new sublevel.
                List<ScheduleLevels> sl1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, haschedLevel, 0, "");
                if (sl1 == null || sl1.Count != 1)
                {
                    AjouteDebug("reatePlaylistFromUser cannot find level=" + haschedLevel);
                    return null;
                }
                ScheduleLevels maxSl = sl1[0];
                maxSl.putArgument();

                // verifie que la base de données par defaut existe
                String defaultPath = mediasDir + "\\misc\\Databases\\_default\\masterdb.xml";
                // The _default master database is used as a template; it is loaded once and saved
                // unchanged as both the playlist and the emergency databases.
                QuaviZo.sources.myXML mMDB = new QuaviZo.sources.myXML();
                mMDB = mMDB.loadMyXML(defaultPath);
                if (mMDB == null || mMDB.fields == null || mMDB.fields.Count < 2)
                {
                    AjouteDebug("createPlaylistFromUser cannot load masterdb.xml");
                    return null;
                }

                // creer le répertoire de l'utilisateur en tant que media item
                // en meme temps que le répertoire video
                int dirId = v.myTVTHelper.createMediaItemsDirectory(user.startingLevelVideos, 1, user.Name, true);
                // A directory named after the user is created under the user's current video root,
                // and its id replaces that root, so the user's media start in their own folder.
                user.startingLevelVideos = dirId;

                // creer maintenant le repertoire database
                AjouteDebug("createPlaylistFromUser create database directory in level=" + user.startingLevelDatabase);
                // The database directory is created the same way and becomes the new
                // startingLevelDatabase; _Modeles and PlayList are then created inside it.
                dirId = v.myTVTHelper.createMediaItemsDirectory(user.startingLevelDatabase, 5, user.Name, true);
                user.startingLevelDatabase = dirId;

                // creer le repertoire modele dans la base
                int dirId1 = v.myTVTHelper.createMediaItemsDirectory(dirId, 5, "_Modeles", true);
                user.startingLevelMD = dirId1;

                // creer le répertoire playList dans la base
                int dirId2 = v.myTVTHelper.createMediaItemsDirectory(dirId, 5, "PlayList", true);
                // The PlayList directory id goes to both tvtParams.var2 and ret.var2.
                tvtParams.var2 = dirId2;
                ret.var2 = dirId2;

                // creer le masterDb dans ce repertoire
                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dirId2, 5, 0, v.myTVTHelper.TVT.myCompanyID, user.Name, "masterDb.xml", 0, 0, v.tvtUser.email);
                // A masterDb.xml media item is registered in PlayList; its id becomes idMasterDb,
                // returned in var3 and later placed in the first schedule.
                if (mi == null)
                {
                    AjouteDebug("createPlaylistFromUser cannot create masterDb MediasItem");
                    return null;
                }
                int idMasterDb = mi.compteur;
                tvtParams.var3 = idMasterDb;
                ret.var3 = idMasterDb;
                AjouteDebug("createPlaylistFromUser idMasterDb=" + idMasterDb);
                // creer le fichier physiquement
                String databasePath = getFullMediaItemName1(v, idMasterDb, "");
                // The item's stored path is mapped under the Databases folder, missing folders are
                // created and the template is written there as the physical file.
                String databaseName = mediasDir + "\\misc\\Databases\\" + databasePath;
                databaseName = databaseName.TrimEnd('\\');
                AjouteDebug("createPlaylistFromUser databaseName=" + databaseName);
                creeTousDirectory(databaseName);
                mMDB.saveMyXML(databaseName, false, false);
                if (mMDB.error != "") { AjouteDebug("!!!! saveMyXMLP1 for " + databaseName + " Error=" + mMDB.error); }

                // creer maintenant une emergency list
                dirId1 = v.myTVTHelper.createMediaItemsDirectory(dirId, 5, "_Emergency", true);
                // The emergency database is optional: when its item cannot be created,
                // provisioning goes on without it and the user's emergency properties stay
                // untouched.
                mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(dirId1, 5, 0, v.myTVTHelper.TVT.myCompanyID, user.Name, "masterDb.xml", 0, 0, v.tvtUser.email);
                if (mi != null)
                {
                    databasePath = getFullMediaItemName1(v, mi.compteur, "");
                    databaseName = mediasDir + "\\misc\\Databases\\" + databasePath;
                    databaseName = databaseName.TrimEnd('\\');
                    AjouteDebug("createPlaylistFromUser emergency databaseName=" + databaseName + " rootName=" + databasePath);
                    creeTousDirectory(databaseName);
                    mMDB.saveMyXML(databaseName, false, false);
                    if (mMDB.error != "") { AjouteDebug("!!!! saveMyXMLP2 for " + databaseName + " Error=" + mMDB.error); }

                    // mettre useremerg dans les properties de user
                    databasePath = getFullMediaItemName1(v, dirId1, "");
                    // webAccessS7 and webAccessS7i store the emergency directory's path and id on
                    // the user.
                    user.webAccessS7 = databasePath.TrimEnd('\\');
                    user.webAccessS7i = dirId1;
                }
                // creer le schedules level chez le user
                user.startingLevel = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, haschedLevel, user.Name, maxSl.paramSL, maxSl.masterLevel);
                // A new schedule sublevel named after the user is added under the admin's level; a
                // returned 0 means creation failed and ends the call.
                if (user.startingLevel == 0)
                {
                    AjouteDebug("createPlaylistFromUser cannot create schedule");
                    return null;
                }
                tvtParams.var4 = user.startingLevel;
                ret.var4 = user.startingLevel;

                // Rights are copied from the admin with bits 16 and 18 cleared, along with the
                // admin's webAccessval1 and all three authorized media directories.
                user.webAccessRights = admin.webAccessRights;
                user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 16, false);
                user.webAccessRights = v.myTVTHelper.setValueFromBit(user.webAccessRights, 18, false);
                user.webAccessval1 = admin.webAccessval1;

                // Mettre les droits à jour pour le user
                user.authorizeMediasDirectoryId1 = admin.authorizeMediasDirectoryId1;
                user.authorizeMediasDirectoryId2 = admin.authorizeMediasDirectoryId2;
                user.authorizeMediasDirectoryId3 = admin.authorizeMediasDirectoryId3;
                // Slot 41 is set so the new user may in turn provision users through this method.
                user.R.rights[41] = 1;
                user.rightString = user.R.saveRights();
                user.lastModified = System.DateTime.Now;
                // faitArgument is called before TVTUserUpdate so the updated fields are written
                // back in the stored form.
                user.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(user);

                // aller le chercher de nouveau
                sl1 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, user, user.startingLevel, 0, "");
                // The new level is read back so its heritage, master and publish modes can be set;
                // they are 1, 2 and 2 before ScheduleLevelsUpdate.
                if (sl1 == null || sl1.Count != 1)
                {
                    AjouteDebug("createPlaylistFromUser cannot create schedule1");
                    return null;
                }
                ScheduleLevels sl2 = sl1[0];
                sl2.putArgument();
                sl2.heritage = 1;
                sl2.masterMode = 2;
                sl2.publishMode = 2;
                sl2.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(sl2, user.Compteur);

                // créer les schedules et init avec main sound et menu
                Schedule sc1 = new Schedule();
                // Three schedules are created on the new level with fixed SDay values and a common
                // SDValid; only sc1 sets SType. updateScheduleOuCreeSQL fills CompteurS through
                // ref, which the elements below need.
                sc1.SDay = new DateTime(1900, 2, 1, 0, 0, 0);
                sc1.SDValid = new DateTime(1901, 1, 1, 0, 0, 0); // 1er janvier à 0 heures
                sc1.SLevel = user.startingLevel;
                sc1.SType = 1; // type Payant!!!
                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sc1, user.Compteur);
                Schedule sc2 = new Schedule();
                sc2.SDay = new DateTime(1900, 2, 6, 0, 0, 0);
                sc2.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                sc2.SLevel = user.startingLevel;
                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sc2, user.Compteur);
                Schedule sc3 = new Schedule();
                sc3.SDay = new DateTime(1900, 2, 7, 0, 0, 0);
                sc3.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                sc3.SLevel = user.startingLevel;
                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sc3, user.Compteur);

                // sc1 gets one element from 07:00 to 19:00. sc2 and sc3 each get one running from
                // 03:00 to 03:00 the next day, a full 24 hours.
                SElement se11 = new SElement();
                se11._StartTime = new DateTime(1900, 1, 1, 7, 0, 0);
                se11._EndTime = new DateTime(1900, 1, 1, 19, 0, 0);
                se11.ScheduleID = sc1.CompteurS;
                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref se11);
                SElement se22 = new SElement();
                se22._StartTime = new DateTime(1900, 1, 1, 3, 0, 0);
                se22._EndTime = new DateTime(1900, 1, 2, 3, 0, 0);
                se22.ScheduleID = sc2.CompteurS;
                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref se22);
                SElement se33 = new SElement();
                se33._StartTime = new DateTime(1900, 1, 1, 3, 0, 0);
                se33._EndTime = new DateTime(1900, 1, 2, 3, 0, 0);
                se33.ScheduleID = sc3.CompteurS;
                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref se33);

                // inject masterDb dans sc1!!!
                SEItem sei1 = new SEItem();
                // The playlist database is placed in sc1's element as an item of type 5, with
                // CompteurSEI 0 before creeSEItemSQL.
                sei1.CompteurSEI = 0;
                sei1.MediaItemID = idMasterDb;
                sei1.typeSEI = 5;
                sei1.SEID = se11.CompteurSE;
                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei1, user.Compteur);

                // injecter le main volume control dans sc2 et sc3
                int idRootCommon = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 3);
                MediaItems miCom = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Principales", idRootCommon, 3, false);
                MediaItems miCom1 = null;
                if (miCom != null)
                {
                    AjouteDebug("miCom!=null");
                    miCom1 = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Main Volume Control.xml", miCom.compteur, 3, false);
                }
                else
                {
                    AjouteDebug("miCom==null");
                }

                if (miCom1 != null)
                {
                    AjouteDebug("miCom1!=null");
                    SEItem sei2 = new SEItem();
                    sei2.CompteurSEI = 0;
                    sei2.MediaItemID = miCom1.compteur;
                    sei2.typeSEI = 3;
                    sei2.SEID = se22.CompteurSE;
                    v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei2, user.Compteur);

                    SEItem sei3 = new SEItem();
                    sei3.CompteurSEI = 0;
                    sei3.MediaItemID = miCom1.compteur;
                    sei3.typeSEI = 3;
                    sei3.SEID = se33.CompteurSE;
                    v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei3, user.Compteur);
                }
                else
                {
                    AjouteDebug("miCom1==null");
                }

                // here publish
                this.publishSchedule(v, 0, user.startingLevel, 0, sl2, 0, 1, "", "", "", "");

                // The schedule tree of the new level is published before "OK" is returned with the
                // directory, database and level ids in var2, var3 and var4.
                ret.command1 = "OK";
                return ret;
            }
            catch (Exception ex)
            {
                AjouteDebug("createPlaylistFromUser Exception error:" + ex.Message);
            }

            // Reached only after an exception; earlier steps are not undone.
            return null;
        }


        // getDatabaseValidationList
        // l'appelant doit être connecté
        // l'utilisateur doit etre un moderateur 1 ou 2
        //
        // Permet de récupérer la liste des modif faites à des records
        // qui nécéssitent une validation
        //
        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public IEnumerable<databaseValidationAng> getDatabaseValidationList()
        {
            // getViewBag(true) yields null when there is no usable session, and the endpoint then
            // returns null.
            myViewBag v = getViewBag(true);
            if (v == null) { return null; }

            try
            {
                // Only user types 1 and 2 in the low nibble of webAccessval1 get a list; every
                // other type receives null.
                int databaseUserType = v.tvtUser.webAccessval1 & 0xf;
                // moderation de rights
                if (databaseUserType == 1 || databaseUserType == 2)
                {
                    // sortir les listdatabaseValidation(unfinished)
                    AjouteDebug("getDatabaseValidationList P1");
                    // getDatabaseValidationsAccessibleByModerator supplies the pending entries
                    // this moderator may see; null or an empty list also returns null rather than
                    // an empty collection.
                    List<databaseValidation> l1 = getDatabaseValidationsAccessibleByModerator(v);
                    AjouteDebug("getDatabaseValidationList P2");
                    if (l1 != null && l1.Count > 0)
                    {
                        AjouteDebug("getDatabaseValidationList P3=" + l1.Count);
                        CultureInfo frFR1 = new CultureInfo("fr-FR");
                        List<databaseValidationAng> l2 = new List<databaseValidationAng>();
                        for (int i = 0; i < l1.Count; i++)
                        {
                            AjouteDebug("getDatabaseValidationList P4");
                            // Each entry is copied into databaseValidationAng with the ids, type
                            // and a date formatted day-first in fr-FR.
                            databaseValidationAng ang = new databaseValidationAng();
                            ang.id = l1[i].id;
                            ang.recordId = l1[i].recordId;
                            ang.databaseId = l1[i].databaseId;
                            ang.databaseLevelId = l1[i].databaseLevelId;
                            ang.type = l1[i].type;
                            // The stored database name is cut to its folder, so
                            // Shop\PlayList\masterdb.xml becomes Shop\PlayList.
                            ang.databaseName = System.IO.Path.GetDirectoryName(l1[i].databaseName);
                            AjouteDebug("getDatabaseValidationList P5");
                            // The folder becomes a cloud URL with forward slashes and spaces as
                            // %20, for example TVTCloud:/medias/misc/databases/Shop/PlayList.
                            ang.databaseNameForAngular = ang.databaseName;
                            ang.databaseNameForAngular = ang.databaseNameForAngular.TrimEnd('\\');
                            ang.databaseNameForAngular = ang.databaseNameForAngular.Replace("\\", "/");
                            ang.databaseNameForAngular = ang.databaseNameForAngular.Replace(" ", "%20");
                            ang.databaseNameForAngular = "TVTCloud:/medias/misc/databases/" + ang.databaseNameForAngular;
                            AjouteDebug("getDatabaseValidationList P6");
                            ang.dt = l1[i].dt.ToString("dd/MM/yyyy HH:mm:ss", frFR1);
                            // Param1 is decoded as Base64 UTF-8 text and parsed as a
                            // recordValidation. When parsing yields null, contributorName is left
                            // unset; invalid Base64 throws and voids the whole list.
                            if (l1[i].Param1 != "")
                            {

                                AjouteDebug("getDatabaseValidationList P7");
                                byte[] data = Convert.FromBase64String(l1[i].Param1);
                                string decodedString = Encoding.UTF8.GetString(data);
                                AjouteDebug("getDatabaseValidationList P8");
                                recordValidation v1 = new recordValidation();
                                v1 = v1.loadFromString(decodedString);
                                if (v1 != null)
                                {
                                    AjouteDebug("getDatabaseValidationList P9");
                                    ang.contributorName = v1.tvtby;
                                }
                            }
                            AjouteDebug("getDatabaseValidationList P10");
                            l2.Add(ang);
                        }

                        // The list is returned in the order
                        // getDatabaseValidationsAccessibleByModerator gave it.
                        return l2;
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getDatabaseValidationList Exception :" + ex.Message.ToString());
            }
            // Exceptions are logged with their message and turned into a null result.
            return null;
        }
    }
}
