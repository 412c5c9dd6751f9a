/*
 * Saves and loads dashboards, which are rows of the Applications table, and their items, which are
 * rows of ApplicationItems, and also reads licence items. Most public methods first switch on
 * TVT.typeDB: the values 1 and 2 hand the whole call to the matching ...CE or ...SQL method and
 * return, and any other value runs the OleDb code here. Each OleDb path opens its own connection
 * and runs its statements. It stores any exception message in the shared error field instead of
 * throwing, and closes the connection in finally. Inserts read the new key back into compteur,
 * which later updates and deletes use, and an item row points at its dashboard through its
 * dashboard column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes a whole dashboard: the dashboard row, then every item in ldi (insert or update),
        /// then a delete for every item in ldiD. The return value is true only when at least one
        /// item was inserted. For example, with three items that all have a nonzero compteur, the
        /// method returns false even when all three updates succeed. It also returns false when an
        /// exception stops the work before any insert.
        /// </summary>
        public bool TVTDashboardItemsUpdateAll(TVTDashboard dashboard)
        {
             // Update
            TVTDashboardUpdate(dashboard);
            // The dashboard row has already been written above through TVTDashboardUpdate, which
            // does its own typeDB switch. So the item backends chosen here only handle the items.
            switch (TVT.typeDB)
            {
                case 1:
                    return (TVTDashboardItemsUpdateAllCE(dashboard));
                case 2:
                    return (TVTDashboardItemsUpdateAllSQL(dashboard));
            }

            // Liste des items
            bool res = false;
            // Declared outside the try so that the finally block can close and dispose it even
            // when the constructor or Open throws; it stays null in that case and the finally
            // skips it.
            OleDbConnection myODBCConnection = null;

            // Masking with Int32.MaxValue clears the sign bit so the start time is never negative
            // once TickCount wraps. For example, a TickCount of -5 becomes 2147483643.
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // A null or empty ldi skips straight to the deletions; the method then
                        // returns false, because no insert set res.
                        if ((dashboard.ldi != null) && (dashboard.ldi.Count > 0))
                        {
                            for (int i = 0; i < dashboard.ldi.Count; i++)
                            {
                                TVTDashboardItem item = dashboard.ldi[i];
                                // A compteur of 0 marks an item that has no row yet. After the
                                // insert below writes the new key back into compteur, a second
                                // call with the same object updates that row instead of inserting
                                // it again.
                                if (item.compteur == 0)
                                {
                                    // The dashboard, type, mid and order values are put into the
                                    // SQL text as quoted literals. The name and the five Param
                                    // values go through the six '?' placeholders at the end.
                                    string sSqlString = "INSERT INTO ApplicationItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                    sSqlString = sSqlString + "'" + item.dashboard.ToString() + "',";
                                    sSqlString = sSqlString + "'" + item.type.ToString() + "',";
                                    sSqlString = sSqlString + "'" + item.mid.ToString() + "',";
                                    sSqlString = sSqlString + "'" + item.order.ToString() + "',";
                                    sSqlString = sSqlString + "?,";
                                    sSqlString = sSqlString + "?,";
                                    sSqlString = sSqlString + "?,";
                                    sSqlString = sSqlString + "?,";
                                    sSqlString = sSqlString + "?,";
                                    sSqlString = sSqlString + "?);";
                                    TVT.AjouteDebug("TVTDashboardItemAdd:" + item.name);
                                    OleDbCommand myCommand = new OleDbCommand(sSqlString);
                                    // OleDb binds '?' placeholders by position, not by the "@..."
                                    // names. So these six Add calls must stay in the same order as
                                    // the placeholders, with name first and then Param1 to Param5.
                                    // The sizes are 255 for name and 4000 for each Param.
                                    myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = item.name;
                                    myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = item.Param1;
                                    myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = item.Param2;
                                    myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = item.Param3;
                                    myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = item.Param4;
                                    myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = item.Param5;
                                    myCommand.Connection = myODBCConnection;
                                    myCommand.ExecuteNonQuery();
                                    // Get ID
                                    sSqlString = "Select @@Identity";
                                    // The same command, and so the same connection, is reused,
                                    // because @@Identity returns the last key generated on that
                                    // connection. It must run right after the insert and before
                                    // any other insert on this connection.
                                    myCommand.CommandText = sSqlString;
                                    // ExecuteScalar returns an object, and the cast assumes the
                                    // key comes back as a boxed Int32. The new key is stored on
                                    // the item in the caller's list, so the caller sees it after
                                    // the method returns.
                                    item.compteur = (int)myCommand.ExecuteScalar();
                                    myCommand.Dispose();

                                    // Set only on the insert branch; the update branch never
                                    // changes res.
                                    res = true;
                                }
                                else
                                {
                                    // Same split as the insert: the text values are '?'
                                    // placeholders, and type, mid and order are quoted literals.
                                    // The first placeholder is name, so the parameters below start
                                    // with @name.
                                    string sSqlString = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                                    sSqlString = sSqlString + ",ApplicationItems.[type]='" + item.type.ToString() + "'";
                                    sSqlString = sSqlString + ",ApplicationItems.[mid]='" + item.mid.ToString() + "'";
                                    sSqlString = sSqlString + ",ApplicationItems.[order]='" + item.order.ToString() + "'";
                                    sSqlString = sSqlString + ",ApplicationItems.[Param1]=?";
                                    sSqlString = sSqlString + ",ApplicationItems.[Param2]=?";
                                    sSqlString = sSqlString + ",ApplicationItems.[Param3]=?";
                                    sSqlString = sSqlString + ",ApplicationItems.[Param4]=?";
                                    sSqlString = sSqlString + ",ApplicationItems.[Param5]=?";
                                    // The row is chosen only by compteur. If no row has that key,
                                    // nothing changes and no exception is raised.
                                    sSqlString = sSqlString + " WHERE ((ApplicationItems.Compteur)=" + item.compteur.ToString() + ");";
                                    // The logged text holds the '?' placeholders, not the bound
                                    // name or Param values.
                                    TVT.AjouteDebug("TVTDashboardItem:" + sSqlString);
                                    OleDbCommand myCommand = new OleDbCommand(sSqlString);
                                    myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = item.name;
                                    myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = item.Param1;
                                    myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = item.Param2;
                                    myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = item.Param3;
                                    myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = item.Param4;
                                    myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = item.Param5;
                                    myCommand.Connection = myODBCConnection;
                                    myCommand.ExecuteNonQuery();

                                    myCommand.Dispose();
                                }
                            }
                        }

                        // Deletions run only after all of ldi has been written, on the same open
                        // connection. Each statement stands alone, so if one fails, the rows
                        // already written or deleted before it stay changed.
                        if ((dashboard.ldiD != null) && (dashboard.ldiD.Count > 0))
                        {
                            for (int i = 0; i < dashboard.ldiD.Count; i++)
                            {
                                TVTDashboardItem item = dashboard.ldiD[i];
                                // Removes the single ApplicationItems row whose key is this item's
                                // compteur. An item that still has compteur 0 matches no row
                                // unless a row with key 0 exists.
                                string sSqlString = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + item.compteur.ToString() + "));";

                                // Reset Field
                                OleDbCommand myCommand = new OleDbCommand(sSqlString);
                                myCommand.Connection = myODBCConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is swallowed after its message is kept in error. Callers only
                    // see the failure through that field and the false return, and any items
                    // before the failing one keep their new compteur.
                    error = ex.Message;
                }
                finally
                {
                    // always call Close when done reading.
                    if (myODBCConnection != null)
                    {
                        // Close is called only on an open connection, then Dispose releases it in
                        // every case, including when Open itself threw.
                        if (myODBCConnection.State == ConnectionState.Open)
                            myODBCConnection.Close();
                        myODBCConnection.Dispose();
                    }
                }

                // The logged duration covers opening the connection and every statement, including
                // a run that ended in an exception.
                if (TVT.traceDuration)
                {
                    // Elapsed milliseconds, as the masked current tick minus the masked start. For
                    // example, a start of 1000 and a current value of 1250 log 250ms.
                    int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                    TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + t1.ToString() + "ms");
                }

                return res;
            
        }

        /// <summary>
        /// Deletes one item row by its key. For the OleDb path it opens a connection, runs one
        /// DELETE and closes the connection, and any failure only sets error and is logged.
        /// </summary>
        public void TVTDashboardItemDelete(int id)
        {
            TVT.AjouteDebug("TVTDashboardDelete id=" + id.ToString());
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardItemDeleteCE(id);
                    return;
                case 2:
                    TVTDashboardItemDeleteSQL(id);
                    return;
            }

            // Access
                OleDbConnection myODBCConnection = null;

            // Start time for the optional duration log at the end, masked the same way as in the
            // other methods so that it is never negative.
            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                {
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // Matches on compteur, so at most the one item with this key is removed.
                        // An id that matches no row deletes nothing and raises no error.
                        string sSqlString = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id.ToString() + "));";

                        // Reset Field
                        OleDbCommand myCommand = new OleDbCommand(sSqlString);
                        myCommand.Connection = myODBCConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Unlike the update methods, this catch also logs the message, under the
                // TVTDashboardDelete prefix.
                TVT.AjouteDebug("TVTDashboardDelete error=" + error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes every item of one dashboard in one statement, keyed on dashboard.compteur. The
        /// dashboard row itself and the in-memory ldi list are left untouched.
        /// </summary>
        public void TVTDashboardItemDeleteAll(TVTDashboard dashboard)
        {
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardItemDeleteAllCE(dashboard);
                    return;
                case 2:
                    TVTDashboardItemDeleteAllSQL(dashboard);
                    return;
            }

            // Access
            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // Matches the item rows' dashboard column against the dashboard's key. For
                        // example, a dashboard with compteur 42 loses every ApplicationItems row
                        // whose dashboard is 42.
                        string sSqlString = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur.ToString() + "));";

                        // Reset Field
                        OleDbCommand myCommand = new OleDbCommand(sSqlString);
                        myCommand.Connection = myODBCConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            catch (Exception ex)
            {
                error = ex.Message;
                // The message is logged with the TVTDashboardDelete prefix, the same as the
                // single-item delete, so the log alone cannot tell the two apart.
                TVT.AjouteDebug("TVTDashboardDelete error=" + error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one item row and writes the generated key into the passed object's compteur. The
        /// object is changed even though the method returns nothing.
        /// </summary>
        public void TVTDashboardItemAdd(TVTDashboardItem user)
        {
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardItemAddCE(user);
                    return;
                case 2:
                    TVTDashboardItemAddSQL(user);
                    return;
            }
            // Access

            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                {
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // Same column list and placeholder layout as in
                        // TVTDashboardItemsUpdateAll: four quoted literals followed by six
                        // positional '?' for name and Param1 to Param5.
                        string sSqlString = "INSERT INTO ApplicationItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                            sSqlString = sSqlString + "'" + user.dashboard.ToString() + "',";
                            sSqlString = sSqlString + "'" + user.type.ToString() + "',";
                            sSqlString = sSqlString + "'" + user.mid.ToString() + "',";
                            sSqlString = sSqlString + "'" + user.order.ToString() + "',";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?);";
                            TVT.AjouteDebug("TVTDashboardItemAdd:" + user.name);
                            OleDbCommand myCommand = new OleDbCommand(sSqlString);
                            // Added in placeholder order, because OleDb ignores the "@..." names.
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myODBCConnection;
                            myCommand.ExecuteNonQuery();
                            // Get ID
                            sSqlString = "Select @@Identity";
                            myCommand.CommandText = sSqlString;
                            // Read back on the same connection right after the insert. If the
                            // insert throws, this line is skipped and user.compteur keeps its old
                            // value.
                            user.compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemAdd: error: " + error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTDashboardItemAdd: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item in dashboard.ldi, whatever its current compteur, so an item that
        /// already has a row gets a second row and a new key. Each item's compteur is overwritten
        /// with the key of the row just inserted.
        /// </summary>
        public void TVTDashboardItemAddAll(TVTDashboard dashboard)
        {
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardItemAddAllCE(dashboard);
                    return;
                case 2:
                    TVTDashboardItemAddAllSQL(dashboard);
                    return ;
            }
            // Access

            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                {
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // No null check here: a null ldi throws when Count is read, and the catch
                        // then stores the message in error. An empty list runs no statements.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTDashboardItem user = dashboard.ldi[i];

                            string sSqlString = "INSERT INTO ApplicationItems([dashboard],[type],[mid],[order],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                            sSqlString = sSqlString + "'" + user.dashboard.ToString() + "',";
                            sSqlString = sSqlString + "'" + user.type.ToString() + "',";
                            sSqlString = sSqlString + "'" + user.mid.ToString() + "',";
                            sSqlString = sSqlString + "'" + user.order.ToString() + "',";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "?);";
                            TVT.AjouteDebug("TVTDashboardItemAdd:" + user.name);
                            OleDbCommand myCommand = new OleDbCommand(sSqlString);
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myODBCConnection;
                            myCommand.ExecuteNonQuery();
                            // Get ID
                            sSqlString = "Select @@Identity";
                            myCommand.CommandText = sSqlString;
                            // The key is stored on each list element in turn. If a later insert
                            // fails, the items before it keep their new keys and their rows stay
                            // in the table.
                            user.compteur = (int)myCommand.ExecuteScalar();
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemAdd: error: " + error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTDashboardItemAdd: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Loads all dashboards of one company, sorted by name, using the read connection string.
        /// If the company has none, it inserts one default "Master Level" dashboard and returns a
        /// list holding only that one.
        /// </summary>
        public List<TVTDashboard> getTVTDashboardList(int company_ID)
        {
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    return (getTVTDashboardListCE(company_ID));
                case 2:
                    return (getTVTDashboardListSQL(company_ID));
            }

            // Liste des users
            List<TVTDashboard> users = new List<TVTDashboard>();
            // The list is created before the try, so the caller always gets a list. After an
            // exception it holds the rows read before the failure, or nothing.
            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionStringRead);
                {
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // SELECT * is read back by position below, so the mapping depends on the
                        // Applications column order. Position 0 is compteur, 1 company_ID, 2 name,
                        // 3 Bdds, 4 level, 5 to 9 are Param1 to Param5, and 10 is dirType.
                        string sSqlString = "SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID.ToString() + ") ORDER BY Applications.name;";
                        // recupere le driver
                        OleDbCommand myCommand = new OleDbCommand(sSqlString);
                        myCommand.Connection = myODBCConnection;
                        OleDbDataReader result = myCommand.ExecuteReader();
                        // Each column is copied only when it is not DBNull; a null column leaves
                        // the field at whatever the new TVTDashboard holds by default.
                        while (result.Read())
                        {
                            TVTDashboard user = new TVTDashboard();
                            // recupere le numero
                            if (!result.IsDBNull(0))
                            {
                                // GetInt32 does not convert types, so the key and the other
                                // integer columns must be stored as 32-bit integers, or the read
                                // throws and the catch ends the loop.
                                user.compteur = result.GetInt32(0);
                            }

                            // recupere le company
                            if (!result.IsDBNull(1))
                            {
                                user.company_ID = result.GetInt32(1);
                            }

                            if (!result.IsDBNull(2))
                            {
                                user.name = result.GetString(2);
                            }

                            if (!result.IsDBNull(3))
                            {
                                user.Bdds = result.GetString(3);
                            }

                           
                            if (!result.IsDBNull(4))
                            {
                                user.level = result.GetInt32(4);
                            }
 
                            if (!result.IsDBNull(5))
                            {
                                user.Param1 = result.GetString(5);
                            }

                            if (!result.IsDBNull(6))
                            {
                                user.Param2 = result.GetString(6);
                            }

                            if (!result.IsDBNull(7))
                            {
                                user.Param3 = result.GetString(7);
                            }


                            if (!result.IsDBNull(8))
                            {
                                user.Param4 = result.GetString(8);
                            }

                            if (!result.IsDBNull(9))
                            {
                                user.Param5 = result.GetString(9);
                            }

                            if (!result.IsDBNull(10))
                            {
                                user.dirType = result.GetInt32(10);
                            }

                            users.Add(user);

                        }
                        // The reader is closed before the insert below reuses myCommand and the
                        // connection.
                        result.Close();
                        result.Dispose();

                        // Only a company with no Applications rows at all gets the default row.
                        // For example, company 7 with no rows gets a row named "Master Level" with
                        // level 0, dirType 1 and company_ID 7. The list then has one entry whose
                        // compteur is that row's new key.
                        if (users.Count == 0)
                        {
                            // This insert runs on the connection opened with
                            // myConnectionStringRead, the one used for the select above.
                            sSqlString = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";
                            sSqlString = sSqlString + "?,";
                            sSqlString = sSqlString + "'0',";
                            sSqlString = sSqlString + "'1',";
                            sSqlString = sSqlString + "'" + company_ID.ToString() + "');";
                            myCommand = new OleDbCommand(sSqlString);
                            // The single '?' is the name, bound here with a size of 50 rather than
                            // the 255 used by the other methods.
                            myCommand.Parameters.Add("@name", OleDbType.Char, 50).Value = "Master Level" ;
                            myCommand.Connection = myODBCConnection;
                            myCommand.ExecuteNonQuery();
                            // Get ID
                            sSqlString = "Select @@Identity";
                            myCommand.CommandText = sSqlString;
                            TVTDashboard user = new TVTDashboard();
                            // Read on the same connection right after the insert, so that it
                            // returns the key of the default row just created.
                            user.compteur = (int)myCommand.ExecuteScalar();
                            user.level = 0;
                            user.name = "Master Level";
                            user.dirType = 1;
                            user.company_ID = company_ID;
                            users.Add(user);
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the message is both stored and logged without a prefix, and the
                // partial list is still returned below.
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + t1.ToString() + "ms");
            }

            // Retourne les users trouves
            return users;
        }

        /// <summary>
        /// Writes one Applications row, chosen by the dashboard's compteur. The level and dirType
        /// values are quoted literals, and name, Bdds and Param1 to Param5 are seven positional
        /// parameters. company_ID is not written, so a dashboard cannot move to another company
        /// through this method.
        /// </summary>
        public void TVTDashboardUpdate(TVTDashboard user)
        {
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardUpdateCE(user);
                    return;
                case 2:
                    TVTDashboardUpdateSQL(user);
                    return;
            }

            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // The first two placeholders are name and Bdds, so @name and @Bdds must be
                        // the first two parameters added below.
                        string sSqlString = "UPDATE Applications SET Applications.[name]=?,Applications.[Bdds]=?";
                        sSqlString = sSqlString + ",Applications.[Level]='" + user.level.ToString() + "'";
                        sSqlString = sSqlString + ",Applications.[dirType]='" + user.dirType.ToString() + "'";
                        sSqlString = sSqlString + ",Applications.[Param1]=?";
                        sSqlString = sSqlString + ",Applications.[Param2]=?";
                        sSqlString = sSqlString + ",Applications.[Param3]=?";
                        sSqlString = sSqlString + ",Applications.[Param4]=?";
                        sSqlString = sSqlString + ",Applications.[Param5]=?";
                        // A compteur with no matching row, such as 0 for a dashboard never
                        // inserted, updates nothing and raises no error.
                        sSqlString = sSqlString + " WHERE ((Applications.Compteur)=" + user.compteur.ToString() + ");";
                        TVT.AjouteDebug("TVTDashboard:" + sSqlString);
                        OleDbCommand myCommand = new OleDbCommand(sSqlString);
                            // The seven Add calls follow the placeholder order name, Bdds, Param1
                            // to Param5; reordering them would write the values into the wrong
                            // columns.
                            myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                            myCommand.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                            myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                            myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                            myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                            myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                            myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                            myCommand.Connection = myODBCConnection;
                            myCommand.ExecuteNonQuery();

                            myCommand.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    // The message is stored but not logged here, unlike the add and delete
                    // methods. TVTDashboardItemsUpdateAll still goes on with its items after a
                    // failure here.
                    error = ex.Message;
                }
                finally
                {
                    // always call Close when done reading.
                    if (myODBCConnection != null)
                    {
                        if (myODBCConnection.State == ConnectionState.Open)
                            myODBCConnection.Close();
                        myODBCConnection.Dispose();
                    }
                }

                if (TVT.traceDuration)
                {
                    int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                    TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + t1.ToString() + "ms");
                }
        }

        /// <summary>
        /// Deletes one dashboard on a connection that the caller has already opened. It takes no
        /// connection handling or exception handling of its own, so any failure goes up to the
        /// caller. When dirType is 1, it first deletes, depth first, every dashboard whose level
        /// equals this id, then this dashboard's items, then its row. It relies on the level links
        /// never forming a loop back to an id already being deleted.
        /// </summary>
        public void TVTDashboardDelete1(ref OleDbConnection myConnection, int id, int dirType)
        {
            string sSqlString;
            // Only a dirType of 1 follows child dashboards. Any other value removes just this
            // dashboard's items and row, and leaves rows whose level points to it in place.
            if (dirType == 1)
            {
                List<int> dashboards = new List<int>();
                // Rows whose level column equals id are the children of this dashboard. Only
                // position 0, the key, is read from each of them.
                sSqlString = "SELECT * FROM Applications WHERE ((Applications.level)=" + id.ToString() + ");";
                // recupere le driver
                OleDbCommand myCommand = new OleDbCommand(sSqlString);
                myCommand.Connection = myConnection;
                OleDbDataReader result = myCommand.ExecuteReader();
                while (result.Read())
                {
                    int d_id = 0;
                    // recupere le numero
                    if (!result.IsDBNull(0))
                    {
                        d_id = result.GetInt32(0);
                    }
                    // A null or zero key is skipped, so no recursive call is made for id 0.
                    if (d_id != 0)
                    {
                        dashboards.Add(d_id);
                    }
                }
                // The reader is fully read and closed before the recursion, because the recursive
                // calls run more commands on this same connection.
                result.Close();
                result.Dispose();

                // Each child is deleted with the same dirType before its parent. For example, with
                // 8 a child of 5 and 12 a child of 8, deleting 5 removes 12, then 8, then 5, each
                // with its items first.
                for (int i = 0; i < dashboards.Count; i++)
                {
                    TVTDashboardDelete1(ref myConnection, dashboards[i], dirType);
                }
            }
            
            // The items go before the dashboard row, in the same order as in
            // TVTDashboardItemDeleteAll.
            sSqlString = "DELETE * FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id.ToString() + "));";

            // Reset Field
            OleDbCommand myCommand1 = new OleDbCommand(sSqlString);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
            
            // Last step for this id: its own Applications row. By then every descendant, when
            // dirType is 1, and every item of this id have already been deleted.
            sSqlString = "DELETE * FROM Applications WHERE (((Applications.compteur)=" + id.ToString() + "));";

            // Reset Field
            myCommand1 = new OleDbCommand(sSqlString);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
        }

        /// <summary>
        /// Public entry point for deleting a dashboard and, when dirType is 1, its descendants. In
        /// the OleDb path it opens one connection, lets TVTDashboardDelete1 do the work, and
        /// catches any failure from any depth of the recursion.
        /// </summary>
        public void TVTDashboardDelete(int id, int dirType)
        {
            TVT.AjouteDebug("TVTDashboardDelete id=" + id.ToString());
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardDeleteCE(id, dirType);
                    return;
                case 2:
                    TVTDashboardDeleteSQL(id, dirType);
                    return;
            }

            // Access
            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // Every level of the recursion shares this one open connection through the
                        // ref argument. There is no transaction around it, so rows deleted before
                        // a failure stay deleted.
                        TVTDashboardDelete1(ref myODBCConnection, id, dirType);
                    }
                }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardDelete error=" + error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one Applications row and writes its generated key into user.compteur. The
        /// company comes from the company_ID argument, not from the object, and the method does not
        /// copy it into user.company_ID.
        /// </summary>
        public void TVTDashboardAdd(TVTDashboard user, int company_ID)
        {
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    TVTDashboardAddCE(user,company_ID);
                    return; 
                case 2:
                    TVTDashboardAddSQL(user, company_ID);
                    return;
            }
            // Access

            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionString);
                {
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // Ten columns: company_ID, level and dirType are quoted literals, and the
                        // seven text columns are '?' placeholders in the order name, Bdds, Param1
                        // to Param5.
                        string sSqlString = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        sSqlString = sSqlString + "'" + company_ID.ToString() + "',";
                        sSqlString = sSqlString + "?,";
                        sSqlString = sSqlString + "?,";
                        sSqlString = sSqlString + "'" + user.level.ToString() + "',";
                        sSqlString = sSqlString + "'" + user.dirType.ToString() + "',";
                        sSqlString = sSqlString + "?,";
                        sSqlString = sSqlString + "?,";
                        sSqlString = sSqlString + "?,";
                        sSqlString = sSqlString + "?,";
                        sSqlString = sSqlString + "?);";
                        TVT.AjouteDebug("TVTDashboardAdd:" + user.name);
                        OleDbCommand myCommand = new OleDbCommand(sSqlString);
                        // Added in that same placeholder order, since OleDb binds by position.
                        myCommand.Parameters.Add("@name", OleDbType.Char, 255).Value = user.name;
                        myCommand.Parameters.Add("@Bdds", OleDbType.Char, 255).Value = user.Bdds;
                        myCommand.Parameters.Add("@Param1", OleDbType.Char, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", OleDbType.Char, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", OleDbType.Char, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", OleDbType.Char, 4000).Value = user.Param4;
                        myCommand.Parameters.Add("@Param5", OleDbType.Char, 4000).Value = user.Param5;
                        myCommand.Connection = myODBCConnection;
                        myCommand.ExecuteNonQuery();
                        // Get ID
                        sSqlString = "Select @@Identity";
                        myCommand.CommandText = sSqlString;
                        // Read on the same connection right after the insert. A failed insert
                        // skips this line, so user.compteur is not changed.
                        user.compteur = (int)myCommand.ExecuteScalar();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardAdd: error: " + error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + t1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Reads every Licences row whose level equals the given value, using the read connection
        /// string. Unlike getTVTDashboardList, it adds no default row, so no match or a failure
        /// gives an empty or partial list.
        /// </summary>
        public List<TVTLicenceItem> getTVTLicenceItemList(int dashboard)
        {
            // Type de la base de données
            switch (TVT.typeDB)
            {
                case 1:
                    return (getTVTLicenceItemListCE(dashboard));
                case 2:
                    return (getTVTLicenceItemListSQL(dashboard));
            }

            // Liste des users
            List<TVTLicenceItem> users = new List<TVTLicenceItem>();
            OleDbConnection myODBCConnection = null;

            int t0 = Environment.TickCount & Int32.MaxValue;

            try
            {
                // SQL
                myODBCConnection = new OleDbConnection(myConnectionStringRead);
                {
                    if (myODBCConnection != null)
                    {
                        // Open ODBC connection
                        myODBCConnection.Open();

                        // There is no ORDER BY, so the rows come back in whatever order the
                        // provider returns them.
                        string sSqlString = "SELECT * FROM Licences WHERE ((Licences.level)=" + dashboard.ToString() + ");";
                        // recupere le driver
                        OleDbCommand myCommand = new OleDbCommand(sSqlString);
                        myCommand.Connection = myODBCConnection;
                        OleDbDataReader result = myCommand.ExecuteReader();
                        // Positions are read as 0 compteur, 1 level, 2 name and 3 to 5 Param1 to
                        // Param3, so this mapping depends on the Licences column order. Null
                        // columns are skipped and keep their default values.
                        while (result.Read())
                        {
                            TVTLicenceItem user = new TVTLicenceItem();
                            // recupere le numero
                            if (!result.IsDBNull(0))
                            {
                                user.compteur = result.GetInt32(0);
                            }

                            if (!result.IsDBNull(1))
                            {
                                user.level = result.GetInt32(1);
                            }

                            if (!result.IsDBNull(2))
                            {
                                user.name = result.GetString(2);
                            }

                            if (!result.IsDBNull(3))
                            {
                                user.Param1 = result.GetString(3);
                            }

                            if (!result.IsDBNull(4))
                            {
                                user.Param2 = result.GetString(4);
                            }

                            if (!result.IsDBNull(5))
                            {
                                user.Param3 = result.GetString(5);
                            }


                            users.Add(user);

                        }
                        result.Close();
                        result.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is stored and logged, and the rows read before the failure are still
                // returned below.
                error = ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // always call Close when done reading.
                if (myODBCConnection != null)
                {
                    if (myODBCConnection.State == ConnectionState.Open)
                        myODBCConnection.Close();
                    myODBCConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int t1 = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("getTVTLicenceList: duration of SQL: " + t1.ToString() + "ms");
            }

            // Retourne les users trouves
            return users;
        }
    }
}
