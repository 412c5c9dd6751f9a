using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVTComputer
    {
        public int Level;
        public string MAC = "";
        public string PCName = "";
        public string Param1 = "";
        public string Param2 = "";
        public string Param3 = "";
        public string Param4 = "";
        public string Param5 = "";
        public int company_ID;
        public int compteur;
        public int compteurEVW;
        /// <summary>
        /// dateCommande, dateFinGarantie and lastModified are not nullable and read as
        /// DateTime.MinValue until set.
        /// </summary>
        public DateTime dateCommande;
        public DateTime dateFinGarantie;
        public DateTime lastModified;
        public string machineCode = "";
        public string numeroCommande = "";
        public string numeroSerie = "";
        public string site = "";
        public int state;
        public int type;
    }
}
