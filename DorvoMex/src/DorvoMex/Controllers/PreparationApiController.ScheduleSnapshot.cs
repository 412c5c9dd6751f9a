/*
 * Builds an in-memory copy of one level's schedules, with their timeblocks and media items, and
 * then works out new day masks and mode values from that copy. CreateSnapshotForLevel reads the
 * schedules through the tvtEVW SQL helpers and sorts each one into a default snapshot or a per-day
 * snapshot keyed 0 to 6. When no default exists it picks a fallback. CalculateNewState reads that
 * SnapshotResult together with a requested day mask and optional adjusted hours, computes start
 * and end times for each active day, and sets masterMode, advancedMode, tvtcond and tvtcond2. The
 * snapshot has to be built first, because CalculateNewState uses only its Snapshots,
 * DefaultSnapshot and FallbackSnapshot. Both methods add progress lines to the shared
 * StringBuilder when one is passed and skip logging when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using DorvoMex.Models;
using Newtonsoft.Json;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// API endpoints for Page Préparation
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Create a snapshot of all schedules for a level (in-memory representation of the 8-table structure)
        /// </summary>
        private SnapshotResult CreateSnapshotForLevel(myViewBag v, int levelId, QuaviZo.sources.ScheduleLevels mySl,
            System.Text.StringBuilder logBuilder)
        {
            // Snapshots maps a day index from 0 to 6 to one schedule. When two schedules land on
            // the same index, the one read later replaces the earlier one.
            var result = new SnapshotResult();
            result.Snapshots = new Dictionary<int, ScheduleSnapshot>();

            // Get all schedules for this level via SQL
            result.AllSchedules = v.myTVTHelper.TVT.tvtEVW.getAllSchedulesSQL(levelId);
            result.OrphanCount = 0;

            // This debug line is written before the null check, so a null result from the SQL read
            // is still recorded.
            AjouteDebug($"CreateSnapshotForLevel levelId={levelId} masterMode={mySl.masterMode} getAllSchedulesSQL returned {(result.AllSchedules == null ? "null" : result.AllSchedules.Count.ToString())} schedules");

            // Log each schedule
            if (result.AllSchedules != null && result.AllSchedules.Count > 0)
            {
                foreach (var sched in result.AllSchedules)
                {
                    AjouteDebug($"  Schedule: CompteurS={sched.CompteurS} SDay={sched.SDay:yyyy-MM-dd} SType={sched.SType} SName={sched.SName}");
                }
            }

            // On null the caller gets an empty Snapshots, no default or fallback and OrphanCount
            // 0. Nothing is written to logBuilder.
            if (result.AllSchedules == null)
                return result;

            foreach (var schedule in result.AllSchedules)
            {
                // Skip orphan schedules: masterMode=1 + SDay other than 1900-01-01
                if (mySl.masterMode == 1)
                {
                    // In masterMode 1 only schedules dated exactly 1900-01-01 are kept. For
                    // example, SDay 1900-01-03 is counted as an orphan and skipped before any of
                    // its elements are read.
                    bool isOrphan = !(schedule.SDay.Year == 1900 && schedule.SDay.Month == 1 && schedule.SDay.Day == 1);
                    if (isOrphan)
                    {
                        result.OrphanCount++;
                        continue;
                    }
                }

                var snapshot = new ScheduleSnapshot();
                snapshot.SType = schedule.SType;
                snapshot.SDay = schedule.SDay;

                // Determine default/special status based on masterMode and SDay
                if (mySl.masterMode == 1)
                {
                    // masterMode=1: All schedules are DEFAULT schedules (day-independent)
                    snapshot.IsDefault = true;
                    // DayIndex -1 keeps this snapshot out of the Snapshots dictionary further
                    // down, so in masterMode 1 it is reachable only as DefaultSnapshot.
                    snapshot.DayIndex = -1;
                }
                else if (schedule.SType == 1)
                {
                    // masterMode=2: SType=1 is the DEFAULT schedule (universal fallback)
                    snapshot.IsDefault = true;
                    // The day index comes from the day of the month. SDay 1900-01-03 gives 2, and
                    // a day past the 7th gives an index of 7 or more, which is never stored in
                    // Snapshots.
                    snapshot.DayIndex = schedule.SDay.Day - 1;
                }
                else
                {
                    // masterMode=2: other STypes are SPECIAL days, with day specified in SDay
                    snapshot.IsDefault = false;
                    // Special days use the same day-of-month rule, so 1900-01-07 becomes index 6,
                    // labelled Dim in the logs.
                    snapshot.DayIndex = schedule.SDay.Day - 1;
                }

                // Read SElements (timeblocks) for this schedule
                v.myTVTHelper.TVT.tvtEVW.readAllSElementOfScheduleSQL(schedule);

                // Timeblocks come from schedule.sel as it stands after the read call above. When
                // it is null the snapshot keeps an empty timeblock list.
                if (schedule.sel != null)
                {
                    foreach (var element in schedule.sel)
                    {
                        // Each element keeps only its start, end and paramSE. CompteurSE is used
                        // only to fetch that element's items.
                        var sElementSnapshot = new SElementSnapshot();
                        sElementSnapshot.StartTime = element._StartTime;
                        sElementSnapshot.EndTime = element._EndTime;
                        sElementSnapshot.ParamSE = element.paramSE;

                        // Read SEItems (media items) for this timeblock
                        var items = v.myTVTHelper.TVT.tvtEVW.readAllSEItemOfSElementSQL(element.CompteurSE);
                        // Items are fetched separately for each timeblock. A null result leaves
                        // the timeblock in the snapshot with no items.
                        if (items != null)
                        {
                            foreach (var item in items)
                            {
                                // Items are appended in the order the read returns them. They are
                                // not sorted by their Order value.
                                var itemSnapshot = new SEItemSnapshot();
                                itemSnapshot.MediaItemID = item.MediaItemID;
                                itemSnapshot.TypeSEI = item.typeSEI;
                                itemSnapshot.Order = item.order;
                                itemSnapshot.Duration = item._duration;
                                itemSnapshot.CondSEI = item._condSEI;
                                itemSnapshot.ParamSEI = item._paramSEI;
                                itemSnapshot.FlagsWA = item._FlagsWA;

                                sElementSnapshot.Items.Add(itemSnapshot);
                            }
                        }

                        snapshot.Timeblocks.Add(sElementSnapshot);
                    }
                }

                // Store snapshot
                if (snapshot.IsDefault)
                {
                    // When several schedules count as default, the last one read wins. In
                    // masterMode 1 every kept schedule is default, and in masterMode 2 every SType
                    // 1 schedule is.
                    result.DefaultSnapshot = snapshot;
                }

                // Only indexes 0 to 6 are stored, so a masterMode 2 default dated 1900-01-01 is
                // both DefaultSnapshot and the entry for day 0.
                if (snapshot.DayIndex >= 0 && snapshot.DayIndex < 7)
                {
                    result.Snapshots[snapshot.DayIndex] = snapshot;
                }
                else if (mySl.masterMode == 1 && snapshot.IsDefault)
                {
                    // masterMode=1: Store in DefaultSnapshot only (DayIndex=-1 is invalid index)
                    result.DefaultSnapshot = snapshot;
                }
            }

            // Fallback: masterMode=2 but no SType=1 Default found
            if (result.DefaultSnapshot == null && result.Snapshots.Count > 0)
            {
                // The fallback is the first entry the dictionary enumerates, which is not
                // necessarily day 0. It is chosen only when no default was captured but at least
                // one per-day snapshot exists.
                result.FallbackSnapshot = result.Snapshots.Values.First();
                if (logBuilder != null)
                    logBuilder.AppendLine($"      WARNING: No Default schedule found! Using fallback from day {result.FallbackSnapshot.DayIndex}");
            }
            else if (result.DefaultSnapshot == null && result.Snapshots.Count == 0 && result.AllSchedules.Count > 0)
            {
                // Level HAS schedules but none were captured
                if (logBuilder != null)
                    logBuilder.AppendLine($"      WARNING: No schedules captured - possible data corruption");
            }

            if (result.OrphanCount > 0 && logBuilder != null)
            {
                logBuilder.AppendLine($"      Found {result.OrphanCount} orphan schedule(s) at SDay=1900-02-xx (will be deleted)");
            }

            // The valid count is all schedules minus orphans. For example, 5 schedules with 2
            // orphans report 3, even if some of those 3 had a day index outside 0 to 6.
            int validCount = result.AllSchedules.Count - result.OrphanCount;
            if (logBuilder != null)
            {
                logBuilder.AppendLine($"      Captured {validCount} valid schedule(s), default={(result.DefaultSnapshot != null ? "yes" : "no")}{(result.FallbackSnapshot != null ? ", using fallback" : "")}{(result.OrphanCount > 0 ? ", orphans=" + result.OrphanCount : "")}");
            }

            // Detailed diagnostic logging for Default schedule
            if (result.DefaultSnapshot != null && logBuilder != null)
            {
                // This counts the items across every default timeblock for the summary line.
                int totalItems = 0;
                foreach (var tb in result.DefaultSnapshot.Timeblocks) totalItems += tb.Items.Count;
                logBuilder.AppendLine($"      Default snapshot: {result.DefaultSnapshot.Timeblocks.Count} timeblock(s), {totalItems} total items");
                for (int tbIdx = 0; tbIdx < result.DefaultSnapshot.Timeblocks.Count; tbIdx++)
                {
                    var tb = result.DefaultSnapshot.Timeblocks[tbIdx];
                    string itemIds = string.Join(",", tb.Items.Select(it => it.MediaItemID.ToString()));
                    // Hours are printed without padding and minutes with two digits, for example
                    // "8h05-20h30".
                    logBuilder.AppendLine($"        TB{tbIdx}: {tb.StartTime.Hour}h{tb.StartTime.Minute.ToString("D2")}-{tb.EndTime.Hour}h{tb.EndTime.Minute.ToString("D2")} items=[{itemIds}]");
                }
            }

            // Log special day snapshots details
            if (logBuilder != null)
            {
                var activeDayNames = new[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" };
                // The masks do not follow array order: Lun to Sam map to 0x02 to 0x40 and Dim to
                // 0x01. A special day is logged only if it has a snapshot and its bit is set in
                // the level's current tvtcond2.
                var activeDayMasks = new[] { 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x01 };
                for (int dayIdx = 0; dayIdx < 7; dayIdx++)
                {
                    if (result.Snapshots.ContainsKey(dayIdx) && (mySl.tvtcond2 & activeDayMasks[dayIdx]) != 0)
                    {
                        var sp = result.Snapshots[dayIdx];
                        int spItemCount = sp.Timeblocks.Sum(tb => tb.Items.Count);
                        int spStart = sp.GetStartHour();
                        int spEnd = sp.GetEndHour();
                        logBuilder.AppendLine($"      Special day snapshot [{activeDayNames[dayIdx]}]: {spStart}h-{spEnd}h, {sp.Timeblocks.Count} TB(s), {spItemCount} items");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Calculate the new masterMode, tvtcond, tvtcond2, advancedMode, and per-day hours
        /// </summary>
        private NewStateResult CalculateNewState(QuaviZo.sources.ScheduleLevels mySl,
            SnapshotResult snapshotResult, int dayMask,
            DateTime? adjustedStartTime, DateTime? adjustedEndTime, bool isDeactivationRequest,
            System.Text.StringBuilder logBuilder)
        {
            // ShouldAbort becomes true only when a deactivation would leave no day active.
            var result = new NewStateResult();
            result.ShouldAbort = false;

            var snapshots = snapshotResult.Snapshots;
            var defaultSnapshot = snapshotResult.DefaultSnapshot;
            var fallbackSnapshot = snapshotResult.FallbackSnapshot;

            // Working values start from the level's current state. Later steps only overwrite
            // them, so any value not changed below is returned as it was.
            int newTvtcond = mySl.tvtcond;
            int newTvtcond2 = mySl.tvtcond2;
            int newMasterMode = mySl.masterMode;
            int newAdvancedMode = mySl.advancedMode;

            var dayMasks = new[] { 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x01 };
            var dayNames = new[] { "Lun", "Mar", "Mer", "Jeu", "Ven", "Sam", "Dim" };

            if (isDeactivationRequest)
            {
                // Deactivation clears the requested bits from both masks. For example, tvtcond
                // 0x7F with dayMask 0x06 gives 0x79.
                newTvtcond = mySl.tvtcond & ~dayMask;
                newTvtcond2 = mySl.tvtcond2 & ~dayMask;
                if (logBuilder != null) logBuilder.AppendLine($"      Deactivation: new tvtcond=0x{newTvtcond:X2}");

                // On abort only ShouldAbort is set. The mode fields and hour dictionaries keep
                // their defaults, so callers must check ShouldAbort first.
                if (newTvtcond == 0)
                {
                    if (logBuilder != null)
                    {
                        logBuilder.AppendLine("    [ERROR] Cannot deactivate ALL days - at least one day must remain active");
                        logBuilder.AppendLine("    ABORTING - no changes made to level");
                    }
                    result.ShouldAbort = true;
                    return result;
                }
            }
            else
            {
                // Activation only adds bits to tvtcond. tvtcond2 is left as the level had it until
                // the mode decision below.
                newTvtcond = mySl.tvtcond | dayMask;
            }

            // Calculate proposed per-day hours
            var proposedDayHours = new Dictionary<int, DateTime>();
            var proposedDayEndHours = new Dictionary<int, DateTime>();

            // Hours are computed only for days active in the new tvtcond, so both dictionaries
            // hold entries for active days only.
            for (int day = 0; day < 7; day++)
            {
                if ((newTvtcond & dayMasks[day]) == 0)
                    continue;

                DateTime dayStart, dayEnd;

                // A requested day takes the adjusted times only if both are supplied and this is
                // not a deactivation. Otherwise the order of preference is the day's own snapshot,
                // then the default, then the fallback, then 8h-20h.
                if (!isDeactivationRequest && (dayMask & dayMasks[day]) != 0 && adjustedStartTime.HasValue && adjustedEndTime.HasValue)
                {
                    dayStart = adjustedStartTime.Value;
                    dayEnd = adjustedEndTime.Value;
                }
                else if (snapshots.ContainsKey(day))
                {
                    // Snapshot hours become whole-hour times on 1900-01-01. An end after midnight
                    // moves to 1900-01-02, so 22h-2h ends on 1900-01-02 at 02:00.
                    dayStart = new DateTime(1900, 1, 1, snapshots[day].GetStartHour(), 0, 0);
                    int endDay = snapshots[day].IsEndHourAfterMidnight() ? 2 : 1;
                    dayEnd = new DateTime(1900, 1, endDay, snapshots[day].GetEndHour(), 0, 0);
                }
                else if (defaultSnapshot != null)
                {
                    dayStart = new DateTime(1900, 1, 1, defaultSnapshot.GetStartHour(), 0, 0);
                    int endDay = defaultSnapshot.IsEndHourAfterMidnight() ? 2 : 1;
                    dayEnd = new DateTime(1900, 1, endDay, defaultSnapshot.GetEndHour(), 0, 0);
                }
                else if (fallbackSnapshot != null)
                {
                    dayStart = new DateTime(1900, 1, 1, fallbackSnapshot.GetStartHour(), 0, 0);
                    int endDay = fallbackSnapshot.IsEndHourAfterMidnight() ? 2 : 1;
                    dayEnd = new DateTime(1900, 1, endDay, fallbackSnapshot.GetEndHour(), 0, 0);
                }
                else
                {
                    // The 8h-20h constants apply only when the level has no per-day, default or
                    // fallback snapshot at all.
                    dayStart = new DateTime(1900, 1, 1, 8, 0, 0);
                    dayEnd = new DateTime(1900, 1, 1, 20, 0, 0);
                }

                proposedDayHours[day] = dayStart;
                proposedDayEndHours[day] = dayEnd;
            }

            // Check ALL active days have same start/end hours
            bool allActiveDaysHaveSameHours = true;
            DateTime? referenceHour = null;
            DateTime? referenceDayEndHour = null;
            // Every active day is compared with the first day enumerated, on start hour and minute
            // and on end hour, minute and day. The date of the start time is not compared.
            foreach (var kvp in proposedDayHours)
            {
                if (referenceHour == null)
                {
                    referenceHour = kvp.Value;
                    referenceDayEndHour = proposedDayEndHours[kvp.Key];
                }
                else if (kvp.Value.Hour != referenceHour.Value.Hour || kvp.Value.Minute != referenceHour.Value.Minute ||
                         proposedDayEndHours[kvp.Key].Hour != referenceDayEndHour.Value.Hour || proposedDayEndHours[kvp.Key].Minute != referenceDayEndHour.Value.Minute ||
                         proposedDayEndHours[kvp.Key].Day != referenceDayEndHour.Value.Day)
                {
                    allActiveDaysHaveSameHours = false;
                    break;
                }
            }

            // Check if all 7 days are active
            bool hasInactiveDays = (newTvtcond != 0x7F);

            // Calculate special days bitmask
            int existingSpecialDays = mySl.tvtcond2 & newTvtcond;
            // A selection is partial when the request does not cover every active day. For
            // example, with newTvtcond 0x7F, dayMask 0x06 and tvtcond2 0x00, the result is
            // partial, the newly marked days are 0x06, and the total is 0x06. A deactivation never
            // marks new days, because its dayMask bits are no longer in newTvtcond.
            bool isPartialSelection = ((dayMask & newTvtcond) != newTvtcond);
            int newlyMarkedSpecialDays = isPartialSelection ? (dayMask & newTvtcond & ~existingSpecialDays) : 0;
            int totalSpecialDays = existingSpecialDays | newlyMarkedSpecialDays;

            if (logBuilder != null) logBuilder.AppendLine($"      Special days analysis: dayMask=0x{dayMask:X2}, isPartialSelection={isPartialSelection}, existingSpecial=0x{existingSpecialDays:X2}, newSpecial=0x{newlyMarkedSpecialDays:X2}, total=0x{totalSpecialDays:X2}");

            // ================================================================
            // DETERMINE masterMode AND advancedMode
            // ================================================================
            if (allActiveDaysHaveSameHours && proposedDayHours.Count > 0 && !hasInactiveDays && totalSpecialDays == 0)
            {
                // Case 1: All 7 active days with same hours, no special days -> Simple mode
                newMasterMode = 1;
                // Simple mode requires all seven bits active (0x7F), the same hours everywhere and
                // no special day. It also clears tvtcond2.
                newAdvancedMode = 0;
                newTvtcond2 = 0;
                if (logBuilder != null) logBuilder.AppendLine($"      All 7 days active with same hours, no special days -> masterMode=1 (simple)");
            }
            else if (allActiveDaysHaveSameHours && proposedDayHours.Count > 0 && !hasInactiveDays && totalSpecialDays != 0)
            {
                // Case 1b: All active days same hours but some marked as special -> Advanced mode
                newMasterMode = 2;
                // Hours match across all seven days, but days already marked or newly marked
                // special keep the level in masterMode 2 with advancedMode 1.
                newTvtcond2 = totalSpecialDays;
                newAdvancedMode = 1;
                if (logBuilder != null) logBuilder.AppendLine($"      Same hours but special days exist -> masterMode=2, tvtcond2=0x{newTvtcond2:X2}");
            }
            else if (allActiveDaysHaveSameHours && proposedDayHours.Count > 0 && hasInactiveDays)
            {
                // Case 2: All active days same hours BUT some days inactive -> MODE 2 (WEEKLY)
                newMasterMode = 2;
                newTvtcond2 = totalSpecialDays;
                // With some days inactive the level stays in weekly mode 2, and advancedMode is 1
                // only if any special bit remains.
                newAdvancedMode = (newTvtcond2 != 0) ? 1 : 0;
                if (logBuilder != null) logBuilder.AppendLine($"      Same hours but inactive days exist -> masterMode=2 (weekly) tvtcond=0x{newTvtcond:X2}, tvtcond2=0x{newTvtcond2:X2}");
            }
            else if (proposedDayHours.Count > 0)
            {
                // Case 3: Different hours for some active days -> Advanced mode
                newMasterMode = 2;

                // Determine reference hours and preserve existing special days
                int preservedSpecialDays = dayMask & ~mySl.tvtcond2 & newTvtcond;
                // The preserved and modified masks only feed the log line below.
                // allActiveDaysModified is what chooses the reference hours.
                int modifiedSpecialDays = mySl.tvtcond2 & dayMask & newTvtcond;
                // This is true when the request covers every active day. For example, newTvtcond
                // 0x03 with dayMask 0x07 gives true.
                bool allActiveDaysModified = ((dayMask & newTvtcond) == newTvtcond) && newTvtcond != 0;

                if (logBuilder != null) logBuilder.AppendLine($"      dayMask analysis: nonSpecial=0x{preservedSpecialDays:X2}, special=0x{modifiedSpecialDays:X2} (old tvtcond2=0x{mySl.tvtcond2:X2}), allActiveDaysModified={allActiveDaysModified}");

                DateTime referenceStartHour, referenceEndHour;
                // The reference hours become the new default when every active day was changed.
                // Otherwise they come from the default snapshot, then the fallback, then the
                // adjusted times or 8h-20h.
                if (allActiveDaysModified && adjustedStartTime != null && adjustedEndTime != null)
                {
                    referenceStartHour = adjustedStartTime.Value;
                    referenceEndHour = adjustedEndTime.Value;
                    if (logBuilder != null) logBuilder.AppendLine($"      NEW Default hours (ALL active days modified): {referenceStartHour.Hour}h-{referenceEndHour.Hour}h");
                }
                else if (defaultSnapshot != null)
                {
                    referenceStartHour = new DateTime(1900, 1, 1, defaultSnapshot.GetStartHour(), 0, 0);
                    int refEndDay = defaultSnapshot.IsEndHourAfterMidnight() ? 2 : 1;
                    referenceEndHour = new DateTime(1900, 1, refEndDay, defaultSnapshot.GetEndHour(), 0, 0);
                    if (logBuilder != null) logBuilder.AppendLine($"      Keeping existing Default hours: {referenceStartHour.Hour}h-{referenceEndHour.Hour}h{(refEndDay > 1 ? " [after-midnight]" : "")}");
                }
                else if (fallbackSnapshot != null)
                {
                    referenceStartHour = new DateTime(1900, 1, 1, fallbackSnapshot.GetStartHour(), 0, 0);
                    int refEndDay = fallbackSnapshot.IsEndHourAfterMidnight() ? 2 : 1;
                    referenceEndHour = new DateTime(1900, 1, refEndDay, fallbackSnapshot.GetEndHour(), 0, 0);
                }
                else
                {
                    // The adjusted times are used here even for a partial request, but each falls
                    // back to 8h or 20h separately when it is missing.
                    referenceStartHour = adjustedStartTime ?? new DateTime(1900, 1, 1, 8, 0, 0);
                    referenceEndHour = adjustedEndTime ?? new DateTime(1900, 1, 1, 20, 0, 0);
                }

                // Special days start from the known total. Any non-special day whose hours differ
                // from the reference is then added.
                newTvtcond2 = totalSpecialDays;

                // Classify active days as special or non-special
                foreach (var kvp in proposedDayHours)
                {
                    int dayBit = dayMasks[kvp.Key];
                    if ((totalSpecialDays & dayBit) != 0)
                    {
                        if (logBuilder != null) logBuilder.AppendLine($"        {dayNames[kvp.Key]}: was/is special -> stays special");
                    }
                    else
                    {
                        // A day matches only if start hour and minute and end hour, minute and day
                        // are all equal. For example, with a reference of 8h-20h, a day at 9h-20h
                        // gets its bit set in tvtcond2.
                        bool matchesReference = kvp.Value.Hour == referenceStartHour.Hour && kvp.Value.Minute == referenceStartHour.Minute &&
                                                proposedDayEndHours[kvp.Key].Hour == referenceEndHour.Hour && proposedDayEndHours[kvp.Key].Minute == referenceEndHour.Minute &&
                                                proposedDayEndHours[kvp.Key].Day == referenceEndHour.Day;
                        if (!matchesReference)
                        {
                            newTvtcond2 |= dayBit;
                            if (logBuilder != null) logBuilder.AppendLine($"        {dayNames[kvp.Key]}: different hours -> special");
                        }
                        else
                        {
                            if (logBuilder != null) logBuilder.AppendLine($"        {dayNames[kvp.Key]}: same hours as Default -> non-special");
                        }
                    }
                }

                // advancedMode is 1 whenever any special bit ends up set, and 0 otherwise.
                newAdvancedMode = (newTvtcond2 != 0) ? 1 : 0;
                if (logBuilder != null) logBuilder.AppendLine($"      Result: masterMode=2, tvtcond2=0x{newTvtcond2:X2} (ref={referenceStartHour.Hour}h-{referenceEndHour.Hour}h)");
            }

            // If no day is active, proposedDayHours is empty and no mode branch ran, so
            // masterMode, tvtcond2 and advancedMode are returned as the level had them.
            result.NewMasterMode = newMasterMode;
            result.NewTvtcond = newTvtcond;
            result.NewTvtcond2 = newTvtcond2;
            result.NewAdvancedMode = newAdvancedMode;
            // The hour dictionaries are returned keyed by day index 0 to 6, with entries for
            // active days only.
            result.DayStartHours = proposedDayHours;
            result.DayEndHours = proposedDayEndHours;

            return result;
        }
    }
}
