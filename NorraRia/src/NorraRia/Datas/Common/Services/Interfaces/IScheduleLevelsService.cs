using QuaviZo.sources;
using TVTUser = NorraRia.Models.Users.TVTUser;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IScheduleLevelsService
    {
        Task<List<ScheduleLevels>> GetScheduleLevelsHierarchyAsync(int companyId, int startingLevelId);
        Task<List<ScheduleLevels>> GetUserScheduleLevelsHierarchyAsync(int companyId, TVTUser tvtUser);
        /// <summary>
        /// user is optional here and in GetFullScheduleLevelNameAsync; it defaults to null in both.
        /// </summary>
        Task<int> GetScheduleLevelIdFromPathAsync(string fullPath, int companyId, TVTUser? user = null);
        /// <summary>
        /// Nullable result; callers must handle null before using the name.
        /// </summary>
        Task<string?> GetFullScheduleLevelNameAsync(int levelId, TVTUser? user = null);
    }
}
