/*
 * Reads and writes rows of the users and ApplicationItems tables of a SQL Server Compact database
 * through short-lived connections. Every public method except TVTUserDelete1CE opens its own
 * connection from myConnectionString, or from myConnectionStringRead for the item list. Each runs
 * one or more commands and then closes and disposes the connection in a finally block. Exceptions
 * are caught and their message is stored in the shared error field rather than rethrown. Inserts
 * read the new row's key back with Select @@Identity on the same connection and store it on the
 * object passed in, and when TVT.traceDuration is set the elapsed milliseconds are logged through
 * TVT.AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes the users row whose Compteur equals id, on a connection the caller owns and must
        /// already have opened. The method neither opens nor closes that connection and has no try
        /// block, so any exception from the command reaches the caller. TVTUserDeleteCE is the
        /// wrapper that supplies a fresh connection and catches failures.
        /// </summary>
        public void TVTUserDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            //-----------------------------------
            //user users
            //-----------------------------------
            SqlCeCommand myCommand = new SqlCeCommand("DELETE FROM users WHERE (((users.Compteur)=" + id.ToString() + "));");
            // The command has no connection until this assignment, and ExecuteNonQuery needs an
            // open one. That is why the caller must have called Open before passing the connection
            // in.
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Deletes one user by id through TVTUserDelete1CE on a connection opened just for this
        /// call. The connection is closed and disposed whether or not the delete succeeds.
        /// </summary>
        public void TVTUserDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;

            // Masking with int.MaxValue clears the sign bit, so the start tick is never negative
            // even after Environment.TickCount has wrapped. For example, a raw tick of -5 becomes
            // 2147483643.
            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The connection is passed by ref, but TVTUserDelete1CE does not reassign it,
                    // so the finally block below still closes the same object.
                    TVTUserDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed here. The only trace of a failure is the message left
                // in the shared error field, which is overwritten by the next failing call in this
                // class.
                error = e.Message;
            }
            finally
            {
                // Close is called only while the connection is still open, because Open itself may
                // have thrown. Dispose runs in every case where the constructor succeeded.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            // Timing covers connection setup, the SQL and cleanup. It is reported only when
            // TVT.traceDuration is on.
            if (TVT.traceDuration)
            {
                int tickCount = Environment.TickCount & int.MaxValue;
                // Both ticks are in milliseconds, so a start of 1000 and an end of 1250 log 250ms.
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }


        /// <summary>
        /// Inserts one users row built from user, with company_ID supplied separately, then writes
        /// the generated key into user.Compteur. On failure the message goes to error and Compteur
        /// keeps whatever value it had before.
        /// </summary>
        public void TVTUserAddCE(TVTUser user, int company_ID)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The column list names thirty columns, and the VALUES list must supply thirty
                    // values in the same order. Six of them are ? markers (Name, Password, email,
                    // info, rightString, startingLevelTemplates1). The rest are quoted literals
                    // built from ToString, so a company_ID of 12 is written as '12'. Adding a
                    // column means extending both lists at the same position.
                    string cmd = "";
                    //-----------------------------------
                    //add user users
                    //-----------------------------------

                    //Add a new data row
                    cmd = "INSERT INTO users([Name],[Password],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]) VALUES (";
                    //Name
                    cmd += "?,";
                    //Password
                    cmd += "?,";
                    //Groupe
                    cmd += "'" + user.Groupe.ToString() + "',";
                    //email
                    cmd += "?,";
                    //info
                    cmd += "?,";
                    //company_ID
                    cmd += "'" + company_ID.ToString() + "',";
                    //flag
                    cmd += "'" + user.flag.ToString() + "',";
                    //startingLevel
                    cmd += "'" + user.startingLevel.ToString() + "',";
                    //rightString
                    cmd += "?,";
                    //startingLevelDesigns
                    cmd += "'" + user.startingLevelDesigns.ToString() + "',";
                    //startingLevelCommands
                    cmd += "'" + user.startingLevelCommands.ToString() + "',";
                    //startingLevelVideos
                    cmd += "'" + user.startingLevelVideos.ToString() + "',";
                    //startingLevelGroups
                    cmd += "'" + user.startingLevelGroups.ToString() + "',";
                    //startingLevelDashboard
                    cmd += "'" + user.startingLevelDashboard.ToString() + "',";
                    //startingLevelMessage
                    cmd += "'" + user.startingLevelMessage.ToString() + "',";
                    //startingLevelTemplates
                    cmd += "'" + user.startingLevelTemplates.ToString() + "',";
                    //startingLevelDatabase
                    cmd += "'" + user.startingLevelDatabase.ToString() + "',";
                    //startingLevelMD
                    cmd += "'" + user.startingLevelMD.ToString() + "',";
                    //startingLevelTemplates1
                    cmd += "?,";
                    //startingLevelTemplates1b
                    cmd += "'" + user.startingLevelTemplates1b.ToString() + "',";
                    //Admin
                    cmd += "'" + user.Admin.ToString() + "',";
                    //dashboardNum
                    cmd += "'" + user.dashboardNum.ToString() + "',";
                    //referencedUser
                    cmd += "'" + user.referencedUser.ToString() + "',";
                    //bookingConfigurationNum
                    cmd += "'" + user.bookingConfigurationNum.ToString() + "',";
                    //headLevelDesigns
                    cmd += "'" + user.headLevelDesigns.ToString() + "',";
                    //headLevelVideos
                    cmd += "'" + user.headLevelVideos.ToString() + "',";
                    //headLevelTemplates
                    cmd += "'" + user.headLevelTemplates.ToString() + "',";
                    //headLevelDatabase
                    cmd += "'" + user.headLevelDatabase.ToString() + "',";
                    //headLevelTemplates1b
                    cmd += "'" + user.headLevelTemplates1b.ToString() + "',";
                    //headLevel
                    cmd += "'" + user.headLevel.ToString() + "');";

                    // This log runs before the null checks below. A null Name therefore logs as
                    // just "TVTUserAdd:".
                    TVT.AjouteDebug("TVTUserAdd:" + user.Name);

                    // Only Name and Password are replaced by an empty string when null. email,
                    // info and startingLevelTemplates1 are bound exactly as they are.
                    if (user.Name == null)
                    {
                        user.Name = "";
                    }
                    if (user.Password == null)
                    {
                        user.Password = "";
                    }

                    SqlCeCommand myCommand = new SqlCeCommand(cmd);

                    // The parameters are added in the same order as the ? markers appear in the
                    // INSERT text: Name, Password, email, info, rightString,
                    // startingLevelTemplates1. Reordering either the markers or these calls
                    // changes which value lands in which column.
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    myCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 50).Value = user.Password;
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;

                    // An empty or null rightString is bound as an empty string with size 50.
                    // Otherwise the size is twice the length plus one: for "abc" the length is 3,
                    // len becomes 4, and the declared size is 8.
                    if (user.rightString == null || user.rightString == "") {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    } else {
                        int len = user.rightString.Length;
                        len++;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, len*2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;

                    // The command is built without a connection and attached only here, after all
                    // parameters have been added and just before it runs.
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // The same command object and open connection are reused to read @@Identity.
                    // This must happen before the connection is closed, so that the identity comes
                    // from the insert just executed. Convert.ToInt32 turns the scalar into the int
                    // stored in Compteur.
                    cmd = "Select @@Identity";
                    myCommand.CommandText = cmd;
                    user.Compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // If the insert fails, the identity query never runs, so user.Compteur is left
                // unchanged. The Name and Password nulls may already have been replaced by empty
                // strings.
                error = e.Message;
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns every ApplicationItems row whose dashboard column equals dashboard, sorted by
        /// order1. Each row is mapped into a TVTDashboardItem. An empty list means either no
        /// matching rows or a failure before the first row; the two cases are told apart only by
        /// error.
        /// </summary>
        public List<TVTDashboardItem> getTVTDashboardItemListCE(int dashboard)
        {
            List<TVTDashboardItem> ldi = new List<TVTDashboardItem>();
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                // This is the one method here that uses myConnectionStringRead rather than
                // myConnectionString.
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // SELECT * is read by column position below. The ORDER BY on order1 is what
                    // puts the returned list in display order.
                    SqlCeCommand myCommand = new SqlCeCommand("SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard.ToString() + ") ORDER BY ApplicationItems.order1;");
                    myCommand.Connection = myConnection;

                    SqlCeDataReader reader = myCommand.ExecuteReader();

                    // Columns are taken by ordinal. Positions 0 to 4 are the ints compteur,
                    // dashboard, type, mid and order, and positions 5 to 10 are the strings name
                    // and Param1 to Param5. This matches the table's column order only as long as
                    // SELECT * returns columns in that layout.
                    while (reader.Read())
                    {
                        TVTDashboardItem di = new TVTDashboardItem();

                        // A NULL column is skipped, so the matching field keeps the value
                        // TVTDashboardItem's constructor gave it.
                        if (!reader.IsDBNull(0))
                        {
                            di.compteur = (int)reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            di.dashboard = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            di.type = reader.GetInt32(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            di.mid = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            di.order = reader.GetInt32(4);
                        }
                        // Columns 5 and up are read with GetString. A non-text value in any of
                        // those columns would throw, and the catch below would end the read.
                        if (!reader.IsDBNull(5))
                        {
                            di.name = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            di.Param1 = reader.GetString(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            di.Param2 = reader.GetString(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            di.Param3 = reader.GetString(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            di.Param4 = reader.GetString(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            di.Param5 = reader.GetString(10);
                        }
                        // An item is added only after all eleven columns have been read. A failure
                        // in the middle of a row drops that row but keeps the earlier ones.
                        ldi.Add(di);
                    }
                    // The reader is closed here on the normal path. On an exception it is left to
                    // the connection dispose in the finally block.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception e)
            {
                // On failure, the list returned still holds the rows read before the exception,
                // and the message is both stored in error and logged.
                error = e.Message;
                TVT.AjouteDebug("getTVTDashboardList: error=" + error);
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + duration.ToString() + "ms");
            }

            return (ldi);
        }

        /// <summary>
        /// Rewrites the name, type1, mid, order1 and Param1 to Param5 columns of the
        /// ApplicationItems row whose Compteur equals user.compteur. The dashboard column is not
        /// touched. A compteur matching no row updates nothing and raises no error.
        /// </summary>
        public void TVTDashboardItemsUpdateCE(TVTDashboardItem user)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string cmd = "";
                    //-----------------------------------
                    //update application item
                    //-----------------------------------
                    cmd = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                    // type, mid and order are inlined as quoted literals, while name and the five
                    // Params go through ? markers. For example, an order of 3 is written as
                    // order1='3'.
                    cmd += ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                    cmd += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                    cmd += ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                    //Param1
                    cmd += ",ApplicationItems.[Param1]=?";
                    //Param2
                    cmd += ",ApplicationItems.[Param2]=?";
                    //Param3
                    cmd += ",ApplicationItems.[Param3]=?";
                    //Param4
                    cmd += ",ApplicationItems.[Param4]=?";
                    //Param5
                    cmd += ",ApplicationItems.[Param5]=?";

                    // The WHERE clause is appended after every SET item, so any new SET column
                    // must be added before this line.
                    cmd += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";

                    // The full SQL text is logged on every call, not only when tracing is enabled.
                    // The ? markers appear in the log unfilled.
                    TVT.AjouteDebug("TVTDashboardItemUpdate:" + cmd);

                    SqlCeCommand myCommand = new SqlCeCommand(cmd);

                    // The six parameters follow the order of the ? markers in the SET clause:
                    // name, then Param1 to Param5. name is declared with size 255 and each Param
                    // with 4000.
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
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("TVTDashboardUpdate error:" + error);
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Saves a whole dashboard in one connection. Items in ldi with compteur 0 are inserted,
        /// other items in ldi are updated by compteur, and then every item in ldiD is deleted by
        /// compteur. Returns true when at least one insert ran, which tells the caller that new
        /// keys were written into the items.
        /// </summary>
        public bool TVTDashboardItemsUpdateAllCE(TVTDashboard dashboard)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            // modif is set only on the insert path, so a call that only updates or deletes returns
            // false.
            bool modif = false;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    // No transaction wraps the loop. Each statement is stored as soon as it runs,
                    // so an exception partway leaves the earlier inserts, updates and deletes in
                    // place and skips everything after it.
                    myConnection.Open();

                    string cmd = "";

                    // A null or empty ldi skips straight to the deletions. Null-checking ldi here,
                    // and ldiD below, keeps a dashboard with only one list filled from throwing.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int k = 0; k < dashboard.ldi.Count; k++)
                        {
                            TVTDashboardItem dbItem = dashboard.ldi[k];

                            // A compteur of 0 marks an item that has no row yet. After the insert
                            // it receives its identity, so saving the same dashboard again updates
                            // that row instead of inserting a duplicate.
                            if (dbItem.compteur == 0)
                            {
                                //-----------------------------------
                                //add user application item
                                //-----------------------------------
                                cmd = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                //Dashboard 
                                cmd += "'" + dbItem.dashboard.ToString() + "',";
                                //Type
                                cmd += "'" + dbItem.type.ToString() + "',";
                                //mid
                                cmd += "'" + dbItem.mid.ToString() + "',";
                                //order
                                cmd += "'" + dbItem.order.ToString() + "',";
                                //name
                                cmd += "?,";
                                //Param1
                                cmd += "?,";
                                //Param2
                                cmd += "?,";
                                //Param3
                                cmd += "?,";
                                //Param4
                                cmd += "?,";
                                //Param5
                                cmd += "?);";

                                // The insert sets dashboard from dbItem.dashboard, not from the
                                // dashboard object passed in. Each item must therefore already
                                // carry its dashboard's key.
                                SqlCeCommand myCommand2 = new SqlCeCommand(cmd);

                                myCommand2.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = dbItem.name;
                                myCommand2.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = dbItem.Param1;
                                myCommand2.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = dbItem.Param2;
                                myCommand2.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = dbItem.Param3;
                                myCommand2.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = dbItem.Param4;
                                myCommand2.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = dbItem.Param5;

                                // The insert command is built with no connection and attached
                                // here, just before it runs.
                                myCommand2.Connection = myConnection;

                                myCommand2.ExecuteNonQuery();

                                // Reading @@Identity right after the insert, on the same open
                                // connection, gives that item's new key. It is stored in dbItem,
                                // which is the same object held in ldi.
                                cmd = "Select @@Identity";
                                myCommand2.CommandText = cmd;
                                dbItem.compteur = Convert.ToInt32(myCommand2.ExecuteScalar());

                                myCommand2.Dispose();
                                modif = true;
                            }
                            else
                            {
                                //-----------------------------------
                                //update user application item
                                //-----------------------------------
                                cmd = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                                cmd += ",ApplicationItems.[type1]='" + dbItem.type.ToString() + "'";
                                cmd += ",ApplicationItems.[mid]='" + dbItem.mid.ToString() + "'";
                                cmd += ",ApplicationItems.[order1]='" + dbItem.order.ToString() + "'";
                                //Param1
                                cmd += ",ApplicationItems.[Param1]=?";
                                //Param2
                                cmd += ",ApplicationItems.[Param2]=?";
                                //Param3
                                cmd += ",ApplicationItems.[Param3]=?";
                                //Param4
                                cmd += ",ApplicationItems.[Param4]=?";
                                //Param5
                                cmd += ",ApplicationItems.[Param5]=?";

                                cmd += " WHERE ((ApplicationItems.Compteur)=" + dbItem.compteur.ToString() + ");";

                                // As in TVTDashboardItemsUpdateCE, the SQL text is logged on every
                                // update, whether or not tracing is on.
                                TVT.AjouteDebug("TVTDashboardItemUpdate:" + cmd);

                                SqlCeCommand myCommand2 = new SqlCeCommand(cmd);

                                // The parameter order must follow the ? markers in the SET clause:
                                // name, then Param1 to Param5.
                                myCommand2.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = dbItem.name;
                                myCommand2.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = dbItem.Param1;
                                myCommand2.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = dbItem.Param2;
                                myCommand2.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = dbItem.Param3;
                                myCommand2.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = dbItem.Param4;
                                myCommand2.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = dbItem.Param5;

                                myCommand2.Connection = myConnection;
                                myCommand2.ExecuteNonQuery();

                                myCommand2.Dispose();
                            }
                        }
                    }

                    // Deletions run after all inserts and updates. An item in ldiD is deleted by
                    // its compteur, so one still at 0 matches no row and deletes nothing.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        //-----------------------------------
                        //delete user application item
                        //-----------------------------------
                        for (int k = 0; k < dashboard.ldiD.Count; k++)
                        {
                            TVTDashboardItem dbItem = dashboard.ldiD[k];

                            // The deleted items stay in ldiD, and their compteur values are not
                            // reset.
                            SqlCeCommand myCommand = new SqlCeCommand("DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + dbItem.compteur.ToString() + "));");
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("TVTDashboardItemsUpdateAllCE error:" + error);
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }

            // If an exception stops the work after an insert has run, this still returns true,
            // even though error is set.
            return (modif);
        }

        /// <summary>
        /// Deletes the single ApplicationItems row whose compteur equals id. A missing id deletes
        /// nothing and sets no error.
        /// </summary>
        public void TVTDashboardItemDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // id is an int and is written straight into the WHERE clause as a number.
                    SqlCeCommand myCommand = new SqlCeCommand("DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // This catch, unlike the one in the item update, stores the message without
                // logging it.
                error = e.Message;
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes every ApplicationItems row whose dashboard column equals dashboard.compteur, in
        /// one statement. The ldi and ldiD lists on the object are left untouched, so their items
        /// keep their old compteur values.
        /// </summary>
        public void TVTDashboardItemDeleteAllCE(TVTDashboard dashboard)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    //-----------------------------------
                    //delete user application item
                    //-----------------------------------

                    SqlCeCommand myCommand = new SqlCeCommand("DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur.ToString() + "));");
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one ApplicationItems row from user and writes the generated key back into
        /// user.compteur. The item's existing compteur is ignored, so calling this twice creates
        /// two rows.
        /// </summary>
        public void TVTDashboardItemAddCE(TVTDashboardItem user)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string cmd = "";
                    //-----------------------------------
                    //add user application item
                    //-----------------------------------
                    cmd = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    //Dashboard 
                    cmd += "'" + user.dashboard.ToString() + "',";
                    //Type
                    cmd += "'" + user.type.ToString() + "',";
                    //mid
                    cmd += "'" + user.mid.ToString() + "',";
                    //order
                    cmd += "'" + user.order.ToString() + "',";
                    //name
                    cmd += "?,";
                    //Param1
                    cmd += "?,";
                    //Param2
                    cmd += "?,";
                    //Param3
                    cmd += "?,";
                    //Param4
                    cmd += "?,";
                    //Param5
                    cmd += "?);";

                    // The parameter order matches the ? markers in VALUES: name, then Param1 to
                    // Param5. dashboard, type, mid and order are inlined as quoted literals.
                    SqlCeCommand myCommand = new SqlCeCommand(cmd);

                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // The identity is read on the same command and connection before either is
                    // disposed, so it belongs to the row just inserted.
                    cmd = "Select @@Identity";
                    myCommand.CommandText = cmd;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                // On failure user.compteur keeps its previous value, and the message is both
                // stored and logged.
                TVT.AjouteDebug("TVTDashboardAdd: error:" + error);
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item of dashboard.ldi as a new row, whatever its current compteur, and
        /// writes each new key back into the item. All inserts share one connection but no
        /// transaction.
        /// </summary>
        public void TVTDashboardItemAddAllCE(TVTDashboard dashboard)
        {
            SqlCeConnection myConnection = null;

            int tickDuration = Environment.TickCount & int.MaxValue;


            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();


                    // ldi is not null-checked here. A null list throws, the exception is caught
                    // below, and error receives its message with nothing inserted.
                    for (int k = 0; k < dashboard.ldi.Count; k++)
                    {
                        // Each item is taken from the list in order. A failure stops the loop, so
                        // items before it are stored and carry new keys while later ones are left
                        // unchanged.
                        TVTDashboardItem users = dashboard.ldi[k];
                        string cmd;
                        //-----------------------------------
                        //add user application item
                        //-----------------------------------
                        cmd = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        //Dashboard 
                        cmd += "'" + users.dashboard.ToString() + "',";
                        //Type
                        cmd += "'" + users.type.ToString() + "',";
                        //mid
                        cmd += "'" + users.mid.ToString() + "',";
                        //order
                        cmd += "'" + users.order.ToString() + "',";
                        //name
                        cmd += "?,";
                        //Param1
                        cmd += "?,";
                        //Param2
                        cmd += "?,";
                        //Param3
                        cmd += "?,";
                        //Param4
                        cmd += "?,";
                        //Param5
                        cmd += "?);";

                        // A new command is built for each item and disposed at the end of the
                        // pass, while the connection stays open across the whole loop.
                        SqlCeCommand myCommand = new SqlCeCommand(cmd);

                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = users.name;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = users.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = users.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = users.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = users.Param4;
                        myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = users.Param5;

                        myCommand.Connection = myConnection;

                        myCommand.ExecuteNonQuery();

                        cmd = "Select @@Identity";
                        myCommand.CommandText = cmd;
                        // Reading @@Identity right after each insert, before the next one runs,
                        // ties each key to its own item.
                        users.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // The message is stored without logging. Items already inserted before the failure
                // remain in the table.
                error = e.Message;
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
                int tickCount = Environment.TickCount & int.MaxValue;
                int duration = tickCount - tickDuration;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }
    }
}
