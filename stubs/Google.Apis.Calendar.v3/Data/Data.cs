// Stand-in for the Google Calendar v3 client: the data classes, with the fields the project uses.
using System;
using System.Collections.Generic;

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public virtual IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public virtual string Id { get; set; }
        public virtual string Summary { get; set; }
    }

    public class Events
    {
        public virtual IList<Event> Items { get; set; }
    }

    public class EventDateTime
    {
        public virtual DateTime? DateTime { get; set; }
        public virtual string Date { get; set; }
        public virtual string TimeZone { get; set; }
    }

    public class Event
    {
        public virtual string Id { get; set; }
        public virtual string Summary { get; set; }
        public virtual string Description { get; set; }
        public virtual string Location { get; set; }
        public virtual string ColorId { get; set; }
        public virtual string Status { get; set; }
        public virtual IList<string> Recurrence { get; set; }
        public virtual string RecurringEventId { get; set; }
        public virtual CreatorData Creator { get; set; }
        public virtual IList<EventAttendee> Attendees { get; set; }
        public virtual IList<EventAttachment> Attachments { get; set; }
        public virtual EventDateTime Start { get; set; }
        public virtual EventDateTime End { get; set; }
        public virtual DateTime? Updated { get; set; }

        public class CreatorData
        {
            public virtual string DisplayName { get; set; }
            public virtual string Email { get; set; }
        }
    }

    public class EventAttendee
    {
        public virtual string DisplayName { get; set; }
        public virtual string Email { get; set; }
    }

    public class EventAttachment
    {
        public virtual string FileId { get; set; }
        public virtual string Title { get; set; }
        public virtual string MimeType { get; set; }
    }

    public class Channel
    {
        public virtual string Id { get; set; }
        public virtual string Type { get; set; }
        public virtual string Address { get; set; }
        public virtual IDictionary<string, string> Params__ { get; set; }
    }
}
