// Stand-in for Ical.Net: expansion of one RRULE (RFC 5545 section 3.3.10) for the parts DorvoMex sets:
// FREQ DAILY/WEEKLY/MONTHLY/YEARLY, INTERVAL, COUNT, UNTIL, BYDAY (with offsets for MONTHLY/YEARLY),
// BYMONTHDAY, BYMONTH. Weeks start on Monday (WKST default). DTSTART is always the first occurrence.
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.DataTypes;

namespace Ical.Net
{
    internal static class Recurrence
    {
        public static List<DateTime> Expand(RecurrencePattern r, DateTime dtStart, DateTime rangeEnd)
        {
            var res = new List<DateTime> { dtStart };
            int interval = r.Interval < 1 ? 1 : r.Interval;
            bool hasCount = r.Count != int.MinValue;
            bool hasUntil = r.Until != DateTime.MinValue;
            // In this stub, any frequency below Daily yields DTSTART alone. Ical.Net also expands
            // hourly, minutely and secondly rules.
            if (r.Frequency < FrequencyType.Daily || (hasCount && r.Count <= 1)) return res;
            TimeSpan tod = dtStart.TimeOfDay;
            for (int i = 0; i < 100000; i++)
            {
                List<DateTime> days = candidates(r, dtStart, i * interval);
                if (days == null) break;
                foreach (DateTime d in days.OrderBy(x => x))
                {
                    DateTime s = d.Date + tod;
                    if (s <= dtStart) continue;
                    if (hasUntil && s > r.Until) return res;
                    if (s > rangeEnd) return res;
                    res.Add(s);
                    if (hasCount && res.Count >= r.Count) return res;
                }
            }
            return res;
        }

        /// <summary>The days of the step-th period after DTSTART's that the rule selects (null past year 9999).</summary>
        private static List<DateTime> candidates(RecurrencePattern r, DateTime dtStart, int step)
        {
            DateTime start = dtStart.Date;
            var days = new List<DateTime>();
            try
            {
                switch (r.Frequency)
                {
                    case FrequencyType.Daily:
                        days.Add(start.AddDays(step));
                        break;
                    case FrequencyType.Weekly:
                        {
                            DateTime monday = start.AddDays(-(((int)start.DayOfWeek + 6) % 7)).AddDays(7.0 * step);
                            for (int k = 0; k < 7; k++)
                            {
                                DateTime d = monday.AddDays(k);
                                if (r.ByDay.Count == 0 ? d.DayOfWeek == start.DayOfWeek : r.ByDay.Any(w => w.DayOfWeek == d.DayOfWeek))
                                    days.Add(d);
                            }
                            return filterMonth(r, days);
                        }
                    case FrequencyType.Monthly:
                        {
                            DateTime first = new DateTime(start.Year, start.Month, 1).AddMonths(step);
                            days.AddRange(inScope(r, dayList(first, first.AddMonths(1)), start.Day));
                            return filterMonth(r, days);
                        }
                    case FrequencyType.Yearly:
                        {
                            int year = start.Year + step;
                            if (year > 9999) return null;
                            if (r.ByMonth.Count > 0 || r.ByMonthDay.Count > 0 || r.ByDay.Count == 0)
                            {
                                IEnumerable<int> months = r.ByMonth.Count > 0 ? (IEnumerable<int>)r.ByMonth : new[] { start.Month };
                                foreach (int m in months.Distinct())
                                {
                                    if (m < 1 || m > 12) continue;
                                    DateTime first = new DateTime(year, m, 1);
                                    days.AddRange(inScope(r, dayList(first, first.AddMonths(1)), start.Day));
                                }
                            }
                            else
                            {
                                DateTime first = new DateTime(year, 1, 1);
                                days.AddRange(inScope(r, dayList(first, first.AddYears(1)), start.Day));
                            }
                            return days;
                        }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            return filterMonth(r, filterDays(r, days));
        }

        private static List<DateTime> dayList(DateTime from, DateTime to)
        {
            var l = new List<DateTime>();
            for (DateTime d = from; d < to; d = d.AddDays(1)) l.Add(d);
            return l;
        }

        /// <summary>Selects in one month (or year) by BYMONTHDAY and/or BYDAY (offsets counted inside it);
        /// with neither, DTSTART's day of the month (skipped where the month is shorter).</summary>
        private static IEnumerable<DateTime> inScope(RecurrencePattern r, List<DateTime> scope, int startDay)
        {
            IEnumerable<DateTime> sel = scope;
            if (r.ByMonthDay.Count > 0)
            {
                int last = scope[scope.Count - 1].Day;
                sel = sel.Where(d => r.ByMonthDay.Any(md => md > 0 ? d.Day == md : md < 0 && d.Day == last + 1 + md));
            }
            if (r.ByDay.Count > 0)
            {
                var chosen = new HashSet<DateTime>();
                foreach (WeekDay w in r.ByDay)
                {
                    List<DateTime> same = scope.Where(d => d.DayOfWeek == w.DayOfWeek).ToList();
                    if (w.Offset == 0) chosen.UnionWith(same);
                    else
                    {
                        int idx = w.Offset > 0 ? w.Offset - 1 : same.Count + w.Offset;
                        if (idx >= 0 && idx < same.Count) chosen.Add(same[idx]);
                    }
                }
                sel = sel.Where(chosen.Contains);
            }
            if (r.ByMonthDay.Count == 0 && r.ByDay.Count == 0)
                sel = sel.Where(d => d.Day == startDay);
            return sel.ToList();
        }

        private static List<DateTime> filterDays(RecurrencePattern r, List<DateTime> days)
        {
            if (r.ByMonthDay.Count > 0)
                days = days.Where(d => r.ByMonthDay.Any(md => md > 0 ? d.Day == md : md < 0 && d.Day == DateTime.DaysInMonth(d.Year, d.Month) + 1 + md)).ToList();
            if (r.ByDay.Count > 0)
                days = days.Where(d => r.ByDay.Any(w => w.DayOfWeek == d.DayOfWeek)).ToList();
            return days;
        }

        private static List<DateTime> filterMonth(RecurrencePattern r, List<DateTime> days)
        {
            return r.ByMonth.Count == 0 ? days : days.Where(d => r.ByMonth.Contains(d.Month)).ToList();
        }
    }
}
