using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// A flat record of ids and names in which dt stays a string and is never parsed as a date
    /// here.
    /// </summary>
    public class databaseValidationAng
    {
        public int databaseId { get; set; }
        public int databaseLevelId { get; set; }
        public string databaseName { get; set; }
        public string databaseNameForAngular { get; set; }
        public string dt { get; set; }
        public int id { get; set; }
        public int recordId { get; set; }
        public int type { get; set; }
        public string contributorName { get; set; }
    }
}
