using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// A reduced screen record that carries only the id of ePLVScreen.
    /// </summary>
    public class ePLVScreen2
    {
        public int id { get; set; }
    }
}
