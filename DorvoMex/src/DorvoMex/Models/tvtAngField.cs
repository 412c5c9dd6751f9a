/*
 * Describes one field's column settings: its name and type, visibility and edit flags, and column
 * title and widths. It also holds a default value, list and table references, a template number
 * and a mandatory flag.
 */
using System.Web;

namespace DorvoMex.Models
{
    public class TvtAngField
    {
        public string name { get; set; }
        public string type { get; set; }
        public bool notVisibleTVT { get; set; }
        public bool notVisibleWEB { get; set; }
        public bool notEditWEB { get; set; }
        public bool hideColumnWEB { get; set; }
        public bool heritage { get; set; }
        public string columnTitle { get; set; }
        public int columnWidth { get; set; }
        public int columnMinWidth { get; set; }
        public string defaultValue { get; set; }
        public int numList { get; set; }
        public string tableName { get; set; }
        public string tableField { get; set; }
        public int tO_templateNum { get; set; }
        public bool mandatory { get; set; }

        /// <summary>
        /// notVisibleTVT and columnMinWidth are not set here, so they keep the language defaults of
        /// false and 0.
        /// </summary>
        public TvtAngField()
        {
            name = "";
            type = "";
            notVisibleWEB = false;
            notEditWEB = false;
            hideColumnWEB = false;
            heritage = false;
            columnTitle = "";
            columnWidth = 0;
            defaultValue = "";
            numList = 0;
            tableName = "";
            tableField = "";
            tO_templateNum = 0;
            mandatory = false;
        }
    }
}
