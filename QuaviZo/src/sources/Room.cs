/*
 * Represents one room, holding both its stored configuration and the live state of its Exchange
 * streaming notifications. The EWS callbacks OnEvent, OnError and OnDisconnect only set the change
 * code and a timestamp, and closeConnection later releases the connection, subscription and
 * service and clears that state. Param1 packs extra settings as numbered arguments: metArgument
 * unpacks them into runtime fields and refreshes the equipment flags from Flags1, faitArgument
 * packs them back through addArgument, and getArgument reads one key. copie, update and compare
 * copy, merge or diff configuration fields, and copieRI builds display info after running
 * metArgument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Exchange.WebServices.Data;
using DorvoMex.Models;


namespace QuaviZo.sources
{
    /// <summary>
    /// XmlSerializer writes the fields without XmlIgnore; fields marked XmlIgnore hold runtime
    /// state such as the EWS connection and are left out of the XML.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class Room
    {
        /// <summary>
        /// copie sets this to 0 on its copies, and compare does not look at it, so two rooms with
        /// different ids can still match.
        /// </summary>
        public int id = 0;                     // database id
        public string calendarId = "";          // calendar Id
        public string signageName = "";          // signage name
        public string name = "";                // resource name
        public string user = "";                // resource user
        public string password = "";            // resource password
        /// <summary>
        /// copie copies it and compare checks it (R5) alongside the plain password; nothing in this
        /// class derives one from the other.
        /// </summary>
        public string cryptedPassword = "";         // cryptage of the password to be stored on the database

        public int capacity = 0;                // room capacity
        /// <summary>
        /// metArgument overwrites this from Flags1 bit 0, and projector, IWhiteboard, Screen and
        /// Computer from bits 1 to 4 in the same way.
        /// </summary>
        public bool visio = false;              // videoconf
        public bool projector = false;          // projector
        public bool IWhiteboard = false;        // IWhiteboard
        public bool Screen = false;             // Screen
        public bool Computer = false;             // Computer

        public string nearRooms = "";           // other nearby rooms
        public bool parfs = false;              // perfume detection
        public bool parfsNot = false;           // perfume not detected
        public string description = "";         // resource description
        public int logoID = 0;                  // id of the logo displayed next to the resource name
        public string logo = "";                // name of the logo displayed next to the resource name
        /// <summary>
        /// copieRI passes it to the room info unchanged, and compare checks it as R19.
        /// </summary>
        public int flags = 0;                   // to be specified
        public bool mustDetect = false;         // the 'parfum' (= perfume) sensor must be detected
        public string nomCleode = "";           // name of the CLEODE device
        public int site = 0;                    // site
        public int type = 0;                    // resource type
        /// <summary>
        /// Bit field read through getBitFromValue: bit 0 visio, 1 projector, 2 IWhiteboard, 3
        /// Screen, 4 Computer, 5 codeConfirmation. For example, 5 (binary 101) makes metArgument
        /// turn visio and IWhiteboard on and the other four off.
        /// </summary>
        public int Flags1 = 0;                  // flags personalisation (videoconf, whiteboard...)
        public int Flags2 = 0;                  // flags personalisation (videoconf, whiteboard...)
        public int mid = 0;                     // override message
        public int order = 0;                   // place order
        //extra fields are used to extend the Room structure without changing the database structure
        public string Param1 = "";              // parameters  ID of floor, order to be shown on the floor, id of floorplan,name of floorplan, informations
        public string Param2 = "";              // parameter
        public string Param3 = "";              // parameter
        public string Param4 = "";              // parameter
        public string Param5 = "";              // parameter
        public string Param6 = "";              // parameter

        [XmlIgnore] public roomStatsResult res;
        /// <summary>
        /// closeConnection releases these and sets them to null, in the order connection, then
        /// subscription, then service.
        /// </summary>
        [XmlIgnore] public StreamingSubscriptionConnection connection = null;           // connexion csr
        [XmlIgnore] public StreamingSubscription streamingsubscription = null;         // subscription

        [XmlIgnore] public ExchangeService myService = null;
        /// <summary>
        /// closeConnection sets this to null along with the connection objects.
        /// </summary>
        [XmlIgnore] public EWSTraceListener traceListener = null;            // to debug


        [XmlIgnore] public string debugMessage = "";               // debug message
        [XmlIgnore] public bool error = false;                     // detected error
        [XmlIgnore] public int count = 0;                          // number of events since the begining
        [XmlIgnore] public int lastCount = 0;
        [XmlIgnore] public bool ready = false;

        //util pour les stats
        [XmlIgnore] public DateTime lastDateSynchro = new DateTime(1900, 1, 1);
        /// <summary>
        /// Unlike lastDateSynchro it has no XmlIgnore, so its value is serialized with the stored
        /// room data.
        /// </summary>
        public DateTime lastStat = new DateTime(1900, 1, 1);

        /// <summary>
        /// update sets this to true when any field it merges differs from the source; update never
        /// clears it, and copie starts new rooms at false.
        /// </summary>
        public bool modifs = false;

        /// <summary>
        /// Path of the text log that AjouteDebug creates on first use and appends to afterwards.
        /// </summary>
        private string debugFileName = @"c:\braralin\prive\dotnet\TELREVEXBooking\room.txt";

        /// <summary>
        /// Releases the EWS connection, the subscription and the service in turn, each in its own
        /// try, so a failure on one is logged and the others are still released. Each reference is
        /// set to null even when its release throws, so a later connection attempt starts from
        /// empty fields.
        /// </summary>
        public void closeConnection()
        {
            try
            {
                if (connection != null)
                {
                    try
                    {
                        // Close is only called on an open connection; a connection that has
                        // already dropped goes straight to Dispose.
                        if (connection.IsOpen)
                        {
                            connection.Close();
                        }
                        // The pattern test disposes the connection only when its runtime type
                        // implements IDisposable.
                        if (connection is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug($"!!! room {name} close connection error: {ex.Message}");
                    }
                    finally
                    {
                        connection = null;
                    }
                }

                if (streamingsubscription != null)
                {
                    try
                    {
                        // Unsubscribe is a call to the server, so it can fail on a broken link;
                        // that failure is only logged as a warning.
                        streamingsubscription.Unsubscribe();
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug($"!!! room {name} unsubscribe warning: {ex.Message}");
                    }
                    finally
                    {
                        streamingsubscription = null;
                    }
                }

                if (myService != null)
                {
                    try
                    {
                        // Gives the service point a 1 ms idle time, so pooled HTTP connections to
                        // the service URL are released soon after. The service point is shared by
                        // every room on the same server, so it keeps the default connection limit.
                        var sp = ServicePointManager.FindServicePoint(myService.Url);
                        sp.ConnectionLimit = ServicePointManager.DefaultConnectionLimit;
                        sp.MaxIdleTime = 1;
                        sp.CloseConnectionGroup(Guid.NewGuid().ToString());
                    }
                    catch (Exception ex)
                    {
                        AjouteDebug("ServicePoint cleanup warning:" + ex.Message);
                    }
                    // This runs outside the try, so the service is dropped even when the service
                    // point cleanup throws.
                    myService = null;
                }

                // Reset all subscription state
                notifications = false;
                stateNotify = true;
                change = 0;
                traceListener = null;

            }
            catch (Exception ex)
            {
                // If anything outside the inner tries throws, this catch clears the same
                // references and flags, so the room is still left disconnected.
                AjouteDebug($"!!! room {name} closeConnection fatal error: {ex.Message}");
                // Force cleanup even if exceptions occurred
                connection = null;
                streamingsubscription = null;
                myService = null;
                notifications = false;
                stateNotify = true;
                traceListener = null;
            }
        }

        /// <summary>
        /// Records a dropped connection as change code 4, with the time in lastChangeNotify;
        /// nothing here reopens the connection.
        /// </summary>
        public void OnDisconnect(object sender, SubscriptionErrorEventArgs args)            // Callback function on disconnect
        {
            try
            {
                change = 4;    // disconnection
                lastChangeNotify = DateTime.Now;
            }
            catch (Exception ex)
            {
                AjouteDebug("!!! room " + name + " OnDisconnect exception:" + ex.Message);
                // Falls back to code 3, the same code OnError and a failing OnEvent use.
                change = 3;      // need to disconnect and reconnect
                lastChangeNotify = DateTime.Now;
            }
        }

        /// <summary>
        /// Turns each item event into change code 2, with the time in lastChange; folder events are
        /// only logged. Several item events in one batch all set the same code, so together they
        /// leave a single pending change.
        /// </summary>
        public void OnEvent(object sender, NotificationEventArgs args) //Callback function on receipt of an event
        {
            try
            {
                StreamingSubscription subscription = args.Subscription;

                // Loop through all item-related events.
                foreach (NotificationEvent notificationEvent in args.Events)
                {
                    if (notificationEvent is ItemEvent)
                    {
                        ItemEvent itemEvent = (ItemEvent)notificationEvent;
                        AjouteDebug("room=" + name + " ItemId: " + itemEvent.ItemId.UniqueId+" type:"+ notificationEvent.EventType.ToString());
                        change = 2;     // annule et recharge
                        lastChange = DateTime.Now;
                    }
                    else
                    {
                        // Any notification that is not an ItemEvent is handled as a FolderEvent.
                        // If the cast or anything else in the loop throws, the catch below marks
                        // the room for reconnection with code 3.
                        FolderEvent folderEvent = (FolderEvent)notificationEvent;
                        AjouteDebug("room=" + name + " folder=" + folderEvent.FolderId.UniqueId);
                        //autre event => ignorer
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("!!! room " + name + " OnEvent( exception:" + ex.Message);
                AjouteError("Notify OnEvent exception for room:" + name + " exception=" + ex.Message);
                change = 3;      // need to disconnect and reconnect
                // Error paths stamp lastChangeNotify, while item events stamp lastChange.
                lastChangeNotify = DateTime.Now;
            }
        }

        /// <summary>
        /// Logs the exception message when one is supplied. In every case it then sets change code
        /// 3, with the time in lastChangeNotify.
        /// </summary>
        public void OnError(object sender, SubscriptionErrorEventArgs args)                 // Callback function on error
        {
            if (args != null && args.Exception != null)
            {
                Exception ex = args.Exception;
                AjouteDebug("room=" + name + " OnError received=" + ex.Message);
                AjouteError("Notify Error received for room=" + name + " error = " + ex.Message);
            }
            else
            {
                AjouteError("Notify Error received for room=" + name + " OnError received");
            }
            change = 3;     // need to disconnect and create a new connection
            lastChangeNotify = DateTime.Now;
        }

        /// <summary>
        /// On each call, opens the log file, writes one line prefixed with the current local date
        /// and time and a colon, then closes the file. Any I/O exception is swallowed, so a failed
        /// write loses the message without reaching the caller.
        /// </summary>
        public void AjouteDebug(string mes)
        {
            try
            {
                StreamWriter FileWriter;
                if (File.Exists(debugFileName))
                {
                    FileWriter = File.AppendText(debugFileName);
                }
                else
                {
                    FileWriter = File.CreateText(debugFileName);
                }
                FileWriter.WriteLine(DateTime.Now.ToString() + ":" + mes);
                FileWriter.Flush();
                FileWriter.Close();
            }
            catch
            { }
        }
        /// <summary>
        /// Forwards the message to TELREVEXBookingErrors.ajouteErreur together with this room's
        /// building element id, site, id and names; any exception from that call is ignored.
        /// </summary>
        public void AjouteError(string mess)
        {
            try
            {
                TELREVEXBookingErrors.ajouteErreur(idBElt, site, id, name, mess, 1, nomBelt, nomBat);
            }
            catch
            {
            }
        }

        /// <summary>
        /// copie le status de la salle
        /// </summary>
        public Room copie()
        {
            // Builds a new room and copies the configuration fields one by one. Runtime state such
            // as the connection, event lists, floor fields and change code keeps the defaults of a
            // fresh Room, and the copy gets id 0 and modifs false.
            Room newr = new Room();
            try
            {
                newr.id = 0;

                newr.idBElt = this.idBElt;

                newr.calendarId = this.calendarId;       // calendar Id
                newr.calendarName = this.calendarName;      // nom du calendrier
                newr.signageName = this.signageName;
                newr.name = this.name;            // resource name
                newr.user = this.user;            // resource user
                newr.password = this.password;        // resource password
                newr.cryptedPassword = this.cryptedPassword;  // password encrypted

                newr.capacity = this.capacity;            // room capacity
                newr.visio = this.visio;              // videoconf
                newr.projector = this.projector;          // projector
                newr.IWhiteboard = this.IWhiteboard;        // IWhitheboard
                newr.Screen = this.Screen;              // screen
                newr.Computer = this.Computer;            // Computer
                newr.codeConfirmation = this.codeConfirmation;    // Confirmation code

                newr.nearRooms = this.nearRooms;          // other nearby rooms
                newr.parfs = this.parfs;              // perfume detection
                newr.parfsNot = this.parfsNot;           // perfume not detected
                newr.description = this.description;        // resource description
                newr.logoID = this.logoID;              // id of the logo displayed next to the resource name
                newr.logo = this.logo;               // name of the logo displayed next to the resource name
                newr.flags = this.flags;                // to be specified
                newr.mustDetect = this.mustDetect;           // the 'parfum' (= perfume) sensor must be detected
                newr.nomCleode = this.nomCleode;           // name of the CLEODE device
                newr.site = this.site;               // site
                newr.type = this.type;               // resource type
                newr.Flags1 = this.Flags1;              // flags personalisation (videoconf, whiteboard...)
                newr.Flags2 = this.Flags2;              // flags personalisation (videoconf, whiteboard...)               
                newr.mid = this.mid;                 // override message
                newr.order = this.order;                // place order                    
                newr.Param1 = this.Param1;              // parameter
                newr.Param2 = this.Param2;              // parameter
                newr.Param3 = this.Param3;              // parameter
                newr.Param4 = this.Param4;              // parameter
                newr.Param5 = this.Param5;              // parameter
                newr.Param6 = this.Param6;              // parameter
                newr.modifs = false;
            }
            catch { }
            return newr;
        }
        /// <summary>
        /// copie le status de la salle
        /// </summary>
        public void update(Room source)
        {
            // Only seven fields are merged from the source: calendarId, signageName, capacity,
            // Flags1, description, logoID and logo. Each one that differs is copied and sets
            // modifs; when all are identical, modifs stays as it was.
            if (this.calendarId != source.calendarId) { this.calendarId = source.calendarId; this.modifs = true; } 
            if (this.signageName != source.signageName) { this.signageName = source.signageName; this.modifs = true; } 
            if (this.capacity != source.capacity) { this.capacity = source.capacity; this.modifs = true; } 
            if (this.Flags1 != source.Flags1) { this.Flags1 = source.Flags1; this.modifs = true; } 
            if (this.description != source.description) { this.description = source.description; this.modifs = true; } 
            if (this.logoID != source.logoID) { this.logoID = source.logoID; this.modifs = true; } 
            if (this.logo != source.logo) { this.logo = source.logo; this.modifs = true; } 
        }


        /// <summary>
        /// Calls metArgument first, so the floor plan name, the IPX800 value and the equipment
        /// booleans used below come from the current Param1 and Flags1.
        /// </summary>
        public TELREVEXRoomInfo copieRI(int mode)
        {
            metArgument();
            TELREVEXRoomInfo info = new TELREVEXRoomInfo();
            info.calendarId = calendarId;
            info.id = id;         // id in the database
            info.idBElt = idBElt;
            info.name = name;     // room name
            info.signage_name = signageName;     // room name
            // An empty signage name falls back to the room name.
            if (info.signage_name == "") info.signage_name = info.name;
            info.capacity = capacity;   // room capacity
            info.nearRooms = nearRooms;  // other nearby rooms (format is <room1> [,<room2>...] )
            info.IWhiteboard = IWhiteboard;       // whiteboard present (0) or electronic board (1) or display (2), if combined with visio value is 100, 101 or 102
            info.projector = projector;   // projector present (true) or not (false)
            info.Screen = Screen;    // screen present (true) or not (false)
            info.visio = visio;       // videoconference present (true) or not (false)
            info.Computer = Computer;     // Compter present (true) or not (false)
            info.codeConfirmation = codeConfirmation;  // confirmation code 
            info.parfs = parfs;       // smell detected
            info.parfsNot = parfsNot;    //smell not detceted
            info.description = description; // resource description
            info.logoID = logoID;        // logo displayed next to the resource name
            info.logo = logo;     // name of the logo displayed next to the resource name
            info.flags = flags;         // cf. Rooflags flags 
            // Any Flags1 bit that is set forces the matching info flag to true, while a clear bit
            // leaves the value copied above; e.g. Flags1 = 2 sets info.projector.
            bool visio100 = getBitFromValue(Flags1, 0); if (visio100) info.visio = true;
            bool projector100 = getBitFromValue(Flags1, 1); if (projector100) info.projector = true;
            bool IWhiteboard100 = getBitFromValue(Flags1, 2); if (IWhiteboard100) info.IWhiteboard = true;
            bool Screen100 = getBitFromValue(Flags1, 3); if (Screen100) info.Screen = true;
            bool Computer100 = getBitFromValue(Flags1, 4); if (Computer100) info.Computer = true;
            bool codeConfirmation100 = getBitFromValue(Flags1, 5); if (codeConfirmation100) info.codeConfirmation = true;

            info.occupancy = occupancy;
            // Builds a forward-slash path with spaces encoded, e.g. "plan A.png" becomes
            // "TELREVEXCloud:/Medias/videos/plan%20A.png"; with no floor plan name, floorPlanMask
            // is not set here.
            if (floorPlanMediaName != "")
            {
                info.floorPlanMask = "TELREVEXCloud:\\Medias\\videos\\" + floorPlanMediaName;
                info.floorPlanMask = info.floorPlanMask.Replace('\\', '/');
                info.floorPlanMask = info.floorPlanMask.Replace(" ", "%20");
            }
            // A "mail:" prefix is dropped, e.g. "mail:salle1" gives "salle1"; any other calendar
            // name is used as is.
            if (calendarName.StartsWith("mail:"))
            {
                info.roomEmail = calendarName.Substring(5);
            }
            else
            {
                info.roomEmail = calendarName;
            }
            info.IPX800 = this.IPX800;
            // The booking policy groups become one comma-separated string, e.g. groups A and B
            // give "A,B"; with no policy or no groups, the field is not set.
            if (bp != null && bp.groups != null && bp.groups.Count > 0) {
                info.bookinPolicyGroupList = String.Join(",",bp.groups.ToArray());
            }
            return info;
        }
        /// <summary>
        /// numByte is a bit index, not a byte index. For example, val 10 (binary 1010) gives true
        /// for numByte 1 (mask 2) and false for numByte 2 (mask 4).
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int v = 1 << numByte;
            if ((val & v) != 0) return true; else return false;
        }
        /// <summary>
        /// Returns null when tvtr is null, and otherwise a new list holding each event's own
        /// copie(). Adding to or removing from the returned list therefore leaves tvtr's membership
        /// unchanged.
        /// </summary>
        public List<TELREVEXRoomEvent> copyTvtr()
        {
            if (tvtr == null) return null;
            List<TELREVEXRoomEvent> tvtr1 = new List<TELREVEXRoomEvent>();
            if (tvtr.Count > 0)
            {
                for (int i = 0; i < tvtr.Count; i++)
                {
                    tvtr1.Add(tvtr[i].copie());
                }
            }
            return tvtr1;
        }

        /// <summary>
        /// metArgument fills these from Param1 and faitArgument writes them back into Param1; they
        /// are left out of the XML and reach storage only through Param1.
        /// </summary>
        [XmlIgnore] public int floorID = 0;
        [XmlIgnore] public int floorOrder = 0;
        /// <summary>
        /// Text form of floorIDrf, as "id-order" pairs joined by ';', e.g. "3-1;5-2". faitArgument
        /// regenerates it from floorIDrf, so the list is what gets stored.
        /// </summary>
        [XmlIgnore] public string floorIDs = "";
        [XmlIgnore] public List<RoomFloor> floorIDrf = new List<RoomFloor>();
        [XmlIgnore] public string IPX800 = "";
        [XmlIgnore] public string personInCharge = "";
        [XmlIgnore] public string defaultDescription = "";
        [XmlIgnore] public int floorPlanMediaId = 0;
        [XmlIgnore] public string floorPlanMediaName = "";
        [XmlIgnore] public bool occupancy = false;
        [XmlIgnore] public bool batteryTooOldMessage = false;

        [XmlIgnore] public int googleWatchEvent = 0;
        /// <summary>
        /// A value of 1900-01-01 means unset: metArgument resets the field to it, and faitArgument
        /// leaves out argument 6 while the field holds it.
        /// </summary>
        [XmlIgnore] public DateTime googleWatchEventDate = new DateTime(1900, 1, 1);
        [XmlIgnore] public bool googleWatchSignal = false;
        [XmlIgnore] public DateTime googleWatchSignalDate = new DateTime(1900, 1, 1);
        [XmlIgnore] public DateTime googleWatchSignalDate1 = new DateTime(1900, 1, 1);


        public DateTime? lastMoveDt = null;
        public DateTime? lastNoMoveDt = null;
        public DateTime? lastVoltage = null;
        /// <summary>
        /// 0 means nothing is pending, and closeConnection restores it to 0.
        /// </summary>
        [XmlIgnore] public int change = 0;        // change mode: 2: event changed, 3: error, 4: disconnected

        [XmlIgnore] public DateTime lastChange = new DateTime(1900, 1, 1);   // last change date
        [XmlIgnore] public DateTime lastChangeNotify = new DateTime(1900, 1, 1);   // last notification date

        [XmlIgnore] public DateTime lastConnectionNotify = new DateTime(1900, 1, 1);   // last notification date

        /// <summary>
        /// closeConnection resets this to true.
        /// </summary>
        [XmlIgnore] public bool stateNotify = true; // true= notification in an OK state, false= notification not ok
        [XmlIgnore] public DateTime lastEWSDate = new DateTime(1900, 1, 1);   // last EWS date
        [XmlIgnore] public DateTime lastSaved = new DateTime(1900, 1, 1);   // last date history added

        [XmlIgnore] public DateTime lastError = new DateTime(1900, 1, 1);   // last error date
        [XmlIgnore] public addEventClass addEv = null;
        [XmlIgnore] public addEventClass addEv1 = null;
        /// <summary>
        /// closeConnection resets this to false.
        /// </summary>
        [XmlIgnore] public bool notifications = false;          // true: notifications needed
        [XmlIgnore] public roomStatsDemand d = new roomStatsDemand();
        /// <summary>
        /// copyTvtr copies this list element by element.
        /// </summary>
        [XmlIgnore] public List<TELREVEXRoomEvent> tvtr = new List<TELREVEXRoomEvent>();
        [XmlIgnore] public List<TELREVEXRoomEvent> tvtrCopie = new List<TELREVEXRoomEvent>();
        [XmlIgnore] public List<TELREVEXRoomEvent> old_tvtr = null;   // tvtr avant modif
        public bool occupied = false;
        public bool clign = false;
        public bool clign1 = false;
        public string idResa = "";
        public int idCapteur = 0;
        public int idCapteurLum = 0;
        [XmlIgnore] public string url = "";          // URL of the EWS service
        [XmlIgnore] public bool exchange2007Mode = false;        // need to use Exchange 2007 mode instead of exchange 2013

        [XmlIgnore] public int nbreJour = 2;            // number of days read
        [XmlIgnore] public int nbreJour2 = 0;            // number of days read

        [XmlIgnore] public bool trouve = false;             // for the price list
        [XmlIgnore] public int nbreJour1 = 0;           // for the tariff grid

        [XmlIgnore] public roomBookinPolicy bp = null;          // for booking policy
        [XmlIgnore] public bool bookinPolicy = false;          // need to use booking policy
        [XmlIgnore] public bool hasParfs = false;          // detection via carrÃ© culotte
        [XmlIgnore] public DateTime lastModified = new DateTime(1900, 1, 1);   // last modification                                                                                 

        /// <summary>
        /// May carry a "mail:" prefix, which copieRI strips to get the room email; compare checks
        /// it as R33.
        /// </summary>
        public string calendarName = "";

        public List<ressource> ressources = new List<ressource>();

        /// <summary>
        /// metArgument recomputes this from Flags1 bit 5, so any value set directly is overwritten
        /// there.
        /// </summary>
        public bool codeConfirmation = false;
        public DateTime lastModifiedEvent = new DateTime(1900, 1, 1);
        /// <summary>
        /// copie copies it and it is passed to the room info and the error log, though it is not
        /// serialized.
        /// </summary>
        [XmlIgnore] public int idBElt = 0;
        [XmlIgnore] public string nomBat = "";
        [XmlIgnore] public string nomBelt = "";        
        [XmlIgnore] public string informations = "";       // for room information
        public List<DorvoMex.Models.Appointment> appointments = new List<DorvoMex.Models.Appointment>();

        /// <summary>
        /// Checks the configuration fields in a fixed order and stops at the first difference,
        /// writing its code to cause and returning false; cause is untouched when every field
        /// matches. calendarId and signageName both report R1, and the equipment booleans are not
        /// compared directly because Flags1 (R24) carries their bits.
        /// </summary>
        public bool compare(Room r, ref string cause)
        {
            if (calendarId != r.calendarId) { cause = "R1"; return false; }
            if (signageName != r.signageName) { cause = "R1"; return false; }
            if (name != r.name) { cause = "R2"; return false; }
            if (user != r.user) { cause = "R3"; return false; }
            if (password != r.password) { cause = "R4"; return false; }
            if (cryptedPassword != r.cryptedPassword) { cause = "R5"; return false; }
            if (capacity != r.capacity) { cause = "R6"; return false; }
            if (nearRooms != r.nearRooms) { cause = "R13"; return false; }
            if (parfs != r.parfs) { cause = "R14"; return false; }
            if (parfsNot != r.parfsNot) { cause = "R15"; return false; }
            if (description != r.description) { cause = "R16"; return false; }
            if (logoID != r.logoID) { cause = "R17"; return false; }
            if (logo != r.logo) { cause = "R18"; return false; }
            if (flags != r.flags) { cause = "R19"; return false; }
            if (mustDetect != r.mustDetect) { cause = "R20"; return false; }
            if (nomCleode != r.nomCleode) { cause = "R21"; return false; }
            if (site != r.site) { cause = "R22"; return false; }
            if (type != r.type) { cause = "R23"; return false; }
            if (Flags1 != r.Flags1) { cause = "R24"; return false; }
            if (Flags2 != r.Flags2) { cause = "R25"; return false; }
            if (mid != r.mid) { cause = "R26"; return false; }
            if (order != r.order) { cause = "R27"; return false; }
            if (Param1 != r.Param1) { cause = "R28"; return false; }
            if (Param2 != r.Param2) { cause = "R29"; return false; }
            if (Param3 != r.Param3) { cause = "R30"; return false; }
            if (Param4 != r.Param4) { cause = "R31"; return false; }
            if (Param5 != r.Param5) { cause = "R32"; return false; }
            if (calendarName != r.calendarName) { cause = "R33"; return false; }
            return true;
        }
        /// <summary>
        /// Resets every field derived from Param1 first, so a key missing from Param1 yields the
        /// default rather than a stale value from an earlier call. A numeric argument that fails
        /// int.Parse leaves its field at 0.
        /// </summary>
        public void metArgument()
        {
            floorID = 0;
            floorIDs = "";
            floorIDrf = new List<RoomFloor>();
            floorOrder = 0;
            IPX800 = "";
            floorPlanMediaId = 0;
            floorPlanMediaName = "";
            informations = "";
            googleWatchEventDate = new DateTime(1900, 1, 1);
            personInCharge = "";
            defaultDescription = "";
            string s;
            if (Param1 != null && Param1 != "")
            {
                // Keys 1 to 3 hold integers; e.g. Param1 "1,12¤2,abc" gives floorID 12, and since
                // "abc" fails to parse, floorOrder stays 0.
                s = getArgument(Param1, 1);
                if (s != "")
                {
                    try
                    {
                        floorID = int.Parse(s);
                    }
                    catch { }
                }
                s = getArgument(Param1, 2);
                if (s != "")
                {
                    try
                    {
                        floorOrder = int.Parse(s);
                    }
                    catch { }
                }
                s = getArgument(Param1, 3);
                if (s != "")
                {
                    try
                    {
                        floorPlanMediaId = int.Parse(s);
                    }
                    catch { }
                }
                floorPlanMediaName = getArgument(Param1, 4);
                informations = getArgument(Param1, 5);
                s = getArgument(Param1, 6);
                if (s != "")
                {
                    System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                    // Argument 6 is read in the exact yyyy-MM-dd form that faitArgument writes.
                    googleWatchEventDate = DateTime.ParseExact(s, "yyyy-MM-dd",provider);
                }
                IPX800 = getArgument(Param1, 7);
                personInCharge = getArgument(Param1, 8);
                defaultDescription = getArgument(Param1, 9);
                floorIDs = getArgument(Param1, 10);
                if (floorIDs != "")
                {
                    try
                    {
                        // Parses "3-1;5-2" into RoomFloor entries (3, order 1) and (5, order 2).
                        // Pieces without '-' are skipped, and a parse failure ends the loop while
                        // keeping the entries already added.
                        List<string> floorIDlist = floorIDs.Split(';').ToList();
                        if (floorIDlist != null && floorIDlist.Count > 0)
                        {
                            for (int i = 0; i < floorIDlist.Count; i++)
                            {
                                List<string> floorInfosList = floorIDlist[i].Split('-').ToList();
                                if (floorInfosList != null && floorInfosList.Count > 1)
                                    {
                                        RoomFloor rf = new RoomFloor();
                                        rf.id = Int32.Parse(floorInfosList[0]);
                                        rf.order = Int32.Parse(floorInfosList[1]);
                                        floorIDrf.Add(rf);
                                    }
                            }
                        }
                    }
                    catch { }
                }
            }
            // The equipment booleans are overwritten from Flags1 on every call, whatever Param1
            // holds; e.g. Flags1 = 24 (binary 11000) leaves only Screen and Computer true.
            bool visio100 = getBitFromValue(Flags1, 0); if (visio100) visio = true; else visio = false;
            bool projector100 = getBitFromValue(Flags1, 1); if (projector100) projector = true; else projector = false;
            bool IWhiteboard100 = getBitFromValue(Flags1, 2); if (IWhiteboard100) IWhiteboard = true; else IWhiteboard = false;
            bool Screen100 = getBitFromValue(Flags1, 3); if (Screen100) Screen = true; else Screen = false;
            bool Computer100 = getBitFromValue(Flags1, 4); if (Computer100) Computer = true; else Computer = false;
            bool codeConfirmation100 = getBitFromValue(Flags1, 5); if (codeConfirmation100) codeConfirmation = true; else codeConfirmation = false;
        }
        /// <summary>
        /// Walks the "key,value" entries from left to right, reading the key before the next comma.
        /// When the key equals num it returns the text up to the next '¤' or the end; it returns ""
        /// as soon as a larger key appears, and otherwise jumps past the next '¤'. Keys must be in
        /// ascending order, which faitArgument provides.
        /// </summary>
        public string getArgument(string source, int num)
        {
            int ind = -1;
            int sind = -1;
            int valeur = -1;
            try
            {
                if (source == null || source == "") return "";
                // For "1,12¤4,plan A¤5,info", num 4 skips key 1 and returns "plan A", while num 3
                // stops at key 4 and returns "".
                while (true)
                {
                    sind = source.IndexOf(',', ind + 1);
                    // With no further comma there is no entry left, so the key is absent.
                    if (sind == -1) return "";
                    string v = source.Substring(ind + 1, sind - ind - 1);
                    // A key that is not a number throws here, and the catch returns "". A value
                    // containing ',' is kept whole, because only the text before an entry's first
                    // comma is read as the key.
                    valeur = int.Parse(v);
                    if (valeur > num) return "";
                    if (valeur == num)
                    {
                        ind = source.IndexOf('¤', sind + 1);
                        if (ind == -1)
                        {
                            return source.Substring(sind + 1);
                        }
                        else
                        {
                            return source.Substring(sind + 1, ind - sind - 1);
                        }
                    }
                    else
                    {
                        ind = source.IndexOf('¤', sind + 1);
                        if (ind == -1)
                        {
                            return "";
                        }
                    }
                }
            }
            catch { }
            return "";
        }
        /// <summary>
        /// Rebuilds Param1 from scratch in key order 1 to 10, leaving out fields that hold 0, "" or
        /// the 1900-01-01 date, so getArgument's stop on a larger key stays valid. For floorID 12,
        /// floorPlanMediaName "plan A" and the rest empty, Param1 becomes "1,12¤4,plan A".
        /// </summary>
        public void faitArgument()
        {
            Param1 = "";
            if (floorID != 0)
            {
                Param1 = addArgument(Param1, 1, floorID.ToString());
            }
            if (floorOrder != 0)
            {
                Param1 = addArgument(Param1, 2, floorOrder.ToString());
            }
            if (floorPlanMediaId != 0)
            {
                Param1 = addArgument(Param1, 3, floorPlanMediaId.ToString());
            }
            if (floorPlanMediaName != "")
            {
                Param1 = addArgument(Param1, 4, floorPlanMediaName);
            }
            if (informations != "")
            {
                Param1 = addArgument(Param1, 5, informations);
            }
            if (googleWatchEventDate != new DateTime(1900, 1, 1))
            {
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                string s = googleWatchEventDate.ToString("yyyy-MM-dd",provider);
                Param1 = addArgument(Param1, 6, s);
            }
            if (IPX800 != "")
            {
                Param1 = addArgument(Param1, 7, IPX800);
            }
            if (personInCharge != "")
            {
                Param1 = addArgument(Param1, 8, personInCharge);
            }
            if (defaultDescription != "")
            {
                Param1 = addArgument(Param1, 9, defaultDescription);
            }

            // floorIDs is regenerated from floorIDrf, so an edit made only to the floorIDs text is
            // replaced. Two floors, (3, order 1) and (5, order 2), give "3-1;5-2".
            floorIDs = "";
            if (floorIDrf != null && floorIDrf.Count > 0)
            {
                for (int i = 0; i < floorIDrf.Count; i++)
                {
                    if (floorIDs != "") floorIDs += ";";
                    floorIDs += floorIDrf[i].id + "-" + floorIDrf[i].order;
                }
            }
            if (floorIDs != "")
            {
                Param1 = addArgument(Param1, 10, floorIDs);
            }            
        }
        /// <summary>
        /// Appends one "num,arg" entry, preceded by '¤' unless source is empty. A null or empty arg
        /// returns source unchanged, so no empty entries are written; e.g. ("1,12", 4, "plan A")
        /// gives "1,12¤4,plan A".
        /// </summary>
        public string addArgument(string source, int num, string arg)
        {
            if (source == null) source = "";
            if (arg == null || arg == "") return source;
            else if (source == "") return source + num + ',' + arg;
            else return source + '¤' + num + ',' + arg;
        }
    }
}
