using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Graph API errors arrive wrapped in an error object; this is that wrapper.
    /// </summary>
    public class FacebookErrorHead
    {
        public FacebookError error { get; set; }
    }
}
