/*
 * Runs a fixed suite of schedule-change scenarios against one test level and reports how many
 * behaved as expected. runScheduleTestScenariosAPI reads the level ID from the incoming parameters
 * and builds 29 ScheduleTestScenario records, each with a starting schedule, one change and the
 * expected schedule afterwards. Each scenario runs three steps in order: setupTestState, then
 * applyTestModification, then verifyTestResult. All three get the same view bag, level ID,
 * scenario and a shared StringBuilder log, and a false result or an exception ends that scenario
 * as failed. The verdict, the base64-encoded log and the two counts are written back into the same
 * parameter object, and the plain log also goes to AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DorvoMex.Models;
using DorvoMex;
using System.Web.Security;
using System.Text;
using Newtonsoft.Json.Linq;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Security.Cryptography.X509Certificates;
using System.Net.Http;
using Newtonsoft.Json;
using System.Web;
using System.Web.Http;
using System.Net.Http.Headers;
using System.Net.Cache;
using Microsoft.Exchange.WebServices;
using System.Net.Security;
using DDay.iCal;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Policy;
using static System.Net.Mime.MediaTypeNames;
using Google.Apis.Drive.v2;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        #region Schedule Test Scenarios

        /// <summary>
        /// Runs all schedule modification test scenarios.
        /// Tests different combinations of initial state -> modification -> expected result.
        /// var1 = TestLevelID, command1 = "PASSED"/"FAILED", command2 = detailed log (base64).
        /// </summary>
        private QuaviZo.sources.TVTAwesomiumParams runScheduleTestScenariosAPI(myViewBag v, QuaviZo.sources.TVTAwesomiumParams tvtParams)
        {
            // On the way in, var1 carries the ID of the level whose schedule the scenarios
            // rewrite. The same field is overwritten with the passed count near the end, so any
            // use of the ID must happen before that.
            int testLevelID = tvtParams.var1;
            // Zero means no level was given. The method returns null at once, without writing a
            // log, touching tvtParams or calling AjouteDebug, so the caller must handle a null
            // result.
            if (testLevelID == 0) return null;

            // One StringBuilder collects the whole report. It is passed into each helper call, so
            // anything a helper appends lands inside the block of the scenario being run, between
            // its header and its verdict line.
            var log = new System.Text.StringBuilder();
            // The banner lines frame the report so the decoded text in command2 and the debug
            // output read as a single document.
            log.AppendLine("========================================");
            log.AppendLine("SCHEDULE TEST SCENARIOS");
            log.AppendLine("========================================");
            // Records which level was used, because every scenario overwrites that level's
            // schedule and the report is the only trace of which one was touched.
            log.AppendLine($"Test Level ID: {testLevelID}");
            // DateTime.Now is the server's local time, formatted with a 24-hour clock down to the
            // second, to stamp when the run happened.
            log.AppendLine($"Date: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            // A blank line separates the header from the first scenario block.
            log.AppendLine();

            // Define test scenarios
            var scenarios = new List<ScheduleTestScenario>
            {
                // === BASIC MODIFICATIONS ===

                // Scenario 1: Simple 7-day, change hours for all days
                new ScheduleTestScenario
                {
                    // Day masks in the scenarios use one bit per weekday across seven bits, so 127
                    // is 1+2+4+8+16+32+64, all days. The list's own comments read 1 as Sunday, 2
                    // as Monday and so on up to 64 as Saturday. The keys of InitialSpecialDays and
                    // InitialSpecialDaysTimeblocks instead count 0 as Monday through 6 as Sunday.
                    // A timeblock tuple is (startHour, startMinute, endHour, endMinute), so (8,
                    // 30, 19, 30) is 8:30 to 19:30.
                    Name = "SCENARIO 1",
                    Description = "Simple: tous les jours 8h-20h → tous les jours 9h-18h",
                    InitialTvtcond = 127,  // Mon-Sun
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    InitialSpecialDays = null,
                    ModifyDayMask = 127,  // All days
                    ModifyStartHour = 9,
                    ModifyEndHour = 18,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 0,  // All days use default
                    ExpectedMasterMode = 1,  // Simple (calculateScheduleMasterMode: all condBits equal DefaultConds)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 2: Simple with 4h-4h, change Tuesday only (mode should become Advanced)
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 2",
                    Description = "Simple 4h-4h → Mardi seul 8h-12h (devient avancé)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 4,
                    InitialEndHour = 4,
                    InitialSpecialDays = null,
                    ModifyDayMask = 4,  // Tuesday only
                    ModifyStartHour = 8,
                    ModifyEndHour = 12,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,  // All days active
                    ExpectedTvtcond2 = 4,  // Tuesday has special config
                    ExpectedMasterMode = 2,  // Advanced (Tuesday's condBit differs from DefaultConds due to special hours 8-12)
                    ExpectedAdvancedMode = 1
                },

                // Scenario 3: Advanced with 4h-4h default, change Sunday (special day)
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 3",
                    Description = "Avancé: Mar default 4h-4h, Dim spécial 10h-14h, Lun inactif → activer Lun 8h-12h",
                    InitialTvtcond = 125,  // All except Monday
                    InitialTvtcond2 = 1,  // Sunday special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 4,
                    InitialEndHour = 4,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)> { { 6, (10, 14) } },  // Sunday 10-14
                    ModifyDayMask = 2,  // Monday (currently inactive)
                    ModifyStartHour = 8,
                    ModifyEndHour = 12,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,  // All days now active
                    ExpectedTvtcond2 = 3,  // Sunday + Monday specials
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 3a: Same as S3 but Monday set to default hours (4h-4h)
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 3a",
                    Description = "Avancé: Mar default 4h-4h, Dim spécial 10h-14h, Lun inactif → activer Lun 4h-4h (= Default)",
                    InitialTvtcond = 125,  // All except Monday
                    InitialTvtcond2 = 1,  // Sunday special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 4,
                    InitialEndHour = 4,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)> { { 6, (10, 14) } },  // Sunday 10-14
                    ModifyDayMask = 2,  // Monday (currently inactive)
                    ModifyStartHour = 4,  // Same as Default
                    ModifyEndHour = 4,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,  // All days now active
                    ExpectedTvtcond2 = 3,  // Sunday + Monday specials
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 4: Simple, deactivate Sunday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 4",
                    Description = "Simple 8h-20h → désactiver Dimanche",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    InitialSpecialDays = null,
                    ModifyDayMask = 1,  // Sunday
                    ModifyStartHour = 1,  // To deactivate
                    ModifyEndHour = 1,
                    IsDeactivation = true,
                    ExpectedTvtcond = 126,  // Mon-Sat only
                    ExpectedTvtcond2 = 0,
                    ExpectedMasterMode = 2,  // Advanced (Sunday now inactive, Mon-Sat are 8-20)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 5: Advanced with special days, change all days to same hours as before
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 5",
                    Description = "Avancé avec jours spéciaux → tous les jours mêmes heures (contenus préservés)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 5,  // Sunday + Tuesday special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)>
                    {
                        { 0, (10, 18) },  // Monday 10-18
                        { 1, (9, 17) }    // Tuesday 9-17
                    },
                    ModifyDayMask = 127,
                    ModifyStartHour = 8,
                    ModifyEndHour = 20,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 5,  // Sunday + Tuesday still special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // === TIMESLOT & TIMEBLOCKS SCENARIOS ===

                // Scenario 6: TimeSlot 4h-4h with timeblocks, change Tuesday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 6",
                    Description = "TimeSlot 4h-4h, timeblock 8h30-19h30 → modifier Mardi 9h-14h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialTimeSlotStart = 4,
                    InitialTimeSlotEnd = 4,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 19, 30)
                    },
                    ModifyDayMask = 4,  // Tuesday
                    ModifyStartHour = 9,
                    ModifyEndHour = 14,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 4,  // Tuesday special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 7: TimeSlot 8h-20h with 2 timeblocks, change Wednesday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 7",
                    Description = "TimeSlot 8h-20h, 2 timeblocks (8h30-12h + 14h-19h30) → modifier Mercredi 10h-18h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialTimeSlotStart = 8,
                    InitialTimeSlotEnd = 20,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    ModifyDayMask = 8,  // Wednesday
                    ModifyStartHour = 10,
                    ModifyEndHour = 18,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 8,  // Wednesday special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 8: Advanced with special days having 1 timeblock, modify Monday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 8",
                    Description = "Avancé: Default 2 timeblocks, Dim spécial 1 timeblock → modifier Lundi 9h-17h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 1,  // Sunday special
                    InitialMasterMode = 2,  // Advanced
                    InitialTimeSlotStart = 8,
                    InitialTimeSlotEnd = 20,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    InitialSpecialDaysTimeblocks = new Dictionary<int, List<(int, int, int, int)>>
                    {
                        { 6, new List<(int, int, int, int)> { (10, 0, 14, 0) } }  // Sunday 1 timeblock
                    },
                    ModifyDayMask = 2,  // Monday
                    ModifyStartHour = 9,
                    ModifyEndHour = 17,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 3,  // Monday + Sunday special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // === SIMPLIFICATION SCENARIOS (Tous les jours → Modifier une journée = nombre impair) ===

                // Scenario 9: TimeSlot 4h-4h with timeblocks, change ALL days (should simplify)
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 9",
                    Description = "TimeSlot 4h-4h, 2 timeblocks → tous les jours 8h-20h (simplifie)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialTimeSlotStart = 4,
                    InitialTimeSlotEnd = 4,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    ModifyDayMask = 127,  // All days
                    ModifyStartHour = 8,
                    ModifyEndHour = 20,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 0,  // No specials (simplified)
                    ExpectedMasterMode = 1,  // Simple (uniform 8-20 → DefaultStart=8, DefaultEnd=20)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 10: Advanced with multiple specials, change Thursday (should not simplify)
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 10",
                    Description = "Avancé: Default 1tb, Sam 1tb, Dim 2tb → modifier Jeudi 7h-21h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 65,  // Saturday + Sunday special
                    InitialMasterMode = 2,  // Advanced
                    InitialTimeSlotStart = 7,
                    InitialTimeSlotEnd = 21,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 19, 30)
                    },
                    InitialSpecialDaysTimeblocks = new Dictionary<int, List<(int, int, int, int)>>
                    {
                        { 5, new List<(int, int, int, int)> { (9, 0, 13, 0) } },  // Saturday 1 timeblock
                        { 6, new List<(int, int, int, int)> { (10, 0, 12, 0), (15, 0, 18, 0) } }  // Sunday 2 timeblocks
                    },
                    ModifyDayMask = 16,  // Thursday only
                    ModifyStartHour = 7,
                    ModifyEndHour = 21,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 81,  // Thursday + Saturday + Sunday
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 11: Advanced: deactivate Sunday from 2 timeblocks special
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 11",
                    Description = "Avancé avec Dim spécial 2tb → désactiver Dimanche",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 1,  // Sunday special
                    InitialMasterMode = 2,  // Advanced
                    InitialTimeSlotStart = 8,
                    InitialTimeSlotEnd = 20,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    InitialSpecialDaysTimeblocks = new Dictionary<int, List<(int, int, int, int)>>
                    {
                        { 6, new List<(int, int, int, int)> { (10, 0, 12, 0), (15, 0, 17, 0) } }  // Sunday 2 timeblocks
                    },
                    ModifyDayMask = 1,  // Sunday
                    ModifyStartHour = 1,  // To deactivate
                    ModifyEndHour = 1,
                    IsDeactivation = true,
                    ExpectedTvtcond = 126,  // Mon-Sat only
                    ExpectedTvtcond2 = 0,  // No specials
                    ExpectedMasterMode = 2,  // Advanced (Sunday now inactive, Mon-Sat are 8-20)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 12: Advanced, group two DEFAULT days (Mon+Tue) into one special entry
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 12",
                    Description = "Simple 8h-20h → modifier Lun+Mar ensemble 10h-16h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    ModifyDayMask = 6,  // Mon + Tue
                    ModifyStartHour = 10,
                    ModifyEndHour = 16,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 6,  // Both special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 13: Simple Config — test calculateScheduleMasterMode in StartScheduleTVT (no advanced mode)
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 13",
                    Description = "Simple 4h-4h → modifier tous les jours 10h-18h (reste simple)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,
                    InitialStartHour = 4,
                    InitialEndHour = 4,
                    ModifyDayMask = 127,
                    ModifyStartHour = 10,
                    ModifyEndHour = 18,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 0,
                    ExpectedMasterMode = 1,
                    ExpectedAdvancedMode = 0
                },

                // Scenario 14: Advanced, modify special Sunday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 14",
                    Description = "Avancé: Mar default 4h-4h, Dim spécial 10h-14h → modifier Dim 6h-18h",
                    InitialTvtcond = 125,
                    InitialTvtcond2 = 1,
                    InitialMasterMode = 2,
                    InitialStartHour = 4,
                    InitialEndHour = 4,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)> { { 6, (10, 14) } },
                    ModifyDayMask = 1,  // Sunday
                    ModifyStartHour = 6,
                    ModifyEndHour = 18,
                    IsDeactivation = false,
                    ExpectedTvtcond = 125,
                    ExpectedTvtcond2 = 1,  // Sunday still special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 15: Simple, deactivate 3 days
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 15",
                    Description = "Simple 8h-20h → désactiver Lun+Mar+Mer",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    ModifyDayMask = 14,  // Mon+Tue+Wed
                    ModifyStartHour = 1,
                    ModifyEndHour = 1,
                    IsDeactivation = true,
                    ExpectedTvtcond = 113,  // Thu+Fri+Sat+Sun
                    ExpectedTvtcond2 = 0,
                    ExpectedMasterMode = 2,  // Advanced (Mon-Wed inactive, Thu-Sun are 8-20)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 16: Advanced — modify a day that has No special hours and is special condition
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 16",
                    Description = "Avancé: Lun default, Mar+Mer spéciaux → modifier Mar 7h-15h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 12,  // Tuesday + Wednesday special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)>
                    {
                        { 1, (10, 18) },  // Tuesday 10-18
                        { 2, (9, 17) }    // Wednesday 9-17
                    },
                    ModifyDayMask = 4,  // Tuesday
                    ModifyStartHour = 7,
                    ModifyEndHour = 15,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 12,  // Tuesday + Wednesday still special
                    ExpectedMasterMode = 2,
                    ExpectedAdvancedMode = 1
                },

                // === CRITICAL REGRESSION SCENARIOS (simplification with contentsschedule preservation) ===

                // Scenario 17: TimeSlot 4h-4h (4h00-4h00), change ALL days → should simplify to specific hours
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 17",
                    Description = "TimeSlot 4h-4h, tb 8h30-19h30 → tous les jours 9h-18h (simplifie)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialTimeSlotStart = 4,  // TimeSlot 4:00
                    InitialTimeSlotEnd = 4,  // TimeSlot 4:00 (displays as 4h since 4*100+0=400=4:00)
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 19, 30)  // 1 timeblock
                    },
                    ModifyDayMask = 127,  // All days
                    ModifyStartHour = 9,
                    ModifyEndHour = 18,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 0,  // Simplified - no specials
                    ExpectedMasterMode = 1,  // Simple (uniform 9-18 → DefaultStart=900, DefaultEnd=1800)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 18: Simple with 2 timeblocks, deactivate Friday → should go to Advanced
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 18",
                    Description = "2 timeblocks (8h30-12h + 14h-19h30) → désactiver Vendredi",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialTimeSlotStart = 8,
                    InitialTimeSlotEnd = 20,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    ModifyDayMask = 32,  // Friday only
                    ModifyStartHour = 1,  // Deactivate
                    ModifyEndHour = 1,
                    IsDeactivation = true,
                    ExpectedTvtcond = 95,  // Mon-Thu + Sat-Sun (no Fri)
                    ExpectedTvtcond2 = 0,
                    ExpectedMasterMode = 2,  // Advanced (Friday inactive, days use 2 timeblocks)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 19: Advanced, single special day with 1 timeblock, modify it back to wider hours
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 19",
                    Description = "Avancé: Default 2tb, Dim 1tb → modifier Dim 8h-22h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 1,  // Sunday special
                    InitialMasterMode = 2,  // Advanced
                    InitialTimeSlotStart = 8,
                    InitialTimeSlotEnd = 20,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    InitialSpecialDaysTimeblocks = new Dictionary<int, List<(int, int, int, int)>>
                    {
                        { 6, new List<(int, int, int, int)> { (10, 0, 16, 0) } }  // Sunday 1 timeblock 10-16
                    },
                    ModifyDayMask = 1,  // Sunday
                    ModifyStartHour = 8,
                    ModifyEndHour = 22,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 1,  // Sunday still special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 20: Advanced with 2 special days (Sat+Sun), deactivate both
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 20",
                    Description = "Avancé: Default 1tb, Sam+Dim spéciaux → désactiver Sam+Dim",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 65,  // Saturday + Sunday
                    InitialMasterMode = 2,  // Advanced
                    InitialTimeSlotStart = 7,
                    InitialTimeSlotEnd = 21,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 0, 20, 0)
                    },
                    InitialSpecialDaysTimeblocks = new Dictionary<int, List<(int, int, int, int)>>
                    {
                        { 5, new List<(int, int, int, int)> { (9, 0, 18, 0) } },
                        { 6, new List<(int, int, int, int)> { (10, 0, 16, 0) } }
                    },
                    ModifyDayMask = 65,  // Saturday + Sunday
                    ModifyStartHour = 1,
                    ModifyEndHour = 1,
                    IsDeactivation = true,
                    ExpectedTvtcond = 62,  // Mon-Fri only
                    ExpectedTvtcond2 = 0,  // No specials
                    ExpectedMasterMode = 2,  // Advanced (Sat+Sun inactive)
                    ExpectedAdvancedMode = 0
                },

                // Scenario 21: Advanced, modify two special days at once WITH same multi-timeblock config
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 21",
                    Description = "Avancé: Default 2tb, Dim 2tb → tous les jours 9h-19h (timeblocks préservés)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 1,  // Sunday
                    InitialMasterMode = 2,  // Advanced
                    InitialTimeSlotStart = 8,
                    InitialTimeSlotEnd = 20,
                    InitialDefaultTimeblocks = new List<(int, int, int, int)>
                    {
                        (8, 30, 12, 0),
                        (14, 0, 19, 30)
                    },
                    InitialSpecialDaysTimeblocks = new Dictionary<int, List<(int, int, int, int)>>
                    {
                        { 6, new List<(int, int, int, int)> { (10, 0, 12, 0), (15, 0, 17, 0) } }
                    },
                    ModifyDayMask = 127,
                    ModifyStartHour = 9,
                    ModifyEndHour = 19,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 1,  // Sunday still special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 22: Simple, modify weekend only → should become Advanced with 2 specials
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 22",
                    Description = "Simple 8h-20h → modifier weekend (Sam+Dim) 10h-14h",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    ModifyDayMask = 65,  // Saturday + Sunday
                    ModifyStartHour = 10,
                    ModifyEndHour = 14,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 65,  // Saturday + Sunday special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 23: Advanced with Monday inactive, activate Monday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 23",
                    Description = "Lun inactif → activer Lun 10h-18h",
                    InitialTvtcond = 125,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    ModifyDayMask = 2,  // Monday
                    ModifyStartHour = 10,
                    ModifyEndHour = 18,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 2,  // Monday special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 24: Advanced with Tuesday special, modify Monday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 24",
                    Description = "Default=Lun 8h-20h → modifier Lun 10h-16h",
                    InitialTvtcond = 127,  // All days
                    InitialTvtcond2 = 4,  // Tuesday (bit 2) in special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 8,  // Default 8h-20h
                    InitialEndHour = 20,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)>
                    {
                        { 1, (9, 17) }  // Tuesday has 9-17
                    },
                    ModifyDayMask = 2,  // Modify Monday
                    ModifyStartHour = 10,
                    ModifyEndHour = 16,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 6,  // Tuesday + Monday now special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 25: Simple, deactivate every day except Wednesday
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 25",
                    Description = "7 jours actifs → désactiver 6 jours (garder Mer)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    ModifyDayMask = 119,  // All days except Wednesday
                    ModifyStartHour = 1,  // To deactivate
                    ModifyEndHour = 1,
                    IsDeactivation = true,
                    ExpectedTvtcond = 8,  // Wednesday only
                    ExpectedTvtcond2 = 0,
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 0
                },

                // Scenario 26: Advanced with Tuesday special, modify Tuesday to default hours
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 26",
                    Description = "Mar spécial 10h-14h → modifier Mar 8h-20h (contenu préservé)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 4,  // Tuesday special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)>
                    {
                        { 1, (10, 14) }  // Tuesday 10-14
                    },
                    ModifyDayMask = 4,  // Tuesday
                    ModifyStartHour = 8,
                    ModifyEndHour = 20,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 4,  // Tuesday still special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 27: Advanced with Tuesday special, modify Tuesday to other hours
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 27",
                    Description = "Mar spécial 10h-14h → modifier Mar 9h-15h (contenu préservé)",
                    InitialTvtcond = 127,
                    InitialTvtcond2 = 4,  // Tuesday special
                    InitialMasterMode = 2,  // Advanced
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    InitialSpecialDays = new Dictionary<int, (int start, int end)>
                    {
                        { 1, (10, 14) }  // Tuesday 10-14
                    },
                    ModifyDayMask = 4,  // Tuesday
                    ModifyStartHour = 9,
                    ModifyEndHour = 15,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 4,  // Tuesday still special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                },

                // Scenario 28: Monday inactive, activate Monday with default hours
                new ScheduleTestScenario
                {
                    Name = "SCENARIO 28",
                    Description = "Lun inactif → activer Lun 8h-20h (BUG FIX #25: devient spécial)",
                    InitialTvtcond = 125,  // All except Monday
                    InitialTvtcond2 = 0,
                    InitialMasterMode = 1,  // Simple
                    InitialStartHour = 8,
                    InitialEndHour = 20,
                    ModifyDayMask = 2,  // Monday
                    ModifyStartHour = 8,
                    ModifyEndHour = 20,
                    IsDeactivation = false,
                    ExpectedTvtcond = 127,
                    ExpectedTvtcond2 = 2,  // Monday special
                    ExpectedMasterMode = 2,  // Advanced
                    ExpectedAdvancedMode = 1
                }
            };

            // Each scenario adds to exactly one of these two counters: a setup failure, a
            // modification failure, a verification result or a caught exception. At the end passed
            // plus failed equals the 29 scenarios in the list.
            int passed = 0;
            // Counts scenarios that failed at any of the three steps or threw, with no split by
            // step. The log is the only place that shows where each one stopped.
            int failed = 0;

            // Scenarios run in list order and all reuse the same level ID. Each outcome therefore
            // depends on setupTestState replacing whatever schedule the previous scenario left
            // behind, including one left half-built by a failed step.
            foreach (var scenario in scenarios)
            {
                // The dashed rule and the name line start one block per scenario, so each block in
                // the log can be matched to its entry in the list.
                log.AppendLine("----------------------------------------");
                // Descriptions are in French and contain accented characters and arrows. This is
                // why the encoding at the end goes through UTF-8 rather than a single-byte
                // encoding.
                log.AppendLine($"{scenario.Name}: {scenario.Description}");
                log.AppendLine("----------------------------------------");

                // The try covers all three steps, so an exception in any helper fails only the
                // current scenario and the loop moves on to the next one.
                try
                {
                    // Step 1: Setup initial state
                    log.AppendLine("  [A] Setting up initial state...");
                    // Step A writes the scenario's initial masks, master mode, hours or timeslot,
                    // and any default and per-day special hours or timeblocks to the level. It
                    // signals failure with false, not by throwing.
                    bool setupOk = setupTestState(v, testLevelID, scenario, log);
                    // When setup fails, the modification and check are skipped, because they
                    // assume the starting state the scenario describes.
                    if (!setupOk)
                    {
                        // The bracketed step markers [A], [B] and [C] show how far a failed
                        // scenario got before this line.
                        log.AppendLine("  [FAILED] Setup failed!");
                        // Counted once here; the continue below means no further counter can be
                        // bumped for this scenario.
                        failed++;
                        // The continue also skips the blank line appended after the try, so a
                        // block that failed at setup runs straight into the next scenario's dashed
                        // rule.
                        continue;
                    }
                    // Reached only when setup returned true, so this line marks that step B works
                    // from the intended state.
                    log.AppendLine("      Setup complete.");

                    // Step 2: Apply modification
                    log.AppendLine("  [B] Applying modification...");
                    // Step B applies ModifyDayMask with the new hours. In deactivation scenarios
                    // both hours are 1 and IsDeactivation is true, and the expected tvtcond is the
                    // initial one with the mask bits cleared: 127 with mask 14 gives 127 & ~14 =
                    // 113, and with mask 65 gives 62. Activations set bits instead, so 125 | 2 =
                    // 127. Partial changes OR the mask into tvtcond2, so 1 | 2 = 3 and 65 | 16 =
                    // 81.
                    bool modOk = applyTestModification(v, testLevelID, scenario, log);
                    // As with setup, a false result skips verification, because the stored
                    // schedule is not the one the expected values describe.
                    if (!modOk)
                    {
                        // Marks that setup passed but the change itself was rejected or failed.
                        log.AppendLine("  [FAILED] Modification failed!");
                        // Counted once; the continue that follows keeps the passed counter out of
                        // reach for this scenario.
                        failed++;
                        // Skips step C and, like the setup failure, also skips the trailing blank
                        // line.
                        continue;
                    }
                    // Reached only when both setup and modification returned true.
                    log.AppendLine("      Modification complete.");

                    // Step 3: Verify result
                    log.AppendLine("  [C] Verifying result...");
                    // The scenarios give expected values for tvtcond, tvtcond2, master mode (1 or
                    // 2) and advanced mode (0 or 1), and only the returned bool decides the
                    // verdict. In the data, every deactivation expects tvtcond2 0, master mode 2
                    // and advanced mode 0. Full-week changes from a simple start expect master
                    // mode 1, tvtcond2 0 and advanced mode 0.
                    bool verifyOk = verifyTestResult(v, testLevelID, scenario, log);

                    // A true result is the only path that increments passed. A scenario passes
                    // only when all three steps returned true and none threw.
                    if (verifyOk)
                    {
                        // The verdict line is written before the counter is bumped, so the log and
                        // the counts stay in step.
                        log.AppendLine("  [PASSED]");
                        // After this increment nothing else in the try can run, so a passing
                        // scenario cannot also be counted as failed.
                        passed++;
                    }
                    else
                    {
                        // Verification returned false after a successful setup and modification,
                        // meaning the stored schedule differs from the scenario's expected values
                        // in some way the helper checks.
                        log.AppendLine("  [FAILED] Verification failed!");
                        // Counted once, then control falls through to the blank line below.
                        failed++;
                    }
                }
                catch (Exception ex)
                {
                    // Only the exception's message is logged, with no type or stack trace. The
                    // last [A], [B] or [C] line before it in the block shows which step was
                    // running when it threw.
                    log.AppendLine($"  [FAILED] Exception: {ex.Message}");
                    // An exception counts the same as a false result from a step, so the summary
                    // cannot tell the two apart.
                    failed++;
                }

                // Closes the block with a blank line after a verification result or a caught
                // exception. The continue paths never reach it.
                log.AppendLine();
            }

            // The summary banner follows the last scenario block.
            log.AppendLine("========================================");
            // Gives the two counts, which add up to the number of scenarios run.
            log.AppendLine($"SUMMARY: {passed} passed, {failed} failed");
            log.AppendLine("========================================");

            // The verdict is FAILED as soon as any one scenario failed at any step or threw.
            // PASSED requires all 29 to pass.
            tvtParams.command1 = failed == 0 ? "PASSED" : "FAILED";
            // The log is multi-line and holds accented text, so it is turned into UTF-8 bytes and
            // then base64 to travel in a single string field. A reader must decode the base64
            // first and then read the bytes as UTF-8.
            tvtParams.command2 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(log.ToString()));
            // Replaces the incoming level ID with the passed count. For example, 27 passes and 2
            // failures leave var1 at 27 and var2 at 2, with command1 set to FAILED.
            tvtParams.var1 = passed;
            // var2 gets the failure count, so the caller can read both numbers without decoding
            // the log.
            tvtParams.var2 = failed;

            // The debug sink gets the plain-text log, not the base64 form, prefixed with a
            // one-line count summary.
            AjouteDebug($"runScheduleTestScenariosAPI: {passed} passed, {failed} failed\n{log.ToString()}");

            // Returns the same object that was passed in, now carrying the verdict, log and
            // counts. It is non-null whenever the level ID was nonzero and no exception escaped
            // the loop.
            return tvtParams;
        }
        #endregion
    }
}
