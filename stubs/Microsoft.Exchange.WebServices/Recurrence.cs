// Stand-in for the Exchange Web Services managed API: recurrence patterns of a series, and the days
// they fall on (used to expand a series into occurrences for a calendar view).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class Recurrence
    {
        private DateTime? endDate;
        private int? numberOfOccurrences;

        internal Recurrence(DateTime startDate)
        {
            StartDate = startDate;
        }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate
        {
            get { return endDate; }
            set { endDate = value; if (value != null) numberOfOccurrences = null; }
        }

        public int? NumberOfOccurrences
        {
            get { return numberOfOccurrences; }
            // Any value is kept here, while EWS rejects a count below 1 with an ArgumentException.
            set { numberOfOccurrences = value; if (value != null) endDate = null; }
        }

        public bool HasEnd => endDate != null || numberOfOccurrences != null;

        public void NeverEnds()
        {
            endDate = null;
            numberOfOccurrences = null;
        }

        // Whether the series falls on this day (its first day is StartDate's).
        internal abstract bool Matches(DateTime day);

        internal static int MonthsBetween(DateTime a, DateTime b)
        {
            return (b.Year - a.Year) * 12 + b.Month - a.Month;
        }

        internal static bool IsNthWeekday(DateTime day, DayOfTheWeek dow, DayOfTheWeekIndex index)
        {
            if ((int)day.DayOfWeek != (int)dow) return false;
            if (index == DayOfTheWeekIndex.Last) return day.AddDays(7).Month != day.Month;
            return (day.Day - 1) / 7 == (int)index;
        }

        public abstract class IntervalPattern : Recurrence
        {
            internal IntervalPattern(DateTime startDate, int interval) : base(startDate)
            {
                // An interval below 1 becomes 1 here, while EWS throws ArgumentOutOfRangeException
                // for it.
                Interval = interval < 1 ? 1 : interval;
            }

            public int Interval { get; set; }
        }

        public sealed class DailyPattern : IntervalPattern
        {
            public DailyPattern(DateTime startDate, int interval) : base(startDate, interval)
            {
            }

            internal override bool Matches(DateTime day)
            {
                return (int)(day.Date - StartDate.Date).TotalDays % Interval == 0;
            }
        }

        public sealed class WeeklyPattern : IntervalPattern
        {
            public WeeklyPattern(DateTime startDate, int interval, params DayOfTheWeek[] daysOfTheWeek) : base(startDate, interval)
            {
                if (daysOfTheWeek != null) DaysOfTheWeek.list.AddRange(daysOfTheWeek);
            }

            public DayOfTheWeekCollection DaysOfTheWeek { get; } = new DayOfTheWeekCollection();

            internal override bool Matches(DateTime day)
            {
                bool dayOk = DaysOfTheWeek.Count == 0 ? day.DayOfWeek == StartDate.DayOfWeek : DaysOfTheWeek.list.Any(d => (int)d == (int)day.DayOfWeek);
                DateTime w0 = StartDate.Date.AddDays(-(int)StartDate.DayOfWeek), w1 = day.Date.AddDays(-(int)day.DayOfWeek);
                return dayOk && ((int)(w1 - w0).TotalDays / 7) % Interval == 0;
            }
        }

        public sealed class MonthlyPattern : IntervalPattern
        {
            public MonthlyPattern(DateTime startDate, int interval, int dayOfMonth) : base(startDate, interval)
            {
                DayOfMonth = dayOfMonth;
            }

            public int DayOfMonth { get; set; }

            internal override bool Matches(DateTime day)
            {
                return day.Day == DayOfMonth && MonthsBetween(StartDate, day) % Interval == 0;
            }
        }

        public sealed class RelativeMonthlyPattern : IntervalPattern
        {
            public RelativeMonthlyPattern(DateTime startDate, int interval, DayOfTheWeek dayOfTheWeek, DayOfTheWeekIndex dayOfTheWeekIndex) : base(startDate, interval)
            {
                DayOfTheWeek = dayOfTheWeek;
                DayOfTheWeekIndex = dayOfTheWeekIndex;
            }

            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }

            internal override bool Matches(DateTime day)
            {
                return IsNthWeekday(day, DayOfTheWeek, DayOfTheWeekIndex) && MonthsBetween(StartDate, day) % Interval == 0;
            }
        }

        public sealed class YearlyPattern : Recurrence
        {
            public YearlyPattern(DateTime startDate, Month month, int dayOfMonth) : base(startDate)
            {
                Month = month;
                DayOfMonth = dayOfMonth;
            }

            public Month Month { get; set; }
            public int DayOfMonth { get; set; }

            internal override bool Matches(DateTime day)
            {
                return day.Month == (int)Month && day.Day == DayOfMonth;
            }
        }

        public sealed class RelativeYearlyPattern : Recurrence
        {
            public RelativeYearlyPattern(DateTime startDate, Month month, DayOfTheWeek dayOfTheWeek, DayOfTheWeekIndex dayOfTheWeekIndex) : base(startDate)
            {
                Month = month;
                DayOfTheWeek = dayOfTheWeek;
                DayOfTheWeekIndex = dayOfTheWeekIndex;
            }

            public Month Month { get; set; }
            public DayOfTheWeek DayOfTheWeek { get; set; }
            public DayOfTheWeekIndex DayOfTheWeekIndex { get; set; }

            internal override bool Matches(DateTime day)
            {
                return day.Month == (int)Month && IsNthWeekday(day, DayOfTheWeek, DayOfTheWeekIndex);
            }
        }
    }

    public class DayOfTheWeekCollection : IEnumerable<DayOfTheWeek>
    {
        internal List<DayOfTheWeek> list = new List<DayOfTheWeek>();

        public int Count => list.Count;

        public DayOfTheWeek this[int index] => list[index];

        public IEnumerator<DayOfTheWeek> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
    }
}
