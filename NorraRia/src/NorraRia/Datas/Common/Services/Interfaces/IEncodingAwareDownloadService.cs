namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// A feed's source read with the encoding its XML declaration names, and kept in its RecordSet's
    /// cache folder (MediasDir/misc/cache/rss/id: source.xml, header.xml).
    /// </summary>
    public interface IEncodingAwareDownloadService
    {
        Task<DownloadedSource> DownloadAsync(string sourcePath);
        Task<string?> GetCachedSourceAsync(int recordSetId);
        Task<bool> SaveToRecordSetCacheAsync(int recordSetId, string content, string encoding);
    }

    /// <summary>
    /// A source's text and the encoding named by its XML declaration ("AUTO" when it names none).
    /// </summary>
    public class DownloadedSource
    {
        public string Content { get; set; } = "";
        public string Encoding { get; set; } = "AUTO";
    }
}
