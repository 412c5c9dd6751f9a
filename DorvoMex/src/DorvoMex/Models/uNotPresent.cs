using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class uNotPresent : IComparable
    {
        public string lastConnexion { get; set; }
        public DateTime lastDate { get; set; }
        public string userEmail { get; set; }
        public int userId { get; set; }
        public string userName { get; set; }

        /// <summary>
        /// Users not seen lately are listed from the longest absent (oldest last connection).
        /// </summary>
        public int CompareTo(object obj)
        {
            uNotPresent o = obj as uNotPresent;
            if (o == null) return 1;
            return lastDate.CompareTo(o.lastDate);
        }
    }
}
