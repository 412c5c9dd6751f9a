namespace NorraRia.Tests
{
    public class RecordSetCleanupTests
    {
        [Fact]
        public void ExpiredTemporaryRecordSetsAreRemovedWhenTheAppStarts()
        {
            using NorraRiaApp app = new NorraRiaApp();
            string url = "http://127.0.0.1/feed-" + Guid.NewGuid().ToString("N");
            // Only the expired row with RefCount -1 may go. The one that has not expired yet and
            // the expired one with RefCount 2 must stay.
            app.Scalar("INSERT INTO RecordSetCache (SourceUrl, CachePath, RefCount, ExpiresAt) VALUES (@url, 'c', -1, @past)", ("@url", url + "/old"), ("@past", DateTime.Now.AddHours(-1)));
            app.Scalar("INSERT INTO RecordSetCache (SourceUrl, CachePath, RefCount, ExpiresAt) VALUES (@url, 'c', -1, @future)", ("@url", url + "/new"), ("@future", DateTime.Now.AddHours(5)));
            app.Scalar("INSERT INTO RecordSetCache (SourceUrl, CachePath, RefCount, ExpiresAt) VALUES (@url, 'c', 2, @past)", ("@url", url + "/used"), ("@past", DateTime.Now.AddHours(-1)));

            app.CreateClient();

            Assert.Equal(0L, Convert.ToInt64(app.Scalar("SELECT COUNT(*) FROM RecordSetCache WHERE SourceUrl = @url", ("@url", url + "/old"))));
            Assert.Equal(1L, Convert.ToInt64(app.Scalar("SELECT COUNT(*) FROM RecordSetCache WHERE SourceUrl = @url", ("@url", url + "/new"))));
            Assert.Equal(1L, Convert.ToInt64(app.Scalar("SELECT COUNT(*) FROM RecordSetCache WHERE SourceUrl = @url", ("@url", url + "/used"))));
        }
    }
}
