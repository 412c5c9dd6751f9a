using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes event rows in one of three ways. Mode 1 matches bookingId against id. Mode 2
        /// matches the eventId string. Any other mode, 0 included, matches compteur against id, so
        /// an unexpected mode removes at most the row whose key equals id.
        /// </summary>
        public void TVTRoomTVToolsEventDeleteSQL(int id, string eventId, int mode)
        {
            SqlConnection conn = null;
            try
            {
                AjouteDebugSQL("TVTRoomTVToolsEventDeleteSQL mode=" + mode.ToString() + " eventId=" + eventId);

                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery;
                    switch (mode)
                    {
                        case 1:// bookingId
                            // The numeric id is concatenated into the text. Only mode 2 uses a
                            // bound parameter, because its key is a string.
                            myQuery = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.bookingId)=" + id.ToString() + "));";
                            break;
                        case 2:// eventId
                            myQuery = "DELETE FROM RoomTVToolsEvents WHERE (RoomTVToolsEvents.eventId=@eventId);";
                            break;
                        default:// compteur
                            myQuery = "DELETE FROM RoomTVToolsEvents WHERE (((RoomTVToolsEvents.compteur)=" + id.ToString() + "));";
                            break;
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);

                    // The @eventId parameter is added in every mode so that a single command setup
                    // serves all three query texts. Only the mode 2 text refers to it.
                    myCommand.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = eventId;
                    myCommand.Connection = conn;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                // The connection is released by the finally block below, both on this path and on
                // the exception path.
                return;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTRoomTVToolsEventDeleteSQL: exception: " + ex.Message);
                // The failure is only recorded in error, and the method returns normally. A caller
                // that must know whether the delete happened has to inspect error afterwards.
                error = ex.Message;
                return;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one event row and returns the same object with compteur set to the generated
        /// key. faitArgument runs on the object before anything else, outside the try, so an
        /// exception there reaches the caller. The INSERT mixes two styles of value. Numeric and
        /// flag-like fields are written into the text as quoted literals. Strings and dates go
        /// through typed parameters.
        /// </summary>
        public TVTRoomTVToolsEventBDD TVTRoomTVToolsEventAddSQL(TVTRoomTVToolsEventBDD user)
        {
            user.faitArgument();
            SqlConnection conn = null;
            AjouteDebugSQL("TVTRoomTVToolsEventAddSQL");
            try
            {
                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    // The VALUES list built below must follow these 40 columns one for one, in the
                    // same order. Adding or moving a column means editing both lists at the same
                    // position.
                    string myQuery = "INSERT INTO RoomTVToolsEvents([roomId],[eventId],[status],[author],[authorMail],[authorId],[StartDate],[EndDate],[CreatedDate],[lastModifiedDate],[lastModifiedBy],[lastModifiedId],[Param1],[Param2],[Param3],[Param4],[Param5],[title],[description],[participants],[attachment1],[attachment2],[attachment3],[colorID],[categories],[location],[alterName],[recurrenceType],[recurrence],[exception],[recurringEventId],[placeN],[placeT],[linked],[synchro],[confCode],[confirmed],[batId],[solId],[doNotShow]) VALUES (";
                    // A value such as roomId 12 becomes the literal '12', and the server converts
                    // it to the column type.
                    myQuery = myQuery + "'" + user.roomId.ToString() + "',";
                    // Each @name placeholder here must have a matching Parameters.Add call further
                    // down, or the command fails when it executes.
                    myQuery = myQuery + "@eventId,";
                    myQuery = myQuery + "'" + user.status.ToString() + "',";
                    myQuery = myQuery + "@author,";
                    myQuery = myQuery + "@authorMail,";
                    myQuery = myQuery + "'" + user.authorId.ToString() + "',";
                    myQuery = myQuery + "@StartDate,";
                    myQuery = myQuery + "@EndDate,";
                    myQuery = myQuery + "@CreatedDate,";
                    myQuery = myQuery + "@lastModifiedDate,";
                    myQuery = myQuery + "@lastModifiedBy,";
                    myQuery = myQuery + "'" + user.lastModifiedId.ToString() + "',";
                    myQuery = myQuery + "@Param1,";
                    myQuery = myQuery + "@Param2,";
                    myQuery = myQuery + "@Param3,";
                    myQuery = myQuery + "@Param4,";
                    myQuery = myQuery + "@Param5,";
                    myQuery = myQuery + "@title,";
                    myQuery = myQuery + "@description,";
                    myQuery = myQuery + "@participants,";
                    myQuery = myQuery + "@attachment1,";
                    myQuery = myQuery + "@attachment2,";
                    myQuery = myQuery + "@attachment3,";
                    myQuery = myQuery + "@colorID,";
                    myQuery = myQuery + "@categories,";
                    myQuery = myQuery + "@location,";
                    myQuery = myQuery + "@alterName,";
                    myQuery = myQuery + "'" + user.recurrenceType.ToString() + "',";
                    myQuery = myQuery + "@recurrence,";
                    myQuery = myQuery + "@exception,";
                    myQuery = myQuery + "'" + user.recurringEventId.ToString() + "',";
                    myQuery = myQuery + "@placeN,";
                    myQuery = myQuery + "@placeT,";
                    myQuery = myQuery + "'" + user.linked.ToString() + "',";
                    myQuery = myQuery + "'" + user.synchro.ToString() + "',";
                    myQuery = myQuery + "'" + user.confCode.ToString() + "',";
                    myQuery = myQuery + "'" + user.confirmed.ToString() + "',";
                    myQuery = myQuery + "'" + user.batId.ToString() + "',";
                    myQuery = myQuery + "'" + user.solId.ToString() + "',";
                    myQuery = myQuery + "'" + user.doNotShow.ToString() + "');";

                    // The logged text shows parameter names, not their values. The dates and
                    // strings therefore do not appear in the debug output.
                    AjouteDebugSQL("TVTRoomTVToolsEventAddSQL: myQuery=" + myQuery);

                    SqlCommand myCommand = new SqlCommand(myQuery);


                    myCommand.Parameters.Add("@eventId", System.Data.SqlDbType.NVarChar, 4000).Value = user.eventId;
                    myCommand.Parameters.Add("@author", System.Data.SqlDbType.NVarChar, 512).Value = user.author;
                    myCommand.Parameters.Add("@authorMail", System.Data.SqlDbType.NVarChar, 512).Value = user.authorMail;
                    myCommand.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                    myCommand.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                    // CreatedDate always takes the current UTC clock at insert time. Whatever the
                    // object holds for it is ignored.
                    myCommand.Parameters.Add("@CreatedDate", System.Data.SqlDbType.DateTime).Value = DateTime.UtcNow;
                    myCommand.Parameters.Add("@lastModifiedDate", System.Data.SqlDbType.DateTime).Value = user.lastModifiedDate;
                    myCommand.Parameters.Add("@lastModifiedBy", System.Data.SqlDbType.NVarChar, 512).Value = user.lastModifiedBy;
                    // The Param fields and description are bound as the Text type with no length,
                    // unlike the 512-character NVarChar fields around them.
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.Text).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.Text).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.Text).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.Text).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.Text).Value = user.Param5;
                    myCommand.Parameters.Add("@title", System.Data.SqlDbType.NVarChar, 512).Value = user.title;
                    myCommand.Parameters.Add("@description", System.Data.SqlDbType.Text).Value = user.description;
                    myCommand.Parameters.Add("@participants", System.Data.SqlDbType.NVarChar, 512).Value = user.participants;
                    myCommand.Parameters.Add("@attachment1", System.Data.SqlDbType.NVarChar, 512).Value = user.attachment1;
                    myCommand.Parameters.Add("@attachment2", System.Data.SqlDbType.NVarChar, 512).Value = user.attachment2;
                    myCommand.Parameters.Add("@attachment3", System.Data.SqlDbType.NVarChar, 512).Value = user.attachment3;
                    myCommand.Parameters.Add("@colorID", System.Data.SqlDbType.NVarChar, 512).Value = user.colorID;
                    myCommand.Parameters.Add("@categories", System.Data.SqlDbType.NVarChar, 512).Value = user.categories;
                    myCommand.Parameters.Add("@location", System.Data.SqlDbType.NVarChar, 512).Value = user.location;
                    myCommand.Parameters.Add("@alterName", System.Data.SqlDbType.NVarChar, 512).Value = user.alterName;
                    myCommand.Parameters.Add("@recurrence", System.Data.SqlDbType.NVarChar, 512).Value = user.recurrence;
                    myCommand.Parameters.Add("@exception", System.Data.SqlDbType.NVarChar, 512).Value = user.exception;
                    myCommand.Parameters.Add("@placeN", System.Data.SqlDbType.NVarChar, 512).Value = user.placeN;
                    myCommand.Parameters.Add("@placeT", System.Data.SqlDbType.NVarChar, 512).Value = user.placeT;

                    myCommand.Connection = conn;
                    // The INSERT must run before the identity query. Both share this command and
                    // its open connection, so @@Identity is read in the same session.
                    myCommand.ExecuteNonQuery();

                    // recupere le compteur
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    // ExecuteScalar returns the identity as a numeric object, and Convert.ToInt32
                    // turns it into the int key. For example, a new row numbered 57 leaves
                    // user.compteur equal to 57.
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
                return user;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTRoomTVToolsEventAddSQL: error=" + ex.Message);
                error = ex.Message;
                // The caller gets back the object it passed in. On failure compteur keeps its
                // previous value, so error is the only sign that the insert did not happen.
                return user;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads recurrence occurrences filtered by mode. Mode 0 filters on compteur, 1 on roomId,
        /// 2 on eventId, 4 on roomId inside a date window, and 5 on eventId inside a date window.
        /// Any other mode, 3 included, leaves the query text empty. ExecuteReader then throws, and
        /// the method returns an empty list with error set.
        /// </summary>
        public List<TVTRoomTVToolsEventRecurBDD> getTVTRoomTVToolsEventsRecurSQL(int id, int mode, DateTime dt, int nbreJour = 1)
        {
            List<TVTRoomTVToolsEventRecurBDD> ret = new List<TVTRoomTVToolsEventRecurBDD>();
            SqlConnection conn = null;
            try
            {
                // The value flag marks the two date-window modes, which need the @maDate and
                // @maDateEnd parameters bound below.
                int value = 0;
                conn = new SqlConnection(this.myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery="";
                    switch (mode)
                    {
                        case 0:// compteur
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.compteur=" + id.ToString() + ";";
                            break;
                        case 1: // roomId
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.roomId="+id.ToString()+";";
                            break;
                        case 2:// eventId
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.eventId=" + id.ToString() + ";";
                            break;

                        case 4: // roomId et date
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.roomId=" + id.ToString() + "AND (RoomTVToolsEventsRecur.StartDate BETWEEN @maDate AND @maDateEnd);";
                            value = 1;
                            break;
                        case 5: // eventId et date
                            myQuery = "SELECT * FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.eventId=" + id.ToString() + "AND (RoomTVToolsEventsRecur.StartDate BETWEEN @maDate AND @maDateEnd);";
                            value = 1;
                            break;


                    }

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = conn;
                    if (value == 1)
                    {
                        // BETWEEN includes both ends of the window, which runs from dt to dt plus
                        // nbreJour days. With dt at midnight and the default nbreJour of 1, an
                        // occurrence starting exactly at the next midnight matches. With nbreJour
                        // = 3 the window spans 72 hours.
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                        myCommand.Parameters.Add("@maDateEnd", System.Data.SqlDbType.DateTime).Value = dt.AddDays(nbreJour);
                    }

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        // Columns are read by position from SELECT *, so the table must keep the
                        // order compteur, solId, batId, roomId, eventId, StartDate, EndDate. A
                        // NULL column leaves the object's default value in that field.
                        TVTRoomTVToolsEventRecurBDD user = new TVTRoomTVToolsEventRecurBDD();

                        if (!myReader.IsDBNull(0))
                            user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            user.solId = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            user.batId = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3))
                            user.roomId = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            user.eventId = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5))
                            user.StartDate = myReader.GetDateTime(5);
                        if (!myReader.IsDBNull(6))
                            user.EndDate = myReader.GetDateTime(6);
                        ret.Add(user);
                    }
                    // The reader is closed before the finally block closes the connection. On an
                    // exception it is left to the connection's disposal.
                    myReader.Close();
                    myReader.Dispose();
                }
                return ret;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
                // If reading fails partway, the rows already added are still returned together
                // with the error.
                return ret;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }



        /// <summary>
        /// Mode 1 removes every occurrence that carries the given eventId. Any other mode removes
        /// the single occurrence whose compteur equals id.
        /// </summary>
        public void TVTRoomTVToolsEventRecurDeleteSQL(int id, int mode)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery;
                    if (mode == 1)
                        myQuery = "DELETE FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.eventId=" + id.ToString() + ";";
                    else
                        myQuery = "DELETE FROM RoomTVToolsEventsRecur WHERE RoomTVToolsEventsRecur.compteur=" + id.ToString() + ";";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = conn;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTRoomTVToolsEventRecurDeleteSQL: exception: " + ex.Message);
                error = ex.Message;
                return;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts every occurrence in the list over one shared connection. A null or empty list
        /// returns before any connection is opened. There is no transaction. If item k fails, items
        /// before it stay inserted, the rest are skipped, and error is set. Generated keys are not
        /// read back, so compteur on the items is not updated.
        /// </summary>
        public void TVTRoomTVToolsEventRecurAddSQL(List<TVTRoomTVToolsEventRecurBDD> userl)
        {
            SqlConnection conn = null;
            AjouteDebugSQL("TVTRoomTVToolsEventRecurAddSQL");
            if (userl == null)
                return;
            if (userl.Count == 0)
                return;
            try
            {
                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery;
                    int i;
                    for (i = 0; i < userl.Count; i++)
                    {
                        TVTRoomTVToolsEventRecurBDD user = userl[i];
                        // The text is rebuilt for each item, because the numeric fields are
                        // embedded in it as quoted literals.
                        myQuery = "INSERT INTO RoomTVToolsEventsRecur([solId],[batId],[roomId],[eventId],[StartDate],[EndDate]) VALUES (";
                        myQuery = myQuery + "'" + user.solId.ToString() + "',";
                        myQuery = myQuery + "'" + user.batId.ToString() + "',";
                        myQuery = myQuery + "'" + user.roomId.ToString() + "',";
                        myQuery = myQuery + "'" + user.eventId.ToString() + "',";

                        myQuery = myQuery + "@StartDate,";
                        myQuery = myQuery + "@EndDate);";

                        AjouteDebugSQL("TVTRoomTVToolsEventRecurAddSQL: myQuery=" + myQuery);

                        // A new command is created per item, so the two date parameters are added
                        // fresh each time and are not added twice to one command.
                        SqlCommand myCommand = new SqlCommand(myQuery);
                        myCommand.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = user.StartDate;
                        myCommand.Parameters.Add("@EndDate", System.Data.SqlDbType.DateTime).Value = user.EndDate;
                        myCommand.Connection = conn;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTRoomTVToolsEventRecurAddSQL: error=" + ex.Message);
                error = ex.Message;
                return;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Mode 1 returns the states whose compteurC equals id. Any other mode ignores id and
        /// returns every row of ComputersStates. Columns are read by position: compteur, compteurC,
        /// compteurEVW, state, stateDate.
        /// </summary>
        public List<TVTComputerState> getTVTComputerStatesSQL(int id, int mode)
        {
            List<TVTComputerState> ret = new List<TVTComputerState>();
            SqlConnection conn = null;
            try
            {

                conn = new SqlConnection(this.myConnectionStringRead);
                if (conn != null)
                {
                    conn.Open();

                    string myQuery = "";
                    if (mode == 1)
                        myQuery = "SELECT * FROM ComputersStates WHERE ComputersStates.compteurC=" + id.ToString() + ";";
                    else
                        myQuery = "SELECT * FROM ComputersStates;";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = conn;

                    SqlDataReader myReader;
                    myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTComputerState user = new TVTComputerState();

                        if (!myReader.IsDBNull(0))
                            user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1))
                            user.compteurC = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2))
                            user.compteurEVW = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3))
                            user.state = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4))
                            user.stateDate = myReader.GetDateTime(4);
                        ret.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                return ret;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL(error);
                return ret;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }



        /// <summary>
        /// A compteur of 0 means the state has not been stored yet, so it is inserted. The insert
        /// writes the new key back into the same object. A second call with that object therefore
        /// becomes an update of the row.
        /// </summary>
        public void updateOrCreateTVTComputerStatesSQL(TVTComputerState user)
        {
            if (user.compteur != 0)
                TVTComputerStateUpdateSQL(user);
            else
                TVTComputerStatedAddSQL(user);
        }
        /// <summary>
        /// Overwrites compteurC, compteurEVW, state and stateDate of the row whose key equals
        /// user.compteur. If no row has that key, nothing changes and no error is reported.
        /// </summary>
        public void TVTComputerStateUpdateSQL(TVTComputerState user)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "UPDATE ComputersStates SET ";
                    // The integer fields are written as quoted literals, while stateDate is bound
                    // as a DateTime parameter.
                    myQuery = myQuery + "ComputersStates.[compteurC]='" + user.compteurC.ToString() + "'";
                    myQuery = myQuery + ",ComputersStates.[compteurEVW]='" + user.compteurEVW.ToString() + "'";
                    myQuery = myQuery + ",ComputersStates.[state]='" + user.state.ToString() + "'";
                    myQuery = myQuery + ",ComputersStates.[stateDate]=@maDate";
                    myQuery = myQuery + " WHERE ((ComputersStates.Compteur)=" + user.compteur.ToString() + ");";
                    
                    AjouteDebugSQL("TVTComputerStateUpdateSQL:"+myQuery);

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.stateDate;

                    myCommand.Connection = conn;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("TVTComputerStateUpdateSQL: error:" + error);
                return;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }


        /// <summary>
        /// Mode 1 deletes every state row belonging to compteurC = id. Any other mode deletes the
        /// single row whose compteur equals id. Failures are stored in error but are not written to
        /// the debug log.
        /// </summary>
        public void TVTComputerStateDeleteSQL(int id, int mode)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery="";
                    if (mode == 1)
                        myQuery = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteurC)=" + id.ToString() + "));";
                    else
                        myQuery = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteur)=" + id.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = conn;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                
                return;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }



        /// <summary>
        /// Inserts a state row and stores its generated key in user.compteur, which the caller sees
        /// because the object is updated in place. On failure the message is only logged: error is
        /// not set, and compteur keeps its old value.
        /// </summary>
        public void TVTComputerStatedAddSQL(TVTComputerState user)
        {
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(this.myConnectionString);
                if (conn != null)
                {
                    conn.Open();
                    string myQuery = "INSERT INTO ComputersStates([compteurC],[compteurEVW],[state],[stateDate]) VALUES (";
                    myQuery = myQuery + "'" + user.compteurC.ToString() + "',";
                    myQuery = myQuery + "'" + user.compteurEVW.ToString() + "',";
                    myQuery = myQuery + "'" + user.state.ToString() + "',";
                    myQuery = myQuery + "@maDate);";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.stateDate;

                    myCommand.Connection = conn;
                    myCommand.ExecuteNonQuery();



                    // The identity query reuses the command and connection of the INSERT just
                    // executed, so it reads the key generated in this session.
                    myQuery = "Select @@Identity";
                    myCommand.CommandText = myQuery;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
                
                return;
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTComputerStateAddSql error="+ex.Message);
                return;
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    conn.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns every emergency time window stored for the given databaseID. Columns are read by
        /// position: compteur, databaseID, recordID, dtStart, dtEnd, Param1 to Param4. GetString
        /// needs character columns in positions 5 to 8. NULL values leave the default field value.
        /// On failure the rows read so far are returned and error is set.
        /// </summary>
        public List<EmergencyTimes> getEmergencyTimesListSQL(int databaseID)
    {
        List<EmergencyTimes> ret = new List<EmergencyTimes>();
        SqlConnection conn = null;
        try
        {

            conn = new SqlConnection(this.myConnectionStringRead);
            if (conn != null)
            {
                conn.Open();

                    string myQuery = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID)=" + databaseID.ToString() + ");";

                SqlCommand myCommand = new SqlCommand(myQuery);
                myCommand.Connection = conn;

                SqlDataReader myReader;
                myReader = myCommand.ExecuteReader();

                while (myReader.Read())
                {
                    EmergencyTimes user = new EmergencyTimes();

                    if (!myReader.IsDBNull(0))
                        user.compteur = myReader.GetInt32(0);
                    if (!myReader.IsDBNull(1))
                        user.databaseID = myReader.GetInt32(1);
                    if (!myReader.IsDBNull(2))
                        user.recordID = myReader.GetInt32(2);
                    if (!myReader.IsDBNull(3))
                        user.dtStart = myReader.GetDateTime(3);
                    if (!myReader.IsDBNull(4))
                        user.dtEnd = myReader.GetDateTime(4);
                    if (!myReader.IsDBNull(5))
                        user.Param1 = myReader.GetString(5);
                    if (!myReader.IsDBNull(6))
                        user.Param2 = myReader.GetString(6);
                    if (!myReader.IsDBNull(7))
                        user.Param3 = myReader.GetString(7);
                    if (!myReader.IsDBNull(8))
                        user.Param4 = myReader.GetString(8);
                    ret.Add(user);
                }
                myReader.Close();
                myReader.Dispose();
            }
            return ret;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            AjouteDebugSQL("getEmergencyTimesListSQL: error:"+error);
            return ret;
        }
        finally
        {
            if (conn != null)
            {
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
                conn.Dispose();
            }
        }
    }
    }
}
