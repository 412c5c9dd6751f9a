/*
 * Lists, updates, creates and deletes rows of the userProfiles table, mapping each row to
 * TVTUserProfilePersonalise through its compteur key, profile text and profileName. Each method
 * opens its own connection from the configured connection string and binds values as parameters.
 * Every exception is caught and logged. As a result, failed reads return the rows gathered so far,
 * failed updates and deletes are silent, and a failed create returns 0.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;

namespace NorraRia.Datas.Databases.Users.Implementations
{
    public class TVTUserProfilePersonaliseRepository : ITVTUserProfilePersonaliseRepository
    {
        /// <summary>
        /// As in the logs repository, the read connection string is set equal to this one, so reads
        /// and writes go to the same database.
        /// </summary>
        private readonly string _connectionString;
        private readonly string _connectionStringRead;
        private readonly ILogger<TVTUserProfilePersonaliseRepository> _logger;

        public TVTUserProfilePersonaliseRepository(
            ITVToolsConfiguration tvToolsConfiguration,
            ILogger<TVTUserProfilePersonaliseRepository> logger)
        {
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<List<TVTUserProfilePersonalise>> GetAllAsync()
        {
            var profiles = new List<TVTUserProfilePersonalise>();

            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();

                var query = "SELECT * FROM userProfiles ORDER BY profileName;";
                
                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();
                
                // Columns are read by ordinal from SELECT *, so the table's order must be
                // compteur, profile, profileName. GetString throws on a NULL profile or name, and
                // the catch then returns only the rows read before that row.
                while (await reader.ReadAsync())
                {
                    var profile = new TVTUserProfilePersonalise
                    {
                        Compteur = reader.GetInt32(0),        // compteur
                        Profile = reader.GetString(1),        // profile
                        ProfileName = reader.GetString(2),    // profileName
                    };
                    profiles.Add(profile);
                }
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error retrieving TVTUserProfilePersonalise list: {Message}", exp.Message);
            }

            return profiles;
        }

        public async Task UpdateAsync(TVTUserProfilePersonalise profile)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Null Profile or ProfileName values are written as empty strings. If no row has
                // the given compteur, nothing changes and no error is logged.
                var query = "UPDATE userProfiles SET profile=@profile, profileName=@profileName WHERE compteur=@compteur";
                
                using var command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@profile", profile.Profile ?? "");
                command.Parameters.AddWithValue("@profileName", profile.ProfileName ?? "");
                command.Parameters.AddWithValue("@compteur", profile.Compteur);
                
                await command.ExecuteNonQueryAsync();
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error updating TVTUserProfilePersonalise: {Message}", exp.Message);
            }
        }

        public async Task<int> CreateAsync(string profile, string profileName)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // The OUTPUT clause returns the generated compteur in the same statement, so
                // ExecuteScalarAsync yields the new key directly.
                var query = "INSERT INTO userProfiles(profile, profileName) OUTPUT INSERTED.compteur VALUES (@profile, @profileName);";
                
                using var command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@profile", profile ?? "");
                command.Parameters.AddWithValue("@profileName", profileName ?? "");
                
                var result = await command.ExecuteScalarAsync();
                // The direct cast only succeeds if compteur is an int column. Any failure lands in
                // the catch, which returns 0, so callers can treat 0 as meaning no row was
                // created.
                return (int)result;
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error adding TVTUserProfilePersonalise: {Message}", exp.Message);
                return 0;
            }
        }

        public async Task DeleteAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                // Deleting an id that does not exist affects no rows and is not reported.
                var query = "DELETE FROM userProfiles WHERE compteur=@id";
                
                using var command = new SqlCommand(query, connection);
                command.Parameters.AddWithValue("@id", id);
                
                await command.ExecuteNonQueryAsync();
            }
            catch (Exception exp)
            {
                _logger.LogError(exp, "Error deleting TVTUserProfilePersonalise: {Message}", exp.Message);
            }
        }
    }
}
