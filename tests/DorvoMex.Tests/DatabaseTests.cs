using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Databases: a user with web-access bit 1 makes a master database under its database folder, exports it to Excel and imports the file back.</summary>
    [Collection("host")]
    public class DatabaseTests
    {
        private readonly HostFixture host;

        public DatabaseTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void MasterDatabaseIsMadeExportedToExcelAndImportedBack()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 5);
            string folderName = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int folder = db.createMediaItemsSQL(root, 5, 1, 0, folderName, folderName, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelDatabase = folder; u.webAccessRights = 2; u.faitArgument(); });
            // the template the new master database copies: id and order, then one field with one record
            string template = Path.Combine(host.RepoDir, "013_DorvoMex", "data", "medias", "misc", "Databases", "_default");
            Directory.CreateDirectory(template);
            var xml = new myXML { fields = new List<myField>() };
            foreach (string field in new[] { "id", "order", "product" })
                xml.fields.Add(new myField { name = field, records = new List<myRecord> { new myRecord { val = field == "product" ? "coffee" : "1" } } });
            xml.saveMyXML(Path.Combine(template, "masterdb.xml"), false, false);

            int made = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMasterDb?name=prices&rootLevel=" + folder)));
            int file = db.chercheMediaItemFromNameSQL("masterDb.xml", made, 5).compteur;
            string url = JsonConvert.DeserializeObject<string>(admin.Post("ExportDatabaseToExcel?databaseID=" + file, null));
            Assert.NotNull(url);
            byte[] excel = host.Client.GetByteArrayAsync(url).Result;
            string imported = admin.Post("ImportDatabaseToExcel", new { databaseID = file, base64 = Convert.ToBase64String(excel), ext = ".xlsx" });

            Assert.Equal("\"OK\"", imported);
            myXML back = new myXML().loadMyXML(Path.Combine(template, "..", folderName, "prices", "masterDb.xml"));
            Assert.Equal("coffee", back.fields[2].records[0].val);
        }
    }
}
