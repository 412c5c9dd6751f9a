// Stand-in for Ical.Net: CalendarSerializer.SerializeToString writes the calendar as iCalendar
// (RFC 5545) text: CRLF line ends, TEXT values escaped, lines folded at 75 octets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Ical.Net.Serialization
{
    public class CalendarSerializer
    {
        private static readonly Dictionary<DayOfWeek, string> dayNames = new Dictionary<DayOfWeek, string>
        {
            { DayOfWeek.Sunday, "SU" }, { DayOfWeek.Monday, "MO" }, { DayOfWeek.Tuesday, "TU" }, { DayOfWeek.Wednesday, "WE" },
            { DayOfWeek.Thursday, "TH" }, { DayOfWeek.Friday, "FR" }, { DayOfWeek.Saturday, "SA" }
        };

        public string SerializeToString(Calendar calendar)
        {
            var sb = new StringBuilder();
            line(sb, "BEGIN:VCALENDAR");
            line(sb, "PRODID:-//Ical.Net stand-in//EN");
            line(sb, "VERSION:2.0");
            foreach (CalendarEvent ev in calendar.Events)
            {
                line(sb, "BEGIN:VEVENT");
                if (ev.End != null) line(sb, "DTEND" + date(ev.End.Value));
                line(sb, "DTSTAMP" + date(DateTime.UtcNow));
                if (ev.Start != null) line(sb, "DTSTART" + date(ev.Start.Value));
                if (ev.RecurrenceRules != null)
                    foreach (RecurrencePattern r in ev.RecurrenceRules) line(sb, "RRULE:" + rule(r));
                // SEQUENCE is always written as 0 in this stub, whereas Ical.Net writes the
                // event's own Sequence value.
                line(sb, "SEQUENCE:0");
                if (ev.Summary != null) line(sb, "SUMMARY:" + text(ev.Summary));
                if (ev.Uid != null) line(sb, "UID:" + text(ev.Uid));
                line(sb, "END:VEVENT");
            }
            line(sb, "END:VCALENDAR");
            return sb.ToString();
        }

        private static string date(DateTime d)
        {
            return ":" + d.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture) + (d.Kind == DateTimeKind.Utc ? "Z" : "");
        }

        private static string rule(RecurrencePattern r)
        {
            var parts = new List<string> { "FREQ=" + r.Frequency.ToString().ToUpperInvariant() };
            if (r.Until != DateTime.MinValue) parts.Add("UNTIL=" + date(r.Until).Substring(1));
            if (r.Count != int.MinValue) parts.Add("COUNT=" + r.Count);
            if (r.Interval > 1) parts.Add("INTERVAL=" + r.Interval);
            if (r.ByDay.Count > 0) parts.Add("BYDAY=" + string.Join(",", r.ByDay.Select(w => (w.Offset != 0 ? w.Offset.ToString(CultureInfo.InvariantCulture) : "") + dayNames[w.DayOfWeek])));
            if (r.ByMonthDay.Count > 0) parts.Add("BYMONTHDAY=" + string.Join(",", r.ByMonthDay));
            if (r.ByMonth.Count > 0) parts.Add("BYMONTH=" + string.Join(",", r.ByMonth));
            return string.Join(";", parts);
        }

        private static string text(string s)
        {
            return s.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>Adds one content line, folded so that no physical line passes 75 octets (UTF-8).</summary>
        private static void line(StringBuilder sb, string content)
        {
            int octets = 0;
            int limit = 75;
            foreach (char c in content)
            {
                int n = Encoding.UTF8.GetByteCount(c.ToString());
                if (char.IsHighSurrogate(c)) n = 4;
                if (char.IsLowSurrogate(c)) n = 0;
                if (octets + n > limit && !char.IsLowSurrogate(c))
                {
                    sb.Append("\r\n ");
                    octets = 0;
                    limit = 74;
                }
                sb.Append(c);
                octets += n;
            }
            sb.Append("\r\n");
        }
    }
}
