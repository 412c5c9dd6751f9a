/*
 * Reads and writes two tables of a local SQL Server Compact database, Licences and MMessageItems,
 * for the partial TVToolsLocalDatabase class. Every method opens its own SqlCeConnection, runs one
 * or more commands on it, and closes and disposes it in a finally block, so no connection is
 * shared between calls. Reads use myConnectionStringRead and writes use myConnectionString.
 * Exceptions are not passed to the caller: the message goes into the shared error field, sometimes
 * also to TELREVEX.AjouteDebug, and the method returns what it has built so far. When
 * TELREVEX.traceDuration is set, each method logs its elapsed milliseconds at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Text;

namespace QuaviZo.sources
{
    /// <summary>
    /// Listing de toutes les fonction de Data Tvtools Local Base
    /// </summary>
    public partial class TVToolsLocalDatabase
    {
        #region Licences methods
        /// <summary>
        /// Licences List ***CE***
        /// </summary>
        /// <param name="dashboard">Dashboard attaché à la liste</param>
        /// <returns>Liste</returns>
        public List<TELREVEXLicenceItem> getTELREVEXLicenceItemListCE(int dashboard)
        {
            // The list is created before the try, so the caller always gets a non-null list. It is
            // empty when no row matches or when opening the connection fails. If reading fails
            // partway, the rows already added are kept.
            List<TELREVEXLicenceItem> reponse = new List<TELREVEXLicenceItem>();

            SqlCeConnection dataConnection = null;
            // Masking with Int32.MaxValue clears the sign bit of Environment.TickCount, so the
            // start stamp is a non-negative millisecond count. The stop stamp below gets the same
            // mask so both values share that range.
            int time_start = Environment.TickCount & Int32.MaxValue;
            this.TELREVEX.AjouteDebug("getTELREVEXLicenceItemListCE:" + dashboard.ToString());
            try
            {
                // Reads go through myConnectionStringRead, which is a separate field from the
                // myConnectionString used by every write method in this file.
                dataConnection = new SqlCeConnection(myConnectionStringRead);
                if (dataConnection != null)
                {
                    dataConnection.Open();
                    // The filter is built from the integer's text, so dashboard 5 gives WHERE
                    // ((Licences.level)=5);. Only rows whose level equals the argument are
                    // returned. There is no ORDER BY, so the row order is whatever the database
                    // yields.
                    string queryString = "SELECT * FROM Licences WHERE ((Licences.level)=" + dashboard.ToString() + ");";
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    command.Connection = dataConnection;

                    SqlCeDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        TELREVEXLicenceItem newreponse = new TELREVEXLicenceItem();
                        // Columns are read by position from SELECT *, so this mapping depends on
                        // the Licences column order: 0 compteur, 1 level, 2 name, 3 to 5 Param1 to
                        // Param3. A null column is skipped and the item's field keeps its default
                        // value.
                        if (!reader.IsDBNull(0)) newreponse.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) newreponse.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) newreponse.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) newreponse.Param1 = reader.GetString(3);
                        if (!reader.IsDBNull(4)) newreponse.Param2 = reader.GetString(4);
                        if (!reader.IsDBNull(5)) newreponse.Param3 = reader.GetString(5);
                        // putArgument runs only after all six fields of this row have been
                        // assigned, so it sees the loaded values rather than defaults.
                        newreponse.putArgument();
                        reponse.Add(newreponse);
                    }
                    reader.Close();
                    reader.Dispose();
                }

            }
            catch (Exception ex)
            {
                // The exception is recorded in the error field and the debug log and not rethrown.
                // From the returned list alone, the caller cannot tell a failed read from an empty
                // result.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug("getTELREVEXLicenceList: error:" + this.error);
            }
            finally
            {
                if (dataConnection != null)
                {
                    // The connection is closed only if it reached the Open state, and it is
                    // disposed either way. A failed Open therefore still releases the connection
                    // object.
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }
            // Timing is logged only when TELREVEX.traceDuration is set. Because time_start was
            // taken before the try, the logged figure covers opening the connection, running the
            // query and reading every row.
            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                // Both stamps are masked the same way, so a start of 1000 and a stop of 1040 log a
                // duration of 40 ms.
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("getTELREVEXLicenceList: duration of SQL: " + duration.ToString() + "ms");
            }

            return reponse;
        }
        /// <summary>
        /// Licences Update ***CE***
        /// </summary>
        /// <param name="user">Licences item à mettre à jour</param>
        public void TELREVEXLicenceItemsUpdateCE(TELREVEXLicenceItem user)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Writes use myConnectionString rather than the read connection string used by the
                // list methods.
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();

                    // name and the three Param columns are bound through ? placeholders, while the
                    // key compteur is appended as text. level is not in the SET list, so an update
                    // never moves an item to another level.
                    string queryString = "UPDATE Licences SET Licences.[name]=?";
                    queryString += ",Licences.[Param1]=?";
                    queryString += ",Licences.[Param2]=?";
                    queryString += ",Licences.[Param3]=?";
                    // For compteur 12 the statement ends with WHERE ((Licences.Compteur)=12);. If
                    // no row has that key, nothing changes and no error is raised.
                    queryString = queryString + " WHERE ((Licences.Compteur)=" + user.compteur.ToString() + ");";
                    // The statement is logged before it runs. Since it holds only placeholders for
                    // the strings, the logged text does not show the values of name or Param1 to
                    // Param3.
                    this.TELREVEX.AjouteDebug("TELREVEXLicenceItemUpdate:" + queryString);
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    // The parameter names do not appear in the SQL text, so values can only be
                    // matched to the ? placeholders by the order of these Add calls. That order
                    // must stay name, Param1, Param2, Param3.
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Connection = dataConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // The exception is recorded in the error field and the debug log and not rethrown,
                // so error is the caller's only sign of the failure.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug("TELREVEXLicenceUpdate: error:" + this.error);
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }

            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Licences Update All ***CE***
        /// </summary>
        /// <param name="dashboard">Licences à mettre à jour</param>
        public bool TELREVEXLicenceItemsUpdateAllCE(TELREVEXLicence dashboard)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            // hasinsert becomes true once an item of ldi has been inserted rather than updated,
            // and it is the method's only result.
            bool hasinsert = false;

            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();
                    // All ldi items are written first and all ldiD items deleted second, on one
                    // open connection. No transaction is opened here, so an exception partway
                    // leaves the earlier statements applied and skips the rest.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TELREVEXLicenceItem user = dashboard.ldi[i];
                            string queryString;
                            SqlCeCommand command;
                            // A compteur of 0 marks an item with no row yet, so it is inserted.
                            // Any other value is taken as the key of an existing row, which is
                            // updated.
                            if (user.compteur == 0)
                            {
                                queryString = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                                // level is written as a quoted literal, so level 3 gives VALUES
                                // ('3',?,?,?,?);. The four placeholders then take name and Param1
                                // to Param3 in the order of the Add calls below.
                                queryString = queryString + "'" + user.level.ToString() + "',";
                                queryString += "?,";
                                queryString += "?,";
                                queryString += "?,";
                                queryString += "?);";
                                command = new SqlCeCommand(queryString);
                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                                command.Connection = dataConnection;
                                command.ExecuteNonQuery();
                                // Select @@Identity runs on the same command and open connection
                                // right after the insert, returning the identity generated for the
                                // new row. Storing it in the item's compteur means a later call
                                // updates this row instead of inserting it again.
                                queryString = "Select @@Identity";
                                command.CommandText = queryString;
                                // Convert.ToInt32 turns the object returned by ExecuteScalar into
                                // the int key. If this line throws, compteur stays 0 while the row
                                // already exists.
                                user.compteur = System.Convert.ToInt32(command.ExecuteScalar());
                                command.Dispose();
                                hasinsert = true;
                            }
                            else
                            {
                                // Builds the same statement as TELREVEXLicenceItemsUpdateCE, but
                                // runs it on the connection already opened for the whole batch.
                                queryString = "UPDATE Licences SET Licences.[name]=?";
                                queryString += ",Licences.[Param1]=?";
                                queryString += ",Licences.[Param2]=?";
                                queryString += ",Licences.[Param3]=?";
                                queryString = queryString + " WHERE ((Licences.Compteur)=" + user.compteur.ToString() + ");";
                                this.TELREVEX.AjouteDebug("TELREVEXLicenceItemUpdate:" + queryString);
                                command = new SqlCeCommand(queryString);
                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                command.Connection = dataConnection;
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }
                        }
                    }
                    // Deletes run only after every item of ldi has been written, and each one
                    // matches on the item's compteur alone.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int j = 0; j < dashboard.ldiD.Count; j++)
                        {
                            TELREVEXLicenceItem user = dashboard.ldiD[j];
                            string queryString;
                            queryString = "DELETE FROM Licences WHERE (((Licences.compteur)=" + user.compteur.ToString() + "));";
                            SqlCeCommand command = new SqlCeCommand(queryString);
                            command.Connection = dataConnection;
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // hasinsert keeps whatever value it had when the exception hit, so the method can
                // return true while a failure is recorded in error.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug("TELREVEXLicenceItemsUpdateAllCE: error:" + this.error);
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }

            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
            // This is true only when at least one ldi item had compteur 0 and its insert and
            // identity read both completed. Batches made only of updates and deletes return false.
            return (hasinsert);
        }
        /// <summary>
        /// Licences Delete ***CE***
        /// </summary>
        /// <param name="id">Identifiant Licences à mettre à jour</param>
        public void TELREVEXLicenceItemDeleteCE(int id)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();

                    string queryString;
                    // Deletes the single row whose compteur equals id. For example, id 7 gives
                    // WHERE (((Licences.compteur)=7));. An id with no matching row deletes nothing
                    // and records no error.
                    queryString = "DELETE FROM Licences WHERE (((Licences.compteur)=" + id.ToString() + "));";
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    command.Connection = dataConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Here a failure is only stored in error. Unlike the list and update methods,
                // nothing is written to the debug log.
                this.error = ex.Message;
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }
            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Licences Clear ***CE***
        /// </summary>
        public void TELREVEXLicenceItemClearCE()
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();

                    string queryString;
                    // This removes every licence row at every level. Use
                    // TELREVEXLicenceItemDeleteAllCE to remove only one level.
                    queryString = "DELETE FROM Licences;";
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    command.Connection = dataConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }
            // Elapsed time covers opening the connection and the single DELETE, and it is logged
            // only when traceDuration is set.
            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceItemClearCE: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Licences Delete All ***CE***
        /// </summary>
        /// <param name="dashboard">Licences à mettre à jour</param>
        public void TELREVEXLicenceItemDeleteAllCE(TELREVEXLicence dashboard)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();

                    string queryString;
                    // Only the argument's level is read; its ldi and ldiD lists are ignored. Every
                    // row stored at that level is removed, including rows not present in those
                    // lists.
                    queryString = "DELETE FROM Licences WHERE (((Licences.level)=" + dashboard.level.ToString() + "));";
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    command.Connection = dataConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                // As in the other delete methods, the failure is kept in error without a debug log
                // entry.
                this.error = ex.Message;
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }
            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Licences Add ***CE***
        /// </summary>
        /// <param name="user">Licences item à mettre à jour</param>
        public void TELREVEXLicenceItemAddCE(TELREVEXLicenceItem user)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();

                    string queryString;
                    // This is the same insert as the new-item branch of
                    // TELREVEXLicenceItemsUpdateAllCE. The item's current compteur is ignored and
                    // later overwritten, so each call inserts a new row even for an item that
                    // already has one.
                    queryString = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                    queryString = queryString + "'" + user.level.ToString() + "',";
                    queryString += "?,";
                    queryString += "?,";
                    queryString += "?,";
                    queryString += "?);";
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                    command.Connection = dataConnection;
                    command.ExecuteNonQuery();
                    queryString = "Select @@Identity";
                    command.CommandText = queryString;
                    // The identity of the row just inserted replaces compteur. If the insert
                    // throws first, compteur keeps its previous value.
                    user.compteur = System.Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }

            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Licences Add All***CE***
        /// </summary>
        /// <param name="dashboard">Licences insert</param>
        public void TELREVEXLicenceItemAddAllCE(TELREVEXLicence dashboard)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();

                    string queryString;
                    // Every item of ldi is inserted whatever its compteur, and each insert is
                    // followed by an identity read that overwrites compteur; ldiD is not looked
                    // at. ldi must not be null: a null list throws inside the try, which inserts
                    // nothing and records the message in error. A failure partway keeps the rows
                    // inserted before it.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TELREVEXLicenceItem user = dashboard.ldi[i];
                        queryString = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                        queryString = queryString + "'" + user.level.ToString() + "',";
                        queryString += "?,";
                        queryString += "?,";
                        queryString += "?,";
                        queryString += "?);";
                        SqlCeCommand command = new SqlCeCommand(queryString);
                        command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                        command.Connection = dataConnection;
                        command.ExecuteNonQuery();
                        queryString = "Select @@Identity";
                        command.CommandText = queryString;
                        // After the loop each item carries the key of its own new row, so passing
                        // the same object to TELREVEXLicenceItemsUpdateAllCE afterwards updates
                        // these rows instead of inserting again.
                        user.compteur = System.Convert.ToInt32(command.ExecuteScalar());
                        command.Dispose();
                    }
                }

            }
            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }

            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXLicenceAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        #endregion Licences methods

        #region MMessageItems methods
        /// <summary>
        /// Message Items List ***CE***
        /// </summary>
        /// <param name="dashboard">Dashboard attaché à la liste</param>
        /// <returns>Liste</returns>
        public List<TELREVEXMessageItem> getTELREVEXMessageItemListCE(int dashboard)
        {
            // The list is created before the try, so the caller always gets a non-null list,
            // possibly partial or empty after an error.
            List<TELREVEXMessageItem> reponse = new List<TELREVEXMessageItem>();

            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            this.TELREVEX.AjouteDebug("getTELREVEXMessageItemListCE:" + dashboard.ToString());
            try
            {
                // Like the licence list, this read uses myConnectionStringRead instead of the
                // write connection string.
                dataConnection = new SqlCeConnection(myConnectionStringRead);
                if (dataConnection != null)
                {
                    dataConnection.Open();
                    // Filters on the dashboard column and sorts by dt descending, so the most
                    // recent messages come first. Dashboard 2 gives WHERE
                    // ((MMessageItems.dashboard)=2) ORDER BY MMessageItems.dt DESC;.
                    string queryString = "SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=" + dashboard.ToString() + ") ORDER BY MMessageItems.dt DESC;";
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    command.Connection = dataConnection;

                    SqlCeDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        TELREVEXMessageItem newreponse = new TELREVEXMessageItem();
                        // Columns are read by position from SELECT *: 0 compteur, 1 dashboard, 2
                        // type, 3 mid, 4 order, 5 name, 6 to 10 Param1 to Param5, 11 dt. The write
                        // methods store type and order in columns named type1 and order1. Null
                        // columns leave the item's defaults.
                        if (!reader.IsDBNull(0)) newreponse.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) newreponse.dashboard = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) newreponse.type = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) newreponse.mid = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) newreponse.order = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) newreponse.name = reader.GetString(5);
                        if (!reader.IsDBNull(6)) newreponse.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) newreponse.Param2 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) newreponse.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) newreponse.Param4 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) newreponse.Param5 = reader.GetString(10);
                        // dt values written by this file's insert and update carry minutes but no
                        // seconds, so any dt read back from such a row has zero seconds.
                        if (!reader.IsDBNull(11)) newreponse.dt = reader.GetDateTime(11);
                        reponse.Add(newreponse);
                    }
                    reader.Close();
                    reader.Dispose();
                }

            }
            catch (Exception ex)
            {
                // The exception is recorded in error and the debug log and not rethrown, so the
                // caller receives whatever messages were read before the failure.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug("getTELREVEXMessageList: error:" + this.error);
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }

            }
            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("getTELREVEXMessageList: duration of SQL: " + duration.ToString() + "ms");
            }

            return reponse;
        }
        /// <summary>
        /// Message Items Update ***CE***
        /// </summary>
        /// <param name="user">Message item à mettre à jour</param>
        public void TELREVEXMessageItemsUpdateCE(TELREVEXMessageItem user)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();
                    // The date is formatted to minute precision, so seconds and fractions of dt
                    // are dropped. A value read back later can differ from the in-memory one by
                    // less than a minute.
                    string dt = user.dt.ToString("yyyy-MM-dd HH:mm");
                    string queryString = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                    // type, mid and order are integers written as quoted literals, so type 4 gives
                    // [type1]='4'. Only name and the five Param strings go through placeholders.
                    // dashboard is not in the SET list, so an update never moves a message to
                    // another dashboard.
                    queryString = queryString + ",MMessageItems.[type1]='" + user.type.ToString() + "'";
                    queryString = queryString + ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                    queryString = queryString + ",MMessageItems.[order1]='" + user.order.ToString() + "'";
                    queryString += ",MMessageItems.[Param1]=?";
                    queryString += ",MMessageItems.[Param2]=?";
                    queryString += ",MMessageItems.[Param3]=?";
                    queryString += ",MMessageItems.[Param4]=?";
                    queryString += ",MMessageItems.[Param5]=?";
                    queryString = queryString + ",MMessageItems.[dt]='" + dt + "'";
                    // The key compteur is appended as text. If no row has that key, the update
                    // changes nothing and raises no error.
                    queryString = queryString + " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";
                    this.TELREVEX.AjouteDebug("TELREVEXMessageItemUpdate:" + queryString);
                    SqlCeCommand command = new SqlCeCommand(queryString);
                    // The Add calls must follow the placeholder order: name, then Param1 to
                    // Param5. The literal columns in between take no parameter.
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    command.Connection = dataConnection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The exception is kept in error and logged, and the caller gets no other signal.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug("TELREVEXMessageUpdate: error:" + this.error);
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }

            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXMessageUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Message Items Update All ***CE***
        /// </summary>
        /// <param name="message">Messages à mettre à jour</param>
        public bool TELREVEXMessageItemsUpdateAllCE(TELREVEXMessage message)
        {
            SqlCeConnection dataConnection = null;
            int time_start = Environment.TickCount & Int32.MaxValue;
            // Becomes true once any message in ldi has been inserted; updates and deletes leave it
            // unchanged.
            bool hasinsert = false;
            try
            {
                dataConnection = new SqlCeConnection(myConnectionString);
                if (dataConnection != null)
                {
                    dataConnection.Open();
                    // Same order as the licence batch: upserts of ldi first, then deletes of ldiD,
                    // on one connection with no transaction opened. A failure partway keeps the
                    // statements already run.
                    if (message.ldi != null && message.ldi.Count > 0)
                    {
                        for (int i = 0; i < message.ldi.Count; i++)
                        {
                            TELREVEXMessageItem user = message.ldi[i];
                            string queryString;
                            SqlCeCommand command;
                            // Formatted once per item and used by both the insert and the update
                            // branch, with the same loss of seconds as in
                            // TELREVEXMessageItemsUpdateCE.
                            string dt = user.dt.ToString("yyyy-MM-dd HH:mm");
                            // A compteur of 0 means the message has no row yet and is inserted;
                            // any other value is treated as an existing key.
                            if (user.compteur == 0)
                            {
                                // Four integers go in as quoted literals, then six placeholders
                                // for name and Param1 to Param5, then dt as quoted text. For
                                // dashboard 1, type 2, mid 3 and order 4 the values start with
                                // VALUES ('1','2','3','4',?,?,?,?,?,? followed by the quoted dt.
                                queryString = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                queryString = queryString + "'" + user.dashboard.ToString() + "',";
                                queryString = queryString + "'" + user.type.ToString() + "',";
                                queryString = queryString + "'" + user.mid.ToString() + "',";
                                queryString = queryString + "'" + user.order.ToString() + "',";
                                queryString += "?,";
                                queryString += "?,";
                                queryString += "?,";
                                queryString += "?,";
                                queryString += "?,";
                                queryString += "?,";
                                queryString = queryString + "'" + dt + "');";
                                command = new SqlCeCommand(queryString);
                                // These six Add calls fill the six placeholders in order, name
                                // first and Param5 last, so their order must match the column list
                                // above.
                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                command.Connection = dataConnection;
                                command.ExecuteNonQuery();
                                // The identity generated by this insert is read on the same
                                // command and connection and stored in compteur. A second call
                                // with the same object then updates the row instead of adding
                                // another.
                                queryString = "Select @@Identity";
                                command.CommandText = queryString;
                                user.compteur = System.Convert.ToInt32(command.ExecuteScalar());
                                command.Dispose();
                                hasinsert = true;
                            }
                            else
                            {
                                // Builds the same statement as TELREVEXMessageItemsUpdateCE, but
                                // runs it on the connection already open for the whole batch.
                                queryString = "UPDATE MMessageItems SET MMessageItems.[name]=?";
                                queryString = queryString + ",MMessageItems.[type1]='" + user.type.ToString() + "'";
                                queryString = queryString + ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                                queryString = queryString + ",MMessageItems.[order1]='" + user.order.ToString() + "'";
                                queryString += ",MMessageItems.[Param1]=?";
                                queryString += ",MMessageItems.[Param2]=?";
                                queryString += ",MMessageItems.[Param3]=?";
                                queryString += ",MMessageItems.[Param4]=?";
                                queryString += ",MMessageItems.[Param5]=?";
                                queryString = queryString + ",MMessageItems.[dt]='" + dt + "'";
                                queryString = queryString + " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";
                                this.TELREVEX.AjouteDebug("TELREVEXMessageItemUpdate:" + queryString);
                                command = new SqlCeCommand(queryString);
                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                command.Connection = dataConnection;
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }
                        }
                    }
                    // Deletes run after every ldi item has been written, and each one matches only
                    // on compteur.
                    if (message.ldiD != null && message.ldiD.Count > 0)
                    {
                        for (int j = 0; j < message.ldiD.Count; j++)
                        {
                            TELREVEXMessageItem user = message.ldiD[j];
                            string queryString;
                            queryString = "DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + user.compteur.ToString() + "));";
                            SqlCeCommand command = new SqlCeCommand(queryString);
                            command.Connection = dataConnection;
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // hasinsert and the compteur values already assigned keep their state at the point
                // of failure, so a true result can come with an error recorded.
                this.error = ex.Message;
                this.TELREVEX.AjouteDebug("TELREVEXMessageItemsUpdateAllCE: error:" + this.error);
            }
            finally
            {
                if (dataConnection != null)
                {
                    if (dataConnection.State == ConnectionState.Open) dataConnection.Close();
                    dataConnection.Dispose();
                }
            }

            if (this.TELREVEX.traceDuration)
            {
                int time_stop = Environment.TickCount & Int32.MaxValue;
                int duration = (time_stop - time_start);
                this.TELREVEX.AjouteDebug("TELREVEXMessageUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
            // This is true only when at least one message had compteur 0 and its insert and
            // identity read completed.
            return (hasinsert);
        }
        #endregion MMessageItems methods
    }
}
