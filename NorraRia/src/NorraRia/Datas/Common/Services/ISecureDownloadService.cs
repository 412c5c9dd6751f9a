namespace NorraRia.Datas.Common.Services
{
    /// <summary>
    /// Download of a media file to a local path (used by YammerSharePointService).
    /// </summary>
    public interface ISecureDownloadService
    {
        Task<DownloadResult> DownloadMediaAsync(string url, string localPath, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A download's outcome: the local file, its type and size, how long it took; or the error and HTTP status.
    /// </summary>
    public class DownloadResult
    {
        public bool Success { get; set; }
        public string? LocalPath { get; set; }
        public string? ContentType { get; set; }
        public long FileSize { get; set; }
        public TimeSpan Duration { get; set; }
        public string? SourceUrl { get; set; }
        public string? ErrorMessage { get; set; }
        public int StatusCode { get; set; }

        public static DownloadResult CreateSuccess(string localPath, string? contentType, long fileSize, TimeSpan duration, string sourceUrl)
        {
            return new DownloadResult { Success = true, LocalPath = localPath, ContentType = contentType, FileSize = fileSize, Duration = duration, SourceUrl = sourceUrl };
        }

        public static DownloadResult CreateFailure(string errorMessage, string sourceUrl, int statusCode)
        {
            return new DownloadResult { Success = false, ErrorMessage = errorMessage, SourceUrl = sourceUrl, StatusCode = statusCode };
        }
    }

    /// <summary>
    /// How a Yammer attachment is fetched: straight from Yammer or from SharePoint (Graph token).
    /// </summary>
    public enum YammerDownloadType
    {
        Direct,
        SharePoint
    }
}
