using System.Net.Http.Json;
using System.Text.Json;

namespace NorraRia.Tests
{
    public class ScheduleTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public ScheduleTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task ScheduleOfTheWeekOfADeviceIsReadFromItsScheduleLevel()
        {
            int id = Random.Shared.Next(100000, 900000);
            // The id goes into compteurEVW, which is what the deviceId query parameter is matched
            // against.
            _app.Scalar("INSERT INTO Computers (PCName, Level, compteurEVW, ScheduleLevelFullPath) VALUES (@name, 1, @id, 'Hall')", ("@name", "player" + id), ("@id", id));
            // The schedule is read from medias/Schedules/<ScheduleLevelFullPath>/schedule.xml, so
            // the folder name must equal the path stored for the device.
            string dir = Path.Combine(_app.DataDir, "medias", "Schedules", "Hall");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "schedule.xml"), "<?xml version=\"1.0\"?><TVToolsSchedule><myparam><cycleMode>1</cycleMode></myparam>"
                + "<Items><TVToolsScheduleItem><type>2</type><name>news</name><Id>5</Id></TVToolsScheduleItem></Items></TVToolsSchedule>");
            HttpClient client = _app.CreateClient();

            JsonElement week = await client.GetFromJsonAsync<JsonElement>($"/api/schedule/getScheduleOfTheWeek?deviceId={id}");
            Assert.True(week.GetProperty("validated").GetBoolean());
            Assert.Equal("player" + id, week.GetProperty("deviceName").GetString());
            JsonElement item = week.GetProperty("defaultSchedule").GetProperty("data").GetProperty("items")[0];
            Assert.Equal("news", item.GetProperty("name").GetString());
        }

        [Fact]
        public async Task UnknownDeviceIsRefused()
        {
            HttpClient client = _app.CreateClient();
            // An unknown device gets 400 Bad Request, not 404.
            HttpResponseMessage response = await client.GetAsync("/api/schedule/getScheduleOfTheWeek?deviceId=999999999");
            Assert.Equal(System.Net.HttpStatusCode.BadRequest, response.StatusCode);
        }
    }
}
