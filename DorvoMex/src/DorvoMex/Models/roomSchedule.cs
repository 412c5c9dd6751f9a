using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Plain data holder with no behaviour. appointments and r start null and the dates start at
    /// DateTime.MinValue, so readers must check them before use.
    /// </summary>
    public class roomSchedule
    {
        public string appDescription { get; set; }
        public int appDuration { get; set; }
        public int appStartDateD { get; set; }
        public int appStartDateH { get; set; }
        public int appStartDateM { get; set; }
        public int appStartDateMM { get; set; }
        public int appStartDateY { get; set; }
        public string appText { get; set; }
        public string cb_logo { get; set; }
        public DateTime desiredDate { get; set; }
        public DateTime endDate { get; set; }
        public string imageURL { get; set; }
        public Product r { get; set; }
        public DateTime startDate { get; set; }
        public string parameter { get; set; }
        public List<Appointment> appointments { get; set; }
    }
}
