/*
 * Data-access methods for a SQL Server database, grouped in a partial class that shares the
 * connection strings, the error field, fromWho and the AjouteDebugSQL logger with the rest of the
 * class. Nearly every method opens its own SqlConnection, using myConnectionString for writes and
 * myConnectionStringRead for most reads. It runs parameterized or caller-supplied SQL, then closes
 * the connection in a finally block. Exceptions are logged or stored in error rather than
 * rethrown, so callers get the method's default value (null, 0, false or "") on failure.
 * DoSearchSQL combines per-criterion id lists and calls DoSearchCompleterSQL on its own open
 * connection to fill extra columns. The change-journal methods work in pairs: the counter returned
 * by signaleChangementPourMediaItemSQL is the key that finChangementPourMediaItemSQL later
 * updates.
 */
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System;
using System.Collections.Generic;
using System.Data;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Counts the rows of Companies and calls resetDatabaseSQL only when there are at least
        /// two. For example, with 1 company it returns false and resets nothing, and with 3 it
        /// resets and returns true. The empty catch leaves compteur at 0 when the count fails, so a
        /// failed count also returns false without resetting.
        /// </summary>
        public bool deleteDatabaseSQL(int myCompanyID)
        {
            SqlConnection myConnection = null;
            int compteur = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "SELECT * FROM Companies;";
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;

                    // CommandBehavior.CloseConnection closes the connection as soon as the reader
                    // is closed. The finally block therefore usually finds the connection already
                    // closed and only disposes it.
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);

                    while (myReader.Read())
                    {
                        compteur++;
                    }

                    myReader.Close();
                    myReader.Dispose();
                    myCommand.Dispose();
                }
            }
            catch { }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The reset runs after the counting connection has been disposed and outside the try
            // block, so an exception thrown by resetDatabaseSQL reaches the caller instead of
            // being swallowed.
            if (compteur < 2) return false;

            resetDatabaseSQL(myCompanyID);

            return true;
        }

        /// <summary>
        /// Fills column colonne of one result row with the value stored for the row's id under
        /// field search.numeroChamp. The table is picked by search.type: 1 reads an int from
        /// RensNum, 2 and 6 read strings from RensString and RensMemo, and 3 reads a date from
        /// RensDate. Any other type returns the row untouched. It uses the caller's already open
        /// connection and does not close it, and it catches nothing, so a failure propagates to the
        /// caller's handler. res is the same object as source, so the column is written into the
        /// caller's row. source.columns must be long enough to hold index colonne.
        /// </summary>
        public RechercheElementRes DoSearchCompleterSQL(ref SqlConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {
            RechercheElementRes res = source;
            string myQuery = "";
            switch (search.type)
            {
                case 1:
                    myQuery = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=@numeroChamp) AND ((RensNum.[numId])=@numId))";
                    break;
                case 2:
                    myQuery = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=@numeroChamp) AND ((RensString.[numId])=@numId))";
                    break;
                case 6:
                    myQuery = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=@numeroChamp) AND ((RensMemo.[numId])=@numId))";
                    break;
                case 3:
                    myQuery = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=@numeroChamp) AND ((RensDate.[numId])=@numId))";
                    break;
                default:
                    // No query exists for other types, so returning here leaves the column as it
                    // was, which is null for rows created by DoSearchSQL.
                    return res;
            }

            SqlCommand TestQuery = new SqlCommand(myQuery);
            TestQuery.Connection = myConnection;

            TestQuery.Parameters.Add("@numeroChamp", SqlDbType.Int).Value = search.numeroChamp;
            // The row's own id is the key, so each call reads at most the value belonging to one
            // result row.
            TestQuery.Parameters.Add("@numId", SqlDbType.Int).Value = source.id;

            SqlDataReader TestReader = TestQuery.ExecuteReader();
            // Only the first matching row is used. When no row matches, the column keeps its
            // previous value.
            if (TestReader.Read())
            {
                RechercheElementResColumn elem = new RechercheElementResColumn();

                elem.id = res.id;

                switch (search.type)
                {
                    case 1:
                        // A NULL value still stores an element with its id but leaves valNum at
                        // the element's default.
                        if (!TestReader.IsDBNull(0)) elem.valNum = TestReader.GetInt32(0); ;
                        break;
                    case 2:
                    case 6:
                        if (!TestReader.IsDBNull(0)) elem.valString = TestReader.GetString(0);
                        break;
                    case 3:
                        if (!TestReader.IsDBNull(0)) elem.valDate = TestReader.GetDateTime(0);
                        break;
                }
                // The element is stored at the criterion's index, so the column positions match
                // the order of the criteria list.
                res.columns[colonne] = elem;
            }
            TestReader.Close();
            TestReader.Dispose();

            TestQuery.Dispose();

            return res;
        }

        /// <summary>
        /// Runs each criterion that has a query and reads the first column of every row as an item
        /// id. The id lists are folded left to right: andOr 0 intersects with the running list, and
        /// any other value appends the ids not yet present. For example, {1,2,3} AND {2,3,4} gives
        /// {2,3}, and a following OR {5} gives {2,3,5}. When a criterion has sort set, the row's
        /// second column is also kept as that criterion's column for the id. At the end, rows are
        /// built in the order of the combined ids. Criteria with no query but with sort and type
        /// set are then filled per row through DoSearchCompleterSQL. The method returns null when
        /// no id survives or when an error occurs before the rows are built.
        /// </summary>
        public List<RechercheElementRes> DoSearchSQL(List<RechercheElementInfoT> myQueryL)
        {
            string myQuery = "";
            List<int> result = null;
            RechercheElementRes datatemp = new RechercheElementRes();

            // Holds the sort columns captured while querying, keyed by id. It can contain ids that
            // a later AND removes. Only ids still in result are copied out, so those extra entries
            // are simply ignored.
            Dictionary<int, RechercheElementRes> resL = new Dictionary<int, RechercheElementRes>();
            // This stays null unless at least one id survives, so callers must treat null as an
            // empty result.
            List<RechercheElementRes> results = null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    for (int i = 0; i < myQueryL.Count; i++)
                    {
                        // A criterion with an empty query adds no ids and does not take part in
                        // the AND/OR folding. Its only use is to supply a column filled after the
                        // ids are known.
                        if (myQueryL[i].myQuery != "")
                        {
                            myQuery = myQueryL[i].myQuery;

                            SqlCommand TestQuery = new SqlCommand(myQuery);
                            TestQuery.Connection = myConnection;

                            SqlDataReader TestReader = TestQuery.ExecuteReader();

                            // Ids from this one query, in the order the rows were read. Duplicates
                            // returned by the query are not removed here.
                            List<int> result1 = new List<int>();

                            while (TestReader.Read())
                            {
                                bool doit = false;
                                int myid = 0;

                                // A NULL first column is skipped entirely, so that row contributes
                                // neither an id nor a sort value.
                                if (!TestReader.IsDBNull(0))
                                {
                                    myid = TestReader.GetInt32(0);
                                    {
                                        result1.Add(myid);
                                        doit = true;
                                    }
                                }

                                // The sort value is read from column 1, so a criterion with sort
                                // set needs a query that selects the value as its second column.
                                if (doit && myQueryL[i].sort != 0)
                                {
                                    int type = myQueryL[i].type;

                                    RechercheElementResColumn elem = new RechercheElementResColumn();

                                    elem.id = myid;

                                    switch (type)
                                    {
                                        case 1:
                                            if (!TestReader.IsDBNull(1)) elem.valNum = TestReader.GetInt32(1);
                                            break;
                                        case 2:
                                        case 6:
                                            if (!TestReader.IsDBNull(1)) elem.valString = TestReader.GetString(1);
                                            break;
                                        case 3:
                                            if (!TestReader.IsDBNull(1)) elem.valDate = TestReader.GetDateTime(1);
                                            break;
                                    }

                                    // If the same id comes back twice from one query, the later
                                    // row overwrites column i for that id.
                                    if (resL.ContainsKey(elem.id))
                                    {
                                        RechercheElementRes elem1 = resL[elem.id];

                                        elem1.columns[i] = elem;
                                    }
                                    else
                                    {
                                        RechercheElementRes elem1 = new RechercheElementRes();
                                        // The column array has one slot per criterion, including
                                        // criteria without a query, so index i always lines up
                                        // with myQueryL.
                                        elem1.columns = new RechercheElementResColumn[myQueryL.Count];

                                        elem1.id = myid;
                                        elem1.columns[i] = elem;

                                        resL.Add(elem.id, elem1);
                                    }
                                }
                            }

                            TestReader.Close();
                            TestReader.Dispose();

                            TestQuery.Dispose();

                            // The reader and command are released before folding, so the break
                            // below leaves nothing open except the connection, which the finally
                            // block closes.
                            if (myQueryL[i].andOr == 0)
                            {
                                // AND
                                if (result1.Count == 0)
                                {
                                    // An AND criterion with no hits makes the whole search empty.
                                    // For example, {1,2} AND {} returns null even if later OR
                                    // criteria would match.
                                    result = null;
                                    break;
                                }

                                // When nothing has been collected yet, for instance because every
                                // earlier criterion was an OR with no hits, an AND starts the list
                                // from its own ids rather than intersecting with an empty set.
                                if (result == null)
                                {
                                    result = new List<int>();
                                    result.AddRange(result1);
                                }
                                else
                                {
                                    // Keeps the running order and drops the ids this criterion did
                                    // not return. Contains is a linear scan, so the cost grows
                                    // with the product of the two list sizes.
                                    result.RemoveAll(elem => !result1.Contains(elem));
                                }
                            }
                            else
                            {
                                // OR
                                if (result1.Count != 0)
                                {
                                    if (result == null)
                                    {
                                        result = new List<int>();
                                        result.AddRange(result1);
                                    }
                                    else
                                    {
                                        // The new ids are computed before any are added, so
                                        // existing ids keep their positions and new ones follow in
                                        // query order. Duplicates inside result1 are all appended.
                                        List<int> addition = result1.FindAll(elem => !result.Contains(elem));

                                        foreach(int elem in addition)
                                        {
                                            result.Add(elem);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (result != null && result.Count > 0)
                    {
                        results = new List<RechercheElementRes>();

                        // The output order follows the folded id list, not the order of the resL
                        // dictionary.
                        for(int j = 0;  j < result.Count; j++)
                        {
                            if(resL.ContainsKey(result[j]))
                            {
                                results.Add(resL[result[j]]);
                            }
                            else
                            {
                                // Ids that got no sort value still produce a row, with every
                                // column null, so the caller receives one row per surviving id.
                                RechercheElementRes elem = new RechercheElementRes();
                                elem.columns = new RechercheElementResColumn[myQueryL.Count];
                                elem.id = result[j];

                                results.Add(elem);
                            }
                        }

                        // on remplace les queryNonsort

                        for (int i = 0; i < myQueryL.Count; i++)
                        {
                            // Type 0 is excluded because DoSearchCompleterSQL would return the row
                            // unchanged for it. This fill runs on the same open connection before
                            // the finally block closes it.
                            if (myQueryL[i].myQuery == "" && myQueryL[i].sort != 0 && myQueryL[i].type != 0 )
                            {
                                for (int j = 0; j < results.Count; j++)
                                {
                                    // Each call queries the database once per row and criterion.
                                    // For example, 50 rows and 2 such criteria issue 100 lookups.
                                    results[j] = DoSearchCompleterSQL(ref myConnection, results[j], myQueryL[i], i);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // results is still returned after an error. A failure while filling columns
                // therefore returns the rows built so far with some columns missing, while an
                // earlier failure returns null.
                error = e.Message;
                AjouteDebugSQL("DoSearchCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return results;
        }



        /// <summary>
        /// Runs a caller-supplied SQL statement as-is and collects the non-null ints in its first
        /// column, in row order. A null or empty query, a query with no usable rows, and an error
        /// before any id is read all return null. An error in the middle of reading returns the ids
        /// collected up to that point.
        /// </summary>
        public List<int> DoSearchQuerySQL(string myQuery)
        {
            List<int> result = null;

            if (myQuery == null || myQuery == "") return null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand TestQuery = new SqlCommand(myQuery);
                    TestQuery.Connection = myConnection;

                    SqlDataReader TestReader = TestQuery.ExecuteReader();

                    while (TestReader.Read())
                    {
                        int myid = 0;

                        if (!TestReader.IsDBNull(0))
                        {
                            myid = TestReader.GetInt32(0);

                            // The list is created lazily, so an empty answer is null rather than
                            // an empty list.
                            if (result == null) result = new List<int>();

                            result.Add(myid);
                        }
                    }

                    TestReader.Close();
                    TestReader.Dispose();

                    TestQuery.Dispose();
                }
            }
            catch (Exception e)
            {
                // The message is kept in error for the caller to read and is also written to the
                // debug log.
                error = e.Message;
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

            return result;
        }

        /// <summary>
        /// Removes every Jobs row whose numID matches, whatever its type or state. A failure is
        /// only logged, so the caller cannot tell whether anything was deleted.
        /// </summary>
        public void deleteJobSQL(int numID)
        {

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";

                    myQuery = "DELETE FROM Jobs WHERE numID=@numID;";

                    SqlCommand DeleteCommand =
                    new SqlCommand(myQuery);
                    DeleteCommand.Connection = myConnection;


                    // Set up the parameter

                    DeleteCommand.Parameters.Add("@numID",
                        SqlDbType.Int).Value = numID;

                    DeleteCommand.ExecuteNonQuery();

                    DeleteCommand.Dispose();

                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("deleteJobSQL error:" + e.Message);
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
        /// Adds a pending job (doneJob 0) for numID, unless a pending job of type 1 for that numID
        /// already exists. The duplicate check always looks at type 1, so for other typeJob values
        /// a pending type-1 job still blocks the insert, while pending jobs of other types do not.
        /// The check and the insert are separate statements on one connection with no transaction
        /// around them. Errors are only logged.
        /// </summary>
        public void createNewJobSQL(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    SqlCommand TestQuery;

                    bool doit = true;

                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=@numID) );";
                    AjouteDebugSQL("createNewJob myQuery: " + myQuery);
                    TestQuery = new SqlCommand(myQuery);
                    TestQuery.Connection = myConnection;
                    TestQuery.Parameters.Add("@numID", SqlDbType.Int).Value = numID;

                    SqlDataReader TestReader = TestQuery.ExecuteReader();

                    // Any matching row is enough to skip the insert, and the result is written to
                    // the debug log.
                    if (TestReader.Read())
                    {
                        AjouteDebugSQL("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    TestReader.Close();
                    TestReader.Dispose();

                    TestQuery.Dispose();

                    AjouteDebugSQL("createNewJob doit: " + doit.ToString());

                    if (doit)
                    {
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (@typeJob,@doneJob,@numID,@v2,@v3,@maDate,@s1,@s2);";
                        AjouteDebugSQL(myQuery);
                        // The creation time comes from the local clock of the machine running this
                        // code.
                        DateTime creationDate = DateTime.Now;

                        TestQuery = new SqlCommand(myQuery);

                        // The default typeJob of 0 is stored as 1. For example, typeJob 0 is saved
                        // as 1 and typeJob 3 as 3.
                        TestQuery.Parameters.Add("@typeJob", SqlDbType.Int).Value = typeJob != 0 ? typeJob : 1;
                        TestQuery.Parameters.Add("@doneJob", SqlDbType.Int).Value = 0;
                        TestQuery.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                        // mustVLC is sent as a Bit parameter into column v2, and dirPictures goes
                        // to v3.
                        TestQuery.Parameters.Add("@v2", SqlDbType.Bit).Value = mustVLC;
                        TestQuery.Parameters.Add("@v3", SqlDbType.Int).Value = dirPictures;
                        TestQuery.Parameters.Add("@maDate", SqlDbType.DateTime).Value = creationDate;
                        // Size -1 declares an nvarchar(max) parameter. Null file names are stored
                        // as empty strings, not as NULL.
                        TestQuery.Parameters.Add("@s1", SqlDbType.NVarChar, -1).Value = filename != null ? filename : "";
                        TestQuery.Parameters.Add("@s2", SqlDbType.NVarChar, -1).Value = serverFileName != null ? serverFileName : "";

                        TestQuery.Connection = myConnection;

                        TestQuery.ExecuteNonQuery();

                        TestQuery.Dispose();
                    }

                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("createNewJob error:" + e.Message);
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
        /// Reads every row of jobs and maps the columns by position. Position 0 is the counter,
        /// then typeJob, doneJob, the error text, numID, the creation and effective dates, s1 to
        /// s8, v1 to v8, and the user at 23. The mapping therefore depends on the table's column
        /// order, since SELECT * returns columns in that order. A NULL column leaves the matching
        /// field at its default. The method returns null when the table is empty or when reading
        /// fails before the first row.
        /// </summary>
        public List<encodeJob> chercheEncodeJobsSQL()
        {
            List<encodeJob> _res = null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";

                    myQuery = "SELECT * FROM jobs;";

                    SqlCommand TestQuery = new SqlCommand(myQuery);
                    TestQuery.Connection = myConnection;

                    SqlDataReader TestReader = TestQuery.ExecuteReader();

                    while (TestReader.Read())
                    {
                        // The list is only created once a row exists, so no jobs gives null, not
                        // an empty list.
                        if (_res == null)
                        {
                            _res = new List<encodeJob>();
                        }

                        encodeJob _encodeJob = new encodeJob();
                        if (!TestReader.IsDBNull(0)) _encodeJob._compteur = TestReader.GetInt32(0);

                        if (!TestReader.IsDBNull(1)) _encodeJob._typeJob = TestReader.GetInt32(1);
                        if (!TestReader.IsDBNull(2)) _encodeJob._doneJob = TestReader.GetInt32(2);
                        if (!TestReader.IsDBNull(3)) _encodeJob._errorJob = TestReader.GetString(3);
                        if (!TestReader.IsDBNull(4)) _encodeJob._numID = TestReader.GetInt32(4);

                        if (!TestReader.IsDBNull(5)) _encodeJob.creationDate = TestReader.GetDateTime(5);
                        if (!TestReader.IsDBNull(6)) _encodeJob.effectiveDate = TestReader.GetDateTime(6);
                        if (!TestReader.IsDBNull(7)) _encodeJob.s1 = TestReader.GetString(7);
                        if (!TestReader.IsDBNull(8)) _encodeJob.s2 = TestReader.GetString(8);
                        if (!TestReader.IsDBNull(9)) _encodeJob.s3 = TestReader.GetString(9);
                        if (!TestReader.IsDBNull(10)) _encodeJob.s4 = TestReader.GetString(10);
                        if (!TestReader.IsDBNull(11)) _encodeJob.s5 = TestReader.GetString(11);
                        if (!TestReader.IsDBNull(12)) _encodeJob.s6 = TestReader.GetString(12);
                        if (!TestReader.IsDBNull(13)) _encodeJob.s7 = TestReader.GetString(13);
                        if (!TestReader.IsDBNull(14)) _encodeJob.s8 = TestReader.GetString(14);

                        if (!TestReader.IsDBNull(15)) _encodeJob.v1 = TestReader.GetInt32(15);
                        if (!TestReader.IsDBNull(16)) _encodeJob.v2 = TestReader.GetInt32(16);
                        if (!TestReader.IsDBNull(17)) _encodeJob.v3 = TestReader.GetInt32(17);
                        if (!TestReader.IsDBNull(18)) _encodeJob.v4 = TestReader.GetInt32(18);
                        if (!TestReader.IsDBNull(19)) _encodeJob.v5 = TestReader.GetInt32(19);
                        if (!TestReader.IsDBNull(20)) _encodeJob.v6 = TestReader.GetInt32(20);
                        if (!TestReader.IsDBNull(21)) _encodeJob.v7 = TestReader.GetInt32(21);
                        if (!TestReader.IsDBNull(22)) _encodeJob.v8 = TestReader.GetInt32(22);

                        if (!TestReader.IsDBNull(23)) _encodeJob._user = TestReader.GetString(23);

                        
                        _res.Add(_encodeJob);
                    }

                    TestReader.Close();
                    TestReader.Dispose();

                    TestQuery.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("chercheEncodeJobs error: " + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return _res;
        }

        /// <summary>
        /// Records that this machine has started changing item numID of the given type. It inserts
        /// an open JournalModif row with done false, the current time as lockDate and no
        /// unlockDate. It returns the new row's identity, or 0 on failure. Pass this value to
        /// finChangementPourMediaItemSQL to close the same row.
        /// </summary>
        public int signaleChangementPourMediaItemSQL(int IDMachine, int numID, int type, string user)
        {
            int _compteur = 0;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";

                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (@IDMachine,@type,@numID,@maDate,@done,@user);";

                    SqlCommand myCommand = new SqlCommand(myQuery);

                    myCommand.Parameters.Add("@IDMachine", SqlDbType.Int).Value = IDMachine;
                    myCommand.Parameters.Add("@type", SqlDbType.Int).Value = type;
                    myCommand.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                    myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                    myCommand.Parameters.Add("@done", SqlDbType.Bit).Value = false;
                    // A null user is stored as an empty string.
                    myCommand.Parameters.Add("@user", SqlDbType.NVarChar, -1).Value = user != null ? user : "";

                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // @@Identity is scoped to the session, so it must run on the same open
                    // connection, right after the insert, to return this row's counter.
                    string myQuery1 = "Select @@Identity";
                    myCommand.CommandText = myQuery1;

                    // ExecuteScalar returns the identity as a numeric object, and Convert.ToInt32
                    // turns it into the int counter returned to the caller.
                    _compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // fromWho prefixes the log line so the calling component can be identified. The
                // parameters are logged only when user is not null.
                AjouteDebugSQL(fromWho + " signaleChangementPourMediaItem error: " + e.Message);
                if (user != null)
                {
                    AjouteDebugSQL("IDMachine=" + IDMachine.ToString() + " numID=" + numID.ToString() + " type=" + type.ToString() + " user=" + user);
                }
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return _compteur;
        }

        /// <summary>
        /// Deletes every journal entry for this item and type, whichever machine wrote it and
        /// whether or not it is done.
        /// </summary>
        public void cleanJournalModifSQL(int numID, int type)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";

                    myQuery = "DELETE FROM JournalModif WHERE (((JournalModif.numID)=@numID) AND ((JournalModif.type)=@type));";

                    SqlCommand DeleteCommand =
                        new SqlCommand(myQuery);
                    DeleteCommand.Connection = myConnection;

                    // Set up the parameter

                    DeleteCommand.Parameters.Add("@numID",
                        SqlDbType.Int).Value = numID;

                    DeleteCommand.Parameters.Add("@type",
                        SqlDbType.Int).Value = type;

                    DeleteCommand.ExecuteNonQuery();

                    DeleteCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("cleanJournalModif error: " + e.Message);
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
        /// Closes a change started by signaleChangementPourMediaItemSQL. A counter of 0, which that
        /// method returns when it fails, means there is no open row. In that case a complete row is
        /// inserted with lockDate and unlockDate both set to now. Otherwise the row with that
        /// counter gets its unlockDate and done flag updated. Only the update branch relies on the
        /// counter; IDMachine, numID and type are used only by the insert branch.
        /// </summary>
        public void finChangementPourMediaItemSQL(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            SqlConnection myConnection = null;
            string myQuery = "";

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (@IDMachine,@type,@numID,@maDate,@maDate1,@done);";

                        SqlCommand myCommand = new SqlCommand(myQuery);

                        myCommand.Parameters.Add("@IDMachine", SqlDbType.Int).Value = IDMachine;
                        myCommand.Parameters.Add("@type", SqlDbType.Int).Value = type;
                        myCommand.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        // DateTime.Now is read twice, so lockDate and unlockDate can differ by a
                        // few milliseconds in the inserted row.
                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@done", SqlDbType.Bit).Value = done;

                        myCommand.Connection = myConnection;

                        myCommand.ExecuteNonQuery();

                        myCommand.Dispose();
                    }
                    else
                    {
                        // An update whose counter matches no row changes nothing and raises no
                        // error.
                        myQuery = "UPDATE JournalModif SET JournalModif.[unlockDate]=@maDate1,JournalModif.[done]=@done WHERE ((JournalModif.compteur)=@compteur);";

                        SqlCommand myCommand = new SqlCommand(myQuery);

                        myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@done", SqlDbType.Bit).Value = done;
                        myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = compteurJournalModif;

                        myCommand.Connection = myConnection;

                        myCommand.ExecuteNonQuery();

                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // The failing SQL text is logged together with the message, because the query
                // differs between the two branches.
                AjouteDebugSQL("finChangementPourMediaItem myQuery: " + myQuery);
                AjouteDebugSQL("finChangementPourMediaItem error: " + e.Message);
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
        /// Checks whether another machine is editing, or has finished editing since dt, the same
        /// item and type. It returns "" when no such entry exists. When the first matching row is
        /// still open, it returns that row's user. When the first matching row is done, it returns
        /// "changed". Entries written by the given IDMachine itself are excluded by the query.
        /// </summary>
        public string verifieChangementPourMediaItemSQL(int IDMachine, int numID, int type, DateTime dt)
        {
            string _user = "";

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";

                    // A row matches if it is still open (done 0) or if it was closed after dt.
                    // Rows closed at or before dt are treated as already seen.
                    myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (((JournalModif.[IDMachine])<>@IDMachine) AND ((JournalModif.[type])=@type) AND ((JournalModif.[numID])=@numID) AND (((JournalModif.[done])=0) OR (((JournalModif.[unlockDate])>@maDate) AND ((JournalModif.[done])=1) )));";

                    SqlCommand TestQuery = new SqlCommand(myQuery);
                    TestQuery.Connection = myConnection;

                    TestQuery.Parameters.Add("@IDMachine", SqlDbType.Int).Value = IDMachine;
                    TestQuery.Parameters.Add("@type", SqlDbType.Int).Value = type;
                    TestQuery.Parameters.Add("@numID", SqlDbType.Int).Value = numID;
                    TestQuery.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;

                    SqlDataReader TestReader = TestQuery.ExecuteReader();

                    // Only the first matching row is read, and the query has no ORDER BY, so when
                    // several rows match the server decides which one counts.
                    if (TestReader.Read())
                    {
                        // A NULL user converts to an empty string. An open entry with no user,
                        // such as one inserted by finChangementPourMediaItemSQL, therefore returns
                        // "" just like no entry at all.
                        _user = TestReader["user"].ToString();
                        string _done = TestReader["done"].ToString();
                        int done = myIntParse(_done);
                        if (done==1) _user = "changed";
                    }

                    TestReader.Close();
                    TestReader.Dispose();

                    TestQuery.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL(fromWho + " verifieChangementPourMediaItemCE error: " + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return _user;
        }

        /// <summary>
        /// Returns true as soon as one journal row exists that was written by another machine, has
        /// a type other than 1, and has an unlockDate later than dt. It returns false on error.
        /// Rows still open have a NULL unlockDate, which never satisfies the date comparison, so
        /// only finished changes count.
        /// </summary>
        public bool chercheChangementsBoolSQL(int IDMachine, DateTime dt)
        {
            bool _res = false;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (((JournalModif.[IDMachine])<>@IDMachine) AND ((JournalModif.[type])<>1) AND (JournalModif.[unlockDate])>@maDate);";

                    SqlCommand TestQuery = new SqlCommand(myQuery);
                    TestQuery.Connection = myConnection;

                    TestQuery.Parameters.Add("@IDMachine", SqlDbType.Int).Value = IDMachine;
                    TestQuery.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;

                    SqlDataReader TestReader = TestQuery.ExecuteReader();

                    if (TestReader.Read())
                    {
                        _res = true;
                    }

                    TestReader.Close();
                    TestReader.Dispose();

                    TestQuery.Dispose();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL(fromWho + " chercheChangementsBoolSQL error: " + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return _res;
        }

        /// <summary>
        /// Uses the same filter as chercheChangementsBoolSQL but returns every distinct combination
        /// of type, item id and machine. One item finished by two different machines therefore
        /// appears twice. The method returns null when nothing matches or when the query fails
        /// before the first row.
        /// </summary>
        public List<changementsBase> chercheChangementsSQL(int IDMachine, DateTime dt)
        {
            List<changementsBase> _res = null;

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (((JournalModif.[IDMachine])<>@IDMachine) AND ((JournalModif.[type])<>1) AND (JournalModif.[unlockDate])>@maDate);";

                    SqlCommand TestQuery = new SqlCommand(myQuery);
                    TestQuery.Connection = myConnection;

                    TestQuery.Parameters.Add("@IDMachine", SqlDbType.Int).Value = IDMachine;
                    TestQuery.Parameters.Add("@maDate", SqlDbType.DateTime).Value = dt;

                    SqlDataReader TestReader = TestQuery.ExecuteReader();

                    while (TestReader.Read())
                    {
                        if (_res == null)
                        {
                            _res = new List<changementsBase>();
                        }

                        changementsBase elem = new changementsBase();

                        // The values go through ToString and myIntParse rather than typed getters,
                        // so the result depends on how myIntParse handles the text form of each
                        // column.
                        string _type = TestReader["type"].ToString();
                        string _numID = TestReader["numID"].ToString();
                        string _IDMachine = TestReader["IDMachine"].ToString();

                        elem.type = myIntParse(_type);
                        elem.id = myIntParse(_numID);
                        elem.IDMachine = myIntParse(_IDMachine);

                        _res.Add(elem);
                    }
                    TestReader.Close();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL(fromWho + " chercheChangementsCE error: " + e.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return _res;
        }
        /// <summary>
        /// Looks up a Serveurs row whose Company and key1 match the caller. It then stamps the row
        /// with the current time as Last Connexion and stores myDatas in its URL column. It returns
        /// the row's compteur, or 0 when nothing matches. problem is set from the row's Problem
        /// column only when a match is found and that value parses. message collects diagnostic
        /// text and is appended to, never reset, so the caller supplies its starting content.
        /// </summary>
        public int findServeurSQL(string key, string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            int fServeur = 0;
            dts = "";

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sKey = "";
                    string _company = "";

                    string myProblem = "";

                    bool doit = false;

                    string myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.Name)=@company);";

                    // First pass, used only when url is not empty: the rows whose Name equals
                    // company are read, and company is compared with each row's Company followed
                    // by "_" and url. For example, Company "acme" and url "x" match the company
                    // string "acme_x".
                    if (url != "")
                    {
                        SqlCommand myCommand1 = new SqlCommand(myQuery);
                        myCommand1.Connection = myConnection;

                        myCommand1.Parameters.Add("@company", SqlDbType.NVarChar, 255).Value = company != null ? company : "";

                        SqlDataReader TestReader = myCommand1.ExecuteReader();

                        while (TestReader.Read())
                        {
                            _company = TestReader["Company"].ToString();
                            _company = _company + "_" + url;

                            string _menum = TestReader["compteur"].ToString();

                            // Among rows with the right company string, only the first whose key1
                            // equals key is used. The break stops the scan there, and a key
                            // mismatch is only noted in message.
                            if (company == _company)
                            {
                                sKey = TestReader["key1"].ToString();
                                message = message + "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";

                                    doit = true;
                                    fServeur = 0;

                                    try
                                    {
                                        // The row's compteur becomes the return value. A value
                                        // myIntParse cannot handle leaves it at 0, which later
                                        // skips the update.
                                        fServeur = myIntParse(_menum);
                                    }
                                    catch { }

                                    myProblem = TestReader["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(myProblem);
                                    }
                                    catch { }
                                    break;
                                }
                                else message = message + "not the same key!\r\n";
                            }
                        }

                        TestReader.Close();
                        TestReader.Dispose();

                        myCommand1.Dispose();
                    }

                    // Second pass, used when the first pass found nothing or was skipped: it reads
                    // rows again and compares company directly with the row's Company, with no url
                    // suffix.
                    if (!doit)
                    {
                        SqlCommand myCommand1 = new SqlCommand(myQuery);
                        myCommand1.Connection = myConnection;

                        SqlDataReader TestReader = myCommand1.ExecuteReader();

                        while (TestReader.Read())
                        {
                            _company = TestReader["Company"].ToString();

                            string _menum = TestReader["compteur"].ToString();

                            if (company == _company)
                            {
                                sKey = TestReader["key1"].ToString();
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    fServeur = 0;
                                    try
                                    {
                                        fServeur = myIntParse(_menum);
                                    }
                                    catch { }
                                    myProblem = TestReader["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(myProblem);
                                    }
                                    catch { }
                                    break;
                                }
                                else
                                {
                                    message = message + "not the same key!\r\n";
                                    message = message + "sKey=" + sKey + " key=" + key + "\r\n";
                                }
                            }
                        }

                        TestReader.Close();
                        TestReader.Dispose();

                        myCommand1.Dispose();
                    }

                    // The Last Connexion and URL columns are written only for a matched row with a
                    // nonzero counter. Last Connexion is the value findServeur1SQL later compares
                    // against.
                    if (fServeur != 0)
                    {
                        message = message + "ID=" + fServeur.ToString() + "\r\n";

                        myQuery = "UPDATE Serveurs SET Serveurs.[Last Connexion]=@maDate,Serveurs.[URL]=@URL WHERE ((Serveurs.compteur)=@compteur);";

                        SqlCommand myCommand = new SqlCommand(myQuery);

                        myCommand.Connection = myConnection;

                        myCommand.Parameters.Add("@maDate", SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@compteur", SqlDbType.Int).Value = fServeur;
                        myCommand.Parameters.Add("@URL", SqlDbType.NVarChar, -1).Value = myDatas != null ? myDatas : "";

                        myCommand.ExecuteNonQuery();

                        myCommand.Dispose();
                    }
                    else message = message + "ID=0!!!\r\n";

                    // Without a key match the result is forced to 0, so a caller can test for
                    // success by comparing the return value with 0.
                    if (!doit)
                    {
                        message = message + "doit=false!!!\r\n";
                        fServeur = 0;
                    }
                }
                else message = message + "myConnection is null \r\n";
            }
            catch (Exception e)
            {
                // The message goes both into error and into message. fServeur keeps whatever value
                // it had when the exception occurred.
                error = "findAndroid " + e.Message;
                message = message + " exception: " + e.Message;
            }
            finally
            {
                // The connection is closed here but not disposed, unlike in the other methods of
                // this class.
                if (myConnection != null && myConnection.State == ConnectionState.Open) myConnection.Close();
            }

            return fServeur;

        }

        /// <summary>
        /// Reads the Serveurs row with counter ID. It returns true only when that row's Last
        /// Connexion, converted to text, is exactly equal to dts. name receives the row's Company
        /// and dtsBase receives the stored text. When no row exists, dtsBase stays "", name is left
        /// unchanged, and error explains the missing id.
        /// </summary>
        public bool findServeur1SQL(int ID, string dts, ref string dtsBase, ref string name)
        {
            bool doit = false;

            dtsBase = "";

            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=@ID);";

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;

                    myCommand.Parameters.Add("@id", SqlDbType.Int).Value = ID;

                    SqlDataReader TestReader = myCommand.ExecuteReader();

                    if (TestReader.Read())
                    {
                        dtsBase = TestReader["Last Connexion"].ToString();
                        // The check compares text, not dates, so dts must have been produced with
                        // the same DateTime-to-string formatting as ToString on this machine. For
                        // example, the same moment written in another format or culture does not
                        // match.
                        if (dtsBase == dts) doit = true;
                        name = TestReader["Company"].ToString();
                    }
                    else error = "findServeur1CE error cannot find id=" + ID.ToString();

                    TestReader.Close();
                    TestReader.Dispose();

                    myCommand.Dispose();
                }
            }
            catch (Exception e)
            {
                // Errors only set error and give false, which the caller cannot tell apart from a
                // stored time that does not match.
                error = "findServeur1CE " + e.Message;
            }
            finally
            {
                if (myConnection != null && myConnection.State == ConnectionState.Open) myConnection.Close();
            }

            return doit;
        }

    }

}
