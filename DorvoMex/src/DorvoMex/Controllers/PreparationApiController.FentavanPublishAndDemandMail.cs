/*
 * Manages three kinds of per-user or per-item files and the demand workflow. It creates, deletes
 * and stores custom font settings for a user under the media directory. It rewrites, clears and
 * merges playlist master database XML files. It deletes demands and stamps a cache entry. It
 * updates the current user's phone and email from an encoded payload. It builds and sends a demand
 * confirmation mail. Every path is built from the shared mediasDir root, progress goes through
 * AjouteDebug, and most methods catch their own exceptions, reporting results as "OK" or "Error:
 * ..." strings in command1 of the params object they return, or only in the debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using QuaviZo.sources;
using Newtonsoft.Json;
using System.Net.Mime;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.IO;
using System.Globalization;
using System.Runtime.Caching;
using DorvoMex.Models;


namespace DorvoMex.Controllers
{
    /// <summary>
    /// Controller used by zenbetec
    /// </summary>
    public partial class PreparationApiController : ApiController
    {

        #region "Utilitaires"
        /// <summary>
        /// Dispatches on var1 as the command and uses var2 as the user folder id. 1 copies the
        /// default font files into the user folder, 2 deletes that folder, and 3 writes a decoded
        /// payload from command2 as both XML and JSON. The outcome goes back in command1 of the
        /// same params object.
        /// </summary>
        private TELREVEXAwesomiumParams handleCustomFonts(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int userId = telrevexParams.var2;
                int command = telrevexParams.var1;
                AjouteDebug("handleCustomFonts com=" + command + " usuerId=" + userId);

                bool doit = true;
                // Per-user JSON path, also used as the marker that the folder is already set up;
                // for userId 12 it ends in "customs\12\fontFace.json".
                string fileName = mediasDir + "\\misc\\webaccessFontFiles\\customs\\" + userId + "\\fontFace.json";
                switch (command)
                {
                    case 1: // INIT_CUSTOM_FONT_DIRECTORY
                        // An existing JSON file means the folder is already initialised, so the
                        // defaults are not copied over it and the call still reports OK.
                        if (File.Exists(fileName))
                        {
                            telrevexParams.command1 = "OK: allready present";
                            doit = false;
                        }

                        if (doit)
                        {
                            // Runs before File.Copy because File.Copy does not create the target
                            // folder.
                            creeTousDirectory(fileName);
                            string srcFile = mediasDir + "\\misc\\webaccessFontFiles\\default\\fontFace.json";
                            if (!File.Exists(srcFile))
                            {
                                telrevexParams.command1 = "Error: cannot find default\\fontFace.json";

                            }
                            else
                            {
                                // The JSON is copied first; File.Copy here does not overwrite,
                                // which the existence check above allows for the JSON target.
                                File.Copy(srcFile, fileName);
                                // Both paths switch their extension so the paired default
                                // fontFace.xml is copied alongside, e.g. "default\fontFace.json"
                                // becomes "default\fontFace.xml".
                                srcFile = srcFile.Replace(".json", ".xml");
                                fileName = fileName.Replace(".json", ".xml");

                                File.Copy(srcFile, fileName);
                                telrevexParams.command1 = "OK";

                            }
                        }

                        break;

                    case 2: //"DELETE_CUSTOM_FONT_DIRECTORY"
                        // Deletion needs a non-zero value at index 41 of the rights array reached
                        // through the current user; otherwise nothing is removed.
                        if (v.telrevexUser.R.rights[41] != 0)
                        {
                            // Targets the whole user folder, not only the font file, and the user
                            // id comes from the request params rather than from the session.
                            fileName = mediasDir + "\\misc\\webaccessFontFiles\\customs\\" + userId + "";
                            v.myTELREVEXHelper.TELREVEX.deleteDirectory(fileName, false);
                            telrevexParams.command1 = "OK";
                        }
                        else
                        {
                            telrevexParams.command1 = "Error: not authorized";
                        }
                        break;

                    case 3: // STORE_CUSTOM_FONT_DIRECTORY
                        // With a null or empty payload the case ends without writing command1, so
                        // the caller gets back whatever command1 held on input.
                        if (telrevexParams.command2 != null && telrevexParams.command2 != "")
                        {
                            AjouteDebug("handleCustomFonts O1");
                            // The payload is Base64 of UTF-8 JSON; malformed Base64 throws and
                            // ends in the outer catch as "Error: exception".
                            byte[] data = Convert.FromBase64String(telrevexParams.command2);
                            string decodedJson = Encoding.UTF8.GetString(data);
                            AjouteDebug("handleCustomFonts O2");

                            // Yields null when the decoded text is the JSON literal null, which
                            // leads to the deserialize error message below.
                            headFonts1 head = JsonConvert.DeserializeObject<headFonts1>(decodedJson);
                            if (head != null)
                            {
                                AjouteDebug("handleCustomFonts O3");
                                // The XML copy is written first through headFonts1.save, then the
                                // same object is serialised again as JSON next to it.
                                fileName = mediasDir + "\\misc\\webaccessFontFiles\\customs\\" + userId + "\\fontFace.xml";
                                creeTousDirectory(fileName);
                                try
                                {
                                    // The old file is removed before saving, and any failure is
                                    // ignored so the save is still attempted.
                                    File.Delete(fileName);
                                }
                                catch
                                {

                                }
                                head.save(fileName);
                                // Both stored forms share the base name, so only the extension
                                // changes between the two writes.
                                fileName = fileName.Replace(".xml",".json");
                                try
                                {
                                    File.Delete(fileName);
                                } catch
                                {
                                }
                                var jSettings = new JsonSerializerSettings();
                                jSettings.Formatting = Newtonsoft.Json.Formatting.Indented;
                                jSettings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Include;
                                AjouteDebug("handleCustomFonts O4 name=" + fileName);
                                // Indented output keeps the JSON readable; the settings object
                                // built just above is not passed to this overload.
                                string json2 = Newtonsoft.Json.JsonConvert.SerializeObject(head,Newtonsoft.Json.Formatting.Indented);
                                // Opens with append false, so an existing file is truncated;
                                // Encoding.UTF8 makes the writer emit a byte order mark.
                                StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8);
                                writer.Write(json2);
                                writer.Close();
                                writer.Dispose();
                                AjouteDebug("handleCustomFonts O5");
                                telrevexParams.command1 = "OK";
                            }
                            else
                            {
                                telrevexParams.command1 = "Error: cannot deserialize headFonts1";
                            }

                        }
                        break;


                    default:
                        telrevexParams.command1 = "Error: Unknown command";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception in any command, including bad Base64 or file I/O errors, collapses
                // to the same "Error: exception" result, and the detail only reaches the debug
                // log.
                AjouteDebug("handleCustomFond Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }
            AjouteDebug("handleCustomFonts Ofin");
            // Returns the same params instance it received, now carrying the result in command1.
            return telrevexParams;
        }


        /// <summary>
        /// Resolves the folder name for media item id and finds its child items named Playlist, OP
        /// and Local (case-insensitive). It then points the "Playlist : OP" and "Playlist : Local"
        /// rows of res at those children's databases, saves res as the Playlist masterDb.xml and
        /// sends a counters update. It returns the Playlist database id, or 0 when that child is
        /// missing or an exception comes first.
        /// </summary>
        private int fentavanPublishPlaylistOne(myViewBag v, myXML res, int id)
        {
            int masterDbId = 0;
            try
            {
                // récupère le nom du directory
                string nameDir = getFullMediaItemName1(v, id, "");
                // Removes a trailing separator so the joins below do not double it, e.g.
                // "Shops\Store A\" becomes "Shops\Store A" and then "Shops\Store
                // A\Playlist\masterDb.xml".
                nameDir = nameDir.TrimEnd('\\');
                string name = nameDir + "\\Playlist\\masterDb.xml";

                AjouteDebug("fentavanPublishPlaylistOne name=" + name);
                // récupère masterDbId
                List<TELREVEXScheduler.sources.MediaItems> medias = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, id, null, "", false, "", false);
                // With no child items nothing is saved and the method returns 0.
                if (medias != null && medias.Count > 0)
                {
                    AjouteDebug("createPlaylistFromUser A3");
                    int OPId = 0;
                    int LocalId = 0;
                    // If several children share a name, the last one in the list wins, since each
                    // match overwrites the id.
                    for (int i = 0; i < medias.Count; i++)
                    {
                        if (medias[i].name.ToLower() == "playlist")
                        {
                            masterDbId = getmasterDbId(v, medias[i].compteur);
                        }
                        if (medias[i].name.ToLower() == "op")
                        {
                            OPId = getmasterDbId(v, medias[i].compteur);
                        }
                        if (medias[i].name.ToLower() == "local")
                        {
                            LocalId = getmasterDbId(v, medias[i].compteur);
                        }
                    }
                    AjouteDebug("fentavanPublishPlaylistOne masterDbId=" + masterDbId + " OPId=" + OPId + " localId=" + LocalId);
                    // All three ids are needed; if any is 0 the file is left untouched and the
                    // Playlist id, possibly non-zero, is still returned.
                    if (masterDbId == 0 || OPId == 0 || LocalId == 0) return masterDbId;

                    // met à jour les id !
                    string fullName = mediasDir + "\\misc\\Databases\\" + name;
                    // Each field holds one column and record i of every field is row i, so the row
                    // count is read from field 0 while fields 9 and 10 are indexed by the same i.
                    for (int i = 0; i < res.fields[0].records.Count; i++)
                    {
                        // Matches the exact title string in field 10; field 9 of that row then
                        // receives the child database id and its cloud path.
                        if (res.fields[10].records[i].val == "Playlist : OP") // attention il y a aussi un OP
                        {
                            res.fields[9].records[i].id = OPId;
                            // For nameDir "Shops\Store A" this becomes
                            // "TELREVEXCloud:/medias/misc/databases/Shops/Store%20A/OP/masterDb.xml";
                            // only backslashes and spaces are rewritten.
                            string val = "TELREVEXCloud:/medias/misc/databases/" + nameDir + "/OP/masterDb.xml";
                            val = val.Replace("\\", "/");
                            val = val.Replace(" ", "%20");
                            res.fields[9].records[i].val = val;
                            AjouteDebug("ADPublish Playlist : OP found " + val);
                        }
                        if (res.fields[10].records[i].val == "Playlist : Local")
                        {
                            res.fields[9].records[i].id = LocalId;
                            string val = "TELREVEXCloud:/medias/misc/databases/" + nameDir + "/Local/masterDb.xml";
                            val = val.Replace("\\", "/");
                            val = val.Replace(" ", "%20");
                            res.fields[9].records[i].val = val;
                            AjouteDebug("ADPublish Playlist : Local found " + val);
                        }
                    }

                    res.saveMyXML(fullName, false, false);
                    int version = 0;
                    // The version passed on is taken from var5 and falls back to 0 when var5 is
                    // not a whole number.
                    try { version = int.Parse(res.var5); } catch { }
                    // Runs only after the file is saved, so the notification reflects the
                    // rewritten rows.
                    sendCommandEveryWhereMasterDbUpdateCounters(v, masterDbId, version, 0);
                }

            }
            catch (Exception ex)
            {
                // A failure is only logged; the return still carries whatever Playlist id had been
                // found before the exception.
                AjouteDebug("fentavanPublishPlaylistOne Exception error:" + ex.Message.ToString());

            }
            return masterDbId;

        }

        /// <summary>
        /// Empties the OP master database of the item's folder: every field keeps its definition
        /// but loses all its rows, and the file is saved back in place.
        /// </summary>
        private void fentavanPublishPlaylistDeleteOne(myViewBag v, int id)
        {
            try
            {
                // récupère le nom du directory
                string nameDir = getFullMediaItemName1(v, id, "");
                nameDir = nameDir.TrimEnd('\\');
                string name = nameDir + "\\OP\\masterDb.xml";
                AjouteDebug("fentavanPublishPlaylistDeleteOne name=" + name);
                string fullName = mediasDir + "\\misc\\Databases\\" + name;

                // supprime tous les présentation
                myXML res = new myXML();
                res = res.loadMyXML(fullName);
                // A file that cannot be loaded or has fewer than two fields is left as it is.
                if (res==null || res.fields==null  || res.fields.Count<2)
                {
                    AjouteDebug("fentavanPublishPlaylistOP cannot load " + fullName);
                    return;
                }
                // supprime tout
                for (int i = 0; i < res.fields.Count; i++)
                {
                    // Each column gets a fresh list, so all columns end at zero rows together and
                    // stay aligned.
                    res.fields[i].records = new List<myRecord>();
                }

                res.saveMyXML(fullName, false, false);

            }
            catch (Exception ex)
            {
                AjouteDebug("fentavanPublishPlaylistDeleteOne Exception error:" + ex.Message.ToString());

            }

        }

        // met à jour sur la playlist de destination
        private void fentavanPublishPlaylistOP(myViewBag v, string databaseName, myXML xml, int destDatabaseId)
        {
            // Merges the rows of xml into the OP master database under the destination folder.
            // Each incoming row is appended through masterDbPasteOtherTELREVEX1 with the next
            // index number (field 0) and unique id (field 4), then flagged in field 8 and given
            // the incoming content of field 14. Existing rows matching an incoming one are
            // collected and removed only after all appends, so the new copy replaces the old one
            // at the end of the list. Finally var1 is set to the row count and the file is saved.
            try
            {
                CultureInfo uSCulture = new CultureInfo("fr-FR");

                // récupère le nom du directory destination
                string nameDir = getFullMediaItemName1(v, destDatabaseId, "");
                nameDir = nameDir.TrimEnd('\\');

                // on cherche l'emplacement pour le nouveau media !!!
                // récupère l'emplacement exact du répertoire de la playlist !!!
                // on va ajouter dans OP
                string name = nameDir + "\\OP\\masterDb.xml";
                AjouteDebug("fentavanPublishPlaylistOP name=" + name);
                string fullName = mediasDir + "\\misc\\Databases\\" + name;

                // ajoute les presentations à la bonne place
                myXML res = new myXML();
                res = res.loadMyXML(fullName);
                // Stops when the destination cannot be loaded or has fewer than two fields, so the
                // indexing of fields 0 to 14 below is never reached.
                if (res == null || res.fields == null || res.fields.Count < 2)
                {
                    AjouteDebug("fentavanPublishPlaylistOP cannot load " + fullName);
                    return;
                }

                // cherche le indexNumber et uniqueID à ajouter !!!
                List<DorvoMex.Models.Employee> oldEmployee = null;

                int i, j;
                int MaxIndexNumber = 0;
                int MaxUniqueID = 0;
                int curId = -1;
                // Finds the highest index number and unique id present; a value that is not a
                // whole number counts as 0, so field 0 values "3", "7" and "x" give 7.
                for (i = 0; i < res.fields[0].records.Count; i++)
                {
                    int t = 0;
                    try
                    {
                        t = int.Parse(res.fields[0].records[i].val);
                    }
                    catch
                    {
                    }
                    if (MaxIndexNumber < t) MaxIndexNumber = t;

                    t = 0;
                    try
                    {
                        t = int.Parse(res.fields[4].records[i].val);
                    }
                    catch
                    {
                    }
                    if (MaxUniqueID < t) MaxUniqueID = t;

                }
                // Moves both maxima to the first free value, so with a highest index of 7 the
                // first pasted row gets 8.
                MaxIndexNumber++;
                MaxUniqueID++;

                // Indexes of old rows to drop; removal waits until after the loop because appends
                // go to the end and do not shift these indexes.
                List<int> eraseId = new List<int>();

                // ajoute !!
                for (i = 0; i < xml.fields[0].records.Count; i++)
                {
                    if (res.fields[0].records.Count > 0)
                    {
                        for (j = 0; j < res.fields[0].records.Count; j++)
                        {
                            // An empty field 1 marks a media row, matched on its address in field
                            // 9; other rows are matched on their title in field 10.
                            if (res.fields[1].records[j].val == "") // un media
                            {
                                // An empty address never matches, so rows without an address are
                                // not collected even when the incoming address is also empty.
                                if (res.fields[9].records[j].val != "" && xml.fields[9].records[i].val == res.fields[9].records[j].val) // même adresse de média
                                {
                                    AjouteDebug("ADPublishOP même média[" + j + "]=" + res.fields[9].records[j].val);
                                    eraseId.Add(j);
                                }
                            }
                            else
                            {
                                if (res.fields[10].records[j].val != "" && xml.fields[10].records[i].val == res.fields[10].records[j].val)
                                {
                                    eraseId.Add(j);  // même titre, on enlève pour remettre ailleurs
                                }
                            }
                        }
                    }

                    // on ajoute à la fin
                    AjouteDebug("ADPublishOP ici curId=" + curId);
                    // Post-increment hands the current value and then advances it, so successive
                    // incoming rows get 8, 9, 10 and so on. The returned employee list is fed into
                    // the next call.
                    oldEmployee = masterDbPasteOtherTELREVEX1(v, fullName, databaseName, res, xml, i, MaxIndexNumber++, curId, MaxUniqueID++, oldEmployee, destDatabaseId, true);
                    int curId1 = curId;
                    // curId starts at -1 and is only advanced when it is not -1, so the pasted row
                    // is taken to be the last row in res.
                    if (curId1 == -1)
                    {
                        curId1 = res.fields[0].records.Count - 1;
                    }
                    AjouteDebug("ADPublishOP après curId1=" + curId1 + " curId=" + curId);

                    // Field 8 of the pasted row is set to "true", and field 14 then takes the
                    // incoming row's content.
                    res.fields[8].records[curId1].val = "true";
                    AjouteDebug("ADPublishOP A1");
                    res.fields[14].records[curId1].val = xml.fields[14].records[i].val; // content
                    AjouteDebug("ADPublishOP A2");
                    if (curId != -1)
                    {
                        curId++;
                    }
                }

                // efface
                if (eraseId.Count > 0)
                {
                    // The same old row can match several incoming rows, so duplicates are dropped
                    // and the indexes sorted; removing from the highest down keeps the lower ones
                    // valid, e.g. [5, 2, 5] becomes [2, 5] and row 5 goes before row 2.
                    eraseId = eraseId.Distinct().OrderBy(x => x).ToList();
                    for (i = eraseId.Count - 1; i >= 0; i--)
                    {
                        // A row is removed from every column so that record i still means the same
                        // row in each field.
                        for(j=0;j<res.fields.Count; j++)
                        {
                            res.fields[j].records.RemoveAt(eraseId[i]);
                        }
                    }
                }


                AjouteDebug("ADPublishOP ici3");


                // var1 carries the row count as text after the merge.
                res.var1 = res.fields[0].records.Count.ToString();


                res.saveMyXML(fullName, true, false);
            }
            catch (Exception ex)
            {
                AjouteDebug("fentavanPublishPlaylistOne Exception error:" + ex.Message.ToString());

            }

        }

        // supprime sur la playlist de destination
        private void fentavanPublishPlaylistDeleteOPOne(myViewBag v,  myXML xml, int destDatabaseId)
        {
            // Removes from the destination OP master database every row that matches a row of xml:
            // media rows by the same non-empty address in field 9, and other rows only when both
            // the title in field 10 and field 6 are equal. Afterwards it saves the file with var1
            // set to "0" and updates the destination's last-modified date. Nothing is added.
            try
            {
                CultureInfo uSCulture = new CultureInfo("fr-FR");

                // récupère le nom du directory destination
                string nameDir = getFullMediaItemName1(v, destDatabaseId, "");
                nameDir = nameDir.TrimEnd('\\');

                // récupère l'emplacement exact du répertoire de la playlist !!!
                string name = nameDir + "\\OP\\masterDb.xml";
                AjouteDebug("fentavanPublishPlaylistOP name=" + name);
                string fullName = mediasDir + "\\misc\\Databases\\" + name;

                myXML res = new myXML();
                res = res.loadMyXML(fullName);
                if (res == null || res.fields == null || res.fields.Count < 2)
                {
                    AjouteDebug("fentavanPublishPlaylistOP cannot load " + fullName);
                    return;
                }


                int i, j;

                // des à supprimer !!!
                List<int> eraseId = new List<int>();

                for (i = 0; i < xml.fields[0].records.Count; i++)
                {
                    if (res.fields[0].records.Count > 0)
                    {
                        for (j = 0; j < res.fields[0].records.Count; j++)
                        {
                            if (res.fields[1].records[j].val == "") // un media
                            {
                                if (res.fields[9].records[j].val != "" && xml.fields[9].records[i].val == res.fields[9].records[j].val) // même adresse de média
                                {
                                    AjouteDebug("ADPublishOP même média[" + j + "]=" + res.fields[9].records[j].val);
                                    eraseId.Add(j);
                                }
                            }
                            else
                            {
                                if (res.fields[10].records[j].val != "" && xml.fields[10].records[i].val == res.fields[10].records[j].val)
                                {
                                    AjouteDebug("même titre pour xml[" + i + "]=" + xml.fields[10].records[i].val + " xml1["+j+"]");
                                    // Unlike the publish merge, a title match alone is not enough
                                    // here; field 6 must be non-empty and equal too.
                                    if (res.fields[6].records[j].val != "" && xml.fields[6].records[i].val == res.fields[6].records[j].val)
                                    {
                                        AjouteDebug("même date de publication");
                                        eraseId.Add(j);
                                    }
                                }
                            }
                        }
                    }
                }


                // efface
                if (eraseId.Count > 0)
                {
                    // Same de-duplication and top-down removal as in the merge, so indexes stay
                    // valid while rows are deleted.
                    eraseId = eraseId.Distinct().OrderBy(x => x).ToList();
                    for (i = eraseId.Count - 1; i >= 0; i--)
                    {
                        for (j = 0; j < res.fields.Count; j++)
                        {
                            res.fields[j].records.RemoveAt(eraseId[i]);
                        }
                    }
                }


                // var1 is reset to "0" here, whereas the merge stores the row count.
                res.var1 = "0";
                res.saveMyXML(fullName, true, false);
                // Reached only when the save did not throw, since any exception skips straight to
                // the catch.
                updateLastModifiedDate(v, destDatabaseId);


            }
            catch (Exception ex)
            {
                AjouteDebug("fentavanPublishPlaylistOne Exception error:" + ex.Message.ToString());
            }

        }


        /// <summary>
        /// Stores the current UTC time in round-trip "o" format under CacheKey and returns that
        /// string. Callers can hand it back as a change marker; on failure the result is "".
        /// </summary>
        private string updateCache(string CacheKey)
        {
            string lastMod = "";
            try
            {
                lastMod = DateTime.UtcNow.ToString("o");
                // AbsoluteExpiration is 24 × 60 = 1440 minutes from now, so the entry lasts one
                // day whether it is read or not.
                Cache.Set(CacheKey, lastMod, new CacheItemPolicy
                {
                    AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(24 * 60.0)
                });

            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecDemandNew Exception error1:" + ex.Message.ToString());
            }
            return lastMod;
        }


        /// <summary>
        /// Gathers demand ids from var2 and from a comma-separated list in command1, then deletes
        /// each demand the lookup finds exactly once. It reports "OK" with a fresh "Demands" cache
        /// timestamp in command2.
        /// </summary>
        private TELREVEXAwesomiumParams zenbetecDemandDelete(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                int userId = v.telrevexUser.Compteur;
                int demandId = telrevexParams.var2;

                List<int> deleteIds = new List<int>();

                // A zero var2 means no single id was given, so only the list is used.
                if (demandId != 0) deleteIds.Add(demandId);

                if (telrevexParams.command1 != null && telrevexParams.command1 != "")
                {
                    List<string> stringIds = telrevexParams.command1.Split(',').ToList();
                    if (stringIds != null && stringIds.Count > 0)
                    {
                        for (int i = 0; i < stringIds.Count; i++)
                        {
                            // All ids are parsed before anything is deleted, so a non-numeric or
                            // empty entry such as "4,,5" throws and reaches the catch with no
                            // demand removed. Zero and negative ids are skipped, so "12,0,-3,15"
                            // adds 12 and 15, and repeated ids are kept.
                            int tId = int.Parse(stringIds[i]);
                            if (tId > 0)
                            {
                                deleteIds.Add(tId);
                            }
                        }
                    }
                }

                AjouteDebug("zenbetecDemandDelete demandIds=" + string.Join(",", deleteIds));

                // Neither source gave a usable id, so the call stops before any lookup.
                if (deleteIds.Count == 0)
                {
                    telrevexParams.command1 = "Error: missing parameters";
                    return telrevexParams;
                }

                for (int i = 0; i < deleteIds.Count; i++)
                {
                    int numberOfRecordsUpdated1 = 0;
                    demandId = deleteIds[i];
                    List<BraraLinDemande> demands = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getBraraLinDemandeSQL(demandId, out numberOfRecordsUpdated1, "", 3, true, 0, 0, false, "", "", "");
                    // Ids for which the lookup does not return exactly one demand are skipped
                    // silently, and the call still reports OK.
                    if (demands != null && demands.Count == 1)
                    {
                        // on supprime avec la gestion du ticket ID
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.BraraLinDemandeDeleteSQL(demandId);
                    }

                }
                telrevexParams.command1 = "OK";
                // The timestamp written to the cache is also returned, so the caller holds the
                // same value the cache now has.
                telrevexParams.command2 = updateCache("Demands");

            }
            catch (Exception ex)
            {
                AjouteDebug("zenbetecDemandDelete Exception error:" + ex.Message.ToString());
                telrevexParams.command1 = "Error: exception";
            }
            return telrevexParams;

        }

        /// <summary>
        /// Reads phone and email from a Base64-encoded JSON payload and copies them onto the
        /// current user when they differ, saving only if something changed. The phone is normalised
        /// and the email validated first. Failures only reach the debug log.
        /// </summary>
        private void ZenbetecDemandHandlePhoneEmail(myViewBag v, string html)
        {
            try
            {
                byte[] data = Convert.FromBase64String(html);
                string decodedString = Encoding.UTF8.GetString(data);
                zenbetecDemandHTML objr = JsonConvert.DeserializeObject<zenbetecDemandHTML>(decodedString);
                if (objr != null)
                {
                    string phone = objr.command8;
                    string email = objr.command1;
                    AjouteDebug("ZenbetecDemandHandlePhoneEmail phone=" + phone + " email=" + email);
                    // The number is parsed with France as the default region, formatted
                    // internationally, then stripped of dashes and spaces, e.g. "06 12 34 56 78"
                    // becomes "+33 6 12 34 56 78" and then "+33612345678".
                    if (phone != "")
                    {
                        libphonenumber.PhoneNumber phone1 = libphonenumber.PhoneNumberUtil.Instance.Parse(phone, "FR");
                        phone = phone1.Format(libphonenumber.PhoneNumberUtil.PhoneNumberFormat.INTERNATIONAL);
                        AjouteDebug("ZenbetecDemandHandlePhoneEmail phone " + phone);
                        phone = phone.Replace("-", "");
                        phone = phone.Replace(" ", "");
                        AjouteDebug("ZenbetecDemandHandlePhoneEmail phone après " + phone);
                    }

                    // cheche l'email !!
                    try
                    {
                        // MailAddress is built only to validate the text; a FormatException ends
                        // the method before anything is saved, even if the phone changed. A null
                        // email throws a different exception, which the outer catch handles.
                        var mailAddress = new System.Net.Mail.MailAddress(email);
                    }
                    catch (FormatException)
                    {
                        AjouteDebug("invalid email");
                        return;
                    }
                    bool doit = false;
                    // putArgument runs before the fields are compared and faitArgument after they
                    // change, just before the update; keep that order when adding fields.
                    v.telrevexUser.putArgument();
                    if (v.telrevexUser.redmineUser != email)
                    {
                        v.telrevexUser.redmineUser = email;
                        doit = true;
                    }
                    if (v.telrevexUser.phone != phone)
                    {
                        v.telrevexUser.phone = phone;
                        doit = true;
                    }
                    // The user record is written only when the email or the phone actually
                    // differs, and lastModified uses local time.
                    if (doit)
                    {
                        AjouteDebug("ZenbetecDemandHandlePhoneEmail save redmine User");
                        v.telrevexUser.lastModified = DateTime.Now;
                        v.telrevexUser.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(v.telrevexUser);
                    }

                }
                else
                {
                    AjouteDebug("ZenbetecDemandHandlePhoneEmail cannot decode");
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("ZenbetecDemandHandlePhoneE Exception error:" + ex.Message.ToString());

            }

        }

        /// <summary>
        /// Extracts the HTML content from a Base64-encoded JSON object
        /// </summary>
        /// <param name="contentForFrontEnd">The base64 encoded JSON string</param>
        /// <returns>The decoded HTML content or empty string if decoding fails</returns>
        private string ExtractHtmlContentFromBase64(string contentForFrontEnd)
        {
            if (string.IsNullOrEmpty(contentForFrontEnd))
                return "";

            try
            {
                // Decode the outer JSON
                byte[] outerBytes = Convert.FromBase64String(contentForFrontEnd);
                string outerJson = Encoding.UTF8.GetString(outerBytes);
                AjouteDebug("ExtractHtmlContentFromBase64 base64=" + outerJson);

                // Parse the outer JSON
                zenbetecDemandHTML objr = JsonConvert.DeserializeObject<zenbetecDemandHTML>(outerJson);
                // Both null and empty command4 mean no HTML, so the fallback path logs the decoded
                // JSON and returns "".
                if (objr != null && objr.command4 != "" && objr.command4 != null)
                {
                    AjouteDebug("ExtractHtmlContentFromBase64: objr décodé");
                    // Decode the inner Base64 content
                    byte[] innerBytes = Convert.FromBase64String(objr.command4);
                    return Encoding.UTF8.GetString(innerBytes);
                } else
                {
                    AjouteDebug("ExtractHtmlContentFromBase64: objr null! base64="+ outerJson);
                }

                return "";
            }
            catch (Exception ex)
            {
                AjouteDebug("ExtractHtmlContentFromBase64 Exception error:" + ex.Message.ToString());
                return "";
            }
        }


        /// <summary>
        /// Decodes the same outer payload as the HTML extraction and returns its command1 only when
        /// that text is accepted as a mail address. Every other case, including bad Base64 or JSON,
        /// gives "".
        /// </summary>
        private string GetEmailFromDemand(BraraLinDemande demand)
        {
            if (demand == null || demand.ContentForFrontEnd == null || demand.ContentForFrontEnd == "")
                return "";

            try
            {
                byte[] data = Convert.FromBase64String(demand.ContentForFrontEnd);
                string decodedString = Encoding.UTF8.GetString(data);
                zenbetecDemandHTML objr = JsonConvert.DeserializeObject<zenbetecDemandHTML>(decodedString);
                
                if (objr != null && !string.IsNullOrEmpty(objr.command1))
                {
                    try
                    {
                        // Construction serves only as a check; the original string, not the parsed
                        // address, is returned.
                        var mailAddress = new System.Net.Mail.MailAddress(objr.command1);
                        return objr.command1;
                    }
                    catch (FormatException)
                    {
                        AjouteDebug("GetEmailFromDemand: invalid email format");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("GetEmailFromDemand Exception: " + ex.Message);
            }
            
            return "";
        }

        /// <summary>
        /// Sends a confirmation email to the demand creator and to the support address
        /// using the mySendMail function for consistent email formatting and handling.
        /// </summary>
        /// <param name="v">The view bag containing context information</param>
        /// <param name="demand">The newly created BraraLinDemande object</param>
        /// <returns>True if the email was sent successfully, false otherwise</returns>
        private async Task<bool> SendNewDemandConfirmationToCreator(myViewBag v, BraraLinDemande demand)
        {
            // Create the email content for the new demand
            string subject = $"[Ticket #{demand.TicketID}] Confirmation de votre demande: {demand.Title}";

            // HTML email body for the confirmation
            StringBuilder body = new StringBuilder();
            // The page is built line by line with inline CSS classes used by the blocks below.
            // Title, author and store are HTML-encoded when inserted, while the extracted demand
            // HTML is appended as it is. A null demand throws before this point, at the subject
            // line, outside the try, so the returned task faults instead of giving false.
            body.AppendLine("<!DOCTYPE html>");
            body.AppendLine("<html lang=\"fr\">");
            body.AppendLine("<head>");
            body.AppendLine("<meta charset=\"UTF-8\">");
            body.AppendLine("<style>");
            body.AppendLine("body { font-family: Arial, sans-serif; line-height: 1.6; color: #333333; margin: 0; padding: 0; }");
            body.AppendLine(".container { width: 100%; }");
            body.AppendLine(".warning { background-color: #fff3cd; border-left: 4px solid #ffc107; padding: 10px; margin: 10px 0; }");
            body.AppendLine(".message-header { background-color: #ddd; padding: 5px 10px; margin-top: 10px; font-weight: bold; }");
            body.AppendLine(".message-content { padding: 10px; }");
            body.AppendLine(".header { background-color: #444444; color: white; padding: 10px; font-weight: bold; font-size: 16px; margin-top: 20px; }");
            body.AppendLine(".status-row { background-color: #f2f2f2; padding: 5px 10px; }");
            body.AppendLine(".status-label { font-weight: bold; }");
            body.AppendLine(".status-new { background-color: #007bff; color: white; padding: 2px 5px; border-radius: 3px; }");
            body.AppendLine(".created-by { color: #666; padding: 5px 10px; border-bottom: 1px solid #ddd; }");
            body.AppendLine(".info-row { border-bottom: 1px solid #ddd; padding: 8px 10px; }");
            body.AppendLine(".info-label { font-weight: bold; }");
            body.AppendLine(".details-header { font-size: 18px; font-weight: bold; margin: 15px 10px 10px 10px; }");
            body.AppendLine(".details-content { padding: 0 10px; }");
            body.AppendLine("</style>");
            body.AppendLine("</head>");
            body.AppendLine("<body>");
            body.AppendLine("<div class=\"container\">");
            body.AppendLine("<div class=\"warning\">");
            body.AppendLine("<strong>Important:</strong> Merci de ne pas répondre à ce mail.<br>");
            body.AppendLine("</div>");
            
            body.AppendLine("<div class=\"message-header\">Message de Zenbetec :</div>");
            body.AppendLine("<div class=\"message-content\">");
            body.AppendLine("<p>Bonjour,</p>");
            body.AppendLine("<p>Nous avons bien reçu votre demande concernant la création d'un média. Notre équipe reviendra vers vous dans les plus brefs délais.</p>");
            // The ticket number is placed both in the link's query string and in its visible text.
            body.AppendLine("<p>Lien direct:<a href=\"https://portal.example/webaccessnew/demands?id=" + demand.TicketID + "\">[Ticket #"+demand.TicketID+"]</a></p>");
            body.AppendLine("<p>Bien cordialement,<br>L'équipe Zenbetec</p>");
            body.AppendLine("</div>");


            // Demande details
            body.AppendLine($"<div class=\"message-header\">#{demand.TicketID} Confirmation de votre demande: {System.Net.WebUtility.HtmlEncode(demand.Title)}</div>");
            body.AppendLine($"<div class=\"created-by\">");
            // The creation date goes through FormatDateToParis before insertion.
            body.AppendLine($"Créé le: {FormatDateToParis(demand.Created)} par {System.Net.WebUtility.HtmlEncode(demand.AuthorName)}");
            body.AppendLine($"</div>");
            body.AppendLine($"<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Magasin:</span> {System.Net.WebUtility.HtmlEncode(demand.StoreName)}");
            body.AppendLine($"</div>");
            body.AppendLine($"<div class=\"info-row\">");
            body.AppendLine($"<span class=\"info-label\">Référence ticket:</span> #{demand.TicketID}");
            body.AppendLine($"</div>");

            // Content section
            body.AppendLine($"<div class=\"details-header\">Détails de la demande</div>");
            body.AppendLine($"<div class=\"details-content\">");
            
            // Extract the HTML content from the Base64-encoded JSON
            string htmlContent = ExtractHtmlContentFromBase64(demand.ContentForFrontEnd);

            // An empty result, whether there was no content or decoding failed, is replaced by a
            // fixed placeholder paragraph.
            if (string.IsNullOrEmpty(htmlContent))
            {
                body.AppendLine("<p>ceci est une description</p>");
            }
            else
            {
                body.AppendLine(htmlContent);
            }
            body.AppendLine($"</div>");

            body.AppendLine("</div>"); // end container
            body.AppendLine("</body>");
            body.AppendLine("</html>");

            // Extract the email recipient from the ContentForFrontEnd JSON
            string creatorEmail = GetEmailFromDemand(demand);
            
            // Prepare the email distribution list
            string emails = "";
            // Recipients form a semicolon-separated list: the creator's validated address when
            // there is one, then the support address. With no creator address, the support address
            // is the only recipient.
            if (!string.IsNullOrEmpty(creatorEmail))
            {
                emails = creatorEmail;
            }

            // Always add the support address to the list
            if (!string.IsNullOrEmpty(emails))
                emails += ";";
            emails += "support@mail.example";

            // Send the email using the existing mySendMail function
            try
            {
                // Only the send is guarded: true means mySendMail completed without throwing, and
                // any exception it raises is logged and turned into false.
                await mySendMail(v.myTELREVEXHelper.BraraLinOptionsDir, emails, subject, body.ToString(), "", "", true, 2);
                AjouteDebug("Confirmation email sent to creator: " + emails);
                return true;
            }
            catch (Exception ex)
            {
                AjouteDebug("Error sending confirmation email: " + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
