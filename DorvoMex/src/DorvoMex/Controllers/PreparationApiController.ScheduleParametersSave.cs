/*
 * Handles an authorized POST that updates one schedule level's timing, day masks, modes, publish
 * flags and device settings, then regenerates, validates and publishes its schedules.
 * saveTvtScheduleParameters loads the level and folds the request into its timeSlot, tvtcond,
 * tvtcond2, masterMode, advancedMode and publishMode fields. A newOne flag tracks whether anything
 * changed, and the level row is stored only when it did. Schedule rebuilding, a per-level device
 * parameters XML file, validation with repair from a snapshot taken beforehand, and optional
 * propagation to child levels follow, in that order. saveEvWLevelParameter sets a level's full
 * name on its parameter entry, adds new entries to the shared parameter set and persists that set.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using QuaviZo.sources;
using DorvoMex.Models;

using Http = System.Web.Http;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Saves the provided tvt schedule parameters.
        /// </summary>
        /// <param name="tvtParams">The tvt parameters.</param>
        /// <returns></returns>
        [Http.Authorize]
        [Http.HttpPost]
        public TvtScheduleParameters saveTvtScheduleParameters(TvtScheduleParameters tvtParams)
        {
            // Any exception from here on is logged and swallowed. The caller then gets tvtParams
            // back as it stood, including any flags this method already cleared, rather than an
            // error.
            try
            {
                // Map of schedule levels keyed by ID, filled only when first needed. It is used to
                // walk up the parent chain and to build the level's full name.
                Dictionary<int, ScheduleLevels> sll2 = null;
                // A value of 0 means no propagation to child levels. The branch before publishing
                // treats 1 and 2 alike. 2 is set only where this level's schedules were recreated
                // here, and the final propagation check leaves a 2 unchanged.
                int mustUpdateAllSubLevelsForStartEndHour = 0;
                // A missing view bag, an empty user email, a null request or a zero scheduleLevel
                // each end the call with a null result before anything is read or written.
                var myViewBag = getViewBag(true);
                if (myViewBag == null)
                    return null;
                if (myViewBag.userEmail == "")
                {
                    return null;
                }

                if (tvtParams == null || tvtParams.scheduleLevel == 0)
                    return null;

                // Verify user has access to the target level before making any modifications
                int targetLevelId = tvtParams.scheduleLevel;
                // The access check runs before the level is loaded. A denied user gets null, and
                // only a debug line with the level ID and email is written.
                if (!verifieSiScheduleLevelEstAccessible(myViewBag, targetLevelId, 1))
                {
                    AjouteDebug("saveTvtScheduleParameters id=" + targetLevelId + " not accessible for user " + myViewBag.userEmail);
                    return null;
                }

                AjouteDebug("saveTvtScheduleParameters level=" + targetLevelId);

                // Récupérer directement le niveau cible par son ID (même sans accès au parent)
                var scheduleList = myViewBag.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(
                    myViewBag.myTVTHelper.TVT.myCompanyID,
                    myViewBag.tvtUser,
                    targetLevelId, 0, "");
                
                // The first entry of the list fetched by the level ID is taken as the target. A
                // null or empty list ends the call with null.
                if (scheduleList == null || scheduleList.Count == 0)
                {
                    AjouteDebug("saveTvtScheduleParameters cannot find scheduleLevel " + targetLevelId);
                    return null;
                }
                
                ScheduleLevels mySl = scheduleList[0];
                // putArgument is called on a fetched level before its fields are read, and
                // faitArgument before each ScheduleLevelsUpdate. The same pairing recurs for the
                // parent level and before each creeSchedule2 call.
                mySl.putArgument();
                
                // Détecter si mustChangeAllSubLevels est actif (propagation vers niveaux enfants)
                bool isMustChangeAllSubLevelsMode = tvtParams.mustChangeAllSubLevels;
                
                // Protection : ne pas propager depuis le niveau root (level=0)
                // Les niveaux enfants du root ont leur propre config de masterMode
                if (isMustChangeAllSubLevelsMode)
                {
                    // Propagation to child levels is kept only when the configured medias URL
                    // contains a specific host name. Otherwise the request flag is cleared
                    // silently, and the caller sees it returned as false.
                    var configCheck = System.Web.HttpContext.Current.Application["Configuration"] as configuration;
                    string mediasURLCheck = configCheck.mediasURL.ToLower();
                    if (!mediasURLCheck.Contains("main-server.example"))
                    {
                        tvtParams.mustChangeAllSubLevels = false;
                    }
                    else
                    {
                        // Here level holds the parent's ID, as the ancestor walk further down also
                        // reads it. Propagation is refused for a level with no parent (0), and
                        // below for one whose parent itself has no parent.
                        if (mySl.level == 0)
                        {
                            AjouteDebug("saveTvtScheduleParameters: mustChangeAllSubLevels blocked - level is root (level=0)");
                            tvtParams.mustChangeAllSubLevels = false;
                        }
                        else
                        {
                            // Vérifier aussi si le parent du niveau modifié est le root
                            var parentLevels = myViewBag.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(
                                myViewBag.myTVTHelper.TVT.myCompanyID, myViewBag.tvtUser,
                                mySl.level, 0, "");
                            if (parentLevels != null && parentLevels.Count > 0)
                            {
                                parentLevels[0].putArgument();
                                if (parentLevels[0].level == 0)
                                {
                                    AjouteDebug("saveTvtScheduleParameters: mustChangeAllSubLevels blocked - parent is root (parent.level=0)");
                                    tvtParams.mustChangeAllSubLevels = false;
                                }
                            }
                        }
                    }
                }

                // --- Capture snapshot BEFORE any modification ---
                SnapshotResult snapshot = null;
                // Collects the before, after and repair states. It is written to the debug output
                // only when the snapshot has content.
                StringBuilder repairLog = new StringBuilder();

                // The snapshot is taken only for levels with masterMode 1 or more, which are the
                // only ones this method goes on to change. If validation fails later, it is the
                // source used to rebuild the schedules.
                if (mySl.masterMode >= 1)
                {
                    repairLog.AppendLine("===== ÉTAT AVANT MODIFICATIONS =====");
                    repairLog.AppendLine($"Level {targetLevelId} ({mySl.name})");
                    repairLog.AppendLine($"  masterMode={mySl.masterMode}, advancedMode={mySl.advancedMode}");
                    repairLog.AppendLine($"  tvtcond=0x{mySl.tvtcond:X2}, tvtcond2=0x{mySl.tvtcond2:X2}");
                    repairLog.AppendLine($"  timeSlot={mySl.timeSlot}");
                    repairLog.AppendLine();

                    snapshot = CreateSnapshotForLevel(myViewBag, targetLevelId, mySl, repairLog);
                    AjouteDebug($"saveTvtScheduleParameters: snapshot créé, {snapshot.Snapshots.Count} schedule(s)");
                }

                // Bit 16384 of publishMode is logged here and again just before the update, so the
                // two lines can be compared. The same bit later sets generalSwitchOff in the
                // device parameters.
                if ((mySl.publishMode & 16384) != 0) { AjouteDebug("saveTvtScheduleParameters avant: OUI"); } else { AjouteDebug("saveTvtScheduleParameters avant: NON"); }
                // Levels with masterMode 0 are not edited. The request comes back carrying an
                // error text, and nothing has been written yet.
                if (mySl.masterMode == 0)
                {
                    AjouteDebug("saveTvtScheduleParameters level=" + targetLevelId + " !! Cannot handle daily schedule in webaccess!!");
                    tvtParams.error = "Cannot handle daily schedule in webaccess";
                    return tvtParams;
                }
                AjouteDebug("saveTvtScheduleParameters tvtParams.tvtcond=" + tvtParams.tvtcond);
                // cond and cond2 hold the decoded tvtcond and tvtcond2 of the request. jj is a day
                // mask (127 has all seven bits set), and st/et are start and end times compared in
                // minutes.
                timeConditions cond = prendConditions(myViewBag, tvtParams.tvtcond);
                timeConditions cond2 = prendConditions(myViewBag, tvtParams.tvtcond2);
                AjouteDebug("saveTvtScheduleParameters cond.jj=" + cond.jj + " cond2.jj=" + cond2.jj);
                bool newOne = false;
                // The old values let later steps tell whether mode, masks or time changed. That
                // decides both the database update and which kind of schedule rebuild runs.
                int oldTime = mySl.timeSlot;
                int oldTvtcond = mySl.tvtcond;
                int oldTvtcond2 = mySl.tvtcond2;
                int oldMasterMode = mySl.masterMode;
                int oldAdvancedMode = mySl.advancedMode;

                // timeSlot : bits 0-7 = heure début ×2, bits 16-23 = heure fin
                int slot = mySl.timeSlot;
                int startHour, newStartHour, endHour, newEndHour;
                // startHour and endHour are in minutes despite their names. Example: timeSlot
                // 1310737 has low byte 17, and 17/2 = 8 gives 480 minutes; 1310737/65536 = 20
                // gives 1200 minutes. An empty slot counts as 180 minutes for both.
                if (slot == 0)
                {
                    startHour = 180; endHour = 180;
                }
                else
                {
                    startHour = ((slot) & 0xFF) / 2 * 60;
                    endHour = ((slot) / (65536)) * 60;
                }

                // A new start or end time is refused, with only a debug line, when the level has a
                // parent and heritage is 0.
                if ((cond.st != startHour) || (cond.et != endHour))
                {
                    // time to change!
                    if ((mySl.heritage == 0) && (mySl.level != 0))
                    {
                        AjouteDebug("saveTvtScheduleParameters can't set startHour because Heritage is set!!");
                    }
                    else
                    {
                        newOne = true;
                        // cond.st and cond.et are in minutes; integer division keeps whole hours
                        // and drops any leftover minutes.
                        newStartHour = cond.st / 60;
                        newEndHour = cond.et / 60;
                        AjouteDebug("saveTvtScheduleParameters set startHour=" + newStartHour + " endHour=" + (newEndHour));
                        // Encodes the hours back into the slot. Start 8 and end 20 give 1 + 16 +
                        // 1310720 = 1310737. The added 1 sits in bit 0 and disappears in the
                        // integer division by 2 when decoding.
                        mySl.timeSlot = 1 + newStartHour * 2 + newEndHour * 65536;
                        // Keeps startHour and endHour in minutes for the log entry written during
                        // propagation.
                        startHour = cond.st;
                        endHour = cond.et;
                    }
                }

                // check if tvtcond has changed
                if (mySl.tvtcond != cond.jj)
                {
                    // The request's day masks are adopted whenever they differ. masterMode is
                    // derived from them further down.
                    mySl.tvtcond = cond.jj;
                }
                if (mySl.tvtcond2 != cond2.jj)
                {
                    mySl.tvtcond2 = cond2.jj;
                }

                // check old and new mode
                int newMode = 0;
                // newMode is 1 for advanced mode and 0 otherwise. It is compared with the stored
                // advancedMode to detect a switch in either direction.
                if (tvtParams.advancedMode)
                {
                    newMode = 1;
                }
                else
                {
                    newMode = 0;
                }
                AjouteDebug("saveTvtScheduleParameters advancedMode=" + newMode + " mySl.advancedMode=" + mySl.advancedMode);

                // if we had advancedMode=1, but no more, we delete Nigth, etc schedules
                bool deleteAllSchedulesAfterThisOne = false;
                // Turning advanced mode off resets this level's schedules right away. It also
                // flags that they must be recreated after the level is saved.
                if ((newMode == 0) && (mySl.advancedMode==1))
                {
                    AjouteDebug("saveTvtScheduleParameters Aie");

                    // delete all schedules in schedules table for this level!
                    resetSchedule(myViewBag, targetLevelId, 0);
                    deleteAllSchedulesAfterThisOne = true;
                }
                // Turning advanced mode on forces the day mask to all seven days. The block below
                // then takes the advanced path: masterMode becomes 2 unless tvtcond2 is 0 or 127.
                if ((newMode == 1) && (mySl.advancedMode == 0))
                {
                    AjouteDebug("saveTvtScheduleParameters Aie1");

                    cond.jj = 127;
                    mySl.tvtcond = cond.jj;
                }
                if (mySl.advancedMode != newMode)
                {
                    mySl.advancedMode = newMode;
                    newOne = true;
                }
                AjouteDebug("saveTvtScheduleParameters cond.jj=" + cond.jj + " advancedMode=" + newMode);


                // first we read up values
                if (cond.jj == 127)
                {
                    AjouteDebug("saveTvtScheduleParameters A1");
                    if (mySl.advancedMode == 0)
                    {
                        AjouteDebug("saveTvtScheduleParameters A2");

                        // standard mode
                        mySl.masterMode = 1;
                        mySl.tvtcond2 = 0;
                        newOne = true;
                    }
                    else
                    {
                        AjouteDebug("saveTvtScheduleParameters A3");

                        // advanced mode with Active period
                        if ((cond2.jj == 127) || (cond2.jj == 0))
                        {
                            AjouteDebug("saveTvtScheduleParameters A4");

                            mySl.masterMode = 1;
                            mySl.tvtcond2 = 0;
                            mySl.advancedMode = 0;
                            newOne = true;
                        }
                        else
                        {
                            AjouteDebug("saveTvtScheduleParameters A5");

                            mySl.masterMode = 2;
                            newOne = true;
                        }
                    }
                }
                else
                {
                    AjouteDebug("saveTvtScheduleParameters A6");

                    mySl.masterMode = 2;
                    newOne = true;
                    if (mySl.advancedMode == 0)
                    {
                        AjouteDebug("saveTvtScheduleParameters A7");
                        mySl.tvtcond2 = 0;
                    }
                }

                // Bit 4096 of publishMode stores timeCannotBeChanged and bit 8192 stores the
                // notConcerned flag. Each bit is cleared and then re-added only when the request
                // value differs, so the other bits stay untouched.
                bool oldTimeCannotBeChanged = false;
                if ((mySl.publishMode & 4096) != 0)
                {
                    oldTimeCannotBeChanged = true;
                }

                AjouteDebug("saveTvtScheduleParameters avant startTimeCannot=" + oldTimeCannotBeChanged.ToString() + " tvtParams.timeCannotBeChanged=" + tvtParams.timeCannotBeChanged.ToString());

                if (tvtParams.timeCannotBeChanged != oldTimeCannotBeChanged)
                {
                    // publishMode update
                    if ((mySl.publishMode & 4096) != 0) mySl.publishMode -= 4096;
                    if (tvtParams.timeCannotBeChanged)
                    {
                        AjouteDebug("saveTvtScheduleParameters ici");
                        mySl.publishMode += 4096;
                    }
                    newOne = true;
                }

                bool oldNotConcernedByEcowattSignals = false;
                if ((mySl.publishMode & 8192) != 0)
                {
                    oldNotConcernedByEcowattSignals = true;
                }

                AjouteDebug("saveTvtScheduleParameters avant notConcerned=" + oldNotConcernedByEcowattSignals.ToString() + " tvtParams.notConcernedByEcowattSignals=" + tvtParams.notConcernedByEcowattSignals.ToString());
                if (tvtParams.notConcernedByEcowattSignals != oldNotConcernedByEcowattSignals)
                {
                    // publishMode update
                    if ((mySl.publishMode & 8192) != 0) mySl.publishMode -= 8192;
                    if (tvtParams.notConcernedByEcowattSignals)
                    {
                        AjouteDebug("saveTvtScheduleParameters ici2");
                        mySl.publishMode += 8192;
                    }
                    newOne = true;
                }

                // Bit 2 of publishMode set means deviceType 0, and clear means 1. Any other
                // requested deviceType value also counts as a change and leaves bit 2 clear.
                int oldDeviceMode = 0;
                if ((mySl.publishMode & 2) == 2)
                {
                    oldDeviceMode = 0;
                } else
                {
                    oldDeviceMode = 1;
                }

                if (tvtParams.deviceType != oldDeviceMode)
                {
                    newOne = true;

                    // Changing device type rebuilds publishMode from scratch. Only bits 1, 2048,
                    // 4096, 8192 and 16384, including any just set above, are carried over.
                    int publishMode = 0;
                    // Example: publishMode 4131 (1+2+32+4096) switching to deviceType 1 keeps 1
                    // and 4096 and drops 2 and 32, giving 4097.
                    if ((mySl.publishMode & 1) != 0) publishMode = 1;
                    publishMode += mySl.publishMode & (2048 + 4096 + 8192 + 16384);
                    if (tvtParams.deviceType==0)
                    {
                        publishMode += 2;
                    }
                    int publishMode2 = 0;
                    mySl.publishMode = publishMode + publishMode2;
                }

                // mySl.advancedMode is special!!
                if ((mySl.publishMode & 2) == 0)
                {
                    // newWindowMode==true if at least one of the page has true
                    // and newWindowMode==false if NO page has true
                    try
                    {
                        // This block runs only for deviceType 1 levels, where bit 2 is clear. A
                        // failure inside it is logged and does not stop the rest of the save.
                        AjouteDebug("saveTvtScheduleParameters windows level");
                        if (sll2 == null) sll2 = myViewBag.myTVTHelper.getScheduleLevels(myViewBag.tvtUser, false);
                        if (sll2 != null)
                        {
                            // look for at least on true
                            // loop in all schedule level
                            bool newWindowMode = false;
                            // Walks from the parent through each ancestor until an ID of 0 is
                            // reached, stopping at the first one with bit 2048 set. The level's
                            // own bit 2048 is then set or cleared to match, so only ancestors
                            // decide it.
                            int cpt1 = mySl.level;
                            while (cpt1 != 0)
                            {
                                if ((sll2[cpt1].publishMode & 2048) == 2048)
                                {
                                    // at least one True
                                    newWindowMode = true;
                                    break;
                                }
                                cpt1 = sll2[cpt1].level;
                            }
                            if (newWindowMode == true)
                            {
                                AjouteDebug("saveTvtScheduleParameters newWindowMode == true");
                                if ((mySl.publishMode & 2048) == 0)
                                {
                                    newOne = true;
                                    mySl.publishMode += 2048;
                                }
                            }
                            else
                            {
                                AjouteDebug("saveTvtScheduleParameters newWindowMode remet à false");
                                if ((mySl.publishMode & 2048) != 0)
                                {
                                    newOne = true;
                                    mySl.publishMode -= 2048;
                                }
                            }
                            
                            // The EvW parameter set is loaded first, then the entry for this
                            // level. The entry's doNotBreakCycle and downloadFromMedias, taken
                            // from bit 2048, are refreshed, and the set is saved under the level's
                            // full name.
                            everyWhereFTPParameters evp = loadEvWLevelParameter(myViewBag);
                            if (evp != null)
                            {
                                AjouteDebug("saveTvtScheduleParameters evp ok");
                                QuaviZo.sources.evWLevelParameter p = loadEvWLevelParameter(myViewBag, mySl.compteur);
                                if (p != null)
                                {
                                    string nomLevel = myViewBag.myTVTHelper.getFullScheduleLevelName1(sll2, mySl.compteur, mySl.name);
                                    AjouteDebug("saveTvtScheduleParameters p OK nomLevel="+nomLevel);
                                    p.doNotBreakCycle = mySl.ChangeOnlyAfterEndOfCycle;
                                    if ((mySl.publishMode & 2048) != 0) p.downloadFromMedias = 1; else p.downloadFromMedias = 0;
                                    saveEvWLevelParameter(myViewBag, evp, p, mySl.compteur, nomLevel);
                                }
                            }
                        }
                    } catch (Exception e) { AjouteDebug("saveTvtScheduleParameters Exception error1:" + e.Message); }
                }

                // Each Kasa field is copied over only when it differs, and each copy marks a
                // change. Kasa1, Kasa2 and Kasa3 map to KasaMail, KasaPassword and KasaToken.
                if (mySl.Kasa != tvtParams.Kasa)
                {
                    mySl.Kasa = tvtParams.Kasa;
                    newOne = true;
                }

                if (mySl.KasaMail != tvtParams.Kasa1)
                {
                    mySl.KasaMail = tvtParams.Kasa1;
                    newOne = true;
                }
                if (mySl.KasaPassword != tvtParams.Kasa2)
                {
                    mySl.KasaPassword = tvtParams.Kasa2;
                    newOne = true;
                }
                if (mySl.KasaToken != tvtParams.Kasa3)
                {
                    mySl.KasaToken = tvtParams.Kasa3;
                    newOne = true;
                }

                if (mySl.timeZone != tvtParams.timeZone)
                {
                    mySl.timeZone = tvtParams.timeZone;
                    newOne = true;
                }
                // Catches mode, mask, time or advanced-mode changes made above, even on paths that
                // did not already set newOne.
                if ((oldMasterMode != mySl.masterMode || oldTvtcond != mySl.tvtcond
                    || oldTvtcond2 != mySl.tvtcond2 || oldTime != mySl.timeSlot) || (mySl.advancedMode != oldAdvancedMode))
                {
                    newOne = true;
                }
                // The level row is written once, after every field change above. Bits and masks
                // are therefore stored together, or not at all when nothing differed.
                if (newOne)
                {
                    AjouteDebug("ScheduleLevelsUpdate");
					if ((mySl.publishMode & 16384) != 0) { AjouteDebug("saveTvtScheduleParameters après: OUI"); } else { AjouteDebug("saveTvtScheduleParameters après: NON"); }
                    mySl.faitArgument();
                    myViewBag.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(mySl, myViewBag.tvtUser.Compteur);
                }

                // Forcer la re-génération des schedules quand masterMode ou conditions changent
                // EN PLUS de deleteAllSchedulesAfterThisOne (qui détecte seulement le retour à la configuration basique)
                if ((oldMasterMode != mySl.masterMode || oldTvtcond != mySl.tvtcond || oldTvtcond2 != mySl.tvtcond2 || oldTime != mySl.timeSlot) || deleteAllSchedulesAfterThisOne)
                {
                    // Schedules are regenerated only when masterMode, a mask or the slot changed,
                    // or advanced mode was just turned off. With mode and masks unchanged, a
                    // time-only change goes to verifieStartHourSchedule along with the old slot,
                    // and creeSchedule2 follows only after advanced mode was turned off. Any mode
                    // or mask change recreates the schedules in full.
                    AjouteDebug("oldMasterMode=P0");
                    if ((oldMasterMode == mySl.masterMode && oldTvtcond == mySl.tvtcond && oldTvtcond2 == mySl.tvtcond2))
                    {
                        AjouteDebug("oldMasterMode=P1");

                        if (mySl.timeSlot != oldTime)
                        {
                            AjouteDebug("oldMasterMode=P2");

                            verifieStartHourSchedule(myViewBag, mySl, oldTime);
                        }

                        // quand l'hérédité n'est pas activée, on doit quand meme faire apparaitre les modif sur les niveaux subordonnés
                        if (deleteAllSchedulesAfterThisOne)
                        {
                            if (tvtParams.mustChangeAllSubLevels)
                            {
                                // Marks 2 when propagation is requested and this level's schedules
                                // were just recreated after advanced mode was turned off.
                                mustUpdateAllSubLevelsForStartEndHour = 2;
                            }
                            AjouteDebug("oldMasterMode=P2a");
                            mySl.putArgument();
                            creeSchedule2(myViewBag, mySl, false, 0, 0, null);
                        }
                    }
                    else
                    {
                        // tvtcond changed! -> recreate full schedules
                        // sinon on peut avoir des schedules qui ne sont plus cohérents avec la nouvelle conf de tvtcond
                        if ((mySl.advancedMode==0) && (tvtParams.mustChangeAllSubLevels))
                        {
                            // In the full rebuild, the marker becomes 2 only for basic-mode levels
                            // with propagation requested. Advanced-mode levels get 1 later, if
                            // newOne is set.
                            mustUpdateAllSubLevelsForStartEndHour = 2;
                        }

                        AjouteDebug("oldMasterMode=P3");
                        mySl.putArgument();
                        creeSchedule2(myViewBag, mySl, false, 0, 0, null);
                    }
                }

                AjouteDebug("saveTvtScheduleParameters P1");

                // save parameters
                QuaviZo.sources.TVTDeviceParameters dp = null;

                AjouteDebug("saveTvtScheduleParameters P4");

                // An orientation of -1 from the request is stored as 0, the vertical default.
                int newOrientation = 0;
                if (tvtParams.deviceOrientation == -1)
                    newOrientation = 0;
                else
                    newOrientation = tvtParams.deviceOrientation;


                {
                    AjouteDebug("saveTvtScheduleParameters P6");

                    // because of bug for android, the structures are different between mobiles and true devices
                    //  and the values orientation are not the same

                    // 30/10/2024 gerer les 4 orientations

                    AjouteDebug("saveTvtScheduleParameters P7");

                    // Device parameters are built only when something differs from the default.
                    // For deviceType 0, a non-zero orientation yields Android settings. Otherwise,
                    // any non-zero orientation, width or height yields Windows settings carrying
                    // those dimensions.
                    if (tvtParams.deviceType == 0)
                    {
                        AjouteDebug("saveTvtScheduleParameters P7a");

                        // mobile -> don't try to set for windows, because it's not compartible at all
                        if (newOrientation != 0)
                        {
                            // change !!
                            if (dp == null)
                            {
                                dp = new QuaviZo.sources.TVTDeviceParameters();
                                dp.levelID = targetLevelId;
                            }
                            dp.setParam = true;
                            dp.androidParams = new QuaviZo.sources.TVTDeviceParametersForAndroid();
                            dp.androidParams.screenOrientation = newOrientation;

                            AjouteDebug("saveTvtScheduleParameters P7b");
                        }
                        else
                        {
                            // 03/11/2024 HYPER IMPORTANT!!!! sinon on perd le auxDspaceName sous android en mode diffuseur !!
                            if (dp != null)
                                dp.setParam = false;
                        }
                    }
                    else
                    {
                        // newOrientation definition
                        // 0=vertical
                        // 1=horizartal
                        // 2=vertical Flip
                        // 3=Horizontal Flip

                        if ((newOrientation != 0) || (tvtParams.deviceInternalWidth != 0) || (tvtParams.deviceInternalHeight != 0))
                        {
                            AjouteDebug("saveTvtScheduleParameters P7c");
                            if (dp == null)
                            {
                                dp = new QuaviZo.sources.TVTDeviceParameters();
                                dp.levelID = targetLevelId;
                            }
                            dp.windowsParams = new QuaviZo.sources.TVTDeviceParametersForWindows();

                            // Maps orientations 0 to 3 to modePortrait values 0, 2, 4 and 8. For
                            // orientation 0, setParam is true only when a width or height was
                            // given.
                            switch (newOrientation)
                            {
                                case 0: dp.windowsParams.modePortrait = 0;
                                    if ((tvtParams.deviceInternalWidth == 0) && (tvtParams.deviceInternalHeight == 0))
                                        dp.setParam = false;
                                    else
                                    {
                                        dp.setParam = true;
                                    }
                                    break; // vertical (portrait)
                                case 1: dp.windowsParams.modePortrait = 2; dp.setParam = true; break; // horizartal
                                case 2: dp.windowsParams.modePortrait = 4; dp.setParam = true; break; // vertical Flip
                                case 3: dp.windowsParams.modePortrait = 8; dp.setParam = true; break; // Horizontal Flip
                            }
                            dp.windowsParams.scrx = tvtParams.deviceInternalWidth;
                            dp.windowsParams.scry = tvtParams.deviceInternalHeight;

                            AjouteDebug("saveTvtScheduleParameters P7d");
                        }
                        else
                        {
                            if (dp != null) dp.setParam = false;
                        }
                    }
                }

                // tvt user vars
                if (tvtParams.tvtUserVars != null)
                {
                    // User variables are taken only when exactly ten entries are sent. Each is
                    // copied as a set flag plus a value into its matching slot; other counts are
                    // ignored.
                    if (tvtParams.tvtUserVars.Count == 10)
                    {
                        // When no orientation settings were built, a bare parameter object is
                        // created just to carry the variables.
                        if (dp == null)
                            dp = new QuaviZo.sources.TVTDeviceParameters();
                        dp.setVar0 = tvtParams.tvtUserVars[0].setVal;
                        dp.var0 = tvtParams.tvtUserVars[0].val;
                        dp.setVar1 = tvtParams.tvtUserVars[1].setVal;
                        dp.var1 = tvtParams.tvtUserVars[1].val;
                        dp.setVar2 = tvtParams.tvtUserVars[2].setVal;
                        dp.var2 = tvtParams.tvtUserVars[2].val;
                        dp.setVar3 = tvtParams.tvtUserVars[3].setVal;
                        dp.var3 = tvtParams.tvtUserVars[3].val;
                        dp.setVar4 = tvtParams.tvtUserVars[4].setVal;
                        dp.var4 = tvtParams.tvtUserVars[4].val;
                        dp.setVar5 = tvtParams.tvtUserVars[5].setVal;
                        dp.var5 = tvtParams.tvtUserVars[5].val;
                        dp.setVar6 = tvtParams.tvtUserVars[6].setVal;
                        dp.var6 = tvtParams.tvtUserVars[6].val;
                        dp.setVar7 = tvtParams.tvtUserVars[7].setVal;
                        dp.var7 = tvtParams.tvtUserVars[7].val;
                        dp.setVar8 = tvtParams.tvtUserVars[8].setVal;
                        dp.var8 = tvtParams.tvtUserVars[8].val;
                        dp.setVar9 = tvtParams.tvtUserVars[9].setVal;
                        dp.var9 = tvtParams.tvtUserVars[9].val;
                    }
                }

                if (dp != null)
                {
                    // generalSwitchOff mirrors publishMode bit 16384 as it stands after all the
                    // changes above.
                    if ((mySl.publishMode & 16384) != 0) dp.generalSwitchOff = true; else dp.generalSwitchOff = false;
                    // One XML file per level, named by the level ID, holds the device parameters.
                    // Only the first stored entry is compared with the new one.
                    string fileName = "prive\\devicesParameters\\" + targetLevelId + ".xml";
                    string str = myViewBag.myTVTHelper.loadFile(fileName, 0, true, 1);
                    AjouteDebug("saveTvtScheduleParameters P2 filename=" + fileName);
                    // isNew stays true, which rewrites the file and reboots the level's devices,
                    // when there is no file, the file is empty, or dp.compare against the stored
                    // entry returns true. It becomes false only when compare returns false.
                    bool isNew = true;
                    if (str != null)
                    {
                        if (str != "")
                        {
                            QuaviZo.sources.TVTDeviceParameters sdpOld = null;
                            QuaviZo.sources.TVTDevicesParameters sdps = new QuaviZo.sources.TVTDevicesParameters();
                            sdps = (QuaviZo.sources.TVTDevicesParameters)myViewBag.myTVTHelper.TVT.DeserializeObjectString(str, sdps);
                            if (sdps != null)
                            {
                                sdpOld = sdps.parameters[0];
                            }
                            AjouteDebug("saveTvtScheduleParameters P3");
                            if (sdpOld != null)
                            {
                                if (!dp.compare(sdpOld))
                                {
                                    AjouteDebug("saveTvtScheduleParameters P4");
                                    isNew = false;
                                }
                            }
                        }
                    }
                    if (isNew)
                    {
                        AjouteDebug("saveTvtScheduleParameters P5 filename=" + fileName);
                        // create the result string
                        QuaviZo.sources.TVTDevicesParameters sdps = new QuaviZo.sources.TVTDevicesParameters();
                        // The whole file is replaced by a list holding only the new entry.
                        // rebooteDiffuseurs runs only after such a write.
                        sdps.parameters.Add(dp);
                        str = myViewBag.myTVTHelper.TVT.SerializeObject(sdps);

                        // create dir for subdirectories
                        creeTousDirectory(fileName);

                        // save the file
                        myViewBag.myTVTHelper.saveFile(fileName, 0, str, 1);
                        rebooteDiffuseurs(myViewBag, targetLevelId);
                    }
                }

                // --- Vérification de cohérence fin : validation + réparation si nécessaire ---
                bool hasSnapshotContent = snapshot != null && (snapshot.Snapshots.Count > 0 || snapshot.DefaultSnapshot != null);
                // Validation and repair run only when a snapshot was taken and holds at least one
                // schedule or a default one.
                AjouteDebug($"saveTvtScheduleParameters hasSnapshotContent={hasSnapshotContent} Snapshots.Count={(snapshot != null ? snapshot.Snapshots.Count.ToString() : "null")} DefaultSnapshot={(snapshot != null && snapshot.DefaultSnapshot != null ? "yes" : "no")} AllSchedules.Count={(snapshot != null && snapshot.AllSchedules != null ? snapshot.AllSchedules.Count.ToString() : "null")}");
                if (hasSnapshotContent)
                {
                    string validationLog;
                    string validationErrors;
                    // Validation runs after the level update, the schedule rebuild and the device
                    // file write, so it checks the stored result of this whole call.
                    bool isValid = ValidateScheduleLevel(myViewBag, targetLevelId, false, out validationLog, out validationErrors);

                    repairLog.AppendLine();
                    repairLog.AppendLine("===== ÉTAT APRÈS MODIFICATIONS =====");
                    repairLog.AppendLine($"Level {targetLevelId} ({mySl.name})");
                    repairLog.AppendLine($"  masterMode={mySl.masterMode}, advancedMode={mySl.advancedMode}");
                    repairLog.AppendLine($"  tvtcond=0x{mySl.tvtcond:X2}, tvtcond2=0x{mySl.tvtcond2:X2}");
                    repairLog.AppendLine($"  timeSlot={mySl.timeSlot}");
                    repairLog.AppendLine($"  Validation: {(isValid ? "VALIDE" : "INVALIDE")}");
                    if (!string.IsNullOrEmpty(validationLog))
                    {
                        repairLog.AppendLine("  Détails validation:");
                        repairLog.AppendLine(validationLog);
                    }
                    if (!string.IsNullOrEmpty(validationErrors))
                    {
                        repairLog.AppendLine("  Erreurs:");
                        repairLog.AppendLine(validationErrors);
                    }

                    if (!isValid)
                    {
                        AjouteDebug("saveTvtScheduleParameters: schedules INVALIDES après modifications, réparation...");
                        repairLog.AppendLine();
                        repairLog.AppendLine("===== RÉPARATION EN COURS =====");

                        // Ré-initialiser scheduleActiveToday pour la reconstruction
                        int repairStartHour = (mySl.timeSlot & 0xFF) / 2;
                        int repairEndHour = (mySl.timeSlot / 65536);
                        Dictionary<int, DateTime> reinitialStart = new Dictionary<int, DateTime>();
                        Dictionary<int, DateTime> reinitialEnd = new Dictionary<int, DateTime>();
                        // Conditions jours activées → initialiser
                        int[] dayMasks = new int[] { 2, 4, 8, 16, 32, 64, 1 };
                        // Day index d pairs with mask dayMasks[d], so bits 2 to 64 give d 0 to 5
                        // and bit 1 gives d 6. Example: tvtcond 62 (2+4+8+16+32) fills d 0 to 4
                        // with 08:00 to 20:00 on 1 January 1900.
                        for (int d = 0; d < 7; d++)
                        {
                            if ((mySl.tvtcond & dayMasks[d]) != 0)
                            {
                                reinitialStart[d] = new DateTime(1900, 1, 1, repairStartHour, 0, 0);
                                reinitialEnd[d] = new DateTime(1900, 1, 1, repairEndHour, 0, 0);
                            }
                        }

                        // The rebuild may change the average-days value through ref. If it does,
                        // tvtcond2 takes the new value and the level row is written again.
                        int repairAvgDays = mySl.tvtcond2;
                        RebuildSchedulesFromSnapshot(myViewBag, targetLevelId, mySl,
                            snapshot, mySl.masterMode, mySl.tvtcond, ref repairAvgDays,
                            mySl.advancedMode, reinitialStart, reinitialEnd,
                            out int tempMaxStartHour, repairLog);

                        if (repairAvgDays != mySl.tvtcond2)
                        {
                            mySl.tvtcond2 = repairAvgDays;
                            mySl.faitArgument();
                            myViewBag.myTVTHelper.TVT.tvtEVW.ScheduleLevelsUpdate(mySl, myViewBag.tvtUser.Compteur);
                        }

                        // Re-valider
                        string revalidLog;
                        string revalidErrors;
                        // Revalidation only feeds the repair log. A result that is still invalid
                        // is not reported to the caller, though newOne is forced so the level gets
                        // published.
                        bool repairedOk = ValidateScheduleLevel(myViewBag, targetLevelId, false, out revalidLog, out revalidErrors);
                        repairLog.AppendLine();
                        repairLog.AppendLine("===== ÉTAT APRÈS RÉPARATION =====");
                        repairLog.AppendLine($"  Validation: {(repairedOk ? "VALIDE" : "ENCORE INVALIDE")}");
                        if (!string.IsNullOrEmpty(revalidErrors))
                        {
                            repairLog.AppendLine("  Erreurs restantes:");
                            repairLog.AppendLine(revalidErrors);
                        }
                        // ForceUpdate pour que l'UI rafraîchisse
                        newOne = true;

                        AjouteDebug($"saveTvtScheduleParameters: réparation terminée, résultat={(repairedOk ? "OK" : "ÉCHEC")}");
                    }

                    // Écrire le log dans le fichier debug
                    AjouteDebug("saveTvtScheduleParameters REPAIR LOG:\n" + repairLog.ToString());
                }

                // Forcer publishSchedule si mustChangeAllSubLevels != 0 même sans changement sur le niveau parent
                // (cas : on active la propagation sans modifier masterMode/tvtcond du niveau parent,
                //  mais on veut quand même synchroniser timeSlot/advancedMode/tvtcond2 vers les enfants)
                if (tvtParams.mustChangeAllSubLevels && !newOne)
                {
                    // When propagation is requested but nothing changed on this level, the marker
                    // is set to 1 and newOne forced, so children still receive this level's
                    // configuration.
                    AjouteDebug("saveTvtScheduleParameters: forcing ApplyParentConfigToChild even though nothing changed on parent");
                    mustUpdateAllSubLevelsForStartEndHour = 1;
                    newOne = true;
                }

                AjouteDebug("saveTvtScheduleParameters news=" + newOne + " tvtParams.mustChangeAllSubLevels =" + tvtParams.mustChangeAllSubLevels + " mustUpdateAllSubLevelsForStartEndHour=" + mustUpdateAllSubLevelsForStartEndHour);
                // Nothing is published when no change was detected and no propagation was asked
                // for.
                if (newOne)
                {
                    AjouteDebug("saveTvtScheduleParameters news=true");

                    // Any propagation request reaching here lifts a 0 marker to 1, while a 2 set
                    // during the rebuild is kept. Both non-zero values take the same branch.
                    if (((tvtParams.mustChangeAllSubLevels) && (mustUpdateAllSubLevelsForStartEndHour != 2)))
                    {
                        mustUpdateAllSubLevelsForStartEndHour = 1;
                    }

                    if (mustUpdateAllSubLevelsForStartEndHour != 0)
                    {
                        AjouteDebug("saveTvtScheduleParameters mustUpdateAllSubLevelsForStartEndHour!=0");
                        var config = System.Web.HttpContext.Current.Application["Configuration"] as QuaviZo.sources.configuration;
                        string mediasURL = config.mediasURL.ToLower();
                        
                        {
                            // 04/06/2024
                            string message = "";
                            string nomLevel = "";

                            AjouteDebug("saveTvtScheduleParameters mustUpdateAllSubLevelsForStartEndHour");
                            List<ScheduleLevels> sllRes = new List<ScheduleLevels>();
                            // Collects this level's descendants from the full list through
                            // getAllScheduleLevelChilds with mode argument 2.
                            // ApplyParentConfigToChild is then run on each child, and the results
                            // are gathered into "name: reason" lines joined by CRLF.
                            List<ScheduleLevels> sllAll = myViewBag.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(myViewBag.myTVTHelper.TVT.myCompanyID, myViewBag.tvtUser);
                            if (sllAll!=null)
                            {
                                if (sllAll.Count>0)
                                {
                                    AjouteDebug("saveTvtScheduleParameters sll2.Count="+ sllAll.Count);
                                    // 10/02/2025 ajouté ", 2" pour eviter de reprendre mes propres changements
                                    sllRes = getAllScheduleLevelChilds(myViewBag, sllAll, mySl.compteur, sllRes, 2);
                                    
                                    if (sllRes.Count>0)
                                    {
                                        AjouteDebug("saveTvtScheduleParameters ApplyParentConfigToChild sllRes.Count=" + sllRes.Count);
                                        for (long cpt1 = 0; cpt1 < sllRes.Count; cpt1++)
                                        {
                                            nomLevel = myViewBag.myTVTHelper.getFullScheduleLevelName(myViewBag.tvtUser, sllRes[(int)cpt1].compteur);
                                            string reason = ApplyParentConfigToChild(myViewBag, mySl, sllRes[(int)cpt1]);
                                            AjouteDebug("saveTvtScheduleParameters child " + nomLevel + " -> " + reason);
                                            if (message != "") message += "\r\n";
                                            message = message + nomLevel + ": " + reason;
                                        }
                                    }
                                }
                            }

                            // add log
                            nomLevel = myViewBag.myTVTHelper.getFullScheduleLevelName(myViewBag.tvtUser, targetLevelId);
                            AjouteDebug("saveTvtScheduleParameters for " + nomLevel + " mess=" + message);
                            // A type 36 log entry records the final start and end in hours. With
                            // an empty slot and no time change, both read 3h, from the 180-minute
                            // default. The per-child message goes only to the debug output.
                            logs l = new logs();
                            l.dt = DateTime.Now;
					        l.idElt = targetLevelId;
                            l.idUser = myViewBag.tvtUser.Compteur;
                            l.type = 36;
                            l.Param1 = "update start=" + (startHour / 60) + "h end=" + (endHour / 60) + "h for level " + nomLevel;

                            myViewBag.myTVTHelper.TVT.tvtEVW.sauveLogs(l, l.idUser);
                            // publishSchedule gets 1 as its second argument after propagation and
                            // 0 in the plain case; its other arguments are identical on both
                            // paths.
                            publishSchedule(myViewBag, 1, mySl.compteur, 0, mySl, 0, 1, "", "", "", "");
                        }
                    }
                    else
                    {
                        publishSchedule(myViewBag, 0, mySl.compteur, 0, mySl, 0, 1, "", "", "", "");
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("saveTvtScheduleParameters Exception error:" + ex.Message);
            }
            // Returns the request object as the success result. mustChangeAllSubLevels may have
            // been cleared by the earlier checks.
            return tvtParams;
        }

        /// <summary>
        /// Enregistre la configuration EveryWhere pour un niveau spécifique
        /// </summary>
        public void saveEvWLevelParameter(myViewBag myViewBag, everyWhereFTPParameters evp, evWLevelParameter p, int IDScheduleLevel, string fullName)
        {
            // Does nothing when either the parameter set or the entry is null.
            if (evp == null || p == null)
                return;
            // The entry's full name is overwritten on every call, before the set is saved.
            p.levelName = fullName;
            AjouteDebug("aveEvWLevelParame p.levelName="+p.levelName+ " id=" + p.levelID);
            // An ID of 0 marks an entry not yet in the set. It receives the level ID and is
            // appended once, so later calls for the same entry skip this step.
            if (p.levelID == 0)
            {
                p.levelID = IDScheduleLevel;
                evp.evWLevelParameters.Add(p);
            }
            // The two-argument overload persists the whole set, whether or not an entry was added.
            saveEvWLevelParameter(myViewBag, evp); // normal
        }
    }
}
