/*
 * Keeps the jobs table, the JournalModif change journal, the Serveurs table and the per-item Rens
 * tables in the local database up to date through OleDb using Access SQL syntax. Every public
 * method first checks TVT.typeDB and hands the call to its CE or SQLSERVER counterpart, and runs
 * its own OleDb code only for any other value. Each method opens its own connection, runs one or a
 * few statements, catches exceptions and reports them through TVT.AjouteDebug or the error field
 * rather than throwing, and closes the connection in finally. Change tracking follows a set call
 * order: signaleChangementPourMediaItem opens a journal row and returns its counter,
 * finChangementPourMediaItem closes that row, and the verifie and cherche methods let a machine
 * find rows written by other machines. findServeur2 registers a server by name or gives it a new
 * key, findServeur matches name and key and stamps the connection time, and findServeur1 checks
 * that stamp.
 */
using System;

namespace QuaviZo.sources
{

    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Queues a job for numID unless an unfinished job with typeJob 1 already exists for that
        /// numID. The check and the insert run on one connection, one after the other, so a second
        /// call for the same numID adds nothing while the first job's doneJob is still 0. Failures
        /// are logged and swallowed, so the caller cannot tell from this method whether a row was
        /// written.
        /// </summary>
        public void createNewJob(int numID, string filename, int mustVLC, string serverFileName, int dirPictures, int typeJob = 0)
        {
            // Only values other than CE and SQLSERVER reach the OleDb code below; the typeJob
            // argument is passed on only to the SQL Server variant.
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    createNewJobCE(numID, filename, mustVLC, serverFileName, dirPictures);
                    return;
                case TVTACCESS.SQLSERVER:
                    createNewJobSQL(numID, filename, mustVLC, serverFileName, dirPictures, typeJob);
                    return;
            }
            // The connection is declared outside the try so that finally can close and dispose it
            // even when Open or a command throws.
            System.Data.OleDb.OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the tick value stays in
            // 0..Int32.MaxValue and the later subtraction yields milliseconds for the trace.
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    System.Data.OleDb.OleDbCommand myCommand;
                    bool doit = true;

                    //Check if envent is already there...for a download
                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" + numID.ToString() + ") );";
                    TVT.AjouteDebug("createNewJob myQuery: " + myQuery);
                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // Any row returned means a pending job of type 1 already exists for this
                    // numID; the row's content is not read.
                    System.Data.OleDb.OleDbDataReader myReader99 = myCommand.ExecuteReader();
                    if (myReader99.Read())
                    {
                        TVT.AjouteDebug("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    // The reader is closed before the INSERT so the shared connection has no open
                    // reader while the next command runs.
                    myReader99.Close();
                    myReader99.Dispose();
                    TVT.AjouteDebug("createNewJob doit: " + doit.ToString());
                    if (doit)
                    {
                        // Numeric columns receive quoted text literals such as '1' and '0'; this
                        // path writes typeJob 1 and doneJob 0, the same values the duplicate check
                        // above looks for.
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        myQuery += "'1',";
                        myQuery += "'0',";
                        myQuery = myQuery + "'" + numID.ToString() + "',";
                        myQuery = myQuery + "'" + mustVLC.ToString() + "',";
                        myQuery = myQuery + "'" + dirPictures.ToString() + "',";
                        // The creation time is kept only to the minute and goes into an Access
                        // date literal delimited by #.
                        String xx1 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        myQuery = myQuery + "#" + xx1 + "#,";
                        myQuery += "?,";					//s1 = @s1
                        myQuery += "?);";					//s2 = @s2
                        TVT.AjouteDebug(myQuery);
                        myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                        // OleDb binds ? placeholders by position, not by name, so these two Add
                        // calls must stay in the same order as the two ? marks in the query. The
                        // names @s1 and @s2 serve only as labels.
                        myCommand.Parameters.Add("@s1", System.Data.OleDb.OleDbType.Char, 255).Value = filename;

                        // A null or empty server file name is stored as an empty string, so the
                        // second parameter always gets a non-null value.
                        if (serverFileName == null || serverFileName == "") myCommand.Parameters.Add("@s2", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        else myCommand.Parameters.Add("@s2", System.Data.OleDb.OleDbType.Char, 255).Value = serverFileName;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }

                }

            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("createNewJob error:" + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The duration is logged only when TVT.traceDuration is set, and it is logged even
            // when the work above failed.
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("createNewJob: duration of SQL: " + t.ToString() + "ms");
            }
        }
        /// <summary>
        /// Reads every row of jobs into encodeJob objects, with no filter on type or state. Returns
        /// null when the table is empty or the query fails before the first row. A failure partway
        /// through returns the rows read so far.
        /// </summary>
        public System.Collections.Generic.List<encodeJob> chercheEncodeJobs()
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return chercheEncodeJobsCE();
                case TVTACCESS.SQLSERVER:
                    return chercheEncodeJobsSQL();
            }
            // locs stays null until the first row arrives, so callers must handle null rather than
            // an empty list.
            System.Collections.Generic.List<encodeJob> locs = null;
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                // This read uses myConnectionStringRead, while the job insert above uses
                // myConnectionString.
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    myQuery = "SELECT * FROM jobs;";
                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader = myCommand.ExecuteReader();
                    // Columns are read by position 0 to 23 from SELECT *, so the loop depends on
                    // the physical column order of the jobs table. A column added or moved in the
                    // table shifts every index after it.
                    while (myReader.Read())
                    {
                        if (locs == null)
                        {
                            locs = new System.Collections.Generic.List<encodeJob>();
                        }
                        encodeJob encLoc = new encodeJob();
                        // Each field is set only when its column is not DBNull, so null columns
                        // leave the encodeJob default value. A column whose type does not fit the
                        // Get call throws and ends the loop.
                        if (!myReader.IsDBNull(0)) encLoc._compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) encLoc._typeJob = myReader.GetInt32(1);
                        if (!myReader.IsDBNull(2)) encLoc._doneJob = myReader.GetInt32(2);
                        if (!myReader.IsDBNull(3)) encLoc._errorJob = myReader.GetString(3);

                        if (!myReader.IsDBNull(4)) encLoc._numID = myReader.GetInt32(4);
                        if (!myReader.IsDBNull(5)) encLoc._user = myReader.GetString(5);
                        if (!myReader.IsDBNull(6)) encLoc.creationDate = myReader.GetDateTime(6);
                        if (!myReader.IsDBNull(7)) encLoc.effectiveDate = myReader.GetDateTime(7);

                        if (!myReader.IsDBNull(8)) encLoc.s1 = myReader.GetString(8);
                        if (!myReader.IsDBNull(9)) encLoc.s2 = myReader.GetString(9);
                        if (!myReader.IsDBNull(10)) encLoc.s3 = myReader.GetString(10);
                        if (!myReader.IsDBNull(11)) encLoc.s4 = myReader.GetString(11);
                        if (!myReader.IsDBNull(12)) encLoc.s5 = myReader.GetString(12);
                        if (!myReader.IsDBNull(13)) encLoc.s6 = myReader.GetString(13);
                        if (!myReader.IsDBNull(14)) encLoc.s7 = myReader.GetString(14);
                        if (!myReader.IsDBNull(15)) encLoc.s8 = myReader.GetString(15);

                        if (!myReader.IsDBNull(16)) encLoc.v1 = myReader.GetInt32(16);
                        if (!myReader.IsDBNull(17)) encLoc.v2 = myReader.GetInt32(17);
                        if (!myReader.IsDBNull(18)) encLoc.v3 = myReader.GetInt32(18);
                        if (!myReader.IsDBNull(19)) encLoc.v4 = myReader.GetInt32(19);
                        if (!myReader.IsDBNull(20)) encLoc.v5 = myReader.GetInt32(20);
                        if (!myReader.IsDBNull(21)) encLoc.v6 = myReader.GetInt32(21);
                        if (!myReader.IsDBNull(22)) encLoc.v7 = myReader.GetInt32(22);
                        if (!myReader.IsDBNull(23)) encLoc.v8 = myReader.GetInt32(23);

                        locs.Add(encLoc);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception e2)
            {
                // The catch does not reset locs, so a row that fails halfway leaves the earlier
                // rows in the returned list.
                TVT.AjouteDebug("chercheEncodeJobs error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("chercheEncodeJobs: duration of SQL: " + t.ToString() + "ms");
            }
            return locs;
        }
        /// <summary>
        /// Opens a change-journal row that marks item numID of the given type as being changed by
        /// IDMachine, and returns the new row's counter. Pass that counter to
        /// finChangementPourMediaItem to close the row. The method returns 0 when the insert or the
        /// identity lookup fails.
        /// </summary>
        public int signaleChangementPourMediaItem(int IDMachine, int numID, int type, string user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return signaleChangementPourMediaItemCE(IDMachine, numID, type, user);
                case TVTACCESS.SQLSERVER:
                    return signaleChangementPourMediaItemSQL(IDMachine, numID, type, user);
            }
            int compteur = 0;
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    System.Data.OleDb.OleDbCommand myCommand;
                    // lockDate is kept to the second, unlike the minute-precision job creation
                    // date.
                    String xx1 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (";
                    myQuery = myQuery + "'" + IDMachine.ToString() + "',";				//IDMachine:int
                    myQuery = myQuery + "'" + type.ToString() + "',";					//type:int
                    myQuery = myQuery + "'" + numID.ToString() + "',";					//numID:int
                    myQuery = myQuery + "#" + xx1 + "#,";								//lockDate
                    // done 0 marks the row as still open; verifieChangementPourMediaItem treats
                    // such rows from other machines as an active change.
                    myQuery += "'0',";													//done=0
                    myQuery += "?);";													//@user

                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    // A null user is stored as an empty string, the same way serverFileName is
                    // handled in createNewJob.
                    if (user == null) myCommand.Parameters.Add("@user", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                    else myCommand.Parameters.Add("@user", System.Data.OleDb.OleDbType.Char, 255).Value = user;

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    //   compteur= primary key
                    String myQuery2 = "Select @@Identity";
                    // @@Identity is read on the same connection right after the insert, so it
                    // returns the autonumber that this connection just created.
                    myCommand.CommandText = myQuery2;
                    // The unboxing cast needs ExecuteScalar to return a boxed int; any other type
                    // throws, the catch logs it, and compteur stays 0.
                    compteur = (int)myCommand.ExecuteScalar();
                    myCommand.Dispose();

                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + t.ToString() + "ms");
            }

            // A return of 0 tells finChangementPourMediaItem to insert a complete row instead of
            // updating one.
            return compteur;
        }
        /// <summary>
        /// Deletes every journal row for this numID and type, whatever machine wrote it and whether
        /// it is open or done.
        /// </summary>
        public void cleanJournalModif(int numID, int type)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    cleanJournalModifCE(numID, type);
                    return;
                case TVTACCESS.SQLSERVER:
                    cleanJournalModifSQL(numID, type);
                    return;
            }
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    myQuery = "DELETE * FROM JournalModif WHERE (((JournalModif.numID)=" + numID.ToString() + ") AND ((JournalModif.type)=" + type.ToString() + "));";
                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("cleanJournalModif error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("cleanJournalModif: duration of SQL: " + t.ToString() + "ms");
            }
        }

        /// <summary>
        /// Closes a change for an item. With a counter from signaleChangementPourMediaItem it
        /// stamps that row's unlockDate and done value. With 0 it inserts a finished row in one
        /// step, using the same time for lock and unlock. For example, signale returns 0 after a
        /// failed insert, and this call then still records the change.
        /// </summary>
        public void finChangementPourMediaItem(int compteurJournalModif, int done, int IDMachine, int numID, int type, string user)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    finChangementPourMediaItemCE(compteurJournalModif, done, IDMachine, numID, type, user);
                    return;
                case TVTACCESS.SQLSERVER:
                    finChangementPourMediaItemSQL(compteurJournalModif, done, IDMachine, numID, type, user);
                    return;
            }
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            // myQuery is declared outside the try so the catch can log the exact statement that
            // failed.
            String myQuery = "";
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    System.Data.OleDb.OleDbCommand myCommand;
                    String xx1 = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // 0 is the counter signaleChangementPourMediaItem returns on failure, and it
                    // is never a counter this method updates.
                    if (compteurJournalModif == 0)
                    {
                        // This insert has no user column, so a row created here has no user,
                        // unlike rows opened by signaleChangementPourMediaItem.
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery = myQuery + "'" + IDMachine.ToString() + "',";			//IDMachine:int
                        myQuery = myQuery + "'" + type.ToString() + "',";				//type:int
                        myQuery = myQuery + "'" + numID.ToString() + "',";				//numID:int
                        myQuery = myQuery + "#" + xx1 + "#,";							//lockDate
                        myQuery = myQuery + "#" + xx1 + "#,";							//unlockDate
                        myQuery = myQuery + "'" + done.ToString() + "');";				//done
                    }
                    else
                    {
                        // Only unlockDate and done change; IDMachine, numID, type and user passed
                        // in are ignored on this branch and the row keeps its original values.
                        myQuery = "UPDATE JournalModif SET";
                        myQuery = myQuery + " JournalModif.[unlockDate]=#" + xx1 + "#,JournalModif.[done]='" + done.ToString() + "'";
                        myQuery = myQuery + " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                    }
                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("finChangementPourMediaItem myQuery: " + myQuery);
                TVT.AjouteDebug("finChangementPourMediaItem error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + t.ToString() + "ms");
            }
        }

        /// <summary>
        /// Tells whether another machine is working on or has changed item numID of this type.
        /// Returns an empty string when no row matches, the stored user when an open row (done 0)
        /// is read, or "changed" when a row finished after dt is read. A user stored as an empty
        /// string cannot be told apart from no match.
        /// </summary>
        public string verifieChangementPourMediaItem(int IDMachine, int numID, int type, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return verifieChangementPourMediaItemCE(IDMachine, numID, type, dt);
                case TVTACCESS.SQLSERVER:
                    return verifieChangementPourMediaItemSQL(IDMachine, numID, type, dt);
            }
            string locDone = ""; 
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myQuery = "";
                    myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (";
                    // Rows written by the calling machine are excluded, so a machine never sees
                    // its own changes here.
                    myQuery = myQuery + "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[type])=" + type.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[numID])=" + numID.ToString() + ") AND ";
                    // AND binds tighter than OR in Access SQL. The two done branches are therefore
                    // grouped, so the machine, type and numID tests apply to both of them.
                    myQuery = myQuery + "((((JournalModif.[done])=0)) OR ";

                    System.Data.OleDb.OleDbCommand myCommand;


                    // dt is formatted to the second, matching the precision of the dates written
                    // by signaleChangementPourMediaItem and finChangementPourMediaItem.
                    String xx1 = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = myQuery + "(((JournalModif.[unlockDate])>#" + xx1 + "#) AND ((JournalModif.[done])=1) )));";

                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader99 = myCommand.ExecuteReader();
                    // Only the first row returned is read, and the query has no ORDER BY, so when
                    // both an open row and a finished row match, the order the database returns
                    // them in decides the result.
                    if (myReader99.Read())
                    {
                        locDone = myReader99["user"].ToString();
                        string s1 = myReader99["done"].ToString();
                        int j1 = myIntParse(s1);
                        // A done value of 1 overrides the user name; any other value, including 0,
                        // keeps the user text as the result.
                        if (j1 == 1) locDone = "changed";
                    }
                    myReader99.Close();
                    myReader99.Dispose();
                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + t.ToString() + "ms");
            }
            return locDone;
        }
        /// <summary>
        /// Returns true if at least one journal row from another machine, with a type other than 1,
        /// has an unlockDate later than dt. It is the quick check before chercheChangements, uses
        /// the same filter, and logs no duration.
        /// </summary>
        public bool chercheChangementsBool(int IDMachine, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return chercheChangementsBoolCE(IDMachine, dt);
                case TVTACCESS.SQLSERVER:
                    return chercheChangementsBoolSQL(IDMachine, dt);
            }
            bool go = false;
            System.Data.OleDb.OleDbConnection myConnection = null;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myQuery = "";
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (";
                    myQuery = myQuery + "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    // Type 1 rows are left out of both this check and chercheChangements.
                    myQuery = myQuery + "((JournalModif.[type])<>1) AND ";

                    System.Data.OleDb.OleDbCommand myCommand;
                    String xx1 = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    // Open rows have no unlockDate, so only closed changes count; rows inserted
                    // directly by finChangementPourMediaItem count as soon as they are written.
                    myQuery = myQuery + "((JournalModif.[unlockDate])>#" + xx1 + "#));";

                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader99 = myCommand.ExecuteReader();
                    // One row is enough, so the reader stops after the first Read.
                    if (myReader99.Read())
                    {
                        go = true;
                    }
                    myReader99.Close();
                    myReader99.Dispose();
                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return go;
        }
        /// <summary>
        /// Lists each distinct type, numID and IDMachine combination from other machines closed
        /// after dt, using the same filter as chercheChangementsBool. Returns null when nothing
        /// matches or the query fails, not an empty list.
        /// </summary>
        public System.Collections.Generic.List<changementsBase> chercheChangements(int IDMachine, DateTime dt)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return chercheChangementsCE(IDMachine, dt);
                case TVTACCESS.SQLSERVER:
                    return chercheChangementsSQL(IDMachine, dt);
            }
            System.Collections.Generic.List<changementsBase> locs = null;
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();

                    String myQuery = "";
                    // DISTINCT merges repeated changes to the same item by the same machine into
                    // one entry; the same item changed by two machines gives two entries.
                    myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (";
                    myQuery = myQuery + "((JournalModif.[IDMachine])<>" + IDMachine.ToString() + ") AND ";
                    myQuery = myQuery + "((JournalModif.[type])<>1) AND ";

                    System.Data.OleDb.OleDbCommand myCommand;

                    String xx1 = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery = myQuery + "((JournalModif.[unlockDate])>#" + xx1 + "#));";

                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    System.Data.OleDb.OleDbDataReader myReader99 = myCommand.ExecuteReader();
                    while (myReader99.Read())
                    {
                        if (locs == null)
                        {
                            locs = new System.Collections.Generic.List<changementsBase>();
                        }
                        changementsBase locrow = new changementsBase();
                        // Values are read by column name and passed through myIntParse, so this
                        // code does not depend on the exact integer type of the columns.
                        string s1 = myReader99["type"].ToString();
                        string s2 = myReader99["numID"].ToString();
                        string s3 = myReader99["IDMachine"].ToString();
                        locrow.type = myIntParse(s1);
                        locrow.id = myIntParse(s2);
                        locrow.IDMachine = myIntParse(s3);
                        locs.Add(locrow);
                    }
                    myReader99.Close();
                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The trace line reuses the verifieChangementPourMediaItem label, so durations from
            // both methods show up under one name in the log.
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + t.ToString() + "ms");
            }
            return locs;
        }
        /// <summary>
        /// Empties the Journal table and then the JournalModif table on one connection. If the
        /// first DELETE throws, the second is skipped and JournalModif keeps its rows.
        /// </summary>
        public void resetJournalModif()
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    resetJournalModifCE();
                    return;
                case TVTACCESS.SQLSERVER:
                    resetJournalModifSQL();
                    return;
            }

            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    myQuery = "DELETE * FROM Journal;";
                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                    myQuery = "DELETE * FROM JournalModif;";
                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("resetJournalModif error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("resetJournalModif: duration of SQL: " + t.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes every row of the Jobs table, done or not, including jobs created by createNewJob
        /// that are still waiting.
        /// </summary>
        public void clearJobs()
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    clearJobsCE();
                    return;
                case TVTACCESS.SQLSERVER:
                    clearJobsSQL();
                    return;
            }
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    myQuery = "DELETE * FROM Jobs;";
                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("clearJobs error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + t.ToString() + "ms");
            }
        }
        /// <summary>
        /// Deletes all rows for item id from RensDate, RensNum, RensString and RensMemo, in that
        /// order, on one connection. There is no transaction, so an error stops the sequence and
        /// leaves the later tables untouched. The error and trace lines use the clearJobs label.
        /// </summary>
        public void clearInfosID(int id)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    clearInfosIDCE(id);
                    return;
                case TVTACCESS.SQLSERVER:
                    clearInfosIDSQL(id);
                    return;
            }
            System.Data.OleDb.OleDbConnection myConnection = null;
            int oldTick = System.Environment.TickCount & System.Int32.MaxValue;
            try
            {
                myConnection = new System.Data.OleDb.OleDbConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myQuery = "";
                    // The id is written into the statement as a number, which is safe because it
                    // is an int; the same pattern is used for all four tables.
                    myQuery = "DELETE * FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));";
                    System.Data.OleDb.OleDbCommand myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                    myQuery = "DELETE * FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));";
                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                    myQuery = "DELETE * FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));";
                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();

                    myQuery = "DELETE * FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));";
                    myCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    myCommand.Dispose();
                }
            }
            catch (Exception e2)
            {
                TVT.AjouteDebug("clearJobs error: " + e2.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int newTick = System.Environment.TickCount & System.Int32.MaxValue;
                int t = newTick - oldTick;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + t.ToString() + "ms");
            }
        }

        /// <summary>
        /// Looks up a server row whose Company equals company and whose key1 equals key, and
        /// returns its compteur, or 0 when there is no match or on error. On a match it stores a
        /// new connection stamp and myDatas in the row and returns that stamp in dts. problem
        /// receives the row's Problem value when it parses, and message collects a trace that is
        /// appended to, never cleared. The url argument only decides whether the first scan runs;
        /// it is not the value written to the URL column.
        /// </summary>
        public int findServeur(string key, string company, string myDatas, string url, ref string dts, ref int problem, ref string message)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return findServeurCE(key, company, myDatas, url, ref dts, ref problem, ref message);
                case TVTACCESS.SQLSERVER:
                    return findServeurSQL(key, company, myDatas, url, ref dts, ref problem, ref message);
            }
            int ID = 0;
            // dts is cleared at the start, so callers get an empty stamp whenever no row was
            // updated.
            dts = "";
            System.Data.OleDb.OleDbConnection locConnection = null;
            try
            {
                locConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (locConnection != null)
                {
                    locConnection.Open();
                    string myQuery = "SELECT * FROM Serveurs;";

                    System.Data.OleDb.OleDbCommand tCommand;
                    System.Data.OleDb.OleDbDataReader myReader;
                    string sKey = "";
                    string comp0_company = "";
                    bool doit = false;
                    string sProblem = "";
                    // With an empty url the first scan is skipped and only the second scan below
                    // runs. Both scans use the same query and the same matching rule.
                    if (url != "")
                    {
                        tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                        tCommand.Connection = locConnection;
                        myReader = tCommand.ExecuteReader();
                        while (myReader.Read())
                        {
                            comp0_company = myReader["Company"].ToString();
                            string ss = myReader["compteur"].ToString();
                            // Company and key are compared with C# ==, which is exact and
                            // case-sensitive. A company with a wrong key is logged and the scan
                            // goes on, so a later row with the same company and the right key can
                            // still match.
                            if (company == comp0_company)
                            {
                                sKey = myReader["key1"].ToString();
                                message = message + "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    ID = 0;
                                    try
                                    {
                                        // ID is reset to 0 before parsing, so a failed parse of
                                        // compteur leaves 0, and the update below is then skipped.
                                        ID = myIntParse(ss);
                                    }
                                    catch
                                    {
                                    }
                                    sProblem = myReader["Problem"].ToString();
                                    try
                                    {
                                        // Int32.Parse throws on empty or non-numeric Problem text;
                                        // the empty catch leaves problem with whatever value the
                                        // caller passed in.
                                        problem = Int32.Parse(sProblem);
                                    }
                                    catch
                                    {

                                    }


                                    // The first row that matches both company and key wins, and
                                    // the scan stops.
                                    break;
                                }
                                message = message + "not the same key!\r\n";
                            }
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                    // Runs only when the first scan found nothing or was skipped; it repeats the
                    // match and also logs each mismatched key pair.
                    if (!doit)
                    {
                        //no ID from the server...a new one?
                        tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                        tCommand.Connection = locConnection;
                        myReader = tCommand.ExecuteReader();
                        while (myReader.Read())
                        {
                            comp0_company = myReader["Company"].ToString();
                            string ss = myReader["compteur"].ToString();
                            if (company == comp0_company)
                            {
                                sKey = myReader["key1"].ToString();
                                if (sKey == key)
                                {
                                    message = message + "même key!!\r\n";
                                    doit = true;
                                    ID = 0;
                                    try
                                    {
                                        ID = myIntParse(ss);
                                    }
                                    catch
                                    {
                                    }
                                    sProblem = myReader["Problem"].ToString();
                                    try
                                    {
                                        problem = Int32.Parse(sProblem);
                                    }
                                    catch
                                    {

                                    }

                                    break;
                                }
                                message = message + "not the same key!\r\n";
                                message = message + "sKey=" + sKey + " key=" + key + "\r\n";
                            }
                        }
                        myReader.Close();
                        myReader.Dispose();
                    }
                    if (ID != 0)
                    {
                        System.DateTime theDate = System.DateTime.Now;
                        // The date part always uses the French day/month/year pattern, while
                        // ToShortTimeString follows the current culture, so the exact stamp text
                        // depends on the machine's settings. findServeur1 compares this text
                        // exactly.
                        System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
                        dts = theDate.ToString("dd/MM/yyyy", ci) + " " + theDate.ToShortTimeString();
                        // The stamp is written as a quoted literal into Last Connexion, while
                        // myDatas goes through the single ? placeholder into the URL column.
                        myQuery = "UPDATE Serveurs SET Serveurs.[Last Connexion]='" + dts + "',Serveurs.[URL]=?";
                        myQuery = myQuery + " WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                        tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                        tCommand.Connection = locConnection;
                        if (myDatas == null || myDatas == "")
                        {
                            tCommand.Parameters.Add("@URL", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        }
                        else
                        {
                        // The parameter size is twice the length plus one; for a 10-character
                        // value t1 becomes 11 and the size 22, which leaves room for the whole
                        // string.
                        int t1 = myDatas.Length;
                        t1++;
                            tCommand.Parameters.Add("@URL", System.Data.OleDb.OleDbType.Char, t1*2).Value = myDatas;
                    }

                        tCommand.ExecuteNonQuery();

                        tCommand.Dispose();
                    }
                    else
                    {
                        message = message + "ID=0!!!\r\n";
                    }
                    // doit stays false when no row matched, so ID is forced to 0 here; callers use
                    // 0 to mean no match.
                    if (!doit)
                    {
                        message = message + "doit=false!!!\r\n";
                        ID = 0;
                    }
                }
                else
                {
                    message = message + "myConnection is null\r\n";
                }
            }
            catch (Exception e)
            {
                // Errors go to the error field and the message trace instead of TVT.AjouteDebug.
                error = "findServeur " + e.Message;
                message = message + " exception: " + e.Message;
            }
            finally
            {
                // The connection is only closed here, not disposed.
                if (locConnection != null && locConnection.State == System.Data.ConnectionState.Open) locConnection.Close();
            }
            return ID;
        }

        /// <summary>
        /// Reads the server row with compteur ID and returns true when its Last Connexion text
        /// equals dts. dtsBase and name receive the stored stamp and company name when the row
        /// exists. With the dts that findServeur returned, true means the row still holds the stamp
        /// that call wrote. Any later write of identical text would also match.
        /// </summary>
        public bool findServeur1(int ID, string dts, ref string dtsBase, ref string name)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return findServeur1CE(ID, dts, ref dtsBase, ref name);
                case TVTACCESS.SQLSERVER:
                    return findServeur1SQL(ID, dts, ref dtsBase, ref name);
            }
            bool id2 = false;
            // dtsBase is cleared first so a missing row or an error leaves it empty; name is not
            // cleared and keeps the caller's value in those cases.
            dtsBase = "";

            System.Data.OleDb.OleDbConnection locConnection = null;
            try
            {
                locConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (locConnection != null)
                {
                    locConnection.Open();
                    string myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                    System.Data.OleDb.OleDbCommand tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    tCommand.Connection = locConnection;
                    System.Data.OleDb.OleDbDataReader myReader = tCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        dtsBase = myReader["Last Connexion"].ToString();
                        // The comparison is an exact string match, so the same moment written
                        // under another culture's time format does not match.
                        if (dtsBase == dts) id2 = true;
                        name = myReader["Company"].ToString();
                    }
                    else
                    {
                        // A missing row is reported only through error, and the method returns
                        // false.
                        error = "findServeur1 error cannot find id=" + ID.ToString();
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = "findServeur1 " + e.Message;
            }
            finally
            {
                if (locConnection != null && locConnection.State == System.Data.ConnectionState.Open) locConnection.Close();
            }
            return id2;
        }

        /// <summary>
        /// Registers a server by name. When a row with the exact Company serveurName exists, it
        /// gets the new key and Problem is set to '0'. Otherwise a new row is inserted with name
        /// and key. Returns the compteur of the updated or new row, the ID that findServeur later
        /// matches against.
        /// </summary>
        public int findServeur2(string serveurName, string key)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    return findServeur2CE(serveurName, key);
                case TVTACCESS.SQLSERVER:
                    return findServeur2SQL(serveurName, key);
            }
            int ID = 0;

            System.Data.OleDb.OleDbConnection locConnection = null;
            try
            {
                locConnection = new System.Data.OleDb.OleDbConnection(myConnectionString);

                if (locConnection != null)
                {
                    locConnection.Open();

                    string myQuery = "SELECT * FROM Serveurs;";
                    System.Data.OleDb.OleDbCommand tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                    tCommand.Connection = locConnection;
                    string comp0_company = "";
                    bool found = false;
                    System.Data.OleDb.OleDbDataReader myReader = tCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        comp0_company = myReader["Company"].ToString();
                        string ss = myReader["compteur"].ToString();

                        // ID always holds the current row's compteur, so after a break it is the
                        // matched row's counter.
                        ID = 0;
                        try
                        {
                            ID = myIntParse(ss);
                        }
                        catch
                        {
                        }
                        // The match is exact and case-sensitive, and the first matching row wins
                        // even if several rows share the name.
                        if (serveurName == comp0_company)
                        {
                            found = true;
                            break;
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // The reader is closed before this branch, so the UPDATE or INSERT can run on
                    // the same connection.
                    if (found)
                    {
                        // Setting Problem to '0' together with the new key means the next
                        // findServeur with this key reads problem 0.
                        myQuery = "UPDATE Serveurs SET Serveurs.[key1]=?,Serveurs.[Problem]='0'";
                        myQuery = myQuery + " WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                        tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                        if (key == null || key == "") tCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        else
                        {
                            // Same sizing rule as in findServeur: a 6-character key gives t1 = 7
                            // and a size of 14.
                            int t1 = key.Length;
                            t1++;
                            tCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, t1*2).Value = key;
                        }

                    tCommand.Connection = locConnection;
                    tCommand.ExecuteNonQuery();

                        tCommand.Dispose();
                    }
                    else
                    {
                        // Both values go through positional ? placeholders, so @Company must be
                        // added before @key1.
                        myQuery = "INSERT INTO Serveurs([Company],[key1]) VALUES (";
                        myQuery += "?,";
                        myQuery += "?);";
                        tCommand = new System.Data.OleDb.OleDbCommand(myQuery);
                        if (serveurName == null || serveurName == "") tCommand.Parameters.Add("@Company", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        else
                        {
                            int t1 = serveurName.Length;
                            t1++;
                            tCommand.Parameters.Add("@Company", System.Data.OleDb.OleDbType.Char, t1*2).Value = serveurName;
                        }
                        if (key == null || key == "") tCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, 255).Value = "";
                        else
                        {
                            int t1 = key.Length;
                            t1++;
                            tCommand.Parameters.Add("@key1", System.Data.OleDb.OleDbType.Char, t1*2).Value = key;
                        }

                        tCommand.Connection = locConnection;
                        tCommand.ExecuteNonQuery();

                        // The insert parameters are cleared so the identity query runs with no
                        // leftover bindings on the reused command.
                        tCommand.Parameters.Clear();
                        tCommand.CommandText = "Select @@Identity";
                        // @@Identity on this same connection returns the autonumber compteur of
                        // the row just inserted, and it replaces the ID left over from the last
                        // scanned row.
                        ID = myIntParse(tCommand.ExecuteScalar().ToString());

                        tCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                error = "findServeur2 " + e.Message;
            }
            finally
            {
                if (locConnection != null && locConnection.State == System.Data.ConnectionState.Open) locConnection.Close();
            }
            // On success this is the updated or newly created row's compteur.
            return ID;
        }
    }
}
