/*
 * Provisions a kiosk ("borne") for one store by copying model folders and recording where the
 * results live. It mirrors one model into the store's database tree and another into its media
 * tree, and adds a schedule level named after the kiosk under a "Borne_V2" level. From a model
 * configuration file it writes a parameters file for the new media folder, and for vertical kiosks
 * a device-parameters file. It then builds and publishes a schedule whose parameters point at the
 * two copied masterdb.xml entries. Each level is looked up by case-insensitive name before it is
 * created or pasted, so a repeat run reuses what already exists. The outcome is reported through
 * the caller's own parameter object rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.SessionState;
using System.Web.Http;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Newtonsoft.Json;
using System.Net.Http.Formatting;
using Google.Apis.Drive.v2;

using Google.Apis.Auth.OAuth2.Requests;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Util;

using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint.Client;
using System.Runtime.Caching;

using System.IdentityModel.Tokens.Jwt;
using Microsoft.IdentityModel.Tokens;

using DorvoMex.Models;
using System.Security.Claims;


using System.DirectoryServices;


using QuaviZo.sources;

namespace DorvoMex.Controllers

{  
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Base directory for the LegalParameters files read and written below; it is static, so
        /// every controller instance and request shares one value.
        /// </summary>
        static private string mediasDir = "";
      
        /// <summary>
        /// Builds or reuses every level a kiosk needs and returns the same telrevexParams object it
        /// was given. command1 carries the status: "OK" on success, or a string beginning with
        /// "error" (plain "error", "error: &lt;message&gt;" or "error cannot create sublevel…"), so
        /// callers should test the prefix. On success var1, var2 and var3 are replaced with the
        /// kiosk schedule level id and two media levels. On failure only command1 changes, apart
        /// from any levels, pastes or files already made before the failing step.
        /// </summary>
        private TELREVEXAwesomiumParams createNORVANIXBorne(myViewBag v, TELREVEXAwesomiumParams telrevexParams,ScheduleLevels mySlHead,ScheduleLevels mySlspe)
        {
            // Any exception thrown below, including one from a null name or list item, is caught
            // at the end and turned into command1 = "error".
            try
            {
                string nameBorne = telrevexParams.command1;
                // The kiosk name comes from command1 in the form "borne: <name>", with the prefix
                // matched case-insensitively. The 7-character prefix is then cut off, so "Borne:
                // Borne Vierge" yields "Borne Vierge".
                if (!nameBorne.ToLower().StartsWith("borne: ")) {
                   AjouteDebug("createNORVANIXBorne nameBorne does not start with 'borne ':" + nameBorne);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                nameBorne = nameBorne.Substring(7);
                AjouteDebug("createNORVANIXBorne scheduleLevelId=" + mySlspe.compteur + " nameBorne=" + nameBorne + " telrevexParams=" + SerializeObject(telrevexParams));

                // First model lookup: the folder that will be pasted into the store's database
                // tree. Later steps depend on it, so a miss ends the method before anything is
                // created.
                MediaItems borneVieneDirMediaItemModele = null;
                // ok on cherche le level MODELE Borne/Borne_V2/<Borne>
                List<MediaItems> mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 496916 , null, "", false, "", false);
                if (mil != null && mil.Count > 0)
                {
                    for (int i = 0; i < mil.Count; i++)
                    {
                        // When var5 is 1 and the requested name is "borne vierge", only the item
                        // named "borne vierge portrait" can match. A plain "borne vierge" item is
                        // not taken in that case, because the else branch is skipped.
                        if ((telrevexParams.var5 == 1) && (nameBorne.ToLower() == "borne vierge"))
                        {
                            AjouteDebug("createNORVANIXBorne ici");
                            if (mil[i].name.ToLower() == "borne vierge portrait")
                            {
                                AjouteDebug("createNORVANIXBorne trouvé borne vierge portrait");
                                borneVieneDirMediaItemModele = mil[i];
                                break;
                            }
                        }
                        else
                        {
                            if (mil[i].name.ToLower() == nameBorne.ToLower())
                            {
                                borneVieneDirMediaItemModele = mil[i];
                                break;
                            }
                        }
                    }
                }
                // Without this model there is nothing to paste later, so the method stops here
                // before creating any schedule level.
                if (borneVieneDirMediaItemModele == null)
                {
                    string msg = "createNORVANIXBorne cannot find " + nameBorne + " dans les playlists niveau MODELES/Borne";
                    AjouteDebug(msg);
                    telrevexParams.command1 = "error: " + msg;
                    return telrevexParams;
                }
                // Second model lookup: the folder pasted into the store's media tree. Its id also
                // names the configuration file loaded later (config_<id>.xml).
                MediaItems specificBorneModele = null;
                mil = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 497065, null, "", false, "", false);
                if (mil != null && mil.Count > 0)
                {
                    for (int i = 0; i < mil.Count; i++)
                    {
                        if (mil[i].name.ToLower() == nameBorne.ToLower())
                        {
                            specificBorneModele = mil[i];
                            break;
                        }
                    }
                }
                // Both models are checked before any level is created, so a missing model leaves
                // the schedule tree untouched.
                if (specificBorneModele == null)
                {
                    string msg = "createNORVANIXBorne cannot find " + nameBorne + " dans les medias niveau MODELES/Bornes/Borne_V2";
                    AjouteDebug(msg);
                    telrevexParams.command1 = "error: " + msg;
                    return telrevexParams;
                }

                // on cree le level dans les medias dans borne_V2
                ScheduleLevels mySlBorne_V2 = null;
                // Looks for an existing "Borne_V2" schedule level among those returned for
                // mySlspe, comparing names case-insensitively.
                var sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlspe.compteur, 1, "");
                if (sll != null && sll.Count > 0)
                {
                    AjouteDebug("createNORVANIXBorne sll count=" + sll.Count);
                    for (int i = 0; i < sll.Count; i++)
                    {
                        AjouteDebug("createNORVANIXBorne sl name=" + sll[i].name);
                        if (sll[i].name.ToLower() == "Borne_V2".ToLower())
                        {
                            AjouteDebug("createNORVANIXBorne trouvé Borne_V2 level");
                            mySlBorne_V2 = sll[i];
                            break;
                        }
                    }
                }
                if (mySlBorne_V2 == null)
                {
                    AjouteDebug("createNORVANIXBorne mySlBorne_V2 == null");
                    // A returned id of 0 is treated as a failed creation. The new level inherits
                    // paramSL and masterLevel from mySlspe.
                    int sublevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlspe.compteur, "Borne_V2", mySlspe.paramSL, mySlspe.masterLevel);
                    if (sublevelId == 0)
                    {
                        AjouteDebug("createNORVANIXBorne cannot create Borne_V2 level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;

                    }
                    // Re-reads the created level by id. Anything other than exactly one entry is
                    // treated as a failure, which guarantees that sll[0] below exists.
                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sublevelId, 0, "");
                    if (sll == null || sll.Count != 1)
                    {
                        AjouteDebug("createNORVANIXBorne  cannot create Borne_V2 level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlBorne_V2 = sll[0];
                }
                // putArgument is called on each schedule level as soon as it is obtained, whether
                // found or newly created, before its fields are used further.
                mySlBorne_V2.putArgument();


                // on cree le level borne dans Borne_V2
                if (nameBorne.ToLower() == "borne vierge")
                {
                    // The blank kiosk is renamed from command3 (when not empty) only at this
                    // point, after both model lookups. The models are therefore chosen under the
                    // original name, while every level created from here on uses the new one.
                    AjouteDebug("createNORVANIXBorne Borne vierge détecté");
                    if (telrevexParams.command3 != "")
                    {
                        nameBorne = telrevexParams.command3;
                        AjouteDebug("createNORVANIXBorne Borne vierge devient " + nameBorne);
                    }
                }
                // Same find-or-create pattern as for Borne_V2, one level deeper: the kiosk level
                // is found or created under Borne_V2 and named after nameBorne.
                ScheduleLevels mySlBorne = null;
                sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, mySlBorne_V2.compteur, 1, "");
                if (sll != null && sll.Count > 0)
                {
                    AjouteDebug("createNORVANIXBorne sll count1=" + sll.Count);
                    for (int i = 0; i < sll.Count; i++)
                    {
                        AjouteDebug("createNORVANIXBorne sl name1=" + sll[i].name);
                        if (sll[i].name.ToLower() == nameBorne.ToLower())
                        {
                            AjouteDebug("createNORVANIXBorne trouvé Borne level");
                            mySlBorne = sll[i];
                            break;
                        }
                    }
                }
                if (mySlBorne == null)
                {
                    AjouteDebug("createNORVANIXBorne mySlBorne == null");
                    // The kiosk level inherits paramSL and masterLevel from the Borne_V2 level,
                    // not from mySlspe.
                    int sublevelId = v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsAddSubLevel(v.myTELREVEXHelper.TELREVEX.myCompanyID, mySlBorne_V2.compteur, nameBorne, mySlBorne_V2.paramSL, mySlBorne_V2.masterLevel);
                    if (sublevelId == 0)
                    {
                        AjouteDebug("createNORVANIXBorne cannot create " + nameBorne + " level");
                        telrevexParams.command1 = "error cannot create sublevel";
                        return telrevexParams;

                    }
                    sll = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, sublevelId, 0, "");
                    if (sll == null || sll.Count != 1)
                    {
                        AjouteDebug("createNORVANIXBorne cannot create Borne_V2 level1");
                        telrevexParams.command1 = "error cannot create sublevel1";
                        return telrevexParams;
                    }
                    mySlBorne = sll[0];
                }
                mySlBorne.putArgument();
               
                // on recupere le magasin
                string magasinFullName = "";
                // Derives a lowercase store name from the head schedule level's name. A name
                // starting with "norvanix_" first gives the text from index 5 onward. If " - "
                // occurs anywhere, the text after it wins instead. Example: "Region - Store_A"
                // gives "Store_A", then "store a" after the lowercasing and '_' replacement below.
                if (mySlHead.name.ToLower().StartsWith("norvanix_"))
                {
                    magasinFullName = mySlHead.name.Substring(5);
                }
                int k = mySlHead.name.IndexOf(" - ");
                if (k != -1)
                    magasinFullName = mySlHead.name.Substring(k + 3);
                // An empty result means neither rule applied, so the store name cannot be derived
                // and the method stops.
                if (magasinFullName == "")
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find name");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                magasinFullName = magasinFullName.ToLower();
                // Underscores become spaces so that this name can be matched against media folder
                // names treated the same way further down.
                magasinFullName = magasinFullName.Replace('_', ' ');
                AjouteDebug("createNORVANIXBorneTablette magasin name=" + magasinFullName);
                 // bornes <MagasinOuRegion>\<MagasinM>
                int databaseDirId = 55461;
                MediaItems headMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseDirId);
                if (headMi == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find head Database id=" + databaseDirId);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                List<MediaItems> mil2 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, databaseDirId, null, "", false, "", false);
                if (mil2 == null || mil2.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find mil");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
             
                // on cherche le level ou on va coller <MagasinOuRegion>\<MagasinM>
                MediaItems storeMi = null;
                // var2 must carry the store's item id in the database tree. Zero is rejected
                // before any lookup is made.
                if (telrevexParams.var2 == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot telrevexParams.var2=0");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                storeMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var2); //id de la succursale
                if (storeMi == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find storeMi");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // The store's full item name is only written to the debug log.
                string origName = getFullMediaItemName1(v, telrevexParams.var2, "");
                AjouteDebug("createNORVANIXBorneTablette origName=" + origName);
                

                // The store item must already have children. An empty store folder stops the
                // method before Projet_Specifique is created.
                List<MediaItems> mil3 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, storeMi.compteur, null, "", false, "", false);
                if (mil3 == null || mil3.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find mil2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // au bon endroit on cree Projet_Specifique
                MediaItems specificMi = testeOuCreeNiveauMediaOuDatabase(v, storeMi.compteur, 5, "Projet_Specifique");
                if (specificMi == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Projet_Specifique");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                AjouteDebug("createNORVANIXBorne specificMi=" + specificMi.compteur);
                MediaItems borneVieneDirMedia = testeOuCreeNiveauMediaOuDatabase(v, specificMi.compteur, 5, "Borne_V2");
                if (borneVieneDirMedia == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Borne_V2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // specificMi is kept: its level number is returned to the caller in var3 on
                // success.
                AjouteDebug("createNORVANIXBorne specificMi=" + borneVieneDirMedia.compteur);

               // on regarde si le niveau existe deja la borne
                MediaItems specificBorneMi = null;
                // An empty Borne_V2 folder is not an error here; it only means the kiosk folder
                // has to be pasted.
                List<MediaItems> mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, borneVieneDirMedia.compteur, null, "", false, "", false);
                if (mil4 == null || mil4.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorne cannot find mil3");
                }
                else
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        
                        if (mil4[i].name.ToLower() == nameBorne.ToLower())
                        {
                            specificBorneMi = mil4[i];
                            break;
                        }
                    }
                }
                // If the kiosk folder already exists, its contents are kept as they are and
                // nothing is pasted again.
                if (specificBorneMi != null)
                {
                    AjouteDebug("createNORVANIXBorne Niveau Borne (" + nameBorne + ") dans les Playlists existe déjà");
                }
                else
                {
                    // Copies the first model under Borne_V2 with the kiosk's name. The return
                    // value is not used; success is judged only by finding the pasted folder when
                    // the folder is listed again.
                    pasteDirectoryTELREVEX(borneVieneDirMedia.compteur, borneVieneDirMediaItemModele.compteur, 5,
                                      nameBorne, true, false, false);
                    mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, borneVieneDirMedia.compteur, null, "", false, "", false);
                    if (mil4 != null && mil4.Count > 0)
                    {
                        for (int i = 0; i < mil4.Count; i++)
                        {

                            if (mil4[i].name.ToLower() == nameBorne.ToLower())
                            {
                                specificBorneMi = mil4[i];
                                break;
                            }
                        }
                    }
                }
                // Reached when the folder neither existed nor appeared after the paste.
                if (specificBorneMi == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot find Playlist " + nameBorne);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                MediaItems dbFondMi = null;
                MediaItems dbVeilleMi = null;
               
                // Scans the kiosk folder for the two playlist children "Playlist_fond" and
                // "Playlist_veille". There is no break, so if a name appears twice the last match
                // is kept.
                mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, specificBorneMi.compteur, null, "", false, "", false);
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                       
                        if (mil4[i].name.ToLower() == "Playlist_fond".ToLower())
                        {
                            dbFondMi = mil4[i];
                        }
                        if (mil4[i].name.ToLower() == "Playlist_veille".ToLower())
                        {
                            dbVeilleMi = mil4[i];
                        }

                    }
                }
                // Both playlists must exist, since the schedule parameters built at the end
                // reference one entry inside each of them.
                if (dbFondMi == null || dbVeilleMi == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find database Borne_V2MiP1L or Borne_V2MiP2L");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // On cherche la database pour le masterdb.xml
                MediaItems dbFondMasterDbMi = null;
                MediaItems dbVeilleMasterDbMi = null;

                mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dbFondMi.compteur, null, "", false, "", false);
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        if (mil4[i].name.ToLower() == "masterdb.xml".ToLower())
                        {
                            dbFondMasterDbMi = mil4[i];
                            break;
                        }
                    }
                }
                mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, dbVeilleMi.compteur, null, "", false, "", false);
                if (mil4 != null && mil4.Count > 0)
                {
                    for (int i = 0; i < mil4.Count; i++)
                    {
                        if (mil4[i].name.ToLower() == "masterdb.xml".ToLower())
                        {
                            dbVeilleMasterDbMi = mil4[i];
                            break;
                        }
                    }
                }


                // If either masterdb.xml is missing, nothing is created in the media tree.
                if (dbFondMasterDbMi == null || dbVeilleMasterDbMi == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find database Borne_V2MiP1LM or Borne_V2MiP2LM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                AjouteDebug("createNORVANIXBorne A1");
                // The media tree starts at the user's startingLevelVideos item, which must exist
                // and have children for the store folder to be found.
                MediaItems headMediaMi = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos);
                if (headMediaMi == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot find head Media id=" + v.telrevexUser.startingLevelVideos);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                List<MediaItems> mil5 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser.startingLevelVideos, null, "", false, "", false);
                if (mil5 == null || mil5.Count == 0)
                {
                    AjouteDebug("createNORVANIXBorne cannot find milM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;                   
                }
                MediaItems storeMiM = null;
                // A non-zero var3 names the store's media folder directly. Otherwise the first
                // child whose name, lowercased and with '_' turned to ' ', contains the derived
                // store name is taken. Example: "Norvanix_Store_A_Paris" becomes "norvanix store a
                // paris", which contains "store a". Because this is a substring test, the first
                // child in list order wins when several contain the name.
                if (telrevexParams.var3 != 0)
                {
                    storeMiM = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, telrevexParams.var3);
                }
                else
                {
                    for (int i = 0; i < mil5.Count; i++)
                    {
                        string vit = mil5[i].name.ToLower();
                        vit = vit.Replace('_', ' ');
                        string tmp = magasinFullName;
                        AjouteDebug("createNORVANIXBorne compare " + vit + " name=" + magasinFullName + " name2=" + tmp);
                        if (vit.ToLower().Contains(tmp))
                        {
                            AjouteDebug("createNORVANIXBorne found storeM:" + mil5[i].name + " id=" + mil5[i].Compteur);
                            storeMiM = mil5[i];
                            break;
                        }
                    }
                }
                // With var3 set, the item returned for that id is used as is, and a missing item
                // also ends here.
                if (storeMiM == null)
                {
                    AjouteDebug("createNORVANIXBorneTablette cannot find storeMiM");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }

                // au bon endroit on cree Projet_Specifique
                MediaItems specificMiM = testeOuCreeNiveauMediaOuDatabase(v, storeMiM.compteur, 1, "Projet_Specifique");
                if (specificMiM == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Media Projet_Specifique");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                MediaItems borneVieneDirMediaM = testeOuCreeNiveauMediaOuDatabase(v, specificMiM.compteur, 1, "Borne_V2");
                if (borneVieneDirMediaM == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot create Media Borne_V2");
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
                // on regarde si le niveau Borne existe deja
                MediaItems specificBorneMiM = null;
                // Looks for an existing kiosk folder in the media tree. An existing one is reused
                // without pasting, as in the database tree.
                mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, borneVieneDirMediaM.compteur, null, "", false, "", false);
                if (mil4 != null && mil4.Count > 0)
                {                  
                    for (int i = 0; i < mil4.Count; i++)
                    {

                        if (mil4[i].name.ToLower() == nameBorne.ToLower())
                        {
                            specificBorneMiM = mil4[i];
                            break;
                        }
                    }
                    
                }
                // The folder is reused as it stands and specificBorneModele is not pasted again.
                if (specificBorneMiM != null)
                {
                    AjouteDebug("createNORVANIXBorne Media level " + nameBorne + " allready exist, do not paste content");                   
                }
                else
                {
                    // on paste le dir Borne
                    pasteDirectoryTELREVEX(borneVieneDirMediaM.compteur, specificBorneModele.compteur, 0,
                                      nameBorne, true, false, false);
                   
                    // On cherche celle qui vient d'etre pastee
                    mil4 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, borneVieneDirMediaM.compteur, null, "", false, "", false);
                    if (mil4 != null && mil4.Count > 0)
                    {
                        for (int i = 0; i < mil4.Count; i++)
                        {

                            if (mil4[i].name.ToLower() == nameBorne.ToLower())
                            {
                                specificBorneMiM = mil4[i];
                                break;
                            }
                        }

                    }

                }
                // Reached when the kiosk folder neither existed nor appeared after pasting
                // specificBorneModele (pasted with kind 0) and listing again.
                if (specificBorneMiM == null)
                {
                    AjouteDebug("createNORVANIXBorne cannot paste " + nameBorne);
                    telrevexParams.command1 = "error";
                    return telrevexParams;
                }
               
              
                // On cree le legalParameters pour le Mirroritem
                var lp = new legalParameters();
                string fn = mediasDir + "\\misc\\LegalParameters\\config_" + specificBorneModele.compteur + ".xml";
                AjouteDebug("getLegalParameters name=" + fn);
                // A missing model configuration file stops the method after all folders have been
                // created but before the schedule is built.
                if (!System.IO.File.Exists(fn))
                {
                    AjouteDebug("createNORVANIXBorne cannot get legalParameters:" + fn);
                    telrevexParams.command1 = "error";
                    return telrevexParams;

                }
                // load returns the object to use, replacing the empty instance created above. A
                // null result is treated as a load failure.
                lp = lp.load(fn);
                if (lp == null)
                {
                    AjouteDebug("createNORVANIXBorne  cannot load " + fn);
                    telrevexParams.command1 = "error";
                    return telrevexParams;

                }
                mySlBorne.putArgument();
                // fullName is recomputed from the kiosk level's id so that scheduleLevelName below
                // holds the full level path.
                mySlBorne.fullName = v.myTELREVEXHelper.getFullScheduleLevelName(v.telrevexUser, mySlBorne.compteur);
                lp.id = specificBorneMiM.compteur;
                lp.scheduleLevelId = mySlBorne.compteur;
                lp.scheduleLevelName = mySlBorne.fullName;
                // The copied parameters point at the kiosk's own schedule level and at the standby
                // playlist's masterdb.xml, not at the background one.
                lp.playlistId = dbVeilleMasterDbMi.compteur;
                lp.playlistName = getFullMediaItemName1(v, dbVeilleMasterDbMi.compteur, "");
                // Trailing backslashes are removed from the full item name before it is stored.
                lp.playlistName = lp.playlistName.TrimEnd('\\');
                fn = mediasDir + "\\misc\\LegalParameters\\config_" + specificBorneMiM.compteur + ".xml";
                // Written on every run, including reruns where all levels already existed, so an
                // earlier copy for this folder is overwritten.
                lp.write(fn);

                mySlBorne.putArgument();
                // on cree le devicesparameters si on est sur une borne verticale
                if (telrevexParams.var5 == 1)
                {
                    var ddp = new TELREVEXDeviceParameters();
                    ddp.levelID = mySlBorne.compteur;
                    ddp.setParam = true;
                    ddp.androidParams = new TELREVEXDeviceParametersForAndroid();
                    ddp.androidParams.screenOrientation = 2;
                    string fpath = "prive\\devicesParameters\\" + mySlBorne.compteur + ".xml";
                    var dps = new TELREVEXDevicesParameters();
                    dps.parameters.Add(ddp);
                    string res1 = v.myTELREVEXHelper.TELREVEX.SerializeObject(dps);
                    // The directories on the relative path are created before the file is saved
                    // into them.
                    creeTousDirectory(fpath);
                    v.myTELREVEXHelper.saveFile(fpath, 0, res1, 1);
                 }
                // A separate parameter object feeds creeSchedule2: var1 is the standby
                // masterdb.xml id, var2 the background masterdb.xml id, var3 the kiosk media
                // folder id, var5 is copied from the request, and command2 is "Borne". The
                // caller's object is left free to carry the result.
                var newTelrevexParams = new TELREVEXAwesomiumParams();
                newTelrevexParams.var1 = dbVeilleMasterDbMi.compteur;
                newTelrevexParams.var2 = dbFondMasterDbMi.compteur;
                newTelrevexParams.var3 = specificBorneMiM.compteur;
                newTelrevexParams.var4 = 0;
                newTelrevexParams.var5 = telrevexParams.var5;
                newTelrevexParams.command2 = "Borne";
                // on cree la schedule
                creeSchedule2(v, mySlBorne, false, 4, 0, newTelrevexParams);

                // on publie cette schedule
                publishSchedule(v, 0, mySlBorne.compteur, 0, mySlBorne, 0, 1, "", "", "", "");
                // The result replaces the caller's inputs: var1 becomes the kiosk schedule level
                // id, var2 the level of the kiosk media folder, and var3 the level of the
                // database-tree Projet_Specifique item.
                telrevexParams.var1 = mySlBorne.compteur;
                telrevexParams.var2 = specificBorneMiM.level;
                telrevexParams.var3 = specificMi.level;
                telrevexParams.command1 = "OK";
                // Runs after command1 is already "OK". An exception thrown here is still caught
                // below and turns the status back to "error", even though the schedule has already
                // been published.
                legalDocVerifeSiDoitMettreAJourFichier(v, specificBorneMiM.compteur);
                return telrevexParams;

            }
            catch (Exception ex)
            {
                AjouteDebug("createNORVANIXBorneTablette  Exception error:" + ex.Message);
                // The exception message goes only to the debug log. The caller sees a plain
                // "error" and whatever var values were set before the failure.
                telrevexParams.command1 = "error";
            }
            return telrevexParams;
        }        
    }
}
