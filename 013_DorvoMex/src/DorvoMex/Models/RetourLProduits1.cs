using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class RetourLProduits1
    {
        public List<Produit1> liste_produits { get; set; }
        public string statut { get; set; }
    }
}
