using System;
using System.Collections.Generic;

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
