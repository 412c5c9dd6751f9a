using System;
using System.Collections.Generic;
using QuaviZo.sources;
using DorvoMex.Models;

namespace QuaviZo.sources
{
    /// <summary>
    /// Carries a record id and a master database name as input values.
    /// </summary>
    public class masterDBtoScheduleParam
    {
        public int masterDBRecordId { get; set; }
        public string masterDbName { get; set; }
    }
}
