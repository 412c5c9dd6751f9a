using System;
using System.IO;
using Newtonsoft.Json.Linq;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Playlists: an admin makes the playlist of a sub-user (genericCommand 4), and the database holds its masterDb item and the user's new level, the media folder its database file.</summary>
    [Collection("host")]
    public class PlaylistTests
    {
        private readonly HostFixture host;

        public PlaylistTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void PlaylistMadeForASubUserIsStored()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getScheduleLevelsListSQL(0, null).Find(l => l.level == 0).compteur;
            var admin = new Admin(host, u => u.startingLevel = root);
            string email = "pl" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
            var user = new TVTUser { Name = email, email = email, Admin = admin.User.Compteur, Password = new helper("", "", "").passwordHash("s3cret-Pass") };
            user.R.chargeRights("");
            user.rightString = user.R.saveRights();
            db.TVTUserAddSQL(user, 0);
            int userId = db.getTVTUserSQL(email).Compteur;

            JObject answer = JObject.Parse(admin.Post("genericCommand", new { com = 4, var1 = userId }));

            Assert.Equal("OK", (string)answer["command1"]);
            Assert.Equal("masterDb.xml", db.getMediaItemSQL((int)answer["var3"]).name);
            Assert.Equal((int)answer["var4"], db.getTVTUserSQL(email).startingLevel);
            // the template start.sh put in place (DorvoMex/masterdb.xml), copied
            Assert.Contains("Welcome", File.ReadAllText(Path.Combine(host.RepoDir, "DorvoMex", "data", "medias", "misc", "Databases", email, "PlayList", "masterDb.xml")));
        }
    }
}
