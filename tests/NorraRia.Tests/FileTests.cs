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
            HttpResponseMessage save = await client.PostAsJsonAsync("/api/File/saveFile", new { Path = "matruVTV\\shows\\note.xml", Content = "<show>1</show>" });
            Assert.True(save.IsSuccessStatusCode);
            Assert.True(File.Exists(Path.Combine(_app.DataDir, "medias", "shows", "note.xml")));

            HttpResponseMessage load = await client.PostAsync("/api/File/loadFile?path=" + Uri.EscapeDataString("matruVTV\\shows\\note.xml"), null);
            JsonElement body = await load.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal("<show>1</show>", body.GetProperty("content").GetString());
        }

        [Fact]
        public async Task MissingFileIsNotFound()
        {
            HttpClient client = _app.CreateClient();
            HttpResponseMessage load = await client.PostAsync("/api/File/loadFile?path=" + Uri.EscapeDataString("matruVTV\\none.xml"), null);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, load.StatusCode);
        }
    }
}
