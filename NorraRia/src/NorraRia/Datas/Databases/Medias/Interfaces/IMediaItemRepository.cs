using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Medias.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IMediaItemRepository
    {
        Task<MediaItems> GetByIdAsync(int id);
        Task<List<MediaItems>> GetAllAsync(int companyId = 0, int type = 0);
        /// <summary>
        /// existingList and root are optional, and attached defaults to false.
        /// </summary>
        Task<List<MediaItems>> GetByLevelAsync(int levelId, List<MediaItems>? existingList = null, string root = "", bool attached = false);
        Task<List<MediaItems>> GetDirectoriesByLevelAsync(int levelId);
        Task<List<MediaItems>> GetFilesByLevelAsync(int levelId);
        Task<MediaItems?> CreateAsync(MediaItems mediaItem, string? username = "");
        Task<bool> UpdateAsync(MediaItems mediaItem, int userId = 0, bool useExtendedUpdate = false);
        Task<bool> UpdateLevelAsync(int id, int level);
        Task<bool> UpdateEncodedStatusAsync(int id, int encodedLevel);
        Task<bool> DeleteAsync(int id, bool isDirectory, int userId = 0, string name = "");
        /// <summary>
        /// includeArchived defaults to false in each of the Find methods.
        /// </summary>
        Task<MediaItems?> FindByNameAsync(string name, int level, int type, bool includeArchived = false);
        Task<int> FindIdByNameAsync(string name, int level, int type, bool includeArchived = false);
        Task<MediaItems?> FindByTitleAsync(string title, int level, int type, bool includeArchived = false);
        Task<List<MediaItems>> SearchByTextAsync(string searchText, int type, int level, int subDirOption, string subDirsList, List<int> subDirs, int createDateMode, List<MediaItems>? existingList = null);
        Task<MediaItems?> CheckIfMediaExistsAsync(int companyId, int directoryId, string fileName, int type);
        Task<int> GetRootIdByTypeAsync(int type);
        Task<MediaItems?> CreateRootDirectoryAsync(string directoryName, string displayName, int companyId);
        Task<bool> UpdateDurationAsync(int id, int duration);
        Task<bool> UpdateLastModifiedDateAsync(List<MediaItems> mediaItems);
        Task<string> GetMediaFullPathSQLAsync(int mediaCompteur);
        Task<int> GetIDFromNameSQLAsync(string fullPath, int type = 1);
        /// <summary>
        /// maxDepth defaults to 100 levels when not given.
        /// </summary>
        Task<List<MediaItems>> GetMediaItemsHierarchyAsync(int companyId, int startingItemId, int maxDepth = 100);
        Task<bool> ArchiveAsync(int id, bool archived, int userId, string userEmail = "", int archiveType = 0);
        /// <summary>
        /// Returns an int, while ArchiveAsync returns only a bool.
        /// </summary>
        Task<int> ArchiveRecursiveAsync(int id, bool archived, int userId, string userEmail = "", int archiveType = 0);
    }
}
