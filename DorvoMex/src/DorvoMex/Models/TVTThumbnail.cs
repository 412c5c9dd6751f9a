/*
 * Carries one thumbnail's base64 data and the identifiers that locate it, such as database name,
 * id, logId, ePLVId and extension, plus int and bool options. The constructor sets every string to
 * empty, every int to zero and every bool to false.
 */
using System.Web;

namespace DorvoMex.Models
{
    public class TVTThumbnail
    {
        public string databaseName { get; set; }
        public int id { get; set; }
        public string base64 { get; set; }
        public string logId { get; set; }
        public int dirType { get; set; }
        public int delete { get; set; }
        public bool highRes { get; set; }
        public string ePLVId { get; set; }
        public string ext { get; set; }
        public bool special { get; set; }

        public TVTThumbnail()
        {
            databaseName = "";
            id = 0;
            base64 = "";
            logId = "";
            dirType = 0;
            delete = 0;
            highRes = false;
            ePLVId = "";
            ext = "";
            special = false;
        }
    }
}
