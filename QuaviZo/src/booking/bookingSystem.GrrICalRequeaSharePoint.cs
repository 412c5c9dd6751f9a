/*
 * Reads room bookings from three kinds of source and saves files for display: an ODBC database
 * with grr_ tables, iCalendar files or URLs parsed with DDay.iCal, and a JSON endpoint queried by
 * HTTP POST. The two room readers reset r.tvtr, build a short TVTBooking (book) and, when
 * configured, a longer one (book1) from the same events, then pass both to gereSaveEvents.
 * gereSharePoint walks the RSS definitions and calls gereSharePoint1 for each SharePoint feed.
 * gereSharePoint1 downloads the feed through downloadSharePointFile, reprocesses it only when its
 * items changed, and caches linked documents as numbered dcfile files. Each cached document has a
 * tmpfile with the same number that records its source URL.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;         // including System.IO so we can read and write from files
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Net;
using Newtonsoft.Json;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Loads the events of room r from the booking database whose connection string is Be.url,
        /// keeps only rows whose room name matches r.name, and saves them through gereSaveEvents.
        /// Any exception outside the row loop is logged as a database error and ends the call
        /// without saving.
        /// </summary>
        public void chercheEvenementsRoomGRR(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, bool force, int mode)
        {
            try
            {
                // An empty connection string stops here, before r.tvtr is reset, so the room's
                // previous event list stays in place.
                if (Be.url == "")
                {
                    AjouteDebug("chercheEvenementsGRR error: no connexion string!");
                    return;
                }
                // The short window is at least 2 days, and the long window nbreJour1 widens it
                // only when Be.nbreJours1 is larger. For example, nbreJours=1 and nbreJours1=7
                // give nbreJour=2 and nbreJour1=7, while nbreJours1=0 leaves both at 2.
                int nbreJour = Be.nbreJours;
                if (nbreJour < 2)
                    nbreJour = 2;
                int nbreJour1 = nbreJour;
                if ((Be.nbreJours1 != 0) && (Be.nbreJours1 > nbreJour))
                    nbreJour1 = Be.nbreJours1;
                r.tvtr = new List<QuaviZo.sources.TVTRoomEvent>();

                CultureInfo culture = new CultureInfo("fr-FR");

                if (p.modeDebug)
                    AjouteDebug("chercheEvenementsGRR");

                List<grrEvent> grrl = new List<grrEvent>();

                // open database
                string url = Be.url;
                // Be.url is used directly as the ODBC connection string.
                OdbcConnection oledbCon = new OdbcConnection(url);
                if (oledbCon.State != ConnectionState.Open)
                {
                    oledbCon.Open();
                }

                OdbcCommand cmd = oledbCon.CreateCommand();
                DateTime dt=DateTime.Now;
                // Both bounds count from today's midnight, whatever the current time of day is.
                dt = new DateTime(dt.Year, dt.Month, dt.Day,0,0,0);
                // dt1 is the end of the short window. It is used later to decide which events go
                // into book.
                DateTime dt1 = dt.AddDays(nbreJour);
                string date = dt.ToString("yyyy-MM-dd HH:mm:ss", culture);

                // The upper bound of the query is nbreJour1 days plus 6 hours after midnight. For
                // example, on day D with nbreJour1=7 it is D+7 at 06:00:00. The +6h is not applied
                // to book1.endDate.
                dt = dt.AddDays(nbreJour1);
                dt = dt.AddHours(6);
                string date1 = dt.ToString("yyyy-MM-dd HH:mm:ss", culture);

                // The query joins each entry to its room, the room to its area, and the entry's
                // type letter to grr_type_area, and DISTINCT drops duplicate rows from the join.
                // FROM_UNIXTIME returns the stored start and end times as datetime text, which the
                // loop below parses with the same yyyy-MM-dd HH:mm:ss pattern.
                cmd.CommandText = "SELECT DISTINCT e.id, FROM_UNIXTIME(e.start_time) as start_time, FROM_UNIXTIME(e.end_time) as end_time, e.name, e.description, e.type, e.create_by, e.timestamp, a.area_name, r.room_name " +
                               "FROM grr_entry e, grr_area a, grr_room r, grr_type_area t " +
                               "WHERE e.room_id = r.id AND r.area_id = a.id AND  t.type_letter = e.type";


                // The query reads rows for every room, and filtering on r happens later in memory.
                // Only entries lying wholly inside the window are returned: they start at or after
                // today's midnight and end at or before date1.
                cmd.CommandText +=
                    " AND e.start_time >= UNIX_TIMESTAMP('" + date +
                    "') AND e.end_time <= UNIX_TIMESTAMP('" + date1 +
                    "');";

                // The full SQL text is logged even when debug mode is off.
                AjouteDebug("command:"+cmd.CommandText);
                OdbcDataReader reader = cmd.ExecuteReader();
                // In debug mode the column names are logged. This lets a maintainer check that the
                // column order matches the indexes 0 to 9 read below.
                int fieldsNumber = reader.FieldCount;
                if (p.modeDebug)
                {
                    AjouteDebug("fields number=" + fieldsNumber);

                    for (int k = 0; k < fieldsNumber; k++)
                    {
                        string field = reader.GetName(k);
                        AjouteDebug("field[" + k + "]=" + field);
                    }
                }
                int nbre = 0;
                while (reader.Read())
                {
                    // Each row is parsed inside its own try block. A row with a bad date or a null
                    // column is logged as "Enreg error" and skipped, and the remaining rows are
                    // still read.
                    try
                    {
                        grrEvent g = new grrEvent();

                        try
                        {
                            // If the id text is not an integer, the empty catch leaves g.id at the
                            // value grrEvent gives it.
                            g.id = int.Parse(reader.GetString(0));
                        }
                        catch { }
                        DateTime t1 = DateTime.ParseExact(reader.GetString(1), "yyyy-MM-dd HH:mm:ss", culture);
                        AjouteDebug("dt1=" + t1.ToString("yyyy-MM-dd HH:mm"));
                        // The ticks are kept and only the kind is set to Utc. It is then converted
                        // to local time, daylight saving included. The end time below gets the same
                        // conversion.
                        g.startTime = new DateTime(t1.Ticks, DateTimeKind.Utc);
                        g.startTime = g.startTime.ToLocalTime();
                        AjouteDebug("g.startTime=" + g.startTime.ToString("yyyy-MM-dd HH:mm"));
                        t1 = DateTime.ParseExact(reader.GetString(2), "yyyy-MM-dd HH:mm:ss", culture);
                        g.endTime = new DateTime(t1.Ticks, DateTimeKind.Utc);
                        g.endTime = g.endTime.ToLocalTime();

                        g.name = reader.GetString(3);
                        g.description = reader.GetString(4);
                        g.type = reader.GetString(5);
                        g.create_by = reader.GetString(6);


                        // Column 7 must also parse as yyyy-MM-dd HH:mm:ss, or the whole row is
                        // dropped by the catch below.
                        g.timestamp = DateTime.ParseExact(reader.GetString(7), "yyyy-MM-dd HH:mm:ss", culture);
                        g.area_name = reader.GetString(8);
                        g.room_name = reader.GetString(9);

                        grrl.Add(g);

                        if (p.modeDebug)
                        {
                            // nbre only counts in debug mode, so it numbers the rows in the log
                            // and nothing else.
                            nbre++;
                            AjouteDebug("number= " + nbre + " from "+ g.startTime.ToString("yyyy-MM-dd HH:mm") + " to " + g.endTime.ToString("HH:mm") + " name=" + g.name+ " room=" + g.room_name);

                        }


                    }
                    catch (Exception e)
                    {
                        AjouteDebug("Enreg error=" + e.Message);
                    }
                }
                // The reader and the connection are closed only on the normal path. An exception
                // before this point leaves them to the outer catch.
                reader.Close();
                reader.Dispose();

                oledbCon.Close();


                AjouteDebug("nombre d'événements: " + grrl.Count);
                QuaviZo.sources.TVTBooking book = new QuaviZo.sources.TVTBooking();
                QuaviZo.sources.TVTBooking book1 = null;
                dt = DateTime.Now;
                // book covers today's midnight to nbreJour days later. This repeats the clamping
                // above so that book.endDate equals dt1.
                book.startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                nbreJour = Be.nbreJours;
                if (nbreJour < 2)
                    nbreJour = 2;
                book.endDate = book.startDate.AddDays(nbreJour);
                // book1 exists only when Be.nbreJours1 is set. It reaches Be.nbreJours1 days when
                // that is larger than the short window, and otherwise has the same range as book.
                // For example, nbreJours=3 and nbreJours1=7 give book over 3 days and book1 over 7
                // days.
                if (Be.nbreJours1 != 0)
                {
                    book1 = new QuaviZo.sources.TVTBooking();
                    book1.startDate = book.startDate;
                    book1.endDate = book.endDate;
                    if ((Be.nbreJours1 != 0) && (Be.nbreJours1 > nbreJour))
                        book1.endDate = book.startDate.AddDays(Be.nbreJours1);
                }
                else
                    book1 = null;
                // The same ri object is added to both bookings, with configId set to the room's
                // id.
                QuaviZo.sources.TVTRoomInfo ri = r.copieRI(0);
                ri.configId = r.id;
                book.TELREVEXRoomInfos.Add(ri);
                if (book1 != null)
                    book1.TELREVEXRoomInfos.Add(ri);


                if ((grrl != null) && (grrl.Count > 0))
                {
                    for (int i = 0; i < grrl.Count; i++)
                    {
                        // Room names are compared without regard to case, so "Salle A" in the
                        // database matches a room named "salle a".
                        if (String.Compare(grrl[i].room_name, r.name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            QuaviZo.sources.TVTRoomEvent ev = new QuaviZo.sources.TVTRoomEvent();
                            ev.author = grrl[i].create_by;
                            ev.description = grrl[i].description;
                            // The string times are formatted without an explicit culture, while
                            // startTime and endTime keep the DateTime values converted to local
                            // time.
                            ev.end_time = grrl[i].endTime.ToString("yyyy-MM-dd HH:mm:ss");
                            ev.start_time = grrl[i].startTime.ToString("yyyy-MM-dd HH:mm:ss");

                            ev.startTime = grrl[i].startTime;

                            ev.endTime = grrl[i].endTime;
                            ev.idEvent = grrl[i].id.ToString();
                            ev.location = grrl[i].area_name;
                            ev.name = grrl[i].name;
                            ev.room_name = grrl[i].room_name;
                            // When the room has no signage name, its plain name is used instead.
                            ev.signage_name = r.signageName;
                            if (ev.signage_name == "")
                                ev.signage_name = r.name;

                            ev.categories = grrl[i].type;

                            // The short booking takes the events starting before its end. book1
                            // receives every event of this room.
                            if (grrl[i].startTime < dt1)
                                book.TELREVEXRoomEvents.Add(ev);

                            if (book1 != null)
                                book1.TELREVEXRoomEvents.Add(ev);

                        }

                    }
                }


                // Both bookings are handed on together with force and mode. book1 may be null
                // here. The debug dump after the save lists every row read, including rows for
                // other rooms.
                gereSaveEvents(Be, r, book, book1, force, mode);
                if (p.modeDebug)
                    afficheGRREvents(grrl);
            }
            catch (Exception e)
            {
                AjouteDebug("Database error=" + e.Message);
            }
        }



        /// <summary>
        /// Logs every field of each database row, numbered as n/total, or "no grr event" when the
        /// list is null or empty. Dates use the same yyyy-MM-dd HH:mm:ss pattern as the parser.
        /// </summary>
        public void afficheGRREvents(List<grrEvent> grrl)
        {
            if ((grrl == null) || (grrl.Count == 0))
                AjouteDebug("no grr event");
            else
            {
                CultureInfo culture = new CultureInfo("fr-FR");
                AjouteDebug("grr events");
                for (int i = 0; i < grrl.Count; i++)
                {
                    int nbre = i + 1;
                    AjouteDebug("Enreg "+nbre+"/"+grrl.Count);
                    AjouteDebug("area_name=" + grrl[i].area_name);
                    AjouteDebug("room_name=" + grrl[i].room_name);
                    AjouteDebug("ID=" + grrl[i].id);
                    AjouteDebug("startTime=" + grrl[i].startTime.ToString("yyyy-MM-dd HH:mm:ss", culture));
                    AjouteDebug("endTime=" + grrl[i].endTime.ToString("yyyy-MM-dd HH:mm:ss", culture));
                    AjouteDebug("timestamp=" + grrl[i].timestamp.ToString("yyyy-MM-dd HH:mm:ss", culture));

                    AjouteDebug("name=" + grrl[i].name);
                    AjouteDebug("description=" + grrl[i].description);
                    AjouteDebug("type=" + grrl[i].type);
                    AjouteDebug("create_by=" + grrl[i].create_by);
                }
            }
        }



        /// <summary>
        /// Loads room r's events from an iCalendar source, expands recurring items into
        /// occurrences, and saves them through gereSaveEvents. Unlike the database reader, each
        /// event is also appended to r.tvtr. Room-level user, password and calendarId override the
        /// Be values when they are not empty.
        /// </summary>
        public void chercheEvenementsRoomICal(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, bool force, int mode)
        {
            try
            {
                
                string user = "";
                string pass = "";
                // The room's own password is decrypted when set, otherwise Be.password. Both go
                // through myTELREVEXHelper.Decrypt, and a decrypt failure falls to the outer
                // catch.
                if (r.password != "")
                {
                    pass = myTELREVEXHelper.Decrypt(r.password);
                }
                else
                {
                    pass = myTELREVEXHelper.Decrypt(Be.password);
                }
                if (r.user != "")
                {
                    user = r.user;
                }
                else
                {
                    user = Be.user;
                }
                string url = Be.url;
                AjouteDebug("chercheEvenementsICal r.calendarId=" + r.calendarId);
                // A non-empty r.calendarId replaces Be.url as the calendar location, and the empty
                // check below applies to whichever value was kept.
                if (r.calendarId != "")
                {
                    url = r.calendarId;
                }
                if (url == "")
                {
                    AjouteDebug("chercheEvenementsICal error: no connexion string!");
                    return;
                }
                // r.tvtr is reset only after the location check passes, so an early return keeps
                // the previous list.
                r.tvtr = new List<QuaviZo.sources.TVTRoomEvent>();
                int nbreJour = Be.nbreJours;
                if (nbreJour < 2)
                    nbreJour = 2;
                int nbreJour1 = nbreJour;
                if ((Be.nbreJours1 != 0) && (Be.nbreJours1 > nbreJour))
                    nbreJour1 = Be.nbreJours1;

                CultureInfo culture = new CultureInfo("fr-FR");

                if (p.modeDebug)
                    AjouteDebug("chercheEvenementsICal for " + r.name);

                DDay.iCal.IICalendarCollection iCalendars = null;
                // A second character ':' is taken as a drive-letter path, for example
                // C:\cal\room.ics, and loaded from disk without credentials. Anything else is
                // parsed as a URI and fetched with user and pass.
                if ((url.Length > 2) && (url[1] == ':'))
                {
                    
                    AjouteDebug("chercheEvenementsICal local");
                    iCalendars = DDay.iCal.iCalendar.LoadFromFile(url);
                }
                else
                {
                    iCalendars = DDay.iCal.iCalendar.LoadFromUri(new Uri(url), user, pass);
                }
                    
                // A null collection ends the call without calling gereSaveEvents, so nothing is
                // saved for this room.
                if (iCalendars == null)
                {
                    AjouteDebug("chercheEvenementsRoomICal: calendar is null!");
                    return;
                }

                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                    // The short window is nbreJour days.
                    DateTime endDate = startDate.AddDays(nbreJour);
                    QuaviZo.sources.TVTBooking book = new QuaviZo.sources.TVTBooking();
                    QuaviZo.sources.TVTBooking book1 = null;
                    dt = DateTime.Now;
                    book.startDate = startDate;
                    book.endDate = endDate;
                    // book1 always ends nbreJour1 days after midnight. It is created whenever
                    // nbreJour1 is non-zero, and its start and end are first copied from book
                    // before the end is widened.
                    if (nbreJour1 != 0)
                    {
                        book1 = new QuaviZo.sources.TVTBooking();
                        book1.startDate = book.startDate;
                        book1.endDate = book.endDate;

                        book1.endDate = book.startDate.AddDays(nbreJour1);
                    }
                    else
                        book1 = null;
                    QuaviZo.sources.TVTRoomInfo ri = r.copieRI(0);
                    ri.configId = r.id;
                    book.TELREVEXRoomInfos.Add(ri);
                    if (book1 != null)
                        book1.TELREVEXRoomInfos.Add(ri);


                    // Occurrences are expanded over the long window of nbreJour1 days.
                    IList<DDay.iCal.Occurrence> occurrences =
                   iCalendars.GetOccurrences(startDate, startDate.AddDays(nbreJour1));

                    // With no occurrence list, the empty bookings are still saved, so the room is
                    // stored with no events.
                    if (occurrences == null)
                    {
                        AjouteDebug("chercheEvenementsRoomICal: occurrence is null!");
                        gereSaveEvents(Be, r, book, book1, force, mode);
                        return;
                    }
                    AjouteDebug("chercheEvenementsRoomICal: occurrence count=" + occurrences.Count);
                    foreach (DDay.iCal.Occurrence occurrence2 in occurrences)
                    {
                        // Occurrences whose source is not a recurring component are skipped.
                        DDay.iCal.IRecurringComponent rc = occurrence2.Source as DDay.iCal.IRecurringComponent;
                        if (rc != null)
                        {
                            QuaviZo.sources.TVTRoomEvent ev = new QuaviZo.sources.TVTRoomEvent();
                            ev.name = rc.Summary;
                            // Trailing characters are trimmed one kind at a time in this order.
                            // For example, "Meeting \r\n" loses nothing to the space trim, then
                            // the "\n", then the "\r", and the space stays.
                            ev.name = ev.name.TrimEnd(' ');
                            ev.name = ev.name.TrimEnd('\n');
                            ev.name = ev.name.TrimEnd('\r');

                            // The Local values of the period are used for both the DateTime fields
                            // and their string forms.
                            ev.startTime = occurrence2.Period.StartTime.Local;
                            ev.endTime = occurrence2.Period.EndTime.Local;
                            ev.start_time = occurrence2.Period.StartTime.Local.ToString("yyyy-MM-dd HH:mm:ss", culture);
                            ev.end_time = occurrence2.Period.EndTime.Local.ToString("yyyy-MM-dd HH:mm:ss", culture);
                            // A description that is null or only a newline is left unset.
                            // Otherwise trailing newlines, carriage returns and spaces are trimmed
                            // in that order.
                            if ((rc.Description != null) && (rc.Description != "\n"))
                            {
                                string d = rc.Description.TrimEnd('\n');
                                ev.description = d.TrimEnd('\r');
                                ev.description = ev.description.TrimEnd(' ');
                            }
                            DDay.iCal.Event evt = rc as DDay.iCal.Event;
                            // Location, UID, attendees and organizer are read only when the
                            // component is an Event with a non-null Location. An event without a
                            // location therefore gets no idEvent, participants or author from this
                            // block.
                            if ((evt != null) && (evt.Location != null))
                            {
                                ev.location = evt.Location;
                                if ((evt.UID != null) && (evt.UID != ""))
                                {
                                    ev.idEvent = evt.UID;
                                }

                                if ((evt.Attendees != null) && (evt.Attendees.Count > 0))
                                {
                                    for (int i = 0; i < evt.Attendees.Count; i++)
                                    {
                                        // Attendees with an empty common name are skipped, and the
                                        // rest are joined with ", ", for example "Ann, Bob".
                                        if (evt.Attendees[i].CommonName != "")
                                        {
                                            if (ev.participants == "")
                                                ev.participants = evt.Attendees[i].CommonName;
                                            else
                                                ev.participants = ev.participants + ", " + evt.Attendees[i].CommonName;
                                        }

                                    }
                                }
                                if (evt.Organizer != null)
                                {
                                    ev.author = evt.Organizer.CommonName;
                                }
                            }
                            ev.room_name = r.name;
                            ev.signage_name = r.signageName;
                            if (ev.signage_name=="")
                                ev.signage_name=ev.room_name;
                            r.tvtr.Add(ev);
                            // An event is added to book only when it starts before the end of the
                            // short window, while book1 receives every occurrence in the long
                            // window.
                            if (ev.startTime < endDate)
                                book.TELREVEXRoomEvents.Add(ev);

                            if (book1 != null)
                                book1.TELREVEXRoomEvents.Add(ev);

                        }
                    }
                    gereSaveEvents(Be, r, book,book1, force, mode);
                }
                catch (Exception ex)
                {
                    // An error while building or saving the bookings is logged here, and the outer
                    // catch logs errors from loading the calendar.
                    AjouteDebug("chercheEvenementsRoomICal Error : " + ex.Message);
                }


            }
            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsRoomICal Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether room r's iCalendar events should be read again. Returns false when
        /// calendarName is "doNot". Otherwise returns true and sets r.change to 1 once at least one
        /// whole minute has passed since r.lastEWSDate; for example, a gap of 59 seconds returns
        /// false.
        /// </summary>
        public bool verifieNotificationsICal(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r)
        {
            int elapsedSecs = 1;
            DateTime dn = DateTime.Now;
            if (r.calendarName == "doNot")
                return false;
            if (dn.Subtract(r.lastEWSDate).TotalMinutes >= elapsedSecs)
            {
                AjouteDebug("verifieNotificationsICal for room " + r.name);
                r.change = 1;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Decodes the whole byte array as UTF-8.
        /// </summary>
        public string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters,0,characters.Length);
        }

        /// <summary>
        /// Serializes pObject with an XmlSerializer for its runtime type into indented UTF-8 XML
        /// held in memory, then decodes the bytes to a string. Any failure is logged and returns
        /// the empty string.
        /// </summary>
        public string SerializeObject(object pObject) // converti un objet en string
        {
            string SerializedString="";
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                // The bytes are taken from the writer's base stream, which is the same memory
                // stream passed to it.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                SerializedString = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {

                AjouteDebug("ERROR2:" + e.Message.ToString());
            }
            return SerializedString;
        }




        /// <summary>
        /// Posts a date range as JSON to Be.url, reads back a JSON array of requeaObject, wraps it
        /// in a headRequeaObject and writes it to misc\booking\Be.filename under TVToolsDir. An
        /// exception anywhere is logged, and nothing is written.
        /// </summary>
        public void chercheEvenementsRoomRequea(QuaviZo.sources.TVTBookingElt Be, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, bool force)
        {
            try
            {
                AjouteDebug("chercheEvenements Requea for config " + Be.filename);
                string url = Be.url;
                string user = Be.user;
                string pass;
                // A plain Be.password takes priority. Otherwise Be.cryptedPassword is decrypted,
                // and with neither set an empty password is sent.
                if (Be.password != "")
                {
                    pass = Be.password;
                }
                else
                {
                    if (Be.cryptedPassword != "")
                    {
                        pass = myTELREVEXHelper.Decrypt(Be.cryptedPassword);
                    }
                    else
                    {
                        pass = "";
                    }
                }

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                DateTime dt = DateTime.Now;
                // The range runs 8 days from today's midnight. The format string writes the local
                // clock time followed by a literal .000Z, for example 2000-01-05T00:00:00.000Z.
                DateTime dt1 = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                DateTime dt2 = dt1.AddDays(8);
                CultureInfo culture = new CultureInfo("fr-FR");
                var start = dt1.ToString("yyyy-MM-ddTHH:mm:ss.000Z", culture);
                var end = dt2.ToString("yyyy-MM-ddTHH:mm:ss.000Z", culture);
                string param = "{\"rqFromDate\": \"" + start + "\"," +
                                 "\"rqToDate\": \"" + end + "\"" +
                                    "}";
                AjouteDebug("posted datas= "+param);

                request.Method = "POST";
                request.ContentType = "application/json";
                request.Credentials = new NetworkCredential(user, pass);

                // The body must be fully written and the request stream closed before GetResponse
                // sends the request.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(param);
                    streamWriter.Flush();
                    streamWriter.Close();
                    
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();


                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {


                    var result = streamReader.ReadToEnd();
                    // An empty body is logged as "no response", and a body that deserializes to
                    // null is logged as "no event". In both cases the previous output file is left
                    // unchanged.
                    if ((result!=null)&&(result != ""))
                    {
                        List<requeaObject> requea = JsonConvert.DeserializeObject<List<requeaObject>>(result);
                        if (requea != null)
                        {
                            headRequeaObject headObject = new headRequeaObject();
                            headObject.items = requea;
                            string file1 = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\booking\\" + Be.filename;
                            // The target file path is passed to creeTousDirectory before
                            // headObject writes to it.
                            myTELREVEXHelper.creeTousDirectory(file1);

                            headObject.SerializeObject(headObject, file1);
                            AjouteDebug("fin de chercheEvenements Requea nombre d'events:" + requea.Count);
                        }
                        else
                        {
                            AjouteDebug("fin de chercheEvenements Requea no event!!");
                        }
                    }
                    else
                    {
                        AjouteDebug("fin de chercheEvenements Requea no response!");
                    }

                }


            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenements Requea Exception: " + e.Message);

            }
            AjouteDebug("");
        }

        /// <summary>
        /// Reads misc\rssDefinitionFile.xml and processes each element with type 0 that is a
        /// SharePoint feed. typeFlux 1 is downloaded with mode 0 and typeFlux 2 with mode 1, while
        /// other elements are ignored. A missing file, a null load result or an exception is
        /// logged, and nothing else happens.
        /// </summary>
        public void gereSharePoint()
        {
            try
            {
                string fileName = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\rssDefinitionFile.xml";
                if (File.Exists(fileName))
                {

                    QuaviZo.sources.TVTRSS telrevexRss = new QuaviZo.sources.TVTRSS();
                    telrevexRss = telrevexRss.load(fileName);
                    if (telrevexRss != null)
                    {
                        if (p.modeDebug)
                            AjouteDebug("gereSharePoint telrevexRss is not null, count=" + telrevexRss.elts.Count);
                        for (int i = 0; i < telrevexRss.elts.Count; i++)
                        {
                            if ((telrevexRss.elts[i].type == 0) && (telrevexRss.elts[i].typeFlux == 1))
                            {
                                gereSharePoint1(telrevexRss.elts[i], 0);
                            }
                            if ((telrevexRss.elts[i].type == 0) && (telrevexRss.elts[i].typeFlux == 2))
                            {
                                gereSharePoint1(telrevexRss.elts[i], 1);
                            }
                        }
                        if (p.modeDebug)
                            AjouteDebug("gereSharePoint fin");
                    }
                    else
                    {
                        if (p.modeDebug)
                            AjouteDebug("gereSharePoint telrevexRss is null!!!");
                    }
                }
                else
                {
                    if (p.modeDebug)
                        AjouteDebug("gereSharePoint " + fileName + " doesn't exist!");
                }
            }
            catch (Exception e)
            {
                if (e.Message!=null)
                    AjouteDebug("!!!!! gereSharePoint exception error:" + e.Message);

            }
        }

        /// <summary>
        /// Copies the password character by character into a SecureString, which the
        /// SharePointOnlineCredentials constructor requires, and pairs it with userName.
        /// </summary>
        public static Microsoft.SharePoint.Client.SharePointOnlineCredentials GetSPOCredentials(Uri webUri, string userName, string password)
        {

            var securePassword = new System.Security.SecureString();


            foreach (char c in password)
            {
                securePassword.AppendChar(c);
            }

            return new Microsoft.SharePoint.Client.SharePointOnlineCredentials(userName, securePassword);
        }

        /// <summary>
        /// Downloads sharePointFileUrl to destFile through the system proxy. The credentials depend
        /// on mode: 1 uses a network credential, 2 adds the forms-auth header to it, and any other
        /// value uses SharePoint Online credentials. Failures are only logged, so callers must
        /// check that destFile exists afterwards.
        /// </summary>
        public void downloadSharePointFile(string sharePointFileUrl, string userName, string password, string destFile,int mode)
        {
            try
            {
                Uri webUri = new Uri(sharePointFileUrl);

                using (System.Net.WebClient webClient = new WebClient())
                {
                    webClient.Proxy = WebRequest.GetSystemWebProxy();

                    // Credentials are set only when both user and password are non-empty.
                    // Otherwise the process's default credentials are used.
                    if ((userName != "") && (password != ""))
                    {
                        switch(mode)
                        {
                            case 1:
                                string domain = "";
                                int index = userName.IndexOf('\\');
                                if (index != -1)
                                {
                                    domain = userName.Substring(0, index);
                                    userName = userName.Substring(index + 1);
                                    AjouteDebug("downloadSharePointFile domain=" + domain + " user=" + userName);
                                }
                                if (p.modeDebug)
                                    AjouteDebug("downloadSharePointFile user&password defined for NTLM");
                                NetworkCredential myNetworkCredential;
                                if (domain=="")
                                    myNetworkCredential=new NetworkCredential(userName,password);
                                else
                                    myNetworkCredential = new NetworkCredential(userName, password, domain);
                                webClient.Credentials = myNetworkCredential;
                                break;
                            case 2:
                                string domain2 = "";
                                int index2 = userName.IndexOf('\\');
                                if (index2 != -1)
                                {
                                    domain2 = userName.Substring(0, index2);
                                    userName = userName.Substring(index2 + 1);
                                    AjouteDebug("downloadSharePointFile domain=" + domain2 + " user=" + userName);
                                }
                                if (p.modeDebug)
                                    AjouteDebug("downloadSharePointFile user&password defined for NTLM + Claim Auth");
                                 // This header is sent in mode 2 and in the default mode, but not
                                 // in mode 1.
                                 webClient.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                                NetworkCredential myNetworkCredential2;
                                if (domain2 == "")
                                    myNetworkCredential2 = new NetworkCredential(userName, password);
                                else
                                    myNetworkCredential2 = new NetworkCredential(userName, password, domain2);
                                webClient.Credentials = myNetworkCredential2;
                                break;
                            default:
                                if (p.modeDebug)
                                    AjouteDebug("downloadSharePointFile user&password defined for SPO");
                                webClient.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                                webClient.Credentials = GetSPOCredentials(webUri, userName, password);
                            break;

                        }
                    }
                    else
                    {
                        if (p.modeDebug)
                            AjouteDebug("no user password");
                        webClient.UseDefaultCredentials = true;
                    }
                        
                        
                    if (p.modeDebug)
                        AjouteDebug("downloadSharePointFile 2");

                    webClient.DownloadFile(sharePointFileUrl, destFile);
                    if (p.modeDebug)
                        AjouteDebug("downloadSharePointFile 3");
                }
            }
            catch (Exception e)
            {
                if (e.Message!=null)
                   AjouteDebug("downloadSharePointFile exception error:" + e.Message);
            }
        }

        /// <summary>
        /// Replaces spaces with underscores so that a field label can become an XML element name.
        /// For example, "Start Date" becomes "Start_Date".
        /// </summary>
        public string valideNom(string field)
        {
            
            return field.Replace(' ', '_');
        }

        /// <summary>
        /// Returns the highest number N among the dcfileN.* files in dir, or 0 when there are none.
        /// New downloads continue from this number. The name is taken without its extension and the
        /// first 6 characters "dcfile" are stripped; for example, dcfile12.pdf gives 12. A
        /// non-numeric remainder counts as 0, and a directory error is logged and returns 0.
        /// </summary>
        public int chercheMaxNumber(string dir)
        {
            int max = 0;
            try
            {
                string[] fileArray = Directory.GetFiles(dir, "dcfile*.*");
                foreach (string filepath in fileArray)
                {
                    string file1 = Path.GetFileNameWithoutExtension(filepath);
                    file1 = file1.Substring(6, file1.Length - 6);
                    int number = 0;
                    try
                    {
                        number = int.Parse(file1);
                    }
                    catch { }
                    if (number > max)
                        max = number;
                }

            }
            catch (Exception e)
            {
                if (e.Message!=null)
                   AjouteDebug("chercheMaxNumber exception error:" + e.Message);
            }
            return max;
        }

        /// <summary>
        /// Finds a cached copy of a URL. Each tmpfileN.txt holds the source URL of dcfileN, so a
        /// file whose whole text equals file gives N; for example, tmpfile5.txt gives 5. The method
        /// returns the name of the first dcfile5.* found, or "" when no tmpfile matches or no
        /// dcfile exists for that number. A directory or read error is not caught here.
        /// </summary>
        public string chercheDCFile(string dir,string file)
        {
            string[] fileArray = Directory.GetFiles(dir, "tmpfile*.txt");
            foreach (string filepath in fileArray)
            {
                StreamReader sr = new StreamReader(filepath);
                string text1 = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                // The comparison is exact and case-sensitive, so callers pass the URL after
                // replacing spaces with %20, the same form downloadDCFile stored.
                if (text1 == file)
                {
                    string file1 = Path.GetFileNameWithoutExtension(filepath);
                    file1 = file1.Substring(7, file1.Length - 7);
                    int number = 0;
                    try
                    {
                        number = int.Parse(file1);
                    }
                    catch { }
                    string[] file2 = Directory.GetFiles(dir, "dcfile" + number + ".*");
                    for (int i = 0; i < file2.Length; i++)
                    {
                        string f = file2[i];
                        file1= Path.GetFileName(f);
                        return file1;
                    }
                }
            }
            return "";
        }

        public string downloadDCFile(QuaviZo.sources.TVTRSSElt elt, string root,string content,int ID,int mode)
        {
            // The URL is recorded in tmpfileID.txt before the download. chercheDCFile later treats
            // that URL as already cached even if the download failed.
            string tmpFile = root + "\\tmpfile" + ID + ".txt";
            StreamWriter sw = File.CreateText(tmpFile);
            sw.Write(content);
            sw.Close();
            sw.Dispose();
            string ext = Path.GetExtension(content);
            string destFile = root + "\\dcfile" + ID + ext;
            if (p.modeDebug)
               AjouteDebug("downloadDCFile "+content+" to "+destFile);
            
            downloadSharePointFile(content, elt.user, elt.password, destFile,mode);
            // The returned value is the relative path misc/cache/RSS/<elt.name>/dcfileID<ext>,
            // prefixed with bufSX[10]. This value is what replaces the URL in the processed feed.
            return myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10] + "/misc/cache/RSS/" + elt.name + "/" + "dcfile" + ID + ext;
          }

        /// <summary>
        /// Keeps the raw feed in recordset.xml and writes a processed copy to recordset1.xml in
        /// misc\cache\RSS\&lt;elt.name&gt;. Processing removes link and guid, replaces enclosure
        /// URLs with cached document paths, and turns each "&lt;div&gt;&lt;b&gt;Label:&lt;/b&gt;
        /// value&lt;/div&gt;" in the description into an element named after the label. An
        /// unchanged feed returns early and leaves recordset1.xml as it was.
        /// </summary>
        public void gereSharePoint1(QuaviZo.sources.TVTRSSElt elt,int mode)
        {
            string SaveDir = myTELREVEXHelper.TELREVEX.TVToolsDir + "\\misc\\cache\\RSS\\" + elt.name;
            string file = SaveDir + "\\recordset.xml";
            string file1 = SaveDir + "\\recordset1.xml";
            myTELREVEXHelper.creeTousDirectory(file);
            // ID starts at the highest existing dcfile number, and each new download
            // pre-increments it. With dcfile1 to dcfile3 on disk, the next document is saved as
            // dcfile4.
            int ID=chercheMaxNumber(SaveDir);
            if (p.modeDebug)
                AjouteDebug("gereSharePoint1 dest= " + file + " source= " + elt.url + " user= " + elt.user);
            // When a previous feed exists, the new one is downloaded to recordset_temp.xml and
            // compared first. If that download fails, no temp file exists, and the old
            // recordset.xml is processed again below.
            if (File.Exists(file))
            {
                string file2 = SaveDir + "\\recordset_temp.xml";
                downloadSharePointFile(elt.url, elt.user, elt.password, file2, mode);


                if (p.modeDebug)
                    AjouteDebug("après download");
                if (File.Exists(file2))
                {
                    StreamReader sr = new StreamReader(file2);
                    string text1 = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    sr = new StreamReader(file);
                    string text2 = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();

                    // Both texts are compared only from their first "<item>" onward, so
                    // differences in the channel header before it do not count as a change. A text
                    // without items is compared whole.
                    int index = text2.IndexOf("<item>");
                    if (index != -1)
                    {
                        text2 = text2.Substring(index);
                    }
                    index = text1.IndexOf("<item>");
                    if (index != -1)
                    {
                        text1 = text1.Substring(index);
                    }

                    if (text1 != text2)
                    {
                        if (p.modeDebug)
                            AjouteDebug("new document");
                        File.Delete(file);
                        File.Move(file2, file);

                    }
                    else
                    {
                        if (p.modeDebug)
                            AjouteDebug("same document");
                        return;
                    }
                }

            }
            else
            {
                downloadSharePointFile(elt.url, elt.user, elt.password, file,mode);
            }


            // The file can still be missing if the first download failed, in which case only the
            // message below is logged.
            if (File.Exists(file))
            {
                try
                {
                    XmlDocument sharepointDoc = new XmlDocument();
                    sharepointDoc.Load(file);
                    XmlNodeList channelNodes =
                        sharepointDoc.DocumentElement.SelectNodes("/rss/channel/item");
                    string text = "";
                    foreach (XmlNode node in channelNodes)
                    {
                        XmlNode childNode;
                        // link and guid are removed in one try block. If link is missing,
                        // RemoveChild throws and guid is also left in place.
                        try
                        {
                            childNode = node.SelectSingleNode("link");
                            node.RemoveChild(childNode);
                            childNode = node.SelectSingleNode("guid");
                            node.RemoveChild(childNode);

                        }
                        catch { }


                        try
                        {
                            childNode = node.SelectSingleNode("enclosure");
                            if (childNode != null)
                            {
                                if (childNode.Attributes["url"] != null)
                                {
                                    string content = childNode.Attributes["url"].Value;
                                    // Only enclosure URLs that start with "http" are cached and
                                    // replaced by a local path. Other URLs, or an enclosure
                                    // without a url attribute, are simply removed.
                                    if (content.StartsWith("http"))
                                    {
                                        content = content.Replace(" ", "%20");
                                        // Spaces become %20 before the cache lookup, matching the
                                        // form stored in tmpfile. A URL seen before reuses its
                                        // dcfile, and only a new one is downloaded under the next
                                        // ID.
                                        string dcFile = chercheDCFile(SaveDir, content);
                                        if (dcFile=="")
                                        {
                                            if (p.modeDebug)
                                                AjouteDebug("downloading " + content);
                                            content = downloadDCFile(elt, SaveDir, content, ++ID,mode);
                                        }
                                        else
                                        {
                                            if(p.modeDebug)
                                               AjouteDebug("allready downloaded " + dcFile+" from "+ content);
                                            content = myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10] + "/misc/cache/RSS/" + elt.name + "/" + dcFile;
                                        }
                                        // The attribute-based enclosure is replaced by an element
                                        // whose text is the local path.
                                        node.RemoveChild(childNode);
                                        XmlElement xmlElt = sharepointDoc.CreateElement("enclosure");
                                        xmlElt.InnerText = content;
                                        node.AppendChild(xmlElt);

                                    }
                                    else
                                    {
                                        node.RemoveChild(childNode);
                                    }
                                }
                                else
                                {
                                    node.RemoveChild(childNode);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (e.Message!=null)
                              AjouteDebug("enclosure exception error:" + e.Message);
                        }
                        // Every item must have a description. A missing one makes InnerText throw
                        // into the outer catch, which stops the loop, and recordset1.xml is then
                        // not saved.
                        childNode = node.SelectSingleNode("description");
                        text = childNode.InnerText;
                        string s1 = "<div><b>";
                        if (text.Contains(s1))
                        {
                            // Each pass consumes one field. For example, "<div><b>Author:</b>
                            // Ann</div>" skips the 8 characters of "<div><b>", takes "Author"
                            // before ":</b> ", skips its 6 characters, and takes "Ann" before
                            // "</div>". A missing marker ends the parsing of this item.
                            while (text.Contains(s1))
                            {
                                int index = text.IndexOf(s1);
                                if (index == -1)
                                    break;
                                text = text.Substring(index + 8);
                                s1 = ":</b> ";
                                index = text.IndexOf(s1);
                                if (index == -1)
                                    break;
                                string name = text.Substring(0, index);
                                text = text.Substring(index + 6);
                                s1 = "</div>";
                                index = text.IndexOf(s1);
                                if (index == -1)
                                    break;
                                string value = text.Substring(0, index);
                                s1 = "<a href=";
                                if (value.Contains(s1))
                                {
                                    index = value.IndexOf(s1);
                                    value = value.Substring(index);
                                    index = value.IndexOf(">");
                                    if (index == -1)
                                        break;
                                    value = value.Substring(index + 1);
                                    s1 = "</a>";
                                    index = value.IndexOf(s1);
                                    if (index == -1)
                                        break;
                                    value = value.Substring(0, index);

                                }
                                // When the value held no link, index still points at "</div>", so
                                // skipping its 6 characters moves text past this field.
                                text = text.Substring(index + 6);
                                name = valideNom(name);
                                // A value that is an http or https URL is cached like an enclosure
                                // and replaced with its local path.
                                if ((value.StartsWith("http://")) || (value.StartsWith("https://")))
                                {
                                    value = value.Replace(" ", "%20");
                                    string dcFile = chercheDCFile(SaveDir, value);
                                    if (dcFile == "")
                                    {
                                        if (p.modeDebug)
                                            AjouteDebug("downloading " + value);
                                        value = downloadDCFile(elt, SaveDir, value, ++ID,mode);
                                    }
                                    else
                                    {
                                        if (p.modeDebug)
                                            AjouteDebug("allready downloaded " + dcFile + " from " + value);
                                        value = myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10] + "/misc/cache/RSS/" + elt.name + "/" + dcFile;

                                    }
                                }
                                XmlElement xmlElt = sharepointDoc.CreateElement(name);
                                xmlElt.InnerText = value;
                                node.AppendChild(xmlElt);
                                // The marker is reset so that the while condition looks for the
                                // next field.
                                s1 = "<div><b>";
                            }
                        }
                        // The description is removed once its fields have been copied into child
                        // elements, whether or not any field was found.
                        node.RemoveChild(childNode);
                    }
                    // Only the processed copy is saved. recordset.xml keeps the raw feed for the
                    // next comparison.
                    sharepointDoc.Save(file1);

                }
                catch (Exception e )
                {
                    if (e.Message!=null)
                        AjouteDebug("gereSharePoint1 exception error:" + e.Message);
                }
            }
            else
            {
                AjouteDebug("!!! gereSharePoint doesn't file exists");
            }
            if (p.modeDebug)
                AjouteDebug("gereSharePoint1 fin");
        }



    }
}
