using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTComputerProblem
    {
        public string Param1 = "";
        public string Param2 = "";
        public int compteur;
        public int compteurEVW;
        /// <summary>
        /// dt and stateDate read as DateTime.MinValue until assigned.
        /// </summary>
        public DateTime dt;
        public string infos = "";
        public string mails = "";
        public int state;
        public DateTime stateDate;
        public int type;
    }
}
