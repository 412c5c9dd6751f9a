using System.Net.Http.Json;
using System.Text.Json;

namespace NorraRia.Tests
{
    public class FileTests : IClassFixture<NorraRiaApp>
    {
        private readonly NorraRiaApp _app;

        public FileTests(NorraRiaApp app)
        {
            _app = app;
        }

        [Fact]
        public async Task FileSavedThroughApiFileIsLoadedBack()
        {
            HttpClient client = _app.CreateClient();
            // The matruVTV\ prefix maps to the medias folder: matruVTV\shows\note.xml is written
            // as <DataDir>/medias/shows/note.xml.
            HttpResponseMessage save = await client.PostAsJsonAsync("/api/File/saveFile", new { Path = "matruVTV\\shows\\note.xml", Content = "<show>1</show>" });
            Assert.True(save.IsSuccessStatusCode);
            Assert.True(File.Exists(Path.Combine(_app.DataDir, "medias", "shows", "note.xml")));

            HttpResponseMessage load = await client.PostAsync("/api/File/loadFile?path=" + Uri.EscapeDataString("matruVTV\\shows\\note.xml"), null);
            JsonElement body = await load.Content.ReadFromJsonAsync<JsonElement>();
            // The answer's content property holds the file text.
            Assert.Equal("<show>1</show>", body.GetProperty("content").GetString());
        }

        [Fact]
        public async Task MissingFileIsNotFound()
        {
            HttpClient client = _app.CreateClient();
            HttpResponseMessage load = await client.PostAsync("/api/File/loadFile?path=" + Uri.EscapeDataString("matruVTV\\none.xml"), null);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, load.StatusCode);
        }

        [Fact]
        public async Task ImportantMailCopiesMediasToMediasBisAndRefusesOthers()
        {
            HttpClient client = _app.CreateClient();
            string medias = Path.Combine(_app.DataDir, "medias");
            Directory.CreateDirectory(Path.Combine(medias, "shows"));
            File.WriteAllText(Path.Combine(medias, "mail.txt"), "1");
            File.WriteAllText(Path.Combine(medias, "shows", "mail 2.txt"), "2");
            File.WriteAllText(Path.Combine(_app.DataDir, "secret.txt"), "3");

            // The names are accepted with or without a slash after "TVTCloud:". The %20 is escaped
            // once more, so the server has to decode it twice to reach "mail 2.txt".
            foreach (string name in new[] { "TVTCloud:Medias/mail.txt", "TVTCloud:/Medias/shows/mail%202.txt" })
            {
                HttpResponseMessage ok = await client.PostAsync("/api/File/importantMail?filename=" + Uri.EscapeDataString(name), null);
                Assert.True(ok.IsSuccessStatusCode);
            }
            // Copies land flat in mediasbis, beside medias, with no shows subfolder.
            Assert.Equal("1", File.ReadAllText(Path.Combine(medias + "bis", "mail.txt")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(medias + "bis", "mail 2.txt")));

            // An absolute path after the prefix points outside medias. It is refused and nothing
            // is copied.
            HttpResponseMessage outside = await client.PostAsync("/api/File/importantMail?filename=" + Uri.EscapeDataString("TVTCloud:Medias/" + Path.Combine(_app.DataDir, "secret.txt")), null);
            Assert.False(outside.IsSuccessStatusCode);
            Assert.False(File.Exists(Path.Combine(medias + "bis", "secret.txt")));
        }
    }
}
