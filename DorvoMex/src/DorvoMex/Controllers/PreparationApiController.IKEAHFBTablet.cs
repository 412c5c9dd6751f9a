/*
 * Builds a shelf ("Tablettes") setup for one store in three trees: schedule levels, a database
 * media folder tree and a video media folder tree. The single method walks each tree from the top,
 * finding each child by case-insensitive name and creating it when it is absent, so repeated calls
 * reuse the branches that already exist. Only a "Tablettes <name>" schedule level or database
 * folder that already exists counts as a duplicate, and that stops the run. Inputs arrive in
 * tvtParams: command2 is the middle level name, command3 the suffix, var2 the store's database
 * folder id and var3 an optional video store id. The outcome is written back into command1 ("OK"
 * or a text starting with "error"), and the same object is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Net.Http;
using System.Web;
using System.Xml.Serialization;
using DorvoMex;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController 
    {
        /// <summary>
        /// Returns the tvtParams instance it received, so callers read command1 for the outcome
        /// and, on success, var1 and var3 for ids. mySlHead supplies the store name. mySlspe is the
        /// parent schedule level and also the template (paramSL, masterLevel) for every sub-level
        /// created here.
        /// </summary>
        private TVTAwesomiumParams createIKEAHFBTablette(myViewBag v, TVTAwesomiumParams tvtParams, ScheduleLevels mySlHead, ScheduleLevels mySlspe)
        {
            // Every failure path, including exceptions such as a null name reaching ToLower, ends
            // with command1 set to a text starting with "error". Nothing created earlier in the
            // call is removed when a later step fails.
            try
            {

                AjouteDebug("createIKEAHFBTablette scheduleLevelId=" + mySlspe.compteur+  " root="+tvtParams.command2+" name="+tvtParams.command3);
                // root names the middle level in both trees, and name is appended to "Tablettes "
                // and "Multizone Tablette ". For example, root "Zone1" and name "Matelas" give the
                // path Shopping Experience / Zone1 / Tablettes Matelas.
                string root = tvtParams.command2;
                string name = tvtParams.command3;
                ScheduleLevels mySlshoppingExperience = null;
                // With last argument 1, the result is scanned as the children of mySlspe. The loop
                // keeps the first child whose lower-cased name equals "shopping experience".
                List<ScheduleLevels> mySLl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, mySlspe.compteur, 1);
                if (mySLl != null && mySLl.Count > 0)
                {
                    AjouteDebug("createIKEAHFBTablette sll count=" + mySLl.Count);
                    for (int i = 0; i < mySLl.Count; i++)
                    {
                        AjouteDebug("createIKEAHFBTablette sl name=" + mySLl[i].name);
                        if (mySLl[i].name.ToLower() == "Shopping Experience".ToLower())
                        {
                            AjouteDebug("createIKEAHFBTablette trouvé Shopping Experience level");
                            mySlshoppingExperience = mySLl[i];
                            break;
                        }
                    }

                }
                // Not found, so the sub-level is created under mySlspe, copying its paramSL and
                // masterLevel. A returned id of 0 means creation failed.
                if (mySlshoppingExperience == null)
                {
                    AjouteDebug("createIKEAHFBTablette mySlshoppingExperience == null");
                    // il faut créer le niveau avec la copie du modéle du niveau parent
                    int slID8 = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, mySlspe.compteur, "Shopping Experience", mySlspe.paramSL, mySlspe.masterLevel);
                    if (slID8 == 0)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot create Shopping Experience level");
                        tvtParams.command1 = "error cannot create sublevel";
                        return tvtParams;
                    }
                    // With last argument 0, the query must return exactly one entry, the newly
                    // created level itself. Any other count is treated as a failed creation.
                    mySLl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, slID8, 0);
                    if (mySLl == null || mySLl.Count != 1)
                    {
                        AjouteDebug("createIKEAHFBTablette  cannot create Shopping Experience level1");
                        tvtParams.command1 = "error cannot create sublevel1";
                        return tvtParams;
                    }
                    mySlshoppingExperience = mySLl[0];
                }
                mySlshoppingExperience.putArgument(); // Shopping Experience
                ScheduleLevels mySlHFB5 = null;
                // The same find-or-create pattern one level down: the child of Shopping Experience
                // whose name equals root, ignoring case. The template values still come from
                // mySlspe, not from the immediate parent.
                mySLl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, mySlshoppingExperience.compteur, 1);
                if (mySLl != null && mySLl.Count > 0)
                {
                    for (int i = 0; i < mySLl.Count; i++)
                    {
                        if (mySLl[i].name.ToLower() == root.ToLower())
                        {
                            AjouteDebug("createIKEAHFBTablette trouvé Shopping Experience level");
                            mySlHFB5 = mySLl[i];
                            break;
                        }
                    }

                }
                if (mySlHFB5 == null)
                {
                    AjouteDebug("createIKEAHFBTablette mySlHFB5 == null");
                    // il faut créer le niveau avec la copie du modéle du niveau parent
                    int slID8 = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, mySlshoppingExperience.compteur, root, mySlspe.paramSL, mySlspe.masterLevel);
                    if (slID8 == 0)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot create mySlHFB5 level");
                        tvtParams.command1 = "error cannot create sublevel";
                        return tvtParams;
                    }
                    mySLl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, slID8, 0);
                    if (mySLl == null || mySLl.Count != 1)
                    {
                        AjouteDebug("createIKEAHFBTablette  cannot create mySlHFB5 level1");
                        tvtParams.command1 = "error cannot create sublevel1";
                        return tvtParams;
                    }
                    mySlHFB5 = mySLl[0];
                }
                mySlHFB5.putArgument();

                // root level
                ScheduleLevels mySlTabletteMatelas = null;
                mySLl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, mySlHFB5.compteur, 1);
                if (mySLl != null && mySLl.Count > 0)
                {
                    for (int i = 0; i < mySLl.Count; i++)
                    {
                        // Unlike the two levels above, an existing "Tablettes <name>" level is not
                        // reused: finding it ends the call with "error solution déjà créée".
                        // Shopping Experience and root levels created earlier in this same call
                        // remain in place.
                        if (mySLl[i].name.ToLower() == ("Tablettes " + name).ToLower())
                        {
                            AjouteDebug("createIKEAHFBTablette trouvé Tablettes Matelas level");
                            mySlTabletteMatelas = mySLl[i];
                            tvtParams.command1 = "error solution déjà créée";
                            return tvtParams;
                        }
                    }
                }
                if (mySlTabletteMatelas == null)
                {
                    AjouteDebug("createIKEAHFBTablette mySlTabletteMatelas  == null");
                    // il faut créer le niveau avec la copie du modéle du niveau parent
                    int slID8 = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, mySlHFB5.compteur, "Tablettes " + name, mySlspe.paramSL, mySlspe.masterLevel);
                    if (slID8 == 0)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot create mySlTabletteMatelas  level");
                        tvtParams.command1 = "error cannot create sublevel";
                        return tvtParams;
                    }
                    mySLl = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, slID8, 0);
                    if (mySLl == null || mySLl.Count != 1)
                    {
                        AjouteDebug("createIKEAHFBTablette  cannot create mySlTabletteMatelas  level1");
                        tvtParams.command1 = "error cannot create sublevel1";
                        return tvtParams;
                    }
                    mySlTabletteMatelas = mySLl[0];
                }
                mySlTabletteMatelas.putArgument(); // mySlTabletteMatelas

                // récupère le namedestore
                int masterLevelDatabase = mySlspe.compteur;
                string myCommon = "";


                // The store name is taken from the head level's name. It is later matched as a
                // substring of video folder names, so it must not be empty.
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    myCommon = mySlHead.name.Substring(5);
                }
                // When the name contains " - ", everything after it is kept, replacing any value
                // from the branch above. For example, "Store - Paris_Nord" gives IndexOf 5, and
                // Substring(8) gives "Paris_Nord".
                int x = mySlHead.name.IndexOf(" - ");
                if (x != -1)
                {
                    myCommon = mySlHead.name.Substring(x + 3);
                }
                // Neither pattern produced any text, so there is no store name to match against
                // and the call stops.
                if (myCommon == "")
                {
                    AjouteDebug("createIKEAHFBTablette cannot find name");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                myCommon = myCommon.ToLower(); // déjà en minuscules sinon
                // Video folder names use '_' where level names use spaces. Both sides are brought
                // to lower case with spaces before the Contains test further down, so "Paris_Nord"
                // becomes "paris nord".
                myCommon = myCommon.Replace('_', ' ');
                AjouteDebug("createIKEAHFBTablette magasin name=" + myCommon);


                // A fixed database item. The call stops with "error" if it or its child list
                // cannot be read, although the build below starts from the store given in var2.
                int mediaItemDatabase = 55461;
                MediaItems headmi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, mediaItemDatabase);
                if (headmi == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find head Database id=" + mediaItemDatabase);
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                List<MediaItems> mil = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, mediaItemDatabase, null);
                if (mil == null || mil.Count == 0)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find mil");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                MediaItems storeMi = null;
                // var2 is the required id of the store's database folder; 0 means the caller gave
                // none.
                if (tvtParams.var2 == 0)
                {
                    AjouteDebug("createIKEAHFBTablette cannot tvtParams.var2=0");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                storeMi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var2);
                if (storeMi == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find storeMi");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                string origName = getFullMediaItemName1(v, tvtParams.var2, "");
                AjouteDebug("createIKEAHFBTablette origName=" + origName);

                MediaItems specificMi = null;
                // Walks the database tree store / Projet_Specifique / Shopping Experience / root.
                // Each child is found by case-insensitive name or created with
                // createMediaItemsDirectory (type argument 5), where an id of 0 means creation
                // failed. A missing or empty child list only leads to creation.
                List<MediaItems> mil2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, storeMi.compteur, null);
                if (mil2 == null || mil2.Count == 0)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find mil2");
                }
                else
                {
                    // get pour trouver le niveau Projet_Specifique
                    for (int i = 0; i < mil2.Count; i++)
                    {
                        if (mil2[i].name.ToLower() == "projet_specifique")
                        {
                            specificMi = mil2[i];
                            break;
                        }
                    }
                }
                if (specificMi == null)
                {
                    AjouteDebug("createIKEAHFBTablette create specificMi");
                    // After creation, the new item is read back by id. A null from that read is
                    // caught by the check that follows.
                    int id = v.myTVTHelper.createMediaItemsDirectory(storeMi.compteur, 5, "Projet_Specifique");
                    if (id == 0)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot create Projet_Specifique");
                        tvtParams.command1 = "error";
                        return tvtParams;
                    }
                    specificMi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                }
                if (specificMi == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find specificMi");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                // mil3 may be null or empty when Projet_Specifique was just created. That case
                // goes straight to creating Shopping Experience.
                List<MediaItems> mil3 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, specificMi.compteur, null);
                MediaItems shoppingExperienceMi = null;
                if (mil3 != null && mil3.Count > 0)
                {
                    for (int i = 0; i < mil3.Count; i++)
                    {
                        if (mil3[i].name.ToLower() == "Shopping Experience".ToLower())
                        {
                            shoppingExperienceMi = mil3[i];
                            break;
                        }
                    }
                }
                if (shoppingExperienceMi == null)
                {
                    int id = v.myTVTHelper.createMediaItemsDirectory(specificMi.compteur, 5, "Shopping Experience");
                    if (id == 0)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot create Shopping Experience");
                        tvtParams.command1 = "error";
                        return tvtParams;
                    }
                    shoppingExperienceMi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                }
                if (shoppingExperienceMi == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find shoppingExperienceMi");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                List<MediaItems> mil3b = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, shoppingExperienceMi.compteur, null);
                MediaItems HFB5Mi = null;
                if (mil3b != null && mil3b.Count > 0)
                {
                    for (int i = 0; i < mil3b.Count; i++)
                    {
                        if (mil3b[i].name.ToLower() == root.ToLower())
                        {
                            HFB5Mi = mil3b[i];
                            break;
                        }
                    }
                }
                if (HFB5Mi == null)
                {
                    int id = v.myTVTHelper.createMediaItemsDirectory(shoppingExperienceMi.compteur, 5, root);
                    if (id == 0)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot create " + root);
                        tvtParams.command1 = "error";
                        return tvtParams;
                    }
                    HFB5Mi = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                }
                if (HFB5Mi == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find " + root);
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                List<MediaItems> mil3c = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, HFB5Mi.compteur, null);
                MediaItems TabletteMi = null;
                if (mil3c != null && mil3c.Count > 0)
                {
                    for (int i = 0; i < mil3c.Count; i++)
                    {
                        if (mil3c[i].name.ToLower() == ("Tablettes " + name).ToLower())
                        {
                            TabletteMi = mil3c[i];
                            break;
                        }
                    }
                }

                // The final "Tablettes <name>" folder must not yet exist in the database tree. If
                // it does, the call stops, and the "Tablettes <name>" schedule level created above
                // stays in place.
                if (TabletteMi != null)
                {
                    AjouteDebug("createIKEAHFBTablette Tablettes " + name + " allready exists");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                // copy
                pasteDirectoryTVT(HFB5Mi.compteur, 529150, 5, "Multizone Tablette " + name, true, false, false);
                AjouteDebug("createIKEAHFBTablette P0bis");
                // get pour trouver le media Multizone Tablette
                List<MediaItems> mil4 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, HFB5Mi.compteur, null);
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        if (mil4[i].name.ToLower() == ("Multizone Tablette " + name).ToLower())
                        {
                            TabletteMi = mil4[i];
                            break;
                        }
                    }
                }
                if (TabletteMi == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find database Multizone Tablette " + name);
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                AjouteDebug("createIKEAHFBTablette A1");
                // Video tree: the user's startingLevelVideos item must exist and have children,
                // otherwise the call stops with "error".
                MediaItems headmiM = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelVideos);
                if (headmiM == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find head Media id=" + v.tvtUser.startingLevelVideos);
                    tvtParams.command1 = "error";
                    return tvtParams;
                }
                List<MediaItems> milM = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser.startingLevelVideos, null);
                // media est en minuscule avec des _ et le niveau de l'entéte a des espaces
                if (milM == null || milM.Count == 0)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find milM");
                    tvtParams.command1 = "error";
                    return tvtParams;
                }

                MediaItems storeMiM = null;
                // A non-zero var3 names the video store folder directly. Otherwise the first child
                // of startingLevelVideos whose normalised name contains myCommon is used:
                // "Paris_Nord_Centre" becomes "paris nord centre", which contains "paris nord".
                // Because this is a substring test, the first of several matching folders wins.
                if (tvtParams.var3 != 0) // specific request
                {
                    storeMiM = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, tvtParams.var3);
                }
                else
                {

                    for (int i = 0; i < milM.Count; i++)
                    {
                        // récupére le magasin à utiliser
                        string nameM = milM[i].name.ToLower();
                        nameM = nameM.Replace('_', ' '); // on passe les media en blancs car le niveau est en blanc
                        string nameCompare = myCommon;
                        AjouteDebug("createIKEAHFBTablette compare " + nameM + " name=" + myCommon + " name2=" + nameCompare);
                        if (nameM.ToLower().Contains(nameCompare))
                        {
                            AjouteDebug("createIKEAHFBTablette found storeM:" + milM[i].name + " id=" + milM[i].Compteur);
                            storeMiM = milM[i];
                            break;
                        }
                    }
                }
                // Problems in the video tree are only logged. A missing store, or a null from
                // testeOuCreeNiveauMediaOuDatabase, skips the deeper levels, but the schedule
                // build and publish below still run.
                if (storeMiM == null)
                {
                    AjouteDebug("createIKEAHFBTablette cannot find storeMiM");
                }
                else
                {

                    // Follows the same path as the database tree: store / Projet_Specifique /
                    // Shopping Experience / root / Tablettes <name>. Each step passes the parent's
                    // compteur, 1 and the child name, and a null at any step stops the descent.
                    MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeMiM.compteur, 1, "Projet_Specifique");
                    if (specificMiM == null)
                    {
                        AjouteDebug("createIKEAHFBTablette cannot find specificMiM");
                    }
                    else
                    {
                        MediaItems shoppingExperienceMiM = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "Shopping Experience");
                        if (shoppingExperienceMiM == null)
                        {
                            AjouteDebug("createIKEAHFBTablette cannot find specificMiM1");
                        }
                        else
                        {

                            MediaItems HFB5MiM = testeOuCreeNiveauMediaOuDatabase(v, shoppingExperienceMiM.compteur, 1, root);
                            if (HFB5MiM == null)
                            {
                                AjouteDebug("createIKEAHFBTablette cannot find specificMiM2");
                            }
                            else
                            {
                                MediaItems TabletteMiM = testeOuCreeNiveauMediaOuDatabase(v, HFB5MiM.compteur, 1, "Tablettes " + name);
                                if (TabletteMiM == null)
                                {
                                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM3");
                                }
                            }
                        }
                    }
                }


                // Runs the chain above a second time with identical arguments; only the function
                // name in the log texts differs.
                if (storeMiM == null)
                {
                    AjouteDebug("createIKEAHFB5Tablette cannot find storeMiM");
                }
                else
                {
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
                            MediaItems HFB5MiM = testeOuCreeNiveauMediaOuDatabase(v, shoppingExperienceMiM.compteur, 1, root);
                            if (HFB5MiM == null)
                            {
                                AjouteDebug("createIKEAHFB5Tablette cannot find specificMiM2");
                            }
                            else
                            {
                                MediaItems TabletteMiM = testeOuCreeNiveauMediaOuDatabase(v, HFB5MiM.compteur, 1, "Tablettes " + name);
                                if (TabletteMiM == null)
                                {
                                    AjouteDebug("createNORVANIXTableauDePresence cannot find specificMiM3");
                                }
                            }
                        }
                    }
                }

                // Final build for the new schedule level, using the copied Multizone item's name
                // and id and the value 1. The level is then published, and command1 becomes "OK"
                // once both calls return without throwing.
                createIKEAHFB5Tablette2(v, mySlTabletteMatelas, TabletteMi.name, TabletteMi.compteur, 1);
                publishSchedule(v, 0, mySlTabletteMatelas.compteur, 0, mySlTabletteMatelas, 0, 1, "");

                // On success, var1 carries the Shopping Experience schedule level id and var2 is
                // cleared. var3 carries the level value of the database Projet_Specifique folder,
                // not its id.
                tvtParams.var1 = mySlshoppingExperience.compteur;
                tvtParams.var2 = 0;
                tvtParams.var3 = specificMi.level;
                tvtParams.command1 = "OK";
                return tvtParams;
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The caller gets the same plain "error"
                // result as for other failures.
                AjouteDebug("createIKEAHFBTablette  Exception error:" + e.Message);
                tvtParams.command1 = "error";
                return tvtParams;
            }
        }
    }
}
