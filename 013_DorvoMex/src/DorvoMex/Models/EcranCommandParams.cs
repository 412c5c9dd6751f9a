using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    public class EcranCommandParams
    {
        public string command { get; set; }
        public int hwnd { get; set; }
        public string nomDiffuseur { get; set; }
        public string nomGrille { get; set; }
        public string scheduleLevel { get; set; }
        public int typeCommande { get; set; }
    }
}
