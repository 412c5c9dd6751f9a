/*
 * Reads and writes three SQL Server tables through SqlClient: dashboards in Applications,
 * dashboard items in ApplicationItems, and licence rows in Licences. Each method except
 * TELREVEXDashboardDelete1SQL opens its own connection, with myConnectionStringRead for the list
 * queries and myConnectionString for writes, and closes it in its finally block. Failures never
 * reach the caller: the message goes into the shared error field, and most methods also log it
 * through TELREVEX.AjouteDebug, so a caller sees only an empty, partial or unchanged result.
 * Insert methods read the generated key back into compteur, and later update and delete calls use
 * that key to target the same row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the items of one dashboard, ordered by their order1 column. Rows are mapped to
        /// objects by column position, not by column name. On any exception the method returns the
        /// items read before the failure, which may be none.
        /// </summary>
        public List<TELREVEXDashboardItem> getTELREVEXDashboardItemListSQL(int dashboard)
        {
            List<TELREVEXDashboardItem> log = new List<TELREVEXDashboardItem>();
            // Masking with Int32.MaxValue clears the sign bit, so both timer readings fall between
            // 0 and Int32.MaxValue before they are subtracted at the end.
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;
            try
            {
                // This is a read, so it uses the read connection string rather than
                // myConnectionString, which all the write methods use.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The dashboard id is an int, so its ToString output holds only digits and an
                    // optional minus sign.
                    string teststr = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard.ToString() + ") ORDER BY ApplicationItems.order1;";
                    SqlCommand myCommand = new SqlCommand(teststr);
                    myCommand.Connection = myConnection;
                    // The query uses SELECT *, and the reader is indexed by ordinal. The table's
                    // column order must therefore stay compteur, dashboard, type1, mid, order1,
                    // name, Param1 to Param5. Adding or reordering columns would shift every field
                    // below.
                    SqlDataReader dataReader = myCommand.ExecuteReader();
                    while (dataReader.Read())
                    {
                        TELREVEXDashboardItem user = new TELREVEXDashboardItem();

                        // A NULL column is skipped, so the matching field keeps whatever value a
                        // new TELREVEXDashboardItem starts with.
                        if (!dataReader.IsDBNull(0))
                            user.compteur = dataReader.GetInt32(0);

                        if (!dataReader.IsDBNull(1))
                            user.dashboard = dataReader.GetInt32(1);

                        if (!dataReader.IsDBNull(2))
                            user.type = dataReader.GetInt32(2);

                        if (!dataReader.IsDBNull(3))
                            user.mid = dataReader.GetInt32(3);

                        if (!dataReader.IsDBNull(4))
                            user.order = dataReader.GetInt32(4);

                        if (!dataReader.IsDBNull(5))
                            user.name = dataReader.GetString(5);

                        if (!dataReader.IsDBNull(6))
                            user.Param1 = dataReader.GetString(6);

                        if (!dataReader.IsDBNull(7))
                            user.Param2 = dataReader.GetString(7);

                        if (!dataReader.IsDBNull(8))
                            user.Param3 = dataReader.GetString(8);

                        if (!dataReader.IsDBNull(9))
                            user.Param4 = dataReader.GetString(9);

                        if (!dataReader.IsDBNull(10))
                            user.Param5 = dataReader.GetString(10);

                        // A fresh object is built for every row, so no field values carry over
                        // from the previous row.
                        log.Add(user);
                    }
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // Only the message is kept in the shared error field, which later failing calls
                // overwrite. Rows already added to log are still returned.
                error = e.Message;
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: error=" + error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    // The state check avoids closing a connection whose Open call failed. Dispose
                    // runs in every case once the object exists.
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                // Example: a start reading of 1000 and an end reading of 1250 log a duration of
                // 250ms. The measurement covers opening the connection, the query and the reading
                // of the rows.
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: duration of SQL: " + duration.ToString() + "ms");
            }
            // The list is never null. An empty list means either no items were found or the query
            // failed, and only the error field tells the two apart.
            return log;
        }


        /// <summary>
        /// Writes every editable column of one existing ApplicationItems row, picked by
        /// user.compteur. The dashboard column is not changed, so this cannot move an item to
        /// another dashboard.
        /// </summary>
        public void TELREVEXDashboardItemsUpdateSQL(TELREVEXDashboardItem user)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                // Writes use myConnectionString, the same connection string as the other update,
                // insert and delete methods here.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Text columns go through parameters, while type, mid and order are ints
                    // written as quoted literals. SQL Server converts those quoted literals to the
                    // column types when the statement runs.
                    cmd = "UPDATE ApplicationItems SET ApplicationItems.[name]=@name";
                    cmd += ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                    cmd += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                    cmd += ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                    cmd += ",ApplicationItems.[Param1]=@Param1";
                    cmd += ",ApplicationItems.[Param2]=@Param2";
                    cmd += ",ApplicationItems.[Param3]=@Param3";
                    cmd += ",ApplicationItems.[Param4]=@Param4";
                    cmd += ",ApplicationItems.[Param5]=@Param5";
                    // If compteur matches no row, the UPDATE affects nothing and raises no error.
                    // A compteur of 0 from a never-inserted item therefore changes nothing.
                    cmd += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                    // The logged text shows parameter names such as @name, not the values bound to
                    // them below.
                    TELREVEX.AjouteDebug("TELREVEXDashboardItemUpdate:" + cmd);
                    SqlCommand myCommand = new SqlCommand(cmd);

                    // The parameter sizes cap name at 255 characters and each Param at 4000.
                    // SqlClient sends at most that many characters for a sized variable-length
                    // parameter.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;

                    // The command must have its connection set before this call. It runs in
                    // autocommit, so the row is stored as soon as the call returns.
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                // On failure the row stays as it was, or as far as the single UPDATE got. The
                // caller learns of it only through the error field and the debug log.
                error = e.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate error:" + error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Update all entities in table 'ApplicationItems' for current dashboard
        /// Entities with compteur==0 in ldi are inserted, the others in ldi are updated
        /// and entities in ldiD are deleted
        /// </summary>
        /// <param name="dashboard"></param>
        /// <returns>true if at least one entity was inserted</returns>
        public bool TELREVEXDashboardItemsUpdateAllSQL(TELREVEXDashboard dashboard)
        {
            // One connection serves every statement in this method, and the statements run one by
            // one without a transaction.
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;
            // This becomes true after the first successful insert and never goes back to false,
            // even if a later statement fails.
            bool newItem = false;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // A null or empty ldi simply skips to the delete step.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TELREVEXDashboardItem user = dashboard.ldi[i];
                            // The compteur value decides the action: 0 means the item has no row
                            // yet, anything else is treated as an existing key. After its insert
                            // an item carries its new key, so a second call on the same dashboard
                            // updates it instead of inserting it again.
                            if (user.compteur == 0)
                            {
                                cmd = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                // The item's own dashboard field is written, not the compteur of
                                // the dashboard argument. Callers must set user.dashboard before
                                // saving a new item.
                                cmd += "'" + user.dashboard.ToString() + "',";
                                cmd += "'" + user.type.ToString() + "',";
                                cmd += "'" + user.mid.ToString() + "',";
                                cmd += "'" + user.order.ToString() + "',";
                                cmd += "@name,";
                                cmd += "@Param1,";
                                cmd += "@Param2,";
                                cmd += "@Param3,";
                                cmd += "@Param4,";
                                cmd += "@Param5);";
                                SqlCommand myCommand = new SqlCommand(cmd);
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                // @@Identity is read on the same open connection straight after
                                // the INSERT, which is why the command text is swapped rather than
                                // a new connection opened. ExecuteScalar returns it as a decimal,
                                // and Convert.ToInt32 turns it into the int key.
                                cmd = "Select @@Identity";
                                myCommand.CommandText = cmd;
                                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();
                                newItem = true;
                            }
                            else
                            {
                                // This branch builds the same statement as
                                // TELREVEXDashboardItemsUpdateSQL but runs it on the shared
                                // connection.
                                cmd = "UPDATE ApplicationItems SET ApplicationItems.[name]=@name";
                                cmd += ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                                cmd += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                                cmd += ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                                cmd += ",ApplicationItems.[Param1]=@Param1";
                                cmd += ",ApplicationItems.[Param2]=@Param2";
                                cmd += ",ApplicationItems.[Param3]=@Param3";
                                cmd += ",ApplicationItems.[Param4]=@Param4";
                                cmd += ",ApplicationItems.[Param5]=@Param5";
                                cmd += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                                TELREVEX.AjouteDebug("TELREVEXDashboardItemUpdate:" + cmd);
                                SqlCommand myCommand = new SqlCommand(cmd);

                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates. An item listed in both ldi and
                    // ldiD is therefore written first and then removed.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TELREVEXDashboardItem user = dashboard.ldiD[i];
                            // Each deleted item is found only by its compteur. An entry with
                            // compteur 0 matches no existing key and deletes nothing.
                            cmd = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + user.compteur.ToString() + "));";
                            SqlCommand myCommand = new SqlCommand(cmd);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // An exception stops the loop where it happened. Rows written before it stay in
                // the table, and the method still returns the newItem value reached so far.
                error = e.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardItemsUpdateAllCE error:" + error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
            // True tells the caller that some items in ldi received new compteur values during
            // this call.
            return (newItem);
        }


        /// <summary>
        /// Deletes one ApplicationItems row by key. Unlike the other writers, it stores a failure
        /// in the error field but writes nothing to the debug log.
        /// </summary>
        public void TELREVEXDashboardItemDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A key that matches no row deletes nothing and raises no error.
                    cmd = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(cmd);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Removes every item of the given dashboard in one statement. The dashboard's compteur is
        /// matched against the items' dashboard column, and the Applications row itself is left in
        /// place.
        /// </summary>
        public void TELREVEXDashboardItemDeleteAllSQL(TELREVEXDashboard dashboard)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only dashboard.compteur is read from the argument, so an unsaved dashboard
                    // with compteur 0 deletes only items whose dashboard column is 0.
                    cmd = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(cmd);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts one item and writes its generated key back into user.compteur. The caller's
        /// object can then be passed to the update or delete methods.
        /// </summary>
        public void TELREVEXDashboardItemAddSQL(TELREVEXDashboardItem user)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    cmd = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The row is attached to whatever user.dashboard holds at the time of the
                    // call.
                    cmd += "'" + user.dashboard.ToString() + "',";
                    cmd += "'" + user.type.ToString() + "',";
                    cmd += "'" + user.mid.ToString() + "',";
                    cmd += "'" + user.order.ToString() + "',";
                    cmd += "@name,";
                    cmd += "@Param1,";
                    cmd += "@Param2,";
                    cmd += "@Param3,";
                    cmd += "@Param4,";
                    cmd += "@Param5);";
                    SqlCommand myCommand = new SqlCommand(cmd);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The identity is fetched on the same connection as the INSERT, before the
                    // connection closes in the finally block.
                    cmd = "Select @@Identity";
                    myCommand.CommandText = cmd;
                    // If the insert throws, this line is never reached and compteur keeps its
                    // previous value.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: error:" + error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts every item in dashboard.ldi as a new row, whatever its current compteur. It is
        /// meant for items that have no rows yet, for example copies of another dashboard's items.
        /// </summary>
        public void TELREVEXDashboardItemAddAllSQL(TELREVEXDashboard dashboard)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // ldi is not checked for null here. A null list raises an exception that only
                    // ends up in the error field, and nothing is inserted.
                    for (int idx = 0; idx < dashboard.ldi.Count; idx++)
                    {
                        TELREVEXDashboardItem user = dashboard.ldi[idx];
                        cmd = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        cmd += "'" + user.dashboard.ToString() + "',";
                        cmd += "'" + user.type.ToString() + "',";
                        cmd += "'" + user.mid.ToString() + "',";
                        cmd += "'" + user.order.ToString() + "',";
                        cmd += "@name,";
                        cmd += "@Param1,";
                        cmd += "@Param2,";
                        cmd += "@Param3,";
                        cmd += "@Param4,";
                        cmd += "@Param5);";
                        SqlCommand myCommand = new SqlCommand(cmd);
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        cmd = "Select @@Identity";
                        myCommand.CommandText = cmd;
                        // Each item gets its own key before the next insert starts. A failure
                        // partway leaves the earlier items saved, with their keys filled in.
                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns the dashboards of one company, ordered by name. If the company has none, it
        /// first creates a single master-level dashboard, so a successful call never returns an
        /// empty list.
        /// </summary>
        public List<TELREVEXDashboard> getTELREVEXDashboardListSQL(int company_ID)
        {
            List<TELREVEXDashboard> log = new List<TELREVEXDashboard>();
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;

            try
            {
                // The listing uses the read connection string. The master-level insert below
                // switches to the write string.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is an int, so the concatenated text holds only digits and an
                    // optional minus sign.
                    string teststr = "SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID.ToString() + ") ORDER BY Applications.name;";
                    SqlCommand myCommand = new SqlCommand(teststr);
                    myCommand.Connection = myConnection;
                    // Columns are read by position, so the Applications table must keep the order
                    // compteur, company_ID, name, Bdds, level, Param1 to Param5, dirType.
                    SqlDataReader dataReader = myCommand.ExecuteReader();
                    while (dataReader.Read())
                    {
                        TELREVEXDashboard user = new TELREVEXDashboard();

                        if (!dataReader.IsDBNull(0))
                            user.compteur = dataReader.GetInt32(0);

                        if (!dataReader.IsDBNull(1))
                            user.company_ID = dataReader.GetInt32(1);

                        if (!dataReader.IsDBNull(2))
                            user.name = dataReader.GetString(2);

                        if (!dataReader.IsDBNull(3))
                            user.Bdds = dataReader.GetString(3);

                        if (!dataReader.IsDBNull(4))
                            user.level = dataReader.GetInt32(4);

                        if (!dataReader.IsDBNull(5))
                            user.Param1 = dataReader.GetString(5);

                        if (!dataReader.IsDBNull(6))
                            user.Param2 = dataReader.GetString(6);

                        if (!dataReader.IsDBNull(7))
                            user.Param3 = dataReader.GetString(7);

                        if (!dataReader.IsDBNull(8))
                            user.Param4 = dataReader.GetString(8);

                        if (!dataReader.IsDBNull(9))
                            user.Param5 = dataReader.GetString(9);

                        if (!dataReader.IsDBNull(10))
                            user.dirType = dataReader.GetInt32(10);

                        // Rows that contain NULLs are still returned, with their unset fields at
                        // the TELREVEXDashboard defaults.
                        log.Add(user);
                    }
                    dataReader.Close();
                    dataReader.Dispose();
                    // The list is empty here only when the SELECT found no rows, because an
                    // exception before this point jumps straight to the catch block.
                    if (log.Count == 0)
                    {
                        // Create master level
                        if (myConnection.State == ConnectionState.Open)
                        {
                            // The read connection is closed and disposed before myConnection is
                            // reassigned. The finally block then only has to release the second
                            // connection.
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {

                            myConnection.Open();
                            // Only name, level, dirType and company_ID are given. Bdds and the
                            // Param columns are left to the table's defaults.
                            string teststr2 = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";
                            teststr2 += "@name,";
                            // Level 0 marks the new dashboard as a root, and dirType 1 lets
                            // TELREVEXDashboardDelete1SQL walk its children when it is deleted.
                            teststr2 += "'0',";
                            teststr2 += "'1',";
                            teststr2 += "'" + company_ID.ToString() + "');";
                            SqlCommand myCommand2 = new SqlCommand(teststr2);
                            // The name parameter is sized 50 here, against 255 in the update and
                            // add methods. The fixed text is well under either limit.
                            myCommand2.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            myCommand2.Connection = myConnection;
                            myCommand2.ExecuteNonQuery();
                            teststr2 = "Select @@Identity";
                            myCommand2.CommandText = teststr2;
                            TELREVEXDashboard newdash = new TELREVEXDashboard();
                            // The returned object is built in memory from the same constants the
                            // INSERT used, plus the key read from @@Identity. The table is not
                            // read a second time.
                            newdash.compteur = Convert.ToInt32(myCommand2.ExecuteScalar());
                            newdash.level = 0;
                            newdash.dirType = 1;
                            newdash.name = "Master Level";
                            newdash.company_ID = company_ID;
                            log.Add(newdash);
                            myCommand2.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the list holds whatever was read so far. If the failure happens
                // during master creation, a row may exist in the table that is missing from the
                // list.
                error = e.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: duration of SQL: " + duration.ToString() + "ms");
            }
            return log;
        }


        /// <summary>
        /// Overwrites the editable columns of one Applications row, found by user.compteur.
        /// company_ID is not in the SET list, so a dashboard cannot move to another company this
        /// way.
        /// </summary>
        public void TELREVEXDashboardUpdateSQL(TELREVEXDashboard user)
        {
            // This logs the raw Param2 value before any connection is opened, whether or not the
            // update then succeeds.
            TELREVEX.AjouteDebug("TELREVEXDashboardUpdate user.Param2=" + user.Param2);
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // name and Bdds are bound as parameters of up to 255 characters, while level
                    // and dirType are written as quoted int literals.
                    cmd = "UPDATE Applications SET Applications.[name]=@name,Applications.[Bdds]=@Bdds";
                    cmd += ",Applications.[Level]='" + user.level.ToString() + "'";
                    cmd += ",Applications.[dirType]='" + user.dirType.ToString() + "'";
                    cmd += ",Applications.[Param1]=@Param1";
                    cmd += ",Applications.[Param2]=@Param2";
                    cmd += ",Applications.[Param3]=@Param3";
                    cmd += ",Applications.[Param4]=@Param4";
                    cmd += ",Applications.[Param5]=@Param5";
                    // A compteur with no matching row updates nothing and raises no error.
                    cmd += " WHERE ((Applications.Compteur)=" + user.compteur.ToString() + ");";
                    TELREVEX.AjouteDebug("TELREVEXDashboardUpdate:" + cmd);
                    SqlCommand myCommand = new SqlCommand(cmd);

                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }
            catch (Exception e)
            {
                error = e.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: error:" + error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes one dashboard, its items and, when dirType is 1, every descendant dashboard
        /// found through the level column. It has no try block: exceptions go to the caller, and
        /// the caller must pass an already open connection. The method never reassigns the
        /// connection, so the caller's variable still holds the same object afterwards.
        /// </summary>
        public void TELREVEXDashboardDelete1SQL(ref SqlConnection myConnection, int id, int dirType)
        {
            string teststr = "";
            // Only dirType 1 walks the children. Any other value deletes just this dashboard and
            // its items. The same dirType is passed down to each child, whatever the child's own
            // dirType column holds.
            if (dirType == 1)
            {
                // Child ids are collected first and deleted only after the reader is closed.
                // Without MARS, a SqlConnection cannot run another command while a data reader is
                // open on it.
                List<int> listIds = new List<int>();

                // Children are found by their level column holding the parent's Compteur. Level 0
                // therefore marks a root, as in the master level created by
                // getTELREVEXDashboardListSQL.
                teststr = "SELECT * FROM Applications WHERE ((Applications.level)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(teststr);
                myCommand.Connection = myConnection;
                SqlDataReader dataReader = myCommand.ExecuteReader();
                while (dataReader.Read())
                {
                    int compteur = 0;
                    if (!dataReader.IsDBNull(0))
                        compteur = dataReader.GetInt32(0);
                    // A compteur of 0, whether stored or left at the default by a NULL, is
                    // skipped. Recursing on id 0 would select every row whose level is 0, which
                    // means every root dashboard.
                    if (compteur != 0)
                    {
                        listIds.Add(compteur);
                    }
                }
                dataReader.Close();
                dataReader.Dispose();
                // Children are deleted depth first, before their parent. Example: if 7 has level 5
                // and 9 has level 7, deleting 5 deletes 9, then 7, then 5. The level links must
                // form a tree, because a row whose level leads back to itself or to an ancestor
                // would make the recursion run without end.
                for (int i = 0; i < listIds.Count; i++)
                {
                    TELREVEXDashboardDelete1SQL(ref myConnection, listIds[i], dirType);
                }
            }
            // Items go before the Applications row itself. This method never reads from
            // ApplicationItems, so the order only matters if the database ties items to their
            // dashboard.
            teststr = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id.ToString() + "));";
            SqlCommand myCommand4 = new SqlCommand(teststr);
            myCommand4.Connection = myConnection;
            myCommand4.ExecuteNonQuery();
            myCommand4.Dispose();
            // A failure in any earlier statement stops the whole walk, leaving whatever was
            // already deleted deleted. There is no transaction to undo it.
            teststr = "DELETE FROM Applications WHERE (((Applications.Compteur)=" + id.ToString() + "));";
            SqlCommand myCommand1 = new SqlCommand(teststr);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
        }
        /// <summary>
        /// Opens one write connection and runs the recursive delete on it, so the whole tree is
        /// removed through a single connection.
        /// </summary>
        public void TELREVEXDashboardDeleteSQL(int id, int dirType)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Any exception from any depth of the recursion ends up in the catch block
                    // below. Nothing is written to the debug log in that case.
                    TELREVEXDashboardDelete1SQL(ref myConnection, id, dirType);
                }

            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts a new dashboard and writes its generated key into user.compteur, so the same
        /// object can be updated or deleted later.
        /// </summary>
        public void TELREVEXDashboardAddSQL(TELREVEXDashboard user, int company_ID)
        {
            SqlConnection myConnection = null;
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            String cmd;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();
                    cmd = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The company comes from the company_ID argument, not from user.company_ID,
                    // and the object's company_ID field is not updated to match.
                    cmd += "'" + company_ID.ToString() + "',";
                    cmd += "@name,";
                    cmd += "@Bdds,";
                    cmd += "'" + user.level.ToString() + "',";
                    cmd += "'" + user.dirType.ToString() + "',";
                    cmd += "@Param1,";
                    cmd += "@Param2,";
                    cmd += "@Param3,";
                    cmd += "@Param4,";
                    cmd += "@Param5);";
                    SqlCommand myCommand = new SqlCommand(cmd);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    cmd = "Select @@Identity";
                    myCommand.CommandText = cmd;
                    // On failure this line is not reached, so compteur keeps its old value,
                    // usually 0 for a new object.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }



        /// <summary>
        /// Returns the Licences rows whose level equals the given dashboard id, in no stated order,
        /// since the query has no ORDER BY.
        /// </summary>
        public List<TELREVEXLicenceItem> getTELREVEXLicenceItemListSQL(int dashboard)
        {
            List<TELREVEXLicenceItem> log = new List<TELREVEXLicenceItem>();
            int iTimerSQL = Environment.TickCount & Int32.MaxValue;
            SqlConnection myConnection = null;
            TELREVEX.AjouteDebug("getTELREVEXLicenceItemListCE:" + dashboard.ToString());
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The dashboard argument is compared against the Licences level column.
                    string teststr = "SELECT * FROM Licences WHERE ((Licences.level)=" + dashboard.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(teststr);
                    myCommand.Connection = myConnection;
                    // Columns are read by position: compteur, level, name, Param1, Param2, Param3.
                    // Any columns after the sixth are ignored.
                    SqlDataReader dataReader = myCommand.ExecuteReader();
                    while (dataReader.Read())
                    {
                        TELREVEXLicenceItem user = new TELREVEXLicenceItem();

                        if (!dataReader.IsDBNull(0))
                            user.compteur = dataReader.GetInt32(0);

                        if (!dataReader.IsDBNull(1))
                            user.level = dataReader.GetInt32(1);

                        if (!dataReader.IsDBNull(2))
                            user.name = dataReader.GetString(2);

                        if (!dataReader.IsDBNull(3))
                            user.Param1 = dataReader.GetString(3);

                        if (!dataReader.IsDBNull(4))
                            user.Param2 = dataReader.GetString(4);

                        if (!dataReader.IsDBNull(5))
                            user.Param3 = dataReader.GetString(5);
                        // putArgument runs only after all six columns have been copied into the
                        // object, so it sees the values just read.
                        user.putArgument();
                        log.Add(user);
                    }
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // As in the other readers, the licences built before a failure are still returned,
                // and the message is kept in the error field.
                error = e.Message;
                TELREVEX.AjouteDebug("getTELREVEXLicenceList: error:" + error);
            }
            finally
            {
                // clean any object
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int duration = (Environment.TickCount & Int32.MaxValue) - iTimerSQL;
                TELREVEX.AjouteDebug("getTELREVEXLicenceList: duration of SQL: " + duration.ToString() + "ms");
            }
            return log;
        }

    }
}
