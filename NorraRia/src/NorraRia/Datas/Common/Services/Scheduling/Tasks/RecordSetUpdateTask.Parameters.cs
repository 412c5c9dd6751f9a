/*
 * Marks RecordSetUpdateTask as a schedulable task and holds its update settings, which default to
 * no forced update, no id list and batches of ten.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json;
using NorraRia.Datas.Common.Services;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Datas.Databases.Recordset.Interfaces;
using NorraRia.Models;
using NorraRia.Models.Recordset;

namespace NorraRia.Datas.Common.Services.Scheduling.Tasks
{
    public partial class RecordSetUpdateTask : ISchedulableTask
    {
    }

    internal partial class TaskUpdateParameters
    {
        public bool ForceUpdate { get; set; } = false;
        public List<int>? SpecificRecordSetIds { get; set; }
        /// <summary>
        /// No bound is enforced here, so zero or negative values are kept as given.
        /// </summary>
        public int BatchSize { get; set; } = 10;
    }
}
