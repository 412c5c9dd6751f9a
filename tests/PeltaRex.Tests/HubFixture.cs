using System.Diagnostics;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using QuaviZo.sources;

namespace PeltaRex.Tests;

/// <summary>
/// PeltaRex's app folder (Web.config, start.sh, bin/) copied to a temporary folder and started by
/// its start.sh, with its data folder there too; the booking engine's database on a SQL Server
/// stand-in (stubs/SqlServer) named by the options file in TVToolsDir\prive.
/// </summary>
public sealed class HubFixture : IDisposable
{
    /// <summary>
    /// Each fixture gets a new temporary folder, and Dispose removes it whole.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("peltarex").FullName;
    public string MediasDir => Path.Combine(Dir, "data", "medias");
    public int Port { get; }
    /// <summary>
    /// This is the same folder as MediasDir, so the engine's options, booking files and uploaded
    /// media all sit under data/medias.
    /// </summary>
    public string TVToolsDir => MediasDir;
    public int SqlPort { get; }
    private readonly Process process;
    private readonly Process sqlStandIn;

    public HubFixture()
    {
        // The loop walks up from the build output until Backend.sln is found. At the filesystem
        // root GetDirectoryName gives null, and Path.Combine then throws.
        string app = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(app, "Backend.sln"))) app = Path.GetDirectoryName(app)!;
        app = Path.Combine(app, "PeltaRex");
        // Only Web.config, start.sh and bin/ are copied, and the hub runs from this copy.
        // File.Copy does not overwrite, which is fine because the folder is new.
        string appCopy = Path.Combine(Dir, "app");
        Directory.CreateDirectory(appCopy);
        File.Copy(Path.Combine(app, "Web.config"), Path.Combine(appCopy, "Web.config"));
        File.Copy(Path.Combine(app, "start.sh"), Path.Combine(appCopy, "start.sh"));
        string bin = Path.Combine(app, "bin");
        foreach (string f in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
        {
            // Files keep their path relative to bin, so subfolders are rebuilt under the copy.
            string to = Path.Combine(appCopy, "bin", Path.GetRelativePath(bin, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(f, to);
        }

        Port = LocalServer.FreePort();
        SqlPort = LocalServer.FreePort();
        var sql = new ProcessStartInfo("bash", [Path.Combine(app, "..", "stubs", "SqlServer", "start.sh"), SqlPort.ToString(),
            Path.Combine(Dir, "standin.db"), Path.Combine(app, "..", "QuaviZo", "schemaTVTools.sql")]) { RedirectStandardOutput = true };
        using (Process p = Process.Start(sql)!)
        {
            string pid = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            // The script itself has already exited, so the server is found by the printed pid and
            // kept for Dispose. A non-numeric output makes int.Parse throw.
            sqlStandIn = Process.GetProcessById(int.Parse(pid));
        }
        // the hub gives the engine TVToolsDir\wsNew as its local folder, where the options are read
        Directory.CreateDirectory(Path.Combine(TVToolsDir, "wsNew", "prive"));
        // typeBase 2 and sqlName "host,port" point at the same server that Database() reaches with
        // typeDB 2.
        File.WriteAllText(Path.Combine(TVToolsDir, "wsNew", "prive", "TVTSchedulerOptions.xml"),
            "<?xml version=\"1.0\"?><TVTOptions><typeBase>2</typeBase><sqlName>127.0.0.1," + SqlPort +
            "</sqlName><sqlOptions>User Id=sa;Password=x;Encrypt=False</sqlOptions></TVTOptions>");
        // The tables are created before the hub starts, so its first lookup finds them.
        Database().updateDatabaseDefinition();
        Environment.SetEnvironmentVariable("TVT_CALENDAR_DIR", Path.Combine(Dir, "calendars"));   // the EWS stand-in's calendars, here and in the hub
        var start = new ProcessStartInfo("bash", [Path.Combine(appCopy, "start.sh")]);
        // Port, data folder and calendar folder all reach the hub through start.sh's environment.
        start.Environment["PORT"] = Port.ToString();
        start.Environment["DORVOMEX_DATA"] = Path.Combine(Dir, "data");
        start.Environment["TVT_CALENDAR_DIR"] = Path.Combine(Dir, "calendars");
        process = Process.Start(start)!;
        // The loop tries up to 100 times, 200 ms apart (about 20 s), and returns at the first TCP
        // connect that succeeds.
        for (int i = 0; i < 100; i++)
        {
            try { using var c = new TcpClient("127.0.0.1", Port); return; }
            catch (SocketException) { Thread.Sleep(200); }
        }
        throw new InvalidOperationException("PeltaRex did not start");
    }

    public TVToolsLocalDatabase Database()
    {
        var tvt = new masterTVTClass { typeDB = 2, sqlOptions = "User Id=sa;Password=x;Encrypt=False" };
        tvt.tvtEVW = new TVToolsLocalDatabase(tvt, "127.0.0.1," + SqlPort, "tests");
        return tvt.tvtEVW;
    }

    /// <summary>A Google Calendar room (its calendar in the stand-in's folder) in one building, as the settings pages store it;
    /// given events, an Exchange room whose calendar in the EWS stand-in holds them today.</summary>
    public Room AddRoom(string roomName, params string[] ewsEvents)
    {
        Directory.CreateDirectory(Path.Combine(Dir, "calendars", "google", roomName));
        TVToolsLocalDatabase db = Database();
        // A random file name lets the stored element be found again at the read-back, before its
        // database id is known.
        string file = "be" + Guid.NewGuid().ToString("N") + ".xml";
        var be = new TVTBookingElt { filename = file, mode = 0, url = "stored refresh token", nbreJours = 2 };
        var bat = new Batiment { name = "site " + roomName };
        bat.Rooms.Add(new Room { name = roomName, calendarId = "" });
        if (ewsEvents.Length > 0)
        {
            var service = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
            var calendar = new FolderId(WellKnownFolderName.Calendar, file + "@tests");
            for (int i = 0; i < ewsEvents.Length; i++)
            {
                // Event i runs from 9+i to 10+i today, so the first is 9–10 and the second 10–11.
                new Appointment(service) { Subject = ewsEvents[i], Start = DateTime.Today.AddHours(9 + i), End = DateTime.Today.AddHours(10 + i) }.Save(calendar, SendInvitationsMode.SendToNone);
            }
            be.mode = 1;
            be.url = "http://127.0.0.1/EWS/Exchange.asmx";
            // The password is stored in the encrypted form the engine reads.
            be.password = everyWhereDatabase.CryptorEngine.TELREVEXEncrypt("room password");
            bat.Rooms[0].calendarId = CalendarFolder.Bind(service, calendar).Id.UniqueId;
        }
        be.Batiments.Add(bat);
        db.TVTBookingUpdate(be, 0);
        // The element is read back to learn the id the database gave it. The room returned is the
        // stored one, with its id.
        TVTBookingElt t = db.getTVTRoomBookingElts(0, 0).Find(x => x.filename == file)!;
        return db.getBatimentSQL(t.idBElt, 0)[0].Rooms[0];
    }

    public async Task<ClientWebSocket> Open(int id)
    {
        var c = new ClientWebSocket();
        await c.ConnectAsync(new Uri($"ws://127.0.0.1:{Port}/ws?ID={id}"), default);
        return c;
    }

    public static Task Send(ClientWebSocket c, string message) =>
        c.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default);

    public static async Task<string> Receive(ClientWebSocket c)
    {
        // A single ReceiveAsync is made. A message split over several frames, or longer than 65536
        // bytes, yields only its first part.
        var buffer = new byte[65536];
        // After 10 s ReceiveAsync is cancelled and throws, so a missing answer fails the test
        // instead of hanging it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var r = await c.ReceiveAsync(buffer, timeout.Token);
        // A close frame is turned into the text "closed" so tests can compare it like any message.
        return r.MessageType == WebSocketMessageType.Close ? "closed" : Encoding.UTF8.GetString(buffer, 0, r.Count);
    }

    public void Dispose()
    {
        // Kill(true) takes the whole process tree started by bash start.sh.
        process.Kill(true);
        process.WaitForExit();
        sqlStandIn.Kill();
        Directory.Delete(Dir, true);
    }
}
