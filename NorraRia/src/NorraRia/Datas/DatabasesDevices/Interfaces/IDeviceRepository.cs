/*
 * Contracts for the player and statistics repositories. StatisticsRepository implements both
 * IStatisticsRepository and IStatsMdbRepository, so one instance serves saving, reading and
 * cleanup.
 */
using NorraRia.Datas.Common.Services.Interfaces;
using NorraRia.Models.Devices;

namespace NorraRia.Datas.DatabasesDevices.Interfaces
{
    public interface IDeviceRepository
    {
        Task<Device> GetByIdAsync(int id);
        Task<bool> UpdateAsync(Device device);
    }

    public interface IStatisticsRepository
    {
        Task<bool> SaveStatisticsAsync(string statistics, int deviceId);
        Task<List<StatisticsEntry>> GetDeviceStatisticsAsync(int deviceId, DateTime? startDate, DateTime? endDate);
        Task<List<StatisticsEntry>> GetMediaStatisticsAsync(int mediaId, DateTime? startDate, DateTime? endDate);
        Task<bool> InsertStatsDiffsAsync(int deviceId, int mediaId, int type, DateTime date);
    }

    public interface IStatsMdbRepository
    {
        /// <summary>
        /// A call made through this interface gets the 94 declared here, because C# takes a default
        /// argument from the type the call is made on.
        /// </summary>
        Task<bool> CleanupOldStatsDiffsAsync(int daysToKeep = 94);
    }
}
