using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class reportCpHead
    {
        public List<reportCp> items { get; set; }

        public reportCpHead()
        {
            items = new List<reportCp>();
        }

        /// <summary>
        /// Adds a player's report row; a row for a player already in the report (same id) only
        /// brings its problems to that row.
        /// </summary>
        public void ajouteReportCp(reportCp r)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].level == r.level)
                {
                    if (!ReferenceEquals(items[i], r))
                    {
                        for (int j = 0; j < r.infos.Count; j++)
                        {
                            if (!items[i].infos.Contains(r.infos[j])) items[i].infos.Add(r.infos[j]);
                        }
                    }
                    return;
                }
            }
            items.Add(r);
        }
    }
}
