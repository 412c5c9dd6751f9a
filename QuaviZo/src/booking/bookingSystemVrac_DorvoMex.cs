/*
 * Polls one room's calendar over a date range and turns each appointment found into a display
 * record. getAppointments2 first binds the calendar folder. It then applies pending work: the
 * room's two one-shot requests (addEv, addEv1) and any queued GeneralParams jobs addressed to this
 * room, which create, extend, shorten or delete appointments or record a confirmation code. Next
 * it finds the appointments in the range, loads their properties in one batch, converts their
 * times to the room's zone and fills one TELREVEXRoomEvent per item. Along the way it may write a
 * confirmation code, release an idle room or remove a declined auditorium booking. Records that
 * pass the name and release rules are appended to r.tvtr, and r.lastModified, r.occupied, each
 * job's var10, debugMess and error change as side effects.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.sources;
using File = System.IO.File;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Nothing is returned; the results land in r.tvtr. debugMess is only ever appended to.
        /// error is overwritten by each failure, so after the call it holds the most recent message
        /// only. A null or empty gpl simply runs no jobs. _StartDate and _EndDate bound only the
        /// appointment search: the one-shot requests and the jobs run whatever the range is.
        /// </summary>
        public void getAppointments2(ExchangeService myService, FolderId fId, Room r, Batiment bat, TELREVEXBookingElt Be, bool doNotSaveID, List<GeneralParams> gpl, DateTime _StartDate, DateTime _EndDate, bool modeStats, ref string debugMess, ref string error)
        {
            // Every pass opens its trace with the searched range. All later steps append to the
            // same string, so a caller that keeps debugMess between calls sees it grow each time.
            debugMess += "getAppointments2E from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString() + "\r\n";
            // p.maxEvents caps how many appointments the view returns. Only ids are fetched here;
            // the full properties are loaded in one batch call further down.
            CalendarView cView = new CalendarView(_StartDate, _EndDate, p.maxEvents);
            if (cView == null)
            {
                debugMess += "view is null! for room " + r.name + " for calendar " + r.calendarName + "\r\n";
                return;
            }
            // A CalendarView expands recurring series into separate occurrences inside the range.
            // This is why AppointmentType further down can report Occurrence or Exception for
            // items found through this view.
            cView.PropertySet = new PropertySet(BasePropertySet.IdOnly);
            CalendarFolder AK_Calendar;
            // Without a folder id, the default calendar of the service's mailbox is bound.
            if (fId != null)
                AK_Calendar = CalendarFolder.Bind(myService, fId);
            else
                AK_Calendar = CalendarFolder.Bind(myService, WellKnownFolderName.Calendar, new PropertySet());
            if (AK_Calendar == null)
            {
                debugMess += "AK_Calendar is null! for room " + r.name + " for calendar " + r.calendarName + "\r\n";
                return;
            }


            // The outer try covers the two one-shot requests and the job loop. An exception that
            // escapes them is stored as an error2 message, and the method still goes on to search
            // and list the appointments.
            try
            {
                // Each one-shot request has its own try. A failure while creating the quick
                // booking therefore still lets the extension request and the queued jobs run in
                // the same pass.
                try
                {
                    // r.addEv is a one-shot request for a quick booking. It starts on the current
                    // minute with seconds set to zero, lasts duree minutes, and sends no
                    // invitations.
                    if (r.addEv != null)
                    {
                        debugMess += "room:" + r.name + " must add a Last Minute Booking event (1)\r\n";
                        int dur = r.addEv.duree;
                        DateTime n = DateTime.Now;
                        // The start is truncated to a whole minute and the end is derived from it.
                        // Example: at 14:32:47 with duree 30, n1 is 14:32:00 and fin is 15:02:00,
                        // so the booking spans exactly duree minutes.
                        DateTime n1 = new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, 0);
                        DateTime fin = n1.AddMinutes(dur);

                        Appointment myApp1 = new Appointment(myService);
                        // The subject comes from the building, so every quick booking made in one
                        // building carries the same title, whatever the room.
                        myApp1.Subject = bat.cleodeEventSubject;
                        myApp1.Body = "automatic reservation by TVTools due to sensor activity";
                        myApp1.Start = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, n1.Minute, 0);
                        myApp1.End = new DateTime(fin.Year, fin.Month, fin.Day, fin.Hour, fin.Minute, 0);

                        myApp1.Location = r.name;
                        // Saving with AK_Calendar.Id stores the item in the bound folder. That is
                        // the room's calendar when fId was given, or the mailbox's default
                        // calendar when it was null.
                        myApp1.Save(AK_Calendar.Id, SendInvitationsMode.SendToNone);
                        // The building id is passed so that the trace line is filed against the
                        // building that owns this room.
                        AjouteDebugCleode(bat.id, "Room:" + r.name + " OK pour créer booking from " + myApp1.Start.ToShortTimeString() + " to " + myApp1.End.ToShortTimeString());
                        // The request is cleared after both success and failure, so a failing
                        // booking is not retried on every poll.
                        r.addEv = null;
                    }
                }
                catch (Exception ex1)
                {
                    // Both the error slot and the trace record the failure. Because error is
                    // assigned rather than appended, a later failure in this same call replaces
                    // this message.
                    error = "addEv error:" + ex1.Message;
                    debugMess = debugMess + "addEv error:" + ex1.Message + "\r\n";
                    r.addEv = null;
                }

                // go on
                try
                {
                    // r.addEv1 extends an appointment by duree minutes without rounding. Attendees
                    // are notified only when the item is a meeting.
                    if (r.addEv1 != null)
                    {
                        debugMess += "room:" + r.name + " must add " + r.addEv1.duree + " minutes for appointment ID=" + r.addEv1.ID + "\r\n";
                        // Only the subject, the times and the meeting flag are loaded. IsMeeting
                        // must be in this set because it chooses the notification mode further
                        // down. An id that the server cannot resolve makes Bind throw, which lands
                        // in the catch and clears the request.
                        Appointment a2 = Appointment.Bind(myService, r.addEv1.ID, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End, AppointmentSchema.IsMeeting));
                        if (a2 != null)
                        {
                            DateTime extendedEnd = a2.End;
                            // Example: an end of 11:00 with duree 20 becomes 11:20. Any seconds on
                            // the original end are kept, because this path does not rebuild the
                            // time.
                            extendedEnd = extendedEnd.AddMinutes(r.addEv1.duree);
                            DateTime newEnd = extendedEnd;
                            debugMess = debugMess + "Set end Time to " + newEnd.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
                            a2.End = newEnd;
                            // Updates and cancellations go to attendees only for meetings. Plain
                            // appointments are saved silently.
                            SendInvitationsOrCancellationsMode em = a2.IsMeeting ? SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy : SendInvitationsOrCancellationsMode.SendToNone;
                            // AlwaysOverwrite writes the new end even when the item was changed on
                            // the server after it was bound here, so the extension is never
                            // refused as a conflict.
                            a2.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                            AjouteDebugCleode(bat.id, "Room:" + r.name + " OK pour étrendre jusqu'à " + a2.End.ToShortTimeString());
                        }
                        else
                        {
                            AjouteDebugCleode(bat.id, "Room:" + r.name + " doit étendre booking, mais événement non trouvé");
                        }
                        // The request is cleared here after a successful update and also when the
                        // item is not found. When an exception is thrown, the catch clears it
                        // instead, so the request runs at most once.
                        r.addEv1 = null;
                    }
                }
                catch (Exception ex13)
                {
                    error = "addEv1 error:" + ex13.Message;
                    debugMess = debugMess + "addEv1 error:" + ex13.Message + "\r\n";
                    r.addEv1 = null;
                }

                // Queued actions run before FindAppointments, so the list fetched below already
                // reflects bookings, extensions and deletions made in this pass.
                if (gpl != null)
                {
                    // An empty list falls straight through to the appointment search without
                    // touching the loop.
                    if (gpl.Count > 0)
                    {
                        // Jobs run in list order, and each one binds its appointment again. Two
                        // jobs aimed at the same appointment therefore apply one after the other,
                        // and the second one starts from the result of the first.
                        for (int tt = 0; tt < gpl.Count; tt++)
                        {
                            GeneralParams gp = gpl[tt];
                            // Null entries in the list are skipped without any log line.
                            if (gp != null)
                            {
                                int thisID = 0;
                                try
                                {
                                    // int.Parse throws on empty, non-numeric or out-of-range text.
                                    // Such a job can match only a room whose id is 0.
                                    thisID = int.Parse(gp.command1);
                                }
                                catch
                                {
                                }
                                // This line is logged for every job in the list, including jobs
                                // meant for other rooms, which makes debugMess useful for seeing
                                // why a job did not match.
                                debugMess = debugMess + "configID: " + thisID + " idBElt:" + r.id + "\r\n";
                                // A job applies only to the room whose id matches command1 and
                                // whose name matches command2. A command1 that is not a number
                                // leaves thisID at 0.
                                if (thisID == r.id)
                                {
                                    // The try sits inside the id check, so only jobs for this room
                                    // id can raise the error1 message below.
                                    try
                                    {
                                        // The name comparison is exact and case-sensitive. A job
                                        // whose id matches but whose command2 differs even in case
                                        // is silently skipped.
                                        if (gp.command2 == r.name)
                                        {
                                            // var10 is set on the GeneralParams object inside gpl
                                            // itself. Whoever holds the list therefore sees the
                                            // job as done, and a job already at 1 is passed over.
                                            if (gp.var10 == 0)
                                            {
                                                // The job is marked done before any work starts. If
                                                // the action then fails, it is not run again on the
                                                // next poll.
                                                gp.var10 = 1;
                                                debugMess = debugMess + "getAppointments gereJobs doit faire:" + gp.command3 + "\r\n";
                                                AjouteDebug("getAppointments gereJobs doit faire:" + gp.command3);
                                                int pa = 0;
                                                try
                                                {
                                                    // A command3 that is empty or not a number leaves pa
                                                    // at 0 through the empty catch.
                                                    pa = int.Parse(gp.command3);
                                                }
                                                catch
                                                {
                                                }
                                                debugMess = debugMess + "getAppointments gereJobs doit faire1:" + pa + "\r\n";
                                                AjouteDebug("getAppointments gereJobs doit faire1:" + pa);
                                                if (pa == 0)
                                                {
                                                    if (gp.command3 == "01") pa = 1;
                                                    if (gp.command3 == "02") pa = 2;
                                                    if (gp.command3 == "03") pa = 3;
                                                    if (gp.command3 == "04") pa = 4;
                                                    if (gp.command3 == "05") pa = 5;
                                                    if (gp.command3 == "06") pa = 6;
                                                }
                                                // Action codes come from command3. 1 books now, 2
                                                // extends and rounds to a quarter hour, 3 ends now,
                                                // 4 deletes, 5 creates a full event, 6 extends with
                                                // chosen rounding, and 7 records a confirmation
                                                // code. An unparsed code stays 0 and falls to
                                                // default, so nothing is done.
                                                switch (pa)
                                                {
                                                    case 1: /* add event */
                                                        debugMess = debugMess + "must add event\r\n";
                                                        debugMess = debugMess + "room:" + r.name + " must add a Last Minute Booking event\r\n";
                                                        AjouteDebug("room:" + r.name + " must add a Last Minute Booking event");
                                                        // command2 has already been checked to equal r.name
                                                        // at this point, so the location written on the new
                                                        // booking is always this room's name.
                                                        string serviceLieu = gp.command2;
                                                        int lmbDur = 0;
                                                        try
                                                        {
                                                            // A command4 that is not a number gives a duration
                                                            // of 0. The event then ends at the next quarter hour
                                                            // at or after the current minute. Example: now 10:07
                                                            // gives an end of 10:15.
                                                            lmbDur = int.Parse(gp.command4);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        debugMess = debugMess + "try to create event for room=" + serviceLieu + " duration=" + lmbDur + " min\r\n";
                                                        DateTime n = DateTime.Now;
                                                        DateTime n1 = new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, 0);
                                                        // n is reused to hold the unrounded end, while n1
                                                        // keeps the truncated start for the Start property
                                                        // further down.
                                                        n = n1.AddMinutes(lmbDur);
                                                        DateTime next = n;
                                                        // The end is rounded up to the next quarter hour,
                                                        // while the start stays on the current minute.
                                                        // Example: now 10:07 with lmbDur 20 gives 10:27, and
                                                        // the end becomes 10:30. With lmbDur 0, a start
                                                        // already on a quarter (10:15) ends at that same
                                                        // minute.
                                                        if (n.Minute == 0)
                                                        {
                                                            next = new DateTime(n.Year, n.Month, n.Day, n.Hour, 0, 0);
                                                        }
                                                        if ((n.Minute > 0) && (n.Minute <= 15))
                                                        {
                                                            next = new DateTime(n.Year, n.Month, n.Day, n.Hour, 15, 0);
                                                        }
                                                        if ((n.Minute > 15) && (n.Minute <= 30))
                                                        {
                                                            next = new DateTime(n.Year, n.Month, n.Day, n.Hour, 30, 0);
                                                        }
                                                        if ((n.Minute > 30) && (n.Minute <= 45))
                                                        {
                                                            next = new DateTime(n.Year, n.Month, n.Day, n.Hour, 45, 0);
                                                        }
                                                        if (n.Minute > 45)
                                                        {
                                                            // Adding the hour before rebuilding carries the day,
                                                            // month and year across midnight.
                                                            n = n.AddHours(1);
                                                            next = new DateTime(n.Year, n.Month, n.Day, n.Hour, 0, 0);
                                                        }

                                                        Appointment myApp2 = new Appointment(myService);
                                                        // command5 carries the booker's name for the subject
                                                        // line. An empty value gives the plain title without
                                                        // a name.
                                                        if (gp.command5 != "")
                                                        {
                                                            myApp2.Subject = "Last Minute Booking by " + gp.command5;
                                                        }
                                                        else
                                                        {
                                                            myApp2.Subject = "Last Minute Booking";
                                                        }

                                                        // Unlike the addEv quick booking, no body is set on
                                                        // this event, and the subject comes from the job
                                                        // rather than from the building.
                                                        myApp2.Start = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, n1.Minute, 0);
                                                        myApp2.End = new DateTime(next.Year, next.Month, next.Day, next.Hour, next.Minute, 0);
                                                        myApp2.Location = serviceLieu;
                                                        // SendToNone saves the booking into the room
                                                        // calendar without mailing anyone.
                                                        myApp2.Save(AK_Calendar.Id, SendInvitationsMode.SendToNone);

                                                        break;
                                                    case 2: /* change date end event */
                                                        // In case 2, command4 carries the appointment id and
                                                        // command5 carries the minutes to add.
                                                        debugMess = debugMess + "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + "\r\n";
                                                        int duree1 = 0;
                                                        try
                                                        {
                                                            // A command5 that is not a number adds 0 minutes.
                                                            // The current end is then only rounded up to the
                                                            // quarter hour. Example: an end of 10:40 becomes
                                                            // 10:45.
                                                            duree1 = int.Parse(gp.command5);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        // The same reduced property set as the addEv1 path
                                                        // is loaded. IsMeeting is needed to pick the
                                                        // notification mode, and Start is needed for the
                                                        // modeSpecialPost duration test.
                                                        Appointment a2 = Appointment.Bind(myService, gp.command4, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End, AppointmentSchema.IsMeeting));
                                                        if (a2 != null)
                                                        {
                                                            DateTime extendedEnd = a2.End;
                                                            extendedEnd = extendedEnd.AddMinutes(duree1);
                                                            DateTime minuted = extendedEnd;
                                                            // The extended end is always rounded up to the next
                                                            // quarter hour. Seconds are dropped, and a minute
                                                            // already on :00 stays as it is. Example: end 10:50
                                                            // + 5 min = 10:55, which becomes 11:00.
                                                            if (extendedEnd.Minute == 0)
                                                            {
                                                                minuted = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 0, 0);
                                                            }
                                                            if ((extendedEnd.Minute > 0) && (extendedEnd.Minute <= 15))
                                                            {
                                                                minuted = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 15, 0);
                                                            }
                                                            if ((extendedEnd.Minute > 15) && (extendedEnd.Minute <= 30))
                                                            {
                                                                minuted = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 30, 0);
                                                            }
                                                            if ((extendedEnd.Minute > 30) && (extendedEnd.Minute <= 45))
                                                            {
                                                                minuted = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 45, 0);
                                                            }
                                                            if (extendedEnd.Minute > 45)
                                                            {
                                                                // The hour is added to the DateTime before it is
                                                                // rebuilt, so 23:50 rolls over to 00:00 of the next
                                                                // day instead of an invalid hour 24.
                                                                extendedEnd = extendedEnd.AddHours(1);
                                                                minuted = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 0, 0);
                                                            }
                                                            debugMess = debugMess + "Set end Time to " + minuted.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
                                                            a2.End = minuted;
                                                            // Meetings send the change to all attendees and keep
                                                            // a copy. Plain appointments are saved silently.
                                                            SendInvitationsOrCancellationsMode em = a2.IsMeeting ? SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy : SendInvitationsOrCancellationsMode.SendToNone;
                                                            if (p.modeSpecialPost)
                                                            {
                                                                DateTime appointmentEnd = a2.End;
                                                                // minuted is reused here to hold the start. From
                                                                // this point on it no longer holds the new end,
                                                                // which is already stored in a2.End.
                                                                minuted = a2.Start;
                                                                TimeSpan duration = appointmentEnd.Subtract(minuted);
                                                                // The cast truncates fractional seconds. A
                                                                // 300.9-second duration therefore counts as 300 and
                                                                // still falls within the delete limit.
                                                                int seconds = (int)duration.TotalSeconds;

                                                                // The absolute value makes an end before the start
                                                                // count as a short duration, so such an appointment
                                                                // is deleted rather than saved.
                                                                if (seconds < 0) seconds = -seconds;
                                                                // With modeSpecialPost, an end five minutes (300 s)
                                                                // or less from the start hard-deletes the
                                                                // appointment instead of updating it. The absolute
                                                                // value also treats an end before the start as
                                                                // short. Example: start 10:00, new end 10:04 is 240
                                                                // s, so the item is deleted.
                                                                if (seconds <= 300) // 5mn
                                                                {
                                                                    // HardDelete removes the item permanently instead of
                                                                    // moving it to a deleted-items folder.
                                                                    a2.Delete(DeleteMode.HardDelete);
                                                                }
                                                                else
                                                                {
                                                                    a2.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                a2.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                                                // The action is logged only in the normal path. With
                                                                // modeSpecialPost, cases 2 and 3 do not call
                                                                // handleActionsLogElt.
                                                                handleActionsLogElt(r, bat, Be, gp.command4);
                                                            }

                                                        }
                                                        else
                                                        {
                                                            debugMess = debugMess + "cannot get appointment\r\n";
                                                        }
                                                        break;
                                                    case 3: /* change date end event */
                                                        // In case 3, command4 carries the id of the
                                                        // appointment to end. No duration field is read.
                                                        debugMess = debugMess + "room:" + r.name + " must end event ID=" + gp.command4 + "\r\n";
                                                        AjouteDebug("room:" + r.name + " must end event ID=" + gp.command4);
                                                        Appointment a3 = Appointment.Bind(myService, gp.command4, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End, AppointmentSchema.IsMeeting));
                                                        if (a3 != null)
                                                        {
                                                            DateTime now = DateTime.Now;
                                                            // The current minute is taken from the server clock.
                                                            // Unlike case 5 and the listing, no room time-zone
                                                            // conversion is applied here.
                                                            DateTime minuted = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
                                                            // The end is set to the current minute. For a
                                                            // meeting that has not started yet, it becomes the
                                                            // start plus one minute, so the end never falls
                                                            // before the start.
                                                            if (a3.Start > minuted)
                                                            {
                                                                // Example: a meeting starting at 14:00, ended at
                                                                // 13:40, gets an end of 14:01, which is a 60-second
                                                                // meeting.
                                                                minuted = a3.Start.AddMinutes(1);
                                                            }
                                                            a3.End = minuted;
                                                            SendInvitationsOrCancellationsMode em = a3.IsMeeting ? SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy : SendInvitationsOrCancellationsMode.SendToNone;
                                                            // With modeSpecialPost, ending a meeting within five
                                                            // minutes of its start deletes it. A meeting that
                                                            // has not started yet always ends at start plus one
                                                            // minute, which is 60 seconds, so it is always
                                                            // deleted in this mode.
                                                            if (p.modeSpecialPost)
                                                            {
                                                                DateTime appointmentEnd = a3.End;
                                                                DateTime appointmentStart = a3.Start;
                                                                TimeSpan duration = appointmentEnd.Subtract(appointmentStart);
                                                                int seconds = (int)duration.TotalSeconds;
                                                                if (seconds < 0) seconds = -seconds;
                                                                if (seconds <= 300) // 5mn
                                                                {
                                                                    a3.Delete(DeleteMode.HardDelete);
                                                                }
                                                                else
                                                                {
                                                                    a3.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                a3.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                                                // In the normal path, the end change is logged
                                                                // against this room and building with the
                                                                // appointment id from command4.
                                                                handleActionsLogElt(r, bat, Be, gp.command4);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            debugMess = debugMess + "cannot get appointment\r\n";
                                                        }
                                                        break;
                                                    case 4: /* delete event */
                                                        // In case 4, command4 carries the id of the
                                                        // appointment to delete. Organizer and the extended
                                                        // property are loaded so that a cancellation mail
                                                        // can be prepared first.
                                                        debugMess = debugMess + "room:" + r.name + " must delete event ID=" + gp.command4 + "\r\n";
                                                        AjouteDebug("room:" + r.name + " must delete event ID=" + gp.command4);
                                                        // The extended property is requested so that the
                                                        // confirmation code and the author stored with the
                                                        // event can be read before the event disappears.
                                                        Appointment a4 = Appointment.Bind(myService, gp.command4, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End, AppointmentSchema.Organizer, _extendedPropEventId));
                                                        if (a4 != null)
                                                        {
                                                            try
                                                            {
                                                                // An item without extended properties only gets a
                                                                // trace line. It is still deleted after this block.
                                                                if ((a4.ExtendedProperties != null) && (a4.ExtendedProperties.Count > 0))
                                                                {
                                                                    string extName5 = "";
                                                                    for (int tt7 = 0; tt7 < a4.ExtendedProperties.Count; tt7++)
                                                                    {
                                                                        // When several extended properties share the
                                                                        // property set id, the last one read wins.
                                                                        if (a4.ExtendedProperties[tt7].PropertyDefinition.PropertySetId == _extendedPropEventId.PropertySetId)
                                                                        {
                                                                            extName5 = a4.ExtendedProperties[tt7].Value.ToString();

                                                                        }
                                                                    }
                                                                    if (extName5 != "")
                                                                    {
                                                                        TELREVEXRoomEventBDD rev5 = new TELREVEXRoomEventBDD();
                                                                        // Param1 must be set before putArgument1, which
                                                                        // reads it to fill confCode and authorEmail for the
                                                                        // tests below.
                                                                        rev5.Param1 = extName5;
                                                                        rev5.putArgument1();
                                                                        AjouteDebug("room:" + r.name + " extended=" + extName5 + " confCode=" + rev5.confCode);
                                                                        // A cancellation mail is queued only for events that
                                                                        // carry a confirmation code and an organizer
                                                                        // address. A non-empty authorEmail stored in the
                                                                        // extended property takes the place of the
                                                                        // organizer's address.
                                                                        if (rev5.confCode != "")
                                                                        {
                                                                            string subject95 = "";
                                                                            string orgName95 = "";
                                                                            string orgEmail95 = "";
                                                                            // Any failure while reading the subject or the
                                                                            // organizer is swallowed. The strings then stay
                                                                            // empty or only partly filled, and a mail still goes
                                                                            // out when a stored authorEmail provides an address.
                                                                            try
                                                                            {
                                                                                if (a4.Subject != null)
                                                                                    subject95 = a4.Subject;
                                                                                EmailAddress orga95 = a4.Organizer;
                                                                                if (orga95 != null)
                                                                                {
                                                                                    orgName95 += orga95.Name;
                                                                                    orgEmail95 += orga95.Address.ToString();
                                                                                }
                                                                            }
                                                                            catch
                                                                            {

                                                                            }
                                                                            // A non-empty authorEmail from the stored data
                                                                            // replaces the organizer address as the recipient.
                                                                            if (rev5.authorEmail != "")
                                                                            {
                                                                                orgEmail95 = rev5.authorEmail;
                                                                            }
                                                                            DateTime startTime95 = new DateTime(1900, 1, 1); ;
                                                                            DateTime endTime95 = new DateTime(1900, 1, 1);
                                                                            var debuttime95 = a4.Start;
                                                                            // These times come as the service returns them. No
                                                                            // room time-zone conversion is applied, unlike the
                                                                            // listing further down.
                                                                            startTime95 = Convert.ToDateTime(a4.Start);
                                                                            endTime95 = Convert.ToDateTime(a4.End);
                                                                            AjouteDebug("room:" + r.name + " organizerEMail=" + orgEmail95 + " subject=" + subject95 + " startt = " + startTime95.ToShortDateString() + " endt=" + endTime95.ToShortDateString());
                                                                            // Without any recipient address no mail job is
                                                                            // written. The delete below still happens.
                                                                            if (orgEmail95 != "")
                                                                            {
                                                                                GeneralParams gpAlerte = new GeneralParams();
                                                                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                                                                string stt = "Bonjour,<br/>";
                                                                                stt += "Votre réservation pour la salle " + r.name + "<br/>";
                                                                                stt += "du " + startTime95.ToString("yyyy-MM-dd HH:mm") + " au " + endTime95.ToString("yyyy-MM-dd HH:mm") + ",<br/>";
                                                                                stt += "Titre: " + subject95 + ",<br/>";
                                                                                stt += "A été automatiquement annulée, suite à l'absence de confirmation de votre part 15mn après le début de la réunion.<br/>";
                                                                                stt += "<br/>";
                                                                                stt += "Mail généré automatiquement par le serveur TVTools";
                                                                                // The mail job file name uses the last group of a
                                                                                // new GUID, so parallel jobs do not overwrite each
                                                                                // other.
                                                                                string guids55 = Guid.NewGuid().ToString();
                                                                                // The default GUID string has the 8-4-4-4-12 form,
                                                                                // so the substring keeps the final twelve hex digits
                                                                                // as the file-name suffix.
                                                                                int ii556 = guids55.LastIndexOf('-');
                                                                                if (ii556 != -1)
                                                                                {
                                                                                    guids55 = guids55.Substring(ii556 + 1);
                                                                                }
                                                                                // The mail is only written as a job file under the
                                                                                // jobs directory. Another process is expected to
                                                                                // pick it up and send it.
                                                                                string configFile = myTELREVEXHelper.TVToolsOptionsDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs\\mail_" + guids55 + ".xml";
                                                                                myTELREVEXHelper.creeTousDirectory(configFile);
                                                                                // The mail job reuses GeneralParams fields: command3
                                                                                // receives the recipient, command1 the subject line
                                                                                // and command2 the HTML body built above.
                                                                                gpAlerte.command3 = orgEmail95;
                                                                                string nameToUse55 = r.signageName;
                                                                                // The subject line prefers the room's signage name
                                                                                // and falls back to the room name when the signage
                                                                                // name is empty.
                                                                                if (nameToUse55 == "") nameToUse55 = r.name;
                                                                                gpAlerte.command1 = "Annulation Réservation salle " + nameToUse55;
                                                                                gpAlerte.command2 = stt;
                                                                                gpAlerte.var7 = 1;
                                                                                gpAlerte.write(configFile);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    AjouteDebug("room:" + r.name + " no extended property");
                                                                }
                                                            }
                                                            catch
                                                            {

                                                            }
                                                            // The delete is outside the mail try block. A
                                                            // failure while preparing the cancellation mail,
                                                            // which is swallowed by the empty catch, never
                                                            // prevents the delete.
                                                            a4.Delete(DeleteMode.HardDelete);
                                                        }
                                                        else
                                                        {
                                                            debugMess = debugMess + "cannot get appointment\r\n";
                                                        }
                                                        break;
                                                    case 5:
                                                        // Case 5 creates an event with explicit start and
                                                        // end times taken from command4 and command5, in the
                                                        // room's own time zone.
                                                        debugMess = debugMess + "must create a full event\r\n";
                                                        // command2 equals r.name here, as for case 1, so the
                                                        // new event's location is this room.
                                                        string salle5 = gp.command2;
                                                        debugMess = debugMess + "startDate " + gp.command4 + " enddate" + gp.command5 + "\r\n";
                                                        AjouteDebug("startDate " + gp.command4 + " enddate" + gp.command5);
                                                        System.Globalization.CultureInfo culture5 = new System.Globalization.CultureInfo("fr-FR");
                                                        // Dates must be exactly dd/MM/yyyy HH:mm, for
                                                        // example 30/06/2021 17:15. Any other form throws,
                                                        // which ends this job through the catch below.
                                                        // Because var10 is already 1, the job is not
                                                        // retried.
                                                        DateTime st5 = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", culture5); // v3 30/06/2021 17:15
                                                        DateTime en5 = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", culture5); // v3 30/06/2021 17:15
                                                        Appointment myApp5 = new Appointment(myService);
                                                        string eventSubject5 = "";
                                                        string name5 = "";
                                                        // command6 holds the subject, then '¤', then the
                                                        // booker's name. Without '¤', the whole value is the
                                                        // subject and no body is set.
                                                        int ike5 = gp.command6.IndexOf('¤');
                                                        if (ike5 != -1)
                                                        {
                                                            // Only the first '¤' splits the value. Example:
                                                            // "Budget¤Sales desk" gives the subject "Budget" and
                                                            // the body "reserved by Sales desk". Any later '¤'
                                                            // stays in the name part.
                                                            name5 = gp.command6.Substring(ike5 + 1);
                                                            eventSubject5 = gp.command6.Substring(0, ike5);
                                                        }
                                                        else
                                                        {
                                                            eventSubject5 = gp.command6;
                                                        }
                                                        myApp5.Subject = eventSubject5; // v3 30/06/2021 17:15
                                                        if (name5 != "")
                                                        {
                                                            myApp5.Body = "reserved by " + name5;
                                                        }
                                                        myApp5.Start = st5;

                                                        myApp5.End = en5;

                                                        // The entered times are taken as the room's own time
                                                        // zone and converted to the server's local time
                                                        // before saving. Example: for a room one hour ahead
                                                        // of the server, 10:00 is saved as 09:00.
                                                        if (Be.btimezoneStd != "")
                                                        {
                                                            // An unknown zone id makes FindSystemTimeZoneById
                                                            // throw here, before Save. The job then ends in the
                                                            // catch without creating the event.
                                                            TimeZoneInfo roomTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                                            TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
                                                            if ((roomTimeZone != null) && (localTimeZone != null))
                                                            {
                                                                // The kind is cleared to Unspecified because
                                                                // ConvertTimeToUtc throws when a Local-kind time is
                                                                // given with a zone other than the local one.
                                                                myApp5.Start = DateTime.SpecifyKind(myApp5.Start, DateTimeKind.Unspecified);
                                                                myApp5.End = DateTime.SpecifyKind(myApp5.End, DateTimeKind.Unspecified);
                                                                // ConvertTimeToUtc also throws for a time that does
                                                                // not exist in the room zone, such as one inside a
                                                                // spring-forward gap. Such a job ends in the catch
                                                                // without saving the event.
                                                                DateTime t3 = TimeZoneInfo.ConvertTimeToUtc(myApp5.Start, roomTimeZone);
                                                                myApp5.Start = TimeZoneInfo.ConvertTimeFromUtc(t3, localTimeZone);
                                                                t3 = TimeZoneInfo.ConvertTimeToUtc(myApp5.End, roomTimeZone);
                                                                myApp5.End = TimeZoneInfo.ConvertTimeFromUtc(t3, localTimeZone);

                                                            }
                                                        }


                                                        myApp5.Location = salle5;
                                                        // SendToNone stores the event in the room calendar
                                                        // without invitations, as the other creation paths
                                                        // do.
                                                        myApp5.Save(AK_Calendar.Id, SendInvitationsMode.SendToNone);
                                                        debugMess = debugMess + "room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + eventSubject5 + "\r\n";
                                                        AjouteDebug("room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + eventSubject5);


                                                        break;
                                                    case 6: /* change date end event with arrondi*/
                                                        // In case 6, command4 carries the appointment id,
                                                        // command5 the minutes to add and command6 the
                                                        // rounding step in minutes.
                                                        debugMess = debugMess + "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + " arrondi=" + gp.command6 + "\r\n";
                                                        int extraMinutes = 0;
                                                        int roundTo = 0;
                                                        try
                                                        {
                                                            extraMinutes = int.Parse(gp.command5);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        try
                                                        {
                                                            // A command6 that is not a number leaves roundTo at
                                                            // 0, which keeps the extended end exactly as
                                                            // computed.
                                                            roundTo = int.Parse(gp.command6);
                                                        }
                                                        catch
                                                        {
                                                        }
                                                        Appointment a26 = Appointment.Bind(myService, gp.command4, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End, AppointmentSchema.IsMeeting));
                                                        if (a26 != null)
                                                        {
                                                            DateTime extendedEnd = a26.End;
                                                            extendedEnd = extendedEnd.AddMinutes(extraMinutes);
                                                            // rrr116 starts as the unrounded end and is the
                                                            // value used when roundTo is 0. Any seconds of the
                                                            // original end then survive.
                                                            DateTime rrr116 = extendedEnd;
                                                            // roundTo = 0, which is also the value when
                                                            // command6 is not a number, keeps the extended end
                                                            // exactly. 15 uses the quarter-hour table; any other
                                                            // value uses the general rounding below.
                                                            if (roundTo != 0)
                                                            {
                                                                if (roundTo == 15)
                                                                {
                                                                    if (extendedEnd.Minute == 0)
                                                                    {
                                                                        rrr116 = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 0, 0);
                                                                    }
                                                                    else
                                                                    if ((extendedEnd.Minute > 0) && (extendedEnd.Minute <= 15))
                                                                    {
                                                                        rrr116 = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 15, 0);
                                                                    }
                                                                    else
                                                                    if ((extendedEnd.Minute > 15) && (extendedEnd.Minute <= 30))
                                                                    {
                                                                        rrr116 = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 30, 0);
                                                                    }
                                                                    else
                                                                    if ((extendedEnd.Minute > 30) && (extendedEnd.Minute <= 45))
                                                                    {
                                                                        rrr116 = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 45, 0);
                                                                    }
                                                                    else
                                                                    if (extendedEnd.Minute > 45)
                                                                    {
                                                                        extendedEnd = extendedEnd.AddHours(1);
                                                                        rrr116 = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, 0, 0);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    int mi = extendedEnd.Minute;
                                                                    // Rounds the minute up to the next multiple of
                                                                    // roundTo. Example: roundTo = 10 and minute 37
                                                                    // gives (37 + 9) / 10 * 10 = 40. A minute already on
                                                                    // a multiple stays put. If the result reaches 60, it
                                                                    // rolls into the next hour: minute 55 gives 60, so
                                                                    // the hour goes up by one and the minute becomes 0.
                                                                    int roundedMinute = (mi + roundTo - 1) / roundTo * roundTo;
                                                                    if (roundedMinute >= 60)
                                                                    {
                                                                        extendedEnd = extendedEnd.AddHours(1);
                                                                        roundedMinute = roundedMinute - 60;
                                                                    }
                                                                    // Seconds are always set to zero here. Any other
                                                                    // roundTo value also replaces the minute, so the
                                                                    // seconds of a.End are dropped.
                                                                    rrr116 = new DateTime(extendedEnd.Year, extendedEnd.Month, extendedEnd.Day, extendedEnd.Hour, roundedMinute, 0);
                                                                }
                                                            }
                                                            // Unlike case 2, this trace goes to AjouteDebug only
                                                            // when modeDebug is on, and it is not added to
                                                            // debugMess.
                                                            if (p.modeDebug) AjouteDebug("Set end Time to " + rrr116.ToString("yyyy-MM-dd HH:mm:ss"));
                                                            a26.End = rrr116;
                                                            SendInvitationsOrCancellationsMode em = a26.IsMeeting ? SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy : SendInvitationsOrCancellationsMode.SendToNone;
                                                            if (p.modeSpecialPost)
                                                            {
                                                                DateTime appointmentEnd = a26.End;
                                                                // rrr116 is reused here to hold the start, as
                                                                // minuted is in case 2. The new end is already
                                                                // stored in a26.End.
                                                                rrr116 = a26.Start;
                                                                TimeSpan duration = appointmentEnd.Subtract(rrr116);
                                                                int seconds = (int)duration.TotalSeconds;

                                                                if (seconds < 0) seconds = -seconds;
                                                                if (seconds <= 300) // 5mn
                                                                {
                                                                    a26.Delete(DeleteMode.HardDelete);
                                                                }
                                                                else
                                                                {
                                                                    a26.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Case 6 never calls handleActionsLogElt, in either
                                                                // mode.
                                                                a26.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            debugMess = debugMess + "cannot get appointment\r\n";
                                                        }
                                                        break;
                                                    case 7: /* code OK */
                                                        // The code in command4 is passed on with the room id
                                                        // and the tools directory. No calendar call is made
                                                        // for this action.
                                                        ajouteConfirmation(r.id, gp.command4, myTELREVEXHelper.TELREVEX.TVToolsDir);
                                                        break;
                                                    default:
                                                        break;

                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex3)
                                    {
                                        // error is overwritten by each failing job, so after the
                                        // loop it names only the last one that failed.
                                        error = "getAppointments error1:" + ex3.Message;
                                        // A failing job is logged and the loop moves on to the
                                        // next job. error keeps only the most recent message.
                                        debugMess = debugMess + "getAppointments error1:" + ex3.Message + "\r\n";
                                        AjouteDebug("getAppointments error1:" + ex3.Message);
                                    }


                                }

                            }
                        }

                    }
                }
            }
            catch (Exception ex2)
            {
                // Failures that escape the per-request and per-job handlers end up here. The pass
                // then continues with the appointment search below.
                error = "getAppointments error2:" + ex2.Message;
                debugMess = debugMess + "getAppointments error2:" + ex2.Message + "\r\n";
            }
            // This call is outside the try blocks, so an exception from FindAppointments leaves
            // the method.
            FindItemsResults<Appointment> AK_appointments = AK_Calendar.FindAppointments(cView);
            if (AK_appointments == null)
            {
                debugMess = debugMess + "AK_appointments is null! for room " + r.name + " for calendar " + r.calendarName + "\r\n";
                return;
            }
            // An empty result returns early, and r.tvtr gets nothing added for this range.
            if (AK_appointments.Items.Count == 0)
            {
                debugMess = debugMess + "no appointment!\r\n";
                return;
            }
            // The count reflects the items after this pass's jobs have run, but it is capped by
            // the view's maximum.
            debugMess = debugMess + "Count: " + AK_appointments.Items.Count.ToString() + "\r\n";
            PropertySet propertySet = new PropertySet(BasePropertySet.FirstClassProperties);
            propertySet.Add(ItemSchema.Body);
            // Bit 27 of Flags1 selects an HTML body here and also selects HTML handling of the
            // description further down. Both uses must read the same bit, or the text body would
            // be treated as HTML.
            bool modeBody = getBitFromValue(Be.Flags1, 27);
            if (modeBody) propertySet.RequestedBodyType = BodyType.HTML;
            else propertySet.RequestedBodyType = BodyType.Text;
            propertySet.Add(AppointmentSchema.AppointmentState);
            propertySet.Add(AppointmentSchema.MyResponseType);
            propertySet.Add(ItemSchema.Sensitivity);
            propertySet.Add(ItemSchema.Subject);
            propertySet.Add(ItemSchema.Id);
            propertySet.Add(AppointmentSchema.Start);
            propertySet.Add(AppointmentSchema.End);
            propertySet.Add(ItemSchema.LastModifiedTime);
            propertySet.Add(AppointmentSchema.Location);
            propertySet.Add(ItemSchema.Attachments);
            propertySet.Add(ItemSchema.Categories);
            propertySet.Add(AppointmentSchema.Organizer);
            propertySet.Add(AppointmentSchema.Resources);
            propertySet.Add(AppointmentSchema.RequiredAttendees);
            propertySet.Add(AppointmentSchema.OptionalAttendees);
            propertySet.Add(AppointmentSchema.IsRecurring);
            propertySet.Add(AppointmentSchema.AppointmentType);
            // The extended property must be in this set for ExtendedProperties to carry the packed
            // event data read in the loop.
            propertySet.Add(_extendedPropEventId);
            // All properties are loaded for every appointment in one batch request instead of one
            // request per item. The extended property is included so that confirmation data can be
            // read below.
            myService.LoadPropertiesForItems(AK_appointments, propertySet);

            string anonymous = string.Empty;
            // Each found appointment yields one TELREVEXRoomEvent. While building it, the loop may
            // update the item, shorten it or delete it on the server.
            foreach (Appointment app in AK_appointments)
            {

                TELREVEXRoomEvent rev = new TELREVEXRoomEvent();
                rev.room_name = r.name;
                rev.signage_name = r.signageName;
                if (rev.signage_name == "")
                    rev.signage_name = rev.room_name;
                rev.idEvent = app.Id.ToString();
                // rev.id takes the room id, not anything from the appointment, so every record
                // from this call carries the same id.
                rev.id = r.id;
                try
                {
                    if (app.Subject != null)
                        rev.name = app.Subject;
                    else
                        rev.name = "";
                }
                catch
                {
                    // A failure reading the subject leaves an empty name. The name rules below
                    // then treat it as having no prefix.
                    rev.name = "";
                }
                try
                {
                    // Private and confidential events show only "Confidential". This replaced name
                    // is what the prefix and number rules below then see.
                    if ((app.Sensitivity == Sensitivity.Private) || (app.Sensitivity == Sensitivity.Confidential))
                    {
                        rev.name = "Confidential";
                    }
                }
                catch
                {

                }
                TimeZoneInfo roomTimeZone = null;
                TimeZoneInfo localTimeZone = null;
                // This lookup is not inside a try. An unknown zone id therefore throws out of the
                // method on the first appointment, and nothing from this call is added to r.tvtr.
                if (Be.btimezoneStd != "")
                {
                    roomTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                    localTimeZone = TimeZoneInfo.Local;
                }
                try
                {
                    var debuttime = app.LastModifiedTime;
                    DateTime revdebutTime = Convert.ToDateTime(app.LastModifiedTime);
                    if ((roomTimeZone != null) && (localTimeZone != null))
                    {
                        // The reverse of the conversion used when creating events: the time is
                        // read in server local time and turned into room time for the display, so
                        // screens show the room's clock.
                        DateTime t4 = TimeZoneInfo.ConvertTimeToUtc(revdebutTime, localTimeZone);
                        revdebutTime = TimeZoneInfo.ConvertTimeFromUtc(t4, roomTimeZone);

                    }
                    // r.lastModified keeps the latest modification time seen across all of the
                    // room's appointments, in room time. It is never lowered.
                    if (r.lastModified < revdebutTime)
                        r.lastModified = revdebutTime;
                    if (app.Start != null)
                    {
                        DateTime refreshTime = Convert.ToDateTime(app.Start);
                        if ((roomTimeZone != null) && (localTimeZone != null))
                        {
                            DateTime t5 = TimeZoneInfo.ConvertTimeToUtc(refreshTime, localTimeZone);
                            refreshTime = TimeZoneInfo.ConvertTimeFromUtc(t5, roomTimeZone);
                        }
                        // The string form is the one shown on the display. The DateTime form is
                        // kept for the comparisons and for the mail text further down.
                        rev.start_time = refreshTime.ToString("yyyy-MM-dd HH:mm:ss");
                        rev.startTime = refreshTime;

                    }
                    else
                    {
                        // The string uses 1900-01-01 while the DateTime uses 2000-01-01. Only the
                        // DateTime value is tested later, by the inactivity check.
                        rev.start_time = "1900-01-01 00:00:00";
                        rev.startTime = new DateTime(2000, 1, 1);
                    }
                }
                catch
                {
                    // A failure while reading or converting the start sets the same markers as a
                    // missing start, so the inactivity check skips the item.
                    rev.start_time = "1900-01-01 00:00:00";
                    rev.startTime = new DateTime(2000, 1, 1);
                }
                try
                {
                    var debuttime = app.End;
                    if (app.End != null)
                    {
                        // The end is converted the same way as the start, so both display fields
                        // are in room time when a zone is set.
                        DateTime refreshTime = Convert.ToDateTime(app.End);
                        if ((roomTimeZone != null) && (localTimeZone != null))
                        {
                            DateTime t6 = TimeZoneInfo.ConvertTimeToUtc(refreshTime, localTimeZone);
                            refreshTime = TimeZoneInfo.ConvertTimeFromUtc(t6, roomTimeZone);
                        }
                        rev.end_time = refreshTime.ToString("yyyy-MM-dd HH:mm:ss");
                        rev.endTime = refreshTime;

                    }
                    else
                    {
                        rev.end_time = "1900-01-01 00:00:00";
                        rev.endTime = new DateTime(2000, 1, 1);
                    }
                }
                catch
                {
                    rev.end_time = "1900-01-01 00:00:00";
                    rev.endTime = new DateTime(2000, 1, 1);
                }
                string attendee = "";
                string author = "";
                string authorEMail = "";
                try
                {
                    // Organizer name and address go into author and authorMail. Both start empty
                    // and are only appended to, so a failure part way leaves them empty or partly
                    // filled.
                    EmailAddress organizer = app.Organizer;
                    if (organizer != null)
                    {
                        author += organizer.Name;
                        authorEMail += organizer.Address.ToString();
                    }
                    if ((app.Resources != null) && (app.Resources.Count > 0))
                    {
                        foreach (Attendee att in app.Resources)
                        {
                            if (attendee == "") attendee = att.Name;
                            else attendee = attendee + "," + att.Name;
                        }
                    }
                }
                catch
                {
                }
                rev.author = author;
                rev.authorMail = authorEMail;
                string categories = "";
                try
                {
                    // Categories are joined with commas in their stored order. Example: "Red" and
                    // "Client" give "Red,Client".
                    if ((app.Categories != null) && (app.Categories.Count > 0))
                    {
                        foreach (string cat in app.Categories)
                        {
                            if (categories == "") categories = cat;
                            else categories = categories + "," + cat;
                        }
                    }
                }
                catch
                {

                }
                rev.categories = categories;
                try
                {
                    // An empty or missing location leaves rev.location at whatever value the new
                    // record starts with.
                    if ((app.Location != null) && (app.Location != ""))
                    {
                        rev.location = app.Location;
                        debugMess = debugMess + "location:" + rev.location + "\r\n";
                    }
                }
                catch { }
                attendee = "";
                try
                {
                    if ((app.RequiredAttendees != null) && (app.RequiredAttendees.Count > 0))
                    {
                        foreach (Attendee att in app.RequiredAttendees)
                        {
                            if (attendee == "") attendee = att.Name;
                            else attendee = attendee + "," + att.Name;
                        }
                    }
                }
                catch
                {
                }
                // participants lists the required attendees first, then the optional ones,
                // comma-separated, by display name.
                rev.participants = attendee;
                attendee = "";
                try
                {
                    if ((app.OptionalAttendees != null) && (app.OptionalAttendees.Count > 0))
                    {
                        foreach (Attendee att in app.OptionalAttendees)
                        {
                            if (attendee == "") attendee = att.Name;
                            else attendee = attendee + "," + att.Name;
                        }
                    }
                }
                catch
                {
                }
                // Example: required attendees "A,B" and an optional attendee "C" give "A,B,C".
                // With no required attendees, only the optional names are kept.
                if (attendee != "")
                {
                    if (rev.participants != "") rev.participants = rev.participants + "," + attendee;
                    else rev.participants = attendee;
                }
                string description = "";
                try
                {
                    MessageBody text = app.Body;
                    if ((text != null) && (text.Text != null))
                    {
                        AjouteDebug("rev2.description on doit récupérer le lien teams pour les diffuseurs pour salle " + r.name);
                        // Bit 31 asks for the meeting join link. The link is cut from its start up
                        // to the first '>' and placed in alterName, independent of the
                        // description.
                        modeBody = getBitFromValue(Be.Flags1, 31); // vrai si get teams
                        if (modeBody)
                        {
                            string ss1 = text.Text;
                            int idd1 = ss1.IndexOf("https://teams.microsoft.com/l/meetup-join");
                            if (idd1 != -1)
                            {
                                ss1 = ss1.Substring(idd1);
                                AjouteDebug("rev2.description trouvé s=" + ss1);
                                // The cut keeps everything from the link start up to, but not
                                // including, the first '>' after it, so a closing quote just
                                // before that character stays in the value. When no '>' follows
                                // the link, alterName is not set.
                                idd1 = ss1.IndexOf('>');
                                if (idd1 != -1)
                                {
                                    ss1 = ss1.Substring(0, idd1);
                                    AjouteDebug("rev2.description récupère " + ss1);
                                    rev.alterName = ss1;
                                }
                            }
                        }
                        // modeBody was reused for bit 31 just above, so bit 27 is read again here
                        // before the description format is chosen.
                        modeBody = getBitFromValue(Be.Flags1, 27);
                        if (modeBody)
                        {
                            string ss = text.Text;
                            // In HTML mode, the description keeps the body from the first "<div"
                            // up to "</body". If no "<div" is found, the whole body is kept. The
                            // result is sent as a base64 data URI so the markup passes through as
                            // a single value.
                            int tagIndex = ss.IndexOf("<div");
                            if (tagIndex != -1)
                            {
                                ss = ss.Substring(tagIndex);
                                tagIndex = ss.IndexOf("</body");
                                if (tagIndex != -1)
                                {
                                    ss = ss.Substring(0, tagIndex);
                                }
                            }
                            // The markup is encoded as UTF-8 before base64, so accented text
                            // survives the round trip.
                            byte[] labelBytes1 = System.Text.Encoding.UTF8.GetBytes(ss);
                            string labelText1 = Convert.ToBase64String(labelBytes1);
                            description = "data:application/xml;base64," + labelText1;

                        }
                        else
                        {
                            description = text.Text.Trim();
                            // In text mode, everything from the first "________" run onward is
                            // dropped. A body that starts with it gives an empty description.
                            if (description.Contains("________"))
                            {
                                int iai = description.IndexOf("________");
                                if (iai != -1)
                                {
                                    if (iai != 0)
                                    {
                                        description = description.Substring(0, iai);
                                        description = description.Trim();
                                    }
                                    else
                                    {
                                        description = "";
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here is only traced. rev.description still gets whatever was
                    // assigned before the failure, which is usually the empty string.
                    debugMess = debugMess + "Exchange description error  for room " + r.name + " error=" + e.Message + "\r\n";
                }
                rev.description = description;
                try
                {
                    if (app.HasAttachments)
                    {
                        bool hasLogo1 = false;
                        // When a logo file exists for this booking element, only attachments whose
                        // names start with "logo" (case-insensitive) are kept.
                        string logoFile1 = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\logo_" + Be.idBElt + ".txt";
                        if (File.Exists(logoFile1))
                        {
                            AjouteDebug("logoFile detected");
                            hasLogo1 = true;
                        }
                        AttachmentCollection attCol = app.Attachments;
                        if (attCol != null)
                        {
                            int compteurt = 0;
                            // Only the first three attachments are examined, not the first three
                            // accepted. A skipped attachment uses up one of those positions.
                            for (int attIndex = 0; (attIndex < attCol.Count) && (attIndex < 3); attIndex++)
                            {
                                // With a logo file present, a non-file attachment makes eachItem
                                // null, and reading its name then throws. The catch below logs it
                                // and keeps the slots filled so far.
                                var eachItem = attCol[attIndex] as FileAttachment;
                                bool okZ = true;
                                if (hasLogo1)
                                {
                                    okZ = false;
                                    string s = eachItem.Name;
                                    s = s.ToLower();
                                    if (s.StartsWith("logo"))
                                    {
                                        okZ = true;
                                    }

                                }
                                if (okZ)
                                {
                                    string attachmentPath = downloadFileExchange(eachItem);
                                    if (attachmentPath != "")
                                    {
                                        // compteurt never goes past 2 here, because the loop stops
                                        // after three attachments.
                                        switch (compteurt)
                                        {
                                            case 0:
                                                rev.attName1 = eachItem.Name;
                                                rev.attachment1 = attachmentPath;
                                                break;
                                            case 1:
                                                rev.attName2 = eachItem.Name;
                                                rev.attachment2 = attachmentPath;
                                                break;
                                            case 2:
                                                rev.attName3 = eachItem.Name;
                                                rev.attachment3 = attachmentPath;
                                                break;
                                        }
                                    }
                                    // The slot counter advances even when the download returns an
                                    // empty string, so that slot stays empty and the next file
                                    // goes into the following one.
                                    compteurt++;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebug("room " + r.name + " att exception=" + e.Message);
                }
                // The value of the property identified by _extendedPropEventId holds packed event
                // data. putArgument1 unpacks it into status, link, sync, author, confirmation code
                // and visibility flags.
                string extName = "";
                if ((app.ExtendedProperties != null) && (app.ExtendedProperties.Count > 0))
                {
                    for (int tt = 0; tt < app.ExtendedProperties.Count; tt++)
                    {
                        // As in case 4, when several properties share the set id, the last one
                        // read wins.
                        if (app.ExtendedProperties[tt].PropertyDefinition.PropertySetId == _extendedPropEventId.PropertySetId)
                        {
                            extName = app.ExtendedProperties[tt].Value.ToString();

                        }
                    }
                }
                debugMess = debugMess + "Room: " + r.name + " Appointment:" + rev.name + " start_time: " + rev.start_time +
                     " end_time: " + rev.end_time + "\r\n";
                if (extName != "")
                {
                    TELREVEXRoomEventBDD rev3 = new TELREVEXRoomEventBDD();
                    rev3.Param1 = extName;
                    rev3.putArgument1();
                    rev.status = rev3.status;
                    rev.linked = rev3.linked;
                    rev.synchro = rev3.synchro;
                    rev.realAuthor = rev3.author;
                    // extented keeps the raw packed string, while the other fields hold the values
                    // unpacked from it.
                    rev.extented = rev3.Param1;
                    rev.confCode = rev3.confCode;
                    rev.doNotShow = rev3.doNotShow;
                    rev.anonymous = rev3.anonymous;
                    debugMess = debugMess + "Room: " + r.name + " synchro=" + rev.synchro + " extented=" + extName + "\r\n";
                }
                // recurrenceType is 1 for a series master, 2 for an occurrence and 3 for an
                // exception. Single appointments keep the default value.
                if ((app.AppointmentType == AppointmentType.RecurringMaster) || (app.AppointmentType == AppointmentType.Occurrence)
                    || (app.AppointmentType == AppointmentType.Exception))
                {
                    if (app.AppointmentType == AppointmentType.Occurrence)
                    {
                        rev.recurrenceType = 2;
                    }
                    if (app.AppointmentType == AppointmentType.Exception)
                    {
                        rev.recurrenceType = 3;

                    }
                    if (app.AppointmentType == AppointmentType.RecurringMaster)
                    {
                        rev.recurrenceType = 1;

                    }
                }



                #region codeConfiirmation
                // When the room requires confirmation and the event has no code yet, a new code is
                // generated and stored in the event's extended property. Any existing packed data
                // is kept. The organizer is then sent a mail job with the code. The whole block is
                // wrapped so that a failure here never stops the event from being listed.
                try
                {
                    if (r.codeConfirmation)
                    {

                        // rev.confCode was filled from the packed data above when that data
                        // existed. Only an event still without a code gets a new one here.
                        if (rev.confCode == "")
                        {
                            // The unique id is requested for a fixed user number, not for the
                            // organizer.
                            int userID = 100000000;
                            int uniqueID = myTELREVEXHelper.TELREVEX.telrevexEVW.createUniqueIDSQL(userID);
                            AjouteDebug("uniqueID:" + uniqueID + " for user:" + userID);
                            rev.confCode = uniqueID.ToString();
                            TELREVEXRoomEventBDD rev4 = new TELREVEXRoomEventBDD();
                            rev4.Param1 = extName;
                            rev4.putArgument1();
                            rev4.confCode = rev.confCode;
                            // The order matters: unpack, set the code, repack, and only then store
                            // Param1, so the saved string carries the new code with the old
                            // values.
                            rev4.faitArgument();
                            app.SetExtendedProperty(_extendedPropEventId, rev4.Param1);
                            // SendToNone saves the code on the room's copy without sending any
                            // update to attendees.
                            app.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                            AjouteDebug("uniqueID updated authorMail=" + rev.authorMail + " rev.author=" + rev4.author + " rev.authorEmail=" + rev4.authorEmail);
                            // A stored authorEmail takes the place of the organizer address for
                            // the confirmation mail.
                            if (rev4.authorEmail != "")
                            {
                                rev.authorMail = rev4.authorEmail;
                            }
                            if (rev.authorMail != "")
                            {
                                string stt = "Bonjour,<br/>";
                                stt += "Votre réservation pour la salle " + r.name + "<br/>";
                                // These times are the room-time values built above, so the mail
                                // matches the display, unlike the cancellation mail in case 4.
                                stt += "Du " + rev.startTime.ToString("yyyy-MM-dd HH:mm") + " au " + rev.endTime.ToString("yyyy-MM-dd HH:mm") + ",<br/>";
                                stt += "Titre: " + rev.name + ",<br/>";
                                stt += "a été effectuée<br/>";
                                stt += "Le code de réservation est: <br/>";
                                stt += uniqueID.ToString() + "<br/>";
                                stt += "<br/>";
                                stt += "Mail généré automatiquement par le serveur TVTools<br/>";
                                Guid g = Guid.NewGuid();
                                string guids = g.ToString();
                                int ii = guids.LastIndexOf('-');
                                // The default GUID format always contains hyphens, so this branch
                                // is always taken and a mail job is written.
                                if (ii != -1)
                                {
                                    guids = guids.Substring(ii + 1);
                                    string configFile = myTELREVEXHelper.TVToolsOptionsDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs\\mail_" + guids + ".xml";
                                    myTELREVEXHelper.creeTousDirectory(configFile);
                                    AjouteDebug("uniqueID configFile=" + configFile);
                                    GeneralParams gpAlerte = new GeneralParams();
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    // An address without '@' sends the mail to a fixed fallback
                                    // mailbox instead, with a note added to the body.
                                    if ((rev.authorMail != "") && (rev.authorMail.Contains("@")))
                                    {
                                        gpAlerte.command3 = rev.authorMail;
                                    }
                                    else
                                    {
                                        stt += "no authorMail...<br/>";
                                        gpAlerte.command3 = "notify@mailhost.example";
                                    }
                                    string nameToUse = r.signageName;
                                    if (nameToUse == "") nameToUse = r.name;
                                    gpAlerte.command1 = "Code de confirmation pour Réservation salle " + nameToUse;
                                    gpAlerte.command2 = stt;
                                    gpAlerte.var7 = 1;
                                    gpAlerte.write(configFile);
                                }
                            }
                        }

                    }
                }
                catch
                {
                }
                #endregion

                // With parfs, only events whose name starts with "0001" or "001" are shown, and
                // those digits are removed from the name. With parfsNot, such events are hidden.
                // parfsNot runs after parfs has already stripped the digits.
                bool addev = true;
                if (r.parfs)
                {
                    addev = false;

                    if (rev.name.StartsWith("0001"))
                    {
                        // Replace removes every occurrence of the digits, not only the prefix, and
                        // a space after them stays. Example: "0001 Réunion" becomes " Réunion".
                        rev.name = rev.name.Replace("0001", "");
                        addev = true;
                    }
                    if (rev.name.StartsWith("001"))
                    {
                        // This test sees the name already stripped by the one above. Example:
                        // "0001001X" first becomes "001X" and then "X".
                        rev.name = rev.name.Replace("001", "");
                        addev = true;
                    }


                }
                if (r.parfsNot)
                {
                    // Example: with both parfs and parfsNot set, "0001Meet" has already become
                    // "Meet", so it is shown rather than hidden.
                    if (rev.name.StartsWith("0001"))
                    {
                        addev = false;
                    }
                    if (rev.name.StartsWith("001"))
                    {
                        addev = false;
                    }

                }
                debugMess = debugMess + "r.parfs=" + r.parfs.ToString() + " r.parfsNot=" + r.parfsNot.ToString() + " doit=" + addev.ToString() + "\r\n";
                // With hasParfs, a leading number followed by a space is removed from the name:
                // "12 Réunion" becomes "Réunion". A leading "0" or a word that is not a number
                // stays in place.
                if (r.hasParfs)
                {
                    string n = rev.name;
                    int ii = n.IndexOf(' ');
                    if (ii != -1)
                    {
                        string n1 = n.Substring(0, ii);
                        n = n.Substring(ii + 1);
                        int ii1 = 0;
                        try
                        {
                            // Example: " Réunion" left by the parfs rule has its space at index 0.
                            // n1 is then empty, the parse fails, ii1 stays 0 and the name is kept
                            // unchanged.
                            ii1 = int.Parse(n1);
                        }
                        catch
                        {
                        }
                        if (ii1 != 0)
                        {
                            rev.name = n;
                        }
                    }
                }
                DateTime d2000 = new DateTime(2000, 1, 1);
                // Only appointments with a real start and end are checked for inactivity.
                // 2000-01-01 is the DateTime marker set above when a time could not be read, so
                // this test and those assignments must use the same value.
                if ((rev.endTime != d2000) && (rev.startTime != d2000))
                {
                    DateTime dn = DateTime.Now;
                    if ((roomTimeZone != null) && (localTimeZone != null))
                        dn = TimeZoneInfo.ConvertTimeFromUtc(TimeZoneInfo.ConvertTimeToUtc(dn, localTimeZone), roomTimeZone);
                    // Both ends are inclusive, so an appointment counts as running at its exact
                    // start and end minutes.
                    if ((dn >= rev.startTime) && (dn <= rev.endTime))
                    {
                        bool doitrefresh = false;
                        // This runs only while now lies between the start and end shown on the
                        // display. regardeSiDoitLibererSalle decides whether the room counts as
                        // unused.
                        bool doit = regardeSiDoitLibererSalle(r, bat, rev.startTime, ref doitrefresh);
                        if (doit)
                        {
                            AjouteDebug("must end appointment " + rev.name + " sur inactivité\r\n");
                            debugMess = debugMess + "must end appointment " + rev.name + " sur inactivité\r\n";
                            DateTime newEnd = DateTime.Now;
                            // The new end is the current minute with seconds dropped. If the start
                            // has seconds, the truncated minute can fall before it, which is why
                            // the start check follows. Example: start 10:00:30, now 10:00:45 gives
                            // 10:00:00, which is before the start, so the end becomes 10:01:30.
                            newEnd = new DateTime(newEnd.Year, newEnd.Month, newEnd.Day, newEnd.Hour, newEnd.Minute, 0);
                            if (app.Start > newEnd)
                            {
                                newEnd = app.Start.AddMinutes(1);
                            }
                            // The room is released by moving the end of the running meeting to
                            // now, not by deleting it. With modeSpecialPost, a result of five
                            // minutes or less is hard-deleted instead.
                            app.End = newEnd;
                            rev.end_time = newEnd.ToString("yyyy-MM-dd HH:mm:ss");
                            rev.endTime = newEnd;
                            // The occupied flag is written to the database only when it actually
                            // changes.
                            if (r.occupied)
                            {
                                r.occupied = false;
                                // RoomUpdateOccupiedSQL is called only on a true-to-false change,
                                // so repeated releases cause no extra database writes.
                                myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateOccupiedSQL(r.id, r.occupied);
                            }
                            // As in the job paths, meeting attendees are told about the shortened
                            // end, while plain appointments change silently.
                            SendInvitationsOrCancellationsMode em = app.IsMeeting ? SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy : SendInvitationsOrCancellationsMode.SendToNone;
                            if (p.modeSpecialPost)
                            {
                                DateTime appointmentEnd = app.End;
                                DateTime appointmentStart = app.Start;
                                TimeSpan duration = appointmentEnd.Subtract(appointmentStart);
                                int seconds = (int)duration.TotalSeconds;
                                if (seconds < 0) seconds = -seconds;
                                if (seconds <= 300) // 5mn
                                {
                                    app.Delete(DeleteMode.HardDelete);
                                }
                                else
                                {
                                    app.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                                }
                            }
                            else
                            {
                                app.Update(ConflictResolutionMode.AlwaysOverwrite, em);
                            }
                            // The trace shows the end now stored on the item. After a hard delete,
                            // that is the last value set before the deletion.
                            AjouteDebugCleode(bat.id, "Room:" + r.name + " doit libérer, termine à " + app.End.ToShortTimeString());
                            // A released meeting is left out of r.tvtr, so the display does not
                            // show it after its end has been moved.
                            addev = false;
                        }
                    }
                }
                // Auditorium handling applies only to rooms with these ids whose name starts with
                // "auditorium".
                bool auditorium = false;
                if (r.id == 152)
                {
                    // ToLower makes the prefix test case-insensitive, so "Auditorium A" matches as
                    // well as "auditorium a".
                    if (r.name.ToLower().StartsWith("auditorium"))
                    {
                        auditorium = true;
                    }
                }
                if (r.id == 153)
                {
                    if (r.name.ToLower().StartsWith("auditorium"))
                    {
                        auditorium = true;
                    }
                }
                if (r.id == 154)
                {
                    if (r.name.ToLower().StartsWith("auditorium"))
                    {
                        auditorium = true;
                    }
                }
                if (r.id == 166)
                {
                    if (r.name.ToLower().StartsWith("auditorium"))
                    {
                        auditorium = true;
                    }
                }
                if (r.id == 521)
                {
                    if (r.name.ToLower().StartsWith("auditorium"))
                    {
                        auditorium = true;
                    }
                }

                if (auditorium)
                {
                    AjouteDebug("!!!Auditorium détecté AppointmentState=" + app.AppointmentState.ToString() + " MyResponseType=" + app.MyResponseType.ToString() + " title=" + rev.name + " start" + rev.startTime.ToString() + " end=" + rev.endTime.ToString());
                    // For a tentative auditorium meeting, the optional attendees are searched for
                    // either booking mailbox. If that mailbox declined, the meeting is
                    // hard-deleted and not shown. The search stops at the first matching mailbox,
                    // whatever its response.
                    if ((app.AppointmentState.ToString() == "3") && (app.MyResponseType.ToString() == "Tentative"))
                    {
                        AjouteDebug("!!!Auditorium Tentative");
                        if (app.OptionalAttendees != null)
                        {
                            for (int attendeeIndex = 0; attendeeIndex < app.OptionalAttendees.Count; attendeeIndex++)
                            {
                                AjouteDebug("Optional attendee - " + app.OptionalAttendees[attendeeIndex].Address + ": " + app.OptionalAttendees[attendeeIndex].ResponseType.Value.ToString());
                                // The address comparison is exact and case-sensitive. An attendee
                                // listed with a different case does not match.
                                if ((app.OptionalAttendees[attendeeIndex].Address == "roombooking@first-site.example") || (app.OptionalAttendees[attendeeIndex].Address == "roombooking@second-site.example"))
                                {
                                    if (app.OptionalAttendees[attendeeIndex].ResponseType.Value.ToString() == "Decline")
                                    {
                                        AjouteDebug("!!!Auditorium Decline detected!!");
                                        try
                                        {
                                            // addev is cleared before Delete is tried. The booking
                                            // is therefore left off the display even if the delete
                                            // throws.
                                            addev = false;
                                            app.Delete(DeleteMode.HardDelete);
                                        }
                                        catch(Exception e)
                                        {
                                            AjouteDebug("!!! Auditorium Exception2: " + e.Message);
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("Optional attendee is null");
                        }
                    }
                }
                if (addev)
                {
                    // Both the name and the description are traced for every event that is kept,
                    // which is how the final filtering can be checked in debugMess.
                    debugMess = debugMess + "Add:" + rev.name + "\r\n";
                    debugMess = debugMess + "Add1:" + rev.description + "\r\n";

                    // Only events that passed the name rules, were not released for inactivity and
                    // were not removed as declined auditorium bookings reach the display list.
                    r.tvtr.Add(rev);
                }


            }

        }



    }
}
