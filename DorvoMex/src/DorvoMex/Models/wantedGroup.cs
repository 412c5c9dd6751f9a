using System;
using System.Collections.Generic;

namespace DorvoMex.Models
{
    /// <summary>
    /// A group of the wanted weather (or train) towns: the file it is written to and its towns.
    /// Groups are listed in file name order.
    /// </summary>
    public class wantedGroup : IComparable
    {
        public string filename { get; set; }
        public List<wantedTown> townList { get; set; }

        public int CompareTo(object obj)
        {
            wantedGroup o = obj as wantedGroup;
            if (o == null) return 1;
            return string.Compare(filename, o.filename, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A town of a wanted group.
    /// </summary>
    public class wantedTown
    {
        public string name { get; set; }
    }
}
