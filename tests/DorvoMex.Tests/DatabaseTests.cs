/*
 * Drives the app's database actions end to end, one fresh folder per test. Most tests create a
 * uniquely named folder item under the root through the core, log in an Admin whose starting
 * database level is that folder, and call createMasterDb. They then find the masterDb.xml item
 * under the level it answers and pass that item's id as databaseID to the export, import, insert
 * and update actions. Effects are checked in the masterDb.xml file the app writes under RepoDir's
 * DorvoMex/data/medias/misc/Databases/<folder>/<name>. The last test instead fills SQL tables over
 * its own connection and checks what CompaniesLevelsClear leaves.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Databases: a user with web-access bit 1 makes a master database under its database folder, exports it to Excel and imports the file back.</summary>
    [Collection("host")]
    public class DatabaseTests
    {
        /// <summary>
        /// Shared xUnit collection fixture for the "host" collection, so every test here talks to
        /// the same served app and database.
        /// </summary>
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
            // Eight hex characters of a new Guid give each run its own folder, and so its own file
            // path, in the shared database.
            string folderName = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int folder = db.createMediaItemsSQL(root, 5, 1, 0, folderName, folderName, 0, 0).compteur;
            // The setup runs before Admin stores the user, so the stored rights already hold this
            // folder as the database level; webAccessRights 2 is binary 10, only bit 1.
            var admin = new Admin(host, u => { u.startingLevelDatabase = folder; u.webAccessRights = 2; u.faitArgument(); });

            // The action answers a JSON string holding the new level's id, so it is deserialized
            // to a string and then parsed; a non-numeric answer throws FormatException and fails
            // the test.
            int made = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMasterDb?name=prices&rootLevel=" + folder)));
            // The database file is the item named masterDb.xml directly under that level; its
            // compteur is the databaseID the later actions take.
            int file = db.chercheMediaItemFromNameSQL("masterDb.xml", made, 5).compteur;
            // The export answers the download address as a JSON string, which is fetched through
            // the same client.
            string url = JsonConvert.DeserializeObject<string>(admin.Post("ExportDatabaseToExcel?databaseID=" + file, null));
            Assert.NotNull(url);
            byte[] excel = host.Client.GetByteArrayAsync(url).Result;
            // The downloaded bytes go back unchanged, as base64, with ext telling the import the
            // file is .xlsx.
            string imported = admin.Post("ImportDatabaseToExcel", new { databaseID = file, base64 = Convert.ToBase64String(excel), ext = ".xlsx" });

            // The answer is compared with its quotes because the action returns the JSON string
            // "OK".
            Assert.Equal("\"OK\"", imported);
            // the record of the template that start.sh put in place (DorvoMex/masterdb.xml)
            myXML back = new myXML().loadMyXML(Path.Combine(host.RepoDir, "DorvoMex", "data", "medias", "misc", "Databases", folderName, "prices", "masterDb.xml"));
            // Third field, first record: the template's value survives the export and import round
            // trip.
            Assert.Equal("Welcome", back.fields[2].records[0].val);
        }

        [Fact]
        public void DatabaseOfThirtyFieldsIsExportedToExcelAndImportedBack()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 5);
            string folderName = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int folder = db.createMediaItemsSQL(root, 5, 1, 0, folderName, folderName, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelDatabase = folder; u.webAccessRights = 2; u.faitArgument(); });
            int made = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMasterDb?name=wide&rootLevel=" + folder)));
            int file = db.chercheMediaItemFromNameSQL("masterDb.xml", made, 5).compteur;
            string path = Path.Combine(host.RepoDir, "DorvoMex", "data", "medias", "misc", "Databases", folderName, "wide", "masterDb.xml");
            myXML wide = new myXML().loadMyXML(path);
            // With the template's three fields, i runs from 3 to 29 and adds 27 fields named f3 to
            // f29, each with one record v3 to v29.
            for (int i = wide.fields.Count; i < 30; i++)
                wide.fields.Add(new myField { name = "f" + i, records = { new myRecord { val = "v" + i } } });
            // The wider file is saved in place before the export, so the export reads all 30
            // fields.
            wide.saveMyXML(path, false, false);

            string url = JsonConvert.DeserializeObject<string>(admin.Post("ExportDatabaseToExcel?databaseID=" + file, null));
            Assert.NotNull(url);
            byte[] excel = host.Client.GetByteArrayAsync(url).Result;
            string imported = admin.Post("ImportDatabaseToExcel", new { databaseID = file, base64 = Convert.ToBase64String(excel), ext = ".xlsx" });

            Assert.Equal("\"OK\"", imported);
            myXML back = new myXML().loadMyXML(path);
            // Index 29 is the last of the 30 fields, so its name and value show that no column was
            // lost.
            Assert.Equal("f29", back.fields[29].name);
            Assert.Equal("v29", back.fields[29].records[0].val);
        }

        [Fact]
        public void RecordWithAsManyFieldsAsColumnsIsInserted()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 5);
            string folderName = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int folder = db.createMediaItemsSQL(root, 5, 1, 0, folderName, folderName, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelDatabase = folder; u.webAccessRights = 2; u.faitArgument(); });
            int made = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMasterDb?name=prices&rootLevel=" + folder)));
            int file = db.chercheMediaItemFromNameSQL("masterDb.xml", made, 5).compteur;

            // three values for the template's three columns (id, order, Titre)
            var record = new { EmpId = "", fields = new[] { new { val = "", id = "" }, new { val = "Hello", id = "" }, new { val = "", id = "" } } };
            // The name is the folder-relative path of the database without its .xml extension.
            string answer = admin.Post("InsertOrder4?databaseID=" + file, new { name = folderName + "/prices/masterDb", type = 0, employees = new[] { record } });

            // A failed insert answers JSON null, which arrives as the text "null".
            Assert.NotEqual("null", answer);
            myXML back = new myXML().loadMyXML(Path.Combine(host.RepoDir, "DorvoMex", "data", "medias", "misc", "Databases", folderName, "prices", "masterDb.xml"));
            // The template's one record plus the inserted one gives two, so the new record sits at
            // index 1.
            Assert.Equal(2, back.fields[2].records.Count);
            Assert.Equal("Hello", back.fields[2].records[1].val);
        }

        [Fact]
        public void UpdateStoppedBeforeItsSaveIsNotAnsweredAsDone()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 5);
            string folderName = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int folder = db.createMediaItemsSQL(root, 5, 1, 0, folderName, folderName, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelDatabase = folder; u.webAccessRights = 2; u.faitArgument(); });
            int made = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMasterDb?name=prices&rootLevel=" + folder)));
            int file = db.chercheMediaItemFromNameSQL("masterDb.xml", made, 5).compteur;

            // the title of the template's record with a media picked for it: the template has no column 3 (the
            // media's date a master database keeps), so applying the row throws before the table is saved
            var record = new { EmpId = "1", fields = new[] { new { val = "1", id = "" }, new { val = "Hello", id = file.ToString() } } };
            string answer = admin.Post("UpdateOrder4?databaseID=" + file, new { name = folderName + "/prices/masterDb", type = 0, employees = new[] { record } });

            // "null" here means the update was not reported as done.
            Assert.Equal("null", answer);
            myXML back = new myXML().loadMyXML(Path.Combine(host.RepoDir, "DorvoMex", "data", "medias", "misc", "Databases", folderName, "prices", "masterDb.xml"));
            // The template's title is unchanged, which shows the file was not rewritten.
            Assert.Equal("Welcome", back.fields[2].records[0].val);
        }

        [Fact]
        public void RecordAskedByAnIdNoRowHasIsNotFound()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 5);
            string folderName = "shop" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int folder = db.createMediaItemsSQL(root, 5, 1, 0, folderName, folderName, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelDatabase = folder; u.webAccessRights = 2; u.faitArgument(); });
            // The template holds a single record, so id 2 matches no row.
            admin.Get("createMasterDb?name=prices&rootLevel=" + folder);
            // Built by hand because Admin.Get asserts a 200 answer and would fail on the expected
            // 404.
            var request = new HttpRequestMessage(HttpMethod.Get, "api/PreparationApi/OrderById?name=" + folderName + "/prices/masterDb&employeeId=2");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", admin.Token);

            Assert.Equal(HttpStatusCode.NotFound, host.Client.SendAsync(request).Result.StatusCode);
        }

        [Fact]
        public void ClearingOneCompanyKeepsTheDetailsAndLinksOfAnothersMedia()
        {
            TVToolsLocalDatabase db = Admin.Db();
            // Random.Next excludes its upper bound, so gone is at most int.MaxValue - 1 and at
            // least 1000000; kept = gone - 1 cannot overflow, and the two values are very unlikely
            // to match earlier rows.
            int gone = new Random().Next(1000000, int.MaxValue), kept = gone - 1;
            // The fourth argument takes gone or kept, the value that CompaniesLevelsClear is
            // called with below.
            int mediaGone = db.createMediaItemsSQL(0, 1, 1, gone, "gone", "gone.jpg", 0, 0).compteur;
            int mediaKept = db.createMediaItemsSQL(0, 1, 1, kept, "kept", "kept.jpg", 0, 0).compteur;
            int baseKept = db.createMediaItemsSQL(0, 5, 1, kept, "prices", "prices", 0, 0).compteur;
            // A raw connection is used so the four Rens tables can be created and filled directly.
            var c = new SqlConnection(db.myConnectionString);
            c.Open();
            foreach (string t in new[] { "RensDate", "RensNum", "RensString", "RensMemo" })
            {
                db.createTableSQL(ref c, t, "compteur");
                db.createFieldSQL(ref c, t, "numId", "INT");
                // Each table gets one row for each of the two media.
                new SqlCommand("INSERT INTO " + t + "([numId]) VALUES (" + mediaGone + "),(" + mediaKept + ");", c).ExecuteNonQuery();
            }
            db.masterDBKeywordsInsertSQL(new masterDBKeywords { databaseID = baseKept, dbKeyword = "k" + kept });
            // The keyword and the media link both belong to the kept base, so clearing gone must
            // leave them.
            db.createTELREVEXMediasDatabasesSQL(mediaKept, baseKept, false);

            db.CompaniesLevelsClear(gone, 1);

            // Of the two RensMemo rows only one may remain, the kept media's; only RensMemo is
            // checked.
            Assert.Equal(1, (int)new SqlCommand("SELECT COUNT(*) FROM RensMemo WHERE numId IN (" + mediaGone + "," + mediaKept + ");", c).ExecuteScalar());
            c.Close();
            // One keyword row and one link row must still be found for the kept company.
            Assert.Single(db.getmasterDBKeywordsSQL("k" + kept));
            Assert.Single(db.getTELREVEXMediasDatabasesSQL(mediaKept, baseKept, 2));
        }
    }
}
