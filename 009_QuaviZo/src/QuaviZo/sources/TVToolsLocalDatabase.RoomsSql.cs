/*
 * Reads and writes user and room records in a SQL Server database through ADO.NET commands. Each
 * public method that takes no connection opens its own. Writes use myConnectionString and room
 * reads use myConnectionStringRead. Those methods close and dispose the connection in finally and,
 * when TVT.traceDuration is set, log the elapsed milliseconds. Exceptions are not rethrown: the
 * message goes into this.error and usually into a TVT.AjouteDebug line, so callers learn of
 * failure only through that field. The overloads that take a SqlConnection expect it already open
 * and leave closing it to the caller, so several statements can share one connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        // USER

        public void TVTUserUpdateSQL(TVTUser user)
        {
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start value is non-negative.
            // The same mask is applied at the end and the two are subtracted; for example, a start
            // of 1000 and an end of 1250 log 250 ms.
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Embedded values are inserted between single quotes as their ToString text,
                    // so that text is what the server receives for those columns. The WHERE clause
                    // selects the row by the numeric Compteur, also taken from the user object.
                    SqlCommand myCommand = new SqlCommand("UPDATE users SET users.[Name]=@Name,users.[param1]=@param1,users.[param2]=@param2," +
                        "users.[param3]=@param3,users.[param4]=@param4,users.[param5]=@param5,users.[param6]=@param6," +
                        "users.[param7]=@param7,users.[param8]=@param8," +
                        "users.[Groupe]='" + user.Groupe.ToString() + "'," +
                        "users.[email]=@email," +
                        "users.[info]=@info," +
                        "users.[flag]='" + user.flag.ToString() + "'," +
                        "users.[startingLevel]='" + user.startingLevel.ToString() + "'," +
                        "users.[rightString]=@rightString," +
                        "users.[startingLevelDesigns]='" + user.startingLevelDesigns.ToString() + "'," +
                        "users.[startingLevelCommands]='" + user.startingLevelCommands.ToString() + "'," +
                        "users.[startingLevelVideos]='" + user.startingLevelVideos.ToString() + "'," +
                        "users.[startingLevelGroups]='" + user.startingLevelGroups.ToString() + "'," +
                        "users.[startingLevelDashboard]='" + user.startingLevelDashboard.ToString() + "'," +
                        "users.[startingLevelMessage]='" + user.startingLevelMessage.ToString() + "'," +
                        "users.[startingLevelTemplates]='" + user.startingLevelTemplates.ToString() + "'," +
                        "users.[startingLevelDatabase]='" + user.startingLevelDatabase.ToString() + "'," +
                        "users.[startingLevelMD]='" + user.startingLevelMD.ToString() + "'," +
                        "users.[startingLevelTemplates1]=@startingLevelTemplates1," +
                        "users.[startingLevelTemplates1b]='" + user.startingLevelTemplates1b.ToString() + "'," +
                        "users.[Admin]='" + user.Admin.ToString() + "'," +
                        "users.[dashboardNum]='" + user.dashboardNum.ToString() + "'," +
                        "users.[referencedUser]='" + user.referencedUser.ToString() + "'," +
                        "users.[bookingConfigurationNum]='" + user.bookingConfigurationNum.ToString() + "'," +
                        "users.[headLevelDesigns]='" + user.headLevelDesigns.ToString() + "'," +
                        "users.[headLevelVideos]='" + user.headLevelVideos.ToString() + "'," +
                        "users.[headLevelTemplates]='" + user.headLevelTemplates.ToString() + "'," +
                        "users.[headLevelDatabase]='" + user.headLevelDatabase.ToString() + "'," +
                        "users.[headLevelTemplates1b]='" + user.headLevelTemplates1b.ToString() + "'," +
                        "users.[headLevel]='" + user.headLevel.ToString() + "'," +
                        "users.[userType]='" + user.userType.ToString() + "'," +
                        "users.[var1]='" + user.var1.ToString() + "'," +
                        "users.[var2]='" + user.var2.ToString() + "'" +
                        " WHERE ((users.Compteur)=" + user.Compteur.ToString() + ");");

                    // Name and email are declared with 50 characters, the param fields with 4000
                    // and info with 512. A longer string is cut to the declared size when the
                    // parameter is sent.
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, 4000).Value = user.param1;
                    myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2;
                    // The param3 column is filled from user.Password, not from a param3 member, so
                    // that column holds the password value.
                    myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.Password;
                    myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4;
                    myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5;
                    myCommand.Parameters.Add("@param6", SqlDbType.NVarChar, 4000).Value = user.param6;
                    myCommand.Parameters.Add("@param7", SqlDbType.NVarChar, 4000).Value = user.param7;
                    myCommand.Parameters.Add("@param8", SqlDbType.NVarChar, 4000).Value = user.param8;
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;

                    // A null or empty rightString is bound as an empty string with a fixed size of
                    // 50. Otherwise the size is computed from the string, so the whole value is
                    // always sent.
                    if ((user.rightString == null) || (user.rightString == ""))
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        // The declared size is (Length + 1) * 2, which is always above the length.
                        // For example, a 10-character rightString gets size 22.
                        int size = user.rightString.Length;
                        size = size + 1;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, size * 2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;

                    // The command is bound to the connection opened above. Everything runs as one
                    // autocommit statement, with no transaction.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message replaces any earlier one. Nothing in these methods resets this.error
                // on success, so a message from an earlier failed call can still be there.
                this.error = e.Message;
                this.TVT.AjouteDebug("TVTUserUpdate: error=" + this.error);
            }
            finally
            {
                if (myConnection != null)
                {
                    // The connection is closed only if Open ran, then disposed in every case, so a
                    // failed Open still releases the object.
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }

            }
            // The timing is taken after finally, so it includes opening and closing the connection
            // as well as the statement itself.
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("TVTUserUpdate: duration of SQL: " + t + "ms");
            }
        }

        /// <summary>
        /// Works on a connection the caller has already opened. It is passed by ref but never
        /// reassigned here. It removes the user row and then that user's rows in logs and
        /// logsStats, as three separate autocommit commands. There is no catch, so an exception
        /// stops at the failing statement, keeps the earlier deletes, and propagates to the caller.
        /// </summary>
        public void TVTUserDelete1SQL(ref SqlConnection myConnection, int id)
        {
            // The user row is matched on Compteur, while the two log tables below are matched on
            // idUser with the same id.
            SqlCommand myCommand = new SqlCommand("DELETE FROM users WHERE (((users.Compteur)=" + id.ToString() + "));");

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            myCommand = new SqlCommand("DELETE FROM logs WHERE (((logs.idUser)=" + id.ToString() + "));");

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            myCommand = new SqlCommand("DELETE FROM logsStats WHERE (((logsStats.idUser)=" + id.ToString() + "));");

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

        }

        /// <summary>
        /// Opens a write connection and hands it to TVTUserDelete1SQL, which runs the three
        /// deletes. An exception from any of them lands in the catch here. Unlike the other
        /// methods, the catch only stores the message and writes no debug line.
        /// </summary>
        public void TVTUserDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    this.TVTUserDelete1SQL(ref myConnection, id);

                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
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
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("TVTUserDelete: duration of SQL: " + t + "ms");
            }
        }

        /// <summary>
        /// Inserts a new users row, taking company_ID from the argument rather than from the user
        /// object. It then reads the generated identity back into user.Compteur, so the caller's
        /// object carries the new id. The param1, param7 and param8 columns are not in the insert
        /// list, so the table supplies their values.
        /// </summary>
        public void TVTUserAddSQL(TVTUser user, int company_ID)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string query = "";
                    // The column list and the VALUES list built below are matched by position. A
                    // column added or moved here must be added or moved at the same place in the
                    // values, or data lands in the wrong column.
                    query = "INSERT INTO users([Name],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString]" +
                        ",[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard]" +
                        ",[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1]" +
                        ",[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum]" +
                        ",[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevelTemplates1b],[headLevel]" +
                    ",[param2],[param3],[param4],[param5],[param6],[userType],[var1],[var2]" +
                        ") VALUES (";
                    query += "@Name,"; //Name
                    query += "'" + user.Groupe.ToString() + "',";
                    query += "@email,";
                    query += "@info,";
                    // company_ID is written as quoted text in the position of the company_ID
                    // column, the fifth in the list.
                    query += "'" + company_ID.ToString() + "',";
                    query += "'" + user.flag.ToString() + "',";
                    query += "'" + user.startingLevel.ToString() + "',";
                    query += "@rightString,";
                    query += "'" + user.startingLevelDesigns.ToString() + "',";
                    query += "'" + user.startingLevelCommands.ToString() + "',";
                    query += "'" + user.startingLevelVideos.ToString() + "',";
                    query += "'" + user.startingLevelGroups.ToString() + "',";
                    query += "'" + user.startingLevelDashboard.ToString() + "',";
                    query += "'" + user.startingLevelMessage.ToString() + "',";
                    query += "'" + user.startingLevelTemplates.ToString() + "',";
                    query += "'" + user.startingLevelDatabase.ToString() + "',";
                    query += "'" + user.startingLevelMD.ToString() + "',";
                    query += "@startingLevelTemplates1,";
                    query += "'" + user.startingLevelTemplates1b.ToString() + "',";
                    query += "'" + user.Admin.ToString() + "',";
                    query += "'" + user.dashboardNum.ToString() + "',";
                    query += "'" + user.referencedUser.ToString() + "',";
                    query += "'" + user.bookingConfigurationNum.ToString() + "',";
                    query += "'" + user.headLevelDesigns.ToString() + "',";
                    query += "'" + user.headLevelVideos.ToString() + "',";
                    query += "'" + user.headLevelTemplates.ToString() + "',";
                    query += "'" + user.headLevelDatabase.ToString() + "',";
                    query += "'" + user.headLevelTemplates1b.ToString() + "',";
                    query += "'" + user.headLevel.ToString() + "',";
                    query += "@param2,";
                    query += "@param3,";
                    query += "@param4,";
                    query += "@param5,";
                    query += "@param6,";
                    query += "'" + user.userType.ToString() + "',";
                    query += "'" + user.var1.ToString() + "',";
                    query += "'" + user.var2.ToString() + "')";
                    this.TVT.AjouteDebug("TVTUserSQLAdd:" + user.Name);
                    // The logged query shows the embedded literals, but the parameter values
                    // appear only as placeholders such as @Name and @param3.
                    this.TVT.AjouteDebug("TVTUserSQL query=:" + query);
                    // The null replacement changes the caller's user object itself, not just the
                    // bound value, so the caller sees empty strings afterwards.
                    if (user.Name == null) user.Name = "";
                    if (user.Password == null) user.Password = "";

                    // The parameters added below must cover every placeholder written into the
                    // query: @Name, @email, @info, @rightString, @startingLevelTemplates1 and
                    // @param2 to @param6.
                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name;
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email;
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info;
                    myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, 4000).Value = user.param2;
                    myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, 4000).Value = user.Password;
                    myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, 4000).Value = user.param4;
                    myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, 4000).Value = user.param5;
                    myCommand.Parameters.Add("@param6", SqlDbType.NVarChar, 4000).Value = user.param6;
                    // Same sizing rule as the update. An empty or null rightString is sent as an
                    // empty string with size 50; otherwise the size is (Length + 1) * 2.
                    if ((user.rightString == null) || (user.rightString == ""))
                    {
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, 50).Value = "";
                    }
                    else
                    {
                        int size = user.rightString.Length;
                        size = size + 1;
                        myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, size * 2).Value = user.rightString;
                    }
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, 255).Value = user.startingLevelTemplates1;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // The same command, and so the same session, runs the identity query right
                    // after the insert. @@IDENTITY returns the last identity value generated in
                    // that session in any scope. The parameters left on the command are not
                    // referenced by this text.
                    query = "Select @@Identity";
                    myCommand.CommandText = query;
                    // If the scalar came back as DBNull, Convert.ToInt32 would throw, and the
                    // catch would record the message while Compteur stays unchanged.
                    user.Compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    this.TVT.AjouteDebug("TVTUserSQL compteur=" + user.Compteur.ToString());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is logged with a prefix and then stored in this.error for the
                // caller.
                this.TVT.AjouteDebug("TVTUserSQL error=:" + e.Message);
                this.error = e.Message;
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
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("TVTUserAdd: duration of SQL: " + t + "ms");
            }
        }


        // RESSOURCES
        public List<Room> getRoomSQL(int site, int mode)
        {
            // With mode 0, site is a site number and the method returns every room of that site
            // ordered by name. With any other mode, the same argument is compared with the room's
            // compteur column instead. The list is created up front and never replaced, so the
            // method always returns a list. It is empty on failure, or partly filled if the
            // failure comes while reading.
            List<Room> myRoom;
            myRoom = new List<Room>();

            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Room reads use the read connection string, while the room updates and deletes
                // below use the write one.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string query;
                    if (mode == 0)
                        query = "SELECT * FROM Room WHERE ((Room.site)=" + site.ToString() + ") ORDER BY Room.name;";
                    else
                        query = "SELECT * FROM Room WHERE ((Room.compteur)=" + site.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(query);

                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    // Columns are read by ordinal from SELECT *, so the code depends on the Room
                    // table's physical column order, from the id at 0 to occupied at 25. Adding or
                    // reordering table columns shifts every later index. Each getter must match
                    // the column type exactly, or it throws InvalidCastException and the catch
                    // ends the load.
                    while (myReader.Read())
                    {
                        Room myU = new Room();
                        // A NULL column leaves the corresponding Room member at whatever value a
                        // new Room gives it.
                        if (!myReader.IsDBNull(0)) myU.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) myU.site = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) myU.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) myU.description = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) myU.calendarName = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) myU.calendarId = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) myU.user = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) myU.password = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) myU.type = myReader.GetInt32(8);
                        if (!myReader.IsDBNull(9)) myU.capacity = myReader.GetInt32(9);
                        if (!myReader.IsDBNull(10)) myU.Flags1 = myReader.GetInt32(10);
                        if (!myReader.IsDBNull(11)) myU.Flags2 = myReader.GetInt32(11);
                        if (!myReader.IsDBNull(12)) myU.logoID = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) myU.logo = myReader.GetString(13);
                        if (!myReader.IsDBNull(14)) myU.mid = myReader.GetInt32(14);
                        if (!myReader.IsDBNull(15)) myU.order = myReader.GetInt32(15);
                        if (!myReader.IsDBNull(16)) myU.Param1 = myReader.GetString(16);
                        if (!myReader.IsDBNull(17)) myU.Param2 = myReader.GetString(17);
                        if (!myReader.IsDBNull(18)) myU.Param3 = myReader.GetString(18);
                        if (!myReader.IsDBNull(19)) myU.Param4 = myReader.GetString(19);
                        if (!myReader.IsDBNull(20)) myU.Param5 = myReader.GetString(20);
                        if (!myReader.IsDBNull(21)) myU.lastStat = myReader.GetDateTime(21);
                        if (!myReader.IsDBNull(22)) myU.lastError = myReader.GetDateTime(22);
                        if (!myReader.IsDBNull(23)) myU.signageName = myReader.GetString(23);
                        if (!myReader.IsDBNull(24)) myU.Param6 = myReader.GetString(24);

                        // occupied is stored as an integer. Any nonzero value reads as true, while
                        // 0 or NULL read as false; for example, 1 gives true and NULL gives false.
                        // This matches the 0 and 1 written by RoomUpdateOccupiedSQL.
                        int occ = 0;
                        if (!myReader.IsDBNull(25)) occ = myReader.GetInt32(25);
                        if (occ == 0) myU.occupied = false;
                        else myU.occupied = true;

                        myRoom.Add(myU);
                    }
                    // The reader must be closed before the resource queries below run on the same
                    // connection. A SqlConnection cannot run another command while a data reader
                    // is still open on it, unless multiple active result sets are enabled.
                    myReader.Close();
                    myReader.Dispose();

                    if ((myRoom != null) && (myRoom.Count > 0))
                    {
                        // Each room's resources are loaded through getressourcesSQL on the
                        // still-open connection, one call per room, with the room id and the fixed
                        // arguments 1 and 0. An exception here leaves later rooms without
                        // resources while still returning the list.
                        for (int i = 0; i < myRoom.Count; i++)
                        {

                            myRoom[i].ressources = this.getressourcesSQL(myConnection, myRoom[i].id, 1, 0);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                // The debug label here reads getRoomCE, so log searches for this method must use
                // that text.
                this.TVT.AjouteDebug("getRoomCE: error=" + this.error);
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
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("getRoomCE: duration of SQL: " + t + "ms");
            }

            return myRoom;
        }

        /// <summary>
        /// Sets lastError to dt on the Room row whose compteur equals id. Its timing line is logged
        /// under the RoomUpdateStatsSQL label, so timing entries with that label can come from
        /// either method.
        /// </summary>
        public void RoomUpdateErrorSQL(int id, DateTime dt)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[lastError]=@lastError" +
                        " WHERE ((Room.compteur)=" + id.ToString() + ");");

                    // The value is bound as SqlDbType.DateTime. A DateTime outside the SQL Server
                    // datetime range, such as DateTime.MinValue, throws, and the exception is
                    // recorded by the catch.
                    myCommand.Parameters.Add("@lastError", SqlDbType.DateTime).Value = dt;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomUpdateErrorSQL: error:" + this.error);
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
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("RoomUpdateStatsSQL: duration of SQL: " + t + "ms");
            }
        }

        /// <summary>
        /// Despite the parameter name, this takes a Room. It writes only its lastStat value, to the
        /// row whose compteur equals its id, and leaves every other column as it is.
        /// </summary>
        public void RoomUpdateStatsSQL(Room user)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[lastStat]=@lastStat" +
                        " WHERE ((Room.compteur)=" + user.id.ToString() + ");");

                    // The same datetime range rule applies. A lastStat that was never set to a
                    // valid date makes the update fail into the catch.
                    myCommand.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomUpdateStatsSQL: error:" + this.error);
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
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("RoomUpdateStatsSQL: duration of SQL: " + t + "ms");
            }
        }
        /// <summary>
        /// Writes the occupied flag as 0 or 1 for the room whose compteur equals id. Unlike the
        /// other room writers, it measures and logs no duration.
        /// </summary>
        public void RoomUpdateOccupiedSQL(int id, bool occupied)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int occ = 0;
                    // Maps true to 1 and false to 0, which getRoomSQL turns back into a bool by
                    // testing for nonzero.
                    if (occupied) occ = 1;

                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[occupied]='" + occ.ToString() + "'" +
                        " WHERE ((Room.compteur)=" + id.ToString() + ");");

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomUpdateOccupiedSQL: error:" + this.error);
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
        /// Opens a write connection and delegates the whole update to the overload below. That
        /// overload has its own catch, so the catch here only sees failures from creating or
        /// opening the connection.
        /// </summary>
        public void RoomUpdateSQL(Room user)
        {
            SqlConnection myConnection = null;
            int t = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    RoomUpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomUpdateSQL: error:" + this.error);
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
            if (this.TVT.traceDuration)
            {
                t = (Environment.TickCount & Int32.MaxValue) - t;
                this.TVT.AjouteDebug("RoomUpdateSQL: duration of SQL: " + t + "ms");
            }
        }

        /// <summary>
        /// The caller must pass an open connection and keeps ownership of it. The method updates
        /// the room's columns first and then calls ressourcesUpdateAllSQL on the same connection.
        /// Both are in one try, so a failed room update skips the resource update. Neither step is
        /// in a transaction, so a failure in the second leaves the first applied.
        /// </summary>
        public void RoomUpdateSQL(SqlConnection myConnection, Room user)
        {
            try
            {
                string query = "UPDATE Room SET Room.[name]=@name";
                query += ",Room.[Description]=@Description";
                query += ",Room.[calendarName]=@calendarName";
                query += ",Room.[signageName]=@signageName";
                query += ",Room.[calendarID]=@calendarID";
                query += ",Room.[user]=@user";
                query += ",Room.[password]=@password";
                // The type, capacity, Flags, logoID, mid and order values are embedded as quoted
                // ToString text. [user] and [order] are bracketed because USER and ORDER are
                // reserved words in T-SQL.
                query += ",Room.[type]='" + user.type.ToString() + "'";
                query += ",Room.[capacity]='" + user.capacity.ToString() + "'";
                query += ",Room.[Flags1]='" + user.Flags1.ToString() + "'";
                query += ",Room.[Flags2]='" + user.Flags2.ToString() + "'";
                query += ",Room.[logoID]='" + user.logoID.ToString() + "'";
                query += ",Room.[logo]=@logo";
                query += ",Room.[mid]='" + user.mid.ToString() + "'";
                query += ",Room.[order]='" + user.order.ToString() + "'";
                query += ",Room.[Param1]=@Param1" +
                                ",Room.[Param2]=@Param2" +
                                ",Room.[Param3]=@Param3" +
                                ",Room.[Param4]=@Param4" +
                                ",Room.[Param5]=@Param5" +
                                ",Room.[Param6]=@Param6" +
                                " WHERE ((Room.compteur)=" + user.id.ToString() + ");";
                // The logged text contains the embedded numbers and the room id, but only
                // placeholders for the text fields, including the password.
                this.TVT.AjouteDebug("RoomUpdateCE:" + query);

                SqlCommand myCommand = new SqlCommand(query);


                // name, calendar, signage, user, password and logo are declared with 255
                // characters, and Description and Param1 to Param5 with 4000. Longer strings are
                // cut to those sizes when sent.
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;

                myCommand.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                myCommand.Parameters.Add("@signageName", SqlDbType.NVarChar, 255).Value = user.signageName;
                myCommand.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;

                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                // Param6 is bound as SqlDbType.Text, with no size cap, and a null Param6 is stored
                // as an empty string.
                myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 ?? "";

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Reached only after the room row was written. It reuses the caller's connection
                // for the resource rows of this room.
                ressourcesUpdateAllSQL(myConnection, user);
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomUpdateCE error:" + this.error);
            }
        }

        /// <summary>
        /// Removes a room and its dependent data on the caller's open connection. The order is the
        /// Room row, its roomStats rows, then its resources and resource messages through the
        /// helpers, each called with the fixed argument 1. A failure at any step stops the later
        /// ones, and the rows already deleted stay deleted. The message is stored and logged under
        /// a line that still reads "duration of SQL".
        /// </summary>
        public void RoomDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                SqlCommand myCommand = new SqlCommand("DELETE FROM Room WHERE (((Room.compteur)=" + id.ToString() + "));");

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                myCommand = new SqlCommand("DELETE FROM roomStats WHERE (((roomStats.roomID)=" + id.ToString() + "));");

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                ressourcesDeleteAllSQL(myConnection, id, 1);
                ressourcesMessDeleteAllSQL(myConnection, id, 1);
            }
            catch (Exception e)
            {
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomDeleteSQL: duration of SQL: " + e.Message);
            }

        }

        /// <summary>
        /// Deletes every room of site id along with each room's resources, resource messages and
        /// roomStats rows. The room ids are collected first because the Room rows, which hold the
        /// link from site to rooms, are deleted before the per-room cleanup. For example, a site 3
        /// with rooms 10 and 12 yields [10, 12], and then the site's Room rows are deleted. The
        /// per-room cleanup then runs for 10 and then 12.
        /// </summary>
        public void RoomDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {

                List<int> tab = new List<int>();
                SqlCommand myCommand = new SqlCommand("SELECT * FROM Room WHERE (((Room.site)=" + id.ToString() + "));");


                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int comp = 0;
                    // Only the first column is read, as the room id. A NULL or zero id is skipped,
                    // so no dependent rows are cleaned for such a row.
                    if (!myReader.IsDBNull(0)) comp = myReader.GetInt32(0);
                    if (comp != 0) tab.Add(comp);
                }
                // The reader is closed before the DELETE below, because the connection cannot run
                // another command while this reader is open.
                myReader.Close();
                myReader.Dispose();

                // This must come after the id collection. Once these rows are gone, the site's
                // room ids can no longer be looked up.
                myCommand = new SqlCommand("DELETE FROM Room WHERE (((Room.site)=" + id.ToString() + "));");

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                if (tab.Count > 0)
                {
                    // Each room's dependents are removed one room at a time. An exception stops
                    // the loop, so rooms later in the list keep their resource, message and stats
                    // rows.
                    for (int i = 0; i < tab.Count; i++)
                    {
                        ressourcesDeleteAllSQL(myConnection, tab[i], 1);
                        ressourcesMessDeleteAllSQL(myConnection, tab[i], 1);

                        myCommand = new SqlCommand("DELETE FROM roomStats WHERE (((roomStats.roomID)=" + tab[i].ToString() + "));");

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // The error is stored and logged, and rooms already removed stay removed because
                // nothing here wraps the steps in a transaction.
                this.error = e.Message;
                this.TVT.AjouteDebug("RoomDeleteAllSQL error:" + e.Message);
            }
        }
    }
}
