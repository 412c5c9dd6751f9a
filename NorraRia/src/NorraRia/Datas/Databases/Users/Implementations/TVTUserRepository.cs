/*
 * Reads, updates, inserts and deletes rows of the SQL Server users table and turns them into
 * TVTUser objects. Each database method opens its own SqlConnection and runs one parameterized
 * command, or a short sequence of commands on that same connection, and disposes it when the
 * method ends. Every read goes through MapReaderToTVTUser, which reads columns by position from
 * SELECT *, so the mapping depends on the table's column order. UpdateUserAsync and AddUserAsync
 * derive NameForSearch and fullName from Name through GetNameForSearch and store Password in
 * param3, which the mapper reads back. Errors inside the try blocks are logged: reads then return
 * null or the rows gathered so far, and writes return false.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;
using NorraRia.Models.Users;

namespace NorraRia.Datas.Databases.Users.Implementations
{
    /// <summary>
    /// Holds no mutable state beyond its two connection strings and logger, and every call builds
    /// its own connection and command, so one instance can serve many calls.
    /// </summary>
    public class TVTUserRepository: ITVTUserRepository
    {

        /// <summary>
        /// Used by every write path: UpdateUserAsync, UpdateUserAPIKeyAsync, DeleteUserAsync and
        /// AddUserAsync.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Used by the four read methods: GetUserListAsync, GetUserByNameAsync, GetUserAsync and
        /// GetUserByIdAsync.
        /// </summary>
        private readonly string _connectionStringRead;
        /// <summary>
        /// Receives one information entry per mapped row from MapReaderToTVTUser and error entries
        /// from every catch block.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<TVTUserRepository> _logger;

        /// <summary>
        /// Throws ArgumentNullException when the configured connection string is null, reporting
        /// the parameter name "ConnectionString" because nameof keeps only the last member name. A
        /// null logger also throws here, so no method ever has to check _logger.
        /// </summary>
        public TVTUserRepository(IBraraLinConfiguration braraLinConfiguration,
            Microsoft.Extensions.Logging.ILogger<TVTUserRepository> logger)
        {
            // Both connection strings come from the same configuration value, so reads and writes
            // go to the same database. Reads use _connectionStringRead so they can be pointed
            // elsewhere without touching the write methods.
            _connectionString = braraLinConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(braraLinConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        // -------------------------------------------------------
        // Global: Manage the users
        // ========================
        private TVTUser MapReaderToTVTUser(SqlDataReader reader, bool import)
        {
            // Builds one TVTUser from the reader's current row by ordinal, columns 0 to 44, in the
            // order SELECT * returns them; adding, dropping or moving a table column shifts every
            // later index. A NULL column leaves the model's default in place. A GetInt32 or
            // GetString on a column of another type throws, which the calling read method catches
            // and logs. The import flag only decides which column fills Password.
            TVTUser User = new TVTUser();

            // Compteur is the row key that GetUserByIdAsync, UpdateUserAsync,
            // UpdateUserAPIKeyAsync and the deletes match on.
            if (!reader.IsDBNull(0)) User.Compteur = reader.GetInt32(0);
            if (!reader.IsDBNull(1)) User.Name = reader.GetString(1);
            // With import set, Password is taken from column 2. Otherwise it is taken from column
            // 24, which the update and insert methods fill from user.Password as param3. Only one
            // of the two columns ever reaches Password.
            if (import)
                if (!reader.IsDBNull(2)) User.Password = reader.GetString(2);
            if (!reader.IsDBNull(3)) User.Groupe = reader.GetInt32(3);
            if (!reader.IsDBNull(4)) User.email = reader.GetString(4);
            if (!reader.IsDBNull(5)) User.info = reader.GetString(5);

            // company_ID is read here, but UpdateUserAsync never writes it; only AddUserAsync sets
            // it, and it uses its own company_ID argument.
            if (!reader.IsDBNull(6)) User.company_ID = reader.GetInt32(6);
            if (!reader.IsDBNull(7)) User.startingLevel = reader.GetInt32(7);
            if (!reader.IsDBNull(8)) User.rightString = reader.GetString(8);
            if (!reader.IsDBNull(9)) User.startingLevelDesigns = reader.GetInt32(9);
            if (!reader.IsDBNull(10)) User.startingLevelVideos = reader.GetInt32(10);
            if (!reader.IsDBNull(11)) User.startingLevelGroups = reader.GetInt32(11);
            if (!reader.IsDBNull(12)) User.startingLevelTemplates = reader.GetInt32(12);
            if (!reader.IsDBNull(13)) User.flag = reader.GetInt32(13);
            // This runs for every mapped row, so a list of 200 users writes 200 information
            // entries.
            _logger.LogInformation("MapReaderToTVTUser user.flag=" + User.flag.ToString());
            if (!reader.IsDBNull(14)) User.startingLevelTemplates1 = reader.GetString(14);
            if (!reader.IsDBNull(15)) User.Admin = reader.GetInt32(15);
            if (!reader.IsDBNull(16)) User.referencedUser = reader.GetInt32(16);
            if (!reader.IsDBNull(17)) User.startingLevelDatabase = reader.GetInt32(17);
            if (!reader.IsDBNull(18)) User.startingLevelTemplates1b = reader.GetInt32(18);
            if (!reader.IsDBNull(19)) User.dashboardNum = reader.GetInt32(19);
            if (!reader.IsDBNull(20)) User.startingLevelDashboard = reader.GetInt32(20);
            if (!reader.IsDBNull(21)) User.startingLevelMessage = reader.GetInt32(21);
            if (!reader.IsDBNull(22)) User.param1 = reader.GetString(22); // User censored level
            if (!reader.IsDBNull(23)) User.param2 = reader.GetString(23); // Content creator level
            if (!import)
                if (!reader.IsDBNull(24)) User.Password = reader.GetString(24);
            if (!reader.IsDBNull(25)) User.param4 = reader.GetString(25);
            if (!reader.IsDBNull(26)) User.param5 = reader.GetString(26);
            if (!reader.IsDBNull(27)) User.headLevelDesigns = reader.GetInt32(27);
            if (!reader.IsDBNull(28)) User.headLevelVideos = reader.GetInt32(28);
            if (!reader.IsDBNull(29)) User.headLevelTemplates = reader.GetInt32(29);
            if (!reader.IsDBNull(30)) User.headLevelDatabase = reader.GetInt32(30);
            if (!reader.IsDBNull(31)) User.headLevelTemplates1b = reader.GetInt32(31);
            if (!reader.IsDBNull(32)) User.headLevel = reader.GetInt32(32);
            if (!reader.IsDBNull(33)) User.bookingConfigurationNum = reader.GetInt32(33); // User Configuration for booking
            if (!reader.IsDBNull(34)) User.startingLevelCommands = reader.GetInt32(34);
            if (!reader.IsDBNull(35)) User.startingLevelMD = reader.GetInt32(35);
            if (!reader.IsDBNull(36)) User.param6 = reader.GetString(36); // Free Parameter field
            if (!reader.IsDBNull(37)) User.param7 = reader.GetString(37);
            if (!reader.IsDBNull(38)) User.param8 = reader.GetString(38);
            if (!reader.IsDBNull(39)) User.userType = reader.GetInt32(39);
            if (!reader.IsDBNull(40)) User.var1 = reader.GetInt32(40);
            if (!reader.IsDBNull(41)) User.var2 = reader.GetInt32(41);
            // The value read here can differ from what a later save stores, because both writes
            // replace NameForSearch with GetNameForSearch(Name, "").
            if (!reader.IsDBNull(42)) User.nameForSearch = reader.GetString(42);
            // Column 43 is the fullName column. When it holds text, it replaces the Name read from
            // column 1. An empty or NULL fullName keeps the column 1 value.
            string fullName = "";
            if (!reader.IsDBNull(43)) fullName = reader.GetString(43);
            if (!string.IsNullOrEmpty(fullName))
            {
                // For example, Name "jdoe" with fullName "Jane Doe" yields Name "Jane Doe".
                // UpdateUserAsync and AddUserAsync write the same Name into both columns, so after
                // a save the two match.
                User.Name = fullName;
            }

            // AIApiKey is written only by UpdateUserAPIKeyAsync; UpdateUserAsync and AddUserAsync
            // leave that column untouched. GetUserAsync mode 4 looks users up by this column.
            if (!reader.IsDBNull(44)) User.AIApiKey = reader.GetString(44);

            // Rights are loaded from rightString only after every column is read. rightString
            // stays at its model default when column 8 is NULL.
            User.R.chargeRights(User.rightString);
            return User;
        }

        /// <summary>
        /// Lists users of one company sorted by name. Type 1 keeps only rows whose Admin equals id,
        /// and type 2 runs a full-text search on nameForSearch. The import flag is passed unchanged
        /// to the mapper for every row. On an error the rows mapped before the failure are still
        /// returned, so an empty list can mean no match or a failed connection.
        /// </summary>
        public async Task<List<TVTUser>> GetUserListAsync(int companyId, bool import, int id = 0, int type = 0, string nameForSearch = "")
        {
            var userList = new List<TVTUser>();
            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();
               
                // This query serves type 0 and any type other than 1 or 2; id and nameForSearch
                // are then ignored.
                string selectString = "SELECT * FROM users WHERE ((users.company_ID)=@companyId) ORDER BY users.name;";
                switch (type)
                {
                    case 1: // Group
                        selectString = "SELECT * FROM users WHERE (((users.company_ID)=@companyId) AND ((users.Admin)=@id)) ORDER BY users.name;";
                        break;
                    // CONTAINS is SQL Server full-text search and needs a full-text index covering
                    // Name, email and NameForSearch.
                    case 2: // Search
                        selectString = "SELECT * FROM users WHERE (((users.company_ID)=@companyId) AND Contains((Name, email, NameForSearch),@searchTerm)) ORDER BY users.name;";
                        break;
                }

               
                using var command = new SqlCommand(selectString, connection);
                // @companyId is bound for every type, and the other two parameters only for the
                // query that names them.
                command.Parameters.Add("@companyId", SqlDbType.Int).Value = companyId;
                // For searches, the term is wrapped as a quoted prefix term. For example,
                // nameForSearch "anna" becomes "\"anna*\"", which matches words beginning with
                // "anna".
                if (type == 1) command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                else if (type == 2) command.Parameters.Add("@searchTerm", SqlDbType.NVarChar).Value = "\"" + nameForSearch + "*\"";

               
                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    // The mapper runs once per row, in the ORDER BY users.name order.
                    var user = MapReaderToTVTUser(reader, import);
                    userList.Add(user);
                }
            }
            catch (Exception ex)
            {
                // After logging, control falls through to return userList, so a partial list can
                // come back from this method.
                _logger.LogError(ex, "Error retrieving user list for company {CompanyId}: {Message}", companyId, ex.Message);
            }
            return userList;
        }

        /// <summary>
        /// Matches the email argument against the Name column, not the email column, and returns
        /// the first row found. Password comes from column 24 because import is false. The result
        /// is null when no row matches or when any step throws.
        /// </summary>
        public async Task<TVTUser?> GetUserByNameAsync(string email)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();
                string selectString = "SELECT * FROM users WHERE (users.Name=@email);";

                using var command = new SqlCommand(selectString, connection);
                // Size 50 matches the @Name parameter used by UpdateUserAsync and AddUserAsync.
                command.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = email;
                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync()) return MapReaderToTVTUser(reader, false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving user by name {Email}: {Message}", email, ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Finds one user, with mode choosing the filter: 0 is email with userType 0 or NULL; 1 is
        /// Name with userType 0, NULL or 15; 2 is email with Admin equal to admin; 3 is email with
        /// userType 1; 4 is AIApiKey; any other mode is email alone. For example, a row with
        /// userType 15 is found by mode 1 through its Name but not by mode 0 through its email. The
        /// result is null when nothing matches or on error.
        /// </summary>
        public async Task<TVTUser> GetUserAsync(string email, int mode = 0, int admin = 0)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();
               
                string selectString;
                switch (mode)
                {
                    case 0:
                        selectString = "SELECT * FROM users WHERE users.email=@email AND (users.userType=0 OR users.userType IS NULL);";
                        break;
                    case 1:
                        selectString = "SELECT * FROM users WHERE users.Name=@email AND (users.userType=0 OR users.userType IS NULL OR users.userType=15);";
                        break;
                    case 2:
                        selectString = "SELECT * FROM users WHERE (users.email=@email AND users.Admin=@admin);";
                        break;
                    case 3:
                        selectString = "SELECT * FROM users WHERE users.email=@email AND users.userType=1;";
                        break;
                    case 4:
                        selectString = "SELECT * FROM users WHERE users.AIApiKey=@email;";
                        break;
                    default:
                        selectString = "SELECT * FROM users WHERE users.email=@email;";
                        break;
                }


                using var command = new SqlCommand(selectString, connection);
                // The same @email parameter carries the Name value in mode 1 and the AI key in
                // mode 4.
                command.Parameters.Add("@email", SqlDbType.NVarChar, 255).Value = email;

                // admin only takes part in mode 2; in every other mode it is ignored.
                if (mode == 2) command.Parameters.Add("@admin", SqlDbType.Int).Value = admin;

                using var reader = await command.ExecuteReaderAsync();
                // None of the queries has an ORDER BY, so when several rows match, which one is
                // read first is left to SQL Server; only that first row is mapped.
                if (await reader.ReadAsync()) return MapReaderToTVTUser(reader, false);
            }
            catch (Exception ex)
            {
                // In mode 4 the value is an AI service key, so the log shows "***" instead of it.
                _logger.LogError(ex, "Error retrieving user by email {Email}, mode {Mode}: {Message}", mode == 4 ? "***" : email, mode, ex.Message);
            }
            return null;
        }

        public async Task<TVTUser> GetUserByIdAsync(int id)
        {
            using var connection = new SqlConnection(_connectionStringRead);
            try
            {
                await connection.OpenAsync();
                string selectString = "SELECT * FROM users WHERE (users.Compteur=@id);";

                using var command = new SqlCommand(selectString, connection);
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                using var reader = await command.ExecuteReaderAsync();
                if (await reader.ReadAsync()) return MapReaderToTVTUser(reader, false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error retrieving user by ID {Id}: {Message}", id, ex.Message);
            }
            
            return null;
        }

        /// <summary>
        /// Overwrites every listed column of the row whose Compteur equals user.Compteur.
        /// company_ID and AIApiKey are not in the SET list, so they keep their stored values. Null
        /// strings are written as empty strings, so a NULL text column becomes empty after an
        /// update. False is returned only when an exception is caught.
        /// </summary>
        public async Task<bool> UpdateUserAsync(TVTUser user)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();
                
                string updateString = "UPDATE users SET users.[Name]=@Name,users.[param1]=@param1,users.[param2]=@param2,users.[param3]=@param3,users.[param4]=@param4,users.[param5]=@param5,users.[param6]=@param6,users.[param7]=@param7,users.[param8]=@param8," +
                    "users.[Groupe]=@Groupe,users.[email]=@email,users.[info]=@info,users.[flag]=@flag,users.[startingLevel]=@startingLevel,users.[rightString]=@rightString,users.[startingLevelDesigns]=@startingLevelDesigns,users.[startingLevelCommands]=@startingLevelCommands," +
                    "users.[startingLevelVideos]=@startingLevelVideos,users.[startingLevelGroups]=@startingLevelGroups,users.[startingLevelDashboard]=@startingLevelDashboard,users.[startingLevelMessage]=@startingLevelMessage," +
                    "users.[startingLevelTemplates]=@startingLevelTemplates,users.[startingLevelDatabase]=@startingLevelDatabase,users.[startingLevelMD]=@startingLevelMD,users.[startingLevelTemplates1]=@startingLevelTemplates1," +
                    "users.[startingLevelTemplates1b]=@startingLevelTemplates1b,users.[Admin]=@Admin,users.[dashboardNum]=@dashboardNum,users.[referencedUser]=@referencedUser,users.[bookingConfigurationNum]=@bookingConfigurationNum," +
                    "users.[headLevelDesigns]=@headLevelDesigns,users.[headLevelVideos]=@headLevelVideos,users.[headLevelTemplates]=@headLevelTemplates,users.[headLevelDatabase]=@headLevelDatabase,users.[headLevelTemplates1b]=@headLevelTemplates1b,users.[headLevel]=@headLevel,users.[userType]=@userType,users.[var1]=@var1,users.[var2]=@var2,users.[NameForSearch]=@NameForSearch," +
                    "users.[fullName]=@fullName " +
                    "WHERE ((users.Compteur)=@Compteur);";
                using var command = new SqlCommand(updateString, connection);

                // The same Name value goes to @fullName below, declared with size 255 instead of
                // 50.
                command.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name ?? string.Empty;
                command.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = user.param1 ?? string.Empty;
                command.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2 ?? string.Empty;
                // param3 is the column that holds the password. MapReaderToTVTUser reads it back
                // from column 24 when import is false.
                command.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.Password ?? string.Empty;
                command.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4 ?? string.Empty;
                command.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5 ?? string.Empty;
                command.Parameters.Add("@param6", SqlDbType.NVarChar, 4000).Value = user.param6 ?? string.Empty;
                command.Parameters.Add("@param7", SqlDbType.NVarChar, 4000).Value = user.param7 ?? string.Empty;
                command.Parameters.Add("@param8", SqlDbType.NVarChar, 4000).Value = user.param8 ?? string.Empty;
                command.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email ?? string.Empty;
                command.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info ?? string.Empty;
                // NameForSearch and fullName are always recomputed from Name here. Any value
                // already in user.nameForSearch is not written.
                command.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = GetNameForSearch(user.Name ?? string.Empty, "");
                command.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name ?? string.Empty;
                // Integer properties are copied as they are; they need no null handling, unlike
                // the strings above.
                command.Parameters.Add("@Groupe", SqlDbType.Int).Value = user.Groupe;
                command.Parameters.Add("@flag", SqlDbType.Int).Value = user.flag;
                command.Parameters.Add("@startingLevel", SqlDbType.Int).Value = user.startingLevel;
                command.Parameters.Add("@startingLevelDesigns", SqlDbType.Int).Value = user.startingLevelDesigns;
                command.Parameters.Add("@startingLevelCommands", SqlDbType.Int).Value = user.startingLevelCommands;
                command.Parameters.Add("@startingLevelVideos", SqlDbType.Int).Value = user.startingLevelVideos;
                command.Parameters.Add("@startingLevelGroups", SqlDbType.Int).Value = user.startingLevelGroups;
                command.Parameters.Add("@startingLevelDashboard", SqlDbType.Int).Value = user.startingLevelDashboard;
                command.Parameters.Add("@startingLevelMessage", SqlDbType.Int).Value = user.startingLevelMessage;
                command.Parameters.Add("@startingLevelTemplates", SqlDbType.Int).Value = user.startingLevelTemplates;
                command.Parameters.Add("@startingLevelDatabase", SqlDbType.Int).Value = user.startingLevelDatabase;
                command.Parameters.Add("@startingLevelMD", SqlDbType.Int).Value = user.startingLevelMD;
                command.Parameters.Add("@startingLevelTemplates1b", SqlDbType.Int).Value = user.startingLevelTemplates1b;
                command.Parameters.Add("@Admin", SqlDbType.Int).Value = user.Admin;
                command.Parameters.Add("@dashboardNum", SqlDbType.Int).Value = user.dashboardNum;
                command.Parameters.Add("@referencedUser", SqlDbType.Int).Value = user.referencedUser;
                command.Parameters.Add("@bookingConfigurationNum", SqlDbType.Int).Value = user.bookingConfigurationNum;
                command.Parameters.Add("@headLevelDesigns", SqlDbType.Int).Value = user.headLevelDesigns;
                command.Parameters.Add("@headLevelVideos", SqlDbType.Int).Value = user.headLevelVideos;
                command.Parameters.Add("@headLevelTemplates", SqlDbType.Int).Value = user.headLevelTemplates;
                command.Parameters.Add("@headLevelDatabase", SqlDbType.Int).Value = user.headLevelDatabase;
                command.Parameters.Add("@headLevelTemplates1b", SqlDbType.Int).Value = user.headLevelTemplates1b;
                command.Parameters.Add("@headLevel", SqlDbType.Int).Value = user.headLevel;
                command.Parameters.Add("@userType", SqlDbType.Int).Value = user.userType;
                command.Parameters.Add("@var1", SqlDbType.Int).Value = user.var1;
                command.Parameters.Add("@var2", SqlDbType.Int).Value = user.var2;
                // Compteur only picks the row in the WHERE clause; it is never changed by this
                // statement.
                command.Parameters.Add("@Compteur", SqlDbType.Int).Value = user.Compteur;

                // The declared parameter size is twice the string length. For example, a
                // 10-character rightString is sent with size 20.
                if (string.IsNullOrEmpty(user.rightString))
                    command.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = string.Empty;
                else
                    command.Parameters.Add("@rightString", SqlDbType.NVarChar, user.rightString.Length * 2).Value = user.rightString;
                command.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1 ?? string.Empty;

                // The affected-row count is discarded, so a Compteur that matches no row still
                // yields true.
                await command.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                // The log entry includes user.Name next to the key, so a failed update can be
                // traced by either value.
                _logger.LogError(ex, "Error updating user {UserId} {UserName}: {Message}", user.Compteur, user.Name, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Changes only the AIApiKey column of the row whose Compteur is userId. A null key is
        /// stored as an empty string. The affected-row count is not checked, so an unknown userId
        /// still returns true; false comes only from a caught exception.
        /// </summary>
        public async Task<bool> UpdateUserAPIKeyAsync(int userId, string AIApiKey)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();

                string updateString = "UPDATE users SET users.[AIApiKey]=@AIApiKey WHERE users.Compteur=@userId";
                using var command = new SqlCommand(updateString, connection);

                command.Parameters.Add("@AIApiKey", SqlDbType.NVarChar, 255).Value = AIApiKey ?? string.Empty;
                command.Parameters.Add("@userId", SqlDbType.Int).Value = userId;

                await command.ExecuteNonQueryAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error updating API Key for user {UserId}: {Message}", userId, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens a write connection and hands it to DeleteUserInternalAsync. It returns true when
        /// none of the three deletes threw, even when the id matched no row.
        /// </summary>
        public async Task<bool> DeleteUserAsync(int id)
        {
            using var connection = new SqlConnection(_connectionString);
            try
            {
                await connection.OpenAsync();
                await DeleteUserInternalAsync(connection, id);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error deleting user {UserId}: {Message}", id, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Expects an already open connection. Deletes the user row first, then its logs and
        /// logsStats rows, as three separate statements. If one throws, the later ones do not run,
        /// the rows already deleted stay deleted, and the exception reaches DeleteUserAsync.
        /// </summary>
        private async Task DeleteUserInternalAsync(SqlConnection connection, int id)
        {
            using (var command = new SqlCommand("DELETE FROM users WHERE (((users.Compteur)=@id));", connection))
            {
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                await command.ExecuteNonQueryAsync();
            }
            using (var command = new SqlCommand("DELETE FROM logs WHERE (((logs.idUser)=@id));", connection))
            {
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                await command.ExecuteNonQueryAsync();
            }
            using (var command = new SqlCommand("DELETE FROM logsStats WHERE (((logsStats.idUser)=@id));", connection))
            {
                command.Parameters.Add("@id", SqlDbType.Int).Value = id;
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Inserts a new row and then sets user.Compteur to the generated identity, so the caller's
        /// object carries its new key. The company comes from the company_ID argument, not from
        /// user.company_ID, and AIApiKey is not inserted. OpenAsync runs before the try, so a
        /// failure to connect reaches the caller as an exception instead of a false result.
        /// </summary>
        public async Task<bool> AddUserAsync(TVTUser user, int company_ID)
        {
            using var connection = new SqlConnection(_connectionString);
            await connection.OpenAsync();

            {
                try
                {
                    string myInsertQuery = "INSERT INTO users([Name],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel],[param1],[param2],[param3],[param4],[param5],[param6],[param7],[param8],[userType],[var1],[var2],[NameForSearch],[fullName]) VALUES (";
                    myInsertQuery += "@Name,";
                    // Integer fields are placed in the SQL text as quoted literals, while text
                    // fields go through parameters. For example, Groupe 3 adds '3', to the values
                    // list.
                    myInsertQuery += "'" + user.Groupe.ToString() + "',";
                    myInsertQuery += "@email,";
                    myInsertQuery += "@info,";
                    // company_ID uses the method argument, so one TVTUser object can be inserted
                    // under any company the caller names.
                    myInsertQuery += "'" + company_ID.ToString() + "',";
                    myInsertQuery += "'" + user.flag.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevel.ToString() + "',";
                    myInsertQuery += "@rightString,";
                    myInsertQuery += "'" + user.startingLevelDesigns.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelCommands.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelVideos.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelGroups.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelDashboard.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelMessage.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelTemplates.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelDatabase.ToString() + "',";
                    myInsertQuery += "'" + user.startingLevelMD.ToString() + "',";
                    myInsertQuery += "@startingLevelTemplates1,";
                    myInsertQuery += "'" + user.startingLevelTemplates1b.ToString() + "',";
                    myInsertQuery += "'" + user.Admin.ToString() + "',";
                    myInsertQuery += "'" + user.dashboardNum.ToString() + "',";
                    myInsertQuery += "'" + user.referencedUser.ToString() + "',";
                    myInsertQuery += "'" + user.bookingConfigurationNum.ToString() + "',";
                    myInsertQuery += "'" + user.headLevelDesigns.ToString() + "',";
                    myInsertQuery += "'" + user.headLevelVideos.ToString() + "',";
                    myInsertQuery += "'" + user.headLevelTemplates.ToString() + "',";
                    myInsertQuery += "'" + user.headLevelDatabase.ToString() + "',";
                    myInsertQuery += "'" + user.headLevelTemplates1b.ToString() + "',";
                    myInsertQuery += "'" + user.headLevel.ToString() + "',";
                    myInsertQuery += "@param1,";
                    myInsertQuery += "@param2,";
                    myInsertQuery += "@param3,";
                    myInsertQuery += "@param4,";
                    myInsertQuery += "@param5,";
                    myInsertQuery += "@param6,";
                    myInsertQuery += "@param7,";
                    myInsertQuery += "@param8,";
                    myInsertQuery += "'" + user.userType.ToString() + "',";
                    myInsertQuery += "'" + user.var1.ToString() + "',";
                    myInsertQuery += "'" + user.var2.ToString() + "',";
                    myInsertQuery += "@NameForSearch,";
                    myInsertQuery += "@fullName)";

                    // A null Name or Password is replaced by "" on the caller's object itself, not
                    // on a copy.
                    if (user.Name == null) user.Name = "";
                    if (user.Password == null) user.Password = "";
                    using (var myCommand = new SqlCommand(myInsertQuery, connection))
                    {
                        // Name is no longer null at this point because of the defaulting above, so
                        // it needs no ?? fallback.
                        myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                        myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email ?? string.Empty;
                        myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info ?? string.Empty;
                        myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = user.param1 ?? string.Empty;
                        myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2 ?? string.Empty;
                        myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.Password;
                        myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4 ?? string.Empty;
                        myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5 ?? string.Empty;
                        myCommand.Parameters.Add("@param6", SqlDbType.NVarChar, 4000).Value = user.param6 ?? string.Empty;
                        myCommand.Parameters.Add("@param7", SqlDbType.NVarChar, 4000).Value = user.param7 ?? string.Empty;
                        myCommand.Parameters.Add("@param8", SqlDbType.NVarChar, 4000).Value = user.param8 ?? string.Empty;
                        // NameForSearch is derived from Name with an empty title, so the "ID"
                        // title rule in GetNameForSearch never applies here.
                        myCommand.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = GetNameForSearch(user.Name, "");
                        myCommand.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name;
                        // An empty rightString is sent with a fixed size of 50, as in
                        // UpdateUserAsync.
                        if (user.rightString == null || user.rightString == "") myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                        else
                        {
                            // The declared size is one character longer than rightString, then
                            // doubled. For example, a 10-character rightString is sent with size
                            // 22.
                            int lg = user.rightString.Length;
                            lg++;
                            myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, lg*2).Value = user.rightString;
                        }
                        // Unlike the other text fields, startingLevelTemplates1 is passed without
                        // a ?? string.Empty fallback.
                        myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;
                        await myCommand.ExecuteNonQueryAsync();

                        // The same command and connection are reused right after the insert, so
                        // @@Identity reads the identity value generated on this connection.
                        myInsertQuery = "Select @@Identity";
                        myCommand.CommandText = myInsertQuery;
                        // @@Identity is returned as a numeric value, which Convert.ToInt32 turns
                        // into the int key. This call is synchronous, unlike the awaited insert
                        // before it.
                        user.Compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }
                catch (Exception e)
                {
                    // Only the message text is logged here, without the exception object that the
                    // other methods pass to LogError.
                    _logger.LogError("TVTUserSQL error=:" + e.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the search form of a name. The title replaces the name only when the title is
        /// non-empty and the name starts with "ID". Underscores and dots then become spaces, and
        /// the result is trimmed at both ends. A null name returns null and an empty name returns
        /// an empty string, whatever the title.
        /// </summary>
        public string? GetNameForSearch(string? name, string? title)
        {
            if (name == null) return null;
            if (name == "") return "";
            string newUserName = "";
            // For example, name "ID42" with title "North_Office" gives "North Office", while name
            // "ID42" with an empty title keeps "ID42". The test is case-sensitive, so a name
            // starting with "id" keeps its own text.
            if (title != "" && title != null && name.StartsWith("ID")) newUserName = title.Replace('_', ' ');
            else newUserName = name.Replace('_', ' ');
            // For example, " j_doe.smith " becomes "j doe smith" after this replacement and the
            // two trims. Inner spaces are not merged, so "a__b" gives "a  b" with two spaces.
            newUserName = newUserName.Replace('.', ' ');
            newUserName = newUserName.TrimStart();
            newUserName = newUserName.TrimEnd();
            return newUserName;
        }
    }
}
