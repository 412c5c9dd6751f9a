/*
 * Nested types of PreparationApiController: plain data holders for attachments, map points,
 * imports and remote-service connections, plus userAccess, which turns itself into UTF-8 XML and
 * back with XmlSerializer. userAccess's save, load and write methods catch their exceptions and
 * put the message in its error field instead of throwing. The private snapshot classes hold a
 * schedule as days, timeblocks and items. Helpers on ScheduleSnapshot read the first and last
 * timeblock to find a day's hour range, midnight rollover and whether it holds only commands.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Xml;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {

        /// <summary>
        /// Attachment record whose nested image and file objects carry their own URL and size;
        /// every member is a settable property with no validation.
        /// </summary>
        public class YAttachment
        {
            public Int64 y_id { get; set; }
            public string overlay_url { get; set; }
            public string privacy { get; set; }
            public string group_id { get; set; }
            public int height { get; set; }
            public int width { get; set; }
            public string scaled_url { get; set; }
            public YImage image { get; set; }
            public Int64 latest_version_id { get; set; }
            public string status { get; set; }
            public string real_type { get; set; }
            public string edit_url { get; set; }
            public YFile file { get; set; }
        }

        public class Ymodule
        {
            public string web_app_id { get; set; }
            public string app_id { get; set; }
            public string icon_url { get; set; }
        }

        public class YImage
        {
            public string url { get; set; }
            public int size { get; set; }
            public string thumbnail_url { get; set; }
        }

        public class YFile
        {
            public string url { get; set; }
            public int size { get; set; }
        }





        /// <summary>
        /// classe de gestion des essais successifs d'acces à l'api de façon illicite
        /// </summary>

        public class lastFailLogin
        {
            /// <summary>
            /// Has no initializer, so it stays DateTime.MinValue until a failed attempt sets it.
            /// </summary>
            public DateTime lastDate;   // date du dernier essai 
            public int triesNumber = 0; // nombre d'essais dans la période de "ban" de l'ip
            public int delay = 0;       // durée du blocage des demandes de l'ip
            public string email = "";   // email du dernier essai
            public string password = ""; // mot de passe du dernier essai
        }


        /// <summary>
        /// Methods below report failure by setting error rather than throwing, so callers must
        /// check that field together with the returned value.
        /// </summary>
        public class userAccess   // classe qui gèrent les accès à l'api 
        {
            /// <summary>
            /// Because it is a public field, XmlSerializer also writes it into the XML and reads it
            /// back on load, so a stale message can travel with a saved object.
            /// </summary>
            public string error = "";
            public string token { get; set; }
            public string username { get; set; }
            public string email { get; set; }
            public string guid { get; set; }
            public string root2 { get; set; }

            public string jobTitle { get; set; }
            public string officeLocation { get; set; }

            public List<string> groups { get; set; }

            // fonction de serialization indispensable pour pouvoir faire des fichiers xml à partir d'un objet de type userAccess
            public static string UTF8ByteArrayToString(Byte[] characters)
            {
                // A UTF8Encoding made with the default constructor replaces invalid bytes instead
                // of throwing, and GetString does not strip a leading byte-order mark, so any mark
                // the writer emitted stays as the first character.
                UTF8Encoding encoding = new UTF8Encoding();

                return encoding.GetString(characters);
            }

            public static Byte[] StringToUTF8ByteArray(string pXmlString)
            {
                UTF8Encoding encoding = new UTF8Encoding();

                return encoding.GetBytes(pXmlString);
            }

            /// <summary>
            /// Returns an indented XML string of this object, or "" after storing the exception
            /// message in error.
            /// </summary>
            public string saveMyXMLToString()
            {
                string s = "";
                try
                {
                    MemoryStream stream = new MemoryStream();
                    // Serializing with the runtime type gives a root element named after the
                    // class, which is the userAccess tag that loadFromString looks for.
                    XmlSerializer serializer = new XmlSerializer(GetType());

                    XmlTextWriter textWriter = new XmlTextWriter(stream, System.Text.Encoding.UTF8);
                    textWriter.Formatting = Formatting.Indented;
                    serializer.Serialize(textWriter, this);
                    // BaseStream is the MemoryStream given to the writer, so this reads the same
                    // buffer; ToArray copies every written byte no matter where Position is.
                    stream = (MemoryStream)textWriter.BaseStream;

                    s = UTF8ByteArrayToString(stream.ToArray());

                }
                catch (Exception ex)
                {
                    error = ex.Message.ToString();
                }
                return (s);
            }
            /// <summary>
            /// Serializes any object, not only this one, and writes the text to filename; failures
            /// land in this instance's error field.
            /// </summary>
            public void SerializeObject(Object pObject, string filename)
            {
                try
                {
                    String XmlizedString = null;
                    MemoryStream memoryStream = new MemoryStream();
                    XmlSerializer xs = new XmlSerializer(pObject.GetType());
                    XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, System.Text.Encoding.UTF8);
                    xmlTextWriter.Formatting = Formatting.Indented;
                    xs.Serialize(xmlTextWriter, pObject);
                    memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                    XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
                    // File.CreateText creates the file or truncates an existing one, so each call
                    // replaces the whole file with UTF-8 text.
                    StreamWriter writer = File.CreateText(filename);
                    writer.Write(XmlizedString);
                    writer.Close();
                    writer.Dispose();

                }
                catch (Exception ex)
                {
                    error = ex.Message.ToString();
                }

            }

            /// <summary>
            /// On success it returns a new instance, and errors are recorded on the instance the
            /// method was called on, not on the result. A null s fails at IndexOf and returns null.
            /// A string that fails to deserialize returns the blank instance made on the line
            /// before Deserialize, not null.
            /// </summary>
            public userAccess loadFromString(string s)
            {
                userAccess tmpSchedule = null;
                try
                {
                    // The search ignores case, so any casing of the xsi declaration skips the
                    // rewrite.
                    if (s.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        // Only an exact bare opening tag is matched, and every occurrence is
                        // replaced. For example, "<userAccess><token>x</token></userAccess>"
                        // becomes an XML declaration followed by a userAccess tag that carries the
                        // xsi and xsd namespaces, then the original children.
                        s = s.Replace("<userAccess>", "<?xml version=\"1.0\" encoding=\"utf-8\"?><userAccess xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"); // there is some changes inside the file
                    }
                    tmpSchedule = new userAccess();
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(s));
                    tmpSchedule = (userAccess)serializer.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    error = ex.Message.ToString();
                }
                return (tmpSchedule);
            }
            /// <summary>
            /// Same return rule as loadFromString: null if reading the file throws, a blank
            /// userAccess if deserialization throws, with the message in this instance's error.
            /// Unlike loadFromString it does not add the namespace declarations.
            /// </summary>
            public userAccess load(string fname)
            {
                userAccess tmpSchedule = null;
                try
                {
                    // StreamReader picks UTF-8 by default and honours a byte-order mark if the
                    // file has one.
                    StreamReader sr = new StreamReader(fname);
                    string s = sr.ReadToEnd();
                    sr.Close();
                    tmpSchedule = new userAccess();
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    MemoryStream stream = new MemoryStream(StringToUTF8ByteArray(s));
                    tmpSchedule = (userAccess)serializer.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    error = ex.Message.ToString();
                }
                return (tmpSchedule);
            }
            /// <summary>
            /// SerializeObject catches its own exceptions into error, so a failed write shows up in
            /// that field rather than on the console.
            /// </summary>
            public void write(string fname)
            {
                try
                {
                    SerializeObject(this, fname);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message.ToString());
                }

            }


        }



        /// <summary>
        /// A single item of a timeblock; HasOnlyCommands accepts only items whose TypeSEI is 3.
        /// </summary>
        private class SEItemSnapshot
        {
            public int MediaItemID { get; set; }
            public int TypeSEI { get; set; }
            public int Order { get; set; }
            public int Duration { get; set; }
            public string CondSEI { get; set; }
            public string ParamSEI { get; set; }
            public int FlagsWA { get; set; }
        }

        private class SElementSnapshot
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public string ParamSE { get; set; }
            public List<SEItemSnapshot> Items { get; set; } = new List<SEItemSnapshot>();
        }

        private class ScheduleSnapshot
        {
            public int DayIndex { get; set; }
            public bool IsDefault { get; set; }
            public int SType { get; set; }
            public DateTime SDay { get; set; }  // date/time de la journée spéciale (CheckIfTimeln)
            public List<SElementSnapshot> Timeblocks { get; set; } = new List<SElementSnapshot>();

            /// <summary>
            /// Reads the first timeblock, so it assumes Timeblocks is in time order; minutes are
            /// dropped. Blocks 07:30–12:00 and 14:00–19:45 give 7 here and 19 from GetEndHour. An
            /// empty day gives 8.
            /// </summary>
            public int GetStartHour()
            {
                if (Timeblocks.Count > 0)
                    return Timeblocks[0].StartTime.Hour;
                return 8;
            }

            /// <summary>
            /// Reads the last timeblock's end hour; an empty day gives 20.
            /// </summary>
            public int GetEndHour()
            {
                if (Timeblocks.Count > 0)
                    return Timeblocks[Timeblocks.Count - 1].EndTime.Hour;
                return 20;
            }

            /// <summary>
            /// True when the last block's EndTime falls on the 2nd or later of its month, or its
            /// end hour is before noon and not after its start hour. 18:00→02:00 on day 1 gives 2 ≤
            /// 18 and 2 &lt; 12, so true. 20:00→23:00 gives false. An empty day gives false.
            /// </summary>
            public bool IsEndHourAfterMidnight()
            {
                if (Timeblocks.Count == 0) return false;
                var lastBlock = Timeblocks[Timeblocks.Count - 1];
                return lastBlock.EndTime.Day > 1 || (lastBlock.EndTime.Hour <= lastBlock.StartTime.Hour && lastBlock.EndTime.Hour < 12);
            }

            /// <summary>
            /// An empty day, or timeblocks without items, count as command-only. One item with any
            /// TypeSEI other than 3 makes the result false.
            /// </summary>
            public bool HasOnlyCommands()
            {
                if (Timeblocks.Count == 0) return true;
                foreach (var tb in Timeblocks)
                {
                    foreach (var item in tb.Items)
                    {
                        if (item.TypeSEI != 3)
                            return false;
                    }
                }
                return true;
            }
        }





        /// <summary>
        /// Groups the default snapshot, per-key snapshots, a fallback, the full schedule list and a
        /// count of orphans; apart from the dictionary, every member starts null or zero.
        /// </summary>
        private class SnapshotResult
        {
            public ScheduleSnapshot DefaultSnapshot { get; set; }
            public Dictionary<int, ScheduleSnapshot> Snapshots { get; set; } = new Dictionary<int, ScheduleSnapshot>();
            public ScheduleSnapshot FallbackSnapshot { get; set; }
            public List<Schedule> AllSchedules { get; set; }
            public int OrphanCount { get; set; }
        }

        /// <summary>
        /// The two hour dictionaries start empty, and ShouldAbort defaults to false.
        /// </summary>
        private class NewStateResult
        {
            public int NewMasterMode { get; set; }
            public int NewTvtcond { get; set; }       // Week+Special only
            public int NewTvtcond2 { get; set; }      // Month only
            public int NewAdvancedMode { get; set; }
            public Dictionary<int, DateTime> DayStartHours { get; set; } = new Dictionary<int, DateTime>();
            public Dictionary<int, DateTime> DayEndHours { get; set; } = new Dictionary<int, DateTime>();
            public bool ShouldAbort { get; set; }
        }

        /// <summary>
        /// Holds the starting state, the change to apply and the expected flag and mode values for
        /// one schedule test case; the collection members are null until the scenario sets them.
        /// </summary>
        private class ScheduleTestScenario
        {
            // Nom du scénario
            public string Name { get; set; }
            public string Description { get; set; }

            // État initial
            public int InitialTvtcond { get; set; }
            public int InitialTvtcond2 { get; set; }
            public int InitialMasterMode { get; set; }
            public int InitialStartHour { get; set; }
            public int InitialEndHour { get; set; }
            public int InitialTimeSlotStart { get; set; }
            public int InitialTimeSlotEnd { get; set; }
            
            // Structure creates, pour pouvoir changer les horaires pour le montage
            public List<(int StartHour, int StartMin, int EndHour, int EndMin)>
                InitialDefaultTimeblocks { get; set; }

            public Dictionary<int, List<(int StartHour, int StartMin, int EndHour, int EndMin)>>
                InitialSpecialDaysTimeblocks { get; set; }

            public Dictionary<int, (int startHour, int endHour)> InitialSpecialDays { get; set; }


            // Modifications à appliquer
            public int ModifyDayMask { get; set; }
            public int ModifyStartHour { get; set; }
            public int ModifyEndHour { get; set; }
            public bool IsDeactivation { get; set; }

            // Valeurs attendues après modification
            public int ExpectedTvtcond { get; set; }
            public int ExpectedTvtcond2 { get; set; }
            public int ExpectedMasterMode { get; set; }
            public int ExpectedAdvancedMode { get; set; }


        }
























        public class webApiToken
        {
            public string Token { get; set; }
        }
        /// <summary>
        /// Every member starts null or empty, so callers must check each one before use.
        /// </summary>
        public class testeOuCreePlaylistReturn
        {
            public MediaItems headPi = null;
            public MediaItems masterDBPi = null;
            public string filename = ""; 
            public myXML xml = null;
        }

        /// <summary>
        /// Plain public fields with zero or empty defaults, grouped under a list in
        /// grMapBoxForJsonHead.
        /// </summary>
        public class grMapBoxForJson
        {
            public string desc = "";
            public double lat = 0;
            public double lon = 0;
            public double z = 0;
            public int resx = 0;
            public int resy = 0;
            public string guid = "";
   
        }
        public class grMapBoxForJsonHead
        {
            public List<grMapBoxForJson> towns = new List<grMapBoxForJson>();
        }

        public class masterSpecialTypeParameterParam3Head
        {
            public masterSpecialTypeParameterParamDevice[] devices { get; set; }
        }

        public class masterSpecialTypeParameterParamDevice
        {
            public int id { get; set; }
            public string deviceName { get; set; }
            public string deviceId { get; set; }
        }



        public class redmineDatas
        {
            public Redmine.RedmineClient r = null;
            public Redmine.Users rus = null;
            /// <summary>
            /// Walks rus.list up to rus.Count and returns the first user whose mail matches email
            /// with ordinal, case-insensitive comparison. It returns null when the list is null or
            /// empty or nothing matches. string.Compare treats two nulls as equal, so a null email
            /// matches a user whose mail is null.
            /// </summary>
            public Redmine.User getUser(string email)
            {
                if (rus == null || rus.Count == 0) return null;
                for (int i = 0; i < rus.Count; i++)
                {
                    Redmine.User ru = rus.list[i];
                    if (string.Compare(ru.mail, email, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return ru;
                    }
                }
                return null;
            }
            /// <summary>
            /// Stays DateTime.MinValue until assigned.
            /// </summary>
            public DateTime lastDone;
            public Redmine.Projects projects = null;
            public Redmine.Project proj = null;
            public Redmine.Tracker tracker = null;
        }


        /// <summary>
        /// Sorting goes by name only; sd and ed play no part and both start on 1 January 2000.
        /// </summary>
        public class getAllMediasFromLevelItem : IComparable
        {
            public string name = "";
            public DateTime sd = new DateTime(2000, 1, 1);
            public DateTime ed = new DateTime(2000, 1, 1);

            /// <summary>
            /// Explicit implementation, so it is reached through IComparable, for example by
            /// List.Sort with the default comparer. A non-matching obj throws InvalidCastException,
            /// and null throws when name is read. The name comparison is culture-sensitive.
            /// </summary>
            int IComparable.CompareTo(Object obj)
            {
                getAllMediasFromLevelItem item2 = (getAllMediasFromLevelItem)obj;
                return string.Compare(name, item2.name);
            }
        }

        public class zenbetecDemandHTML
        {
            public string command1 { get; set; }
            public string command4 { get; set; }
            public string command8 { get; set; }
        }


        public class fentavanImportExcelFileClass
        {
            public string salonId = "";
            public string name = "";
            public int id = 0;
        }

        public class fentavanInfoMarque
        {
            public string marque = "";
        }

        /// <summary>
        /// Each ID field starts from a hard-coded default that a caller may overwrite on a given
        /// instance; pim starts as an empty list.
        /// </summary>
        public class fentavanInfo
        {
            public List<fentavanInfoMarque> pim = new List<fentavanInfoMarque>();

            public int playlistSalonId = 13790;
            public int genericPlaylistSalonId = 15303;
            public int mediaSalonId = 13800;
            public int headScheduleLevelId = 70;
            public int gallevioSalonScheduleLevelId = 141;
            public int fiducialSalonScheduleLevelId = 144;
            public int refUserId = 86;
            public int gallevioMarquesUserId = 61;
            public int fiducialMarquesUserId = 63;

        }

        public class fentavanExchange
        {
            public string fournisseur = "";
            public string marque = "";
            public string playlistLevel = "";
            public string playlistName = "";
            public string nomDiffuseur = "";
            public string codeSalon = "";

            public string email = "";
            public string telephone = "";
            public string url = "";
            public string domaine = "";
            public string coordinateur = "";
            public string animateur = "";
            public string sage = "";
        }

        // demande de connection au service distant, ce qui donne le company id,
        // le token , le statut et l'accès au service
        public class everyWhereConnection
        {
            /// <summary>
            /// status stays false and the service null until a connection is set up by the caller.
            /// </summary>
            public DorvoMex.nvService.TVToolsService1 oserviceEVW = null;
            public Int32 EVWCompanyID = 0;
            public int myNumID = 0;
            public bool status = false;
        }

        /// <summary>
        /// Same shape as everyWhereConnection, plus a token string and a TVT object, both empty or
        /// null by default.
        /// </summary>
        public class LORSADEXConnection
        {
            public DorvoMex.LorsadexService.TVToolsService1 oserviceLORSADEX = null;
            public Int32 LORSADEXCompanyID = 0;
            public int myNumID = 0;
            public bool status = false;
            public QuaviZo.sources.masterTVTClass TVT = null;
            public string token = "";
        }















    }
}
