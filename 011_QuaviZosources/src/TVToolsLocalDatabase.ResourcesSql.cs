/*
 * Reads and writes rows of three SQL Server tables, ressourcesMess, databaseValidation and
 * ressourcesTVT, and maps each row to or from an object with matching fields. Most operations come
 * in pairs. A wrapper opens its own connection, delegates to an overload that takes an open
 * SqlConnection, then closes and disposes the connection in finally; the overload builds and runs
 * the command. The read wrappers use myConnectionStringRead and the write wrappers use
 * myConnectionString. Failures are stored in the shared error field and logged through
 * AjouteDebugSQL, except where an overload lets the exception reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    // gestion connexions base locale
    public partial class TVToolsLocalDatabase
    {
#region ressourcesMess
//****************************************************************************
//              ressourcesMess
//****************************************************************************
        public List<ressourceMess> getressourcesMessSQL(SqlConnection myConnection, int id, int mode)
        {
            // This list is returned as it stands when the query fails, so the caller gets an empty
            // list, or the rows read before the failure, instead of an exception.
            List<ressourceMess> list = new List<ressourceMess>();
            try
            {
                string cmd;
                // Mode 0 selects the whole table and ignores id. Any other mode selects the rows
                // whose compteur equals id.
                if (mode == 0)
                {
                    cmd = "SELECT * FROM ressourcesMess;";
                }
                else
                {
                    // id is an int, so concatenation adds digits only; for example, id 42 produces
                    // WHERE ((ressourcesMess.compteur)=42).
                    cmd = "SELECT * FROM ressourcesMess WHERE ((ressourcesMess.compteur)=" + id + ");";
                }
                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Connection = myConnection;
                // The command runs on the caller's connection, which must already be open; this
                // method neither opens nor closes it.
                SqlDataReader myReader = myCommand.ExecuteReader();
                // Columns are read by position from SELECT *, so the mapping below holds only
                // while the table's column order matches ordinals 0 to 12.
                while (myReader.Read())
                {
                    ressourceMess user = new ressourceMess();
                    // Each IsDBNull guard leaves the field at the value the ressourceMess object
                    // already had when the column is NULL, so a NULL never reaches a typed getter.
                    if (!myReader.IsDBNull(0)) { user.id = myReader.GetInt32(0); }
                    if (!myReader.IsDBNull(1)) { user.idRoom = myReader.GetInt32(1); }
                    if (!myReader.IsDBNull(2)) { user.idBat = myReader.GetInt32(2); }
                    if (!myReader.IsDBNull(3)) { user.idBElt = myReader.GetInt32(3); }
                    if (!myReader.IsDBNull(4)) { user.categorie = myReader.GetInt32(4); }
                    if (!myReader.IsDBNull(5)) { user.Type = myReader.GetInt32(5); }
                    if (!myReader.IsDBNull(6)) { user.Name = myReader.GetString(6); }
                    if (!myReader.IsDBNull(7)) { user.Param1 = myReader.GetString(7); }
                    if (!myReader.IsDBNull(8)) { user.Param2 = myReader.GetString(8); }
                    if (!myReader.IsDBNull(9)) { user.Param3 = myReader.GetString(9); }
                    if (!myReader.IsDBNull(10)) { user.Param4 = myReader.GetString(10); }
                    if (!myReader.IsDBNull(11)) { user.Param5 = myReader.GetString(11); }
                    // dt is read at ordinal 12, after the five Param strings. The insert below
                    // fills this column from DateTime.Now, not from the object.
                    if (!myReader.IsDBNull(12)) { user.dt = myReader.GetDateTime(12); }
                    list.Add(user);
                }
                // The reader is closed before returning, so the caller's connection can run its
                // next command.
                myReader.Close();
                myReader.Dispose();
            }
            catch (Exception ex)
            {
                // The message overwrites any earlier value in the shared error field and is logged
                // with the method name as a prefix.
                error = ex.Message;
                AjouteDebugSQL("getressourcesMessSQL: error=" + error);
            }
            return list;
        }

        /// <summary>
        /// Opens a write connection and inserts one row unless Name is empty. The new id is
        /// discarded; call the overload that takes a connection to get it.
        /// </summary>
        public void ressourceMessInsertSQL(ressourceMess user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // This check runs after Open, so an empty Name still opens and closes a
                    // connection. A null Name does not match the empty-string test and goes on to
                    // the insert.
                    if (user.Name == "") return;
                    // The overload does not catch its own exceptions, so they land in the catch
                    // below and are logged here.
                    ressourceMessInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourceMessInsertSQL: error:" + error);
            }
            finally
            {
                // This block runs on every path, including the early return for an empty Name. The
                // null test covers a connection string the constructor rejected, and Close is
                // called only when Open succeeded.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts one ressourcesMess row on an open connection and returns its new identity;
        /// exceptions are not caught and reach the caller.
        /// </summary>
        public int ressourceMessInsertSQL(SqlConnection myConnection, ressourceMess user)
        {
            string cmd;
            // Integer fields are written into the statement as quoted literals such as '3', which
            // SQL Server converts to the column type. The text and date values go through named
            // parameters.
            cmd = "INSERT INTO ressourcesMess([idRoom],[idBat],[idBElt],[categorie],[Type],[dt],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
            cmd += "'" + user.idRoom + "',";
            cmd += "'" + user.idBat + "',";
            cmd += "'" + user.idBElt + "',";
            cmd += "'" + user.categorie + "',";
            cmd += "'" + user.Type + "',";
            // The column list places dt before Name, and the VALUES list follows the same order,
            // so each placeholder lines up with its column.
            cmd += "@dt,";
            cmd += "@Name,";
            cmd += "@Param1,";
            cmd += "@Param2,";
            cmd += "@Param3,";
            cmd += "@Param4,";
            cmd += "@Param5);";
            SqlCommand myCommand = new SqlCommand(cmd);
            // Parameters bind by name, so the order of these Add calls need not match the
            // statement. Name is declared at 255 characters and each Param at 4000; longer values
            // are cut to that size when sent.
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
            // The stored dt is always the local time of the insert; any dt already set on the
            // object is not written.
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // The same command object is reused on the same connection to read @@Identity, the
            // last identity value the session generated, right after the insert.
            cmd = "Select @@Identity";
            myCommand.CommandText = cmd;
            // ExecuteScalar returns an object, which is converted to int here; for example, it
            // returns 157 when the identity read back is 157.
            int id = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
            return id;
        }

        /// <summary>
        /// Opens a write connection and delegates to the overload below to delete the row with this
        /// compteur.
        /// </summary>
        public void ressourcesMessDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ressourcesMessDeleteSQL(myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourcesMessDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes the ressourcesMess rows whose compteur equals id. An id that matches nothing
        /// affects no rows and raises nothing. Errors are caught and logged here, so the wrapper's
        /// catch never sees them.
        /// </summary>
        public void ressourcesMessDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string cmd;
                cmd = "DELETE FROM ressourcesMess WHERE (((ressourcesMess.compteur)=" + id + "));";
                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception ex1)
            {
                error = ex1.Message;
                AjouteDebugSQL("ressourcesMessDeleteSQL: duration of SQL: " + ex1.Message);
            }
        }
        /// <summary>
        /// Deletes every ressourcesMess row whose idRoom equals id, on the caller's open
        /// connection; no matching rows is not an error.
        /// </summary>
        public void ressourcesMessDeleteAllSQL(SqlConnection myConnection, int id, int type)
        {
            try
            {
                string cmd;
                cmd = "DELETE FROM ressourcesMess WHERE ((ressourcesMess.idRoom)=" + id + ");";
                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception ex1)
            {
                error = ex1.Message;
                AjouteDebugSQL("ressourcesMessDeleteAllSQL error:" + ex1.Message);
            }
        }

#endregion
#region databaseValidation
//****************************************************************************
//              databaseValidation
//****************************************************************************
        public List<databaseValidation> getDatabaseValidationSQL(int id, int id1, int mode)
        {
            // The list starts empty, so a failed open or query still returns a non-null list.
            List<databaseValidation> list = new List<databaseValidation>();
            SqlConnection myConnection = null;
            try
            {
                // Reading uses myConnectionStringRead, unlike the insert, update and delete
                // wrappers, which use myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The overload catches its own query errors, so this catch sees mainly
                    // failures to create or open the connection.
                    list = getDatabaseValidationSQL(myConnection, id, id1, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getDatabaseValidationSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return list;
        }
        /// <summary>
        /// Runs a databaseValidation query chosen by mode on an open connection and maps each row
        /// into an object; id1 is used only in mode 2.
        /// </summary>
        public List<databaseValidation> getDatabaseValidationSQL(SqlConnection myConnection, int id, int id1, int mode)
        {
            List<databaseValidation> list = new List<databaseValidation>();
            try
            {
                string cmd;
                // Mode 1 looks up rows by compteur, mode 2 matches both databaseId and recordId,
                // and any other value returns the whole table. These numbers differ from those of
                // databaseValidationDeleteSQL, where mode 1 is the databaseId and recordId pair.
                switch (mode)
                {
                    case 1:
                        cmd = "SELECT * FROM databaseValidation WHERE ((databaseValidation.compteur)=" + id + ");";
                        break;
                    case 2:
                        // For example, id 4 and id1 10 give WHERE
                        // ((databaseValidation.databaseId)=4 AND
                        // (databaseValidation.recordId)=10).
                        cmd = "SELECT * FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id + " AND (databaseValidation.recordId)=" + id1 + ");";
                        break;
                    default:
                        // Any mode other than 1 or 2, including 0, ends up here.
                        cmd = "SELECT * FROM databaseValidation;";
                        break;
                }

                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    databaseValidation user = new databaseValidation();
                    // Column 0 goes into id, and ordinals 1 to 8 follow the same order as the
                    // insert's column list, from databaseId through recordId.
                    if (!myReader.IsDBNull(0)) { user.id = myReader.GetInt32(0); }
                    if (!myReader.IsDBNull(1)) { user.databaseId = myReader.GetInt32(1); }
                    if (!myReader.IsDBNull(2)) { user.databaseLevelId = myReader.GetInt32(2); }
                    if (!myReader.IsDBNull(3)) { user.type = myReader.GetInt32(3); }
                    if (!myReader.IsDBNull(4)) { user.databaseName = myReader.GetString(4); }
                    if (!myReader.IsDBNull(5)) { user.dt = myReader.GetDateTime(5); }
                    if (!myReader.IsDBNull(6)) { user.Param1 = myReader.GetString(6); }
                    if (!myReader.IsDBNull(7)) { user.Param2 = myReader.GetString(7); }
                    if (!myReader.IsDBNull(8)) { user.recordId = myReader.GetInt32(8); }
                    list.Add(user);
                }
                myReader.Close();
                myReader.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getDatabaseValidationSQL: error=" + error);
            }
            return list;
        }

        /// <summary>
        /// Opens a write connection, inserts one row and discards the new id; failures are logged
        /// here.
        /// </summary>
        public void databaseValidationInsertSQL(databaseValidation user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    databaseValidationInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("databaseValidationInsertSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts one databaseValidation row on an open connection and returns its identity;
        /// exceptions propagate to the caller.
        /// </summary>
        public int databaseValidationInsertSQL(SqlConnection myConnection, databaseValidation user)
        {
            // databaseName is bound through the @Name placeholder, and recordId is the last value,
            // written as a quoted literal like the other integers.
            string cmd = "INSERT INTO databaseValidation([databaseId],[databaseLevelId],[type],[databaseName],[dt],[Param1],[Param2],[recordId]) VALUES (";
            cmd += "'" + user.databaseId + "',";
            cmd += "'" + user.databaseLevelId + "',";
            cmd += "'" + user.type + "',";
            cmd += "@Name,";
            cmd += "@dt,";
            cmd += "@Param1,";
            cmd += "@Param2,";
            cmd += "'" + user.recordId + "');";
            SqlCommand myCommand = new SqlCommand(cmd);
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.databaseName;
            // dt is set to the time of the insert, not taken from the object.
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // Reads back the identity generated by the insert through the same command and
            // connection, as in ressourceMessInsertSQL.
            cmd = "Select @@Identity";
            myCommand.CommandText = cmd;
            int id = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
            return id;
        }
        /// <summary>
        /// Opens a write connection and updates one row; failures from the overload are caught and
        /// logged here.
        /// </summary>
        public void databaseValidationUpdateSQL(databaseValidation user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    databaseValidationUpdateSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("databaseValidationUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Updates only type, dt and Param1 of the rows whose compteur equals user.id; every other
        /// column keeps its stored value. There is no catch here, so errors go to the caller.
        /// </summary>
        public void databaseValidationUpdateSQL(SqlConnection myConnection, databaseValidation user)
        {
            // type goes in as a quoted literal, while dt and Param1 are parameters bound below.
            SqlCommand myCommand = new SqlCommand("UPDATE databaseValidation SET "
                            + "databaseValidation.[type]='" + user.type + "',"
                            + "databaseValidation.[dt]=@dt,"
                            + "databaseValidation.[Param1]=@Param1"
                            + " WHERE ((databaseValidation.compteur)=" + user.id + ");");
            // Every update refreshes dt to the current local time, whatever user.dt holds.
            myCommand.Parameters.Add("@dt", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Opens a write connection and deletes by the chosen mode; errors are caught and logged
        /// inside the overload.
        /// </summary>
        public void databaseValidationDeleteSQL(int id,int id1, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    databaseValidationDeleteSQL(myConnection, id, id1, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("databaseValidationDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        public void databaseValidationDeleteSQL(SqlConnection myConnection, int id, int id1, int mode)
        {
            try
            {
                string cmd;
                // Mode 1 deletes the rows that match both databaseId and recordId, mode 2 deletes
                // all rows with a given databaseLevelId, and any other mode deletes by compteur.
                // id1 is used only in mode 1.
                switch (mode)
                {
                    case 1:
                        cmd = "DELETE FROM databaseValidation WHERE ((databaseValidation.databaseId)=" + id + " AND (databaseValidation.recordId)=" + id1 + ");";
                        break;
                    case 2:
                        // This can remove many rows at once; for example, id 7 deletes every row
                        // whose databaseLevelId is 7.
                        cmd = "DELETE FROM databaseValidation WHERE (databaseValidation.databaseLevelId)=" + id + ";";
                        break;
                    default:
                        // Any mode other than 1 or 2, including 0, deletes by compteur, so it
                        // removes a row whenever id matches one.
                        cmd = "DELETE FROM databaseValidation WHERE (((databaseValidation.compteur)=" + id + "));";
                        break;
                }
                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception ex1)
            {
                error = ex1.Message;
                AjouteDebugSQL("databaseValidationDeleteSQL: duration of SQL: " + ex1.Message);
            }
        }

        #endregion

#region ressources
//****************************************************************************
//              ressources
//****************************************************************************
        public List<ressource> getressourcesSQL(int ownerId, int ownerType, int mode)
        {
            // The list starts empty, so a failed open leaves the caller with an empty list rather
            // than null.
            List<ressource> list = new List<ressource>();
            SqlConnection myConnection = null;
            try
            {
                // Like the other read wrapper, this one uses the read connection string.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    list = getressourcesSQL(myConnection, ownerId, ownerType, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return list;
        }
        /// <summary>
        /// Loads ressourcesTVT rows for an owner, or rows by compteur, on an open connection, and
        /// maps each row to a ressource.
        /// </summary>
        public List<ressource> getressourcesSQL(SqlConnection myConnection, int ownerId, int ownerType, int mode)
        {
            List<ressource> list = new List<ressource>();
            try
            {
                string cmd;
                // Mode 0 filters on both ownerId and ownerType; for example, ownerId 12, ownerType
                // 2 selects the resources of owner 12 tagged as type 2. Any other mode treats
                // ownerId as a compteur and ignores ownerType.
                if (mode == 0)
                {
                    cmd = "SELECT * FROM ressourcesTVT WHERE (ressourcesTVT.ownerId=" + ownerId + ") AND (ressourcesTVT.ownerType=" + ownerType + ");";
                }
                else
                {
                    // Here ownerId carries a compteur value rather than an owner.
                    cmd = "SELECT * FROM ressourcesTVT WHERE ((ressourcesTVT.compteur)=" + ownerId + ");";
                }
                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    ressource user = new ressource();
                    // Ordinal 10 holds Flags, read after the five Param strings. NULL columns
                    // leave the object's existing values.
                    if (!myReader.IsDBNull(0)) { user.id = myReader.GetInt32(0); }
                    if (!myReader.IsDBNull(1)) { user.ownerId = myReader.GetInt32(1); }
                    if (!myReader.IsDBNull(2)) { user.ownerType = myReader.GetInt32(2); }
                    if (!myReader.IsDBNull(3)) { user.Type = myReader.GetInt32(3); }
                    if (!myReader.IsDBNull(4)) { user.Name = myReader.GetString(4); }
                    if (!myReader.IsDBNull(5)) { user.Param1 = myReader.GetString(5); }
                    if (!myReader.IsDBNull(6)) { user.Param2 = myReader.GetString(6); }
                    if (!myReader.IsDBNull(7)) { user.Param3 = myReader.GetString(7); }
                    if (!myReader.IsDBNull(8)) { user.Param4 = myReader.GetString(8); }
                    if (!myReader.IsDBNull(9)) { user.Param5 = myReader.GetString(9); }
                    if (!myReader.IsDBNull(10)) { user.Flags = myReader.GetInt32(10); }
                    list.Add(user);
                }
                myReader.Close();
                myReader.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getressourcesSQL: error=" + error);
            }
            return list;
        }

        /// <summary>
        /// Wraps the update overload. That overload rethrows, so each failure is logged twice: once
        /// there, and once here with a FloorUpdateSQL prefix.
        /// </summary>
        public void ressourcesUpdateSQL(ressource user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ressourcesUpdateSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a write connection and inserts one resource unless its Name is empty, discarding
        /// the new id.
        /// </summary>
        public void ressourcesInsertSQL(ressource user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // This check runs after Open, so an empty Name opens and closes a connection
                    // without inserting anything.
                    if (user.Name == "") return;
                    ressourcesInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourcesInsertSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts one ressourcesTVT row and returns its identity. There is no catch, so
        /// ressourcesUpdateAllSQL or the wrapper handles failures.
        /// </summary>
        public int ressourcesInsertSQL(SqlConnection myConnection, ressource user)
        {
            string cmd;
            // No date column is written for this table. Integers go in as quoted literals and
            // strings as parameters.
            cmd = "INSERT INTO ressourcesTVT([ownerId],[ownerType],[Flags],[Type],[Name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
            cmd += "'" + user.ownerId + "',";
            cmd += "'" + user.ownerType + "',";
            cmd += "'" + user.Flags + "',";
            cmd += "'" + user.Type + "',";
            cmd += "@Name,";
            cmd += "@Param1,";
            cmd += "@Param2,";
            cmd += "@Param3,";
            cmd += "@Param4,";
            cmd += "@Param5);";
            SqlCommand myCommand = new SqlCommand(cmd);
            myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
            myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
            myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
            myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
            myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
            myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            cmd = "Select @@Identity";
            myCommand.CommandText = cmd;
            // In ressourcesUpdateAllSQL this identity becomes user.id, which turns later saves of
            // the same resource into updates.
            int id = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
            return id;
        }

        /// <summary>
        /// Rewrites every listed column of the row whose compteur equals user.id from the object.
        /// Unlike the other overloads here, it logs and then rethrows, so ressourcesUpdateAllSQL
        /// stops at the first failed update.
        /// </summary>
        public void ressourcesUpdateSQL(SqlConnection myConnection, ressource user)
        {
            try
            {
                string cmd = "UPDATE ressourcesTVT SET ressourcesTVT.[Name]=@Name";
                cmd += ",ressourcesTVT.[ownerId]='" + user.ownerId + "'";
                cmd += ",ressourcesTVT.[ownerType]='" + user.ownerType + "'";
                cmd += ",ressourcesTVT.[Flags]='" + user.Flags + "'";
                cmd += ",ressourcesTVT.[Type]='" + user.Type + "'";
                cmd += ",ressourcesTVT.[Param1]=@Param1";
                cmd += ",ressourcesTVT.[Param2]=@Param2";
                cmd += ",ressourcesTVT.[Param3]=@Param3";
                cmd += ",ressourcesTVT.[Param4]=@Param4";
                cmd += ",ressourcesTVT.[Param5]=@Param5";
                // The row is found by compteur, which getressourcesSQL reads from ordinal 0 into
                // user.id.
                cmd += " WHERE ((ressourcesTVT.compteur)=" + user.id + ");";
                // The full statement is logged before each update; the log shows the literal
                // integers and the parameter placeholders, but not the parameter values.
                AjouteDebugSQL("ressourcesUpdateSQL:" + cmd);
                SqlCommand myCommand = new SqlCommand(cmd);
                myCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 255).Value = user.Name;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourcesUpdateSQL error:" + error);
                // A bare throw passes the same exception on, with its original stack trace, after
                // logging.
                throw;
            }
        }

        /// <summary>
        /// Saves the resources attached to a Room on the caller's open connection. Resources with
        /// id 0 are inserted and given the room as owner with ownerType 1; existing ones with
        /// modifs set are updated. Returns true only if at least one insert completed; updates
        /// alone leave it false.
        /// </summary>
        public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Room site)
        {
            bool modif = false;
            try
            {
                // A null or empty list does nothing and returns false.
                if (site.ressources != null)
                {
                    if (site.ressources.Count > 0)
                    {
                        for (int i = 0; i < site.ressources.Count; i++)
                        {
                            ressource user = site.ressources[i];
                            // id 0 marks a resource never saved. After the insert it carries its
                            // identity, so a second call updates it instead of inserting it again.
                            if (user.id == 0)
                            {
                                user.ownerId = site.id;
                                // ownerType 1 tags the owner as a Room, while the Batiment
                                // overload uses 2; getressourcesSQL filters on this value in mode
                                // 0.
                                user.ownerType = 1;
                                // ressourcesInsertSQL is called directly, so the empty-Name check
                                // of its wrapper does not apply here.
                                user.id = ressourcesInsertSQL(myConnection, user);
                                modif = true;
                            }
                            else if (user.modifs == true)
                            {
                                ressourcesUpdateSQL(myConnection, user);
                                // The flag is cleared only after the update returns, so a failed
                                // update leaves it set for the next save.
                                user.modifs = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, but resources already inserted keep their new ids
                // and modif reports them. For example, with resources of ids 0, 0 and 5, a failure
                // on the second insert returns true with only the first one saved.
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
            }
            return modif;
        }
        /// <summary>
        /// Same as the Room overload, except that new resources get the Batiment's id as owner and
        /// ownerType 2.
        /// </summary>
        public bool ressourcesUpdateAllSQL(SqlConnection myConnection, Batiment site)
        {
            bool modif = false;
            try
            {
                if (site.ressources != null)
                {
                    if (site.ressources.Count > 0)
                    {
                        for (int i = 0; i < site.ressources.Count; i++)
                        {
                            ressource user = site.ressources[i];
                            if (user.id == 0)
                            {
                                user.ownerId = site.id;
                                // ownerType 2 is the value getressourcesSQL mode 0 must receive to
                                // find a Batiment's resources.
                                user.ownerType = 2;
                                user.id = ressourcesInsertSQL(myConnection, user);
                                modif = true;
                            }
                            else if (user.modifs == true)
                            {
                                ressourcesUpdateSQL(myConnection, user);
                                user.modifs = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateAllSQL error:" + error);
            }
            return modif;
        }

        /// <summary>
        /// Opens a write connection and passes id to the ressourcesDeleteSQL overload that takes
        /// the connection.
        /// </summary>
        public void ressourcesDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ressourcesDeleteSQL(myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Failures here are logged with a FloorUpdateSQL prefix, the same one used by the
                // update wrapper.
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
#endregion
    }
}
