/*
 * Stores booking elements, their buildings and their directory-list rows in a local SQL Server
 * Compact database, using the bookingElt, Site and bookingEltDirList tables. Each public method
 * opens its own connection, runs its statements, then closes and disposes the connection in a
 * finally block. Exceptions are caught, and their message is kept in the class's error field
 * rather than thrown. An id of 0 marks an object that is not yet stored. Inserts read back the new
 * identity value into the object, so that child rows get the right foreign key. Adding a booking
 * element cascades: the bookingElt row is inserted first, then one Site row for each Batiment,
 * then RoomAddAllCE for each Batiment, each stage on its own connection.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region TELREVEXBookingElt gestion
        #region Batiment
        /// <summary>
        /// Saves every Batiment of b to Site on one connection: objects with id 0 are inserted and
        /// those with a stored id are updated. It returns true if at least one insert ran, so a
        /// caller can tell new Site keys were assigned. A null or empty list opens and closes the
        /// connection and returns false.
        /// </summary>
        public bool BatimentUpdateAllCE(TELREVEXBookingElt b)
        {
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick is never
            // negative; for example, a TickCount of -5 becomes 2147483643.
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            // Set by the insert branch only; pure updates leave it false.
            bool inserted = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null list is checked before Count, so no exception is raised for it here.
                    if (b.Batiments != null && b.Batiments.Count > 0)
                    {
                        for (int i = 0; i < b.Batiments.Count; i++)
                        {
                            Batiment t = b.Batiments[i];
                            // A zero id means the row has never been written, so it is inserted;
                            // any other value is taken as an existing Site.compteur key.
                            if (t.id == 0)
                            {
                                // The foreign key is copied onto the object before the insert, so
                                // the in-memory Batiment matches the row it creates.
                                t.bookingElt = b.idBElt;
                                // The ten values must follow this column order. The numeric ones
                                // are written inline and the text ones are bound through ?
                                // markers.
                                string CommandText = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                                CommandText += "'" + b.idBElt.ToString() + "',";
                                CommandText += "?,";
                                CommandText += "?,";
                                // Flags are put inline as quoted text, so a Flags1 of 3 appears as
                                // '3' in the statement and the engine converts it to the column
                                // type.
                                CommandText += "'" + t.Flags1.ToString() + "',";
                                CommandText += "'" + t.Flags2.ToString() + "',";
                                CommandText += "?,";
                                CommandText += "?,";
                                CommandText += "?,";
                                CommandText += "?,";
                                CommandText += "?);";
                                // The ? markers are positional, so the Parameters.Add calls below
                                // must stay in the same order as the markers in the statement:
                                // name, Description, then Param1 to Param5.
                                SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                                // name is bound as NVarChar(255); Description and the five Params
                                // are bound as NVarChar(4000).
                                myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = t.name;
                                myCmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = t.description;
                                myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = t.Param1;
                                myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = t.Param2;
                                myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = t.Param3;
                                myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = t.Param4;
                                myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = t.Param5;
                                myCmd.Connection = myConnection;
                                myCmd.ExecuteNonQuery();

                                // @@Identity is read on the same open connection right after the
                                // insert, so it returns the key that this INSERT created.
                                CommandText = "Select @@Identity";
                                myCmd.CommandText = CommandText;
                                // The new key is written back into t.id, so a later call updates
                                // this row instead of inserting it again.
                                t.id = Convert.ToInt32(myCmd.ExecuteScalar());

                                myCmd.Dispose();
                                // Stays true even if a later Batiment in the loop fails, because
                                // the rows already inserted remain in the table.
                                inserted = true;
                            }
                            else
                            {
                                // The update rewrites every data column except bookingElt, so the
                                // Site row keeps the booking element it was first inserted under.
                                string CommandText = "UPDATE Site SET Site.[name]=?";
                                CommandText += ",Site.[Description]=?";
                                CommandText += ",Site.[Flags1]='" + t.Flags1.ToString() + "'";
                                CommandText += ",Site.[Flags2]='" + t.Flags2.ToString() + "'";
                                CommandText += ",Site.[Param1]=?";
                                CommandText += ",Site.[Param2]=?";
                                CommandText += ",Site.[Param3]=?";
                                CommandText += ",Site.[Param4]=?";
                                CommandText += ",Site.[Param5]=?";
                                // The row is matched on compteur, the identity column that the
                                // insert branch reads back into t.id.
                                CommandText += " WHERE ((Site.compteur)=" + t.id.ToString() + ");";
                                // The logged text shows the inline flag and key values, but only ?
                                // marks for the bound text values.
                                TELREVEX.AjouteDebug("BatimentUpdateAllCE:" + CommandText);
                                SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                                myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = t.name;
                                myCmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = t.description;
                                myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = t.Param1;
                                myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = t.Param2;
                                myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = t.Param3;
                                myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = t.Param4;
                                myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = t.Param5;
                                myCmd.Connection = myConnection;
                                myCmd.ExecuteNonQuery();
                                myCmd.Dispose();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message goes into the shared error field and is logged. The loop stops at
                // the failing Batiment, so earlier rows in the list stay saved.
                error = ex.Message;
                TELREVEX.AjouteDebug("BatimentUpdateAllCE error:" + error);
            }
            finally
            {
                // The connection is null here only if the constructor threw; otherwise it is
                // closed if open and always disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // Timing is logged only when the global TELREVEX.traceDuration flag is set.
            if (TELREVEX.traceDuration)
            {
                // Both ticks are masked the same way, so a start of 1000 and an end of 1250 give
                // 250 ms.
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("BatimentUpdateAllCE: duration of SQL: " + Duration.ToString() + "ms");
            }
            // Computed after cleanup, so the result also reflects inserts made before an
            // exception.
            return (inserted);
        }

        /// <summary>
        /// Removes the single Site row whose compteur equals id. An id that matches no row deletes
        /// nothing and raises no error.
        /// </summary>
        public void BatimentDeleteCE(int id)
        {
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The key is an int, so it is written into the statement as plain digits with
                    // no parameter.
                    string CommandText = "DELETE FROM Site WHERE (((Site.compteur)=" + id.ToString() + "));";
                    SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Failures here only set the error field; nothing is logged.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("BatimentDeleteCE: duration of SQL: " + Duration.ToString() + "ms");
            }
        }
        /// <summary>
        /// Removes every Site row that belongs to b by matching Site.bookingElt to b.idBElt. The
        /// in-memory b.Batiments list is left unchanged.
        /// </summary>
        public void BatimentDeleteAllCE(TELREVEXBookingElt b)
        {
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Only b.idBElt is used, so a b with idBElt 0 deletes any Site rows stored
                    // with bookingElt 0.
                    string CommandText = "DELETE FROM Site WHERE (((Site.bookingElt)=" + b.idBElt.ToString() + "));";
                    SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                // As in the other delete, the message is kept in error without logging.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("BatimentDeleteAllCE: duration of SQL: " + Duration.ToString() + "ms");
            }
        }

 
        /// <summary>
        /// The caller must set user.bookingElt, since it is written as given. On success user.id
        /// holds the new Site key. Log lines use the TELREVEXDashboardAdd label.
        /// </summary>
        public void BatimentAddCE(Batiment user)
        {
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Same column layout and positional binding as the insert in
                    // BatimentUpdateAllCE, but the object's own bookingElt is used unchanged.
                    string CommandText = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";

                    // Unlike the bulk methods, nothing assigns bookingElt here; the value already
                    // on user is written as it stands.
                    CommandText += "'" + user.bookingElt.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "'" + user.Flags1.ToString() + "',";
                    CommandText += "'" + user.Flags2.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?);";
                    SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                    myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();

                    CommandText = "Select @@Identity";
                    myCmd.CommandText = CommandText;
                    // Read on the same connection directly after the insert, so user.id receives
                    // this row's identity.
                    user.id = Convert.ToInt32(myCmd.ExecuteScalar());
                    myCmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + Duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts every Batiment of b as a new Site row under b.idBElt, whatever its current id.
        /// If all inserts succeed, it then calls RoomAddAllCE for each Batiment.
        /// TELREVEXBookingEltAddCE calls it after the parent row has its identity.
        /// </summary>
        public void BatimentAddAllCE(TELREVEXBookingElt b)
        {
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            bool inserted = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // b.Batiments is not null-checked: a null list throws after the connection
                    // opens, so error receives the message and no rooms are added.
                    for (int i = 0; i < b.Batiments.Count; i++)
                    {
                        Batiment t = b.Batiments[i];
                        // Each Batiment is tied to the parent's current idBElt before insertion.
                        // This value is correct only once the parent row has been stored.
                        t.bookingElt = b.idBElt;
                        string CommandText = "INSERT INTO Site([bookingElt],[name],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                        CommandText += "'" + t.bookingElt.ToString() + "',";
                        CommandText += "?,";
                        CommandText += "?,";
                        CommandText += "'" + t.Flags1.ToString() + "',";
                        CommandText += "'" + t.Flags2.ToString() + "',";
                        CommandText += "?,";
                        CommandText += "?,";
                        CommandText += "?,";
                        CommandText += "?,";
                        CommandText += "?);";
                        SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                        myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = t.name;
                        myCmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = t.description;
                        myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = t.Param1;
                        myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = t.Param2;
                        myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = t.Param3;
                        myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = t.Param4;
                        myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = t.Param5;
                        myCmd.Connection = myConnection;
                        myCmd.ExecuteNonQuery();

                        CommandText = "Select @@Identity";
                        myCmd.CommandText = CommandText;
                        // Overwrites any id the object already had with the new Site key, which
                        // RoomAddAllCE then receives on the same object.
                        t.id = Convert.ToInt32(myCmd.ExecuteScalar());

                        myCmd.Dispose();
                    }
                    // Set only after the loop completes, so one failed insert skips the room stage
                    // for every Batiment, including those already written.
                    inserted = true;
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
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + Duration.ToString() + "ms");
            }
            // The room stage runs after this method's connection is closed. RoomAddAllCE is called
            // once per Batiment, in list order, each object already carrying its Site key.
            if (inserted)
            {
                for (int i = 0; i < b.Batiments.Count; i++)
                {
                    Batiment t = b.Batiments[i];
                    RoomAddAllCE(t);
                }
            }
        }

        #endregion

        #region TELREVEXBookingElt
        /// <summary>
        /// Returns all bookingElt rows for company_ID, ordered by filename, as new
        /// TELREVEXBookingElt objects. On an error the list holds the rows read so far, which is
        /// empty if the failure came before the first row.
        /// </summary>
        public List<TELREVEXBookingElt> getTELREVEXRoomBookingEltsCE(int company_ID)
        {
            List<TELREVEXBookingElt> myList = new List<TELREVEXBookingElt>();
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                // Reading uses myConnectionStringRead, not the connection string the write methods
                // use.
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // SELECT * is read by column ordinal below, so the table's column order must
                    // match indexes 0 to 22.
                    string CommandText = "SELECT * FROM bookingElt WHERE ((bookingElt.company_ID)=" + company_ID.ToString() + ") ORDER BY bookingElt.filename;";
                    SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                    myCmd.Connection = myConnection;
                    SqlCeDataReader reader = myCmd.ExecuteReader();
                    while (reader.Read())
                    {
                        TELREVEXBookingElt user = new TELREVEXBookingElt();
                        // Ordinal 0 is the identity column that the update matches as Compteur, so
                        // each object comes back with the key needed to update it.
                        if (!reader.IsDBNull(0)) user.idBElt = reader.GetInt32(0);
                        // A NULL column leaves the field at whatever the TELREVEXBookingElt
                        // constructor gave it.
                        if (!reader.IsDBNull(1)) user.company_ID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.filename = reader.GetString(2);
                        if (!reader.IsDBNull(3)) user.mode = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) user.mode1 = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.Description = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.nbreJours = reader.GetInt32(6);
                        if (!reader.IsDBNull(7)) user.nbreJours1 = reader.GetInt32(7);
                        if (!reader.IsDBNull(8)) user.url = reader.GetString(8);
                        if (!reader.IsDBNull(9)) user.user = reader.GetString(9);
                        if (!reader.IsDBNull(10)) user.password = reader.GetString(10);
                        if (!reader.IsDBNull(11)) user.logoID = reader.GetInt32(11);
                        if (!reader.IsDBNull(12)) user.logo = reader.GetString(12);
                        if (!reader.IsDBNull(13)) user.calendarNum = reader.GetInt32(13);
                        if (!reader.IsDBNull(14)) user.TELREVEXKeyID = reader.GetString(14);
                        if (!reader.IsDBNull(15)) user.TELREVEXKeyRoomListG = reader.GetString(15);
                        if (!reader.IsDBNull(16)) user.Flags1 = reader.GetInt32(16);
                        if (!reader.IsDBNull(17)) user.Flags2 = reader.GetInt32(17);
                        if (!reader.IsDBNull(18)) user.Param1 = reader.GetString(18);
                        if (!reader.IsDBNull(19)) user.Param2 = reader.GetString(19);
                        if (!reader.IsDBNull(20)) user.Param3 = reader.GetString(20);
                        if (!reader.IsDBNull(21)) user.Param4 = reader.GetString(21);
                        if (!reader.IsDBNull(22)) user.Param5 = reader.GetString(22);

                        // Each row becomes a new object, so duplicate filenames give separate
                        // entries in the same sorted order.
                        myList.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Only the bare message is logged here, with no method label.
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                // The duration is logged under the getTELREVEXDashboardList label rather than this
                // method's name.
                TELREVEX.AjouteDebug("getTELREVEXDashboardList: duration of SQL: " + Duration.ToString() + "ms");
            }
            return (myList);
        }
        /// <summary>
        /// Saves a booking element: one with idBElt 0 is handed to TELREVEXBookingEltAddCE, and any
        /// other value updates the matching row in place. The update path writes only the
        /// bookingElt row and does not touch its Batiments.
        /// </summary>
        public void TELREVEXBookingEltUpdateCE(TELREVEXBookingElt user, int company_ID)
        {
            // The add path inserts the row, sets idBElt and also stores the Batiments, so
            // returning right after it avoids a second write.
            if (user.idBElt == 0)
            {
                TELREVEXBookingEltAddCE(user, company_ID);
                return;
            }
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is not in the SET list, so an update never moves a row to another
                    // company; the company_ID argument is used only on the add path.
                    string CommandText = "UPDATE bookingElt SET bookingElt.[filename]=?";
                    CommandText += ",bookingElt.[mode]='" + user.mode.ToString() + "'";
                    CommandText += ",bookingElt.[mode1]='" + user.mode1.ToString() + "'";
                    CommandText += ",bookingElt.[Description]=?";
                    CommandText += ",bookingElt.[nbreJours]='" + user.nbreJours.ToString() + "'";
                    CommandText += ",bookingElt.[nbreJours1]='" + user.nbreJours1.ToString() + "'";
                    CommandText += ",bookingElt.[url]=?";
                    CommandText += ",bookingElt.[user]=?";
                    CommandText += ",bookingElt.[password]=?";
                    CommandText += ",bookingElt.[logoID]='" + user.logoID.ToString() + "'";
                    CommandText += ",bookingElt.[logo]=?";
                    CommandText += ",bookingElt.[calendarNum]='" + user.calendarNum.ToString() + "'";
                    CommandText += ",bookingElt.[TELREVEXKeyID]=?";
                    CommandText += ",bookingElt.[TELREVEXKeyRoomListG]=?";
                    CommandText += ",bookingElt.[Flags1]='" + user.Flags1.ToString() + "'";
                    CommandText += ",bookingElt.[Flags2]='" + user.Flags2.ToString() + "'";
                    CommandText += ",bookingElt.[Param1]=?";
                    CommandText += ",bookingElt.[Param2]=?";
                    CommandText += ",bookingElt.[Param3]=?";
                    CommandText += ",bookingElt.[Param4]=?";
                    CommandText += ",bookingElt.[Param5]=?";
                    // The row is matched on Compteur, the identity column that
                    // TELREVEXBookingEltAddCE reads back into idBElt.
                    CommandText += " WHERE ((bookingElt.Compteur)=" + user.idBElt.ToString() + ");";
                    // The full statement is logged before it runs. Text values appear as ? marks,
                    // so bound values such as password do not reach the log.
                    TELREVEX.AjouteDebug("TELREVEXBookingEltUpdate:" + CommandText);
                    SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                    // Thirteen positional values follow the statement's ? order: filename,
                    // Description, url, user, password, logo, the two key columns, then Param1 to
                    // Param5.
                    myCmd.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;
                    myCmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.Description;
                    myCmd.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url;
                    myCmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    myCmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    myCmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                    myCmd.Parameters.Add("@TELREVEXKeyID", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyID;
                    myCmd.Parameters.Add("@TELREVEXKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyRoomListG;
                    myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TELREVEX.AjouteDebug("TELREVEXBookingEltUpdate: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("TELREVEXBookingEltUpdate: duration of SQL: " + Duration.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes the bookingEltDirList rows for one booking element and one dirType on a
        /// connection the caller must already have opened. It does not open, close or catch
        /// anything, so errors reach the caller.
        /// </summary>
        public void TELREVEXBookingEltDelete1CE(ref SqlCeConnection myConnection, int id, int dirType)
        {
            string CommandText;

            // Both filters must match, so other dirType values for the same booking element are
            // kept.
            CommandText = "DELETE FROM bookingEltDirList WHERE ((bookingEltDirList.idBElt)=" + id.ToString() + ") AND ((bookingEltDirList.dirType)=" + dirType.ToString() + ");";
            SqlCeCommand myCmd = new SqlCeCommand(CommandText);
            myCmd.Connection = myConnection;
            // The connection passed by ref is used but never reassigned, so the caller's variable
            // is unchanged.
            myCmd.ExecuteNonQuery();
        }
       
        /// <summary>
        /// Opens a connection, runs TELREVEXBookingEltDelete1CE on it and then closes it. Only
        /// bookingEltDirList rows are removed; the bookingElt row and its Site rows stay in place.
        /// </summary>
        public void TELREVEXBookingEltDeleteCE(int id, int dirType)
        {
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The helper runs on the connection opened just above, which satisfies its
                    // need for an open connection.
                    TELREVEXBookingEltDelete1CE(ref myConnection, id, dirType);
                }
            }
            catch (Exception ex)
            {
                // Errors from the helper end up here and are stored without logging.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("TELREVEXDashboardDelete: duration of SQL: " + Duration.ToString() + "ms");
            }
        }
        
        /// <summary>
        /// Inserts a new bookingElt row under company_ID and stores the new identity in
        /// user.idBElt. If the insert succeeds and user has Batiments, it continues to
        /// BatimentAddAllCE, which stores the Site rows and then the rooms. Each stage uses its own
        /// connection with no shared transaction, so a failure in a later stage keeps rows written
        /// by earlier ones.
        /// </summary>
        public void TELREVEXBookingEltAddCE(TELREVEXBookingElt user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int Debut = System.Environment.TickCount & Int32.MaxValue;
            bool inserted = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string CommandText = "INSERT INTO bookingElt([company_ID],[filename],[mode],[mode1],[Description],[nbreJours],[nbreJours1],[url],[user],[password],[logoID],[logo],[calendarNum],[TELREVEXKeyID],[TELREVEXKeyRoomListG],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The company comes from the argument, not from user.company_ID, and the
                    // object's company_ID field is not updated.
                    CommandText += "'" + company_ID.ToString() + "',";
                    CommandText += "?,";
                    // Integer fields are inlined as quoted text, while the nine text columns and
                    // five Params are bound through the ? markers in column order.
                    CommandText += "'" + user.mode.ToString() + "',";
                    CommandText += "'" + user.mode1.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "'" + user.nbreJours.ToString() + "',";
                    CommandText += "'" + user.nbreJours1.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "'" + user.logoID.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "'" + user.calendarNum.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "'" + user.Flags1.ToString() + "',";
                    CommandText += "'" + user.Flags2.ToString() + "',";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?,";
                    CommandText += "?);";
                    SqlCeCommand myCmd = new SqlCeCommand(CommandText);
                    myCmd.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user.filename;
                    myCmd.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.Description;
                    myCmd.Parameters.Add("@url", SqlDbType.NVarChar, 255).Value = user.url;
                    myCmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user.user;
                    myCmd.Parameters.Add("@password", SqlDbType.NVarChar, 255).Value = user.password;
                    myCmd.Parameters.Add("@logo", SqlDbType.NVarChar, 255).Value = user.logo;
                    myCmd.Parameters.Add("@TELREVEXKeyID", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyID;
                    myCmd.Parameters.Add("@TELREVEXKeyRoomListG", SqlDbType.NVarChar, 255).Value = user.TELREVEXKeyRoomListG;
                    myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();

                    CommandText = "Select @@Identity";
                    myCmd.CommandText = CommandText;
                    // The new key is needed before the Batiments are saved, because
                    // BatimentAddAllCE copies idBElt into each one's bookingElt.
                    user.idBElt = Convert.ToInt32(myCmd.ExecuteScalar());
                    myCmd.Dispose();
                    // Set only after the identity is read, so a failed insert or identity read
                    // skips the Batiment stage.
                    inserted = true;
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
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration)
            {
                int Duration = (System.Environment.TickCount & Int32.MaxValue) - Debut;
                TELREVEX.AjouteDebug("TELREVEXDashboardAdd: duration of SQL: " + Duration.ToString() + "ms");
            }
            if (inserted)
            {
                // A null or empty Batiments list ends the cascade here, so BatimentAddAllCE is
                // reached only with at least one Batiment.
                if (user.Batiments != null)
                {
                    if (user.Batiments.Count > 0)
                        BatimentAddAllCE(user);

                }
            }
        }
        #endregion

        #endregion
    }

}
