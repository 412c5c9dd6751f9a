/*
 * Reads and writes rows of the SQL Server tables roomStats, Site and IPX800, mapping reader
 * columns by position onto RoomStat and Batiment objects. Methods that touch the database without
 * being handed a connection open their own SqlConnection, run one or more commands, then close and
 * dispose it in a finally block; the methods ending in SQL1 and the BatimentUpdateSQL overload
 * that takes a connection run on a connection the caller already opened and leave it open.
 * Failures are not thrown: each catch copies the exception message into the shared error field,
 * and most also log it through TVT.AjouteDebug, so callers only see an empty or partial list,
 * false, zero or no change. When TVT.traceDuration is set, several methods log the elapsed
 * milliseconds measured with Environment.TickCount. getBatimentSQL is the assembling reader: after
 * loading sites it attaches resources, IPX800 units, sensors, rooms and floors to each, then links
 * sensors to rooms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Net.Mail;
using System.Text;
using System.Web;
using Microsoft.Win32;
using QuaviZo.sources;
using System.Net.Http;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region RoomStats
        /// <summary>
        /// Returns every roomStats row, or only rows whose evId equals eventId when eventId is not
        /// the empty string; the default "" means no filter, and null is not treated as empty
        /// because it fails the != "" test. Columns are read by ordinal 0 to 13, so the table's
        /// column order must match the mapping below. A NULL column leaves the RoomStat field at
        /// its default value. If reading fails part way, the rows gathered so far are still
        /// returned and error holds the message.
        /// </summary>
        public List<RoomStat> getRoomStatAllSQL(string eventId = "")
        {
            List<RoomStat> trs = new List<RoomStat>();
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit so the tick count is never negative.
            // The same mask is applied at the end and the difference is logged, for example a
            // start of 1000 and an end of 1250 gives 250ms.
            int tickstart = (Environment.TickCount & Int32.MaxValue);
            TVT.AjouteDebug("getRoomStatSQL");
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Both query forms select all columns; only the filtered form names a
                    // parameter, which is bound below as NVarChar(4000).
                    string request = "SELECT * FROM roomStats;";
                    if (eventId != "")
                    {
                        request = "SELECT * FROM roomStats WHERE roomStats.evId=@evId;";
                    }
                    SqlCommand myCommand = new SqlCommand(request);

                    myCommand.Connection = myConnection;
                    // The parameter is added under the same condition that chose the filtered
                    // text, so the two eventId tests must stay in step or the command will have a
                    // missing or unused @evId.
                    if (eventId != "")
                    {
                        myCommand.Parameters.Add("@evId", SqlDbType.NVarChar, 4000).Value = eventId;
                    }
                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        RoomStat rs = new RoomStat();
                        // Ordinal 0 becomes id, which RoomStatsUpdateSQL later uses to choose
                        // between INSERT (id 0) and UPDATE (any other id).
                        if (reader.IsDBNull(0) == false) { rs.id = reader.GetInt32(0); }
                        if (reader.IsDBNull(1) == false) { rs.roomID = reader.GetInt32(1); }
                        if (reader.IsDBNull(2) == false) { rs.startDate = reader.GetDateTime(2); }
                        if (reader.IsDBNull(3) == false) { rs.endDate = reader.GetDateTime(3); }
                        if (reader.IsDBNull(4) == false) { rs.hdeb = reader.GetInt32(4); }
                        if (reader.IsDBNull(5) == false) { rs.hfin = reader.GetInt32(5); }
                        if (reader.IsDBNull(6) == false) { rs.jour = reader.GetInt32(6); }
                        if (reader.IsDBNull(7) == false) { rs.jourM = reader.GetInt32(7); }
                        if (reader.IsDBNull(8) == false) { rs.title = reader.GetString(8); }
                        if (reader.IsDBNull(9) == false) { rs.author = reader.GetString(9); }
                        if (reader.IsDBNull(10) == false) { rs.authorId = reader.GetInt32(10); }
                        if (reader.IsDBNull(11) == false) { rs.batId = reader.GetInt32(11); }
                        if (reader.IsDBNull(12) == false) { rs.solId = reader.GetInt32(12); }
                        // Column 13 is read as a string into eventId, the value the filtered query
                        // compares with evId.
                        if (reader.IsDBNull(13) == false) { rs.eventId = reader.GetString(13); }
                        trs.Add(rs);
                    }
                    // always close the reader when done with it.

                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("getRoomStatSQL: error:" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnection != null)
                {
                    // Close runs only on a connection that reached the Open state; Dispose runs
                    // whether or not Open succeeded.
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - tickstart;
                TVT.AjouteDebug("getRoomStatSQL: duration of SQL: " + tick.ToString() + "ms");
            }
            return (trs);
        }
        /// <summary>
        /// Returns the stats of one room whose whole interval lies inside the given window:
        /// startDate must be at or after startTime and endDate at or before endTime. With a window
        /// of 08:00 to 18:00, a row from 09:00 to 10:00 is returned, while rows from 07:30 to 09:00
        /// or 17:30 to 18:30 are not. Column mapping, partial results on failure and duration
        /// logging work as in getRoomStatAllSQL.
        /// </summary>
        public List<RoomStat> getRoomStatSQL(int idRoom, DateTime startTime, DateTime endTime)
        {
            List<RoomStat> trs = new List<RoomStat>();
            SqlConnection myConnection = null;
            int tickstart = (Environment.TickCount & Int32.MaxValue);
            TVT.AjouteDebug("getRoomStatSQL");
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The room id is an int formatted into the text, while both dates are bound
                    // below as DateTime parameters.
                    string request = "SELECT * FROM roomStats WHERE ( ((roomStats.roomID)=" + idRoom.ToString() + ") AND (roomStats.startDate>=@startDate) AND (roomStats.endDate<=@endDate) );";

                    SqlCommand myCommand = new SqlCommand(request);

                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startTime;
                    myCommand.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endTime;
                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        RoomStat rs = new RoomStat();
                        if (reader.IsDBNull(0) == false) { rs.id = reader.GetInt32(0); }
                        if (reader.IsDBNull(1) == false) { rs.roomID = reader.GetInt32(1); }
                        if (reader.IsDBNull(2) == false) { rs.startDate = reader.GetDateTime(2); }
                        if (reader.IsDBNull(3) == false) { rs.endDate = reader.GetDateTime(3); }
                        if (reader.IsDBNull(4) == false) { rs.hdeb = reader.GetInt32(4); }
                        if (reader.IsDBNull(5) == false) { rs.hfin = reader.GetInt32(5); }
                        if (reader.IsDBNull(6) == false) { rs.jour = reader.GetInt32(6); }
                        if (reader.IsDBNull(7) == false) { rs.jourM = reader.GetInt32(7); }
                        if (reader.IsDBNull(8) == false) { rs.title = reader.GetString(8); }
                        if (reader.IsDBNull(9) == false) { rs.author = reader.GetString(9); }
                        if (reader.IsDBNull(10) == false) { rs.authorId = reader.GetInt32(10); }
                        if (reader.IsDBNull(11) == false) { rs.batId = reader.GetInt32(11); }
                        if (reader.IsDBNull(12) == false) { rs.solId = reader.GetInt32(12); }
                        if (reader.IsDBNull(13) == false) { rs.eventId = reader.GetString(13); }
                        trs.Add(rs);
                    }
                    // always close the reader when done with it.

                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("getRoomStatSQL: error:" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - tickstart;
                TVT.AjouteDebug("getRoomStatSQL: duration of SQL: " + tick.ToString() + "ms");
            }
            return (trs);
        }
        /// <summary>
        /// Saves each RoomStat of the list in order on one connection: id 0 means a new row, which
        /// is inserted and then given its identity; any other id updates the existing row. Returns
        /// true only if at least one insert completed; a list with only updates returns false, and
        /// a null or empty list returns false without running any command. A failure stops the
        /// loop, leaves earlier rows written, and the result stays true if an insert had already
        /// succeeded.
        /// </summary>
        public bool RoomStatsUpdateSQL(List<RoomStat> lrs)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            int tickstart = (Environment.TickCount & Int32.MaxValue);
            bool ret = false;

            try
            {
                // Uses myConnectionString, not the myConnectionStringRead string used by the two
                // query methods above.
                myConnec = new SqlConnection(myConnectionString);
                if (myConnec != null)
                {
                    myConnec.Open();
                    if ((lrs != null) && (lrs.Count > 0))
                    {
                        for (int j = 0; j < lrs.Count; j++)
                        {
                            RoomStat rs = lrs[j];
                            // After the insert rs.id holds the new key, so saving the same object
                            // again takes the update branch instead of inserting a second row.
                            if (rs.id == 0)
                            {
                                string requet = "INSERT INTO roomStats([roomID],[startDate],[endDate],[hdeb],[hfin],[jour],[jourM],[title],[author],[authorId],[batId],[solId],[evId]) VALUES (";
                                // Integer fields are written as quoted literals inside the text;
                                // the dates, title, author and event id go through parameters.
                                requet += "'" + rs.roomID + "',";
                                requet += "@startDate,";
                                requet += "@endDate,";
                                requet += "'" + rs.hdeb + "',";
                                requet += "'" + rs.hfin + "',";
                                requet += "'" + rs.jour + "',";
                                requet += "'" + rs.jourM + "',";
                                requet += "@title,";
                                requet += "@author,";
                                requet += "'" + rs.authorId + "',";
                                requet += "'" + rs.batId + "',";
                                requet += "'" + rs.solId + "',";
                                requet += "@evId);";
                                SqlCommand myCommand1 = new SqlCommand(requet);
                                myCommand1.Parameters.Add("@startDate", SqlDbType.DateTime).Value = rs.startDate;
                                myCommand1.Parameters.Add("@endDate", SqlDbType.DateTime).Value = rs.endDate;
                                myCommand1.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = rs.title;
                                myCommand1.Parameters.Add("@author", SqlDbType.NVarChar, 255).Value = rs.author;
                                // A null eventId is stored as an empty string; title and author
                                // get no such substitution and are bound as they are.
                                myCommand1.Parameters.Add("@evId", SqlDbType.NVarChar, 4000).Value = rs.eventId ?? "";

                                myCommand1.Connection = myConnec;
                                myCommand1.ExecuteNonQuery();
                                // Select @@Identity on the same open connection returns the last
                                // identity value generated on it, which after the insert above is
                                // the new row's key; it is written into rs.id, so the caller's
                                // object is updated in place.
                                requet = "Select @@Identity";
                                myCommand1.CommandText = requet;
                                rs.id = Convert.ToInt32(myCommand1.ExecuteScalar());
                                myCommand1.Dispose();
                                // Set only on the insert path, which is why a pure update batch
                                // returns false.
                                ret = true;
                            }
                            else
                            {
                                string requet = "UPDATE roomStats SET ";
                                requet += "roomStats.[roomID]='" + rs.roomID + "'";
                                requet += ",roomStats.[startDate]=@startDate";
                                requet += ",roomStats.[endDate]=@endDate";
                                requet += ",roomStats.[hdeb]='" + rs.hdeb + "'";
                                requet += ",roomStats.[hfin]='" + rs.hfin + "'";
                                requet += ",roomStats.[jour]='" + rs.jour + "'";
                                requet += ",roomStats.[jourM]='" + rs.jourM + "'";
                                requet += ",roomStats.[title]=@title";
                                requet += ",roomStats.[author]=@author";
                                requet += ",roomStats.[authorId]='" + rs.authorId + "'";
                                requet += ",roomStats.[batId]='" + rs.batId + "'";
                                requet += ",roomStats.[solId]='" + rs.solId + "'";
                                requet += ",roomStats.[evId]=@evId";
                                // The row is matched on the compteur column using rs.id.
                                requet += " WHERE ((roomStats.compteur)=" + rs.id + ");";
                                // The full statement text is logged before every update, not only
                                // when tracing durations.
                                TVT.AjouteDebug("RoomStatUpdate:" + requet);

                                SqlCommand myCommand1 = new SqlCommand(requet);
                                myCommand1.Parameters.Add("@startDate", SqlDbType.DateTime).Value = rs.startDate;
                                myCommand1.Parameters.Add("@endDate", SqlDbType.DateTime).Value = rs.endDate;
                                myCommand1.Parameters.Add("@title", SqlDbType.NVarChar, 255).Value = rs.title;
                                myCommand1.Parameters.Add("@author", SqlDbType.NVarChar, 255).Value = rs.author;
                                myCommand1.Parameters.Add("@evId", SqlDbType.NVarChar, 4000).Value = rs.eventId ?? "";

                                myCommand1.Connection = myConnec;
                                myCommand1.ExecuteNonQuery();
                                myCommand1.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("RoomStatsUpdateSQL: error:" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - tickstart;
                TVT.AjouteDebug("RoomStatsUpdateSQL: duration of SQL: " + tick.ToString() + "ms");
            }
            return (ret);
        }
        /// <summary>
        /// Deletes every roomStats row whose roomID equals the argument, so all stats of that room
        /// are removed at once rather than one stat selected by its own id. Errors are stored in
        /// error without being logged, and the duration message carries the label TVTMessageDelete.
        /// </summary>
        public void RoomStatDeleteSQL(int id)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            int tickstart = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnec = new SqlConnection(myConnectionString);
                if (myConnec != null)
                {
                    myConnec.Open();

                    string requet;
                    requet = "DELETE FROM roomStats WHERE (((roomStats.roomID)=" + id.ToString() + "));";
                    SqlCommand myCommand1 = new SqlCommand(requet);

                    myCommand1.Connection = myConnec;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - tickstart;
                TVT.AjouteDebug("TVTMessageDelete: duration of SQL: " + tick.ToString() + "ms");
            }
        }
        /// <summary>
        /// Removes all rows from roomStats with an unconditioned DELETE; there is no filter, and a
        /// failure is only stored in error without being logged.
        /// </summary>
        public void RoomStatClearSQL()
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            int tickstart = (Environment.TickCount & Int32.MaxValue);

            try
            {
                myConnec = new SqlConnection(myConnectionString);
                if (myConnec != null)
                {
                    myConnec.Open();

                    string requet;
                    requet = "DELETE FROM roomStats;";
                    SqlCommand myCommand1 = new SqlCommand(requet);

                    myCommand1.Connection = myConnec;
                    myCommand1.ExecuteNonQuery();
                    myCommand1.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - tickstart;
                TVT.AjouteDebug("RoomStatClearSQL: duration of SQL: " + tick.ToString() + "ms");
            }
        }
        #endregion
        #region batiments (salles de réunions)
        /// <summary>
        /// Loads Site rows as Batiment objects. With mode 0, bookingElt is compared with the
        /// bookingElt column and the matching sites are sorted by name; with any other mode the
        /// same argument is compared with the compteur column. Resources are read while this
        /// method's connection is still open; IPX800 units, sensors, rooms and floors are read
        /// after it is closed, and only when the first phase completed without exception.
        /// </summary>
        public List<Batiment> getBatimentSQL(int bookingElt, int mode)
        {
            List<Batiment> batiments = new List<Batiment>();
            SqlConnection myConnection = null;
            int tickstart = (Environment.TickCount & Int32.MaxValue);
            // ret becomes true only after all rows and their resources were read; it gates the
            // second loading phase below.
            bool ret = false;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string request;
                    if (mode == 0)
                    {
                        // bookingElt is an int formatted into the text, so no parameter is needed
                        // for either mode.
                        request = "SELECT * FROM Site WHERE ((Site.bookingElt)=" + bookingElt.ToString() + ") ORDER BY Site.name;";
                    }
                    else
                    {
                        request = "SELECT * FROM Site WHERE ((Site.compteur)=" + bookingElt.ToString() + ");";
                    }
                    SqlCommand myCommand = new SqlCommand(request);

                    myCommand.Connection = myConnection;
                    SqlDataReader reader = myCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        Batiment user = new Batiment();
                        // Ordinals 0 to 13 map to the Site columns in table order: Flags1 and
                        // Flags2 and ubeeState are read as integers, Param1 to Param5 as strings,
                        // and two columns as dates.
                        if (reader.IsDBNull(0) == false) { user.id = reader.GetInt32(0); }
                        if (reader.IsDBNull(1) == false) { user.bookingElt = reader.GetInt32(1); }
                        if (reader.IsDBNull(2) == false) { user.name = reader.GetString(2); }
                        if (reader.IsDBNull(3) == false) { user.description = reader.GetString(3); }
                        if (reader.IsDBNull(4) == false) { user.Flags1 = reader.GetInt32(4); }
                        if (reader.IsDBNull(5) == false) { user.Flags2 = reader.GetInt32(5); }
                        if (reader.IsDBNull(6) == false) { user.Param1 = reader.GetString(6); }
                        if (reader.IsDBNull(7) == false) { user.Param2 = reader.GetString(7); }
                        if (reader.IsDBNull(8) == false) { user.Param3 = reader.GetString(8); }
                        if (reader.IsDBNull(9) == false) { user.Param4 = reader.GetString(9); }
                        if (reader.IsDBNull(10) == false) { user.Param5 = reader.GetString(10); }
                        if (reader.IsDBNull(11) == false) { user.capteurLastModified = reader.GetDateTime(11); }
                        if (reader.IsDBNull(12) == false) { user.ubeeState = reader.GetInt32(12); }
                        if (reader.IsDBNull(13) == false) { user.ubeeStateLastModified = reader.GetDateTime(13); }
                        batiments.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();

                    // This pass runs before the finally block because getressourcesSQL receives
                    // myConnection directly and needs it open.
                    if (batiments != null && batiments.Count > 0)
                    {
                        for (int j = 0; j < batiments.Count; j++)
                        {
                            batiments[j].ressources = getressourcesSQL(myConnection, batiments[j].id, 2, 0);
                        }
                    }
                    ret = true;
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("getBatimentCE: error=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick = (Environment.TickCount & Int32.MaxValue) - tickstart;
                TVT.AjouteDebug("getBatimentCE: duration of SQL: " + tick.ToString() + "ms");
            }

            // These lookups take only the site id and 0, and are called after this method's
            // connection was closed; if the first phase failed, sites are returned without units,
            // sensors, rooms or floors.
            if (ret)
            {
                if (batiments != null && batiments.Count > 0)
                {
                    for (int j = 0; j < batiments.Count; j++)
                    {
                        batiments[j].IPX800s = getIPX800SQL(batiments[j].id, 0);
                        batiments[j].capteurs = getCapteursSQL(batiments[j].id, 0);
                        batiments[j].Rooms = getRoomSQL(batiments[j].id, 0);
                        if ((batiments[j].Rooms != null) && (batiments[j].Rooms.Count > 0))
                        {
                            for (int l = 0; l < batiments[j].Rooms.Count; l++)
                            {
                                // Each room's idBElt is set to the bookingElt argument as passed,
                                // whichever mode was used.
                                batiments[j].Rooms[l].idBElt = bookingElt;
                            }
                        }
                        batiments[j].Floors = getFloorsSQL(batiments[j].id, 0);

                        // Linking needs both the sensor and room lists non-empty. For each sensor
                        // the first room whose id equals the sensor's roomID receives the sensor's
                        // id: types 0 and 21 set idCapteur, but only when roomID is non-zero and
                        // bit 1 of Flags is set; types 1 and 22 set idCapteurLum without a flag
                        // check. A later sensor for the same room overwrites an earlier one.
                        if ((batiments[j].capteurs != null) && (batiments[j].capteurs.Count > 0) && (batiments[j].Rooms != null) && (batiments[j].Rooms.Count > 0))
                        {
                            for (int l = 0; l < batiments[j].capteurs.Count; l++)
                            {
                                capteur c = batiments[j].capteurs[l];
                                if (c.roomID != 0)
                                {
                                    if ((c.ctype == 0) || (c.ctype == 21))
                                    {
                                        // getBitFromValue(c.Flags, 1) tests mask 1 << 1 = 2, so
                                        // Flags 3 passes and Flags 5 does not.
                                        if (getBitFromValue(c.Flags, 1))
                                        {
                                            for (int r = 0; r < batiments[j].Rooms.Count; r++)
                                            {
                                                Room rr = batiments[j].Rooms[r];
                                                if (rr.id == c.roomID)
                                                {
                                                    rr.idCapteur = c.id;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                if ((c.ctype == 1) || (c.ctype == 22))
                                {
                                    for (int r = 0; r < batiments[j].Rooms.Count; r++)
                                    {
                                        Room rr = batiments[j].Rooms[r];
                                        if (rr.id == c.roomID)
                                        {
                                            rr.idCapteurLum = c.id;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return (batiments);
        }

        /// <summary>
        /// Stamps the site with compteur id with the local time DateTime.Now in
        /// capteurLastModified, on a connection opened and closed here, by delegating to
        /// BatimentUpdateCapteurLastModifiedSQL1.
        /// </summary>
        public void BatimentUpdateCapteurLastModifiedSQL(int id)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            try
            {
                myConnec = new SqlConnection(myConnectionStringRead);
                if (myConnec != null)
                {
                    myConnec.Open();
                    BatimentUpdateCapteurLastModifiedSQL1(myConnec, id);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateCapteurLastModifiedSQ=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
        }
        /// <summary>
        /// Runs on a caller-owned, already open connection and never closes it. Its own catch
        /// absorbs statement errors, so the wrapper's catch only sees failures from creating or
        /// opening the connection.
        /// </summary>
        public void BatimentUpdateCapteurLastModifiedSQL1(SqlConnection myConnection, int id)
        {
            try
            {
                string requet = "UPDATE Site SET Site.[capteurLastModified]=@maDate";
                requet += " WHERE ((Site.compteur)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(requet);
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateCapteurLastModifiedSQL1" + error);
            }
        }

        /// <summary>
        /// Records the value com as the state of the IPX800 row with compteur id, with the current
        /// local time, through IPX800UpdateLastModifiedSQL1 on a connection opened and closed here.
        /// </summary>
        public void IPX800UpdateLastModifiedSQL(int id, int com)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            try
            {
                myConnec = new SqlConnection(myConnectionStringRead);
                if (myConnec != null)
                {
                    myConnec.Open();
                    IPX800UpdateLastModifiedSQL1(myConnec, id, com);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("IPX800UpdateLastModifiedSQL=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
        }
        public void IPX800UpdateLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {
            try
            {
                // state and stateLastModified are set in one statement, so both change together or
                // neither does.
                string requet = "UPDATE IPX800 SET IPX800.[stateLastModified]=@maDate,IPX800.[state] = '"+com.ToString()+"'";
                requet += " WHERE ((IPX800.compteur)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(requet);
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("IPX800UpdateLastModifiedSQL1" + error);
            }
        }

        /// <summary>
        /// Stores two input and two output values for the IPX800 row with compteur id and stamps
        /// valsLastModified with the current local time; the wrapper only opens and closes the
        /// connection.
        /// </summary>
        public void IPX800ValsLastModifiedSQL(int id, int i1, int i2, int o1, int o2)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            try
            {
                myConnec = new SqlConnection(myConnectionStringRead);
                if (myConnec != null)
                {
                    myConnec.Open();
                    IPX800ValsLastModifiedSQL1(myConnec, id, i1, i2, o1, o2);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("IPX800ValsLastModifiedSQL=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
        }
        public void IPX800ValsLastModifiedSQL1(SqlConnection myConnection, int id, int i1, int i2, int o1, int o2)
        {
            try
            {
                // Argument order i1, i2, o1, o2 maps to the columns intput1, intput2, output1 and
                // output2; the values are quoted literals and only the date is a parameter.
                string requet = "UPDATE IPX800 SET IPX800.[valsLastModified]=@maDate,IPX800.[intput1] = '" + i1.ToString() + "',IPX800.[intput2] = '" + i2.ToString() + "',IPX800.[output1] = '"+o1.ToString()+"',IPX800.[output2] = '" + o2.ToString() + "'";
                requet += " WHERE ((IPX800.compteur)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(requet);
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("IPX800ValsLastModifiedSQL1" + error);
            }
        }

        /// <summary>
        /// Sets ubeeState of the site with compteur id to com and ubeeStateLastModified to the
        /// current local time, through BatimentUpdateUbeeLastModifiedSQL1 on a connection opened
        /// and closed here.
        /// </summary>
        public void BatimentUpdateUbeeLastModifiedSQL(int id, int com)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            try
            {
                myConnec = new SqlConnection(myConnectionStringRead);
                if (myConnec != null)
                {
                    myConnec.Open();
                    BatimentUpdateUbeeLastModifiedSQL1(myConnec, id, com);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateUbeeLastModifiedSQL=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
        }
        public void BatimentUpdateUbeeLastModifiedSQL1(SqlConnection myConnection, int id, int com)
        {
            try
            {
                // Both columns are written in one statement, so the state and its timestamp cannot
                // drift apart.
                string requet = "UPDATE Site SET Site.[ubeeStateLastModified]=@maDate,Site.[ubeeState] = '" + com.ToString() + "'";
                requet += " WHERE ((Site.compteur)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(requet);
                myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateUbeeLastModifiedSQL1" + error);
            }
        }
        /// <summary>
        /// Writes only Param5 of the site with compteur id, bound as NVarChar(4000); among the
        /// methods here, BatimentUpdateSQL does not write Param5, so this is the call that changes
        /// it.
        /// </summary>
        public void BatimentUpdateParam5SQL(int id, string Param5)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            try
            {
                myConnec = new SqlConnection(myConnectionStringRead);
                if (myConnec != null)
                {
                    myConnec.Open();
                    BatimentUpdateParam5SQL1(myConnec, id, Param5);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateParam5SQL=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
        }
        public void BatimentUpdateParam5SQL1(SqlConnection myConnection, int id, string Param5)
        {
            try
            {
                string requet = "UPDATE Site SET Site.[Param5]=@Param5";
                requet += " WHERE ((Site.compteur)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(requet);
                // Param5 is passed as given; the method adds no substitution for null.
                myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = Param5;

                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateParam5SQL1" + error);
            }
        }
        /// <summary>
        /// Tests bit numByte of val, counting from 0 at the least significant bit: numByte 1 gives
        /// mask 2 and numByte 3 gives mask 8. C# int shifts use only the low five bits of the
        /// count, so numByte 32 behaves like 0.
        /// </summary>
        public bool getBitFromValue(int val, int numByte)
        {
            int mask = (1 << numByte);
            if ((val & mask) != 0)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }
        /// <summary>
        /// Opens a connection and delegates to the overload that takes one, which also saves the
        /// site's resources; errors from opening are logged with the label getBatimentCE.
        /// </summary>
        public void BatimentUpdateSQL(Batiment user)
        {
            // attempt to open connection.
            SqlConnection myConnec = null;
            try
            {
                myConnec = new SqlConnection(myConnectionStringRead);
                if (myConnec != null)
                {
                    myConnec.Open();
                    BatimentUpdateSQL(myConnec, user);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("getBatimentCE: error=" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
        }
        /// <summary>
        /// Calls metArgument, sets lastModified, then calls faitArgument on the Batiment, in that
        /// order, before writing. The update writes name, Description, Flags1, Flags2 and Param1 to
        /// Param4, matched on compteur = user.id, and then ressourcesUpdateAllSQL saves the
        /// resources on the same open connection.
        /// </summary>
        public void BatimentUpdateSQL(SqlConnection myConnection, Batiment user)
        {
            try
            {
                user.metArgument();
                user.lastModified = DateTime.Now;
                user.faitArgument();
                string requet = "UPDATE Site SET Site.[name]=@name";
                requet += ",Site.[Description]=@Description";
                // Flags1 and Flags2 are quoted integer literals; the text fields are parameters
                // sized 255 for name and 4000 for the others.
                requet += ",Site.[Flags1]='" + user.Flags1 + "'";
                requet += ",Site.[Flags2]='" + user.Flags2 + "'";
                requet += ",Site.[Param1]=@Param1";
                requet += ",Site.[Param2]=@Param2";
                requet += ",Site.[Param3]=@Param3";
                requet += ",Site.[Param4]=@Param4";

                requet += " WHERE ((Site.compteur)=" + user.id + ");";
                // Both the statement text and Param1 are logged on every call.
                TVT.AjouteDebug("BatimentUpdateSQL:" + requet);
                TVT.AjouteDebug("BatimentUpdateSQL Param1:" + user.Param1);

                SqlCommand myCommand = new SqlCommand(requet);
                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = user.description;
                myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                // Runs only after the Site update succeeded, because an exception there jumps to
                // the catch and skips it.
                ressourcesUpdateAllSQL(myConnection, user);
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateSQL error:" + error);
            }
        }
        public int BatimentInsertSQL(Batiment bat)
        {
            int result = 0;
            // attempt to open connection.
            SqlConnection myConnec = null;

            try
            {
                myConnec = new SqlConnection(myConnectionString);
                if (myConnec != null)
                {
                    myConnec.Open();

                    string requet = "INSERT INTO Site([bookingElt],[name],[Description]) VALUES (";
                    requet += "'" + bat.bookingElt + "',";
                    requet += "@name,";
                    requet += "@Description);";

                    SqlCommand myCommand1 = new SqlCommand(requet);
                    myCommand1.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = bat.name;
                    myCommand1.Parameters.Add("@Description", SqlDbType.NVarChar, 4000).Value = bat.description;
                    myCommand1.Connection = myConnec;
                    myCommand1.ExecuteNonQuery();

                    requet = "Select @@Identity";
                    myCommand1.CommandText = requet;
                    // Convert.ToInt32 turns the scalar into the key; unlike RoomStatsUpdateSQL,
                    // the passed object is not given the new id, so the caller must use the return
                    // value.
                    result = Convert.ToInt32(myCommand1.ExecuteScalar());
                    myCommand1.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                TVT.AjouteDebug("BatimentUpdateAllCE error:" + error);
            }
            finally
            {
                // close the Connection if it was opened.
                if (myConnec != null)
                {
                    if (myConnec.State == ConnectionState.Open)
                    {
                        myConnec.Close();
                    }
                    myConnec.Dispose();
                }
            }
            return (result);
        }
        #endregion
    }
}
