/*
 * Runs device, user and schedule-level operations for the preparation API, each taking a myViewBag
 * for the current user and a TVTAwesomiumParams whose var fields carry inputs and whose command
 * fields carry results back. The gated operations (switch, configure, import, cloud info) check
 * the view bag, user, email and the configure-PC right and return null when any check fails; past
 * that point they report problems through command1 instead of throwing. Device configuration reads
 * a media database XML file, resolves a schedule level, rewrites the device record through the
 * everywhere connection, then pushes a command and polls until it completes. The search helpers
 * append matching names to command2 and their ids to command3, separated by semicolons, in the
 * same order. The cloud-info call gathers file contents, process states and a service state into
 * several result fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web;
using System.Threading.Tasks;
using QuaviZo.sources;
using DorvoMex.Models;
using DorvoMex.nvService;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace DorvoMex.Controllers
{
    // ================ PreparationApiController ======================================
    public partial class PreparationApiController : ApiController
    {
        // switch On Off
        private async Task<QuaviZo.sources.TVTAwesomiumParams> sendSwitchONOff(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            // Returns null when the user, email or configure-PC right is missing. Otherwise it
            // returns tvtParams with command1 set to an error text, to "OK", or to the text
            // switchDevice returns. var1 is the device id, and var2 is the mode, passed unchanged
            // to switchDevice. Exceptions are caught at the end and reported as "error".
            try
            {
                AjouteDebug("sendSwitchONOff");
                if ((v == null) || (v.tvtUser == null))
                {
                    return null;
                }

                if (v.userEmail == "")
                {
                    return null;
                }

                if (v.tvtUser.R.rights[Right.droitrightApiWebWFMConfigurerPCRights_41] == 0)
                {
                    return null;
                }

                int deviceID = tvtParams.var1;
                int mode = tvtParams.var2;

                // A null record, or a device whose level is 0, is handled as device not found,
                // because the parent walk below needs a nonzero starting level.
                TVToolsResponseComputersEVW res = v.myTVTHelper.getComputer(deviceID);
                if ((res == null) || (res.level == 0))
                {
                    tvtParams.command1 = "Error: device not found";
                    return tvtParams;
                }

                // The schedule-level map is what verifieSiLevelDansStartingLevel uses to decide
                // whether the device's level lies under a given starting level.
                Dictionary<int, ScheduleLevels> sll = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
                if (sll == null)
                {
                    tvtParams.command1 = "Error: Schedule level not found";
                    return tvtParams;
                }

                // Access is first tested against the user's own starting level; only if that fails
                // are the alternative ids in the rights table tried.
                bool doitc = v.myTVTHelper.verifieSiLevelDansStartingLevel(sll, v.tvtUser, res.level, v.tvtUser.startingLevel);
                if (doitc == false)
                {
                    // The fallback reads rights entries 460, 462, 464, 466 and 468 (k = 0, 2, 4,
                    // 6, 8). Each nonzero entry is passed in place of the starting level, and the
                    // first one that contains the device level grants access. Zero entries are
                    // skipped.
                    int startRight = 460;
                    for (int k = 0; k < 10; k += 2)
                    {
                        if (v.tvtUser.R.rights[startRight + k] != 0)
                        {
                            int id = v.tvtUser.R.rights[startRight + k];
                            doitc = v.myTVTHelper.verifieSiLevelDansStartingLevel(sll, v.tvtUser, res.level, id);
                            if (doitc == true)
                            {
                                break;
                            }
                        }
                    }
                }

                // Neither the user's starting level nor any listed alternative contains the device
                // level, so nothing is switched.
                if (doitc == false)
                {
                    tvtParams.command1 = "Error";
                    return tvtParams;
                }

                res.metArgument();
                // Walks up from the device's level. Each lookup by id returns one record whose
                // level field is the next id to climb to. The first record with a nonzero Kasa is
                // passed to switchDevice. Example: device level 12 gives record 12 with Kasa 0 and
                // level 5; record 5 has Kasa 3, so switchDevice(res, record 5, mode) runs and its
                // text becomes command1.
                int idMaster = res.level;
                while (idMaster != 0)
                {
                    List<ScheduleLevels> sll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, idMaster, 0, "");
                    if (sll2 != null && sll2.Count > 0)
                    {
                        sll2[0].putArgument();
                        if (sll2[0].Kasa != 0)
                        {
                            tvtParams.command1 = await switchDevice(res, sll2[0], mode);
                            return tvtParams;
                        }
                        // Climbing continues until an ancestor has Kasa set or the id reaches 0.
                        idMaster = sll2[0].level;
                    }
                    else
                    {
                        // A missing record partway up the chain stops the walk with an error
                        // instead of looping on the same id.
                        tvtParams.command1 = "Error strange";
                        return tvtParams;
                    }
                }

                // Reached only when the chain ends at 0 with no ancestor having Kasa set, so "OK"
                // here means that no switch was sent.
                tvtParams.command1 = "OK";
                return tvtParams;
            }
            catch(Exception ex)
            {
                // Any exception, including one from switchDevice, becomes command1 "error" instead
                // of propagating to the caller.
                AjouteDebug("sendSwitchONOffe Exception error:" + ex.Message);
                tvtParams.command1 = "error";
                return tvtParams;
            }
        }

        // configure Device 
        private QuaviZo.sources.TVTAwesomiumParams configureDeviceFromDatabase(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            // var1 is the media item id of the database file, var2 the device counterID, and var3
            // the record id searched for in column 0 of that file. Every validation failure
            // returns null. Once the device step is reached, command1 is "OK" even when the
            // everywhere connection fails or the command times out. Only exceptions give "error".
            try
            {
                AjouteDebug("configureDeviceFromDatabase");
                if ((v == null) || (v.tvtUser == null))
                {
                    return null;
                }

                if (v.userEmail == "")
                {
                    return null;
                }

                if (v.tvtUser.R.rights[Right.droitrightApiWebWFMConfigurerPCRights_41] == 0)
                {
                    return null;
                }

                // var1 of 0 means no database file was given.
                if (tvtParams.var1 == 0)
                {
                    return null;
                }

                AjouteDebug("configureDeviceFromDatabase P1");
                // Runs only when the configured media URL contains one of the two allowed host
                // names; the comparison ignores case.
                String tt = mediasURL.ToLower();
                if (tt.Contains("media1.host1.example") == false && tt.Contains("media2.host2.example") == false)
                {
                    return null;
                }

                int fileID = tvtParams.var1;

                // The trailing backslash is trimmed so the same relative path can serve as both a
                // disk path and a cloud path suffix.
                string tempr1 = getFullMediaItemName1(v, fileID, "");

                tempr1 = tempr1.TrimEnd(new char[] { '\\' });
                // The cloud form uses forward slashes and %20 for spaces. For example, "Shops\Base
                // 1.xml" becomes "TVTCloud:/Medias/misc/databases/Shops/Base%201.xml". This form
                // is sent to the device inside the command.
                String databaseName = "TVTCloud:/Medias/misc/databases/" + tempr1;
                databaseName = databaseName.Replace("\\", @"/");
                databaseName = databaseName.Replace(" ", @"%20");
                AjouteDebug("configureDeviceFromDatabase set databaseName=" + databaseName);

                // The local copy on disk is the one parsed here; the cloud path above is used only
                // in the command text.
                String fileName2 = mediasDir + "\\misc\\Databases\\" + tempr1;

                if (System.IO.File.Exists(fileName2) == false)
                {
                    AjouteDebug("configureDeviceFromDatabase database doesn't exist " + fileName2);
                    return null;
                }
                myXML t = new myXML();
                t = t.loadMyXML(fileName2);
                // Rejects files that failed to load or that have fewer than two columns.
                if (t == null || t.fields == null || t.fields.Count < 2)
                {
                    AjouteDebug("configureDeviceFromDatabase no record or problem for " + fileName2);
                    return null;
                }

                // specialTypeParameter must hold exactly three comma-separated parts. The second
                // part is the parent schedule-level id and the third the schedule-level path
                // prefix; the first is not used. For example, "x,42,Shops\North" gives idd 42 and
                // scheduleLevel "Shops\North". A non-numeric second part makes int.Parse throw,
                // which ends in command1 "error".
                String tempo = t.specialTypeParameter;
                if (tempo == "")
                {
                    AjouteDebug("configureDeviceFromDatabase no param for " + fileName2);
                    return null;
                }
                List<String> templ = tempo.Split(',').ToList();
                if (templ == null || templ.Count != 3)
                {
                    AjouteDebug("configureDeviceFromDatabase files not correct for " + fileName2);
                    return null;
                }
                string scheduleLevel = templ[2];
                int idd = int.Parse(templ[1]);
                AjouteDebug("configureDeviceFromDatabase scheduleLevel=" + scheduleLevel + " id=" + idd);

                // Finds the first row whose column 0 parses to var3. A cell that fails to parse
                // counts as id 0, so a var3 of 0 matches the first such row.
                int iTempo = -1;
                int itempor = tvtParams.var3;
                for (int i = 0; i < t.fields[0].records.Count; i++)
                {
                    int recID = 0;
                    try
                    {
                        recID = int.Parse(t.fields[0].records[i].val);
                    }
                    catch { }
                    if (recID == itempor)
                    {
                        iTempo = i;
                        break;
                    }
                }
                if (iTempo == -1)
                {
                    AjouteDebug("configureDeviceFromDatabase cannot find id=" + itempor + " in " + fileName2);
                    return null;
                }
                // Column 3 holds the checkout type, compared after lower-casing; only "eco" and
                // "trad" are accepted.
                String typeCaisse = t.fields[3].records[iTempo].val;
                typeCaisse = typeCaisse.ToLower();
                if (typeCaisse != "eco" && typeCaisse != "trad")
                {
                    AjouteDebug("configureDeviceFromDatabase type caisse pas correct (" + typeCaisse + ") in " + fileName2);
                    return null;
                }

                // "eco" maps to schedule type 1 and the name "Express Checkout"; "trad" maps to
                // type 2 and "Standard Checkout". The name is appended to the path prefix, so
                // "Shops\North" becomes "Shops\North\Express Checkout".
                String scheduleLevelName = "";
                int scheduleType = 1;
                if (typeCaisse == "eco")
                {
                    scheduleLevelName = "Express Checkout";
                }
                else
                {
                    scheduleType = 2;
                    scheduleLevelName = "Standard Checkout";
                }
                scheduleLevel = scheduleLevel + "\\" + scheduleLevelName;
                AjouteDebug("configureDeviceFromDatabase final scheduleLevel=" + scheduleLevel);

                // Among the levels listed for idd, the first whose name exactly equals the
                // checkout name supplies the level id (compteur) stored on the device. level stays
                // 0 when no name matches.
                int level = 0;
                List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, idd, 1, "");
                if (sll != null && sll.Count > 0)
                {
                    for (int i = 0; i < sll.Count; i++)
                    {
                        if (sll[i].name == scheduleLevelName)
                        {
                            AjouteDebug("configureDeviceFromDatabase found schedule level id=" + sll[i].compteur);
                            level = sll[i].compteur;
                            break;
                        }
                    }
                }
                if (level == 0)
                {
                    AjouteDebug("configureDeviceFromDatabase cannot find " + level);
                    return null;
                }

                // Column 2 holds the checkout name, which is sent as the first argument of
                // ConfigCheckoutV3. Commas, semicolons and line breaks inside that value are
                // replaced by spaces so the arguments that follow keep their places.
                string nomCaisse = t.fields[2].records[iTempo].val;
                nomCaisse = nomCaisse.Replace(",", " ").Replace(";", " ").Replace("\r", " ").Replace("\n", " ");

                AjouteDebug("configureDeviceFromDatabase nom Caisse=" + nomCaisse);

                // Example result: "ConfigCheckoutV3 Till
                // 3,TVTCloud:/Medias/misc/databases/Shops/Base%201.xml,1,Shops\North\Express
                // Checkout".
                string commande = "ConfigCheckoutV3 " + nomCaisse + "," + databaseName + "," + scheduleType + "," + scheduleLevel;

                AjouteDebug("configureDeviceFromDatabase commande=" + commande);

                // The device in var2 must appear in the player PC list, matched by counterID.
                // Otherwise nothing is written or sent.
                List<TVToolsResponseComputersEVW> res = getPlayerPCList2("", 0, false);
                if (res == null || res.Count == 0)
                {
                    AjouteDebug("configureDeviceFromDatabase no device!");
                    return null;
                }
                iTempo = -1;
                for (int i = 0; i < res.Count; i++)
                {
                    if(res[i].counterID == tvtParams.var2)
                    {
                        iTempo = i;
                        break;
                    }
                }
                if (iTempo == -1)
                {
                    AjouteDebug("configureDeviceFromDatabase cannot find devie id=" + tvtParams.var2);
                    return null;
                }

                // configureEVW opens the everywhere session. When status is false, only a debug
                // line is written, and the method still returns "OK".
                everyWhereConnection evw = configureEVW(v, true);
                if (evw.status == true)
                {
                    #region get in the device the current node and set it
                    // Reads the device record from the service, sets S1 to the schedule-level path
                    // and level to the resolved id, then writes it back. The read takes the device
                    // key in v1 and returns a zipped serialized record. The write sends the
                    // modified record, serialized and zipped the same way.
                    TVToolsResponseComputersEVW t2 = null;

                    nvService.TVToolsResponseByte1 res2 = new nvService.TVToolsResponseByte1();
                    initTVToolsResponseByte1(ref res2);
                    res2.v1 = tvtParams.var2; // keyDevice 
                    res2 = evw.oserviceEVW.genericMethod1(39, res2);
                    // A service error, an empty payload or a failed unzip leaves t2 null. In that
                    // case the record is not updated, but the command below is still sent.
                    if (res2.error == null)
                    {
                        if (res2.res != null)
                        {
                            String v1 = v.myTVTHelper.TVT.unzipString(res2.res);
                            if (v1 != null)
                            {
                                t2 = new TVToolsResponseComputersEVW();
                                t2 = (TVToolsResponseComputersEVW)v.myTVTHelper.TVT.DeserializeObjectString(v1, t2);
                            }
                        }
                    }

                    if (t2 == null)
                    {
                        AjouteDebug("configureDeviceFromDatabase t==null!");
                    }
                    else
                    {
                        AjouteDebug("configureDeviceFromDatabase S1 avant:" + t2.S1 + " level=" + t2.level);
                        t2.S1 = scheduleLevel;
                        t2.level = level;
                        // The write uses a new request object, initialized the same way and
                        // carrying only the zipped record, rather than the read reply.
                        res2 = new nvService.TVToolsResponseByte1();
                        initTVToolsResponseByte1(ref res2);
                        String v1 = v.myTVTHelper.TVT.SerializeObject(t2);
                        res2.res = v.myTVTHelper.TVT.zipString(v1);
                        res2 = evw.oserviceEVW.genericMethod1(1, res2);
                    }
                    #endregion

                    // send a command to the machine
                    List<int> comDev = new List<int>();
                    // The command targets this one device only.
                    comDev.Add(tvtParams.var2);
                    // A second instruction is appended after a semicolon. This is why semicolons
                    // are replaced in the checkout name above.
                    commande = commande + ";setininode System MinReloadDelay=0";
                    // The final string is "1!", then the session id, then "!", then a fixed prefix
                    // followed by the command text.
                    string com = "092¤" + commande;
                    com = "1!" + evw.myNumID + "!" + com;
                    AjouteDebug("configureDeviceFromDatabase send for device Id=" + tvtParams.var2 + " com:" + com);
                    // sendCommandPPCDebut1 starts the send. sendCommandPPCLoop1 must then be
                    // polled with the same session id until it reports "finished" or an error.
                    evw.oserviceEVW.sendCommandPPCDebut1(comDev.ToArray(), com, evw.myNumID);
                    // isEnd values: 0 while waiting, 1 after an exception during polling, 2 when
                    // finished, and 3 when the service reports an error. It stays 0 if the poll
                    // limit is reached.
                    int isEnd = 0;
                    nvService.TVToolsResponseSendCommandPPC resPPC = null;
                    int icpt = 0;
                    while (isEnd == 0)
                    {
                        try
                        {
                            resPPC = evw.oserviceEVW.sendCommandPPCLoop1(evw.myNumID);
                            if (resPPC != null)
                            {
                                AjouteDebug("configureDeviceFromDatabase mess=" + resPPC.mess);
                                AjouteDebug("configureDeviceFromDatabase resMess =" + resPPC.resMess);
                                if (resPPC.resMess != null && resPPC.resMess.Count() > 0)
                                {
                                    AjouteDebug("configureDeviceFromDatabase resMess0 =" + resPPC.resMess[0]);
                                }
                                if (resPPC.mess == "finished" || resPPC.error != null)
                                {
                                    if (resPPC.mess == "finished")
                                    {
                                        isEnd = 2;
                                    }
                                    else
                                    {
                                        isEnd = 3;
                                    }
                                }
                            }
                        }
                        catch (Exception e3)
                        {
                            resPPC.error = e3.Message.ToString();
                            isEnd = 1;
                        }

                        // Each poll is followed by a one-second sleep while nothing has ended.
                        // After the 31st poll (icpt reaches 31), breakCommandPPC2 cancels the
                        // command and the loop exits with isEnd still 0, roughly thirty seconds in
                        // all.
                        icpt++;
                        if (icpt > 30)
                        {
                            evw.oserviceEVW.breakCommandPPC2(evw.myNumID);
                            break;
                        }

                        // No sleep once an end state is reached, so the loop exits at once.
                        if (isEnd == 0)
                            System.Threading.Thread.Sleep(1000);
                    }
                    AjouteDebug("configureDeviceFromDatabase fin=" + isEnd);
                    // The session is stopped whatever isEnd is; the outcome shows only in the
                    // debug log.
                    evw.oserviceEVW.StopSession1(evw.myNumID);
                }
                else
                {
                    AjouteDebug("configureDeviceFromDatabase cannot connect to everyWhere");
                }

                // "OK" is set regardless of isEnd or of whether the record write happened.
                tvtParams.command1 = "OK";
                return tvtParams;
            }
            catch (Exception e)
            {
                AjouteDebug("configureDeviceFromDatabase Exception error:" + e.Message);
                tvtParams.command1 = "error";
                return tvtParams;
            }
        }

        /// <summary>
        /// Compares the first minSegments backslash-separated segments, ignoring case. Example:
        /// "Root\Shop\a.mp4" and "root\SHOP\b" match on two segments and give true, while "Root"
        /// alone has one segment and gives false. A minSegments of 0 always gives true. A null
        /// argument throws on ToLower.
        /// </summary>
        public bool SharesPathPrefix(string str1, string str2, int minSegments = 2)
        {
            var s1 = str1.ToLower().Split('\\');
            var s2 = str2.ToLower().Split('\\');

            if (s1.Length < minSegments || s2.Length < minSegments)
                return false;

            for (int i = 0; i < minSegments; i++)
            {
                if (s1[i] != s2[i])
                    return false;
            }

            return true;
        }


        // search level playlist
        private void searchLevelPlaylist(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams, string name, int mode)
        {
            // Searches media items by name and mode, drops archived ones, then keeps those the
            // user can access and that pass the folder check. Kept item paths go to command2 and
            // their ids to command3. Existing text in those fields is kept and appended to.
            // Exceptions are only logged, so results added before the failure remain.
            try
            {
                // The path of the user's database starting level is the reference for the prefix
                // check below.
                string mediaDatabase = getFullMediaItemName1(v, v.tvtUser.startingLevelDatabase, "");

                List<QuaviZo.sources.MediaItems> mis = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromTextSQL(name, mode, 0, 2, "", null, 0, null, false);
                if (mis != null)
                    mis = mis.Where(m => m.archived == false).ToList();

                AjouteDebug("searchLevelPlaylist name=" + name + " headDatabasename=" + mediaDatabase);

                // The access check uses mode 0 when the search mode is 1, and the search mode
                // unchanged otherwise.
                int modee = mode;
                if (mode == 1)
                    modee = 0;

                if (mis != null && mis.Count > 0)
                {
                    for (int i = 0; i < mis.Count; i++)
                    {
                        String nameItem = getFullMediaItemName1(v, mis[i].compteur, "");
                        nameItem = nameItem.TrimEnd(new char[] { '\\' });
                        AjouteDebug("name1=" + nameItem);
                        
                        if(verifyIfUserCanAccessMedia(v, nameItem, modee, false, null, false) != null)
                        {
                            bool todo = false;

                            // Paths containing any of these folder markers (matched
                            // case-insensitively anywhere in the path) are kept only when their
                            // first two segments match the user's database path. Any other
                            // accessible item is kept without that check.
                            if (nameItem.ToLower().Contains("_rubriques") == true ||
                                nameItem.ToLower().Contains("_modeles") == true ||
                                nameItem.ToLower().Contains("DIFFUSIONS_BURALISTES".ToLower()) == true ||
                                nameItem.ToLower().Contains("Diffusions_Automatiques".ToLower()) == true)
                            {
                                if (SharesPathPrefix(nameItem, mediaDatabase, 2))
                                {
                                    AjouteDebug("searchLevelPlaylist OUI name1=" + nameItem + " compare avec " + mediaDatabase);
                                    todo = true;
                                }
                                else
                                {
                                    AjouteDebug("searchLevelPlaylist NON name1=" + nameItem + " compare avec " + mediaDatabase);
                                }
                            }
                            else
                            {
                                AjouteDebug("searchLevelPlaylist pas verif pour name1=" + nameItem + " compare avec " + mediaDatabase);
                                todo = true;
                            }
                            if (todo)
                            {
                                // Separators are added only between entries, so command2 and
                                // command3 stay aligned: the nth path matches the nth id.
                                if (tvtParams.command2 != "")
                                    tvtParams.command2 += ";";
                                tvtParams.command2 += nameItem;

                                if (tvtParams.command3 != "")
                                    tvtParams.command3 += ";";
                                tvtParams.command3 += mis[i].compteur;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("searchLevelPlaylist Exception error:" + e.Message);
            }
        }

        /// <summary>
        /// Climbs recursively from level through each record's level field. It returns true when it
        /// meets the user's startingLevel, and false on reaching 0 or a missing record. Example:
        /// with starting level 5 and chain 12 → 7 → 5, it returns true at 5. With a startingLevel
        /// of 0, the chain always runs out and the result is false.
        /// </summary>
        private bool chercheSiScheduleLevelDansUserLevel(myViewBag v, int level)
        {
            if (level == 0)
                return false;

            if (v.tvtUser.startingLevel != 0)
            {
                if (level == v.tvtUser.startingLevel)
                {
                    return true;
                }
            }

            List<QuaviZo.sources.ScheduleLevels> sll2 = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, level, 0, "");
            if (sll2 != null && sll2.Count > 0)
            {
                return chercheSiScheduleLevelDansUserLevel(v, sll2[0].level);
            }

            return false;
        }

        private void searchLevelUser(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams, string name)
        {
            // Clears command2 and command3, then lists users matching name. It keeps a user when
            // the caller is on a fixed account list or when findIfUserIsAUserOfAdmin reports that
            // the user belongs to idUser. Exceptions are only logged.
            try
            {
                AjouteDebug("searchLevelUser for " + name);
                tvtParams.command2 = "";
                tvtParams.command3 = "";
                List<QuaviZo.sources.TVTUser> t1 = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, 0, 2, name);

                if (t1 != null)
                {
                    // The ownership check normally uses the caller's own id. When bit 16 of
                    // webAccessRights is set and Admin is nonzero, the caller's admin id is used
                    // instead.
                    int idUser = v.tvtUser.Compteur;
                    if (v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 16) == true)
                    {
                        if (v.tvtUser.Admin != 0)
                        {
                            idUser = v.tvtUser.Admin;
                        }
                    }

                    for (int j = 0; j < t1.Count; j++)
                    {
                        bool doitc = false;
                        // Accounts on this fixed list get every matching user, with no ownership
                        // check.
                        if (v.tvtUser.email == "admin1@mail.example" ||
                            v.tvtUser.email.ToLower() == "admin2@mail.example" ||
                            v.tvtUser.email.ToLower() == "admin3@mail.example" ||
                            v.tvtUser.email.ToLower() == "admin4@mail.example" ||
                            v.tvtUser.email.ToLower() == "admin5@mail.example")
                        {
                            doitc = true;
                        }
                        else
                        {
                            if (findIfUserIsAUserOfAdmin(v, t1[j].Compteur, idUser) == true)
                            {
                                doitc = true;
                            }
                        }

                        if (doitc == true)
                        {
                            if (tvtParams.command2 != "")
                                tvtParams.command2 += ";";
                            // Entries take the display form "Name(email)"; the ids in command3 sit
                            // at the same positions.
                            tvtParams.command2 += t1[j].Name + "(" + t1[j].email + ")";

                            if (tvtParams.command3 != "")
                                tvtParams.command3 += ";";
                            tvtParams.command3 += t1[j].Compteur;
                        }
                    }
                }
                else
                {
                    AjouteDebug("searchLevelUser null");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("searchLevelPlaylist Exception error:" + e.Message);
            }
        }

        // search level schedule
        private void searchLevelSchedule(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams, string name)
        {
            try
            {
                // Keeps levels whose name contains the search text (ignoring case) and whose
                // parent chain reaches the user's starting level. Kept names go to command2 and
                // ids to command3. Unlike searchLevelUser, it does not clear those fields first.
                List<QuaviZo.sources.ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, 0, 2, name);

                if (sll != null && sll.Count > 0)
                {
                    for (int j = 0; j < sll.Count; j++)
                    {
                        if (sll[j].name.ToLower().Contains(name.ToLower()))
                        {
                            // The climb starts at the level's parent (sll[j].level). A level is
                            // therefore kept when its parent or a higher ancestor is the user's
                            // starting level.
                            if (chercheSiScheduleLevelDansUserLevel(v, sll[j].level) == true)
                            {
                                if (tvtParams.command2 != "")
                                    tvtParams.command2 += ";";
                                tvtParams.command2 += sll[j].name;

                                if (tvtParams.command3 != "")
                                    tvtParams.command3 += ";";
                                tvtParams.command3 += sll[j].compteur;
                            }
                        }
                    }
                }
                else
                {
                    AjouteDebug("searchLevelSchedule sll=null!");
                }
            }
            catch (Exception e)
            {
                AjouteDebug("searchLevelPlaylist Exception error:" + e.Message);
            }
        }

        private QuaviZo.sources.TVTAwesomiumParams importeUtilisateurs(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            // Creates one user account per spreadsheet row. Columns A and B joined with a space
            // form Name, column C is the email, and column D is both hashed into Password and
            // stored in info. Every other setting is copied from a template user loaded by a fixed
            // id.
            try
            {
                AjouteDebug("importeUtilisateurs");
                if ((v == null) || (v.tvtUser == null))
                {
                    return null;
                }

                if (v.userEmail == "")
                {
                    return null;
                }

                if (v.tvtUser.R.rights[Right.droitrightApiWebWFMConfigurerPCRights_41] == 0)
                {
                    return null;
                }

                // The configuration object comes from application state. Its applicationDir
                // locates the spreadsheet, which must exist or LoadDocument throws.
                QuaviZo.sources.configuration c = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                String dir = c.applicationDir;
                String file = dir + "\\Liste_users_TvTools.xlsx";

                DevExpress.Spreadsheet.Workbook workbook = new DevExpress.Spreadsheet.Workbook();
                workbook.LoadDocument(file);
                DevExpress.Spreadsheet.Worksheet mySheet = workbook.Worksheets[0];
                workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[0];
                int idadmin = 1961;

                QuaviZo.sources.TVTUser adminUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(idadmin);
                if (adminUser != null)
                {
                    adminUser.putArgument();
                    String adresse1 = "";
                    // Reads rows 2 through 186 (i < 187) of the first worksheet; row 1 is skipped.
                    for (int i = 2; i < 187; i++)
                    {
                        adresse1 = "A" + i;
                        var cell = mySheet.Cells[adresse1];
                        String s1 = cell.Value.ToString();

                        adresse1 = "B" + i;
                        cell = mySheet.Cells[adresse1];
                        String s2 = cell.Value.ToString();

                        adresse1 = "C" + i;
                        cell = mySheet.Cells[adresse1];
                        String s3 = cell.Value.ToString();

                        adresse1 = "D" + i;
                        cell = mySheet.Cells[adresse1];
                        String s4 = cell.Value.ToString();

                        AjouteDebug("importeUtilisateurs " + s1 + " " + s2 + " " + s3);

                        TVTUser u = new TVTUser();
                        u.email = s3;
                        u.Name = s1 + " " + s2;
                        u.Password = v.myTVTHelper.passwordHash(s4);
                        u.Admin = adminUser.Compteur;
                        u.info = s4;
                        u.startingLevel = adminUser.startingLevel;
                        u.startingLevelDesigns = adminUser.startingLevelDesigns;
                        u.startingLevelCommands = adminUser.startingLevelCommands;
                        u.startingLevelGroups = adminUser.startingLevelGroups;
                        u.startingLevelDashboard = adminUser.startingLevelDashboard;
                        u.startingLevelTemplates = adminUser.startingLevelTemplates;
                        u.startingLevelDatabase = adminUser.startingLevelDatabase;
                        u.startingLevelTemplates1 = adminUser.startingLevelTemplates1;
                        u.startingLevelTemplates1b = adminUser.startingLevelTemplates1b;
                        u.startingLevelVideos = adminUser.startingLevelVideos;
                        u.startingLevelMD = adminUser.startingLevelMD;
                        u.startingLevelmz = adminUser.startingLevelmz;
                        u.Groupe = adminUser.Groupe;
                        u.company_ID = v.myTVTHelper.TVT.myCompanyID;
                        u.flag = adminUser.flag;
                        u.rightString = adminUser.rightString;
                        // Rights are copied from the template and then the configure-PC right is
                        // cleared before being saved into rightString. Imported users therefore
                        // fail the right check that gates these operations.
                        u.R.chargeRights(adminUser.rightString);
                        u.R.rights[Right.droitrightApiWebWFMConfigurerPCRights_41] = 0;
                        u.rightString = u.R.saveRights();
                        u.referencedUser = adminUser.referencedUser;
                        u.bookingConfigurationNum = adminUser.bookingConfigurationNum;
                        u.param1 = adminUser.param1;
                        u.param2 = adminUser.param2;
                        u.param3 = adminUser.param3;
                        u.param4 = adminUser.param4;
                        u.param5 = adminUser.param5;
                        u.headLevel = adminUser.headLevel;
                        u.headLevelDesigns = adminUser.headLevelDesigns;
                        u.headLevelVideos = adminUser.headLevelVideos;
                        u.headLevelTemplates = adminUser.headLevelTemplates;
                        u.headLevelDatabase = adminUser.headLevelDatabase;
                        u.headLevelTemplates1b = adminUser.headLevelTemplates1b;
                        // Each row is added as soon as it is built. An exception on any row stops
                        // the import, leaves the rows already added in place, and returns "Error:
                        // unknown error".
                        v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(u, v.myTVTHelper.TVT.selectedCompaniesLevel);
                    }
                }

                // If the template user is not found, nothing is imported and tvtParams returns
                // unchanged.
                return tvtParams;
            }
            catch (Exception e)
            {
                AjouteDebug("importeUtilisateurs Exception error:" + e.Message);
                tvtParams.command1 = "Error: unknown error";
                return tvtParams;
            }
        }

        private QuaviZo.sources.TVTAwesomiumParams getInfosFromClouds(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            // Puts the scanner stats file into command1 and a name taken from the pull-mode file
            // into command5. command6 gets a semicolon list of key=value status entries, and var1
            // gets an integer from the everywhere service, or -1 when that is unavailable.
            try
            {
                AjouteDebug("getInfosFromClouds");
                if ((v == null) || (v.tvtUser == null))
                {
                    return null;
                }

                if (v.userEmail == "")
                {
                    return null;
                }

                if (v.tvtUser.R.rights[Right.droitrightApiWebWFMConfigurerPCRights_41] == 0)
                {
                    return null;
                }

                // The stats file must exist; otherwise StreamReader throws and the call ends with
                // "Error: unknown error".
                String file = TVToolsDir + "\\prive\\dotnet\\TVTSchedulerScanner\\stats.xml";
                StreamReader sr = new StreamReader(file);
                //TVTAwesomiumParams -> command1
                tvtParams.command1 = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                String file2 = mediasDir + "\\trans\\startPullMode.txt";
                String temp1 = "";
                //TVTAwesomiumParams -> command5
                if (System.IO.File.Exists(file2))
                {
                    sr = new StreamReader(file2);
                    temp1 = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    // Keeps the text from "synchro" up to, but not including, ".zip". For example,
                    // "get synchro_12.zip done" gives "synchro_12". If either marker is missing,
                    // command5 is left as it was.
                    int w1 = temp1.IndexOf("synchro");
                    if (w1 != -1)
                    {
                        temp1 = temp1.Substring(w1);
                        w1 = temp1.IndexOf(".zip");
                        if (w1 != -1)
                        {
                            temp1 = temp1.Substring(0, w1);
                            tvtParams.command5 = temp1;
                        }                        
                    }
                }

                String file3 = TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\status.txt";
                if (System.IO.File.Exists(file3))
                {
                    // The last write time is formatted as day/month/year hours:minutes with the
                    // fr-FR culture and placed before the file content in the entry.
                    CultureInfo cul = new CultureInfo("fr-FR");
                    FileInfo fi1 = new FileInfo(file3);
                    var lastModDate = fi1.LastWriteTime.ToString("dd/MM/yyyy HH:mm", cul);

                    sr = new StreamReader(file3);
                    // command6 is appended to and never cleared here, so any earlier content stays
                    // in front.
                    tvtParams.command6 += "statusScanner=" + lastModDate + "," + sr.ReadToEnd() + ";";
                    sr.Close();
                    sr.Dispose();
                }

                String file4 = TVToolsDir + "\\prive\\temp\\TVTSchedulerService.txt";
                if (System.IO.File.Exists(file4))
                {
                    CultureInfo cul = new CultureInfo("fr-FR");
                    FileInfo fi1 = new FileInfo(file4);
                    var lastModDate = fi1.LastWriteTime.ToString("dd/MM/yyyy HH:mm", cul);
                    tvtParams.command6 += "statusService=" + lastModDate + ";";
                }

                // For each named process, the entry is 1 if at least one instance is running and 0
                // otherwise.
                Process[] pname = Process.GetProcessesByName("TVTSchedulerScanner");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "scanner=1;";
                }
                else
                {
                    tvtParams.command6 += "scanner=0;";
                }

                pname = Process.GetProcessesByName("TVTSchedulerScannerLauncher");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "launcher=1;";
                }
                else
                {
                    tvtParams.command6 += "launcher=0;";
                }

                pname = Process.GetProcessesByName("TVTBooking");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "tvtbooking=1;";
                }
                else
                {
                    tvtParams.command6 += "tvtbooking=0;";
                }

                pname = Process.GetProcessesByName("TVTBooking2");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "tvtbooking2=1;";
                }
                else
                {
                    tvtParams.command6 += "tvtbooking2=0;";
                }

                pname = Process.GetProcessesByName("TVTSchedulerCommand");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "command=1;";
                }
                else
                {
                    tvtParams.command6 += "command2=0;";
                }

                pname = Process.GetProcessesByName("PlayerBK");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "playerbk=1;";
                }
                else
                {
                    tvtParams.command6 += "playerbk=0;";
                }

                pname = Process.GetProcessesByName("OffScreenViewer");
                if (pname.Length != 0)
                {
                    tvtParams.command6 += "offscreenviewer=1;";
                }
                else
                {
                    tvtParams.command6 += "offscreenviewer=0;";
                }

                System.ServiceProcess.ServiceController statTvtSchedulersService = null;
                String serviceName = "TVTSchedulerService";
                // Reading Status throws when the service is not installed. That case, and any
                // status other than Running, give service=0.
                try
                {
                    statTvtSchedulersService = new System.ServiceProcess.ServiceController(serviceName);
                     if(statTvtSchedulersService != null)
                     {
                         if (statTvtSchedulersService.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                         {
                             tvtParams.command6 += "service=1;";
                         }
                         else
                         {
                             tvtParams.command6 += "service=0;";
                         }
                     }else
                     {
                         tvtParams.command6 += "service=0;";
                     }
                }
                catch
                {
                    tvtParams.command6 += "service=0;";
                }

                everyWhereConnection evw = configureEVW(v, true);
                if (evw.status == true)
                {
                    // The reply text is parsed as an integer. A null or non-numeric reply throws,
                    // which ends in the error result with command1 overwritten and the other
                    // fields already filled.
                    nvService.TVToolsResponse res = evw.oserviceEVW.genericMethod(33, 0, 0, "", "");
                    if (res != null)
                    {
                        tvtParams.var1 = int.Parse(res.res);
                    }
                    else
                    {
                        tvtParams.var1 = -1;
                    }
                    // The session is stopped after the single query, whether the reply was null or
                    // not.
                    evw.oserviceEVW.StopSession1(evw.myNumID);
                }
                else
                {
                    // pas connecté
                    tvtParams.var1 = -1;
                }
                return tvtParams;
            }
            catch (Exception e)
            {
                AjouteDebug("getInfosFromClouds Exception error:" + e.Message);
                tvtParams.command1 = "Error: unknown error";
                return tvtParams;
            }
        }
    }
}
