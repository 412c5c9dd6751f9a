using System.Xml.Linq;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Scheduling.Tasks;

namespace NorraRia.Tests
{
    public class RecordSetUpdateTaskTests
    {
        private const string Feed = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rss version=""2.0""><channel><title>News</title><link>http://127.0.0.1/</link><description>d</description>
<item><title>First</title><link>http://127.0.0.1/1</link><description>The first item of the feed</description><pubDate>Sat, 12 Dec 2026 10:00:00 GMT</pubDate></item>
<item><title>Second</title><link>http://127.0.0.1/2</link><description>The second item of the feed</description><pubDate>Sat, 12 Dec 2026 11:00:00 GMT</pubDate></item>
</channel></rss>";

        /// <summary>
        /// The scheduled RecordSet update: a RecordSet due (fetched an hour ago, every 30 minutes)
        /// is fetched from its source (served on 127.0.0.1) through the RSS pipeline into its cache.
        /// </summary>
        [Fact]
        public async Task DueRecordSetIsFetchedThroughThePipelineAndCached()
        {
            // The feed gets a unique file name. The server is stopped in finally so a failed
            // assert does not leave it listening.
            var (server, url) = LocalServer.Serve(Feed, $"feed-{Guid.NewGuid():N}.xml");
            try
            {
                using NorraRiaApp app = new NorraRiaApp();
                // LastFetch was an hour ago and UpdateFrequency is 30, so 60 minutes have passed
                // against 30 and the RecordSet is due.
                int id = Convert.ToInt32(app.Scalar("INSERT INTO RecordSetCache (SourceUrl, CachePath, LastFetch, RefCount, UpdateFrequency, Title, IsActive) VALUES (@url, 'c', @last, 1, 30, 'News', 1); SELECT SCOPE_IDENTITY();",
                    ("@url", url), ("@last", DateTime.Now.AddHours(-1))));

                using var scope = app.Services.CreateScope();
                var task = scope.ServiceProvider.GetRequiredService<RecordSetUpdateTask>();
                // SpecificRecordSetIds limits the run to this one row.
                var result = await task.ExecuteAsync("{\"SpecificRecordSetIds\":[" + id + "]}");

                Assert.True(result.Success, result.ResultSummary);
                Assert.Equal(1, result.ItemsSucceeded);
                Assert.Contains(result.DetailedLog, l => l.RecordSetId == id && l.ProcessedItems == 2);
                // The cache lands under DataDir/medias/misc/cache/rss/<id>/recordset.xml, with the
                // items kept in feed order.
                var items = XDocument.Load(Path.Combine(app.DataDir, "medias", "misc", "cache", "rss", id.ToString(), "recordset.xml")).Descendants("Item");
                Assert.Equal(new[] { "First", "Second" }, items.Select(i => (string)i.Element("Title")));
                var lastFetch = (DateTime)app.Scalar("SELECT LastFetch FROM RecordSetCache WHERE Id = @id", ("@id", id));
                // LastFetch must be moved to about now; five minutes of margin absorbs a slow run.
                Assert.True(lastFetch > DateTime.Now.AddMinutes(-5));
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// A due RecordSet whose source does not answer: the run fails and the RecordSet's failure count goes up.
        /// </summary>
        [Fact]
        public async Task RecordSetWhoseSourceFailsIsCountedAsFailed()
        {
            using NorraRiaApp app = new NorraRiaApp();
            // Nothing is started on this port, so the fetch cannot succeed.
            string url = $"http://127.0.0.1:{LocalServer.FreePort()}/gone-{Guid.NewGuid():N}.xml";
            int id = Convert.ToInt32(app.Scalar("INSERT INTO RecordSetCache (SourceUrl, CachePath, LastFetch, RefCount, UpdateFrequency, Title, IsActive, ConsecutiveFailures) VALUES (@url, 'c', @last, 1, 30, 'Gone', 1, 0); SELECT SCOPE_IDENTITY();",
                ("@url", url), ("@last", DateTime.Now.AddHours(-1))));

            using var scope = app.Services.CreateScope();
            var result = await scope.ServiceProvider.GetRequiredService<RecordSetUpdateTask>().ExecuteAsync("{\"SpecificRecordSetIds\":[" + id + "]}");

            Assert.False(result.Success);
            Assert.Equal(1, result.ItemsFailed);
            // The count starts at 0 and must be exactly 1 after a single failed run.
            Assert.Equal(1L, Convert.ToInt64(app.Scalar("SELECT ConsecutiveFailures FROM RecordSetCache WHERE Id = @id", ("@id", id))));
        }
    }
}
