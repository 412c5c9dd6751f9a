/*
 * Stores and reads room calendar events, the per-occurrence rows of recurring events, computer
 * state records and emergency time windows in SQL Server through ADO.NET. Each method that talks
 * to the database, apart from TELREVEXEmergencyTimesDelete1SQL, creates its own SqlConnection,
 * binds values as typed parameters, runs one or more statements, and closes and disposes the
 * connection in a finally block, so no connection is held between calls. Writes use
 * myConnectionString and the list readers use myConnectionStringRead. Those methods catch
 * exceptions and report them through AjouteDebugSQL, the shared error field, or both, returning
 * whatever they had built so far. Inserts that need the new key run Select @@Identity on the same
 * open connection right after the INSERT.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Inserts one room event row from the object's fields and returns the same object with
        /// compteur set to the generated key. Null strings are stored as empty strings rather than
        /// NULL, and CreatedDate is not taken from the object. On a failure inside the try, the
        /// object comes back with compteur as it was before the call and error holds the message.
        /// </summary>
        public TELREVEXRoomBraraLinEventBDD TELREVEXRoomBraraLinEventAddSQL(TELREVEXRoomBraraLinEventBDD user)
        {
            // faitArgument is called before the try block, so anything it throws reaches the
            // caller instead of being logged and stored in error.
            user.faitArgument();
            SqlConnection myConnection = null;
            AjouteDebugSQL("TELREVEXRoomBraraLinEventAddSQL");
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The column list and the VALUES list must keep the same order and count.
                    // Adding a column means adding it to both lists and binding a matching
                    // parameter below; otherwise SQL Server rejects the statement.
                    String myQuery = "INSERT INTO RoomTVToolsEvents(" +
                                                                "[roomId]" +
                                                                ",[eventId]" +
                                                                ",[status]" +
                                                                ",[author]" +
                                                                ",[authorMail]" +
                                                                ",[authorId]" +
                                                                ",[StartDate]" +
                                                                ",[EndDate]" +
                                                                ",[CreatedDate]" +
                                                                ",[lastModifiedDate]" +
                                                                ",[lastModifiedBy]" +
                                                                ",[lastModifiedId]" +
                                                                ",[Param1]" +
                                                                ",[Param2]" +
                                                                ",[Param3]" +
                                                                ",[Param4]" +
                                                                ",[Param5]" +
                                                                ",[title]" +
                                                                ",[description]" +
                                                                ",[participants]" +
                                                                ",[attachment1]" +
                                                                ",[attachment2]" +
                                                                ",[attachment3]" +
                                                                ",[colorID]" +
                                                                ",[categories]" +
                                                                ",[location]" +
                                                                ",[alterName]" +
                                                                ",[recurrenceType]" +
                                                                ",[recurrence]" +
                                                                ",[exception]" +
                                                                ",[recurringEventId]" +
                                                                ",[placeN]" +
                                                                ",[placeT]" +
                                                                ",[linked]" +
                                                                ",[synchro]" +
                                                                ",[confCode]" +
                                                                ",[confirmed]" +
                                                                ",[batId]" +
                                                                ",[solId]" +
                                                                ",[doNotShow]" +
                                                                ",[anonymous]" +
                                                                ") VALUES (" +
                                                                "@roomId" +
                                                                ",@eventId" +
                                                                ",@status" +
                                                                ",@author" +
                                                                ",@authorMail" +
                                                                ",@authorId" +
                                                                ",@StartDate" +
                                                                ",@EndDate" +
                                                                ",@CreatedDate" +
                                                                ",@lastModifiedDate" +
                                                                ",@lastModifiedBy" +
                                                                ",@lastModifiedId" +
                                                                ",@Param1" +
                                                                ",@Param2" +
                                                                ",@Param3" +
                                                                ",@Param4" +
                                                                ",@Param5" +
                                                                ",@title" +
                                                                ",@description" +
                                                                ",@participants" +
                                                                ",@attachment1" +
                                                                ",@attachment2" +
                                                                ",@attachment3" +
                                                                ",@colorID" +
                                                                ",@categories" +
                                                                ",@location" +
                                                                ",@alterName" +
                                                                ",@recurrenceType" +
                                                                ",@recurrence" +
                                                                ",@exception" +
                                                                ",@recurringEventId" +
                                                                ",@placeN" +
                                                                ",@placeT" +
                                                                ",@linked" +
                                                                ",@synchro" +
                                                                ",@confCode" +
                                                                ",@confirmed" +
                                                                ",@batId" +
                                                                ",@solId" +
                                                                ",@doNotShow" +
                                                                ",@anonymous" +
                                                                ");";
                    // The logged text holds only the placeholders, so parameter values do not
                    // appear in the debug log.
                    AjouteDebugSQL("TELREVEXRoomBraraLinEventAddSQL: myQuery=" + myQuery);
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@roomId", SqlDbType.Int).Value = user.roomId;
                    // A size of -1 maps to nvarchar(max), so eventId and categories are unbounded.
                    // The fields sized 512 declare that many characters, and ADO.NET cuts a longer
                    // string to the declared size when it sends it.
                    myCommand.Parameters.Add("@eventId", SqlDbType.NVarChar, -1).Value = user.eventId;
                    myCommand.Parameters.Add("@status", SqlDbType.Int).Value = user.status;
                    // The ?? "" turns a null reference into an empty string, so these text columns
                    // receive empty text instead of NULL. Int and date fields are sent as they
                    // are.
                    myCommand.Parameters.Add("@author", SqlDbType.NVarChar, 512).Value = user.author ?? "";
                    myCommand.Parameters.Add("@authorMail", SqlDbType.NVarChar, 512).Value = user.authorMail ?? "";
                    myCommand.Parameters.Add("@authorId", SqlDbType.Int).Value = user.authorId;
                    myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                    myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                    // CreatedDate is stamped at insert time with DateTime.UtcNow, which is UTC
                    // rather than local time. The object's own creation field is not updated to
                    // match.
                    myCommand.Parameters.Add("@CreatedDate", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    myCommand.Parameters.Add("@lastModifiedDate", SqlDbType.DateTime).Value = user.lastModifiedDate;
                    myCommand.Parameters.Add("@lastModifiedBy", SqlDbType.NVarChar, 512).Value = user.lastModifiedBy ?? "";
                    myCommand.Parameters.Add("@lastModifiedId", SqlDbType.Int).Value = user.lastModifiedId;
                    // Param1 to Param5 and description are bound as SqlDbType.Text, a non-Unicode
                    // type, unlike the NVarChar fields around them.
                    myCommand.Parameters.Add("@Param1", SqlDbType.Text).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", SqlDbType.Text).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", SqlDbType.Text).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", SqlDbType.Text).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", SqlDbType.Text).Value = user.Param5 ?? "";
                    myCommand.Parameters.Add("@title", SqlDbType.NVarChar, 512).Value = user.title ?? "";
                    myCommand.Parameters.Add("@description", SqlDbType.Text).Value = user.description ?? "";
                    myCommand.Parameters.Add("@participants", SqlDbType.NVarChar, 512).Value = user.participants ?? "";
                    myCommand.Parameters.Add("@attachment1", SqlDbType.NVarChar, 512).Value = user.attachment1 ?? "";
                    myCommand.Parameters.Add("@attachment2", SqlDbType.NVarChar, 512).Value = user.attachment2 ?? "";
                    myCommand.Parameters.Add("@attachment3", SqlDbType.NVarChar, 512).Value = user.attachment3 ?? "";
                    myCommand.Parameters.Add("@colorID", SqlDbType.NVarChar, 512).Value = user.colorID ?? "";
                    myCommand.Parameters.Add("@categories", SqlDbType.NVarChar, -1).Value = user.categories ?? "";
                    myCommand.Parameters.Add("@location", SqlDbType.NVarChar, 512).Value = user.location ?? "";
                    myCommand.Parameters.Add("@alterName", SqlDbType.NVarChar, 512).Value = user.alterName ?? "";
                    myCommand.Parameters.Add("@recurrenceType", SqlDbType.Int).Value = user.recurrenceType;
                    myCommand.Parameters.Add("@recurrence", SqlDbType.NVarChar, 512).Value = user.recurrence ?? "";
                    myCommand.Parameters.Add("@exception", SqlDbType.NVarChar, 512).Value = user.exception ?? "";
                    myCommand.Parameters.Add("@recurringEventId", SqlDbType.Int).Value = user.recurringEventId;
                    myCommand.Parameters.Add("@placeN", SqlDbType.NVarChar, 512).Value = user.placeN ?? "";
                    myCommand.Parameters.Add("@placeT", SqlDbType.NVarChar, 512).Value = user.placeT ?? "";
                    myCommand.Parameters.Add("@linked", SqlDbType.Int).Value = user.linked;
                    myCommand.Parameters.Add("@synchro", SqlDbType.Int).Value = user.synchro;
                    myCommand.Parameters.Add("@confCode", SqlDbType.Int).Value = user.confCode;
                    myCommand.Parameters.Add("@confirmed", SqlDbType.Int).Value = user.confirmed;
                    myCommand.Parameters.Add("@batId", SqlDbType.Int).Value = user.batId;
                    myCommand.Parameters.Add("@solId", SqlDbType.Int).Value = user.solId;
                    myCommand.Parameters.Add("@doNotShow", SqlDbType.Int).Value = user.doNotShow;
                    myCommand.Parameters.Add("@anonymous", SqlDbType.Int).Value = user.anonymous;
                    // The connection must be attached before ExecuteNonQuery. It stays attached
                    // for the identity query that follows.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // Reusing this command and connection matters because @@Identity is scoped to
                    // the session: run right after the INSERT on this connection, it returns the
                    // key just generated. The earlier parameters stay attached, but the new text
                    // does not reference them.
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    // @@Identity comes back as a decimal, which Convert.ToInt32 turns into the int
                    // key. If the scalar were DBNull the conversion would throw, and the catch
                    // below would record it.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("TELREVEXRoomBraraLinEventAddSQL: error=" + e.Message);
                // error keeps only the latest message and is shared by every method. No method
                // here clears it on success, so its value alone does not show whether this call
                // failed.
                error = e.Message;
            }
            finally
            {
                // myConnection is null here only if the SqlConnection constructor threw. Close
                // runs only when the state is Open, since a failed Open leaves it closed, and
                // Dispose runs in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The returned reference is the argument itself, not a copy.
            return user;
        }
        /// <summary>
        /// Loads occurrence rows of recurring events, chosen by mode: 0 by the row key compteur, 1
        /// by roomId, 2 by eventId, 4 by roomId within a start-date window, and 5 by eventId within
        /// that window. Any other mode, 3 included, leaves the query text empty, so ExecuteReader
        /// fails inside the try, the list comes back empty and error is set.
        /// </summary>
        public List<TELREVEXRoomBraraLinEventRecurBDD> getTELREVEXRoomBraraLinEventsRecurSQL(int id, int mode, DateTime dt, int nbreJour = 1)
        {
            List<TELREVEXRoomBraraLinEventRecurBDD> list = new List<TELREVEXRoomBraraLinEventRecurBDD>();
            SqlConnection myConnection = null;
            try
            {
                // date is a flag set only by modes 4 and 5. It tells the binding step to add the
                // two window parameters that only those two queries reference.
                int date = 0;
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    switch (mode)
                    {
                        case 0:
                            myQuery = "SELECT * FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.compteur=@id;";
                            break;
                        case 1:
                            myQuery = "SELECT * FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.roomId=@id;";
                            break;
                        case 2:
                            myQuery = "SELECT * FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.eventId=@id;";
                            break;
                        case 4:
                            myQuery = "SELECT * FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.roomId=@id AND (RoomBraraLinEventsRecur.StartDate BETWEEN @maDate AND @maDateEnd);";
                            date = 1;
                            break;
                        case 5:
                            myQuery = "SELECT * FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.eventId=@id AND (RoomBraraLinEventsRecur.StartDate BETWEEN @maDate AND @maDateEnd);";
                            date = 1;
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // @id is bound for every mode because every query uses it. It is an int even
                    // when it matches eventId, which is also how
                    // TELREVEXRoomBraraLinEventRecurAddSQL writes eventId to this table.
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    if (date == 1)
                    {
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                        // The window runs from dt to dt plus nbreJour days, and BETWEEN includes
                        // both ends. Example: with dt at midnight and nbreJour 1, a row starting
                        // exactly at the next midnight also matches. With nbreJour 0 only rows
                        // starting exactly at dt match, and a negative value returns nothing
                        // because the lower bound then exceeds the upper.
                        myCommand.Parameters.Add("@maDateEnd", System.Data.SqlDbType.DateTime).Value = dt.AddDays(nbreJour);
                    }

                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TELREVEXRoomBraraLinEventRecurBDD user = new TELREVEXRoomBraraLinEventRecurBDD();
                        // Columns are read by ordinal from SELECT *, so this mapping assumes the
                        // table order compteur, solId, batId, roomId, eventId, StartDate, EndDate.
                        // Reordering the table's columns would assign the wrong fields or make a
                        // typed getter throw. A NULL column leaves the object's default value.
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.solId = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.batId = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.roomId = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) user.eventId = reader.GetInt32(4);
                        if (!reader.IsDBNull(5)) user.StartDate = reader.GetDateTime(5);
                        if (!reader.IsDBNull(6)) user.EndDate = reader.GetDateTime(6);
                        list.Add(user);
                    }
                    // If reading throws partway, these lines are skipped, and the rows already
                    // added stay in the returned list.
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return list;
        }
        /// <summary>
        /// Deletes occurrence rows. Mode 1 removes every row with the given eventId; any other mode
        /// removes the row whose key compteur equals id. The affected-row count is not checked, so
        /// deleting nothing is not reported.
        /// </summary>
        public void TELREVEXRoomBraraLinEventRecurDeleteSQL(int id, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery;
                    switch (mode)
                    {
                        case 1:
                            myQuery = "DELETE FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.eventId=@id;";
                            break;
                        default:
                            myQuery = "DELETE FROM RoomBraraLinEventsRecur WHERE RoomBraraLinEventsRecur.compteur=@id;";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("TELREVEXRoomBraraLinEventRecurDeleteSQL: exception: " + e.Message);
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

        }
        /// <summary>
        /// Inserts each occurrence row of the list over one shared connection, one INSERT per item
        /// in list order. No identity readback is done, so the objects' compteur fields stay as
        /// they were. There is no transaction: if one insert fails, the loop stops there, earlier
        /// rows remain in the table and later ones are not written.
        /// </summary>
        public void TELREVEXRoomBraraLinEventRecurAddSQL(List<TELREVEXRoomBraraLinEventRecurBDD> userl)
        {
            SqlConnection myConnection = null;
            AjouteDebugSQL("TELREVEXRoomBraraLinEventRecurAddSQL");
            // A null or empty list returns here, before any connection is opened, though the trace
            // line above has already been written.
            if ((userl == null) || (userl.Count == 0)) return;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    for (int i = 0; i < userl.Count; i++)
                    {
                        TELREVEXRoomBraraLinEventRecurBDD user = userl[i];
                        // The statement text is the same for every item. A new command is built
                        // per row to bind the current item's six values.
                        String myQuery = "INSERT INTO RoomBraraLinEventsRecur(" +
                                                                    "[solId]" +
                                                                    ",[batId]" +
                                                                    ",[roomId]" +
                                                                    ",[eventId]" +
                                                                    ",[StartDate]" +
                                                                    ",[EndDate]" +
                                                                    ") VALUES (" +
                                                                    "@solId" +
                                                                    ",@batId" +
                                                                    ",@roomId" +
                                                                    ",@eventId" +
                                                                    ",@StartDate" +
                                                                    ",@EndDate" +
                                                                    ");";
                        AjouteDebugSQL("TELREVEXRoomBraraLinEventRecurAddSQL: myQuery=" + myQuery);
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@solId", SqlDbType.Int).Value = user.solId;
                        myCommand.Parameters.Add("@batId", SqlDbType.Int).Value = user.batId;
                        myCommand.Parameters.Add("@roomId", SqlDbType.Int).Value = user.roomId;
                        myCommand.Parameters.Add("@eventId", SqlDbType.Int).Value = user.eventId;
                        myCommand.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = user.StartDate;
                        myCommand.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = user.EndDate;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("TELREVEXRoomBraraLinEventRecurAddSQL: error=" + e.Message);
                error = e.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads computer state rows. Mode 1 returns those whose compteurC equals id; any other
        /// mode returns the whole table and ignores id. Rows map by ordinal to compteur, compteurC,
        /// compteurEVW, state and stateDate, so the table's column order must match that sequence.
        /// </summary>
        public List<TELREVEXComputerState> getTELREVEXComputerStatesSQL(int id, int mode)
        {
            List<TELREVEXComputerState> list = new List<TELREVEXComputerState>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    switch (mode)
                    {
                        case 1:
                            myQuery = "SELECT * FROM ComputersStates WHERE ComputersStates.compteurC=@id;";
                            break;
                        default:
                            myQuery = "SELECT * FROM ComputersStates;";
                            break;
                    }

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // @id is bound only in mode 1 because the unfiltered query has no placeholder
                    // for it.
                    if (mode == 1)
                    {
                        myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    }

                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TELREVEXComputerState user = new TELREVEXComputerState();
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.compteurC = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.compteurEVW = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.state = reader.GetInt32(3);
                        if (!reader.IsDBNull(4)) user.stateDate = reader.GetDateTime(4);
                        list.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return list;
        }
        /// <summary>
        /// Picks update or insert from compteur: a nonzero key updates the row with that key, and
        /// zero inserts a new row. Example: a new object with compteur 0 is inserted and gets its
        /// generated key, say 17, written back, so passing the same object again updates row 17
        /// instead of adding another. This method has no try block, so a null argument throws to
        /// the caller.
        /// </summary>
        public void updateOrCreateTELREVEXComputerStatesSQL(TELREVEXComputerState user)
        {
            if (user.compteur != 0)
            {
                TELREVEXComputerStateUpdateSQL(user);
            }
            else
            {
                TELREVEXComputerStatedAddSQL(user);
            }
        }

        /// <summary>
        /// Overwrites compteurC, compteurEVW, state and stateDate of the row whose key is
        /// user.compteur. A key that matches no row changes nothing and raises no error, since the
        /// affected-row count is not checked.
        /// </summary>
        public void TELREVEXComputerStateUpdateSQL(TELREVEXComputerState user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "UPDATE ComputersStates SET ComputersStates.[compteurC]=@compteurC" +
                                                ",ComputersStates.[compteurEVW]=@compteurEVW" +
                                                ",ComputersStates.[state]=@state" +
                                                ",ComputersStates.[stateDate]=@maDate" +
                                            " WHERE ((ComputersStates.Compteur)=@compteur);";
                    AjouteDebugSQL("TELREVEXComputerStateUpdateSQL:" + myQuery);
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@compteurC", System.Data.SqlDbType.Int).Value = user.compteurC;
                    myCommand.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int).Value = user.compteurEVW;
                    myCommand.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = user.state;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("TELREVEXComputerStateUpdateSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Deletes computer state rows. Mode 1 removes all rows whose compteurC equals id; any
        /// other mode removes the row whose compteur equals id. A failure is stored in error only,
        /// with nothing written to the debug log.
        /// </summary>
        public void TELREVEXComputerStateDeleteSQL(int id, int mode)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    switch (mode)
                    {
                        case 1:
                            myQuery = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteurC)=@id));";
                            break;
                        default:
                            myQuery = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteur)=@id));";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts a new computer state row and writes the generated key into user.compteur. A
        /// failure is only logged and error is left as it was, so a caller can tell the insert did
        /// not happen only because compteur kept its earlier value.
        /// </summary>
        public void TELREVEXComputerStatedAddSQL(TELREVEXComputerState user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "INSERT INTO ComputersStates(" +
                                                                "[compteurC]" +
                                                                ",[compteurEVW]" +
                                                                ",[state]" +
                                                                ",[stateDate]" +
                                                                ") VALUES (" +
                                                                "@compteurC" +
                                                                ",@compteurEVW" +
                                                                ",@state" +
                                                                ",@maDate" +
                                                                ");";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@compteurC", System.Data.SqlDbType.Int).Value = user.compteurC;
                    myCommand.Parameters.Add("@compteurEVW", System.Data.SqlDbType.Int).Value = user.compteurEVW;
                    myCommand.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = user.state;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // This is the same identity readback as in the event insert, and it must
                    // follow the INSERT on this still-open connection.
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("TELREVEXComputerStateAddSql error=" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns every emergency time row whose databaseID matches, in whatever order the server
        /// yields, since there is no ORDER BY. Columns map by ordinal to compteur, databaseID,
        /// recordID, dtStart, dtEnd and Param1 to Param4, and GetString needs the Param columns to
        /// be character types. An unknown databaseID gives an empty list, and so does a failure,
        /// which also sets error.
        /// </summary>
        public List<EmergencyTimes> getEmergencyTimesListSQL(int databaseID)
        {
            List<EmergencyTimes> list = new List<EmergencyTimes>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID)=@databaseID);";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@databaseID", System.Data.SqlDbType.Int).Value = databaseID;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        EmergencyTimes user = new EmergencyTimes();
                        if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                        if (!reader.IsDBNull(1)) user.databaseID = reader.GetInt32(1);
                        if (!reader.IsDBNull(2)) user.recordID = reader.GetInt32(2);
                        if (!reader.IsDBNull(3)) user.dtStart = reader.GetDateTime(3);
                        if (!reader.IsDBNull(4)) user.dtEnd = reader.GetDateTime(4);
                        if (!reader.IsDBNull(5)) user.Param1 = reader.GetString(5);
                        if (!reader.IsDBNull(6)) user.Param2 = reader.GetString(6);
                        if (!reader.IsDBNull(7)) user.Param3 = reader.GetString(7);
                        if (!reader.IsDBNull(8)) user.Param4 = reader.GetString(8);

                        list.Add(user);
                    }
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("getEmergencyTimesListSQL: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return list;
        }
        /// <summary>
        /// Upserts the emergency time row identified by the pair databaseID and recordID, and
        /// removes extra rows with the same pair. It reads all matching rows, keeps the first one
        /// returned, copies its key into user.compteur and deletes the others, then updates the
        /// kept row; with no match it inserts a row and reads back the new key. Example: rows with
        /// keys 5, 8 and 9 come back in that order, so 8 and 9 are deleted, row 5 is updated and
        /// user.compteur becomes 5.
        /// </summary>
        public EmergencyTimes TELREVEXEmergencyTimesUpdateSQL(EmergencyTimes user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // on test l'existence
                    String myQuery = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID=@databaseID) AND (EmergencyTimes.recordID=@recordID));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@databaseID", System.Data.SqlDbType.Int).Value = user.databaseID;
                    myCommand.Parameters.Add("@recordID", System.Data.SqlDbType.Int).Value = user.recordID;
                    SqlDataReader reader = myCommand.ExecuteReader();
                    // create stays true only when no row matched. first marks the single row whose
                    // key is kept.
                    bool create = true;
                    bool first = true;
                    List<int> suppList = null;
                    while (reader.Read())
                    {
                        if (first)
                        {
                            first = false;
                            // If that row's key is NULL, user.compteur keeps the caller's value,
                            // and the UPDATE below targets that value.
                            if (!reader.IsDBNull(0)) user.compteur = reader.GetInt32(0);
                            create = false;
                        }
                        else
                        {
                            int rmcpt = 0;
                            if (!reader.IsDBNull(0)) rmcpt = reader.GetInt32(0);
                            if (suppList == null) suppList = new List<Int32>();
                            // suppList is created only when a second matching row appears, so it
                            // stays null for zero or one match and the delete loop is skipped.
                            // Extra rows whose key reads as 0 are not added, so they are not
                            // deleted.
                            if (rmcpt != 0) suppList.Add(rmcpt);
                        }
                    }
                    // The reader is closed before any further command runs on this connection,
                    // because a SqlConnection allows only one open reader unless its connection
                    // string enables multiple active result sets.
                    reader.Close();
                    reader.Dispose();
                    myCommand.Dispose();
                    if (suppList != null)
                    {
                        for (int i = 0; i < suppList.Count; i++)
                        {
                            // Each extra row is deleted by its key with its own command. There is
                            // no transaction, so a failure partway leaves the remaining extra rows
                            // in place and skips the update or insert that follows.
                            myQuery = "DELETE FROM EmergencyTimes WHERE (EmergencyTimes.compteur=@compteur);";
                            myCommand = new SqlCommand(myQuery);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = suppList[i];
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }

                    if (!create)
                    {
                        // UPDATE
                        myQuery = "UPDATE EmergencyTimes SET EmergencyTimes.[dtStart]=@dtStart,EmergencyTimes.[dtEnd]=@dtEnd" +
                        ",EmergencyTimes.[Param1]=@Param1" +
                        ",EmergencyTimes.[Param2]=@Param2" +
                        ",EmergencyTimes.[Param3]=@Param3" +
                        ",EmergencyTimes.[Param4]=@Param4" +
                        " WHERE ((EmergencyTimes.Compteur)=@compteur);";
                        AjouteDebugSQL("TELREVEXEmergencyTimesUpdateSQL:" + myQuery);
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@dtStart", System.Data.SqlDbType.DateTime).Value = user.dtStart;
                        myCommand.Parameters.Add("@dtEnd", System.Data.SqlDbType.DateTime).Value = user.dtEnd;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                        // databaseID and recordID are not rewritten because they are the lookup
                        // pair. The dates and the four texts are overwritten, with null text
                        // stored as an empty string.
                        myCommand.Parameters.Add("@compteur", System.Data.SqlDbType.Int).Value = user.compteur;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        myQuery = "INSERT INTO EmergencyTimes(" +
                            "[databaseID]" +
                            ",[recordID]" +
                            ",[dtStart]" +
                            ",[dtEnd]" +
                            ",[Param1]" +
                            ",[Param2]" +
                            ",[Param3]" +
                            ",[Param4]" +
                            ") VALUES (" +
                            "@databaseID" +
                            ",@recordID" +
                            ",@dtStart" +
                            ",@dtEnd" +
                            ",@Param1" +
                            ",@Param2" +
                            ",@Param3" +
                            ",@Param4" +
                            ");";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@databaseID", System.Data.SqlDbType.Int).Value = user.databaseID;
                        myCommand.Parameters.Add("@recordID", System.Data.SqlDbType.Int).Value = user.recordID;
                        myCommand.Parameters.Add("@dtStart", System.Data.SqlDbType.DateTime).Value = user.dtStart;
                        myCommand.Parameters.Add("@dtEnd", System.Data.SqlDbType.DateTime).Value = user.dtEnd;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        // The identity readback runs on the same command and connection, right
                        // after the INSERT, so it returns this row's key.
                        myQuery = "Select @@Identity";
                        myCommand.CommandText = myQuery;
                        user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only logged and error is not set. The returned object may already
                // carry the key copied from the lookup even though the update or insert did not
                // complete.
                AjouteDebugSQL("TELREVEXEmergencyTimesUpdateSQL:" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return user;
        }

        /// <summary>
        /// Deletes every emergency time row with the user's databaseID and recordID, using a
        /// connection the caller has already opened. It neither opens, closes nor catches, so the
        /// caller owns the connection's lifetime and any exception reaches the caller.
        /// </summary>
        public void TELREVEXEmergencyTimesDelete1SQL(ref SqlConnection myConnection, EmergencyTimes user)
        {
            String myQuery = "DELETE FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID=@databaseID) AND (EmergencyTimes.recordID=@recordID));";
            SqlCommand myCommand = new SqlCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@databaseID", System.Data.SqlDbType.Int).Value = user.databaseID;
            myCommand.Parameters.Add("@recordID", System.Data.SqlDbType.Int).Value = user.recordID;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Wraps TELREVEXEmergencyTimesDelete1SQL with its own connection. Failures are logged but
        /// error is not set, and a pair that matches no row deletes nothing without being reported.
        /// </summary>
        public void TELREVEXEmergencyTimesDeleteSQL(EmergencyTimes user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The connection must already be open here because
                    // TELREVEXEmergencyTimesDelete1SQL does not open one itself.
                    TELREVEXEmergencyTimesDelete1SQL(ref myConnection, user);
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("TELREVEXEmergencyTimesDeleteSQL:" + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

    }
}
