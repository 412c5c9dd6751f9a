/*
 * Rewrites the start and end hours of a schedule level with a snapshot-and-rebuild pass, and
 * repairs a level by rebuilding it without new hours. The paste and repair entry points each load
 * the level and call pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel. They then check
 * the result with ValidateScheduleLevel, rerun the rebuild once if that check fails, and call
 * publishSchedule whatever the final outcome. AdjustTimeblocksForNewTimeSlot fits a list of
 * timeblock snapshots to a new slot: it keeps the blocks that overlap, stretches or cuts the first
 * and last, and falls back to one block built from the first original. Times are handled as
 * minutes of the day, and an end at or before its start is pushed past midnight by 1440. Each step
 * is written to a StringBuilder log, which the entry points return Base64-encoded in command2 and
 * also pass to AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Http;
using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region Paste Schedule Start And End Hours - Snapshot and Rebuild

        /// <summary>
        /// Adjuste les timeblocks existants pour correspondre à la nouvelle tranche horaire.
        /// Étend, réduit ou supprime les tonchiles selon l'intersection avec la nouvelle tranche.
        /// </summary>
        private List<SElementSnapshot> AdjustTimeblocksForNewTimeSlot(
            List<SElementSnapshot> originalTimeblocks,
            DateTime newStart,
            DateTime newEnd,
            StringBuilder logBuilder)
        {
            // Null or empty input yields a new empty list rather than null. This guard also
            // ensures that the fallback block below always has an original at index 0.
            if (originalTimeblocks == null || originalTimeblocks.Count == 0)
            {
                return new List<SElementSnapshot>();
            }

            // Calculer les minutes
            int newStartMinutes = newStart.Hour * 60 + newStart.Minute;
            int newEndMinutes = newEnd.Hour * 60 + newEnd.Minute;
            
            // An end on a later calendar day, or an end at or before the start, is treated as
            // crossing midnight and moved into the next day's minute range. Example: 22:00-06:00
            // gives start 1320 and end 360 + 1440 = 1800, and 08:00-08:00 gives 480 to 1920, a
            // full 24 hours.
            if (newEnd.Day > newStart.Day || newEndMinutes <= newStartMinutes)
            {
                newEndMinutes += 1440;
            }

            // logBuilder may be null, and every write uses ?., so the method also runs without a
            // log.
            logBuilder?.AppendLine("        AdjustTimeblocks: newSlot=" + newStart.Hour + "h" + newStart.Minute.ToString("D2") +
                                 "-" + newEnd.Hour + "h" + newEnd.Minute.ToString("D2") +
                                 " (" + originalTimeblocks.Count + " original tb)");

            // Holds new snapshot objects rather than the originals, so the start and end changes
            // in steps 2 and 3 do not alter the caller's snapshots. The copied item lists still
            // share the same item references.
            var adjustedTimeblocks = new List<SElementSnapshot>();

            // 1. Garder les tonchiles qui intersectent
            foreach (var orig in originalTimeblocks)
            {
                int origStart = orig.StartTime.Hour * 60 + orig.StartTime.Minute;
                int origEnd = orig.EndTime.Hour * 60 + orig.EndTime.Minute;
                
                // The same midnight rule as for the new slot, applied to each original block
                // against its own start.
                if (orig.EndTime.Day > orig.StartTime.Day || origEnd <= origStart)
                {
                    origEnd += 1440;
                }

                // Test d'intersection
                bool intersects = false;
                // The block is compared with the slot as it is, one day earlier and one day later,
                // so a block on the other side of midnight still counts. Example: with slot
                // 1320-1800 and block 02:00-04:00 (120-240), the +1440 shift gives 1560-1680,
                // which lies inside the slot, so the block is kept. Blocks that only touch an edge
                // of the slot do not count, because both comparisons are strict.
                for (int shift = -1440; shift <= 1440; shift += 1440)
                {
                    if (origStart + shift < newEndMinutes && origEnd + shift > newStartMinutes)
                    {
                        intersects = true;
                    }
                }
                if (intersects)
                {
                    // Créer une copie
                    var adjusted = new SElementSnapshot
                    {
                        StartTime = orig.StartTime,
                        EndTime = orig.EndTime,
                        ParamSE = orig.ParamSE,
                        Items = new List<SEItemSnapshot>(orig.Items)
                    };
                    adjustedTimeblocks.Add(adjusted);
                    logBuilder?.AppendLine("          Kept: " + orig.StartTime.Hour + "h" + orig.StartTime.Minute.ToString("D2") + "-" + orig.EndTime.Hour + "h" + orig.EndTime.Minute.ToString("D2"));
                }
                else
                {
                    logBuilder?.AppendLine("          Filtered out: " + orig.StartTime.Hour + "h" + orig.StartTime.Minute.ToString("D2") + "-" + orig.EndTime.Hour + "h" + orig.EndTime.Minute.ToString("D2"));
                }
            }

            // When nothing overlaps, the result is a single block covering exactly the new slot,
            // with the first original's ParamSE and a copy of its item list. Steps 2 to 4 are
            // skipped in that case.
            if (adjustedTimeblocks.Count == 0)
            {
                logBuilder?.AppendLine("          No intersecting timeblocks - creating new with first tb content");
                var newBlock = new SElementSnapshot
                {
                    StartTime = newStart,
                    EndTime = newEnd,
                    ParamSE = originalTimeblocks[0].ParamSE,
                    Items = new List<SEItemSnapshot>(originalTimeblocks[0].Items)
                };
                return new List<SElementSnapshot> { newBlock };
            }

            // 2. Ajuster le premier tonchile si ses heures ne correspondent pas
            var firstBlock = adjustedTimeblocks[0];
            // Only the first kept block by list position gets the new start, and the list is not
            // sorted here, so input order decides which block that is. A start already equal in
            // minutes is left untouched, date part included.
            int firstStart = firstBlock.StartTime.Hour * 60 + firstBlock.StartTime.Minute;
            if (firstStart != newStartMinutes)
            {
                firstBlock.StartTime = newStart;
                logBuilder?.AppendLine("          Adjusted first start: " + newStart.Hour + "h" + newStart.Minute.ToString("D2") + 
                                     (firstStart > newStartMinutes ? " (extended)" : " (trimmed)"));
            }

            // 3. Ajuster le dernier tonchile
            var lastBlock = adjustedTimeblocks[adjustedTimeblocks.Count - 1];
            // Only the last kept block gets the new end. With a single kept block, the same copy
            // receives both the new start and the new end. Its old end is normalised against its
            // own start before the comparison, so an old 06:00 end after a 22:00 start compares as
            // 1800.
            int lastEnd = lastBlock.EndTime.Hour * 60 + lastBlock.EndTime.Minute;
            int lastStart = lastBlock.StartTime.Hour * 60 + lastBlock.StartTime.Minute;
            if (lastBlock.EndTime.Day > lastBlock.StartTime.Day || lastEnd <= lastStart)
            {
                lastEnd += 1440;
            }
            // Any blocks between the first and the last keep their original hours.
            if (lastEnd != newEndMinutes)
            {
                lastBlock.EndTime = newEnd;
                logBuilder?.AppendLine("          Adjusted last end: " + newEnd.Hour + "h" + newEnd.Minute.ToString("D2") + 
                                     (lastEnd < newEndMinutes ? " (extended)" : " (trimmed)"));
            }

            // 4. Supprimer les tonchiles vides (start >= end)
            var finalTimeblocks = new List<SElementSnapshot>();
            // Each span is recomputed with the midnight rule after steps 2 and 3 may have changed
            // it, and only blocks whose start is before their end are returned.
            foreach (var tb in adjustedTimeblocks)
            {
                int tbStart = tb.StartTime.Hour * 60 + tb.StartTime.Minute;
                int tbEnd = tb.EndTime.Hour * 60 + tb.EndTime.Minute;
                if (tb.EndTime.Day > tb.StartTime.Day || tbEnd <= tbStart)
                {
                    tbEnd += 1440;
                }

                if (tbStart < tbEnd)
                {
                    finalTimeblocks.Add(tb);
                }
                else
                {
                    logBuilder?.AppendLine("          Removed invalid tb (start>=end): " + tb.StartTime.Hour + "h" + tb.StartTime.Minute.ToString("D2") + "-" + tb.EndTime.Hour + "h" + tb.EndTime.Minute.ToString("D2"));
                }
            }

            logBuilder?.AppendLine("          Result: " + finalTimeblocks.Count + " timeblock(s)");
            return finalTimeblocks;
        }

        /// <summary>
        /// Paste new start/end hours to schedule level(s) using SNAPSHOT & REBUILD approach.
        /// Captures original content, applies new time range to ALL levels, then replaces content.
        /// telrevexParams.command1 = start hour (HH:mm)
        /// telrevexParams.command2 = end hour (HH:mm)
        /// telrevexParams.var1 = Level ID
        /// telrevexParams.var2 = day mode (0=all days, 1=Monday to Friday, 2=Sunday, 3=individual days)
        /// telrevexParams.var3-9 = individual day flags
        /// </summary>
        private TELREVEXAwesomiumParams pasteScheduleStartAndEndHours_SnapshotRebuild(
            myViewBag v,
            TELREVEXAwesomiumParams telrevexParams)
        {
            // Created before the try block so that the catch can append to and return everything
            // logged up to the failure.
            StringBuilder logMessageBuilder = new StringBuilder();
            try
            {
                logMessageBuilder.AppendLine("[SNAPSHOT & REBUILD Mode]");
                logMessageBuilder.AppendLine("Date: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                
                // A null command reads as an empty string, which leaves the matching time null
                // below.
                string startHourStr = telrevexParams.command1 ?? "";
                string endHourStr = telrevexParams.command2 ?? "";
                // var1 is read now because it is overwritten with the processed count on success.
                int id_scheduleLevelSelected = telrevexParams.var1;
                
                logMessageBuilder.AppendLine("Level ID: " + id_scheduleLevelSelected);
                logMessageBuilder.AppendLine("Start Hour: " + startHourStr + " | End Hour: " + endHourStr);

                // Compute day
                int day = 0;
                // Days form a bit mask. Mode 0 and any unknown mode set all seven bits (1+2+...+64
                // = 127), mode 1 sets 2+4+8+16+32 = 62, and mode 2 sets bit 1 alone. Mode 3 adds
                // one bit per flag equal to 1: var3 to var7 give the bits of mode 1 and var9 gives
                // the bit of mode 2, so var3 plus var9 gives 3.
                switch (telrevexParams.var2)
                {
                    case 0: day = 127; break;
                    case 1: day = 62; break;
                    case 2: day = 1; break;
                    case 3:
                        if (telrevexParams.var3 == 1) day += 2;
                        if (telrevexParams.var4 == 1) day += 4;
                        if (telrevexParams.var5 == 1) day += 8;
                        if (telrevexParams.var6 == 1) day += 16;
                        if (telrevexParams.var7 == 1) day += 32;
                        if (telrevexParams.var8 == 1) day += 64;
                        if (telrevexParams.var9 == 1) day += 1;
                        break;
                    default: day = 127; break;
                }
                
                logMessageBuilder.AppendLine("Days: 0x" + day.ToString("X2"));

                // Only mode 3 with no flag equal to 1 reaches zero, and that request stops here
                // before anything is loaded or changed.
                if (day == 0)
                {
                    telrevexParams.error = "No days selected";
                    telrevexParams.command1 = "Error";
                    return telrevexParams;
                }

                // Parse hours
                DateTime? newStart = null;
                DateTime? newEnd = null;
                bool isDeactivationMode = false;

                // Each time is split on the colon. Fewer than two parts leaves the time null,
                // non-numeric parts make int.Parse throw into the catch below, and any parts after
                // the minutes are ignored.
                if (!string.IsNullOrEmpty(startHourStr))
                {
                    string[] parts = startHourStr.Split(':');
                    if (parts.Length >= 2)
                    {
                        int h = int.Parse(parts[0]);
                        int m = int.Parse(parts[1]);
                        // All times sit on the fixed base date 1900-01-01, so only the hour, the
                        // minute and the day offset carry meaning.
                        newStart = new DateTime(1900, 1, 1, h, m, 0);
                    }
                }
                if (!string.IsNullOrEmpty(endHourStr))
                {
                    // An end at or before the start is placed on 1900-01-02, which
                    // AdjustTimeblocksForNewTimeSlot detects through its Day check. Example: 22:00
                    // to 06:00 puts the end on day 2, while 09:00 to 17:00 stays on day 1. Without
                    // a parsed start, the end stays on day 1.
                    string[] parts = endHourStr.Split(':');
                    if (parts.Length >= 2)
                    {
                        int h = int.Parse(parts[0]);
                        int m = int.Parse(parts[1]);
                        
                        // Check if end time is after start time on the same day
                        if (newStart.HasValue && (h < newStart.Value.Hour || (h == newStart.Value.Hour && m <= newStart.Value.Minute)))
                        {
                            // End time is before or equal start time - assume next day (overnight)
                            newEnd = new DateTime(1900, 1, 2, h, m, 0);
                        }
                        else
                        {
                            // Same day
                            newEnd = new DateTime(1900, 1, 1, h, m, 0);
                        }
                    }
                }

                // DEACTIVATION MODE: times 01:00-01:00 mean deactivation
                if (startHourStr == "01:00" && endHourStr == "01:00")
                {
                    // The match is on the raw strings, so only exactly "01:00" for both takes this
                    // branch. Both parsed times are then dropped, and the rebuild gets null hours
                    // with the deactivation flag set.
                    isDeactivationMode = true;
                    newStart = null;
                    newEnd = null;
                    logMessageBuilder.AppendLine("MODE: DEACTIVATION (01:00-01:00 convention)");
                }

                // Load root level config
                List<ScheduleLevels> levels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(
                    v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, id_scheduleLevelSelected, 0, "");
                // A missing level returns Error before any rebuild or publish.
                if (levels == null || levels.Count == 0)
                {
                    telrevexParams.error = "Cannot find scheduleLevel";
                    telrevexParams.command1 = "Error";
                    return telrevexParams;
                }
                // Only the first returned row is used. It supplies the state written to the log
                // and the object and compteur later handed to publishSchedule.
                ScheduleLevels root = levels[0];
                root.putArgument();

                logMessageBuilder.AppendLine("");
                logMessageBuilder.AppendLine("--- Current State ---");
                logMessageBuilder.AppendLine("  masterMode=" + root.masterMode + ", advancedMode=" + root.advancedMode);
                logMessageBuilder.AppendLine("  tvtcond=0x" + root.tvtcond.ToString("X2") + ", tvtcond2=0x" + root.tvtcond2.ToString("X2"));
                logMessageBuilder.AppendLine("  timeSlot=" + root.timeSlot);

                // SNAPSHOT & REBUILD: Process root level first, then cascade
                int processed = 0;
                int skipped = 0;
                // The counters are passed by reference and filled by the rebuild. The seventh
                // argument is true here, as in every rebuild call in this file.
                pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel(v, id_scheduleLevelSelected, day, newStart, newEnd, isDeactivationMode, true, ref processed, ref skipped, logMessageBuilder);

                logMessageBuilder.AppendLine("");
                logMessageBuilder.AppendLine("Cascade completed: processed=" + processed + ", skipped=" + skipped);

                // VALIDATION FINALE avec réparation automatique
                logMessageBuilder.AppendLine("");
                logMessageBuilder.AppendLine("--- Validation (1ère passe) ---");
                
                string validationError;
                string validationPath;
                // Validation in the paste path always runs with true as its third argument.
                bool isValid = ValidateScheduleLevel(v, id_scheduleLevelSelected, true, out validationPath, out validationError);
                
                if (!isValid)
                {
                    logMessageBuilder.AppendLine("ERREURS DÉTECTÉES:");
                    logMessageBuilder.AppendLine(validationError);
                    logMessageBuilder.AppendLine("");
                    logMessageBuilder.AppendLine("--- Tentative de réparation automatique (2ème passe) ---");
                    
                    // Deuxième passe de réparation pour les erreurs détectées
                    int processed2 = 0;
                    int skipped2 = 0;
                    // Same rebuild with the same parameters but separate counters, so the var1 and
                    // var2 values returned below still come from the first pass.
                    pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel(v, id_scheduleLevelSelected, day, newStart, newEnd, isDeactivationMode, true, ref processed2, ref skipped2, logMessageBuilder);
                    
                    logMessageBuilder.AppendLine("");
                    logMessageBuilder.AppendLine("2ème passe completed: processed=" + processed2 + ", skipped=" + skipped2);
                    logMessageBuilder.AppendLine("");
                    logMessageBuilder.AppendLine("--- Validation (2ème passe) ---");
                    
                    // Re-valider après la 2ème passe
                    string validationError2;
                    string validationPath2;
                    bool isValidAfterRepair = ValidateScheduleLevel(v, id_scheduleLevelSelected, true, out validationPath2, out validationError2);
                    
                    // A failure after the second pass is only logged. Execution still goes on to
                    // publish, and command1 is still set to OK.
                    if (!isValidAfterRepair)
                    {
                        logMessageBuilder.AppendLine("ERREURS PERSISTANTES après 2ème passe:");
                        logMessageBuilder.AppendLine(validationError2);
                        logMessageBuilder.AppendLine("");
                        logMessageBuilder.AppendLine("[WARNING] Publication malgré les erreurs - données potentiellement corrompues");
                        // On continue quand même la publication
                    }
                    else
                    {
                        logMessageBuilder.AppendLine("RÉPARATION RÉUSSIE après 2ème passe");
                    }
                }
                else
                {
                    logMessageBuilder.AppendLine("Validation OK");
                }

                // Publish
                publishSchedule(v, 0, root.compteur, 0, root, 0, 1, "", "", "", "");
                logMessageBuilder.AppendLine("");
                logMessageBuilder.AppendLine("Publish: TRIGGERED");

                // Inputs are reused as outputs: var1 and var2 hold the first-pass counts, and
                // command2 replaces the end-hour text with the UTF-8 log in Base64.
                telrevexParams.command1 = "OK";
                telrevexParams.var1 = processed;
                telrevexParams.var2 = skipped;
                string logMessage = logMessageBuilder.ToString();
                telrevexParams.command2 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(logMessage));

                AjouteDebug("pasteScheduleStartAndEndHours_SnapshotRebuild logMessage=" + logMessage);
                return telrevexParams;
            }
            catch (Exception ex)
            {
                // Any exception from parsing, loading, rebuilding, validating or publishing lands
                // here. The log so far, plus the message and stack trace, is returned in command2,
                // and nothing in this block reverts earlier work.
                AjouteDebug("pasteScheduleStartAndEndHours_SnapshotRebuild EXCEPTION: " + ex.Message + " stack: " + ex.StackTrace);
                logMessageBuilder.AppendLine("");
                logMessageBuilder.AppendLine("EXCEPTION: " + ex.Message);
                logMessageBuilder.AppendLine("Stack: " + ex.StackTrace);
                telrevexParams.command1 = "Error";
                telrevexParams.error = ex.Message;
                telrevexParams.command2 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(logMessageBuilder.ToString()));
                return telrevexParams;
            }
        }
        
        /// <summary>
        /// Répare un scheduleLevel en utilisant l'approche Snapshot & Rebuild.
        /// Reconstruit le niveau sans changer les heures, valide (avec une deuxième passe si nécessaire),
        /// puis re-publie.
        /// </summary>
        private TELREVEXAwesomiumParams repairScheduleLevel_SnapshotRebuild(myViewBag v, int scheduleLevelId, bool recursive)
        {
            // A new result object is built here, whereas the paste path mutates and returns the
            // caller's object.
            TELREVEXAwesomiumParams telrevexParams = new TELREVEXAwesomiumParams();
            StringBuilder logBuilder = new StringBuilder();
            
            try
            {
                logBuilder.AppendLine("[REPAIR MODE - Snapshot & Rebuild]");
                logBuilder.AppendLine("Date: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                logBuilder.AppendLine("Level ID: " + scheduleLevelId);
                logBuilder.AppendLine("Recursive: " + recursive);

                // Charger la configuration actuelle du scheduleLevel
                List<ScheduleLevels> levels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelId, 0, "");
                if (levels == null || levels.Count == 0)
                {
                    telrevexParams.error = "Cannot find scheduleLevel";
                    telrevexParams.command1 = "Error";
                    return telrevexParams;
                }
                ScheduleLevels sl = levels[0];
                sl.putArgument();

                logBuilder.AppendLine("");
                logBuilder.AppendLine("--- Current State ---");
                logBuilder.AppendLine("  masterMode=" + sl.masterMode + ", advancedMode=" + sl.advancedMode);
                logBuilder.AppendLine("  tvtcond=0x" + sl.tvtcond.ToString("X2") + ", tvtcond2=0x" + sl.tvtcond2.ToString("X2"));

                // Exécuter la reconstruction avec paramètres NULL
                int processed = 0;
                int skipped = 0;
                // Rebuild with day mask 0, null start and end, and no deactivation. The seventh
                // argument is still true; recursive only reaches the validation calls.
                pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel(v, scheduleLevelId, 0, null, null, false, true, ref processed, ref skipped, logBuilder);

                logBuilder.AppendLine("");
                logBuilder.AppendLine("Repair completed: processed=" + processed + ", skipped=" + skipped);

                // VALIDATION FINALE avec deuxième passe si nécessaire
                logBuilder.AppendLine("");
                logBuilder.AppendLine("--- Validation après réparation ---");
                
                string validationError;
                string validationPath;
                // Unlike the paste path, recursive is passed through to validation.
                bool isValid = ValidateScheduleLevel(v, scheduleLevelId, recursive, out validationPath, out validationError);
                
                if (!isValid)
                {
                    logBuilder.AppendLine("ERREURS PERSISTANTES:");
                    logBuilder.AppendLine(validationError);
                    logBuilder.AppendLine("");
                    logBuilder.AppendLine("--- 2ème tentative de réparation ---");
                    
                    // Deuxième passe
                    processed = 0;
                    skipped = 0;
                    pasteScheduleStartAndEndHours_SnapshotRebuild_ProcessLevel(v, scheduleLevelId, 0, null, null, false, true, ref processed, ref skipped, logBuilder);
                    
                    // isValid is overwritten so that the returned status reflects the last
                    // validation.
                    isValid = ValidateScheduleLevel(v, scheduleLevelId, recursive, out validationPath, out validationError);
                    if (!isValid)
                    {
                        logBuilder.AppendLine("ÉCHEC: erreurs non réparables");
                        logBuilder.AppendLine(validationError);
                    }
                    else
                    {
                        logBuilder.AppendLine("RÉPARATION RÉUSSIE après 2ème tentative");
                    }
                }
                else
                {
                    logBuilder.AppendLine("Validation OK");
                }

                // Publier
                publishSchedule(v, 0, sl.compteur, 0, sl, 0, 1, "", "", "", "");
                logBuilder.AppendLine("");
                logBuilder.AppendLine("Publish: TRIGGERED");

                // WARNING, rather than Error, reports a level that was published even though it
                // still fails validation.
                telrevexParams.command1 = isValid ? "OK" : "WARNING";
                telrevexParams.var1 = processed;
                string logMessage = logBuilder.ToString();
                telrevexParams.command2 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(logMessage));

                AjouteDebug("repairScheduleLevel_SnapshotRebuild logMessage=" + logMessage);
                return telrevexParams;
            }
            catch (Exception ex)
            {
                // Unlike the paste path, the returned log carries only the exception message; the
                // stack trace goes only to AjouteDebug.
                AjouteDebug("repairScheduleLevel_SnapshotRebuild EXCEPTION: " + ex.Message + " stack: " + ex.StackTrace);
                logBuilder.AppendLine("");
                logBuilder.AppendLine("EXCEPTION: " + ex.Message);
                telrevexParams.command1 = "Error";
                telrevexParams.error = ex.Message;
                telrevexParams.command2 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(logBuilder.ToString()));
                return telrevexParams;
            }
        }

        /// <summary>
        /// Repair scheduleLevel using Snapshot & Rebuild
        /// telrevexParams.var1 = Level ID, telrevexParams.var2 = 1 for recursive
        /// </summary>
        private TELREVEXAwesomiumParams repairScheduleLevelAPI(myViewBag v, TELREVEXAwesomiumParams telrevexParams)
        {
            int id_scheduleLevelSelected = telrevexParams.var1;
            // Only a var2 of exactly 1 enables recursive validation; any other value means
            // non-recursive.
            bool recursive = (telrevexParams.var2 == 1);
            
            AjouteDebug("repairScheduleLevelAPI called: levelId=" + id_scheduleLevelSelected + ", recursive=" + recursive);
            // The caller's params object is not returned; the result is the new object built by
            // the repair method.
            return repairScheduleLevel_SnapshotRebuild(v, id_scheduleLevelSelected, recursive);
        }

        #endregion // Paste Schedule Start And End Hours - Snapshot and Rebuild
    }
}
