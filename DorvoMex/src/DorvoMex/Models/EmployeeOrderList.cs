/*
 * Wraps a list of EmployeeOrder pairs with a name, a type and the serverCanUpdateOrder flag, which
 * starts false alongside an empty list.
 */
using System.Collections.Generic;
using System.Web;

namespace DorvoMex.Models
{
    public class EmployeeOrderList
    {
        public string name { get; set; }
        public int type { get; set; }
        public List<EmployeeOrder> employeeOrders { get; set; }
        public bool serverCanUpdateOrder { get; set; }
        public EmployeeOrderList()
        {
            employeeOrders = new List<EmployeeOrder>();
            type = 0;
            name = "";
            serverCanUpdateOrder = false;
        }
    }
}
