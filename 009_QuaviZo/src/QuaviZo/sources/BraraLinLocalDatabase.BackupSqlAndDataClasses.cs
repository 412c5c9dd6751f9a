/*
 * Keeps dated daily copies of the local database file, and defines data classes for search
 * presets, search-result grid rows, directory entries, zone elements, log lines, encoding jobs and
 * channel lists. backupDatabaseSQL copies the database into a backups subfolder under a name built
 * from today's date, at most once per day. cleanBackupDatabaseSQL checks the same naming scheme
 * for days three to thirty back and deletes all but the last file it finds. A search preset is
 * stored as text: RechercheElementInfoPresetElt writes and reads ten comma-separated fields, and
 * RechercheElementInfoPreset nests one such string per element after a name and a count. Several
 * data classes keep their state in public underscore fields, which XmlSerializer writes. Their
 * XmlIgnore properties wrap those same fields for binding, so each value is serialized only once.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Pairs a data file name with a log file name. Both start as empty strings rather than
        /// null.
        /// </summary>
        public class DatabaseFileList
        {
            public string DataName = "";
            public string LogName = "";
            public DatabaseFileList()
            {
            }
        }

        /// <summary>
        /// Builds the list of existing backups for days three to thirty before now, then deletes
        /// every one of them except the last entry in that list. Only a file whose name matches the
        /// daily scheme exactly counts. A day with no such file is skipped. Any failure is logged
        /// and not rethrown.
        /// </summary>
        public void cleanBackupDatabaseSQL(string databasePath, string databaseName)
        {
            try
            {
                // Filled newest first, because the loop steps backward one day at a time. The last
                // entry is therefore the oldest backup found.
                System.Collections.Generic.List<string> dbl = new System.Collections.Generic.List<string>();

                DateTime now = DateTime.Now;
                // If databaseName has no dot, j is -1. Substring(j + 1) still works, but the
                // Substring(0, j) on the next line but one throws. The catch logs that error and
                // nothing is deleted.
                int j = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(j + 1);
                string logFilter = databaseName.Substring(0, j);
                // Stepping back two days here, and one more day before each check, makes the first
                // date tested three days ago. Backups from today and the two previous days are
                // never candidates for deletion.
                TimeSpan ts = new TimeSpan(2, 0, 0, 0, 0);
                now = now.Subtract(ts);

                // 28 passes cover days three through thirty back. Older backups are outside the
                // window and are left alone.
                for (int i = 0; i < 28; i++)
                {
                    ts = new TimeSpan(1, 0, 0, 0, 0);
                    now = now.Subtract(ts);
                    // This is the same name backupDatabaseSQL writes: the part before the last
                    // dot, a dash, the date as yyyy-MM-dd, then TELREVEX.extDB. For "media.db"
                    // that gives "media-yyyy-MM-dd." followed by extDB. Only an exact match is
                    // found.
                    string name = logFilter + "-" + now.ToString("yyyy-MM-dd") + "." + TELREVEX.extDB;
                    // The backslash separator is written out here, so the folder is always
                    // databasePath followed by \backups. backupDatabaseSQL writes to the same
                    // folder.
                    string pathV = databasePath + @"\backups\" + name;

                    if (TELREVEX.isFileExist(pathV) == true)
                    {
                        dbl.Add(pathV);
                    }
                }

                // With zero or one file found, nothing is deleted. For hits on days 3, 10 and 20
                // back, the list is [day 3, day 10, day 20]. Days 3 and 10 are deleted and day 20,
                // the oldest, stays.
                if (dbl.Count > 1)
                {
                    for (int i = 0; i < dbl.Count - 1; i++)
                    {
                        // A delete that throws jumps to the catch. Files later in the list are
                        // then kept.
                        File.Delete(dbl[i]);
                    }
                }

            }
            catch (System.Exception ex)
            {
                // The message prefix is the same as the one the backup method uses, so a log line
                // alone does not tell which routine failed.
                TELREVEX.AjouteDebug("backupDatabase error:" + ex.Message);
            }

        }
        /// <summary>
        /// Copies databasePath\databaseName to the backups folder under today's dated name, unless
        /// that file already exists. Repeated calls on the same day therefore keep the first copy
        /// taken that day. cleanBackupDatabase is called outside the try, so an exception from it
        /// reaches the caller and no backup is taken.
        /// </summary>
        public void backupDatabaseSQL(string databasePath, string databaseName)
        {
            cleanBackupDatabase(databasePath, databaseName);
            try
            {
                // DateTime.Now is local time, so a new backup name starts at local midnight.
                DateTime now = DateTime.Now;
                // A name without a dot makes j -1, and Substring(0, j) two lines down throws. The
                // error is logged and no copy is made.
                int j = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(j + 1);
                string logFilter = databaseName.Substring(0, j);
                // Must match the name cleanBackupDatabaseSQL looks for, or old backups will never
                // be found for deletion.
                string name = logFilter + "-" + now.ToString("yyyy-MM-dd") + "." + TELREVEX.extDB;
                string path = databasePath + @"\backups\" + name;
                // The source is the live database file directly under databasePath.
                string pathV = databasePath + @"\" + databaseName;

                // The existence check is what limits backups to one per day.
                if (TELREVEX.isFileExist(path) == false)
                {
                    // File.Copy fails when the target folder is missing, so the directory step has
                    // to run before the copy.
                    TELREVEX.creeTousDirectory(path);
                    // Overwrite is true, but the copy only runs when the target was absent a
                    // moment earlier. It matters only if the file appears between the check and
                    // the copy.
                    File.Copy(pathV, path, true);
                }
            }
            catch (System.Exception ex)
            {
                // A failed copy, for example a locked or missing source file, is only logged. The
                // caller is not told.
                TELREVEX.AjouteDebug("backupDatabase error:" + ex.Message);
            }
        }
    }
    /// <summary>
    /// One change record made of a type, an id and a machine id. changements carries a list of
    /// these next to the changed data lists.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class changementsBase
    {
        public int type;
        public int id;
        public int IDMachine;
    }
    /// <summary>
    /// Bundles lists of schedules, levels, groups, media items, field names, categories, list
    /// definitions and change records. None is created here, so each list is null until it is
    /// assigned.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class changements
    {
        public System.Collections.Generic.List<Schedule> sl;
        public System.Collections.Generic.List<ScheduleLevels> list_sll;
        public System.Collections.Generic.List<ScheduleGroups> list_sgl;
        public System.Collections.Generic.List<MediaItems> list_mil;
        public System.Collections.Generic.List<Champs> m_nomsChamps;
        public System.Collections.Generic.List<rensCategory> m_rensCategory;
        public System.Collections.Generic.List<RensListeDef> m_RensListeDef;
        public System.Collections.Generic.List<changementsBase> m_changementsBase;
    }
    /// <summary>
    /// Text-storable form of one search criterion. It has the same underscore fields as
    /// RechercheElementInfo, except that RechercheElementInfo holds a Champs and a RensListe where
    /// this class holds the ints _CompteurNomsChamps and _compteurRens.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementInfoPresetElt : basicParametersClass
    {
        public int _CompteurNomsChamps;
        public int _critere;
        public int _type;
        public int _categorie;
        public int _compteurRens;
        /// <summary>
        /// Defaults to the moment of construction. faitArgument writes only day, month and year, so
        /// the time of day is lost after a round trip.
        /// </summary>
        public DateTime _dt = DateTime.Now;
        public string _textToSearch = "";
        public int _numToSearch;
        public int _sort;
        public int _andOr;
        /// <summary>
        /// Neither presetName nor error is written by faitArgument, so neither survives a round
        /// trip through the string.
        /// </summary>
        public string presetName = "";
        /// <summary>
        /// Holds only the latest message. Nothing in this class clears it, so an old error stays
        /// until it is overwritten.
        /// </summary>
        public string error = "";
        /// <summary>
        /// Writes ten fields in a fixed order that metArgument reads back in the same order. The
        /// text goes in unescaped, so a comma inside it adds extra fields. metArgument rejoins
        /// those extra fields by counting from the end.
        /// </summary>
        public string faitArgument()
        {
            string m_checkName = "";
            try
            {
                // The counter comes first. Field positions 0 to 4 are the five integers, 5 is the
                // text, 6 the date, and 7 to 9 are _numToSearch, _sort and _andOr.
                m_checkName = _CompteurNomsChamps.ToString(); 
                m_checkName += "," + _critere;
                m_checkName += "," + _type;
                m_checkName += "," + _categorie;
                m_checkName += "," + _compteurRens;
                m_checkName += "," + _textToSearch;
                // Day and month are not zero-padded: the fifth day of the third month is written
                // 5/3/ followed by the year. The "d/M/yyyy" pattern in metArgument accepts that
                // form.
                m_checkName += "," + _dt.Day.ToString() + "/" + _dt.Month.ToString() + "/" + _dt.Year.ToString();
                m_checkName += "," + _numToSearch;
                m_checkName += "," + _sort;
                m_checkName += "," + _andOr;
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            return m_checkName;
        }
        /// <summary>
        /// Reads the fields written by faitArgument. An empty param changes nothing. If the string
        /// has fewer than ten fields, the fields it lacks keep their current values.
        /// </summary>
        public void metArgument(string param)
        {
            if (param != "")
            {
                try
                {
                    // The field count decides both how far reading goes and, above ten, how many
                    // fields belong to the text.
                    int num = getNumberOfArgument(param);
                    if (num > 0)
                    {
                        int count = 0;
                        // This first check always passes because num is above zero. Each later
                        // block reads one field and advances count.
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            if (arg != "")
                            {
                                // An empty integer field keeps the current value. A non-numeric
                                // one throws to the outer catch, which records the message and
                                // leaves every later field unread.
                                _CompteurNomsChamps = int.Parse(arg);
                            }
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            if (arg != "")
                            {
                                _critere = int.Parse(arg);
                            }
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            if (arg != "")
                            {
                                _type = int.Parse(arg);
                            }
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            if (arg != "")
                            {
                                _categorie = int.Parse(arg);
                            }
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            if (arg != "")
                            {
                                _compteurRens = int.Parse(arg);
                            }
                        }
                        // The text field has no empty check, so an empty text field clears
                        // _textToSearch.
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            // More than ten fields means the text itself held commas; the last
                            // four fields always follow the text, so everything before them is text.
                            while (num > 10 && count < num - 4)
                            {
                                // With the text "a,b" the string has eleven fields. Field 5 gives
                                // "a" and count becomes 6. Since 6 is below 11 minus 4, field 6 is
                                // appended to make "a,b", and the date is then read from field 7.
                                arg = arg + "," + getSubArgument(param, count, num);
                                count++;
                            }
                            _textToSearch = arg;
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            if (arg != "")
                            {
                                try
                                {
                                    // The date is parsed with an explicit pattern and fr-FR
                                    // culture, so the result does not depend on the machine's
                                    // culture settings.
                                    System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                    // A date that does not match is recorded in error. _dt keeps
                                    // its old value and reading goes on with the next field.
                                    _dt = DateTime.ParseExact(arg, "d/M/yyyy", provider);
                                }
                                catch (System.Exception ex)
                                {
                                    error = ex.Message;
                                }
                            }
                        }

                        // These last three integers have no empty check. An empty or non-numeric
                        // field raises FormatException, which is caught here: the message goes to
                        // error, the old value stays, and the next field is still read.
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            try
                            {
                                _numToSearch = int.Parse(arg);
                            }
                            catch (System.Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            try
                            {
                                _sort = int.Parse(arg);
                            }
                            catch (System.Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                        if (count < num)
                        {
                            string arg = getSubArgument(param, count, num);
                            count++;
                            try
                            {
                                _andOr = int.Parse(arg);
                            }
                            catch (System.Exception ex)
                            {
                                error = ex.Message;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Catches the integer parse failures of the first five fields and any failure
                    // from the argument helpers.
                    error = ex.Message;
                }
            }
        }
    }
    /// <summary>
    /// A named list of criteria, stored as one string: the name, the number of elements, then one
    /// element string per position.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementInfoPreset : basicParametersClass
    {
        public System.Collections.Generic.List<RechercheElementInfoPresetElt> elt = new System.Collections.Generic.List<RechercheElementInfoPresetElt>();
        public string presetName = "";
        /// <summary>
        /// The positions are 1 for the name, 2 for the count, and 3 onward for the elements. Each
        /// element string contains its own commas and is placed as one argument, to be read back by
        /// the element's own metArgument.
        /// </summary>
        public string faitArgument()
        {
            string m_checkName = "";
            try
            {
                m_checkName = addArgument(m_checkName, 1, presetName);
                // The count is written so metArgument knows how many element positions to read.
                m_checkName = addArgument(m_checkName, 2, elt.Count.ToString());
                for (int i = 0; i < elt.Count; i++)
                {
                    m_checkName = addArgument(m_checkName, 3 + i, elt[i].faitArgument());
                }
            }
            catch
            {
            }
            // Any exception stops the build, and the partial string is returned with no error
            // recorded.
            return m_checkName;
        }
        /// <summary>
        /// An empty param leaves the preset unchanged. The name is replaced only when its field is
        /// non-empty.
        /// </summary>
        public void metArgument(string param)
        {
            try
            {
                if (param != "")
                {
                    string arg = "";

                    arg = getArgument(param, 1);
                    if (arg != "")
                    {
                        presetName = arg;
                    }
                    int num = 0;
                    arg = getArgument(param, 2);
                    if (arg != "")
                    {
                        // A non-numeric count throws to the empty catch. elt then still holds the
                        // old list, while presetName may already have been replaced.
                        num = int.Parse(arg);
                    }
                    // Earlier elements are dropped before reading, so the result holds only what
                    // this string contains.
                    elt = new System.Collections.Generic.List<RechercheElementInfoPresetElt>();
                    for (int i = 0; i < num; i++)
                    {
                        arg = getArgument(param, 3 + i);
                        // Empty element arguments are skipped, so elt.Count can end up lower than
                        // the stored count.
                        if (arg != "")
                        {
                            RechercheElementInfoPresetElt ee = new RechercheElementInfoPresetElt();
                            ee.metArgument(arg);
                            elt.Add(ee);
                        }
                    }

                }
            }
            catch
            {
            }
        }

    }

    /// <summary>
    /// One row of search results for a grid. It holds parallel arrays of ints, bools, strings and
    /// dates, one entry per column, read through fixed property names for columns 0 to 9. Columns
    /// past the tenth are kept in the arrays but no property exposes them.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RecherchePourDataGrid : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs
                    (propertyName));
        }

        /// <summary>
        /// Looks up the property by name through TypeDescriptor. An unknown name does nothing, and
        /// an equal value does nothing and raises no event. Otherwise the property is set and
        /// PropertyChanged is raised. The column properties here discard what they are given, so
        /// column values must be written into the arrays.
        /// </summary>
        public void SetPropertyValue(string propertyName, object value)
        {
            var property =
            System.ComponentModel.TypeDescriptor.GetProperties(this)[propertyName];
            if (property == null)
                return;
            if (object.Equals(property.GetValue(this), value))
                return;
            property.SetValue(this, value);
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Public field, so XmlSerializer writes the item through it, while the mi property is
        /// ignored.
        /// </summary>
        public MediaItems _mi ;

        /// <summary>
        /// The four arrays are created together by initialiseDatas with numCols entries each. They
        /// are null until it runs.
        /// </summary>
        public int[] num;
        public bool[] mybool;
        public string[] datas;
        public DateTime[] mdate;
        /// <summary>
        /// Guards the num, bool and datas properties. A column number at or above it returns a
        /// default instead of indexing the arrays.
        /// </summary>
        public int numCols;

        [System.Xml.Serialization.XmlIgnore]
        public MediaItems mi
        {
            get
            {
                return _mi;
            }
            set
            {
                _mi = value;
                OnPropertyChanged("mi");
            }
        }
        /// <summary>
        /// Returns 0 for a column the row does not have, including before initialiseDatas, when
        /// numCols is 0 and num is null. The setter discards the value.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int num0
        {
            get
            {
                if (numCols > 0)
                {
                    return num[0];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num1
        {
            get
            {
                if (numCols > 1)
                {
                    return num[1];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num2
        {
            get
            {
                if (numCols > 2)
                {
                    return num[2];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num3
        {
            get
            {
                if (numCols > 3)
                {
                    return num[3];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num4
        {
            get
            {
                if (numCols > 4)
                {
                    return num[4];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num5
        {
            get
            {
                if (numCols > 5)
                {
                    return num[5];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num6
        {
            get
            {
                if (numCols > 6)
                {
                    return num[6];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num7
        {
            get
            {
                if (numCols > 7)
                {
                    return num[7];
                }
                return 0;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int num8
        {
            get
            {
                if (numCols > 8)
                {
                    return num[8];
                }
                return 0;
            }
            set
            {
            }
        }
        /// <summary>
        /// The last int column exposed. It needs numCols of at least ten to read num[9].
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int num9
        {
            get
            {
                if (numCols > 9)
                {
                    return num[9];
                }
                return 0;
            }
            set
            {
            }
        }
        /// <summary>
        /// &amp;&amp; stops before mybool is indexed when the column is missing, so a short row
        /// gives false instead of an index error.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool bool0
        {
            get
            {
                if (numCols > 0 && mybool[0])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool1
        {
            get
            {
                if (numCols > 1 && mybool[1])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool2
        {
            get
            {
                if (numCols > 2 && mybool[2])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool3
        {
            get
            {
                if (numCols > 3 && mybool[3])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool4
        {
            get
            {
                if (numCols > 4 && mybool[4])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool5
        {
            get
            {
                if (numCols > 5 && mybool[5])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool6
        {
            get
            {
                if (numCols > 6 && mybool[6])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool7
        {
            get
            {
                if (numCols > 7 && mybool[7])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool8
        {
            get
            {
                if (numCols > 8 && mybool[8])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public bool bool9
        {
            get
            {
                if (numCols > 9 && mybool[9])
                {
                    return true;
                }
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// A missing column gives an empty string. An existing column returns whatever datas holds,
        /// which initialiseDatas sets to an empty string.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string datas0
        {
            get
            {
                if (numCols > 0)
                {
                    return datas[0];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas1
        {
            get
            {
                if (numCols > 1)
                {
                    return datas[1];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas2
        {
            get
            {
                if (numCols > 2)
                {
                    return datas[2];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas3
        {
            get
            {
                if (numCols > 3)
                {
                    return datas[3];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas4
        {
            get
            {
                if (numCols > 4)
                {
                    return datas[4];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas5
        {
            get
            {
                if (numCols > 5)
                {
                    return datas[5];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas6
        {
            get
            {
                if (numCols > 6)
                {
                    return datas[6];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas7
        {
            get
            {
                if (numCols > 7)
                {
                    return datas[7];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas8
        {
            get
            {
                if (numCols > 8)
                {
                    return datas[8];
                }
                return "";
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string datas9
        {
            get
            {
                if (numCols > 9)
                {
                    return datas[9];
                }
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Unlike the other groups, the date properties skip the numCols check. Reading mdateN
        /// needs initialiseDatas called with more than N columns, or the array access throws.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate0
        {
            get
            {
                return mdate[0];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate1
        {
            get
            {
                return mdate[1];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate2
        {
            get
            {
                return mdate[2];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate3
        {
            get
            {
                return mdate[3];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate4
        {
            get
            {
                return mdate[4];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate5
        {
            get
            {
                return mdate[5];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate6
        {
            get
            {
                return mdate[6];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate7
        {
            get
            {
                return mdate[7];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate8
        {
            get
            {
                return mdate[8];
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime mdate9
        {
            get
            {
                return mdate[9];
            }
            set
            {
            }
        }

        /// <summary>
        /// Sets the column count and creates all four arrays at that size. A second call discards
        /// the earlier values and raises no PropertyChanged. For col 3, num0 to num2 read the
        /// array, num3 to num9 return 0, and mdate3 throws. A negative col makes the array creation
        /// throw after numCols has already been set.
        /// </summary>
        public void initialiseDatas(int col)
        {
            numCols = col;
            num = new int[col];
            mybool = new bool[col];
            datas = new string[col];
            mdate = new DateTime[col];

            for (int i = 0; i < col; i++)
            {
                // Each int and bool is set explicitly to zero or false. The strings need the
                // explicit empty value, since a new string array holds nulls. Each date starts at
                // the fixed date given here.
                this.num[i] = 0;
                this.mybool[i] = false;
                this.datas[i] = "";
                this.mdate[i] = new DateTime(1900, 1, 1);
            }
        }
    }

    /// <summary>
    /// One column value of a search result, with number, text and date slots. valString starts
    /// empty and valDate starts at DateTime.MinValue, because it has no initializer.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementResColumn
    {
        public int id;
        public int numQuery;
        public int type;
        public int valNum;
        public string valString = "";
        public DateTime valDate;
    }
    /// <summary>
    /// A result row. Its columns array is null until it is assigned.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementRes
    {
        public int id;
        public RechercheElementResColumn[] columns;
    }


    /// <summary>
    /// Plain holder for a field number, type, sort, and/or flag and query text. myQuery starts
    /// empty.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementInfoT
    {
        public int numeroChamp ;
        public int type;
        public int sort;
        public int andOr;
        public string myQuery = "";
    }

    /// <summary>
    /// Editable search criterion for binding. Each property setter writes its underscore field and
    /// raises PropertyChanged with the property's own name.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class RechercheElementInfo : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs
                    (propertyName));
        }

        public Champs _mChamps;

        public int _critere;
        public int _type;
        public int _categorie;
        public RensListe _rens;
        /// <summary>
        /// Defaults to the moment of construction.
        /// </summary>
        public DateTime _dt=DateTime.Now;

        public string _textToSearch="";
        public int _numToSearch;
        public int _sort;
        public int _andOr;

        /// <summary>
        /// Raises the event on every set, even when the value has not changed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int critere
        {
            get
            {
                return _critere;
            }
            set
            {
                _critere = value;
                OnPropertyChanged("critere");
            }
        }

        /// <summary>
        /// Shows _numToSearch as a checkbox: -1 reads as true and any other value as false. Setting
        /// writes -1 or 0. A stored 5 reads as false, and after it is set to false it becomes 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool myBool
        {
            get
            {
                bool val = false;
                if (_numToSearch == -1)
                {
                    val = true;
                }
                return val;
            }
            set
            {
                _numToSearch = 0;
                try
                {
                    if (value == true)
                    {
                        _numToSearch = -1;
                    }
                }
                catch
                {
                }
                OnPropertyChanged("myBool");
            }
        }

        /// <summary>
        /// Same mapping on _sort: -1 means true, and setting writes -1 or 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool mySort
        {
            get
            {
                bool val = false;
                if (_sort == -1)
                {
                    val = true;
                }
                return val;
            }
            set
            {
                _sort = 0;
                try
                {
                    if (value == true)
                    {
                        _sort = -1;
                    }
                }
                catch
                {
                }
                OnPropertyChanged("mySort");
            }
        }
        /// <summary>
        /// Same mapping on _andOr: -1 means true, and setting writes -1 or 0.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool myAndOr
        {
            get
            {
                bool val = false;
                if (_andOr == -1)
                {
                    val = true;
                }
                return val;
            }
            set
            {
                _andOr = 0;
                try
                {
                    if (value == true)
                    {
                        _andOr = -1;
                    }
                }
                catch
                {
                }
                OnPropertyChanged("myAndOr");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int categorie
        {
            get
            {
                return _categorie;
            }
            set
            {
                _categorie = value;
                OnPropertyChanged("categorie");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                OnPropertyChanged("type");
            }
        }
        /// <summary>
        /// The field object is held by reference, and the change event is raised only when the
        /// whole reference is replaced.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Champs mChamps
        {
            get
            {
                return _mChamps;
            }
            set
            {
                _mChamps = value;
                OnPropertyChanged("mChamps");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public RensListe rens
        {
            get
            {
                return _rens;
            }
            set
            {
                _rens = value;
                OnPropertyChanged("rens");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime dt
        {
            get
            {
                return _dt;
            }
            set
            {
                _dt = value;
                OnPropertyChanged("dt");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string textToSearch
        {
            get
            {
                return _textToSearch;
            }
            set
            {
                _textToSearch = value;
                OnPropertyChanged("textToSearch");
            }
        }
    }

    /// <summary>
    /// A directory entry with a checked flag and a can-save flag. It can be sorted, for example by
    /// List.Sort, through its non-generic IComparable.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class CommonDirInfo : System.ComponentModel.INotifyPropertyChanged, System.IComparable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs
                    (propertyName));
        }
        /// <summary>
        /// Orders entries by _dirName with String.Compare, which is culture-sensitive. obj must be
        /// a CommonDirInfo: any other type throws InvalidCastException, and null throws when
        /// r._dirName is read.
        /// </summary>
        int System.IComparable.CompareTo(object obj)
        {
            CommonDirInfo r = (CommonDirInfo)obj;
            return String.Compare(_dirName, r._dirName);
        }
        /// <summary>
        /// XmlIgnore on a field keeps it out of the XML, so done is false again after a load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool done;
        public bool _checked = false;
        public bool _canSave = false;
        public string _dirName = "";
        public string _idt = "";
        public string _rens = "";

        public int _id = 0;

        /// <summary>
        /// The Room reference is not serialized and is null after a load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Room r;

        /// <summary>
        /// Bound view of _checked. The cast of value cannot fail, so the setter always stores the
        /// given value and then raises myBool.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool myBool
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = false;
                try
                {
                    bool used = (bool)value;
                    _checked = used;
                }
                catch
                {

                }
                OnPropertyChanged("myBool");
            }
        }

        /// <summary>
        /// Bound view of _canSave. The event name is myBool1, matching the property name.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool myBool1
        {
            get
            {
                return _canSave;
            }
            set
            {
                _canSave = false;
                try
                {
                    bool used = (bool)value;
                    _canSave = used;
                }
                catch
                {

                }
                OnPropertyChanged("myBool1");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string dirName
        {
            get
            {
                return _dirName;
            }
            set
            {
                _dirName = value;
                OnPropertyChanged("dirName");
            }
        }
    }
    /// <summary>
    /// A zone element. Only mid, typed, text and nomZone have notifying properties. _numeroZone,
    /// _tx, _ty, _maxx and _maxy are plain fields, and changing them raises no event.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class MZElementInfo : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs
                    (propertyName));
        }
        public int _mid;
        public int _typed;
        public int _numeroZone;
        public int _tx;
        public int _ty;
        public int _maxx;
        public int _maxy;


        /// <summary>
        /// Kept out of the XML, so it is false after a load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool modeSpecial;
        [System.Xml.Serialization.XmlIgnore]
        public int mid
        {
            get
            {
                return _mid;
            }
            set
            {
                _mid = value;
                OnPropertyChanged("mid");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int typed
        {
            get
            {
                return _typed;
            }
            set
            {
                _typed = value;
                OnPropertyChanged("typed");
            }
        }
        public string _text = "";
        public string _nomZone = "";
        [System.Xml.Serialization.XmlIgnore]
        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                OnPropertyChanged("text");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string nomZone
        {
            get
            {
                return _nomZone;
            }
            set
            {
                _nomZone = value;
                OnPropertyChanged("nomZone");
            }
        }
    }

    /// <summary>
    /// One log entry for display. Its properties only read the fields and their setters discard
    /// values. Nothing in this class calls OnPropertyChanged, so the fields need their values
    /// before a binding reads them.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class logFileLine : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs
                    (propertyName));
        }
        public string _title;
        public DateTime _date;
        public DateTime _time;
        /// <summary>
        /// Stored separately from _date and _time. Nothing here derives it from them.
        /// </summary>
        public DateTime _dateTime;
            
        [System.Xml.Serialization.XmlIgnore]
        public string title
        {
            get
            {
                return _title;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime date
        {
            get
            {
                return _date;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime time
        {
            get
            {
                return _time;
            }
            set
            {
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime dateTime
        {
            get
            {
                return _dateTime;
            }
            set
            {
            }
        }
    }
    /// <summary>
    /// A job record with a counter, type, done state, id, user, error text, eight integer and eight
    /// string slots and two dates. Each property raises PropertyChanged with its own name on every
    /// set.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class encodeJob : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs
                    (propertyName));
        }
        public int _compteur;
        public int _typeJob;
        public int _doneJob;
        public int _numID;
        public string _errorJob = "";
        public string _user = "";
        public int _v1;
        public int _v2;
        public int _v3;
        public int _v4;
        public int _v5;
        public int _v6;
        public int _v7;
        public int _v8;

        /// <summary>
        /// Both dates start at the same fixed value rather than DateTime.MinValue.
        /// </summary>
        public DateTime _creationDate = new DateTime(1900, 1, 1);
        public DateTime _effectiveDate = new DateTime(1900, 1, 1);
        public string _s1 = "";
        public string _s2 = "";
        public string _s3 = "";
        public string _s4 = "";
        public string _s5 = "";
        public string _s6 = "";
        public string _s7 = "";
        public string _s8 = "";

        [System.Xml.Serialization.XmlIgnore]
        public int compteur
        {
            get
            {
                return _compteur;
            }
            set
            {
                _compteur = value;
                OnPropertyChanged("compteur");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int typeJob
        {
            get
            {
                return _typeJob;
            }
            set
            {
                _typeJob = value;
                OnPropertyChanged("typeJob");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int doneJob
        {
            get
            {
                return _doneJob;
            }
            set
            {
                _doneJob = value;
                OnPropertyChanged("doneJob");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int numID
        {
            get
            {
                return _numID;
            }
            set
            {
                _numID = value;
                OnPropertyChanged("numID");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string user
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                OnPropertyChanged("user");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string errorJob
        {
            get
            {
                return _errorJob;
            }
            set
            {
                _errorJob = value;
                OnPropertyChanged("errorJob");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v1
        {
            get
            {
                return _v1;
            }
            set
            {
                _v1 = value;
                OnPropertyChanged("v1");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v2
        {
            get
            {
                return _v2;
            }
            set
            {
                _v2 = value;
                OnPropertyChanged("v2");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v3
        {
            get
            {
                return _v3;
            }
            set
            {
                _v3 = value;
                OnPropertyChanged("v3");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v4
        {
            get
            {
                return _v4;
            }
            set
            {
                _v4 = value;
                OnPropertyChanged("v4");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v5
        {
            get
            {
                return _v5;
            }
            set
            {
                _v5 = value;
                OnPropertyChanged("v5");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v6
        {
            get
            {
                return _v6;
            }
            set
            {
                _v6 = value;
                OnPropertyChanged("v6");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v7
        {
            get
            {
                return _v7;
            }
            set
            {
                _v7 = value;
                OnPropertyChanged("v7");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public int v8
        {
            get
            {
                return _v8;
            }
            set
            {
                _v8 = value;
                OnPropertyChanged("v8");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s1
        {
            get
            {
                return _s1;
            }
            set
            {
                _s1 = value;
                OnPropertyChanged("s1");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s2
        {
            get
            {
                return _s2;
            }
            set
            {
                _s2 = value;
                OnPropertyChanged("s2");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s3
        {
            get
            {
                return _s3;
            }
            set
            {
                _s3 = value;
                OnPropertyChanged("s3");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s4
        {
            get
            {
                return _s4;
            }
            set
            {
                _s4 = value;
                OnPropertyChanged("s4");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s5
        {
            get
            {
                return _s5;
            }
            set
            {
                _s5 = value;
                OnPropertyChanged("s5");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s6
        {
            get
            {
                return _s6;
            }
            set
            {
                _s6 = value;
                OnPropertyChanged("s6");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s7
        {
            get
            {
                return _s7;
            }
            set
            {
                _s7 = value;
                OnPropertyChanged("s7");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string s8
        {
            get
            {
                return _s8;
            }
            set
            {
                _s8 = value;
                OnPropertyChanged("s8");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime creationDate
        {
            get
            {
                return _creationDate;
            }
            set
            {
                _creationDate = value;
                OnPropertyChanged("creationDate");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public DateTime effectiveDate
        {
            get
            {
                return _effectiveDate;
            }
            set
            {
                _effectiveDate = value;
                OnPropertyChanged("effectiveDate");
            }
        }
    }
    /// <summary>
    /// ext has no initializer, so it is null until assigned, while name starts empty.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTIPTVLanguage
    {
        public string ext;
        public string name = "";
    }
    /// <summary>
    /// Plain record with a counter and three strings that start empty.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTIPTVDRM
    {
        public int compteur;
        public string name = "";
        public string type = "";
        public string url = "";
    }
    /// <summary>
    /// Channel entry. drmId is an int, while drmType and drmUrl are separate strings that start
    /// empty.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class TVTIPTVChannel
    {
        public int number;
        public int drmId;
        public string name = "";
        public string uri = "";
        public string logo = "";
        public string drmType = "";
        public string drmUrl = "";
    }
}
