/*
 * Reads and deletes Exchange calendar appointments for a booking room through the EWS managed API.
 * getEventE binds a stored event id with a chosen property set and, in recurrence mode, moves up
 * to the recurring master and turns its pattern into a recurBooking. It then copies subject,
 * times, organizer, categories, location, body, up to three attachments and an extended property
 * into a new TELREVEXRoomEventBDD. The two delete methods bind an id and hard-delete it. Each of
 * these methods awaits GetExchangeServiceHead first, because every Bind uses r.myService on the
 * room.
 */
using System;
using System.Text;
using QuaviZo.sources;
using System.IO;
using QuaviZo.Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Drive.v2;
using Google.Apis.Services;
using System.Globalization;
using Chilkat;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using static QuaviZo.sources.TELREVEXBookingElt;
using QuaviZo.Helper;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.Exchange;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {

        /// <summary>
        /// Builds a fresh event from the Exchange appointment whose id is rev.eventId, and returns
        /// null if the bind yields nothing or any exception reaches the outer catch. With
        /// recurrenceMode 1 it also fills e.myRecurBooking and may swap an occurrence for its
        /// master. It writes back into its inputs: r.lastModified can move forward, and rev.Param1
        /// is replaced when the extended property is found.
        /// </summary>
        public async Task<TELREVEXRoomEventBDD> getEventE(TELREVEXBookingElt Be, Batiment bat, Room r, TELREVEXRoomEventBDD rev, int recurrenceMode = 0)
        {
            string debugMess = "";
            try
            {

                AjouteDebug("getEventE " + rev.title + " room=" + r.name + " r.calendarName=" + r.calendarName);
                string PublicFolder = r.calendarName;


                System.Globalization.CultureInfo CI = new System.Globalization.CultureInfo("fr-FR");


                // Must finish before the Bind below, since Bind reads r.myService and this call is
                // what prepares it for the room.
                await GetExchangeServiceHead(Be, r);


                // FirstClassProperties does not include Body, so Body is added explicitly; the
                // requested body type then controls the format of appointment.Body.Text.
                PropertySet propertySet = new PropertySet(BasePropertySet.FirstClassProperties);
                propertySet.Add(ItemSchema.Body);
                // Bit 27 of Be.Flags1 selects an HTML body; the same bit is read again when the
                // description is built, so both places must agree.
                bool bbb = getBitFromValue(Be.Flags1, 27);
                if (bbb)
                {
                    propertySet.RequestedBodyType = BodyType.HTML;
                }
                else
                {
                    propertySet.RequestedBodyType = BodyType.Text;
                }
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
                // Recurrence is only fetched when it will be mapped, which happens only in mode 1.
                if (recurrenceMode == 1) propertySet.Add(AppointmentSchema.Recurrence);
                // Requesting the custom property here is what makes it appear in
                // appointment.ExtendedProperties, which is scanned near the end.
                propertySet.Add(_extendedPropEventId);

                // A bind that fails raises an exception, which skips everything below and ends in
                // the outer catch that returns null.
                Appointment appointment = Appointment.Bind(r.myService, new ItemId(rev.eventId), propertySet);


                if (appointment != null)
                {
                    string rString = String.Empty;


                    // The result starts with the id of the bound item; in recurrence mode it may
                    // be overwritten with the master's id.
                    TELREVEXRoomEventBDD e = new TELREVEXRoomEventBDD();
                    e.roomName = r.name;
                    e.eventId = appointment.Id.ToString();
                    e.roomId = r.id;
                    AjouteDebug("getEventE appointment != null");
                    if (recurrenceMode == 1)
                    {

                        AjouteDebug("getEventE P1 appointment.AppointmentType=" + appointment.AppointmentType.ToString() + " " + AppointmentType.Occurrence.ToString() + " " + AppointmentType.Exception.ToString());
                        // An occurrence or an exception carries no full pattern, so the code
                        // rebinds to its series master with the same property set; from here on,
                        // appointment is the master and the returned event describes the whole
                        // series.
                        if (appointment.AppointmentType == AppointmentType.Occurrence || appointment.AppointmentType == AppointmentType.Exception)
                        {
                            AjouteDebug("getEventE P2");
                            appointment = Appointment.BindToRecurringMaster(r.myService, appointment.Id, propertySet);

                            if (appointment == null)
                            {
                                AjouteDebug("getEventE master is null!!");
                                return null; // if master appoitment is not present in your calendar event will not update in any how 
                            }
                            e.eventId = appointment.Id.ToString();
                        }
                    }
                    AjouteDebug("getEventE getrecurrence");
                    // Maps the Exchange pattern into recurBooking fields. endMode 2 means no end,
                    // endMode 1 means a count of occurrences, and a known end date is stored as
                    // text while endMode keeps its default.
                    if (recurrenceMode == 1 && appointment.Recurrence != null)
                    {
                        e.myRecurBooking = new recurBooking();

                        AjouteDebug("getEventE getrecurrence1");
                        // When HasEnd is false, the presence of NumberOfOccurrences alone decides
                        // between endMode 2 and 1.
                        if (!appointment.Recurrence.HasEnd)
                        {
                            AjouteDebug("getEventE getrecurrence1-1");
                            if (!appointment.Recurrence.NumberOfOccurrences.HasValue) //    Gets the number of occurrence.
                            {
                                e.myRecurBooking.endMode = 2; //  Occurs indefinitely.
                            }
                            else
                            {
                                e.myRecurBooking.endMode = 1;
                            }

                        }
                        else
                        {
                            AjouteDebug("getEventE getrecurrence1-2 " + appointment.Recurrence.EndDate.ToString());

                            // Occurs until a certain date
                            if (!appointment.Recurrence.EndDate.HasValue)
                            {
                                AjouteDebug("getEventE getrecurrence1-2-1");
                                if (!appointment.Recurrence.NumberOfOccurrences.HasValue)
                                {
                                    e.myRecurBooking.endMode = 2; //  Recurring event occurs indefinitely
                                }
                                else
                                {
                                    e.myRecurBooking.endMode = 1;
                                }
                            }
                            else
                            {
                                // Formatted as day/month/year with 24-hour time and seconds, the
                                // same layout used for startDate below.
                                System.DateTime dte1 = appointment.Recurrence.EndDate.Value;
                                e.myRecurBooking.endDate = dte1.ToString("dd/MM/yyyy HH:mm:ss");
                            }
                        }
                        AjouteDebug("getEventE getrecurrence2");
                        // Occurs a certain number of times
                        if (appointment.Recurrence.NumberOfOccurrences != null)
                        {
                            AjouteDebug("getEventE getrecurrence2-2");
                            e.myRecurBooking.endAfter = (int)appointment.Recurrence.NumberOfOccurrences.Value;
                        }

                        AjouteDebug("getEventE getrecurrence3");
                        e.myRecurBooking.startDate = appointment.Recurrence.StartDate.ToString("dd/MM/yyyy HH:mm:ss");

                        AjouteDebug("getEventE getrecurrence4");
                        Type recurrenceType = appointment.Recurrence.GetType();

                        AjouteDebug("getEventE getrecurrence5:" + recurrenceType.Name);
                        // The runtime class name of the Recurrence object picks the case. Any
                        // pattern type not listed here leaves recurrenceType and its detail fields
                        // at their defaults.
                        switch (recurrenceType.Name)
                        {
                            case "DailyPattern":
                                AjouteDebug("getEventE getrecurrence5");
                                e.myRecurBooking.recurrenceType = 0;
                                AjouteDebug("getEventE getrecurrence6 " + (appointment.Recurrence as Recurrence.DailyPattern));
                                // dailyEveryMode gets the day interval, so a pattern repeating
                                // every 3 days stores 3.
                                e.myRecurBooking.dailyEveryMode = (appointment.Recurrence as Recurrence.DailyPattern).Interval;
                                break;
                            case "WeeklyPattern":
                                e.myRecurBooking.recurrenceType = 1;
                                var wp = appointment.Recurrence as Recurrence.WeeklyPattern;
                                if (wp.DaysOfTheWeek != null && wp.DaysOfTheWeek.Count > 0)
                                {
                                    for (int j = 0; j < wp.DaysOfTheWeek.Count; j++)
                                    {
                                        // The day value is the EWS DayOfTheWeek enum (Sunday 0
                                        // through Saturday 6), and one is added before it is
                                        // passed as the position to setValueFromBit. For Monday
                                        // and Wednesday the positions passed are 2 and 4, both set
                                        // to true in weeklyDays.
                                        int dd = (int)wp.DaysOfTheWeek[j];
                                        e.myRecurBooking.weeklyDays = setValueFromBit(e.myRecurBooking.weeklyDays, dd + 1, true);
                                    }
                                }
                                e.myRecurBooking.weeklyEvery = wp.Interval;
                                break;
                            case "MonthlyPattern":
                                e.myRecurBooking.recurrenceType = 2;
                                // monthlyMode 0 marks a fixed day number in the month; the
                                // relative case below uses 1.
                                e.myRecurBooking.monthlyMode = 0;
                                var mp = appointment.Recurrence as Recurrence.MonthlyPattern;


                                e.myRecurBooking.monthlyEveryMonth = mp.Interval;
                                e.myRecurBooking.monthlyDay = mp.DayOfMonth;
                                break;
                            case "RelativeMonthlyPattern":
                                e.myRecurBooking.recurrenceType = 2;
                                e.myRecurBooking.monthlyMode = 1;
                                var rmp = appointment.Recurrence as Recurrence.RelativeMonthlyPattern;
                                e.myRecurBooking.monthlyEveryMonth = rmp.Interval;
                                // Both the week index and the weekday are stored as the raw
                                // integer values of the EWS enums, with no translation.
                                e.myRecurBooking.monthlyThe = (int)rmp.DayOfTheWeekIndex;
                                e.myRecurBooking.monthlyTheDay = (int)rmp.DayOfTheWeek;

                                break;

                            case "YearlyPattern":
                                e.myRecurBooking.recurrenceType = 3;
                                e.myRecurBooking.yearlyMode = 0;
                                var ryp = appointment.Recurrence as Recurrence.YearlyPattern;
                                e.myRecurBooking.yearlyEvery = 1; // on gère via la recurence
                                e.myRecurBooking.yearlyMonth = (int)ryp.Month;
                                // Yearly repetition stores the month as its enum integer and the
                                // day number from the pattern.
                                e.myRecurBooking.yearlyDay = ryp.DayOfMonth;

                                break;
                            case "RelativeYearlyPattern":
                                e.myRecurBooking.recurrenceType = 3;
                                e.myRecurBooking.yearlyMode = 1;
                                var rypaa = appointment.Recurrence as Recurrence.RelativeYearlyPattern;
                                e.myRecurBooking.yearlyEvery = 1; // on gère via la recurence
                                e.myRecurBooking.yearlyMonth = (int)rypaa.Month;
                                e.myRecurBooking.yearlyWeekDay = (int)rypaa.DayOfTheWeek;
                                // The relative yearly case keeps its week index in monthlyThe, the
                                // field the relative monthly case also uses, since it has no
                                // yearly field of its own here.
                                e.myRecurBooking.monthlyThe = (int)rypaa.DayOfTheWeekIndex;

                                break;

                        }

                    }
                    AjouteDebug("getEventE getrecurrence7");


                    try
                    {

                        // A subject that throws or is null becomes an empty title, so title is
                        // never left unset.
                        if (appointment.Subject != null)
                            e.title = appointment.Subject;
                        else e.title = "";
                    }
                    catch
                    {
                        e.title = "";
                    }
                    try
                    {

                        // Runs after the subject is copied so that private or confidential items
                        // always show the fixed title rather than their real subject.
                        if (appointment.Sensitivity == Sensitivity.Confidential || appointment.Sensitivity == Sensitivity.Private)
                        {

                            e.title = "Confidential";

                        }
                    }
                    catch
                    {

                    }

                    System.TimeZoneInfo zone = null;
                    System.TimeZoneInfo localZone = null;
                    // A non-empty site zone id enables shifting times from the machine's zone to
                    // the site's. FindSystemTimeZoneById throws on an unknown id, and since this
                    // is outside the inner try blocks, that reaches the outer catch and the method
                    // returns null.
                    if (Be.btimezoneStd != "")
                    {
                        zone = System.TimeZoneInfo.FindSystemTimeZoneById(Be.btimezoneStd);
                        localZone = System.TimeZoneInfo.Local;
                    }
                    try
                    {
                        // The modification time is shifted like the other times and only ever
                        // raises r.lastModified. This keeps on the room the newest change seen
                        // across every event read for it.
                        if (appointment.LastModifiedTime != null)
                        {
                            DateTime d = System.Convert.ToDateTime(appointment.LastModifiedTime);
                            if (zone != null && localZone != null)
                            {
                                // The time is read as machine-local, taken to UTC and then into
                                // the site zone. With the machine at UTC+1 and the site at UTC-5,
                                // a local 10:00 becomes 09:00 UTC and then 04:00 at the site.
                                DateTime dtt = System.TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                                d = System.TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                            }



                            if (r.lastModified < d)
                                r.lastModified = d;
                        }
                        if (appointment.Start != null)
                        {
                            DateTime d = System.Convert.ToDateTime(appointment.Start);
                            if (zone != null && localZone != null)
                            {
                                DateTime dtt = System.TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                                d = System.TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                            }
                            e.StartDate = d;
                        }
                        else
                        {
                            // A missing start, or any failure while reading start or modification
                            // time, falls back to the same fixed placeholder date.
                            e.StartDate = new DateTime(2000, 1, 1);
                        }
                    }
                    catch
                    {
                        e.StartDate = new DateTime(2000, 1, 1);
                    }
                    try
                    {

                        if (appointment.End != null)
                        {
                            DateTime d = System.Convert.ToDateTime(appointment.End);
                            if (zone != null && localZone != null)
                            {
                                DateTime dtt = System.TimeZoneInfo.ConvertTimeToUtc(d, localZone);
                                d = System.TimeZoneInfo.ConvertTimeFromUtc(dtt, zone);
                            }
                            e.EndDate = d;
                        }
                        else
                        {
                            // End is handled on its own, so a failure here does not disturb a
                            // start date already set.
                            e.EndDate = new DateTime(2000, 1, 1);
                        }
                    }
                    catch
                    {
                        e.EndDate = new DateTime(2000, 1, 1);
                    }


                    string resources = "";
                    string organizer = "";
                    string organizerEMail = "";
                    try
                    {
                        // The organizer's name is appended before the address is read, so if
                        // reading the address throws, the name is still kept and becomes e.author.
                        EmailAddress ea = appointment.Organizer;
                        if (ea != null)
                        {
                            organizer = organizer + ea.Name;
                            organizerEMail = organizerEMail + ea.Address.ToString();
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
                        // Categories are joined with commas and no spaces, so "Blue" and "Team"
                        // give "Blue,Team"; none gives an empty string.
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
                        // Location is only copied when it is non-empty, so otherwise e.location
                        // keeps whatever the new object started with.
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
                    catch
                    {

                    }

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
                    catch
                    {

                    }
                    if (resources != "")
                    {
                    }

                    string description = "";
                    try
                    {
                        MessageBody mes = appointment.Body;
                        if (mes != null && mes.Text != null)
                        {

                            // HTML mode keeps the part from the first "<div" up to just before
                            // "</body" and wraps it as base64 in a data URI. For
                            // "<html><body><div>Hi</div></body></html>" the kept text is
                            // "<div>Hi</div>". Without any "<div", the whole body is encoded
                            // uncut.
                            bbb = getBitFromValue(Be.Flags1, 27);
                            if (bbb)
                            {
                                string text = mes.Text;
                                int p = text.IndexOf("<div");
                                if (p != -1)
                                {
                                    text = text.Substring(p);
                                    p = text.IndexOf("</body");
                                    if (p != -1)
                                    {
                                        text = text.Substring(0, p);
                                    }
                                }

                                byte[] bytes = Encoding.UTF8.GetBytes(text);
                                String utf8 = Convert.ToBase64String(bytes);
                                description = "data:application/xml;base64," + utf8;
                            }
                            else
                            {
                                // Plain-text mode trims the body and cuts it at the first run of
                                // eight underscores. "Agenda\n________\nJoin link" becomes
                                // "Agenda", and a body that starts with the underscores becomes
                                // empty.
                                description = mes.Text.Trim();
                                if (description.Contains("________"))
                                {
                                    int p = description.IndexOf("________");
                                    if (p != -1)
                                    {
                                        if (p != 0)
                                        {
                                            description = description.Substring(0, p);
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
                        // Errors here only add to the local message text, so the event keeps an
                        // empty description and the rest of the mapping goes on.
                        debugMess = debugMess + "Exchange description error  for room " + r.name + " error=" + ex.Message + "\r\n";
                    }
                    e.description = description;

                    try
                    {
                        if (appointment.HasAttachments)
                        {

                            bool SpecialLogo = false;
                            // When a marker file named after Be.idBElt exists under the tools
                            // directory, only attachments whose lower-cased name starts with
                            // "logo" are taken.
                            string logoFile = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\logo_" + Be.idBElt + ".txt";
                            if (System.IO.File.Exists(logoFile))
                            {
                                AjouteDebug("logoFile detected");
                                SpecialLogo = true;
                            }

                            AttachmentCollection allAttachments = appointment.Attachments;

                            if (allAttachments != null)
                            {
                                int p = 0;
                                // Only the first three attachments are examined, whether or not
                                // they are accepted. With "a.pdf", "logo.png", "b.png" and the
                                // logo marker present, only "logo.png" is taken, and it goes into
                                // slot 1.
                                for (int i = 0; i < allAttachments.Count && i < 3; i++)
                                {
                                    // The as cast gives null for an attachment that is not a file,
                                    // and reading its name then throws. The catch below ends
                                    // attachment handling, keeping only the slots filled so far.
                                    FileAttachment fileAttachment = allAttachments[i] as FileAttachment;

                                    bool doitA = true;
                                    if (SpecialLogo)
                                    {
                                        doitA = false;
                                        string filen = fileAttachment.Name;
                                        filen = filen.ToLower();
                                        if (filen.StartsWith("logo"))
                                        {
                                            doitA = true;
                                        }
                                    }

                                    if (doitA)
                                    {
                                        // An empty response means no data, but p still advances
                                        // below. An accepted attachment that fails to download
                                        // therefore leaves its slot empty, and the next one goes
                                        // into the following slot.
                                        string resp = downloadFileExchange(fileAttachment);
                                        if (resp != "")
                                        {
                                            switch (p)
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
                                        p++;

                                    }

                                }
                            }
                        }



                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("room " + r.name + " att exception=" + ex.Message);
                    }



                    // props

                    string extented = "";
                    // Scans every extended property and keeps the value of the last one whose
                    // property set id matches _extendedPropEventId. This scan is outside any inner
                    // try, so an error here reaches the outer catch.
                    if (appointment.ExtendedProperties != null && appointment.ExtendedProperties.Count > 0)
                    {
                        for (int ext = 0; ext < appointment.ExtendedProperties.Count; ext++)
                        {
                            if (appointment.ExtendedProperties[ext].PropertyDefinition.PropertySetId == _extendedPropEventId.PropertySetId)
                            {
                                extented = appointment.ExtendedProperties[ext].Value.ToString();
                            }
                        }
                    }

                    // Only when the value is present does it replace rev.Param1. status, linked
                    // and confCode are then read from rev after rev.putArgument1 has run, so the
                    // order of these lines matters.
                    if (extented != "")
                    {

                        rev.Param1 = extented;
                        rev.putArgument1();
                        e.status = rev.status;
                        e.linked = rev.linked;
                        e.confCode = rev.confCode;
                    }

                    // The series role is coded as 1 for master, 2 for occurrence and 3 for
                    // exception; a single appointment keeps the default. In recurrence mode an
                    // occurrence was already swapped for its master, so it reports 1.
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
                else
                {
                    AjouteDebug("appointment cannot find event id=" + rev.eventId);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getAppointmentsForRoom Exceptionappoint: " + e.Message);
                debugMess = debugMess + "getAppointmentsForRoom Exception: " + e.Message + "\r\n";
            }

            return null;
        }

        


        /// <summary>
        /// Blocking delete that waits synchronously for GetExchangeServiceHead, then binds with
        /// only subject and times, since nothing else is needed before deleting. It returns appID
        /// on success and an empty string otherwise; failure text is appended to the caller's
        /// debugMess.
        /// </summary>
        public string deleteEventE(TELREVEXBookingElt Be, Batiment bat, Room r, string appID,ref string debugMess)
        {
            try
            {


                AjouteDebug("deleteEventE room=" + r.name + " eventId=" + appID);
                GetExchangeServiceHead(Be, r).GetAwaiter().GetResult();


                Appointment appointment = Appointment.Bind(r.myService, new ItemId(appID), new PropertySet(ItemSchema.Subject,
                    AppointmentSchema.Start,
                    AppointmentSchema.End));
                if (appointment != null)
                {
                    AjouteDebug("getAppointmentsForRoom found");
                    // HardDelete removes the item permanently instead of moving it to Deleted
                    // Items.
                    appointment.Delete(DeleteMode.HardDelete);
                    return appID;
                }
                else
                {
                    debugMess = debugMess + "deleteEvent: cannot find appointment\r\n";
                }
            }
            catch (Exception e)
            {

                AjouteDebug("deleteEventE Exception: " + e.Message);
                debugMess = debugMess + "deleteEvent Exception: " + e.Message + "\r\n";
            }

            return "";
        }

        /// <summary>
        /// Async form of deleteEventE with the same binding, return values and hard delete. It
        /// awaits the service setup and reports failures by appending to r.debugMessage, since
        /// async methods cannot take ref parameters.
        /// </summary>
        public async Task<string> deleteEventEASync(TELREVEXBookingElt Be, Batiment bat, Room r, string appID)
        {

            try
            {


                AjouteDebug("deleteEventE room=" + r.name + " eventId=" + appID);
                await GetExchangeServiceHead(Be, r);


                Appointment appointment = Appointment.Bind(r.myService, new ItemId(appID), new PropertySet(ItemSchema.Subject,
                    AppointmentSchema.Start,
                    AppointmentSchema.End));
                if (appointment != null)
                {
                    AjouteDebug("getAppointmentsForRoom found");
                    appointment.Delete(DeleteMode.HardDelete);

                    return appID;
                }
                else
                {
                    r.debugMessage = r.debugMessage + "deleteEvent: cannot find appointment\r\n";
                }
            }
            catch (Exception e)
            {

                AjouteDebug("deleteEventE Exception: " + e.Message);
                r.debugMessage = r.debugMessage + "deleteEvent Exception: " + e.Message + "\r\n";
            }

            return "";
        }


        public string createSBOMeeting(TELREVEXBookingElt curSite, string user, string password, ref string error)
        {
            return null;
        }
 
    }
}
