using System;
using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Schedules: a schedule level under the admin's starting level is renamed, and the database holds the new name;
    /// a level in a non-daily mode takes its schedule.</summary>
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
            // The level-0 row is the root. Its compteur becomes the admin's starting level, so the
            // new sub-level lies under it.
            int root = all.Find(l => l.level == 0).compteur;
            int level = db.ScheduleLevelsAddSubLevelSQL(0, root, "hall", "", 0);
            var admin = new Admin(host, u => u.startingLevel = root);

            string answer = admin.Post("renameScheduleLevel", new { id = level, newName = "entrance hall" });

            Assert.Equal("\"OK\"", answer);
            Assert.Equal("entrance hall", db.getScheduleLevelsListSQL(0, null, level)[0].name);
        }

        [Fact]
        public void LevelInANonDailyModeTakesASchedule()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getScheduleLevelsListSQL(0, null).Find(l => l.level == 0).compteur;
            int level = db.ScheduleLevelsAddSubLevelSQL(0, root, "shop", "", 0);
            ScheduleLevels sl = db.getScheduleLevelsListSQL(0, null, level)[0];
            // masterMode is set before faitArgument and the update, so the stored row carries the
            // non-daily mode that addSchedule then sees.
            sl.masterMode = 1;   // one master schedule rather than one a day
            sl.faitArgument();
            db.ScheduleLevelsUpdateSQL(sl, 0);
            var admin = new Admin(host, u => u.startingLevel = root);

            string answer = admin.Post("addSchedule?scheduleLevelId=" + level + "&day=0", null);

            Assert.Equal("\"OK\"", answer);
            // The schedule is looked up under the fixed date and -2, not under day 0 of the
            // request.
            Assert.NotNull(db.trouveExactScheduleSQL(new DateTime(1900, 1, 1), -2, level));
        }
    }
}
