using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text;
using TVTUploader.Controllers;
using TVTUploader.Models;

namespace TVTUploader.Tests {
    [Collection("host")]
    public class HomeControllerTests {
        UploaderHost host;

        public HomeControllerTests(UploaderHost host) {
            this.host = host;
        }

        static string Token(string text) {
            // Built with the app's own encryption and URL-safe Base64, the form the Uploader
            // action decodes.
            return HomeController.Base64ForUrlEncode(CryptorEngine.Encrypt(text, true));
        }

        [Fact]
        public async Task UploadThenDownloadThroughTheFileManager() {
            HttpClient c = host.Client();
            // Opening this page opens the session the cookie carries to the later requests. The
            // third field picks the folder: client1 ends up under tvtools/medias/client1.
            string page = await c.GetStringAsync("/Home/Uploader?parameters=" + Token("TVTools,1,client1,x"));
            Assert.Contains("id=\"FileManager\"", page);

            // 100000 'a' plus "end" is 100003 bytes; the trailing marker makes a cut-off download
            // fail the equality check.
            byte[] content = Encoding.UTF8.GetBytes(new string('a', 100000) + "end");
            MultipartFormDataContent form = new MultipartFormDataContent();
            // An empty folder means the client's root folder.
            form.Add(new StringContent(""), "FileManager_folder");
            form.Add(new ByteArrayContent(content), "FileManager_upload", "clip.txt");
            string list = await (await c.PostAsync("/Home/FileManagerPartial", form)).Content.ReadAsStringAsync();
            Assert.Contains("clip.txt", list);
            Assert.True(File.Exists(Path.Combine(host.Data, "tvtools", "medias", "client1", "clip.txt")));

            byte[] back = await c.GetByteArrayAsync("/Home/FileManagerPartialDownload?FileManager_file=clip.txt");
            Assert.Equal(content, back);
        }

        [Fact]
        public async Task DownloadOutsideTheRootFolderGivesNothing() {
            Directory.CreateDirectory(Path.Combine(host.Data, "tvtools", "medias", "other"));
            File.WriteAllText(Path.Combine(host.Data, "tvtools", "medias", "other", "secret.txt"), "secret");
            HttpClient c = host.Client();
            // This session's root is client2, so "other" lies outside it.
            await c.GetStringAsync("/Home/Uploader?parameters=" + Token("TVTools,1,client2,x"));
            // The file exists, so an empty body shows the ../ path was not followed.
            byte[] back = await c.GetByteArrayAsync("/Home/FileManagerPartialDownload?FileManager_file=../other/secret.txt");
            Assert.Empty(back);
        }

        [Fact]
        public async Task BadTokenIsRefused() {
            HttpClient c = host.Client();
            string page = await c.GetStringAsync("/Home/Uploader?parameters=" + HomeController.Base64ForUrlEncode("not a token"));
            Assert.Contains("session is not open", page);
            // A token that decodes but whose first field is not TVTools is refused as well.
            string other = await c.GetStringAsync("/Home/Uploader?parameters=" + Token("Other,1,client1,x"));
            Assert.Contains("session is not open", other);
            // After the refused tokens, the partial must not offer an upload.
            string partial = await c.GetStringAsync("/Home/FileManagerPartial");
            Assert.DoesNotContain("FileManager_upload", partial);
        }

        [Fact]
        public async Task ExchangeNotificationIsAnsweredOk() {
            HttpClient c = host.Client();
            HttpResponseMessage r = await c.PostAsync("/Home/exchange", new StringContent("<Notification/>"));
            Assert.Equal("text/xml", r.Content.Headers.ContentType.MediaType);
            Assert.Contains("<SubscriptionStatus>OK</SubscriptionStatus>", await r.Content.ReadAsStringAsync());
        }
    }
}
