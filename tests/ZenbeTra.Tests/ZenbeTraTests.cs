using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using QuaviZo.sources;

namespace ZenbeTra.Tests
{
    // Runs ZenbeTra's own Main on request files; the OpenAI calls go to the local stand-in
    // (stubs/OpenAI), started in this process on a free port of 127.0.0.1.
    public class ZenbeTraTests : IDisposable
    {
        static readonly string[] SignNames = { "Belier", "Taureau", "Gemeaux", "Cancer", "Lion", "Vierge",
            "Balance", "Scorpion", "Sagittaire", "Capricorne", "Verseau", "Poissons" };
        /// <summary>
        /// Static, so the server is started once per process, not once per test instance.
        /// </summary>
        static string baseUrl;
        readonly string dir;

        public ZenbeTraTests()
        {
            StartStandIn();
            // Set before Main runs so its OpenAI calls go to the local server.
            Environment.SetEnvironmentVariable("OPENAI_BASE_URL", baseUrl);
            dir = Path.Combine(Path.GetTempPath(), "zenbetra-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static void StartStandIn()
        {
            if (baseUrl != null) return;
            int port = LocalServer.FreePort();
            Assembly standIn = Assembly.Load("OpenAIStandIn");
            string[] args = { "--urls", "http://127.0.0.1:" + port };
            // Main blocks while serving, so it runs on the thread pool.
            Task.Run(() => standIn.EntryPoint.Invoke(null, new object[] { args }));
            // Up to 100 tries 100 ms apart, about 10 s; after that it goes on without a
            // connection.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connect means the port is listening.
                    using (TcpClient c = new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            baseUrl = "http://127.0.0.1:" + port + "/v1";
        }

        static void RunZenbeTra(string request)
        {
            // Main is static and non-public, hence the binding flags.
            MethodInfo main = Assembly.Load("ZenbeTra").GetType("ZenbeTra.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            // The only argument is the request file's path.
            main.Invoke(null, new object[] { new[] { request } });
        }

        string WriteHoroscope(int count)
        {
            string file = Path.Combine(dir, "horo.xml");
            string xml = "<Horoscope>";
            for (int i = 0; i < count; i++)
            {
                // Three sentences per sign; the expected summary keeps the first two. SignNames
                // holds 12 names, so count above 12 throws.
                xml += "<Sign><name>" + SignNames[i] + "</name><text>" + SignNames[i] + " avance. Une porte s'ouvre. Tout le reste attend.</text>"
                    + "<text1>Amour calme.Citation: rien.</text1></Sign>";
            }
            File.WriteAllText(file, xml + "</Horoscope>");
            return file;
        }

        string WriteRequest(int com, string horoFile)
        {
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            p.com = com;
            p.command1 = horoFile;
            p.command2 = Path.Combine(dir, "out.xml");
            p.command3 = "sk-test-key";
            string request = Path.Combine(dir, "request.xml");
            p.write(request);
            return request;
        }

        TVTAwesomiumParams ReadAnswer()
        {
            // The answer goes beside the request with "_answer" added: request.xml gives
            // request_answer.xml.
            return new TVTAwesomiumParams().load(Path.Combine(dir, "request_answer.xml"));
        }

        [Fact]
        public void HoroscopeRequestWritesTwelveSummaries()
        {
            RunZenbeTra(WriteRequest(1, WriteHoroscope(12)));

            Assert.Equal("OK", ReadAnswer().command10);
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "out.xml"));
            XmlNodeList signs = doc.SelectNodes("/Horoscope/Sign");
            Assert.Equal(12, signs.Count);
            for (int i = 0; i < 12; i++)
            {
                Assert.Equal(SignNames[i], signs[i]["name"].InnerText);
                Assert.Equal(SignNames[i] + " avance. Une porte s'ouvre.", signs[i]["text"].InnerText);
            }
        }

        [Fact]
        public void OtherCommandAnswersUnknownCommand()
        {
            RunZenbeTra(WriteRequest(2, WriteHoroscope(12)));

            Assert.Equal("Error : unknown command", ReadAnswer().command10);
            // On an unknown command no output file is written.
            Assert.False(File.Exists(Path.Combine(dir, "out.xml")));
        }

        [Fact]
        public void HoroscopeWithFewerThanTwelveSignsIsRefused()
        {
            RunZenbeTra(WriteRequest(1, WriteHoroscope(11)));

            // Eleven signs are refused with this exact message and no output file.
            Assert.Equal("Error: count != 12! count = 11", ReadAnswer().command10);
            Assert.False(File.Exists(Path.Combine(dir, "out.xml")));
        }
    }
}
