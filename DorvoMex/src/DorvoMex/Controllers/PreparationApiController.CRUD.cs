/*
 * Runs a store-management command for a store user and keeps a per-month order record in text
 * files. getZenbetecStoreDatas checks the caller, the store user and its parent account, the
 * deployment host and the store's folder layout. Then var2 selects one action: delete or rename a
 * playlist folder together with its same-named schedule level, or create a new store with its
 * media folder, database file, optional product folder, schedule sub-level and schedule, then
 * publish. After the action it returns the store's visible playlist names and ids.
 * verifieCommandeDuMois and getCurrentComandId read the "year,month,id" record in
 * currentCommand.txt, and the first one moves it to previousCommand.txt when the month changes.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Web;
using System.Web.Http;

using System.Globalization;
using System.Security.Claims;
using System.IO;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Mail;

using QuaviZo.sources;
using DorvoMex.Models;

using System.Runtime.InteropServices;

using System.Drawing.Imaging;
using System.Linq;
using System.Data.SqlServerCe;

using DDay.iCal;

using System.Configuration;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns null only when the caller fails the first three checks. Otherwise it returns the
        /// same params object, with command1 set to an error code or "OK". Inputs: var1 is the
        /// store user's id, var2 the action, var3 the target item id, and command2 or command3 a
        /// name. The caller tells the failing check by its code, for example "error1b" when the
        /// store user has no parent account.
        /// </summary>
        TELREVEXAwesomiumParams getZenbetecStoreDatas(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                // These early exits return null rather than an error code, so the caller gets no
                // command1 in these cases. A zero at rights index 41 means the caller lacks that
                // right.
                if (v == null || v.telrevexUser == null) return null;
                if (v.userEmail == "") return null;
                if (v.telrevexUser.R.rights[41] == 0) return null;

                // Despite its name, this value is used as a user id: it is passed to
                // getTELREVEXUserFromIdSQL to load the store user.
                int rootLevel = telrevexParams.var1;
                int numCommand = telrevexParams.var2;

                AjouteDebug("getZenbetecStoreDatas level=" + rootLevel);
                TELREVEXUser childUSer = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(rootLevel);
                if (childUSer == null)
                {
                    telrevexParams.command1 = "error1a";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // Admin holds the parent user's id, and 0 means the user has no parent. The parent
                // is loaded from that id next, and a missing parent gives "error1c".
                if (childUSer.Admin == 0)
                {
                    telrevexParams.command1 = "error1b";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                TELREVEXUser masterUser = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getTELREVEXUserFromIdSQL(childUSer.Admin);
                if (masterUser == null)
                {
                    telrevexParams.command1 = "error1c";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // The parent's own Admin must be one of three fixed ids, so the store must sit two
                // levels below one of those accounts. Any other chain gives "error1d".
                if (masterUser.Admin == 1216 || masterUser.Admin == 18 || masterUser.Admin == 5253)
                {
                    AjouteDebug("getZenbetecStoreDatas masterUser is a child of GD or Menu Board");
                }
                else
                {
                    telrevexParams.command1 = "error1d";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                AjouteDebug("P2");

                childUSer.putArgument();
                // The caller must be allowed to reach the store user. Otherwise the result is
                // "error2".
                if (verifieSiUserEstAccessible(v, childUSer) == false)
                {
                    telrevexParams.command1 = "error2";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }

                AjouteDebug("P3");
                bool comfirm = false;
                // The configuration comes from application state. mediasURL is lowercased, so the
                // host test ignores case. If the configuration is missing, the exception is caught
                // at the end and the result is "error".
                TELREVEXScheduler.sources.configuration Configuration = System.Web.HttpContext.Current.Application["Configuration"] as TELREVEXScheduler.sources.configuration;
                string tmpURLs = Configuration.mediasURL.ToLower();
                if (tmpURLs.Contains("n6.host-one.example"))
                {
                    comfirm = true;
                }
                else if (tmpURLs.Contains("app.host-two.example"))
                {
                    comfirm = true;
                }
                // The command runs only on the two hosts checked above. Every other deployment
                // gets "error2a".
                if (comfirm == false)
                {
                    telrevexParams.command1 = "error2a";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }


                AjouteDebug("P4");
                // The caller's email must exactly match one of four fixed addresses, and the
                // comparison is case-sensitive. Otherwise the result is "error2b".
                if (v.telrevexUser.email != "operator1@company.example" && v.telrevexUser.email != "contact@partner.example" && v.telrevexUser.email != "operator2@company.example"
                    && v.telrevexUser.email != "admin@company.example")
                {
                    telrevexParams.command1 = "error2b";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }

                AjouteDebug("P5");

                // These pairs hold the store's and its parent's starting ids in each tree. Only
                // the schedule, publish and media ids are checked and used below.
                int scheduleChildID = childUSer.startingLevel;
                int scheduleParentID = masterUser.startingLevel;
                int schedulePublishID = childUSer.startingLevelDatabase;
                int schedulePublishParentID = masterUser.startingLevelDatabase;
                int mediaChildID = childUSer.startingLevelVideos;
                int mediaParentID = masterUser.startingLevelVideos;
                int designChildID = childUSer.startingLevelDesigns;
                int designParentID = masterUser.startingLevelDesigns;
                int widgetChildID = childUSer.startingLevelGroups;
                int widgetParentID = masterUser.startingLevelGroups;

                string scheduleChildname = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleChildID);
                string scheduleParentname = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, scheduleParentID);
                // Structural guard: the child's schedule path must equal the master's path plus
                // "\" plus the child's name. For example a master at "Root\Chain" and a child
                // named "Store1" require "Root\Chain\Store1". Paths are built from the caller's
                // view (v.telrevexUser), and the comparison is exact and case-sensitive.
                scheduleParentname = scheduleParentname + "\\" + childUSer.Name;

                AjouteDebug("ScheduleLevel to delete:" + scheduleChildname);
                AjouteDebug("ScheduleLevel parent:" + scheduleParentname);
                if (scheduleParentname != scheduleChildname)
                {
                    telrevexParams.command1 = "error2c";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }

                // The playlist (publish) tree follows the same parent-plus-name rule as the
                // schedule tree. Trailing backslashes are trimmed from both paths before the name
                // is appended. For example, a parent path "Db\Chain\" becomes "Db\Chain\Store1",
                // and that must equal the store's trimmed path. A mismatch gives "error2bb".
                string playlistChildname = getFullMediaItemName1(v, schedulePublishID, "");
                playlistChildname = playlistChildname.TrimEnd('\\');
                string playlistParentname = getFullMediaItemName1(v, schedulePublishParentID, "");
                playlistParentname = playlistParentname.TrimEnd('\\');
                playlistParentname = playlistParentname + "\\" + childUSer.Name;
                AjouteDebug("playlistLevel to delete:" + playlistChildname);
                AjouteDebug("playlistLevel parent:" + playlistParentname);
                if (playlistParentname != playlistChildname)
                {
                    telrevexParams.command1 = "error2bb";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }
                // The media tree is checked the same way, and a mismatch gives "error2d". The
                // action runs only when all three trees nest correctly.
                string mediaChildname = getFullMediaItemName1(v, mediaChildID, "");
                mediaChildname = mediaChildname.TrimEnd('\\');
                string mediaParentname = getFullMediaItemName1(v, mediaParentID, "");
                mediaParentname = mediaParentname.TrimEnd('\\');
                mediaParentname = mediaParentname + "\\" + childUSer.Name;
                AjouteDebug("mediaLevel to delete:" + mediaChildname);
                AjouteDebug("mediaLevel parent:" + mediaParentname);
                if (mediaParentname != mediaChildname)
                {
                    telrevexParams.command1 = "error2d";
                    AjouteDebug(telrevexParams.command1);
                    return telrevexParams;
                }

                // Action 1 and any unknown value change nothing. They still fall through to the
                // list rebuild and return "OK".
                switch (telrevexParams.var2)
                {
                    case 1: //DEMO DELETED
                        break;
                    case 2:
                        // var3 is the id of the playlist folder to delete. It is acted on only if
                        // it is a direct child of the store's publish level, so an id from outside
                        // this store is ignored and nothing is deleted.
                        int MI_ID = telrevexParams.var3;
                        string tmpName = "";
                        List<MediaItems> mis = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemDirectoryFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, schedulePublishID, false);
                        if (mis != null && mis.Count > 0)
                        {
                            for (int i = 0; i < mis.Count; i++)
                            {
                                if (mis[i].compteur == MI_ID)
                                {
                                    AjouteDebug("getZenbetecStoreDatas delete playlist " + MI_ID + " name=" + mis[i].name);
                                    tmpName = mis[i].name;
                                    // The 5 passed here is the same value given to
                                    // createMediaItems when these playlist folders are created.
                                    deleteDirectoryTELREVEX(MI_ID, 5);
                                    break;
                                }
                            }
                        }

                        // The playlist and its schedule level are paired by exact name. Only the
                        // first schedule level under the store's schedule level with the deleted
                        // folder's name is removed. If the id was not found, tmpName stays empty
                        // and the schedule is left alone.
                        if (tmpName != "")
                        {
                            List<TELREVEXScheduler.sources.ScheduleLevels> SLs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                              v.telrevexUser, scheduleChildID, 1, "");
                            if (SLs != null && SLs.Count > 0)
                            {
                                for (int i = 0; i < SLs.Count; i++)
                                {
                                    if (SLs[i].name == tmpName)
                                    {
                                        AjouteDebug("getZenbetecStoreDatas delete schedule level id=" + SLs[i].compteur);
                                        // The delete helper gets a fresh params object carrying
                                        // only the level id in var1, so the caller's params are
                                        // not overwritten.
                                        TELREVEXAwesomiumParams telrevexParams2 = new TELREVEXAwesomiumParams();
                                        telrevexParams2.var1 = SLs[i].compteur;
                                        scheduleLevelsDeleteLevel(v, telrevexParams2);
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case 3:
                        // For a rename, var3 is the playlist id and command2 is the new name. The
                        // old name is captured before renaming, because the matching schedule
                        // level is still found under that old name.
                        int LEVEL_ID = telrevexParams.var3;
                        string newName = telrevexParams.command2;
                        string oldName = "";
                        List<MediaItems> mis2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemDirectoryFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, schedulePublishID, false);
                        if (mis2 != null && mis2.Count > 0)
                        {
                            for (int i = 0; i < mis2.Count; i++)
                            {
                                if (mis2[i].compteur == LEVEL_ID)
                                {
                                    AjouteDebug("getZenbetecStoreDatas rename playlist " + LEVEL_ID + " name=" + mis2[i].name + " to " + newName);
                                    oldName = mis2[i].name;
                                    renameDirectoryTELREVEX(newName, LEVEL_ID, 5, "");
                                    break;
                                }
                            }
                        }
                        // oldName stays empty when the id is not a playlist of this store. In that
                        // case neither the folder nor a schedule level is renamed.
                        if (oldName != "")
                        {
                            List<TELREVEXScheduler.sources.ScheduleLevels> SLs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                              v.telrevexUser, scheduleChildID, 1, "");
                            if (SLs != null && SLs.Count > 0)
                            {
                                for (int i = 0; i < SLs.Count; i++)
                                {
                                    if (SLs[i].name == oldName)
                                    {
                                        AjouteDebug("getZenbetecStoreDatas rename schedule level id=" + SLs[i].compteur + " to " + newName);
                                        TELREVEXAwesomiumParams telrevexParams2 = new TELREVEXAwesomiumParams();
                                        telrevexParams2.var1 = SLs[i].compteur;
                                        telrevexParams2.command1 = newName;
                                        // The schedule rename helper reads the level id from var1
                                        // and the new name from command1.
                                        scheduleLevelsRenameLevel(v, telrevexParams2);
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    case 4:

                        // The new store name comes from command2, or from command3 when command2
                        // is empty. If both are empty, nothing is created and the current list is
                        // returned with "OK".
                        string newStoreName = telrevexParams.command2;
                        if (newStoreName == "")
                            newStoreName = telrevexParams.command3;

                        if (newStoreName != "")
                        {
                            bool useTactile = false;
                            bool useCominterne = false;
                            // The prefixes are stripped in a fixed order: "TT:" first, then "CI:".
                            // So "TT:CI:Shop" sets both flags and leaves "Shop". "CI:TT:Shop" sets
                            // only useCominterne and leaves "TT:Shop" as the name.
                            if (newStoreName.StartsWith("TT:"))
                            {
                                newStoreName = newStoreName.Substring(3);
                                useTactile = true;
                            }
                            if (newStoreName.StartsWith("CI:"))
                            {
                                newStoreName = newStoreName.Substring(3);
                                useCominterne = true;
                            }

                            //on verifier si il n'existe pas un level avec le meme nom
                            List<TELREVEXScheduler.sources.ScheduleLevels> SLs = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);
                            // The full list of schedule levels visible to the caller serves both
                            // the duplicate check and the parent lookup below. An empty list gives
                            // "error3".
                            if (SLs == null || SLs.Count == 0)
                            {
                                telrevexParams.command1 = "error3";
                                AjouteDebug(telrevexParams.command1);
                                return telrevexParams;
                            }
                            for (int i = 0; i < SLs.Count; i++)
                            {
                                // A duplicate is a level under the store's schedule level whose
                                // name matches ignoring case. For example, "shop" clashes with an
                                // existing "Shop" and gives "error4". The same name under a
                                // different parent is allowed.
                                if (string.Compare(SLs[i].name, newStoreName, StringComparison.OrdinalIgnoreCase) == 0 && SLs[i].level == scheduleChildID)
                                {
                                    telrevexParams.command1 = "error4";
                                    AjouteDebug(telrevexParams.command1);
                                    return telrevexParams;
                                }
                            }

                            AjouteDebug("P72");
                            TELREVEXScheduler.sources.ScheduleLevels parentSL = null;
                            // parentSL is the store's own schedule level record. Its paramSL is
                            // reused when the new sub-level is added, and it is passed to
                            // publishSchedule. If it is missing, the result is "error5".
                            for (int i = 0; i < SLs.Count; i++)
                            {
                                if (SLs[i].compteur == scheduleChildID)
                                {
                                    parentSL = SLs[i];
                                    break;
                                }
                            }
                            if (parentSL == null)
                            {
                                telrevexParams.command1 = "error5";
                                AjouteDebug(telrevexParams.command1);
                                return telrevexParams;
                            }

                            //on cree le level Zenbetec Store Database personnalise
                            MediaItems mi4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(schedulePublishID, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", newStoreName, 0, 0, v.telrevexUser.email);
                            if (mi4 != null)
                            {
                                AjouteDebug("createZenbetecStore D1");
                                // The 32768 bit is added only when it is clear. Adding it
                                // unconditionally to a value that already has it would carry into
                                // the next bit instead.
                                if ((mi4.var1 & 32768) != 32768)
                                {
                                    mi4.var1 += 32768;
                                    mi4.faitArgument();
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi4, v.telrevexUser.Compteur);
                                }

                                int mi4_level1 = mi4.compteur;
                                // A "masterDb.xml" item is created inside the new folder, and its
                                // title is set to the store name. Its id (level2) is later given
                                // to creeSchedule2 as the database reference.
                                mi4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(mi4_level1, 5, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", "masterDb.xml", 0, 0, v.telrevexUser.email);
                                if (mi4 != null)
                                {
                                    AjouteDebug("createZenbetecStore D2");
                                    int level2 = mi4.compteur;
                                    mi4.title = newStoreName;
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi4, v.telrevexUser.Compteur);

                                    //on verifie si le fichier est au format portrait
                                    string cheminAbs = getFullMediaItemName1(v, level2, "");
                                    bool isPortrait = false;
                                    int newLicense = 0;
                                    int styleTELREVEX = 1;
                                    int productID = 0;
                                    int productAdministrationID = 0;
                                    if (cheminAbs.ToLower().Contains("_portrait"))
                                    {
                                        isPortrait = true;
                                    }

                                    // Test si produit Default attribue
                                    if (cheminAbs.ToLower().StartsWith("totemtactile"))
                                    {
                                        styleTELREVEX = 3; //TOTEMTOUCH
                                    }
                                    if (cheminAbs.ToLower().Contains("totemtactile_portrait") || useTactile)
                                    {
                                        styleTELREVEX = 5; //PROJTOUCH
                                        string testF = cheminAbs.ToLower();
                                        // The product folder is named after the store user, plus
                                        // the new store name when the "TT:" prefix was used. For
                                        // example, user "Store1" and "TT:Kiosk" give
                                        // "TOTEM_Store1_Kiosk".
                                        string legalDirName11 = "TOTEM_" + childUSer.Name;
                                        if (useTactile)
                                        {
                                            legalDirName11 = legalDirName11 + "_" + newStoreName;
                                        }

                                        int mi4_level3_tactile_source = 552102;

                                        AjouteDebug("createZenbetecStore  legalDirName11=" + legalDirName11);

                                        //Licences
                                        if (newLicense == 0 && testF.Contains(@"\bricomarche\")) { newLicense = 892324; productID = 522274; }
                                        if (newLicense == 0 && testF.Contains(@"\buraliste\")) { newLicense = 523680; productID = 523664; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour hyper")) { newLicense = 730963; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour market")) { newLicense = 613139; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour contact")) { newLicense = 703182; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour")) { newLicense = 613139; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\intermarche")) { newLicense = 575127; productID = 84981; }
                                        if (newLicense == 0 && testF.Contains(@"\leclerc\")) { newLicense = 687777; productID = 484468; }
                                        if (newLicense == 0 && testF.Contains(@"\netto\")) { newLicense = 687778; productID = 476802; }
                                        if (newLicense == 0 && testF.Contains(@"\retail\")) { newLicense = 530052; productID = 530729; }
                                        if (newLicense == 0 && testF.Contains(@"\u hyper\")) { newLicense = 687266; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\u super\")) { newLicense = 612813; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\u_demo\")) { newLicense = 612813; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\u express\")) { newLicense = 653265; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\monoprix")) { newLicense = 798888; productID = 798865; }
                                        if (newLicense == 0 && testF.Contains(@"\atacadao")) { newLicense = 807054; productID = 807448; }
                                        if (newLicense == 0 && testF.Contains(@"\salons\")) { newLicense = 888059; productID = 888062; }
                                        if (newLicense == 0 && testF.ToLower().Contains(@"\first stop\") || testF.ToLower().Contains(@"\first_stop\")) { newLicense = 977361; productID = 985092; }


                                        if (productID != 0)
                                        {
                                            // The product folder is created under the matched
                                            // product id. Its id becomes productAdministrationID,
                                            // which is later passed to creeSchedule2 in var3.
                                            MediaItems newmi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(productID, 1, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", legalDirName11, 0, 0, v.telrevexUser.email);
                                            if (newmi != null)
                                            {
                                                productAdministrationID = newmi.compteur;
                                                newmi.putArgument();
                                                // Each flag bit is added only when it is clear, so
                                                // an existing bit does not carry into a higher bit.
                                                if ((newmi.var1 & 32768) == 0) newmi.var1 += 32768;
                                                if ((newmi.var1 & 4096) == 0) newmi.var1 += 4096; //autorise le changement de nom
                                                newmi.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(newmi, v.telrevexUser.Compteur);
                                                childUSer.putArgument();
                                                childUSer.R.chargeRights(childUSer.rightString);
                                                // The store user's rights are reloaded from
                                                // rightString. The new folder id goes into the first
                                                // zero slot among indices 480, 482, 484, 486 and
                                                // 488. If all five are taken, the id is not
                                                // recorded, but the folder still exists. The rights
                                                // are then saved back with a fresh lastModified.
                                                int d1 = 480;
                                                for (int i = 0; i < 10; i += 2)
                                                {
                                                    int ddec11 = childUSer.R.rights[d1 + i];
                                                    if (ddec11 == 0)
                                                    {
                                                        childUSer.R.rights[d1 + i] = newmi.compteur;
                                                        break;
                                                    }
                                                }
                                                childUSer.rightString = childUSer.R.saveRights();
                                                childUSer.lastModified = DateTime.Now;
                                                childUSer.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(childUSer);

                                                // The fixed template item's directory under
                                                // mediasDir\videos is copied recursively into the
                                                // new folder's directory, then its libraries are
                                                // pasted and the legal-document check runs for the
                                                // new folder. If the template item is not found, the
                                                // new folder is left empty.
                                                MediaItems mi5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mi4_level3_tactile_source);
                                                if (mi5 != null)
                                                {
                                                    // We copy directory
                                                    string sourceSchedule = mediasDir + "\\videos\\" + getFullMediaItemName1(v, mi5.level, mi5.name);
                                                    string targetSchedule = mediasDir + "\\videos\\" + getFullMediaItemName1(v, newmi.level, newmi.name);
                                                    v.myTELREVEXHelper.TELREVEX.DirectoryCopy(sourceSchedule, targetSchedule, true);
                                                    // paste libraries
                                                    v.myTELREVEXHelper.pasteMediaItemLibraries(mi5, newmi, v.telrevexUser);
                                                    legalDocVerifeSiDoitMettreAJourFichier(v, newmi.compteur);
                                                }
                                            }
                                        }
                                    }

                                    // This branch follows the same steps as the touch branch, with
                                    // a "Tactile_" name that never carries the store name, a
                                    // different template item and its own license table. If the
                                    // touch branch already set newLicense, every test here is
                                    // skipped, and a second folder is created under the product id
                                    // found there.
                                    if (cheminAbs.ToLower().Contains("cominterne") || useCominterne)
                                    {
                                        AjouteDebug("createZenbetecStore A2 f=" + cheminAbs);
                                        styleTELREVEX = 2; //TOTEMSLIDE2

                                        string testF = cheminAbs.ToLower();
                                        string legalDirName1 = "Tactile_" + childUSer.Name;

                                        int mi4_level3_cominterne_source = 552112;
                                        AjouteDebug("createZenbetecStore  legalDirName1=" + legalDirName1);

                                        //Licences
                                        if (newLicense == 0 && testF.Contains(@"\bricomarche\")) { newLicense = 892324; productID = 522274; }
                                        if (newLicense == 0 && testF.Contains(@"\buraliste\")) { newLicense = 523680; productID = 523664; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour hyper")) { newLicense = 730963; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour market")) { newLicense = 613139; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour contact")) { newLicense = 703182; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\carrefour")) { newLicense = 630642; productID = 84979; }
                                        if (newLicense == 0 && testF.Contains(@"\intermarche")) { newLicense = 630654; productID = 84981; }
                                        if (newLicense == 0 && testF.Contains(@"\leclerc\")) { newLicense = 630657; productID = 484468; }
                                        if (newLicense == 0 && testF.Contains(@"\netto\")) { newLicense = 687778; productID = 476802; }
                                        if (newLicense == 0 && testF.Contains(@"\retail\")) { newLicense = 530052; productID = 530729; }
                                        if (newLicense == 0 && testF.Contains(@"\u hyper\")) { newLicense = 630656; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\u super\")) { newLicense = 630656; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\u_demo\")) { newLicense = 630656; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\u express\")) { newLicense = 630656; productID = 84980; }
                                        if (newLicense == 0 && testF.Contains(@"\monoprix")) { newLicense = 798888; productID = 798865; }
                                        if (newLicense == 0 && testF.Contains(@"\atacadao")) { newLicense = 807053; productID = 807448; }
                                        if (newLicense == 0 && testF.Contains(@"\salons")) { newLicense = 484217; productID = 888062; }
                                        if (newLicense == 0 && testF.ToLower().Contains(@"\first stop\") || testF.ToLower().Contains(@"\first_stop\")) { newLicense = 977362; productID = 985092; }

                                        if (productID != 0)
                                        {
                                            MediaItems newmi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(productID, 1, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", legalDirName1, 0, 0, v.telrevexUser.email);
                                            if (newmi != null)
                                            {
                                                productAdministrationID = newmi.compteur;
                                                newmi.putArgument();
                                                if ((newmi.var1 & 32768) == 0) newmi.var1 += 32768;
                                                if ((newmi.var1 & 4096) == 0) newmi.var1 += 4096; //autorise le changement de nom
                                                newmi.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(newmi, v.telrevexUser.Compteur);
                                                childUSer.putArgument();
                                                childUSer.R.chargeRights(childUSer.rightString);
                                                int d1 = 480;
                                                for (int i = 0; i < 10; i += 2)
                                                {
                                                    int ddec11 = childUSer.R.rights[d1 + i];
                                                    if (ddec11 == 0)
                                                    {
                                                        childUSer.R.rights[d1 + i] = newmi.compteur;
                                                        break;
                                                    }
                                                }
                                                childUSer.rightString = childUSer.R.saveRights();
                                                childUSer.lastModified = DateTime.Now;
                                                childUSer.faitArgument();
                                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.TELREVEXUserUpdate(childUSer);

                                                MediaItems mi5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mi4_level3_cominterne_source);
                                                if (mi5 != null)
                                                {
                                                    // We copy directory
                                                    string sourceSchedule = mediasDir + "\\videos\\" + getFullMediaItemName1(v, mi5.level, mi5.name);
                                                    string targetSchedule = mediasDir + "\\videos\\" + getFullMediaItemName1(v, newmi.level, newmi.name);
                                                    v.myTELREVEXHelper.TELREVEX.DirectoryCopy(sourceSchedule, targetSchedule, true);
                                                    // paste libraries
                                                    v.myTELREVEXHelper.pasteMediaItemLibraries(mi5, newmi, v.telrevexUser);
                                                    legalDocVerifeSiDoitMettreAJourFichier(v, newmi.compteur);
                                                }
                                            }
                                        }
                                    }

                                    // The file path is turned into a location under the databases
                                    // directory. For example, "X\Y\" becomes "misc\Databases\X\Y".
                                    cheminAbs = cheminAbs.TrimEnd('\\');
                                    cheminAbs = @"misc\Databases\" + cheminAbs;

                                    AjouteDebug("createZenbetecStore f2=" + cheminAbs + " val=" + styleTELREVEX + " val1=" + newLicense);

                                    // The default database template is loaded and parsed, flag2 is
                                    // set to 16, and screenType is set to 1 for portrait before it
                                    // is saved to the new path. If parsing returns null, the
                                    // template text is saved unchanged. If the template is empty,
                                    // no file is written.
                                    string tFile = @"misc\Databases\_default\masterdb.xml";
                                    string tVal = v.myTELREVEXHelper.loadFile(tFile, 0, true, 0);
                                    if (tVal != null && tVal != "")
                                    {
                                        TELREVEXScheduler.sources.myXML tmpXML = new TELREVEXScheduler.sources.myXML();

                                        tmpXML = tmpXML.loadMyXMLFromString(tVal);
                                        if (tmpXML != null)
                                        {
                                            tmpXML.flag2 = 16;
                                            if (isPortrait)
                                            {
                                                tmpXML.screenType = 1;
                                            }
                                            tVal = tmpXML.saveMyXMLToString(false, false, false, false);
                                        }
                                        v.myTELREVEXHelper.saveFile(cheminAbs, 0, tVal, 1);
                                    }

                                    // The store is added as a sub-level of the store user's
                                    // schedule level, using the parent level's paramSL and the
                                    // master's schedule id. A return of 0 means it was not added,
                                    // and then neither the schedule nor the publish step runs.
                                    int newstorelevel = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, scheduleChildID, newStoreName, parentSL.paramSL, scheduleParentID);

                                    if (newstorelevel != 0)
                                    {
                                        List<TELREVEXScheduler.sources.ScheduleLevels> SLs2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID,
                                            v.telrevexUser, newstorelevel, 0, "");
                                        if (SLs2 != null && SLs2.Count != 0)
                                        {
                                            TELREVEXScheduler.sources.ScheduleLevels ds3 = SLs2[0];
                                            ds3.putArgument();

                                            // tvtcond gets a default only when it is still 0: 127
                                            // when masterMode is 1, otherwise 62. A value already
                                            // set is kept. publishMode is always forced to 2.
                                            if (ds3.masterMode == 1)
                                            {
                                                if (ds3.tvtcond == 0) ds3.tvtcond = 127;
                                            }
                                            else
                                            {
                                                if (ds3.tvtcond == 0) ds3.tvtcond = 62;
                                            }
                                            ds3.publishMode = 2;
                                            ds3.faitArgument();
                                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(ds3, v.telrevexUser.Compteur);

                                            // These params go to creeSchedule2: var1 is the
                                            // database file item id, var2 is 1 for portrait, and
                                            // var3 is the product folder id, or 0 when no product
                                            // matched.
                                            TELREVEXAwesomiumParams telrevexParams2 = new TELREVEXAwesomiumParams();
                                            telrevexParams2.var1 = level2;
                                            if (isPortrait) telrevexParams2.var2 = 1;
                                            telrevexParams2.var3 = productAdministrationID;

                                            creeSchedule2(v, ds3, false, styleTELREVEX, newLicense, telrevexParams2);
                                        }

                                        //on publie            
                                        publishSchedule(v, 0, scheduleChildID, 0, parentSL, 0, 1, "", "", "", "");

                                    }
                                }
                            }
                        }
                        break;
                    default: break;
                }

                //on retourne la nouvelle liste
                telrevexParams.command2 = "";
                telrevexParams.command3 = "";
                List<MediaItems> mis3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemDirectoryFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, schedulePublishID, false);
                if (mis3 != null && mis3.Count > 0)
                {
                    for (int i = 0; i < mis3.Count; i++)
                    {
                        if (mis3[i].name != "" && mis3[i].name[0] != '_')
                        {
                            if (telrevexParams.command3 != "") telrevexParams.command3 += ";";
                            telrevexParams.command3 += mis3[i].name;
                            if (telrevexParams.command2 != "") telrevexParams.command2 += ";";
                            telrevexParams.command2 += mis3[i].compteur;
                        }
                    }
                }
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception ex)
            {
                // Any exception ends the method with "error". Folders, files or levels created
                // before the failure are not undone.
                AjouteDebug("deleteZenbetecStore Exception error:" + ex.Message);
            }
            telrevexParams.command1 = "error";
            return telrevexParams;
        }

        #region MAITENANCE MOIS EN COURS
        /// <summary>
        /// Holds one month's order record: year, month and commandId come from the "year,month,id"
        /// text, and datec is the month name and year in French.
        /// </summary>
        class commandeDuMois
        {
            public int year { get; set; }
            public int month { get; set; }
            public string datec { get; set; }
            public int commandId { get; set; }
        }
        /// <summary>
        /// Makes sure currentCommand.txt exists and belongs to the current month, rotating it first
        /// when needed. It then returns that record, or the previous month's record when previous
        /// is true. It returns null when no record can be created or read.
        /// </summary>
        private commandeDuMois verifieCommandeDuMois(myViewBag v, bool previous)
        {
            List<string> rais = null;
            int year = 0;
            int month = 0;
            int id = 0;
            string conf = "";
            string file = mediasDir + "\\prive\\currentCommand.txt";
            if (!File.Exists(file))
            {
                // creeCommandeDuMois returns the new file's content, and an empty string means
                // failure. A record created just now has no earlier month, so a request for the
                // previous record returns null.
                conf = creeCommandeDuMois(v, file, 0);
                if (conf == "")
                {
                    return null;
                }
                if (previous)
                {
                    return null;
                }
            }
            else
            {
                AjouteDebug("verifieCommandeDuMois " + file + " is existing");

                StreamReader sr = new StreamReader(file, System.Text.Encoding.UTF8);
                conf = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                // Rotation is checked only when the file has at least three fields. Otherwise its
                // text is used as read.
                rais = conf.Split(',').ToList();
                if (rais != null && rais.Count > 2)
                {
                    year = 0;
                    try
                    {
                        // Each field is parsed on its own, and a failed parse leaves 0. A month of
                        // 0 never equals the clock's month, so text such as "y,x,5" always
                        // triggers a rotation.
                        year = int.Parse(rais[0]);
                    }
                    catch { }
                    month = 0;
                    try
                    {
                        month = int.Parse(rais[1]);
                    }
                    catch { }
                    id = 0;
                    try
                    {
                        id = int.Parse(rais[2]);
                    }
                    catch { }
                    AjouteDebug("verifieCommandeDuMois year=" + year + " month=" + month + " id=" + id);

                    DateTime tmpD = DateTime.Now;
                    int tmpM = tmpD.Month;
                    int tmpY = tmpD.Year;

                    // The current record is moved to previousCommand.txt after any older copy is
                    // removed, and a failed removal is ignored. The new record is created with the
                    // old id passed in.
                    if (tmpM != month || tmpY != year)
                    {
                        AjouteDebug("verifieCommandeDuMois On change de mois!");
                        string file2 = mediasDir + "\\prive\\previousCommand.txt";
                        if (File.Exists(file2))
                        {
                            try
                            {
                                File.Delete(file2);
                            }
                            catch
                            {
                            }
                        }
                        File.Move(file, file2);
                        //on cree un nouveau mois de paiement
                        conf = creeCommandeDuMois(v, file, id);
                        // Success of the rotation is judged by whether the file exists, not by the
                        // returned text.
                        if (!File.Exists(file))
                        {
                            return null;
                        }
                    }
                }
            }
            if (conf == "")
            {
                return null;
            }
            if (previous)
            {
                // For a previous-month request, the record text is replaced by
                // previousCommand.txt. If that file does not exist, the method returns null.
                string file2 = mediasDir + "\\prive\\previousCommand.txt";
                if (!File.Exists(file2))
                {
                    AjouteDebug("verifieCommandeDuMois previousCommand.txt is not existing");
                    return null;
                }
                StreamReader sr2 = new StreamReader(file2, System.Text.Encoding.UTF8);
                conf = sr2.ReadToEnd();
                sr2.Close();
                sr2.Dispose();
            }

            if (conf == "")
            {
                return null;
            }

            commandeDuMois cdm = new commandeDuMois();
            id = 0;
            rais = conf.Split(',').ToList();
            // All three fields and the date are parsed in one try block. A failure leaves the
            // later fields at their defaults and datec null, and the object is still returned.
            // With fewer than three fields, an object holding zeros is returned.
            if (rais != null && rais.Count > 2)
            {
                try
                {
                    cdm.year = int.Parse(rais[0]);
                    cdm.month = int.Parse(rais[1]);
                    cdm.commandId = int.Parse(rais[2]);
                    DateTime tmpD = new DateTime(cdm.year, cdm.month, 1);
                    CultureInfo oCulture = new CultureInfo("fr-FR");
                    cdm.datec = tmpD.ToString("MMMM yyyy", oCulture);
                }
                catch { }
                AjouteDebug("verifieCommandeDuMois id=" + cdm.commandId + " previous=" + previous.ToString());
            }

            return cdm;
        }
        /// <summary>
        /// Reads currentCommand.txt as it is, without any rotation. It returns the order id and
        /// sets datec to the French month and year. It returns 0 when the file is missing, has
        /// fewer than three fields or cannot be read; in those cases datec keeps the caller's
        /// value.
        /// </summary>
        private int getCurrentComandId(myViewBag v, ref string datec)
        {
            try
            {
                int id = 0;
                string conf = "";
                string file = mediasDir + "\\prive\\currentCommand.txt";
                if (!File.Exists(file))
                {
                    AjouteDebug("Error: No current command4");
                    return 0;
                }
                StreamReader sr = new StreamReader(file, System.Text.Encoding.UTF8);
                conf = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                List<string> rais = conf.Split(',').ToList();
                if (rais != null && rais.Count > 2)
                {
                    id = 0;
                    try
                    {
                        id = int.Parse(rais[2]);
                    }
                    catch { }
                    AjouteDebug("getCurrentComandId id=" + id);
                    int year = 0;
                    try
                    {
                        year = int.Parse(rais[0]);
                    }
                    catch { }
                    int month = 0;
                    try
                    {
                        month = int.Parse(rais[1]);
                    }
                    catch { }
                    // If year or month parsed to 0, the DateTime constructor throws. The catch
                    // below then returns 0 even when the id itself parsed, and datec is left
                    // unchanged.
                    DateTime tmpD = new DateTime(year, month, 1);
                    CultureInfo oCulture = new CultureInfo("fr-FR");
                    datec = tmpD.ToString("MMMM yyyy", oCulture);

                    return id;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getCurrentComandId Exception error:" + ex.Message);
            }
            return 0;
        }
        #endregion

    }
}
