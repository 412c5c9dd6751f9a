using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// The field is spelled yamerCommunity here but yammerCommunity in FacebookElt, so copying
    /// between them needs explicit mapping.
    /// </summary>
    public class FacebookParamsAng
    {
        public bool instagram { get; set; }
        public string pageAccessToken { get; set; }
        public string pageId { get; set; }
        public string pageTitle { get; set; }
        public string token { get; set; }
        public string userEMail { get; set; }
        public string yamerCommunity { get; set; }
        public bool yammer { get; set; }
        public string yammerClientId { get; set; }
    }
}
