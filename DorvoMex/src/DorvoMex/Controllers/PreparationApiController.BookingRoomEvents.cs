/*
 * Builds each room's booking XML file from stored events, expands recurrence rules into stored
 * occurrence rows, and checks new bookings for time clashes. genereBookingFile reads a room's
 * single events and its stored recurrence occurrences, turns each row into a display event through
 * getTVTRoomEvent, fills a TVTBooking with them, and passes it to gereSaveEvents. gereSaveEvents
 * writes the file only when forced or when the content differs from the saved file, then notifies
 * through avertirRoom and updates the room's last-modified time. createRfc5545Events uses Ical.Net
 * to turn a series definition into occurrence rows, which it stores through
 * TVTRoomTVToolsEventRecurAddSQL. The two verifie methods read the same single and recurrence rows
 * to find overlaps. The Room object passed in is shared and changed along the way: its url,
 * credentials, day counts and event list are overwritten by genereBookingFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using DorvoMex.Models;

namespace DorvoMex.Controllers
{

    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Static alias that returns BraraLinDir; gereSaveEvents builds its save path from
        /// v.myTVTHelper.TVT.TVToolsDir instead.
        /// </summary>
        private static string TVToolsDir { get { return BraraLinDir; } }

        /// <summary>
        /// Copies one stored event row and its room into the display event type written to booking
        /// files. Any exception in the copy is logged and yields null, and genereBookingFile then
        /// leaves that row out of the file.
        /// </summary>
        private QuaviZo.sources.TVTRoomEvent getTVTRoomEvent(myViewBag v, QuaviZo.sources.Room r, QuaviZo.sources.TVTRoomTVToolsEventBDD rte, bool mustAddTitle, bool mustAddAuthor, System.TimeZoneInfo zone, System.TimeZoneInfo localZone)
        {
            try
            {
                QuaviZo.sources.TVTRoomEvent e = new QuaviZo.sources.TVTRoomEvent();
                e.id = rte.compteur;
                // When mustAddTitle is false, the subject is hidden: the author name stands in as
                // the event name and the description is emptied. author and realAuthor still carry
                // the author in both cases.
                if (mustAddTitle)
                {
                    e.name = rte.title;
                    e.description = rte.description;
                }
                else
                {
                    e.name = rte.author;
                    e.description = "";
                }
                e.room_name = r.name;

                DateTime st = rte.StartDate;

                // The stored times are read as wall-clock times in localZone, taken to UTC, then
                // shown in zone. For example, with localZone at UTC+1 and zone at UTC-5, 14:00
                // becomes 13:00 UTC and then 08:00. genereBookingFile sets both zones or neither,
                // so a missing booking zone leaves the times unchanged.
                if (zone != null && localZone != null)
                {
                    DateTime utc = System.TimeZoneInfo.ConvertTimeToUtc(st, localZone);
                    st = TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
                }
                // Both the formatted string and the DateTime are kept; genereBookingFile filters
                // on endTime, not on the string.
                e.start_time = st.ToString("yyyy-MM-dd HH:mm:ss");
                e.startTime = st;

                DateTime et = rte.EndDate;

                if (zone != null && localZone != null)
                {
                    DateTime utc = System.TimeZoneInfo.ConvertTimeToUtc(et, localZone);
                    et = TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
                }
                e.end_time = et.ToString("yyyy-MM-dd HH:mm:ss");
                e.endTime = et;
                e.idEvent = rte.compteur.ToString();
                e.author = rte.author;
                e.participants = rte.participants;
                // An attachment is stored as "displayName;path". For example, "Plan;abc.pdf" gives
                // attName1 "Plan" and attachment1 "TVTCloud:/Medias/misc/Booking/files/abc.pdf". A
                // value with no ';' leaves both fields unset, and any parts after the second are
                // ignored.
                if (rte.attachment1!="")
                {
                    string[] fn = rte.attachment1.Split(';');
                    if (fn != null && fn.Count() > 1)
                    {
                        // The test is Contains, not a prefix check, so any path that has the
                        // marker anywhere is kept as it is.
                        if (!fn[1].Contains("TVTCloud:"))
                        {
                            e.attachment1 = "TVTCloud:/Medias/misc/Booking/files/" + fn[1];
                        }
                        else
                        {
                            e.attachment1 = fn[1];
                        }

                        e.attName1 = fn[0];
                    }
                }

                // Second and third attachments follow the same "displayName;path" layout and the
                // same default folder.
                if (rte.attachment2 != "")
                {
                    string[] fn = rte.attachment2.Split(';');
                    if (fn != null && fn.Count() > 1)
                    {
                        if (!fn[1].Contains("TVTCloud:"))
                        {
                            e.attachment2 = "TVTCloud:/Medias/misc/Booking/files/" + fn[1];
                        }
                        else
                        {
                            e.attachment2 = fn[1];
                        }
                        e.attName2 = fn[0];
                    }
                }

                if (rte.attachment3 != "")
                {
                    string[] fn = rte.attachment3.Split(';');
                    if (fn != null && fn.Count() > 1)
                    {
                        if (!fn[1].Contains("TVTCloud:"))
                        {
                            e.attachment3 = "TVTCloud:/Medias/misc/Booking/files/" + fn[1];
                        }
                        else
                        {
                            e.attachment3 = fn[1];
                        }
                        e.attName3 = fn[0];
                    }
                }

                e.colorID = rte.colorID;
                e.categories = rte.categories;
                e.location = rte.location;
                e.alterName = rte.alterName;
                e.recurrence = rte.recurrence;
                e.exception = rte.exception;
                // The series id and the conference code are stored as text in the display event.
                e.recurringEventId = rte.recurringEventId.ToString();
                e.placeN = rte.placeN;
                e.placeT = rte.placeT;
                e.signage_name = r.signageName;
                e.status = rte.status;
                e.linked = rte.linked;
                e.realAuthor= rte.author;
                e.authorMail = rte.authorMail;
                e.recurrenceType = rte.recurrenceType;
                e.synchro = rte.synchro;
                e.confCode = rte.confCode.ToString();
                e.doNotShow = rte.doNotShow;
                e.anonymous= rte.anonymous;



                return e;
            }
            catch (Exception ex)
            {
                AjouteDebug("getTVTRoomEvent Exception: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Builds the booking for one room of a building from configuration t and hands it to
        /// gereSaveEvents. Any exception, including an unknown time zone id, is logged and ends the
        /// run before anything is saved.
        /// </summary>
        private void genereBookingFile(myViewBag v, QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, bool force)
        {
            try
            {
                AjouteDebug("genereBookingFile:" + t.filename+" for batiment:"+bat.name+" for room:"+r.name);
                // A calendarName of "doNot" skips the room, so its existing file is left
                // untouched.
                if (r.calendarName == "doNot") return;
                // Bit 4 of the configuration flags becomes the room's bookinPolicy, set further
                // down.
                bool policy = v.myTVTHelper.getBitFromValue(t.flags, 4);
                AjouteDebug("genereBookingFile Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);
                QuaviZo.sources.TVTBooking b = new QuaviZo.sources.TVTBooking();
                // The window starts at today's midnight in server time and lasts nbreJours days,
                // with a minimum of 2. A value of 0 or 1 gives 2 days, and 7 gives 7.
                DateTime dt = DateTime.Now;
                b.startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                int nbreJour = t.nbreJours;
                if (nbreJour < 2) nbreJour = 2;
                b.endDate = b.startDate.AddDays(nbreJour);

                // Controller credentials go into the file only when the building has a URL, and
                // each one is encrypted before it is stored.
                if (bat.IPX800URL != "")
                {
                    b.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    b.IPX800User = encryptStringAndroid(bat.IPX800User);
                    b.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }
                bool useOffice365ApiMail = false;
                // A non-empty Exchange 2007 URL takes precedence over the 2010 URL and switches
                // the room into 2007 mode.
                if(t.exchange2007URL!=null && t.exchange2007URL != "" )
                {
                    r.url = t.exchange2007URL;
                    r.exchange2007Mode = true;
                }
                else
                {
                    r.url = t.exchange2010URL;
                }

                // Credentials from the room are kept when present. The password pair is taken from
                // the configuration only when both the plain and the encrypted password are empty
                // on the room.
                if (r.user == "")
                {
                    r.user = t.user;
                }
                if (r.password == "" && r.cryptedPassword=="")
                {
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }

                // nbreJour1 and nbreJour2 are copied as they are; only nbreJour is raised to the
                // minimum of 2.
                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;
                if (r.nbreJour < 2) r.nbreJour = 2;
                // Either parfs flag marks the room with hasParfs.
                if (r.parfs || r.parfsNot)
                {
                    useOffice365ApiMail = true;
                }

                if(useOffice365ApiMail)
                {
                    r.hasParfs = true;
                }
                r.bookinPolicy = policy;

                // The room's event list is replaced so that events from an earlier run on the same
                // Room object do not carry over.
                r.tvtr = new List<QuaviZo.sources.TVTRoomEvent>();
                r.bp= null;
                AjouteDebug("genereBookingFile for config name" + r.name + " id=" + r.id + " startDate=" + b.startDate.ToShortDateString() + " " + b.startDate.ToShortTimeString() + " to " + b.endDate.ToShortDateString() + " " + b.endDate.ToShortTimeString());

                // These two bits come from the booking element held in v, not from configuration
                // t.
                bool fullTitle = v.myTVTHelper.getBitFromValue(v.tvtBookingElt.Flags1, 17);
                bool fullAuthor = v.myTVTHelper.getBitFromValue(v.tvtBookingElt.Flags1, 21);

                // lrt is bits 4 to 7 of webAccessval1; for example, 0x25 masks to 0x20 and gives
                // 2. The next line forces full titles when rights[41] is non-zero or lrt is 1 or
                // 2. Only when rights[41] is 0 and lrt is something else do the two flag bits
                // decide.
                int lrt = (v.tvtUser.webAccessval1 & 0xF0) / 0x10;
                if (!(v.tvtUser.R.rights[41] == 0 && lrt != 1) || lrt == 2) { fullTitle = true; fullAuthor = true; }
                TimeZoneInfo zone = null;
                TimeZoneInfo localZone = null;

                // An empty zone id means no conversion. An id the system does not know makes
                // FindSystemTimeZoneById throw, and the outer catch then aborts the whole room.
                if (t.btimezoneStd != "")
                {
                    zone = System.TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);

                    localZone = System.TimeZoneInfo.Local;
                }


                // Number of days to read, starting at b.startDate. It is the same count used to
                // build the window.
                int jBack = r.nbreJour;
                if (jBack == 0) jBack = 1;
                r.tvtr = new List<QuaviZo.sources.TVTRoomEvent>();
                // Single events come from the first query, and stored occurrences of recurring
                // series come from the second.
                List<QuaviZo.sources.TVTRoomTVToolsEventBDD> ll = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(r.id, "", 6, b.startDate, jBack);
                List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD> recurl = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(r.id, 4, b.startDate, jBack);
                if (recurl != null && recurl.Count > 0)
                {
                    if (ll == null)
                    {
                        ll = new List<QuaviZo.sources.TVTRoomTVToolsEventBDD>();
                    }
                    for (int i = 0; i < recurl.Count; i++)
                    {
                        // Each occurrence points to its series row through eventId, and that row
                        // is fetched to provide the occurrence's title, author and other fields.
                        List<QuaviZo.sources.TVTRoomTVToolsEventBDD> lk = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(recurl[i].eventId, "", 0, dt, 1);

                        if (lk != null && lk.Count > 0)
                        {
                            // Fields are set on the object that copie returns, not on lk[0]. It
                            // takes the occurrence's own times, its counter negated,
                            // recurrenceType 2, and the series id in recurringEventId. An
                            // occurrence whose series row is not found is left out.
                            QuaviZo.sources.TVTRoomTVToolsEventBDD rte = lk[0].copie();
                            rte.StartDate = recurl[i].StartDate;
                            rte.EndDate = recurl[i].EndDate;

                            rte.compteur = -recurl[i].compteur;
                            rte.recurrenceType = 2;
                            rte.recurringEventId = recurl[i].eventId;
                                ll.Add(rte);
                        }
                    }
                }

                if (ll != null && ll.Count > 0)
                {
                    // Ordering comes from the row type's own comparison, and r.tvtr keeps that
                    // order.
                    ll.Sort();
                    
                    for (int i1 = 0; i1 < ll.Count; i1++)
                    {
                        QuaviZo.sources.TVTRoomEvent tte = getTVTRoomEvent(v, r, ll[i1], fullTitle, fullAuthor, zone, localZone);
                        if (tte != null) r.tvtr.Add(tte);
                    }
                }
                // Copied from configuration t into the booking.
                b.rlu = t.rlu;

                // In a building with several rooms, the file lists the info for every room.
                // Otherwise it lists only this room's info.
                if (bat.Rooms.Count > 1)
                {
                    for (int i = 0; i < bat.Rooms.Count; i++)
                    {
                        QuaviZo.sources.TVTRoomInfo dri = bat.Rooms[i].copieRI(0);
                        b.TVTRoomInfos.Add(dri);
                    }
                }
                else
                {
                    QuaviZo.sources.TVTRoomInfo dri = r.copieRI(0);
                    b.TVTRoomInfos.Add(dri);
                }
                AjouteDebug(r.name + " !!!! chercheEvenements nbre d'events Julien =" + r.tvtr.Count);
                   
                // lastModified is raised to the room's value only when the room has events.
                if (r.tvtr.Count > 0)
                {
                    if (b.lastModified < r.lastModified)
                    {
                        b.lastModified = r.lastModified;
                    }
                    // Only events that end before midnight nbreJour days after today are written.
                    // With nbreJour 3, an event that ends at 23:00 on the day after tomorrow is
                    // kept, and one that ends exactly at the following midnight is dropped. The
                    // cutoff is in server time, while endTime has already been shifted into the
                    // booking zone when one is set.
                    dt = DateTime.Now;
                    dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0); 
                    dt = dt.AddDays(r.nbreJour);
                    for (int i = 0; i < r.tvtr.Count; i++)
                    {
                        AjouteDebug("julien dt a comparer : " + dt + " - dt event " + r.tvtr[i].endTime);
                        if (r.tvtr[i].endTime < dt)
                        {
                            b.TVTRoomEvents.Add(r.tvtr[i]);
                        }
                    }
                }
                    // This is called even when no event passed the filter. A room whose events
                    // have all gone therefore gets an empty event list saved whenever that differs
                    // from the old file.
                    gereSaveEvents(v, t, r, b, force);
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenements Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Saves booking b as the room's XML file unless force is false and the saved file compares
        /// equal. Exceptions are logged and stop any remaining steps.
        /// </summary>
        private void gereSaveEvents(myViewBag v, QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Room r, QuaviZo.sources.TVTBooking b, bool force)
        {
            // Each room has one file, named after its id, for example 12.xml.
            string fileName = r.id + ".xml";

            try
            {
                // These fields are set before the comparison, so they are part of the booking that
                // gets compared.
                b.logo = Be.logo;
                b.flags = Be.flags;
                b.calendarNum = Be.calendarNum;
                string ss = v.myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + fileName;
                v.myTVTHelper.creeTousDirectory(ss);
                AjouteDebug("gereSaveEvents filename="+ fileName+ " for room="+r.name);
                bool mustAddIt = true;
                // force skips loading and comparing, so the file is always rewritten.
                if (!force)
                {
                    QuaviZo.sources.TVTBooking booking = new QuaviZo.sources.TVTBooking();
                    if (System.IO.File.Exists(ss) == false)
                    {
                        AjouteDebug("gereSaveEvents:No old calendar file (1)" + ss);
                    }
                    else
                    { 
                        // A file that exists but loads as null is treated like a missing file, and
                        // the booking is written.
                        booking = booking.load(ss);

                        if (booking != null)
                        {
                        string reason = "";
                        // compare fills reason with the difference it found, and that text is only
                        // logged.
                        if (booking.compare(b,ref reason))
                         {
                             mustAddIt = false;
                         }
                         else
                         {
                             AjouteDebug("gereSaveEvents! pas les mêmes! "+reason);
                         }
                        }
                        else
                        {
                            
                            AjouteDebug("gereSaveEvents: No old calendar file " + ss);

                        }
                    }
                }

                // The configuration keeps the last built booking, whether or not it is written.
                Be.b = b;

                // Writing runs in a fixed order: metArgument, then the time zone fields, which are
                // set only after the comparison, then the file write, the notification, and the
                // in-memory and database timestamps. If the write throws, the room is neither
                // notified nor stamped.
                if (mustAddIt)
                {
                    AjouteDebug("gereSaveEvents filename= " + fileName + " Not same events for room=" + r.name+". Events count="+ b.TVTRoomEvents.Count + " tvt="+ r.tvtr.Count);
                    Be.metArgument();
                    AjouteDebug("gereSaveEvents name2="  + Be.filename+ " param1=" + Be.Param1);
                    b.timeZone2 = Be.btimezone;
                    b.timeZoneID = Be.btimezoneStd;
                    b.timeZoneIANA = Be.btimezoneIANA;
                    b.write(ss);
                    avertirRoom(v, Be, r.id);
                    r.lastModifiedEvent = DateTime.Now;
                    v.myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("gereSaveEvents Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Sends call 36 with the room id as text over a new connection, then ends that session.
        /// Nothing is sent when the connection status is false.
        /// </summary>
        private void avertirRoom(myViewBag v,QuaviZo.sources.TVTBookingElt t, int id)
        {
            string my_id = id.ToString();
            everyWhereConnection EVW = configureEVW(v, true);
            if(EVW.status)
            {
                EVW.oserviceEVW.genericMethod(36, 0, 0, my_id, "");
                AjouteDebug("avertirRoom pour salle " + id);
                EVW.oserviceEVW.StopSession1(EVW.myNumID);
            }
        }

        /// <summary>
        /// Turns the series definition in rev.myRecurBooking into an Ical.Net rule, expands it over
        /// two years, and builds one row per occurrence after the original booking that does not
        /// fall on an exception day. It returns null when nothing expands or on any exception. It
        /// returns an empty list when every occurrence is filtered out. The rows are stored only
        /// when mustAdd is true.
        /// </summary>
        private List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD> createRfc5545Events(myViewBag v, QuaviZo.sources.TVTRoomTVToolsEventBDD rev, bool mustAdd=true)
        {
            try
            {
                // All dates in the series definition are text in "dd/MM/yyyy HH:mm:ss" or
                // "dd/MM/yyyy", parsed with fr-FR; a value in any other shape throws.
                System.Globalization.CultureInfo frFR = new System.Globalization.CultureInfo("fr-FR");
                DateTime mdt = rev.StartDate;
                // mdt is the series start, cut to its day. It is used only to decide whether an
                // end date lies after the start.
                if (rev.myRecurBooking.startDate != "")
                {
                    DateTime dt = DateTime.ParseExact(rev.myRecurBooking.startDate, "dd/MM/yyyy HH:mm:ss", frFR);
                    mdt = new DateTime(dt.Year, dt.Month, dt.Day);
                }
                    AjouteDebug("createRfc5545Events rev.myRecurBooking.recurrenceType=" + rev.myRecurBooking.recurrenceType);
                    
                 Ical.Net.Calendar calendar = new Ical.Net.Calendar();
                DateTime dtBegin = rev.StartDate;
                DateTime dtEnd = rev.EndDate;
                Ical.Net.DataTypes.RecurrencePattern recurrencePatternEvent = new Ical.Net.DataTypes.RecurrencePattern();
                switch (rev.myRecurBooking.recurrenceType)
                {
                    case 0://Daily
                           //Nombre de jour

                        AjouteDebug("createRfc5545Events rev.myRecurBooking.dailyEveryMode=" + rev.myRecurBooking.dailyEveryMode);

                        // Zero values are replaced with 1 directly in rev.myRecurBooking, so the
                        // caller's object is changed as well. The same applies in the other
                        // branches.
                        if (rev.myRecurBooking.dailyEveryMode == 0) rev.myRecurBooking.dailyEveryMode = 1;
                        recurrencePatternEvent.Frequency = Ical.Net.FrequencyType.Daily;
                        recurrencePatternEvent.Interval = rev.myRecurBooking.dailyEveryMode;
                        break;
                    case 1: //Weekly
                            //Nombre de semaines
                        if (rev.myRecurBooking.weeklyEvery == 0) rev.myRecurBooking.weeklyEvery = 1;
                        
                        recurrencePatternEvent.Frequency = Ical.Net.FrequencyType.Weekly;
                        recurrencePatternEvent.Interval = rev.myRecurBooking.weeklyEvery;



                        // Bit positions 0 to 6 of weeklyDays map to Sunday through Saturday. A
                        // mask of 0 adds no day, so the rule repeats on the start date's weekday,
                        // as RFC 5545 does when BYDAY is absent.
                        if (rev.myRecurBooking.weeklyDays != 0)
                        {
                            recurrencePatternEvent.ByDay = new System.Collections.Generic.List<Ical.Net.DataTypes.WeekDay>();
                            bool b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 0);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Sunday));
                            }
                            b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 1);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Monday));
                            }
                            b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 2);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Tuesday));
                            }
                            b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 3);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Wednesday));
                            }
                            b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 4);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Thursday));
                            }
                            b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 5);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Friday));
                            }
                            b = v.myTVTHelper.getBitFromValue(rev.myRecurBooking.weeklyDays, 6);
                            if (b)
                            {
                                recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(DayOfWeek.Saturday));
                            }
                        }
                        break;
                    case 2: // Monthly
                            //Nombre de mois

                        if (rev.myRecurBooking.monthlyEveryMonth == 0) rev.myRecurBooking.monthlyEveryMonth = 1;
                        recurrencePatternEvent.Interval = rev.myRecurBooking.monthlyEveryMonth;
                        recurrencePatternEvent.Frequency = Ical.Net.FrequencyType.Monthly;
                        // Mode 0 repeats on a fixed day of the month, with day 0 defaulting to 1.
                        if (rev.myRecurBooking.monthlyMode == 0)
                        {
                            if (rev.myRecurBooking.monthlyDay == 0) rev.myRecurBooking.monthlyDay = 1;
                                recurrencePatternEvent.ByMonthDay = new System.Collections.Generic.List<int>();
                                recurrencePatternEvent.ByMonthDay.Add(rev.myRecurBooking.monthlyDay);
                        }
                        else
                        {
                            
                            // The ordinal and weekday pick the nth weekday of the month. For
                            // example, monthlyThe 2 with monthlyTheDay 2 gives the second Tuesday.
                            // A weekday value outside 0 to 6 leaves Sunday.
                            if (rev.myRecurBooking.monthlyThe == 0) rev.myRecurBooking.monthlyThe = 1;
                            DayOfWeek ncs = DayOfWeek.Sunday;
                            switch (rev.myRecurBooking.monthlyTheDay)
                            {
                                case 0:
                                    ncs = DayOfWeek.Sunday;                                    
                                    break;
                                case 1:
                                    ncs = DayOfWeek.Monday;
                                    break;
                                case 2:
                                    ncs = DayOfWeek.Tuesday;
                                    break;
                                case 3:
                                    ncs = DayOfWeek.Wednesday;
                                    break;
                                case 4:
                                    ncs = DayOfWeek.Thursday;
                                    break;
                                case 5:
                                    ncs = DayOfWeek.Friday;
                                    break;
                                case 6:
                                    ncs = DayOfWeek.Saturday;
                                    break;
                            }
                            recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(ncs,rev.myRecurBooking.monthlyThe));
                        }
                        break;
                    case 3: // Yearly

                        if (rev.myRecurBooking.yearlyEvery == 0) rev.myRecurBooking.yearlyEvery = 1;
                        if (rev.myRecurBooking.yearlyMonth == 0) rev.myRecurBooking.yearlyMonth = 1;
                        recurrencePatternEvent.Interval = rev.myRecurBooking.yearlyEvery;
                        recurrencePatternEvent.Frequency = Ical.Net.FrequencyType.Yearly;
                        
                        recurrencePatternEvent.ByMonth = new System.Collections.Generic.List<int>();
                        recurrencePatternEvent.ByMonth.Add(rev.myRecurBooking.yearlyMonth);
                        // Mode 0 is a fixed date, so month 3 with day 15 gives every 15 March.
                        // Otherwise monthlyThe is the ordinal, as for a monthly rule. Zero values of
                        // the interval, month, day and ordinal default to 1.
                        if (rev.myRecurBooking.yearlyMode == 0)
                        {
                            if (rev.myRecurBooking.yearlyDay == 0) rev.myRecurBooking.yearlyDay = 1;
                            recurrencePatternEvent.ByMonthDay = new System.Collections.Generic.List<int>();
                            recurrencePatternEvent.ByMonthDay.Add(rev.myRecurBooking.yearlyDay);
                        }
                        else
                        {
                            if (rev.myRecurBooking.monthlyThe == 0) rev.myRecurBooking.monthlyThe = 1;
                            recurrencePatternEvent.ByDay = new System.Collections.Generic.List<Ical.Net.DataTypes.WeekDay>();
                            DayOfWeek ncs = DayOfWeek.Sunday;
                            // yearlyWeekDay uses the same 0 to 6 mapping, Sunday through Saturday,
                            // with Sunday as the fallback.
                            switch (rev.myRecurBooking.yearlyWeekDay)
                            {
                                case 0:
                                    ncs = DayOfWeek.Sunday;
                                    break;
                                case 1:
                                    ncs = DayOfWeek.Monday;
                                    break;
                                case 2:
                                    ncs = DayOfWeek.Tuesday;
                                    break;
                                case 3:
                                    ncs = DayOfWeek.Wednesday;
                                    break;
                                case 4:
                                    ncs = DayOfWeek.Thursday;
                                    break;
                                case 5:
                                    ncs = DayOfWeek.Friday;
                                    break;
                                case 6:
                                    ncs = DayOfWeek.Saturday;
                                    break;
                            }
                            recurrencePatternEvent.ByDay.Add(new Ical.Net.DataTypes.WeekDay(ncs,rev.myRecurBooking.monthlyThe));
                        }
                        break;

                }
                // The end mode bounds the series. An end mode with none of these values adds no
                // bound, and the two-year window below still limits the expansion.
                switch (rev.myRecurBooking.endMode)
                {
                    case 0://Date
                        if (rev.myRecurBooking.endDate!="")
                        {
                            DateTime dt = DateTime.ParseExact(rev.myRecurBooking.endDate, "dd/MM/yyyy HH:mm:ss",frFR);
                            dt = new DateTime(dt.Year, dt.Month, dt.Day);
                            // One day is added so that Until is the midnight after the end date
                            // and occurrences on that last day are still included. An end that
                            // does not fall after the series start, or an empty end date, gives a
                            // single occurrence.
                            dt = dt.AddDays(1);
                            AjouteDebug("Rfc5545 P1 " + dt.ToShortDateString() + ":" + dt.ToShortTimeString() + " from " + rev.myRecurBooking.endDate);
                            if (dt>mdt)
                            {
                                recurrencePatternEvent.Until = dt;
                            }
                            else
                            {
                                recurrencePatternEvent.Count = 1;
                            }
                        }
                        else
                        {
                            recurrencePatternEvent.Count = 1;
                        }
                        break;
                    case 1://Apres
                        if (rev.myRecurBooking.endAfter == 0) rev.myRecurBooking.endAfter = 1;
                        recurrencePatternEvent.Count = rev.myRecurBooking.endAfter;
                        break;
                    case 2://jamais
                        // A series with no end is capped at 1000 occurrences. The two-year window
                        // reached first for most rules; for example, a weekly rule yields about
                        // 104.
                        recurrencePatternEvent.Count = 1000;//On reste sur 1000..
                        break;

                }
                // The event takes the original booking's start and end, so every occurrence has
                // the same duration.
                Ical.Net.CalendarComponents.CalendarEvent ev1 = new Ical.Net.CalendarComponents.CalendarEvent
                {
                    Start = new Ical.Net.DataTypes.CalDateTime(dtBegin),
                    End = new Ical.Net.DataTypes.CalDateTime(dtEnd),
                    Summary = "Recurring Event",
                    RecurrenceRules = new Ical.Net.DataTypes.RecurrencePattern[] { recurrencePatternEvent }
                };
                calendar.Events.Add(ev1);
                var serializer = new Ical.Net.Serialization.CalendarSerializer();
                // The serialized calendar is only written to the log.
                var serializedCalendar = serializer.SerializeToString(calendar);
                AjouteDebug("createRfc5545Events=" + serializedCalendar);
                //Pour la lecture
                var evaluationStartTime = new DateTime(dtBegin.Year, dtBegin.Month, dtBegin.Day);
                // The end time of the evaluation period
                var evaluationEndTime = evaluationStartTime.AddYears(2);

                // The window runs from midnight of the booking's start day for two years, whatever
                // end date or count the rule has.
                HashSet<Ical.Net.DataTypes.Occurrence> occ = calendar.GetOccurrences(evaluationStartTime, evaluationEndTime);
                List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD> es = null;
                if (occ != null && occ.Count > 0)
                {
                    es = new List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD>();
                    List<DateTime> exceptions = new List<DateTime>();
                    // Param2 holds exception days as "dd/MM/yyyy" separated by ';'. Any item that
                    // fails to parse, such as the empty one left by a trailing ';', throws, so the
                    // method returns null and stores nothing.
                    if (rev.Param2 != "")
                    {
                        AjouteDebug("Rfc5545 occurence exception0"+rev.Param2);
                        List<string> lass = rev.Param2.Split(';').ToList();
                        if (lass != null && lass.Count>0)
                        {
                            AjouteDebug("Rfc5545 occurence exception" + rev.Param2);
                            for (int i1=0;i1<lass.Count;i1++)
                            {
                                DateTime dp = DateTime.ParseExact(lass[i1], "dd/MM/yyyy",frFR);
                                exceptions.Add(dp);
                            }
                        }
                    }
                    foreach (Ical.Net.DataTypes.Occurrence itm in occ)
                    {
                        // Times are compared as server local values. An occurrence that starts at
                        // or before the original booking's end is not kept.
                        var dt = itm.Period.StartTime;
                        var dt2 = itm.Period.EndTime;
                        //Enlever celui d'origine 
                        if (dt.AsSystemLocal > rev.EndDate)
                        {
                            bool mustKeep = true;
                            if (exceptions != null && exceptions.Count>0)
                            {
                                for (int i=0;i<exceptions.Count;i++)
                                {
                                    // An exception day matches on the occurrence's end time. An
                                    // occurrence that ends at 11:00 on an exception day is
                                    // dropped, but one that runs past the following midnight is
                                    // kept.
                                    if (dt2.AsSystemLocal>= exceptions[i] && dt2.AsSystemLocal < exceptions[i].AddDays(1))
                                    {
                                        mustKeep = false;
                                        break;
                                    }
                                }
                            }
                            if (mustKeep)
                            {
                                AjouteDebug("Rfc5545 occurence " + dt.AsSystemLocal.ToShortDateString() + ":" + dt.AsSystemLocal.ToShortTimeString() + " - " + dt2.AsSystemLocal.ToShortDateString() + ":" + dt2.AsSystemLocal.ToShortTimeString());

                                // eventId links the row to the series through rev.compteur, and
                                // genereBookingFile and the conflict checks later use it to find
                                // the series row.
                                QuaviZo.sources.TVTRoomTVToolsEventRecurBDD rev1 = new QuaviZo.sources.TVTRoomTVToolsEventRecurBDD();
                                rev1.StartDate = dt.AsSystemLocal;
                                rev1.EndDate = dt2.AsSystemLocal;
                                rev1.solId = rev.solId;
                                rev1.batId = rev.batId;
                                rev1.roomId = rev.roomId;
                                rev1.eventId = rev.compteur;
                                es.Add(rev1);
                            }
                            else
                            {
                                AjouteDebug("Rfc5545 exception occurence " + dt.AsSystemLocal.ToShortDateString() + ":" + dt.AsSystemLocal.ToShortTimeString() + " - " + dt2.AsSystemLocal.ToShortDateString() + ":" + dt2.AsSystemLocal.ToShortTimeString());

                            }
                        }
                    }
                    // With mustAdd false, the rows are returned without being stored.
                    if (es.Count > 0)
                    {
                        if (mustAdd)
                        {
                            v.myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventRecurAddSQL(es);
                        }
                    }
                }
                return es;

            } catch  (Exception e)
            {
                AjouteDebug("createRfc5545Events Exception: " + e.Message);
            }
                return null;
        }

        /// <summary>
        /// Maps a stored booking row into the event record type. Site and room come from bat and r,
        /// not from rev. The title is also copied into Param2, and faitArgument runs after every
        /// field has been set.
        /// </summary>
        private QuaviZo.sources.TVTRoomEventBDD createTVTRoomEventBDDFromTVToolsEvent(myViewBag v, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, QuaviZo.sources.TVTRoomTVToolsEventBDD rev)
        {
            QuaviZo.sources.TVTRoomEventBDD t = new QuaviZo.sources.TVTRoomEventBDD();

            t.authorId = rev.authorId;
            t.author = rev.author;
            t.authorEmail = rev.authorMail;
            t.title = rev.title;
            t.siteId = bat.id;
            t.siteName = bat.name;
            t.confCode = rev.confCode.ToString();

            t.StartDate = rev.StartDate;
            t.EndDate = rev.EndDate;
            t.bookingId = rev.solId;
            t.roomId = r.id;
            t.roomName = r.name;
            t.status = rev.status;
            t.CreatedDate = rev.CreatedDate;
            t.lastModifiedDate = rev.lastModifiedDate;
            t.lastModifiedBy = rev.lastModifiedBy;
            t.lastModifiedId = rev.lastModifiedId;
            t.eventId = rev.compteur.ToString();
            t.Param2 = rev.title;
            t.doNotShow = rev.doNotShow;
            t.anonymous = rev.anonymous;

            t.faitArgument();
            return t;
        }

        /// <summary>
        /// Returns true when no stored event or stored occurrence overlaps startTime to endTime. It
        /// returns false on the first clash and also when any exception is thrown.
        /// </summary>
        private bool verifieSiPeutCreerEventDansSolutionTVTools2(myViewBag v, int rid, DateTime startTime, DateTime endTime,int evId)
        {
            try
            {
                AjouteDebug("verifieSiPeutCreerEventDansSolutionTVTools2 rid="+ rid+ " startTime="+startTime.ToShortDateString()+" "+startTime.ToShortTimeString()+" à "+endTime.ToShortDateString()+" "+endTime.ToShortTimeString());
                // The queries cover only the day that starts at startTime's midnight, one day
                // long.
                DateTime dt = new DateTime(startTime.Year, startTime.Month, startTime.Day);
                List<QuaviZo.sources.TVTRoomTVToolsEventBDD> ll = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(rid, "", 6, dt, 1);
                List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD> recurl = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(rid, 4, dt, 1);
                if (recurl != null && recurl.Count > 0)
                {
                    AjouteDebug("verifieSiPeutCreerEventDansSolutionTVTools2 recurl.Count="+ recurl.Count);
                    if (ll == null)
                    {
                        ll = new List<QuaviZo.sources.TVTRoomTVToolsEventBDD>();
                    }
                    for (int i = 0; i < recurl.Count; i++)
                    {
                        // The series row is looked up with the checked day rather than the current
                        // time used in genereBookingFile.
                        List<QuaviZo.sources.TVTRoomTVToolsEventBDD> lk = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(recurl[i].eventId, "", 0, dt, 1);

                        if (lk != null && lk.Count > 0)
                        {
                            // Occurrences are expanded exactly as in genereBookingFile, with a
                            // negated counter and recurringEventId set to the series id.
                            QuaviZo.sources.TVTRoomTVToolsEventBDD rte = lk[0].copie();
                            rte.StartDate = recurl[i].StartDate;
                            rte.EndDate = recurl[i].EndDate;
                            rte.compteur = -recurl[i].compteur;
                            rte.recurrenceType = 2;
                            rte.recurringEventId = recurl[i].eventId;
                            ll.Add(rte);
                        }
                    }
                }
                //Recherche de conflit...
                if (ll.Count > 0)
                {
                    // The full candidate list is serialized into the log before the loop.
                    AjouteDebug("verifieSiPeutCreerEventDansSolutionTVTools: events:" + SerializeObject(ll));
                    for (int i = 0; i < ll.Count; i++)
                    {
                        QuaviZo.sources.TVTRoomTVToolsEventBDD le = ll[i];
                        // Overlap is half-open, so intervals that only touch do not clash. For
                        // example, 10:00–11:00 and 11:00–12:00 pass. The row whose counter equals
                        // evId, and the stored occurrences of series evId, are skipped so an edited
                        // booking does not clash with itself.
                        if (startTime < le.EndDate && endTime > le.StartDate && le.compteur!=evId && (evId == 0 || le.recurringEventId != evId))
                        {
                            AjouteDebug("verifieSiPeutCreerEventDansSolutionTVTools conflit avec name=" + le.title + " startTime=" + le.StartDate.ToShortDateString() + " " + le.StartDate.ToShortTimeString() + " endTime= " + le.EndDate.ToShortDateString() + " " + le.EndDate.ToShortTimeString());
                            return false;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AjouteDebug("verifieSiPeutCreerEventDansSolutionTVTools2:error ="+e.Message.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the main interval first and then each occurrence in recurEvents, each with its
        /// own pair of queries for that day. A null list checks only the main interval. Any
        /// exception counts as a clash, so the result is false.
        /// </summary>
        private bool verifieSiPeutCreerEventDansSolutionTVTools(myViewBag v, int rid, DateTime startTime, DateTime endTime, int evId, List<QuaviZo.sources.TVTRoomTVToolsEventRecurBDD> recurEvents)
        {
            try
            {
                bool mustKeep = verifieSiPeutCreerEventDansSolutionTVTools2(v, rid, startTime, endTime, evId);
                if (!mustKeep) return false;
                if (recurEvents!=null)
                {
                    for (int i=0;i<recurEvents.Count;i++)
                    {
                        // Occurrences are checked with evId, so an edited series is excused only
                        // against its own rows. The first clash stops the check.
                        mustKeep = verifieSiPeutCreerEventDansSolutionTVTools2(v, rid, recurEvents[i].StartDate, recurEvents[i].EndDate, evId);
                        if (!mustKeep) return false;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("verifieSiPeutCreerEventDansSolutionTVTools:error =" + e.Message.ToString());
                return false;
            }
            return true;
        }
    }
}
