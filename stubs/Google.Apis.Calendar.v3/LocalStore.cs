// Stand-in for the Google Calendar v3 client: the local folder that holds the calendars.
// Folder: $TVT_CALENDAR_DIR/google (TVT_CALENDAR_DIR defaults to <temp>/tvt-calendars).
// Each calendar is a sub-folder named by its id, holding calendar.json (its list entry; the summary
// defaults to the id) and one <eventId>.json per event.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    internal static class LocalStore
    {
        public static string Root
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("TVT_CALENDAR_DIR");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "tvt-calendars");
                d = Path.Combine(d, "google");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        public static string CalendarDir(string calendarId, bool create)
        {
            if (string.IsNullOrEmpty(calendarId)) throw new GoogleApiException("calendar", "calendarId is required");
            string d = Path.Combine(Root, Safe(calendarId));
            if (create) Directory.CreateDirectory(d);
            else if (!Directory.Exists(d)) throw new GoogleApiException("calendar", "Not Found: calendar " + calendarId) { HttpStatusCode = System.Net.HttpStatusCode.NotFound };
            return d;
        }

        public static string Safe(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        public static T Read<T>(string file)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
        }

        public static void Write(string file, object o)
        {
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(o, Formatting.Indented));
            if (File.Exists(file)) File.Delete(file);
            File.Move(tmp, file);
        }
    }
}
