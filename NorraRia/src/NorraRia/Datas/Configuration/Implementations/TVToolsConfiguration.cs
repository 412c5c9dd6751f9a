using NorraRia.Datas.Configuration.Interfaces;

namespace NorraRia.Datas.Configuration.Implementations
{
    /// <summary>
    /// Bound from the "TVTools" section of appsettings.json.
    /// </summary>
    public class TVToolsConfiguration : ITVToolsConfiguration
    {
        /// <summary>
        /// The SQL Server connection string the repositories read. ScheduleLevelRepository throws
        /// at construction when it is null.
        /// </summary>
        public string ConnectionString { get; set; }
        public string DeviceConnectionString { get; set; }
        public string TVToolsDir { get; set; }
        public string MediasDir { get; set; }
        public string UploadPath { get; set; }
        public string EhpadURL { get; set; }
        public string EhpadPath { get; set; }
        public string TVTSlidePath { get; set; }
        public int CompanyId { get; set; }
    }

    /// <summary>
    /// Bound from the "BraraLin" section of appsettings.json.
    /// </summary>
    public class BraraLinConfiguration : IBraraLinConfiguration
    {
        public string ConnectionString { get; set; }
        public string BraraLinDir { get; set; }
        public string MediasDir { get; set; }
        public string MediasUrl { get; set; }
        public int CompanyId { get; set; }
    }
}
