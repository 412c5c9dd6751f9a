using QuaviZo.sources;
using TVTUser = NorraRia.Models.Users.TVTUser;

namespace NorraRia.Datas.Databases.Scheduling.Interfaces
{
    /// <summary>
    /// The schedule levels (table ScheduleLevels: level is the parent's compteur, 0 for a root;
    /// masterLevel the head level a user with a headLevel is limited to), as ScheduleLevelsService uses them.
    /// </summary>
    public interface IScheduleLevelRepository
    {
        Task<List<ScheduleLevels>> GetScheduleLevelsListAsync(int companyId, TVTUser? user, int id = 0, int mode = 0, string textToSearch = "");
        Task<List<ScheduleLevels>> GetScheduleLevelsHierarchyAsync(int companyId, int startingLevelId, int? headLevel = null);
        Task<int> GetScheduleLevelIdFromPathAsync(string fullPath, int companyId, TVTUser? user = null);
        Task<string?> GetFullScheduleLevelNameAsync(int levelId, TVTUser? user = null);
    }
}
