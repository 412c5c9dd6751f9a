/*
 * Reads and writes three SQL Server tables over short-lived SqlClient connections: EmergencyTimes
 * (an upsert keyed on databaseID and recordID, plus delete), scheduledJobs (list by company, add,
 * update, delete) and Languages (list with a default row created on first use, plus a batch save).
 * Each public method opens its own connection from myConnectionString for writes or
 * myConnectionStringRead for reads, and closes and disposes it in a finally block. The *Delete1SQL
 * helpers take an already opened connection and are reused by the matching wrapper methods. Errors
 * never leave these methods: they are caught, then passed to AjouteDebugSQL, stored in the shared
 * error field, or both. Rows are read by column ordinal from SELECT *, so the code depends on each
 * table's physical column order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves one EmergencyTimes row so that the (databaseID, recordID) pair ends up with a
        /// single row. It first reads every row with that pair. If one exists, the first row's key
        /// goes into user.compteur, any further rows are deleted, and the first row is updated. If
        /// none exists, a new row is inserted and its identity value is written back into
        /// user.compteur. The same object is always returned, and on failure it may already carry a
        /// changed compteur.
        /// </summary>
        public EmergencyTimes TVTEmergencyTimesUpdateSQL(EmergencyTimes user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Both key values are ints formatted into the text. Column 0 of the result is
                    // read as the row key (Compteur), so it must stay the first column of the
                    // table.
                    string maRequeteLecture = "SELECT * FROM EmergencyTimes " +
                                                 "WHERE " +
                                                 "((EmergencyTimes.databaseID=" + user.databaseID.ToString() + ") AND (EmergencyTimes.recordID=" + user.recordID.ToString() + "));";
                    SqlCommand myCommand = new SqlCommand(maRequeteLecture);
                    myCommand.Connection = myConnection;
                    SqlDataReader dataReader = myCommand.ExecuteReader();

                    // maNouvelleInsert stays true only when the reader returns no row, and that
                    // chooses INSERT over UPDATE below. premiereFois separates the row that is
                    // kept from the duplicates.
                    bool maNouvelleInsert = true;
                    bool premiereFois = true;
                    List<int> supTrigger = null;
                    while (dataReader.Read())
                    {
                        if (premiereFois)
                        {
                            premiereFois = false;
                            // If column 0 is NULL, user.compteur keeps the value the caller passed
                            // in. The UPDATE below then targets that value.
                            if (!dataReader.IsDBNull(0))
                                user.compteur = dataReader.GetInt32(0);
                            maNouvelleInsert = false;
                        }
                        else
                        {
                            // Each row after the first is a duplicate for the same pair. The list
                            // is created on the second row even when that row's key is 0, and a
                            // key of 0 is not queued, so the list can exist but be empty.
                            int sup_Compteur = 0;
                            if (!dataReader.IsDBNull(0))
                                sup_Compteur = dataReader.GetInt32(0);
                            if (supTrigger == null)
                                supTrigger = new List<int>();
                            if (sup_Compteur != 0)
                                supTrigger.Add(sup_Compteur);
                        }
                    }
                    // The reader has to be closed before other commands run on this connection,
                    // because SqlClient allows only one open reader per connection unless multiple
                    // active result sets are enabled.
                    dataReader.Close();
                    dataReader.Dispose();

                    // The duplicates are removed one DELETE at a time. Example: rows with keys 5,
                    // 9 and 12 for the pair leave compteur = 5, then delete rows 9 and 12, and the
                    // UPDATE below rewrites row 5. No transaction spans these statements, so a
                    // failure halfway leaves the deletes already applied.
                    if (supTrigger != null)
                    {
                        for (int i = 0; i < supTrigger.Count; i++)
                        {
                            maRequeteLecture = "DELETE FROM EmergencyTimes " +
                                                  "WHERE " +
                                                  "(EmergencyTimes.Compteur=" + supTrigger[i].ToString() + ");";
                            myCommand = new SqlCommand(maRequeteLecture);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();

                            myCommand.Dispose();
                        }
                    }

                    if (maNouvelleInsert == false)
                    {
                        #region TRIGGER:UPDATE
                        // Only dtStart, dtEnd and Param1 to Param4 are rewritten. databaseID and
                        // recordID are left as they are because the row was matched on them.
                        maRequeteLecture = "UPDATE EmergencyTimes SET EmergencyTimes.[dtStart]=@dtStart,EmergencyTimes.[dtEnd]=@dtEnd";
                        maRequeteLecture = maRequeteLecture + ",EmergencyTimes.[Param1]=@Param1";
                        maRequeteLecture = maRequeteLecture + ",EmergencyTimes.[Param2]=@Param2";
                        maRequeteLecture = maRequeteLecture + ",EmergencyTimes.[Param3]=@Param3";
                        maRequeteLecture = maRequeteLecture + ",EmergencyTimes.[Param4]=@Param4";
                        maRequeteLecture = maRequeteLecture + " WHERE ((EmergencyTimes.Compteur)=" + user.compteur.ToString() + ");";
                        // The logged text still holds the @ placeholders, not the parameter
                        // values.
                        AjouteDebugSQL("TVTEmergencyTimesUpdateSQL:" + maRequeteLecture);

                        myCommand = new SqlCommand(maRequeteLecture);
                        // The dates go in as SQL DateTime here, as in the INSERT branch.
                        myCommand.Parameters.Add("@dtStart", SqlDbType.DateTime).Value = user.dtStart;
                        myCommand.Parameters.Add("@dtEnd", SqlDbType.DateTime).Value = user.dtEnd;
                        // Each text parameter is declared as NVarChar with a size of 4000.
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        myCommand.Dispose();

                        #endregion
                    }
                    else
                    {

                        #region TRIGGER:NEW INSERT
                        // The insert branch runs only when no row matched the pair. The two int
                        // keys are embedded as quoted literals, which SQL Server converts to the
                        // column type, and the remaining values go in as typed parameters.
                        maRequeteLecture = "INSERT INTO EmergencyTimes([databaseID],[recordID],[dtStart],[dtEnd],[Param1],[Param2],[Param3],[Param4]) VALUES (";
                        maRequeteLecture = maRequeteLecture + "'" + user.databaseID.ToString() + "',";
                        maRequeteLecture = maRequeteLecture + "'" + user.recordID.ToString() + "',";
                        maRequeteLecture = maRequeteLecture + "@dtStart,";
                        maRequeteLecture = maRequeteLecture + "@dtEnd,";
                        maRequeteLecture = maRequeteLecture + "@Param1,";
                        maRequeteLecture = maRequeteLecture + "@Param2,";
                        maRequeteLecture = maRequeteLecture + "@Param3,";
                        maRequeteLecture = maRequeteLecture + "@Param4);";

                        myCommand = new SqlCommand(maRequeteLecture);

                        myCommand.Parameters.Add("@dtStart", SqlDbType.DateTime).Value = user.dtStart;
                        myCommand.Parameters.Add("@dtEnd", SqlDbType.DateTime).Value = user.dtEnd;
                        myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                        myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                        myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                        myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;

                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();

                        // The command object is reused with new text on the same still-open
                        // connection. SELECT @@Identity therefore reports the last identity
                        // generated in this session, which is then stored as the new row's key in
                        // user.compteur.
                        maRequeteLecture = "Select @@Identity";
                        myCommand.CommandText = maRequeteLecture;
                        user.compteur = (System.Int32)Convert.ToInt32(myCommand.ExecuteScalar());

                        myCommand.Dispose();

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged. The caller cannot tell success from failure except
                // by inspecting the returned object.
                AjouteDebugSQL("TVTEmergencyTimesUpdateSQL:" + ex.Message);
            }
            finally
            {
                // This runs on both success and failure. The connection is closed only if Open
                // succeeded, and it is always disposed.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return user;
        }

        /// <summary>
        /// Deletes every EmergencyTimes row that has the given databaseID and recordID, on a
        /// connection the caller has already opened. It catches nothing, so SqlExceptions reach the
        /// caller. The ref modifier allows the reference to be replaced, but the method never
        /// replaces it.
        /// </summary>
        public void TVTEmergencyTimesDelete1SQL(ref SqlConnection myConnection, EmergencyTimes user)
        {
            string maRequeteLecture = "DELETE FROM EmergencyTimes " +
                                        "WHERE " +
                                        "((EmergencyTimes.databaseID=" + user.databaseID.ToString() + ") AND (EmergencyTimes.recordID=" + user.recordID.ToString() + "));";

            SqlCommand myCommand = new SqlCommand(maRequeteLecture);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            myCommand.Dispose();
        }

        /// <summary>
        /// Opens its own write connection, runs TVTEmergencyTimesDelete1SQL on it, and logs any
        /// failure with AjouteDebugSQL instead of throwing.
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

                    TVTEmergencyTimesDelete1SQL(ref myConnection, user);
                }
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("TVTEmergencyTimesDeleteSQL:" + ex.Message);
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
        /// Returns every scheduledJobs row for one company, sorted by name and read on the
        /// read-only connection string. It returns an empty list when there are no rows. If an
        /// error occurs partway through reading, the rows read so far are still returned and the
        /// message is put in the shared error field.
        /// </summary>
        public List<ScheduledJobs> getScheduledJobsListSQL(int company_ID)
        {
            List<ScheduledJobs> result = new List<ScheduledJobs>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // company_ID is an int, so formatting it into the query text yields only
                    // digits.
                    string myReq = "SELECT * FROM scheduledJobs " +
                                                 "WHERE " +
                                                 "((scheduledJobs.company_ID)=" + company_ID.ToString() + ") " +
                                                 "ORDER BY scheduledJobs.name;";
                    SqlCommand myCommand = new SqlCommand(myReq);
                    myCommand.Connection = myConnection;
                    SqlDataReader dataReader = myCommand.ExecuteReader();
                    while (dataReader.Read())
                    {
                        ScheduledJobs user = new ScheduledJobs();

                        // The ordinals 0 to 15 map to compteur, company_ID, level, name, type,
                        // recurType, recurInterval, the four dates, and Param1 to Param5, in that
                        // table order. A NULL column leaves the property at its default value.
                        // Adding or reordering columns in the table shifts every later ordinal.
                        if (!dataReader.IsDBNull(0))
                            user.compteur = dataReader.GetInt32(0);

                        if (!dataReader.IsDBNull(1))
                            user.company_ID = dataReader.GetInt32(1);

                        if (!dataReader.IsDBNull(2))
                            user.level = dataReader.GetInt32(2);

                        if (!dataReader.IsDBNull(3))
                            user.name = dataReader.GetString(3);

                        if (!dataReader.IsDBNull(4))
                            user.type = dataReader.GetInt32(4);

                        if (!dataReader.IsDBNull(5))
                            user.recurType = dataReader.GetInt32(5);

                        if (!dataReader.IsDBNull(6))
                            user.recurInterval = dataReader.GetInt32(6);

                        if (!dataReader.IsDBNull(7))
                            user.beginDate = dataReader.GetDateTime(7);

                        if (!dataReader.IsDBNull(8))
                            user.endDate = dataReader.GetDateTime(8);

                        if (!dataReader.IsDBNull(9))
                            user.jobDate = dataReader.GetDateTime(9);

                        if (!dataReader.IsDBNull(10))
                            user.lastExecuted = dataReader.GetDateTime(10);

                        if (!dataReader.IsDBNull(11))
                            user.Param1 = dataReader.GetString(11);

                        if (!dataReader.IsDBNull(12))
                            user.Param2 = dataReader.GetString(12);

                        if (!dataReader.IsDBNull(13))
                            user.Param3 = dataReader.GetString(13);

                        if (!dataReader.IsDBNull(14))
                            user.Param4 = dataReader.GetString(14);

                        if (!dataReader.IsDBNull(15))
                            user.Param5 = dataReader.GetString(15);

                        result.Add(user);
                    }
                    dataReader.Close();
                    dataReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // The error is kept in the error field as well as logged, so callers can check
                // error after receiving a possibly partial list.
                error = ex.Message;
                AjouteDebugSQL("getScheduledJobsListCE: error:" + error);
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
            return result;
        }

        /// <summary>
        /// Rewrites every editable column of the scheduledJobs row whose compteur equals
        /// user.compteur. company_ID is not touched. If no row has that key, nothing changes and no
        /// error is reported.
        /// </summary>
        public void ScheduledJobsUpdateSQL(ScheduledJobs user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if ((myConnection != null))
                {
                    myConnection.Open();


                    // A missing date is replaced by a fixed default rather than stored as NULL:
                    // endDate gets a later default and the other three dates get the same early
                    // default. ScheduledJobsAddSQL repeats this block, so the two must be changed
                    // together.
                    DateTime maDate1;
                    if (user.beginDate != null)
                        maDate1 = (DateTime)user.beginDate;
                    else
                        maDate1 = new DateTime(2000, 1, 1);

                    DateTime maDate2;
                    if (user.endDate != null)
                        maDate2 = (DateTime)user.endDate;
                    else
                        maDate2 = new DateTime(2040, 1, 1);

                    DateTime maDate3;
                    if (user.jobDate != null)
                        maDate3 = (DateTime)user.jobDate;
                    else
                        maDate3 = new DateTime(2000, 1, 1);

                    DateTime maDate4;
                    if (user.lastExecuted != null)
                        maDate4 = (DateTime)user.lastExecuted;
                    else
                        maDate4 = new DateTime(2000, 1, 1);

                    // The four int settings are embedded as quoted literals and converted by SQL
                    // Server. The name, the dates and the five Param values go in as typed
                    // parameters.
                    string maRequeteLecture = "UPDATE scheduledJobs SET scheduledJobs.[name]=@name," +
                                                   "scheduledJobs.[level]='" + user.level.ToString() + "'," +
                                                   "scheduledJobs.[type]='" + user.type.ToString() + "'," +
                                                   "scheduledJobs.[recurType]='" + user.recurType.ToString() + "'," +
                                                   "scheduledJobs.[recurInterval]='" + user.recurInterval.ToString() + "'," +
                                                   "scheduledJobs.[beginDate]=@maDate1," +
                                                   "scheduledJobs.[endDate]=@maDate2," +
                                                   "scheduledJobs.[jobDate]=@maDate3," +
                                                   "scheduledJobs.[lastExecuted]=@maDate4," +
                                                   "scheduledJobs.[Param1]=@Param1," +
                                                   "scheduledJobs.[Param2]=@Param2," +
                                                   "scheduledJobs.[Param3]=@Param3," +
                                                   "scheduledJobs.[Param4]=@Param4," +
                                                   "scheduledJobs.[Param5]=@Param5" +
                                                   " WHERE ((scheduledJobs.compteur)=" + user.compteur.ToString() + ");";


                    SqlCommand myCommand = new SqlCommand(maRequeteLecture);

                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = maDate1;
                    myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = maDate2;
                    myCommand.Parameters.Add("@maDate3", SqlDbType.DateTime).Value = maDate3;
                    myCommand.Parameters.Add("@maDate4", SqlDbType.DateTime).Value = maDate4;
                    // The name parameter is declared with size 255 and each Param value with size
                    // 4000.
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;

                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduledJobsUpdate: error: " + error);
            }
            finally
            {
                if ((myConnection != null))
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes from scheduledJobs on a connection the caller has already opened. When id is 0
        /// the statement has no WHERE clause and removes every row in the table. Any other id
        /// removes only the row with that Compteur.
        /// </summary>
        public void ScheduledJobsDelete1SQL(ref SqlConnection myConnection, Int32 id)
        {
            string maRequeteLecture = "DELETE FROM scheduledJobs;";
            if (id != 0)
                maRequeteLecture = "DELETE FROM scheduledJobs " +
                                                  "WHERE " +
                                                  "(((scheduledJobs.Compteur)=" + id.ToString() + "));";

            SqlCommand myCommand = new SqlCommand(maRequeteLecture);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Wraps ScheduledJobsDelete1SQL with its own connection, so passing 0 clears the whole
        /// table. Failures are only copied into the error field and are not logged.
        /// </summary>
        public void ScheduledJobsDeleteSQL(Int32 id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if ((myConnection != null))
                {
                    myConnection.Open();
                    ScheduledJobsDelete1SQL(ref myConnection, id);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if ((myConnection != null))
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a new scheduledJobs row and writes its identity value into user.compteur. The
        /// company comes from the company_ID argument, not from user.company_ID, and the object's
        /// company_ID property is not updated.
        /// </summary>
        public void ScheduledJobsAddSQL(ScheduledJobs user, Int32 company_ID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if ((myConnection != null))
                {
                    myConnection.Open();

                    string maRequeteLecture;
                    SqlCommand myCommand;


                    DateTime maDate1;
                    if (user.beginDate != null)
                        maDate1 = (DateTime)user.beginDate;
                    else
                        maDate1 = new DateTime(2000, 1, 1);

                    DateTime maDate2;
                    if (user.endDate != null)
                        maDate2 = (DateTime)user.endDate;
                    else
                        maDate2 = new DateTime(2040, 1, 1);

                    DateTime maDate3;
                    if (user.jobDate != null)
                        maDate3 = (DateTime)user.jobDate;
                    else
                        maDate3 = new DateTime(2000, 1, 1);

                    DateTime maDate4;
                    if (user.lastExecuted != null)
                        maDate4 = (DateTime)user.lastExecuted;
                    else
                        maDate4 = new DateTime(2000, 1, 1);

                    // The column list and the VALUES list must stay in the same order: company,
                    // level, name, type, recurType, recurInterval, the four dates, then Param1 to
                    // Param5.
                    maRequeteLecture = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    maRequeteLecture = maRequeteLecture + "'" + company_ID.ToString() + "',";
                    maRequeteLecture = maRequeteLecture + "'" + user.level.ToString() + "',";
                    maRequeteLecture = maRequeteLecture + "@name,";
                    maRequeteLecture = maRequeteLecture + "'" + user.type.ToString() + "',";
                    maRequeteLecture = maRequeteLecture + "'" + user.recurType.ToString() + "',";
                    maRequeteLecture = maRequeteLecture + "'" + user.recurInterval.ToString() + "',";
                    maRequeteLecture = maRequeteLecture + "@maDate1,";
                    maRequeteLecture = maRequeteLecture + "@maDate2,";
                    maRequeteLecture = maRequeteLecture + "@maDate3,";
                    maRequeteLecture = maRequeteLecture + "@maDate4,";
                    maRequeteLecture = maRequeteLecture + "@Param1,";
                    maRequeteLecture = maRequeteLecture + "@Param2,";
                    maRequeteLecture = maRequeteLecture + "@Param3,";
                    maRequeteLecture = maRequeteLecture + "@Param4,";
                    maRequeteLecture = maRequeteLecture + "@Param5);";

                    // Only the job name is logged before the insert, not the SQL text.
                    AjouteDebugSQL("ScheduledJobsAdd:" + user.name);

                    myCommand = new SqlCommand(maRequeteLecture);

                    myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = maDate1;
                    myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = maDate2;
                    myCommand.Parameters.Add("@maDate3", SqlDbType.DateTime).Value = maDate3;
                    myCommand.Parameters.Add("@maDate4", SqlDbType.DateTime).Value = maDate4;
                    myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name;
                    myCommand.Parameters.Add("@Param1", SqlDbType.NVarChar, 4000).Value = user.Param1;
                    myCommand.Parameters.Add("@Param2", SqlDbType.NVarChar, 4000).Value = user.Param2;
                    myCommand.Parameters.Add("@Param3", SqlDbType.NVarChar, 4000).Value = user.Param3;
                    myCommand.Parameters.Add("@Param4", SqlDbType.NVarChar, 4000).Value = user.Param4;
                    myCommand.Parameters.Add("@Param5", SqlDbType.NVarChar, 4000).Value = user.Param5;
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // This is the same identity read-back as in the EmergencyTimes insert: it
                    // reuses the command on the same open connection.
                    maRequeteLecture = "Select @@Identity";
                    myCommand.CommandText = maRequeteLecture;
                    user.compteur = (System.Int32)Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("ScheduledJobsAdd: error: " + error);
            }
            finally
            {
                if ((myConnection != null))
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns every Languages row sorted by order1. If the table is empty, it inserts one
        /// default French entry and returns a list that contains only that entry, so a successful
        /// call with a reachable database returns at least one language.
        /// </summary>
        public List<TVTLangue> getTVTLangueSQL()
        {
            List<TVTLangue> result = new List<TVTLangue>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myReq = "SELECT * FROM Languages " +
                                                 "ORDER BY Languages.order1;";
                    SqlCommand myCommand = new SqlCommand(myReq);
                    myCommand.Connection = myConnection;
                    SqlDataReader dataReader = myCommand.ExecuteReader();
                    while (dataReader.Read())
                    {
                        TVTLangue user = new TVTLangue();

                        // The ordinals are compteur, name, extension, Default, filename, then
                        // order. Here order is read from the column that the batch save writes as
                        // order1.
                        if (!dataReader.IsDBNull(0))
                            user.compteur = dataReader.GetInt32(0);

                        if (!dataReader.IsDBNull(1))
                            user.name = dataReader.GetString(1);

                        if (!dataReader.IsDBNull(2))
                            user.extension = dataReader.GetString(2);

                        if (!dataReader.IsDBNull(3))
                            user.Default = dataReader.GetInt32(3);

                        if (!dataReader.IsDBNull(4))
                            user.filename = dataReader.GetString(4);

                        if (!dataReader.IsDBNull(5))
                            user.order = dataReader.GetInt32(5);

                        result.Add(user);
                    }
                    dataReader.Close();
                    dataReader.Dispose();

                    // The default row needs a write connection, so the read connection is closed
                    // and disposed, and myConnection is then reassigned. Because of this, the
                    // finally block closes the new connection, not the old one.
                    if (result.Count == 0)
                    {
                        #region Creer le français par defaut
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();

                        //
                        // AJout Langue francaise
                        //

                        myConnection = new SqlConnection(myConnectionString);
                        if ((myConnection != null))
                        {
                            myConnection.Open();
                            // Only name, extension and filename are inserted. Default and order1
                            // take whatever the table provides, and the returned object leaves
                            // Default and order at their property defaults.
                            string maRequeteLecture = "INSERT INTO Languages([name],[extension ],[filename]) VALUES (";
                            maRequeteLecture = maRequeteLecture + "@name,";
                            maRequeteLecture = maRequeteLecture + "@extension,";
                            maRequeteLecture = maRequeteLecture + "@filename);";

                            myCommand = new SqlCommand(maRequeteLecture);
                            myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Français";
                            myCommand.Parameters.Add("@extension", SqlDbType.NVarChar, 50).Value = "FR";
                            myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 50).Value = "France.png";
                            myCommand.Connection = myConnection;

                            myCommand.ExecuteNonQuery();

                            maRequeteLecture = "Select @@Identity";
                            myCommand.CommandText = maRequeteLecture;
                            // The returned entry is built from the constants just inserted and
                            // from the identity value, not read back from the table.
                            TVTLangue user = new TVTLangue();
                            user.compteur = (System.Int32)Convert.ToInt32(myCommand.ExecuteScalar());

                            user.name = "Français";
                            user.extension = "FR";
                            user.filename = "France.png";
                            result.Add(user);

                            myCommand.Dispose();
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getTVTLangueCE: error:" + error);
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

            return result;
        }

        /// <summary>
        /// Applies a batch of language edits on one write connection. It inserts or updates every
        /// entry in ldi, then deletes every entry in ldiD. The statements run one by one without a
        /// transaction, so when one fails the earlier ones remain applied and the rest are skipped.
        /// It returns true only if at least one insert ran; a batch that contains only updates or
        /// deletes returns false.
        /// </summary>
        public Boolean TVTLangueUpdateAllSQL(HeadTVTLangue dashboard)
        {
            SqlConnection myConnection = null;
            Boolean result = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if ((myConnection != null))
                {
                    myConnection.Open();

                    //
                    // Ajout et mise a jour
                    //

                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLangue user1 = dashboard.ldi[i];
                            string maRequeteLecture;
                            SqlCommand myCommand;

                            // A compteur of 0 marks an entry that is not yet in the table. After
                            // the insert, its new identity is written back into the same list
                            // item, so a second call with the same batch updates that row instead
                            // of inserting it again.
                            if (user1.compteur == 0)
                            {
                                maRequeteLecture = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (";
                                // Default and order are ints embedded as quoted literals. The
                                // entry's order value goes into the order1 column.
                                maRequeteLecture = maRequeteLecture + "'" + user1.@Default.ToString() + "',";
                                maRequeteLecture = maRequeteLecture + "'" + user1.order.ToString() + "',";
                                maRequeteLecture = maRequeteLecture + "@name,";
                                maRequeteLecture = maRequeteLecture + "@extension,";
                                maRequeteLecture = maRequeteLecture + "@filename);";

                                myCommand = new SqlCommand(maRequeteLecture);
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user1.name;
                                myCommand.Parameters.Add("@extension", SqlDbType.NVarChar, 255).Value = user1.extension;
                                myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = user1.filename;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                maRequeteLecture = "Select @@Identity";
                                myCommand.CommandText = maRequeteLecture;
                                user1.compteur = (System.Int32)Convert.ToInt32(myCommand.ExecuteScalar());

                                myCommand.Dispose();
                                // Only this branch sets result. The update and delete branches
                                // leave it unchanged.
                                result = true;
                            }
                            else
                            {
                                // Updates name, Default, order1, extension and filename for the
                                // row with this compteur. If no row has that compteur, nothing
                                // changes and no error is reported.
                                maRequeteLecture = "UPDATE Languages SET Languages.[name]=@name";
                                maRequeteLecture = maRequeteLecture + ",Languages.[Default]='" + user1.@Default.ToString() + "'";
                                maRequeteLecture = maRequeteLecture + ",Languages.[order1]='" + user1.order.ToString() + "'";
                                maRequeteLecture = maRequeteLecture + ",Languages.[extension]=@extension";
                                maRequeteLecture = maRequeteLecture + ",Languages.[filename]=@filename";
                                maRequeteLecture = maRequeteLecture + " WHERE ((Languages.Compteur)=" + user1.compteur.ToString() + ");";

                                myCommand = new SqlCommand(maRequeteLecture);
                                myCommand.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user1.name;
                                myCommand.Parameters.Add("@extension", SqlDbType.NVarChar, 4000).Value = user1.extension;
                                myCommand.Parameters.Add("@filename", SqlDbType.NVarChar, 4000).Value = user1.filename;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();

                            }
                        }

                    //
                    // Verifications des DELETES   
                    //
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            // Deletions run after all inserts and updates. An entry with compteur
                            // 0 matches no row and deletes nothing.
                            TVTLangue user1 = dashboard.ldiD[i];

                            string maRequeteLecture = "DELETE FROM Languages " +
                                                          "WHERE " +
                                                          "(((Languages.compteur)=" + user1.compteur.ToString() + "));";
                            SqlCommand myCommand = new SqlCommand(maRequeteLecture);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                }
            }
            catch (Exception ex)
            {
                // The message is stored in error without logging. The return value still reflects
                // any inserts that succeeded before the failure.
                error = ex.Message;
            }
            finally
            {
                if ((myConnection != null))
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return result;
        }

    }
}
