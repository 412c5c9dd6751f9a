using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Holds a list of ePLVScreen2 that is not initialised and stays null until assigned.
    /// </summary>
    public class ePLVScreenHead2
    {
        public List<ePLVScreen2> screen { get; set; }
    }
}
