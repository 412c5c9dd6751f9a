using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;

namespace PeltaRex.Tests;

/// <summary>
/// PeltaRex's app folder (Web.config, start.sh, bin/) copied to a temporary folder and started by
/// its start.sh, with its data folder there too.
/// </summary>
public sealed class HubFixture : IDisposable
{
    public string Dir { get; } = Directory.CreateTempSubdirectory("peltarex").FullName;
    public string MediasDir => Path.Combine(Dir, "data", "medias");
    public int Port { get; }
    private readonly Process process;

    public HubFixture()
    {
        string app = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(app, "Backend.sln"))) app = Path.GetDirectoryName(app)!;
        app = Path.Combine(app, "014_QuaviZo");
        string appCopy = Path.Combine(Dir, "app");
        Directory.CreateDirectory(appCopy);
        File.Copy(Path.Combine(app, "Web.config"), Path.Combine(appCopy, "Web.config"));
        File.Copy(Path.Combine(app, "start.sh"), Path.Combine(appCopy, "start.sh"));
        string bin = Path.Combine(app, "bin");
        foreach (string f in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(appCopy, "bin", Path.GetRelativePath(bin, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(f, to);
        }

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var start = new ProcessStartInfo("bash", [Path.Combine(appCopy, "start.sh")]);
        start.Environment["PORT"] = Port.ToString();
        start.Environment["DORVOMEX_DATA"] = Path.Combine(Dir, "data");
        process = Process.Start(start)!;
        for (int i = 0; i < 100; i++)
        {
            try { using var c = new TcpClient("127.0.0.1", Port); return; }
            catch (SocketException) { Thread.Sleep(200); }
        }
        throw new InvalidOperationException("PeltaRex did not start");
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
        var buffer = new byte[65536];
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var r = await c.ReceiveAsync(buffer, timeout.Token);
        return r.MessageType == WebSocketMessageType.Close ? "closed" : Encoding.UTF8.GetString(buffer, 0, r.Count);
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        Directory.Delete(Dir, true);
    }
}
