/*
 * Builds an Excel workbook in memory from a list of families, each with sub-families, and
 * optionally from a flat device list, then returns it as an xlsx stream. The first sheet holds a
 * title, a header, one bold row per family followed by indented rows for its sub-families, and a
 * total row. A second sheet is added only when a non-empty device list is passed. One local row
 * counter is advanced after every row written and is reset to zero for the second sheet. Any
 * failure is logged and rethrown.
 */
using DevExpress.Spreadsheet;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Common.Services.Interfaces.Deployments;
using NorraRia.Datas.Databases.Deployments.Models;

namespace NorraRia.Datas.Common.Services.Implementations.Deployments
{
    /// <summary>
    /// Service d'export Excel pour les déploiements OTA
    /// </summary>
    public class DeploymentExportService : IDeploymentExportService
    {
        private readonly ILogger<DeploymentExportService> _logger;

        public DeploymentExportService(ILogger<DeploymentExportService> logger)
        {
            // A null logger fails here at construction rather than at the first log call.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Exporte les familles sélectionnées vers Excel
        /// </summary>
        public MemoryStream ExportFamiliesToExcel(
            List<FamilySelectionDto> families,
            string clientName,
            string targetVersion,
            List<DeviceSelectionDto>? allDevices = null)
        {
            // Every exception below, including a NullReferenceException from a null families list
            // at the first log call, is logged and then rethrown.
            try
            {
                _logger.LogInformation("[DeploymentExportService] Exporting {FamilyCount} families to Excel", families.Count);

                // Créer le workbook
                using var workbook = new Workbook();

                // Feuille 1 : Familles
                var worksheet = workbook.Worksheets[0];
                // A new workbook already contains one sheet, so it is renamed rather than added.
                worksheet.Name = "Familles OTA";

                // Titre
                int currentRow = 0;
                // The title goes in row 0. A null clientName or targetVersion interpolates as
                // empty text.
                worksheet.Cells[currentRow, 0].Value = $"Déploiement OTA - {clientName} - Version {targetVersion}";
                worksheet.Cells[currentRow, 0].Font.Size = 14;
                worksheet.Cells[currentRow, 0].Font.Bold = true;
                // Advancing by two leaves row 1 blank, so the header lands on row 2.
                currentRow += 2;

                // En-têtes
                var headerRange = worksheet.Range.FromLTRB(0, currentRow, 5, currentRow);
                // Columns 0 to 5 (A to F) get a gray fill and bold text. Range styling does not
                // depend on the values written next.
                headerRange.FillColor = System.Drawing.Color.FromArgb(217, 217, 217);
                headerRange.Font.Bold = true;

                // On family rows column 3 holds a variant count, while on sub-family rows it holds
                // the firmware text.
                worksheet.Cells[currentRow, 0].Value = "Sélectionné";
                worksheet.Cells[currentRow, 1].Value = "Brand";
                worksheet.Cells[currentRow, 2].Value = "Hardware";
                worksheet.Cells[currentRow, 3].Value = "DisplayFirmware";
                worksheet.Cells[currentRow, 4].Value = "Devices";
                worksheet.Cells[currentRow, 5].Value = "Inclus";
                currentRow++;

                // Données
                foreach (var family in families.OrderBy(f => f.Brand).ThenBy(f => f.Hardware))
                {
                    // A checkmark appears only for a fully selected family. "Inclus" stays blank
                    // at family level. For example, a family with 3 sub-families shows "3
                    // variantes".
                    worksheet.Cells[currentRow, 0].Value = family.IsSelected ? "✓" : "";
                    worksheet.Cells[currentRow, 1].Value = family.Brand;
                    worksheet.Cells[currentRow, 2].Value = family.Hardware;
                    worksheet.Cells[currentRow, 3].Value = $"{family.SubFamilies.Count} variantes";
                    worksheet.Cells[currentRow, 4].Value = family.TotalDeviceCount;
                    worksheet.Cells[currentRow, 5].Value = "";

                    // Mettre en gras la ligne de famille
                    worksheet.Range.FromLTRB(0, currentRow, 5, currentRow).Font.Bold = true;

                    // Colorier si sélectionné
                    if (family.IsSelected || family.IsPartiallySelected)
                    {
                        // A partially selected family gets the same light blue as a fully selected
                        // one.
                        var fillColor = System.Drawing.Color.FromArgb(217, 234, 250);
                        worksheet.Range.FromLTRB(0, currentRow, 5, currentRow).FillColor = fillColor;
                    }

                    currentRow++;

                    // Sous-familles
                    foreach (var subFamily in family.SubFamilies.OrderBy(sf => sf.DisplayFirmware))
                    {
                        // Sub-family rows leave columns 0 to 2 blank. They indent the firmware by
                        // two spaces and put a checkmark in "Inclus" when included.
                        worksheet.Cells[currentRow, 0].Value = "";
                        worksheet.Cells[currentRow, 1].Value = "";
                        worksheet.Cells[currentRow, 2].Value = "";
                        worksheet.Cells[currentRow, 3].Value = "  " + subFamily.DisplayFirmware;
                        worksheet.Cells[currentRow, 4].Value = subFamily.DeviceCount;
                        worksheet.Cells[currentRow, 5].Value = subFamily.IsIncluded ? "✓" : "";

                        // Colorier si sélectionné
                        if (subFamily.IsIncluded)
                        {
                            // A pale fill is applied only when the sub-family is included and its
                            // parent is selected or partially selected. Both choices of the
                            // ternary yield the same color.
                            if (family.IsSelected || family.IsPartiallySelected)
                            {
                                var fillColor = family.IsSelected
                                    ? System.Drawing.Color.FromArgb(242, 248, 253)
                                    : System.Drawing.Color.FromArgb(242, 248, 253);
                                worksheet.Range.FromLTRB(0, currentRow, 5, currentRow).FillColor = fillColor;
                            }
                        }

                        currentRow++;
                    }
                }

                // Ligne de total
                currentRow++;
                // The extra increment before this line leaves one blank row. For example, if the
                // last sub-family sits in row 9, the counter is 10, then 11, so the total goes in
                // row 11 and row 10 stays empty.
                worksheet.Cells[currentRow, 0].Value = "TOTAL";
                // Only fully selected families are counted. Partially selected ones are left out.
                worksheet.Cells[currentRow, 1].Value = $"{families.Count(f => f.IsSelected)} familles sélectionnées";

                // The device total also covers only fully selected families. For example, A
                // selected with 12 included devices and B partially selected with 5 gives a total
                // of 12 and the label "1 familles sélectionnées".
                var totalDevices = families.Where(f => f.IsSelected).Sum(f => f.IncludedDeviceCount);
                worksheet.Cells[currentRow, 4].Value = totalDevices;

                worksheet.Range.FromLTRB(0, currentRow, 5, currentRow).Font.Bold = true;
                worksheet.Range.FromLTRB(0, currentRow, 5, currentRow).FillColor = System.Drawing.Color.FromArgb(255, 242, 204);

                // Ajuster les largeurs de colonnes
                worksheet.Columns[0].WidthInCharacters = 12;
                // Widths are fixed values and are not fitted to the content.
                worksheet.Columns[1].WidthInCharacters = 20;
                worksheet.Columns[2].WidthInCharacters = 20;
                worksheet.Columns[3].WidthInCharacters = 30;
                worksheet.Columns[4].WidthInCharacters = 10;
                worksheet.Columns[5].WidthInCharacters = 10;

                // Feuille 2 : Liste complète des diffuseurs (si fournie)
                if (allDevices != null && allDevices.Count > 0)
                {
                    // A null or empty device list produces a single-sheet workbook.
                    _logger.LogInformation("[DeploymentExportService] Adding devices tab with {DeviceCount} devices", allDevices.Count);

                    // This sheet is added after the families sheet, so it becomes the second tab.
                    var devicesSheet = workbook.Worksheets.Add("Tous les diffuseurs");
                    // The same counter is reused, restarting at row 0 for this sheet.
                    currentRow = 0;

                    // Titre
                    devicesSheet.Cells[currentRow, 0].Value = $"Liste complète des diffuseurs - {clientName}";
                    devicesSheet.Cells[currentRow, 0].Font.Size = 14;
                    devicesSheet.Cells[currentRow, 0].Font.Bold = true;
                    currentRow += 2;

                    // En-têtes
                    var devHeaderRange = devicesSheet.Range.FromLTRB(0, currentRow, 4, currentRow);
                    // This header spans five columns, A to E, one fewer than the first sheet.
                    devHeaderRange.FillColor = System.Drawing.Color.FromArgb(217, 217, 217);
                    devHeaderRange.Font.Bold = true;

                    devicesSheet.Cells[currentRow, 0].Value = "Nom du diffuseur";
                    devicesSheet.Cells[currentRow, 1].Value = "ScheduleLevelPath";
                    devicesSheet.Cells[currentRow, 2].Value = "Brand";
                    devicesSheet.Cells[currentRow, 3].Value = "Model";
                    devicesSheet.Cells[currentRow, 4].Value = "Firmware";
                    currentRow++;

                    // Données
                    foreach (var device in allDevices.OrderBy(d => d.ScheduleLevelPath).ThenBy(d => d.Name))
                    {
                        // Devices are sorted by ScheduleLevelPath, then Name, with one row each
                        // and no grouping or total.
                        devicesSheet.Cells[currentRow, 0].Value = device.Name;
                        devicesSheet.Cells[currentRow, 1].Value = device.ScheduleLevelPath;
                        devicesSheet.Cells[currentRow, 2].Value = device.Brand;
                        // The "Model" column is filled from the device's Hardware value.
                        devicesSheet.Cells[currentRow, 3].Value = device.Hardware;
                        devicesSheet.Cells[currentRow, 4].Value = device.DisplayFirmware;
                        currentRow++;
                    }

                    // Ajuster les largeurs de colonnes
                    devicesSheet.Columns[0].WidthInCharacters = 30;
                    devicesSheet.Columns[1].WidthInCharacters = 50;
                    devicesSheet.Columns[2].WidthInCharacters = 20;
                    devicesSheet.Columns[3].WidthInCharacters = 20;
                    devicesSheet.Columns[4].WidthInCharacters = 30;

                    // The logged count equals the number of data rows written, excluding the title
                    // and header.
                    _logger.LogInformation("[DeploymentExportService] Devices tab added with {Rows} rows", allDevices.Count);
                }

                // Sauvegarder en MemoryStream
                var stream = new MemoryStream();
                // The workbook is disposed by its using declaration when the method exits. The
                // stream is not disposed here, so it passes to the caller, who owns it.
                workbook.SaveDocument(stream, DocumentFormat.Xlsx);
                // Rewinding is needed because saving leaves the position at the end, and a caller
                // reading from there would get no bytes.
                stream.Position = 0;

                // Length is the size of the saved xlsx in bytes.
                _logger.LogInformation("[DeploymentExportService] Excel export completed successfully ({Size} bytes)", stream.Length);

                return stream;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "[DeploymentExportService] Error exporting families to Excel");
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }
    }
}
