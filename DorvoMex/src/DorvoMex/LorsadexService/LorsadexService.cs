// Stand-in for the generated proxy of the production web service (namespace
// DorvoMex.LorsadexService). The remote service cannot be had here: every call refuses with a
// WebException, which the callers catch and log. Only the members the controller uses.
using System;
using System.Net;

namespace DorvoMex.LorsadexService
{
    public class TVToolsResponseByte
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

    /// <summary>The BraraLin spelling of TVToolsResponseByte.</summary>
    public class BraraLinResponseByte : TVToolsResponseByte
    {
    }

    public enum TVTcommandes_enum
    {
        TVTC_getFacebookFromProd6 = 1
    }

    public class TVToolsService1
    {
        public string Url { get; set; }
        public ICredentials Credentials { get; set; }

        public TVToolsResponseByte generic(int idMachine, int commande, TVToolsResponseByte tvtr)
        {
            throw new WebException("production service not available (stand-in): " + Url, WebExceptionStatus.ConnectFailure);
        }
    }
}
