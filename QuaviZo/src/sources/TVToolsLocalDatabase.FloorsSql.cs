/*
 * Reads and writes building floors, rooms, database keywords and resource messages in SQL Server,
 * and each method binds typed parameters to one INSERT, UPDATE, DELETE or SELECT. Several methods
 * come in pairs. One opens its own connection, reading with myConnectionStringRead and writing
 * with myConnectionString, then closes it in finally; some of these hand that connection to an
 * overload taking a SqlConnection, which the caller must have opened and still owns. Inserts that
 * need the new key run SELECT @@Identity on the same connection and store it in the object.
 * Exceptions inside the try blocks are caught, stored in the shared error field and logged through
 * AjouteDebugSQL, so callers see an empty or partial list or an object whose id was not set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        
        /// <summary>
        /// Inserts one Room on a connection the caller has already opened and keeps open, then
        /// writes the new row's identity into user.id. user.site is bound exactly as given, so the
        /// caller must set it first.
        /// </summary>
        public void RoomAddSQL(SqlConnection myConnection,Room user)
        {
            try
            {
                // Only an exactly empty name skips the insert, and a skipped room keeps its
                // previous id. A null name passes this check and is stored as an empty string
                // through the ?? below.
                if (user.name=="") { return; }
                // The column list and the VALUES list must stay in the same order. @maDate fills
                // lastModifiedEvent with the local time of the insert rather than with a value
                // taken from the room.
                string sql_cmd = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6],[lastModifiedEvent]) VALUES (@site,@name,@Description,@calendarName,@signageName,@calendarID,@user,@password,@type,@capacity,@lastStat,@Flags1,@Flags2,@logoID,@logo,@mid,@order,@Param1,@Param2,@Param3,@Param4,@Param5,@Param6,@maDate);";

                SqlCommand myCommand = new SqlCommand(sql_cmd);
                myCommand.Parameters.Add("@site", System.Data.SqlDbType.Int).Value = user.site;
                // Strings are bound with ?? "", so nulls are written as empty strings and never as
                // SQL NULL.
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                // Size -1 on an NVarChar parameter means nvarchar(max), so these text fields have
                // no length cap on the client side.
                myCommand.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, -1).Value = user.description ?? "";
                myCommand.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarName ?? "";
                myCommand.Parameters.Add("@signageName", System.Data.SqlDbType.NVarChar, 255).Value = user.signageName ?? "";
                myCommand.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarId?? "";
                myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user.user ?? "";
                myCommand.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = user.password ?? "";
                myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                myCommand.Parameters.Add("@capacity", System.Data.SqlDbType.Int).Value = user.capacity;
                myCommand.Parameters.Add("@Flags1", System.Data.SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", System.Data.SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@logoID", System.Data.SqlDbType.Int).Value = user.logoID;
                myCommand.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                myCommand.Parameters.Add("@mid", System.Data.SqlDbType.Int).Value = user.mid;
                myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                // Param6 alone is bound as the legacy text type rather than as nvarchar.
                myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";
                myCommand.Parameters.Add("@lastStat", System.Data.SqlDbType.DateTime).Value =user.lastStat;
                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                // @@Identity is scoped to the session, so it is read on the same connection right
                // after the insert. The same command object is reused with only its text changed,
                // and the leftover parameters play no part in this query.
                sql_cmd = "Select @@Identity";
                myCommand.CommandText = sql_cmd;
                // ExecuteScalar returns a numeric value that Convert.ToInt32 narrows to the int
                // id; for example, a new row numbered 42 leaves user.id equal to 42.
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                // The failure is only recorded in error and logged. user.id is not updated and
                // nothing is rethrown to the caller.
                error = ex.Message;
                AjouteDebugSQL("RoomAddSQL: error:" + error);
            }
        }

        /// <summary>
        /// Inserts every Room in site.Rooms on the caller's open connection, ties each one to
        /// site.id and writes back each new identity. Rooms are handled in list order, with one
        /// command per room.
        /// </summary>
        public void RoomAddAllSQL(SqlConnection myConnection,Batiment site)
        {
            try
            {
                string sql_cmd;
                SqlCommand myCommand;
                int i = 0;
                // Count is read again on each pass, but the loop neither adds nor removes rooms,
                // so it visits each index from 0 to Count-1 once.
                while (i< site.Rooms.Count)
                {
                    Room user = site.Rooms[i];
                    // site and modifs are set for every room, including one skipped below for an
                    // empty name. A skipped room is therefore still placed under this site in
                    // memory and marked as unmodified.
                    user.site = site.id;
                    user.modifs = false;
                    // An empty name keeps the room out of the database, and the index still
                    // advances at the bottom of the loop.
                    if (user.name == "") {  }
                    else
                    {
                        sql_cmd = "INSERT INTO Room([site],[name],[Description],[calendarName],[signageName],[calendarID],[user],[password],[type],[capacity],[lastStat],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5],[Param6],[lastModifiedEvent]) VALUES (@site_id,@name,@Description,@calendarName,@signageName,@calendarID,@user,@password,@type,@capacity,@lastStat,@Flags1,@Flags2,@logoID,@logo,@mid,@order,@Param1,@Param2,@Param3,@Param4,@Param5,@Param6,@maDate);";

                        myCommand = new SqlCommand(sql_cmd);
                        // The building id is bound from site.id directly, which equals the
                        // user.site value just assigned.
                        myCommand.Parameters.Add("@site_id", System.Data.SqlDbType.Int).Value = site.id;
                        myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                        myCommand.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, -1).Value = user.description ?? "";
                        myCommand.Parameters.Add("@calendarName", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarName ?? "";
                        myCommand.Parameters.Add("@signageName", System.Data.SqlDbType.NVarChar, 255).Value = user.signageName ?? "";
                        myCommand.Parameters.Add("@calendarID", System.Data.SqlDbType.NVarChar, 255).Value = user.calendarId ?? "";
                        myCommand.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user.user ?? "";
                        myCommand.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = user.password ?? "";
                        myCommand.Parameters.Add("@type", System.Data.SqlDbType.Int).Value = user.type;
                        myCommand.Parameters.Add("@capacity", System.Data.SqlDbType.Int).Value = user.capacity;
                        myCommand.Parameters.Add("@Flags1", System.Data.SqlDbType.Int).Value = user.Flags1;
                        myCommand.Parameters.Add("@Flags2", System.Data.SqlDbType.Int).Value = user.Flags2;
                        myCommand.Parameters.Add("@logoID", System.Data.SqlDbType.Int).Value = user.logoID;
                        myCommand.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                        myCommand.Parameters.Add("@mid", System.Data.SqlDbType.Int).Value = user.mid;
                        myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                        myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                        myCommand.Parameters.Add("@Param6", System.Data.SqlDbType.Text).Value = user.Param6 ?? "";
                        myCommand.Parameters.Add("@lastStat", System.Data.SqlDbType.DateTime).Value = user.lastStat;
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Connection = myConnection;
                        // Each room is committed on its own. If one insert throws, the catch below
                        // ends the whole loop. For example, with 5 rooms and a failure on the
                        // third, rooms 1 and 2 are stored with ids, while rooms 4 and 5 keep their
                        // old site, modifs and id.
                        myCommand.ExecuteNonQuery();

                        sql_cmd = "Select @@Identity";
                        myCommand.CommandText = sql_cmd;
                        // The identity is read the same way as in RoomAddSQL, once for each room.
                        user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                    i++;
                }
            }
            catch (Exception ex)
            {
                // One failure stops the loop, and error holds only that message.
                error=ex.Message;
                AjouteDebugSQL("RoomAddAllSQL error : "+ex.Message);
            }
        }

        /// <summary>
        /// Reads floors on a new read connection. With mode 0, site is a building id, and every
        /// floor whose idBat equals it is returned sorted by name. With any other mode, site is
        /// matched against the floor key (compteur). For example, (3, 0) lists the floors of
        /// building 3, while (3, 1) returns the floor keyed 3.
        /// </summary>
        public List<Floor> getFloorsSQL(int site,int mode)
        {
            List<Floor> myList = new List<Floor>();
            SqlConnection myConnection = null;
            try
            {
                // Reads use myConnectionStringRead, while the writes in this class use
                // myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myReq;
                    // Only the mode 0 query orders its rows, by name.
                    if (mode == 0)  myReq = "SELECT * FROM Floors WHERE ((Floors.idBat)=@site) ORDER BY Floors.name;";
                    else myReq = "SELECT * FROM Floors WHERE ((Floors.compteur)=@site);";
                    SqlCommand cmd = new SqlCommand(myReq);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@site",System.Data.SqlDbType.Int).Value=site;
                    // Columns are read by position from SELECT *, so the Floors table must keep
                    // this order: key, idBat, name, description, order, planID, planName, Param1
                    // to Param5, planName2, planID2, planMask, planID3, lastModified.
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        Floor user = new Floor();
                        // Each field is copied only when its column is not NULL, so a NULL leaves
                        // the Floor's own initial value in place.
                        if (!reader.IsDBNull(0)) user.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.idBat = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.description = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.order = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.planID = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) user.planName = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param1 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param2 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param3 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.Param4 = reader.GetString(10);
                        if (!reader.IsDBNull(11)) user.Param5 = reader.GetString(11);
                        if (!reader.IsDBNull(12)) user.planName2 = reader.GetString(12);
                        if (!reader.IsDBNull(13)) user.planID2 = reader.GetInt32(13);
                        if (!reader.IsDBNull(14)) user.planMask = reader.GetString(14);
                        if (!reader.IsDBNull(15)) user.planID3 = reader.GetInt32(15);
                        if (!reader.IsDBNull(16)) user.lastModified = reader.GetDateTime(16);
                        myList.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // If reading fails part-way, the floors already added are still returned. If the
                // connection cannot be opened, the list comes back empty.
                error = ex.Message;
                AjouteDebugSQL("getFloorsSQL: error=" + error);
            }
            finally
            {
                // The connection is closed only if it reached the Open state, and it is disposed
                // in every case, including after an exception.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myList;
        }

        /// <summary>
        /// Sets one floor's lastModified to the current local time on a write connection, matching
        /// the floor by its key (compteur). If no row has that key, nothing changes and no error is
        /// raised.
        /// </summary>
        public void updateLastModifFloorSQL(int id,int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    
                    myConnection.Open();
                    String myReq;
                    myReq = "UPDATE Floors SET lastModified=@lastModified WHERE ((Floors.[compteur])=@id);";
                    SqlCommand cmd = new SqlCommand(myReq);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    cmd.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    // The logged text is the SQL with its placeholders, not the bound values.
                    AjouteDebugSQL("updateLastModifFloorSQL:" + myReq);
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateLastModifFloorSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            
        }


        // -------------------------------------
        // FLOOR
        // -------------------------------------

        public void FloorUpdateSQL(Floor user)
        {
            // Opens a write connection and passes it to the FloorUpdateSQL overload that takes a
            // connection. That overload catches its own errors, so this catch mostly sees failures
            // to open the connection.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    FloorUpdateSQL(myConnection,user);
                    
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a floor on its own write connection. Unlike FloorAddSQL, this method does not
        /// read the new key back, so user.id keeps its former value.
        /// </summary>
        public void FloorInsertSQL(Floor user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The empty-name check runs after the connection is opened, and this return
                    // still passes through finally, which closes the connection. A null name is
                    // not caught here and is stored as an empty string.
                    if (user.name == "") { return; }
                    string sql_cmd = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@idBat,@name,@description,@order,@planID,@planID2,@planID3,@planName,@planName2,@planMask,@lastModified,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCommand myCommand = new SqlCommand(sql_cmd);
                    myCommand.Parameters.Add("@idBat", System.Data.SqlDbType.Int).Value = user.idBat;
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, -1).Value = user.description ?? "";
                    myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                    myCommand.Parameters.Add("@planID", System.Data.SqlDbType.Int).Value = user.planID;
                    myCommand.Parameters.Add("@planID2", System.Data.SqlDbType.Int).Value = user.planID2;
                    myCommand.Parameters.Add("@planID3", System.Data.SqlDbType.Int).Value = user.planID3;
                    // Plan names and the mask are bound with up to 512 characters, while the name
                    // is bound with 255.
                    myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName ?? "";
                    myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2 ?? "";
                    myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask ?? "";
                    // lastModified always records the time of the insert, whatever value the floor
                    // already carries.
                    myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value =  DateTime.Now;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Rewrites each listed column of the floor whose key (compteur) equals user.id, on a
        /// connection the caller has opened. idBat is not in the SET list, so the floor stays in
        /// its building, and lastModified is set to now. If no row has that key, nothing changes
        /// and no error is raised.
        /// </summary>
        public void FloorUpdateSQL(SqlConnection myConnection,Floor user)
        {
            try
            {
                string sql_cmd = "UPDATE Floors SET Floors.[name]=@name,Floors.[description]=@Description,Floors.[order]=@order,Floors.[planID]=@planID,Floors.[planID2]=@planID2,Floors.[planID3]=@planID3,Floors.[planName]=@planName,Floors.[lastModified]=@lastModified,Floors.[Param1]=@Param1,Floors.[Param2]=@Param2,Floors.[Param3]=@Param3,Floors.[Param4]=@Param4,Floors.[Param5]=@Param5,Floors.[planName2]=@planName2,Floors.[planMask]=@planMask WHERE ((Floors.compteur)=@compteur);";
                // The statement is logged before binding, so the log shows placeholders only.
                AjouteDebugSQL("FloorsUpdateSQL:"+sql_cmd);
                SqlCommand myCommand = new SqlCommand(sql_cmd);
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                myCommand.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, -1).Value = user.description ?? "";
                myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                myCommand.Parameters.Add("@planID", System.Data.SqlDbType.Int).Value = user.planID;
                myCommand.Parameters.Add("@planID2", System.Data.SqlDbType.Int).Value = user.planID2;
                myCommand.Parameters.Add("@planID3", System.Data.SqlDbType.Int).Value = user.planID3;
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName ?? "";
                myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2 ?? "";
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask ?? "";
                // user.id is used as the row key, so it must hold a key read from the table or one
                // set by FloorAddSQL.
                myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.id;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorsUpdateSQL error:" + error);
            }
        }

        /// <summary>
        /// Deletes a single floor by key on its own write connection, through the overload below.
        /// </summary>
        public void FloorDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // That overload catches its own errors, so the catch here mainly covers a
                    // failure to open the connection.
                    FloorDeleteSQL(myConnection,id);
                }
            }
            catch(Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the floor whose key (compteur) equals id, on the caller's open connection. An
        /// unknown id deletes nothing. Rows in other tables that refer to the floor are not touched
        /// by this statement.
        /// </summary>
        public void FloorDeleteSQL(SqlConnection myConnection,int id)
        {
            try
            {
                string sql_cmd = "DELETE FROM Floors WHERE (((Floors.compteur)=@id));";
                SqlCommand myCommand = new SqlCommand(sql_cmd);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch(Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorDeleteSQL: duration of SQL: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes every floor of building id, matching on idBat rather than the floor key, on the
        /// caller's connection. For example, id 7 removes all floors whose idBat is 7, while
        /// FloorDeleteSQL(conn, 7) removes only the floor keyed 7.
        /// </summary>
        public void FloorDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string sql_cmd = "DELETE FROM Floors WHERE (((Floors.idBat)=@id));";
                SqlCommand myCommand = new SqlCommand(sql_cmd);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorDeleteAllSQL error:" + ex.Message);
            }
        }

        /// <summary>
        /// Inserts a floor on the caller's open connection and writes the new key into user.id, the
        /// same way RoomAddSQL does for rooms. The caller must set user.idBat first, because it is
        /// bound as given.
        /// </summary>
        public void FloorAddSQL(SqlConnection myConnection, Floor user)
        {
            try
            {
                // This follows the same empty-name rule as the other inserts: on this return,
                // user.id is left unchanged.
                if (user.name == "") { return; }
                string sql_cmd = "INSERT INTO Floors([idBat],[name],[description],[order],[planID],[planID2],[planID3],[planName],[planName2],[planMask],[lastModified],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@idBat,@name,@description,@order,@planID,@planID2,@planID3,@planName,@planName2,@planMask,@lastModified,@Param1,@Param2,@Param3,@Param4,@Param5);";
                SqlCommand myCommand = new SqlCommand(sql_cmd);
                myCommand.Parameters.Add("@idBat", System.Data.SqlDbType.Int).Value = user.idBat;
                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                myCommand.Parameters.Add("@description", System.Data.SqlDbType.NVarChar, -1).Value = user.description ?? "";
                myCommand.Parameters.Add("@order", System.Data.SqlDbType.Int).Value = user.order;
                myCommand.Parameters.Add("@planID", System.Data.SqlDbType.Int).Value = user.planID;
                myCommand.Parameters.Add("@planID2", System.Data.SqlDbType.Int).Value = user.planID2;
                myCommand.Parameters.Add("@planID3", System.Data.SqlDbType.Int).Value = user.planID3;
                myCommand.Parameters.Add("@planName", System.Data.SqlDbType.NVarChar, 512).Value = user.planName ?? "";
                myCommand.Parameters.Add("@planName2", System.Data.SqlDbType.NVarChar, 512).Value = user.planName2 ?? "";
                myCommand.Parameters.Add("@planMask", System.Data.SqlDbType.NVarChar, 512).Value = user.planMask ?? "";
                myCommand.Parameters.Add("@lastModified", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();


                // The identity is read on the same connection immediately after the insert, so it
                // belongs to this floor's row.
                sql_cmd = "Select @@Identity";
                myCommand.CommandText = sql_cmd;
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());

                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("FloorAddSQL: error:" + error);
            }
        }

        /// <summary>
        /// Looks up keyword rows whose dbKeyword equals the given text, on a read connection, with
        /// the comparison following the column's collation. Each row links a keyword to a
        /// databaseID. A list is returned because several rows may share a keyword.
        /// </summary>
        public List<masterDBKeywords> getmasterDBKeywordsSQL(String dbKeyword)
        {
            List<masterDBKeywords> myList = new List<masterDBKeywords>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myReq;
                    myReq = "SELECT * FROM masterDBKeywords WHERE (masterDBKeywords.dbKeyword=@email);";
                    SqlCommand cmd = new SqlCommand(myReq);
                    cmd.Connection = myConnection;
                    // A null keyword is sent as an empty string, so it matches rows with an empty
                    // dbKeyword.
                    cmd.Parameters.Add("@email", System.Data.SqlDbType.NVarChar, 50).Value = dbKeyword ?? "";
                    SqlDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        masterDBKeywords user = new masterDBKeywords();
                        // Columns are read by position (key, databaseID, dbKeyword), and NULL
                        // columns leave the object's initial values in place.
                        if (!reader.IsDBNull(0)) user.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.databaseID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.dbKeyword = reader.GetString(2);
                        myList.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // On failure the caller gets either an empty list or the rows read before the
                // error.
                error = ex.Message;
                AjouteDebugSQL("getmasterDBKeywordsSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myList;
        }

        /// <summary>
        /// Adds one keyword row for user.databaseID on its own write connection. The new key is not
        /// read back.
        /// </summary>
        public void masterDBKeywordsInsertSQL(masterDBKeywords user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // An exactly empty keyword is skipped after the connection is opened, and
                    // finally still closes it. This method does not check for an existing row with
                    // the same keyword before inserting.
                    if (user.dbKeyword == "") { return; }
                    string sql_cmd = "INSERT INTO masterDBKeywords([databaseID],[dbKeyword]) VALUES (@databaseID,@dbKeyword);";
                    SqlCommand myCommand = new SqlCommand(sql_cmd);
                    myCommand.Parameters.Add("@databaseID", System.Data.SqlDbType.Int).Value = user.databaseID;
                    myCommand.Parameters.Add("@dbKeyword", System.Data.SqlDbType.NVarChar, 255).Value = user.dbKeyword ?? "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("masterDBKeywordsInsertSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        public void masterDBKeywordsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The overload catches its own errors, so this catch mainly covers a failure
                    // to open the connection.
                    masterDBKeywordsDeleteSQL(myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("masterDBKeywordsDeleteSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Removes every keyword row whose databaseID equals id, not the row whose key is id; for
        /// example, id 5 deletes all keywords linked to database 5. It runs on the caller's open
        /// connection.
        /// </summary>
        public void masterDBKeywordsDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {

                string sql_cmd = "DELETE FROM masterDBKeywords WHERE (masterDBKeywords.databaseID=@id);";
                SqlCommand myCommand = new SqlCommand(sql_cmd);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("masterDBKeywordsDeleteSQL: duration of SQL: " + ex.Message);
            }
        }


        // ------------------------------------------------
        // ressourcesMess

        public List<ressourceMess> getressourcesMessSQL(int id, int mode)
        {
            // Opens a read connection and delegates to the overload below. That overload catches
            // its own errors and returns what it has read, so this catch mostly covers a failed
            // Open, in which case the empty list is returned.
            List<ressourceMess> myList = new List<ressourceMess>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    myList = getressourcesMessSQL(myConnection, id, mode);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getressourcesMessSQL: error=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return myList;
        }

        /// <summary>
        /// Reads resource messages on the caller's open connection. With mode 0 it returns every
        /// row of ressourcesMess and ignores id; with any other mode it returns the row whose key
        /// (compteur) equals id. For example, (conn, 12, 0) returns the whole table, while (conn,
        /// 12, 1) returns the row keyed 12.
        /// </summary>
        public List<ressourceMess> getressourcesMessSQL(SqlConnection myConnection, int id, int mode)
        {
            List<ressourceMess> myList = new List<ressourceMess>();
            try
            {
                String myReq;
                // Neither query has an ORDER BY, so rows come back in whatever order the server
                // returns them.
                if (mode == 0) myReq = "SELECT * FROM ressourcesMess;"; else myReq = "SELECT * FROM ressourcesMess WHERE ((ressourcesMess.compteur)=@id);";
                SqlCommand cmd = new SqlCommand(myReq);
                cmd.Connection = myConnection;
                // @id is bound only when the query text contains it, because the mode 0 text has
                // no placeholder.
                if (mode != 0)
                {
                    cmd.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                }
                SqlDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    ressourceMess user = new ressourceMess();
                    // Columns are read by position (key, idRoom, idBat, idBElt, categorie, Type,
                    // Name, Param1 to Param5, dt), so the table must keep this order. NULL columns
                    // leave the object's initial values in place.
                    if (!reader.IsDBNull(0)) user.id = reader.GetInt32(0);
                    if (!reader.IsDBNull(1)) user.idRoom = reader.GetInt32(1);
                    if (!reader.IsDBNull(2)) user.idBat = reader.GetInt32(2);
                    if (!reader.IsDBNull(3)) user.idBElt = reader.GetInt32(3);
                    if (!reader.IsDBNull(4)) user.categorie = reader.GetInt32(4);
                    if (!reader.IsDBNull(5)) user.Type = reader.GetInt32(5);
                    if (!reader.IsDBNull(6)) user.Name = reader.GetString(6);
                    if (!reader.IsDBNull(7)) user.Param1 = reader.GetString(7);
                    if (!reader.IsDBNull(8)) user.Param2 = reader.GetString(8);
                    if (!reader.IsDBNull(9)) user.Param3 = reader.GetString(9);
                    if (!reader.IsDBNull(10)) user.Param4 = reader.GetString(10);
                    if (!reader.IsDBNull(11)) user.Param5 = reader.GetString(11);
                    if (!reader.IsDBNull(12)) user.dt = reader.GetDateTime(12);

                    myList.Add(user);
                }
                reader.Close();
                reader.Dispose();
                cmd.Dispose();
            }
            catch (Exception ex)
            {
                // On failure the rows read so far are still returned, and the reader and command
                // stay undisposed until the connection is closed by its owner.
                error = ex.Message;
                AjouteDebugSQL("getressourcesMessSQL: error=" + error);
            }
            return myList;
        }

        /// <summary>
        /// Inserts a resource message on its own write connection by passing it to the overload
        /// that takes a connection.
        /// </summary>
        public void ressourceMessInsertSQL(ressourceMess user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only an exactly empty Name is refused. The check runs after Open, and
                    // finally still closes the connection on this early return.
                    if (user.Name == "") { return; }
                    ressourceMessInsertSQL(myConnection, user);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ressourceMessInsertSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
