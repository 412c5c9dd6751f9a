/*
 * Rebuilds the stored schedules of a schedule level from its settings, and adds or looks up
 * schedules on a level through web API calls. creeSchedule2 first deletes the level's generated
 * folders. It then reads the level's masterMode, timeSlot and the tvtcond and tvtcond2 day masks,
 * and reshapes its Schedule rows through tvtEVW. masterMode 1 keeps one schedule dated 1900-01-01;
 * other non-zero modes keep one schedule per weekday, dated 1900-02-01 to 1900-02-07. Each
 * schedule it creates gets an SElement covering the time window, and afterwards
 * verifieStartHourSchedule and publishSchedule run. addSchedule uses the same dates and day-bit
 * mapping; getFeastOfTheDay reads one row of an XML table per calendar day, and setSecurity grants
 * read access on a file.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Microsoft.Exchange.WebServices.Data;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Clears and rebuilds every Schedule row of the level mySl, then publishes it. special,
        /// special1 and gp are passed unchanged to creeSElementSpecial, and only for elements
        /// created on days that are meant to carry content. Days meant to be silent get an element
        /// that holds only the main volume media item. mySl.tvtcond may be changed in place (0
        /// becomes 127). Every exception in the rebuild is logged and swallowed, so callers get no
        /// signal of failure.
        /// </summary>
        private void creeSchedule2(myViewBag v, QuaviZo.sources.ScheduleLevels mySl, bool mustPublish, int special = 0, int special1 = 0, QuaviZo.sources.TVTAwesomiumParams gp = null)
        {
            // Declared outside the try so it keeps the level's full name while the generated
            // folders are deleted.
            string path2 ="";
            try
            {
                // Overwrites the argument, so every run that reaches the end of the rebuild
                // publishes, whatever the caller passed.
                mustPublish = true;
                // An empty name means the level's folder cannot be located, so no folder is
                // deleted.
                path2 = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, mySl.compteur);
                if (path2 != "")
                {
                    AjouteDebug("creeSchedule2 delete " + mediasDir + "\\schedules\\" + path2);
                    // Deleting these folders before the rebuild means stale generated content
                    // cannot outlive the new schedules. The same relative path is removed under
                    // several roots.
                    v.myTVTHelper.TVT.deleteContentDirectory(mediasDir + "\\schedules\\" + path2);
                    AjouteDebug("creeSchedule2 delete " + TVToolsDir + "\\trans\\schedules\\" + path2);
                    v.myTVTHelper.TVT.deleteContentDirectory(TVToolsDir + "\\trans\\schedules\\" + path2);
                    v.myTVTHelper.TVT.deleteContentDirectory(mediasDir + "\\trans\\schedules\\" + path2);
                    // tvtslideDir is optional; an empty value skips that root.
                    if (tvtslideDir != "")
                    {
                        AjouteDebug("creeSchedule2 delete " + tvtslideDir + "\\" + path2);
                        v.myTVTHelper.TVT.deleteContentDirectory(tvtslideDir + "\\" + path2);
                    }
                }
            }
            catch { }
            // A separate try is used so that a failed folder deletion, swallowed above, never
            // stops the schedule rebuild.
            try
            {
                // Daily levels (masterMode 0) stop here, after their folders are cleared: their
                // schedules are left untouched and nothing is published.
                if (mySl.masterMode==0 ) return;
                int day;
                QuaviZo.sources.SElement mySE;
                // Finds the "Main Volume Control.xml" media item under "Principales" under the
                // company's root item. Days that are not ticked get this item as their only
                // content.
                int rootMediaItemScheduleID = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 3);
                QuaviZo.sources.MediaItems mi = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Principales", rootMediaItemScheduleID, 3, false);
                QuaviZo.sources.MediaItems mi1 = null;
                if (mi != null)
                {
                    AjouteDebug("creeSchedule miCom!=null");
                    mi1 = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Main Volume Control.xml", mi.compteur, 3, false);
                    if (mi1 == null)
                    {
                        AjouteDebug("creeSchedule miCom1==null");
                        // Without the main volume item, no silent day can be built, so the method
                        // gives up before touching any schedule and before publishing.
                        return;
                    }
                }
                else
                {
                    AjouteDebug("creeSchedule miCom==null");
                    return;
                }
                int begHour, endHour;
                // timeSlot packs the window into one int: begHour is the low byte divided by 2,
                // and endHour is everything from bit 16 up. Example: 20*65536 + 16 = 1310736 gives
                // begHour 8 and endHour 20. An hour outside 0 to 23 makes the DateTime
                // constructors below throw into the catch.
                int timeSlotCompacted = mySl.timeSlot;

                if (timeSlotCompacted == 0)
                {
                    // With no slot stored, the window runs from 03:00 to 03:00 on the next day,
                    // which is a full 24 hours.
                    begHour = 3;
                    endHour = 3;
                }
                else
                {
                    begHour = (timeSlotCompacted & 255) / 2;
                    endHour = timeSlotCompacted / 65536;
                }
                
                AjouteDebug("creeSchedule2 delete mySl.masterMode=" + mySl.masterMode);
                // masterMode 1 is the daily mode: one schedule dated 1900-01-01 with SType 0
                // serves the whole level.
                if (mySl.masterMode == 1)
                {
                    QuaviZo.sources.Schedule sOK = null;
                    // Dates in 1900 serve only as keys. 1900-01-01 marks the single daily
                    // schedule, and 1900-02-01 plus N marks weekday slot N.
                    QuaviZo.sources.Schedule ssType0 = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(new DateTime(1900, 1, 1), -2, mySl.compteur);
                    // With no daily schedule yet, the code tries to convert an existing weekday
                    // schedule into it, so that schedule's content is kept.
                    if (ssType0 == null)
                    {
                        var s = "getScheduleContent sOK =null";
                        AjouteDebug(s);
                        QuaviZo.sources.Schedule ss;
                        DateTime debDate = new DateTime(1900, 2, 1);
                        // The first pass prefers the weekday schedule flagged SType 1, which is
                        // the one that acts as the default.
                        for (day = 0; day < 7; day++)
                        {
                            debDate = new DateTime(1900, 2, day + 1);
                            ss = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(debDate, -2, mySl.compteur);
                            if (ss != null)
                            {
                                if (ss.SType == 1)
                                {
                                    AjouteDebug("getScheduleContent sType=1 trouve");
                                    sOK = ss;
                                    break;
                                }
                            }
                        }
                        if (sOK!=null && sOK.SType==1)
                        {
                            AjouteDebug("getScheduleContent sType=1 trouve2");
                        }
                        else
                        {
                            // If no SType 1 schedule exists, the first weekday schedule found, in
                            // slot order, is reused instead.
                            for (day = 0; day < 7; day++)
                            {
                                debDate = new DateTime(1900, 2, day + 1);
                                ss = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(debDate, -2, mySl.compteur);
                                if (ss != null)
                                {
                                    AjouteDebug("getScheduleContent sType=1 trouve3");
                                    sOK = ss;
                                    break;
                                }
                            }
                        }

                        // sk stays 0 when there is nothing to reuse. It is then passed to the
                        // level-wide delete as the id to keep.
                        int sk = 0;
                        if(sOK != null)
                        {
                            AjouteDebug("getScheduleContent sType=1 trouve4");
                            sk = sOK.CompteurS;
                            // Moving the reused schedule to 1900-01-01 with SType 0 turns it into
                            // the daily schedule while keeping its elements.
                            sOK.SDay = new DateTime(1900, 1, 1, 0, 0, 0);
                            sOK.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                            sOK.SType = 0;
                            v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sOK, v.tvtUser.Compteur);
                            ssType0 = sOK;
                        }
                        AjouteDebug("creeSchedule2 delete P1");
                         // Removes the level's other schedules, sparing the one with id sk. It
                         // runs only when no daily schedule existed before.
                         v.myTVTHelper.TVT.tvtEVW.deleteAllSchedulesForLevel2SQL(mySl.compteur, sk);
                    }
                    else
                    {
                        AjouteDebug("creeSchedule2 delete P2");
                    }
                    // Still null only when the level had no schedule at all. A fresh daily
                    // schedule with one window element is created then; a converted or existing
                    // one is left as it is.
                    if (ssType0 == null)
                    {
                        var s = "getScheduleContent sType=1 trouve5";
                        AjouteDebug(s);
                        ssType0 = new QuaviZo.sources.Schedule();
                        ssType0.SDay = new DateTime(1900, 1, 1, 0, 0, 0);
                        ssType0.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                        ssType0.SLevel = mySl.compteur;
                        v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ssType0, v.tvtUser.Compteur);
                        mySE = new QuaviZo.sources.SElement();
                        mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                        // An end hour that is not after the start hour is placed on the next day,
                        // so the window crosses midnight. Example: begHour 22 and endHour 6 run
                        // from 22:00 to 06:00 the next day.
                        if(endHour <= begHour)
                        {
                            mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                        }
                        else
                        {
                            mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                        }
                        mySE.ScheduleID = ssType0.CompteurS;
                        // creeSElementSQL is called before creeSElementSpecial because the special
                        // call receives the element after the store has filled it.
                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);
                        if (special != 0)
                        {
                            this.creeSElementSpecial(v, ref mySE, special, special1, gp);
                        }
                    }
                }
                else
                {
                    // Weekly mode: the presence of a daily schedule at 1900-01-01 means the level
                    // is being switched from daily to weekly.
                    DateTime debDate = new DateTime(1900, 1, 1);
                    QuaviZo.sources.Schedule ssType0 = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(debDate, -2, mySl.compteur);
                    bool doitNew = true;
                    int oldType = 0;
                    List<QuaviZo.sources.Schedule> tabList = new List<QuaviZo.sources.Schedule>();
                    // The old daily schedule becomes the slot-1 schedule with SType 1, after every
                    // other schedule of the level is removed. tabList then holds it at index 0 and
                    // null for slots 2 to 7.
                    if(ssType0 != null)
                    {
                        AjouteDebug("creeSchedule2 delete P3");
                        v.myTVTHelper.TVT.tvtEVW.deleteAllSchedulesForLevel2SQL(mySl.compteur, ssType0.CompteurS);
                        doitNew = true;
                        tabList.Add(ssType0);
                        ssType0.SDay = new DateTime(1900, 2, 1, 0, 0, 0);
                        ssType0.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                        ssType0.SType = 1;
                        v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ssType0, v.tvtUser.Compteur);
                        // tabList always ends with seven entries, one per weekday slot, so the
                        // loops below can index it by day.
                        for (day = 1; day < 7; day++)
                        {
                            tabList.Add(null);
                        }
                        doitNew = false;
                    }
                    else
                    {
                        // Collects the existing weekday schedules by slot. A slot with no schedule
                        // holds null, and finding any schedule at all switches to the reuse path.
                        QuaviZo.sources.Schedule ss;
                        debDate = new DateTime(1900, 2, 1);
                        for (day = 0; day < 7; day++)
                        {
                            debDate = new DateTime(1900, 2, day + 1);
                            ss = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(debDate, -2, mySl.compteur);
                            if (ss != null)
                            {
                                tabList.Add(ss);
                                doitNew=false;
                                if (ss.SType == 1)
                                {
                                    AjouteDebug("getScheduleContent sType=1 trouve");
                                    // oldType records the slot number, counted from 1, of the last
                                    // SType 1 schedule found.
                                    oldType = day + 1; ;
                                }
                            }
                            else
                            {
                                tabList.Add(null);
                            }
                        }
                        // With no schedule in any slot, the level is wiped with id 0 as the id to
                        // keep before all seven slots are built from scratch.
                        if (doitNew)
                        {
                            AjouteDebug("creeSchedule2 delete P4");
                            v.myTVTHelper.TVT.tvtEVW.deleteAllSchedulesForLevelSQL(mySl.compteur, 0); // atention scheduleLevel null !!!
                        }
                    }
                    AjouteDebug("creeSchedule2 doitNew=" + doitNew);
                    if (doitNew)
                    {
                        // A zero mask is treated as 127 (all seven day bits set), so every day
                        // counts as ticked. The change is written to the caller's mySl.
                        if (mySl.tvtcond == 0) mySl.tvtcond = 127;
                        bool doitMettreType1 = false;

                        for (day = 0; day < 7; day++)
                        {
                            int calcDay = 0;
                            // Maps slot index to a day bit: slots 0 to 5 use bits 2, 4, 8, 16, 32
                            // and 64, and slot 6 uses bit 1. Example: slot 6 tests tvtcond & 1.
                            switch (day)
                            {
                                case 0:
                                    calcDay = 2;
                                    break;
                                case 1:
                                    calcDay = 4;
                                    break;
                                case 2:
                                    calcDay = 8;
                                    break;
                                case 3:
                                    calcDay = 16;
                                    break;
                                case 4:
                                    calcDay = 32;
                                    break;
                                case 5:
                                    calcDay = 64;
                                    break;
                                case 6:
                                    calcDay = 1;
                                    break;
                            }
                            // A day not ticked in tvtcond gets a schedule whose element holds only
                            // the main volume media item, with typeSEI 3.
                            if ((mySl.tvtcond & calcDay) == 0)
                            {
                                AjouteDebug("creeSchedule i=" + day + " pas coché");
                                QuaviZo.sources.Schedule ss = new QuaviZo.sources.Schedule();
                                ss.SDay = new DateTime(1900, 2, day+1, 0, 0, 0);
                                ss.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                                ss.SLevel = mySl.compteur;
                                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss, v.tvtUser.Compteur);
                                mySE = new QuaviZo.sources.SElement();
                                mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                if (endHour <= begHour)
                                {
                                    mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                }
                                else
                                {
                                    mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                }
                                mySE.ScheduleID = ss.CompteurS;
                                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);
                                QuaviZo.sources.SEItem mySEItem = new QuaviZo.sources.SEItem();
                                // CompteurSEI 0 leaves the new item's id to be set by
                                // creeSEItemSQL.
                                mySEItem.CompteurSEI = 0;
                                mySEItem.MediaItemID = mi1.compteur; // le main volume
                                mySEItem.typeSEI = 3;
                                mySEItem.SEID = mySE.CompteurSE;
                                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref mySEItem, v.tvtUser.Compteur);
                            }
                            else
                            {
                                AjouteDebug("creeSchedule i=" + day + " coché");
                                // A day ticked in both tvtcond and tvtcond2 gets its own schedule
                                // with a content element, plus the special elements when special
                                // is not 0.
                                if ((mySl.tvtcond2 & calcDay) != 0)
                                {
                                    QuaviZo.sources.Schedule ss = new QuaviZo.sources.Schedule();
                                    ss.SDay = new DateTime(1900, 2, day+1, 0, 0, 0);
                                    ss.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                                    ss.SLevel = mySl.compteur;
                                    v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss, v.tvtUser.Compteur);
                                    mySE = new QuaviZo.sources.SElement();
                                    mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                    if (endHour <= begHour)
                                    {
                                        mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                    }
                                    else
                                    {
                                        mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                    }
                                    mySE.ScheduleID = ss.CompteurS;
                                    v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);
                                    if (special != 0)
                                    {
                                        this.creeSElementSpecial(v, ref mySE, special, special1, gp);
                                    }
                                }
                                else
                                {
                                    // Among ticked days absent from tvtcond2, only the first gets
                                    // a schedule, with SType 1. Later such days get none. Example:
                                    // tvtcond 127 and tvtcond2 0 give a single SType 1 schedule in
                                    // slot 0.
                                    if (!doitMettreType1)
                                    {
                                        doitMettreType1 = true;
                                        // cas spécial si on a rien coché sauf un jour , on fait le sType1 puis les autres
                                        AjouteDebug("creeSchedule i=" + day + " par défaut");
                                        QuaviZo.sources.Schedule ss = new QuaviZo.sources.Schedule();
                                        ss.SDay = new DateTime(1900, 2, day+1, 0, 0, 0);
                                        ss.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                                        ss.SLevel = mySl.compteur;
                                        ss.SType = 1;
                                        v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss, v.tvtUser.Compteur);
                                        mySE = new QuaviZo.sources.SElement();
                                        mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                        // Assigns the start time a second time with the same
                                        // value, so it has no further effect.
                                        mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                        if (endHour <= begHour)
                                        {
                                            mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                        }
                                        else
                                        {
                                            mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                        }
                                        mySE.ScheduleID = ss.CompteurS;
                                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);
                                        if (special != 0)
                                        {
                                            this.creeSElementSpecial(v, ref mySE, special, special1, gp);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reuse path: existing schedules in tabList are kept, deleted or converted
                        // slot by slot, so content already entered is not lost.
                        AjouteDebug("creeSchedule cas complexe");
                        // ss holds the one SType 1 schedule kept for reuse. It is filled from the
                        // first SType 1 schedule met, in slot order, on an unticked or doubly
                        // ticked day.
                        QuaviZo.sources.Schedule ss = null;
                        bool doitMettreType1 = false;
                        for (day = 0; day < 7; day++)
                        {
                            int calcDay = 0;
                            switch (day)
                            {
                                case 0:
                                    calcDay = 2;
                                    break;
                                case 1:
                                    calcDay = 4;
                                    break;
                                case 2:
                                    calcDay = 8;
                                    break;
                                case 3:
                                    calcDay = 16;
                                    break;
                                case 4:
                                    calcDay = 32;
                                    break;
                                case 5:
                                    calcDay = 64;
                                    break;
                                case 6:
                                    calcDay = 1;
                                    break;
                            }
                            if ((mySl.tvtcond & calcDay) == 0)
                            {
                                // on a pas coché cette date, on l'convertit en type1 si necessaire
                                AjouteDebug("creeSchedule i=" + day + " pas coché");
                                
                                // On an unticked day, the first SType 1 schedule is kept in ss for
                                // a later slot. Any other schedule in the slot is deleted before
                                // the slot is rebuilt with a main volume element.
                                if( (tabList[day]) != null)
                                {
                                    if (tabList[day].SType == 1)
                                    {
                                        if (ss == null) ss = tabList[day];
                                        else
                                        {
                                            AjouteDebug("creeSchedule2 delete P5");
                                            v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(tabList[day].CompteurS, v.tvtUser.Compteur);
                                        }
                                    }
                                    else
                                    {
                                        AjouteDebug("creeSchedule2 delete P6");
                                        v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(tabList[day].CompteurS, v.tvtUser.Compteur);
                                    }
                                }
                                QuaviZo.sources.Schedule ss1 = new QuaviZo.sources.Schedule();
                                ss1.SDay = new DateTime(1900, 2, day + 1, 0, 0, 0);
                                ss1.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                                ss1.SLevel = mySl.compteur;
                                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss1, v.tvtUser.Compteur);
                                mySE = new QuaviZo.sources.SElement();
                                mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                if (endHour <= begHour)
                                {
                                    mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                }
                                else
                                {
                                    mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                }
                                mySE.ScheduleID = ss1.CompteurS;
                                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);
                                QuaviZo.sources.SEItem mySEItem = new QuaviZo.sources.SEItem();
                                mySEItem.CompteurSEI = 0;
                                mySEItem.MediaItemID = mi1.compteur;
                                mySEItem.typeSEI = 3;
                                mySEItem.SEID = mySE.CompteurSE;
                                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref mySEItem, v.tvtUser.Compteur);
                            }
                            else
                            {                                
                                // on a coché cette date
                                AjouteDebug("creeSchedule i=" + day + " coché");
                                // Ticked in both masks: an existing schedule in the slot is kept,
                                // and a new one is created only when the slot is empty or holds
                                // the first SType 1 schedule.
                                if ((mySl.tvtcond2 & calcDay) != 0)
                                {
                                    //si dans le jour programmé ...
                                    bool doitMettre = true;
                                    if (tabList[day] != null)
                                    {
                                        if (tabList[day].SType == 1)
                                        {
                                            // on le transforme en 0 si necessaire ...
                                            if (ss == null)
                                                ss = tabList[day];
                                            else
                                            {
                                                doitMettre = false;
                                                // A later SType 1 schedule in a doubly ticked slot
                                                // is turned into an ordinary SType 0 schedule,
                                                // keeping its content instead of creating a new one.
                                                tabList[day].SType = 0; // ceci n'empeche pas l'édition de la liste avec le getScheduleContent car il considere que ss.SDay==null
                                                QuaviZo.sources.Schedule daySchedule = tabList[day];
                                                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref daySchedule, v.tvtUser.Compteur);
                                            }
                                        }
                                        else doitMettre = false;
                                    }
                                    if (doitMettre)
                                    {
                                        QuaviZo.sources.Schedule ss1 = new QuaviZo.sources.Schedule();
                                        ss1.SDay = new DateTime(1900, 2, day + 1, 0, 0, 0);
                                        ss1.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                                        ss1.SLevel = mySl.compteur;
                                        v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss1, v.tvtUser.Compteur);
                                        mySE = new QuaviZo.sources.SElement();
                                        mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                        if (endHour <= begHour)
                                        {
                                            mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                        }
                                        else
                                        {
                                            mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                        }
                                        mySE.ScheduleID = ss1.CompteurS;
                                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);
                                        if (special != 0)
                                        {
                                            this.creeSElementSpecial(v, ref mySE, special, special1, gp);
                                        }
                                    }
                                }
                                else
                                {
                                    //si c'est le sType =1 on en met un nouveau qu'on converti en sType=1
                                    if ((tabList[day]) != null)
                                    {
                                        // Ticked only in tvtcond: the first such slot must end up
                                        // holding the level's SType 1 schedule. Every other
                                        // schedule in these slots is deleted.
                                        if (tabList[day].SType == 1)
                                        {
                                            if (!doitMettreType1)
                                            {
                                                doitMettreType1 = true;
                                                // If nothing was kept yet, this slot's own SType 1
                                                // schedule stays in place.
                                                if (ss == null)
                                                {
                                                    ss = tabList[day];
                                                    doitMettreType1 = true;
                                                }
                                                else
                                                {
                                                    AjouteDebug("creeSchedule2 delete P7");
                                                    // If another SType 1 schedule was kept earlier, this
                                                    // slot's copy is deleted and the kept one is moved
                                                    // to this slot's date.
                                                    v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(tabList[day].CompteurS, v.tvtUser.Compteur);
                                                    ss.SDay = new DateTime(1900, 2, day + 1, 0, 0, 0);
                                                    ss.SType = 1;
                                                    v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss, v.tvtUser.Compteur);
                                                }
                                            }
                                            else
                                            {
                                                AjouteDebug("creeSchedule2 delete P8");
                                                v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(tabList[day].CompteurS, v.tvtUser.Compteur);
                                            }
                                        }
                                        else
                                        {
                                            // A non-SType 1 schedule in a slot ticked only in
                                            // tvtcond is always deleted. Only the SType 1 default
                                            // may occupy such slots.
                                            v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(tabList[day].CompteurS, v.tvtUser.Compteur);
                                        }
                                    }
                                    else
                                    {
                                        // cas spécial si on a rien coché sauf un jour , on fait le sType1 puis les autres
                                        if (!doitMettreType1)
                                        {
                                            // An empty slot that is the first one ticked only in
                                            // tvtcond either receives the kept SType 1 schedule or
                                            // gets a new SType 1 schedule with a window element.
                                            // Later empty slots of this kind stay empty.
                                            doitMettreType1 = true;
                                            if (ss != null)
                                            {
                                                ss.SDay = new DateTime(1900, 2, day + 1, 0, 0, 0);
                                                ss.SType = 1;
                                                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss, v.tvtUser.Compteur);
                                            }
                                            else
                                            {
                                                QuaviZo.sources.Schedule ss1 = new QuaviZo.sources.Schedule();
                                                ss1.SDay = new DateTime(1900, 2, day + 1, 0, 0, 0);
                                                ss1.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                                                ss1.SType = 1;
                                                ss1.SLevel = mySl.compteur;
                                                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref ss1, v.tvtUser.Compteur);
                                                mySE = new QuaviZo.sources.SElement();
                                                mySE._StartTime = new DateTime(1900, 1, 1, begHour, 0, 0);
                                                if (endHour <= begHour)
                                                {
                                                    mySE._EndTime = new DateTime(1900, 1, 2, endHour, 0, 0);
                                                }
                                                else
                                                {
                                                    mySE._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                                                }
                                                mySE.ScheduleID = ss1.CompteurS;
                                                v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref mySE);

                                                if (special != 0)
                                                {
                                                    this.creeSElementSpecial(v, ref mySE, special, special1, gp);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Runs after every weekly or daily rebuild path completes. The early returns above
                // skip both this call and publishing.
                verifieStartHourSchedule(v, mySl, -1);
                if(mustPublish) publishSchedule(v, 0, mySl.compteur,0,mySl, 0, 1, "", "", "", "");

            }
            catch (Exception ex)
            {
                // The logged prefix names a different method, so search the log for that text when
                // tracing failures here.
                AjouteDebug("scheduleLevelsRenameLevel Exception error:" + ex.Message);
            }

        }
        /// <summary>
        /// Adds an Allow rule for Read on the file at path for the account user. It returns "" on
        /// success, and "error" when getting or setting the access control throws, for example for
        /// a missing file or an unknown account.
        /// </summary>
        private string setSecurity(string path, string user)
        {
            string s;
            try
            {
                AjouteDebug("setSecurity path=" + path+" user="+user);
                var fileInfo = new System.IO.FileInfo(path);
                var fileSecurity = fileInfo.GetAccessControl();
                fileSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(user, System.Security.AccessControl.FileSystemRights.Read, System.Security.AccessControl.AccessControlType.Allow));
                // The rule takes effect only once the modified security object is written back
                // with SetAccessControl.
                fileInfo.SetAccessControl(fileSecurity);
                s = "";
            }
            catch (Exception ex)
            {
                AjouteDebug("setSecurity Exception error:" + ex.Message);
                s = "error";
            }
            return s;
        }

        /// <summary>
        /// Applies setSecurity to one fixed file path and account name, and discards the result
        /// string.
        /// </summary>
        private void testeSecurity()
        {
            try
            {
                string s = setSecurity("C:\\Medias\\videos\\zdemo\\Sample_test\\abracadabra\\cogolin.mp4", "download1");
            }
            catch (Exception ex)
            {
                AjouteDebug("testeSecurity Exception error:" + ex.Message);
            }

        }

        /// <summary>
        /// Returns the value stored for today's date in the feast table. It returns null when there
        /// is no session or the user has no email, the row's text on success, and "" when the file
        /// is missing, empty or unreadable.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public string getFeastOfTheDay()
        {
            try
            {
                var v = this.getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "")
                {
                    return null;
                }
                // The table is read from disk on every call, with no caching.
                string path = mediasDir + "\\misc\\Databases\\_default\\Vars\\fetes.xml";
                if (!System.IO.File.Exists(path))
                {
                    AjouteDebug("getFeastOfTheDay  cannot find " + path);
                }
                else
                {
                    QuaviZo.sources.myXML xmlRepsFromXMLContent0;
                    xmlRepsFromXMLContent0 = new QuaviZo.sources.myXML();
                    xmlRepsFromXMLContent0 = xmlRepsFromXMLContent0.loadMyXML(path);

                    // Requires the first field to have records, but the value itself is read from
                    // field index 3. Any exception there is logged, and "" is returned.
                    if (xmlRepsFromXMLContent0 != null && xmlRepsFromXMLContent0.fields.Count > 0 && xmlRepsFromXMLContent0.fields[0].records.Count > 0)
                    {
                        DateTime nowDateTime = DateTime.Now;
                        int nowDayOfTheYear = nowDateTime.DayOfYear;
                        // The table has 366 rows with 29 February at zero-based row 59. In
                        // non-leap years, days after 28 February shift up by one so the same date
                        // always maps to the same row. Example: 1 March is day 60 in a common year
                        // and day 61 in a leap year, and both become row 60.
                        if (!DateTime.IsLeapYear(nowDateTime.Year))
                        {
                            if (nowDayOfTheYear > 59) nowDayOfTheYear++;
                        }
                        nowDayOfTheYear--;
                        AjouteDebug("getFeastOfTheDay  count=" + xmlRepsFromXMLContent0.fields[0].records.Count+" day="+ nowDayOfTheYear);
                        // The range check keeps the computed row within the 366 rows the mapping
                        // assumes.
                        if (nowDayOfTheYear >= 0 && nowDayOfTheYear < 366)
                        {
                            string feast = xmlRepsFromXMLContent0.fields[3].records[nowDayOfTheYear].val;
                            AjouteDebug("getFeastOfTheDay  return=" + feast);
                            return feast;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("getFeastOfTheDay Exception error:" + ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Makes sure the schedule a client is about to edit exists on a weekly or daily level,
        /// creating or retyping it as needed. It returns null when there is no session or access is
        /// denied, "error" for a missing email, an unknown level or masterMode 0, and "OK"
        /// otherwise, even after a logged exception.
        /// </summary>
        [System.Web.Http.Authorize]
        [HttpPost]
        public string addSchedule(int scheduleLevelId, int day)
        {
            //deux cas possibles, soit le planning est un quotidien et on le prend tel quel, soit il est mensuel ou hebdomadaire
            // il faut dans chaque cas , pour les jours non cochés soit creer un planning ou prendre l'existant et le mettre en 1 ...
            AjouteDebug("addSchedule scheduleLevelId=" + scheduleLevelId + " day=" + day);
            try
            {
                var v = this.getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "")
                {
                    return "error";
                }
                // The check uses mode 1 and rejects levels this user may not reach before anything
                // is read or written.
                if (!verifieSiScheduleLevelEstAccessible(v, scheduleLevelId,1))
                {
                    AjouteDebug("addSchedule id=" + scheduleLevelId + " not accessible for user " + v.userEmail);
                    return null;
                }

                // Only the first level returned is used. The lookup is filtered by
                // scheduleLevelId.
                var scheduleLevelsList = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, scheduleLevelId, 0, "");
                if (scheduleLevelsList == null || scheduleLevelsList.Count == 0)
                {
                    AjouteDebug("addSchedule cannot find scheduleLevel " + scheduleLevelId);
                    return "error";
                }
                var mySl = scheduleLevelsList[0];
                // putArgument runs before masterMode and tvtcond are read, so those fields reflect
                // its result.
                mySl.putArgument();
                if (mySl.masterMode == 0)
                {
                    AjouteDebug("addSchedule for " + mySl.fullName + "  Cannot handle daily schedule in webaccess");
                    return "error";
                }

                AjouteDebug("addSchedule mySl.masterMode=" + mySl.masterMode);
                QuaviZo.sources.Schedule sOK = null;
                // Daily mode needs only the 1900-01-01 schedule; an existing one is left
                // unchanged.
                if (mySl.masterMode == 1)
                {
                    sOK = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(new DateTime(1900, 1, 1), -2, scheduleLevelId);
                    if (sOK == null)
                    {
                        AjouteDebug("addSchedule must create schedule.xml");
                        sOK = new QuaviZo.sources.Schedule();
                        sOK.SDay = new DateTime(1900, 1, 1, 0, 0, 0);
                        sOK.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                        sOK.SLevel = scheduleLevelId;
                        v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sOK, v.tvtUser.Compteur);
                    }
                    else
                    {
                        // nothing to do in masterMode=1
                    }
                }
                else
                {
                    // day 0 asks for the level's default SType 1 schedule, which is placed in the
                    // first ticked slot.
                    if (day == 0)
                    {
                        // cas spécial quand on a rien coché , on fait le planning.xml qu'on converti en SType=1
                        int iday = 0;
                        if (mySl.tvtcond != 0)
                        {
                            // Uses the same slot-to-bit mapping as creeSchedule2: slot 0 is bit 2,
                            // through slot 5 at bit 64, and slot 6 is bit 1. The first set bit
                            // found, in slot order, decides the slot.
                            for (int day0 = 0; day0 < 7; day0++)
                            {
                                int calcDay = 0;
                                switch (day0)
                                {
                                    case 0:
                                        calcDay = 2;
                                        break;
                                    case 1:
                                        calcDay = 4;
                                        break;
                                    case 2:
                                        calcDay = 8;
                                        break;
                                    case 3:
                                        calcDay = 16;
                                        break;
                                    case 4:
                                        calcDay = 32;
                                        break;
                                    case 5:
                                        calcDay = 64;
                                        break;
                                    case 6:
                                        calcDay = 1;
                                        break;
                                }
                                if ((mySl.tvtcond & calcDay) != 0)
                                {
                                    iday = day0 + 1;
                                    break;
                                }
                            }
                        }
                        // Falls back to slot 1 when tvtcond is 0 or none of the seven day bits is
                        // set, for example a mask of 128 alone.
                        if (iday == 0) iday = 1;
                        DateTime debDate = new DateTime(1900, 2, iday);
                        sOK = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(debDate, -2, scheduleLevelId);
                        if (sOK != null)
                        {
                            if (sOK.SType == 1)
                            {
                                // on peut lui mettre les nouveaux elements ...
                            }
                            else
                            {
                                // An existing schedule in that slot is promoted to SType 1 rather
                                // than replaced, so its content is kept.
                                sOK.SType = 1;
                                v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sOK, v.tvtUser.Compteur);
                            }

                        }
                        else
                        {
                            sOK = new QuaviZo.sources.Schedule();
                            sOK.SDay = new DateTime(1900, 2, iday, 0, 0, 0);
                            sOK.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                            sOK.SLevel = scheduleLevelId;
                            sOK.SType = 1;
                            v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sOK, v.tvtUser.Compteur);
                        }
                    }
                    else
                    {
                        // planning d'un jour déja existant qu'on duplique en mettant le type=0 a tous les autres ...
                        DateTime debDate = new DateTime(1900, 2, day);
                        // For a non-zero day, day is the 1-based weekday slot. A value outside 1
                        // to 28 makes the DateTime constructor throw, because February 1900 has 28
                        // days; the exception is logged, and "OK" is still returned.
                        sOK = v.myTVTHelper.TVT.tvtEVW.trouveExactScheduleSQL(debDate, -2, scheduleLevelId);
                        // A missing slot schedule is created with the default SType, not SType 1.
                        if (sOK == null)
                        {
                            sOK = new QuaviZo.sources.Schedule();
                            sOK.SDay = new DateTime(1900, 2, day, 0, 0, 0);
                            sOK.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                            sOK.SLevel = scheduleLevelId;
                            v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref sOK, v.tvtUser.Compteur);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("addSchedule Exception error:" + ex.Message);
            }
            // Reached both after success and after a caught exception, so "OK" alone does not show
            // the schedule was stored.
            return "OK";
        }

    }
}
