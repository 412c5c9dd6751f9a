using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class ResultatJJ3
    {
        public DorvoMex.ClientFinal1 client { get; set; }
        public Commande1 commande { get; set; }
        public Licence1 licence { get; set; }
        public string message { get; set; }
        public string statut { get; set; }
    }
}
