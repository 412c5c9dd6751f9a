using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class EveryWhereTechnicien
    {
        /// <summary>
        /// The DateTime members are not nullable, so an unset date reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        public DateTime Created;
        public int CreatedId;
        public string CreatedName = "";
        public DateTime EndDate;
        public string Extra = "";
        public DateTime LastUpdated;
        public int LastUpdatedId;
        public string LastUpdatedName = "";
        public DateTime StartDate;
        public string TechnicienFullName = "";
        public int TechnicienId;
        public int compteur;
        public int userLevelId;
        public string userLevelName = "";
    }
}
