using QuaviZo.sources;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IMapBoxService
    {
        /// <summary>
        /// param may be omitted; it defaults to null, as for GetMapBoxMTItemsAsync.
        /// </summary>
        Task<List<mapBoxItem>> GetMapBoxItemsAsync(string? param = null);
        /// <summary>
        /// Nullable result; callers must check for null before use, as for
        /// GetMapBoxMTItemByIdAsync.
        /// </summary>
        Task<mapBoxItem?> GetMapBoxItemByIdAsync(int id);
        Task<int> CreateMapBoxItemAsync(mapBoxItem item);
        Task<bool> UpdateMapBoxItemAsync(mapBoxItem item);
        Task<bool> DeleteMapBoxItemAsync(int id);
        Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string? param = null);
        Task<mapBoxMTItem?> GetMapBoxMTItemByIdAsync(int id);
        Task<int> CreateMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> DeleteMapBoxMTItemAsync(int id);
    }
}
