using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Holds a single list, liste_commandes, which starts null because nothing here creates it.
    /// </summary>
    public class RetourLCommandes2
    {
        public List<Commande1> liste_commandes { get; set; }
    }
}
