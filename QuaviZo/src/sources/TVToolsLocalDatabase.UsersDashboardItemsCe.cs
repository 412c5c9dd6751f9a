/*
 * Stores and reads rows of the users and ApplicationItems tables in a SQL Server Compact database,
 * opening a new SqlCeConnection for each public call. Each public method builds one or more
 * commands, writes numeric fields into the SQL text as quoted literals, and binds string fields to
 * positional ? markers. It runs the commands and then closes and disposes the connection in a
 * finally block. Apart from TVTUserDelete1CE, which works on a connection the caller has opened,
 * failures are caught and their message is stored in the shared error field instead of being
 * thrown. Inserts read back @@Identity on the same connection and write the new key onto the
 * object passed in, and when TVT.traceDuration is set each method logs its elapsed milliseconds
 * through TVT.AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    /// <summary>
    /// Database class. 
    /// </summary>
    public partial class TVToolsLocalDatabase
    {
        #region TVTUser

        /// <summary>
        /// This procedure updates a TVTUser with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="user">TVTUser to be updated.</param>
        public void TVTUserUpdateCE(TVTUser user)
        {
            // Kept null until it is constructed, so that the finally block can tell whether a
            // connection object exists that needs closing and disposing.
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the stored tick value is
            // non-negative even after Environment.TickCount becomes negative; for example, a
            // TickCount of -5 becomes 2147483643.
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Writes use myConnectionString, while the list reader further down uses
                // myConnectionStringRead.
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The ? markers are filled in the order in which parameters are added below,
                    // so the 11 markers in this statement must stay in step with the 11 Add calls.
                    // In order they are Name, Password, param1 to param5, email, info, rightString
                    // and startingLevelTemplates1.
                    string mySql = "UPDATE users SET users.[Name]=?,users.[Password]=?,users.[param1]=?,users.[param2]=?,users.[param3]=?,users.[param4]=?,users.[param5]=?,";
                    // Fields that are not bound are spliced into the text through ToString and
                    // wrapped in quotes, and the engine converts them to the column type. A new
                    // column must take one of the two forms, and a ? marker also needs an Add call
                    // at the matching position.
                    mySql += "users.[Groupe]='" + user.Groupe.ToString() + "',";
                    mySql += "users.[email]=?,";
                    mySql += "users.[info]=?,";
                    mySql += "users.[flag]='" + user.flag.ToString() + "',";
                    mySql += "users.[startingLevel]='" + user.startingLevel.ToString() + "',";
                    mySql += "users.[rightString]=?,";
                    mySql += "users.[startingLevelDesigns]='" + user.startingLevelDesigns.ToString() + "',";
                    mySql += "users.[startingLevelCommands]='" + user.startingLevelCommands.ToString() + "',";
                    mySql += "users.[startingLevelVideos]='" + user.startingLevelVideos.ToString() + "',";
                    mySql += "users.[startingLevelGroups]='" + user.startingLevelGroups.ToString() + "',";
                    mySql += "users.[startingLevelDashboard]='" + user.startingLevelDashboard.ToString() + "',";
                    mySql += "users.[startingLevelMessage]='" + user.startingLevelMessage.ToString() + "',";
                    mySql += "users.[startingLevelTemplates]='" + user.startingLevelTemplates.ToString() + "',";
                    mySql += "users.[startingLevelDatabase]='" + user.startingLevelDatabase.ToString() + "',";
                    mySql += "users.[startingLevelMD]='" + user.startingLevelMD.ToString() + "',";
                    mySql += "users.[startingLevelTemplates1]=?,";
                    mySql += "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b.ToString() + "',";
                    mySql += "users.[Admin]='" + user.Admin.ToString() + "',";
                    mySql += "users.[dashboardNum]='" + user.dashboardNum.ToString() + "',";
                    mySql += "users.[referencedUser]='" + user.referencedUser.ToString() + "',";
                    mySql += "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum.ToString() + "',";
                    mySql += "users.[headLevelDesigns]='" + user.headLevelDesigns.ToString() + "',";
                    mySql += "users.[headLevelVideos]='" + user.headLevelVideos.ToString() + "',";
                    mySql += "users.[headLevelTemplates]='" + user.headLevelTemplates.ToString() + "',";
                    mySql += "users.[headLevelDatabase]='" + user.headLevelDatabase.ToString() + "',";
                    mySql += "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b.ToString() + "',";
                    // This is the last assignment, so it has no trailing comma, because the WHERE
                    // clause follows directly.
                    mySql += "users.[headLevel]='" + user.headLevel.ToString() + "'";


                    // Only the row whose Compteur equals user.Compteur is changed. The count
                    // returned by ExecuteNonQuery is not checked, so when no row matches, the call
                    // still completes without any report.
                    mySql += " WHERE ((users.Compteur)=" + user.Compteur.ToString() + ");";
                    SqlCeCommand myCommand = new SqlCeCommand(mySql);

                    // The Add calls bind the ? markers by position, so their order is part of the
                    // statement and must change whenever the SQL text is reordered.
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    myCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 50).Value = user.Password;
                    myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = user.param1;
                    myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2;
                    myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.param3;
                    myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4;
                    myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5;
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;

                    // A null or empty rightString is bound as an empty string with a declared size
                    // of 50, so the column receives '' rather than NULL.
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // Otherwise the declared size is twice the length plus one. A 3-character
                        // rightString gives size 4 and a declared size of 8.
                        int size = user.rightString.Length;
                        size++;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, size * 2).Value = user.rightString;
                    }

                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;

                    // The command is created without a connection and is attached only here, once
                    // every parameter is in place. ExecuteNonQuery then runs the UPDATE on the
                    // open connection.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here, including a failure while opening the connection or
                // executing the statement. The message is kept in error and logged, and the method
                // returns normally, so the caller sees no exception.
                error = ex.Message;
                TVT.AjouteDebug("TVTUserUpdate: error=" + error);
            }
            finally
            {
                // This runs on success and on failure. Close is called only when the connection
                // actually reached the Open state, and Dispose follows whenever a connection
                // object was created.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            // The end time is taken after the connection is released, so the logged duration
            // covers opening, executing and closing. For example, a start of 1000 and an end of
            // 1250 log 250ms.
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// This procedure deletes a TVTUser with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="id">Id of TVTUser to delete.</param>
        public void TVTUserDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            // This works on a connection that the caller has already opened and does not close it.
            // Exceptions are not caught here, so they reach the caller, which in TVTUserDeleteCE
            // stores them in error.
            string mySql = "DELETE FROM users WHERE (((users.Compteur)=" + id.ToString() + "));";
            SqlCeCommand myCommand = new SqlCeCommand(mySql);
            myCommand.Connection = myConnection;
            // An id that matches no row deletes nothing and raises no error.
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// This procedure deletes a TVTUser with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="id">Id of TVTUser to delete.</param>
        public void TVTUserDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                // This method owns the connection: it opens it, passes it to TVTUserDelete1CE for
                // the DELETE, and closes and disposes it in its own finally block.
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    TVTUserDelete1CE(ref myConnection, id);
                }
            }
            catch (Exception ex)
            {
                // Unlike the update and list methods, this one stores the failure in error but
                // does not log it.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// This procedure adds a TVTUser with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="user">TVTUser to be added.</param>
        /// <param name="company_ID">Id of company.</param>
        public void TVTUserAddCE(TVTUser user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // The column list and the VALUES list must stay aligned entry by entry. Six
                    // values are ? markers, namely Name, Password, email, info, rightString and
                    // startingLevelTemplates1, and the Add calls below bind them in that order.
                    string mySql = "INSERT INTO users([Name],[Password],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]) VALUES (";
                    mySql += "?,";
                    mySql += "?,";
                    mySql += "'" + user.Groupe.ToString() + "',";
                    mySql += "?,";
                    mySql += "?,";
                    // company_ID comes from the method argument, not from the user object, so the
                    // caller chooses the company at insert time.
                    mySql += "'" + company_ID.ToString() + "',";
                    mySql += "'" + user.flag.ToString() + "',";
                    mySql += "'" + user.startingLevel.ToString() + "',";
                    mySql += "?,";
                    mySql += "'" + user.startingLevelDesigns.ToString() + "',";
                    mySql += "'" + user.startingLevelCommands.ToString() + "',";
                    mySql += "'" + user.startingLevelVideos.ToString() + "',";
                    mySql += "'" + user.startingLevelGroups.ToString() + "',";
                    mySql += "'" + user.startingLevelDashboard.ToString() + "',";
                    mySql += "'" + user.startingLevelMessage.ToString() + "',";
                    mySql += "'" + user.startingLevelTemplates.ToString() + "',";
                    mySql += "'" + user.startingLevelDatabase.ToString() + "',";
                    mySql += "'" + user.startingLevelMD.ToString() + "',";
                    mySql += "?,";
                    mySql += "'" + user.startingLevelTemplates1b.ToString() + "',";
                    mySql += "'" + user.Admin.ToString() + "',";
                    mySql += "'" + user.dashboardNum.ToString() + "',";
                    mySql += "'" + user.referencedUser.ToString() + "',";
                    mySql += "'" + user.bookingConfigurationNum.ToString() + "',";
                    mySql += "'" + user.headLevelDesigns.ToString() + "',";
                    mySql += "'" + user.headLevelVideos.ToString() + "',";
                    mySql += "'" + user.headLevelTemplates.ToString() + "',";
                    mySql += "'" + user.headLevelDatabase.ToString() + "',";
                    mySql += "'" + user.headLevelTemplates1b.ToString() + "',";
                    // The final value closes both the VALUES list and the statement.
                    mySql += "'" + user.headLevel.ToString() + "');";

                    // This line is logged before the null checks below, so a null Name produces a
                    // log line that ends right after the colon.
                    TVT.AjouteDebug("TVTUserAdd:" + user.Name);

                    // A null Name or Password is replaced by an empty string on the caller's
                    // object itself. email and info are bound exactly as they are.
                    if (user.Name == null) user.Name = "";
                    if (user.Password == null) user.Password = "";

                    SqlCeCommand myCommand = new SqlCeCommand(mySql);

                    // parameters
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    myCommand.Parameters.Add("@Password", SqlDbType.NVarChar, 50).Value = user.Password;
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;
                    // rightString is sized the same way as in TVTUserUpdateCE: an empty string
                    // with size 50 when empty, otherwise twice the length plus one.
                    if (user.rightString == null || user.rightString == "")
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int size = user.rightString.Length;
                        size++;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, size * 2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;

                    myCommand.Connection = myConnection;
                    // The INSERT has to run before the identity query below, on the same command
                    // and connection.
                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same open connection immediately after the insert,
                    // which is what links the value to this row. Reusing the command object keeps
                    // that connection.
                    mySql = "Select @@Identity";
                    myCommand.CommandText = mySql;
                    // The new key is written back into user.Compteur, which is the value
                    // TVTUserUpdateCE and the delete methods use to find this row later.
                    // Convert.ToInt32 turns the returned scalar into an int.
                    user.Compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // If the insert or the identity query fails, user.Compteur keeps its previous
                // value and only error reflects the failure.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }
        #endregion

        #region TVTDashboardItem

        /// <summary>
        /// Returns a list of TVTDashboardItem.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="dashboard">Id of dashboard.</param>
        /// <returns></returns>
        public List<TVTDashboardItem> getTVTDashboardItemListCE(int dashboard)
        {
            // The list is created before the try block and returned afterwards, so the method
            // never returns null. A failure returns whatever rows were read before it, which can
            // be none.
            List<TVTDashboardItem> ldi = new List<TVTDashboardItem>();
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                // This method reads through myConnectionStringRead, which is a different
                // connection string from the one the write methods use.
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * ties the ordinal reads below to the column order of
                    // ApplicationItems. Column 0 is compteur, 1 is dashboard, 2 is type, 3 is mid,
                    // 4 is order, 5 is name, and 6 to 10 are Param1 to Param5. Rows arrive sorted
                    // by order1, so the list follows that order.
                    string mySql = "SELECT * FROM ApplicationItems WHERE ((ApplicationItems.dashboard)=" + dashboard.ToString() + ") ORDER BY ApplicationItems.order1;";
                    SqlCeCommand myCommand = new SqlCeCommand(mySql);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        // A NULL column is skipped, so the matching field keeps the value that a
                        // new TVTDashboardItem starts with.
                        TVTDashboardItem dbi = new TVTDashboardItem();
                        if (!myReader.IsDBNull(0)) dbi.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) dbi.dashboard = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) dbi.type = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) dbi.mid = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) dbi.order = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) dbi.name = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) dbi.Param1 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) dbi.Param2 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) dbi.Param3 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) dbi.Param4 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) dbi.Param5 = myReader.GetString(10);

                        ldi.Add(dbi);
                    }
                    // The reader is closed here, before the finally block closes the connection it
                    // reads from.
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // The log label says getTVTDashboardList, which is the text to search for when
                // tracing this method.
                TVT.AjouteDebug("getTVTDashboardList: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + duration.ToString() + "ms");
            }
            return ldi;
        }

        /// <summary>
        /// This procedure updates a TVTDashBoardItem with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="user">TVTDashBoardItem to be updated.</param>
        public void TVTDashboardItemsUpdateCE(TVTDashboardItem user)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // name and Param1 to Param5 go through ? markers, which the Add calls below
                    // bind in the same order. type, mid and order are spliced in as quoted
                    // literals. The C# fields type and order are stored in the columns type1 and
                    // order1.
                    string mySql = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                    mySql += ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                    mySql += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                    mySql += ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                    mySql += ",ApplicationItems.[Param1]=?";
                    mySql += ",ApplicationItems.[Param2]=?";
                    mySql += ",ApplicationItems.[Param3]=?";
                    mySql += ",ApplicationItems.[Param4]=?";
                    mySql += ",ApplicationItems.[Param5]=?";
                    // The row is selected by user.compteur, which is the key that
                    // TVTDashboardItemAddCE and TVTDashboardItemsUpdateAllCE write back after an
                    // insert.
                    mySql += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                    // The whole SQL text is logged, with the ? markers still in place of the bound
                    // string values.
                    TVT.AjouteDebug("TVTDashboardItemUpdate:" + mySql);

                    SqlCeCommand myCommand = new SqlCeCommand(mySql);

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
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardUpdate error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// This procedure updates all items of a dashboard with SQLCommands.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="dashboard">TVTDashBoard containing items to be updated.</param>
        /// <returns></returns>
        public bool TVTDashboardItemsUpdateAllCE(TVTDashboard dashboard)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            // added becomes true once any item is inserted and is the method's return value;
            // updates and deletions leave it unchanged.
            bool added = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    // Every insert, update and delete below shares this one connection, and no
                    // transaction is opened. If one statement throws, the statements before it
                    // stay applied and the remaining items are not processed.
                    myConnection.Open();

                    // update or add items

                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        // The items in dashboard.ldi are handled one at a time, in list order, and
                        // each produces its own command.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTDashboardItem user = dashboard.ldi[i];
                            // A compteur of 0 marks an item that is not yet stored, so it is
                            // inserted and receives a key; any other value is updated in place.
                            // For example, items with compteur 0, 12 and 0 give two INSERTs, one
                            // UPDATE and a return value of true.
                            if (user.compteur == 0)
                            {
                                // new one
                                string mySql = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                mySql += "'" + user.dashboard.ToString() + "',";
                                mySql += "'" + user.type.ToString() + "',";
                                mySql += "'" + user.mid.ToString() + "',";
                                mySql += "'" + user.order.ToString() + "',";
                                mySql += "?,";
                                mySql += "?,";
                                mySql += "?,";
                                mySql += "?,";
                                mySql += "?,";
                                mySql += "?);";

                                // The Add calls below bind the six ? markers by position, in the
                                // order name, Param1 to Param5, matching the column list.
                                SqlCeCommand myCommand = new SqlCeCommand(mySql);

                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                mySql = "Select @@Identity";
                                myCommand.CommandText = mySql;
                                // The key is written back into the item held in dashboard.ldi. A
                                // later call with the same dashboard therefore updates these rows
                                // instead of inserting them again.
                                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                                myCommand.Dispose();

                                added = true;
                            }
                            else
                            {
                                // update
                                string mySql = "UPDATE ApplicationItems SET ApplicationItems.[name]=?";
                                // This is the same statement that TVTDashboardItemsUpdateCE
                                // builds, so a change to one should be mirrored in the other.
                                mySql += ",ApplicationItems.[type1]='" + user.type.ToString() + "'";
                                mySql += ",ApplicationItems.[mid]='" + user.mid.ToString() + "'";
                                mySql += ",ApplicationItems.[order1]='" + user.order.ToString() + "'";
                                mySql += ",ApplicationItems.[Param1]=?";
                                mySql += ",ApplicationItems.[Param2]=?";
                                mySql += ",ApplicationItems.[Param3]=?";
                                mySql += ",ApplicationItems.[Param4]=?";
                                mySql += ",ApplicationItems.[Param5]=?";
                                mySql += " WHERE ((ApplicationItems.Compteur)=" + user.compteur.ToString() + ");";
                                TVT.AjouteDebug("TVTDashboardItemUpdate:" + mySql);

                                SqlCeCommand myCommand = new SqlCeCommand(mySql);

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

                    // delete items

                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        // Deletions run only after every item in ldi has been handled, and each
                        // removes the row whose compteur matches. An item whose compteur matches
                        // no row deletes nothing.
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTDashboardItem user = dashboard.ldiD[i];

                            // Only the compteur of each item in ldiD is used; its other fields are
                            // ignored.
                            string mySql = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + user.compteur.ToString() + "));";
                            SqlCeCommand myCommand = new SqlCeCommand(mySql);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardItemsUpdateAllCE error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                // This reuses the TVTDashboardUpdate label, so the duration lines of this method
                // and TVTDashboardItemsUpdateCE look identical in the log.
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration.ToString() + "ms");
            }
            // This is false when nothing was inserted, which includes a null or empty ldi and an
            // exception thrown before the first insert. It is true if any insert succeeded, even
            // when a later statement failed.
            return added;
        }

        /// <summary>
        /// This procedure deletes TVTDashbopardItem based on its id with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="id">Id of TVTDashboardItem to delete.</param>
        public void TVTDashboardItemDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // This removes the single ApplicationItems row whose compteur equals id; an id
                    // that matches no row deletes nothing.
                    string mySql = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.compteur)=" + id.ToString() + "));";
                    SqlCeCommand myCommand = new SqlCeCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The failure is stored in error but not logged, and the caller gets no exception.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// This procedure deletes all items of a dashboard with a SQLCommands.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="dashboard"></param>
        public void TVTDashboardItemDeleteAllCE(TVTDashboard dashboard)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // This deletes, in one statement, every row whose dashboard column equals
                    // dashboard.compteur. Only compteur is read from the dashboard object, not its
                    // ldi or ldiD lists.
                    string mySql = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + dashboard.compteur.ToString() + "));";
                    SqlCeCommand myCommand = new SqlCeCommand(mySql);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                // This shares the TVTDashboardDelete label with TVTDashboardItemDeleteCE.
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// This procedure adds a TVTDashboardItem with a SQLCommand.
        /// <para>- ADO</para>
        /// <para>- SQL</para>
        /// <para>- CE</para>
        /// <para>- autonomous</para>
        /// </summary>
        /// <param name="user"></param>
        public void TVTDashboardItemAddCE(TVTDashboardItem user)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The column list matches the INSERT in TVTDashboardItemsUpdateAllCE: four
                    // quoted numeric literals, then six ? markers bound in the order name, Param1
                    // to Param5.
                    string mySql = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    mySql += "'" + user.dashboard.ToString() + "',";
                    mySql += "'" + user.type.ToString() + "',";
                    mySql += "'" + user.mid.ToString() + "',";
                    mySql += "'" + user.order.ToString() + "',";
                    mySql += "?,";
                    mySql += "?,";
                    mySql += "?,";
                    mySql += "?,";
                    mySql += "?,";
                    mySql += "?);";

                    SqlCeCommand myCommand = new SqlCeCommand(mySql);

                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    // The INSERT has to run before the identity query below, on the same
                    // connection.
                    myCommand.ExecuteNonQuery();

                    mySql = "Select @@Identity";
                    myCommand.CommandText = mySql;
                    // The new key is stored in user.compteur, so later calls to
                    // TVTDashboardItemsUpdateCE or TVTDashboardItemDeleteCE with this object
                    // target the inserted row.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // If the insert fails, user.compteur keeps its previous value, and error plus the
                // log line are the only trace of the failure.
                error = ex.Message;
                TVT.AjouteDebug("TVTDashboardAdd: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                    myConnection = null;
                }
            }
            if (TVT.traceDuration)
            {
                int duration = Environment.TickCount & Int32.MaxValue;
                duration = duration - start;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + duration.ToString() + "ms");
            }
        }

        #endregion
    }
}
