namespace NorraRia.Datas.Databases.Deployments.Models
{
    /// <summary>
    /// A device offered to a deployment ring (a row of Computers: compteurEVW, PCName, the OTA columns).
    /// </summary>
    public class DeviceSelectionDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Brand { get; set; }
        public string? Hardware { get; set; }
        public string? DisplayFirmware { get; set; }
        public string? ScheduleLevelPath { get; set; }
        public string? DeploymentStatus { get; set; }
        public int? AssignedRing { get; set; }
        public DateTime? LastOtaUpdate { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// A device family (Brand, Hardware) and its firmware variants, as chosen for a deployment.
    /// </summary>
    public class FamilySelectionDto
    {
        public string? Brand { get; set; }
        public string? Hardware { get; set; }
        public List<SubFamilySelectionDto> SubFamilies { get; set; } = new List<SubFamilySelectionDto>();
        public int TotalDeviceCount { get; set; }
        public int IncludedDeviceCount { get; set; }
        public bool IsSelected { get; set; }
        public bool IsPartiallySelected { get; set; }
    }

    /// <summary>
    /// A firmware variant (DisplayFirmware) of a family.
    /// </summary>
    public class SubFamilySelectionDto
    {
        public string? DisplayFirmware { get; set; }
        public int DeviceCount { get; set; }
        public bool IsIncluded { get; set; }
    }

    /// <summary>
    /// Settings of a ring's auto-fill (RingAutoFillModal): how many devices, "Balanced" (as many per
    /// family) or "Proportional" (per family size), spread over brands (enseignes) and stores (magasins).
    /// </summary>
    public class AutoFillConfigDto
    {
        public int TargetCount { get; set; }
        public string Strategy { get; set; } = "Balanced";
        public bool BalanceByEnseigne { get; set; }
        public bool BalanceByMagasin { get; set; }
        public int MinDevicesPerFamily { get; set; }
    }
}
