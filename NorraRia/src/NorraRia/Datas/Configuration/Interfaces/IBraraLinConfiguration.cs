namespace NorraRia.Datas.Configuration.Interfaces
{
    /// <summary>
    /// Settings of the BraraLin side (section "BraraLin" of appsettings.json).
    /// </summary>
    public interface IBraraLinConfiguration
    {
        string ConnectionString { get; }
        string BraraLinDir { get; }
        string MediasDir { get; }
        string MediasUrl { get; }
        int CompanyId { get; }
    }
}
