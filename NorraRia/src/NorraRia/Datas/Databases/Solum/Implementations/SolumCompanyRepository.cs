/*
 * Reads and writes rows of the SolumCompanies SQL Server table, each keyed by an integer compteur
 * and also identified by a companyCode and storeCode pair. Every public method opens its own
 * SqlConnection from the stored connection string, runs one parameterized statement and disposes
 * the connection, command and reader on return, so calls share no state beyond that string. All
 * row-returning queries select every column and hand each current row to MapReaderToModel, the
 * single place where columns become SolumCompanyModel values. Writes return either the new
 * identity or whether any row was affected. No method catches exceptions, so database errors reach
 * the caller.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Solum.Interfaces;
using NorraRia.Models.Solum;

namespace NorraRia.Datas.Databases.Solum.Implementations;

/// <summary>
/// Implémentation du repository pour la gestion des entreprises Solum
/// </summary>
public class SolumCompanyRepository : ISolumCompanyRepository
{
    private readonly string _connectionString;
    private readonly ILogger<SolumCompanyRepository> _logger;

    public SolumCompanyRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<SolumCompanyRepository> logger)
    {
        // Fails at construction rather than at the first query when the configuration has no
        // connection string, since every method builds its connection from this value.
        _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns the row whose compteur matches, or null when the reader yields no row, in which case
    /// the mapper is never called.
    /// </summary>
    public async Task<SolumCompanyModel?> GetByIdAsync(int compteur)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        var sql = "SELECT * FROM SolumCompanies WHERE compteur = @Compteur";
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@Compteur", compteur);
        
        using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            return MapReaderToModel(reader);
        }
        
        return null;
    }

    /// <summary>
    /// Matches on both codes together. The query has no ORDER BY, so if several rows share the
    /// pair, only the first row the server returns is mapped and the others are ignored.
    /// </summary>
    public async Task<SolumCompanyModel?> GetByCodesAsync(string companyCode, string storeCode)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        var sql = "SELECT * FROM SolumCompanies WHERE companyCode = @CompanyCode AND storeCode = @StoreCode";
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@CompanyCode", companyCode);
        command.Parameters.AddWithValue("@StoreCode", storeCode);
        
        using var reader = await command.ExecuteReaderAsync();
        if (await reader.ReadAsync())
        {
            return MapReaderToModel(reader);
        }
        
        return null;
    }

    public async Task<List<SolumCompanyModel>> GetAllAsync()
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        // Sorting by company and then store keeps all stores of one company next to each other; an
        // empty table yields an empty list, not null.
        var sql = "SELECT * FROM SolumCompanies ORDER BY companyCode, storeCode";
        using var command = new SqlCommand(sql, connection);
        
        var companies = new List<SolumCompanyModel>();
        using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            companies.Add(MapReaderToModel(reader));
        }
        
        return companies;
    }

    public async Task<List<SolumCompanyModel>> GetAllActiveAsync()
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        // Same as GetAllAsync but keeps only rows whose isActive bit is 1, so rows with a NULL
        // isActive are left out here even though the mapper would read them as inactive.
        var sql = "SELECT * FROM SolumCompanies WHERE isActive = 1 ORDER BY companyCode, storeCode";
        using var command = new SqlCommand(sql, connection);
        
        var companies = new List<SolumCompanyModel>();
        using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            companies.Add(MapReaderToModel(reader));
        }
        
        return companies;
    }

    public async Task<List<SolumCompanyModel>> GetByCompanyCodeAsync(string companyCode)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        // Within one company only storeCode varies, so it is the only sort key.
        var sql = "SELECT * FROM SolumCompanies WHERE companyCode = @CompanyCode ORDER BY storeCode";
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@CompanyCode", companyCode);
        
        var companies = new List<SolumCompanyModel>();
        using var reader = await command.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            companies.Add(MapReaderToModel(reader));
        }
        
        return companies;
    }

    public async Task<int> CreateAsync(SolumCompanyModel company)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        // Both statements run as one batch on the same connection, so SCOPE_IDENTITY gives the
        // compteur generated by this INSERT, cast to INT so the scalar unboxes directly to int.
        var sql = @"
                INSERT INTO SolumCompanies (
                    companyCode, storeCode, companyName, storeName,
                    isActive, createdAt, lastSyncAt
                ) VALUES (
                    @CompanyCode, @StoreCode, @CompanyName, @StoreName,
                    @IsActive, @CreatedAt, @LastSyncAt
                );
                SELECT CAST(SCOPE_IDENTITY() AS INT);";
        
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@CompanyCode", company.CompanyCode);
        command.Parameters.AddWithValue("@StoreCode", company.StoreCode);
        // A plain C# null would leave the parameter unsent, so null optional fields are passed as
        // DBNull to store SQL NULL.
        command.Parameters.AddWithValue("@CompanyName", company.CompanyName ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@StoreName", company.StoreName ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@IsActive", company.IsActive);
        // An unset CreatedAt (the DateTime default value) is replaced by the current UTC time; any
        // other value is stored as given.
        command.Parameters.AddWithValue("@CreatedAt", company.CreatedAt == default ? DateTime.UtcNow : company.CreatedAt);
        command.Parameters.AddWithValue("@LastSyncAt", company.LastSyncAt ?? (object)DBNull.Value);
        
        var result = await command.ExecuteScalarAsync();
        // Falls back to 0 when the batch returns no value, so 0 stands for no id read back.
        return result != null ? (int)result : 0;
    }

    /// <summary>
    /// Overwrites every editable column of the row identified by company.Compteur. createdAt is
    /// absent from the SET list, so the stored creation time never changes. Returns false when no
    /// row has that compteur.
    /// </summary>
    public async Task<bool> UpdateAsync(SolumCompanyModel company)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        var sql = @"
                UPDATE SolumCompanies SET
                    companyCode = @CompanyCode,
                    storeCode = @StoreCode,
                    companyName = @CompanyName,
                    storeName = @StoreName,
                    isActive = @IsActive,
                    lastSyncAt = @LastSyncAt
                WHERE compteur = @Compteur";
        
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@Compteur", company.Compteur);
        command.Parameters.AddWithValue("@CompanyCode", company.CompanyCode);
        command.Parameters.AddWithValue("@StoreCode", company.StoreCode);
        command.Parameters.AddWithValue("@CompanyName", company.CompanyName ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@StoreName", company.StoreName ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@IsActive", company.IsActive);
        command.Parameters.AddWithValue("@LastSyncAt", company.LastSyncAt ?? (object)DBNull.Value);
        
        var rowsAffected = await command.ExecuteNonQueryAsync();
        return rowsAffected > 0;
    }

    /// <summary>
    /// True only when a row with this compteur existed and was removed.
    /// </summary>
    public async Task<bool> DeleteAsync(int compteur)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        var sql = "DELETE FROM SolumCompanies WHERE compteur = @Compteur";
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@Compteur", compteur);
        
        var rowsAffected = await command.ExecuteNonQueryAsync();
        return rowsAffected > 0;
    }

    public async Task<bool> ExistsAsync(string companyCode, string storeCode)
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        var sql = "SELECT COUNT(1) FROM SolumCompanies WHERE companyCode = @CompanyCode AND storeCode = @StoreCode";
        using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@CompanyCode", companyCode);
        command.Parameters.AddWithValue("@StoreCode", storeCode);
        
        // COUNT(1) always yields exactly one int row, so the scalar is unboxed directly; any count
        // above zero, duplicates included, means the pair exists.
        var count = (int)await command.ExecuteScalarAsync()!;
        return count > 0;
    }

    public async Task<int> CountAllAsync()
    {
        using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();
        
        var sql = "SELECT COUNT(*) FROM SolumCompanies";
        using var command = new SqlCommand(sql, connection);
        
        var count = await command.ExecuteScalarAsync();
        return (int)count!;
    }

    /// <summary>
    /// Looks each column up by name, so the SELECT * queries must return columns with these names.
    /// compteur and createdAt are read without a NULL check. A NULL code becomes an empty string, a
    /// NULL name or lastSyncAt stays null, and a NULL isActive is read as false.
    /// </summary>
    private SolumCompanyModel MapReaderToModel(SqlDataReader reader)
    {
        return new SolumCompanyModel
        {
            Compteur = reader.GetInt32(reader.GetOrdinal("compteur")),
            CompanyCode = reader.IsDBNull(reader.GetOrdinal("companyCode")) ? string.Empty : reader.GetString(reader.GetOrdinal("companyCode")),
            StoreCode = reader.IsDBNull(reader.GetOrdinal("storeCode")) ? string.Empty : reader.GetString(reader.GetOrdinal("storeCode")),
            CompanyName = reader.IsDBNull(reader.GetOrdinal("companyName")) ? null : reader.GetString(reader.GetOrdinal("companyName")),
            StoreName = reader.IsDBNull(reader.GetOrdinal("storeName")) ? null : reader.GetString(reader.GetOrdinal("storeName")),
            IsActive = !reader.IsDBNull(reader.GetOrdinal("isActive")) && reader.GetBoolean(reader.GetOrdinal("isActive")),
            CreatedAt = reader.GetDateTime(reader.GetOrdinal("createdAt")),
            LastSyncAt = reader.IsDBNull(reader.GetOrdinal("lastSyncAt")) ? null : reader.GetDateTime(reader.GetOrdinal("lastSyncAt"))
        };
    }
}
