using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using NorraRia.Datas.Common.Services.Interfaces.Deployments;
using NorraRia.Datas.Databases.Deployments.Models;
using SybeVik.ViewModels;

namespace SybeVik.Tests
{
    /// <summary>
    /// The deployment ring auto-fill (RingAutoFillModal's call): devices of Computers under a schedule
    /// level, of the chosen families and firmwares, shared out between families and enseignes.
    /// </summary>
    public class RingAutoFillTests : IClassFixture<SybeVikApp>
    {
        private readonly SybeVikApp app;

        public RingAutoFillTests(SybeVikApp app)
        {
            this.app = app;
        }

        [Fact]
        public async Task AutoFill_Balanced_TakesEachFamilyAndEnseigneInTurn()
        {
            string root = "Client" + Guid.NewGuid().ToString("N").Substring(0, 8);
            AddDevice(root + "\\North\\Store1", "a1", "Acme", "P1", "fw1", 3, true);
            AddDevice(root + "\\North\\Store1", "a2", "Acme", "P1", "fw1", 3, true);
            AddDevice(root + "\\North\\Store2", "a3", "Acme", "P1", "fw1", 3, null);
            AddDevice(root + "\\South\\Store3", "a4", "Acme", "P1", "fw1", 3, true);
            AddDevice(root + "\\South\\Store3", "a5", "Acme", "P1", "fw2", 3, true);   // firmware not included
            AddDevice(root + "\\South\\Store3", "a6", "Acme", "P1", "fw1", 1, true);   // not in service
            AddDevice(root + "\\South\\Store3", "a7", "Acme", "P1", "fw1", 3, false);  // not OTA eligible
            AddDevice(root + "\\North\\Store2", "b1", "Bolt", "Q2", "v9", 3, true);
            AddDevice(root + "\\South\\Store4", "b2", "Bolt", "Q2", "v9", 3, true);
            AddDevice(root + "\\South\\Store4", "b3", "Bolt", "Q2", "v9", 3, true);
            AddDevice(root + "\\South\\Store4", "c1", "Cube", "R3", "x1", 3, true);     // family not chosen
            DeploymentConfigViewModel viewModel = new DeploymentConfigViewModel
            {
                ScheduleLevelPath = root,
                DeviceType = 7,
                DiscoveredFamilies = new List<FamilySelectionDto>
                {
                    new FamilySelectionDto { Brand = "Acme", Hardware = "P1", IsPartiallySelected = true, SubFamilies = new List<SubFamilySelectionDto>
                    {
                        new SubFamilySelectionDto { DisplayFirmware = "fw1", IsIncluded = true },
                        new SubFamilySelectionDto { DisplayFirmware = "fw2", IsIncluded = false }
                    } },
                    new FamilySelectionDto { Brand = "Bolt", Hardware = "Q2", IsSelected = true },
                    new FamilySelectionDto { Brand = "Cube", Hardware = "R3" }
                }
            };
            AutoFillConfigDto config = new AutoFillConfigDto { TargetCount = 4, Strategy = "Balanced", BalanceByEnseigne = true, MinDevicesPerFamily = 1 };

            using IServiceScope scope = app.Services.CreateScope();
            List<DeviceSelectionDto> devices = await scope.ServiceProvider.GetRequiredService<IDeploymentRingService>()
                .GenerateAutoFillAsync(viewModel.ScheduleLevelPath, viewModel.DeviceType, config, viewModel.DiscoveredFamilies);

            // two per family; in each family one from North, one from South
            Assert.Equal(new[] { "a1", "a4", "b1", "b2" }, devices.Select(d => d.Name).ToArray());
            Assert.All(devices, d => Assert.True(d.IsSelected));
        }

        private void AddDevice(string path, string name, string brand, string hardware, string firmware, int state, bool? otaEligible)
        {
            using SqlConnection connection = new SqlConnection(app.ConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand(@"INSERT INTO Computers (PCName, type, state, compteurEVW, ScheduleLevelFullPath, Brand, Hardware, DisplayFirmware, IsOtaEligible)
                VALUES (@name, 7, @state, @id, @path, @brand, @hardware, @firmware, @ota)", connection);
            command.Parameters.AddWithValue("@name", name);
            command.Parameters.AddWithValue("@state", state);
            command.Parameters.AddWithValue("@id", Random.Shared.Next(100000, int.MaxValue));
            command.Parameters.AddWithValue("@path", path);
            command.Parameters.AddWithValue("@brand", brand);
            command.Parameters.AddWithValue("@hardware", hardware);
            command.Parameters.AddWithValue("@firmware", firmware);
            command.Parameters.AddWithValue("@ota", (object)otaEligible ?? DBNull.Value);
            command.ExecuteNonQuery();
        }
    }
}
