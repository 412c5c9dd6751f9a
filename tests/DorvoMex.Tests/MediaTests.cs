using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace DorvoMex.Tests
{
    /// <summary>Media library: a picture uploaded to the media folder beside the library ("mediasbis") is stored there under the answered URL's name.</summary>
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
    }
}
