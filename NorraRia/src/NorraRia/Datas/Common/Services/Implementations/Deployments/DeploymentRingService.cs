using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces.Deployments;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Deployments.Models;

namespace NorraRia.Datas.Common.Services.Implementations.Deployments
{
    /// <summary>
    /// Ring auto-fill: the OTA-eligible devices (state 3, IsOtaEligible 1 or NULL) of Computers under a
    /// schedule level, of the chosen families and their included firmwares, shared out between the
    /// families ("Balanced": as many per family, "Proportional": per family size, at least
    /// MinDevicesPerFamily each) and, in a family, taken in turn from each enseigne (first level under
    /// the schedule level) and/or magasin (the device's own level) when asked.
    /// </summary>
    public class DeploymentRingService : IDeploymentRingService
    {
        private readonly string _connectionString;
        private readonly ILogger<DeploymentRingService> _logger;

        public DeploymentRingService(ITVToolsConfiguration configuration, ILogger<DeploymentRingService> logger)
        {
            _connectionString = configuration.ConnectionString;
            _logger = logger;
        }

        public async Task<List<DeviceSelectionDto>> GenerateAutoFillAsync(string scheduleLevelPath, int deviceType, AutoFillConfigDto config, List<FamilySelectionDto>? families)
        {
            // A null level path becomes "", so the LIKE prefix is "%" and every matching device in
            // Computers is a candidate.
            List<DeviceSelectionDto> candidates = await GetEligibleDevicesAsync(scheduleLevelPath ?? "", deviceType);

            // chosen families: (Brand, Hardware) -> included firmwares; none chosen: every family
            List<FamilySelectionDto> chosen = (families ?? new List<FamilySelectionDto>()).Where(f => f.IsSelected || f.IsPartiallySelected).ToList();
            if (chosen.Count > 0)
            {
                // A chosen family with no sub-families admits any firmware; otherwise only devices
                // whose firmware is an included sub-family.
                candidates = candidates.Where(d => chosen.Any(f => f.Brand == d.Brand && f.Hardware == d.Hardware
                    && (f.SubFamilies.Count == 0 || f.SubFamilies.Any(s => s.IsIncluded && s.DisplayFirmware == d.DisplayFirmware)))).ToList();
            }

            List<List<DeviceSelectionDto>> byFamily = candidates.GroupBy(d => (d.Brand, d.Hardware))
                .OrderBy(g => g.Key.Brand).ThenBy(g => g.Key.Hardware)
                .Select(g => SpreadOverLevels(g.OrderBy(d => d.Name).ToList(), scheduleLevelPath ?? "", config)).ToList();
            int total = candidates.Count;
            // The target never exceeds the candidates. With none, byFamily is empty and no
            // division runs.
            int target = Math.Min(config.TargetCount, total);

            // quotas: the minimum per family first, then the strategy's share, then what is left in turn
            int[] quotas = new int[byFamily.Count];
            for (int i = 0; i < byFamily.Count; i++)
            {
                // Math.Round rounds halves to even. Example: target 5, families of 6, 3 and 1,
                // minimum 1: shares 3, 2 (1.5), 0 (0.5); quotas 3, 2, 1 make 6, trimmed below to
                // 2, 2, 1.
                int share = config.Strategy == "Proportional"
                    ? (int)Math.Round((double)target * byFamily[i].Count / total)
                    : target / byFamily.Count;
                quotas[i] = Math.Min(byFamily[i].Count, Math.Max(config.MinDevicesPerFamily, share));
            }
            bool added = true;
            // One more per family in turn, in family order, until the target is met or no family
            // has devices left.
            while (quotas.Sum() < target && added)
            {
                added = false;
                for (int i = 0; i < byFamily.Count && quotas.Sum() < target; i++)
                {
                    if (quotas[i] < byFamily[i].Count)
                    {
                        quotas[i]++;
                        added = true;
                    }
                }
            }
            // over the target (shares rounded up): take back from the largest quotas above the minimum
            while (quotas.Sum() > target)
            {
                // IndexOf picks the first family holding the largest quota.
                int largest = Array.IndexOf(quotas, quotas.Max());
                // The minimum wins over the target: when the largest quota is already at the
                // minimum (or its family size), the sum stays above the target.
                if (quotas[largest] <= Math.Min(config.MinDevicesPerFamily, byFamily[largest].Count)) break;
                quotas[largest]--;
            }

            List<DeviceSelectionDto> result = new List<DeviceSelectionDto>();
            for (int i = 0; i < byFamily.Count; i++)
            {
                // Take follows the spread order, so the balance by enseigne/magasin decides which
                // devices fill the quota.
                result.AddRange(byFamily[i].Take(quotas[i]));
            }
            // Marks the returned DTOs themselves; nothing is copied.
            foreach (DeviceSelectionDto device in result) device.IsSelected = true;
            _logger.LogInformation("[DeploymentRingService] AutoFill {Path}: {Count} of {Total} devices in {Families} families ({Strategy})",
                scheduleLevelPath, result.Count, total, byFamily.Count, config.Strategy);
            return result;
        }

        /// <summary>
        /// A family's devices in the order they are taken: one from each enseigne/magasin in turn when
        /// the balance is asked, else by name.
        /// </summary>
        private static List<DeviceSelectionDto> SpreadOverLevels(List<DeviceSelectionDto> devices, string scheduleLevelPath, AutoFillConfigDto config)
        {
            if (!config.BalanceByEnseigne && !config.BalanceByMagasin) return devices;
            List<Queue<DeviceSelectionDto>> groups = devices.GroupBy(d => LevelKey(d.ScheduleLevelPath ?? "", scheduleLevelPath, config))
                .OrderBy(g => g.Key).Select(g => new Queue<DeviceSelectionDto>(g)).ToList();
            List<DeviceSelectionDto> spread = new List<DeviceSelectionDto>();
            // Each pass dequeues at least one device while any remain, and every device is in a
            // group, so the loop ends.
            while (spread.Count < devices.Count)
            {
                foreach (Queue<DeviceSelectionDto> group in groups)
                {
                    if (group.Count > 0) spread.Add(group.Dequeue());
                }
            }
            return spread;
        }

        private static string LevelKey(string devicePath, string scheduleLevelPath, AutoFillConfigDto config)
        {
            // The SQL prefix match makes devicePath start with the level path. Example: level
            // "A\B", device "A\B\E1\M3" gives "E1\M3" and enseigne "E1".
            string below = devicePath.Length > scheduleLevelPath.Length ? devicePath.Substring(scheduleLevelPath.Length).TrimStart('\\') : "";
            string enseigne = below.Split('\\')[0];
            // With both balances the key is enseigne|full path; "|" keeps the two parts apart.
            return (config.BalanceByEnseigne ? enseigne : "") + "|" + (config.BalanceByMagasin ? devicePath : "");
        }

        private async Task<List<DeviceSelectionDto>> GetEligibleDevicesAsync(string scheduleLevelPath, int deviceType)
        {
            List<DeviceSelectionDto> devices = new List<DeviceSelectionDto>();
            using SqlConnection connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();
            using SqlCommand command = new SqlCommand(@"SELECT compteurEVW, PCName, Brand, Hardware, DisplayFirmware, ScheduleLevelFullPath,
                    DeploymentStatus, AssignedDeploymentRing, DeploymentLastUpdate
                FROM Computers
                WHERE ScheduleLevelFullPath LIKE @LevelPath AND [type] = @DeviceType AND state = 3
                  AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)", connection);
            command.Parameters.AddWithValue("@LevelPath", scheduleLevelPath + "%");
            command.Parameters.AddWithValue("@DeviceType", deviceType);
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                devices.Add(new DeviceSelectionDto
                {
                    Id = reader.IsDBNull(0) ? 0 : reader.GetInt32(0),
                    Name = reader.IsDBNull(1) ? null : reader.GetString(1),
                    Brand = reader.IsDBNull(2) ? null : reader.GetString(2),
                    Hardware = reader.IsDBNull(3) ? null : reader.GetString(3),
                    DisplayFirmware = reader.IsDBNull(4) ? null : reader.GetString(4),
                    ScheduleLevelPath = reader.IsDBNull(5) ? null : reader.GetString(5),
                    DeploymentStatus = reader.IsDBNull(6) ? null : reader.GetString(6),
                    AssignedRing = reader.IsDBNull(7) ? null : reader.GetInt32(7),
                    LastOtaUpdate = reader.IsDBNull(8) ? null : reader.GetDateTime(8)
                });
            }
            return devices;
        }
    }
}
