// Stand-in for the Google Calendar v3 client: the service and its resources, reading and writing the
// local calendar folder (LocalStore.cs) instead of calling a Google server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            Events = new EventsResource();
            CalendarList = new CalendarListResource();
        }

        public override string Name => "calendar";
        public override string BaseUri => "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        public override string BatchUri => "https://www.googleapis.com/batch/calendar/v3";
        public override string BatchPath => "batch/calendar/v3";
        public override IList<string> Features => new string[0];

        public class Scope
        {
            public static string Calendar = "https://www.googleapis.com/auth/calendar";
        }

        public virtual EventsResource Events { get; }
        public virtual CalendarListResource CalendarList { get; }
    }

    public class CalendarListResource
    {
        public virtual ListRequest List()
        {
            return new ListRequest();
        }

        public class ListRequest
        {
            public CalendarList Execute()
            {
                var l = new CalendarList { Items = new List<CalendarListEntry>() };
                foreach (string d in Directory.GetDirectories(LocalStore.Root).OrderBy(x => x, StringComparer.Ordinal))
                {
                    string f = Path.Combine(d, "calendar.json");
                    CalendarListEntry e = File.Exists(f) ? LocalStore.Read<CalendarListEntry>(f) : null;
                    if (e == null) e = new CalendarListEntry();
                    if (string.IsNullOrEmpty(e.Id)) e.Id = Path.GetFileName(d);
                    if (string.IsNullOrEmpty(e.Summary)) e.Summary = e.Id;
                    l.Items.Add(e);
                }
                return l;
            }
        }
    }

    public class EventsResource
    {
        private static string eventFile(string calendarId, string eventId, bool create)
        {
            if (string.IsNullOrEmpty(eventId)) throw new GoogleApiException("calendar", "eventId is required");
            return Path.Combine(LocalStore.CalendarDir(calendarId, create), LocalStore.Safe(eventId) + ".json");
        }

        private static Event read(string calendarId, string eventId)
        {
            string f = eventFile(calendarId, eventId, false);
            if (!File.Exists(f)) throw new GoogleApiException("calendar", "Not Found: event " + eventId) { HttpStatusCode = System.Net.HttpStatusCode.NotFound };
            return LocalStore.Read<Event>(f);
        }

        public virtual ListRequest List(string calendarId)
        {
            return new ListRequest(calendarId);
        }

        public virtual GetRequest Get(string calendarId, string eventId)
        {
            return new GetRequest(calendarId, eventId);
        }

        public virtual InsertRequest Insert(Event body, string calendarId)
        {
            return new InsertRequest(body, calendarId);
        }

        public virtual UpdateRequest Update(Event body, string calendarId, string eventId)
        {
            return new UpdateRequest(body, calendarId, eventId);
        }

        public virtual DeleteRequest Delete(string calendarId, string eventId)
        {
            return new DeleteRequest(calendarId, eventId);
        }

        public virtual WatchRequest Watch(Channel body, string calendarId)
        {
            return new WatchRequest(body, calendarId);
        }

        private static DateTime? start(Event e)
        {
            if (e.Start == null) return null;
            if (e.Start.DateTime != null) return e.Start.DateTime;
            DateTime d;
            if (e.Start.Date != null && DateTime.TryParse(e.Start.Date, out d)) return d;
            return null;
        }

        private static DateTime? end(Event e)
        {
            if (e.End == null) return start(e);
            if (e.End.DateTime != null) return e.End.DateTime;
            DateTime d;
            if (e.End.Date != null && DateTime.TryParse(e.End.Date, out d)) return d;
            return start(e);
        }

        public class ListRequest
        {
            private readonly string calendarId;

            public ListRequest(string calendarId)
            {
                this.calendarId = calendarId;
            }

            public virtual DateTime? TimeMin { get; set; }
            public virtual DateTime? TimeMax { get; set; }
            public virtual bool? SingleEvents { get; set; }
            public virtual OrderByEnum? OrderBy { get; set; }
            public virtual int? MaxResults { get; set; }

            public enum OrderByEnum
            {
                StartTime
            }

            public Events Execute()
            {
                string d = LocalStore.CalendarDir(calendarId, false);
                // Cancelled events are listed too, unlike Google Calendar, which omits them unless
                // ShowDeleted is set.
                IEnumerable<Event> all = Directory.GetFiles(d, "*.json")
                    .Where(f => Path.GetFileName(f) != "calendar.json")
                    .Select(f => LocalStore.Read<Event>(f))
                    .Where(e => e != null);
                // the time window keeps the events that overlap [TimeMin, TimeMax)
                if (TimeMin != null) all = all.Where(e => end(e) == null || end(e) > TimeMin);
                if (TimeMax != null) all = all.Where(e => start(e) == null || start(e) < TimeMax);
                // SingleEvents and OrderBy are ignored: events are always sorted by start and
                // recurring ones are never expanded into instances, unlike Google Calendar when
                // SingleEvents is true.
                all = all.OrderBy(e => start(e));
                // Without MaxResults all events come back at once; Google Calendar returns at most
                // 250 a page by default.
                if (MaxResults != null && MaxResults > 0) all = all.Take(MaxResults.Value);
                return new Events { Items = all.ToList() };
            }
        }

        public class GetRequest
        {
            private readonly string calendarId, eventId;

            public GetRequest(string calendarId, string eventId)
            {
                this.calendarId = calendarId;
                this.eventId = eventId;
            }

            public Event Execute()
            {
                return read(calendarId, eventId);
            }
        }

        public class InsertRequest
        {
            private readonly Event body;
            private readonly string calendarId;

            public InsertRequest(Event body, string calendarId)
            {
                this.body = body;
                this.calendarId = calendarId;
            }

            public Event Execute()
            {
                if (body == null) throw new GoogleApiException("calendar", "event body is required");
                // Any Id in the body is replaced, unlike Google Calendar, which keeps a valid id
                // chosen by the client.
                body.Id = Guid.NewGuid().ToString("N");
                body.Updated = DateTime.Now;
                if (body.Status == null) body.Status = "confirmed";
                LocalStore.Write(eventFile(calendarId, body.Id, true), body);
                return body;
            }
        }

        public class UpdateRequest
        {
            private readonly Event body;
            private readonly string calendarId, eventId;

            public UpdateRequest(Event body, string calendarId, string eventId)
            {
                this.body = body;
                this.calendarId = calendarId;
                this.eventId = eventId;
            }

            public Event Execute()
            {
                read(calendarId, eventId);
                body.Id = eventId;
                body.Updated = DateTime.Now;
                LocalStore.Write(eventFile(calendarId, eventId, false), body);
                return body;
            }
        }

        public class DeleteRequest
        {
            private readonly string calendarId, eventId;

            public DeleteRequest(string calendarId, string eventId)
            {
                this.calendarId = calendarId;
                this.eventId = eventId;
            }

            public string Execute()
            {
                read(calendarId, eventId);
                File.Delete(eventFile(calendarId, eventId, false));
                return "";
            }
        }

        // No push notifications can be sent from here: the channel is accepted and handed back.
        public class WatchRequest
        {
            private readonly Channel body;
            private readonly string calendarId;

            public WatchRequest(Channel body, string calendarId)
            {
                this.body = body;
                this.calendarId = calendarId;
            }

            public Channel Execute()
            {
                LocalStore.CalendarDir(calendarId, false);
                return body;
            }
        }
    }
}
