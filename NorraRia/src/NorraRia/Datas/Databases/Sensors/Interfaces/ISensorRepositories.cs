using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Sensors.Interfaces
{
    /// <summary>
    /// Relay boards (IPX800 table) of a site.
    /// </summary>
    public interface IIPX800Repository
    {
        Task<List<IPX800>> GetIPX800Async(int site, int mode);
        Task DeleteAllByBatimentAsync(int batimentId);
        Task<int> CreateAsync(IPX800 ipx);
        Task UpdateAsync(IPX800 ipx);
        Task DeleteAsync(int id);
    }

    /// <summary>
    /// Sensors (capteurs table) of a site.
    /// </summary>
    public interface ICapteurRepository
    {
        Task<List<capteur>> GetCapteursAsync(int site, int mode);
        Task DeleteAllByBatimentAsync(int batimentId);
        Task<int> CreateAsync(capteur c);
        Task UpdateAsync(capteur c);
        Task DeleteAsync(int id);
    }
}
