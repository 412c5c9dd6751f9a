/*
 * Checks the device session endpoints and the statistics cleanup service against the shared app's
 * database. One test walks a random session id through start, state report and stop with
 * unauthenticated posts, and reads the DeviceStates row after each step. Another seeds two
 * statsDiffs rows of different ages and calls the cleanup service from a DI scope. The last posts
 * a state for a session id that has no entry and checks the exact refusal text.
 */
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Interfaces;

namespace NorraRia.Tests
{
    public class SessionTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public SessionTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task SessionStartedStateSentAndStoppedIsReadBackFromTheDatabase()
        {
            // A plain client with no bearer token: these endpoints answer without sign-in.
            HttpClient client = _app.CreateClient();
            // A random id in 100000–899999 keeps this session's DeviceStates row apart from other
            // tests' rows.
            int id = Random.Shared.Next(100000, 900000);

            HttpResponseMessage start = await client.PostAsync($"/StartSession?sessionID={id}&deviceType=0&companyID=3", null);
            // The start answer is compared as exact text. The new row's CompanyId must equal the
            // companyID query value.
            Assert.Equal("7", await start.Content.ReadAsStringAsync());
            Assert.Equal(3L, Convert.ToInt64(_app.Scalar("SELECT CompanyId FROM DeviceStates WHERE DeviceId = @id", ("@id", id))));

            // mes is URL-encoded; the stored CurrentState is the decoded text "playing show 1".
            HttpResponseMessage state = await client.PostAsync($"/sendState2?sessionId={id}&mes=playing%20show%201&mtype=0&companyId=3", null);
            // Only the beginning of the state answer is compared.
            Assert.StartsWith("2!98000000!201", await state.Content.ReadAsStringAsync());
            Assert.Equal("playing show 1", _app.Scalar("SELECT CurrentState FROM DeviceStates WHERE DeviceId = @id", ("@id", id)));

            HttpResponseMessage stop = await client.PostAsync($"/StopSession?sessionID={id}", null);
            Assert.True(stop.IsSuccessStatusCode);
            // Stopping deletes the session's row rather than flagging it, so the count is 0.
            Assert.Equal(0L, Convert.ToInt64(_app.Scalar("SELECT COUNT(*) FROM DeviceStates WHERE DeviceId = @id", ("@id", id))));
        }

        [Fact]
        public async Task StatisticsCleanupKeepsTheDaysAskedFor()
        {
            using IServiceScope scope = _app.Services.CreateScope();
            IStatisticsService statistics = scope.ServiceProvider.GetRequiredService<IStatisticsService>();
            int id = Random.Shared.Next(100000, 900000);
            // Two rows share the same diffId: mdbId 1 is 10 days old and mdbId 2 is 2 days old, so
            // the SUM below shows which rows survived.
            _app.Scalar("INSERT INTO statsDiffs (diffId, mdbId, mdbType, lastModified) VALUES (@id, 1, 0, @d)", ("@id", id), ("@d", DateTime.Now.AddDays(-10)));
            _app.Scalar("INSERT INTO statsDiffs (diffId, mdbId, mdbType, lastModified) VALUES (@id, 2, 0, @d)", ("@id", id), ("@d", DateTime.Now.AddDays(-2)));

            // Keeping 5 days drops the 10-day row and keeps the 2-day row, giving SUM 2. If both
            // survived the SUM would be 3. If neither survived, SUM is NULL, and Convert.ToInt64
            // throws on DBNull.
            Assert.True(await statistics.CleanupOldStatisticsAsync(5));

            Assert.Equal(2L, Convert.ToInt64(_app.Scalar("SELECT SUM(mdbId) FROM statsDiffs WHERE diffId = @id", ("@id", id))));
        }

        [Fact]
        public async Task StateOfAnUnknownSessionIsRefused()
        {
            HttpClient client = _app.CreateClient();
            HttpResponseMessage state = await client.PostAsync("/sendState1?sessionId=999999999&mes=x", null);
            // The unknown session id appears in the refusal text.
            Assert.Equal("no entry for session 999999999", await state.Content.ReadAsStringAsync());
        }
    }
}
