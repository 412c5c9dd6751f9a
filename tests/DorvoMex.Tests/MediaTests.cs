using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaviZo.sources;

namespace DorvoMex.Tests
{
    /// <summary>Media library: a picture uploaded to the media folder beside the library ("mediasbis") is stored there under the answered URL's name;
    /// a folder made in the library takes a picture uploaded in chunks, lists it after its refresh, and serves it and its thumbnail.</summary>
    [Collection("host")]
    public class MediaTests
    {
        private readonly HostFixture host;

        public MediaTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void UploadedPictureIsStoredUnderTheAnsweredName()
        {
            var admin = new Admin(host);
            byte[] picture = Encoding.ASCII.GetBytes("GIF89a-test-picture");
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(picture);
            file.Headers.ContentType = new MediaTypeHeaderValue("image/gif");
            form.Add(file, "file", "logo.gif");
            var request = new HttpRequestMessage(HttpMethod.Post, "api/PreparationApi/UploadFileMediasBis") { Content = form };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", admin.Token);

            HttpResponseMessage response = host.Client.SendAsync(request).Result;
            string url = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(response.Content.ReadAsStringAsync().Result);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith(HostFixture.BaseUrl + "mediasbis/", url);
            string stored = Path.Combine(host.RepoDir, "013_DorvoMex", "data", "mediasbis", url.Substring(url.LastIndexOf('/') + 1));
            Assert.Equal(picture, File.ReadAllBytes(stored));
        }

        [Fact]
        public void PictureUploadedInChunksIntoANewFolderIsListedAndServed()
        {
            // the library's root and the user's starting folder under it (the README's first administrator)
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 1);
            if (root == 0) root = db.createMediaItems(0, 1, 1, 0, "Medias", "", 0, 0).compteur;
            string home = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int homeId = db.createMediaItems(root, 1, 1, 0, home, home, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelVideos = homeId; u.webAccessRights = 1 << 20; u.faitArgument(); });
            byte[] picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            string guid = Guid.NewGuid().ToString("N");

            int folder = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMediaDirectory?type=0&name=Clips&rootLevel=" + homeId)));
            string uploaded = "";
            for (int i = 0; i < 2; i++)
            {
                var form = new MultipartFormDataContent();
                form.Add(new StringContent(JsonConvert.SerializeObject(new { Index = i, TotalCount = 2, FileSize = picture.Length, FileName = "pic.png", FileType = "image/png", FileGuid = guid })), "chunkMetadata");
                form.Add(new ByteArrayContent(picture, i * 40, i == 0 ? 40 : picture.Length - 40), "file", "blob");
                uploaded = Send(new HttpRequestMessage(HttpMethod.Post, "api/PreparationApi/UploadFile?dirID=" + folder) { Content = form }, admin.Token).Content.ReadAsStringAsync().Result;
            }
            string refreshed = JsonConvert.DeserializeObject<string>(admin.Post("updateMediasInDirectory?level=" + folder, null));
            JArray listing = JArray.Parse(admin.Get("searchMedias1?type=0&search=&level=" + folder));
            string file = "api/PreparationApi/getFile2?fileName=TVTCloud:/Medias/videos/" + home + "/Clips/pic.png&thumb=";
            HttpResponseMessage got = Send(new HttpRequestMessage(HttpMethod.Get, file + "false"), admin.Token);
            HttpResponseMessage thumb = Send(new HttpRequestMessage(HttpMethod.Get, file + "true"), admin.Token);

            Assert.Equal("pic.png", (string)JArray.Parse(uploaded)[0]["text"]);
            Assert.Equal("OK", refreshed);
            Assert.Equal("pic.png", (string)Assert.Single(listing)["text"]);
            Assert.Equal(picture, got.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal(HttpStatusCode.OK, thumb.StatusCode);
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, thumb.Content.ReadAsByteArrayAsync().Result.Take(2));
        }

        private HttpResponseMessage Send(HttpRequestMessage request, string token)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return host.Client.SendAsync(request).Result;
        }
    }
}
