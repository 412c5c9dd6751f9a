/*
 * Reads and writes room statistics and Site records in SQL Server through ADO.NET. Methods without
 * a connection parameter open their own from myConnectionStringRead or myConnectionString and
 * close and dispose it in a finally block. No exception leaves these methods: each catch copies
 * the message into the shared error field, and most also pass it to AjouteDebugSQL, so callers get
 * a partial or empty list, false, or nothing. The row readers map columns by position from SELECT
 * *, so they depend on the table's column order. getBatimentSQL builds a site graph in two phases,
 * one on its own open connection and one after closing it, then links capteurs to rooms.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TVTScheduler;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase 
    {

        /// <summary>
        /// Returns every roomStats row, or only those whose evId equals eventId when eventId is
        /// non-empty. Because the empty string means no filter, rows stored with an empty evId
        /// cannot be fetched on their own here; RoomStatsUpdateSQL stores "" for a null eventId. On
        /// an exception the list holds the rows read before the failure, and the message is left in
        /// error.
        /// </summary>
        public List<RoomStat> getRoomStatAllSQL(string eventId = "")
        {
            List<RoomStat> lrs = new List<RoomStat>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A null eventId is not equal to "", so it takes the filtered branch and
                    // yields an empty list rather than every row.
                    string myExecuteQueryString = "SELECT * FROM roomStats;";
                    if (eventId != "")
                    {
                        myExecuteQueryString = "SELECT * FROM roomStats WHERE roomStats.evId=@evId;";
                    }
                    SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                    myExecuteQuery.Connection = myConnection;
                    if (eventId != "")
                    {
                        // eventId goes in as a parameter, so quotes in its value need no escaping.
                        // The parameter is added only when the query text chosen above refers to
                        // it.
                        myExecuteQuery.Parameters.Add("@evId", System.Data.SqlDbType.NVarChar, 4000).Value = eventId;
                    }
                    SqlDataReader myExecuteReader = myExecuteQuery.ExecuteReader();
                    while (myExecuteReader.Read())
                    {
                        RoomStat rs = new RoomStat();
                        // Columns are read by ordinal: 0 id, 1 roomID, 2–3 dates, 4–7 integers,
                        // 8–9 strings, 10–12 integer ids, 13 evId. Reordering or inserting columns
                        // in roomStats shifts this mapping, and a type mismatch throws into the
                        // catch. A NULL column leaves that field as new RoomStat() set it.
                        if (!myExecuteReader.IsDBNull(0)) {rs.id = myExecuteReader.GetInt32(0); };
                        if (!myExecuteReader.IsDBNull(1)) { rs.roomID = myExecuteReader.GetInt32(1); };
                        if (!myExecuteReader.IsDBNull(2)) { rs.startDate = myExecuteReader.GetDateTime(2); };
                        if (!myExecuteReader.IsDBNull(3)) { rs.endDate = myExecuteReader.GetDateTime(3); };
                        if (!myExecuteReader.IsDBNull(4)) { rs.hdeb = myExecuteReader.GetInt32(4); };
                        if (!myExecuteReader.IsDBNull(5)) { rs.hfin = myExecuteReader.GetInt32(5); };
                        if (!myExecuteReader.IsDBNull(6)) { rs.jour = myExecuteReader.GetInt32(6); };
                        if (!myExecuteReader.IsDBNull(7)) { rs.jourM = myExecuteReader.GetInt32(7); };
                        if (!myExecuteReader.IsDBNull(8)) { rs.title = myExecuteReader.GetString(8); };
                        if (!myExecuteReader.IsDBNull(9)) { rs.author = myExecuteReader.GetString(9); };
                        if (!myExecuteReader.IsDBNull(10)) { rs.authorId = myExecuteReader.GetInt32(10); };
                        if (!myExecuteReader.IsDBNull(11)) { rs.batId = myExecuteReader.GetInt32(11); };
                        if (!myExecuteReader.IsDBNull(12)) { rs.solId = myExecuteReader.GetInt32(12); };
                        if (!myExecuteReader.IsDBNull(13)) { rs.eventId = myExecuteReader.GetString(13); };
                        lrs.Add(rs);
                    }
                    myExecuteReader.Close();
                    myExecuteReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The caller cannot tell an empty table from a failed query except through error,
                // and the next failing method here overwrites that field.
                error = ex.Message;
                AjouteDebugSQL("getRoomStatSQL: error:" + error);
            }
            finally
            {
                // Runs whether or not Open succeeded. State is tested because the object exists
                // even when Open threw, and Dispose is still needed to release it.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return lrs;
        }
        /// <summary>
        /// Returns the stats of room idRoom whose interval lies wholly inside the window: startDate
        /// on or after startTime and endDate on or before endTime. For a window of 08:00–12:00, a
        /// row of 09:00–10:00 is returned, but 07:30–09:00 and 11:00–12:30 are not, because each
        /// only overlaps the window. Rows map the same way as in getRoomStatAllSQL.
        /// </summary>
        public List<RoomStat> getRoomStatSQL(int idRoom,DateTime startTime,DateTime endTime)
        {
            List<RoomStat> lrs = new List<RoomStat>();
            SqlConnection myConnection = null;
            AjouteDebugSQL("getRoomStatSQL");
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // idRoom is an int, so the text spliced in is always a number. The dates are
                    // passed as DateTime parameters, so no string formatting or culture affects
                    // the comparison.
                    string myExecuteQueryString = "SELECT * FROM roomStats WHERE ( ((roomStats.roomID)=" + idRoom.ToString() + ") AND (roomStats.startDate>=@startDate) AND (roomStats.endDate<=@endDate) );";
                    SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                    myExecuteQuery.Connection = myConnection;
                    // Both bounds must fit SQL Server's datetime range, which starts in 1753.
                    // Passing DateTime.MinValue as an open lower bound throws on execution, so the
                    // method returns an empty list with the message in error.
                    myExecuteQuery.Parameters.Add("@startDate",System.Data.SqlDbType.DateTime).Value=startTime;
                    myExecuteQuery.Parameters.Add("@endDate", System.Data.SqlDbType.DateTime).Value = endTime;
                    SqlDataReader myExecuteReader = myExecuteQuery.ExecuteReader();
                    while (myExecuteReader.Read())
                    {
                        RoomStat rs = new RoomStat();
                        if (!myExecuteReader.IsDBNull(0)) {rs.id = myExecuteReader.GetInt32(0);}
                        if (!myExecuteReader.IsDBNull(1)) { rs.roomID = myExecuteReader.GetInt32(1); }
                        if (!myExecuteReader.IsDBNull(2)) { rs.startDate = myExecuteReader.GetDateTime(2);}
                        if (!myExecuteReader.IsDBNull(3)) { rs.endDate = myExecuteReader.GetDateTime(3); }
                        if (!myExecuteReader.IsDBNull(4)) { rs.hdeb = myExecuteReader.GetInt32(4); }
                        if (!myExecuteReader.IsDBNull(5)) { rs.hfin = myExecuteReader.GetInt32(5); }
                        if (!myExecuteReader.IsDBNull(6)) { rs.jour = myExecuteReader.GetInt32(6); }
                        if (!myExecuteReader.IsDBNull(7)) { rs.jourM = myExecuteReader.GetInt32(7); }
                        if (!myExecuteReader.IsDBNull(8)) { rs.title = myExecuteReader.GetString(8); }
                        if (!myExecuteReader.IsDBNull(9)) { rs.author = myExecuteReader.GetString(9); }
                        if (!myExecuteReader.IsDBNull(10)) { rs.authorId = myExecuteReader.GetInt32(10); }
                        if (!myExecuteReader.IsDBNull(11)) { rs.batId = myExecuteReader.GetInt32(11); }
                        if (!myExecuteReader.IsDBNull(12)) { rs.solId = myExecuteReader.GetInt32(12); }
                        if (!myExecuteReader.IsDBNull(13)) { rs.eventId = myExecuteReader.GetString(13); }
                        lrs.Add(rs);
                    }
                    myExecuteReader.Close();
                    myExecuteReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getRoomStatSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return lrs;
        }
        /// <summary>
        /// Saves each RoomStat in list order. An id of 0 means INSERT; any other id updates the row
        /// whose compteur equals that id. All items share one connection and no transaction is
        /// opened here. If an item throws, the loop stops: earlier items stay written and later
        /// ones are skipped. rep becomes true only after an insert, so a null list, an empty list,
        /// or a list of updates alone returns false.
        /// </summary>
        public bool RoomStatsUpdateSQL(List<RoomStat> lrs)
        {
            SqlConnection myConnection=null;
            bool rep = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if ((lrs != null) && (lrs.Count > 0))
                    {
                        for (int i=0;i<lrs.Count;i++)
                        {
                            RoomStat rs = lrs[i];
                            string myExecuteQueryString;
                            // The numeric fields are spliced in as quoted literals built from
                            // ints. Dates, title, author and evId go through parameters.
                            if (rs.id==0)
                            { myExecuteQueryString = "INSERT INTO roomStats([roomID],[startDate],[endDate],[hdeb],[hfin],[jour],[jourM],[title],[author],[authorId],[batId],[solId],[evId]) VALUES (";
                                myExecuteQueryString += "'" + rs.roomID.ToString() + "',";
                                myExecuteQueryString += "@startDate,";
                                myExecuteQueryString += "@endDate,";
                                myExecuteQueryString += "'" + rs.hdeb.ToString() + "',";
                                myExecuteQueryString += "'" + rs.hfin.ToString() + "',";
                                myExecuteQueryString += "'" + rs.jour.ToString() + "',";
                                myExecuteQueryString += "'" + rs.jourM.ToString() + "',";
                                myExecuteQueryString += "@title,";
                                myExecuteQueryString += "@author,";
                                myExecuteQueryString+="'" + rs.authorId.ToString() + "',";
                                myExecuteQueryString += "'" + rs.batId.ToString() + "',";
                                myExecuteQueryString += "'" + rs.solId.ToString() + "',";
                                myExecuteQueryString += "@evId);";

                                SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                                myExecuteQuery.Parameters.Add("@startDate", System.Data.SqlDbType.DateTime).Value = rs.startDate;
                                myExecuteQuery.Parameters.Add("@endDate", System.Data.SqlDbType.DateTime).Value = rs.endDate;
                                // title and author are assigned as they are. A null reference as a
                                // SqlParameter value counts as not supplied, so the command fails
                                // and ends the loop through the catch. Callers must set both
                                // fields to non-null strings, whereas evId is guarded with ??
                                // below.
                                myExecuteQuery.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = rs.title;
                                myExecuteQuery.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 255).Value = rs.author;
                                // A null eventId is stored as an empty string, not NULL, so rows
                                // written here never give NULL in column 13 to the readers.
                                myExecuteQuery.Parameters.Add("@evId",System.Data.SqlDbType.NVarChar,4000).Value = rs.eventId ?? "";
                                myExecuteQuery.Connection = myConnection;
                                myExecuteQuery.ExecuteNonQuery();
                                
                                // @@Identity is read with the same command on the same open
                                // connection immediately after the INSERT, because its value is
                                // scoped to that session. Run on another connection, it would not
                                // reflect this insert.
                                myExecuteQueryString = "Select @@Identity";
                                myExecuteQuery.CommandText = myExecuteQueryString;
                                // ExecuteScalar returns the identity as a decimal, which
                                // Convert.ToInt32 turns into an int; for example, 42m becomes 42
                                // and is stored in rs.id.
                                rs.id = Convert.ToInt32(myExecuteQuery.ExecuteScalar());
                                myExecuteQuery.Dispose();
                                rep = true;
                            }
                            else
                            {
                                // The UPDATE overwrites all thirteen data columns from rs, so any
                                // field the caller left at its default replaces the stored value.
                                // If no row's compteur matches rs.id, nothing changes and no error
                                // is raised.
                                myExecuteQueryString = "UPDATE roomStats SET ";
                                myExecuteQueryString += "roomStats.[roomID]='" + rs.roomID.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[startDate]=@startDate";
                                myExecuteQueryString += ",roomStats.[endDate]=@endDate";
                                myExecuteQueryString += ",roomStats.[hdeb]='" + rs.hdeb.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[hfin]='" + rs.hfin.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[jour]='" + rs.jour.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[jourM]='" + rs.jourM.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[title]=@title";
                                myExecuteQueryString += ",roomStats.[author]=@author";
                                myExecuteQueryString+= ",roomStats.[authorId]='" + rs.authorId.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[batId]='" + rs.batId.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[solId]='" + rs.solId.ToString() + "'";
                                myExecuteQueryString += ",roomStats.[evId]=@evId";
                                myExecuteQueryString += " WHERE ((roomStats.compteur)=" + rs.id.ToString() + ");";
                                // The logged text contains only parameter names such as @title,
                                // not their values.
                                AjouteDebugSQL("RoomStatUpdate:" + myExecuteQueryString);

                                SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);

                                myExecuteQuery.Parameters.Add("@startDate", System.Data.SqlDbType.DateTime).Value = rs.startDate;
                                myExecuteQuery.Parameters.Add("@endDate", System.Data.SqlDbType.DateTime).Value = rs.endDate;
                                myExecuteQuery.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 255).Value = rs.title;
                                myExecuteQuery.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 255).Value = rs.author;
                                myExecuteQuery.Parameters.Add("@evId", System.Data.SqlDbType.NVarChar, 4000).Value = rs.eventId ?? "";
                                myExecuteQuery.Connection = myConnection;
                                myExecuteQuery.ExecuteNonQuery();
                                myExecuteQuery.Dispose();
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, on insert or update, ends the loop here and returns whatever rep
                // held at that point.
                error = ex.Message;
                AjouteDebugSQL("RoomStatsUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return rep;
        }
        /// <summary>
        /// Deletes every roomStats row whose roomID equals the argument, not a single row by its
        /// own id, so all statistics for that room go at once. A failure is stored in error without
        /// a debug log entry.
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
                    string myExecuteQueryString = "DELETE FROM roomStats WHERE (((roomStats.roomID)=" + id.ToString() + "));";
                    SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                    myExecuteQuery.Connection = myConnection;
                    myExecuteQuery.ExecuteNonQuery();
                    myExecuteQuery.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Removes all rows of roomStats with no condition. Like RoomStatDeleteSQL, it reports
        /// failure only through the error field.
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
                    string myExecuteQueryString = "DELETE FROM roomStats;";
                    SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                    myExecuteQuery.Connection = myConnection;
                    myExecuteQuery.ExecuteNonQuery();
                    myExecuteQuery.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// In mode 0, returns every Site whose bookingElt equals the argument, ordered by name. In
        /// any other mode, the argument is matched against Site.compteur instead. Each site then
        /// gets its ressources, IPX800s, capteurs, Rooms and Floors, and its rooms are linked to
        /// capteurs.
        /// </summary>
        public List<Batiment> getBatimentSQL(int bookingElt, int mode)
        {
            List<Batiment> lb = new List<Batiment>();
            SqlConnection myConnection = null;
            // rep records that the Site query and the ressources loading finished without an
            // exception. The second loading phase runs only when rep is true, so after a failure
            // the sites already read come back without IPX800s, capteurs, Rooms or Floors.
            bool rep = false;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myExecuteQueryString;
                    if (mode == 0)
                    {
                        myExecuteQueryString = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingElt.ToString() + ") ORDER BY Site.name;";
                    }
                    else
                    {
                        myExecuteQueryString = "SELECT * FROM Site WHERE ((Site.compteur)=" + bookingElt.ToString() + ");";
                    }

                    SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                    myExecuteQuery.Connection = myConnection;
                    SqlDataReader myExecuteReader = myExecuteQuery.ExecuteReader();
                    while (myExecuteReader.Read())
                    {
                        Batiment b = new Batiment();
                        // Site columns 0–14 are mapped by ordinal, as in the room stats readers,
                        // so the table must keep this column order.
                        if (!myExecuteReader.IsDBNull(0)) { b.id = myExecuteReader.GetInt32(0); }
                        if (!myExecuteReader.IsDBNull(1)) { b.bookingElt = myExecuteReader.GetInt32(1); }
                        if (!myExecuteReader.IsDBNull(2)) { b.name = myExecuteReader.GetString(2); }
                        if (!myExecuteReader.IsDBNull(3)) { b.description = myExecuteReader.GetString(3); }
                        if (!myExecuteReader.IsDBNull(4)) { b.Flags1 = myExecuteReader.GetInt32(4); }
                        if (!myExecuteReader.IsDBNull(5)) { b.Flags2 = myExecuteReader.GetInt32(5); }
                        if (!myExecuteReader.IsDBNull(6)) { b.Param1 = myExecuteReader.GetString(6); }
                        if (!myExecuteReader.IsDBNull(7)) { b.Param2 = myExecuteReader.GetString(7); }
                        if (!myExecuteReader.IsDBNull(8)) { b.Param3 = myExecuteReader.GetString(8); }
                        if (!myExecuteReader.IsDBNull(9)) { b.Param4 = myExecuteReader.GetString(9); }
                        if (!myExecuteReader.IsDBNull(10)) { b.Param5 = myExecuteReader.GetString(10); }
                        if (!myExecuteReader.IsDBNull(11)) { b.capteurLastModified = myExecuteReader.GetDateTime(11); }
                        if (!myExecuteReader.IsDBNull(12)) { b.ubeeState = myExecuteReader.GetInt32(12); }
                        if (!myExecuteReader.IsDBNull(13)) { b.ubeeStateLastModified = myExecuteReader.GetDateTime(13); }
                        if (!myExecuteReader.IsDBNull(14)) { b.lastModifiedEvent = myExecuteReader.GetDateTime(14); }
                        lb.Add(b);
                    }
                    myExecuteReader.Close();
                    myExecuteReader.Dispose();
                    // The reader has been closed first, because a connection without multiple
                    // active result sets enabled serves only one open reader at a time.
                    if (lb != null && lb.Count > 0)
                    {
                        for (int i = 0; i < lb.Count;i++)
                        {
                            // getressourcesSQL receives the connection that is still open, so the
                            // ressources load inside this connection's lifetime, before the
                            // finally block closes it.
                            lb[i].ressources = getressourcesSQL(myConnection, lb[i].id, 2, 0);
                        }
                    }
                    rep = true;
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getBatimentCE: error=" + error);

            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // This phase runs after the connection has been closed. getIPX800SQL, getCapteursSQL,
            // getRoomSQL and getFloorsSQL receive no connection argument.
            if (rep == true)
            {
                if ((lb!=null) && (lb.Count > 0))
                {
                    for (int i = 0; i < lb.Count;i++)
                    {
                        lb[i].IPX800s = getIPX800SQL(lb[i].id, 0);
                        lb[i].capteurs = getCapteursSQL(lb[i].id, 0);
                        lb[i].Rooms = getRoomSQL(lb[i].id, 0);
                        if ((lb[i].Rooms != null) && (lb[i].Rooms.Count > 0))
                        { 
                            for (int j = 0; j < lb[i].Rooms.Count; j++)
                            {
                                // Every room gets the bookingElt argument as idBElt. In mode 1
                                // that argument is a Site compteur value, not a bookingElt value.
                                lb[i].Rooms[j].idBElt = bookingElt;
                            }
                        }
                        lb[i].Floors = getFloorsSQL(lb[i].id, 0);
                        // Linking needs both lists to be non-empty. For each capteur, the first
                        // room with a matching id is assigned. When several capteurs of the same
                        // group name the same room, the later one in the list wins.
                        if ((lb[i].capteurs != null) && (lb[i].capteurs.Count > 0) && (lb[i].Rooms != null) && (lb[i].Rooms.Count > 0))
                        {
                            for (int j = 0; j < lb[i].capteurs.Count;j++)
                            {
                                capteur capt = lb[i].capteurs[j];
                                if (capt.roomID != 0)
                                {
                                    // Types 0 and 21 set room.idCapteur only when roomID is
                                    // non-zero and getBitFromValue reports bit 1 of Flags as set.
                                    // A capteur of these types without that bit links to no room.
                                    if ((capt.ctype==0)|| (capt.ctype == 21))
                                    {
                                        if (getBitFromValue(capt.Flags,1))
                                        {
                                            for (int k = 0; k < lb[i].Rooms.Count; k++)
                                            {
                                                Room room = lb[i].Rooms[k];
                                                if (room.id == capt.roomID)
                                                {
                                                    room.idCapteur = capt.id;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // This test sits outside the roomID != 0 check and has no flag
                                // test. A type 1 or 22 capteur with roomID 0 is therefore linked,
                                // through idCapteurLum, to a room whose id is 0 if one exists.
                                if ((capt.ctype == 1)||(capt.ctype==22)) 
                                {
                                    for (int k = 0; k < lb[i].Rooms.Count; k++)
                                    {
                                        Room room = lb[i].Rooms[k];
                                        if (room.id == capt.roomID)
                                        {
                                            room.idCapteurLum = capt.id;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return lb;
        }



        /// <summary>
        /// Stamps Site.capteurLastModified for the site whose compteur is id. The catch here mostly
        /// sees connection failures, because BatimentUpdateCapteurLastModifiedSQL1 catches its own
        /// errors.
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
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQ=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Expects myConnection to be open already and neither opens nor closes it, so a caller can
        /// run several updates on one connection. DateTime.Now stores the machine's local time, not
        /// UTC. If no Site has that compteur, nothing changes and nothing is reported.
        /// </summary>
        public void BatimentUpdateCapteurLastModifiedSQL1(SqlConnection myConnection, int id)
        {

            try
            {
                string myExecuteQueryString = "UPDATE Site SET Site.[capteurLastModified]=@maDate" +
                " WHERE ((Site.compteur)=" + id.ToString() + ");";
                SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                myExecuteQuery.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myExecuteQuery.Connection = myConnection;
                myExecuteQuery.ExecuteNonQuery();
                myExecuteQuery.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("BatimentUpdateCapteurLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Opens a connection and runs IPX800UpdateLastModifiedSQL1 on it. That call records com as
        /// the state of the IPX800 row with compteur id.
        /// </summary>
        public void IPX800UpdateLastModifiedSQL(int id,int com)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    IPX800UpdateLastModifiedSQL1(myConnection, id,com);
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("IPX800UpdateLastModifiedSQL=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// One UPDATE writes state and stateLastModified, so the two columns change together or not
        /// at all. com and id are ints, so the spliced text is always a number.
        /// </summary>
        public void IPX800UpdateLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {

            try
            {
                string myExecuteQueryString = "UPDATE IPX800 SET IPX800.[stateLastModified]=@maDate,IPX800.[state] = '"+com.ToString()+"'" +
                " WHERE ((IPX800.compteur)=" + id.ToString() + ");";
                SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                myExecuteQuery.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myExecuteQuery.Connection = myConnection;
                myExecuteQuery.ExecuteNonQuery();
                myExecuteQuery.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("IPX800UpdateLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Same wrapper pattern for the four IPX800 value columns. SQL1 errors are logged inside
        /// SQL1, and connection errors are logged here.
        /// </summary>
        public void IPX800ValsLastModifiedSQL(int id, int i1, int i2, int o1,int o2)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    IPX800ValsLastModifiedSQL1(myConnection, id, i1,i2,o1,o2);
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("IPX800ValsLastModifiedSQL=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        public void IPX800ValsLastModifiedSQL1(SqlConnection myConnection, int id, int i1, int i2, int o1,int o2)
        {

            try
            {
                // Arguments map by position: i1 to intput1, i2 to intput2, o1 to output1 and o2 to
                // output2. Swapping arguments at a call site stores the values in the wrong
                // columns without any error.
                string myExecuteQueryString = "UPDATE IPX800 SET IPX800.[valsLastModified]=@maDate,IPX800.[intput1] = '" + i1.ToString() + "',IPX800.[intput2] = '" + i2.ToString() + "',IPX800.[output1] = '" + o1.ToString()  + "',IPX800.[output2] = '" + o2.ToString() + "'" +
                " WHERE ((IPX800.compteur)=" + id.ToString() + ");";
                SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                myExecuteQuery.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myExecuteQuery.Connection = myConnection;
                myExecuteQuery.ExecuteNonQuery();
                myExecuteQuery.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("IPX800ValsLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Opens a connection and runs BatimentUpdateUbeeLastModifiedSQL1, which writes com as the
        /// ubeeState of Site compteur id.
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
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// One UPDATE writes ubeeState and ubeeStateLastModified together for the Site row with
        /// compteur id, with the timestamp in local time.
        /// </summary>
        public void BatimentUpdateUbeeLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {

            try
            {
                string myExecuteQueryString = "UPDATE Site SET Site.[ubeeStateLastModified]=@maDate,Site.[ubeeState] = '" + com.ToString() + "'" +
                " WHERE ((Site.compteur)=" + id.ToString() + ");";
                SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                myExecuteQuery.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                myExecuteQuery.Connection = myConnection;
                myExecuteQuery.ExecuteNonQuery();
                myExecuteQuery.Dispose();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("BatimentUpdateUbeeLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Stamps Site.lastModifiedEvent with the local time. The UPDATE runs inline on this
        /// method's own connection, not through a method taking an open one.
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
                    string myExecuteQueryString = "UPDATE Site SET Site.[lastModifiedEvent]=@maDate" +
                    " WHERE ((Site.compteur)=" + id.ToString() + ");";
                    SqlCommand myExecuteQuery = new SqlCommand(myExecuteQueryString);
                    myExecuteQuery.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myExecuteQuery.Connection = myConnection;
                    myExecuteQuery.ExecuteNonQuery();
                    myExecuteQuery.Dispose();
                }

            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("BatimentUpdateLastModifiedEventSQL1" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Opens a connection, runs BatimentUpdateParam5SQL1 with id and Param5, then closes and
        /// disposes the connection in finally, whatever that call does.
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
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("BatimentUpdateParam5SQL=" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

    }
}
