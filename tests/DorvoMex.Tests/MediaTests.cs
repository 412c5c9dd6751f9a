using System;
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
    /// <summary>Media library: a picture uploaded to the media folder beside the library ("mediasbis") is served at the answered URL;
    /// a folder made in the library takes a picture uploaded in chunks and a PDF, lists them after its refresh, and serves the picture
    /// and its thumbnail and counts the PDF's pages at the listed URLs.</summary>
    [Collection("host")]
    public class MediaTests
    {
        private readonly HostFixture host;

        public MediaTests(HostFixture host)
        {
            this.host = host;
        }

        [Fact]
        public void UploadedPictureIsServedAtTheAnsweredUrl()
        {
            var admin = new Admin(host);
            // The bytes are compared byte for byte below, so the file must be served unchanged.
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
            Assert.Equal(picture, host.Client.GetByteArrayAsync(url).Result);
        }

        [Fact]
        public void PictureUploadedInChunksAndAPdfIntoANewFolderAreListedAndServed()
        {
            // the library's root and the user's starting folder under it (the README's first administrator)
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 1);
            // The fixture makes only the type 5 root, so the media root (type 1) is created here
            // when it is missing.
            if (root == 0) root = db.createMediaItems(0, 1, 1, 0, "Medias", "", 0, 0).compteur;
            string home = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int homeId = db.createMediaItems(root, 1, 1, 0, home, home, 0, 0).compteur;
            // 1 << 20 = 1048576, bit 20 of the web-access rights. The starting folder is this
            // test's home.
            var admin = new Admin(host, u => { u.startingLevelVideos = homeId; u.webAccessRights = 1 << 20; u.faitArgument(); });
            // The chunking below needs this picture to be longer than 40 bytes.
            byte[] picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            // Both chunks carry the same FileGuid, so the server joins them into one file.
            string guid = Guid.NewGuid().ToString("N");

            // The answer is a JSON string holding the new folder's id.
            int folder = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMediaDirectory?type=0&name=Clips&rootLevel=" + homeId)));
            string uploaded = "";
            for (int i = 0; i < 2; i++)
            {
                var form = new MultipartFormDataContent();
                form.Add(new StringContent(JsonConvert.SerializeObject(new { Index = i, TotalCount = 2, FileSize = picture.Length, FileName = "pic.png", FileType = "image/png", FileGuid = guid })), "chunkMetadata");
                // Chunk 0 is bytes 0..39; chunk 1 starts at offset 40 and takes the rest. For a
                // 70-byte picture that is 40 + 30 bytes.
                form.Add(new ByteArrayContent(picture, i * 40, i == 0 ? 40 : picture.Length - 40), "file", "blob");
                // Only the answer to the last chunk is kept; it lists the finished file.
                uploaded = Send(new HttpRequestMessage(HttpMethod.Post, "api/PreparationApi/UploadFile?dirID=" + folder) { Content = form }, admin.Token).Content.ReadAsStringAsync().Result;
            }
            byte[] pdf = ThreePagePdf();
            var pdfForm = new MultipartFormDataContent();
            pdfForm.Add(new StringContent(JsonConvert.SerializeObject(new { Index = 0, TotalCount = 1, FileSize = pdf.Length, FileName = "doc.pdf", FileType = "application/pdf", FileGuid = Guid.NewGuid().ToString("N") })), "chunkMetadata");
            pdfForm.Add(new ByteArrayContent(pdf), "file", "blob");
            Send(new HttpRequestMessage(HttpMethod.Post, "api/PreparationApi/UploadFile?dirID=" + folder) { Content = pdfForm }, admin.Token);
            // The folder is refreshed before the listing, and the test expects both files in that
            // listing.
            string refreshed = JsonConvert.DeserializeObject<string>(admin.Post("updateMediasInDirectory?level=" + folder, null));
            JArray listing = JArray.Parse(admin.Get("searchMedias1?type=0&search=&level=" + folder));
            // the URLs as the listing gives them: TELREVEXCloud:/medias/videos/<home>/Clips/<name>
            string file = "api/PreparationApi/getFile2?fileName=" + listing.First(m => (string)m["text"] == "pic.png")["fileUrl"] + "&thumb=";
            string pages = admin.Get("getPdfCount?fileName=" + listing.First(m => (string)m["text"] == "doc.pdf")["fileUrl"]);
            HttpResponseMessage got = Send(new HttpRequestMessage(HttpMethod.Get, file + "false"), admin.Token);
            HttpResponseMessage thumb = Send(new HttpRequestMessage(HttpMethod.Get, file + "true"), admin.Token);

            Assert.Equal("pic.png", (string)JArray.Parse(uploaded)[0]["text"]);
            Assert.Equal("OK", refreshed);
            // Sorted, because the listing's order is not part of what is checked.
            Assert.Equal(new[] { "doc.pdf", "pic.png" }, listing.Select(m => (string)m["text"]).OrderBy(n => n));
            Assert.Equal(picture, got.Content.ReadAsByteArrayAsync().Result);
            Assert.Equal(HttpStatusCode.OK, thumb.StatusCode);
            // FF D8 is the JPEG start-of-image marker, so the thumbnail is a JPEG even though the
            // source is a PNG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, thumb.Content.ReadAsByteArrayAsync().Result.Take(2));
            // getPdfCount answers the bare number as text.
            Assert.Equal("3", pages);
        }

        [Fact]
        public void FolderMovedIntoItsOwnSubfolderStaysWhereItIs()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 1);
            if (root == 0) root = db.createMediaItems(0, 1, 1, 0, "Medias", "", 0, 0).compteur;
            string home = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int homeId = db.createMediaItems(root, 1, 1, 0, home, home, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelVideos = homeId; u.webAccessRights = 1 << 20; u.faitArgument(); });
            int outer = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMediaDirectory?type=0&name=Outer&rootLevel=" + homeId)));
            int inner = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMediaDirectory?type=0&name=Inner&rootLevel=" + outer)));

            // Moves Outer into its own child Inner; the test expects Outer to stay under home.
            admin.Get("changeLevelDirectory?newLevel=" + inner + "&Id=" + outer + "&type=0");

            Assert.Equal(homeId, db.getMediaItemFromIdSQL(0, outer).level);
        }

        [Fact]
        public void FolderRenamedWithAnEmptyTitleKeepsItsNewName()
        {
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 1);
            if (root == 0) root = db.createMediaItems(0, 1, 1, 0, "Medias", "", 0, 0).compteur;
            string home = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int homeId = db.createMediaItems(root, 1, 1, 0, home, home, 0, 0).compteur;
            var admin = new Admin(host, u => { u.startingLevelVideos = homeId; u.webAccessRights = 1 << 20; u.faitArgument(); });
            int folder = int.Parse(JsonConvert.DeserializeObject<string>(admin.Get("createMediaDirectory?type=0&name=Old&rootLevel=" + homeId)));

            // An empty title is sent on purpose; the new name must still be stored.
            string renamed = JsonConvert.DeserializeObject<string>(admin.Get("renameDirectory?name=New&id=" + folder + "&type=0&title="));

            Assert.StartsWith("OK", renamed);
            Assert.Equal("New", db.getMediaItemFromIdSQL(0, folder).name);
        }

        [Fact]
        public void FileIsSavedIntoTheUsersOwnUsersFolderButNotIntoAnotherUsers()
        {
            // the user's _users folder and another user's (genericCommand 112), each given a file (genericCommand 114)
            TVToolsLocalDatabase db = Admin.Db();
            int root = db.getRootMediaItemIDSQL(0, 1);
            if (root == 0) root = db.createMediaItems(0, 1, 1, 0, "Medias", "", 0, 0).compteur;
            string home = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int homeId = db.createMediaItems(root, 1, 1, 0, home, home, 0, 0).compteur;
            // Another user with default settings; its Compteur names the folder that must refuse
            // the file.
            var other = new Admin(host);
            var admin = new Admin(host, u => { u.startingLevelVideos = homeId; u.webAccessRights = 1 << 20; u.faitArgument(); });
            string content = Convert.ToBase64String(Encoding.ASCII.GetBytes("note"));

            // Command 112 answers the id of that user's _users folder in var1.
            int own = (int)JObject.Parse(admin.Post("genericCommand", new { com = 112, var2 = admin.User.Compteur }))["var1"];
            int others = (int)JObject.Parse(admin.Post("genericCommand", new { com = 112, var2 = other.User.Compteur }))["var1"];

            Assert.Equal("OK", (string)JObject.Parse(admin.Post("genericCommand", new { com = 114, command1 = "note.txt", command2 = content, var2 = own }))["command1"]);
            // Writing into another user's folder is answered with a text starting "Error".
            Assert.StartsWith("Error", (string)JObject.Parse(admin.Post("genericCommand", new { com = 114, command1 = "note.txt", command2 = content, var2 = others }))["command1"]);
        }

        // a PDF of three empty pages, its cross-reference table giving each object's offset
        private static byte[] ThreePagePdf()
        {
            string page = "<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]>>";
            // Objects 1..5 are the catalog, the page tree and three pages; the tree's Kids and
            // Count name pages 3, 4 and 5.
            string[] objects = { "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R 4 0 R 5 0 R]/Count 3>>", page, page, page };
            var pdf = new StringBuilder("%PDF-1.4\n");
            // "0 6" covers object 0, the free head entry, plus the five objects. Each entry is 20
            // bytes: 10 digits, space, 5 digits, space, flag, space, newline.
            var xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                // The offset is taken before the object is appended, so it points at "N 0 obj".
                // The first is 9, the length of "%PDF-1.4\n". ASCII keeps the character count
                // equal to the byte count.
                xref.Append(pdf.Length.ToString("D10") + " 00000 n \n");
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            // After the loop pdf.Length is the offset where "xref" begins, which is what startxref
            // must give. Size 6 matches the entry count.
            return Encoding.ASCII.GetBytes(pdf.ToString() + xref + "trailer\n<</Size 6/Root 1 0 R>>\nstartxref\n" + pdf.Length + "\n%%EOF\n");
        }

        private HttpResponseMessage Send(HttpRequestMessage request, string token)
        {
            // The token is set on each request, not on the shared client.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return host.Client.SendAsync(request).Result;
        }
    }
}
