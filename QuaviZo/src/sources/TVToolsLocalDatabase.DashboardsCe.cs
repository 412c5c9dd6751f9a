/*
 * Stores and loads dashboards, their items and rooms in a SQL Server Compact database through
 * SqlCeCommand objects. Each public method except TELREVEXDashboardDelete1CE opens its own
 * SqlCeConnection, then closes and disposes it in a finally block, so no connection outlives a
 * call. Reads use myConnectionStringRead and writes use myConnectionString. Failures are caught
 * and their message is written to the shared error field instead of propagating;
 * TELREVEXDashboardDelete1CE lets its errors reach TELREVEXDashboardDeleteCE. Inserts read the new
 * key back with @@Identity into the object's compteur, which the update and delete methods then
 * match in their WHERE clauses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts every item of dashboard.ldi into ApplicationItems, one INSERT per item on a
        /// single connection, and writes each new row's key back into that item's compteur. There
        /// is no transaction. If an insert fails, the items before it stay in the table with
        /// compteur set, the rest are skipped, and the message goes to error. An empty list opens
        /// and closes the connection and inserts nothing.
        /// </summary>
        public void TELREVEXDashboardItemAddAllCE(TELREVEXDashboard dashboard)
        {
            SqlCeConnection myConnection = null;
            // TickCount is masked with Int32.MaxValue to clear the sign bit, so the start mark is
            // never negative. The same mask is applied at the end, and the difference is the
            // milliseconds spent.
            int startDuration = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sqlQuery;
                    SqlCeCommand myCommand;
                    int i;
                    for (i = 0; i < dashboard.ldi.Count; i++)
                    {
                        TELREVEXDashboardItem tdi = dashboard.ldi[i];
                        // dashboard, type, mid and order go into the SQL text as quoted literals
                        // from ToString. name and Param1 to Param5 are sent as parameters through
                        // the six ? markers.
                        sqlQuery = "INSERT INTO ApplicationItems([dashboard],[type1],[mid],[order1],[name],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        sqlQuery += "'" + tdi.dashboard.ToString() + "',";
                        sqlQuery += "'" + tdi.type.ToString() + "',";
                        sqlQuery += "'" + tdi.mid.ToString() + "',";
                        sqlQuery += "'" + tdi.order.ToString() + "',";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?);";

                        myCommand = new SqlCeCommand(sqlQuery);
                        // These parameters are bound to the ? markers by position, not by the
                        // names given here, so the Add calls must keep the order of the markers:
                        // name, then Param1 to Param5. name allows 255 characters and each Param
                        // allows 4000.
                        myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = tdi.name;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = tdi.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = tdi.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = tdi.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = tdi.Param4;
                        myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = tdi.Param5;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        // @@Identity returns the last identity value generated on this connection,
                        // so it has to run on the same open connection right after the INSERT.
                        // Convert.ToInt32 turns the scalar into the int key.
                        sqlQuery = "Select @@Identity";
                        myCommand.CommandText = sqlQuery;
                        tdi.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // In this class, error is only ever assigned, never cleared, so a message from an
                // earlier failed call is still there after a later success.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    // State is Open only if Open succeeded, so Close is skipped after a failed
                    // Open while Dispose still runs.
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            // The timing log runs after the finally block, so a failed call is timed and logged as
            // well.
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + endDuration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Returns the Applications rows of one company, ordered by name. If the company has no
        /// rows yet, it creates a "Master Level" row with level 0 and dirType 1 and returns a list
        /// holding only that row. On failure, the list holds whatever rows were read before the
        /// exception, possibly none, and the message is logged as well as stored in error.
        /// </summary>
        public List<TELREVEXDashboard> getTELREVEXDashboardListCE(int company_ID)
        {
            List<TELREVEXDashboard> users = new List<TELREVEXDashboard>();
            SqlCeConnection myConnection = null;
            int startDuration = (System.Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // SELECT * is read below by column ordinal, so the mapping of columns 0 to 10
                    // depends on the column order of the Applications table, not on column names.
                    String sqlQuery = "SELECT * FROM Applications WHERE ((Applications.company_ID)=" + company_ID.ToString() + ") ORDER BY Applications.name;";

                    SqlCeCommand myCommand = new SqlCeCommand(sqlQuery);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader Reader = myCommand.ExecuteReader();

                    while (Reader.Read())
                    {
                        TELREVEXDashboard tdr = new TELREVEXDashboard();
                        // A NULL column leaves the field at the value the TELREVEXDashboard
                        // constructor gives it.
                        if (!Reader.IsDBNull(0)) tdr.compteur = Reader.GetInt32(0);
                        if (!Reader.IsDBNull(1)) tdr.company_ID = Reader.GetInt32(1);
                        if (!Reader.IsDBNull(2)) tdr.name = Reader.GetString(2);
                        if (!Reader.IsDBNull(3)) tdr.Bdds = Reader.GetString(3);
                        if (!Reader.IsDBNull(4)) tdr.level = Reader.GetInt32(4);
                        if (!Reader.IsDBNull(5)) tdr.Param1 = Reader.GetString(5);
                        if (!Reader.IsDBNull(6)) tdr.Param2 = Reader.GetString(6);
                        if (!Reader.IsDBNull(7)) tdr.Param3 = Reader.GetString(7);
                        if (!Reader.IsDBNull(8)) tdr.Param4 = Reader.GetString(8);
                        if (!Reader.IsDBNull(9)) tdr.Param5 = Reader.GetString(9);
                        if (!Reader.IsDBNull(10)) tdr.dirType = Reader.GetInt32(10);

                        users.Add(tdr);
                    }

                    Reader.Close();
                    Reader.Dispose();

                    // The read connection is closed and replaced by one on myConnectionString
                    // before the insert, the connection string every write in this class uses. The
                    // finally block then disposes whichever connection myConnection holds last.
                    if (users.Count == 0)
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                        myConnection.Dispose();

                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // Level 0 and dirType 1 are written as literals and mirrored into the
                            // returned object below, so it matches the stored row without being
                            // read back.
                            sqlQuery = "INSERT INTO Applications([name],[level],[dirType],[company_ID]) VALUES (";
                            sqlQuery += "?,";
                            sqlQuery += "'0',";
                            sqlQuery += "'1',";
                            sqlQuery += "'" + company_ID.ToString() + "');";

                            myCommand = new SqlCeCommand(sqlQuery);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Master Level";

                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            // Runs on the same connection as the INSERT so that the returned
                            // identity is the Master Level row's key.
                            sqlQuery = "Select @@Identity";
                            myCommand.CommandText = sqlQuery;
                            TELREVEXDashboard tdr = new TELREVEXDashboard();
                            tdr.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            tdr.level = 0;
                            tdr.dirType = 1;
                            tdr.name = "Master Level";
                            tdr.company_ID = company_ID;
                            users.Add(tdr);

                            myCommand.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: duration of SQL: " + endDuration.ToString() + "ms");
            }
            return (users);
        }
        /// <summary>
        /// Rewrites name, Bdds, Level, dirType and Param1 to Param5 of the Applications row whose
        /// Compteur equals user.compteur. A compteur that matches no row updates nothing and raises
        /// no error. level and dirType are placed in the text as quoted literals; the seven string
        /// fields are positional parameters.
        /// </summary>
        public void TELREVEXDashboardUpdateCE(TELREVEXDashboard user)
        {
            SqlCeConnection myConnection = null;

            int startDuration = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String sqlQuery = "UPDATE Applications SET Applications.[name]=?,Applications.[Bdds]=?";
                    sqlQuery += ",Applications.[Level]='" + user.level.ToString() + "'";
                    sqlQuery += ",Applications.[dirType]='" + user.dirType.ToString() + "'";
                    sqlQuery += ",Applications.[Param1]=?";
                    sqlQuery += ",Applications.[Param2]=?";
                    sqlQuery += ",Applications.[Param3]=?";
                    sqlQuery += ",Applications.[Param4]=?";
                    sqlQuery += ",Applications.[Param5]=?";
                    sqlQuery += " WHERE ((Applications.Compteur)=" + user.compteur.ToString() + ");";

                    // The logged text shows the ? markers, not the parameter values.
                    TELREVEX.AjouteDebug("TELREVEXDashboardUpdate:" + sqlQuery);
                    SqlCeCommand myCommand = new SqlCeCommand(sqlQuery);
                    // Added in the order of the ? markers: name, Bdds, then Param1 to Param5.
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
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: error:" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("TELREVEXDashboardUpdate: duration of SQL: " + endDuration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes one Applications row on the caller's open connection. When dirType is 1, it
        /// first deletes every row whose level equals id, recursively. Each row's ApplicationItems
        /// go before the row itself. For example, id 5 with children 7 and 9, where 7 has child 12,
        /// deletes 12, 7, 9 and then 5, with siblings taken in reader order. Exceptions are not
        /// caught here.
        /// </summary>
        public void TELREVEXDashboardDelete1CE(ref SqlCeConnection myConnection, Int32 id, int dirType)
        {
            if (dirType == 1)
            {
                // Child keys are collected and the reader is closed before recursing, so no reader
                // from this level is still open while the nested calls query and delete.
                List<int> ids = new List<int>();
                String sqlQuery = "SELECT * FROM Applications WHERE ((Applications.level)=" + id.ToString() + ");";
                SqlCeCommand myCommand = new SqlCeCommand(sqlQuery);
                myCommand.Connection = myConnection;
                SqlCeDataReader Reader = myCommand.ExecuteReader();
                while (Reader.Read())
                {
                    int tag = 0;
                    // Column 0 is taken as the child's key. A NULL or 0 value is skipped, so that
                    // row is not recursed into and is left in place.
                    if (!Reader.IsDBNull(0)) tag = Reader.GetInt32(0);
                    if (tag != 0) ids.Add(tag);
                }
                Reader.Close();
                Reader.Dispose();
                for (int i = 0; i < ids.Count; i++)
                {
                    // dirType 1 is passed down whatever the child's own dirType is, so the whole
                    // subtree under id is walked. The level links must not lead back to an
                    // ancestor, or the recursion never ends.
                    TELREVEXDashboardDelete1CE(ref myConnection, ids[i], dirType);
                }
            }
            // This part runs for any dirType, so a dirType other than 1 removes only this row and
            // its items.
            String sqlQuery1 = "DELETE FROM ApplicationItems WHERE (((ApplicationItems.dashboard)=" + id.ToString() + "));";
            SqlCeCommand myCommand1 = new SqlCeCommand(sqlQuery1);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
            sqlQuery1 = "DELETE FROM Applications WHERE (((Applications.Compteur)=" + id.ToString() + "));";
            myCommand1 = new SqlCeCommand(sqlQuery1);
            myCommand1.Connection = myConnection;
            myCommand1.ExecuteNonQuery();
            myCommand1.Dispose();
        }
        /// <summary>
        /// Opens a write connection and runs the recursive delete on it, catching any exception
        /// into error. With no transaction, rows deleted before a failure stay deleted.
        /// </summary>
        public void TELREVEXDashboardDeleteCE(Int32 id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int startDuration = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    TELREVEXDashboardDelete1CE(ref myConnection, id, dirType);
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + endDuration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts user as a new Applications row and stores the new key in user.compteur. The
        /// company written is the company_ID argument, not user.company_ID. On failure, compteur
        /// keeps its previous value and the message goes to error.
        /// </summary>
        public void TELREVEXDashboardAddCE(TELREVEXDashboard user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int startDuration = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID, level and dirType are quoted literals. name, Bdds and Param1 to
                    // Param5 fill the seven ? markers in the order of the Add calls below.
                    String sqlQuery = "INSERT INTO Applications([company_ID],[name],[Bdds],[Level],[dirType],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    sqlQuery += "'" + company_ID.ToString() + "',";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "'" + user.level.ToString() + "',";
                    sqlQuery += "'" + user.dirType.ToString() + "',";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?);";

                    SqlCeCommand myCommand = new SqlCeCommand(sqlQuery);
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Bdds", SqlDbType.NVarChar, 255).Value = user.Bdds;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    sqlQuery = "Select @@Identity";
                    myCommand.CommandText = sqlQuery;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + endDuration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Returns the Room rows of one site, ordered by name, reading 21 columns by ordinal from
        /// SELECT *, so the Room table's column order must match the reads below. Column 0 is
        /// stored in r.id, the key RoomUpdateCE matches against Room.compteur. A failure returns
        /// the rooms read before it, possibly none, and logs the message as well as storing it in
        /// error.
        /// </summary>
        public List<Room> getRoomCE(int site)
        {
            List<Room> users = new List<Room>();
            SqlCeConnection myConnection = null;
            int startDuration = (System.Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String sqlQuery = "SELECT * FROM Room WHERE ((Room.site)=" + site.ToString() + ") ORDER BY Room.name;";

                    SqlCeCommand myCommand = new SqlCeCommand(sqlQuery);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader Reader = myCommand.ExecuteReader();

                    while (Reader.Read())
                    {
                        Room r = new Room();
                        if (!Reader.IsDBNull(0)) r.id = Reader.GetInt32(0);
                        if (!Reader.IsDBNull(1)) r.site = Reader.GetInt32(1);
                        if (!Reader.IsDBNull(2)) r.name = Reader.GetString(2);
                        if (!Reader.IsDBNull(3)) r.description = Reader.GetString(3);
                        if (!Reader.IsDBNull(4)) r.calendarName = Reader.GetString(4);
                        if (!Reader.IsDBNull(5)) r.calendarId = Reader.GetString(5);
                        if (!Reader.IsDBNull(6)) r.user = Reader.GetString(6);
                        if (!Reader.IsDBNull(7)) r.password = Reader.GetString(7);
                        if (!Reader.IsDBNull(8)) r.type = Reader.GetInt32(8);
                        if (!Reader.IsDBNull(9)) r.capacity = Reader.GetInt32(9);
                        if (!Reader.IsDBNull(10)) r.Flags1 = Reader.GetInt32(10);
                        if (!Reader.IsDBNull(11)) r.Flags2 = Reader.GetInt32(11);
                        if (!Reader.IsDBNull(12)) r.logoID = Reader.GetInt32(12);
                        if (!Reader.IsDBNull(13)) r.logo = Reader.GetString(13);
                        if (!Reader.IsDBNull(14)) r.mid = Reader.GetInt32(14);
                        if (!Reader.IsDBNull(15)) r.order = Reader.GetInt32(15);
                        if (!Reader.IsDBNull(16)) r.Param1 = Reader.GetString(16);
                        if (!Reader.IsDBNull(17)) r.Param2 = Reader.GetString(17);
                        if (!Reader.IsDBNull(18)) r.Param3 = Reader.GetString(18);
                        if (!Reader.IsDBNull(19)) r.Param4 = Reader.GetString(19);
                        if (!Reader.IsDBNull(20)) r.Param5 = Reader.GetString(20);

                        users.Add(r);
                    }

                    Reader.Close();
                    Reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("getRoomCE: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("getRoomCE: duration of SQL: " + endDuration.ToString() + "ms");
            }
            return (users);
        }
        /// <summary>
        /// Overwrites every column except site of the Room row whose compteur equals user.id, so id
        /// must hold the row's stored key, as getRoomCE sets it. The seven integer fields are
        /// quoted literals in the text; the twelve string fields are positional parameters.
        /// </summary>
        public void RoomUpdateCE(Room user)
        {
            SqlCeConnection myConnection = null;
            int startDuration = (System.Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String sqlQuery = "UPDATE Room SET Room.[name]=?";
                    sqlQuery += ",Room.[Description]=?";
                    sqlQuery += ",Room.[calendarName]=?";
                    sqlQuery += ",Room.[calendarID]=?";
                    sqlQuery += ",Room.[user]=?";
                    sqlQuery += ",Room.[password]=?";
                    sqlQuery += ",Room.[type]='" + user.type.ToString() + "'";
                    sqlQuery += ",Room.[capacity]='" + user.capacity.ToString() + "'";
                    sqlQuery += ",Room.[Flags1]='" + user.Flags1.ToString() + "'";
                    sqlQuery += ",Room.[Flags2]='" + user.Flags2.ToString() + "'";
                    sqlQuery += ",Room.[logoID]='" + user.logoID.ToString() + "'";
                    sqlQuery += ",Room.[logo]=?";
                    sqlQuery += ",Room.[mid]='" + user.mid.ToString() + "'";
                    sqlQuery += ",Room.[order]='" + user.order.ToString() + "'";
                    sqlQuery += ",Room.[Param1]=?";
                    sqlQuery += ",Room.[Param2]=?";
                    sqlQuery += ",Room.[Param3]=?";
                    sqlQuery += ",Room.[Param4]=?";
                    sqlQuery += ",Room.[Param5]=?";
                    sqlQuery += " WHERE ((Room.compteur)=" + user.id.ToString() + ");";

                    // Only the ? markers appear in this logged text, not the string values bound
                    // to them.
                    TELREVEX.AjouteDebug("RoomUpdateCE:" + sqlQuery);
                    SqlCeCommand myCommand = new SqlCeCommand(sqlQuery);
                    // These twelve Add calls must follow the order of the ? markers above: name,
                    // Description, calendarName, calendarID, user, password, logo, then Param1 to
                    // Param5. Description and the Param fields allow 4000 characters, the others
                    // 255.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                    myCommand.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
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
                TELREVEX.AjouteDebug("RoomUpdateCE error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();

                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int endDuration = (System.Environment.TickCount & Int32.MaxValue) - startDuration;
                TELREVEX.AjouteDebug("RoomUpdateCE: duration of SQL: " + endDuration.ToString() + "ms");
            }
        }

    }
}
