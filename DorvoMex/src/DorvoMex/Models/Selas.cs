using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Pairs laboName with selasName as two strings that are null until assigned.
    /// </summary>
    public class Selas
    {
        public string laboName { get; set; }
        public string selasName { get; set; }
    }
}
