using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// All four values are strings, empId included, and none is parsed here.
    /// </summary>
    public class ePLVScreenFastModel
    {
        public string mediaUrl { get; set; }
        public string previewDesign { get; set; }
        public string tvtdb { get; set; }
        public string empId { get; set; }
    }
}
