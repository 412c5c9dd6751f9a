using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    /// <summary>
    /// What a program shares across its requests: the master class, the options, the log name.
    /// </summary>
    public partial class singletonForTVT
    {
        public masterTVTClass TVT = new masterTVTClass();
        public TVTOptions myTVTOptions = new TVTOptions();
        public string log = "";
        public int EVWCompanyID = 0;

        public masterTVTClass TELREVEX { get { return TVT; } set { TVT = value; } }
        public TVTOptions myTELREVEXOptions { get { return myTVTOptions; } set { myTVTOptions = value; } }
    }

    /// <summary>
    /// The helper the programs hold (myTVTHelper, also spelled myTELREVEXHelper): the master class,
    /// the folders, bit flags, files and the schedule level names.
    /// </summary>
    public partial class helper
    {
        public singletonForTVT mySingletonForTVT = new singletonForTVT();
        public string TVToolsOptionsDir = "";
        public string error = "";

        public masterTVTClass TVT { get { return mySingletonForTVT.TVT; } set { mySingletonForTVT.TVT = value; } }
        public masterTVTClass TELREVEX { get { return TVT; } set { TVT = value; } }
        public singletonForTVT mySingletonForTELREVEX { get { return mySingletonForTVT; } set { mySingletonForTVT = value; } }
        public string BraraLinOptionsDir { get { return TVToolsOptionsDir; } set { TVToolsOptionsDir = value; } }

        public helper()
        {
            System.Threading.Interlocked.Increment(ref instanceCount);
        }

        // localDir: the program's own folder (log and options); TVToolsDir: the shared data folder;
        // logName: the debug log file, localDir\logName.txt.
        // The options of the service are read from localDir\prive\TVTSchedulerOptions.xml (a
        // serialized TVTOptions) when it is there; they give the database the helper connects to,
        // and the company it logs in to when serverCompany is set.
        public helper(string localDir, string TVToolsDir, string logName)
        {
            System.Threading.Interlocked.Increment(ref instanceCount);
            TVT.TVToolsLocalDirectory = localDir;
            TVT.TVToolsDir = TVToolsDir;
            TVToolsOptionsDir = localDir;
            mySingletonForTVT.log = logName;
            if (localDir != null && localDir != "" && logName != null && logName != "")
                TVT.logFile = Path.Combine(localDir, logName + ".txt");
            string optionsFile = Path.Combine(localDir ?? "", "prive", "TVTSchedulerOptions.xml");
            if (!File.Exists(optionsFile)) return;
            try
            {
                mySingletonForTVT.myTVTOptions = (TVTOptions)TVT.DeserializeObject(optionsFile, mySingletonForTVT.myTVTOptions);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebug("helper: cannot read " + optionsFile + ": " + error);
                return;
            }
            TVTOptions o = mySingletonForTVT.myTVTOptions;
            TVT.typeDB = o.typeBase == TVTACCESS.CE || o.typeBase == TVTACCESS.SQLSERVER ? o.typeBase : TVTACCESS.ACCESS;
            TVT.extDB = TVT.typeDB == TVTACCESS.CE ? "sdf" : (TVT.typeDB == TVTACCESS.SQLSERVER ? "mdf" : "mdb");
            TVT.sqlOptions = o.sqlOptions ?? "";
            TVT.sqlPrefix = o.sqlPrefix ?? "";
            string dataSource = TVT.typeDB == TVTACCESS.SQLSERVER ? o.sqlName : Path.Combine(localDir, "prive", "TVTScheduler." + TVT.extDB);
            TVT.tvtEVW = new TVToolsLocalDatabase(TVT, dataSource, logName);
            if (string.IsNullOrEmpty(o.serverCompany)) return;
            int IDMachine = 0;
            string pc = "";
            int pe = 0;
            string retConnect = TVT.tvtEVW.Connect(o.serverPassword, o.serverCompany, ref IDMachine, logName, ref pc, ref pe);
            if (retConnect == "0" || retConnect == null) error = "cannot log in company " + o.serverCompany;
            else TVT.myCompanyID = int.Parse(retConnect);
        }

        public void AjouteDebug(string mess)
        {
            TVT.AjouteDebug(mess);
        }

        // bit numBit (0 = lowest) of val
        public bool getBitFromValue(int val, int numBit)
        {
            return (val & (1 << numBit)) != 0;
        }

        // val with bit numBit set or cleared
        public int setValueFromBit(int val, int numBit, bool set)
        {
            if (set) return val | (1 << numBit);
            return val & ~(1 << numBit);
        }

        public void creeTousDirectory(string fileName)
        {
            TVT.creeTousDirectory(fileName);
        }

        public string SerializeObject(object o)
        {
            return TVT.SerializeObject(o);
        }

        public object DeserializeObjectString(string s, object o)
        {
            return TVT.DeserializeObjectString(s, o);
        }

        // A relative name is taken under TVToolsDir when inTVToolsDir is 1, else under the local folder.
        private string fullName(string fileName, int inTVToolsDir)
        {
            string f = fileName.Replace('\\', Path.DirectorySeparatorChar);
            if (Path.IsPathRooted(f)) return f;
            string root = inTVToolsDir == 1 ? TVT.TVToolsDir : TVT.TVToolsLocalDirectory;
            return Path.Combine(root.Replace('\\', Path.DirectorySeparatorChar), f);
        }

        // mode 0 writes the text as UTF-8, any other mode appends it. Returns false on failure (error set).
        public bool saveFile(string fileName, int mode, string content, int inTVToolsDir)
        {
            try
            {
                string f = fullName(fileName, inTVToolsDir);
                creeTousDirectory(f);
                if (mode == 0) File.WriteAllText(f, content ?? "", Encoding.UTF8);
                else File.AppendAllText(f, content ?? "", Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebug("saveFile error: " + fileName + " " + error);
                return false;
            }
        }

        // The text of the file, "" when it cannot be read (error set); mustExist logs a missing file.
        public string loadFile(string fileName, int mode, bool mustExist, int inTVToolsDir)
        {
            string f = fullName(fileName, inTVToolsDir);
            try
            {
                if (!File.Exists(f))
                {
                    if (mustExist) AjouteDebug("loadFile: missing " + f);
                    return "";
                }
                return File.ReadAllText(f, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebug("loadFile error: " + f + " " + error);
                return "";
            }
        }

        // The schedule levels of the company as the database layer reads them for the user, by compteur.
        public Dictionary<int, ScheduleLevels> getScheduleLevels(TVTUser user, bool all)
        {
            Dictionary<int, ScheduleLevels> d = new Dictionary<int, ScheduleLevels>();
            List<ScheduleLevels> l = TVT.tvtEVW.getScheduleLevelsList(TVT.myCompanyID, user);
            if (l == null) return d;
            foreach (ScheduleLevels sl in l) d[sl.compteur] = sl;
            return d;
        }

        // The names from the top level down to the level, joined with "\" (the level folders under
        // schedules\); "" for an unknown level.
        public string getFullScheduleLevelName(TVTUser user, int levelId)
        {
            Dictionary<int, ScheduleLevels> d = getScheduleLevels(user, true);
            List<string> names = new List<string>();
            ScheduleLevels sl;
            int guard = 0;
            while (d.TryGetValue(levelId, out sl) && guard++ < 100)
            {
                names.Insert(0, sl.name);
                if (sl.masterLevel == levelId) break;
                levelId = sl.masterLevel;
            }
            return string.Join("\\", names.ToArray());
        }
    }
}
