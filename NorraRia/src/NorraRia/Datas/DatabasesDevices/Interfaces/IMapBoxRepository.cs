using QuaviZo.sources;

namespace NorraRia.Datas.DatabasesDevices.Interfaces
{
    /// <summary>
    /// Tables MapBox and MapBoxMT, as MapBoxService uses them.
    /// </summary>
    public interface IMapBoxRepository
    {
        /// <summary>
        /// The filter may be passed as null.
        /// </summary>
        Task<List<mapBoxItem>> GetMapboxItemsAsync(string? param);
        /// <summary>
        /// Insert answers an int, while update and delete answer only success as a bool.
        /// </summary>
        Task<int> InsertMapboxItemAsync(mapBoxItem item);
        Task<bool> UpdateMapboxItemAsync(mapBoxItem item);
        Task<bool> DeleteMapboxItemAsync(int id);
        Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string? param);
        Task<int> InsertMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> DeleteMapBoxMTItemAsync(int id);
    }
}
