using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Models.Devices;
using NorraRia.Datas.Common.Services.Implementations;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of StatisticsService.
    /// </summary>
    public interface IStatisticsService
    {
        Task<bool> SaveStatisticsAsync(string statistics, int deviceId);
        /// <summary>
        /// startDate and endDate are optional and default to null; GetMediaStatisticsAsync takes
        /// the same pair.
        /// </summary>
        Task<List<StatisticsEntry>> GetDeviceStatisticsAsync(int deviceId, DateTime? startDate = null, DateTime? endDate = null);
        Task<List<StatisticsEntry>> GetMediaStatisticsAsync(int mediaId, DateTime? startDate = null, DateTime? endDate = null);
        Task<bool> InsertStatsDiffsAsync(int deviceId, int mediaId, int type, DateTime date);
        Task<bool> ProcessStatisticsStringAsync(string statistics, int deviceId);
        /// <summary>
        /// daysToKeep defaults to 94 when omitted.
        /// </summary>
        Task<bool> CleanupOldStatisticsAsync(int daysToKeep = 94);
    }
}
