using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class Produit1
    {
        public string Nom { get; set; }
        public int ProduitId { get; set; }
    }
}
