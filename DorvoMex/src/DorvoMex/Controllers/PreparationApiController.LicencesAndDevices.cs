/*
 * Serves a room's booking details, saves date conditions on media items, deletes devices, removes
 * obsolete multicast rows from folder databases, and reads, creates and reassigns licence orders
 * on a remote licence server through HTTP form posts. Most helpers take the per-request myViewBag
 * and a TVTAwesomiumParams whose command1, command2, var1 and var2 carry the input, and they
 * overwrite command1 with a result string such as "OK", "error" or a message. Access checks run
 * before anything is read or changed. creeCommandeDuMois creates the month's order and then calls
 * moveNewCommand to move licences from an older order into it. Exceptions are caught and logged
 * through AjouteDebug, and failures end as false, null, "" or "error".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

using System.Threading.Tasks;
using System.Security.Claims;
using System.Text;

using System.Collections;
using System.Collections.Specialized;

using System.IO;
using System.Globalization;
using System.Runtime.CompilerServices;

using System.Xml.Serialization;
using System.Net.Http.Headers;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns true as soon as a room with roomId is found in any building of the user's
        /// booking element. It returns false when the booking element is null, when it has no
        /// buildings, when nothing matches, or when an exception is logged. Buildings without rooms
        /// are logged and skipped, so the search still goes on to the next building.
        /// </summary>
        bool verifyIfRommIsAccessible(myViewBag v, int roomId)
        {
            try
            {
                if (v.tvtBookingElt == null)
                {
                    AjouteDebug("verifyIfRommIsAccessible: tvtBookingElt=null!");
                    return false;
                }

                if (v.tvtBookingElt.Batiments == null || v.tvtBookingElt.Batiments.Count == 0)
                {
                    return false;
                }

                for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++)
                {
                    Batiment elt = v.tvtBookingElt.Batiments[i];
                    if (elt.Rooms != null && elt.Rooms.Count > 0)
                    {
                        for (int j = 0; j < elt.Rooms.Count; j++)
                        {
                            if (elt.Rooms[j].id == roomId) return true;
                        }
                    }
                    else
                    {
                        AjouteDebug("verifyIfRommIsAccessible: no room for bat " + elt.name);
                    }
                }
            }
            catch (System.Exception error) { AjouteDebug("verifyIfRommIsAccessible Exception error:" + error.Message.ToString()); }

            return false;
        }

        string convertToLicenceWithMinus(string name)
        {
            // Trim runs first, so the length test ignores surrounding spaces. A null name throws
            // here, because the method has no try block.
            name = name.Trim();
            // Only a 12-character code is split into groups of 4. For example "ABCD1234EFGH"
            // becomes "ABCD-1234-EFGH". Any other length, such as an already dashed 14-character
            // code, is returned trimmed and otherwise unchanged.
            if (name.Length == 12)
            {
                string temp1 = name.Substring(0, 4) + "-" + name.Substring(4, 4) + "-" + name.Substring(8);
                name = temp1;
            }

            return name;
        }

        string getTypeSFromType(List<Produit1> lp, int type)
        {
            // The value 2055 is looked up as 1004, so both type values resolve to the same product
            // name.
            if (type == 2055) type = 1004;
            // Linear search by ProduitId. It returns the Nom of the first match, or "" after
            // logging when no product has this id.
            for (int i = 0; i < lp.Count; i++)
            {
                if (lp[i].ProduitId == type)
                {
                    return lp[i].Nom;
                }
            }

            AjouteDebug("!!!! getTypeSFromType licence type not found type=" + type);

            return "";
        }

        /// <summary>
        /// getAllLicences uses this to turn its rewritten response text back into bytes for the
        /// XmlSerializer.
        /// </summary>
        private static byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        [System.Web.Http.Authorize]
        [HttpGet]
        public IEnumerable<bookingRoom> getBookingRoom(int id)
        {
            // A null view bag or an empty userEmail returns null before any lookup, so the caller
            // gets no list rather than an empty one.
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return null;
            }
            else
            if (v.userEmail == "")
            {
                return null;
            }

            try
            {
                // When the user or the booking element is not loaded, execution falls through to
                // the final return null.
                if (v.tvtUser != null && v.tvtBookingElt != null)
                {
                    // je vais d'abord verifier si il a le droit d'acceder à cette salle. Des comptes specifiques peuvent ne pas avoir
                    // le droit
                    if (verifyIfRommIsAccessible(v, id) == false)
                    {
                        AjouteDebug("getBookingRoom not authorized for romm id=" + id);
                        return null;
                    }

                    Room r = v.myTVTHelper.TVT.tvtEVW.findRoom(v.myTVTHelper.TVT.myCompanyID, id);
                    if (r == null)
                    {
                        AjouteDebug("getBookingRoom cannot find room id=" + id);
                        return null;
                    }

                    // metArgument is called on the room before any of its fields are copied into
                    // the result.
                    r.metArgument();
                    bookingRoom br1 = new bookingRoom();
                    br1.id = r.id;
                    br1.Name = r.name;
                    br1.Description = r.Param3;
                    br1.personInCharge = r.personInCharge;
                    br1.defaultDescription = r.defaultDescription;
                    br1.capacity = r.capacity;
                    br1.signageName = r.signageName;
                    br1.calendarName = r.calendarName;
                    // ogicaly, the caldendar component cannot have mail:, but due to my fault it had, so I had to 
                    // make some tweak in webaccess and desk to code only real mail
                    // this is to put back mail: in webaccess
                    if (br1.calendarName.StartsWith("mail:"))
                    {
                        // Drops the 5-character prefix. For example "mail:room1" becomes "room1".
                        br1.calendarName = br1.calendarName.Substring(5);
                    }

                    // Param6 holds Base64 text of UTF-8 serialized RoomDatas. A decode or
                    // deserialize failure is only logged, and the room is still returned.
                    if (r.Param6 != "")
                    {
                        try
                        {
                            byte[] decodedBytes = Convert.FromBase64String(r.Param6);
                            string str1 = System.Text.Encoding.UTF8.GetString(decodedBytes);
                            br1.roomDatas = new RoomDatas();
                            br1.roomDatas = (RoomDatas)v.myTVTHelper.TVT.DeserializeObjectString(str1, br1.roomDatas);
                            if (br1.roomDatas == null) AjouteDebug("getBookingRoom br.roomDatas == null");
                        }
                        catch (System.Exception error) { AjouteDebug("getBookingRoom Exception1 error:" + error.Message.ToString()); }
                    }

                    // On success the result is always a one-element list.
                    List<bookingRoom> lbk = new List<bookingRoom>();
                    lbk.Add(br1);
                    return lbk;
                }

            }
            catch (System.Exception error) { AjouteDebug("getBookingRoom Exception error:" + error.Message.ToString()); }
            return null;
        }

        /// <summary>
        /// Decides whether row i of a loaded masterdb should be removed. It does this by decoding
        /// the Base64 params stored in column 13 of that row. The method returns true only when the
        /// decoded params have com == 1, var1 equal to sourcePlaylistId and var2 equal to
        /// sourceRecordId. An empty cell, a failed load or any exception returns false, so that row
        /// is kept.
        /// </summary>
        bool deleteMulticastRecordsNotSelectedAnymoreOne(myViewBag v, myXML res, int i, int sourcePlaylistId, int sourceRecordId)
        {
            try
            {
                string b64Params = res.fields[13].records[i].val;

                if (b64Params != "")
                {
                    byte[] decodedBytes = Convert.FromBase64String(b64Params);
                    string str1 = System.Text.Encoding.UTF8.GetString(decodedBytes);

                    TVTAwesomiumParams gp0 = new TVTAwesomiumParams();
                    // loadFromString returns a new object or null. On null, the reason is read
                    // from gp0.error on the instance that did the loading.
                    TVTAwesomiumParams gp1 = gp0.loadFromString(str1);
                    if (gp1 == null)
                    {
                        AjouteDebug("deleteMulticastRecordsNotSelectedAnymoreOne cannot serialize aweParams error=" + gp0.error);
                        return false;
                    }
                    AjouteDebug("deleteMulticastRecordsNotSelectedAnymoreOne gp1.com=" + gp1.com);
                    // var1 is databaseId of the table
                    // var2 is the record Id of the changing name
                    if (gp1.com == 1)
                    {
                        AjouteDebug("deleteMulticastRecordsNotSelectedAnymoreOne databaseId=" + gp1.var1 + " compare with " + sourcePlaylistId + " recordId =" + gp1.var2 + " comapre with " + sourceRecordId);
                        if (gp1.var1 == sourcePlaylistId && gp1.var2 == sourceRecordId) // To work when more than one change in the list
                        {
                            AjouteDebug("deleteMulticastRecordsNotSelectedAnymoreOne same!");
                            return true;
                        }
                    }

                }
                else
                {
                    AjouteDebug("deleteMulticastRecordsNotSelectedAnymoreOne nothing in base64... strange");
                }

            }
            catch (System.Exception error) { if (error.Message != null)AjouteDebug("deleteMulticastRecordsNotSelectedAnymoreOne exception pos=" + i + " error=" + error.Message); }
            return false;
        }

        /// <summary>
        /// command1 holds ';'-separated media ids and command2 the condition text stored in
        /// condSEI. For each id, it checks access to the item's path, loads the item, checks access
        /// to its parent (level), stores the condition, persists, signals the change and refreshes
        /// the parent's legal document. An access failure ends the whole call with a message in
        /// command1, and ids processed before it stay saved. If command1 or command2 is empty, the
        /// result is "error". For example, "12;15" updates item 12 and then item 15.
        /// </summary>
        TVTAwesomiumParams saveDateConditionsForMediaInLegalDir(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                if (tvtParams.command1 != "" && tvtParams.command2 != "")
                {
                    List<string> lstr = tvtParams.command1.Split(';').ToList();
                    if (lstr != null && lstr.Count > 0)
                    {
                        for (int i = 0; i < lstr.Count; i++)
                        {
                            // This inner try makes a bad id, such as "12;x", skip only that entry
                            // after logging, while the loop goes on.
                            try
                            {
                                int ourDir0 = int.Parse(lstr[i]);
                                // first test to get rights on current folder
                                string fullPath0 = getFullMediaItemName1(v, ourDir0);
                                // The trailing backslash is trimmed before the check, the same way
                                // the paths are passed elsewhere in this file.
                                fullPath0 = fullPath0.TrimEnd('\\');
                                if (verifyIfUserCanAccessMedia(v, fullPath0, 0) == null)
                                {
                                    tvtParams.command1 = "saveDateConditionsForMediaInLegalDir not authorized for ID=" + ourDir0 + " name=" + fullPath0;
                                    AjouteDebug(tvtParams.command1);
                                    return tvtParams;
                                }

                                // now do the change for each n
                                MediaItems mt0 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, ourDir0);
                                if (mt0 != null)
                                {
                                    AjouteDebug("saveMediaPropertiesFromId1 P3");
                                    string fullPath1 = getFullMediaItemName1(v, mt0.level);
                                    // The second check is on the parent folder's path (mt0.level)
                                    // and passes the item itself. Both this check and the first
                                    // one must succeed.
                                    if (verifyIfUserCanAccessMedia(v, fullPath1, 0, true, mt0, false) == null)
                                    {
                                        tvtParams.command1 = "error: cannot access this id=" + mt0.level;
                                        AjouteDebug(tvtParams.command1);
                                        return tvtParams;
                                    }

                                    // putArgument runs before the edit and faitArgument after it,
                                    // so condSEI is changed between the two calls.
                                    mt0.putArgument();
                                    bool bDo1 = true;
                                    if (mt0.type == 1 /*TYPE_DIR*/ && mt0.dirType == 1 /*Type folder*/) bDo1 = false; // apparently we don't show this property if dirType is profile
                                    // When the item is type 1 with dirType 1, condSEI is left
                                    // unchanged. The item is still updated, signalled and its
                                    // parent refreshed.
                                    if (bDo1) mt0.condSEI = tvtParams.command2;
                                    mt0.faitArgument();

                                    // The item is saved under the user's Compteur first, then
                                    // finChangementPourMediaItem signals the change for
                                    // mt0.compteur, so the notice follows the stored data.
                                    v.myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(mt0, v.tvtUser.Compteur);

                                    v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, 2/*MODIF_ITEMS*/, v.myTVTHelper.TVT.IDMachine, mt0.compteur,  /*MICRO_MODIF_WATCHING_SCHEDULE*/ 4, v.tvtUser.email);


                                    // The parent level is passed, so the legal document of the
                                    // containing folder is the one checked for an update.
                                    legalDocVerifeSiDoitMettreAJourFichier(v, mt0.level);
                                }

                            }
                            catch (System.Exception error) { AjouteDebug("saveDateConditionsForMediaInLegalDi Exception error:" + error.Message); }
                        }
                        // "OK" is set even when some ids were skipped by the inner catch or were
                        // not found.
                        tvtParams.command1 = "OK";
                        return tvtParams;
                    }
                }
            }
            catch (System.Exception error) { AjouteDebug("saveDateConditionsForMediaInLegalDi Exception error:" + error.Message); }

            tvtParams.command1 = "error";
            return tvtParams;
        }

        // step 1 = check rights
        TVTAwesomiumParams deleteDevices(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            // Two right checks come first: bit 2 of webAccessRights must be set and
            // everywhereUserType must be at most 1. command1 then holds comma-separated device ids
            // and command2 the guid. Every requested id must belong to the list returned for this
            // email and guid. When all pass, one "4!" command with the joined ids is sent through
            // sendCommandDatabaseSQL.
            try
            {
                bool bAllowed = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 2);
                if (!bAllowed)
                {
                    tvtParams.command1 = "Error: everyWhereCommand no right!";
                    return tvtParams;
                }
                if (v.tvtUser.everywhereUserType > 1)
                {
                    tvtParams.command1 = "Error: everyWhereCommand no right1!";
                    return tvtParams;
                }

                // deviceId est dans command1
                if (tvtParams.command1 == "")
                {
                    tvtParams.command1 = "Error: no device!";
                    return tvtParams;
                }

                // on prend les ids

                List<string> ids = tvtParams.command1.Split(',').ToList();
                if (ids == null || ids.Count == 0)
                {
                    tvtParams.command1 = "Error: no device1!";
                    return tvtParams;
                }

                List<int> ids2 = new List<int>();

                // Ids that cannot be parsed, and zeros, are dropped without error. For example
                // "7,x,0,9" gives [7, 9].
                for (int i = 0; i < ids.Count; i++)
                {
                    int res = 0;
                    try
                    {
                        res = Int32.Parse(ids[i]);
                        if (res != 0) ids2.Add(res);
                    }
                    catch (Exception)
                    {

                    }
                }

                if (ids2 == null || ids2.Count == 0)
                {
                    tvtParams.command1 = "Error: no device2!";
                    return tvtParams;
                }

                string guid = tvtParams.command2;

                if (guid == null || guid == "")
                {
                    tvtParams.command1 = "Error: no guid!";
                    return tvtParams;
                }

                // The allowed ids are looked up by email and guid. If that list is empty,
                // getPlayerPCList2 is called to fill it and the lookup is tried once more before
                // giving up.
                List<int> Ids = everyWhereIdsListGet(v.userEmail, guid);
                if (Ids == null || Ids.Count == 0)
                {
                    AjouteDebug("sendCommandEveryWhere everyWhereIdsListGet return null!");
                    // on appelle getPlayerPCList2 dans ce cas
                    getPlayerPCList2(guid, 0, false);
                    Ids = everyWhereIdsListGet(v.userEmail, guid);
                    if (Ids == null || Ids.Count == 0)
                    {
                        AjouteDebug("sendCommandEveryWhere everyWhereIdsListGet return null second try!");
                        tvtParams.command1 = "Error: no everyWhereIds";
                        return tvtParams;
                    }
                }
                // on verifie que tous les ids passés sont dans la liste

                List<int> ids3 = new List<int>();

                // The Where keeps the order and any duplicates of ids2. For example, with allowed
                // [5,7,9], [7,9] stays [7,9]. With allowed [7] only, 1 of 2 ids remains and the
                // call fails with "Id problems", so no device is deleted when any single id is
                // foreign.
                ids3 = ids2.Where(a => Ids.Any(b => a == b)).ToList();
                if (ids3 == null || ids3.Count != ids2.Count)
                {
                    AjouteDebug("deleteDevices ids2.Count!=com.ids.Count!");
                    tvtParams.command1 = "Error: Id problems";
                    return tvtParams;
                }

                string str = "";
                for (int i = 0; i < ids3.Count; i++)
                {
                    if (str != "") str += ",";
                    str += ids3[i].ToString();
                }
                AjouteDebug("deleteDevices com=" + str);
                // The joined ids follow the "4!" prefix. For example [7,9] is sent as "4!7,9".
                str = "4!" + str;

                string finalAnswer = "";
                string res1 = v.myTVTHelper.sendCommandDatabaseSQL(str, ref finalAnswer);
                // Only the exact lowercase "ok" counts as success. Any other reply is logged and
                // ends as "error".
                if (res1 == "ok")
                {
                    AjouteDebug("deleteDevices OK");
                    tvtParams.command1 = "OK";
                    return tvtParams;
                }
                else
                {
                    AjouteDebug("Error: deleteDevices: " + res1);
                }

            }
            catch (System.Exception error) { AjouteDebug("deleteDevices Exception error:" + error.Message); }
            tvtParams.command1 = "error";
            return tvtParams;
        }

        /// <summary>
        /// var1 is the playlist media id, var2 the record id, and command1 a comma-separated list
        /// of target folder ids. The user must have mode-5 access to the playlist folder and to
        /// each target. For each accessible target, it loads masterdb.xml under
        /// mediasDir\misc\Databases\&lt;path&gt; and removes the rows whose params point at the
        /// playlist's level and the record id. It saves the file only when something changed.
        /// </summary>
        TVTAwesomiumParams deleteMulticastRecordsNotSelectedAnymore(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int sourcePlaylistId = tvtParams.var1;// var1 is the playlist id
                int sourceRecordId = tvtParams.var2;// var2 is the record id (=var2 in the target database, so I should also have it

                // Both ids must be positive and command1 non-empty. Otherwise the method skips to
                // "error".
                if (sourcePlaylistId > 0 && sourceRecordId > 0 && tvtParams.command1 != "")
                {
                    AjouteDebug("deleteMulticastRecordsNotSelectedAnymore sourcePlaylistId=" + sourcePlaylistId + " recordId=" + sourceRecordId + " tvtParams.command1=" + tvtParams.command1);

                    List<string> lstr = tvtParams.command1.Split(',').ToList();
                    if (lstr != null && lstr.Count > 0)
                    {
                        MediaItems mt0 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, sourcePlaylistId);
                        if (mt0 == null)
                        {
                            tvtParams.command1 = "deleteMulticastRecordsNotSelectedAnymore cannot find MediaItems for id=" + sourcePlaylistId;
                            return null;
                        }

                        // This is the playlist's own path. Without access to it, no target
                        // database is touched.
                        string fullPath0 = getFullMediaItemName1(v, sourcePlaylistId);
                        fullPath0 = fullPath0.TrimEnd('\\');
                        // I have to get access on the directory to go on working.. like a knight
                        var accessName = verifyIfUserCanAccessMedia(v, fullPath0, 5, false, null, false);
                        if (accessName==null)
                        {
                            AjouteDebug("deleteMulticastRecordsNotSelectedAnymore cannot access media directory");
                            return null;
                        }

                        for (int i = 0; i < lstr.Count; i++)
                        {
                            int ourDir0 = 0;
                            try
                            {
                                // An unparsable entry leaves ourDir0 at 0, and the lookup below is
                                // still made with id 0.
                                ourDir0 = int.Parse(lstr[i]);
                            }
                            catch
                            {

                            }
                            MediaItems mt2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, ourDir0);

                            if (mt2 != null)
                            {
                                fullPath0 = getFullMediaItemName1(v, ourDir0);
                                fullPath0 = fullPath0.TrimEnd('\\');
                                accessName = verifyIfUserCanAccessMedia(v, fullPath0, 5, false, null, false);
                                if (accessName!=null)
                                {
                                    // The database path is built from the target's relative media
                                    // path. For example, path "A\B" gives mediasDir +
                                    // "\misc\Databases\A\B\masterdb.xml".
                                    string dirName1 = mediasDir + "\\misc\\Databases\\" + fullPath0;

                                    string databaseName = dirName1 + "\\masterdb.xml";

                                    AjouteDebug("deleteMulticastRecordsNotSelectedAnymore proceed for " + fullPath0 + " databaseName=" + databaseName);

                                    if (System.IO.File.Exists(databaseName))
                                    {
                                        AjouteDebug("deleteMulticastRecordsNotSelectedAnymore OK");

                                        myXML res = new myXML();
                                        res = res.loadMyXML(databaseName);
                                        // The file must load, have more than 12 columns and have
                                        // at least one row in column 0, or it is left untouched.
                                        if (res != null && res.fields.Count > 12 && res.fields[0].records.Count > 0)
                                        {
                                            {
                                                bool bDoWriteMyXML = false;
                                                AjouteDebug("deleteMulticastRecordsNotSelectedAnymore OK1");
                                                // Rows are walked from last to first, so RemoveAt
                                                // does not shift rows that have not been checked
                                                // yet. For example, with rows 0 to 4, removing row 3
                                                // leaves rows 0 to 2 at their old indexes.
                                                for (int i2 = res.fields[0].records.Count - 1; i2 >= 0; i2--)
                                                {
                                                    // Je decode chaque ligne pour voir si ela rentre dans le cadre de effacer
                                                    bool bRes = deleteMulticastRecordsNotSelectedAnymoreOne(v, res, i2, mt0.level, sourceRecordId);
                                                    if (bRes == true)
                                                    {
                                                        // effacer
                                                        for (int j = 0; j < res.fields.Count; j++)
                                                        {
                                                            res.fields[j].records.RemoveAt(i2);
                                                        }
                                                        bDoWriteMyXML = true;
                                                    }
                                                }

                                                if (bDoWriteMyXML)
                                                {
                                                    res.saveMyXML(databaseName, false, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    AjouteDebug("deleteMulticastRecordsNotSelectedAnymore cannot access id=" + ourDir0);
                                }
                            }
                            else
                            {
                                AjouteDebug("deleteMulticastRecordsNotSelectedAnymore cannot get id=" + ourDir0);
                            }
                        }
                        // "OK" is returned even when some targets were inaccessible, missing or
                        // unchanged.
                        tvtParams.command1 = "OK";
                        return tvtParams;
                    }
                }
            }
            catch (System.Exception error) { AjouteDebug("deleteMulticastRecordsNotSelectedAnymore Exception error:" + error.Message); }

            tvtParams.command1 = "error";
            return tvtParams;
        }

        Task<TVTAwesomiumParams> handleADLicence(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            return null;
        }

        /// <summary>
        /// Posts idinstallateur to the order-listing endpoint, then posts each order's CommandeId
        /// to the licence-listing endpoint. Each licence is wrapped in an LLicence1 tagged with the
        /// order's Ref_Client. It returns null when there are no licences. If an exception is
        /// thrown partway, the list built so far is still returned, because r is returned after the
        /// catch.
        /// </summary>
        List<LLicence1> getAllLicences(myViewBag v, int headId)
        {
            List<LLicence1> r = null;
            try
            {
                using (var client = new WebClient())
                {
                    var values = new NameValueCollection();
                    string s1 = headId.ToString();
                    values.Add("idinstallateur", s1);
                    var response = client.UploadValues("http://ns1.licences.example/basetvt/Commandes/LitCommandes", values);

                    var responseString = System.Text.Encoding.UTF8.GetString(response);

                    // On fait le replace facile... devrait pas tomber mal a moins
                    // qu'il y ait un document V2 dans la base ;-)
                    responseString = responseString.Replace("RetourLCommandes1", "RetourLCommandes2");
                    // The renamed text is encoded back to UTF-8 bytes so that the
                    // RetourLCommandes2 serializer can read it.
                    System.IO.MemoryStream stream2 = new System.IO.MemoryStream(StringToUTF8ByteArray(responseString));
                    System.Xml.Serialization.XmlSerializer deserializer2 = new System.Xml.Serialization.XmlSerializer(typeof(RetourLCommandes2));

                    RetourLCommandes2 answer = (RetourLCommandes2)deserializer2.Deserialize(stream2);
                    List<Commande1> lc = answer.liste_commandes;

                    if (lc != null && lc.Count > 0)
                    {
                        for (int j = 0; j < lc.Count; j++)
                        {

                            using (var client1 = new WebClient())
                            {
                                values = new NameValueCollection();
                                values.Add("idcommande", lc[j].CommandeId.ToString());
                                var response1 = client1.UploadValues("http://ns1.licences.example/basetvt/Commandes/LitLicences", values);

                                // This response is deserialized straight from its bytes, without
                                // the text rename used for the order list.
                                System.IO.MemoryStream stream3 = new System.IO.MemoryStream(response1);
                                System.Xml.Serialization.XmlSerializer deserializer3 = new System.Xml.Serialization.XmlSerializer(typeof(List<QuaviZo.sources.Licence1>));
                                List<Licence1> ll = (List<Licence1>)deserializer3.Deserialize(stream3);
                                if (ll != null && ll.Count > 0)
                                {
                                    for (int i = 0; i < ll.Count; i++)
                                    {
                                        // The list is created lazily, so orders that exist but
                                        // have no licences still give null.
                                        if (r == null) r = new List<LLicence1>();
                                        // The string fields are trimmed before wrapping, so padded
                                        // server values do not carry spaces into LLicence1.
                                        if (ll[i].Code != null) ll[i].Code = ll[i].Code.Trim();
                                        if (ll[i].ScheduleLevel != null) ll[i].ScheduleLevel = ll[i].ScheduleLevel.Trim();
                                        if (ll[i].Nom_Cloud != null) ll[i].Nom_Cloud = ll[i].Nom_Cloud.Trim();
                                        if (ll[i].param1 != null) ll[i].param1 = ll[i].param1.Trim();
                                        if (ll[i].param2 != null) ll[i].param2 = ll[i].param2.Trim();
                                        if (ll[i].param3 != null) ll[i].param3 = ll[i].param3.Trim();

                                        LLicence1 lc1 = new LLicence1(ll[i]);
                                        lc1.commandName = lc[j].Ref_Client;

                                        r.Add(lc1);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("getAllLicences r=null");
                    }
                }

            }
            catch (System.Exception error) { AjouteDebug("getAllLicences Exception error:" + error.Message); }
            return r;
        }

        /// <summary>
        /// Fetches the licences of order oldId. A licence whose param2 is a dd/MM/yyyy date on or
        /// after dtf gets CommandeId = newId and is sent back Base64-encoded as XML to the save
        /// endpoint. Because the test is &gt;=, a licence ending exactly on dtf is also moved. A
        /// param2 that does not match the format throws in ParseExact, and the outer catch then
        /// stops all remaining licences.
        /// </summary>
        void moveNewCommand(myViewBag v, DateTime dtf, int oldId, int newId)
        {
            try
            {
                // fr-FR is passed to ParseExact so that the dd/MM/yyyy end dates are read with
                // that culture.
                CultureInfo culture = new CultureInfo("fr-FR");

                using (var client = new WebClient())
                {
                    var values = new NameValueCollection();
                    values.Add("idcommande", oldId.ToString());
                    var response = client.UploadValues("http://ns1.licences.example/basetvt/Commandes/LitLicences", values);

                    string sret = Encoding.UTF8.GetString(response);
                    AjouteDebug("moveNewCommand sret=" + sret);

                    System.IO.MemoryStream stream = new System.IO.MemoryStream(response);
                    System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Licence1>));
                    List<Licence1> ll = (List<Licence1>)deserializer.Deserialize(stream);
                    if (ll != null && ll.Count > 0)
                    {
                        AjouteDebug("moveNewCommand P1");
                        for (int i = 0; i < ll.Count; i++)
                        {
                            AjouteDebug("moveNewCommand P2");
                            // Licences with a null or blank param2 have no end date and stay in
                            // the old order.
                            if (ll[i].param2 != null)
                            {
                                string te1 = ll[i].param2.Trim();
                                AjouteDebug("moveNewCommand temp=" + te1);
                                if (te1 != "")
                                {
                                    // ok recupere la date de fin d'accés
                                    var dt1 = DateTime.ParseExact(te1, "dd/MM/yyyy", (IFormatProvider)culture);
                                    if (dt1 >= dtf)
                                    {
                                        // on déplace vers la commande marquée
                                        AjouteDebug("moveNewCommand doit déplacer " + ll[i].Code);
                                        ll[i].CommandeId = newId;

                                        using (var client1 = new WebClient())
                                        {
                                            string str = ll[i].saveMyXMLToString();
                                            AjouteDebug("moveNewCommand envoie " + str);

                                            byte[] byteArray = Encoding.UTF8.GetBytes(str);
                                            string str2 = System.Convert.ToBase64String(byteArray);

                                            values = new NameValueCollection();
                                            values.Add("objlicence", str2);
                                            response = client1.UploadValues("http://ns1.licences.example/basetvt/ClientFinals/EnregLicence", values);
                                            sret = Encoding.UTF8.GetString(response);

                                            // loadFromString returns null when the reply cannot be
                                            // read. That case is only logged, and the loop goes on
                                            // to the next licence.
                                            ResultatJJ3 rf = new ResultatJJ3();
                                            rf = rf.loadFromString(sret);
                                            if (rf == null)
                                            {
                                                AjouteDebug("moveNewCommand no answer from licence server");
                                                continue;
                                            }
                                            else if (rf.statut == "echec")
                                            {
                                                AjouteDebug("moveNewCommand échec!");
                                            }
                                            else if (rf.statut.ToLower() == "ok")
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (System.Exception error) { AjouteDebug("moveNewCommand Exception error:" + error.Message); }
            return;
        }

        /// <summary>
        /// Builds an order dated the first day of the current month, with billing one month later
        /// and payment two months later, and posts it to the order-saving endpoint. When the reply
        /// is ok and includes the order, it writes "year,month,id" to the file name and moves
        /// licences from oldId. It then returns that same line, for example "&lt;year&gt;,3,5123"
        /// for month 3 and id 5123. It returns "" on any failure.
        /// </summary>
        string creeCommandeDuMois(myViewBag v, string name, int oldId)
        {
            try
            {
                DateTime now = DateTime.Now;
                int m = now.Month;
                int year = now.Year;

                // now becomes the first of the month. The same value is later passed as dtf to
                // moveNewCommand, so licences ending on or after that day are moved.
                now = new DateTime(year, m, 01);

                CultureInfo frCulture = new CultureInfo("fr-FR");
                // The month name is formatted with the thread's current culture, because frCulture
                // is not passed here.
                string monthName = now.ToString("MMMM");

                // The billing and payment dates are the first of the next month and of the month
                // after that.
                DateTime now2 = now.AddMonths(1);
                DateTime now3 = now2.AddMonths(1);


                using (var client = new WebClient())
                {
                    Commande1 c1 = new Commande1();
                    c1.CommandeId = 0;

                    c1.Ref_Client = "facture Zenbetec " + monthName + " " + now.Year;
                    c1.DistributeurId = 9;
                    c1.InstallateurId = 1083;
                    c1.ClientFinalId = 2399;
                    c1.ProduitId = 1006;
                    c1.Licence = "malicence en texte=inutile";
                    c1.Date_Achat_Licences = now;
                    c1.Nb_Licences = 1;
                    c1.Type_Materiel = "Marc me demande de mettre qq chose";
                    c1.Nb_diffuseurs = 1;
                    c1.Commentaires = "Générée par webaccess";

                    c1.Fin_Abonnement_Flag = 10;
                    c1.Fin_Maintenance_Flag = 15;
                    c1.Fin_Garantie_Flag = 20;

                    c1.Date_Facturation = now2;
                    c1.Date_Payement = now3;

                    c1.statut = 42;
                    c1.var1 = 0;
                    c1.var2 = 0;
                    c1.var3 = 0;

                    c1.param1 = "gre1";
                    c1.param2 = "gre2";
                    c1.param3 = "gre3";


                    // The order is serialized to XML, then Base64-encoded from its UTF-8 bytes,
                    // and sent as the objcommande form field.
                    string str = c1.saveMyXMLToString();
                    byte[] byteArray = Encoding.UTF8.GetBytes(str);
                    string str2 = System.Convert.ToBase64String(byteArray);

                    var values = new NameValueCollection();
                    values.Add("objcommande", str2);
                    var response = client.UploadValues("http://ns1.licences.example/basetvt/Commandes/EnregCommande", values);

                    var responseString = Encoding.UTF8.GetString(response);
                    AjouteDebug("creeCommandeDuMois str=" + responseString);
                    ResultatJJ3 li = new ResultatJJ3();
                    li = li.loadFromString(responseString);

                    // The status comparison ignores case, and a null reply skips everything and
                    // returns "".
                    if (li != null && li.statut.ToLower() == "ok")
                    {
                        AjouteDebug("creeCommandeDuMois ResultatJJ3 ok");
                        if (li.commande != null)
                        {
                            AjouteDebug("creeCommandeDuMois commande ok, id=" + li.commande.CommandeId);
                            string sline = year + "," + m + "," + li.commande.CommandeId;
                            // CreateText replaces any existing file, so the file keeps only the
                            // latest "year,month,id" line.
                            StreamWriter sw1 = System.IO.File.CreateText(name);
                            sw1.Write(sline);
                            sw1.Close();

                            // on fait la marionete
                            if (oldId != 0)
                            {
                                moveNewCommand(v, now, oldId, li.commande.CommandeId);
                            }

                            return sline;
                        }
                    }
                }

            }
            catch (System.Exception error) { AjouteDebug("creeCommandeDuMois Exception error:" + error.Message); }
            return "";
        }
    }
}
