/*
 * Reads and writes rows of the Computers table in SQL Server through Microsoft.Data.SqlClient, and
 * each call opens its own connection, runs parameterized SQL and logs what happens. The single
 * lookups and the create, update and delete methods map whole rows to TVTComputer through one
 * ordinal-based mapper, so they all depend on its column order. A second group builds a two-level
 * view of state-3 screens under a schedule path, first by Brand and Hardware and then by
 * DisplayFirmware. That view adds sentinel buckets for missing data, and the labels that
 * GetDistinctFamiliesAsync emits are the ones GetDistinctSubFamiliesAsync recognises. The
 * ring-selection count and search methods build the same dynamic filter from family, firmware,
 * search and exclusion inputs, and the search first refreshes eligibility columns through the
 * injected service.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using NorraRia.Datas.Databases.Deployments.Models;
using NorraRia.Datas.Databases.Devices.Interfaces;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Common.Services.Interfaces;
using QuaviZo.sources;

namespace NorraRia.Datas.Databases.Devices.Implementations;

/// <summary>
/// Each public method catches any exception, logs it and returns a fallback instead of rethrowing.
/// Single lookups return null, list methods return the list as filled so far, counts and
/// AddComputerAsync return 0, writes return false, and the tuple methods return whatever counts
/// were set before the failure.
/// </summary>
public class ComputerRepository : IComputerRepository
{
    /// <summary>
    /// Used by the four write methods (AddComputerAsync, UpdateComputerAsync, DeleteComputerAsync,
    /// UpdateLastModifiedAsync). Every other method opens _connectionStringRead.
    /// </summary>
    private readonly string _connectionString;
    private readonly string _connectionStringRead;
    private readonly ILogger<ComputerRepository> _logger;
    /// <summary>
    /// Called only by SearchDevicesForRingSelectionAsync, which has it rewrite the eligibility
    /// columns before its SELECT.
    /// </summary>
    private readonly IOtaEligibilityService _otaEligibilityService;

    /// <summary>
    /// A null connection string, logger or eligibility service throws ArgumentNullException here,
    /// at construction, rather than on the first query.
    /// </summary>
    public ComputerRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<ComputerRepository> logger, IOtaEligibilityService otaEligibilityService)
    {
        _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
        // Both strings hold the same value, so reads and writes reach the same database. Reads
        // could be sent elsewhere by changing only this assignment.
        _connectionStringRead = _connectionString;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _otaEligibilityService = otaEligibilityService ?? throw new ArgumentNullException(nameof(otaEligibilityService));
    }

    /// <summary>
    /// Maps the current row purely by ordinal, so it relies on the first twenty columns returned by
    /// SELECT * being in exactly this order and of these types. Reordering or retyping those
    /// columns shifts values into the wrong properties or makes a Get call throw
    /// InvalidCastException. Any further columns in the table are not read here.
    /// </summary>
    private TVTComputer MapReaderToComputer(SqlDataReader reader)
    {
        // A NULL column leaves the property at whatever a new TVTComputer holds. If a date
        // property holds default(DateTime), year 1, AddComputerAsync and UpdateComputerAsync send
        // it back as DBNull through their Year > 1900 test, so NULL dates round-trip.
        var computer = new TVTComputer();

        // Ordre des colonnes selon SELECT * FROM Computers
        if (!reader.IsDBNull(0)) computer.compteur = reader.GetInt32(0);
        if (!reader.IsDBNull(1)) computer.company_ID = reader.GetInt32(1);
        if (!reader.IsDBNull(2)) computer.PCName = reader.GetString(2);
        if (!reader.IsDBNull(3)) computer.type = reader.GetInt32(3);
        if (!reader.IsDBNull(4)) computer.machineCode = reader.GetString(4);
        if (!reader.IsDBNull(5)) computer.MAC = reader.GetString(5);
        if (!reader.IsDBNull(6)) computer.Level = reader.GetInt32(6);
        if (!reader.IsDBNull(7)) computer.Param1 = reader.GetString(7);
        if (!reader.IsDBNull(8)) computer.Param2 = reader.GetString(8);
        if (!reader.IsDBNull(9)) computer.Param3 = reader.GetString(9);
        if (!reader.IsDBNull(10)) computer.Param4 = reader.GetString(10);
        if (!reader.IsDBNull(11)) computer.Param5 = reader.GetString(11);
        if (!reader.IsDBNull(12)) computer.lastModified = reader.GetDateTime(12);
        if (!reader.IsDBNull(13)) computer.compteurEVW = reader.GetInt32(13);
        if (!reader.IsDBNull(14)) computer.dateCommande = reader.GetDateTime(14);
        if (!reader.IsDBNull(15)) computer.dateFinGarantie = reader.GetDateTime(15);
        if (!reader.IsDBNull(16)) computer.numeroSerie = reader.GetString(16);
        if (!reader.IsDBNull(17)) computer.numeroCommande = reader.GetString(17);
        if (!reader.IsDBNull(18)) computer.site = reader.GetString(18);
        if (!reader.IsDBNull(19)) computer.state = reader.GetInt32(19);

        return computer;
    }

    /// <summary>
    /// Returns the first row matching the parameter, or null both when nothing matches and when any
    /// error occurs. Callers cannot tell a missing computer from a failed query except through the
    /// error log.
    /// </summary>
    public async Task<TVTComputer?> GetComputerByIdAsync(int id)
    {
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            // The connection is opened inside the try, so a connection failure is logged and
            // becomes the null result like any other error.
            await connection.OpenAsync();
            const string sql = "SELECT * FROM Computers WHERE Computers.compteurEVW = @Id";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Id", System.Data.SqlDbType.Int)).Value = id;
            using var reader = await command.ExecuteReaderAsync();
            // Only the first row is mapped, and any further matches are ignored. The query has no
            // ORDER BY, so which row comes first is not fixed when several rows match.
            if (await reader.ReadAsync())
            {
                return MapReaderToComputer(reader);
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, and control falls through to the null return
            // below.
            _logger.LogError(ex, "Error retrieving computer by ID {Id}: {Message}", id, ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Matches PCName exactly, as far as the column's collation compares text. A null pcName leaves
    /// the parameter Value null rather than DBNull, which SqlClient treats as not supplied, so the
    /// query fails and the method logs and returns null.
    /// </summary>
    public async Task<TVTComputer?> GetComputerByNameAsync(string pcName)
    {
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();
            const string sql = "SELECT * FROM Computers WHERE Computers.PCName = @PCName";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255)).Value = pcName;
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                return MapReaderToComputer(reader);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving computer by name {PCName}: {Message}", pcName, ex.Message);
        }
        return null;
    }

    /// <summary>
    /// No normalisation is applied, so the MAC string must match the stored text, separators
    /// included, as the column collation compares it.
    /// </summary>
    public async Task<TVTComputer?> GetComputerByMacAsync(string mac)
    {
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();
            const string sql = "SELECT * FROM Computers WHERE Computers.MAC = @MAC";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255)).Value = mac;
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                return MapReaderToComputer(reader);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving computer by MAC {MAC}: {Message}", mac, ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Looks up by compteurEVW, the identifier that GetDeviceIdsBySubFamilyAsync returns and that
    /// the ring-selection methods return as Id and exclude by, so ids from those methods resolve
    /// through here.
    /// </summary>
    public async Task<TVTComputer?> GetComputerByCompteurEVWAsync(int compteurEVW)
    {
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();
            const string sql = "SELECT * FROM Computers WHERE Computers.compteurEVW = @CompteurEVW";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@CompteurEVW", System.Data.SqlDbType.Int)).Value = compteurEVW;
            using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
            {
                return MapReaderToComputer(reader);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving computer by compteurEVW {CompteurEVW}: {Message}", compteurEVW, ex.Message);
        }
        return null;
    }

    /// <summary>
    /// Rows come back ordered by PCName. If reading fails partway, the rows already added are
    /// returned, so a short list can also mean an error.
    /// </summary>
    public async Task<List<TVTComputer>> GetAllComputersAsync()
    {
        var computers = new List<TVTComputer>();
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();
            const string sql = "SELECT * FROM Computers ORDER BY Computers.PCName";
            using var command = new SqlCommand(sql, connection);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                computers.Add(MapReaderToComputer(reader));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving all computers: {Message}", ex.Message);
        }
        return computers;
    }

    /// <summary>
    /// Uses the same PCName order, restricted to one company_ID. An unknown companyId simply yields
    /// an empty list.
    /// </summary>
    public async Task<List<TVTComputer>> GetComputersByCompanyIdAsync(int companyId)
    {
        var computers = new List<TVTComputer>();
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();
            const string sql = "SELECT * FROM Computers WHERE Computers.company_ID = @CompanyId ORDER BY Computers.PCName";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@CompanyId", System.Data.SqlDbType.Int)).Value = companyId;
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                computers.Add(MapReaderToComputer(reader));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving computers for company {CompanyId}: {Message}", companyId, ex.Message);
        }
        return computers;
    }

    /// <summary>
    /// Inserts every mapped column except compteur, which the database generates, and returns that
    /// new key. It returns 0 when anything fails, so 0 is the failure signal for callers.
    /// </summary>
    public async Task<int> AddComputerAsync(TVTComputer computer)
    {
        using var connection = new SqlConnection(_connectionString);
        // Stays 0 unless both the insert and the identity read succeed.
        int newId = 0;
        try
        {
            await connection.OpenAsync();
            // The INSERT and SELECT SCOPE_IDENTITY() run as one batch on one command, so the
            // identity read is the one this insert produced in this scope, not one from another
            // session or from a trigger.
            const string sql = @"INSERT INTO Computers
                    (company_ID, PCName, type, machineCode, MAC, Level,
                     Param1, Param2, Param3, Param4, Param5,
                     lastModified, compteurEVW, dateCommande, dateFinGarantie,
                     numeroSerie, numeroCommande, site, state)
                    VALUES
                    (@company_ID, @PCName, @type, @machineCode, @MAC, @Level,
                     @Param1, @Param2, @Param3, @Param4, @Param5,
                     @lastModified, @compteurEVW, @dateCommande, @dateFinGarantie,
                     @numeroSerie, @numeroCommande, @site, @state);
                    SELECT SCOPE_IDENTITY();";
            // Null strings are stored as empty strings rather than NULL, so MapReaderToComputer
            // later returns "" for them. Size -1 declares nvarchar(max) for Param1 to Param5.
            // Dates with a year of 1900 or earlier count as unset: lastModified then takes
            // DateTime.Now, while dateCommande and dateFinGarantie become DBNull. For example,
            // default(DateTime) gives NULL in dateCommande but the current local time in
            // lastModified.
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@company_ID", System.Data.SqlDbType.Int)).Value = computer.company_ID;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255)).Value = computer.PCName ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@type", System.Data.SqlDbType.Int)).Value = computer.type;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255)).Value = computer.machineCode ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255)).Value = computer.MAC ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Level", System.Data.SqlDbType.Int)).Value = computer.Level;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param1 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param2 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param3 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param4 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param5 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime2)).Value = computer.lastModified.Year > 1900 ? (object)computer.lastModified : DateTime.Now;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int)).Value = computer.compteurEVW;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@dateCommande", System.Data.SqlDbType.DateTime2)).Value = computer.dateCommande.Year > 1900 ? (object)computer.dateCommande : DBNull.Value;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@dateFinGarantie", System.Data.SqlDbType.DateTime2)).Value = computer.dateFinGarantie.Year > 1900 ? (object)computer.dateFinGarantie : DBNull.Value;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@numeroSerie", System.Data.SqlDbType.NVarChar, 255)).Value = computer.numeroSerie ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@numeroCommande", System.Data.SqlDbType.NVarChar, 255)).Value = computer.numeroCommande ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@site", System.Data.SqlDbType.NVarChar, 255)).Value = computer.site ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@state", System.Data.SqlDbType.Int)).Value = computer.state;
            // The INSERT returns no result set, so the first column of the first row
            // ExecuteScalarAsync sees is the SCOPE_IDENTITY() value.
            var result = await command.ExecuteScalarAsync();
            // SCOPE_IDENTITY() comes back as a decimal, and Convert.ToInt32 narrows it. A DBNull
            // result would make Convert throw InvalidCastException, which the catch turns into a 0
            // return.
            newId = Convert.ToInt32(result);
            // Writes the new key back into the caller's object, so that object can go straight to
            // UpdateComputerAsync or DeleteComputerAsync, which both key on compteur.
            computer.compteur = newId;
            _logger.LogInformation("Computer {PCName} added with ID {Id}", computer.PCName, newId);
            return newId;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error adding computer {PCName}: {Message}", computer.PCName, ex.Message);
        }
        return newId;
    }

    /// <summary>
    /// Overwrites every column of the row whose compteur equals computer.compteur, compteurEVW
    /// included. A partly filled object therefore replaces stored text with empty strings and
    /// stored dates with NULL where its fields are unset.
    /// </summary>
    public async Task<bool> UpdateComputerAsync(TVTComputer computer)
    {
        using var connection = new SqlConnection(_connectionString);
        try
        {
            await connection.OpenAsync();
            const string sql = @"UPDATE Computers SET
                    company_ID = @company_ID,
                    PCName = @PCName,
                    type = @type,
                    machineCode = @machineCode,
                    MAC = @MAC,
                    Level = @Level,
                    Param1 = @Param1,
                    Param2 = @Param2,
                    Param3 = @Param3,
                    Param4 = @Param4,
                    Param5 = @Param5,
                    lastModified = @lastModified,
                    compteurEVW = @compteurEVW,
                    dateCommande = @dateCommande,
                    dateFinGarantie = @dateFinGarantie,
                    numeroSerie = @numeroSerie,
                    numeroCommande = @numeroCommande,
                    site = @site,
                    state = @state
                    WHERE compteur = @compteur";
            // Parameters follow the same null and date rules as AddComputerAsync. lastModified is
            // replaced by DateTime.Now only when its year is 1900 or earlier, so updating an
            // object loaded from the database keeps its old lastModified. UpdateLastModifiedAsync
            // is the call that stamps the current time.
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@compteur", System.Data.SqlDbType.Int)).Value = computer.compteur;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@company_ID", System.Data.SqlDbType.Int)).Value = computer.company_ID;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@PCName", System.Data.SqlDbType.NVarChar, 255)).Value = computer.PCName ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@type", System.Data.SqlDbType.Int)).Value = computer.type;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@machineCode", System.Data.SqlDbType.NVarChar, 255)).Value = computer.machineCode ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@MAC", System.Data.SqlDbType.NVarChar, 255)).Value = computer.MAC ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Level", System.Data.SqlDbType.Int)).Value = computer.Level;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param1 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param2 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param3 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param4 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1)).Value = computer.Param5 ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime2)).Value = computer.lastModified.Year > 1900 ? (object)computer.lastModified : DateTime.Now;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int)).Value = computer.compteurEVW;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@dateCommande", System.Data.SqlDbType.DateTime2)).Value = computer.dateCommande.Year > 1900 ? (object)computer.dateCommande : DBNull.Value;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@dateFinGarantie", System.Data.SqlDbType.DateTime2)).Value = computer.dateFinGarantie.Year > 1900 ? (object)computer.dateFinGarantie : DBNull.Value;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@numeroSerie", System.Data.SqlDbType.NVarChar, 255)).Value = computer.numeroSerie ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@numeroCommande", System.Data.SqlDbType.NVarChar, 255)).Value = computer.numeroCommande ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@site", System.Data.SqlDbType.NVarChar, 255)).Value = computer.site ?? (object)string.Empty;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@state", System.Data.SqlDbType.Int)).Value = computer.state;
            // The affected-row count is discarded, so the method returns true even when no row has
            // this compteur.
            await command.ExecuteNonQueryAsync();
            _logger.LogInformation("Computer {Id} - {PCName} updated", computer.compteur, computer.PCName);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating computer {Id} - {PCName}: {Message}", computer.compteur, computer.PCName, ex.Message);
            // false means an exception occurred, not that the row was missing.
            return false;
        }
    }

    /// <summary>
    /// Deletes by compteur, the identity key that AddComputerAsync returns, not by compteurEVW. As
    /// with the update, true is returned whether or not a row existed.
    /// </summary>
    public async Task<bool> DeleteComputerAsync(int id)
    {
        using var connection = new SqlConnection(_connectionString);
        try
        {
            await connection.OpenAsync();
            const string sql = "DELETE FROM Computers WHERE compteur = @Id";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Id", System.Data.SqlDbType.Int)).Value = id;
            await command.ExecuteNonQueryAsync();
            _logger.LogInformation("Computer {Id} deleted", id);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting computer {Id}: {Message}", id, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Sets only lastModified, using this process's local DateTime.Now rather than UTC, the same
    /// clock that AddComputerAsync and UpdateComputerAsync fall back to. It returns true whether or
    /// not the id matched a row.
    /// </summary>
    public async Task<bool> UpdateLastModifiedAsync(int id)
    {
        using var connection = new SqlConnection(_connectionString);
        try
        {
            await connection.OpenAsync();
            const string sql = "UPDATE Computers SET lastModified = @lastModified WHERE compteur = @Id";
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime2)).Value = DateTime.Now;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Id", System.Data.SqlDbType.Int)).Value = id;
            await command.ExecuteNonQueryAsync();
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating lastModified for computer {Id}: {Message}", id, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Récupère la liste des familles distinctes (Brand, Hardware) pour un niveau hiérarchique donné.
    /// Inclut les écrans dont Brand ou Hardware est NULL avec une famille "⚠️ INCONNU".
    /// </summary>
    public async Task<List<(string brand, string hardware, int deviceCount)>> GetDistinctFamiliesAsync(string scheduleLevelPath, int deviceType)
    {
        // Two queries run on this connection: a grouped count of rows with both Brand and Hardware
        // set, then one count of rows missing either value. Both use the same scope (path prefix,
        // device type, state 3, IsOtaEligible 1 or NULL), so at the SQL level every in-scope row
        // falls into exactly one of them.
        using var connection = new SqlConnection(_connectionStringRead);
        var families = new List<(string, string, int)>();

        try
        {
            await connection.OpenAsync();

            // 1. Récupérer les familles normales (Brand et Hardware non NULL)
            const string sql = @"
                    SELECT
                        Brand,
                        Hardware,
                        COUNT(*) AS DeviceCount
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND Brand IS NOT NULL
                      AND Hardware IS NOT NULL
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                    GROUP BY Brand, Hardware
                    ORDER BY Brand, Hardware";

            // The LIKE pattern is the path followed by %, so it is a prefix match. With "A/B", the
            // paths "A/B", "A/B/C" and also "A/BX" all match, and any % or _ inside the path acts
            // as a wildcard.
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@DeviceType", System.Data.SqlDbType.Int)).Value = deviceType;

            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                var brand = reader.IsDBNull(0) ? null : reader.GetString(0);
                var hardware = reader.IsDBNull(1) ? null : reader.GetString(1);
                var deviceCount = reader.GetInt32(2);

                // The SQL already excludes NULLs, and this check also drops Brand or Hardware
                // values that are empty or only whitespace, which the query lets through.
                if (!string.IsNullOrWhiteSpace(brand) && !string.IsNullOrWhiteSpace(hardware))
                {
                    families.Add((brand, hardware, deviceCount));
                }
            }

            reader.Close();

            // 2. Compter les écrans avec Brand ou Hardware NULL
            const string orphanSql = @"
                    SELECT COUNT(*) AS OrphanCount
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                      AND (Brand IS NULL OR Hardware IS NULL)";

            // Runs on the same connection after the first reader is closed above. Without MARS, a
            // second command could not run while that reader was open.
            using var orphanCommand = new SqlCommand(orphanSql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)orphanCommand.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)orphanCommand.Parameters.Add("@DeviceType", System.Data.SqlDbType.Int)).Value = deviceType;

            // COUNT(*) without GROUP BY always returns exactly one row, so the fallback to 0 only
            // guards a null result.
            var orphanCountResult = await orphanCommand.ExecuteScalarAsync();
            var orphanCount = orphanCountResult != null ? Convert.ToInt32(orphanCountResult) : 0;

            // 3. Si des écrans orphelins existent, ajouter la famille "⚠️ INCONNU"
            if (orphanCount > 0)
            {
                _logger.LogWarning(
                    "[ComputerRepository] Found {OrphanCount} devices with missing Brand/Hardware information (state=3, type={DeviceType}, path={ScheduleLevelPath})",
                    orphanCount, deviceType, scheduleLevelPath);

                // Utiliser des valeurs spéciales pour identifier la famille orpheline
                const string unknownBrand = "⚠️ INCONNU";
                const string unknownHardware = "Informations manquantes";

                // The two literals above are matched exactly by GetDistinctSubFamiliesAsync to
                // switch to its missing-data branch, so changing either one requires the same
                // change there. The entry is appended after the sorted real families, so when
                // present it is last, and its count covers rows missing Brand, Hardware or both.
                families.Add((unknownBrand, unknownHardware, orphanCount));
            }
        }
        catch (Exception ex)
        {
            // On failure the list is returned as filled so far, which can mean real families
            // without the sentinel entry.
            _logger.LogError(ex,
                "Error retrieving distinct families for ScheduleLevelPath {ScheduleLevelPath}: {Message}",
                scheduleLevelPath, ex.Message);
        }

        return families;
    }

    /// <summary>
    /// Récupère la liste des sous-familles (DisplayFirmware) pour une Brand/Hardware donnée.
    /// Gère aussi les écrans avec informations manquantes (Brand/Hardware/DisplayFirmware NULL).
    /// </summary>
    public async Task<List<(string displayFirmware, int deviceCount)>> GetDistinctSubFamiliesAsync(string scheduleLevelPath, string brand, string hardware, int deviceType)
    {
        // The brand and hardware arguments choose the path. The exact sentinel pair from
        // GetDistinctFamiliesAsync yields missing-data buckets, and any other pair yields firmware
        // groups for that family. Every query here uses the same path-prefix, device-type, state 3
        // and IsOtaEligible 1-or-NULL filters.
        using var connection = new SqlConnection(_connectionStringRead);
        var subFamilies = new List<(string, int)>();

        try
        {
            await connection.OpenAsync();

            // Cas spéciaux : gérer les familles avec informations manquantes
            if (brand == "⚠️ INCONNU" && hardware == "Informations manquantes")
            {
                // Écrans avec Brand NULL
                const string brandOrphanSql = @"
                        SELECT COUNT(*) FROM Computers
                        WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                          AND [type] = @DeviceType
                          AND state = 3
                          AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                          AND Brand IS NULL";

                // The first count takes rows with Brand NULL, whatever Hardware is, and the second
                // takes rows with Brand set but Hardware NULL, so the buckets are disjoint and add
                // up to the sentinel count. For example, 3 rows lacking Brand and 2 lacking only
                // Hardware give ("Brand manquant", 3) and ("Hardware manquant", 2) against a
                // family count of 5.
                using var brandCommand = new SqlCommand(brandOrphanSql, connection);
                ((Microsoft.Data.SqlClient.SqlParameter)brandCommand.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
                ((Microsoft.Data.SqlClient.SqlParameter)brandCommand.Parameters.Add("@DeviceType", System.Data.SqlDbType.Int)).Value = deviceType;

                var brandCount = Convert.ToInt32(await brandCommand.ExecuteScalarAsync());
                // Buckets with a zero count are left out, so this branch can return an empty list.
                if (brandCount > 0)
                    subFamilies.Add(("Brand manquant", brandCount));

                // Écrans avec Brand présent mais Hardware NULL
                const string hwOrphanSql = @"
                        SELECT COUNT(*) FROM Computers
                        WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                          AND [type] = @DeviceType
                          AND state = 3
                          AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                          AND Brand IS NOT NULL
                          AND Hardware IS NULL";

                using var hwCommand = new SqlCommand(hwOrphanSql, connection);
                ((Microsoft.Data.SqlClient.SqlParameter)hwCommand.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
                ((Microsoft.Data.SqlClient.SqlParameter)hwCommand.Parameters.Add("@DeviceType", System.Data.SqlDbType.Int)).Value = deviceType;

                var hwCount = Convert.ToInt32(await hwCommand.ExecuteScalarAsync());
                if (hwCount > 0)
                    subFamilies.Add(("Hardware manquant", hwCount));

                // Returns before the firmware queries, which would otherwise compare Brand and
                // Hardware against the sentinel text.
                return subFamilies;
            }

            // 1. Récupérer les sous-familles normales (DisplayFirmware non NULL)
            const string sql = @"
                    SELECT
                        DisplayFirmware,
                        COUNT(*) AS DeviceCount
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND Brand = @Brand
                      AND Hardware = @Hardware
                      AND DisplayFirmware IS NOT NULL
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                    GROUP BY DisplayFirmware
                    ORDER BY DisplayFirmware";

            // Brand and Hardware must equal the arguments exactly, and rows with NULL firmware are
            // left to the second query below.
            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Brand", System.Data.SqlDbType.NVarChar)).Value = brand;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Hardware", System.Data.SqlDbType.NVarChar)).Value = hardware;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@DeviceType", System.Data.SqlDbType.Int)).Value = deviceType;

            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                var displayFirmware = reader.IsDBNull(0) ? null : reader.GetString(0);
                var deviceCount = reader.GetInt32(1);

                // Empty or whitespace-only firmware values are skipped, as in the family listing.
                if (!string.IsNullOrWhiteSpace(displayFirmware))
                {
                    subFamilies.Add((displayFirmware, deviceCount));
                }
            }

            // Closed so the follow-up count can run as the next command on this same connection.
            reader.Close();

            // 2. Compter les écrans avec Brand/Hardware corrects mais DisplayFirmware NULL
            const string firmwareOrphanSql = @"
                    SELECT COUNT(*) FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND Brand = @Brand
                      AND Hardware = @Hardware
                      AND DisplayFirmware IS NULL
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)";

            using var firmwareCommand = new SqlCommand(firmwareOrphanSql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)firmwareCommand.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)firmwareCommand.Parameters.Add("@Brand", System.Data.SqlDbType.NVarChar)).Value = brand;
            ((Microsoft.Data.SqlClient.SqlParameter)firmwareCommand.Parameters.Add("@Hardware", System.Data.SqlDbType.NVarChar)).Value = hardware;
            ((Microsoft.Data.SqlClient.SqlParameter)firmwareCommand.Parameters.Add("@DeviceType", System.Data.SqlDbType.Int)).Value = deviceType;

            var firmwareOrphanCount = Convert.ToInt32(await firmwareCommand.ExecuteScalarAsync());

            // 3. Si des écrans avec firmware manquant existent, les ajouter
            if (firmwareOrphanCount > 0)
            {
                _logger.LogWarning(
                    "[ComputerRepository] Found {Count} devices with missing DisplayFirmware ({Brand}/{Hardware})",
                    firmwareOrphanCount, brand, hardware);

                // Appended after the sorted firmware groups, so this bucket is last. Summed over
                // every non-NULL Brand/Hardware pair, these counts equal missingFirmwareDevices
                // from GetOtaDeploymentStatsAsync, which applies the same filters without a
                // family.
                subFamilies.Add(("⚠️ Firmware non défini", firmwareOrphanCount));
            }
        }
        catch (Exception ex)
        {
            // A failure after the first query returns the firmware groups already read, without
            // the missing-firmware bucket.
            _logger.LogError(ex,
                "Error retrieving sub-families for {Brand}/{Hardware} in ScheduleLevelPath {ScheduleLevelPath}: {Message}",
                brand, hardware, scheduleLevelPath, ex.Message);
        }

        return subFamilies;
    }

    /// <summary>
    /// Compte le nombre total d'écrans pour une famille (Brand/Hardware) dans un ScheduleLevelPath
    /// </summary>
    public async Task<int> GetDeviceCountByFamilyAsync(
        string scheduleLevelPath,
        string brand,
        string hardware)
    {
        // Applies no device type, state or IsOtaEligible filter, so it counts every row under the
        // path with this exact Brand and Hardware. The result can therefore exceed the deviceCount
        // that GetDistinctFamiliesAsync reports for the same family.
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();

            const string sql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND Brand = @Brand
                      AND Hardware = @Hardware";

            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Brand", System.Data.SqlDbType.NVarChar)).Value = brand;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Hardware", System.Data.SqlDbType.NVarChar)).Value = hardware;

            var result = await command.ExecuteScalarAsync();
            // 0 comes back both for an empty family and, through the catch, for a failed query.
            return result != null ? Convert.ToInt32(result) : 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error counting devices for family {Brand}/{Hardware}: {Message}",
                brand, hardware, ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Compte le nombre d'écrans pour une sous-famille (Brand/Hardware/DisplayFirmware) dans un ScheduleLevelPath
    /// </summary>
    public async Task<int> GetDeviceCountBySubFamilyAsync(
        string scheduleLevelPath,
        string brand,
        string hardware,
        string displayFirmware)
    {
        // Uses the same unfiltered scope as GetDeviceCountByFamilyAsync, narrowed to one
        // DisplayFirmware. NULL firmware never satisfies the equality, so the "⚠️ Firmware non
        // défini" bucket cannot be counted through here.
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();

            const string sql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND Brand = @Brand
                      AND Hardware = @Hardware
                      AND DisplayFirmware = @DisplayFirmware";

            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Brand", System.Data.SqlDbType.NVarChar)).Value = brand;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Hardware", System.Data.SqlDbType.NVarChar)).Value = hardware;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@DisplayFirmware", System.Data.SqlDbType.NVarChar)).Value = displayFirmware;

            var result = await command.ExecuteScalarAsync();
            return result != null ? Convert.ToInt32(result) : 0;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error counting devices for sub-family {Brand}/{Hardware}/{DisplayFirmware}: {Message}",
                brand, hardware, displayFirmware, ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Récupère les IDs des écrans pour une sous-famille (Brand/Hardware/DisplayFirmware) dans un ScheduleLevelPath
    /// </summary>
    public async Task<List<int>> GetDeviceIdsBySubFamilyAsync(
        string scheduleLevelPath,
        string brand,
        string hardware,
        string displayFirmware)
    {
        // Returns compteurEVW values ordered by PCName, not compteur. These are the ids the
        // ring-selection methods return as Id and exclude by, and they are not the key that
        // UpdateComputerAsync or DeleteComputerAsync expect.
        var deviceIds = new List<int>();
        using var connection = new SqlConnection(_connectionStringRead);
        try
        {
            await connection.OpenAsync();

            const string sql = @"
                    SELECT compteurEVW
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND Brand = @Brand
                      AND Hardware = @Hardware
                      AND DisplayFirmware = @DisplayFirmware
                    ORDER BY PCName";

            using var command = new SqlCommand(sql, connection);
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@LevelPath", System.Data.SqlDbType.NVarChar)).Value = scheduleLevelPath;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Brand", System.Data.SqlDbType.NVarChar)).Value = brand;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@Hardware", System.Data.SqlDbType.NVarChar)).Value = hardware;
            ((Microsoft.Data.SqlClient.SqlParameter)command.Parameters.Add("@DisplayFirmware", System.Data.SqlDbType.NVarChar)).Value = displayFirmware;

            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // GetInt32 needs a non-NULL compteurEVW on each matched row. A NULL raises an
                // exception that ends the loop, and the ids read so far are returned.
                deviceIds.Add(reader.GetInt32(0));
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error retrieving device IDs for sub-family {Brand}/{Hardware}/{DisplayFirmware}: {Message}",
                brand, hardware, displayFirmware, ex.Message);
        }

        return deviceIds;
    }

    /// <summary>
    /// Compte les écrans disponibles pour la sélection dans le modal Ring Control
    /// </summary>
    public async Task<(int onlineCount, int totalCount)> GetDeviceCountsForRingSelectionAsync(
        string scheduleLevelPath,
        List<(string? Brand, string? Hardware, List<string?> Firmwares)> familyFilters,
        int deviceType,
        string? searchTerm = null,
        List<int>? excludeDeviceIds = null)
    {
        // Builds one family fragment and uses it in two count queries. onlineCount adds state = 3
        // and totalCount does not, so for the same inputs onlineCount never exceeds totalCount.
        using var connection = new SqlConnection(_connectionStringRead);
        int onlineCount = 0;
        int totalCount = 0;
        try
        {
            await connection.OpenAsync();

            // Construire WHERE clause pour les filtres de familles
            var familyConditions = new List<string>();
            // These are parameter templates for the family fragment. Each query below gets its own
            // copies because a SqlParameter can belong to only one command's parameter collection
            // at a time.
            var parameters = new List<SqlParameter>();
            // Numbers the parameter triples across all families so their names stay unique. The
            // first firmware of the first family uses @Brand0, @Hardware0 and @Firmware0, the next
            // firmware of any family uses index 1, and so on.
            int paramIndex = 0;

            foreach (var (brand, hardware, firmwares) in familyFilters)
            {
                // A family whose firmware list is null or empty adds no condition and so does not
                // restrict the result. If no family has firmwares, no family filter is applied at
                // all.
                if (firmwares != null && firmwares.Count > 0)
                {
                    var firmwareConditions = new List<string>();
                    foreach (var fw in firmwares)
                    {
                        // Each firmware becomes a full Brand, Hardware and Firmware triple, and
                        // the triples are joined with OR. A null brand, hardware or firmware is
                        // sent as DBNull.
                        firmwareConditions.Add($"(Brand = @Brand{paramIndex} AND Hardware = @Hardware{paramIndex} AND DisplayFirmware = @Firmware{paramIndex})");
                        parameters.Add(new SqlParameter($"@Brand{paramIndex}", brand ?? (object)DBNull.Value));
                        parameters.Add(new SqlParameter($"@Hardware{paramIndex}", hardware ?? (object)DBNull.Value));
                        parameters.Add(new SqlParameter($"@Firmware{paramIndex}", fw ?? (object)DBNull.Value));
                        paramIndex++;
                    }
                    if (firmwareConditions.Count > 0)
                    {
                        familyConditions.Add("(" + string.Join(" OR ", firmwareConditions) + ")");
                    }
                }
            }

            // With families (B1, H1, [F1, F2]) and (B2, H2, [F3]), this yields AND (((triple 0) OR
            // (triple 1)) OR ((triple 2))) backed by nine parameters. With no usable family the
            // clause is empty.
            string familyWhereClause = familyConditions.Count > 0
                ? "AND (" + string.Join(" OR ", familyConditions) + ")"
                : "";

            // Compter les écrans ONLINE (state = 3)
            string onlineCountSql = $@"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                      {familyWhereClause}
                      {(string.IsNullOrWhiteSpace(searchTerm) ? "" : "AND (PCName LIKE @SearchTerm OR ScheduleLevelFullPath LIKE @SearchTerm)")}
                      {(excludeDeviceIds != null && excludeDeviceIds.Count > 0 ? "AND compteurEVW NOT IN (" + string.Join(",", excludeDeviceIds) + ")" : "")}";

            // Excluded ids are integers written straight into a NOT IN list, so [4, 7] becomes AND
            // compteurEVW NOT IN (4,7). A null or empty list adds nothing.
            using (var onlineCommand = new SqlCommand(onlineCountSql, connection))
            {
                onlineCommand.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                onlineCommand.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                // The term is wrapped as %term%, so it matches anywhere in PCName or in
                // ScheduleLevelFullPath. A blank term adds neither the condition nor the
                // parameter.
                if (!string.IsNullOrWhiteSpace(searchTerm))
                    onlineCommand.Parameters.Add(new SqlParameter("@SearchTerm", System.Data.SqlDbType.NVarChar) { Value = $"%{searchTerm}%" });

                foreach (var param in parameters)
                {
                    // Copies the name and value only, so SqlClient infers the type from the value.
                    onlineCommand.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                }

                var onlineCountResult = await onlineCommand.ExecuteScalarAsync();
                onlineCount = onlineCountResult != null ? Convert.ToInt32(onlineCountResult) : 0;
            }

            // Compter le total d'écrans (tous états)
            string totalCountSql = $@"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                      {familyWhereClause}
                      {(string.IsNullOrWhiteSpace(searchTerm) ? "" : "AND (PCName LIKE @SearchTerm OR ScheduleLevelFullPath LIKE @SearchTerm)")}
                      {(excludeDeviceIds != null && excludeDeviceIds.Count > 0 ? "AND compteurEVW NOT IN (" + string.Join(",", excludeDeviceIds) + ")" : "")}";

            // Runs the same statement without the state = 3 test, with fresh parameter copies for
            // this second command.
            using (var onlineCommand = new SqlCommand(totalCountSql, connection))
            {
                onlineCommand.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                onlineCommand.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                if (!string.IsNullOrWhiteSpace(searchTerm))
                    onlineCommand.Parameters.Add(new SqlParameter("@SearchTerm", System.Data.SqlDbType.NVarChar) { Value = $"%{searchTerm}%" });

                foreach (var param in parameters)
                {
                    onlineCommand.Parameters.Add(new SqlParameter(param.ParameterName, param.Value));
                }

                var totalCountResult = await onlineCommand.ExecuteScalarAsync();
                totalCount = totalCountResult != null ? Convert.ToInt32(totalCountResult) : 0;
            }

            _logger.LogInformation("[ComputerRepository] GetDeviceCountsForRingSelection: Online={OnlineCount}, Total={TotalCount}",
                onlineCount, totalCount);
        }
        catch (Exception ex)
        {
            // If the second query fails, onlineCount keeps its value and the tuple returns it with
            // totalCount 0.
            _logger.LogError(ex, "Error counting devices for ring selection: {Message}", ex.Message);
        }

        return (onlineCount, totalCount);
    }

    /// <summary>
    /// Récupère les statistiques sur les écrans éligibles et non éligibles pour les OTA deployments
    /// </summary>
    public async Task<(int totalDevices, int eligibleDevices, int notEligibleDevices, int orphanDevices, int missingFirmwareDevices)> GetOtaDeploymentStatsAsync(
        string scheduleLevelPath,
        int deviceType)
    {
        // Five COUNT queries run one after another on this one connection. Each is a scalar read,
        // so no reader stays open between them.
        using var connection = new SqlConnection(_connectionStringRead);
        int totalDevices = 0;
        int eligibleDevices = 0;
        int notEligibleDevices = 0;
        int orphanDevices = 0;
        int missingFirmwareDevices = 0;
        try
        {
            await connection.OpenAsync();

            // 1. Total d'écrans dans ce niveau (avant filtre OTA eligibility)
            const string totalSql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3";

            // This is the baseline, with no IsOtaEligible test, and every later count here is a
            // subset of it.
            using (var cmd = new SqlCommand(totalSql, connection))
            {
                cmd.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                cmd.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                var result = await cmd.ExecuteScalarAsync();
                totalDevices = result != null ? Convert.ToInt32(result) : 0;
            }

            // 2. Écrans éligibles (IsOtaEligible = 1 ou NULL)
            const string eligibleSql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)";

            using (var cmd = new SqlCommand(eligibleSql, connection))
            {
                cmd.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                cmd.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                var result = await cmd.ExecuteScalarAsync();
                eligibleDevices = result != null ? Convert.ToInt32(result) : 0;
            }

            // 3. Écrans non éligibles (IsOtaEligible = 0) - informatif
            const string notEligibleSql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND IsOtaEligible = 0";

            // eligibleDevices counts IsOtaEligible 1 or NULL and this counts 0, so when the column
            // holds only those values the two add up to totalDevices. For example, a total of 10
            // with 8 eligible leaves 2 not eligible.
            using (var cmd = new SqlCommand(notEligibleSql, connection))
            {
                cmd.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                cmd.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                var result = await cmd.ExecuteScalarAsync();
                notEligibleDevices = result != null ? Convert.ToInt32(result) : 0;
            }

            // 4. Écrans orphelins (Brand ou Hardware NULL)
            const string orphanSql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                      AND (Brand IS NULL OR Hardware IS NULL)";

            // orphanDevices and missingFirmwareDevices are disjoint parts of eligibleDevices. The
            // first has Brand or Hardware NULL, and the second has both set but DisplayFirmware
            // NULL. orphanDevices equals the sentinel family count from GetDistinctFamiliesAsync
            // for the same path and type.
            using (var cmd = new SqlCommand(orphanSql, connection))
            {
                cmd.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                cmd.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                var result = await cmd.ExecuteScalarAsync();
                orphanDevices = result != null ? Convert.ToInt32(result) : 0;
            }

            // 5. Écrans avec firmware manquant
            const string firmwareSql = @"
                    SELECT COUNT(*)
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                      AND Brand IS NOT NULL
                      AND Hardware IS NOT NULL
                      AND DisplayFirmware IS NULL";

            using (var cmd = new SqlCommand(firmwareSql, connection))
            {
                cmd.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
                cmd.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
                var result = await cmd.ExecuteScalarAsync();
                missingFirmwareDevices = result != null ? Convert.ToInt32(result) : 0;
            }

            _logger.LogInformation(
                "[ComputerRepository] GetOtaDeploymentStatsAsync - Total: {Total}, Eligible: {Eligible}, NotEligible: {NotEligible}, Orphans: {Orphans}, MissingFirmware: {MissingFirmware}",
                totalDevices, eligibleDevices, notEligibleDevices, orphanDevices, missingFirmwareDevices);
        }
        catch (Exception ex)
        {
            // Counts computed before a failure stay in the returned tuple, and the rest remain 0.
            _logger.LogError(ex, "Error getting OTA deployment stats: {Message}", ex.Message);
        }

        return (totalDevices, eligibleDevices, notEligibleDevices, orphanDevices, missingFirmwareDevices);
    }

    /// <summary>
    /// Recherche des écrans pour la sélection dans le Ring Control modal avec filtres famille
    /// 
    /// AVANT SELECT: Appelle OtaEligibilityService.UpdateEligibilityColumnsAsync()
    /// pour garantir que IsOtaEligible, IsReportsEligible, IsAlarmsEligible soient à jour.
    /// </summary>
    public async Task<List<DeviceSelectionDto>> SearchDevicesForRingSelectionAsync(
        string scheduleLevelPath,
        List<(string? Brand, string? Hardware, List<string?> Firmwares)> familyFilters,
        int deviceType,
        string? searchTerm = null,
        List<int>? excludeDeviceIds = null,
        int limit = 100)
    {
        // Works in two phases. First the eligibility service rewrites the eligibility columns,
        // then one SELECT reads at most limit rows. That SELECT uses the same scope, family,
        // search and exclusion filters as the online count in
        // GetDeviceCountsForRingSelectionAsync.
        using var connection = new SqlConnection(_connectionStringRead);
        var devices = new List<DeviceSelectionDto>();

        try
        {
            // 1. D'abord, mettre à jour les attributs d'éligibilité
            _logger.LogInformation(
                "[ComputerRepository] Updating device eligibility before ring selection...");

            // Runs before the connection is opened, so no connection is held during the update. If
            // the update throws, the catch below logs it and the method returns an empty list
            // without searching.
            var updateResult = await _otaEligibilityService.UpdateEligibilityColumnsAsync();
            // The counts and timing from the update result are only logged, and nothing below
            // depends on them.
            _logger.LogInformation(
                "[ComputerRepository] Eligibility updated: {Total} devices, {OtaEligible} eligible for OTA, {Reports} for reports, {Alarms} for alarms (Mode: {Mode}, Errors: {Errors}, Duration: {Duration}ms)",
                updateResult.TotalDevices, updateResult.OtaEligibleDevices, updateResult.ReportsEligibleDevices,
                updateResult.AlarmsEligibleDevices, updateResult.Mode, updateResult.ParseErrors,
                updateResult.ElapsedMilliseconds);

            // 2. Ensuite, chercher les écrans
            await connection.OpenAsync();

            // Construire WHERE clause dynamiquement
            var whereConditions = new List<string>();
            // These parameter objects go straight into the single command below, so unlike in
            // GetDeviceCountsForRingSelectionAsync no copies are made.
            var parameters = new List<SqlParameter>();
            int paramIndex = 0;

            // Filtrer par familles sélectionnées
            foreach (var (brand, hardware, firmwares) in familyFilters)
            {
                // Builds the same triples with the same numbering as
                // GetDeviceCountsForRingSelectionAsync, and families without firmwares are
                // ignored.
                if (firmwares != null && firmwares.Count > 0)
                {
                    var firmwareConditions = new List<string>();
                    foreach (var fw in firmwares)
                    {
                        firmwareConditions.Add($"(Brand = @Brand{paramIndex} AND Hardware = @Hardware{paramIndex} AND DisplayFirmware = @Firmware{paramIndex})");
                        parameters.Add(new SqlParameter($"@Brand{paramIndex}", brand ?? (object)DBNull.Value));
                        parameters.Add(new SqlParameter($"@Hardware{paramIndex}", hardware ?? (object)DBNull.Value));
                        parameters.Add(new SqlParameter($"@Firmware{paramIndex}", fw ?? (object)DBNull.Value));
                        paramIndex++;
                    }
                    if (firmwareConditions.Count > 0)
                    {
                        whereConditions.Add("(" + string.Join(" OR ", firmwareConditions) + ")");
                    }
                }
            }

            // Au minimum une condition doit être présente (recherche + familles)
            if (whereConditions.Count == 0 && string.IsNullOrWhiteSpace(searchTerm) && string.IsNullOrWhiteSpace(scheduleLevelPath))
            {
                // Reached only when no family has firmwares and both the search term and the path
                // are blank. An empty path would otherwise turn the LIKE into '%' and list every
                // screen with a non-NULL path. The eligibility update above has already run by
                // this point.
                _logger.LogWarning("SearchDevicesForRingSelectionAsync: No filters provided (no family, no search term, no scheduleLevelPath)");
                return devices; // Retourner vide si aucun filtre
            }

            string familyWhereClause = whereConditions.Count > 0
                ? "AND (" + string.Join(" OR ", whereConditions) + ")"
                : "";


            // TOP (@Limit) with ORDER BY PCName returns the first limit screens by name, and a
            // limit of 0 returns no rows.
            string sql = $@"
                    SELECT TOP (@Limit)
                        compteurEVW AS Id,
                        PCName AS Name,
                        Brand,
                        Hardware,
                        DisplayFirmware,
                        ScheduleLevelFullPath,
                        DeploymentStatus,
                        AssignedDeploymentRing,
                        DeploymentLastUpdate,
                        IsOtaEligible
                    FROM Computers
                    WHERE ScheduleLevelFullPath LIKE @LevelPath + '%'
                      AND [type] = @DeviceType
                      AND state = 3
                      AND (IsOtaEligible = 1 OR IsOtaEligible IS NULL)
                      {familyWhereClause}
                      {(string.IsNullOrWhiteSpace(searchTerm) ? "" : "AND (PCName LIKE @SearchTerm OR ScheduleLevelFullPath LIKE @SearchTerm)")}
                      {(excludeDeviceIds != null && excludeDeviceIds.Count > 0 ? "AND compteurEVW NOT IN (" + string.Join(",", excludeDeviceIds) + ")" : "")}
                    ORDER BY PCName";

            _logger.LogInformation(
                "[ComputerRepository] SearchDevicesForRingSelection - LevelPath: {LevelPath}, FamilyFilters: {FamilyCount}, SearchTerm: {SearchTerm}, Limit: {Limit}",
                scheduleLevelPath, familyFilters?.Count ?? 0, searchTerm ?? "(null)", limit);

            using var command = new SqlCommand(sql, connection);
            command.Parameters.Add(new SqlParameter("@LevelPath", System.Data.SqlDbType.NVarChar) { Value = scheduleLevelPath });
            command.Parameters.Add(new SqlParameter("@DeviceType", System.Data.SqlDbType.Int) { Value = deviceType });
            command.Parameters.Add(new SqlParameter("@Limit", System.Data.SqlDbType.Int) { Value = limit });

            if (!string.IsNullOrWhiteSpace(searchTerm))
                command.Parameters.Add(new SqlParameter("@SearchTerm", System.Data.SqlDbType.NVarChar) { Value = $"%{searchTerm}%" });

            // Ajouter les paramètres de famille
            foreach (var param in parameters)
            {
                command.Parameters.Add(param);
            }

            // Columns are read by alias through GetOrdinal, so their position in the SELECT does
            // not matter, unlike the ordinal mapping in MapReaderToComputer.
            using var reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                // Id carries compteurEVW. AssignedRing and LastOtaUpdate stay null when their
                // columns are NULL, and IsSelected starts false on every row.
                devices.Add(new DeviceSelectionDto
                {
                    Id = reader.GetInt32(reader.GetOrdinal("Id")),
                    Name = reader.IsDBNull(reader.GetOrdinal("Name")) ? null : reader.GetString(reader.GetOrdinal("Name")),
                    Brand = reader.IsDBNull(reader.GetOrdinal("Brand")) ? null : reader.GetString(reader.GetOrdinal("Brand")),
                    Hardware = reader.IsDBNull(reader.GetOrdinal("Hardware")) ? null : reader.GetString(reader.GetOrdinal("Hardware")),
                    DisplayFirmware = reader.IsDBNull(reader.GetOrdinal("DisplayFirmware")) ? null : reader.GetString(reader.GetOrdinal("DisplayFirmware")),
                    ScheduleLevelPath = reader.IsDBNull(reader.GetOrdinal("ScheduleLevelFullPath")) ? null : reader.GetString(reader.GetOrdinal("ScheduleLevelFullPath")),
                    DeploymentStatus = reader.IsDBNull(reader.GetOrdinal("DeploymentStatus")) ? null : reader.GetString(reader.GetOrdinal("DeploymentStatus")),
                    AssignedRing = reader.IsDBNull(reader.GetOrdinal("AssignedDeploymentRing")) ? (int?)null : reader.GetInt32(reader.GetOrdinal("AssignedDeploymentRing")),
                    LastOtaUpdate = reader.IsDBNull(reader.GetOrdinal("DeploymentLastUpdate")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("DeploymentLastUpdate")),
                    IsSelected = false
                });
            }

            _logger.LogInformation(
                "[ComputerRepository] SearchDevicesForRingSelection: Found {Count} devices",
                devices.Count);
        }
        catch (Exception ex)
        {
            // Failures in the eligibility update and in the query both land here, and the devices
            // read before the failure are still returned.
            _logger.LogError(ex, "Error searching devices for ring selection: {Message}", ex.Message);
        }

        return devices;
    }
}
