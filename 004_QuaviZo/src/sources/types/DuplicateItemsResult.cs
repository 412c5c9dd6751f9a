using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public class DuplicateItemsResult
    {
        public int GroupsWithDuplicates;
        public int TotalDuplicateRecords;
    }
}
