using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Image size and source as the Graph API gives them for attachment media.
    /// </summary>
    public class FaceBookImage
    {
        public int height { get; set; }
        public string src { get; set; }
        public int width { get; set; }
    }
}
