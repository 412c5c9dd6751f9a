/*
 * Stores and loads rows of two tables, Licences and MMessageItems, opening one new SqlConnection
 * per call from the class's connection strings. Every method follows the same shape: open, run
 * parameterized commands, store any exception's message in the shared error field instead of
 * throwing, close and dispose the connection in finally, then log elapsed milliseconds through
 * TVT.AjouteDebug when TVT.traceDuration is set. Inserts read the new key back with SELECT
 * @@Identity and store it in the item's compteur. A compteur of 0 marks an item not yet written,
 * and the batch UpdateAll methods use it to choose between INSERT and UPDATE. Writes use
 * myConnectionString; only the message list read uses myConnectionStringRead.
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
        /// Overwrites name and Param1 to Param3 of the Licences row whose Compteur equals
        /// user.compteur. level is not in the SET list, so an item cannot be moved to another level
        /// through this method.
        /// </summary>
        public void TVTLicenceItemsUpdateSQL(TVTLicenceItem user)
        {
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never negative
            // even after Environment.TickCount has rolled into negative values; for example, a raw
            // count of -5 becomes 2147483643.
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                // Each call gets its own connection, and the finally block below closes it, so
                // every exit path ends with the connection disposed, including a failed Open.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // If Open throws, for example when the server cannot be reached, no SQL runs
                    // and control goes straight to the catch.
                    myConnection.Open();

                    string strSQL = @"UPDATE Licences SET Licences.[name]=@name";
                    strSQL = strSQL + ",Licences.[Param1]=@Param1";
                    strSQL = strSQL + ",Licences.[Param2]=@Param2";
                    strSQL = strSQL + ",Licences.[Param3]=@Param3";
                    strSQL = strSQL + " WHERE ((Licences.Compteur)=@compteur);";

                    // The logged text is the statement with its placeholders only; parameter
                    // values do not appear in the debug output.
                    TVT.AjouteDebug("TVTLicenceItemUpdate:" + strSQL); 

                    SqlCommand sqlcommand = new SqlCommand(strSQL);
                    sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    // AddWithValue infers the SQL type from the C# value of compteur, while the
                    // string columns get explicit NVarChar types; Size 4000 caps how many
                    // characters of each Param string are sent.
                    sqlcommand.Parameters.AddWithValue("@compteur", user.compteur);

                    sqlcommand.Connection = myConnection;
                    // The affected-row count returned here is discarded, so an update that matches
                    // no row looks the same to the caller as one that changed a row.
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                // Only the exception message is kept, in the class-level error field, and the
                // exception is not rethrown, so callers must read error to learn that the update
                // failed. A successful call does not clear it, so a message from an earlier
                // failure can remain.
                error = exp.Message;
                TVT.AjouteDebug("TVTLicenceUpdate: error:" + error);

            }
            finally
            {
                // Close is called only when the connection actually reached the Open state, and
                // Dispose runs either way, which covers the case where Open itself threw.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The duration is logged after the connection is closed, so it includes connecting,
            // executing and closing, and it is logged even when the command failed.
            if (TVT.traceDuration)
            {
                // Elapsed time is the end tick minus the start tick, in milliseconds: a start of
                // 1000 and an end of 1250 log 250ms.
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceUpdate: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Saves a whole licence set over one connection. Each item in dashboard.ldi is inserted
        /// when its compteur is 0 and updated otherwise, then each item in dashboard.ldiD is
        /// deleted by compteur. No transaction wraps the work, so an exception partway leaves
        /// earlier rows written and skips the remaining items, including all deletions.
        /// </summary>
        public bool TVTLicenceItemsUpdateAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            // Set only after an insert and its key read-back complete, so a call that only updates
            // or deletes existing rows returns false. A failure after the first insert still
            // returns true.
            bool AcomputerReceiveWork = false;
            string strSQL;
            SqlCommand sqlcommand;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty ldi skips straight to the deletions; neither case is an
                    // error.
                    if ((dashboard.ldi != null) && (dashboard.ldi.Count > 0))
                    {
                        for (int f = 0; f < dashboard.ldi.Count; f++)
                        {
                            TVTLicenceItem user = (TVTLicenceItem)dashboard.ldi[f];
                            // compteur 0 marks an item that has never been stored. After the
                            // insert below it holds the database key, so saving the same set again
                            // turns this item into an UPDATE instead of a second INSERT.
                            if (user.compteur == 0)
                            {
                                strSQL = @"INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                                strSQL = strSQL + "@level,";
                                strSQL = strSQL + "@name,";
                                strSQL = strSQL + "@Param1,";
                                strSQL = strSQL + "@Param2,";
                                strSQL = strSQL + "@Param3);";
                                
                                sqlcommand = new SqlCommand(strSQL);

                                // level comes from each item rather than from dashboard, so items
                                // with different levels in one set are stored under their own
                                // levels.
                                sqlcommand.Parameters.AddWithValue("@level", user.level);
                                sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                // In this insert path, Param strings are bound with Size 255,
                                // while the update branch below uses 4000; SqlClient sends at most
                                // Size characters of each string.
                                sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                                sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                                sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                                
                                sqlcommand.Connection = myConnection;
                                sqlcommand.ExecuteNonQuery();

                                // The key is read with a second statement on the same command and
                                // the same open connection, because @@Identity returns the last
                                // identity value generated in this session. It must therefore run
                                // before any other insert on this connection. The insert's
                                // parameters stay attached, but the SELECT does not reference
                                // them.
                                strSQL = "Select @@Identity";
                                sqlcommand.CommandText = strSQL;
                                // Convert.ToInt32 turns the numeric scalar into an int and writes
                                // it back into the item object held in ldi, which is how the
                                // caller's object learns its key.
                                user.compteur = Convert.ToInt32(sqlcommand.ExecuteScalar());

                                sqlcommand.Dispose();
                                AcomputerReceiveWork = true;
                            }
                            else
                            {
                                // This is the same statement and parameter set as
                                // TVTLicenceItemsUpdateSQL, but it runs on the shared connection
                                // instead of a new one.
                                strSQL = @"UPDATE Licences SET Licences.[name]=@name";
                                strSQL = strSQL + ",Licences.[Param1]=@Param1";
                                strSQL = strSQL + ",Licences.[Param2]=@Param2";
                                strSQL = strSQL + ",Licences.[Param3]=@Param3";
                                strSQL = strSQL + " WHERE ((Licences.Compteur)=@compteur);";

                                TVT.AjouteDebug("TVTLicenceItemUpdate:" + strSQL); 

                                sqlcommand = new SqlCommand(strSQL);
                                sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                                sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                                sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                                // compteur selects the row, and level is not in the SET list, so a
                                // stored item keeps the level it was inserted with.
                                sqlcommand.Parameters.AddWithValue("@compteur", user.compteur);

                                sqlcommand.Connection = myConnection;
                                sqlcommand.ExecuteNonQuery();
                                sqlcommand.Dispose();
                            }
                        }
                    }
                    // Deletions run only after the whole ldi loop, so an item present in both
                    // lists is first written and then removed.
                    if ((dashboard.ldiD != null) && (dashboard.ldiD.Count > 0))
                    {
                        for (int f = 0; f < dashboard.ldiD.Count; f++)
                        {
                            TVTLicenceItem user = (TVTLicenceItem)dashboard.ldiD[f];
                            // A fresh command is built for each deleted item, and only its
                            // compteur is used; the item's other fields play no part in the
                            // deletion.
                            SqlCommand sqlcommand2 = new SqlCommand(@"DELETE FROM Licences WHERE (((Licences.compteur)=@compteur));");
                            sqlcommand2.Parameters.AddWithValue("@compteur", user.compteur);
                            sqlcommand2.Connection = myConnection;
                            sqlcommand2.ExecuteNonQuery();
                            sqlcommand2.Dispose();
                        }
                    }

                }
            }
            catch (Exception exp)
            {
                // The message is stored and logged as in the single update; the return value still
                // reports whether an insert completed before the failure.
                error = exp.Message;
                TVT.AjouteDebug("TVTLicenceItemsUpdateAllCE: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceUpdate: duration of SQL: " + timeAfter.ToString() + "ms");
            }

            return AcomputerReceiveWork;
        }

        /// <summary>
        /// Removes the single Licences row whose compteur equals id; an id with no row deletes
        /// nothing and raises no error. A failure is only stored in error and is not written to the
        /// debug log.
        /// </summary>
        public void TVTLicenceItemDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcommand = new SqlCommand(@"DELETE FROM Licences WHERE (((Licences.compteur)=@compteur));");
                    sqlcommand.Parameters.AddWithValue("@compteur", id);
                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceDelete: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }
        /// <summary>
        /// Empties the whole Licences table with one unfiltered DELETE, across every level.
        /// </summary>
        public void TVTLicenceItemClearSQL()
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcommand = new SqlCommand(@"DELETE FROM Licences;");
                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceItemClearCE: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes every Licences row whose level equals dashboard.level, whatever items dashboard
        /// currently holds in its lists.
        /// </summary>
        public void TVTLicenceItemDeleteAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcommand = new SqlCommand(@"DELETE FROM Licences WHERE (((Licences.level)=@level));");
                    sqlcommand.Parameters.AddWithValue("@level", dashboard.level);
                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceDelete: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one licence item and writes the new key into user.compteur, so the same object
        /// can afterwards be passed to the update or delete methods. If the insert or the key read
        /// fails, compteur keeps its previous value and only error records the problem.
        /// </summary>
        public void TVTLicenceItemAddSQL(TVTLicenceItem user)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = @"INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                    strSQL = strSQL + "@level,";
                    strSQL = strSQL + "@name,";
                    strSQL = strSQL + "@Param1,";
                    strSQL = strSQL + "@Param2,";
                    strSQL = strSQL + "@Param3);";
                    
                    SqlCommand sqlcommand = new SqlCommand(strSQL);
                    sqlcommand.Parameters.AddWithValue("@level", user.level);
                    sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    // As in the batch insert, Param strings are bound with Size 255, so at most
                    // 255 characters of each reach the server.
                    sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                    sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                    sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;

                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();

                    // The key is read on the same connection right after the insert, since
                    // @@Identity is scoped to the session.
                    strSQL = "Select @@Identity";
                    sqlcommand.CommandText = strSQL;
                    user.compteur = Convert.ToInt32(sqlcommand.ExecuteScalar());

                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceAdd: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item in dashboard.ldi as a new row, whatever its compteur, and stores each
        /// returned key back into the item. ldi must be non-null: a null list makes the loop throw,
        /// and the catch turns that into the error text.
        /// </summary>
        public void TVTLicenceItemAddAllSQL(TVTLicence dashboard)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL;
                    SqlCommand sqlcommand;
                    // Items are inserted one at a time. On a failure, earlier items are already
                    // stored and hold their new keys, while the failing item and those after it
                    // keep their old compteur.
                    for (int f = 0;f < dashboard.ldi.Count; f++)
                    {
                        TVTLicenceItem user = (TVTLicenceItem)dashboard.ldi[f];
                        strSQL = @"INSERT INTO Licences([level],[name],[Param1],[Param2],[Param3]) VALUES (";
                        strSQL = strSQL + "@level,";
                        strSQL = strSQL + "@name,";
                        strSQL = strSQL + "@Param1,";
                        strSQL = strSQL + "@Param2,";
                        strSQL = strSQL + "@Param3);";
                        sqlcommand = new SqlCommand(strSQL);

                        sqlcommand.Parameters.AddWithValue("@level", user.level);
                        sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                        sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                        sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                        sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;

                        sqlcommand.Connection = myConnection;
                        sqlcommand.ExecuteNonQuery();

                        // The key is read back the same way as in TVTLicenceItemAddSQL, once per
                        // item, on the same connection.
                        strSQL = "Select @@Identity";
                        sqlcommand.CommandText = strSQL;
                        user.compteur = Convert.ToInt32(sqlcommand.ExecuteScalar());

                        sqlcommand.Dispose();
                    }
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTLicenceAdd: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }


        /// <summary>
        /// Loads all MMessageItems rows whose dashboard column equals the argument into new
        /// TVTMessageItem objects. It never returns null: an unknown dashboard or a failed query
        /// gives an empty list, and a failure while reading returns the rows read up to that point.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemListSQL(int dashboard)
        {
            List<TVTMessageItem> finalResult = new List<TVTMessageItem>();
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            TVT.AjouteDebug("getTVTMessageItemListCE:" + dashboard.ToString());

            try
            {

                // This is the only method here that connects with myConnectionStringRead instead
                // of myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * is read by ordinal below: 0 goes to compteur, 1 to dashboard, 2 to
                    // type, 3 to mid, 4 to order, 5 to name, 6 to 10 to Param1 to Param5, and 11
                    // to dt. Adding or reordering table columns shifts every field read after the
                    // change.
                    SqlCommand sqlcommand = new SqlCommand(@"SELECT * FROM MMessageItems WHERE ((MMessageItems.dashboard)=@dashboard) ORDER BY MMessageItems.dt DESC;");
                    sqlcommand.Parameters.AddWithValue("@dashboard", dashboard);
                    sqlcommand.Connection = myConnection;
                    // Rows arrive already sorted by dt, newest first, and the list keeps that
                    // order because items are appended as they are read.
                    SqlDataReader dr = sqlcommand.ExecuteReader();
                    while (dr.Read())
                    {

                        TVTMessageItem user = new TVTMessageItem();
                        // Each column is copied only when it is not NULL, so a NULL leaves the
                        // field at the value a new TVTMessageItem starts with. GetInt32, GetString
                        // and GetDateTime require the column to hold that exact type; otherwise
                        // they throw and reading stops.
                        if (!dr.IsDBNull(0)) user.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) user.dashboard = dr.GetInt32(1);
                        if (!dr.IsDBNull(2)) user.type = dr.GetInt32(2);
                        if (!dr.IsDBNull(3)) user.mid = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) user.order = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) user.name = dr.GetString(5);
                        if (!dr.IsDBNull(6)) user.Param1 = dr.GetString(6);
                        if (!dr.IsDBNull(7)) user.Param2 = dr.GetString(7);
                        if (!dr.IsDBNull(8)) user.Param3 = dr.GetString(8);
                        if (!dr.IsDBNull(9)) user.Param4 = dr.GetString(9);
                        if (!dr.IsDBNull(10)) user.Param5 = dr.GetString(10);
                        if (!dr.IsDBNull(11)) user.dt = dr.GetDateTime(11);

                        finalResult.Add(user);
                    }
                    dr.Close();
                    dr.Dispose();
                }
            }
            catch (Exception exp)
            {
                // The partial list built so far is still returned after an error, so only error
                // tells a short result apart from a complete one.
                error = exp.Message;
                TVT.AjouteDebug("getTVTMessageList: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + timeAfter.ToString() + "ms");
            }

            return finalResult;
        }


        /// <summary>
        /// Writes every editable column of the MMessageItems row whose Compteur equals
        /// user.compteur: name, type, mid, order, Param1 to Param5 and dt. dashboard is not in the
        /// SET list, so an existing item stays attached to the dashboard it was inserted under.
        /// </summary>
        public void TVTMessageItemsUpdateSQL(TVTMessageItem user)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The C# fields type and order are stored in columns named type1 and order1,
                    // both here and in the inserts, while the parameters keep the C# names.
                    string strSQL = @"UPDATE MMessageItems SET MMessageItems.[name]=@name";
                    strSQL = strSQL + ",MMessageItems.[type1]=@type";
                    strSQL = strSQL + ",MMessageItems.[mid]=@mid";
                    strSQL = strSQL + ",MMessageItems.[order1]=@order";
                    strSQL = strSQL + ",MMessageItems.[Param1]=@Param1";
                    strSQL = strSQL + ",MMessageItems.[Param2]=@Param2";
                    strSQL = strSQL + ",MMessageItems.[Param3]=@Param3";
                    strSQL = strSQL + ",MMessageItems.[Param4]=@Param4";
                    strSQL = strSQL + ",MMessageItems.[Param5]=@Param5";
                    strSQL = strSQL + ",MMessageItems.[dt]=@maDate";
                    strSQL = strSQL + " WHERE ((MMessageItems.Compteur)=@compteur);";

                    TVT.AjouteDebug("TVTMessageItemUpdate:" + strSQL); 

                    SqlCommand sqlcommand = new SqlCommand(strSQL);
                    // dt is bound as SqlDbType.DateTime, and the SQL DateTime type accepts only
                    // dates from 1753 onward, so an earlier value cannot be sent through this
                    // parameter.
                    sqlcommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    sqlcommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    sqlcommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    sqlcommand.Parameters.AddWithValue("@type", user.type);
                    sqlcommand.Parameters.AddWithValue("@mid", user.mid);
                    sqlcommand.Parameters.AddWithValue("@order", user.order);
                    // Parameters are matched by name, so they need not be added in the order of
                    // their placeholders in the statement.
                    sqlcommand.Parameters.AddWithValue("@compteur", user.compteur);

                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                TVT.AjouteDebug("TVTMessageUpdate: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Does for message items what TVTLicenceItemsUpdateAllSQL does for licences. Items of
        /// dashboard.ldi with compteur 0 are inserted and the others updated, then items of
        /// dashboard.ldiD are deleted, all over one connection and without a transaction. Returns
        /// true once at least one insert has completed with its key read back.
        /// </summary>
        public bool TVTMessageItemsUpdateAllSQL(TVTMessage dashboard)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            bool AcomputerReceiveWork = false;
            string strSQL;
            SqlCommand sqlcommand;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if ((dashboard.ldi != null) && (dashboard.ldi.Count > 0))
                    {
                        for (int f = 0; f < dashboard.ldi.Count; f++)
                        {
                            TVTMessageItem user = (TVTMessageItem)dashboard.ldi[f];
                            if (user.compteur == 0)
                            {
                                // The dashboard column takes each item's own dashboard field, not
                                // a value from the container passed in, so new items must carry it
                                // before they are saved.
                                strSQL = @"INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                                strSQL = strSQL + "@dashboard,";
                                strSQL = strSQL + "@type,";
                                strSQL = strSQL + "@mid,";
                                strSQL = strSQL + "@order,";
                                strSQL = strSQL + "@name,";
                                strSQL = strSQL + "@Param1,";
                                strSQL = strSQL + "@Param2,";
                                strSQL = strSQL + "@Param3,";
                                strSQL = strSQL + "@Param4,";
                                strSQL = strSQL + "@Param5,";
                                strSQL = strSQL + "@maDate);";
                                
                                sqlcommand = new SqlCommand(strSQL);

                                sqlcommand.Parameters.AddWithValue("@dashboard", user.dashboard);
                                sqlcommand.Parameters.AddWithValue("@type", user.type);
                                sqlcommand.Parameters.AddWithValue("@mid", user.mid);
                                sqlcommand.Parameters.AddWithValue("@order", user.order);
                                sqlcommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                                sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                                sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                                sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                                sqlcommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                                sqlcommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                                
                                sqlcommand.Connection = myConnection;
                                sqlcommand.ExecuteNonQuery();

                                strSQL = "Select @@Identity";
                                sqlcommand.CommandText = strSQL;
                                // The key written back here means that a later call with the same
                                // set updates this row instead of inserting it again.
                                user.compteur = Convert.ToInt32(sqlcommand.ExecuteScalar());

                                sqlcommand.Dispose();
                                AcomputerReceiveWork = true;
                            }
                            else
                            {
                                // This uses the same SET list as TVTMessageItemsUpdateSQL, so
                                // dashboard stays unchanged for existing rows.
                                strSQL = @"UPDATE MMessageItems SET MMessageItems.[name]=@name";
                                strSQL = strSQL + ",MMessageItems.[type1]=@type";
                                strSQL = strSQL + ",MMessageItems.[mid]=@mid";
                                strSQL = strSQL + ",MMessageItems.[order1]=@order";
                                strSQL = strSQL + ",MMessageItems.[Param1]=@Param1";
                                strSQL = strSQL + ",MMessageItems.[Param2]=@Param2";
                                strSQL = strSQL + ",MMessageItems.[Param3]=@Param3";
                                strSQL = strSQL + ",MMessageItems.[Param4]=@Param4";
                                strSQL = strSQL + ",MMessageItems.[Param5]=@Param5";
                                strSQL = strSQL + ",MMessageItems.[dt]=@maDate";
                                strSQL = strSQL + " WHERE ((MMessageItems.Compteur)=@compteur);";

                                TVT.AjouteDebug("TVTMessageItemUpdate:" + strSQL); 

                                sqlcommand = new SqlCommand(strSQL);
                                sqlcommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;

                                sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                                sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                                sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                                sqlcommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                                sqlcommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                                sqlcommand.Parameters.AddWithValue("@type", user.type);
                                sqlcommand.Parameters.AddWithValue("@mid", user.mid);
                                sqlcommand.Parameters.AddWithValue("@order", user.order);
                                sqlcommand.Parameters.AddWithValue("@compteur", user.compteur);

                                sqlcommand.Connection = myConnection;
                                sqlcommand.ExecuteNonQuery();
                                sqlcommand.Dispose();
                            }
                        }
                    }
                    // Deletions again run only after the ldi loop has finished.
                    if ((dashboard.ldiD != null) && (dashboard.ldiD.Count > 0))
                    {
                        for (int f = 0; f < dashboard.ldiD.Count; f++)
                        {
                            TVTMessageItem user = (TVTMessageItem)dashboard.ldiD[f];
                            SqlCommand sqlcommand2 = new SqlCommand(@"DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=@compteur));");
                            sqlcommand2.Parameters.AddWithValue("@compteur", user.compteur);
                            sqlcommand2.Connection = myConnection;
                            sqlcommand2.ExecuteNonQuery();
                            sqlcommand2.Dispose();
                        }
                    }

                }
            }
            catch (Exception exp)
            {
                // The flag keeps whatever value it had before the failure, so a true result can
                // come back together with an error message.
                error = exp.Message;
                TVT.AjouteDebug("TVTMessageItemsUpdateAllCE: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + timeAfter.ToString() + "ms");
            }

            return AcomputerReceiveWork;
        }

        /// <summary>
        /// Deletes one MMessageItems row by compteur. Errors are only stored in error, with no
        /// debug log line.
        /// </summary>
        public void TVTMessageItemDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcommand = new SqlCommand(@"DELETE FROM MMessageItems WHERE (((MMessageItems.compteur)=@compteur));");
                    sqlcommand.Parameters.AddWithValue("@compteur", id);
                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }
        /// <summary>
        /// Removes every row of MMessageItems, for all dashboards.
        /// </summary>
        public void TVTMessageItemClearSQL()
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcommand = new SqlCommand(@"DELETE FROM MMessageItems;");
                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTMessageItemClearCE: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes every message row whose dashboard column equals dashboard.compteur, the same
        /// column getTVTMessageItemListSQL filters on. Unlike the licence version, which filters on
        /// level, this one keys on the container's compteur.
        /// </summary>
        public void TVTMessageItemDeleteAllSQL(TVTMessage dashboard)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);
            
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand sqlcommand = new SqlCommand(@"DELETE FROM MMessageItems WHERE (((MMessageItems.dashboard)=@dashboard));");
                    sqlcommand.Parameters.AddWithValue("@dashboard", dashboard.compteur);
                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();
                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a single message item with all eleven columns and stores the new key in
        /// user.compteur. If the key read fails after the insert, the row exists but compteur is
        /// left unchanged.
        /// </summary>
        public void TVTMessageItemAddSQL(TVTMessageItem user)
        {
            SqlConnection myConnection = null;
            int timeBefore = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string strSQL = @"INSERT INTO MMessageItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5],[dt]) VALUES (";
                    strSQL = strSQL + "@dashboard,";
                    strSQL = strSQL + "@type,";
                    strSQL = strSQL + "@mid,";
                    strSQL = strSQL + "@order,";
                    strSQL = strSQL + "@name,";
                    strSQL = strSQL + "@Param1,";
                    strSQL = strSQL + "@Param2,";
                    strSQL = strSQL + "@Param3,";
                    strSQL = strSQL + "@Param4,";
                    strSQL = strSQL + "@Param5,";
                    strSQL = strSQL + "@maDate);";
                    
                    SqlCommand sqlcommand = new SqlCommand(strSQL);
                    sqlcommand.Parameters.AddWithValue("@dashboard", user.dashboard);
                    sqlcommand.Parameters.AddWithValue("@type", user.type);
                    sqlcommand.Parameters.AddWithValue("@mid", user.mid);
                    sqlcommand.Parameters.AddWithValue("@order", user.order);
                    // dt goes through SqlDbType.DateTime, so the same 1753 lower bound applies as
                    // in the update.
                    sqlcommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = user.dt;
                    sqlcommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    sqlcommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    sqlcommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    sqlcommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    sqlcommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    sqlcommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    sqlcommand.Connection = myConnection;
                    sqlcommand.ExecuteNonQuery();

                    strSQL = "Select @@Identity";
                    sqlcommand.CommandText = strSQL;
                    // The int key replaces the item's compteur of 0, so
                    // TVTMessageItemsUpdateAllSQL will later update this row rather than insert it
                    // again.
                    user.compteur = Convert.ToInt32(sqlcommand.ExecuteScalar());

                    sqlcommand.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int timeAfter = (Environment.TickCount & Int32.MaxValue) - timeBefore;
                TVT.AjouteDebug("TVTMessageAdd: duration of SQL: " + timeAfter.ToString() + "ms");
            }
        }
    }
}
