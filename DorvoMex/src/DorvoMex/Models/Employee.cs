/*
 * Holds one employee record as a set of string properties plus a list of TVTField values. The
 * constructor sets every string to empty and creates an empty field list, so none of them start
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Xml.Serialization;

namespace DorvoMex.Models
{
    public class Employee
    {
        public String EmpId { get; set; }
        public List<TVTField> fields { get; set; }
        public String thumbnail { get; set; }
        public String databaseLastModified { get; set; }
        public String mdbId { get; set; }
        public String mdbLast { get; set; }
        public String logId { get; set; }

        public Employee()
        {
            EmpId = "";
            fields = new List<TVTField>();
            thumbnail = "";
            databaseLastModified = "";
            mdbId = "";
            mdbLast = "";
            logId = "";

        }
        /// <summary>
        /// Copies only EmpId from source; fields, thumbnail and the other properties of this
        /// instance stay as they were. A null source throws NullReferenceException.
        /// </summary>
        public void copyFrom(Employee source)
        {
            this.EmpId = source.EmpId;
        }
    }
}
