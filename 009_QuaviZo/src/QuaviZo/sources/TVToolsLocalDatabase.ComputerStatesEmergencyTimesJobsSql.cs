/*
 * Maps rows of the ComputersStates, EmergencyTimes, scheduledJobs and Languages tables to and from
 * TVTComputerState, EmergencyTimes, ScheduledJobs and TVTLangue objects. Each method that opens a
 * connection does so itself, reading through myConnectionStringRead and writing through
 * myConnectionString, and closes it in finally. The two Delete1SQL helpers instead run on a
 * connection their caller has already opened. Failures are caught by the connection-owning methods
 * and go to the shared error field, TVT.AjouteDebug, or both, so callers get an empty list or an
 * unchanged object rather than an exception. Inserts read Select @@Identity to fill compteur, the
 * key the updates match on.
 */
using System;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns ComputersStates rows as TVTComputerState objects. With mode 1 only rows whose
        /// compteurC equals id are returned; with any other mode every row is returned and id is
        /// ignored. Columns are read by position 0 to 4, so SELECT * maps correctly only while the
        /// table keeps the order compteur, compteurC, compteurEVW, state, stateDate.
        /// </summary>
        public System.Collections.Generic.List<TVTComputerState> getTVTComputerStatesSQL(int id, int mode)
        {
            // Created before the try so the caller always gets a list: empty when the query fails
            // early, partial when it fails midway through reading.
            System.Collections.Generic.List<TVTComputerState> myList = new System.Collections.Generic.List<TVTComputerState>();
            SqlConnection myConnection = null;
            // Masking TickCount with Int32.MaxValue clears the sign bit, so the start stamp is
            // never negative. The later difference is the elapsed time in milliseconds: for
            // example, 1000 at the start and 1250 at the end logs 250ms.
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                // List queries use the read connection string; every insert, update and delete
                // here uses myConnectionString instead.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq = "";
                    if (mode == 1)
                    {
                        // id is an int, so its text is only digits and an optional sign; for
                        // example, id 7 gives WHERE ComputersStates.compteurC=7.
                        lq = "SELECT * FROM ComputersStates WHERE ComputersStates.compteurC=" + id.ToString() + ";";
                    }
                    else
                    {
                        lq = "SELECT * FROM ComputersStates;";
                    }
                    // The command gets its connection on the next line, before it is executed;
                    // without it ExecuteReader would fail.
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader;
                    reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // A fresh object for each row. A NULL column is skipped, so that field
                        // keeps whatever value TVTComputerState starts with.
                        TVTComputerState tvtU = new TVTComputerState();
                        if (!reader.IsDBNull(0))
                        {
                            tvtU.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            tvtU.compteurC = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            tvtU.compteurEVW = reader.GetInt32(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            tvtU.state = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            tvtU.stateDate = reader.GetDateTime(4);
                        }
                        myList.Add(tvtU);
                    }
                    // The reader is closed before the finally block closes the connection it runs
                    // on.
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // The message overwrites the shared error field, which other methods here also
                // set, and is logged. The method still returns whatever rows were read.
                error = e.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // Runs on success and on failure. The connection is closed only if Open got that
                // far, and is disposed in either case.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            // Duration is logged only when tracing is switched on; the query's result is not
            // affected either way.
            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("getTVTComputerStates: duration of SQL: " + time2.ToString() + "ms");
            }

            return myList;
        }


        /// <summary>
        /// Chooses the path by key. compteur 0 means the state has not been stored yet, so it is
        /// inserted and TVTComputerStatedAddSQL writes the new identity into compteur. Any other
        /// value updates the row carrying that compteur.
        /// </summary>
        public void updateOrCreateTVTComputerStatesSQL(TVTComputerState user)
        {
            if (user.compteur != 0)
            {
                TVTComputerStateUpdateSQL(user);
            }
            else
            {
                TVTComputerStatedAddSQL(user);
            }
        }

        //update
        public void TVTComputerStateUpdateSQL(TVTComputerState user)
        {
            SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                // Writes go through myConnectionString, not the read connection string used by the
                // list query above.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq = "";
                    lq = "UPDATE ComputersStates" + " SET ";
                    // The integer fields are embedded as quoted text built with ToString.
                    // stateDate goes through the typed @maDate parameter, so its value does not
                    // depend on how dates would format as text.
                    lq = lq + "ComputersStates.[compteurC]='" + user.compteurC.ToString() + "'";
                    lq = lq + ",ComputersStates.[compteurEVW]='" + user.compteurEVW.ToString() + "'";
                    lq = lq + ",ComputersStates.[state]='" + user.state.ToString() + "'";
                    lq = lq + ",ComputersStates.[stateDate]=@maDate";

                    lq = lq + " WHERE ((ComputersStates.Compteur)=" + user.compteur.ToString() + ");";
                    // Logs the statement text before it runs; the date shows only as @maDate
                    // because its value lives in the parameter collection.
                    TVT.AjouteDebug("TVTComputerStateUpdateSQL:" + lq);
                    SqlCommand myCommand = new SqlCommand(lq);
                    // The parameter name must match the @maDate placeholder in the text exactly,
                    // and it must be added before ExecuteNonQuery.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                // Failures are stored in error and logged; the caller gets no other signal.
                TVT.AjouteDebug("TVTComputerStateUpdateSQL: error:" + error);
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

            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTComputerStateUpdate: duration of SQL: " + time2.ToString() + "ms");
            }
        }

        //delete
        public void TVTComputerStateDeleteSQL(int id, int mode)
        {
            SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Open can throw; the catch and finally below still handle a connection that
                    // never opened.
                    myConnection.Open();
                    string lq = "";
                    if (mode == 1)
                    {
                        lq = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteurC)=" + id.ToString() + "));";
                    }
                    else
                    {
                        lq = "DELETE FROM ComputersStates WHERE (((ComputersStates.compteur)=" + id.ToString() + "));";
                    }
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // A failure here is recorded only in the error field; nothing is logged.
                error = e.Message;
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

            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;

                TVT.AjouteDebug("TVTComputerStateDelete: duration of SQL: " + time2.ToString() + "ms");
            }
        }

        //add
        public void TVTComputerStatedAddSQL(TVTComputerState user)
        {
            SqlConnection myConnection = null;
            int time1;
            time1 = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq = "";
                    // The three integer fields are embedded as quoted text, and stateDate is bound
                    // through @maDate, as in the update.
                    lq = "INSERT INTO ComputersStates([compteurC],[compteurEVW],[state],[stateDate]) VALUES (";
                    lq = lq + "'" + user.compteurC.ToString() + "',";
                    lq = lq + "'" + user.compteurEVW.ToString() + "',";
                    lq = lq + "'" + user.state.ToString() + "',";
                    lq = lq + "@maDate);";
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = user.stateDate;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    //get insert id
                    lq = "Select @@Identity";
                    // @@Identity is read on the same open connection right after the INSERT, by
                    // reusing the command with its text replaced.
                    myCommand.CommandText = lq;
                    // The identity comes back as a decimal value, which Convert.ToInt32 turns into
                    // the int key.
                    user.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // The message is only logged and error is left unchanged. user.compteur keeps its
                // previous value if either the insert or the identity read failed.
                TVT.AjouteDebug("TVTComputerStateAddSql error=" + e.Message);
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

            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("TVTComputerStateAdd: duration of SQL: " + time2.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns every EmergencyTimes row whose databaseID matches, reading nine columns by
        /// position: compteur, databaseID, recordID, dtStart, dtEnd, then Param1 to Param4. There
        /// is no ORDER BY, so rows come in whatever order the server returns. Unlike most readers
        /// here, this method logs no duration.
        /// </summary>
        public System.Collections.Generic.List<EmergencyTimes> getEmergencyTimesListSQL(int databaseID)
        {
            System.Collections.Generic.List<EmergencyTimes> myList = new System.Collections.Generic.List<EmergencyTimes>();
            SqlConnection myConnection = null;

            try
            {
                // Reads through the read connection string, like the other list queries.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID)=" + databaseID.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader;
                    reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        EmergencyTimes tvtU = new EmergencyTimes();
                        if (!reader.IsDBNull(0))
                        {
                            tvtU.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            tvtU.databaseID = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            tvtU.recordID = reader.GetInt32(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            tvtU.dtStart = reader.GetDateTime(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            tvtU.dtEnd = reader.GetDateTime(4);
                        }
                        // The Param columns are read with GetString, so they must hold character
                        // data; a NULL leaves that field at its default.
                        if (!reader.IsDBNull(5))
                        {
                            tvtU.Param1 = reader.GetString(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            tvtU.Param2 = reader.GetString(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            tvtU.Param3 = reader.GetString(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            tvtU.Param4 = reader.GetString(8);
                        }
                        myList.Add(tvtU);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // On failure the method returns the rows read so far, and the message goes to both
                // error and the log.
                error = e.Message;
                TVT.AjouteDebug("getEmergencyTimesListSQL: error:" + error);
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
            return myList;
        }

        //update
        public EmergencyTimes TVTEmergencyTimesUpdateSQL(EmergencyTimes user)
        {
            SqlConnection myConnection = null;
            int time1;
            time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq;
                    // Both parts of the key are ints embedded as text; only rows matching both are
                    // selected.
                    lq = "SELECT * FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID=" + user.databaseID.ToString() + ") AND (EmergencyTimes.recordID=" + user.recordID.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader;
                    reader = myCommand.ExecuteReader();
                    // oneRecord starts true and turns false at the first row, so true after the
                    // loop means no row exists for the pair; the insert branch below depends on
                    // this.
                    bool oneRecord = true;
                    bool firstRecord = true;
                    System.Collections.Generic.List<int> myDelList = null;
                    while (reader.Read())
                    {
                        // Only the first row's key is kept, in user.compteur; every later row for
                        // the same pair is queued for deletion.
                        if (firstRecord)
                        {
                            firstRecord = false;
                            if (!reader.IsDBNull(0))
                            {
                                user.compteur = reader.GetInt32(0);
                            }
                            oneRecord = false;
                        }
                        else
                        {
                            int tmpId = 0;
                            if (!reader.IsDBNull(0))
                            {
                                tmpId = reader.GetInt32(0);
                            }
                            // The list is created only when a second row appears, so it stays null
                            // when the pair has at most one row. A later row whose key is NULL or
                            // 0 is not queued.
                            if (myDelList == null) myDelList = new System.Collections.Generic.List<int>();
                            if (tmpId != 0) myDelList.Add(tmpId);
                        }
                    }
                    // The reader must be closed before any other command runs on this connection:
                    // SqlClient allows only one open reader per connection unless multiple active
                    // result sets are enabled.
                    reader.Close();
                    reader.Dispose();

                    // if we had some records that are too much, erase them
                    if (myDelList != null)
                    {
                        for (int i = 0; i < myDelList.Count; i++)
                        {
                            // Each surplus row is deleted by its own compteur, one statement and
                            // round trip per key.
                            lq = "DELETE FROM EmergencyTimes WHERE (EmergencyTimes.compteur=" + myDelList[i].ToString() + ");";
                            myCommand = new SqlCommand(lq);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }

                    // if we had at least one record, set it with the new values
                    if (oneRecord == false)
                    {
                        // The kept row's databaseID and recordID stay as they are; only the two
                        // dates and the four params are replaced, all bound as typed parameters.
                        lq = "UPDATE EmergencyTimes" + " SET EmergencyTimes.[dtStart]=@dtStart,EmergencyTimes.[dtEnd]=@dtEnd";
                        lq = lq + ",EmergencyTimes.[Param1]=@Param1";
                        lq = lq + ",EmergencyTimes.[Param2]=@Param2";
                        lq = lq + ",EmergencyTimes.[Param3]=@Param3";
                        lq = lq + ",EmergencyTimes.[Param4]=@Param4";
                        // user.compteur here is the key of the first row the select returned, not
                        // necessarily the value the caller passed in.
                        lq = lq + " WHERE ((EmergencyTimes.Compteur)=" + user.compteur.ToString() + ");";
                        TVT.AjouteDebug("TVTEmergencyTimesUpdateSQL:" + lq);

                        myCommand = new SqlCommand(lq);
                        myCommand.Parameters.Add("@dtStart", System.Data.SqlDbType.DateTime).Value = user.dtStart;
                        myCommand.Parameters.Add("@dtEnd", System.Data.SqlDbType.DateTime).Value = user.dtEnd;
                        // Each Param is bound as NVarChar with size 4000; the update and the
                        // insert below use the same sizes.
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        // else if we had no record yet, insert a new one
                        lq = "INSERT INTO EmergencyTimes([databaseID],[recordID],[dtStart],[dtEnd],[Param1],[Param2],[Param3],[Param4]) VALUES (";
                        // This branch runs only when the pair had no row. databaseID and recordID
                        // are embedded as quoted text, and the other values use the same
                        // parameters as the update.
                        lq = lq + "'" + user.databaseID.ToString() + "',";
                        lq = lq + "'" + user.recordID.ToString() + "',";
                        lq = lq + "@dtStart,";
                        lq = lq + "@dtEnd,";
                        lq = lq + "@Param1,";
                        lq = lq + "@Param2,";
                        lq = lq + "@Param3,";
                        lq = lq + "@Param4);";
                        myCommand = new SqlCommand(lq);
                        myCommand.Parameters.Add("@dtStart", System.Data.SqlDbType.DateTime).Value = user.dtStart;
                        myCommand.Parameters.Add("@dtEnd", System.Data.SqlDbType.DateTime).Value = user.dtEnd;
                        myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        //get insert id
                        lq = "Select @@Identity";
                        myCommand.CommandText = lq;
                        // The new identity becomes user.compteur, which the returned object
                        // carries back to the caller.
                        user.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                        myCommand.Dispose();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Only logged, and error is not set. The object is still returned, and compteur
                // may already hold the first row's key even if a later delete or the update
                // failed.
                TVT.AjouteDebug("TVTEmergencyTimesUpdateSQL:" + e.Message);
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
            return user;
        }

        //delete
        public void TVTEmergencyTimesDelete1SQL(ref SqlConnection myConnection, EmergencyTimes user)
        {
            string lq; //queries
            lq = "DELETE FROM EmergencyTimes WHERE ((EmergencyTimes.databaseID=" + user.databaseID.ToString() + ") AND (EmergencyTimes.recordID=" + user.recordID.ToString() + "));";
            SqlCommand myCommand = new SqlCommand(lq);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Wraps TVTEmergencyTimesDelete1SQL with its own write connection and error handling;
        /// failures are only logged.
        /// </summary>
        public void TVTEmergencyTimesDeleteSQL(EmergencyTimes user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // The helper receives this connection by ref but never reassigns it, so the
                    // finally block below still closes the connection opened here.
                    TVTEmergencyTimesDelete1SQL(ref myConnection, user);
                }
            }
            catch (System.Exception e)
            {
                TVT.AjouteDebug("TVTEmergencyTimesDeleteSQL:" + e.Message);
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
        /// Returns one company's scheduledJobs rows sorted by name, reading sixteen columns by
        /// position from compteur through Param5. A NULL date column is simply not assigned, which
        /// is what the HasValue checks in the update and add methods rely on.
        /// </summary>
        public System.Collections.Generic.List<ScheduledJobs> getScheduledJobsListSQL(int company_ID)
        {
            System.Collections.Generic.List<ScheduledJobs> myList = new System.Collections.Generic.List<ScheduledJobs>();
            SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq;
                    // Sorting is done by the server's ORDER BY, so the list keeps that order.
                    lq = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=" + company_ID.ToString() + ") ORDER BY scheduledJobs.name;";
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader;
                    reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        // A fresh object for each row, filled column by column in the table's
                        // order.
                        ScheduledJobs TVTa = new ScheduledJobs();
                        if (!reader.IsDBNull(0))
                        {
                            TVTa.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            TVTa.company_ID = reader.GetInt32(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            TVTa.level = reader.GetInt32(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            TVTa.name = reader.GetString(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            TVTa.type = reader.GetInt32(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            TVTa.recurType = reader.GetInt32(5);
                        }
                        if (!reader.IsDBNull(6))
                        {
                            TVTa.recurInterval = reader.GetInt32(6);
                        }
                        if (!reader.IsDBNull(7))
                        {
                            TVTa.beginDate = reader.GetDateTime(7);
                        }
                        if (!reader.IsDBNull(8))
                        {
                            TVTa.endDate = reader.GetDateTime(8);
                        }
                        if (!reader.IsDBNull(9))
                        {
                            TVTa.jobDate = reader.GetDateTime(9);
                        }
                        if (!reader.IsDBNull(10))
                        {
                            TVTa.lastExecuted = reader.GetDateTime(10);
                        }
                        if (!reader.IsDBNull(11))
                        {
                            TVTa.Param1 = reader.GetString(11);
                        }
                        if (!reader.IsDBNull(12))
                        {
                            TVTa.Param2 = reader.GetString(12);
                        }
                        if (!reader.IsDBNull(13))
                        {
                            TVTa.Param3 = reader.GetString(13);
                        }
                        if (!reader.IsDBNull(14))
                        {
                            TVTa.Param4 = reader.GetString(14);
                        }
                        if (!reader.IsDBNull(15))
                        {
                            TVTa.Param5 = reader.GetString(15);
                        }
                        myList.Add(TVTa);
                    }
                    reader.Close();
                    reader.Dispose();
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                // On failure the method returns the jobs read so far and records the message in
                // error and the log.
                TVT.AjouteDebug("getScheduledJobsListCE: error:" + error);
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
            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("getScheduledJobsList: duration of SQL: " + time2.ToString() + "ms");
            }
            return myList;
        }

        //update
        public void ScheduledJobsUpdateSQL(ScheduledJobs user)
        {
            SqlConnection myConnection = null;
            int time1;
            time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq;
                    // These fixed defaults are the same ones ScheduledJobsAddSQL uses, with the
                    // later value for endDate. For example, a job with no endDate is saved with
                    // that later value, and the next getScheduledJobsListSQL returns it with
                    // endDate set.
                    DateTime beginDate = new DateTime(2000, 1, 1);
                    DateTime endDate = new DateTime(2040, 1, 1);
                    DateTime jobDate = new DateTime(2000, 1, 1);
                    DateTime lastExecuted = new DateTime(2000, 1, 1);
                    if (user.beginDate.HasValue)
                    {
                        beginDate = user.beginDate.Value;
                    }
                    if (user.endDate.HasValue)
                    {
                        endDate = user.endDate.Value;
                    }
                    if (user.jobDate.HasValue)
                    {
                        jobDate = user.jobDate.Value;
                    }
                    if (user.lastExecuted.HasValue)
                    {
                        lastExecuted = user.lastExecuted.Value;
                    }
                    // name and the Param fields go through typed parameters, while level, type,
                    // recurType and recurInterval are embedded as quoted text.
                    lq = "UPDATE scheduledJobs" + " SET scheduledJobs.[name]=@name";
                    lq = lq + ",scheduledJobs.[level]='" + user.level.ToString() + "'";
                    lq = lq + ",scheduledJobs.[type]='" + user.type.ToString() + "'";
                    lq = lq + ",scheduledJobs.[recurType]='" + user.recurType.ToString() + "'";
                    lq = lq + ",scheduledJobs.[recurInterval]='" + user.recurInterval.ToString() + "'";
                    lq = lq + ",scheduledJobs.[beginDate]=@maDate1";
                    lq = lq + ",scheduledJobs.[endDate]=@maDate2";
                    lq = lq + ",scheduledJobs.[jobDate]=@maDate3";
                    lq = lq + ",scheduledJobs.[lastExecuted]=@maDate4";
                    lq = lq + ",scheduledJobs.[Param1]=@Param1";
                    lq = lq + ",scheduledJobs.[Param2]=@Param2";
                    lq = lq + ",scheduledJobs.[Param3]=@Param3";
                    lq = lq + ",scheduledJobs.[Param4]=@Param4";
                    lq = lq + ",scheduledJobs.[Param5]=@Param5";
                    // The key is matched against compteur, which getScheduledJobsListSQL or
                    // ScheduledJobsAddSQL filled in.
                    lq = lq + " WHERE ((scheduledJobs.compteur)=" + user.compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(lq);
                    // Parameters are matched by name, so their order in the collection need not
                    // follow the order of the placeholders in the text.
                    myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = beginDate;
                    myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = endDate;
                    myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = jobDate;
                    myCommand.Parameters.Add("@maDate4", System.Data.SqlDbType.DateTime).Value = lastExecuted;
                    // name is bound with size 255 and each Param with size 4000, the same as in
                    // the insert.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // Stored in error and logged; the object is not changed.
                error = e.Message;
                TVT.AjouteDebug("ScheduledJobsUpdate: error: " + error);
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

            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + time2.ToString() + "ms");
            }
        }

        //delete
        public void ScheduledJobsDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string lq; //queries
            // id 0 is the all-rows case, with no company filter. For example,
            // ScheduledJobsDeleteSQL(0) empties the table for every company, while
            // ScheduledJobsDeleteSQL(12) removes only row 12.
            if (id == 0)
            {
                lq = "DELETE FROM scheduledJobs;";
            }
            else
            {
                lq = "DELETE FROM scheduledJobs WHERE (((scheduledJobs.Compteur)=" + id.ToString() + "));";
            }

            SqlCommand myCommand = new SqlCommand(lq);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Opens a write connection, runs ScheduledJobsDelete1SQL with the same id, and records a
        /// failure only in error.
        /// </summary>
        public void ScheduledJobsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            int time1;
            time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduledJobsDelete1SQL(ref myConnection, id);
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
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
            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + time2.ToString() + "ms");
            }
        }

        //add
        public void ScheduledJobsAddSQL(ScheduledJobs user, int company_ID)
        {
            SqlConnection myConnection = null;
            int time1;
            time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq;
                    DateTime beginDate = new DateTime(2000, 1, 1);
                    DateTime endDate = new DateTime(2040, 1, 1);
                    DateTime jobDate = new DateTime(2000, 1, 1);
                    DateTime lastExecuted = new DateTime(2000, 1, 1);
                    if (user.beginDate.HasValue)
                    {
                        beginDate = user.beginDate.Value;
                    }
                    if (user.endDate.HasValue)
                    {
                        endDate = user.endDate.Value;
                    }
                    if (user.jobDate.HasValue)
                    {
                        jobDate = user.jobDate.Value;
                    }
                    if (user.lastExecuted.HasValue)
                    {
                        lastExecuted = user.lastExecuted.Value;
                    }
                    // do SQL work
                    lq = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    // The company comes from the parameter, so the caller decides the owning
                    // company regardless of the object's own field.
                    lq = lq + "'" + company_ID.ToString() + "',";
                    lq = lq + "'" + user.level.ToString() + "',";
                    lq = lq + "@name,";
                    lq = lq + "'" + user.type.ToString() + "',";
                    lq = lq + "'" + user.recurType.ToString() + "',";
                    lq = lq + "'" + user.recurInterval.ToString() + "',";
                    lq = lq + "@maDate1,";
                    lq = lq + "@maDate2,";
                    lq = lq + "@maDate3,";
                    lq = lq + "@maDate4,";
                    lq = lq + "@Param1,";
                    lq = lq + "@Param2,";
                    lq = lq + "@Param3,";
                    lq = lq + "@Param4,";
                    lq = lq + "@Param5);";
                    // Logs only the job name, before the insert runs, so the entry appears even if
                    // the insert then fails.
                    TVT.AjouteDebug("ScheduledJobsAdd:" + user.name);
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = beginDate;
                    myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = endDate;
                    myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = jobDate;
                    myCommand.Parameters.Add("@maDate4", System.Data.SqlDbType.DateTime).Value = lastExecuted;
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    //get insert id
                    lq = "Select @@Identity";
                    // Same command and connection as the INSERT, so the identity returned is the
                    // one just created there.
                    myCommand.CommandText = lq;
                    // The key is written back only after both statements succeed; on failure
                    // user.compteur keeps its previous value.
                    user.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("ScheduledJobsAdd: error: " + error);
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

            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + time2.ToString() + "ms");
            }
        }

        /// <summary>
        /// Returns the Languages rows ordered by order1, reading six columns by position. If the
        /// table is empty, it inserts one French entry through a write connection and returns a
        /// list holding just that entry, so the result is empty only when a query fails.
        /// </summary>
        public System.Collections.Generic.List<TVTLangue> getTVTLangueSQL()
        {
            System.Collections.Generic.List<TVTLangue> myList = new System.Collections.Generic.List<TVTLangue>();

            SqlConnection myConnection = null;
            int time1 = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string lq;
                    // Reads through the read connection string; a write connection is opened only
                    // for the seeding insert below.
                    lq = "SELECT * FROM Languages ORDER BY Languages.order1;";
                    SqlCommand myCommand = new SqlCommand(lq);
                    myCommand.Connection = myConnection;
                    SqlDataReader reader;
                    reader = myCommand.ExecuteReader();
                    while (reader.Read())
                    {
                        TVTLangue P = new TVTLangue();
                        if (!reader.IsDBNull(0))
                        {
                            P.compteur = reader.GetInt32(0);
                        }
                        if (!reader.IsDBNull(1))
                        {
                            P.name = reader.GetString(1);
                        }
                        if (!reader.IsDBNull(2))
                        {
                            P.extension = reader.GetString(2);
                        }
                        if (!reader.IsDBNull(3))
                        {
                            P.Default = reader.GetInt32(3);
                        }
                        if (!reader.IsDBNull(4))
                        {
                            P.filename = reader.GetString(4);
                        }
                        if (!reader.IsDBNull(5))
                        {
                            P.order = reader.GetInt32(5);
                        }
                        // Rows arrive already sorted by order1, so the list keeps that order.
                        myList.Add(P);
                    }
                    reader.Close();
                    reader.Dispose();
                    // if the list is empty, create the first entry for French
                    if (myList.Count == 0)
                    {
                        // The read connection is closed and replaced by a write connection; the
                        // finally block then closes whichever connection myConnection holds at
                        // that point.
                        myConnection.Close();
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            // do SQL work
                            lq = "INSERT INTO Languages([name],[extension ],[filename]) VALUES (";
                            lq = lq + "@name,";
                            lq = lq + "@extension,";
                            lq = lq + "@filename);";
                            myCommand = new SqlCommand(lq);
                            // The same three values are written to the table and copied into the
                            // returned object, so the list matches what was stored. Default and
                            // order are not part of the insert and stay at the object's defaults.
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Français";
                            myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 50).Value = "FR";
                            myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 50).Value = "France.png";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            //get insert id
                            lq = "Select @@Identity";
                            myCommand.CommandText = lq;
                            TVTLangue P = new TVTLangue();
                            // The identity of the seeded row becomes its compteur, read on the
                            // connection that inserted it.
                            P.compteur = System.Convert.ToInt32(myCommand.ExecuteScalar());
                            P.name = "Français";
                            P.extension = "FR";
                            P.filename = "France.png";
                            myList.Add(P);

                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // On failure the caller gets the rows read so far, or an empty list if the read
                // itself failed.
                error = e.Message;
                TVT.AjouteDebug("getTVTLangueCE: error:" + error);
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

            if (TVT.traceDuration)
            {
                int time2 = (System.Environment.TickCount & System.Int32.MaxValue) - time1;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + time2.ToString() + "ms");
            }
            return myList;
        }
    }
}
