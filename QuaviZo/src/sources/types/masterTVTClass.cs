using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The master class every program holds (field TVT, also spelled TELREVEX): the database kind
    /// and its connection settings, the company working on, the debug log and a few file helpers.
    /// </summary>
    public partial class masterTVTClass
    {
        public int typeDB = 1;                      // 0 Jet OLE DB, 1 SQL Server Compact, 2 SQL Server
        public string extDB = "sdf";                // extension of the database files (backups)
        public string sqlPrefix = "";               // SQL Server: catalog prefix_TVTools
        public string sqlOptions = "";              // SQL Server: credentials replacing Trusted_Connection
        public bool traceDuration = false;          // log the duration of the database calls
        public int myCompanyID = 0;
        public int IDMachine = 0;
        public int selectedCompaniesLevel = 0;
        public string TVToolsDir = "";
        public string TVToolsLocalDirectory = "";
        public string logFile = "";                 // AjouteDebug appends here when set
        public Dictionary<int, string> messages = new Dictionary<int, string>();
        public TVToolsLocalDatabase tvtEVW = null;
        public tvtOptionsClass tvt = new tvtOptionsClass();
        public string webServiceVideosDir = "";
        public string webServiceTVToolsDir = "";

        // the other spellings of the same members
        public TVToolsLocalDatabase telrevexEVW { get { return tvtEVW; } set { tvtEVW = value; } }
        public tvtOptionsClass telrevex { get { return tvt; } set { tvt = value; } }
        public string BraraLinDir { get { return TVToolsDir; } set { TVToolsDir = value; } }
        public string BraraLinLocalDirectory { get { return TVToolsLocalDirectory; } set { TVToolsLocalDirectory = value; } }

        private static readonly object logLock = new object();

        public masterTVTClass()
        {
        }

        // localDirectory: the program's folder; typeDB as above; withLog: AjouteDebug also writes
        // localDirectory\debug.txt.
        public masterTVTClass(string localDirectory, int typeDB, bool withLog)
        {
            TVToolsLocalDirectory = localDirectory ?? "";
            this.typeDB = typeDB;
            if (withLog && TVToolsLocalDirectory != "") logFile = Path.Combine(TVToolsLocalDirectory, "debug.txt");
        }

        // After the company is connected: its options and users.
        public void loadDatasASP()
        {
            tvt.tvto = tvtEVW.chargeOptions(myCompanyID, false);
            tvt.TVTUserL = tvtEVW.getTVTUserList(myCompanyID, false);
        }

        // The messages of a language file: <messages><message id="88">text</message>...</messages>.
        public void chargeMessage(string languageFile)
        {
            string f = languageFile.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(f))
            {
                AjouteDebug("chargeMessage: missing " + languageFile);
                return;
            }
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(f);
            foreach (System.Xml.XmlElement e in doc.GetElementsByTagName("message"))
            {
                int id;
                if (int.TryParse(e.GetAttribute("id"), out id)) messages[id] = e.InnerText;
            }
        }

        // The object read from an XML file; the second argument gives the type.
        public object DeserializeObject(string file, object o)
        {
            XmlSerializer xs = new XmlSerializer(o.GetType());
            using (StreamReader sr = new StreamReader(file.Replace('\\', Path.DirectorySeparatorChar)))
            {
                return xs.Deserialize(sr);
            }
        }

        public void AjouteDebug(string mess)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + mess;
            System.Diagnostics.Debug.WriteLine(line);
            if (logFile == null || logFile == "") return;
            try
            {
                lock (logLock)
                {
                    creeTousDirectory(logFile);
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }

        public bool isFileExist(string fileName)
        {
            return File.Exists(fileName);
        }

        // Creates every folder of the path of a file (the part before the last separator).
        public void creeTousDirectory(string fileName)
        {
            string dir = Path.GetDirectoryName(fileName.Replace('\\', Path.DirectorySeparatorChar));
            if (dir != null && dir != "" && !Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }

        public string getMessage(int num)
        {
            string m;
            if (messages.TryGetValue(num, out m)) return m;
            return "";
        }

        public void deleteContentDirectory(string dir)
        {
            DirectoryInfo di = new DirectoryInfo(dir.Replace('\\', Path.DirectorySeparatorChar));
            if (!di.Exists) return;
            foreach (FileInfo f in di.GetFiles()) f.Delete();
            foreach (DirectoryInfo d in di.GetDirectories()) d.Delete(true);
        }

        public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName.Replace('\\', Path.DirectorySeparatorChar));
            if (!dir.Exists) throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            string dest = destDirName.Replace('\\', Path.DirectorySeparatorChar);
            Directory.CreateDirectory(dest);
            foreach (FileInfo file in dir.GetFiles()) file.CopyTo(Path.Combine(dest, file.Name), true);
            if (copySubDirs)
                foreach (DirectoryInfo subdir in dir.GetDirectories()) DirectoryCopy(subdir.FullName, Path.Combine(dest, subdir.Name), true);
        }

        public string SerializeObject(object o)
        {
            XmlSerializer xs = new XmlSerializer(o.GetType());
            using (StringWriter sw = new StringWriter())
            {
                xs.Serialize(sw, o);
                return sw.ToString();
            }
        }

        // The second argument gives the type to read; it comes back unchanged when the text is empty.
        public object DeserializeObjectString(string s, object o)
        {
            if (s == null || s == "") return o;
            XmlSerializer xs = new XmlSerializer(o.GetType());
            using (StringReader sr = new StringReader(s))
            {
                return xs.Deserialize(sr);
            }
        }

        // Text sent compressed between the programs: the UTF-8 length (4 bytes) then the
        // BZip2 stream of the UTF-8 text.
        public byte[] zipString(string text)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(text ?? "");
            using (MemoryStream memory = new MemoryStream())
            {
                memory.Write(BitConverter.GetBytes(b.Length), 0, 4);
                using (var bz = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(memory))
                {
                    bz.IsStreamOwner = false;
                    bz.Write(b, 0, b.Length);
                }
                return memory.ToArray();
            }
        }

        // "" when the text is not such a string.
        public string unzipString(byte[] zipped)
        {
            try
            {
                byte[] all = zipped ?? new byte[0];
                if (all.Length < 4) return "";
                int len = BitConverter.ToInt32(all, 0);
                byte[] b = new byte[len];
                using (var bz = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(new MemoryStream(all, 4, all.Length - 4)))
                {
                    int n = 0, r;
                    while (n < len && (r = bz.Read(b, n, len - n)) > 0) n += r;
                }
                return System.Text.Encoding.UTF8.GetString(b);
            }
            catch (Exception ex)
            {
                AjouteDebug("unzipString error: " + ex.Message);
                return "";
            }
        }
    }

    // masterTVTClass.tvt: the company options and its users
    public partial class tvtOptionsClass
    {
        public everyWhereDatabase.TVTOptionsEVW tvto = new everyWhereDatabase.TVTOptionsEVW();
        public List<TVTUser> TVTUserL = new List<TVTUser>();
        public List<TVTUser> TELREVEXUserL { get { return TVTUserL; } set { TVTUserL = value; } }
    }
}
