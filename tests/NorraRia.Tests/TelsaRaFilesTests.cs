using System.Net;
using System.Net.Http.Headers;

namespace NorraRia.Tests
{
    public class TelsaRaFilesTests : IClassFixture<NorraRiaApp>
    {
        /// <summary>
        /// These bytes are uploaded and must come back unchanged from the download, so the whole
        /// array is compared.
        /// </summary>
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 1, 2, 3 };
        private readonly NorraRiaApp _app;

        public TelsaRaFilesTests(NorraRiaApp app)
        {
            _app = app;
        }

        private static MultipartFormDataContent Form(string name)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            ByteArrayContent file = new ByteArrayContent(Png);
            file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            form.Add(file, "file", name);
            return form;
        }

        [Fact]
        public async Task FileUploadedWithATokenIsDownloadedBack()
        {
            // An anonymous upload is tried first and must be refused, so the OK below can only
            // come from the signed-in token.
            HttpResponseMessage refused = await _app.CreateClient().PostAsync("/upload?targetPath=docs", Form("logo.png"));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

            HttpClient client = await _app.SignedInClientAsync();
            HttpResponseMessage upload = await client.PostAsync("/upload?targetPath=docs", Form("logo.png"));
            Assert.Equal(HttpStatusCode.OK, upload.StatusCode);

            // The download uses a fresh client without a token, so fetching a file needs no
            // sign-in.
            HttpResponseMessage download = await _app.CreateClient().GetAsync("/download?fileName=docs/logo.png");
            Assert.Equal("image/png", download.Content.Headers.ContentType.MediaType);
            Assert.Equal(Png, await download.Content.ReadAsByteArrayAsync());
        }

        [Fact]
        public async Task FileTypeNotAllowedIsRefused()
        {
            // Nothing named run.exe is uploaded here, yet the expected answer is BadRequest rather
            // than a missing-file status.
            HttpResponseMessage download = await _app.CreateClient().GetAsync("/download?fileName=docs/run.exe");
            Assert.Equal(HttpStatusCode.BadRequest, download.StatusCode);
        }
    }
}
