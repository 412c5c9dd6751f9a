/*
 * Builds and serves room booking data for the booking screens. refaitEvenementsFloor collects the
 * rooms tied to one floor, loads their events from SQL, converts plan paths and writes a
 * TVTBooking XML file under BraraLinDir\misc\booking, then calls avertirRoom. bookingGetEvent2
 * unpacks a posted parameter object into bookingGetEvent, which reads one event from SQL when the
 * booking element is in mode 6 and otherwise searches the room's "_full.xml" file. testBooking and
 * getBookingDatas create a myBookingModel on the view bag's m field on first use and return its
 * Products. All the booking endpoints depend on v.tvtBookingElt, which setUserTVTBookingElt fills
 * when setTVTBookingElt is false, and on v.m, which later calls reuse once it is set.
 */
using System.Web.Http;
using DorvoMex.Models;
using m = DorvoMex.Models;
using System.Security.Claims;

using QuaviZo.sources;
using System.IO;
using DDay.iCal;

using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;

using System.Threading.Tasks;
using System.Web;
using System.Xml.Serialization;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Passed as the directory argument to every myBookingModel created in this file; it starts
        /// as an empty string.
        /// </summary>
        static string localDir = "";

        /// <summary>
        /// Rebuilds the booking XML for floor f of building bat, using the day window and options
        /// from booking element t. Failures inside the try are only logged and leave the file
        /// unwritten, but the floor's modification time is still updated in SQL afterwards.
        /// </summary>
        private void refaitEvenementsFloor(myViewBag v, TVTBookingElt t, Batiment bat, Floor f)
        {
            int floorId = f.id;
            AjouteDebug("refaitEvenementsFloor for " + t.filename + " id=" + floorId);
            try
            {
                TVTBooking res = new TVTBooking();
                DateTime now = DateTime.Now;
                // The window starts at midnight today, so event times are compared against whole
                // days.
                res.startDate = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                // The window is at least two days long, even when nbreJours is 0 or 1.
                int n1 = t.nbreJours;
                if (n1 < 2) n1 = 2;

                int n2 = t.nbreJours2;
                // Moves the window back only when nbreJours2 is positive and shorter than the
                // window. Example: nbreJours=7, nbreJours2=3 gives start = today-3 and end =
                // today+4. With nbreJours2=7 there is no shift, so start = today and end =
                // today+7.
                if ((n2 > 0) && (n2 < n1))
                {
                    res.startDate = res.startDate.AddDays(-n2);
                }
                res.endDate = res.startDate.AddDays(n1);
                res.rlu = t.rlu;

                // These two flags are read from the view bag's booking element, not from t, and
                // are passed to getTVTRoomEvent for each event.
                bool b1 = v.myTVTHelper.getBitFromValue(v.tvtBookingElt.Flags1, 17);
                bool b2 = v.myTVTHelper.getBitFromValue(v.tvtBookingElt.Flags1, 21);

                // t4 is bits 4-7 of webAccessval1. Example: 0x2A & 0xF0 = 0x20, divided by 16
                // gives 2. A nonzero right 41, or t4 of 1 or 2, forces both flags on.
                int t4 = (v.tvtUser.webAccessval1 & 0xF0) / 16;
                if ((v.tvtUser.R.rights[41] != 0 || t4 == 1) || (t4 == 2))
                {
                    b1 = true;
                    b2 = true;
                }

                // Both zones stay null when the booking element has no standard zone id. An
                // unknown id makes FindSystemTimeZoneById throw, and the outer catch then skips
                // the whole write.
                TimeZoneInfo timeZone1 = null;
                TimeZoneInfo timeZone2 = null;
                if (t.btimezoneStd != "")
                {
                    timeZone1 = TimeZoneInfo.FindSystemTimeZoneById(t.btimezoneStd);
                    timeZone2 = TimeZoneInfo.Local;
                }

                // metArgument is called on every room before its floorID is read, including rooms
                // that end up not matching.
                for (int n = 0; n < bat.Rooms.Count; n++)
                {
                    Room thisroom = null;
                    bat.Rooms[n].metArgument();
                    if (bat.Rooms[n].floorID == floorId)
                    {
                        thisroom = bat.Rooms[n];
                        AjouteDebug("refaitEvenementsFloor room trouvé " + thisroom.name);
                    }
                    // Fallback match: a room whose own floorID differs is still kept if its
                    // floorIDrf list contains this floor. The first matching entry ends the inner
                    // search.
                    if (thisroom == null) if ((bat.Rooms[n].floorIDrf != null) && (bat.Rooms[n].floorIDrf.Count > 0))
                        {
                            for (int i = 0; i < bat.Rooms[n].floorIDrf.Count; i++)
                            {
                                if (bat.Rooms[n].floorIDrf[i].id == floorId)
                                {
                                    thisroom = bat.Rooms[n];
                                    AjouteDebug("refaitEvenementsFloor room trouvé1 " + thisroom.name);
                                    break;
                                }
                            }
                        }
                    if (thisroom != null)
                    {
                        // The room info is copied, so rewriting the plan paths below does not
                        // change the Room object itself.
                        TVTRoomInfo t1 = thisroom.copieRI(0);

                        // Turns a plan file name into a cloud media path with forward slashes and
                        // encoded spaces. Example: "plan A.png" becomes
                        // "TVTCloud:/Medias/videos/plan%20A.png".
                        if (f.planName != "")
                        {
                            t1.floorPlan = @"TVTCloud:\Medias\videos\" + f.planName;
                            t1.floorPlan = t1.floorPlan.Replace('\\', '/');
                            t1.floorPlan = t1.floorPlan.Replace(" ", "%20");
                        }
                        if (f.planName2 != "")
                        {
                            t1.floorPlan2 = @"TVTCloud:\Medias\videos\" + f.planName2;
                            t1.floorPlan2 = t1.floorPlan2.Replace('\\', '/');
                            t1.floorPlan2 = t1.floorPlan2.Replace(" ", "%20");
                        }

                        res.TVTRoomInfos.Add(t1);

                        now = DateTime.Now;
                        // Events are queried from midnight today, even when the window start above
                        // was moved back by nbreJours2. The 6 and 2 arguments are passed unchanged
                        // to the SQL helper.
                        DateTime d2 = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        List<TVTRoomBraraLinEventBDD> l = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBraraLinEventsSQL(thisroom.id, "", 6, d2, 2);
                        if (l != null && l.Count > 0)
                        {
                            AjouteDebug("refaitEvenementsFloor for room " + bat.Rooms[n].name + " events=" + l.Count);
                            // res.lastModified is raised only by rooms that have events, so it
                            // ends up as the newest timestamp among those rooms.
                            if (res.lastModified < thisroom.lastModified) res.lastModified = thisroom.lastModified;
                            for (int n3 = 0; n3 < l.Count; n3++)
                            {
                                TVTRoomEvent r4 = getTVTRoomEvent(v, thisroom, l[n3], b1, b2, timeZone1, timeZone2);
                                // Events that getTVTRoomEvent turns into null are skipped without
                                // logging.
                                if (r4 != null) res.TVTRoomEvents.Add(r4);
                            }
                        }
                        else
                        {
                            AjouteDebug("refaitEvenementsFloor no event for room " + bat.Rooms[n].name);
                        }
                    }
                } //for n

                // Every floor of the building is copied into the file, not only floor f, and each
                // plan, second plan and mask path is converted in the same way as above.
                res.floors = new List<TVTFloor>();
                for (int n = 0; n < bat.Floors.Count; n++)
                {
                    TVTFloor f1 = bat.Floors[n].copie();
                    if (f1.planName != "")
                    {
                        f1.planName = @"TVTCloud:\Medias\videos\" + f1.planName;
                        f1.planName = f1.planName.Replace('\\', '/');
                        f1.planName = f1.planName.Replace(" ", "%20");
                    }
                    if (f1.planName2 != "")
                    {
                        f1.planName2 = @"TVTCloud:\Medias\videos\" + f1.planName2;
                        f1.planName2 = f1.planName2.Replace('\\', '/');
                        f1.planName2 = f1.planName2.Replace(" ", "%20");
                    }
                    if (f1.planMask != "")
                    {
                        f1.planMask = @"TVTCloud:\Medias\videos\" + f1.planMask;
                        f1.planMask = f1.planMask.Replace('\\', '/');
                        f1.planMask = f1.planMask.Replace(" ", "%20");
                    }
                    res.floors.Add(f1);
                }
                // The file id is offset so floor files stay apart from room files in the same
                // folder. Example: floor 12 is written to "100012.xml". The same offset id is
                // passed to avertirRoom.
                floorId += 100000;
                string filename2 = floorId + ".xml";

                res.logo = t.logo;
                res.flags = t.flags;
                res.calendarNum = t.calendarNum;

                // The controller's IPX800 URL, user and password are copied only when a URL is
                // set, and each is passed through encryptStringAndroid first.
                if (bat.IPX800URL != "")
                {
                    res.IPX800URL = encryptStringAndroid(bat.IPX800URL);
                    res.IPX800User = encryptStringAndroid(bat.IPX800User);
                    res.IPX800Password = encryptStringAndroid(bat.IPX800Password);
                }

                string filename1 = v.myTVTHelper.TVT.BraraLinDir + @"\misc\booking\" + filename2;

                // Creates the booking folder path before writing, so the write does not fail on a
                // fresh install.
                v.myTVTHelper.creeTousDirectory(filename1);
                t.metArgument();
                AjouteDebug("name1=" + t.filename + " param1=" + t.Param1);

                res.timeZone2 = t.btimezone;
                res.timeZoneID = t.btimezoneStd;
                res.timeZoneIANA = t.btimezoneIANA;
                // The file is written only after the time zone fields are filled, so the saved XML
                // includes them.
                res.write(filename1);

                avertirRoom(v, t, floorId);

            }
            catch (Exception ee)
            {
                AjouteDebug("refaitEvenementsFloor Exception: " + ee.Message);
            }
            // Runs even after an exception, so the floor is marked as modified in SQL whether or
            // not the file was written.
            f.lastModified = DateTime.Now;
            v.myTVTHelper.TVT.tvtEVW.updateLastModifFloorSQL(f.id, v.tvtUser.Compteur);

        }


        /// <summary>
        /// Adapts the generic posted parameters: var1 is the building, var2 the room, var3 the
        /// recurring-master switch, and command1 the event id as text.
        /// </summary>
        [Authorize]
        [HttpPost]
        public async Task<booking> bookingGetEvent2(TVTAwesomiumParams param)
        {
            int batimentId = param.var1;
            int roomId = param.var2;
            int recurringMaster = param.var3;
            string eventId = param.command1;
            return await bookingGetEvent(batimentId, roomId, eventId, recurringMaster);
        }

        /// <summary>
        /// Returns one event as a booking, or null when the user, booking element, room access or
        /// event lookup fails. Exceptions are logged and also end in null. The result comes from
        /// SQL in mode 6 and from the room's _full.xml file otherwise.
        /// </summary>
        async private Task<booking> bookingGetEvent(int batimentId, int roomId, string eventId, int recurringMaster = 0)
        {
            AjouteDebug("bookingGetEvent batimentId= roomId=" + roomId + " eventId=" + eventId + " recurringMaster=" + recurringMaster);
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            string error = "";
            try
            {
                if (v.tvtUser != null)
                {
                    // Loads the user's booking element on first use, so later checks can rely on
                    // v.tvtBookingElt.
                    if (!v.setTVTBookingElt)
                    {
                        AjouteDebug("bookingGetEvent setUserTVTBookingElt=false");
                        setUserTVTBookingElt(v);
                    }
                    if (v.tvtBookingElt == null)
                    {
                        AjouteDebug("bookingGetEvent v.tvtBookingElt is null!!");
                        return null;
                    }
                    // Room access is checked before any lookup, so no event data is read for rooms
                    // the user may not see.
                    if (!verifyIfRommIsAccessible(v, roomId))
                    {
                        AjouteDebug("bookingGetEvent not authorized for romm id=" + roomId);
                        return null;
                    }
                    // Mode 6 keeps events in SQL, so the id must be numeric. Text that cannot be
                    // parsed leaves 0 and returns null.
                    if (v.tvtBookingElt.mode == 6)
                    {
                        int eventId2 = 0;
                        try
                        {
                            eventId2 = int.Parse(eventId);
                        }
                        catch { }
                        if (eventId2 == 0)
                        {
                            AjouteDebug("bookingGetEvent id=0");
                            return null;
                        }
                        int idRecur = 0;
                        TVTRoomBraraLinEventRecurBDD recurEvent = null;
                        // A negative id names one occurrence of a recurring event. Example: "-57"
                        // keeps idRecur=-57, loads recurrence row 57 and switches eventId2 to that
                        // row's parent event. The reply still reports "-57" as its eventId.
                        if (eventId2 < 0)
                        {
                            idRecur = eventId2;
                            eventId2 = -eventId2;
                            List<TVTRoomBraraLinEventRecurBDD> l7 = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBraraLinEventsRecurSQL(eventId2, 0, DateTime.Now, 1);
                            if (l7 != null && l7.Count > 0)
                            {
                                recurEvent = l7[0];
                                eventId2 = recurEvent.eventId;
                            }
                            else
                            {
                                AjouteDebug("bookingGetEvent id recur=0");
                                return null;
                            }

                        }
                        // The 1900 lower bound sets no date limit on the lookup. A null list
                        // returns null, while an empty list makes l[0] throw, which the outer
                        // catch turns into null.
                        List<TVTRoomBraraLinEventBDD> l = v.myTVTHelper.TVT.tvtEVW.getTVTRoomBraraLinEventsSQL(eventId2, "", 0, new DateTime(1900, 1, 1), 1);
                        if (l == null)
                        {
                            AjouteDebug("bookingGetEvent no event");
                            return null;
                        }
                        TVTRoomBraraLinEventBDD t = l[0];
                        // Makes sure the event belongs to the room that passed the access check
                        // above.
                        if (t.roomId != roomId)
                        {
                            AjouteDebug("bookingGetEvent wrong room id!");
                            return null;
                        }

                        // putArgument is called on the row before any of its fields are copied
                        // into the reply.
                        t.putArgument();
                        // fr-FR with an explicit "dd/MM/yyyy HH:mm:ss" pattern gives day-first
                        // text with a 24-hour clock, whatever the server culture.
                        System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                        booking res = new m.booking();
                        res.roomId = t.roomId;
                        res.confCode = t.confCode.ToString();
                        res.description = t.description;
                        res.title = t.title;
                        res.attachment1 = t.attachment1;
                        res.attachment2 = t.attachment2;
                        res.attachment3 = t.attachment3;
                        if (idRecur != 0) res.eventId = idRecur.ToString(); else res.eventId = t.compteur.ToString();
                        res.status = t.status;
                        res.CreatedDate = t.CreatedDate;
                        res.lastModifiedBy = t.lastModifiedBy;
                        res.lastModifiedId = t.lastModifiedId;
                        res.author = t.author;
                        res.authorEmail = t.authorMail;
                        res.authorId = t.authorId;
                        res.status = t.status;
                        res.linked = t.linked;
                        res.doNotShow = t.doNotShow;
                        res.anonymous = t.anonymous;
                        AjouteDebug("bookingGetEvent  myEvent=" + SerializeObject(t));
                        AjouteDebug("bookingGetEvent  recurringMaster" + recurringMaster);

                        if (recurEvent != null) AjouteDebug("bookingGetEvent  recurEvent=" + SerializeObject(recurEvent));

                        // The four cases are: master with occurrence gives the occurrence times
                        // and type 1; master without occurrence gives the event times and type 1
                        // only if it recurs; otherwise an occurrence gives type 3 with
                        // recurringEventId set to the parent's compteur; a plain event is type 3
                        // only if it recurs. Only the master request returns RecurBooking.
                        if (recurringMaster == 1)
                        {
                            res.RecurBooking = t.myRecurBooking;
                            if (recurEvent != null)
                            {
                                res.startDate = recurEvent.StartDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.endDate = recurEvent.EndDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.recurrenceType = 1;
                            }
                            else
                            {
                                res.startDate = t.StartDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.endDate = t.EndDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                if (t.myRecurBooking != null) res.recurrenceType = 1;
                            }
                        }
                        else
                        {
                            if (recurEvent != null)
                            {
                                res.startDate = recurEvent.StartDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.endDate = recurEvent.EndDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.recurrenceType = 3;
                                res.recurringEventId = t.compteur.ToString();
                            }
                            else
                            {
                                res.startDate = t.StartDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.endDate = t.EndDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                if (t.myRecurBooking != null) res.recurrenceType = 3;
                            }
                        }
                        return res;
                    }

                    // Fallback for other modes: the room's full booking file, named from the room
                    // id with a "_full.xml" suffix.
                    string filename = v.myTVTHelper.TVT.BraraLinDir + @"\misc\booking\" + roomId + "_full.xml";
                    if (File.Exists(filename))
                    {
                        TVTBooking t = new TVTBooking();
                        t = t.load(filename);
                        if (t != null)
                        {
                            //*** finds event
                            TVTRoomEvent t1 = null;
                            // Exact id match. There is no break, so if ids repeat, the last
                            // matching event wins.
                            for (int n1 = 0; n1 < t.TVTRoomEvents.Count; n1++)
                            {
                                if (t.TVTRoomEvents[n1].idEvent == eventId)
                                {
                                    t1 = t.TVTRoomEvents[n1];
                                }
                            }
                            if (t1 == null)
                            {
                                // Used only when no exact match exists: any event whose id
                                // contains the requested text is accepted, and again the last one
                                // wins.
                                for (int n1 = 0; n1 < t.TVTRoomEvents.Count; n1++)
                                {
                                    if (t.TVTRoomEvents[n1].idEvent.Contains(eventId))
                                    {
                                        t1 = t.TVTRoomEvents[n1];
                                    }
                                }
                            }

                            // When nothing matches, control falls through to the final return
                            // null.
                            if (t1 != null)
                            {
                                AjouteDebug("bookingGetEvent found" + SerializeObject(t1));
                                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                booking res = new m.booking();
                                res.confCode = t1.confCode;
                                res.description = t1.description;
                                res.title = t1.name;
                                res.startDate = t1.startTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.endDate = t1.endTime.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                res.attachment1 = t1.attName1;
                                res.attachment2 = t1.attName2;
                                res.attachment3 = t1.attName3;
                                res.eventId = t1.idEvent;
                                res.status = t1.status;
                                res.doNotShow = t1.doNotShow;
                                res.anonymous = t1.anonymous;

                                // putArgument runs before the author, modification and link fields
                                // are read from t1. status is then overwritten with status1.
                                t1.putArgument();
                                res.CreatedDate = t1.CreatedDate;
                                res.lastModifiedBy = t1.lastModifiedBy;
                                res.lastModifiedId = t1.lastModifiedId;
                                res.author = t1.author1;
                                res.authorEmail = t1.authorMail;
                                res.authorId = t1.authorId;
                                res.status = t1.status1;
                                res.linked = t1.linked1;
                                res.recurrenceType = t1.recurrenceType;

                                // For a recurring event requested as master, the booking model is
                                // asked for the full series, because the file only holds single
                                // events.
                                if (recurringMaster==1 && t1.recurrenceType != 0)
                                {
                                    TVTRoomEventBDD my = new TVTRoomEventBDD();
                                    my.roomId = roomId;
                                    my.eventId = t1.idEvent;
                                    // Builds the model lazily with zero attendees, zero video flag
                                    // and building 0, the same way testBooking does. It is kept on
                                    // the view bag for later calls.
                                    if (v.m == null)
                                    {
                                        DateTime dt2 = DateTime.Now;
                                        string s21 = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                                        v.m = new myBookingModel(dt2, s21, localDir, 0, 0, 0, v.userEmail, 0, false, false, "", 1);
                                    }

                                    if (v.m != null)
                                    {
                                        AjouteDebug("bookingGetEvent ici p1 v.m=" + v.m);
                                        my = await v.m.getEvent(my, 1);
                                        // The file values are replaced only when the model returns
                                        // a recurrence. If it does not, the file-based reply is
                                        // returned unchanged.
                                        if (my.myRecurBooking != null)
                                        {
                                            AjouteDebug("bookingGetEvent ici p2");

                                            res.RecurBooking = my.myRecurBooking;
                                            res.eventId = my.eventId;
                                            res.confCode = my.confCode;
                                            res.description = my.description;
                                            res.title = my.title;
                                            res.startDate = my.StartDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                            res.endDate = my.EndDate.ToString("dd/MM/yyyy HH:mm:ss", provider);
                                            res.attachment1 = my.attName1;
                                            res.attachment2 = my.attName2;
                                            res.attachment3 = my.attName3;
                                            res.status = my.status;

                                            my.putArgument();
                                            res.CreatedDate = my.CreatedDate;
                                            res.lastModifiedBy = my.lastModifiedBy;
                                            res.lastModifiedId = my.lastModifiedId;
                                            res.authorId = my.authorId;
                                            res.recurrenceType = my.recurrenceType;
                                        }
                                    }
                                }

                                return res;
                            }
                        }
                    }
                    else
                    {
                        AjouteDebug("bookingGetEvent cannot load " + filename);
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("bookingGetEvent Exception error:" + e.Message.ToString());
                error = "Exception:" + e.Message.ToString();
            }
            // Reached after an exception, when the file has no matching event, or when the file
            // fails to load.
            return null;
        }


        /// <summary>
        /// Returns the products of the booking model stored on the view bag, creating the model
        /// with default arguments if needed. If the booking element is still null, reading its
        /// filename throws and the catch returns null.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<Product> testBooking()
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;

            try
            {
                if (v.tvtUser != null)
                {
                    if (!v.setTVTBookingElt) setUserTVTBookingElt(v);

                    AjouteDebug("testBooking booking filename=" + v.tvtBookingElt.filename);

                    // An existing model is reused as it is, so the arguments below apply only on
                    // the first call.
                    if (v.m == null)
                    { // si pas encore initialise
                        DateTime now = DateTime.Now;
                        string fileName2 = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                        v.m = new myBookingModel(now, fileName2, localDir, 0, 0, 0, v.userEmail, 0, false, false, "", 1);
                        if (v.m == null)
                        {
                            AjouteDebug("testBooking v.m == null!!!");
                            return null;
                        }
                    }
                    // A null product list is logged and ends in the final return null.
                    if (v.m.Products == null) AjouteDebug("testBooking v.m.Products == null!!!");
                    else
                    {
                        AjouteDebug("testBooking v.m.Products.Count=" + v.m.Products.Count);
                        return v.m.Products;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("testBooking Exception error:" + e.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the bookable products for a building, date and attendee count. It checks
        /// building access first, then builds the booking model from these parameters if the view
        /// bag has none yet.
        /// </summary>
        [Authorize]
        [HttpPost]
        public IEnumerable<Product> getBookingDatas(bookingParameters param)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            if (param == null)
            {
                AjouteDebug("getBookingDatas param is null!");
                return null;
            }
            AjouteDebug("getBookingDatas " + param.attendeesNum + " " + param.batimentId + " " + param.date);
            try
            {
                if (v.tvtUser != null)
                {
                    if (!v.setTVTBookingElt) setUserTVTBookingElt(v);
                    if (v.tvtBookingElt == null)
                    {
                        return null;
                    }
                    // Building access is checked on every call, even when a model already exists.
                    if (!verifyIfBatimentIsAccessible(v, param.batimentId))
                    {
                        AjouteDebug("getBookingDatas not authorized for batiment id=" + param.batimentId);
                        return null;
                    }
                    AjouteDebug("getBookingDatas booking filename=" + v.tvtBookingElt.filename);

                    // Only the first call creates the model. Later calls return the cached
                    // products and ignore the new date, attendee count and building.
                    if (v.m == null)
                    { // si pas encore initialise
                        DateTime now = DateTime.Now;

                        // The date must be "dd/MM/yyyy". An empty or unparsable value keeps
                        // DateTime.Now, including the current time of day, and a parse error is
                        // only logged.
                        if (param.date != null && param.date != "")
                        {
                            try
                            {
                                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                now = DateTime.ParseExact(param.date, "dd/MM/yyyy", provider);
                            }
                            catch (Exception e)
                            {
                                AjouteDebug("getBookingDatas Exception error in date parse:" + e.Message.ToString());
                            }
                        }
                        string fileName2 = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                        // Unlike the other constructor calls in this file, this one passes the
                        // requested attendee count, video flag and building id.
                        v.m = new myBookingModel(now, fileName2, localDir, param.attendeesNum, param.visio, 0, v.userEmail, param.batimentId, false, false, "", 1);
                        if (v.m == null)
                        {
                            AjouteDebug("getBookingDatas v.m == null!!!");
                            return null;
                        }
                    }
                    // Returns the product list when present. A null list is logged and leads to
                    // the final null.
                    if (v.m.Products == null) AjouteDebug("getBookingDatas v.m.Products == null!!!");
                    else
                    {
                        AjouteDebug("getBookingDatas v.m.Products.Count=" + v.m.Products.Count);
                        return v.m.Products;
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("getBookingDatas Exception error:" + e.Message.ToString());
            }
            return null;
        }



    }
}
