/*
 * Records and queries edit locks on items in a JournalModif table and manages rows of a jobs
 * table, all through SqlClient commands with typed parameters. Every public method opens its own
 * connection, runs one or two statements, and catches every exception, logging it and returning a
 * default (0, an empty string, false, null or a partly filled list) instead of throwing.
 * SignaleChangementPourMediaItemAsync inserts an open row (done = 0) and returns its identity.
 * FinChangementPourMediaItemAsync either updates a row chosen by its compteur value or, given 0,
 * inserts a row that is already closed. VerifieChangementPourMediaItemAsync and the
 * ChercheChangements methods read what other machines hold or have closed since a given time. The
 * only shared state is the two connection strings and the logger, set once in the constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.JournalModif.Interfaces;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace NorraRia.Datas.Databases.JournalModif.Implementations
{
    /// <summary>
    /// Repository implementation for journal modif and job operations using ADO.NET (not EF)
    /// </summary>
    public class JournalModifRepository : IJournalModifRepository
    {
        /// <summary>
        /// Connection string for the statements that write: inserts, updates and deletes.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Used by every method that only reads. The constructor sets it to the same string as
        /// _connectionString, so reads and writes go to the same database.
        /// </summary>
        private readonly string _connectionStringRead;
        private readonly ILogger<JournalModifRepository> _logger;

        private const string fromWho = "JournalModifRepository";

        /// <summary>
        /// Constructor
        /// </summary>
        public JournalModifRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<JournalModifRepository> logger)
        {
            // Throws when the configured connection string is null, so every later method can rely
            // on a non-null string. An empty string is not rejected here.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Add debug message to the log
        /// </summary>
        private async Task AjouteDebugSQLAsync(string message)
        {
            // Writes at Debug level only, so these messages are dropped unless logging is
            // configured to enable Debug for this category.
            _logger.LogDebug("JournalModifRepository: {Message}", message);
        }

        /// <summary>
        /// Safely parse int
        /// </summary>
        private int MyIntParse(string? value)
        {
            // Null, empty, non-numeric and out-of-range text all fail TryParse and yield 0, so
            // callers cannot tell a stored 0 from an unreadable value. For example, "12" gives 12
            // and "1.5" gives 0.
            if (int.TryParse(value, out int result))
                return result;

            return 0;
        }

        #region Journal Modif Methods

        /// <summary>
        /// Signal a change for a media item
        /// </summary>
        public async Task<int> SignaleChangementPourMediaItemAsync(int IDMachine, int numID, int type, string user)
        {
            // Stays 0 unless the insert succeeds. The catch also returns 0, so 0 means no row was
            // recorded.
            int changementID = 0;

            // Each call opens and disposes its own connection, and SqlClient pooling reuses the
            // physical connection behind it.
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // SCOPE_IDENTITY in the same batch returns the identity produced by this INSERT
                // only, not one from another session. unlockDate is not set here, which marks the
                // row as an open lock.
                var query = @"INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) 
                                VALUES (@IDMachine, @type, @numID, @maDate, 0, @user);
                                SELECT SCOPE_IDENTITY();";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                command.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                command.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                // A null user is stored as an empty string rather than NULL.
                command.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user ?? string.Empty;

                var result = await command.ExecuteScalarAsync();
                // SCOPE_IDENTITY comes back as a decimal and is converted to int here.
                changementID = Convert.ToInt32(result);

                return changementID;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in SignaleChangementPourMediaItemAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("JournalModifRepository signaleChangementPourMediaItem error: " + ex.Message);
                // The parameter values are logged only when user is non-null, so a failing call
                // with a null user logs just the error message.
                if (user != null)
                    await AjouteDebugSQLAsync($"IDMachine={IDMachine} numID={numID} type={type} user={user}");
                return 0;
            }
        }

        /// <summary>
        /// Clean journal modif records
        /// </summary>
        public async Task CleanJournalModifAsync(int numID, int type)
        {
            // Removes every journal row for this item and type, whatever machine wrote it and
            // whether it is open or closed. Errors are logged and swallowed, so the caller gets no
            // sign that nothing was deleted.
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                var query = @"DELETE FROM JournalModif 
                                WHERE (numID = @numID) AND (type = @type)";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                command.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CleanJournalModifAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("cleanJournalModif error: " + ex.Message);
            }
        }

        /// <summary>
        /// Finish change for media item
        /// </summary>
        public async Task FinChangementPourMediaItemAsync(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            using var connection = new SqlConnection(_connectionString);

            // Declared outside the try so the catch can log whichever statement was being run.
            string query = string.Empty;

            try
            {
                await connection.OpenAsync();

                using var command = new SqlCommand();
                command.Connection = connection;

                // A value of 0 means there is no open row to close, so a complete row is inserted
                // with lock and unlock times both set to now and the given done value. Any other
                // value selects an existing row by its compteur column. For example, 0 inserts a
                // new row, and 57 updates the row whose compteur is 57. The insert branch writes
                // no user.
                if (compteurJournalModif == 0)
                {
                    query = @"INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) 
                              VALUES (@IDMachine, @type, @numID, @maDate, @maDate1, @done)";

                    command.CommandText = query;
                    command.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                    command.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                    command.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    command.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    command.Parameters.Add("@done", System.Data.SqlDbType.Int).Value = done;
                }
                else
                {
                    // Only unlockDate and done change. If no row has this compteur, nothing is
                    // updated and no error is raised.
                    query = @"UPDATE JournalModif 
                              SET unlockDate = @maDate1, done = @done 
                              WHERE (compteur = @compteurJournalModif)";

                    command.CommandText = query;
                    command.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    command.Parameters.Add("@done", System.Data.SqlDbType.Int).Value = done;
                    command.Parameters.Add("@compteurJournalModif", System.Data.SqlDbType.Int).Value = compteurJournalModif;
                }

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in FinChangementPourMediaItemAsync: {Message}", ex.Message);
                // Logs the SQL text only, not the parameter values.
                await AjouteDebugSQLAsync("finChangementPourMediaItem myQuery: " + query);
                await AjouteDebugSQLAsync("finChangementPourMediaItem error: " + ex.Message);
            }
        }

        /// <summary>
        /// Verify changes for media item
        /// </summary>
        public async Task<string> VerifieChangementPourMediaItemAsync(int IDMachine, int numID, int type, DateTime dt)
        {
            // Stays empty when no row matches, which means no other machine holds this item or has
            // closed it since dt.
            string res = string.Empty;

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                // The machine, type and item filters apply to both branches: an open lock, or a
                // row closed after dt, on this item by another machine matches.
                var query = @"SELECT JournalModif.[user], JournalModif.[done] FROM JournalModif 
                                WHERE (
                                    (JournalModif.[IDMachine] <> @IDMachine) AND 
                                    (JournalModif.[type] = @type) AND 
                                    (JournalModif.[numID] = @numID) AND 
                                    ((JournalModif.[done] = 0) OR 
                                    ((JournalModif.[unlockDate] > @maDate) AND (JournalModif.[done] = 1)))
                                )";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                command.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = type;
                command.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;

                using var reader = await command.ExecuteReaderAsync();
                // Only the first matching row is read. The query has no ORDER BY, so when several
                // rows match, which one decides the result is not fixed.
                if (await reader.ReadAsync())
                {
                    // For an open lock (done = 0), the result is the user stored by the other
                    // machine. For example, if machine 5 holds the item, the result is the user
                    // text on that row. A DBNull user gives an empty string.
                    res = reader["user"].ToString() ?? string.Empty;
                    var doneStr = reader["done"].ToString();
                    var done = MyIntParse(doneStr);
                    // A row closed after dt replaces the user with the marker "changed". This
                    // tells the caller the item was modified since dt, rather than who holds it.
                    if (done == 1)
                        res = "changed";
                }

                return res;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in VerifieChangementPourMediaItemAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("JournalModifRepository verifieChangementPourMediaItemCE error: " + ex.Message);
                // On failure the caller gets the current value of res, normally empty, which reads
                // the same as "no conflict".
                return res;
            }
        }

        /// <summary>
        /// Check for changes (boolean version)
        /// </summary>
        public async Task<bool> ChercheChangementsBoolAsync(int IDMachine, DateTime dt)
        {
            bool res = false;

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                // TOP(1) stops at the first match, since only existence matters. Rows of type 1
                // are excluded. Open rows have no unlockDate set, so they fail the date
                // comparison. Only changes that other machines closed after dt therefore count.
                var query = @"SELECT TOP(1) 1 FROM JournalModif 
                                WHERE (JournalModif.[IDMachine] <> @IDMachine) AND 
                                      (JournalModif.[type] <> 1) AND 
                                      (JournalModif.[unlockDate] > @maDate)";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;

                using var reader = await command.ExecuteReaderAsync();
                // Any row at all means true; its content is never read.
                if (await reader.ReadAsync())
                {
                    res = true;
                }

                return res;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ChercheChangementsBoolAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("JournalModifRepository chercheChangementsBoolSQL error: " + ex.Message);
                // Returns false on error, which cannot be told apart from "no changes".
                return res;
            }
        }

        /// <summary>
        /// Get list of changes
        /// </summary>
        public async Task<List<changementsBase>?> ChercheChangementsAsync(int IDMachine, DateTime dt)
        {
            // Stays null when no row matches, so an empty result is null rather than an empty
            // list. The list is created on the first row.
            List<changementsBase>? res = null;

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                // Uses the same filter as ChercheChangementsBoolAsync. DISTINCT collapses repeated
                // closed rows for the same type, item and machine into one entry. For example,
                // machine 4 closing item 10 of type 2 three times after dt yields a single entry
                // (type 2, id 10, machine 4).
                var query = @"SELECT DISTINCT JournalModif.[type], JournalModif.[numID], JournalModif.[IDMachine] 
                                FROM JournalModif 
                                WHERE (JournalModif.[IDMachine] <> @IDMachine) AND 
                                      (JournalModif.[type] <> 1) AND 
                                      (JournalModif.[unlockDate] > @maDate)";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@IDMachine", System.Data.SqlDbType.Int).Value = IDMachine;
                command.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;

                using var reader = await command.ExecuteReaderAsync();
                while (await reader.ReadAsync())
                {
                    if (res == null)
                        res = new List<changementsBase>();

                    // Each column goes through ToString and MyIntParse, so a DBNull value becomes
                    // 0 instead of throwing.
                    var changement = new changementsBase
                    {
                        type = MyIntParse(reader["type"].ToString()),
                        id = MyIntParse(reader["numID"].ToString()),
                        IDMachine = MyIntParse(reader["IDMachine"].ToString())
                    };
                    res.Add(changement);
                }

                return res;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ChercheChangementsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("JournalModifRepository chercheChangementsCE error: " + ex.Message);
                // On failure returns null, or the entries read before the error if it happened
                // partway through the rows.
                return res;
            }
        }

        #endregion

        #region Jobs Methods

        /// <summary>
        /// Delete a job
        /// </summary>
        public async Task DeleteJobAsync(int numID)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // Removes every job row with this numID, whatever its type and whether it is done.
                var query = "DELETE FROM Jobs WHERE numID = @numID";

                using var command = new SqlCommand(query, connection);
                command.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;

                await command.ExecuteNonQueryAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in DeleteJobAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("deleteJobSQL error: " + ex.Message);
            }
        }

        /// <summary>
        /// Create a new job
        /// </summary>
        public async Task CreateNewJobAsync(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {
            using var connection = new SqlConnection(_connectionString);

            try
            {
                await connection.OpenAsync();

                // Set to false when a pending type-1 job already exists for numID, which skips the
                // insert.
                bool doit = true;

                // Check if job already exists
                var checkQuery = @"SELECT jobs.[numID] FROM jobs 
                                     WHERE (jobs.[typeJob] = 1) AND (jobs.[doneJob] = 0) AND (jobs.[numID] = @numID)";

                await AjouteDebugSQLAsync("createNewJob checkQuery: " + checkQuery);

                // The check reader is disposed at the end of this block, before the INSERT runs.
                // SqlClient does not allow a second command on a connection while a reader is open
                // unless MARS is enabled.
                using (var checkCommand = new SqlCommand(checkQuery, connection))
                {
                    checkCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    using var reader = await checkCommand.ExecuteReaderAsync();
                    if (await reader.ReadAsync())
                    {
                        await AjouteDebugSQLAsync("createNewJob: Job is already there for this ID!");
                        doit = false;
                    }
                }

                await AjouteDebugSQLAsync($"createNewJob doit: {doit}");

                if (doit)
                {
                    var insertQuery = @"INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) 
                                        VALUES (@typeJob, 0, @numID, @mustVLC, @dirPictures, @creationDate, @filename, @serverFileName)";

                    await AjouteDebugSQLAsync(insertQuery);

                    using var insertCommand = new SqlCommand(insertQuery, connection);
                    // A typeJob of 0, the default, is stored as 1; other values are stored
                    // unchanged. The duplicate check above only looks at pending jobs with typeJob
                    // 1, so requests with any other typeJob are never skipped by it.
                    insertCommand.Parameters.Add("@typeJob", System.Data.SqlDbType.Int).Value = typeJob != 0 ? typeJob : 1;
                    insertCommand.Parameters.Add("@numID", System.Data.SqlDbType.Int).Value = numID;
                    // mustVLC goes to column v2 and dirPictures to v3. filename goes to s1 and
                    // serverFileName to s2.
                    insertCommand.Parameters.Add("@mustVLC", System.Data.SqlDbType.Int).Value = mustVLC;
                    insertCommand.Parameters.Add("@dirPictures", System.Data.SqlDbType.Int).Value = dirPictures;
                    insertCommand.Parameters.Add("@creationDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    insertCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = filename;
                    // A null or empty serverFileName is stored as an empty string. filename is
                    // passed as given.
                    insertCommand.Parameters.Add("@serverFileName", System.Data.SqlDbType.NVarChar, 255).Value = string.IsNullOrEmpty(serverFileName) ? string.Empty : serverFileName;

                    await insertCommand.ExecuteNonQueryAsync();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in CreateNewJobAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("createNewJob error: " + ex.Message);
            }
        }

        /// <summary>
        /// Get list of encoding jobs
        /// </summary>
        public async Task<List<encodeJob>?> GetEncodeJobsAsync()
        {
            // Stays null when the table is empty; the list is created on the first row.
            List<encodeJob>? result = null;

            using var connection = new SqlConnection(_connectionStringRead);

            try
            {
                await connection.OpenAsync();

                // Returns every row, whatever its type or done state, so any filtering happens
                // after this call.
                var query = "SELECT * FROM jobs";

                using var command = new SqlCommand(query, connection);
                using var reader = await command.ExecuteReaderAsync();

                while (await reader.ReadAsync())
                {
                    if (result == null)
                        result = new List<encodeJob>();

                    // Columns are read by position, so this mapping depends on the jobs table
                    // keeping 24 columns in this order with these types. A NULL leaves the
                    // matching encodeJob field at its default. A type mismatch throws, which ends
                    // the read in the catch.
                    var job = new encodeJob();

                    // Read fields in column order
                    if (!reader.IsDBNull(0)) job._compteur = reader.GetInt32(0);
                    if (!reader.IsDBNull(1)) job._typeJob = reader.GetInt32(1);
                    if (!reader.IsDBNull(2)) job._doneJob = reader.GetInt32(2);
                    if (!reader.IsDBNull(3)) job._errorJob = reader.GetString(3);
                    if (!reader.IsDBNull(4)) job._numID = reader.GetInt32(4);
                    if (!reader.IsDBNull(5)) job.creationDate = reader.GetDateTime(5);
                    if (!reader.IsDBNull(6)) job.effectiveDate = reader.GetDateTime(6);
                    if (!reader.IsDBNull(7)) job.s1 = reader.GetString(7);
                    if (!reader.IsDBNull(8)) job.s2 = reader.GetString(8);
                    if (!reader.IsDBNull(9)) job.s3 = reader.GetString(9);
                    if (!reader.IsDBNull(10)) job.s4 = reader.GetString(10);
                    if (!reader.IsDBNull(11)) job.s5 = reader.GetString(11);
                    if (!reader.IsDBNull(12)) job.s6 = reader.GetString(12);
                    if (!reader.IsDBNull(13)) job.s7 = reader.GetString(13);
                    if (!reader.IsDBNull(14)) job.s8 = reader.GetString(14);
                    if (!reader.IsDBNull(15)) job.v1 = reader.GetInt32(15);
                    if (!reader.IsDBNull(16)) job.v2 = reader.GetInt32(16);
                    if (!reader.IsDBNull(17)) job.v3 = reader.GetInt32(17);
                    if (!reader.IsDBNull(18)) job.v4 = reader.GetInt32(18);
                    if (!reader.IsDBNull(19)) job.v5 = reader.GetInt32(19);
                    if (!reader.IsDBNull(20)) job.v6 = reader.GetInt32(20);
                    if (!reader.IsDBNull(21)) job.v7 = reader.GetInt32(21);
                    if (!reader.IsDBNull(22)) job.v8 = reader.GetInt32(22);
                    if (!reader.IsDBNull(23)) job._user = reader.GetString(23);

                    result.Add(job);
                }

                // Null when there are no jobs, otherwise one encodeJob per row in the order the
                // reader returned them.
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in GetEncodeJobsAsync: {Message}", ex.Message);
                await AjouteDebugSQLAsync("chercheEncodeJobs error: " + ex.Message);
                // On error returns null, or the jobs read before the failing row.
                return result;
            }
        }
        #endregion
    }
}
