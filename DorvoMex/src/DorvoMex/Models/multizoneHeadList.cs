/*
 * Lists multizone items under a root string, together with a maxId. Each item carries an id, name,
 * type and hasFiles flag. Items compare by name, so sorting mzItems orders them alphabetically.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class multizoneItem : IComparable
    {
        public int id { get; set; }
        public string name { get; set; }
        public int type { get; set; }
        public bool hasFiles { get; set; }

        /// <summary>
        /// This explicit non-generic IComparable is what List.Sort's default comparer reaches.
        /// Passing something other than a multizoneItem throws InvalidCastException, and a null
        /// name sorts before any other.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            multizoneItem line = (multizoneItem)obj;
            return String.Compare(this.name, line.name);
        }


        public multizoneItem()
        {
            id = 0;
            name = "";
            type = 0;
            hasFiles = false;
        }
    };
    public class multizoneHeadList
    {
        public List<multizoneItem> mzItems { get; set; }
        public string root { get; set; }
        public int maxId { get; set; }

        public multizoneHeadList()
        {
            mzItems = new List<multizoneItem>();
            root = "";
            maxId = 0;
        }
    }
}
