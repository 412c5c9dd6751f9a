/*
 * Lets authenticated web clients edit, paste and update master-database records and send commands
 * to display devices (diffuseurs), and builds Power BI embed tokens. Database endpoints clean up
 * the posted name, check media access, build a sanitized XML path under mediasDir and pass the
 * work to shared helpers such as masterDbPasteTVT or UpdateOrder3. The device-sending paths
 * resolve target devices through the user's schedule levels (getScheduleLevels) and the everyWhere
 * device list (connectToEveryWhere), then push one multi-command through the everyWhere service.
 * Most public methods log progress with AjouteDebug and return null or an "error: ..." string
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.IO;
using System.Data;
using QuaviZo.sources;
using System.Threading.Tasks;
using System.Web;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Pastes a posted list into a master database XML file and returns the resulting
        /// employees, or null if the view bag is missing, access is refused or an exception is
        /// thrown. The trailing slash is trimmed before transString so that the access check and
        /// the file path both use the same cleaned name.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public List<DorvoMex.Models.Employee> masterDbPaste(DorvoMex.Models.MasterDbPasteList el)
        {
            try
            {
                AjouteDebug("masterDbPaste name=" + el.name);
                Models.myViewBag v = getViewBag(true);
                if (v == null) return null;
                string name = el.name.TrimEnd('/');
                name = transString(name, false);
                // This access check passes true as its fourth argument, as UpdateOrder3 does,
                // while sendCommandFromPlayList passes false; a null result stops the paste before
                // any file path is built.
                if (verifyIfUserCanAccessMedia(v, name + ".xml", 5, true, null, false) == null) return null;
                string source = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                source = sanitizeFilename(source);
                return masterDbPasteTVT(el, source);
            }
            catch (Exception Exc)
            {
                AjouteDebug("masterDbPaste Exception error:" + Exc.Message.ToString());
                return null;
            }
        }

        /// <summary>
        /// Wraps a single posted employee in an EmployeeList so it can go through UpdateOrder3 with
        /// validateChange false. It returns only the first employee of the result, or null when
        /// UpdateOrder3 fails or returns an empty list.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public DorvoMex.Models.Employee UpdateOrder6(string name, int type, bool mustUpdateModel, int databaseId, DorvoMex.Models.Employee e)
        {
            AjouteDebug("UpdateOrder6 name=" + name + " mustUpdateModel=" + mustUpdateModel.ToString() + " databaseId=" + databaseId);
            DorvoMex.Models.EmployeeList el = new DorvoMex.Models.EmployeeList();
            el.type = type;
            el.name = name;
            el.mustUpdateModel = mustUpdateModel;
            el.employees.Add(e);
            el = UpdateOrder3(el, false, databaseId);
            if (el == null || el.employees == null || el.employees.Count == 0) return null;
            return el.employees[0];
        }

        /// <summary>
        /// Same as UpdateOrder6, but the caller sends the whole EmployeeList; even if several
        /// employees are posted, only the first one from UpdateOrder3's result is returned.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public DorvoMex.Models.Employee UpdateOrder7(int databaseId, DorvoMex.Models.EmployeeList el)
        {
            AjouteDebug("UpdateOrder7 name=" + el.name + " mustUpdateModel=" + el.mustUpdateModel.ToString() + " databaseId=" + databaseId);
            el = UpdateOrder3(el, false, databaseId);
            if (el == null || el.employees == null || el.employees.Count == 0) return null;
            return el.employees[0];
        }

        /// <summary>
        /// Adds id to devices only if an equal string is not already there, so the list keeps
        /// first-seen order without duplicates. The comparison is ordinal and case-sensitive, so
        /// "A\\x" and "a\\x" are both kept.
        /// </summary>
        private void ajouteAListeString(string id, ref List<string> devices)
        {
            if (devices.Count == 0)
            {
                devices.Add(id);
                return;
            }
            bool trouve = devices.Any(cus => cus == id);
            if (!trouve)
            {
                devices.Add(id);
                return;
            }
        }

        /// <summary>
        /// Lists the media items that a keyword search over the master databases selects, as a
        /// comma-joined string of unique full names. It returns "" when nothing matches, and an
        /// "error: ..." string on bad input, a missing view bag or an exception.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public string testMulticastKeywords(string keywords)
        {
            // validateString is called with false here, while sendCommandFromPlayList calls it
            // with true; -1 rejects the keywords before any lookup.
            if (validateString(keywords, false) == -1) return "error: no keywords1";
            try
            {
                Models.myViewBag v = getViewBag(true);
                if (v == null) return "error: no ViewBag";
                if (keywords == "" || keywords == null)
                {
                    return "error: no keywords";
                }
                // An empty database name is passed, so the search is driven only by the keywords.
                string name = "";
                List<int> res = getSelectedMasterDB(v, name, keywords, false);
                AjouteDebug("testMulticastKeywords count=" + res.Count);
                if (res.Count > 0)
                {
                    List<string> devices = new List<string>();
                    for (int i = 0; i < res.Count; i++)
                    {
                        // Each matched id is turned into a full media item name; the trailing
                        // backslash is trimmed so that the same item reached with or without it is
                        // de-duplicated as one name. For example, "Shop\\news\\" and "Shop\\news"
                        // both give "Shop\\news".
                        string fullName = getFullMediaItemName1(v, res[i], "");
                        fullName = fullName.TrimEnd('\\');
                        ajouteAListeString(fullName, ref devices);
                    }
                    // Joins with commas: devices ["A","B"] gives "A,B". A name that itself
                    // contains a comma cannot be told apart in this output.
                    string returnvalue = "";
                    if (devices.Count > 0)
                    {
                        for (int i = 0; i < devices.Count; i++)
                        {
                            if (returnvalue != "") returnvalue += ",";
                            returnvalue += devices[i];
                        }
                    }
                    AjouteDebug("testMulticastKeywords return " + returnvalue);
                    return returnvalue;
                }
            }
            catch (Exception Exc)
            {
                AjouteDebug("testMulticastKeywords Exception error:" + Exc.Message.ToString());
                return "error: exception: " + Exc.Message;
            }
            return "";
        }

        /// <summary>
        /// Sends a command about one record of a playlist database to every device attached to the
        /// schedule level that owns the database. It first checks access, reads the record to find
        /// its overlay mode and tvtlast value, connects to everyWhere, resolves the devices and
        /// then sends one multi-command. On success it returns "OK: devices list: " followed by the
        /// device names joined by semicolons.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public string sendCommandFromPlayList(string name, int masterDBId, int command, string param)
        {
            if (validateString(param, true) == -1) return "error: bad param";
            try
            {
                AjouteDebug("sendCommandFromPlayList name=" + name + " masterDBId=" + masterDBId + " command=" + command + " param=" + param);
                Models.myViewBag v = getViewBag(true);
                if (v == null) return "error: no viewbag";
                name = name.TrimEnd('/');
                name = transString(name, false);
                // The fourth argument here is false, unlike in masterDbPaste and UpdateOrder3.
                if (verifyIfUserCanAccessMedia(v, name + ".xml", 5, false, null, false) == null)
                {
                    return "error: cannot access this media";
                }
                string source = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                source = sanitizeFilename(source);
                myXML res = new myXML();
                res = res.loadMyXML(source);
                string lastTVT = "";
                // The overlay mode is 1 or 0, or -1 when the file has no usable records; lastTVT
                // is filled by reference only when the record has a tvtlast field.
                int modeOverlay = testeSiRecordEstUnOverlay(res, masterDBId, ref lastTVT);
                // Builds the database URL that devices receive. Backslashes become slashes and
                // spaces become %20, so "Shop A\\news" gives
                // "TVTCloud:/medias/misc/databases/Shop%20A/news.xml". Other characters are not
                // escaped.
                string pathName = name.Replace("\\", "/");
                pathName = pathName.Replace(" ", "%20");
                string databaseUrl = "TVTCloud:/medias/misc/databases/" + pathName + ".xml";
                AjouteDebug("sendCommandFromPlayList source=" + source + " databaseUrl=" + databaseUrl + " modeOverlay=" + modeOverlay);
                // The everyWhere connection must succeed before devices are resolved, because the
                // same connection's service object sends the command later.
                everyWhereConnection eConnect = configureEVW(v, false);
                if (!eConnect.status)
                {
                    AjouteDebug("sendCommandFromPlayList cannot connect to everyWhere");
                    return "error: cannot connect to everyWhere";
                }
                AjouteDebug("sendCommandFromPlayList P1");
                List<QuaviZo.sources.masterDBtoScheduleParam> lstparams = new List<QuaviZo.sources.masterDBtoScheduleParam>();
                QuaviZo.sources.masterDBtoScheduleParam param1 = new QuaviZo.sources.masterDBtoScheduleParam();
                // The schedule name is the folder that holds the database. For
                // "Shop\\Lobby\\news", GetDirectoryName gives "Shop\\Lobby", and that is matched
                // against schedule full names in getdeviceIdsFromMasterDBs. A database at the root
                // gives an empty string.
                param1.masterDbName = Path.GetDirectoryName(name);
                param1.masterDBRecordId = masterDBId;
                lstparams.Add(param1);
                // emergency is false, so only devices whose level is exactly the matching schedule
                // level are returned, not devices in sub-levels.
                QuaviZo.sources.masterDBtoScheduleResult result = getdeviceIdsFromMasterDBs(v, lstparams, false);
                if (result == null || result.deviceIds == null || result.deviceIds.Count == 0)
                {
                    AjouteDebug("sendCommandFromPlayList no device found");
                    return "error: no device found";
                }
                AjouteDebug("sendCommandFromPlayList P2");
                string diffuseursName = "";
                // The command is fields separated by '¤' and ends with a trailing '¤': code 110,
                // overlay mode, database URL, record id, command number and lastTVT, in that
                // order. Devices read the fields by position, so the order must not change.
                string cmd = "110" + '¤' + modeOverlay + '¤' + databaseUrl + '¤' + masterDBId + '¤' + command + '¤' + lastTVT + '¤';
                List<DorvoMex.nvService.everyWhereMultiCommand> multicommand = new List<DorvoMex.nvService.everyWhereMultiCommand>();
                DorvoMex.nvService.everyWhereMultiCommand onemulti = new DorvoMex.nvService.everyWhereMultiCommand();
                onemulti.commande = cmd;
                onemulti.deviceIds = result.deviceIds.ToArray();
                // A single multi-command carries every resolved device id, so all targets are
                // reached in one service call.
                onemulti.type = 0;
                multicommand.Add(onemulti);
                eConnect.oserviceEVW.sendMultiCommand(multicommand.ToArray());
                diffuseursName += String.Join(";", result.deviceNames);
                AjouteDebug("sendCommandFromPlayList " + cmd + " envoyée sur diffuseurs:" + diffuseursName);
                return "OK: devices list: " + diffuseursName;
            }
            catch (Exception Exc)
            {
                AjouteDebug("sendCommandFromPlayList Exception error:" + Exc.Message.ToString());
                return "error: " + Exc.Message;
            }
        }

        /// <summary>
        /// Finds the record whose id field (field 0) equals masterDBId and tells whether it is an
        /// overlay. It returns -1 when the file has fewer than two fields or no records. It returns
        /// 1 only for a record titled "TVTWidgetSocial..." whose tvtparam1 field decodes to
        /// parameters with var5 &gt;= 1. Every other case returns 0, including a missing id, a
        /// failed parse and an exception.
        /// </summary>
        private int testeSiRecordEstUnOverlay(QuaviZo.sources.myXML res, int masterDBId, ref string tvtlast)
        {
            try
            {
                if (res == null || res.fields == null || res.fields.Count < 2 || res.fields[0].records == null || res.fields[0].records.Count == 0)
                {
                    AjouteDebug("testeSiRecordEstUnOverlay no record!!");
                    return -1;
                }
                AjouteDebug("testeSiRecordEstUnOverlay  loaded");
                //on cherche l'ld dans le champs id
                for (int i = 0; i < res.fields[0].records.Count; i++)
                {
                    // An id that does not parse stays 0, so such a record matches only when
                    // masterDBId is 0.
                    int id = 0;
                    try
                    {
                        id = int.Parse(res.fields[0].records[i].val);
                    }
                    catch
                    {
                    }
                    if (masterDBId == id)
                    {
                        AjouteDebug("testeSiRecordEstUnOverlay id=" + masterDBId + " found");
                        // 0 is used as the not-found marker, so a "titre" or "tvtparam1" field at
                        // index 0 is treated as absent.
                        int fieldIdTitre = 0;
                        int fieldIdtvtparam1 = 0;
                        for (int j = 0; j < res.fields.Count; j++)
                        {
                            if (res.fields[j].name == "titre")
                            {
                                fieldIdTitre = j;
                            }
                            if (res.fields[j].name == "tvtparam1")
                            {
                                fieldIdtvtparam1 = j;
                            }
                            // tvtlast is set while scanning the fields, before the title test, so
                            // the caller gets it even when the record turns out not to be an
                            // overlay.
                            if (res.fields[j].name == "tvtlast")
                            {
                                tvtlast = res.fields[j].records[i].val;
                            }
                        }
                        if (fieldIdTitre != 0 && fieldIdtvtparam1 != 0)
                        {
                            string title = res.fields[fieldIdTitre].records[i].val;
                            if (title.StartsWith("TVTWidgetSocial"))
                            {
                                AjouteDebug("c'est un widgetsocial " + title);
                                string base64 = res.fields[fieldIdtvtparam1].records[i].val;
                                if (base64 != "")
                                {
                                    // tvtparam1 holds the widget parameters as base64 of UTF-8
                                    // text; invalid base64 throws, is caught below, and the method
                                    // returns 0.
                                    byte[] base64EncodedBytes2 = System.Convert.FromBase64String(base64);
                                    string gp1Data = System.Text.Encoding.UTF8.GetString(base64EncodedBytes2);
                                    TVTAwesomiumParams gp1 = new TVTAwesomiumParams();
                                    TVTAwesomiumParams gp2 = gp1.loadFromString(gp1Data);
                                    if (gp2 == null)
                                    {
                                        AjouteDebug("testeSiRecordEstUnOverlay cannot serialize aweParams error=" + gp1.error);
                                        return 0;
                                    }
                                    AjouteDebug("testeSiRecordEstUnOverlay gp1.var5=" + gp2.var5);
                                    // For example var5 = 2 gives 1 (overlay), and var5 = 0 gives
                                    // 0.
                                    if (gp2.var5 >= 1) return 1;
                                    return 0;
                                }
                                else
                                {
                                    AjouteDebug("testeSiRecordEstUnOverlay no base64 datas in field " + fieldIdtvtparam1 + " of record " + i);
                                }
                            }
                            else
                            {
                                AjouteDebug("testeSiRecordEstUnOverlay ce n'est pas un overlay:" + title);
                            }
                        }
                        else {
                            AjouteDebug("testeSiRecordEstUnOverlay pas de titre ou de tvtparam1");
                        }
                    }
                }
                AjouteDebug("testeSiRecordEstUnOverlay cannot find id=" + masterDBId);
            }
            catch (Exception Exc)
            {
                AjouteDebug("testeSiRecordEstUnOverlay Exception error:" + Exc.Message.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Collects the devices whose level equals level, then recurses into every schedule level
        /// whose parent field (.level) equals level, so a whole subtree of levels is gathered into
        /// resSR. For example, if level 7 has children 8 and 9, devices on 7, 8, 9 and their
        /// descendants are added. The level links must form a tree, or the recursion would never
        /// end. resSR is created lazily, so null comes back when no device is found anywhere in the
        /// subtree.
        /// </summary>
        private masterDBtoScheduleResult getdeviceIdsFromSL2(Models.myViewBag v, Dictionary<int, ScheduleLevels> sll, List<TVToolsResponseComputersEVW> devicesList, int level, masterDBtoScheduleResult resSR)
        {
            AjouteDebug("getdeviceIdsFromSL2s level=" + level);
            for (int k = 0; k < devicesList.Count; k++)
            {
                if (devicesList[k].level == level)
                {
                    if (resSR == null)
                    {
                        resSR = new masterDBtoScheduleResult();
                    }
                    AjouteDebug("getdeviceIdsFromSL2s trouvé level pour diffuseur: " + devicesList[k].PCName + " id=" + devicesList[k].counterID);
                    resSR.deviceIds.Add(devicesList[k].counterID);
                    resSR.deviceNames.Add(devicesList[k].PCName);
                    resSR.deviceLevelIds.Add(devicesList[k].level);
                }
            }
            foreach (int k0 in sll.Keys)
            {
                if (sll[k0].level == level)
                {
                    resSR = getdeviceIdsFromSL2(v, sll, devicesList, k0, resSR);
                }
            }
            return resSR;
        }

        /// <summary>
        /// Resolves a comma-separated target list into devices. A negative entry names a device by
        /// counterID, and a positive entry names a schedule level whose whole subtree is added
        /// through getdeviceIdsFromSL2. For "-12,5", device 12 is added and then every device under
        /// level 5. The schedule levels and device list are fetched lazily, at most once each.
        /// Entries that do not parse, or are 0, are skipped; a device reached twice is added twice;
        /// a failed fetch returns null and drops any devices gathered so far.
        /// </summary>
        private masterDBtoScheduleResult getdeviceIdsFromSL(Models.myViewBag v, string command4, masterDBtoScheduleResult resSR)
        {
            //regarde dans les diffuseurs les level
            try
            {
                AjouteDebug("getdeviceIdsFromSL command4=" + command4);
                // An empty or null list returns the incoming resSR unchanged, so callers can chain
                // results.
                if (command4 == null || command4 == "") return resSR;
                Dictionary<int, ScheduleLevels> sll = null;
                List<TVToolsResponseComputersEVW> devicesList = null;

                List<string> ls = command4.Split(',').ToList();
                if(ls != null && ls.Count > 0)
                {
                    for (int i = 0; i < ls.Count; i++)
                    {
                        int id = 0;
                        try
                        {
                            id = int.Parse(ls[i]);
                        }
                        catch { }
                        if (id != 0)
                        {
                            AjouteDebug("getdeviceIdsFromSL id=" + id);
                            if (id < 0)
                            {
                                id = -id;
                                if (devicesList == null)
                                {
                                    AjouteDebug("getdeviceIdsFromSL before");
                                    devicesList = v.myTVTHelper.connectToEveryWhere();
                                    AjouteDebug("getdeviceIdsFromSL after");
                                    if (devicesList == null)
                                    {
                                        AjouteDebug("getdeviceIdsFromSL cannot get devices!!");
                                        return null;
                                    }
                                    AjouteDebug("getdeviceIdsFromSL devicesList get, count=" + devicesList.Count);
                                }
                                // An empty device list aborts the whole resolution with null, not
                                // just this entry.
                                if (devicesList.Count == 0)
                                {
                                    AjouteDebug("getdeviceIdsFromSL no device!!");
                                    return null;
                                }
                                for (int k = 0; k < devicesList.Count; k++)
                                {
                                    if (devicesList[k].counterID == id)
                                    {
                                        if (resSR == null)
                                        {
                                            resSR = new masterDBtoScheduleResult();
                                        }
                                        AjouteDebug("getdeviceIdsFromSL2s trouvé diffuseur: " + devicesList[k].PCName + " id=" + devicesList[k].counterID);
                                        resSR.deviceIds.Add(devicesList[k].counterID);
                                        resSR.deviceNames.Add(devicesList[k].PCName);
                                        resSR.deviceLevelIds.Add(devicesList[k].level);
                                    }
                                }
                            }
                            else
                            {
                                if (sll == null)
                                {
                                    sll = v.myTVTHelper.getScheduleLevels(v.tvtUser, true);
                                    if (sll == null || sll.Count == 0)
                                    {
                                        AjouteDebug("getdeviceIdsFromSL no sll!");
                                        return null;
                                    }
                                }
                                // Positive ids that are not known schedule levels are ignored
                                // silently.
                                if (sll.ContainsKey(id))
                                {
                                    if (devicesList == null)
                                    {
                                        devicesList = v.myTVTHelper.connectToEveryWhere();
                                        AjouteDebug("getdeviceIdsFromSL after");
                                        if (devicesList == null)
                                        {
                                            AjouteDebug("getdeviceIdsFromSL cannot get devices!!");
                                            return null;
                                        }
                                        AjouteDebug("getdeviceIdsFromSL devicesList get, count=" + devicesList.Count);
                                    }
                                    resSR = getdeviceIdsFromSL2(v, sll, devicesList, id, resSR);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                AjouteDebug("getdeviceIdsFromMasterDBs Exception error:" + Exc.Message.ToString());
            }

            // After an exception, whatever was gathered before the failure is returned.
            return resSR;
        }

        /// <summary>
        /// For each requested database, it finds the first schedule level whose full name equals
        /// masterDbName (ignoring case) and adds that level's devices to one shared result.
        /// scheduleName and scheduleLevel keep the last match when several params match. It returns
        /// null when the list is empty, no schedule levels exist or the devices cannot be fetched.
        /// It returns an empty result when no name matches, and a partial result after an
        /// exception.
        /// </summary>
        private masterDBtoScheduleResult getdeviceIdsFromMasterDBs(Models.myViewBag v, List<masterDBtoScheduleParam> mdbsp, bool emergency)
        {
            //regarde dans les diffuseurs les plus proches des schedules concernés par le playlist
            masterDBtoScheduleResult result = new masterDBtoScheduleResult();
            try
            {
                if (mdbsp == null || mdbsp.Count == 0)
                {
                    AjouteDebug("getdeviceIdsFromMasterDBs no masterDBtoScheduleParam!");
                    return null;
                }
                AjouteDebug("getdeviceIdsFromMasterDBs P1");
                Dictionary<int, ScheduleLevels> sll = v.myTVTHelper.getScheduleLevels(v.tvtUser, true);
                List<TVToolsResponseComputersEVW> devicesList = null;
                if (sll == null || sll.Count == 0)
                {
                    AjouteDebug("getdeviceIdsFromMasterDBs no sll!");
                    return null;
                }
                AjouteDebug("getdeviceIdsFromMasterDBs P2");
                for (int i = 0; i < mdbsp.Count; i++)
                {
                    AjouteDebug("getdeviceIdsFromMasterDBs[" + i + "] name=" + mdbsp[i].masterDbName);
                    foreach (int level in sll.Keys)
                    {
                        if (String.Compare(mdbsp[i].masterDbName, sll[level].fullName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            AjouteDebug("!!!!!!!!!! getdeviceIdsFromMasterDBs trouve for level=" + level);
                            if (result == null)
                            {
                                result = new masterDBtoScheduleResult();
                            }
                            result.scheduleName = sll[level].fullName;
                            result.scheduleLevel = level;
                            if (devicesList == null)
                            {
                                devicesList = v.myTVTHelper.connectToEveryWhere();
                                AjouteDebug("getdeviceIdsFromMasterDBs after");
                                if (devicesList == null)
                                {
                                    AjouteDebug("getdeviceIdsFromMasterDBs cannot get devices!!");
                                    return null;
                                }
                                AjouteDebug("getdeviceIdsFromMasterDBs devicesList get, count=" + devicesList.Count);
                            }

                            AjouteDebug("!!!!!!!!!! getdeviceIdsFromMasterDBs trouve for level=" + level + "name=" + result.scheduleName);
                            for (int k = 0; k < devicesList.Count; k++)
                            {
                                // In emergency mode, devices are matched by name prefix: a
                                // device's level name is filled from the schedule levels when
                                // empty, then any device whose level name starts with the schedule
                                // name is taken. That covers the schedule and its sub-levels; for
                                // example "Shop" also matches "Shop\\Lobby", but also "Shops".
                                // Otherwise only devices sitting exactly on the matched level are
                                // taken. deviceLevelIds is not filled on either path.
                                if (emergency)
                                {
                                    if (devicesList[k].levelName == "")
                                    {
                                        int l = devicesList[k].level;
                                        if (sll.Keys.Contains(l))
                                        {
                                            // This writes the level name back into the cached
                                            // device list, so later params in the same call reuse
                                            // it.
                                            devicesList[k].levelName = sll[l].fullName;
                                        }
                                    }
                                    if (devicesList[k].levelName != "")
                                    {
                                        if (devicesList[k].levelName.StartsWith(result.scheduleName, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            AjouteDebug("getdeviceIdsFromMasterDBs trouvé level pour diffuseur: " + devicesList[k].PCName + " id=" + devicesList[k].counterID);
                                            result.deviceIds.Add(devicesList[k].counterID);
                                            result.deviceNames.Add(devicesList[k].PCName);
                                        }
                                    }
                                }
                                else {
                                    if (devicesList[k].level == level)
                                    {
                                        AjouteDebug("getdeviceIdsFromMasterDBs trouvé level pour diffuseur: " + devicesList[k].PCName + " id=" + devicesList[k].counterID);
                                        result.deviceIds.Add(devicesList[k].counterID);
                                        result.deviceNames.Add(devicesList[k].PCName);
                                    }
                                }
                            }
                            // Stops at the first schedule level whose name matches, so duplicate
                            // names resolve to one level.
                            break;
                        }
                    }
                }
            }
            catch (Exception Exc)
            {
                AjouteDebug("getdeviceIdsFromMasterDBs Exception error:" + Exc.Message.ToString());
            }

            return result;
        }

        /// <summary>
        /// Checks the caller's web access rights, then hands the record to publishMulticastRecord1.
        /// Bit 15 or bit 23 is enough for any publication. Without them, only an emergency
        /// (emergency != 0) is allowed, and only with bit 19. pub.id 0 returns "OK" without
        /// publishing, and idr 0 is rejected.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public string publishMulticastRecord(DorvoMex.Models.multicastPublication pub)
        {
            try
            {
                Models.myViewBag v = getViewBag(true);
                if (v == null) return "error: no ViewBag";
                if (pub != null)
                {
                    AjouteDebug("publishMulticastRecord  " + pub.emergency);
                }
                Boolean mustPublish = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 15);//si on n'a pas le droit de modifier la database, on doit avoir droit d'envoyer à distance un message
                Boolean overlayfixed = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 23);
                if (overlayfixed) mustPublish = true;//avoir les droits fixedoverlay correspond à avoir le droit de nous aussi

                if (!mustPublish)
                {
                    if (pub.emergency != 0)
                    {
                        //mais pour une émergence il faut pouvoir le faire depuis le web et avoir le droit de diffuser notre callendrier
                        mustPublish = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, 19);
                        if (!mustPublish)
                        {
                            return "error: user has no right for sending messages";
                        }
                    }
                    else
                    {
                        return "error: user has no right for publishing multicast records";
                    }
                }
                // The rights checks above read pub.emergency only when neither bit 15 nor bit 23
                // is set.
                if (pub == null) return "error: no multicastPublication class";

                if (pub.id == 0)
                {
                    AjouteDebug("publishMulticastRecord same password, pub.id=0 so return OK");
                    return "OK";
                }
                if (pub.idr == 0) return "error: no id for record";
                return publishMulticastRecord1(v, pub.id, pub.idr, pub.emergency);
            }
            catch (Exception Exc)
            {
                AjouteDebug("publishMulticastRecord Exception error:" + Exc.Message.ToString());
                return "error: exception: " + Exc.Message;
            }
        }

        /// <summary>
        /// Saves edited employee rows into one of three places, chosen by type. Type 1 treats name
        /// as a group id and type 2 as a channel id, each updating only the first employee, whose
        /// EmpId must parse to a positive integer. Any other type treats name as a database path,
        /// checks access and writes the whole list into its XML file. It returns el on success and
        /// null on any failure, including a non-numeric name for types 1 and 2, since int.Parse
        /// throws into the catch.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public DorvoMex.Models.EmployeeList UpdateOrder3(DorvoMex.Models.EmployeeList el, bool validateChange = false, int databaseId = 0)
        {
            try
            {
                AjouteDebug("UpdateOrder3 name=" + el.name + " type=" + el.type);
                if (el == null || el.employees == null || el.employees.Count == 0)
                {
                    AjouteDebug("UpdateOrder3 el=null");
                    return null;
                }
                Models.myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (el.type == 1)//type group
                {
                    int iEmpId = 0;
                    try
                    {
                        iEmpId = Convert.ToInt32(el.employees[0].EmpId);
                    }
                    catch (Exception Ex)
                    {
                        AjouteDebug("UpdateOrder3 ExceptionID error:" + Ex.Message.ToString());
                    }
                    if (iEmpId <= 0)
                    {
                        AjouteDebug("UpdateOrder there is no ID or invalid ID: " + el.employees[0].EmpId);
                        return null;
                    }
                    int iGroupId = int.Parse(el.name);
                    updateDatasFromGroup(v, iGroupId, iEmpId, el.employees[0]);
                    return el;
                }
                // The name is cleaned here for the database branch; groups and channels parse
                // el.name directly.
                string name = el.name.TrimEnd('/');
                name = transString(name, false);
                if (el.type == 2)//channel = TVT email source
                {
                    int iEmpId = 0;
                    try
                    {
                        iEmpId = Convert.ToInt32(el.employees[0].EmpId);
                    }
                    catch (Exception Ex)
                    {
                        AjouteDebug("UpdateOrder3 ExceptionID error:" + Ex.Message.ToString());
                    }
                    if (iEmpId <= 0)
                    {
                        AjouteDebug("UpdateOrder there is no ID or invalid ID: " + el.employees[0].EmpId);
                        return null;
                    }
                    int iChannelId = int.Parse(el.name);
                    updateDatasInSchedule(v, iChannelId, iEmpId, el.employees[0]);
                    return el;
                }
                List<MediaItems> mis = verifyIfUserCanAccessMedia(v, name + ".xml", 5, true, null, false);
                if (mis == null) return null;
                String source = mediasDir + "\\misc\\Databases\\" + name + ".xml";
                source = sanitizeFilename(source);
                // The last-modified date of databaseId is only updated after the table write
                // succeeds, so a failed write leaves it unchanged.
                if (!updateDatasFromTable3(v, source, el, name, databaseId)) return null;
                updateLastModifiedDate(v, databaseId);
                AjouteDebug("End UpdateOrder name=" + name);
                return el;
            }
            catch (Exception Exc)
            {
                AjouteDebug("UpdateOrder Exception error:" + Exc.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Writes a login or logoff log entry for the given user id. It returns "Error" for a
        /// missing view bag, a non-positive id or an unknown user, and "OK" otherwise, including
        /// after a caught exception.
        /// </summary>
        [System.Web.Http.AuthorizeAttribute]
        [System.Web.Http.HttpPost]
        public string userStats(int userId, int mode, string param)
        {
            try
            {
                Models.myViewBag v = getViewBag(true);
                if (v == null) return "Error";

                if (userId <= 0) {
                    return "Error";
                }
                QuaviZo.sources.TVTUser user = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userId);
                if (user == null)
                {
                    return "Error";
                }

                logs l = new logs();
                l.dt = System.DateTime.Now;
                l.idElt = 0;
                l.idUser = userId;
               

                // The display name defaults to user.Name but is replaced by everything after
                // ",webaccess_info:Name=" in user.info. For "a=1,webaccess_info:Name=Jo" it gives
                // "Jo"; anything that follows the name is kept too.
                String name = user.Name;
                String inf = ",webaccess_info:Name=";
                int ind = user.info.IndexOf(inf);
                if (ind != -1)
                {
                    ind += inf.Length;
                    name = user.info.Substring(ind);
                }
                // Mode 0 logs type 20 and mode 1 logs type 21; any other mode still saves the
                // entry, with type and Param1 left at their defaults.
                switch (mode)
                {
                    case 0://login
                        l.type = 20;
                        l.Param1 = "login: " + name;
                        break;
                    case 1://logoff
                        l.type = 21;
                        l.Param1 = "logoff: " + name;
                        break;
                    default:
                        break;
                }
                v.myTVTHelper.TVT.tvtEVW.sauveLogs(l, userId);
                return "OK";
            }
            catch (Exception Exc)
            {
                AjouteDebug("UpdateOrder Exception error:" + Exc.Message.ToString());
            }
            return "OK";
        }

        /// <summary>
        /// Produces a Power BI embed token using parameters carried in tvtParams, and returns the
        /// same object with its fields reused for the answer. On input, command1 to command5 are
        /// tenant id, client id, client secret, group id and report id. On output, command1 is "OK"
        /// with command2 holding the raw JSON of the GenerateToken response, or command1 is "Error
        /// : " plus the message.
        /// </summary>
        private async Task<TVTAwesomiumParams> GenerateEmbedTokenForPowerBi(Models.myViewBag v, TVTAwesomiumParams tvtParams)
        {
            AjouteDebug("GenerateEmbedTokenForPowerBi");
            try
            {
                string tenantId = tvtParams.command1;
                string clientId = tvtParams.command2;
                string clientSecret = tvtParams.command3;
                string groupId = tvtParams.command4;
                string reportId = tvtParams.command5;

                // Étape 2 : Obtenir le token d'accès Azure AD
                string accessToken = await GetAccessTokenForPowerBIAsync(tvtParams);
                AjouteDebug("GenerateEmbedTokenForPowerBi accessToken obtained");

                // Étape 3 : Générer le token d'intégration
                string embedTokenJson = await GenerateEmbedTokenForPowerBIAsync(accessToken, groupId, reportId);

                // Étape 4 : Retourner le token au frontend
                tvtParams.command1 = "OK";
                // The output fields are overwritten only after both awaits, because
                // GetAccessTokenForPowerBIAsync reads command1 to command3 from the same object.
                tvtParams.command2 = embedTokenJson;
                AjouteDebug("GenerateEmbedTokenForPowerBi embed token generated");
            }
            catch (Exception ex)
            {
                tvtParams.command1 = "Error : " + ex.Message;
            } 
            return tvtParams;
        }

        /// <summary>
        /// Obtains an app-only Azure AD access token for the Power BI API with MSAL client
        /// credentials, using the tenant, client id and secret from command1 to command3. MSAL
        /// exceptions propagate to the caller.
        /// </summary>
        private async Task<string> GetAccessTokenForPowerBIAsync(TVTAwesomiumParams tvtParams)
        {
            string tenantId = tvtParams.command1;
            string clientId = tvtParams.command2;
            string clientSecret = tvtParams.command3;
            string groupId = tvtParams.command4;
            string reportId = tvtParams.command5;

            // The authority is the v2.0 Microsoft identity platform endpoint for the tenant; the
            // true flag passed below tells MSAL to validate it.
            string authority = "https://login.microsoftonline.com/" + tenantId + "/v2.0";
            var app = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder
            .Create(clientId)
                .WithClientSecret(clientSecret)
                .WithAuthority(new Uri(authority), true).Build();

            // The ".default" scope requests all application permissions already granted to this
            // app for Power BI, as client-credential flows require.
            string[] scopes = { "https://analysis.windows.net/powerbi/api/.default" };

            // Acquiring the token
            var result = await app.AcquireTokenForClient(scopes)
                 .ExecuteAsync();
            return result.AccessToken;
        }

        /// <summary>
        /// Calls the Power BI REST GenerateToken endpoint for a report in a workspace, using a
        /// bearer access token. It asks for a view-only token with save-as disabled and returns the
        /// JSON response body unparsed. A non-success status throws with the status code and body.
        /// </summary>
        private async Task<string> GenerateEmbedTokenForPowerBIAsync(string accessToken, string groupId, string reportId)
        {
            // API endpoint pour générer le token
            string generateTokenUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{groupId}/reports/{reportId}/GenerateToken";

            // Corps de la requête
            var payload = new
            {
                accessLevel = "View",
                allowSaveAs = false
            };
            string jsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(payload);

                    // Préparation de la requête HTTP
                    var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            // Envoi de la requête avec HttpClient
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                var response = await client.PostAsync(generateTokenUrl, content);
                var responseBody = await response.Content.ReadAsStringAsync();


                // Vérification de la réponse
                if (!response.IsSuccessStatusCode)
                {
                    // The thrown message contains the response body, and
                    // GenerateEmbedTokenForPowerBi copies it into command1.
                    throw new Exception($"Erreur lors de la génération du token : {response.StatusCode}\nDétails : {responseBody}");
                }

                return responseBody;
            }
        }

        /// <summary>
        /// Same token request as the report version, but for a dashboard, with only view access in
        /// the payload. It returns the raw JSON body or throws with the status and body on a
        /// non-success response.
        /// </summary>
        private async Task<string> GenerateEmbedTokenForDashboardAsync(string accessToken, string groupId, string dashboardId)
        {
            string generateTokenUrl = $"https://api.powerbi.com/v1.0/myorg/groups/{groupId}/dashboards/{dashboardId}/GenerateToken";

            var payload = new
            {
                accessLevel = "View"
            };
            string jsonPayload = Newtonsoft.Json.JsonConvert.SerializeObject(payload);
            
            var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);

                var response = await client.PostAsync(generateTokenUrl, content);
                var responseBody = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Erreur lors de la génération du token : {response.StatusCode}\nDétails : {responseBody}");
                }

                return responseBody;
            }
        }
    }
}
