using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// One attachment entry; its image is reached through media.
    /// </summary>
    public class FacebookAttachmentsItem
    {
        public FaceBookMedia media { get; set; }
    }
}
