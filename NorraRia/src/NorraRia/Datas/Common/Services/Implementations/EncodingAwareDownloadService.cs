using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Reads a source (http(s) URL or local file) as bytes, decodes it with the encoding of its XML
    /// declaration (else the charset of the response, else UTF-8), and keeps it in the RecordSet's
    /// cache folder with a header.xml naming that encoding.
    /// </summary>
    public class EncodingAwareDownloadService : IEncodingAwareDownloadService
    {
        private static readonly HttpClient _httpClient = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All }) { Timeout = TimeSpan.FromSeconds(30) };
        private readonly string _cacheBasePath;
        private readonly ILogger<EncodingAwareDownloadService> _logger;

        static EncodingAwareDownloadService()
        {
            // Registering the code-pages provider lets Encoding.GetEncoding resolve legacy names
            // such as windows-1252, which .NET Core does not know otherwise. The static
            // constructor does this once per process, before any decoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public EncodingAwareDownloadService(ITVToolsConfiguration configuration, ILogger<EncodingAwareDownloadService> logger)
        {
            _cacheBasePath = Path.Combine(configuration.MediasDir, "misc", "cache", "rss");
            _logger = logger;
        }

        public async Task<DownloadedSource> DownloadAsync(string sourcePath)
        {
            byte[] bytes;
            string? charset = null;
            if (Uri.TryCreate(sourcePath, UriKind.Absolute, out Uri? uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using HttpResponseMessage response = await _httpClient.GetAsync(uri);
                // A non-success status throws out of DownloadAsync, because nothing here catches
                // it.
                response.EnsureSuccessStatusCode();
                bytes = await response.Content.ReadAsByteArrayAsync();
                charset = response.Content.Headers.ContentType?.CharSet;
            }
            else
            {
                // A file: URI is read through its LocalPath. Any other non-http(s) input is used
                // as a plain path.
                bytes = await File.ReadAllBytesAsync(uri != null && uri.IsFile ? uri.LocalPath : sourcePath);
            }

            // the declaration is ASCII whatever the encoding of the rest
            string head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 200));
            // Only the first 200 bytes are scanned, so a later declaration is missed. Group 1 is
            // the name, in single or double quotes.
            Match declared = Regex.Match(head, @"<\?xml[^>]*encoding\s*=\s*[""']([^""']+)[""']", RegexOptions.IgnoreCase);
            // The reported name is the declared one in upper case. Without a declaration it is
            // "AUTO", even when the response charset chose the decoding.
            string encodingName = declared.Success ? declared.Groups[1].Value.ToUpperInvariant() : "AUTO";
            // The decoding order is the declaration, then the response charset, then UTF-8 without
            // BOM. A declared name that cannot be resolved does not fall back to the charset; it
            // goes straight to UTF-8.
            Encoding encoding = GetEncoding(declared.Success ? declared.Groups[1].Value : charset) ?? new UTF8Encoding(false);
            // GetString keeps a leading BOM as U+FEFF, so it is trimmed to start the text at the
            // declaration.
            string content = encoding.GetString(bytes).TrimStart('\uFEFF');
            _logger.LogInformation("[DOWNLOAD] {Source}: {Length} bytes, encoding {Encoding}", sourcePath, bytes.Length, encodingName);
            return new DownloadedSource { Content = content, Encoding = encodingName };
        }

        public async Task<string?> GetCachedSourceAsync(int recordSetId)
        {
            string path = Path.Combine(_cacheBasePath, recordSetId.ToString(), "source.xml");
            return File.Exists(path) ? await File.ReadAllTextAsync(path, Encoding.UTF8) : null;
        }

        public async Task<bool> SaveToRecordSetCacheAsync(int recordSetId, string content, string encoding)
        {
            try
            {
                string cacheDir = Path.Combine(_cacheBasePath, recordSetId.ToString());
                Directory.CreateDirectory(cacheDir);
                // The text is always stored as UTF-8, and header.xml keeps the source encoding
                // name. Readers must decode as UTF-8, as GetCachedSourceAsync does.
                await File.WriteAllTextAsync(Path.Combine(cacheDir, "source.xml"), content, Encoding.UTF8);
                XDocument header = new XDocument(new XElement("header",
                    new XElement("encoding", encoding ?? "AUTO"),
                    new XElement("savedAt", DateTime.Now.ToString("o"))));
                await File.WriteAllTextAsync(Path.Combine(cacheDir, "header.xml"), header.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[DOWNLOAD] cache of RecordSet {RecordSetId} not saved", recordSetId);
                return false;
            }
        }

        private static Encoding? GetEncoding(string? name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            try
            {
                // A Content-Type charset may arrive wrapped in quotes, so they are stripped before
                // lookup.
                return Encoding.GetEncoding(name.Trim('"'));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
