/*
 * Fetches room bookings from a GRR database over ODBC, from iCalendar feeds and from a Requea HTTP
 * service, and downloads SharePoint files into a local cache. The GRR and iCalendar paths follow
 * the same steps: clamp the day ranges, read events, map them to TVTRoomEvent, split them into a
 * short booking and an optional long booking, and pass both to gereSaveEvents. The Requea path
 * writes the fetched list to an XML file under the tools directory and does not call
 * gereSaveEvents. gereSharePoint reads an RSS definition file and sends each SharePoint entry to
 * gereSharePoint1. The cache helpers pair each downloaded dcfileN with a tmpfileN.txt that holds
 * its source URL, so a URL can later be mapped back to its cached file. A recursive directory date
 * update and a Google Drive watch subscription complete the file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DDay.iCal;
using Google.Apis.Drive.v2;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{

    internal partial class bookingSystem
    {
        /// <summary>
        /// Sets lastModified on a directory media item, then repeats for the item whose id is
        /// stored in its level field, climbing until level is 0. For example, directory 42 with
        /// level 7 and directory 7 with level 0 gives two updates, 42 then 7. Any exception stops
        /// the climb and is logged.
        /// </summary>
        private void updateLastModifiedDateForDirectory(helper myTVTHelper, int dirID, DateTime newDate)
        {
            try
            {
                AjouteDebug("updateLastModifiedDateForDirectory dirID=" + dirID.ToString());
                MediaItems newParent = myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(myTVTHelper.TVT.myCompanyID, dirID);
                // A missing item, or one whose dirType or type is not 1, ends the climb without
                // touching it or any item above it.
                if (newParent == null || newParent.dirType != 1 || newParent.type != 1)
                {
                    AjouteDebug("updateLastModifiedDateForDirectory mi=null or dirtype!=1 !");
                    return;
                }

                newParent.lastModified = newDate;
                myTVTHelper.TVT.tvtEVW.updateModifsMediaItems(newParent, dirID);

                // level is passed on as the next dirID, so it acts as the parent id, and 0 marks
                // the top.
                if (newParent.level != 0)
                {
                    updateLastModifiedDateForDirectory(myTVTHelper, newParent.level, newDate);
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("createMediaItemAndBuildThumbnail Exception error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Registers a web_hook watch channel on the given Drive file or folder so that
        /// notifications go to the site's callback page. Any failure is logged, and the returned
        /// channel is not kept.
        /// </summary>
        private void SubscribeDrive(DriveService service, string directoryId)
        {
            var parms = new Dictionary<string, string>();

            Google.Apis.Drive.v2.Data.Channel channel = new Google.Apis.Drive.v2.Data.Channel();

            // Each call uses a new GUID, so each subscription is a separate channel.
            channel.Id = System.Guid.NewGuid().ToString();
            channel.Type = "web_hook";
            channel.Params__ = parms;
            // The configured base address is lowercased and cut at its last slash, which drops the
            // final segment. A value ending in /app/page.aspx keeps everything up to /app, and
            // /TVTSite/default.aspx is then appended.
            string notificationCallbackUrl = myTVTHelper.TVT.tvt.tvto.bufSX[10].ToLower();
            int i = notificationCallbackUrl.LastIndexOf('/');
            if (i != -1)
            {
                notificationCallbackUrl = notificationCallbackUrl.Substring(0, i);
            }

            channel.Address = notificationCallbackUrl + "/TVTSite/default.aspx";

            AjouteDebugGoogleSync("google subscribe url: " + channel.Address + " for directoryId=" + directoryId);
            try
            {

                var result = service.Files.Watch(channel, directoryId).Execute();
            }
            catch (System.Exception ex)
            {
                AjouteDebugGoogleSync("google subscribe Exception: " + ex.Message);

            }
        }

        /// <summary>
        /// Reads every GRR entry in the date window through ODBC, keeps the ones whose room name
        /// matches r.name, and saves them as a short booking of nbreJours days and, when
        /// Be.nbreJours1 is set, a long booking. An empty Be.url stops the method before any
        /// connection is opened.
        /// </summary>
        public void chercheEvenementsRoomGRR(TVTBookingElt Be, Batiment bat, Room r, bool force, int mode)
        {
            try
            {
                if (Be.url == "")
                {
                    AjouteDebug("chercheEvenementsGRR error: no connexion string!");
                    return;
                }

                // Clamps the ranges. nbreJours is at least 2, and nbreJours1 is at least
                // nbreJours. With nbreJours 0 and nbreJours1 5 the result is 2 and 5. With
                // nbreJours 7 and nbreJours1 3 both become 7.
                int nbreJours = Be.nbreJours;
                if (nbreJours < 2)
                    nbreJours = 2;
                int nbreJours1 = nbreJours;
                if (Be.nbreJours1 != 0 && Be.nbreJours1 > nbreJours)
                    nbreJours1 = Be.nbreJours1;

                // The room's event list is replaced with an empty list before the fetch.
                r.tvtr = new List<TVTRoomEvent>();

                CultureInfo ic = new CultureInfo("fr-FR");
                if (p.modeDebug) AjouteDebug("chercheEvenementsGRR");
                List<grrEvent> grre = new List<grrEvent>();

                OdbcConnection cnn = new OdbcConnection(Be.url);
                if (cnn.State != ConnectionState.Open)
                    cnn.Open();

                OdbcCommand command = cnn.CreateCommand();

                DateTime dt = DateTime.Now;

                // Truncates the current time to local midnight, which is where both the query and
                // the bookings start.
                dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                // Events that start at or after this instant go only into the long booking, not
                // the short one.
                DateTime endTime = dt.AddDays(nbreJours);
                string start_date = dt.ToString("yyyy-MM-dd HH:mm:ss", ic);

                // The query end is midnight plus nbreJours1 days plus 6 hours. With nbreJours1 =
                // 5, the query covers midnight today to 06:00 five days later.
                dt = dt.AddDays(nbreJours1);
                dt = dt.AddHours(6);
                string end_date = dt.ToString("yyyy-MM-dd HH:mm:ss", ic);
                // Joins entries to their room, area and type. Only entries that lie entirely
                // inside the window are returned, because the start must be on or after the window
                // start and the end on or before the window end. FROM_UNIXTIME turns the stored
                // epoch seconds into datetime text, which is parsed below. DISTINCT collapses rows
                // duplicated by the grr_type_area join.
                command.CommandText =
                    "SELECT DISTINCT " +
                    "e.id, " +
                    "FROM_UNIXTIME(e.start_time) as start_time, " +
                    "FROM_UNIXTIME(e.end_time) as end_time, " +
                    "e.name, " +
                    "e.description, " +
                    "e.type, " +
                    "e.create_by, " +
                    "e.timestamp, " +
                    "a.area_name, " +
                    "r.room_name " +
                    "FROM grr_entry e, grr_area a, grr_room r, grr_type_area t " +
                    "WHERE e.room_id = r.id AND r.area_id = a.id AND  t.type_letter = e.type " +
                    "AND e.start_time >= UNIX_TIMESTAMP('" + start_date + "') AND e.end_time <= UNIX_TIMESTAMP('" + end_date + "');";
                AjouteDebug("command:" + command.CommandText);

                // The reads below use column positions 0 to 9, so they must follow the order of
                // the SELECT list.
                OdbcDataReader reader = command.ExecuteReader();
                int fields = reader.FieldCount;
                if (p.modeDebug)
                {
                    AjouteDebug("fields number=" + fields.ToString());
                    for (int i = 0; i < fields; i++)
                    {
                        string nm = reader.GetName(i);
                        AjouteDebug("field[" + i.ToString() + "]=" + nm);
                    }
                }

                int number = 0;
                while (reader.Read())
                {
                    // Each row has its own try block, so a row that fails to parse is logged and
                    // skipped while the others continue.
                    try
                    {
                        grrEvent newEvent = new grrEvent();
                        try
                        {
                            // If the id does not parse, it keeps its initial value and the row is
                            // still kept.
                            newEvent.id = int.Parse(reader.GetString(0));
                        }
                        catch { }


                        // The text is parsed with the same pattern that the window bounds were
                        // formatted with, using fr-FR.
                        DateTime utc = DateTime.ParseExact(reader.GetString(1), "yyyy-MM-dd HH:mm:ss", ic);
                        AjouteDebug("dt1=" + utc.ToString("yyyy-MM-dd HH:mm"));
                        // The database value is marked UTC and then converted to local time,
                        // which follows daylight saving time.
                        newEvent.startTime = new DateTime(utc.Ticks, DateTimeKind.Utc);
                        newEvent.startTime = newEvent.startTime.ToLocalTime();
                        AjouteDebug("g.startTime=" + newEvent.startTime.ToString("yyyy-MM-dd HH:mm"));

                        utc = DateTime.ParseExact(reader.GetString(2), "yyyy-MM-dd HH:mm:ss", ic);
                        newEvent.endTime = new DateTime(utc.Ticks, DateTimeKind.Utc);
                        newEvent.endTime = newEvent.endTime.ToLocalTime();

                        newEvent.name = reader.GetString(3);
                        newEvent.description = reader.GetString(4);
                        newEvent.type = reader.GetString(5);
                        newEvent.create_by = reader.GetString(6);

                        // The timestamp is stored as read, without the UTC-to-local conversion
                        // used for the start and end. If it does not match the pattern, the whole
                        // row is dropped.
                        newEvent.timestamp = DateTime.ParseExact(reader.GetString(7), "yyyy-MM-dd HH:mm:ss", ic);
                        newEvent.area_name = reader.GetString(8);
                        newEvent.room_name = reader.GetString(9);

                        // Events from every room are collected here, and the room filter is
                        // applied later.
                        grre.Add(newEvent);

                        if (p.modeDebug)
                        {
                            // The counter only advances in debug mode, so it numbers log lines and
                            // is not a total. grre.Count gives the total.
                            number++;

                            string st = "number= " + number.ToString() + " from " + newEvent.startTime.ToString("yyyy-MM-dd HH:mm") +
                                " to " + newEvent.endTime.ToString("HH:mm") + " name=" + newEvent.name + " room=" + newEvent.room_name;
                            AjouteDebug(st);
                        }


                    }
                    catch (Exception ex1)
                    {
                        AjouteDebug("Enreg error=" + ex1.Message);
                    }

                }
                reader.Close();
                reader.Dispose();
                cnn.Close();

                AjouteDebug("nombre d'événements: " + grre.Count.ToString());

                // The booking window is computed again from the current time, with the same 2-day
                // minimum. The long booking exists only when Be.nbreJours1 is non-zero.
                TVTBooking tvtb = new TVTBooking();
                TVTBooking tvtb1 = null;

                dt = DateTime.Now;

                tvtb.startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                int n = Be.nbreJours;
                if (n < 2)
                    n = 2;
                tvtb.endDate = tvtb.startDate.AddDays(n);
                // The long booking ends at the larger of the two ranges. With nbreJours 3 and
                // nbreJours1 10 it ends on day 10. With nbreJours1 2 it ends on day 3, like the
                // short booking.
                if (Be.nbreJours1 != 0)
                {
                    tvtb1 = new TVTBooking();
                    tvtb1.startDate = tvtb.startDate;
                    tvtb1.endDate = tvtb.endDate;
                    if (Be.nbreJours1 != 0 && Be.nbreJours1 > n)
                        tvtb1.endDate = tvtb.startDate.AddDays(Be.nbreJours1);
                }
                else
                    tvtb1 = null;

                // Both bookings hold the same TVTRoomInfo instance, so a change to it shows in
                // both.
                TVTRoomInfo tvtr0 = r.copieRI(0);
                tvtr0.configId = r.id;
                tvtb.TVTRoomInfos.Add(tvtr0);
                if (tvtb1 != null)
                    tvtb1.TVTRoomInfos.Add(tvtr0);

                if (grre != null && grre.Count > 0)
                {
                    for (int i1 = 0; i1 < grre.Count; i1++)
                    {
                        // The query returns every room, so events are kept only when their room
                        // name equals r.name, ignoring case.
                        if (string.Compare(grre[i1].room_name, r.name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            TVTRoomEvent re = new TVTRoomEvent();
                            re.author = grre[i1].create_by;
                            re.description = grre[i1].description;
                            // The text fields are formatted without the fr-FR culture, while the
                            // DateTime fields keep the local times as values.
                            re.end_time = grre[i1].endTime.ToString("yyyy-MM-dd HH:mm:ss");
                            re.start_time = grre[i1].startTime.ToString("yyyy-MM-dd HH:mm:ss");
                            re.startTime = grre[i1].startTime;
                            re.endTime = grre[i1].endTime;
                            re.idEvent = grre[i1].id.ToString();
                            re.location = grre[i1].area_name;
                            re.name = grre[i1].name;
                            re.room_name = grre[i1].room_name;
                            re.categories = grre[i1].type;
                            // The same TVTRoomEvent instance goes into both lists. The short
                            // booking gets it only if it starts before endTime, and the long
                            // booking always gets it.
                            if (grre[i1].startTime < endTime)
                                tvtb.TVTRoomEvents.Add(re);
                            if (tvtb1 != null)
                                tvtb1.TVTRoomEvents.Add(re);

                        }
                    }
                }


                // tvtb1 may be null here, and gereSaveEvents receives it as it is.
                gereSaveEvents(Be, r, tvtb, tvtb1, force, mode);

                // The raw events for every room are dumped after saving, and only in debug mode.
                if (p.modeDebug)
                    afficheGRREvents(grre);

            }

            catch (Exception ex)
            {
                // A connection, query or mapping failure ends up here, and gereSaveEvents is then
                // not called for this run.
                AjouteDebug("Database error=" + ex.Message);

            }
        }


        /// <summary>
        /// Logs each GRR event field by field, numbered from 1 to the count, with dates formatted
        /// in fr-FR. A null or empty list logs a single line.
        /// </summary>
        public void afficheGRREvents(List<grrEvent> grrl)
        {
            if (grrl == null || grrl.Count == 0)
            {
                AjouteDebug("no grr event");
                return;
            }
            CultureInfo ic = new CultureInfo("fr-FR");
            AjouteDebug("grr events");
            for (int i = 0; i < grrl.Count; i++)
            {
                int n = i + 1;
                AjouteDebug("Enreg " + n.ToString() + "/" + grrl.Count.ToString());
                AjouteDebug("area_name=" + grrl[i].area_name);
                AjouteDebug("room_name=" + grrl[i].room_name);
                AjouteDebug("ID=" + grrl[i].id.ToString());
                AjouteDebug("startTime=" + grrl[i].startTime.ToString("yyyy-MM-dd HH:mm:ss", ic));
                AjouteDebug("endTime=" + grrl[i].endTime.ToString("yyyy-MM-dd HH:mm:ss", ic));
                AjouteDebug("timestamp=" + grrl[i].timestamp.ToString("yyyy-MM-dd HH:mm:ss", ic));
                AjouteDebug("name=" + grrl[i].name);
                AjouteDebug("description=" + grrl[i].description);
                AjouteDebug("type=" + grrl[i].type);
                AjouteDebug("create_by=" + grrl[i].create_by);

            }
        }


        //
        // Utilisation de iCals via la ical nuget library
        //


        public void chercheEvenementsRoomICal(TVTBookingElt Be, Batiment bat, Room r, bool force, int mode)
        {
            // Loads an iCalendar feed for the room, expands its occurrences over the long range,
            // and saves a short booking and a long booking through gereSaveEvents.
            try
            {
                // Room-level credentials take precedence over the configuration's credentials. The
                // password is decrypted whichever source it comes from.
                string user = "";
                string password = "";
                if (r.password != "")
                    password = myTVTHelper.Decrypt(r.password);
                else
                    password = myTVTHelper.Decrypt(Be.password);

                if (r.user != "")
                    user = r.user;
                else
                    user = Be.user;

                // A non-empty room calendarId replaces the configuration URL. If both are empty,
                // the method stops.
                string url = Be.url;
                if (r.calendarId != "")
                    url = r.calendarId;
                if (url == "")
                {
                    AjouteDebug("chercheEvenementsICal error: no connexion string!");
                    return;
                }
                // Same clamping as the database path: nbreJours is at least 2 and nbreJours1 is at
                // least nbreJours.
                int nbreJours = Be.nbreJours;
                if (nbreJours < 2)
                    nbreJours = 2;
                int nbreJours1 = nbreJours;
                if (Be.nbreJours1 != 0 && Be.nbreJours1 > nbreJours)
                    nbreJours1 = Be.nbreJours1;
                CultureInfo ic = new CultureInfo("fr-FR");

                if (p.modeDebug) AjouteDebug("chercheEvenementsICal for " + r.name);


                // DDay.iCal downloads and parses the calendars at the URL, using the user and
                // password resolved above.
                IICalendarCollection calendars = iCalendar.LoadFromUri(new Uri(url), user, password);
                if (calendars == null)
                {
                    AjouteDebug("chercheEvenementsRoomICal: calendar is null!");
                    return;
                }

                try
                {
                    // Local midnight today is the start of both bookings and of the occurrence
                    // range.
                    DateTime n = DateTime.Now;

                    DateTime startDate1 = new DateTime(n.Year, n.Month, n.Day, 0, 0, 0);
                    // The short booking spans nbreJours days and occurrences are fetched over
                    // the long range of nbreJours1 days.
                    DateTime endTime1 = startDate1.AddDays(nbreJours);

                    TVTBooking tvtb = new TVTBooking();
                    TVTBooking tvtb1 = null;
                    n = DateTime.Now;

                    tvtb.startDate = startDate1;
                    tvtb.endDate = endTime1;
                    
                    // nbreJours1 is at least 2 here, so the long booking is always built. The
                    // database path builds it only when Be.nbreJours1 is set.
                    if (nbreJours1 != 0)
                    {
                        tvtb1 = new TVTBooking();
                        tvtb1.startDate = tvtb.startDate;
                        tvtb1.endDate = tvtb.endDate;
                        // The long booking end uses the computed long range, which is at least
                        // the short range.
                        tvtb1.endDate = tvtb.startDate.AddDays(nbreJours1);
                    }
                    else
                        tvtb1 = null;
                    TVTRoomInfo tvtr0 = r.copieRI(0);
                    tvtr0.configId = r.id;
                    tvtb.TVTRoomInfos.Add(tvtr0);
                    if (tvtb1 != null)
                        tvtb1.TVTRoomInfos.Add(tvtr0);
                    // Recurring events are expanded into one occurrence per instance from midnight
                    // to nbreJours1 days later. Unlike the database query, no 6 extra hours are
                    // added.
                    IList<Occurrence> occurrences = calendars.GetOccurrences(startDate1, startDate1.AddDays(nbreJours1));
                    if (occurrences == null)
                    {
                        AjouteDebug("chercheEvenementsRoomICal: occurrence is null!");
                        return;
                    }
                    AjouteDebug("chercheEvenementsRoomICal: occurrence count=" + occurrences.Count.ToString());
                    foreach (var occurrence in occurrences)
                    {
                        // Only occurrences whose source is a recurring component are mapped. Any
                        // other source is skipped.
                        IRecurringComponent c = occurrence.Source as IRecurringComponent;
                        if (c != null)
                        {
                            TVTRoomEvent newEvent = new TVTRoomEvent();
                            newEvent.name = c.Summary;
                            // Each TrimEnd strips only its own character, in the order space,
                            // newline, carriage return. So "Meeting \r\n" becomes "Meeting ", and
                            // the trailing space stays.
                            newEvent.name = newEvent.name.TrimEnd(' ');
                            newEvent.name = newEvent.name.TrimEnd('\n');
                            newEvent.name = newEvent.name.TrimEnd('\r');
                            // Times are taken in local time, like the database path.
                            newEvent.startTime = occurrence.Period.StartTime.Local;
                            newEvent.endTime = occurrence.Period.EndTime.Local;
                            newEvent.start_time = occurrence.Period.StartTime.Local.ToString("yyyy-MM-dd HH:mm:ss", ic);
                            newEvent.end_time = occurrence.Period.EndTime.Local.ToString("yyyy-MM-dd HH:mm:ss", ic);

                            // A description that is null or exactly one newline is skipped.
                            // Otherwise newline, carriage return and space are trimmed in that
                            // order, so "Notes\r\n" becomes "Notes".
                            if (c.Description != null && c.Description != "\n")
                            {
                                string s = c.Description.TrimEnd('\n');
                                newEvent.description = s.TrimEnd('\r');
                                newEvent.description = newEvent.description.TrimEnd(' ');
                            }
                            // The UID, attendees and organizer are read only for an Event that has
                            // a Location. An event without a location gets none of them.
                            var eventCalendar = c as Event;
                            if (eventCalendar != null && eventCalendar.Location != null)
                            {
                                newEvent.location = eventCalendar.Location;

                                if (eventCalendar.UID != null && eventCalendar.UID != "")
                                {
                                    newEvent.idEvent = eventCalendar.UID;
                                }

                                if (eventCalendar.Attendees != null && eventCalendar.Attendees.Count > 0)
                                {

                                    // Non-empty attendee names are joined with ", ". Names A, an
                                    // empty name, then B give "A, B".
                                    for (int j = 0; j < eventCalendar.Attendees.Count; j++)
                                    {
                                        if (eventCalendar.Attendees[j].CommonName != "")
                                        {
                                            if (newEvent.participants == "")
                                                newEvent.participants = eventCalendar.Attendees[j].CommonName;
                                            else
                                                newEvent.participants += ", " + eventCalendar.Attendees[j].CommonName;
                                        }
                                    }
                                }
                                if (eventCalendar.Organizer != null)
                                {
                                    newEvent.author = eventCalendar.Organizer.CommonName;
                                }
                            }

                            // The room name comes from the room, because each feed is tied to one
                            // room.
                            newEvent.room_name = r.name;

                            // Same split as the database path: the short booking takes only events
                            // that start before endTime1, and the long booking takes them all.
                            if (newEvent.startTime < endTime1)
                                tvtb.TVTRoomEvents.Add(newEvent);
                            if (tvtb1 != null)
                                tvtb1.TVTRoomEvents.Add(newEvent);
                        }
                    }
                    gereSaveEvents(Be, r, tvtb, tvtb1, force, mode);
                }

                catch (Exception ex)
                {
                    // This inner catch covers building and saving the bookings. The outer one
                    // covers resolving credentials and loading the feed.
                    AjouteDebug("chercheEvenementsRoomICal Error : " + ex.Message);
                }
            }

            catch (Exception ex)
            {
                AjouteDebug("chercheEvenementsRoomICal Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true and sets r.change to 1 once at least one minute has passed since
        /// r.lastEWSDate. nbreJours is used here as a count of minutes. A calendarName of "doNot"
        /// always returns false. lastEWSDate is not updated here, so after the minute every call
        /// returns true until that date changes.
        /// </summary>
        public bool verifieNotificationsICal(TVTBookingElt t, Batiment bat, Room r)
        {
            int nbreJours = 1;
            DateTime curD = System.DateTime.Now;
            if (r.calendarName == "doNot")
                return false;
            if (curD.Subtract(r.lastEWSDate).TotalMinutes >= nbreJours)
            {
                AjouteDebug("verifieNotificationsICal for room " + r.name);
                r.change = 1;

                return true;

            }
            return false;

        }



        /// <summary>
        /// Decodes the whole array as UTF-8.
        /// </summary>
        public string UTF8ByteArrayToString(Byte[] characters)
        {

            var encoding = new UTF8Encoding();
            string constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }
        /// <summary>
        /// Serializes any object to indented UTF-8 XML in memory and returns it as a string. Any
        /// error is logged and an empty string is returned.
        /// </summary>
        public string SerializeObject(Object pObject)
        {
            string XmlizedString = "";
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                // BaseStream is the stream passed to the writer, so this yields the serialized
                // bytes.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                AjouteDebug("ERROR2:" + e.Message.ToString());
            }

            return XmlizedString;
        }


        //
        // Utilisation de requea
        //

        public void chercheEvenementsRoomRequea(TVTBookingElt Be, Batiment bat, Room r, bool force)
        {
            // Posts a date range to the Requea endpoint, reads back a JSON list of requeaObject,
            // and writes it as XML to the configured booking file. The room and the day ranges are
            // not used, and nothing goes through gereSaveEvents.
            try
            {
                AjouteDebug("chercheEvenements Requea for config " + Be.filename);

                string url = Be.url;
                string user = Be.user;
                string password;

                // A plain password takes precedence over the encrypted one. If both are empty, an
                // empty password is sent.
                if (Be.password != "")
                    password = Be.password;
                else if (Be.cryptedPassword != "")
                    password = myTVTHelper.Decrypt(Be.cryptedPassword);
                else
                    password = "";

                var httpWebRequest = (HttpWebRequest)
                    WebRequest.Create(url);

                // recherche des events entre aujourd'hui et +8 jours
                DateTime t1 = System.DateTime.Now;
                // The window is always 8 days from local midnight, regardless of the nbreJours
                // settings.
                DateTime dtt1 = new DateTime(t1.Year, t1.Month, t1.Day, 0, 0, 0);
                DateTime dtt2 = dtt1.AddDays(8);
                CultureInfo ic = new CultureInfo("fr-FR");
                // T, .000 and Z are copied literally, so midnight prints as
                // yyyy-MM-ddT00:00:00.000Z, with the local midnight written as if it were UTC.
                string start_date = dtt1.ToString("yyyy-MM-ddTHH:mm:ss.000Z",ic);
                string end_date = dtt2.ToString("yyyy-MM-ddTHH:mm:ss.000Z",ic);

                // The JSON is built by hand.
                string json =
                    "{\"rqFromDate\": \"" + start_date +
                    "\",\"rqToDate\": \"" + end_date + "\"}";
                AjouteDebug("posted datas= " + json);




                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json";
                // The credentials are attached to the request, and the writer below sends the JSON
                // body before the response is read.
                httpWebRequest.Credentials = new NetworkCredential(user, password);
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // An error status throws a WebException, which the outer catch logs.
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();

                    if (result != null && result != "")
                    {
                        // The body is expected to be a JSON array. A body that deserializes to
                        // null logs "no event" and writes no file.
                        List<requeaObject> requeaL = Newtonsoft.Json.JsonConvert.DeserializeObject<List<requeaObject>>(result);
                        
                        if (requeaL != null)
                        {
                                        
                            headRequeaObject h = new headRequeaObject();
                            h.items = requeaL;

                            // The output path is the tools directory, then misc\booking, then the
                            // configuration's filename. creeTousDirectory is called with it before
                            // the file is written.
                            string filename = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + Be.filename;
                            myTVTHelper.creeTousDirectory(filename);
                             h.SerializeObject(h, filename);

                            AjouteDebug("fin de chercheEvenements Requea nombre d'events:" + requeaL.Count.ToString());
                            

                        }
                        else
                        {

                            AjouteDebug("fin de chercheEvenements Requea no event!!");
                        }

                    }
                    else
                        AjouteDebug("fin de chercheEvenements Requea no response!");
                }
            }




            catch (Exception ex)
            {
                AjouteDebug("chercheEvenements Requea Exception: " + ex.Message);

            }
            // A blank debug line is written after every run, whether it succeeded or failed.
            AjouteDebug("");
        }


        //
        // Gestion des sharePoint files
        //	

        public void gereSharePoint()
        {
            // Loads misc\rssDefinitionFile.xml. Each entry of type 0 with typeFlux 1 or 2 is
            // passed to gereSharePoint1 with mode 0 or 1. A missing file or a failed load is only
            // logged.
            try
            {
                string templatePath = myTVTHelper.TVT.TVToolsDir + "\\misc\\rssDefinitionFile.xml";
                if (File.Exists(templatePath))
                {
                    TVTRSS tvtRss1 = new TVTRSS();
                    TVTRSS tvtRss = tvtRss1.load(templatePath);

                    if (tvtRss != null)
                    {
                        if (p.modeDebug) AjouteDebug("gereSharePoint tvtRss is not null, count=" + tvtRss.elts.Count.ToString());
                        for (int i = 0; i < tvtRss.elts.Count; i++)
                        {
                            // typeFlux 1 maps to mode 0 and typeFlux 2 maps to mode 1. Other
                            // typeFlux values and other types are skipped.
                            if (tvtRss.elts[i].type == 0 && tvtRss.elts[i].typeFlux == 1)
                                gereSharePoint1(tvtRss.elts[i], 0);
                            if (tvtRss.elts[i].type == 0 && tvtRss.elts[i].typeFlux == 2)
                                gereSharePoint1(tvtRss.elts[i], 1);
                        }
                        if (p.modeDebug) AjouteDebug("gereSharePoint fin");
                    }
                    else
                    {
                        if (p.modeDebug) AjouteDebug("gereSharePoint tvtRss is null!!!");
                    }
                }
                else
                {
                    if (p.modeDebug) AjouteDebug("gereSharePoint " + templatePath + " doesn't exist!");
                }
            }

            catch (Exception e)
            {
                if (e.Message != null)
                    AjouteDebug("!!!!! gereSharePoint exception error:" + e.Message);
            }

        }
        /// <summary>
        /// Copies the plain password into a SecureString one character at a time and wraps it in
        /// SharePoint Online credentials for the user.
        /// </summary>
        public static Microsoft.SharePoint.Client.SharePointOnlineCredentials GetSPOCredentials(Uri webUri, string userName, string password)
        {
            SecureString securePassword = new SecureString();
            foreach (char c in password)
            {
                securePassword.AppendChar(c);
            }
            return new Microsoft.SharePoint.Client.SharePointOnlineCredentials(userName, securePassword);

        }

        /// <summary>
        /// Downloads one file to destFile through the system proxy. If the user or the password is
        /// empty, the process's default credentials are used. Otherwise mode chooses the scheme: 1
        /// for NTLM, 2 for NTLM with claims, and any other value for SharePoint Online. Errors are
        /// logged and not rethrown.
        /// </summary>
        public void downloadSharePointFile(string sharePointFileUrl, string userName, string password, string destFile, int mode)
        {
            try
            {

                Uri siteUri = new Uri(sharePointFileUrl);
                using (WebClient client = new WebClient())
                {
                    client.Proxy = WebRequest.GetSystemWebProxy();
                    if (userName != "" && password != "")
                    {
                        switch (mode)
                        {
                            case 1:
                                string Domain = "";
                                int i = userName.IndexOf('\\');
                                if (i != -1)
                                {
                                    Domain = userName.Substring(0, i);
                                    userName = userName.Substring(i + 1);
                                    AjouteDebug("downloadSharePointFile domain=" + Domain + " user=" + userName);
                                }
                                if (p.modeDebug) AjouteDebug("downloadSharePointFile user&password defined for NTLM");

                                if (Domain == "")
                                    client.Credentials = new System.Net.NetworkCredential(userName, password);
                                else
                                    client.Credentials = new System.Net.NetworkCredential(userName, password, Domain);

                                break;

                            // Mode 2 splits the name the same way. It also sends
                            // X-FORMS_BASED_AUTH_ACCEPTED: f so that SharePoint answers with a
                            // Windows challenge instead of a forms login page.
                            case 2:
                            
                                string Domain1 = "";
                                int i1 = userName.IndexOf('\\');
                                if (i1 != -1)
                                {
                                    Domain1 = userName.Substring(0, i1);
                                    userName = userName.Substring(i1 + 1);
                                    AjouteDebug("downloadSharePointFile domain=" + Domain1 + " user=" + userName);
                                }
                                if (p.modeDebug) AjouteDebug("downloadSharePointFile user&password defined for NTLM + Claim Auth");
                                 client.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                                if (Domain1 == "")
                                    client.Credentials = new System.Net.NetworkCredential(userName, password);
                                else
                                    client.Credentials = new System.Net.NetworkCredential(userName, password, Domain1);

                                    break;

                            // Every other mode, including 0, uses SharePoint Online credentials.
                            // The header is set here as well.
                            default:
                                if (p.modeDebug) AjouteDebug("downloadSharePointFile user&password defined for SPO");
                                client.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                                client.Credentials = GetSPOCredentials(siteUri, userName, password);
                                break;
                        }

                    }
                    else
                    {
                        if (p.modeDebug) AjouteDebug("no user password");
                        client.UseDefaultCredentials = true;
                    }

                    if (p.modeDebug) AjouteDebug("downloadSharePointFile 2");
                    // DownloadFile writes the response to destFile and throws on failure. The
                    // catch below only logs it.
                    client.DownloadFile(sharePointFileUrl, destFile);
                    if (p.modeDebug) AjouteDebug("downloadSharePointFile 3");

                }

            }
            catch (Exception e)
            {
                if (e.Message != null)
                    AjouteDebug("downloadSharePointFile exception error:" + e.Message);
            }

        }

        /// <summary>
        /// Replaces spaces with underscores and changes nothing else, so "my file" becomes
        /// "my_file".
        /// </summary>
        public string valideNom(string field)
        {

            string s = field;


            s = s.Replace(' ', '_');

            return s;

        }


        /// <summary>
        /// Returns the highest N among files named dcfileN in dir. For example, dcfile3.jpg and
        /// dcfile12.png give 12. If no file matches, or dir cannot be read, it returns 0.
        /// </summary>
        public int chercheMaxNumber(string dir)
        {
            int maxnumber = 0;
            try
            {
                string[] fileArray = Directory.GetFiles(dir, "dcfile" + "*.*");
                foreach (string fichier in fileArray)
                {
                    string name2 = Path.GetFileNameWithoutExtension(fichier);
                    // Removes the six-character dcfile prefix. A remainder that is not a number
                    // counts as 0.
                    name2 = name2.Substring(6);
                    int n = 0;
                    try
                    {
                        n = int.Parse(name2);
                    }
                    catch { }
                    if (n > maxnumber)
                        maxnumber = n;
                }
            }

            catch (Exception e)
            {
                if (e.Message != null)
                    AjouteDebug("chercheMaxNumber exception error:" + e.Message);
            }

            return maxnumber;
        }

        /// <summary>
        /// Finds the tmpfileN.txt whose entire content equals file, the source URL written by
        /// downloadDCFile, and returns the name of the first dcfileN.* with the same N. It returns
        /// "" when nothing matches. I/O errors are not caught here.
        /// </summary>
        public string chercheDCFile(string dir, string file)
        {
            string[] fileArray = Directory.GetFiles(dir, "tmpfile" + "*.txt");
            foreach (string fichier in fileArray)
            {
                StreamReader s = new StreamReader(fichier);
                string rec = s.ReadToEnd();
                s.Close();
                s.Dispose();
                if (rec == file)
                {
                    string name2 = Path.GetFileNameWithoutExtension(fichier);
                    // Removes the seven-character tmpfile prefix. A remainder that is not a number
                    // gives 0.
                    name2 = name2.Substring(7);
                    int n = 0;
                    try
                    {
                        n = int.Parse(name2);
                    }
                    catch { }
                    // If this tmpfile has no matching dcfile, the search moves on to the next
                    // tmpfile instead of stopping.
                    string[] fileA = Directory.GetFiles(dir, "dcfile" + n.ToString() + ".*");
                    for (int i = 0; i < fileA.Length; i++)
                    {
                        name2 = Path.GetFileName(fileA[i]);
                        return name2;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Saves the source URL as tmpfileID.txt, downloads the file as dcfileID plus the URL's
        /// extension, and returns the public address of the cached copy. A URL ending in report.pdf
        /// with ID 4 gives tmpfile4.txt and dcfile4.pdf.
        /// </summary>
        public string downloadDCFile(TVTRSSElt elt, string root, string content, int ID, int mode)
        {
            // The URL record is written before the download, so chercheDCFile can map the URL to
            // ID even when the download fails.
            StreamWriter a = File.CreateText(root + "\\tmpfile" + ID.ToString() + ".txt");
            a.Write(content);
            a.Close();
            a.Dispose();
            string extension = Path.GetExtension(content);
            string destFile = root + "\\dcfile" + ID.ToString() + extension;

            if (p.modeDebug) AjouteDebug("downloadDCFile " + content + " to " + destFile);
            downloadSharePointFile(content, elt.user, elt.password, destFile, mode);

            // The address is built from the configured base, the RSS element name and the cache
            // file name. It is returned whether or not the download succeeded, because download
            // errors are only logged.
            return myTVTHelper.TVT.tvt.tvto.bufSX[10] + "/misc/cache/RSS/" + elt.name + "/dcfile" + ID.ToString() + extension;


        }


    }
}
