/*
 * Groups Employee records under a name and a type, with flags that travel alongside them. The
 * constructor starts with an empty list, every bool flag false and mustValidateNewRecord at zero.
 */
using System.Collections.Generic;
using System.Web;


namespace DorvoMex.Models
{
    public class EmployeeList
    {
        public string name { get; set; }
        public int type { get; set; }
        public List<Employee> employees { get; set; }
        /// <summary>
        /// Unlike the flags below it, this is an int rather than a bool, so it can carry values
        /// other than zero and one.
        /// </summary>
        public int mustValidateNewRecord { get; set; }
        public bool mustValidate { get; set; }
        public bool mustCheck { get; set; }
        public bool mustUpdateModel { get; set; }

        public bool ePLVMode { get; set; }
        public bool replaceMode { get; set; }

        public EmployeeList()
        {
            employees = new List<Employee>();
            name = "";
            type = 0;
            mustValidateNewRecord = 0;
            mustValidate = false;
            mustCheck = false;
            mustUpdateModel = false;
            ePLVMode = false;
            replaceMode = false;
        }
        
    }
}
