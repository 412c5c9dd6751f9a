// Stand-in for Microsoft.Web.WebSockets (not served by any registry): the host part. Under IIS the
// upgrade is done by the server; Mono's System.Web (and nginx + fastcgi) cannot do it, so this small
// listener does it for a web app folder:
//     mono bin/Microsoft.Web.WebSockets.exe APPDIR 127.0.0.1:PORT
// It runs the app in its own AppDomain (base APPDIR, config APPDIR/Web.config, assemblies in bin/,
// where this host must stand too),
// takes the HTTP handlers registered in Web.config, and for a request to a handler's path calls its
// ProcessRequest with a System.Web.HttpContext; a handler that calls AcceptWebSocketRequest gets the
// connection (RFC 6455 handshake here, frames in WebSocketHandler).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace Microsoft.Web.WebSockets
{
    public class WebSocketHost : MarshalByRefObject
    {
        private readonly Dictionary<string, Type> handlers = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Microsoft.Web.WebSockets.exe APPDIR ADDRESS:PORT");
                return 1;
            }
            string appDir = Path.GetFullPath(args[0]);
            string[] endPoint = args[1].Split(':');
            // The same hosting call ASP.NET hosts make: an AppDomain for the app, Web.config as its
            // configuration (read through System.Web's configuration), assemblies from bin/.
            var host = (WebSocketHost)ApplicationHost.CreateApplicationHost(typeof(WebSocketHost), "/", appDir);
            host.Listen(endPoint[0], int.Parse(endPoint[1]));
            return 0;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>Serves the app of the current AppDomain on address:port until the process ends.</summary>
        public void Listen(string address, int port)
        {
            ReadHandlers(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            var listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            Console.WriteLine("listening on " + address + ":" + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var thread = new Thread(() => Serve(client));
                thread.IsBackground = true;
                thread.Start();
            }
        }

        /// <summary>Handlers of system.webServer/handlers and system.web/httpHandlers, by path.</summary>
        private void ReadHandlers(string configFile)
        {
            var doc = new XmlDocument();
            doc.Load(configFile);
            foreach (XmlElement add in doc.SelectNodes("/configuration/system.webServer/handlers/add|/configuration/system.web/httpHandlers/add"))
            {
                string path = add.GetAttribute("path").TrimStart('/', '~');
                Type type = Type.GetType(add.GetAttribute("type"), true);
                handlers[path] = type;
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    string[] lines = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] requestLine = lines[0].Split(' ');
                    var headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                    }
                    string target = requestLine.Length > 1 ? requestLine[1] : "/";
                    int q = target.IndexOf('?');
                    string path = q < 0 ? target : target.Substring(0, q);
                    string query = q < 0 ? "" : target.Substring(q + 1);

                    Type handlerType;
                    if (!handlers.TryGetValue(path.TrimStart('/'), out handlerType))
                    {
                        WriteResponse(stream, "404 Not Found", "");
                        return;
                    }
                    bool upgrade = (headers["Upgrade"] ?? "").Equals("websocket", StringComparison.OrdinalIgnoreCase)
                        && headers["Sec-WebSocket-Key"] != null;
                    var pending = new PendingUpgrade { IsUpgrade = upgrade };
                    var output = new StringWriter();
                    var context = new HttpContext(new HttpRequest("", "http://" + (headers["Host"] ?? "localhost") + path, query), new HttpResponse(output));
                    context.Items[PendingUpgrade.Key] = pending;
                    var handler = (IHttpHandler)Activator.CreateInstance(handlerType);
                    handler.ProcessRequest(context);

                    if (pending.Handler == null)
                    {
                        WriteResponse(stream, "200 OK", output.ToString());
                        return;
                    }
                    string accept;
                    using (SHA1 sha1 = SHA1.Create())
                    {
                        accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(headers["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    }
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    pending.Handler.Run(stream, new AspNetWebSocketContext { QueryString = HttpUtility.ParseQueryString(query) });
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("connection: " + ex.Message);
            }
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                head.Append((char)b);
            }
            return head.ToString(0, head.Length - 4);
        }

        private static void WriteResponse(Stream stream, string status, string body)
        {
            byte[] content = Encoding.UTF8.GetBytes(body);
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }
    }
}
