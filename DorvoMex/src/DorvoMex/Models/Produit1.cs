using System;
using System.Collections.Generic;
using DorvoMex.Models;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public class Produit1
    {
        public string Nom { get; set; }
        public int ProduitId { get; set; }
    }
}
