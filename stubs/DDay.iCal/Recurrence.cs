// Stand-in for the DDay.iCal library: the occurrences of a calendar's events in a time window,
// expanding RRULE (FREQ DAILY/WEEKLY/MONTHLY/YEARLY with INTERVAL, COUNT, UNTIL, and BYDAY for WEEKLY),
// leaving out EXDATEs and the instances that a RECURRENCE-ID event replaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DDay.iCal
{
    internal static class Recurrence
    {
        private static readonly string[] days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };

        // The starts of the series, in order, up to 'until' (inclusive).
        private static IEnumerable<DateTime> starts(Event e, DateTime until)
        {
            if (e.RRule == null) { yield return e.Start; yield break; }
            string freq, s;
            e.RRule.TryGetValue("FREQ", out freq);
            int interval = 1, count = int.MaxValue;
            if (e.RRule.TryGetValue("INTERVAL", out s)) int.TryParse(s, out interval);
            if (interval < 1) interval = 1;
            if (e.RRule.TryGetValue("COUNT", out s)) int.TryParse(s, out count);
            DateTime last = until;
            if (e.RRule.TryGetValue("UNTIL", out s))
            {
                DateTime u = iCalendar.parseDate(s, null);
                if (s.Trim().Length == 8) u = u.AddDays(1).AddTicks(-1);
                if (u < last) last = u;
            }
            List<DayOfWeek> byDay = null;
            // BYDAY is applied only to WEEKLY rules, and the other BY parts are ignored, unlike
            // DDay.iCal, which applies them.
            if (freq == "WEEKLY" && e.RRule.TryGetValue("BYDAY", out s))
                byDay = s.Split(',').Select(d => Array.IndexOf(days, d.Trim().Substring(Math.Max(0, d.Trim().Length - 2))))
                         .Where(i => i >= 0).Select(i => (DayOfWeek)i).ToList();
            int n = 0;
            for (int k = 0; n < count; k++)
            {
                DateTime baseStart;
                switch (freq)
                {
                    case "DAILY": baseStart = e.Start.AddDays((double)k * interval); break;
                    case "WEEKLY": baseStart = e.Start.AddDays(7.0 * k * interval); break;
                    case "MONTHLY": baseStart = e.Start.AddMonths(k * interval); break;
                    case "YEARLY": baseStart = e.Start.AddYears(k * interval); break;
                    // Other frequencies, such as HOURLY, give just the first start here, whereas
                    // DDay.iCal expands them.
                    default: yield return e.Start; yield break;
                }
                if (baseStart > last) yield break;
                if (byDay != null && byDay.Count > 0)
                {
                    // the days of this week (weeks start on Monday), from the series start on
                    DateTime monday = baseStart.AddDays(-(((int)baseStart.DayOfWeek + 6) % 7));
                    foreach (DateTime d in Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).Where(d => byDay.Contains(d.DayOfWeek)))
                    {
                        if (d < e.Start) continue;
                        if (d > last || n >= count) yield break;
                        n++;
                        yield return d;
                    }
                }
                else
                {
                    n++;
                    yield return baseStart;
                }
            }
        }

        public static IEnumerable<Occurrence> Expand(List<Event> events, DateTime startTime, DateTime endTime)
        {
            // instances replaced by a RECURRENCE-ID event of the same UID
            var replaced = new HashSet<string>(events.Where(e => e.RecurrenceId != null && e.UID != null)
                                                     .Select(e => e.UID + "|" + e.RecurrenceId.Value.Ticks));
            foreach (Event e in events)
            {
                TimeSpan length = e.End - e.Start;
                foreach (DateTime s in starts(e, endTime))
                {
                    if (s >= endTime) break;
                    if (e.RRule != null && (e.ExDates.Contains(s) || (e.UID != null && replaced.Contains(e.UID + "|" + s.Ticks)))) continue;
                    DateTime end = s + length;
                    if (end > startTime || (length == TimeSpan.Zero && s >= startTime))
                        yield return new Occurrence(e, s, end);
                }
            }
        }
    }
}
