using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Scheduling.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IScheduleElementRepository
    {
        /// <summary>
        /// GetByIdAsync and GetWithItemsByIdAsync may answer null. GetAllItemsByElementIdAsync may
        /// answer a null list rather than an empty one.
        /// </summary>
        Task<SElement?> GetByIdAsync(int id);
        Task<List<SElement>> GetAllByScheduleIdAsync(int scheduleId);
        Task<SElement> CreateAsync(SElement sElement, int userId);
        Task UpdateAsync(SElement sElement, int userId);
        Task DeleteAsync(int sElementId, int userId);
        Task<SElement?> GetWithItemsByIdAsync(int id);
        Task<List<SEItem>?> GetAllItemsByElementIdAsync(int sElementId);
        Task CreateItemAsync(SEItem seItem, int userId);
        Task UpdateItemAsync(SEItem seItem, int userId);
        Task CreateOrUpdateItemAsync(SEItem seItem, int sElementId, int userId);
        Task DeleteItemAsync(int seItemId, int userId);
        Task ReorderItemsAsync(int sElementId, List<int> orderedItemIds, int userId);
    }
}
