/*
 * Implements the Web API actions that add, edit, delete and list the time blocks of a schedule,
 * plus renaming a schedule level and loading or saving an XML parameter file. Each action gets the
 * view bag, checks the user's access to the schedule level with
 * verifieSiScheduleLevelEstAccessible (mode 1 for writes, 0 for reads, 2 for renaming), then loads
 * that level and calls putArgument on it before reading its fields. Add and edit share the same
 * time arithmetic. Times are minutes after midnight. A time earlier than the level's window start
 * gets 1440 added, so a window that crosses midnight compares as one increasing range. A conflict
 * scan then runs over the schedule's existing elements, which it assumes are sorted ascending.
 * Writes go through tvtEVW. publishSchedule runs after edit, delete, paste and rename, and after
 * an add only when content is copied in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Creates a time block from startHour to endHour, both in minutes after midnight, inside
        /// schedule scheduleId. Returns null if the user, schedule, level or access check fails, if
        /// the range falls outside the level's window, or if it overlaps an existing block. A
        /// non-zero copyId also copies that block's items into the new block.
        /// </summary>
        [Authorize]
        [HttpPost]
        public TvtTimeBlock addScheduleTimeBlock(int scheduleId, int startHour,int endHour,int copyId=0)
        {
            AjouteDebug("addScheduleTimeBlock scheduleId" + scheduleId+ " startHour=" + startHour+ " endHour=" + endHour);
            try
            {
                // getViewBag(true) gives the per-request context; a missing view bag or an empty
                // user email ends the call with null before anything is read.
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "") return null;

                Schedule sOK = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(scheduleId,1);
                if (sOK == null)
                {
                    AjouteDebug("addScheduleTimeBlock cannot find schedule for id="+scheduleId);
                    return null;
                }
                //cherche le scheduleLevel
                int scheduleLevel = sOK.SLevel;
                //verification si l'utilisateur a le droit d'acceder au scheduleLevel
                if (!verifieSiScheduleLevelEstAccessible(v,scheduleLevel,1))
                {
                    AjouteDebug("addScheduleTimeBlock id="+scheduleLevel + " not accessible for user " + v.userEmail);
                    return null;
                }

                // The level list is filtered on the schedule's SLevel, and only its first entry is
                // used below.
                List<ScheduleLevels> lSL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, sOK.SLevel, 0, "");
                if (lSL == null || lSL.Count == 0)
                {
                    AjouteDebug("addScheduleTimeBlock cannot find scheduleLevel " + sOK.SLevel);
                    return null;
                }

                // putArgument is called on the level before timeSlot is read from it.
                ScheduleLevels sl1 = lSL[0];
                sl1.putArgument();
                int startHourS, endHourS;
                int tmpTs = sl1.timeSlot;
                // A zero timeSlot means a default window from minute 180 (03:00) to 180 + 1440 =
                // 1620, which is 03:00 on the following day, a full 24 hours.
                if (tmpTs == 0)
                {
                    startHourS = 180;
                    endHourS = 180;
                    endHourS += 1440;
                }
                else
                {
                    // The low byte halved gives the start hour, and the value divided by 0x10000
                    // gives the end hour; both are then turned into minutes. For example, low byte
                    // 12 and high part 22 give 6 h and 22 h, so the window is 360 to 1320.
                    startHourS = (tmpTs & 0x00FF) / 2;
                    endHourS = tmpTs / 0x10000;
                    startHourS = startHourS * 60;
                    endHourS = endHourS * 60;
                    // An end at or before the start means the window crosses midnight. For
                    // example, start 360 with end hour 2 (120) becomes 120 + 1440 = 1560. Equal
                    // values give a full 24-hour window.
                    if (endHourS <= startHourS)
                    {
                        endHourS += 1440;
                    }
                }
                AjouteDebug("addScheduleTimeBlock startHourS=" + startHourS + " endHourS=" + endHourS);

                // Requested times before the window start are read as belonging to the next day.
                // With window 360 to 1560, a startHour of 60 becomes 1500 and is accepted. A
                // startHour of 300 becomes 1740, which is at or past 1560, so the call is rejected
                // (P1).
                if (startHour < startHourS)
                {
                    startHour += 1440;
                    if (startHour >= endHourS)
                    {
                        AjouteDebug("addScheduleTimeBlock P1");
                        return null;
                    }
                }
                // endHour is shifted on its own rule. An endHour exactly equal to startHourS is
                // not shifted.
                if (endHour < startHourS)
                {
                    endHour += 1440;
                }

                // The end must not pass the window end. Here both values are already on the
                // shifted scale.
                if (endHour > endHourS)
                {
                    AjouteDebug("addScheduleTimeBlock P2");
                    return null;
                }

                AjouteDebug("addScheduleTimeBlock final startHour=" + startHour + " endHour=" + endHour);
                //maintenant il faut aussi vérifier s'il n'y a pas un conflit...
                //je dois obtenir une liste de se triée ordre croissant
                List<SElement> lse = v.myTVTHelper.TVT.tvtEVW.getScheduleElementsSQL(scheduleId);
                AjouteDebug("addScheduleTimeBlock lse=" + SerializeObject(lse));
                // Conflict checks run only when the schedule already has elements; an empty
                // schedule accepts any range that passed the window checks.
                if (lse.Count > 0)
                {
                    // Stored element times are DateTimes, so only their hour and minute are used,
                    // and they are shifted past midnight by the same rule as the request.
                    int curHour0 = lse[0]._StartTime.Hour * 60 + lse[0]._StartTime.Minute;
                    AjouteDebug("addScheduleTimeBlock curHour0=" + curHour0);
                    if (curHour0 < startHourS) curHour0 += 1440;
                    AjouteDebug("addScheduleTimeBlock first time block hour=" + curHour0 + " startHour=" + startHour + " endHour=" + endHour);

                    // The new block starts at or before the first element's start and ends after
                    // it, so it covers that start (P3).
                    if ((startHour <= curHour0) && (endHour > curHour0))
                    {
                        AjouteDebug("addScheduleTimeBlock P3");
                        return null; //entre en conflit avec le premier
                    }
                    // This reuses curHour0 for the last element's end. A new block that starts
                    // before that end and ends after it straddles the end (P4).
                    curHour0 = lse[lse.Count - 1]._EndTime.Hour * 60 + lse[lse.Count - 1]._EndTime.Minute;
                    AjouteDebug("addScheduleTimeBlock curHour2=" + curHour0);
                    if (curHour0 < startHourS) curHour0 += 1440;
                    AjouteDebug("addScheduleTimeBlock curHour3=" + curHour0);

                    if ((startHour < curHour0) && (endHour > curHour0))
                    {
                        AjouteDebug("addScheduleTimeBlock P4");
                        return null; //entre en conflit avec le dernier
                    }

                    //maintenant je cherche pour aller sur les 
                    //autres planifs on suppose qu'elles sont triées ordre croissant
                    int starth = 0;
                    int endh = 0;
                    bool stop = true;
                    int i;
                    // The loop rejects a start that falls inside any element's half-open range
                    // from starth up to endh (P4a). It breaks at the first element starting at or
                    // after the new start and steps i back to the element just before it. If that
                    // first element is element 0, stop is cleared and the neighbour checks below
                    // are skipped. If no break happens, i ends equal to lse.Count and the check
                    // below does nothing.
                    for (i = 0; i < lse.Count; i++)
                    {
                        starth = lse[i]._StartTime.Hour * 60 + lse[i]._StartTime.Minute;
                        if (starth < startHourS) starth += 1440;
                        endh = lse[i]._EndTime.Hour * 60 + lse[i]._EndTime.Minute;
                        if (endh < startHourS) endh += 1440;
                        if ((startHour >= starth) && (startHour < endh))
                        {
                            AjouteDebug("addScheduleTimeBlock P4a");
                            return null;
                        }
                        if (starth >= startHour)
                        {
                            if (i == 0)
                            {
                                stop = false;
                            }
                            else
                            {
                                i--;
                            }
                            break;
                        }
                    }
                    // i now points at the element just before the new start. The new start must
                    // not come before that element's end (P5), and the new end must not pass the
                    // next element's start (P6). Example: with elements 480 to 600 and 720 to 840,
                    // a request of 610 to 700 gives i = 0 and passes both checks. A request of 610
                    // to 750 fails P6 because 750 > 720.
                    if (stop)
                    {
                        if (i < lse.Count)
                        {
                            endh = lse[i]._EndTime.Hour * 60 + lse[i]._EndTime.Minute;
                            if (endh < startHourS) endh += 1440;
                            AjouteDebug("addScheduleTimeBlock endh=" + endh);
                            if (startHour < endh)
                            {
                                AjouteDebug("addScheduleTimeBlock P5");
                                return null;  //pas option
                            }
                            if ((i +1) < lse.Count)
                            {
                                starth = lse[i+1]._StartTime.Hour * 60 + lse[i+1]._StartTime.Minute;
                                if (starth < startHourS) starth += 1440;
                                AjouteDebug("addScheduleTimeBlock starth=" + starth);
                                if (endHour > starth)
                                {
                                    AjouteDebug("addScheduleTimeBlock P6");
                                    return null; //pas option
                                }
                            }
                        }
                    }
                }
                // Times are turned back into DateTimes on a fixed reference date. Values of 1440
                // or more lose 1440 and go on the following day. For example, 1500 becomes 60,
                // which is 01:00 on the next day.
                SElement sELocal = new SElement();
                if (startHour >= 1440) {
                    startHour -= 1440;
                    sELocal._StartTime = new DateTime(1900,1,2, startHour / 60, startHour % 60, 0);
                }
                else sELocal._StartTime = new DateTime(1900,1,1, startHour / 60, startHour % 60, 0);
                if (endHour >= 1440)
                {
                    endHour -= 1440;
                    sELocal._EndTime = new DateTime(1900,1,2, endHour / 60, endHour % 60, 0);
                }
                else sELocal._EndTime = new DateTime(1900,1,1, endHour / 60, endHour % 60, 0);
                // One timestamp is used both for the schedule's last-modified write and for the
                // returned lastModified string, so the two match.
                DateTime dt = DateTime.Now;
                sELocal.ScheduleID = scheduleId;
                // The element is passed by ref, and the code then reads sELocal.CompteurSE as the
                // new block's id, both for copied items and for the response.
                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref sELocal);
                v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(scheduleId, dt);
                //now the trick : if copyId !=0 ...
                if(copyId!=0)
                {
                    // The new block is already saved at this point. The copy only adds items to
                    // it, and refusing read access to the source just skips the read and logs.
                    AjouteDebug("addScheduleTimeBlock copyId != 0");
                    // Only CompteurSE is set on se1, which is the key readAllSEItemOfSElementSQL
                    // uses to fill se1._seil.
                    SElement se1 = new SElement();
                    se1.CompteurSE = copyId;
                    if (timeBlockEstLisible(v, copyId))
                    {
                        v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfSElementSQL(ref se1);
                    }
                    else
                    {
                        AjouteDebug("addScheduleTimeBlock copyId=" + copyId + " not accessible for user " + v.userEmail);
                    }
                    if (se1._seil!=null && se1._seil.Count >0)
                    {
                        AjouteDebug("addScheduleTimeBlock se1._seil.Count=" + se1._seil.Count);
                        // Each read item is reused as a new row. CompteurSEI is reset to 0, and
                        // SEID is pointed at the new block before creeSEItemSQL writes it with the
                        // current user's Compteur.
                        for(int i = 0; i < se1._seil.Count; i++)
                        {
                            se1._seil[i].CompteurSEI = 0;
                            se1._seil[i].SEID = sELocal.CompteurSE;
                            SEItem seI1 = se1._seil[i];
                            v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref seI1, v.tvtUser.Compteur);
                        }
                    }
                    // In the add action, publishing happens only inside this copy branch.
                    publishSchedule(v, 0, scheduleLevel, 0, sl1, 0, 1);
                }
                TvtTimeBlock r = new TvtTimeBlock();
                r.id = sELocal.CompteurSE;
                r.scheduleLevel = sOK.SLevel;
                r.scheduleId = scheduleId;
                r.startTime = sELocal._StartTime;
                r.endTime = sELocal._EndTime;
                // lastModified is sent as a fr-FR formatted string "dd/MM/yyyy HH:mm:ss", not as a
                // DateTime.
                System.Globalization.CultureInfo o = new System.Globalization.CultureInfo("fr-FR");
                r.lastModified = dt.ToString("dd/MM/yyyy HH:mm:ss", o);
                AjouteDebug("addScheduleTimeBlock " + SerializeObject(r));
                return r;
            }
            catch (Exception err)
            {
                // The exception is only logged, and the method returns null. Rows written before
                // the failure, such as the new block or some copied items, stay in place.
                AjouteDebug("addScheduleTimeBlock Exception error:" + err.Message);
            }
            return null;
        }
        /// <summary>
        /// Copies every item of sourceTimeBlockId into destTimeBlockId and then publishes the
        /// level. Returns "OK" only when the source id is non-zero, readable by the user, and has
        /// at least one item. Every other path, including exceptions, returns "error".
        /// </summary>
        private string pasteTimeBlockContent(myViewBag v, int scheduleLevelId, int scheduleId, int destTimeBlockId, int sourceTimeBlockId)
        {
            AjouteDebug("pasteTimeBlockContent scheduleLevelId=" + scheduleLevelId+ " scheduleId=" + scheduleId + " destTimeBlockId=" + destTimeBlockId + " sourceTimeBlockId=" + sourceTimeBlockId);
            try
            {
                //verification si l'utilisateur a le droit d'acceder au scheduleLevel
                if (!verifieSiScheduleLevelEstAccessible(v, scheduleLevelId, 1))
                {
                    AjouteDebug("pasteTimeBlockContent id=" + scheduleLevelId + " not accessible for user " + v.userEmail);
                    return "error";
                }

                List<ScheduleLevels> lSL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelId, 0, "");
                if (lSL == null || lSL.Count == 0)
                {
                    AjouteDebug("pasteTimeBlockContent cannot find scheduleLevel " + scheduleLevelId);
                    return "error";
                }

                // putArgument is called on the level before it is passed to publishSchedule.
                ScheduleLevels sl1 = lSL[0];
                sl1.putArgument();
                // A zero source id skips everything and ends at the final "error" return, with
                // nothing written.
                if (sourceTimeBlockId != 0)
                {
                    if (!timeBlockEstLisible(v, sourceTimeBlockId))
                    {
                        AjouteDebug("pasteTimeBlockContent sourceTimeBlockId=" + sourceTimeBlockId + " not accessible for user " + v.userEmail);
                        return "error";
                    }
                    // Only the key is set on se1 so the read fills its item list.
                    SElement se1 = new SElement();
                    se1.CompteurSE = sourceTimeBlockId;
                    v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfSElementSQL(ref se1);
                    if (se1._seil != null && se1._seil.Count > 0)
                    {
                        AjouteDebug("pasteTimeBlockContent se1._seil.Count=" + se1._seil.Count);
                        // Items are written as new rows by zeroing CompteurSEI and pointing SEID
                        // at the destination block; earlier items of the destination are not
                        // removed here.
                        for (int i = 0; i < se1._seil.Count; i++)
                        {
                            se1._seil[i].CompteurSEI = 0;
                            se1._seil[i].SEID = destTimeBlockId;
                            SEItem seI1 = se1._seil[i];
                            v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref seI1, v.tvtUser.Compteur);
                        }
                        // Publishing and the "OK" result both happen only when at least one item
                        // was copied.
                        publishSchedule(v, 0, scheduleLevelId, 0, sl1, 0, 1);
                        return "OK";
                    }
                }
            }
            catch (Exception err)
            {
                AjouteDebug("pasteTimeBlockContent Exception error:" + err.Message);
            }
            return "error";
        }

        /// <summary>
        /// Decides whether the user may read a time block by following it to its schedule and
        /// checking that schedule's level in read mode 0. A missing block or schedule gives false.
        /// </summary>
        private bool timeBlockEstLisible(myViewBag v, int timeBlockId)
        {
            SElement se = v.myTVTHelper.TVT.tvtEVW.getScheduleElementSQL(timeBlockId);
            if (se == null) return false;
            Schedule s = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(se.ScheduleID, 1);
            if (s == null) return false;
            return verifieSiScheduleLevelEstAccessible(v, s.SLevel, 0);
        }


        /// <summary>
        /// Moves an existing block to a new range using the same window and conflict rules as
        /// addScheduleTimeBlock. Before checking, it removes the block itself from the list so it
        /// cannot conflict with its own old range. Returns the updated block, or null on any failed
        /// check or exception.
        /// </summary>
        [Authorize]
        [HttpPost]
        public TvtTimeBlock editScheduleTimeBlock(int id, int startHour, int endHour)
        {
            AjouteDebug("editScheduleTimeBlock timeBlockId=" + id + " startHour=" + startHour + " endHour=" + endHour);
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "") return null;

                SElement sOK = null;
                // The element is loaded first because the schedule id and the CompteurSE used
                // later both come from it.
                sOK = v.myTVTHelper.TVT.tvtEVW.getScheduleElementSQL(id);
                if (sOK == null)
                {
                    AjouteDebug("editScheduleTimeBlock  cannot find se for id=" + id);
                    return null;
                }

                // Access is checked on the level of the element's schedule, not on any level value
                // sent by the caller.
                Schedule s = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(sOK.ScheduleID, 1);
                if (s == null)
                {
                    AjouteDebug("editScheduleTimeBlock cannot find schedule for id=" + sOK.ScheduleID);
                    return null;
                }

                //verification si l'utilisateur a le droit d'acceder au scheduleLevel
                if (!verifieSiScheduleLevelEstAccessible(v, s.SLevel, 1))
                {
                    AjouteDebug("editScheduleTimeBlock id=" + sOK.scheduleLevel + " not accessible for user " + v.userEmail);
                    return null;
                }

                List<ScheduleLevels> lSL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, s.SLevel, 0, "");
                if (lSL == null || lSL.Count == 0)
                {
                    AjouteDebug("editScheduleTimeBlock cannot find scheduleLevel " + s.SLevel);
                    return null;
                }

                // putArgument is called on the level before timeSlot is read from it.
                ScheduleLevels sl1 = lSL[0];
                sl1.putArgument();
                int startHourS, endHourS;
                int tmpTs = sl1.timeSlot;
                // Same window derivation as in addScheduleTimeBlock: a zero timeSlot gives 180 to
                // 1620, otherwise the hours come from the low byte halved and from the value
                // divided by 0x10000.
                if (tmpTs == 0)
                {
                    startHourS = 180;
                    endHourS = 180;
                    endHourS += 1440;
                }
                else
                {
                    startHourS = (tmpTs & 0x00FF) / 2;
                    endHourS = tmpTs / 0x10000;
                    startHourS = startHourS * 60;
                    endHourS = endHourS * 60;
                    if (endHourS <= startHourS)
                    {
                        endHourS += 1440;
                    }
                }
                AjouteDebug("editScheduleTimeBlock startHourS=" + startHourS + " endHourS=" + endHourS);

                // Same shifting and bounds checks as for adding (P1, P2).
                if (startHour < startHourS)
                {
                    startHour += 1440;
                    if (startHour >= endHourS)
                    {
                        AjouteDebug("editScheduleTimeBlock P1");
                        return null;
                    }
                }
                if (endHour < startHourS)
                {
                    endHour += 1440;
                }

                if (endHour > endHourS)
                {
                    AjouteDebug("editScheduleTimeBlock P2");
                    return null;
                }

                AjouteDebug("editScheduleTimeBlock final startHour=" + startHour + " endHour=" + endHour);
                //maintenant il faut aussi vérifier s'il n'y a pas un conflit...
                //je dois obtenir une liste de se triée ordre croissant
                List<SElement> lse = v.myTVTHelper.TVT.tvtEVW.getScheduleElementsSQL(sOK.ScheduleID);
                AjouteDebug("editScheduleTimeBlock lse=" + SerializeObject(lse));
                // The edited element is dropped from the list by matching CompteurSE. If it is not
                // found, the call only logs and still checks against every element.
                if (lse.Count > 0)
                {
                    //d'abord je supprime le pointeur sOK si il en fait partie
                    bool foundSOK = false;
                    for (int i = 0; i < lse.Count; i++)
                    {
                        if ((lse[i].CompteurSE == sOK.CompteurSE))
                        {
                            lse.RemoveAt(i);
                            foundSOK = true;
                            break;
                        }
                    }
                    if (!foundSOK)
                    {
                        AjouteDebug("editScheduleTimeBlock cannot find se in lse");
                    }
                }

                // The check runs on the reduced list, so a schedule whose only block is the one
                // being edited accepts any range inside the window.
                if (lse.Count > 0)
                {
                    // First-element overlap (P3) and last-element straddle (P4) checks, as in
                    // addScheduleTimeBlock.
                    int curHour0 = lse[0]._StartTime.Hour * 60 + lse[0]._StartTime.Minute;
                    AjouteDebug("editScheduleTimeBlock curHour0=" + curHour0);
                    if (curHour0 < startHourS) curHour0 += 1440;
                    AjouteDebug("editScheduleTimeBlock first time block hour=" + curHour0 + " startHour=" + startHour + " endHour=" + endHour);

                    if ((startHour <= curHour0) && (endHour > curHour0))
                    {
                        AjouteDebug("editScheduleTimeBlock P3");
                        return null; //entre en conflit avec le premier
                    }
                    curHour0 = lse[lse.Count - 1]._EndTime.Hour * 60 + lse[lse.Count - 1]._EndTime.Minute;
                    if (curHour0 < startHourS) curHour0 += 1440;

                    AjouteDebug("editScheduleTimeBlock curHour3=" + curHour0);
                    AjouteDebug("editScheduleTimeBlock P4a startHour=" + startHour + " endHour=" + endHour + " curHour =" + curHour0);

                    if ((startHour < curHour0) && (endHour > curHour0))
                    {
                        AjouteDebug("editScheduleTimeBlock P4");
                        return null; //entre en conflit avec le dernier
                    }

                    //maintenant je cherche pour aller sur les 
                    //autres planifs on suppose qu'elles sont triées ordre croissant
                    int starth = 0;
                    int endh = 0;
                    bool stop = true;
                    int i;
                    // Same scan as in addScheduleTimeBlock: it rejects a start inside an element
                    // (P4d) and then locates the element just before the new start.
                    for (i = 0; i < lse.Count; i++)
                    {
                        starth = lse[i]._StartTime.Hour * 60 + lse[i]._StartTime.Minute;
                        if (starth < startHourS) starth += 1440;

                        endh = lse[i]._EndTime.Hour * 60 + lse[i]._EndTime.Minute;
                        if (endh < startHourS) endh += 1440;

                        AjouteDebug("editScheduleTimeBlock P4c i=" + i + " startHour=" + startHour + " starth=" + starth + " endh=" + endh);
                        if ((startHour >= starth) && (startHour < endh))
                        {
                            AjouteDebug("editScheduleTimeBlock P4d");
                            return null;
                        }
                        if (starth >= startHour)
                        {
                            if (i == 0)
                            {
                                stop = false;
                            }
                            else
                            {
                                i--;
                            }
                            break;
                        }
                    }

                    // The neighbour checks on the located element are P5 (start before its end)
                    // and P6 (end past the next element's start).
                    if (stop)
                    {
                        if (i < lse.Count)
                        {
                            endh = lse[i]._EndTime.Hour * 60 + lse[i]._EndTime.Minute;
                            if (endh < startHourS) endh += 1440;

                            AjouteDebug("editScheduleTimeBlock endh=" + endh);
                            if (startHour < endh)
                            {
                                AjouteDebug("editScheduleTimeBlock P5");
                                return null;  //pas option
                            }
                            if ((i + 1) < lse.Count)
                            {
                                starth = lse[i+1]._StartTime.Hour * 60 + lse[i + 1]._StartTime.Minute;
                                if (starth < startHourS) starth += 1440;

                                AjouteDebug("editScheduleTimeBlock starth=" + starth);
                                if (endHour > starth)
                                {
                                    AjouteDebug("editScheduleTimeBlock P6");
                                    return null; //pas option
                                }
                            }
                        }
                    }
                }

                // Back to DateTimes on the fixed reference date, with values of 1440 or more
                // placed on the following day. sOK itself is modified, so the same object is
                // written and returned.
                if (startHour >= 1440)
                {
                    startHour -= 1440;
                    sOK._StartTime = new DateTime(1900, 1, 2, startHour / 60, startHour % 60, 0);
                }
                else sOK._StartTime = new DateTime(1900, 1, 1, startHour / 60, startHour % 60, 0);
                if (endHour >= 1440)
                {
                    endHour -= 1440;
                    sOK._EndTime = new DateTime(1900, 1, 2, endHour / 60, endHour % 60, 0);
                }
                else sOK._EndTime = new DateTime(1900, 1, 1, endHour / 60, endHour % 60, 0);

                DateTime dt = DateTime.Now;
                
                // updateSElementSQL receives the shared timestamp dt, and the same value is
                // formatted into lastModified below.
                v.myTVTHelper.TVT.tvtEVW.updateSElementSQL(ref sOK, dt);
                publishSchedule(v, 0, s.SLevel, 0, sl1, 0, 1);

                // scheduleId in the response comes from the stored element, so an edit never moves
                // a block to another schedule.
                TvtTimeBlock r = new TvtTimeBlock();
                r.id = sOK.CompteurSE;
                r.scheduleLevel = s.SLevel;
                r.scheduleId = sOK.ScheduleID;
                r.startTime = sOK._StartTime;
                r.endTime = sOK._EndTime;
                System.Globalization.CultureInfo o = new System.Globalization.CultureInfo("fr-FR");
                r.lastModified = dt.ToString("dd/MM/yyyy HH:mm:ss", o);
                AjouteDebug("editScheduleTimeBlock " + SerializeObject(r));
                return r;
            }
            catch (Exception err)
            {
                AjouteDebug("editScheduleTimeBlock Exception error:" + err.Message);
            }
            return null;
        }

        /// <summary>
        /// Deletes a time block after checking write access on its schedule's level. On success it
        /// returns the deletion timestamp as a fr-FR string. It returns "" when the context,
        /// element or schedule is missing or an exception occurs, and null when access is refused
        /// or the level is not found.
        /// </summary>
        [Authorize]
        [HttpPost]
        public string deleteScheduleTimeBlock(int id)
        {
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null) return "";
                if (v.userEmail == "") return "";

                SElement sOK = null;
                sOK = v.myTVTHelper.TVT.tvtEVW.getScheduleElementSQL(id);
                if (sOK == null)
                {
                    AjouteDebug("deleteScheduleTimeBlock  cannot find se for id=" + id);
                    return "";
                }

                Schedule s = v.myTVTHelper.TVT.tvtEVW.getScheduleSQL(sOK.ScheduleID, 1);
                if (s == null)
                {
                    AjouteDebug("deleteScheduleTimeBlock cannot find schedule for id=" + sOK.ScheduleID);
                    return "";
                }

                //verification si l'utilisateur a le droit d'acceder au scheduleLevel
                if (!verifieSiScheduleLevelEstAccessible(v, s.SLevel, 1))
                {
                    AjouteDebug("editScheduleTimeBlock id=" + sOK.scheduleLevel + " not accessible for user " + v.userEmail);
                    return null;
                }

                List<ScheduleLevels> lSL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, s.SLevel, 0, "");
                if (lSL == null || lSL.Count == 0)
                {
                    AjouteDebug("deleteScheduleTimeBlock cannot find scheduleLevel " + s.SLevel);
                    return null;
                }

                // putArgument is called on the level before it is passed to publishSchedule.
                ScheduleLevels sl1 = lSL[0];
                sl1.putArgument();

                // The element is deleted, the schedule's last-modified time is set to dt, and then
                // the level is published. dt is also the returned string.
                DateTime dt = DateTime.Now;
                v.myTVTHelper.TVT.tvtEVW.detruitSElementSQL(id, v.tvtUser.Compteur);
                v.myTVTHelper.TVT.tvtEVW.updateScheduleLastModifiedSQL(sOK.ScheduleID, dt);
                publishSchedule(v, 0, s.SLevel, 0, sl1, 0, 1);

                System.Globalization.CultureInfo o = new System.Globalization.CultureInfo("fr-FR");
                return dt.ToString("dd/MM/yyyy HH:mm:ss", o);
            }
            catch (Exception err)
            {
                AjouteDebug("getScheduleTimeBlockId Exception error:" + err.Message);
            }
            return "";
        }

        /// <summary>
        /// Returns the time blocks of the schedule that applies to a level. A non-empty specialDate
        /// selects a special-day schedule for that date. Otherwise, masterMode 1 uses one fixed
        /// schedule, and other non-zero modes pick a schedule by day. Returns null when access
        /// fails, masterMode is 0, the date is malformed, no schedule is found, or the found
        /// schedule has no elements.
        /// </summary>
        [Authorize]
        [HttpPost]
        public TvtSchedule getScheduleTimeBlocks(int level, int day, string specialDate = "")
        {
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "") return null;

                //verification si l'utilisateur a le droit d'acceder au scheduleLevel
                if (!verifieSiScheduleLevelEstAccessible(v, level, 0))
                {
                    AjouteDebug("getScheduleTimeBlockId id="+level +" not accessible for user " + v.userEmail);
                    return null;
                }

                List<ScheduleLevels> lSL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, level, 0, "");
                if (lSL == null || lSL.Count == 0)
                {
                    AjouteDebug("getScheduleTimeBlockId cannot find scheduleLevel " + level);
                    return null;
                }

                ScheduleLevels sl1 = lSL[0];
                sl1.putArgument();

                // masterMode 0 returns null before any schedule lookup.
                if (sl1.masterMode == 0) {
                    return null;    //pas de master schedule
                }

                System.Globalization.CultureInfo o = new System.Globalization.CultureInfo("fr-FR");
                //on travaille avec un master schedule : on lit le schedule adapté...
                Schedule s = null;
                TvtSchedule ws = new TvtSchedule();

                // specialDate must match "dd/MM/yyyy" under fr-FR; a parse failure is caught
                // locally and returns null.
                if (specialDate != "")
                {
                    DateTime sdt = new DateTime(2000, 1, 1);
                    try
                    {
                        sdt = DateTime.ParseExact(specialDate, "dd/MM/yyyy", o);
                    }
                    catch (Exception)
                    {
                        AjouteDebug("getScheduleTimeBlockId invalid specialDate=" + specialDate);
                        return null;
                    }
                    AjouteDebug("getScheduleTimeBlocks1 dt=" + sdt.ToShortDateString());
                    //ici il n'y a que des specialDay
                    s = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(sdt,-2, sl1.compteur); //specialDay       
                    if ((s == null) || s.sel == null || s.sel.Count == 0)
                    {
                        AjouteDebug("getScheduleTimeBlocks1 sOK=null");
                        return null;
                    }
                }
                else
                {
                    // day must be 0 to 7; day 0 means no specific day.
                    if ((day > 7) || (day < 0)) return null;
                    if (sl1.masterMode == 1)
                    {
                       // In masterMode 1, the schedule stored on the base reference date is used
                       // whatever the value of day.
                       s = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(new DateTime(1900, 1, 1), -2, sl1.compteur);//toujours schedule
                       if ((s == null) || s.sel == null || s.sel.Count == 0) return null;
                    }
                    else
                    {
                        // Each probe date uses day number i + 1, one per slot. With day 0 all
                        // seven slots are scanned and the first schedule with SType 1 wins. With
                        // day d, slots 1 to d+1 are scanned. The schedule in slot d wins when it
                        // exists. Otherwise the last SType 1 schedule seen is kept. Example: with
                        // day 3, an SType 1 schedule in slot 1 and any schedule in slot 3, slot 3
                        // is returned.
                        int max = 7;
                        if (day != 0) max = day + 1;
                        for (int i = 0; i < max; i++)
                        {
                            DateTime sdt = new DateTime(1900, 2, i + 1);
                            Schedule s1 = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(sdt, -2, sl1.compteur);
                            if (s1 != null)
                            {
                                if (s1.SType == 1)
                                {
                                     s = s1;
                                    if (day == 0) break;
                                }
                                if (i + 1 == day) {
                                    s = s1;
                                    break;
                                }
                            }
                        }
                        if ((s == null)  || s.sel == null || s.sel.Count == 0)
                        {
                            return null;
                        }
                    }
                }

                // ws.day echoes the requested day, including 0 or the day passed with a
                // specialDate, rather than the slot that matched.
                ws.id = s.CompteurS;
                ws.day = day;
                ws.scheduleLevel = level;
                ws.lastModified = s.lastModified.ToString("dd/MM/yyyy HH:mm:ss", o);
                //now let's read SElement
                for (int i = 0; i < s.sel.Count; i++)
                {
                    // Each element of the schedule becomes one TvtTimeBlock in stored order, with
                    // its raw DateTimes on the reference dates.
                    TvtTimeBlock r = new TvtTimeBlock();
                    r.id = s.sel[i].CompteurSE;
                    r.scheduleLevel = level;
                    r.scheduleId = s.CompteurS;
                    r.startTime = s.sel[i]._StartTime;
                    r.endTime = s.sel[i]._EndTime;
                    ws.timeblocks.Add(r);
                }
                //return all schedules for this level
                return ws;
            }
            catch (Exception err)
            {
                AjouteDebug("getScheduleTimeBlockId Exception error:" + err.Message);
            }
            return null;
        }
        /// <summary>
        /// rename une schedule level
        /// </summary>
        /// <param name="tvtParams"></param>
        /// <returns></returns>
        [Authorize]
        [HttpPost]
        public string renameScheduleLevel(TvtScheduleLevelRenameParameters tvtParams)
        {
            // Renaming needs access mode 2 on the level. Missing context, a null parameter object,
            // id 0 or an empty newName return null before any write. The rename is written before
            // the level is re-read, so a failed re-read returns null with the new name already
            // saved. Exceptions return "error".
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "") return null;
                if ((tvtParams == null) || (tvtParams.id == 0) || tvtParams.newName == "") return null;

                int id = tvtParams.id;

                //verification si l'utilisateur a le droit d'acceder au scheduleLevel
                if (!verifieSiScheduleLevelEstAccessible(v,id,2))
                {
                    AjouteDebug("renameScheduleLevel id=" + id + " not accessible for user "+v.userEmail);
                    return null;
                }

                AjouteDebug("renameScheduleLevel level=" + id);
                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsRenameSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, id, tvtParams.newName);

                List<ScheduleLevels> lSL = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, id, 0, "");
                if (lSL == null || lSL.Count == 0)
                {
                    AjouteDebug("renameScheduleLevel cannot find scheduleLevel " + id);
                    return null;
                }

                ScheduleLevels sl1 = lSL[0];
                sl1.putArgument();
                // The level is published using the compteur of the re-read level.
                publishSchedule(v, 0, sl1.compteur, 0, sl1, 0, 1);
                return "OK";
            }
            catch (Exception err)
            {
                AjouteDebug("scheduleLevelsRenameLevel Exception error:" + err.Message);
            }
            return "error"; 
        }

        /// <summary>
        /// Reads the parameter object from nv\ftpParameters.xml under TVToolsDir and falls back to
        /// ftpParametersDefault.xml in the same folder. Returns null when neither file exists, when
        /// deserialization yields null, or on an exception. An empty file returns a freshly
        /// constructed object.
        /// </summary>
        public everyWhereFTPParameters loadEvWLevelParameter(myViewBag v)
        {
            try
            {
                string params1 = TVToolsDir + "\\nv\\ftpParameters.xml";
                // The fallback path is built from the directory of the first path, so both files
                // live in the same nv folder.
                if (!File.Exists(params1)) params1 = Path.GetDirectoryName(params1) + "\\ftpParametersDefault.xml";
                if (!File.Exists(params1))
                {
                    return null;
                }

                // The whole file is read as UTF-8 and the reader is closed before deserializing.
                StreamReader sr = new StreamReader(params1, Encoding.UTF8);
                string sts = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                everyWhereFTPParameters r = new everyWhereFTPParameters();
                // DeserializeObjectString receives the new instance r along with the text, and its
                // result replaces r.
                if (sts != "" && sts != null)
                {
                    r = (everyWhereFTPParameters)v.myTVTHelper.TVT.DeserializeObjectString(sts, r);
                    if (r == null)
                    {
                        AjouteDebug("cannot serialize from nv\ftpParameters.xml! string=" + sts);
                    }
                }
                return r;
            }
            catch (Exception err)
            {
                AjouteDebug("loadEvWLevelParameter Exception error:" + err.Message);
            }
            return null;
        }

        /// <summary>
        /// Writes the object to nv\ftpParameters.xml as UTF-8, overwriting any existing file.
        /// faitMenage is called on the object first. After a save, the loader finds this file and
        /// no longer falls back to the default one. A null object is ignored, and exceptions are
        /// only logged.
        /// </summary>
        public void saveEvWLevelParameter(myViewBag v, everyWhereFTPParameters evp)
        {
            try
            {
                if (evp == null) return;
                string params1 = TVToolsDir + "\\nv\\ftpParameters.xml";
                evp.faitMenage();
                string sts = v.myTVTHelper.TVT.SerializeObject(evp);
                StreamWriter sw = new StreamWriter(params1, false, Encoding.UTF8);
                sw.Write(sts);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception err)
            {
                AjouteDebug("saveEvWLevelParamete Exception error:" + err.Message);
            }
        }

        /// <summary>
        /// Returns the first entry whose levelID equals IDScheduleLevel. When none matches, it
        /// returns the result of newEvWLevelParameter. It returns null only when the whole
        /// parameter file could not be loaded.
        /// </summary>
        public evWLevelParameter loadEvWLevelParameter(myViewBag v, int IDScheduleLevel)
        {
            evWLevelParameter evp = null;
            everyWhereFTPParameters evp1 = loadEvWLevelParameter(v);
            if (evp1 == null) return null;
            {
                // A null or empty evWLevelParameters list skips the search and goes straight to
                // newEvWLevelParameter.
                if (evp1.evWLevelParameters != null && evp1.evWLevelParameters.Count > 0)
                {
                    for (int i = 0; i < evp1.evWLevelParameters.Count; i++)
                    {
                        if (evp1.evWLevelParameters[i].levelID == IDScheduleLevel)
                        {
                            evp = evp1.evWLevelParameters[i];
                            break;
                        }
                    }
                }
                if (evp == null)
                {
                    evp = evp1.newEvWLevelParameter();
                }
                return evp;
            }
        }
    }
    
}
