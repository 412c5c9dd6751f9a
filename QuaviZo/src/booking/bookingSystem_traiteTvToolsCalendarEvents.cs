/*
 * Runs queued calendar jobs, given as GeneralParams, against one room's event table in the
 * database. A job is handled only when its command1 parses to the room id, its command2 equals the
 * room name and its var10 is still 0. It is then marked with var10 = 1 and dispatched on the
 * numeric code in command3. Codes 1 to 6 create, extend, end or delete events, or create a fully
 * specified one. Each then stamps the room and building as modified, regenerates the booking file
 * with force, and calls refaitEvenementsFloorsTVTools. Code 7 records a confirmation. Whatever
 * happens, the room's change flag is reset and lastEWSDate is set at the end.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using QuaviZo.sources;
using QuaviZo.Helper;
using System.Security.Cryptography;
using System.Globalization;
using Chilkat;
using TVTScheduler.tvtrms_services2;
using System.Runtime.Remoting.Messaging;

namespace QuaviZo.booking
{
    partial class bookingSystem 
    {
        /// <summary>
        /// Takes the booking config, the building, the room and the pending jobs. A null or empty
        /// gpl does nothing except the final reset of r.change and lastEWSDate.
        /// </summary>
        public string traiteTVToolsCalendarEvents(TVTBookingElt t, Batiment bat, Room r, List<GeneralParams> gpl)
        {
			/*
			 * Command1 = idBElt
			 * Command2 = RoomName
			 * Command3 = ADD/"03"=END/"01"=nouvelEvent/"02"=add minutes
			 * command4 = duration min
			 * command5 = resname
			 * 
			 * command1 = IdBElt
			 * command2 = RoomName
			 * Command3 = ajoute des minutes +"02"+TVTRoomTVToolsEventBDD.id
			 * command4 = TVTRoomTVToolsEventBDD.id 
			 * command5 = minutes a rajouter
			 * 
			 * command1 = IdBElt
			 * command2 = RoomName
			 * Command3 = terminer un event+"03"+TVTRoomTVToolsEventBDD.id
			 * command4 = TVTRoomTVToolsEventBDD.id 
			 * 
			 * command1 = IdBElt
			 * command2 = RoomName
			 * Command3 = creer un event+"05"
			 * command4 = startDate
			 * command5 = endDate
			 * command6 = nom evenement
			 * 
			 * command1 = IdBElt
			 * command2 = RoomName
			 * Command3 = change la fin d'un event+"06"+TVTRoomTVToolsEventBDD.id
			 * command4 = TVTRoomTVToolsEventBDD.id 
			 * command5 = minutes a ajouter
			 * command6 = arrondi 
			 * */
            string retour = "";
            // Rapport collects a readable trace of each decision and error while the jobs are
            // processed.
            string Rapport = "";
            try
            {

                if (gpl != null && gpl.Count > 0)
                {
                    for (int jj=0; jj<gpl.Count;jj++) { 
                        GeneralParams gp=gpl[jj];
						if (gp != null)
						{
							int idBElt = 0;
							try
							{
								// An unparsable command1 leaves idBElt at 0, which matches only a
								// room whose id is 0.
								idBElt = Int32.Parse(gp.command1);
							}
							catch { }

							Rapport += "configID: " + idBElt.ToString() + " idBElt:" + r.id.ToString() + "\r\n";
							if (idBElt == r.id)
							{
								try
								{
									// Both the id and the exact room name must match, so a job
									// naming another room is ignored without comment.
									if (gp.command2 == r.name)
									{
										// var10 acts as a handled marker. It is set before the
										// work is done, so a job that later fails is not retried
										// when the same list is passed in again.
										if (gp.var10 == 0)
										{
											gp.var10 = 1;
											Rapport += "traiteTVToolsCalendarEvents gereJobs doit faire:" + gp.command3 + "\r\n";
											AjouteDebug("traiteTVToolsCalendarEvents gereJobs doit faire:" + gp.command3);
											int gereJobs = 0;
											try
											{
												// command3 holds a code such as "03", which
												// Int32.Parse reads as 3. An unparsable value stays
												// 0 unless it is exactly one of the strings tested
												// below.
												gereJobs = Int32.Parse(gp.command3);
											}
											catch { }

											Rapport += "traiteTVToolsCalendarEvents gereJobs doit faire1:" + gereJobs.ToString() + "\r\n";
											AjouteDebug("traiteTVToolsCalendarEvents gereJobs doit faire1:" + gereJobs.ToString());
											if (gereJobs == 0)
											{
												if (gp.command3 == "01") gereJobs = 1;
												if (gp.command3 == "02") gereJobs = 2;
												if (gp.command3 == "03") gereJobs = 3;
												if (gp.command3 == "04") gereJobs = 4;
												if (gp.command3 == "05") gereJobs = 5;
												if (gp.command3 == "06") gereJobs = 6;
											}
											// Any code outside 1 to 7, including 0, falls through
											// with no action.
											switch (gereJobs)
											{
												case 1:
													{
														Rapport += "must add event\r\n";
														Rapport += "room:" + r.name + " must add a Last Minute Booking event (traiteTVToolsCalendarEvents)\r\n";
														AjouteDebug("room:" + r.name + " must add a Last Minute Booking event (traiteTVToolsCalendarEvents)");
														string nomSalle = gp.command2;
														int durationMinutes = 0;
														try
														{
															// An unparsable duration becomes 0, so the event
															// runs from now to the next quarter hour at most.
															durationMinutes = Int32.Parse(gp.command4);
														}
														catch { }
														Rapport += "try to create event for room=" + nomSalle + " duration=" + durationMinutes.ToString() + " min (traiteTVToolsCalendarEvents)\r\n";

														DateTime dt = DateTime.Now;
														// The start is now truncated to the minute. The end
														// is start plus the duration, rounded up to the next
														// quarter hour, and exact quarter hours are kept.
														// For example, now 10:07 plus 30 minutes gives
														// 10:37, which becomes 10:45; 10:50 becomes 11:00,
														// and at 23:50 the end rolls over to midnight of the
														// next day.
														DateTime startDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
														dt = startDate.AddMinutes(durationMinutes);
														DateTime endDate = dt;
														if (dt.Minute == 0)
														{
															endDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
														}
														if (dt.Minute > 0 && dt.Minute <= 15)
														{
															endDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 15, 0);
														}
														if (dt.Minute > 15 && dt.Minute <= 30)
														{
															endDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 30, 0);
														}
														if (dt.Minute > 30 && dt.Minute <= 45)
														{
															endDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 45, 0);
														}
														if (dt.Minute > 45)
														{
															dt = dt.AddHours(1);
															endDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0);
														}


														// A non-empty command5 supplies the booker's name
														// for the title, author and lastModifiedBy;
														// otherwise "TVTools" is used.
														string title="";
														if (gp.command5!="") {
															title = "Last Minute Booking by " + gp.command5;
														}
														else
														{
															title = "Last Minute Booking";
														}

														TVTRoomTVToolsEventBDD newOne = new TVTRoomTVToolsEventBDD();
														newOne.batId = bat.id;
														newOne.solId = t.idBElt;
														newOne.roomId = r.id;
														newOne.eventId = "";
														newOne.StartDate=new DateTime(startDate.Year,startDate.Month,startDate.Day,startDate.Hour,startDate.Minute,0);
														newOne.EndDate=new DateTime(endDate.Year,endDate.Month,endDate.Day,endDate.Hour,endDate.Minute,0);
														newOne.title = title;
														if (gp.command5!="") { 
															newOne.author = gp.command5;
															newOne.lastModifiedBy = gp.command5;
														}
														else { 
															newOne.author = "TVTools";
															newOne.lastModifiedBy = "TVTools";
														}
														// The database insert must come before
														// genereBookingFile, which reads the events back
														// from the database. force = true skips the
														// comparison with the saved file.
														myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventAddSQL(newOne);
														myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
														myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
														genereBookingFile(t, bat, r, true);
														refaitEvenementsFloorsTVTools(t, bat, r);

													}
													break;
												case 2:
													{
														Rapport += "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + " (traiteTVToolsCalendarEvents)\r\n";

														int minutes = 0;
														try
														{
															// An unparsable minute count becomes 0, so the end
															// is only rounded up to the quarter hour.
															minutes = Int32.Parse(gp.command5);
														}
														catch { }
														int eventID = 0;



														try
														{
															eventID = Int32.Parse(gp.command4);
														}
														catch { }
														if (eventID == 0)
														{
															Rapport += "cannot get appointment\r\n";
														}
														else
														{

															AjouteDebug("ajouter des minutes à un event  id=" + eventID.ToString() + " (traiteTVToolsCalendarEvents)");
															// Type 0 with a 1900 start date looks the event up
															// by its id. Only a null list is checked; an empty
															// list makes lb[0] throw, which the catch around the
															// switch logs as error1.
															List<TVTRoomTVToolsEventBDD> lb = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(eventID, "", 0, new DateTime(1900, 01, 01), 1);
															if (lb == null)
															{
																Rapport += "ajouter des minutes no event";
															}
															else
															{
																TVTRoomTVToolsEventBDD eventBDD = lb[0];
																// An event id that belongs to another room is
																// refused, so a job cannot change a different room's
																// booking.
																if (eventBDD.roomId != r.id)
																{
																	Rapport += "ajouter des minutes  not same room!";
																}
																else
																{
																	// The end is pushed by the given minutes, then
																	// rounded up to the quarter hour. For example, an
																	// end of 10:40 plus 10 gives 10:50, which becomes
																	// 11:00; 10:00 plus 15 stays at 10:15.
																	DateTime endDate = eventBDD.EndDate;
																	endDate = endDate.AddMinutes(minutes);

																	DateTime endDateArrondi = endDate;
																	if (endDate.Minute == 0)
																	{
																		endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
																	}
																	if (endDate.Minute > 0 && endDate.Minute <= 15)
																	{
																		endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 15, 0);
																	}
																	if (endDate.Minute > 15 && endDate.Minute <= 30)
																	{
																		endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 30, 0);
																	}
																	if (endDate.Minute > 30 && endDate.Minute <= 45)
																	{
																		endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 45, 0);
																	}
																	if (endDate.Minute > 45)
																	{
																		endDate = endDate.AddHours(1);
																		endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
																	}
																	Rapport += "Set end Time to " + endDateArrondi.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n";
																	eventBDD.EndDate = endDateArrondi;
																	myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(eventBDD);
																	myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
																	myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
																	genereBookingFile(t, bat, r, true);
																	refaitEvenementsFloorsTVTools(t, bat, r);
																}
															}
														}
													}
													break;
												case 3:
													{
														Rapport += "room:" + r.name + " must end event ID=" + gp.command4 + " (traiteTVToolsCalendarEvents)\r\n";
														AjouteDebug("room:" + r.name + " must end event ID=" + gp.command4 + " (traiteTVToolsCalendarEvents)");
														int eventID = 0;
														try
														{
															eventID = Int32.Parse(gp.command4);
														}
														catch { }
														if (eventID == 0)
														{
															Rapport += "cannot get appointment\r\n";
														}
														else
														{
															AjouteDebug("terminer un event  id=" + eventID.ToString());
															List<TVTRoomTVToolsEventBDD> lb = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(eventID, "", 0, new DateTime(1900, 01, 01), 1);
															if (lb == null)
															{
																Rapport += "terminer un event  no event";
															}
															else
															{
																TVTRoomTVToolsEventBDD eventBDD=lb[0];
																if (eventBDD.roomId != r.id)
																{
																	Rapport += "terminer un event  not same room!";
																}
																else
																{
																	// The end is set to now, truncated to the minute. If
																	// the event has not started yet, the end becomes
																	// start plus one minute, so it never falls before
																	// the start. For example, start 14:00 and now 13:20
																	// give an end of 14:01.
																	DateTime now = DateTime.Now;
																	now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
																	if (eventBDD.StartDate >now) {
																		now=eventBDD.StartDate.AddMinutes(1);
																	}
																	eventBDD.EndDate=now;
																	myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(eventBDD);
																	myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
																	myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
																	genereBookingFile(t, bat, r, true);
																	refaitEvenementsFloorsTVTools(t, bat, r);
																}
															}
														}


													}
													break;
												case 4:
													{
														Rapport += "room:" + r.name + " must delete event ID=" + gp.command4 + " (traiteTVToolsCalendarEvents)\r\n";
														AjouteDebug("room:" + r.name + " must delete event ID=" + gp.command4 + " (traiteTVToolsCalendarEvents)");
														int eventID = 0;
														try
														{
															eventID = Int32.Parse(gp.command4);
														}
														catch { }
														if (eventID == 0)
														{
															Rapport += "cannot get appointment\r\n";
														}
														else
														{
															AjouteDebug("deleteBookingEvent id=" + eventID.ToString());


															List<TVTRoomTVToolsEventBDD> lb = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(eventID, "", 0, new DateTime(1900, 01, 01), 1);
															if (lb == null)
															{
																Rapport += "deleteBookingEvent no event";
															}
															else
															{
																TVTRoomTVToolsEventBDD eventBDD = lb[0];
																if (eventBDD.roomId != r.id)
																{
																	Rapport += "deleteBookingEvent not same room!";
																}
																else
																{
																	// The building timestamp here uses the event's own
																	// batId; the one below uses the current building.
																	myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventDeleteSQL(eventID, "", 0);
																	myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
																	myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(eventBDD.batId);
																	// When the event has an author mail, a mail job file
																	// is written. The message always says the booking
																	// was cancelled for lack of confirmation 15 minutes
																	// after the start, whatever caused the delete.
																	if (eventBDD.authorMail != "")
																	{
																		GeneralParams GP = new GeneralParams();
																		CultureInfo culture = new CultureInfo("fr-FR");
																		string a = "Bonjour,<br/>";
																		a += "Votre réservation pour la salle " + r.name + "<br/>";
																		a += "du " + eventBDD.StartDate.ToString("yyyy-MM-dd HH:mm") + " au " + eventBDD.EndDate.ToString("yyyy-MM-dd HH:mm") + ",<br/>";
																		a += "Titre: " + eventBDD.title + ",<br/>";
																		a += "A été automatiquement annulée, suite à l'absence de confirmation de votre part 15mn après le début de la réunion.<br/>";
																		a += "<br/>";
																		a += "Mail généré automatiquement par le serveur TVTools";


																		//generate GUID filename;
																		Guid g;
																		g = Guid.NewGuid();
																		string filename2 = g.ToString();
																		// Only the part after the last dash of the GUID is
																		// kept to name the file mail_<part>.xml in the
																		// scanner's jobs folder.
																		int afterDash = filename2.LastIndexOf('-');
																		if (afterDash != -1)
																		{
																			filename2 = filename2.Substring(afterDash + 1);
																		}
																		string filename = myTVTHelper.TVToolsOptionsDir + "\\prive\\dotNET\\TVTSchedulerScanner\\jobs\\" + "mail" + "_" + filename2 + ".xml";
																		myTVTHelper.creeTousDirectory(filename);
																		// command3 is the recipient, and command1 the
																		// subject, using the signage name or else the room
																		// name. command2 is the HTML body and var7 is set to
																		// 1.
																		GP.command3 = eventBDD.authorMail;
																		string roomname = r.signageName;
																		if (roomname == "") roomname = r.name;
																		GP.command1 = "Annulation Réservation salle " + roomname;
																		GP.command2 = a;
																		GP.var7 = 1;
																		GP.write(filename);
																	}
																}
															}
															// These run whenever eventID is non-zero, even when
															// the event was not found or belongs to another
															// room, so the file is regenerated in those cases
															// too.
															myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
															myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
															genereBookingFile(t, bat, r, true);
															refaitEvenementsFloorsTVTools(t, bat, r);
														}
													}
													break;
												case 5:
													{
														Rapport += "must create a full event (traiteTVToolsCalendarEvents)\r\n";

														string location=gp.command2;
														Rapport += "startDate " + gp.command4 + " enddate" + gp.command5 + "\r\n";
														AjouteDebug("startDate " + gp.command4 + " enddate" + gp.command5);
														CultureInfo culture = new CultureInfo("fr-FR");
														// Dates must match day/month/year hour:minute with
														// literal slashes. A mismatch throws, the error is
														// logged through the catch around the switch, and no
														// event is created.
														DateTime startDate = DateTime.ParseExact(gp.command4, "dd'/'MM'/'yyyy HH:mm", culture);
														DateTime endDate = DateTime.ParseExact(gp.command5, "dd'/'MM'/'yyyy HH:mm", culture);
														string title="";
														string resname="";
														// command6 holds the title, optionally followed by ¤
														// and the booker's name, split at the first ¤. The
														// description and lastModifiedBy are set only when a
														// name is present.
														int afterResname = gp.command6.IndexOf('¤');
														if (afterResname != -1)
														{
															resname= gp.command6.Substring(afterResname + 1);
															title = gp.command6.Substring(0, afterResname);
														}
														else
														{
															title = gp.command6;
														}		

														Rapport += "room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + title + " (traiteTVToolsCalendarEvents)\r\n";
														AjouteDebug("room:" + r.name + " must create a full event: startDate=" + gp.command4 + " enddate=" + gp.command5 + " name=" + title + " (traiteTVToolsCalendarEvents)");

														TVTRoomTVToolsEventBDD newOne = new TVTRoomTVToolsEventBDD();
														newOne.batId = bat.id;
														newOne.solId = t.idBElt;
														newOne.roomId = r.id;
														newOne.eventId = "";
														newOne.StartDate = startDate;
														newOne.EndDate = endDate;
														newOne.title = title;
														newOne.location = location;
														if (resname!="") { 
															newOne.description="reserved by "+resname;
															newOne.lastModifiedBy = resname;

														}

														// With a configured zone, the parsed times are read
														// as wall-clock times in that zone and converted to
														// the server's local zone through UTC. SpecifyKind
														// makes sure ConvertTimeToUtc accepts the value with
														// the given source zone.
														if (t.btimezoneStd != "")
														{
															TimeZoneInfo fromTZ = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
															TimeZoneInfo toTZ = TimeZoneInfo.Local;
															if (fromTZ != null && toTZ != null)
															{
																newOne.StartDate = DateTime.SpecifyKind(newOne.StartDate, DateTimeKind.Unspecified);
																newOne.EndDate = DateTime.SpecifyKind(newOne.EndDate, DateTimeKind.Unspecified);
																
																//convert local to utc
																DateTime t2 = TimeZoneInfo.ConvertTimeToUtc(newOne.StartDate, fromTZ);
																newOne.StartDate = TimeZoneInfo.ConvertTimeFromUtc(t2, toTZ);

																t2 = TimeZoneInfo.ConvertTimeToUtc(newOne.EndDate, fromTZ);
																newOne.EndDate = TimeZoneInfo.ConvertTimeFromUtc(t2, toTZ);
															}
														}
													
														myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventAddSQL(newOne);
														myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
														myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
														genereBookingFile(t, bat, r, true);
														refaitEvenementsFloorsTVTools(t, bat, r);
													}
													break;
												case 6:
													{
														Rapport += "room:" + r.name + " must add " + gp.command5 + " minutes for appointment ID=" + gp.command4 + " arrondi=" + gp.command6 + " (traiteTVToolsCalendarEvents)\r\n";

														int minutes = 0;
														// Unparsable minutes or rounding fall back to 0.
														// Rounding 0 keeps the shifted end exactly as
														// computed.
														int arrondi = 0;
														try
														{
															minutes = Int32.Parse(gp.command5);
														}
														catch { }
														try
														{
															arrondi = Int32.Parse(gp.command6);
														}
														catch { }
														int eventID = 0;


														try
														{
															eventID = Int32.Parse(gp.command4);
														}
														catch { }
														if (eventID == 0)
														{
															Rapport += "cannot get appointment\r\n";
														}
														else
														{

															AjouteDebug("terminer un event  id=" + eventID.ToString());
															List<TVTRoomTVToolsEventBDD> lb = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(eventID, "", 0, new DateTime(1900, 01, 01), 1);
															if (lb == null)
															{
																Rapport += "terminer un event  no event";
															}
															else
															{
																TVTRoomTVToolsEventBDD eventBDD = lb[0];
																if (eventBDD.roomId != r.id)
																{
																	Rapport += "terminer un event  not same room!";
																}
																else
																{
																	DateTime endDate = eventBDD.EndDate;
																	endDate = endDate.AddMinutes(minutes);
																	DateTime endDateArrondi = endDate;
																	// A rounding of 15 uses the same quarter-hour table
																	// as codes 1 and 2. Any other value rounds the
																	// minute up to a multiple of it. For example,
																	// rounding 10 with an end of 10:43 gives
																	// (43+9)/10*10 = 50, so 10:50. An end of 10:55 gives
																	// 60, which becomes 11:00.
																	if (arrondi != 0)
																	{
																		if (arrondi == 15)
																		{
																			if (endDate.Minute == 0)
																			{
																				endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
																			}
																			if (endDate.Minute > 0 && endDate.Minute <= 15)
																			{
																				endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 15, 0);
																			}
																			if (endDate.Minute > 15 && endDate.Minute <= 30)
																			{
																				endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 30, 0);
																			}
																			if (endDate.Minute > 30 && endDate.Minute <= 45)
																			{
																				endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 45, 0);
																			}
																			if (endDate.Minute > 45)
																			{
																				endDate = endDate.AddHours(1);
																				endDateArrondi = new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, 0, 0);
																			}
																		}
																		else {
																			//tout ce qui n est pas 15 minutes
																			int diff=(((int)endDate.Minute+arrondi-1)/arrondi) *arrondi;
																			if (diff >= 60) { 
																				endDate=endDate.AddHours(1);
																				diff=diff-60;
																			}
																			endDateArrondi=new DateTime(endDate.Year, endDate.Month, endDate.Day, endDate.Hour, diff, 0);
																		}
																	}
																	if (p.modeDebug) AjouteDebug("Set end Time to " + endDateArrondi.ToString("yyyy-MM-dd HH:mm:ss"));
																	eventBDD.EndDate = endDateArrondi;
																	myTVTHelper.TVT.tvtEVW.TVTRoomTVToolsEventUpdateSQL(eventBDD);
																	myTVTHelper.TVT.tvtEVW.RoomUpdateLastModifiedEventSQL(r.id);
																	myTVTHelper.TVT.tvtEVW.BatimentUpdateLastModifiedEventSQL(bat.id);
																	genereBookingFile(t, bat, r, true);
																	refaitEvenementsFloorsTVTools(t, bat, r);
																}
															}
														}
													}
													break;

                                                case 7:
                                                    {
                                                        // Code 7 only records the confirmation for command4
                                                        // under the tools folder. It changes no event and
                                                        // does not regenerate the file.
                                                        ajouteConfirmation(r.id, gp.command4, myTVTHelper.TVT.TVToolsDir);
                                                    }
                                                    break;

											}
										}
									}
								}
								catch (Exception xx)
								{
									// A failure in one job is logged and stored in error, and
									// processing moves on to the next entry in gpl.
									error = "traiteTVToolsCalendarEvents" + " error1:" + xx.Message;
									Rapport += "traiteTVToolsCalendarEvents" + " error1:" + xx.Message + "\r\n";
									AjouteDebug("traiteTVToolsCalendarEvents" + " error1:" + xx.Message);
								}
							}
						}
                    }
                }
            }
            catch (Exception xx1)
            {
                AjouteDebug("traiteTVToolsCalendarEvents Exception: " + xx1.Message);
            }


            // These run after every call, even when no job matched or an exception was caught.
            r.change = 0;
            r.lastEWSDate = DateTime.Now;
            return retour;
        }
	}
}
