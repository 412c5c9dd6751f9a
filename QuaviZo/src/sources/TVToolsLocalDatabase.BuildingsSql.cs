/*
 * Reads and writes building data in a SQL Server database: sites (the Site table), IPX800 rows,
 * and room statistics (roomStats). Read methods build entity objects by reading reader columns by
 * position. Each failure is caught, its message is stored in the shared error field, and most
 * failures are also logged through AjouteDebugSQL, so callers see a 0, false or partial result
 * instead of an exception. Most public methods open and close their own connection; the SQL1
 * variants and the overloads that take a SqlConnection run on a connection the caller has already
 * opened. getBatimentSQL reads sites, then loads each site's IPX800s, sensors, rooms and floors
 * after its own connection is closed, and links rooms to sensors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one IPX800 row on the caller's connection, which must already be open because
        /// this method never opens it. On success it writes the new identity into user.id and
        /// returns it. On any failure it returns 0 and leaves the message in error, so 0 is the
        /// failure signal and never a valid new id.
        /// </summary>
        public int IPX800AddSQL(SqlConnection myConnection, IPX800 user)
        {
            string req;
            SqlCommand myCommand;
            int retour = 0;
            try
            {
                req = "INSERT INTO IPX800([name],[batimentId],[Description],[Flags1],[Flags2],[Param1],[Param2],[Param3],[Param4],[Param5])" +
                    " VALUES (@name,@batimentId,@description,@Flags1,@Flags2,@Param1,@Param2,@Param3,@Param4,@Param5);";
                AjouteDebugSQL("IPX800AddSql:" + req);
                myCommand = new SqlCommand(req);
                // Null strings are replaced by an empty string, so these columns receive '' rather
                // than NULL.
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                myCommand.Parameters.Add("@batimentId", SqlDbType.Int).Value = user.batimentId;
                myCommand.Parameters.Add("@description", SqlDbType.NVarChar, 255).Value = user.description ?? "";
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                // A size of -1 maps the parameter to nvarchar(max), so the Param strings are not
                // cut to a fixed length, unlike name and description, which are limited to 255.
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                // The same command object is reused on the same connection, so @@Identity returns
                // the identity generated by the INSERT just executed in that session.
                req = "Select @@Identity";
                myCommand.CommandText = req;
                user.id = Convert.ToInt32(myCommand.ExecuteScalar());
                myCommand.Dispose();
                retour = user.id;
            }
            catch (Exception e)
            {
                // If the INSERT succeeded but the identity query failed, the row still exists even
                // though the method returns 0.
                error = e.Message;
                AjouteDebugSQL("IPX800AddSql: error:" + error);
                retour = 0;
            }

            return retour;

        }
        /// <summary>
        /// Returns every roomStats row, or only the rows whose evId equals eventId when eventId is
        /// not empty. It uses the read connection string. On failure the list holds whatever rows
        /// were read before the error, and may be empty.
        /// </summary>
        public List<RoomStat> getRoomStatAllSQL(string eventId="")
        {
            List<RoomStat> laRoomStat = new List<RoomStat>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string req = "SELECT * FROM roomStats;";
                    // A null eventId is not equal to "", so it takes this filtered branch, and the
                    // ?? below sends '' as the parameter. A null therefore matches only rows whose
                    // evId is an empty string, not all rows.
                    if (eventId != "")
                    {
                        req = "SELECT * FROM roomStats WHERE roomStats.evId=@evId;";
                    }
                    SqlCommand myCommand = new SqlCommand(req);
                    myCommand.Connection = myConnection;
                    if (eventId != "") myCommand.Parameters.Add("@evId", SqlDbType.NVarChar, -1).Value = eventId ?? "";
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        RoomStat cptr = new RoomStat();
                        // Columns are read by ordinal, so this mapping depends on the physical
                        // column order of roomStats: 0 id, 1 roomID, 2 startDate, 3 endDate, up to
                        // 13 evId. A NULL column leaves the RoomStat field at its default value.
                        if (!myReader.IsDBNull(0)) cptr.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) cptr.roomID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) cptr.startDate = myReader.GetDateTime(2);
                        if (!myReader.IsDBNull(3)) cptr.endDate = myReader.GetDateTime(3);
                        if (!myReader.IsDBNull(4)) cptr.hdeb = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) cptr.hfin = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) cptr.jour = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) cptr.jourM = myReader.GetInt32(7);
                        if (!myReader.IsDBNull(8)) cptr.title = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) cptr.author = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) cptr.authorId = myReader.GetInt32(10);
                        if (!myReader.IsDBNull(11)) cptr.batId = myReader.GetInt32(11);
                        if (!myReader.IsDBNull(12)) cptr.solId = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) cptr.eventId = myReader.GetString(13);

                        laRoomStat.Add(cptr);
                    }
                    // The reader is closed before the finally block closes the connection. A
                    // failure inside the loop skips this step, and the reader is then released
                    // only when the connection closes.
                    myReader.Close();
                    myReader.Dispose();

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // No rethrow happens here: the caller gets the partially filled list and must
                // check error to tell an empty result from a failure.
                error = e.Message;
                AjouteDebugSQL("getRoomStatSQL: error:" + error);
            }
            finally
            {
                // Runs on every path, so the connection is always released even when Open or the
                // query throws.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();

                    myConnection.Dispose();
                }
            }
            return laRoomStat;
        }
        /// <summary>
        /// Returns the roomStats rows for one room whose whole span lies inside the window. For
        /// example, with startTime 08:00 and endTime 18:00, a row from 09:00 to 10:00 is returned,
        /// but a row from 07:30 to 09:00 is not, because its start is before the window. Failures
        /// are handled the same way as in getRoomStatAllSQL.
        /// </summary>
        public List<RoomStat> getRoomStatSQL(int idRoom, DateTime startTime, DateTime endTime)
        {
            List<RoomStat> laRoomStat = new List<RoomStat>();
            SqlConnection myConnection = null;
            AjouteDebugSQL("getRoomStatSQL");
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Both bounds are inclusive: startDate must be at or after @startDate and
                    // endDate at or before @endDate, so a row that exactly fills the window is
                    // included.
                    string req = "SELECT * FROM roomStats" +
                        " WHERE ( ((roomStats.roomID)=@idRoom) AND (roomStats.startDate>=@startDate) AND (roomStats.endDate<=@endDate) );";
                    SqlCommand myCommand = new SqlCommand(req);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@idRoom", SqlDbType.Int).Value = idRoom;
                    myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startTime;
                    myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endTime;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        RoomStat cptr = new RoomStat();
                        if (!myReader.IsDBNull(0)) cptr.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) cptr.roomID = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) cptr.startDate = myReader.GetDateTime(2);
                        if (!myReader.IsDBNull(3)) cptr.endDate = myReader.GetDateTime(3);
                        if (!myReader.IsDBNull(4)) cptr.hdeb = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) cptr.hfin = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) cptr.jour = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) cptr.jourM = myReader.GetInt32(7);
                        if (!myReader.IsDBNull(8)) cptr.title = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) cptr.author = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) cptr.authorId = myReader.GetInt32(10);
                        if (!myReader.IsDBNull(11)) cptr.batId = myReader.GetInt32(11);
                        if (!myReader.IsDBNull(12)) cptr.solId = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) cptr.eventId = myReader.GetString(13);

                        laRoomStat.Add(cptr);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getRoomStatSQL: error:" + error);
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
            return laRoomStat;
        }
        /// <summary>
        /// Saves each RoomStat in the list on one connection opened with the write connection
        /// string. A row with id 0 is inserted and an existing row is updated. No transaction is
        /// used, so each statement commits on its own.
        /// </summary>
        public bool RoomStatsUpdateSQL(List<RoomStat> lrs)
        {
            SqlConnection myConnection = null;
            bool fonctionne = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null or empty list opens and closes a connection without running any
                    // statement, and the method returns false.
                    if (lrs != null && lrs.Count > 0)
                    {
                        for (int i = 0; i < lrs.Count; i++)
                        {
                            RoomStat rs = lrs[i];
                            // id 0 marks a row that has never been stored. After the insert, its
                            // id is set, so saving the same list again updates the row instead of
                            // inserting it a second time.
                            if (rs.id == 0)
                            {
                                // insert
                                string req = "INSERT INTO roomStats([roomID],[startDate],[endDate],[hdeb],[hfin],[jour],[jourM],[title],[author],[authorId],[batId],[solId],[evId])" +
                                    " VALUES (@roomID,@startDate,@endDate,@hdeb,@hfin,@jour,@jourM,@title,@author,@authorId,@batId,@solId,@evId);";
                                SqlCommand cmd = new SqlCommand(req);
                                cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = rs.roomID;
                                cmd.Parameters.Add("@startDate", SqlDbType.DateTime).Value = rs.startDate;
                                cmd.Parameters.Add("@endDate", SqlDbType.DateTime).Value = rs.endDate;
                                cmd.Parameters.Add("@hdeb", SqlDbType.Int).Value = rs.hdeb;
                                cmd.Parameters.Add("@hfin", SqlDbType.Int).Value = rs.hfin;
                                cmd.Parameters.Add("@jour", SqlDbType.Int).Value = rs.jour;
                                cmd.Parameters.Add("@jourM", SqlDbType.Int).Value = rs.jourM;
                                cmd.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = rs.title ?? "";
                                cmd.Parameters.Add("@author", SqlDbType.NVarChar, 255).Value = rs.author ?? "";
                                cmd.Parameters.Add("@authorId", SqlDbType.Int).Value = rs.authorId;
                                cmd.Parameters.Add("@batId", SqlDbType.Int).Value = rs.batId;
                                cmd.Parameters.Add("@solId", SqlDbType.Int).Value = rs.solId;
                                cmd.Parameters.Add("@evId", SqlDbType.NVarChar, -1).Value = rs.eventId ?? "";
                                cmd.Connection = myConnection;
                                cmd.ExecuteNonQuery();
                                // Reading @@Identity on the same command and connection gives the
                                // key just generated, and it is written back into the caller's
                                // RoomStat object.
                                req = "Select @@Identity";
                                cmd.CommandText = req;
                                rs.id = Convert.ToInt32(cmd.ExecuteScalar());
                                cmd.Dispose();
                                // Only inserts set this flag. A list that holds only updates
                                // returns false even when every update succeeds, so the return
                                // value means "at least one row was inserted".
                                fonctionne = true;
                            }
                            else
                            {
                                // update
                                string req = "UPDATE roomStats SET roomStats.[roomID]=@roomID,roomStats.[startDate]=@startDate,roomStats.[endDate]=@endDate,roomStats.[hdeb]=@hdeb,roomStats.[hfin]=@hfin,roomStats.[jour]=@jour,roomStats.[jourM]=@jourM,roomStats.[title]=@title,roomStats.[author]=@author,roomStats.[authorId]=@authorId,roomStats.[batId]=@batId,roomStats.[solId]=@solId,roomStats.[evId]=@evId WHERE ((roomStats.compteur)=@id);";
                                // The update matches on the compteur column using rs.id, so id
                                // holds the value of that key column. All thirteen data columns
                                // are overwritten, and null strings become ''.
                                AjouteDebugSQL("RoomStatUpdate:" + req);
                                SqlCommand cmd = new SqlCommand(req);
                                cmd.Parameters.Add("@roomID", SqlDbType.Int).Value = rs.roomID;
                                cmd.Parameters.Add("@startDate", SqlDbType.DateTime).Value = rs.startDate;
                                cmd.Parameters.Add("@endDate", SqlDbType.DateTime).Value = rs.endDate;
                                cmd.Parameters.Add("@hdeb", SqlDbType.Int).Value = rs.hdeb;
                                cmd.Parameters.Add("@hfin", SqlDbType.Int).Value = rs.hfin;
                                cmd.Parameters.Add("@jour", SqlDbType.Int).Value = rs.jour;
                                cmd.Parameters.Add("@jourM", SqlDbType.Int).Value = rs.jourM;
                                cmd.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = rs.title ?? "";
                                cmd.Parameters.Add("@author", SqlDbType.NVarChar, 255).Value = rs.author ?? "";
                                cmd.Parameters.Add("@authorId", SqlDbType.Int).Value = rs.authorId;
                                cmd.Parameters.Add("@batId", SqlDbType.Int).Value = rs.batId;
                                cmd.Parameters.Add("@solId", SqlDbType.Int).Value = rs.solId;
                                cmd.Parameters.Add("@evId", SqlDbType.NVarChar, -1).Value = rs.eventId ?? "";
                                cmd.Parameters.Add("@id", SqlDbType.Int).Value = rs.id;
                                cmd.Connection = myConnection;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop. Rows saved earlier stay saved, the rest are
                // skipped, and the method returns whatever value the flag had reached.
                error = e.Message;
                AjouteDebugSQL("RoomStatsUpdateSQL: error:" + error);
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
            return fonctionne;
        }
        /// <summary>
        /// Deletes roomStats rows on the write connection string. Failures are stored in error but,
        /// unlike the read methods, they are not logged.
        /// </summary>
        public void RoomStatDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The parameter is compared with roomID, not with compteur, so every stat row
                    // of the room whose id is passed is removed, and zero rows is a valid outcome.
                    string req = "DELETE FROM roomStats WHERE (((roomStats.roomID)=@id));";
                    SqlCommand cmd = new SqlCommand(req);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                // Only the message is kept; no AjouteDebugSQL call is made here.
                error = e.Message;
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
        /// Deletes every row of roomStats in one statement, with no filter. Failures only set
        /// error.
        /// </summary>
        public void RoomStatClearSQL()
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string req = "DELETE FROM roomStats;";
                    SqlCommand cmd = new SqlCommand(req);
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
        /// Loads sites together with their related data. With mode 0, bookingElt selects every Site
        /// row whose bookingElt matches, sorted by name. With any other mode, it is the site's
        /// compteur key, giving at most one site. Resources are loaded on the same connection;
        /// IPX800s, sensors, rooms and floors are loaded afterwards, and rooms are linked to their
        /// sensors.
        /// </summary>
        public List<Batiment> getBatimentSQL(int bookingElt, int mode)
        {
            List<Batiment> myBatiment = new List<Batiment>();
            SqlConnection myConnection = null;
            bool fonctsql = false;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string req;
                    // The same parameter name @bookingElt is bound in both queries, so one
                    // parameter line serves both modes.
                    if (mode == 0)
                        req = "SELECT * FROM Site WHERE ((Site.bookingElt)=@bookingElt) ORDER BY Site.name;";
                    else
                        req = "SELECT * FROM Site WHERE ((Site.compteur)=@bookingElt);";
                    SqlCommand myCommand = new SqlCommand(req);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@bookingElt", SqlDbType.Int).Value = bookingElt;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        Batiment bat = new Batiment();
                        // Site columns are read by ordinal: 0 compteur into id, 1 bookingElt, 2
                        // name, 3 description, up to 14 lastModifiedEvent. Any change to the
                        // table's column order changes what lands in each field.
                        if (!myReader.IsDBNull(0)) bat.id = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) bat.bookingElt = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) bat.name = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) bat.description = myReader.GetString(3);
                        if (!myReader.IsDBNull(4)) bat.Flags1 = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) bat.Flags2 = myReader.GetInt32(5);
                        if (!myReader.IsDBNull(6)) bat.Param1 = myReader.GetString(6);
                        if (!myReader.IsDBNull(7)) bat.Param2 = myReader.GetString(7);
                        if (!myReader.IsDBNull(8)) bat.Param3 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) bat.Param4 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) bat.Param5 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11)) bat.capteurLastModified = myReader.GetDateTime(11);
                        if (!myReader.IsDBNull(12)) bat.ubeeState = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) bat.ubeeStateLastModified = myReader.GetDateTime(13);
                        if (!myReader.IsDBNull(14)) bat.lastModifiedEvent = myReader.GetDateTime(14);
                        myBatiment.Add(bat);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();

                    if (myBatiment != null && myBatiment.Count > 0)
                    {
                        for (int i = 0; i < myBatiment.Count; i++)
                        {
                            // The reader has been closed above, so this call can reuse the
                            // still-open connection for each site's resources.
                            myBatiment[i].ressources = getressourcesSQL(myConnection, myBatiment[i].id, 2, 0);
                        }
                    }


                    // Set only when every step on the connection succeeded. Because an exception
                    // skips it, the related data below is not loaded for a partial site list.
                    fonctsql = true;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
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
            // hors connection pour eviter les connects imbriquees
            if (fonctsql)
            {
                // These loaders receive only an id, not this connection, so they run after it is
                // closed, as the existing comment above says. That way only one connection from
                // this method is open at a time.
                if (myBatiment != null && myBatiment.Count > 0)
                {
                    for (int i = 0; i < myBatiment.Count; i++)
                    {
                        myBatiment[i].IPX800s = getIPX800SQL(myBatiment[i].id, 0);
                        myBatiment[i].capteurs = getCapteursSQL(myBatiment[i].id, 0);
                        // Each room records the bookingElt argument. In a mode other than 0 that
                        // argument is the site's compteur, not a booking element.
                        myBatiment[i].Rooms = getRoomSQL(myBatiment[i].id, 0);
                        if (myBatiment[i].Rooms != null && myBatiment[i].Rooms.Count > 0)
                        {
                            for (int n = 0; n < myBatiment[i].Rooms.Count; n++)
                            {
                                myBatiment[i].Rooms[n].idBElt = bookingElt;
                            }
                        }
                        myBatiment[i].Floors = getFloorsSQL(myBatiment[i].id, 0);
                        // Linking needs both sensors and rooms. When either list is null or empty,
                        // the rooms keep their sensor fields as loaded.
                        if (myBatiment[i].capteurs != null && myBatiment[i].capteurs.Count > 0 && myBatiment[i].Rooms != null && myBatiment[i].Rooms.Count > 0)
                        {
                            for (int k = 0; k < myBatiment[i].capteurs.Count; k++)
                            {
                                capteur cpt = myBatiment[i].capteurs[k];
                                // A sensor of ctype 0 or 21 is linked as the room's idCapteur only
                                // when it names a room (roomID not 0) and bit 1 of its Flags is
                                // set.
                                if (cpt.roomID != 0 && (cpt.ctype == 0 || cpt.ctype == 21))
                                {
                                    // Bit 1 is the value 2. For example, Flags 6 (binary 110)
                                    // passes and Flags 5 (binary 101) does not.
                                    bool occ = getBitFromValue(cpt.Flags, 1);
                                    if (occ == true)
                                    {
                                        for (int j = 0; j < myBatiment[i].Rooms.Count; j++)
                                        {
                                            Room r = myBatiment[i].Rooms[j];
                                            // Only the first room with a matching id is updated.
                                            // If several sensors qualify for the same room, the
                                            // one that comes last in the sensor list wins, because
                                            // each match overwrites the field.
                                            if (r.id == cpt.roomID)
                                            {
                                                r.idCapteur = cpt.id;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // A sensor of ctype 1 or 22 sets idCapteurLum without any Flags
                                // test or roomID-not-zero test, so a roomID of 0 links only to a
                                // room whose id is 0.
                                if (cpt.ctype == 1 || cpt.ctype == 22)
                                {
                                    for (int j = 0; j < myBatiment[i].Rooms.Count; j++)
                                    {
                                        Room r = myBatiment[i].Rooms[j];
                                        if (r.id == cpt.roomID)
                                        {
                                            r.idCapteurLum = cpt.id;
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return myBatiment;
        }
        /// <summary>
        /// Opens its own connection with the read connection string, then delegates to the SQL1
        /// variant. The SQL1 variant catches its own errors, so this catch sees only failures to
        /// create or open the connection.
        /// </summary>
        public void BatimentUpdateCapteurLastModifiedSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateCapteurLastModifiedSQL1(myConnection, id);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQ=" + error);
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
        /// Sets the site's capteurLastModified to the current local time on an already open
        /// connection. A site id that matches no row updates nothing and raises no error.
        /// </summary>
        public void BatimentUpdateCapteurLastModifiedSQL1(SqlConnection myConnection, int id)
        {
            try
            {
                string req;
                req = "UPDATE Site SET Site.[capteurLastModified]=@maDate WHERE ((Site.compteur)=@id);";
                SqlCommand myCommand = new SqlCommand(req);
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                // DateTime.Now is the local clock of the machine running this code, not the
                // database server time.
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Wrapper that opens a connection and runs IPX800UpdateLastModifiedSQL1, then always
        /// closes it. Errors come back only through the error field.
        /// </summary>
        public void IPX800UpdateLastModifiedSQL(int id, int com)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    IPX800UpdateLastModifiedSQL1(myConnection, id, com);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateLastModifiedSQL=" + error);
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
        /// Stores com in the IPX800 row's state column and stamps stateLastModified with the local
        /// time. Both values are written together in one statement.
        /// </summary>
        public void IPX800UpdateLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {
            try
            {
                string req;

                // The row is selected through its compteur key column, which holds the id passed
                // in.
                req = "UPDATE IPX800 SET IPX800.[stateLastModified]=@maDate,IPX800.[state]=@com WHERE ((IPX800.compteur)=@id);";
                SqlCommand myCommand = new SqlCommand(req);
                myCommand.Parameters.Add("@com", SqlDbType.Int).Value = com;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800UpdateLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Wrapper that opens a connection and writes the four input/output values through
        /// IPX800ValsLastModifiedSQL1.
        /// </summary>
        public void IPX800ValsLastModifiedSQL(int id, int i1, int i2, int o1, int o2)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    IPX800ValsLastModifiedSQL1(myConnection, id, i1, i2, o1, o2);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800ValsLastModifiedSQL=" + error);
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
        /// Overwrites the two input and two output columns of one IPX800 row in a single statement
        /// and stamps valsLastModified with the local time.
        /// </summary>
        public void IPX800ValsLastModifiedSQL1(SqlConnection myConnection, int id, int i1, int i2, int o1, int o2)
        {
            try
            {
                string req;

                // The column names intput1 and intput2 are spelled as they exist in the table; the
                // statement fails if they do not match the schema.
                req = "UPDATE IPX800 SET IPX800.[valsLastModified]=@maDate,IPX800.[intput1]=@i1,IPX800.[intput2]=@i2,IPX800.[output1]=@o1,IPX800.[output2]=@o2 WHERE ((IPX800.compteur)=@id);";
                SqlCommand myCommand = new SqlCommand(req);
                myCommand.Parameters.Add("@i1", SqlDbType.Int).Value = i1;
                myCommand.Parameters.Add("@i2", SqlDbType.Int).Value = i2;
                myCommand.Parameters.Add("@o1", SqlDbType.Int).Value = o1;
                myCommand.Parameters.Add("@o2", SqlDbType.Int).Value = o2;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("IPX800ValsLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Wrapper that opens a connection and stores com as the site's ubeeState through
        /// BatimentUpdateUbeeLastModifiedSQL1.
        /// </summary>
        public void BatimentUpdateUbeeLastModifiedSQL(int id, int com)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateUbeeLastModifiedSQL1(myConnection, id, com);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL=" + error);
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
        /// Writes ubeeState and its ubeeStateLastModified time for one Site row, selected by
        /// compteur, on the caller's open connection.
        /// </summary>
        public void BatimentUpdateUbeeLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {
            try
            {
                string req;

                req = "UPDATE Site SET Site.[ubeeStateLastModified]=@maDate,Site.[ubeeState]=@com WHERE ((Site.compteur)=@id);";
                SqlCommand myCommand = new SqlCommand(req);
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@com", SqlDbType.Int).Value = com;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Sets only the site's lastModifiedEvent to the local time. It opens its own connection
        /// and has no SQL1 variant, even though the log text names one.
        /// </summary>
        public void BatimentUpdateLastModifiedEventSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string req = "UPDATE Site SET Site.[lastModifiedEvent]=@maDate WHERE ((Site.compteur)=@compteur);";
                    SqlCommand cmd = new SqlCommand(req);
                    cmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateLastModifiedEventSQL1" + error);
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
        /// Wrapper that opens a connection and writes only Param5 through BatimentUpdateParam5SQL1.
        /// </summary>
        public void BatimentUpdateParam5SQL(int id, string Param5)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateParam5SQL1(myConnection, id, Param5);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateParam5SQL=" + error);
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
        /// Updates the single Param5 column of one site. This is the only method here that writes
        /// Param5 for a site, because BatimentUpdateSQL leaves that column unchanged.
        /// </summary>
        public void BatimentUpdateParam5SQL1(SqlConnection myConnection, int id, string Param5)
        {
            try
            {
                string req = "UPDATE Site SET Site.[Param5]=@Param5 WHERE ((Site.compteur)=@compteur);";
                SqlCommand cmd = new SqlCommand(req);
                // A null value is stored as '', never as NULL, and nvarchar(max) allows a string
                // of any length.
                cmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = Param5 ?? "";
                cmd.Parameters.Add("@compteur", SqlDbType.Int).Value = id;
                cmd.Connection = myConnection;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateParam5SQL1" + error);
            }
        }
        /// <summary>
        /// Tests a bit by its index, despite the parameter name. The mask is 1 shifted left by
        /// numByte, so numByte 1 gives mask 2, and val 3 returns true while val 4 returns false.
        /// For an index outside 0 to 31, C# uses only the low five bits of the shift count, so 33
        /// acts like 1.
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int msk = 1 << numByte;
            if ((val & msk) != 0) return true;
            return false;
        }
        /// <summary>
        /// Wrapper that opens a connection for the BatimentUpdateSQL overload below. The shared log
        /// text means failures here appear under the getBatimentCE label.
        /// </summary>
        public void BatimentUpdateSQL(Batiment user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    BatimentUpdateSQL(myConnection, user);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);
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
        /// Writes a site's editable columns and then its resources, both on the caller's
        /// connection. Failures in either step are caught here, so the caller is never told about
        /// them except through error.
        /// </summary>
        public void BatimentUpdateSQL(SqlConnection myConnection, Batiment user)
        {
            try
            {
                // The three steps run in a fixed order: metArgument, then lastModified is set to
                // now, then faitArgument. The Param values sent below are read only after
                // faitArgument returns.
                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();
                string req;
                // Columns written are name, Description, Flags1, Flags2, Param1 to Param4 and
                // lastModifiedEvent. Param5, bookingElt, the ubee state and capteurLastModified
                // are left unchanged.
                req = "UPDATE Site SET Site.[name]=@name,Site.[Description]=@Description,Site.[Flags1]=@Flags1,Site.[Flags2]=@Flags2,Site.[Param1]=@Param1,Site.[Param2]=@Param2,Site.[Param3]=@Param3,Site.[Param4]=@Param4,Site.[lastModifiedEvent]=@maDate WHERE ((Site.compteur)=@id);";
                AjouteDebugSQL("BatimentUpdateSQL:" + req);
                // The full Param1 text is written to the debug log on every call.
                AjouteDebugSQL("BatimentUpdateSQL Param1:" + user.Param1);
                SqlCommand myCommand = new SqlCommand(req);
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                // Description here is nvarchar(max), while name stays limited to 255 characters.
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = user.description ?? "";
                myCommand.Parameters.Add("@Flags1", SqlDbType.Int).Value = user.Flags1;
                myCommand.Parameters.Add("@Flags2", SqlDbType.Int).Value = user.Flags2;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                // This DateTime.Now is a separate call from the one assigned to user.lastModified,
                // so the stored lastModifiedEvent can differ slightly from the object's time.
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                myCommand.Parameters.Add("@id", SqlDbType.Int).Value = user.id;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                // Resources are updated only after the Site UPDATE succeeds. If the UPDATE throws,
                // control jumps to the catch and no resource is written.
                ressourcesUpdateAllSQL(myConnection, user);

            }
            catch (Exception e)
            {
                // One catch covers both the Site update and the resource update, so the message
                // alone does not tell which step failed.
                error = e.Message;
                AjouteDebugSQL("BatimentUpdateSQL error:" + error);
            }
        }
    }



}
