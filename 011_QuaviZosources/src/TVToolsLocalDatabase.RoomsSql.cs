/*
 * Reads, inserts, updates and deletes rows of the Room table through SqlClient, mapping each row
 * by column position onto a Room object. Methods without a SqlConnection argument open their own
 * connection and close and dispose it in finally. The read uses myConnectionStringRead and the
 * writes use myConnectionString. Methods that take a SqlConnection expect it to be open already
 * and leave it open for the caller. Every method catches all exceptions, stores the message in the
 * error field and passes it to AjouteDebugSQL, so callers get no exception and must check error or
 * the returned data.
 */
using System;
using System.Collections.Generic;

using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

using System.Security.Cryptography;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

       
        /// <summary>
        /// Returns the rooms of one site when mode is 0, ordered by name. For any other mode, site
        /// is treated as a room key and matched against Room.compteur. Each row is mapped by column
        /// ordinal, so the ordinals below must follow the table's column order because the query
        /// uses SELECT *. After all rows are read, each room's ressources are loaded on the same
        /// open connection. If no row matches, an empty list is returned.
        /// </summary>
        public List<Room> getRoomSQL(int site, int mode)
        {
            // The list is returned even when an exception occurs, so rooms read before a failure
            // stay in it and the caller gets a partial result.
            List<Room> users = new List<Room>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sql;
                    // Example: getRoomSQL(3, 0) builds "WHERE ((Room.site)=3) ORDER BY Room.name",
                    // while getRoomSQL(3, 1) builds "WHERE ((Room.compteur)=3)" with no ordering.
                    if (mode ==0)
                        sql = "SELECT * FROM Room WHERE ((Room.site)=" + site.ToString() + ") ORDER BY Room.name;";
                    else
                        sql = "SELECT * FROM Room WHERE ((Room.compteur)=" + site.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(sql);
                    myCommand.Connection = myConnection;
                    // GetInt32, GetString and GetDateTime below need the matching SQL types at
                    // each ordinal. A mismatch throws InvalidCastException, which ends the loop
                    // and lands in the catch.
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        Room user = new Room();

                        // Each field is assigned only when its column is not NULL, so a NULL
                        // column leaves the Room property at whatever value a new Room gives it.
                        if (!myReader.IsDBNull(0))
                        {
                            user.id = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            user.site = myReader.GetInt32(1);
                        }

                        if (!myReader.IsDBNull(2))
                        {
                            user.name = myReader.GetString(2);
                        }

                        if (!myReader.IsDBNull(3))
                        {
                            user.description = myReader.GetString(3);
                        }

                        if (!myReader.IsDBNull(4))
                        {
                            user.calendarName = myReader.GetString(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            user.calendarId = myReader.GetString(5);
                        }

                        if (!myReader.IsDBNull(6))
                        {
                            user.user = myReader.GetString(6);
                        }
                        if (!myReader.IsDBNull(7))
                        {
                            user.password = myReader.GetString(7);
                        }
                        if (!myReader.IsDBNull(8))
                        {
                            user.type = myReader.GetInt32(8);
                        }
                       
                        if (!myReader.IsDBNull(9))
                        {
                            user.capacity = myReader.GetInt32(9);
                        }
                        if (!myReader.IsDBNull(10))
                        {
                            user.Flags1 = myReader.GetInt32(10);
                        }
                        if (!myReader.IsDBNull(11))
                        {
                            user.Flags2 = myReader.GetInt32(11);
                        }

                        if (!myReader.IsDBNull(12))
                        {
                            user.logoID = myReader.GetInt32(12);
                        }

                        if (!myReader.IsDBNull(13))
                        {
                            user.logo = myReader.GetString(13);
                        }


                        if (!myReader.IsDBNull(14))
                        {
                            user.mid = myReader.GetInt32(14);
                        }
                        if (!myReader.IsDBNull(15))
                        {
                            user.order = myReader.GetInt32(15);
                        }
                        if (!myReader.IsDBNull(16))
                        {
                            user.Param1 = myReader.GetString(16);
                        }
                        if (!myReader.IsDBNull(17))
                        {
                            user.Param2 = myReader.GetString(17);
                        }
                        if (!myReader.IsDBNull(18))
                        {
                            user.Param3 = myReader.GetString(18);
                        }
                        if (!myReader.IsDBNull(19))
                        {
                            user.Param4 = myReader.GetString(19);
                        }
                        if (!myReader.IsDBNull(20))
                        {
                            user.Param5 = myReader.GetString(20);
                        }

                        if (!myReader.IsDBNull(21))
                        {
                            user.lastStat = myReader.GetDateTime(21);
                        }

                        if (!myReader.IsDBNull(22))
                        {
                            user.lastError = myReader.GetDateTime(22);
                        }

                        if (!myReader.IsDBNull(23))
                        {
                            user.signageName = myReader.GetString(23);
                        }

                        if (!myReader.IsDBNull(24))
                        {
                            user.Param6 = myReader.GetString(24);
                        }
                        // The occupied, clign and clign1 columns hold integers turned into
                        // booleans: NULL or 0 gives false, and any other value, for example 2,
                        // gives true. This matches the update methods, which write 1 or 0.
                        int vv = 0;
                        if (!myReader.IsDBNull(25))
                        {
                            vv = myReader.GetInt32(25);
                        }
                        if (vv == 0) { user.occupied = false; }
                        else {user.occupied = true;}
                        if (!myReader.IsDBNull(26))
                        {
                            user.lastModifiedEvent = myReader.GetDateTime(26);
                        }
                        // vv is reset before each flag column so that a NULL column yields false
                        // instead of keeping the previous column's value.
                        vv = 0;
                        if (!myReader.IsDBNull(27))
                        {
                            vv = myReader.GetInt32(27);
                        }
                        if (vv == 0) { user.clign = false; }
                        else user.clign = true;
                            vv = 0;
                        if (!myReader.IsDBNull(28))
                        {
                            vv = myReader.GetInt32(28);
                        }
                        if (vv == 0) { user.clign1 = false; }
                        else user.clign1 = true;
                        users.Add(user);
                    }
                    // The reader is closed before getressourcesSQL runs, because a SqlConnection
                    // without multiple active result sets accepts no new command while a reader is
                    // still open on it.
                    myReader.Close();
                    myReader.Dispose();

                    if (users != null && users.Count > 0)
                    {
                        for (int i = 0; i < users.Count; i++)
                        {

                              // Issues one extra query per room on the same connection, so N rooms
                              // cost N + 1 round trips. The arguments 1 and 0 are passed as they
                              // stand.
                              users[i].ressources=getressourcesSQL(myConnection, users[i].id, 1,0);
                        }
                    }


                }

            }

            catch (Exception e)
            {
                // error keeps only the most recent message, and each later failure in any method
                // overwrites it.
                error = e.Message;
                AjouteDebugSQL("getRoomCE: error=" + error);
            }
            finally
            {
                // Runs on success and on failure. The connection is closed only if Open succeeded,
                // and it is always disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return users;

        }
        /// <summary>
        /// Writes dt into lastError for the row whose compteur equals id. When no row matches, the
        /// statement changes nothing and raises no error.
        /// </summary>
        public void RoomUpdateErrorSQL(int id, DateTime dt)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The id is placed in the SQL text as a number, while the date goes through a
                    // typed DateTime parameter.
                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[lastError]=@lastError" + " WHERE ((Room.compteur)=" + id.ToString() + ");");

                    myCommand.Parameters.Add("@lastError", SqlDbType.DateTime).Value = dt;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateErrorSQL: error:" + error);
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
        }

        /// <summary>
        /// Updates only the lastStat column, using user.id to find the row. All other columns keep
        /// their stored values.
        /// </summary>
        public void RoomUpdateStatsSQL(Room user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[lastStat]=@lastStat" + " WHERE ((Room.compteur)=" + user.id.ToString() + ");");
                  
                            myCommand.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;
                   

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateStatsSQL: error:" + error);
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
        }

        /// <summary>
        /// Stamps lastModifiedEvent with DateTime.Now, which is the local clock of this process,
        /// not the database server's time.
        /// </summary>
        public void RoomUpdateLastModifiedEventSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[lastModifiedEvent]=@maDate" + " WHERE ((Room.compteur)=" + id.ToString() + ");");

                    // RoomUpdateSQL and RoomAddSQL set this same column to DateTime.Now, so any of
                    // the three refreshes the timestamp.
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateLastModifiedEventSQL: error:" + error);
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
        }



        /// <summary>
        /// Stores occupied as the quoted literal '1' or '0', which SQL Server converts to the
        /// column's type. getRoomSQL reads any nonzero value back as true.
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
                    // Example: occupied = true makes oc 1, giving "SET Room.[occupied]='1' WHERE
                    // ((Room.compteur)=7)" for id 7.
                    int oc = 0;
                    if (occupied)
                        oc = 1;
                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[occupied]='" + oc.ToString() + "'" + " WHERE ((Room.compteur)=" + id.ToString() + ");");

                 

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateOccupiedSQL: error:" + error);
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
        }


        /// <summary>
        /// Stores clign as '1' or '0' for the row whose compteur equals id, following the same
        /// pattern as RoomUpdateOccupiedSQL.
        /// </summary>
        public void RoomUpdateClignSQL(int id, bool clign)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int oc = 0;
                    if (clign)
                        oc = 1;
                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[clign]='" + oc.ToString() + "'" + " WHERE ((Room.compteur)=" + id.ToString() + ");");



                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateOccupiedSQL: error:" + error);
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
        }
        /// <summary>
        /// Stores clign1 as '1' or '0' for the row whose compteur equals id. getRoomSQL reads
        /// column 28 back into clign1.
        /// </summary>
        public void RoomUpdateClign1SQL(int id, bool clign)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int oc = 0;
                    if (clign)
                        oc = 1;
                    SqlCommand myCommand = new SqlCommand("UPDATE Room SET Room.[clign1]='" + oc.ToString() + "'" + " WHERE ((Room.compteur)=" + id.ToString() + ");");



                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateOccupiedSQL: error:" + error);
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
        }
        /// <summary>
        /// Opens its own connection and delegates to the overload below. That overload catches its
        /// own exceptions, so this catch mainly sees failures to open the connection.
        /// </summary>
        public void RoomUpdateSQL(Room user)
        {
            SqlConnection myConnection = null;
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
                error = e.Message;
                AjouteDebugSQL("RoomUpdateSQL: error:" + error);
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
        }
        /// <summary>
        /// Rewrites every editable column of the row whose compteur equals user.id and stamps
        /// lastModifiedEvent with the current time. The connection must already be open. site,
        /// lastStat, lastError, occupied, clign and clign1 are not written here. The room's
        /// ressources are then updated on the same connection.
        /// </summary>
        public void RoomUpdateSQL(SqlConnection myConnection,Room user)
        {
            try
            {

                string sqlstr = ("UPDATE Room SET Room.[name]=@name");
                sqlstr += (",Room.[Description]=@Description");
                sqlstr += (",Room.[calendarName]=@calendarName");
                sqlstr += (",Room.[signageName]=@signageName");
                sqlstr += (",Room.[calendarID]=@calendarID");
                sqlstr += (",Room.[user]=@user");
                sqlstr += (",Room.[password]=@password");
                // Integer fields are placed in the text as quoted literals. For example, capacity
                // 12 becomes "Room.[capacity]='12'", and SQL Server converts it back to the column
                // type.
                sqlstr += (",Room.[type]='" + user.type.ToString() + "'");
                sqlstr += (",Room.[capacity]='" + user.capacity.ToString() + "'");
                sqlstr += (",Room.[Flags1]='" + user.Flags1.ToString() + "'");
                sqlstr += (",Room.[Flags2]='" + user.Flags2.ToString() + "'");
                sqlstr += (",Room.[logoID]='" + user.logoID.ToString() + "'");
                sqlstr += (",Room.[logo]=@logo");
                sqlstr += (",Room.[mid]='" + user.mid.ToString() + "'");
                sqlstr += (",Room.[order]='" + user.order.ToString() + "'");
                sqlstr += (",Room.[Param1]=@Param1");
                sqlstr += (",Room.[Param2]=@Param2");
                sqlstr += (",Room.[Param3]=@Param3");
                sqlstr += (",Room.[Param4]=@Param4");
                sqlstr += (",Room.[Param5]=@Param5");
                sqlstr += (",Room.[Param6]=@Param6"); 
                 sqlstr += (",Room.[lastModifiedEvent]=@maDate"); 
                // The WHERE clause comes last, after all SET items. Adding a column means
                // inserting a SET line before this one and adding its parameter below.
                sqlstr += (" WHERE ((Room.compteur)=" + user.id.ToString()+ ");");
                    // Logs the statement text before it runs. Parameter values are not in the
                    // text, so the log shows names such as @name rather than the data.
                    AjouteDebugSQL("RoomUpdateCE:" + sqlstr); 
                    SqlCommand myCommand = new SqlCommand(sqlstr);

                    // Every @name in the text must get a parameter here, or ExecuteNonQuery fails
                    // and the catch records the message.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                    myCommand.Parameters.Add("@signageName", SqlDbType.NVarChar, 255).Value = user.signageName;
                    myCommand.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                     // Param6 is declared as Text without a length, unlike the sized NVarChar
                     // parameters. A null Param6 is sent as an empty string through the ??
                     // operator.
                     myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Runs only if the Room update did not throw, because an exception jumps
                    // straight to the catch. A failed room update therefore leaves the ressources
                    // unchanged.
                    ressourcesUpdateAllSQL(myConnection,user);
                        
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomUpdateCE error:" + error);
            }
        }

        /// <summary>
        /// Deletes one room by key on an open connection, then its rows in roomStats,
        /// RoomTVToolsEvents, RoomTVToolsEventsRecur and RoomEvents, then its ressources through
        /// two helpers. The statements run one after another without a transaction. If one fails,
        /// the deletes before it remain and the ones after it are skipped.
        /// </summary>
        public void RoomDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                    SqlCommand myCommand;
                    myCommand = new SqlCommand("DELETE FROM Room WHERE (((Room.compteur)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    SqlCommand myCommand1;
                    myCommand1 = new SqlCommand("DELETE FROM roomStats WHERE (((roomStats.roomID)=" + id.ToString() + "));");
                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose(); 
                    
                    SqlCommand myCommand2;
                    myCommand2 = new SqlCommand("DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.roomId)=" + id.ToString() + "));");
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    myCommand2.Dispose();

                    SqlCommand myCommand3;
                    myCommand3 = new SqlCommand("DELETE FROM RoomTVToolsEventsRecur WHERE (((RoomTVToolsEventsRecur.roomId)=" + id.ToString() + "));");
                    myCommand3.Connection = myConnection;
                    myCommand3.ExecuteNonQuery();
                    myCommand3.Dispose();

                    SqlCommand myCommand4;
                    myCommand4 = new SqlCommand("DELETE FROM RoomEvents WHERE (((RoomEvents.roomId)=" + id.ToString() + "));");
                    myCommand4.Connection = myConnection;
                    myCommand4.ExecuteNonQuery();
                    myCommand4.Dispose();

                    // The argument 1 is the same value getRoomSQL passes when it loads ressources
                    // for a room.
                    this.ressourcesDeleteAllSQL(myConnection, id, 1);
                    this.ressourcesMessDeleteAllSQL(myConnection, id, 1);


                   
                
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomDeleteSQL: duration of SQL: " + e.Message);
            }
        }
        /// <summary>
        /// Deletes every room of the site given by id. It first collects the rooms' keys from
        /// column 0, then deletes the Room rows, then removes each room's ressources and its rows
        /// in the four per-room tables. Example: site 5 holding rooms 10 and 11 gives the list [10,
        /// 11], and each key is then cleaned up in turn.
        /// </summary>
        public void RoomDeleteAllSQL(SqlConnection myConnection,int id)
        {
            try
            {

                // The keys must be collected before the DELETE below, because once the Room rows
                // are gone they can no longer be selected by site.
                List<int> users = new List<int>();
                string sql;
                sql = "SELECT * FROM Room WHERE (((Room.site)=" + id.ToString() + "));";

                SqlCommand myCommand = new SqlCommand(sql);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int vv = 0;
                    if (!myReader.IsDBNull(0))
                    {
                        vv = myReader.GetInt32(0);
                    }
                    // A NULL or 0 key is skipped, so it triggers no dependent deletes.
                    if (vv != 0)
                    {
                        users.Add(vv); 
                    }
                   
                }
                // The reader must be closed before the next command can run on this connection.
                myReader.Close();
                myReader.Dispose();

                SqlCommand myCommand2;
                myCommand2 = new SqlCommand("DELETE FROM Room WHERE (((Room.site)=" + id.ToString() + "));");
                myCommand2.Connection = myConnection;
                myCommand2.ExecuteNonQuery();
                myCommand2.Dispose();


                // Per-room cleanup runs after the Room rows are already gone. If it fails partway,
                // the remaining rooms keep their dependent rows while their Room rows stay
                // deleted.
                if (users.Count > 0)
                {
                    for (int i = 0; i < users.Count; i++)
                    {
                        this.ressourcesDeleteAllSQL(myConnection, users[i], 1);
                        this.ressourcesMessDeleteAllSQL(myConnection, users[i], 1);

                        SqlCommand myCommand1;
                        myCommand1 = new SqlCommand("DELETE FROM roomStats WHERE (((roomStats.roomID)=" + users[i].ToString() + "));");
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();

                        SqlCommand myCommand22;
                        myCommand22 = new SqlCommand("DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.roomId)=" +users[i].ToString() + "));");
                        myCommand22.Connection = myConnection;
                        myCommand22.ExecuteNonQuery();
                        myCommand22.Dispose();

                        SqlCommand myCommand21;
                        myCommand21 = new SqlCommand("DELETE FROM RoomTVToolsEventsRecur WHERE (((RoomTVToolsEventsRecur.roomId)="+ users[i].ToString() + "));");
                        myCommand21.Connection = myConnection;
                        myCommand21.ExecuteNonQuery();
                        myCommand21.Dispose();

                        SqlCommand myCommand3;
                        myCommand3 = new SqlCommand("DELETE FROM RoomEvents WHERE (((RoomEvents.roomId)=" + users[i].ToString() + "));");
                        myCommand3.Connection = myConnection;
                        myCommand3.ExecuteNonQuery();
                        myCommand3.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("RoomDeleteAllSQL error:" + e.Message);
            }
        }
        /// <summary>
        /// Inserts a new Room row on an open connection and writes the generated key back into
        /// user.id. A name equal to the empty string returns at once, with no insert and user.id
        /// unchanged. A null name is not equal to "", so it continues to the insert.
        /// </summary>
        public void RoomAddSQL(SqlConnection myConnection,Room user)
        {
            try
            {
                if (user.name == "")
                    return;

                

                 // The 24 column names here must line up one for one with the 24 values appended
                 // below. lastError, occupied, clign and clign1 are not listed, so they take the
                 // table's defaults.
                 string sqlstr = ("INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity]," +
                     "[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6],[lastModifiedEvent]) VALUES (");
                    // site, type, capacity, Flags1, Flags2, logoID, mid and order are placed in
                    // the text as quoted literals, while the string and date values use
                    // parameters.
                    sqlstr +=("'" + user.site.ToString() + "',");
                    sqlstr += ("@name,");
                    sqlstr += ("@Description,");
                    sqlstr += ("@calendarName,");
                    sqlstr += ("@signageName,");
                    sqlstr += ("@calendarID,");
                    sqlstr += ("@user,");
                    sqlstr += ("@password,");
                    sqlstr += ("'" + user.type.ToString() + "',");
                    sqlstr += ("'" + user.capacity.ToString() + "',");
                    sqlstr += ("@lastStat,");
                    sqlstr += ("'" + user.Flags1.ToString() + "',");
                    sqlstr += ("'" + user.Flags2.ToString() + "',");
                    sqlstr += ("'" + user.logoID.ToString() + "',");
                    sqlstr += ("@logo,");
                    sqlstr += ("'" + user.mid.ToString() + "',");
                    sqlstr += ("'" + user.order.ToString() + "',");
                    sqlstr += ("@Param1,");
                    sqlstr += ("@Param2,");
                    sqlstr += ("@Param3,");
                    sqlstr += ("@Param4,");
                    sqlstr += ("@Param5,");
                    sqlstr += ("@Param6,");
                    sqlstr += ("@maDate);");
                
                    SqlCommand myCommand = new SqlCommand(sqlstr);


                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Description",SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                    myCommand.Parameters.Add("@signageName",SqlDbType.NVarChar, 255).Value = user.signageName;
                    myCommand.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    myCommand.Parameters.Add("@password",SqlDbType.NVarChar, 255).Value = user.password;
                    myCommand.Parameters.Add("@logo",SqlDbType.NVarChar, 255).Value = user.logo;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5",SqlDbType.NVarChar, 4000).Value = user.Param5;
                     // As in RoomUpdateSQL, a null Param6 is sent as an empty string, while the
                     // other strings are passed unchanged.
                     myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";
                    myCommand.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Reuses the same command on the same connection, so @@Identity reads the last
                    // identity value generated in this session. The earlier parameters stay
                    // attached but are not referenced by this text.
                    sqlstr = "Select @@Identity";
                    myCommand.CommandText = sqlstr;
                    // The caller's Room now carries its new key, which the update and delete
                    // methods use to find the row through compteur.
                    user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                   
            }
            catch (Exception e)
            {
                // A failure here leaves user.id at its previous value, and the message goes to
                // error and AjouteDebugSQL.
                error = e.Message;
                AjouteDebugSQL("RoomAddSQL: error:" + error);
            }
        }

      
    }
}
