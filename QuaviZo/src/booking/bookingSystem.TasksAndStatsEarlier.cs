/*
 * Runs the booking module's background work: a polling loop, worker-task start and stop, daily
 * room-usage statistics, confirmations and incident messages. gereCapteurTask polls every 100 ms.
 * It calls the message, error, notification and file handlers every 21 passes and
 * testSynchroBooking about every five minutes. testSynchroBooking checks each synchronisation
 * element and mails a conflict report. Worker tasks are coordinated through integer state flags:
 * capteurTaskState, googleSynchroTaskState and the taskStates list parallel to tasks. arreteTasks
 * uses those flags to ask each loop to stop and waits for it. startStats and faitStats walk every
 * room day by day, and traiteStats turns each event into one stored statistic row per calendar day
 * it covers.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using helper2;
using QuaviZo.Helper;
using QuaviZo.sources;
using TELREVEXBooking;
using Google.Apis.Http;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlServerCe;
using Google.Apis.Services;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Requests;
using System.Net.Http;
using Microsoft.Identity.Client;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Checks every synchronisation element in bs and may mail one combined report. bs and its
        /// error list are loaded on the first successful call and kept for later calls. Exceptions
        /// are logged and the method always returns an empty string.
        /// </summary>
        public async Task<string> testSynchroBooking()
        {
            try
            {
                // All loading is inside this block, so canSendMail is decided only once, when bs
                // is first loaded. Later calls skip straight to checking the elements.
                if (bs == null)     // charge en mémoire une fois pour toutes
                {
                    String filename = myTELREVEXHelper.TELREVEX.BraraLinDir+ @"\prive\synchroBooking.xml";
                    // With no configuration file, bs stays null, so the next call tries loading
                    // again.
                    if (!File.Exists(filename)) return "";

                    bs = new TELREVEXBookingSynchro();
                    bs = bs.load(filename);
                    // A failed load still leaves an empty object, so bs is no longer null and
                    // loading is not retried on later calls.
                    if (bs == null)
                    {
                        AjouteDebug("testSynchroBooking error while loading " + filename);
                        bs = new TELREVEXBookingSynchro();
                    }

                    // The error list is reset before reading its file, so a missing or unreadable
                    // file still leaves a usable empty list.
                    bs.tse = new TELREVEXBookingSynchroErrors();

                    String esm = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + @"\prive\dotnet\TELREVEXBooking\errorsSynchroMess.xml";
                    if (File.Exists(esm)) {
                        AjouteDebug("testSynchroBooking esm loaded");
                        bs.tse = bs.tse.load(esm);
                    }
                    if (bs.tse ==null)
                        bs.tse = new TELREVEXBookingSynchroErrors();
                    bs.tse.canSendMail = false;
                    AjouteDebug("testSynchroBooking bs.tse.lastSent=" + bs.tse.lastSent.ToShortDateString());
                    bs.tse.modifs = false;
                    DateTime dt = DateTime.Now;
                    // Example of when the mail window opens: lastSent at 18:00 yesterday and now
                    // 06:30 gives 12.5 hours, a different day of year and hour 6, so doit is true.
                    // At 07:00 the same morning doit is false until a full 24 hours have passed.
                    TimeSpan t = dt.Subtract(bs.tse.lastSent);
                    bool doit = false;
                    if (t.TotalDays >= 1)
                    {
                        AjouteDebug("testSynchroBooking bs.tse.lastSent P1");
                        doit = true;
                    }
                    else
                    {
                        if (dt.DayOfYear != bs.tse.lastSent.DayOfYear)  // jour est différent 
                        {
                            AjouteDebug("testSynchroBooking bs.tse.lastSent P2");
                            if (dt.Hour == 6)    // et il est six heures 
                                doit = true;
                        }
                    }

                    if (doit)
                    { 
                        bs.tse.canSendMail = true;
                    }
                }

                // Every step from here to the end of the block runs only when there are elements
                // to check. That includes clearing canSendMail at the bottom.
                if (bs != null && bs.BElts != null && bs.BElts.Count > 0)
                {
                    String actionsLog = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + @"\prive\dotnet\TELREVEXBooking\actionsLog.xml";
                    // The action log is optional. When its file is missing or fails to load, null
                    // is passed on to testSynchroBookingElt.
                    TELREVEXActionLog telrevexActionLog = null;
                    if (File.Exists(actionsLog))
                    {
                        telrevexActionLog = new TELREVEXActionLog();
                        telrevexActionLog = telrevexActionLog.load(actionsLog);
                        if (telrevexActionLog!=null)
                            AjouteDebug("testSynchroBooking actionsLog loaded count=" + telrevexActionLog.BElts.Count);
                    }

                    String messageForMail="";
                    bool modifs = false;

                    String root = myTELREVEXHelper.TELREVEX.BraraLinDir + @"\misc\booking\";
                    // on va chercher les passerelles à regarder 
                    for (int i = 0; i < bs.BElts.Count; i++)
                    {
                        // Each element is checked in order. Its messageForMail is read right after
                        // the call, so the report follows element order, with a <br /> after each
                        // non-empty message.
                        if (await testSynchroBookingElt(bs, bs.BElts[i],root, telrevexActionLog)) { modifs = true; }
                        if (bs.BElts[i].messageForMail !="")
                        { 
                            messageForMail+=bs.BElts[i].messageForMail;
                            messageForMail += "<br />";
                        }
                    }
                    if (modifs)
                    {
                        AjouteDebug("testSynchroBooking writing");
                        // Results go to a separate file from the one loaded at start, so the
                        // loaded configuration file itself is never overwritten here.
                        string filename = myTELREVEXHelper.TELREVEX.BraraLinDir + @"\prive\synchroBookingRes.xml";
                        bs.write(filename);
                    }

                    String esm = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + @"\prive\dotnet\TELREVEXBooking\errorsSynchroMess.xml";
                    if (bs.tse != null && bs.tse.modifs)
                    {
                        bs.tse.modifs = false;

                        // Sorting happens only with two or more entries, which avoids a needless
                        // sort on a list of one.
                        if (bs.tse.BElts!=null && bs.tse.BElts.Count > 1)
                        {
                            bs.tse.BElts.Sort();
                        }
                        // lastSent is stamped whenever the error list changed and is written. This
                        // happens whether or not a mail is later sent, and it feeds the one-day
                        // test on the next load.
                        bs.tse.lastSent = DateTime.Now;
                        bs.tse.write(esm);
                        // Only entries flagged newItem are added to the report, so errors already
                        // present in the stored list are not repeated.
                        for (int i = 0; i < bs.tse.BElts.Count; i++)
                        {
                            if (bs.tse.BElts[i].newItem)
                            {
                                messageForMail += bs.tse.BElts[i].messageForMail;
                                messageForMail += "<br />";
                            }
                        }
                    }

                    if (messageForMail!="")
                    {
                        List<String> l = new List<string>();
                        // A ';' in mailForReport splits it into several recipients. Splitting a
                        // string that contains ';' always yields at least two parts, so the Count
                        // check passes. Without ';', the whole value is one recipient.
                        if (bs.mailForReport.Contains(';'))
                        {
                            List<string> vals = bs.mailForReport.Split(';').AsEnumerable().ToList();
                            if (vals!=null && vals.Count>1)
                            {
                                for (int ii = 0; ii < vals.Count; ii++)
                                {
                                    l.Add(vals[ii]);
                                }
                            }
                        }
                        else
                            l.Add(bs.mailForReport);

                        // The greeting is prepended only after every element and error message has
                        // been gathered. The body uses <br /> line breaks.
                        messageForMail = "Bonjour,<br />Liste des événements en conflit<br />"+messageForMail;
                        
                        l.Add("reports@notify.example");

                        mySendMail(l, "Conflit de réservation de salles pour "+helper.QuaviZoName, messageForMail, "", true, 0);
                    }
                    // Clearing the flag after the first pass with elements means later passes of
                    // this loaded instance no longer permit mail.
                    bs.tse.canSendMail = false;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testSynchroBooking catch error: " + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Runs the polling loop until capteurTaskState is moved off 1. On leaving it sets the
        /// state to 2, which arreteTasks waits for. An exception also ends the loop and still
        /// reaches the state-2 assignment.
        /// </summary>
        public async Task<string> gereCapteurTask()
        {
            try
            {
                AjouteDebug("gereCapteurTask");
                DateTime lastSynchro = DateTime.Now;
                // Starting three minutes in the past means the first synchronisation check runs
                // about two minutes after start, rather than five.
                lastSynchro = lastSynchro.AddMinutes(-3);
                capteurTaskState = 1;
                int fois = 0;
                while (capteurTaskState==1)
                {
                    fois++;
                    // fois runs from 1 to 21 before this fires, so the handlers run about every 21
                    // passes of roughly 100 ms each, plus the time the handlers themselves take.
                    if (fois>20)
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
                    // After the first run, the check runs once at least five minutes have passed
                    // since the previous one started. The synchronisation is awaited, so a slow
                    // run delays the next poll.
                    if (ts.TotalMinutes > 5)
                    {
                        lastSynchro = dt;
                        await testSynchroBooking();
                    }
                    // Thread.Sleep blocks the thread between passes. The state flag is therefore
                    // read at most about ten times a second, and arreteTasks sees the change with
                    // that delay.
                    Thread.Sleep(100);
                }
                AjouteDebug("gereCapteurTask quit");
            }
            catch (Exception e)
            {
                AjouteDebug("gereCapteurTask Exception: " + e.Message);
            }
            capteurTaskState = 2;
            return "";
        }

        /// <summary>
        /// Starts one task per building of every element in p.TELREVEXBookingElts, in order. Each
        /// task gets a slot in taskStates at the same index as in tasks. A failure on one element
        /// is logged and the loop goes on to the next element.
        /// </summary>
        public void startTask()
        {
            try
            {
                // Both lists are replaced, so a second call drops references to tasks from an
                // earlier call.
                tasks = new List<Task>();
                taskStates = new List<int>();
                int numTask = 0;

                if (p!=null && p.TELREVEXBookingElts!=null && p.TELREVEXBookingElts.Count>0)
                {
                    for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                    {
                        TELREVEXBookingElt t = p.TELREVEXBookingElts[i];
                        try
                        { 
                            if (t.Batiments !=null && t.Batiments.Count >0)
                            {
                                for (int j = 0; j < t.Batiments.Count; j++)
                                {
                                    AjouteDebug("!!!startTask " + p.TELREVEXBookingElts[i].filename + " bat=" + j);
                                    taskStates.Add(0);
                                    // The lambda captures i, j and numTask themselves rather than
                                    // copies. The wait below keeps them from changing until the
                                    // new task's taskStates entry has left 0.
                                    Task task = Task.Factory.StartNew(() => chercheEvenementsBatiment(i,j, numTask));
                                    tasks.Add(task);
                                    AjouteDebug("!!!startTask after add "+j);
                                    // numTask is advanced only after this wait. So the index the
                                    // task was given always matches the entry added just above,
                                    // and buildings start one after another.
                                    while (taskStates[numTask]==0)
                                    {
                                        Thread.Sleep(100);
                                    }
                                    numTask++;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message!=null) AjouteDebug("chercheEvenementsMain exception error:" + e.Message);
                        }
                    }
                }
                else
                { 
                    AjouteDebug("startTask: no task to start!");
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("startTask exception error:" + e.Message);
            }
        }

        /// <summary>
        /// Writes usage statistics for one room from the events already in r.tvtr. Each event
        /// becomes one RoomStat per calendar day it covers, with hdeb and hfin in minutes from
        /// midnight (0 to 1440). The rows are then saved in one RoomStatsUpdateSQL call. lastDate
        /// is not read.
        /// </summary>
        public void traiteStats(TELREVEXBookingElt t, Batiment bat, Room r, DateTime lastDate)
        {
            try
            {
                if (r!=null)
                {
                    if (r.tvtr != null && r.tvtr.Count > 0)
                    {
                        List<QuaviZo.sources.RoomStat> s = new List<QuaviZo.sources.RoomStat>();
                        for (int j = 0; j < r.tvtr.Count; j++)
                        {
                            QuaviZo.sources.TELREVEXRoomEvent te = r.tvtr[j];
                            // Zero-length events are skipped, so they produce no rows.
                            if (te.startTime!=te.endTime)
                            {
                                // An event that already has stored rows is skipped entirely.
                                // Re-running the same day therefore adds no duplicates.
                                List<QuaviZo.sources.RoomStat> sr = myTELREVEXHelper.TELREVEX.telrevexEVW.getRoomStatAllSQL(te.idEvent);
                                if (sr!=null && sr.Count>0)
                                {
                                    AjouteDebug("traiteStats déjà là!!");
                                }
                                else
                                {
                                    te.putArgument();
                                    // dts and dte keep only the date parts. They decide whether
                                    // the event fits in one day or must be split.
                                    DateTime dts = new DateTime(te.startTime.Year, te.startTime.Month, te.startTime.Day);
                                    DateTime dte = new DateTime(te.endTime.Year, te.endTime.Month, te.endTime.Day);
                                    // An event ending exactly at midnight is counted as ending on
                                    // the previous day, so 09:00 Monday to 00:00 Tuesday gives one stat with
                                    // hdeb 540 and hfin 1440, not a zero-length second piece.
                                    if (dte == te.endTime)
                                        dte = dte.AddDays(-1);

                                    // Single-day case. Example: 09:15 to 11:00 gives hdeb 555 and
                                    // hfin 660. An end at midnight turns hfin 0 into 1440, so the
                                    // span stays positive.
                                    if (dts == dte)
                                    {
                                        QuaviZo.sources.RoomStat sta = new QuaviZo.sources.RoomStat();
                                        sta.roomID = r.id;
                                        sta.startDate = te.startTime;
                                        sta.endDate = te.endTime;
                                        sta.hdeb = te.startTime.Hour*60+te.startTime.Minute;
                                        sta.hfin = te.endTime.Hour * 60 + te.endTime.Minute;
                                        if (sta.hfin == 0)
                                            sta.hfin = 1440;
                                        sta.jour = (int)te.startTime.DayOfWeek;
                                        sta.jourM = te.startTime.Day;
                                        sta.title = te.name;
                                        sta.author = te.authorMail;
                                        if (te.realAuthor!="")
                                            sta.author = te.realAuthor;
                                        sta.authorId = te.authorId;
                                        sta.batId = bat.id;
                                        sta.solId = t.idBElt;
                                        sta.eventId = te.idEvent;
                                        AjouteDebug("traiteStats ajoute " + sta.jour + " startTime=" + te.startTime.ToShortDateString());
                                        s.Add(sta);
                                    }
                                    else
                                    {
                                        // First piece of a multi-day event: it runs from the real
                                        // start to the next midnight, so hfin is always 1440.
                                        DateTime dttm;
                                        QuaviZo.sources.RoomStat sta = new QuaviZo.sources.RoomStat();
                                        sta.roomID = r.id;
                                        sta.startDate = te.startTime;
                                        
                                        dttm = new DateTime(te.startTime.Year, te.startTime.Month, te.startTime.Day);
                                        dttm = dttm.AddDays(1);
                                        sta.endDate = dttm;

                                        sta.hdeb = te.startTime.Hour * 60 + te.startTime.Minute;
                                        sta.hfin = 1440;
                                        sta.jour = (int)te.startTime.DayOfWeek;
                                        sta.jourM = te.startTime.Day;
                                        sta.title = te.name;
                                        sta.author = te.authorMail;
                                        if (te.realAuthor != "")
                                            sta.author = te.realAuthor;
                                        sta.authorId = te.authorId;
                                        sta.batId = bat.id;
                                        sta.solId = t.idBElt;
                                        sta.eventId = te.idEvent;
                                        s.Add(sta);
                                        AjouteDebug("traiteStats ajoute1 " + sta.jour + " startTime=" + te.startTime.ToShortDateString());

                                        // les jours complets entre le premier et le dernier jour
                                        TimeSpan tsd = dte.Subtract(dts);
                                        // Whole days lie between the first and last pieces only
                                        // when the dates are more than one day apart. Example:
                                        // Monday 22:00 to Wednesday 03:00 gives tsd of 2 days. The
                                        // loop runs once and adds Tuesday with hdeb 0 and hfin
                                        // 1440.
                                        if (tsd.TotalDays > 1)
                                        {
                                            for (int qq = 0; qq <tsd.TotalDays-1; qq++)
                                            {
                                                sta = new QuaviZo.sources.RoomStat();
                                                sta.roomID = r.id;
                                                sta.startDate = dttm;
                                                // jour is taken from dttm before it moves forward,
                                                // so each middle row carries its own weekday. jourM
                                                // stays the start day of the month.
                                                sta.jour = (int)dttm.DayOfWeek;
                                                sta.jourM = te.startTime.Day;
                                                sta.title = te.name;
                                                sta.author = te.authorMail;
                                                if (te.realAuthor != "")
                                                    sta.author = te.realAuthor;
                                                sta.authorId = te.authorId;
                                                dttm = dttm.AddDays(1);
                                                sta.endDate = dttm;

                                                sta.hdeb = 0;
                                                sta.hfin = 1440;
                                                sta.batId = bat.id;
                                                sta.solId = t.idBElt;
                                                sta.eventId = te.idEvent;

                                                s.Add(sta);
                                            }
                                        }

                                        // Last piece: it runs from midnight of dte to the real
                                        // end. In the example above it is Wednesday 00:00 to
                                        // 03:00, with hdeb 0 and hfin 180.
                                        sta = new QuaviZo.sources.RoomStat();
                                        sta.roomID = r.id;
                                        
                                        dttm = dte;

                                        sta.startDate = dttm;
                                        sta.endDate = te.endTime;
                                        sta.hdeb = 0;
                                        sta.hfin = te.endTime.Hour * 60 + te.endTime.Minute;
                                        // Reached when dte was moved back a day. Monday 22:00 to
                                        // Wednesday 00:00 has dte Tuesday and tsd of 1, so there
                                        // are no middle rows. The last piece covers all of Tuesday
                                        // with hfin 1440.
                                        if (sta.hfin == 0)
                                            sta.hfin = 1440;
                                        dttm = te.startTime;
                                        // The weekday of the last piece is the start shifted by
                                        // tsd whole days. In the examples that gives Wednesday and
                                        // Tuesday respectively.
                                        dttm = dttm.AddDays(tsd.TotalDays);
                                        sta.jour = (int)dttm.DayOfWeek;
                                        sta.jourM = te.startTime.Day;
                                        sta.title = te.name;
                                        sta.author = te.authorMail;
                                        if (te.realAuthor != "")
                                            sta.author = te.realAuthor;
                                        sta.authorId = te.authorId;
                                        sta.batId = bat.id;
                                        sta.solId = t.idBElt;
                                        sta.eventId = te.idEvent;
                                        s.Add(sta);
                                    }
                                }
                            }
                        }

                        // Reached for every room that has events, even when every event was
                        // skipped and s is empty.
                        myTELREVEXHelper.TELREVEX.telrevexEVW.RoomStatsUpdateSQL(s);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteStats Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Catches up each room's statistics one day at a time, up to but not including today.
        /// lastStat is advanced and saved for each room. An exception in one room is logged and the
        /// other rooms still run.
        /// </summary>
        public void faitStats(TELREVEXBookingElt t, Batiment bat)
        {
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (int i = 0; i < bat.Rooms.Count; i++)
                {
                    try
                    {
                        int val = 0;
                        DateTime dt = DateTime.Now;
                        // dt becomes midnight yesterday, the last day a room may be caught up to.
                        dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        dt = dt.AddDays(-1);

                        // The 1900-01-01 value marks a room with no statistics yet. The range is
                        // then 365 days ending yesterday, which leaves dt at today after the loop.
                        if (bat.Rooms[i].lastStat == new DateTime(1900, 1, 1))
                        {
                            val = 365;
                            dt = dt.AddDays(-val + 1);
                            AjouteDebug("faitStats no stsats for romm:" + bat.Rooms[i].name);
                        }
                        else
                        {
                            // Example: yesterday is the 10th and lastStat is the 7th. val is 3, so
                            // the 7th, 8th and 9th are processed and lastStat becomes the 10th. A
                            // lastStat of yesterday or later gives val 0 and nothing runs.
                            if (bat.Rooms[i].lastStat < dt)
                            {
                                val = (int)dt.Subtract(bat.Rooms[i].lastStat).TotalDays;
                                dt = bat.Rooms[i].lastStat;
                            }
                        }

                        if (val != 0)
                        {
                            AjouteDebug("faitStats doit faire stats pour room:" + bat.Rooms[i].name + " nbreJours=" + val);
                            for (int j = 0; j < val; j++)
                            {
                                // tvtr is cleared before each day's lookup, so traiteStats only
                                // sees events gathered for that one day.
                                bat.Rooms[i].tvtr = new List<QuaviZo.sources.TELREVEXRoomEvent>();
                                chercheStatsRoom(t, bat, bat.Rooms[i], dt, 1);

                                if (bat.Rooms[i].tvtr.Count > 0)
                                {
                                    AjouteDebug("faitStats for day " + dt.ToShortDateString() + " nbre=" + bat.Rooms[i].tvtr.Count);
                                    traiteStats(t, bat, bat.Rooms[i], dt);
                                }
                                dt = dt.AddDays(1);
                            }

                            // dt is the day after the last one processed, so the next call resumes
                            // there.
                            bat.Rooms[i].lastStat = dt;
                            myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateStatsSQL(bat.Rooms[i]);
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
        /// Runs faitStats for every building of every element. It sets p.maxEvents first. A failure
        /// in one element is logged and the next element is tried.
        /// </summary>
        public void startStats()
        {
            try
            {
                AjouteDebug("startStats count=" + p.TELREVEXBookingElts.Count);
                p.maxEvents = 1000;
                for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                {
                    TELREVEXBookingElt t = p.TELREVEXBookingElts[i];
                    try
                    {
                        if (t.Batiments !=null && t.Batiments.Count >0)
                        {
                            for (int j = 0; j < t.Batiments.Count; j++)
                            {
                                Batiment bat = t.Batiments[j];

                                faitStats(t,bat);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message!=null) AjouteDebug("startStats exception error:" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("startStats exception error:" + e.Message);
            }
            AjouteDebug("end startStats");

        }

        /// <summary>
        /// Statistics are built only from 20:00 to 05:59, since the test is hour below 6 or above
        /// 19.
        /// </summary>
        public void regardeSiDoitFaireStats(TELREVEXBookingElt t, Batiment bat)
        {
            DateTime dt = DateTime.Now;
            if (dt.Hour<6 || dt.Hour > 19)
            { 
               faitStats(t, bat);
            }
        }

        /// <summary>
        /// Reads the stored copy of the building by id. It returns true only when that copy's
        /// lastModified is later than the in-memory one. metArgument is called before the
        /// comparison, and a missing row gives false.
        /// </summary>
        public bool regardeSiDoitRechargerBat(TELREVEXBookingElt t, Batiment bat)
        {
            List<Batiment> lb = myTELREVEXHelper.TELREVEX.telrevexEVW.getBatimentSQL(bat.id, 1);
            if (lb !=null && lb.Count>0)
            {
                Batiment nbat = lb[0];
                nbat.metArgument();
                if (nbat.lastModified > bat.lastModified)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Logs, for each room, its used minutes over a fixed date range next to the total from
        /// getRoomStatsTotalMinutes for the same range. Nothing is stored.
        /// </summary>
        public void testeStats()
        {
            try
            {
                roomStatsDemand rsd = new roomStatsDemand();
                rsd.dtStart = new DateTime(2017, 6, 1);
                rsd.dtEnd = new DateTime(2018, 5, 1);

                int tot = myTELREVEXHelper.TELREVEX.getRoomStatsTotalMinutes(rsd);

                for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                {
                    TELREVEXBookingElt t = p.TELREVEXBookingElts[i];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (int j = 0; j < t.Batiments.Count; j++)
                            {
                                Batiment bat = t.Batiments[j];

                                if (bat.Rooms!=null && bat.Rooms.Count >0)
                                {
                                    for (int k = 0; k < bat.Rooms.Count; k++)
                                    {
                                        Room ro = bat.Rooms[k];
                                        rsd = new roomStatsDemand();

                                        rsd.idRoom = ro.id;

                                        rsd.dtStart = new DateTime(2017, 6, 1);
                                        rsd.dtEnd = new DateTime(2018, 5, 1);
                                        // Each room's rows for the range are loaded into rsl
                                        // before makeRoomStats is called with the demand.
                                        rsd.rsl = myTELREVEXHelper.TELREVEX.telrevexEVW.getRoomStatSQL(rsd.idRoom, rsd.dtStart, rsd.dtEnd);

                                        roomStatsResult rsr = myTELREVEXHelper.TELREVEX.makeRoomStats(rsd);
                                        if (rsr.error == "")
                                        {
                                            AjouteDebug("makeRoomStats for roomID=" + rsd.idRoom + " name=" + ro.name + " res =" + rsr.totalMinutes + "/" + tot);
                                        }
                                        else
                                        {
                                            AjouteDebug("makeRoomStats error for roomID=" + rsd.idRoom + " name=" + ro.name + " error=" + rsr.error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message != null) AjouteDebug("chercheEvenementsMain exception error:" + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testeStats Exception: " + e.Message);
            }
        }


        /// <summary>
        /// Returns true when at least one worker task's state is 1. Empty or null lists give false.
        /// </summary>
        public bool testeTasks()
        {
            bool marche = false;

            // on regarde si une des task est active 
            if (tasks != null && tasks.Count>0)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    if (taskStates[i] == 1)
                        marche = true;
                }
            }
            return marche;
        }

        /// <summary>
        /// Stops the synchronisation task, the polling task and the building tasks, in that order.
        /// Each stage has its own try block, so a failure in one does not skip the others.
        /// </summary>
        public void arreteTasks()
        {
            try
            {
                if (googleSynchroTaskState == 1)
                {
                    AjouteDebug("arrete googleSynchroTask");
                    // Setting the flag to 0 asks the task to stop. The wait ends when the task
                    // writes another value, which gereCapteurTask does by writing 2 on exit. The
                    // flag is reset to 0 afterwards.
                    googleSynchroTaskState = 0;
                    while (googleSynchroTaskState == 0)
                    {
                        Thread.Sleep(100);
                    }
                    AjouteDebug("googleSynchroTask arrêté");
                    googleSynchroTask.Dispose();
                    googleSynchroTask = null;
                    googleSynchroTaskState = 0;
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("arretegoogleSynchroTask exception error:" + e.Message);
            }
            
            try
            {
                if (capteurTaskState == 1)
                {
                    AjouteDebug("arrete CapteurTask");
                    capteurTaskState = 0;
                    while (capteurTaskState == 0)
                    {
                        Thread.Sleep(100);
                    }
                    AjouteDebug("CapteurTask arrêté");
                    capteurTask.Dispose();
                    capteurTask = null;
                    capteurTaskState = 0;
                }
            }
            catch (Exception e)
            {
                if (e.Message != null) AjouteDebug("arreteCapteurTask exception error:" + e.Message);
            }

            if (tasks != null && tasks.Count>0)
            {
                try
                {
                    // If no building task is in state 1, this returns before disposing anything,
                    // so the tasks and their states stay as they are.
                    if (!testeTasks()) return;

                    // demande l'arrêt des tasks actives
                    int numActive = 0;
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        if (taskStates[i] == 1)
                        {
                            // -1 is the stop request for building tasks. Only tasks in state 1 get
                            // it, and numActive counts them for the progress log.
                            taskStates[i] = -1;
                            numActive++;
                        }
                    }
                    AjouteDebug("arreteTasks number to stop:" + numActive);

                    // puis on attends pour voir si c'est résolu 
                    int fois = 0;

                    // The wait gives up after 50 rounds of 200 ms, about ten seconds. After that,
                    // every entry is disposed and reset whether or not it stopped.
                    while (fois < 50)
                    {
                        bool stillOn = false;
                        int numStop = 0;
                        for (int i = 0; i < tasks.Count; i++)
                        {
                            if (taskStates[i] == -1)
                            {
                                stillOn = true;
                                numStop++;
                            }
                        }
                        if (!stillOn)
                        {
                            break;
                        }
                        else
                        {
                            AjouteDebug("arreteTasks stoping " + numStop + "/" + numActive);
                        }
                        Thread.Sleep(200);
                        fois++;
                    }
                    AjouteDebug("arreteTasks1");
                    // et on marque comme arrêtée 
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        // Entries are set to null but kept in the lists, so tasks.Count is
                        // unchanged after a stop.
                        tasks[i].Dispose();
                        tasks[i] = null;
                        taskStates[i] = 0;
                    }
                    AjouteDebug("arreteTasks2");
                }
                catch (Exception e)
                {
                    if (e.Message != null) AjouteDebug("startCapteurTask exception1 error:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Records one confirmed appointment in the room's own file. The file name is built from
        /// mediasDir and roomID. It returns a French message when the appointment was already
        /// confirmed and "OK" otherwise, including after a logged exception.
        /// </summary>
        public String ajouteConfirmation(int roomID, String appointmentID, String mediasDir)
        {
            try
            {
                String fname = mediasDir + "\\misc\\booking\\"+roomID.ToString()+"_confirmed.xml";

                AjouteDebug("ajouteConfirmation roomID="+roomID+" appointmentID="+appointmentID+" file="+fname);
                TELREVEXBookingConfirmations lc = new TELREVEXBookingConfirmations();
                bool weNeedToAdd = true;
                // A file that is missing or fails to load starts a fresh empty list, so the first
                // confirmation creates the file.
                lc = lc.load(fname);
                if (lc == null)
                    lc = new TELREVEXBookingConfirmations();
                if (lc.Elts != null && lc.Elts.Count > 0)
                {
                    for (int i = 0; i < lc.Elts.Count; i++)
                    {
                        if (lc.Elts[i].id == appointmentID)
                        {
                            // An existing confirmed entry returns early without writing. An
                            // unconfirmed one is flipped in place and timestamped, and the search
                            // stops at the first id match.
                            if (lc.Elts[i].confirmed)
                            {
                                AjouteDebug("ajouteConfirmation confirmation déjà existante");
                                return "confirmation déjà existante";
                            }
                            else
                            {
                                lc.Elts[i].confirmed = true;
                                lc.Elts[i].dt = DateTime.Now;
                                weNeedToAdd = false;
                                break;
                            }
                        }
                    }
                }
                // Only an id not found at all adds a new entry, so each appointment id appears
                // once when the file is only changed here.
                if (weNeedToAdd)
                {
                    TELREVEXBookingConfirmation tc = new TELREVEXBookingConfirmation();
                    tc.id = appointmentID;
                    tc.confirmed = true;
                    tc.dt = DateTime.Now;
                    lc.Elts.Add(tc);
                }

                lc.write(fname);
            }
            catch (Exception e)
            {
                AjouteDebug("ajouteConfirmation Exception: " + e.Message);
            }
            return "OK";
        }

        /// <summary>
        /// Finds an element, a building and a room by id through nested searches. It returns true
        /// only when all three match. t and bat may already be set when it returns false after a
        /// partial match, and with repeated ids the first full match wins.
        /// </summary>
        public Boolean getTELREVEXBookingElt(int idBElt, int idBat, int idRoom, ref TELREVEXBookingElt t, ref Batiment bat, ref Room r)
        {
            for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
            {
                if (p.TELREVEXBookingElts[i].idBElt == idBElt)
                {
                    t = p.TELREVEXBookingElts[i];

                    if (t.Batiments!=null && t.Batiments.Count >0)
                    {
                        for (int j = 0; j < t.Batiments.Count; j++)
                        {
                            if (t.Batiments[j].id == idBat)
                            {
                                bat = t.Batiments[j];
                                if (bat.Rooms != null && bat.Rooms.Count > 0)
                                {
                                    for (int k = 0; k < bat.Rooms.Count; k++)
                                    {
                                        if (bat.Rooms[k].id == idRoom)
                                        {
                                            r = bat.Rooms[k];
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
        /// Resolves the ids of an incident, stores the found objects back on rm, and mails a
        /// plain-text description with \r\n line breaks. It returns without mailing when the lookup
        /// fails.
        /// </summary>
        public void gereMailRessource(ressourceMess rm)
        {
            TELREVEXBookingElt t = null;
            Batiment bat = null;
            Room r = null;
            
            if (!getTELREVEXBookingElt(rm.idBElt, rm.idBat,rm.idRoom, ref t,ref bat, ref r))
            {
                AjouteDebug("cannot getTELREVEXBookingElt!!");
                return;
            }

            rm.t = t;
            rm.bat = bat;
            rm.r = r;

            String message = "Salle " + r.name + "\r\n";
            message += "Batiment " + bat.name + "\r\n";
            message += "Config " + t.filename + "\r\n\r\n";

            // Categories 1 to 3 are projector incidents and 4 to 6 are heating incidents. Any
            // other value leaves only the room, building and config header. Only case 4 also fills
            // typeIncident and info.
            switch (rm.categorie)
            {
                case 1:
                    message += "Incident vidéoprojecteur\r\n";
                    message += "nom du device: " + rm.Name + "\r\n";
                    message += "message: panne totale\r\n";
                    break;
                case 2:
                    message += "Incident vidéoprojecteur\r\n";
                    message += "nom du device: " + rm.Name + "\r\n";
                    message += "message: mauvaise luminosité\r\n";
                    break;
                case 3:
                    message += "Incident vidéoprojecteur\r\n";
                    message += "nom du device: " + rm.Name + "\r\n";
                    message += "message utilisateur: " + rm.Param1 + "\r\n";
                    break;
                case 4:
                    message += "Incident Chauffage\r\n";
                    message += "message: pièce trop chaude\r\n";
                    rm.typeIncident = "Chauffage";
                    rm.info = rm.Name + ": pièce trop chaude";
                    break;
                case 5:
                    message += "Incident Chauffage\r\n";
                    message += "message: pièce trop froide\r\n";
                    break;
                case 6:
                    message += "Incident Chauffage\r\n";
                    message += "message utilisateur: " + rm.Param1 + "\r\n";
                    break;
            }
            
            AjouteDebug("gereMailRessource mess=" + message);

            List<String> l = new List<string>();
            // Entries 3 and 4 of bufSX2 are added as recipients only when not empty, and one fixed
            // address is always added.
            if (myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[3] != "")
            {
                l.Add(myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[3]);
            }
            if (myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[4] != "")
            {
                l.Add(myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX2[4]);
            }
            l.Add("reports@notify.example");

            mySendMail(l, "Message Cloud BraraLin", message, "", false, 0);
        }

        /// <summary>
        /// Parses one command line whose fields are separated by '¤', then acts on it. Only command
        /// 4 does anything here. Any parse failure inside command 4 is caught and logged by the
        /// outer handler.
        /// </summary>
        public void traiteMessageFile(String mes)
        {
            try
            {
                AjouteDebug("traiteMessageFile must com=" + mes);

                String vars = "";

                String commands = "";
                String vars1 = "";
                String vars2 = "";
                String vars3 = "";
                String vars4 = "";
                String vars5 = "";

                // Up to six fields are peeled off in turn: commands, then vars1 to vars5.
                // Everything after the sixth separator, including further '¤', goes into vars.
                // Example: "4¤12,3,7¤2¤proj1¤x" gives commands "4", vars1 "12,3,7", vars2 "2",
                // vars3 "proj1" and vars4 "x".
                int i = mes.IndexOf('¤');
                if (i != -1)
                {
                    commands = mes.Substring(0, i);
                    mes = mes.Substring(i + 1);

                    i = mes.IndexOf('¤');
                    if (i != -1)
                    {
                        vars1 = mes.Substring(0, i);
                        mes = mes.Substring(i + 1);

                        i = mes.IndexOf('¤');
                        if (i != -1)
                        {
                            vars2 = mes.Substring(0, i);
                            mes = mes.Substring(i + 1);

                            i = mes.IndexOf('¤');
                            if (i != -1)
                            {
                                vars3 = mes.Substring(0, i);
                                mes = mes.Substring(i + 1);

                                i = mes.IndexOf('¤');
                                if (i != -1)
                                {
                                    vars4 = mes.Substring(0, i);
                                    mes = mes.Substring(i + 1);

                                    i = mes.IndexOf('¤');
                                    if (i != -1)
                                    {
                                        vars5 = mes.Substring(0, i);
                                        vars = mes.Substring(i + 1);
                                    }
                                    else
                                        vars5 = mes;
                                }
                                else
                                    vars4 = mes;
                            }
                            else
                                vars3 = mes;
                        }
                        else
                            vars2 = mes;
                    }
                    else
                        vars1 = mes;

                }
                AjouteDebug("!!!! actionCommand coms: " + commands);
                AjouteDebug("!!!! actionCommand vars1: " + vars1);
                AjouteDebug("!!!! actionCommand vars2: " + vars2);
                AjouteDebug("!!!! actionCommand vars3: " + vars3);
                AjouteDebug("!!!! actionCommand vars4: " + vars4);
                AjouteDebug("!!!! actionCommand vars5: " + vars5);
                AjouteDebug("!!!! actionCommand vars5: " + vars);

                int comi = 0;

                try
                {
                    // A non-numeric or empty command leaves comi at 0, which matches no case, so
                    // the line is ignored. A string with no '¤' ends up here with commands empty.
                    comi = Int32.Parse(commands);
                }
                catch
                {
                }

                switch (comi)
                {
                    case 4: // Ticket incident matériel 
                        ressourceMess rm = new ressourceMess();

                        // vars1 holds room, building and element ids separated by commas, so
                        // "12,3,7" gives idRoom 12, idBat 3 and idBElt 7. With fewer than two
                        // commas nothing is stored or mailed.
                        i = vars1.IndexOf(',');
                        if (i != -1)
                        {
                            AjouteDebug("actionCommand4 P3");
                            String lastval = vars1.Substring(0, i);
                            rm.idRoom = Int32.Parse(lastval);
                            vars1 = vars1.Substring(i + 1);
                            i = vars1.IndexOf(',');
                            if (i != -1)
                            {
                                AjouteDebug("actionCommand4 P4");
                                lastval = vars1.Substring(0, i);
                                rm.idBat = Int32.Parse(lastval);
                                vars1 = vars1.Substring(i + 1);
                                rm.idBElt = Int32.Parse(vars1);
                                // vars2 must be a number, otherwise the exception skips both the
                                // insert and the mail.
                                rm.categorie = Int32.Parse(vars2);
                                rm.Name = vars3;
                                rm.Param1 = vars4;
                                rm.Param2 = vars5;
                                rm.Param3 = vars;
                                // The incident is stored before the mail is built. It stays stored
                                // even if mailing then fails inside gereMailRessource.
                                myTELREVEXHelper.TELREVEX.telrevexEVW.ressourceMessInsertSQL(rm);
                                gereMailRessource(rm);

                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("traiteMessages Exception: " + e.Message);
            }

        }
    }
}
