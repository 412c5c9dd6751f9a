/*
 * Serves a booking and scheduling front end through web API actions and private helpers. The
 * actions save legal parameters as an XML file per media id, list a booking element's buildings
 * and rooms as a flat tree, return one room's schedule, clone user accounts, turn schedule levels,
 * groups and users into tree items, and pick the root of a master user list. Most entry points
 * first call getViewBag(true) for the session state and return null when it has no email or no
 * user. Errors are logged through AjouteDebug and become null results. The booking actions fill
 * v.tvtBookingElt on first use and keep the booking model in v.m, so later calls reuse it. Tree
 * items carry a parent id (a level, compteur or Admin value), which lets the client rebuild the
 * hierarchy from a flat list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Security;
using System.Xml.Serialization;
using QuaviZo.Helper;
using QuaviZo.sources;
using DorvoMex.Models;
namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Saves the legal parameters for the media item l.id and returns the updated object, or
        /// null on any refused check or error. The caller needs a non-zero id, a session user, and
        /// a non-zero rights[41]. The item's media name must resolve and be accessible before
        /// config_&lt;id&gt;.xml is written.
        /// </summary>
        [Authorize]
        [HttpPost]
        public legalParameters saveLegalParameters(legalParameters l)
        {
            if (l == null || l.id == 0)
            {
                AjouteDebug("saveLegalParameters  l is null!");
                return null;
            }
            if (l.id == 0)
            {
                AjouteDebug("saveLegalParameters  l.id is null!");
                return null;
            }
            // Every guard here returns null silently; only the failures after this point are
            // logged.
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            if (v.tvtUser == null) return null;
            if (v.tvtUser.R.rights[41] == 0) return null;
            try
            {
                // The id is turned into a media path. The trailing backslash is trimmed first so
                // that an id with no name shows up as an empty string.
                string nameDir = getFullMediaItemName1(v, l.id, "");
                nameDir = nameDir.TrimEnd('\\');
                if (nameDir == "")
                {
                    AjouteDebug("saveLegalParameters no name1");
                    return null;
                }
                // A null result from verifyIfUserCanAccessMedia means the user may not reach this
                // media, so nothing is written.
                if (verifyIfUserCanAccessMedia(v, nameDir, 0, false, null, false) == null)
                {
                    AjouteDebug("saveLegalParameters cannot access media");
                    return null;
                }
                // on ecrit le fichier de parametre
                string xmlPath = mediasDir + "\\misc\\LegalParameters\\config_" + l.id + ".xml";
                // Parent directories of the XML path are created first so the later write has
                // somewhere to go.
                v.myTVTHelper.creeTousDirectory(xmlPath);
                // Any earlier config file is removed before the write. Errors are swallowed, so a
                // missing file does not stop the save.
                try
                {
                    File.Delete(xmlPath);
                }
                catch
                {
                }
                // The message is blanked before the object is persisted and echoed back.
                l.message = "";
                // The town file name comes from villePourMeteo with commas and spaces turned into
                // underscores and ".xml" appended, so "Lyon, FR" becomes "Lyon__FR.xml". A null
                // villePourMeteo throws here and ends in the outer catch.
                l.villePourAndroid = l.villePourMeteo.Replace(",", "_");
                l.villePourAndroid = l.villePourAndroid.Replace(" ", "_").TrimEnd() + ".xml";
                string pmeteo = mediasDir + "\\misc\\meteo\\towns\\" + l.villePourAndroid;
                // When the underscored file is absent, the part before the first comma is tried
                // instead: "Lyon, FR" falls back to "Lyon.xml". If that is also absent, it is only
                // logged and the underscored name is kept.
                if (!System.IO.File.Exists(pmeteo))
                {
                    int i1 = l.villePourMeteo.IndexOf(',');
                    if (i1 != -1)
                    {
                        string nval = l.villePourMeteo.Substring(0, i1) + ".xml";
                        pmeteo = mediasDir + "\\misc\\meteo\\towns\\" + nval;
                        if (!System.IO.File.Exists(pmeteo))
                        {
                            AjouteDebug("saveLegalParameters not found for " + l.villePourMeteo);
                        }
                        else
                        {
                            l.villePourAndroid = nval;
                        }
                    }
                }
                // The prefix is added whether or not a town file was found.
                l.villePourAndroid = "TVTCloud:/Medias/misc/meteo/towns/" + l.villePourAndroid;
                // The object is written with the adjusted villePourAndroid and the cleared
                // message, and that same object is returned to the client.
                l.write(xmlPath);
                return l;
            }
            catch (System.Exception exp3)
            {
                AjouteDebug("saveLegalParameters  Exception error:" + exp3.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns the booking element, its buildings and their rooms as one flat list. compteur
        /// numbers entries in output order and level holds the parent's compteur. The type is 1 for
        /// the root, 2 for a building and 3 for a room.
        /// </summary>
        [Authorize]
        [HttpGet]
        public IEnumerable<bookingTreeList> getBookingTreeList()
        {
           
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            try
            {
                if (v.tvtUser != null)
                {
                    // setTVTBookingElt records whether the booking element was already loaded for
                    // this session, so the lookup runs once per view bag.
                    if (!v.setTVTBookingElt)
                    {
                        setUserTVTBookingElt(v);
                    }
                    if (v.tvtBookingElt == null) return null;
                    List<bookingTreeList> h = new List<bookingTreeList>();
                    // Numbering example: the root gets compteur 1 and level 0. The first building
                    // gets 2 with level 1, and its two rooms get 3 and 4 with level 2. The next
                    // building then gets 5.
                    int compteur = 1;
                    bookingTreeList l = new bookingTreeList();
                    l.compteur = compteur++;
                    l.id = v.tvtBookingElt.idBElt;
                    l.level = 0;
                    // Only the ".xml" text is stripped from the file name to form the root label.
                    l.Name = v.tvtBookingElt.filename.Replace(".xml", "");
                    l.type = 1;
                    l.mode = v.tvtBookingElt.mode;
                    h.Add(l);
                    if (v.tvtBookingElt.Batiments != null && v.tvtBookingElt.Batiments.Count > 0)
                    {
                        for (int i = 0; i < v.tvtBookingElt.Batiments.Count; i++)
                        {
                            bookingTreeList binfo = new bookingTreeList();
                            binfo.compteur = compteur++;
                            binfo.Name = v.tvtBookingElt.Batiments[i].name;
                            binfo.id = v.tvtBookingElt.Batiments[i].id;
                            binfo.level = l.compteur;
                            binfo.type = 2;
                            // capteur
                            List<capteur> lc = v.myTVTHelper.TVT.tvtEVW.getCapteursSQL(v.tvtBookingElt.Batiments[i].id, 0);
                            if (lc != null && lc.Count > 0)
                            {
                                binfo.capteurs = true;
                            }
                            else
                            {
                                binfo.capteurs = false;
                            }
                            h.Add(binfo);

                            // Rooms are added right after their building, so each room follows its
                            // parent in the list.
                            if (v.tvtBookingElt.Batiments[i].Rooms != null && v.tvtBookingElt.Batiments[i].Rooms.Count > 0)
                            {
                                for (int i1 = 0; i1 < v.tvtBookingElt.Batiments[i].Rooms.Count; i1++)
                                {
                                    bookingTreeList b1 = new bookingTreeList();
                                    b1.compteur = compteur++;
                                    b1.Name = v.tvtBookingElt.Batiments[i].Rooms[i1].name;
                                    b1.id = v.tvtBookingElt.Batiments[i].Rooms[i1].id;
                                    b1.level = binfo.compteur;
                                    b1.type = 3;
                                    h.Add(b1);
                                }
                            }
                        }
                        // The list is returned only from inside the buildings branch. A booking
                        // element with no buildings falls through to the final null.
                        return h;
                    }
                }


            }
            catch (System.Exception exp3)
            {
                AjouteDebug("getBookingTreeList Exception error:" + exp3.Message.ToString());
            }
            return null;
        }

        /// <summary>
        /// Returns a list holding at most one roomSchedule, for param.roomId. The guards give null,
        /// while a missing session user or a caught exception gives an empty list.
        /// </summary>
        [Authorize]
        [HttpPost]
        public IEnumerable<roomSchedule> getBookingRoomEvents(bookingParameters param)
        {
            // The list is created before the guards, so a caught exception later returns an empty
            // list rather than null.
            List<roomSchedule> res = new List<roomSchedule>();
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            if (param == null)
            {
                AjouteDebug("getBookingRoomEvents param is null!");
                return null;
            }


            AjouteDebug("getBookingRoomEvents");
            try
            {
                // The desired date defaults to now. A non-empty param.date is read strictly as
                // day/month/year with French culture. A parse failure is logged and now is kept.
                DateTime currentTime = DateTime.Now;
                if (param.date != null && param.date != "")
                {
                    try
                    {
                        System.Globalization.CultureInfo enUS = new CultureInfo("fr-FR");
                        currentTime = DateTime.ParseExact(param.date, "dd/MM/yyyy", enUS);
                    }
                    catch (System.Exception exp1)
                    {

                        AjouteDebug("getBookingRoomEvents Exception error in date parse:" + exp1.Message.ToString());
                    }

                }
                if (v.tvtUser != null)
                {
                    if (!v.setTVTBookingElt)
                    {
                        setUserTVTBookingElt(v);
                    }
                    if (v.tvtBookingElt == null) return null;
                    AjouteDebug("getBookingRoomEvents booking filename=" + v.tvtBookingElt.filename);
                    // The booking model is built only when v.m is empty, and the building access
                    // check runs only then. Later calls reuse the stored model even if they pass
                    // another date, building, attendee count or visio flag.
                    if (v.m == null)
                    {
                        if (!verifyIfBatimentIsAccessible(v, param.batimentId))
                        {
                            AjouteDebug("getBookingRoomEvents not authorized for batiment id=" + param.batimentId);
                            return null;
                        }
                        string name = Path.GetFileNameWithoutExtension(v.tvtBookingElt.filename);
                        v.m = new myBookingModel(currentTime, name, localDir, param.attendeesNum, param.visio, 0, v.userEmail, param.batimentId, false, false, "", 1);
                        if (v.m == null)
                        {
                            AjouteDebug("getBookingRoomEvents v.m == null!!!");
                            return null;
                        }
                     }
                    // Missing products are only logged; processing carries on.
                    if (v.m.Products == null)
                    {
                        AjouteDebug("getBookingRoomEvents v.m.Products == null!!!");
                    }
                    roomSchedule obj = null;
                    AjouteDebug("getBookingRoomEvents P0");
                    int roomId = param.roomId;
                    // Room access is checked on every call, before the room is looked up in the
                    // model.
                    if (!verifyIfRommIsAccessible(v, roomId))
                    {
                        AjouteDebug("getBookingRoomEvents not authorized for romm id=" + roomId);
                        return null;
                    }
                    QuaviZo.sources.Room room = v.m.getRoomFromRoomID(roomId);
                    if (room == null)
                    {
                        AjouteDebug("getBookingRoomEvents cannot find room id=" + roomId);
                        return null;
                    }
                    // metArgument is called on the room before its flags, capacity and
                    // appointments are read below.
                    room.metArgument();
                    obj = new roomSchedule();
                    AjouteDebug("getBookingRoomEvents P1");
                    Product product = new Product();
                    product.Id = room.id;
                    product.room_name = room.name;
                    product.nbrePlaces = room.capacity;
                    product.description = room.informations;
                    // Each bit of Flags1 marks one piece of equipment as "checked": 0x01 visio,
                    // 0x02 projector, 0x04 interactive whiteboard, 0x08 screen, 0x10 computer. For
                    // example, Flags1 = 0x05 checks visio and the whiteboard only.
                    if ((room.Flags1 & 0x01) != 0) product.visio = "checked";
                    if ((room.Flags1 & 0x02) != 0) product.projector = "checked";
                    if ((room.Flags1 & 0x04) != 0) product.IWhiteboard = "checked";
                    if ((room.Flags1 & 0x08) != 0) product.Screen = "checked";
                    if ((room.Flags1 & 0x10) != 0) product.Computer = "checked";
                    // reservation obigatoire
                    int reservationquand = 0;  // actuellement on ne va pas gerer le delai de reservation
                    // reservationquand is fixed at 0, so the block below is skipped and the app*
                    // start and duration fields keep their defaults.
                    product.mustReserve = reservationquand;
                    if(reservationquand != 0)
                    {
                        int secondes = reservationquand * 60;
                        currentTime = currentTime.AddMinutes(secondes);

                        int duree = v.m.getDureeNouvelEvenement(room, ref currentTime);
                        AjouteDebug("scheduler duree=" + duree);
                        obj.appText = "Réservation par: " + v.tvtUser.Name;
                        obj.appDescription = "Please enter a description";
                        obj.appStartDateY = currentTime.Year;
                        // The month is stored zero-based, so March is sent as 2.
                        obj.appStartDateM = currentTime.Month - 1;
                        obj.appStartDateD = currentTime.Day;
                        obj.appStartDateH = currentTime.Hour;
                        obj.appStartDateMM = currentTime.Minute;
                        obj.appDuration = duree;
                    }
                    // desiredDate is the requested or current time, while the start and end come
                    // from the model's rdv.
                    obj.desiredDate = currentTime;
                    obj.startDate = v.m.rdv.startDate;
                    obj.endDate = v.m.rdv.endDate;
                    
                    // The booking logo URL is built from the booking element id plus the extension
                    // of its logo file, e.g. C_12.png for a ".png" logo.
                    string ext = Path.GetExtension(v.m.rdv.Be.logo);
                    obj.cb_logo = "../Content/Images/C_" + v.m.rdv.Be.idBElt + ext;
                    obj.parameter = v.m.cb_bookingName;
              
                    AjouteDebug("obj.desiredDate=" + obj.desiredDate.ToShortDateString() + " " + obj.desiredDate.ToShortTimeString());
                    AjouteDebug("obj.startDate=" + obj.startDate.ToShortDateString() + " " + obj.startDate.ToShortTimeString());
                    AjouteDebug("obj.endDate=" + obj.endDate.ToShortDateString() + " " + obj.endDate.ToShortTimeString());
                    AjouteDebug("scheduler P2");
                    string logo = room.logo;
                    // A room image URL is set only when the room has a non-empty logo, using the
                    // same id-plus-extension pattern with the room id.
                    if (logo != "")
                    {
                        ext = Path.GetExtension(logo);
                        obj.imageURL = "../Content/Images/room_" + room.id + ext;
                        AjouteDebug("scheduler logo=" + obj.imageURL);
                    }
                    obj.r = product;
                    // The room's appointments are passed to the client as they are, with the
                    // product details built above.
                    obj.appointments = room.appointments;
                    res.Add(obj);
                }


            }
            catch (System.Exception exp3)
            {
                AjouteDebug("getBookingRoomEvents Exception error:" + exp3.Message.ToString());
            }
            return res;
        }
        /// <summary>
        /// Creates and stores a new user copied from the template user, with the given email and a
        /// name that is unique within userl. It returns null when the email already exists or on
        /// any error. In mode 0 it is a plain copy. Any other mode makes the template the new
        /// user's Admin, and modes 2 and 3 also reset rights and web access fields.
        /// </summary>
        private TVTUser createUserFromOtherUser(helper myTVTHelper, TVTUser user, string email, string name, List<TVTUser> userl, int modeNorvanix = 0)
        {
            try
            {
                AjouteDebug("createUserFromOtherUser from " + user.Name + " for new email=" + email + " name=" + name + " modeNorvanix=" + modeNorvanix);
                if (user == null) return null;
                TVTUser u = null;
                int idUser = 0;
                string msg = "";
                // validateUser is called with an empty password to look the email up; a true
                // result means an account already exists, so nothing is created.
                bool trouve = validateUser(myTVTHelper, email, "", false, ref u, ref msg, 0);
                AjouteDebug("createUserFromOtherUser P1");
                if (u != null) idUser = u.Compteur;
                if (trouve)
                {
                    AjouteDebug("createUserFromOtherUser this email allready exist in database");
                    return null;
                }
                string name1 = name;
                // Name clash example with name "Bob" and userl holding "Bob" and "Bob2". "Bob"
                // matches, so "Bob2" is tried. "Bob2" also matches, so "Bob3" is tried, and with
                // no match the loop ends. The comparison is exact and case-sensitive.
                if (userl != null && userl.Count > 0)
                {
                    AjouteDebug("createUserFromOtherUser userl non null");
                    bool test = false;
                    int num = 2;
                    while (!test)
                    {
                        AjouteDebug("createUserFromOtherUser userl loop name1=" + name1);
                        test = true;
                        for (int k = 0; k < userl.Count; k++)
                        {
                            if (userl[k].Name == name1)
                            {
                                AjouteDebug("createUserFromOtherUser find user with same name");
                                name1 = name + num;
                                test = false;
                                num++;
                                break;
                            }
                        }
                    }
                    AjouteDebug("createUserFromOtherUser userl quit");

                }
                // The copy starts from all of the template's fields; only the fields set below
                // differ.
                TVTUser user1 = user.copyUser();
                user1.email = email;
                user1.Name = name1;
                DateTime currentTime = DateTime.Now;
                // info records the source user's name and the creation time in the server's short
                // date and time format.
                user1.info = "account created from \r\nFrom user " + user.Name + "\r\non " + currentTime.ToShortDateString() + " " + currentTime.ToShortTimeString();
                if (modeNorvanix != 0)
                {
                    AjouteDebug("createUserFromOtherUser P1");
                    // Making the template the Admin puts the new account under it in the Admin
                    // chain that addUserItem and getMasterUserList follow.
                    user1.Admin = user.Compteur;
                    user1.putArgument();
                    if (modeNorvanix == 2 || modeNorvanix == 3)
                    {
                        AjouteDebug(modeNorvanix == 2 ? "createUserFromOtherUser P2" : "createUserFromOtherUser P2a");
                        // Rights are taken from the template's rightString, and rights[41] is
                        // cleared before saving them back. In modes 2 and 3 the copy therefore
                        // never holds that right, even when the template does.
                        user1.R.chargeRights(user.rightString);
                        user1.R.rights[41] = 0;
                        user1.rightString = user1.R.saveRights();
                        // All web access strings and ids, the authorized media directories,
                        // uniqueID and param7 are reset so nothing of the template's web setup
                        // carries over.
                        user1.webAccessS1 = "";
                        user1.webAccessS2 = "";
                        user1.webAccessS3 = "";
                        user1.webAccessS4 = "";
                        user1.webAccessS5 = "";
                        user1.webAccessS6 = "";
                        user1.webAccessS7 = "";
                        user1.webAccessS7i = 0;
                        user1.webAccessS8 = "";
                        user1.webAccessS8i = 0;
                        user1.webAccessval2 = 0;
                        user1.webAccessval3 = 0;
                        user1.authorizeMediasDirectoryId1 = 0;
                        user1.authorizeMediasDirectoryId2 = 0;
                        user1.authorizeMediasDirectoryId3 = 0;
                        user1.uniqueID = 0;
                        user1.param7 = "";
                        // Modes 2 and 3 set different fixed webAccessRights and webAccessval1
                        // values, and mode 3 also resets the schedule and everywhere user types.
                        if (modeNorvanix == 2)
                        {
                            user1.webAccessRights = 3145730;
                            user1.webAccessval1 = 5;
                        }
                        else
                        {
                            user1.webAccessRights = 9961478;
                            user1.webAccessval1 = 0;
                            user1.scheduleUserType = 0;
                            user1.everywhereUserType = 2;
                        }
                    }
                    // putArgument runs before the edits and faitArgument after them. In mode 0 the
                    // rights are reloaded from the copied rightString instead.
                    user1.faitArgument();
                }
                else
                {
                    user1.putArgument();
                    user1.R.chargeRights(user1.rightString);
                }

                // The new user is added under the helper's company id, and the in-memory copy is
                // returned.
                myTVTHelper.TVT.tvtEVW.TVTUserAdd(user1, myTVTHelper.TVT.myCompanyID);

                return user1;


            }
            catch (System.Exception exp3)
            {
                AjouteDebug("createUserFromOtherUser error:" + exp3.Message);
                return null;
            }

        }
        /// <summary>
        /// Builds a temp thumbnail path beside the file and creates its temp folder. For example,
        /// "C:\m\clip.mp4" gives "C:\m\temp\clip_mp4_orig.jpg". The name must contain a backslash
        /// and a dot, otherwise Substring throws.
        /// </summary>
        private string getVignetteVideoTempNameOriginalSize(string name)
        {
            string res = "";
            int p1 = name.LastIndexOf('\\');
            string newD = name.Substring(0, p1);
            newD += "\\temp";
            creeTousDirectory(newD + "\\");
            res = newD + "\\" + name.Substring(p1 + 1);
            p1 = res.LastIndexOf('.');
            res = res.Substring(0, p1) + "_" + res.Substring(p1 + 1) + "_orig.jpg";

            return res;
        }
        /// <summary>
        /// Moves a file, retrying once a second on IOException for up to 30 seconds. It returns
        /// false at once when the source file is missing. The time check is at the top of the loop,
        /// so at least one attempt is always made. Exceptions other than these two propagate to the
        /// caller.
        /// </summary>
        private bool ResilientMoveFile(string sourcePath, string destinationPath)
        {
            AjouteDebug("Moving file '" + sourcePath + "' to '" + destinationPath + "'");

            bool true1 = false;
            DateTime dtStarted = DateTime.Now;
            while (true1 == false)
            {
                if (DateTime.Now - dtStarted > TimeSpan.FromSeconds(30.0))
                {
                    AjouteDebug("  Failed to get access to '" + sourcePath + "' within established time period -- abandoning");
                    return false;
                }

                try
                {
                    File.Move(sourcePath, destinationPath);
                    true1 = true;
                    AjouteDebug("  Moved file '" + sourcePath + "' to '" + destinationPath + "'");
                }
                catch (FileNotFoundException)
                {
                    AjouteDebug("  file '" + sourcePath + "' moved from underneath us. This machine should not do the encode");
                    return false;
                }
                catch (IOException)
                {
                    Thread.Sleep(1000);
                }
            }

            return true;

        }
        /// <summary>
        /// Renders page 1 of the PDF into a JPEG at highdef using DevExpress's
        /// PdfDocumentProcessor, with 1920 passed as the bitmap size argument. It returns false,
        /// after logging, on any failure.
        /// </summary>
        private bool gerePDF(myViewBag v, string namePDF, string highdef)
        {
            try
            {
                int highDefsUnit = 1920;
                using (DevExpress.Pdf.PdfDocumentProcessor docProc = new DevExpress.Pdf.PdfDocumentProcessor())
                {
                    docProc.LoadDocument(namePDF, true);
                    int NumPage = docProc.Document.Pages.Count();
                    FileInfo RootFileInfo = new FileInfo(namePDF);
                    System.Drawing.Bitmap bmp = docProc.CreateBitmap(1, highDefsUnit);
                    bmp.Save(highdef, System.Drawing.Imaging.ImageFormat.Jpeg);
                    FileInfo newFileInfo = new FileInfo(highdef);
                    // The JPEG is given the PDF's last write time, so both files carry the same
                    // modification time.
                    newFileInfo.LastWriteTime = RootFileInfo.LastWriteTime;
                }
                return true;
            }
            catch (System.Exception exp3)
            {
                AjouteDebug("cannot create page 1 for " + namePDF + " error:" + exp3.Message);
            }
            return false;
        }
        /// <summary>
        /// Adds one schedule level as a folder item. Its parent is the level's level, its id is its
        /// compteur, and root is the full level name of the parent resolved through sll. Bit 0x01
        /// of FlagsWA sets allowAll.
        /// </summary>
        private void addSLItem(myViewBag v, Dictionary<int, ScheduleLevels> sll, ScheduleLevels mi, List<TvtAngMediaItem> res)
        {
            if (mi == null) return;
            // A list created here is local only, so the caller must pass a non-null list to
            // receive the item.
            if (res == null) res = new List<TvtAngMediaItem>();
            TvtAngMediaItem item = new TvtAngMediaItem();
            item.text = mi.name;
            item.parent = mi.level;
            item.id = mi.compteur;
            item.dirType = 1;
            item.hasItems = true;
            item.root = v.myTVTHelper.getFullScheduleLevelName(sll, item.parent);
            if ((mi.FlagsWA & 0x01) != 0) item.allowAll = true;
            res.Add(item);
        }
        /// <summary>
        /// Adds one schedule group as an item. dirType is copied from the group, and only groups of
        /// dirType 1 are marked as having children.
        /// </summary>
        private void addGroupItem(myViewBag v, ScheduleGroups mi, List<TvtAngMediaItem> res)
        {
            if (mi == null) return;
            if (res == null) res = new List<TvtAngMediaItem>();
            TvtAngMediaItem item = new TvtAngMediaItem();
            item.text = mi.name;
            item.parent = mi.level;
            item.id = mi.compteur;
            item.dirType = mi.dirType;
            if (item.dirType == 1) item.hasItems = true;
            res.Add(item);
        }
        /// <summary>
        /// With id &lt;= 0, it returns just the user's startingLevelGroups group as a single item.
        /// With a positive id, it returns the groups under that level. It returns null when there
        /// is nothing to show, and an empty list is never returned.
        /// </summary>
        private List<TvtAngMediaItem> getGroupsFromId(int id)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            AjouteDebug("getGroupsFromId id=" + id);
            List<TvtAngMediaItem> res = null;
            try
            {
                if (v.tvtUser != null)
                {
                    if (id <= 0)
                    {
                        id = v.tvtUser.startingLevelGroups;
                        if (id == 0)
                        {
                            AjouteDebug("getGroupsFromId startingLevelGroups=0!");
                        }
                        if (id != 0)
                        {
                            ScheduleGroups mi = v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                            if (mi != null)
                            {
                                res = new List<TvtAngMediaItem>();
                                addGroupItem(v, mi, res);
                            }
                            else
                            {
                                AjouteDebug("getGroupsFromId mi=null!");
                            }
                        }
                    }
                    else
                    {
                        List<ScheduleGroups> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleGroupsFromLevelSQL(v.myTVTHelper.TVT.myCompanyID, id);
                        if (sll != null && sll.Count > 0)
                        {
                            res = new List<TvtAngMediaItem>();
                            for (int i = 0; i < sll.Count; i++)
                            {
                                addGroupItem(v, sll[i], res);
                            }
                        }
                    }
                }


            }
            catch (System.Exception exp3)
            {
                AjouteDebug("getGroupsFromId  Exception error:" + exp3.Message.ToString());
            }

            return res;
        }
        /// <summary>
        /// Returns schedule level items, or null. With id &lt; 0, it checks that a start right is
        /// set and then returns the user's starting level. With id 0, it returns the starting level
        /// directly. With a positive id, it returns every level whose level equals id, meaning the
        /// children of that node.
        /// </summary>
        private List<TvtAngMediaItem> getSLFromId(int id)
        {
            myViewBag v = getViewBag(true);
            if (v == null) return null;
            if (v.userEmail == "") return null;
            AjouteDebug("getSLFromId id=" + id);
            List<TvtAngMediaItem> res = null;

            try
            {
                if (v.tvtUser != null)
                {
                    if (id < 0)
                    {
                        // on choisit le premier disponible
                        int st = 460;
                        // Only the five even indexes 460, 462, 464, 466 and 468 are checked, and
                        // the first non-zero value wins. If all are zero, null is returned.
                        for (int i = 0; i < 10; i += 2)
                        {
                            int val = v.tvtUser.R.rights[st + i];
                            if (val != 0)
                            {
                                id = val;
                                break;
                            }
                        }
                        if (id == 0)
                        {
                            AjouteDebug("getSLFromId P1 for id=" + id);
                            return null;
                        }


                        if (id != 0)
                        {
                            List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                            if (sll != null && sll.Count > 0)
                            {
                                // The dictionary is keyed by compteur, so a duplicate compteur
                                // throws on Add, which is caught and leaves res null.
                                Dictionary<int, ScheduleLevels> keyRef = new Dictionary<int, ScheduleLevels>();
                                for (int i = 0; i < sll.Count; i++)
                                {
                                    keyRef.Add(sll[i].compteur, sll[i]);
                                }
                                for (int i = 0; i < sll.Count; i++)
                                {
                                    if (sll[i].compteur == v.tvtUser.startingLevel)
                                    {
                                        res = new List<TvtAngMediaItem>();
                                        addSLItem(v, keyRef, sll[i], res);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (id == 0)
                        {
                            id = v.tvtUser.startingLevel;
                            if (id == 0)
                            {
                                AjouteDebug("getSLFromId for id=" + id);
                                return null;
                            }
                            if (id != 0)
                            {
                                List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                                if (sll != null && sll.Count > 0)
                                {
                                    AjouteDebug("getSLFromId P3 sll.Count=" + sll.Count);
                                    Dictionary<int, ScheduleLevels> keyRef = new Dictionary<int, ScheduleLevels>();
                                    for (int i = 0; i < sll.Count; i++)
                                    {
                                        keyRef.Add(sll[i].compteur, sll[i]);
                                    }
                                    for (int i = 0; i < sll.Count; i++)
                                    {
                                        if (sll[i].compteur == v.tvtUser.startingLevel)
                                        {
                                            res = new List<TvtAngMediaItem>();
                                            addSLItem(v, keyRef, sll[i], res);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            AjouteDebug("getSLFromId P4");
                            // Every level whose parent is id is added in list order, for example
                            // all sub-levels of level 7 when id is 7.
                            List<ScheduleLevels> sll = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
                            if (sll != null && sll.Count > 0)
                            {
                                AjouteDebug("getSLFromId P5 sll.Count=" + sll.Count);
                                Dictionary<int, ScheduleLevels> keyRef = new Dictionary<int, ScheduleLevels>();
                                for (int i = 0; i < sll.Count; i++)
                                {
                                    keyRef.Add(sll[i].compteur, sll[i]);
                                }
                                for (int i = 0; i < sll.Count; i++)
                                {
                                    if (sll[i].level == id)
                                    {
                                        if (res == null)
                                        {
                                            res = new List<TvtAngMediaItem>();
                                        }
                                        addSLItem(v, keyRef, sll[i], res);
                                    }
                                }
                            }
                        }
                    }
                }


            }
            catch (System.Exception exp3)
            {
                AjouteDebug("getSLFromId  Exception error:" + exp3.Message.ToString());
            }
            // A null result is logged with the final id, which is the resolved start id when the
            // caller passed 0 or a negative value.
            if(res == null)
            {
                AjouteDebug("getSLFromId P6 for id=" + id);
            }
            return res;
        }
        /// <summary>
        /// Adds one user as a folder item. When root is true the parent is left unset so the client
        /// shows the user at the top. Bit 30 of webAccessRights sets legal, and hasItems is true
        /// when the user list query for this user's Compteur returns anyone, which costs one query
        /// per user. A failure is logged and the item is skipped.
        /// </summary>
        private void addUserItem(myViewBag v, TVTUser mi, List<TvtAngMediaItem> res, bool root)
        {
            if (mi == null) return;
            try
            {
                mi.putArgument();
                TvtAngMediaItem item = new TvtAngMediaItem();
                item.text = mi.Name;
                if (!root) item.parent = mi.Admin;
                item.id = mi.Compteur;
                item.dirType = 1;
                // on verifie le flag legal
                bool val = v.myTVTHelper.getBitFromValue(mi.webAccessRights, 30);
                if (val)
                {
                    item.legal = true;
                }

                List<TVTUser> l = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, mi.Compteur, 1, "");
                if (l != null && l.Count > 0)
                {
                    item.hasItems = true;
                }
                res.Add(item);
            }
            catch (System.Exception exp3)
            {
                AjouteDebug("addUserItem Exception error:" + exp3.Message.ToString());
            }
        }

        /// <summary>
        /// Returns the user tree under a fixed root user, and only on two specific hosts for users
        /// with a non-zero rights[41]. On the second host the root depends on whether the caller
        /// is, or sits under, user 6726 in the Admin chain.
        /// </summary>
        [Authorize]
        [HttpPost]
        public IEnumerable<TvtAngMediaItem> getMasterUserList()
        {
            AjouteDebug("getMasterUserList");
            try
            {
                myViewBag v = getViewBag(true);
                if (v == null) return null;
                if (v.userEmail == "") return null;
                if (v.tvtUser == null) return null;
                // The URL is lower-cased so the host checks ignore case.
                string uri = mediasURL.ToLower();

                if ((!uri.Contains("n6.dorrera.example") && !uri.Contains("norvanix.braralin.example")))
                {
                    AjouteDebug("getMasterUserList only on some servers!");
                    return null;
                }
                if (v.tvtUser.R.rights[41] == 0)
                {
                    AjouteDebug("getMasterUserList only for site admin!");
                    return null;
                }
                AjouteDebug("getMasterUserList P1");
                    int id = 0;
                    if (uri.Contains("n6.dorrera.example"))
                    {
                        id = 18;
                    }
                    // The second host check runs after the first, so its id wins if both hosts
                    // appear in the URL.
                    if (uri.Contains("norvanix.braralin.example"))
                    {
                        id = 3476;
                        if (v.tvtUser.Compteur == 6726)
                        {
                            id = 6726;
                        }
                        else
                        {
                            // The walk goes up through Admin parents, at most 20 steps, so a
                            // cyclic chain cannot loop forever. For example, Admin 100 whose own
                            // Admin is 6726 reaches 6726 on the second step, which sets id to
                            // 6726. The walk stops with 3476 when a parent is missing or Admin is
                            // 0.
                            int next = v.tvtUser.Admin;
                            int safe1 = 0;
                            if (next != 0)
                            {
                                while (next != 0 && safe1 < 20)
                                {
                                    TVTUser u1 = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(next);
                                    if (u1 != null)
                                    {
                                        if (u1.Compteur == 6726)
                                        {

                                            id = 6726;
                                            break;
                                        }
                                        else
                                        {
                                            if (u1.Compteur == 9176)    // users de qualif 
                                            {
                                                return null;
                                            }
                                            next = u1.Admin;
                                        }
                                    }
                                    else
                                    {
                                        next = 0;
                                    }
                                    safe1++;
                                }
                            }
                        }
                    }
                    if (id == 0)
                    {
                        AjouteDebug("getMasterUserList cannot find root id!");
                        return null;
                    }
                    // The chosen id is passed with true so its users are built as top-level items.
                    return getUsersFromId(id, true);
            }
            catch (System.Exception exp3)
            {
                AjouteDebug("getMasterUserList Exception error:" + exp3.Message.ToString());
            }
            return null;
        }

    }

}
