/*
 * Reads and writes option rows and schedules in a SQL Server database through ADO.NET, inside the
 * partial class TVToolsLocalDatabase. Apart from the trouveScheduleSQL overload that receives a
 * connection by ref, each public method opens its own SqlConnection, using myConnectionString for
 * writes and myConnectionStringRead for most reads, and closes and disposes it in finally. On
 * failure most methods put the exception message in the shared error field and log it, then return
 * whatever they built so far instead of throwing. Schedule lookups funnel into the by-ref
 * trouveScheduleSQL, and chercheSemaineSQL calls it once per day before loading elements with
 * readAllSElementOfScheduleSQL. Weekday schedules are keyed by the fixed dates 1 to 7 February
 * 1900, with 1 February standing for Monday.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO.Ports;
using System.Drawing.Imaging;
using Chilkat;
using TVTMediaItem;
using System.Security.Policy;




namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes user into bufSX1 of the mainOptions row for company_ID, and writes password into
        /// bufSX2 only when password is not empty. No row is created when none matches, so the
        /// UPDATE then changes nothing. sauveOptionsSQL, which can insert a missing row, starts its
        /// bufSX loop at index 2 and so never writes these two columns.
        /// </summary>
        public void sauveAdminCredentialsSQL(string user, string password, int company_ID)
        {
            // Cleared first so that after the call, error reports only a failure from this call.
            error = null;
            SqlConnection myConnection = null;
            int startTime1;
            SqlCommand myCommand;
            // Masking TickCount with Int32.MaxValue clears the sign bit, so the start time is
            // never negative; the end time is masked the same way before the subtraction.
            startTime1 = Environment.TickCount & Int32.MaxValue;
            TVT.AjouteDebug("sauveAdminCredentialsSQL user=" + user);
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // An empty password selects the second query, which leaves bufSX2 out so its
                    // stored value survives; any other value rewrites both columns.
                    if (password != "")
                    {
                        string myQuery = "UPDATE mainOptions SET mainOptions.[bufSX1]=@bufSX1,mainOptions.[bufSX2]=@bufSX2 WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        TVT.AjouteDebug("sauveAdminCredentialsSQL myQuery=" + myQuery);
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        // Both branches store the same value, so an empty user still overwrites
                        // bufSX1 with an empty string rather than keeping the old one.
                        if (user == "")
                        {
                            myCommand.Parameters.Add("@bufSX1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@bufSX1", System.Data.SqlDbType.NVarChar, 255).Value = user;
                        }
                        if (password == "")
                        {
                            myCommand.Parameters.Add("@bufSX2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@bufSX2", System.Data.SqlDbType.NVarChar, 255).Value = password;
                        }
                    }
                    else
                    {
                        string myQuery = "UPDATE mainOptions SET mainOptions.[bufSX1]=@bufSX1 WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                        TVT.AjouteDebug("sauveAdminCredentialsSQL1 myQuery=" + myQuery);
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        if (user == "")
                        {
                            myCommand.Parameters.Add("@bufSX1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@bufSX1", System.Data.SqlDbType.NVarChar, 255).Value = user;
                        }
                    }

                    // Runs whichever command the branch built; an UPDATE that matches no row
                    // raises no error and leaves error null.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception myError)
            {
                // Only the message is kept and the method returns normally, so callers learn of a
                // failure only by checking error.
                error = myError.Message;
                TVT.AjouteDebug("sauveAdminCredentialsSQL error=" + error.ToString());
            }
            finally
            {
                // The connection is null if its constructor threw, and closed if Open failed, so
                // both checks come before Dispose.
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
                int duration;
                // Example: a masked start of 1000 and a masked end of 1250 gives 250, logged as
                // 250ms.
                duration = (Environment.TickCount & Int32.MaxValue) - startTime1;
                TVT.AjouteDebug("sauveAdminCredentialsSQL: duration of SQL: " + duration.ToString() + "ms");
            }

        }
        /// <summary>
        /// Saves company-wide options from tvto into the mainOptions row for company_ID. Three
        /// steps run on one open connection: a SELECT that only tests whether the row exists, an
        /// INSERT of just company_ID when it does not, then one UPDATE whose SET list is built from
        /// tvto.optionsNumber. The INSERT makes sure the UPDATE always has a row to change.
        /// </summary>
        public void sauveOptionsSQL(everyWhereDatabase.TVTOptionsEVW tvto, int company_ID)
        {
            error = null;
            int i;
            SqlConnection myConnection = null;
            int startTime1;
            SqlCommand myCommand;

            startTime1 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT * FROM mainOptions WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // Only existence matters; no column of the row is read.
                    bool doesNotExist = false;
                    var myReader = myCommand.ExecuteReader();
                    if (myReader.Read() == false)
                    {
                        doesNotExist = true;
                    }
                    // The reader is closed before the INSERT or UPDATE runs on the same
                    // connection.
                    myReader.Close();
                    myReader.Dispose();
                    if (doesNotExist)
                    {
                        TVT.AjouteDebug("cannot find Options in mainOptions Table. ReCreate Options for this company");
                        // The new row carries only company_ID; every other column holds whatever
                        // the table defines until the UPDATE below fills it.
                        myQuery = "INSERT INTO mainOptions([company_ID]) VALUES (";
                        myQuery += "'" + company_ID.ToString() + "');";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    myQuery = "UPDATE mainOptions SET ";
                    myQuery += "tvtoolsLocalDir=@tvtoolsLocalDir,";

                    // bufVX values go into the query as quoted literals, one per option. Example
                    // with optionsNumber 3: bufVX1, bufVX2 and bufVX3 are set from tvto.bufVX[0],
                    // [1] and [2].
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        myQuery += " mainOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString() + "',";
                    }
                    // Starts at index 2, so bufSX1 and bufSX2 are not part of this UPDATE;
                    // sauveAdminCredentialsSQL writes those two. With optionsNumber 3 only bufSX3
                    // is set here.
                    for (i = 2; i < tvto.optionsNumber; i++)
                    {
                        myQuery += " mainOptions.[bufSX" + (i + 1).ToString() + "]=@bufSX" + (i + 1).ToString() + ",";
                    }
                    // Every earlier piece ends with a comma, so the memo assignments close the SET
                    // list; with optionsNumber 0 the list is just tvtoolsLocalDir and the two
                    // memos.
                    myQuery += " mainOptions.[bufMemo1]=@bufMemo1,mainOptions.[bufMemo2]=@bufMemo2 WHERE ((mainOptions.company_ID)=" + company_ID.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);

                    // tvtoolsLocalDir is sent as NVarChar with a declared size of 50.
                    myCommand.Parameters.Add("@tvtoolsLocalDir", System.Data.SqlDbType.NVarChar, 50).Value = tvto.tvtoolsLocalDir;

                    // Parameters are added over the same index range as the placeholders above, so
                    // each @bufSXn in the query gets a value; a null entry is sent as an empty
                    // string.
                    for (i = 2; i < tvto.optionsNumber; i++)
                    {
                        string pName = "@bufSX" + (i + 1).ToString();
                        if (tvto.bufSX[i] == null)
                        {
                            myCommand.Parameters.Add(pName, System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add(pName, System.Data.SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        }
                    }
                    // A non-empty memo gets a declared size of (Length + 1) * 2; for a
                    // 10-character memo that is 22. A null or empty memo is sent as an empty
                    // string with size 255.
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int myInt = (tvto.bufMemo1.Length);
                        myInt = myInt + 1;
                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, myInt * 2).Value = tvto.bufMemo1;
                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int myInt = (tvto.bufMemo2.Length);
                        myInt = myInt + 1;
                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, myInt * 2).Value = tvto.bufMemo2;
                    }

                    // The connection is attached after all parameters are added; it only has to be
                    // set before ExecuteNonQuery.
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception myError)
            {
                // The message is stored and logged; the new or partly written row stays as it is,
                // since no transaction wraps the steps.
                error = myError.Message;
                TVT.AjouteDebug("sauveOptionsCE error=" + error.ToString());
            }
            finally
            {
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
                int duration;
                duration = (Environment.TickCount & Int32.MaxValue) - startTime1;
                TVT.AjouteDebug("sauveOptions: duration of SQL: " + duration.ToString() + "ms");
            }

        }
        /// <summary>
        /// Loads the per-user options row for userNum into a new TVTUserOptions, or returns null
        /// when no row exists. The shared ok field is set to 1 only after a whole row has been
        /// read, and nothing here resets it, so callers cannot rely on it alone to tell whether
        /// this call found a row.
        /// </summary>
        public TVTUserOptions chargeUserOptionsSQL(int userNum)
        {
            TVTUserOptions myTVTOptions = null;
            error = null;
            SqlConnection myConnection = null;
            int startTime1;
            SqlCommand myCommand;
            startTime1 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // CommandBehavior.CloseConnection makes closing the reader close the
                    // connection too, so the finally block normally finds it closed and only
                    // disposes it.
                    var myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    if (myReader.Read())
                    {
                        myTVTOptions = new TVTUserOptions();

                        int ii = 0;
                        // Reads columns bufSXn and bufVXn for n = ii + 1, bounded by the options
                        // count of the new object; example: ii 0 reads bufSX1 and bufVX1.
                        for (ii = 0; ii < myTVTOptions.optionsNumber; ii++)
                        {
                            string buf = "bufSX" + (ii + 1).ToString();
                            // A missing bufSX column throws inside this inner try and becomes an
                            // empty string, so the loop carries on to the next option.
                            try
                            {
                                // A database NULL arrives as DBNull, not null, so this check
                                // passes and DBNull.ToString() yields an empty string anyway.
                                if (myReader[buf] != null)
                                {
                                    myTVTOptions.bufSX[ii] = myReader[buf].ToString();
                                }
                                else
                                {
                                    myTVTOptions.bufSX[ii] = "";
                                }
                            }
                            catch
                            {
                                myTVTOptions.bufSX[ii] = "";
                            }
                            buf = "bufVX" + (ii + 1).ToString();
                            // This read has no inner try: a missing bufVX column throws to the
                            // outer catch, and the object already created is returned partly
                            // filled, with ok not set.
                            if (myReader[buf] != null)
                            {
                                string mySt = myReader[buf].ToString();
                                // The column text is converted by myIntParse into the integer
                                // stored in bufVX.
                                myTVTOptions.bufVX[ii] = myIntParse(mySt);
                            }
                            else
                            {
                                myTVTOptions.bufVX[ii] = 0;
                            }


                        }

                        // Both memos share one try with an empty catch, so a failure on bufMemo1
                        // also leaves bufMemo2 unread, keeping whatever TVTUserOptions gave them.
                        try
                        {
                            string buf = "bufMemo1";
                            if (myReader[buf] != null)
                            {
                                myTVTOptions.bufMemo1 = myReader[buf].ToString();
                            }
                            else
                            {
                                myTVTOptions.bufMemo1 = "";
                            }

                            buf = "bufMemo2";
                            if (myReader[buf] != null)
                            {
                                myTVTOptions.bufMemo2 = myReader[buf].ToString();
                            }
                            else
                            {
                                myTVTOptions.bufMemo2 = "";
                            }
                        }
                        catch
                        {
                        }
                        // Set only on the success path; a call that finds no row leaves ok as it
                        // was.
                        ok = 1;
                    }
                    // Reached whether or not a row was found; with CloseConnection this also
                    // closes the connection.
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("chargeUserOptionsCE error=" + error.ToString());
            }
            finally
            {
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
                int duration;
                duration = (Environment.TickCount & Int32.MaxValue) - startTime1;
                TVT.AjouteDebug("chargeUserOptions: duration of SQL: " + duration.ToString() + "ms");
            }


            return myTVTOptions;

        }
        /// <summary>
        /// Saves a user's options into usersOptions keyed by userNum, inserting the row first when
        /// it is missing, then stamps the current time as exitDate on every Journal row whose
        /// IDMachine equals BDDID. Unlike sauveOptionsSQL, the bufSX loop starts at index 0. The
        /// statements run one after another on one connection with no transaction, so a failure in
        /// the Journal update leaves the options update already applied.
        /// </summary>
        public void sauveUserOptionsSQL(TVTUserOptions tvto, int userNum, int BDDID)
        {
            error = null;
            int i;
            SqlConnection myConnection = null;
            int startTime1;
            SqlCommand myCommand;
            startTime1 = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT * FROM usersOptions WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // exist1 becomes 1 when the SELECT returns a row; only then is the INSERT
                    // skipped.
                    int exist1;
                    var myReader = myCommand.ExecuteReader();
                    exist1 = 0;
                    if (myReader.Read())
                    {
                        exist1 = 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (exist1 == 0)
                    {
                        // The new row carries only userNum; the UPDATE below fills the other
                        // columns.
                        myQuery = "INSERT INTO usersOptions([userNum]) VALUES (";
                        myQuery += "'" + userNum.ToString() + "');";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    myQuery = "UPDATE usersOptions SET";
                    // Each pass appends a bufSX placeholder and a quoted bufVX literal. Example
                    // with optionsNumber 2: bufSX1=@bufSX1, bufVX1 from bufVX[0], bufSX2=@bufSX2,
                    // bufVX2 from bufVX[1], then the two memos.
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        myQuery += " usersOptions.[bufSX" + (i + 1).ToString() + "]=@bufSX" + (i + 1).ToString() + ",";
                        myQuery += " usersOptions.[bufVX" + (i + 1).ToString() + "]='" + tvto.bufVX[i].ToString() + "',";
                    }
                    myQuery += " usersOptions.[bufMemo1]=@bufMemo1,usersOptions.[bufMemo2]=@bufMemo2 WHERE ((usersOptions.userNum)=" + userNum.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);
                    // Adds one parameter per placeholder over the same range; a null entry is sent
                    // as an empty string.
                    for (i = 0; i < tvto.optionsNumber; i++)
                    {
                        string pName = "@bufSX" + (i + 1).ToString();
                        if (tvto.bufSX[i] == null)
                        {
                            myCommand.Parameters.Add(pName, System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add(pName, System.Data.SqlDbType.NVarChar, 255).Value = tvto.bufSX[i];
                        }

                    }
                    // Same sizing as in sauveOptionsSQL: (Length + 1) * 2 for text, or an empty
                    // string with size 255 when null or empty.
                    if (tvto.bufMemo1 == null || tvto.bufMemo1 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int myInt = (tvto.bufMemo1.Length);
                        myInt = myInt + 1;
                        myCommand.Parameters.Add("@bufMemo1", System.Data.SqlDbType.NVarChar, myInt * 2).Value = tvto.bufMemo1;
                    }
                    if (tvto.bufMemo2 == null || tvto.bufMemo2 == "")
                    {
                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        int myInt = (tvto.bufMemo2.Length);
                        myInt = myInt + 1;
                        myCommand.Parameters.Add("@bufMemo2", System.Data.SqlDbType.NVarChar, myInt * 2).Value = tvto.bufMemo2;
                    }
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // This second UPDATE runs only if the options update did not throw, and it
                    // updates every Journal row with that IDMachine, not just one.
                    myQuery = "UPDATE Journal SET";
                    myQuery += " Journal.[exitDate]=@maDate";
                    myQuery += " WHERE ((Journal.IDMachine)=" + BDDID.ToString() + ");";
                    myCommand = new SqlCommand(myQuery);
                    // DateTime.Now is the local time of this machine, sent as SqlDbType.DateTime.
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("sauveUserOptionsCE error= " + error.ToString());
            }
            finally
            {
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
                int duration;
                duration = (Environment.TickCount & Int32.MaxValue) - startTime1;
                TVT.AjouteDebug("sauveUserOptions: duration of SQL: " + duration.ToString() + "ms");
            }

        }
        /// <summary>
        /// Builds a list with one entry per requested day, each the Schedule that applies at level
        /// levelID, or null when none is found. mode 0 walks real calendar days from debutJournee,
        /// mode 1 repeats the level's schedule for 1 January 1900, and mode 2 walks the weekday
        /// slots 1 to 7 February 1900; any other mode returns an empty list. All lookups share one
        /// read connection passed by ref. On an exception the list built so far is returned and
        /// error holds the message.
        /// </summary>
        public List<Schedule> chercheSemaineSQL(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            SqlConnection myConnection2 = null;
            int startTime1;
            startTime1 = Environment.TickCount & Int32.MaxValue;
            List<Schedule> listeJSchedules = new List<Schedule>();
            Schedule myJourSchedule;
            try
            {
                myConnection2 = new SqlConnection(myConnectionStringRead);
                if (myConnection2 != null)
                {
                    myConnection2.Open();
                    switch (mode)
                    {
                        case 0://standard mode: specific days starting at the given day
                            for (int dayIndex = 0; dayIndex < dayNumber; dayIndex++)
                            {
                                long ticks = debutJournee.Ticks; ;
                                // Adds dayIndex whole days in ticks; example: dayIndex 2 adds 2 *
                                // 86400 seconds, so 10 March at 06:00 becomes 12 March at 06:00.
                                ticks = ticks + (dayIndex * 86400 * TimeSpan.TicksPerSecond);
                                DateTime curDate = new DateTime(ticks);
                                // DayOfWeek numbers Sunday 0 and Monday 1; the branch below shifts
                                // this to a Monday-based code, Monday 0 to Sunday 6, which
                                // trouveScheduleSQL turns into SType 2 + code.
                                int dayCode = (int)curDate.DayOfWeek;
                                if (dayCode == 0)
                                {
                                    dayCode = 6;
                                }
                                else
                                {
                                    dayCode--;
                                }
                                myJourSchedule = trouveScheduleSQL(ref myConnection2, curDate, dayCode, levelID);
                                if (myJourSchedule != null)
                                {
                                    // If a schedule with the same CompteurS is already in the
                                    // list, this entry is marked STypeTrouve 4 with
                                    // TrouveCompteurS set to the list index of that earlier entry,
                                    // and its elements are not loaded again; only the earlier
                                    // entry holds them. Null entries are skipped in the
                                    // comparison.
                                    int sameSchedule = 0;
                                    if (listeJSchedules.Count > 0)
                                    {
                                        for (int scheduleIndex = 0; scheduleIndex < listeJSchedules.Count; scheduleIndex++)
                                        {
                                            if (listeJSchedules[scheduleIndex] != null && myJourSchedule.CompteurS == listeJSchedules[scheduleIndex].CompteurS)
                                            {
                                                myJourSchedule.STypeTrouve = 4;
                                                myJourSchedule.TrouveCompteurS = scheduleIndex;
                                                sameSchedule = 1;
                                                break;
                                            }
                                        }
                                    }
                                    if (sameSchedule == 0)
                                    {
                                        readAllSElementOfScheduleSQL(ref myConnection2, myJourSchedule);
                                    }
                                    // Found schedules and nulls are both appended, so list index
                                    // always equals dayIndex, which is the index TrouveCompteurS
                                    // refers to.
                                    listeJSchedules.Add(myJourSchedule);
                                }
                                else
                                {
                                    listeJSchedules.Add(null);
                                }
                            }
                            break;
                        case 1://returns same day on all days
                            DateTime defaultDate;
                            // 1 January 1900 with numeroJour -2 skips the weekday step in
                            // trouveScheduleSQL, so only an exact SDay match on that date or the
                            // SType 1 fallback can supply the schedule.
                            defaultDate = new DateTime(1900, 1, 1);
                            myJourSchedule = trouveScheduleSQL(ref myConnection2, defaultDate, -2, levelID);
                            if (myJourSchedule != null)
                            {
                                readAllSElementOfScheduleSQL(ref myConnection2, myJourSchedule);
                                listeJSchedules.Add(myJourSchedule);
                                // Later days get copies from copySchedule, marked STypeTrouve 4
                                // and pointing at index 0. When nothing is found, the list holds a
                                // single null whatever dayNumber is.
                                if (dayNumber > 1)
                                {
                                    for (int dayIndex = 1; dayIndex < dayNumber; dayIndex++)
                                    {
                                        Schedule mySchedule = myJourSchedule.copySchedule();
                                        mySchedule.STypeTrouve = 4;
                                        mySchedule.TrouveCompteurS = 0;
                                        listeJSchedules.Add(mySchedule);
                                    }
                                }
                            }
                            else
                            {
                                listeJSchedules.Add(null);
                            }
                            break;
                        case 2://returns specific days in week (considering that the start is monday)
                            int julWeekDay = 0;
                            // Maps debutJournee onto a slot offset 0 to 6; any date outside 1 to 7
                            // February 1900 leaves the offset at 0, so the walk starts from the 1
                            // February slot.
                            if (debutJournee == new DateTime(1900, 02, 1))
                            {
                                julWeekDay = 0;
                            }
                            if (debutJournee == new DateTime(1900, 02, 2))
                            {
                                julWeekDay = 1;
                            }
                            if (debutJournee == new DateTime(1900, 02, 3))
                            {
                                julWeekDay = 2;
                            }
                            if (debutJournee == new DateTime(1900, 02, 4))
                            {
                                julWeekDay = 3;
                            }
                            if (debutJournee == new DateTime(1900, 02, 5))
                            {
                                julWeekDay = 4;
                            }
                            if (debutJournee == new DateTime(1900, 02, 6))
                            {
                                julWeekDay = 5;
                            }
                            if (debutJournee == new DateTime(1900, 02, 7))
                            {
                                julWeekDay = 6;
                            }

                            for (int dayIndex = 0; dayIndex < dayNumber; dayIndex++)
                            {
                                // Wraps around the week; example: debutJournee 3 February 1900
                                // gives offset 2, and dayNumber 7 visits slots 3, 4, 5, 6, 7, 1
                                // and 2 February.
                                int curDayNumber = (julWeekDay + dayIndex) % 7;
                                DateTime curDate = new DateTime(1900, 2, curDayNumber + 1);
                                // -2 makes trouveScheduleSQL skip its weekday search, so a slot
                                // without an exact schedule falls back to the most recent SType 1
                                // schedule dated on or before it.
                                Schedule mySchedule = trouveScheduleSQL(ref myConnection2, curDate, -2, levelID);
                                if (mySchedule != null)
                                {
                                    // Same duplicate handling as mode 0: a repeated CompteurS
                                    // becomes STypeTrouve 4 pointing at the earlier index, without
                                    // reloading elements.
                                    int sameSchedule = 0;
                                    if (listeJSchedules.Count > 0)
                                    {
                                        for (int scheduleIndex = 0; scheduleIndex < listeJSchedules.Count; scheduleIndex++)
                                        {
                                            if (listeJSchedules[scheduleIndex] != null && mySchedule.CompteurS == listeJSchedules[scheduleIndex].CompteurS)
                                            {
                                                mySchedule.STypeTrouve = 4;
                                                mySchedule.TrouveCompteurS = scheduleIndex;
                                                sameSchedule = 1;
                                                break;
                                            }
                                        }
                                    }
                                    if (sameSchedule == 0)
                                    {
                                        readAllSElementOfScheduleSQL(ref myConnection2, mySchedule);
                                    }
                                    listeJSchedules.Add(mySchedule);
                                }
                                else
                                {
                                    listeJSchedules.Add(null);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("dans ChercheSemaine Error:" + error);
            }
            finally
            {
                if (myConnection2 != null)
                {
                    if (myConnection2.State == ConnectionState.Open)
                    {
                        myConnection2.Close();
                    }
                    myConnection2.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int duration;
                duration = (Environment.TickCount & Int32.MaxValue) - startTime1;
                TVT.AjouteDebug("chercheSemaine: duration of SQL: " + duration.ToString() + "ms");
            }

            return listeJSchedules;
        }
        /// <summary>
        /// Moves schedule id onto today's weekday slot by setting its SDay to a date in the first
        /// week of February 1900. This is where 1 February stands for Monday: DayOfWeek gives
        /// Monday 1 and Sunday 0, and Sunday is changed to 7.
        /// </summary>
        public void modifieScheduleDemoSQL(int id)
        {
            SqlConnection myConnection = null;
            int startTime1;
            startTime1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    DateTime curDate = DateTime.Now;
                    int curDay = (int)curDate.DayOfWeek;
                    if (curDay == 0)
                    {
                        curDay = 7;
                    }
                    // Example: on a Wednesday DayOfWeek is 3, so SDay becomes 3 February 1900; on
                    // a Sunday it becomes 7 February.
                    curDate = new DateTime(1900, 2, curDay);
                    string myQuery = "UPDATE Schedules SET";
                    myQuery += " Schedules.[SDay]=@maDate";
                    myQuery += " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("modifieScheduleDemo:" + error);
            }
            finally
            {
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
                int duration;
                duration = (Environment.TickCount & Int32.MaxValue) - startTime1;
                TVT.AjouteDebug("modifieScheduleDemo: duration of SQL: " + duration.ToString() + "ms");
            }

        }
        /// <summary>
        /// Returns the CompteurS of the first schedule whose SDay equals date1 exactly at level
        /// levelID, or 0 when none is found or the query fails. With mustDelete set and a match
        /// found, it also passes that id to detruitScheduleSQL, and the id is still returned
        /// afterwards.
        /// </summary>
        public int trouveSiScheduleExisteSQL(DateTime date1, int levelID, bool mustDelete)
        {
            int idSchedule = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") );";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = date1;
                    myCommand.Connection = myConnection;
                    var myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        Schedule myS = readScheduleSQL(myReader);
                        if (myS != null )
                        {
                            idSchedule = myS.CompteurS;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // The reader is already closed here. The read connection is swapped for one
                    // built from myConnectionString, and the new one is kept in myConnection so
                    // the finally block closes and disposes it.
                    if (mustDelete && idSchedule != 0)
                    {
                        if (myConnection.State == ConnectionState.Open)
                        {
                            myConnection.Close();
                        }
                        myConnection.Dispose();
                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();
                            detruitScheduleSQL(ref myConnection, idSchedule, 0,0);
                        }
                    }
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return idSchedule;
        }

        /// <summary>
        /// Returns one Schedule without its elements, or null. With mode 1, scheduleID is matched
        /// against CompteurS. With any other mode the same value is matched against SLevel, and the
        /// first row the server returns is used, since that query has no ORDER BY.
        /// </summary>
        public Schedule getScheduleSQL(int scheduleID, int mode)
        {
            Schedule mySchedule = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + scheduleID.ToString() + ");";
                    if (mode == 1)
                    {
                        myQuery = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.CompteurS)=" + scheduleID.ToString() + ");";
                    }
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    var myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        mySchedule = readScheduleSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return mySchedule;
        }
        /// <summary>
        /// Returns every schedule at level scheduleLevel ordered by SDay, without elements. The
        /// list is empty when there are none, and holds only the rows read before a failure if one
        /// occurs. Whatever readScheduleSQL returns is added, null included.
        /// </summary>
        public List<Schedule> getAllSchedulesSQL(int scheduleLevel)
        {
            List<Schedule> myList = new List<Schedule>();
            Schedule mySchedule = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + scheduleLevel.ToString() + ") ORDER BY Schedules.SDay;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    var myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        mySchedule = readScheduleSQL(myReader);
                        myList.Add(mySchedule);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("trouveSiScheduleExisteCE error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return myList;
        }


        /// <summary>
        /// Opens its own connection from myConnectionString, runs the by-ref overload and closes
        /// the connection in finally. Its own catch only logs; the error field is still set by the
        /// inner overload when one of its queries fails.
        /// </summary>
        public Schedule trouveScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            Schedule mySchedule = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    mySchedule = trouveScheduleSQL(ref myConnection, curDate, numeroJour, levelID);
                }
            }
            catch (Exception myError)
            {
                TVT.AjouteDebug("trouveScheduleSQ error: " + myError.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }

            return mySchedule;
        }
        /// <summary>
        /// Returns the schedule stored exactly on curDate at levelID, with its elements loaded,
        /// only when that row does not redirect elsewhere; a row with a non-zero SDefaultSchedule
        /// yields null, and no weekday or general fallback is tried. numeroJour is not used.
        /// </summary>
        public Schedule trouveExactScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            Schedule myJourSchedule = null;
            SqlConnection myConnection = null;
            SqlDataReader myReader;
            SqlCommand myCommand;
            string myQuery;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    myQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        myJourSchedule = readScheduleSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (myJourSchedule != null)
                    {
                        if (myJourSchedule.SDefaultSchedule!=0)
                        {
                            myJourSchedule = null;
                        }
                        else
                        {
                            readAllSElementOfScheduleSQL(ref myConnection, myJourSchedule);
                        }
                    }
                }
            }
            catch (Exception myError)
            {
                error = myError.Message;
                TVT.AjouteDebug("trouveExactScheduleSQL error=" + error.ToString());
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return myJourSchedule;
        }
        /// <summary>
        /// Finds the schedule that applies to curDate at levelID on a connection the caller has
        /// opened and still owns; this method neither opens nor closes it. Up to three searches run
        /// in order, each only when the previous one produced nothing: an exact SDay match, then
        /// the most recent weekday schedule, then the most recent general schedule. STypeTrouve
        /// records which step matched: 1 redirect, 2 weekday, 3 general.
        /// </summary>
        public Schedule trouveScheduleSQL(ref SqlConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            Schedule myJourSchedule = null;
            SqlDataReader myReader;
            SqlCommand myCommand;
            string myQuery;
            try
            {
                if (myJourSchedule == null)
                {
                    myQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=" + levelID.ToString() + ") ) ORDER BY Schedules.SDay DESC;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        myJourSchedule = readScheduleSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // A non-zero SDefaultSchedule makes the exact row point at another schedule by
                    // CompteurS. The target replaces it, and TrouveCompteurS keeps the id of the
                    // pointing row. If the target is missing, error is set and the search goes on
                    // with the weekday step.
                    if(myJourSchedule != null && myJourSchedule.SDefaultSchedule != 0)
                    {
                        int id1 = myJourSchedule.CompteurS;
                        myQuery = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=" + myJourSchedule.SDefaultSchedule.ToString() + "));";
                        myCommand = new SqlCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();
                        if (myReader.Read())
                        {
                            myJourSchedule = readScheduleSQL(myReader);
                            myJourSchedule.STypeTrouve = 1;
                            myJourSchedule.TrouveCompteurS = id1;
                        }
                        else
                        {
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + myJourSchedule.SDefaultSchedule.ToString();
                            myJourSchedule = null;
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }
                // numeroJour is the Monday-based weekday 0 to 6, so SType runs from 2 for Monday
                // to 8 for Sunday; -2 skips this step. Example: Thursday, numeroJour 3, looks for
                // SType 5 dated on or before curDate.
                if (myJourSchedule == null && numeroJour != -2)
                {
                    Int32 stype = 2 + numeroJour;
                    myQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=" + stype.ToString() + ")  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        myJourSchedule = readScheduleSQL(myReader);
                        if (myJourSchedule != null)
                        {
                            myJourSchedule.STypeTrouve = 2;
                            DateTime defaultDate = new DateTime(1901, 1, 1);
                            // An SDValid of 1 January 1901 means no end date. Any other SDValid
                            // earlier than curDate drops the result so the general step is tried.
                            // Only the single most recent row is checked, not older rows of the
                            // same type.
                            if (myJourSchedule.SDValid != defaultDate && myJourSchedule.SDValid < curDate)
                            {
                                myJourSchedule = null;
                            }
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
                // General fallback on SType 1, with the same SDValid rule; if that row has expired
                // too, null is returned.
                if (myJourSchedule == null)
                {
                    myQuery = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=" + levelID.ToString() + "))ORDER BY Schedules.SDay DESC;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        myJourSchedule = readScheduleSQL(myReader);
                        if (myJourSchedule != null)
                        {
                            myJourSchedule.STypeTrouve = 3;
                            DateTime defaultDate = new DateTime(1901, 1, 1);
                            if (myJourSchedule.SDValid != defaultDate && myJourSchedule.SDValid < curDate)
                            {
                                myJourSchedule = null;
                            }
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myError)
            {
                // The connection is left open for the caller, and the result held when the failure
                // happened is returned, possibly a schedule from an earlier step.
                error = myError.Message;
                TVT.AjouteDebug("trouveScheduleCE error=" + error.ToString());
            }
            return myJourSchedule;
        }
        /// <summary>
        /// Sets the encoded column of the MediaItems row with this compteur to level, sent as a
        /// quoted literal; a compteur with no row changes nothing. Failures are only logged: the
        /// shared error field is not touched, and nothing is returned to report them.
        /// </summary>
        public void updateMediaItemsEncodedSQL(int compteur, int level)
        {
            SqlConnection myConnection = null;
            int startTime1;
            startTime1 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery;
                    myQuery = "UPDATE MediaItems SET MediaItems.[encoded]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }

            }
            catch (Exception myError)
            {
                TVT.AjouteDebug("updateMediaItemsEncodedCE error: " + myError.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }


    }



}
