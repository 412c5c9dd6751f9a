/*
 * Sets up the NORVANIX presence board and checkout screens for one store, and holds two diagnostic
 * routines that only write to the debug log. Both create methods follow the same path. They turn
 * the head schedule level's name, or an id passed in the params object, into a store folder. They
 * then find or create media folders below it, copy a template folder when needed, and clone a
 * template schedule level under the specific level and publish it. Outcome is reported only
 * through command1 ("OK" or "error"), and var2 receives the store's database id. A later call
 * given the same params object can then skip the name search. Every method catches its own
 * exceptions and logs them through AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Data.SqlServerCe;
using Newtonsoft.Json;
using System.IO;
using DorvoMex.Models;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using System.Web.Http.WebHost;
using QuaviZo.sources;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using System.Net.Sockets;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Returns the same params object it receives, with command1 set and, on success, var2 set.
        /// mySlHead supplies the store name, and mySlspe is the parent under which the new schedule
        /// level is cloned. It works in two trees: first the media tree under startingLevelVideos,
        /// then the database tree under startingLevelDatabase. Unlike the checkout method, it
        /// refuses to run twice: an existing Tableau_Presence_V2 folder or schedule level returns
        /// "error".
        /// </summary>
        private TELREVEXAwesomiumParams createNORVANIXTableauDePresence(myViewBag v, TELREVEXAwesomiumParams telrevexParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            // Any exception thrown by the lookups, copies or publishing below lands in the catch
            // at the end, which logs it and sets command1 to "error".
            try
            {
                AjouteDebug("createNORVANIXTableauDePresence name=" + mySlHead.name);
                int sourceLevel = 15345; // modele : compteur de ScheduleLevels "modeles norvanix"\tableau presence v2

                ScheduleLevels res = null;


                // The cloned schedule level becomes a child of mySlspe, so that argument must be
                // the store's specific level, not the head level.
                int destParent = mySlspe.compteur;
                string newName = "Tableau_Presence_V2";

                // An empty result means the head name had neither a recognised prefix nor a " - "
                // separator, and the check below stops the method before any database access.
                string name = "";
                // extraire le nom du magasin NORVANIX du nom du niveau head
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    name = mySlHead.name.Substring(5);
                }
                if (mySlHead.name.ToLower().StartsWith("ikeadm_"))
                {
                    name = mySlHead.name.Substring(7);
                }
                // This test runs after the prefix tests, so a " - " separator wins when both
                // apply. Example: a head name "NORVANIX_x - Lyon_Centre" yields "Lyon_Centre",
                // which the normalisation below turns into "lyon centre".
                int nidx = mySlHead.name.IndexOf(" - ");
                if (nidx != -1)
                {
                    name = mySlHead.name.Substring(nidx + 3);
                }
                if (name == "")
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find name");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // Lower-casing and turning underscores into spaces puts the name in the same form
                // as the folder names built in the loops below, so that Contains can compare them.
                name = name.ToLower();
                name = name.Replace('_', ' ');
                AjouteDebug("createNORVANIXTableauDePresence magasin name=" + name);
                // The media root is fetched only to confirm it exists. Its children are listed
                // separately on the next call.
                MediaItems headStoreM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos);
                if (headStoreM == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find head Media id=" + v.telrevexUser.startingLevelVideos);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // The media tree's store folders are the children of the user's starting media
                // level, and an empty list aborts the method.
                List<MediaItems> miStoreM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos, null, "");
                if (miStoreM == null || miStoreM.Count == 0)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find milM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                MediaItems storeM = null;
                // souvent on passe l'id du magasin dans var3
                if (telrevexParams.var3 != 0)
                {
                    storeM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var3);
                }
                else
                {
                    // Matching is by substring, and the first hit in list order wins. A short name
                    // such as "nice" would therefore match any folder whose normalised name
                    // contains it. No alias table is applied on this media side.
                    for (int i = 0; i < miStoreM.Count; i++)
                    {
                        string cmp = miStoreM[i].name.ToLower();
                        cmp = cmp.Replace('_', ' ');
                        string lookup = name;
                        AjouteDebug("createNORVANIXTableauDePresence compare " + cmp + " name=" + name + " name2=" + lookup);
                        if (cmp.ToLower().Contains(lookup))
                        {
                            AjouteDebug("createNORVANIXTableauDePresence found storeM:" + miStoreM[i].name + " id=" + miStoreM[i].Compteur);
                            storeM = miStoreM[i];
                            break;
                        }
                    }
                }
                if (storeM == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find storeMiM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // Builds or finds the chain Projet_Specifique, RH, Tableau de Presence, Photos des
                // collaborateurs under the media store. Each step uses the previous item's
                // compteur as its parent. These items are only null-checked: nothing later in the
                // method reads them. A null at any depth aborts with "error".
                MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeM.compteur, 1, "Projet_Specifique");

                if (specificMiM == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems specificMiM2 = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "RH");

                if (specificMiM2 == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems specificMiM3 = testeOuCreeNiveauMediaOuDatabase(v, specificMiM2.compteur, 1, "Tableau de Presence");

                if (specificMiM3 == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM3");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems specificMiM4 = testeOuCreeNiveauMediaOuDatabase(v, specificMiM3.compteur, 1, "Photos des collaborateurs");

                if (specificMiM4 == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM4");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // From here on the method works in the database tree, whose store folders may be
                // spelled differently from the media tree's folders. That is why the alias table
                // below exists.
                MediaItems headStore = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelDatabase);
                if (headStore == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find head Database id=" + v.telrevexUser.startingLevelDatabase);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                List<MediaItems> mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelDatabase, null, "");
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find mil");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createNORVANIXTableauDePresence name=" + name);

                MediaItems store = null;
                // souvent on passe l'id du magasin dans var2
                if (telrevexParams.var2 != 0)
                {
                    store = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2);
                }
                else
                {
                    // The alias table rewrites a head-level spelling into the spelling used by the
                    // database folders before the substring search. Example: "la valentine"
                    // becomes "marseille", so a folder named "Marseille_..." matches after
                    // normalisation.
                    string lookup = name;
                    if (lookup.ToLower() == "paris nord 2") lookup = "paris nord2";
                    if (lookup.ToLower() == "la valentine") lookup = "marseille";
                    if (lookup.ToLower() == "st quentin fallavier") lookup = "sqf";
                    // The lower-cased literal gives "clermont-ferrand", keeping the hyphen that
                    // the underscore replacement would not produce.
                    if (lookup.ToLower() == "clermont ferrand") lookup = "CLERMONT-FERRAND".ToLower();
                    if (lookup.ToLower() == "st etienne") lookup = "st-etienne";
                    if (lookup.ToLower() == "nice - zone exterieur") lookup = "nice exterieur";
                    if (lookup.ToLower() == "bureau de service") lookup = "bs";
                    for (int i = 0; i < mil.Count; i++)
                    {
                        string cmp = mil[i].name.ToLower();
                        cmp = cmp.Replace('_', ' ');
                        AjouteDebug("createNORVANIXTableauDePresence compare " + lookup + " (original:" + mil[i].name + ") avec " + cmp);
                        if (cmp.ToLower().Contains(lookup))
                        {
                            AjouteDebug("createNORVANIXTableauDePresence found store:" + mil[i].name + " id=" + mil[i].Compteur);
                            store = mil[i];
                            break;
                        }
                    }
                }
                if (store == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find storeMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // An empty store folder stops the method here, so the Projet_Specifique creation
                // below only runs for stores that already have other children.
                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, store.compteur, null, "");
                if (mil2 == null || mil2.Count == 0)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find mil2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                MediaItems specificMi = null;
                // The comparison is an exact, case-insensitive match, unlike the substring search
                // used for stores.
                for (int i = 0; i < mil2.Count; i++)
                {
                    if (mil2[i].name.ToLower() == "projet_specifique")
                    {
                        specificMi = mil2[i];
                        break;
                    }
                }
                // Certains magasin ont un autre nom pour le niveau de specification
                if (specificMi == null)
                {
                    // createMediaItemsDirectory returns the new item's id, with 0 meaning failure.
                    // The item is then read back by that id so specificMi is a full record.
                    int rrsn = v.myTELREVEXHelper.createMediaItemsDirectory(store.compteur, 5, "Projet_Specifique");
                    if (rrsn == 0)
                    {
                        AjouteDebug("createNORVANIXTableauDePresence cannot create Projet_Specifique");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    specificMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, rrsn);
                }
                if (specificMi == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                //  y en a t'il deja un dans le niveau specific
                List<MediaItems> mil3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, specificMi.compteur, null, "");
                MediaItems destfile = null;
                if (mil3 != null && mil3.Count > 0)
                {
                    for (int i = 0; i < mil3.Count; i++)
                    {
                        if (mil3[i].name.ToLower() == "tableau_presence_v2")
                        {
                            destfile = mil3[i];
                            break;
                        }
                    }
                }
                // est ce qu'il y est deja ?
                if (destfile != null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence niveau de database Tableau_Presence_V2 d�j� pr�sent");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createNORVANIXTableauDePresence P0");

                // on ajoute le dossier Tableau_Presence
                MediaItems rmi =null;
                // Copies template folder 459243 into the specific level under the name
                // Tableau_Presence_V2. The call returns nothing that is used here, so the next
                // step re-lists the level to find the copy.
                pasteDirectoryTELREVEX(specificMi.compteur, 459243, 5, "Tableau_Presence_V2", false,false,false);

                AjouteDebug("createNORVANIXTableauDePresence P0bis");


                // on cherche le id du dossier creer tableau_presence_v2
                List<MediaItems> mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, specificMi.compteur, null, "");
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        if (mil4[i].name.ToLower() == "tableau_presence_v2")
                        {
                            rmi = mil4[i];
                            break;
                        }
                    }
                }
                if (rmi == null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence cannot find database Tableau_Presence_V2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                // on cherche le JOB TITLE

                int jobTitleId = 0;
                // jobTitleId stays 0 when the copied folder has no child named "job titles" or
                // "job titles.xml". Zero is still passed on to both table updates.
                List<MediaItems> mil5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, rmi.compteur, null, "");

                if (mil5 != null && mil5.Count > 0)
                {
                    for (int i = 0; i < mil5.Count; i++)
                    {
                        if (mil5[i].name.ToLower() == "job titles" || mil5[i].name.ToLower() == "job titles.xml")
                        {
                            jobTitleId = mil5[i].compteur;
                            break;
                        }
                    }
                }


                // The full media item path of the copied folder serves as the database folder
                // path. Unlike the checkout method, no mediasDir prefix is added before it is
                // handed to the update helper.
                string databaseName = getFullMediaItemName1(v, rmi.compteur, "");
                // ici, le dernier caract�re est un '\' et c'est un probl�me
                string databaseNameLocal = databaseName.TrimEnd('\\');

                AjouteDebug("!!!! createNORVANIXTableauDePresence databaseNameLocal=" + databaseNameLocal);

                // ==== append des lignes dans DescriptionTableau.xml et TVRDJV2.xml ====
                createNORVANIXTableauDePresenceUpdateTableLiee(v, databaseNameLocal, "DescriptionTableau.xml", jobTitleId);
                createNORVANIXTableauDePresenceUpdateTableLiee(v, databaseNameLocal, "TVRDJV2.xml", jobTitleId);

                AjouteDebug("createNORVANIXTableauDePresence P1");

                // on va cloner dans les schedules_levels le niveau TableauPresence
                ScheduleLevels destfile2 = null;
                // The argument 1 lists the children of mySlspe, where an earlier clone would sit.
                List<ScheduleLevels> mil2s = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlspe.compteur, 1, "");

                if (mil2s != null && mil2s.Count > 0)
                {
                    for (int i = 0; i < mil2s.Count; i++)
                    {
                        if (mil2s[i].name.ToLower() == "tableau_presence_v2")
                        {
                            AjouteDebug("createNORVANIXCheckout trouv� tableau_presence_v2 level");
                            destfile2 = mil2s[i];
                            break;
                        }
                    }
                }
                if (destfile2 != null)
                {
                    AjouteDebug("createNORVANIXTableauDePresence schedule Tableau_Presence_V2 allready present");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // sinon on clone la structure

                AjouteDebug("createNORVANIXTableauDePresence P3");
                // The full schedule-level list is the source pool from which pasteScheduleLevel1
                // copies template level sourceLevel under destParent.
                List<ScheduleLevels> slList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);

                if (slList != null && slList.Count > 0)
                {
                    AjouteDebug("createNORVANIXTableauDePresence P4 sourceLevel=" + sourceLevel + " destParent=" + destParent + " newName=" + newName);
                    // slid is the id of the new level. The following query with argument 0 fetches
                    // that level itself, and only the first entry is used.
                    int slid = pasteScheduleLevel1(v, slList, sourceLevel, destParent, newName, true);
                    // un second clone n'a pas besoin d'ajouter le loop !
                    List<ScheduleLevels> destfile3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slid, 0, "");
                    // A missing clone is only logged. Execution falls through to "OK" without
                    // publishing, and the same happens when slList is null or empty.
                    if (destfile3 == null || destfile3.Count == 0)
                    {
                        AjouteDebug("createNORVANIXTableauDePresence cannot find scheduleLevel " + slid);
                    }
                    else
                    {
                        res = destfile3[0];
                        // The order is putArgument on the fetched level, then a last-modified
                        // timestamp of the local time, then publishSchedule with that level.
                        res.putArgument();
                        System.DateTime rightNow = System.DateTime.Now;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(slid, rightNow);
                        publishSchedule(v, 0, slid, 0, res, 0, 1, "", "", "", "");
                    }
                }
                // Stores the database-tree store id so the caller, or a later call given the same
                // params object, can reuse it through var2.
                telrevexParams.var2 = store.compteur;
                telrevexParams.command1 = "OK";

            }
            catch (Exception ex)
            {
                AjouteDebug("createNORVANIXTableauDePresence Exception error:" + ex.Message);
                telrevexParams.command1 = "error";
            }
            return telrevexParams;
        }

        /// <summary>
        /// Installs the CheckoutsV3 setup for one store and returns the params object with command1
        /// and var2 set, the same way as the presence method. It finds or creates
        /// Projet_Specifique, then Signboard_Caisses, then a Caisses-V3 folder copied from a
        /// template. It reuses an existing CheckoutsV3 schedule level or clones one from template
        /// 12570. Last, when both the level and checkout.xml exist, it tags that XML database with
        /// the level's id and full name. Existing items are reused rather than treated as errors.
        /// </summary>
        private TELREVEXAwesomiumParams createNORVANIXCheckout(myViewBag v, TELREVEXAwesomiumParams telrevexParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            // Every failure path sets command1 to "error" and returns early. An exception is
            // caught at the end and has the same effect.
            try
            {
                AjouteDebug("createNORVANIXCheckout name=" + mySlHead.name);
                // modele : compteur de ScheduleLevels "modele caisses"\CheckoutsV3
                int sourceLevel = 12570; // modele checkout


                // The cloned CheckoutsV3 level becomes a child of mySlspe, and mySlspe is also the
                // level searched for an existing clone.
                int destParent = mySlspe.compteur;
                string newName = "CheckoutsV3";

                // Name extraction matches createNORVANIXTableauDePresence, so both methods resolve
                // the same head level to the same store.
                string name = "";
                // extraire le nom du magasin NORVANIX du nom du niveau head
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    name = mySlHead.name.Substring(5);
                }
                if (mySlHead.name.ToLower().StartsWith("ikeadm_"))
                {
                    name = mySlHead.name.Substring(7);
                }
                int nidx = mySlHead.name.IndexOf(" - ");
                if (nidx != -1)
                {
                    name = mySlHead.name.Substring(nidx + 3);
                }
                if (name == "")
                {
                    AjouteDebug("createNORVANIXCheckout cannot find name");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                name = name.ToLower();
                name = name.Replace('_', ' ');
                AjouteDebug("createNORVANIXCheckout magasin name=" + name);
                // Only the database tree is used here. The media tree walked by the presence
                // method is not touched.
                MediaItems headStore = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelDatabase);
                if (headStore == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find head Database id=" + v.telrevexUser.startingLevelDatabase);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                List<MediaItems> mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelDatabase, null, "");
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find mil");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // A non-zero var2, possibly left by createNORVANIXTableauDePresence on the same
                // params object, is used directly as the database store id.
                MediaItems store = null;
                // souvent on passe l'id du magasin dans var2
                if (telrevexParams.var2 != 0)
                {
                    store = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2);
                }
                else
                {
                    // The alias table must stay identical to those in
                    // createNORVANIXTableauDePresence and checkNORVANIXLevels, or the three will
                    // disagree on which store a head level means.
                    string lookup = name;
                    if (lookup.ToLower() == "paris nord 2") lookup = "paris nord2";
                    if (lookup.ToLower() == "la valentine") lookup = "marseille";
                    if (lookup.ToLower() == "st quentin fallavier") lookup = "sqf";
                    if (lookup.ToLower() == "clermont ferrand") lookup = "CLERMONT-FERRAND".ToLower();
                    if (lookup.ToLower() == "st etienne") lookup = "st-etienne";
                    if (lookup.ToLower() == "nice - zone exterieur") lookup = "nice exterieur";
                    if (lookup.ToLower() == "bureau de service") lookup = "bs";

                    // The first store folder whose normalised name contains the aliased lookup is
                    // chosen, so folder order decides between overlapping names.
                    for (int i = 0; i < mil.Count; i++)
                    {
                        string cmp = mil[i].name.ToLower();
                        cmp = cmp.Replace('_', ' ');
                        if (cmp.ToLower().Contains(lookup))
                        {
                            AjouteDebug("createNORVANIXCheckout found store:" + mil[i].name + " id=" + mil[i].Compteur);
                            store = mil[i];
                            break;
                        }
                    }
                }
                // An unknown var2 id or an unmatched name both end here with "error".
                if (store == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find storeMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // An empty store folder aborts before Projet_Specifique could be created, the same
                // as in the presence method.
                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, store.compteur, null, "");
                if (mil2 == null || mil2.Count == 0)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find mil2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                MediaItems specificMi = null;
                for (int i = 0; i < mil2.Count; i++)
                {
                    if (mil2[i].name.ToLower() == "projet_specifique")
                    {
                        specificMi = mil2[i];
                        break;
                    }
                }
                // Certains magasin ont un autre nom pour le niveau de specification
                if (specificMi == null)
                {
                    // Returns the new id, or 0 on failure. The item is read back by id because
                    // later steps need its compteur.
                    int rrsn = v.myTELREVEXHelper.createMediaItemsDirectory(store.compteur, 5, "Projet_Specifique");
                    if (rrsn == 0)
                    {
                        AjouteDebug("createNORVANIXCheckout cannot create Projet_Specifique");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    specificMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, rrsn);
                }
                if (specificMi == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find specificMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // The search for Signboard_Caisses runs only under Projet_Specifique, and a null
                // or empty child list falls through to creating it.
                List<MediaItems> mil3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, specificMi.compteur, null, "");
                MediaItems signboardMi = null;
                if (mil3 != null && mil3.Count > 0)
                {
                    for (int i = 0; i < mil3.Count; i++)
                    {
                        if (mil3[i].name.ToLower() == "signboard_caisses")
                        {
                            signboardMi = mil3[i];
                            break;
                        }
                    }
                }
                // Certains magasins n'ont pas de niveau Signboard_Caisses
                if (signboardMi == null)
                {
                    int rrsn = v.myTELREVEXHelper.createMediaItemsDirectory(specificMi.compteur, 5, "Signboard_Caisses");
                    if (rrsn == 0)
                    {
                        AjouteDebug("createNORVANIXCheckout cannot create Signboard_Caisses");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    signboardMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, rrsn);
                }
                if (signboardMi == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find signboardMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // Caisses-V3 is matched by exact lower-case name, so folders spelled otherwise are
                // not recognised and a new copy is pasted beside them.
                List<MediaItems> mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, signboardMi.compteur, null, "");
                MediaItems caissesMi = null;
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        if (mil4[i].name.ToLower() == "caisses-v3") // CaissesV3
                        {
                            caissesMi = mil4[i];
                            break;
                        }
                    }
                }
                if (caissesMi == null)
                {
                    // on ajoute le dossier Caisses-V3
                    pasteDirectoryTELREVEX(signboardMi.compteur, 425076, 5, "Caisses-V3", false, false,false);
                    List<MediaItems> mil5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, signboardMi.compteur, null, "");
                    if (mil5 != null && mil5.Count > 0)
                    {
                        for (int i = 0; i < mil5.Count; i++)
                        {
                            if (mil5[i].name.ToLower() == "caisses-v3") // CaissesV3
                            {
                                caissesMi = mil5[i];
                                break;
                            }
                        }
                    }
                }
                // Reaching this with caissesMi still null means the folder neither existed nor
                // appeared after the paste.
                if (caissesMi == null)
                {
                    AjouteDebug("createNORVANIXCheckout cannot find caissesMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // checkout.xml is optional here. If it is absent, destfile stays null, the tagging
                // step at the end is skipped, and the method still reports "OK".
                List<MediaItems> mil6 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, caissesMi.compteur, null, "");
                MediaItems destfile = null;
                if (mil6 != null && mil6.Count > 0)
                {
                    for (int i = 0; i < mil6.Count; i++)
                    {
                        if (mil6[i].name.ToLower() == "checkout.xml")
                        {
                            destfile = mil6[i];
                            break;
                        }
                    }
                }
                // on va cloner dans les schedules_levels le niveau CheckoutsV3
                ScheduleLevels destfile2 = null;
                // Existing children of mySlspe are searched for CheckoutsV3. Unlike the presence
                // method, a match is reused rather than reported as an error.
                List<ScheduleLevels> mil7 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlspe.compteur, 1, "");
                if (mil7 != null && mil7.Count > 0)
                {
                    for (int i = 0; i < mil7.Count; i++)
                    {
                        // doit s'appeler "CheckoutsV3"
                        if (mil7[i].name.ToLower() == "checkoutsv3")
                        {
                            AjouteDebug("createNORVANIXCheckout trouv� checkoutsV3 level");
                            destfile2 = mil7[i];
                            break;
                        }
                    }
                }
                // The clone-and-publish sequence below matches the presence method's. If the clone
                // cannot be read back, destfile2 stays null and the XML tagging is skipped.
                if (destfile2 == null)
                {
                    AjouteDebug("createNORVANIXCheckout CheckoutsV3 not found, creating level");
                    List<ScheduleLevels> slList = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);

                    if (slList != null && slList.Count > 0)
                    {
                        int slid = pasteScheduleLevel1(v, slList, sourceLevel, destParent, newName, true);
                        // un second clone n'a pas besoin d'ajouter le loop !
                        List<ScheduleLevels> destfile3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, slid, 0, "");
                        if (destfile3 == null || destfile3.Count == 0)
                        {
                            AjouteDebug("createNORVANIXCheckout cannot find scheduleLevel " + slid);
                        }
                        else
                        {
                            destfile2 = destfile3[0];
                            destfile2.putArgument();
                            System.DateTime rightNow = System.DateTime.Now;
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(slid, rightNow);
                            publishSchedule(v, 0, slid, 0, destfile2, 0, 1, "", "", "", "");
                        }
                    }
                }
                // Tagging needs both the schedule level, whose id and name go into the parameter,
                // and the checkout.xml media item, whose file is rewritten.
                if (destfile2 != null && destfile != null)
                {
                    int databaseMi = destfile.compteur;
                    // Example: if the full name is
                    // "Store\Projet_Specifique\Signboard_Caisses\Caisses-V3\checkout.xml\",
                    // trimming gives a relative path that is appended to mediasDir plus
                    // "\misc\Databases\".
                    string databaseName = getFullMediaItemName1(v, databaseMi, "");
                    databaseName = databaseName.TrimEnd('\\');
                    string databaseNameLocal = mediasDir + "\\misc\\Databases\\" + databaseName;
                    AjouteDebug("createNORVANIXCheckout databaseNameLocal=" + databaseNameLocal);
                    // A missing local file is skipped without logging a failure, and the method
                    // still ends with "OK".
                    if (System.IO.File.Exists(databaseNameLocal))
                    {
                        AjouteDebug("createNORVANIXCheckout database exist");
                        myXML res99 = new myXML();
                        res99 = res99.loadMyXML(databaseNameLocal);
                        // Files that fail to load, or that have fewer than two fields, are left
                        // untouched.
                        if (res99 != null && res99.fields != null && res99.fields.Count >= 2)
                        {
                            string specialTypeParameter = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, destfile2.compteur);
                            // 5 signifie la contegory_id du storeMi
                            res99.specialType = 11;
                            res99.specialTypeParameter = "5," + destfile2.compteur + "," + specialTypeParameter;
                            AjouteDebug("createNORVANIXCheckout res.specialTypeParameter=" + res99.specialTypeParameter);
                            // The tagged XML is saved back over the same file it was loaded from.
                            res99.saveMyXML(databaseNameLocal);
                        }
                    }
                }

                // Records the store's database id in var2 on success, as the presence method does.
                telrevexParams.var2 = store.compteur;
                telrevexParams.command1 = "OK";

            }
            catch (Exception ex)
            {
                AjouteDebug("createNORVANIXCheckout Exception error:" + ex.Message);
                telrevexParams.command1 = "error";
            }
            return telrevexParams;
        }

        // liste les databases TVRDJV2.xml avec leurs nombre de colonnes
        private void listTVRDJV2Databases(myViewBag v)
        {
            // Scans every media item visible to the current user for files named exactly
            // "TVRDJV2.xml", with a case-sensitive comparison. It loads each local copy and logs
            // those with at least two fields, sorted by field count. Nothing is returned or saved,
            // and any exception only ends the scan with a log line.
            try
            {
                AjouteDebug("listTVRDJV2Databases START");
                // This loads the user's whole media item list. The cost grows with the library,
                // not with the number of matching files.
                List<MediaItems> list_mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemsList(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser);
                if (list_mil == null || list_mil.Count == 0)
                {
                    AjouteDebug("listTVRDJV2Databases list_mil is null or empty");
                    return;
                }
                
                AjouteDebug("listTVRDJV2Databases total MediaItems count=" + list_mil.Count);
                
                // Liste pour stocker les résultats: (nomComplet, nombreColonnes, idMediaItem)
                List<Tuple<string, int, int>> databaseInfoList = new List<Tuple<string, int, int>>();
                
                for (int i = 0; i < list_mil.Count; i++)
                {
                    // Recherche des MediaItems nommés "TVRDJV2.xml"
                    if (list_mil[i].name == "TVRDJV2.xml")
                    {
                        int mi = list_mil[i].compteur;
                        string databaseName = getFullMediaItemName1(v, mi, "");
                        databaseName = databaseName.TrimEnd('\\');
                        // The local path is built the same way as for checkout.xml in
                        // createNORVANIXCheckout: mediasDir, then "\misc\Databases\", then the
                        // relative name.
                        string databaseNameLocal = mediasDir + "\\misc\\Databases\\" + databaseName;
                        
                        AjouteDebug("listTVRDJV2Databases found TVRDJV2.xml id=" + mi + " databaseNameLocal=" + databaseNameLocal);
                        
                        if (System.IO.File.Exists(databaseNameLocal))
                        {
                            AjouteDebug("listTVRDJV2Databases database file exists");
                            myXML res = new myXML();
                            res = res.loadMyXML(databaseNameLocal);
                            
                            // A file that loads but has fewer than two fields is logged and left
                            // out, so the sorted list only contains databases with two or more
                            // columns.
                            if (res != null && res.fields != null && res.fields.Count >= 2)
                            {
                                int columnCount = res.fields.Count;
                                AjouteDebug("listTVRDJV2Databases columnCount=" + columnCount + " fullPath=" + databaseName);
                                
                                // Stocker: nom complet, nombre de colonnes, id du MediaItem
                                databaseInfoList.Add(new Tuple<string, int, int>(databaseName, columnCount, mi));
                            }
                            else
                            {
                                AjouteDebug("listTVRDJV2Databases res is null or fields count < 2");
                            }
                        }
                        else
                        {
                            AjouteDebug("listTVRDJV2Databases database file NOT exists: " + databaseNameLocal);
                        }
                    }
                }
                
                AjouteDebug("listTVRDJV2Databases found " + databaseInfoList.Count + " TVRDJV2.xml databases");
                
                // Trier par nombre de colonnes
                databaseInfoList.Sort((a, b) => 
                {
                    int compare = a.Item2.CompareTo(b.Item2);
                    if (compare == 0)
                    {
                        // Si même nombre de colonnes, trier par nom
                        compare = a.Item1.CompareTo(b.Item1);
                    }
                    return compare;
                });
                
                // Afficher la liste triée
                AjouteDebug("listTVRDJV2Databases === LISTE TRIEE PAR NOMBRE DE COLONNES ===");
                // Each line logs the position, column count, media id and path. The position
                // refers only to this sorted list.
                for (int i = 0; i < databaseInfoList.Count; i++)
                {
                    AjouteDebug("listTVRDJV2Databases [" + i + "] columns=" + databaseInfoList[i].Item2 + 
                               " id=" + databaseInfoList[i].Item3 + 
                               " path=" + databaseInfoList[i].Item1);
                }
                AjouteDebug("listTVRDJV2Databases === FIN DE LA LISTE ===");
                AjouteDebug("listTVRDJV2Databases END");
            }
            catch (Exception ex)
            {
                AjouteDebug("listTVRDJV2Databases Exception error:" + ex.Message);
            }
        }

        // Fonction pour lister les niveaux NORVANIX, leurs codes magasins et contenu
        private void checkNORVANIXLevels(myViewBag v)
        {
            // For each child of NORVANIX schedule level 7823, extracts a store name the way the
            // create methods do. It looks for a playlist, using the alias table, and a media
            // entry, using the plain name, among the children of two fixed media levels. Results
            // are collected as semicolon-separated lines and written to the debug log at the end.
            try
            {
                int norvanixScheduleLevel = 7823;
                List<ScheduleLevels> mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, norvanixScheduleLevel, 1, "");
                // Both media lists are loaded once, before the loop, and read for every store.
                // Neither is null-checked, so a null list makes the first store that reaches a
                // search throw into the catch block.
                int vx2MediaMil = 55459;
                List<MediaItems> medias_vx2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, vx2MediaMil, null, "");
                int playListMil = 55461;
                List<MediaItems> medias_playlist = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, playListMil, null, "");
                string res = "Magasin;Media;Playlist";
                if (mil != null && mil.Count > 0)
                {
                    for (int i = 0; i < mil.Count; i++)
                    {
                        // saute les levels preceds par un _ ou 000
                        if (!mil[i].name.ToLower().StartsWith("_") && !mil[i].name.ToLower().StartsWith("000"))
                        {
                            MediaItems playListM = null;
                            string playList = "";
                            MediaItems mediaM = null;
                            string media = "";

                            string name = mil[i].name;
                            // extraire le nom du magasin NORVANIX du nom du niveau head
                            string name3 = "";
                            if (name.ToLower().StartsWith("norvanix_"))
                            {
                                name3 = name.Substring(5);
                            }
                            if (name.ToLower().StartsWith("ikeadm_"))
                            {
                                name3 = name.Substring(7);
                            }
                            int nidx = name.IndexOf(" - ");
                            if (nidx != -1)
                            {
                                name3 = name.Substring(nidx + 3);
                            }
                            // When no prefix or separator is found, the raw level name becomes
                            // name3 and no search is made, so that row has empty media and
                            // playlist columns.
                            if (name3 == "")
                            {
                                name3 = name;
                            }
                            else
                            {
                                name3 = name3.ToLower();
                                name3 = name3.Replace('_', ' ');
                                AjouteDebug("checkNORVANIXLevels magasin name=" + name3);
                                // The alias table is applied only to the playlist search, so
                                // playlist names follow the database folders' spelling.
                                string lookup = name3;
                                // on cherche la playlist associ�e au magasins
                                if (lookup.ToLower() == "paris nord 2") lookup = "paris nord2";
                                if (lookup.ToLower() == "la valentine") lookup = "marseille";
                                if (lookup.ToLower() == "st quentin fallavier") lookup = "sqf";
                                if (lookup.ToLower() == "clermont ferrand") lookup = "CLERMONT-FERRAND".ToLower();
                                if (lookup.ToLower() == "st etienne") lookup = "st-etienne";
                                if (lookup.ToLower() == "nice - zone exterieur") lookup = "nice exterieur";
                                if (lookup.ToLower() == "bureau de service") lookup = "bs";
                                for (int j = 0; j < medias_playlist.Count; j++)
                                {
                                    string cmp = medias_playlist[j].name.ToLower();
                                    cmp = cmp.Replace('_', ' ');
                                    if (cmp.ToLower().Contains(lookup))
                                    {
                                        playListM = medias_playlist[j];
                                        playList = playListM.name;
                                        break;
                                    }
                                }
                                AjouteDebug("checkNORVANIXLevels P1");
                                // The media search resets lookup to the unaliased name, so media
                                // entries must contain the store name as written in the head
                                // level. Example: "la valentine" is searched as is here, but as
                                // "marseille" for the playlist.
                                lookup = name3;
                                for (int j = 0; j < medias_vx2.Count; j++)
                                {
                                    string cmp = medias_vx2[j].name.ToLower();
                                    cmp = cmp.Replace('_', ' ');
                                    if (cmp.ToLower().Contains(lookup))
                                    {
                                        mediaM = medias_vx2[j];
                                        media = mediaM.name;
                                        break;
                                    }
                                }
                                AjouteDebug("checkNORVANIXLevels P2");
                                // A store missing either match is still written to the output row.
                                // The log lines just before it say which lookup failed.
                                if (playList != "" && media != "")
                                {
                                    AjouteDebug("checkNORVANIXLevels found playlist " + playList + " and media " + media + " for magasin " + name3);
                                }
                                else
                                {
                                    if (playList == "") {
                                        AjouteDebug("checkNORVANIXLevels cannot find playlist for magasin " + name3);
                                    }
                                    if (media == "") {
                                        AjouteDebug("checkNORVANIXLevels cannot find media for magasin " + name3);
                                    }
                                }
                            }
                            // Each row holds the original level name, the extracted name, the
                            // media name and the playlist name, followed by a newline.
                            res += name + ";" + name3 + ";" + media + ";" + playList + "\n";
                        }
                    }

                }
                // The whole table is written as one debug entry. Nothing is returned or saved.
                AjouteDebug("checkNORVANIXLevels result:\n" + res);
            }
            catch (Exception ex)
            {
                AjouteDebug("checkNORVANIXLevels Exception error:" + ex.Message);
            }
        }
    }
}
