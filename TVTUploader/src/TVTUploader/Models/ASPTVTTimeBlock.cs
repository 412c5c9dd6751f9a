using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace TVTUploader.Models {
    public class ASPTVTTimeBlockElt {
        public int tid { get; set; }     // element id
        public string name { get; set; }   // element name
        public string Photo { get; set; }   // element file upload
        public ASPTVTTimeBlockElt() {
        }
    }
    public class ASPTVTTimeBlock
    { 
            public int id { get; set; }    // timeblock id   without sense 
            public string td { get; set; }    // time  debut
            public string tf { get; set; }    // time fin
            /// <summary>
            /// Has no initializer, so it stays null until assigned; check it before iterating.
            /// </summary>
            public List<ASPTVTTimeBlockElt> eltl { get; set; }
    }
    public class ASPTVTSchedule  // represents a planning for a day
    {
        public int id;
        /// <summary>
        /// Starts empty, unlike eltl, so blocks can be added at once.
        /// </summary>
        public  List<ASPTVTTimeBlock> tbl = new List<ASPTVTTimeBlock>();
    }
}
