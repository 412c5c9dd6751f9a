/*
 * Reads, converts and deletes Exchange calendar appointments for a room through the EWS managed
 * API. getEventE binds one appointment by the id held in a TVTRoomEventBDD and copies its fields
 * into a new TVTRoomEventBDD: title, times, organizer, categories, location, body, up to three
 * attachments, an extended-property payload and, in recurrence mode 1, the series pattern. Each
 * public method first awaits GetExchangeServiceHead for the booking element and room, and the EWS
 * calls after it go through r.myService. The two delete methods differ only in how they report
 * failure: the synchronous one appends to a ref string, the async one appends to r.debugMessage.
 * While reading events, getEventE also raises r.lastModified to the latest modification time it
 * sees.
 */
using System;
using System.Globalization;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using QuaviZo.sources;
using System.IO;
using System.Threading.Tasks;
using System.Data.SqlServerCe;
using System.Data;
using QuaviZo.Helper;

namespace QuaviZo.booking
{
    internal partial class bookingSystem
    {
        #region eventAccess
        /// <summary>
        /// Binds the appointment named by rev.eventId and builds a fresh TVTRoomEventBDD from it,
        /// returning null when binding fails or any unguarded step throws, since the outer catch
        /// logs and falls through to the final return. Most field reads sit in their own try
        /// blocks, so one unreadable property leaves a default instead of losing the event. With
        /// recurrenceMode 1, an occurrence or exception is replaced by its recurring master, and
        /// the master's pattern is decoded into e.myRecurBooking. rev is also written to: when the
        /// extended property is present its Param1 is overwritten.
        /// </summary>
        public async Task<TVTRoomEventBDD> getEventE(TVTBookingElt Be, Batiment bat, Room r, TVTRoomEventBDD rev, int recurrenceMode = 0)
        {

            string debugMess = "";
            try
            {
                AjouteDebug("getEventE " + rev.title + " room=" + r.name + " r.calendarName=" + r.calendarName);
                string PublicFolder = r.calendarName;
                var culture = new CultureInfo("fr-FR");

                // Awaited before any Bind, so the Bind calls below run on r.myService only after
                // this call has completed.
                await GetExchangeServiceHead(Be, r);

                // The property set lists every field read below, so later reads do not need
                // another server round trip. Bit 27 of Be.Flags1 chooses between an HTML body and
                // a plain-text body, and the same bit later chooses how the body is turned into
                // e.description.
                PropertySet p = new PropertySet(BasePropertySet.FirstClassProperties);
                p.Add(ItemSchema.Body);
                bool dohtml = getBitFromValue(Be.Flags1, 27);
                if (dohtml)
                    p.RequestedBodyType = BodyType.HTML;
                else
                    p.RequestedBodyType = BodyType.Text;
                p.Add(ItemSchema.Sensitivity);
                p.Add(ItemSchema.Subject);
                p.Add(ItemSchema.Id);
                p.Add(AppointmentSchema.Start);
                p.Add(AppointmentSchema.End);
                p.Add(AppointmentSchema.LastModifiedTime);
                p.Add(AppointmentSchema.Location);
                p.Add(AppointmentSchema.Attachments);
                p.Add(AppointmentSchema.Categories);
                p.Add(AppointmentSchema.Organizer);
                p.Add(AppointmentSchema.Resources);
                p.Add(AppointmentSchema.RequiredAttendees);
                p.Add(AppointmentSchema.OptionalAttendees);
                p.Add(AppointmentSchema.IsRecurring);
                p.Add(AppointmentSchema.AppointmentType);
                // The recurrence pattern is requested only in mode 1, and only that mode reads
                // appointment.Recurrence below.
                if (recurrenceMode == 1) 
                    p.Add(AppointmentSchema.Recurrence);
                // Loading the custom extended property here lets the loop near the end find it in
                // appointment.ExtendedProperties by property set id.
                p.Add(_extendedPropEventId);

                Appointment appointment = Appointment.Bind(r.myService, rev.eventId, p);
                if (appointment != null)
                {
                    string rString = string.Empty;
                    TVTRoomEventBDD e = new TVTRoomEventBDD();
                    e.roomName = r.name;
                    // eventId starts as the id of the item that was bound. In recurrence mode 1 it
                    // can be replaced by the master's id, so callers then get the series id rather
                    // than the id of the occurrence.
                    e.eventId = appointment.Id.ToString();
                    e.roomId = r.id;
                    AjouteDebug("getEventE appointment != null");
                    if (recurrenceMode == 1)
                    {
                        AjouteDebug("getEventE P1 appointment.AppointmentType=" + appointment.AppointmentType + " " + AppointmentType.Occurrence + " " + AppointmentType.Exception);
                        // In mode 1, only occurrences and exceptions are rebound to their master.
                        // A single appointment or a master keeps the original binding, and all
                        // later reads (subject, dates, body, attachments) then come from the
                        // master.
                        if (appointment.AppointmentType == AppointmentType.Occurrence || appointment.AppointmentType == AppointmentType.Exception)
                        {
                            AjouteDebug("getEventE P2");
                            appointment = Appointment.BindToRecurringMaster(r.myService, appointment.Id, p);
                            if (appointment == null)
                            {
                                AjouteDebug("getEventE master is null!!");
                                return null;
                            }

                            e.eventId = appointment.Id.ToString();
                        }
                    }

                    AjouteDebug("getEventE getrecurrence");
                    // Decodes the end of the series into endMode, endDate and endAfter. With no
                    // end date, endMode is 2 when there is no occurrence count and 1 when there is
                    // one. With an end date, endDate is set as "dd/MM/yyyy HH:mm:ss" and endMode
                    // keeps its default. Example: a series ending after 10 occurrences gets
                    // endMode 1 and endAfter 10.
                    if (recurrenceMode == 1 && appointment.Recurrence != null)
                    {
                        e.myRecurBooking = new recurBooking();
                        AjouteDebug("getEventE getrecurrence1");
                        if (appointment.Recurrence.HasEnd==false)
                        {
                            AjouteDebug("getEventE getrecurrence1-1");
                            if (appointment.Recurrence.NumberOfOccurrences.HasValue == false)
                            {
                                e.myRecurBooking.endMode = 2;
                            }
                            else
                            {
                                e.myRecurBooking.endMode = 1;
                            }
                        }
                        else
                        {
                            AjouteDebug("getEventE getrecurrence1-2 " + appointment.Recurrence.EndDate);
                            if (appointment.Recurrence.EndDate.HasValue == false)
                            {
                                AjouteDebug("getEventE getrecurrence1-2-1");
                                if (appointment.Recurrence.NumberOfOccurrences.HasValue == false)
                                {
                                    e.myRecurBooking.endMode = 2;
                                }
                                else
                                {
                                    e.myRecurBooking.endMode = 1;
                                }
                            }
                            else
                            {
                                DateTime dte = appointment.Recurrence.EndDate.Value;
                                e.myRecurBooking.endDate = dte.ToString("dd/MM/yyyy HH:mm:ss");
                            }
                        }

                        AjouteDebug("getEventE getrecurrence2");
                        if (appointment.Recurrence.NumberOfOccurrences.HasValue)
                        {
                            AjouteDebug("getEventE getrecurrence2-2");
                            e.myRecurBooking.endAfter = appointment.Recurrence.NumberOfOccurrences.Value;
                        }
                        AjouteDebug("getEventE getrecurrence3");
                        // StartDate uses the same fixed "dd/MM/yyyy HH:mm:ss" text format as
                        // endDate, so whatever parses these strings must expect that layout.
                        e.myRecurBooking.startDate = appointment.Recurrence.StartDate.ToString("dd/MM/yyyy HH:mm:ss");
                        AjouteDebug("getEventE getrecurrence4");
                        // The pattern is chosen by the runtime class name of the Recurrence
                        // object. recurrenceType is 0 for daily, 1 for weekly, 2 for both monthly
                        // forms and 3 for both yearly forms. A class name not listed here matches
                        // no case and leaves the pattern fields at their defaults.
                        var recurrenceType = appointment.Recurrence.GetType();
                        AjouteDebug("getEventE getrecurrence5:" + recurrenceType.Name);
                        switch (recurrenceType.Name)
                        {
                            case "DailyPattern":
                                AjouteDebug("getEventE getrecurrence5");
                                e.myRecurBooking.recurrenceType = 0;
                                var patt = (Recurrence.DailyPattern)appointment.Recurrence;
                                AjouteDebug("getEventE getrecurrence6 " + patt);
                                e.myRecurBooking.dailyEveryMode = ((Recurrence.IntervalPattern)patt).Interval;
                                break;
                            case "WeeklyPattern":
                                e.myRecurBooking.recurrenceType = 1;
                                Recurrence.WeeklyPattern wpatt = (Recurrence.WeeklyPattern)appointment.Recurrence;
                                if (wpatt.DaysOfTheWeek != null && wpatt.DaysOfTheWeek.Count > 0)
                                {
                                    for (int di = 0; di < wpatt.DaysOfTheWeek.Count; di++)
                                    {
                                        // Each day enum value is shifted by one before it is
                                        // passed to setValueFromBit. For example, a day whose enum
                                        // value is 3 passes position 4, and every listed day is
                                        // OR-ed into the same weeklyDays value.
                                        int dof = (int)wpatt.DaysOfTheWeek[di];
                                        e.myRecurBooking.weeklyDays = setValueFromBit(e.myRecurBooking.weeklyDays, dof + 1, true);
                                    }
                                }
                                e.myRecurBooking.weeklyEvery = ((Recurrence.IntervalPattern)wpatt).Interval;
                                break;
                            case "MonthlyPattern":
                                e.myRecurBooking.recurrenceType = 2;
                                // monthlyMode 0 marks a fixed day of the month, such as the 15th
                                // every 2 months. RelativeMonthlyPattern below uses mode 1, which
                                // stores an ordinal index and a weekday instead.
                                e.myRecurBooking.monthlyMode = 0;
                                var mpatt = (Recurrence.MonthlyPattern)appointment.Recurrence;
                                e.myRecurBooking.monthlyEveryMonth = ((Recurrence.IntervalPattern)mpatt).Interval;
                                e.myRecurBooking.monthlyDay = mpatt.DayOfMonth;
                                break;
                            case "RelativeMonthlyPattern":
                                e.myRecurBooking.recurrenceType = 2;
                                e.myRecurBooking.monthlyMode = 1;
                                var rmpatt = (Recurrence.RelativeMonthlyPattern)appointment.Recurrence;
                                e.myRecurBooking.monthlyEveryMonth = ((Recurrence.IntervalPattern)rmpatt).Interval;
                                e.myRecurBooking.monthlyThe = (int)rmpatt.DayOfTheWeekIndex;
                                e.myRecurBooking.monthlyTheDay = (int)rmpatt.DayOfTheWeek;
                                break;
                            case "YearlyPattern":
                                e.myRecurBooking.recurrenceType = 3;
                                e.myRecurBooking.yearlyMode = 0;
                                Recurrence.YearlyPattern ypatt = (Recurrence.YearlyPattern)appointment.Recurrence;
                                // yearlyEvery is set to 1 rather than read from the pattern, in
                                // both yearly cases.
                                e.myRecurBooking.yearlyEvery = 1;
                                e.myRecurBooking.yearlyMonth = (int)ypatt.Month;
                                e.myRecurBooking.yearlyDay = ypatt.DayOfMonth;
                                break;
                            case "RelativeYearlyPattern":
                                e.myRecurBooking.recurrenceType = 3;
                                e.myRecurBooking.yearlyMode = 1;
                                Recurrence.RelativeYearlyPattern rypatt = (Recurrence.RelativeYearlyPattern)appointment.Recurrence;
                                e.myRecurBooking.yearlyEvery = 1;
                                e.myRecurBooking.yearlyMonth = (int)rypatt.Month;
                                e.myRecurBooking.yearlyWeekDay = (int)rypatt.DayOfTheWeek;
                                // The relative yearly ordinal is stored in monthlyThe, the same
                                // field that the relative monthly case uses.
                                e.myRecurBooking.monthlyThe = (int)rypatt.DayOfTheWeekIndex;
                                break;
                        }
                    }
                    AjouteDebug("getEventE getrecurrence7");
                    try
                    {
                        // A null subject becomes an empty title. The sensitivity check below runs
                        // afterwards, so private or confidential items always end up titled
                        // "Confidential" whatever their subject.
                        if (appointment.Subject != null)
                            e.title = appointment.Subject;
                        else
                            e.title = "";
                    }
                    catch
                    {
                        e.title = "";
                    }
                    try
                    {
                        if (appointment.Sensitivity == Sensitivity.Confidential || appointment.Sensitivity == Sensitivity.Private)
                        {
                            e.title = "Confidential";
                        }
                    }
                    catch
                    {
                    }

                    // Both zones stay null unless Be.btimezoneStd is non-empty. In that case each
                    // time read below is taken as machine-local, converted to UTC, and then
                    // converted into the booking element's zone. Example: 10:00 local on a UTC+1
                    // machine with a UTC+2 target zone becomes 11:00.
                    TimeZoneInfo zone = null;
                    TimeZoneInfo localZone = null;
                    if (Be.btimezoneStd != "")
                    {
                        zone = TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                        localZone = TimeZoneInfo.Local;
                    }
                    try
                    {
                        var tt = appointment.LastModifiedTime;
                        if (tt != null)
                        {
                            var dd = appointment.LastModifiedTime;
                            DateTime d = Convert.ToDateTime(dd);
                            if (zone != null && localZone != null)
                            {
                                DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                                d = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                            }
                            // r.lastModified keeps the latest modification time across every event
                            // read for this room. A time earlier than the stored value leaves it
                            // unchanged.
                            if (r.lastModified < d)
                                r.lastModified = d;
                        }
                        tt = appointment.Start;
                        if (tt != null)
                        {
                            DateTime d = Convert.ToDateTime(tt);
                            if (zone != null && localZone != null)
                            {
                                DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                                d = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                            }
                            e.StartDate = d;
                        }
                        else
                        {
                            // 1 January 2000 stands in for a missing or unreadable start, and the
                            // End block below uses the same value.
                            e.StartDate = new DateTime(2000, 1, 1, 0, 0, 0);    // low date
                        }
                    }
                    catch
                    {
                        e.StartDate = new DateTime(2000, 1, 1, 0, 0, 0);    // low date
                    }

                    try
                    {
                        var tt = appointment.End;
                        if (tt != null)
                        {
                            DateTime d = Convert.ToDateTime(appointment.End);
                            if (zone != null && localZone != null)
                            {
                                DateTime dtt = TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                                d = TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                            }
                            e.EndDate = d;
                        }
                        else
                        {
                            e.EndDate = new DateTime(2000, 1, 1, 0, 0, 0);
                        }
                    }
                    catch
                    {
                        e.EndDate = new DateTime(2000, 1, 1, 0, 0, 0);
                    }

                    string resources = "";
                    string organizer = "";
                    string organizerEMail = "";
                    try
                    {
                        // Only the organizer's display name is stored, as e.author. If the
                        // organizer is missing, or reading it throws, author stays an empty
                        // string.
                        EmailAddress ema = appointment.Organizer;
                        if (ema != null)
                        {
                            organizer += ema.Name;
                            organizerEMail += ema.Address.ToString();
                        }
                        if (appointment.Resources != null && appointment.Resources.Count > 0)
                        {
                            foreach (Attendee att in appointment.Resources)
                            {
                                if (resources == "")
                                    resources = att.Name;
                                else
                                    resources = resources + "," + att.Name;
                            }
                        }
                    }
                    catch
                    {

                    }

                    e.author = organizer;
                    string categories = "";
                    try
                    {
                        // Category names are joined with a bare comma and no space. For example,
                        // "Red" and "Blue" become "Red,Blue", and no categories give "".
                        if (appointment.Categories != null && appointment.Categories.Count > 0)
                        {
                            foreach (string att in appointment.Categories)
                            {
                                if (categories == "")
                                    categories = att;
                                else
                                    categories = categories + "," + att;
                            }
                        }
                    }
                    catch
                    {

                    }
                    e.categories = categories;
                    try
                    {
                        // e.location is only assigned when the location is non-empty, so otherwise
                        // it keeps whatever default TVTRoomEventBDD gives it.
                        if (appointment.Location != null && appointment.Location != "")
                        {
                            e.location = appointment.Location;
                            debugMess = debugMess + "location:" + e.location + "\r\n";
                        }
                    }
                    catch
                    {
                    }

                    resources = "";
                    try
                    {
                        if (appointment.RequiredAttendees != null && appointment.RequiredAttendees.Count > 0)
                        {
                            foreach (Attendee att in appointment.RequiredAttendees)
                            {
                                if (resources == "")
                                    resources = att.Name;
                                else
                                    resources = resources + "," + att.Name;
                            }
                        }
                    }
                    catch { }
                    resources = "";
                    try
                    {
                        if (appointment.OptionalAttendees != null && appointment.OptionalAttendees.Count > 0)
                        {
                            foreach (Attendee att in appointment.OptionalAttendees)
                            {
                                if (resources == "")
                                    resources = att.Name;
                                else
                                    resources = resources + "," + att.Name;
                            }
                        }
                    }
                    catch { }
                    string description = "";
                    try
                    {
                        var mes = appointment.Body;
                        if (mes != null && mes.Text != null)
                        {
                            dohtml = getBitFromValue(Be.Flags1, 27);
                            // For HTML, the text is cut from the first "<div" up to just before
                            // "</body", UTF-8 encoded, base64 encoded and prefixed as a data URI.
                            // Example: "<html><body><div>Hi</div></body></html>" keeps
                            // "<div>Hi</div>". If there is no "<div", the whole body is encoded
                            // unchanged.
                            if (dohtml)
                            {
                                string atext = mes.Text;
                                int i = atext.IndexOf("<div");
                                if (i != -1)
                                {
                                    atext = atext.Substring(i);
                                    i = atext.IndexOf("</body");
                                    if (i != -1)
                                    {
                                        atext = atext.Substring(0, i);
                                    }
                                }
                                byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(atext);
                                string s = System.Convert.ToBase64String(encbuff);
                                description = "data:application/xml;base64," + s;
                            }
                            else
                            {
                                // For plain text, everything from the first run of eight
                                // underscores onward is dropped. "Notes\n________\nJoin link"
                                // becomes "Notes", and a body that starts with the underscores
                                // becomes empty.
                                description = mes.Text.Trim();
                                if (description.Contains("________"))
                                {
                                    int i = description.IndexOf("________");
                                    if (i != -1)
                                    {
                                        if (i != 0)
                                        {
                                            description = description.Substring(0, i);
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
                    catch (Exception ex)
                    {
                        // A body failure is recorded only in the local debugMess and leaves
                        // description empty. The rest of the event is still built and returned.
                        debugMess = debugMess + "Exchange description error  for room " + r.name + " error=" + ex.Message + "\r\n";
                    }
                    e.description = description;
                    try
                    {
                        if (appointment.HasAttachments == true)
                        {
                            bool specialLogo = false;
                            // When a file logo_<idBElt>.txt exists under TVToolsDir\misc\booking,
                            // only attachments whose names start with "logo", in any letter case,
                            // are downloaded.
                            string temp = myTVTHelper.TVT.TVToolsDir + @"\misc\booking\logo_" + Be.idBElt + ".txt";
                            if (File.Exists(temp))
                            {
                                AjouteDebug("logoFile detected");
                                specialLogo = true;
                            }
                            AttachmentCollection atc = appointment.Attachments;
                            if (atc != null)
                            {
                                int k = 0;
                                for (int i = 0; i < atc.Count; i++)
                                {
                                    // Only the first three attachments, at indices 0 to 2, are
                                    // examined, whatever the filter keeps.
                                    if (i > 2)
                                        break;
                                    FileAttachment fileAttachment = atc[i] as FileAttachment;
                                    bool doitA = true;
                                    if (specialLogo)
                                    {
                                        doitA = false;
                                        string na = fileAttachment.Name;
                                        na = na.ToLower();
                                        if (na.StartsWith("logo"))
                                        {
                                            doitA = true;
                                        }
                                    }

                                    if (doitA)
                                    {
                                        string resp = downloadFileExchange(fileAttachment);
                                        if (resp != "")
                                        {
                                            switch (k)
                                            {
                                                case 0:
                                                    e.attName1 = fileAttachment.Name;
                                                    e.attachment1 = resp;
                                                    break;
                                                case 1:
                                                    e.attName2 = fileAttachment.Name;
                                                    e.attachment2 = resp;
                                                    break;
                                                case 2:
                                                    e.attName3 = fileAttachment.Name;
                                                    e.attachment3 = resp;
                                                    break;
                                            }
                                        }
                                        // k counts every attachment selected for download, even
                                        // one whose download returned "". Example: if the first
                                        // selected file returns "" and the second returns data,
                                        // the data lands in slot 2 (attName2) and slot 1 stays
                                        // empty.
                                        k++;
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("room " + r.name + " att exception=" + ex.Message);
                    }

                    string extented = "";
                    if (appointment.ExtendedProperties != null && appointment.ExtendedProperties.Count > 0)
                    {
                        // Only properties in the same property set as _extendedPropEventId are
                        // read. If several match, the last one in the collection wins.
                        for (int ext = 0; ext < appointment.ExtendedProperties.Count; ext++)
                        {
                            if (appointment.ExtendedProperties[ext].PropertyDefinition.PropertySetId == _extendedPropEventId.PropertySetId)
                            {
                                extented = (appointment.ExtendedProperties[ext].Value).ToString();
                            }

                        }

                    }


                    if (extented != "")
                    {
                        // The payload is written into rev.Param1 and rev.putArgument1 is called.
                        // status, linked and confCode are then copied from rev as they stand after
                        // that call.
                        rev.Param1 = extented;
                        rev.putArgument1();
                        e.status = rev.status;
                        e.linked = rev.linked;
                        e.confCode = rev.confCode;
                    }
                    // recurrenceType is 1 for a master, 2 for an occurrence and 3 for an
                    // exception. After a rebind in mode 1 the appointment is the master, so it
                    // gets 1. A single appointment keeps the default.
                    if (appointment.AppointmentType == AppointmentType.Occurrence || appointment.AppointmentType == AppointmentType.Exception || appointment.AppointmentType == AppointmentType.RecurringMaster)
                    {
                        if (appointment.AppointmentType == AppointmentType.Occurrence)
                        {
                            e.recurrenceType = 2;
                        }
                        if (appointment.AppointmentType == AppointmentType.Exception)
                        {
                            e.recurrenceType = 3;
                        }
                        if (appointment.AppointmentType == AppointmentType.RecurringMaster)
                        {
                            e.recurrenceType = 1;
                        }
                    }
                    return e;
                }

                AjouteDebug("appointment cannot find event id=" + rev.eventId);
            }
            catch (Exception ex)
            {
                AjouteDebug("getAppointmentsForRoom Exceptionappoint: " + ex.Message);
                debugMess = debugMess + "getAppointmentsForRoom Exception: " + ex.Message + "\r\n";
            }
            return null;
        }
        #endregion

        #region deleteEvent
        /// <summary>
        /// Permanently deletes the appointment with id appID and returns appID on success, or "" on
        /// any failure. The failure reason is appended to the caller's debugMess, with one line per
        /// message.
        /// </summary>
        public string deleteEventE(TVTBookingElt Be, Batiment bat, Room r, string appID, ref string debugMess)
        {
            try
            {
                AjouteDebug("deleteEventE room=" + r.name + " eventId=" + appID);
                // Blocks the calling thread until the service setup completes, because this method
                // is synchronous.
                GetExchangeServiceHead(Be, r).GetAwaiter().GetResult();


                // Only a minimal property set is loaded, since the binding serves only to find the
                // item before deleting it. If Bind throws, the catch below reports it and "" is
                // returned.
                Appointment appoit = Appointment.Bind(r.myService, appID, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End));
                if (appoit != null)
                {

                    AjouteDebug("getAppointmentsForRoom found");
                    // HardDelete removes the item outright instead of moving it to Deleted Items.
                    appoit.Delete(DeleteMode.HardDelete);
                    return appID;
                }
                else
                {
                    debugMess = debugMess + "deleteEvent: cannot find appointment\r\n";
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("deleteEventE Exception: " + ex.Message);
                debugMess = debugMess + "deleteEvent Exception: " + ex.Message + "\r\n";
            }
            return "";
        }
        /// <summary>
        /// Async counterpart of deleteEventE, with the same return convention: appID on success and
        /// "" on failure. Failure text is appended to r.debugMessage instead of a ref parameter,
        /// because async methods cannot take ref arguments.
        /// </summary>
        public async Task<string> deleteEventEASync(TVTBookingElt Be,Batiment bat,Room r,string appID)
        {
            try
            {
                AjouteDebug("deleteEventE room=" + r.name + " eventId=" + appID);
                await GetExchangeServiceHead(Be, r);




                Appointment appoit = Appointment.Bind(r.myService, appID, new PropertySet(ItemSchema.Subject, AppointmentSchema.Start, AppointmentSchema.End));
                if (appoit != null)
                {

                    AjouteDebug("getAppointmentsForRoom found");
                    appoit.Delete(DeleteMode.HardDelete);
                    return appID;
                }
                else
                {
                    r.debugMessage += "deleteEvent: cannot find appointment\r\n";
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("deleteEventE Exception: " + ex.Message);
                r.debugMessage += "deleteEvent Exception: " + ex.Message + "\r\n";
            }
            return "";
        }
        #endregion

        public string createSBOMeeting(TVTBookingElt curSite, string user, string password, ref string error)
        {

            return null;
        }
    }
}
