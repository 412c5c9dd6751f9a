/*
 * Holds one scheduled job's settings, with three string fields packing extra options that
 * metArgument unpacks into typed working fields and faitArgument packs back. Param1 and Param2 use
 * a keyed format of "number,value" entries joined by '¤', read by getArgument and built by
 * addArgument, while Param3 is a plain comma list of session IDs. Only fields without XmlIgnore
 * are written by XmlSerializer, so the working fields must be folded back into the Param strings
 * by calling faitArgument before saving. Name raises PropertyChanged for binding, copy clones the
 * persisted fields and reparses them, and compare tests those same fields for equality.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;

using System.Web;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;




namespace QuaviZo.sources
{
    [Obfuscation(Exclude = true)]
    public class ScheduledJobs : IComparable, INotifyPropertyChanged
    {
        public int compteur = 0;
        public int company_ID = 0;
        public int level = 0;
        public string name = "";
        public int type = 0;
        public int recurType = 0;
        public int recurInterval = 0;
        public DateTime? beginDate = null;
        public DateTime? endDate = null;
        public DateTime? jobDate = null;
        public DateTime? lastExecuted = null;
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        /// <summary>
        /// The XmlIgnore fields below are the unpacked form of Param1 to Param3; they are not
        /// serialized and are only valid after metArgument has run.
        /// </summary>
        [XmlIgnore]
        public int user = 0;
        [XmlIgnore]
        public List<int> sessionIDs = null;
        [XmlIgnore]
        public bool modified = false;
        [XmlIgnore]
        public string condDate = "";
        [XmlIgnore]
        public int heure1 = 0;
        [XmlIgnore]
        public int heure2 = 0;
        [XmlIgnore]
        public int heure3 = 0;
        [XmlIgnore]
        public int days = 0;
        [XmlIgnore]
        public int J1 = 0;
        [XmlIgnore]
        public int J2 = 0;
        [XmlIgnore]
        public int J3 = 0;
        [XmlIgnore]
        public int id = 0;
        [XmlIgnore]
        public string currentIPTVConfig = "";
        [XmlIgnore]
        public string par1 = "";
        /// <summary>
        /// par2 and par3 carry no XmlIgnore, so XmlSerializer writes them as well as packing them
        /// into Param2.
        /// </summary>
        public string par2 = "";
        public string par3 = "";

        /// <summary>
        /// Only writes through this property raise PropertyChanged; assigning the name field
        /// directly notifies no listener.
        /// </summary>
        [XmlIgnore]
        public string Name
        {
            get { return name;  }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Resets every working field to its default first, so a key missing from Param1 or Param2
        /// leaves 0 or "" rather than a value from an earlier parse.
        /// </summary>
        public void metArgument()
        {
            condDate = "";
            heure1 = 0;
            heure2 = 0;
            heure3 = 0;
            days = 0;
            J1 = 0;
            J2 = 0;
            J3 = 0;

            id = 0;
            user = 0;

            sessionIDs = null;
            currentIPTVConfig = "";
            par1 = "";
            par2 = "";
            par3 = "";

            if (Param1 != null && Param1 != "")
            {
                condDate = getArgument(Param1, 1);
                string str = getArgument(Param1, 2);
                if (str != "")
                {
                    try
                    {
                        // A value that is not an integer hits the empty catch and leaves the field
                        // at 0; the same holds for each parse below.
                        heure1 = int.Parse(str);
                    }
                    catch { }
                }
                str = getArgument(Param1, 3);
                if (str != "")
                {
                    try
                    {
                        heure2 = int.Parse(str);
                    }
                    catch { }

                }
                str = getArgument(Param1, 4);
                if (str != "")
                {
                    try
                    {
                        heure3 = int.Parse(str);
                    }
                    catch { }
                }
                str = getArgument(Param1, 5);
                if (str != "")
                {
                    try
                    {
                        days = int.Parse(str);
                    }
                    catch { }
                }
                str = getArgument(Param1, 6);
                if (str != "")
                {
                    try
                    {
                        J1 = int.Parse(str);
                    }
                    catch { }
                }
                str = getArgument(Param1, 7);
                if (str != "")
                {
                    try
                    {
                        J2 = int.Parse(str);
                    }
                    catch { }
                }
                str = getArgument(Param1, 8);
                if (str != "")
                {
                    try
                    {
                        J3 = int.Parse(str);
                    }
                    catch { }
                }
            }
            if (Param2 != null && Param2 != "")
            {
                string str = getArgument(Param2, 1);
                if (str != "")
                {
                    try
                    {
                        id = int.Parse(str);
                    }
                    catch { }
                }

                str = getArgument(Param2, 2);
                if (str != "")
                {
                    try
                    {
                        user = int.Parse(str);
                    }
                    catch { }
                }
                // String keys are taken as returned, so an absent key yields "".
                currentIPTVConfig = getArgument(Param2, 3);
                par1 = getArgument(Param2, 4);
                par2 = getArgument(Param2, 5);
                par3 = getArgument(Param2, 6);
            }
            if (Param3 != null && Param3 != "")
            {
                // Param3 is a plain comma list such as "4,7", giving [4, 7].
                sessionIDs = Param3.Split(',').Select(int.Parse).ToList();
            }
        }

        /// <summary>
        /// Returns the value stored under key num, or "" when the key is absent, the source is
        /// empty or the format cannot be parsed. Each step reads the key before the next comma
        /// after pRef, then either returns the text up to the next '¤' or jumps pRef to that '¤'.
        /// Example: source "1,A¤3,12" with num 3 reads key 1, moves pRef to the '¤' at index 3,
        /// reads key 3 from index 4, and returns Substring(6), "12".
        /// </summary>
        public string getArgument(string source, int num)
        {
            int pRef = -1;
            int pSep = -1;
            int no = -1;
            try
            {
                if (source == null || source == "") return "";
                while (true)
                {
                    // Only the first comma of an entry splits key from value, so a value may
                    // itself contain commas, but a '¤' inside a value ends it early.
                    pSep = source.IndexOf(',', pRef + 1);
                    if (pSep == -1) return "";
                    string st = source.Substring(pRef + 1, pSep - pRef - 1);
                    no = int.Parse(st);
                    // Keys are assumed to ascend, as faitArgument writes them; with "1,A¤3,12" and
                    // num 2, key 3 ends the search with "".
                    if (no > num) return "";
                    if (no == num)
                    {
                        pRef = source.IndexOf('¤', pSep + 1);
                        if (pRef == -1)
                        {
                            return source.Substring(pSep + 1);
                        }
                        else
                        {
                            return source.Substring(pSep + 1, pRef - pSep - 1);
                        }
                    }
                    pRef = source.IndexOf('¤', pSep + 1);
                    if (pRef == -1)
                    {
                        return "";
                    }
                }

            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Rebuilds Param1 to Param3 from the working fields, with keys in ascending order so
        /// getArgument can stop early. Zero and empty values are left out, which metArgument reads
        /// back as the same defaults. Param4 and Param5 are not touched.
        /// </summary>
        public void faitArgument()
        {
            Param1 = "";
            if (condDate != "") Param1 = addArgument(Param1, 1, condDate);
            if (heure1 != 0) Param1 = addArgument(Param1, 2, heure1.ToString());
            if (heure2 != 0) Param1 = addArgument(Param1, 3, heure2.ToString());
            if (heure3 != 0) Param1 = addArgument(Param1, 4, heure3.ToString());
            if (days != 0) Param1 = addArgument(Param1, 5, days.ToString());
            if (J1 != 0) Param1 = addArgument(Param1, 6, J1.ToString());
            if (J2 != 0) Param1 = addArgument(Param1, 7, J2.ToString());
            if (J3 != 0) Param1 = addArgument(Param1, 8, J3.ToString());


            Param2 = "";
            if (id != 0) Param2 = addArgument(Param2, 1, id.ToString());
            if (user != 0) Param2 = addArgument(Param2, 2, user.ToString());
            if (currentIPTVConfig != "") Param2 = addArgument(Param2, 3, currentIPTVConfig);
            if (par1 != "") Param2 = addArgument(Param2, 4, par1);
            if (par2 != "") Param2 = addArgument(Param2, 5, par2);
            if (par3 != "") Param2 = addArgument(Param2, 6, par3);


            Param3 = "";
            // For sessionIDs [4, 7] this gives "4,7"; a null or empty list leaves Param3 as "".
            if (sessionIDs != null && sessionIDs.Count > 0)
            {
                for (int x = 0; x < sessionIDs.Count; x++)
                {
                    if (Param3 == "") Param3 = sessionIDs[x].ToString();
                    else Param3 += "," + sessionIDs[x].ToString();
                }
            }
        }

        /// <summary>
        /// Appends one "num,arg" entry, using '¤' as the separator only when source already has
        /// content: from "" adding key 1 "A" gives "1,A", then key 3 "12" gives "1,A¤3,12". An
        /// empty or null arg returns source unchanged.
        /// </summary>
        public string addArgument(string source, int num, string arg)
        {
            if (source == null) source = "";
            if (arg == null || arg == "") return source;
            if (source == "") return source + num.ToString() + "," + arg;
            return source + "¤" + num.ToString() + "," + arg;
        }


        /// <summary>
        /// Orders jobs by name with String.Compare; an argument that is not a ScheduledJobs makes
        /// the cast throw InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            ScheduledJobs j2 = (ScheduledJobs)obj;
            return String.Compare(name, j2.name);
        }

        /// <summary>
        /// Returns true only when every persisted setting matches; compteur, company_ID and the
        /// XmlIgnore working fields are not compared. Nullable dates count as equal when both are
        /// null.
        /// </summary>
        public bool compare(ScheduledJobs b)
        {
            try
            {
                if (level != b.level) return false;
                if (name != b.name) return false;
                if (type != b.type) return false;
                if (recurType != b.recurType) return false;
                if (recurInterval != b.recurInterval) return false;
                if (beginDate != b.beginDate) return false;
                if (endDate != b.endDate) return false;
                if (jobDate != b.jobDate) return false;
                if (lastExecuted != b.lastExecuted) return false;
                if (Param1 != b.Param1) return false;
                if (Param2 != b.Param2) return false;
                if (Param3 != b.Param3) return false;
                if (Param4 != b.Param4) return false;
                if (Param5 != b.Param5) return false;
                return true;
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Copies the same fields that compare checks, then calls metArgument so the clone's
        /// working fields come from the copied Param strings; edits on the source that faitArgument
        /// has not yet packed are therefore not carried over.
        /// </summary>
        public ScheduledJobs copy()
        {
            ScheduledJobs b = new ScheduledJobs();
            b.level = level;
            b.name = name;
            b.type = type;
            b.recurType = recurType;
            b.recurInterval = recurInterval;
            try
            {
                b.beginDate = beginDate;
            }
            catch { }
            try
            {
                b.endDate = endDate;
            }
            catch { }
            try
            {
                b.jobDate = jobDate;
            }
            catch { }
            try
            {
                b.lastExecuted = lastExecuted;
            }
            catch { }
            b.Param1 = Param1;
            b.Param2 = Param2;
            b.Param3 = Param3;
            b.Param4 = Param4;
            b.Param5 = Param5;
            b.metArgument();
            return b;
        }
    }
}
