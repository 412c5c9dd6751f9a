/*
 * Pairs an integer id with a tvtorder integer, both zero by default.
 */
using System.Web;

namespace DorvoMex.Models
{
    public class EmployeeOrder
    {
        public int id { get; set; }
        public int tvtorder { get; set; }
        public EmployeeOrder()
        {
            id = 0;
            tvtorder = 0;
        }
    }
}
