using Microsoft.Data.SqlClient;
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace SybeVik.Tests
{
    /// <summary>
    /// The ring auto-fill page: RingAutoFillModal over the page's DeploymentConfigViewModel fills a ring
    /// with the OTA-eligible devices of Computers under a schedule level.
    /// </summary>
    public class RingAutoFillTests : IClassFixture<SybeVikBrowser>
    {
        private readonly SybeVikBrowser app;

        public RingAutoFillTests(SybeVikBrowser app)
        {
            this.app = app;
        }

        [Fact]
        public async Task RingPage_FillsRing0FromTwoFamilies_IneligibleLeftOut()
        {
            // A unique root keeps devices from other runs out, so the ring must hold exactly the
            // rows added here.
            string root = "Client" + Guid.NewGuid().ToString("N").Substring(0, 8);
            AddDevice(root + "\\North\\Store1", "a1", "Acme", "P1", "fw1", true);
            // Unknown eligibility (NULL) is kept: a2 is expected in the ring.
            AddDevice(root + "\\South\\Store2", "a2", "Acme", "P1", "fw1", null);
            AddDevice(root + "\\South\\Store2", "a3", "Acme", "P1", "fw1", false);  // not OTA eligible
            // A second brand, hardware and firmware family under the same root.
            AddDevice(root + "\\North\\Store1", "b1", "Bolt", "Q2", "v9", true);
            IPage page = await app.SignedInPageAsync();
            await page.GotoAsync("/admin/ring-autofill");
            ILocator fill = page.GetByRole(AriaRole.Button, new() { Name = "Remplir" });
            await Expect(fill).ToBeEnabledAsync();

            await page.FillAsync("input[placeholder^=Niveau]", root);
            await page.FillAsync("input[type=number]", "7");
            // Blurring commits the number before Remplir reads it.
            await page.Locator("input[type=number]").BlurAsync();
            await fill.ClickAsync();
            await page.ClickAsync("text=Générer et appliquer");

            // Exact list and order: a3 (false) is left out, a1 and a2 of the first family come
            // before b1.
            await Expect(page.Locator("#RING0 tbody td:first-child")).ToHaveTextAsync(new[] { "a1", "a2", "b1" });
        }

        private void AddDevice(string path, string name, string brand, string hardware, string firmware, bool? otaEligible)
        {
            using SqlConnection connection = new SqlConnection(app.ConnectionString);
            connection.Open();
            using SqlCommand command = new SqlCommand(@"INSERT INTO Computers (PCName, type, state, compteurEVW, ScheduleLevelFullPath, Brand, Hardware, DisplayFirmware, IsOtaEligible)
                VALUES (@name, 7, 3, @id, @path, @brand, @hardware, @firmware, @ota)", connection);
            command.Parameters.AddWithValue("@name", name);
            // Next's upper bound is exclusive: any value from 100000 to int.MaxValue - 1.
            command.Parameters.AddWithValue("@id", Random.Shared.Next(100000, int.MaxValue));
            command.Parameters.AddWithValue("@path", path);
            command.Parameters.AddWithValue("@brand", brand);
            command.Parameters.AddWithValue("@hardware", hardware);
            command.Parameters.AddWithValue("@firmware", firmware);
            // AddWithValue does not send a C# null as SQL NULL, so DBNull.Value is passed.
            command.Parameters.AddWithValue("@ota", (object)otaEligible ?? DBNull.Value);
            command.ExecuteNonQuery();
        }
    }
}
