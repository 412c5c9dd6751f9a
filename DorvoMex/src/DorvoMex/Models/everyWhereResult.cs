/*
 * Collects results as a list of integer states and a list of strings, with an overall status.
 * Unlike the lists, status is a public field rather than a property.
 */
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class everyWhereResult
    {
        public List<int> states { get; set; }
        public List<string> res { get; set; }
        public string status;
        public everyWhereResult()
        {
            states = new List<int>();
            res = new List<string>();
            status = "";
        }
    }
}
