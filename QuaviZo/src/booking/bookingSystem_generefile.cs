/*
 * Builds the booking snapshot for one room and saves it as "<room id>.xml" in the booking folder.
 * genereBookingFile copies connection and day-count settings from the booking config onto the
 * Room, loads the room's single events and recurring occurrences from the database, converts them
 * to TVTRoomEvent and fills the room infos. It then hands the TVTBooking to gereSaveEvents.
 * gereSaveEvents compares the new snapshot with the last saved file unless forced, and writes only
 * when they differ or no file exists. After a write it notifies the room and processes visitors.
 * Exceptions in either method are caught and only logged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32.SafeHandles;
using System.Security.Principal;
using QuaviZo.sources;
using QuaviZo.Helper;
using System.IO;
using System.Security.Cryptography;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        private void genereBookingFile(TVTBookingElt t, Batiment bat,Room r,bool force)
        {
            try
            {
				AjouteDebug("genereBookingFile:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);
				// A room whose calendarName is "doNot" gets no file, and its saved file is left as
				// it is.
				if (r.calendarName=="doNot")return;

				AjouteDebug("genereBookingFile Exchange for config:" + t.filename + " for batiment:" + bat.name + " for room:" + r.name);
                TVTBooking b = new TVTBooking();
                DateTime dt = DateTime.Now;

                // The window starts at midnight today and ends nbj days later, with nbj at least
                // 2. For example, nbreJours 0 or 1 gives an end at midnight two days from now.
                b.startDate = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                int nbj = t.nbreJours;
                if (nbj < 2) nbj = 2;
                b.endDate = b.startDate.AddDays(nbj);
                // The IPX800 URL, user and password are encrypted and copied only when a URL is
                // configured; otherwise the booking keeps its default values.
                if (bat.IPX800URL != "") { 
                    b.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    b.IPX800User = encryptStringAndroid(bat.IPX800User);
                    b.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }
				bool useParfs = false;
				// A non-empty Exchange 2007 URL takes precedence and sets exchange2007Mode;
				// otherwise the 2010 URL is used. This method only ever sets the flag to true.
				if (t.exchange2007URL != null && t.exchange2007URL != "")
				{
					r.url = t.exchange2007URL;
					r.exchange2007Mode = true;
				}
				else
				{
					r.url = t.exchange2010URL;
				}
                // Room-level credentials win over the config. The password and crypted password
                // are taken from the config together, and only when the room has neither.
                if (r.user == "")
                {
                    r.user = t.user;
                }
                if (r.password == "" && r.cryptedPassword == "")
                {
                    r.password = t.password;
                    r.cryptedPassword = t.cryptedPassword;
                }
                r.nbreJour = t.nbreJours;
                r.nbreJour1 = t.nbreJours1;
                r.nbreJour2 = t.nbreJours2;
                // Only nbreJour is raised to a minimum of 2; nbreJour1 and nbreJour2 are copied
                // unchanged.
                if (r.nbreJour < 2) r.nbreJour = 2;
                // hasParfs is only switched on here, never cleared.
                if (r.parfs || r.parfsNot)
                {
                    useParfs = true;
                }
                if (useParfs)
                {
					r.hasParfs = true;
                }
				// The event list is rebuilt from scratch on every call, so no events from an
				// earlier run remain.
				r.tvtr = new List<TVTRoomEvent>();
				r.bp = null;



				AjouteDebug("genereBookingFile for config name" + r.name + " id=" + r.id.ToString() + " startDate=" + b.startDate.ToShortDateString() + " " + b.startDate.ToShortTimeString() + " to " + b.endDate.ToShortDateString() + " " + b.endDate.ToShortTimeString());
				// Bits 17 and 21 of Flags1 are read once here and applied to every event passed to
				// getTVTRoomEvent.
				bool hideOrganizerPanel = getBitFromValue(t.Flags1, 17);
				bool ignoreReadOnly = getBitFromValue(t.Flags1, 21);

				//chercher les TimeZone
				TimeZoneInfo fromTZ = null;
				TimeZoneInfo toTZ = null;
				// When a standard time zone id is configured, events are converted from that zone
				// to the server's local zone. Otherwise both zones stay null. An unknown id makes
				// FindSystemTimeZoneById throw, which aborts the whole generation through the
				// outer catch.
				if (t.btimezoneStd != "")
				{
					fromTZ = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
					toTZ = TimeZoneInfo.Local;
				}




				//TVTools
				int NumberOfDays = r.nbreJour;
				if (NumberOfDays == 0) NumberOfDays = 1;
				r.tvtr = new List<TVTRoomEvent>();

				// Single events are fetched with type 6 and recurring occurrences with type 4,
				// both over NumberOfDays from midnight today.
				List<TVTRoomTVToolsEventBDD> tvtToolsEventsList = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(r.id, "", 6, b.startDate, NumberOfDays);
				List<TVTRoomTVToolsEventRecurBDD> lROTB = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(r.id, 4, b.startDate, NumberOfDays);
				if (lROTB != null && lROTB.Count>0)
				{
					if (tvtToolsEventsList == null) tvtToolsEventsList = new List<TVTRoomTVToolsEventBDD>();
					// Each occurrence is turned into a full event by loading its master event by
					// eventId and copying it with the occurrence's own start and end. The counter
					// is stored negated and recurrenceType is set to 2. An occurrence whose master
					// is not found is dropped.
					for (int j = 0; j < lROTB.Count; j++)
					{
						List<TVTRoomTVToolsEventBDD> l = myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(lROTB[j].eventId, "", 0, dt, 1);
						if (l != null && l.Count > 0)
						{
							TVTRoomTVToolsEventBDD eventX = l[0].copie();
							eventX.StartDate = lROTB[j].StartDate;
							eventX.EndDate = lROTB[j].EndDate;
							int comp1 = (int)-lROTB[j].compteur;
							eventX.compteur = comp1;
							eventX.recurrenceType = 2;
							eventX.recurringEventId = lROTB[j].eventId;
							
							tvtToolsEventsList.Add(eventX);
						}

					}
				}
				if (tvtToolsEventsList != null && tvtToolsEventsList.Count > 0)
				{
					// Events are sorted using the event type's own comparison, so r.tvtr follows
					// that order.
					tvtToolsEventsList.Sort();
					AjouteDebug("genereBookingFile event count=" + tvtToolsEventsList.Count);
					for (int ii = 0; ii < tvtToolsEventsList.Count; ii++)
					{

						TVTRoomEvent tvtre = getTVTRoomEvent(r, tvtToolsEventsList[ii], hideOrganizerPanel, ignoreReadOnly, fromTZ ,toTZ);
						r.tvtr.Add(tvtre);
					}
				}
				else
				{
					AjouteDebug("genereBookingFile no event");
				}

				b.rlu = t.rlu;
				//remplir les RoomInfos
				if (bat.Rooms.Count > 1)
				{
					for (int i1 = 0; i1 < bat.Rooms.Count; i1++)
					{
						TVTRoomInfo i = bat.Rooms[i1].copieRI(0);
						
						b.TVTRoomInfos.Add(i);
					}
				}
				else
				{
					TVTRoomInfo i = r.copieRI(0);
					b.TVTRoomInfos.Add(i);
				}

                //remplir les RoomEvents si il y en a
                if (r.tvtr.Count > 0)
                {
                    // lastModified is raised to the room's value only when the room has at least
                    // one event.
                    if (b.lastModified<r.lastModified) {
                        b.lastModified=r.lastModified;
                    }

					//remplir seulement les nbreJours qui nous interessent
					dt = DateTime.Now;
					dt = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
					dt = dt.AddDays(r.nbreJour);

					for (int i = 0; i < r.tvtr.Count; i++)
					{
						if (r.tvtr[i].startTime < dt) b.TVTRoomEvents.Add(r.tvtr[i]);
					}
                }
                gereSaveEvents(t, r, b, force);

			}
            catch (Exception xx)
            {
                // Any exception here skips gereSaveEvents, so the previous file stays on disk.
                AjouteDebug("chercheEvenements Exception: " + xx.Message);
            }

			
		}

		/// <summary>
		/// The saved file is TVToolsDir\misc\booking\&lt;room id&gt;.xml. Logo, flags and
		/// calendarNum are copied from the config before the comparison, so a change in any of them
		/// can trigger a save.
		/// </summary>
		private void gereSaveEvents(TVTBookingElt Be,Room r,TVTBooking b,bool force)
        {
            string filename = r.id.ToString() + ".xml";

			try
            {
                b.logo = Be.logo;
				b.flags = Be.flags;

				b.calendarNum = Be.calendarNum;



				string tvtoolsDir=myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\" + filename;
				myTVTHelper.TVT.creeTousDirectory(tvtoolsDir);
                AjouteDebug("gereSaveEvents filename=" + filename + " for room=" + r.name);
                bool doSave=true;
                if (!force) { 
					TVTBooking lastSaved=new TVTBooking();
					// Without force, a missing or unreadable previous file leaves doSave true, so
					// the snapshot is written.
					if (!File.Exists(tvtoolsDir))
					{
						AjouteDebug("gereSaveEvents:No old calendar file (1)" + tvtoolsDir);
					}
					else
					{
						lastSaved = lastSaved.load(tvtoolsDir);
						if (lastSaved != null)
						{
							string answer1 = "";
							// When compare reports the two snapshots as equal, nothing is written,
							// the room is not notified and r.lastSaved is not updated.
							if (lastSaved.compare(b, ref answer1))
							{
								doSave = false;
							}
							else
							{
								AjouteDebug("gereSaveEvents! pas les mêmes! " + answer1);
							}

						}
						else
						{
							AjouteDebug("gereSaveEvents: No old calendar file " + tvtoolsDir);
						}
					}
              }
              // Be.b always holds the newest snapshot, even when the file is not rewritten.
              Be.b = b;
                if (doSave)
                {
					AjouteDebug("gereSaveEvents filename= " + filename + " Not same events for room=" + r.name + ". Events count=" + b.TVTRoomEvents.Count +" tvt="+ r.tvtr.Count);
					// The time zone fields are filled only after the comparison, just before
					// writing.
					Be.metArgument();
					AjouteDebug("gereSaveEvents name2=" + Be.filename + " param1=" + Be.Param1);
					b.timeZone2 = Be.btimezone;
					b.timeZoneID = Be.btimezoneStd;
					b.timeZoneIANA = Be.btimezoneIANA;
					b.write(tvtoolsDir);


					// Only after a successful write are the room notified, lastSaved stamped and
					// the visitor processing run for this room id.
					avertirRoom(Be, r.id);
                    r.lastSaved = DateTime.Now;
					ProcessRENMEVIAVisiteurs(r.id);



				}
                else
                {
                }


            }
            catch (Exception xx)
            {
                AjouteDebug("gereSaveEvents Exception: " + xx.Message);
            }
           
        }
    }



}
