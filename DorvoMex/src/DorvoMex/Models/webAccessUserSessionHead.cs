using System.Collections.Generic;
using QuaviZo.Helper;

namespace DorvoMex.Models
{
    /// <summary>
    /// The web-access user sessions of this application (email + guid -> everyWhere ids), kept
    /// for the life of the process. The core's singletonForTVT does not know DorvoMex's session
    /// type, so the list is held here and reached as singletonForTVT.wauhs.
    /// </summary>
    public class webAccessUserSessionHead
    {
        public List<webAccessUserSession> waus { get; set; } = new List<webAccessUserSession>();
    }

    public static class singletonForTVTWebAccess
    {
        private static readonly webAccessUserSessionHead wauhsOfProcess = new webAccessUserSessionHead();

        extension(singletonForTVT s)
        {
            public webAccessUserSessionHead wauhs
            {
                get { return wauhsOfProcess; }
            }
        }
    }
}
