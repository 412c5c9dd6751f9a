/*
 * Runs the booking service's background work. Two polling loops run on their own tasks: one drains
 * drop folders of Google notifications, Cleode text files and IPX800 XML files, and the other runs
 * the Google calendar sync on a timer or on request. startTask starts one task per building, and
 * each task has a state slot in taskStates that arreteTasks later uses to ask it to stop. Daily
 * room usage is turned into per-day RoomStat rows that are written to SQL. Incoming command
 * messages are parsed, and incident reports are stored and turned into report text.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using QuaviZo.sources;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using QuaviZo.Helper;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /*****************************************/
        public void traiteGoogleNotifs()
        {
            // Drains the Google notification drop folder. Each notif_*.xml file is loaded as
            // GeneralParams and passed to traiteGoogleNotif, and the files are deleted only after
            // the whole folder has been read. gereCapteurTask calls this on each work cycle.
            try
            {
                List<string> tobedeleted = new List<string>();
                string[] files = Directory.GetFiles(myTVTHelper.TVT.BraraLinLocalDirectory + "\\prive\\dotnet\\TVTBooking\\googleNotifs", "notif_*.xml");
                foreach (string file1 in files)
                {
                    // The file is queued for deletion before it is loaded, so a file whose load
                    // returns null is deleted without being processed rather than retried.
                    tobedeleted.Add(file1);
                    GeneralParams gp1 = new GeneralParams();
                    gp1 = (GeneralParams)gp1.load(file1);
                    if(gp1 != null)
                    {
                        traiteGoogleNotif(gp1);
                    }
                }
                // Deletion happens only after every file has been handled. A file that cannot be
                // deleted is silently kept and is read again on the next pass. An exception from
                // load or traiteGoogleNotif jumps to the outer catch and skips this block, so all
                // files of that pass are read again next time.
                if(tobedeleted.Count > 0)
                {
                    for (int i = 0; i < tobedeleted.Count; i++)
                    {
                        try
                        {
                            File.Delete(tobedeleted[i]);
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch (Exception err)
            {
                AjouteDebug("traiteGoogleNotifs Exception: " + err.Message);
            }
        }
        /*****************************************/
        public void traiteCleodeFiles()
        {
            // Uses the same drain pattern for the Cleode folder: each F_*.txt file is read whole
            // as text and passed to traiteCleodeFile, and deletion follows once the folder has
            // been walked.
            try
            {
                List<string> tobedeleted = new List<string>();
                string[] files = Directory.GetFiles(myTVTHelper.TVT.BraraLinLocalDirectory + "\\prive\\dotnet\\TVTBooking\\Cleode\\files", "F_*.txt");
                foreach (string file1 in files)
                {
                    // The reader is closed before processing, so the file is no longer held open
                    // when the delete loop below runs.
                    StreamReader reader = new StreamReader(file1);
                    string mess = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                    tobedeleted.Add(file1);
                    // There is no per-file try here. An exception from traiteCleodeFile reaches
                    // the outer catch, so no file of this pass is deleted, and files already
                    // handled are processed again on the next cycle.
                    traiteCleodeFile(mess);
                }
                if (tobedeleted.Count > 0)
                {
                    for (int i = 0; i < tobedeleted.Count; i++)
                    {
                        try
                        {
                            File.Delete(tobedeleted[i]);
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch (Exception err)
            {
                AjouteDebug("traiteCleodeFiles Exception: " + err.Message);
            }
        }
        /*****************************************/
        public void traiteIPX800Files()
        {
            // Drains the IPX800 folder. Each F_ID_*.xml file is deserialized into nsDataExchange
            // and passed to traiteIPX800File together with the file's last write time.
            try
            {
                List<string> tobedeleted = new List<string>();
                string[] files = Directory.GetFiles(myTVTHelper.TVT.BraraLinLocalDirectory + "\\prive\\dotnet\\TVTBooking\\IPX800\\files", "F_ID_*.xml");
                foreach (string file1 in files)
                {
                    // Each file has its own try, so a file that fails to read, deserialize or
                    // process is logged and the loop moves on to the next one.
                    try
                    {
                        FileInfo f = new FileInfo(file1);
                        StreamReader reader = new StreamReader(file1);
                        string mess = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                        // The file is queued only after its text has been read. A file that failed
                        // deserialization is deleted anyway, whereas a file whose read threw is
                        // kept for the next pass.
                        tobedeleted.Add(file1);
                        nsDataExchange myDataEx = new nsDataExchange();
                        myDataEx = (nsDataExchange)myTVTHelper.DeserializeObjectString(mess, myDataEx);
                        if (myDataEx != null)
                        {
                            traiteIPX800File(myDataEx, f.LastWriteTime);
                        }
                        else
                        {
                            AjouteDebug("traiteIPX800Files cannot load nsDataExchange");
                        }
                    }
                    catch (Exception err)
                    {
                        AjouteDebug("traiteIPX800Files Exception: " + err.Message);
                    }
                }
                if (tobedeleted.Count > 0)
                {
                    for (int i = 0; i < tobedeleted.Count; i++)
                    {
                        try
                        {
                            File.Delete(tobedeleted[i]);
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch (Exception err)
            {
                AjouteDebug("traiteIPX800Files Exception: " + err.Message);
            }
        }
        /*****************************************/
        public void geregoogleSynchroTask()
        {
            // Runs on its own thread while googleSynchroTaskState is 1. arreteTasks sets the state
            // to 0 to ask for a stop and then waits for the 2 written at the end of this method.
            try
            {
                AjouteDebugGoogleSync("geregoogleSynchroTask");
                googleSynchroTaskState = 1;
                googleSynchroTaskMustUpdate = 0;
                // The pending-ID queue is recreated on every start, so IDs queued before the loop
                // started are dropped.
                googleSynchroTaskDirectoryIDs = new List<string>();
                // The counter starts at 600, so the first pass raises it to 601 and syncs at once.
                // After that it syncs whenever the counter passes 600, which is about every 601
                // one-second sleeps plus the sync time, or sooner when googleSynchroTaskMustUpdate
                // is 1.
                int nseSynchroIter = 600;
                // tbag lives for the whole loop and is passed by ref, so traiteGoogleSynchro keeps
                // or replaces its state from one sync to the next.
                TVTBookingAllGoogleSync tbag = new TVTBookingAllGoogleSync();
                while (googleSynchroTaskState == 1)
                {
                    nseSynchroIter += 1;
                    if (nseSynchroIter > 600 || googleSynchroTaskMustUpdate == 1)
                    {
                        nseSynchroIter = 0;
                        // ID2s is reset on every pass. It stays null when nothing was queued;
                        // otherwise it receives a snapshot of the queued IDs for this sync.
                        googleSynchroTaskDirectoryID2s = null;
                        // Copying and then clearing inside the lock moves the pending IDs in one
                        // step. Any ID added under the same lock lands either in this batch or in
                        // the next one, and never in both.
                        lock (googleSynchroTaskDirectoryIDs)
                        {
                            AjouteDebugGoogleSync("googleSynchroTaskDirectoryIDs.Count=" + googleSynchroTaskDirectoryIDs.Count.ToString());
                            if(googleSynchroTaskDirectoryIDs.Count > 0)
                            {
                                googleSynchroTaskDirectoryID2s = new List<string>();
                                for (int i = 0; i < googleSynchroTaskDirectoryIDs.Count; i++)
                                {
                                    googleSynchroTaskDirectoryID2s.Add(googleSynchroTaskDirectoryIDs[i]);
                                }
                                googleSynchroTaskDirectoryIDs.Clear();
                            }
                            // The request flag is cleared before the sync starts, so a request set
                            // while traiteGoogleSynchro runs causes another pass on the next
                            // second.
                            googleSynchroTaskMustUpdate = 0;
                        }
                        traiteGoogleSynchro(ref tbag);
                    }
                    Thread.Sleep(1000);
                }
                AjouteDebugGoogleSync("geregoogleSynchroTask quit");
            }
            catch (Exception err)
            {
                AjouteDebugGoogleSync("geregoogleSynchroTask Exception: " + err.Message);
            }
            // This line is reached after a normal exit and after an exception alike, and the 2 it
            // writes is what ends the wait loop in arreteTasks.
            googleSynchroTaskState = 2;
        }
        /*****************************************/
        public void gereCapteurTask()
        {
            // Runs the message and drop-folder work loop while capteurTaskState is 1, sleeping 100
            // ms per iteration so that a stop request is seen quickly.
            try
            {
                AjouteDebug("gereCapteurTask");
                capteurTaskState = 1;
                int messCounter = 0;
                while (capteurTaskState == 1)
                {
                    messCounter += 1;
                    // Work runs on every 11th iteration, about every 1.1 s plus processing time,
                    // with the first run after about 1.1 s. The five handlers run one after
                    // another on this thread in this fixed order, so a slow handler delays all the
                    // others.
                    if (messCounter > 10)
                    {
                        messCounter = 0;
                        traiteMessages();
                        traiteErreurs();
                        traiteGoogleNotifs();
                        traiteCleodeFiles();
                        traiteIPX800Files();
                    }
                    Thread.Sleep(100);
                }
                AjouteDebug("gereCapteurTask quit");
            }
            catch (Exception err)
            {
                AjouteDebug("gereCapteurTask Exception: " + err.Message);
            }
            // Writing 2 on every exit path lets arreteTasks know that this loop has ended.
            capteurTaskState = 2;
        }
        /*****************************************/
        public void startTask()
        {
            // Starts one background task per building of every booking element and keeps a
            // parallel state slot for each task. The tasks are numbered in order across all
            // elements.
            int numTask;
            int i;
            try
            {
                // Both lists are rebuilt on each call. taskStates[k] belongs to tasks[k] because
                // each pair is added together and numTask counts them.
                tasks = new List<Task>();
                taskStates = new List<Int32>();
                numTask = 0;
                if(p != null && p.TVTBookingElts != null && p.TVTBookingElts.Count > 0)
                {
                    for (i = 0; i < p.TVTBookingElts.Count; i++)
                    {
                        TVTBookingElt t = p.TVTBookingElts[i];
                        try
                        {
                            if (t.Batiments != null && t.Batiments.Count > 0)
                            {
                                for (Int32 bat = 0; bat < t.Batiments.Count; bat++)
                                {
                                    // batV copies the loop index, so the lambda gets this
                                    // iteration's building number.
                                    Int32 batV = bat;
                                    AjouteDebug("!!!startTask " + p.TVTBookingElts[i].filename + " bat=" + bat.ToString());
                                    // The slot starts at 0. testeTasks and arreteTasks read 1 as
                                    // running and use -1 to request a stop.
                                    taskStates.Add(0);
                                    Task myTask = Task.Factory.StartNew(() => chercheEvenementsBatiment(i, batV, numTask));
                                    tasks.Add(myTask);
                                    AjouteDebug("!!!startTask after add " + bat.ToString());
                                    // Blocks until the new task changes its slot from 0, so tasks
                                    // start strictly one after another. A task that never writes
                                    // its slot keeps this loop waiting indefinitely.
                                    while (taskStates[numTask] == 0)
                                    {
                                        Thread.Sleep(100);
                                    }
                                    numTask++;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            if (err.Message != null)
                            {
                                AjouteDebug("chercheEvenementsMain exception error:" + err.Message);
                            }
                        }
                    }
                }
                else
                {
                    AjouteDebug("startTask: no task to start!");
                }
            }
            catch (Exception err)
            {
                if (err.Message != null)
                {
                    AjouteDebug("startTask exception error:" + err.Message);
                }
            }
        }
        /*****************************************/
        public void regardeSiDoitFaireStats(TVTBookingElt t, Batiment bat)
        {
            // Stats are computed only when the hour is below 6 or above 19, that is from 20:00 to
            // 05:59.
            DateTime now = DateTime.Now;
            if(now.Hour < 6 || now.Hour > 19)
            {
                faitStats(t, bat);
            }
        }
        /*****************************************/
        public bool regardeSiDoitRechargerBat(TVTBookingElt t, Batiment bat)
        {
            // Reloads the building by id from SQL. The method returns true only when the stored
            // copy's lastModified is later than the in-memory copy's, and false when the lookup
            // returns nothing.
            List<Batiment> tmpBats = myTVTHelper.TVT.tvtEVW.getBatimentSQL(bat.id, 1);
            if (tmpBats != null && tmpBats.Count > 0)
            {
                Batiment bat1 = tmpBats[0];
                bat1.metArgument();
                if (bat1.lastModified > bat.lastModified)
                {
                    return true;
                }
            }
            return false;
        }
        /*****************************************/
        public void faitStats(TVTBookingElt t, Batiment bat)
        {
            DateTime endDt0;
            int ndays = 0;

            // For each room, this works out the range of whole days missing since lastStat and
            // runs chercheStatsRoom and then traiteStats day by day. It then saves the new
            // lastStat for the room.
            if (bat.Rooms != null && bat.Rooms.Count > 0)
            {
                for (Int32 r = 0; r < bat.Rooms.Count; r++)
                {
                    try
                    {
                        ndays = 0;
                        // endDt0 starts at yesterday 00:00.
                        endDt0 = DateTime.Now;
                        endDt0 = new DateTime(endDt0.Year, endDt0.Month, endDt0.Day, 0, 0, 0);
                        endDt0 = endDt0.AddDays(-1);
                        // A lastStat still equal to the initial value tested here means the room
                        // has never had stats.
                        if (bat.Rooms[r].lastStat == new DateTime(1900, 1, 1))
                        {
                            // On a first run it covers 365 days ending yesterday. endDt0 moves
                            // back 364 days, and after the 365 increments of the loop lastStat
                            // ends at today 00:00.
                            ndays = 365;
                            endDt0 = endDt0.AddDays(-ndays + 1);
                            AjouteDebug("faitStats no stsats for romm:" + bat.Rooms[r].name);
                        }
                        else if (bat.Rooms[r].lastStat < endDt0)
                        {
                            // Catch-up case, for example run on the 15th with lastStat at the 10th
                            // 00:00: endDt0 is the 14th and ndays is 4, so the 10th to the 13th
                            // are processed and lastStat becomes the 14th. TotalDays is truncated,
                            // so a lastStat that has a time of day counts one day fewer.
                            ndays = (int)endDt0.Subtract(bat.Rooms[r].lastStat).TotalDays;
                            endDt0 = bat.Rooms[r].lastStat;
                        }
                        // When lastStat is yesterday or later, ndays stays 0 and the room is
                        // skipped without any SQL update.
                        if (ndays != 0)
                        {
                            AjouteDebug("faitStats doit faire stats pour room:" + bat.Rooms[r].name + " nbreJours=" + ndays.ToString());
                            for (Int32 s = 0; s < ndays; s++)
                            {
                                // tvtr is reset before each day, so chercheStatsRoom fills it with
                                // that day's events only and traiteStats sees nothing from earlier
                                // days.
                                bat.Rooms[r].tvtr = new List<TVTRoomEvent>();
                                chercheStatsRoom(t, bat, bat.Rooms[r], endDt0, 1); //type=1 from booking elts
                                if (bat.Rooms[r].tvtr.Count > 0)
                                {
                                    AjouteDebug("faitStats for day " + endDt0.ToShortDateString() + " nbre=" + bat.Rooms[r].tvtr.Count.ToString());
                                    traiteStats(bat.Rooms[r], endDt0);
                                }
                                endDt0 = endDt0.AddDays(1);
                            }
                            // lastStat is saved once, after the whole range. An exception part way
                            // through goes to the catch before this point, so that room's whole
                            // range is tried again on the next run.
                            bat.Rooms[r].lastStat = endDt0;
                            myTVTHelper.TVT.tvtEVW.RoomUpdateStatsSQL(bat.Rooms[r]);
                        }
                    }
                    catch (Exception err)
                    {
                        AjouteDebug("faitStats Exception1: " + err.Message);
                    }
                }
            }
        }
        /*****************************************/
        public void startStats()
        {
            // Runs faitStats synchronously for every building of every booking element, without
            // the hour check that regardeSiDoitFaireStats applies.
            try
            {
                AjouteDebug("startStats count=" + p.TVTBookingElts.Count.ToString());
                p.maxEvents = 1000;
                    // An exception inside one booking element is logged, and the loop goes on with
                    // the next element.
                    for (Int32 window = 0; window < p.TVTBookingElts.Count; window++)
                {
                    TVTBookingElt t = p.TVTBookingElts[window];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (Int32 bat = 0; bat < t.Batiments.Count; bat++)
                            {
                                Batiment batx = t.Batiments[bat];
                                faitStats(t, batx);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        if (err.Message != null)
                        {
                            AjouteDebug("startStats exception error:" + err.Message);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                if (err.Message != null)
                {
                    AjouteDebug("startStats exception error:" + err.Message);
                }
            }
            AjouteDebug("end startStats");
        }
        /*****************************************/
        public void traiteStats(Room r, DateTime lastDate)
        {
            // Splits each event in r.tvtr into RoomStat rows, one per calendar day the event
            // touches, and sends all rows in one RoomStatsUpdateSQL call. hdeb and hfin are
            // minutes after midnight, from 0 to 1440, and jour is the DayOfWeek value, with Sunday
            // as 0.
            try
            {
                if (r != null && r.tvtr != null && r.tvtr.Count > 0)
                {
                    List<RoomStat> rsl = new List<RoomStat>();
                    Int32 i;
                    for (i = 0; i < r.tvtr.Count; i++)
                    {
                        TVTRoomEvent tvtr = r.tvtr[i];
                        // Events with zero length produce no row.
                        if(tvtr.startTime != tvtr.endTime)
                        {
                            DateTime startTimeDay = new DateTime(tvtr.startTime.Year, tvtr.startTime.Month, tvtr.startTime.Day); //0000 du jour start
                            DateTime endTimeDay = new DateTime(tvtr.endTime.Year, tvtr.endTime.Month, tvtr.endTime.Day); //0000 du jour end

                            // Ending exactly at midnight counts as ending on the previous day, so
                            // the example above takes the single-row branch and gives one row with
                            // hdeb 600 and hfin 1440 on the start weekday.
                            if (endTimeDay == tvtr.endTime) //si on a start=3/1/2019 10:00:00 end 4/1/2019 00:00:00 alors endtimedate = 4/1/2019 00:00:00
                            {
                                endTimeDay = endTimeDay.AddDays(-1);
                            }
                            if (startTimeDay == endTimeDay) //meme date
                            {
                                RoomStat rs = new RoomStat();
                                rs.roomID = r.id;
                                rs.startDate = tvtr.startTime;
                                rs.endDate = tvtr.endTime;
                                rs.hdeb = tvtr.startTime.Hour * 60 + tvtr.startTime.Minute;
                                rs.hfin = tvtr.endTime.Hour * 60 + tvtr.endTime.Minute;
                                // An end exactly at midnight gives 0 minutes, which is stored as
                                // 1440 so that the row runs to the end of the day.
                                if (rs.hfin == 0)
                                {
                                    rs.hfin = 1440;
                                }
                                rs.jour = (int)tvtr.startTime.DayOfWeek;
                                AjouteDebug("traiteStats ajoute " + rs.jour.ToString() + " startTime=" + tvtr.startTime.ToShortDateString());
                                rsl.Add(rs);
                            }
                            else
                            {
                                // Multi-day event: the first row runs from the start time to 1440,
                                // a full 0–1440 row is added for each day in between, and the last
                                // row runs from 0 to the end time. For example, Monday 22:00 to
                                // Wednesday 03:00 gives ts = 2 days and the rows Monday 1320–1440,
                                // Tuesday 0–1440 and Wednesday 0–180.
                                DateTime endTimeDay1;
                                RoomStat rs = new RoomStat();
                                rs.roomID = r.id;
                                rs.startDate = tvtr.startTime;
                                endTimeDay1 = new DateTime(tvtr.startTime.Year, tvtr.startTime.Month, tvtr.startTime.Day);
                                endTimeDay1 = endTimeDay1.AddDays(1);
                                rs.endDate = endTimeDay1;
                                rs.hdeb = tvtr.startTime.Hour * 60 + tvtr.startTime.Minute;
                                rs.hfin = 1440;
                                rs.jour = (int)tvtr.startTime.DayOfWeek;
                                rsl.Add(rs);
                                AjouteDebug("traiteStats ajoute1 " + rs.jour.ToString() + " startTime=" + tvtr.startTime.ToShortDateString());
                                TimeSpan ts = endTimeDay.Subtract(startTimeDay);

                                if(ts.TotalDays > 1)
                                {
                                    // Runs ts.TotalDays - 1 times, once for each day strictly
                                    // between the start day and the end day. endTimeDay1 advances
                                    // one day per row.
                                    for (Int32 j = 0; j < ts.TotalDays - 1; j++)
                                    {
                                        rs = new RoomStat();
                                        rs.roomID = r.id;
                                        rs.startDate = endTimeDay1;
                                        rsl.Add(rs);
                                        rs.jour = (int)endTimeDay1.DayOfWeek;
                                        endTimeDay1 = endTimeDay1.AddDays(1);
                                        rs.endDate = endTimeDay1;
                                        rs.hdeb = 0;
                                        rs.hfin = 1440;
                                    }
                                }
                                rs = new RoomStat();
                                rs.roomID = r.id;
                                // The last row starts at endTimeDay. For an event ending at
                                // midnight this is the day before the end instant, so the row
                                // becomes a full 0–1440 day once the 0 below becomes 1440.
                                endTimeDay1 = endTimeDay;
                                rs.startDate = endTimeDay1;
                                rs.endDate = tvtr.endTime;
                                rs.hdeb = 0;
                                rs.hfin = tvtr.endTime.Hour * 60 + tvtr.endTime.Minute;
                                if (rs.hfin == 0)
                                {
                                    rs.hfin = 1440;
                                }
                                endTimeDay1 = tvtr.startTime;
                                // The weekday of the last row is the start time moved forward by
                                // ts whole days, which lands on endTimeDay's weekday.
                                endTimeDay1 = endTimeDay1.AddDays(ts.TotalDays);
                                rs.jour = (int)endTimeDay1.DayOfWeek;
                                rsl.Add(rs);
                            }
                        }
                    }
                    // Called even when every event had zero length, in which case the list is
                    // empty.
                    myTVTHelper.TVT.tvtEVW.RoomStatsUpdateSQL(rsl);
                }
            }
            catch (Exception err)
            {
                AjouteDebug("traiteStats Exception: " + err.Message);
            }
        }
        /*****************************************/
        public void testeStats()
        {
            try
            {
                // Diagnostic run. It gets the overall total minutes for a fixed range, then for
                // each room loads the stored RoomStat rows for the same range, runs makeRoomStats
                // and logs the room's minutes next to the overall total. Nothing is written back.
                roomStatsDemand demand = new roomStatsDemand();
                demand.dtStart = new DateTime(2017, 6, 1);
                demand.dtEnd = new DateTime(2018, 5, 1);
                int totalMinutes = myTVTHelper.TVT.getRoomStatsTotalMinutes(demand);
                for (Int32 window = 0; window < p.TVTBookingElts.Count; window++)
                {
                    TVTBookingElt t = p.TVTBookingElts[window];
                    try
                    {
                        if (t.Batiments != null && t.Batiments.Count > 0)
                        {
                            for (Int32 bat = 0; bat < t.Batiments.Count; bat++)
                            {
                                Batiment batx = t.Batiments[bat];
                                if (batx.Rooms != null && batx.Rooms.Count > 0)
                                {
                                    for (Int32 r = 0; r < batx.Rooms.Count; r++)
                                    {
                                        demand = new roomStatsDemand();
                                        demand.idRoom = batx.Rooms[r].id;
                                        demand.dtStart = new DateTime(2017, 6, 1);
                                        demand.dtEnd = new DateTime(2018, 5, 1);
                                        demand.rsl = myTVTHelper.TVT.tvtEVW.getRoomStatSQL(demand.idRoom, demand.dtStart, demand.dtEnd);
                                        roomStatsResult r1 = myTVTHelper.TVT.makeRoomStats(demand);
                                        // Each room's result is logged on its own, either as
                                        // minutes over the overall total or with its error text,
                                        // so one failing room does not hide the others.
                                        if (r1.error == "")
                                        {
                                            AjouteDebug("makeRoomStats for roomID=" + demand.idRoom.ToString() + " name=" + batx.Rooms[r].name + " res =" + r1.totalMinutes.ToString() + "/" +totalMinutes.ToString());
                                        }
                                        else
                                        {
                                            AjouteDebug("makeRoomStats error for roomID=" + demand.idRoom.ToString() + " name=" + batx.Rooms[r].name + " error=" + r1.error);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        if (err.Message != null)
                        {
                            AjouteDebug("chercheEvenementsMain exception error:" + err.Message);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                AjouteDebug("testeStats Exception: " + err.Message);
            }
        }
        /*****************************************/
        public Boolean testeTasks()
        {
            // Returns true when at least one task slot holds 1. It indexes taskStates by the
            // positions in tasks, so both lists must keep the same length, as startTask does.
            Boolean r = false;
            if (tasks != null && tasks.Count > 0)
            {
                for (Int32 i = 0; i < tasks.Count; i++)
                {
                    if (taskStates[i] == 1)
                    {
                        r = true;
                    }
                }
            }
            return r;
        }
        /*****************************************/
        public void arreteTasks()
        {
            try
            {
                // Stops the background work in this order: the Google sync loop, then the sensor
                // loop, then the building tasks. Each part has its own try, so a failure in one
                // part still lets the later parts run.
                if (googleSynchroTaskState == 1)
                {
                    AjouteDebug("arrete googleSynchroTask");
                    // Stop handshake: 0 asks the loop to end, and the loop's method writes 2 when
                    // it exits, which ends this wait. The wait has no timeout. Afterwards the
                    // state is put back to 0.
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
            catch (Exception err)
            {
                if (err.Message != null)
                {
                    AjouteDebug("arretegoogleSynchroTask exception error:" + err.Message);
                }
            }
            try
            {
                // Same handshake for the sensor loop. It is skipped when that loop is not at 1,
                // for example when it was never started.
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
            catch (Exception err)
            {
                if (err.Message != null)
                {
                    AjouteDebug("arreteCapteurTask exception error:" + err.Message);
                }
            }
            if (tasks != null && tasks.Count > 0)
            {
                try
                {
                    // Returns early when no building task is running, leaving the task list
                    // untouched.
                    if (!testeTasks())
                    {
                        return;
                    }
                    Int32 nbre = 0;
                    for (Int32 i = 0; i < tasks.Count; i++)
                    {
                        // Each slot at 1 is set to -1 to ask its task to stop, and nbre counts how
                        // many were asked.
                        if (taskStates[i] == 1)
                        {
                            taskStates[i] = -1;
                            nbre += 1;
                        }
                    }
                    AjouteDebug("arreteTasks number to stop:" + nbre.ToString());
                    // Polls up to 50 times at 200 ms intervals, about 10 s in all, until no slot
                    // is still at -1. After that the tasks are disposed whether or not every one
                    // has answered.
                    for (Int32 attente = 0; attente < 50; attente++)
                    {
                        Boolean ok = false;
                        Int32 nbre1 = 0;
                        for (Int32 i = 0; i < tasks.Count; i++)
                        {
                            if (taskStates[i] == -1)
                            {
                                ok = true;
                                nbre1 += 1;
                            }
                        }
                        if (!ok)
                        {
                            break;
                        }
                        AjouteDebug("arreteTasks stoping " + nbre1.ToString() + "/" + nbre.ToString());
                        Thread.Sleep(200);
                    }
                    AjouteDebug("arreteTasks1");
                    // Each task is disposed, its entry is set to null and its slot reset to 0.
                    // Both lists keep their length, so the indices stay matched.
                    for (Int32 i = 0; i < tasks.Count; i++)
                    {
                        tasks[i].Dispose();
                        tasks[i] = null;
                        taskStates[i] = 0;
                    }
                    AjouteDebug("arreteTasks2");
                }
                catch (Exception err)
                {
                    if (err.Message != null)
                    {
                        AjouteDebug("startCapteurTask exception1 error:" + err.Message);
                    }
                }
            }
        }
        /*****************************************/
        public string ajouteConfirmation(int roomID, string appointmentID, string mediasDir)
        {
            try
            {
                // Marks appointmentID as confirmed in an XML file kept for each room under
                // mediasDir\misc\booking, named after the room id.
                string path = mediasDir + "\\misc\\booking\\" + roomID.ToString() + "_confirmed.xml";
                AjouteDebug("ajouteConfirmation roomID=" + roomID.ToString() + " appointmentID=" + appointmentID + " file=" + path);
                TVTBookingConfirmations tbc = new TVTBookingConfirmations();
                bool newone = true;
                tbc = tbc.load(path);
                // When load gives null, the method starts from an empty confirmation set, so the
                // first confirmation for a room creates its file.
                if (tbc == null)
                {
                    tbc = new TVTBookingConfirmations();
                }
                if (tbc.Elts != null && tbc.Elts.Count > 0)
                {
                    for (Int32 i = 0; i < tbc.Elts.Count; i++)
                    {
                        if (tbc.Elts[i].id == appointmentID)
                        {
                            // When the appointment is already confirmed, the method returns this
                            // message without rewriting the file, so the first confirmation time
                            // is kept.
                            if (tbc.Elts[i].confirmed == true) //deja effectue
                            {
                                AjouteDebug("ajouteConfirmation confirmation déjà existante");
                                return "confirmation déjà existante";
                            }
                            // An existing entry that is not yet confirmed is marked confirmed and
                            // stamped with the current time, and no duplicate is added.
                            tbc.Elts[i].confirmed = true;
                            tbc.Elts[i].dt = DateTime.Now;
                            newone = false;
                            break;
                        }
                    }
                }
                if (newone)
                {
                    TVTBookingConfirmation tbErr = new TVTBookingConfirmation();
                    tbErr.id = appointmentID;
                    tbErr.confirmed = true;
                    tbErr.dt = DateTime.Now;
                    tbc.Elts.Add(tbErr);
                }
                tbc.write(path);
            }
            catch (Exception err)
            {
                AjouteDebug("ajouteConfirmation Exception: " + err.Message);
            }
            // This value is also returned after an exception has been caught and logged.
            return "OK";
        }
        /*****************************************/
        public Boolean getTVTBookingElt(int idBElt, int idBat, int idRoom, ref TVTBookingElt t, ref Batiment bat, ref Room r)
        {
            // Looks up a booking element, then one of its buildings, then one of that building's
            // rooms by id, and returns true at the first full match. The ref arguments are
            // assigned as each level matches, so on false t and bat may still hold a partial
            // match.
            for (Int32 elt = 0; elt < p.TVTBookingElts.Count; elt++)
            {
                if (p.TVTBookingElts[elt].idBElt == idBElt)
                {
                    t = p.TVTBookingElts[elt];
                    if (t.Batiments != null && t.Batiments.Count > 0)
                    {
                        for (Int32 b = 0; b < t.Batiments.Count; b++)
                        {
                            if (t.Batiments[b].id == idBat)
                            {
                                bat = t.Batiments[b];
                                if (bat.Rooms != null && bat.Rooms.Count > 0)
                                {
                                    for (Int32 ro = 0; ro < bat.Rooms.Count; ro++)
                                    {
                                        if (bat.Rooms[ro].id == idRoom)
                                        {
                                            r = bat.Rooms[ro];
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
        /*****************************************/
        public void gereMailRessource(ressourceMess rm)
        {
            // Resolves the message's three ids to objects, stores them on rm, then builds a
            // plain-text incident report with the room, building and configuration names at the
            // top.
            TVTBookingElt t = null;
            Batiment bat = null;
            Room r = null;
            // When the ids do not resolve, the method logs the failure and leaves without building
            // anything.
            if (!getTVTBookingElt(rm.idBElt, rm.idBat, rm.idRoom, ref t, ref bat, ref r))
            {
                AjouteDebug("cannot getTVTBookingElt!!");
                return;
            }
            rm.t = t;
            rm.bat = bat;
            rm.r = r;
            string body;
            body = "Salle " + rm.r.name + "\r\n";
            body += "Batiment " + rm.bat.name + "\r\n";
            body += "Config " + rm.t.filename + "\r\n";
            body += "\r\n";
            // Categories 1 to 3 are projector incidents and 4 to 6 are heating incidents. Only
            // category 4 also fills typeIncident and info, and any other value adds no incident
            // lines.
            switch (rm.categorie)
            {
                case 1:
                    body += "Incident vidéoprojecteur\r\n";
                    body += "nom du device: " + rm.Name + "\r\n";
                    body += "message: panne totale\r\n";
                    break;
                case 2:
                    body += "Incident vidéoprojecteur\r\n";
                    body += "nom du device: " + rm.Name + "\r\n";
                    body += "message: mauvaise luminosité\r\n";
                    break;
                case 3:
                    body += "Incident vidéoprojecteur\r\n";
                    body += "nom du device: " + rm.Name + "\r\n";
                    body += "message utilisateur: " + rm.Param1 + "\r\n";
                    break;
                case 4:
                    body += "Incident Chauffage\r\n";
                    body += "message: pièce trop chaude\r\n";
                    rm.typeIncident = "Chauffage";
                    rm.info = rm.Name + ": pièce trop chaude";
                    break;
                case 5:
                    body += "Incident Chauffage\r\n";
                    body += "message: pièce trop froide\r\n";
                    break;
                case 6:
                    body += "Incident Chauffage\r\n";
                    body += "message utilisateur: " + rm.Param1 + "\r\n";
                    break;
            }
            AjouteDebug("gereMailRessource mess=" + body);
            System.Collections.Generic.List<string> to = new System.Collections.Generic.List<string>();
            // Each of these two configuration entries is added to the list only when it is not
            // empty.
            if (myTVTHelper.TVT.tvt.tvto.bufSX2[3] != "")
            {
                to.Add(myTVTHelper.TVT.tvt.tvto.bufSX2[3]);
            }
            if (myTVTHelper.TVT.tvt.tvto.bufSX2[4] != "")
            {
                to.Add(myTVTHelper.TVT.tvt.tvto.bufSX2[4]);
            }
            to.Add("maintenance@support.example");
        }
        /*****************************************/
        public void traiteMessageFile(string mes)
        {
            // Parses a command message whose fields are separated by '¤', in the order coms, vars,
            // vars1 to vars5. Each nested step splits off one field; when no separator is left,
            // the remainder goes into the current field and the later fields stay empty. vars5
            // keeps everything after the sixth field, including any further '¤'.
            try
            {
                AjouteDebug("traiteMessageFile must com=" + mes);
                string coms = "";
                string vars = "";
                string vars1 = "";
                string vars2 = "";
                string vars3 = "";
                string vars4 = "";
                string vars5 = "";

                // For example, "4¤12,3,7¤2¤VP1" gives coms "4", vars "12,3,7", vars1 "2" and vars2
                // "VP1", with the other fields empty. A message with no '¤' leaves coms empty, so
                // no command runs.
                Int32 idx = mes.IndexOf('¤');
                if (idx != -1)
                {
                    coms = mes.Substring(0, idx);
                    mes = mes.Substring(idx + 1);
                    idx = mes.IndexOf('¤');
                    if (idx != -1)
                    {
                        vars = mes.Substring(0, idx);
                        mes = mes.Substring(idx + 1);
                        idx = mes.IndexOf('¤');
                        if (idx != -1)
                        {
                            vars1 = mes.Substring(0, idx);
                            mes = mes.Substring(idx + 1);
                            idx = mes.IndexOf('¤');
                            if (idx != -1)
                            {
                                vars2 = mes.Substring(0, idx);
                                mes = mes.Substring(idx + 1);
                                idx = mes.IndexOf('¤');
                                if (idx != -1)
                                {
                                    vars3 = mes.Substring(0, idx);
                                    mes = mes.Substring(idx + 1);
                                    idx = mes.IndexOf('¤');
                                    if (idx != -1)
                                    {
                                        vars4 = mes.Substring(0, idx);
                                        vars5 = mes.Substring(idx + 1);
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
                    else
                    {
                        vars = mes;
                    }
                }
                AjouteDebug("!!!! actionCommand coms: " + coms);
                AjouteDebug("!!!! actionCommand vars1: " + vars);
                AjouteDebug("!!!! actionCommand vars2: " + vars1);
                AjouteDebug("!!!! actionCommand vars3: " + vars2);
                AjouteDebug("!!!! actionCommand vars4: " + vars3);
                AjouteDebug("!!!! actionCommand vars5: " + vars4);
                AjouteDebug("!!!! actionCommand vars5: " + vars5);
                Int32 commandIdx = 0;
                try
                {
                    // A coms value that is not numeric leaves commandIdx at 0, which matches no
                    // command.
                    commandIdx = Int32.Parse(coms);
                }
                catch
                {

                }
                // Command 4 is a resource incident. vars holds the room id, building id and
                // booking element id separated by commas, vars1 the category, and vars2 to vars5
                // the name and three parameters. The example above gives room 12, building 3,
                // element 7 and category 2.
                if (commandIdx == 4)
                {
                    ressourceMess rm = new ressourceMess();
                    idx = vars.IndexOf(',');
                    if (idx != -1)
                    {
                        AjouteDebug("actionCommand4 P3");
                        string f = vars.Substring(0, idx);
                        // A number that fails to parse throws into the outer catch, where it is
                        // only logged, so nothing is stored for that message.
                        rm.idRoom = Int32.Parse(f);
                        vars = vars.Substring(idx + 1);
                        idx = vars.IndexOf(',');
                        if (idx != -1)
                        {
                            AjouteDebug("actionCommand4 P4");
                            f = vars.Substring(0, idx);
                            rm.idBat = Int32.Parse(f);
                            vars = vars.Substring(idx + 1);
                            rm.idBElt = Int32.Parse(vars);
                            rm.categorie = Int32.Parse(vars1);
                            rm.Name = vars2;
                            rm.Param1 = vars3;
                            rm.Param2 = vars4;
                            rm.Param3 = vars5;
                            // The record is inserted before gereMailRessource runs, so it is kept
                            // even when gereMailRessource cannot resolve the ids.
                            myTVTHelper.TVT.tvtEVW.ressourceMessInsertSQL(rm);
                            gereMailRessource(rm);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                AjouteDebug("traiteMessages Exception: " + err.Message);
            }
        }
        /*****************************************/
        public TVTBookingAllErrorsForRoom getTVTBookingAllErrorsForRoom(ref TVTBookingAllErrors tae, TVTBookingErrorElt t)
        {
            // Finds or creates the node for t's room in the tree tae.BElts, then Bats, then Rooms,
            // creating any missing level with ids and names taken from t, and returns that room
            // node. Names on existing nodes are not updated.
            TVTBookingAllErrorsForRoom r = new TVTBookingAllErrorsForRoom();
            if (tae.BElts == null)
            {
                tae.BElts = new System.Collections.Generic.List<TVTBookingAllErrorsForBElt>();
            }
            // Each empty-list branch builds the same full chain as the matching not-found branch
            // below.
            if (tae.BElts.Count == 0)
            {
                TVTBookingAllErrorsForBElt b = new TVTBookingAllErrorsForBElt();
                b.idBElt = t.idBElt;
                b.name = t.BEltName;
                TVTBookingAllErrorsForSite bat = new TVTBookingAllErrorsForSite();
                bat.idBat = t.idBat;
                bat.name = t.BatName;
                r = new TVTBookingAllErrorsForRoom();
                r.idRoom = t.idRoom;
                r.name = t.name;
                // Rooms and Bats are added to right after construction, so the constructors of
                // these node types must create those lists.
                bat.Rooms.Add(r);
                b.Bats.Add(bat);
                tae.BElts.Add(b);
            }
            else
            {
                TVTBookingAllErrorsForBElt b = null;
                for (Int32 i = 0; i < tae.BElts.Count; i++)
                {
                    if (tae.BElts[i].idBElt == t.idBElt)
                    {
                        b = tae.BElts[i];
                        break;
                    }
                }
                if (b == null)
                {
                    b = new TVTBookingAllErrorsForBElt();
                    b.idBElt = t.idBElt;
                    b.name = t.BEltName;
                    TVTBookingAllErrorsForSite bat = new TVTBookingAllErrorsForSite();
                    bat.idBat = t.idBat;
                    bat.name = t.BatName;
                    r = new TVTBookingAllErrorsForRoom();
                    r.idRoom = t.idRoom;
                    r.name = t.name;
                    bat.Rooms.Add(r);
                    b.Bats.Add(bat);
                    tae.BElts.Add(b);
                }
                else
                {
                    if (b.Bats.Count == 0)
                    {
                        TVTBookingAllErrorsForSite bat = new TVTBookingAllErrorsForSite();
                        bat.idBat = t.idBat;
                        bat.name = t.BatName;
                        r = new TVTBookingAllErrorsForRoom();
                        r.idRoom = t.idRoom;
                        r.name = t.name;
                        bat.Rooms.Add(r);
                        b.Bats.Add(bat);
                    }
                    else
                    {
                        // For example, with element 5 holding only building 2, and t giving
                        // element 5, building 3 and room 9: element 5 is found, building 3 is
                        // missing, so a building 3 containing a new room 9 is appended to element
                        // 5 and that room is returned.
                        TVTBookingAllErrorsForSite bat = null;
                        for (Int32 i = 0; i < b.Bats.Count; i++)
                        {
                            if (b.Bats[i].idBat == t.idBat)
                            {
                                bat = b.Bats[i];
                                break;
                            }
                        }
                        if (bat == null)
                        {
                            bat = new TVTBookingAllErrorsForSite();
                            bat.idBat = t.idBat;
                            bat.name = t.BatName;
                            r = new TVTBookingAllErrorsForRoom();
                            r.idRoom = t.idRoom;
                            r.name = t.name;
                            bat.Rooms.Add(r);
                            b.Bats.Add(bat);
                        }
                        else
                        {
                            r = null;
                            if (bat.Rooms.Count == 0)
                            {
                                r = new TVTBookingAllErrorsForRoom();
                                r.idRoom = t.idRoom;
                                r.name = t.name;
                                bat.Rooms.Add(r);
                            }
                            else
                            {
                                for (Int32 i = 0; i < bat.Rooms.Count; i++)
                                {
                                    if (bat.Rooms[i].idRoom == t.idRoom)
                                    {
                                        r = bat.Rooms[i];
                                        break;
                                    }
                                }
                                if (r == null)
                                {
                                    r = new TVTBookingAllErrorsForRoom();
                                    r.idRoom = t.idRoom;
                                    r.name = t.name;
                                    bat.Rooms.Add(r);
                                }
                            }
                        }
                    }
                }

            }
            // r is never null here, because every path either finds or creates a room node.
            return r;
        }
    }
}
