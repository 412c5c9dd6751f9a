/*
 * Serves the booking screens of a room reservation front end: it returns a site's rooms with their
 * events over a day, work week, week or month window, room occupancy and sensor states,
 * last-modified stamps the client can poll, and the list of sites, and it saves room settings.
 * Private helpers add, copy or delete sites and add rooms by sending a TVTBookingElt to
 * TVTBookingUpdate. Each public entry point gets the per-user myViewBag from getViewBag(true),
 * calls setUserTVTBookingElt when setTVTBookingElt is false, and checks site or room access before
 * touching data. When tvtBookingElt.mode is 6, data is read straight from SQL and turned into
 * products by transformeTVTRoomTVToolsEventBDDToProduct; other modes go through myBookingModel or
 * a ThreadWorker RDV. Writes are followed by a saveFile of reloadBooking.txt, and the add and
 * delete helpers also refresh the view bag's booking element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Builds one Product for a room over the window that starts at dt and lasts nbreJour days,
        /// used only in the mode 6 path of getBookingDatas2. mustAddTitle and mustAddAuthor decide
        /// whether every event keeps its title and author, or only events whose author matches the
        /// author name. Any exception is logged and null is returned, which the caller skips.
        /// </summary>
        private Product transformeTVTRoomTVToolsEventBDDToProduct(myViewBag v, string path,
            Batiment Bat, Room r, DateTime dt, int nbreJour, bool mustAddTitle, string author, bool mustAddAuthor)
        {
            try
            {
                Product p = new Product();
                p.Id = r.id;
                p.batiment_name=Bat.name;
                p.room_name = r.name;
                p.nbrePlaces = r.capacity;
                p.description = r.informations;
                // lastModifed gets a fixed placeholder here; getBookingDatas2 reports change time
                // from the site's lastModifiedEvent instead.
                p.lastModifed = new DateTime(1900, 1, 1); ;
                p.path = path;
                p._StartDate = dt;
                // _EndDate is always one day after dt, even when nbreJour covers a week or a
                // month.
                p._EndDate = dt.AddDays(1);
                // Each bit of Flags1 sets one equipment field to "checked", so a value of 0x0003
                // sets both visio and projector and leaves the other three unset.
                if ((r.Flags1 & 0x0001) != 0) p.visio = "checked";
                if ((r.Flags1 & 0x0002) != 0) p.projector = "checked";
                if ((r.Flags1 & 0x0004) != 0) p.IWhiteboard = "checked";
                if ((r.Flags1 & 0x0008) != 0) p.Screen = "checked";
                if ((r.Flags1 & 0x0010) != 0) p.Computer = "checked";
                string logopath = r.logo;
                // The client image URL is built from the room id plus the extension of the stored
                // logo path, so room 12 with a logo ending in ".png" gets
                // "../Content/Images/room_12.png".
                if (logopath != "")
                {
                    string ext = Path.GetExtension(logopath);
                    p.imageURL = "../Content/Images/room_" + r.id + ext;
                    AjouteDebug("transformeTVTRoomTVToolsEventBDDToProduct P4 logo=" + p.imageURL);
                }
                else
                {
                    p.imageURL = "";
                }

                List<TVTRoomTVToolsEventBDD> res = null;
                List<TVTRoomTVToolsEventRecurBDD> res2 = null;
                // Two queries follow: plain events for the room and window, and recurring
                // occurrences. Their outputs are merged into res.
                res = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(r.id, "", 6, dt, nbreJour);
                res2 = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsRecurSQL(r.id, 4, dt, nbreJour);
                if ((res2 != null) && (res2.Count > 0))
                {
                    // The list is created here when there are recurring occurrences but no plain
                    // events, so the recurring ones still have somewhere to go.
                    if (res == null) res = new List<TVTRoomTVToolsEventBDD>();
                    for (int i = 0; i < res2.Count; i++)
                    {
                        // For each occurrence, the parent event is loaded by its eventId, and only
                        // the first row is used as a template for the occurrence.
                        List<TVTRoomTVToolsEventBDD> res22 = v.myTVTHelper.TVT.tvtEVW.getTVTRoomTVToolsEventsSQL(res2[i].eventId, "", 0, dt, 1);
                        if ((res22 != null) && (res22.Count > 0))
                        {
                            // copie() is used so that changing dates and counters on e22 does not
                            // change the row returned by the query.
                            TVTRoomTVToolsEventBDD e22 = res22[0].copie();
                            e22.StartDate = res2[i].StartDate;
                            e22.EndDate = res2[i].EndDate;
                            // The occurrence counter is negated so its id differs in sign from
                            // plain events: an occurrence with compteur 15 gets the id "-15".
                            // recurrenceType 2 and recurringEventId link it back to its parent.
                            int compteurf = -res2[i].compteur;
                            e22.compteur = compteurf;
                            e22.recurrenceType = 2;
                            e22.recurringEventId = res2[i].eventId;
                            res.Add(e22);
                        }
                    }
                }

                if (res != null && res.Count > 0)
                {
                    p.events = new List<PEvents>();
                    for (int i = 0; i < res.Count; i++)
                    {
                        TVTRoomTVToolsEventBDD re = res[i];
                        AjouteDebug("re.room_name =" + re.roomId +
                            " attachment2=" + re.attachment2 + " title=" + re.title);
                        PEvents ev2 = new PEvents();
                        ev2._StartDate = re.StartDate;
                        ev2._EndDate = re.EndDate;
                        // When titles are not forced on, the title is copied only if the author
                        // name is not empty and matches. Otherwise ev2.title stays at the PEvents
                        // default.
                        if (mustAddTitle)
                        {
                            ev2.title = re.title;
                        }
                        else
                        {
                            if (author != "")
                            {
                                if (ev2.author == author || re.author == author)
                                {
                                    ev2.title = re.title;
                                }
                            }
                        }
                        // The event id sent to the client is the counter as text, which is
                        // negative for recurring occurrences.
                        ev2.id = re.compteur.ToString();
                        ev2.status = re.status;
                        ev2.linked = re.linked;
                        ev2.doNotShow = re.doNotShow;
                        ev2.anonymous = re.anonymous;
                        ev2.attachment2 = re.attachment2;
                        // The same forced-or-matching rule as for the title decides whether the
                        // author name is exposed.
                        if (mustAddAuthor)
                        {
                            ev2.author = re.author;
                        }
                        else
                        {
                            if (author != "")
                            {
                                if (re.author == author)
                                {
                                    ev2.author = re.author;
                                }
                            }
                        }
                        p.events.Add(ev2);
                    }
                }
                return p;
            }
            catch (Exception ee)
            {
                AjouteDebug("transformeTVTRoomTVToolsEventBDDToProduct Exception error:" + ee.Message.ToString());
            }
            return null;
        }

        [System.Web.Http.Authorize]
        [HttpPost]
        public bookingDatas getBookingDatas2(bookingParameters param)
        {
            // Most early failures return this object with error set, so the client gets a message
            // rather than an empty response.
            bookingDatas b = new bookingDatas();
            myViewBag v = getViewBag(true);
            if (v == null)
            {
                b.error = "no viewbag";
                return b;
            }
            if (v.userEmail == "")
            {
                b.error = "no user email";
                return b;
            }

            if (param == null)
            {
                AjouteDebug("getBookingDatas param is null!");
                b.error = "bookingParameters is null";
                return b;
            }

            if (v.tvtUser == null)
            {
                AjouteDebug("getBookingDatas no user!");
                b.error = "error";
                return b;
            }
            // The booking element is loaded on demand into the view bag; the same check-then-load
            // step opens every entry point that needs tvtBookingElt.
            if (!v.setTVTBookingElt) setUserTVTBookingElt(v);
            if (v.tvtBookingElt == null)
            {
                AjouteDebug("getBookingDatas2 v.tvtBookingElt is null!!");
                b.error = "v.tvtBookingElt is null";
                return b;
            }
            try
            {
                if (!verifyIfBatimentIsAccessible(v, param.batimentId))
                {
                    AjouteDebug("getBookingDatas2 not authorized for batiment id=" + param.batimentId);
                    // Unlike the checks above, an inaccessible site returns null rather than an
                    // error object.
                    return null;
                }
                DateTime dt = DateTime.Now;
                int nbreJour = 1;
                // param.date must be in dd/MM/yyyy form. If parsing fails, the failure is logged
                // and dt stays at the current time.
                if (param.date != null && param.date != "")
                {
                    try
                    {
                        CultureInfo fc = new CultureInfo("fr-FR");
                        dt = DateTime.ParseExact(param.date, "dd/MM/yyyy",fc);
                    }
                    catch (Exception ee)
                    {
                        AjouteDebug("getBookingDatas2 Exception error in date parse:" + ee.Message.ToString());
                    }
                }
                // DayOfWeek counts Sunday as 0, so subtracting 1 and wrapping mod 7 makes Monday
                // 0. For a Sunday this gives (0-1+7)%7 = 6, and monday lands six days earlier; for
                // a Wednesday (3) it gives 2.
                int dayNumber = ((int)dt.DayOfWeek - 1 + 7) % 7;
                DateTime monday = dt.Date.AddDays(-dayNumber);
                AjouteDebug("getBookingDatas2 monday=" + monday.ToLongDateString() + " param.dateMode=" + param.dateMode);
                switch (param.dateMode)
                {
                    case 1://WorkWeek:
                        dt = monday;
                        nbreJour = 5;
                        break;
                    case 2://Week:
                        dt = monday;
                        nbreJour = 7;
                        break;
                    // Month mode starts on the 1st and covers every day of that month, so a 30-day
                    // month gives nbreJour 30.
                    case 3://Month:
                        dt = new DateTime(dt.Year, dt.Month, 1);
                        nbreJour = DateTime.DaysInMonth(dt.Year, dt.Month);
                        break;
                    // Any dateMode other than 1, 2 or 3 shows a single day starting at midnight of
                    // dt.
                    default://WorkDay
                        dt = dt.Date;
                        break;
                }
                string reservationName = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);

                // Bits 17 and 21 of the booking element's Flags1 are the defaults for showing
                // titles and authors of other people's events.
                bool mustShowTitle = v.myTVTHelper.getBitFromValue(v.tvtBookingElt.Flags1, 17);
                bool author = v.myTVTHelper.getBitFromValue(v.tvtBookingElt.Flags1, 21);
                // rbj is bits 4 to 7 of webAccessval1 shifted down, so 0x25 gives 0x20/0x10 = 2.
                int rbj = (v.tvtUser.webAccessval1 & 0xf0) / 0x10;
                string userName = v.tvtUser.Name;
                // Simplified, titles and authors are forced on when rights[41] is nonzero, or rbj
                // is 1, or rbj is 2.
                if ((!((v.tvtUser.R.rights[41] == 0) && (rbj != 1))) || (rbj == 2))
                {
                    mustShowTitle = true;
                    author = true;
                }

                // Mode 6 reads the site and its rooms from SQL and builds products here; other
                // modes delegate to myBookingModel.
                if (v.tvtBookingElt.mode == 6)
                {
                    List<Product> ps = new List<Product>();
                    Batiment Bat = null;
                    // The requested site must be one of the sites of the user's booking element,
                    // which is checked beyond verifyIfBatimentIsAccessible.
                    for (int c = 0; c < v.tvtBookingElt.Batiments.Count; c++)
                    {
                        if (param.batimentId == v.tvtBookingElt.Batiments[c].id)
                        {
                            Bat = v.tvtBookingElt.Batiments[c];
                            break;
                        }
                    }
                    if(Bat==null)
                    {
                        AjouteDebug("getBookingDatas2 Bat=null for case 6");
                        return null;
                    }

                    // The site is reloaded with its rooms, and the first row replaces the element
                    // copy from the view bag.
                    List<Batiment> Btmp = v.myTVTHelper.TVT.tvtEVW.getBatimentSQL(Bat.id, 1);
                    if (Btmp != null)
                    {
                        Bat = Btmp[0];
                        for (int c = 0; c < Bat.Rooms.Count; c++)
                        {
                            bool mustUseThisRoom = true;
                            // Rooms are filtered out when they seat fewer than attendeesNum (0
                            // means no limit), or when visio is 1 and the room lacks Flags1 bit
                            // 0x0001.
                            if (param.attendeesNum!=0)
                            {
                                if (Bat.Rooms[c].capacity < param.attendeesNum)
                                {
                                    mustUseThisRoom = false;
                                }
                            }
                            if (param.visio==1)
                            {
                                if((Bat.Rooms[c].Flags1&1)==0)
                                {
                                    mustUseThisRoom = false;
                                }
                            }
                            if (mustUseThisRoom)
                            {
                                // mustShowTitle and author map onto mustAddTitle and
                                // mustAddAuthor, and userName is the name that the author filter
                                // matches against.
                                Product p = transformeTVTRoomTVToolsEventBDDToProduct(v, reservationName, Bat, Bat.Rooms[c], dt, nbreJour,
                                                            mustShowTitle, userName, author);
                                if (p != null)
                                {
                                    ps.Add(p);
                                }
                            }
                        }
                    }

                    if(ps==null)
                    {
                        AjouteDebug("getBookingDatas2 p == null!!!");
                        b.error = "p is null";
                    }
                    else
                    {
                        CultureInfo fc = new CultureInfo("fr-FR");
                        b.products = ps;
                        // lastModified uses the same "dd/MM/yyyy HH:mm:ss" fr-FR format as
                        // getBookingLastModifiedDate, so the client can compare the two strings
                        // directly.
                        b.lastModified = Bat.lastModifiedEvent.ToString("dd/MM/yyyy HH:mm:ss", fc);
                        TimeZone z = TimeZone.CurrentTimeZone;
                        DateTime now = DateTime.Now;
                        // timezone is the server's current UTC offset in minutes, so a server at
                        // UTC+1 sends 60.
                        TimeSpan offset = z.GetUtcOffset(now);
                        b.timezone = (int)offset.TotalMinutes;
                    }
                }
                else
                {
                    // The model is stored in the view bag as v.m, so it stays with the user's
                    // session state as well as feeding this response.
                    v.m = new myBookingModel(dt, reservationName, localDir, param.attendeesNum,
                                        param.visio, 0, v.userEmail, param.batimentId, mustShowTitle, author, userName, nbreJour);
                    if (v.m == null)
                    {
                        AjouteDebug("getBookingDatas2 v.m == null!!!");
                        b.error = "v.m is null";
                        return b;
                    }
                    if (v.m.Products == null)
                    {
                        AjouteDebug("getBookingDatas2 v.m.Products == null!!!");
                        b.error = "v.m.Products is null";
                    }
                    else
                    {
                        CultureInfo fc = new CultureInfo("fr-FR");
                        b.products = v.m.Products;
                        b.lastModified = v.m.lastModified.ToString("dd/MM/yyyy HH:mm:ss", fc);

                        // In this path every non-empty attachment2 is rewritten through
                        // prepareAttachment before it is returned; the mode 6 path returns
                        // attachment2 as stored.
                        if (b.products != null && b.products.Count > 0)
                        {
                            for (int i = 0; i < b.products.Count; i++)
                            {
                                Product t = b.products[i];
                                if (t.events != null && t.events.Count > 0)
                                {
                                    for (int j = 0; j < t.events.Count; j++)
                                    {
                                        if (t.events[j].attachment2 != "")
                                        {
                                            t.events[j].attachment2 = prepareAttachment(v, t.events[j].attachment2, "");
                                        }
                                    }
                                }
                            }
                        }
                        TimeZone z = TimeZone.CurrentTimeZone;
                        DateTime now = DateTime.Now;
                        TimeSpan offset = z.GetUtcOffset(now);
                        b.timezone = (int)offset.TotalMinutes;
                    }
                }
            }
            catch (Exception ee)
            {
                // Any exception in the main body is logged and its message is returned in error,
                // and products may be partly set.
                AjouteDebug("getBookingDatas Exception error:" + ee.Message.ToString());
                b.error = "Exception error: " + ee.Message.ToString();
            }
            return b;
        }

        [System.Web.Http.Authorize]
        [HttpGet]
        public bookingState getBookingStates(int batimentId, int fullInfos)
        {
            DateTime dt1 = DateTime.Now;
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;

            AjouteDebug("getBookingStates " + batimentId +" fullInfos="+ fullInfos);
            try
            {
                if (v.tvtUser != null)
                {
                    if (!v.setTVTBookingElt) setUserTVTBookingElt(v);
                    if (v.tvtBookingElt == null)
                    {
                        AjouteDebug("getBookingStates v.tvtBookingElt is null!!");
                        return null;
                    }
                    if (!verifyIfBatimentIsAccessible(v, batimentId))
                    {
                        AjouteDebug("getBookingStates not authorized for batiment id=" + batimentId);
                        return null;
                    }
                    string reservationName = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                    ThreadWorker tw = ThreadWorker.Instance;
                    // A reservation name starting with "ID:" is resolved to a booking filename
                    // through ThreadWorker before the data is loaded.
                    if (reservationName.StartsWith("ID:"))
                    {
                        reservationName = tw.getBookingFilenameFromID(reservationName);
                    }
                    RDV rdv = tw.loadDatas(reservationName, batimentId, localDir);
                    // lastModified stays empty when no RDV is loaded, and the room states are
                    // still returned.
                    string lastModified = "";
                    if (rdv != null)
                    {
                        CultureInfo fc = new CultureInfo("fr-FR");
                        DateTime dt=DateTime.Now;
                        TimeSpan dif = dt.Subtract(dt1);
                        AjouteDebug("getBookingStates " + dif.TotalMilliseconds);
                        lastModified = rdv.lastModified.ToString("dd/MM/yyyy HH:mm:ss", fc);
                    }
                    bookingState b = new bookingState();
                    b.id = batimentId;
                    b.lastModified = lastModified;
                    b.sensors = false;
                    List<capteur> capteurs = null;
                    // Sensors are queried only when fullInfos is nonzero, so with 0 the loop below
                    // sets only id, name and occupied.
                    if (fullInfos != 0)
                    {
                        capteurs = v.myTVTHelper.TVT.tvtEVW.getCapteursSQL(batimentId, 0);
                    }

                    List<Room> rooms = v.myTVTHelper.TVT.tvtEVW.getRoomSQL(batimentId, 0);
                    if ((rooms != null) && (rooms.Count > 0))
                    {
                        for (int i = 0; i < rooms.Count; i++)
                        {
                            bookingRoomState br = new bookingRoomState();
                            int id = rooms[i].id;
                            br.id = id;
                            br.name = rooms[i].name;
                            br.occupied = rooms[i].occupied;
                            if (capteurs != null)
                            {
                                for (int j = 0; j < capteurs.Count; j++)
                                {
                                    if (capteurs[j].roomID == id)
                                    {
                                        // Sensor types 0 and 21 feed motionState, but only when
                                        // bit 1 of the sensor's Flags is set. The occupancy is
                                        // shifted up by one, so occupancy 0 becomes 1.
                                        if (capteurs[j].ctype == 0 || capteurs[j].ctype == 21)
                                        {
                                            bool is_state1 = v.myTVTHelper.getBitFromValue(capteurs[j].Flags, 1);
                                            if (is_state1)
                                            {
                                                br.motionState = capteurs[j].occupancy + 1;
                                                // b.sensors turns true as soon as any room has a
                                                // matching sensor that sets a state.
                                                b.sensors = true;

                                            }
                                        }
                                        // Sensor types 1 and 22 feed ledState with the raw
                                        // occupancy. If several sensors match one room, the last
                                        // one wins.
                                        if (capteurs[j].ctype == 1 || capteurs[j].ctype == 22)
                                        {
                                            br.ledState = capteurs[j].occupancy;
                                            b.sensors = true;
                                        }
                                    }
                                }
                            }
                            b.states.Add(br);
                        }
                    }
                    else
                    {
                        AjouteDebug("getBookingStates no room for this Site");
                    }
                    return b;
                }
            }
            catch (Exception ee)
            {
                AjouteDebug("getBookingStates Exception error:" + ee.Message.ToString());
            }
            return null;
        }

        [System.Web.Http.Authorize]
        [HttpGet]
        public string getBookingLastModifiedDate(int batimentId)
        {
            DateTime dt1 = DateTime.Now;
            myViewBag v = getViewBag(true);
            if (v == null) return "";
            if (v.userEmail == "") return "";

            try
            {
                if (v.tvtUser != null)
                {
                    if (!v.setTVTBookingElt) setUserTVTBookingElt(v);
                    if (v.tvtBookingElt == null)
                    {
                        AjouteDebug("getBookingLastModifiedDate v.tvtBookingElt is null!!");
                        return "";
                    }
                    if (!verifyIfBatimentIsAccessible(v, batimentId))
                    {
                        AjouteDebug("getBookingLastModifiedDate not authorized for batiment id=" + batimentId);
                        return "";
                    }
                    // Mode 6 takes the stamp from the site's lastModifiedEvent in SQL, matching
                    // what getBookingDatas2 reports in that mode.
                    if (v.tvtBookingElt.mode == 6)
                    {
                        List<Batiment> lb = v.myTVTHelper.TVT.tvtEVW.getBatimentSQL(batimentId,1);
                        if (lb == null) return "";
                        CultureInfo fc1 = new CultureInfo("fr-FR");
                        return lb[0].lastModifiedEvent.ToString("dd/MM/yyyy HH:mm:ss", fc1);
                    }
                    string reservationName = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                    ThreadWorker tw = ThreadWorker.Instance;
                    if (reservationName.StartsWith("ID:"))
                    {
                        reservationName = tw.getBookingFilenameFromID(reservationName);
                    }
                    // Other modes load the RDV through ThreadWorker, the same way getBookingStates
                    // does, and report its lastModified.
                    RDV rdv = tw.loadDatas(reservationName, batimentId, localDir);
                    if (rdv != null)
                    {
                        CultureInfo fc = new CultureInfo("fr-FR");
                        DateTime dt = DateTime.Now;
                        TimeSpan dif = dt.Subtract(dt1);
                        return rdv.lastModified.ToString("dd/MM/yyyy HH:mm:ss", fc);
                    }
                }
            }
            catch (Exception ee)
            {
                AjouteDebug("getBookingDatas Exception error:" + ee.Message.ToString());
            }
            return "";
        }

        [System.Web.Http.Authorize]
        [HttpGet]
        public IEnumerable<bookingSites> getBookingSites()
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            try
            {
                if (v.tvtUser != null)
                {
                    if (!v.setTVTBookingElt) setUserTVTBookingElt(v);
                    if (v.tvtBookingElt == null)
                    {
                        return null;
                    }
                    if (v.tvtBookingElt.Batiments != null && v.tvtBookingElt.Batiments.Count > 0)
                    {
                        List<bookingSites> lbs = new List<bookingSites>();
                        for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++)
                        {
                            bookingSites bs = new bookingSites();
                            // compteur is the 1-based position of the site in the list, and every
                            // entry carries the same bookingType, the booking element's mode.
                            bs.compteur = i + 1;
                            bs.Name = v.tvtBookingElt.Batiments[i].name;
                            bs.id = v.tvtBookingElt.Batiments[i].id;
                            bs.bookingType = v.tvtBookingElt.mode;
                            lbs.Add(bs);
                        }
                        return lbs;
                    }
                }
            }
            catch (Exception ee)
            {
                AjouteDebug("getBookingSites Exception error:" + ee.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Builds a RoomDatas holding one disposition, one ressource and one service filled with
        /// sample values. The object is local and nothing is returned or stored.
        /// </summary>
        public void testRoomClass()
        {
            RoomDataDisposition rdd = new RoomDataDisposition();
            rdd.id = 1;
            rdd.picture = "sample picture";
            rdd.enText = "sample enText";
            rdd.frText = "sample frText";
            rdd.capacity = 10;
            rdd.covid = 5;

            RoomDataRessource rdr = new RoomDataRessource();
            rdr.id = 1;
            rdr.picture = "sample picture";
            rdr.enText = "sample enText";
            rdr.frText = "sample frText";

            RoomDataService rds = new RoomDataService();
            rds.id = 1;
            rds.picture = "sample picture";
            rds.enText = "sample enText";
            rds.frText = "sample frText";

            RoomDatas rds2 = new RoomDatas();
            rds2.dispositions.Add(rdd);
            rds2.ressources.Add(rdr);
            rds2.services.Add(rds);
        }

        [System.Web.Http.Authorize]
        [HttpPost]
        public bookingRoom saveBookingRoom(bookingRoom br)
        {

            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            try
            {
                if (v.tvtUser != null && br != null && br.id != 0)
                {
                    if (!verifyIfRommIsAccessible(v, br.id))
                    {
                        AjouteDebug("saveBookingRoom not authorized for romm id=" + br.id);
                        return null;
                    }
                    Room r = v.myTVTHelper.TVT.tvtEVW.findRoom(v.myTVTHelper.TVT.myCompanyID, br.id);
                    // metArgument is called before the fields are compared, and faitArgument is
                    // called before RoomUpdateSQL; the two bracket the edits to the room.
                    r.metArgument();
                    bool changed = false;
                    bool mustSaveCapteur = false;
                    // Every difference sets changed. A change of name, signageName or calendarName
                    // also sets mustSaveCapteur.
                    if (r.name != br.Name)
                    {
                        changed = true;
                        mustSaveCapteur = true;
                        r.name = br.Name;
                    }
                    if (r.Param3 != br.Description)
                    {
                        changed = true;
                        r.Param3 = br.Description;
                    }

                    if (r.personInCharge != br.personInCharge)
                    {
                        changed = true;
                        r.personInCharge = br.personInCharge;
                        AjouteDebug("saveBookingRoom r.personInCharge=" + r.personInCharge);
                    }
                    if (r.defaultDescription != br.defaultDescription)
                    {
                        changed = true;
                        r.defaultDescription = br.defaultDescription;
                        AjouteDebug("saveBookingRoom r.defaultDescription=" + r.defaultDescription);
                    }

                    if (r.capacity != br.capacity)
                    {
                        changed = true;
                        r.capacity = br.capacity;
                    }

                    if (r.signageName != br.signageName)
                    {
                        changed = true;
                        r.signageName = br.signageName;
                        mustSaveCapteur = true;
                    }
                    // The incoming calendar name has any leading "mail:" removed before
                    // comparison. On storage the prefix is added back unless the value contains
                    // "Ids=", in which case it is stored as given.
                    string newCalName = br.calendarName;
                    if (newCalName.StartsWith("mail:"))
                    {
                        newCalName = newCalName.Substring(5);
                    }
                    if (r.calendarName!="")
                    {
                        if (r.calendarName != newCalName)
                        {
                            changed = true;
                            mustSaveCapteur = true;
                            if (!newCalName.Contains("Ids="))
                            {
                                r.calendarName = "mail:"+newCalName;
                            }
                            else
                            {
                                r.calendarName = newCalName;
                            }
                        }
                    }
                    else
                    {
                        if (newCalName != "")
                        {
                            changed = true;
                            mustSaveCapteur = true;
                            if (!newCalName.Contains("Ids="))
                            {
                                r.calendarName = "mail:" + newCalName;
                            }
                            else
                            {
                                r.calendarName = newCalName;
                            }
                        }
                    }

                    // roomDatas is saved in Param6 as Base64 of its serialized UTF-8 text. When
                    // roomDatas is null, p6 stays empty and any stored Param6 is cleared by the
                    // comparison below. A serialization failure is logged and not rethrown.
                    string p6 = "";
                    if (br.roomDatas != null)
                    {
                        try
                        {
                            p6 = SerializeObject(br.roomDatas);
                            byte[] barr = System.Text.Encoding.UTF8.GetBytes(p6);
                            p6 = Convert.ToBase64String(barr);
                        }
                        catch (Exception ee)
                        {
                            AjouteDebug("saveBookingRoom  Exception1 error:" + ee.Message.ToString());
                        }
                    }
                    if (r.Param6 != p6)
                    {
                        changed = true;
                        r.Param6 = p6;
                    }
                    if (changed)
                    {
                        AjouteDebug("saveBookingRoom  RoomUpdateSQL");
                        r.faitArgument();
                        v.myTVTHelper.TVT.tvtEVW.RoomUpdateSQL(r);
                        // After an update, the reload file is written, as in the site and room
                        // helpers below.
                        v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);
                    }

                    // mustSaveCapteur leads only to a debug log of the serialized request here.
                    if (mustSaveCapteur)
                    {
                        AjouteDebug("saveBookingRoom serialize:" + SerializeObject(br));
                    }
                    return br;

                }
            }
            catch (Exception ee)
            {
                AjouteDebug("saveBookingRoom  Exception error:" + ee.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Adds a site with the name newSite to the booking configuration bookingId. It is allowed
        /// only when that configuration is the user's own.
        /// </summary>
        private TVTAwesomiumParams addNewBookingSite(myViewBag v, int bookingId, string newSite)
        {
            TVTAwesomiumParams result = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    result.command1 = "not Authorized";
                    return result;
                }
                // command1 is set to "not implemented" before the work, so if an exception is
                // thrown after this line the caller receives that value.
                result.command1 = "not implemented";
                TVTBookingElt b = new TVTBookingElt();
                b.idBElt = bookingId;
                QuaviZo.sources.Batiment bmt = new QuaviZo.sources.Batiment();
                // Id 0 marks a new site for TVTBookingUpdate; var1 returns bmt.id as read after
                // the update call.
                bmt.id = 0;
                bmt.name = newSite;
                b.Batiments.Add(bmt);
                v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(b, v.myTVTHelper.TVT.myCompanyID);
                result.command1 = "OK";
                result.var1 = bmt.id;
                v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);//force client connexion to reload datas
                // The booking element in the view bag is reloaded so that later calls in the same
                // session see the new site.
                setUserTVTBookingElt(v);
                if (v.tvtBookingElt != null) v.tvtBookingElt.metArgument();
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebug("addNewBookingSite error:" + ee.Message);
            }
            return result;
        }

        /// <summary>
        /// Copies an accessible site and its rooms under a new name, using two TVTBookingUpdate
        /// calls. It returns "not found" unless the site query gives exactly one row.
        /// </summary>
        private TVTAwesomiumParams pasteBookingSite(myViewBag v, int bookingId, int copiedSiteId, string newSite)
        {
            TVTAwesomiumParams result = new TVTAwesomiumParams();
            try
            {
                if (!v.setTVTBookingElt) setUserTVTBookingElt(v);
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    result.command1 = "not Authorized";
                    return result;
                }
                if (!verifyIfBatimentIsAccessible(v, copiedSiteId))
                {
                    result.command1 = "not Authorized1";
                    return result;
                }
                result.command1 = "not implemented";
                //copy Site with rooms
                List<Batiment> lb = v.myTVTHelper.TVT.tvtEVW.getBatiments(copiedSiteId, 1);
                if (lb != null && lb.Count == 1)
                {
                    TVTBookingElt b = new TVTBookingElt();
                    b.idBElt = bookingId;
                    // The loaded site object is reused as the copy: setting its id to 0 and giving
                    // it the new name makes the first update write it as a new site.
                    Batiment bmt = lb[0];
                    bmt.id = 0;
                    bmt.name = newSite;
                    b.Batiments.Add(bmt);
                    v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(b, v.myTVTHelper.TVT.myCompanyID);
                    if (b.Batiments[0].Rooms != null && b.Batiments[0].Rooms.Count > 0)
                    {
                        // Before the second update, each room loses its id, idBElt and site, so
                        // the rooms are written as new rooms rather than matching the rooms of the
                        // source site.
                        for (int i = 0; i < b.Batiments[0].Rooms.Count; i++)
                        {
                            b.Batiments[0].Rooms[i].id = 0;
                            b.Batiments[0].Rooms[i].idBElt = 0;
                            b.Batiments[0].Rooms[i].site = 0;
                        }
                    }
                    v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(b, v.myTVTHelper.TVT.myCompanyID);
                    result.command1 = "OK";
                    // The id returned is read from the site object after both updates.
                    result.var1 = b.Batiments[0].id;
                    v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);//force client connexion to reload datas
                }
                else
                {
                    result.command1 = "not found";
                }
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebug("pasteBookingSite error:" + ee.Message);
            }
            return result;
        }

        /// <summary>
        /// Deletes a site by listing its id in deleteBatiments and sending the element to
        /// TVTBookingUpdate. The same ownership and access checks as in the other helpers apply.
        /// </summary>
        private TVTAwesomiumParams deleteBookingSite(myViewBag v, int bookingId, int siteId)
        {
            TVTAwesomiumParams result = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    result.command1 = "not Authorized";
                    return result;
                }
                if (!verifyIfBatimentIsAccessible(v, siteId))
                {
                    result.command1 = "not Authorized1";
                    return result;
                }
                result.command1 = "not implemented";
                TVTBookingElt b = new TVTBookingElt();
                b.idBElt = bookingId;
                b.deleteBatiments.Add(siteId);
                v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(b, v.myTVTHelper.TVT.myCompanyID);
                result.command1 = "OK";
                v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);//force client connexion to reload datas
                setUserTVTBookingElt(v);
                if (v.tvtBookingElt != null) v.tvtBookingElt.metArgument();
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebug("deleteBookingSite error:" + ee.Message);
                // Unlike the add and paste helpers, an exception here replaces the status with
                // "Error".
                result.command1 = "Error";
            }
            return result;
        }

        /// <summary>
        /// Reads its inputs from the packed source parameters: var1 is the booking id, var2 the
        /// site id, command1 the room name, command2 the calendar id and command3 the calendar
        /// name.
        /// </summary>
        private TVTAwesomiumParams addBookingRoom(myViewBag v, TVTAwesomiumParams source)
        {
            int bookingId = source.var1;
            int siteId = source.var2;
            string newRoom = source.command1;

            TVTAwesomiumParams result = new TVTAwesomiumParams();
            try
            {
                if (v.tvtUser.bookingConfigurationNum != bookingId)
                {
                    result.command1 = "not Authorized";
                    return result;
                }
                if (!verifyIfBatimentIsAccessible(v, siteId))
                {
                    result.command1 = "not Authorized1";
                    return result;
                }
                result.command1 = "not implemented";
                TVTBookingElt b = new TVTBookingElt();
                b.idBElt = bookingId;
                Batiment bmt = new Batiment();
                // The site is given only by its id, so this update adds one room to an existing
                // site.
                bmt.id = siteId;
                Room r = new Room();
                r.name = newRoom;
                r.calendarId =source.command2;
                // An empty command3 leaves calendarName unset. A value containing "Ids=" is stored
                // as given, and any other value gets the "mail:" prefix, the same rule
                // saveBookingRoom uses.
                if (source.command3 != "")
                {
                    if (source.command3.Contains("Ids="))
                    {
                        r.calendarName = source.command3;
                    }
                    else
                    {
                        r.calendarName = "mail:" + source.command3;
                    }
                }
                bmt.Rooms.Add(r);
                b.Batiments.Add(bmt);
                v.myTVTHelper.TVT.tvtEVW.TVTBookingUpdate(b, v.myTVTHelper.TVT.myCompanyID);
                result.command1 = "OK";
                // var1 returns the room id as read after the update call, while command1 now
                // carries the status rather than the room name.
                result.var1 = r.id;
                v.myTVTHelper.saveFile("prive\\dotNET\\TVTBooking\\reloadBooking.txt", 3, "coucou", 1);//force client connexion to reload datas
                setUserTVTBookingElt(v);
                if (v.tvtBookingElt != null) v.tvtBookingElt.metArgument();
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebug("addBookingRoom error:" + ee.Message);
            }
            return result;
        }
    }
}
