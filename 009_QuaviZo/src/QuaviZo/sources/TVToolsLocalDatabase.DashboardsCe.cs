/*
 * Reads and writes dashboard rows in the Applications table and room rows in the Room table of a
 * SQL Server Compact database. Each public method opens its own connection, runs its statements
 * and closes the connection in a finally block. Reads use myConnectionStringRead and writes use
 * myConnectionString. The dashboard list read is the exception: it switches to the write string to
 * create a default row when a company has none. Deleting a dashboard goes through a recursive
 * helper that shares one open connection across all its nested calls. The public methods catch
 * exceptions and store the message in the shared error field, and when TVT.traceDuration is set
 * they log their elapsed milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /**********************************************************************************/

        public List<TVTDashboard> getTVTDashboardListCE(int company_ID)
        {
            // Returns the company's dashboards sorted by name. If none exist, it inserts and
            // returns a single default "Master Level" entry. On an exception the list built so far
            // is returned, which may be empty or partial.
            List<TVTDashboard> AppList = new List<TVTDashboard>();
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit so the start tick is never negative;
            // for example a raw TickCount of -5 becomes 2147483643. The same masked value taken at
            // the end gives the elapsed milliseconds.
            int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // company_ID is an int, so its text is only digits and a sign. The SELECT *
                    // result is read by ordinal below, so positions 0 to 10 depend on the column
                    // order of the Applications table.
                    string SQL = "SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID.ToString() + ") ORDER BY Applications.name;";
                    SqlCeCommand Command = new SqlCeCommand(SQL);
                    Command.Connection = myConnection;
                    SqlCeDataReader odrRead = Command.ExecuteReader();
                    while (odrRead.Read())
                    {
                        TVTDashboard c = new TVTDashboard();
                        // Each field is set only when its column is not NULL, so a NULL column
                        // leaves the TVTDashboard default for that field.
                        if (!odrRead.IsDBNull(0)) { c.compteur = odrRead.GetInt32(0); }
                        if (!odrRead.IsDBNull(1)) { c.company_ID = odrRead.GetInt32(1); }
                        if (!odrRead.IsDBNull(2)) { c.name = odrRead.GetString(2); }
                        if (!odrRead.IsDBNull(3)) { c.Bdds = odrRead.GetString(3); }
                        if (!odrRead.IsDBNull(4)) { c.level = odrRead.GetInt32(4); }

                        if (!odrRead.IsDBNull(5)) { c.Param1 = odrRead.GetString(5); }
                        if (!odrRead.IsDBNull(6)) { c.Param2 = odrRead.GetString(6); }
                        if (!odrRead.IsDBNull(7)) { c.Param3 = odrRead.GetString(7); }
                        if (!odrRead.IsDBNull(8)) { c.Param4 = odrRead.GetString(8); }
                        if (!odrRead.IsDBNull(9)) { c.Param5 = odrRead.GetString(9); }

                        if (!odrRead.IsDBNull(10)) { c.dirType = odrRead.GetInt32(10); }

                        AppList.Add(c);
                    }

                    // The reader is closed before the connection is closed or replaced in the
                    // empty-result branch.
                    odrRead.Close();
                    odrRead.Dispose();

                    // An empty result triggers creation of a default dashboard. The read
                    // connection is closed and disposed, and the insert runs on a new connection
                    // opened with myConnectionString.
                    if (AppList.Count == 0)
                    {
                        if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                        myConnection.Dispose();

                        myConnection = new SqlCeConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Only the name is passed as a parameter. Level 0, dirType 1 and the
                            // company ID are written into the text as quoted literals, and the
                            // single ? is bound to the @name parameter added below.
                            SQL = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";

                            SQL += "?,";

                            SQL += "'0',";
                            SQL += "'1',";
                            SQL += "'" + company_ID.ToString() + "');";

                            Command = new SqlCeCommand(SQL);
                            Command.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";
                            Command.Connection = myConnection;

                            int b = Command.ExecuteNonQuery();
                            // @@Identity is read with the same command and connection right after
                            // the insert, so it returns the key generated for the Master Level
                            // row, which becomes compteur.
                            SQL = "Select @@Identity";
                            Command.CommandText = SQL;

                            TVTDashboard c = new TVTDashboard();

                            c.compteur = Convert.ToInt32(Command.ExecuteScalar());

                            // The returned object repeats the inserted values so the caller
                            // receives the new row without reading the table again; Bdds and
                            // Param1 to Param5 keep their defaults.
                            c.level = 0;
                            c.dirType = 1;
                            c.name = "Master Level";
                            c.company_ID = company_ID;
                            AppList.Add(c);

                            Command.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex) { error = ex.Message; TVT.AjouteDebug(error); }
            finally
            {
                // Runs on success and failure alike. The connection here is whichever one was
                // created last: the read connection, or the write connection made for the default
                // row.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            // Timing is logged only when tracing is on, and only after the connection is closed,
            // so the figure includes opening and closing.
            if (TVT.traceDuration)
            {
                int tmp = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + tmp.ToString() + "ms");
            }

            return AppList;
        }


        public void TVTDashboardUpdateCE(TVTDashboard user)
        {
            // Overwrites every editable column of the Applications row whose Compteur equals
            // user.compteur. If no row matches, the update affects nothing and no error is
            // recorded. company_ID is not in the SET list, so this method never changes it.
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string SQL = "UPDATE Applications SET Applications.[name]=?,Applications.[Bdds]=?";

                    // level and dirType are ints written into the text as quoted literals, while
                    // all string columns go through ? placeholders.
                    SQL += ",Applications.[Level]='" + user.level.ToString() + "'";
                  
                    SQL += ",Applications.[dirType]='" + user.dirType.ToString() + "'";


                    SQL += ",Applications.[Param1]=?";
                    SQL += ",Applications.[Param2]=?";
                    SQL += ",Applications.[Param3]=?";
                    SQL += ",Applications.[Param4]=?";
                    SQL += ",Applications.[Param5]=?";


                    SQL += " WHERE ((Applications.Compteur)=" + user.compteur.ToString() + ");";

                    // The logged text shows the integer values but only ? for the string columns.
                    TVT.AjouteDebug("TVTDashboardUpdate:" + SQL);

                    SqlCeCommand Command = new SqlCeCommand(SQL);
                    // Parameters are bound in the order they are added, so this order must follow
                    // the ? markers in the SQL: name, Bdds, then Param1 to Param5. Adding or
                    // moving a column means changing both lists together.
                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    Command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    Command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    Command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    Command.Connection = myConnection;

                    int b = Command.ExecuteNonQuery();
                    Command.Dispose();
                }
            }
            catch (Exception ex) { error = ex.Message; TVT.AjouteDebug("TVTDashboardUpdate: error:"+error); }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tmp = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + tmp.ToString() + "ms");
            }

        }

        public void TVTDashboardDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            // Deletes dashboard id with its items. When dirType is 1, it first deletes, depth
            // first, every Applications row whose level equals id, so level serves as the parent
            // link. The caller owns the connection, which must already be open. This method has no
            // catch, so any exception reaches the caller.
            if (dirType==1)
            { 
                string SQL = "SELECT * FROM Applications WHERE ((Applications.level)=" + id.ToString() + ");";
                SqlCeCommand Command2 = new SqlCeCommand(SQL);
                Command2.Connection = myConnection;

                SqlCeDataReader myReader = Command2.ExecuteReader();

                // IDs are gathered and the reader is closed before recursing, so the nested calls
                // run their commands only after this reader is gone. Rows whose first column is
                // NULL or 0 are skipped.
                List<int> tabId = new List<int>();
                while (myReader.Read())
                {
                    int dashboard = 0;
                    if (!myReader.IsDBNull(0)) { dashboard = myReader.GetInt32(0); }

                    if (dashboard != 0)
                    {
                        tabId.Add(dashboard);
                    }
                }
                myReader.Close();
                myReader.Dispose();


                // The same dirType is passed to every nested call, and the children's own dirType
                // values are not read. For example, deleting 5, whose child is 7, which has child
                // 9, removes 9's items and row, then 7's, then 5's.
                for (int i = 0; i < tabId.Count; i++)
                {
                    TVTDashboardDelete1CE(ref myConnection, tabId[i], dirType);
                }
            }
           
            // A dashboard's items are deleted before its own row. Deleting an id with no items or
            // no row affects nothing and raises no error.
            string SQLItem = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id.ToString() + "));";
            SqlCeCommand CommandItem = new SqlCeCommand(SQLItem);
            CommandItem.Connection = myConnection;
            int y = CommandItem.ExecuteNonQuery();
            CommandItem.Dispose();

            string SQL1 = "DELETE FROM Applications WHERE (((Applications.Compteur)=" + id.ToString() + "));";
            SqlCeCommand Command1 = new SqlCeCommand(SQL1);
            Command1.Connection = myConnection;

            int x = Command1.ExecuteNonQuery();
            Command1.Dispose();
        }

        public void TVTDashboardDeleteCE(int id, int dirType)
        {
            // Opens a write connection and hands it to the recursive helper, which may run many
            // statements on it. Exceptions from any depth of the recursion end in this method's
            // catch, which stores the message in error without logging it.
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {

                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    TVTDashboardDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex) { error = ex.Message; }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tmp = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("TVTDashboardDelete: duration of SQL: " + tmp.ToString() + "ms");
            }
        }

        public void TVTDashboardAddCE(TVTDashboard user, int company_ID)
        {
            // Inserts user as a new Applications row under the company_ID argument, not
            // user.company_ID, and writes the generated key back into user.compteur. On failure
            // the message goes to error only, and compteur keeps its previous value.
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Values follow the order of the column list. Company, level and dirType are
                    // quoted literals, and the remaining seven are ? placeholders.
                    string SQL = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                    SQL += "'" + company_ID.ToString() + "',";

                    SQL += "?,";

                    SQL += "?,";

                    SQL += "'" + user.level.ToString() + "',";

                    SQL += "'" + user.dirType.ToString() + "',";


                    SQL += "?,";
                    SQL += "?,";
                    SQL += "?,";
                    SQL += "?,";
                    SQL += "?);";

                    SqlCeCommand Command = new SqlCeCommand(SQL);
                    // These seven parameters must be added in the same order as the ? markers:
                    // name, Bdds, then Param1 to Param5.
                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    Command.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    Command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    Command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    Command.Connection = myConnection;

                    int b = Command.ExecuteNonQuery();
                    // Reading @@Identity on the same connection right after the insert yields the
                    // key of the row just added.
                    SQL = "Select @@Identity";
                    Command.CommandText = SQL;
                    user.compteur = Convert.ToInt32(Command.ExecuteScalar());

                    Command.Dispose();
                }
            }
            catch (Exception ex) { error = ex.Message; }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tmp = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + tmp.ToString() + "ms");
            }

        }

        /**********************************************************************************/

        public List<Room> getRoomCE(int site)
        {
            // Returns the rooms of one site ordered by name. All 21 columns are read by ordinal
            // from SELECT *, so the mapping to Room fields depends on the column order of the Room
            // table. On an exception, the rows read so far are returned and the message is logged.
            List<Room> RoomList = new List<Room>();
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    string SQL = "SELECT * FROM Room WHERE ((Room.site)=" + site.ToString() + ") ORDER BY Room.name;";
                    SqlCeCommand Command = new SqlCeCommand(SQL);
                    Command.Connection = myConnection;
                    SqlCeDataReader odrRead = Command.ExecuteReader();
                    while (odrRead.Read())
                    {
                        Room c = new Room();
                        // A NULL column leaves the Room default for that field.
                        if (!odrRead.IsDBNull(0)) { c.id = odrRead.GetInt32(0); }
                        if (!odrRead.IsDBNull(1)) { c.site = odrRead.GetInt32(1); }
                        if (!odrRead.IsDBNull(2)) { c.name = odrRead.GetString(2); }
                        if (!odrRead.IsDBNull(3)) { c.description = odrRead.GetString(3); }
                        if (!odrRead.IsDBNull(4)) { c.calendarName = odrRead.GetString(4); }
                        if (!odrRead.IsDBNull(5)) { c.calendarId = odrRead.GetString(5); }
                        if (!odrRead.IsDBNull(6)) { c.user = odrRead.GetString(6); }
                        if (!odrRead.IsDBNull(7)) { c.password = odrRead.GetString(7); }
                        if (!odrRead.IsDBNull(8)) { c.type = odrRead.GetInt32(8); }
                        if (!odrRead.IsDBNull(9)) { c.capacity = odrRead.GetInt32(9); }
                        if (!odrRead.IsDBNull(10)) { c.Flags1 = odrRead.GetInt32(10); }
                        if (!odrRead.IsDBNull(11)) { c.Flags2 = odrRead.GetInt32(11); }
                        if (!odrRead.IsDBNull(12)) { c.logoID = odrRead.GetInt32(12); }
                        if (!odrRead.IsDBNull(13)) { c.logo = odrRead.GetString(13); }
                        if (!odrRead.IsDBNull(14)) { c.mid = odrRead.GetInt32(14); }
                        if (!odrRead.IsDBNull(15)) { c.order = odrRead.GetInt32(15); }
                        if (!odrRead.IsDBNull(16)) { c.Param1 = odrRead.GetString(16); }
                        if (!odrRead.IsDBNull(17)) { c.Param2 = odrRead.GetString(17); }
                        if (!odrRead.IsDBNull(18)) { c.Param3 = odrRead.GetString(18); }
                        if (!odrRead.IsDBNull(19)) { c.Param4 = odrRead.GetString(19); }
                        if (!odrRead.IsDBNull(20)) { c.Param5 = odrRead.GetString(20); }

                        RoomList.Add(c);
                    }
                    odrRead.Close();
                    odrRead.Dispose();
                }
            }
            catch (Exception ex) { error = ex.Message; TVT.AjouteDebug("getRoomCE: error=" + error); }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int tmp = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("getRoomCE: duration of SQL: " + tmp.ToString() + "ms");
            }

            return RoomList;
        }


        public void RoomUpdateCE(Room user)
        {
            // Rewrites the Room row whose compteur column equals user.id. site is not in the SET
            // list, so this method never moves a room to another site.
            SqlCeConnection myConnection = null;
            int tickCount = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // Text fields use ? placeholders and integer fields are quoted literals. The ?
                    // order is name, Description, calendarName, calendarID, user, password, logo,
                    // then Param1 to Param5, and the parameters below are added in exactly that
                    // order.
                    string SQL = "UPDATE Room SET Room.[name]=?";

                    SQL += ",Room.[Description]=?";

                    SQL += ",Room.[calendarName]=?";

                    SQL += ",Room.[calendarID]=?";

                    SQL += ",Room.[user]=?";

                    SQL += ",Room.[password]=?";




                    SQL += ",Room.[type]='" + user.type.ToString() + "'";

                    SQL += ",Room.[capacity]='" + user.capacity.ToString() + "'";

                    SQL += ",Room.[Flags1]='" + user.Flags1.ToString() + "'";

                    SQL += ",Room.[Flags2]='" + user.Flags2.ToString() + "'";

                    SQL += ",Room.[logoID]='" + user.logoID.ToString() + "'";

                    SQL += ",Room.[logo]=?";

                    SQL += ",Room.[mid]='" + user.mid.ToString() + "'";

                    SQL += ",Room.[order]='" + user.order.ToString() + "'";

                    SQL += ",Room.[Param1]=?";
                    SQL += ",Room.[Param2]=?";
                    SQL += ",Room.[Param3]=?";
                    SQL += ",Room.[Param4]=?";
                    SQL += ",Room.[Param5]=?";


                    SQL += " WHERE ((Room.compteur)=" + user.id.ToString() + ");";

                    // The logged statement contains the integer values but only ? for every text
                    // field.
                    TVT.AjouteDebug("RoomUpdateCE:" + SQL);

                    SqlCeCommand Command = new SqlCeCommand(SQL);
                    Command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    Command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;



                    Command.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;

                    Command.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;

                    Command.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;

                    Command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;


                    // logo is added after password because its ? comes after the integer columns
                    // in the SQL, and those columns take no parameters.
                    Command.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;


                    Command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    Command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    Command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    Command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    Command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    Command.Connection = myConnection;

                    // A missing row makes the update affect nothing without raising an error.
                    int d = Command.ExecuteNonQuery();
                    Command.Dispose();
                }
            }
            catch (Exception ex) { error = ex.Message; TVT.AjouteDebug("RoomUpdateCE error:" + error); }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) { myConnection.Close(); }
                    myConnection.Dispose();
                }
            }

            // Timing is logged only when tracing is on, after the connection has been closed.
            if (TVT.traceDuration)
            {
                int tmp = (Environment.TickCount & Int32.MaxValue) - tickCount;
                TVT.AjouteDebug("RoomUpdateCE: duration of SQL: " + tmp.ToString() + "ms");
            }

        }

    }
}
