/*
 * Creates or refreshes one masterdb.xml per screen for a multi-screen setup, fills each from the
 * records of a master database, and then publishes the result. createZenbetecPied reads a schedule
 * level id and a base64 JSON screen list from the master database's special parameter. It checks
 * whether a schedule level and a media folder named after the parent level plus "_Diffusion" each
 * hold one child per screen. If either is incomplete, it rebuilds both from the _default
 * masterdb.xml template. It then empties each screen database, has createZenbetecPiedElt or
 * createZenbetecPiedMedia fill it record by record, saves it, and publishes the schedule or
 * notifies the remote service. The three FastModel helpers decode a "FastModel:" URL carrying
 * base64 JSON: one copies the model's database and thumbnail next to a screen database, and the
 * other two derive a high-resolution image URL or a local file path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Xml;
using System.Xml.Serialization;
using QuaviZo.sources;
using DorvoMex.Models;
namespace DorvoMex.Controllers
{
    /// <summary>
    /// Webservice d'échange de données concernant les vue
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// res1 is the loaded master database and databaseId is its media item id. Every failure is
        /// logged through AjouteDebug and either returns early or is caught by the outer handler.
        /// Levels, folders and files created before a failure are left in place, and in that case
        /// res1.specialTypeParameter is not rewritten.
        /// </summary>
        private void createZenbetecPied(myViewBag v, myXML res1, int databaseId)
        { 
            try { 
                AjouteDebug("createZenbetecPied");
                // The media item's full name is turned into a disk path under
                // mediasDir\misc\Databases. Its folder, dirRoot, is later used to find the
                // per-screen databases.
                string databaseName = getFullMediaItemName1(v, databaseId, "");
                databaseName=databaseName.TrimEnd('\\');
                databaseName = mediasDir + "\\misc\\Databases\\" + databaseName;
                int eplvScreenScheduleLevelId = 0;
                ePLVScreenHead screenHead = null;
                // Segment 5 must split on commas into exactly two parts, and only the first part
                // is used as the screen schedule level id. For example, "42,7" gives 42. A
                // non-numeric first part makes int.Parse throw, which lands in the outer catch.
                string spt = getArgument(res1.specialTypeParameter, 5);
                if (spt != "")
                {
                    var screenParams = spt.Split(',').ToList();
                    if (screenParams == null || screenParams.Count != 2)
                        return;
                    eplvScreenScheduleLevelId = int.Parse(screenParams[0]);
                }
                // If segment 5 is empty or gives 0, the id stays 0 and nothing is done.
                if (eplvScreenScheduleLevelId == 0)
                {
                    AjouteDebug("createZenbetecPied parameters not OK");
                    return;
                }
                string data = getArgument(res1.specialTypeParameter, 3);
                AjouteDebug("createZenbetecPied6 param=" + data);
                if (data == "")
                {
                    AjouteDebug("createZenbetecPied parameters not OK1");
                    return;
                }
                // Segment 3 holds the screen list as base64-encoded UTF-8 JSON. Invalid base64
                // throws into the outer catch.
                byte[] encDataByte = Convert.FromBase64String(data);
                data = System.Text.Encoding.UTF8.GetString(encDataByte);
                AjouteDebug("createZenbetecPied screenHead=" + data);
                // Removes a ".5" that comes right before a comma anywhere in the JSON text, so
                // "158.5," becomes "158,". A ".5" followed by "}" or "]" is kept as it is.
                data = data.Replace(".5,", ",");

                screenHead = Newtonsoft.Json.JsonConvert.DeserializeObject<ePLVScreenHead>(data);
                if (screenHead == null)
                {
                    AjouteDebug("createZenbetecPied screenHead not OK");
                    return;
                }
                // At least one screen is required, because every later step is driven by this
                // list.
                if (screenHead.screen == null || screenHead.screen.Count() == 0)
                {
                    AjouteDebug("createZenbetecPied screenHead not OK1");
                    return;
                }
                // The master database item's level is its parent media item. The parent's name
                // builds vitrineName, and its id is where the vitrine media folder is searched for
                // and created.
                MediaItems mimasterDb = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseId);
                if (mimasterDb == null)
                {
                    AjouteDebug("createZenbetecPied cannot find miMasterDB");
                    return;
                }
                MediaItems miSLLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mimasterDb.level);
                if (miSLLevel == null)
                {
                    AjouteDebug("createZenbetecPied cannot findimiLevel");
                    return;
                }
                // The level read with mode 0 is taken as the screen schedule level. Its paramSL
                // and masterLevel are reused when a vitrine level has to be recreated.
                var scheduleLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, eplvScreenScheduleLevelId, 0);
                if (scheduleLevels == null || scheduleLevels.Count == 0)
                {
                    AjouteDebug("createZenbetecPied schedule level not found");
                    return;
                }
                ScheduleLevels sl0Level = scheduleLevels[0];
                // putArgument is called on each schedule level read here before its fields are
                // used. faitArgument is called before a level is written back with
                // ScheduleLevelsUpdate.
                sl0Level.putArgument();
                // For a parent named "Shop" this gives "Shop_Diffusion". All name matches below
                // ignore case.
                var vitrineName = miSLLevel.name + "_Diffusion";
                AjouteDebug("createZenbetecPied vitrineName:" + vitrineName+ " scheduleLevelID="+ eplvScreenScheduleLevelId);
                var foundSL = false;
                int rootSLcompteur = 0;
                ScheduleLevels rootSL = null;
                // The entries listed with mode 1 under the screen schedule level are scanned for
                // one named vitrineName. Only the first match is used.
                var sls = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, eplvScreenScheduleLevelId, 1);
                if (sls != null && sls.Count > 0)
                {
                    AjouteDebug("createZenbetecPied S1 count=" + sls.Count);
                    for (int i= 0; i<sls.Count;i++)
                    {
                        AjouteDebug("createZenbetecPied S2 name="+sls[i].name.ToLower());
                        if (sls[i].name.ToLower() == vitrineName.ToLower())
                        {
                            AjouteDebug("createZenbetecPied trouvé SL:" + vitrineName);
                            var schls = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sls[i].compteur, 1);
                            AjouteDebug("createZenbetecPied trouvé SL count=" + schls.Count);
                            if (schls != null && schls.Count > 0)
                            {
                                var foundSLCount = 0;
                                var ii = 0;
                                // A screen counts once if any child level has its name. The inner
                                // break stops a repeated child name from counting twice, but
                                // repeated screen names are each counted. With three screens and
                                // two matches, 2 ≠ 3 and foundSL stays false.
                                for (ii=0;ii<screenHead.screen.Count();ii++)
                                {
                                    for (int j=0;j<schls.Count;j++)
                                    {
                                        if (schls[j].name.ToLower() == screenHead.screen[ii].name.ToLower())
                                        {
                                            AjouteDebug("createZenbetecPied trouvé:" + schls[j].name);
                                            foundSLCount++;
                                            break;
                                        }
                                    }
                                }
                                if (foundSLCount == screenHead.screen.Count())
                                {
                                    AjouteDebug("createZenbetecPied tous les SL trouvés");
                                    foundSL = true;
                                }
                            }
                            // The vitrine level is remembered even when incomplete, so the rebuild
                            // branch can delete it.
                            rootSL = sls[i];
                            rootSL.putArgument();
                            rootSLcompteur = rootSL.compteur;
                            break;
                        }
                    }
                }
                var foundML = false;
                MediaItems rootM = null;
                int masterLevelId = 0;
                var dirRoot = Path.GetDirectoryName(databaseName);
                var screenVitrine = "";
                var ss = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miSLLevel.compteur);
                if (ss != null && ss.Count > 0)
                {
                    for (int i = 0; i < ss.Count; i++)
                    {
                        // Only entries with dirType 1 named vitrineName are taken as the vitrine
                        // media folder.
                        if(ss[i].dirType==1 && ss[i].name.ToLower() == vitrineName.ToLower())
                        {
                            var ms= v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, ss[i].compteur);
                            if (ms != null && ms.Count > 0)
                            {
                                var foundMdbCount = 0;
                                var ii = 0;
                                for (ii = 0; ii < screenHead.screen.Count(); ii++)
                                {
                                    for (int j = 0; j < ms.Count; j++)
                                    {
                                        if (ms[j].name.ToLower() == screenHead.screen[ii].name.ToLower())
                                        {
                                            // A screen with no playlistId in the JSON takes the id
                                            // of the masterdb.xml item inside its folder. The
                                            // lower-case compare also matches the "masterDb.xml"
                                            // name created below. If several items match, the last
                                            // one wins.
                                            if (screenHead.screen[ii].playlistId == 0)
                                            {
                                                var msm = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, ms[j].compteur);
                                                if (msm != null && msm.Count > 0)
                                                {
                                                    for (int v1 = 0; v1 < msm.Count; v1++)
                                                    {
                                                        if (msm[v1].name.ToLower() == "masterdb.xml")
                                                        {
                                                            screenHead.screen[ii].playlistId = msm[v1].compteur;
                                                        }
                                                    }
                                                }
                                            }
                                            foundMdbCount++;
                                            break;
                                        }
                                    }
                                }
                                if (foundMdbCount == screenHead.screen.Count())
                                {
                                    foundML = true;
                                    AjouteDebug("createZenbetecPied tous les ML trouvés");
                                }
                            }
                            // Kept whether or not every screen was found, so an incomplete folder
                            // can be removed below.
                            rootM = ss[i];
                            break;
                        }
                    }
                }
                AjouteDebug("createZenbetecPied foundSL="+foundSL.ToString()+" foundML="+foundML.ToString());
                var piedIds = "";
                // Both trees are rebuilt when either one is incomplete. The old vitrine level and
                // media folder are deleted first, so no stale per-screen children are left behind.
                if (!foundSL || !foundML)
                {
                    AjouteDebug("createZenbetecPied foundSL == false || foundML==false");
                    if (rootSLcompteur != 0)
                    {
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsDelete(rootSLcompteur);
                        rootSLcompteur = 0;
                    }
                    if (rootM != null)
                    {
                        // The folder is deleted on disk first, ignoring any error such as a
                        // missing folder. The media item record is deleted next, and then the
                        // parent's modification date is updated and the change is reported.
                        var rmCompteurToDelete = rootM.compteur;
                        var dirToDelete = getFullMediaItemName1(v, rmCompteurToDelete, "");
                        dirToDelete = dirToDelete.TrimEnd('\\');
                        dirToDelete = mediasDir + "\\misc\\databases\\" + dirToDelete;
                        try
                        {
                            Directory.Delete(dirToDelete, true);
                        }
                        catch
                        {
                        }
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(rmCompteurToDelete, 1, v.telrevexUser.Compteur, dirToDelete);
                        updateLastModifiedDate(v, miSLLevel.compteur);
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, rmCompteurToDelete, 5, v.telrevexUser.email);
                        rootM = null;
                    }
                    // The new vitrine level goes under the screen schedule level with sl0Level's
                    // settings. A returned id of 0 means creation failed.
                    rootSLcompteur = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, eplvScreenScheduleLevelId, vitrineName,
                        sl0Level.paramSL, sl0Level.masterLevel);
                    if(rootSLcompteur==0)
                    {
                        AjouteDebug("createZenbetecPied cannot create level " + vitrineName);
                        return;
                    }
                    // The new level is read back by id so that rootSL holds its full stored
                    // fields.
                    scheduleLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, rootSLcompteur, 0);
                    if (scheduleLevels == null || scheduleLevels.Count == 0)
                    {
                        AjouteDebug("createZenbetecPied schedule level not found 1");
                        return;
                    }
                    rootSL = scheduleLevels[0];
                    rootSL.putArgument();
                    // mimasterDb.level is miSLLevel's id, so the new folder sits where the search
                    // above looked for it.
                    rootM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(mimasterDb.level, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", vitrineName, 0, 0, v.telrevexUser.email);
                    if (rootM == null)
                    {
                        AjouteDebug("createZenbetecPied cannot create media level");
                        return;
                    }
                    masterLevelId = rootM.compteur;
                    AjouteDebug("createZenbetecPied screenHead.screen.Count=" + screenHead.screen.Count());
                    //creation directory per screen
                    for (int i = 0; i < screenHead.screen.Count(); i++)
                    {
                        var name = screenHead.screen[i].name;
                        MediaItems mD = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(masterLevelId, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", name, 0, 0, v.telrevexUser.email);
                        if (mD == null)
                        {
                            AjouteDebug("createZenbetecPied cannot create media level1");
                            return;
                        }
                        else
                        {
                            screenVitrine = getFullMediaItemName1(v, mD.compteur, "");
                            screenVitrine = screenVitrine.TrimEnd('\\');
                            AjouteDebug("createZenbetecPied rootNameHead =" + screenVitrine);
                            // create the masterdb for the screen
                            var masterDbSource = mediasDir + "\\misc\\Databases" + "\\"+ screenVitrine + "\\masterdb.xml";
                            AjouteDebug("createZenbetecPied source="+ masterDbSource);
                            // Rejects screen names whose path would leave misc\Databases. A
                            // skipped screen gets no database file, playlistId or schedule level.
                            if (!isInsideFolder(mediasDir + "\\misc\\Databases", masterDbSource))
                            {
                                AjouteDebug("createZenbetecPied invalid screen name");
                                continue;
                            }
                            // This item's id becomes the screen's playlistId and is also stored in
                            // var4 of its database file.
                            var mDD1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(mD.compteur, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, name, "masterDb.xml", 0, 0, v.telrevexUser.email);
                            if (mDD1 != null)
                            {
                                // The template is reloaded for each screen so that values set for
                                // one screen never carry over to the next. A template with fewer
                                // than two fields stops the whole method.
                                var masterDbDestination = mediasDir + "\\misc\\Databases" + "\\_default"+ "\\masterdb.xml";
                                myXML piedXML=new myXML();
                                piedXML=piedXML.loadMyXML(masterDbDestination);
                                if (piedXML == null || piedXML.fields==null || piedXML.fields.Count<2)
                                {
                                    AjouteDebug("createZenbetecPied cannot load masterdb.xml");
                                    return;
                                }
                                var isVertical = false;

                                // Known resolutions select a screenType, for example 1920x158
                                // gives 5 and 1080x1920 gives 10. Any other size keeps the
                                // template's screenType. Only 1080x1920 and 540x1920 are marked
                                // vertical.
                                var pW = screenHead.screen[i].width;
                                var pH = screenHead.screen[i].height;
                                piedXML.screenWidth = pW;
                                piedXML.screenHeight = pH;
                                if (pW == 1920 && pH == 158)
                                {
                                    piedXML.screenType = 5;
                                }
                                if (pW == 2880 && pH == 158)
                                {
                                    piedXML.screenType = 6;
                                }
                                if(pW== 3840 && pH == 160)
                                {
                                    piedXML.screenType = 7;
                                }
                                if (pW == 1920 && pH == 720)
                                {
                                    piedXML.screenType = 8;
                                }
                                if (pW == 1920 && pH == 360)
                                {
                                    piedXML.screenType = 9;
                                }
                                if (pW == 1080 && pH == 1920)
                                {
                                    piedXML.screenType = 10;
                                    isVertical = true;
                                }
                                if (pW == 1920 && pH == 540)
                                {
                                    piedXML.screenType = 11;
                                }
                                if (pW == 540 && pH == 1920)
                                {
                                    piedXML.screenType = 12;
                                    isVertical = true;
                                }
                                // Turns on flag bit 12 of flag2 through setValueFromBit.
                                piedXML.flag2 = v.myTELREVEXHelper.setValueFromBit(piedXML.flag2, 12, true);


                                piedXML.var4 =mDD1.Compteur.ToString();
                                screenHead.screen[i].playlistId= mDD1.Compteur;
                                // creeTousDirectory is called on the target path before the new
                                // file is written there.
                                creeTousDirectory(masterDbSource);
                                piedXML.saveMyXML(masterDbSource, false, false);
                                // A save error is only logged, and the screen's level is still
                                // created.
                                if (piedXML.error != "")
                                {
                                    AjouteDebug("!!!! createZenbetecPied  for " + masterDbSource + " Error=" + piedXML.error);
                                }
                                // Each screen gets a sub-level under the vitrine level, named
                                // after the screen and using the vitrine level's settings. 0 means
                                // failure.
                                var rootSLcompteur2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, rootSL.compteur, screenHead.screen[i].name,
                                rootSL.paramSL, rootSL.masterLevel);
                                if (rootSLcompteur2 == 0)
                                {
                                    AjouteDebug("createZenbetecPied cannot create SL level");
                                    return;
                                }
                                var scheduleLevels2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, rootSLcompteur2, 0);
                                // Reading the new level back must return exactly one entry.
                                if (scheduleLevels2 == null || scheduleLevels2.Count !=1)
                                {
                                    AjouteDebug("createZenbetecPied cannot create level1");
                                    return;
                                }
                                var sl = scheduleLevels2[0];
                                sl.putArgument();
                                // The vitrine level's masterMode, tvtcond and publishMode are
                                // copied, because the sub-level is created only with paramSL and
                                // masterLevel.
                                sl.masterMode = rootSL.masterMode;
                                sl.tvtcond = rootSL.tvtcond;
                                sl.publishMode = rootSL.publishMode;
                                // Vertical screens get a device parameter file named after the
                                // level id, for example prive\devicesParameters\812.xml for level
                                // 812, with androidParams.screenOrientation set to 2.
                                if (isVertical)
                                {
                                    var tdp = new TELREVEXDeviceParameters();

                                    tdp.levelID = sl.compteur;

                                    if (isVertical)
                                    {
                                        tdp.setParam = true;
                                        tdp.androidParams = new TELREVEXDeviceParametersForAndroid();
                                        tdp.androidParams.screenOrientation = 2;
                                    }

                                    string deviceParameterPath = "prive\\devicesParameters\\"+sl.compteur+".xml";
                                    TELREVEXDevicesParameters devicesParameters = new TELREVEXDevicesParameters();
                                    devicesParameters.parameters.Add(tdp);
                                    string txt = v.myTELREVEXHelper.TELREVEX.SerializeObject(devicesParameters);
                                    creeTousDirectory(deviceParameterPath);
                                    v.myTELREVEXHelper.saveFile(deviceParameterPath, 0, txt, 1);
                                }
                                
                                // faitArgument comes before ScheduleLevelsUpdate so the copied
                                // fields are stored with the level.
                                sl.faitArgument();
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);

                                // scheduleLevelId receives the masterDb.xml item id, the same
                                // value as playlistId. This is the value that goes into piedIds.
                                screenHead.screen[i].scheduleLevelId = mDD1.Compteur;
                                AjouteDebug("createZenbetecPied  A3");
                                TELREVEXAwesomiumParams p = new TELREVEXAwesomiumParams();
                                // var1 passes the screen database item id to creeSchedule2, and
                                // var2 is set to 1 only for vertical screens.
                                if (isVertical) p.var2 = 1;
                                p.var1 = mDD1.compteur;
                                creeSchedule2(v, sl, false, 6, 0, p);
                                // piedIds becomes a ";"-separated list of
                                // "deviceId,scheduleLevelId" pairs, for example "D1,501;D2,502".
                                // It is later given to publishSchedule.
                                if (piedIds != "") piedIds += ";";
                                piedIds += screenHead.screen[i].deviceId + "," + screenHead.screen[i].scheduleLevelId;
                            }
                        }
                    }
                    // The updated screen list, now holding playlistId and scheduleLevelId, is
                    // re-encoded as indented JSON in base64. The parameter is rebuilt with segment
                    // 5 holding spt unchanged and segment 3 holding the new list, matching the two
                    // getArgument reads above.
                    var txt1 = Newtonsoft.Json.JsonConvert.SerializeObject(screenHead, Newtonsoft.Json.Formatting.Indented);
                    byte[] encDataByte1;
                    encDataByte1 = System.Text.Encoding.UTF8.GetBytes(txt1);
                    txt1 = Convert.ToBase64String(encDataByte1);


                    res1.specialTypeParameter = "5," + spt + ";3," + txt1;
                }
                else
                {
                    // When both trees already existed, the vitrine media folder is required.
                    if (rootM == null)
                    {
                        AjouteDebug("createZenbetecPied cannot get rootMei");
                        return;
                    }
                    masterLevelId = rootM.compteur;
                }
                List<mdbForPied> mdb = new List<mdbForPied>();
                AjouteDebug("createZenbetecPied root=" + dirRoot);
                // For a databaseName of ...\Databases\Shop\masterdb.xml, dirRoot is
                // ...\Databases\Shop and dirRoot2 is ...\Databases\Shop\Shop_diffusion. This
                // matches the vitrine folder under the parent level.
                var dirRoot2 = dirRoot + "\\" + Path.GetFileName(dirRoot) + "_diffusion";
                AjouteDebug("createZenbetecPied root2=" + dirRoot2);
                var masterDbPath = dirRoot + "\\" +  "masterdb.xml";
                for (int i = 0; i < screenHead.screen.Count(); i++)
                {

                    ePLVScreen screen = screenHead.screen[i];
                    var piedDbName= dirRoot2 + "\\" + screen.name  + "\\masterdb.xml";
                    AjouteDebug("createZenbetecPied name=" + piedDbName);
                    // Screen names that would leave dirRoot2 are skipped, and so are missing or
                    // unreadable files.
                    if (!isInsideFolder(dirRoot2, piedDbName))
                    {
                        AjouteDebug("createZenbetecPied invalid screen name");
                        continue;
                    }
                    if (File.Exists(piedDbName) == false)
                    {
                        AjouteDebug("createZenbetecPied doesn't exist");
                        continue;
                    }
                    myXML piedXML = new myXML();
                    piedXML = piedXML.loadMyXML(piedDbName);
                    if (piedXML == null || piedXML.fields==null || piedXML.fields.Count<2)
                    {
                        AjouteDebug("createZenbetecPied cannot load masterdb.xml");
                        continue;
                    }

                    // Every field's records are cleared, so each call rebuilds a screen database
                    // entirely from the current master records.
                    for (int j=0;j<piedXML.fields.Count;j++)
                    {
                        piedXML.fields[j].records = new List<myRecord>();
                    }
                    AjouteDebug("createZenbetecPied ok for loading");


                    var mdbData = new mdbForPied();
                    mdbData.masterDb = res1;
                    mdbData.masterDbName = masterDbPath;
                    mdbData.piedDb = piedXML;
                    mdbData.piedDbName = piedDbName;
                    // playlistId was set by the masterdb.xml lookup or by the rebuild, and is used
                    // below to notify the remote service.
                    mdbData.piedDbId = screen.playlistId;
                    mdb.Add(mdbData);
                }
                // mdb[j] lines up with screenHead.screen[j] only if no screen was skipped. On a
                // mismatch nothing is filled, saved or published.
                if (mdb.Count != screenHead.screen.Count())
                {
                    AjouteDebug("!!!! createZenbetecPied mdb.Count=" + mdb.Count + " != screenHead.screen.Count()=" + screenHead.screen.Count());
                }
                else
                {
                    
                    // The number of records in field 0 drives the loop. Fields 10 and 12 are read
                    // at the same record index.
                    if (res1.fields[0].records.Count > 0)
                    {
                        AjouteDebug("createZenbetecPied record count=" + res1.fields[0].records.Count);
                        for (var i=0;i< res1.fields[0].records.Count;i++)
                        {
                            try
                            {
                                // Records whose field 10 starts with "TELREVEXWidgetEplv2" carry a
                                // base64 JSON screen list in field 12. Their elements are routed
                                // to the screens whose id matches.
                                if (res1.fields[10].records[i].val.StartsWith("TELREVEXWidgetEplv2"))
                                {
                                    AjouteDebug("createZenbetecPied TELREVEXWidgetEplv2");
                                    ePLVScreenHead2 regletteHead = null;
                                    List<ePLVScreen2> screens2 = null;
                                    var data1 = res1.fields[12].records[i].val;
                                    if (data1 != "")
                                    {
                                        encDataByte = Convert.FromBase64String(data1);
                                        data1 = System.Text.Encoding.UTF8.GetString(encDataByte);
                                        AjouteDebug("createZenbetecPied base64=" + data1);
                                        regletteHead = Newtonsoft.Json.JsonConvert.DeserializeObject<ePLVScreenHead2>(data1);
                                        if (regletteHead != null && regletteHead.screen != null)
                                        {
                                            AjouteDebug("createZenbetecPied regletteHead !=null");
                                            screens2 = regletteHead.screen.ToList();
                                        }

                                    }
                                    // A widget record with no decodable screens is skipped, and
                                    // the loop moves on to the next record.
                                    if (screens2 == null || screens2.Count==0)
                                    {
                                        AjouteDebug("createZenbetecPied screens2 == null");
                                        continue;
                                    }
                                    for (var j = 0; j < screenHead.screen.Count(); j++)
                                    {
                                        for (int k = 0; k < screens2.Count(); k++)
                                        {
                                            // Screens are matched by id, not by name. Each match
                                            // adds that element to the matching screen's database,
                                            // and repeated ids cause repeated calls.
                                            if(screens2[k].id== screenHead.screen[j].id)
                                            {
                                                createZenbetecPiedElt(v, res1, i, screens2[k], mdb[j]);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other record is given to every screen's database.
                                    for (var j=0;j< screenHead.screen.Count();j++)
                                    {
                                        AjouteDebug("createZenbetecPiedMedia i="+i);
                                        createZenbetecPiedMedia(v,res1, i, mdb[j]);
                                    }
                                }
                            }
                            catch(Exception e)
                            {
                                // An error in one record, such as a missing field index or bad
                                // JSON, is logged and the next record is still processed.
                                AjouteDebug("createZenbetecPied JsonConvert error:" + e.Message);
                            }
                        }
                    }

                    AjouteDebug("createZenbetecPied ici");
                    // Saving happens only after all records are processed, so each file is written
                    // once per call.
                    for (int i = 0; i < mdb.Count; i++)
                    {
                        mdb[i].piedDb.saveMyXML(mdb[i].piedDbName, false, false);
                    }

                    AjouteDebug("createZenbetecPied ici1");
                    // After a rebuild, the new vitrine schedule is published with the device and
                    // level pairs. rootSL is always set when this branch runs.
                    if (!foundSL || !foundML)
                        {
                        publishSchedule(v, 1, rootSL.compteur, 0, rootSL, 0, 1, "", "", "",piedIds);
                    }
                    else
                    {
                        try
                        {
                            var compteur = 0;
                            // When both trees already existed, the remote service is called with
                            // code 42 for each screen database, using its playlistId and its var5
                            // value as an integer. If var5 does not parse, only that screen is
                            // skipped.
                            var connection = configureEVW(v, false);
                            if (connection.status == true)
                            {
                                for (int i = 0; i < mdb.Count; i++)
                                {
                                    compteur = 0;
                                    try
                                    {
                                        compteur = int.Parse(mdb[i].piedDb.var5);
                                        connection.oserviceEVW.genericMethod(42, mdb[i].piedDbId, compteur, "0", "");
                                    }
                                    catch(Exception e)
                                    {
                                        AjouteDebug("createZenbetecPied  Exception3 error:" + e.Message.ToString());
                                    }
                                }
                            }
                            else
                            {
                                AjouteDebug("createZenbetecPied cannot connect to everyWhere");
                            }
                        }
                        catch (Exception exx)
                        {
                            AjouteDebug("createZenbetecPied  Exception2 error:" + exx.Message.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches anything not handled above. Changes made before the failure stay as they
                // are.
                AjouteDebug("createZenbetecPied Exception error:" + e.Message);
            }

        }


        /// <summary>
        /// Works on the last record of res, so the element's record must already be at the end. For
        /// a "FastModel:" URL it copies the model database named by tvtdb and its thumbnail from
        /// the master database folder into the screen database folder. It then stores tvtdb, empId,
        /// the preview path and a cloud thumbnail URL in fields 1, 2, 3 and 9 of that record. Any
        /// URL without the prefix, an empty payload or an empty res leaves everything unchanged.
        /// </summary>
        private void createZenbetecPiedEltOneFastModel(myViewBag v, myXML res, ePLVScreen2Elt elt,mdbForPied m)
        {
            var url = elt.mediaUrl;
            try
            {
                AjouteDebug("createZenbetecPiedEltOneFastModel url=" + url);
                if (url.StartsWith("FastModel:"))
                {
                    // 10 is the length of "FastModel:". The rest is base64-encoded UTF-8 JSON.
                    var base64 = url.Substring(10);
                    AjouteDebug("createZenbetecPiedEltOneFastModel base64=" + base64);
                    if (base64 != "")
                    {
                        byte[] encDataByte;

                        encDataByte = Convert.FromBase64String(base64);
                        base64 = System.Text.Encoding.UTF8.GetString(encDataByte);
                        var efm = Newtonsoft.Json.JsonConvert.DeserializeObject<ePLVScreenFastModel>(base64);
                        if (efm != null)
                        {
                            var n = res.fields[0].records.Count;
                            if (n > 0)
                            {
                                n--;
                                // The last record's field 0 value names the thumbnail copy
                                // id_<value>.jpg, so each record gets its own thumbnail file.
                                var tvtid0 = res.fields[0].records[n].val;
                                var tvtdb = efm.tvtdb;
                                var tvtid = efm.empId;
                                // Doubled backslashes are collapsed, so "a\\\\b" becomes "a\\b".
                                // The "_high.jpg" suffix is replaced so the normal-size thumbnail
                                // file is copied.
                                var tvtpreview = efm.previewDesign.Replace("\\\\", "\\");
                                var thumb = efm.mediaUrl.Replace("_high.jpg", ".jpg");
                                AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl tvtdb=" + tvtdb + " tvtid=" + tvtid+" tvtpreview="+tvtpreview+ " thumb="+thumb+ " m.masterDbName="+ m.masterDbName);
                                var fastModeldDatabaseSource = Path.GetDirectoryName(m.masterDbName) + "\\"+ tvtdb +".xml";
                                var fastModeldDatabaseDestination= Path.GetDirectoryName(m.piedDbName) + "\\" + tvtdb + ".xml";
                                AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl fastModeldDatabaseSource=" + fastModeldDatabaseSource+ " fastModeldDatabaseDestination="+ fastModeldDatabaseDestination);
                                // Both paths are checked so that a tvtdb value cannot point
                                // outside the master or screen database folders.
                                if (!isInsideFolder(Path.GetDirectoryName(m.masterDbName), fastModeldDatabaseSource) ||
                                    !isInsideFolder(Path.GetDirectoryName(m.piedDbName), fastModeldDatabaseDestination))
                                {
                                    AjouteDebug("createZenbetecPiedEltOneFastModel invalid tvtdb=" + tvtdb);
                                    return;
                                }
                                // File.Copy without overwrite throws if the target exists, so any
                                // old copy is deleted first, ignoring delete errors.
                                if (File.Exists(fastModeldDatabaseDestination))
                                {
                                    try
                                    {
                                        File.Delete(fastModeldDatabaseDestination);
                                    }
                                    catch
                                    {

                                    }
                                }

                                // A missing source throws into the catch below, and then the
                                // record fields are not updated.
                                File.Copy(fastModeldDatabaseSource, fastModeldDatabaseDestination);

                                // Only the file name of the thumbnail URL is used, and it is
                                // looked up in the master folder's temp\masterDb.
                                var fastModeldThumbSource = Path.GetDirectoryName(m.masterDbName) + "\\temp\\masterDb\\" + Path.GetFileName(thumb);
                                var fastModeldThumbDestination = Path.GetDirectoryName(m.piedDbName) + "\\temp\\masterDb\\id_"+ tvtid0+ ".jpg";
                                AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl fastModeldThumbSource=" + fastModeldThumbSource+" fastModeldThumbDestination="+ fastModeldThumbDestination);
                                // The destination is checked because tvtid0 comes from record
                                // data.
                                if (!isInsideFolder(Path.GetDirectoryName(m.piedDbName), fastModeldThumbDestination))
                                {
                                    AjouteDebug("createZenbetecPiedEltOneFastModel invalid thumb destination");
                                    return;
                                }
                                if (File.Exists(fastModeldDatabaseDestination))
                                {
                                    try
                                    {
                                        File.Delete(fastModeldThumbDestination);
                                    }
                                    catch
                                    {

                                    }
                                }
                                v.myTELREVEXHelper.creeTousDirectory(fastModeldThumbDestination);
                                File.Copy(fastModeldThumbSource, fastModeldThumbDestination);
                                // The thumbnail path is turned into a cloud URL relative to
                                // mediasDir. For example "<mediasDir>\a b\id_7.jpg" becomes
                                // "TELREVEXCloud:/Medias/a%20b/id_7.jpg". This relies on the path
                                // starting with mediasDir.
                                fastModeldThumbDestination = fastModeldThumbDestination.Substring(mediasDir.Length + 1);
                                fastModeldThumbDestination = fastModeldThumbDestination.Replace("\\", "/");
                                fastModeldThumbDestination = fastModeldThumbDestination.Replace(" ", "%20");
                                fastModeldThumbDestination = "TELREVEXCloud:/Medias/" + fastModeldThumbDestination;
                                // Field 9 gets the cloud URL and its id is reset to 0, so the
                                // value is read as a URL rather than a media item id.
                                res.fields[1].records[n].val = tvtdb;
                                res.fields[2].records[n].val = tvtid;
                                res.fields[3].records[n].val = tvtpreview;
                                res.fields[9].records[n].val = fastModeldThumbDestination;
                                res.fields[9].records[n].id = 0;
                            }
                        }
                        else
                        {
                            AjouteDebug("createZenbetecPiedEltOneFastModel efm=null");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createZenbetecPiedEltOneFastModel Exception error:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns the high-resolution form of a FastModel image URL. A URL already containing
        /// "_high.jpg" is returned as is. A jpg or png name gets "_high" before its extension, so
        /// "a/b.png" becomes "a/b_high.png" and "x.JPG" becomes "x_high.JPG", keeping the case of
        /// the extension. Other URLs come back unchanged. It returns an empty string for a
        /// non-FastModel URL, an empty payload, null JSON or any exception.
        /// </summary>
        private string createZenbetecPiedEltOneGetFastModelImageUrl(myViewBag v, string url)
        {
            try
            {

                AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl url=" + url);
                if (url.StartsWith("FastModel:"))
                {
                    var base64 = url.Substring(10);
                    AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl base64=" + base64);
                    if (base64 != "")
                    {
                        byte[] encDataByte;

                        encDataByte = Convert.FromBase64String(base64);
                        base64 = System.Text.Encoding.UTF8.GetString(encDataByte);
                        var efm = Newtonsoft.Json.JsonConvert.DeserializeObject<ePLVScreenFastModel>(base64);
                        if (efm != null)
                        {
                            if (efm.mediaUrl.Contains("_high.jpg"))
                            {
                                return efm.mediaUrl;
                            }
                            // LastIndexOf finds the last dot anywhere in the URL. If there is no
                            // extension, the text after a dot in a folder name does not equal jpg
                            // or png, so the URL is returned unchanged.
                            var p1 = efm.mediaUrl.LastIndexOf('.');
                            if (p1 != -1)
                            {
                                var ext = efm.mediaUrl.Substring(p1 + 1);
                                var rootName = efm.mediaUrl.Substring(0, p1);
                                AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl name=" + rootName + " ext=" + ext);
                                if (ext.ToLower() == "jpg" || ext.ToLower() == "png")
                                {
                                    return rootName + "_high." + ext;
                                }
                            }
                            AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUrl efm.mediaUrl=" + efm.mediaUrl);
                            return efm.mediaUrl;
                        }
                        else
                        {
                            AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUr efm=null");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createZenbetecPiedEltOneGetFastModelImageUr Exception error:" + ex.Message);
            }
            return "";

        }

        /// <summary>
        /// Resolves an element's image to a local file path, and returns an empty string on any
        /// failure. A FastModel URL is mapped back from its cloud form to a path under mediasDir.
        /// Any other URL is ignored, and the path is built from media item id under
        /// mediasDir\videos.
        /// </summary>
        private string createZenbetecPiedEltOneGetImageUrl(myViewBag v, int id, string url)
        {
            try {
                string imageUrl = "";
                AjouteDebug("createZenbetecPiedEltOneGetImageUrl url="+url);
                if (url.StartsWith("FastModel:"))
                {
                    var base64 = url.Substring(10);
                    AjouteDebug("createZenbetecPiedEltOneGetImageUrl base64=" + base64);
                    if (base64 != "")
                    {
                        byte[] encDataByte;

                        encDataByte = Convert.FromBase64String(base64);
                        base64 = System.Text.Encoding.UTF8.GetString(encDataByte);
                        var efm = Newtonsoft.Json.JsonConvert.DeserializeObject<ePLVScreenFastModel>(base64);
                        if (efm != null)
                        {
                            imageUrl = efm.mediaUrl;
                            // Reverses the cloud URL form built in
                            // createZenbetecPiedEltOneFastModel. For example,
                            // "TELREVEXCloud:/Medias/a%20b/id_7.jpg" becomes "<mediasDir>\a
                            // b\id_7.jpg". Both spellings of the Medias prefix are removed. Only
                            // "%20" is decoded, so other percent escapes stay as they are.
                            imageUrl=imageUrl.Replace("TELREVEXCloud:/medias/", "");
                            imageUrl = imageUrl.Replace("TELREVEXCloud:/Medias/", "");
                            imageUrl = imageUrl.Replace('/', '\\');
                            imageUrl = imageUrl.Replace("%20", " ");
                            imageUrl = imageUrl.TrimEnd('\\');
                            imageUrl = mediasDir + "\\" +  imageUrl;
                            AjouteDebug("createZenbetecPiedEltOneGetImageUrl tempFastModel=" + imageUrl);
                            // Rejects a decoded path that points outside mediasDir.
                            if (!isInsideFolder(mediasDir, imageUrl))
                            {
                                AjouteDebug("createZenbetecPiedEltOneGetImageUrl invalid mediaUrl");
                                return "";
                            }
                            return imageUrl;
                        }
                        else
                        {
                            AjouteDebug("createZenbetecPiedEltOneGetImageUrl efm=null");
                        }
                    }
                }
                else
                {
                    // The media item's full name is placed under mediasDir\videos. A trailing
                    // backslash is removed, as is done for the database paths above.
                    imageUrl = getFullMediaItemName1(v, id, "");
                    imageUrl = mediasDir + "\\videos\\" + imageUrl;


                    imageUrl = imageUrl.TrimEnd('\\');
                    AjouteDebug("createZenbetecPiedEltOneGetImageUrl temp=" + imageUrl);
                    return imageUrl;


                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createZenbetecPiedEltOneGetImageUr Exception error:" + ex.Message);
            }
            return "";

        }


    }
}
