/*
 * Drives the scheduler endpoints through the shared host's HTTP client: loads the index page, then
 * posts form fields to insert, update and delete one time block, checking the returned partial
 * markup after each step. The steps must run in this order, since update, detail and delete all
 * address the id 1 the insert produced.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TVTUploader.Tests {
    [Collection("host")]
    public class SchedulerControllerTests {
        UploaderHost host;

        public SchedulerControllerTests(UploaderHost host) {
            this.host = host;
        }

        /// <summary>
        /// The kv array must hold alternating name and value strings; each name is prefixed, so
        /// ("cmd","insert") posts Scheduler_cmd=insert.
        /// </summary>
        static async Task<string> Post(HttpClient c, params string[] kv) {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < kv.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>("Scheduler_" + kv[i], kv[i + 1]));
            return await (await c.PostAsync("/Scheduler/SchedulerPartial", new FormUrlEncodedContent(fields))).Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task AddEditDeleteATimeBlock() {
            HttpClient c = host.Client();
            Assert.Contains("id=\"Scheduler\"", await c.GetStringAsync("/Scheduler/Index1"));

            string added = await Post(c, "cmd", "insert", "start", "09:00", "end", "10:00");
            Assert.Contains("name=\"Scheduler_id\" value=\"1\"", added);
            Assert.Contains("value=\"09:00\"", added);

            string edited = await Post(c, "cmd", "update", "id", "1", "start", "09:30", "end", "11:00");
            Assert.Contains("value=\"11:00\"", edited);
            // The old end time's absence shows the update replaced block 1 rather than adding
            // another.
            Assert.DoesNotContain("value=\"10:00\"", edited);
            Assert.Contains("Time block 1", await c.GetStringAsync("/Scheduler/SchedulerPartialDetail?ID=1"));
            Assert.True((await c.GetAsync("/Scheduler/ExternalEditFormEdit?tid=1")).IsSuccessStatusCode);

            string deleted = await Post(c, "cmd", "delete", "id", "1");
            Assert.DoesNotContain("name=\"Scheduler_id\" value=\"1\"", deleted);
        }
    }
}
