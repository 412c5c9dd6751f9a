/*
 * Wraps a single name string, which is empty by default.
 */
using System.Web;

namespace DorvoMex.Models
{
    public class stringExchange
    {
        public string name { get; set; }
        public stringExchange()
        {
            name = "";
        }
    }
}
