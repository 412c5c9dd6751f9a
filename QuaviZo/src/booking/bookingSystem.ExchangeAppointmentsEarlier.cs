/*
 * Applies pending booking commands for one room to an Exchange calendar through the managed EWS
 * API, then reads that calendar back into the room's event list. The room's one-shot addEv and
 * addEv1 requests run first. Next come the GeneralParams jobs whose room id and name match; these
 * create, extend, shorten or delete appointments. Then the appointments between the two dates are
 * found, their properties loaded in one batch, and each is turned into a TELREVEXRoomEvent. An
 * event may be shortened or deleted on inactivity or a declined reservation; the rest are appended
 * to r.tvtr. Progress and failures accumulate in the debugMess and error strings passed by
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuaviZo.sources;
using System.Xml.XPath;
using System.IO;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Changes shared state as it goes: r.addEv and r.addEv1 are cleared, executed
        /// GeneralParams get var10 set to 1, r.lastModified can only grow, r.occupied may be
        /// cleared and r.tvtr receives the kept events. Each catch overwrites error, so it ends up
        /// holding only the most recent failure, while debugMess is appended to. Exceptions in the
        /// command phase are caught here. Those raised in the listing phase outside its local try
        /// blocks reach the caller. A null fId selects the mailbox's default calendar.
        /// </summary>
        public void getAppointments2(Microsoft.Exchange.WebServices.Data.ExchangeService myService,
            Microsoft.Exchange.WebServices.Data.FolderId fId,
            Room r, Batiment bat,
            TELREVEXBookingElt Be,
           bool doNotSaveID,
            List<GeneralParams> gpl, DateTime _StartDate, DateTime _EndDate, bool modeStats,
            ref string debugMess, ref string error)
        {
            debugMess += "getAppointments2E from " + _StartDate.ToLongDateString() + " to " + _EndDate.ToLongDateString() + "\r\n";
            // The view limits the later FindAppointments call to the window from _StartDate to
            // _EndDate and caps the number of items at p.maxEvents; it is built now but only used
            // after all commands have run.
            Microsoft.Exchange.WebServices.Data.CalendarView view = new Microsoft.Exchange.WebServices.Data.CalendarView(_StartDate, _EndDate, p.maxEvents);
            if (view == null)
            {
                debugMess += "view is null! for room " + r.name + " for calendar " + r.calendarName + "\r\n";
                return;
            }

            // Asking for ids only keeps the search light; the full property set is loaded
            // afterwards for all results in a single LoadPropertiesForItems call.
            view.PropertySet = new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.BasePropertySet.IdOnly);
            Microsoft.Exchange.WebServices.Data.CalendarFolder AK_Calendar;
            // With a folder id the given calendar is bound directly; otherwise the well-known
            // Calendar folder of the mailbox the service is connected to is used. Its Id is the
            // save target for every appointment created below.
            if (fId != null) AK_Calendar = Microsoft.Exchange.WebServices.Data.CalendarFolder.Bind(myService, fId);
            else AK_Calendar = Microsoft.Exchange.WebServices.Data.CalendarFolder.Bind(myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar, new Microsoft.Exchange.WebServices.Data.PropertySet());
            if (AK_Calendar == null)
            {
                debugMess += "AK_Calendar is null! for room " + r.name + " for calendar " + r.calendarName + "\r\n";
                return;
            }
            try
            {
                try
                {
                    // One-shot request stored on the room: create a booking that starts at the
                    // current minute and lasts addEv.duree minutes. Example: at 14:07:40 with
                    // duree 30 the appointment runs 14:07 to 14:37, with no quarter-hour rounding,
                    // unlike job kind 1.
                    if (r.addEv != null)
                    {
                        debugMess += "room:" + r.name + " must add a Last Minute Booking event (1)\r\n";
                        int duree = r.addEv.duree;

                        // Rebuilding the value from its parts drops seconds and milliseconds, so
                        // start and end sent to the server are whole minutes.
                        DateTime n = DateTime.Now;
                        DateTime dt = new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, 0);
                        DateTime dt2 = dt.AddMinutes(duree);

                        var appointment = new Microsoft.Exchange.WebServices.Data.Appointment(myService);
                        appointment.Subject = bat.cleodeEventSubject;
                        appointment.Body = "automatic reservation by BraraLin due to sensor activity";
                        appointment.Start = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
                        appointment.End = new DateTime(dt2.Year, dt2.Month, dt2.Day, dt2.Hour, dt2.Minute, 0);
                        appointment.Location = r.name;
                        // SendToNone saves the item into the room calendar without sending any
                        // invitation.
                        appointment.Save(AK_Calendar.Id, Microsoft.Exchange.WebServices.Data.SendInvitationsMode.SendToNone);
                        AjouteDebugCleode(bat.id, "Room:" + r.name + " OK pour créer booking from " + appointment.Start.ToShortTimeString() + " to " + appointment.End.ToShortTimeString());

                        // The request is cleared here after a successful save and also in the
                        // catch below, so it runs at most once; a failed creation is not retried.
                        r.addEv = null;
                    }
                }
                catch (Exception ex)
                {
                    error = "addEv error:" + ex.Message;
                    debugMess += "addEv error:" + ex.Message + "\r\n";
                    r.addEv = null;
                }

                try
                {
                    // One-shot extension request: the appointment whose id is addEv1.ID gets
                    // addEv1.duree minutes added to its current end, with no rounding. Example: an
                    // end of 15:00 with duree 20 becomes 15:20.
                    if (r.addEv1 != null)
                    {
                        debugMess += "room:" + r.name + " must add " + r.addEv1.duree.ToString() + " minutes for appointment ID=" + r.addEv1.ID + "\r\n";

                        // Find existing event
                        Microsoft.Exchange.WebServices.Data.Appointment eventx = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, r.addEv1.ID,
                            new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.ItemSchema.Subject,
                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start,
                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.End,
                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsMeeting));


                        if (eventx != null)
                        {
                            DateTime n1 = eventx.End;

                            n1 = n1.AddMinutes(r.addEv1.duree);
                            DateTime dt3 = n1;

                            debugMess += "Set end Time to " + dt3.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";

                            eventx.End = dt3;

                            Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone;
                            // Attendees are notified and a copy kept only when the item is a
                            // meeting; a plain appointment is updated silently. AlwaysOverwrite
                            // makes this write win over concurrent changes to the same item on the
                            // server.
                            if (eventx.IsMeeting) send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy;

                            eventx.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                send);




                            AjouteDebugCleode(bat.id, "Room:" + r.name + " OK pour étrendre jusqu'à " + eventx.End.ToShortTimeString());
                        }
                        else
                        {
                            AjouteDebugCleode(bat.id, "Room:" + r.name + " doit étendre booking, mais événement non trouvé");
                        }

                        // Cleared on the found and not-found paths and in the catch, so an
                        // extension is attempted once.
                        r.addEv1 = null;
                    }
                }
                catch (Exception ex)
                {
                    error = "addEv1 error:" + ex.Message;
                    debugMess += "addEv1 error:" + ex.Message + "\r\n";
                    r.addEv1 = null;
                }


                // Job dispatch. command1 holds the target room id as text, command2 the room name,
                // command3 the kind of action, and command4 to command6 its arguments. An entry is
                // executed only when it matches both this room's id and name and its var10 is
                // still 0.
                if (gpl != null && gpl.Count > 0)
                {

                    for (int i = 0; i < gpl.Count; i++)
                    {
                        GeneralParams gp = gpl[i];
                        if (gp != null)
                        {
                            int cfgID = 0;
                            try
                            {
                                // A non-numeric or empty command1 leaves cfgID at 0, so such an
                                // entry can only match a room whose id is 0.
                                cfgID = Int32.Parse(gp.command1);
                            }
                            catch { }
                            debugMess += "configID: " + cfgID.ToString() + " idBElt:" + r.id.ToString() + "\r\n";
                            if (cfgID == r.id)
                            {
                                try
                                {
                                    // command2 must equal r.name exactly, including case, and
                                    // var10 must still be 0.
                                    if (gp.command2 == r.name && gp.var10 == 0)
                                    {
                                        // The entry is marked before the action runs, so it counts
                                        // as consumed even if the action throws. Later calls of
                                        // this method, for this or any other room, skip it.
                                        gp.var10 = 1;

                                        debugMess += "getAppointments gereJobs doit faire:" + gp.command3 + "\r\n";
                                        AjouteDebug("getAppointments gereJobs doit faire:" + gp.command3);
                                        int kind = 0;
                                        try
                                        {
                                            // Int32.Parse accepts leading zeros, so "03" gives 3.
                                            // Unparsable text leaves kind at 0, and then the
                                            // string comparisons below decide. A kind outside 1 to
                                            // 7 matches no case, and the job is dropped without a
                                            // message.
                                            kind = Int32.Parse(gp.command3);
                                        }
                                        catch { }
                                        debugMess += "getAppointments gereJobs doit faire1:" + kind.ToString() + "\r\n";
                                        AjouteDebug("getAppointments gereJobs doit faire1:" + kind.ToString());
                                        if (kind == 0)
                                        {
                                            if (gp.command3 == "01") kind = 1;
                                            if (gp.command3 == "02") kind = 2;
                                            if (gp.command3 == "03") kind = 3;
                                            if (gp.command3 == "04") kind = 4;
                                            if (gp.command3 == "05") kind = 5;
                                            if (gp.command3 == "06") kind = 6;
                                        }

                                        switch (kind)
                                        {
                                            // Kind 1 creates a last-minute booking in this
                                            // calendar from the current minute for command4
                                            // minutes, with the end rounded up to a quarter hour.
                                            // When command5 is not empty it is appended to the
                                            // subject, and command2 becomes the location.
                                            case 1:
                                                debugMess += "must add event\r\n";

                                                debugMess += "room:" + r.name + " must add a Last Minute Booking event\r\n";
                                                AjouteDebug("room:" + r.name + " must add a Last Minute Booking event");
                                                string rName = gp.command2;
                                                int duree = 0;
                                                try
                                                {
                                                    // An unparsable duration stays 0, so the booking
                                                    // ends at the current minute rounded up to the next
                                                    // quarter hour.
                                                    duree = Int32.Parse(gp.command4);
                                                }
                                                catch { }
                                                debugMess += "try to create event for room=" + rName + " duration=" + duree.ToString() + " min\r\n";


                                                DateTime n = DateTime.Now;
                                                DateTime dt = new DateTime(n.Year, n.Month, n.Day, n.Hour, n.Minute, 0);
                                                // n is the raw end, and the chain below sets dt2 to
                                                // the first quarter-hour boundary at or after it.
                                                // Example: 09:52 plus 20 minutes gives 10:12, stored
                                                // as 10:15. 09:52 plus 5 gives 09:57, where minute >
                                                // 45 adds an hour and yields 10:00. An end of
                                                // exactly 10:30 stays 10:30.
                                                n = dt.AddMinutes(duree);
                                                DateTime dt2 = n;
                                                //must round because exchange service dont'accept not normalized date.
                                                if (n.Minute == 0)
                                                {
                                                    dt2 = new DateTime(n.Year, n.Month, n.Day, n.Hour, 0, 0);
                                                }
                                                if (n.Minute > 0 && n.Minute <= 15)
                                                {
                                                    dt2 = new DateTime(n.Year, n.Month, n.Day, n.Hour, 15, 0);
                                                }
                                                if (n.Minute > 15 && n.Minute <= 30)
                                                {
                                                    dt2 = new DateTime(n.Year, n.Month, n.Day, n.Hour, 30, 0);
                                                }
                                                if (n.Minute > 30 && n.Minute <= 45)
                                                {
                                                    dt2 = new DateTime(n.Year, n.Month, n.Day, n.Hour, 45, 0);
                                                }
                                                if (n.Minute > 45)
                                                {
                                                    n = n.AddHours(1);
                                                    dt2 = new DateTime(n.Year, n.Month, n.Day, n.Hour, 0, 0);
                                                }
                                                // Start uses the unrounded dt and End the rounded
                                                // dt2, so the booking can run up to 14 minutes
                                                // longer than command4 asks. Example: now 10:01 with
                                                // 30 minutes gives a raw 10:31, saved as 10:01 to
                                                // 10:45.
                                                var appointment = new Microsoft.Exchange.WebServices.Data.Appointment(myService);
                                                if (gp.command5 != "")
                                                {
                                                    appointment.Subject = "Last Minute Booking by " + gp.command5;
                                                }
                                                else
                                                {
                                                    appointment.Subject = "Last Minute Booking";
                                                }// Set the properties on the appointment object to create the appointment.
                                                appointment.Start = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
                                                appointment.End = new DateTime(dt2.Year, dt2.Month, dt2.Day, dt2.Hour, dt2.Minute, 0);
                                                appointment.Location = rName;
                                                appointment.Save(AK_Calendar.Id, Microsoft.Exchange.WebServices.Data.SendInvitationsMode.SendToNone);

                                                break;

                                            // Kind 2 extends the appointment whose id is command4
                                            // by command5 minutes and rounds the new end up to a
                                            // quarter hour, using the same boundaries as kind 1.
                                            // Example: an end of 11:00 plus 25 gives 11:25, stored
                                            // as 11:30.
                                            case 2:
                                                debugMess += "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + "\r\n";

                                                // Find existing event
                                                int add = 0;
                                                try
                                                {
                                                    // An unparsable command5 leaves add at 0, so the
                                                    // current end is only rounded up to the next quarter
                                                    // hour.
                                                    add = Int32.Parse(gp.command5);
                                                }
                                                catch { }
                                                // Only subject, start, end and the meeting flag are
                                                // loaded, which is all the update and the length
                                                // check below read.
                                                Microsoft.Exchange.WebServices.Data.Appointment event2 = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, gp.command4,
                                                new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.ItemSchema.Subject,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.End,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsMeeting));


                                                if (event2 != null)
                                                {
                                                    DateTime n1 = event2.End;

                                                    n1 = n1.AddMinutes(add);
                                                    DateTime dt3 = n1;
                                                    //must round because exchange service dont'accept not normalized date.
                                                    if (n1.Minute == 0)
                                                    {
                                                        dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 0, 0);
                                                    }
                                                    if (n1.Minute > 0 && n1.Minute <= 15)
                                                    {
                                                        dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 15, 0);
                                                    }
                                                    if (n1.Minute > 15 && n1.Minute <= 30)
                                                    {
                                                        dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 30, 0);
                                                    }
                                                    if (n1.Minute > 30 && n1.Minute <= 45)
                                                    {
                                                        dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 45, 0);
                                                    }
                                                    if (n1.Minute > 45)
                                                    {
                                                        n1 = n1.AddHours(1);
                                                        dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 0, 0);
                                                    }

                                                    debugMess += "Set end Time to " + dt3.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";

                                                    event2.End = dt3;
                                                    Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone;
                                                    if (event2.IsMeeting) send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy;

                                                    // When p.modeSpecialPost is set, an appointment
                                                    // whose new length is at most five minutes (absolute
                                                    // difference of 300 seconds or less) is hard-deleted
                                                    // instead of updated. Example: start 10:00 and end
                                                    // 10:05 give 300 seconds, so the item is deleted; an
                                                    // end of 10:06 gives 360 and it is updated.
                                                    if (p.modeSpecialPost)
                                                    {
                                                        DateTime t1 = event2.End;
                                                        DateTime t2 = event2.Start;
                                                        TimeSpan ts = t1.Subtract(t2);
                                                        int sec = (int)ts.TotalSeconds;
                                                        if (sec < 0) sec = -sec;
                                                        if (sec <= 5 * 60)
                                                        {
                                                            //on supprime l'event.
                                                            event2.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                                        }
                                                        else
                                                        {
                                                            event2.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                              send);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        event2.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                           send);
                                                        // handleActionsLogElt is called with the item id
                                                        // only on this normal path; the modeSpecialPost
                                                        // branch does not call it.
                                                        handleActionsLogElt(r, bat, Be, gp.command4);
                                                    }
                                                }
                                                else
                                                {
                                                    debugMess += "cannot get appointment\r\n";
                                                }
                                                break;


                                            // Kind 3 ends appointment command4 now. Its end
                                            // becomes the current minute, or one minute after its
                                            // start if it has not begun yet. Example: start 14:00
                                            // at 14:23:50 gives end 14:23; start 15:00 at 14:23
                                            // gives end 15:01.
                                            case 3:
                                                debugMess += "room:" + r.name + " must end event ID=" + gp.command4 + "\r\n";
                                                AjouteDebug("room:" + r.name + " must end event ID=" + gp.command4);
                                                Microsoft.Exchange.WebServices.Data.Appointment event3 = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, gp.command4,
                                                new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.ItemSchema.Subject,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.End,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsMeeting));


                                                if (event3 != null)
                                                {
                                                    DateTime n1 = DateTime.Now;
                                                    n1 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, n1.Minute, 0);
                                                    if (event3.Start > n1)
                                                    {
                                                        n1 = event3.Start.AddMinutes(1);
                                                    }
                                                    event3.End = n1;

                                                    Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone;
                                                    if (event3.IsMeeting) send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy;

                                                    // Same five-minute rule as kind 2. Example: an
                                                    // appointment from 14:00 ended at 14:04 is removed
                                                    // entirely in modeSpecialPost mode, while one ended
                                                    // at 14:30 is updated.
                                                    if (p.modeSpecialPost)
                                                    {
                                                        DateTime t1 = event3.End;
                                                        DateTime t2 = event3.Start;
                                                        TimeSpan ts = t1.Subtract(t2);
                                                        int sec = (int)ts.TotalSeconds;
                                                        if (sec < 0) sec = -sec;
                                                        if (sec <= 5 * 60)
                                                        {
                                                            //on supprime l'event.
                                                            event3.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                                        }
                                                        else
                                                        {
                                                            event3.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                              send);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        event3.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                           send);
                                                        handleActionsLogElt(r, bat, Be, gp.command4);
                                                    }
                                                }
                                                else
                                                {
                                                    debugMess += "cannot get appointment\r\n";
                                                }

                                                break;

                                            // Kind 4 hard-deletes appointment command4. If it
                                            // carries this system's extended property with a
                                            // confirmation code, a French cancellation notice is
                                            // first queued as a mail job file, addressed to the
                                            // organizer or to the stored author address.
                                            case 4:
                                                debugMess += "room:" + r.name + " must delete event ID=" + gp.command4 + "\r\n";
                                                AjouteDebug("room:" + r.name + " must delete event ID=" + gp.command4);
                                                // Organizer and _extendedPropEventId are loaded as
                                                // well, because the notice needs the organizer's
                                                // name and address and the stored event data.
                                                Microsoft.Exchange.WebServices.Data.Appointment event4 = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, gp.command4,
                                                new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.ItemSchema.Subject,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.End,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.Organizer,
                                                _extendedPropEventId));


                                                if (event4 != null)
                                                {
                                                    try
                                                    {
                                                        // When several extended properties belong to the
                                                        // property set of _extendedPropEventId, the last one
                                                        // in the collection is used.
                                                        if (event4.ExtendedProperties != null && event4.ExtendedProperties.Count > 0)
                                                        {
                                                            string extended = "";
                                                            for (int a = 0; a < event4.ExtendedProperties.Count; a++)
                                                            {


                                                                if (event4.ExtendedProperties[a].PropertyDefinition.PropertySetId == _extendedPropEventId.PropertySetId)
                                                                {
                                                                    extended = event4.ExtendedProperties[a].Value.ToString();

                                                                }
                                                            }
                                                            if (extended != "")
                                                            {
                                                                TELREVEXRoomEventBDD rev = new TELREVEXRoomEventBDD();
                                                                rev.Param1 = extended;
                                                                rev.putArgument1();
                                                                AjouteDebug("room:" + r.name + " extended=" + extended + " confCode=" + rev.confCode);

                                                                // After putArgument1 has processed the stored text,
                                                                // only an event whose confCode is non-empty gets a
                                                                // notice; otherwise the item is just deleted below.
                                                                if (rev.confCode != "")
                                                                {
                                                                    //on va annuler le booking.
                                                                    string title = "";
                                                                    string display = "";
                                                                    string email = "";
                                                                    // Failures while reading the subject or organizer
                                                                    // are swallowed, so the notice is still built from
                                                                    // whatever was read.
                                                                    try
                                                                    {
                                                                        if (event4.Subject != null) title = event4.Subject;
                                                                        Microsoft.Exchange.WebServices.Data.EmailAddress organizer1 = event4.Organizer;
                                                                        if (organizer1 != null)
                                                                        {
                                                                            display += organizer1.Name;
                                                                            email += organizer1.Address.ToString();
                                                                        }

                                                                    }
                                                                    catch { }

                                                                    // A stored authorEmail takes precedence over the
                                                                    // organizer's address as recipient.
                                                                    if (rev.authorEmail != "")
                                                                    {
                                                                        email = rev.authorEmail;
                                                                    }
                                                                    // The times in the notice are those returned by the
                                                                    // service, without the Be.btimezoneStd shift that
                                                                    // the listing phase applies.
                                                                    DateTime startt = new DateTime(1900, 1, 1);
                                                                    DateTime endt = new DateTime(1900, 1, 1);
                                                                    object h = event4.Start;
                                                                    DateTime hh = Convert.ToDateTime(event4.Start);
                                                                    startt = hh;
                                                                    object h1 = event4.End;
                                                                    DateTime h2 = Convert.ToDateTime(event4.End);
                                                                    endt = h2;
                                                                    AjouteDebug("room:" + r.name + " organizerEMail=" + email + " subject=" + title + " startt = " + startt.ToShortDateString() + " endt=" + endt.ToShortDateString());
                                                                    if (email != "")
                                                                    {
                                                                        GeneralParams gp1 = new GeneralParams();
                                                                        System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("fr-FR");
                                                                        string bodyMail = "Bonjour,<br/>";
                                                                        bodyMail += "Votre réservation pour la salle " + r.name + "<br/>";
                                                                        bodyMail += "du " + startt.ToString("yyyy-MM-dd HH:mm") + " au " + endt.ToString("yyyy-MM-dd HH:mm") + ",<br/>";
                                                                        bodyMail += "Titre: " + title + ",<br/>";
                                                                        bodyMail += "A été automatiquement annulée, suite à l'absence de confirmation de votre part 15mn après le début de la réunion.<br/>";
                                                                        bodyMail += "<br/>";
                                                                        bodyMail += "Mail généré automatiquement par le serveur BraraLin";


                                                                        Guid g;

                                                                        // The job file is named after the last
                                                                        // hyphen-separated group of a new GUID (twelve hex
                                                                        // digits in the default format), so that each notice
                                                                        // gets its own file in the jobs folder under
                                                                        // BraraLinOptionsDir.
                                                                        g = Guid.NewGuid();
                                                                        string ss = g.ToString();
                                                                        int iP = ss.LastIndexOf('-');
                                                                        if (iP != -1)
                                                                        {
                                                                            ss = ss.Substring(iP + 1);
                                                                        }
                                                                        string configFile = myTELREVEXHelper.BraraLinOptionsDir + @"\prive" + @"\dotNET\QuaviZoScanner\jobs\mail_" + ss + ".xml";
                                                                        myTELREVEXHelper.creeTousDirectory(configFile);
                                                                        // The job record carries the recipient in command3,
                                                                        // a title naming the room's signage name (or its
                                                                        // name when that is empty) in command1, the HTML
                                                                        // body in command2, and var7 set to 1.
                                                                        gp1.command3 = email;
                                                                        string signageName = r.signageName;
                                                                        if (signageName == "") signageName = r.name;
                                                                        gp1.command1 = "Annulation Réservation salle " + signageName;
                                                                        gp1.command2 = bodyMail;
                                                                        gp1.var7 = 1;
                                                                        gp1.write(configFile);
                                                                    }


                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            AjouteDebug("room:" + r.name + " no extended property");
                                                        };
                                                    }
                                                    catch { }

                                                    // The delete sits after the try around the notice
                                                    // step, so it runs even when queuing the mail
                                                    // failed; only a failing delete reaches the per-job
                                                    // catch.
                                                    event4.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                                }
                                                else
                                                {
                                                    debugMess += "cannot get appointment\r\n";
                                                }

                                                break;

                                            // Kind 5 creates a full appointment from explicit
                                            // times. command4 and command5 give start and end, and
                                            // command6 gives the subject and optionally who booked
                                            // it.
                                            case 5:
                                                debugMess += "must create a full event\r\n";
                                                string rName1 = gp.command2;

                                                debugMess += "startDate " + gp.command4 + " enddate" + gp.command5 + "\r\n";
                                                AjouteDebug("startDate " + gp.command4 + " enddate" + gp.command5);
                                                System.Globalization.CultureInfo enUS4 = new System.Globalization.CultureInfo("fr-FR");
                                                // ParseExact requires exactly two-digit day and
                                                // month, a four-digit year, then a space and a
                                                // 24-hour time with minutes. Any other layout
                                                // throws, so this job ends in the per-job catch and
                                                // no appointment is created.
                                                DateTime dd1 = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", enUS4);
                                                DateTime dd2 = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", enUS4);

                                                Microsoft.Exchange.WebServices.Data.Appointment appointment1 = new Microsoft.Exchange.WebServices.Data.Appointment(myService);
                                                string subject = "";
                                                string personReservePar = "";
                                                // command6 is split at the first '¤': the text
                                                // before is the subject, the text after is written
                                                // into the body. Example: "Budget¤Team A" gives
                                                // subject "Budget" and body "reserved by Team A".
                                                // Without the separator, the whole string is the
                                                // subject and no body is set.
                                                int idex = gp.command6.IndexOf('¤');
                                                if (idex != -1)
                                                {
                                                    personReservePar = gp.command6.Substring(idex + 1);
                                                    subject = gp.command6.Substring(0, idex);
                                                }
                                                else
                                                {
                                                    subject = gp.command6;
                                                }
                                                appointment1.Subject = subject;
                                                if (personReservePar != "")
                                                {
                                                    appointment1.Body = "reserved by " + personReservePar;
                                                }// Set the properties on the appointment object to create the appointment.
                                                appointment1.Start = dd1;
                                                appointment1.End = dd2;
                                                // When Be.btimezoneStd names a zone, the parsed
                                                // times are read as wall-clock times in that zone
                                                // and converted into this machine's local zone
                                                // before saving. Example: with that zone two hours
                                                // ahead of local, 10:00 becomes 08:00 local.
                                                // FindSystemTimeZoneById throws for an unknown id,
                                                // which aborts the job.
                                                if (Be.btimezoneStd != "")
                                                {
                                                    System.TimeZoneInfo outlookTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                                    System.TimeZoneInfo localTimeZone = TimeZoneInfo.Local;
                                                    if (outlookTimeZone != null && localTimeZone != null)
                                                    {
                                                        // Marking the values Unspecified lets
                                                        // ConvertTimeToUtc interpret them in
                                                        // outlookTimeZone. A Local kind combined with a
                                                        // non-local source zone would make that call throw.
                                                        appointment1.Start = DateTime.SpecifyKind(appointment1.Start, DateTimeKind.Unspecified);
                                                        appointment1.End = DateTime.SpecifyKind(appointment1.End, DateTimeKind.Unspecified);
                                                        DateTime convertedStart = TimeZoneInfo.ConvertTimeToUtc(appointment1.Start, outlookTimeZone);
                                                        appointment1.Start = TimeZoneInfo.ConvertTimeFromUtc(convertedStart, localTimeZone);
                                                        convertedStart = TimeZoneInfo.ConvertTimeToUtc(appointment1.End, outlookTimeZone);
                                                        appointment1.End = TimeZoneInfo.ConvertTimeFromUtc(convertedStart, localTimeZone);
                                                    }
                                                }
                                                appointment1.Location = rName1;
                                                // As with the other creations, the item is saved
                                                // without invitations and with command2 as its
                                                // location.
                                                appointment1.Save(AK_Calendar.Id, Microsoft.Exchange.WebServices.Data.SendInvitationsMode.SendToNone);
                                                debugMess += "room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + subject + "\r\n";
                                                AjouteDebug("room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + subject);

                                                break;

                                            // Kind 6 extends appointment command4 by command5
                                            // minutes and rounds the new end according to
                                            // command6. 0 keeps the exact time, seconds included.
                                            // 15 uses the quarter-hour chain, and any other value
                                            // rounds the minute up to a multiple of that step.
                                            case 6:
                                                debugMess += "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + " arrondi=" + gp.command6 + "\r\n";

                                                // Find existing event
                                                int add1 = 0;
                                                int arrondi = 0;
                                                try
                                                {
                                                    add1 = Int32.Parse(gp.command5);
                                                }
                                                catch { }
                                                try
                                                {
                                                    // An unparsable command6 leaves arrondi at 0, so the
                                                    // end is not rounded at all.
                                                    arrondi = Int32.Parse(gp.command6);
                                                }
                                                catch { }
                                                Microsoft.Exchange.WebServices.Data.Appointment event6 = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, gp.command4,
                                                new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.ItemSchema.Subject,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.End,
                                                Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsMeeting));


                                                if (event6 != null)
                                                {
                                                    DateTime n1 = event6.End;

                                                    n1 = n1.AddMinutes(add1);
                                                    DateTime dt3 = n1;
                                                    //must round because exchange service dont'accept not normalized date.
                                                    if (arrondi != 0)
                                                    {
                                                        if (arrondi == 15)
                                                        {



                                                            if (n1.Minute == 0)
                                                            {
                                                                dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 0, 0);
                                                            }
                                                            if (n1.Minute > 0 && n1.Minute <= 15)
                                                            {
                                                                dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 15, 0);
                                                            }
                                                            if (n1.Minute > 15 && n1.Minute <= 30)
                                                            {
                                                                dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 30, 0);
                                                            }
                                                            if (n1.Minute > 30 && n1.Minute <= 45)
                                                            {
                                                                dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 45, 0);
                                                            }
                                                            if (n1.Minute > 45)
                                                            {
                                                                n1 = n1.AddHours(1);
                                                                dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, 0, 0);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //we use arrondi
                                                            int rMinute = (n1.Minute + arrondi - 1) / arrondi * arrondi;
                                                            // The integer expression rounds the minute up to the
                                                            // step. Example with a step of 10: minute 43 gives
                                                            // (43+9)/10*10 = 50, and minute 40 stays 40. Minute
                                                            // 55 gives 60, which rolls over to minute 0 of the
                                                            // next hour. Seconds are dropped whenever a step is
                                                            // used.
                                                            if (rMinute >= 60)
                                                            {
                                                                n1 = n1.AddHours(1);
                                                                rMinute -= 60;
                                                            }
                                                            dt3 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, rMinute, 0);
                                                        }
                                                    }
                                                    // This trace goes to AjouteDebug only in debug mode,
                                                    // whereas kinds 2 and 3 always write it to
                                                    // debugMess.
                                                    if (p.modeDebug) AjouteDebug("Set end Time to " + dt3.ToString("yyyy-MM-dd HH:mm:ss"));

                                                    event6.End = dt3;
                                                    Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone;
                                                    if (event6.IsMeeting) send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy;

                                                    // Same five-minute delete rule as kinds 2 and 3;
                                                    // kind 6 calls handleActionsLogElt in neither
                                                    // branch.
                                                    if (p.modeSpecialPost)
                                                    {
                                                        DateTime t1 = event6.End;
                                                        DateTime t2 = event6.Start;
                                                        TimeSpan ts = t1.Subtract(t2);
                                                        int sec = (int)ts.TotalSeconds;
                                                        if (sec < 0) sec = -sec;
                                                        if (sec <= 5 * 60)
                                                        {
                                                            //on supprime l'event.
                                                            event6.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                                        }
                                                        else
                                                        {
                                                            event6.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                              send);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        event6.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                           send);
                                                    }
                                                }
                                                else
                                                {
                                                    debugMess += "cannot get appointment\r\n";
                                                }

                                                break;

                                            case 7:
                                                // Kind 7 only passes the room id, command4 and the
                                                // BraraLinDir folder to ajouteConfirmation; it makes
                                                // no Exchange call here.
                                                ajouteConfirmation(r.id, gp.command4, myTELREVEXHelper.TELREVEX.BraraLinDir);
                                                break;

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failing job is recorded and the loop moves on to the next
                                    // entry. The failed entry keeps var10 = 1 and is not retried.
                                    error = "getAppointments error1:" + ex.Message;
                                    debugMess += "getAppointments error1:" + ex.Message + "\r\n";
                                    AjouteDebug("getAppointments error1:" + ex.Message);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches only failures outside the per-request and per-job try blocks; the
                // listing phase below still runs afterwards.
                error = "getAppointments error2:" + ex.Message;
                debugMess += "getAppointments error2:" + ex.Message + "\r\n";
            }

            // The search runs after all commands, so appointments just created, changed or deleted
            // are reflected in the events read back.
            Microsoft.Exchange.WebServices.Data.FindItemsResults<Microsoft.Exchange.WebServices.Data.Appointment> AK_appointments = AK_Calendar.FindAppointments(view);
            if (AK_appointments == null)
            {
                debugMess += "AK_appointments is null! for room " + r.name + " for calendar " + r.calendarName + "\r\n";
                return;
            }
            if (AK_appointments.Items.Count == 0) // otherwise PropertySet crash => must be done after...
            {
                // Returning here leaves r.tvtr unchanged by this call.
                debugMess += "no appointment!\r\n";
                return;
            }
            debugMess += "Count: " + AK_appointments.Items.Count.ToString() + "\r\n";
            // The property set adds the body, the listed fields and _extendedPropEventId to the
            // first-class properties, so this system's stored data comes back with each item.
            Microsoft.Exchange.WebServices.Data.PropertySet propertySet = new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.BasePropertySet.FirstClassProperties);


            propertySet.AddRange(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[]
                {
            Microsoft.Exchange.WebServices.Data.ItemSchema.Body

            });

            // Bit 27 of Be.Flags1, read through getBitFromValue, decides whether bodies come back
            // as HTML or plain text. The same bit later picks how the description is built, so the
            // two stay consistent.
            bool useHtml = getBitFromValue(Be.Flags1, 27);
            if (useHtml)
            {
                propertySet.RequestedBodyType = Microsoft.Exchange.WebServices.Data.BodyType.HTML;
            }
            else
            {
                propertySet.RequestedBodyType = Microsoft.Exchange.WebServices.Data.BodyType.Text;
            }



            propertySet.AddRange(new Microsoft.Exchange.WebServices.Data.PropertyDefinitionBase[]
                {

            Microsoft.Exchange.WebServices.Data.AppointmentSchema.AppointmentState,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.MyResponseType,
            Microsoft.Exchange.WebServices.Data.ItemSchema.Sensitivity,
            Microsoft.Exchange.WebServices.Data.ItemSchema.Subject,
            Microsoft.Exchange.WebServices.Data.ItemSchema.Id,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.End,
           Microsoft.Exchange.WebServices.Data.ItemSchema.LastModifiedTime,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.Location,
            Microsoft.Exchange.WebServices.Data.ItemSchema.Attachments,
            Microsoft.Exchange.WebServices.Data.ItemSchema.Categories,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.Organizer,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.Resources,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.RequiredAttendees,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.OptionalAttendees,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.IsRecurring,
            Microsoft.Exchange.WebServices.Data.AppointmentSchema.AppointmentType,
            _extendedPropEventId
                });
            // One batched call fills every found item with propertySet; the per-item reads below
            // use these loaded values.
            myService.LoadPropertiesForItems(AK_appointments, propertySet);
            string room_id = string.Empty;
            foreach (Microsoft.Exchange.WebServices.Data.Appointment ap in AK_appointments)
            {
                // Each appointment becomes one TELREVEXRoomEvent carrying the room's id and names
                // plus the Exchange item id; signage_name falls back to the room name when empty.
                TELREVEXRoomEvent ev = new TELREVEXRoomEvent();
                ev.room_name = r.name;
                ev.signage_name = r.signageName;
                if (ev.signage_name == "") ev.signage_name = ev.room_name;
                ev.idEvent = ap.Id.ToString();
                ev.id = r.id;
                try
                {
                    if (ap.Subject != null) ev.name = ap.Subject;
                    else ev.name = "";
                }
                catch
                {
                    ev.name = "";
                }
                try
                {
                    // Confidential and private items show the fixed name "Confidential"; this runs
                    // after the subject is read, so it replaces it.
                    if (ap.Sensitivity == Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential || ap.Sensitivity == Microsoft.Exchange.WebServices.Data.Sensitivity.Private)
                    {
                        ev.name = "Confidential";
                    }
                }
                catch
                {

                }

                //time setting with conversion by this computer TimeZone to local TimeZone...
                System.TimeZoneInfo outlookTimeZone = null;
                System.TimeZoneInfo localTimeZone = null;
                // When Be.btimezoneStd is set, times read from the server are shifted from this
                // machine's local zone into that zone, the opposite direction of kind 5. Example:
                // local UTC+1 and a UTC+3 zone turn 09:00 into 11:00. An unknown zone id throws
                // here, outside any try, and stops the listing.
                if (Be.btimezoneStd != "")
                {
                    outlookTimeZone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                    localTimeZone = TimeZoneInfo.Local;
                }
                //test pour last modified.
                try
                {
                    object lm = ap.LastModifiedTime;
                    DateTime lastMod = Convert.ToDateTime(ap.LastModifiedTime);
                    if (outlookTimeZone != null && localTimeZone != null)
                    {
                        DateTime convertedLastMod = TimeZoneInfo.ConvertTimeToUtc(lastMod, localTimeZone);
                        lastMod = TimeZoneInfo.ConvertTimeFromUtc(convertedLastMod, outlookTimeZone);
                    }
                    // r.lastModified keeps the newest modification time seen across the room's
                    // items, in the same shifted zone as the event times.
                    if (r.lastModified < lastMod) r.lastModified = lastMod;
                    object h = ap.Start;
                    if (h != null)
                    {
                        DateTime hh = Convert.ToDateTime(ap.Start);
                        if (outlookTimeZone != null && localTimeZone != null)
                        {
                            DateTime convertedStart = TimeZoneInfo.ConvertTimeToUtc(hh, localTimeZone);
                            hh = TimeZoneInfo.ConvertTimeFromUtc(convertedStart, outlookTimeZone);
                        }
                        ev.start_time = hh.ToString("yyyy-MM-dd HH:mm:ss");
                        ev.startTime = hh;
                    }
                    else
                    {
                        // A missing start gets the text "1900-01-01 00:00:00" but the DateTime
                        // 2000-01-01. The release check further down treats 2000-01-01 as having
                        // no time and skips such events.
                        ev.start_time = "1900-01-01 00:00:00";
                        ev.startTime = new DateTime(2000, 1, 1);
                    }
                }
                catch
                {
                    // The last-modified read shares this try, so a failure there also replaces the
                    // start with these defaults.
                    ev.start_time = "1900-01-01 00:00:00";
                    ev.startTime = new DateTime(2000, 1, 1);
                }
                try
                {
                    object h = ap.End;
                    if (h != null)
                    {
                        // The end follows the same rules as the start, including the zone shift
                        // and the 2000-01-01 default.
                        DateTime hh = Convert.ToDateTime(ap.End);
                        if (outlookTimeZone != null && localTimeZone != null)
                        {
                            DateTime convertedStart = TimeZoneInfo.ConvertTimeToUtc(hh, localTimeZone);
                            hh = TimeZoneInfo.ConvertTimeFromUtc(convertedStart, outlookTimeZone);
                        }
                        ev.end_time = hh.ToString("yyyy-MM-dd HH:mm:ss");
                        ev.endTime = hh;

                    }
                    else
                    {
                        ev.end_time = "1900-01-01 00:00:00";
                        ev.endTime = new DateTime(2000, 1, 1);
                    }
                }
                catch
                {
                    ev.end_time = "1900-01-01 00:00:00";
                    ev.endTime = new DateTime(2000, 1, 1);
                }


                string author = "";
                string authorDisplay = "";
                string authorAddress = "";
                try
                {
                    Microsoft.Exchange.WebServices.Data.EmailAddress organizer = ap.Organizer;
                    if (organizer != null)
                    {
                        authorDisplay += organizer.Name;
                        authorAddress += organizer.Address.ToString();
                    }
                    if (ap.Resources != null && ap.Resources.Count > 0)
                    {
                        foreach (Microsoft.Exchange.WebServices.Data.Attendee at in ap.Resources)
                        {
                            if (author == "") author = at.Name;
                            else author = author + "," + at.Name;
                        }
                    }
                }
                catch
                {

                }
                // ev.author and ev.authorMail come from the organizer's display name and address.
                // They are empty when there is no organizer or reading it failed.
                ev.author = authorDisplay;
                ev.authorMail = authorAddress;
                string categories = "";
                try
                {
                    // Categories are joined with commas; the result is empty when there are none
                    // or reading fails.
                    if (ap.Categories != null && ap.Categories.Count > 0)
                    {
                        foreach (string cat in ap.Categories)
                        {
                            if (categories == "") categories = cat;
                            else categories = categories + "," + cat;
                        }

                    }
                }
                catch { }
                ev.categories = categories;
                try
                {
                    if (ap.Location != null && ap.Location != "")
                    {
                        ev.location = ap.Location;
                        debugMess += "location:" + ev.location + "\r\n";
                    }
                }
                catch
                {

                }
                author = "";
                try
                {
                    // Required attendee names are joined with commas, and optional ones are
                    // appended after a further comma. Example: required A and B with optional C
                    // give "A,B,C"; optional C alone gives "C".
                    if (ap.RequiredAttendees != null && ap.RequiredAttendees.Count > 0)
                    {
                        foreach (Microsoft.Exchange.WebServices.Data.Attendee at in ap.RequiredAttendees)
                        {
                            if (author == "") author = at.Name;
                            else author = author + "," + at.Name;
                        }
                    }
                }
                catch
                {

                }
                ev.participants = author;
                author = "";
                try
                {
                    if (ap.OptionalAttendees != null && ap.OptionalAttendees.Count > 0)
                    {
                        foreach (Microsoft.Exchange.WebServices.Data.Attendee at in ap.OptionalAttendees)
                        {
                            if (author == "") author = at.Name;
                            else author = author + "," + at.Name;
                        }
                    }
                }
                catch
                {

                }
                if (author != "")
                {
                    if (ev.participants != "") ev.participants = ev.participants + "," + author;
                    else ev.participants = author;
                }
                string display = "";
                try
                {
                    Microsoft.Exchange.WebServices.Data.MessageBody sDB = ap.Body;
                    if (sDB != null)
                    {
                        if (sDB.Text != null)
                        {
                            AjouteDebug("rev2.description on doit récupérer le lien teams pour les diffuseurs pour salle " + r.name);

                            // With bit 31 of Be.Flags1 set, the text from the first meeting-join
                            // link up to, but not including, the next '>' goes into ev.alterName.
                            // If either is missing, alterName is left unset.
                            useHtml = getBitFromValue(Be.Flags1, 31); // alterName = lien teams
                            if (useHtml)
                            {
                                string s = sDB.Text;
                                int i = s.IndexOf(@"https://teams.microsoft.com/l/meetup-join");
                                if (i != -1)
                                {
                                    s = s.Substring(i);
                                    AjouteDebug("rev2.description trouvé s=" + s);

                                    i = s.IndexOf('>');
                                    if (i != -1)
                                    {
                                        s = s.Substring(0, i);
                                        AjouteDebug("rev2.description récupère " + s);
                                        ev.alterName = s;
                                    }

                                }
                            }




                            // With bit 27 set, the part from the first "<div" up to but excluding
                            // "</body" is kept, UTF-8 encoded and stored as a base64 data URI of
                            // type application/xml. Without "<div" the whole body is encoded;
                            // without "</body" everything from "<div" onward is kept.
                            useHtml = getBitFromValue(Be.Flags1, 27);
                            if (useHtml)
                            {
                                string s = sDB.Text;
                                int i = s.IndexOf(@"<div");
                                if (i != -1)
                                {
                                    s = s.Substring(i);
                                    i = s.IndexOf(@"</body");
                                    if (i != -1)
                                    {
                                        s = s.Substring(0, i);
                                    }
                                }

                                byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
                                string s1 = System.Convert.ToBase64String(b);
                                display = @"data:application/xml;base64," + s1;

                            }
                            else
                            {
                                // Plain-text bodies are trimmed and cut at the first run of eight
                                // underscores, dropping everything after such a separator line; a
                                // body that begins with one gives an empty description. Example:
                                // "Agenda\r\n________\r\nDial-in" becomes "Agenda".
                                display = sDB.Text.Trim();
                                if (display.Contains("________"))
                                {
                                    int j = display.IndexOf("________");
                                    if (j != -1)
                                    {
                                        if (j != 0)
                                        {
                                            display = display.Substring(0, j);
                                            display = display.Trim();
                                        }
                                        else
                                        {
                                            display = "";
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A body failure leaves display empty, so the event is still listed, without a
                    // description.
                    debugMess += "Exchange description error  for room " + r.name + " error=" + ex.Message + "\r\n";
                }

                ev.description = display;

                try
                {
                    // At most the first three attachments are examined. If a logo_<idBElt>.txt
                    // file exists in misc\booking under BraraLinDir, only attachments whose name
                    // starts with "logo", in any case, are taken.
                    if (ap.HasAttachments)
                    {
                        bool onlyLogo = false;
                        string logoFile = myTELREVEXHelper.TELREVEX.BraraLinDir + @"\misc\booking\logo_" + Be.idBElt.ToString() + ".txt";
                        if (File.Exists(logoFile))
                        {
                            AjouteDebug("logoFile detected");
                            onlyLogo = true;
                        }
                        Microsoft.Exchange.WebServices.Data.AttachmentCollection attachments = ap.Attachments;
                        if (attachments != null)
                        {
                            int attIndex = 0;
                            for (int k = 0; k < attachments.Count && k < 3; k++)
                            {
                                Microsoft.Exchange.WebServices.Data.FileAttachment fileAtt = attachments[k] as Microsoft.Exchange.WebServices.Data.FileAttachment;
                                bool take = true;
                                if (onlyLogo)
                                {
                                    take = false;
                                    string attName = fileAtt.Name;
                                    attName = attName.ToLower();
                                    if (attName.StartsWith("logo"))
                                    {
                                        take = true;
                                    }
                                }
                                if (take)
                                {
                                    // Each taken attachment is downloaded and its path and name
                                    // fill the next of the three slots. Example: with logo
                                    // filtering on, "agenda.pdf" and "Logo.png" leave only
                                    // Logo.png, stored in slot 1.
                                    string attPath = downloadFileExchange(fileAtt);
                                    if (attPath != "")
                                    {
                                        switch (attIndex)
                                        {
                                            case 0:
                                                ev.attName1 = fileAtt.Name;
                                                ev.attachment1 = attPath;
                                                break;
                                            case 1:
                                                ev.attName2 = fileAtt.Name;
                                                ev.attachment2 = attPath;
                                                break;
                                            case 2:
                                                ev.attName3 = fileAtt.Name;
                                                ev.attachment3 = attPath;
                                                break;
                                        }
                                    }
                                    // attIndex advances for every taken attachment even when the
                                    // returned path is empty, so that slot stays empty and the
                                    // next attachment goes to the following one.
                                    attIndex++;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    AjouteDebug("room " + r.name + " att exception=" + ex.Message);
                }

                // As in case 4, the last extended property in this system's property set wins.
                // TELREVEXRoomEventBDD parses its text into the fields copied below.
                string extended = "";
                if (ap.ExtendedProperties != null && ap.ExtendedProperties.Count > 0)
                {
                    for (int a = 0; a < ap.ExtendedProperties.Count; a++)
                    {


                        if (ap.ExtendedProperties[a].PropertyDefinition.PropertySetId == _extendedPropEventId.PropertySetId)
                        {
                            extended = ap.ExtendedProperties[a].Value.ToString();

                        }
                    }
                }
                debugMess += "Room: " + r.name + " Appointment:" + ev.name + " start_time: " + ev.start_time + " end_time: " + ev.end_time + "\r\n";
                // With no stored value the event keeps its TELREVEXRoomEvent defaults for these
                // fields. The copied confCode is tested for emptiness below when the room requires
                // confirmation codes.
                if (extended != "")
                {

                    TELREVEXRoomEventBDD rev = new TELREVEXRoomEventBDD();
                    rev.Param1 = extended;
                    rev.putArgument1();
                    ev.status = rev.status;
                    ev.linked = rev.linked;
                    ev.synchro = rev.synchro;
                    ev.realAuthor = rev.author;
                    ev.extented = rev.Param1;
                    ev.confCode = rev.confCode;
                    ev.doNotShow = rev.doNotShow;
                    ev.anonymous = rev.anonymous;
                    debugMess += "Room: " + r.name + " synchro=" + ev.synchro.ToString() + " extented=" + extended + "\r\n";
                }

                // recurrenceType becomes 1 for a series master, 2 for an occurrence and 3 for a
                // modified occurrence; single appointments keep the default value.
                if ((ap.AppointmentType == Microsoft.Exchange.WebServices.Data.AppointmentType.Occurrence)
                    || (ap.AppointmentType == Microsoft.Exchange.WebServices.Data.AppointmentType.Exception)
                    || (ap.AppointmentType == Microsoft.Exchange.WebServices.Data.AppointmentType.RecurringMaster))
                {
                    if (ap.AppointmentType == Microsoft.Exchange.WebServices.Data.AppointmentType.Occurrence)
                    {
                        ev.recurrenceType = 2;
                    }
                    if (ap.AppointmentType == Microsoft.Exchange.WebServices.Data.AppointmentType.Exception)
                    {
                        ev.recurrenceType = 3;
                    }
                    if (ap.AppointmentType == Microsoft.Exchange.WebServices.Data.AppointmentType.RecurringMaster)
                    {
                        ev.recurrenceType = 1;
                    }

                }
                try
                {
                    // For rooms that need confirmation codes, an event without one gets a new
                    // number from createUniqueIDSQL, called with 100000000. The number is written
                    // into the item's extended property on the server, and a French mail
                    // announcing it is queued as a job file.
                    if (r.codeConfirmation)
                    {
                        if (ev.confCode == "")//on doit fabriquer un nouveau code...
                        {
                            int user = 100000000;
                            int unique = myTELREVEXHelper.TELREVEX.telrevexEVW.createUniqueIDSQL(user);
                            AjouteDebug("uniqueID:" + unique.ToString() + " for user:" + user.ToString());
                            ev.confCode = unique.ToString();
                            //fabriquer extended.
                            TELREVEXRoomEventBDD rev = new TELREVEXRoomEventBDD();
                            rev.Param1 = extended;
                            // The existing stored text is parsed first, so that faitArgument
                            // rebuilds Param1 with the new confCode while keeping the other values
                            // read from it.
                            rev.putArgument1();

                            rev.confCode = ev.confCode;
                            rev.faitArgument();
                            // The update uses SendToNone, so attendees are not notified, and
                            // AlwaysOverwrite, as for the other writes. Later reads of this item
                            // then return the stored code in its extended property.
                            ap.SetExtendedProperty(_extendedPropEventId, rev.Param1);
                            ap.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                                                       Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone);
                            AjouteDebug("uniqueID updated authorMail=" + ev.authorMail + " rev.author=" + rev.author + " rev.authorEmail=" + rev.authorEmail);
                            // As in kind 4, a stored authorEmail overrides the organizer address
                            // taken earlier.
                            if (rev.authorEmail != "")
                            {
                                ev.authorMail = rev.authorEmail; //authoremail!
                            }
                            if (ev.authorMail != "")
                            {
                                //il faut envoi de mail.
                                Guid g;

                                g = Guid.NewGuid();
                                string ss = g.ToString();
                                // Job file naming follows kind 4; the default GUID format always
                                // contains hyphens, so the file is written.
                                int iP = ss.LastIndexOf('-');
                                if (iP != -1)
                                {
                                    ss = ss.Substring(iP + 1);
                                    string configFile = myTELREVEXHelper.BraraLinOptionsDir + @"\prive" + @"\dotNET\QuaviZoScanner\jobs\mail_" + ss + ".xml";
                                    myTELREVEXHelper.creeTousDirectory(configFile);
                                    AjouteDebug("uniqueID configFile=" + configFile);
                                    GeneralParams gp = new GeneralParams();
                                    System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("fr-FR");
                                    string bodyMail = "Bonjour,<br/>";
                                    bodyMail += "Votre réservation pour la salle " + r.name + "<br/>";
                                    bodyMail += "Du " + ev.startTime.ToString("yyyy-MM-dd HH:mm") + " au " + ev.endTime.ToString("yyyy-MM-dd HH:mm") + ",<br/>";
                                    bodyMail += "Titre: " + ev.name + ",<br/>";
                                    bodyMail += "a été effectuée<br/>";
                                    bodyMail += "Le code de réservation est: <br/>";
                                    bodyMail += unique.ToString() + "<br/>";

                                    bodyMail += "<br/>";
                                    bodyMail += "Mail généré automatiquement par le serveur BraraLin<br/>";
                                    // An address without '@' sends the mail to a fixed fallback
                                    // recipient and adds a line to the body saying no author
                                    // address was known.
                                    if (ev.authorMail == "" || !ev.authorMail.Contains("@"))
                                    {
                                        bodyMail += "no authorMail...<br/>";
                                        gp.command3 = "bookings@vendor.example";
                                    }
                                    else
                                    {
                                        gp.command3 = ev.authorMail;
                                    }
                                    string signageName = r.signageName;
                                    if (signageName == "") signageName = r.name;
                                    gp.command1 = "Code de confirmation pour Réservation salle " + signageName;
                                    gp.command2 = bodyMail;
                                    // Any failure in the code step, including the server update,
                                    // is swallowed by the catch below. The event is still listed
                                    // with the code already copied into ev.confCode.
                                    gp.var7 = 1;
                                    gp.write(configFile);
                                }
                            }

                        }
                    }
                }
                catch
                {

                }
                // doitAjouter decides whether the event enters r.tvtr. It starts true, and the
                // parfs rules, the inactivity release and the declined-reservation check can clear
                // it.
                bool doitAjouter = true;
                //parcours automatique room.parfs.
                if (r.parfs)
                {
                    // With r.parfs, only names starting with "0001" or "001" are kept, and the
                    // token is removed with Replace, which deletes every occurrence, not just the
                    // leading one. Example: "0001Tour" becomes "Tour", while "Tour 001" is
                    // dropped.
                    doitAjouter = false;
                    if (ev.name.StartsWith("0001"))
                    {
                        ev.name = ev.name.Replace("0001", "");
                        doitAjouter = true;
                    }

                    if (ev.name.StartsWith("001"))
                    {
                        ev.name = ev.name.Replace("001", "");
                        doitAjouter = true;
                    }
                }
                // r.parfsNot drops names starting with "0001" or "001". It tests the name after
                // any r.parfs stripping and can only clear doitAjouter, never set it.
                if (r.parfsNot)
                {
                    if (ev.name.StartsWith("0001"))
                    {
                        doitAjouter = false;
                    }

                    if (ev.name.StartsWith("001"))
                    {
                        doitAjouter = false;
                    }
                }
                // The numeric-prefix rule below only edits the name; it does not change whether
                // the event is added.
                debugMess += "r.parfs=" + r.parfs.ToString() + " r.parfsNot=" + r.parfsNot.ToString() + " doit=" + doitAjouter.ToString() + "\r\n";
                // With r.hasParfs, a leading token up to the first space that parses as a
                // non-zero integer is removed along with the space. Example: "12 Review" gives
                // "Review", while "0 Review" and "A1 Review" stay unchanged.
                if (r.hasParfs)
                {
                    string t = ev.name;
                    int iPos = t.IndexOf(' ');
                    if (iPos != -1)
                    {
                        string n1 = t.Substring(0, iPos);
                        t = t.Substring(iPos + 1);
                        iPos = 0;
                        try
                        {
                            iPos = Int32.Parse(n1);
                        }
                        catch { }
                        if (iPos != 0)
                        {
                            ev.name = t;
                        }

                    }

                }
                //fin parcours parfs.

                DateTime st = new DateTime(2000, 1, 1);//=pas d'attribution pour l'instant
                // The release check applies only to events with real start and end times that are
                // in progress. The current time is shifted into Be.btimezoneStd, like the event
                // times, when that zone is set.
                if (ev.endTime != st && ev.startTime != st)
                {
                    DateTime dtnow = System.DateTime.Now;
                    if (outlookTimeZone != null && localTimeZone != null)
                        dtnow = TimeZoneInfo.ConvertTimeFromUtc(TimeZoneInfo.ConvertTimeToUtc(dtnow, localTimeZone), outlookTimeZone);
                    if (dtnow >= ev.startTime && dtnow <= ev.endTime)
                    {
                        //on doit vérifier si la salle a eu de l'activité depuis un certain temps...
                        bool kth = false;
                        // regardeSiDoitLibererSalle decides from the room, the building and the
                        // event start whether the room should be released; kth is an output this
                        // method does not read.
                        bool resRegardeSiDoitLibererSalle = regardeSiDoitLibererSalle(r, bat, ev.startTime, ref kth);

                        if (resRegardeSiDoitLibererSalle)
                        {
                            AjouteDebug("must end appointment " + ev.name + " sur inactivité\r\n");
                            debugMess += "must end appointment " + ev.name + " sur inactivité\r\n";
                            //prendre heure now
                            DateTime n1 = DateTime.Now;
                            // The end becomes the current minute, or start plus one minute for an
                            // event not yet begun. ev is updated to match, and the room's occupied
                            // flag is cleared in memory and through RoomUpdateOccupiedSQL only
                            // when it was set.
                            n1 = new DateTime(n1.Year, n1.Month, n1.Day, n1.Hour, n1.Minute, 0);
                            if (ap.Start > n1)
                            {
                                n1 = ap.Start.AddMinutes(1);
                            }
                            ap.End = n1;
                            ev.end_time = n1.ToString("yyyy-MM-dd HH:mm:ss");
                            ev.endTime = n1;
                            if (r.occupied)
                            {
                                r.occupied = false;
                                myTELREVEXHelper.TELREVEX.telrevexEVW.RoomUpdateOccupiedSQL(r.id, r.occupied);
                            }

                            Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToNone;
                            if (ap.IsMeeting) send = Microsoft.Exchange.WebServices.Data.SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy;

                            // Same five-minute rule as the jobs. Example: an event from 09:00
                            // released at 09:04 is deleted; released at 09:20 it is updated to end
                            // at 09:20, and attendees of a meeting are notified.
                            if (p.modeSpecialPost)
                            {
                                DateTime t1 = ap.End;
                                DateTime t2 = ap.Start;
                                TimeSpan ts = t1.Subtract(t2);
                                int sec = (int)ts.TotalSeconds;
                                if (sec < 0) sec = -sec;
                                if (sec <= 5 * 60)
                                {
                                    //on supprime l'event.
                                    ap.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                }
                                else
                                {
                                    ap.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                           send);


                                }
                            }
                            else
                            {
                                ap.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AlwaysOverwrite, // for me, always !
                           send);
                            }


                            AjouteDebugCleode(bat.id, "Room:" + r.name + " doit libérer, termine à " + ap.End.ToShortTimeString());

                            // A released event is left out of r.tvtr whether it was shortened or
                            // deleted.
                            doitAjouter = false;

                        }
                    }
                }


                // The declined-reservation check runs only for the five listed room ids, and only
                // when the room name starts with "auditorium", compared case-insensitively.
                bool auditorium = false;
                if (r.id == 152 && r.name.ToLower().StartsWith("auditorium")) auditorium = true;
                if (r.id == 153 && r.name.ToLower().StartsWith("auditorium")) auditorium = true;
                if (r.id == 154 && r.name.ToLower().StartsWith("auditorium")) auditorium = true;
                if (r.id == 166 && r.name.ToLower().StartsWith("auditorium")) auditorium = true;
                if (r.id == 521 && r.name.ToLower().StartsWith("auditorium")) auditorium = true;
                if (auditorium)
                {
                    AjouteDebug("!!!Auditorium détecté AppointmentState=" + ap.AppointmentState.ToString() + " MyResponseType=" + ap.MyResponseType.ToString() + " title=" + ev.name + " start" + ev.startTime.ToString() + " end=" + ev.endTime.ToString());
                    // Both values are compared as text: AppointmentState printed as 3 and the
                    // calendar's own response Tentative. Among the optional attendees, the first
                    // whose address equals either of two fixed mailbox addresses is checked; a
                    // Decline from it hard-deletes the item and keeps it off the list.
                    if (ap.AppointmentState.ToString() == "3" && ap.MyResponseType.ToString() == "Tentative")
                    {

                        AjouteDebug("!!!Auditorium Tentative");
                        if (ap.OptionalAttendees != null)
                        {
                            for (int k = 0; k < ap.OptionalAttendees.Count; k++)
                            {
                                AjouteDebug("Optional attendee - " + ap.OptionalAttendees[k].Address + ": " + ap.OptionalAttendees[k].ResponseType.Value.ToString());
                                if (ap.OptionalAttendees[k].Address == "rooms@customer-one.example" || ap.OptionalAttendees[k].Address == "rooms@customer-two.example")
                                {
                                    if (ap.OptionalAttendees[k].ResponseType.Value.ToString() == "Decline")
                                    {
                                        AjouteDebug("!!!Auditorium Decline detected!!");
                                        try
                                        {
                                            doitAjouter = false;
                                            ap.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
                                        }
                                        catch (Exception ex6)
                                        {
                                            AjouteDebug("!!! Auditorium Exception2: " + ex6.Message);
                                        }
                                    }
                                    // The loop stops at the first matching mailbox, whatever its
                                    // response.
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
                if (doitAjouter)
                {
                    debugMess += "Add:" + ev.name + "\r\n";
                    debugMess += "Add1:" + ev.description + "\r\n";
                    // Only events that passed every filter are appended; this method adds to
                    // r.tvtr but never clears it.
                    r.tvtr.Add(ev);
                }
            }


            return;
        }

    }


}
