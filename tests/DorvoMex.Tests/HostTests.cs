using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;

namespace DorvoMex.Tests
{
    [Collection("host")]
    public class HostTests
    {
        private readonly HostFixture host;

        public HostTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void StartWritesConfigXmlFromWebConfigSettings()
        {
            // One request first, so the application has served and written its files before they
            // are read.
            host.Client.GetAsync("api/PreparationApi/ping").Wait();

            string appDir = Path.Combine(host.RepoDir, "DorvoMex", "src", "DorvoMex");
            XElement config = XElement.Load(Path.Combine(appDir, "config.xml"));
            XElement machine = XElement.Load(Path.Combine(appDir, "machine.config"));
            // The expected folder is the value of the applicationDir key in machine.config.
            string applicationDir = machine.Elements("add").First(e => (string)e.Attribute("key") == "applicationDir").Attribute("value").Value;

            Assert.Equal(applicationDir, (string)config.Element("applicationDir"));
            Assert.Equal("dorvomex.pfx", (string)config.Element("pfxName"));
        }

        [Fact]
        public void EveryRequestIsNotedInTheAuthLog()
        {
            host.Client.GetAsync("api/PreparationApi/ping").Wait();

            XElement machine = XElement.Load(Path.Combine(host.RepoDir, "DorvoMex", "src", "DorvoMex", "machine.config"));
            string applicationDir = machine.Elements("add").First(e => (string)e.Attribute("key") == "applicationDir").Attribute("value").Value;
            // logAuth.txt lives in that applicationDir; each request is written as "uri=<action>
            // method=<verb>".
            Assert.Contains("uri=ping method=GET", File.ReadAllText(Path.Combine(applicationDir, "logAuth.txt")));
        }

        [Fact]
        public void PreflightIsAnsweredOnlyForAListedOrigin()
        {
            var listed = new HttpRequestMessage(HttpMethod.Options, "api/PreparationApi/LoginS");
            // The Origin header carries no trailing slash, so the base URL is trimmed to match
            // what the server echoes back.
            listed.Headers.Add("Origin", HostFixture.BaseUrl.TrimEnd('/'));
            var other = new HttpRequestMessage(HttpMethod.Options, "api/PreparationApi/LoginS");
            other.Headers.Add("Origin", "http://elsewhere.example");

            HttpResponseMessage listedResponse = host.Client.SendAsync(listed).Result;
            HttpResponseMessage otherResponse = host.Client.SendAsync(other).Result;

            Assert.Equal(HttpStatusCode.OK, listedResponse.StatusCode);
            Assert.Equal(HostFixture.BaseUrl.TrimEnd('/'), listedResponse.Headers.GetValues("Access-Control-Allow-Origin").Single());
            // An unlisted origin only loses the header; its status code is not checked.
            Assert.False(otherResponse.Headers.Contains("Access-Control-Allow-Origin"));
        }
    }
}
