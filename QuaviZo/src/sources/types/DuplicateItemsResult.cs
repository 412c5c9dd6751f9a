using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class DuplicateItemsResult
    {
        /// <summary>
        /// Both counts start at zero until assigned.
        /// </summary>
        public int GroupsWithDuplicates;
        public int TotalDuplicateRecords;
    }
}
