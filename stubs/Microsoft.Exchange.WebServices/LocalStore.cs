// Stand-in for the Exchange Web Services managed API: the local store that replaces the Exchange server.
// Folder: $TVT_CALENDAR_DIR/ews (TVT_CALENDAR_DIR defaults to <temp>/tvt-calendars):
//   <mailbox>/Calendar/<item id>.json   the appointments of a mailbox's calendar (a series is one file,
//                                        with its changed and deleted occurrences)
//   <mailbox>/<folder>/...              other folders; public/... the public folders
//   <folder>/config/<name>.json         a user configuration's dictionary (a JSON object)
//   attachments/<item id>/<attachment id>  attachment contents
//   roomlists/<list address>            one room address a line
// The mailbox of a well-known folder is the one the FolderId names, else the impersonated user, else the
// user of the credentials. An occurrence's id is "<series id>_<start ticks>".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    internal static class LocalStore
    {
        private static readonly object sync = new object();

        public static string Root
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("TVT_CALENDAR_DIR");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "tvt-calendars");
                d = Path.Combine(d, "ews");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        private static string safe(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        private static Exception notFound(string what)
        {
            return new InvalidOperationException("The specified " + what + " could not be found in the store.");
        }

        public static string FolderPath(ExchangeService service, FolderId id)
        {
            if (id == null) id = WellKnownFolderName.Calendar;
            if (id.UniqueId != null)
            {
                // In this stub, a folder id is the folder's path under the store root, whereas
                // Exchange folder ids are opaque strings.
                string p = Path.Combine(Root, id.UniqueId.Replace('\\', '/'));
                if (!Directory.Exists(p) || id.UniqueId.Contains("..")) throw notFound("folder");
                return p;
            }
            string d;
            if (id.FolderName == WellKnownFolderName.PublicFoldersRoot) d = Path.Combine(Root, "public");
            else
            {
                string mailbox = id.Mailbox != null && !string.IsNullOrEmpty(id.Mailbox.Address) ? id.Mailbox.Address : service.DefaultMailbox;
                d = Path.Combine(Root, safe(mailbox.ToLowerInvariant()));
                if (id.FolderName == WellKnownFolderName.Calendar) d = Path.Combine(d, "Calendar");
            }
            Directory.CreateDirectory(d);
            return d;
        }

        private static string relative(string path)
        {
            return path.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar, '/').Replace('\\', '/');
        }

        public static T BindFolder<T>(ExchangeService service, FolderId id) where T : Folder, new()
        {
            string p = FolderPath(service, id);
            return new T { Service = service, Path = p, Id = new FolderId(relative(p)), DisplayName = Path.GetFileName(p) };
        }

        public static FindFoldersResults FindFolders(ExchangeService service, FolderId parent, FolderView view)
        {
            string p = FolderPath(service, parent);
            List<string> dirs = Directory.GetDirectories(p).Where(d => Path.GetFileName(d) != "config").OrderBy(d => d, StringComparer.Ordinal).ToList();
            int size = view.PageSize > 0 ? view.PageSize : dirs.Count;
            List<Folder> page = dirs.Skip(view.Offset).Take(size)
                .Select(d => new Folder { Service = service, Path = d, Id = new FolderId(relative(d)), DisplayName = Path.GetFileName(d) }).ToList();
            int? next = view.Offset + size < dirs.Count ? view.Offset + size : (int?)null;
            return new FindFoldersResults(page, next);
        }

        public static IEnumerable<string> Mailboxes()
        {
            return Directory.GetDirectories(Root).Select(Path.GetFileName).Where(n => n.Contains("@"));
        }

        public static IEnumerable<string> RoomListFiles()
        {
            string d = Path.Combine(Root, "roomlists");
            return Directory.Exists(d) ? Directory.GetFiles(d).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        public static IEnumerable<string> RoomListMembers(string address)
        {
            string f = Path.Combine(Root, "roomlists", safe(address ?? ""));
            if (!File.Exists(f)) throw notFound("room list " + address);
            return File.ReadAllLines(f).Select(l => l.Trim()).Where(l => l != "");
        }

        public static UserConfiguration BindUserConfiguration(ExchangeService service, string name, FolderId folder)
        {
            var c = new UserConfiguration();
            string f = Path.Combine(FolderPath(service, folder), "config", safe(name) + ".json");
            if (!File.Exists(f)) throw notFound("user configuration " + name);
            foreach (var kv in JObject.Parse(File.ReadAllText(f)))
            {
                JToken v = kv.Value;
                // This stub reads only integer, boolean, string-array and string values, whereas
                // EWS user configuration dictionaries can also hold dates and byte arrays.
                object o = v.Type == JTokenType.Integer ? (object)(int)v : v.Type == JTokenType.Boolean ? (object)(bool)v : v.Type == JTokenType.Array ? v.Select(x => (string)x).ToArray() : (object)(string)v;
                c.Dictionary.values[kv.Key] = o;
            }
            return c;
        }

        // ---- appointments ----

        private class AttendeeRec
        {
            public string Name, Address;
            public MeetingResponseType? ResponseType;
        }

        private class AttachmentRec
        {
            public string Id, Name, Path;
            public DateTime LastModifiedTime;
        }

        private class ExtRec
        {
            public Guid? SetId;
            public string Name;
            public MapiPropertyType Type;
            public JToken Value;
        }

        private class RecurrenceRec
        {
            public string Kind;
            public DateTime StartDate;
            public DateTime? EndDate;
            public int? Count;
            public int Interval;
            public List<DayOfTheWeek> Days;
            public int DayOfMonth;
            public Month Month;
            public DayOfTheWeek DayOfTheWeek;
            public DayOfTheWeekIndex Index;
        }

        private class Rec
        {
            public string Id, Subject, Location, BodyText, OrganizerName, OrganizerAddress;
            public BodyType BodyType;
            public Sensitivity Sensitivity;
            public DateTime Start, End, LastModifiedTime;
            public List<string> Categories = new List<string>();
            public List<AttendeeRec> Required = new List<AttendeeRec>(), Optional = new List<AttendeeRec>(), Resources = new List<AttendeeRec>();
            public List<AttachmentRec> Attachments = new List<AttachmentRec>();
            public List<ExtRec> Extended = new List<ExtRec>();
            public RecurrenceRec Recurrence;
            public Dictionary<long, Rec> Exceptions = new Dictionary<long, Rec>();
            public List<long> Deleted = new List<long>();
        }

        private static List<AttendeeRec> toRecs(AttendeeCollection c)
        {
            return c.list.Select(a => new AttendeeRec { Name = a.Name, Address = a.Address, ResponseType = a.ResponseType }).ToList();
        }

        private static AttendeeCollection fromRecs(List<AttendeeRec> l)
        {
            var c = new AttendeeCollection();
            foreach (AttendeeRec a in l ?? new List<AttendeeRec>()) c.Add(new Attendee(a.Address) { Name = a.Name, ResponseType = a.ResponseType });
            return c;
        }

        private static RecurrenceRec toRec(Recurrence r)
        {
            if (r == null) return null;
            var x = new RecurrenceRec { Kind = r.GetType().Name, StartDate = r.StartDate, EndDate = r.EndDate, Count = r.NumberOfOccurrences };
            var ip = r as Recurrence.IntervalPattern;
            if (ip != null) x.Interval = ip.Interval;
            var w = r as Recurrence.WeeklyPattern;
            if (w != null) x.Days = w.DaysOfTheWeek.list.ToList();
            var m = r as Recurrence.MonthlyPattern;
            if (m != null) x.DayOfMonth = m.DayOfMonth;
            var rm = r as Recurrence.RelativeMonthlyPattern;
            if (rm != null) { x.DayOfTheWeek = rm.DayOfTheWeek; x.Index = rm.DayOfTheWeekIndex; }
            var y = r as Recurrence.YearlyPattern;
            if (y != null) { x.Month = y.Month; x.DayOfMonth = y.DayOfMonth; }
            var ry = r as Recurrence.RelativeYearlyPattern;
            if (ry != null) { x.Month = ry.Month; x.DayOfTheWeek = ry.DayOfTheWeek; x.Index = ry.DayOfTheWeekIndex; }
            return x;
        }

        private static Recurrence fromRec(RecurrenceRec x)
        {
            if (x == null) return null;
            Recurrence r;
            switch (x.Kind)
            {
                case "DailyPattern": r = new Recurrence.DailyPattern(x.StartDate, x.Interval); break;
                case "WeeklyPattern": r = new Recurrence.WeeklyPattern(x.StartDate, x.Interval, (x.Days ?? new List<DayOfTheWeek>()).ToArray()); break;
                case "MonthlyPattern": r = new Recurrence.MonthlyPattern(x.StartDate, x.Interval, x.DayOfMonth); break;
                case "RelativeMonthlyPattern": r = new Recurrence.RelativeMonthlyPattern(x.StartDate, x.Interval, x.DayOfTheWeek, x.Index); break;
                case "YearlyPattern": r = new Recurrence.YearlyPattern(x.StartDate, x.Month, x.DayOfMonth); break;
                default: r = new Recurrence.RelativeYearlyPattern(x.StartDate, x.Month, x.DayOfTheWeek, x.Index); break;
            }
            if (x.EndDate != null) r.EndDate = x.EndDate;
            if (x.Count != null) r.NumberOfOccurrences = x.Count;
            return r;
        }

        private static Rec toRec(Appointment a, string id)
        {
            return new Rec
            {
                Id = id,
                Subject = a.Subject,
                Location = a.Location,
                BodyText = a.Body != null ? a.Body.Text : null,
                BodyType = a.Body != null ? a.Body.BodyType : BodyType.HTML,
                OrganizerName = a.Organizer != null ? a.Organizer.Name : null,
                OrganizerAddress = a.Organizer != null ? a.Organizer.Address : null,
                Sensitivity = a.Sensitivity,
                Start = a.Start,
                End = a.End,
                LastModifiedTime = DateTime.Now,
                Categories = a.Categories != null ? a.Categories.list.ToList() : new List<string>(),
                Required = toRecs(a.RequiredAttendees),
                Optional = toRecs(a.OptionalAttendees),
                Resources = toRecs(a.Resources),
                Extended = a.ExtendedProperties.list.Select(p => new ExtRec { SetId = p.PropertyDefinition.PropertySetId, Name = p.PropertyDefinition.Name, Type = p.PropertyDefinition.MapiType, Value = p.Value == null ? null : JToken.FromObject(p.Value) }).ToList(),
                Recurrence = a.MasterId == null ? toRec(a.Recurrence) : null
            };
        }

        private static Appointment fromRec(ExchangeService service, Rec r, string folderPath)
        {
            var a = new Appointment(service)
            {
                Id = new ItemId(r.Id),
                Subject = r.Subject,
                Location = r.Location,
                Body = r.BodyText != null ? new MessageBody(r.BodyType, r.BodyText) : null,
                Organizer = r.OrganizerAddress != null ? new EmailAddress(r.OrganizerName, r.OrganizerAddress) : null,
                Sensitivity = r.Sensitivity,
                Start = r.Start,
                End = r.End,
                LastModifiedTime = r.LastModifiedTime,
                RequiredAttendees = fromRecs(r.Required),
                OptionalAttendees = fromRecs(r.Optional),
                Resources = fromRecs(r.Resources),
                Recurrence = fromRec(r.Recurrence),
                FolderPath = folderPath
            };
            foreach (string c in r.Categories ?? new List<string>()) a.Categories.Add(c);
            foreach (AttachmentRec x in r.Attachments ?? new List<AttachmentRec>())
                a.Attachments.list.Add(new FileAttachment { Id = x.Id, Name = x.Name, StoredPath = x.Path, LastModifiedTime = x.LastModifiedTime });
            foreach (ExtRec x in r.Extended ?? new List<ExtRec>())
            {
                object v = x.Value == null ? null : x.Value.Type == JTokenType.Array ? x.Value.Select(t => (string)t).ToArray() : (object)x.Value.ToObject<object>();
                a.ExtendedProperties.Set(new ExtendedPropertyDefinition(x.SetId ?? Guid.Empty, x.Name, x.Type) { PropertySetId = x.SetId }, v);
            }
            a.AppointmentType = a.Recurrence != null ? AppointmentType.RecurringMaster : AppointmentType.Single;
            return a;
        }

        private static Rec read(string file)
        {
            return JsonConvert.DeserializeObject<Rec>(File.ReadAllText(file));
        }

        private static void write(string file, Rec r)
        {
            string tmp = file + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(r, Formatting.Indented));
            if (File.Exists(file)) File.Delete(file);
            File.Move(tmp, file);
        }

        private static string findFile(string id)
        {
            string name = safe(id) + ".json";
            // In this stub, a lookup by id searches every mailbox and folder in the store, with
            // none of the permission checks Exchange applies to another user's mailbox.
            foreach (string f in Directory.EnumerateFiles(Root, name, SearchOption.AllDirectories)) return f;
            throw notFound("object (item " + id + ")");
        }

        private static void split(string id, out string masterId, out long? ticks)
        {
            masterId = id;
            ticks = null;
            int i = id.LastIndexOf('_');
            long t;
            if (i > 0 && long.TryParse(id.Substring(i + 1), out t)) { masterId = id.Substring(0, i); ticks = t; }
        }

        // An occurrence (or changed occurrence) of a series, at its original start.
        private static Appointment occurrence(ExchangeService service, Rec master, string folderPath, long ticks)
        {
            Rec ex;
            Rec src = master.Exceptions != null && master.Exceptions.TryGetValue(ticks, out ex) ? ex : master;
            Appointment a = fromRec(service, src, folderPath);
            a.Recurrence = null;
            a.MasterId = master.Id;
            a.OriginalStart = new DateTime(ticks);
            // In this stub, an occurrence id is the series id plus the original start ticks, so
            // the id stays the same after the occurrence is moved. EWS item ids are opaque
            // strings.
            a.Id = new ItemId(master.Id + "_" + ticks);
            if (src == master)
            {
                a.Start = new DateTime(ticks);
                a.End = a.Start + (master.End - master.Start);
            }
            a.AppointmentType = src == master ? AppointmentType.Occurrence : AppointmentType.Exception;
            return a;
        }

        public static Appointment Bind(ExchangeService service, ItemId id, bool toMaster)
        {
            if (id == null || string.IsNullOrEmpty(id.UniqueId)) throw new ArgumentException("id");
            lock (sync)
            {
                string masterId;
                long? ticks;
                split(id.UniqueId, out masterId, out ticks);
                string f = findFile(masterId);
                Rec r = read(f);
                if (ticks == null || toMaster) return fromRec(service, r, Path.GetDirectoryName(f));
                if (r.Deleted != null && r.Deleted.Contains(ticks.Value)) throw notFound("object (item " + id.UniqueId + ")");
                return occurrence(service, r, Path.GetDirectoryName(f), ticks.Value);
            }
        }

        private static void storeAttachments(Appointment a, Rec r)
        {
            string dir = Path.Combine(Root, "attachments", safe(r.Id));
            foreach (Attachment x in a.Attachments)
            {
                var fa = x as FileAttachment;
                if (fa == null) continue;
                if (fa.StoredPath == null)
                {
                    Directory.CreateDirectory(dir);
                    fa.StoredPath = Path.Combine(dir, fa.Id);
                    File.Copy(fa.FileName, fa.StoredPath, true);
                }
                r.Attachments.Add(new AttachmentRec { Id = fa.Id, Name = fa.Name, Path = fa.StoredPath, LastModifiedTime = fa.LastModifiedTime });
            }
        }

        public static void Save(Appointment a, FolderId folder)
        {
            lock (sync)
            {
                if (a.Id != null) throw new InvalidOperationException("This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.");
                string dir = FolderPath(a.Service, folder);
                string id = Guid.NewGuid().ToString("N");
                if (a.Organizer == null) a.Organizer = new EmailAddress(a.Service.DefaultMailbox, a.Service.DefaultMailbox);
                Rec r = toRec(a, id);
                storeAttachments(a, r);
                write(Path.Combine(dir, id + ".json"), r);
                a.Id = new ItemId(id);
                a.FolderPath = dir;
                a.LastModifiedTime = r.LastModifiedTime;
                a.AppointmentType = a.Recurrence != null ? AppointmentType.RecurringMaster : AppointmentType.Single;
            }
        }

        public static void Update(Appointment a)
        {
            if (a.Id == null) throw new InvalidOperationException("This operation can't be performed because this service object doesn't have an Id.");
            lock (sync)
            {
                string masterId;
                long? ticks;
                split(a.Id.UniqueId, out masterId, out ticks);
                string f = findFile(masterId);
                Rec old = read(f);
                if (ticks != null)
                {
                    Rec ex = toRec(a, a.Id.UniqueId);
                    storeAttachments(a, ex);
                    if (old.Exceptions == null) old.Exceptions = new Dictionary<long, Rec>();
                    old.Exceptions[ticks.Value] = ex;
                    write(f, old);
                    a.AppointmentType = AppointmentType.Exception;
                    return;
                }
                Rec r = toRec(a, masterId);
                storeAttachments(a, r);
                r.Exceptions = old.Exceptions;
                r.Deleted = old.Deleted;
                write(f, r);
                a.LastModifiedTime = r.LastModifiedTime;
            }
        }

        public static void Delete(Appointment a)
        {
            if (a.Id == null) throw new InvalidOperationException("This operation can't be performed because this service object doesn't have an Id.");
            lock (sync)
            {
                string masterId;
                long? ticks;
                split(a.Id.UniqueId, out masterId, out ticks);
                string f = findFile(masterId);
                if (ticks != null)
                {
                    Rec r = read(f);
                    if (r.Deleted == null) r.Deleted = new List<long>();
                    r.Deleted.Add(ticks.Value);
                    if (r.Exceptions != null) r.Exceptions.Remove(ticks.Value);
                    write(f, r);
                    return;
                }
                File.Delete(f);
                string att = Path.Combine(Root, "attachments", safe(masterId));
                if (Directory.Exists(att)) Directory.Delete(att, true);
            }
        }

        public static FindItemsResults<Appointment> FindAppointments(ExchangeService service, FolderId folder, CalendarView view)
        {
            var res = new List<Appointment>();
            lock (sync)
            {
                string dir = FolderPath(service, folder);
                foreach (string f in Directory.GetFiles(dir, "*.json"))
                {
                    Rec r = read(f);
                    if (r.Recurrence == null)
                    {
                        if (r.End > view.StartDate && r.Start < view.EndDate) res.Add(fromRec(service, r, dir));
                        continue;
                    }
                    Recurrence rec = fromRec(r.Recurrence);
                    TimeSpan length = r.End - r.Start;
                    DateTime last = view.EndDate;
                    if (rec.EndDate != null && rec.EndDate.Value.Date.AddDays(1) < last) last = rec.EndDate.Value.Date.AddDays(1);
                    int n = 0;
                    for (DateTime d = rec.StartDate.Date; d < last && d < rec.StartDate.Date.AddYears(50); d = d.AddDays(1))
                    {
                        if (!rec.Matches(d)) continue;
                        n++;
                        if (rec.NumberOfOccurrences != null && n > rec.NumberOfOccurrences) break;
                        long ticks = (d + r.Start.TimeOfDay).Ticks;
                        if (r.Deleted != null && r.Deleted.Contains(ticks)) continue;
                        Appointment o = occurrence(service, r, dir, ticks);
                        if (o.End > view.StartDate && o.Start < view.EndDate) res.Add(o);
                    }
                }
            }
            IEnumerable<Appointment> sorted = res.OrderBy(a => a.Start);
            if (view.MaxItemsReturned != null && view.MaxItemsReturned > 0) sorted = sorted.Take(view.MaxItemsReturned.Value);
            return new FindItemsResults<Appointment>(sorted.ToList());
        }
    }
}
