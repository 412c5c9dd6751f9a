using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// Graph API list shape: the posts sit under data.
    /// </summary>
    public class FacebookRoot
    {
        public List<FacebookRootItems> data { get; set; }
    }
}
