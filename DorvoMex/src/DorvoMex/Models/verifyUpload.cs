/*
 * Describes a batch of uploads to check. verifyUpload holds a directory id, a type and the list of
 * items. Each verifyUploadItem carries a file name, a result code, an id, a canvaId, error text,
 * and a new name with a count. Every string starts empty and every number at zero.
 */
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class verifyUploadItem
    {
        public string filename { get; set; }
        public int res { get; set; }
        public int id { get; set; }
        public string canvaId { get; set; }
        public string error { get; set; }
        public string newName { get; set; }
        public int newNameCount { get; set; }
        public verifyUploadItem()
        {
            filename = "";
            res = 0;
            error = "";
            id = 0;
            newName = "";
            newNameCount = 0;
            canvaId = "";
        }
    }
    public class verifyUpload
    {
        public int dirID { get; set; }
        public int type { get; set; }
        public List<verifyUploadItem> items { get; set; }
        public verifyUpload()
        {
            dirID = 0;
            type = 0;
            items = new List<verifyUploadItem>();
        }
    }
}
