// Stand-in for the DDay.iCal library: the calendar types the project reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DDay.iCal
{
    public interface IDateTime
    {
        DateTime Local { get; }
    }

    public interface IPeriod
    {
        IDateTime StartTime { get; }
        IDateTime EndTime { get; }
    }

    public interface IRecurringComponent
    {
        string Summary { get; }
        string Description { get; }
    }

    public interface IAttendee
    {
        string CommonName { get; }
    }

    public interface IOrganizer
    {
        string CommonName { get; }
    }

    internal class iCalDateTime : IDateTime
    {
        public iCalDateTime(DateTime local)
        {
            Local = local;
        }

        public DateTime Local { get; }
    }

    internal class Period : IPeriod
    {
        public Period(DateTime start, DateTime end)
        {
            StartTime = new iCalDateTime(start);
            EndTime = new iCalDateTime(end);
        }

        public IDateTime StartTime { get; }
        public IDateTime EndTime { get; }
    }

    internal class Person : IAttendee, IOrganizer
    {
        public string CommonName { get; set; } = "";
    }

    public class Event : IRecurringComponent
    {
        public string Summary { get; internal set; } = "";
        public string Description { get; internal set; }
        public string Location { get; internal set; }
        public string UID { get; internal set; }
        public IList<IAttendee> Attendees { get; } = new List<IAttendee>();
        public IOrganizer Organizer { get; internal set; }

        // read from the calendar text, used to expand the occurrences
        internal DateTime Start;
        internal DateTime End;
        internal bool HasStart;
        internal Dictionary<string, string> RRule;
        internal List<DateTime> ExDates = new List<DateTime>();
        internal DateTime? RecurrenceId;
    }

    public struct Occurrence
    {
        internal Occurrence(Event source, DateTime start, DateTime end)
        {
            Source = source;
            Period = new Period(start, end);
        }

        public IRecurringComponent Source { get; }
        public IPeriod Period { get; }
    }

    public interface IICalendarCollection
    {
        IList<Occurrence> GetOccurrences(DateTime startTime, DateTime endTime);
    }

    internal class iCalendarCollection : List<List<Event>>, IICalendarCollection
    {
        public IList<Occurrence> GetOccurrences(DateTime startTime, DateTime endTime)
        {
            var res = new List<Occurrence>();
            foreach (List<Event> cal in this)
                res.AddRange(Recurrence.Expand(cal, startTime, endTime));
            return res.OrderBy(o => o.Period.StartTime.Local).ToList();
        }
    }
}
