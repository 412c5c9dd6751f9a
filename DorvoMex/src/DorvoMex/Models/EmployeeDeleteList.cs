/*
 * Carries a named list of integer employee ids to delete, together with a type and a database id.
 * The constructor gives an empty id list and empty or zero defaults.
 */
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class EmployeeDeleteList
    { 
        public string name { get; set; }
        public int type { get; set; }
        public List<int> employeeIDs { get; set; }
        public int databaseId { get; set; }

        public EmployeeDeleteList()
        {
            employeeIDs = new List<int>();
            type = 0;
            name = "";
            databaseId = 0;
        }
    }
}
