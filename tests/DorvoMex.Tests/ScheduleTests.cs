using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Schedules: a schedule level under the admin's starting level is renamed, and the database holds the new name.</summary>
    [Collection("host")]
    public class ScheduleTests
    {
        private readonly HostFixture host;

        public ScheduleTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void RenamedScheduleLevelIsStoredUnderTheNewName()
        {
            TVToolsLocalDatabase db = Admin.Db();
            List<ScheduleLevels> all = db.getScheduleLevelsListSQL(0, null);
            int root = all.Find(l => l.level == 0).compteur;
            int level = db.ScheduleLevelsAddSubLevelSQL(0, root, "hall", "", 0);
            var admin = new Admin(host, u => u.startingLevel = root);

            string answer = admin.Post("renameScheduleLevel", new { id = level, newName = "entrance hall" });

            Assert.Equal("\"OK\"", answer);
            Assert.Equal("entrance hall", db.getScheduleLevelsListSQL(0, null, level)[0].name);
        }
    }
}
