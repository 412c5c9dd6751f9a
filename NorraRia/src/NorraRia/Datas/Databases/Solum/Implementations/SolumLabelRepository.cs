using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Solum.Interfaces;
using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Implementations;

/// <summary>
/// The labels of the ESL cloud (table SolumLabels), in the style of SolumCompanyRepository: errors
/// reach the caller, columns are read by name.
/// </summary>
public class SolumLabelRepository : ISolumLabelRepository
{
    private readonly string _connectionString;
    private readonly ILogger<SolumLabelRepository> _logger;

    public SolumLabelRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<SolumLabelRepository> logger)
    {
        // Both dependencies are checked here, so a missing connection string or logger fails at
        // construction.
        _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<SolumLabelModel?> GetByLabelCodeAsync(string labelCode)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        // There is no ORDER BY, so if several rows share a labelCode, which one comes back is not
        // fixed. Columns are mapped by name, so the column order of SELECT * does not matter.
        using var command = new SqlCommand("SELECT * FROM SolumLabels WHERE labelCode = @LabelCode", connection);
        command.Parameters.AddWithValue("@LabelCode", labelCode);
        using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            return MapReaderToModel(reader);
        }
        return null;
    }

    public async Task<int> CreateAsync(SolumLabelModel label)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        // The CAST makes the identity an int. CreatedAt falls back to UTC now when the model
        // leaves it at its default.
        using var command = new SqlCommand("INSERT INTO SolumLabels (labelCode,companyCompteur,gatewayCompteur,labelName,modelType,firmwareVersion,imageWidth,imageHeight,isColor,colorDepth,maxPages,supportsDithering,networkStatus,updateStatus,battery,batteryLevel,signal,dataChannelRssi,temperature,lastResponseTime,articleId,articleName,templateName,floor,shelfId,shelfFloor,displayOrder,isRailTag,isWifiTag,ssid,additionalBattery,additionalBatteryLevel,errorStatus,isActive,createdAt,lastSyncAt) VALUES (@LabelCode,@CompanyCompteur,@GatewayCompteur,@LabelName,@ModelType,@FirmwareVersion,@ImageWidth,@ImageHeight,@IsColor,@ColorDepth,@MaxPages,@SupportsDithering,@NetworkStatus,@UpdateStatus,@Battery,@BatteryLevel,@Signal,@DataChannelRssi,@Temperature,@LastResponseTime,@ArticleId,@ArticleName,@TemplateName,@Floor,@ShelfId,@ShelfFloor,@DisplayOrder,@IsRailTag,@IsWifiTag,@Ssid,@AdditionalBattery,@AdditionalBatteryLevel,@ErrorStatus,@IsActive,@CreatedAt,@LastSyncAt); SELECT CAST(SCOPE_IDENTITY() AS INT);", connection);
        AddParameters(command, label);
        var result = await command.ExecuteScalarAsync();
        // Without a result the id stays 0, and 0 is what the caller receives.
        label.Compteur = result != null ? Convert.ToInt32(result) : 0;
        return label.Compteur;
    }

    public async Task<bool> UpdateAsync(SolumLabelModel label)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        // createdAt is not in the SET list, so an update never changes the creation time, even
        // though AddParameters binds @CreatedAt.
        using var command = new SqlCommand(@"UPDATE SolumLabels SET
                labelCode = @LabelCode,
                companyCompteur = @CompanyCompteur,
                gatewayCompteur = @GatewayCompteur,
                labelName = @LabelName,
                modelType = @ModelType,
                firmwareVersion = @FirmwareVersion,
                imageWidth = @ImageWidth,
                imageHeight = @ImageHeight,
                isColor = @IsColor,
                colorDepth = @ColorDepth,
                maxPages = @MaxPages,
                supportsDithering = @SupportsDithering,
                networkStatus = @NetworkStatus,
                updateStatus = @UpdateStatus,
                battery = @Battery,
                batteryLevel = @BatteryLevel,
                signal = @Signal,
                dataChannelRssi = @DataChannelRssi,
                temperature = @Temperature,
                lastResponseTime = @LastResponseTime,
                articleId = @ArticleId,
                articleName = @ArticleName,
                templateName = @TemplateName,
                floor = @Floor,
                shelfId = @ShelfId,
                shelfFloor = @ShelfFloor,
                displayOrder = @DisplayOrder,
                isRailTag = @IsRailTag,
                isWifiTag = @IsWifiTag,
                ssid = @Ssid,
                additionalBattery = @AdditionalBattery,
                additionalBatteryLevel = @AdditionalBatteryLevel,
                errorStatus = @ErrorStatus,
                isActive = @IsActive,
                lastSyncAt = @LastSyncAt
            WHERE compteur = @Compteur", connection);
        AddParameters(command, label);
        command.Parameters.AddWithValue("@Compteur", label.Compteur);
        // False when no row has that compteur.
        return await command.ExecuteNonQueryAsync() > 0;
    }

    /// <summary>
    /// Removes the company's labels whose code the cloud no longer lists; answers how many went.
    /// </summary>
    public async Task<int> DeleteLabelsNotInListAsync(int companyCompteur, List<string> labelCodes)
    {
        // Each code gets its own parameter, named @Code0, @Code1 and so on. The SQL text is built
        // after the loop because the names are only known then. An empty list drops the NOT IN
        // clause and deletes every label of the company. SQL Server accepts at most 2100
        // parameters per request, so alongside @CompanyCompteur the list can hold 2099 codes.
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        using var command = new SqlCommand("", connection);
        command.Parameters.AddWithValue("@CompanyCompteur", companyCompteur);
        var names = new List<string>();
        for (int i = 0; i < labelCodes.Count; i++)
        {
            names.Add("@Code" + i);
            command.Parameters.AddWithValue("@Code" + i, labelCodes[i]);
        }
        // For example, codes ["A1","B2"] give "... AND labelCode NOT IN (@Code0,@Code1)". Only the
        // names enter the text; the codes themselves stay in parameters.
        command.CommandText = "DELETE FROM SolumLabels WHERE companyCompteur = @CompanyCompteur"
            + (names.Count > 0 ? " AND labelCode NOT IN (" + string.Join(",", names) + ")" : "");
        int deleted = await command.ExecuteNonQueryAsync();
        // Logged even when no row was removed.
        _logger.LogInformation("[SolumLabelRepository] {Count} label(s) no longer listed removed for company {Company}", deleted, companyCompteur);
        return deleted;
    }

    private static void AddParameters(SqlCommand command, SolumLabelModel label)
    {
        // LabelCode and CompanyCompteur are bound as they are, with no NULL fallback.
        command.Parameters.AddWithValue("@LabelCode", label.LabelCode);
        command.Parameters.AddWithValue("@CompanyCompteur", label.CompanyCompteur);
        // The cast to object? lets DBNull.Value stand in for null. A bare null would leave the
        // parameter unsupplied, and SQL Server would refuse the statement.
        command.Parameters.AddWithValue("@GatewayCompteur", (object?)label.GatewayCompteur ?? DBNull.Value);
        command.Parameters.AddWithValue("@LabelName", (object?)label.LabelName ?? DBNull.Value);
        command.Parameters.AddWithValue("@ModelType", (object?)label.ModelType ?? DBNull.Value);
        command.Parameters.AddWithValue("@FirmwareVersion", (object?)label.FirmwareVersion ?? DBNull.Value);
        command.Parameters.AddWithValue("@ImageWidth", (object?)label.ImageWidth ?? DBNull.Value);
        command.Parameters.AddWithValue("@ImageHeight", (object?)label.ImageHeight ?? DBNull.Value);
        command.Parameters.AddWithValue("@IsColor", label.IsColor);
        command.Parameters.AddWithValue("@ColorDepth", (object?)label.ColorDepth ?? DBNull.Value);
        command.Parameters.AddWithValue("@MaxPages", label.MaxPages);
        command.Parameters.AddWithValue("@SupportsDithering", label.SupportsDithering);
        command.Parameters.AddWithValue("@NetworkStatus", label.NetworkStatus);
        command.Parameters.AddWithValue("@UpdateStatus", (object?)label.UpdateStatus ?? DBNull.Value);
        command.Parameters.AddWithValue("@Battery", (object?)label.Battery ?? DBNull.Value);
        command.Parameters.AddWithValue("@BatteryLevel", (object?)label.BatteryLevel ?? DBNull.Value);
        command.Parameters.AddWithValue("@Signal", (object?)label.Signal ?? DBNull.Value);
        command.Parameters.AddWithValue("@DataChannelRssi", (object?)label.DataChannelRssi ?? DBNull.Value);
        command.Parameters.AddWithValue("@Temperature", (object?)label.Temperature ?? DBNull.Value);
        command.Parameters.AddWithValue("@LastResponseTime", (object?)label.LastResponseTime ?? DBNull.Value);
        command.Parameters.AddWithValue("@ArticleId", (object?)label.ArticleId ?? DBNull.Value);
        command.Parameters.AddWithValue("@ArticleName", (object?)label.ArticleName ?? DBNull.Value);
        command.Parameters.AddWithValue("@TemplateName", (object?)label.TemplateName ?? DBNull.Value);
        command.Parameters.AddWithValue("@Floor", (object?)label.Floor ?? DBNull.Value);
        command.Parameters.AddWithValue("@ShelfId", (object?)label.ShelfId ?? DBNull.Value);
        command.Parameters.AddWithValue("@ShelfFloor", (object?)label.ShelfFloor ?? DBNull.Value);
        command.Parameters.AddWithValue("@DisplayOrder", (object?)label.DisplayOrder ?? DBNull.Value);
        command.Parameters.AddWithValue("@IsRailTag", label.IsRailTag);
        command.Parameters.AddWithValue("@IsWifiTag", label.IsWifiTag);
        command.Parameters.AddWithValue("@Ssid", (object?)label.Ssid ?? DBNull.Value);
        command.Parameters.AddWithValue("@AdditionalBattery", (object?)label.AdditionalBattery ?? DBNull.Value);
        command.Parameters.AddWithValue("@AdditionalBatteryLevel", (object?)label.AdditionalBatteryLevel ?? DBNull.Value);
        command.Parameters.AddWithValue("@ErrorStatus", (object?)label.ErrorStatus ?? DBNull.Value);
        command.Parameters.AddWithValue("@IsActive", label.IsActive);
        // A default CreatedAt becomes UTC now. This only reaches the table on insert, since the
        // UPDATE does not set createdAt.
        command.Parameters.AddWithValue("@CreatedAt", label.CreatedAt == default ? DateTime.UtcNow : label.CreatedAt);
        command.Parameters.AddWithValue("@LastSyncAt", (object?)label.LastSyncAt ?? DBNull.Value);
    }

    private static SolumLabelModel MapReaderToModel(SqlDataReader reader)
    {
        // GetInt32, GetString, GetBoolean and GetDateTime require the column to have exactly that
        // type and do not convert. compteur, companyCompteur, maxPages and createdAt are read
        // without a NULL check, so a NULL in any of them throws. NULL booleans read as false and a
        // NULL labelCode reads as "".
        return new SolumLabelModel
        {
            Compteur = reader.GetInt32(reader.GetOrdinal("compteur")),
            LabelCode = reader.IsDBNull(reader.GetOrdinal("labelCode")) ? string.Empty : reader.GetString(reader.GetOrdinal("labelCode")),
            CompanyCompteur = reader.GetInt32(reader.GetOrdinal("companyCompteur")),
            GatewayCompteur = reader.IsDBNull(reader.GetOrdinal("gatewayCompteur")) ? null : reader.GetInt32(reader.GetOrdinal("gatewayCompteur")),
            LabelName = reader.IsDBNull(reader.GetOrdinal("labelName")) ? null : reader.GetString(reader.GetOrdinal("labelName")),
            ModelType = reader.IsDBNull(reader.GetOrdinal("modelType")) ? null : reader.GetString(reader.GetOrdinal("modelType")),
            FirmwareVersion = reader.IsDBNull(reader.GetOrdinal("firmwareVersion")) ? null : reader.GetString(reader.GetOrdinal("firmwareVersion")),
            ImageWidth = reader.IsDBNull(reader.GetOrdinal("imageWidth")) ? null : reader.GetInt32(reader.GetOrdinal("imageWidth")),
            ImageHeight = reader.IsDBNull(reader.GetOrdinal("imageHeight")) ? null : reader.GetInt32(reader.GetOrdinal("imageHeight")),
            IsColor = !reader.IsDBNull(reader.GetOrdinal("isColor")) && reader.GetBoolean(reader.GetOrdinal("isColor")),
            ColorDepth = reader.IsDBNull(reader.GetOrdinal("colorDepth")) ? null : reader.GetString(reader.GetOrdinal("colorDepth")),
            MaxPages = reader.GetInt32(reader.GetOrdinal("maxPages")),
            SupportsDithering = !reader.IsDBNull(reader.GetOrdinal("supportsDithering")) && reader.GetBoolean(reader.GetOrdinal("supportsDithering")),
            NetworkStatus = !reader.IsDBNull(reader.GetOrdinal("networkStatus")) && reader.GetBoolean(reader.GetOrdinal("networkStatus")),
            UpdateStatus = reader.IsDBNull(reader.GetOrdinal("updateStatus")) ? null : reader.GetString(reader.GetOrdinal("updateStatus")),
            Battery = reader.IsDBNull(reader.GetOrdinal("battery")) ? null : reader.GetString(reader.GetOrdinal("battery")),
            BatteryLevel = reader.IsDBNull(reader.GetOrdinal("batteryLevel")) ? null : reader.GetString(reader.GetOrdinal("batteryLevel")),
            Signal = reader.IsDBNull(reader.GetOrdinal("signal")) ? null : reader.GetString(reader.GetOrdinal("signal")),
            DataChannelRssi = reader.IsDBNull(reader.GetOrdinal("dataChannelRssi")) ? null : reader.GetInt32(reader.GetOrdinal("dataChannelRssi")),
            Temperature = reader.IsDBNull(reader.GetOrdinal("temperature")) ? null : reader.GetInt32(reader.GetOrdinal("temperature")),
            LastResponseTime = reader.IsDBNull(reader.GetOrdinal("lastResponseTime")) ? null : reader.GetDateTime(reader.GetOrdinal("lastResponseTime")),
            ArticleId = reader.IsDBNull(reader.GetOrdinal("articleId")) ? null : reader.GetString(reader.GetOrdinal("articleId")),
            ArticleName = reader.IsDBNull(reader.GetOrdinal("articleName")) ? null : reader.GetString(reader.GetOrdinal("articleName")),
            TemplateName = reader.IsDBNull(reader.GetOrdinal("templateName")) ? null : reader.GetString(reader.GetOrdinal("templateName")),
            Floor = reader.IsDBNull(reader.GetOrdinal("floor")) ? null : reader.GetString(reader.GetOrdinal("floor")),
            ShelfId = reader.IsDBNull(reader.GetOrdinal("shelfId")) ? null : reader.GetString(reader.GetOrdinal("shelfId")),
            ShelfFloor = reader.IsDBNull(reader.GetOrdinal("shelfFloor")) ? null : reader.GetInt32(reader.GetOrdinal("shelfFloor")),
            DisplayOrder = reader.IsDBNull(reader.GetOrdinal("displayOrder")) ? null : reader.GetInt32(reader.GetOrdinal("displayOrder")),
            IsRailTag = !reader.IsDBNull(reader.GetOrdinal("isRailTag")) && reader.GetBoolean(reader.GetOrdinal("isRailTag")),
            IsWifiTag = !reader.IsDBNull(reader.GetOrdinal("isWifiTag")) && reader.GetBoolean(reader.GetOrdinal("isWifiTag")),
            Ssid = reader.IsDBNull(reader.GetOrdinal("ssid")) ? null : reader.GetString(reader.GetOrdinal("ssid")),
            AdditionalBattery = reader.IsDBNull(reader.GetOrdinal("additionalBattery")) ? null : reader.GetString(reader.GetOrdinal("additionalBattery")),
            AdditionalBatteryLevel = reader.IsDBNull(reader.GetOrdinal("additionalBatteryLevel")) ? null : reader.GetString(reader.GetOrdinal("additionalBatteryLevel")),
            ErrorStatus = reader.IsDBNull(reader.GetOrdinal("errorStatus")) ? null : reader.GetString(reader.GetOrdinal("errorStatus")),
            IsActive = !reader.IsDBNull(reader.GetOrdinal("isActive")) && reader.GetBoolean(reader.GetOrdinal("isActive")),
            CreatedAt = reader.GetDateTime(reader.GetOrdinal("createdAt")),
            LastSyncAt = reader.IsDBNull(reader.GetOrdinal("lastSyncAt")) ? null : reader.GetDateTime(reader.GetOrdinal("lastSyncAt")),
        };
    }
}
