using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>
    /// One configured page entry. Token, error and run state sit beside the instagram and yammer
    /// flags and the yammer fields.
    /// </summary>
    public class FacebookElt
    {
        public bool doNotUse { get; set; }
        public string error { get; set; }
        public int errorCode { get; set; }
        public bool instagram { get; set; }
        public DateTime lastDone { get; set; }
        public string pageId { get; set; }
        public string pageTitle { get; set; }
        public string token { get; set; }
        public DateTime tokenDate { get; set; }
        public string userEMail { get; set; }
        public bool yammer { get; set; }
        public string yammerCommunity { get; set; }
        public int maxItems { get; set; }
        public string yammerClientId { get; set; }
    }
}
