using NorraRia.Datas.Databases.Deployments.Models;

namespace SybeVik.ViewModels
{
    /// <summary>
    /// State of a deployment's configuration that the ring modals read: the schedule level and device
    /// type it covers, the families found there and the devices of rings 0 and 1.
    /// </summary>
    public class DeploymentConfigViewModel
    {
        public string ScheduleLevelPath { get; set; } = "";
        public int DeviceType { get; set; }
        public List<FamilySelectionDto> DiscoveredFamilies { get; set; } = new List<FamilySelectionDto>();
        public List<DeviceSelectionDto> Ring0Devices { get; set; } = new List<DeviceSelectionDto>();
        public List<DeviceSelectionDto> Ring1Devices { get; set; } = new List<DeviceSelectionDto>();
    }
}
