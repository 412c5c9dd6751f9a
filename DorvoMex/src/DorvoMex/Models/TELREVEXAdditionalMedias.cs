using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Declared in namespace QuaviZo.sources, so users need that namespace, not DorvoMex.Models.
    /// </summary>
    public class TELREVEXAdditionalMedias
    {
        public string dx { get; set; }
        public string mediaId { get; set; }
        public string mediaURL { get; set; }
    }
}
