/*
 * Rebuilds the schedules of one schedule level, and propagates a parent level's schedule setup
 * onto a child level. RebuildSchedulesFromSnapshot first deletes every schedule the level has. It
 * then recreates them from a SnapshotResult: one schedule dated 1900-01-01 in every-day mode, or
 * weekday schedules dated 1900-02-01 to 1900-02-07 in weekly mode plus command-only schedules for
 * unchecked weekdays. Last, it encodes the overall span of hours into timeSlot and saves the level
 * settings. ApplyParentConfigToChild captures the child's non-command items through
 * CreateSnapshotForLevel before wiping the child, copies the parent's mode fields, then mirrors
 * each parent schedule and timeblock, filling them with the captured items. In both methods each
 * SElement is created before its SEItems, because the items take their SEID from the element's
 * CompteurSE, which is read after the element is created.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Collections.Generic;
using DorvoMex.Models;
using QuaviZo.sources;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// API Preparation / Exploitation centralisée
    /// Regroupe toutes les opérations liées à la préparation des niveaux :
    /// - Protection contre suppression récursive en cascade
    /// - Propagation notes de service récursives
    /// - Propagation musique de fond récursive
    /// - Cache BOD (hasBodSource) en colonne DB
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        // ==================== METHODE PRINCIPALE ====================

        /// <summary>
        /// Reconstruction des schedules à partir des snapshots de contenu
        /// Supprime les anciens schedules et crée des nouveaux avec le contenu sauvegardé
        /// </summary>
        private void RebuildSchedulesFromSnapshot(
            myViewBag v,
            int levelId,
            ScheduleLevels mySl,
            SnapshotResult snapshotResult,
            int newMasterMode,
            int newTvtcond,
            ref int newTvtcond2,
            int newAdvancedMode,
            Dictionary<int, DateTime> dayStartHours,
            Dictionary<int, DateTime> dayEndHours,
            out int newTimeSlot,
            StringBuilder logBuilder)
        {
            // Extraire les données du snapshotResult
            var snapshots = snapshotResult.Snapshots;
            // The content sources are DefaultSnapshot, FallbackSnapshot and the per-day Snapshots
            // dictionary. The weekly loop looks that dictionary up by weekday index, with 0 for
            // Monday through 6 for Sunday.
            var snapshot = snapshotResult.DefaultSnapshot;
            var fallbackSnapshot = snapshotResult.FallbackSnapshot;
            var allSchedules = snapshotResult.AllSchedules;

            // Index 0 is Monday and index 6 is Sunday, so Sunday owns the lowest bit. For example,
            // tvtcond 0x03 means Sunday and Monday are checked, and 0x7F means all seven days are
            // checked.
            int[] dayBits = { 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x01 }; // Mon-Sun

            // STEP: First, delete all existing schedules for this level
            // This ensures old schedules don't interfere with new ones
            if (logBuilder != null) logBuilder.AppendLine("    STEP 3: Deleting old schedules...");

            // Debug: Check what's in the database BEFORE deletion
            var schedulesBeforeDeletion = v.myTVTHelper.TVT.tvtEVW.getAllSchedulesSQL(levelId);

            int deletedCount = 0;
            if (logBuilder != null)
            {
                logBuilder.AppendLine($"      getAllSchedulesSQL returned {(schedulesBeforeDeletion == null ? "NULL" : schedulesBeforeDeletion.Count.ToString())} schedule(s)");
            }
            // Every existing schedule of the level is removed before anything is created. This way
            // a schedule from the previous mode, such as the 1900-01-01 every-day schedule after a
            // switch to weekly, cannot stay beside the new ones. A null list counts as nothing to
            // delete.
            if (schedulesBeforeDeletion != null)
            {
                foreach (var existingSchedule in schedulesBeforeDeletion)
                {
                    if (logBuilder != null)
                    {
                        logBuilder.AppendLine($"      Deleting Schedule CompteurS={existingSchedule.CompteurS} SDay={existingSchedule.SDay:yyyy-MM-dd} SType={existingSchedule.SType}");
                    }
                    v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(existingSchedule.CompteurS, v.tvtUser.Compteur);
                    deletedCount++;
                }
            }
            // Verify deletion worked
            var schedulesAfterDeletion = v.myTVTHelper.TVT.tvtEVW.getAllSchedulesSQL(levelId);
            // The second read only feeds the log. It lists anything still present, but the rebuild
            // carries on either way.
            if (logBuilder != null)
            {
                logBuilder.AppendLine($"      Deleted {deletedCount} schedule(s)");
                logBuilder.AppendLine($"      After deletion: {(schedulesAfterDeletion == null ? "NULL" : schedulesAfterDeletion.Count.ToString())} schedule(s) remaining");
                if (schedulesAfterDeletion != null && schedulesAfterDeletion.Count > 0)
                {
                    logBuilder.AppendLine($"      WARNING: Schedules still exist after deletion!");
                    foreach (var s in schedulesAfterDeletion)
                    {
                        logBuilder.AppendLine($"        - CompteurS={s.CompteurS} SType={s.SType}");
                    }
                }
            }

            // STEP: Create/update schedules based on mode
            if (logBuilder != null) logBuilder.AppendLine("    STEP 4: Rebuilding schedules...");

            // Mode 1 builds one schedule dated 1900-01-01 with SType 1. If dayStartHours is empty,
            // nothing is created here, so the level has no schedule after the deletion above. A
            // mode other than 1 or 2 creates nothing in this block or the weekly one.
            if (newMasterMode == 1) // Every day
            {
                // Create a single default schedule (SDay = Jan 1, 1900)
                if (dayStartHours.Count > 0)
                {
                    // Only the first value enumerated from each hours dictionary is used as the
                    // span. dayEndHours must hold at least one entry too, since First throws on an
                    // empty sequence.
                    var startTime = dayStartHours.Values.First();
                    var endTime = dayEndHours.Values.First();

                    Schedule defaultSchedule = new Schedule();
                    defaultSchedule.SName = "schedule.xml";
                    defaultSchedule.SDay = new DateTime(1900, 1, 1);
                    defaultSchedule.SLevel = levelId;
                    defaultSchedule.SType = 1;
                    defaultSchedule.SDValid = DateTime.Now;
                    defaultSchedule.lastModified = DateTime.Now;
                    defaultSchedule.faitArgument();
                    // The schedule is passed by ref, and its CompteurS is read afterwards as the
                    // ScheduleID of every timeblock created below.
                    v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref defaultSchedule, v.tvtUser.Compteur);

                    // The source priority is the default snapshot, then the fallback snapshot,
                    // then whichever per-day snapshot the dictionary yields first.
                    var sourceSnapshot = snapshot ?? fallbackSnapshot;
                    if (sourceSnapshot == null && snapshots.Count > 0)
                    {
                        sourceSnapshot = snapshots.Values.First();
                    }

                    List<SElementSnapshot> adjustedTimeblocks;
                    // AdjustTimeblocksForNewTimeSlot receives the source timeblocks along with the
                    // new start and end. Its returned list, not the snapshot's own list, drives
                    // the creation loop.
                    if (sourceSnapshot != null && sourceSnapshot.Timeblocks.Count > 0)
                    {
                        adjustedTimeblocks = AdjustTimeblocksForNewTimeSlot(sourceSnapshot.Timeblocks, startTime, endTime, logBuilder);
                    }
                    else
                    {
                        // With no usable source, the schedule still gets one empty timeblock
                        // covering the whole span. So the new schedule has at least one timeblock
                        // even without content.
                        adjustedTimeblocks = new List<SElementSnapshot>
                        {
                            new SElementSnapshot
                            {
                                StartTime = startTime,
                                EndTime = endTime,
                                Items = new List<SEItemSnapshot>()
                            }
                        };
                    }

                    var totalItemsCreated = 0;
                    var tbIndex = 0;
                    if (logBuilder != null) logBuilder.AppendLine($"      DEBUG: adjustedTimeblocks.Count={adjustedTimeblocks.Count}");
                    // Each snapshot timeblock becomes one SElement. Each of its items becomes one
                    // SEItem, copied field by field: order, duration, condition, parameters and
                    // the WebAssets flags. A null ParamSE is stored as an empty string.
                    foreach (var tbSnap in adjustedTimeblocks)
                    {
                        if (logBuilder != null) logBuilder.AppendLine($"        DEBUG TB{tbIndex}: Items.Count={tbSnap.Items.Count} items=[{string.Join(",", tbSnap.Items.Select(i => i.MediaItemID))}]");
                        SElement sel = new SElement();
                        sel.ScheduleID = defaultSchedule.CompteurS;
                        sel._StartTime = tbSnap.StartTime;
                        sel._EndTime = tbSnap.EndTime;
                        sel.paramSE = tbSnap.ParamSE ?? "";
                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref sel);

                        var itemsCreatedInTB = 0;
                        foreach (var itemSnap in tbSnap.Items)
                        {
                            SEItem sei = new SEItem();
                            sei.SEID = sel.CompteurSE;
                            sei.MediaItemID = itemSnap.MediaItemID;
                            sei.typeSEI = itemSnap.TypeSEI;
                            sei.order = itemSnap.Order;
                            sei._duration = itemSnap.Duration;
                            sei._condSEI = itemSnap.CondSEI;
                            sei._paramSEI = itemSnap.ParamSEI;
                            // DORVOMEX-48: préserver les flags WebAssets à la recontruction du schedule.
                            sei._FlagsWA = itemSnap.FlagsWA;
                            v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei, v.tvtUser.Compteur);
                            totalItemsCreated++;
                            itemsCreatedInTB++;
                        }
                        if (logBuilder != null) logBuilder.AppendLine($"        DEBUG TB{tbIndex}: created {itemsCreatedInTB} SEItems");
                        tbIndex++;
                    }
                    if (logBuilder != null)
                    {
                        // The fallback tag is logged whenever the source used is not the default
                        // snapshot. That covers both the fallback snapshot and the first per-day
                        // snapshot.
                        logBuilder.AppendLine($"      Created schedule.xml with {adjustedTimeblocks.Count} timeblock(s), {totalItemsCreated} total item(s)" +
                            (sourceSnapshot != snapshot ? " [USING FALLBACK]" : ""));
                        if (totalItemsCreated == 0)
                        {
                            logBuilder.AppendLine($"      WARNING: No content found in source!");
                        }
                    }
                }
            }
            else if (newMasterMode == 2) // Weekly
            {
                // Find default day
                var newDefaultDayIndex = -1;
                // First pass of the default-day search: take the first checked day, in
                // Monday-to-Sunday order, that is not also set in newTvtcond2. For example,
                // tvtcond 0x06 (Mon, Tue) with tvtcond2 0x02 (Mon) gives index 1, Tuesday.
                for (var i = 0; i < 7; i++)
                {
                    if ((newTvtcond & dayBits[i]) != 0 && (newTvtcond2 & dayBits[i]) == 0)
                    {
                        newDefaultDayIndex = i;
                        break;
                    }
                }
                // The second pass runs when every checked day is also in newTvtcond2, and takes
                // the first checked day. If tvtcond has no day bits at all, the index stays -1, no
                // weekly schedule is created below, and all seven days get inactive-day schedules.
                if (newDefaultDayIndex < 0)
                {
                    for (var i = 0; i < 7; i++)
                    {
                        if ((newTvtcond & dayBits[i]) != 0)
                        {
                            newDefaultDayIndex = i;
                            break;
                        }
                    }
                }

                // Ensure Default day is not in tvtcond2
                // The Default day MUST be an active day, so it shouldn't be in tvtcond2
                if (newDefaultDayIndex >= 0 && (newTvtcond2 & dayBits[newDefaultDayIndex]) != 0)
                {
                    if (logBuilder != null) logBuilder.AppendLine($"      BUG FIX #25: Removing Default day from tvtcond2 (was 0x{newTvtcond2:X2})");
                    // The default day must be active, so its bit is cleared from newTvtcond2. For
                    // example, tvtcond 0x02 with tvtcond2 0x02 selects Monday in the second pass
                    // and leaves tvtcond2 at 0x00. Because newTvtcond2 is passed by ref, the
                    // caller sees the cleared value, and it is also the value saved into
                    // mySl.tvtcond2 at the end.
                    newTvtcond2 &= ~dayBits[newDefaultDayIndex];
                    if (logBuilder != null) logBuilder.AppendLine($"      BUG FIX #25: New tvtcond2 = 0x{newTvtcond2:X2}");
                }

                if (logBuilder != null) logBuilder.AppendLine($"      Default day index: {newDefaultDayIndex}");

                // Create schedules for the Default day and for checked days flagged in tvtcond2
                for (var dayIndex = 0; dayIndex < 7; dayIndex++)
                {
                    // A schedule is made only for a checked day that is either the default day
                    // (SType 1) or flagged in newTvtcond2 (SType 0). Checked days in neither set
                    // get no schedule of their own.
                    var isChecked = (newTvtcond & dayBits[dayIndex]) != 0;
                    var isExcluded = (newTvtcond2 & dayBits[dayIndex]) != 0;
                    var isDefault = (dayIndex == newDefaultDayIndex);

                    // Skip if day is not checked
                    if (!isChecked)
                        continue;

                    // Skip if day is neither Default nor flagged in tvtcond2
                    if (!isDefault && !isExcluded)
                        continue;

                    // Weekday schedules are keyed by a date in February 1900: Monday (index 0) is
                    // 1900-02-01 and Sunday (index 6) is 1900-02-07. ApplyParentConfigToChild
                    // reads these dates back with the same encoding.
                    var dayDate = new DateTime(1900, 2, dayIndex + 1);
                    // A day without an entry in the hours dictionaries falls back to 08:00 start
                    // and 20:00 end on 1900-01-01.
                    var dayStartTime = dayStartHours.ContainsKey(dayIndex) ?
                        dayStartHours[dayIndex] : new DateTime(1900, 1, 1, 8, 0, 0);
                    var dayEndTime = dayEndHours.ContainsKey(dayIndex) ?
                        dayEndHours[dayIndex] : new DateTime(1900, 1, 1, 20, 0, 0);

                    // SType: Default = 1, others = 0
                    int sType = isDefault ? 1 : 0;

                    // Create schedule header
                    Schedule dividedSchedule = new Schedule();
                    dividedSchedule.SName = "schedule.xml";
                    dividedSchedule.SDay = dayDate;
                    dividedSchedule.SLevel = levelId;
                    dividedSchedule.SType = sType;
                    dividedSchedule.SDValid = DateTime.Now;
                    dividedSchedule.lastModified = DateTime.Now;
                    dividedSchedule.faitArgument();
                    v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref dividedSchedule, v.tvtUser.Compteur);

                    ScheduleSnapshot snapshotForDay = null;
                    string logSource = "";

                    if (snapshots.ContainsKey(dayIndex))
                    {
                        // The day's own snapshot wins when it holds items and HasOnlyCommands is
                        // false. Otherwise the default snapshot is used if it has non-command
                        // content. Failing both, the day snapshot is kept anyway, even when it is
                        // empty or holds only commands.
                        var dayItemCount = snapshots[dayIndex].Timeblocks.Sum(tb => tb.Items.Count);
                        var dayHasOnlyCommands = snapshots[dayIndex].HasOnlyCommands();

                        // Decide whether to use day snapshot or default snapshot
                        // Use day snapshot if it has non-command items
                        // Use default snapshot if day snapshot has no items OR only commands
                        if (dayItemCount > 0 && !dayHasOnlyCommands)
                        {
                            // Day snapshot has actual content (media items), use it
                            snapshotForDay = snapshots[dayIndex];
                            logSource = "day-specific";
                        }
                        else
                        {
                            var defaultItemCount = snapshot != null ? snapshot.Timeblocks.Sum(tb => tb.Items.Count) : 0;
                            var defaultHasContent = snapshot != null && defaultItemCount > 0 && !snapshot.HasOnlyCommands();

                            if (defaultHasContent)
                            {
                                snapshotForDay = snapshot;
                                if (dayHasOnlyCommands && dayItemCount > 0)
                                {
                                    logSource = "default (BUG FIX #29: day snapshot had only commands)";
                                    if (logBuilder != null) logBuilder.AppendLine($"        BUG FIX #29: Day {dayIndex} snapshot had only commands (e.g., Main Volume Control), using Default content");
                                }
                                else
                                {
                                    logSource = "default (BUG FIX #26: day snapshot had 0 items)";
                                    if (logBuilder != null) logBuilder.AppendLine($"        BUG FIX #26: Day {dayIndex} snapshot had 0 items, using Default content");
                                }
                            }
                            else
                            {
                                // Neither day nor default has usable content
                                snapshotForDay = snapshots[dayIndex];
                                logSource = "day-specific (no fallback with content)";
                            }
                        }
                    }
                    else if (snapshot != null)
                    {
                        // When this weekday has no snapshot, the order is default, then fallback,
                        // then the first per-day snapshot. If all of them are missing, the day
                        // gets one empty timeblock below.
                        snapshotForDay = snapshot;
                        logSource = "default";
                    }
                    else if (fallbackSnapshot != null)
                    {
                        snapshotForDay = fallbackSnapshot;
                        logSource = "FALLBACK";
                    }
                    else if (snapshots.Count > 0)
                    {
                        snapshotForDay = snapshots.Values.First();
                        logSource = "ULTIMATE-FALLBACK";
                    }

                    List<SElementSnapshot> adjustedTimeblocks;
                    // As in mode 1, the timeblocks go through AdjustTimeblocksForNewTimeSlot, here
                    // with this day's own start and end. Without a source they are replaced by a
                    // single empty timeblock spanning those times.
                    if (snapshotForDay != null && snapshotForDay.Timeblocks.Count > 0)
                    {
                        adjustedTimeblocks = AdjustTimeblocksForNewTimeSlot(snapshotForDay.Timeblocks, dayStartTime, dayEndTime, logBuilder);
                    }
                    else
                    {
                        adjustedTimeblocks = new List<SElementSnapshot>
                        {
                            new SElementSnapshot
                            {
                                StartTime = dayStartTime,
                                EndTime = dayEndTime,
                                Items = new List<SEItemSnapshot>()
                            }
                        };
                    }

                    var totalItemsCreated = 0;
                    var divIndex = 0;
                    if (logBuilder != null) logBuilder.AppendLine($"        DEBUG: adjustedTimeblocks.Count={adjustedTimeblocks.Count} for day {dayIndex}");
                    foreach (var tbSnap in adjustedTimeblocks)
                    {
                        if (logBuilder != null) logBuilder.AppendLine($"          DEBUG TB{divIndex}: Items.Count={tbSnap.Items.Count} items=[{string.Join(",", tbSnap.Items.Select(i => i.MediaItemID))}]");
                        SElement sel = new SElement();
                        sel.ScheduleID = dividedSchedule.CompteurS;
                        sel._StartTime = tbSnap.StartTime;
                        sel._EndTime = tbSnap.EndTime;
                        sel.paramSE = tbSnap.ParamSE ?? "";
                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref sel);

                        foreach (var itemSnap in tbSnap.Items)
                        {
                            SEItem sei = new SEItem();
                            sei.SEID = sel.CompteurSE;
                            sei.MediaItemID = itemSnap.MediaItemID;
                            sei.typeSEI = itemSnap.TypeSEI;
                            sei.order = itemSnap.Order;
                            sei._duration = itemSnap.Duration;
                            sei._condSEI = itemSnap.CondSEI;
                            sei._paramSEI = itemSnap.ParamSEI;
                            // DORVOMEX-48: préserver les flags WebAssets à la recontruction du schedule.
                            sei._FlagsWA = itemSnap.FlagsWA;
                            v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref sei, v.tvtUser.Compteur);
                            totalItemsCreated++;
                        }
                        divIndex++;
                    }
                    if (logBuilder != null)
                    {
                        var dayName = new[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" }[dayIndex];
                        // The source tag is appended only when logSource contains the upper-case
                        // word FALLBACK, that is for FALLBACK and ULTIMATE-FALLBACK. Contains is
                        // case-sensitive, so the lower-case "no fallback with content" source is
                        // not tagged.
                        logBuilder.AppendLine($"      Created {dayName} (SType={dividedSchedule.SType}) with {adjustedTimeblocks.Count} timeblock(s), {totalItemsCreated} item(s)" +
                            (logSource.Contains("FALLBACK") ? $" [{logSource}]" : "") +
                            (totalItemsCreated == 0 ? " WARNING: NO CONTENT!" : ""));
                    }
                }
            }

            // For inactive days (not in tvtcond), create thin schedule with Main Volume Control only
            var dayNamesWeek = new[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" };
            var fallbackCount = 0;
            int timeslotStartHourEarly = 24;
            int timeslotEndHourEarly = 0;
            // This computes the overall span across all days: the earliest start hour and the
            // latest end hour. An end on a later day than the 1st counts as its hour plus 24; for
            // example, 22:00 to 1900-01-02 02:00 gives start 22 and end 26. Every key of
            // dayStartHours must also be in dayEndHours, or the indexer throws.
            foreach (var kvp in dayStartHours)
            {
                var startHour = kvp.Value.Hour;
                var endHour = dayEndHours[kvp.Key].Hour;
                if (dayEndHours[kvp.Key].Day > 1) endHour += 24;
                if (startHour < timeslotStartHourEarly) timeslotStartHourEarly = startHour;
                if (endHour > timeslotEndHourEarly) timeslotEndHourEarly = endHour;
            }
            // An empty dictionary leaves 24 and 0, which become the defaults 8 and 20. An end at
            // midnight on the same day (hour 0, day 1) also becomes 20.
            if (timeslotStartHourEarly > 23) timeslotStartHourEarly = 8;
            if (timeslotEndHourEarly == 0) timeslotEndHourEarly = 20;

            // For weekly mode, create fallback schedules for days not in tvtcond (inactive days)
            // These schedules have only Main Volume Control
            if (newMasterMode != 2) // Not weekly, skip fallback logic
            {
                if (logBuilder != null) logBuilder.AppendLine($"      Skipping inactive day schedules (masterMode={newMasterMode}, not weekly)");
            }
            else
            {
                // Weekly mode only. The command item is looked up as "Main Volume Control.xml"
                // inside the "Principales" folder under the company's root media item, with type 3
                // in each lookup. If either lookup fails, the id stays 0 and inactive days get an
                // empty timeblock.
                var inactiveFallbackMediaItemId = 0;
                var rootMediaItemIDFallback = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 3);
                var principalesDirFallback = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Principales", rootMediaItemIDFallback, 3, false);
                if (principalesDirFallback != null)
                {
                    var mvcFallback = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Main Volume Control.xml", principalesDirFallback.compteur, 3, false);
                    if (mvcFallback != null)
                    {
                        inactiveFallbackMediaItemId = mvcFallback.compteur;
                    }
                }

                for (var dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    // Inactive day = not checked in tvtcond
                    var isActiveDay = (newTvtcond & dayBits[dayIdx]) != 0;

                    // Each weekday not checked in newTvtcond gets an SType 0 schedule on its
                    // February 1900 date. That schedule holds one timeblock covering the overall
                    // span, whatever that day's own hours are.
                    if (!isActiveDay)
                    {
                        // Create fallback schedule for inactive day
                        var fallbackDayDate = new DateTime(1900, 2, dayIdx + 1);

                        // Create schedule header with SType=0 (inactive)
                        Schedule fallbackDaySchedule = new Schedule();
                        fallbackDaySchedule.SName = "schedule.xml";
                        fallbackDaySchedule.SDay = fallbackDayDate;
                        fallbackDaySchedule.SLevel = levelId;
                        fallbackDaySchedule.SType = 0;
                        fallbackDaySchedule.SDValid = DateTime.Now;
                        fallbackDaySchedule.lastModified = DateTime.Now;
                        fallbackDaySchedule.faitArgument();
                        v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref fallbackDaySchedule, v.tvtUser.Compteur);

                        // Create SElement with overview timeslot time range
                        SElement fallbackSelement = new SElement();
                        fallbackSelement.ScheduleID = fallbackDaySchedule.CompteurS;
                        // An end hour past 23 moves to the next day. An end of 26 becomes 02:00 on
                        // 1900-01-02, and an end of exactly 24 becomes 00:00 on 1900-01-02.
                        var fallbackEndHour = timeslotEndHourEarly > 23 ? (timeslotEndHourEarly - 24) : timeslotEndHourEarly;
                        var fallbackEndDay = timeslotEndHourEarly > 23 ? 2 : 1;
                        fallbackSelement._StartTime = new DateTime(1900, 1, 1, timeslotStartHourEarly, 0, 0);
                        fallbackSelement._EndTime = new DateTime(1900, 1, fallbackEndDay, fallbackEndHour, 0, 0);
                        fallbackSelement.paramSE = "";
                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref fallbackSelement);

                        // Add Main Volume Control item
                        if (inactiveFallbackMediaItemId > 0)
                        {
                            // The single item is a command (typeSEI 3) at order 1, with zero
                            // duration and an empty condition and parameters.
                            SEItem fallbackItem = new SEItem();
                            fallbackItem.SEID = fallbackSelement.CompteurSE;
                            fallbackItem.MediaItemID = inactiveFallbackMediaItemId;
                            fallbackItem.typeSEI = 3; // Command
                            fallbackItem.order = 1;
                            fallbackItem._duration = 0;
                            fallbackItem._condSEI = "";
                            fallbackItem._paramSEI = "";
                            fallbackItem._FlagsWA = 0;
                            v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref fallbackItem, v.tvtUser.Compteur);
                        }

                        if (logBuilder != null)
                        {
                            var endTimeStr = timeslotEndHourEarly > 23 ? $"{timeslotEndHourEarly - 24}h00(+1)" : $"{timeslotEndHourEarly}h00";
                            logBuilder.AppendLine($"      Created {dayNamesWeek[dayIdx]} (inactive, SType=0) TB={timeslotStartHourEarly}h00-{endTimeStr} with Main Volume Control");
                        }
                        fallbackCount++;
                    }
                }
            }

            if (fallbackCount > 0 && logBuilder != null)
            {
                logBuilder.AppendLine($"      Created {fallbackCount} inactive day schedule(s)");
            }

            // STEP: Calculate timeSlot
            if (logBuilder != null) logBuilder.AppendLine("    STEP 5: Calculating timeSlot...");

            // This repeats the span computation above, with the same defaults, to derive the
            // stored timeSlot.
            int timeslotStartHour = 24;
            int timeslotEndHour = 0;
            foreach (var kvp in dayStartHours)
            {
                var startHour = kvp.Value.Hour;
                var endHour = dayEndHours[kvp.Key].Hour;
                if (dayEndHours[kvp.Key].Day > 1) endHour += 24;
                if (startHour < timeslotStartHour) timeslotStartHour = startHour;
                if (endHour > timeslotEndHour) timeslotEndHour = endHour;
            }
            if (timeslotStartHour > 23) timeslotStartHour = 8;
            if (timeslotEndHour == 0) timeslotEndHour = 20;

            // An end above 24 marks an overnight span and is wrapped back into 0-23. An end of
            // exactly 24 is neither flagged nor wrapped, so 24 is what gets encoded.
            var isOvernightMode = timeslotEndHour > 24;
            if (timeslotEndHour > 24) timeslotEndHour -= 24;

            // Bit 0 is always set, the start hour times two fills the low bits, and the end hour
            // sits from bit 16 upward. For example, 8 to 20 gives 1 + 16 + 20*65536 = 1310737. An
            // overnight 22 to 26 wraps to end 2 and gives 1 + 44 + 131072 = 131117.
            newTimeSlot = 1 + (timeslotStartHour * 2) + (timeslotEndHour * 65536);
            if (logBuilder != null)
            {
                var overnightStr = isOvernightMode ? " [overnight]" : "";
                logBuilder.AppendLine($"      timeSlot = {newTimeSlot} (hours: {timeslotStartHour}-{timeslotEndHour}){overnightStr}");
            }

            // STEP: Update ScheduleLevel
            if (logBuilder != null) logBuilder.AppendLine("    STEP 6: Updating ScheduleLevel...");

            // The level record is saved last, carrying the possibly changed newTvtcond2 and the
            // computed timeSlot. The same timeSlot also leaves through the out parameter.
            mySl.masterMode = newMasterMode;
            mySl.tvtcond = newTvtcond;
            mySl.tvtcond2 = newTvtcond2;
            mySl.advancedMode = newAdvancedMode;
            mySl.timeSlot = newTimeSlot;
            mySl.faitArgument();
            v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(mySl, v.tvtUser.Compteur);
            if (logBuilder != null) logBuilder.AppendLine($"      Updated: masterMode={newMasterMode}, tvtcond=0x{newTvtcond:X2}, tvtcond2=0x{newTvtcond2:X2}, advancedMode={newAdvancedMode}");
        }

        // ==================== PROPAGATION CONFIG PARENT -> ENFANTS ====================

        /// <summary>
        /// Applique la configuration d'un parent à un enfant
        /// Copie: structure schedule + paramètres (masterMode, tvtcond, tvtcond2, timeSlot, advancedMode)
        /// Supprime tout le contenu de l'enfant et recrée à partir du parent
        /// </summary>
        private string ApplyParentConfigToChild(myViewBag v, ScheduleLevels parent, ScheduleLevels child)
        {
            // Every exit path, the catch included, passes the accumulated log to AjouteDebug
            // before returning a short status string.
            var logBuilder = new System.Text.StringBuilder();
            logBuilder.AppendLine($"ApplyParentConfigToChild child={child.compteur} ({child.name}) parent={parent.compteur}");

            try
            {
                // === Vérification protection publishMode bit 0x1000 ===
                if ((child.publishMode & 0x1000) != 0)
                {
                    // A child with bit 0x1000 of publishMode set is left entirely untouched.
                    logBuilder.AppendLine($"  SKIP: protégé (publishMode & 0x1000)");
                    AjouteDebug(logBuilder.ToString());
                    return "protégé (publishMode & 0x1000)";
                }

                // === Vérification masterMode ===
                child.putArgument();
                logBuilder.AppendLine($"  Child AVANT: masterMode={child.masterMode} tvtcond=0x{child.tvtcond:X2} tvtcond2=0x{child.tvtcond2:X2} timeSlot={child.timeSlot} advancedMode={child.advancedMode}");

                // The masterMode tested here is the child's own value, read after putArgument and
                // before the parent's values overwrite it. So a child in mode 0 is skipped even
                // when the parent is in another mode.
                if (child.masterMode == 0)
                {
                    // masterMode 0 = Off, pas de schedules à propager
                    logBuilder.AppendLine($"  SKIP: masterMode=0");
                    AjouteDebug(logBuilder.ToString());
                    return "masterMode=0 (non applicable)";
                }

                // === ÉTAPE 1: Capturer le contenu de l'enfant AVANT tout effacement ===
                logBuilder.AppendLine($"  STEP 1: Capture contenu enfant...");
                // Content is captured before anything is deleted. Items from every timeblock of
                // the child's default snapshot are flattened into one list, skipping commands
                // (TypeSEI 3). Timeblock boundaries are not kept.
                var childContent = new List<SEItemSnapshot>();

                // Essayer d'abord DefaultSnapshot
                var childSnapshot = CreateSnapshotForLevel(v, child.compteur, child, null);
                if (childSnapshot != null && childSnapshot.DefaultSnapshot != null)
                {
                    foreach (var tb in childSnapshot.DefaultSnapshot.Timeblocks)
                    {
                        foreach (var item in tb.Items)
                        {
                            // Exclure les commandes (typeSEI=3)
                            if (item.TypeSEI != 3)
                            {
                                childContent.Add(item);
                            }
                        }
                    }
                    logBuilder.AppendLine($"    DefaultSnapshot: {childContent.Count} items (hors commandes)");
                }

                // Fallback si pas de contenu
                if (childContent.Count == 0 && childSnapshot != null && childSnapshot.FallbackSnapshot != null)
                {
                    // The fallback snapshot is read only when the default snapshot yielded no
                    // non-command item.
                    foreach (var tb in childSnapshot.FallbackSnapshot.Timeblocks)
                    {
                        foreach (var item in tb.Items)
                        {
                            if (item.TypeSEI != 3)
                            {
                                childContent.Add(item);
                            }
                        }
                    }
                    logBuilder.AppendLine($"    FallbackSnapshot: {childContent.Count} items (hors commandes)");
                }

                // An empty capture does not stop the run. The child is still rebuilt, and its
                // active timeblocks are left with no items.
                if (childContent.Count == 0)
                {
                    logBuilder.AppendLine($"    WARNING: Aucun contenu trouvé dans l'enfant!");
                }
                else
                {
                    logBuilder.AppendLine($"    MediaItemIDs: [" + string.Join(",", childContent.Select(x => x.MediaItemID)) + "]");
                }

                // The parent's schedules are read and checked before any deletion. A parent
                // without schedules therefore returns early and leaves the child unchanged.
                var parentSchedules = v.myTVTHelper.TVT.tvtEVW.getAllSchedulesSQL(parent.compteur);
                if (parentSchedules == null || parentSchedules.Count == 0)
                {
                    logBuilder.AppendLine($"    ERREUR: Parent sans schedules!");
                    AjouteDebug(logBuilder.ToString());
                    return "parent sans schedules";
                }

                // === ÉTAPE 2: Supprimer tous les schedules et SElements de l'enfant ===
                logBuilder.AppendLine($"  STEP 2: Suppression schedules enfant...");
                // The child's schedules are deleted after the parent is checked for schedules.
                var childSchedulesToDelete = v.myTVTHelper.TVT.tvtEVW.getAllSchedulesSQL(child.compteur);
                // All of the child's schedules are deleted; a null list deletes nothing.
                int deletedCount = 0;
                if (childSchedulesToDelete != null)
                {
                    foreach (var schedule in childSchedulesToDelete)
                    {
                        v.myTVTHelper.TVT.tvtEVW.detruitScheduleSQL(schedule.CompteurS, v.tvtUser.Compteur);
                        deletedCount++;
                    }
                }
                logBuilder.AppendLine($"    Supprimé {deletedCount} schedule(s)");

                // === ÉTAPE 3: Appliquer la configuration du parent ===
                logBuilder.AppendLine($"  STEP 3: Copie paramètres parent -> enfant...");
                logBuilder.AppendLine($"    Parent: masterMode={parent.masterMode} tvtcond=0x{parent.tvtcond:X2} tvtcond2=0x{parent.tvtcond2:X2} timeSlot={parent.timeSlot} advancedMode={parent.advancedMode}");

                // The five mode fields are copied from the parent and saved. From here on, the
                // child's tvtcond used to detect inactive days equals the parent's.
                child.masterMode = parent.masterMode;
                child.tvtcond = parent.tvtcond;
                child.tvtcond2 = parent.tvtcond2;
                child.timeSlot = parent.timeSlot;
                child.advancedMode = parent.advancedMode;
                child.faitArgument();
                v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(child, v.tvtUser.Compteur);

                logBuilder.AppendLine($"    Child APRÈS: masterMode={child.masterMode} tvtcond=0x{child.tvtcond:X2} tvtcond2=0x{child.tvtcond2:X2} timeSlot={child.timeSlot} advancedMode={child.advancedMode}");

                // === ÉTAPE 4: Récupérer la structure (schedules) du parent ===
                // parentSchedules was read and checked before step 2; steps 2 and 3 change only the child.
                logBuilder.AppendLine($"  STEP 4: Récupération structure parent...");
                logBuilder.AppendLine($"    Parent a {parentSchedules.Count} schedule(s)");

                // Récupérer MainVolumeControlId
                int mainVolumeControlId = 0;
                // This is the same lookup of the command item as in the weekly rebuild; 0 means it
                // was not found.
                var rootMediaItemID = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 3);
                MediaItems principalesDir = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Principales", rootMediaItemID, 3, false);
                if (principalesDir != null)
                {
                    MediaItems mvControl = v.myTVTHelper.TVT.tvtEVW.chercheMediaItemFromNameSQL("Main Volume Control.xml", principalesDir.compteur, 3, false);
                    if (mvControl != null)
                    {
                        mainVolumeControlId = mvControl.compteur;
                    }
                }
                logBuilder.AppendLine($"    MainVolumeControlId={mainVolumeControlId}");

                // Jours de la semaine
                int[] dayBits = { 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x01 };
                string[] dayNames = { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" };

                // === ÉTAPE 5: Créer les schedules dans l'enfant avec le contenu capturé ===
                logBuilder.AppendLine($"  STEP 5: Création schedules enfant avec structure parent...");

                int schedulesCreated = 0;
                int totalItemsCreated = 0;

                // Each parent schedule yields one child schedule with the parent's name, date and
                // SType. A parent date outside January and February 1900 is still copied; it only
                // gets an empty label in the log.
                foreach (var parentSched in parentSchedules)
                {
                    bool isInactiveDay = false;
                    string scheduleType = "";

                    // Identifier type + détection jour inactif
                    if (parentSched.SDay.Year == 1900 && parentSched.SDay.Month == 2)
                    {
                        // A February 1900 date encodes the weekday index as Day - 1, matching what
                        // RebuildSchedulesFromSnapshot writes.
                        int dayIndex = parentSched.SDay.Day - 1;
                        if (dayIndex >= 0 && dayIndex < 7)
                        {
                            isInactiveDay = ((child.tvtcond & dayBits[dayIndex]) == 0);
                            scheduleType = $"{dayNames[dayIndex]}{(isInactiveDay ? " (INACTIF)" : "")}";
                        }
                    }
                    else if (parentSched.SDay.Year == 1900 && parentSched.SDay.Month == 1)
                    {
                        // A January 1900 date marks the single every-day schedule, which is never
                        // treated as inactive.
                        scheduleType = "schedule.xml (masterMode=1)";
                    }

                    // Créer le schedule
                    Schedule newSched = new Schedule();
                    newSched.SName = parentSched.SName;
                    newSched.SDay = parentSched.SDay;
                    newSched.SLevel = child.compteur;
                    newSched.SType = parentSched.SType;
                    newSched.SDValid = DateTime.Now;
                    newSched.lastModified = DateTime.Now;
                    newSched.faitArgument();
                    v.myTVTHelper.TVT.tvtEVW.updateScheduleOuCreeSQL(ref newSched, v.tvtUser.Compteur);

                    // Récupérer les SElements du parent
                    var parentSElements = v.myTVTHelper.TVT.tvtEVW.getScheduleElementsSQL(parentSched.CompteurS);
                    // A null element list is treated as empty, which yields a child schedule with
                    // no timeblocks.
                    if (parentSElements == null) parentSElements = new List<SElement>();

                    int itemsThisSchedule = 0;
                    foreach (var parentSE in parentSElements)
                    {
                        // Créer SElement dans l'enfant
                        SElement newSE = new SElement();
                        // Each parent timeblock is copied with its start, end and paramSE, with a
                        // null paramSE stored as an empty string.
                        newSE.ScheduleID = newSched.CompteurS;
                        newSE._StartTime = parentSE._StartTime;
                        newSE._EndTime = parentSE._EndTime;
                        newSE.paramSE = parentSE.paramSE ?? "";
                        v.myTVTHelper.TVT.tvtEVW.creeSElementSQL(ref newSE);

                        // On an inactive day, each copied timeblock holds only the command item.
                        // When the command item was not found, an inactive day falls through to
                        // the else branch and receives the captured content like an active day.
                        if (isInactiveDay && mainVolumeControlId > 0)
                        {
                            // Jour inactif: ajouter MainVolumeControl
                            SEItem newSEI = new SEItem();
                            newSEI.SEID = newSE.CompteurSE;
                            newSEI.MediaItemID = mainVolumeControlId;
                            newSEI.typeSEI = 3;
                            newSEI.order = 1;
                            newSEI._duration = 0;
                            newSEI._condSEI = "";
                            newSEI._paramSEI = "";
                            newSEI._FlagsWA = 0;
                            v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref newSEI, v.tvtUser.Compteur);
                            itemsThisSchedule = 1;
                        }
                        else
                        {
                            // Jour actif ou schedule.xml: copier le contenu capturé
                            int order = 1;
                            // Every timeblock of every active-day or every-day schedule receives
                            // the full captured list. Items are renumbered from 1 in list order
                            // within each timeblock instead of keeping their snapshot order. A
                            // null condition or parameter string becomes empty.
                            foreach (var capturedItem in childContent)
                            {
                                SEItem newSEI = new SEItem();
                                newSEI.SEID = newSE.CompteurSE;
                                newSEI.MediaItemID = capturedItem.MediaItemID;
                                newSEI.typeSEI = capturedItem.TypeSEI;
                                newSEI.order = order++;
                                newSEI._duration = capturedItem.Duration;
                                newSEI._condSEI = capturedItem.CondSEI ?? "";
                                newSEI._paramSEI = capturedItem.ParamSEI ?? "";
                                newSEI._FlagsWA = capturedItem.FlagsWA;
                                v.myTVTHelper.TVT.tvtEVW.creeSEItemSQL(ref newSEI, v.tvtUser.Compteur);
                                itemsThisSchedule++;
                            }
                        }

                        totalItemsCreated += itemsThisSchedule;
                    }

                    logBuilder.AppendLine($"    Schedule {scheduleType} SType={newSched.SType} TBs={parentSElements.Count} items={itemsThisSchedule}" +
                        (isInactiveDay ? " [MainVolumeControl]" : ""));
                    schedulesCreated++;
                }

                // The status string reports how many schedules were created, how many items were
                // captured, and the item counter.
                var result = $"OK ({schedulesCreated} schedules, {childContent.Count} items source, {totalItemsCreated} items créés)";
                logBuilder.AppendLine($"  RÉSULTAT: {result}");
                AjouteDebug(logBuilder.ToString());
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The message and stack trace go to the debug log,
                // and the caller gets a string starting with "ERREUR:".
                logBuilder.AppendLine($"  EXCEPTION: {ex.Message}");
                logBuilder.AppendLine($"  StackTrace: {ex.StackTrace}");
                AjouteDebug(logBuilder.ToString());
                return $"ERREUR: {ex.Message}";
            }
        }
    }
}
