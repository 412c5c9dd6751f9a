using QuaviZo.sources;
using NorraRia.Datas.DatabasesDevices.Interfaces;
using NorraRia.Models.Devices;
using NorraRia.Datas.Common.Services.Implementations;

namespace NorraRia.Datas.Common.Services.Interfaces
{
    /// <summary>
    /// Taken from the public members of SynchronizationService.
    /// </summary>
    public interface ISynchronizationService
    {
        Task<string> RegisterSyncGroupAsync(string name, string ips, int sessionId);
        Task<string> GetSyncInfoAsync(string name);
        Task<bool> UpdateSyncStatusAsync(int sessionId, string message);
        Task<bool> RegisterPullModeAsync(string name, string scheduleLevels);
        Task<bool> IsPullModeActiveAsync();
        /// <summary>
        /// Returns a named tuple; Command is returned together with ShouldNotify.
        /// </summary>
        Task<(bool ShouldNotify, string Command)> ShouldNotifySessionAsync(int sessionId);
        Task<bool> AddDeviceToMasterSyncGroupAsync(string groupName, int sessionId, bool isMaster);
        Task<bool> InitializeSyncConfigurationAsync(string syncSettings);
        Task<SyncGroupInfo> GetSyncGroupInfoAsync(string groupName);
        /// <summary>
        /// INotificationService has a member of the same name that returns a plain Task; this one
        /// returns a bool.
        /// </summary>
        Task<bool> NotifyScheduleLevelAsync(int scheduleLevel);
        /// <summary>
        /// The only member without the Async suffix, though it returns a Task like the others.
        /// </summary>
        Task<bool> ProcessSynchronizationTracking(int sessionId, string message);
        Task<int> GetDeviceLevelAsync(int deviceId);
        Task<DeviceInfo> GetDeviceInfoAsync(int deviceId);
        Task<bool> UpdateDeviceLicenseStatusAsync(int deviceId, bool hasLicenseProblem);
    }
}
