/*
 * Carries a command string and its integer type, two integer lists named ids and types, and a
 * mywait flag. All of them start empty, zero or false.
 */
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class everyWhereCommand
    {
        public List<int> ids { get; set; }
        public List<int> types { get; set; }
        public int typeCommande { get; set; }
        public string commande { get; set; }
        public bool mywait { get; set; }
        public everyWhereCommand()
        {
            ids = new List<int>();
            types = new List<int>();
            typeCommande = 0;
            commande = "";
            mywait = false;
        }

    }
}
