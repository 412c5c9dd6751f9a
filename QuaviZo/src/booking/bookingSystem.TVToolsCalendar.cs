/*
 * Processes queued booking jobs for one room in a local TVTools calendar and rebuilds that room's
 * saved booking file afterwards. traiteTVToolsCalendarEvents walks a list of GeneralParams and
 * keeps those whose command1 and command2 name the given room. It runs the job chosen by command3:
 * quick booking, extend, end, delete with an optional mail job, full event, rounded extend, or
 * confirmation. Every job that changes an event writes through myTVTHelper.TVT.tvtEVW, stamps the
 * room and building as modified, then calls genereBookingFile and refaitEvenementsFloorsTVTools.
 * genereBookingFile merges single and recurring events into a TVTBooking covering a fixed number
 * of days and passes it to gereSaveEvents, which writes it to misc\booking\<roomId>.xml.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {

        /// <summary>
        /// Analyse les jobs TVTools et les traites
        /// </summary>
        public string traiteTVToolsCalendarEvents(QuaviZo.sources.TVTBookingElt t, QuaviZo.sources.Batiment bat, QuaviZo.sources.Room r, List<QuaviZo.sources.GeneralParams> gpl)
        {
            string  retString = "";
            string dbgString = "";

            

            // Anything thrown outside the per-parameter try is only logged, and the loop stops
            // there. The room reset after this try/catch still runs in every case.
            try
            {

                if (gpl != null)
                {
                    if (gpl.Count > 0)
                    {
                        // Each parameter is checked against this room by itself, so one list can
                        // carry several jobs for the same room. They run in list order.
                        for (int ji = 0; ji < gpl.Count; ji++)
                        {

                            GeneralParams gp = gpl[ji];
                            if (gp != null)
                            {
                                int bID = 0;
                                // command1 must hold the numeric room id. Text that does not parse
                                // leaves bID at 0, which matches only a room whose id is 0.
                                try { bID = int.Parse(gp.command1); } catch { }
                                dbgString += "configID: " + bID + " idBElt:" + r.id + "\r\n";

                                if (bID == r.id)
                                {
                                    // This inner try wraps a single parameter. A job that throws,
                                    // for example through a bad date format in case 5, is logged
                                    // and stored in error, and the loop moves on to the next
                                    // parameter.
                                    try
                                    {

                                    // The room name in command2 must also match, and var10 must
                                    // still be 0. This second check keeps a parameter that was
                                    // already handled from running again while the caller reuses
                                    // the same list objects.
                                    if (gp.command2 == r.name && gp.var10 == 0)
                                    {
                                        // The flag is set before the job runs. A job that throws
                                        // partway is therefore marked as handled and is not
                                        // retried from the same list.
                                        gp.var10 = 1; // to say it has been traited
                                        dbgString += "traiteTVToolsCalendarEvents gereJobs doit faire:" + gp.command3 + "\r\n";
                                        AjouteDebug("traiteTVToolsCalendarEvents gereJobs doit faire:" + gp.command3);
                                        int jobID = 0;
                                        // command3 selects the job. Text that does not parse gives
                                        // 0, and the switch has no case for 0, so nothing more
                                        // happens for that parameter.
                                        try { jobID = int.Parse(gp.command3); } catch { }
                                        dbgString += "traiteTVToolsCalendarEvents gereJobs doit faire1:" + jobID + "\r\n";
                                        AjouteDebug("traiteTVToolsCalendarEvents gereJobs doit faire1:" + jobID);
                                        if (jobID == 0)
                                        {
                                            if (gp.command3 == "01") jobID = 1;
                                            if (gp.command3 == "02") jobID = 2;
                                            if (gp.command3 == "03") jobID = 3;
                                            if (gp.command3 == "04") jobID = 4;
                                            if (gp.command3 == "05") jobID = 5;
                                            if (gp.command3 == "06") jobID = 6;
                                        }

                                        // How command4 to command6 are read depends on the job.
                                        // Codes other than 1 to 7 match no case and are ignored
                                        // without any log entry.
                                        switch (jobID)
                                        {
                                            case 1: // Last minute booking
                                            {
                                                dbgString += "must add event\r\n";
                                                dbgString += "room:" + r.name + " must add a Last Minute Booking event" + "\r\n";
                                                AjouteDebug("room:" + r.name + " must add a Last Minute Booking event");
                                                // In case 1, command4 holds the duration in minutes
                                                // and command5 holds the name of the person booking,
                                                // which may be empty. pingCol is used only in the
                                                // trace text.
                                                string pingCol = gp.command2;

                                                int duration = 0; // In minutes
                                                // A duration that does not parse becomes 0. The
                                                // booking then runs from now until the next quarter
                                                // hour, or ends exactly now if the current minute is
                                                // already 0, 15, 30 or 45.
                                                try { duration = int.Parse(gp.command4); } catch { }
                                                dbgString += "try to create event for room=" + pingCol + " duration=" + duration + " min\r\n";

                                                DateTime Ldt = DateTime.Now;
                                                // Seconds are dropped so that the start falls on a
                                                // whole minute and matches the start stored below.
                                                Ldt = new DateTime(Ldt.Year, Ldt.Month, Ldt.Day, Ldt.Hour, Ldt.Minute, 0);
                                                // Maintenant on arrondit à 15 min.
                                                DateTime endDate = Ldt.AddMinutes(duration);
                                                // The end is rounded up to the next quarter hour; a
                                                // minute that is already 0 stays as it is. For
                                                // example, at 10:07 with 30 minutes the raw end is
                                                // 10:37, which is in the (30,45] band, so endDate2
                                                // becomes 10:45. A raw end of 10:15 stays 10:15.
                                                DateTime endDate2 = endDate;
                                                if (endDate.Minute == 0)
                                                {
                                                    endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
                                                }
                                                if (endDate.Minute > 0 && endDate.Minute <= 15)
                                                {
                                                    endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 15, 0);
                                                }
                                                if (endDate.Minute > 15 && endDate.Minute <= 30)
                                                {
                                                    endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 30, 0);
                                                }
                                                if (endDate.Minute > 30 && endDate.Minute <= 45)
                                                {
                                                    endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 45, 0);
                                                }
                                                // Minutes 46 to 59 go to the next full hour. Because
                                                // AddHours handles the carry before the rebuild,
                                                // 23:50 becomes 00:00 on the following day instead
                                                // of an invalid hour.
                                                if (endDate.Minute > 45)
                                                {
                                                    endDate = endDate.AddHours(1);
                                                    endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
                                                }

                                                string title = "";
                                                // The person booking, if given, appears in the
                                                // title. Without one, the plain title is used and
                                                // the author falls back to the TVTools label below.
                                                if (gp.command5 != "")
                                                {
                                                    title = "Last Minute Booking by " + gp.command5;
                                                }
                                                else
                                                {
                                                    title = "Last Minute Booking";
                                                }
                                               

                                                // The record is for this building, configuration and
                                                // room. An empty eventId marks an event created
                                                // locally and not linked to an external calendar.
                                                TVTRoomTVToolsEventBDD ne = new TVTRoomTVToolsEventBDD();
                                                ne.batId = bat.id;
                                                ne.solId = t.idBElt;
                                                ne.roomId = r.id;
                                                ne.eventId = "";
                                                ne.StartDate = new DateTime(Ldt.Year, Ldt.Month, Ldt.Day, Ldt.Hour, Ldt.Minute, 0);
                                                ne.EndDate = new DateTime(endDate2.Year, endDate2.Month, endDate2.Day, endDate2.Hour, endDate2.Minute, 0);
                                                ne.title = title;
                                                if (gp.command5 != "")
                                                {
                                                    ne.author = gp.command5;
                                                    ne.lastModifiedBy = gp.command5;
                                                }
                                                else
                                                {
                                                    ne.author = "TVTools";
                                                    ne.lastModifiedBy = "TVTools";
                                                }

                                                // The order is insert, then mark the room and the
                                                // building as modified, then regenerate the saved
                                                // file and the floor views. Regeneration reads back
                                                // from the database, so it must follow the insert.
                                                myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventAddSQL(ne);
                                                myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);


                                                // force is true here, so gereSaveEvents writes the
                                                // file without comparing it with the copy already
                                                // saved.
                                                genereBookingFile(t, bat, r, true);

                                                refaitEvenementsFloorsTVTools(t, bat, r);
                                                break;
                                            }

                                            case 2: // addMinute
                                                // In case 2, command4 holds the event id and
                                                // command5 the minutes to add. A negative value such
                                                // as "-15" parses and moves the end earlier.
                                                dbgString += "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + "\r\n";


                                                // If the minutes do not parse, dminutes is 0. The
                                                // end is then only rounded up to the next quarter
                                                // hour.
                                                int dminutes = 0; try { dminutes = int.Parse(gp.command5); } catch { }
                                                int tID = 0; try { tID = int.Parse(gp.command4); } catch { }
                                                if (tID != 0)
                                                {
                                                    AjouteDebug("ajouter des minutes à un event  id=" + tID);
                                                    // The event is looked up by its numeric id with mode
                                                    // 0 and one day. Cases 3, 4 and 6 use the same call
                                                    // form. Only a null result is handled as "no event".
                                                    List<TVTRoomTVToolsEventBDD> Lne = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(tID, "", 0, new DateTime(1900, 1, 1), 1);
                                                    if (Lne != null)
                                                    {
                                                        TVTRoomTVToolsEventBDD ne = Lne[0];
                                                        // The event must belong to the room this job was
                                                        // sent to. Otherwise only a trace line is added and
                                                        // nothing is saved or regenerated.
                                                        if (ne.roomId == r.id)
                                                        {
                                                            DateTime endDate = ne.EndDate;
                                                            // The minutes are added to the stored end, and the
                                                            // same quarter-hour rounding as case 1 follows. For
                                                            // example, an end of 11:00 plus 20 gives 11:20,
                                                            // which rounds to 11:30, while 11:00 plus 50 gives
                                                            // 11:50, which moves to 12:00.
                                                            endDate = endDate.AddMinutes(dminutes);

                                                            DateTime endDate2 = endDate;
                                                            if (endDate.Minute == 0)
                                                            {
                                                                endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
                                                            }
                                                            if (endDate.Minute > 0 && endDate.Minute <= 15)
                                                            {
                                                                endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 15, 0);
                                                            }
                                                            if (endDate.Minute > 15 && endDate.Minute <= 30)
                                                            {
                                                                endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 30, 0);
                                                            }
                                                            if (endDate.Minute > 30 && endDate.Minute <= 45)
                                                            {
                                                                endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 45, 0);
                                                            }
                                                            if (endDate.Minute > 45)
                                                            {
                                                                endDate = endDate.AddHours(1);
                                                                endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
                                                            }
                                                            dbgString += "Set end Time to " + endDate2.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
                                                            // The start date is not changed. Only the new end is
                                                            // written back with the update call.
                                                            ne.EndDate = endDate2;
                                                            myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(ne);
                                                            myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                            myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
                                                            genereBookingFile(t, bat, r, true);
                                                            refaitEvenementsFloorsTVTools(t, bat, r);
                                                        }
                                                        else
                                                        {
                                                            dbgString += "ajouter des minutes  not same room!";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dbgString += "ajouter des minutes no event";
                                                    }
                                                }
                                                else
                                                {
                                                    dbgString += "cannot get appointment\r\n";
                                                }
                                                break;

                                            case 3: // endEvent
                                                // In case 3, command4 holds the id of the event to
                                                // end now.
                                                dbgString += "room:" + r.name + " must end event ID=" + gp.command4 + "\r\n";
                                                AjouteDebug("room:" + r.name + " must end event ID=" + gp.command4);


                                                int peID = 0; try { peID = int.Parse(gp.command4); } catch { }
                                                if (peID != 0)
                                                {
                                                    AjouteDebug("terminer un event  id=" + peID);
                                                    List<TVTRoomTVToolsEventBDD> Lne = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(peID, "", 0, new DateTime(1900, 1, 1), 1);
                                                    if (Lne != null)
                                                    {
                                                        TVTRoomTVToolsEventBDD ne = Lne[0];
                                                        if (ne.roomId == r.id)
                                                        {
                                                            // The end becomes the current time with seconds
                                                            // dropped, so the meeting finishes at once.
                                                            DateTime endDate = DateTime.Now;
                                                            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, endDate.Minute, 0);
                                                            // If the event has not started yet, ending it now
                                                            // would place the end before the start. The end is
                                                            // then set one minute after the start, giving a
                                                            // one-minute event.
                                                            if (ne.StartDate > endDate)
                                                            {
                                                                endDate = ne.StartDate.AddMinutes(1); // au cas où....
                                                            }
                                                            ne.EndDate = endDate;
                                                            myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(ne);
                                                            myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                            myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
                                                            genereBookingFile(t, bat, r, true);
                                                            refaitEvenementsFloorsTVTools(t, bat, r);
                                                        }
                                                        else
                                                        {
                                                            dbgString += "terminer un event  not same room!";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dbgString += "terminer un event  no event";
                                                    }
                                                }
                                                else
                                                {
                                                    dbgString += "cannot get appointment\r\n";
                                                }
                                                
                                                break;

                                            case 4: // deleteEvent
                                                // In case 4, command4 holds the id of the event to
                                                // delete.
                                                dbgString += "room:" + r.name + " must delete event ID=" + gp.command4 + "\r\n";
                                                AjouteDebug("room:" + r.name + " must delete event ID=" + gp.command4);

                                                int delID = 0; try { delID = int.Parse(gp.command4); } catch { }
                                                if (delID != 0)
                                                {
                                                    AjouteDebug("deleteBookingEvent id=" + delID);
                                                    List<TVTRoomTVToolsEventBDD> Lne = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(delID, "", 0, new DateTime(1900, 1, 1), 1);
                                                    if (Lne != null)
                                                    {
                                                        TVTRoomTVToolsEventBDD ne = Lne[0];
                                                        if (ne.roomId == r.id)
                                                        {
                                                            // The event is deleted by id. The building that is
                                                            // marked as modified is taken from the event record,
                                                            // not from the bat argument, and the bat argument is
                                                            // marked again after the room check.
                                                            myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventDeleteSQL(delID, "", 0);
                                                            myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                            myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(ne.batId);
                                                            // On doit prévenir l'auteur de l'annulation pour celle faite par l'IPX800 (détection de présence)
                                                            if (ne.authorMail != "")
                                                            {
                                                                // When the deleted event has an author mail, a mail
                                                                // job is written as a GeneralParams XML file and not
                                                                // sent directly. command1 holds the subject,
                                                                // command2 the HTML body, and command3 the
                                                                // recipient.
                                                                GeneralParams gpLoc = new GeneralParams();
                                                                CultureInfo MyCInfoLoc = new CultureInfo("fr-FR");
                                                                string m = "Bonjour,<br/>";
                                                                m += "Votre réservation pour la salle " + r.name + "<br/>";
                                                                // The body gives the room, the start and end in
                                                                // yyyy-MM-dd HH:mm, and the title, so the recipient
                                                                // can tell which booking was cancelled.
                                                                m += "du " + ne.StartDate.ToString("yyyy-MM-dd HH:mm")+" au "+ ne.EndDate.ToString("yyyy-MM-dd HH:mm") + ",<br/>";
                                                                m += "Titre: " + ne.title + ",<br/>";
                                                                m += "A été automatiquement annulée, suite à l'absence de confirmation de votre part 15mn après le début de la réunion.<br/>";
                                                                m += "<br/>";
                                                                m += "Mail généré automatiquement par le serveur TVTools";
                                                                // A new GUID keeps each mail job file name unique.
                                                                // Only the part after the last hyphen, the final
                                                                // 12-hex-digit group, is kept.
                                                                Guid guid = Guid.NewGuid();
                                                                string GfileName = guid.ToString();
                                                                int found = GfileName.LastIndexOf('-');
                                                                if (found != -1)
                                                                {
                                                                    GfileName = GfileName.Substring(found + 1);
                                                                }
                                                                // The job file goes under the options folder in the
                                                                // jobs directory of TVTSchedulerScanner.
                                                                // creeTousDirectory is called on the full file path
                                                                // before the write.
                                                                string dPath = myTVTHelper.TVToolsOptionsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobs\\mail_" + GfileName + ".xml";
                                                                myTVTHelper.creeTousDirectory(dPath);
                                                                gpLoc.command3 = ne.authorMail;
                                                                // The room's signage name is preferred for the
                                                                // subject, and the room name is used when it is
                                                                // empty.
                                                                string s = r.signageName;
                                                                if (s == "")
                                                                    s = r.name;
                                                                gpLoc.command1 = "Annulation Réservation salle " + s;
                                                                gpLoc.command2 = m;
                                                                gpLoc.var7 = 1;
                                                                gpLoc.write(dPath);
                                                            }


                                                            
                                                        }
                                                        else
                                                        {
                                                            dbgString += "deleteBookingEvent not same room!";
                                                        }
                                                        // These calls run whether or not the room matched. A
                                                        // delete request naming an event from another room
                                                        // still regenerates this room's file without
                                                        // deleting anything.
                                                        myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                        myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
                                                        genereBookingFile(t, bat, r, true);
                                                        refaitEvenementsFloorsTVTools(t, bat, r);
                                                    }
                                                    else
                                                    {
                                                        dbgString += "deleteBookingEvent no event";
                                                    }
                                                }
                                                else
                                                {
                                                    dbgString += "cannot get appointment\r\n";
                                                }
                                                break;

                                            case 5: // Full Event
                                            {
                                                // In case 5, command2 is the location, command4 and
                                                // command5 are the start and end, and command6 is
                                                // the title, optionally followed by '¤' and a user
                                                // name.
                                                dbgString += "must create a full event" + "\r\n";
                                                string Location = gp.command2;
                                                dbgString += "startDate " + gp.command4+ " enddate"+ gp.command5 + "\r\n";
                                                AjouteDebug("startDate " + gp.command4 + " enddate" + gp.command5);
                                                CultureInfo MyCInfo = new CultureInfo("fr-FR");
                                                // Both dates must match dd/MM/yyyy HH:mm exactly,
                                                // with fr-FR culture. Any other form makes
                                                // ParseExact throw, the inner catch logs error1, and
                                                // no event is created. The parameter stays marked as
                                                // handled.
                                                DateTime sDate = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", MyCInfo);
                                                DateTime eDate = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", MyCInfo);
                                                string title = "";
                                                string userName = "";
                                                // The text before the first '¤' is the title and the
                                                // text after it is the user. For example,
                                                // "Title¤user" gives title "Title" and user "user".
                                                // Without '¤', the whole text is the title.
                                                int PoundIndex = gp.command6.IndexOf('¤');
                                                if (PoundIndex != -1)
                                                {
                                                    userName = gp.command6.Substring(PoundIndex + 1);
                                                    title = gp.command6.Substring(0, PoundIndex);

                                                } else
                                                {
                                                    title = gp.command6;
                                                }

                                                dbgString += "room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + title +  "\r\n";
                                                AjouteDebug("room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + title);




                                                // Maintenant on crée un event dans la bdd

                                                TVTRoomTVToolsEventBDD ne2 = new TVTRoomTVToolsEventBDD();
                                                ne2.batId = bat.id;
                                                ne2.solId = t.idBElt;
                                                ne2.roomId = r.id;
                                                ne2.eventId = "";
                                                ne2.StartDate = sDate;
                                                ne2.EndDate = eDate;
                                                ne2.title = title;
                                                ne2.location = Location;
                                                // A user name fills both the description and
                                                // lastModifiedBy. Without one, both fields keep the
                                                // record's defaults, and no author is set here.
                                                if (userName != "")
                                                {
                                                    ne2.description = "reserved by " + userName;
                                                    ne2.lastModifiedBy = userName;
                                                } 
                                                // The dates from the job are read as wall-clock time
                                                // in the building's time zone and converted to the
                                                // server's local zone before saving. Nothing is
                                                // converted when btimezoneStd is empty.
                                                if (t.btimezoneStd != "")
                                                {

                                                    // FindSystemTimeZoneById throws for an id this
                                                    // machine does not know. The inner catch then logs
                                                    // error1 and no event is stored.
                                                    TimeZoneInfo serverTI = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
                                                    TimeZoneInfo localTI = TimeZoneInfo.Local;
                                                    if (serverTI != null && localTI != null)
                                                    {
                                                        // on converti sDate et eDate en Timezone locale
                                                        ne2.StartDate = DateTime.SpecifyKind(ne2.StartDate, DateTimeKind.Unspecified);
                                                        // ConvertTimeToUtc with an explicit source zone
                                                        // rejects a Local or Utc kind that does not agree
                                                        // with that zone. Setting the kind to Unspecified
                                                        // lets the parsed values be read as building-zone
                                                        // times.
                                                        ne2.EndDate = DateTime.SpecifyKind(ne2.EndDate, DateTimeKind.Unspecified);
                                                        // The conversion goes through UTC: from the
                                                        // building's zone to UTC, then from UTC to the
                                                        // server's local zone. It is done once for the start
                                                        // and once for the end.
                                                        DateTime utcDate = TimeZoneInfo.ConvertTimeToUtc(ne2.StartDate, serverTI);
                                                        ne2.StartDate = TimeZoneInfo.ConvertTimeFromUtc(utcDate, localTI);
                                                        utcDate = TimeZoneInfo.ConvertTimeToUtc(ne2.EndDate, serverTI);
                                                        ne2.EndDate = TimeZoneInfo.ConvertTimeFromUtc(utcDate, localTI);
                                                    }
                                                }

                                                // The event is saved with the converted times, then
                                                // the same sequence of marking as modified and
                                                // regenerating follows as in case 1.
                                                myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventAddSQL(ne2);
                                                myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);


                                                genereBookingFile(t, bat, r, true);

                                                refaitEvenementsFloorsTVTools(t, bat, r);
                                                break;
                                            }
                                            case 6: // addMinute rounded
                                                // In case 6, command4 holds the event id, command5
                                                // the minutes to add, and command6 the rounding step
                                                // in minutes. An unparsable step gives 0.
                                                dbgString += "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + " arrondi="+ gp.command6 +"\r\n";


                                                int dminutes2 = 0; try { dminutes2 = int.Parse(gp.command5); } catch { }
                                                int arrMinutes = 0; try { arrMinutes = int.Parse(gp.command6); } catch { }
                                                int tID2 = 0; try { tID2 = int.Parse(gp.command4); } catch { }
                                                if (tID2 != 0)
                                                {
                                                    AjouteDebug("terminer un event  id=" + tID2);
                                                    List<TVTRoomTVToolsEventBDD> Lne = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(tID2, "", 0, new DateTime(1900, 1, 1), 1);
                                                    if (Lne != null)
                                                    {
                                                        TVTRoomTVToolsEventBDD ne = Lne[0];
                                                        if (ne.roomId == r.id)
                                                        {
                                                            DateTime endDate = ne.EndDate;
                                                            endDate = endDate.AddMinutes(dminutes2);
                                                            DateTime endDate2 = endDate;
                                                            // A step of 0 leaves the end unrounded, so any
                                                            // seconds stored on the event are kept.
                                                            if (arrMinutes != 0) // rounded!
                                                            {
                                                                // A step of 15 uses the same quarter-hour bands as
                                                                // cases 1 and 2.
                                                                if (arrMinutes == 15)
                                                                {
                                                                    if (endDate.Minute == 0)
                                                                    {
                                                                        endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
                                                                    }
                                                                    if (endDate.Minute > 0 && endDate.Minute <= 15)
                                                                    {
                                                                        endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 15, 0);
                                                                    }
                                                                    if (endDate.Minute > 15 && endDate.Minute <= 30)
                                                                    {
                                                                        endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 30, 0);
                                                                    }
                                                                    if (endDate.Minute > 30 && endDate.Minute <= 45)
                                                                    {
                                                                        endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 45, 0);
                                                                    }
                                                                    if (endDate.Minute > 45)
                                                                    {
                                                                        endDate = endDate.AddHours(1);
                                                                        endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
                                                                    }

                                                                } else
                                                                {
                                                                    // Other steps round the minute up to the next
                                                                    // multiple of the step. For example, with a step of
                                                                    // 10 and minute 37, (37+9)/10 = 4, which gives 40.
                                                                    // With a step of 20 and minute 0, the result stays
                                                                    // 0.
                                                                    int theMin = ((endDate.Minute + arrMinutes - 1) / arrMinutes) * arrMinutes;

                                                                    // A result of 60 or more moves into the next hour.
                                                                    // For example, a step of 20 and minute 55 gives
                                                                    // (55+19)/20 = 3, so 60, which becomes minute 0 of
                                                                    // the next hour.
                                                                    if (theMin >= 60)
                                                                    {
                                                                        endDate = endDate.AddHours(1);
                                                                        theMin -= 60;
                                                                    }
                                                                    endDate2 = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, theMin, 0);
                                                                }
                                                            }
                                                            // The trace line is written only when modeDebug is
                                                            // set.
                                                            if (p.modeDebug) AjouteDebug("Set end Time to " + endDate2.ToString("yyyy-MM-dd HH:mm:ss"));
                                                            ne.EndDate = endDate2;
                                                            myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(ne);
                                                            myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
                                                            myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
                                                            genereBookingFile(t, bat, r, true);
                                                            refaitEvenementsFloorsTVTools(t, bat, r);
                                                        }
                                                        else
                                                        {
                                                            dbgString += "terminer un event  not same room!";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        dbgString += "terminer un event  no event";
                                                    }
                                                }
                                                else
                                                {
                                                    dbgString += "cannot get appointment\r\n";
                                                }
                                                break;

                                            case 7: // Confirmation de réservation!


                                                // In case 7, only the room id, command4 and the
                                                // TVTools folder are passed to ajouteConfirmation.
                                                // No booking file is regenerated here.
                                                ajouteConfirmation(r.id, gp.command4, myTVTHelper.TVT.TVToolsDir); // Le GUID est en command4 à l'envers
                                                break;

                                        }



                                    }
                                    }
                                    catch (Exception e)
                                    {
                                        // Only the most recent failure is kept in error. Each
                                        // failing parameter overwrites the message left by the one
                                        // before.
                                        error = "traiteTVToolsCalendarEvents error1:" + e.Message;
                                        dbgString += "traiteTVToolsCalendarEvents error1:" + e.Message + "\r\n";
                                        AjouteDebug("traiteTVToolsCalendarEvents error1:" + e.Message);
                                    }
                               }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures at this level, such as a null entry in the room argument, end the whole
                // loop. Jobs later in the list are not run.
                AjouteDebug("traiteTVToolsCalendarEvents Exception: " + e.Message);
            }

            // The room's change counter is reset and its last-sync time is stamped on every call,
            // even when no parameter matched or an exception was caught.
            r.change = 0;
            r.lastEWSDate = DateTime.Now; // so that it could work even if not exchange calendar


            // retString is not assigned anywhere in this method, so the value returned is the
            // empty string set at the start.
            return (retString);
        }


        /// <summary>
        /// Rassemble les événements locaux ( TVTools return true) dans l'objet TVTBooking
        /// </summary>
        private void genereBookingFile(TVTBookingElt t, Batiment bat, Room r, bool force)
        {




            // Any exception in the body is logged with the chercheEvenements prefix, and no file
            // is written for that call.
            try
            {
                AjouteDebug("genereBookingFile:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);


            // A calendar name of "doNot" stops before any room field is changed or any file is
            // written.
            if (r.calendarName == "doNot") // for QR code generation
            {

                return;
            }

            AjouteDebug("genereBookingFile Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);


            TVTBooking t2 = new TVTBooking();
            t2.startDate = DateTime.Now;
            // The range starts at midnight today so that whole calendar days are kept. An event
            // from earlier today still falls inside the range.
            t2.startDate = new DateTime(t2.startDate.Year, t2.startDate.Month, t2.startDate.Day, 0, 0, 0); // we want calendar days so we keep all all days 

            int nbDays = t.nbreJours;
            // At least two days are always covered. For example, nbreJours = 0 gives a range from
            // midnight today to midnight two days later.
            if (nbDays < 2) nbDays = 2;

            t2.endDate = t2.startDate.AddDays(nbDays);

            if (bat.IPX800URL != "")
            {
                // The IPX800 address and credentials are copied only when a URL exists. They are
                // encrypted with encryptStringAndroid before they go into the file.
                t2.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                t2.IPX800User = encryptStringAndroid(bat.IPX800User);
                t2.IPX800Password = encryptStringAndroid(bat.IPX800Password);
            }

                bool hasParfs = false;
                // A non-empty Exchange 2007 URL takes priority and also turns on exchange2007Mode.
                // Otherwise the 2010 URL is used, even if it is empty.
                if (t.exchange2007URL != null && t.exchange2007URL != "")
                {
                    r.url = t.exchange2007URL;
                    r.exchange2007Mode = true;
                }
                else
                {
                    r.url = t.exchange2010URL;
                }


                // The room keeps its own user name when it has one and inherits the
                // configuration's user name only when it has none.
                if (r.user == "")
                {
                    r.user = t.user;
                }
                // Credentials are inherited only when the room has neither a plain nor an
                // encrypted password. Setting just one of them on the room keeps it.
                if (r.password == "" && r.cryptedPassword == "")
                {
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }

                // The day counts always come from the configuration and overwrite the room's
                // values. nbreJour is then raised to at least 2, like nbDays above.
                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;
                if (r.nbreJour < 2) r.nbreJour = 2;

                
                if (r.parfs || r.parfsNot)
                {
                    hasParfs = true;
                }
                // hasParfs is only ever set to true here and never cleared.
                if (hasParfs)
                {
                    r.hasParfs = true;
                }




                // The room's event list is rebuilt from scratch on every call. Events from an
                // earlier run never carry over.
                r.tvtr = new List<TVTRoomEvent>();


                r.bp = null;
                AjouteDebug("genereBookingFile for config name" + r.name + " id=" + r.id + " startDate=" + t2.startDate.ToShortDateString() + " " + t2.startDate.ToShortTimeString() + " to " + t2.endDate.ToShortDateString() + " " + t2.endDate.ToShortTimeString() + "");


                // Bits 17 and 21 of Flags1 are passed on as they are to getTVTRoomEvent for each
                // event.
                bool sEvent = getBitFromValue(t.Flags1, 17);
                bool sEvent2 = getBitFromValue(t.Flags1, 21);
                TimeZoneInfo serverTI = null;
                TimeZoneInfo localTI = null;

                // Both zones stay null when the configuration has no time zone. getTVTRoomEvent
                // then receives nulls. An unknown zone id throws and ends the whole call through
                // the catch below.
                if (t.btimezoneStd != "")
                {
                    serverTI = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
                    localTI = TimeZoneInfo.Local;
                }
                int nbDays2 = r.nbreJour;
                if (nbDays2 == 0) nbDays2 = 1;
                
                {
                    r.tvtr = new List<TVTRoomEvent>();
                    // Single events are read with mode 6, and recurring occurrences with mode 4,
                    // from midnight today over nbDays2 days.
                    List<TVTRoomTVToolsEventBDD> RoomTVToolsEventsBDD = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(r.id, "", 6, t2.startDate, nbDays2);
                    List<TVTRoomTVToolsEventRecurBDD> RoomTVToolsEventsRecurBDD = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(r.id, 4, t2.startDate, nbDays2);
                    
                    if (RoomTVToolsEventsRecurBDD != null)
                    {
                        if (RoomTVToolsEventsRecurBDD.Count > 0)
                        {
                            // An empty list is created when needed so that recurring occurrences
                            // can still be added when the room has no single events.
                            if (RoomTVToolsEventsBDD == null) RoomTVToolsEventsBDD = new List<TVTRoomTVToolsEventBDD>();
                            for (int jriRecur = 0; jriRecur < RoomTVToolsEventsRecurBDD.Count; jriRecur++)
                            {
                                // For each occurrence, the master event is loaded by its id.
                                // Occurrences whose master is not found are skipped.
                                List<TVTRoomTVToolsEventBDD> Lne2 = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(RoomTVToolsEventsRecurBDD[jriRecur].eventId, "", 0, DateTime.Now, 1);
                                if (Lne2 != null && Lne2.Count > 0)
                                {
                                    // The master record is copied so that overriding the dates
                                    // does not change the loaded master. The occurrence keeps the
                                    // master's title, author and room.
                                    TVTRoomTVToolsEventBDD RoomTVToolsEventsBDD2 = Lne2[0].copie();

                                    RoomTVToolsEventsBDD2.StartDate = RoomTVToolsEventsRecurBDD[jriRecur].StartDate;
                                    RoomTVToolsEventsBDD2.EndDate = RoomTVToolsEventsRecurBDD[jriRecur].EndDate;
                                    // The occurrence counter is stored as a negative number.
                                    // recurrenceType 2 and recurringEventId mark the entry as an
                                    // occurrence of the given master.
                                    int compteur = -RoomTVToolsEventsRecurBDD[jriRecur].compteur;
                                    RoomTVToolsEventsBDD2.compteur = compteur;
                                    RoomTVToolsEventsBDD2.recurrenceType = 2;
                                    RoomTVToolsEventsBDD2.recurringEventId = RoomTVToolsEventsRecurBDD[jriRecur].eventId;

                                    RoomTVToolsEventsBDD.Add(RoomTVToolsEventsBDD2);


                                }
                            }
                        }
                    }

                    if (RoomTVToolsEventsBDD != null && RoomTVToolsEventsBDD.Count > 0)
                    {
                        // Sort relies on the record type's own ordering, so single events and
                        // occurrences are interleaved in that order before conversion.
                        RoomTVToolsEventsBDD.Sort();
                        AjouteDebug("genereBookingFile event count=" + RoomTVToolsEventsBDD.Count);
                        for (int robe = 0; robe < RoomTVToolsEventsBDD.Count; robe++)
                        {
                            // Records for which getTVTRoomEvent returns null are dropped. The list
                            // of room events can therefore be shorter than the database result.
                            TVTRoomEvent tre = getTVTRoomEvent(r, RoomTVToolsEventsBDD[robe], sEvent, sEvent2, serverTI, localTI);
                            if (tre != null) r.tvtr.Add(tre);
                        }
                    }
                    else
                    {
                        AjouteDebug("genereBookingFile no event");
                    }

                    // The rlu value is copied from the configuration as it is.
                    t2.rlu = t.rlu;

                    // In a building with several rooms, the info of every room goes into the file.
                    // Otherwise only this room's info is added.
                    if (bat.Rooms.Count > 1)
                    {
                        for (int me = 0; me < bat.Rooms.Count; me++)
                        {
                            TVTRoomInfo ri = bat.Rooms[me].copieRI(0);
                            t2.TVTRoomInfos.Add(ri);
                        }
                    }
                    else
                    {
                        TVTRoomInfo ri = r.copieRI(0);
                        t2.TVTRoomInfos.Add(ri);
                    }

                    if (r.tvtr.Count > 0)
                    {
                        // The booking's lastModified is raised to the room's value when that value
                        // is later.
                        if (t2.lastModified < r.lastModified)
                        {
                            t2.lastModified = r.lastModified;
                        }

                        DateTime dt = DateTime.Now;
                        dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        // The cut-off is midnight today plus nbreJour days. For example, with
                        // nbreJour = 3, events starting before midnight three days from now are
                        // kept, and later ones are dropped from the file.
                        dt = dt.AddDays(r.nbreJour);
                        for (int ti = 0; ti < r.tvtr.Count; ti++)
                        {
                            if (r.tvtr[ti].startTime < dt)
                                t2.TVTRoomEvents.Add(r.tvtr[ti]);

                        }
                    }
                    // gereSaveEvents is called even when no events were found, so an empty booking
                    // replaces the previous file.
                    gereSaveEvents(t, r, t2, force);
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chercheEvenements Exception: " + e.Message);
            }


        }





        /// <summary>
        /// Completes a TVTBooking with the configuration's display and time-zone fields and writes
        /// it to the room's XML file. The write is skipped only when force is false and the saved
        /// copy compares as equal.
        /// </summary>
        private void gereSaveEvents(TVTBookingElt Be, Room r, TVTBooking b, bool force)
        {
            // The file name is the room id alone, so each room has one booking file shared by
            // every configuration.
            string name = r.id + ".xml";

            try
            {

                // Logo, flags and calendar number are copied before any comparison, so they count
                // in the equality test against the saved file.
                b.logo = Be.logo;
                b.flags = Be.flags;
                b.calendarNum = Be.calendarNum;

                // On sauvegarde TTVToolsBooking avec les infos de la config.xml pour pouvoir refaire des événements même sans pouvoir les lire
                // Ca permet une plus grande rapidité
                // de même Android ne lit que les fichiers sauvés et plus le calendrier. Il ne lit que le calendrier sauvé dans ces fichiers.


                string filename = myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + name;

                // creeTousDirectory receives the file path and must create the booking folder
                // before the write below.
                myTVTHelper.TVT.creeTousDirectory(filename);

                AjouteDebug("gereSaveEvents filename=" + name + " for room=" + r.name);

                // tDoit starts as true. Only a successful load followed by an equal comparison
                // turns it off.
                bool tDoit = true;

                // Every call in this file passes force as true, so the comparison branch runs only
                // for other callers.
                if (force == false)
                {
                    TVTBooking oldT = new TVTBooking();
                    if (File.Exists(filename) == false)
                    {
                        AjouteDebug("gereSaveEvents:No old calendar file (1)" + filename);
                        // We must generate a new version! must force!
                    }
                    else
                    {
                        // A missing file, or a load that returns null, leaves tDoit true, and the
                        // file is written anew.
                        oldT = oldT.load(filename);
                        if (oldT != null)
                        {

                            string sb = "";
                            // compare fills sb with a description of the differences, which is
                            // logged when the two bookings differ.
                            if (oldT.compare(b, ref sb))
                            {
                                tDoit = false;
                            }
                            else
                            {
                                AjouteDebug("gereSaveEvents! pas les mêmes! " + sb);
                            }
                        }
                        else
                        {
                            AjouteDebug("gereSaveEvents: No old calendar file " + filename);
                            // We must generate a new version! must force!
                        }
                    }
                }

                // The configuration keeps a reference to the new booking even when the write is
                // skipped.
                Be.b = b;


                if (tDoit)
                {
                    AjouteDebug("gereSaveEvents filename= " + name + " Not same events for room=" + r.name + ". Events count=" + b.TVTRoomEvents.Count + " tvt=" + r.tvtr.Count);
                    // metArgument is called before filename and Param1 are logged, so the log
                    // shows the values after that call.
                    Be.metArgument();
                    AjouteDebug("gereSaveEvents name2=" + Be.filename + " param1=" + Be.Param1);
                    // The three time-zone fields are set only on the path that writes, just before
                    // the write.
                    b.timeZone2 = Be.btimezone;
                    b.timeZoneID = Be.btimezoneStd;
                    b.timeZoneIANA = Be.btimezoneIANA;


                    // The room file is written first. avertirRoom then notifies the monitoring
                    // thread and lastSaved is stamped, so a failed write skips both.
                    b.write(filename);
                    avertirRoom(Be, r.id); // Pour avertir le monitoring Thread
                    r.lastSaved = DateTime.Now;
                   
                }









            }
            catch (Exception e)
            {
                // Write or load failures are only logged. The caller is not told whether the file
                // was saved.
                AjouteDebug("gereSaveEvents Exception: " + e.Message);
            }




        }
    }
}
