/*
 * Reads and writes device-state rows in a SQL Server DeviceStates table, creates the schema, and
 * looks up or edits rows in Companies. Every method opens its own SqlConnection from
 * myConnectionString, runs parameterized commands and closes the connection in a finally block.
 * Every method except updateDatabaseDefinitionSQL does nothing unless ok equals 1. StateData is an
 * XML column: several methods filter or edit it with XQuery paths under /ExtraDeviceState, and the
 * writers call UpdateExtraState before reading StateData. Failures are logged through
 * AjouteDebugSQL and swallowed, except in UpdateDeviceStatesBatch and DeleteDeviceStatesBatch,
 * which log and rethrow.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using QuaviZo.sources;
using System.Text;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        // Méthodes SQL pour DeviceState
        public void UpdateDeviceStateSQL(DeviceState state, int mode)
        {
            // Inserts or updates one row keyed by state.DeviceId. It returns nothing and swallows
            // every exception after logging it, so a caller cannot tell a failed write from a
            // successful one. It also changes the caller's DeviceState, because the date
            // corrections below and the mode override are written back to the object.
            SqlConnection myConnection = null;
            // The guard runs before any date correction, so when ok is not 1 the caller's object
            // is left untouched.
            if (ok != 1) return;

            // Validation et correction des dates avant insertion
            DateTime now = DateTime.UtcNow;
            // SQL Server datetime only holds 1753-01-01 through 9999-12-31, so a value outside
            // that range would make the parameter fail. Out-of-range values are replaced with the
            // current UTC time. For example, an unset DateTime (0001-01-01) falls below the lower
            // bound and becomes now.
            if (state.LastUpdateTime < new DateTime(1753, 1, 1) ||
                state.LastUpdateTime > new DateTime(9999, 12, 31))
            {
                state.LastUpdateTime = now;
            }

            // StartTime gets the same range check here, before mode is looked at, so for mode 0
            // the value produced by this check is overwritten a few lines later.
            if (state.StartTime < new DateTime(1753, 1, 1) ||
                state.StartTime > new DateTime(9999, 12, 31))
            {
                state.StartTime = now;
            }

            // Update StateData XML before insert
            state.UpdateExtraState();

            try
            {
                // A new connection is made for each call. The finally block below is the only
                // place it is closed and disposed, on both the success path and the error path.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Create a local variable for XML data to avoid property conversion issues
                    string stateXml = state.StateData;
                    // For mode 0, StartTime is reset to the current UTC time before the parameters
                    // are bound, so the row stores a fresh start time. Any other mode stores the
                    // validated StartTime unchanged. stateXml was captured one line earlier,
                    // before this reset.
                    if (mode == 0) state.StartTime = DateTime.UtcNow;
                    using (SqlCommand command = myConnection.CreateCommand())
                    {
                        // MERGE makes the write a single statement. If a row with this DeviceId
                        // exists, all seven other columns are overwritten. Otherwise a full row is
                        // inserted. Calling it twice with the same state leaves the same row.
                        command.CommandText = @"
                MERGE DeviceStates AS target
                USING (VALUES (@DeviceId, @LastUpdateTime, @CompanyId,
                             @CurrentState, @ErrorState, @DownloadState,
                             @StartTime, @StateData))
                AS source (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                          ErrorState, DownloadState, StartTime, StateData)
                ON target.DeviceId = source.DeviceId
                WHEN MATCHED THEN
                    UPDATE SET
                        -- Champs indexés en premier pour optimisation
                        LastUpdateTime = @LastUpdateTime,
                        CurrentState = @CurrentState,
                        ErrorState = @ErrorState,
                        DownloadState = @DownloadState,
                        -- Autres champs
                        CompanyId = @CompanyId,
                        StartTime = @StartTime,
                        StateData = @StateData
                WHEN NOT MATCHED THEN
                    INSERT
                        (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                         ErrorState, DownloadState, StartTime, StateData)
                    VALUES
                        (@DeviceId, @LastUpdateTime, @CompanyId, @CurrentState,
                         @ErrorState, @DownloadState, @StartTime, @StateData);";

                        // DeviceId and CompanyId are non-nullable ints and are always sent. The
                        // three state strings go through the null-coalescing operator so that a
                        // null C# string becomes SQL NULL and not an empty string.
                        command.Parameters.Add("@DeviceId", SqlDbType.Int).Value = state.DeviceId;
                        command.Parameters.Add("@LastUpdateTime", SqlDbType.DateTime).Value = state.LastUpdateTime;
                        command.Parameters.Add("@CurrentState", SqlDbType.NVarChar, 4000).Value =
                            (object)state.CurrentState ?? DBNull.Value;
                        command.Parameters.Add("@ErrorState", SqlDbType.NVarChar, 4000).Value =
                            (object)state.ErrorState ?? DBNull.Value;
                        command.Parameters.Add("@DownloadState", SqlDbType.NVarChar, 4000).Value =
                            (object)state.DownloadState ?? DBNull.Value;
                        command.Parameters.Add("@CompanyId", SqlDbType.Int).Value = state.CompanyId;
                        command.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = state.StartTime;
                        // AddWithValue gives @StateData the type of the value: an NVarChar for a
                        // string, or DBNull when StateData is null. The batch method instead
                        // declares this parameter explicitly as Xml.
                        command.Parameters.AddWithValue("@StateData", stateXml ?? (object)DBNull.Value);

                        // The statement gets five seconds. A timeout raises an exception, which
                        // the catch below only logs.
                        command.CommandTimeout = 5;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged. The stack and the inner exceptions are
                // dropped.
                AjouteDebugSQL("UpdateDeviceStateSQL error=" + e.Message);
            }
            finally
            {
                // The state check avoids closing a connection that never opened, for example when
                // Open threw. Dispose runs in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Upserts many states with the same MERGE as UpdateDeviceStateSQL, but on one connection
        /// and inside one transaction. Either every row is written or none is. There is no mode
        /// argument, so StartTime is never reset here. Unlike the single-row method, a failure is
        /// rethrown to the caller after rollback.
        /// </summary>
        public void UpdateDeviceStatesBatch(IEnumerable<DeviceState> states)
        {
            if (ok != 1) return;

            SqlConnection myConnection = null;
            SqlTransaction transaction = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                myConnection.Open();
                // The transaction starts before any command runs and is committed only after the
                // loop finishes. A failure on the Nth state undoes rows 1 to N-1 as well.
                transaction = myConnection.BeginTransaction();

                using (SqlCommand command = myConnection.CreateCommand())
                {
                    // Every command on a connection that has an open transaction must be enlisted
                    // in it, or SqlClient refuses to execute it.
                    command.Transaction = transaction;
                    command.CommandText = @"
                MERGE DeviceStates AS target
                USING (VALUES (@DeviceId, @LastUpdateTime, @CompanyId,
                             @CurrentState, @ErrorState, @DownloadState,
                             @StartTime, @StateData))
                AS source (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                          ErrorState, DownloadState, StartTime, StateData)
                ON target.DeviceId = source.DeviceId
                WHEN MATCHED THEN
                    UPDATE SET
                        LastUpdateTime = @LastUpdateTime,
                        CurrentState = @CurrentState,
                        ErrorState = @ErrorState,
                        DownloadState = @DownloadState,
                        CompanyId = @CompanyId,
                        StartTime = @StartTime,
                        StateData = @StateData
                WHEN NOT MATCHED THEN
                    INSERT
                        (DeviceId, LastUpdateTime, CompanyId, CurrentState,
                         ErrorState, DownloadState, StartTime, StateData)
                    VALUES
                        (@DeviceId, @LastUpdateTime, @CompanyId, @CurrentState,
                         @ErrorState, @DownloadState, @StartTime, @StateData);";

                    // The parameters are created once, with their types, and only their values
                    // change per state. This keeps one command object for the whole loop.
                    command.Parameters.Add("@DeviceId", SqlDbType.Int);
                    command.Parameters.Add("@LastUpdateTime", SqlDbType.DateTime);
                    command.Parameters.Add("@CurrentState", SqlDbType.NVarChar, 4000);
                    command.Parameters.Add("@ErrorState", SqlDbType.NVarChar, 4000);
                    command.Parameters.Add("@DownloadState", SqlDbType.NVarChar, 4000);
                    command.Parameters.Add("@CompanyId", SqlDbType.Int);
                    command.Parameters.Add("@StartTime", SqlDbType.DateTime);
                    // Here StateData is typed as Xml, so SQL Server parses it when binding. Text
                    // that is not well-formed XML throws and rolls back the whole batch.
                    command.Parameters.Add("@StateData", SqlDbType.Xml);

                    // Each ExecuteNonQuery gets 30 seconds. The limit applies to each statement,
                    // not to the whole batch.
                    command.CommandTimeout = 30;

                    // An empty sequence runs no statement but still commits an empty transaction.
                    // The sequence is enumerated once, inside the transaction.
                    foreach (var state in states)
                    {
                        // Validation et correction des dates
                        DateTime now = DateTime.UtcNow;
                        // This is the same 1753–9999 clamp as in the single-row path, applied per
                        // state. It also writes the corrected dates back into each caller-owned
                        // DeviceState.
                        if (state.LastUpdateTime < new DateTime(1753, 1, 1) ||
                            state.LastUpdateTime > new DateTime(9999, 12, 31))
                        {
                            state.LastUpdateTime = now;
                        }

                        if (state.StartTime < new DateTime(1753, 1, 1) ||
                            state.StartTime > new DateTime(9999, 12, 31))
                        {
                            state.StartTime = now;
                        }

                        // Update StateData XML before insert
                        state.UpdateExtraState();

                        // StateData is read only after UpdateExtraState has run for this state,
                        // matching the order used in UpdateDeviceStateSQL.
                        string stateXml = state.StateData;

                        command.Parameters["@DeviceId"].Value = state.DeviceId;
                        command.Parameters["@LastUpdateTime"].Value = state.LastUpdateTime;
                        command.Parameters["@CurrentState"].Value = (object)state.CurrentState ?? DBNull.Value;
                        command.Parameters["@ErrorState"].Value = (object)state.ErrorState ?? DBNull.Value;
                        command.Parameters["@DownloadState"].Value = (object)state.DownloadState ?? DBNull.Value;
                        command.Parameters["@CompanyId"].Value = state.CompanyId;
                        command.Parameters["@StartTime"].Value = state.StartTime;
                        command.Parameters["@StateData"].Value = stateXml ?? (object)DBNull.Value;

                        // Each state is its own MERGE round trip. With N states there are N
                        // statements, all in one transaction.
                        command.ExecuteNonQuery();
                    }
                }

                // Commit is reached only if every MERGE succeeded. Any exception skips it and goes
                // to the rollback.
                transaction.Commit();
            }
            catch (Exception e)
            {
                if (transaction != null)
                {
                    // An exception from Rollback is discarded, so the exception that is rethrown
                    // below is the original failure and not the rollback error.
                    try { transaction.Rollback(); }
                    catch { }
                }
                AjouteDebugSQL("UpdateDeviceStatesBatch error=" + e.Message);
                // A bare throw keeps the original stack trace, so callers see where the MERGE
                // failed.
                throw;
            }
            finally
            {
                // The connection is disposed here after the rollback and rethrow have already
                // happened.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets NotificationStatus inside the StateData XML of every row to the given status, as
        /// one UPDATE statement. Rows with NULL StateData are excluded by the WHERE clause.
        /// </summary>
        public void UpdateAllDevicesNotificationStatusSQL(int status)
        {
            SqlConnection myConnection = null;
            if (ok == 1)
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        using (SqlCommand command = myConnection.CreateCommand())
                        {
                            // The XML DML replaces the text of the first
                            // /ExtraDeviceState/NotificationStatus node with @Status, bound
                            // through sql:variable. The double quotes inside the verbatim string
                            // produce the literal "@Status" in the T-SQL.
                            command.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData is not null";

                            // The status is sent as an int. The XML DML writes its value as the
                            // new text of the node.
                            command.Parameters.Add("@Status", SqlDbType.Int).Value = status;

                            command.CommandTimeout = 5; // Ajouter un timeout de 5 secondes
                    // The count is the number of rows that matched the WHERE clause, meaning every
                    // row whose StateData is not null. It does not depend on whether that row's
                    // XML contains the node.
                    int rowsUpdated = command.ExecuteNonQuery();
                            AjouteDebugSQL("UpdateAllDevicesNotificationStatus: " + rowsUpdated + " devices updated to status " + status);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged without rethrowing, so a partial failure is invisible to
                    // the caller.
                    AjouteDebugSQL("UpdateAllDevicesNotificationStatus error:" + e.Message);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Sets NotificationStatus to the fixed value 1 on rows whose XML scheduleLevel equals
        /// level. For example, level 3 touches only rows whose first
        /// /ExtraDeviceState/scheduleLevel reads as 3.
        /// </summary>
        public void UpdateNotificationStatusForLevelSQL(int level)
        {
            SqlConnection myConnection = null;

            if (ok == 1)
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        using (SqlCommand command = myConnection.CreateCommand())
                        {
                            // value() with 'int' returns NULL when the scheduleLevel element is
                            // absent, and NULL = @Level is never true, so such rows are skipped.
                            // The path is case-sensitive: scheduleLevel starts with a lowercase s.
                            command.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            // The status is not a parameter of this method. Every matched row
                            // receives 1, whatever level is passed.
                            command.Parameters.Add("@Status", SqlDbType.Int).Value = 1;
                            command.Parameters.Add("@Level", SqlDbType.Int).Value = level;
                            command.CommandTimeout = 5; // Ajouter un timeout de 5 secondes
                    // rowsUpdated counts only the rows at that level, and it goes only to the
                    // debug log.
                    int rowsUpdated = command.ExecuteNonQuery();

                            AjouteDebugSQL("UpdateNotificationStatusForLevel: " + rowsUpdated + " devices updated for level " + level);
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("UpdateNotificationStatusForLevel error for level " + level + ":" + e.Message);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Gives the command to every device in a room that has no pending command yet. It first
        /// selects the candidates, then writes each one back with its own UPDATE. The reads and
        /// writes share one connection but no transaction, so an error partway through leaves the
        /// earlier devices updated.
        /// </summary>
        public void UpdatePendingCommandForRoomSQL(int roomId, string command)
        {
            SqlConnection myConnection = null;
            if (ok == 1)
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // D'abord récupérer la liste des appareils concernés
                        List<DeviceState> devices = new List<DeviceState>();
                        // The candidates are gathered into a list first because the reader must be
                        // closed before another command can run on the same connection. The using
                        // blocks close it before the update loop starts.
                        using (SqlCommand selectCommand = myConnection.CreateCommand())
                        {
                            // NOLOCK reads without waiting on locks and may see uncommitted rows.
                            // Devices whose DeviceType is 1 are excluded. A device with no
                            // DeviceType element also gets NULL from value() and fails the !=
                            // test, so it is excluded too.
                            selectCommand.CommandText = @"
                    SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates WITH (NOLOCK)
                    WHERE StateData IS NOT NULL
                    AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1
                    AND StateData.value('(/ExtraDeviceState/RoomId)[1]', 'int') = @RoomId";

                            // roomId is compared with the first RoomId element read as an int.
                            // Rows without a RoomId never match.
                            selectCommand.Parameters.Add("@RoomId", SqlDbType.Int).Value = roomId;

                            // No CommandTimeout is set on these commands, so they use the
                            // SqlCommand default of 30 seconds.
                            using (SqlDataReader reader = selectCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // The columns are read by position, so the SELECT list order
                                    // must stay DeviceId, LastUpdateTime, CompanyId, CurrentState,
                                    // ErrorState, DownloadState, StartTime, StateData. A NULL
                                    // StartTime becomes the current UTC time.
                                    DeviceState state = new DeviceState
                                    {
                                        DeviceId = reader.GetInt32(0),
                                        LastUpdateTime = reader.GetDateTime(1),
                                        CompanyId = reader.GetInt32(2),
                                        CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                        ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                        DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                        StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                    };

                                    // The query already filters out NULL StateData. Either branch
                                    // leaves state.Extra assigned before the line that follows
                                    // reads it.
                                    if (!reader.IsDBNull(7))
                                    {
                                        state.StateData = reader.GetString(7);
                                    }
                                    else
                                    {
                                        // A null StateData gets an empty ExtraDeviceState, so the
                                        // PendingCommand check below has an object to read.
                                        state.Extra = new ExtraDeviceState();
                                    }

                                    // Only devices whose PendingCommand is null or empty are
                                    // collected. A device that already has a pending command keeps
                                    // it and is not overwritten.
                                    if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                    {
                                        devices.Add(state);
                                    }
                                }
                            }
                        }

                        // Maintenant mettre à jour chaque appareil
                        foreach (var state in devices)
                        {
                            // Each device gets the same command text. CommandTime is taken per
                            // device with UtcNow, so the times can differ slightly across the
                            // loop.
                            state.Extra.PendingCommand = command;
                            state.Extra.CommandTime = DateTime.UtcNow;
                            // UpdateExtraState runs after the Extra fields are set, and StateData
                            // is read after it for the parameter, the same order used by the MERGE
                            // writers.
                            state.UpdateExtraState();

                            // Only StateData is rewritten. The other columns, including
                            // LastUpdateTime, keep the values they had in the table.
                            using (SqlCommand updateCommand = myConnection.CreateCommand())
                            {
                                updateCommand.CommandText = @"
                        UPDATE DeviceStates 
                        SET StateData = @StateData 
                        WHERE DeviceId = @DeviceId";

                                updateCommand.Parameters.Add("@DeviceId", SqlDbType.Int).Value = state.DeviceId;
                                updateCommand.Parameters.AddWithValue("@StateData", state.StateData ?? (object)DBNull.Value);
                                // No rows-affected check is made. A device deleted between the
                                // SELECT and this UPDATE is silently skipped.
                                updateCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception in either phase lands here. Devices already updated in the loop
                    // stay updated, because there is no transaction.
                    AjouteDebugSQL("UpdatePendingCommandForRoomSQL error:" + e.Message);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// This works like UpdatePendingCommandForRoomSQL but without the RoomId filter: every
        /// device with non-null StateData and a DeviceType other than 1 whose pending command is
        /// empty receives the command. The connection is managed by a using block, not by a finally
        /// block.
        /// </summary>
        public void UpdatePendingCommandForAllDevicesSQL(string command)
        {
            if (ok != 1) return;

            try
            {
                // Disposing the connection at the end of the using block closes it, including when
                // an exception leaves the block.
                using (SqlConnection connection = new SqlConnection(myConnectionString))
                {
                    connection.Open();

                    // D'abord récupérer la liste des appareils concernés
                    List<DeviceState> devices = new List<DeviceState>();
                    using (SqlCommand selectCommand = connection.CreateCommand())
                    {
                        // The only filters are non-null StateData and DeviceType not equal to 1,
                        // so devices counted by CountDevicesOfTypeSQL(1) are never given the
                        // command here.
                        selectCommand.CommandText = @"
                   SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates WITH (NOLOCK)
                   WHERE StateData IS NOT NULL
                   AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1";

                            // The reader is fully consumed and disposed before the update loop,
                            // which is required to issue further commands on the same connection.
                            using (SqlDataReader reader = selectCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    DeviceState state = new DeviceState
                                    {
                                        DeviceId = reader.GetInt32(0),
                                        LastUpdateTime = reader.GetDateTime(1),
                                        CompanyId = reader.GetInt32(2),
                                        CurrentState = reader.IsDBNull(3) ? null : reader.GetString(3),
                                        ErrorState = reader.IsDBNull(4) ? null : reader.GetString(4),
                                        DownloadState = reader.IsDBNull(5) ? null : reader.GetString(5),
                                        StartTime = reader.IsDBNull(6) ? DateTime.UtcNow : reader.GetDateTime(6)
                                    };

                                    if (!reader.IsDBNull(7))
                                    {
                                        state.StateData = reader.GetString(7);
                                    }
                                    else
                                    {
                                        state.Extra = new ExtraDeviceState();
                                    }

                                    // Devices that already have a non-empty PendingCommand are
                                    // left out, so calling this twice with different commands does
                                    // not replace the first one.
                                    if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                    {
                                        devices.Add(state);
                                    }
                                }
                            }
                        }

                        // Maintenant mettre à jour chaque appareil
                        foreach (var state in devices)
                        {
                            // The command text and the time are written into Extra, then
                            // serialized by UpdateExtraState before the UPDATE binds StateData.
                            state.Extra.PendingCommand = command;
                            state.Extra.CommandTime = DateTime.UtcNow;
                            state.UpdateExtraState();

                            using (SqlCommand updateCommand = connection.CreateCommand())
                            {
                                updateCommand.CommandText = @"
                       UPDATE DeviceStates 
                       SET StateData = @StateData 
                       WHERE DeviceId = @DeviceId";

                                updateCommand.Parameters.Add("@DeviceId", SqlDbType.Int).Value = state.DeviceId;
                                updateCommand.Parameters.AddWithValue("@StateData", state.StateData ?? (object)DBNull.Value);
                                updateCommand.ExecuteNonQuery();
                            }
                        }

                        // devices.Count is the number of candidates selected. Because the loop
                        // completed without throwing, it equals the number of UPDATE statements
                        // run.
                        AjouteDebugSQL("UpdatePendingCommandForAllDevices: " + devices.Count + " devices updated with command " + command);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged, including ones thrown partway through the update loop,
                    // and are not rethrown.
                    AjouteDebugSQL("UpdatePendingCommandForAllDevices error:" + e.Message);
                }
        }

        /// <summary>
        /// Compte le nombre d'appareils pour un niveau de programmation donné dans la base de données SQL
        /// </summary>
        /// <param name="level">Le niveau de programmation à rechercher</param>
        /// <returns>Le nombre d'appareils trouvés avec ce niveau</returns>
        public int CountDevicesByScheduleLevelSQL(int level)
        {
            // count stays 0 when ok is not 1 or when the query throws, so a result of 0 does not
            // distinguish "no devices" from "query failed".
            SqlConnection myConnection = null;
            int count = 0;

            if (ok == 1)
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        using (SqlCommand command = myConnection.CreateCommand())
                        {
                            // Rows whose first scheduleLevel does not read as the given int are
                            // not counted. That includes rows where the element is missing or
                            // StateData is NULL.
                            command.CommandText = @"
                       SELECT COUNT(*)
                       FROM DeviceStates WITH (NOLOCK)
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            command.Parameters.Add("@Level", SqlDbType.Int).Value = level;
                            command.CommandTimeout = 5;

                            // COUNT(*) returns an int, so the unboxing cast matches the scalar
                            // type.
                            count = (int)command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("CountDevicesByScheduleLevel error for level " + level + ":" + e.Message);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }

            // The caught exception leaves count at its initial 0, which is what is returned.
            return count;
        }

        /// <summary>
        /// Compte le nombre d'appareils pour un type d'appareil donné dans la base de données SQL
        /// </summary>
        /// <param name="deviceType">Le type d'appareil à rechercher</param>
        /// <returns>Le nombre d'appareils trouvés avec ce type</returns>
        public int CountDevicesOfTypeSQL(int deviceType)
        {
            // Like CountDevicesByScheduleLevelSQL, this returns 0 both when no row matches and
            // when ok is not 1 or the query fails.
            SqlConnection myConnection = null;
            int count = 0;

            if (ok == 1)
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        using (SqlCommand command = myConnection.CreateCommand())
                        {
                            // The filter compares the first /ExtraDeviceState/DeviceType element
                            // as an int. Calling this with 1 counts exactly the rows that the
                            // pending-command methods exclude.
                            command.CommandText = @"
                        SELECT COUNT(*)
                        FROM DeviceStates WITH (NOLOCK)
                        WHERE StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') = @DeviceType
                        AND StateData is not null";

                            command.Parameters.Add("@DeviceType", SqlDbType.Int).Value = deviceType;
                            command.CommandTimeout = 5;

                            // ExecuteScalar returns the single COUNT value, and it is cast
                            // straight to int.
                            count = (int)command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("CountDevicesOfType error for type " + deviceType + " : " + e.Message);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }

            // This returns the count, or 0 after a logged error.
            return count;
        }

        public void DeleteDeviceStateSQL(int deviceId)
        {
            // Deletes the row for one DeviceId. A missing row is only logged, not reported as an
            // error.
            SqlConnection myConnection = null;

            if (ok != 1) return;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    using (SqlCommand command = myConnection.CreateCommand())
                    {
                        // DeviceId is the primary key of DeviceStates, so at most one row is
                        // removed.
                        command.CommandText = "DELETE FROM DeviceStates WHERE DeviceId = @DeviceId";
                        command.Parameters.Add("@DeviceId", SqlDbType.Int).Value = deviceId;

                        command.CommandTimeout = 5; // Ajouter un timeout de 5 secondes
                int rowsAffected = command.ExecuteNonQuery();

                        // Zero affected rows means no row had that DeviceId. The method only logs
                        // this and returns normally.
                        if (rowsAffected == 0)
                        {
                            AjouteDebugSQL("DeleteDeviceStateSQL: device" + deviceId + " not found");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("DeleteDeviceStateSQL error for device " + deviceId + " error=" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        public void DeleteDeviceStatesBatch(List<int> deviceIds)
        {
            // A null or empty list returns before any connection is opened.
            if (ok != 1 || deviceIds == null || deviceIds.Count == 0) return;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                myConnection.Open();

                // Créer des lots de 1000 pour éviter les limites SQL
                int batchSize = 1000;
                // IDs are deleted in slices of 1000 on a single connection. For 2500 IDs, i takes
                // the values 0, 1000 and 2000, and the slices hold 1000, 1000 and 500.
                for (int i = 0; i < deviceIds.Count; i += batchSize)
                {
                    // The last slice is shortened to what remains, for example min(1000, 2500 −
                    // 2000) = 500, so GetRange never reads past the end of the list.
                    int count = Math.Min(batchSize, deviceIds.Count - i);
                    var batch = deviceIds.GetRange(i, count);

                    // Construire la liste des IDs pour la requête
                    StringBuilder deviceIdList = new StringBuilder();
                    // The IDs of the slice are joined with commas, for example [4, 7, 9] becomes
                    // "4,7,9" for the IN list. Duplicate IDs simply appear twice and delete the
                    // same row once.
                    for (int j = 0; j < batch.Count; j++)
                    {
                        if (j > 0) deviceIdList.Append(",");
                        deviceIdList.Append(batch[j]);
                    }

                    using (SqlCommand command = myConnection.CreateCommand())
                    {
                        // Each slice is its own DELETE, with no transaction. If a later slice
                        // fails, the earlier slices stay deleted.
                        command.CommandText = "DELETE FROM DeviceStates WHERE DeviceId IN (" + deviceIdList.ToString() + ")";
                        command.CommandTimeout = 30;
                    int batchSizeDeleted = command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("DeleteDeviceStatesBatch error=" + e.Message);
                // After logging, the exception is rethrown so the caller sees the failure, unlike
                // the single-row delete.
                throw;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every row from DeviceStates with a single DELETE and logs how many rows were
        /// removed. Failures are only logged.
        /// </summary>
        public void DeleteAllDeviceStatesSQL()
        {
            SqlConnection myConnection = null;

            if (ok == 1)
            {
                try
                {
                    myConnection = new SqlConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        using (SqlCommand command = myConnection.CreateCommand())
                        {
                            // The statement has no WHERE clause, so every device state is deleted,
                            // subject to the five-second timeout set below.
                            command.CommandText = "DELETE FROM DeviceStates";
                            command.CommandTimeout = 5;

                            int rowsAffected = command.ExecuteNonQuery();
                            // The affected-row count is the number of device states that existed
                            // before the delete.
                            AjouteDebugSQL("DeleteAllDeviceStatesSQL:" + rowsAffected + " devices deleted");
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("DeleteAllDeviceStatesSQL error:" + e.Message);
                }
                finally
                {
                    if (myConnection != null)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the DeviceStates, PPCCommands and MasterDBVersions tables if they are missing,
        /// then passes the open connection to the ref overload of updateDatabaseDefinitionSQL. This
        /// method does not check ok. The only value assigned to result is "0", so callers learn of
        /// an error only through errorT.
        /// </summary>
        public String updateDatabaseDefinitionSQL(ref String errorT)
        {
            String result = "0";
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    try
                    {
                        // Vérifier si la table DeviceStates existe, sinon la créer
                        using (SqlCommand cmd = myConnection.CreateCommand())
                        {
                            // The check looks in sys.objects for a user table (type U) named
                            // dbo.DeviceStates. When the table exists, nothing runs, so the script
                            // can be repeated safely. DeviceId is the primary key that the MERGE
                            // statements above match on.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[DeviceStates]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE DeviceStates (
                        DeviceId int PRIMARY KEY,
                        LastUpdateTime datetime NOT NULL,
                        CompanyId int NOT NULL,
                        CurrentState nvarchar(max),
                        ErrorState nvarchar(max),
                        DownloadState nvarchar(max),
                        StartTime datetime,
                        StateData xml
                    );
                END";
                            cmd.ExecuteNonQuery();
                        }

                        // Vérifier si la table PPCCommands existe, sinon la créer
                        using (SqlCommand cmd = myConnection.CreateCommand())
                        {
                            // The table and its CreatedTime index are created together, inside the
                            // same BEGIN block. If the table already exists, a missing index is
                            // not added.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[PPCCommands]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE PPCCommands (
                        PPCID int PRIMARY KEY,
                        EndFlag int NOT NULL DEFAULT 0,
                        CreatedTime datetime NOT NULL,
                        StateData xml
                    );

                    CREATE INDEX IX_PPCCommands_CreatedTime 
                    ON PPCCommands(CreatedTime DESC);
                END";
                            cmd.ExecuteNonQuery();
                        }

                        // Vérifier si la table MasterDBVersions existe, sinon la créer
                        using (SqlCommand cmd = myConnection.CreateCommand())
                        {
                            // MasterDBVersions is created the same way as PPCCommands: the index
                            // on LastUpdateTime is built only when the table itself is new.
                            cmd.CommandText = @"
                IF NOT EXISTS (SELECT * FROM sys.objects 
                             WHERE object_id = OBJECT_ID(N'[dbo].[MasterDBVersions]') 
                             AND type in (N'U'))
                BEGIN
                    CREATE TABLE MasterDBVersions (
                        VersionId int PRIMARY KEY,
                        Count int NOT NULL,
                        CurrentValue int NOT NULL,
                        LastUpdateTime datetime NOT NULL
                    );

                    CREATE INDEX IX_MasterDBVersions_LastUpdate 
                    ON MasterDBVersions(LastUpdateTime DESC);
                END";
                            cmd.ExecuteNonQuery();
                        }

                    }
                    catch (Exception e)
                    {
                        // A failure creating any table skips the remaining CREATE steps but is
                        // only logged. Execution still reaches the overload call below with the
                        // open connection.
                        AjouteDebugSQL("updateDatabaseDefinitionSQL error1=" + e.Message);
                    }

                    // The connection is passed by ref and is still open. The finally block of this
                    // method closes and disposes whatever connection variable holds after the
                    // overload returns.
                    updateDatabaseDefinitionSQL(ref myConnection, ref errorT);
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateDatabaseDefinitionSQL error=" + e.Message);
                // errorT is set only when the connection cannot be made or the overload throws.
                // Errors from table creation alone leave errorT unchanged.
                errorT = "Database error: failed to update database definition";
                return result;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // This returns "0" whether or not any step failed.
            return result;
        }


        public string searchKeySQL(int id, ref string errorT)
        {
            // The method returns "0" when ok is not 1, when no company has this id, or when the
            // query throws. errorT is set only in the last case.
            String key = "0";
            SqlConnection myConnection = null;
            SqlDataReader reader = null;
            string myString;

            if (ok != 1)
            {
                return key;
            }

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The company is matched on companyID. Only the key column of the first
                    // returned row is used.
                    myString = "SELECT * FROM Companies WHERE ((Companies.companyID)=@id);";

                    SqlCommand myCommand = new SqlCommand(myString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    // CloseConnection ties the connection's lifetime to the reader, so
                    // reader.Close also closes the connection. The finally block then finds it
                    // closed and only disposes it.
                    reader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    if (reader.Read())
                    {
                        // The column is read by the name "key". A DBNull value becomes an empty
                        // string through ToString, not "0".
                        key = reader["key"].ToString();
                    }

                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("searchKeySQL error=" + e.Message);
                // The caller gets a generic message. The detailed message goes only to
                // AjouteDebugSQL.
                errorT = "Database error: key search failed";
            }
            finally
            {
                // Disposing the connection here also covers the case where the reader was never
                // closed because an exception was thrown after ExecuteReader.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return key;
        }

        public String changeCompanySQL(int id, String company, String password, ref string errorT)
        {
            SqlConnection myConnection = null;
            string myString;

            if (ok != 1)
            {
                // When ok is not 1, the method returns at once and leaves errorT untouched.
                return "not ok";
            }

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Name and password are set for the row with this companyID. No row matching
                    // is not detected, and the return value stays the same.
                    myString = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=@id);";

                    SqlCommand myCommand = new SqlCommand(myString);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = company;
                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = password;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    // The number of affected rows is not read, so a nonexistent id looks like
                    // success.
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("changeCompanySQL error=" + e.Message);
                // On failure only errorT changes. The method still reaches the success string
                // below.
                errorT = "Database error: failed to change company";
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The same string is returned after success, after a caught error and after an update
            // that matched no row. Only errorT shows whether the update failed.
            return "OK changeCompany";
        }
    }
}
