// Stand-in for the generated proxy of the everyWhere web service (namespace DorvoMex.nvService).
// The remote service cannot be had here: every call refuses with a WebException, which the
// callers catch and log. Only the members the controller uses, typed from those uses.
using System;
using System.Net;

namespace DorvoMex.nvService
{
    public class TVToolsResponse
    {
        public string res { get; set; }
        public string error { get; set; }
    }

    /// <summary>
    /// Same member names as BraraLinResponseByte1 in SessionController: a byte payload, error,
    /// eight string slots, eight int slots and two dates.
    /// </summary>
    public class TVToolsResponseByte1
    {
        public byte[] res { get; set; }
        public string error { get; set; }
        public string s1 { get; set; }
        public string s2 { get; set; }
        public string s3 { get; set; }
        public string s4 { get; set; }
        public string s5 { get; set; }
        public string s6 { get; set; }
        public string s7 { get; set; }
        public string s8 { get; set; }
        public int v1 { get; set; }
        public int v2 { get; set; }
        public int v3 { get; set; }
        public int v4 { get; set; }
        public int v5 { get; set; }
        public int v6 { get; set; }
        public int v7 { get; set; }
        public int v8 { get; set; }
        public DateTime d1 { get; set; }
        public DateTime d2 { get; set; }
    }

    public class TVToolsResponseSendCommandPPC
    {
        public string mess { get; set; }
        public int[] res { get; set; }
        public string[] resMess { get; set; }
        public string error { get; set; }
    }

    public class everyWhereMultiCommand
    {
        public string commande { get; set; }
        public int[] deviceIds { get; set; }
        public int type { get; set; }
    }

    /// <summary>
    /// Url and Credentials are only stored. Url is read solely to build the error message.
    /// </summary>
    public class TVToolsService1
    {
        public string Url { get; set; }
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Every call throws this WebException with status ConnectFailure. Callers therefore see
        /// what a refused connection gives, and the message shows Url, which may be null.
        /// </summary>
        private Exception refuse()
        {
            return new WebException("everyWhere service not available (stand-in): " + Url, WebExceptionStatus.ConnectFailure);
        }

        /// <summary>
        /// No method here returns a value or changes state. Each one throws before its arguments
        /// are read.
        /// </summary>
        public TVToolsResponse Ping1(string password, string company) { throw refuse(); }
        public int StartAdminSession(int companyID) { throw refuse(); }
        public void StopSession1(int numID) { throw refuse(); }
        public void breakCommandPPC2(int numID) { throw refuse(); }
        public TVToolsResponse genericMethod(int com, int val1, int val2, string s1, string s2) { throw refuse(); }
        public TVToolsResponseByte1 genericMethod1(int com, TVToolsResponseByte1 parm) { throw refuse(); }
        public TVToolsResponse getPlayerPCList2(int[] companyIds) { throw refuse(); }
        public void sendCommand1(int type, string commande, int numID) { throw refuse(); }
        public TVToolsResponse sendCommandDatabase(string commande) { throw refuse(); }
        public int sendCommandPPCDebut1(int[] ids, string commande, int numID) { throw refuse(); }
        public TVToolsResponseSendCommandPPC sendCommandPPCLoop1(int numID) { throw refuse(); }
        public void sendMultiCommand(everyWhereMultiCommand[] commands) { throw refuse(); }
    }
}
