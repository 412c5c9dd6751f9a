using NorraRia.Datas.Databases.Deployments.Models;

namespace NorraRia.Datas.Common.Services.Interfaces.Deployments
{
    public interface IDeploymentRingService
    {
        /// <summary>
        /// Picks the devices of a ring under a schedule level among the chosen families.
        /// </summary>
        Task<List<DeviceSelectionDto>> GenerateAutoFillAsync(string scheduleLevelPath, int deviceType, AutoFillConfigDto config, List<FamilySelectionDto>? families);
    }
}
