/*
 * Creates or updates an Exchange calendar appointment for a room booking through the EWS Managed
 * API. It returns the item's Exchange id on success, or "" on conflict or failure. An empty
 * rev.eventId sends control down the create path: it resolves the target folder from
 * r.calendarName, fills in subject, body, times, location, attachments, confirmation code and
 * recurrence, and saves the item. It then reads back the booking's time range and deletes the new
 * item if another appointment overlaps it. A non-empty eventId instead binds the existing item and
 * overwrites either its subject alone or its full set of fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.sources;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Data;
using System.Threading.Tasks;


namespace QuaviZo.booking
{
    internal partial class bookingSystem
    {

        // ---------------------------------------------------------------------------
        public async Task<string> creeEventE(TELREVEXBookingElt Be, Batiment bat, Room r, TELREVEXRoomEventBDD rev)
        {
            // debugMess collects exception text from the catch blocks alongside the AjouteDebug
            // log; it is not part of the return value.
            string debugMess = "";


            // Any exception not handled inside, including the recurrence errors rethrown below,
            // ends in the outer catch, so callers get "" instead of an exception.
            try
            {
                AjouteDebug("creeEventE " + rev.title + " room=" + r.name + " r.calendarName=" + r.calendarName);

                // Our object that we use to attempt to add a new appointment to the users calendar
                rev.reason = "";

                // PublicFolder holds r.calendarName, a comma separated list of folder specs that
                // only the create path reads to choose where to save.
                string PublicFolder = r.calendarName;





                // This call is awaited before r.myService is read on the next line. Every EWS call
                // below, including Bind, Save, FindAppointments and Update, goes through that
                // service.
                await GetExchangeServiceHead(Be, r);

                Microsoft.Exchange.WebServices.Data.ExchangeService myService = r.myService;


                // doitG selects the save path that adds the room's mailbox as resource and
                // required attendee and sends invitations. It is set only for the four room ids
                // tested below, and only when the lower-cased name starts with "auditorium".
                bool doitG = false;


                // rg is the room whose mailbox the doitG save path books and invites: the room
                // itself.
                QuaviZo.sources.Room rg = r;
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


                Microsoft.Exchange.WebServices.Data.Appointment appointment;
                // A null or empty eventId means the booking has no Exchange item yet, so one is
                // created. Otherwise the existing item is bound and updated.
                if (rev.eventId == null || rev.eventId == "")
                {
                    AjouteDebug("rev.eventId=null");


                    Microsoft.Exchange.WebServices.Data.FolderId fId = null;
                    // When calendarId or the calendar name is empty, fId stays null and the
                    // appointment is saved in the default calendar.
                    if (r.calendarId != "")
                    {
                    }
                    else if (PublicFolder == "")
                    {
                    }
                    else
                    { // looking for the secretary's mailbox public root folder
                        // Each entry is "ID:" plus a folder id, "mail:" plus a mailbox address
                        // whose Calendar is used, or a folder name to search for. ID and mail
                        // entries always overwrite fId, while a name is searched only while fId is
                        // still null. For example, "Rooms,ID:abc" first finds Rooms and then
                        // replaces it with abc, whereas "ID:abc,Rooms" keeps abc and never
                        // searches.
                        List<string> folderPaths = PublicFolder.Split(',').ToList<string>();
                        if (folderPaths.Count > 0)
                        {
                            for (int fp = 0; fp < folderPaths.Count; fp++)
                            {
                                if (folderPaths[fp].StartsWith("ID:"))
                                {
                                    // The text after the three-character prefix converts
                                    // implicitly to a FolderId, so no lookup is made to check that
                                    // it exists.
                                    fId = folderPaths[fp].Substring(3);
                                }
                                else if (folderPaths[fp].StartsWith("mail:"))
                                {
                                    // The FolderId addresses the well-known Calendar folder of the
                                    // mailbox named after "mail:".
                                    fId = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar, folderPaths[fp].Substring(5));
                                }
                                else
                                {
                                    Microsoft.Exchange.WebServices.Data.Folder myPublicFoldersRoot = null;
                                    if (fId == null)
                                    {
                                        // Three roots are tried in turn: the service's Calendar,
                                        // its message folder root, then the public folders root.
                                        // Each is tried only if the previous search left fId null,
                                        // so the first match wins.
                                        myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar);
                                        if (myPublicFoldersRoot != null)
                                        {
                                            fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                        }
                                    }
                                    if (fId == null)
                                    {
                                        myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot);
                                        if (myPublicFoldersRoot != null)
                                        {
                                            fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                        }
                                    }
                                    if (fId == null)
                                    {
                                        myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, Microsoft.Exchange.WebServices.Data.WellKnownFolderName.PublicFoldersRoot);
                                        if (myPublicFoldersRoot != null)
                                        {
                                            fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // fId may still be null here, which means the default calendar, so the log
                    // call is wrapped and any exception it raises is ignored.
                    try
                    {
                        AjouteDebug("fid:" + fId.ToString());
                    }
                    catch { }
                    // ------------ preparation of the event and save it

                    appointment = new Microsoft.Exchange.WebServices.Data.Appointment(myService);
                    // The subject comes straight from the booking title.
                    appointment.Subject = rev.title;
                    //https://learn.microsoft.com/en-us/dotnet/api/microsoft.exchange.webservices.data.appointment.body?view=exchange-ews-api#microsoft-exchange-webservices-data-appointment-body
                    if (rev.description != null && rev.description.StartsWith("data:application/xml;base64,"))
                    {
                        // A description given as a base64 data URL is decoded as UTF-8 and stored
                        // as an HTML body. For example, the prefix followed by PGI+SGk8L2I+ yields
                        // <b>Hi</b>. Invalid base64 throws and ends in the outer catch.
                        string base64data = rev.description.Substring("data:application/xml;base64,".Length);
                        byte[] data = Convert.FromBase64String(base64data);
                        base64data = System.Text.Encoding.UTF8.GetString(data);
                        appointment.Body = new Microsoft.Exchange.WebServices.Data.MessageBody(Microsoft.Exchange.WebServices.Data.BodyType.HTML, base64data);

                    }
                    else
                    {
                        // Any other description, including null, is assigned as is through the
                        // string conversion of MessageBody.
                        appointment.Body = rev.description;
                    }

                    // The booking times are first copied unchanged; they stay that way when the
                    // building has no time zone id.
                    AjouteDebug("rev.StartDate=" + rev.StartDate.ToShortTimeString() + " rev.EndDate=" + rev.EndDate.ToShortTimeString());
                    appointment.Start = rev.StartDate;
                    appointment.End = rev.EndDate;
                    // When the building has a zone id, rev.StartDate and rev.EndDate are read as
                    // wall-clock times in that zone and converted to the server's local zone for
                    // Exchange. For example, with the building at UTC+2 and the server at UTC,
                    // 10:00 becomes 08:00. FindSystemTimeZoneById throws for an unknown id, which
                    // ends in the outer catch.
                    if (Be.btimezoneStd != "")
                    {
                        //Convertir la date dans le fuseau horaire source
                        TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                        TimeZoneInfo localZone = TimeZoneInfo.Local;

                        if (zone != null && localZone != null)
                        {
                            // Setting Kind to Unspecified lets ConvertTimeToUtc read the value as
                            // a time in zone. With a Local or Utc kind it throws unless zone
                            // matches that kind. rev keeps these building-zone values, which the
                            // conflict check below compares against.
                            rev.StartDate = DateTime.SpecifyKind(rev.StartDate, DateTimeKind.Unspecified);
                            rev.EndDate = DateTime.SpecifyKind(rev.EndDate, DateTimeKind.Unspecified);
                            DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(rev.StartDate, zone);
                            appointment.Start = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                            dtt = TimeZoneInfo.ConvertTimeToUtc(rev.EndDate, zone);
                            appointment.End = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                        }

                    }
                    // The logged times are the converted ones actually sent to Exchange.
                    AjouteDebug("suite appointment.Start=" + appointment.Start.ToShortTimeString() + " appointment.End=" + appointment.End.ToShortTimeString());

                    // The location shown in Exchange is the room name, not the calendar name.
                    appointment.Location = r.name;
                    AjouteDebug("attachmentP1");

                    // All three attachment slots are handed to addAttachments together, before the
                    // item is first saved.
                    addAttachments(appointment, rev.attachment1, rev.attachment2, rev.attachment3);

                    // Creation and last-modified times share a single Now value, and faitArgument
                    // runs after both are set.
                    rev.CreatedDate = System.DateTime.Now;
                    rev.lastModifiedDate = rev.CreatedDate;
                    rev.faitArgument();

                    // For rooms that use confirmation codes, a missing code is filled with a new
                    // id from createUniqueIDSQL(100000000). putArgument1 runs before confCode is
                    // assigned, and faitArgument runs once more after it.
                    if (r.codeConfirmation)
                    {
                        if (rev.confCode == "")
                        {
                            int userId = 100000000;
                            int id = myTELREVEXHelper.TELREVEX.telrevexEVW.createUniqueIDSQL(userId);
                            rev.putArgument1();
                            rev.confCode = id.ToString();
                            rev.faitArgument();
                        }
                    }
                    // A non-empty Param1 is written to the item under _extendedPropEventId, so the
                    // Exchange appointment carries that value. An empty Param1 writes nothing.
                    if (rev.Param1 != "")
                    {
                        appointment.SetExtendedProperty(_extendedPropEventId, rev.Param1);
                    }



                    AjouteDebug("attachmentP1a");
                    //https://stackoverflow.com/questions/8682819/creating-recurring-appointments-with-ews-managed-api
                    try
                    {
                        // Any failure while building the recurrence is logged here and thrown
                        // on, so the appointment is not saved and the outer catch returns "".
                        if (rev.myRecurBooking != null)
                        {
                            // Recurrence dates are parsed with the fr-FR culture, so text dates
                            // put the day before the month. When startDate is empty, dtr stays at
                            // the converted appointment start.
                            CultureInfo provider = new CultureInfo("fr-FR");

                            DateTime dtr = appointment.Start;
                            AjouteDebug("rev.myRecurBooking.startDate=" + rev.myRecurBooking.startDate);
                            if (rev.myRecurBooking.startDate != "")
                            {
                                dtr = DateTime.Parse(rev.myRecurBooking.startDate, provider);
                            }


                            AjouteDebug("rev.myRecurBooking.recurrenceType=" + rev.myRecurBooking.recurrenceType);
                            // recurrenceType values 0 to 3 pick daily, weekly, monthly or yearly.
                            // Any other value leaves Recurrence unset, so the item is saved as a
                            // single occurrence.
                            switch (rev.myRecurBooking.recurrenceType)
                            {
                                case 0: //Daily
                                    AjouteDebug("rev.myRecurBooking.dailyEveryMode=" + rev.myRecurBooking.dailyEveryMode);
                                    // dailyEveryMode is passed as the day interval with no default
                                    // for zero, unlike the other patterns.
                                    appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.DailyPattern(dtr, rev.myRecurBooking.dailyEveryMode);
                                    break;
                                case 1: //Weekly
                                    // A zero weekly interval becomes 1. The days come from
                                    // positions 0 through 6 of weeklyDays, tested by
                                    // getBitFromValue and mapped to Sunday through Saturday in
                                    // that order.
                                    if (rev.myRecurBooking.weeklyEvery == 0) rev.myRecurBooking.weeklyEvery = 1;
                                    List<Microsoft.Exchange.WebServices.Data.DayOfTheWeek> dow1 = new List<Microsoft.Exchange.WebServices.Data.DayOfTheWeek>();
                                    if (rev.myRecurBooking.weeklyDays != 0)
                                    {
                                        bool val = getBitFromValue(rev.myRecurBooking.weeklyDays, 0);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Sunday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 1);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Monday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 2);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Tuesday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 3);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Wednesday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 4);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Thursday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 5);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Friday);
                                        }
                                        val = getBitFromValue(rev.myRecurBooking.weeklyDays, 6);
                                        if (val == true)
                                        {
                                            dow1.Add(Microsoft.Exchange.WebServices.Data.DayOfTheWeek.Saturday);
                                        }

                                        // Only days whose position tested true are put in the
                                        // pattern's day list.
                                        appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern(dtr, rev.myRecurBooking.weeklyEvery, dow1.ToArray());
                                    }
                                    else
                                    {
                                        // When weeklyDays is 0, null is passed as the day list.
                                        appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.WeeklyPattern(dtr, rev.myRecurBooking.weeklyEvery, null);

                                    }
                                    break;
                                case 2: //monthly
                                    // monthlyMode 0 means a fixed day of the month, and a zero
                                    // interval or zero day each becomes 1. Any other mode builds a
                                    // relative pattern such as "second Tuesday". It casts
                                    // monthlyTheDay to DayOfTheWeek and monthlyThe to
                                    // DayOfTheWeekIndex, so the stored numbers must match those
                                    // enum values.
                                    if (rev.myRecurBooking.monthlyMode == 0)
                                    {
                                        if (rev.myRecurBooking.monthlyEveryMonth == 0) rev.myRecurBooking.monthlyEveryMonth = 1;
                                        if (rev.myRecurBooking.monthlyDay == 0) rev.myRecurBooking.monthlyDay = 1;
                                        appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.MonthlyPattern(dtr, rev.myRecurBooking.monthlyEveryMonth, rev.myRecurBooking.monthlyDay);
                                    }
                                    else
                                    {
                                        if (rev.myRecurBooking.monthlyEveryMonth == 0) rev.myRecurBooking.monthlyEveryMonth = 1;
                                        appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.RelativeMonthlyPattern(dtr, rev.myRecurBooking.monthlyEveryMonth, (Microsoft.Exchange.WebServices.Data.DayOfTheWeek)rev.myRecurBooking.monthlyTheDay, (Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex)rev.myRecurBooking.monthlyThe);
                                    }
                                    break;
                                case 3://Yearly
                                    // A zero interval and a zero month each default to 1. The
                                    // month number is cast to the EWS Month enum, where January is
                                    // 1.
                                    if (rev.myRecurBooking.yearlyEvery == 0) rev.myRecurBooking.yearlyEvery = 1;
                                    if (rev.myRecurBooking.yearlyMonth == 0) rev.myRecurBooking.yearlyMonth = 1;
                                    // yearlyMode 0 means a fixed day of a month, with a zero day
                                    // becoming 1.
                                    if (rev.myRecurBooking.yearlyMode == 0)
                                    {
                                        if (rev.myRecurBooking.yearlyDay == 0) rev.myRecurBooking.yearlyDay = 1;
                                        appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.YearlyPattern(dtr, (Microsoft.Exchange.WebServices.Data.Month)rev.myRecurBooking.yearlyMonth, rev.myRecurBooking.yearlyDay);
                                    }
                                    else
                                    {
                                        // The relative yearly pattern takes its week index from
                                        // monthlyThe, the same field the relative monthly pattern
                                        // uses.
                                        appointment.Recurrence = new Microsoft.Exchange.WebServices.Data.Recurrence.RelativeYearlyPattern(dtr, (Microsoft.Exchange.WebServices.Data.Month)rev.myRecurBooking.yearlyMonth, (Microsoft.Exchange.WebServices.Data.DayOfTheWeek)rev.myRecurBooking.yearlyWeekDay, (Microsoft.Exchange.WebServices.Data.DayOfTheWeekIndex)rev.myRecurBooking.monthlyThe);

                                    }
                                    break;
                            }
                            // The end rule is applied only when one of the four cases above built
                            // a pattern.
                            if (appointment.Recurrence != null)
                            {

                                // The pattern start is reset to appointment.Start. A parsed
                                // startDate therefore only reaches the pattern constructor and the
                                // end-by comparison below.
                                appointment.Recurrence.StartDate = appointment.Start;
                                AjouteDebug("rev.myRecurBooking.endDate=" + rev.myRecurBooking.endDate);
                                // endMode 0 ends by a date, 1 ends after a count and 2 never ends.
                                // Any other value leaves the end as the pattern constructor set
                                // it.
                                switch (rev.myRecurBooking.endMode)
                                {
                                    case 0: //End by
                                        // An end date later than dtr becomes the series end. An
                                        // empty end date, or one not later than dtr, gives exactly
                                        // one occurrence. For example, a dtr on the 10th with an
                                        // endDate on the 5th yields one occurrence.
                                        if (rev.myRecurBooking.endDate != "")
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
                                    case 1: //End After
                                        // A count of 0 becomes 1. NeverEnds runs first, then the
                                        // count is set.
                                        if (rev.myRecurBooking.endAfter == 0) rev.myRecurBooking.endAfter = 1;
                                        AjouteDebug("P3");
                                        appointment.Recurrence.NeverEnds();
                                        appointment.Recurrence.NumberOfOccurrences = rev.myRecurBooking.endAfter;
                                        break;
                                    case 2: // No end date
                                        AjouteDebug("P4");
                                        appointment.Recurrence.NeverEnds();

                                        break;
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and rethrown, so nothing is saved and the outer
                        // catch returns "".
                        AjouteDebug("getAppointmentsForRoom recurrence Exceptionap: " + ex.Message);
                        debugMess += "getAppointmentsForRoom recurrence Exception: " + ex.Message + "\r\n";
                        throw;
                    }



                    AjouteDebug("attachmentP1b r.id=" + r.id + " r.name=" + r.name);

                    AjouteDebug("attachmentP1b fid avant");

                    AjouteDebug("attachmentP1b fid=" + fId);
                    AjouteDebug("attachmentP1b fid après");
                    // For doitG rooms whose calendarName is a single "mail:" entry, fId is rebuilt
                    // as that mailbox's Calendar, and the address is added as both resource and
                    // required attendee. Invitations are then sent to all and a copy is saved.
                    // Every other case saves without invitations into fId, or into the default
                    // Calendar when fId is null.
                    if (doitG == true && r.calendarName.Contains(',') == false && r.calendarName.StartsWith("mail:"))
                    {
                        string email1 = r.calendarName.Substring(5);
                        fId = new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar, rg.calendarName.Substring(5));
                        AjouteDebug("appointment doitG=true add ressource:"+ email1+ " fid=" + fId +" calendarname="+rg.calendarName);
                        appointment.Resources.Add(email1);
                        appointment.RequiredAttendees.Add(rg.calendarName.Substring(5));
                        AjouteDebug("appointment doitG=true après add ressource:"+ email1);
                        appointment.Save(fId, SendInvitationsMode.SendToAllAndSaveCopy);
                    }
                    else
                    {
                        appointment.Save(fId ?? new FolderId(WellKnownFolderName.Calendar), SendInvitationsMode.SendToNone);
                    }

                    // The new Exchange id is written to rev before the conflict check. It stays
                    // there even if the item is deleted below.
                    rev.eventId = appointment.Id.ToString();

                    AjouteDebug("appointment créé:" + appointment.Id.ToString());

                    // From here, the calendar the item was saved in is searched over the booking's
                    // range to find other appointments that overlap it.
                    bool conflitDetected = false;
                    DateTime dts = rev.StartDate;
                    dts.AddMinutes(1);
                    DateTime dte = rev.EndDate;
                    dte.AddMinutes(-1);// 
                    // The view spans rev.StartDate to rev.EndDate, returns at most p.maxEvents
                    // items, and loads ids only.
                    var view = new CalendarView(dts, dte, p.maxEvents);  //should get max 1 appointment (the one just created)
                    view.PropertySet = new PropertySet(BasePropertySet.IdOnly);

                    // The same fId used for Save is used here. A null fId, like Save, means the
                    // default calendar.
                    CalendarFolder AK_Calendar = fId != null ? CalendarFolder.Bind(myService, fId) : CalendarFolder.Bind(myService, WellKnownFolderName.Calendar);
                    // When no calendar, result set or item is found, no conflict is recorded and
                    // the new id is returned.
                    if (AK_Calendar != null)
                    {
                        FindItemsResults<Microsoft.Exchange.WebServices.Data.Appointment> AK_appointments = AK_Calendar.FindAppointments(view);

                        if (AK_appointments != null)
                        {
                            if (AK_appointments.Items.Count > 0)
                            {
                                AjouteDebug("creeEventE: appointment count=" + AK_appointments.Items.Count);
                                // A single result is taken to be the new item itself. Only with
                                // more than one are properties loaded and each item compared.
                                if (AK_appointments.Items.Count > 1)
                                {
                                    // One batched LoadPropertiesForItems call fills subject, times
                                    // and organizer for every found item, instead of one request
                                    // per item.
                                    PropertySet p1 = new PropertySet(BasePropertySet.FirstClassProperties);
                                    p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Subject);
                                    p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Id);
                                    p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start);
                                    p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.End);
                                    p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Organizer);
                                    p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.ConflictingMeetings);
                                    myService.LoadPropertiesForItems(AK_appointments, p1);

                                    foreach (Microsoft.Exchange.WebServices.Data.Appointment AK_appoint in AK_appointments)
                                    {
                                        // e1 gathers one found appointment's name, times and
                                        // organizer for the comparison and for the conflict
                                        // message.
                                        TELREVEXRoomEvent e1 = new TELREVEXRoomEvent();
                                        e1.room_name = r.name;
                                        e1.signage_name = r.signageName;

                                        // An empty signage name falls back to the room name.
                                        if (e1.signage_name == "") e1.signage_name = e1.room_name;

                                        e1.idEvent = AK_appoint.Id.ToString();
                                        try
                                        {
                                            // A subject that is null or fails to load becomes "",
                                            // so it never matches a non-empty title.
                                            if (AK_appoint.Subject != null) e1.name = AK_appoint.Subject;
                                            else e1.name = "";
                                        }
                                        catch
                                        {
                                            e1.name = "";
                                        }

                                        try
                                        {
                                            if (AK_appoint.Start != null)
                                            {
                                                // Fallback values are a 1900 string and a 2000
                                                // DateTime for the same failure.
                                                System.DateTime d = System.Convert.ToDateTime(AK_appoint.Start);

                                                e1.start_time = d.ToString("yyyy-MM-dd HH:mm:ss");
                                                e1.startTime = d;
                                            }
                                            else
                                            {
                                                e1.start_time = "1900-01-01 00:00:00";
                                                e1.startTime = new DateTime(2000, 1, 1);
                                            }
                                        }
                                        catch
                                        {
                                            e1.start_time = "1900-01-01 00:00:00";
                                            e1.startTime = new DateTime(2000, 1, 1);
                                        }

                                        try
                                        {
                                            if (AK_appoint.End != null)
                                            {
                                                System.DateTime d = System.Convert.ToDateTime(AK_appoint.End);

                                                e1.end_time = d.ToString("yyyy-MM-dd HH:mm:ss");
                                                e1.endTime = d;
                                            }
                                            else
                                            {
                                                e1.end_time = "1900-01-01 00:00:00";
                                                e1.endTime = new DateTime(2000, 1, 1);
                                            }
                                        }
                                        catch
                                        {
                                            e1.end_time = "1900-01-01 00:00:00";
                                            e1.endTime = new DateTime(2000, 1, 1);
                                        }

                                        // This is the reverse of the conversion done on save. The
                                        // server-local times returned by Exchange are turned back
                                        // into the building zone, so they compare with
                                        // rev.StartDate and rev.EndDate, which hold building-zone
                                        // values.
                                        if (Be.btimezoneStd != "")
                                        {
                                            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                            TimeZoneInfo localZone = TimeZoneInfo.Local;
                                            if (zone != null && localZone != null)
                                            {
                                                e1.startTime = DateTime.SpecifyKind(e1.startTime, DateTimeKind.Unspecified);
                                                e1.endTime = DateTime.SpecifyKind(e1.endTime, DateTimeKind.Unspecified);
                                                DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(e1.startTime, localZone);
                                                e1.startTime = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                                                dtt = TimeZoneInfo.ConvertTimeToUtc(e1.endTime, localZone);
                                                e1.endTime = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                                            }

                                        }

                                        // The organizer's name and address are appended to e1's
                                        // author fields when present.
                                        EmailAddress ema = AK_appoint.Organizer;
                                        if (ema != null)
                                        {
                                            e1.author += ema.Name;
                                            e1.authorMail += ema.Address.ToString();

                                        }
                                        AjouteDebug("creeEventE: appointment créé trouvé:"+e1.name+" id="+ e1.idEvent+" "+rev.eventId);
                                        // An item counts as the new one when its id equals
                                        // rev.eventId, or when its subject and converted start
                                        // both equal the booking's title and start.
                                        if (e1.idEvent == rev.eventId)
                                        {
                                            AjouteDebug("creeEventE: appointment créé trouvé");
                                        }
                                        else
                                        {
                                            if(e1.name == rev.title && e1.startTime == rev.StartDate)
                                            {

                                                AjouteDebug("creeEventE: appointment créé trouvé (1)");
                                            }
                                            else
                                            {
                                                AjouteDebug("creeEventE: pas le même");
                                                // Overlap test: an item that ends at or before the
                                                // booking's start, or starts at or after its end, is
                                                // ignored. For example, with a booking from 10:00 to
                                                // 11:00, an item from 10:30 to 11:30 conflicts,
                                                // while one from 11:00 to 12:00 does not.
                                                if (e1.endTime <= rev.StartDate)
                                                {
                                                }
                                                else if (e1.startTime >= rev.EndDate)
                                                {
                                                }
                                                else
                                                {
                                                    conflitDetected = true;


                                                    CultureInfo provider = new CultureInfo("fr-FR");
                                                    // reason is the tag conflitDetected followed by the
                                                    // other item's subject, organizer address, organizer
                                                    // name, start and end in dd/MM/yyyy HH:mm, all
                                                    // joined by ¤. A later conflicting item overwrites
                                                    // an earlier one's text.
                                                    rev.reason = "conflitDetected¤" +
                                                        e1.name + "¤" +
                                                        e1.authorMail + "¤" +
                                                        e1.author + "¤" +
                                                        e1.startTime.ToString("dd/MM/yyyy HH:mm", provider) + "¤" +
                                                        e1.endTime.ToString("dd/MM/yyyy HH:mm", provider);
                                                }
                                            }
                                        }
                                    }
                                }


                            }
                            else
                            {
                                AjouteDebug("creeEventE: no appointment1");
                            }
                        }
                        else
                        {
                            AjouteDebug("creeEventE: no appointment");
                        }
                    }
                    else
                    {
                        AjouteDebug("creeEventE: no view1");
                    }
                    if (conflitDetected == true)
                    {
                        AjouteDebug("creeEventE: conflitDetected == true");
                        // On conflict, the just-saved appointment is hard deleted and "" is
                        // returned, so the caller learns the cause from rev.reason.
                        appointment.Delete(DeleteMode.HardDelete);
                        return "";

                    }
                    // Success returns the same id already stored in rev.eventId.
                    return appointment.Id.ToString();


                }
                else
                {
                    // On update, a non-empty recurringEventId is bound instead of eventId, and
                    // that id is the one returned on success.
                    string eventId = rev.eventId;
                    if (rev.recurringEventId != "")
                    {
                        eventId = rev.recurringEventId;
                    }

                    // the call to the function allowing to update an existing appointment in the Exchange data base

                    if (rev.limitedUpdate == 1)
                    {
                        // limitedUpdate 1 loads only the subject and rewrites it together with the
                        // Param1 extended property. Times, body, location and attachments are left
                        // as they are in Exchange.
                        Microsoft.Exchange.WebServices.Data.PropertySet p1 = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.IdOnly);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Subject);

                        appointment = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, eventId, p1);

                        if (appointment != null)
                        {

                            appointment.Subject = rev.title;
                            rev.lastModifiedDate = System.DateTime.Now;
                            rev.faitArgument();
                            AjouteDebug("appointment rev.Param1 (1):" + rev.Param1);
                            if (rev.Param1 != "")
                            {
                                appointment.SetExtendedProperty(_extendedPropEventId, rev.Param1);

                            }
                            AjouteDebug("appointment P1");
                            // AlwaysOverwrite replaces server-side changes without a conflict
                            // error, and SendToNone sends no updates to attendees.
                            appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);

                            AjouteDebug("appointment updaté1:" + eventId);
                            return eventId;
                        }
                        else
                        {
                            // A null bind result falls through to the final return of "".
                            AjouteDebug("appointment cannot find event1 id=" + eventId);
                        }
                    }
                    else
                    {
                        // The full update loads the body plus the first-class properties it
                        // rewrites before assigning new values.
                        Microsoft.Exchange.WebServices.Data.PropertySet p1 = new Microsoft.Exchange.WebServices.Data.PropertySet(BasePropertySet.FirstClassProperties);
                        p1.Add(Microsoft.Exchange.WebServices.Data.ItemSchema.Body);
                        // Bit 27 of Be.Flags1 decides whether the body is requested as HTML or as
                        // plain text.
                        bool val = getBitFromValue(Be.Flags1, 27);
                        if (val == true)
                        {
                            p1.RequestedBodyType = BodyType.HTML;
                        }
                        else
                        {
                            p1.RequestedBodyType = BodyType.Text;
                        }
                        p1.Add(Microsoft.Exchange.WebServices.Data.EmailMessageSchema.Subject);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Id);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Start);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.End);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.ConflictingMeetings);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Location);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Attachments);
                        p1.Add(Microsoft.Exchange.WebServices.Data.AppointmentSchema.Recurrence);
                        appointment = Microsoft.Exchange.WebServices.Data.Appointment.Bind(myService, eventId, p1);

                        if (appointment != null)
                        {

                            appointment.Subject = rev.title;
                            //https://learn.microsoft.com/en-us/dotnet/api/microsoft.exchange.webservices.data.appointment.body?view=exchange-ews-api#microsoft-exchange-webservices-data-appointment-body
                            if (rev.description != null && rev.description.StartsWith("data:application/xml;base64,"))
                            {
                                string base64data = rev.description.Substring("data:application/xml;base64,".Length);
                                byte[] data = Convert.FromBase64String(base64data);
                                base64data = System.Text.Encoding.UTF8.GetString(data);
                                appointment.Body = new Microsoft.Exchange.WebServices.Data.MessageBody(Microsoft.Exchange.WebServices.Data.BodyType.HTML, base64data);

                            }
                            else
                            {
                                appointment.Body = rev.description;
                            }

                            //Date
                            appointment.Start = rev.StartDate;
                            // The new times replace the stored ones. A recurring item's pattern is
                            // only logged, never changed.
                            appointment.End = rev.EndDate;
                            if (appointment.Recurrence != null)
                            {
                                AjouteDebug("updateEvent Recurrence!=null");



                            }
                            // This is the same building-zone to local conversion as on create, but
                            // it is applied to the appointment's own properties, and rev.StartDate
                            // and rev.EndDate are left untouched.
                            if (Be.btimezoneStd != "")
                            {
                                //Modification 2024/07/26, convertir la date dans le fuseau horaire local
                                TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                                TimeZoneInfo localZone = TimeZoneInfo.Local;
                                //Convertir la date dans le fuseau horaire source

                                if (zone != null && localZone != null)
                                {
                                    appointment.Start = DateTime.SpecifyKind(appointment.Start, DateTimeKind.Unspecified);
                                    appointment.End = DateTime.SpecifyKind(appointment.End, DateTimeKind.Unspecified);
                                    DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(appointment.Start, zone);
                                    appointment.Start = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                                    dtt = TimeZoneInfo.ConvertTimeToUtc(appointment.End, zone);
                                    appointment.End = TimeZoneInfo.ConvertTimeFromUtc(dtt, localZone);
                                }

                            }
                            // The location is reset to the room name on every full update.
                            appointment.Location = r.name;

                            AjouteDebug("attachmentP2");
                            // Attachments are passed again to addAttachments on each full update.
                            addAttachments(appointment, rev.attachment1, rev.attachment2, rev.attachment3);

                            rev.lastModifiedDate = System.DateTime.Now;
                            rev.faitArgument();
                            AjouteDebug("appointment rev.Param1:" + rev.Param1);
                            if (rev.Param1 != "")
                            {
                                appointment.SetExtendedProperty(_extendedPropEventId, rev.Param1);

                            }
                            // The update overwrites without conflict checks and notifies no
                            // attendees. Unlike creation, no overlap search follows.
                            appointment.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);

                            AjouteDebug("appointment updaté:" + eventId);
                            return eventId;
                        }
                        else
                        {
                            // A null bind result logs the eventId and falls through to the final
                            // return of "".
                            AjouteDebug("appointment cannot find event id=" + rev.eventId);
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception from service setup, binding, saving, decoding or time zone lookup
                // is logged here instead of propagating.
                AjouteDebug("creeEventE Exceptionappoint: " + ex.Message);
                debugMess += "creeEventE Exception: " + ex.Message + "\r\n";
            }

            // Reached after an exception or when the bound item was null. "" tells the caller that
            // no event was created or updated.
            return "";

        }



    }
}
