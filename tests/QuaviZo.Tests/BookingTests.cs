/*
 * Tests the booking engine, bookingSystem, and the core database class, TVToolsLocalDatabase. They
 * run against a SQL Server process that BookingFixture starts for each test class, and against
 * local calendar servers reached by loopback URLs and TVT_CALENDAR_DIR. The fixture finds the
 * repository root, starts the server on a free port, writes the options XML that bookingSystem
 * reads from dir/prive, and creates the tables with updateDatabaseDefinition. AddRoom stores a
 * booking element with one building and one room and reads them back, so tests get database ids.
 * Each test builds a bookingSystem on the fixture's folder, drives one path, and checks booking
 * files or database rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.booking;
using QuaviZo.sources;

namespace QuaviZo.Tests;

/// <summary>
/// The core database of the booking engine (catalog TVTools) on its own SQL Server stand-in
/// (stubs/SqlServer/start.sh with QuaviZo/schemaTVTools.sql), the Google Calendar stand-in's folder
/// (TVT_CALENDAR_DIR) and a data folder holding the options file that bookingSystem's helper reads.
/// </summary>
public class BookingFixture : IDisposable
{
    /// <summary>
    /// The port the server listens on. It goes into the options file and into every Database()
    /// connection.
    /// </summary>
    public readonly int port;
    /// <summary>
    /// A per-fixture temporary folder that holds the database file, prive/TVTSchedulerOptions.xml,
    /// the .ics files, the calendars folder and the booking files.
    /// </summary>
    public readonly string dir;
    /// <summary>
    /// The server process, killed in Dispose.
    /// </summary>
    readonly Process standIn;

    public BookingFixture()
    {
        // Walks up from the test binaries until Backend.sln is found, because the script and
        // schema paths are relative to that root. If no folder has it, GetDirectoryName ends at
        // null and Path.Combine throws.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Backend.sln"))) root = Path.GetDirectoryName(root);
        port = LocalServer.FreePort();
        dir = Path.Combine(Path.GetTempPath(), "booking-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "prive"));
        // The script takes the port, the database file inside dir and the schema to load, and
        // prints a process id on standard output.
        var psi = new ProcessStartInfo("bash", "stubs/SqlServer/start.sh " + port + " \"" + dir + "/standin.db\" QuaviZo/schemaTVTools.sql")
        {
            WorkingDirectory = root,
            RedirectStandardOutput = true,
        };
        using (Process p = Process.Start(psi))
        {
            // Standard output is read to the end before WaitForExit, so a full pipe cannot block
            // the script. int.Parse throws if the output is not a number.
            string pid = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException("SQL Server stand-in did not start");
            // Keeps a handle on the server itself, which outlives the script, so Dispose can kill
            // it.
            standIn = Process.GetProcessById(int.Parse(pid));
        }
        // A process-wide variable; this is why both test classes share one collection.
        Environment.SetEnvironmentVariable("TVT_CALENDAR_DIR", Path.Combine(dir, "calendars"));
        // sqlName is written as "host,port", the SQL Server form for a port. typeBase and
        // sqlOptions match the typeDB and sqlOptions that Database() sets.
        File.WriteAllText(Path.Combine(dir, "prive", "TVTSchedulerOptions.xml"),
            "<?xml version=\"1.0\"?><TVTOptions><typeBase>2</typeBase><sqlName>127.0.0.1," + port +
            "</sqlName><sqlOptions>User Id=sa;Password=x;Encrypt=False</sqlOptions></TVTOptions>");
        // Tables are created or brought up to date once, before any test of the class runs.
        Database().updateDatabaseDefinition();
    }

    /// <summary>
    /// Returns a new object on each call, all pointing at the same server and catalog, so no state
    /// is shared between calls.
    /// </summary>
    public TVToolsLocalDatabase Database()
    {
        var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
        tvt.tvtEVW = new TVToolsLocalDatabase(tvt, "127.0.0.1," + port, "tests");
        return tvt.tvtEVW;
    }

    // a booking element of the given mode with one building and one room, stored as the settings pages store it
    public (TVTBookingElt t, Batiment bat, Room r) AddRoom(int mode, string url, string roomName, string calendarId)
    {
        TVToolsLocalDatabase db = Database();
        // The unique file name is how the stored element is found again below.
        string file = "be" + Guid.NewGuid().ToString("N") + ".xml";
        var be = new TVTBookingElt { filename = file, mode = mode, url = url, nbreJours = 2 };
        var bat = new Batiment { name = "site " + roomName };
        bat.Rooms.Add(new Room { name = roomName, calendarId = calendarId });
        be.Batiments.Add(bat);
        // The stored element is read back rather than reused, so the returned element, building
        // and room carry their database ids; BookingFile depends on r.id. If Find returns null,
        // the next line throws.
        db.TVTBookingUpdate(be, 0);
        TVTBookingElt t = db.getTVTRoomBookingElts(0, 0).Find(x => x.filename == file);
        // The building is reloaded from SQL by the element id, and its first room is the one added
        // above.
        Batiment b = db.getBatimentSQL(t.idBElt, 0)[0];
        return (t, b, b.Rooms[0]);
    }

    // the booking file of a room that the displays read
    public string BookingFile(Room r)
    {
        // Built by concatenation with backslashes; tests read the full file by replacing .xml with
        // _full.xml in this same path.
        return dir + "\\misc\\booking\\" + r.id + ".xml";
    }

    public void Dispose()
    {
        // Kill throws InvalidOperationException when the process has already exited; that case is
        // ignored.
        try { standIn.Kill(); } catch (InvalidOperationException) { }
    }
}

[Collection("booking stand-in")]   // BookingFixture sets the process-wide TVT_CALENDAR_DIR: one class at a time
public class BookingTests : IClassFixture<BookingFixture>
{
    readonly BookingFixture f;

    /// <summary>
    /// xUnit passes the same BookingFixture to every test of this class, so they share one server
    /// and folder.
    /// </summary>
    public BookingTests(BookingFixture f1)
    {
        f = f1;
    }

    [Fact]
    public void ICalRoom_IsSynchronisedFromItsIcsFile_AndItsEventsAreStored()
    {
        string ics = Path.Combine(f.dir, Guid.NewGuid().ToString("N") + ".ics");
        // 10:00 local time is written in UTC with a Z suffix. The stored stat expects hdeb = 10 ×
        // 60 = 600 minutes, so the engine converts it back to local time.
        DateTime start = DateTime.Today.AddHours(10);
        File.WriteAllText(ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//tests//EN\r\nBEGIN:VEVENT\r\nUID:review@tests\r\n" +
            "DTSTART:" + start.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nDTEND:" + start.AddHours(1).ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") +
            "\r\nSUMMARY:Weekly review\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
        // The calendarId is the .ics path as a file URI.
        var (t, bat, r) = f.AddRoom(5, "", "ical room", new Uri(ics).AbsoluteUri);
        // Only here is success checked; the other tests build bookingSystem the same way.
        var bs = new bookingSystem(f.dir, f.dir, 1);
        Assert.True(bs.success);

        // Every fetch in this file passes the same positional arguments.
        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);
        // traiteStats for today must store exactly one RoomStat, titled after the event and
        // starting at minute 600.
        bs.traiteStats(t, bat, r, DateTime.Today);

        Assert.Contains("Weekly review", File.ReadAllText(f.BookingFile(r)));
        List<RoomStat> stored = f.Database().getRoomStatSQL(r.id, DateTime.Today, DateTime.Today.AddDays(1));
        RoomStat s = Assert.Single(stored);
        Assert.Equal("Weekly review", s.title);
        Assert.Equal(10 * 60, s.hdeb);
    }

    [Fact]
    public void ICalRoom_EventBeyondTwoDays_IsInItsFullFile()
    {
        string ics = Path.Combine(f.dir, Guid.NewGuid().ToString("N") + ".ics");
        // Four days ahead is outside the room file's 2 days, which AddRoom sets with nbreJours,
        // but inside the 7 days set just below.
        DateTime start = DateTime.Today.AddDays(4).AddHours(10);
        File.WriteAllText(ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//tests//EN\r\nBEGIN:VEVENT\r\nUID:board@tests\r\n" +
            "DTSTART:" + start.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nDTEND:" + start.AddHours(1).ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") +
            "\r\nSUMMARY:Board meeting\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
        var (t, bat, r) = f.AddRoom(5, "", "ical week room", new Uri(ics).AbsoluteUri);
        t.nbreJours1 = 7;   // 2 days for the room's file, 7 for its full file
        var bs = new bookingSystem(f.dir, f.dir, 1);

        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);

        // Only the full file is checked, since the event lies beyond the room file's window.
        Assert.Contains("Board meeting", File.ReadAllText(f.BookingFile(r).Replace(".xml", "_full.xml")));
    }

    [Fact]
    public void GoogleRoom_MeetingCreated_IsFoundAgain()
    {
        // A folder under calendars/google named after the room, created before the room is used.
        Directory.CreateDirectory(Path.Combine(f.dir, "calendars", "google", "google room"));
        // The url holds the refresh-token text and the calendarId is empty.
        var (t, bat, r) = f.AddRoom(0, "stored refresh token", "google room", "");
        var bs = new bookingSystem(f.dir, f.dir, 1);
        var rev = new TVTRoomEventBDD { title = "Budget meeting", StartDate = DateTime.Now.AddHours(1), EndDate = DateTime.Now.AddHours(2) };

        // .Result blocks until the task ends. A non-empty id is the sign that the meeting was
        // created.
        string id = bs.creeEvent(t, bat, r, rev).Result;
        // The fetch after creation must put exactly this one event in r.tvtr and in the booking
        // file.
        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);

        Assert.NotEqual("", id);
        TVTRoomEvent e = Assert.Single(r.tvtr);
        Assert.Equal("Budget meeting", e.name);
        Assert.Contains("Budget meeting", File.ReadAllText(f.BookingFile(r)));
    }

    [Fact]
    public void EwsRoom_TodaysEventsAreWritten_ItsFullFileCoversItsDays_AndAnAddedAndADeletedEventAreFollowed()
    {
        var service = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
        var calendar = new FolderId(WellKnownFolderName.Calendar, "ewsroom@tests");
        var events = new List<Appointment>();
        foreach (string subject in new[] { "Standup", "Planning", "Retro" })
        {
            // events.Count is 0, 1, then 2 when each appointment is built, so they run 9–10, 10–11
            // and 11–12 today.
            events.Add(new Appointment(service) { Subject = subject, Start = DateTime.Today.AddHours(9 + events.Count), End = DateTime.Today.AddHours(10 + events.Count) });
        }
        // Only Standup and Planning are saved before the first fetch; Retro is kept back for the
        // second round.
        events[0].Save(calendar, SendInvitationsMode.SendToNone);
        events[1].Save(calendar, SendInvitationsMode.SendToNone);
        // Three days ahead: outside the room file's 2 days, inside the 5 days of the full file.
        new Appointment(service) { Subject = "Review", Start = DateTime.Today.AddDays(3).AddHours(9), End = DateTime.Today.AddDays(3).AddHours(10) }.Save(calendar, SendInvitationsMode.SendToNone);
        // The calendarId is the UniqueId that Bind returns for the mailbox's calendar folder.
        var (t, bat, r) = f.AddRoom(1, "http://127.0.0.1/EWS/Exchange.asmx", "ews room", CalendarFolder.Bind(service, calendar).Id.UniqueId);
        // The element's password is stored encrypted with TELREVEXEncrypt.
        t.password = everyWhereDatabase.CryptorEngine.TELREVEXEncrypt("room password");
        t.nbreJours1 = 5;   // 2 days for the room's file, 5 for its full file
        var bs = new bookingSystem(f.dir, f.dir, 1);

        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);
        string first = File.ReadAllText(f.BookingFile(r));
        // Between the two fetches Retro is added and Standup hard-deleted. The second file drops
        // Standup and gains Retro, so each fetch rewrites the file from the calendar.
        events[2].Save(calendar, SendInvitationsMode.SendToNone);
        events[0].Delete(DeleteMode.HardDelete);
        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);
        string second = File.ReadAllText(f.BookingFile(r));

        Assert.Contains("Standup", first);
        Assert.Contains("Planning", first);
        Assert.DoesNotContain("Standup", second);
        Assert.Contains("Planning", second);
        Assert.Contains("Retro", second);
        Assert.DoesNotContain("Review", second);
        Assert.Contains("Review", File.ReadAllText(f.BookingFile(r).Replace(".xml", "_full.xml")));
    }

    // an auditorium room (id 92, 93, 94 or 100) whose calendar is one mailbox: the meeting is saved there with invitations
    [Fact]
    public void EwsAuditorium_MeetingCreated_IsInItsMailbox()
    {
        var (t, bat, r) = f.AddRoom(1, "http://127.0.0.1/EWS/Exchange.asmx", "Auditorium east", "");
        t.password = everyWhereDatabase.CryptorEngine.TELREVEXEncrypt("room password");
        // The id is overwritten after AddRoom, and calendarName is given a "mail:" prefix.
        r.id = 92;
        r.calendarName = "mail:auditorium" + Guid.NewGuid().ToString("N") + "@tests";
        var bs = new bookingSystem(f.dir, f.dir, 1);
        var rev = new TVTRoomEventBDD { title = "Open day", StartDate = DateTime.Today.AddHours(14), EndDate = DateTime.Today.AddHours(15) };

        string id = bs.creeEvent(t, bat, r, rev).Result;

        Assert.NotEqual("", id);
        // Substring(5) strips the five characters of "mail:" to get the mailbox address.
        var calendar = CalendarFolder.Bind(new ExchangeService(ExchangeVersion.Exchange2010_SP2), new FolderId(WellKnownFolderName.Calendar, r.calendarName.Substring(5)));
        // Exactly one appointment in today's window (at most 10 fetched), and it carries the
        // meeting's title.
        Appointment a = Assert.Single(calendar.FindAppointments(new CalendarView(DateTime.Today, DateTime.Today.AddDays(1), 10)).Items);
        Assert.Equal("Open day", a.Subject);
    }

    // two rooms on the same mail server: one room closing its connection leaves the server's connection limit to the other
    [Fact]
    public void EwsRooms_OneClosesItsConnection_TheOtherKeepsTheServersConnections()
    {
        var url = new Uri("http://127.0.0.1/" + Guid.NewGuid().ToString("N") + "/EWS/Exchange.asmx");
        var closing = new Room { name = "closing room", myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2) { Url = url } };
        // Both rooms' services use the same Url, so FindServicePoint gives them the same host's
        // ServicePoint.
        var other = new Room { name = "other room", myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2) { Url = url } };
#pragma warning disable SYSLIB0014
        System.Net.ServicePoint shared = System.Net.ServicePointManager.FindServicePoint(other.myService.Url);
        int limit = shared.ConnectionLimit;

        // After one room closes, the limit read for the other room's URL must be unchanged, and
        // the closing room's service is set to null.
        closing.closeConnection();

        Assert.Equal(limit, System.Net.ServicePointManager.FindServicePoint(other.myService.Url).ConnectionLimit);
#pragma warning restore SYSLIB0014
        Assert.Null(closing.myService);
    }

    // a recurring meeting whose series start the calendar cannot read (a US date): the booking fails, nothing is saved
    [Fact]
    public void EwsRoom_RecurringMeetingWithUnreadableStart_IsNotSavedAsASingleMeeting()
    {
        // A unique mailbox makes the calendar empty at the start, so the emptiness check below
        // means nothing was saved.
        string mailbox = "weekly" + Guid.NewGuid().ToString("N") + "@tests";
        var (t, bat, r) = f.AddRoom(1, "http://127.0.0.1/EWS/Exchange.asmx", "ews weekly room", "");
        t.password = everyWhereDatabase.CryptorEngine.TELREVEXEncrypt("room password");
        r.calendarName = "mail:" + mailbox;
        var bs = new bookingSystem(f.dir, f.dir, 1);
        var rev = new TVTRoomEventBDD { title = "Daily standup", StartDate = DateTime.Today.AddHours(9), EndDate = DateTime.Today.AddHours(10) };
        // startDate is month-first text.
        rev.myRecurBooking = new recurBooking { recurrenceType = 0, dailyEveryMode = 1, startDate = "12/31/2026", endMode = 1, endAfter = 5 };

        string id = bs.creeEvent(t, bat, r, rev).Result;

        // An empty id marks the failed booking. The mailbox must then hold no appointment over the
        // next seven days, so the meeting was not saved as a single one.
        Assert.Equal("", id);
        var calendar = CalendarFolder.Bind(new ExchangeService(ExchangeVersion.Exchange2010_SP2), new FolderId(WellKnownFolderName.Calendar, mailbox));
        Assert.Empty(calendar.FindAppointments(new CalendarView(DateTime.Today, DateTime.Today.AddDays(7), 10)).Items);
    }

    // a Requea element: the date window is posted as JSON that a strict server reads, and the bookings come back
    [Fact]
    public void RequeaElement_BookingsAreFetched_FromAStrictJsonServer()
    {
        // The handler parses the posted body with System.Text.Json. Invalid JSON gets 400 and
        // "invalid JSON". Otherwise the answer is one booking whose rqStartTime echoes the posted
        // rqFromDate; a body without rqFromDate throws KeyNotFoundException, which is not caught
        // here.
        var (listener, address) = LocalServer.Start(async ctx =>
        {
            string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
            byte[] answer;
            try
            {
                using var posted = System.Text.Json.JsonDocument.Parse(body);
                answer = System.Text.Encoding.UTF8.GetBytes("[{\"rqTitle\":\"Conseil\",\"rqStartTime\":\"" + posted.RootElement.GetProperty("rqFromDate").GetString() + "\"}]");
            }
            catch (System.Text.Json.JsonException)
            {
                ctx.Response.StatusCode = 400;
                answer = System.Text.Encoding.UTF8.GetBytes("invalid JSON");
            }
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(answer);
        });
        // Disposing the listener at the end of the block stops the local server.
        using (listener)
        {
            var (t, bat, r) = f.AddRoom(2, address + "/bookings", "requea room", "");
            var bs = new bookingSystem(f.dir, f.dir, 1);

            // This fetch writes a file named after the element's filename, not after the room id,
            // which is why BookingFile is not used below.
            bs.chercheEvenementsRoomRequea(t, bat, r, true);

            Assert.Contains("Conseil", File.ReadAllText(f.dir + "\\misc\\booking\\" + t.filename));
        }
    }

    // a room-1 meeting copied into an EWS room 2 whose own mailbox holds a clashing booking: the clash is kept for
    // the meeting's author, not for the room mailbox
    [Fact]
    public void SynchroPair_ClashInRoom2WithARoomMailboxBooking_IsKeptForTheRoom1Author()
    {
        string mailbox2 = "room2" + Guid.NewGuid().ToString("N") + "@tests";
        // Credentials for room 2's own mailbox. The Maintenance booking is tomorrow 14:00–15:00,
        // the same hours as the room-1 event below, so the two clash.
        var owner = new ExchangeService(ExchangeVersion.Exchange2010_SP2) { Credentials = new WebCredentials(mailbox2, "x", "") };
        new Appointment(owner) { Subject = "Maintenance", Start = DateTime.Today.AddDays(1).AddHours(14), End = DateTime.Today.AddDays(1).AddHours(15) }
            .Save(new FolderId(WellKnownFolderName.Calendar, mailbox2), SendInvitationsMode.SendToNone);
        var (t1, bat1, r1) = f.AddRoom(5, "", "synchro room 1", "");
        var (t2, bat2, r2) = f.AddRoom(1, "http://127.0.0.1/EWS/Exchange.asmx", "synchro room 2", "");
        t2.password = everyWhereDatabase.CryptorEngine.TELREVEXEncrypt("room password");
        // The lists hold the reloaded building objects, so the engine sees the same Room instances
        // that the test changes below.
        t1.Batiments = new List<Batiment> { bat1 };
        t2.Batiments = new List<Batiment> { bat2 };
        r1.calendarName = "mail:room1@tests";
        r2.calendarName = "mail:" + mailbox2;
        r1.tvtr = new List<TVTRoomEvent> { new TVTRoomEvent { idEvent = "ev1", name = "Sales review", startTime = DateTime.Today.AddDays(1).AddHours(14), endTime = DateTime.Today.AddDays(1).AddHours(15), author = "Alice", authorMail = "alice@tests" } };
        // No fetch runs in this test, so count and ready are set by hand on both rooms.
        r1.count = r2.count = 1;
        r1.ready = r2.ready = true;
        var bs = new bookingSystem(f.dir, f.dir, 1);
        bs.p = new TVTBookingParam { TELREVEXBookingElts = new List<TVTBookingElt> { t1, t2 } };
        var synchro = new TVTBookingSynchro();
        // canSendMail is turned on, and the assertions below read the message text recorded for
        // the clash.
        synchro.tse.canSendMail = true;
        var pair = new TVTBookingSynchroElt { id = "pair", bookingID1 = t1.idBElt, bookingID2 = t2.idBElt, roomID1 = r1.id, roomID2 = r2.id };

        // The run returns true and records exactly one clash. The message goes to the room-1
        // event's authorMail, in mail2, while mail1 stays empty, so nothing is addressed to the
        // room-2 mailbox.
        Assert.True(bs.testSynchroBookingElt(synchro, pair, f.dir, null).Result);

        TVTBookingSynchroErrorsElt clash = Assert.Single(synchro.tse.BElts);
        Assert.Equal("alice@tests", clash.mail2);
        Assert.Equal("", clash.mail1);
        Assert.StartsWith("message devant être envoyé à alice@tests<br />", clash.messageForMail);
    }

    [Fact]
    public void FindRoom_AsTheWebSocketHubCallsIt_ReadsTheRoomsEvents()
    {
        Directory.CreateDirectory(Path.Combine(f.dir, "calendars", "google", "hub room"));
        var (t, bat, r) = f.AddRoom(0, "stored refresh token", "hub room", "");

        var bs = new bookingSystem(f.dir, f.dir, 1);
        // The room id is passed as text in command1. ret.com must be 10 and var1 0, and the room's
        // booking file must exist afterwards.
        GeneralParams ret = bs.findRoom(new GeneralParams { command1 = r.id.ToString() }, false);

        Assert.Equal(10, ret.com);
        Assert.Equal(0, ret.var1);
        Assert.True(File.Exists(f.BookingFile(r)));
    }

    [Fact]
    public void FindRoom_UnknownRoom_IsReported()
    {
        var bs = new bookingSystem(f.dir, f.dir, 1);

        // For an id with no room, var1 is 1 and command1 carries the error text.
        GeneralParams ret = bs.findRoom(new GeneralParams { command1 = "987654" }, false);

        Assert.Equal(1, ret.var1);
        Assert.Equal("cannot find room id=987654", ret.command1);
    }

    [Fact]
    public void ICalRoom_UnreachableSource_LeavesNoEvents()
    {
        // A port nothing listens on. The fetch must leave r.tvtr empty and write no booking file.
        int closed = LocalServer.FreePort();
        var (t, bat, r) = f.AddRoom(5, "", "unreachable room", "http://127.0.0.1:" + closed + "/room.ics");
        var bs = new bookingSystem(f.dir, f.dir, 1);

        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);

        Assert.Empty(r.tvtr);
        Assert.False(File.Exists(f.BookingFile(r)));
    }

    [Fact]
    public void ElementLogs_AreReadByTheElementId()
    {
        TVToolsLocalDatabase db = f.Database();
        // A random element id in 100000–899999, so the read below finds only this row.
        int element = new Random().Next(100000, 900000);
        db.logsInsertSQL(new logs { type = 1, idElt = element, idUser = 7, Param1 = "seen" });

        // Reads this element's logs for today only.
        List<logs> read = db.getlogsSQL(element, 1, 1, DateTime.Today, DateTime.Today, "");

        logs l = Assert.Single(read);
        Assert.Equal(element, l.idElt);
        Assert.Equal("seen", l.Param1);
    }

    [Fact]
    public void MessageItems_AddedTogether_KeepTheirLongText()
    {
        TVToolsLocalDatabase db = f.Database();
        int dashboard = new Random().Next(100000, 900000);
        // 300 characters, more than 255, so a shortened column would show in the comparison.
        string text = new string('m', 300);
        var m = new TVTMessage();
        // The message's items are stored together by TELREVEXMessageItemAddAllSQL and read back by
        // dashboard.
        m.ldi.Add(new TVTMessageItem { dashboard = dashboard, name = "news", Param1 = text, dt = DateTime.Now });

        db.TELREVEXMessageItemAddAllSQL(m);

        TVTMessageItem read = Assert.Single(db.getTVTMessageItemListSQL(dashboard));
        Assert.Equal(text, read.Param1);
    }

    // the same core database (tables made by updateDatabaseDefinition): sites added with their day left empty, as a
    // new GCMSite has it, or written out (GCMSites.jour is text)
    [Theory]
    [InlineData("")]
    [InlineData("lundi")]
    public void GcmSite_Added_IsStoredWithItsDay(string jour)
    {
        TVToolsLocalDatabase db = f.Database();
        // The Theory runs once with an empty day and once with a written-out one. The empty one
        // must read back as empty.
        var site = new GCMSite { Name = "site " + Guid.NewGuid().ToString("N"), jour = jour };

        db.GCMSiteAddSQL(site);

        // The add writes the new key into compteur, which the read uses.
        Assert.True(site.compteur > 0);
        GCMSite stored = Assert.Single(db.getGCMSitesSQL(site.compteur));
        Assert.Equal(site.Name, stored.Name);
        Assert.Equal(jour, stored.jour);
    }

    // an emergency window saved for the first time (as DorvoMex saves it) keeps a text longer than 255 characters
    [Fact]
    public void EmergencyWindow_FirstSave_KeepsItsLongText()
    {
        TVToolsLocalDatabase db = f.Database();
        // databaseID is in 1000000 up to int.MaxValue − 1, so it is unlikely to match an existing
        // record.
        int databaseID = new Random().Next(1000000, int.MaxValue);
        string text = new string('a', 300);
        // Text of 300 characters, above 255, saved through TVTEmergencyTimesUpdateSQL with
        // recordID 1.
        var em = new EmergencyTimes { databaseID = databaseID, recordID = 1, dtStart = DateTime.Today, dtEnd = DateTime.Today.AddHours(1), Param1 = text };

        db.TVTEmergencyTimesUpdateSQL(em);

        EmergencyTimes stored = Assert.Single(db.getEmergencyTimesListSQL(databaseID));
        Assert.Equal(text, stored.Param1);
    }

    // the full path of a media item whose parent folder is gone: the stored procedure ends
    [Fact]
    public void MediaFullPath_ParentGone_Ends()
    {
        TVToolsLocalDatabase db = f.Database();
        // The parent id is one that this test never creates as a folder.
        MediaItems mi = db.createMediaItems(987654, 1, 0, 0, "orphan.png", "orphan.png", 0, 0);
        // error is cleared so the assertion sees only what GetMediaFullPathSQL records.
        db.error = null;

        string path = db.GetMediaFullPathSQL(mi.compteur);

        // No error is recorded, and the path still ends with the item's name.
        Assert.Null(db.error);
        Assert.EndsWith("orphan.png", path);
    }

    // a media folder asked by a path with a leading backslash: the empty first segment is dropped
    [Fact]
    public void MediaId_PathWithLeadingBackslash_IsTheFolder()
    {
        TVToolsLocalDatabase db = f.Database();
        // The root "Medias" folder is created only when the lookup returns -1, so repeated runs on
        // the same database reuse it.
        if (db.GetIDFromNameSQL("Medias") == -1) db.createMediaItems(0, 1, 1, 0, "Medias", "Medias", 0, 0);
        string name = "f" + Guid.NewGuid().ToString("N");
        MediaItems folder = db.createMediaItems(db.GetIDFromNameSQL("Medias"), 1, 1, 0, name, name, 0, 0);

        // The leading backslash must not stop the lookup from returning the new folder's key.
        Assert.Equal(folder.compteur, db.GetIDFromNameSQL("\\Medias\\" + name));
    }
}

// A database of its own: an iCal event without a location has no id, and traiteStats takes such an
// event as already counted once the database holds any stat.
[Collection("booking stand-in")]
public class BookingStatsTests : IClassFixture<BookingFixture>
{
    readonly BookingFixture f;

    public BookingStatsTests(BookingFixture f1)
    {
        f = f1;
    }

    [Fact]
    public void ICalRoom_EventEndingAtMidnightTwoDaysLater_StoresItsFullMiddleDay()
    {
        string ics = Path.Combine(f.dir, Guid.NewGuid().ToString("N") + ".ics");
        // From 9:00 today to midnight at the end of tomorrow. Today gives hdeb 540 (9 × 60) and
        // hfin 1440, tomorrow gives hdeb 0 and hfin 1440, so two rows in a window of two days.
        DateTime start = DateTime.Today.AddHours(9);
        File.WriteAllText(ics, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//tests//EN\r\nBEGIN:VEVENT\r\nUID:seminar@tests\r\n" +
            "DTSTART:" + start.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nDTEND:" + DateTime.Today.AddDays(2).ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'") +
            "\r\nSUMMARY:Seminar\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
        var (t, bat, r) = f.AddRoom(5, "", "seminar room", new Uri(ics).AbsoluteUri);
        var bs = new bookingSystem(f.dir, f.dir, 1);

        bs.chercheEvenementsRoom(t, bat, r, true, 0, new List<GeneralParams>(), false, true);
        bs.traiteStats(t, bat, r, DateTime.Today);

        // Each row's jour is checked against the DayOfWeek number of its day.
        List<RoomStat> stored = f.Database().getRoomStatSQL(r.id, DateTime.Today, DateTime.Today.AddDays(2));
        Assert.Equal(2, stored.Count);
        Assert.Contains(stored, s => s.hdeb == 9 * 60 && s.hfin == 1440 && s.jour == (int)DateTime.Today.DayOfWeek);
        Assert.Contains(stored, s => s.hdeb == 0 && s.hfin == 1440 && s.jour == (int)DateTime.Today.AddDays(1).DayOfWeek);
    }
}
