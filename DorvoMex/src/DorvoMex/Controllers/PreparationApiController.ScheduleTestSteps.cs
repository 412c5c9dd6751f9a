/*
 * Builds, changes and checks schedule test data for one schedule level, and walks a level tree for
 * the snapshot-based paste of start and end hours. setupTestState writes a scenario's starting
 * state: it deletes the level's schedules, creates default, special and inactive-day schedules
 * with timeblocks and items, then updates the level's flags. applyTestModification turns the
 * scenario's day mask and hours into a TELREVEXAwesomiumParams and calls
 * pasteScheduleStartAndEndHours_SnapshotRebuild. verifyTestResult reads the level back and
 * compares it with the scenario, and all three append to one shared StringBuilder log.
 * ProcessLevel and RecurseChildren visit a level and then its descendants, running snapshot,
 * calculation and rebuild on each, with the processed and skipped counters passed by ref through
 * the whole walk.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using DorvoMex.Models;
using QuaviZo.sources;
using ChilkatDll = Chilkat;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        // ============================================================
        // PASTESCHEDULESTARTANDENDHOURS SNAPSHOT REBUILD ACTION
        // Architecture: Snapshot → Calculate → Rebuild
        // ============================================================

        // ============================================================
        // TEST HELPER METHODS
        // ============================================================

        /// <summary>
        /// Set up a ScheduleLevel and its Schedules for testing.
        /// In LEVELPARAM mode: includes Timeblocks and SEItems for both default and day schedules.
        /// </summary>
        private bool setupTestState(myViewBag v, int levelId,
            ScheduleTestScenario scenario, StringBuilder logBuilder)
        {
            // Every step below runs inside one try. An exception anywhere is logged and returned
            // as false, and this method does not undo writes made before it, such as the schedules
            // already deleted.
            try
            {
                // 1. Get the ScheduleLevels
                var scheduleLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(
                    v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, levelId, 0, "");
                // Setup fails without writing anything when the level cannot be loaded. Only the
                // first returned entry is used as the level.
                if (scheduleLevels == null || scheduleLevels.Count == 0)
                    return false;

                ScheduleLevels sl = scheduleLevels[0];
                // putArgument is called right after loading and before any field of sl is read or
                // assigned. verifyTestResult and ProcessLevel repeat the same
                // load-then-putArgument pair.
                sl.putArgument();

                // 2. Delete all existing Schedules for this level
                var existingSchedules = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getAllSchedulesSQL(levelId);
                // Deletes every schedule now stored for the level so the scenario starts from
                // none, passing the current user's Compteur to each delete.
                foreach (var sch in existingSchedules)
                {
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.detruitScheduleSQL(sch.CompteurS, v.telrevexUser.Compteur);
                }
                logBuilder.AppendLine("      Deleted " + existingSchedules.Count + " existing schedule(s)");

                // Day helper data: (mask bit index, name)
                int[] dayMasks = new int[] { 2, 4, 8, 16, 32, 64, 1 };
                // Index i in dayMasks and dayNames is the same day, Monday first. Index 0 is Lun
                // with bit 2, index 5 is Sam with bit 64 and index 6 is Dim with bit 1, so a full
                // week is 0x7F (127).
                string[] dayNames = new string[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" };

                // Test media IDs (from existing production data)
                int[] testMediaIds = new int[] { 36662, 114804, 114827, 118990 };
                // The addTestItems lambda captures mediaIndex, and nothing resets it, so IDs keep
                // rotating across every SElement made in this call. The first element gets 36662
                // and 114804, the second 114827 and 118990, and the third wraps back to 36662.
                int mediaIndex = 0; // Used to cycle through different media IDs for each SEItem

                // Main Volume Control item ID (from existing production data)
                int mainVolumeControlId = 7906;

                // Helper to add test SEItems to a SElement (2 items per SElement, different media)
                Func<SElement, string> addTestItems = (se) =>
                {
                    // Each call writes exactly two SEItems into the given SElement and returns
                    // their media IDs as text such as "[36662,114804]" for the log. The SElement
                    // must already be created so that its CompteurSE is set.
                    var itemValues = new System.Collections.Generic.List<string>();
                    for (int o = 0; o < 2; o++)
                    {
                        var item = new SEItem();
                        item.SEID = se.CompteurSE;
                        // The modulo keeps the index inside the four test IDs however many
                        // elements are filled.
                        int mediaId = testMediaIds[mediaIndex % testMediaIds.Length];
                        item.MediaItemID = mediaId;
                        item.typeSEI = 1; // ITEMTYPE_MIDIA
                        // The two items get order 1 and 2 and each has duration 10.
                        item.order = o + 1;
                        item._duration = 10;
                        item._condSEI = "";
                        item._paramSEI = "";
                        item._FlagsWA = 0;
                        // creeSEItemSQL takes the item by ref. mediaIndex moves on only after the
                        // call returns, and a throwing create goes straight to the outer catch.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref item, v.telrevexUser.Compteur);
                        itemValues.Add(mediaId.ToString());
                        mediaIndex++;
                    }
                    return "[" + string.Join(",", itemValues) + "]";
                };

                // Helper to add Main Volume Control item (simulates real inactive day)
                Action<SElement> addMainVolumeControl = (se) =>
                {
                    // Writes one item with order 1 and duration 0 that points at
                    // mainVolumeControlId, unlike addTestItems, which writes two media items. The
                    // SElement must already exist.
                    var item = new SEItem();
                    item.SEID = se.CompteurSE;
                    item.MediaItemID = mainVolumeControlId;
                    item.typeSEI = 3; // ITEMTYPE_MUSICALINSTRUMENT
                    item.order = 1;
                    item._duration = 0;
                    item._condSEI = "";
                    item._paramSEI = "";
                    item._FlagsWA = 0;
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref item, v.telrevexUser.Compteur);
                };

                // This is true only for a non-null, non-empty InitialDefaultTimeblocks. It decides
                // whether those timeblocks replace the single InitialStartHour-InitialEndHour
                // block, and which branch computes timeSlot further down.
                bool hasDefaultTimeblocks = scenario.InitialDefaultTimeblocks != null &&
                    scenario.InitialDefaultTimeblocks.Count > 0;

                // An InitialMasterMode other than 1 or 2 creates no default or special schedule.
                // Only the inactive-day schedules and the level fields below are written.
                if (scenario.InitialMasterMode == 1)
                {
                    // Mode 1: Single default schedule (SType=1)
                    // Has full content (SElement + SEItem with media)
                    Schedule defaultSchedule = new Schedule();
                    defaultSchedule.SName = "schedule.xml";
                    // In mode 1 the single default schedule is dated 1900-01-01, which
                    // verifyTestResult labels as Default. Day-specific schedules use February 1900
                    // instead.
                    defaultSchedule.SDay = new DateTime(1900, 1, 1);
                    defaultSchedule.SLevel = levelId;
                    defaultSchedule.SType = 1; // SCHEDULE_TYPE_DEFAULT
                    defaultSchedule.SDValid = DateTime.Now;
                    defaultSchedule.lastModified = DateTime.Now;
                    defaultSchedule.faitArgument();
                    // The SElements below read defaultSchedule.CompteurS after this ref call, so
                    // they link to whatever counter the call leaves in the object.
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref defaultSchedule, v.telrevexUser.Compteur);

                    if (hasDefaultTimeblocks)
                    {
                        // Create multiple timeblocks for default schedule
                        logBuilder.AppendLine("      Created default schedule with " + scenario.InitialDefaultTimeblocks.Count + " timeblock(s):");
                        // Creates one SElement per scenario timeblock, each with two test items.
                        // Times sit on the date 1900-01-01, and only their hour and minute matter.
                        foreach (var tb in scenario.InitialDefaultTimeblocks)
                        {
                            var se = new SElement();
                            se.ScheduleID = defaultSchedule.CompteurS;
                            // DateTime throws for an hour above 23 or a minute above 59, so an
                            // EndHour of 24 ends setup through the catch with false.
                            se._StartTime = new DateTime(1900, 1, 1, tb.StartHour, tb.StartMin, 0);
                            se._EndTime = new DateTime(1900, 1, 1, tb.EndHour, tb.EndMin, 0);
                            se.paramSE = "";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref se);
                            string content = addTestItems(se);
                            // Minutes print with two digits, so a block from 8,0 to 12,30 logs as
                            // 8h00-12h30.
                            logBuilder.AppendLine("        - " + tb.StartHour + "h" + tb.StartMin.ToString("D2") + "-" + tb.EndHour + "h" + tb.EndMin.ToString("D2") + " content=" + content);
                        }
                    }
                    else
                    {
                        // Single default timeblock
                        var seDefault = new SElement();
                        seDefault.ScheduleID = defaultSchedule.CompteurS;
                        // Makes a whole-hour block from InitialStartHour to InitialEndHour; for
                        // example, 8 and 20 give 08:00 to 20:00.
                        seDefault._StartTime = new DateTime(1900, 1, 1, scenario.InitialStartHour, 0, 0);
                        seDefault._EndTime = new DateTime(1900, 1, 1, scenario.InitialEndHour, 0, 0);
                        seDefault.paramSE = "";
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref seDefault);
                        string content = addTestItems(seDefault);
                        logBuilder.AppendLine("      Created default schedule " + scenario.InitialStartHour + "h-" + scenario.InitialEndHour + "h content=" + content);
                    }
                }
                else if (scenario.InitialMasterMode == 2)
                {
                    // Mode 2: Create default schedule on specified days (with optional hours)
                    // Parse tvtcond to find which days should have the default schedule
                    int defaultDayIndex = -1;
                    // Looks for the first day, Monday first, that is set in InitialTvtcond but
                    // clear in InitialTvtcond2. For example, tvtcond 0x7F with tvtcond2 0x02 skips
                    // Lun (bit 2 is set in both) and picks Mar, index 1.
                    for (int i = 0; i < 7; i++)
                    {
                        if ((scenario.InitialTvtcond & dayMasks[i]) != 0 && (scenario.InitialTvtcond2 & dayMasks[i]) == 0)
                        {
                            defaultDayIndex = i;
                            break;
                        }
                    }

                    // If no such day found, just pick the first enabled day
                    if (defaultDayIndex < 0)
                    {
                        // This fallback runs when every enabled day is also set in tvtcond2, and
                        // it takes the first day set in InitialTvtcond. With tvtcond 0 neither
                        // loop finds a day, and no default schedule is created.
                        for (int i = 0; i < 7; i++)
                        {
                            if ((scenario.InitialTvtcond & dayMasks[i]) != 0)
                            {
                                defaultDayIndex = i;
                                break;
                            }
                        }
                    }

                    if (defaultDayIndex >= 0)
                    {
                        Schedule defaultSchedule = new Schedule();
                        defaultSchedule.SName = "schedule.xml";
                        // Day-specific dates use February 1900 with day = index + 1, so Lun is
                        // 1900-02-01 and Dim is 1900-02-07. verifyTestResult decodes the same
                        // mapping.
                        defaultSchedule.SDay = new DateTime(1900, 2, defaultDayIndex + 1);
                        defaultSchedule.SLevel = levelId;
                        defaultSchedule.SType = 1; // SCHEDULE_TYPE_DEFAULT
                        defaultSchedule.SDValid = DateTime.Now;
                        defaultSchedule.lastModified = DateTime.Now;
                        defaultSchedule.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref defaultSchedule, v.telrevexUser.Compteur);

                        // Handles timeblocks as in mode 1, but the schedule is dated on the chosen
                        // day.
                        if (hasDefaultTimeblocks)
                        {
                            logBuilder.AppendLine("      Created default schedule on " + dayNames[defaultDayIndex] + " with " + scenario.InitialDefaultTimeblocks.Count + " timeblock(s):");
                            foreach (var tb in scenario.InitialDefaultTimeblocks)
                            {
                                var se = new SElement();
                                se.ScheduleID = defaultSchedule.CompteurS;
                                se._StartTime = new DateTime(1900, 1, 1, tb.StartHour, tb.StartMin, 0);
                                se._EndTime = new DateTime(1900, 1, 1, tb.EndHour, tb.EndMin, 0);
                                se.paramSE = "";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref se);
                                string content = addTestItems(se);
                                logBuilder.AppendLine("        - " + tb.StartHour + "h" + tb.StartMin.ToString("D2") + "-" + tb.EndHour + "h" + tb.EndMin.ToString("D2") + " content=" + content);
                            }
                        }
                        else
                        {
                            var seDefault = new SElement();
                            seDefault.ScheduleID = defaultSchedule.CompteurS;
                            seDefault._StartTime = new DateTime(1900, 1, 1, scenario.InitialStartHour, 0, 0);
                            seDefault._EndTime = new DateTime(1900, 1, 1, scenario.InitialEndHour, 0, 0);
                            seDefault.paramSE = "";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref seDefault);
                            string content = addTestItems(seDefault);
                            logBuilder.AppendLine("      Created default schedule on " + dayNames[defaultDayIndex] + " " + scenario.InitialStartHour + "h-" + scenario.InitialEndHour + "h content=" + content);
                        }
                    }

                    // Create special schedules with timeblocks
                    // Check InitialSpecialDaysTimeblocks
                    if (scenario.InitialSpecialDaysTimeblocks != null)
                    {
                        // The key is a day index from 0 (Lun) to 6 (Dim) and is used for both SDay
                        // and dayNames. A key outside 0..6 throws at the date or at dayNames and
                        // ends setup with false.
                        foreach (var kvp in scenario.InitialSpecialDaysTimeblocks)
                        {
                            int dayIndex = kvp.Key;
                            var timeblocks = kvp.Value;
                            Schedule specialSchedule = new Schedule();
                            specialSchedule.SName = "schedule.xml";
                            specialSchedule.SDay = new DateTime(1900, 2, dayIndex + 1);
                            specialSchedule.SLevel = levelId;
                            // Special schedules get SType 0 and one SElement per listed timeblock,
                            // each filled with two test items.
                            specialSchedule.SType = 0; // SCHEDULE_TYPE_SPECIAL
                            specialSchedule.SDValid = DateTime.Now;
                            specialSchedule.lastModified = DateTime.Now;
                            specialSchedule.faitArgument();
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref specialSchedule, v.telrevexUser.Compteur);

                            logBuilder.AppendLine("      Created special schedule on " + dayNames[dayIndex] + " with " + timeblocks.Count + " timeblock(s):");
                            foreach (var tb in timeblocks)
                            {
                                var seSpecial = new SElement();
                                seSpecial.ScheduleID = specialSchedule.CompteurS;
                                seSpecial._StartTime = new DateTime(1900, 1, 1, tb.StartHour, tb.StartMin, 0);
                                seSpecial._EndTime = new DateTime(1900, 1, 1, tb.EndHour, tb.EndMin, 0);
                                seSpecial.paramSE = "";
                                v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref seSpecial);
                                string content = addTestItems(seSpecial);
                                logBuilder.AppendLine("        - " + tb.StartHour + "h" + tb.StartMin.ToString("D2") + "-" + tb.EndHour + "h" + tb.EndMin.ToString("D2") + " content=" + content);
                            }
                        }
                    }

                    // Create old-style special schedules (single timeblock)
                    if (scenario.InitialSpecialDays != null)
                    {
                        // The value is a (start hour, end hour) pair that gives one whole-hour
                        // block for that day.
                        foreach (var kvp in scenario.InitialSpecialDays)
                        {
                            int dayIndex = kvp.Key;
                            int startHour = kvp.Value.Item1;
                            int endHour = kvp.Value.Item2;
                            Schedule specialSchedule = new Schedule();
                            specialSchedule.SName = "schedule.xml";
                            specialSchedule.SDay = new DateTime(1900, 2, dayIndex + 1);
                            specialSchedule.SLevel = levelId;
                            specialSchedule.SType = 0; // SCHEDULE_TYPE_SPECIAL
                            specialSchedule.SDValid = DateTime.Now;
                            specialSchedule.lastModified = DateTime.Now;
                            specialSchedule.faitArgument();
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref specialSchedule, v.telrevexUser.Compteur);

                            var seSpecial = new SElement();
                            seSpecial.ScheduleID = specialSchedule.CompteurS;
                            seSpecial._StartTime = new DateTime(1900, 1, 1, startHour, 0, 0);
                            seSpecial._EndTime = new DateTime(1900, 1, 1, endHour, 0, 0);
                            seSpecial.paramSE = "";
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref seSpecial);
                            string content = addTestItems(seSpecial);
                            logBuilder.AppendLine("      Created special schedule on " + dayNames[dayIndex] + " " + startHour + "h-" + endHour + "h content=" + content);
                        }
                    }
                }

                // Create inactive schedules on unused days
                for (int i = 0; i < 7; i++)
                {
                    // Every day whose bit is clear in InitialTvtcond gets its own SType 0
                    // schedule, in either master mode and even when no mode matched. For example,
                    // tvtcond 0x3E leaves Sam (64) and Dim (1) clear, so two such schedules are
                    // written.
                    if ((scenario.InitialTvtcond & dayMasks[i]) == 0)
                    {
                        Schedule inactiveSchedule = new Schedule();
                        inactiveSchedule.SName = "schedule.xml";
                        inactiveSchedule.SDay = new DateTime(1900, 2, i + 1);
                        inactiveSchedule.SLevel = levelId;
                        inactiveSchedule.SType = 0; // SCHEDULE_TYPE_SPECIAL
                        inactiveSchedule.SDValid = DateTime.Now;
                        inactiveSchedule.lastModified = DateTime.Now;
                        inactiveSchedule.faitArgument();
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref inactiveSchedule, v.telrevexUser.Compteur);

                        var seInactive = new SElement();
                        seInactive.ScheduleID = inactiveSchedule.CompteurS;
                        // Use the scenario's hours if available, otherwise 8-20
                        int inactiveStart = scenario.InitialStartHour > 0 ? scenario.InitialStartHour : 8;
                        // Zero counts as unset: an InitialStartHour of 0 falls back to 8 and an
                        // InitialEndHour of 0 falls back to 20. A midnight start therefore cannot
                        // be asked for on these days.
                        int inactiveEnd = scenario.InitialEndHour > 0 ? scenario.InitialEndHour : 20;
                        seInactive._StartTime = new DateTime(1900, 1, 1, inactiveStart, 0, 0);
                        seInactive._EndTime = new DateTime(1900, 1, 1, inactiveEnd, 0, 0);
                        seInactive.paramSE = "";
                        // The block is created first so that addMainVolumeControl can attach its
                        // item to it. Because the block holds that one item, verifyTestResult
                        // counts it as having content.
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref seInactive);

                        // Mark inactive schedules with Main Volume Control (like real inactive days)
                        addMainVolumeControl(seInactive);
                        logBuilder.AppendLine("      Created inactive schedule on " + dayNames[i] + " with Main Volume Control");
                    }
                }

                // 3. Set ScheduleLevels properties
                sl.masterMode = scenario.InitialMasterMode;
                // Level fields are assigned only after all schedules exist, and sl is written back
                // in a single ScheduleLevelsUpdate further down.
                sl.tvtcond = scenario.InitialTvtcond;
                sl.tvtcond2 = scenario.InitialTvtcond2;
                // advancedMode follows tvtcond2: 0 when tvtcond2 is 0, otherwise 1.
                sl.advancedMode = (scenario.InitialTvtcond2 == 0) ? 0 : 1;

                // Calculate timeSlot from scenario timeblocks
                int minH = 24, maxH = 0;
                // The explicit InitialTimeSlotStart and End win whenever either is above zero, and
                // an end left unset then stays 0.
                if (scenario.InitialTimeSlotStart > 0 || scenario.InitialTimeSlotEnd > 0)
                {
                    // Use simple explicit timeSlot if provided
                    minH = scenario.InitialTimeSlotStart;
                    maxH = scenario.InitialTimeSlotEnd;
                }
                else if (hasDefaultTimeblocks)
                {
                    // Start hours can only lower minH and end hours can only raise maxH, starting
                    // from 24 and 0. Minutes are ignored, so an 8h30-12h45 block counts as 8 to
                    // 12.
                    foreach (var tb in scenario.InitialDefaultTimeblocks)
                    {
                        if (tb.StartHour < minH) minH = tb.StartHour;
                        if (tb.EndHour > maxH) maxH = tb.EndHour;
                    }
                    // Special-day timeblocks widen the range only in this branch, that is, only
                    // when default timeblocks exist.
                    if (scenario.InitialSpecialDaysTimeblocks != null)
                    {
                        foreach (var kvp in scenario.InitialSpecialDaysTimeblocks)
                        {
                            foreach (var tb in kvp.Value)
                            {
                                if (tb.StartHour < minH) minH = tb.StartHour;
                                if (tb.EndHour > maxH) maxH = tb.EndHour;
                            }
                        }
                    }
                }
                else
                {
                    // Without timeblocks, the range is the scenario's start and end hours, widened
                    // by any InitialSpecialDays pairs.
                    minH = scenario.InitialStartHour;
                    maxH = scenario.InitialEndHour;
                    if (scenario.InitialSpecialDays != null)
                    {
                        foreach (var kvp in scenario.InitialSpecialDays)
                        {
                            if (kvp.Value.Item1 < minH) minH = kvp.Value.Item1;
                            if (kvp.Value.Item2 > maxH) maxH = kvp.Value.Item2;
                        }
                    }
                }
                // Packs both hours into one int as 1 + minH*2 + maxH*65536. For 8 to 20 that is 1
                // + 16 + 1310720 = 1310737.
                sl.timeSlot = 1 + (minH * 2) + (maxH * 65536);

                sl.faitArgument();
                // faitArgument runs on sl just before it is written, the same order used for each
                // Schedule before updateScheduleOuCreeSQL.
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.ScheduleLevelsUpdate(sl, v.telrevexUser.Compteur);

                // The X2 format prints the masks in hex, so 127 appears as 7F.
                logBuilder.AppendLine("      ScheduleLevel: masterMode=" + sl.masterMode +
                    ", tvtcond=0x" + sl.tvtcond.ToString("X2") + ", tvtcond2=0x" + sl.tvtcond2.ToString("X2") +
                    ", timeSlot=" + sl.timeSlot + " (hours: " + minH + "-" + maxH + ")");

                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message goes into the log, not the stack trace.
                logBuilder.AppendLine("      ERROR in setup: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Call PasteScheduleStartAndEndHours_SnapshotRebuild with test parameters.
        /// </summary>
        private bool applyTestModification(myViewBag v, int levelId,
            ScheduleTestScenario scenario, StringBuilder logBuilder)
        {
            // Any exception while building the parameters, calling the action or decoding its log
            // returns false.
            try
            {
                // Build TELREVEXAwesomiumParams
                var telrevexPv = new TELREVEXAwesomiumParams();
                // var1 carries the id of the level to change.
                telrevexPv.var1 = levelId;

                // Day mask: TELREVEXAwesomiumParams.var2 is a FLAG that means "specific days", NOT a bitmask!
                // var2 = 0 means "all days" (ignore var3-var9)
                // var2 = 3 means "specific days" (use var3-var9 for Mon-Sun)
                int[] dayFlags = new int[] { 2, 4, 8, 16, 32, 64, 1 };
                // Only the exact value 127 selects all days. Any other mask, including 0 or one
                // with bits above 0x7F, goes through the per-day flags, and mask 0 gives var2 = 3
                // with every day flag at 0.
                if (scenario.ModifyDayMask == 127)
                {
                    telrevexPv.var2 = 0; // All days
                }
                else
                {
                    telrevexPv.var2 = 3; // Specific days mode
                    // var3 to var9 follow the dayFlags order from Lun to Dim, each 1 when that
                    // day's bit is in the mask and 0 otherwise. For example, mask 0x06 gives var3
                    // = 1 and var4 = 1, with the rest 0.
                    telrevexPv.var3 = (scenario.ModifyDayMask & dayFlags[0]) != 0 ? 1 : 0;
                    telrevexPv.var4 = (scenario.ModifyDayMask & dayFlags[1]) != 0 ? 1 : 0;
                    telrevexPv.var5 = (scenario.ModifyDayMask & dayFlags[2]) != 0 ? 1 : 0;
                    telrevexPv.var6 = (scenario.ModifyDayMask & dayFlags[3]) != 0 ? 1 : 0;
                    telrevexPv.var7 = (scenario.ModifyDayMask & dayFlags[4]) != 0 ? 1 : 0;
                    telrevexPv.var8 = (scenario.ModifyDayMask & dayFlags[5]) != 0 ? 1 : 0;
                    telrevexPv.var9 = (scenario.ModifyDayMask & dayFlags[6]) != 0 ? 1 : 0;
                }

                // Hours are sent as HH:00 with the minute always zero, so a ModifyStartHour of 8
                // becomes 08:00.
                telrevexPv.command1 = scenario.ModifyStartHour.ToString("D2") + ":00";
                telrevexPv.command2 = scenario.ModifyEndHour.ToString("D2") + ":00";

                logBuilder.AppendLine("      dayMask=0x" + scenario.ModifyDayMask.ToString("X2") +
                    ", hours=" + telrevexPv.command1 + "-" + telrevexPv.command2 +
                    ", deactivation=" + scenario.IsDeactivation);

                // Call the action
                var result = this.pasteScheduleStartAndEndHours_SnapshotRebuild(v, telrevexPv);

                // Check for errors
                if (result.command1 == "Error")
                {
                    // The action reports failure in its result, with command1 equal to "Error" and
                    // the text in error, rather than by throwing.
                    logBuilder.AppendLine("      ERROR: " + result.error);
                    return false;
                }

                // Decode log
                if (!string.IsNullOrEmpty(result.command2))
                {
                    // command2 holds a Base64 string of UTF-8 bytes. A malformed value makes
                    // FromBase64String throw, which lands in the catch and returns false.
                    string decodedLog = Encoding.UTF8.GetString(
                        System.Convert.FromBase64String(result.command2));
                    // Truncate long logs for readability
                    if (decodedLog.Length > 500)
                    {
                        // Logs the first 500 characters followed by "...".
                        logBuilder.AppendLine("      Result log (truncated): " + decodedLog.Substring(0, 500) + "...");
                    }
                    else
                    {
                        logBuilder.AppendLine("      Result log: " + decodedLog);
                    }
                }

                // true means only that the call returned without the "Error" marker. Whether the
                // resulting state is right is checked by verifyTestResult.
                return true;
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine("      ERROR in modification: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Verify the result of the modification.
        /// Checks both tvtcond/masterMode AND that schedules have valid content.
        /// </summary>
        private bool verifyTestResult(myViewBag v, int levelId,
            ScheduleTestScenario scenario, StringBuilder logBuilder)
        {
            try
            {
                // 1. Get final state
                var scheduleLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(
                    v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, levelId, 0, "");
                if (scheduleLevels == null || scheduleLevels.Count == 0)
                {
                    logBuilder.AppendLine("      ERROR: Cannot find ScheduleLevel");
                    return false;
                }

                var sl = scheduleLevels[0];
                sl.putArgument();

                // allOk gathers every failed check instead of returning at the first one, so the
                // log lists all mismatches for the scenario.
                bool allOk = true;

                // 2. Verify tvtcond
                if (sl.tvtcond != scenario.ExpectedTvtcond)
                {
                    logBuilder.AppendLine("      MISMATCH tvtcond: got 0x" + sl.tvtcond.ToString("X2") +
                        ", expected 0x" + scenario.ExpectedTvtcond.ToString("X2"));
                    allOk = false;
                }
                else
                {
                    logBuilder.AppendLine("      OK tvtcond=0x" + sl.tvtcond.ToString("X2"));
                }

                if (sl.tvtcond2 != scenario.ExpectedTvtcond2)
                {
                    logBuilder.AppendLine("      MISMATCH tvtcond2: got 0x" + sl.tvtcond2.ToString("X2") +
                        ", expected 0x" + scenario.ExpectedTvtcond2.ToString("X2"));
                    allOk = false;
                }
                else
                {
                    logBuilder.AppendLine("      OK tvtcond2=0x" + sl.tvtcond2.ToString("X2"));
                }

                if (sl.masterMode != scenario.ExpectedMasterMode)
                {
                    logBuilder.AppendLine("      MISMATCH masterMode: got " + sl.masterMode +
                        ", expected " + scenario.ExpectedMasterMode);
                    allOk = false;
                }
                else
                {
                    logBuilder.AppendLine("      OK masterMode=" + sl.masterMode);
                }

                // advancedMode is compared with its own expected value and is not derived from
                // tvtcond2 here.
                if (sl.advancedMode != scenario.ExpectedAdvancedMode)
                {
                    logBuilder.AppendLine("      MISMATCH advancedMode: got " + sl.advancedMode +
                        ", expected " + scenario.ExpectedAdvancedMode);
                    allOk = false;
                }
                else
                {
                    logBuilder.AppendLine("      OK advancedMode=" + sl.advancedMode);
                }

                // 3. Check schedule content (timeblocks and SEItems)
                logBuilder.AppendLine("      --- Content verification ---");
                // Reads every schedule of the level after the modification, whatever its SType.
                var allSchedules = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getAllSchedulesSQL(levelId);
                int[] dayFlags = new int[] { 2, 4, 8, 16, 32, 64, 1 };
                // dayNames7 uses the same Monday-first order as setup, so for a February 1900 date
                // the index is SDay.Day - 1.
                string[] dayNames7 = new string[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" };

                int schedulesWithContent = 0;
                int schedulesEmpty = 0;
                int totalSEItems = 0;

                foreach (var sched in allSchedules)
                {
                    // Dates that match neither January nor February 1900, or a February day above
                    // 7, keep the label "?".
                    string dayInfo = "?";
                    if (sched.SDay.Year == 1900 && sched.SDay.Month == 1)
                    {
                        dayInfo = "Default (1900-01-01)";
                    }
                    else if (sched.SDay.Year == 1900 && sched.SDay.Month == 2)
                    {
                        int dayIdx = sched.SDay.Day - 1;
                        // The literal "0" prefix gives a valid two-digit day because Day is 1 to 7
                        // inside this check.
                        if (dayIdx >= 0 && dayIdx < 7)
                            dayInfo = dayNames7[dayIdx] + " (1900-02-0" + sched.SDay.Day + ")";
                    }

                    // Load SElements with items
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSElementOfScheduleSQL(sched);

                    // The read fills sched.sel in place. A schedule with no SElements counts in
                    // schedulesEmpty and fails the check.
                    if (sched.sel == null || sched.sel.Count == 0)
                    {
                        logBuilder.AppendLine("        WARNING: Schedule " + dayInfo + " has NO timeblocks!");
                        schedulesEmpty++;
                        allOk = false;
                    }
                    else
                    {
                        bool hasContent = false;
                        foreach (var se in sched.sel)
                        {
                            // A foreach iteration variable cannot be passed by ref in C#, so the
                            // element is copied into seFull for readAllSEItemOfSElementSQL.
                            var seFull = se;
                            // _seil starts as a fresh empty list, so the item count reflects only
                            // what this read produces.
                            seFull._seil = new System.Collections.Generic.List<TELREVEXScheduler.sources.SEItem>();
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSEItemOfSElementSQL(ref seFull);

                            // An SElement without items is logged as EMPTY and also fails the
                            // scenario.
                            if (seFull._seil == null || seFull._seil.Count == 0)
                            {
                                logBuilder.AppendLine("        WARNING: " + dayInfo + " timeblock " +
                                    seFull._StartTime.Hour + "h" + seFull._StartTime.Minute.ToString("D2") +
                                    "-" + seFull._EndTime.Hour + "h" + seFull._EndTime.Minute.ToString("D2") +
                                    " is EMPTY!");
                                schedulesEmpty++;
                                allOk = false;
                            }
                            else
                            {
                                hasContent = true;
                                // totalSEItems sums items over all non-empty timeblocks of all
                                // schedules. For example, a default schedule with two test blocks
                                // plus one inactive day gives 2 + 2 + 1 = 5.
                                totalSEItems += seFull._seil.Count;
                                // Log the media IDs for this timeblock
                                var mediaIds = new System.Collections.Generic.List<string>();
                                foreach (var item in seFull._seil)
                                {
                                    // Each entry prints as the media id followed by (t and the
                                    // type), such as 36662(t1) for a test media item or 7906(t3)
                                    // for the volume-control item.
                                    mediaIds.Add(item.MediaItemID.ToString() + "(t" + item.typeSEI + ")");
                                }
                                logBuilder.AppendLine("        " + dayInfo + " tb " +
                                    seFull._StartTime.Hour + "h" + seFull._StartTime.Minute.ToString("D2") +
                                    "-" + seFull._EndTime.Hour + "h" + seFull._EndTime.Minute.ToString("D2") +
                                    ": " + seFull._seil.Count + " items [" + string.Join(",", mediaIds) + "]");
                            }
                        }
                        // A schedule counts as having content when at least one of its blocks has
                        // items, even if another block is empty.
                        if (hasContent) schedulesWithContent++;
                    }
                }

                // schedulesEmpty mixes schedules without blocks and single empty blocks, so it is
                // not a count of schedules.
                logBuilder.AppendLine("      Schedules: " + allSchedules.Count + " total, " +
                    schedulesWithContent + " with content, " + schedulesEmpty + " empty timeblocks, " +
                    totalSEItems + " total SEItems");

                // Empty content has already set allOk to false above, so this only adds a summary
                // line.
                if (schedulesEmpty > 0)
                {
                    logBuilder.AppendLine("      CONTENT ERROR: Found " + schedulesEmpty + " empty timeblock(s)!");
                }

                // 4. Run ValidateScheduleLevel
                string valData, valError;
                // Runs the level validator after the content checks. A false result also fails the
                // scenario and logs valError.
                bool validationResult = ValidateScheduleLevel(v, levelId, false, out valData, out valError);
                if (!validationResult)
                {
                    logBuilder.AppendLine("      VALIDATION FAILED: " + valError);
                    allOk = false;
                }
                else
                {
                    logBuilder.AppendLine("      Validation passed");
                }

                // Returns true only when the four field checks, every content check and validation
                // all passed.
                return allOk;
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine("      ERROR in verification: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// LEVELPARAM mode level-specific processing logic (snapshot-based).
        /// Per spec: "Stocker d'abord les ScheduleLevel(s) et Schedule(s) avant de les modifier."
        /// </summary>
        private void pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel(
            myViewBag v,
            int levelId,
            int dayMask,
            DateTime? adjustedStartTime,
            DateTime? adjustedEndTime,
            bool isDeactivationRequest,
            bool isRootLevel,
            ref int processedCount,
            ref int skippedCount,
            StringBuilder logBuilder)
        {
            // All per-level work, including the call that recurses into children, sits inside this
            // try. An exception before that call logs the message, sends the stack trace to
            // AjouteDebug, and leaves this level's children unvisited.
            try
            {
                // STEP 1: Load ScheduleLevel and Schedules, create snapshot
                var scheduleLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, levelId, 0, "");
                // An unknown level returns quietly, with no log line, no count and no child walk.
                if (scheduleLevels == null || scheduleLevels.Count == 0)
                    return;

                ScheduleLevels sl = scheduleLevels[0];
                sl.putArgument();

                logBuilder.AppendLine("");
                logBuilder.AppendLine("  [Level " + levelId + "] " + sl.name + " (masterMode=" + sl.masterMode + ")");

                // SKIP: level marked as "inherits hours" (read-only for this operation)
                // Skip this level but still recurse to its children
                if ((sl.type & 4096) != 0 && !isRootLevel)
                {
                    // Bit 0x1000 of type skips a level only when it is not the root of the
                    // operation, so the root is processed even with the bit set. A skipped level
                    // still passes dayMask and the hours on to its children.
                    logBuilder.AppendLine("    -> SKIPPED (flag 0x1000 - read-only hours from parent)");
                    skippedCount = skippedCount + 1;
                    this.pasteScheduleStartAndEndHours_SnapshotRebuild_RecurseChildren(v, levelId, dayMask, adjustedStartTime, adjustedEndTime, isDeactivationRequest, ref processedCount, ref skippedCount, logBuilder);
                    return;
                }

                // SKIP: masterMode=0 not supported by .NET
                if (sl.masterMode == 0)
                {
                    // A masterMode 0 level also counts as skipped, and its children are still
                    // visited.
                    logBuilder.AppendLine("    -> SKIPPED (masterMode=0 not supported)");
                    skippedCount = skippedCount + 1;
                    this.pasteScheduleStartAndEndHours_SnapshotRebuild_RecurseChildren(v, levelId, dayMask, adjustedStartTime, adjustedEndTime, isDeactivationRequest, ref processedCount, ref skippedCount, logBuilder);
                    return;
                }

                // Handle tvtcond stuck at 0x00: set to 0x7F as default
                if (sl.tvtcond == 0 && sl.masterMode >= 1)
                {
                    // Only the in-memory sl changes here. It is the object handed to the snapshot,
                    // calculation and rebuild steps, so they see 0x7F (all days) instead of 0.
                    sl.tvtcond = 127;
                    // Don't set tvtcond2 either - keep as-is
                }

                // STEP 1: Create snapshot
                logBuilder.AppendLine("    STEP 1: Creating snapshot...");
                // The snapshot is taken from the stored schedules before the calculation and the
                // rebuild change anything. The same snapshotResult is then passed to both later
                // steps.
                var snapshotResult = this.CreateSnapshotForLevel(v, levelId, sl, logBuilder);

                var snapshots = snapshotResult.Snapshots;
                var defaultSnapshot = snapshotResult.DefaultSnapshot;
                var fallbackSnapshot = snapshotResult.FallbackSnapshot;
                var allSchedules = snapshotResult.AllSchedules;

                // STEP 2: Calculate new state
                logBuilder.AppendLine("    STEP 2: Calculating new state...");
                // CalculateNewState receives the possibly patched sl, the snapshot and the
                // request. Its result either asks to abort or gives the new level flags plus
                // per-day start and end hours.
                var calcResult = this.CalculateNewState(
                    sl, snapshotResult, dayMask, adjustedStartTime, adjustedEndTime, isDeactivationRequest, logBuilder);

                if (calcResult.ShouldAbort)
                {
                    // An aborted level writes nothing, counts as skipped, and still recurses into
                    // its children.
                    logBuilder.AppendLine("    ABORTING - no changes made to level " + levelId);
                    skippedCount = skippedCount + 1;
                    this.pasteScheduleStartAndEndHours_SnapshotRebuild_RecurseChildren(v, levelId, dayMask, adjustedStartTime, adjustedEndTime, isDeactivationRequest, ref processedCount, ref skippedCount, logBuilder);
                    return;
                }

                int newMasterMode = calcResult.NewMasterMode;
                int newTvtcond = calcResult.NewTvtcond;
                int newTvtcond2 = calcResult.NewTvtcond2;
                int newAdvancedMode = calcResult.NewAdvancedMode;
                var dayStartHours = calcResult.DayStartHours;
                var dayEndHours = calcResult.DayEndHours;

                // STEP 3: Rebuild
                int errorCount;
                // newTvtcond2 is passed by ref, so the rebuild may change it, and errorCount comes
                // back as an out value.
                this.RebuildSchedulesFromSnapshot(v, levelId, sl, snapshotResult,
                    newMasterMode, newTvtcond, ref newTvtcond2, newAdvancedMode,
                    dayStartHours, dayEndHours, out errorCount, logBuilder);

                // processedCount rises once the rebuild returns, whatever errorCount holds.
                processedCount = processedCount + 1;

                // Process child levels recursively
                this.pasteScheduleStartAndEndHours_SnapshotRebuild_RecurseChildren(v, levelId, dayMask, adjustedStartTime, adjustedEndTime, isDeactivationRequest, ref processedCount, ref skippedCount, logBuilder);
            }
            catch (Exception ex)
            {
                logBuilder.AppendLine("    ERROR: " + ex.Message);
                AjouteDebug("pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel ERROR: " + ex.Message + " stack: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Recurse into child levels for snapshot-based processing.
        /// </summary>
        private void pasteScheduleStartAndEndHours_SnapshotRebuild_RecurseChildren(
            myViewBag v,
            int parentLevelId,
            int dayMask,
            DateTime? adjustedStartTime,
            DateTime? adjustedEndTime,
            bool isDeactivationRequest,
            ref int processedCount,
            ref int skippedCount,
            StringBuilder logBuilder)
        {
            // Lists the levels under parentLevelId with query kind 2. An empty or null list ends
            // this branch of the walk.
            var childLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, parentLevelId, 2, "");
            if (childLevels == null || childLevels.Count == 0)
                return;

            // The walk is depth-first: each child, with its own children, is processed fully
            // before the next sibling. Every child goes in with isRootLevel false, so the 0x1000
            // skip applies to it, and the counters stay shared by ref across the whole tree.
            foreach (var child in childLevels)
            {
                this.pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel(v, child.compteur, dayMask, adjustedStartTime, adjustedEndTime, isDeactivationRequest, false, ref processedCount, ref skippedCount, logBuilder);
            }
        }
    }
}
