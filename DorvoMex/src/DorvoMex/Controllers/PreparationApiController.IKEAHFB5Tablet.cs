/*
 * Builds a three-deep chain of schedule levels under mySlspe ("Shopping Experience", then "HFB05",
 * then "Tablettes Matelas"), finding each child by case-insensitive name or creating it. It then
 * builds the same folder chain under a store media folder and under a matching store in the user's
 * video tree. A template directory is pasted into the HFB05 media folder, and each item of the
 * pasted folder is passed to createIKEAHFB5Tablette2 with the new "Tablettes Matelas" level before
 * that level is published. The steps must run in this order because each lookup uses the compteur
 * of the level or folder found or created just before it. Results go back through telrevexParams:
 * command1 carries the outcome, and var1 to var3 are rewritten only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;
using System.Diagnostics.Eventing.Reader;
using Point = System.Drawing.Point;
using DorvoMex.Providers;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {


        /// <summary>
        /// Sets up the "Tablettes Matelas" display programme under the "Shopping Experience" &gt;
        /// "HFB05" schedule levels of the level mySlspe, and the matching media folder chain under
        /// the store folder whose id is in telrevexParams.var2. The result is only reported in
        /// telrevexParams.command1: "OK" on success, otherwise a text starting with "error";
        /// exceptions are caught and never rethrown.
        /// </summary>
        private TELREVEXAwesomiumParams createIKEAHFB5Tablette(myViewBag v, TELREVEXAwesomiumParams telrevexParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            // Everything sits inside this try, so an exception from any data call ends in command1
            // = "error". Levels and folders made before the failure stay in place.
            try
            {
                AjouteDebug("createIKEAHFB5Tablette scheduleLevelId=" + mySlspe.compteur);
                ScheduleLevels mySlshoppingExperience = null;
                // With 1 as the fourth argument, the result is scanned as the children of mySlspe.
                // With 0 (used after each create), the code expects exactly one row, the level
                // itself.
                List<ScheduleLevels> sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlspe.compteur, 1, "");
                if ((sll != null) && (sll.Count > 0))
                {
                    AjouteDebug("createIKEAHFB5Tablette sll count=" + sll.Count);
                    for (int i=0; i<sll.Count; i++)
                    {
                        AjouteDebug("createIKEAHFB5Tablette sl name=" + sll[i].name);
                        // Both sides are lowercased, so "SHOPPING EXPERIENCE" also matches, and
                        // the first match in list order wins if there are duplicates. A child with
                        // a null name throws here and ends in the catch block.
                        if (sll[i].name.ToLower() == "Shopping Experience".ToLower())
                        {
                            AjouteDebug("createIKEAHFB5Tablette trouvé Shopping Experience level");
                            mySlshoppingExperience = sll[i];
                            break;
                        }
                    }
                }
                if (mySlshoppingExperience == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette mySlshoppingExperience == null");
                    // The new level takes paramSL and masterLevel from mySlspe. An id of 0 means
                    // the create failed and stops the run before anything else is built.
                    int newScheduleLevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlspe.compteur, "Shopping Experience", mySlspe.paramSL, mySlspe.masterLevel);
                    if (newScheduleLevelId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create Shopping Experience level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }

                    // The new id is read back to get a full ScheduleLevels object. Any count other
                    // than one is treated as a failed create.
                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, newScheduleLevelId, 0, "");
                    if ((sll == null) || (sll.Count != 1))
                    {
                        AjouteDebug("createIKEAHFB5Tablette  cannot create Shopping Experience level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlshoppingExperience = sll[0];
                }
                // putArgument runs on every level of the chain, whether it was found or newly
                // created, before its compteur is used as the next parent.
                mySlshoppingExperience.putArgument();

                ScheduleLevels mySlHFB5 = null;
                // Same find-or-create step one level down, with the "Shopping Experience" level as
                // the parent.
                sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlshoppingExperience.compteur, 1, "");
                if ((sll != null) && (sll.Count > 0))
                {
                    for (int i = 0; i < sll.Count; i++)
                    {
                        if (sll[i].name.ToLower() == "HFB05".ToLower())
                        {
                            AjouteDebug("createIKEAHFB5Tablette trouvé Shopping Experience level");
                            mySlHFB5 = sll[i];
                            break;

                        }
                    }
                }
                if (mySlHFB5 == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette mySlHFB5 == null");
                    // The HFB05 level also copies paramSL and masterLevel from mySlspe, not from
                    // its direct parent.
                    int newScheduleLevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlshoppingExperience.compteur, "HFB05", mySlspe.paramSL, mySlspe.masterLevel);
                    if (newScheduleLevelId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create mySlHFB5 level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }

                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, newScheduleLevelId, 0, "");
                    if ((sll == null) || (sll.Count != 1))
                    {
                        AjouteDebug("createIKEAHFB5Tablette  cannot create mySlHFB5 level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlHFB5 = sll[0];
                }
                mySlHFB5.putArgument();

                ScheduleLevels mySlTabletteMatelas = null;
                sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlHFB5.compteur, 1, "");
                if ((sll != null) && (sll.Count > 0))
                {
                    for (int i = 0; i < sll.Count; i++)
                    {
                        // Unlike the two upper levels, an existing "Tablettes Matelas" child stops
                        // the run with "error solution déjà créée". Any upper levels created
                        // earlier in this call remain.
                        if (sll[i].name.ToLower() == "Tablettes Matelas".ToLower())
                        {
                            AjouteDebug("createIKEAHFB5Tablette trouvé Tablettes Matelas level");
                            mySlTabletteMatelas = sll[i];
                            telrevexParams.command1 = "error solution déjà créée";
                            return telrevexParams;

                        }
                    }
                }
                if (mySlTabletteMatelas == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette mySlTabletteMatelas  == null");
                    // The "Tablettes Matelas" level is created under HFB05 with the same paramSL
                    // and masterLevel as the levels above it. The later per-item calls and the
                    // publish step target this level.
                    int newScheduleLevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlHFB5.compteur, "Tablettes Matelas", mySlspe.paramSL, mySlspe.masterLevel);
                    if (newScheduleLevelId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create mySlTabletteMatelas  level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;
                    }

                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, newScheduleLevelId, 0, "");
                    if ((sll == null) || (sll.Count != 1))
                    {
                        AjouteDebug("createIKEAHFB5Tablette  cannot create mySlTabletteMatelas  level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlTabletteMatelas = sll[0];
                }
                mySlTabletteMatelas.putArgument();

                int envDiffusionId = mySlspe.compteur;
                string storeName = "";
                // A head name starting with "norvanix_" gives the text after its fifth character;
                // a " - " separator anywhere in the name then overrides this with the text after
                // it. For example "XX - Lyon_Nord" gives "lyon nord" after lowering and replacing
                // underscores.
                if (mySlHead.name.ToLower().StartsWith("norvanix_")) {
                    storeName = mySlHead.name.Substring(5);
                }
                // IndexOf is case-sensitive and takes the first separator, so "A - B - C" gives "B
                // - C". The offset pos + 3 skips the three-character " - ".
                int pos = mySlHead.name.IndexOf(" - ");
                if (pos != -1)
                {
                    storeName = mySlHead.name.Substring(pos + 3);
                }
                // The name stays empty when neither rule applies, or when the head name ends right
                // after the separator, as in "Store - ". That case stops the run with a plain
                // "error".
                if (storeName == "")
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find name");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // Lowercasing and turning underscores into spaces put storeName in the same form
                // as the video folder names it is compared with later.
                storeName = storeName.ToLower();
                storeName = storeName.Replace('_', ' ');
                AjouteDebug("createIKEAHFB5Tablette magasin name=" + storeName);
                
                // This fixed media item must exist and have at least one child, otherwise the run
                // stops with "error" before any media folder is created.
                int databaseMiId = 55461;
                MediaItems databaseMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseMiId);
                if (databaseMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find head Database id=" + databaseMiId);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                List<MediaItems> milH = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseMiId, null, "", false, "", false);
                if ((milH == null) || (milH.Count == 0))
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find mil");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems storeMi = null;
                // var2 carries the id of the store media folder, and zero is rejected before any
                // lookup is made.
                if (telrevexParams.var2 == 0)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot telrevexParams.var2=0");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                storeMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2);
                if (storeMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find storeMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                string origName = getFullMediaItemName1(v, telrevexParams.var2, "");
                AjouteDebug("createIKEAHFB5Tablette origName=" + origName);

                MediaItems specificMi = null;
                List<MediaItems> mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, storeMi.compteur, null, "", false, "", false);
                if ((mil == null) || (mil.Count == 0))
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find mil2");
                }
                else
                {
                    for (int i = 0; i < mil.Count; i++)
                    {
                        // The name is compared with a lowercase literal, and the folder is created
                        // below with the mixed-case name "Projet_Specifique". A later run
                        // therefore finds it instead of creating a second one.
                        if (mil[i].name.ToLower() == "projet_specifique")
                        {
                            specificMi = mil[i];
                            break;
                        }
                    }
                }
                if (specificMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette create specificMi");
                    // createMediaItemsDirectory returns the new folder id, or 0 on failure. The
                    // new folder is then read back by id.
                    int miId = v.myTELREVEXHelper.createMediaItemsDirectory(storeMi.compteur, 5, "Projet_Specifique", false);
                    if (miId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create Projet_Specifique");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    specificMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miId);

                }
                // This check also catches a read-back that returns null right after a successful
                // create.
                if (specificMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find specificMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // Same find-or-create pattern for the "Shopping Experience" media folder under
                // Projet_Specifique.
                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, specificMi.compteur, null, "", false, "", false);
                MediaItems shoppingExperienceMi = null;
                if ((mil2 != null) && (mil2.Count > 0))
                {
                    for (int i = 0; i < mil2.Count; i++)
                    {
                        if (mil2[i].name.ToLower() == "Shopping Experience".ToLower())
                        {
                            shoppingExperienceMi = mil2[i];
                            break;
                        }
                    }
                }
                if (shoppingExperienceMi == null)
                {
                    // Created with the same arguments as the Projet_Specifique folder, with
                    // specificMi as the parent.
                    int miId = v.myTELREVEXHelper.createMediaItemsDirectory(specificMi.compteur, 5, "Shopping Experience", false);
                    if (miId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create Shopping Experience");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    shoppingExperienceMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miId);

                }
                if (shoppingExperienceMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find shoppingExperienceMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                // The HFB05 media folder is looked up under the "Shopping Experience" folder just
                // found or created.
                List<MediaItems> mil3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, shoppingExperienceMi.compteur, null, "", false, "", false);
                MediaItems HFB05Mi = null;
                if ((mil3 != null) && (mil3.Count > 0))
                {
                    for (int i = 0; i < mil3.Count; i++)
                    {
                        if (mil3[i].name.ToLower() == "HFB05".ToLower())
                        {
                            HFB05Mi = mil3[i];
                            break;
                        }
                    }
                }
                if (HFB05Mi == null)
                {
                    int miId = v.myTELREVEXHelper.createMediaItemsDirectory(shoppingExperienceMi.compteur, 5, "HFB05", false);
                    if (miId == 0)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot create HFB05");
                        telrevexParams.command1 = "error";
                        return telrevexParams;
                    }
                    HFB05Mi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, miId);

                }
                if (HFB05Mi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find HFB05");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }


                // The children of HFB05 are scanned so an earlier run can be detected before the
                // template is pasted.
                List<MediaItems> mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, HFB05Mi.compteur, null, "", false, "", false);
                MediaItems tabletteMatelasMi = null;
                if ((mil4 != null) && (mil4.Count > 0))
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        if (mil4[i].name.ToLower() == "Tablettes Matelas".ToLower())
                        {
                            tabletteMatelasMi = mil4[i];
                            break;
                        }
                    }
                }
                // An existing "Tablettes Matelas" media folder stops the run with plain "error".
                // Schedule levels created earlier in this call are kept.
                if (tabletteMatelasMi != null)
                {
                    AjouteDebug("createIKEAHFB5Tablette Tablettes Matelas allready exists");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // Copies the template directory with this fixed id into HFB05Mi, giving it the
                // name "Multizone Tablette HFB05". No result is checked here, so success is
                // confirmed by the name search that follows.
                pasteDirectoryTELREVEX(HFB05Mi.compteur, 480113, 5, "Multizone Tablette HFB05", true, false, false);


                AjouteDebug("createIKEAHFB5Tablette P0bis");
                List<MediaItems> mil5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, HFB05Mi.compteur, null, "", false, "", false);
                if ((mil5 != null) && (mil5.Count > 0))
                {
                    for (int i = 0; i < mil5.Count; i++)
                    {
                        if (mil5[i].name.ToLower() == "Multizone Tablette HFB05".ToLower())
                        {
                            // From here on, tabletteMatelasMi points to the pasted "Multizone
                            // Tablette HFB05" folder, and its children drive the per-item loop
                            // further down.
                            tabletteMatelasMi = mil5[i];
                            break;

                        }
                    }
                }
                if (tabletteMatelasMi == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find database Multizone Tablette HFB05");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createIKEAHFB5Tablette A1");
                // The user's startingLevelVideos is the root of the video tree. It must exist and
                // have children, or the run stops with "error".
                MediaItems milVH = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos);
                if (milVH == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find head Media id=" + v.telrevexUser.startingLevelVideos);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                List<MediaItems> milM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos, null, "", false, "", false);
                if ((milM == null) || (milM.Count == 0))
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find milM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                MediaItems storeMiM = null;
                // A nonzero var3 picks the video store folder directly by id. Otherwise the first
                // child whose normalized name contains storeName is used.
                if (telrevexParams.var3 != 0)
                {
                    storeMiM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var3);
                }
                else
                {
                    for (int i = 0; i < milM.Count; i++)
                    {
                        String str = milM[i].name.ToLower();
                        str = str.Replace('_', ' ');
                        String str2 = storeName;
                        AjouteDebug("createIKEAHFB5Tablette compare " + str + " name=" + storeName + " name2=" + str2);
                        // str is already lowercased, so this is a plain substring test. For
                        // example, "Store_Lyon_Nord_01" becomes "store lyon nord 01", which
                        // contains "lyon nord". A short store name contained in several folder
                        // names matches the earliest one in list order.
                        if (str.ToLower().Contains(str2) == true)
                        {
                            AjouteDebug("createIKEAHFB5Tablette found storeM:" + milM[i].name + " id=" + milM[i].Compteur);
                            storeMiM = milM[i];
                            break;
                        }
                    }
                }
                // A missing video store folder is only logged. The run still goes on to the
                // per-item loop and the publish step.
                if (storeMiM == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find storeMiM");
                }
                else
                {
                    // Each testeOuCreeNiveauMediaOuDatabase result becomes the parent of the next
                    // call, and a null result skips every deeper level. The chain is
                    // Projet_Specifique, Shopping Experience, HFB05, Tablettes Matelas.
                    MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeMiM.compteur, 1, "Projet_Specifique");
                    if (specificMiM == null)
                    {
                        AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM");
                    }
                    else
                    {
                        MediaItems shoppingExperienceMiM = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "Shopping Experience");
                        if (shoppingExperienceMiM == null)
                        {
                            AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM1");
                        }
                        else
                        {
                            MediaItems hfb05Mi = testeOuCreeNiveauMediaOuDatabase(v, shoppingExperienceMiM.compteur, 1, "HFB05");
                            if (hfb05Mi == null)
                            {
                                AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM2");
                            }
                            else
                            {
                                MediaItems tabletteMatelasMi2 = testeOuCreeNiveauMediaOuDatabase(v, hfb05Mi.compteur, 1, "Tablettes Matelas");
                                if (tabletteMatelasMi2 == null)
                                {
                                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM3");
                                }
                            }
                        }
                    }

                }

                // Each child of the pasted folder is passed by name and compteur to
                // createIKEAHFB5Tablette2, together with the new "Tablettes Matelas" level. An
                // empty folder makes no calls, but the publish step still runs.
                List<MediaItems> mil6 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, tabletteMatelasMi.compteur, null, "", false, "", false);
                if ((mil6 != null) && (mil6.Count > 0))
                {
                    for (int i = 0; i < mil6.Count; i++)
                    {
                        createIKEAHFB5Tablette2(v, mySlTabletteMatelas, mil6[i].name, mil6[i].compteur, 0);

                    }
                }

                // Publishing happens only after every pasted item has gone through
                // createIKEAHFB5Tablette2 for this level.
                publishSchedule(v, 0, mySlTabletteMatelas.compteur, 0, mySlTabletteMatelas, 0, 1, "", "", "", "");


                // On success, var1 returns the "Shopping Experience" schedule level id. var2,
                // which held the store folder id on input, is reset to 0. var3, which may have
                // held the video store id, is replaced with specificMi.level.
                telrevexParams.var1 = mySlshoppingExperience.compteur;
                telrevexParams.var2 = 0;
                telrevexParams.var3 = specificMi.level;
                telrevexParams.command1 = "OK";
                return telrevexParams;
            }
            catch (Exception e)
            {
                // The exception message is logged. Because var1 to var3 are only rewritten on the
                // success path, they keep their input values here.
                AjouteDebug("createIKEAHFB5Tablette  Exception error:" + e.Message);
                telrevexParams.command1 = "error";
            }
            // Reached only after the catch block, since every other path inside the try returns
            // earlier.
            return telrevexParams;
        }

    }
}
