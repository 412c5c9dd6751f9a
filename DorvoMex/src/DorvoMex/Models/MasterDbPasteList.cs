/*
 * Carries integer ids to paste, with a target name, an origin name and a position, all starting
 * empty or zero.
 */
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class MasterDbPasteList
    {
        public string name { get; set; }
        public List<int> ids { get; set; }
        public int pos { get; set; }
        public string originName { get; set; }
        public MasterDbPasteList()
        {
            ids = new List<int>();
            name = "";
            originName = "";
            pos = 0;
        }
    }
}
