using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// What the tests serve on 127.0.0.1 (a feed, a cloud the program calls) and the free ports they take
/// (linked into each net10.0 test project).
/// </summary>
public static class LocalServer
{
    /// <summary>
    /// A port of 127.0.0.1 that nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// A server on a free port answering each request with handle; its address (http://127.0.0.1:port).
    /// </summary>
    public static (HttpListener, string) Start(Func<HttpListenerContext, Task> handle)
    {
        int port = FreePort();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                await handle(ctx);
                ctx.Response.Close();
            }
        });
        return (listener, $"http://127.0.0.1:{port}");
    }

    /// <summary>
    /// A server answering body (in encoding, UTF-8 by default) with contentType; the address of path on it.
    /// </summary>
    public static (HttpListener, string) Serve(string body, string path = "feed.xml", string contentType = "application/rss+xml; charset=utf-8", Encoding encoding = null)
    {
        byte[] bytes = (encoding ?? Encoding.UTF8).GetBytes(body);
        var (listener, address) = Start(async ctx =>
        {
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes);
        });
        return (listener, address + "/" + path);
    }
}
