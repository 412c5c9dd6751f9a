// Stand-in for the Google Drive v2 client: the drive is a local folder.
// Folder: $TVT_CALENDAR_DIR/drive (TVT_CALENDAR_DIR defaults to <temp>/tvt-calendars). Each file in it is
// a Drive file whose id is its name; its DownloadUrl is a file: URI that the service's HttpClient reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Http;
using Google.Apis.Services;

namespace Google.Apis.Drive.v2
{
    internal static class LocalDrive
    {
        public static string Root
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("TVT_CALENDAR_DIR");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Path.GetTempPath(), "tvt-calendars");
                d = Path.Combine(d, "drive");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        private static string mimeType(string ext)
        {
            switch (ext.ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".pdf": return "application/pdf";
                case ".mp4": return "video/mp4";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }

        public static Data.File Describe(string path)
        {
            var fi = new FileInfo(path);
            return new Data.File
            {
                Id = fi.Name,
                Kind = "drive#file",
                Title = fi.Name,
                MimeType = mimeType(fi.Extension),
                OriginalFilename = fi.Name,
                ModifiedDate = fi.LastWriteTime,
                DownloadUrl = new Uri(fi.FullName).AbsoluteUri
            };
        }
    }

    // The HttpClient of the service reads the file: URIs of the local drive.
    internal class LocalFileHttpClientFactory : HttpClientFactory
    {
        private class Handler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Every request that is not a file: URI of an existing file gets 404, so no call
                // reaches the network.
                var resp = new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
                if (request.RequestUri.IsFile && System.IO.File.Exists(request.RequestUri.LocalPath))
                {
                    resp.StatusCode = HttpStatusCode.OK;
                    resp.Content = new ByteArrayContent(System.IO.File.ReadAllBytes(request.RequestUri.LocalPath));
                }
                return Task.FromResult(resp);
            }
        }

        protected override HttpMessageHandler CreateHandler(CreateHttpClientArgs args)
        {
            return new Handler();
        }
    }

    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(withLocalHttp(initializer))
        {
            Files = new FilesResource();
            About = new AboutResource(initializer);
        }

        private static Initializer withLocalHttp(Initializer initializer)
        {
            // Any factory the caller set is replaced, and the caller's own initializer object is
            // changed.
            initializer.HttpClientFactory = new LocalFileHttpClientFactory();
            return initializer;
        }

        public override string Name => "drive";
        public override string BaseUri => "https://www.googleapis.com/drive/v2/";
        public override string BasePath => "drive/v2/";
        public override string BatchUri => "https://www.googleapis.com/batch/drive/v2";
        public override string BatchPath => "batch/drive/v2";
        public override IList<string> Features => new string[0];

        public virtual FilesResource Files { get; }
        public virtual AboutResource About { get; }
    }

    public class AboutResource
    {
        private readonly BaseClientService.Initializer initializer;

        public AboutResource(BaseClientService.Initializer initializer)
        {
            this.initializer = initializer;
        }

        public virtual GetRequest Get()
        {
            return new GetRequest(initializer);
        }

        public class GetRequest
        {
            private readonly BaseClientService.Initializer initializer;

            public GetRequest(BaseClientService.Initializer initializer)
            {
                this.initializer = initializer;
            }

            // The user is the one the credential was authorised for.
            public About Execute()
            {
                var cred = initializer.HttpClientInitializer as Google.Apis.Auth.OAuth2.UserCredential;
                // EmailAddress is the credential's UserId, the key given when authorising, not an
                // address reported by Drive; without a UserCredential it is empty.
                return new About { User = new User { EmailAddress = cred != null ? cred.UserId : "" } };
            }
        }
    }

    public class FilesResource
    {
        public virtual ListRequest List()
        {
            return new ListRequest();
        }

        public virtual GetRequest Get(string fileId)
        {
            return new GetRequest(fileId);
        }

        public virtual WatchRequest Watch(Channel body, string fileId)
        {
            return new WatchRequest(body, fileId);
        }

        public class ListRequest
        {
            public virtual int? MaxResults { get; set; }
            public virtual string Q { get; set; }
            public virtual string PageToken { get; set; }

            // Q is read for "title = '...'" and "title contains '...'"; other terms are not filtered on.
            public FileList Execute()
            {
                IEnumerable<string> files = Directory.GetFiles(LocalDrive.Root).OrderBy(f => f, StringComparer.Ordinal);
                if (!string.IsNullOrEmpty(Q))
                {
                    Match m = Regex.Match(Q, @"title\s*(=|contains)\s*'((?:[^'\\]|\\.)*)'");
                    if (m.Success)
                    {
                        string v = m.Groups[2].Value.Replace("\\'", "'");
                        files = m.Groups[1].Value == "=" ? files.Where(f => Path.GetFileName(f) == v) : files.Where(f => Path.GetFileName(f).IndexOf(v, StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                }
                int skip = 0;
                if (!string.IsNullOrEmpty(PageToken)) int.TryParse(PageToken, out skip);
                int take = MaxResults != null && MaxResults > 0 ? MaxResults.Value : 100;
                List<string> all = files.ToList();
                var res = new FileList { Items = all.Skip(skip).Take(take).Select(LocalDrive.Describe).ToList() };
                if (skip + take < all.Count) res.NextPageToken = (skip + take).ToString();
                return res;
            }
        }

        public class GetRequest
        {
            private readonly string fileId;

            public GetRequest(string fileId)
            {
                this.fileId = fileId;
            }

            public Data.File Execute()
            {
                string f = fileId == null ? null : Path.Combine(LocalDrive.Root, Path.GetFileName(fileId));
                if (f == null || !System.IO.File.Exists(f))
                    throw new GoogleApiException("drive", "File not found: " + fileId) { HttpStatusCode = HttpStatusCode.NotFound };
                return LocalDrive.Describe(f);
            }
        }

        // No push notifications can be sent from here: the channel is accepted and handed back.
        public class WatchRequest
        {
            private readonly Channel body;
            private readonly string fileId;

            public WatchRequest(Channel body, string fileId)
            {
                this.body = body;
                this.fileId = fileId;
            }

            public Channel Execute()
            {
                return body;
            }
        }

        // Named by a using alias of the callers.
        public class InsertMediaUpload
        {
            public enum UploadType
            {
            }
        }
    }

    // Named by using static directives of the callers.
    public class ChangesResource
    {
    }

    public class PermissionsResource
    {
    }

    public class ChildrenResource
    {
        public class ListRequest
        {
        }
    }
}
