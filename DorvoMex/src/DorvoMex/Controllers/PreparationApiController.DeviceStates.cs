/*
 * Supplies device-state data and schedule-level changes for the preparation API controller.
 * GetAllDeviceStates makes sure a process-wide device-state cache held by singletonForTVT is
 * filled, using connection settings from the request's view bag, and then returns that cache.
 * getPlayerPCState checks the caller's email and players access right before narrowing the cached
 * list to the ids tied to the caller and a guid. changeScheduleLevelForWall moves each computer of
 * a video wall to the schedule sub-level named after its screen position, derived from the wall
 * layout and the computer-name suffix. initTVToolsResponseByte1 resets a response structure to
 * empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using QuaviZo.Helper;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region private 

        /// <summary>
        /// Returns the cached states for all devices, not filtered by user. Initialization is
        /// attempted on each call while the cache reports itself uninitialized and the view bag
        /// carries options; once it is initialized, calls only read it.
        /// </summary>
        public List<QuaviZo.sources.PlayerPCState> GetAllDeviceStates(myViewBag v)
        {
            QuaviZo.Helper.singletonForTVT singletonSource = QuaviZo.Helper.singletonForTVT.Instance;
            
            if (!singletonForTVT.IsDeviceStatesCacheInitialized)
            {
                if (v?.myTVTHelper?.mySingletonForTVT?.myTVTOptions != null)
                {
                    AjouteDebug("GetAllDeviceStates: Initializing cache...");
                    // The connection name and SQL options are decrypted here before being passed
                    // on; the base type and prefix are passed as stored.
                    singletonSource.InitializeDeviceStatesCache(
                        v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlName),
                        v.myTVTHelper.mySingletonForTVT.myTVTOptions.typeBase,
                        v.myTVTHelper.decryptString(v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlOptions),
                        v.myTVTHelper.mySingletonForTVT.myTVTOptions.sqlPrefix
                    );
                    // Logs the flag after the attempt so an initialization that did not take shows
                    // up in the debug trace.
                    AjouteDebug("GetAllDeviceStates: Cache initialized=" + singletonForTVT.IsDeviceStatesCacheInitialized);
                }
                else
                {
                    AjouteDebug("GetAllDeviceStates: Cannot init cache - viewBag or options is null");
                }
            }
            
            // Read through the type name, so every controller instance shares this one cache.
            return singletonForTVT.GetCachedDeviceStates();
        }

        /// <summary>
        /// Returns null when there is no view bag, the user email is empty, the PLAYERS web-access
        /// bit is not set, the device list is null or an exception occurs. Otherwise it returns a
        /// list, possibly empty, of the cached states whose id is among the ids from
        /// everyWhereIdsListGet for this user and guid.
        /// </summary>
        private List<QuaviZo.sources.PlayerPCState> getPlayerPCState(string guid)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            // webAccessRights is a bit field; the PLAYERS bit of eWebAccessBit must be set for the
            // user to see any player state.
            bool webAccess = v.myTVTHelper.getBitFromValue(v.tvtUser.webAccessRights, (int)sources.WebCloneClasses.eWebAccessBit.PLAYERS);
            if (!webAccess) return null;
            List<QuaviZo.sources.PlayerPCState> dl = new List<QuaviZo.sources.PlayerPCState>();
            try
            {
                try
                {
                    List<QuaviZo.sources.PlayerPCState> dcl = null;
                    dl = GetAllDeviceStates(v);
                    if (dl != null)
                    {
                        // A null or empty id list, or an empty device list, leaves dcl null, and
                        // the caller then gets an empty list instead of null.
                        List<int> Ids = everyWhereIdsListGet(v.userEmail, guid);
                        if (dl != null && dl.Count > 0 && Ids != null && Ids.Count > 0)
                        {
                            // Example: cached ids 3, 7 and 9 with Ids [7, 9, 12] give the states
                            // for 7 and 9; an id with no cached state, like 12, is dropped without
                            // notice.
                            dcl = dl.Where(state => Ids.Contains(state.id)).ToList();
                        }
                        if (dcl == null) dcl = new List<QuaviZo.sources.PlayerPCState>();
                        return dcl;
                    }
                    else
                    {
                        AjouteDebug("getPlayerPCState nothing from GetAllDeviceStatesSQL");
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebug("getPlayerPCState Exception error:" + ex.Message.ToString());
                    return null;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getPlayerPCState Exception error:" + e.Message.ToString());
                return null;
            }
            return null;
        }

        /// <summary>
        /// Sets every string field to null, every numeric field to 0 and both dates to 1900-01-01.
        /// Taken by ref so the reset applies to the caller's variable even when the type is a
        /// struct.
        /// </summary>
        private void initTVToolsResponseByte1(ref nvService.TVToolsResponseByte1 tvtr)
        {
            tvtr.res = null;
            tvtr.error = null;
            tvtr.s1 = null;
            tvtr.s2 = null;
            tvtr.s3 = null;
            tvtr.s4 = null;
            tvtr.s5 = null;
            tvtr.s6 = null;
            tvtr.s7 = null;
            tvtr.s8 = null;
            tvtr.v1 = 0;
            tvtr.v2 = 0;
            tvtr.v3 = 0;
            tvtr.v4 = 0;
            tvtr.v5 = 0;
            tvtr.v6 = 0;
            tvtr.v7 = 0;
            tvtr.v8 = 0;
            tvtr.d1 = new DateTime(1900, 1, 1);
            tvtr.d2 = new DateTime(1900, 1, 1);
        }

        /// <summary>
        /// For each computer id, picks a position name from the wall layout in paramCom and the
        /// _01, _02 or _03 suffix of the computer name. It then finds the schedule level with that
        /// name among those returned for levelS and saves it for the computer when it differs from
        /// the current level. levelName is only logged.
        /// </summary>
        private void changeScheduleLevelForWall(myViewBag v, string paramCom, List<int> ids, int levelS, string levelName)
        {
            try
            {
                AjouteDebug("changeScheduleLevelForWall paramCom=" + paramCom + " levelS=" + levelS + " levelName=" + levelName);
                if (ids == null || ids.Count == 0) return;
                // Fetches the sub-levels under levelS for the company and user; every position
                // name is matched against this list, so an empty list ends the method before any
                // computer is touched.
                List<QuaviZo.sources.ScheduleLevels> mysll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, levelS, 1, "");
                if (mysll == null || mysll.Count == 0) return;
                AjouteDebug("changeScheduleLevelForWall mysll.Count" + mysll.Count);
                for (int iCnt = 0; iCnt < ids.Count; iCnt++)
                {
                    // Ids with no computer record are skipped without a log entry.
                    TVToolsResponseComputersEVW ctrc = v.myTVTHelper.getComputer(ids[iCnt]);
                    if (ctrc != null)
                    {
                        ctrc.metArgument();
                        AjouteDebug("changeScheduleLevelForWall[" + ids[iCnt] + "] name=" + ctrc.PCName + " actual level=" + ctrc.levelName + " idLevel=" + ctrc.level);
                        string newName = "";
                        //nomenclature pour Ids de wall

                        // COMMON 2  TV WALL
                        // Wall Landscape 1 2 (Horizontal) >> 01=LEFT;02=RIGHT;
                        // Wall Landscape 2 1 (Vertical) >> 01=TOP;02=BOTTOM;
                        // Wall Portrait 1 2 (Horizontal) >> 01=LEFT;02=RIGHT;
                        // Wall Portrait 2 1 (Vertical) >> 01=TOP;02=BOTTOM;

                        // COMMON 3 TV WALL
                        // Wall Portrait 1 3 (Horizontal) >> 01=LEFT;02=MIDDLE;03=RIGHT;
                        // Wall Portrait 3 1 (Vertical) >> 01=TOP;02=MIDDLE;03=BOTTOM;

                        // COMMON 3 TV WALL
                        // Wall Landscape 1 3 (Horizontal) >> 01=LEFT;02=MIDDLE;03=RIGHT;
                        // Wall Landscape 3 1 (Vertical) >> 01=TOP;02=MIDDLE;03=BOTTOM;
                        switch (paramCom)
                        {

                            // Horizontal layouts count from left to right and vertical ones from
                            // top to bottom. An unlisted layout, or a name without a matching
                            // suffix, leaves newName empty. Example: "Wall Portrait 1 3" with
                            // PCName "Hall_03" gives RIGHT, while "Hall_04" gives nothing.
                            case "Wall Landscape 1 2":
                            case "Wall Portrait 1 2":
                                if (ctrc.PCName.EndsWith("_01")) { newName = "LEFT";  }
                                if (ctrc.PCName.EndsWith("_02")) { newName = "RIGHT"; }
                                break;

                            case "Wall Landscape 2 1":
                            case "Wall Portrait 2 1":
                                if (ctrc.PCName.EndsWith("_01")) { newName = "TOP"; }
                                if (ctrc.PCName.EndsWith("_02")) { newName = "BOTTOM"; }
                                break;

                            case "Wall Landscape 1 3":
                            case "Wall Portrait 1 3":
                                if (ctrc.PCName.EndsWith("_01")) { newName = "LEFT"; }
                                if (ctrc.PCName.EndsWith("_02")) { newName = "MIDDLE"; }
                                if (ctrc.PCName.EndsWith("_03")) { newName = "RIGHT"; }
                                break;

                            case "Wall Portrait 3 1":
                            case "Wall Landscape 3 1":
                                if (ctrc.PCName.EndsWith("_01")) { newName = "TOP"; }
                                if (ctrc.PCName.EndsWith("_02")) { newName = "MIDDLE"; }
                                if (ctrc.PCName.EndsWith("_03")) { newName = "BOTTOM"; }
                                break;
                        }
                        if (newName == "")
                        {
                            AjouteDebug("changeScheduleLevelForWall newName is empty!");
                        }
                        else
                        {
                            // 0 stands for no match, so a level whose compteur is 0 is treated as
                            // not found.
                            int newLevel = 0;
                            for (int iCnt2 = 0; iCnt2 < mysll.Count; iCnt2++)
                            {
                                AjouteDebug("changeScheduleLevelForWall compare" + mysll[iCnt2].name.ToLower() + " avec " + newName.ToLower());
                                // Compared in lower case, so a level named "Middle" matches
                                // MIDDLE, and the first matching level wins. Example: a level
                                // "Middle" with compteur 57 gives newLevel 57.
                                if (mysll[iCnt2].name.ToLower() == newName.ToLower())
                                {
                                    AjouteDebug("changeScheduleLevelForWall found sublevel newLevel=" + newLevel + " newName=" + newName);
                                    newLevel = mysll[iCnt2].compteur;
                                    break;
                                }
                            }
                            if (newLevel != 0)
                            {
                                // A computer already on the target level is not saved again.
                                if (newLevel == ctrc.level)
                                {
                                    AjouteDebug("changeScheduleLevelForWall déjà sur le bon level");
                                }
                                else
                                {
                                    // The full level name is looked up for the new level and saved
                                    // together with its number; the message filled by
                                    // saveComputerScheduleLevel is not read.
                                    string newLevelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, newLevel);
                                    AjouteDebug("changeScheduleLevelForWall newLevel found:" + newLevel + " name=" + newLevelName);
                                    string message = "";
                                    v.myTVTHelper.saveComputerScheduleLevel(ids[iCnt], newLevel, newLevelName, ref message);

                                }
                            }
                            else
                            {
                                AjouteDebug("changeScheduleLevelForWall aie!!");

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches a failure from any step, including a null computer name or level name;
                // ids after the failing one are not processed.
                AjouteDebug("changeScheduleLevelForWall  Exception error:" + e.Message.ToString());
            }
        }

        #endregion
    }// end PreparationApiController
}// end namespace
