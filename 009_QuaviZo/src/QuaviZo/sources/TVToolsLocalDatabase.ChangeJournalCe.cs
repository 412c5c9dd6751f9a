/*
 * Runs SQL Server Compact queries for search, encoding jobs and a shared change journal.
 * DoSearchCE merges the id lists of several queries with AND/OR rules and attaches per-query sort
 * values, while DoSearchQueryCE returns the ids of a single query. createNewJobCE and
 * chercheEncodeJobsCE write and read the jobs table. In the JournalModif table,
 * signaleChangementPourMediaItemCE opens a row and returns its counter,
 * finChangementPourMediaItemCE closes that row, and the other methods read other machines' rows to
 * spot items being edited or changed. Every method opens its own connection, closes and disposes
 * it in finally, and logs exceptions through TVT.AjouteDebug instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Web;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Runs every non-empty query in myQueryL in list order, reading column 0 of each row as an
        /// id and merging the ids into one list. The merge rule is picked by andOr: 0 keeps only
        /// the ids both lists share, and any other value appends ids not seen yet. Returns null
        /// when no id survives, when an AND query finds nothing, or when the first query fails.
        /// </summary>
        public List<RechercheElementRes> DoSearchCE(List<RechercheElementInfoT> myQueryL) { 
            // Stays null until some query has added ids. It is set back to null when an AND query
            // comes back empty, and a null list at the end makes the method return null.
            List<int> listeRes = null;
            // Maps each id to its result object. Slot i of that object's columns array holds the
            // sort value read from query i, so each query always writes the same slot.
            Dictionary<int, RechercheElementRes> tableVal = new Dictionary<int, RechercheElementRes>();
            List<RechercheElementRes> resL = null;

            SqlCeConnection sqlConn = null;
            // TickCount is masked with Int32.MaxValue so the start value is never negative. The
            // traced duration is the end tick minus this value, in milliseconds.
            int tControle = Environment.TickCount & Int32.MaxValue;

            try {
                sqlConn = new SqlCeConnection(myConnectionStringRead);

                if (sqlConn != null)
                {
                    sqlConn.Open();
                    SqlCeDataReader myReader = null;

                    int i = 0;
                    while (i < myQueryL.Count)
                    {
                        // Entries with an empty query run no SQL in this loop. They are filled in
                        // after the merge by DoSearchCompleterCE, but only when their sort and
                        // type are both nonzero.
                        if (myQueryL[i].myQuery != "")
                        {
                            SqlCeCommand cmd = new SqlCeCommand(myQueryL[i].myQuery);
                            cmd.Connection = sqlConn;
                            myReader = cmd.ExecuteReader();
                            List<int> listeRes1 = new List<int>();

                            while (myReader.Read())
                            {
                                ////  si le premier element differe de null
                                bool isGood = false;
                                int localId = 0;
                                // A row whose id is NULL is dropped entirely. It neither counts
                                // toward the merge nor stores a sort value.
                                if (!myReader.IsDBNull(0))
                                {
                                    localId = myReader.GetInt32(0);
                                    listeRes1.Add(localId);
                                    isGood = true;
                                }
                                // Queries with sort 0 only supply ids. Only queries with a nonzero
                                // sort read a second column and store it against the id.
                                if ((isGood) && (myQueryL[i].sort != 0))
                                {
                                    int localtype = myQueryL[i].type;
                                    RechercheElementResColumn newVal = new RechercheElementResColumn();
                                    newVal.id = localId;

                                    // Type 1 reads column 1 as an int, types 2 and 6 read it as a
                                    // string, and type 3 reads it as a date. For any other type,
                                    // or a NULL column 1, newVal keeps only its id.
                                    switch (localtype)
                                    {
                                        case 1: // int at element 1
                                            if (!myReader.IsDBNull(1))
                                            {
                                                newVal.valNum = myReader.GetInt32(1);
                                            }
                                            break;
                                        case 2:
                                        case 6: // varchar at element 1
                                            if (!myReader.IsDBNull(1))
                                            {
                                                newVal.valString = myReader.GetString(1);
                                            }
                                            break;
                                        case 3: // dateTime at element 1
                                            if (!myReader.IsDBNull(1))
                                            {
                                                newVal.valDate = myReader.GetDateTime(1);
                                            }
                                            break;
                                    }


                                    // If one query returns the same id on several rows, each row
                                    // overwrites slot i, so the last row wins.
                                    if (tableVal.ContainsKey(localId))
                                    { // always the same line number
                                        tableVal[localId].columns[i] = newVal;
                                    }
                                    else
                                    {
                                        RechercheElementRes localNewItem = new RechercheElementRes();

                                        // The array is sized to the full query count, empty
                                        // queries included, so an index k used later by
                                        // DoSearchCompleterCE lines up with its query.
                                        localNewItem.columns = new RechercheElementResColumn[myQueryL.Count];
                                        localNewItem.id = localId;
                                        localNewItem.columns[i] = newVal;

                                        tableVal.Add(localId, localNewItem);
                                    }
                                }
                            }
                            // The reader is closed before the next query in the loop assigns a new
                            // reader to the same variable on the same connection.
                            myReader.Close();
                            myReader.Dispose();

                            // Example: query A returns {1,2,3} with AND, B returns {2,3,4} with
                            // AND, and C returns {5} with OR. The ids become {1,2,3}, then {2,3},
                            // then {2,3,5}. Any AND query that comes back empty stops the loop at
                            // once.
                            if (myQueryL[i].andOr == 0)
                            {
                                if (listeRes1.Count == 0)
                                {
                                    listeRes = null;
                                    break;
                                }

                                // When nothing has been collected yet, an AND query seeds the list
                                // rather than intersecting. This applies even after earlier OR
                                // queries that returned nothing.
                                if (listeRes == null)
                                {
                                    listeRes = new List<int>();
                                    listeRes.AddRange(listeRes1);
                                }
                                else
                                {
                                    // Removing ids from the existing list keeps the order of the
                                    // first query that seeded it. Contains scans the whole list,
                                    // so the cost grows with the product of the two list sizes.
                                    listeRes.RemoveAll(elem => !listeRes1.Contains(elem));
                                }
                            }
                            else
                            {
                                // An OR query with no rows leaves the merged list unchanged.
                                if (listeRes1.Count != 0)
                                {
                                    if (listeRes == null)
                                    {
                                        listeRes = new List<int>();
                                        listeRes.AddRange(listeRes1);
                                    }
                                    else
                                    {
                                        // FindAll runs once, before any ids are added, so ids
                                        // repeated inside listeRes1 can be appended more than
                                        // once. AddRange on a new list likewise keeps any repeats.
                                        foreach (var item in listeRes1.FindAll(elem => !listeRes.Contains(elem)))
                                        {
                                            listeRes.Add(item);
                                        }
                                    }
                                }
                            }
                        }
                        i++;
                    }
                
                    // The output follows listeRes order: ids from the first contributing query,
                    // then the ids that OR queries appended.
                    if ((listeRes != null) && (listeRes.Count > 0))
                    {
                        resL = new List<RechercheElementRes>();
                        for (int j = 0; j < listeRes.Count; j++)
                        {
                            // Ids that came from a query with sort 0 have no stored entry. They
                            // get a bare result holding only the id and an empty columns array.
                            if (tableVal.ContainsKey(listeRes[j]))
                            {
                                // The same object that was stored in tableVal is placed in the
                                // result, not a copy built here.
                                resL.Add(tableVal[listeRes[j]]);
                            }
                            else
                            {
                                RechercheElementRes localNewItem = new RechercheElementRes();
                                localNewItem.columns = new RechercheElementResColumn[myQueryL.Count];
                                localNewItem.id = listeRes[j];
                                resL.Add(localNewItem);
                            }
                        }

                        // For each empty query with nonzero sort and type, DoSearchCompleterCE is
                        // applied to every result. Its return value replaces that result, and it
                        // is given the still-open connection and the query's index k.
                        int k = 0;
                        while (k < myQueryL.Count)
                        {
                            if ((myQueryL[k].myQuery == "") && (myQueryL[k].sort != 0) && (myQueryL[k].type != 0))
                            {
                                int l = 0;
                                while (l < resL.Count)
                                {
                                    // sqlConn is passed by ref and is still open at this point.
                                    // The finally block closes whatever connection sqlConn refers
                                    // to once the pass ends.
                                    resL[l] = DoSearchCompleterCE(ref sqlConn, resL[l], myQueryL[k], k);
                                    l++;
                                }
                            }
                            k++;
                        }
                    }
                }
            } catch (Exception e) {
                // The message is kept in the shared error field. If the exception happens after
                // resL was created, the partly completed list is still returned.
                error = e.Message;
                TVT.AjouteDebug("DoSearchCE: error:"+error);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }

            // Timing is logged only when TVT.traceDuration is set, and it covers the whole method,
            // including connection opening.
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + (tControleFin - tControle).ToString() + "ms");
            }

            return resL;
        }

        /// <summary>
        /// Runs one query and returns its non-NULL first-column ids in row order, keeping any
        /// repeats. Returns null for a null or empty query, for a result with no non-NULL ids, or
        /// after an error, whose message goes into the error field.
        /// </summary>
        public List<int> DoSearchQueryCE(string myQuery)
        {
            List<int> res = null;
            if ((myQuery == null) || (myQuery == "")) return null;
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;

            try
            { 
                sqlConn = new SqlCeConnection(myConnectionStringRead);

                if (sqlConn != null)
                {
                    sqlConn.Open();
                    {
                        SqlCeCommand cmd = new SqlCeCommand(myQuery);
                        cmd.Connection = sqlConn;
                        SqlCeDataReader myReader = cmd.ExecuteReader();

                        while (myReader.Read())
                        {
                            ////  si le premier element differe de null
                            int localId = 0;
                            if (!myReader.IsDBNull(0))
                            {
                                localId = myReader.GetInt32(0);
                                // The list is created only on the first non-NULL id, so a query
                                // with no usable rows returns null rather than an empty list.
                                if (res == null)
                                    res = new List<int>();
                                res.Add(localId);
                            }
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                }
            } catch (Exception e) {
                error = e.Message;
                TVT.AjouteDebug(error);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + (tControleFin - tControle).ToString() + "ms");
            }
            return res;
        }

        /// <summary>
        /// Adds a pending job of type 1 for numID. It stores mustVLC in v2, dirPictures in v3,
        /// filename in s1 and serverFileName in s2. Nothing is returned, so callers cannot tell
        /// whether a row was added.
        /// </summary>
        public void createNewJobCE(int numID, string filename, int mustVLC, string serverFileName, int dirPictures)
        {
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;

            try
            {
                sqlConn = new SqlCeConnection(myConnectionString);

                if (sqlConn != null)
                {
                    sqlConn.Open();
                    String myQuery = "";
                    SqlCeCommand cmd;

                    bool doit = true;
                    // Only a job of type 1 for the same numID that is still pending (doneJob 0)
                    // blocks the insert. Finished jobs for that id do not stop a new one.
                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" + numID.ToString() + ") );";
                    TVT.AjouteDebug("createNewJob myQuery: " + myQuery);
                    cmd = new SqlCeCommand(myQuery);
                    cmd.Connection = sqlConn;

                    // Reading a single row is enough, because any match means a pending job
                    // already exists.
                    SqlCeDataReader myReader = cmd.ExecuteReader();
                    if (myReader.Read()) {
                        TVT.AjouteDebug("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    myReader.Close();
                    myReader.Dispose();

                    TVT.AjouteDebug("createNewJob doit: " + doit.ToString());
                    if (doit)
                    {
                        // typeJob and doneJob are fixed at 1 and 0 here, which is what the
                        // duplicate check above looks for on the next call.
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        myQuery = myQuery + "'1',";
                        myQuery = myQuery + "'0',";

                        myQuery = myQuery + "'" + numID.ToString() + "',";
                        myQuery = myQuery + "'" + mustVLC.ToString() + "',";
                        myQuery = myQuery + "'" + dirPictures.ToString() + "',";
                        // The creation date uses the local clock at minute precision, for example
                        // 2 March at 14:05 and 59 seconds becomes "…-03-02 14:05".
                        String localDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        myQuery = myQuery + "'" + localDateTime + "',";
                        // The two ? markers are filled from the parameters in the order they are
                        // added, so @s1 must be added before @s2.
                        myQuery = myQuery + "?,";
                        myQuery = myQuery + "?);";
                        TVT.AjouteDebug(myQuery);
                        cmd = new SqlCeCommand(myQuery);

                        cmd.Parameters.Add("@s1", SqlDbType.NVarChar, 255).Value = filename;
                        // A null or empty serverFileName is stored as an empty string, not as
                        // NULL.
                        if ((serverFileName == null) || (serverFileName == ""))
                        {
                            cmd.Parameters.Add("@s2", SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            cmd.Parameters.Add("@s2", SqlDbType.NVarChar, 255).Value = serverFileName;
                        }

                        cmd.Connection = sqlConn;
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                }
            } catch (Exception e) {
                // Failures in either the check or the insert end up here. Only the message is
                // logged and the job may not exist.
                TVT.AjouteDebug("createNewJob error:" + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }

            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("createNewJob: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }
        }

        /// <summary>
        /// Reads every row of jobs, whatever its type or state, and maps each row to an encodeJob
        /// by column position. Returns null when the table is empty or the query fails before the
        /// first row is read.
        /// </summary>
        public List<encodeJob> chercheEncodeJobsCE()
        {
            List<encodeJob> myJobs = null;
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;

            try
            {
                TVT.AjouteDebug("chercheEncodeJobsCE");

                sqlConn = new SqlCeConnection(myConnectionStringRead);

                if (sqlConn != null)
                { 
                    sqlConn.Open();
                    // SELECT * with positional reads means the fields depend on the table's column
                    // order: 0 is the counter, then type, done, error, numID, the two dates, s1–s8
                    // at 7–14, v1–v8 at 15–22 and user at 23.
                    SqlCeCommand cmd = new SqlCeCommand("SELECT * FROM jobs;");
                    cmd.Connection = sqlConn;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVT.AjouteDebug("chercheEncodeJobsCE1");

                        // The list is created on the first row, which keeps the null result for an
                        // empty table.
                        if (myJobs == null)
                            myJobs = new List<encodeJob>();
                        encodeJob newJob = new encodeJob();

                        // Each NULL column leaves its encodeJob field at the default value.
                        if (!myReader.IsDBNull(0))
                        {
                            newJob._compteur = myReader.GetInt32(0);
                        }

                        if (!myReader.IsDBNull(1))
                        {
                            newJob._typeJob = myReader.GetInt32(1);
                        }


                        if (!myReader.IsDBNull(2))
                        {
                            newJob._doneJob = myReader.GetInt32(2);
                        }

                        if (!myReader.IsDBNull(3))
                        {
                            newJob._errorJob = myReader.GetString(3);
                        }

                        if (!myReader.IsDBNull(4))
                        {
                            newJob._numID = myReader.GetInt32(4);
                        }

                        if (!myReader.IsDBNull(5))
                        {
                            // The typed getters throw if a column does not hold the expected type.
                            // That sends control to the catch block, and the jobs read so far are
                            // returned.
                            newJob.creationDate = myReader.GetDateTime(5);
                        }

                        if (!myReader.IsDBNull(6))
                        {
                            newJob.effectiveDate = myReader.GetDateTime(6);
                        }

                        if (!myReader.IsDBNull(7))
                        {
                            newJob.s1 = myReader.GetString(7);
                        }

                        if (!myReader.IsDBNull(8))
                        {
                            newJob.s2 = myReader.GetString(8);
                        }

                        if (!myReader.IsDBNull(9))
                        {
                            newJob.s3 = myReader.GetString(9);
                        }

                        if (!myReader.IsDBNull(10))
                        {
                            newJob.s4 = myReader.GetString(10);
                        }

                        if (!myReader.IsDBNull(11))
                        {
                            newJob.s5 = myReader.GetString(11);
                        }

                        if (!myReader.IsDBNull(12))
                        {
                            newJob.s6 = myReader.GetString(12);
                        }

                        if (!myReader.IsDBNull(13))
                        {
                            newJob.s7 = myReader.GetString(13);
                        }

                        if (!myReader.IsDBNull(14))
                        {
                            newJob.s8 = myReader.GetString(14);
                        }

                        if (!myReader.IsDBNull(15))
                        {
                            newJob.v1 = myReader.GetInt32(15);
                        }


                        if (!myReader.IsDBNull(16))
                        {
                            // Given createNewJobCE's insert, columns 16 and 17 hold the mustVLC
                            // and dirPictures values written there.
                            newJob.v2 = myReader.GetInt32(16);
                        }

                        if (!myReader.IsDBNull(17))
                        {
                            newJob.v3 = myReader.GetInt32(17);
                        }

                        if (!myReader.IsDBNull(18))
                        {
                            newJob.v4 = myReader.GetInt32(18);
                        }

                        if (!myReader.IsDBNull(19))
                        {
                            newJob.v5 = myReader.GetInt32(19);
                        }

                        if (!myReader.IsDBNull(20))
                        {
                            newJob.v6 = myReader.GetInt32(20);
                        }

                        if (!myReader.IsDBNull(21))
                        {
                            newJob.v7 = myReader.GetInt32(21);
                        }

                        if (!myReader.IsDBNull(22))
                        {
                            newJob.v8 = myReader.GetInt32(22);
                        }

                        if (!myReader.IsDBNull(23))
                        {
                            newJob._user = myReader.GetString(23);
                        }

                        TVT.AjouteDebug("chercheEncodeJobsCE2");
                        myJobs.Add(newJob);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            } catch (Exception e) {
                // An error partway through still returns the jobs already added to the list.
                TVT.AjouteDebug("chercheEncodeJobs error: " + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("chercheEncodeJobs: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }
            return myJobs;
        }

        // ----------------------- locks for remote control

        public int signaleChangementPourMediaItemCE(int IDMachine,int numID, int type,string user)
        {
            // Opens a journal entry for numID and type from machine IDMachine with done 0,
            // lockDate set to now in seconds and no unlockDate. Returns the counter of the new
            // row, or 0 on failure. The caller later passes this counter to
            // finChangementPourMediaItemCE.
            int compteurJournalModif = 0;
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;

            try
            {
                sqlConn = new SqlCeConnection(myConnectionString);

                if (sqlConn != null)
                {
                    sqlConn.Open();

                    SqlCeCommand cmd;
                    // The seconds-precision layout matches the strings that
                    // verifieChangementPourMediaItemCE and the change searches compare unlockDate
                    // against.
                    String localDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    cmd = new SqlCeCommand("INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (" +
                        "'" + IDMachine.ToString() + "',"+
                         "'" + type.ToString() + "'," +
                        "'" + numID.ToString() + "'," +
                        "'" + localDateTime + "'," +
                        "'0'," +  "?);"
                        );

                    // A null user is stored as an empty string, so
                    // verifieChangementPourMediaItemCE then reports "" for this row.
                    if (user == null)
                    {
                        cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = "";
                    }
                    else
                    {
                        cmd.Parameters.Add("@user", SqlDbType.NVarChar, 255).Value = user;
                    }
                    cmd.Connection = sqlConn;
                    cmd.ExecuteNonQuery();

                    // @@Identity is read on the same open connection right after the insert, so it
                    // returns the counter of the row just inserted. It has to run before the
                    // connection is closed.
                    string localQuery = "Select @@Identity";
                    cmd.CommandText = localQuery;
                    // If the insert throws, this line never runs and the method returns 0.
                    // finChangementPourMediaItemCE treats 0 as a request to insert a complete row.
                    compteurJournalModif = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.Dispose();

                }
            } catch (Exception e) {
                TVT.AjouteDebug(fromWho + " signaleChangementPourMediaItem error: " + e.Message);
                // The call parameters are logged only when user is non-null.
                if (user != null)
                {
                    TVT.AjouteDebug("IDMachine=" + IDMachine.ToString() + " numID=" + numID.ToString() + " type=" + type.ToString()+" user=" + user);
                }
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }
            return compteurJournalModif;
        }


            
        /// <summary>
        /// Deletes every journal row for this numID and type, whatever machine wrote it and whether
        /// it is done or open.
        /// </summary>
        public void cleanJournalModifCE(int numID, int type)
        {
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;


            try
            {
                sqlConn = new SqlCeConnection(myConnectionString);

                if (sqlConn != null)
                {
                    sqlConn.Open();

                    SqlCeCommand cmd;
                    cmd = new SqlCeCommand("DELETE FROM JournalModif WHERE (((JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + "));");
                    cmd.Connection = sqlConn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                }
            } catch (Exception e) {
                TVT.AjouteDebug("cleanJournalModif error: " + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("cleanJournalModif: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }
        }

        /// <summary>
        /// Closes a journal entry. With a counter from signaleChangementPourMediaItemCE, it sets
        /// that row's unlockDate to now and stores done. With counter 0, it inserts a full row
        /// whose lockDate and unlockDate are both now. IDMachine, numID and type are used only on
        /// that insert path.
        /// </summary>
        public void finChangementPourMediaItemCE(int compteurJournalModif, int done,
            int IDMachine, int numID, int type,string user)
        {
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;
            // The query text is declared outside the try so the catch block can log it.
            String myQuery = "";

            try
            {
                sqlConn = new SqlCeConnection(myConnectionString);

                if (sqlConn != null)
                {
                    sqlConn.Open();

                    String localDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // Example: a counter of 0, which is what a failed
                    // signaleChangementPourMediaItemCE returns, leads here. The inserted row
                    // becomes visible to the change searches at once, because its unlockDate is
                    // set.
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery = myQuery + "'" + IDMachine.ToString() + "',";
                        myQuery = myQuery + "'" + type.ToString() + "',";
                        myQuery = myQuery + "'" + numID.ToString() + "',";

                        myQuery = myQuery + "'" + localDateTime + "',";
                        myQuery = myQuery + "'" + localDateTime + "',";
                        myQuery = myQuery + "'" + done.ToString() + "');";
                    }
                    else
                    {
                        // An UPDATE that matches no counter changes nothing and raises no error.
                        myQuery = "UPDATE JournalModif SET";
                        myQuery = myQuery + " JournalModif.[unlockDate]='" + localDateTime+"',";
                        myQuery = myQuery + " JournalModif.[done]='" + done.ToString() +"'";
                        myQuery = myQuery + " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                    }

                    SqlCeCommand cmd;
                    cmd = new SqlCeCommand(myQuery);
                    cmd.Connection = sqlConn;
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();

                }
            } catch (Exception e) {
                TVT.AjouteDebug("finChangementPourMediaItem myQuery: "+myQuery);
                TVT.AjouteDebug("finChangementPourMediaItem error: " + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }
        }
        /// <summary>
        /// Looks for a journal row on this numID and type from any other machine that is either
        /// still open or was closed after dt. Returns "" if none is found, the row's user if it is
        /// open, or "changed" if it was closed with done 1.
        /// </summary>
        public String verifieChangementPourMediaItemCE(int IDMachine, int numID, int type,
                            DateTime dt)
        {
            String who = "";
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;

            try
            {
                sqlConn = new SqlCeConnection(myConnectionStringRead);

                if (sqlConn != null)
                {
                    sqlConn.Open();

                    String myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (";
                    myQuery = myQuery + "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[type])=" + type.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[numID])=" + numID.ToString() + ") AND ";
                    // The done tests are grouped, so the clause is other machine AND same
                    // type AND same numID AND (done=0 OR (unlockDate after dt AND done=1)). The
                    // date string uses the same "yyyy-MM-dd HH:mm:ss" layout the journal rows are
                    // written with.
                    myQuery = myQuery + "(((JournalModif.[done])=0) OR ";
                    String localDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = myQuery + "(((JournalModif.[unlockDate])>'" + localDateTime+ "') AND ((JournalModif.[done])=1) )));";
                    SqlCeCommand cmd;
                    cmd = new SqlCeCommand(myQuery);
                    cmd.Connection = sqlConn;
                    // Only the first returned row is used. There is no ORDER BY, so when both an
                    // open row and a recently closed row match, which one decides the result is
                    // not defined.
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    if (myReader.Read())
                    {
                        // A NULL user becomes an empty string through DBNull's ToString.
                        who = myReader["user"].ToString();
                        String done= myReader["done"].ToString();
                        int localDone = myIntParse(done);
                        if (localDone == 1)
                        {
                            who = "changed";
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            } catch (Exception e) {
                TVT.AjouteDebug(fromWho + " verifieChangementPourMediaItemCE error: " + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }

            return who;
        }
        /// <summary>
        /// Returns true when any other machine has a journal row whose type is not 1 and whose
        /// unlockDate is later than dt. Open rows from signaleChangementPourMediaItemCE have no
        /// unlockDate, and a NULL fails the comparison, so they never count. This method writes no
        /// timing trace.
        /// </summary>
        public Boolean chercheChangementsBoolCE(int IDMachine,
                         DateTime dt)
        {
            Boolean isChanged = false;
            SqlCeConnection sqlConn = null;

            try
            {
                sqlConn = new SqlCeConnection(myConnectionStringRead);

                if (sqlConn != null)
                {
                    sqlConn.Open();

                    String myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (";
                    myQuery = myQuery + "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[type])<>1) AND ";

                    String localDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = myQuery + "((JournalModif.[unlockDate])>'" + localDateTime + "'));";
                    SqlCeCommand cmd;
                    cmd = new SqlCeCommand(myQuery);
                    cmd.Connection = sqlConn;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    // Only whether a row exists matters, so a single Read decides the result.
                    if (myReader.Read())
                    {
                        isChanged = true;
                    }

                    myReader.Close();
                    myReader.Dispose();
                }
            } catch (Exception e) {
                TVT.AjouteDebug(fromWho + " chercheChangementsBoolCE error: " + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            return isChanged;
        }
        /// <summary>
        /// Uses the same filter as chercheChangementsBoolCE but returns each distinct type, numID
        /// and IDMachine triple. Returns null when nothing matches or the query fails before the
        /// first row.
        /// </summary>
        public List<changementsBase> chercheChangementsCE(int IDMachine,
            DateTime dt)
        {
            List<changementsBase> localList = null;
            SqlCeConnection sqlConn = null;
            int tControle = Environment.TickCount & Int32.MaxValue;

            try
            {
                sqlConn = new SqlCeConnection(myConnectionStringRead);
                if (sqlConn != null)
                {
                    sqlConn.Open();

                    // IDMachine is part of DISTINCT, so one item changed by two other machines
                    // comes back as two entries.
                    String myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (";
                    myQuery = myQuery + "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[type])<>1) AND ";

                    String localDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = myQuery + "((JournalModif.[unlockDate])>'" + localDateTime + "'));";
                    SqlCeCommand cmd;
                    cmd = new SqlCeCommand(myQuery);
                    cmd.Connection = sqlConn;
                    SqlCeDataReader myReader = cmd.ExecuteReader();

                    while (myReader.Read())
                    {
                        // The list is created on the first row, keeping the null result for "no
                        // changes".
                        if (localList == null)
                            localList = new List<changementsBase>();
                        changementsBase localM = new changementsBase();

                        String localType = myReader["type"].ToString();
                        String localNumID = myReader["numID"].ToString();
                        String localIDMachine = myReader["IDMachine"].ToString();
                        // The values are read by column name as strings and converted with
                        // myIntParse.
                        localM.type = myIntParse(localType);
                        localM.id = myIntParse(localNumID);
                        localM.IDMachine = myIntParse(localIDMachine); // only interresting to exclude your machine as the startup could be invoked

                        localList.Add(localM);

                    }
                    myReader.Close();
                }
            } catch (Exception e) {
                // An error partway through returns the entries already added to the list.
                TVT.AjouteDebug(fromWho + " chercheChangementsCE error: " + e.Message);
            } finally {
                if (sqlConn != null) {
                    if (sqlConn.State == ConnectionState.Open) sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            if (TVT.traceDuration) {
                int tControleFin = Environment.TickCount & Int32.MaxValue;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + (tControleFin - tControle).ToString() + "ms");
            }

            return localList;
        }
    } 
}
