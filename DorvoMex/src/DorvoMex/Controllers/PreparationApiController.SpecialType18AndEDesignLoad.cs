/*
 * Sets up and reads display data for the web editor inside the preparation API controller.
 * handleModifSpecialType18 decodes a base64 JSON screen list from a special-type parameter. It
 * then checks whether a "<parent media name>_Diffusion" schedule level and a media directory of
 * the same name each hold one entry per screen. If either side is incomplete, it deletes both and
 * rebuilds the level, the folders, a masterdb.xml item and a child schedule level per screen, then
 * rewrites the parameter and publishes; if both are complete, it sends level-assignment commands
 * to the devices whose current level differs. The other three methods shape stored data for an
 * Angular front end: column definitions for a schedule group, column definitions for a template
 * design, and that template's first-record values in matching column order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Web.Http; //ApiController
using Newtonsoft.Json;

using DorvoMex.Models;
using DorvoMex.Helper;
using QuaviZo.sources;
using QuaviZo.Helper;
using DevExpress.XtraRichEdit.Export.Html;



namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Returns true after a rebuild and publish or after the device pass, and false on a
        /// missing or malformed parameter, a failed lookup or creation, or an exception.
        /// getArgument reads two arguments from res.specialTypeParameter: argument 5 must be
        /// "scheduleLevelID,x" with a nonzero first number, and argument 3 must be base64 of UTF-8
        /// JSON for an ePLVScreenHead with at least one screen. oldParam is not read here. After a
        /// rebuild, res.specialTypeParameter is replaced so the caller gets the screen list with
        /// its new scheduleLevelId and playlistId values.
        /// </summary>
        private bool handleModifSpecialType18(myViewBag v, myXML res, string oldParam, int databaseID)
        {
            try
            {
                
                string name = getFullMediaItemName1(v, databaseID, "");
                name = name.TrimEnd('\\');
                name = mediasDir + "\\misc\\Databases\\" + name;
                // An empty parameter skips all the work below and falls through to the final
                // return false.
                if (res.specialTypeParameter != "")
                {
                    AjouteDebug("handleModifSpecialType18 res.specialTypeParameter=" + res.specialTypeParameter);
                    string screenHead1 = "";
                    int scheduleLevelID = 0;
                    ePLVScreenHead screenHead = null;
                    string param1 = getArgument(res.specialTypeParameter, 5);
                    if (param1 != "")
                    {
                        // The argument must split into exactly two comma parts, but only the first
                        // one is parsed. For example, "42,7" gives scheduleLevelID 42. Int32.Parse
                        // throws on non-numeric text, and the outer catch turns that into false.
                        var split = param1.Split(',').ToList<string>();
                        if (split == null || split.Count != 2)
                        {
                            return false;
                        }
                        scheduleLevelID = Int32.Parse(split[0]);
                    }
                    // A missing argument 5 leaves scheduleLevelID at 0, so it is refused just like
                    // an explicit 0.
                    if (scheduleLevelID==0)
                    {
                        AjouteDebug("createZenbetecPied parameters not OK");
                        return false;
                    }
                    screenHead1 = getArgument(res.specialTypeParameter, 3);
                    AjouteDebug("createZenbetecPied6 param=" + screenHead1);
                    if (screenHead1 == "")
                    {
                        AjouteDebug("createZenbetecPied parameters not OK1");
                        return false;
                    }
                    // Argument 3 is decoded from base64 and then from UTF-8. Invalid base64 throws
                    // FormatException, which ends in the outer catch.
                    var newBytes3 = Convert.FromBase64String(screenHead1);
                    screenHead1 = System.Text.Encoding.UTF8.GetString(newBytes3); 
                    AjouteDebug("createZenbetecPied screenHead=" + screenHead1);
                    // Every ".5," in the JSON text becomes "," before deserialising, even inside
                    // strings. For example, "width":1920.5, is read as 1920.
                    screenHead1 = screenHead1.Replace(".5,", ","); //just for supporting old manager application
                    screenHead = Newtonsoft.Json.JsonConvert.DeserializeObject<ePLVScreenHead>(screenHead1);
                    if (screenHead == null)
                    {
                        AjouteDebug("createZenbetecPied screenHead not OK");
                        return false;
                    }
                    // Every later loop indexes screenHead.screen by position and compares counts
                    // against it, so a null or empty list is refused here.
                    if (screenHead.screen == null || screenHead.screen.Count() == 0)
                    {
                        AjouteDebug("createZenbetecPied screenHead not OK1");
                        return false;
                    }
                    // miMasterDB is the database media item. Its level field points to the parent
                    // media item, whose name forms the vitrine name and under which the vitrine
                    // folder is searched and created.
                    MediaItems miMasterDB = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseID);
                    if (miMasterDB == null)
                    {
                        AjouteDebug("createZenbetecPied cannot find miMasterDB");
                        return false;
                    }
                    MediaItems miLevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miMasterDB.level);
                    if (miLevel == null)
                    {
                        AjouteDebug("createZenbetecPied cannot findimiLevel");
                        return false;
                    }
                    //-------------------------------
                    //cherche le scheduleLvel pere du device
                    List<ScheduleLevels> allScheduleLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelID, 0, "");
                    // Mode 0 fetches the level with this id itself. Its paramSL, masterLevel,
                    // masterMode, tvtcond and publishMode are copied onto the levels created
                    // below.
                    if (allScheduleLevels == null || allScheduleLevels.Count == 0)
                    {
                        AjouteDebug("createZenbetecPied schedule level not found");
                        return false;
                    }
                    ScheduleLevels scheduleLevel = allScheduleLevels[0];
                    // putArgument is called after each ScheduleLevels fetch here before its fields
                    // are used, and faitArgument is called before ScheduleLevelsUpdate further
                    // down.
                    scheduleLevel.putArgument();

                    //cherche  schedulelevels"vitrine name"_Diffusion
                    int childScheduleLevelId=0;
                    // Example: a parent media item named Shop12 gives vitrineName
                    // Shop12_Diffusion. Every name comparison below is lower-cased, so a level
                    // named shop12_diffusion also matches.
                    string vitrineName = miLevel.name+"_Diffusion"; // le nom de la vitrine est le nom du level associé au master
                    AjouteDebug("createZenbetecPied vitrineName:" + vitrineName + " scheduleLevelID="+ scheduleLevelID);
                           
                    //vérifie s'il existe ce scheduleLevel juste au dessous du device
                    bool foundSL = false;
                    // Lists the direct sub-levels of the device schedule level to look for an
                    // existing vitrine level.
                    List<ScheduleLevels> allScheduleLevels2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelID, (int)scheduleLevelsListVALUE.SCHEDULELevelsLISTVALUEGETSUBLEVELS, "");
                    if (allScheduleLevels2 != null && allScheduleLevels2.Count > 0)
                    {
                        AjouteDebug("createZenbetecPied S1 count=" + allScheduleLevels2.Count);
                        for (int i = 0; i < allScheduleLevels2.Count; i++)
                        {
                            AjouteDebug("createZenbetecPied S2 name=" + allScheduleLevels2[i].name.ToLower());
                            // Only the first sub-level with the vitrine name is examined. Its id
                            // is kept in childScheduleLevelId even when its screens are
                            // incomplete, so the rebuild path can delete it.
                            if (allScheduleLevels2[i].name.ToLower() == vitrineName.ToLower())
                            {
                                AjouteDebug("createZenbetecPied trouvé SL:" + vitrineName);
                                //vérifie les screens directories sous le vitrineName par niveau
                                List<ScheduleLevels> allScheduleLevelsScreen = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, allScheduleLevels2[i].compteur, (int)scheduleLevelsListVALUE.SCHEDULELevelsLISTVALUEGETSUBLEVELS, "");
                                AjouteDebug("createZenbetecPied trouvé SL count=" + allScheduleLevelsScreen.Count);
                                if (allScheduleLevelsScreen != null && allScheduleLevelsScreen.Count>0)
                                {
                                    int found = 0;
                                    // For each screen, the first sub-level with the same
                                    // lower-cased name supplies that screen's scheduleLevelId.
                                    // foundSL becomes true only if the match count equals the
                                    // screen count. For example, screens A and B with sub-levels A
                                    // and C give 1 of 2, so foundSL stays false. Two screens both
                                    // named A each count against a single sub-level A.
                                    for (int k = 0; k < screenHead.screen.Count(); k++)
                                    {
                                        for (int j = 0; j < allScheduleLevelsScreen.Count; j++)
                                        {
                                            if (allScheduleLevelsScreen[j].name.ToLower() == screenHead.screen[k].name.ToLower())
                                            {
                                                screenHead.screen[k].scheduleLevelId= allScheduleLevelsScreen[j].compteur;
                                                AjouteDebug("createZenbetecPied trouvé:" + allScheduleLevelsScreen[j].name);
                                                found++;
                                                break;
                                            }
                                        }
                                    }
                                    if (found == screenHead.screen.Count())
                                    {
                                        AjouteDebug("createZenbetecPied tous les SL trouvés");
                                        foundSL = true;
                                    }
                                }
                                childScheduleLevelId = allScheduleLevels2[i].compteur;
                                break;
                            }
                        }
                    }
                    //vérifie s'il existe les mediaItems ScheduleZenbetec et devices dessous
                    bool foundML = false;
                    MediaItems rootMei = null; // screen racine directory
                    int rootMediaID = 0;
                    string rootName="";
                    // The media side is checked the same way. It looks for a directory item
                    // (dirType 1) named like the vitrine under the parent media item, holding a
                    // child item for each screen name.
                    List<MediaItems> allMediaItems2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miLevel.compteur, null, "", false, "", false);
                    if (allMediaItems2 != null && allMediaItems2.Count > 0)
                    {
                        for (int i = 0; i < allMediaItems2.Count; i++)
                        {
                            if (allMediaItems2[i].dirType == 1 && allMediaItems2[i].name.ToLower() == vitrineName.ToLower())
                            {                                
                                // The screen folders are listed one level below the vitrine
                                // directory; a null or empty list leaves foundML false.
                                List<MediaItems> allMediaItemsScreen = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, allMediaItems2[i].compteur, null, "", false, "", false);
                                if (allMediaItemsScreen != null && allMediaItemsScreen.Count > 0)
                                {
                                    int found2 = 0;                                    
                                    for (int k = 0; k < screenHead.screen.Count(); k++)
                                    {
                                        for (int j = 0; j < allMediaItemsScreen.Count; j++)
                                        {
                                            if (allMediaItemsScreen[j].name.ToLower() == screenHead.screen[k].name.ToLower())
                                            {
                                                //on met  dans le champ playlistId le masterdb file pour les vitrines
                                                // sera écrasé par la création du masterdb mais on garde pour les restores
                                                if (screenHead.screen[k].playlistId == 0) 
                                                {
                                                    List<MediaItems> allMediaItemsScreenChild = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, allMediaItemsScreen[j].compteur, null, "", false, "", false);
                                                    if (allMediaItemsScreenChild != null && allMediaItemsScreenChild.Count > 0)
                                                    {                                                        
                                                        for (int m = 0; m < allMediaItemsScreenChild.Count; m++)
                                                        {
                                                            if (allMediaItemsScreenChild[m].name.ToLower() == "masterdb.xml")
                                                            {
                                                                screenHead.screen[k].playlistId = allMediaItemsScreenChild[m].compteur; 
                                                            }
                                                        }
                                                    }
                                                }
                                                found2++;
                                                break;
                                            }
                                        }
                                    }
                                    // foundML needs every screen name matched, whether or not a
                                    // masterdb.xml child was found for it.
                                    if (found2 == screenHead.screen.Count())
                                    {
                                        foundML = true;
                                        AjouteDebug("createZenbetecPied tous les ML trouvés");
                                    }
                                }
                                // rootMei keeps the vitrine directory even when it is incomplete.
                                // The rebuild path then deletes it, and the reuse path requires it
                                // to be non-null.
                                rootMei = allMediaItems2[i];
                                break;
                            }
                        }
                    }
                    AjouteDebug("createZenbetecPied foundSL=" + foundSL.ToString() + " foundML="+ foundML.ToString());
                    string deviceParametersString = "";
                    // The rebuild runs when either side is incomplete. Whatever was found is
                    // deleted first, so schedule levels and media are always recreated together
                    // instead of being merged with partial leftovers.
                    if (foundSL == false || foundML == false)
                    {
                        AjouteDebug("createZenbetecPied foundSL == false || foundML==false");
                        if (childScheduleLevelId != 0)
                        {
                            // The old vitrine level is removed before a new one of the same name
                            // is added. The lookup above stops at the first sub-level with that
                            // name, so a leftover could be picked instead of the new one on a
                            // later call.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsDelete(childScheduleLevelId);
                            childScheduleLevelId = 0;
                        }
                        
                        if (rootMei!=null)
                        {
                            int rootMediaId = rootMei.compteur;
                            String rootMediaItemlocalPath = getFullMediaItemName1(v, rootMediaId, "");
                            rootMediaItemlocalPath = rootMediaItemlocalPath.TrimEnd('\\');
                            rootMediaItemlocalPath = mediasDir + "\\misc\\databases\\" + rootMediaItemlocalPath;
                            //supprime physiquement avant le mediaItem
                            try
                            {
                                System.IO.Directory.Delete(rootMediaItemlocalPath, true);
                            }
                            catch
                            { }
                            // After the record is deleted, the parent level's last-modified date
                            // is updated and the change is signalled for the removed id, in that
                            // order; rootMei is then cleared so it is recreated below.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.MediaItemsDelete(rootMediaId, 1, v.telrevexUser.Compteur, rootMediaItemlocalPath);
                            updateLastModifiedDate(v, miLevel.compteur);
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.finChangementPourMediaItem(0, 2, v.myTELREVEXHelper.TELREVEX.IDMachine, rootMediaId,5,v.telrevexUser.email); 
                            rootMei = null;
                        }                    
                        //crée SL et médias manquants
                        childScheduleLevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, scheduleLevelID, vitrineName, scheduleLevel.paramSL, scheduleLevel.masterLevel);
                        if (childScheduleLevelId == 0)
                        {
                            AjouteDebug("createZenbetecPied cannot create level " + vitrineName);
                            return false;
                        }

                        //re-prend le scheduleLevel juste au dessous du device  pour la commande plus tard
                        List<ScheduleLevels> allScheduleLevels3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, childScheduleLevelId, 0, "");
                        if (allScheduleLevels3 == null || allScheduleLevels3.Count == 0)
                        {
                            AjouteDebug("createZenbetecPied schedule level not found 1");
                            return false;
                        }
                        scheduleLevel = allScheduleLevels3[0];
                        scheduleLevel.putArgument();
                        //crée media vitrineName avec en racine le /ml du device level(le nom le plus basique) avec l'UID que l'on connait                    
                        rootMei = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(miMasterDB.level, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", vitrineName, 0, 0, v.telrevexUser.email);
                        if (rootMei == null)
                        {
                            AjouteDebug("createZenbetecPied cannot create media level");
                            return false;
                        }
                        int vitrineMediaId = rootMei.compteur;
                        AjouteDebug("createZenbetecPied screenHead.screen.Count="+ screenHead.screen.Count());
                        //crée dans le media level les mediaitems /ml pour chaque device
                        for (int i = 0; i < screenHead.screen.Count(); i++)
                        {
                            string screenName = screenHead.screen[i].name;                            
                            MediaItems newMI = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(vitrineMediaId, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", screenName, 0, 0, v.telrevexUser.email);
                            if (newMI == null)
                            {
                                AjouteDebug("createZenbetecPied cannot create media level1");
                                return false;
                            }
                            // rootName is the new screen folder's path relative to misc\Databases,
                            // with any trailing backslash trimmed so the file name can be
                            // appended.
                            rootName = getFullMediaItemName1(v, newMI.compteur, "");
                            rootName = rootName.TrimEnd('\\');
                            AjouteDebug("createZenbetecPied rootNameHead =" + rootName);
                            //création du masterdb.xml
                            //le prend dans databases\_default\masterdb.xml
                            int newMediaId = newMI.compteur;
                            String Dest = mediasDir + "\\misc\\Databases\\" + rootName + "\\masterdb.xml";
                            AjouteDebug("createZenbetecPied source="+ Dest);
                            // A screen whose masterdb path would land outside misc\Databases is
                            // skipped. Its folder item stays, but it gets no masterdb file,
                            // schedule level or device entry, and it keeps its earlier ids.
                            if (!isInsideFolder(mediasDir + "\\misc\\Databases", Dest))
                            {
                                AjouteDebug("createZenbetecPied invalid screen name");
                                continue;
                            }
                            // mettre l'item du media dans les sources                            
                            MediaItems newMI2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(newMediaId, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, screenName, "masterDb.xml", 0, 0, v.telrevexUser.email);
                            // If the masterDb.xml item cannot be created, the screen is passed
                            // over without a masterdb file, schedule level or device entry.
                            if (newMI2 != null)
                            {
                                String masterDB = mediasDir + "\\misc\\Databases\\_default\\masterdb.xml";
                                TELREVEXScheduler.sources.myXML masterdbx = new TELREVEXScheduler.sources.myXML();
                                // The default template is reloaded for each screen, so every
                                // screen starts from an unmodified copy. The template must load
                                // with at least two fields, or the whole call fails.
                                masterdbx = masterdbx.loadMyXML(masterDB);
                                if (!(masterdbx != null && masterdbx.fields != null && masterdbx.fields.Count >= 2))
                                {
                                    AjouteDebug("createZenbetecPied cannot load masterdb.xml");
                                    return false;
                                }
                                // Known sizes map to screenType values 5 to 12. For example,
                                // 1920x158 gives 5 and 1080x1920 gives 10. Any other size keeps
                                // the template's screenType but still gets its own width and
                                // height. Only 1080x1920 and 540x1920 set portrait.
                                bool portrait = false;
                                int width = screenHead.screen[i].width;
                                int height = screenHead.screen[i].height;
                                masterdbx.screenWidth = width;
                                masterdbx.screenHeight = height;
                                if (width==1920 && height==158)
                                {
                                    masterdbx.screenType = 5;
                                }
                                if (width == 2880 && height == 158)
                                {
                                    masterdbx.screenType = 6;
                                }
                                if (width == 3840 && height == 160)
                                {
                                    masterdbx.screenType = 7;
                                }
                                if (width == 1920 && height == 720)
                                {
                                    masterdbx.screenType = 8;
                                }
                                if (width == 1920 && height == 360)
                                {
                                    masterdbx.screenType = 9;
                                }
                                if (width == 1080 && height == 1920)
                                {
                                    masterdbx.screenType = 10;
                                    portrait = true;
                                }
                                if (width == 1920 && height == 540)
                                {
                                    masterdbx.screenType = 11;                                    
                                }
                                if (width == 540 && height == 1920)
                                {
                                    masterdbx.screenType = 12;
                                    portrait = true;
                                }                                
                                masterdbx.flag2 = v.myTELREVEXHelper.setValueFromBit(masterdbx.flag2, 12, true); //preview dynamique envoyé au device  mais attention les audits  d'affiache
                                masterdbx.var4 = (newMI2.Compteur).ToString(); // rappel dans le masterdb le mediaId de la playlist
                                screenHead.screen[i].playlistId = newMI2.Compteur; //rappel aussi dans le screenHead  pour la commande (mais inutile la commande utilise le masterdb.xml)
                                // The whole folder chain for Dest is created before saving. A save
                                // error is only logged, and the loop goes on to create the level
                                // for that screen.
                                creeTousDirectory(Dest);                                
                                masterdbx.saveMyXML(Dest,false,false);
                                if (masterdbx.error != "")
                                {
                                    AjouteDebug("!!!! createZenbetecPied  for " + Dest + " Error=" + masterdbx.error);
                                }
                                //création du scheduleLevel du device
                                int deviceScheduleLevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, scheduleLevel.compteur, screenHead.screen[i].name, scheduleLevel.paramSL, scheduleLevel.masterLevel);
                                if (deviceScheduleLevelId == 0)
                                {
                                    AjouteDebug("createZenbetecPied cannot create SL level");
                                    return false;
                                }
                                //  recup deviceScheduleLevel parent pour le modifier après coup 
                                List<ScheduleLevels> allScheduleLevels4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, deviceScheduleLevelId, 0, "");
                                // Exactly one level must come back for the new id; zero or several
                                // fail the call.
                                if (allScheduleLevels4 == null || allScheduleLevels4.Count != 1)
                                {
                                    AjouteDebug("createZenbetecPied cannot create level1");
                                    return false;
                                }
                                ScheduleLevels scheduleLevel2 = allScheduleLevels4[0];
                                scheduleLevel2.putArgument();
                                screenHead.screen[i].scheduleLevelId = deviceScheduleLevelId;
                                scheduleLevel2.masterMode = scheduleLevel.masterMode;
                                scheduleLevel2.tvtcond = scheduleLevel.tvtcond;
                                scheduleLevel2.publishMode = scheduleLevel.publishMode;
                                
                                // A portrait screen gets a device parameters file named after its
                                // new level id, such as prive\devicesParameters\812.xml. The file
                                // holds one entry that sets the Android screenOrientation to 2.
                                if (portrait == true)
                                {
                                    TELREVEXDeviceParameters devicePramams = null;
                                    devicePramams = new TELREVEXDeviceParameters();
                                    devicePramams.levelID = scheduleLevel2.compteur;
                                    if (portrait == true)
                                    {
                                        devicePramams.setParam = true;
                                        devicePramams.androidParams = new TELREVEXDeviceParametersForAndroid();
                                        devicePramams.androidParams.screenOrientation = 2;
                                    }

                                    string FileNameParameters = "prive\\devicesParameters\\" + scheduleLevel2.compteur + ".xml";
                                    TELREVEXDevicesParameters allPublicParameters = new TELREVEXDevicesParameters();
                                    allPublicParameters.parameters.Add(devicePramams);
                                    string texte = v.myTELREVEXHelper.TELREVEX.SerializeObject(allPublicParameters);
                                    creeTousDirectory(FileNameParameters);
                                    v.myTELREVEXHelper.saveFile(FileNameParameters, 0, texte, 1);
                                }


                                // faitArgument is called after the copied fields are set and
                                // before the update, so the stored level reflects them.
                                scheduleLevel2.faitArgument();
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(scheduleLevel2, v.telrevexUser.Compteur);
                                screenHead.screen[i].scheduleLevelId = deviceScheduleLevelId;
                                AjouteDebug("createZenbetecPied  A3");
                                                                
                                // op carries the masterDb.xml item id in var1, plus var2 = 1 for
                                // portrait screens. It is passed to creeSchedule2 along with the
                                // playlist timetable type, to build that level's schedule.
                                TELREVEXAwesomiumParams op = new TELREVEXAwesomiumParams();
                                if (portrait == true)
                                    op.var2 = 1;
                                op.var1 = newMI2.compteur;
                                //crée le schedule dans SupervisionFiles
                                creeSchedule2(v, scheduleLevel2, false, (int)TimeTableTypes.TIMETABLETYPEPLAYLIST, 0, op);

                                // Builds a ";"-separated list of "deviceId,scheduleLevelId" pairs,
                                // such as "15,812;16,813", that is handed to publishSchedule.
                                // Skipped screens add no pair.
                                if (deviceParametersString != "")
                                    deviceParametersString = deviceParametersString + ";";
                                deviceParametersString = deviceParametersString + screenHead.screen[i].deviceId + "," + screenHead.screen[i].scheduleLevelId;
                            }
                        }



                        //recode l'argument   5 vitrine
                        string jsonString;
                        // The updated screen list replaces argument 3, and argument 5 keeps param1
                        // unchanged. The caller receives "5,<param1>;3,<base64 of indented JSON>"
                        // and loses any other arguments.
                        jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(screenHead, Newtonsoft.Json.Formatting.Indented);
                        var newBytes = Encoding.UTF8.GetBytes(jsonString);
                        jsonString = Convert.ToBase64String(newBytes);
                        res.specialTypeParameter = "5," + param1 + ";3," + jsonString;
                    }
                    else
                    {
                        // On the reuse path nothing is created, but the vitrine folder found above
                        // must exist, or the call fails.
                        if (rootMei == null)
                        {
                            AjouteDebug("createZenbetecPied cannot get rootMei");
                            return false;
                        }
                        rootMediaID = rootMei.compteur;
                    }

                    // After a rebuild, the vitrine level is published with the device pairs. After
                    // a reuse, the devices are moved to their screen levels directly.
                    if (foundSL == false || foundML == false)
                    {
                        publishSchedule(v, 0, scheduleLevel.compteur, 0, scheduleLevel, 0, 1, "", "", "", deviceParametersString);
                    }
                    else
                    {
                        //commands devices
                        List<TVToolsResponseComputersEVW> computers = v.myTELREVEXHelper.connectToEveryWhere();
                        if (computers == null)
                        {
                            AjouteDebug("handleModifSpecialType16 computers=null");
                            return false;
                        }
                        everyWhereConnection myEveryWhereConnection = null;                        
                        
                        for (int i = 0; i < screenHead.screen.Count(); i++)
                        {
                            ePLVScreen screen = screenHead.screen[i];
                            int deviceID = screen.deviceId;
                            // A screen with deviceId 0 is not bound to a computer and is skipped.
                            if (deviceID != 0)
                            {
                                AjouteDebug("handleModifSpecialType16 computer name=" + screen.name+" id="+ screen.deviceId+" level="+screen.scheduleLevelId);
                                for (int j = 0; j < computers.Count; j++)
                                {
                                    TVToolsResponseComputersEVW computer = computers[j];
                                    if (computers[j].counterID == deviceID)
                                    {
                                        // A command goes out only when the computer's current
                                        // level differs from the scheduleLevelId set for the
                                        // screen during the sub-level check above.
                                        if (computer.level == screen.scheduleLevelId)
                                        {
                                            AjouteDebug("handleModifSpecialType16AssignLevelToDevice same level!");
                                        }
                                        else
                                        {
                                            AjouteDebug("handleModifSpecialType16AssignLevelToDevice must change oldLevel=" + computer.level + " to " + screen.scheduleLevelId);
                                            // The connection is opened on the first change for a
                                            // screen and stopped after that screen's computer
                                            // loop. Each screen that needs a change therefore
                                            // opens and closes its own session.
                                            if (myEveryWhereConnection == null)
                                            {
                                                myEveryWhereConnection = configureEVW(v, true);
                                            }
                                            if (myEveryWhereConnection.status)
                                            {
                                                //gets new schedulelevel name
                                                string fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, screen.scheduleLevelId);
                                                AjouteDebug("handleModifSpecialType16TypeAssignLevelToDevice fullScheduleName=" + fullName);
                                                // An empty full level name skips both the stored
                                                // update and the command for that computer.
                                                if (fullName != "")
                                                {
                                                    //change in computer file
                                                    string newName = "";
                                                    // The computer's stored level is saved before the
                                                    // command is sent; if sending then fails, the stored
                                                    // value is already changed.
                                                    v.myTELREVEXHelper.saveComputerScheduleLevel(deviceID, screen.scheduleLevelId,fullName, ref newName);

                                                    //prepare command
                                                    List<int> computerIds = new List<int>();
                                                    computerIds.Add(computer.counterID);
                                                    // The command is the fixed code followed by the full
                                                    // level name and "$", then prefixed with "1!<session
                                                    // id>!". For example, session 7 and the name A/B
                                                    // give "1!7!059¤A/B$".
                                                    string com = "059¤" + fullName + "$";
                                                    com = "1!" + myEveryWhereConnection.myNumID + "!" + com;

                                                    //send command                                                                
                                                    AjouteDebug("handleModifSpecialType16AssignLevelToDevice send for device Id=" + deviceID + " com:" + com);
                                                    myEveryWhereConnection.oserviceEVW.sendCommandPPCDebut1(computerIds.ToArray(), com, myEveryWhereConnection.myNumID);
                                                }
                                            }
                                            else
                                            {
                                                AjouteDebug("handleModifSpecialTypeAssignLevelToDevice myEveryWhereConnection.status == false");
                                            }
                                        }
                                    }
                                }
                                if (myEveryWhereConnection != null)
                                {
                                    if (myEveryWhereConnection.status == true)
                                    {
                                        // The session is stopped only when it opened successfully.
                                        // The reference is cleared either way, so the next screen
                                        // opens a fresh one.
                                        myEveryWhereConnection.oserviceEVW.StopSession1(myEveryWhereConnection.myNumID);
                                    }
                                    myEveryWhereConnection = null;
                                }
                            }
                        }
                    }
                    // Both paths return true even if some devices had no matching computer, a name
                    // was empty or the connection failed.
                    return true;
                }

                
            }
            catch (Exception ex)
            {
                // An exception from parsing, lookups or creation is logged and ends as false.
                // Levels, folders and files made before it are not removed.
                AjouteDebug("createZenbetecPied  Exception2 error:" + ex.Message.ToString());
            }
            return false;
        }

        /// <summary>
        /// Describes a schedule group for the web editor as a table. It has four hidden integer
        /// columns (id, order, idTELREVEX, type), a 114-pixel media thumbnail column and a title
        /// column. Returns null for id 0, an unknown group or any exception.
        /// </summary>
        private TelrevexAngTable loadDefinitionsGroup(myViewBag v, int id)
        {
            if (id == 0)
                return null;
            TelrevexAngTable atable = new TelrevexAngTable();
            try
            {
                // An unknown group id returns null before the table is filled.
                ScheduleGroups sg = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleGroupsSQL(id);
                if (sg == null)
                {
                    AjouteDebug("loadDefinitionsGroup cannot found group id=" + id);
                    return null;
                }
                // A null item list counts as zero records rather than as an error.
                List<SEItem> list = v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSEItemOfScheduleGroupSQL(id);
                int recCount = 0;
                if (list != null)
                {
                    recCount = list.Count;
                }
                // typeVue is 2 here and 1 for template designs in transformeEDesignForAngular.
                atable.typeVue = 2;
                // this.previewDesignID = without desing specified just save the read parameter                        
                atable.previewDesignID = 0;
                // FLAG_NEWAPI is the only flag set; the preview design stays 0.
                atable.Flags = (int)TelrevexAngTable.FlagsConstants.FLAG_NEWAPI;
                atable.recordsCount = recCount;
                CultureInfo enUS = new CultureInfo("fr-FR");
                // lastModified is formatted with the fr-FR culture as day, month, four-digit year
                // and 24-hour time, with the day first.
                atable.lastModified = sg.lastModified.ToString("dd/MM/yyyy HH:mm:ss", enUS);
                AjouteDebug("loadDefinitionsGroup last modified:" + atable.lastModified.ToString());
                // An empty title falls back to the group name with every ".xml" removed, so
                // promo.xml becomes promo.
                if (sg.title != "")
                {
                    atable.title = sg.title;
                }
                else
                {
                    atable.title = sg.name.Replace(".xml", "");
                }
                // Rows are 64 pixels high, and a maxWidth of 0 is what this view sends.
                atable.rowHeight = 64;
                atable.maxWidth = 0;              
                
                // Fields are added in column order. The first four are int columns with
                // notVisibleWEB set and no title or width; the thumbnail and title columns follow.
                TelrevexAngField tf = new TelrevexAngField();
                tf.name = "id";
                tf.type = "int";
                tf.notVisibleWEB = true;
                tf.notEditWEB = false;
                tf.hideColumnWEB = false;
                tf.heritage = false;
                tf.columnTitle = "";
                tf.columnWidth = 0;
                tf.columnMinWidth = 0;
                tf.defaultValue = "";
                tf.numList = 0;
                tf.tableName = "";
                tf.tableField = "";
                tf.tO_templateNum = 0;
                atable.fields.Add(tf);
                tf = new TelrevexAngField();
                tf.name = "order";
                tf.type = "int";
                tf.notVisibleWEB = true;
                tf.notEditWEB = false;
                tf.hideColumnWEB = false;
                tf.heritage = false;
                tf.columnTitle = "";
                tf.columnWidth = 0;
                tf.columnMinWidth = 0;
                tf.defaultValue = "";
                tf.numList = 0;
                tf.tableName = "";
                tf.tableField = "";
                tf.tO_templateNum = 0;
                atable.fields.Add(tf);
                tf = new TelrevexAngField();
                tf.name = "idTELREVEX";
                tf.type = "int";
                tf.notVisibleWEB = true;
                tf.notEditWEB = false;
                tf.hideColumnWEB = false;
                tf.heritage = false;
                tf.columnTitle = "";
                tf.columnWidth = 0;
                tf.columnMinWidth = 0;
                tf.defaultValue = "";
                tf.numList = 0;
                tf.tableName = "";
                tf.tableField = "";
                tf.tO_templateNum = 0;
                atable.fields.Add(tf);
                tf = new TelrevexAngField();
                tf.name = "type";
                tf.type = "int";
                tf.notVisibleWEB = true;
                tf.notEditWEB = false;
                tf.hideColumnWEB = false;
                tf.heritage = false;
                tf.columnTitle = "";
                tf.columnWidth = 0;
                tf.columnMinWidth = 0;
                tf.defaultValue = "";
                tf.numList = 0;
                tf.tableName = "";
                tf.tableField = "";
                tf.tO_templateNum = 0;
                atable.fields.Add(tf);
                // The media column is the only one with a fixed size, 114 for both width and
                // minimum width, under the Thumbnail heading.
                tf = new TelrevexAngField();
                tf.name = "filename";
                tf.type = "media";
                tf.notVisibleWEB = false;
                tf.notEditWEB = false;
                tf.hideColumnWEB = false;
                tf.heritage = false;
                tf.columnTitle = "Thumbnail";
                tf.columnWidth = 114;
                tf.columnMinWidth = 114;
                tf.defaultValue = "";
                tf.numList = 0;
                tf.tableName = "";
                tf.tableField = "";
                tf.tO_templateNum = 0;
                atable.fields.Add(tf);
                // The title column has an empty type, the same plain-text type that
                // transformeEDesignForAngular gives to fields that are neither media nor rtf.
                tf = new TelrevexAngField();
                tf.name = "title";
                tf.type = "";
                tf.notVisibleWEB = false;
                tf.notEditWEB = false;
                tf.hideColumnWEB = false;
                tf.heritage = false;
                tf.columnTitle = "Title";
                tf.columnWidth = 0;
                tf.columnMinWidth = 0;
                tf.defaultValue = "";
                tf.numList = 0;
                tf.tableName = "";
                tf.tableField = "";
                tf.tO_templateNum = 0;
                atable.fields.Add(tf);                                
            }
            catch (Exception ex)
            {
                AjouteDebug("loadDefinitionsGroup Exception error:" + ex.Message.ToString());
                return null;
            }

            return atable;
        }
        /// <summary>
        /// Builds column definitions from a template: an int id column first, then one column per
        /// template field in template order, named by the field title and tagged with its
        /// templateNum. Field type 2 becomes "media", type 3 becomes "rtf" and any other type
        /// becomes plain "". The result reports one record, and its design holds the template's
        /// design path with MediasDir replaced by c:\tvtools.
        /// </summary>
        private TelrevexAngTable transformeEDesignForAngular(string name, string MediasDir)
        {
            AjouteDebug("transformeEDesignForAngular name="+name+" MediasDir="+MediasDir);
            TELREVEXTemplateDef template = new TELREVEXTemplateDef();
            template = template.load(name, MediasDir);
            if (!(template != null && template.fields != null) || template.fields.Count == 0)
            {
                AjouteDebug("transformeEDesignForAngular cannot load name=" + name);
                return null;
            }

            TelrevexAngTable atable = new TelrevexAngTable();
            atable.typeVue = 1;
            // recordsCount is 1 because loadEDesignForAngular returns a single Employee built from
            // each field's first record.
            atable.recordsCount = 1;
            string desName = template.design.ToLower();
            int s = desName.IndexOf("designs");
            if (s != -1)
            {
                desName = ".Publish/"+ desName.Substring(s);
                desName = desName.Replace("\\", "/");
                desName = desName.Replace(" ", "%20");
                desName = desName.Replace(".emi", ".xml");


            }
            // desName is taken from template.design with each case-sensitive occurrence of
            // MediasDir replaced by c:\tvtools, and that is the value stored in atable.design.
            desName = template.design.Replace(MediasDir, "c:\\tvtools");
            
            atable.design = desName;


            TelrevexAngField tf = new TelrevexAngField();
            tf.type = "int";
            tf.name = "id";
            atable.fields.Add(tf);
            // Column r+1 lines up with field r of the Employee built by loadEDesignForAngular,
            // since both walk template.fields in the same order.
            for (int r = 0; r < template.fields.Count; r++)
            {
                tf = new TelrevexAngField();
                TELREVEXTemplateDefField field = template.fields[r];
                switch (field.type)
                {
                    case 2:
                        tf.type = "media";
                        break;
                    case 3:
                        tf.type = "rtf";
                        break;
                    default:
                        tf.type = "";
                        break;
                }
                tf.tO_templateNum = field.templateNum;
                tf.name = field.title;
                atable.fields.Add(tf);
            }

            return atable;
        }
        /// <summary>
        /// Returns a one-element list holding an Employee with EmpId "1" and one TELREVEXField per
        /// template field, in the same order as the columns after id. Only each field's first
        /// record (enregs[0]) is read. Returns null when the template, its fields or the first
        /// field's records are missing or empty. With mustBase64, media fields also carry an
        /// embedded PNG thumbnail.
        /// </summary>
        private List<Employee> loadEDesignForAngular(string name, myViewBag v, bool mustBase64)
        {
            string MediasDir = mediasDir; 
            AjouteDebug("loadEDesignForAngular name=" + name + " MediasDir=" + MediasDir);
            TELREVEXTemplateDef template = new TELREVEXTemplateDef();
            template = template.load(name, "");
            if (!(template != null && template.fields != null && template.fields.Count != 0 && template.fields[0].enregs != null) || template.fields[0].enregs.Count == 0)
            {
                AjouteDebug("loadEDesignForAngular cannot load name=" + name);
                return null;
            }
            List<Employee> list = new List<Employee>();
            Employee employee = new Employee();
            employee.EmpId = "1";            
            for (int r = 0; r < template.fields.Count; r++)
            {
                TELREVEXField tField = new TELREVEXField();
                TELREVEXTemplateDefField field = template.fields[r];

                // Position and size overrides are copied only when the record is marked modified;
                // otherwise the field keeps its defaults.
                if (field.enregs[0].modified)
                {
                    tField.modified = true;
                    tField.modDx = field.enregs[0].modDx;
                    tField.modDy = field.enregs[0].modDy;
                    tField.modTx = field.enregs[0].modTx;
                    tField.modTy = field.enregs[0].modTy;
                }
                switch (field.type)
                {
                    case 2:
                        string s = field.enregs[0].source;
                        // Only paths under c:\tvtools\ are mapped to the cloud prefix. Separators
                        // and spaces are then made URL-style, so c:\tvtools\img\my pic.png gives
                        // TELREVEXCloud:/Medias/img/my%20pic.png.
                        if (s.StartsWith(@"c:\tvtools\", StringComparison.InvariantCultureIgnoreCase))
                        {
                            s = s.Replace(@"c:\tvtools", "TELREVEXCloud:/Medias");
                        }
                        // Any path, mapped or not, has backslashes turned into slashes and spaces
                        // turned into %20.
                        tField.val = s.Replace("\\", "/");
                        tField.val = tField.val.Replace(" ", "%20");
                        AjouteDebug("loadEDesignForAngular media=" + field.enregs[0].source+ " s="+ tField.val);
                        // With mustBase64, a media field with a non-empty value gets its thumbnail
                        // as a data URL, along with the thumbnail's pixel size. A missing
                        // thumbnail file leaves base64 and size unset, and a read failure is only
                        // logged.
                        if (mustBase64)
                        {
                            if (tField.val != "")
                            {
                                string mediaName = getLocalPath(mediasDir, tField.val);
                                AjouteDebug("loadEDesignForAngular media=" + mediaName);
                                // The thumbnail file name is derived from the local path that
                                // getLocalPath returns for the URL-style value.
                                string FileNameThumbsThumb = WindowsThumbnailProvider.getVignetteVideoTempName(mediaName);
                                AjouteDebug("loadEDesignForAngular thumb=" + FileNameThumbsThumb);
                                if (System.IO.File.Exists(FileNameThumbsThumb))
                                {                     
                                    try
                                    {
                                        TELREVEXScheduler.Helper.telrevexMediaInfos m = new TELREVEXScheduler.Helper.telrevexMediaInfos();
                                        m.fillInfos(FileNameThumbsThumb);
                                        tField.sizex = (int)m.width;
                                        tField.sizey = (int)m.height;
                                        byte[] imageArray = System.IO.File.ReadAllBytes(FileNameThumbsThumb);
                                        // The prefix always says image/png, whatever the thumbnail
                                        // file holds.
                                        tField.base64 = "data:image/png;base64," + Convert.ToBase64String(imageArray);
                                    }
                                    catch (Exception ex)
                                    {
                                        AjouteDebug("ImageToBase64 error: " + ex.Message);
                                    }                                    
                                }
                            }                                                        
                        }
                        break;
                    case 3:
                        // Stored HTML takes priority over RTF. Either way, tField.val ends up as
                        // base64 of UTF-8 HTML, and a field with neither keeps its default val.
                        if (field.enregs[0].contentHTML != "")
                        {
                            // html is encodé base64 to fixe & and % pb
                            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(field.enregs[0].contentHTML);                            
                            tField.val = System.Convert.ToBase64String(plainTextBytes);
                        }
                        else
                        {
                            if (field.enregs[0].content != "")
                            {
                                AjouteDebug("loadEDesignForAngular rtf=" + field.enregs[0].content);

                                //passage du html directement provenant de la conversion du rtf
                                using (DevExpress.XtraRichEdit.RichEditDocumentServer richEditDocumentServer = new DevExpress.XtraRichEdit.RichEditDocumentServer())
                                {
                                    // The RTF is exported to HTML with inline CSS properties, no
                                    // default character properties in CSS, and the body element as
                                    // the export root.
                                    richEditDocumentServer.Options.Export.Html.CssPropertiesExportType = CssPropertiesExportType.Inline;
                                    richEditDocumentServer.Options.Export.Html.DefaultCharacterPropertiesExportToCss = false;
                                    richEditDocumentServer.Options.Export.Html.ExportRootTag = ExportRootTag.Body;

                                    //Set the RTF or TXT text to the rich text editor control.
                                    richEditDocumentServer.RtfText = field.enregs[0].content;

                                    string htmlText = richEditDocumentServer.HtmlText;
                                    AjouteDebug("loadDatasFromTable html=" + htmlText);
                                    var plainTextBytes1 = System.Text.Encoding.UTF8.GetBytes(htmlText);
                                    tField.val = System.Convert.ToBase64String(plainTextBytes1);
                                }
                            }
                        }                            
                        break;
                    default:
                        // var3 and var4 are copied only when nonzero, so zero leaves the
                        // TELREVEXField defaults. The text content is copied as it is.
                        if (field.enregs[0].var3 != 0)
                        {
                            tField.var3 = field.enregs[0].var3;
                        }
                        if (field.enregs[0].var4 != 0)
                        {
                            tField.var4 = field.enregs[0].var4;
                        }
                        tField.val = field.enregs[0].content;
                        break;
                }                
                employee.fields.Add(tField);
            }            
            list.Add(employee);
            return list;
        }

    }
}
