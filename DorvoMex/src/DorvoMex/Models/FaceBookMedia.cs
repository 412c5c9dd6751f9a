using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Wraps the image of one attachment item.
    /// </summary>
    public class FaceBookMedia
    {
        public FaceBookImage image { get; set; }
    }
}
