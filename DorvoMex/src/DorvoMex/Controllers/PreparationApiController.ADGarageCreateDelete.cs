/*
 * Creates and removes a garage user account that sits under a distributor user. ADCreateGarage
 * finds the admin user in dD.userl, then the matching distributor record and named garage, then
 * the distributor's head media items and schedule level by name. It builds the new user with its
 * own schedule sub-level, video and database folders, copied playlists, a Diffusion database and
 * an emergency list, saves the user, configures and publishes its schedule, fills a Word template
 * into a PDF and mails it when licences exist. ADDeleteGarage undoes this for one user id: it
 * releases licences, deletes folders and the schedule level only when their ids or names match the
 * user, then deletes the user and logs it. ADCreateGarage also writes several ids into the
 * caller's distribData as a side effect.
 */
using DevExpress.XtraRichEdit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using System.Web;
using DevExpress.XtraPrinting;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Returns the added user, or null when a lookup fails, when a user already has the
        /// garage's display name, when the default masterdb.xml cannot be loaded, or on an
        /// exception. admin is matched against Compteur in dD.userl and name against garage names,
        /// ignoring case. A sourcePlaylistID of 0 builds a fresh Diffusion database from the
        /// template; any other value pastes that playlist instead. A user that was already added is
        /// not removed if a later step returns null.
        /// </summary>
        async Task<QuaviZo.sources.TVTUser> ADCreateGarage(myViewBag v, distribData dD, int admin, String name, int sourcePlaylistID)
        {
            try
            {
                AjouteDebug("ADCreateDistributor admin=" + admin + " name=" + name);
                QuaviZo.sources.TVTUser selDistrib = null;
                // Linear search where the first user whose Compteur equals admin wins; a null or
                // empty userl leaves selDistrib null and ends the call.
                if ((dD.userl != null) && (dD.userl.Count > 0))
                {
                    for (int i = 0; i < dD.userl.Count; i++)
                    {
                        if (dD.userl[i].Compteur == admin)
                        {
                            selDistrib = dD.userl[i];
                            break;
                        }
                    }
                }
                if (selDistrib == null)
                {
                    AjouteDebug("ADCreateDistributor cannot find adminUser");
                    return null;
                }
                // The distributor record is found by comparing the lowercased admin user name with
                // the lowercased name that getDistriName builds from each record's name and refe.
                String nameo = selDistrib.Name.ToLower();
                distributeur distrib = null;
                garage g = null;
                String name1 = "";
                for (int i = 0; i < dD.distribs.Count; i++)
                {
                    name1 = getDistriName(dD.distribs[i].name, dD.distribs[i].refe);
                    name1 = name1.ToLower();
                    if (name1 == nameo)
                    {
                        distrib = dD.distribs[i];
                        AjouteDebug("ADCreateGarage trouvé");
                        // Only the first distributor whose name matches is examined; the outer
                        // break runs even when none of its garages matches, so g can stay null.
                        if (dD.distribs[i].garages.Count > 0)
                        {
                            // nameo is reused here to hold the lowercased garage name being
                            // searched for.
                            nameo = name.ToLower();
                            for (int j = 0; j < dD.distribs[i].garages.Count; j++)
                            {
                                if (dD.distribs[i].garages[j].name.ToLower() == nameo)
                                {
                                    AjouteDebug("ADCreateGarage trouvé1");
                                    g = dD.distribs[i].garages[j];
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }
                if ((distrib == null) || (g == null))
                {
                    AjouteDebug("ADCreateGarage cannot fin garage or distrib");
                    return null;
                }
                AjouteDebug("ADCreateGarage g=" + SerializeObject(g));
                // The account's display name comes from getGarageName on the found garage, not
                // from the name argument, and it is this built name that the duplicate check
                // compares.
                name = getGarageName(g.name, g.refe);
                name1 = name.ToLower();
                QuaviZo.sources.TVTUser ug = null;
                // Lists users whose admin is the distributor user; a case-insensitive match on the
                // built garage name means the garage already exists, and the method returns null
                // without changing anything.
                List<QuaviZo.sources.TVTUser> ull = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, selDistrib.Compteur, 1, "");
                if ((ull != null) && (ull.Count > 0))
                {
                    for (int i = 0; i < ull.Count; i++)
                    {
                        AjouteDebug("ADCreateDistributor compare user "+ull[i].Name.ToLower()+ " avec "+name1);
                        if (ull[i].Name.ToLower() == name1)
                        {
                            ug = ull[i];
                            break;
                        }
                    }
                }
                if (ug != null)
                {
                    AjouteDebug("ADCreateDistributor garage " + name + " déjà créé");
                    return null;
                }
                // The head playlist, media item and schedule level are matched by exact,
                // case-sensitive equality with the distributor user's Name, unlike the lowercase
                // comparisons above; any of them missing ends the call.
                QuaviZo.sources.MediaItems headMiP = null;
                name1 = selDistrib.Name;
                if ((dD.pll != null) && (dD.pll.Count > 0))
                {
                    for (int i = 0; i < dD.pll.Count; i++)
                    {
                        if (dD.pll[i].name == name1)
                        {
                            headMiP = dD.pll[i];
                            break;
                        }
                    }
                }
                if (headMiP == null)
                {
                    AjouteDebug("ADCreateDistributor cannot find headMiP for name=" + name1);
                    return null;
                }
                // The item found in dD.pll goes into distribMediaId, and the item found in dD.mil
                // goes into distribPlaylistId further down; these dD fields are overwritten on
                // every call that gets this far.
                dD.distribMediaId= headMiP.compteur;
                QuaviZo.sources.MediaItems headMiM = null;
                if ((dD.mil != null) && (dD.mil.Count > 0))
                {
                    for (int i = 0; i < dD.mil.Count; i++)
                    {
                        if (dD.mil[i].name == name1)
                        {
                            headMiM = dD.mil[i];
                            break;
                        }
                    }
                }
                if (headMiM == null)
                {
                    AjouteDebug("ADCreateDistributor cannot find headMiM for name=" + name1);
                    return null;
                }
                dD.distribPlaylistId = headMiM.compteur;
                QuaviZo.sources.ScheduleLevels headSl = null;
                if ((dD.sll != null) && (dD.sll.Count > 0))
                {
                    for (int i = 0; i < dD.sll.Count; i++)
                    {
                        if (dD.sll[i].name == name1)
                        {
                            headSl = dD.sll[i];
                            // putArgument is called on the matched level before it is used, as it
                            // is on the other records edited in this file.
                            headSl.putArgument();
                            break;
                        }
                    }
                }
                if (headSl == null)
                {
                    AjouteDebug("ADCreateDistributor cannot find headSl for name=" + name1);
                    return null;
                }
                dD.distribScheduleLevelId = headSl.compteur;
                // nums comes from the garage reference and is used as-is to build the login email.
                // num is only used for the #IDRESEAU placeholder; if nums is not an integer, the
                // parse exception is swallowed and num stays 0.
                String nums = getGarageNum(g.refe);
                int num = 0;
                try{
                    num = int.Parse(nums);
                }
                catch
                {
                }
                String redmineUser = "";

                // The account starts as a copy of the dD.refUser template, so any field not set
                // below keeps the template's value, including startingLevelVideos and
                // startingLevelDatabase if their creation returns null.
                ug = dD.refUser.copyUser();
                ug.putArgument();
                String email = nums + "_affdyn@garage-network.example";
                ug.email = email;
                ug.Name = name;
                ug.Admin = selDistrib.Compteur;
                // The plain password is kept in a local variable for the PDF and the mail body;
                // the user record gets only the hash from passwordHash.
                String password = v.myTVTHelper.generatePassword();
                ug.info = ",webaccess_info:password=" + password;
                ug.Password = v.myTVTHelper.passwordHash(password);
                ug.phone = g.telephone;
                DateTime dt = DateTime.Now;
                // info is replaced with a note naming the distributor user and the current local
                // date and time; the garage address block is appended to it below.
                ug.info = "account created from \r\nFrom user " + selDistrib.Name + "\r\non " + dt.ToShortDateString() + " " + dt.ToShortTimeString();

                // Address, then postcode and city, then optional lines for the contact, the
                // animateur block and the opening hours; each optional part is skipped only when
                // it equals the empty string.
                String info = g.adresse + " " + g.cp + " " + g.ville + "\r\n";
                if (g.interlocuteur != "")
                {
                    info += g.interlocuteur + "\r\n";
                }
                AjouteDebug("ADCreateGarage g.animateur=" + g.animateur + " redmine=" + g.interlocuteurEmail);
                if (g.animateur != "")
                {
                    info += g.animateur + "\r\n";
                    info += g.animateurName;
                    if (g.animateurTelephone != "")
                    {
                        info += " " + g.animateurTelephone;
                    }
                    info += "\r\n";
                    info += g.animateurEmail + "\r\n";

                    // redmineUser takes interlocuteurEmail only when animateur is non-empty;
                    // otherwise it stays empty when assigned to the user.
                    redmineUser = g.interlocuteurEmail;
                }
                if (g.plageOuverture != "")
                {
                     info += g.plageOuverture;
                }
                AjouteDebug("ADCreateGarage après redmine=" + redmineUser);
                ug.info += ",webaccess_info:" + info;
               
                
                // Adds a schedule sub-level under the distributor's head level, named after the
                // garage, using dD.slSource's parameters and master level; its id becomes the
                // user's startingLevel and names the device-parameters file.
                ug.startingLevel = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, headSl.compteur, name, dD.slSource.paramSL, dD.slSource.masterLevel);
                {
                    // Writes one device-parameter entry whose var9 carries the garage reference.
                    // It is serialized to XML at prive\devicesParameters\<startingLevel>.xml after
                    // the directories are created; for example, level 845 gives
                    // prive\devicesParameters\845.xml.
                    QuaviZo.sources.TVTDeviceParameters newP = new QuaviZo.sources.TVTDeviceParameters();
                    newP.levelID = ug.startingLevel;
                    newP.setVar9 = 2;
                    newP.var9 = g.refe;
                    String filenameDP = "prive\\devicesParameters\\" + ug.startingLevel + ".xml";
                    QuaviZo.sources.TVTDevicesParameters pp = new QuaviZo.sources.TVTDevicesParameters();
                    pp.parameters.Add(newP);
                    String xmlLog = v.myTVTHelper.TVT.SerializeObject(pp);
                    creeTousDirectory(filenameDP);
                    v.myTVTHelper.saveFile(filenameDP,0,xmlLog,1);
                }
                // Creates a type 1 folder under the distributor's head media item for the garage's
                // videos, then a type 5 folder under the head playlist item for its databases;
                // each id is stored only when creation returns an item.
                QuaviZo.sources.MediaItems mei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(headMiM.compteur, 1, 1, v.myTVTHelper.TVT.myCompanyID, "", name, 0, 0, v.tvtUser.email);
                if (mei != null)
                {
                    ug.startingLevelVideos = mei.compteur;
                }
                mei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(headMiP.compteur, 5, 1, v.myTVTHelper.TVT.myCompanyID, "", name, 0, 0, v.tvtUser.email);
                if (mei != null)
                {
                    ug.startingLevelDatabase = mei.compteur;
                }
                // mei here is the database folder just created. Its full name, without the
                // trailing backslash, becomes the root of the cloud paths written into the
                // Diffusion database below.
                String rootNameHead = getFullMediaItemName1(v, mei.compteur, "");
                rootNameHead = rootNameHead.TrimEnd('\\');
                AjouteDebug("createPlaylistFromUser rootNameHead =" + rootNameHead);
                // The default masterdb.xml must load with at least two fields. The same object is
                // reused as the content of a new Diffusion database and of the emergency list.
                String orig = mediasDir + "\\misc\\Databases\\_default\\masterdb.xml";
                QuaviZo.sources.myXML xml = new QuaviZo.sources.myXML();
                xml = xml.loadMyXML(orig);
                if ((xml == null) || (xml.fields == null) || (xml.fields.Count < 2))
                {
                    AjouteDebug("createPlaylistFromUser cannot load masterdb.xml");
                    return null;
                }
                // A "_Modeles" subfolder is created in the database folder, and its id is kept in
                // startingLevelMD.
                int newID1 = v.myTVTHelper.createMediaItemsDirectory(ug.startingLevelDatabase, 5, "_Modeles", true);
                ug.startingLevelMD = newID1;


                    // Copies the four default playlists into the new database folder. The
                    // resulting ids are stored in dD and are written into the rows of a pasted
                    // Diffusion database below.
                    dD.localId = createPlaylistFromOtherPlaylist(v, dD.defaultLocalId, ug.startingLevelDatabase, "Local");
                    dD.infoId = createPlaylistFromOtherPlaylist(v, dD.defaultInfoId, ug.startingLevelDatabase, "OP");
                    dD.infoIdR = createPlaylistFromOtherPlaylist(v, dD.defaultInfoIdR, ug.startingLevelDatabase, "Infos");
                    dD.meteoId = createPlaylistFromOtherPlaylist(v, dD.defaultMeteoId, ug.startingLevelDatabase, "Meteo");
                                       
                int playListID = 0;


                {
                    // With a source playlist, the playlist is pasted as "Diffusion", and the new
                    // database folder's children are then listed to find it, because its id is not
                    // returned by the paste.
                    if (sourcePlaylistID != 0)
                    {
                        AjouteDebug("createPlaylistFromUser sourcePlaylistID=" + sourcePlaylistID);
                        pasteDirectoryTVT(ug.startingLevelDatabase, sourcePlaylistID, 5, "Diffusion", false, false, false);
                        List<QuaviZo.sources.MediaItems> mil4 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, ug.startingLevelDatabase, null, "", false, "", false);

                        if ((mil4 != null) && (mil4.Count > 0))
                        {
                            AjouteDebug("createPlaylistFromUser A1 count=" + mil4.Count);
                            for (int i = 0; i < mil4.Count; i++)
                            {
                                // The first child named "diffusion", ignoring case, is used; its
                                // children are then searched for masterdb.xml.
                                if (mil4[i].name.ToLower() == "diffusion")
                                {
                                    AjouteDebug("createPlaylistFromUser A2");
                                    playListID = mil4[i].compteur;
                                    List<QuaviZo.sources.MediaItems> mil5 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, playListID, null, "", false, "", false);
                                    if ((mil5 != null) && (mil5.Count > 0))
                                    {
                                        AjouteDebug("createPlaylistFromUser A3");
                                        for (int j = 0; j < mil5.Count; j++)
                                        {
                                            AjouteDebug("createPlaylistFromUser name=" + mil5[j].name);
                                            if (mil5[j].name.ToLower() == "masterdb.xml")
                                            {
                                                // dD.playlistId is set to the masterdb.xml item
                                                // before its file is loaded, so it keeps this id
                                                // even when the load below fails.
                                                dD.playlistId = mil5[j].compteur;
                                                String rootName = getFullMediaItemName1(v, dD.playlistId, "");
                                                String databaseName = mediasDir + "\\misc\\Databases\\" + rootName;
                                                databaseName = databaseName.TrimEnd('\\');
                                                QuaviZo.sources.myXML res = new QuaviZo.sources.myXML();
                                                res = res.loadMyXML(databaseName);
                                                // A load failure leaves the file untouched; this
                                                // break leaves only the inner loop, and the break
                                                // further down then stops the outer one.
                                                if ((res == null) || (res.fields == null) || (res.fields.Count < 2))
                                                {
                                                    AjouteDebug("createPlaylistFromUser cannot load " + databaseName);
                                                    break;
                                                }
                                                AjouteDebug("createPlaylistFromUser loaded " + databaseName);
                                                res.specialType = 0;
                                                res.specialTypeParameter = "";
                                                // Rows are counted from field 0; in each row, field
                                                // 10 holds the label and field 9 receives the copied
                                                // playlist's id and cloud path. Field 10 is indexed
                                                // without checking the field count, which the check
                                                // above only guarantees to be at least 2.
                                                if ((res.fields[0].records != null) && (res.fields[0].records.Count > 0))
                                                {
                                                    for (int k = 0; k < res.fields[0].records.Count; k++)
                                                    {
                                                        if (res.fields[10].records[k].val == "Playlist : OP")
                                                        {
                                                            res.fields[9].records[k].id = dD.infoId;
                                                            // Example: rootNameHead "Dist A\Garage B" becomes
                                                            // "<prefix>Dist%20A/Garage%20B/OP/masterDb.xml",
                                                            // because backslashes turn into slashes and spaces
                                                            // into %20; the three other labels follow the same
                                                            // pattern with their own subfolder.
                                                            String val = "TVTCloud:/medias/misc/databases/" + rootNameHead + "/OP/masterDb.xml";
                                                            val = val.Replace("\\", "/");
                                                            val = val.Replace(" ", "%20");
                                                            res.fields[9].records[k].val = val;
                                                            AjouteDebug("ADPublish Playlist : OP found " + val);
                                                        }
                                                        if (res.fields[10].records[k].val == "Playlist : Infos")
                                                        {
                                                            res.fields[9].records[k].id = dD.infoIdR;
                                                            String val = "TVTCloud:/medias/misc/databases/" + rootNameHead + "/Infos/masterDb.xml";
                                                            val = val.Replace("\\", "/");
                                                            val = val.Replace(" ", "%20");
                                                            res.fields[9].records[k].val = val;
                                                            AjouteDebug("ADPublish Playlist : Infos found " + val);
                                                        }
                                                        if (res.fields[10].records[k].val == "Playlist : Meteo")
                                                        {
                                                            res.fields[9].records[k].id = dD.meteoId;
                                                            String val = "TVTCloud:/medias/misc/databases/" + rootNameHead + "/Meteo/masterDb.xml";
                                                            val = val.Replace("\\", "/");
                                                            val = val.Replace(" ", "%20");
                                                            res.fields[9].records[k].val = val;
                                                            AjouteDebug("ADPublish Playlist : Meteo found " + val);
                                                        }
                                                        if (res.fields[10].records[k].val == "Playlist : Local")
                                                        {
                                                            res.fields[9].records[k].id = dD.localId;
                                                            String val = "TVTCloud:/medias/misc/databases/" + rootNameHead + "/Local/masterDb.xml";
                                                            val = val.Replace("\\", "/");
                                                            val = val.Replace(" ", "%20");
                                                            res.fields[9].records[k].val = val;
                                                            AjouteDebug("ADPublish Playlist : Local found " + val);
                                                        }
                                                    }
                                                }
                                                // The edited database is saved back over the file it
                                                // was loaded from.
                                                res.saveMyXML(databaseName, false, false);
                                                break;
                                            }
                                        }
                                        // Only the first "diffusion" child is handled, whether or
                                        // not a masterdb.xml was found under it.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // copy  "_default\\masterdb.xml" as "diffusion" - format 5
                        playListID = v.myTVTHelper.createMediaItemsDirectory(ug.startingLevelDatabase, 5, "Diffusion", true);
                        // Without a source, a Diffusion folder and a masterDb.xml item are
                        // created, and the default template is written to the item's resolved path
                        // after its directories are created.
                        QuaviZo.sources.MediaItems newMei = v.myTVTHelper.TVT.tvtEVW.createMediaItems(playListID, 5, 0, v.myTVTHelper.TVT.myCompanyID, "Diffusion.xml", "masterDb.xml", 0, 0, v.tvtUser.email);
                        if (newMei != null)
                        {
                            int idMasterDb = newMei.compteur;
                            AjouteDebug("createPlaylistFromUser idMasterDb=" + idMasterDb);
                            String rootName = getFullMediaItemName1(v, idMasterDb, "");
                            String databaseName = mediasDir + "\\misc\\Databases\\" + rootName;
                            databaseName = databaseName.TrimEnd('\\');

                            AjouteDebug("createPlaylistFromUser databaseName=" + databaseName);
                            creeTousDirectory(databaseName);
                            xml.saveMyXML(databaseName, false, false);
                            // A save error is only logged; dD.playlistId is still set to the new
                            // item, which creeSchedule2 receives later.
                            if (xml.error != "")
                            {
                                AjouteDebug("!!!! saveMyXMLP1 for " + databaseName + " Error=" + xml.error);
                            }
                            dD.playlistId = newMei.compteur;
                           
                        }
                    }
                }
                // on refait la même opération pour l'emergency listedc
                newID1 = v.myTVTHelper.createMediaItemsDirectory(ug.startingLevelDatabase, 5, "_Emergency", true);
                 // The emergency list repeats the same steps under "_Emergency", using the same
                 // template. webAccessS7 gets the folder's full name and webAccessS7i its id only
                 // when the masterDb.xml item is created.
                 QuaviZo.sources.MediaItems newMei1 = v.myTVTHelper.TVT.tvtEVW.createMediaItems(newID1, 5, 0, v.myTVTHelper.TVT.myCompanyID, "", "masterDb.xml", 0, 0, v.tvtUser.email);
                    if (newMei1 != null)
                    {                        
                        String rootName = getFullMediaItemName1(v, newMei1.compteur, "");
                        String databaseName = mediasDir + "\\misc\\Databases\\" + rootName;
                        databaseName = databaseName.TrimEnd('\\');
                        AjouteDebug("createPlaylistFromUser emergency databaseName=" + databaseName+" rootName="+rootName);
                        creeTousDirectory(databaseName);
                        xml.saveMyXML(databaseName, false, false);
                        if (xml.error != "")
                        {
                            AjouteDebug("!!!! saveMyXMLP2 for " + databaseName + " Error=" + xml.error);
                        }
                        
                        rootName = getFullMediaItemName1(v, newID1, "");
                        ug.webAccessS7 = rootName.TrimEnd('\\');
                        ug.webAccessS7i = newID1;
                    }
                ug.redmineUser = redmineUser;
                // faitArgument is called before the record is added, matching the putArgument
                // called after the template was copied.
                ug.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(ug, v.myTVTHelper.TVT.myCompanyID);

                if (ull != null)
                {
                    ull.Add(ug);
                }
                // The new level's schedule record is looked up and only the first entry is
                // configured. When none is returned, the schedule, PDF and mail steps are skipped,
                // and the already-added user is still returned.
                List<QuaviZo.sources.ScheduleLevels> mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID,v.tvtUser, ug.startingLevel,0,"");
                if((mysll!=null)
                    && (mysll.Count !=0))
                {
                    QuaviZo.sources.ScheduleLevels mysl = mysll[0];
                    mysl.putArgument();
                    mysl.masterMode = 2;
                    mysl.tvtcond = 62;
                    int startHour = 7;
                    int endHour = 19;
                    // The end hour is multiplied by 65536, placing it from bit 16 upward, and the
                    // low part is 1 plus twice the start hour; 7 and 19 give 1 + 14 + 1245184 =
                    // 1245199.
                    mysl.timeSlot = 1 
                        + (startHour * 2) 
                        + endHour*65536;
                     
                    mysl.publishMode = 2;
                    // creeJJClient receives the garage's name, postcode, city and address. The
                    // level is then saved, scheduled with gp.var1 set to the Diffusion database
                    // id, and published, in that order.
                    creeJJClient(v, mysl, 1051, g.name, g.cp, g.ville, g.adresse,1);
                    mysl.faitArgument();
                    v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(mysl, v.tvtUser.Compteur);
                    QuaviZo.sources.TVTAwesomiumParams gp = new QuaviZo.sources.TVTAwesomiumParams();
                    gp.var1 = dD.playlistId;
                    creeSchedule2(v, mysl,false, 6, 0, gp);
                    publishSchedule(v, 0, ug.startingLevel, 0, mysl, 0, 1, "","", "","");

                    // The template and the output PDF both sit in the configured application
                    // directory. An exception from here on is caught below, so the method returns
                    // null even though the user has already been added.
                    QuaviZo.sources.configuration myConfiguration = HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                    String rootDir = myConfiguration.applicationDir;
                    String WordFilename = rootDir + "\\" + "Accès TVTools Réparateur.docx";
                    String PdfFilenameSave = rootDir + "\\" + "Accès TVTools Réparateur.pdf";
                    using (RichEditDocumentServer srv = new RichEditDocumentServer())
                    {
                        
                        AjouteDebug("ADCreateGarageGenerePDF B1 " + WordFilename);
                        // When the template fails to load, no PDF is produced and no mail is sent,
                        // but the user is still returned.
                        bool res = srv.LoadDocument(WordFilename, DevExpress.XtraRichEdit.DocumentFormat.OpenXml);

                        if (res)
                        {
                            AjouteDebug("ADCreateGarageGenerePDF B2 nums=" + nums+" num="+num);
                            // The placeholders are filled with the garage's name and city, the
                            // parsed reference number, the login email and the plain password.
                            richEditDocumentServerReplace(srv, "#NAME", g.name);
                            richEditDocumentServerReplace(srv, "#VILLE", g.ville);
                            richEditDocumentServerReplace(srv, "#IDRESEAU", num.ToString());
                            richEditDocumentServerReplace(srv, "#LOGIN", email);
                            richEditDocumentServerReplace(srv, "#PASSWORD", password);

                            PdfExportOptions options = new PdfExportOptions();
                            options.DocumentOptions.Author = "TVTools - Dorrera 2024";
                            options.DocumentOptions.Title = "Accès TVTools pour AD";
                            options.Compressed = false;
                            options.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Highest;
                            // Any earlier PDF is removed first, and failures are ignored;
                            // FileMode.Create below also truncates an existing file.
                            try
                            {
                                System.IO.File.Delete(PdfFilenameSave);
                            }
                            catch { }
                            using (System.IO.FileStream pdfFileStream = new System.IO.FileStream(PdfFilenameSave, System.IO.FileMode.Create))
                            {
                                             
                                srv.ExportToPdf(pdfFileStream, options);
                            }

                           

                            // Command 29 is issued for the new user; the command2 it sets is later
                            // added to the mail body as the licence when it is not empty.
                            QuaviZo.sources.TVTAwesomiumParams tvtParams = new QuaviZo.sources.TVTAwesomiumParams();
                            tvtParams.var1 = ug.Compteur;
                            tvtParams.com = 29;
                            AjouteDebug("A1"); 
                            getLCommandes(tvtParams);
                            AjouteDebug("A2");
                            String pdfTitleName = g.name + "_accès.pdf";
                            bool canSend = false;
                            // The mail is sent only when getLicences returns at least one licence.
                            // The first licence's message is appended to the attachment path after
                            // a semicolon, and a second title is appended, so both arguments hold
                            // matching semicolon-separated lists.
                            var licEnums = await getLicences(ug.Compteur, true, true);
                            AjouteDebug("A3");
                            if (licEnums != null)
                            {
                                var lics = licEnums.ToList();

                                if ((lics != null) && (lics.Count > 0))
                                {                                   

                                    PdfFilenameSave += ";" + lics[0].message;
                                    pdfTitleName += ";" + g.name + "_licence.pdf";

                                    canSend = true;
                                }
                            }
                            AjouteDebug("A4");
                            if (canSend)
                            {
                                String subject = "Création de Garage AD ";

                                // The HTML body uses <br/> breaks and repeats the garage, the
                                // distributor name, the login and the plain password.
                                String body = "Bonjour,<br/><br/>";
                                body += "Création du Garage: " + g.name + "<br/>";
                                body += g.adresse + "<br/>";
                                body += g.cp + " " + g.ville + "<br/><br/>";
                                body += "Distributeur:" + distrib.name + "<br/><br/>";
                                body += "Login: " + email + "<br/>";
                                body += "Password: " + password + "<br/>";
                                body += "<br/>";
                                if (tvtParams.command2 != "")
                                {
                                    body += "licence: " + tvtParams.command2 + "<br/>";
                                    body += "<br/>";
                                }
                                AjouteDebug("A5");
                                body += "Message généré par cloud TVTools<br/>";


                                // The recipient list is also a semicolon-separated string, and the
                                // send is awaited before the user is returned.
                                await mySendMail(v.myTVTHelper.TVToolsOptionsDir,
                                    "ops1@mail.example;ops2@mail.example;ops3@mail.example",
                                    subject, body, PdfFilenameSave, pdfTitleName, false, 0);
                                AjouteDebug("A6");

                            }


                        }
                    }
                }
                return ug;

            }
            catch (Exception e)
            {
                // The exception message is logged, and control falls through to return null.
                AjouteDebug("ADCreateGarage Exception error1:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// garageId is the garage user's Compteur. Returns that user, or null when it or its admin
        /// user cannot be found, or on an exception. Each folder and schedule deletion runs only if
        /// its check passes, while licence release, user deletion and the log entry run whenever
        /// both users are found.
        /// </summary>
        async Task<QuaviZo.sources.TVTUser> ADDeleteGarage(myViewBag v, distribData dD , int garageId)
        {
            try
            {
                AjouteDebug("ADDeleteGarage garageId=" + garageId);
                QuaviZo.sources.TVTUser ug = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(garageId);
                 if (ug == null)
                {
                    AjouteDebug("ADDeleteGarage ug=null");
                    return null;
                }
                QuaviZo.sources.TVTUser distrib = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(ug.Admin);
                if (distrib == null)
                {
                    AjouteDebug("ADDeleteGarage distrib=null");
                    return null;
                }

                // name is "<distributor>\<garage>", used to build the folder paths and to check
                // the schedule level name.
                String name = distrib.Name +"\\" + ug.Name;
               
                // The database root comes from dD.headPlaylistId, so the caller must have filled
                // it; the trailing backslash is trimmed before the path is built.
                String rootName = getFullMediaItemName1(v, dD.headPlaylistId, "");
                rootName = rootName.TrimEnd('\\');
                AjouteDebug("ADDeleteGarage name=" + name+" rootName="+rootName);

                var licEnums = await getLicences(garageId, false, false);
                if (licEnums != null)
                {
                    var tvtLics = licEnums.ToList();

                    if ((tvtLics != null) && (tvtLics.Count>0))
                    {
                        for (int i = 0; i < tvtLics.Count; i++)
                        {
                            // One release command per licence, keyed by licence name. Its id is
                            // looked up by the plain name, then by the form from
                            // convertToLicenceWithMinus; if neither is found, var1 keeps its
                            // default and the command is still issued.
                            QuaviZo.sources.TVTAwesomiumParams tvtParams = new QuaviZo.sources.TVTAwesomiumParams();
                            tvtParams.com = 32; //"supprimer licence"
                            tvtParams.command1 = tvtLics[i].name;
                            List<QuaviZo.sources.TVTLicenceItem> listTVToolsLicences = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemListSQL(0, 1, tvtLics[i].name);
                            if ((listTVToolsLicences == null) || (listTVToolsLicences.Count == 0))
                            {
                                AjouteDebug("ADDeleteGarage licence TVTools null");
                                String codem = convertToLicenceWithMinus(tvtLics[i].name);
                               
                                listTVToolsLicences = v.myTVTHelper.TVT.tvtEVW.getTVTLicenceItemListSQL(0, 1, codem);
                            }
                            if ((listTVToolsLicences != null) && (listTVToolsLicences.Count > 0))
                            {
                                tvtParams.var1 = listTVToolsLicences[0].compteur;
                                AjouteDebug("ADDeleteGarage trouve licence TVTools:" + tvtParams.var1);
                            }
                            else
                            {
                                AjouteDebug("ADDeleteGarage licence TVTools null1");
                            }
                            getLCommandes(tvtParams);

                        }
                    }
                }
                // Example: root "Heads", distributor "North" and garage "G1" give
                // "Databases\Heads\North\G1". The folder is deleted only when the resolved id is
                // non-zero and equals the user's startingLevelDatabase.
                String name1 = "Databases\\" + rootName + "\\" + name;
                int playlistId = getIDFromName(v, name1);
                AjouteDebug("ADDeleteGarage playlistId=" + playlistId);
                if ((playlistId == 0) || (playlistId != ug.startingLevelDatabase))
                {
                    AjouteDebug("ADDeleteGarage playlistId not equal to " + ug.startingLevelDatabase);
                }
                else
                {
                    deleteDirectoryTVT(playlistId, 5);
                }
                // rootName is reassigned to the videos head here, and this value is also the one
                // used in the log text at the end.
                rootName = getFullMediaItemName1(v, dD.headMediaId, "");
                rootName = rootName.TrimEnd('\\');
                name1 = "videos\\" + rootName + "\\" + name;
                int mediasId = getIDFromName(v, name1);
                AjouteDebug("ADDeleteGarage mediasId=" + mediasId);
                // The video folder is deleted as type 0 under the same rule: a non-zero id equal
                // to startingLevelVideos.
                if ((mediasId == 0) || (mediasId != ug.startingLevelVideos))
                {
                    AjouteDebug("ADDeleteGarage mediasId not equal to " + ug.startingLevelVideos+" name1="+name1);
                }
                else
                {


                    deleteDirectoryTVT(mediasId, 0);
                }
                List<QuaviZo.sources.ScheduleLevels> mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, ug.startingLevel, 0, "");
                // Exactly one schedule record is required, and a record whose level is 0 is never
                // deleted.
                if ((mysll == null) || (mysll.Count!=1))
                {
                    AjouteDebug("ADDeleteGarage cannot find schedule level=" + ug.startingLevel);
                }
                else
                {

                    QuaviZo.sources.ScheduleLevels slSource = mysll[0];
                    slSource.putArgument();
                    if (slSource.level == 0)
                    {
                        AjouteDebug("ADDeleteGarage cannot delete master level!");
                    }
                    else
                    {
                        // The full schedule level name must contain "<distributor>\<garage>",
                        // ignoring case. Only then are its schedules directory deleted, its
                        // schedule reset, and the level record deleted, in that order.
                        String searchName = name.ToLower();
                        String oldName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, ug.startingLevel);
                        if (!oldName.ToLower().Contains(searchName))
                        {
                            AjouteDebug("ADDeleteGarage oldName="+oldName+" doesn't contains "+rootName+"\\"+name);
                        }
                        else
                        {
                            String s = mediasDir + "\\schedules\\" + oldName;
                            AjouteDebug("ug.startingLevel delete directory " + s);
                            v.myTVTHelper.TVT.deleteDirectory(s,false);
                            
                            resetSchedule(v, ug.startingLevel, 0);
                            v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsDelete(ug.startingLevel);
                        }
                    }
                }
                // The user is deleted even when folder or schedule checks failed, and a type 45
                // log entry records the acting user and the videos-rooted path.
                deleteUser(ug.Compteur, true);
                QuaviZo.sources.logs log = new QuaviZo.sources.logs();
                log.dt = DateTime.Now;
                log.idElt = ug.Compteur;
                log.idUser = v.tvtUser.Compteur;
                log.type = 45;//delete Garage
                log.Param1 = "delete Garage " + rootName + "\\" + name;
                v.myTVTHelper.TVT.tvtEVW.sauveLogs(log, log.idUser);
                return ug;

            }
            catch (Exception e)
            {
                // The exception is logged under the ADCreateDistributor label, and control falls
                // through to return null.
                AjouteDebug("ADCreateDistributor Exception error1:" + e.Message);
            }
            return null;
        }
    }
}
