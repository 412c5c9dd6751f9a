using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace QuaviZo.sources
{
    /// <summary>
    /// Numbered arguments packed in one string as the data classes keep them (Room.addArgument):
    /// "1,value¤2,value", in ascending order, an empty value left out. An argument may itself be a
    /// comma-separated list (faitArgument of an element); its items are the sub-arguments.
    /// </summary>
    public partial class basicParametersClass
    {
        public static string addArgument(string source, int num, string arg)
        {
            if (source == null) source = "";
            if (arg == null || arg == "") return source;
            if (source == "") return num.ToString() + "," + arg;
            return source + "¤" + num.ToString() + "," + arg;
        }

        public static string getArgument(string source, int num)
        {
            if (source == null || source == "") return "";
            foreach (string part in source.Split('¤'))
            {
                int comma = part.IndexOf(',');
                int n;
                if (comma > 0 && int.TryParse(part.Substring(0, comma), out n) && n == num) return part.Substring(comma + 1);
            }
            return "";
        }

        // the fields of o named in names, packed as arguments 1, 2, ... in that order (a data class's one list of
        // which slot holds which member): an int 0, an empty string, false or an unset date is left out, a list of
        // rights is its "userID,right" pairs in one comma-separated argument
        public static string packFields(object o, string[] names)
        {
            string s = "";
            for (int i = 0; i < names.Length; i++)
            {
                object v = o.GetType().GetField(names[i]).GetValue(o);
                string arg = Convert.ToString(v, CultureInfo.InvariantCulture);
                if (v is int && (int)v == 0) arg = "";
                if (v is bool) arg = (bool)v ? "1" : "";
                if (v is DateTime) arg = (DateTime)v == default(DateTime) ? "" : ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                if (v is List<SElementRights>) arg = string.Join(",", ((List<SElementRights>)v).ConvertAll(r => r._userID + "," + r._right));
                s = addArgument(s, i + 1, arg);
            }
            return s;
        }

        // the fields of o named in names set back from arguments 1, 2, ... of source (packFields' reverse); a missing
        // argument gives the field's empty value
        public static void unpackFields(object o, string source, string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                FieldInfo f = o.GetType().GetField(names[i]);
                string arg = getArgument(source, i + 1);
                int n;
                int.TryParse(arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
                DateTime d;
                DateTime.TryParseExact(arg, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
                if (f.FieldType == typeof(string)) f.SetValue(o, arg);
                else if (f.FieldType == typeof(bool)) f.SetValue(o, arg == "1");
                else if (f.FieldType == typeof(DateTime)) f.SetValue(o, d);
                else if (f.FieldType == typeof(List<SElementRights>))
                {
                    List<SElementRights> l = new List<SElementRights>();
                    string[] items = arg.Split(',');
                    for (int j = 0; j + 1 < items.Length; j += 2)
                        l.Add(new SElementRights { _userID = int.Parse(items[j]), _right = int.Parse(items[j + 1]) });
                    f.SetValue(o, l);
                }
                else f.SetValue(o, n);
            }
        }

        // number of comma-separated items of an argument
        public static int getNumberOfArgument(string param)
        {
            if (param == null || param == "") return 0;
            return param.Split(',').Length;
        }

        // item num (from 0) of a comma-separated argument of nbArg items
        public static string getSubArgument(string param, int num, int nbArg)
        {
            string[] items = (param ?? "").Split(',');
            if (num < 0 || num >= items.Length || num >= nbArg) return "";
            return items[num];
        }
    }
}
