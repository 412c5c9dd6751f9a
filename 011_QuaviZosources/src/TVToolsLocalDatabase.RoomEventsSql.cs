/*
 * Reads and writes calendar events for rooms in two SQL Server tables, RoomEvents and
 * RoomTVToolsEvents, each method opening its own connection, running one statement and then
 * closing that connection. The write methods use myConnectionString and the read method uses
 * myConnectionStringRead. Record IDs and small integers are pasted into the SQL text, while
 * strings and dates go in as typed parameters. The insert method writes the new row's identity
 * back into the passed object, and the two update methods find their row by that same Compteur
 * value. None of the methods throw; they store the exception message in the shared error field,
 * and most also log it through AjouteDebugSQL.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Rewrites the editable columns of one RoomEvents row, found by user.compteur. bookingId,
        /// siteId, roomId, eventId, CreatedDate, siteName and roomName are not in the SET list, so
        /// they keep the values written by TVTRoomEventAddSQL.
        /// </summary>
        public void TVTRoomEventUpdateSQL(TVTRoomEventBDD user)
        {
            // Declared outside the try so the finally block can still close and dispose it when
            // Open or the command throws.
            SqlConnection Cnn = null;

            try
            {
                Cnn = new SqlConnection(myConnectionString);
                if (Cnn != null)
                {
                    Cnn.Open();

                    string sql;
                    sql = "UPDATE RoomEvents SET ";
                    // status, authorId and lastModifiedId are integers, so ToString yields plain
                    // digits inside quotes, and SQL Server converts them to the column type.
                    sql += "RoomEvents.[status]='" + user.status.ToString() + "'";
                    sql += ",RoomEvents.[author]=@author";
                    sql += ",RoomEvents.[authorId]='" + user.authorId.ToString() + "'";
                    sql += ",RoomEvents.[StartDate]=@StartDate";
                    sql += ",RoomEvents.[EndDate]=@EndDate";
                    sql += ",RoomEvents.[lastModifiedDate]=@lastModifiedDate";
                    sql += ",RoomEvents.[lastModifiedBy]=@lastModifiedBy";
                    sql += ",RoomEvents.[lastModifiedId]='" + user.lastModifiedId.ToString() + "'";
                    sql += ",RoomEvents.[Param1]=@Param1";
                    sql += ",RoomEvents.[Param2]=@Param2";
                    sql += ",RoomEvents.[Param3]=@Param3";
                    sql += ",RoomEvents.[Param4]=@Param4";
                    sql += ",RoomEvents.[Param5]=@Param5";
                    // If no row has this Compteur, for example when compteur is still 0 because
                    // the object was never inserted, the statement updates zero rows without
                    // raising an error. The ExecuteNonQuery count is discarded, so the caller
                    // cannot tell this from a successful update.
                    sql += " WHERE ((RoomEvents.Compteur)=" + user.compteur.ToString() + ");";

                    // The log entry is written before parameters are bound, so it shows the @
                    // placeholders and not the author, dates or Param values.
                    AjouteDebugSQL("TVTRoomEventBDDUpdateSQL:" + sql);
                    SqlCommand cmd = new SqlCommand(sql);

                    // The Size of each parameter (512 for names, 4000 for Param1..Param5) limits
                    // how much of the string is sent to the server.
                    cmd.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 512).Value = user.author;
                    cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                    cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                    cmd.Parameters.Add("@lastModifiedDate", System.Data.SqlDbType.DateTime).Value = user.lastModifiedDate;
                    cmd.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.NVarChar, 512).Value = user.lastModifiedBy;
                    cmd.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmd.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmd.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmd.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmd.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;

                    // The connection only has to be attached before ExecuteNonQuery, so setting it
                    // after the parameters is fine.
                    cmd.Connection = Cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // The exception is swallowed, so callers must read the error field to detect a
                // failure. This method never clears error on success, so a message left by an
                // earlier call can still be there.
                error = ex.Message;
                AjouteDebugSQL("TVTRoomEventBDDUpdateSQL: error:" + error);
            }
            finally
            {
                if (Cnn != null)
                {
                    // Open may have thrown, leaving the connection closed, so Close is called only
                    // on an open connection, while Dispose always runs.
                    if (Cnn.State == System.Data.ConnectionState.Open)
                    {
                        Cnn.Close();
                    }
                    Cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes RoomEvents rows chosen by mode: 1 matches bookingId to id, 2 matches eventId to
        /// the eventId argument, and any other value matches compteur to id. For example, mode 1
        /// with id 42 removes every event of booking 42, while the default mode removes at most one
        /// row.
        /// </summary>
        public void TVTRoomEventDeleteSQL(int id, string eventId, int mode)
        {
            SqlConnection Cnn = null;

            try
            {
                // Log lines from this method carry the TVTComputerDelete label, so search for that
                // text when tracing room-event deletes.
                AjouteDebugSQL("TVTComputerDelete mode=" + mode.ToString() + " eventId="+ eventId);
                Cnn = new SqlConnection(myConnectionString);
                if (Cnn != null)
                {
                    Cnn.Open();
                    string sql;

                    switch (mode)
                    {
                        case (1):
                            sql = "DELETE FROM RoomEvents WHERE (((RoomEvents.bookingId)=" + id.ToString() + "));";
                            break;
                        case (2):
                            sql = "DELETE FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);";
                            break;
                        default:
                            sql = "DELETE FROM RoomEvents WHERE (((RoomEvents.compteur)=" + id.ToString() + "));";
                            break;
                    }

                    SqlCommand cmd = new SqlCommand(sql);
                    // @eventId is bound in every mode, but only the mode 2 statement refers to it.
                    // In the other modes the value passed for eventId is not used.
                    cmd.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = eventId;
                    cmd.Connection = Cnn;
                    // Deleting nothing raises no error, and the affected-row count is not
                    // returned.
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // As in the other methods, the failure is only logged and recorded in error, and
                // the caller gets no exception.
                AjouteDebugSQL("TVTComputerDelete: exception: " + ex.Message);
                error = ex.Message;
            }
            finally
            {
                if (Cnn != null)
                {
                    if (Cnn.State == System.Data.ConnectionState.Open)
                    {
                        Cnn.Close();
                    }
                    Cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one RoomEvents row from user and then stores the generated identity in
        /// user.compteur. That value is the key that TVTRoomEventUpdateSQL and the default mode of
        /// TVTRoomEventDeleteSQL need later.
        /// </summary>
        public void TVTRoomEventAddSQL(TVTRoomEventBDD user)
        {
            SqlConnection Cnn = null;

            try
            {
                Cnn = new SqlConnection(myConnectionString);
                if (Cnn != null)
                {
                    Cnn.Open();

                    // The column list and the VALUES list are matched by position (20 of each), so
                    // a column added or moved here must be added at the same spot in both lists.
                    string sql = "INSERT INTO RoomEvents([bookingId],[siteId],[roomId],[eventId],[status],[author],[authorId],[StartDate],[EndDate],[CreatedDate],[lastModifiedDate],[lastModifiedBy],[lastModifiedId],[siteName],[roomName],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // bookingId, siteId, roomId, status, authorId and lastModifiedId go in as
                    // quoted integer literals. The remaining values go in as parameters bound
                    // below.
                    sql += "'" + user.bookingId.ToString() + "',";
                    sql += "'" + user.siteId.ToString() + "',";
                    sql += "'" + user.roomId.ToString() + "',";
                    sql += "@eventId,";
                    sql += "'" + user.status.ToString() + "',";
                    sql += "@author,";
                    sql += "'" + user.authorId.ToString() + "',";
                    sql += "@StartDate,";
                    sql += "@EndDate,";
                    sql += "@CreatedDate,";
                    sql += "@lastModifiedDate,";
                    sql += "@lastModifiedBy,";
                    sql += "'" + user.lastModifiedId.ToString() + "',";
                    sql += "@siteName,";
                    sql += "@roomName,";
                    sql += "@Param1,";
                    sql += "@Param2,";
                    sql += "@Param3,";
                    sql += "@Param4,";
                    sql += "@Param5);";

                    SqlCommand cmd = new SqlCommand(sql);

                    // Unlike the update, the insert also sends eventId, CreatedDate, siteName and
                    // roomName, which the update then leaves unchanged.
                    cmd.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = user.eventId;
                    cmd.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 512).Value = user.author;
                    cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                    cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                    cmd.Parameters.Add("@CreatedDate", System.Data.SqlDbType.DateTime).Value = user.CreatedDate;
                    cmd.Parameters.Add("@lastModifiedDate", System.Data.SqlDbType.DateTime).Value = user.lastModifiedDate;
                    cmd.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.NVarChar, 512).Value = user.lastModifiedBy;
                    cmd.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    cmd.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    cmd.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    cmd.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    cmd.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    cmd.Parameters.Add("@siteName", System.Data.SqlDbType.NVarChar, 512).Value = user.siteName;
                    cmd.Parameters.Add("@roomName", System.Data.SqlDbType.NVarChar, 512).Value = user.roomName;

                    cmd.Connection = Cnn;
                    cmd.ExecuteNonQuery();

                    // The same command object and open connection are reused, so Select @@Identity
                    // runs in the session that did the insert and returns the identity value it
                    // generated. This step must come before the connection is closed in finally.
                    sql = "Select @@Identity";
                    cmd.CommandText = sql;
                    // If the insert threw, this line is never reached and user.compteur keeps its
                    // previous value.
                    user.compteur = System.Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                // Unlike the other methods, this catch does not call AjouteDebugSQL, so a failed
                // insert shows up only in the error field.
                error = ex.Message;
            }
            finally
            {
                if (Cnn != null)
                {
                    if (Cnn.State == System.Data.ConnectionState.Open)
                    {
                        Cnn.Close();
                    }
                    Cnn.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns RoomTVToolsEvents rows as TVTRoomTVToolsEventBDD objects, chosen by mode. Modes
        /// 0 and 1 match compteur and roomId, 2 matches eventId, 3 and 4 match bookingId, and 5 and
        /// 6 match batId or roomId and also keep only events that overlap the window from dt to dt
        /// plus nbreJour days. The list comes back empty when nothing matches and also when the
        /// query fails.
        /// </summary>
        public List<TVTRoomTVToolsEventBDD> getTVTRoomTVToolsEventsSQL(int id, string eventId, int mode, DateTime dt, int nbreJour = 1)
        {
            List<TVTRoomTVToolsEventBDD> liste = new List<TVTRoomTVToolsEventBDD>();
            SqlConnection Cnn = null;

            //mode = 0 => id = compteur
            //mode = 1 => id = roomId

            try
            {
                // Chooses which parameters get bound below: 0 binds none, 1 binds @eventId, and 2
                // binds the @maDate and @maDateEnd window.
                int param = 0;

                // Uses the read connection string, while every write method in this file uses
                // myConnectionString.
                Cnn = new SqlConnection(myConnectionStringRead);
                if (Cnn != null)
                {
                    Cnn.Open();

                    string sql = "";
                    // A mode outside 0 to 6 leaves sql empty. Executing an empty command fails,
                    // the catch records the message, and the empty list is returned.
                    switch (mode)
                    {
                        case 0:
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.compteur=" + id.ToString() + ";";
                            break;
                        case 1:
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.roomId=" + id.ToString() + ";";
                            break;
                        case 2:
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE (RoomTVToolsEvents.eventId=@eventId);";
                            param = 1;
                            break;
                        // Modes 3 and 4 build the same query. They set param to 1, so @eventId is
                        // bound even though the statement does not mention it.
                        case 3:         //donne bookingId: pour récupérer les données
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.bookingId=" + id.ToString() + ";";
                            param = 1;
                            break;
                        case 4:         //donne bookingId: pour récupérer les données
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.bookingId=" + id.ToString() + ";";
                            param = 1;
                            break;
                        case 5:
                            // The four OR clauses select any event that overlaps the window: one
                            // lying fully inside it, one that starts before and ends inside, one
                            // that starts inside and ends after, and one that covers it. An event
                            // that ends exactly at @maDate, or starts exactly at @maDateEnd,
                            // matches none of them and is left out.
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.batId=" + id.ToString() + "AND ((RoomTVToolsEvents.StartDate >= @maDate AND RoomTVToolsEvents.EndDate <= @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDate) OR (RoomTVToolsEvents.StartDate < @maDateEnd AND RoomTVToolsEvents.EndDate > @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDateEnd));";
                            param = 2;
                            break;
                        case 6:
                            // Same window test as mode 5, but filtered on roomId instead of batId.
                            sql = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.roomId=" + id.ToString() + "AND ((RoomTVToolsEvents.StartDate >= @maDate AND RoomTVToolsEvents.EndDate <= @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDate) OR (RoomTVToolsEvents.StartDate < @maDateEnd AND RoomTVToolsEvents.EndDate > @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDateEnd));";
                            param = 2;
                            break;
                    }

                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = Cnn;

                    if (param == 1)
                    {
                        cmd.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = eventId;
                    }
                    if (param == 2)
                    {
                        // The window end is dt plus nbreJour whole days. For example, dt at
                        // midnight of a day with the default nbreJour of 1 gives a window to the
                        // next midnight, so an event from 23:00 the previous day to 01:00 matches
                        // through the second clause.
                        cmd.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                        cmd.Parameters.Add("@maDateEnd", System.Data.SqlDbType.DateTime).Value = dt.AddDays(nbreJour);
                    }

                    // The reader is read on the same connection and has to be consumed before that
                    // connection is closed in finally.
                    SqlDataReader Reader = cmd.ExecuteReader();
                    while (Reader.Read())
                    {
                        TVTRoomTVToolsEventBDD hct = new TVTRoomTVToolsEventBDD();

                        // Columns are read by position because the query is SELECT *, so this
                        // mapping depends on the table's column order. A NULL column leaves that
                        // property at the value TVTRoomTVToolsEventBDD starts with.
                        if (!(Reader.IsDBNull(0))) { hct.compteur = Reader.GetInt32(0); }
                        if (!(Reader.IsDBNull(1))) { hct.roomId = Reader.GetInt32(1); }
                        if (!(Reader.IsDBNull(2))) { hct.eventId = Reader.GetString(2); }
                        if (!(Reader.IsDBNull(3))) { hct.status = Reader.GetInt32(3); }
                        if (!(Reader.IsDBNull(4))) { hct.author = Reader.GetString(4); }
                        if (!(Reader.IsDBNull(5))) { hct.authorMail = Reader.GetString(5); }
                        if (!(Reader.IsDBNull(6))) { hct.authorId = Reader.GetInt32(6); }
                        if (!(Reader.IsDBNull(7))) { hct.StartDate = Reader.GetDateTime(7); }
                        if (!(Reader.IsDBNull(8))) { hct.EndDate = Reader.GetDateTime(8); }
                        if (!(Reader.IsDBNull(9))) { hct.CreatedDate = Reader.GetDateTime(9); }
                        if (!(Reader.IsDBNull(10))) { hct.lastModifiedDate = Reader.GetDateTime(10); }
                        if (!(Reader.IsDBNull(11))) { hct.lastModifiedBy = Reader.GetString(11); }
                        if (!(Reader.IsDBNull(12))) { hct.lastModifiedId = Reader.GetInt32(12); }
                        if (!(Reader.IsDBNull(13))) { hct.Param1 = Reader.GetString(13); }
                        if (!(Reader.IsDBNull(14))) { hct.Param2 = Reader.GetString(14); }
                        if (!(Reader.IsDBNull(15))) { hct.Param3 = Reader.GetString(15); }
                        if (!(Reader.IsDBNull(16))) { hct.Param4 = Reader.GetString(16); }
                        if (!(Reader.IsDBNull(17))) { hct.Param5 = Reader.GetString(17); }

                        // Ordinals 18 to 40 hold the columns that RoomEvents does not have, in the
                        // same order that TVTRoomTVToolsEventUpdateSQL lists them.
                        if (!(Reader.IsDBNull(18))) { hct.title = Reader.GetString(18); }
                        if (!(Reader.IsDBNull(19))) { hct.description = Reader.GetString(19); }
                        if (!(Reader.IsDBNull(20))) { hct.participants = Reader.GetString(20); }
                        if (!(Reader.IsDBNull(21))) { hct.attachment1 = Reader.GetString(21); }
                        if (!(Reader.IsDBNull(22))) { hct.attachment2 = Reader.GetString(22); }
                        if (!(Reader.IsDBNull(23))) { hct.attachment3 = Reader.GetString(23); }
                        if (!(Reader.IsDBNull(24))) { hct.colorID = Reader.GetString(24); }
                        if (!(Reader.IsDBNull(25))) { hct.categories = Reader.GetString(25); }
                        if (!(Reader.IsDBNull(26))) { hct.location = Reader.GetString(26); }
                        if (!(Reader.IsDBNull(27))) { hct.alterName = Reader.GetString(27); }
                        if (!(Reader.IsDBNull(28))) { hct.recurrenceType = Reader.GetInt32(28); }
                        if (!(Reader.IsDBNull(29))) { hct.recurrence = Reader.GetString(29); }
                        if (!(Reader.IsDBNull(30))) { hct.exception = Reader.GetString(30); }
                        if (!(Reader.IsDBNull(31))) { hct.recurringEventId = Reader.GetInt32(31); }
                        if (!(Reader.IsDBNull(32))) { hct.placeN = Reader.GetString(32); }
                        if (!(Reader.IsDBNull(33))) { hct.placeT = Reader.GetString(33); }
                        if (!(Reader.IsDBNull(34))) { hct.linked = Reader.GetInt32(34); }
                        if (!(Reader.IsDBNull(35))) { hct.synchro = Reader.GetInt32(35); }
                        if (!(Reader.IsDBNull(36))) { hct.confCode = Reader.GetInt32(36); }
                        if (!(Reader.IsDBNull(37))) { hct.confirmed = Reader.GetInt32(37); }
                        if (!(Reader.IsDBNull(38))) { hct.batId = Reader.GetInt32(38); }
                        if (!(Reader.IsDBNull(39))) { hct.solId = Reader.GetInt32(39); }
                        if (!(Reader.IsDBNull(40))) { hct.doNotShow = Reader.GetInt32(40); }

                        liste.Add(hct);
                    }
                    // If a Get call throws partway through, the rows already added stay in liste
                    // and are returned along with the error message.
                    Reader.Close();
                    Reader.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (Cnn != null)
                {
                    if (Cnn.State == System.Data.ConnectionState.Open)
                    {
                        Cnn.Close();
                    }
                    Cnn.Dispose();
                }
            }

            // On failure the list is empty or partly filled, so callers should check error to tell
            // a failed read from a query with no matches.
            return liste;
        }

        /// <summary>
        /// Rewrites every column of one RoomTVToolsEvents row except compteur and roomId, found by
        /// user.compteur. Unlike the RoomEvents update, it also rewrites eventId and CreatedDate.
        /// </summary>
        public void TVTRoomTVToolsEventUpdateSQL(TVTRoomTVToolsEventBDD user)
        {
            // faitArgument runs on the object before any of its values are read, so whatever it
            // changes in user is what gets written.
            user.faitArgument();

            SqlConnection Cnn = null;

            try
            {
                Cnn = new SqlConnection(myConnectionString);
                if (Cnn != null)
                {
                    Cnn.Open();

                    string sql;
                    sql = "UPDATE RoomTVToolsEvents SET ";
                    sql += "RoomTVToolsEvents.[eventId]=@eventId";

                    // The integer columns here (status, authorId, lastModifiedId, recurrenceType,
                    // recurringEventId, linked, synchro, confCode, confirmed, batId, solId,
                    // doNotShow) are pasted in as quoted literals. The string and date columns are
                    // bound as parameters.
                    sql += ",RoomTVToolsEvents.[status]='" + user.status.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[author]=@author";
                    sql += ",RoomTVToolsEvents.[authorMail]=@authorMail";
                    sql += ",RoomTVToolsEvents.[authorId]='" + user.authorId.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[StartDate]=@StartDate";
                    sql += ",RoomTVToolsEvents.[EndDate]=@EndDate";
                    sql += ",RoomTVToolsEvents.[CreatedDate]=@CreatedDate";
                    sql += ",RoomTVToolsEvents.[lastModifiedDate]=@lastModifiedDate";
                    sql += ",RoomTVToolsEvents.[lastModifiedBy]=@lastModifiedBy";
                    sql += ",RoomTVToolsEvents.[lastModifiedId]='" + user.lastModifiedId.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[Param1]=@Param1";
                    sql += ",RoomTVToolsEvents.[Param2]=@Param2";
                    sql += ",RoomTVToolsEvents.[Param3]=@Param3";
                    sql += ",RoomTVToolsEvents.[Param4]=@Param4";
                    sql += ",RoomTVToolsEvents.[Param5]=@Param5";
                    sql += ",RoomTVToolsEvents.[title]=@title";
                    sql += ",RoomTVToolsEvents.[description]=@description";
                    sql += ",RoomTVToolsEvents.[participants]=@participants";
                    sql += ",RoomTVToolsEvents.[attachment1]=@attachment1";
                    sql += ",RoomTVToolsEvents.[attachment2]=@attachment2";
                    sql += ",RoomTVToolsEvents.[attachment3]=@attachment3";
                    sql += ",RoomTVToolsEvents.[colorID]=@colorID";
                    sql += ",RoomTVToolsEvents.[categories]=@categories";
                    sql += ",RoomTVToolsEvents.[location]=@location";
                    sql += ",RoomTVToolsEvents.[alterName]=@alterName";
                    sql += ",RoomTVToolsEvents.[recurrenceType]='" + user.recurrenceType.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[recurrence]=@recurrence";
                    sql += ",RoomTVToolsEvents.[exception]=@exception";
                    sql += ",RoomTVToolsEvents.[recurringEventId]='" + user.recurringEventId.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[placeN]=@placeN";
                    sql += ",RoomTVToolsEvents.[placeT]=@placeT";
                    sql += ",RoomTVToolsEvents.[linked]='" + user.linked.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[synchro]='" + user.synchro.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[confCode]='" + user.confCode.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[confirmed]='" + user.confirmed.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[batId]='" + user.batId.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[solId]='" + user.solId.ToString() + "'";
                    sql += ",RoomTVToolsEvents.[doNotShow]='" + user.doNotShow.ToString() + "'";
                    // As in TVTRoomEventUpdateSQL, a Compteur with no matching row updates nothing
                    // and raises no error.
                    sql += " WHERE ((RoomTVToolsEvents.Compteur)=" + user.compteur.ToString() + ");";

                    // The log entry uses the RoomEvents update label, while the error log below
                    // uses TVTRoomTVToolsEventBDDUpdateSQL, so search for both when tracing this
                    // method.
                    AjouteDebugSQL("TVTRoomEventBDDUpdateSQL:" + sql);
                    SqlCommand cmd = new SqlCommand(sql);

                    cmd.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 512).Value = user.author;
                    cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                    cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                    cmd.Parameters.Add("@CreatedDate", System.Data.SqlDbType.DateTime).Value = user.CreatedDate;
                    cmd.Parameters.Add("@lastModifiedDate", System.Data.SqlDbType.DateTime).Value = user.lastModifiedDate;
                    cmd.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.NVarChar, 512).Value = user.lastModifiedBy;
                    // Param1..Param5 and description are bound as SqlDbType.Text with no size,
                    // while RoomEvents binds its Param fields as NVarChar(4000).
                    cmd.Parameters.Add("@Param1", System.Data.SqlDbType.Text).Value = user.Param1;
                    cmd.Parameters.Add("@Param2", System.Data.SqlDbType.Text).Value = user.Param2;
                    cmd.Parameters.Add("@Param3", System.Data.SqlDbType.Text).Value = user.Param3;
                    cmd.Parameters.Add("@Param4", System.Data.SqlDbType.Text).Value = user.Param4;
                    cmd.Parameters.Add("@Param5", System.Data.SqlDbType.Text).Value = user.Param5;
                    // The parameters are matched to the SQL by name, not position, so the order in
                    // which they are added here has no effect.
                    cmd.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = user.eventId;

                    cmd.Parameters.Add("@authorMail", System.Data.SqlDbType.NVarChar, 512).Value = user.authorMail;
                    cmd.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 512).Value = user.title;
                    cmd.Parameters.Add("@description", System.Data.SqlDbType.Text).Value = user.description;
                    cmd.Parameters.Add("@participants", System.Data.SqlDbType.NVarChar, 512).Value = user.participants;
                    cmd.Parameters.Add("@attachment1", System.Data.SqlDbType.NVarChar, 512).Value = user.attachment1;
                    cmd.Parameters.Add("@attachment2", System.Data.SqlDbType.NVarChar, 512).Value = user.attachment2;
                    cmd.Parameters.Add("@attachment3", System.Data.SqlDbType.NVarChar, 512).Value = user.attachment3;
                    cmd.Parameters.Add("@colorID", System.Data.SqlDbType.NVarChar, 512).Value = user.colorID;
                    cmd.Parameters.Add("@categories", System.Data.SqlDbType.NVarChar, 512).Value = user.categories;
                    cmd.Parameters.Add("@location", System.Data.SqlDbType.NVarChar, 512).Value = user.location;
                    cmd.Parameters.Add("@alterName", System.Data.SqlDbType.NVarChar, 512).Value = user.alterName;
                    cmd.Parameters.Add("@recurrence", System.Data.SqlDbType.NVarChar, 512).Value = user.recurrence;
                    cmd.Parameters.Add("@exception", System.Data.SqlDbType.NVarChar, 512).Value = user.exception;
                    cmd.Parameters.Add("@placeN", System.Data.SqlDbType.NVarChar, 512).Value = user.placeN;
                    cmd.Parameters.Add("@placeT", System.Data.SqlDbType.NVarChar, 512).Value = user.placeT;

                    cmd.Connection = Cnn;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                error = ex.Message;
                // The error is logged and stored in error, and the method returns normally.
                AjouteDebugSQL("TVTRoomTVToolsEventBDDUpdateSQL: error:" + error);
            }
            finally
            {
                if (Cnn != null)
                {
                    if (Cnn.State == System.Data.ConnectionState.Open)
                    {
                        Cnn.Close();
                    }
                    Cnn.Dispose();
                }
            }
        }
    }
}
