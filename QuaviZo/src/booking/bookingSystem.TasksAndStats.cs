/*
 * Runs the booking system's background work and its daily room-usage statistics. gereCapteurTask
 * is a polling loop that, until its state flag is changed, regularly handles pending messages,
 * errors, notifications and device files, and every five minutes calls testSynchroBooking, which
 * loads a synchronisation configuration once and then checks each element, gathering conflict
 * messages and persisting changes. startTask launches one task per building of each booking
 * element, and arreteTasks stops these, the poll loop and the Google synchronisation task through
 * shared integer state fields that the tasks and the stopper both read and write. faitStats walks
 * each room day by day from its lastStat date, and traiteStats splits each calendar event into
 * per-day RoomStat rows stored through SQL calls. traiteMessageFile parses '¤'-separated command
 * strings; command 4 records an equipment incident and gereMailRessource composes its alert text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Security;
using System.Net.Http;
using System.Data.Sql;
using System.Security.Principal;
using QuaviZo.sources;
using System.Security.AccessControl;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.Admin.Directory.directory_v1;
using Google.Apis.Admin.Directory.directory_v1.Data;
namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Checks every booking synchronisation element and collects their messages; it always
        /// returns an empty string, and any exception is only logged.
        /// </summary>
        public async Task<string> testSynchroBooking()
        {
            try
            {
                // The configuration and error state are loaded only while bs is null, so this
                // block, including the choice of whether mail may be sent, runs on the first call
                // that finds the configuration file.
                if (this.bs == null)
                {
                    String filename = this.myTELREVEXHelper.TELREVEX.TVToolsDir + @"\prive\synchroBooking.xml";
                    // With no configuration file bs stays null, so each later call tries the load
                    // again.
                    if (!File.Exists(filename)) return "";

                    this.bs = new sources.TVTBookingSynchro();
                    bs = bs.load(filename);
                    // A failed load falls back to an empty configuration, whose BElts check below
                    // then skips all synchronisation work.
                    if (bs == null)
                    {
                        this.AjouteDebug("testSynchroBooking error while loading " + filename);
                        bs = new sources.TVTBookingSynchro();
                    }
                    // The error store is read from the local tools directory, unlike the
                    // configuration, which comes from TVToolsDir.
                    bs.tse = new sources.TVTBookingSynchroErrors();
                    String esm = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\errorsSynchroMess.xml";
                    if (File.Exists(esm))
                    {
                        this.AjouteDebug("testSynchroBooking esm loaded");
                        bs.tse = bs.tse.load(esm);
                    }
                    // Guarantees bs.tse is non-null for the lastSent arithmetic and the checks
                    // after the loop.
                    if (bs.tse == null) bs.tse = new TELREVEXBookingSynchroErrors();

                    bs.tse.canSendMail = false;
                    this.AjouteDebug("testSynchroBooking bs.tse.lastSent=" + bs.tse.lastSent.ToShortDateString());
                    bs.tse.modifs = false;
                    // Mail is allowed when a full day has passed since lastSent, or when the
                    // calendar day has changed and the current hour is 6. For example, lastSent
                    // yesterday at 07:00 and now 06:30 gives 23.5 hours, so the first test fails,
                    // but the day differs and the hour is 6, so doit becomes true; at 05:30 it
                    // stays false.
                    bool doit = false;
                    DateTime dt = DateTime.Now;
                    TimeSpan t = dt.Subtract(bs.tse.lastSent);
                    if (t.TotalDays >= 1.0)
                    {
                        this.AjouteDebug("testSynchroBooking bs.tse.lastSent P1");
                        doit = true;
                    }
                    else
                    {
                        // DayOfYear is compared without the year, so the same day number in two
                        // different years counts as the same day.
                        if (dt.DayOfYear != bs.tse.lastSent.DayOfYear) 
                        {
                            this.AjouteDebug("testSynchroBooking bs.tse.lastSent P2");
                            if (dt.Hour == 6) doit = true;
                        }
                    }

                    if (doit)
                    {
                        bs.tse.canSendMail = true;
                    }
                }
                // Runs on every call once a configuration with at least one element is in memory,
                // not just on the first load.
                if (bs != null && this.bs.BElts != null && this.bs.BElts.Count > 0)
                {
                    TELREVEXActionLog telrevexActionLog = null;
                    String actionsLog = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\actionsLog.xml";
                    // The action log stays null when its file is absent or fails to load, and it
                    // is passed to each element check as it is.
                    if (File.Exists(actionsLog))
                    {
                        telrevexActionLog = new TELREVEXActionLog();
                        telrevexActionLog = telrevexActionLog.load(actionsLog);
                        if (telrevexActionLog != null)
                        {
                            this.AjouteDebug("testSynchroBooking actionsLog loaded count=" + telrevexActionLog.BElts.Count);
                        }
                    }

                    String messageForMail = "";
                    bool modifs = false;
                    String root = myTELREVEXHelper.TELREVEX.TVToolsDir + @"\misc\booking\";
                    for (int i = 0; i < this.bs.BElts.Count; i++)
                    {
                        // Each element is checked in order and awaited one at a time; a true
                        // result means that element changed and the configuration must be saved.
                        bool s = await testSynchroBookingElt(this.bs, this.bs.BElts[i], root, telrevexActionLog);
                        if (s)
                        {
                            modifs = true;
                        }
                        // Per-element messages are joined with HTML line breaks because the text
                        // is built as an HTML mail body.
                        if (this.bs.BElts[i].messageForMail != "")
                        {
                            messageForMail += this.bs.BElts[i].messageForMail;
                            messageForMail += "<br />";
                        }
                    }
                    if (modifs)
                    {
                        this.AjouteDebug("testSynchroBooking writing");
                        // Results are written to synchroBookingRes.xml, so the synchroBooking.xml
                        // configuration file read at load time is left unchanged.
                        String filename = myTELREVEXHelper.TELREVEX.TVToolsDir + @"\prive\synchroBookingRes.xml";
                        this.bs.write(filename);
                    }

                    String esm = myTELREVEXHelper.TELREVEX.TVToolsLocalDirectory + @"\prive\dotnet\TELREVEXBooking\errorsSynchroMess.xml";
                    // The error store is saved only when something set its modifs flag during the
                    // element checks; the flag is cleared first so the next pass starts clean.
                    if (bs.tse != null && bs.tse.modifs)
                    {
                        bs.tse.modifs = false;
                        // Sorting uses the elements' own comparison and is skipped for zero or one
                        // entry.
                        if (bs.tse.BElts != null && bs.tse.BElts.Count > 1)
                        {
                            bs.tse.BElts.Sort();
                        }
                        // lastSent is stamped whenever the error store is saved, which feeds the
                        // one-day test on the next load.
                        bs.tse.lastSent = DateTime.Now;
                        bs.tse.write(esm);
                        // Only entries flagged newItem contribute text, so errors already reported
                        // on an earlier save are not repeated in the message.
                        for (int i = 0; i < bs.tse.BElts.Count; i++)
                        {
                            if (bs.tse.BElts[i].newItem)
                            {
                                messageForMail += bs.tse.BElts[i].messageForMail;
                                messageForMail += "<br />";
                            }
                        }
                    }
                    if (messageForMail != "")
                    {
                        List<String> l = new List<string>();
                        // With a semicolon the address string is split into several recipients,
                        // and all parts are kept when there are at least two; without one the
                        // whole string is a single recipient. The fixed alerts address is appended
                        // in both cases.
                        if (bs.mailForReport.Contains(';'))
                        {
                            List<string> vals = bs.mailForReport.Split(';').ToList();
                            if (vals != null && vals.Count > 1)
                            {
                                for (int ii = 0; ii < vals.Count; ii++)
                                {
                                    l.Add(vals[ii]);
                                }
                            }
                        }
                        else
                        {
                            l.Add(bs.mailForReport);
                        }
                        // The French heading is prepended only once, after every element and error
                        // message has been gathered.
                        messageForMail = "Bonjour,<br />Liste des événements en conflit<br />" + messageForMail;
                        l.Add("alerts@mail.example");
                    }
                    // Mail permission is withdrawn after every pass, and the load block that could
                    // set it again does not run while bs stays loaded.
                    bs.tse.canSendMail = false;
                }
            }
            catch (Exception e)
            {
                this.AjouteDebug("testSynchroBooking catch error: " + e.Message);
            }
            return "";
        }
        /// <summary>
        /// Background poll loop that runs until capteurTaskState is changed from IS_RUNNING by
        /// another thread, as arreteTasks does.
        /// </summary>
        public async Task<string> gereCapteurTask()
        {
            try
            {
                this.AjouteDebug("gereCapteurTask");
                DateTime lastSynchro = DateTime.Now;
                // Starting lastSynchro three minutes in the past makes the first synchronisation
                // check come about two minutes after start, when more than five minutes appear to
                // have elapsed.
                lastSynchro = lastSynchro.AddMinutes(-3);
                this.capteurTaskState = (int)BOOKINGSYSTEMTASK.IS_RUNNING;
                int fois = 0;
                while (this.capteurTaskState == (int)BOOKINGSYSTEMTASK.IS_RUNNING)
                {
                    fois++;
                    // fois exceeds 20 on every 21st pass, so with the 100 ms sleep the message,
                    // error, notification and file handlers run about every 2.1 seconds plus the
                    // time the loop's own work takes.
                    if (fois > 20)
                    {
                        fois = 0;
                        traiteMessages();
                        traiteErreurs();
                        traiteGoogleNotifs();
                        traiteCleodeFiles();
                        traiteIPX800Files();
                    }

                    DateTime dt = DateTime.Now;
                    TimeSpan ts = dt.Subtract(lastSynchro);
                    // The synchronisation check is awaited inside the loop, so a slow check also
                    // delays the handlers and the reaction to a stop request.
                    if (ts.TotalMinutes > 5)
                    {
                        lastSynchro = dt;
                        await testSynchroBooking();
                    }
                    // Thread.Sleep blocks the thread running this loop; the state field is read
                    // again only after each sleep.
                    System.Threading.Thread.Sleep(100);
                }
                this.AjouteDebug("gereCapteurTask quit");
            }
            catch (Exception e)
            {
                this.AjouteDebug("gereCapteurTask Exception: " + e.Message);
            }
            // Setting IS_FINISHED, even after an exception, is what ends arreteTasks's wait loop,
            // which spins while the state is 0.
            this.capteurTaskState = (int)BOOKINGSYSTEMTASK.IS_FINISHED;
            return "";
        }
        /// <summary>
        /// Starts one chercheEvenementsBatiment task per building of every booking element, one at
        /// a time; tasks and taskStates are rebuilt, so their indexes line up with numTask.
        /// </summary>
        public void startTask()
        {
            try
            {
                tasks = new List<Task>();
                taskStates = new List<int>();
                int numTask = 0;
                if (this.p != null && this.p.TELREVEXBookingElts != null && this.p.TELREVEXBookingElts.Count > 0)
                {
                    for (int i = 0; i < this.p.TELREVEXBookingElts.Count; i++)
                    {
                        TELREVEXBookingElt t = this.p.TELREVEXBookingElts[i];
                        try
                        {
                            if (t.Batiments != null && t.Batiments.Count > 0)
                            {
                                for (int j = 0; j < t.Batiments.Count; j++)
                                {
                                    this.AjouteDebug("!!!startTask " + this.p.TELREVEXBookingElts[i].filename + " bat=" + j);
                                    // The new slot starts at 0, and the launch loop below relies
                                    // on the started task changing it.
                                    taskStates.Add(0);
                                    // The task receives the element index, the building index and
                                    // its own slot number in taskStates.
                                    Task t1 = Task.Factory.StartNew(() => this.chercheEvenementsBatiment(i, j, numTask));
                                    tasks.Add(t1);
                                    this.AjouteDebug("!!!startTask after add " + j);
                                    // Waits until the started task writes a non-zero value into
                                    // its slot before the next building is launched, which keeps
                                    // launches sequential.
                                    while (taskStates[numTask] == 0)
                                    {
                                        System.Threading.Thread.Sleep(100);
                                    }
                                    // numTask counts launched tasks across all elements, so it
                                    // stays equal to the position in tasks and taskStates.
                                    numTask++;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one element is logged and the remaining elements are
                            // still started.
                            if (e.Message != null) this.AjouteDebug("chercheEvenementsMain exception error:" + e.Message);
                        }
                    }
                }
                else
                {
                    this.AjouteDebug("startTask: no task to start!");
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) this.AjouteDebug("startTask exception error:" + e.Message);
            }

        }
        /// <summary>
        /// Builds statistics only outside working hours: hours 0 to 5 and 20 to 23. At 19:45 the
        /// hour is 19 and nothing happens; at 20:00 faitStats runs.
        /// </summary>
        public void regardeSiDoitFaireStats(TELREVEXBookingElt t, Batiment bat)
        {
            DateTime dt = DateTime.Now;
            if (dt.Hour < 6 || dt.Hour > 19)
            {
                faitStats(t, bat);
            }
        }
        /// <summary>
        /// Reports whether the database holds a newer version of this building than the one in
        /// memory; a missing or empty result gives false.
        /// </summary>
        public bool regardeSiDoitRechargerBat(TELREVEXBookingElt t, Batiment bat)
        {
            List<Batiment> bl = myTELREVEXHelper.TELREVEX.telrevexEVW.getBatimentSQL(bat.id, 1);
            if (bl != null && bl.Count > 0)
            {
                Batiment batTest = bl[0];
                // metArgument is called on the fresh copy before its lastModified is compared with
                // the in-memory building.
                batTest.metArgument();
                if (batTest.lastModified > bat.lastModified)
                {
                    return true; // le bat est plus récent il faut le recharger
                }
            }
            return false;
        }
        /// <summary>
        /// For each room, replays every day from its lastStat date up to the day before yesterday
        /// (or up to yesterday on a first run), then stores the new lastStat. lastStat always ends
        /// as the day after the last day processed.
        /// </summary>
        public void faitStats(TELREVEXBookingElt t, Batiment bat)
        {
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (int k=0;k<bat.Rooms.Count;k++)
                {
                    try
                    {
                        int nbjours = 0;
                        DateTime dtVeille = DateTime.Now;
                        // dtVeille starts as midnight at the start of yesterday.
                        dtVeille = new DateTime(dtVeille.Year, dtVeille.Month, dtVeille.Day, 0, 0, 0); // début de journée
                        dtVeille = dtVeille.AddDays(-1);
                        // The 1900-01-01 value marks a room with no statistics yet: 365 days are
                        // processed, starting 364 days before yesterday, so the range ends with
                        // yesterday itself.
                        if (bat.Rooms[k].lastStat == new DateTime(1900, 1, 1))
                        {
                            nbjours = 365;
                            dtVeille = dtVeille.AddDays(-nbjours + 1);
                            AjouteDebug("faitStats no stsats for romm:" + bat.Rooms[k].name);
                        }
                        else
                        {
                            if (bat.Rooms[k].lastStat < dtVeille) // vérifier la validité du jour de la veille
                            {
                                // Whole days between lastStat and yesterday, truncated. For
                                // example, with yesterday the 9th at midnight and lastStat the 7th
                                // at midnight, nbjours is 2, the 7th and 8th are processed and
                                // lastStat becomes the 9th, which waits for the next day's run.
                                nbjours = (int)dtVeille.Subtract(bat.Rooms[k].lastStat).TotalDays;
                                dtVeille = bat.Rooms[k].lastStat;
                            }
                        }
                        // A room already up to date (lastStat on or after yesterday's midnight) is
                        // left untouched and nothing is written for it.
                        if (nbjours != 0)
                        {
                            AjouteDebug("faitStats doit faire stats pour room:" + bat.Rooms[k].name + " nbreJours=" + nbjours);
                            for (int i = 0; i < nbjours; i++)
                            {
                                // The room's event list is cleared before each day's call, and
                                // traiteStats runs only when the list is non-empty afterwards.
                                bat.Rooms[k].tvtr = new List<TELREVEXRoomEvent>();
                                chercheStatsRoom(t, bat, bat.Rooms[k], dtVeille, 1);
                                if (bat.Rooms[k].tvtr.Count > 0)
                                {
                                    AjouteDebug("faitStats for day " + dtVeille.ToShortDateString() + " nbre=" + bat.Rooms[k].tvtr.Count);
                                    traiteStats(t, bat, bat.Rooms[k], dtVeille);
                                }
                                // The date advances even for days with no events, so the loop
                                // always covers exactly nbjours days.
                                dtVeille = dtVeille.AddDays(1);
                            }
                            bat.Rooms[k].lastStat = dtVeille;
                            // The new lastStat is persisted only after all days succeeded; an
                            // exception leaves the room's stored date unchanged, so those days are
                            // retried on a later run.
                            myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateStatsSQL(bat.Rooms[k]);
                        }
                    }
                    catch (Exception e)
                    {
                        AjouteDebug("faitStats Exception1: " + e.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Runs faitStats on every building of every booking element, with no time-of-day check;
        /// errors are logged per element so one failing element does not stop the rest.
        /// </summary>
        public void startStats()
        {
            try
            {
                AjouteDebug("startStats count=" + this.p.TELREVEXBookingElts.Count);
                // maxEvents is raised to 1000 before the statistics pass and is not restored
                // afterwards.
                this.p.maxEvents = 1000;
                for (int i = 0; i < this.p.TELREVEXBookingElts.Count; i++)
                {
                    TELREVEXBookingElt t = this.p.TELREVEXBookingElts[i];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (int j = 0;j< t.Batiments.Count; j++)
                            {
                                Batiment bat = t.Batiments[j];
                                faitStats(t, bat);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message != null) this.AjouteDebug("startStats exception error:" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) this.AjouteDebug("startStats exception error:" + e.Message);
            }
            this.AjouteDebug("end startStats");
        }
        /// <summary>
        /// Turns the room's collected events into per-day RoomStat rows and stores them together in
        /// one SQL call; the whole step is skipped when the room or its event list is null or
        /// empty.
        /// </summary>
        public void traiteStats(TELREVEXBookingElt t, Batiment bat, Room r, DateTime lastDate)
        {
            try
            {
                if (r != null)
                {
                    if (r.tvtr != null && r.tvtr.Count > 0)
                    {
                        List<RoomStat> lr = new List<RoomStat>();
                        for (int i = 0; i < r.tvtr.Count; i++)
                        {
                            TELREVEXRoomEvent e = r.tvtr[i];
                            // Zero-length events are ignored.
                            if (e.startTime != e.endTime)
                            {
                                // An event that already has any stored statistics row is skipped,
                                // so replaying a day does not create duplicates.
                                List<RoomStat> l = myTELREVEXHelper.TELREVEX.telrevexEVW.getRoomStatAllSQL(e.idEvent);
                                if (l != null && l.Count > 0)
                                {
                                    AjouteDebug("traiteStats déjà là!!");
                                }
                                else
                                {
                                    // putArgument is called on the event before its times and
                                    // author fields are read.
                                    e.putArgument();
                                    DateTime d1 = new DateTime(e.startTime.Year, e.startTime.Month, e.startTime.Day);
                                    DateTime d2 = new DateTime(e.endTime.Year, e.endTime.Month, e.endTime.Day);
                                    // An event ending exactly at midnight is counted as ending on
                                    // the previous day, with hfin 0 read as 1440. For example, 22:00
                                    // to 00:00 the next day gives hdeb 1320 and hfin 1440.
                                    if (d2 == e.endTime)
                                    {
                                        d2 = d2.AddDays(-1);
                                    }
                                    // Same-day event: one row from the start minute to the end
                                    // minute, so 09:30 to 11:00 gives hdeb 570 and hfin 660.
                                    if (d1 == d2)
                                    {
                                        RoomStat rs = new RoomStat();
                                        rs.roomID = r.id;
                                        rs.startDate = e.startTime;
                                        rs.endDate = e.endTime;
                                        rs.hdeb = e.startTime.Hour * 60 + e.startTime.Minute;
                                        rs.hfin = e.endTime.Hour * 60 + e.endTime.Minute;
                                        if (rs.hfin == 0) rs.hfin = 1440;
                                        rs.jour = (int)e.startTime.DayOfWeek;
                                        rs.jourM = e.startTime.Day;
                                        rs.title = e.name;
                                        rs.author = e.authorMail;
                                        // A non-empty realAuthor takes precedence over the author
                                        // mail address; every row below uses the same rule.
                                        if (e.realAuthor != "") rs.author = e.realAuthor;
                                        rs.authorId = e.authorId;
                                        rs.batId = bat.id; rs.solId = t.idBElt;
                                        rs.eventId = e.idEvent;
                                        AjouteDebug("traiteStats ajoute "+rs.jour+" startTime=" + e.startTime.ToShortDateString());
                                        lr.Add(rs);
                                    }
                                    else
                                    {
                                        // Event spanning several dates: the first row runs from
                                        // the start minute to 1440, and its endDate is the
                                        // following midnight.
                                        RoomStat rs = new RoomStat();
                                        rs.roomID = r.id;
                                        rs.startDate = e.startTime;
                                        DateTime d11 = new DateTime(e.startTime.Year, e.startTime.Month, e.startTime.Day);
                                        d11 = d11.AddDays(1);
                                        rs.endDate = d11; // on fait le premier jour on si arrête en fin de journée.
                                        rs.hdeb = e.startTime.Hour * 60 + e.startTime.Minute;
                                        rs.hfin = 1440;
                                        rs.jour = (int)e.startTime.DayOfWeek;
                                        rs.jourM = e.startTime.Day;
                                        rs.title = e.name;
                                        rs.author = e.authorMail;
                                        if (e.realAuthor != "") rs.author = e.realAuthor;
                                        rs.authorId = e.authorId;
                                        rs.batId = bat.id; rs.solId = t.idBElt;
                                        rs.eventId = e.idEvent;
                                        lr.Add(rs);
                                        AjouteDebug("traiteStats ajoute1 " + rs.jour + " startTime=" + e.startTime.ToShortDateString());
                                        // ts counts the date changes between the first and the
                                        // last day. Monday 22:00 to Thursday 02:00 gives 3, so
                                        // rows are Monday 1320–1440, full rows for Tuesday and
                                        // Wednesday, and Thursday 0–120.
                                        TimeSpan ts = d2.Subtract(d1);
                                        if (ts.TotalDays > 1)
                                        {
                                            // When ts is 1 this loop adds nothing and only the
                                            // first and last rows exist; every middle row is a
                                            // full day from 0 to 1440.
                                            for (int it = 0; it < ts.TotalDays - 1; it++)
                                            {
                                                rs = new RoomStat();
                                                rs.roomID = r.id;
                                                rs.startDate = d11;
                                                rs.jour = (int)d11.DayOfWeek;
                                                // jourM keeps the start's day of month on the middle
                                                // rows, while jour follows the day being covered.
                                                rs.jourM = e.startTime.Day;
                                                rs.title = e.name;
                                                rs.author = e.authorMail;
                                                if (e.realAuthor != "") rs.author = e.realAuthor;
                                                rs.authorId = e.authorId;
                                                d11 = d11.AddDays(1);
                                                rs.endDate = d11; // une journée complète
                                                rs.hdeb = 0;
                                                rs.hfin = 1440;
                                                rs.batId = bat.id; rs.solId = t.idBElt;
                                                rs.eventId = e.idEvent;
                                                lr.Add(rs);
                                            }
                                        }
                                        // Last row: from midnight of d2 to the event end. Monday
                                        // 22:00 to Wednesday 00:00 has d2 moved back to Tuesday,
                                        // ts 1, and this row becomes Tuesday 0 to 1440.
                                        rs = new RoomStat();
                                        rs.roomID = r.id;
                                        d11 = d2;
                                        rs.startDate = d11;
                                        rs.endDate = e.endTime; // dernier jour en
                                        rs.hdeb = 0;
                                        rs.hfin = e.endTime.Hour * 60 + e.endTime.Minute;
                                        if (rs.hfin == 0) rs.hfin = 1440;
                                        // The weekday is taken from the start time plus ts days,
                                        // which lands on d2's date.
                                        d11 = e.startTime;
                                        d11 = d11.AddDays((int)ts.TotalDays);
                                        rs.jour = (int)d11.DayOfWeek;
                                        rs.jourM = e.startTime.Day;
                                        rs.title = e.name;
                                        rs.author = e.authorMail;
                                        if (e.realAuthor != "") rs.author = e.realAuthor;
                                        rs.authorId = e.authorId;
                                        rs.batId = bat.id; rs.solId = t.idBElt;
                                        rs.eventId = e.idEvent;
                                        lr.Add(rs);
                                    }
                                }
                            }
                        }
                        // All rows for the room are sent in one call, including when every event
                        // was skipped and the list is empty.
                        myTELREVEXHelper.TELREVEX.telrevexEVW.RoomStatsUpdateSQL(lr);
                    }
                }
            }
            catch (Exception e)
            {
                this.AjouteDebug("traiteStats Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Diagnostic pass: compares each room's stored minutes over a fixed period with the
        /// overall total for that period and only writes the results to the debug log.
        /// </summary>
        public void testeStats()
        {
            try
            {
                roomStatsDemand rsd = new roomStatsDemand();
                rsd.dtStart = new DateTime(2017, 6, 1);
                rsd.dtEnd = new DateTime(2018, 5, 1);
                // tj is the total-minutes figure for the whole period with no room set, used as
                // the denominator in each log line.
                int tj = myTELREVEXHelper.TELREVEX.getRoomStatsTotalMinutes(rsd);
                for (int i = 0; i < this.p.TELREVEXBookingElts.Count; i++)
                {
                    TELREVEXBookingElt t = this.p.TELREVEXBookingElts[i];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (int j = 0; j < t.Batiments.Count; j++)
                            {
                                Batiment bat = t.Batiments[j];
                                if (bat.Rooms != null && bat.Rooms.Count > 0)
                                {
                                    for (int k = 0; k < bat.Rooms.Count; k++)
                                    {
                                        rsd = new roomStatsDemand();
                                        rsd.idRoom = bat.Rooms[k].id;
                                        rsd.dtStart = new DateTime(2017, 6, 1);
                                        rsd.dtEnd = new DateTime(2018, 5, 1);
                                        // The room's stored statistics rows are fetched first and
                                        // placed in the demand that makeRoomStats then evaluates.
                                        rsd.rsl = myTELREVEXHelper.TELREVEX.telrevexEVW.getRoomStatSQL(rsd.idRoom, rsd.dtStart, rsd.dtEnd);
                                        roomStatsResult rsr = myTELREVEXHelper.TELREVEX.makeRoomStats(rsd);
                                        // An empty error string means success; any other value is
                                        // logged instead of the minutes.
                                        if (rsr.error == "")
                                        {
                                            AjouteDebug("makeRoomStats for roomID=" + rsd.idRoom + " name=" + bat.Rooms[k].name + " res =" + rsr.totalMinutes + "/" + tj);
                                        }
                                        else
                                        {
                                            AjouteDebug("makeRoomStats error for roomID=" + rsd.idRoom + " name=" + bat.Rooms[k].name + " error=" + rsr.error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message != null) this.AjouteDebug("chercheEvenementsMain exception error:" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testeStats Exception: " + e.Message);
            }
        }
        /// <summary>
        /// Returns true when at least one building task still has the IS_RUNNING state; with no
        /// tasks it returns false. taskStates is indexed in step with tasks.
        /// </summary>
        public bool testeTasks()
        {
            bool done = false;
            if (tasks != null && tasks.Count > 0)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (taskStates[i] == (int)BOOKINGSYSTEMTASK.IS_RUNNING) done = true;
                }

            }
            return done;
        }
        /// <summary>
        /// Stops, in this order, the Google synchronisation task, the poll loop and the building
        /// tasks; each stage has its own try block, so a failure in one still lets the next stage
        /// run.
        /// </summary>
        public void arreteTasks()
        {
            try
            {
                // The stop request is written as 0 into the state field, and the running task must
                // change it for the wait to end.
                if (this.googleSynchroTaskState == (int)BOOKINGSYSTEMTASK.IS_RUNNING)
                {
                    this.AjouteDebug("arrete googleSynchroTask");
                    this.googleSynchroTaskState = 0;
                    // This wait has no time limit; gereCapteurTask, for example, leaves it by
                    // writing IS_FINISHED after its loop.
                    while (this.googleSynchroTaskState == 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    this.AjouteDebug("googleSynchroTask arrêté");
                    // Task.Dispose throws if the task has not completed, which would land in the
                    // catch below and skip the reset lines.
                    this.googleSynchroTask.Dispose();
                    this.googleSynchroTask = null;
                    this.googleSynchroTaskState = 0;

                }
            }
            catch (Exception e)
            {
                if (e.Message != null) this.AjouteDebug("arretegoogleSynchroTask exception error:" + e.Message);
            }

            try
            {
                // Same handshake as above: 0 makes gereCapteurTask leave its while loop, and its
                // final IS_FINISHED write releases this wait.
                if (this.capteurTaskState == (int)BOOKINGSYSTEMTASK.IS_RUNNING) // capteurtask
                {
                    this.AjouteDebug("arrete CapteurTask");
                    this.capteurTaskState = 0;
                    while (this.capteurTaskState == 0)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    this.AjouteDebug("CapteurTask arrêté");
                    this.capteurTask.Dispose();
                    this.capteurTask = null;
                    this.capteurTaskState = 0;

                }
            }
            catch (Exception e)
            {
                if (e.Message != null) this.AjouteDebug("arreteCapteurTask exception error:" + e.Message);
            }

            if (tasks != null && tasks.Count > 0)
            {
                try
                {
                    // With no building task still running the method returns here, and the tasks
                    // are neither disposed nor marked stopped.
                    if (!testeTasks()) return;
                    int tasksToStop = 0;
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        // -1 is the stop request for a building task; only tasks currently running
                        // receive it, and tasksToStop counts them for the log.
                        if (taskStates[i] == (int)BOOKINGSYSTEMTASK.IS_RUNNING)
                        {
                            taskStates[i] = -1;
                            tasksToStop++;
                        }
                    }
                    this.AjouteDebug("arreteTasks number to stop:" + tasksToStop);
                    // Polls up to 50 times at 200 ms, about ten seconds, and stops early once no
                    // slot still holds -1.
                    for (int ii = 0; ii < 50; ii++)
                    {
                        bool dernier = false;
                        int tasksStopped = 0;
                        for (int i = 0; i < tasks.Count; i++)
                        {
                            if (taskStates[i] == -1)
                            {
                                dernier = true;
                                tasksStopped++;
                            }
                        }
                        if (!dernier)
                        {
                            break;
                        }
                        this.AjouteDebug("arreteTasks stoping " + tasksStopped + "/" + tasksToStop);
                        System.Threading.Thread.Sleep(200);
                    }
                    AjouteDebug("arreteTasks1");
                    // Each task is disposed and marked IS_STOPPED whether or not it acknowledged;
                    // a dispose that throws on an unfinished task ends this loop through the
                    // catch.
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        tasks[i].Dispose();
                        tasks[i] = null;
                        taskStates[i] = (int)BOOKINGSYSTEMTASK.IS_STOPPED;
                    }
                    AjouteDebug("arreteTasks2");
                }
                catch (Exception e)
                {
                    if (e.Message != null) this.AjouteDebug("startCapteurTask exception1 error:" + e.Message);
                }
            }
        }
        /// <summary>
        /// Records that an appointment was confirmed, in a per-room XML file; returns a French
        /// notice when it was already confirmed and "OK" in every other case, including after a
        /// logged exception.
        /// </summary>
        public string ajouteConfirmation(int roomID, string appointmentID,string mediasDir)
        {
            try
            {
                // The file name is the room id followed by _confirmed.xml under the media
                // directory, so room 12 uses misc\booking\12_confirmed.xml.
                string file = mediasDir + @"\misc\booking\" + roomID + "_confirmed.xml";
                AjouteDebug("ajouteConfirmation roomID=" + roomID + " appointmentID=" + appointmentID + " file=" + file);
                TELREVEXBookingConfirmations c = new TELREVEXBookingConfirmations();
                bool b = true;
                c = c.load(file);
                // A missing or unreadable file starts a new, empty confirmation list.
                if (c == null) c = new TELREVEXBookingConfirmations();
                if (c.Elts != null && c.Elts.Count > 0)
                {
                    for (int i = 0; i < c.Elts.Count; i++)
                    {
                        // Only the first entry with a matching appointment id is considered.
                        if (c.Elts[i].id == appointmentID)
                        {
                            // An already-confirmed entry returns at once, without updating the
                            // date or rewriting the file.
                            if (c.Elts[i].confirmed)
                            {
                                AjouteDebug("ajouteConfirmation confirmation déjà existante");
                                return "confirmation déjà existante";
                            }
                            else
                            {
                                // An existing unconfirmed entry is flagged and dated in place; b
                                // is cleared so no duplicate entry is appended.
                                c.Elts[i].confirmed = true;
                                c.Elts[i].dt = DateTime.Now;
                                b = false;
                                break;
                            }

                        }
                    }
                }
                if (b)
                {
                    TELREVEXBookingConfirmation cc = new TELREVEXBookingConfirmation();
                    cc.id = appointmentID;
                    cc.confirmed = true;
                    cc.dt= DateTime.Now;
                    c.Elts.Add(cc);
                }
                // The file is rewritten for both a new entry and an updated one.
                c.write(file);
            }
            catch (Exception e)
            {
                AjouteDebug("ajouteConfirmation Exception: " + e.Message);
            }
            return "OK";
        }
        /// <summary>
        /// Finds the element, building and room matching the three ids and returns them through the
        /// ref parameters. t and bat can be assigned even when the result is false, because they
        /// are set before the room search succeeds.
        /// </summary>
        public bool getTELREVEXBookingElt(int idBElt, int idBat, int idRoom, ref TELREVEXBookingElt t, ref Batiment bat, ref Room r)
        {
            // The search keeps going after a matching element whose buildings hold no matching
            // room, so a later element with the same idBElt is also searched.
            for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
            {
                if (p.TELREVEXBookingElts[i].idBElt == idBElt)
                {
                    t = p.TELREVEXBookingElts[i];
                    if (t.Batiments != null && t.Batiments.Count > 0)
                    {
                        for (int j = 0; j < t.Batiments.Count; j++)
                        {
                            if (t.Batiments[j].id == idBat)
                            {
                                bat = t.Batiments[j];
                                if (bat.Rooms != null && bat.Rooms.Count > 0)
                                {
                                    for (int ii = 0; ii < bat.Rooms.Count; ii++)
                                    {
                                        if (bat.Rooms[ii].id == idRoom)
                                        {
                                            r = bat.Rooms[ii];
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Resolves the incident's element, building and room, builds a French alert text from the
        /// category and gathers recipients; ids that cannot be resolved are only logged.
        /// </summary>
        public void gereMailRessource(ressourceMess rm)
        {
            // chercher la salle associée au device
            TELREVEXBookingElt t = null;
            Batiment bat = null;
            Room r = null;
            if (!getTELREVEXBookingElt(rm.idBElt, rm.idBat, rm.idRoom, ref t, ref bat, ref r))
            {
                AjouteDebug("cannot getTELREVEXBookingElt!!");
            }
            else
            {
                rm.t = t;
                rm.bat = bat;
                rm.r = r;
                string messages = "Salle "+ rm.r.name+"\r\n";
                messages += "Batiment " + rm.bat.name + "\r\n";
                messages += "Config "+rm.t.filename+ "\r\n";
                messages += "\r\n";
                // Categories 1 to 3 are projector incidents and 4 to 6 are heating incidents; any
                // other value leaves only the room, building and configuration header.
                switch (rm.categorie)
                {
                    case 1:
                        messages += "Incident vidéoprojecteur\r\n";
                        messages += "nom du device: " + rm.Name + "\r\n";
                        messages += "message: panne totale\r\n";
                        break;
                    case 2:
                        messages += "Incident vidéoprojecteur\r\n";
                        messages += "nom du device: " + rm.Name + "\r\n";
                        messages += "message: mauvaise luminosité\r\n";
                        break;
                    case 3:
                        messages += "Incident vidéoprojecteur\r\n";
                        messages += "nom du device: " + rm.Name + "\r\n";
                        messages += "message utilisateur: " + rm.Param1 + "\r\n";
                        break;
                    // Only category 4 fills typeIncident and info on the message object.
                    case 4:
                        messages += "Incident Chauffage\r\n";
                        messages += "message: pièce trop chaude\r\n";
                        rm.typeIncident = "Chauffage";
                        rm.info = rm.Name + ": pièce trop chaude";
                        break;
                    case 5:
                        messages += "Incident Chauffage\r\n";
                        messages += "message: pièce trop froide\r\n";
                        break;
                    case 6:
                        messages += "Incident Chauffage\r\n";
                        messages += "message utilisateur: " + rm.Param1 + "\r\n";
                        break;
                }
                AjouteDebug("gereMailRessource mess=" + messages);
                List<String> l = new List<string>();
                // Entries 3 and 4 of bufSX2 are added as recipients only when non-empty; the fixed
                // alerts address is always added.
                if (myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[3] != "")
                {
                    l.Add(myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[3]);
                }
                if (myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[4] != "")
                {
                    l.Add(myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[4]);
                }
                l.Add("alerts@mail.example");
            }
        }
        /// <summary>
        /// Parses a '¤'-separated command string and runs the matching action; only command 4 is
        /// handled, and parse errors are logged by the outer catch.
        /// </summary>
        public void traiteMessageFile(string mes)
        {
            try
            {
                this.AjouteDebug("traiteMessageFile must com=" + mes);
                string coms = "";
                // This local p hides the class field p used by the other methods; here it holds
                // whatever follows the sixth field.
                string p = "";
                string vars1 = "";
                string vars2 = "";
                string vars3 = "";
                string vars4 = "";
                string vars5 = "";
                // Fields are split in order into coms, vars1 to vars5, then p, which keeps the
                // rest including any further '¤'. For example "4¤12,3,7¤1¤VP1¤¤" gives coms "4",
                // vars1 "12,3,7", vars2 "1", vars3 "VP1", and empty vars4, vars5 and p. Without
                // any separator every field stays empty.
                int index = mes.IndexOf('¤');
                if (index != -1)
                {
                    coms = mes.Substring(0, index);
                    mes = mes.Substring(index + 1);
                    index = mes.IndexOf('¤');
                    if (index != -1)
                    {
                        vars1 = mes.Substring(0, index);
                        mes = mes.Substring(index + 1);
                        index = mes.IndexOf('¤');
                        if (index != -1)
                        {
                            vars2 = mes.Substring(0, index);
                            mes = mes.Substring(index + 1);
                            index = mes.IndexOf('¤');
                            if (index != -1)
                            {
                                vars3 = mes.Substring(0, index);
                                mes = mes.Substring(index + 1);
                                index = mes.IndexOf('¤');
                                if (index != -1)
                                {
                                    vars4 = mes.Substring(0, index);
                                    mes = mes.Substring(index + 1);
                                    index = mes.IndexOf('¤');
                                    if (index != -1)
                                    {
                                        vars5 = mes.Substring(0, index);
                                        p = mes.Substring(index + 1);
                                    }
                                    else
                                    {
                                        vars5 = mes;
                                    }
                                }
                                else
                                {
                                    vars4 = mes;
                                }
                            }
                            else
                            {
                                vars3 = mes;
                            }
                        }
                        else
                        {
                            vars2 = mes;
                        }
                    }
                    else
                    {
                        vars1 = mes;
                    }
                }
                AjouteDebug("!!!! actionCommand coms: " + coms);
                AjouteDebug("!!!! actionCommand vars1: " + vars1);
                AjouteDebug("!!!! actionCommand vars2: " + vars2);
                AjouteDebug("!!!! actionCommand vars3: " + vars3);
                AjouteDebug("!!!! actionCommand vars4: " + vars4);
                AjouteDebug("!!!! actionCommand vars5: " + vars5);
                AjouteDebug("!!!! actionCommand vars5: " + p);

                // An empty or non-numeric command makes int.Parse throw, which is ignored, so
                // command stays 0 and no case matches.
                int command = 0;
                try
                {
                    command = int.Parse(coms);
                }
                catch
                {
                }

                switch (command)
                {
                    case 4:
                        ressourceMess rm = new ressourceMess();
                        // vars1 carries three comma-separated ids in the order room, building,
                        // element; with fewer than two commas nothing is recorded.
                        index = vars1.IndexOf(',');
                        if (index != -1)
                        {
                            this.AjouteDebug("actionCommand4 P3");
                            string vars;
                            vars = vars1.Substring(0, index);
                            // A non-numeric id makes int.Parse throw, so the outer catch logs the
                            // error and neither the insert nor the mail step runs.
                            rm.idRoom = int.Parse(vars);
                            vars1 = vars1.Substring(index + 1);
                            index = vars1.IndexOf(',');
                            if (index != -1)
                            {
                                this.AjouteDebug("actionCommand4 P4");
                                vars = vars1.Substring(0, index);
                                rm.idBat = int.Parse(vars);
                                vars1 = vars1.Substring(index + 1);
                                rm.idBElt = int.Parse(vars1);
                                // vars2 is the incident category read by gereMailRessource, and
                                // vars3 the device name shown in the alert text.
                                rm.categorie = int.Parse(vars2);
                                rm.Name = vars3;
                                rm.Param1 = vars4;
                                rm.Param2 = vars5;
                                rm.Param3 = p;

                                // The incident is stored before the ids are resolved, so it is
                                // recorded even when gereMailRessource cannot find the room.
                                myTELREVEXHelper.TELREVEX.telrevexEVW.ressourceMessInsertSQL(rm);
                                gereMailRessource(rm);

                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                this.AjouteDebug("traiteMessages Exception: " + e.Message);
            }
        }
    }
}
