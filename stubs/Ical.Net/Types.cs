// Stand-in for Ical.Net (no usable build is served for net48). Only the members that DorvoMex calls,
// written from those calls: Calendar (Events, GetOccurrences), FrequencyType, CalendarEvent,
// CalDateTime, RecurrencePattern, WeekDay, Occurrence, Period and CalendarSerializer.
using System;
using System.Collections.Generic;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Ical.Net
{
    public enum FrequencyType
    {
        None,
        Secondly,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    public class Calendar
    {
        public List<CalendarEvent> Events { get; } = new List<CalendarEvent>();

        /// <summary>The occurrences of every event (its recurrence rules expanded) that overlap [startTime, endTime].</summary>
        public HashSet<Occurrence> GetOccurrences(DateTime startTime, DateTime endTime)
        {
            var res = new HashSet<Occurrence>();
            foreach (CalendarEvent ev in Events)
            {
                if (ev.Start == null) continue;
                DateTime start = ev.Start.Value;
                TimeSpan duration = ev.End != null ? ev.End.Value - start : TimeSpan.Zero;
                var starts = new SortedSet<DateTime>();
                if (ev.RecurrenceRules == null || ev.RecurrenceRules.Count == 0)
                    starts.Add(start);
                else
                    foreach (RecurrencePattern rule in ev.RecurrenceRules)
                        foreach (DateTime s in Recurrence.Expand(rule, start, endTime))
                            starts.Add(s);
                foreach (DateTime s in starts)
                {
                    DateTime e = s + duration;
                    if (s <= endTime && (e > startTime || s >= startTime))
                        res.Add(new Occurrence(ev, new Period(new CalDateTime(s), new CalDateTime(e))));
                }
            }
            return res;
        }
    }
}

namespace Ical.Net.CalendarComponents
{
    public class CalendarEvent
    {
        public CalDateTime Start { get; set; }
        public CalDateTime End { get; set; }
        public string Summary { get; set; }
        public string Uid { get; set; } = Guid.NewGuid().ToString();
        public IList<RecurrencePattern> RecurrenceRules { get; set; } = new List<RecurrencePattern>();
    }
}

namespace Ical.Net.DataTypes
{
    public class CalDateTime
    {
        public CalDateTime(DateTime value)
        {
            Value = value;
        }

        public DateTime Value { get; }

        /// <summary>The time on this machine's clock (a UTC time is converted; a floating or local one is kept).</summary>
        public DateTime AsSystemLocal
        {
            get { return Value.Kind == DateTimeKind.Utc ? Value.ToLocalTime() : DateTime.SpecifyKind(Value, DateTimeKind.Local); }
        }
    }

    public class Period
    {
        public Period(CalDateTime startTime, CalDateTime endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public CalDateTime StartTime { get; }
        public CalDateTime EndTime { get; }
    }

    public class Occurrence
    {
        public Occurrence(CalendarEvent source, Period period)
        {
            Source = source;
            Period = period;
        }

        public CalendarEvent Source { get; }
        public Period Period { get; }
    }

    /// <summary>A BYDAY entry: a weekday, with an offset (1 = first, -1 = last ...) or none (0).</summary>
    public class WeekDay
    {
        public WeekDay(DayOfWeek day)
        {
            DayOfWeek = day;
        }

        public WeekDay(DayOfWeek day, int offset)
        {
            DayOfWeek = day;
            Offset = offset;
        }

        public DayOfWeek DayOfWeek { get; set; }
        public int Offset { get; set; }
    }

    public class RecurrencePattern
    {
        public FrequencyType Frequency { get; set; }
        public int Interval { get; set; } = 1;
        /// <summary>Number of occurrences (DTSTART included); int.MinValue when not set.</summary>
        public int Count { get; set; } = int.MinValue;
        /// <summary>Last allowed start; DateTime.MinValue when not set.</summary>
        public DateTime Until { get; set; } = DateTime.MinValue;
        public List<WeekDay> ByDay { get; set; } = new List<WeekDay>();
        public List<int> ByMonthDay { get; set; } = new List<int>();
        public List<int> ByMonth { get; set; } = new List<int>();
    }
}
