using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// licence2 has no initialiser here and stays null until set, and the three DateTime fields
    /// default to DateTime.MinValue.
    /// </summary>
    public class norvanixExportDatasC3
    {
        public string licence { get; set; }
        public string licence2 { get; set; }
        public string numeroCommande { get; set; }
        public string refInterne { get; set; }
        public string refQuarolio { get; set; }
        public int storeId { get; set; }
        public int Qte { get; set; }
        public DateTime dateAchat { get; set; }
        public DateTime dateRelance { get; set; }
        public DateTime dateExpiration { get; set; }
        public string store { get; set; }
    }
}
