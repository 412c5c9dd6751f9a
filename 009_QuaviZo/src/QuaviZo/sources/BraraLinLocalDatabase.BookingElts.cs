/*
 * Stores Site rows, one per Batiment, and bookingElt rows in a SQL Server Compact database. Each
 * public method opens its own connection from myConnectionString, or myConnectionStringRead for
 * the read, runs its commands, and closes the connection in finally. Integer columns go straight
 * into the SQL text, and string columns are bound to "?" markers in the order of the
 * Parameters.Add calls. After each insert, Select @@Identity runs on the same connection and its
 * result becomes the object's id. Exceptions are caught rather than thrown: the message goes into
 * the shared error field, and some methods also log it. When TELREVEX.traceDuration is set, each
 * method logs its elapsed milliseconds.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class BraraLinLocalDatabase
    {
        /// <summary>
        /// Saves each Batiment of b into Site on one connection. An id of 0 means a new row to
        /// insert; any other id names the Site.compteur row to update. Returns true only if at
        /// least one insert ran, so a list that only updates, a null or empty list, or a failure
        /// before any insert returns false. Example: ids {0, 7} insert the first, write its new key
        /// into id, update row 7 and return true. Rows are written one by one with no transaction,
        /// so a failure midway leaves the earlier rows stored.
        /// </summary>
        public bool BatimentUpdateAllCE(TELREVEXBookingElt b)
        {

            SqlCeConnection myConnection = null;
            // The mask clears the sign bit, so this tick count is never negative. The end value,
            // masked the same way, minus this start gives milliseconds; for example 5000 then 5230
            // gives 230.
            int start = Environment.TickCount & Int32.MaxValue;

            bool rc = false;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    // A failure to open lands in the catch with rc still false and nothing
                    // written.
                    myConnection.Open();

                    // A null or empty list skips all work and the method returns false after a
                    // normal open and close.
                    if (b.Batiments != null && b.Batiments.Count > 0)
                    {
                        for (int z = 0; z < b.Batiments.Count; z++)
                        {
                            Batiment r = b.Batiments[z];

                            if (r.id == 0)
                            {
                                // The parent key is copied onto the object only on insert. The
                                // update branch never writes Site.bookingElt, so an existing row
                                // keeps whatever parent it was stored with.
                                r.bookingElt = b.idBElt;
                                // requête insert
                                string myInsertQuery = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                // The parent key and both flags are placed in the text as quoted
                                // literals. Only seven values are bound: name, Description, then
                                // Param1 to Param5, in the same order as the Parameters.Add calls
                                // below.
                                myInsertQuery += "'" + b.idBElt.ToString() + "',";

                                myInsertQuery += "?,";
                                myInsertQuery += "?,";

                                myInsertQuery += "'" + r.Flags1.ToString() + "',";
                                myInsertQuery += "'" + r.Flags2.ToString() + "',";

                                myInsertQuery += "?,";
                                myInsertQuery += "?,";
                                myInsertQuery += "?,";
                                myInsertQuery += "?,";
                                myInsertQuery += "?)";
                                myInsertQuery += ";";


                                SqlCeCommand myCommand1 = new SqlCeCommand(myInsertQuery);

                                // The "?" markers take values in the order they are added, not by
                                // the names given here. Reordering these lines would swap what
                                // lands in each column.
                                myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = r.name;
                                myCommand1.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = r.description;
                                myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = r.Param1;
                                myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = r.Param2;
                                myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = r.Param3;
                                myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = r.Param4;
                                myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = r.Param5;

                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();

                                // lecture de l'id autoincrement
                                myInsertQuery = "Select @@Identity";
                                // The same command and open connection are reused, because
                                // @@Identity gives the last identity value created on that
                                // connection. Running another insert first would return that row's
                                // key instead.
                                myCommand1.CommandText = myInsertQuery;
                                // Writing the key back means a later call with the same object
                                // takes the update branch instead of inserting a second row.
                                r.id = Convert.ToInt32(myCommand1.ExecuteScalar());

                                myCommand1.Dispose();
                                // rc is set only on this insert branch; the update branch never
                                // changes it.
                                rc = true;
                            }
                            else
                            {
                                // requête update
                                string myUpdateQuery = "UPDATE Site SET Site.[name]=?";
                                myUpdateQuery += ",Site.[Description]=?";

                                // As in the insert, the flags are literals in the text, so the
                                // seven "?" markers bind name, Description and Param1 to Param5 in
                                // that order.
                                myUpdateQuery += ",Site.[Flags1]='" + r.Flags1.ToString() + "'";
                                myUpdateQuery += ",Site.[Flags2]='" + r.Flags2.ToString() + "'";

                                myUpdateQuery += ",Site.[Param1]=?";
                                myUpdateQuery += ",Site.[Param2]=?";
                                myUpdateQuery += ",Site.[Param3]=?";
                                myUpdateQuery += ",Site.[Param4]=?";
                                myUpdateQuery += ",Site.[Param5]=?";

                                // An id that matches no Site row updates nothing and raises no
                                // error, so that Batiment is not stored and nothing reports it.
                                myUpdateQuery += " WHERE ((Site.compteur)=" + r.id.ToString() + ");";
                                // The logged text shows the flag values and the key, but only "?"
                                // markers where the bound strings go.
                                TELREVEX.AjouteDebug("BatimentUpdateAllCE:" + myUpdateQuery);


                                SqlCeCommand myCommand = new SqlCeCommand(myUpdateQuery);

                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = r.name;
                                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = r.description;
                                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = r.Param1;
                                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = r.Param2;
                                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = r.Param3;
                                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = r.Param4;
                                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = r.Param5;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Only the message is kept. None of these methods clears error on success, so a
                // caller reading it afterwards may see a message from an earlier call.
                error = exc.Message;
                TELREVEX.AjouteDebug("BatimentUpdateAllCE error:" + error);
            }
            finally
            {
                // Runs on success and on failure. The State check skips Close when Open never
                // succeeded, and Dispose then releases the connection either way.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                // The span covers creating, opening and closing the connection as well as the SQL,
                // and it is logged even when the call failed.
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                TELREVEX.AjouteDebug("BatimentUpdateAllCE: duration of SQL: " + delay.ToString() + "ms");
            }
            return rc;
        }

        /// <summary>
        /// Deletes the one Site row whose compteur equals id. An id with no row deletes nothing. A
        /// failure only sets error, with no debug line, and nothing is returned to the caller.
        /// </summary>
        public void BatimentDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // id is an int, so its text holds only digits and an optional minus sign.
                    string query = "DELETE FROM Site WHERE (((Site.compteur)=" + id.ToString() + "));";

                    SqlCeCommand myCommand = new SqlCeCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Unlike the update method, this catch writes nothing to the debug log.
                error = exc.Message;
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
            if (TELREVEX.traceDuration)
            {
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                TELREVEX.AjouteDebug("BatimentDeleteCE: duration of SQL: " + delay.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes every Site row whose bookingElt equals b.idBElt, whatever b.Batiments holds in
        /// memory. The Batiment objects keep their old ids, so passing b to BatimentUpdateAllCE
        /// afterwards would send updates that match no row.
        /// </summary>
        public void BatimentDeleteAllCE(TELREVEXBookingElt b)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // Only b.idBElt is read from b, so a b with a null Batiments list still works
                    // here.
                    string query = "DELETE FROM Site WHERE (((Site.bookingElt)=" + b.idBElt.ToString() + "));";

                    SqlCeCommand myCommand = new SqlCeCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception exc)
            {
                // The error is kept in the field only and is not logged.
                error = exc.Message;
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
            if (TELREVEX.traceDuration)
            {
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                TELREVEX.AjouteDebug("BatimentDeleteAllCE: duration of SQL: " + delay.ToString() + "ms");
            }
        }

        /// <summary>
        /// This inserts one Site row for user, using user.bookingElt as given, and writes the new
        /// key back into user.id. On failure user.id keeps its previous value. The debug lines use
        /// the TELREVEXDashboardAdd label.
        /// </summary>
        public void BatimentAddCE(Batiment user)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // requête insert
                    string myInsertQuery = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The parent key comes from the Batiment itself, so the caller must set
                    // user.bookingElt before this call.
                    myInsertQuery += "'" + user.bookingElt.ToString() + "',";

                    myInsertQuery += "?,";
                    myInsertQuery += "?,";
                    // The flags are literals in the text. The seven "?" markers bind name,
                    // Description and Param1 to Param5 in the order of the Add calls below.
                    myInsertQuery += "'" + user.Flags1.ToString() + "',";
                    myInsertQuery += "'" + user.Flags2.ToString() + "',";

                    myInsertQuery += "?,";
                    myInsertQuery += "?,";
                    myInsertQuery += "?,";
                    myInsertQuery += "?,";
                    myInsertQuery += "?)";
                    myInsertQuery += ";";


                    SqlCeCommand myCommand1 = new SqlCeCommand(myInsertQuery);

                    myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand1.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand1.Connection = myConnection;
                    myCommand1.ExecuteNonQuery();

                    // lecture de l'id autoincrement
                    myInsertQuery = "Select @@Identity";
                    // @@Identity is read on the same open connection right after the insert, so it
                    // returns this row's key.
                    myCommand1.CommandText = myInsertQuery;
                    user.id = Convert.ToInt32(myCommand1.ExecuteScalar());

                    myCommand1.Dispose();

                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: error:" + error);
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
            if (TELREVEX.traceDuration)
            {
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + delay.ToString() + "ms");
            }
        }
        /// <summary>
        /// Inserts every Batiment of b as a new Site row whatever its current id, so calling it
        /// again on a list that was already saved stores each one twice. Each object gets
        /// bookingElt set to b.idBElt and its id replaced by the new key. A null Batiments list
        /// throws inside the try, so it is caught and nothing is inserted.
        /// </summary>
        public void BatimentAddAllCE(TELREVEXBookingElt b)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;
            bool rc = false;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    for (int x = 0; x < b.Batiments.Count; x++)
                    {
                        Batiment r = b.Batiments[x];
                        // Set before the text is built, so the stored row and the in-memory object
                        // hold the same parent key.
                        r.bookingElt = b.idBElt;
                        // requête insert
                        string myInsertQuery = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        myInsertQuery += "'" + r.bookingElt.ToString() + "',";

                        myInsertQuery += "?,";
                        myInsertQuery += "?,";

                        myInsertQuery += "'" + r.Flags1.ToString() + "',";
                        myInsertQuery += "'" + r.Flags2.ToString() + "',";

                        myInsertQuery += "?,";
                        myInsertQuery += "?,";
                        myInsertQuery += "?,";
                        myInsertQuery += "?,";
                        myInsertQuery += "?)";
                        myInsertQuery += ";";


                        SqlCeCommand myCommand1 = new SqlCeCommand(myInsertQuery);

                        myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = r.name;
                        myCommand1.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = r.description;
                        myCommand1.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = r.Param1;
                        myCommand1.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = r.Param2;
                        myCommand1.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = r.Param3;
                        myCommand1.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = r.Param4;
                        myCommand1.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = r.Param5;

                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();

                        // lecture de l'id autoincrement
                        myInsertQuery = "Select @@Identity";
                        myCommand1.CommandText = myInsertQuery;
                        // Each object gets its own key before the next insert runs, because each
                        // @@Identity read happens right after its own insert.
                        r.id = Convert.ToInt32(myCommand1.ExecuteScalar());

                        myCommand1.Dispose();
                    }
                    // Reached only when every insert in the loop succeeded. If row k fails, rows 0
                    // to k-1 are already stored but rc stays false.
                    rc = true;
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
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

            if (TELREVEX.traceDuration)
            {
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                // The duration line uses the TELREVEXDashboardAdd label, and this method writes no
                // error line.
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + delay.ToString() + "ms");
            }

            // RoomAddAllCE runs after this connection is closed, once per Batiment, and each
            // Batiment already holds its new Site key. Example: with three Batiments and a failure
            // on the third insert, two rows exist but RoomAddAllCE is not called for any of them.
            if (rc)
            {
                for (int i = 0; i < b.Batiments.Count; i++)
                {
                    Batiment r = b.Batiments[i];
                    RoomAddAllCE(r);
                }
            }
        }

        /// <summary>
        /// Returns the bookingElt rows for company_ID, sorted by filename, using the read
        /// connection string. It never returns null. No match gives an empty list. On failure the
        /// list holds the rows read before the error, and the message goes to error and the debug
        /// log. Only bookingElt columns are read, so Batiments are not filled here.
        /// </summary>
        public List<TELREVEXBookingElt> getTELREVEXRoomBookingEltsCE(int company_ID)
        {
            SqlCeConnection myConnection = null;
            List<TELREVEXBookingElt> l = new List<TELREVEXBookingElt>();
            int start = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // company_ID is an int, so only digits and a sign enter the WHERE text.
                    string query = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=" + company_ID.ToString() + ") ORDER BY bookingElt.filename;";

                    SqlCeCommand myCommand = new SqlCeCommand(query);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // A fresh object for each row keeps NULL columns from taking values left
                        // over from the previous row.
                        TELREVEXBookingElt r = new TELREVEXBookingElt();

                        // Columns are read by ordinal from SELECT *. The table's column order must
                        // stay 0 = key, 1 = company_ID through 22 = Param5, because adding or
                        // moving a column shifts every later field. A NULL column leaves the field
                        // at whatever a new TELREVEXBookingElt holds.
                        if (!reader.IsDBNull(0))
                        {
                            r.idBElt = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            r.company_ID = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            r.filename = reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            r.mode = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            r.mode1 = reader.GetInt32(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            r.Description = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            r.nbreJours = reader.GetInt32(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            r.nbreJours1 = reader.GetInt32(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            r.url = reader.GetString(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            r.user = reader.GetString(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            r.password = reader.GetString(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            r.logoID = reader.GetInt32(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            r.logo = reader.GetString(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            r.calendarNum = reader.GetInt32(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            r.TELREVEXKeyID = reader.GetString(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            r.TELREVEXKeyRoomListG = reader.GetString(15);
                        }

                        if (!reader.IsDBNull(16))
                        {
                            r.Flags1 = reader.GetInt32(16);
                        }
                        if (!reader.IsDBNull(17))
                        {
                            r.Flags2 = reader.GetInt32(17);
                        }

                        if (!reader.IsDBNull(18))
                        {
                            r.Param1 = reader.GetString(18);
                        }
                        if (!reader.IsDBNull(19))
                        {
                            r.Param2 = reader.GetString(19);
                        }
                        if (!reader.IsDBNull(20))
                        {
                            r.Param3 = reader.GetString(20);
                        }
                        if (!reader.IsDBNull(21))
                        {
                            r.Param4 = reader.GetString(21);
                        }
                        if (!reader.IsDBNull(22))
                        {
                            r.Param5 = reader.GetString(22);
                        }
                        // A row is added only after all 23 columns have been read, so a type
                        // mismatch in any column drops the whole row and ends the loop through the
                        // catch.
                        l.Add(r);
                    }
                    // The reader is closed before finally closes the connection, because the
                    // connection cannot be closed cleanly while a reader is still open.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception exc)
            {
                error = exc.Message;
                TELREVEX.AjouteDebug(error);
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
            if (TELREVEX.traceDuration)
            {
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                // The duration line uses the getTELREVEXDashboardList label rather than this
                // method's name.
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: duration of SQL: " + delay.ToString() + "ms");
            }

            return l;
        }

        /// <summary>
        /// Saves user to bookingElt. An idBElt of 0 hands the object and company_ID to
        /// TELREVEXBookingEltAddCE and returns at once, so no duration is logged here in that case.
        /// Otherwise it rewrites every listed column of the row whose Compteur equals idBElt.
        /// company_ID is neither written nor checked on this path.
        /// </summary>
        public void TELREVEXBookingEltUpdateCE(TELREVEXBookingElt user, int company_ID)
        {
            if (user.idBElt == 0)
            {
                TELREVEXBookingEltAddCE(user, company_ID);
                return;
            }

            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // requête update
                    string myUpdateQuery = "UPDATE bookingElt SET bookingElt.[filename]=?";
                    // mode, mode1, nbreJours, nbreJours1, logoID, calendarNum and both flags go
                    // into the text as quoted literals. The remaining columns use "?" markers.
                    myUpdateQuery += ",bookingElt.[mode]='" + user.mode.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[mode1]='" + user.mode1.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[Description]=?";
                    myUpdateQuery += ",bookingElt.[nbreJours]='" + user.nbreJours.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[nbreJours1]='" + user.nbreJours1.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[url]=?";
                    myUpdateQuery += ",bookingElt.[user]=?";
                    myUpdateQuery += ",bookingElt.[password]=?";
                    myUpdateQuery += ",bookingElt.[logoID]='" + user.logoID.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[logo]=?";
                    myUpdateQuery += ",bookingElt.[calendarNum]='" + user.calendarNum.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[TELREVEXKeyID]=?";
                    myUpdateQuery += ",bookingElt.[TELREVEXKeyRoomListG]=?";
                    myUpdateQuery += ",bookingElt.[Flags1]='" + user.Flags1.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[Flags2]='" + user.Flags2.ToString() + "'";
                    myUpdateQuery += ",bookingElt.[Param1]=?";
                    myUpdateQuery += ",bookingElt.[Param2]=?";
                    myUpdateQuery += ",bookingElt.[Param3]=?";
                    myUpdateQuery += ",bookingElt.[Param4]=?";
                    myUpdateQuery += ",bookingElt.[Param5]=?";

                    // An idBElt with no matching row updates nothing and raises no error.
                    myUpdateQuery += " WHERE ((bookingElt.Compteur)=" + user.idBElt.ToString() + ");";
                    // The logged text shows the integer values and the key, but only "?" markers
                    // for the bound strings, so filename, url, user and password do not appear in
                    // it.
                    TELREVEX.AjouteDebug("TELREVEXBookingEltUpdate:" + myUpdateQuery);

                    SqlCeCommand myCommand = new SqlCeCommand(myUpdateQuery);

                    // Thirteen "?" markers are bound in text order: filename, Description, url,
                    // user, password, logo, TELREVEXKeyID, TELREVEXKeyRoomListG, then Param1 to
                    // Param5. The integer columns are written into the text, so they take no
                    // parameter.
                    myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;
                    myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.Description;
                    myCommand.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url;
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    myCommand.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    myCommand.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                    myCommand.Parameters.Add("@TELREVEXKeyID", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyID;
                    myCommand.Parameters.Add("@TELREVEXKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyRoomListG;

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
            catch (Exception exc)
            {
                error = exc.Message;
                // The message is kept in error and logged under the TELREVEXBookingEltUpdate
                // label.
                TELREVEX.AjouteDebug("TELREVEXBookingEltUpdate: error:" + error);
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
            if (TELREVEX.traceDuration)
            {

                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                TELREVEX.AjouteDebug("TELREVEXBookingEltUpdate: duration of SQL: " + delay.ToString() + "ms");
            }
        }
        public void TELREVEXBookingEltDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
        }
        /// <summary>
        /// This opens the connection and hands it, already open, to TELREVEXBookingEltDelete1CE.
        /// Closing and disposing stay here in finally.
        /// </summary>
        public void TELREVEXBookingEltDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int start = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();

                    // The connection is passed by ref, so the callee may replace it. The finally
                    // block then closes and disposes whatever myConnection refers to after the
                    // call.
                    TELREVEXBookingEltDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception exc)
            {
                // Any exception from opening or from the callee ends here; it is stored in error
                // and not logged.
                error = exc.Message;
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
            if (TELREVEX.traceDuration)
            {
                int delay = (Environment.TickCount & Int32.MaxValue) - start;
                // The duration line uses the TELREVEXDashboardDelete label, and it is logged
                // whether or not the call succeeded.
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + delay.ToString() + "ms");
            }
        }
    }
}
