// Stand-in for the Exchange Web Services managed API: streaming notifications. No server pushes events
// here, so a connection is never open and no event arrives.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public class StreamingSubscription
    {
        internal StreamingSubscription()
        {
        }

        public void Unsubscribe()
        {
        }
    }

    public class StreamingSubscriptionConnection
    {
        internal StreamingSubscriptionConnection()
        {
        }

        /// <summary>
        /// Always false in this stub; in EWS it turns true once the connection has been opened.
        /// </summary>
        public bool IsOpen => false;

        public void Close()
        {
        }
    }

    public class NotificationEvent
    {
        internal NotificationEvent()
        {
        }

        public EventType EventType { get; internal set; }
    }

    public class ItemEvent : NotificationEvent
    {
        public ItemId ItemId { get; internal set; }
    }

    public class FolderEvent : NotificationEvent
    {
        public FolderId FolderId { get; internal set; }
    }

    public class NotificationEventArgs : EventArgs
    {
        internal NotificationEventArgs()
        {
        }

        public StreamingSubscription Subscription { get; internal set; }
        public IEnumerable<NotificationEvent> Events { get; internal set; } = new NotificationEvent[0];
    }

    public class SubscriptionErrorEventArgs : EventArgs
    {
        internal SubscriptionErrorEventArgs()
        {
        }

        public StreamingSubscription Subscription { get; internal set; }
        public Exception Exception { get; internal set; }
    }
}
