using System;
using System.Net;

namespace DorvoMex.Helper
{
    /// <summary>
    /// What CustomLogHandler notes of a request and its response.
    /// </summary>
    public class LogMetadata
    {
        /// <summary>
        /// ip is empty when the host gives no HTTP context. Both timestamps are local server time.
        /// </summary>
        public string ip { get; set; }
        public string RequestMethod { get; set; }
        public string RequestContentType { get; set; }
        public DateTime RequestTimestamp { get; set; }
        public string RequestUri { get; set; }
        public HttpStatusCode ResponseStatusCode { get; set; }
        public DateTime ResponseTimestamp { get; set; }
        public string ResponseContentType { get; set; }
    }
}
