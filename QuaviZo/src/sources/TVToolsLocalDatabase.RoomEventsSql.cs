/*
 * Reads and writes room event rows in SQL Server through ADO.NET. RoomEvents rows are inserted,
 * updated and deleted, while RoomTVToolsEvents rows are queried, updated and deleted. Each method
 * opens its own SqlConnection and builds a parameterized command, then closes and disposes the
 * connection in finally. Reads use myConnectionStringRead and writes use myConnectionString.
 * Exceptions raised inside the try blocks are not rethrown: the message goes into the shared error
 * field, usually also through AjouteDebugSQL, and these methods never clear that field, so it can
 * still hold an earlier failure's message. Integer mode arguments choose which key column a delete
 * or query filters on.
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
        /// Overwrites the editable columns of the one RoomEvents row whose Compteur equals
        /// user.compteur. bookingId, siteId, roomId, eventId, CreatedDate, siteName and roomName
        /// are not in the SET list, so they keep the values written by TVTRoomEventAddSQL. If no
        /// row has that key, zero rows change and nothing reports it, because the count returned by
        /// ExecuteNonQuery is discarded.
        /// </summary>
        public void TVTRoomEventUpdateSQL(TVTRoomEventBDD user)
        {
            SqlConnection myConnection = null;
            try
            {                
                // A new connection is created on every call, and the finally block is the only
                // place it is released. Every exit path, including a failed Open, goes through
                // that same cleanup.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsertQuery;
                    myInsertQuery = "UPDATE RoomEvents SET RoomEvents.[status]=@status,RoomEvents.[author]=@author,RoomEvents.[authorId]=@authorId,RoomEvents.[StartDate]=@StartDate,RoomEvents.[EndDate]=@EndDate,RoomEvents.[lastModifiedDate]=@lastModifiedDate,RoomEvents.[lastModifiedBy]=@lastModifiedBy,RoomEvents.[lastModifiedId]=@lastModifiedId,RoomEvents.[Param1]=@Param1,RoomEvents.[Param2]=@Param2,RoomEvents.[Param3]=@Param3,RoomEvents.[Param4]=@Param4,RoomEvents.[Param5]=@Param5 WHERE ((RoomEvents.Compteur)=@compteur);";
                    // The log line holds only the SQL text with its @ placeholders; none of the
                    // bound values appear in it.
                    AjouteDebugSQL("TVTRoomEventBDDUpdateSQL:" + myInsertQuery);
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    // A null string is sent as an empty string, so the column receives '' rather
                    // than NULL, and later reads see "" instead of a missing value.
                    myCommand.Parameters.Add("@author", SqlDbType.NVarChar,512).Value = user.author != null ? user.author : "";
                    myCommand.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    myCommand.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = user.lastModifiedBy != null ? user.lastModifiedBy : "";
                    myCommand.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    // Size -1 declares nvarchar(max), so Param1 to Param5 have no fixed length
                    // cap, unlike author and lastModifiedBy, which are declared at 512.
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar,-1).Value = user.Param1 != null ? user.Param1 : "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar,-1).Value = user.Param2 != null ? user.Param2 : "";
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar,-1).Value = user.Param3 != null ? user.Param3 : "";
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar,-1).Value = user.Param4 != null ? user.Param4 : "";
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar,-1).Value = user.Param5 != null ? user.Param5 : "";
                    // SqlClient matches parameters by name, so binding the key last does not have
                    // to follow the order of placeholders in the query text.
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e2)
            {
                // The failure is not rethrown: the method returns normally and leaves the message
                // in error for the caller to check.
                error = e2.Message;
                AjouteDebugSQL("TVTRoomEventBDDUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    // State is checked because the exception may have come from Open itself,
                    // leaving nothing open to close; Dispose runs in either case.
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes RoomEvents rows by a key chosen through mode: 1 matches bookingId against id, 2
        /// matches eventId against the eventId string, and any other value matches compteur against
        /// id. Modes 1 and 2 can remove several rows in one call when those rows share the key.
        /// </summary>
        public void TVTRoomEventDeleteSQL(int id, string eventId, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                // The log entry is written before connecting, so the request is recorded even when
                // the connection then fails.
                AjouteDebugSQL("TVTComputerDelete mode=" + mode + " eventId=" + eventId);
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsertQuery;
                    switch (mode)
                    {
                        case 1: myInsertQuery = "DELETE FROM RoomEvents WHERE (((RoomEvents.bookingId)=@id));"; break;
                        case 2: myInsertQuery = "DELETE FROM RoomEvents WHERE (RoomEvents.eventId=@eventId);"; break;
                        default: myInsertQuery = "DELETE FROM RoomEvents WHERE (((RoomEvents.compteur)=@id));"; break;
                    }
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    // Only the parameter named in the chosen query is bound: @id for modes 0 and
                    // 1, and @eventId for mode 2. With mode 2, a null eventId becomes "", which
                    // matches only rows whose eventId is empty.
                    if (mode == 1 || mode == 0) myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    if (mode == 2) myCommand.Parameters.Add("@eventId", SqlDbType.NVarChar,-1).Value = eventId != null ? eventId : "";
                    
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {
                // The message goes both to the debug log and to error, and the caller receives no
                // exception.
                AjouteDebugSQL("TVTComputerDelete: exception: " + e1.Message);
                error = e1.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one RoomEvents row from user's fields, then stores the new row's identity in
        /// user.compteur. That key is what TVTRoomEventUpdateSQL uses to find the row again.
        /// compteur is absent from the column list because the code reads it back as the identity
        /// the database generates.
        /// </summary>
        public void TVTRoomEventAddSQL(TVTRoomEventBDD user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsertQuery;
                    myInsertQuery = "INSERT INTO RoomEvents([bookingId],[siteId],[roomId],[eventId],[status],[author],[authorId],[StartDate],[EndDate],[CreatedDate],[lastModifiedDate],[lastModifiedBy],[lastModifiedId],[siteName],[roomName],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@bookingId,@siteId,@roomId,@eventId,@status,@author,@authorId,@StartDate,@EndDate,@CreatedDate,@lastModifiedDate,@lastModifiedBy,@lastModifiedId,@siteName,@roomName,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Parameters.Add("@bookingId", SqlDbType.Int).Value = user.bookingId;
                    myCommand.Parameters.Add("@siteId", SqlDbType.Int).Value = user.siteId;
                    myCommand.Parameters.Add("@roomId", SqlDbType.Int).Value = user.roomId;
                    myCommand.Parameters.Add("@eventId", SqlDbType.Int).Value = user.eventId;
                    myCommand.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    myCommand.Parameters.Add("@author", SqlDbType.NVarChar,512).Value = user.author != null ? user.author : "";
                    myCommand.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    myCommand.Parameters.Add("@CreatedDate", SqlDbType.DateTime).Value = user.CreatedDate;
                    myCommand.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = user.lastModifiedBy != null ? user.lastModifiedBy : "";
                    myCommand.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    myCommand.Parameters.Add("@siteName", SqlDbType.NVarChar, -1).Value = user.siteName != null ? user.siteName : "";
                    myCommand.Parameters.Add("@roomName", SqlDbType.NVarChar, 512).Value = user.roomName != null ? user.roomName : "";
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 != null ? user.Param1 : "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 != null ? user.Param2 : "";
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 != null ? user.Param3 : "";
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 != null ? user.Param4 : "";
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 != null ? user.Param5 : "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // @@Identity must run on the same open connection as the INSERT, because it
                    // reports the last identity value generated in that session. Reusing myCommand
                    // keeps that connection, and the insert parameters still attached are simply
                    // not referenced by this text.
                    myInsertQuery = "Select @@Identity";
                    myCommand.CommandText = myInsertQuery;
                    // @@Identity comes back as a numeric value, which is why Convert.ToInt32 is
                    // used rather than a direct cast. For example, a new row numbered 57 leaves 57
                    // in user.compteur. If anything earlier throws, compteur keeps whatever it
                    // held on entry.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e2)
            {
                // Unlike the other methods in this class, this catch only sets error and writes
                // nothing to the debug log.
                error = e2.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads RoomTVToolsEvents rows into objects, with mode choosing the filter. Mode 0 filters
        /// by compteur, 1 by roomId, 2 by the eventId string, and 3 and 4 by bookingId. Mode 5
        /// filters by batId and mode 6 by roomId, both within a window that starts at dt and lasts
        /// nbreJour days. The list is created before the try and returned after the catch, so
        /// callers always receive a list, possibly empty.
        /// </summary>
        public List<TVTRoomTVToolsEventBDD> getTVTRoomTVToolsEventsSQL(int id, string eventId, int mode, DateTime dt, int nbreJour = 1)
        {
            List<TVTRoomTVToolsEventBDD> l1 = new List<TVTRoomTVToolsEventBDD>();
            SqlConnection myConnection = null;
            try
            {
                // dtMode records which extra parameters the chosen query needs: 0 needs none, 1
                // needs the eventId string, and 2 needs the two window bounds.
                int dtMode = 0;
                // This is the read-side connection string, while every write method in this class
                // connects with myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsertQuery = "";
                    switch (mode)
                    {
                        case 0: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.compteur=@id;";break;
                        case 1: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.roomId=@id;"; break;
                        case 2: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE (RoomTVToolsEvents.eventId=@eventId);";dtMode = 1; break ;
                        case 3: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.bookingId=@id;"; dtMode = 1; break ;
                        case 4: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.bookingId=@id;"; dtMode = 1; break;
                        // The four OR branches keep an event that lies inside the window, crosses
                        // its start, crosses its end, or covers it entirely. Take dt at midnight
                        // and nbreJour = 1: an event from 22:00 the previous evening to 01:00
                        // matches the second branch, and one from 23:00 to 02:00 the next night
                        // matches the third. An event ending exactly at dt matches none, because
                        // every boundary comparison that would catch it is strict.
                        case 5: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.batId=@id AND ((RoomTVToolsEvents.StartDate >= @maDate AND RoomTVToolsEvents.EndDate <= @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDate) OR (RoomTVToolsEvents.StartDate < @maDateEnd AND RoomTVToolsEvents.EndDate > @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDateEnd));"; dtMode = 2; break;
                        case 6: myInsertQuery = "SELECT * FROM RoomTVToolsEvents WHERE RoomTVToolsEvents.roomId=@id AND ((RoomTVToolsEvents.StartDate >= @maDate AND RoomTVToolsEvents.EndDate <= @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDate) OR (RoomTVToolsEvents.StartDate < @maDateEnd AND RoomTVToolsEvents.EndDate > @maDateEnd) OR (RoomTVToolsEvents.StartDate < @maDate AND RoomTVToolsEvents.EndDate > @maDateEnd));"; dtMode = 2; break;
                    }
                    // For a mode outside 0 to 6 the text stays empty, so ExecuteReader throws and
                    // the catch returns an empty list.
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    myCommand.Connection = myConnection;
                    // Mode 2 is the only mode without @id. Modes 3 and 4 also get @eventId through
                    // dtMode 1, but their query text never references it, so it has no effect.
                    if (mode == 0 || mode == 1 || mode == 3 || mode == 4 || mode == 5 || mode == 6)
                    {
                        myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;
                    }
                    if (dtMode == 1)
                    {
                        myCommand.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = eventId != null ? eventId : "";
                    }
                    if (dtMode == 2)
                    {
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;
                        // The end bound is dt plus nbreJour whole days. With dt at 08:00 and the
                        // default nbreJour of 1, the window ends at 08:00 the following day.
                        myCommand.Parameters.Add("@maDateEnd", SqlDbType.DateTime).Value = dt.AddDays(nbreJour);
                    }
                    // SELECT * is read by ordinal below, so the table's column order must match
                    // positions 0 to 41 exactly; an added or reordered column shifts every field
                    // after it.
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTRoomTVToolsEventBDD u1 = new TVTRoomTVToolsEventBDD();
                        // NULL columns are skipped rather than passed to GetInt32 or GetString,
                        // which would throw on them. The field then keeps whatever value the new
                        // object starts with.
                        if (!myReader.IsDBNull(0)) u1.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) u1.roomId = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) u1.eventId = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) u1.status = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) u1.author = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) u1.authorMail = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) u1.authorId = myReader.GetInt32(6);
                        if (!myReader.IsDBNull(7)) u1.StartDate = myReader.GetDateTime(7);                        
                        if (!myReader.IsDBNull(8)) u1.EndDate = myReader.GetDateTime(8);
                        if (!myReader.IsDBNull(9)) u1.CreatedDate = myReader.GetDateTime(9);
                        if (!myReader.IsDBNull(10)) u1.lastModifiedDate = myReader.GetDateTime(10);
                        if (!myReader.IsDBNull(11)) u1.lastModifiedBy = myReader.GetString(11);
                        if (!myReader.IsDBNull(12)) u1.lastModifiedId = myReader.GetInt32(12);
                        if (!myReader.IsDBNull(13)) u1.Param1 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14)) u1.Param2 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15)) u1.Param3 = myReader.GetString(15);
                        if (!myReader.IsDBNull(16)) u1.Param4 = myReader.GetString(16);
                        if (!myReader.IsDBNull(17)) u1.Param5 = myReader.GetString(17);
                        if (!myReader.IsDBNull(18)) u1.title = myReader.GetString(18);
                        if (!myReader.IsDBNull(19)) u1.description = myReader.GetString(19);
                        if (!myReader.IsDBNull(20)) u1.participants = myReader.GetString(20);
                        if (!myReader.IsDBNull(21)) u1.attachment1 = myReader.GetString(21);
                        if (!myReader.IsDBNull(22)) u1.attachment2 = myReader.GetString(22);
                        if (!myReader.IsDBNull(23)) u1.attachment3 = myReader.GetString(23);
                        if (!myReader.IsDBNull(24)) u1.colorID = myReader.GetString(24);
                        if (!myReader.IsDBNull(25)) u1.categories = myReader.GetString(25);
                        if (!myReader.IsDBNull(26)) u1.location = myReader.GetString(26);
                        if (!myReader.IsDBNull(27)) u1.alterName = myReader.GetString(27);
                        if (!myReader.IsDBNull(28)) u1.recurrenceType = myReader.GetInt32(28);
                        if (!myReader.IsDBNull(29)) u1.recurrence = myReader.GetString(29);
                        if (!myReader.IsDBNull(30)) u1.exception = myReader.GetString(30);
                        if (!myReader.IsDBNull(31)) u1.recurringEventId = myReader.GetInt32(31);
                        if (!myReader.IsDBNull(32)) u1.placeN = myReader.GetString(32);
                        if (!myReader.IsDBNull(33)) u1.placeT = myReader.GetString(33);
                        if (!myReader.IsDBNull(34)) u1.linked = myReader.GetInt32(34);
                        if (!myReader.IsDBNull(35)) u1.synchro = myReader.GetInt32(35);
                        if (!myReader.IsDBNull(36)) u1.confCode = myReader.GetInt32(36);
                        if (!myReader.IsDBNull(37)) u1.confirmed = myReader.GetInt32(37);
                        if (!myReader.IsDBNull(38)) u1.batId = myReader.GetInt32(38);
                        if (!myReader.IsDBNull(39)) u1.solId = myReader.GetInt32(39);
                        if (!myReader.IsDBNull(40)) u1.doNotShow = myReader.GetInt32(40);
                        if (!myReader.IsDBNull(41)) u1.anonymous = myReader.GetInt32(41);
                        bool okToAdd = true;
                        if (okToAdd)
                        {
                            l1.Add(u1);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();                    
                }
            }
            catch (Exception e2)
            {
                // An exception partway through the loop, such as a type mismatch in one of the Get
                // calls, stops reading at that row. Rows added before it stay in the list that is
                // returned.
                error = e2.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return l1;
        }

        /// <summary>
        /// Writes the columns of one RoomTVToolsEvents row back, keyed by user.compteur. Of the
        /// columns the query above reads, roomId is the only one not in the SET list besides the
        /// key. An object loaded by getTVTRoomTVToolsEventsSQL and passed back here therefore
        /// rewrites every other mapped field and leaves roomId as it was.
        /// </summary>
        public void TVTRoomTVToolsEventUpdateSQL(TVTRoomTVToolsEventBDD user)
        {
            // faitArgument runs before any field is bound, so whatever it changes on user is what
            // gets written. It sits outside the try, so an exception from it reaches the caller
            // and no connection is opened.
            user.faitArgument();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsertQuery;
                    myInsertQuery = "UPDATE RoomTVToolsEvents SET RoomTVToolsEvents.[eventId]=@eventId,RoomTVToolsEvents.[status]=@status,RoomTVToolsEvents.[author]=@author,RoomTVToolsEvents.[authorMail]=@authorMail,RoomTVToolsEvents.[authorId]=@authorId,RoomTVToolsEvents.[StartDate]=@StartDate,RoomTVToolsEvents.[EndDate]=@EndDate,RoomTVToolsEvents.[CreatedDate]=@CreatedDate,RoomTVToolsEvents.[lastModifiedDate]=@lastModifiedDate,RoomTVToolsEvents.[lastModifiedBy]=@lastModifiedBy,RoomTVToolsEvents.[lastModifiedId]=@lastModifiedId,RoomTVToolsEvents.[Param1]=@Param1,RoomTVToolsEvents.[Param2]=@Param2,RoomTVToolsEvents.[Param3]=@Param3,RoomTVToolsEvents.[Param4]=@Param4,RoomTVToolsEvents.[Param5]=@Param5,RoomTVToolsEvents.[title]=@title,RoomTVToolsEvents.[description]=@description,RoomTVToolsEvents.[participants]=@participants,RoomTVToolsEvents.[attachment1]=@attachment1,RoomTVToolsEvents.[attachment2]=@attachment2,RoomTVToolsEvents.[attachment3]=@attachment3,RoomTVToolsEvents.[colorID]=@colorID,RoomTVToolsEvents.[categories]=@categories,RoomTVToolsEvents.[location]=@location,RoomTVToolsEvents.[alterName]=@alterName,RoomTVToolsEvents.[recurrenceType]=@recurrenceType,RoomTVToolsEvents.[recurrence]=@recurrence,RoomTVToolsEvents.[exception]=@exception,RoomTVToolsEvents.[recurringEventId]=@recurringEventId,RoomTVToolsEvents.[placeN]=@placeN,RoomTVToolsEvents.[placeT]=@placeT,RoomTVToolsEvents.[linked]=@linked,RoomTVToolsEvents.[synchro]=@synchro,RoomTVToolsEvents.[confCode]=@confCode,RoomTVToolsEvents.[confirmed]=@confirmed,RoomTVToolsEvents.[batId]=@batId,RoomTVToolsEvents.[solId]=@solId,RoomTVToolsEvents.[doNotShow]=@doNotShow,RoomTVToolsEvents.[anonymous]=@anonymous WHERE ((RoomTVToolsEvents.Compteur)=@compteur);";
                    AjouteDebugSQL("TVTRoomEventBDDUpdateSQL:" + myInsertQuery);
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    // eventId, Param1 to Param5 and description are bound as they are, without the
                    // "" substitution the other strings get. SqlClient treats a null Value as a
                    // parameter that was not supplied, so the update then lands in the catch
                    // below; these fields need non-null values.
                    myCommand.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = user.eventId;
                    myCommand.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    myCommand.Parameters.Add("@author", SqlDbType.NVarChar, 512).Value = user.author != null ? user.author : "";
                    myCommand.Parameters.Add("@authorMail", SqlDbType.NVarChar, 255).Value = user.authorMail != null ? user.authorMail : "";
                    myCommand.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    myCommand.Parameters.Add("@CreatedDate", SqlDbType.DateTime).Value = user.CreatedDate;
                    myCommand.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = user.lastModifiedBy != null ? user.lastModifiedBy : "";
                    myCommand.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    // Param1 to Param5 and description are declared as SqlDbType.Text here, while
                    // TVTRoomEventUpdateSQL sends its Param fields as nvarchar(max).
                    myCommand.Parameters.Add("@Param1", SqlDbType.Text).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.Text).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.Text).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.Text).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.Text).Value = user.Param5;
                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 512).Value = user.title != null ? user.title : "";
                    myCommand.Parameters.Add("@description", SqlDbType.Text).Value = user.description;
                    myCommand.Parameters.Add("@participants", SqlDbType.NVarChar, 512).Value = user.participants != null ? user.participants : "";
                    myCommand.Parameters.Add("@attachment1", SqlDbType.NVarChar, 512).Value = user.attachment1 != null ? user.attachment1 : "";
                    myCommand.Parameters.Add("@attachment2", SqlDbType.NVarChar, 512).Value = user.attachment2 != null ? user.attachment2 : "";
                    myCommand.Parameters.Add("@attachment3", SqlDbType.NVarChar, 512).Value = user.attachment3 != null ? user.attachment3 : "";
                    myCommand.Parameters.Add("@colorID", SqlDbType.NVarChar, 512).Value = user.colorID != null ? user.colorID : "";
                    // categories is declared as nvarchar(max), while the other descriptive strings
                    // in this update are declared at 512.
                    myCommand.Parameters.Add("@categories", SqlDbType.NVarChar, -1).Value = user.categories != null ? user.categories : "";
                    myCommand.Parameters.Add("@location", SqlDbType.NVarChar, 512).Value = user.location != null ? user.location : "";
                    myCommand.Parameters.Add("@alterName", SqlDbType.NVarChar, 512).Value = user.alterName != null ? user.alterName : "";
                    myCommand.Parameters.Add("@recurrenceType", SqlDbType.Int).Value = user.recurrenceType;
                    myCommand.Parameters.Add("@recurrence", SqlDbType.NVarChar, 512).Value = user.recurrence != null ? user.recurrence : "";
                    myCommand.Parameters.Add("@exception", SqlDbType.NVarChar, 512).Value = user.exception != null ? user.exception : "";
                    myCommand.Parameters.Add("@recurringEventId", SqlDbType.Int).Value = user.recurringEventId;
                    myCommand.Parameters.Add("@placeN", SqlDbType.NVarChar, 512).Value = user.placeN != null ? user.placeN : "";
                    myCommand.Parameters.Add("@placeT", SqlDbType.NVarChar, 512).Value = user.placeT != null ? user.placeT : "";
                    myCommand.Parameters.Add("@linked", SqlDbType.Int).Value = user.linked;
                    myCommand.Parameters.Add("@synchro", SqlDbType.Int).Value = user.synchro;
                    myCommand.Parameters.Add("@confCode", SqlDbType.Int).Value = user.confCode;
                    myCommand.Parameters.Add("@confirmed", SqlDbType.Int).Value = user.confirmed;
                    myCommand.Parameters.Add("@batId", SqlDbType.Int).Value = user.batId;
                    myCommand.Parameters.Add("@solId", SqlDbType.Int).Value = user.solId;
                    myCommand.Parameters.Add("@doNotShow", SqlDbType.Int).Value = user.doNotShow;
                    myCommand.Parameters.Add("@anonymous", SqlDbType.Int).Value = user.anonymous;
                    myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e2)
            {
                error = e2.Message;
                // Failure handling matches the other write methods: the message is stored in error
                // and logged, and the method returns normally.
                AjouteDebugSQL("TVTRoomTVToolsEventBDDUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the same three-way key choice as TVTRoomEventDeleteSQL, but on RoomTVToolsEvents: 1
        /// deletes by bookingId, 2 by eventId, and any other value by compteur.
        /// </summary>
        public void TVTRoomTVToolsEventDeleteSQL(int id, string eventId, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                // The log entry is written before connecting, so even a failed connection leaves a
                // record of the mode and eventId requested.
                AjouteDebugSQL("TVTRoomTVToolsEventDeleteSQL mode=" + mode + " eventId=" + eventId);
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myInsertQuery;
                    switch (mode)
                    {
                        case 1: myInsertQuery = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.bookingId)=@id));"; break;
                        case 2: myInsertQuery = "DELETE FROM RoomTVToolsEvents WHERE (RoomTVToolsEvents.eventId=@eventId);"; break;
                        default: myInsertQuery = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.compteur)=@id));"; break;
                    }
                    SqlCommand myCommand = new SqlCommand(myInsertQuery);
                    // Every mode other than 2 binds @id, which covers both the bookingId query and
                    // the compteur query. A null eventId in mode 2 becomes "" and matches only
                    // rows whose eventId is empty.
                    if (mode == 2) myCommand.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = eventId != null ? eventId : ""; else myCommand.Parameters.Add("@id", SqlDbType.Int).Value = id;                   
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e1)
            {
                AjouteDebugSQL("TVTRoomTVToolsEventDeleteSQL: exception: " + e1.Message);
                // The exception is absorbed here, so a caller has to inspect error to learn that
                // nothing was deleted.
                error = e1.Message;                
            }
            finally
            {
                if (myConnection != null)
                {
                    // Same cleanup as the other methods: close only if Open succeeded, then
                    // dispose regardless.
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
    }
}
