using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using QuaviZo.booking;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// The booking part of ThreadWorker (Instance and mySendMail are in Helper/ThreadWorker.cs):
    /// the booking engine in web mode (one per local folder) and the booking data it has written.
    /// </summary>
    public partial class ThreadWorker
    {
        private Dictionary<string, object> engines = new Dictionary<string, object>();

        /// <summary>
        /// The TVTools folder of the application (configuration BraraLinDir).
        /// </summary>
        private static string getTVToolsDir()
        {
            configuration c = HttpContext.Current?.Application["Configuration"] as configuration;
            return c == null ? "" : c.BraraLinDir;
        }

        /// <summary>
        /// The booking engine in web mode (mode 1) over localDir, made once per folder (a
        /// bookingSystem, an internal type of the core, hence object here).
        /// </summary>
        internal object getBookingSystem(string localDir)
        {
            lock (_syncLock)
            {
                object bs;
                if (!engines.TryGetValue(localDir, out bs) || bs == null)
                {
                    bs = new bookingSystem(getTVToolsDir(), localDir, 1);
                    engines[localDir] = bs;
                }
                return bs;
            }
        }

        /// <summary>
        /// The booking element whose file name (without extension) is reservationName, or whose
        /// id is n for "ID:n".
        /// </summary>
        internal TVTBookingElt findBookingElt(object engine, string reservationName)
        {
            bookingSystem bs = (bookingSystem)engine;
            if (bs == null || bs.p == null || bs.p.TVTBookingElts == null) return null;
            int id = 0;
            if (reservationName.StartsWith("ID:")) int.TryParse(reservationName.Substring(3), out id);
            foreach (TVTBookingElt t in bs.p.TVTBookingElts)
            {
                if (id != 0 && t.idBElt == id) return t;
                if (id == 0 && string.Equals(Path.GetFileNameWithoutExtension(t.filename.Replace('\\', '/')), reservationName, StringComparison.OrdinalIgnoreCase)) return t;
            }
            return null;
        }

        /// <summary>
        /// "ID:n" → the file name (without extension) of booking element n; the name itself when
        /// no element has that id.
        /// </summary>
        public string getBookingFilenameFromID(string reservationName)
        {
            foreach (object bs in new List<object>(engines.Values))
            {
                TVTBookingElt t = findBookingElt(bs, reservationName);
                if (t != null) return Path.GetFileNameWithoutExtension(t.filename.Replace('\\', '/'));
            }
            return reservationName;
        }

        /// <summary>
        /// The booking data of building batimentId of the booking element reservationName: the
        /// room files written by the booking engine under TVToolsDir\misc\booking. Null when the
        /// element or the building is unknown.
        /// </summary>
        public RDV loadDatas(string reservationName, int batimentId, string localDir)
        {
            bookingSystem bs = (bookingSystem)getBookingSystem(localDir);
            TVTBookingElt be = findBookingElt(bs, reservationName);
            if (be == null) return null;
            Batiment bat = null;
            foreach (Batiment b in be.Batiments)
            {
                if (b.id == batimentId || (batimentId == 0 && bat == null)) bat = b;
            }
            if (bat == null) return null;
            RDV rdv = new RDV();
            rdv.Be = be;
            rdv.bat = bat;
            DateTime now = DateTime.Now;
            rdv.startDate = new DateTime(now.Year, now.Month, now.Day);
            rdv.endDate = rdv.startDate.AddDays(be.nbreJours > 0 ? be.nbreJours : 1);
            string dir = bs.myTVTHelper.TVT.TVToolsDir + "\\misc\\booking\\";
            foreach (Room r in bat.Rooms)
            {
                string f = dir + r.id.ToString() + ".xml";
                if (!File.Exists(f)) continue;
                TVTBooking tb = new TVTBooking().load(f);
                if (tb == null) continue;
                rdv.roomBookings[r.id] = tb;
                if (tb.lastModified > rdv.lastModified) rdv.lastModified = tb.lastModified;
                if (tb.startDate != DateTime.MinValue && tb.startDate < rdv.startDate) rdv.startDate = tb.startDate;
                if (tb.endDate > rdv.endDate) rdv.endDate = tb.endDate;
            }
            return rdv;
        }
    }
}
