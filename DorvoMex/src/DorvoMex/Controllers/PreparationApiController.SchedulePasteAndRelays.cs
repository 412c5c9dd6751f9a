/*
 * Handles pasting schedule elements and whole schedule-level subtrees. It also holds get-or-create
 * helpers for schedule levels, media folders and a playlist's master database item, a lookup of
 * option names by password, and switching a network relay on or off. The create helpers share one
 * pattern: query through the telrevexEVW SQL helpers, create when nothing matches by name ignoring
 * case, then re-read the new row by its id before using it. pasteScheduleLevel1 recurses over a
 * caller-supplied flat list of levels to rebuild a subtree, and testeOuCreeScheduleLevel hands off
 * to it when given that list. Failures are logged through AjouteDebug and turned into null, 0,
 * "error" or "Error" rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Copies schedule elements from element var1 to element var2 inside destination level
        /// var3, stamps that level's last-modified time and republishes it. Returns null when there
        /// is no user or email, the drag-drop right is missing, or the level is not accessible.
        /// Otherwise it returns the same params object with command1 "success", even when the level
        /// row is not found, and "error" only after an exception.
        /// </summary>
        private TELREVEXAwesomiumParams pasteSchedule(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                if ((v == null) || (v.telrevexUser == null)) return null;
                if (v.userEmail == "") return null;
                // A zero in the kadDeviceDragDrop rights slot refuses the paste; any nonzero value
                // allows it.
                if (v.telrevexUser.R.rights[(int)userRight.kadDeviceDragDrop] == 0) return null;
                int scheduleElementSource = telrevexParams.var1;
                int scheduleElementDest= telrevexParams.var2;
                int scheduleLevelDest = telrevexParams.var3;
                AjouteDebug("pasteSchedule scheduleElement Source=" + scheduleElementSource + " scheduleElement Dest=" + scheduleElementDest +" scheduleLevelDest=" + scheduleLevelDest);
                // The access check runs before any database read or write, so a refused level
                // leaves everything untouched.
                if (verifieSiScheduleLevelEstAccessible(v, scheduleLevelDest, 1) == false)
                {
                    AjouteDebug("pasteSchedule id="+ scheduleLevelDest + " not accessible for user "+v.userEmail);
                    return null;
                }

                ScheduleLevels sl = null;
                // Looks up the destination level by its id; only the first returned row is used.
                List<ScheduleLevels> sll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelDest,0);
                if ((sll1 == null) || (sll1.Count == 0))
                {
                    AjouteDebug("pasteSchedule cannot find scheduleLevel " + scheduleLevelDest);
                }
                else
                {
                    sl = sll1[0];
                    // The row gets putArgument before it is handed to publishSchedule, as other
                    // fetched levels in this file do before use.
                    sl.putArgument();
                    // Passes 1 and the destination level id as the last two arguments, where the
                    // subtree copy in pasteScheduleLevel1 passes 0 and 0 with level ids as source
                    // and destination.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.copyScheduleElementsSQL(scheduleElementSource, scheduleElementDest, v.telrevexUser.Compteur, 1, scheduleLevelDest);

                    //Modify last update
                    DateTime dt = DateTime.Now;
                    // Local server time from DateTime.Now, not UTC, is stored as the level's
                    // last-modified value.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(scheduleLevelDest, dt);

                    // Republier
                    publishSchedule(v, 0, scheduleLevelDest, 0, sl, 0, 1, "", "", "", "");

                }

                // on retourne toujours OK
                telrevexParams.command1 = "success";
                return telrevexParams;

            }
            catch (Exception e)
            {
                AjouteDebug("pasteSchedule Exception error:" + e.Message);
            }
            // Reached only after a caught exception, so any failure past the access checks is
            // reported as "error" on the same object.
            telrevexParams.command1 = "error";
            return telrevexParams;
        }

        /// <summary>
        /// Recursively copies level sourceLevel as a new child of destParent named newName,
        /// bringing its settings, device-parameter file and schedule elements, then copies each of
        /// its children found in sll under the new level the same way. Returns the new id, or 0
        /// when a lookup, the creation or an exception fails. A child returning 0 does not stop its
        /// siblings.
        /// </summary>
        private int pasteScheduleLevel1(myViewBag v,List<ScheduleLevels>sll, int sourceLevel, int destParent, string newName,bool first)
        {
            try
            {
                AjouteDebug("pasteScheduleLevel1 source="+sourceLevel+" destParent="+destParent+" newName="+newName);

                // Recupère le Schedule Level source
                List<ScheduleLevels> sll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sourceLevel,0);
                // Exactly one row is required; zero or several rows are treated as a missing
                // source.
                if ((sll1 == null) || (sll1.Count != 1))
                {
                    AjouteDebug("pasteScheduleLevel  get source Level");
                    return 0;
                }
                ScheduleLevels scheduleLevel = sll1[0];

                //  Recupère schedule level destination
                sll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, destParent,0);
                if ((sll1 == null) || (sll1.Count != 1))
                {
                    AjouteDebug("pasteScheduleLevel cannot get destParent");
                    return 0;
                }
                ScheduleLevels sll2 = sll1[0];
                sll2.putArgument();
                if (sll2.level == 0)
                {
                    AjouteDebug("pasteScheduleLevel cannot add from root for level=" + destParent);
                }

                // An empty newName falls back to the destination parent's name.
                if (newName == "") newName = sll2.name;
                // Only the top call, with first true, can add a suffix. Example: newName "Lobby",
                // a destination parent also named "Lobby" and destParent equal to that parent's
                // level value give "Lobby - copy". Recursive calls pass first false and keep their
                // names.
                if ((first == true)&& (destParent == sll2.level))
                {
                    if (newName == sll2.name)
                    {
                        newName = newName + " - copy";
                    }
                }

                // on ajoute un nouveau schedule level à cette destination
                int newId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, destParent, newName, sll2.paramSL, sll2.masterLevel);
                if (newId == 0)
                {
                    AjouteDebug("pasteScheduleLevel cannot create schedule");
                    return 0;
                }
                // recupère ce Schedule level
                
                sll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, newId,0);
                if ((sll1 == null) || (sll1.Count != 1))
                {
                    AjouteDebug("pasteScheduleLevel  cannot create schedule1");
                    return 0;
                }
                ScheduleLevels newSl = sll1[0];
                newSl.putArgument();

                // These six fields come from the source level; the name and masterLevel stay as
                // set at creation.
                newSl.paramSL = scheduleLevel.paramSL;
                newSl.paramSL1 = scheduleLevel.paramSL1;
                newSl.type = scheduleLevel.type;
                newSl.playerPCParamsCom = scheduleLevel.playerPCParamsCom;
                newSl.playerPCParamsVal = scheduleLevel.playerPCParamsVal;
                newSl.FlagsWA = scheduleLevel.FlagsWA;

                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(newSl, v.telrevexUser.Compteur);

                // recopie les parametres
                String filename1 = "prive\\devicesParameters\\" + sourceLevel + ".xml";
                // Device parameters are kept in a file named after the level id, and an empty or
                // absent file is not copied. Example: source 42 pasted as new id 97 copies
                // prive\devicesParameters\42.xml to prive\devicesParameters\97.xml.
                String fileContent = v.myTELREVEXHelper.loadFile(filename1, 0, true, 1);
                if ((fileContent!=null)&& (fileContent!=""))
                {
                    AjouteDebug("pasteScheduleLevel devicesParameters exist!");
                    filename1 = "prive\\devicesParameters\\" + newId + ".xml";
                    v.myTELREVEXHelper.saveFile(filename1, 0, fileContent, 1);
                }


                // recopie dabord les schedules de ce niveau

                v.myTELREVEXHelper.TELREVEX.telrevexEVW.copyScheduleElementsSQL(sourceLevel, newSl.compteur, v.telrevexUser.Compteur, 0, 0);

                // reconstruit les sous niveaux
                //  for each sublevels
                for (int i = 0; i < sll.Count; i++)
                {
                    if (sll[i].level == sourceLevel)
                    {
                        // The child's returned id is not needed, since its own recursion already
                        // attaches its descendants to it.
                        pasteScheduleLevel1(v, sll,sll[i].compteur, newId,sll[i].name,false);
                    }
                }
                return newId;
            }
            catch (Exception e)
            {
                AjouteDebug("pasteScheduleLevel Exception error:" + e.Message);
            }
            return 0;
        }


        /// <summary>
        /// Treats command1 as a password and finds the first config in the legal options file whose
        /// password is exactly equal, case included. It returns command1 "success" with command2
        /// holding that config's option names joined by semicolons. Returns null for a missing
        /// user, email or right, or for an unreadable or empty options file. Returns "error" when
        /// no password matches or an exception occurs.
        /// </summary>
        private TELREVEXAwesomiumParams returnLegalSolutionNames(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                // The path is built before the user checks, but nothing is read until they pass.
                String filename1 = mediasDir + "\\misc\\LegalParameters\\options.xml";


                legalParametersOptions los = new legalParametersOptions();

                if ((v == null) || (v.telrevexUser == null)) return null;
                if (v.userEmail == "") return null;
                if (v.telrevexUser.R.rights[(int)userRight.kadDeviceDragDrop] == 0) return null;

                los = los.load(filename1);

                if ((los == null)|| (los.configs==null) || (los.configs.Count==0))
                {
                    AjouteDebug("returnLegalSolutionNames cannot load " + filename1);
                    return null;
                }
                AjouteDebug("los.configs.Count="+los.configs.Count);
                for (int i = 0; i < los.configs.Count; i++)
                {
                    AjouteDebug("compare telrevexParams.command1 with los.configs[" + i + "].password");
                    if (telrevexParams.command1 == los.configs[i].password)
                    {
                        AjouteDebug("ici");
                        telrevexParams.command1 = "success";
                        telrevexParams.command2 = "";
                        for (int j = 0; j < los.configs[i].options.Count; j++)
                        {
                            // A separator is added only when something is already present, so the
                            // result has no leading semicolon. Example: options A, B, C give
                            // "A;B;C", and a config with no options gives "". An option with an
                            // empty name adds nothing, so no separator follows it.
                            if (telrevexParams.command2 != "") telrevexParams.command2 += ";";
                            telrevexParams.command2 += los.configs[i].options[j].name;
                        }
                        return telrevexParams;
                    }
                }

             }
            catch (Exception e)
            {
                AjouteDebug("returnLegalSolutionNames Exception error:" + e.Message);
            }
            telrevexParams.command1 = "error";
            return telrevexParams;
        }





        /// <summary>
        /// Returns the level named name, ignoring case, from the list fetched for level, or creates
        /// it. With sll null it creates a plain sublevel seeded from mySlspe's paramSL and
        /// masterLevel; with sll given it pastes sourceLevelForPaste's subtree. A new level is
        /// re-read, and when specialCreationCase is nonzero it gets a schedule through
        /// creeSchedule2. An existing match is returned as is, without putArgument or schedule
        /// creation. Returns null on failure or exception.
        /// </summary>
        private ScheduleLevels testeOuCreeScheduleLevel(myViewBag v, int level, string name, ScheduleLevels mySlspe,int specialCreationCase=0,List<ScheduleLevels> sll=null,int sourceLevelForPaste=0,bool modePortrait=false,int playlistId=0,int special=0,int special1=0)
        {
            try
            {
                if (sll == null)
                {
                    AjouteDebug("testeOuCreeScheduleLevel level=" + level + " name=" + name);
                }
                else
                {
                    AjouteDebug("testeOuCreeScheduleLevel level=" + level + " name=" + name+" pastelevel from"+sourceLevelForPaste);
                }

                // on récupere tous les niveaux au dessus de celui ci
                List<ScheduleLevels> sll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, level,1);

                // cherche dans les levels celui ci s'il existe déjà
                if ((sll1 != null) && (sll1.Count > 0))
                {
                    for (int i = 0; i < sll1.Count; i++)
                    {
                        // Both sides are lowered before comparing, so "Hall" matches "hall"; the
                        // first match wins.
                        if (sll1[i].name.ToLower() == name.ToLower())
                        {
                            AjouteDebug("testeOuCreeScheduleLevel niveau existe déjà");
                            return sll1[i];
                        }
                    }
                }

                // le niveau n'existe pas donc on le creé
                int id = 0;

                if (sll == null)
                {

                    // A null mySlspe throws here, and the catch turns that into a null return.
                    id = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, level, name, mySlspe.paramSL, mySlspe.masterLevel);
                    if (id == 0)
                    {
                        AjouteDebug("testeOuCreeScheduleLevel cannot create level");
                        return null;
                    }
                }
                else
                {
                    // Dans le cas d'un paste
                    // id=nouvel id
                    id = pasteScheduleLevel1(v, sll, sourceLevelForPaste, level, name,true);
                }

                //puis il faut récuperer le nouveau niveau creé
                sll1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id,0);
                if ((sll1 != null) && (sll1.Count == 1))
                {
                    ScheduleLevels mySl = sll1[0];
                    mySl.putArgument();

                    // var1 carries playlistId, and var2 is set to 1 only in portrait mode; special
                    // and special1 are passed to creeSchedule2 unchanged.
                    if (specialCreationCase != 0)
                    {
                        TELREVEXAwesomiumParams telrevexParams = new TELREVEXAwesomiumParams();
                        telrevexParams.var1 = playlistId;
                        if (modePortrait== true) telrevexParams.var2 = 1;
                        AjouteDebug("testeOuCreeScheduleLevel special="+ special);
                        // The outcome of creeSchedule2 is not checked, and the level is returned
                        // either way.
                        creeSchedule2(v, mySl, false,special,special1, telrevexParams);
                       
                    }
                        return (mySl);
                }

                AjouteDebug("testeOuCreeScheduleLevel cannot create level2");
            }
            catch (Exception e)
            {
                AjouteDebug("testeOuCreeScheduleLevel  Exception error:" + e.Message);
            }

            return null;
        }


        // va chercher le beau niveau médiathèque et créé la playlist "name" si nécessaire
        private testeOuCreePlaylistReturn testeOuCreePlaylist(myViewBag v, int level, string name)
        {
            // Gets or creates the playlist folder, then the masterDb.xml item inside it. If that
            // item already exists, the result carries only headPi and masterDBPi. If it was
            // created here, the result also carries its database path and the default template
            // parsed as XML; nothing in this method writes that file. Returns null when any step
            // fails.
            try
            {
                // Cherche le Répertoire playlist 
                MediaItems headPi = testeOuCreeNiveauMediaOuDatabase(v,level, (int)mediaType.playlist, name);
                if (headPi == null)
                {
                    AjouteDebug("testeOuCreePlaylist cannot find headPi");
                    return null;
                }

                // on cherche maintenant la base de donnée masterDb
                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headPi.compteur);
                if (mil2 == null)
                {
                    AjouteDebug("testeOuCreePlaylist cannot find mil2M");
                    return null;
                }

                MediaItems masterDBPi = null;
                if (mil2.Count > 0)
                {
                    for (int i = 0; i < mil2.Count; i++)
                    {
                        // Matching is case-insensitive, so the "masterDb.xml" name created below
                        // is also found here on later calls.
                        if (mil2[i].name.ToLower() == "masterdb.xml")
                        {
                            masterDBPi = mil2[i];break;
                        }
                    }
                }

                // pas trouvé on le construit
                if (masterDBPi == null)
                {
                    // The item is created with the playlist type under headPi and stamped with the
                    // current user's email.
                    masterDBPi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.createMediaItems(headPi.compteur, (int)mediaType.playlist, 0, v.myTELREVEXHelper.TELREVEX.myCompanyID, "", "masterDb.xml", 0,0,v.telrevexUser.email);
                }
                else
                {
                    AjouteDebug("testeOuCreePlaylist niveau " + name + " playlist trouvée");
                    // filename and xml are left unset here, unlike the newly created case below.
                    testeOuCreePlaylistReturn res = new testeOuCreePlaylistReturn();
                    res.headPi = headPi; 
                    res.masterDBPi = masterDBPi; 
                    return res;
                }

                if (masterDBPi == null)
                {
                    AjouteDebug("testeOuCreePlaylist cannot create2");
                    return null;
                }

                // Créé la fichier masterDb
                string filename = getFullMediaItemName1(v, masterDBPi.compteur, "");

                // Trailing backslashes, if any, are removed before prefixing. Example:
                // "Clients\Demo\masterDb.xml\" becomes "misc\Databases\Clients\Demo\masterDb.xml".
                filename = filename.TrimEnd(new char[] { '\\' });
                filename = "misc\\Databases\\" + filename;
                AjouteDebug("testeOuCreePlaylist f="+filename);

                // on recopie les couches de base dans ce fichier
                string filename2 = "misc\\Databases\\_default\\masterdb.xml";
                // The template is read from the shared _default folder, not the new item's path.
                // An empty or missing template returns null but leaves the just-created media item
                // in place.
                String fileContent = v.myTELREVEXHelper.loadFile(filename2, 0, true, 0);
                if ((fileContent != null) && (fileContent != ""))
                {
                    AjouteDebug("testeOuCreePlaylist C1");
                    myXML xml = new myXML();

                    // A null parse result is logged and falls through to the null return.
                    xml = xml.loadMyXMLFromString(fileContent);
                    if (xml != null)
                    {
                        testeOuCreePlaylistReturn res=new testeOuCreePlaylistReturn();

                        res.headPi = headPi;
                        res.masterDBPi = masterDBPi;
                        res.filename = filename;
                        res.xml = xml;

                        return res;
                    }
                    else
                    {
                        AjouteDebug("testeOuCreePlaylist cannot serialize " +filename);
                    }
                }
                else
                {
                    AjouteDebug("testeOuCreePlaylist cannot load " + filename);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testeOuCreePlaylist  Exception error:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the media item named name, ignoring case, directly under level. If none exists,
        /// it creates a directory of the given type with that name and reads it back by id. Returns
        /// null when the list can't be read, creation returns 0, the read-back finds nothing, or an
        /// exception occurs.
        /// </summary>
        private MediaItems testeOuCreeNiveauMediaOuDatabase(myViewBag v,int level, int type, string name)
        {
            try
            {
                // The resolved path is used only in the debug message.
                string level1 = getFullMediaItemName1(v, level, "");
                string level2 = level1.TrimEnd(new char[] { '\\' });

                AjouteDebug("testeOuCreeNiveauMediaOuDatabase for level=" + level2);

                // on récupère tous les fichiers dans ce répertoire
                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, level);
                if (mil2 == null)
                {
                    AjouteDebug("testeOUCreeNiveauMediaOuDatabase cannot find mil2M");
                    return null;
                }

                MediaItems headPi = null;
                if (mil2.Count > 0)
                {
                    for (int i = 0; i < mil2.Count; i++)
                    {
                        if (mil2[i].name.ToLower() == name.ToLower())
                        {
                            headPi = mil2[i];
                            break;
                        }
                    }
                }

                // pas trouvé on le construit
                if (headPi == null)
                {
                    // on le créé
                    int headPiId = v.myTELREVEXHelper.createMediaItemsDirectory(level, type, name, false);

                    if (headPiId == 0)
                    {
                        AjouteDebug("testeOUCreeNiveauMediaOuDatabase cannot create");
                        return null;
                    }
                    // Re-reads the created item by id so the caller receives a full MediaItems
                    // record rather than only its id.
                    headPi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headPiId);
                }
                else
                {
                    AjouteDebug("testeOUCreeNiveauMediaOuDatabase niveau " + name + " trouvé");
                }

                if (headPi == null)
                {
                    AjouteDebug("testeOUCreeNiveauMediaOuDatabase cannot create2");
                    return null;
                }

                return headPi;

            }
            catch (Exception e)
            {
                AjouteDebug("testeOUCreeNiveauMediaOuDatabas  Exception error:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Switches the relay tied to computer off when mode is 1 and on for any other mode, then
        /// returns "OK:" plus the device status text. Only one kasaType case is handled, and it
        /// needs both the computer's Kasa1 device id and the level's KasaToken to be non-empty.
        /// Every other case returns "Error", as does any exception, such as a non-success HTTP
        /// reply.
        /// </summary>
        private async Task<string> switchDevice(BraraLinResponseComputersEVW computer, ScheduleLevels sl, int mode)
        {
            try
            {
                AjouteDebug("switchDevice name=" + computer.PCName + " kasa=" + sl.Kasa);


                switch (sl.Kasa)
                {
                    case (int)kasaType.shelly:
                        if ((computer.Kasa1 != "") && (sl.KasaToken != ""))
                        {

                            AjouteDebug("switchDevice deviceId=" + computer.Kasa1);
                            string token = sl.KasaToken;
                            string id = computer.Kasa1;

                            HttpClient client = new HttpClient();
                            client.BaseAddress = new Uri("https://shelly-65-eu.shelly.cloud");
                            // With no client timeout, the awaits below wait until the service
                            // replies or the connection fails.
                            client.Timeout = Timeout.InfiniteTimeSpan;
                            string controlOn = "on";
                            // Example: mode 1 sends "off"; mode 0 or any other value sends "on".
                            if(mode==1) controlOn= "off";

                            AjouteDebug("switchDevice P1");
                            // The bool returned by controlRelay is not used; the status read
                            // afterwards is what goes back to the caller.
                            await controlRelay(id, token,client, controlOn);

                            AjouteDebug("switchDevice P2");
                            string status = await getStatus(id, token, "/device/status", client); 
                            AjouteDebug("switchDevice answer " + status);
                            return ("OK:" + status);   

                        }
                        break;


                }
            }
            catch (Exception e)
            {
                AjouteDebug("switchDevice Exception error:" + e.Message);
            }
            return ("Error");

        }

        /// <summary>
        /// Posts a form-encoded relay command and returns the reply's isok flag, or false when the
        /// reply has none. An id like "abc:1" is split into device "abc" and channel "1"; further
        /// colon parts are ignored, and an id without a colon uses channel "0". A non-success
        /// status throws from EnsureSuccessStatusCode, and a reply that is not a JSON object throws
        /// from JObject.Parse.
        /// </summary>
        private static async Task<bool> controlRelay(string id, string auth_key,
                                             HttpClient client, string turn)
        {


            string Final_id = id;
            string Final_Channel = "0";

            if (id.Contains(":")) { 
                string[] Array_id = id.Split(':');
                Final_id = Array_id[0];
                Final_Channel = Array_id[1];
            }


            // This absolute URL is used as given, so the client's BaseAddress has no effect on
            // this request.
            var url = "https://shelly-65-eu.shelly.cloud/device/relay/control";

            var formData = new Dictionary<string, string>
            {
                { "channel", Final_Channel },
                { "turn",  turn},
                { "auth_key", auth_key },
                { "id", Final_id }
            };

            var content = new FormUrlEncodedContent(formData);

            var response = await client.PostAsync(url, content);

            response.EnsureSuccessStatusCode();

            var responseContent = await response.Content.ReadAsStringAsync();
            Console.WriteLine(
                $"Reponse: { responseContent}");
            // Through dynamic, a missing isok property reads as null and leads to the false
            // return.
            dynamic json = Newtonsoft.Json.Linq.JObject.Parse(responseContent);

            if ((json != null) && (json.isok != null))
            {
                bool isok = json.isok;
                Console.WriteLine("Isok: " + isok);
                return isok;
            }

            return false;
             
        }


    }
}
