/*
 * Reads, updates, inserts and deletes rows of the ressourcesTVT SQL Server table, mapping each row
 * to a ressource object. Most operations come in pairs: one overload opens its own SqlConnection
 * and passes it to a second overload that runs the command on a connection the caller already
 * opened. Failures are mostly caught, logged at error level and kept in a shared error field, so
 * callers get an empty list, false or nothing instead of an exception. The connection-taking
 * UpdateAsync and InsertAsync let failures through, which the batch save methods for a Room (owner
 * type 1) and a Batiment (owner type 2) rely on.
 */
using System;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Resources.Interfaces;
using QuaviZo.sources;
using Microsoft.Extensions.Logging;

namespace NorraRia.Datas.Databases.Resources.Implementations;

public class RessourceRepository : IRessourceRepository
{
    private readonly string _connectionString;
    /// <summary>
    /// Set to the same value as _connectionString in the constructor, so reads and writes reach the
    /// same database; only the self-connecting GetRessourcesAsync uses it.
    /// </summary>
    private readonly string _connectionStringRead;
    private readonly ILogger<RessourceRepository> _logger;
    /// <summary>
    /// Holds the message of the most recent caught exception from any method on this instance; it
    /// is overwritten on each failure and not cleared after a success.
    /// </summary>
    private string error = "";

    public RessourceRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<RessourceRepository> logger)
    {
        // Only a null connection string is rejected here; a null configuration object fails with
        // NullReferenceException before the check runs.
        _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
        _connectionStringRead = _connectionString;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Every message goes out at error level, including the SQL text that UpdateAsync logs on each
    /// successful call.
    /// </summary>
    private void AjouteDebugSQL(string message)
    {   
        _logger.LogError(message);
    }

    /// <summary>
    /// The inner overload catches its own query errors, so this catch mainly sees OpenAsync
    /// failures; either way the caller gets an empty list and cannot tell a failure from an owner
    /// with no resources.
    /// </summary>
    public async Task<List<ressource>> GetRessourcesAsync(int ownerId, int ownerType, int mode)
    {
        var mil = new List<ressource>();
        using (var myConnection = new SqlConnection(_connectionStringRead))
        {
            try
            {
                await myConnection.OpenAsync();
                mil = await GetRessourcesAsync(myConnection,ownerId, ownerType, mode);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
            }
        }
        return mil;
    }

    public async Task<List<ressource>> GetRessourcesAsync(SqlConnection myConnection, int ownerId, int ownerType, int mode)
    {
        var mil = new List<ressource>();
        try
        {
            // Mode 0 filters by owner; any other mode treats ownerId as the row key compteur and
            // ignores ownerType. Example: (42, 1, 0) returns the resources saved for room 42 by
            // UpdateAllForRoomAsync, while (42, 1, 5) returns the row whose compteur is 42.
            var s = mode == 0
                ? "SELECT * FROM ressourcesTVT WHERE (ressourcesTVT.ownerId=" + ownerId + ") AND (ressourcesTVT.ownerType=" + ownerType + ");"
                : "SELECT * FROM ressourcesTVT WHERE ((ressourcesTVT.compteur)=" + ownerId + ");";
            using var myCommand = new SqlCommand(s, myConnection);
            using var myReader = await myCommand.ExecuteReaderAsync();
            // Columns are read by position from SELECT *, so the mapping depends on the table's
            // column order; a NULL column leaves that property at the value new ressource() gives
            // it.
            while (await myReader.ReadAsync())
            {
                var smil = new ressource();
                if (!myReader.IsDBNull(0))
                {
                    smil.id = myReader.GetInt32(0);
                }

                if (!myReader.IsDBNull(1))
                {
                    smil.ownerId = myReader.GetInt32(1);
                }

                if (!myReader.IsDBNull(2))
                {
                    smil.ownerType = myReader.GetInt32(2);
                }

                if (!myReader.IsDBNull(3))
                {
                    smil.Type = myReader.GetInt32(3);
                }

                if (!myReader.IsDBNull(4))
                {
                    smil.Name = myReader.GetString(4);
                }

                if (!myReader.IsDBNull(5))
                {
                    smil.Param1 = myReader.GetString(5);
                }

                if (!myReader.IsDBNull(6))
                {
                    smil.Param2 = myReader.GetString(6);
                }

                if (!myReader.IsDBNull(7))
                {
                    smil.Param3 = myReader.GetString(7);
                }

                if (!myReader.IsDBNull(8))
                {
                    smil.Param4 = myReader.GetString(8);
                }

                if (!myReader.IsDBNull(9))
                {
                    smil.Param5 = myReader.GetString(9);
                }

                if (!myReader.IsDBNull(10))
                {
                    smil.Flags = myReader.GetInt32(10);
                }

                // If a read fails partway, the catch below returns the rows already added rather
                // than an empty list.
                mil.Add(smil);
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("getressourcesSQL: error=" + error);
        }
        return mil;
    }

    /// <summary>
    /// The inner overload rethrows, and this catch logs and swallows the error, so callers of this
    /// overload never see a failed open or update.
    /// </summary>
    public async Task UpdateAsync(ressource user)
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            try
            {
                await myConnection.OpenAsync();
                await UpdateAsync(myConnection,user);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
        }
    }

    public async Task UpdateAsync(SqlConnection myConnection, ressource user)
    {
        try
        {
            // Name and Param1 to Param5 are bound as NVarChar parameters of length 255 and 4000;
            // the integer fields are written as quoted literals that SQL Server converts, and
            // user.id selects the row through compteur.
            var strSql = "UPDATE ressourcesTVT SET ressourcesTVT.[Name]=@Name";
            strSql += ",ressourcesTVT.[ownerId]='" + user.ownerId + "'";
            strSql += ",ressourcesTVT.[ownerType]='" + user.ownerType + "'";
            strSql += ",ressourcesTVT.[Flags]='" + user.Flags + "'";
            strSql += ",ressourcesTVT.[Type]='" + user.Type + "'";
            strSql += ",ressourcesTVT.[Param1]=@Param1";
            strSql += ",ressourcesTVT.[Param2]=@Param2";
            strSql += ",ressourcesTVT.[Param3]=@Param3";
            strSql += ",ressourcesTVT.[Param4]=@Param4";
            strSql += ",ressourcesTVT.[Param5]=@Param5";
            strSql += " WHERE ((ressourcesTVT.compteur)=" + user.id + ");";
            AjouteDebugSQL("ressourcesUpdateSQL:" + strSql);
            using var myCommand = new SqlCommand(strSql, myConnection);
            // A null string property is sent as DBNull, so it clears the column to NULL instead of
            // keeping the old value.
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.Name ?? DBNull.Value;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param3 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param4 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param5 ?? DBNull.Value;
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("ressourcesUpdateSQL error:" + error);
            // Rethrowing lets the batch save methods leave modifs set on a failed resource.
            throw;
        }
    }

    public async Task InsertAsync(ressource user)
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            try
            {
                await myConnection.OpenAsync();
                // The check runs after the connection is opened; only an empty Name is skipped,
                // while a null Name is inserted as NULL. The new key that the inner overload
                // returns is discarded, so user.id is not updated here.
                if (user.Name == "")
                {
                    return;
                }
                await InsertAsync(myConnection, user);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("ressourcesInsertSQL: error:" + error);
            }
        }
    }

    /// <summary>
    /// Unlike the other methods this overload does not catch: an insert failure propagates to the
    /// caller, which is what lets UpdateAllForRoomAsync and UpdateAllForBatimentAsync stop at the
    /// first failing insert (as they stop at the first failing update).
    /// </summary>
    public async Task<int> InsertAsync(SqlConnection myConnection, ressource user)
    {
        var strSqlInsert = "INSERT INTO ressourcesTVT([ownerId],[ownerType],[Flags],[Type],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
        strSqlInsert = strSqlInsert + "'" + user.ownerId + "',";
        strSqlInsert = strSqlInsert + "'" + user.ownerType + "',";
        strSqlInsert = strSqlInsert + "'" + user.Flags + "',";
        strSqlInsert = strSqlInsert + "'" + user.Type + "',";
        strSqlInsert += "@Name,";
        strSqlInsert += "@Param1,";
        strSqlInsert += "@Param2,";
        strSqlInsert += "@Param3,";
        strSqlInsert += "@Param4,";
        strSqlInsert += "@Param5);";
        var myCommand = new SqlCommand(strSqlInsert, myConnection);
        try
        {
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = (object)user.Name ?? DBNull.Value;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param1 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param2 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param3 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param4 ?? DBNull.Value;
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = (object)user.Param5 ?? DBNull.Value;
            // The same command is reused to read @@Identity on the same connection, which gives
            // the key generated by the insert; UpdateAll methods store this value as the resource
            // id.
            await myCommand.ExecuteNonQueryAsync(); myCommand.CommandText = "Select @@Identity"; return Convert.ToInt32(await myCommand.ExecuteScalarAsync());
        }
        finally
        {
            // With no using block, this finally disposes the command whether the insert succeeds
            // or throws.
            myCommand?.Dispose();
        }
    }


    /// <summary>
    /// Resources are handled in list order. An id of 0 marks a new resource: it gets the room's id
    /// and owner type 1, is inserted, and receives the generated key, so the next save updates it.
    /// Example: [id 0, id 7 with modifs, id 9 without] gives one insert, one update of 7, leaves 9
    /// alone and returns true. A null or empty list returns false without touching the database.
    /// </summary>
    public async Task<bool> UpdateAllForRoomAsync(SqlConnection myConnection, Room site)
    {
        var isNew = false;
        try
        {
            if (site.ressources is { Count: > 0 })
            {
                for (var i = 0; i < site.ressources.Count; i++)
                {
                    var mil = site.ressources[i];
                    if (mil.id == 0)
                    {
                        mil.ownerId = site.id;
                        mil.ownerType = 1;
                        mil.id = await InsertAsync(myConnection,mil);
                        isNew = true;
                    }
                    else
                    {
                        // Only resources flagged as changed are written; UpdateAsync rethrows a
                        // failure, so the flag is cleared only once the update succeeded and a
                        // failed update is retried on the next save.
                        if (mil.modifs)
                        {
                            await UpdateAsync(myConnection, mil);
                            mil.modifs = false;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
        }
        // True when at least one resource was inserted, including when a later insert or update
        // failed and the loop was left early.
        return isNew;
    }

    /// <summary>
    /// Works like UpdateAllForRoomAsync but sets owner type 2 and the building's id. Its failures
    /// are logged under the same message text as the room version.
    /// </summary>
    public async Task<bool> UpdateAllForBatimentAsync(SqlConnection myConnection, Batiment site)
    {
        var isNew = false;
        try
        {
            if (site.ressources is { Count: > 0 })
            {
                for (var i = 0; i < site.ressources.Count; i++)
                {
                    var mil = site.ressources[i];
                    if (mil.id == 0)
                    {
                        mil.ownerId = site.id;
                        mil.ownerType = 2;
                        mil.id = await InsertAsync(myConnection,mil);
                        isNew = true;
                    }
                    else
                    {
                        if (mil.modifs)
                        {
                            await UpdateAsync(myConnection, mil);
                            mil.modifs = false;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
        }
        // Stays true once any insert succeeded, even if the loop was left on a later failure.
        return isNew;
    }

    /// <summary>
    /// The inner overload already catches delete errors, so this catch only handles a failed
    /// OpenAsync; nothing reaches the caller either way.
    /// </summary>
    public async Task DeleteAsync(int id)
    {
        using (var myConnection = new SqlConnection(_connectionString))
        {
            try
            {
                await myConnection.OpenAsync();
                await DeleteAsync(myConnection,id);
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
        }
    }

    public async Task DeleteAsync(SqlConnection myConnection, int id)
    {
        try
        {
            // A compteur that matches no row deletes nothing and raises no error.
            var strSql = "DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.compteur)=" + id + "));";
            using var myCommand = new SqlCommand(strSql, myConnection);
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("ressourcesDeleteSQL: duration of SQL: " + e.Message);
        }
    }

    /// <summary>
    /// Removes every resource of one owner, for example ownerId 42 with ownerType 2 clears building
    /// 42. No self-connecting overload exists, so the caller supplies an open connection; errors
    /// are logged and swallowed, so the caller carries on.
    /// </summary>
    public async Task DeleteAllAsync(SqlConnection myConnection, int ownerId, int ownerType)
    {
        try
        {
            var strSql = "DELETE FROM ressourcesTVT WHERE (((ressourcesTVT.ownerId)=" + ownerId + ") AND ((ressourcesTVT.ownerType)=" + ownerType + "));";
            using var myCommand = new SqlCommand(strSql, myConnection);
            await myCommand.ExecuteNonQueryAsync();
        }
        catch (Exception e)
        {
            error = e.Message;
            AjouteDebugSQL("ressourcesDeleteAllSQL error:" + e.Message);
        }
    }
}
