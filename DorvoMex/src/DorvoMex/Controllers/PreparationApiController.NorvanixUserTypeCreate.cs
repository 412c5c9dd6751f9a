 /*
  * Handles a "Checkout User" request against another user's record and matches licence rows to
  * export store entries. createNORVANIXUserType checks the caller's rights and access to the
  * target user. In the checkout case it sets webAccessval3, may move the target's
  * startingLevelDatabase, and saves the record. The possible move walks three named media-item
  * levels below the starting level of the user found through the target's Admin id. trouveIE finds
  * the licence item named by a row, then finds the export entry whose storeId equals that
  * licence's level, and attaches the row to the entry and to a second list.
  */
 #define ADT

using System;
using System.Text;
using QuaviZo.sources;
using System.Linq;
using System.Web.Http;
using Microsoft.IdentityModel.Protocols;
using System.Security.Policy;
using System.Web;
using System.Net.Http;
using DorvoMex.Models;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Net.Http.Headers;
using DorvoMex.Controllers;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {


        /// <summary>
        /// Returns null when a precondition fails, tvtParams with command1 "OK" once the checks
        /// pass (even when command1 is not "Checkout User" and nothing is changed), and tvtParams
        /// with command1 "error" if anything throws.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXUserType(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                AjouteDebug("createNORVANIXUserType");
                if (v == null || v.tvtUser == null) { return null; }
                if (v.userEmail == "") { return null; }
                // The caller needs a non-zero value at index 41 of its rights array, and var1 must
                // carry a non-zero target user id.
                if (v.tvtUser.R.rights[41] == 0) { return null; }
                if (tvtParams.var1 == 0) { return null; }
                TVTUser targetTVTUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(tvtParams.var1);
                if (targetTVTUser == null)
                {
                    AjouteDebug("createNORVANIXUserType cannot get TVTools user id=" + tvtParams.var1);
                    return null;
                }
                // putArgument is called on the freshly loaded user before any of its fields are
                // read or changed; faitArgument is its counterpart just before the update is
                // written.
                targetTVTUser.putArgument();
                // A caller cannot run this on its own record, since the same Compteur means target
                // and caller are one user.
                if (targetTVTUser.Compteur == v.tvtUser.Compteur)
                {
                    AjouteDebug("createNORVANIXUserType cannot set for admin!");
                    return null;
                }
                if (verifieSiUserEstAccessible(v, targetTVTUser) == false)
                {
                    AjouteDebug("createNORVANIXUserType cannot access this user!");
                    return null;
                }
                if (tvtParams.command1 == "Checkout User")
                {
                    AjouteDebug("createNORVANIXUserType Checkout User for id=" + tvtParams.var1);
                    // This value is set for every checkout, whether or not the starting level is
                    // later moved.
                    targetTVTUser.webAccessval3 = 8;
                    bool doit = true;
                    // If the target already starts at an item named exactly "Caisses-V3", the
                    // level walk is skipped. This check is case-sensitive, unlike the lowercase
                    // comparisons used during the walk.
                    MediaItems thisItem = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, targetTVTUser.startingLevelDatabase);
                    if (thisItem != null)
                    {
                        if (thisItem.name == "Caisses-V3") { AjouteDebug("createNORVANIXUserType Caisses-V3 found"); doit = false; } 
                    }
                    AjouteDebug("createNORVANIXUserType doit=" + doit.ToString());
                    if (doit)
                    {
                        // The walk starts from the starting level of the user whose id is stored
                        // in the target's Admin field, not from the target's own level.
                        TVTUser fromUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(targetTVTUser.Admin);
                        if (fromUser != null) 
                        {
                            int startingLevelDB = fromUser.startingLevelDatabase;
                            AjouteDebug((new StringBuilder()).Append("createNORVANIXUserType P1").ToString());
                            // The walk goes down three levels: "projet_specifique", then
                            // "signboard_caisses", then "caisses-v3". Each lookup uses the
                            // previous match's compteur as the level, and names are compared in
                            // lower case. If any step finds nothing, the walk stops and
                            // startingLevelDatabase keeps its old value.
                            System.Collections.Generic.List<MediaItems> miList = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, startingLevelDB, null, "", false, "", false);
                            if (miList != null && miList.Count > 0)
                            {
                                MediaItems projetSpecifique = null;
                                for (int i = 0; i < miList.Count; i++)
                                {
                                    if (miList[i].name.ToLower() == "projet_specifique")
                                    {
                                        projetSpecifique = miList[i];
                                        break;
                                    }
                                }
                                if (projetSpecifique != null)
                                {
                                    AjouteDebug((new StringBuilder()).Append("createNORVANIXUserType P2").ToString());
                                    System.Collections.Generic.List<MediaItems> miList2 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, projetSpecifique.compteur, null, "", false, "", false);
                                    MediaItems signBoardCaisses = null;
                                    if (miList2 != null && miList2.Count > 0)
                                    {
                                        for (int i = 0; i < miList2.Count; i++)
                                        {
                                            if (miList2[i].name.ToLower() == "signboard_caisses")
                                            {
                                                signBoardCaisses = miList2[i];
                                                break;
                                            }
                                        }
                                    }
                                    if (signBoardCaisses != null)
                                    {
                                        AjouteDebug((new StringBuilder()).Append("createNORVANIXUserType P3").ToString());

                                        System.Collections.Generic.List<MediaItems> miList3 = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, signBoardCaisses.compteur, null, "", false, "", false);
                                        MediaItems caissesV3 = null;
                                        if (miList3 != null && miList3.Count > 0)
                                        {
                                            for (int i = 0; i < miList3.Count; i++)
                                            {
                                                if (miList3[i].name.ToLower() == "caisses-v3")
                                                {
                                                    caissesV3 = miList3[i];
                                                    // Only this line moves the target user. For example,
                                                    // if "caisses-v3" has compteur 57, the user's
                                                    // starting level becomes 57.
                                                    targetTVTUser.startingLevelDatabase = caissesV3.compteur;
                                                    AjouteDebug((new StringBuilder()).Append("createNORVANIXUserType P4 "+getFullMediaItemName1(v, targetTVTUser.startingLevelDatabase,"")).ToString());
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The record is saved in every checkout, including when doit is false or the
                    // walk found nothing; the save then only stores webAccessval3 and the new
                    // timestamp.
                    targetTVTUser.lastModified = DateTime.Now;
                    targetTVTUser.faitArgument();
                    v.myTVTHelper.TVT.tvtEVW.TVTUserUpdate(targetTVTUser);
                }
                tvtParams.command1 = "OK";
                return tvtParams;
            }
            catch (Exception ex)
            {
                AjouteDebug("createNORVANIXSpecificProject Exception error:" + ex.Message);
            }
            tvtParams.command1 = "error";
            return tvtParams;
        }

        /// <summary>
        /// Returns the export entry whose storeId equals the level of the licence named by licC3.
        /// For example, if licC3.licence is "L1", the licence "L1" has level 12, and an entry has
        /// storeId 12, then licC3 takes that entry's store and storeId and is added to the entry's
        /// licences and to iel2. Null means there are no entries, no licences, or no match.
        /// </summary>
        private norvanixExportDatasC1 trouveIE(System.Collections.Generic.List<norvanixExportDatasC1> iel, System.Collections.Generic.List<norvanixExportDatasC3> iel2, System.Collections.Generic.List<TVTLicenceItem> licences, norvanixExportDatasC3 licC3)
        {
            if (iel == null || iel.Count == 0) { return null; }
            if (licences == null || licences.Count == 0) { return null; }
            string licenceName = licC3.licence;
            TVTLicenceItem thisLicence = null;
            // The loop has no break, so if several licences share the name, the last one wins.
            for (int i = 0; i < licences.Count; i++)
            {
                if (licences[i].name == licenceName)
                {
                    thisLicence = licences[i];
                }
            }
            if (thisLicence == null) { AjouteDebug("trouveIE cannot find " + licenceName); return null; }
            // Only the first entry with a matching storeId receives the licence row, so a row is
            // never attached twice.
            for (int i = 0; i < iel.Count; i++)
            {
                if (iel[i].storeId == thisLicence.level)
                {
                    licC3.store = iel[i].store;
                    licC3.storeId = iel[i].storeId;
                    iel[i].licences.Add(licC3);
                    iel2.Add(licC3);
                    return iel[i];
                }
            }
            AjouteDebug("trouveIE cannot find2 " + licenceName);
            return null;
        }


    }
}
