using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces.RSS;
using NorraRia.Models.RSS;

namespace NorraRia.Datas.Common.Services.Implementations.RSS
{
    /// <summary>
    /// Downloads the items' enclosures into MediasDir/misc/cache/rss/id/media and points each
    /// Enclosure at its copy as "TVTCloud:misc/cache/rss/id/media/file".
    /// </summary>
    public class RssMediaProcessor : IRssMediaProcessor
    {
        private readonly ILogger<RssMediaProcessor> _logger;

        public RssMediaProcessor(ILogger<RssMediaProcessor> logger)
        {
            _logger = logger;
        }

        public async Task<string> ProcessMediaAndUpdateXmlAsync(string transformedXml, int recordSetId, RssMediaProcessingOptions options)
        {
            // Empty XML or a non-positive id returns the input unchanged, without creating any
            // directory.
            if (string.IsNullOrEmpty(transformedXml) || recordSetId <= 0)
            {
                return transformedXml;
            }
            // Malformed XML throws here. It is not caught in this method.
            var doc = XDocument.Parse(transformedXml);
            var relativeDir = $"misc/cache/rss/{recordSetId}/media";
            var mediaDir = Path.Combine(options.MediasDir, "misc", "cache", "rss", recordSetId.ToString(), "media");
            Directory.CreateDirectory(mediaDir);

            // A zero or negative option falls back to 30 s, 50 MB, or no item limit. MaxFileSizeMB
            // 10 gives 10 * 1024 * 1024 = 10485760 bytes. The long cast keeps sizes of 2048 MB and
            // above from overflowing int.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(options.DownloadTimeoutSeconds > 0 ? options.DownloadTimeoutSeconds : 30) };
            long maxBytes = (long)(options.MaxFileSizeMB > 0 ? options.MaxFileSizeMB : 50) * 1024 * 1024;
            int count = 0;
            // MaxItems counts Enclosure elements, including those later skipped as non-HTTP or
            // failed.
            foreach (var enclosure in doc.Descendants("Enclosure").Take(options.MaxItems > 0 ? options.MaxItems : int.MaxValue))
            {
                if (!Uri.TryCreate(enclosure.Value.Trim(), UriKind.Absolute, out var uri) ||
                    (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    continue;
                }
                var fileName = Path.GetFileName(uri.LocalPath);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "media";
                }
                // The prefix from the URL's hash keeps same-named files from different URLs apart
                // in one folder.
                fileName = $"{Math.Abs(uri.AbsoluteUri.GetHashCode()):x8}_{fileName}";
                var target = Path.Combine(mediaDir, fileName);
                try
                {
                    // An existing file is reused when PreserveRecentFiles is set and it was
                    // written within FileAgeThresholdHours. The enclosure is still pointed at it.
                    var recent = File.Exists(target) && options.PreserveRecentFiles &&
                                 File.GetLastWriteTime(target) > DateTime.Now.AddHours(-options.FileAgeThresholdHours);
                    if (!recent)
                    {
                        var bytes = await client.GetByteArrayAsync(uri);
                        // The size limit is checked only after the whole body has been read into
                        // memory.
                        if (bytes.Length > maxBytes)
                        {
                            _logger.LogWarning($"[RSS_MEDIA] Média trop volumineux ignoré: {uri}");
                            // An oversized file is not written, and its enclosure keeps the
                            // original URL.
                            continue;
                        }
                        await File.WriteAllBytesAsync(target, bytes);
                    }
                    enclosure.Value = $"TVTCloud:{relativeDir}/{fileName}";
                    count++;
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is IOException)
                {
                    _logger.LogWarning(ex, $"[RSS_MEDIA] Téléchargement impossible: {uri}");
                }
            }
            _logger.LogInformation($"[RSS_MEDIA] {count} média(s) pour RecordSet {recordSetId}");
            // XDocument.ToString omits the declaration, so it is prepended here. A null
            // declaration leaves only a leading newline.
            return doc.Declaration + Environment.NewLine + doc.ToString();
        }
    }
}
