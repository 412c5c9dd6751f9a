/*
 * Stores users and meeting rooms in SQL Server and reads rooms back, all through parameterized
 * ADO.NET commands on this partial class. Each public method either opens its own connection
 * (writes on myConnectionString, reads on myConnectionStringRead) and always closes and disposes
 * it in finally, or works on a connection the caller passes in and leaves open. No method throws:
 * each catches any exception, copies its message into the shared error field and logs it through
 * AjouteDebugSQL, so callers must check error to detect failure. The room read fills each Room's
 * ressources through getressourcesSQL. The room update and delete methods hand on to the
 * ressources helpers on the same connection.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one user row for the given company and writes the new identity back into
        /// user.Compteur. The company_ID argument is used instead of any company value on the user
        /// object. On failure Compteur keeps its old value and only error reveals the problem.
        /// </summary>
        public void TVTUserAddSQL(TVTUser user, int company_ID)
        {
            SqlConnection myConnection = null;
            try
            {
                // Writes use myConnectionString, while the room read below uses
                // myConnectionStringRead.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // The column and parameter lists must stay in step by name: adding a column
                    // needs an entry in both lists plus a Parameters.Add call below, or SQL Server
                    // rejects the statement for an undeclared or missing variable.
                    string myInsertQuery = "INSERT INTO users([Name],[Groupe],[email],[info],[company_ID],[flag],[startingLevel],[rightString],[startingLevelDesigns],[startingLevelCommands],[startingLevelVideos],[startingLevelGroups],[startingLevelDashboard],[startingLevelMessage],[startingLevelTemplates],[startingLevelDatabase],[startingLevelMD],[startingLevelTemplates1],[startingLevelTemplates1b],[Admin],[dashboardNum],[referencedUser],[bookingConfigurationNum],[headLevelDesigns],[headLevelVideos],[headLevelTemplates],[headLevelDatabase],[headLevel],[param1],[param2],[param3],[param4],[param5],[param6],[param7],[param8],[userType],[var1],[var2],[NameForSearch],[fullName]) VALUES (@Name,@Groupe,@email,@info,@company_ID,@flag,@startingLevel,@rightString,@startingLevelDesigns,@startingLevelCommands,@startingLevelVideos,@startingLevelGroups,@startingLevelDashboard,@startingLevelMessage,@startingLevelTemplates,@startingLevelDatabase,@startingLevelMD,@startingLevelTemplates1,@startingLevelTemplates1b,@Admin,@dashboardNum,@referencedUser,@bookingConfigurationNum,@headLevelDesigns,@headLevelVideos,@headLevelTemplates,@headLevelDatabase,@headLevel,@param1,@param2,@param3,@param4,@param5,@param6,@param7,@param8,@userType,@var1,@var2,@NameForSearch,@fullName)";
                    // These two assignments change the caller's object, so after the call a null
                    // Name or Password on that object becomes an empty string.
                    if (user.Name == null) user.Name = "";
                    if (user.Password == null) user.Password = "";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    // Every text field falls back to an empty string, so the row never receives
                    // NULL for these columns; lengths such as 50 set the declared parameter size.
                    myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = user.Name ?? "";
                    myCommand.Parameters.Add("@Groupe", SqlDbType.Int).Value = user.Groupe;
                    myCommand.Parameters.Add("@email", SqlDbType.NVarChar, 50).Value = user.email ?? "";
                    myCommand.Parameters.Add("@info", SqlDbType.NVarChar, 512).Value = user.info ?? "";
                    myCommand.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCommand.Parameters.Add("@flag", SqlDbType.Int).Value = user.flag;
                    myCommand.Parameters.Add("@startingLevel", SqlDbType.Int).Value = user.startingLevel;
                    myCommand.Parameters.Add("@startingLevelDesigns", SqlDbType.Int).Value = user.startingLevelDesigns;
                    myCommand.Parameters.Add("@startingLevelCommands", SqlDbType.Int).Value = user.startingLevelCommands;
                    myCommand.Parameters.Add("@startingLevelVideos", SqlDbType.Int).Value = user.startingLevelVideos;
                    myCommand.Parameters.Add("@startingLevelGroups", SqlDbType.Int).Value = user.startingLevelGroups;
                    myCommand.Parameters.Add("@startingLevelDashboard", SqlDbType.Int).Value = user.startingLevelDashboard;
                    myCommand.Parameters.Add("@startingLevelMessage", SqlDbType.Int).Value = user.startingLevelMessage;
                    myCommand.Parameters.Add("@startingLevelTemplates", SqlDbType.Int).Value = user.startingLevelTemplates;
                    myCommand.Parameters.Add("@startingLevelDatabase", SqlDbType.Int).Value = user.startingLevelDatabase;
                    myCommand.Parameters.Add("@startingLevelMD", SqlDbType.Int).Value = user.startingLevelMD;
                    // A size of -1 declares the parameter as nvarchar(max), so these text values
                    // have no length cap at the parameter level.
                    myCommand.Parameters.Add("@startingLevelTemplates1", SqlDbType.NVarChar, -1).Value = user.startingLevelTemplates1 ?? "";
                    myCommand.Parameters.Add("@startingLevelTemplates1b", SqlDbType.Int).Value = user.startingLevelTemplates1b;
                    myCommand.Parameters.Add("@Admin", SqlDbType.Int).Value = user.Admin;
                    myCommand.Parameters.Add("@dashboardNum", SqlDbType.Int).Value = user.dashboardNum;
                    myCommand.Parameters.Add("@referencedUser", SqlDbType.Int).Value = user.referencedUser;
                    myCommand.Parameters.Add("@bookingConfigurationNum", SqlDbType.Int).Value = user.bookingConfigurationNum;
                    myCommand.Parameters.Add("@headLevelDesigns", SqlDbType.Int).Value = user.headLevelDesigns;
                    myCommand.Parameters.Add("@headLevelVideos", SqlDbType.Int).Value = user.headLevelVideos;
                    myCommand.Parameters.Add("@headLevelTemplates", SqlDbType.Int).Value = user.headLevelTemplates;
                    myCommand.Parameters.Add("@headLevelDatabase", SqlDbType.Int).Value = user.headLevelDatabase;
                    myCommand.Parameters.Add("@headLevel", SqlDbType.Int).Value = user.headLevel;
                    myCommand.Parameters.Add("@param1", SqlDbType.NVarChar, -1).Value = user.param1 ?? "";
                    myCommand.Parameters.Add("@param2", SqlDbType.NVarChar, -1).Value = user.param2 ?? "";
                    // The param3 column is filled from user.Password, not from a param3 field, so
                    // that column is where the password ends up.
                    myCommand.Parameters.Add("@param3", SqlDbType.NVarChar, -1).Value = user.Password ?? "";
                    myCommand.Parameters.Add("@param4", SqlDbType.NVarChar, -1).Value = user.param4 ?? "";
                    myCommand.Parameters.Add("@param5", SqlDbType.NVarChar, -1).Value = user.param5 ?? "";
                    myCommand.Parameters.Add("@param6", SqlDbType.NVarChar, -1).Value = user.param6 ?? "";
                    myCommand.Parameters.Add("@param7", SqlDbType.NVarChar, -1).Value = user.param7 ?? "";
                    myCommand.Parameters.Add("@param8", SqlDbType.NVarChar, -1).Value = user.param8 ?? "";
                    myCommand.Parameters.Add("@userType", SqlDbType.Int).Value = user.userType;
                    myCommand.Parameters.Add("@var1", SqlDbType.Int).Value = user.var1;
                    myCommand.Parameters.Add("@var2", SqlDbType.Int).Value = user.var2;
                    // NameForSearch is derived from the name by getNameForSearch with an empty
                    // second argument, and fullName below repeats the raw name. Both columns
                    // therefore track Name at insert time.
                    myCommand.Parameters.Add("@NameForSearch", SqlDbType.NVarChar, 255).Value = getNameForSearch(user.Name, "");
                    myCommand.Parameters.Add("@fullName", SqlDbType.NVarChar, 255).Value = user.Name ?? "";
                    myCommand.Parameters.Add("@rightString", SqlDbType.NVarChar, -1).Value = user.rightString ?? "";

                    // The connection is attached only after all parameters exist. The same command
                    // object is then reused for the identity query.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // @@Identity is read on the same open connection right after the insert, so it
                    // returns the identity value produced in this session by that insert.
                    myInsertQuery = "Select @@Identity";
                    myCommand.CommandText = myInsertQuery;

                    // Convert.ToInt32 turns the scalar result into the int key kept in Compteur.
                    user.Compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // Swallowing the exception here means a failed insert looks like a normal return
                // to the caller; only the error field and the debug log show it.
                AjouteDebugSQL("TVTUserSQL error=:" + e.Message);
                error = e.Message;
            }
            finally
            {
                // Runs on both success and failure: the connection is closed only if it reached
                // the Open state, then disposed in every case.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns rooms plus their resources. When mode is 0, site is a site number and every room
        /// of that site comes back sorted by name; for any other mode, site is taken as a room key
        /// and at most the matching room is returned.
        /// </summary>
        public List<Room> getRoomSQL(int site, int mode)
        {
            List<Room> ListRooms = new List<Room>();
            SqlConnection myConnection = null;
            try
            {
                // Reading uses the separate read connection string; all update and delete methods
                // here use myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery;
                    // Example: getRoomSQL(3, 0) lists all rooms whose site column is 3, while
                    // getRoomSQL(3, 1) returns the room whose compteur is 3.
                    if (mode == 0)
                        myQuery = "SELECT * FROM Room WHERE ((Room.site)=@site) ORDER BY Room.name;";
                    else
                        myQuery = "SELECT * FROM Room WHERE ((Room.compteur)=@site);";  // c est un id
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@site", SqlDbType.Int).Value = site;
                    // SELECT * is read by ordinal position below, so the Room table's physical
                    // column order must match indexes 0 to 28; reordering or inserting a column
                    // shifts every later field.
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        Room rm = new Room();
                        // Each column is read only when it is not NULL, so a NULL leaves the Room
                        // field at whatever the Room constructor set.
                        if (!(myReader.IsDBNull(0))) rm.id = myReader.GetInt32(0);
                        if (!(myReader.IsDBNull(1))) rm.site = myReader.GetInt32(1);
                        if (!(myReader.IsDBNull(2))) rm.name = myReader.GetString(2);
                        if (!(myReader.IsDBNull(3))) rm.description = myReader.GetString(3);
                        if (!(myReader.IsDBNull(4))) rm.calendarName = myReader.GetString(4);
                        if (!(myReader.IsDBNull(5))) rm.calendarId = myReader.GetString(5);
                        if (!(myReader.IsDBNull(6))) rm.user = myReader.GetString(6);
                        if (!(myReader.IsDBNull(7))) rm.password = myReader.GetString(7);
                        if (!(myReader.IsDBNull(8))) rm.type = myReader.GetInt32(8);
                        if (!(myReader.IsDBNull(9))) rm.capacity = myReader.GetInt32(9);
                        if (!(myReader.IsDBNull(10))) rm.Flags1 = myReader.GetInt32(10);
                        if (!(myReader.IsDBNull(11))) rm.Flags2 = myReader.GetInt32(11);
                        if (!(myReader.IsDBNull(12))) rm.logoID = myReader.GetInt32(12);
                        if (!(myReader.IsDBNull(13))) rm.logo = myReader.GetString(13);
                        if (!(myReader.IsDBNull(14))) rm.mid = myReader.GetInt32(14);
                        if (!(myReader.IsDBNull(15))) rm.order = myReader.GetInt32(15);
                        if (!(myReader.IsDBNull(16))) rm.Param1 = myReader.GetString(16);
                        if (!(myReader.IsDBNull(17))) rm.Param2 = myReader.GetString(17);
                        if (!(myReader.IsDBNull(18))) rm.Param3 = myReader.GetString(18);
                        if (!(myReader.IsDBNull(19))) rm.Param4 = myReader.GetString(19);
                        if (!(myReader.IsDBNull(20))) rm.Param5 = myReader.GetString(20);
                        if (!(myReader.IsDBNull(21))) rm.lastStat = myReader.GetDateTime(21);
                        if (!(myReader.IsDBNull(22))) rm.lastError = myReader.GetDateTime(22);
                        if (!(myReader.IsDBNull(23))) rm.signageName = myReader.GetString(23);
                        if (!(myReader.IsDBNull(24))) rm.Param6 = myReader.GetString(24);
                        // The three integer columns occupied, clign and clign1 become booleans:
                        // NULL or 0 gives false, any other value gives true, so a stored 2 reads
                        // as true. The update methods further down write only 1 or 0.
                        int x = 0;
                        if (!(myReader.IsDBNull(25))) x = myReader.GetInt32(25);
                        if (x == 0)
                            rm.occupied = false;
                        else
                            rm.occupied = true;
                        // x is reset to 0 before each flag so a NULL column cannot inherit the
                        // previous flag's value.
                        if (!(myReader.IsDBNull(26))) rm.lastModifiedEvent = myReader.GetDateTime(26);
                        x = 0;
                        if (!(myReader.IsDBNull(27))) x = myReader.GetInt32(27);
                        if (x == 0)
                            rm.clign = false;
                        else
                            rm.clign = true;
                        x = 0;
                        if (!(myReader.IsDBNull(28))) x = myReader.GetInt32(28);
                        if (x == 0)
                            rm.clign1 = false;
                        else
                            rm.clign1 = true;

                        // A room is added only after all its columns are read, so a read error
                        // leaves the rows before it in the list and drops the failing one.
                        ListRooms.Add(rm);
                    }
                    // The reader is closed before the resource queries because a SqlConnection
                    // cannot run another command while a data reader is open on it unless multiple
                    // active result sets are enabled.
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                    if (ListRooms != null)
                    {
                        if (ListRooms.Count > 0)
                        {
                            // Resources are fetched one room at a time on the same open
                            // connection, passing the room id with the arguments 1 and 0.
                            for (int i = 0; i < ListRooms.Count; i++)
                            {
                                ListRooms[i].ressources = getressourcesSQL(myConnection, ListRooms[i].id, 1, 0);
                            }
                        }
                    }

                }

            }
            catch (Exception e)
            {
                // On any failure the list built so far is still returned, so callers can get fewer
                // rooms, or rooms without ressources, with only the error field showing why.
                error = e.Message;
                AjouteDebugSQL("getRoomCE: error=" + error);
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
            // Never returns null; with no matching rows or an early failure the list is empty.
            return ListRooms;

        }

        /// <summary>
        /// Stores dt as the lastError time of the room whose compteur equals id. An id with no
        /// matching row updates nothing and raises no error.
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

                    // Only the lastError column changes; the rest of the row, including
                    // lastModifiedEvent, stays as it was.
                    string myInsertQuery = "UPDATE Room SET Room.[lastError]=@lastError WHERE ((Room.compteur)=@id);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies room.lastStat into the database for the row keyed by room.id. The Room object's
        /// id is the value of the compteur key column, which every update here filters on.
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

                    // Only lastStat is written; the other fields of the passed Room are ignored.
                    string myInsertQuery = "UPDATE Room SET Room.[lastStat]=@lastStat WHERE ((Room.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@lastStat", SqlDbType.DateTime).Value = user.lastStat;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.id;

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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stamps lastModifiedEvent with the server process's current local time from DateTime.Now,
        /// not with a value from the caller.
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

                    string myInsertQuery = "UPDATE Room SET Room.[lastModifiedEvent]=@maDate WHERE ((Room.compteur)=@id);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes the occupied flag as 1 for true and 0 for false, the encoding getRoomSQL turns
        /// back into a boolean.
        /// </summary>
        public void RoomUpdateOccupiedSQL(int id, Boolean occupied)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myInsertQuery;
                    // Example: occupied true gives x = 1, false leaves x at 0.
                    int x = 0;
                    if (occupied) x = 1;
                    myInsertQuery = "UPDATE Room SET Room.[occupied]=@val WHERE ((Room.compteur)=@id);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@val", SqlDbType.Int).Value = x;
                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Same 1/0 encoding as the occupied flag, applied to the clign column of the room keyed by
        /// id.
        /// </summary>
        public void RoomUpdateClignSQL(int id, Boolean clign)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myInsertQuery;
                    int x = 0;
                    if (clign) x = 1;
                    myInsertQuery = "UPDATE Room SET Room.[clign]=@val WHERE ((Room.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@val", SqlDbType.Int, -1).Value = x;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;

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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Same 1/0 encoding again, this time for the clign1 column.
        /// </summary>
        public void RoomUpdateClign1SQL(int id, Boolean clign)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myInsertQuery;
                    int x = 0;
                    if (clign) x = 1;
                    myInsertQuery = "UPDATE Room SET Room.[clign1]=@val WHERE ((Room.compteur)=@compteur);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@val", SqlDbType.Int).Value = x;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = id;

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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Opens a write connection, delegates the whole update to the overload taking a
        /// connection, and always closes it afterwards.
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
                    // The overload catches its own exceptions, so this outer catch only sees
                    // failures from opening the connection.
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
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Rewrites every editable Room column from the object, sets lastModifiedEvent to now, then
        /// updates the room's resources on the same connection. The caller owns the connection: it
        /// must already be open and is left open.
        /// </summary>
        public void RoomUpdateSQL(SqlConnection myConnection, Room user)
        {
            try
            {
                // lastStat, lastError and the occupied, clign and clign1 flags are not in this SET
                // list, so a full update never changes them; they have their own update methods.
                string myInsertQuery = "UPDATE Room SET Room.[name]=@name,Room.[Description]=@Description"+
                    ",Room.[calendarName]=@calendarName,Room.[signageName]=@signageName,Room.[calendarID]=@calendarID,Room.[user]=@user"+
                    ",Room.[password]=@password,Room.[type]=@type,Room.[capacity]=@capacity,Room.[Flags1]=@Flags1,Room.[Flags2]=@Flags2"+
                    ",Room.[logoID]=@logoID,Room.[logo]=@logo,Room.[mid]=@mid,Room.[order]=@order"+
                    ",Room.[Param1]=@Param1,Room.[Param2]=@Param2,Room.[Param3]=@Param3,Room.[Param4]=@Param4,Room.[Param5]=@Param5,Room.[Param6]=@Param6"+
                    ",Room.[lastModifiedEvent]=@maDate WHERE ((Room.compteur)=@compteur);";
                // The SQL text is logged before execution; it contains only parameter names, not
                // the values.
                AjouteDebugSQL("RoomUpdateCE:" + myInsertQuery);

                SqlCommand myCommand = new SqlCommand(myInsertQuery);
                // Null text fields become empty strings, so an update can clear a column to "" but
                // never to NULL.
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description ?? "";
                myCommand.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName ?? "";
                myCommand.Parameters.Add("@signageName", SqlDbType.NVarChar, 255).Value = user.signageName ?? "";
                myCommand.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId ?? "";
                myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user ?? "";
                myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password ?? "";
                myCommand.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                myCommand.Parameters.Add("@capacity", SqlDbType.Int).Value = user.capacity;
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@logoID", SqlDbType.Int).Value = user.logoID;
                myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo ?? "";
                myCommand.Parameters.Add("@mid", SqlDbType.Int).Value = user.mid;
                myCommand.Parameters.Add("@order", SqlDbType.Int).Value = user.order;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                // Param6 is declared with the older Text type while Param1 to Param5 use
                // nvarchar(max).
                myCommand.Parameters.Add("@Param6", SqlDbType.Text).Value = user.Param6 ?? "";
                // lastModifiedEvent is set on every full update, even if no field actually
                // changed.
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.id;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                // ressourcesUpdateAllSQL runs only after the room row update succeeded; if the
                // update throws, the resources are left untouched.
                ressourcesUpdateAllSQL(myConnection, user);
            }
            catch (Exception e)
            {
                // Errors are only recorded, not rethrown, so the wrapper overload and any other
                // caller get a normal return.
                error = e.Message;
                AjouteDebugSQL("RoomUpdateCE error:" + error);
            }
        }

        /// <summary>
        /// Deletes one room by key and then its rows in roomStats, RoomTVToolsEvents,
        /// RoomTVToolsEventsRecur and RoomEvents, followed by its resources and resource messages
        /// with the kind value 1. Uses the caller's open connection and leaves it open.
        /// </summary>
        public void RoomDeleteSQL(SqlConnection myConnection, int id)
        {
            try
            {
                // Each statement commits on its own: if any step throws, the later deletions are
                // skipped while the earlier ones remain done.
                string myInsertQuery = "DELETE FROM Room WHERE (((Room.compteur)=@id));";

                SqlCommand myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

                // The dependent tables are keyed by the same room id that was just deleted from
                // Room, so the order here does not depend on reading the Room row back.
                myInsertQuery = "DELETE FROM roomStats WHERE (((roomStats.roomID)=@id));";
                myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                myInsertQuery = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.roomId)=@id));";
                myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                myInsertQuery = "DELETE FROM RoomTVToolsEventsRecur WHERE (((RoomTVToolsEventsRecur.roomId)=@id));";
                myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                myInsertQuery = "DELETE FROM RoomEvents WHERE (((RoomEvents.roomId)=@id));";
                myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // The resources and their messages are removed last, both with 1 as the third
                // argument, the same value getRoomSQL passes when it loads resources.
                ressourcesDeleteAllSQL(myConnection, id, 1);
                ressourcesMessDeleteAllSQL(myConnection, id, 1);
            }
            catch (Exception e)
            {
                // As elsewhere, the failure is stored in error and logged rather than thrown to
                // the caller.
                error = e.Message;
                AjouteDebugSQL("RoomDeleteSQL: duration of SQL: " + e.Message);
            }
        }

        /// <summary>
        /// Deletes every room whose site column equals id, then for each such room its resources,
        /// resource messages, stats and event rows. Works on the caller's open connection.
        /// </summary>
        public void RoomDeleteAllSQL(SqlConnection myConnection, int id)
        {
            try
            {
                string myInsertQuery;
                SqlCommand myCommand;
                List<int> ListRoomID = new List<int>();

                // The room keys are collected before the delete, because once the Room rows are
                // gone the related rows can no longer be traced back to this site.
                myInsertQuery = "SELECT * FROM Room WHERE (((Room.site)=@id));";
                myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;

                SqlDataReader myReader = myCommand.ExecuteReader();
                while (myReader.Read())
                {
                    int roomId = 0;
                    // Reads the key from column 0, the same position getRoomSQL maps to Room.id; a
                    // NULL or 0 key is skipped, so those rooms get no cleanup of related rows.
                    if (!(myReader.IsDBNull(0))) roomId = myReader.GetInt32(0);
                    if (roomId!=0)
                    ListRoomID.Add(roomId);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();

                // All rooms of the site go in one statement, before any related data is removed.
                myInsertQuery = "DELETE FROM Room WHERE (((Room.site)=@id));";
                myCommand = new SqlCommand(myInsertQuery);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();

                // Example: site 7 holding rooms 12 and 15 deletes both Room rows, then runs the
                // resource and table deletions once with roomID 12 and once with 15.
                if (ListRoomID.Count>0)
                {
                    for(int i=0; i<ListRoomID.Count; i++)
                    {
                        ressourcesDeleteAllSQL(myConnection, ListRoomID[i], 1);
                        ressourcesMessDeleteAllSQL(myConnection, ListRoomID[i], 1);

                        // The dependent-table deletions here match those in RoomDeleteSQL but run
                        // after the resources, the reverse of that method's order.
                        myInsertQuery = "DELETE FROM roomStats WHERE (((roomStats.roomID)=@roomID));";
                        myCommand = new SqlCommand(myInsertQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = ListRoomID[i];
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();

                        myInsertQuery = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.roomId)=@roomID));";
                        myCommand = new SqlCommand(myInsertQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = ListRoomID[i];
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();

                        myInsertQuery = "DELETE FROM RoomTVToolsEventsRecur WHERE (((RoomTVToolsEventsRecur.roomId)=@roomID));";
                        myCommand = new SqlCommand(myInsertQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = ListRoomID[i];
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();

                        myInsertQuery = "DELETE FROM RoomEvents WHERE (((RoomEvents.roomId)=@roomID));";
                        myCommand = new SqlCommand(myInsertQuery);
                        myCommand.Connection = myConnection;
                        myCommand.Parameters.Add("@roomID", SqlDbType.Int).Value = ListRoomID[i];
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }

            }
            catch (Exception e)
            {
                // A failure partway leaves earlier rooms fully cleaned and later ones with related
                // rows still present; only error and the log record it.
                error = e.Message;
                AjouteDebugSQL("RoomDeleteAllSQL error:" + e.Message);
            }
        }
    }
}
