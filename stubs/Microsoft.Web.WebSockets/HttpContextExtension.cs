// Stand-in for Microsoft.Web.WebSockets (not served by any registry), written from its callers.
// The HttpContext side of the upgrade. Mono's System.Web has neither HttpContext.IsWebSocketRequest
// nor an upgrade of its own, so both come from here: WebSocketHost marks the context of a request
// that asks for the upgrade, and AcceptWebSocketRequest names the handler that will run it.
using System;
using System.Web;

namespace Microsoft.Web.WebSockets
{
    internal class PendingUpgrade
    {
        internal const string Key = "Microsoft.Web.WebSockets.PendingUpgrade";
        internal bool IsUpgrade;
        internal WebSocketHandler Handler;
    }

    public static class HttpContextExtension
    {
        extension(HttpContext context)
        {
            public bool IsWebSocketRequest
            {
                get
                {
                    var pending = context.Items[PendingUpgrade.Key] as PendingUpgrade;
                    return pending != null && pending.IsUpgrade;
                }
            }
        }

        public static void AcceptWebSocketRequest(this HttpContext context, WebSocketHandler handler)
        {
            var pending = context.Items[PendingUpgrade.Key] as PendingUpgrade;
            if (pending == null || !pending.IsUpgrade)
            {
                throw new InvalidOperationException("Not a WebSocket request.");
            }
            pending.Handler = handler;
        }
    }
}
