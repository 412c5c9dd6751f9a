namespace NorraRia.Datas.Configuration
{
    /// <summary>
    /// Security settings of downloads (appsettings.json section "Security"): allowed domains
    /// (empty: all), allowed media types, largest media, blocked file extensions (with the dot).
    /// </summary>
    public class SecurityConfiguration
    {
        public List<string> AllowedDomains { get; set; } = new List<string>();
        public List<string> AllowedMediaTypes { get; set; } = new List<string>();
        public long MaxMediaSizeBytes { get; set; } = 50L * 1024 * 1024;
        public List<string> BlockedExtensions { get; set; } = new List<string>();
    }
}
