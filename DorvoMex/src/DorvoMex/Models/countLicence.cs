/*
 * Holds a count for one licence line, with an int type, a types string and one parameter string.
 */
using System;
using System.Web;

namespace DorvoMex.Models
{
    public class countLicence : IComparable
    {
        public int type = 0;
        public string types = "";
        public string param1 = "";
        public int count = 0;
        /// <summary>
        /// Orders by types with String.Compare, so sorting is culture-aware and alphabetical. A
        /// null types sorts first, and an argument of another type throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            countLicence line = (countLicence)obj;
            return String.Compare(this.types, line.types);
        }
    }
}
