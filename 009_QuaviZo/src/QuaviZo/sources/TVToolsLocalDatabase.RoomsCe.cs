/*
 * Stores rooms and buildings (Batiment) in a local SQL Server Compact database: rooms are
 * inserted, updated or deleted in the Room table, and buildings are read from and updated in the
 * Site table. Each method opens its own SqlCeConnection, runs its commands, and closes and
 * disposes that connection in a finally block, so no connection is shared between calls. Failures
 * are not rethrown: the exception message goes into the shared error field, and some methods also
 * log it through TELREVEX.AjouteDebug. Inserts write the new identity back into the Room object,
 * which is how RoomUpdateAllCE later tells stored rooms (nonzero id) from new ones. getBatimentCE
 * reads the buildings first and then fills each one's Rooms through getRoomCE.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using QuaviZo.Helpers;
using static QuaviZo.sources.RecurrenceInfo;
using static QuaviZo.sources.TVToolsLocalDatabase;
using static QuaviZo.sources.TVToolsScheduler;

namespace QuaviZo.sources
{

    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves every room of the building. A room whose id is 0 is inserted, its site is set to
        /// the building's id and its new id is read back. Any other room is updated in place by id.
        /// All rooms go through one connection with no transaction, so if a command throws, the
        /// rooms before it stay written and the rest are skipped. Returns true only when at least
        /// one insert completed. A call that only updates, finds no rooms, or fails before its
        /// first insert returns false.
        /// </summary>
        public bool RoomUpdateAllCE(Batiment site)
        {
            // check if Room created
            // if not => built it

            SqlCeConnection connection = null;

            // TickCount turns negative after about 24.9 days of uptime, and masking with
            // 0x7fffffff clears the sign bit so the start value is never negative. Example: a
            // start of 1000 and an end of 1250 log 250 ms.
            int tickStart = System.Environment.TickCount & 0x7fffffff;

            // Only the insert branch sets this to true; updates leave it as it is.
            bool status = false;

            try
            {

                // Uses the write connection string; getBatimentCE opens with
                // myConnectionStringRead instead.
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // A null or empty Rooms list skips all work: the connection is still opened
                    // and closed, and the method returns false.
                    if (site.Rooms != null && site.Rooms.Count > 0)
                    {
                        for (int i = 0; i < site.Rooms.Count; i++)
                        {
                            Room user = site.Rooms[i];

                            string sqlQuery;
                            SqlCeCommand command;

                            // An id of 0 marks a room that has no row yet. Inserted rooms get
                            // their id written back below, so calling again with the same objects
                            // updates them instead of adding duplicates.
                            if (user.id == 0)
                            {
                                // The in-memory room takes the building's id so that it matches
                                // the site value written into the new row.
                                user.site = site.id;
                                // INSERT
                                sqlQuery = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                // Numeric fields are put into the SQL text as quoted literals from
                                // ToString. Text fields use ? markers that are filled from the
                                // parameter list below.
                                sqlQuery += "'" + site.id.ToString() + "',";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "'" + user.type.ToString() + "',";
                                sqlQuery += "'" + user.capacity.ToString() + "',";
                                sqlQuery += "'" + user.Flags1.ToString() + "',";
                                sqlQuery += "'" + user.Flags2.ToString() + "',";
                                sqlQuery += "'" + user.logoID.ToString() + "',";
                                sqlQuery += "?,";
                                sqlQuery += "'" + user.mid.ToString() + "',";
                                sqlQuery += "'" + user.order.ToString() + "',";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?,";
                                sqlQuery += "?);";
                                // The ? markers are filled in the order the parameters are added,
                                // so these twelve Add calls must follow the marker order: name,
                                // Description, calendarName, calendarID, user, password, logo,
                                // then Param1 to Param5. Inserting a column means adding its
                                // marker and its Add call at matching positions.
                                command = new SqlCeCommand(sqlQuery);
                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                                command.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                                command.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                                command.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                                command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                                command.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                command.Connection = connection;
                                command.ExecuteNonQuery();
                                // @@Identity returns the last identity value generated on this
                                // connection, so it has to run on the same open connection right
                                // after the INSERT. The command object is reused with only its
                                // text changed, and the new text has no markers to bind.
                                sqlQuery = "Select @@Identity";
                                command.CommandText = sqlQuery;
                                // The scalar becomes the room's id, which later UPDATE and DELETE
                                // statements match against the compteur column.
                                user.id = Convert.ToInt32(command.ExecuteScalar());
                                command.Dispose();

                                // One successful insert makes the whole call report true, even if
                                // every other room was only updated.
                                status = true;
                            }
                            else
                            {
                                // UPDATE
                                sqlQuery = "UPDATE Room SET Room.[name]=?";
                                sqlQuery += ",Room.[Description]=?";
                                sqlQuery += ",Room.[calendarName]=?";
                                sqlQuery += ",Room.[calendarID]=?";
                                sqlQuery += ",Room.[user]=?";
                                sqlQuery += ",Room.[password]=?";
                                // type, capacity, Flags1, Flags2, logoID, mid and order are
                                // written into the statement text, as in the insert branch, rather
                                // than bound.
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
                                // Selects the row whose compteur equals the room's id. If no row
                                // matches, the UPDATE changes nothing and reports no error, so a
                                // room whose row was deleted is silently not saved.
                                sqlQuery += " WHERE ((Room.compteur)=" + user.id.ToString() + ");";

                                // The full statement is logged before it runs. The ? markers
                                // appear as they are, so the names, descriptions and other bound
                                // values do not reach the log.
                                TELREVEX.AjouteDebug("RoomUpdateAllCE:" + sqlQuery);

                                // Same twelve parameters in the same order as the insert, matching
                                // the markers in the SET list above.
                                command = new SqlCeCommand(sqlQuery);
                                command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                                command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                                command.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                                command.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                                command.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                                command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                                command.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                                command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                                command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                                command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                                command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                                command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                                command.Connection = connection;
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The message is kept in the shared error field. Callers otherwise see only the
                // return value, because the exception is not rethrown.
                error = ex.Message;
                TELREVEX.AjouteDebug("RoomUpdateAllCE error:" + error);
            }
            finally
            {
                // Runs on success and on failure: an open connection is closed and then disposed.
                // If the constructor threw, connection is still null and there is nothing to
                // release.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            // Debug
            if (TELREVEX.traceDuration)
            {
                // Taken after the finally block, so the elapsed time includes opening the
                // connection, every command and closing.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("RoomUpdateAllCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }

            return status;
        }


        /// <summary>
        /// Removes the single Room row whose compteur equals id. A missing row deletes nothing and
        /// raises no error. Failures only set error and are not logged.
        /// </summary>
        public void RoomDeleteCE(int id)
        {
            SqlCeConnection connection = null;

            int tickStart = System.Environment.TickCount & 0x7fffffff;

            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string SQLQuery = "DELETE FROM Room WHERE (((Room.compteur)=" + id.ToString() + "));";
                    // The id is written directly into the statement text, so the command has no
                    // parameters to bind.
                    var command = new SqlCeCommand(SQLQuery) { Connection = connection };
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }

            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            // Debug
            if (TELREVEX.traceDuration)
            {
                // Logged only when TELREVEX.traceDuration is on. It times the open, the delete and
                // the close together.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("RoomDeleteCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }

        }

        /// <summary>
        /// Deletes every Room row whose site column equals the building's id, in one statement. The
        /// Room objects in site.Rooms keep their ids, so a later RoomUpdateAllCE on them issues
        /// updates that match no row. RoomAddAllCE inserts them again with new ids.
        /// </summary>
        public void RoomDeleteAllCE(Batiment site)
        {
            SqlCeConnection connection = null;

            int tickStart = System.Environment.TickCount & 0x7fffffff;

            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // All rows for the site go in one statement, so either the whole delete
                    // succeeds or the message lands in error.
                    string SQLQuery = "DELETE FROM Room WHERE (((Room.site)=" + site.id.ToString() + "));";
                    var command = new SqlCeCommand(SQLQuery) { Connection = connection };
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }

            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            // Debug
            if (TELREVEX.traceDuration)
            {
                // Same duration trace as the other methods; it is skipped entirely when
                // traceDuration is false.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("RoomDeleteAllCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }

        }

        /// <summary>
        /// Inserts one room using its site value as given, so the caller must set site first.
        /// Unlike RoomUpdateAllCE, it does not copy a building id in. On success the new identity
        /// is stored in user.id. On failure the id is left unchanged and the message goes to error
        /// and to the debug log.
        /// </summary>
        public void RoomAddCE(Room user)
        {
            SqlCeConnection connection = null;

            int tickStart = System.Environment.TickCount & 0x7fffffff;

            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    string sqlQuery;
                    sqlQuery = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // user.site is used as it stands; a room whose site was never set is stored
                    // with that default value.
                    sqlQuery += "'" + user.site.ToString() + "',";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "'" + user.type.ToString() + "',";
                    sqlQuery += "'" + user.capacity.ToString() + "',";
                    sqlQuery += "'" + user.Flags1.ToString() + "',";
                    sqlQuery += "'" + user.Flags2.ToString() + "',";
                    sqlQuery += "'" + user.logoID.ToString() + "',";
                    sqlQuery += "?,";
                    sqlQuery += "'" + user.mid.ToString() + "',";
                    sqlQuery += "'" + user.order.ToString() + "',";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?,";
                    sqlQuery += "?);";
                    // Parameters are added in the order of the ? markers above, so changing one
                    // list means changing the other to match.
                    var command = new SqlCeCommand(sqlQuery);
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    command.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                    command.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                    command.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    command.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    sqlQuery = "Select @@Identity";
                    command.CommandText = sqlQuery;
                    // Runs on the same connection right after the insert so that @@Identity refers
                    // to this row.
                    user.id = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();
                }
            }

            catch (Exception ex)
            {
                this.error = ex.Message;
                TELREVEX.AjouteDebug("RoomAddCE: error:" + this.error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            // Debug
            if (TELREVEX.traceDuration)
            {
                // Covers the insert and the identity read as well as the connection open and
                // close.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("RoomAddCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }

        }

        /// <summary>
        /// Inserts every room of the building whatever its current id. Each room's site is set to
        /// the building's id, and the new identity is stored back into it. Rooms that already have
        /// rows get a second row with a new id. A failure partway leaves the earlier inserts in
        /// place and stores only the message in error, with no debug log.
        /// </summary>
        public void RoomAddAllCE(Batiment site)
        {
            SqlCeConnection connection = null;

            int tickStart = System.Environment.TickCount & 0x7fffffff;

            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();

                    // An empty list inserts nothing. A null list throws inside the try, and the
                    // message goes to error.
                    for (int i = 0; i < site.Rooms.Count; i++)
                    {
                        Room user = site.Rooms[i];

                        string sqlQuery;
                        // Each room is tied to this building before its row is built, so the site
                        // literal below always equals site.id.
                        user.site = site.id;

                            sqlQuery = "INSERT INTO Room([site],[name],[Description],[calendarName],[calendarID],[user],[password],[type],[capacity],[Flags1],[Flags2],[logoID],[logo],[mid],[order],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        sqlQuery += "'"+user.site.ToString() + "',";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "'" + user.type.ToString() + "',";
                        sqlQuery += "'" + user.capacity.ToString() + "',";
                        sqlQuery += "'"+ user.Flags1.ToString() + "',";
                        sqlQuery += "'" + user.Flags2.ToString() + "',";
                        sqlQuery += "'" + user.logoID.ToString() + "',";
                        sqlQuery += "?,";
                        sqlQuery += "'" + user.mid.ToString() + "',";
                        sqlQuery += "'" + user.order.ToString() + "',";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?,";
                        sqlQuery += "?);";
                        // Same twelve positional parameters as the other inserts. Their order must
                        // follow the ? markers: name to password, logo, then Param1 to Param5.
                        var command = new SqlCeCommand(sqlQuery);
                            command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                            command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                            command.Parameters.Add("@calendarName", SqlDbType.NVarChar, 255).Value = user.calendarName;
                            command.Parameters.Add("@calendarID", SqlDbType.NVarChar, 255).Value = user.calendarId;
                            command.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                            command.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                            command.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                        command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                        command.Connection = connection;
                            command.ExecuteNonQuery();
                            sqlQuery = "Select @@Identity";
                            command.CommandText = sqlQuery;
                            // Each room's id is replaced by the identity of its new row, so later
                            // update and delete calls address the new rows.
                            user.id = Convert.ToInt32(command.ExecuteScalar());

                            command.Dispose();

                    }

                }
            }

            catch (Exception ex)
            {
                this.error = ex.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            // Debug
            if (TELREVEX.traceDuration)
            {
                // Timed across the whole loop, so the value grows with the number of rooms
                // inserted.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("RoomAddAllCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }

        }

        /// <summary>
        /// Returns the buildings whose bookingElt equals the argument, sorted by name, each with
        /// its Rooms filled through getRoomCE. If reading fails, it returns whatever rows were read
        /// before the error, possibly none, getRoomCE is not called for any of them, and the
        /// message is stored in error.
        /// </summary>
        public List<Batiment> getBatimentCE(int bookingElt)
        {

            List<Batiment> list = new List<Batiment>();


            SqlCeConnection connection = null;

            int tickStart = System.Environment.TickCount & 0x7fffffff;

            // Set only after every row has been read, so the room loading below runs only for a
            // completely read result.
            bool status = false;

            try
            {
                connection = new SqlCeConnection(myConnectionStringRead);
                if (connection != null)
                {
                    connection.Open();

                    // SELECT * ties the reader to the table's column order: 0 id, 1 bookingElt, 2
                    // name, 3 description, 4 Flags1, 5 Flags2, 6 to 10 Param1 to Param5. Adding or
                    // reordering Site columns shifts these indexes.
                    string sqlQuery = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingElt.ToString() + ") ORDER BY Site.name;";

                    var command = new SqlCeCommand(sqlQuery) { Connection = connection };

                    SqlCeDataReader dataReader = command.ExecuteReader();
                    while (dataReader.Read())
                    {
                        Batiment site = new Batiment();
                        // Each column is tested for NULL first. A NULL leaves the field at
                        // whatever a new Batiment holds, instead of making the typed getter throw.
                        if (!dataReader.IsDBNull(0))
                        {
                            site.id = dataReader.GetInt32(0);
                        }
                        if (!dataReader.IsDBNull(1))
                        {
                            site.bookingElt = dataReader.GetInt32(1);
                        }
                        if (!dataReader.IsDBNull(2))
                        {
                            site.name = dataReader.GetString(2);
                        }
                        if (!dataReader.IsDBNull(3))
                        {
                            site.description = dataReader.GetString(3);
                        }

                        if (!dataReader.IsDBNull(4))
                        {
                            site.Flags1 = dataReader.GetInt32(4);
                        }
                        if (!dataReader.IsDBNull(5))
                        {
                            site.Flags2 = dataReader.GetInt32(5);
                        }

                        if (!dataReader.IsDBNull(6))
                        {
                            site.Param1 = dataReader.GetString(6);
                        }
                        if (!dataReader.IsDBNull(7))
                        {
                            site.Param2 = dataReader.GetString(7);
                        }
                        if (!dataReader.IsDBNull(8))
                        {
                            site.Param3 = dataReader.GetString(8);
                        }
                        if (!dataReader.IsDBNull(9))
                        {
                            site.Param4 = dataReader.GetString(9);
                        }
                        if (!dataReader.IsDBNull(10))
                        {
                            site.Param5 = dataReader.GetString(10);
                        }


                        // Buildings are appended in reader order, which follows the ORDER BY on
                        // name.
                        list.Add(site);
                    }
                    // The reader is closed here, before the connection in finally, and status is
                    // set only after reading finishes.
                    dataReader.Close();
                    dataReader.Dispose();
                    status = true;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("getBatimentCE: error=" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }


            // Debug
            if (TELREVEX.traceDuration)
            {
                // This timing covers only the Site query. The getRoomCE calls below run after it
                // is logged.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("getBatimentCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }

            // get Rooms

            if (status && list != null && list.Count > 0)
            {
                // Rooms are fetched after this method's connection is closed, with one getRoomCE
                // call for each building.
                for (int i = 0; i < list.Count; i++)
                {
                    // Replaces whatever Rooms the Batiment held with the list read for its id.
                    list[i].Rooms = getRoomCE(list[i].id);
                }
            }


            return list;
        }


        /// <summary>
        /// Writes the building's name, description, Flags1, Flags2 and Param1 to Param5 back to the
        /// Site row whose compteur equals its id. bookingElt is not written. A missing row changes
        /// nothing and reports no error. Failures go to error and to the debug log.
        /// </summary>
        public void BatimentUpdateCE(Batiment user)
        {
            SqlCeConnection connection = null;

            int tickStart = System.Environment.TickCount & 0x7fffffff;

            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    string sqlQuery = "UPDATE Site SET Site.[name]=?";
                    sqlQuery += ",Site.[Description]=?";
                    sqlQuery += ",Site.[Flags1]='" + user.Flags1.ToString() + "'";
                    sqlQuery += ",Site.[Flags2]='" + user.Flags2.ToString() + "'";
                    sqlQuery += ",Site.[Param1]=?";
                    sqlQuery += ",Site.[Param2]=?";
                    sqlQuery += ",Site.[Param3]=?";
                    sqlQuery += ",Site.[Param4]=?";
                    sqlQuery += ",Site.[Param5]=?";
                    sqlQuery += " WHERE ((Site.compteur)=" + user.id.ToString() + ");";

                    // Logs the statement with its markers unfilled, so the bound name, description
                    // and Param values do not appear.
                    TELREVEX.AjouteDebug("BatimentUpdateCE:" + sqlQuery);

                    // Seven markers and seven parameters, in this order: name, Description, Param1
                    // to Param5. Flags1 and Flags2 are already in the text as literals.
                    var command = new SqlCeCommand(sqlQuery);
                    command.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    command.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }

            catch (Exception ex)
            {
                this.error = ex.Message;
                TELREVEX.AjouteDebug("BatimentUpdateCE error:" + error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)
                    {
                        connection.Close();
                    }
                    connection.Dispose();
                }
            }

            // Debug
            if (TELREVEX.traceDuration)
            {
                // Same masked tick difference as elsewhere: for example, 5000 at the start and
                // 5040 at the end log 40 ms.
                int tickCount = System.Environment.TickCount & 0x7fffffff;
                int tickDiff = tickCount - tickStart;
                TELREVEX.AjouteDebug("BatimentUpdateCE: duration of SQL: " + tickDiff.ToString() + "ms");
            }
        }



    }

}
