/*
 * Stores buildings and their rooms in a SQL Server Compact database: it inserts, updates and
 * deletes Room rows, reads Site rows with their rooms, and updates a Site row. Each method opens
 * its own SqlCeConnection, runs its commands, then closes and disposes it in finally, so no
 * connection is held between calls. Failures are never thrown to the caller; the exception message
 * goes into the shared error field, and some methods also log it through TELREVEX.AjouteDebug.
 * Inserted rooms get their new identity written back into Room.id, and the update and delete
 * methods match that value against the compteur column. When TELREVEX.traceDuration is set, each
 * method logs its elapsed milliseconds.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;



using System.Data.SqlServerCe;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //**********************************************************************
        //RoomUpdateAllCE
        public bool RoomUpdateAllCE(Batiment site)
        {
            // Declared outside the try so that finally can still close and dispose it when Open or
            // a command throws.
            SqlCeConnection sqlConnection = null;
            // Start tick with the sign bit masked off, so it is never negative. Subtracting it
            // from the end tick gives elapsed milliseconds: a start of 1000 and an end of 1250
            // give 250 ms.
            int duration = Environment.TickCount & Int32.MaxValue;
            // Becomes true only when at least one room is inserted. A list that holds only stored
            // rooms (every id nonzero) is updated but still returns false. So do a null or empty
            // list and any exception before the first insert.
            bool bResult = false;
            try
            {
                sqlConnection = new SqlCeConnection(myConnectionString);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();

                    // A null or empty room list writes nothing; the connection is just opened and
                    // closed, and the method returns false.
                    if (site.Rooms != null && site.Rooms.Count > 0)
                    {
                        for (int i = 0; i < site.Rooms.Count; i++)
                        {
                            Room user = site.Rooms[i];
                            // An id of 0 marks a room with no row yet. Any other value is taken as
                            // the compteur of an existing row, and that row is updated instead.
                            if (user.id == 0)
                            {
                                //Add user
                                user.site = site.id;

                                string request;

                                // Twenty columns get twenty values. Site and the numeric columns
                                // are inlined as quoted ToString() text. The twelve ? placeholders
                                // are filled from Parameters for the text columns.
                                request = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                // The site value comes from the Batiment argument, matching the
                                // site id just copied into the room, not from whatever the room
                                // held before.
                                request += "'" + site.id.ToString() + "',";
                                request += "?,";
                                request += "?,";
                                request += "?,";
                                request += "?,";
                                request += "?,";
                                request += "?,";
                                request += "'" + user.type.ToString() + "',";
                                request += "'" + user.capacity.ToString() + "',";
                                request += "'" + user.Flags1.ToString() + "',";
                                request += "'" + user.Flags2.ToString() + "',";
                                request += "'" + user.logoID.ToString() + "',";
                                request += "?,";
                                request += "'" + user.mid.ToString() + "',";
                                request += "'" + user.order.ToString() + "',";
                                request += "?,";
                                request += "?,";
                                request += "?,";
                                request += "?,";
                                request += "?);";

                                // With ? placeholders the values bind by position, so the Add
                                // calls must stay in the order the ? appear: name, Description,
                                // calendarName, calendarID, user, password, logo, then Param1 to
                                // Param5. Inserting or moving a column means moving its Add call
                                // too.
                                SqlCeCommand cmd = new SqlCeCommand(request);
                                // The third argument declares the parameter size: 255 for short
                                // text columns and 4000 for Description and the Param columns.
                                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                                cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                                cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                                cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                                cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                                cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                cmd.Connection = sqlConnection;
                                cmd.ExecuteNonQuery();


                                // Runs on the same open connection right after the INSERT, so
                                // @@Identity returns the identity created by that insert. Storing
                                // it in user.id makes a later call update this room instead of
                                // inserting it again.
                                request = "Select @@Identity";
                                cmd.CommandText = request;
                                user.id = Convert.ToInt32(cmd.ExecuteScalar());

                                cmd.Dispose();
                                // Set only after the identity has been read back. An exception in
                                // ExecuteNonQuery or ExecuteScalar jumps to the catch before this
                                // line.
                                bResult = true;
                            }
                            else
                            {
                                //Update user
                                string request;
                                // Writes the same columns as the insert except site, which an
                                // update never changes.
                                request = "UPDATE Room SET Room.[name]=?";
                                request += ",Room.[Description]=?";
                                request += ",Room.[calendarName]=?";
                                request += ",Room.[calendarID]=?";
                                request += ",Room.[user]=?";
                                request += ",Room.[password]=?";
                                // Numeric values are concatenated as quoted literals, while the
                                // text columns around them use ? placeholders bound below in the
                                // same order.
                                request += ",Room.[type]='" + user.type.ToString() + "'";
                                request += ",Room.[capacity]='" + user.capacity.ToString() + "'";
                                request += ",Room.[Flags1]='" + user.Flags1.ToString() + "'";
                                request += ",Room.[Flags2]='" + user.Flags2.ToString() + "'";
                                request += ",Room.[logoID]='" + user.logoID.ToString() + "'";
                                request += ",Room.[logo]=?";
                                request += ",Room.[mid]='" + user.mid.ToString() + "'";
                                request += ",Room.[order]='" + user.order.ToString() + "'";
                                request += ",Room.[Param1]=?";
                                request += ",Room.[Param2]=?";
                                request += ",Room.[Param3]=?";
                                request += ",Room.[Param4]=?";
                                request += ",Room.[Param5]=?";
                                // Matches the row whose compteur equals user.id. If no row has
                                // that value, the statement changes nothing and raises no error.
                                request += " WHERE ((Room.compteur)=" + user.id.ToString() + ");";
                                // The logged text shows the numeric values and the id, but the ?
                                // placeholders keep the text values out of the log.
                                TELREVEX.AjouteDebug("RoomUpdateAllCE:" + request);
                                SqlCeCommand cmd = new SqlCeCommand(request);
                                cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                                cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                                cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                                cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                                cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                                cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                                cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                cmd.Connection = sqlConnection;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // An exception ends the whole loop. Rooms processed before it stay written, since
                // each statement runs on its own with no transaction, and the rooms after it are
                // skipped. bResult keeps whatever value it had reached.
                error = e1.Message;
                TELREVEX.AjouteDebug("RoomUpdateAllCE error:" + error);
            }
            finally
            {
                // Runs on success and on failure. The connection is closed only if it reached the
                // Open state, and it is always disposed.
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            // Measured after finally, so the logged time includes opening and closing the
            // connection and is reported even when the method failed.
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("RoomUpdateAllCE: duration of SQL: " + duration.ToString() + "ms");
            }
            return bResult;
        }








        //**********************************************************************
        //RoomDeleteCE
        public void RoomDeleteCE(int id)
        {
            // Deletes the single Room row whose compteur equals id; an id that matches no row is
            // not an error. A failure only sets the error field, with no debug log.
            SqlCeConnection sqlConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                sqlConnection = new SqlCeConnection(myConnectionString);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();


                    // The integer id is inlined into the statement text; there are no parameters
                    // here.
                    string request = "DELETE FROM Room WHERE (((Room.compteur)=" + id.ToString() + "));";
                    SqlCeCommand cmd = new SqlCeCommand(request);
                    cmd.Connection = sqlConnection;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("RoomDeleteCE: duration of SQL: " + duration.ToString() + "ms");
            }
        }



        //**********************************************************************
        //RoomDeleteAllCE
        public void RoomDeleteAllCE(Batiment site)
        {
            // Deletes every Room row whose site column equals site.id; the Site row itself is
            // kept. The room objects in site.Rooms are not touched, so their ids still hold the
            // compteur values of the rows just removed.
            SqlCeConnection sqlConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                sqlConnection = new SqlCeConnection(myConnectionString);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();


                    // A null site throws inside the try when site.id is read, which only sets the
                    // error field.
                    string request = "DELETE FROM Room WHERE (((Room.site)=" + site.id.ToString() + "));";
                    SqlCeCommand cmd = new SqlCeCommand(request);
                    cmd.Connection = sqlConnection;

                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("RoomDeleteAllCE: duration of SQL: " + duration.ToString() + "ms");
            }
        }




        //**********************************************************************
        //RoomAddCE
        public void RoomAddCE(Room user)
        {
            // Inserts one room and writes its new identity into user.id. Unlike the batch methods,
            // it writes user.site exactly as the caller set it and never copies a site id in. On
            // failure, user.id keeps its previous value.
            SqlCeConnection sqlConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                sqlConnection = new SqlCeConnection(myConnectionString);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();

                    string request;

                    request = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The site value comes from the room itself, so a room whose site is still the
                    // default is stored with that value.
                    request += "'" + user.site.ToString() + "',";
                    request += "?,";
                    request += "?,";
                    request += "?,";
                    request += "?,";
                    request += "?,";
                    request += "?,";
                    request += "'" + user.type.ToString() + "',";
                    request += "'" + user.capacity.ToString() + "',";
                    request += "'" + user.Flags1.ToString() + "',";
                    request += "'" + user.Flags2.ToString() + "',";
                    request += "'" + user.logoID.ToString() + "',";
                    request += "?,";
                    request += "'" + user.mid.ToString() + "',";
                    request += "'" + user.order.ToString() + "',";
                    request += "?,";
                    request += "?,";
                    request += "?,";
                    request += "?,";
                    request += "?);";

                    // Parameter order must match the twelve ? placeholders above, as in the other
                    // insert statements.
                    SqlCeCommand cmd = new SqlCeCommand(request);
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                    cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                    cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    cmd.Connection = sqlConnection;
                    cmd.ExecuteNonQuery();


                    // Same connection, straight after the insert, so @@Identity is the identity of
                    // the row just added.
                    request = "Select @@Identity";
                    cmd.CommandText = request;
                    user.id = Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (Exception e1)
            {
                // The error is also logged, so a caller can see a failed insert either through the
                // error field or by user.id staying unchanged.
                error = e1.Message;
                TELREVEX.AjouteDebug("RoomAddCE: error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("RoomAddCE: duration of SQL: " + duration.ToString() + "ms");
            }
        }



        //**********************************************************************
        //RoomAddAllCE
        public void RoomAddAllCE(Batiment site)
        {
            // Inserts every room of the building whatever its current id; a room that already had
            // an id still gets a new row, and its id is replaced by the new identity. Each room is
            // tagged with site.id first.
            SqlCeConnection sqlConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                sqlConnection = new SqlCeConnection(myConnectionString);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();

                    string request;
                    SqlCeCommand cmd;
                    // Rooms is not checked for null. A null list throws inside the try and only
                    // sets the error field, after the connection has been opened.
                    for (int i=0;i<site.Rooms.Count;i++)
                    {
                        Room user = site.Rooms[i];
                        // Copies the building id into the room so the object and the inserted row
                        // agree on their site.
                        user.site = site.id;
                        request = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        request += "'" + user.site.ToString() + "',";
                        request += "?,";
                        request += "?,";
                        request += "?,";
                        request += "?,";
                        request += "?,";
                        request += "?,";
                        request += "'" + user.type.ToString() + "',";
                        request += "'" + user.capacity.ToString() + "',";
                        request += "'" + user.Flags1.ToString() + "',";
                        request += "'" + user.Flags2.ToString() + "',";
                        request += "'" + user.logoID.ToString() + "',";
                        request += "?,";
                        request += "'" + user.mid.ToString() + "',";
                        request += "'" + user.order.ToString() + "',";
                        request += "?,";
                        request += "?,";
                        request += "?,";
                        request += "?,";
                        request += "?);";

                        // A new command is created for each room and disposed at the end of each
                        // pass, so no parameters carry over between rooms.
                        cmd = new SqlCeCommand(request);
                        cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                        cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                        cmd.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                        cmd.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                        cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                        cmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                        cmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                        cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                        cmd.Connection = sqlConnection;
                        cmd.ExecuteNonQuery();

                        // Read on the same connection right after this room's INSERT, so each room
                        // receives its own identity value.
                        request = "Select @@Identity";
                        cmd.CommandText = request;
                        user.id = Convert.ToInt32(cmd.ExecuteScalar());

                        cmd.Dispose();
                    }
                }
            }
            catch (Exception e1)
            {
                // No debug log here. Rooms inserted before the exception keep their rows and new
                // ids, and the remaining rooms keep their old ids.
                error = e1.Message;
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("RoomAddAllCE: duration of SQL: " + duration.ToString() + "ms");
            }
        }


        //**********************************************************************
        //getBatimentCE



        public List<Batiment> getBatimentCE(int bookingElt)
        {
            // Created before the try, so the caller always gets a list back: empty when nothing
            // matched or the query failed, or partial when reading failed midway.
            List<Batiment> t = new List<Batiment>();
            SqlCeConnection sqlConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            // Set only after every row has been read; it decides whether rooms are loaded for the
            // buildings.
            bool readAll = false;
            try
            {
                // Reads go through the separate read connection string; every write method in this
                // class uses myConnectionString.
                sqlConnection = new SqlCeConnection(myConnectionStringRead);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();

                    string request;
                    // Selects the buildings whose bookingElt equals the argument, sorted by name.
                    // The integer is inlined into the text.
                    request = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingElt.ToString() + ") ORDER BY Site.name;";
                    SqlCeCommand cmd = new SqlCeCommand(request);
                    cmd.Connection = sqlConnection;

                    // Columns are read by position from SELECT *, so this relies on the Site
                    // table's column order.
                    SqlCeDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        Batiment user = new Batiment();
                        // Expected order: 0 id, 1 bookingElt, 2 name, 3 description, 4 and 5
                        // flags, then 6 to 10 as Param1 to Param5. A NULL column leaves the field
                        // at its Batiment default.
                        if (!reader.IsDBNull(0)) user.id = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.bookingElt = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.description = reader.GetString(3);
                        if (!reader.IsDBNull(4)) user.Flags1 = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.Flags2 = reader.GetInt32(5);
                        if (!reader.IsDBNull(6)) user.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param2 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.Param4 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.Param5 = reader.GetString(10);
                        t.Add(user);
                    }
                    // Reached only on the success path. After an exception, the reader is left to
                    // the connection's Close and Dispose in finally.
                    reader.Close();
                    reader.Dispose();
                    readAll = true;
                }
            }
            catch (Exception e1)
            {
                error = e1.Message;
                TELREVEX.AjouteDebug("getBatimentCE: error=" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("getBatimentCE: duration of SQL: " + duration.ToString() + "ms");
            }

            // Rooms are loaded only after this connection has been closed. After a failure, the
            // buildings read so far are returned without their rooms being loaded.
            if (readAll)
            {
                //Get Rooms for each building
                if (t != null && t.Count > 0)
                {
                    for (int i = 0; i < t.Count; i++)
                    {
                        // Calls getRoomCE once per building with its id, so n buildings mean n
                        // further room queries.
                        t[i].Rooms = getRoomCE(t[i].id);
                    }
                }
            }
            // Only a list whose reading finished has its rooms loaded.
            return t;
        }



        //**********************************************************************
        //BatimentUpdateCE
        public void BatimentUpdateCE(Batiment user)
        {
            // Updates the Site row whose compteur equals user.id: name, description, the two flags
            // and the five Params. bookingElt and the building's rooms are not written; rooms need
            // RoomUpdateAllCE or the other Room methods.
            SqlCeConnection sqlConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                sqlConnection = new SqlCeConnection(myConnectionString);
                if (sqlConnection != null)
                {
                    sqlConnection.Open();
                    string request;
                    // The ? placeholders are name, Description, then Param1 to Param5, while the
                    // flags are inlined as quoted numbers.
                    request = "UPDATE Site SET Site.[name]=?";
                    request += ",Site.[Description]=?";
                    request += ",Site.[Flags1]='" + user.Flags1.ToString() + "'";
                    request += ",Site.[Flags2]='" + user.Flags2.ToString() + "'";
                    request += ",Site.[Param1]=?";
                    request += ",Site.[Param2]=?";
                    request += ",Site.[Param3]=?";
                    request += ",Site.[Param4]=?";
                    request += ",Site.[Param5]=?";
                    request += " WHERE ((Site.compteur)=" + user.id.ToString() + ");";
                    // Logs the statement before it runs. The placeholders keep the text values out
                    // of the log, but the flags and id appear.
                    TELREVEX.AjouteDebug("BatimentUpdateCE:" + request);
                    SqlCeCommand cmd = new SqlCeCommand(request);
                    // Must follow the ? order in the statement above: name, Description, Param1 to
                    // Param5.
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    cmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    cmd.Connection = sqlConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e1)
            {
                // A failed update changes nothing in the database and leaves the Batiment object
                // unchanged.
                error = e1.Message;
                TELREVEX.AjouteDebug("BatimentUpdateCE error:" + error);
            }
            finally
            {
                if (sqlConnection != null)
                {
                    if (sqlConnection.State == System.Data.ConnectionState.Open)
                        sqlConnection.Close();
                    sqlConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int durationEnd = Environment.TickCount & Int32.MaxValue;
                duration = durationEnd - duration;
                TELREVEX.AjouteDebug("BatimentUpdateCE: duration of SQL: " + duration.ToString() + "ms");
            }
        }







    }
}
