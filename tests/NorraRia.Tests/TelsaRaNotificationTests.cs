using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

namespace NorraRia.Tests
{
    public class TelsaRaNotificationTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public TelsaRaNotificationTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task FaultReportedIsListedUntilClosed()
        {
            // A random booking element keeps this test's faults apart from others in the shared
            // database. That is why [0] is this fault and why the list can fall to 0.
            int bookingElt = Random.Shared.Next(100000, 900000);
            HttpClient client = await _app.SignedInClientAsync();

            HttpResponseMessage form = await client.PostAsJsonAsync("/api/v1/Notification/PageFaultForm", new { BookingElt = bookingElt, RoomId = 12, Description = "screen off", ReportedBy = "desk" });
            Assert.Equal(HttpStatusCode.OK, form.StatusCode);
            JsonElement list = await client.GetFromJsonAsync<JsonElement>($"/api/v1/Notification?bookingElt={bookingElt}");
            JsonElement fault = list.GetProperty("PageFaults")[0];
            Assert.Equal("screen off", fault.GetProperty("Description").GetString());

            // The fault is closed by the Id the list returned, and once closed it must drop out of
            // the list.
            HttpResponseMessage close = await client.PostAsync($"/api/v1/Notification/PageFaultClose?id={fault.GetProperty("Id").GetInt32()}", null);
            Assert.Equal(HttpStatusCode.OK, close.StatusCode);
            list = await client.GetFromJsonAsync<JsonElement>($"/api/v1/Notification?bookingElt={bookingElt}");
            Assert.Equal(0, list.GetProperty("PageFaults").GetArrayLength());

            // An id this test never created must answer NotFound, not OK.
            HttpResponseMessage unknown = await client.PostAsync("/api/v1/Notification/PageFaultClose?id=999999999", null);
            Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        }
    }
}
