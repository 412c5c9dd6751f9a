using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    public partial class TVToolsEveryWhereDatabase
    {
        public List<PlayerPCState> GetAllDeviceStatesSQL()
        {
            SqlConnection connection = null;
            if (ok != 1) return null;

            var list = new List<PlayerPCState>();
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
               SELECT 
                   d.DeviceId as id,
                   CASE 
                       WHEN d.StartTime IS NULL THEN 0
                       ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                   END as delay,
                   ISNULL(d.CurrentState, '') as state,
                   ISNULL(d.ErrorState, '') as stateE,
                   ISNULL(d.DownloadState, '') as stateD,
                   '' as mess
               FROM DeviceStates d";

                        cmd.CommandTimeout = 5;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int delay = reader.GetInt32(1);
                                if (delay < 0) delay = 0;

                                list.Add(new PlayerPCState
                                {
                                    id = reader.GetInt32(0),
                                    delay = delay,
                                    state = reader.GetString(2),
                                    stateE = reader.GetString(3),
                                    stateD = reader.GetString(4),
                                    mess = reader.GetString(5)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("GetAllDeviceStates error=" + e.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return list;
        }

        public Dictionary<int, PlayerPCState> GetAllDeviceStatesDicSQL()
        {
            SqlConnection connection = null;
            if (ok != 1) return null;

            var dict = new Dictionary<int, PlayerPCState>();
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
               SELECT 
                   d.DeviceId as id,
                   CASE 
                       WHEN d.StartTime IS NULL THEN 0
                       ELSE DATEDIFF(SECOND, d.StartTime, GETUTCDATE())
                   END as delay,
                   ISNULL(d.CurrentState, '') as state,
                   ISNULL(d.ErrorState, '') as stateE,
                   ISNULL(d.DownloadState, '') as stateD,
                   '' as mess
               FROM DeviceStates d";

                        cmd.CommandTimeout = 5;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int delay = reader.GetInt32(1);
                                if (delay < 0) delay = 0;

                                PlayerPCState playerPCState = default(PlayerPCState);
                                playerPCState.id = reader.GetInt32(0);
                                playerPCState.delay = delay;
                                playerPCState.state = reader.GetString(2);
                                playerPCState.stateE = reader.GetString(3);
                                playerPCState.stateD = reader.GetString(4);
                                playerPCState.mess = reader.GetString(5);
                                dict[playerPCState.id] = playerPCState;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("GetAllDeviceStates error=" + e.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return dict;
        }

#if EVW_OTHER_COPY // 013's and 009's everyWhereDatabase files hold the built copies; only GetAllDeviceStatesSQL and GetAllDeviceStatesDicSQL are built from this file
        public void UpdateDeviceStateSQL(DeviceState state, int mode)
        {
            SqlConnection connection = null;
            if (ok != 1) return;

            var now = DateTime.UtcNow;

            // Vérification et correction des dates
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

            state.UpdateExtraState();

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    var x = state.StateData;
                    if (mode == 0)
                        state.StartTime = DateTime.UtcNow;

                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
                MERGE DeviceStates WITH (HOLDLOCK) AS target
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

                        cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = state.DeviceId;
                        cmd.Parameters.Add("@LastUpdateTime", SqlDbType.DateTime).Value = state.LastUpdateTime;
                        cmd.Parameters.Add("@CurrentState", SqlDbType.NVarChar, 4000).Value = (object)state.CurrentState ?? DBNull.Value;
                        cmd.Parameters.Add("@ErrorState", SqlDbType.NVarChar, 4000).Value = (object)state.ErrorState ?? DBNull.Value;
                        cmd.Parameters.Add("@DownloadState", SqlDbType.NVarChar, 4000).Value = (object)state.DownloadState ?? DBNull.Value;
                        cmd.Parameters.Add("@CompanyId", SqlDbType.Int).Value = state.CompanyId;
                        cmd.Parameters.Add("@StartTime", SqlDbType.DateTime).Value = state.StartTime;
                        cmd.Parameters.AddWithValue("@StateData", (object)x ?? DBNull.Value);
                        cmd.CommandTimeout = 5;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("UpdateDeviceStateSQL error=" + e.Message);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
        }

        public void UpdateAllDevicesNotificationStatusSQL(int status)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData is not null";

                            cmd.Parameters.Add("@Status", SqlDbType.Int).Value = status;
                            cmd.CommandTimeout = 5;

                            int rows = cmd.ExecuteNonQuery();
                            AjouteDebugSQL($"UpdateAllDevicesNotificationStatus: {rows} devices updated to status {status}");
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("UpdateAllDevicesNotificationStatus error:" + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }
        }

        public void UpdateNotificationStatusForLevelSQL(int level)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            // Met à jour uniquement les PPCs selon le niveau
                            cmd.CommandText = @"
                       UPDATE DeviceStates
                       SET StateData.modify('
                           replace value of (/ExtraDeviceState/NotificationStatus/text())[1]
                           with sql:variable(""@Status"")
                       ')
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            cmd.Parameters.Add("@Status", SqlDbType.Int).Value = 1;
                            cmd.Parameters.Add("@Level", SqlDbType.Int).Value = level;
                            cmd.CommandTimeout = 5;

                            int rows = cmd.ExecuteNonQuery();
                            AjouteDebugSQL($"UpdateNotificationStatusForLevel: {rows} devices updated for level {level}");
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL($"UpdateNotificationStatusForLevel error for level {level}:" + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }
        }

        public void UpdatePendingCommandForRoomSQL(int roomId, string command)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();

                        var devices = new List<DeviceState>();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"
                    SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                    WHERE StateData IS NOT NULL
                    AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1
                    AND StateData.value('(/ExtraDeviceState/RoomId)[1]', 'int') = @RoomId";

                            cmd.Parameters.Add("@RoomId", SqlDbType.Int).Value = roomId;

                            using (var reader = cmd.ExecuteReader())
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

                                    // On peut vérifier ici si la commande doit être envoyée
                                    if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                    {
                                        devices.Add(state);
                                    }
                                }
                            }
                        }

                        // Mise à jour de chaque appareil
                        foreach (var device in devices)
                        {
                            device.Extra.PendingCommand = command;
                            device.Extra.CommandTime = DateTime.UtcNow;
                            device.UpdateExtraState();

                            using (var cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = @"
                        UPDATE DeviceStates 
                        SET StateData = @StateData 
                        WHERE DeviceId = @DeviceId";

                                cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = device.DeviceId;
                                cmd.Parameters.AddWithValue("@StateData", (object)device.StateData ?? DBNull.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("UpdatePendingCommandForRoomSQL error:" + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }
        }

        public void UpdatePendingCommandForAllDevicesSQL(string command)
        {
            if (ok != 1) return;

            try
            {
                using (var connection = new SqlConnection(myConnectionString))
                {
                    connection.Open();

                    var devices = new List<DeviceState>();

                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = @"
                   SELECT DeviceId,
                   LastUpdateTime,
                   CompanyId,
                   CurrentState,
                   ErrorState,
                   DownloadState,
                   StartTime,
                   StateData FROM DeviceStates 
                   WHERE StateData IS NOT NULL
                   AND StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') != 1";

                        using (var reader = cmd.ExecuteReader())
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

                                if (string.IsNullOrEmpty(state.Extra.PendingCommand))
                                {
                                    devices.Add(state);
                                }
                            }
                        }
                    }

                    foreach (var device in devices)
                    {
                        device.Extra.PendingCommand = command;
                        device.Extra.CommandTime = DateTime.UtcNow;
                        device.UpdateExtraState();

                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"
                       UPDATE DeviceStates 
                       SET StateData = @StateData 
                       WHERE DeviceId = @DeviceId";

                            cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = device.DeviceId;
                            cmd.Parameters.AddWithValue("@StateData", (object)device.StateData ?? DBNull.Value);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    AjouteDebugSQL($"UpdatePendingCommandForAllDevices: {devices.Count} devices updated with command {command}");
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("UpdatePendingCommandForAllDevices error:" + e.Message);
            }
        }

        public int CountDevicesByScheduleLevelSQL(int level)
        {
            SqlConnection connection = null;
            int count = 0;

            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"
                       SELECT COUNT(*)
                       FROM DeviceStates
                       WHERE StateData.value('(/ExtraDeviceState/scheduleLevel)[1]', 'int') = @Level
                       AND StateData is not null";

                            cmd.Parameters.Add("@Level", SqlDbType.Int).Value = level;
                            cmd.CommandTimeout = 5;

                            count = (int)cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL($"CountDevicesByScheduleLevel error for level {level}:" + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }

            return count;
        }

        public int CountDevicesOfTypeSQL(int deviceType)
        {
            SqlConnection connection = null;
            int count = 0;

            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = @"
                        SELECT COUNT(*)
                        FROM DeviceStates
                        WHERE StateData.value('(/ExtraDeviceState/DeviceType)[1]', 'int') = @DeviceType
                        AND StateData is not null";

                            cmd.Parameters.Add("@DeviceType", SqlDbType.Int).Value = deviceType;
                            cmd.CommandTimeout = 5;

                            count = (int)cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL($"CountDevicesOfType error for type {deviceType} : " + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }

            return count;
        }

        public void DeleteDeviceStateSQL(int deviceId)
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM DeviceStates WHERE DeviceId = @DeviceId";
                            cmd.Parameters.Add("@DeviceId", SqlDbType.Int).Value = deviceId;
                            cmd.CommandTimeout = 5;

                            int rows = cmd.ExecuteNonQuery();
                            if (rows == 0)
                            {
                                AjouteDebugSQL($"DeleteDeviceStateSQL: device{deviceId} not found");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL($"DeleteDeviceStateSQL error for device {deviceId} error=" + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }
        }

        public void DeleteAllDeviceStatesSQL()
        {
            SqlConnection connection = null;
            if (ok == 1)
            {
                try
                {
                    connection = new SqlConnection(myConnectionString);
                    if (connection != null)
                    {
                        connection.Open();
                        using (var cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = "DELETE FROM DeviceStates";
                            cmd.CommandTimeout = 5;

                            int rows = cmd.ExecuteNonQuery();
                            AjouteDebugSQL($"DeleteAllDeviceStatesSQL:{rows} devices deleted");
                        }
                    }
                }
                catch (Exception e)
                {
                    AjouteDebugSQL("DeleteAllDeviceStatesSQL error:" + e.Message);
                }
                finally
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                        connection.Dispose();
                    }
                }
            }
        }

        public string updateDatabaseDefinitionSQL(ref string errorT)
        {
            string @out = "0";
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // Crée table DeviceStates si elle n'existe pas
                    try
                    {
                        using (var cmd = connection.CreateCommand())
                        {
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

                        // Crée table PPCCommands si elle n'existe pas
                        using (var cmd = connection.CreateCommand())
                        {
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

                        // Crée table MasterDBVersions si elle n'existe pas
                        using (var cmd = connection.CreateCommand())
                        {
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
                        AjouteDebugSQL("updateDatabaseDefinitionSQL error1=" + e.Message);
                    }

                    // Appel de la méthode pour mettre à jour la définition de base de données pour EveryWhere/Booking
                    updateDatabaseDefinitionSQL(ref connection, ref errorT);
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateDatabaseDefinitionSQL error=" + e.Message);
                errorT = "Database error: failed to update database definition";
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return @out;
        }

        public string searchKeySQL(int id, ref string errorT)
        {
            string key = "0";
            SqlConnection connection = null;

            if (ok != 1) return key;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    var SQL = "SELECT * FROM Companies WHERE ((Companies.companyID)=@id);";
                    SqlCommand cmd = new SqlCommand(SQL);
                    cmd.Connection = connection;

                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;

                    SqlDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        key = myReader["key"].ToString();
                    }

                    myReader.Close();
                    myReader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("searchKeySQL error=" + e.Message);
                errorT = "Database error: key search failed";
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return key;
        }

        public string changeCompanySQL(int id, string company, string password, ref string errorT)
        {
            SqlConnection connection = null;
            if (ok != 1) return "not ok";

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    var SQL = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password WHERE ((Companies.companyID)=@id);";

                    SqlCommand cmd = new SqlCommand(SQL);
                    cmd.Connection = connection;
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = company;
                    cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = password;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("changeCompanySQL error=" + e.Message);
                errorT = "Database error: failed to change company";
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return "OK changeCompany";
        }

        public bool forceCompanySQL(string company, string password, string key, ref string error)
        {
            SqlConnection connection = null;
            bool ret = false;
            error = "";
            if (ok != 1) return false;

            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string SQL = "UPDATE Companies SET Companies.[Name]=@Name, Companies.[password]=@password, Companies.[key]=@key;";

                    SqlCommand cmd = new SqlCommand(SQL);

                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 255).Value = (company != null ? company : "");
                    cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = (password != null ? password : "");
                    cmd.Parameters.Add("@key", SqlDbType.NVarChar, 4000).Value = (key != null ? key : "");
                    cmd.Connection = connection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                    ret = true;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return ret;
        }

        public string changeKeySQL(int id, string name, ref string errorT)
        {
            SqlConnection connection = null;
            if (ok != 1) return "not ok";
            try
            {
                connection = new SqlConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string SQL;
                    if (id == 0)
                    {
                        SQL = "UPDATE Companies SET Companies.[key]=@key;";
                    }
                    else
                    {
                        SQL = "UPDATE Companies SET Companies.[key]=@key";
                        SQL += " WHERE ((Companies.companyID)=@id);";
                    }

                    SqlCommand cmd = new SqlCommand(SQL);
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    if ((name == null) || (name == ""))
                    {
                        cmd.Parameters.Add("@key", SqlDbType.NVarChar, 4000).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@key", SqlDbType.NVarChar, 4000).Value = name;
                    }
                    cmd.Connection = connection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateKeySQL error=" + e.Message);
                errorT = "Database error: failed to update key";
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                        connection.Close();
                    connection.Dispose();
                }
            }
            return "OK changeCompany";
        }
#endif
    }
}
