/*
 * HTTP handler that accepts WebSocket upgrades, giving each one a new MyWebSocketHandler; other
 * requests are left untouched.
 */
using System.Web;
using Microsoft.Web.WebSockets;


namespace PeltaRex
{
    public class ws : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }
        public void ProcessRequest(HttpContext context)
        {
            if (context.IsWebSocketRequest)
            {
                context.AcceptWebSocketRequest(new MyWebSocketHandler());
            }
        }
    }
}
