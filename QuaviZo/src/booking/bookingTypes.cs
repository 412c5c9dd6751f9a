// Own types that the booking engine uses and that stand nowhere else, with only the members it uses.
// The files the engine reads and writes (booking parameters, synchro, errors, action log, booking
// files of the displays) are XML, read and written with XmlSerializer.
global using TELREVEXActionLog = QuaviZo.sources.TVTActionLog;
global using TELREVEXBookingSynchro = QuaviZo.sources.TVTBookingSynchro;
global using TELREVEXBookingSynchroElt = QuaviZo.sources.TVTBookingSynchroElt;
global using TELREVEXBooking = QuaviZo.sources.TVTBooking;
global using TELREVEXRSS = QuaviZo.sources.TVTRSS;
global using TVTBookingAllErrorsElt = QuaviZo.sources.TVTBookingErrorElt;
global using TVToolsService = TVTBooking2.TVToolsService;
global using TELREVEXBookingSynchroErrors = QuaviZo.sources.TVTBookingSynchroErrors;
global using TELREVEXBookingSynchroErrorsElt = QuaviZo.sources.TVTBookingSynchroErrorsElt;
global using TELREVEXBookingConfirmations = QuaviZo.sources.TVTBookingConfirmations;
global using TELREVEXBookingConfirmation = QuaviZo.sources.TVTBookingConfirmation;
global using TELREVEXDisposition = QuaviZo.sources.TVTDisposition;
global using TELREVEXRoomTVToolsEventBDD = QuaviZo.sources.TVTRoomTVToolsEventBDD;
global using TELREVEXRoomTVToolsEventRecurBDD = QuaviZo.sources.TVTRoomTVToolsEventRecurBDD;
global using TELREVEXBookingErrors = QuaviZo.sources.TVTBookingErrors;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// load/write of a data class as an XML file (XmlSerializer); load returns null when the file can't be read.
    /// </summary>
    public class bookingXmlFile<T> where T : class
    {
        /// <summary>
        /// XmlIgnore keeps the message out of every file this base writes.
        /// </summary>
        [XmlIgnore]
        public string error = "";

        public T load(string fname)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using (StreamReader sr = new StreamReader(fname))
                {
                    // A file whose root element doesn't match T throws, which lands in the catch
                    // and gives null.
                    return (T)serializer.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                // error keeps the last failure message. A later successful load or write does not
                // clear it.
                error = ex.Message;
            }
            return null;
        }

        public string SerializeObjectToString(object o)
        {
            // The runtime type is used, so write serializes the derived class, not just the
            // members of bookingXmlFile.
            XmlSerializer xs = new XmlSerializer(o.GetType());
            using (StringWriter sw = new StringWriter())
            {
                xs.Serialize(sw, o);
                return sw.ToString();
            }
        }

        public void write(string fname)
        {
            try
            {
                // Failures are caught, not thrown, so a caller has to check error to know whether
                // the file was written.
                File.WriteAllText(fname, SerializeObjectToString(this), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }
    }

    /// <summary>
    /// Command block exchanged with the players and the jobs folder (com = command, command1..10, var1..10).
    /// </summary>
    public class GeneralParams : bookingXmlFile<GeneralParams>
    {
        public int com = 0;
        public string command1 = "";
        public string command2 = "";
        public string command3 = "";
        public string command4 = "";
        public string command5 = "";
        public string command6 = "";
        public string command7 = "";
        public int var1 = 0;
        public int var2 = 0;
        public int var3 = 0;
        public int var4 = 0;
        public int var5 = 0;
        public int var6 = 0;
        public int var7 = 0;
        public int var10 = 0;
        public string s1 = "";
        public List<int> destID = new List<int>();
    }

    /// <summary>
    /// The booking parameters file: one TVTBookingElt per calendar source.
    /// </summary>
    public class TVTBookingParam : bookingXmlFile<TVTBookingParam>
    {
        public List<TVTBookingElt> TVTBookingElts = new List<TVTBookingElt>();
        public bool modeDebug = false;
        public bool modeSpecialPost = false;
        /// <summary>
        /// A parameters file without maxEvents keeps 100, since missing elements leave the initial
        /// values.
        /// </summary>
        public int maxEvents = 100;

        /// <summary>
        /// XmlIgnore stops the alias from writing the same list a second time. Both names share one
        /// list.
        /// </summary>
        [XmlIgnore]
        public List<TVTBookingElt> TELREVEXBookingElts
        {
            get { return TVTBookingElts; }
            set { TVTBookingElts = value; }
        }

        /// <summary>
        /// Unpacks the arguments kept in the Param fields of each element, building and capteur.
        /// </summary>
        public void putParams()
        {
            // Null lists are skipped at every level. Each element is handled before its buildings,
            // and each building before its capteurs.
            if (TVTBookingElts == null) return;
            foreach (TVTBookingElt be in TVTBookingElts)
            {
                be.metArgument();
                if (be.Batiments == null) continue;
                foreach (Batiment bat in be.Batiments)
                {
                    bat.metArgument();
                    // Called after metArgument for the same building.
                    bat.metArgumentBooking();
                    if (bat.capteurs == null) continue;
                    foreach (capteur c in bat.capteurs) c.metArgument();
                }
            }
        }
    }

    public class TVTDisposition : bookingXmlFile<TVTDisposition>
    {
        public List<TVTDispositionElt> Dispositions = new List<TVTDispositionElt>();
    }

    public class TVTDispositionElt
    {
        public string dispo = "";
        public string dispoText = "";
    }

    /// <summary>
    /// Errors of the synchronisation of linked rooms, mailed in a report.
    /// </summary>
    public class TVTBookingSynchroErrors : bookingXmlFile<TVTBookingSynchroErrors>
    {
        public List<TVTBookingSynchroErrorsElt> BElts = new List<TVTBookingSynchroErrorsElt>();
        public bool modifs = false;
        public bool canSendMail = false;
        /// <summary>
        /// The serializer builds the object through its constructor, so a file without lastSent
        /// keeps 1900-01-01.
        /// </summary>
        public DateTime lastSent = new DateTime(1900, 1, 1);

        public bool compare(TVTBookingSynchroErrorsElt o)
        {
            foreach (TVTBookingSynchroErrorsElt e in BElts)
            {
                // Only id and both dates decide a match. The room, title and mail fields are
                // ignored, and an empty list never matches.
                if (e.id == o.id && e.startDate == o.startDate && e.endDate == o.endDate) return true;
            }
            return false;
        }
    }

    public class TVTBookingSynchroErrorsElt
    {
        public int roomID1;
        public int roomID2;
        public string roomName1 = "";
        public string roomName2 = "";
        public string title1 = "";
        public string title2 = "";
        public string mail1 = "";
        public string mail2 = "";
        public DateTime startDate1;
        public DateTime startDate2;
        public DateTime endDate1;
        public DateTime endDate2;
        public DateTime lastSent;
        public string messageForMail = "";
        public string id = "";
        public int roomID;
        public string roomName = "";
        public string title = "";
        public string mail = "";
        public DateTime startDate;
        public DateTime endDate;
        public bool newItem = false;
    }

    /// <summary>
    /// Check-ins of the rooms (appointment id confirmed, sensor that confirmed it).
    /// </summary>
    public class TVTBookingConfirmations : bookingXmlFile<TVTBookingConfirmations>
    {
        public List<TVTBookingConfirmation> Elts = new List<TVTBookingConfirmation>();
    }

    public class TVTBookingConfirmation
    {
        public string id = "";
        public bool confirmed = false;
        public DateTime dt;
        public string IEEE = "";
        public int ipx;
        public int occupancy;
        public DateTime occupancyDate;
    }

    public class TVTActionLogElt
    {
        public string eventId = "";
        public int roomID;
        public string roomName = "";
        public int bookingID;
        public DateTime modified;
        public bool done = false;
    }

    public class TVTBookingSynchro : bookingXmlFile<TVTBookingSynchro>
    {
        public List<TVTBookingSynchroElt> BElts = new List<TVTBookingSynchroElt>();
        public string mailForReport = "";
        /// <summary>
        /// Written inside the synchro file, not as a file of its own.
        /// </summary>
        public TVTBookingSynchroErrors tse = new TVTBookingSynchroErrors();
    }

    public class TVTBookingSynchroElt
    {
        public string id = "";
        public string name = "";
        public int special = 0;
        public int bookingID1 = 0;
        public int bookingID2 = 0;
        public int roomID1 = 0;
        public int roomID2 = 0;
        public int Belt1 = 0;
        public int Belt2 = 0;
        public int Bat1 = 0;
        public int Bat2 = 0;
        public int Room1 = 0;
        public int Room2 = 0;
        public string messageForMail = "";
        /// <summary>
        /// Not stored in the file, so it is always false right after a load.
        /// </summary>
        [XmlIgnore]
        public bool loaded = false;
        public List<TVTRoomEvent> TELREVEXRoomEvents = new List<TVTRoomEvent>();
    }

    /// <summary>
    /// The booking file of one building that the displays read: its rooms and their events.
    /// </summary>
    public class TVTBooking : bookingXmlFile<TVTBooking>
    {
        public DateTime startDate;
        public DateTime endDate;
        public DateTime lastModified;
        public string logo = "";
        public int flags;
        public int calendarNum;
        public int timeZone2;                   // the booking source's btimezone (minutes)
        public string timeZoneIANA = "";
        public string timeZoneID = "";
        public string IPX800URL = "";
        public string IPX800User = "";
        public string IPX800Password = "";
        public List<roomListUser> rlu = new List<roomListUser>();
        public List<TVTRoomEvent> TVTRoomEvents = new List<TVTRoomEvent>();
        public List<TVTRoomInfo> TVTRoomInfos = new List<TVTRoomInfo>();
        public List<Floor> floors = new List<Floor>();

        /// <summary>
        /// Alias of TVTRoomEvents, ignored by the serializer so the events appear only once in the
        /// file.
        /// </summary>
        [XmlIgnore]
        public List<TVTRoomEvent> TELREVEXRoomEvents
        {
            get { return TVTRoomEvents; }
            set { TVTRoomEvents = value; }
        }

        /// <summary>
        /// Alias of TVTRoomInfos, ignored by the serializer for the same reason.
        /// </summary>
        [XmlIgnore]
        public List<TVTRoomInfo> TELREVEXRoomInfos
        {
            get { return TVTRoomInfos; }
            set { TVTRoomInfos = value; }
        }

        /// <summary>
        /// true when b holds the same events and rooms; sb tells the first difference.
        /// </summary>
        public bool compare(TVTBooking b, ref string sb)
        {
            if (b == null) { sb += "null"; return false; }
            // The comparison is on the whole serialized text, so any field counts as a change:
            // lastModified, logo, rlu, floors, the IPX800 fields, and the order of events and
            // rooms in their lists. sb only ever gets "null" or "booking changed" appended, and it
            // is never cleared.
            if (SerializeObjectToString(this) == SerializeObjectToString(b)) return true;
            sb += "booking changed";
            return false;
        }
    }

    /// <summary>
    /// The recurrence of a booking (daily, weekly, monthly, yearly pattern and its end).
    /// </summary>
    public class recurBooking
    {
        public int recurrenceType;
        public string startDate = "";
        public string endDate = "";
        public int endMode;
        public int endAfter;
        public int dailyEveryMode;
        public int weeklyEvery;
        public int weeklyDays;
        public int monthlyMode;
        public int monthlyDay;
        public int monthlyEveryMonth;
        public int monthlyThe;
        public int monthlyTheDay;
        public int yearlyMode;
        public int yearlyEvery;
        public int yearlyDay;
        public int yearlyMonth;
        public int yearlyWeekDay;
    }

    /// <summary>
    /// A floor a room is shown on.
    /// </summary>
    public class RoomFloor
    {
        public int id;
        public int order;
    }

    /// <summary>
    /// A room list of the calendar server (rl) and the rooms found in it.
    /// </summary>
    public class roomListUser
    {
        public string rl = "";
        public bool done = false;
        public List<string> rooms = new List<string>();
    }

    public class TVTBookingAllErrors : bookingXmlFile<TVTBookingAllErrors>
    {
        public bool compare(TVTBookingAllErrors o)
        {
            // A null o is always different. modifs, canSendMail and lastSent take part in the
            // comparison, along with the elements.
            return o != null && SerializeObjectToString(this) == SerializeObjectToString(o);
        }

        public List<TVTBookingAllErrorsForBElt> BElts = new List<TVTBookingAllErrorsForBElt>();
        public bool modifs = false;
        public bool canSendMail = false;
        public DateTime lastSent = new DateTime(1900, 1, 1);
    }

    public class TVTBookingAllErrorsForBElt
    {
        public int idBElt = 0;
        public string name = "";
        public bool newItem = false;
        public DateTime lastMail = new DateTime(1900, 1, 1);
        public string messageForMail = "";
        public List<TVTBookingAllErrorsForSite> Bats = new List<TVTBookingAllErrorsForSite>();
    }

    public class TVTBookingAllErrorsForSite
    {
        public int idBat;
        public string name = "";
        public List<TVTBookingAllErrorsForRoom> Rooms = new List<TVTBookingAllErrorsForRoom>();
    }

    /// <summary>
    /// The errors file of the engine: its error elements.
    /// </summary>
    public class TVTBookingErrors : bookingXmlFile<TVTBookingErrors>
    {
        public List<TVTBookingErrorElt> Elts = new List<TVTBookingErrorElt>();

        public static string errorsFile = "";

        public static void ajouteErreur(int idBElt, int idBat, int idRoom, string name, string mess, int type, string BEltName, string BatName)
        {
            // With no errors file set, the error is dropped without a trace.
            if (errorsFile == "") return;
            // If the file exists but fails to load, the list starts empty and the write below
            // replaces the file, so earlier entries are lost. Each call reads and rewrites the
            // whole file.
            TVTBookingErrors log = File.Exists(errorsFile) ? new TVTBookingErrors().load(errorsFile) : null;
            if (log == null) log = new TVTBookingErrors();
            TVTBookingErrorElt e = new TVTBookingErrorElt();
            e.type = type; e.idBElt = idBElt; e.idBat = idBat; e.idRoom = idRoom.ToString();
            // name holds "name: mess" while error holds mess alone. dt is local time.
            e.name = name + ": " + mess; e.BEltName = BEltName; e.BatName = BatName; e.dt = DateTime.Now; e.error = mess;
            log.Elts.Add(e);
            // A failed write only sets log.error on this local instance, so the caller never sees
            // it.
            log.write(errorsFile);
        }
    }

    public class TVTBookingAllErrorsForRoom
    {
        public string idRoom = "";
        public string name = "";
        public List<TVTBookingErrorElt> Elts = new List<TVTBookingErrorElt>();
    }

    public class TVTBookingErrorElt
    {
        public int type = 0;
        public string idRoom = "";
        public string name = "";
        public int idBElt = 0;
        public string BEltName = "";
        public int idBat = 0;
        public string BatName = "";
        public DateTime dt;
        public string error = "";
        public bool done = false;
        public string eventId = "";
        public DateTime modified;
    }

    public class TVTBookingAllGoogleSync : bookingXmlFile<TVTBookingAllGoogleSync>
    {
        public List<TVTBookingErrorElt> Elts = new List<TVTBookingErrorElt>();
    }

    public class TVTActionLog : bookingXmlFile<TVTActionLog>
    {
        public List<TVTActionLogElt> BElts = new List<TVTActionLogElt>();
    }

    public class TVTRSS : bookingXmlFile<TVTRSS>
    {
        public List<TVTRSSElt> elts = new List<TVTRSSElt>();
    }

    /// <summary>
    /// MSAL token cache over a stored token (token = the serialized cache, base64).
    /// </summary>
    public class TokenCacheHelper
    {
        public string token = "";

        public void EnableSerialization(Microsoft.Identity.Client.ITokenCache tokenCache)
        {
            tokenCache.SetBeforeAccess(args =>
            {
                if (!string.IsNullOrEmpty(token))
                {
                    // A token that isn't valid base64 is skipped, and the cache starts empty.
                    // Other failures of the deserialization are not caught here.
                    try { args.TokenCache.DeserializeMsalV3(Convert.FromBase64String(token)); } catch (FormatException) { }
                }
            });
            tokenCache.SetAfterAccess(args =>
            {
                // token is only replaced when MSAL reports a change. Persisting it is left to
                // whoever owns this helper.
                if (args.HasStateChanged) token = Convert.ToBase64String(args.TokenCache.SerializeMsalV3());
            });
        }
    }

    public class TVTRSSElt
    {
        public string name = "";
        public string url = "";
        public string user = "";
        public string password = "";
        public int type;
        public int typeFlux;
        public int jobID;                   // the ScheduledJobs entry that reads the feed
        public bool zip2;                   // listed in the second list
    }

    /// <summary>
    /// Buildings sent to the domotic server (lights, sensors).
    /// </summary>
    public class domoticServerExchange
    {
        public List<domoticServerExchangeBat> domBats = new List<domoticServerExchangeBat>();
    }

    public class domoticServerExchangeBat
    {
        public int batId;
        public int zigbeeCapteur;
        public int zigbeeCapteurLum;
        public List<IPX800> ipx800s = new List<IPX800>();
    }

    /// <summary>
    /// Values of the IPX800 boxes sent back by the domotic server.
    /// </summary>
    public class nsDataExchange
    {
        public List<nsDataExchangeIPX> ipxs = new List<nsDataExchangeIPX>();
    }

    public class nsDataExchangeIPX
    {
        public int ipxBatId = 0;
        public int ipxId = 0;
        public int I1 = 0;
        public int I2 = 0;
        public int O1 = 0;
        public int O2 = 0;
    }
}

namespace QuaviZo.booking
{
    /// <summary>
    /// Google data store over the stored response of a calendar (its refresh token).
    /// </summary>
    public class SavedDataStore : Google.Apis.Util.Store.IDataStore
    {
        private string json;

        public SavedDataStore(StoredResponse stored)
        {
            // A null stored response leaves the store empty, so GetAsync returns default until
            // something is stored.
            json = stored == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(stored);
        }

        public System.Threading.Tasks.Task StoreAsync<T>(string key, T value)
        {
            // The key is ignored, so storing under any key replaces the one value this store
            // holds.
            json = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task DeleteAsync<T>(string key)
        {
            json = null;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task<T> GetAsync<T>(string key)
        {
            // Every key reads the same single value, deserialized as whatever T the caller asks
            // for. A missing value gives default(T). A stored null is kept as the JSON text
            // "null", which also reads back as default(T).
            T v = string.IsNullOrEmpty(json) ? default(T) : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            return System.Threading.Tasks.Task.FromResult(v);
        }

        public System.Threading.Tasks.Task ClearAsync()
        {
            json = null;
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

}

namespace TVTBooking2.TVToolsService
{
    /// <summary>
    /// Client of the cloud web service (SOAP 1.1 over HTTP POST to Url): Connect(login, company, machine user).
    /// </summary>
    public class TVToolsService1
    {
        public string Url = "";
        public System.Security.Cryptography.X509Certificates.X509CertificateCollection ClientCertificates = new System.Security.Cryptography.X509Certificates.X509CertificateCollection();

        public TVToolsResponseByte Connect(string login, string company, string user)
        {
            string ns = "http://tempuri.org/";
            // SecurityElement.Escape turns < > & " ' into entities, so the values can't break the
            // envelope. A null value gives null and ends up as an empty element.
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<Connect xmlns=\"" + ns + "\"><login>" + System.Security.SecurityElement.Escape(login) + "</login><company>" + System.Security.SecurityElement.Escape(company)
                + "</company><user>" + System.Security.SecurityElement.Escape(user) + "</user></Connect></soap:Body></soap:Envelope>";
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(Url);
            req.Method = "POST";
            req.ContentType = "text/xml; charset=utf-8";
            // SOAP 1.1 wants the action as a quoted URI: the namespace followed by the method
            // name.
            req.Headers.Add("SOAPAction", "\"" + ns + "Connect\"");
            // The certificates are added again to each new request.
            req.ClientCertificates.AddRange(ClientCertificates);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(body);
            using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
            // An HTTP error status, including a SOAP fault sent with 500, makes GetResponse throw
            // a WebException instead of being parsed below.
            using (System.Net.WebResponse resp = req.GetResponse())
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(resp.GetResponseStream());
                TVToolsResponseByte ret = new TVToolsResponseByte();
                // Elements are matched by local name at any depth and in any namespace. If a name
                // occurs twice, the last one wins.
                foreach (System.Xml.XmlNode n in doc.GetElementsByTagName("*"))
                {
                    // error stays null unless a non-empty error element is found. A missing v1 or
                    // v2 stays 0, and one that isn't an integer is also set to 0 by TryParse.
                    if (n.LocalName == "error" && n.InnerText != "") ret.error = n.InnerText;
                    else if (n.LocalName == "v1") int.TryParse(n.InnerText, out ret.v1);
                    else if (n.LocalName == "v2") int.TryParse(n.InnerText, out ret.v2);
                }
                return ret;
            }
        }
    }

    public class TVToolsResponseByte
    {
        public string error = null;
        public int v1;
        public int v2;
    }
}
