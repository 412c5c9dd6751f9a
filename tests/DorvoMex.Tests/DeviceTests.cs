using System;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Devices: the players' state list shows a player placed at the admin's starting level.</summary>
    [Collection("host")]
    public class DeviceTests
    {
        private readonly HostFixture host;

        public DeviceTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void PlayerAtTheStartingLevelIsListed()
        {
            TVToolsLocalDatabase db = Admin.Db();
            // The schedule level whose level is 0 is the root.
            int root = db.getScheduleLevelsListSQL(0, null).Find(l => l.level == 0).compteur;
            string name = "player" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // A unique name, so the Contains check below can only match this player.
            db.TELREVEXComputerdAddSQL(new TVTComputer { PCName = name, machineCode = name, Level = root, dateCommande = DateTime.Today, dateFinGarantie = DateTime.Today }, 0);
            // The player sits at this level, inside the admin's range.
            var admin = new Admin(host, u => u.startingLevel = root);

            string listed = admin.Post("gereEtatDiffuseurs?level=0", new { });

            Assert.Contains(name, listed);
        }
    }
}
