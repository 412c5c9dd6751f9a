using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Scheduling.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IScheduleRepository
    {
        /// <summary>
        /// The single-schedule lookups may answer null. DeleteAsync's exceptElementId defaults to
        /// 0, and CheckIfExistsAsync answers an int rather than a bool.
        /// </summary>
        Task<Schedule?> GetByIdAsync(int scheduleId);
        Task<Schedule?> GetByLevelIdAsync(int levelId);
        Task<List<Schedule>> GetAllByLevelIdAsync(int levelId);
        Task<Schedule?> FindScheduleForDateAsync(DateTime date, int dayNumber, int levelId);
        Task<Schedule?> FindExactScheduleForDateAsync(DateTime date, int levelId);
        Task<Schedule?> GetWithElementsAsync(int scheduleId);
        Task<Schedule> CreateAsync(Schedule schedule, int userId);
        Task UpdateAsync(Schedule schedule, int userId);
        Task CreateOrUpdateAsync(Schedule schedule, int userId);
        Task DeleteAsync(int scheduleId, int userId, int exceptElementId = 0);
        Task<int> CheckIfExistsAsync(DateTime date, int levelId);
    }
}
