/*
 * Holds data shapes and shared static state for a booking module: person, token, event and request
 * records, plus headRequeaObject, which round-trips a list of requeaObject items through indented
 * UTF-8 XML. Its serialization and load methods print failures to the console and return an empty
 * string, null or an empty object instead of throwing. The static fields of bookingSystem and sbo
 * are process-wide and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography.X509Certificates;
using System.Reflection.Emit;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using QuaviZo.sources;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlServerCe;
using System.Security.Authentication;
using Microsoft.IdentityModel.Clients.ActiveDirectory;


namespace QuaviZo.booking
{
    internal partial class bookingSystem
    {
        static string logfile = "";
        public static DateTime lastCDt = new DateTime(year: 1900, day: 1, month: 1);
        public static int foisCdt = 0;
    }

    /// <summary>
    /// Every property starts as an empty string, so a fresh instance carries no null.
    /// </summary>
    public class sboPersonA
    {
        public string Uri { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }

        public sboPersonA()
        {
            this.Uri = "";
            this.Name = "";
            this.EmailAddress = "";
        }
    }
    public class sbo
    {
        //  Lync
        public static DateTime lastDate = new DateTime(year: 2019, day: 1, month: 1);

        public static string tenant = "tenant.example";

        public static string clientId = "YOUR_CLIENT_ID";

        public static string redirectUri = "https://app.example/TVTSite/";

        // If want to hardcode username and password, provide those values (clear-text) here; however, this is NOT recommended.
        public static string hardcodedUsername = "";

        public static string hardcodedPassword = "";


        //Constants
        public static string sfboResourceAppId = "00000004-0000-0ff1-ce00-000000000000";

        //Unique Resource Identifier
        public static string aadInstance = "https://login.microsoftonline.com/{0}";

        /// <summary>
        /// Static and initially null; any value stored here is shared by all threads and requests
        /// of the process.
        /// </summary>
        public static AuthenticationContext authenticationContext = null;

        public static string ucwaApplicationsUri = "";
        public static string ucwaApplicationsHost = "";
        public static string createUcwaAppsResults = "";

        public static Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationResult ucwaAuthenticationResult = null;
       
    }
    /// <summary>
    /// Issued is kept as text: both constructors set it to DateTime.MinValue formatted with the
    /// current culture, so parsing it back needs the same culture. expires_in is nullable, so a
    /// missing lifetime stays null instead of zero.
    /// </summary>
    public class StoredResponse
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public long? expires_in { get; set; }
        public string refresh_token { get; set; }
        public string Issued { get; set; }
        public StoredResponse(string pRefreshToken)
        {
            this.refresh_token = pRefreshToken;
            this.Issued = DateTime.MinValue.ToString();
        }
        
        public StoredResponse()
        {
            this.Issued = DateTime.MinValue.ToString();
        }
    }
    /// <summary>
    /// The time fields have no initialiser and default to DateTime.MinValue, while id starts at 0
    /// and the text fields start as empty strings.
    /// </summary>
    public class grrEvent
    {
        public int id = 0;
        public DateTime startTime;
        public DateTime endTime;
        public DateTime timestamp;
        public string name = "";
        public string description = "";
        public string type = "";
        public string create_by = "";
        public string area_name = "";
        public string room_name = "";
    }
    public class requeaSaisines
    {
        public string rqName = "";
        public Boolean rqActive = false;
    }
    /// <summary>
    /// Start and end times are plain strings, so this type does no date parsing or validation.
    /// rqSaisines starts as an empty list rather than null.
    /// </summary>
    public class requeaObject
    {
        public string rqStartTime = "";
        public string rqEndTime = "";
        public string rqTitle = "";
        public string rqBeneficiary = "";
        public string rqDescription = "";
        public string rqRoom = "";
        public string rqLocation = "";
        public string rqEvent = "";
        public string rqRapporteur = "";
        public List<requeaSaisines> rqSaisines = new List<requeaSaisines>();
        public string rqAgenda = "";

    }
    /// <summary>
    /// items has no initialiser, so it is null on a new instance and after a load that fails during
    /// deserialization.
    /// </summary>
    public class headRequeaObject
    {
        public List<requeaObject> items { get; set; }
        public static string UTF8ByteArrayToString(Byte[] characters)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters);
        }

        public static Byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// Serializes into a memory stream and decodes the bytes. Because the writer uses
        /// Encoding.UTF8, which writes a byte order mark, the string begins with U+FEFF. Any
        /// failure is printed and yields an empty string.
        /// </summary>
        public string SerializeObjectToString(Object pObject)
        {
            string XmlizedString = null;
            try
            {
                XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                return (XmlizedString);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("error:" + e.Message.ToString());
                return ("");
            }
        }

        /// <summary>
        /// Uses the same serialization as SerializeObjectToString, then CreateText replaces any
        /// existing file with the text. Errors are printed and the method returns normally, so
        /// callers see no sign of a failed write.
        /// </summary>
        public void SerializeObject(Object pObject, string filename)
        {
            try
            {
                string XmlizedString = null;
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                System.IO.StreamWriter file = System.IO.File.CreateText(@filename);
                file.Write(XmlizedString);
                file.Close();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Returns a new object and leaves this one untouched. A failure reading the file returns
        /// null, while a failure in deserialization returns the empty headRequeaObject created just
        /// before it, whose items is null.
        /// </summary>
        public headRequeaObject load(string fname)
        {
            headRequeaObject ws = null;
            try
            {
                System.IO.StreamReader file = new System.IO.StreamReader(@fname);
                string fc = file.ReadToEnd();
                file.Close();
                // Files written without the xsi namespace get the XML declaration and both
                // namespace declarations spliced into their root. Only the exact bare tag
                // <headRequeaObject> is replaced, so a root carrying attributes is left unchanged.
                int p = fc.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase);
                if (p == -1)
                {
                    fc = fc.Replace("<headRequeaObject>", "<?xml version=\"1.0\" encoding=\"utf-8\"?><headRequeaObject xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                }
                ws = new headRequeaObject();
                XmlSerializer xs = new XmlSerializer(this.GetType());
                MemoryStream fstream = new MemoryStream(StringToUTF8ByteArray(fc));
                ws = (headRequeaObject)xs.Deserialize(fstream);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("error: " + e.Message.ToString());
            }
            return (ws);
        }

        /// <summary>
        /// Delegates to SerializeObject, which already catches its own errors, so the catch here is
        /// rarely reached.
        /// </summary>
        public void write(string fname)
        {
            try
            {
                SerializeObject(this, @fname);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("error: " + e.Message.ToString());
            }
        }
    }
}
