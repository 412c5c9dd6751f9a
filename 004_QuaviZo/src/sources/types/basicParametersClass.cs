using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Packs numbered arguments into one string and reads them back: argument n is written as
    /// "[n]=" followed by its length and ":" then the text, so an argument may itself hold a
    /// comma-separated list (faitArgument of an element); sub-arguments are the items of such a list.
    /// </summary>
    public class basicParametersClass
    {
        public static string addArgument(string param, int num, string value)
        {
            if (param == null) param = "";
            if (value == null) value = "";
            return param + "[" + num.ToString() + "]=" + value.Length.ToString() + ":" + value;
        }

        private static Dictionary<int, string> parse(string param)
        {
            Dictionary<int, string> res = new Dictionary<int, string>();
            int i = 0;
            while (param != null && i < param.Length && param[i] == '[')
            {
                int e = param.IndexOf("]=", i);
                int c = e < 0 ? -1 : param.IndexOf(':', e);
                if (e < 0 || c < 0) break;
                int num, len;
                if (!int.TryParse(param.Substring(i + 1, e - i - 1), out num) || !int.TryParse(param.Substring(e + 2, c - e - 2), out len) || c + 1 + len > param.Length) break;
                res[num] = param.Substring(c + 1, len);
                i = c + 1 + len;
            }
            return res;
        }

        public static string getArgument(string param, int num)
        {
            string v;
            return parse(param).TryGetValue(num, out v) ? v : "";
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
