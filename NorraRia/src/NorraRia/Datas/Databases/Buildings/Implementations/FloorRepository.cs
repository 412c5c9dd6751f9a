/*
 * Reads, updates, inserts and deletes rows of the Floors table in SQL Server, mapping each row to
 * a Floor object by column position. Methods that take only ids or a Floor open and dispose their
 * own connection per call. Overloads that take a SqlConnection use it as given and leave opening
 * and disposal to the caller, so a caller can run several of them on one connection. Exceptions
 * are caught, their message is stored in the shared error field and logged through AjouteDebugSQL;
 * only the UpdateAsync overload with a connection rethrows. Ids and other integers are
 * concatenated into the SQL text, while strings and timestamps go through typed parameters.
 */
#nullable disable
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using QuaviZo.sources;
using NorraRia.Datas.Configuration.Interfaces;
using NorraRia.Datas.Databases.Buildings.Interfaces;

namespace NorraRia.Datas.Databases.Buildings.Implementations
{
    public class FloorRepository : IFloorRepository
    {
        private readonly string _connectionString;
        /// <summary>
        /// Used only by GetFloorsAsync; every write method uses _connectionString instead.
        /// </summary>
        private readonly string _connectionStringRead;
        private readonly ILogger<FloorRepository> _logger;
        /// <summary>
        /// Overwritten with the message of the most recent exception caught by any method. A
        /// successful call does not reset it, so it can still hold the message from an earlier
        /// failure.
        /// </summary>
        private string error = "";

        public FloorRepository(ITVToolsConfiguration tvToolsConfiguration, ILogger<FloorRepository> logger)
        {
            // The configuration object is dereferenced before the null check, so a null
            // configuration fails with NullReferenceException, while a null ConnectionString fails
            // with ArgumentNullException.
            _connectionString = tvToolsConfiguration.ConnectionString ?? throw new ArgumentNullException(nameof(tvToolsConfiguration.ConnectionString));
            _connectionStringRead = _connectionString; // Par défaut, on utilise la même chaîne
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Every log line from this class goes through here at Error level, including the SQL text
        /// logged before updates run.
        /// </summary>
        private void AjouteDebugSQL(string message)
        {
            _logger.LogError(message); // LogError comme dans l'ancien code
        }

        // getFloorsSQL en async - lecture avec connexion dédiée
        public async Task<List<Floor>> GetFloorsAsync(int site, int mode)
        {
            // The list is returned even after an exception, so the caller gets the rows read
            // before the failure, possibly none, and cannot tell an error from an empty result.
            var liste = new List<Floor>();
            // The SqlConnection is built outside the try, so a malformed connection string throws
            // from here straight to the caller instead of being logged.
            using (var myConnection = new SqlConnection(_connectionStringRead))
            {
                try
                {
                    await myConnection.OpenAsync();
                    string strSQL;
                    // Mode 0 returns every row whose idBat equals site, sorted by name. Any other
                    // mode treats site as a compteur value. For example, (7, 0) lists the rows
                    // with idBat 7, while (7, 1) fetches the row whose compteur is 7.
                    if (mode == 0)
                    {
                        strSQL = "SELECT * FROM Floors WHERE ((Floors.idBat)=" + site.ToString() + ") ORDER BY Floors.name;";
                    }
                    else
                    {
                        strSQL = "SELECT * FROM Floors WHERE ((Floors.compteur)=" + site.ToString() + ");";
                    }
                    using (var myCommand = new SqlCommand(strSQL, myConnection))
                    using (var myReader = await myCommand.ExecuteReaderAsync())
                    {
                        while (await myReader.ReadAsync())
                        {
                            Floor f = new Floor();
                            // Columns are read by ordinal, so this mapping depends on SELECT *
                            // returning the table's columns in exactly this order, with the key
                            // matched by compteur elsewhere first. A reordered or retyped column
                            // makes a Get call throw InvalidCastException, which the catch turns
                            // into a truncated list. A NULL column leaves the property at its
                            // default.
                            if (!myReader.IsDBNull(0)) f.id = myReader.GetInt32(0);
                            if (!myReader.IsDBNull(1)) f.idBat = myReader.GetInt32(1);
                            if (!myReader.IsDBNull(2)) f.name = myReader.GetString(2);
                            if (!myReader.IsDBNull(3)) f.description = myReader.GetString(3);
                            if (!myReader.IsDBNull(4)) f.order = myReader.GetInt32(4);
                            if (!myReader.IsDBNull(5)) f.planID = myReader.GetInt32(5);
                            if (!myReader.IsDBNull(6)) f.planName = myReader.GetString(6);
                            if (!myReader.IsDBNull(7)) f.Param1 = myReader.GetString(7);
                            if (!myReader.IsDBNull(8)) f.Param2 = myReader.GetString(8);
                            if (!myReader.IsDBNull(9)) f.Param3 = myReader.GetString(9);
                            if (!myReader.IsDBNull(10)) f.Param4 = myReader.GetString(10);
                            if (!myReader.IsDBNull(11)) f.Param5 = myReader.GetString(11);
                            if (!myReader.IsDBNull(12)) f.planName2 = myReader.GetString(12);
                            if (!myReader.IsDBNull(13)) f.planID2 = myReader.GetInt32(13);
                            if (!myReader.IsDBNull(14)) f.planMask = myReader.GetString(14);
                            if (!myReader.IsDBNull(15)) f.planID3 = myReader.GetInt32(15);
                            if (!myReader.IsDBNull(16)) f.lastModified = myReader.GetDateTime(16);
                            liste.Add(f);
                        }
                    }
                }
                catch (Exception E)
                {
                    error = E.Message;
                    AjouteDebugSQL("getFloorsSQL: error=" + error);
                }
                return liste;
            }
        }

        // updateLastModifFloorSQL en async - update avec connexion dédiée
        public async Task UpdateLastModifiedAsync(int id, int idUser)
        {
            using (SqlConnection myConnection = new SqlConnection(_connectionString))
            {
                try
                {
                    await myConnection.OpenAsync();
                    // id is matched against compteur. Only lastModified changes, and it is set
                    // from DateTime.Now, the local clock of the machine running this code, not
                    // UTC.
                    string strSQL = "UPDATE Floors SET lastModified=@lastModified WHERE ((Floors.[compteur])=" + id.ToString() + ");";
                    using (SqlCommand myCommand = new SqlCommand(strSQL, myConnection))
                    {
                        myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        // The statement is logged before it runs, so the log shows it even when
                        // execution then fails.
                        AjouteDebugSQL("updateLastModifFloorSQL:" + strSQL);
                        await myCommand.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception E)
                {
                    error = E.Message;
                    AjouteDebugSQL("updateLastModifFloorSQL error:" + error);
                }
            }
        }

        // FloorUpdateSQL(Floor user) en async - update avec connexion dédiée
        public async Task UpdateAsync(Floor user)
        {
            // A connection is opened per call and disposed after the overload runs. That overload
            // logs its own errors and rethrows them, so this catch sees them too.
            using (SqlConnection myConnection = new SqlConnection(_connectionString))
            {
                try
                {
                    await myConnection.OpenAsync();
                    await UpdateAsync(myConnection, user);
                }
                catch (Exception E)
                {
                    error = E.Message;
                    AjouteDebugSQL("FloorUpdateSQL: error:" + error);
                }
            }
        }

        // Surcharge en async - update avec connexion fournie
        public async Task UpdateAsync(SqlConnection myConnection, Floor user)
        {
            // Ajout du floor
            try
            {
                // Rewrites every editable column of the row whose compteur is user.id. idBat is
                // not in the SET list, so this update never changes which idBat a floor belongs
                // to.
                string strSQL = "UPDATE Floors SET Floors.[name]=@name";
                strSQL += ",Floors.[description]=@Description";
                // Integers are embedded as quoted literals, for example order 3 becomes '3', which
                // SQL Server converts implicitly to the column's type.
                strSQL += ",Floors.[order]='" + user.order.ToString() + "'";
                strSQL += ",Floors.[planID]='" + user.planID.ToString() + "'";
                strSQL += ",Floors.[planID2]='" + user.planID2.ToString() + "'";
                strSQL += ",Floors.[planID3]='" + user.planID3.ToString() + "'";
                strSQL += ",Floors.[planName]=@planName";
                strSQL += ",Floors.[lastModified]=@lastModified";
                strSQL += ",Floors.[Param1]=@Param1";
                strSQL += ",Floors.[Param2]=@Param2";
                strSQL += ",Floors.[Param3]=@Param3";
                strSQL += ",Floors.[Param4]=@Param4";
                strSQL += ",Floors.[Param5]=@Param5";
                strSQL += ",Floors.[planName2]=@planName2";
                strSQL += ",Floors.[planMask]=@planMask";
                // If no row has this compteur, zero rows are affected and no error is raised; the
                // affected-row count from ExecuteNonQueryAsync is discarded.
                strSQL += " WHERE ((Floors.compteur)=" + user.id.ToString() + ");";
                AjouteDebugSQL("FloorsUpdateSQL:" + strSQL);
                using (SqlCommand myCommand = new SqlCommand(strSQL, myConnection))
                {
                    // The string properties must be non-null. A null Value leaves the parameter
                    // unsupplied, SQL Server rejects the statement, and the failure is logged and
                    // passed on. The declared sizes, 255, 512 and 4000, are the lengths sent for
                    // each value.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                    // lastModified is always stamped with the current local time; any value
                    // already in user.lastModified is ignored.
                    myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                    myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;

                    await myCommand.ExecuteNonQueryAsync();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                AjouteDebugSQL("FloorsUpdateSQL error:" + error);
                // This is the only method here that propagates its exceptions, so a caller passing
                // its own connection learns that the update failed.
                throw;
            }
        }

        // FloorInsertSQL(Floor user) en async - insert avec connexion dédiée
        public async Task InsertAsync(Floor user)
        {
            using (SqlConnection myConnection = new SqlConnection(_connectionString))
            {
                try
                {
                    // The connection is opened before the name check, so a floor with an empty
                    // name still opens a connection and then returns without inserting.
                    await myConnection.OpenAsync();
                    // Ajout du floor
                    if (user.name == "")
                        return;
                    // The check catches only the empty string. A null name passes it and then
                    // fails, because a parameter whose Value is null is not sent. Unlike AddAsync,
                    // this method does not read back the new identity, so user.id is left
                    // unchanged.
                    string strSQL = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The VALUES list must stay in the same order as the column list above. idBat
                    // is embedded as a quoted literal, while compteur is omitted and left to the
                    // database to assign.
                    strSQL += "'" + user.idBat.ToString() + "',";
                    strSQL += "@name,";
                    strSQL += "@description,";
                    strSQL += "'" + user.order.ToString() + "',";
                    strSQL += "'" + user.planID.ToString() + "',";
                    strSQL += "'" + user.planID2.ToString() + "',";
                    strSQL += "'" + user.planID3.ToString() + "',";
                    strSQL += "@planName,";
                    strSQL += "@planName2,";
                    strSQL += "@planMask,";
                    strSQL += "@lastModified,";
                    strSQL += "@Param1,";
                    strSQL += "@Param2,";
                    strSQL += "@Param3,";
                    strSQL += "@Param4,";
                    strSQL += "@Param5);";
                    using (SqlCommand myCommand = new SqlCommand(strSQL, myConnection))
                    {
                        // Parameters bind by name, so the order of these Add calls does not need
                        // to match the VALUES list; AddAsync adds the same parameters in a
                        // different order to the same effect.
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                        myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                        myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                        myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                        myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;
                        await myCommand.ExecuteNonQueryAsync();
                    }
                }
                catch (Exception E)
                {
                    error = E.Message;
                    AjouteDebugSQL("FloorUpdateSQL: error:" + error);
                }
            }
        }

        // FloorDeleteSQL(int id) en async - delete avec connexion dédiée
        public async Task DeleteAsync(int id)
        {
            using (SqlConnection myConnection = new SqlConnection(_connectionString))
            {
                try
                {
                    await myConnection.OpenAsync();
                    // The overload catches and logs its own errors without rethrowing, so this
                    // catch only sees failures to open the connection.
                    await DeleteAsync(myConnection, id);
                }
                catch (Exception E)
                {
                    error = E.Message;
                    AjouteDebugSQL("FloorUpdateSQL: error:" + error);
                }
            }
        }

        // surcharge en async - Suppression du floor avec connexion fournie
        public async Task DeleteAsync(SqlConnection myConnection, int id)
        {
            try
            {
                // Deletes only the row with this compteur. An id with no matching row affects zero
                // rows and is not treated as an error.
                string strSQL = "DELETE FROM Floors WHERE (((Floors.compteur)=" + id.ToString() + "));";
                using (SqlCommand myCommand = new SqlCommand(strSQL, myConnection))
                {
                    await myCommand.ExecuteNonQueryAsync();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                AjouteDebugSQL("FloorDeleteSQL: duration of SQL: " + E.Message);
            }
        }

        // FloorDeleteAll(int batimentid) en async - delete all avec connexion fournie
        public async Task DeleteAllByBatimentAsync(SqlConnection myConnection, int batimentId)
        {
            try
            {
                // Removes every row with this idBat in one statement. Errors are logged but not
                // thrown, so the caller cannot tell whether the delete ran.
                string strSQL = "DELETE FROM Floors WHERE (((Floors.idBat)=" + batimentId.ToString() + "));";
                using (SqlCommand myCommand = new SqlCommand(strSQL, myConnection))
                {
                    await myCommand.ExecuteNonQueryAsync();
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                AjouteDebugSQL("FloorDeleteAllSQL error:" + E.Message);
            }
        }

        // Surcharge en async - Ajoute un etage avec connexion fournie
        public async Task AddAsync(SqlConnection myConnection, Floor user)
        {
            try
            {
                // Ajout du floor
                if (user.name == "")
                    return;
                // Same insert as InsertAsync, but on the caller's connection, and it also writes
                // the generated id back into user.id.
                string strSQL = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                strSQL += "'" + user.idBat.ToString() + "',";
                strSQL += "@name,";
                strSQL += "@description,";
                strSQL += "'" + user.order.ToString() + "',";
                strSQL += "'" + user.planID.ToString() + "',";
                strSQL += "'" + user.planID2.ToString() + "',";
                strSQL += "'" + user.planID3.ToString() + "',";
                strSQL += "@planName,";
                strSQL += "@planName2,";
                strSQL += "@planMask,";
                strSQL += "@lastModified,";
                strSQL += "@Param1,";
                strSQL += "@Param2,";
                strSQL += "@Param3,";
                strSQL += "@Param4,";
                strSQL += "@Param5);";
                using (SqlCommand myCommand = new SqlCommand(strSQL, myConnection))
                {
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName;
                    myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2;
                    myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask;
                    myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    await myCommand.ExecuteNonQueryAsync();

                    // Récupère l'id ajouté
                    myCommand.CommandText = "Select @@Identity";
                    Object o = await myCommand.ExecuteScalarAsync();
                    // @@Identity comes back as a decimal, which Convert.ToInt32 turns into the id,
                    // for example 42m becomes 42. If the INSERT throws, the catch is reached first
                    // and user.id keeps its previous value; an empty name also returns before this
                    // line.
                    user.id = Convert.ToInt32(o);
                }
            }
            catch (Exception E)
            {
                error = E.Message;
                AjouteDebugSQL("FloorAddSQL: error:" + error);
            }
        }
    }
}
