/*
 * Stores and loads licence rows, message items and messages in SQL Server through ADO.NET. Each
 * public method opens its own SqlConnection, from myConnectionString for writes or
 * myConnectionStringRead for reads, and closes it in a finally block. No method throws to its
 * caller: any exception is caught and its message kept in the shared error field, sometimes also
 * passed to AjouteDebugSQL, so callers must check error to learn of a failure. Message items link
 * to their message through the dashboard column, which holds the message's compteur, and an item
 * whose compteur is 0 is treated as not yet stored. Inserts read the new key back with @@Identity
 * on the same connection and write it into the object's compteur.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one licence into Licences and writes the generated key back into user.compteur,
        /// so the caller's object is changed in place. level is written into the SQL text as a
        /// quoted literal, while name and Param1 to Param3 go as parameters capped at 255
        /// characters each. On failure error holds the message and compteur keeps its old value.
        /// </summary>
        public void TVTLicenceItemAddSQL(TVTLicenceItem user)
        {
            // Declared before the try so the finally block can reach it; it stays null if the
            // constructor throws, which is why finally checks for null before closing.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlstr = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                    sqlstr = sqlstr + "'" + user.level.ToString() + "',";
                    sqlstr = sqlstr + "@name,";
                    sqlstr = sqlstr + "@Param1,";
                    sqlstr = sqlstr + "@Param2,";
                    sqlstr = sqlstr + "@Param3);";
                    var sqlCmd = new SqlCommand(sqlstr);
                    sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                    sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                    sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                    sqlCmd.Connection = myConnection;
                    sqlCmd.ExecuteNonQuery();
                    // @@Identity gives the last identity value made in this session, so it must
                    // run on the same open connection and after the INSERT; run on another
                    // connection it would not give this row's key. Reusing sqlCmd keeps that
                    // connection.
                    sqlstr = "Select @@Identity";
                    sqlCmd.CommandText = sqlstr;
                    // ExecuteScalar returns the identity boxed as a decimal; Convert.ToInt32
                    // narrows it, so a key above int.MaxValue would throw an OverflowException and
                    // end in the catch.
                    user.compteur = Convert.ToInt32(sqlCmd.ExecuteScalar());
                    sqlCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown: the caller sees only the error field, which each
                // later failure overwrites and which these methods do not clear on success.
                error = e.Message;
            }
            finally
            {
                // Runs on success and on failure alike; Close is called only if Open had
                // succeeded, and Dispose releases the connection either way.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        public void TVTLicenceItemAddAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // With an empty list the connection is opened and closed without sending any
                    // statement.
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTLicenceItem user = dashboard.ldi[i];
                        string sqlstr = "INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                        sqlstr = sqlstr + "'" + user.level.ToString() + "',";
                        sqlstr = sqlstr + "@name,";
                        sqlstr = sqlstr + "@Param1,";
                        sqlstr = sqlstr + "@Param2,";
                        sqlstr = sqlstr + "@Param3);";
                        var sqlCmd = new SqlCommand(sqlstr);
                        sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 255).Value = user.Param1;
                        sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 255).Value = user.Param2;
                        sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 255).Value = user.Param3;
                        sqlCmd.Connection = myConnection;
                        sqlCmd.ExecuteNonQuery();
                        sqlstr = "Select @@Identity";
                        sqlCmd.CommandText = sqlstr;
                        // Read before the next iteration's INSERT, since after it @@Identity would
                        // refer to that later row.
                        user.compteur = Convert.ToInt32(sqlCmd.ExecuteScalar());
                        sqlCmd.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Returns all items of one message, newest dt first, using the read connection string. The
        /// debug line is written before any database work, so it appears even when the query fails.
        /// On error the list holds whatever rows were read before the failure, possibly none, and
        /// is still returned.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemListSQL(int dashboard)
        {
            List<TVTMessageItem> users = new List<TVTMessageItem>();
            SqlConnection myConnection = null;
            AjouteDebugSQL("getTVTMessageItemListCE:" + dashboard);
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    var sqlCmd = new SqlCommand("SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=" + dashboard.ToString() + ") ORDER BY MMessageItems.dt DESC;");
                    sqlCmd.Connection = myConnection;
                    SqlDataReader myReader = sqlCmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTMessageItem user = new TVTMessageItem();
                        // Columns are read by position, so the mapping depends on the order SELECT
                        // * returns: 0 compteur, 1 dashboard, 2 type, 3 mid, 4 order, 5 name, 6 to
                        // 10 Param1 to Param5, 11 dt. A NULL column leaves the field as a new
                        // TVTMessageItem holds it; a column of another type makes the getter throw
                        // and ends the read in the catch.
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.dashboard = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) user.type = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) user.mid = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) user.order = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) user.name = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) user.Param1 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) user.Param2 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) user.Param3 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) user.Param4 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) user.Param5 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11)) user.dt = myReader.GetDateTime(11);
                        users.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // Unlike the licence methods above, this failure is also logged through
                // AjouteDebugSQL.
                error = e.Message;
                AjouteDebugSQL("getTVTMessageList: error:" + error);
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
            return users;
        }

        /// <summary>
        /// Rewrites every stored column of one item except dashboard, selecting the row by
        /// user.compteur. type, mid and order go into the SQL text as quoted literals for the
        /// columns type1, mid and order1; name, dt and the Params are parameters, with each Param
        /// allowed up to 4000 characters. If no row has that compteur the UPDATE changes nothing
        /// and no error is recorded.
        /// </summary>
        public void TVTMessageItemsUpdateSQL(TVTMessageItem user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlstr = "UPDATE MMessageItems SET MMessageItems.[name]=@name";
                    sqlstr = sqlstr + ",MMessageItems.[type1]='" + user.type.ToString() + "'";
                    sqlstr = sqlstr + ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                    sqlstr = sqlstr + ",MMessageItems.[order1]='" + user.order.ToString() + "'";
                    sqlstr = sqlstr + ",MMessageItems.[Param1]=@Param1";
                    sqlstr = sqlstr + ",MMessageItems.[Param2]=@Param2";
                    sqlstr = sqlstr + ",MMessageItems.[Param3]=@Param3";
                    sqlstr = sqlstr + ",MMessageItems.[Param4]=@Param4";
                    sqlstr = sqlstr + ",MMessageItems.[Param5]=@Param5";
                    sqlstr = sqlstr + ",MMessageItems.[dt]=@maDate";
                    sqlstr = sqlstr + " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";
                    // The logged text shows the literals and the @ placeholders, not the parameter
                    // values.
                    AjouteDebugSQL("TVTMessageItemUpdate:" + sqlstr);

                    var sqlCmd = new SqlCommand(sqlstr);
                    // dt is sent as SQL datetime, whose range begins in the year 1753; a default
                    // DateTime value lies outside it, so the call ends in the catch without
                    // updating.
                    sqlCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    sqlCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    sqlCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    sqlCmd.Connection = myConnection;
                    sqlCmd.ExecuteNonQuery();
                    sqlCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTMessageUpdate: error:" + error);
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
        /// Saves a whole message's items over one connection: each item in ldi with compteur 0 is
        /// inserted and receives its new key, any other is updated by its key, and then each item
        /// in ldiD is deleted by its key. Returns true only if at least one insert ran. Example:
        /// ldi compteurs [0, 12] with ldiD [7] insert the first item, update row 12, delete row 7
        /// and return true; ldi [12] alone returns false. An exception stops the remaining steps
        /// and leaves res as it was, so a failure after an insert still returns true.
        /// </summary>
        public bool TVTMessageItemsUpdateAllSQL(TVTMessage dashboard)
        {
            SqlConnection myConnection = null;
            bool res = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi skips straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTMessageItem user = dashboard.ldi[i];
                            // Because the new key is stored in compteur after the insert, a second
                            // call with the same object updates that row instead of inserting it
                            // again.
                            if (user.compteur == 0)
                            {
                                // Same statement as TVTMessageItemAddSQL: the four int fields are
                                // quoted literals and the rest are parameters.
                                string sqlstr = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                sqlstr = sqlstr + "'" + user.dashboard.ToString() + "',";
                                sqlstr = sqlstr + "'" + user.type.ToString() + "',";
                                sqlstr = sqlstr + "'" + user.mid.ToString() + "',";
                                sqlstr = sqlstr + "'" + user.order.ToString() + "',";
                                sqlstr = sqlstr + "@name,";
                                sqlstr = sqlstr + "@Param1,";
                                sqlstr = sqlstr + "@Param2,";
                                sqlstr = sqlstr + "@Param3,";
                                sqlstr = sqlstr + "@Param4,";
                                sqlstr = sqlstr + "@Param5,";
                                sqlstr = sqlstr + "@maDate);";
                                var sqlCmd = new SqlCommand(sqlstr);
                                sqlCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                                // SqlParameter.Size caps what is sent: a name longer than 255
                                // characters is cut to 255 here, and Params are allowed up to
                                // 4000 as on the update path below.
                                sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                sqlCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                sqlCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                sqlCmd.Connection = myConnection;
                                sqlCmd.ExecuteNonQuery();
                                sqlstr = "Select @@Identity";
                                sqlCmd.CommandText = sqlstr;
                                user.compteur = Convert.ToInt32(sqlCmd.ExecuteScalar());
                                sqlCmd.Dispose();
                                // Set only here, so the result reports whether any new row was
                                // created, not whether anything was written.
                                res = true;
                            }
                            else
                            {
                                // This update leaves the dashboard column unchanged, so an item
                                // cannot be moved to another message on this path.
                                string sqlstr = "UPDATE MMessageItems SET MMessageItems.[name]=@name";
                                sqlstr = sqlstr + ",MMessageItems.[type1]='" + user.type.ToString() + "'";
                                sqlstr = sqlstr + ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                                sqlstr = sqlstr + ",MMessageItems.[order1]='" + user.order.ToString() + "'";
                                sqlstr = sqlstr + ",MMessageItems.[Param1]=@Param1";
                                sqlstr = sqlstr + ",MMessageItems.[Param2]=@Param2";
                                sqlstr = sqlstr + ",MMessageItems.[Param3]=@Param3";
                                sqlstr = sqlstr + ",MMessageItems.[Param4]=@Param4";
                                sqlstr = sqlstr + ",MMessageItems.[Param5]=@Param5";
                                sqlstr = sqlstr + ",MMessageItems.[dt]=@maDate";
                                sqlstr = sqlstr + " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";
                                AjouteDebugSQL("TVTMessageItemUpdate:" + sqlstr);


                                var sqlCmd = new SqlCommand(sqlstr);
                                sqlCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                                sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                // Params may be up to 4000 characters on update, as on the insert
                                // above.
                                sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                sqlCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                sqlCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                sqlCmd.Connection = myConnection;
                                sqlCmd.ExecuteNonQuery();
                                sqlCmd.Dispose();
                            }
                        }
                    }
                    // Deletions run after all inserts and updates; an item present in both lists
                    // is first written and then removed.
                    if (dashboard.ldiD != null)
                    {
                        if (dashboard.ldiD.Count > 0)
                        {
                            for (int i = 0; i < dashboard.ldiD.Count; i++)
                            {
                                TVTMessageItem user = dashboard.ldiD[i];
                                // Each deletion is its own statement, and no check is made that
                                // the row existed.
                                var sqlCmd = new SqlCommand("DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + user.compteur.ToString() + "));");
                                sqlCmd.Connection = myConnection;
                                sqlCmd.ExecuteNonQuery();
                                sqlCmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TVTMessageItemsUpdateAllCE: error:" + error);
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

            return res;
        }



        /// <summary>
        /// Deletes the single item whose compteur equals id; an id that matches no row deletes
        /// nothing and records no error.
        /// </summary>
        public void TVTMessageItemDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    var sqlCmd = new SqlCommand("DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=" + id.ToString() + "));");
                    sqlCmd.Connection = myConnection;
                    sqlCmd.ExecuteNonQuery();
                    sqlCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Deletes every row of MMessageItems, across all messages, with no filter.
        /// </summary>
        public void TVTMessageItemClearSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    var sqlCmd = new SqlCommand("DELETE FROM MMessageItems;");
                    sqlCmd.Connection = myConnection;
                    sqlCmd.ExecuteNonQuery();
                    sqlCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Deletes all items belonging to one message by matching the dashboard column against the
        /// message's compteur; the message's ldi and ldiD lists are neither read nor changed.
        /// </summary>
        public void TVTMessageItemDeleteAllSQL(TVTMessage dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    var sqlCmd = new SqlCommand("DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=" + dashboard.compteur.ToString() + "));");
                    sqlCmd.Connection = myConnection;
                    sqlCmd.ExecuteNonQuery();
                    sqlCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Inserts one item under the message given by user.dashboard and writes the new key into
        /// user.compteur. The column list names type1 and order1 for the type and order fields,
        /// matching the update statements. The parameter sizes cap name at 255 characters and each
        /// Param at 4000.
        /// </summary>
        public void TVTMessageItemAddSQL(TVTMessageItem user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlstr = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                    sqlstr = sqlstr + "'" + user.dashboard.ToString() + "',";
                    sqlstr = sqlstr + "'" + user.type.ToString() + "',";
                    sqlstr = sqlstr + "'" + user.mid.ToString() + "',";
                    sqlstr = sqlstr + "'" + user.order.ToString() + "',";
                    sqlstr = sqlstr + "@name,";
                    sqlstr = sqlstr + "@Param1,";
                    sqlstr = sqlstr + "@Param2,";
                    sqlstr = sqlstr + "@Param3,";
                    sqlstr = sqlstr + "@Param4,";
                    sqlstr = sqlstr + "@Param5,";
                    sqlstr = sqlstr + "@maDate);";
                    var sqlCmd = new SqlCommand(sqlstr);
                    sqlCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    sqlCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    sqlCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    sqlCmd.Connection = myConnection;
                    sqlCmd.ExecuteNonQuery();
                    sqlstr = "Select @@Identity";
                    sqlCmd.CommandText = sqlstr;
                    // If the INSERT throws, this line is not reached and compteur keeps its old
                    // value, which TVTMessageItemsUpdateAllSQL would still read as 0 for a new
                    // item.
                    user.compteur = Convert.ToInt32(sqlCmd.ExecuteScalar());
                    sqlCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Inserts every item of dashboard.ldi whatever its compteur, so an item that is already
        /// stored gets a second row; TVTMessageItemsUpdateAllSQL is the method that separates new
        /// from stored items. Each item's own dashboard field is written, not dashboard.compteur.
        /// As with the licence loop, a failure leaves earlier rows inserted and skips the rest.
        /// </summary>
        public void TVTMessageItemAddAllSQL(TVTMessage dashboard)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (int i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TVTMessageItem user = dashboard.ldi[i];
                        string sqlstr = "INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                        sqlstr = sqlstr + "'" + user.dashboard.ToString() + "',";
                        sqlstr = sqlstr + "'" + user.type.ToString() + "',";
                        sqlstr = sqlstr + "'" + user.mid.ToString() + "',";
                        sqlstr = sqlstr + "'" + user.order.ToString() + "',";
                        sqlstr = sqlstr + "@name,";
                        sqlstr = sqlstr + "@Param1,";
                        sqlstr = sqlstr + "@Param2,";
                        sqlstr = sqlstr + "@Param3,";
                        sqlstr = sqlstr + "@Param4,";
                        sqlstr = sqlstr + "@Param5,";
                        sqlstr = sqlstr + "@maDate);";
                        var sqlCmd = new SqlCommand(sqlstr);
                        sqlCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                        sqlCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        sqlCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        sqlCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        sqlCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        sqlCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        sqlCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                        sqlCmd.Connection = myConnection;
                        sqlCmd.ExecuteNonQuery();
                        sqlstr = "Select @@Identity";
                        sqlCmd.CommandText = sqlstr;
                        user.compteur = Convert.ToInt32(sqlCmd.ExecuteScalar());
                        sqlCmd.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Returns the messages of one company ordered by name, reading with
        /// myConnectionStringRead. When the company has none, it creates a default message named
        /// Master Level with level 0 and dirType 1 through the write connection and returns a list
        /// holding only that one. Example: the first call for company 5 with no rows inserts one
        /// row and returns it with its new compteur; the next call finds that row and inserts
        /// nothing.
        /// </summary>
        public List<TVTMessage> getTVTMessageListSQL(int company_ID)
        {
            List<TVTMessage> users = new List<TVTMessage>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    var sqlstr = "SELECT * FROM MMessages WHERE ((MMessages.company_ID)=" + company_ID.ToString() + ") ORDER BY MMessages.name;";
                    var sqlCmd = new SqlCommand(sqlstr);
                    sqlCmd.Connection = myConnection;
                    SqlDataReader myReader = sqlCmd.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTMessage user = new TVTMessage();
                        // Positions follow the table's column order: 0 compteur, 1 company_ID, 2
                        // name, 3 Bdds, 4 level, 5 to 9 Param1 to Param5, 10 dirType.
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.company_ID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) user.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) user.Bdds = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) user.level = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) user.Param1 = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) user.Param2 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) user.Param3 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) user.Param4 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) user.Param5 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) user.dirType = myReader.GetInt32(10);
                        users.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // The read connection is closed and replaced by one on myConnectionString
                    // because the insert needs the write connection; the same variable holds the
                    // new connection so that finally disposes it.
                    if (users.Count == 0)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            sqlstr = "INSERT INTO MMessages([name],[level],[dirType],[company_ID]) VALUES (";
                            sqlstr = sqlstr + "@name,";
                            sqlstr = sqlstr + "'0',";
                            sqlstr = sqlstr + "'1',";
                            sqlstr = sqlstr + "'" + company_ID.ToString() + "');";
                            var sqlCmd2 = new SqlCommand(sqlstr);
                            sqlCmd2.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            sqlCmd2.Connection = myConnection;
                            sqlCmd2.ExecuteNonQuery();
                            sqlstr = "Select @@Identity";
                            sqlCmd2.CommandText = sqlstr;
                            TVTMessage drUser = new TVTMessage();
                            // If the INSERT or this read fails, drUser is never added, and the
                            // method returns an empty list with error set.
                            drUser.compteur = Convert.ToInt32(sqlCmd2.ExecuteScalar());
                            // These values repeat what the INSERT above wrote rather than reading
                            // them back, so the two must be kept in step; the Params and Bdds stay
                            // as a new TVTMessage holds them.
                            drUser.level = 0;
                            drUser.dirType = 1;
                            drUser.name = "Master Level";
                            drUser.company_ID = company_ID;
                            users.Add(drUser);
                            sqlCmd2.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // users may be empty or partly filled here, and it is returned either way.
                error = e.Message;
                AjouteDebugSQL("getTVTMessageListCE: error:" + error);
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
            return users;
        }
    }
}
