/*
 * Manages a per-level off-days XML file and its matching media-item record, builds the column
 * layout for a schedule's element grid, writes schedule publish jobs, and keeps template schedule
 * elements inside a level's start and end hours. The off-days file lives at
 * mediasDir\misc\Databases\_misc\offDays\offDays_<level>.xml. Its media item sits under the
 * preparation root, inside "_misc" and then "offDays". createOffDaysDatabaseFromDefault copies the
 * default file there and calls createOffDaysIds to find or build that item chain,
 * deleteOffDaysDatabase removes both, and getOffDaysDatabaseName reports which file applies to a
 * level. publishScheduleSimple feeds publishSchedule, which drops a numbered config file into a
 * jobs folder, and verifieStartHourSchedule edits the schedules stored under the same 1900 dates
 * that publishSchedule sends.
 */
using Google.Apis.Calendar.v3.Data;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using static System.Collections.Specialized.BitVector32;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Deletes the level's off-days XML file, with tvtParams.var1 as the level id. If the
        /// media-item chain (root, "_misc", "offDays", "offDays_&lt;level&gt;.xml") can then be
        /// walked, it also deletes that item, calls finChangementPourMediaItem and writes a delete
        /// log entry. It returns tvtParams with command1 "OK" whenever the file existed, even if
        /// the chain lookup stopped early. It returns null when the file is absent or anything
        /// throws.
        /// </summary>
        private TVTAwesomiumParams deleteOffDaysDatabase(myViewBag v,TVTAwesomiumParams tvtParams)
        {
            try
            {
                int sheduleLevelId = tvtParams.var1;
                int miID = tvtParams.var3;
                string name = mediasDir + "\\misc\\Databases\\_misc\\offDays\\offDays_" + sheduleLevelId + ".xml";
                AjouteDebug("createOffDaysDatabaseFromDefault sheduleLevelId=" + sheduleLevelId + " name=" + name);
                // Only an existing file triggers any work; when the file is already gone the
                // media-item record is not looked at, and the method reports failure.
                if (File.Exists(name))
                {
                    AjouteDebug("createOffDaysDatabaseFromDefault exists");
                    // The file is removed before the database record, so an exception in the
                    // lookups below leaves the file deleted while the method returns null.
                    File.Delete(name);
                    // A zero root id means no preparation root was found for the company; the file
                    // deletion alone still counts as success.
                    int rootID = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, (int)TvtModules.preparation);
                    if (rootID != 0)
                    {
                        AjouteDebug("createOffDaysDatabaseFromDefault root");
                        int rootRefID = 0;
                        // Each lookup searches by name under the previous item's compteur, so the
                        // three calls must run in this order; a null at any step ends the walk
                        // without an error.
                        MediaItems mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("_misc", rootID, (int)TvtModules.preparation, false);
                        if (mi != null)
                        {
                            AjouteDebug("createOffDaysDatabaseFromDefault mi");
                            rootRefID = mi.compteur;
                            int miRootNameID = 0;
                            mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("offDays", rootRefID, (int)TvtModules.preparation, false);
                            if (mi != null)
                            {
                                AjouteDebug("createOffDaysDatabaseFromDefault mi1");
                                miRootNameID = mi.compteur;
                                string miName = "offDays_" + sheduleLevelId + ".xml";
                                mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(miName, miRootNameID, (int)TvtModules.preparation, false);
                                if (mi != null)
                                {
                                    AjouteDebug("createOffDaysDatabaseFromDefault mi2");
                                    v.myTVTHelper.TVT.tvtEVW.MediaItemsDelete(mi.compteur, mi.dirType, v.tvtUser.Compteur, v.tvtUser.email);
                                    // The item id passed here comes from tvtParams.var3 as
                                    // supplied by the caller, not from mi.compteur, so the caller
                                    // must send the id that belongs to this level's file.
                                    v.myTVTHelper.TVT.tvtEVW.finChangementPourMediaItem(0, (int)tvtFichiersCustom.offDays, v.myTVTHelper.TVT.IDMachine, miID, (int)TvtModules.preparation, v.tvtUser.email);
                                    string levelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sheduleLevelId);
                                    logs tvtLogs = new()
                                    {
                                        dt = DateTime.Now,
                                        idElt = sheduleLevelId,
                                        idUser = v.tvtUser.Compteur,
                                        type = (int)logTypes.STYPE_DELETE_OFFDAYS_DATABASE,
                                        Param1 = "delete offdays database for level " + levelName
                                    };
                                    v.myTVTHelper.TVT.tvtEVW.sauveLogs(tvtLogs, tvtLogs.idUser);
                                }
                            }
                        }
                    }

                    tvtParams.command1 = "OK";
                    return tvtParams;
                }
                // Reached only when the level file did not exist.
                AjouteDebug("deleteOffDaysDatabase error name=" + name);
            }
            catch (Exception ex)
            {
                AjouteDebug("deleteOffDaysDatabase Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Finds or creates the media-item chain for a level's off-days file and returns the
        /// compteur of the "offDays_&lt;level&gt;.xml" item. It returns 0 if the preparation root
        /// is missing, item creation returns null, or an exception occurs. Each step ("_misc" under
        /// the root, "offDays" under "_misc", then the file item) is looked up by name first and
        /// created only when absent. Calling it again for the same level therefore returns the
        /// existing id instead of adding a second item.
        /// </summary>
        private int createOffDaysIds(myViewBag v, int sheduleLevelId)
        {
            int miID = 0;
            try
            {
                AjouteDebug("createOffDaysIds sheduleLevelId=" + sheduleLevelId);
                int rootID = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, (int)TvtModules.preparation);
                if (rootID == 0)
                {
                    AjouteDebug("createOffDaysIds cannot find root");
                }
                else
                {
                    int miRootRefID = 0;
                    MediaItems mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("_misc", rootID, (int)TvtModules.preparation, false);
                    // A missing "_misc" directory item is created with createMediaItemsDirectory,
                    // and its return value becomes the parent id for the next lookup.
                    if (mi == null)
                    {
                        miRootRefID = v.myTVTHelper.createMediaItemsDirectory(rootID, (int)TvtModules.preparation, "_misc", true);
                        AjouteDebug("createOffDaysIds _misc créé");
                    }
                    else
                    {
                        miRootRefID = mi.compteur;
                        AjouteDebug("createOffDaysIds _misc trouvé");
                    }

                    int miRootNameID = 0;
                    mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("offDays", miRootRefID, (int)TvtModules.preparation, false);
                    if (mi == null)
                    {
                        
                        // Same find-or-create step one level down; the resulting id is the parent
                        // under which the file item is searched.
                        miRootNameID = v.myTVTHelper.createMediaItemsDirectory(miRootRefID, (int)TvtModules.preparation, "offDays", true);
                        AjouteDebug("createOffDaysIds offDays trouvé");
                    }
                    else
                    {
                        miRootNameID = mi.compteur;
                        AjouteDebug("createOffDaysIds offDays trouvé");
                    }

                    string miName = "offDays_" + sheduleLevelId + ".xml";
                    mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL(miName, miRootNameID, (int)TvtModules.preparation, false);
                    if (mi == null)
                    {
                        // A null result from createMediaItems leaves miID at 0, which is what the
                        // method then returns.
                        mi = v.myTVTHelper.TVT.tvtEVW.createMediaItems(miRootNameID, (int)TvtModules.preparation, 0, v.myTVTHelper.TVT.myCompanyID, "", miName, 0, 0, v.tvtUser.email);
                        if (mi != null)
                        {
                            miID = mi.compteur;
                            AjouteDebug("createOffDaysIds id=" + miID + " créé");
                        }
                        else
                        {
                            AjouteDebug("createOffDaysIds cannot create mi!");
                        }
                        
                    }
                    else
                    {
                        miID = mi.compteur;
                        AjouteDebug("createOffDaysIds id=" + miID + " trouvé");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createOffDaysIds Exception error:" + ex.Message.ToString());
            }
            // 0 is the failure value; createOffDaysDatabaseFromDefault passes it through to var3
            // without checking it.
            return miID;
        }

        /// <summary>
        /// Creates a level's off-days file by copying the default offDaysDefault.xml, then
        /// registers it through createOffDaysIds and logs the creation. tvtParams.var1 is the level
        /// id. On success command1 is "OK" and var3 holds the media-item id from createOffDaysIds,
        /// which is 0 if that step failed. It returns null when the level file already exists, when
        /// the default file is missing, or on an exception.
        /// </summary>
        private TVTAwesomiumParams createOffDaysDatabaseFromDefault(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int sheduleLevelId = tvtParams.var1;
                AjouteDebug("createOffDaysDatabaseFromDefault sheduleLevelId=" + sheduleLevelId);
                string dest = mediasDir + "\\misc\\Databases\\_misc\\offDays\\offDays_" + sheduleLevelId + ".xml";
                // An existing level file is never overwritten here and the call returns null;
                // resetting a level to the default means calling deleteOffDaysDatabase first.
                if (!File.Exists(dest))
                {
                    string name = mediasDir + "\\misc\\Databases\\_default\\offDaysDefault.xml";
                    if (File.Exists(name))
                    {
                        AjouteDebug("createOffDaysDatabaseFromDefault copy from " + name + " to " + dest);
                        // Called with the full destination path before File.Copy, which throws if
                        // the target folder does not exist.
                        creeTousDirectory(dest);
                        File.Copy(name, dest,true);
                        
                        // Registration runs only after the copy succeeded; exceptions inside
                        // createOffDaysIds are caught there, so the copied file stays in place and
                        // var3 ends up as 0.
                        int miID = createOffDaysIds(v, sheduleLevelId);
                        string levelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sheduleLevelId);
                        logs tvtLogs = new()
                        {
                            dt = DateTime.Now,
                            idElt = sheduleLevelId,
                            idUser = v.tvtUser.Compteur,
                            type = (int)logTypes.STYPE_CREATE_OFFDAYS_DATABASE,
                            Param1 = "create offdays database for level " + levelName
                        };
                        v.myTVTHelper.TVT.tvtEVW.sauveLogs(tvtLogs, tvtLogs.idUser);

                        tvtParams.command1 = "OK";
                        tvtParams.var3 = miID;
                        return tvtParams;
                    }
                    AjouteDebug("createOffDaysDatabaseFromDefaultt error1 name=" + name + " dest=" + dest);

                }
                else
                {
                    AjouteDebug("createOffDaysDatabaseFromDefault error dest=" + dest);
                }

            }
            catch (Exception ex)
            {
                AjouteDebug("createOffDaysDatabaseFromDefault Exception error:" + ex.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Tells the caller which off-days file applies to a level (tvtParams.var1) and where it
        /// lives. If offDays_&lt;level&gt;.xml exists, var2 becomes 2 and command1 is that file's
        /// TVTCloud path. If only offDaysDefault.xml exists, var2 becomes 1 and command1 is the
        /// default file's path. command2 is always the level-specific path, even when that file
        /// does not exist yet. var3 receives getIDFromName for whichever file was chosen. It
        /// returns null when neither file exists or on an exception.
        /// </summary>
        private TVTAwesomiumParams getOffDaysDatabaseName(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int sheduleLevelId = tvtParams.var1;
                AjouteDebug("getOffDaysDatabaseName sheduleLevelId=" + sheduleLevelId);
                // d1 points to the same file as name below, written in TVTCloud:/Medias/ form with
                // forward slashes.
                string d1 = "TVTCloud:/Medias/misc/Databases/_misc/offDays/offDays_" + sheduleLevelId + ".xml";
                string name = mediasDir + "\\misc\\Databases\\_misc\\offDays\\offDays_" + sheduleLevelId + ".xml";
                if (!File.Exists(name))
                {
                    name = mediasDir + "\\misc\\Databases\\_default\\offDaysDefault.xml";
                    if (!File.Exists(name))
                    {
                        AjouteDebug("getOffDaysDatabaseName cannot find "+name);
                        return null;
                    }
                    tvtParams.var2 = 1;
                    tvtParams.command1 = "TVTCloud:/Medias/misc/Databases/_default/offDaysDefault.xml";
                }
                else
                {
                    tvtParams.var2 = 2;
                    tvtParams.command1 = d1;
                }

                string d = mediasDir + "\\misc\\";
                // Both candidate paths start with mediasDir + "\misc\", so the Substring leaves
                // the part after it; for the default file d2 is
                // "Databases\_default\offDaysDefault.xml".
                string d2 = name.Substring(d.Length);
                tvtParams.var3 = getIDFromName(v, d2);

                tvtParams.command2 = d1;

                AjouteDebug("getOffDaysDatabaseName var2=" + tvtParams.var2 + " command1=" + tvtParams.command1 + " command2=" + tvtParams.command2+" var3="+ tvtParams.var3);

                return tvtParams;
            }
            catch (Exception ex)
            {
                AjouteDebug("getOffDaysDatabaseName Exception error:" + ex.Message.ToString());
            }
            return null;
        }


        /// <summary>
        /// Builds the column definition table for a schedule's element list. A negative id names a
        /// single schedule element, looked up by -id and given its schedule's level; a positive id
        /// goes through getScheduleContent; 0 returns null at once. If the level is not accessible
        /// to the user, the result is null. Otherwise recordsCount is the number of entries in
        /// _seil (0 when nothing was found or the list is empty), and the same fifteen fields are
        /// appended in every case.
        /// </summary>
        private TvtAngTable loadDefinitionsSchedule(myViewBag v, int id)
        {
            if (id == 0) return null;
            TvtAngTable tvtAngTable = new TvtAngTable();
            try
            {
                int numElements = 0;

                SElement sl = null;
                // For id -7 the element with id 7 is fetched, and its scheduleLevel is overwritten
                // with the SLevel of getScheduleSQL(sl.ScheduleID, 1); if that schedule is not
                // found, the value set by getSElementSQL is kept.
                if (id < 0)
                {
                    sl = v.myTVTHelper.TVT.tvtEVW.getSElementSQL(-id);
                    if (sl != null)
                    {
                        Schedule sc = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(sl.ScheduleID, 1);
                        if (sc != null)
                        {
                            sl.scheduleLevel = sc.SLevel;
                        }
                    }
                }
                else
                {
                    sl = getScheduleContent(v, id);
                }


                if (sl == null)
                {
                }
                else
                {
                    // The access check runs only when something was found; a null lookup skips it
                    // and still yields a table with recordsCount 0.
                    if (!verifieSiScheduleLevelEstAccessible(v, sl.scheduleLevel, 0))
                    {
                        AjouteDebug("loadDefinitionsSchedule (id=" + id + ") scheduleLevel=" + sl.scheduleLevel + " not accessible for user " + v.userEmail);
                        return null;
                    }
                    if (sl._seil == null || sl._seil.Count == 0)
                    {
                    }
                    else
                    {
                        numElements = sl._seil.Count;
                    }

                }
                // Table-wide settings: a 64-pixel row height, no maximum width, and an empty title
                // and lastModified.
                tvtAngTable.typeVue = (int)VueType.WEBVUE_TYPE_DESIGN_THUMB;
                
                tvtAngTable.previewDesignID = 0;
                tvtAngTable.Flags = 0;
                tvtAngTable.recordsCount = numElements;
                tvtAngTable.lastModified = "";
                tvtAngTable.title = "";
                tvtAngTable.rowHeight = 64;
                tvtAngTable.maxWidth = 0;

                TvtAngField tvtAngField;

                // Fields are appended in this order; the first eight, id through tvtby, are hidden
                // with zero width.
                tvtAngField = new TvtAngField();
                tvtAngField.name = "id";
                tvtAngField.type = "int";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtdb";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtid";
                tvtAngField.type = "int";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtpreview";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtorder";
                tvtAngField.type = "int";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtcond";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtlast";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtby";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                // validate, media and titre are the only visible columns, 60, 160 and 250 wide,
                // and only media has a column title.
                tvtAngField = new TvtAngField();
                tvtAngField.name = "validate";
                tvtAngField.type = "bool";
                tvtAngField.notVisibleWEB = false;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 60;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "media";
                tvtAngField.type = "media";
                tvtAngField.notVisibleWEB = false;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "Thumbnail";
                tvtAngField.columnWidth = 160;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "titre";
                tvtAngField.type = "rtf";
                tvtAngField.notVisibleWEB = false;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 250;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                // tvtdur is hidden even though it carries a width of 80.
                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtdur";
                tvtAngField.type = "int";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 80;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                // The three parameter fields close the list, all hidden.
                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtparam1";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtparam2";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

                tvtAngField = new TvtAngField();
                tvtAngField.name = "tvtparam3";
                tvtAngField.type = "";
                tvtAngField.notVisibleWEB = true;
                tvtAngField.notEditWEB = false;
                tvtAngField.hideColumnWEB = false;
                tvtAngField.heritage = false;
                tvtAngField.columnTitle = "";
                tvtAngField.columnWidth = 0;
                tvtAngField.columnMinWidth = 0;
                tvtAngField.defaultValue = "";
                tvtAngField.numList = 0;
                tvtAngField.tableName = "";
                tvtAngField.tableField = "";
                tvtAngField.tO_templateNum = 0;
                tvtAngTable.fields.Add(tvtAngField);

            }
            catch (Exception ex)
            {
                AjouteDebug("loadDefinitionsSchedule Exception error:" + ex.Message.ToString());
                // Any failure returns null rather than a partly filled table.
                return null;
            }
            return tvtAngTable;
        }

        /// <summary>
        /// Queues a publish job for a schedule level by writing a GeneralParams file named
        /// config_&lt;n&gt;.xml into TVToolsDir\prive\dotNET\TVTSchedulerScanner\jobs. It then
        /// stamps the schedule's last-modified time and writes a publish log entry naming
        /// mySl.name. level, mode, place, nbreSemaines, nomDesign, deviceCommand and deviceList go
        /// into the job's var and command fields, and the date in command1 comes from specialDate
        /// or from mySl.masterMode. Exceptions, including a specialDate that does not parse, are
        /// caught and only reported through AjouteDebug, and the method returns normally.
        /// </summary>
        private void publishSchedule(myViewBag v, int publishAll,int level,int mode, ScheduleLevels mySl,int place = 0,int nbreSemaines = 1,string nomDesign = "",string deviceCommand = "", string specialDate="", string deviceList="")
        {
            try
            {
                publishAll = 1;
                DateTime date;

                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");

                // specialDate must match dd/MM/yyyy exactly, with two-digit day and month;
                // otherwise ParseExact throws and the catch ends the call before any file is
                // written.
                if (specialDate != "")
                {
                    date = DateTime.ParseExact(specialDate, "dd/MM/yyyy", provider);
                }
                else
                {
                    // Without a special date, masterMode 1 selects 1 January 1900 and any other
                    // mode 1 February 1900. These are the dates verifieStartHourSchedule uses for
                    // the daily schedule and for the first of the seven weekly ones.
                    if (mySl.masterMode == 1)
                    {
                        date = new DateTime(1900, 1, 1);
                    }
                    else
                    {
                        date = new DateTime(1900, 2, 1);
                    }
                }
         

                LorsadexService.TVToolsResponseByte response = new LorsadexService.TVToolsResponseByte();

                string answer = "";
                string outFile = "";
                int count = 1;
                // Picks the first unused job number: with config_1.xml and config_2.xml present,
                // count ends at 3 and config_3.xml is written. Nothing reserves that number
                // between this check and the write below.
                while (true)
                {
                    outFile = TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobs\\config_" + count + ".xml";
                    if (!File.Exists(outFile))
                    {
                        
                        break;
                    }
                    count++;
                }
                // The answer file shares the config's number, so a leftover answer_<n>.xml for
                // that number is removed before the new job is written.
                answer= TVToolsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobs\\answer_" + count + ".xml";
                if (File.Exists(answer))
                {
                    File.Delete(answer);
                }
                // var6 holds the number of weeks and var5 is left unset; the quoted slashes in the
                // date format produce a literal '/' whatever the current culture's date separator
                // is.
                GeneralParams generalParams = new()
                {
                    var1 = publishAll,
                    var2 = level,
                    var3 = mode,
                    var4 = place,
                    var6 = nbreSemaines,
                    command1 = date.ToString("dd'/'MM'/'yyyy")
                };
                // A null nomDesign or deviceCommand leaves command5 or command6 unset, while
                // deviceList is assigned to command7 as given, even when it is null.
                if(nomDesign!=null) generalParams.command5 = nomDesign;
                if(deviceCommand!=null) generalParams.command6 = deviceCommand;
                AjouteDebug("publishSchedule deviceList=" + deviceList);
                generalParams.command7 = deviceList;
                // As in createOffDaysDatabaseFromDefault, creeTousDirectory is given the file path
                // before the file is written.
                creeTousDirectory(outFile);
                generalParams.write(outFile);

                // update schedule modified date
                v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(level,DateTime.Now);

                logs tvtLogs = new()
                {
                    dt = DateTime.Now,
                    idElt = level,
                    idUser = v.tvtUser.Compteur,
                    type = (int)logTypes.STYPE_PUBLISH_SCHEDULE,
                    Param1 ="publish "+ mySl.name
                };
                v.myTVTHelper.TVT.tvtEVW.sauveLogs(tvtLogs, v.tvtUser.Compteur);
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("publishSchedule exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Publishes a level with default options. It loads the level through
        /// getScheduleLevelsListSQL filtered on that level, takes the first entry and calls
        /// putArgument on it. It then updates the last-modified time and calls publishSchedule with
        /// mode 0, place 0, one week and empty strings, so the job date comes from masterMode.
        /// Nothing happens when no level is returned.
        /// </summary>
        private void publishScheduleSimple(myViewBag v,int level)
        {
            try
            {
                List<ScheduleLevels> scheduleLevels = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID,v.tvtUser,level,0,"");
                if (scheduleLevels != null && scheduleLevels.Count > 0)
                {
                    ScheduleLevels mySl = scheduleLevels[0];
                    // putArgument runs before publishSchedule reads mySl.masterMode and mySl.name.
                    mySl.putArgument();

                    var date = DateTime.Now;

                    // update schedule modified date
                    v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(level, date);

                    // publishSchedule stamps the last-modified time a second time, with its own
                    // DateTime.Now.
                    publishSchedule(v,0, level, 0, mySl, 0, 1, "", "", "", "");
                    
                }
            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebug("publishSchedule exception=" + ex.Message);
            }
        }

        /// <summary>
        /// Adjusts the elements of a level's template schedules so they fit the level's current
        /// time slot. oldTimeSlot is the previous slot value, or -1 when there is none. Levels with
        /// masterMode 0 are left alone. masterMode 1 checks the single schedule dated 1 January
        /// 1900, and any other mode checks seven schedules dated 1 to 7 February 1900, each found
        /// with trouveExactScheduleSQL(date, -2, mySl.compteur). Exceptions are only reported
        /// through AjouteDebug.
        /// </summary>
        private void verifieStartHourSchedule(myViewBag v, ScheduleLevels mySl,int oldTimeSlot)
        {
            try
            {
                Boolean modify = false;
                int startHour;
                int endHour;
                var timeSlot = mySl.timeSlot;
                // A slot of 0 means the default 03:00 to 03:00. Otherwise the low byte holds twice
                // the start hour and the bits from 16 up hold the end hour. For 1441804 (22 ×
                // 65536 + 12), startHour is 12 / 2 = 6 and endHour is 22.
                if (timeSlot == 0)
                {
                    startHour = 3;
                    endHour = 3;
                }
                else
                {
                    startHour = (timeSlot & 0xFF) / 2;
                    endHour = timeSlot / 65536;
                }


                int startHourOld = 3;
                int endHourOld = 3;
                // -1 means no previous slot, and the old hours are then never compared; an old
                // slot of 0 gives the same 3/3 default as above.
                if (oldTimeSlot != -1)
                {
                    if (oldTimeSlot != 0)
                    {
                        startHourOld = (oldTimeSlot & 0xFF) / 2;
                        endHourOld = oldTimeSlot / 65536;
                    }
                }

                // Hours are decoded before this check, but for masterMode 0 nothing is read from
                // or written to the schedules.
                if (mySl.masterMode == 0)
                {
                    return;
                }

                // The loop runs at most twice. A restart happens only right after advancedMode is
                // switched from 0 to 1, and the second pass then takes the advanced branch, which
                // never restarts.
                while (true)
                {
                    Schedule s = null;
                    if (mySl.masterMode == 1)
                    {
                        s = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(new DateTime(1900, 1, 1), -2, mySl.compteur);
                        if (s != null)
                        {
                            if (s.sel.Count > 0)
                            {
                                modify = false;
                                // Simple mode expects one element per schedule; finding more
                                // switches the level to advanced mode, saves it through
                                // faitArgument and ScheduleLevelsUpdate, and reruns the pass.
                                if (mySl.advancedMode == 0)
                                {
                                    if (s.sel.Count > 1)
                                    {
                                        mySl.advancedMode = 1;
                                        mySl.faitArgument();
                                        v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(mySl, v.tvtUser.Compteur);
                                        continue;
                                    }

                                    // In simple mode the single element is set to exactly the slot
                                    // and is saved only if its start or end time changed.
                                    DateTime stime = new DateTime(1900, 1, 1, startHour, 0, 0);
                                    if (s.sel[0]._StartTime != stime)
                                    {
                                        s.sel[0]._StartTime = stime;
                                        modify = true;
                                    }

                                    // An end hour not after the start hour ends on the next day:
                                    // start 22, end 6 gives 2 January 06:00, and the default 3/3
                                    // gives a full 24-hour span ending 2 January 03:00.
                                    if (endHour > startHour)
                                        stime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                    else
                                        stime = new DateTime(1900, 1, 2, endHour, 0, 0);

                                    if (s.sel[0]._EndTime != stime)
                                    {
                                        s.sel[0]._EndTime = stime;
                                        modify = true;
                                    }
                                    if (modify)
                                    {
                                        var de = s.sel[0];
                                        v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                    }
                                }
                                else
                                {
                                    // Advanced mode narrows the span: a first element starting
                                    // before the slot start is moved forward to it.
                                    DateTime stime = new DateTime(1900, 1, 1, startHour, 0, 0);
                                    if (s.sel[0]._StartTime < stime)
                                    {
                                        s.sel[0]._StartTime = stime;
                                        var de = s.sel[0];
                                        v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                    }
                                    else
                                    {
                                        // If the first element already starts at or after the new
                                        // start, it follows the slot only when it sat exactly on
                                        // the old start. For example, with old start 6 and new
                                        // start 4, an element at 06:00 moves back to 04:00.
                                        if (oldTimeSlot != -1)
                                        {
                                            DateTime stimeOld = new DateTime(1900, 1, 1, startHourOld, 0, 0);
                                            if (s.sel[0]._StartTime == stimeOld)
                                            {
                                                s.sel[0]._StartTime = stime;
                                                var de2 = s.sel[0];
                                                v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de2, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                            }
                                        }
                                    }

                                    // The last element bounds the end; with a single element this
                                    // is the same object as sel[0] changed above.
                                    var de1 = s.sel[s.sel.Count - 1]; // end time

                                    if (endHour > startHour)
                                        stime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                    else
                                        stime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                    // An end past the slot end is pulled back. Otherwise an end
                                    // sitting exactly on the old slot end (built with the same
                                    // next-day rule) moves to the new end, so a widened slot
                                    // extends it.
                                    if (de1._EndTime > stime)
                                    {
                                        de1._EndTime = stime;
                                        v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de1, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                    }
                                    else
                                    {
                                        if (oldTimeSlot != -1)
                                        {
                                            DateTime stimeOld;
                                            if (endHourOld > startHourOld)
                                                stimeOld = new DateTime(1900, 1, 1, endHourOld, 0, 0);
                                            else
                                                stimeOld = new DateTime(1900, 1, 2, endHourOld, 0, 0);
                                            if (de1._EndTime == stimeOld)
                                            {
                                                de1._EndTime = stime;
                                                v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de1, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Weekly templates repeat the checks for each of the seven days, still
                        // comparing against times on 1 and 2 January 1900. In advanced mode this
                        // branch only narrows the span and does not move elements that sat on the
                        // old slot edges.
                        bool restart = false;
                        for (int i = 0; i < 7; i++)
                        {
                            var date2 = new DateTime(1900, 2, i + 1);
                            s = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(date2, -2, mySl.compteur);
                            if (s != null)
                            {
                                if (s.sel.Count > 0)
                                {
                                    if (mySl.advancedMode == 0)
                                    {
                                        if (s.sel.Count > 1)
                                        {
                                            mySl.advancedMode = 1;
                                            mySl.faitArgument();
                                            v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(mySl, v.tvtUser.Compteur);
                                            // Leaving the for loop with restart set reruns the
                                            // whole while loop from the first day, now in advanced
                                            // mode.
                                            restart = true;
                                            break;
                                        }

                                        DateTime stime = new DateTime(1900, 1, 1, startHour, 0, 0);
                                        if (s.sel[0]._StartTime != stime)
                                        {
                                            s.sel[0]._StartTime = stime;
                                            modify = true;
                                        }

                                        if (endHour > startHour)
                                            stime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                        else
                                            stime = new DateTime(1900, 1, 2, endHour, 0, 0);

                                        if (s.sel[0]._EndTime != stime)
                                        {
                                            s.sel[0]._EndTime = stime;
                                            modify = true;
                                        }
                                        if (modify)
                                        {
                                            var de = s.sel[0];
                                            v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                        }
                                    }
                                    else
                                    {
                                        DateTime stime = new DateTime(1900, 1, 1, startHour, 0, 0);
                                        if (s.sel[0]._StartTime < stime)
                                        {
                                            s.sel[0]._StartTime = stime;
                                            var de = s.sel[0];
                                            v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                        }

                                        var de1 = s.sel[s.sel.Count - 1]; // end time

                                        if (endHour > startHour)
                                            stime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                        else
                                            stime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                        if (de1._EndTime > stime)
                                        {
                                            de1._EndTime = stime;
                                            v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref de1, mySl.compteur, v.tvtUser.Compteur, DateTime.Now);
                                        }
                                    }
                                }
                            }
                        }
                        if (restart) continue;
                    }
                    // Normal exit after one full pass.
                    break;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("verifieStartHourSchedule Exception error:" + ex.Message);
            }
        }
    }
}
