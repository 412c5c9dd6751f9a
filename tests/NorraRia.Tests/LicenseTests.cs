using System.Net.Http.Json;
using System.Text.Json;

namespace NorraRia.Tests
{
    /// <summary>
    /// The licence check counts the sessions of a level against licences.xml (quota + 5).
    /// </summary>
    public class LicenseTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public LicenseTests(NorraRiaApp app)
        {
            _app = app;
        }

        private void WriteLicences(string command6)
        {
            // licences.xml is read from this folder under the data directory.
            string dir = Path.Combine(_app.DataDir, "prive", "dotnet", "TVTSchedulerScanner");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "licences.xml");
            // command6 holds level,quota pairs separated by ¤.
            File.WriteAllText(file, "<?xml version=\"1.0\"?>\n<GeneralParams><command6>" + command6 + "</command6></GeneralParams>");
            // Random seconds ahead of now give each write its own last-write time.
            File.SetLastWriteTime(file, DateTime.Now.AddSeconds(Random.Shared.Next(1, 100000)));
        }

        private async Task<JsonElement> CheckLimits(HttpClient client, int level)
        {
            HttpResponseMessage response = await client.PostAsync($"/License/checkLimits?level={level}", null);
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        [Fact]
        public async Task SessionsOverTheQuotaOfTheirLevelAreReported()
        {
            HttpClient client = _app.CreateClient();
            int level = 7;
            int first = Random.Shared.Next(100000, 900000);
            // Six sessions on level 7. Each Computers row ties the session id to the level before
            // sendState2 reports it on.
            for (int i = 0; i < 6; i++)
            {
                int id = first + i;
                _app.Scalar("INSERT INTO Computers (PCName, Level, compteurEVW) VALUES (@name, @level, @id)", ("@name", "player" + id), ("@level", level), ("@id", id));
                await client.PostAsync($"/sendState2?sessionId={id}&mes=on&mtype=0&companyId=1", null);
            }

            // Quota 10 + 5 = 15 allows the 6 sessions.
            WriteLicences("7,10¤8,1");
            JsonElement under = await CheckLimits(client, level);
            Assert.True(under.GetProperty("Success").GetBoolean());
            Assert.Equal("ok", under.GetProperty("Data").GetString());

            // Quota 0 + 5 = 5 is under the 6 sessions, so level 7 is over.
            WriteLicences("7,0¤8,1");
            JsonElement over = await CheckLimits(client, level);
            Assert.False(over.GetProperty("Success").GetBoolean());
            Assert.Contains("too many devices for level 7", over.GetProperty("Error").GetString());

            // Stopping the sessions keeps them out of later counts of level 7.
            for (int i = 0; i < 6; i++) await client.PostAsync($"/StopSession?sessionID={first + i}", null);
        }

        [Fact]
        public async Task LevelZeroIsRefused()
        {
            HttpClient client = _app.CreateClient();
            HttpResponseMessage response = await client.PostAsync("/License/checkLimits?level=0", null);
            // Level 0 is rejected as a bad request before any count.
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, response.StatusCode);
        }
    }
}
