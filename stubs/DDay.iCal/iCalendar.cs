// Stand-in for the DDay.iCal library: loading calendars from a file or an address, and reading their
// VEVENTs (RFC 5545 text: folded lines, TEXT escapes, DATE/DATE-TIME values in UTC, floating or TZID time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace DDay.iCal
{
    public class iCalendar
    {
        public static IICalendarCollection LoadFromFile(string filepath)
        {
            try
            {
                return parse(File.ReadAllText(filepath));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static IICalendarCollection LoadFromUri(Uri uri, string username, string password)
        {
            try
            {
                if (uri.IsFile) return parse(File.ReadAllText(uri.LocalPath));
                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    if (!string.IsNullOrEmpty(username)) wc.Credentials = new NetworkCredential(username, password);
                    return parse(wc.DownloadString(uri));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static List<string> unfold(string text)
        {
            var lines = new List<string>();
            foreach (string raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if ((raw.StartsWith(" ") || raw.StartsWith("\t")) && lines.Count > 0)
                    lines[lines.Count - 1] += raw.Substring(1);
                else if (raw.Length > 0)
                    lines.Add(raw);
            }
            return lines;
        }

        // NAME;PARAM=V;PARAM2="V":VALUE
        private static void split(string line, out string name, out Dictionary<string, string> pars, out string value)
        {
            pars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            bool quoted = false;
            int colon = -1;
            for (; i < line.Length; i++)
            {
                if (line[i] == '"') quoted = !quoted;
                else if (line[i] == ':' && !quoted) { colon = i; break; }
            }
            string head = colon < 0 ? line : line.Substring(0, colon);
            value = colon < 0 ? "" : line.Substring(colon + 1);
            string[] parts = head.Split(';');
            name = parts[0].ToUpperInvariant();
            for (int k = 1; k < parts.Length; k++)
            {
                int eq = parts[k].IndexOf('=');
                if (eq > 0) pars[parts[k].Substring(0, eq)] = parts[k].Substring(eq + 1).Trim('"');
            }
        }

        private static string unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' || c == 'N' ? '\n' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        // A DATE or DATE-TIME value, given back in this machine's time.
        internal static DateTime parseDate(string value, Dictionary<string, string> pars)
        {
            value = value.Trim();
            if (value.Length == 8)
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            bool utc = value.EndsWith("Z");
            DateTime d = DateTime.ParseExact(value.TrimEnd('Z'), "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
            if (utc) return DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime();
            string tzid;
            if (pars != null && pars.TryGetValue("TZID", out tzid))
            {
                try
                {
                    // TZID is looked up as a time zone id of this machine, not in the file's
                    // VTIMEZONE as DDay.iCal does, and an unknown id leaves the time floating.
                    TimeZoneInfo tz = TimeZoneInfo.FindSystemTimeZoneById(tzid);
                    return TimeZoneInfo.ConvertTime(d, tz, TimeZoneInfo.Local);
                }
                catch (Exception) { }
            }
            return d;
        }

        private static Person person(string value, Dictionary<string, string> pars)
        {
            string cn;
            if (!pars.TryGetValue("CN", out cn))
            {
                cn = value;
                if (cn.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)) cn = cn.Substring(7);
            }
            return new Person { CommonName = cn };
        }

        internal static TimeSpan parseDuration(string v)
        {
            // [+-]P[nW][nD][T[nH][nM][nS]]
            v = v.Trim();
            int sign = 1;
            if (v.StartsWith("-")) { sign = -1; v = v.Substring(1); }
            v = v.TrimStart('+').TrimStart('P');
            TimeSpan t = TimeSpan.Zero;
            string num = "";
            foreach (char c in v)
            {
                if (char.IsDigit(c)) { num += c; continue; }
                int n = num == "" ? 0 : int.Parse(num);
                num = "";
                switch (c)
                {
                    case 'W': t += TimeSpan.FromDays(7 * n); break;
                    case 'D': t += TimeSpan.FromDays(n); break;
                    case 'H': t += TimeSpan.FromHours(n); break;
                    case 'M': t += TimeSpan.FromMinutes(n); break;
                    case 'S': t += TimeSpan.FromSeconds(n); break;
                }
            }
            return sign < 0 ? -t : t;
        }

        private static iCalendarCollection parse(string text)
        {
            var res = new iCalendarCollection();
            List<Event> cal = null;
            Event ev = null;
            TimeSpan? duration = null;
            bool hasEnd = false, allDay = false;
            int depth = 0; // components nested in a VEVENT (VALARM)
            foreach (string line in unfold(text))
            {
                string name, value;
                Dictionary<string, string> pars;
                split(line, out name, out pars, out value);
                string v = value.Trim().ToUpperInvariant();
                if (name == "BEGIN" && v == "VCALENDAR") { cal = new List<Event>(); res.Add(cal); continue; }
                if (name == "BEGIN" && v == "VEVENT" && cal != null) { ev = new Event(); duration = null; hasEnd = false; allDay = false; depth = 0; continue; }
                if (ev == null) continue;
                if (name == "BEGIN") { depth++; continue; }
                if (name == "END" && depth > 0) { depth--; continue; }
                if (depth > 0) continue;
                if (name == "END" && v == "VEVENT")
                {
                    if (ev.HasStart)
                    {
                        if (!hasEnd) ev.End = duration != null ? ev.Start + duration.Value : (allDay ? ev.Start.AddDays(1) : ev.Start);
                        cal.Add(ev);
                    }
                    ev = null;
                    continue;
                }
                // RDATE is not read here, unlike DDay.iCal, so its extra dates give no
                // occurrences.
                switch (name)
                {
                    case "UID": ev.UID = value; break;
                    case "SUMMARY": ev.Summary = unescape(value); break;
                    case "DESCRIPTION": ev.Description = unescape(value); break;
                    case "LOCATION": ev.Location = unescape(value); break;
                    case "DTSTART": ev.Start = parseDate(value, pars); ev.HasStart = true; allDay = value.Trim().Length == 8; break;
                    case "DTEND": ev.End = parseDate(value, pars); hasEnd = true; break;
                    case "DURATION": duration = parseDuration(value); break;
                    case "ATTENDEE": ev.Attendees.Add(person(value, pars)); break;
                    case "ORGANIZER": ev.Organizer = person(value, pars); break;
                    case "RECURRENCE-ID": ev.RecurrenceId = parseDate(value, pars); break;
                    case "EXDATE":
                        foreach (string d in value.Split(',')) ev.ExDates.Add(parseDate(d, pars));
                        break;
                    case "RRULE":
                        // A later RRULE replaces an earlier one, where DDay.iCal keeps every rule
                        // of the event.
                        ev.RRule = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (string part in value.Split(';'))
                        {
                            int eq = part.IndexOf('=');
                            if (eq > 0) ev.RRule[part.Substring(0, eq)] = part.Substring(eq + 1).ToUpperInvariant();
                        }
                        break;
                }
            }
            return res;
        }
    }
}
