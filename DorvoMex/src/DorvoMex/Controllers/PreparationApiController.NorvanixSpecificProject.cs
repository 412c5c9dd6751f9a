/*
 * Handles requests from a client that works with schedule levels, media items and playlists, plus
 * a few helpers for logs, store names and a weather feed. createNORVANIXSpecificProject checks the
 * caller and the target schedule level, creates the named sublevel if it is missing, and passes
 * both levels to a builder chosen by command1. createLegalSolution reads an options file, creates
 * or reuses a media directory and a playlist level, copies a template schedule level, writes a
 * per-media config file and publishes the schedule. Most methods report through
 * telrevexParams.command1 and log through AjouteDebug, and they return null when the caller's
 * checks fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http;
using QuaviZo.sources;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using QRCoder;
using System.Text.RegularExpressions;
using System.Linq;
using System.Data.SqlTypes;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Builds a specific project under one schedule level. It returns null when the caller
        /// fails a check or the level is not under the expected parent. It returns telrevexParams
        /// with command1 set to an error text when the sublevel cannot be made, when no branch
        /// matches, or on an exception. Otherwise it returns whatever the chosen builder returns.
        /// </summary>
        TELREVEXAwesomiumParams createNORVANIXSpecificProject(Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams, bool mode)
        {
                try
                {
                    // Every step writes a marker to the debug log, so a failed request can be
                    // traced by the last marker reached.
                    AjouteDebug("createNORVANIXSpecificProject");
                    if (v == null || v.telrevexUser == null)
                        return null;
                    if (v.userEmail == "") return null;
                    // Right index 41 must be non-zero; the same gate appears in
                    // createLegalSolution and returnNORVANIXUserType.
                    if (v.telrevexUser.R.rights[41] == 0)
                        return null;
                    // Only when mode is false is the caller limited to four fixed accounts; with
                    // mode true any user who passed the checks above continues.
                    if (mode == false) // mode local
                    {
                        if (v.telrevexUser.email.ToLower() != "store@retail.example" && v.telrevexUser.email.ToLower() != "store-dk@retail.example" && v.telrevexUser.email.ToLower() != "stored@retail.example"
                    && v.telrevexUser.email.ToLower() != "storej@retail.example")
                            return null;
                    }
                    // var1 carries the id of the schedule level that receives the project; 0 stops
                    // the request with null.
                    if (telrevexParams.var1 == 0)
                        return null;
                    AjouteDebug("createNORVANIXSpecificProject P1");
                    ScheduleLevels mySl = null;
                    // With a last argument of 0, the first entry of the result is taken as the
                    // level whose id is var1.
                    List<ScheduleLevels> lsl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, telrevexParams.var1, 0);
                    if (lsl == null || lsl.Count == 0)
                    {
                        AjouteDebug("createNORVANIXSpecificProject cannot find scheduleLevel " + telrevexParams.var1);
                        return null;
                    }
                    mySl = lsl[0];
                    // putArgument is called before fields such as level, paramSL and masterLevel
                    // are read.
                    mySl.putArgument();
                    // The expected parent id is 7823 by default. It becomes 12438 when the full
                    // path of the user's starting media level contains the lowercased marker
                    // tested below.
                    int NORVANIXLevel = 7823;
                    string s = getFullMediaItemName1(v,v.telrevexUser.startingLevelVideos, "");
                    if (s != null)
                        s = s.ToLower();
                    if (s.Contains("norvanix-danemark"))
                        NORVANIXLevel = 12438;
                    // The requested level must have that parent id in its level field, so levels
                    // elsewhere in the tree are rejected.
                    if (mySl.level != NORVANIXLevel)
                    {
                        AjouteDebug("createNORVANIXSpecificProject not child of NORVANIX level for " + telrevexParams.var1);
                        return null;
                    }
                    AjouteDebug("createNORVANIXSpecificProject P2");
                    ScheduleLevels mySlspe = null;
                    // Same lookup with last argument 1; the result is scanned by name for an
                    // existing sublevel.
                    List<ScheduleLevels> lsls = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, telrevexParams.var1, 1);
                    if (lsls != null && lsls.Count > 0)
                    {
                        for(int i=0;i<lsls.Count;i++)
                        {
                            // The name is matched without regard to case, and the first match
                            // wins, so a second sublevel with the same name is never used.
                            if(lsls[i].name.ToLower()== "projet_specifique")
                            {
                                AjouteDebug("createNORVANIXSpecificProject trouvé Projet_Specifique level");
                                mySlspe = lsls[i];
                                break;
                            }
                        }
                    }
                    if (mySlspe == null)
                    {
                        AjouteDebug("createNORVANIXSpecificProject mySlspe == null");
                        // The new sublevel takes the parent's paramSL and masterLevel. A result of
                        // 0 means it could not be created; any other value is the new level's id.
                        int result = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var1, "Projet_Specifique",  mySl.paramSL, mySl.masterLevel);
                        if (result == 0)
                        {
                            AjouteDebug("createNORVANIXSpecificProject cannot create Projet_Specifique level");
                            telrevexParams.command1 = "error cannot create sublevel";
                            return (telrevexParams);
                        }
                        // The new level is read back by id and exactly one row is required.
                        // Otherwise the request ends with an error, even though the sublevel may
                        // already exist.
                        lsls = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, result, 0);
                        if (lsls == null || lsls.Count != 1)
                        {
                            AjouteDebug("createNORVANIXSpecificProject  cannot create Projet_Specifique level1");
                            telrevexParams.command1 = "error cannot create sublevel1";
                            return (telrevexParams);
                        }
                        mySlspe = lsls[0];
                        mySlspe.putArgument();
                    }
                    // The sublevel exists from this point on, so a command1 that matches no branch
                    // below still leaves it in place and ends with "error".
                    if (telrevexParams.command1 == "Checkouts")
                    {
                        AjouteDebug("createNORVANIXSpecificProject P4");
                        return createNORVANIXCheckout(v, telrevexParams, mySl, mySlspe);
                    }
                    if (telrevexParams.command1 == "Tableau de Présence")
                    {
                        AjouteDebug("createNORVANIXSpecificProject P5");
                        return createNORVANIXTableauDePresence(v, telrevexParams, mySl, mySlspe);
                    }
                    // The two tablet variants differ only in the builder they call; both log the
                    // same P6 marker.
                    if (telrevexParams.command1 == "HFB5 Tablette")
                    {
                        AjouteDebug("createNORVANIXSpecificProject P6");
                        return createIKEAHFB5Tablette(v, telrevexParams, mySl, mySlspe);
                    }
                    if (telrevexParams.command1 == "HFB Vierge Tablette")
                    {
                        AjouteDebug("createNORVANIXSpecificProject P6");
                        return createIKEAHFBTablette(v, telrevexParams, mySl, mySlspe);
                    }
                    if (telrevexParams.command1 == "Projet Enceintes Bluetooth")
                    {
                        AjouteDebug("createNORVANIXSpecificProject P7");
                        return createNORVANIXBluetooth(v, telrevexParams, mySl, mySlspe);
                    }
                    // Unlike the exact tests above, this branch accepts any command1 that starts
                    // with the word, in any case, so values such as "borne 2" reach
                    // createNORVANIXBorne.
                    if (telrevexParams.command1.ToLower().StartsWith("Borne".ToLower()))
                    {
                        AjouteDebug("createNORVANIXSpecificProject P7");
                        return createNORVANIXBorne(v, telrevexParams, mySl, mySlspe);
                    }

                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                catch (Exception e)
                {
                    // Only the message is logged; execution falls through to the generic "error"
                    // result below.
                    AjouteDebug("createNORVANIXSpecificProject Exception error:" + e.Message);
                }
                telrevexParams.command1 = "error";
                return telrevexParams;
            }
        /// <summary>
        /// crée un projet legal
        /// </summary>
        TELREVEXAwesomiumParams createLegalSolution(Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams, bool modePortrait = false)
        {
            // Takes its inputs from telrevexParams. command1 is matched against a config password
            // and command2 against an option name, command3 is the solution name, var1 is the
            // playlist level, var2 a playlist id, var3 the media level, and var4 and var5 are
            // parents used when var1 or var3 is 0. Results are null for failed checks, "error1",
            // "error3" or "error4" for failures, and "success" with var1 set to the new schedule
            // level.
            try
            {
                if (v == null || v.telrevexUser == null)
                    return null;
                if (v.userEmail == "") return null;
                if (v.telrevexUser.R.rights[41] == 0)
                    return null;
                // An empty name is replaced by a default before the test below, so only var2 == 0
                // can lead into the "error1" branch.
                if (telrevexParams.command3 == "")
                    telrevexParams.command3 = "superBidule";
                if (telrevexParams.command3 == "" || telrevexParams.var2 == 0)
                {
                    AjouteDebug("createLegalSolution empty parameters");
                    telrevexParams.command1 = "error1";
                    return telrevexParams;
                }
                string fileName = mediasDir + "\\misc\\LegalParameters\\options.xml";
                legalParametersOptions los = new legalParametersOptions();
                los = los.load(fileName);
                // A load failure is only logged here; the loop below still reads los.configs.
                if (!(los != null && los.configs != null) || los.configs.Count == 0)
                {
                    AjouteDebug("returnLegalSolutionNames cannot load " + fileName);
                }
                legalParametersOption lpo = null;
                // break only leaves the inner loop, so the outer loop goes on. If several configs
                // share the password and hold the option name, the last one found sets lpo.
                for (int i = 0; i < los.configs.Count; i++)
                {
                    AjouteDebug("compare los.configs[" + i + "]");
                    if (telrevexParams.command1 == los.configs[i].password)
                    {
                        AjouteDebug("compare telrevexParams.command2=" + telrevexParams.command2);
                        for (int j = 0; j < los.configs[i].options.Count; j++)
                        {
                            if (telrevexParams.command2 == los.configs[i].options[j].name)
                            {
                                AjouteDebug("trouvé");
                                lpo = los.configs[i].options[j];
                                break;
                            }
                        }
                    }
                }
                if (lpo != null)
                {
                    AjouteDebug("createLegalSolution suite");
                    string legalName = telrevexParams.command3;
                    int playlistLevelId = telrevexParams.var1;
                    int playlistId = telrevexParams.var2;
                    int mediasLevelId = telrevexParams.var3;
                    int scheduleLevelForCopy = lpo.scheduleLevelForCopy;
                    int mediasSourceLevel = lpo.mediaLevelForCopy;
                    MediaItems mi = null;
                    // With var3 at 0, a new media directory named after command3 is created under
                    // var5. Its id, compteur, then replaces mediasLevelId.
                    if (mediasLevelId == 0)
                    {
                        if (telrevexParams.var5 == 0)
                        {
                            AjouteDebug("createLegalSolution var5=0!");
                            return null;
                        }
                        mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(telrevexParams.var5, 1, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", telrevexParams.command3, 0, 0, v.telrevexUser.email);
                        if (mi != null)
                        {
                            mediasLevelId = mi.compteur;
                        }
                        mi.putArgument();
                        // Both flags are added without testing whether they are already set,
                        // unlike the playlist branch below, which checks bit 32768 first.
                        mi.var1 += 32768; // MediasItemVar.visibleOnApp
                        mi.var1 += 131072; // MediasItemVar.loopAllowed
                        // faitArgument writes the changed var1 back before updateModifsMediaItems
                        // saves the item.
                        mi.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(mi, v.telrevexUser.Compteur);
                    }
                    if (mi == null)
                        mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediasLevelId);

                    if (mi == null)
                    {
                        AjouteDebug("createLegalSolution cannot get MediaItems for " + mediasLevelId);
                        return null;
                    }
                    // The media path is checked for the current user. A null result means no
                    // access and the request returns null.
                    string subDir = getFullMediaItemName1(v,mediasLevelId, "");
                    subDir = subDir.TrimEnd('\\');
                    if (verifyIfUserCanAccessMedia(v,subDir, 0, false, null) == null)
                    {
                        AjouteDebug("createLegalSolution cannot access media directory");
                        return null;
                    }

                    List<ScheduleLevels> lsl = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);
                    if (lsl != null && lsl.Count > 0)
                    {
                        AjouteDebug("createLegalSolution suite1");
                        // Copies the option's template schedule level using var2 and the legal
                        // name. The returned id, level, is used by every step below and is
                        // returned to the caller in var1.
                        int level = pasteScheduleLevel1(v, lsl, scheduleLevelForCopy, playlistId, legalName, true);
                        AjouteDebug("createLegalSolution level=" + level);
                        // When the option names a source media level, its files are copied
                        // recursively into the new directory. Its libraries are pasted onto the
                        // new item and the legal document is checked for update.
                        if (mediasSourceLevel != 0)
                        {
                            AjouteDebug("createLegalSolution mediasSourceLevel=" + mediasSourceLevel);
                            MediaItems smi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, mediasSourceLevel);
                            if (smi != null)
                            {
                                AjouteDebug("createLegalSolution ok1");
                                string src = mediasDir + "\\videos\\" + getFullMediaItemName1(v,smi.level, smi.name);
                                string dest = mediasDir + "\\videos\\" + getFullMediaItemName1(v,mi.level, mi.name);
                                v.myTELREVEXHelper.TELREVEX.DirectoryCopy(src, dest, true);
                                v.myTELREVEXHelper.pasteMediaItemLibraries(smi, mi, v.telrevexUser);
                                legalDocVerifeSiDoitMettreAJourFichier(v, mediasLevelId);
                            }
                        }
                        MediaItems plmi = null;
                        int playlistId2 = 0;
                        // With var1 at 0, a playlist level named after command3 is created under
                        // var4. Its visibility bit is set only if missing, and a playlist is built
                        // in it by creePlayListForNorvanix.
                        if (playlistLevelId == 0)
                        {
                            plmi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(telrevexParams.var4, 5, 1, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", telrevexParams.command3, 0, 0, v.telrevexUser.email);
                            if (plmi != null)
                            {
                                plmi.putArgument();
                                if (!((plmi.var1 & 32768) == 32768))
                                {
                                    plmi.var1 += 32768; // MediasItemVar.visibleOnApp
                                    plmi.faitArgument();
                                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateModifsMediaItems(plmi, v.telrevexUser.Compteur);
                                }
                                playlistLevelId = plmi.compteur;
                                plmi = creePlayListForNorvanix(v, playlistLevelId, modePortrait, telrevexParams.command1);
                                if (plmi != null)
                                {
                                    // This id is only logged, because playlistId2 is looked up
                                    // again from the playlist database path below.
                                    playlistId2 = plmi.compteur;
                                    AjouteDebug("createLegalSolution create playlist from var4=" + telrevexParams.var4 + " playlistLevelId=" + playlistLevelId + " playlistId=" + playlistId2);
                                }
                            }
                        }
                        else
                            plmi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playlistLevelId);

                        if (plmi != null)
                        {
                            string plname = getFullMediaItemName1(v,playlistLevelId, "");
                            plname = plname.TrimEnd('\\');
                            // The playlist is found by its master database path. For example, a
                            // level path "A\B\" becomes "Databases\A\B\masterdb.xml" after the
                            // trailing backslash is trimmed.
                            string plfullname = "Databases\\" + plname + "\\masterdb.xml";
                            playlistId2 = getIDFromName(v,plfullname);
                            AjouteDebug("createLegalSolution playlist name=" + plfullname + " playlistId=" + playlistId2);
                            // When the lookup gives 0, the config and schedule steps are skipped,
                            // but the method still reports "success".
                            if (playlistId2 != 0)
                            {
                                string configFilename;
                                ScheduleLevels mysl = null;
                                SElement se = null;
                                List<ScheduleLevels> lsll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, level, 0);
                                if (lsll == null || lsll.Count == 0)
                                {
                                    AjouteDebug("createLegalSolution cannot find scheduleLevel " + level);
                                }
                                else
                                {
                                    mysl = lsll[0];
                                    mysl.putArgument();
                                    // A level with masterMode 0 is only logged and left without
                                    // config or schedule content.
                                    if (mysl.masterMode == 0)
                                    {
                                        AjouteDebug("createLegalSolution cannot handler masterMode=0 for scheduleLevel " + level);
                                    }
                                    else
                                    {
                                        // dic maps level ids to levels for
                                        // getFullScheduleLevelName and holds the new level plus
                                        // every level in lsl.
                                        Dictionary<int, ScheduleLevels> dic = new Dictionary<int, ScheduleLevels>();
                                        dic.Add(level, mysl);
                                        for (int i = 0; i < lsl.Count; i++)
                                            dic.Add(lsl[i].compteur, lsl[i]);

                                        se = getScheduleContent(v, level);
                                        if (se == null)
                                        {
                                            AjouteDebug("createLegalSolution se=null for scheduleLevel " + level);
                                        }
                                        else
                                        {
                                            // One config file is kept per media directory, named
                                            // after its id. Any old file is deleted first and any
                                            // deletion error is ignored.
                                            configFilename = mediasDir + "\\misc\\LegalParameters\\config_" + mediasLevelId + ".xml";

                                            v.myTELREVEXHelper.creeTousDirectory(configFilename);
                                            try
                                            {
                                                File.Delete(configFilename);
                                            }
                                            catch { }
                                            AjouteDebug("createLegalSolution save legalParameters " + configFilename);
                                            legalParameters lp = new legalParameters();
                                            lp.message = "";
                                            lp.id = mediasLevelId;
                                            lp.name = lpo.name;
                                            lp.pictoLevelName = lpo.defaultPictoDirectory;

                                            // Default picture paths are turned into media ids: the
                                            // text from "videos" onward is kept and slashes become
                                            // backslashes. For example, "x:/Medias/videos/p/a.png"
                                            // becomes "videos\p\a.png". A path without "/videos"
                                            // leaves the id unset.
                                            int index1 = lp.pictoLevelName.IndexOf("/videos");
                                            if (index1 != -1)
                                            {
                                                string name = lp.pictoLevelName.Substring(index1 + 1);
                                                name = name.Replace('/', '\\');
                                                lp.pictoLevelId = getIDFromName(v,name);
                                            }
                                            lp.logo = lpo.defaultLogo;
                                            index1 = lp.logo.IndexOf("/videos");
                                            if (index1 != -1)
                                            {
                                                string name = lp.logo.Substring(index1 + 1);
                                                name = name.Replace('/', '\\');
                                                lp.logoId = getIDFromName(v,name);
                                            }
                                            lp.picture = lpo.defaultImage;
                                            index1 = lp.picture.IndexOf("/videos");
                                            if (index1 != -1)
                                            {
                                                string name = lp.picture.Substring(index1 + 1);
                                                name = name.Replace('/', '\\');
                                                lp.pictureId = getIDFromName(v,name);
                                            }
                                            lp.mainPicture = lpo.defaultMainImage;
                                            index1 = lp.mainPicture.IndexOf("/videos");
                                            if (index1 != -1)
                                            {
                                                string name = lp.mainPicture.Substring(index1 + 1);
                                                name = name.Replace('/', '\\');
                                                lp.mainPictureId = getIDFromName(v,name);
                                            }

                                            lp.headDirectoryThumbnailW = lpo.headDirectoryThumbnailW;
                                            lp.headDirectoryThumbnailH = lpo.headDirectoryThumbnailH;
                                            lp.directoryThumbnailW = lpo.directoryThumbnailW;
                                            lp.directoryThumbnailH = lpo.directoryThumbnailH;

                                            lp.headDirectoryBackgroundColor = lpo.defaultHeadDirectoryBackgroundColor;
                                            lp.headDirectoryFontColor = lpo.defaultHeadDirectoryFontColor;
                                            lp.directoryBackgroundColor = lpo.defaultDirectoryBackgroundColor;
                                            lp.thumbnailBackgroundColor = lpo.defaultThumbnailBackgroundColor;

                                            lp.scheduleLevelId = level;
                                            lp.scheduleLevelName = v.myTELREVEXHelper.getFullScheduleLevelName(dic, level);

                                            lp.playlistId = playlistId2;
                                            lp.playlistName = plname;
                                            lp.villePourMeteo = "Metz, Lorraine, France";
                                            lp.villePourAffichage = "Metz";
                                            // The weather file name comes from the city text:
                                            // "Metz, Lorraine, France" turns into
                                            // "Metz__Lorraine__France.xml", because each comma and
                                            // each space becomes an underscore.
                                            lp.villePourAndroid = lp.villePourMeteo.Replace(",", "_");
                                            lp.villePourAndroid = lp.villePourAndroid.Replace(" ", "_");
                                            lp.villePourAndroid = lp.villePourAndroid.TrimEnd() + ".xml";
                                            lp.villePourAndroid = "TELREVEXCloud:/Medias/misc/meteo/towns/" + lp.villePourAndroid;
                                            lp.type = lpo.typel;
                                            lp.write(configFilename);

                                            string commandFilename = "commands\\Android\\SetLegalParameters.xml";
                                            int commandId = getIDFromName(v,commandFilename);
                                            AjouteDebug("createLegalSolution commandId=" + commandId);
                                            int order = 0;
                                            // A new item goes after the existing ones with order
                                            // count + 1; an empty schedule gives order 0.
                                            if (se._seil != null && se._seil.Count > 0)
                                            {
                                                AjouteDebug("createLegalSolution se._seil != null");
                                                order = se._seil.Count + 1;

                                                if (commandId != 0)
                                                {
                                                    AjouteDebug("createLegalSolution se._seil[0].MediaItemID="+ se._seil[0].MediaItemID +" commandId="+commandId+" se._seil[0].typeSEI="+ se._seil[0].typeSEI);
                                                    // Only the first schedule item is inspected. If it
                                                    // is the SetLegalParameters command, its condition
                                                    // is pointed at the new media directory.
                                                    if (se._seil[0].MediaItemID == commandId && se._seil[0].typeSEI == (int)SEItem.TypesItemsList.SetLegalParameters)
                                                    {
                                                        AjouteDebug("OK");
                                                        string conds = se._seil[0]._condSEI;
                                                        // An empty condition gets a full default whose first
                                                        // field is "0,<mediasLevelId>". Otherwise the text
                                                        // before the first 'à' is replaced; for example,
                                                        // "0,55à1,2" with id 99 becomes "0,99à1,2".
                                                        if (conds == "") conds = "0," + mediasLevelId + "à0,0à0,0à0,0àà";
                                                        else
                                                        {
                                                            int index = conds.IndexOf('à');
                                                            if (index != -1)
                                                            {
                                                                conds = "0," + mediasLevelId + conds.Substring(index);
                                                            }
                                                        }
                                                        se._seil[0]._condSEI = conds;
                                                        SEItem si1 = se._seil[0];
                                                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateSEItemSQL(ref si1, v.telrevexUser.Compteur);
                                                    }
                                                }
                                            }
                                            SEItem si = new SEItem();
                                            // CompteurSEI 0 asks creeSEItemSQL to insert a new
                                            // schedule item for the playlist.
                                            si.CompteurSEI = 0;
                                            si.MediaItemID = playlistId2;
                                            si.typeSEI = (int)SEItem.TypesItemsList.Playlist;
                                            si.order = order;
                                            si.SEID = se.CompteurSE;
                                            si._duration = 0;
                                            DateTime dt = DateTime.Now;
                                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref si, v.telrevexUser.Compteur);
                                            // The last-modified time is stored before
                                            // publishSchedule is called for the new level.
                                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(se.ScheduleID, dt);
                                            AjouteDebug("insertDatasInSchedule P2");
                                            publishSchedule(v, 0, level, 0, mysl, 0, 1, "", "", "", "");
                                        }
                                    }
                                }
                            }
                        }
                        // Reached whenever the schedule list was loaded, even if a step above was
                        // skipped and only logged.
                        telrevexParams.command1 = "success";
                        telrevexParams.var1 = level;
                        return telrevexParams;
                    }
                }
                else
                    telrevexParams.command1 = "error3";
            }
            catch (Exception e)
            {
                telrevexParams.command1 = "error4";
                AjouteDebug("createLegalSolution Exception error:" + e.Message);
            }
            // If the schedule list was empty, this returns with command1 still holding the
            // caller's value.
            return telrevexParams;
        }



        // sauve la raison d'une ouverture ou prolongation d'un rex
        // s'appelle localDir/clientNameLog.txt 
        static void saveNorvanixReason(string reason, string clientName)
        {
            // With no client name, a name is taken from whichever marker file exists in localDir.
            // If neither exists the name is empty and the log becomes "Log.txt".
            if (clientName == null)
            {
                string filename1 = localDir + "\\prilalio.txt";
                if (File.Exists(filename1))
                    clientName = "prilalio";
                else
                {
                    filename1 = localDir + "\\norvanix.csv";
                    if (File.Exists(filename1))
                        clientName = "norvanix";
                    else
                        clientName = "";
                }
            }
            string filename = localDir + "\\"+ clientName + "Log.txt";
            try
            {
                StreamWriter sw;
                if (File.Exists(filename))
                {
                    // logNorvanixFois is a static counter shared by all callers. The size is
                    // checked on the first append and then every 99 appends, when the counter
                    // passes 100 and is reset to 2.
                    logNorvanixFois++;
                    if (logNorvanixFois == 1 || logNorvanixFois > 100)
                    {
                        logNorvanixFois = 2;
                        long size = 0;
                        FileInfo fi = new FileInfo(filename);
                        size = fi.Length;
                        // A log larger than 5242880 bytes (5 MiB) is deleted. File.AppendText then
                        // starts a new file with the current line.
                        if (size > 5242880)
                        {
                            File.Delete(filename);
                        }
                    }
                    sw = File.AppendText(filename);
                }
                else
                {
                    sw = File.CreateText(filename);
                }
                // Each line is the local time in the current culture's format, a colon, then the
                // reason. Any I/O error is swallowed, so logging never fails the caller.
                sw.WriteLine(DateTime.Now.ToString() + ":" + reason);
                sw.Flush();
                sw.Close();
            }
            catch { }
        }
        /// <summary>
        /// Returns the whole log file in command1, read as UTF-8.
        /// </summary>
        TELREVEXAwesomiumParams getSSOList(Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("getSSOList");
                // This always returns the norvanix log, whatever client name was used when saving.
                // If the file is missing, command1 is left as the caller sent it.
                string filename = localDir + "\\norvanixLog.txt";
                StreamReader sr = new StreamReader(filename, Encoding.UTF8);
                telrevexParams.command1 = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
            }
            catch (Exception e)
            {
                AjouteDebug("getSSOList Exception error:" + e.Message.ToString());
            }
            return telrevexParams;
        }
        /// <summary>
        /// Returns true only when the user's lowercased email is one of four fixed accounts, the
        /// same list createNORVANIXSpecificProject applies in local mode.
        /// </summary>
        bool regardeSiDroitModifPourNorvanix(Models.myViewBag v)
        {
            // 27/05/2022 : si c'est NORVANIX, on regarde si l'utilisateur est un user NORVANIX
                if (v.telrevexUser.email.ToLower()== "store@retail.example" || v.telrevexUser.email.ToLower() == "store-dk@retail.example" || v.telrevexUser.email.ToLower() == "stored@retail.example"
                    || v.telrevexUser.email.ToLower() == "storej@retail.example")
                    return true;
            return false;
        }
        /// <summary>
        /// After the same null, email and right 41 checks, it always answers "Checkout User" in
        /// command2. There is no per-user lookup.
        /// </summary>
        TELREVEXAwesomiumParams returnNORVANIXUserType(Models.myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                if (v == null || v.telrevexUser == null)
                    return null;
                if (v.userEmail == "") return null;
                if (v.telrevexUser.R.rights[41] == 0)
                    return null;
                telrevexParams.command1 = "success";
                telrevexParams.command2 = "Checkout User";
                return telrevexParams;
            }
            catch (Exception e)
            {
                AjouteDebug("returnNORVANIXUserType Exception error:" + e.Message);
            }
            telrevexParams.command1 = "error";
            return telrevexParams;
        }
        //NORVANIX_CLERMONT-FERRAND
        //CLERMONT-FERRAND
        bool norvanixChercheSiNomCorrespond(string source, string dest, string dest2)
        {
            // Compares a store name with two candidate names. It first tries exact matches and a
            // fixed table of pairs, then strips numeric and text prefixes and compares without
            // case and with underscores read as spaces. A null source only equals a null dest;
            // otherwise the first ToLower throws and the catch returns false.
            try
            {
                if (source == dest || source == dest2)
                    return true;
                // Each pair in the table is tested against dest only, never against dest2.
                if (source.ToLower() == "131 - paris nord 2" && dest.ToLower() == "norvanix_paris_nord2")
                    return true;
                if (source.ToLower() == "paris nord 2" && dest.ToLower() == "paris_nord2")
                    return true;
                if (source.ToLower() == "433 - la valentine" && dest.ToLower() == "norvanix_marseille")
                    return true;
                if (source.ToLower() == "la valentine" && dest.ToLower() == "marseille")
                    return true;
                if (source.ToLower() == "057 - st quentin fallavier" && dest.ToLower() == "norvanix_sqf")
                    return true;
                if (source.ToLower() == "st quentin fallavier" && dest.ToLower() == "sqf")
                    return true;
                if (source.ToLower() == "345 - clermont ferrand" && dest.ToLower() == "NORVANIX_CLERMONT-FERRAND".ToLower())
                    return true;
                if (source.ToLower() == "clermont ferrand" && dest.ToLower() == "CLERMONT-FERRAND".ToLower())
                    return true;
                if (source.ToLower() == "431 - st etienne" && dest.ToLower() == "norvanix_st-etienne")
                    return true;
                if (source.ToLower() == "st etienne" && dest.ToLower() == "st-etienne")
                    return true;
                if (source.ToLower() == "518 - nice - zone exterieur" && dest.ToLower() == "norvanix_nice_exterieur")
                    return true;
                if (source.ToLower() == "nice - zone exterieur" && dest.ToLower() == "nice_exterieur")
                    return true;
                if (source.ToLower() == "011 - bureau de service" && dest.ToLower() == "norvanix_bs")
                    return true;
                if (source.ToLower() == "bureau de service" && dest.ToLower() == "bs")
                    return true;
                // Names shorter than five characters are rejected here, so the index 4 tests below
                // cannot go out of range.
                if (source.Length < 5 || dest.Length < 5)
                    return false;

                // A '-' at index 4 marks a "NNN - name" form, and the first six characters are
                // dropped; for example, "345 - clermont ferrand" becomes "clermont ferrand".
                if (source[4] == '-')
                {
                    source = source.Substring(6);
                }
                else
                {
                    if (source.ToLower().StartsWith("norvanix_"))
                    {
                        source = source.Substring(5);
                    }
                    // A seven-character prefix is cut when present; the test does not depend on
                    // case.
                    if (source.ToLower().StartsWith("ikeadm_"))
                    {
                        source = source.Substring(7);
                    }
                }
                // dest is trimmed by the same rules as source so both sides are compared in the
                // same form.
                if (dest[4] == '-')
                {
                    dest = dest.Substring(6);
                }
                else
                {
                    if (dest.ToLower().StartsWith("norvanix_"))
                    {
                        dest = dest.Substring(5);
                    }
                    if (dest.ToLower().StartsWith("ikeadm_"))
                    {
                        dest = dest.Substring(7);
                    }
                }
                AjouteDebug("norvanixChercheSiNomCorrespond source=" + source + " dest=" + dest);
                if (dest.ToLower() == source.ToLower())
                    return true;
                // A second try treats underscores as spaces, so "st_etienne" matches "st etienne".
                dest = dest.Replace('_', ' ');
                source = source.Replace('_', ' ');
                if (dest.ToLower() == source.ToLower())
                    return true;
                return false;
            }
            catch (Exception e)
            {
                AjouteDebug("norvanixChercheSiNomCorrespond Exception error:" + e.Message);
            }
            return false;
        }

        // ===================================
        // API dans le contrôleur C#
        // ===================================

        [System.Web.Http.Authorize]
        [System.Web.Http.HttpGet]
        public async System.Threading.Tasks.Task<IHttpActionResult> GetTorterelWidgetsDatas(string inseeCode)
        {
            // Requires an authenticated caller. It forwards a five-digit INSEE code to an external
            // weather service and returns the response body unchanged with 200 OK.
            try
            {
                // Validation du code INSEE
                if (!IsValidInseeCode(inseeCode))
                {
                    return BadRequest("Code INSEE invalide");
                }

                // Construction de l'URL
                string url = "https://webservices.previmeteo.net/prod_clients/veldania/" +
                             string.Format("?token=YOUR_PREVIMETEO_TOKEN&insee={0}&Bibili=1", inseeCode);

                // A new HttpClient is made and disposed for each request.
                using (var client = new System.Net.Http.HttpClient())
                {
                    // A request that runs longer than 30 seconds is cancelled. The
                    // TaskCanceledException handler below turns that into a timeout message.
                    client.Timeout = TimeSpan.FromSeconds(30);

                    var response = await client.GetAsync(url);

                    // Any non-success status from the service becomes a 400 response, and its body
                    // is not passed on.
                    if (response.IsSuccessStatusCode)
                    {
                        string content = await response.Content.ReadAsStringAsync();
                        return Ok(content);
                    }
                    else
                    {
                        return BadRequest("Erreur lors de l'appel au service météo");
                    }
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return BadRequest("Erreur lors de l'appel au service météo");
            }
            catch (TaskCanceledException)
            {
                return BadRequest("Timeout de la requête");
            }
            catch (Exception)
            {
                // Any other exception returns a bare 500 response with no details.
                return InternalServerError();
            }
        }

        /// <summary>
        /// Valide le format du code INSEE (5 chiffres)
        /// </summary>
        private static bool IsValidInseeCode(string insee)
        {
            if (string.IsNullOrWhiteSpace(insee))
                return false;

            // The anchors require the whole string to be the five digits, so "1234" and "123456"
            // are both rejected.
            return System.Text.RegularExpressions.Regex.IsMatch(insee, @"^\d{5}$");
        }

        /// <summary>
        /// Loads a semicolon-separated file into the shared rexl list, which is replaced at the
        /// start of each call. After an exception, rexl keeps the rows read before the failure.
        /// </summary>
        void readRexRotaty(string filename)
        {
            try
            {
                AjouteDebug("readRexRotaty filename=" + filename);
                rexl = new List<RexRotary>();
                // Encoding.Default reads the file with the system's default code page, not UTF-8.
                StreamReader sr = new StreamReader(filename, Encoding.Default);
                string line = sr.ReadLine(); // on saute la première ligne
                while (true)
                {
                    line = sr.ReadLine();
                    // Reading stops at the end of the file or at the first empty line, so rows
                    // after a blank line are never read.
                    if (line == null || line == "")
                    {
                        break;
                    }
                    List<string> wl = line.Split(';').ToList();
                    // A row needs at least five fields and a non-empty first field; fields after
                    // the fifth are ignored and shorter rows are skipped.
                    if (wl.Count > 4 && wl[0] != null && wl[0] != "")
                    {
                        RexRotary rex = new RexRotary();
                        rex.name = wl[0];
                        rex.fonction = wl[1];
                        rex.secteur = wl[2];
                        rex.mail = wl[3];
                        rex.niveau = wl[4];
                        rexl.Add(rex);
                    }
                }
                sr.Close();

            }
            catch (Exception e)
            {
                AjouteDebug("readRexRotaty exception=" + e.Message);
            }
        }
    }

}
