using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using QuaviZo.booking;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// The booking of one building for the web pages (kept on the view bag): its rooms as
    /// Products with their events over nbreJour days from the given date, and the event calls
    /// handed to the booking engine in web mode.
    /// </summary>
    public class myBookingModel
    {
        public RDV rdv { get; set; }
        public List<Product> Products { get; set; }
        public DateTime lastModified { get; set; } = new DateTime(1900, 1, 1);
        public string cb_bookingName { get; set; } = "";

        private string localDir = "";

        /// <summary>
        /// Loads the booking data of building batimentId of the booking element reservationName
        /// (ThreadWorker.loadDatas) and lists its rooms holding at least attendeesNum people (with
        /// video conference when visio is not 0). Titles are shown when mustShowTitle, authors when
        /// author; otherwise only on userName's own events. filtre is 0 in every caller.
        /// </summary>
        public myBookingModel(DateTime dt, string reservationName, string localDir, int attendeesNum, int visio, int filtre, string userEmail,
            int batimentId, bool mustShowTitle, bool author, string userName, int nbreJour)
        {
            this.localDir = localDir;
            cb_bookingName = reservationName;
            rdv = ThreadWorker.Instance.loadDatas(reservationName, batimentId, localDir);
            if (rdv == null)
            {
                myViewBag.AjouteDebug("myBookingModel cannot load booking " + reservationName + " batiment=" + batimentId);
                return;
            }
            lastModified = rdv.lastModified;
            if (nbreJour < 1) nbreJour = 1;
            DateTime start = new DateTime(dt.Year, dt.Month, dt.Day);
            DateTime end = start.AddDays(nbreJour);
            Products = new List<Product>();
            foreach (Room r in rdv.bat.Rooms)
            {
                if (attendeesNum > 0 && r.capacity < attendeesNum) continue;
                if (visio != 0 && (r.Flags1 & 0x0001) == 0) continue;
                Product p = new Product();
                p.Id = r.id;
                p.room_name = r.name;
                p.batiment_name = rdv.bat.name;
                p.nbrePlaces = r.capacity;
                p.description = r.informations;
                p._StartDate = start;
                p._EndDate = end;
                p.lastModifed = rdv.lastModified;
                if ((r.Flags1 & 0x0001) != 0) p.visio = "checked";
                if ((r.Flags1 & 0x0002) != 0) p.projector = "checked";
                if ((r.Flags1 & 0x0004) != 0) p.IWhiteboard = "checked";
                if ((r.Flags1 & 0x0008) != 0) p.Screen = "checked";
                if ((r.Flags1 & 0x0010) != 0) p.Computer = "checked";
                p.imageURL = r.logo != "" ? "../Content/Images/room_" + r.id + Path.GetExtension(r.logo) : "";
                p.events = new List<PEvents>();
                TVTBooking tb;
                if (rdv.roomBookings.TryGetValue(r.id, out tb) && tb.TVTRoomEvents != null)
                {
                    foreach (TVTRoomEvent re in tb.TVTRoomEvents)
                    {
                        if (re.endTime <= start || re.startTime >= end) continue;
                        bool own = userName != "" && re.author == userName;
                        PEvents ev = new PEvents();
                        ev._StartDate = re.startTime;
                        ev._EndDate = re.endTime;
                        ev.id = re.idEvent;
                        ev.status = re.status;
                        ev.linked = re.linked;
                        ev.doNotShow = re.doNotShow;
                        ev.anonymous = re.anonymous;
                        ev.attachment2 = re.attachment2;
                        if (mustShowTitle || own) ev.title = re.name;
                        if (author || own) ev.author = re.author;
                        p.events.Add(ev);
                    }
                }
                Products.Add(p);
            }
        }

        /// <summary>
        /// The room of the building with that id (null when there is none).
        /// </summary>
        public Room getRoomFromRoomID(int roomId)
        {
            if (rdv == null || rdv.bat == null) return null;
            return rdv.bat.Rooms.Find(x => x.id == roomId);
        }

        /// <summary>
        /// The length in minutes (at most 60) a new event of room r can have from dt: dt moves to
        /// the end of an event it falls in, and the time runs up to the next event.
        /// </summary>
        public int getDureeNouvelEvenement(Room r, ref DateTime dt)
        {
            List<TVTRoomEvent> evs = roomEvents(r.id);
            evs.Sort((a, b) => a.startTime.CompareTo(b.startTime));
            foreach (TVTRoomEvent e in evs)
            {
                if (e.startTime <= dt && e.endTime > dt) dt = e.endTime;
            }
            DateTime limit = dt.AddMinutes(60);
            foreach (TVTRoomEvent e in evs)
            {
                if (e.startTime >= dt && e.startTime < limit) limit = e.startTime;
            }
            return (int)limit.Subtract(dt).TotalMinutes;
        }

        /// <summary>
        /// Creates (or changes) the event rev in its room's calendar through the booking engine.
        /// Unless rev.mustDoIt, an event of the room overlapping it (other than itself) refuses it.
        /// Returns "ID:&lt;event id&gt;" when the calendar took it, else an error text.
        /// </summary>
        public async Task<string> verifieEvent(TVTRoomEventBDD rev)
        {
            Room r = getRoomFromRoomID(rev.roomId);
            if (r == null) return "Error: unknown room " + rev.roomId;
            if (!rev.mustDoIt)
            {
                foreach (TVTRoomEvent e in roomEvents(r.id))
                {
                    if (e.idEvent != "" && e.idEvent == rev.eventId) continue;
                    if (e.startTime < rev.EndDate && e.endTime > rev.StartDate) return "Error: room not available";
                }
            }
            bookingSystem bs = (bookingSystem)ThreadWorker.Instance.getBookingSystem(localDir);
            string id = await bs.creeEvent(rdv.Be, rdv.bat, r, rev);
            if (string.IsNullOrEmpty(id)) return "Error: the calendar did not take the event";
            return "ID:" + id;
        }

        /// <summary>
        /// The event my (roomId, eventId) as its room's calendar holds it, through the booking
        /// engine; null when it cannot be read.
        /// </summary>
        public async Task<TVTRoomEventBDD> getEvent(TVTRoomEventBDD my, int recurrenceMode)
        {
            Room r = getRoomFromRoomID(my.roomId);
            if (r == null) return null;
            bookingSystem bs = (bookingSystem)ThreadWorker.Instance.getBookingSystem(localDir);
            return await bs.getEvent(rdv.Be, rdv.bat, r, my, recurrenceMode);
        }

        /// <summary>
        /// Deletes the event from its room's calendar through the booking engine; the engine's
        /// answer, or an error text for an unknown room.
        /// </summary>
        public async Task<string> deleteEventASync(int roomId, string eventId)
        {
            Room r = getRoomFromRoomID(roomId);
            if (r == null) return "Error: unknown room " + roomId;
            bookingSystem bs = (bookingSystem)ThreadWorker.Instance.getBookingSystem(localDir);
            return await bs.deleteEventASync(rdv.Be, rdv.bat, r, eventId);
        }

        private List<TVTRoomEvent> roomEvents(int roomId)
        {
            TVTBooking tb;
            if (rdv != null && rdv.roomBookings.TryGetValue(roomId, out tb) && tb.TVTRoomEvents != null) return new List<TVTRoomEvent>(tb.TVTRoomEvents);
            return new List<TVTRoomEvent>();
        }
    }
}
