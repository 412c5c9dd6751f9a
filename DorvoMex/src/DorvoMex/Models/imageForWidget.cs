/*
 * Returns one image as base64 text with its type, id and database name, plus an error string that
 * starts empty like the other text.
 */
using System.Web;

namespace DorvoMex.Models
{
    public class imageForWidget
    {
        public string base64 { get; set; }
        public int type { get; set; }
        public int id { get; set; }
        public string databaseName { get; set; }
        public string error { get; set; }
        public imageForWidget()
        {
            base64 = "";
            type = 0;
            id = 0;
            databaseName = "";
            error = "";
        }
    }
}
