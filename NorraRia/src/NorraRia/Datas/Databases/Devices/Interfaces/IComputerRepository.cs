using NorraRia.Datas.Databases.Deployments.Models;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Devices.Interfaces
{
    /// <summary>
    /// Taken from the public members of its implementation.
    /// </summary>
    public interface IComputerRepository
    {
        /// <summary>
        /// The lookups return null when no computer matches.
        /// </summary>
        Task<TVTComputer?> GetComputerByIdAsync(int id);
        Task<TVTComputer?> GetComputerByNameAsync(string pcName);
        Task<TVTComputer?> GetComputerByMacAsync(string mac);
        Task<TVTComputer?> GetComputerByCompteurEVWAsync(int compteurEVW);
        Task<List<TVTComputer>> GetAllComputersAsync();
        Task<List<TVTComputer>> GetComputersByCompanyIdAsync(int companyId);
        Task<int> AddComputerAsync(TVTComputer computer);
        Task<bool> UpdateComputerAsync(TVTComputer computer);
        Task<bool> DeleteComputerAsync(int id);
        Task<bool> UpdateLastModifiedAsync(int id);
        Task<List<(string brand, string hardware, int deviceCount)>> GetDistinctFamiliesAsync(string scheduleLevelPath, int deviceType);
        Task<List<(string displayFirmware, int deviceCount)>> GetDistinctSubFamiliesAsync(string scheduleLevelPath, string brand, string hardware, int deviceType);
        Task<int> GetDeviceCountByFamilyAsync( string scheduleLevelPath, string brand, string hardware);
        Task<int> GetDeviceCountBySubFamilyAsync( string scheduleLevelPath, string brand, string hardware, string displayFirmware);
        Task<List<int>> GetDeviceIdsBySubFamilyAsync( string scheduleLevelPath, string brand, string hardware, string displayFirmware);
        /// <summary>
        /// searchTerm and excludeDeviceIds are optional and default to null. Counts come back as a
        /// pair of online and total.
        /// </summary>
        Task<(int onlineCount, int totalCount)> GetDeviceCountsForRingSelectionAsync( string scheduleLevelPath, List<(string? Brand, string? Hardware, List<string?> Firmwares)> familyFilters, int deviceType, string? searchTerm = null, List<int>? excludeDeviceIds = null);
        Task<(int totalDevices, int eligibleDevices, int notEligibleDevices, int orphanDevices, int missingFirmwareDevices)> GetOtaDeploymentStatsAsync( string scheduleLevelPath, int deviceType);
        /// <summary>
        /// limit caps how many rows the search returns, 100 by default.
        /// </summary>
        Task<List<DeviceSelectionDto>> SearchDevicesForRingSelectionAsync( string scheduleLevelPath, List<(string? Brand, string? Hardware, List<string?> Firmwares)> familyFilters, int deviceType, string? searchTerm = null, List<int>? excludeDeviceIds = null, int limit = 100);
    }
}
