using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// What one cloud sends another: a list of media items (XML, then base64).
    /// </summary>
    public class serviceExchange
    {
        public List<MediaItems> items { get; set; }
    }
}
