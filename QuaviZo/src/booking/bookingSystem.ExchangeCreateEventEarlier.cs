/*
 * Creates or updates an Exchange appointment for one room booking through the EWS managed API, and
 * returns the item id, or an empty string when a clash was found or anything failed. When the
 * booking has no event id yet, creeEventE finds the target folder from the room's calendarName and
 * builds the appointment: body, times converted from the building zone to server local time,
 * attachments and an optional recurrence. It saves the appointment, then searches the same
 * calendar for overlapping items and hard-deletes the new one if another booking overlaps. When an
 * event id exists, it binds that item and overwrites either only its subject or the full set of
 * fields. The booking object rev is changed in place along the way, and a few auditorium rooms are
 * redirected to the service and mailbox of the building room with id 529.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Exchange.WebServices.Data;
using System.Threading.Tasks;
using System.Data;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Security.Policy;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;
using System.Web.Hosting;
using static System.Net.WebRequestMethods;
using System.Drawing.Text;
using WinProps;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
         /// <summary>
         /// Returns the new appointment id after a create, the bound event id after an update, and
         /// "" on a detected clash, on an update target that can't be bound, or on any exception,
         /// because every error ends in the outer catch. Be supplies the building time zone and
         /// flag bits, bat the rooms searched for the auditorium redirect, r the target room with
         /// its service and calendar settings, and rev the booking that is written to Exchange and
         /// updated in place.
         /// </summary>
         async public Task<String> creeEventE(QuaviZo.sources.TELREVEXBookingElt Be, QuaviZo.sources.Batiment bat, 
                                        QuaviZo.sources.Room r, 
                                        QuaviZo.sources.TELREVEXRoomEventBDD rev)
        {
            // Collects error text in the two catch blocks; it is local and never returned.
            String debugMess = "";
            try
            {
                AjouteDebug("creeEventE " + rev.title + " room=" + r.name + " r.calendarName=" + r.calendarName);
                // Cleared first so that an empty result can be told apart afterwards: reason is
                // refilled only by the clash check, with the details of the overlapping item.
                rev.reason = "";
                String PublicFolder = r.calendarName;
                
                // Fills r.myService for the room. It must run before myService is read on the next
                // line, and every later Exchange call goes through myService unless the auditorium
                // rule swaps it.
                await GetExchangeServiceHead(Be, r);
                ExchangeService myService = r.myService;

                
                // règle pour room auditorium
                bool doitG = false;
                QuaviZo.sources.Room rg = null;
                // Five room ids qualify, each only when the lowercased name starts with
                // "auditorium". For example, id 92 named "Auditorium B" sets doitG, while id 92
                // named "Hall" or id 95 named "Auditorium" does not.
                if (r.id == 100 && r.name.ToLower().StartsWith("auditorium"))
                {
                    doitG = true;
                }
                if (r.id == 92 && r.name.ToLower().StartsWith("auditorium"))
                {
                    doitG = true;
                }
                if (r.id == 93 && r.name.ToLower().StartsWith("auditorium"))
                {
                    doitG = true;
                }
                if (r.id == 94 && r.name.ToLower().StartsWith("auditorium"))
                {
                    doitG = true;
                }
                if (r.id == 511 && r.name.ToLower().StartsWith("auditorium"))
                {
                    doitG = true;
                }
                if (doitG)
                {
                    AjouteDebug("creeEventE doitG=true for " + r.name);
                    // doitG is reset so that it stays true only when the building actually
                    // contains the room with id 529. Without that room the booking is saved
                    // normally in r's own calendar.
                    doitG = false;
                    // Every room is scanned without a break, so if several rooms carry id 529, the
                    // last one decides rg and the service.
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        if (bat.Rooms[i].id == 529)
                        {
                            AjouteDebug("creeEventE doitG=true1 for " + r.name + " from " + bat.Rooms[i].calendarName);
                            doitG = true;
                            rg = bat.Rooms[i];                            
                            if (rg == null)
                            {
                                AjouteDebug("rg==null!!");
                            }
                            else
                            {
                                // Prepares rg before its service is fetched. The service call then
                                // fills rg.myService, which, when not null, replaces r's service
                                // for folder binding, saving and the clash search.
                                rg.metArgument();
                                 await GetExchangeServiceHead(Be, rg);
                                 
                                if (rg.myService != null)
                                {
                                    AjouteDebug("creeEventE doitG=true2 for " + r.name);
                                    myService = rg.myService;
                                }
                                else
                                {
                                    AjouteDebug("creeEventE doitG=true2 cannot get myService!");
                                }
                            }
                        }
                    }
                }
                


                // A null or empty eventId means the booking has never been written to Exchange, so
                // a new appointment is created; otherwise the existing item is updated in the else
                // branch.
                if (rev.eventId == null || rev.eventId == "")
                {
                    AjouteDebug("rev.eventId=null");
                    FolderId fId = null;
                    // A non-empty calendarId or an empty calendarName leaves fId null, which later
                    // stands for the service's default Calendar folder.
                    if (r.calendarId != "")
                    {
                    }
                    else if (PublicFolder == "")
                    {

                    }
                    else
                    {
                        // calendarName is a comma-separated list read left to right. "ID:" and
                        // "mail:" entries always overwrite fId, while a plain folder name is
                        // searched only when fId is still null. So "ID:x,Team" keeps x and skips
                        // the search, whereas "Team,mail:a@b" searches Team and then replaces it
                        // with the calendar of a@b.
                        List<string> folderPaths = PublicFolder.Split(',').ToList();
                        if (folderPaths.Count > 0)
                        {
                            for (int fp = 0; fp < folderPaths.Count; fp++)
                            {
                                if (folderPaths[fp].StartsWith("ID:"))
                                {
                                    // The text after the three-character prefix becomes a FolderId
                                    // through the library's implicit conversion from a unique id
                                    // string.
                                    fId = folderPaths[fp].Substring(3);                                    
                                }
                                else if (folderPaths[fp].StartsWith("mail:"))
                                {
                                    // The text after the five-character prefix names a mailbox,
                                    // and fId points at that mailbox's Calendar folder.
                                    fId = new FolderId(WellKnownFolderName.Calendar, folderPaths[fp].Substring(5));
                                }
                                else
                                {
                                    // A plain name is looked up first below the service's own
                                    // Calendar, then below the public folders root, then below the
                                    // mailbox root, stopping at the first search that returns an
                                    // id.
                                    if (fId == null)
                                    {
                                        Folder myPublicFoldersRoot = Folder.Bind(myService, WellKnownFolderName.Calendar);
                                        if (myPublicFoldersRoot != null)
                                        {
                                            fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                        }
                                    }
                                    if (fId == null)
                                    {
                                        Folder myPublicFoldersRoot = Folder.Bind(myService, WellKnownFolderName.PublicFoldersRoot);
                                        if (myPublicFoldersRoot != null)
                                        {
                                            fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                        }
                                    }
                                    if (fId == null)
                                    {
                                        Folder myPublicFoldersRoot = Folder.Bind(myService, WellKnownFolderName.MsgFolderRoot);
                                        if (myPublicFoldersRoot != null)
                                        {
                                            fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // fId may still be null here, so the log call sits in a try whose empty catch
                    // swallows the resulting exception.
                    try
                    {
                        AjouteDebug("fid:" + fId.ToString());
                    } catch { }
                    // The appointment is tied to myService, which is rg's service when the
                    // auditorium rule applied, so the save, the clash search and the delete all
                    // use the same service.
                    Appointment appointment = new Appointment(myService);
                    appointment.Subject = rev.title;
                    // A data URI prefix of exactly 28 characters marks a base64 body; the rest is
                    // decoded as UTF-8 and sent as HTML. Any other description, null included, is
                    // assigned to the body directly.
                    if (rev.description != null && rev.description.StartsWith("data:application/xml;base64,"))
                    {
                        String desc = rev.description.Substring(28);
                        byte[] data = Convert.FromBase64String(desc);
                        desc = Encoding.UTF8.GetString(data);
                        appointment.Body = new MessageBody(
                            BodyType.HTML,
                            desc
                        );
                    } else
                    {
                        appointment.Body = rev.description;
                    }
                    AjouteDebug("rev.StartDate=" + rev.StartDate.ToShortTimeString() + " rev.EndDate=" + rev.EndDate.ToShortTimeString());
                    // These raw values stay in place only when Be.btimezoneStd is empty; otherwise
                    // they are replaced by the converted times below.
                    appointment.Start = rev.StartDate;
                    appointment.End = rev.EndDate;
                    // The booking times are wall-clock times in the building zone. They are turned
                    // into UTC with that zone and then into server local time: with the building
                    // at UTC+1 and the server at UTC, 10:00 to 11:00 becomes 09:00 to 10:00. An
                    // unknown zone id makes FindSystemTimeZoneById throw, which reaches the outer
                    // catch and returns "".
                    if (Be.btimezoneStd != "")
                    {
                        TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                        TimeZoneInfo localZone = TimeZoneInfo.Local;
                        if(zone != null && localZone != null)
                        {
                            // The kind is forced to Unspecified because ConvertTimeToUtc with a
                            // source zone rejects a Local-kind value when that zone isn't the
                            // local one. rev keeps these building-zone values, and the clash check
                            // compares against them later.
                            rev.StartDate = DateTime.SpecifyKind(rev.StartDate, DateTimeKind.Unspecified);
                            rev.EndDate = DateTime.SpecifyKind(rev.EndDate, DateTimeKind.Unspecified);
                            
                            
                            DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(rev.StartDate, zone);
                            appointment.Start = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                            
                            dtt = TimeZoneInfo.ConvertTimeToUtc(rev.EndDate, zone);
                            appointment.End = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                        }
                    }
                    AjouteDebug("suite appointment.Start=" + appointment.Start.ToShortTimeString() + " appointment.End=" + appointment.End.ToShortTimeString());
                    appointment.Location = r.name;
                    AjouteDebug("attachmentP1");
                    addAttachments(appointment, rev.attachment1, rev.attachment2, rev.attachment3);
                    // The created and modified stamps get the same instant before faitArgument
                    // runs.
                    rev.CreatedDate = DateTime.Now;
                    rev.lastModifiedDate = rev.CreatedDate;
                    rev.faitArgument();
                    // A new code is made only for rooms that require a confirmation code and
                    // bookings that have none yet. The number from createUniqueIDSQL is stored as
                    // text between putArgument1 and a second faitArgument call.
                    if(r.codeConfirmation == true && rev.confCode == "")
                    {
                        int userId = 100000000;
                        int id = myTELREVEXHelper.TELREVEX.telrevexEVW.createUniqueIDSQL(userId);
                        rev.putArgument1();
                        rev.confCode = id.ToString();
                        rev.faitArgument();
                    }
                    // A non-empty Param1 is written as the extended property on the appointment;
                    // both update branches repeat the same step.
                    if(rev.Param1 != "")
                    {
                        appointment.SetExtendedProperty(_extendedPropEventId, rev.Param1);
                    }
                    AjouteDebug("attachmentP1a");
                    // Errors while building the recurrence are logged here and thrown on, so the
                    // appointment is not saved and the outer catch returns "".
                    try
                    {
                        if (rev.myRecurBooking != null)
                        {
                            // Recurrence dates are parsed with the fr-FR culture, so the day comes
                            // before the month in the startDate and endDate strings. dtr defaults
                            // to the converted appointment start when startDate is empty.
                            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                            DateTime dtr = appointment.Start;
                            AjouteDebug("rev.myRecurBooking.startDate=" + rev.myRecurBooking.startDate);
                            if (rev.myRecurBooking.startDate != "")
                            {
                                dtr = DateTime.Parse(rev.myRecurBooking.startDate, provider);
                            }
                            AjouteDebug("rev.myRecurBooking.recurrenceType=" + rev.myRecurBooking.recurrenceType);
                            // recurrenceType 0 to 3 selects a daily, weekly, monthly or yearly
                            // pattern. Any other value leaves Recurrence null, the block after the
                            // switch is skipped, and a single appointment is saved.
                            switch (rev.myRecurBooking.recurrenceType)
                            {
                                case 0:                                    
                                    AjouteDebug("rev.myRecurBooking.dailyEveryMode=" + rev.myRecurBooking.dailyEveryMode);
                                    appointment.Recurrence = new Recurrence.DailyPattern(
                                        dtr,
                                        rev.myRecurBooking.dailyEveryMode
                                        );
                                    break;
                                case 1:
                                    // Zero intervals are raised to 1 here and in the other cases,
                                    // and the change is written back into rev.myRecurBooking.
                                    if (rev.myRecurBooking.weeklyEvery == 0) rev.myRecurBooking.weeklyEvery = 1;
                                    List<DayOfTheWeek> dow1 = new List<DayOfTheWeek>();
                                    // weeklyDays is a day mask whose positions 0 to 6 stand for
                                    // Sunday through Saturday; a mask of 0 passes null as the days
                                    // instead of an empty array.
                                    if (rev.myRecurBooking.weeklyDays != 0)
                                    {
                                        Boolean val = getBitFromValue(rev.myRecurBooking.weeklyDays, 0);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Sunday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 1);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Monday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 2);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Tuesday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 3);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Wednesday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 4);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Thursday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 5);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Friday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 6);
                                        if (val)
                                        {
                                            dow1.Add(DayOfTheWeek.Saturday);
                                        }
                                        appointment.Recurrence = new Recurrence.WeeklyPattern(
                                            dtr,
                                            rev.myRecurBooking.weeklyEvery, dow1.ToArray()
                                            );
                                    }
                                    else
                                    {
                                        appointment.Recurrence = new Recurrence.WeeklyPattern(
                                            dtr,
                                            rev.myRecurBooking.weeklyEvery, null
                                            );
                                    }

                                    break;
                                case 2:
                                    // monthlyMode 0 repeats on a fixed day number of the month.
                                    // Any other value builds a relative rule, such as a given
                                    // weekday in a given week, from integer casts of monthlyTheDay
                                    // and monthlyThe onto the EWS enums.
                                    if (rev.myRecurBooking.monthlyMode == 0)
                                    {
                                        if (rev.myRecurBooking.monthlyEveryMonth == 0) rev.myRecurBooking.monthlyEveryMonth = 1;
                                        if (rev.myRecurBooking.monthlyDay == 0) rev.myRecurBooking.monthlyDay = 1;
                                        appointment.Recurrence = new Recurrence.MonthlyPattern(
                                            dtr,
                                            rev.myRecurBooking.monthlyEveryMonth,
                                            rev.myRecurBooking.monthlyDay
                                            );
                                    }
                                    else
                                    {
                                        if (rev.myRecurBooking.monthlyEveryMonth == 0) rev.myRecurBooking.monthlyEveryMonth = 1;
                                        appointment.Recurrence = new Recurrence.RelativeMonthlyPattern(
                                            dtr,
                                            rev.myRecurBooking.monthlyEveryMonth,
                                            (DayOfTheWeek)rev.myRecurBooking.monthlyTheDay,
                                            (DayOfTheWeekIndex)rev.myRecurBooking.monthlyThe
                                            );
                                    }
                                    break;
                                case 3:
                                    // yearlyMonth is cast to the EWS Month enum, where 1 is
                                    // January, so a stored 0 is first raised to 1.
                                    if (rev.myRecurBooking.yearlyEvery == 0) rev.myRecurBooking.yearlyEvery = 1;
                                    if (rev.myRecurBooking.yearlyMonth == 0) rev.myRecurBooking.yearlyMonth = 1;
                                    if (rev.myRecurBooking.yearlyMode == 0)
                                    {
                                        if (rev.myRecurBooking.yearlyDay == 0) rev.myRecurBooking.yearlyDay = 1;
                                        appointment.Recurrence = new Recurrence.YearlyPattern(
                                            dtr,
                                            (Month)rev.myRecurBooking.yearlyMonth,
                                            rev.myRecurBooking.yearlyDay
                                            );
                                    }
                                    else
                                    {
                                        appointment.Recurrence = new Recurrence.RelativeYearlyPattern(
                                            dtr,
                                            (Month)rev.myRecurBooking.yearlyMonth,
                                            (DayOfTheWeek)rev.myRecurBooking.yearlyWeekDay,
                                            (DayOfTheWeekIndex)rev.myRecurBooking.monthlyThe
                                            );
                                    }
                                    break;
                            }
                            if (appointment.Recurrence != null)
                            {
                                // The pattern's start is reset to the appointment's converted
                                // start. The parsed dtr is still used below as the value that an
                                // end date must exceed.
                                appointment.Recurrence.StartDate = appointment.Start;
                                AjouteDebug("rev.myRecurBooking.endDate=" + rev.myRecurBooking.endDate);
                                // endMode 0 ends on a date, 1 after a count, and 2 never. An end
                                // date not later than dtr, or an empty one, gives exactly one
                                // occurrence, and an endAfter of 0 also becomes one occurrence.
                                switch (rev.myRecurBooking.endMode)
                                {
                                    case 0:
                                        if(rev.myRecurBooking.endDate != "")
                                        {
                                            AjouteDebug("P1");
                                            DateTime dtr1 = DateTime.Parse(rev.myRecurBooking.endDate, provider);
                                            if (dtr1 > dtr)
                                            {
                                                appointment.Recurrence.EndDate = dtr1;
                                            }
                                            else
                                            {
                                                appointment.Recurrence.NeverEnds();
                                                appointment.Recurrence.NumberOfOccurrences = 1;
                                            }
                                        }
                                        else
                                        {
                                            appointment.Recurrence.NeverEnds();
                                            appointment.Recurrence.NumberOfOccurrences = 1;
                                        }
                                        break;
                                    case 1:
                                        if (rev.myRecurBooking.endAfter == 0) rev.myRecurBooking.endAfter = 1;
                                        AjouteDebug("P3");
                                        appointment.Recurrence.NeverEnds();
                                        appointment.Recurrence.NumberOfOccurrences = rev.myRecurBooking.endAfter;
                                        break;
                                    case 2:
                                        AjouteDebug("P4");
                                        appointment.Recurrence.NeverEnds();
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception afs)
                    {
                        Exception ex = afs;
                        AjouteDebug("getAppointmentsForRoom recurrence Exceptionap: " + ex.Message);
                        debugMess += "getAppointmentsForRoom recurrence Exception: " + ex.Message + "\r\n";
                        throw;
                    }
                    AjouteDebug("attachmentP1b r.id=" + r.id + " r.name=" + r.name);
                    AjouteDebug("attachmentP1b fid avant");
                    AjouteDebug("attachmentP1b fid=" + fId);
                    AjouteDebug("attachmentP1b fid après");                    
                    // Only the redirected auditorium case with a single "mail:" entry takes this
                    // path. r's mailbox is added as a resource, rg's address as a required
                    // attendee, and the item is saved in the calendar of rg's mailbox with
                    // invitations sent to all. The first five characters of rg.calendarName are
                    // dropped in the same way as for r.
                    if (doitG == true && r.calendarName.Contains(',') == false && r.calendarName.StartsWith("mail:") == true)
                    {
                        string ress = r.calendarName.Substring(5);
                        fId = new FolderId(WellKnownFolderName.Calendar, rg.calendarName.Substring(5));
                        AjouteDebug("appointment doitG=true add ressource:" + ress + " fid=" + fId + " calendarname=" + rg.calendarName);
                        appointment.Resources.Add(ress);
                        appointment.RequiredAttendees.Add(rg.calendarName.Substring(5));
                        AjouteDebug("appointment doitG=true après add ressource:" + ress);
                        appointment.Save(fId, SendInvitationsMode.SendToAllAndSaveCopy);
                        
                    }
                    else
                    {
                        // Every other case saves without invitations, into fId or into the default
                        // Calendar when no folder was resolved.
                        appointment.Save(fId ?? new FolderId(WellKnownFolderName.Calendar), SendInvitationsMode.SendToNone);
                    }
                    // eventId is written before the clash search so that the new item can be
                    // recognized by its id among the results.
                    rev.eventId = appointment.Id.ToString();
                    AjouteDebug("appointment créé:" + appointment.Id);
                    bool conflitDetected = false;
                    DateTime dts = appointment.Start;
                    dts.AddMinutes(1);
                    DateTime dte = appointment.End;
                    dte.AddMinutes(-1);
                    // The clash search uses the appointment's times, which are in server local time. Any item
                    // overlapping that window counts, up to p.maxEvents items.
                    CalendarView view = new CalendarView(dts, dte, p.maxEvents);
                    if (view == null)
                    {
                        AjouteDebug("creeEventE: no view");
                    }
                    else
                    {
                        // Only ids are fetched at first; full properties are loaded in one batch
                        // below, and only when there is something to compare.
                        view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                        // The search runs in the folder the item was saved to when fId is known,
                        // else in the default Calendar of myService. In the redirected case fId
                        // was replaced by rg's calendar, so the search looks there.
                        CalendarFolder AK_Calendar = fId != null ? CalendarFolder.Bind(myService, fId) : CalendarFolder.Bind(myService, WellKnownFolderName.Calendar);
                        if (AK_Calendar != null)
                        {
                            FindItemsResults<Appointment> AK_appointments = AK_Calendar.FindAppointments(view);
                            if (AK_appointments == null)
                            {
                                AjouteDebug("creeEventE: no appointment");
                            }
                            else
                            {
                                if (AK_appointments.Items.Count == 0)
                                {
                                    AjouteDebug("creeEventE: no appointment1");
                                }
                                else
                                {
                                    AjouteDebug("creeEventE: appointment count=" + AK_appointments.Items.Count);

                                    // The new appointment itself falls inside the window, so one
                                    // result means there is no other booking; a clash is possible
                                    // only with two or more results.
                                    if (AK_appointments.Items.Count > 1)
                                    {
                                        // Subject, id, start, end, organizer and conflicting
                                        // meetings are loaded for all found items in one
                                        // LoadPropertiesForItems call rather than one request per
                                        // item.
                                        PropertySet p1 = new PropertySet(BasePropertySet.FirstClassProperties);
                                        p1.Add(ItemSchema.Subject);
                                        p1.Add(ItemSchema.Id);
                                        p1.Add(AppointmentSchema.Start);
                                        p1.Add(AppointmentSchema.End);
                                        p1.Add(AppointmentSchema.Organizer);
                                        p1.Add(AppointmentSchema.ConflictingMeetings);
                                        myService.LoadPropertiesForItems(AK_appointments, p1);
                                        String rString = String.Empty;
                                        foreach (Appointment AK_appoint in AK_appointments)
                                        {
                                            // Each found item is copied into a TELREVEXRoomEvent
                                            // only for the comparison; the object is not kept
                                            // after the loop.
                                            QuaviZo.sources.TELREVEXRoomEvent e = new QuaviZo.sources.TELREVEXRoomEvent();
                                            e.room_name = r.name;
                                            e.signage_name = r.signageName;
                                            if (e.signage_name == "") e.signage_name = e.room_name;
                                            e.idEvent = AK_appoint.Id.ToString();
                                            try
                                            {
                                                if (AK_appoint.Subject != null) e.name = AK_appoint.Subject;
                                                else e.name = "";
                                            }
                                            catch
                                            {
                                                e.name = "";
                                            }
                                            try
                                            {
                                                // A missing or unreadable start or end gets fixed
                                                // placeholder values, so the item can still be
                                                // compared instead of stopping the loop.
                                                if (AK_appoint.Start != null)
                                                {
                                                    DateTime d = Convert.ToDateTime(AK_appoint.Start);
                                                    // Store as strings
                                                    e.start_time = d.ToString("yyyy-MM-dd HH:mm:ss");
                                                    e.startTime = d;
                                                }
                                                else
                                                {
                                                    e.start_time = "1900-01-01 00:00:00";
                                                    e.startTime = new DateTime(2000, 1, 1);
                                                }
                                            }
                                            catch
                                            {
                                                e.start_time = "1900-01-01 00:00:00";
                                                e.startTime = new DateTime(2000, 1, 1);
                                            }
                                            try
                                            {
                                                if (AK_appoint.End != null)
                                                {
                                                    DateTime d = Convert.ToDateTime(AK_appoint.End);
                                                    // Store as strings
                                                    e.end_time = d.ToString("yyyy-MM-dd HH:mm:ss");
                                                    e.endTime = d;
                                                }
                                                else
                                                {
                                                    e.end_time = "1900-01-01 00:00:00";
                                                    e.endTime = new DateTime(2000, 1, 1);
                                                }
                                            }
                                            catch
                                            {
                                                e.end_time = "1900-01-01 00:00:00";
                                                e.endTime = new DateTime(2000, 1, 1);
                                            }
                                            // This reverses the conversion used when saving:
                                            // server local times are turned back into the building
                                            // zone so they can be compared with rev.StartDate and
                                            // rev.EndDate, which hold building-zone values. With
                                            // the server at UTC and the building at UTC+1, 09:00
                                            // read back becomes 10:00.
                                            if (Be.btimezoneStd != "")
                                            {
                                                TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                                TimeZoneInfo localZone = TimeZoneInfo.Local;
                                                if (zone != null && localZone != null)
                                                {
                                                    e.startTime = DateTime.SpecifyKind(e.startTime, DateTimeKind.Unspecified);
                                                    e.endTime = DateTime.SpecifyKind(e.endTime, DateTimeKind.Unspecified);
                                                    DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(e.startTime, localZone);
                                                    e.startTime = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                                                    dtt = TimeZoneInfo.ConvertTimeToUtc(e.endTime, localZone);
                                                    e.endTime = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                                                }
                                            }
                                            EmailAddress ema = AK_appoint.Organizer;
                                            if(ema != null)
                                            {
                                                // The organizer's name and address are appended with
                                                // +=, so they add to whatever author and authorMail
                                                // already held.
                                                e.author += ema.Name;
                                                e.authorMail += ema.Address.ToString();

                                            }
                                            AjouteDebug("creeEventE: appointment créé trouvé:" + e.name + " id=" + e.idEvent + " " + rev.eventId);
                                            // An item counts as the new booking itself when its id
                                            // matches, or when its subject and converted start
                                            // both equal the booking's. Neither case marks a
                                            // clash.
                                            if (e.idEvent == rev.eventId)
                                            {
                                                AjouteDebug("creeEventE: appointment créé trouvé");

                                            }
                                            else
                                            {
                                                if (e.name == rev.title && e.startTime == rev.StartDate)
                                                {
                                                    AjouteDebug("creeEventE: appointment créé trouvé (1)");
                                                }
                                                else
                                                {
                                                    AjouteDebug("creeEventE: pas le même");
                                                    // Two intervals overlap unless one ends at or before
                                                    // the other starts. For a booking from 10:00 to
                                                    // 11:00, an item from 11:00 to 12:00 only touches
                                                    // the end and is ignored, while one from 10:30 to
                                                    // 11:30 is a clash.
                                                    if (e.endTime <= rev.StartDate)
                                                    {
                                                    }
                                                    else if (e.startTime >= rev.EndDate)
                                                    {
                                                    }
                                                    else
                                                    {
                                                        conflitDetected = true;

                                                        System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                                        // The reason packs the clash into one string
                                                        // separated by "¤": a marker, then the subject,
                                                        // organizer address, organizer name, start and end
                                                        // in dd/MM/yyyy HH:mm. With several clashes, the
                                                        // last one checked is kept.
                                                        rev.reason = "conflitDetected¤" + e.name + "¤" + e.authorMail + "¤" + e.author + "¤"
                                                        + e.startTime.ToString("dd/MM/yyyy HH:mm", provider) + "¤"
                                                        + e.endTime.ToString("dd/MM/yyyy HH:mm", provider);
                                                    }
                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("creeEventE: no view1");
                        }
                    }
                    // On a clash, the item just saved is hard-deleted and "" is returned.
                    // rev.eventId still holds the deleted id, and rev.reason describes the clash.
                    if (conflitDetected == true)
                    {
                        AjouteDebug("creeEventE: conflitDetected == true");
                        appointment.Delete(DeleteMode.HardDelete);
                        return "";
                    }
                    return appointment.Id.ToString();


                }
                else
                {
                    string eventId = rev.eventId;
                    // A recurring event id, when present, is used instead of eventId, so the
                    // update binds that item.
                    if(rev.recurringEventId != "")
                    {
                        eventId = rev.recurringEventId;
                    }
                    // limitedUpdate 1 loads only the subject and writes back the subject and
                    // Param1, leaving times, body, location and attachments unchanged on the
                    // server.
                    if (rev.limitedUpdate == 1)
                    {
                        Appointment appointment1 = Appointment.Bind(myService, eventId, new PropertySet(ItemSchema.Subject));
                        if (appointment1 != null)
                        {
                            appointment1.Subject = rev.title;
                            rev.lastModifiedDate = DateTime.Now;
                            rev.faitArgument();
                            AjouteDebug("appointment rev.Param1 (1):" + rev.Param1);
                            if (rev.Param1 != "")
                            {
                                appointment1.SetExtendedProperty(_extendedPropEventId, rev.Param1);
                            }
                            AjouteDebug("appointment P1");
                            // AlwaysOverwrite makes the server take these values even if the item
                            // changed since it was bound, and no update notices are sent.
                            appointment1.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                            AjouteDebug("appointment updaté1:" + eventId);
                            return eventId;
                        }
                        else
                        {
                            AjouteDebug("appointment cannot find event1 id=" + eventId);
                        }
                    }
                    else
                    {
                        PropertySet p1 = new PropertySet(BasePropertySet.FirstClassProperties);
                        p1.Add(ItemSchema.Body);
                        // Bit 27 of the building flags selects HTML as the requested body type;
                        // otherwise the body is loaded as plain text.
                        Boolean val = getBitFromValue(Be.Flags1, 27);
                        if (val)
                        { //27 HTML / 28 SMSText
                            p1.RequestedBodyType = BodyType.HTML;
                        }
                        else
                        {
                            p1.RequestedBodyType = BodyType.Text;
                        }
                        p1.Add(ItemSchema.Subject);
                        p1.Add(ItemSchema.Id);
                        p1.Add(AppointmentSchema.Start);
                        p1.Add(AppointmentSchema.End);
                        p1.Add(AppointmentSchema.ConflictingMeetings);
                        p1.Add(AppointmentSchema.Location);
                        p1.Add(ItemSchema.Attachments);
                        p1.Add(AppointmentSchema.Recurrence);
                        
                        Appointment appointment1 = Appointment.Bind(myService, eventId, p1);
                        if (appointment1 != null)
                        {
                            appointment1.Subject = rev.title;
                            if (rev.description != null && rev.description.StartsWith("data:application/xml;base64,"))
                            {
                                String desc = rev.description.Substring(28);
                                byte[] data = Convert.FromBase64String(desc);
                                desc = Encoding.UTF8.GetString(data);
                                appointment1.Body = new MessageBody(
                                    BodyType.HTML, desc
                                );
                            }
                            else
                            {
                                appointment1.Body = rev.description;
                            }
                            // Unlike the create path, the raw times go onto the appointment first,
                            // and the conversion then reads them back from appointment1, so rev
                            // keeps its original dates and kind.
                            appointment1.Start = rev.StartDate;
                            appointment1.End = rev.EndDate;
                            if (appointment1.Recurrence != null)
                            {
                                AjouteDebug("updateEvent Recurrence!=null");
                            }
                            if (Be.btimezoneStd != "")
                            {
                                TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                TimeZoneInfo localZone = TimeZoneInfo.Local;
                                if (zone != null && localZone != null)
                                {
                                    // The kind is cleared before the conversion so that
                                    // ConvertTimeToUtc treats each value as a building-zone time;
                                    // 10:00 in a UTC+1 building on a UTC server is stored as
                                    // 09:00.
                                    appointment1.Start = DateTime.SpecifyKind(appointment1.Start, DateTimeKind.Unspecified);
                                    appointment1.End = DateTime.SpecifyKind(appointment1.End, DateTimeKind.Unspecified);
                                    
                                    DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(appointment1.Start, zone);
                                    appointment1.Start = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                                    dtt = TimeZoneInfo.ConvertTimeToUtc(appointment1.End, zone);
                                    appointment1.End = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                                }
                            }
                            appointment1.Location = r.name;
                            AjouteDebug("attachmentP2");
                            // Attachments go through the same helper and the same three slots as
                            // on create, after the item has been bound with its existing
                            // attachments loaded.
                            addAttachments(appointment1, rev.attachment1, rev.attachment2, rev.attachment3);
                            rev.lastModifiedDate = DateTime.Now;
                            rev.faitArgument();
                            AjouteDebug("appointment rev.Param1:" + rev.Param1);
                            if (rev.Param1 != "")
                            {
                                appointment1.SetExtendedProperty(_extendedPropEventId, rev.Param1);
                            }
                            // All changes are sent in a single Update call; if it throws, the
                            // outer catch returns "" and the modified stamp set on rev just above
                            // is kept.
                            appointment1.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                            AjouteDebug("appointment updaté:" + eventId);
                            return eventId;
                        }
                        else
                        {
                            // Leaving this branch reaches the final return, so an update whose
                            // item can't be bound yields "".
                            AjouteDebug("appointment cannot find event id=" + rev.eventId);
                        }
                    }
                }
            }
            catch (Exception afs)
            {
                // Every exception above, including the rethrown recurrence error, is logged here
                // and the method returns "" instead of throwing. An appointment saved before the
                // failure stays in Exchange.
                Exception ex = afs;
                AjouteDebug("creeEventE Exceptionappoint: " + ex.Message);
                debugMess += "creeEventE Exception: " + ex.Message + "\r\n";
            }
            return "";
        }
    }
}
