/*
 * Manages records in master-database XML files stored under mediasDir\misc\Databases. It deletes a
 * record from each selected master database, and it publishes a record either to the selected
 * master databases or, for emergency records, straight to devices while keeping the EmergencyTimes
 * rows current. A masterdb.xml is stored by column: each field holds a records list, row i of
 * every field forms one record, and field 0 holds the record id. Deletion runs from
 * deleteMulticastRecord through one deleteMulticastRecord1 call per selected master database id.
 * Publishing runs from publishMulticastRecord1 either into publishEmergencyRecord2 or into one
 * publishMulticastRecord2 call per selected id. ajouteAmasterDbAMettreAJour walks a directory tree
 * to collect master database ids, the ajouteAListeMDB helpers append to lists without duplicates,
 * and getEmergencyTimes1 purges expired emergency windows and returns the records still active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using System.IO;
using DorvoMex.nvService;
using System.Globalization;


namespace DorvoMex.Controllers
{

    // this class is used used for retreiving other datas for a tree control in preparation page
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Removes, from the master database identified by databaseDestId, the row whose decoded
        /// tvtparam2 has var1 equal to the level of item databaseId and var2 equal to recordId. It
        /// also deletes that row's linked sub-table row and its thumbnails, then saves the file. It
        /// returns "OK" or a string starting with "error: ", and every failure is logged through
        /// AjouteDebug.
        /// </summary>
        private string deleteMulticastRecord1(myViewBag v, int databaseDestId, int databaseId, int recordId)
        {
            string error = "";
            try
            {
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, databaseId);
                if (mi == null)
                {
                    error = "cannot get database MediaItems for " + databaseId;
                    AjouteDebug("deleteMulticastRecord1 error=" + error);
                    return "error: " + error;
                }
                // var1 of each row's decoded tvtparam2 is compared against this level below,
                // together with var2 against recordId.
                int level = mi.level;


                // The full name ends with a backslash (other callers trim it off), so appending
                // masterdb.xml gives the file inside that directory.
                string masterDbfullName2 = getFullMediaItemName1(v, databaseDestId, "");
                string name = mediasDir + "\\misc\\Databases\\" + masterDbfullName2 + "masterdb.xml";
                AjouteDebug("deleteMulticastRecord1 name=" + name);
                if (!File.Exists(name))
                {
                    error = "database doesn't exist " + name;
                    AjouteDebug("deleteMulticastRecord1 error=" + error);
                    return "error: database doesn't exist";
                }

                myXML xml = new myXML();
                xml = xml.loadMyXML(name);
                // Field 0 is the id column and its record count is taken as the row count of every
                // field; fewer than two fields means there is no column to search.
                if (xml == null || xml.fields == null || xml.fields.Count < 2 || xml.fields[0].records == null || xml.fields[0].records.Count == 0)
                {
                    error = "no record in database " + name;
                    AjouteDebug("deleteMulticastRecord1 error=" + error);
                    return "error: no record in database";
                }

                int pos = -1;
                // The search starts at 1 to skip the id column and has no break, so if several
                // fields are named tvtparam2 the last one is used.
                for (int i = 1; i < xml.fields.Count; i++)
                {
                    if (xml.fields[i].name == "tvtparam2")
                    {
                        pos = i;
                    }
                }
                if (pos == -1)
                {
                    error = "cannot find tvtparam2 in database " + name;
                    AjouteDebug("deleteMulticastRecord1 error=" + error);
                    return "error: cannot find tvtparam2 in database";
                }

                int posRecord = -1;
                // Each non-empty tvtparam2 cell is Base64 of a UTF-8 serialized
                // TVTAwesomiumParams. A malformed cell throws and the outer catch turns it into an
                // error for the whole call. With no break, the last matching row is the one
                // deleted.
                for (int i = 0; i < xml.fields[0].records.Count; i++)
                {
                    string val = xml.fields[pos].records[i].val;
                    if (val != null && val != "")
                    {
                        AjouteDebug("deleteMulticastRecord1 found gpa2 for " + i);
                        byte[] bytes3 = Convert.FromBase64String(val);
                        string result3 = System.Text.Encoding.UTF8.GetString(bytes3);
                        TVTAwesomiumParams gpa2 = new TVTAwesomiumParams();
                        gpa2 = gpa2.loadFromString(result3);
                        if (gpa2 != null)
                        {
                            AjouteDebug("deleteMulticastRecord1 gpa2.var1=" + gpa2.var1 + " compare to=" + level + " gpa2.var2=" + gpa2.var2 + " compare to " + recordId);
                            if (gpa2.var1 == level && gpa2.var2 == recordId)
                            {
                                posRecord = i;
                            }
                        }
                    }
                }

                if (posRecord == -1)
                {
                    error = "cannot find record for " + name;
                    AjouteDebug("deleteMulticastRecord1 error=" + error);
                    return "error: cannot find record";
                }

                string nameDB = "";
                int idDB = 0;
                int posIdDB = -1;

                // tvtdb names the sub-table file holding the linked data row and tvtid gives that
                // row's id. An unparsable tvtid leaves idDB at 0, which skips the sub-table
                // deletion below.
                for (int i = 1; i < xml.fields.Count; i++)
                {
                    if (xml.fields[i].name == "tvtdb")
                    {
                        nameDB = xml.fields[i].records[posRecord].val;
                    }
                    if (xml.fields[i].name == "tvtid")
                    {
                        AjouteDebug("deleteMulticastRecord1 found tvtid");
                        posIdDB = i;
                        try
                        {
                            idDB = int.Parse(xml.fields[i].records[posRecord].val);
                            AjouteDebug("deleteMulticastRecord1 found idDB=" + idDB);
                        }
                        catch { }
                    }
                }
                if (nameDB != "" && idDB != 0)
                {
                    // The sub-table file sits in the master database's own folder, named after
                    // tvtdb with an .xml extension.
                    string nameDBXML = mediasDir + "\\misc\\Databases\\" + masterDbfullName2 + "\\" + nameDB + ".xml";
                    AjouteDebug("deleteMulticastRecord1 must delete record in " + nameDBXML + " at " + idDB);
                    deleteDatasFromTable(v, nameDBXML, masterDbfullName2 + "\\" + nameDB, idDB,nameDB);
                }

                // Thumbnails are cached as id_<id>.jpg or .png in temp\<master file name without
                // extension> beside the master file. For example, with
                // ...\Databases\Shop\masterdb.xml and id 7 the JPEG is
                // ...\Databases\Shop\temp\masterdb\id_7.jpg. A non-numeric id throws into the
                // outer catch before anything is removed.
                int idM = int.Parse(xml.fields[0].records[posRecord].val);
                AjouteDebug("deleteMulticastRecord1 must delete record id=" + idM);
                string thumbFileName = Path.GetDirectoryName(name) + @"\temp\" + Path.GetFileNameWithoutExtension(name) + @"\id_" + idM + ".jpg";
                AjouteDebug("deleteDatasFromTable3 must delete thumbnail=" + thumbFileName);
                // A thumbnail that cannot be deleted is ignored, so the row is still removed.
                if (File.Exists(thumbFileName))
                {
                    try
                    {
                        File.Delete(thumbFileName);
                    }
                    catch { }
                }

                thumbFileName = Path.GetDirectoryName(name) + @"\temp\" + Path.GetFileNameWithoutExtension(name) + @"\id_" + idM + ".png";
                if (File.Exists(thumbFileName))
                {
                    try
                    {
                        File.Delete(thumbFileName);
                    }
                    catch { }
                }

                // The row is removed at the same index from every field, including the id column,
                // so the columns stay aligned.
                for (int i = 0; i < xml.fields.Count; i++)
                {
                    xml.fields[i].records.RemoveAt(posRecord);
                }

                // A save problem recorded in xml.error is only logged; the method still returns
                // "OK".
                xml.saveMyXML(name, false, false);
                if (xml.error != "")
                {
                    AjouteDebug("!!!! saveMyXMLP8 for name=" + name + " Error=" + xml.error);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including Base64 or int.Parse failures from the cells above,
                // becomes "error: " plus its message.
                error = ex.Message;
                AjouteDebug("deleteMulticastRecor1 error=" + error);
                return "error: " + error;
            }

            return "OK";

        }


        /// <summary>
        /// Resolves the master databases selected by gpa.command1 and gpa.command3, then runs
        /// deleteMulticastRecord1 on each with the source databaseId and recordId. The result of
        /// each call is not inspected, so "OK" means only that the selection was non-empty and no
        /// exception escaped.
        /// </summary>
        private string deleteMulticastRecord(myViewBag v, int databaseId, int recordId, TVTAwesomiumParams gpa)
        {
            string error = "";

            try
            {
                // An empty selection returns an error before any file is touched.
                List<int> masterDbAMettreAJour = getSelectedMasterDB(v, gpa.command1, gpa.command3, false);
                if (masterDbAMettreAJour.Count == 0)
                {
                    error = "no masterDb selected";
                    AjouteDebug("deleteMulticastRecord error=" + error);
                    return "error: " + error;
                }

                for (int k = 0; k < masterDbAMettreAJour.Count; k++)
                {
                    deleteMulticastRecord1(v, masterDbAMettreAJour[k], databaseId, recordId);
                }



            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebug("deleteMulticastRecor error=" + error);
                return "error: " + error;

            }

            return "OK";

        }

        /// <summary>
        /// Appends id to the caller's list unless it is already present, so the list holds no
        /// duplicates. The empty-list branch is the same add without the lookup.
        /// </summary>
        private void ajouteAListeMDB(int id, ref List<int> devices)
        {
 
            if (devices.Count == 0)
            {
                devices.Add(id);
            }
            else
            {
                bool any = devices.Any(cus => cus == id);
                if (!any)
                {
                    devices.Add(id);
                }
            }
        }

        /// <summary>
        /// Adds p unless an entry with the same level is already present, so the first
        /// playlistResults seen for each level is kept. It returns the same list instance it
        /// changed.
        /// </summary>
        private List<playlistResults> ajouteAListeMDB1(playlistResults p, List<playlistResults> devices)
        {

            if (devices.Count == 0)
            {
                devices.Add(p);
            }
            else
            {
                bool any = devices.Any(cus => cus.level == p.level);
                if (!any)
                {
                    devices.Add(p);
                }
            }

            return devices;
        }


        /// <summary>
        /// Works like ajouteAListeMDB1 but compares on name instead of level. It first drops any
        /// entry whose lower-cased name contains one of four fixed fragments; for example
        /// "Shop_Demo" is dropped because it contains "_demo".
        /// </summary>
        private List<playlistResults> ajouteAListeMDB2(playlistResults p, List<playlistResults> devices)
        {
            AjouteDebug("ajouteAListeMDB2:" + p.name);
            // Lower-casing the name makes the fragment test case-insensitive. The last fragment
            // has no leading backslash, so it matches anywhere in the name.
            if (p.name.ToLower().Contains(@"\demozenbetec") || p.name.ToLower().Contains(@"\_jdoe") || p.name.ToLower().Contains(@"\_dev") || p.name.ToLower().Contains(@"_demo"))
            {
                AjouteDebug("ajouteAListeMDB2: do not add");
                return devices;
            }

            if (devices.Count == 0)
            {
                devices.Add(p);
            }
            else
            {
                bool any = devices.Any(cus => cus.name == p.name);
                if (!any)
                {
                    devices.Add(p);
                }
            }

            return devices;
        }

        /// <summary>
        /// Applies the same four-fragment exclusion as ajouteAListeMDB2, but compares on level like
        /// ajouteAListeMDB1 and logs nothing.
        /// </summary>
        private List<playlistResults> ajouteAListeMDB3(playlistResults p, List<playlistResults> devices)
        {
            if (p.name.ToLower().Contains(@"\demozenbetec") || p.name.ToLower().Contains(@"\_jdoe") || p.name.ToLower().Contains(@"\_dev") || p.name.ToLower().Contains(@"_demo"))
            {
                return devices;
            }

            if (devices.Count == 0)
            {
                devices.Add(p);
            }
            else
            {
                bool any = devices.Any(cus => cus.level == p.level);
                if (!any)
                {
                    devices.Add(p);
                }
            }

            return devices;
        }

        /// <summary>
        /// Starting at item id, recursively collects the ids of directories that directly contain a
        /// masterDb.xml and adds them to masterDbAMettreAJour without duplicates. It returns that
        /// same list. On an exception the error is logged and the ids gathered so far are returned.
        /// </summary>
        private List<int> ajouteAmasterDbAMettreAJour(myViewBag v, List<int> masterDbAMettreAJour, int id, bool emergency,bool first)
        {
            try
            {
                MediaItems mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id); //look directory of this element
                // The access check runs only at the root of the walk; nested calls pass
                // first=false and skip it. When verifyIfUserCanAccessMedia returns null, the list
                // comes back unchanged.
                if (first)
                {
                    string databaseName = getFullMediaItemName1(v, id, "");
                    databaseName = databaseName.TrimEnd(new char[] { '\\' });
                    AjouteDebug("ajouteAmasterDbAMettreAJour id=" + id + " databaseName=" + databaseName);
                    if (verifyIfUserCanAccessMedia(v, databaseName, 5, true, mi,false) == null)
                    {
                        AjouteDebug("ajouteAmasterDbAMettreAJour PAS autorisée");
                        return masterDbAMettreAJour;
                    }
                    else
                    {
                        AjouteDebug("ajouteAmasterDbAMettreAJour autorisée");
                    }

                }

                if (mi != null)
                {
                    // Only items with dirType 1 (directories) are searched; any other item adds
                    // nothing.
                    if (mi.dirType == 1)
                    {
                        AjouteDebug("ajouteAmasterDbAMettreAJour mi.name=" + mi.name + " mi.dirType == 1");
                        //have to verify if thereis a MasterDb 
                        MediaItems migetfile = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("masterDb.xml", mi.compteur, 5, false);
                        // When masterDb.xml is found in this directory, the directory's own
                        // compteur is recorded, not the file's id.
                        if (migetfile != null)
                        {
                            AjouteDebug("ajouteAmasterDbAMettreAJour il y a une masterdb dans ce directory");
                            ajouteAListeMDB(mi.compteur, ref masterDbAMettreAJour);
                        }
 
                        // Only children with dirType 1 are descended into. Each nested call
                        // returns the same list, which is reassigned here, so recursion depth
                        // follows the depth of the directory tree.
                        List<MediaItems> childDirs = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, mi.compteur, null, "", false, "", false);
                        if (childDirs != null && childDirs.Count > 0)
                        {
                            for (int k = 0; k < childDirs.Count; k++)
                            {
                                if (childDirs[k].dirType == 1) //it is a directory, we have to update also, do not update on overlays
                                {
                                    masterDbAMettreAJour = ajouteAmasterDbAMettreAJour(v, masterDbAMettreAJour, childDirs[k].compteur, emergency,false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An id with no media item adds nothing.
                    AjouteDebug("ajouteAmasterDbAMettreAJour mi=null!!! for id=" + id);
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("ajouteAmasterDbAMettreAJour exception= " + ex.Message);
            }
            return masterDbAMettreAJour;

        }

        /// <summary>
        /// Climbs from mi through its level (parent) links and returns true when some ancestor's id
        /// equals masterLevelId; mi itself is never compared. It returns false at the root (level
        /// 0) or when a parent lookup fails. For example, an item at level 12 whose parent 12 sits
        /// at level 5 returns true for masterLevelId 5 after one lookup.
        /// </summary>
        private bool verifieSiMediaItemInTree(myViewBag v, MediaItems mi, int masterLevelId)
        {
            while (mi.level != 0)
            {
                if (mi.level == masterLevelId)
                {
                    return true;
                }
                mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mi.level);
                if (mi == null)
                {
                    AjouteDebug("error:id is not a directory (1)!");
                    return false;
                }
            }
            return false;
        }



        /// <summary>
        /// Builds the device set for an emergency or overlay record and sends the command to those
        /// devices twice: as a job file under TVToolsDir and through the everyWhere service. It
        /// then reconciles the EmergencyTimes rows for databaseId. Device ids are gathered in order
        /// from the master databases selected by command1, then from command4 via
        /// getdeviceIdsFromSL (which takes and returns the current set), then from the
        /// comma-separated ids in command3. It returns "OK: devices list: " plus semicolon-joined
        /// device names, or an "error: " string.
        /// </summary>
        private string publishEmergencyRecord2(myViewBag v, string databaseName, int databaseId, int recordId,int duration, 
            string command1, string command3, string command4, int emergency, int modeOverlay, string tvtlast)
        {
            AjouteDebug("publishEmergencyRecord2 masterDb=" + databaseName + " emergency=" + emergency + " modeOverlay=" + modeOverlay +
                " command1=" + command1 + " command3=" + command3  + " command4 = "+command4);
            masterDBtoScheduleResult deviceIds = new masterDBtoScheduleResult();
            List<masterDBtoScheduleParam> masters = new List<masterDBtoScheduleParam>();
                 
            if (command1 != "")
            {
                AjouteDebug("publishEmergencyRecord2 command1=" + command1);
                // Each selected master database becomes an entry pairing its trimmed full name
                // with recordId, for device lookup.
                List<int> masterDbAMettreAJour = getSelectedMasterDB(v, command1, "",true);
                if (masterDbAMettreAJour.Count > 0)
                {
                    AjouteDebug("publishEmergencyRecord2 masterDbAMettreAJour count=" + masterDbAMettreAJour.Count);
                    for (int i = 0; i < masterDbAMettreAJour.Count; i++)
                    {
                        string nameMDB = getFullMediaItemName1(v, masterDbAMettreAJour[i], "").TrimEnd(new char[] { '\\' });
                        AjouteDebug("publishEmergencyRecord2 database id=" + masterDbAMettreAJour[i] + " name=" + nameMDB);
                        masterDBtoScheduleParam elem = new masterDBtoScheduleParam();
                        elem.masterDbName = nameMDB;
                        elem.masterDBRecordId = recordId;
                        masters.Add(elem);
                    }
                }
            }
            string result = "";
            string resultCOM = "";
             
            if (masters.Count > 0)
            {
                // The device set from the master databases replaces the empty initial result.
                deviceIds = getdeviceIdsFromMasterDBs(v, masters, true);

            }
            if (command4 != "")
            {
                deviceIds = getdeviceIdsFromSL(v, command4, deviceIds);
            }

            if (command3 != "")
            {
                // Each comma-separated entry that parses to a non-zero int is added, and anything
                // unparsable counts as 0 and is skipped. For example, "12,abc,0,7" adds 12 and 7.
                List<string> devices1 = command3.Split(',').ToList();
                if (devices1 != null && devices1.Count > 0)
                {
                    if (deviceIds == null) deviceIds = new masterDBtoScheduleResult();
                    for (int i = 0; i < devices1.Count; i++)
                    {
                        int id = 0;
                        try
                        {
                            id = int.Parse(devices1[i]);
                        }
                        catch { }
                        if (id != 0)
                        {
                            deviceIds.deviceIds.Add(id);
                        }
                    }
                }
            }
            // With no device, the method returns before any connection is attempted.
            if (deviceIds == null || deviceIds.deviceIds == null || deviceIds.deviceIds.Count == 0)
            {
                return "error: no device found";
            }


            PreparationApiController.everyWhereConnection econx = configureEVW(v, false);
            if (!econx.status)
            {
                AjouteDebug("publishEmergencyRecord2 cannot connect to everyWhere");
                return "error: cannot connect to everyWhere";
            }


            // The database path becomes a forward-slash folder under the TVTCloud databases root,
            // with only spaces encoded. For example, "Shop\Main Hall\masterdb.xml" becomes
            // "TVTCloud:/medias/misc/databases/Shop/Main%20Hall/masterdb.xml".
            string destFolder11 = databaseName.Replace("\\", "/");
            destFolder11 = destFolder11.Replace(" ", "%20");
            destFolder11 = "TVTCloud:/medias/misc/databases/" + destFolder11;


            // The command is a sequence of fields, each ending in the ¤ character: mode, folder,
            // record id, emergency value and the tvtlast text.
            result = "110¤" + modeOverlay + "¤" + destFolder11 + "¤" + recordId + "¤" + emergency + "¤" + tvtlast + "¤";

            AjouteDebug("publishEmergencyRecord2 P1");
            try
            {
                string ids = string.Join(";", deviceIds.deviceIds);

                // The job file is named after the last group of a new GUID. The default GUID
                // format always contains dashes, so this branch always runs.
                System.Guid g = System.Guid.NewGuid();
                string GuidString = g.ToString();
                int pos = GuidString.LastIndexOf('-');
                if (pos != -1)
                {
                    GuidString = GuidString.Substring(pos + 1);

                    string fileName = TVToolsDir + @"\wsNew\jobs\com_" + GuidString + ".xml";
                    AjouteDebug("envoieCommandeWebSocket to ids=" + ids + " for " + result + " filename=" + fileName);
                    creeTousDirectory(fileName);
                    GeneralParams com = new GeneralParams();
                    // com 10 with var3 1; command2 carries the current local time in ticks and
                    // command3 the semicolon-joined device ids. A failure to write is only logged,
                    // and the service send below still happens.
                    com.com = 10;
                    com.var1 = 0;
                    com.var2 = 0;
                    com.var3 = 1; //!!! play on all devices selected

                    com.command1 = result;
                    com.command2 = DateTime.Now.Ticks.ToString();
                    com.command3 = ids;
                    com.write(fileName);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("envoieCommandeWebSocket Exception=" + ex.Message);
            }

            AjouteDebug("publishEmergencyRecord2 P2");

            // The same command goes to the same device ids through the everyWhere connection as
            // one multi-command of type 0.
            List<everyWhereMultiCommand> lschedule = new List<everyWhereMultiCommand>();
            everyWhereMultiCommand esch = new everyWhereMultiCommand();
            esch.commande = result;
            esch.deviceIds = deviceIds.deviceIds.ToArray();
            esch.type = 0;

            lschedule.Add(esch);



            econx.oserviceEVW.sendMultiCommand(lschedule.ToArray());



            resultCOM += string.Join(";", deviceIds.deviceNames);


            CultureInfo dernCulture = new CultureInfo("fr-FR");

            // Reconciles the stored windows for databaseId. Rows whose end has passed are deleted,
            // and so are rows with the same command1/command3 selection but a different record,
            // leaving this record as the only active one for that selection.
            List<EmergencyTimes> ets = v.myTVTHelper.TVT.tvtEVW.getEmergencyTimesListSQL(databaseId);
            if (ets != null && ets.Count > 0)
            {
                AjouteDebug("getEmergencyTimes count=" + ets.Count);
                // Ends are compared against UTC because new windows are stored from UtcNow.
                DateTime dt1 = DateTime.UtcNow;
                for (int i = 0; i < ets.Count; i++)
                {
                    EmergencyTimes et = ets[i];
                    if (et.dtEnd <= dt1)
                    {
                        AjouteDebug("getEmergencyTimes" + et.dtEnd.ToShortDateString() + ";" + et.dtEnd.ToShortTimeString() + " " + dt1.ToShortDateString() + ";" + dt1.ToShortTimeString());
                        AjouteDebug("getEmergencyTimes delete record=" + et.compteur);
                        v.myTVTHelper.TVT.tvtEVW.TVTEmergencyTimesDeleteSQL(et);
                    }
                    else if (et.Param1 == command1 && et.Param2 == command3 && et.recordID != recordId)
                    {
                        AjouteDebug("getEmergencyTimes delete record1=" + et.compteur);
                        v.myTVTHelper.TVT.tvtEVW.TVTEmergencyTimesDeleteSQL(et);
                    }
                }
            }

            EmergencyTimes em = null;
            // emergency arrives here as the caller's value minus one. A value of 1 passes an entry
            // carrying only databaseID and recordID to the delete call; any other value stores a
            // window that starts now.
            if (emergency == 1)
            {
                em = new EmergencyTimes();
                em.databaseID = databaseId;
                em.recordID = recordId;

                AjouteDebug("getEmergencyTimes delete record2=" + em.compteur);
                v.myTVTHelper.TVT.tvtEVW.TVTEmergencyTimesDeleteSQL(em);
            }
            else
            {
                em = new EmergencyTimes();
                em.databaseID = databaseId;
                em.recordID = recordId;
                em.dtStart = DateTime.UtcNow;
                // A duration of 0 means open-ended and is stored as ten years. Otherwise it is
                // taken in seconds, so 300 ends five minutes after dtStart.
                if (duration == 0)
                {
                    em.dtEnd = em.dtStart.AddYears(10);
                }
                else
                {
                    em.dtEnd = em.dtStart.AddSeconds(duration);
                }
                em.Param1 = command1;
                em.Param2 = command3;
                // The update returns the stored entry; a null return is only logged and does not
                // change the result.
                em = v.myTVTHelper.TVT.tvtEVW.TVTEmergencyTimesUpdateSQL(em);
                if (em == null)
                {
                    AjouteDebug("!!!! publishEmergencyRecord2 em=null!!");
                }
                else
                {
                    AjouteDebug("publishEmergencyRecord2 em.compteur=" + em.compteur);
                }
            }

            AjouteDebug("publishEmergencyRecord2 " + result + " envoyée sur diffuseurs:" + resultCOM);
            return "OK: devices list: " + resultCOM;
        }

  
        /// <summary>
        /// Returns the record ids of databaseId whose emergency window is still open, deleting
        /// expired rows along the way. A record with several open rows appears more than once. It
        /// returns null when there is no view bag, no rows or no open row. On an exception it
        /// returns whatever was gathered before it, so callers must handle null as well as a
        /// partial list.
        /// </summary>
        private List<int> getEmergencyTimes1(int databaseId)
        {

            myViewBag v = getViewBag(true);
            if (v == null)
            {
                return null;
            }

            List<int> recordsToExclude = null;// records to exclude from list playback because those emergency playlists (mainly informations about evacuation are played on real time)
            try
            {
                CultureInfo dernCulture = new CultureInfo("fr-FR");

                //verify if an emergency/overlay is already played back 
                List<EmergencyTimes> ets = v.myTVTHelper.TVT.tvtEVW.getEmergencyTimesListSQL(databaseId);
                if (ets != null && ets.Count > 0)
                {
                    DateTime interval = DateTime.UtcNow;
                    for (int i = 0; i < ets.Count; i++)
                    {
                        EmergencyTimes et = ets[i];
                        if (et.dtEnd <= interval)
                        {
                            AjouteDebug("getEmergencyTimes" + et.dtEnd.ToShortDateString() + ";" + et.dtEnd.ToShortTimeString() + " " + interval.ToShortDateString() + ";" + interval.ToShortTimeString());
                            AjouteDebug("getEmergencyTimes delete record3=" + et.compteur);
                            v.myTVTHelper.TVT.tvtEVW.TVTEmergencyTimesDeleteSQL(et);
                        }
                        else 
                        {
                            if (recordsToExclude == null) {
                                recordsToExclude = new List<int>();
                            }
                            recordsToExclude.Add(et.recordID);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getEmergencyTimese Exception=" + ex.Message);
            }

            return recordsToExclude;
        }


        /// <summary>
        /// Publishes row recordId of master database databaseId. After an access check it loads
        /// masterdb.xml, finds the row whose id equals recordId, and reads tvtdb, tvtdur, tvtid and
        /// the decoded tvtparam2 settings from it. A non-zero emergency hands off to
        /// publishEmergencyRecord2. Otherwise the linked sub-table row is found and
        /// publishMulticastRecord2 runs once for each master database selected by tvtparam2's
        /// command1/command3. It returns "OK:" plus the number of targets, or an "error: " string.
        /// </summary>
        private string publishMulticastRecord1(myViewBag v, int databaseId, int recordId,int emergency)
        {
            TVTAwesomiumParams gpa2 = null;
            string error = "";
            AjouteDebug("publishMulticastRecord1 databaseId=" + databaseId + " recordId=" + recordId);
                    

            string masterDbfullName2 = getFullMediaItemName1(v, databaseId, "");
            // The access check is made on the masterdb.xml path itself; a null result means access
            // is refused.
            var mi3 = verifyIfUserCanAccessMedia(v, masterDbfullName2 + "masterdb.xml", 5, true, null,false);
            if (mi3 == null)
            {
                error = "user has no right to access " + masterDbfullName2 + "masterdb.xml";
                AjouteDebug("publishMulticastRecord1 error=" + error);
                return "error: user has no right to access this database";
            }

            string name11 = mediasDir + "\\misc\\Databases\\" + masterDbfullName2 + "masterdb.xml";
            if (!File.Exists(name11))
            {
                error = "database doesn't exist " +name11;
                AjouteDebug("publishMulticastRecord1 error=" + error);
                return "error: database doesn't exist";
            }

             
             myXML xml = new myXML();
            xml = xml.loadMyXML(name11);
            if (xml == null || xml.fields == null || xml.fields.Count < 2 || xml.fields[0].records == null || xml.fields[0].records.Count == 0)
            {
                error = "no record in database " +name11;
                AjouteDebug("publishMulticastRecord1 error=" + error);
                return "error: no record in database";
            }

            int pos7 = -1;
            // Ids that do not parse are treated as 0, and the first matching row is used.
            for (int i = 0; i < xml.fields[0].records.Count; i++)
            {
                int val4 = 0;
                try{
                    val4 = int.Parse(xml.fields[0].records[i].val);
                }
                catch{ }
                if (recordId == val4)
                {
                    pos7 = i;
                    break;
                }
            }
            if (pos7 == -1)
            {
                error = "cannot find record for " + name11;
                AjouteDebug("publishMulticastRecord1 error=" + error);
                return "error: cannot find record";
            }

            string nameDB = "";
            int idDB = 0;
            int posParam2 = -1;
            int posIdDB = -1;
            int recordDuration = 0;
            // tvtdur is a duration in seconds, 0 when missing or unparsable, and only the
            // emergency path uses it. A tvtparam2 cell that is not valid Base64 throws out of this
            // method, since nothing here catches it.
            for (int i = 1; i < xml.fields.Count; i++)
            {
                if (xml.fields[i].name == "tvtdb")
                {
                    nameDB = xml.fields[i].records[pos7].val;
                }
                if (xml.fields[i].name == "tvtdur")
                {
                    string val1 = xml.fields[i].records[pos7].val;
                    try
                    {
                        recordDuration = int.Parse(val1);
                    }
                    catch { }
                }
                if (xml.fields[i].name == "tvtid")
                {
                    AjouteDebug("publishMulticastRecord1 found tvtid");
                    posIdDB = i;
                    try
                    {
                        idDB = int.Parse(xml.fields[i].records[pos7].val);
                        AjouteDebug("publishMulticastRecord1 found idDB=" + idDB);
                    }
                    catch { }
                }
                if (xml.fields[i].name == "tvtparam2")
                {
                    posParam2 = i;

                    byte[] bytes3 = Convert.FromBase64String(xml.fields[i].records[pos7].val);
                    string result3 = System.Text.Encoding.UTF8.GetString(bytes3);
                    TVTAwesomiumParams gpaLoader = new TVTAwesomiumParams();
                    gpa2 = gpaLoader.loadFromString(result3);
                    if (gpa2 == null)
                    {
                        error = "cannot get TVTAwesomiumParams error= " + gpaLoader.error;
                        AjouteDebug("publishMulticastRecord1 error=" + error);
                        return "error: " + error;
                    }
                }
            }
            // Both the tvtparam2 and tvtid columns are required. Past this check gpa2 is non-null,
            // because finding tvtparam2 either decodes it or returns.
            if (posParam2 == -1 || posIdDB == -1)
            {
                error = "cannot postvtParam2==-1 || posIdDB==-1 for " + nameDB;
                AjouteDebug("publishMulticastRecord1 error=" + error);
                return "error: cannot postvtParam2==-1 || posIdDB==-1";
            }


            AjouteDebug("publishMulticastRecord1 nameDB=" + nameDB + " idDB=" + idDB);

            // fname is the master file path relative to mediasDir\misc\, e.g.
            // Databases\Shop\masterdb.xml. Its item id, not databaseId, becomes the id under which
            // EmergencyTimes are stored. testeSiRecordEstUnOverlay's text output error1 is passed
            // on as the tvtlast field of the command.
            if (emergency != 0)
            {
                //get id1
                string orig = mediasDir + "\\misc\\";
                string fname = name11.Substring(orig.Length);
                int id1 = getIDFromName(v, fname);
                string error1 = "";
                int modeOverlay1 = testeSiRecordEstUnOverlay(xml, recordId, ref error1);
                return publishEmergencyRecord2(v, masterDbfullName2 + "masterdb.xml", id1, recordId, recordDuration, gpa2.command1, gpa2.command3, gpa2.command4, emergency - 1,
                    modeOverlay1, error1);
              
            }
            
            myXML xml2 = null;

            int posRecord = -1;
            int id = 0;


            // When tvtdb and tvtid are both set, the sub-table file beside masterdb.xml must exist
            // and contain the row with id idDB. Otherwise xml2 stays null, posRecord stays -1 and
            // id stays 0 for publishMulticastRecord2.
            if (idDB != 0 && nameDB != "")
            {
                //query th ewhole database
                string name2 = Path.GetDirectoryName(name11) + "\\" + nameDB + ".xml"; //the main database
                AjouteDebug("publishMulticastRecord1 sousDatabase=" + name2);

                if (!File.Exists(name2))
                {
                    error = "cannot find orig database " + name2;
                    AjouteDebug("publishMulticastRecord1 error=" + error);
                    return "error: cannot find orig database";
                }

                xml2 = new myXML();
                xml2 = xml2.loadMyXML(name2);
                if (xml2 == null || xml2.fields == null || xml2.fields.Count < 2 || xml2.fields[0].records == null || xml2.fields[0].records.Count == 0)
                {
                    error = "no record in orig database " +name2;
                    AjouteDebug("publishMulticastRecord1 error=" + error);
                    return "error: no record in orig database";
                }

                for (int i = 0; i < xml2.fields[0].records.Count; i++)
                {
                    int val4 = 0;
                    try {
                        val4 = int.Parse(xml2.fields[0].records[i].val);
                    }
                    catch {  }

                    if (idDB == val4)
                    {
                        posRecord = i;
                        break;
                    }
                }
                if (posRecord == -1)
                {
                    error = "cannot find record in orig database " + name2 + " id=" + idDB;
                    AjouteDebug("publishMulticastRecord1 error=" + error);
                    return "error: cannot find record in orig";
                }

    
                string orig2 = mediasDir + "\\misc\\";
                // The sub-table's path relative to mediasDir\misc\ is resolved to its item id, and
                // 0 means no such item.
                string fname2 = name2.Substring(orig2.Length);
                id = getIDFromName(v, fname2);
                if (id == 0)
                {
                    error = "cannot find id in TVTools Database for " + fname2;
                    AjouteDebug("publishMulticastRecord1 error=" + error);
                    return "error: cannot find id in TVTools Database";
                }

            }

            CultureInfo dernCulture = new CultureInfo("fr-FR");

            
            // tap records the publish action: com 1, the master database id, the record id, and
            // the acting user's name, email and local time as dd/MM/yyyy HH:mm. It is serialized
            // and wrapped as Base64 of UTF-8, the same wrapping this code decodes from tvtparam2
            // cells.
            TVTAwesomiumParams tap = new TVTAwesomiumParams();
            tap.com = 1; //clic2TVT=1
            tap.var1 = databaseId;//id masterDb
            tap.var2 = recordId;
            tap.command2 = v.tvtUser.Name;
            tap.command3 = v.tvtUser.email;
            tap.command4 = DateTime.Now.ToString("dd/MM/yyyy HH:mm", dernCulture);

            byte[] bytes1 = System.Text.Encoding.UTF8.GetBytes(SerializeObject(tap));
            string result1 = System.Convert.ToBase64String(bytes1);
            List<int> masterDbAMettreAJour = getSelectedMasterDB(v,gpa2.command1, gpa2.command3,false);
            if (masterDbAMettreAJour.Count == 0)
            {
                error = "no masterDb selected";
                AjouteDebug("publishMulticastRecord1 error=" + error);
                return "error: " + error;
            }

            // Every target gets the same source row, its parsed column positions and the encoded
            // tap. Individual results are not checked, and the returned count is the number of
            // targets.
            for (int i = 0; i < masterDbAMettreAJour.Count; i++)
            {

                publishMulticastRecord2(v, xml, name11, databaseId,recordId, pos7,
                    masterDbAMettreAJour[i], result1, posParam2, nameDB, posIdDB, idDB, xml2, posRecord, id);

            }
            


            AjouteDebug("record=" + pos7);
           
            return "OK:" + masterDbAMettreAJour.Count;
        }


    }
}
