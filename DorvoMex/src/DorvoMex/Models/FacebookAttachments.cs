using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Graph API list shape: the items sit under data.
    /// </summary>
    public class FacebookAttachments
    {
        public List<FacebookAttachmentsItem> data { get; set; }
    }
}
