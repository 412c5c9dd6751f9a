namespace NorraRia.Datas.Configuration.Interfaces
{
    /// <summary>
    /// Settings of the TVTools side (section "TVTools" of appsettings.json).
    /// </summary>
    public interface ITVToolsConfiguration
    {
        string ConnectionString { get; }
        string DeviceConnectionString { get; }
        string TVToolsDir { get; }
        string MediasDir { get; }
        string UploadPath { get; }
        string EhpadURL { get; }
        string EhpadPath { get; }
        string TVTSlidePath { get; }
        int CompanyId { get; }
    }
}
