/*
 * Web API actions that read and create date-specific schedules for one schedule level of the
 * signed-in user. getTelrevexScheduleParameters loads the level and decodes its time slot, day
 * mask and publish flags. It also reads a per-level device-parameters XML file and lists the
 * level's dated schedules. addTelrevexDateSchedule parses the requested date and hours, refuses a
 * date that already has a schedule, and creates the dated schedule. It fills that schedule with
 * one volume-control timeblock when the day is not broadcast, or with timeblocks copied from the
 * level's Default schedule through findDefaultScheduleForLevel and copyAndAdjustTimeblocks; it can
 * then cascade through applyDateScheduleToChildren, publishes, and returns a fresh read carrying a
 * Base64 log.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Xml.Serialization;
using System.Globalization;
using System.Web.Security;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using DorvoMex.Providers;

using QuaviZo.sources;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// API Web, permet de récupérer les paramètres TELREVEX du user identifié pour le scheduleLevel défini par level
        /// </summary>
        [Authorize]
        [HttpPost]
        public TelrevexScheduleParameters getTelrevexScheduleParameters(int level)
        {
            // p is created before the try, so an exception part-way still returns it with whatever
            // fields were filled up to that point; only the explicit early exits return null.
            TelrevexScheduleParameters p = new TelrevexScheduleParameters();
            // A fixed French culture keeps the dd/MM/yyyy output independent of the server
            // culture, and addTelrevexDateSchedule parses sDate with the same culture and a
            // d/M/yyyy pattern, so dates produced here can be sent back unchanged.
            CultureInfo ci = new CultureInfo("fr-FR");
            try
            {
                // The view bag supplies the user email, the TELREVEX user and the data helpers
                // used by every later call; a null bag or an empty email ends the request with
                // null rather than an object with error set.
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "")
                {
                    return null;
                }
                int ndId = level;

                // Access is checked here with a last argument of 0, while addTelrevexDateSchedule
                // passes 1 for the same level; a failed check is logged and returns null.
                if (verifieSiScheduleLevelEstAccessible(v, ndId, 0) == false)
                {
                    AjouteDebug("getTelrevexScheduleParameters id=" + ndId + " not accessible for user " + v.userEmail);
                    return null;
                }

                // Only the first entry of the returned list is used, and putArgument is called on
                // it before any of its fields such as masterMode, timeSlot or tvtcond are read.
                List<ScheduleLevels> scLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, ndId);
                if (scLevels == null || scLevels.Count == 0)
                {
                    AjouteDebug("getTelrevexScheduleParameters cannot find scheduleLevel " + ndId);
                    return null;
                }
                ScheduleLevels mySl = scLevels[0];
                mySl.putArgument();
                // The read call returns p with error set, while addTelrevexDateSchedule returns
                // null for the same case.
                if (mySl.masterMode == 0)
                {
                    p.error = "Cannot handle daily schedule in webaccess";
                    return p;
                }

                p.scheduleLevel = ndId;
                if (mySl.advancedMode == 1) p.advancedMode = true;

                // The time slot packs two hours into one int: the low byte halved gives the start
                // and the value divided by 65536 gives the end, both turned into minutes here.
                // Example: _tf = 22*65536 + 12 = 1441804 gives 12/2 = 6, so 360, and 1441804/65536
                // = 22, so 1320, and tvtcond starts with st:360,et:1320. Integer division drops an
                // odd low bit, so 13 also gives 6, and a zero slot gives 180 for both.
                int _beginSlot;
                int _endSlot;
                int _tf = mySl.timeSlot;
                if (_tf == 0)
                {
                    _beginSlot = 3 * 60;
                    _endSlot = 3 * 60;
                }
                else
                {
                    _beginSlot = ((_tf & 0xff) / 2) * 60;
                    _endSlot = ((_tf / 65536)) * 60;
                }

                // tvtcond is built as a comma-separated key:value string; the st and et entries
                // come first and the jj day mask is appended right after them.
                p.tvtcond += "st:" + _beginSlot + ",et:" + _endSlot;

                // read condition of diffusion
                if (mySl.masterMode == 1)
                {
                    if (mySl.tvtcond == 0)
                    {
                        // 127 is 0x7F, the sum of all seven day bits 0x1 to 0x40 tested by the
                        // switch in addTelrevexDateSchedule. A zero mask is therefore reported as
                        // every day, which matches addTelrevexDateSchedule also treating tvtcond 0
                        // as broadcast on all days.
                        p.tvtcond += ",jj:127";
                    }
                    else
                    {
                        p.tvtcond += ",jj:" + mySl.tvtcond;
                    }

                    p.tvtcond2 += ",jj:" + mySl.tvtcond2;
                }
                else
                {
                    // For any masterMode other than 0 and 1, a zero day mask is still reported as
                    // 127 but is also marked cannotEdit; with masterMode 1 the same case stays
                    // editable.
                    if (mySl.tvtcond == 0)
                    {
                        p.tvtcond += ",jj:127";
                        p.cannotEdit = true;
                        p.tvtcond2 += ",jj:" + mySl.tvtcond2;
                    }
                    else
                    {
                        p.tvtcond += ",jj:" + mySl.tvtcond;
                        p.tvtcond2 += ",jj:" + mySl.tvtcond2;
                    }
                }

                //Now read device parameters
                int devOrientation = -1;
                // devOrientation stays -1 when there is no device file, when the file does not
                // deserialize, or when setParam is false. devParmSet decides whether the fallback
                // list below is used.
                bool devParmSet = false;
                TELREVEXDevicesParameters myParams = null;
                TELREVEXDeviceParameters p2 = null;
                // The file is named after the schedule level id, so each level has at most one
                // device-parameters file in this folder. A missing or empty load skips the whole
                // block, and the fallback below then fills the user variables.
                string filesPath = "prive\\devicesParameters\\" + ndId + ".xml";
                string s2 = v.myTELREVEXHelper.loadFile(filesPath, 0, true);
                if (s2 != null && s2 != "")
                {
                    myParams = new TELREVEXDevicesParameters();
                    myParams = (TELREVEXDevicesParameters)v.myTELREVEXHelper.TELREVEX.DeserializeObjectString(s2, myParams);

                    if (myParams != null)
                    {
                        // Only the first entry of parameters is read; any further device entries
                        // in the file are ignored.
                        p2 = myParams.parameters[0];
                    }
                    if (p2 != null)
                    {
                        if (p2.setParam)
                        {
                            AjouteDebug("getTelrevexScheduleParameters P5");
                            if (p2.androidParams != null)
                            {
                                devOrientation = p2.androidParams.screenOrientation;
                            }

                            // Windows settings are read after Android ones, so when both exist the
                            // Windows bits win if 0x2, 0x4 or 0x8 is set. The bits are tested in
                            // that order, so modePortrait 0x6 yields 1, not 2. With none of them
                            // set, the Android value, or -1, is kept.
                            if (p2.windowsParams != null)
                            {
                                if ((p2.windowsParams.modePortrait & 0x2) != 0) devOrientation = 1;
                                else
                                {
                                    if ((p2.windowsParams.modePortrait & 0x4) != 0) devOrientation = 2;
                                    else
                                    {
                                        if ((p2.windowsParams.modePortrait & 0x8) != 0) devOrientation = 3;
                                    }
                                }
                                // A zero width or height leaves the corresponding deviceInternal
                                // field at its default.
                                if (p2.windowsParams.scrx != 0) p.deviceInternalWidth = p2.windowsParams.scrx;
                                if (p2.windowsParams.scry != 0) p.deviceInternalHeight = p2.windowsParams.scry;
                            }
                        }
                        // devParmSet becomes true whenever p2 exists, even with setParam false, so
                        // the ten user variables are copied from the file whatever setParam holds.
                        devParmSet = true;
                        TelrevexUserVar tuv = null;
                        // Entries are added in the order var0 to var9, so a client can take the
                        // list index as the variable number.
                        p.telrevexUserVars = new List<TelrevexUserVar>();
                        tuv = new TelrevexUserVar(); tuv.val = p2.var0; tuv.setVal = p2.setVar0;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var1; tuv.setVal = p2.setVar1;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var2; tuv.setVal = p2.setVar2;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var3; tuv.setVal = p2.setVar3;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var4; tuv.setVal = p2.setVar4;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var5; tuv.setVal = p2.setVar5;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var6; tuv.setVal = p2.setVar6;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var7; tuv.setVal = p2.setVar7;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var8; tuv.setVal = p2.setVar8;
                        p.telrevexUserVars.Add(tuv);
                        tuv = new TelrevexUserVar(); tuv.val = p2.var9; tuv.setVal = p2.setVar9;
                        p.telrevexUserVars.Add(tuv);
                    }
                }

                // Without a usable device file the list still gets ten entries, so callers see the
                // same count in both cases.
                if (!devParmSet)
                {
                    TelrevexUserVar tuv = new TelrevexUserVar();
                    p.telrevexUserVars = new List<TelrevexUserVar>();
                    for (int iu = 0; iu < 10; iu++)
                    {
                        p.telrevexUserVars.Add(tuv);
                    }
                }
                p.deviceOrientation = devOrientation;
                // publishMode is a bit mask. Bit 2 gives deviceType 0, otherwise 1; 4096 (0x1000)
                // sets timeCannotBeChanged; 8192 (0x2000) sets notConcernedByEcowattSignals.
                // 0x1000 is also the bit applyDateScheduleToChildren checks to leave a child level
                // alone.
                if (((mySl.publishMode & 2) == 2))
                {
                    p.deviceType = 0;
                }
                else
                {
                    p.deviceType = 1;
                }
                if ((mySl.publishMode & 4096) == 4096)
                {
                    p.timeCannotBeChanged = true;
                }
                else
                {
                    p.timeCannotBeChanged = false;
                }
                if ((mySl.publishMode & 8192) == 8192)
                {
                    p.notConcernedByEcowattSignals = true;
                }
                else
                {
                    p.notConcernedByEcowattSignals = false;
                }
                p.Kasa = mySl.Kasa;
                p.Kasa1 = mySl.KasaMail;
                p.Kasa2 = mySl.KasaPassword;
                p.Kasa3 = mySl.KasaToken;
                p.timeZone = mySl.timeZone;

                // Schedules are loaded by the level argument, and only those with SDay after d2020
                // become date schedules. Any schedule dated 1900, such as the prototype days
                // findDefaultScheduleForLevel looks up, is therefore excluded. When none are
                // loaded, dateSchedules stays null rather than empty.
                List<Schedule> mySchedules = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getAllSchedulesSQL(level);
                if (mySchedules != null && mySchedules.Count > 0)
                {
                    p.dateSchedules = new List<TelrevexDateSchedule>();
                    DateTime d2020 = new DateTime(2020, 1, 1);
                    for (int iss = 0; iss < mySchedules.Count; iss++)
                    {
                        if (mySchedules[iss].SDay > d2020)
                        {
                            // putArgument is called on each schedule before paramSpecialDate is
                            // read, in the same way as for the level above.
                            mySchedules[iss].putArgument();
                            TelrevexDateSchedule tds = new TelrevexDateSchedule();
                            tds.sDate = mySchedules[iss].SDay.ToString("dd/MM/yyyy", ci);
                            tds.lastModified = mySchedules[iss].lastModified.ToString("dd/MM/yyyy HH:mm:ss", ci);
                            tds.param = mySchedules[iss].paramSpecialDate;
                            // id carries CompteurS, the key that identifies this dated schedule.
                            tds.id = mySchedules[iss].CompteurS;
                            tds.scheduleLevel = level;
                            p.dateSchedules.Add(tds);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged and swallowed; p is still returned, partly filled, with
                // error left unset.
                AjouteDebug("getTelrevexScheduleParameters Exception error:" + exc.Message);
            }

            return p;
        }

        /// <summary>
        /// Trouve le schedule "Default" (SType=1) pour un scheduleLevel donné
        /// </summary>
        private Schedule findDefaultScheduleForLevel(myViewBag v, int masterMode, int scheduleLevelId)
        {
            // Returns the Default schedule with its timeblocks loaded into sel, or null when none
            // is found or any call throws.
            try
            {
                Schedule defaultSchedule = null;

                AjouteDebug("findDefaultScheduleForLevel: recherche du schedule Default, masterMode=" + masterMode);

                // masterMode 1 makes a single lookup on the 1900-01-01 prototype and accepts
                // whatever it finds without checking SType. Every other masterMode scans seven
                // prototype days.
                if (masterMode == 1)
                {
                    // Mode diffusion: chercher par SDate="1900-01-01", SType=-2, scheduleLevelId
                    var proto = new DateTime(1900, 1, 1);
                    defaultSchedule = v.myTELREVEXHelper.TELREVEX.telrevexEVW.trouveExactScheduleSQL(proto, -2, scheduleLevelId);
                }
                else
                {
                    // Mode jour par jour: chercher pour 1900-02-01 à 1900-02-07 avec SType=1
                    for (int iDay = 0; iDay < 7; iDay++)
                    {
                        // The days are tried in order and the first whose SType is 1 wins;
                        // schedules found with another SType are only logged. Example: if days 3
                        // and 5 both have SType 1, day 3 is returned and day 5 is never read.
                        DateTime protoDate = new DateTime(1900, 2, iDay + 1);
                        Schedule tSchedule = v.myTELREVEXHelper.TELREVEX.telrevexEVW.trouveExactScheduleSQL(protoDate, -2, scheduleLevelId);
                        if (tSchedule != null)
                        {
                            AjouteDebug("findDefaultScheduleForLevel: trouvé schedule SDay=1900-02-" + (iDay + 1) + " SType=" + tSchedule.SType);
                            if (tSchedule.SType == 1)
                            {
                                defaultSchedule = tSchedule;
                                break;
                            }
                        }
                    }
                }

                // Timeblocks are read only after the choice is made, so at most one schedule has
                // its elements loaded. The caller reads sel to know how many timeblocks to copy.
                if (defaultSchedule != null)
                {
                    // Charger les timeblocks du schedule Default
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.readAllSElementOfScheduleSQL(defaultSchedule);
                    // sel can still be null after loading, in which case the log shows 0
                    // timeblocks.
                    int nbTimeblocks = defaultSchedule.sel != null ? defaultSchedule.sel.Count : 0;
                    AjouteDebug("findDefaultScheduleForLevel: Default trouvé et chargé (CompteurS=" + defaultSchedule.CompteurS + ", " + nbTimeblocks + " timeblocks)");
                }
                else
                {
                    AjouteDebug("findDefaultScheduleForLevel: Aucun schedule Default trouvé pour level " + scheduleLevelId + "!");
                }

                return defaultSchedule;
            }
            catch (Exception ex)
            {
                AjouteDebug("findDefaultScheduleForLevel Exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Copie les timeblocks du schedule source vers le schedule cible, en ajustant les heures
        /// seulement si elles sont saisies
        /// </summary>
        private void copyAndAdjustTimeblocks(myViewBag v, Schedule sourceSchedule, int newScheduleId,
            int nbTimeblocks, DateTime? adjustedStartTime, DateTime? adjustedEndTime)
        {
            // nbTimeblocks must not exceed sourceSchedule.sel.Count. An exception stops the loop
            // and is only logged, and timeblocks already created stay in place.
            try
            {
                for (int i = 0; i < nbTimeblocks; i++)
                {
                    SElement sourceSE = sourceSchedule.sel[i];

                    // Créer un nouveau SElement pour le schedule de date
                    SElement newSE = new SElement();
                    // Start, end and paramSE are copied from the source, while the new element is
                    // tied to newScheduleId rather than to the source schedule.
                    newSE._StartTime = sourceSE._StartTime;
                    newSE._EndTime = sourceSE._EndTime;
                    newSE.ScheduleID = newScheduleId;
                    newSE.paramSE = sourceSE.paramSE;

                    // Ajuster les heures seulement si au moins une heure est fournie
                    if (adjustedStartTime.HasValue || adjustedEndTime.HasValue)
                    {
                        // With a single timeblock, each supplied time replaces the copied one
                        // without any ordering check. Example: a block 08:00-20:00 with only an
                        // end of 22:00 becomes 08:00-22:00.
                        if (nbTimeblocks == 1)
                        {
                            // Un seul timeblock: ajuster start ET end si fournis
                            if (adjustedStartTime.HasValue)
                            {
                                newSE._StartTime = adjustedStartTime.Value;
                            }
                            if (adjustedEndTime.HasValue)
                            {
                                newSE._EndTime = adjustedEndTime.Value;
                            }
                            AjouteDebug("copyAndAdjustTimeblocks: single timeblock adjusted to " + newSE._StartTime.ToString("HH:mm") + "-" + newSE._EndTime.ToString("HH:mm"));
                        }
                        else
                        {
                            // Plusieurs timeblocks: ajuster seulement le premier (début) et le dernier (fin)
                            if (i == 0 && adjustedStartTime.HasValue)
                            {
                                // Premier timeblock: ajuster uniquement le début si c'est avant la fin naturelle
                                if (adjustedStartTime.Value < newSE._EndTime)
                                {
                                    // With several blocks, only the first block's start and the
                                    // last block's end can change; middle blocks keep their copied
                                    // times. A new start is accepted only if it stays before that
                                    // block's end. Example: blocks 08:00-12:00 and 12:00-18:00
                                    // with a start of 13:00 leave the first block at 08:00,
                                    // because 13:00 is not before 12:00.
                                    newSE._StartTime = adjustedStartTime.Value;
                                    AjouteDebug("copyAndAdjustTimeblocks: first timeblock adjusted start to " + adjustedStartTime.Value.ToString("HH:mm"));
                                }
                                else
                                {
                                    AjouteDebug("copyAndAdjustTimeblocks: first timeblock NOT adjusted (startHour >= endTime)");
                                }
                            }
                            else if (i == nbTimeblocks - 1 && adjustedEndTime.HasValue)
                            {
                                // Dernier timeblock: ajuster uniquement la fin si c'est après le début naturel
                                if (adjustedEndTime.Value > newSE._StartTime)
                                {
                                    // The end test mirrors the start test: the new end must be
                                    // later than this block's start. Example: a last block
                                    // 18:00-22:00 with an end of 17:00 keeps 22:00.
                                    newSE._EndTime = adjustedEndTime.Value;
                                    AjouteDebug("copyAndAdjustTimeblocks: last timeblock adjusted end to " + adjustedEndTime.Value.ToString("HH:mm"));
                                }
                                else
                                {
                                    AjouteDebug("copyAndAdjustTimeblocks: last timeblock NOT adjusted (endHour <= startTime)");
                                }
                            }
                        }
                    }

                    // Créer le SElement
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref newSE);
                    // creeSElementSQL takes newSE by ref and CompteurSE is read afterwards, so the
                    // element must be created before its items, which use that id as SEID.
                    AjouteDebug("copyAndAdjustTimeblocks: créé SElement " + newSE.CompteurSE);

                    // Copier les SEItems (contenus) du timeblock source
                    if (sourceSE._seil != null && sourceSE._seil.Count > 0)
                    {
                        AjouteDebug("copyAndAdjustTimeblocks: copie " + sourceSE._seil.Count + " SEItem(s) pour timeblock");
                        // Each item is copied field by field onto the new timeblock; fields not
                        // set here, such as CompteurSEI, keep the new object's defaults.
                        foreach (SEItem sourceSEI in sourceSE._seil)
                        {
                            SEItem newSEI = new SEItem();
                            newSEI.SEID = newSE.CompteurSE;
                            newSEI.MediaItemID = sourceSEI.MediaItemID;
                            newSEI.typeSEI = sourceSEI.typeSEI;
                            newSEI.order = sourceSEI.order;
                            newSEI._duration = sourceSEI._duration;
                            newSEI._condSEI = sourceSEI._condSEI;
                            newSEI._paramSEI = sourceSEI._paramSEI;
                            newSEI._FlagsWA = sourceSEI._FlagsWA;

                            // Items are created under the current user's Compteur, the same
                            // argument passed when the dated schedule itself is saved.
                            v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref newSEI, v.telrevexUser.Compteur);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("copyAndAdjustTimeblocks Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// API Web, permet d'ajouter un schedule de date spéciale
        /// Cette méthode:
        /// 1. Crée un schedule de date spéciale pour le scheduleLevel cible
        /// 2. Si le jour n'est pas diffusé, crée un timeblock avec Main Volume Control
        /// 3. Sinon copie les timeblocks du schedule "Default" (SType=1)
        /// 4. Ajuste l'heure seulement si saisie utilisateur
        /// 5. Applique en cascade aux sous-niveaux si param=1
        /// 6. Publie le schedule
        /// </summary>
        [Authorize]
        [HttpPost]
        public TelrevexScheduleParameters addTelrevexDateSchedule(TelrevexDateSchedule schedule)
        {
            // The log is built alongside the debug output and returned Base64-encoded in the
            // message field, both on success and in the catch block. The early exits that return
            // null drop it.
            StringBuilder detailedLog = new StringBuilder();
            detailedLog.AppendLine("[Special Date Schedule Creation Log]");

            try
            {
                // A null view bag, an empty email, a null schedule, an inaccessible or unknown
                // level, masterMode 0 and an existing schedule for the date all return null. Only
                // exceptions produce an object with error set.
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "")
                {
                    return null;
                }
                if (schedule == null)
                {
                    AjouteDebug("addTelrevexDateSchedule schedule is null");
                    detailedLog.AppendLine("ERROR: schedule is null");
                    return null;
                }

                CultureInfo ci = new CultureInfo("fr-FR");

                // Parser la date
                DateTime dt = DateTime.ParseExact(schedule.sDate, "d/M/yyyy", ci);
                // d/M/yyyy accepts one- or two-digit day and month, so the dd/MM/yyyy values from
                // getTelrevexScheduleParameters round-trip. A malformed or null sDate throws and
                // reaches the outer catch, which returns errorParams.
                detailedLog.AppendLine("Date: " + dt.ToString("dd/MM/yyyy"));

                // Parser les heures de début et de fin
                string hourStr = schedule.startHour;
                string hourEndStr = schedule.endHour;
                DateTime? startHour = null;
                DateTime? endHour = null;

                // Hours are optional and parsed independently as H or H:mm onto the 1900-01-01
                // reference day; 8 alone gives 08:00. Any parse failure, including an hour of 24
                // or more that the DateTime constructor rejects, clears both hours, and the
                // request continues as if neither was given.
                if (!string.IsNullOrEmpty(hourStr) || !string.IsNullOrEmpty(hourEndStr))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(hourStr))
                        {
                            string[] parts = hourStr.Split(':');
                            int h = int.Parse(parts[0]);
                            int m = parts.Length > 1 ? int.Parse(parts[1]) : 0;
                            startHour = new DateTime(1900, 1, 1, h, m, 0);
                            AjouteDebug("addTelrevexDateSchedule: parsed startHour=" + hourStr);
                        }

                        if (!string.IsNullOrEmpty(hourEndStr))
                        {
                            string[] parts = hourEndStr.Split(':');
                            int h = int.Parse(parts[0]);
                            int m = parts.Length > 1 ? int.Parse(parts[1]) : 0;

                            // Déterminer si endHour est le lendemain
                            if (startHour.HasValue && (h < startHour.Value.Hour || (h == startHour.Value.Hour && m <= startHour.Value.Minute)))
                            {
                                // An end at or before the start, to the minute, is moved to
                                // 1900-01-02 so that it falls after the start. Example: start
                                // 22:00 and end 02:00 give 1900-01-02 02:00, and an end equal to
                                // the start gives a full 24 hours. Without a start, the end always
                                // stays on the first day.
                                endHour = new DateTime(1900, 1, 2, h, m, 0);
                            }
                            else
                            {
                                endHour = new DateTime(1900, 1, 1, h, m, 0);
                            }
                            AjouteDebug("addTelrevexDateSchedule: parsed endHour=" + hourEndStr);
                        }

                        if (startHour.HasValue && endHour.HasValue)
                        {
                            AjouteDebug("addTelrevexDateSchedule: parsed hours startHour=" + hourStr + " endHour=" + hourEndStr);
                        }
                    }
                    catch (Exception hourEx)
                    {
                        AjouteDebug("addTelrevexDateSchedule: failed to parse hours: " + hourEx.Message);
                        startHour = null;
                        endHour = null;
                    }
                }

                int scheduleLevelId = schedule.scheduleLevel;
                AjouteDebug("addTelrevexDateSchedule: scheduleLevelId =" + scheduleLevelId);
                detailedLog.AppendLine("Level ID: " + scheduleLevelId);
                detailedLog.AppendLine("Start Hour: " + (startHour.HasValue ? startHour.Value.ToString("HH:mm") : "NOT SET"));
                detailedLog.AppendLine("End Hour: " + (endHour.HasValue ? endHour.Value.ToString("HH:mm") : "NOT SET"));
                detailedLog.AppendLine("Apply to sub-levels: " + (schedule.param == 1 ? "YES" : "NO"));
                detailedLog.AppendLine();

                // The last argument is 1 here, against 0 in getTelrevexScheduleParameters for the
                // same level.
                if (verifieSiScheduleLevelEstAccessible(v, scheduleLevelId, 1) == false)
                {
                    AjouteDebug("addTelrevexDateSchedules id=" + scheduleLevelId + " not accessible for user " + v.userEmail);
                    detailedLog.AppendLine("ERROR: Level not accessible");
                    return null;
                }

                List<ScheduleLevels> scLevels = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, scheduleLevelId);
                if (scLevels == null || scLevels.Count == 0)
                {
                    AjouteDebug("addTelrevexDateSchedule cannot find scheduleLevel " + scheduleLevelId);
                    return null;
                }
                // Lookups below use mySl.compteur, while the new schedule's SLevel is taken from
                // schedule.scheduleLevel in the request.
                ScheduleLevels mySl = scLevels[0];
                mySl.putArgument();
                if (mySl.masterMode == 0)
                {
                    AjouteDebug("addTelrevexDateSchedule Cannot handle daily schedule in webacces");
                    return null;
                }

                // Calculer le timeslot
                int _timeSlot = mySl.timeSlot;
                int _beginSlot, _endSlot;
                if (_timeSlot == 0)
                {
                    // With these defaults the end is not after the start, so every timeblock built
                    // from them runs from 03:00 to 03:00 the next day.
                    _beginSlot = 3; // 3h par défaut
                    _endSlot = 3;
                }
                else
                {
                    // This is the same decoding as in getTelrevexScheduleParameters, but it keeps
                    // hours rather than minutes, because the values feed DateTime hour fields
                    // below. Each must stay between 0 and 23, or those constructors throw and the
                    // outer catch returns errorParams.
                    _beginSlot = (_timeSlot & 0xff) / 2;
                    _endSlot = (_timeSlot / 65536);
                }

                // Vérifier que le schedule de date n'existe pas déjà
                Schedule sched1 = v.myTELREVEXHelper.TELREVEX.telrevexEVW.trouveExactScheduleSQL(dt, -2, mySl.compteur);
                // The lookup uses the same date and -2 key that the cascade uses for child levels.
                // A second request for the same level and date is refused here with null, before
                // anything is written.
                if (sched1 != null)
                {
                    AjouteDebug("addTelrevexDateSchedule Schedule for " + schedule.sDate + " allready exists!");
                    return null;
                }

                // Étape 1: Créer le schedule de date spéciale
                Schedule mySchedule = new Schedule();
                // CompteurS goes in as 0 and is read back after updateScheduleOuCreeSQL returns
                // through ref. Every timeblock below is linked to that value, so the schedule must
                // be saved before any of them.
                mySchedule.CompteurS = 0;
                mySchedule.paramSpecialDate = schedule.param; // 0 ou 1 pour appliquer aux enfants
                mySchedule.SDay = dt;
                mySchedule.SDValid = new DateTime(1901, 1, 1, 0, 0, 0);
                mySchedule.SLevel = schedule.scheduleLevel;
                // faitArgument runs after all fields are set and before the save.
                mySchedule.faitArgument();
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleOuCreeSQL(ref mySchedule, v.telrevexUser.Compteur);

				AjouteDebug("addTelrevexDateSchedule after s=" + mySchedule.CompteurS);
	
				// Calculer le flag du jour de la semaine
				int dayOfWeek = (int)dt.DayOfWeek; // 0=Sunday, 1=Monday, ..., 6=Saturday
				// DayOfWeek counts from Sunday = 0. Shifting to Monday = 0 lets the switch map
				// Monday to Saturday onto 0x2 to 0x40 and Sunday onto 0x1, the same bits summed
				// into 127 by getTelrevexScheduleParameters. Example: a Saturday gives dayOfWeek
				// 6, dayIndex 5, fl 0x40.
				int dayIndex = (dayOfWeek == 0) ? 6 : (dayOfWeek - 1); // Convertir en 0=Monday, 1=Tuesday, ..., 6=Sunday
                int fl = 0;
				switch (dayIndex)
				{
					case 0: fl = 0x2; break;    // Monday
					case 1: fl = 0x4; break;    // Tuesday
					case 2: fl = 0x8; break;    // Wednesday
					case 3: fl = 0x10; break;   // Thursday
					case 4: fl = 0x20; break;   // Friday
					case 5: fl = 0x40; break;   // Saturday
					case 6: fl = 0x1; break;    // Sunday
				}

                AjouteDebug("addTelrevexDateSchedule: mySl.tvtcond=" + mySl.tvtcond + " fl=" + fl);

				// A zero mask counts as every day broadcast, so only a non-zero mask lacking this
				// day's bit takes the not-broadcast path. Example: tvtcond 0x3E (Monday to Friday)
				// and a Saturday with fl 0x40 give 0x3E & 0x40 = 0, so the day gets the
				// volume-control timeblock.
				if (mySl.tvtcond != 0 && (mySl.tvtcond & fl) == 0)
				{
                    
                    // Jour non diffusé: créer le schedule avec le timeblock rempli avec Main Volume Control
                    AjouteDebug("addTelrevexDateSchedule: jour non diffusé, création avec Main Volume Control");

                    // Trouver le dossier Principales
                    int rootID = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getRootMediaItemIDSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, 3);
                    // The volume item is searched by name inside the Principales folder found
                    // under the root for type 3. If either lookup fails, the timeblock is still
                    // created, only without an item.
                    MediaItems mdItemPrincipales = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("Principales", rootID, 3, false);

                    // Trouver l'objet Main Volume Control dans Principales
                    MediaItems mdItem = null;
                    if (mdItemPrincipales != null)
                    {
                        mdItem = v.myTELREVEXHelper.TELREVEX.telrevexEVW.chercheMediaItemFromNameSQL("Main Volume Control.xml", mdItemPrincipales.compteur, 3, false);
                    }

                    SElement se1 = new SElement();

                    // Si des heures sont fournies, utiliser startHour et endHour, sinon utiliser les heures par défaut du timeSlot
                    if (startHour.HasValue || endHour.HasValue)
                    {
                        // Each missing hour falls back to the time slot on its own, and a fallback
                        // end at or before the slot start is put on 1900-01-02. Example: a slot of
                        // 6h-22h with only a start of 09:00 gives 09:00-22:00.
                        if (startHour.HasValue)
                        {
                            se1._StartTime = startHour.Value;
                        }
                        else
                        {
                            se1._StartTime = new DateTime(1900, 1, 1, _beginSlot, 0, 0);
                        }

                        if (endHour.HasValue)
                        {
                            se1._EndTime = endHour.Value;
                        }
                        else
                        {
                            se1._EndTime = (_endSlot <= _beginSlot) ?
                                new DateTime(1900, 1, 2, _endSlot, 0, 0) :
                                new DateTime(1900, 1, 1, _endSlot, 0, 0);
                        }
                        AjouteDebug("addTelrevexDateSchedule: jour non diffusé, utilisant heures " + se1._StartTime.ToString("HH:mm") + "-" + se1._EndTime.ToString("HH:mm"));
                    }
                    else
                    {
                        // With no hours supplied, the block spans the level's time slot. Example:
                        // 6h and 22h give 06:00-22:00 on the first day, and 22h to 6h gives 22:00
                        // to 06:00 the next day.
                        se1._StartTime = new DateTime(1900, 1, 1, _beginSlot, 0, 0);
                        se1._EndTime = (_endSlot <= _beginSlot) ?
                            new DateTime(1900, 1, 2, _endSlot, 0, 0) :
                            new DateTime(1900, 1, 1, _endSlot, 0, 0);
                        AjouteDebug("addTelrevexDateSchedule: jour non diffusé, utilisant heures par défaut du timeSlot");
                    }
                    // The element is created by ref, so its CompteurSE is available for the item
                    // that links the media item to it.
                    se1.ScheduleID = mySchedule.CompteurS;
                    v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref se1);
                    AjouteDebug("addTelrevexDateSchedule after se1=" + se1.CompteurSE);

                    if (mdItem != null)
                    {
                        // Only MediaItemID, typeSEI and SEID are set, and the other item fields
                        // keep their defaults.
                        SEItem sei = new SEItem();
                        sei.CompteurSEI = 0;
                        sei.MediaItemID = mdItem.compteur;
                        sei.typeSEI = 3; // SEI_MD_ITEM
                        sei.SEID = se1.CompteurSE;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSEItemSQL(ref sei, v.telrevexUser.Compteur);
                    }
                }
                else
                {
                    // Jour diffusé: récupérer les timeblocks du schedule "Default"
                    Schedule defaultSchedule = findDefaultScheduleForLevel(v, mySl.masterMode, mySl.compteur);

                    // findDefaultScheduleForLevel also returns null when it throws, so the else
                    // branch covers both a missing and an unreadable Default schedule.
                    if (defaultSchedule != null)
                    {
                        // Schedule Default trouvé: copier ses timeblocks
                        int nbTimeblocks = defaultSchedule.sel.Count;
                        AjouteDebug("addTelrevexDateSchedule: copie de " + nbTimeblocks + " timeblocks");
                        copyAndAdjustTimeblocks(v, defaultSchedule, mySchedule.CompteurS, nbTimeblocks, startHour, endHour);
                    }
                    else
                    {
                        // Schedule Default non trouvé: créer un timeblock vide avec les heures par défaut
                        AjouteDebug("addTelrevexDateSchedule: WARNING - Aucun schedule Default (SType=1) trouvé pour level " + mySl.compteur);
                        AjouteDebug("addTelrevexDateSchedule: Créez d'abord un schedule Default pour ce ScheduleLevel avant de créer des schedules de date");

                        // Créer au moins un timeblock pour que le schedule existe
                        SElement se1 = new SElement();
                        // Unlike the not-broadcast path, a single supplied hour is ignored here:
                        // both are needed, otherwise the block falls back entirely to the time
                        // slot.
                        if (startHour.HasValue && endHour.HasValue)
                        {
                            se1._StartTime = startHour.Value;
                            se1._EndTime = endHour.Value;
                        }
                        else
                        {
                            se1._StartTime = new DateTime(1900, 1, 1, _beginSlot, 0, 0);
                            se1._EndTime = (_endSlot <= _beginSlot) ?
                                new DateTime(1900, 1, 2, _endSlot, 0, 0) :
                                new DateTime(1900, 1, 1, _endSlot, 0, 0);
                        }
                        se1.ScheduleID = mySchedule.CompteurS;
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.creeSElementSQL(ref se1);

                        AjouteDebug("addTelrevexDateSchedule: Timeblock créé SANS contenu (besoin d'un Default schedule)");
                    }
                }

                // Étape 4: Mettre à jour la date de dernière modification
                v.myTELREVEXHelper.TELREVEX.telrevexEVW.updateScheduleLastModifiedSQL(mySchedule.CompteurS, DateTime.Now);

                // Étape 5: Appliquer récursivement aux sous-niveaux si param = 1
                detailedLog.AppendLine("--- Schedule Creation Summary ---");
                detailedLog.AppendLine("Parent Level Schedule: CREATED");
                detailedLog.AppendLine("Schedule ID: " + mySchedule.CompteurS);

                // Only param exactly 1 triggers the cascade. The raw hour strings, the parsed
                // hours and the slot hours decoded from this level are passed on, and the same log
                // builder collects the children's lines.
                if (schedule.param == 1)
                {
                    AjouteDebug("addTelrevexDateSchedule: param=1, application aux enfants");
                    detailedLog.AppendLine("Cascade to sub-levels: STARTED");
                    applyDateScheduleToChildren(v, scheduleLevelId, dt, hourStr, hourEndStr, startHour, endHour, _beginSlot, _endSlot, detailedLog);
                    detailedLog.AppendLine("Cascade to sub-levels: COMPLETED");
                }
                else
                {
                    detailedLog.AppendLine("Cascade to sub-levels: SKIPPED (param != 1)");
                }

                // Publishing follows creation and the cascade. The quoted slashes keep / as the
                // separator whatever the thread culture.
                publishSchedule(v, 1, scheduleLevelId, 0, mySl, 0, 1, "", "", dt.ToString("dd'/'MM'/'yyyy"), "");

                // Retourner les paramètres complets
                TelrevexScheduleParameters p = getTelrevexScheduleParameters(scheduleLevelId);

                // Ajouter le log détaillé dans le message (pour le cas où TelrevexDateSchedule n'est pas directement retourné)
                if (p != null)
                {
                    // The returned object is read again through getTelrevexScheduleParameters, so
                    // it includes the new dated schedule. That call can return null, and then no
                    // log is attached.
                    string logContent = detailedLog.ToString();
                    byte[] logBytes = System.Text.Encoding.UTF8.GetBytes(logContent);
                    string base64Log = System.Convert.ToBase64String(logBytes);
                    p.message = base64Log;
                }

                return p;
            }
            catch (Exception exc)
            {
                // A parse failure, an out-of-range slot hour or any data-layer exception ends
                // here, after whatever writes were already done; the response carries the
                // exception text in error and the log so far in message.
                AjouteDebug("getTelrevexScheduleParameters Exception error:" + exc.Message);
                detailedLog.AppendLine("EXCEPTION: " + exc.Message);

                // Retourner le log même en cas d'erreur
                string logContent = detailedLog.ToString();
                byte[] logBytes = System.Text.Encoding.UTF8.GetBytes(logContent);
                string base64Log = System.Convert.ToBase64String(logBytes);

                TelrevexScheduleParameters errorParams = new TelrevexScheduleParameters();
                errorParams.error = exc.Message;
                errorParams.message = base64Log;
                return errorParams;
            }
        }

        /// <summary>
        /// Applique récursivement le schedule de date spéciale aux sous-niveaux
        /// </summary>
        private void applyDateScheduleToChildren(myViewBag v, int parentLevelId, DateTime dt, string paramStartHour,
            string paramEndHour, DateTime? adjustedStartTime, DateTime? adjustedEndTime, int defaultStartHour, int defaultEndHour, StringBuilder logBuilder = null)
        {
            // Walks the level tree depth first below parentLevelId. Each child is handled and then
            // its own children are visited, even when that child itself is skipped.
            try
            {
                // A null builder is replaced by a local one, so its lines are then not visible to
                // the caller.
                if (logBuilder == null) logBuilder = new StringBuilder();

                // Récupérer les sous-niveaux directs
                List<ScheduleLevels> children = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getScheduleLevelsListSQL(
                    v.myTELREVEXHelper.TELREVEX.myCompanyID, v.telrevexUser, parentLevelId, 2);

                // A null or empty child list ends this branch of the recursion.
                if (children == null || children.Count == 0)
                {
                    AjouteDebug("applyDateScheduleToChildren: pas d'enfants pour " + parentLevelId);
                    logBuilder.AppendLine("  -> No sub-levels found for ID " + parentLevelId);
                    return;
                }

                AjouteDebug("applyDateScheduleToChildren: " + children.Count + " enfants pour " + parentLevelId);
                logBuilder.AppendLine("  -> Found " + children.Count + " sub-level(s) for ID " + parentLevelId);

                foreach (ScheduleLevels child in children)
                {
                    child.putArgument();
                    // putArgument runs before publishMode and masterMode are read.
                    logBuilder.AppendLine("    [Sub-level] ID=" + child.compteur + " Name=" + child.name + " MasterMode=" + child.masterMode);

                    // Vérifier si le flag 0x1000 (cascade) est actif
                    if ((child.publishMode & 0x1000) == 0x1000)
                    {
                        // 0x1000 is the publishMode bit that getTelrevexScheduleParameters reports
                        // as timeCannotBeChanged. Such a child keeps any schedule it already has
                        // for dt, because the skip comes before the deletion below.
                        AjouteDebug("applyDateScheduleToChildren: SKIP " + child.compteur + " (flag 0x1000 actif)");
                        logBuilder.AppendLine("      -> SKIPPED: Flag 0x1000 prevents cascade");
                        // Continuer avec les sous-sous-niveaux mais pas ce niveau
                        applyDateScheduleToChildren(v, child.compteur, dt, paramStartHour, paramEndHour, adjustedStartTime, adjustedEndTime, defaultStartHour, defaultEndHour, logBuilder);
                        continue;
                    }

                    // Supprimer le schedule s'il existe déjà
                    Schedule existingSch = v.myTELREVEXHelper.TELREVEX.telrevexEVW.trouveExactScheduleSQL(dt, -2, child.compteur);
                    // The existing schedule is deleted only when masterMode is not 0, so a child
                    // with masterMode 0 keeps its schedule for dt.
                    if (existingSch != null && child.masterMode != 0)
                    {
                        // Deleting before creating lets the cascade replace a child's dated
                        // schedule, whereas on the parent level an existing schedule makes the
                        // request return null.
                        AjouteDebug("applyDateScheduleToChildren: DELETE existing schedule " + existingSch.CompteurS + " pour level " + child.compteur);
                        logBuilder.AppendLine("      -> Deleted existing schedule ID=" + existingSch.CompteurS);
                        v.myTELREVEXHelper.TELREVEX.telrevexEVW.detruitScheduleSQL(existingSch.CompteurS, v.telrevexUser.Compteur);
                    }

                    // Vérifier si masterMode est actif
                    if (child.masterMode == 0)
                    {
                        AjouteDebug("applyDateScheduleToChildren: SKIP " + child.compteur + " (masterMode=0)");
                        logBuilder.AppendLine("      -> SKIPPED: MasterMode=0 (daily schedule not supported)");
                        // Continuer avec les sous-sous-niveaux
                        applyDateScheduleToChildren(v, child.compteur, dt, paramStartHour, paramEndHour, adjustedStartTime, adjustedEndTime, defaultStartHour, defaultEndHour, logBuilder);
                        continue;
                    }

                    // Créer le schedule pour ce niveau enfant
                    AjouteDebug("applyDateScheduleToChildren: création schedule pour " + child.compteur);
                    logBuilder.AppendLine("      -> Creating schedule...");
                    // The slot hours passed here were decoded from the parent level's time slot,
                    // not from the child's own.
                    createDateScheduleForLevel(v, child, dt, paramStartHour, paramEndHour, adjustedStartTime, adjustedEndTime, defaultStartHour, defaultEndHour, logBuilder);

                    // Appliquer récursivement aux sous-niveaux
                    applyDateScheduleToChildren(v, child.compteur, dt, paramStartHour, paramEndHour, adjustedStartTime, adjustedEndTime, defaultStartHour, defaultEndHour, logBuilder);
                }
            }
            catch (Exception ex)
            {
                // Each recursive call has its own catch, so a failure under one child is logged
                // and the calling frame goes on with that child's siblings. An exception raised
                // directly in this frame ends the loop over the remaining siblings.
                AjouteDebug("applyDateScheduleToChildren Exception: " + ex.Message);
            }
        }
    }
}
