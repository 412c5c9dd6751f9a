using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Holds a list of ePLVScreen that is not initialised and stays null until assigned.
    /// </summary>
    public class ePLVScreenHead
    {
        public List<ePLVScreen> screen { get; set; }
    }
}
