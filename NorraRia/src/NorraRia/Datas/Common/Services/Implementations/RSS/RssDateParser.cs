using System.Globalization;
using System.Text.RegularExpressions;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Dates of RSS (RFC 822, with or without day name, named zones) and Atom (ISO 8601) feeds.
    /// </summary>
    public static class RssDateParser
    {
        private static readonly Dictionary<string, string> Zones = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["GMT"] = "+00:00", ["UT"] = "+00:00", ["UTC"] = "+00:00", ["Z"] = "+00:00",
            ["EST"] = "-05:00", ["EDT"] = "-04:00", ["CST"] = "-06:00", ["CDT"] = "-05:00",
            ["MST"] = "-07:00", ["MDT"] = "-06:00", ["PST"] = "-08:00", ["PDT"] = "-07:00",
            ["CET"] = "+01:00", ["CEST"] = "+02:00"
        };

        private static readonly string[] Formats =
        {
            "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm zzz", "d MMM yyyy HH:mm zzz",
            "ddd, d MMM yy HH:mm:ss zzz", "yyyy-MM-dd'T'HH:mm:ssK", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd", "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy"
        };

        public static DateTime? ParseDate(string? dateStr)
        {
            if (string.IsNullOrWhiteSpace(dateStr))
            {
                return null;
            }
            // Whitespace runs become single spaces so the anchored " " patterns below and the
            // formats match. For example, "Mon,  1 Jan" becomes "Mon, 1 Jan".
            var text = Regex.Replace(dateStr.Trim(), @"\s+", " ");
            // named zone (GMT, EST ...) and +0100 -> +01:00
            text = Regex.Replace(text, @" ([A-Za-z]{1,4})$", m => Zones.TryGetValue(m.Groups[1].Value, out var z) ? " " + z : m.Value);
            // This runs after the zone swap, so offsets already turned into +hh:mm are left alone.
            // "… 10:00 +0100" becomes "… 10:00 +01:00", the form zzz parses. A zone name missing
            // from Zones stays as text.
            text = Regex.Replace(text, @" ([+-]\d{2})(\d{2})$", " $1:$2");
            // AssumeUniversal reads zoneless layouts such as "yyyy-MM-dd" or "dd/MM/yyyy" as UTC.
            // Day comes before month in the slash forms.
            if (DateTimeOffset.TryParseExact(text, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal, out var exact))
            {
                return exact.UtcDateTime;
            }
            // The loose fallback is still invariant-culture and UTC-by-default. The result is
            // always a UTC DateTime or null.
            if (DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var loose))
            {
                return loose.UtcDateTime;
            }
            return null;
        }
    }
}
