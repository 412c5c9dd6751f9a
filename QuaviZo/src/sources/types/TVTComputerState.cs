using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTComputerState
    {
        public int compteur;
        public int compteurC;
        public int compteurEVW;
        public int state;
        /// <summary>
        /// stateDate reads as DateTime.MinValue until assigned.
        /// </summary>
        public DateTime stateDate;
    }
}
