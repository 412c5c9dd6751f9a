/*
 * Reads and writes rows of a local SQL Server Compact database for this partial class: booking
 * elements in bookingElt, licence items in Licences and message items in MMessageItems. Each
 * method opens its own SqlCeConnection, builds one SQL statement per row, binds text values to ?
 * placeholders, writes the other values straight into the SQL text, runs the statement, and closes
 * and disposes the connection in a finally block. Failures are not thrown to the caller: the
 * exception message goes into the shared error field and, in several methods, to TVT.AjouteDebug.
 * Insert methods follow each INSERT with Select @@Identity on the same connection and write the
 * new key back onto the passed object, and later updates and deletes use that key. When
 * TVT.traceDuration is set, every method logs the elapsed milliseconds after the connection has
 * been released.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
   public partial class TVToolsLocalDatabase
   {
        /// <summary>
        /// Inserts one bookingElt row for company_ID and stores the generated identity in
        /// user.idBElt. Only when that succeeds does it pass the object to BatimentAddAllCE, and
        /// only if the object carries any Batiments. Nothing is returned: a failure leaves idBElt
        /// unchanged, records the message in error and skips the Batiments step.
        /// </summary>
        public void TVTBookingEltAddCE(TVTBookingElt user, int company_ID)
        {
            SqlCeConnection connection = null;
            // Masking with int.MaxValue clears the sign bit, so the start reading is never
            // negative. The end reading is masked the same way, so a start of 1000 and an end of
            // 1250 give a logged duration of 250 ms.
            int tick = System.Environment.TickCount & int.MaxValue;
            // Set only after both the insert and the identity read have finished, so it gates the
            // Batiments step at the end.
            bool ok = false;
            try
            {
                // Writes use myConnectionString, while the two list readers below open
                // myConnectionStringRead.
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // The column list and the VALUES list must stay in the same order. Both hold
                    // 22 entries, from company_ID first to Param5 last.
                    String sqlcmd = "INSERT INTO bookingElt(";
                    sqlcmd = sqlcmd + "[company_ID]";
                    sqlcmd = sqlcmd + ",[filename]";
                    sqlcmd = sqlcmd + ",[mode]";
                    sqlcmd = sqlcmd + ",[mode1]";
                    sqlcmd = sqlcmd + ",[Description]";
                    sqlcmd = sqlcmd + ",[nbreJours]";
                    sqlcmd = sqlcmd + ",[nbreJours1]";
                    sqlcmd = sqlcmd + ",[url]";
                    sqlcmd = sqlcmd + ",[user]";
                    sqlcmd = sqlcmd + ",[password]";
                    sqlcmd = sqlcmd + ",[logoID]";
                    sqlcmd = sqlcmd + ",[logo]";
                    sqlcmd = sqlcmd + ",[calendarNum]";
                    sqlcmd = sqlcmd + ",[TVTKeyID]";
                    sqlcmd = sqlcmd + ",[TVTKeyRoomListG]";
                    sqlcmd = sqlcmd + ",[Flags1]";
                    sqlcmd = sqlcmd + ",[Flags2]";
                    sqlcmd = sqlcmd + ",[Param1]";
                    sqlcmd = sqlcmd + ",[Param2]";
                    sqlcmd = sqlcmd + ",[Param3]";
                    sqlcmd = sqlcmd + ",[Param4]";
                    sqlcmd = sqlcmd + ",[Param5]";
                    sqlcmd = sqlcmd + ") VALUES (";
                    // These fields go into the SQL text as quoted ToString literals, while the
                    // text fields go through ? placeholders. Nine of the 22 values are literals
                    // and 13 are parameters.
                    sqlcmd = sqlcmd + "'" + company_ID.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "'" + user.mode.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "'" + user.mode1.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "'" + user.nbreJours.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "'" + user.nbreJours1.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "'" + user.logoID.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "'" + user.calendarNum.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "'" + user.Flags1.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "'" + user.Flags2.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?);";
                    // The command is created without a connection; the connection is attached just
                    // before it runs.
                    var command = new SqlCeCommand(sqlcmd);
                    // The ? placeholders are filled from the parameter collection in the order the
                    // parameters are added. These 13 Add calls therefore follow the placeholder
                    // order of the VALUES list, filename first and Param5 last, so moving a column
                    // means moving its Add call as well.
                    command.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = user.filename;
                    // Description and Param1..Param5 are declared with a size of 4000; the other
                    // text fields use 255.
                    command.Parameters.Add("@Description", System.Data.SqlDbType.NVarChar, 4000).Value = user.Description;
                    command.Parameters.Add("@url", System.Data.SqlDbType.NVarChar, 255).Value = user.url;
                    command.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 255).Value = user.user;
                    command.Parameters.Add("@password", System.Data.SqlDbType.NVarChar, 255).Value = user.password;
                    command.Parameters.Add("@logo", System.Data.SqlDbType.NVarChar, 255).Value = user.logo;
                    command.Parameters.Add("@TVTKeyID", System.Data.SqlDbType.NVarChar, 255).Value = user.TVTKeyID;
                    command.Parameters.Add("@TVTKeyRoomListG", System.Data.SqlDbType.NVarChar, 255).Value = user.TVTKeyRoomListG;
                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    command.Connection = connection;
                    // If this INSERT throws, the identity read is skipped and ok stays false, so
                    // no Batiments are added.
                    command.ExecuteNonQuery();
                    //get new id
                    sqlcmd = "Select @@Identity";
                    // Reuses the same command and the still-open connection, because @@Identity
                    // reports the identity produced by the INSERT just run on this connection. It
                    // must therefore run before the connection is closed.
                    command.CommandText = sqlcmd;
                    // Convert.ToInt32 turns the scalar into the new key and stores it on the
                    // caller's object, so the caller sees the id without a return value.
                    user.idBElt = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();
                    ok = true;

                }
            }
            catch (Exception ex2)
            {
                // The exception is swallowed and only its message is kept in the shared error
                // field, so callers must inspect error to notice a failure.
                error = ex2.Message;
            }
            finally
            {
                // Runs on success and on failure alike: it closes the connection only if Open got
                // that far, then disposes it.
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            // Timing covers opening, executing and closing, but not the Batiments step that
            // follows.
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTDashboardAdd: duration of SQL: " + delta.ToString() + "ms");
            }
            if (ok)
            {
                // Runs after this connection is closed and only when ok is true, so user.idBElt
                // already holds the new id. A null or empty Batiments list skips the call.
                if (user.Batiments != null && user.Batiments.Count > 0)
                {
                    this.BatimentAddAllCE(user);
                }
            }
        }

        /// <summary>
        /// Returns every Licences row whose level equals dashboard, as TVTLicenceItem objects in
        /// the order the reader yields them. The list is created up front, so after a failure the
        /// caller gets the rows read before it, possibly none, rather than null.
        /// </summary>
        public List<TVTLicenceItem> getTVTLicenceItemListCE(int dashboard)
        {
            List<TVTLicenceItem> myUsers = new List<TVTLicenceItem>();
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            // Logs the requested level before any database work, so the entry appears even if
            // opening the connection fails.
            this.TVT.AjouteDebug("getTVTLicenceItemListCE:" + dashboard.ToString());
            try
            {
                // Reads go through myConnectionStringRead rather than the connection string the
                // write methods use.
                connection = new SqlCeConnection(myConnectionStringRead);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "SELECT ";
                    sqlcmd = sqlcmd + "* FROM Licences";
                    // The level is written into the WHERE clause as an unquoted integer.
                    sqlcmd = sqlcmd + " WHERE ((Licences.level)=" + dashboard.ToString() + ");";
                    var command = new SqlCeCommand(sqlcmd) { Connection = connection };
                    SqlCeDataReader reader = command.ExecuteReader();
                    // Columns are read by position, so this mapping depends on the Licences column
                    // order: 0 compteur, 1 level, 2 name, 3 to 5 Param1 to Param3. A NULL column
                    // leaves that field at the default TVTLicenceItem gives it.
                    while (reader.Read())
                    {
                        TVTLicenceItem info = new TVTLicenceItem();
                        if (!reader.IsDBNull(0)) info.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) info.level = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) info.name = reader.GetString(2);
                        if (!reader.IsDBNull(3)) info.Param1 = reader.GetString(3);
                        if (!reader.IsDBNull(4)) info.Param2 = reader.GetString(4);
                        if (!reader.IsDBNull(5)) info.Param3 = reader.GetString(5);
                        // putArgument is called once per row, after all six fields are filled, so
                        // it sees the complete row before the item joins the list.
                        info.putArgument();
                        myUsers.Add(info);
                    }
                    // The reader is closed before the finally block closes the connection.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex2)
            {
                // The message is stored in error and also logged with the prefix
                // getTVTLicenceList.
                this.error = ex2.Message;
                this.TVT.AjouteDebug("getTVTLicenceList: error:" + this.error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("getTVTLicenceList: duration of SQL: " + delta.ToString() + "ms");
            }
            // Returned whether or not the query succeeded; only error tells the two cases apart.
            return myUsers;
        }

        /// <summary>
        /// Overwrites name and Param1..Param3 of the Licences row whose Compteur equals
        /// user.compteur, leaving level untouched. If no row has that key, nothing changes and no
        /// exception is raised.
        /// </summary>
        public void TVTLicenceItemsUpdateCE(TVTLicenceItem user)
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "UPDATE Licences SET";
                    sqlcmd = sqlcmd + " Licences.[name]=?";
                    sqlcmd = sqlcmd + ",Licences.[Param1]=?";
                    sqlcmd = sqlcmd + ",Licences.[Param2]=?";
                    sqlcmd = sqlcmd + ",Licences.[Param3]=?";
                    // The key is placed into the SQL as an unquoted integer, while the four text
                    // values stay as ? placeholders.
                    sqlcmd = sqlcmd + " WHERE ((Licences.Compteur)=" + user.compteur.ToString() + ");";
                    // The whole statement is logged before it runs, with ? still standing in for
                    // the text values.
                    this.TVT.AjouteDebug("TVTLicenceItemUpdate:" + sqlcmd);
                    var command = new SqlCeCommand(sqlcmd);
                    // The four parameters are added in the same order as the four placeholders:
                    // name, Param1, Param2, Param3.
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }
            catch (Exception ex2)
            {
                // The error is recorded and logged; the caller gets no other signal.
                this.error = ex2.Message;
                this.TVT.AjouteDebug("TVTLicenceUpdate: error:" + this.error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceUpdate: duration of SQL: " + delta.ToString() + "ms");
            }
        }

        /// <summary>
        /// Saves dashboard.ldi over one connection, inserting items whose compteur is 0 and
        /// updating the rest, then deletes every item listed in dashboard.ldiD. It returns true
        /// only if at least one insert ran. For example, ldi holding keys 0 and 7 gives one INSERT,
        /// one UPDATE and true, while ldi holding only key 7 gives false even though the update
        /// succeeded.
        /// </summary>
        public bool TVTLicenceItemsUpdateAllCE(TVTLicence dashboard)
        {
            bool ok = false;
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    // One connection serves every statement in both loops. No transaction is
                    // opened, so rows written before a failure stay written and the remaining
                    // items are skipped.
                    connection.Open();

                    // A null or empty ldi skips straight to the deletions.
                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for(int i = 0; i < dashboard.ldi.Count; i ++)
                        {
                            var douns = dashboard.ldi[i];
                            // A compteur of 0 marks an item not yet stored. After the insert the
                            // item receives its identity, so saving the same TVTLicence again
                            // updates it instead of inserting it twice.
                            if (douns.compteur == 0)
                            {
                                String sqlcmd0 = "INSERT INTO Licences(";
                                sqlcmd0 = sqlcmd0 + "[level]";
                                sqlcmd0 = sqlcmd0 + ",[name]";
                                sqlcmd0 = sqlcmd0 + ",[Param1]";
                                sqlcmd0 = sqlcmd0 + ",[Param2]";
                                sqlcmd0 = sqlcmd0 + ",[Param3]";
                                sqlcmd0 = sqlcmd0 + ") VALUES (";
                                // The level goes in as a quoted literal, while name and the three
                                // Params are bound to the four ? placeholders in order.
                                sqlcmd0 = sqlcmd0 + "'" + douns.level.ToString() + "'";
                                sqlcmd0 = sqlcmd0 + "," + "?";
                                sqlcmd0 = sqlcmd0 + "," + "?";
                                sqlcmd0 = sqlcmd0 + "," + "?";
                                sqlcmd0 = sqlcmd0 + "," + "?);";
                                var command = new SqlCeCommand(sqlcmd0);
                                command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = douns.name;
                                command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = douns.Param1;
                                command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = douns.Param2;
                                command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = douns.Param3;
                                command.Connection = connection;
                                command.ExecuteNonQuery();

                                //get new id
                                sqlcmd0 = "Select @@Identity";
                                // The identity must be read on this same open connection, directly
                                // after this item's INSERT and before the next item's statement
                                // runs.
                                command.CommandText = sqlcmd0;
                                douns.compteur = Convert.ToInt32(command.ExecuteScalar());
                                command.Dispose();
                                // Once any insert has completed, ok stays true, even if a later
                                // statement fails and the catch below runs.
                                ok = true;
                            }
                            else
                            {
                                string sqlcmd = "UPDATE Licences SET";
                                sqlcmd = sqlcmd + " Licences.[name]=?";
                                sqlcmd = sqlcmd + ",Licences.[Param1]=?";
                                sqlcmd = sqlcmd + ",Licences.[Param2]=?";
                                sqlcmd = sqlcmd + ",Licences.[Param3]=?";
                                // Existing items are matched by their compteur, written as an
                                // unquoted integer; a key with no matching row updates nothing.
                                sqlcmd = sqlcmd + " WHERE ((Licences.Compteur)=" + douns.compteur.ToString() + ");";
                                // Every update statement is logged before it runs.
                                this.TVT.AjouteDebug("TVTLicenceItemUpdate:" + sqlcmd);
                                var command = new SqlCeCommand(sqlcmd);
                                command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = douns.name;
                                command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = douns.Param1;
                                command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = douns.Param2;
                                command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = douns.Param3;
                                command.Connection = connection;
                                command.ExecuteNonQuery();
                                command.Dispose();
                            }

                            
                        }

                    }
                    // Deletes run only after all inserts and updates. Each ldiD item is removed by
                    // its compteur, and a key that matches no row deletes nothing.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            var douns = dashboard.ldiD[i];
                            String sqlcmd = "DELETE ";
                            sqlcmd = sqlcmd + "FROM Licences";
                            sqlcmd = sqlcmd + " WHERE (((Licences.compteur)=" + douns.compteur.ToString() + "));";
                            var command = new SqlCeCommand(sqlcmd) { Connection = connection };
                            command.ExecuteNonQuery();
                            command.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // A failure anywhere stops both loops; the message is stored in error and logged.
                this.error = ex2.Message;
                this.TVT.AjouteDebug("TVTLicenceItemsUpdateAllCE: error:" + this.error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceUpdate: duration of SQL: " + delta.ToString() + "ms");
            }
            // True only if some insert ran, so an update-only or delete-only call returns false
            // even when every statement succeeded.
            return ok;
        }

        /// <summary>
        /// Deletes the single Licences row whose compteur equals id; an id with no matching row
        /// removes nothing.
        /// </summary>
        public void TVTLicenceItemDeleteCE(int id)
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "DELETE ";
                    sqlcmd = sqlcmd + "FROM Licences";
                    // The id is written into the SQL as an unquoted integer.
                    sqlcmd = sqlcmd + " WHERE (((Licences.compteur)=" + id.ToString() + "));";
                    var command = new SqlCeCommand(sqlcmd) { Connection = connection };
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }
            catch (Exception ex2)
            {
                // Failures are recorded in error only; this method does not log them.
                this.error = ex2.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceDelete: duration of SQL: " + delta.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes every row of Licences, whatever its level.
        /// </summary>
        public void TVTLicenceItemClearCE()
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "DELETE ";
                    // With no WHERE clause the statement empties the table.
                    sqlcmd = sqlcmd + "FROM Licences;";
                    var command = new SqlCeCommand(sqlcmd) { Connection = connection };
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }
            catch (Exception ex2)
            {
                this.error = ex2.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceItemClearCE: duration of SQL: " + delta.ToString() + "ms");
            }
        }

        /// <summary>
        /// Removes all Licences rows whose level equals dashboard.level. The ldi and ldiD lists are
        /// not consulted.
        /// </summary>
        public void TVTLicenceItemDeleteAllCE(TVTLicence dashboard)
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "DELETE ";
                    sqlcmd = sqlcmd + "FROM Licences";
                    // dashboard.level is the only input used from the TVTLicence.
                    sqlcmd = sqlcmd + " WHERE (((Licences.level)=" + dashboard.level.ToString() + "));";
                    var command = new SqlCeCommand(sqlcmd) { Connection = connection };
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }
            catch (Exception ex2)
            {
                this.error = ex2.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceDelete: duration of SQL: " + delta.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts one Licences row from user and writes the generated key into user.compteur. On
        /// failure compteur keeps its previous value and the message goes to error.
        /// </summary>
        public void TVTLicenceItemAddCE(TVTLicenceItem user)
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "INSERT INTO Licences(";
                    sqlcmd = sqlcmd + "[level]";
                    sqlcmd = sqlcmd + ",[name]";
                    sqlcmd = sqlcmd + ",[Param1]";
                    sqlcmd = sqlcmd + ",[Param2]";
                    sqlcmd = sqlcmd + ",[Param3]";
                    sqlcmd = sqlcmd + ") VALUES (";
                    // The level is a quoted literal; name and Param1..Param3 fill the four ?
                    // placeholders in the order they are added below.
                    sqlcmd = sqlcmd + "'" + user.level.ToString() + "'";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?";
                    sqlcmd = sqlcmd + "," + "?);";
                    var command = new SqlCeCommand(sqlcmd);
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = user.Param1;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = user.Param2;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = user.Param3;
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    //get new id
                    sqlcmd = "Select @@Identity";
                    // The same command object is repointed at Select @@Identity so it runs on the
                    // connection that performed the insert.
                    command.CommandText = sqlcmd;
                    // After this assignment the item can be passed to TVTLicenceItemsUpdateCE or
                    // TVTLicenceItemDeleteCE, which both key on compteur.
                    user.compteur = Convert.ToInt32(command.ExecuteScalar());
                    command.Dispose();

                }
            }
            catch (Exception ex2)
            {
                this.error = ex2.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceAdd: duration of SQL: " + delta.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every item of dashboard.ldi as a new row, whatever its current compteur, and
        /// gives each item its new identity. There is no null check on ldi, so a null list makes
        /// the Count access throw, and the catch records that in error.
        /// </summary>
        public void TVTLicenceItemAddAllCE(TVTLicence dashboard)
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    {
                        // Items are inserted in list order. A failure part way leaves the earlier
                        // rows stored and their compteur values updated, while later items keep
                        // their old keys.
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            var douns = dashboard.ldi[i];
                            String sqlcmd0 = "INSERT INTO Licences(";
                            sqlcmd0 = sqlcmd0 + "[level]";
                            sqlcmd0 = sqlcmd0 + ",[name]";
                            sqlcmd0 = sqlcmd0 + ",[Param1]";
                            sqlcmd0 = sqlcmd0 + ",[Param2]";
                            sqlcmd0 = sqlcmd0 + ",[Param3]";
                            sqlcmd0 = sqlcmd0 + ") VALUES (";
                            sqlcmd0 = sqlcmd0 + "'" + douns.level.ToString() + "'";
                            sqlcmd0 = sqlcmd0 + "," + "?";
                            sqlcmd0 = sqlcmd0 + "," + "?";
                            sqlcmd0 = sqlcmd0 + "," + "?";
                            sqlcmd0 = sqlcmd0 + "," + "?);";
                            var command = new SqlCeCommand(sqlcmd0);
                            command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = douns.name;
                            command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 255).Value = douns.Param1;
                            command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 255).Value = douns.Param2;
                            command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 255).Value = douns.Param3;
                            command.Connection = connection;
                            command.ExecuteNonQuery();
                            //get new id
                            sqlcmd0 = "Select @@Identity";
                            command.CommandText = sqlcmd0;
                            // Each item's key is overwritten with the identity of its new row, so
                            // an item that already had a key now points at the new copy.
                            douns.compteur = Convert.ToInt32(command.ExecuteScalar());
                            command.Dispose();
                        }
                    }

                }
            }
            catch (Exception ex2)
            {
                this.error = ex2.Message;
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTLicenceAdd: duration of SQL: " + delta.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns the MMessageItems rows for one dashboard value as TVTMessageItem objects, newest
        /// dt first. As with the licence list, a failure yields the rows read so far rather than
        /// null.
        /// </summary>
        public List<TVTMessageItem> getTVTMessageItemListCE(int dashboard)
        {
            List<TVTMessageItem> myUsers = new List<TVTMessageItem>();
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            this.TVT.AjouteDebug("getTVTMessageItemListCE:" + dashboard.ToString());
            try
            {
                connection = new SqlCeConnection(myConnectionStringRead);
                if (connection != null)
                {
                    connection.Open();
                    String sqlcmd = "SELECT ";
                    sqlcmd = sqlcmd + "* FROM MMessageItems";
                    // The dashboard value goes into the WHERE clause as an unquoted integer.
                    sqlcmd = sqlcmd + " WHERE ((MMessageItems.dashboard)=" + dashboard.ToString() + ")";
                    // With DESC ordering the most recent dt ends up at index 0 of the returned
                    // list.
                    sqlcmd = sqlcmd + " ORDER BY MMessageItems.dt DESC;";
                    var command = new SqlCeCommand(sqlcmd) { Connection = connection };
                    SqlCeDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        TVTMessageItem info = new TVTMessageItem();
                        // Twelve columns are read by position: 0 to 4 are integers (compteur,
                        // dashboard, type, mid, order), 5 to 10 are name and Param1..Param5, and
                        // 11 is dt. Changing the table's column order changes this mapping.
                        if (!reader.IsDBNull(0)) info.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) info.dashboard = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) info.type = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) info.mid = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) info.order = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) info.name = reader.GetString(5);
                        if (!reader.IsDBNull(6)) info.Param1 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) info.Param2 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) info.Param3 = reader.GetString(8);
                        if (!reader.IsDBNull(9)) info.Param4 = reader.GetString(9);
                        if (!reader.IsDBNull(10)) info.Param5 = reader.GetString(10);
                        // dt is read as a DateTime; a NULL leaves the field at its default.
                        if (!reader.IsDBNull(11)) info.dt = reader.GetDateTime(11);
                        myUsers.Add(info);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex2)
            {
                // The error is kept and logged with the prefix getTVTMessageList.
                error = ex2.Message;
                this.TVT.AjouteDebug("getTVTMessageList: error:" + this.error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("getTVTMessageList: duration of SQL: " + delta.ToString() + "ms");
            }
            // An empty list means either no rows or a failure; only error tells them apart.
            return myUsers;
        }

        /// <summary>
        /// Overwrites name, type1, mid, order1, Param1..Param5 and dt of the MMessageItems row
        /// whose Compteur equals user.compteur. The dashboard column is not changed, and a key with
        /// no matching row changes nothing.
        /// </summary>
        public void TVTMessageItemsUpdateCE(TVTMessageItem user)
        {
            SqlCeConnection connection = null;
            int tick = System.Environment.TickCount & int.MaxValue;
            try
            {
                connection = new SqlCeConnection(myConnectionString);
                if (connection != null)
                {
                    connection.Open();
                    // The time is formatted down to minutes, so seconds are dropped. A dt of
                    // 14:05:59 is stored as 14:05 and reads back with zero seconds.
                    string dt1 = user.dt.ToString("yyyy-MM-dd HH:mm");
                    String sqlcmd = "UPDATE MMessageItems SET";
                    sqlcmd = sqlcmd + " MMessageItems.[name]=?";
                    // The properties type and order are written to the columns type1 and order1.
                    // These values and mid go into the SQL text as quoted literals, not as
                    // parameters.
                    sqlcmd = sqlcmd + ",MMessageItems.[type1]='" + user.type.ToString() + "'";
                    sqlcmd = sqlcmd + ",MMessageItems.[mid]='" + user.mid.ToString() + "'";
                    sqlcmd = sqlcmd + ",MMessageItems.[order1]='" + user.order.ToString() + "'";
                    sqlcmd = sqlcmd + ",MMessageItems.[Param1]=?";
                    sqlcmd = sqlcmd + ",MMessageItems.[Param2]=?";
                    sqlcmd = sqlcmd + ",MMessageItems.[Param3]=?";
                    sqlcmd = sqlcmd + ",MMessageItems.[Param4]=?";
                    sqlcmd = sqlcmd + ",MMessageItems.[Param5]=?";
                    // dt is the last SET clause and is written as a quoted literal in the minute
                    // format built above.
                    sqlcmd = sqlcmd + ",MMessageItems.[dt]='" + dt1 + "'";
                    sqlcmd = sqlcmd + " WHERE ((MMessageItems.Compteur)=" + user.compteur.ToString() + ");";
                    // The logged text shows the literal values and the dt string, with ? still
                    // standing in for the six text values.
                    this.TVT.AjouteDebug("TVTMessageItemUpdate:" + sqlcmd);
                    var command = new SqlCeCommand(sqlcmd);
                    // Six parameters are added in placeholder order, name first and then
                    // Param1..Param5. The literal SET clauses between them take no parameter.
                    command.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    command.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    command.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    command.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    command.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    command.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    command.Connection = connection;
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }
            catch (Exception ex2)
            {
                error = ex2.Message;
                this.TVT.AjouteDebug("TVTMessageUpdate: error:" + this.error);
            }
            finally
            {
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open) connection.Close();
                    connection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int delta = (System.Environment.TickCount & int.MaxValue) - tick;
                this.TVT.AjouteDebug("TVTMessageUpdate: duration of SQL: " + delta.ToString() + "ms");
            }
        }
    }
}
