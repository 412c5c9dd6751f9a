// Stand-in for Microsoft.Web.WebSockets (not served by any registry), written from its callers.
// WebSocketCollection: a set of connections a message can be sent to at once.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Web.WebSockets
{
    public class WebSocketCollection : ICollection<WebSocketHandler>
    {
        private readonly List<WebSocketHandler> handlers = new List<WebSocketHandler>();

        public int Count { get { lock (handlers) return handlers.Count; } }
        public bool IsReadOnly { get { return false; } }

        public void Add(WebSocketHandler item) { lock (handlers) handlers.Add(item); }
        public bool Remove(WebSocketHandler item) { lock (handlers) return handlers.Remove(item); }
        public bool Contains(WebSocketHandler item) { lock (handlers) return handlers.Contains(item); }
        public void Clear() { lock (handlers) handlers.Clear(); }
        public void CopyTo(WebSocketHandler[] array, int arrayIndex) { lock (handlers) handlers.CopyTo(array, arrayIndex); }

        /// <summary>Sends the message to every connection of the collection.</summary>
        public void Broadcast(string message)
        {
            foreach (WebSocketHandler handler in this)
            {
                handler.Send(message);
            }
        }

        public IEnumerator<WebSocketHandler> GetEnumerator()
        {
            lock (handlers) return new List<WebSocketHandler>(handlers).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
