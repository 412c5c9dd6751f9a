/*
 * Reads and writes rows of the Schedules table and their ScheduleElements children on SQL Server.
 * Each public method opens its own SqlConnection and disposes it in a finally block. The
 * connection is passed to private helpers, which run parameterized commands and map rows by column
 * position through ReadScheduleSQL and ReadSElementSQL. Read methods log failures and return null,
 * an empty or partial list, or 0; create, update and delete log and rethrow. Date lookup tries an
 * exact-day schedule (following one default redirect), then a weekday-type schedule, then a type-1
 * schedule, and then loads the chosen schedule's elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Scheduling.Interfaces;
using NorraRia.Datas.Databases.Users.Interfaces;

namespace NorraRia.Datas.Databases.Scheduling.Implementations
{
    /// <summary>
    /// Repository pour la gestion des schedules via SQL
    /// </summary>
    public class ScheduleRepository : IScheduleRepository
    {
        /// <summary>
        /// Used by writes and by the two date-lookup methods; the other read methods use
        /// _connectionStringRead.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Used by the plain read methods; the constructor gives it the same value as
        /// _connectionString, so reads and writes reach the same database.
        /// </summary>
        private readonly string _connectionStringRead;
        private readonly ILogger<ScheduleRepository> _logger;
        /// <summary>
        /// Receives an audit entry after each create, update or delete made with a nonzero user id.
        /// </summary>
        private readonly ILogsRepository _logsRepository;

        /// <summary>
        /// Throws ArgumentNullException when the configured ConnectionString, the logger or the
        /// logs repository is null; a null tvToolsConfiguration fails earlier, on the property
        /// access.
        /// </summary>
        public ScheduleRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<ScheduleRepository> logger, ILogsRepository logsRepository)
        {
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(NorraRia.Datas.Configuration.Interfaces.ITVToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _logsRepository = logsRepository ?? throw new ArgumentNullException(nameof(logsRepository));
        }

        #region Lecture

        /// <summary>
        /// Récupère un schedule par son ID
        /// </summary>
        public async Task<Schedule?> GetByIdAsync(int scheduleId)
        {
            Schedule? res = null;
            SqlConnection? myConnection = null;

            try
            {
                // The connection is created inside the try so the finally block below disposes it
                // even when OpenAsync throws.
                myConnection = new SqlConnection(_connectionStringRead);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    var cdeSQL = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.CompteurS)=@scheduleID);";
                    var myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@scheduleID", System.Data.SqlDbType.Int).Value = scheduleId;

                    using (var myReader = await myCommand.ExecuteReaderAsync())
                    {
                        // Only the first row is mapped, and the schedule's elements are not
                        // loaded; GetWithElementsAsync adds them.
                        if (await myReader.ReadAsync())
                        {
                            res = ReadScheduleSQL(myReader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so a null result means either no matching row or a
                // database failure.
                _logger.LogError(ex, "GetByIdAsync error for scheduleId={ScheduleId}", scheduleId);
            }
            finally
            {
                if (myConnection != null)
                {
                    // The State check skips CloseAsync for a connection that never opened;
                    // DisposeAsync still runs in both cases.
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }

            return res;
        }

        /// <summary>
        /// Récupère le schedule d'un niveau (TV ou Webradio)
        /// </summary>
        public async Task<Schedule?> GetByLevelIdAsync(int levelId)
        {
            Schedule? res = null;
            SqlConnection? myConnection = null;

            try
            {
                myConnection = new SqlConnection(_connectionStringRead);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // TOP 1 returns a single schedule even when the level has several;
                    // GetAllByLevelIdAsync returns them all.
                    var cdeSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@levelId);";
                    var myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@levelId", System.Data.SqlDbType.Int).Value = levelId;

                    using (var myReader = await myCommand.ExecuteReaderAsync())
                    {
                        if (await myReader.ReadAsync())
                        {
                            // Elements are not loaded, so the returned schedule's sel list is left
                            // as the Schedule type initialises it.
                            res = ReadScheduleSQL(myReader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "GetByLevelIdAsync error for levelId={LevelId}", levelId);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }

            return res;
        }

        /// <summary>
        /// Récupère tous les schedules d'un niveau
        /// </summary>
        public async Task<List<Schedule>> GetAllByLevelIdAsync(int levelId)
        {
            var res = new List<Schedule>();
            SqlConnection? myConnection = null;

            try
            {
                myConnection = new SqlConnection(_connectionStringRead);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // Ascending SDay order puts the earliest schedule of the level first in the
                    // returned list.
                    var cdeSQL = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel) ORDER BY Schedules.SDay;";
                    var myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = levelId;

                    using (var myReader = await myCommand.ExecuteReaderAsync())
                    {
                        while (await myReader.ReadAsync())
                        {
                            var schedule = ReadScheduleSQL(myReader);
                            res.Add(schedule);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows mapped before the failure stay in res, so on error the caller can get a
                // partial list rather than an empty one.
                _logger.LogError(ex, "GetAllByLevelIdAsync error for levelId={LevelId}", levelId);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }

            return res;
        }

        /// <summary>
        /// Trouve le schedule pour une date et un niveau
        /// </summary>
        public async Task<Schedule?> FindScheduleForDateAsync(DateTime date, int dayNumber, int levelId)
        {
            Schedule? res = null;
            SqlConnection? myConnection = null;

            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // The helper runs every lookup stage and the element load on this one
                    // connection, so it must already be open.
                    res = await FindScheduleForDateInternalAsync(myConnection, date, dayNumber, levelId);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookup chain yields null, the same result as finding no
                // schedule at all.
                _logger.LogError(ex, "FindScheduleForDateAsync error");
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }

            return res;
        }

        /// <summary>
        /// Trouve le schedule exact pour une date et un niveau
        /// </summary>
        public async Task<Schedule?> FindExactScheduleForDateAsync(DateTime date, int levelId)
        {
            Schedule? res = null;
            SqlConnection? myConnection = null;

            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // SDay is compared for equality with a DateTime parameter, so the time part
                    // must match too: a date carrying 10:30 does not match a row stored at
                    // midnight.
                    var cdeSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=@levelId)) ORDER BY Schedules.SDay DESC;";
                    var myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date;
                    myCommand.Parameters.Add("@levelId", System.Data.SqlDbType.Int).Value = levelId;

                    using (var myReader = await myCommand.ExecuteReaderAsync())
                    {
                        if (await myReader.ReadAsync())
                        {
                            res = ReadScheduleSQL(myReader);
                        }
                        // Closing the reader frees the connection before
                        // ReadAllSElementOfScheduleAsync runs another command on it.
                        await myReader.CloseAsync();

                        // Ne retourner que si le schedule ne renvoie pas à un schedule par défaut
                        if (res != null && res.SDefaultSchedule != 0)
                        {
                            // Example: a row for this date with SDefaultSchedule = 42 makes this
                            // method return null, whereas FindScheduleForDateAsync would follow it
                            // to schedule 42.
                            res = null;
                        }
                        else if (res != null)
                        {
                            // Elements are loaded only for a schedule that holds its own content
                            // rather than a redirect.
                            await ReadAllSElementOfScheduleAsync(myConnection, res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "FindExactScheduleForDateAsync error");
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }

            return res;
        }

        /// <summary>
        /// Récupère un schedule avec ses éléments
        /// </summary>
        public async Task<Schedule?> GetWithElementsAsync(int scheduleId)
        {
            // Runs on its own connection; null here means not found or a swallowed read error, and
            // no second connection is opened.
            var schedule = await GetByIdAsync(scheduleId);
            if (schedule != null)
            {
                SqlConnection? myConnection = null;
                // There is no catch here, so an error while loading elements reaches the caller,
                // unlike the other read methods.
                try
                {
                    myConnection = new SqlConnection(_connectionStringRead);
                    await myConnection.OpenAsync();
                    await ReadAllSElementOfScheduleAsync(myConnection, schedule);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open)
                            await myConnection.CloseAsync();
                        await myConnection.DisposeAsync();
                    }
                }
            }
            return schedule;
        }

        #endregion

        #region Écriture

        /// <summary>
        /// Crée un nouveau schedule
        /// </summary>
        public async Task<Schedule> CreateAsync(Schedule schedule, int userId)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // The helper writes the new identity into schedule.CompteurS, so the caller's
                    // object is the one returned below.
                    await CreateScheduleInternalAsync(myConnection, schedule, userId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CreateAsync error");
                // Rethrowing lets callers see write failures, unlike the read methods, which only
                // log.
                throw;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }
            return schedule;
        }

        /// <summary>
        /// Met à jour un schedule existant
        /// </summary>
        public async Task UpdateAsync(Schedule schedule, int userId)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // Updates by CompteurS; when no row has that id nothing changes and no error
                    // is raised.
                    await UpdateScheduleInternalAsync(myConnection, schedule, userId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "UpdateAsync error for scheduleId={ScheduleId}", schedule.CompteurS);
                throw;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Crée ou met à jour un schedule
        /// </summary>
        public async Task CreateOrUpdateAsync(Schedule schedule, int userId)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    
                    // A CompteurS of 0 marks a schedule not yet inserted; any other value is
                    // treated as an existing row id, e.g. 17 becomes an UPDATE of row 17.
                    if (schedule.CompteurS == 0)
                    {
                        await CreateScheduleInternalAsync(myConnection, schedule, userId);
                    }
                    else
                    {
                        await UpdateScheduleInternalAsync(myConnection, schedule, userId);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CreateOrUpdateAsync error");
                throw;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Supprime un schedule et tous ses éléments associés
        /// </summary>
        public async Task DeleteAsync(int scheduleId, int userId, int exceptElementId = 0)
        {
            // A zero id returns at once without opening a connection.
            if (scheduleId == 0) return;
            
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(_connectionString);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // With exceptElementId nonzero, that element and its items are kept, but the
                    // Schedules row itself is still deleted.
                    await DeleteScheduleInternalAsync(myConnection, scheduleId, userId, exceptElementId);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "DeleteAsync error for scheduleId={ScheduleId}", scheduleId);
                throw;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Vérifie si un schedule existe pour une date et un niveau
        /// </summary>
        public async Task<int> CheckIfExistsAsync(DateTime date, int levelId)
        {
            int res = 0;
            SqlConnection? myConnection = null;

            try
            {
                myConnection = new SqlConnection(_connectionStringRead);
                if (myConnection != null)
                {
                    await myConnection.OpenAsync();
                    // Only the id column is read, which is all ExecuteScalarAsync needs.
                    var cdeSQL = "SELECT TOP 1 CompteurS FROM Schedules WHERE SDay=@maDate AND SLevel=@levelId;";
                    var myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date;
                    myCommand.Parameters.Add("@levelId", System.Data.SqlDbType.Int).Value = levelId;

                    // ExecuteScalarAsync yields null when no row matches, which leaves res at 0.
                    object result = await myCommand.ExecuteScalarAsync();
                    if (result != null && result != DBNull.Value)
                    {
                        res = Convert.ToInt32(result);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors also return 0, so the caller cannot tell a failure from a missing
                // schedule.
                _logger.LogError(ex, "CheckIfExistsAsync error");
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        await myConnection.CloseAsync();
                    await myConnection.DisposeAsync();
                }
            }

            return res;
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Maps Schedules.* by position: 0 CompteurS, 1 SName, 2 SDay, 3 SDefaultSchedule, 4 SType,
        /// 5 SDValid, 6 SLevel, 7 lastModifiedDate, so the query's column order must match. Columns
        /// 0 to 6 are read without a null check, so a NULL there throws from the reader call.
        /// </summary>
        private Schedule ReadScheduleSQL(SqlDataReader myReader)
        {
            var res = new Schedule();
            res.CompteurS = myReader.GetInt32(0);
            res.SName = myReader.GetString(1);
            res.SDay = myReader.GetDateTime(2);
            res.SDefaultSchedule = myReader.GetInt32(3);
            res.SType = myReader.GetInt32(4);
            res.SDValid = myReader.GetDateTime(5);
            res.SLevel = myReader.GetInt32(6);
            // A NULL lastModifiedDate leaves lastModified at its default.
            if (!myReader.IsDBNull(7))
            {
                res.lastModified = myReader.GetDateTime(7);
            }
            // The found-type fields start at 0; only FindScheduleForDateInternalAsync sets them,
            // to mark which lookup stage produced the schedule.
            res.STypeTrouve = 0;
            res.TrouveCompteurS = 0;
            return res;
        }

        private async Task CreateScheduleInternalAsync(SqlConnection myConnection, Schedule s, int idUser)
        {
            // The INSERT and SELECT SCOPE_IDENTITY() run in one batch, so the scalar result is the
            // identity generated by this insert.
            var cdeSQL = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[lastModifiedDate],[SLevel]) VALUES (@SName,@maDate1,@SDefaultSchedule,@SType,@maDate2,@maDate3,@SLevel); SELECT SCOPE_IDENTITY();";
            // A null name is replaced with an empty string on the caller's object as well, so the
            // saved row and the object agree.
            if (s.SName == null) s.SName = "";
            
            var myCommand = new SqlCommand(cdeSQL, myConnection);
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 4000).Value = s.SName ?? "";
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@SDefaultSchedule", System.Data.SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@SType", System.Data.SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            // lastModifiedDate is stamped with the server process's local time, not with a value
            // taken from the schedule.
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = s.SLevel;
            
            object result = await myCommand.ExecuteScalarAsync();
            if (result != null && result != DBNull.Value)
            {
                // SCOPE_IDENTITY returns a numeric value that Convert.ToInt32 narrows; when the
                // result is null, CompteurS keeps its earlier value.
                s.CompteurS = Convert.ToInt32(result);
            }

            // Auditing is skipped for user id 0.
            if (idUser != 0)
            {
                // The empty catch keeps an audit failure from failing an insert that already
                // succeeded.
                try
                {
                    var l = new logs();
                    l.dt = DateTime.Now;
                    l.idElt = s.CompteurS;
                    l.idUser = idUser;
                    l.type = 1;
                    // With fr-FR and "dd/MM/yyyy", the date in the log text is written day first,
                    // then month, then year, separated by slashes.
                    var culture = new CultureInfo("fr-FR");
                    l.Param1 = "create schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", culture) + ",level=" + s.SLevel.ToString();
                    await _logsRepository.InsertLogAsync(l);
                }
                catch { }
            }
        }

        private async Task UpdateScheduleInternalAsync(SqlConnection myConnection, Schedule s, int idUser)
        {
            // Every column except the id is overwritten, so fields the caller left at default
            // values replace the stored ones.
            var cdeSQL = "UPDATE Schedules SET Schedules.[SName]=@SName,Schedules.[SDay]=@maDate1,Schedules.[SDefaultSchedule]=@sDefaultSchedule,Schedules.[SType]=@sType,Schedules.[SDValid]=@maDate2,Schedules.[lastModifiedDate]=@maDate3,Schedules.[SLevel]=@sLevel WHERE ((Schedules.CompteurS)=@compteurS);";
            if (s.SName == null) s.SName = "";
            
            var myCommand = new SqlCommand(cdeSQL, myConnection);
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName ?? "";
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@sDefaultSchedule", System.Data.SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@sType", System.Data.SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@sLevel", System.Data.SqlDbType.Int).Value = s.SLevel;
            myCommand.Parameters.Add("@compteurS", System.Data.SqlDbType.Int).Value = s.CompteurS;
            
            await myCommand.ExecuteNonQueryAsync();

            // As with creation, the audit entry is written only for a nonzero user and its failure
            // is ignored.
            if (idUser != 0)
            {
                try
                {
                    var l = new logs();
                    l.dt = DateTime.Now;
                    l.idElt = s.CompteurS;
                    l.idUser = idUser;
                    l.type = 1;
                    var culture = new CultureInfo("fr-FR");
                    l.Param1 = "update schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", culture) + ",level=" + s.SLevel.ToString();
                    await _logsRepository.InsertLogAsync(l);
                }
                catch { }
            }
        }

        private async Task DeleteScheduleInternalAsync(SqlConnection myConnection, int compteurS, int idUser, int except)
        {
            // Repeats the zero-id guard for callers that reach this helper directly.
            if (compteurS == 0) return;
            _logger.LogDebug("doit detruire Schedule Compteur: {CompteurS}", compteurS);
            
            // Column 0 of each ScheduleElements row is taken as the element id (CompteurSE), which
            // the deletes below use.
            var cdeSQL = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
            var myCommand = new SqlCommand(cdeSQL, myConnection);
            myCommand.Parameters.Add("@ScheduleID", System.Data.SqlDbType.Int).Value = compteurS;
            var listeCompteurSE = new List<int>();
            
            using (var myReader = await myCommand.ExecuteReaderAsync())
            {
                while (await myReader.ReadAsync())
                {
                    int val = myReader.GetInt32(0);
                    // except = 0 collects every element. Example: elements 10, 11 and 12 with
                    // except = 11 collect 10 and 12, leaving 11 and its items in place.
                    if (except != 0)
                    {
                        if (val != except)
                        {
                            listeCompteurSE.Add(val);
                        }
                    }
                    else
                    {
                        listeCompteurSE.Add(val);
                    }
                }
            }

            if (listeCompteurSE.Count > 0)
            {
                for (int i = 0; i < listeCompteurSE.Count; i++)
                {
                    // Each element's ScheduleElementItems rows are deleted before the element row
                    // that they reference by SEID.
                    cdeSQL = "DELETE FROM ScheduleElementItems WHERE SEID=@SEID;";
                    myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = listeCompteurSE[i];
                    await myCommand.ExecuteNonQueryAsync();

                    cdeSQL = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=@CompteurSE));";
                    myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@CompteurSE", System.Data.SqlDbType.Int).Value = listeCompteurSE[i];
                    await myCommand.ExecuteNonQueryAsync();
                }
            }

            // The Schedules row is deleted after its elements, whatever value except has.
            cdeSQL = "DELETE FROM Schedules WHERE (((Schedules.CompteurS)=@CompteurS));";
            myCommand = new SqlCommand(cdeSQL, myConnection);
            myCommand.Parameters.Add("@CompteurS", System.Data.SqlDbType.Int).Value = compteurS;
            await myCommand.ExecuteNonQueryAsync();

            // Deletion is audited without the name or date, which are not read here.
            if (idUser != 0)
            {
                try
                {
                    var l = new logs();
                    l.dt = DateTime.Now;
                    l.idElt = compteurS;
                    l.idUser = idUser;
                    l.type = 5;
                    l.Param1 = "delete schedule";
                    await _logsRepository.InsertLogAsync(l);
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the first match of three stages, each running only when the earlier ones gave
        /// null, then loads that schedule's elements. STypeTrouve records the winning stage: 1
        /// exact-day redirect, 2 weekday type, 3 type-1 schedule. An exact-day row without a
        /// redirect keeps 0.
        /// </summary>
        private async Task<Schedule?> FindScheduleForDateInternalAsync(SqlConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            Schedule? schedule = null;

            // Chercher d'abord un schedule exact pour cette date
            if (schedule == null)
            {
                // Stage one matches SDay exactly for the level, with the same time-of-day
                // sensitivity as FindExactScheduleForDateAsync.
                var cdeSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=@levelID)) ORDER BY Schedules.SDay DESC;";
                var myCommand = new SqlCommand(cdeSQL, myConnection);
                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                myCommand.Parameters.Add("@levelID", System.Data.SqlDbType.Int).Value = levelID;

                using (var myReader = await myCommand.ExecuteReaderAsync())
                {
                    if (await myReader.ReadAsync())
                    {
                        schedule = ReadScheduleSQL(myReader);
                    }
                }

                // Follows one redirect. Example: row 7 with SDefaultSchedule = 42 returns schedule
                // 42 with STypeTrouve = 1 and TrouveCompteurS = 7. The target's own
                // SDefaultSchedule is not followed.
                if (schedule != null && schedule.SDefaultSchedule != 0)
                {
                    int origID = schedule.CompteurS;
                    cdeSQL = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=@CompteurS));";
                    myCommand = new SqlCommand(cdeSQL, myConnection);
                    myCommand.Parameters.Add("@CompteurS", System.Data.SqlDbType.Int).Value = schedule.SDefaultSchedule;
                    
                    using (var myReader = await myCommand.ExecuteReaderAsync())
                    {
                        if (await myReader.ReadAsync())
                        {
                            schedule = ReadScheduleSQL(myReader);
                            schedule.STypeTrouve = 1;
                            schedule.TrouveCompteurS = origID;
                        }
                        else
                        {
                            _logger.LogError("DB ERROR (trouveScheduleCourant): cannot find schedule id: {SDefaultSchedule}", schedule.SDefaultSchedule);
                            // A missing redirect target is logged and dropped, so the weekday and
                            // type-1 stages below still get a chance.
                            schedule = null;
                        }
                    }
                }
            }

            // Chercher par type de jour de la semaine
            if (schedule == null && numeroJour != -2)
            {
                // The weekday number maps to SType by adding 2, e.g. numeroJour 3 looks for SType
                // 5; numeroJour -2 skips this stage entirely.
                int type = 2 + numeroJour;
                // Picks the most recent schedule of that type starting on or before the date, even
                // if it started long before.
                var cdeSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=@num) AND ((Schedules.SLevel)=@levelID)) ORDER BY Schedules.SDay DESC;";
                var myCommand = new SqlCommand(cdeSQL, myConnection);
                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                myCommand.Parameters.Add("@num", System.Data.SqlDbType.Int).Value = type;
                myCommand.Parameters.Add("@levelID", System.Data.SqlDbType.Int).Value = levelID;

                using (var myReader = await myCommand.ExecuteReaderAsync())
                {
                    if (await myReader.ReadAsync())
                    {
                        schedule = ReadScheduleSQL(myReader);
                        if (schedule != null)
                        {
                            schedule.STypeTrouve = 2;
                            DateTime dt = new DateTime(1901, 1, 1);
                            // An SDValid of 1901-01-01 means no expiry; any other SDValid before
                            // the date rejects the match. Older rows of the same type are not
                            // tried, so the search moves on to the type-1 stage.
                            if (schedule.SDValid != dt && schedule.SDValid < curDate)
                            {
                                schedule = null;
                            }
                        }
                    }
                }
            }

            // Schedule par défaut
            if (schedule == null)
            {
                // The last stage takes the most recent SType 1 schedule of the level starting on
                // or before the date, with no validity check.
                var cdeSQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=1) AND ((Schedules.SLevel)=@levelID)) ORDER BY Schedules.SDay DESC;";
                var myCommand = new SqlCommand(cdeSQL, myConnection);
                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                myCommand.Parameters.Add("@levelID", System.Data.SqlDbType.Int).Value = levelID;

                using (var myReader = await myCommand.ExecuteReaderAsync())
                {
                    if (await myReader.ReadAsync())
                    {
                        schedule = ReadScheduleSQL(myReader);
                        if (schedule != null)
                        {
                            schedule.STypeTrouve = 3;
                        }
                    }
                }
            }

            if (schedule != null)
            {
                // Elements are loaded only for the final result, not for rows passed over during
                // the stages.
                await ReadAllSElementOfScheduleAsync(myConnection, schedule);
            }

            return schedule;
        }

        private async Task ReadAllSElementOfScheduleAsync(SqlConnection myConnection, Schedule? s)
        {
            // A null schedule is ignored, so callers may pass a lookup result without checking it.
            if (s == null) return;
            // Any existing element list is replaced rather than appended to, so calling this twice
            // does not duplicate elements.
            s.sel = new List<SElement>();
            
            // StartTime order gives the elements in time sequence within the day.
            var cdeSQL = "SELECT * FROM ScheduleElements WHERE ScheduleID=@ScheduleID ORDER BY StartTime;";
            var myCommand = new SqlCommand(cdeSQL, myConnection);
            myCommand.Parameters.Add("@ScheduleID", System.Data.SqlDbType.Int).Value = s.CompteurS;
            
            using (var myReader = await myCommand.ExecuteReaderAsync())
            {
                while (await myReader.ReadAsync())
                {
                    var element = ReadSElementSQL(myReader);
                    // Each element takes the level of its schedule, which is not read from the
                    // element row.
                    element.scheduleLevel = s.SLevel;
                    s.sel.Add(element);
                }
            }
        }

        /// <summary>
        /// Maps ScheduleElements.* by position: 0 CompteurSE, 1 SEName, 2 StartTime, 3 EndTime, 4
        /// ScheduleID, 5 paramSE. Every column is null-checked, so a NULL leaves that field at its
        /// default instead of throwing.
        /// </summary>
        private SElement ReadSElementSQL(SqlDataReader myReader)
        {
            var res = new SElement();
            if (!myReader.IsDBNull(0))
                res.CompteurSE = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1))
                res.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2))
                res._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3))
                res._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4))
                res.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5))
                res.paramSE = myReader.GetString(5);
            return res;
        }

        #endregion
    }
}
