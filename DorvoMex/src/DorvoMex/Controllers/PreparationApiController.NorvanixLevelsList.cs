/*
 * Resolves a schedule level, given by var1, to matching playlists under two head media items, and
 * writes the results back into the same parameter object. The first head fills var2 and command2,
 * and the second head fills var3 and command3. Both heads switch to other IDs when the user's
 * starting video path contains "norvanix-danemark". A failed guard returns null, success sets
 * command1 to "OK", and a caught exception sets it to "error".
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using DorvoMex.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using QuaviZo.sources;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region NORVANIX international
        /// <summary>
        /// Mutates telrevexParams in place and returns that same object, so the caller's instance
        /// carries the results.
        /// </summary>
        private TELREVEXAwesomiumParams returnNORVANIXLevels(myViewBag v,TELREVEXAwesomiumParams telrevexParams)
        {
            try
            {
                AjouteDebug("returnNORVANIXLevels");
                // These guards return null before any field of telrevexParams is changed, so on
                // rejection the caller's object keeps its incoming values.
                if (v == null || v.telrevexUser == null)
                    return null;
                if (v.userEmail == "")
                    return null;
                if (v.telrevexUser.R.rights[41] == 0)
                    return null;
                if (telrevexParams.var1 == 0)
                    return null;
                //telrevexParams.var1 => scheduleNumero
                telrevexParams.var2 = 0; // 4BallSchedule
                // Clearing these first means a missing head or an unmatched name leaves 0 and ""
                // rather than values left from an earlier call.
                telrevexParams.command2 = "";
                telrevexParams.var3 = 0; // 4BallHead
                telrevexParams.command3 = "";

                ScheduleLevels myLevel = null;
                List<ScheduleLevels> s = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, telrevexParams.var1, 0, "");
                // Only the first row returned is used. An empty or null list returns null after
                // the reset above has already cleared var2 and var3.
                if (s == null || s.Count == 0)
                {
                    AjouteDebug("returnNORVANIXLevels cannot find scheduleLevel " + telrevexParams.var1);
                    return null;
                }
                myLevel = s[0];
                myLevel.putArgument();
                AjouteDebug("returnNORVANIXLevels P2 name="+myLevel.name);
                int headCompteur = 55461;
                // The Danish variant is picked from the path of the user's starting video level.
                // ToLower makes the "norvanix-danemark" test case-insensitive.
                string tmpl = getFullMediaItemName1(v, v.telrevexUser.startingLevelVideos, "");
                if (tmpl != null) tmpl = tmpl.ToLower();
                if (tmpl != null && tmpl.Contains("norvanix-danemark"))
                    headCompteur = 422991;
                // The head item must exist before its children are listed. If it is absent, var2
                // stays 0 and command2 stays "".
                MediaItems m = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headCompteur);
                if (m != null)
                {
                    AjouteDebug("returnNORVANIXLevels trouve head playlist");
                    List<MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headCompteur, null, "", false, "", false);
                    if (ml != null && ml.Count > 0)
                    {
                        // Non-playlist children are skipped, and the break keeps the first
                        // playlist that norvanixChercheSiNomCorrespond accepts for the level name
                        // against its name and title.
                        for (int i = 0; i < ml.Count; i++)
                        {
                            if (ml[i].dirType == (int)MediaItemTypes.PLAYLIST)
                            {
                                if (norvanixChercheSiNomCorrespond(myLevel.name, ml[i].name, ml[i].title))
                                {
                                    AjouteDebug("returnNORVANIXLevels playlist magasin trouvée:" + ml[i].name + " id=" + ml[i].compteur);
                                    telrevexParams.var2 = ml[i].compteur; // 4BallSchedule
                                    telrevexParams.command2 = ml[i].name;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The second search does not depend on the first one. If the first head yields no
                // match, var3 can still be set from this head.
                headCompteur = 55459;
                if (tmpl != null && tmpl.Contains("norvanix-danemark"))
                    headCompteur = 422989;
                m = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromIdSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headCompteur);
                if (m != null)
                {
                    AjouteDebug("returnNORVANIXLevels trouve head media");
                    List<MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, headCompteur, null, "", false, "", false);
                    if (ml != null && ml.Count > 0)
                    {
                        for (int i = 0; i < ml.Count; i++)
                        {
                            if (ml[i].dirType == (int)MediaItemTypes.PLAYLIST)
                            {
                                if (norvanixChercheSiNomCorrespond(myLevel.name, ml[i].name, ml[i].title))
                                {
                                    telrevexParams.var3 = ml[i].compteur; // 4BallHead
                                    telrevexParams.command3 = ml[i].name;
                                    break;
                                }
                            }
                        }
                    }
                }
                // "OK" is set even when neither head produced a match, so callers must test var2
                // and var3 for 0 to know whether anything was found.
                telrevexParams.command1 = "OK";
                return telrevexParams;

            }
            catch (Exception e)
            {
                AjouteDebug("createNORVANIXScheduleLevel Exception error:" + e.Message);
            }
            // Fields written before the exception keep their values. For example, a failure during
            // the second search leaves var2 set alongside "error".
            telrevexParams.command1 = "error";

            return telrevexParams;
        }
        #endregion

    }

}
