/*
 * Runs the OLE DB path for the job queue, the change journal and the server registration table on
 * a shared database. Each public method first checks TVT.typeDB and hands the whole call to its
 * CE- or SQL-suffixed twin for SQL Server Compact or SQL Server. Each OLE DB path opens its own
 * OleDbConnection, from myConnectionString for most writes and myConnectionStringRead for reads
 * and several deletes, runs SQL built by concatenation with some ? parameters, and closes the
 * connection in finally. Exceptions are caught and logged through TVT.AjouteDebug or the shared
 * error field, never rethrown. JournalModif acts as a lock journal: signaleChangementPourMediaItem
 * opens a row and returns its counter, finChangementPourMediaItem closes it, the verifie/cherche
 * methods let other machines see it, and clean/reset delete rows; findServeur stamps a Serveurs
 * row that findServeur1 later checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// permet de faire une recherche par id des MediaItems
        /// il faut qu'on n'ait que des entiers dans la recherche    
        /// </summary>
        public List<int> DoSearchQuery(string myQuery)
        {
            // Every public method starts with this dispatch; the OLE DB code below runs only when
            // typeDB is neither SQL Server Compact nor SQL Server, so a change to one backend must
            // be repeated in the CE and SQL twins.
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE )
            {
                return DoSearchQueryCE(myQuery);
            }
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return DoSearchQuerySQL(myQuery);
            }

            // fileId stays null until the first non-NULL value is read, so the caller gets null
            // rather than an empty list when the query matches nothing, returns only NULL first
            // columns, or fails before any row.
            List<int> fileId = null;
            // The empty-query check comes after the dispatch, so the CE and SQL variants receive
            // null or empty queries unchecked and must handle them themselves.
            if (myQuery == null || myQuery == "")
            {
                return null;
            }
            OleDbConnection myConnection = null;

            // The AND with Int32.MaxValue clears the sign bit of the tick count so the start value
            // is never negative; the end reading is masked the same way before subtracting.
            int duration = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();
                    // myQuery runs exactly as passed, so the caller writes the whole SELECT; only
                    // column 0 is read and it must be a 32-bit integer, otherwise GetInt32 throws,
                    // the catch logs it, and the ids read so far are returned.
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myData = myCommand.ExecuteReader();
                    while (myData.Read())
                    {
                        int jobFileId = 0;
                        // Rows whose first column is NULL are skipped instead of being added as 0.
                        if (!myData.IsDBNull(0))
                        {
                            jobFileId = myData.GetInt32(0);
                            if (fileId == null)
                            {
                                fileId = new List<int>();
                            }
                            fileId.Add(jobFileId);
                        }

                    }

                    myData.Close();
                    myData.Dispose();
                }
            }
            catch (Exception Ex)
            {
                // The message goes both to the shared error field and to the debug log; execution
                // then falls through to the finally block and returns whatever fileId holds.
                error = Ex.Message;
                TVT.AjouteDebug(error);
            }
            finally
            {
                // Closing here runs whether or not the query threw, so the connection is released
                // on every path out of the try block.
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
                // Example: a start reading of 1000 and an end reading of 1250 log "duration of
                // SQL:250ms".
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + duration.ToString() + "ms");
            }


            return fileId;
        }

        /// <summary>
        /// Queues a job of typeJob 1 for media item numID unless a pending one already exists,
        /// storing mustVLC in v2, dirPictures in v3, filename in s1 and serverFileName in s2.
        /// </summary>
        public void createNewJob(int numID, string filename, int mustVLC, string serverFileName, int dirPictures)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                createNewJobCE(numID, filename, mustVLC, serverFileName, dirPictures);
                return;
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                createNewJobSQL(numID, filename, mustVLC, serverFileName, dirPictures);
                return;
            }

            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                // The write connection string is used because this path may insert a row.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    OleDbCommand myCommand;
                    bool doit = true;
                    // Only an unfinished (doneJob 0) job of type 1 for the same numID blocks the
                    // insert; a finished job or a job of another type for that item lets a new row
                    // be queued.
                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" + numID.ToString() + ") );";
                    TVT.AjouteDebug("createNewJob myQuery: " + myQuery);
                    myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myData = myCommand.ExecuteReader();
                    // One matching row is enough; doit then stays false, the insert is skipped,
                    // and the method still logs its duration and returns normally.
                    if (myData.Read())
                    {
                        TVT.AjouteDebug("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    myData.Close();
                    myData.Dispose();
                    TVT.AjouteDebug("createNewJob doit: " + doit.ToString());
                    if (doit)
                    {
                        // The numeric values are written as quoted text literals, while the file
                        // names go through parameters further down.
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        myQuery += "'1',";
                        myQuery += "'0',";
                        myQuery += "'" + numID.ToString() + "',";
                        myQuery += "'" + mustVLC.ToString() + "',";
                        myQuery += "'" + dirPictures.ToString() + "',";

                        DateTime dt = DateTime.Now;
                        // Creation dates are stored to the minute: a job created at 14:05:37 gets
                        // 14:05 with the seconds dropped, unlike the journal timestamps, which
                        // keep seconds. The # delimiters are the Access SQL date literal syntax.
                        string dsn = dt.ToString("yyyy-MM-dd HH:mm");
                        myQuery += "#" + dsn + "#,";
                        // OLE DB binds ? placeholders by position, not by name, so the names @s1
                        // and @s2 are not used for binding and the Parameters.Add order below must
                        // stay s1 then s2.
                        myQuery += "?,";
                        myQuery += "?);";

                        TVT.AjouteDebug(myQuery);
                        myCommand = new OleDbCommand(myQuery);
                        // Both text parameters are declared as Char with a size of 255.
                        myCommand.Parameters.Add("@s1", OleDbType.Char, 255).Value = filename;
                        // A null or empty server file name is stored as an empty string, so rows
                        // written here never have a NULL s2.
                        if (serverFileName == null || serverFileName == "")
                        {
                            myCommand.Parameters.Add("@s2", OleDbType.Char, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@s2", OleDbType.Char, 255).Value = serverFileName;
                        }
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception Ex)
            {
                // Failures are only logged; the method returns void, so the caller cannot tell
                // whether the job row was created.
                TVT.AjouteDebug("createNewJob error:" + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("createNewJob: duration of SQL: " + duration.ToString() + "ms");
            }
                     
            return ;
        }


        /// <summary>
        /// encodeJob est le type des travaux restant
        /// </summary>
        public List<encodeJob> chercheEncodeJobs()
        {
            
            // Reads every row of the jobs table into encodeJob objects for the caller to filter;
            // nothing here selects by typeJob or doneJob.
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return chercheEncodeJobsCE();
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return chercheEncodeJobsSQL();
            }

            // doit is created on the first row, so the method returns null when the table is empty
            // or the query fails before any row.
            List<encodeJob> doit = null;
            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                                    
                    OleDbCommand myCommand;
                    // SELECT * is mapped by column position below, so the code depends on the
                    // physical column order of jobs: 0 counter, 1 typeJob, 2 doneJob, 3 error
                    // text, 4 numID, 5 user, 6 and 7 dates, 8 to 15 s1 to s8, 16 to 23 v1 to v8.
                    // Inserting or reordering a column shifts every field after it.
                    myCommand = new OleDbCommand("SELECT * FROM jobs;");
                    myCommand.Connection = myConnection;

                    OleDbDataReader myData = myCommand.ExecuteReader();
                    while (myData.Read())
                    {
                        if (doit == null)
                        {
                            doit = new List<encodeJob>();
                        }
                        encodeJob myJob = new encodeJob();

                        // Each column is checked for NULL first, so a missing value leaves that
                        // encodeJob field at its default instead of throwing.
                        if (!myData.IsDBNull(0))
                        {
                            myJob._compteur = myData.GetInt32(0);
                        }
                        if (!myData.IsDBNull(1))
                        {
                            myJob._typeJob = myData.GetInt32(1);
                        }
                        if (!myData.IsDBNull(2))
                        {
                            myJob._doneJob = myData.GetInt32(2);
                        }
                        if (!myData.IsDBNull(3))
                        {
                            // Column 3 is read as text, so the error column must hold strings; a
                            // different type throws and stops the read loop.
                            myJob._errorJob = myData.GetString(3);
                        }
                        if (!myData.IsDBNull(4))
                        {
                            myJob._numID = myData.GetInt32(4);
                        }
                        if (!myData.IsDBNull(5))
                        {
                            myJob._user = myData.GetString(5);
                        }
                        if (!myData.IsDBNull(6))
                        {
                            // For jobs queued by createNewJob this is the minute-precision
                            // creation time written there.
                            myJob.creationDate = myData.GetDateTime(6);
                        }
                        if (!myData.IsDBNull(7))
                        {
                            myJob.effectiveDate = myData.GetDateTime(7);
                        }
                        if (!myData.IsDBNull(8))
                        {
                            // In rows written by createNewJob, s1 holds the local file name and s2
                            // the server file name.
                            myJob.s1 = myData.GetString(8);
                        }
                        if (!myData.IsDBNull(9))
                        {
                            myJob.s2 = myData.GetString(9);
                        }
                        if (!myData.IsDBNull(10))
                        {
                            myJob.s3 = myData.GetString(10);
                        }
                        if (!myData.IsDBNull(11))
                        {
                            myJob.s4 = myData.GetString(11);
                        }
                        if (!myData.IsDBNull(12))
                        {
                            myJob.s5 = myData.GetString(12);
                        }
                        if (!myData.IsDBNull(13))
                        {
                            myJob.s6 = myData.GetString(13);
                        }
                        if (!myData.IsDBNull(14))
                        {
                            myJob.s7 = myData.GetString(14);
                        }
                        if (!myData.IsDBNull(15))
                        {
                            myJob.s8 = myData.GetString(15);
                        }
                        if (!myData.IsDBNull(16))
                        {
                            myJob.v1 = myData.GetInt32(16);
                        }
                        if (!myData.IsDBNull(17))
                        {
                            // In rows written by createNewJob, v2 holds mustVLC and v3 holds
                            // dirPictures.
                            myJob.v2 = myData.GetInt32(17);
                        }
                        if (!myData.IsDBNull(18))
                        {
                            myJob.v3 = myData.GetInt32(18);
                        }
                        if (!myData.IsDBNull(19))
                        {
                            myJob.v4 = myData.GetInt32(19);
                        }
                        if (!myData.IsDBNull(20))
                        {
                            myJob.v5 = myData.GetInt32(20);
                        }
                        if (!myData.IsDBNull(21))
                        {
                            myJob.v6 = myData.GetInt32(21);
                        }
                        if (!myData.IsDBNull(22))
                        {
                            myJob.v7 = myData.GetInt32(22);
                        }
                        if (!myData.IsDBNull(23))
                        {
                            myJob.v8 = myData.GetInt32(23);
                        }
                        doit.Add(myJob);
                    }

                    myData.Close();
                    myData.Dispose();
                }
            }
            catch (Exception Ex)
            {
                // After an error the jobs read before the failing row are still returned, because
                // doit is not reset here.
                TVT.AjouteDebug("chercheEncodeJobs error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("chercheEncodeJobs: duration of SQL: " + duration.ToString() + "ms");
            }

            return doit;
        }

        /// <summary>
        /// si on fait une modif sur un mediaitem (modification, deletion) il faut avertir les machines
        /// cette fonction avertit cette fonction demande au fichier base qu'il se signale aux autres.
        /// </summary>
        public int signaleChangementPourMediaItem(int IDMachine,int numID,int type,string user)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return signaleChangementPourMediaItemCE(IDMachine, numID, type, user);
             }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return signaleChangementPourMediaItemSQL(IDMachine, numID, type, user);
            }

            // compteur stays 0 unless both the insert and the identity lookup succeed; the CE and
            // SQL variants return their own counters instead.
            int compteur = 0;
            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    OleDbCommand myCommand;
                    
                    // Lock times are stored to the second, matching the yyyy-MM-dd HH:mm:ss format
                    // that the verifie and cherche methods use when they compare against
                    // unlockDate.
                    DateTime dt = DateTime.Now;
                    string dsn= dt.ToString("yyyy-MM-dd HH:mm:ss");
                    // The new row has done 0 and no unlockDate. verifieChangementPourMediaItem
                    // treats such a row from another machine as an edit in progress, while
                    // chercheChangements ignores it because a NULL unlockDate never compares
                    // greater than dt.
                    myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[done],[user]) VALUES (";
                    myQuery += "'" + IDMachine.ToString() + "',";
                    myQuery += "'" + type.ToString() + "',";
                    myQuery += "'" + numID.ToString() + "',";
                    myQuery += "#" + dsn + "#,";
                    myQuery += "'0',";
                    myQuery += "?);";
                    myCommand = new OleDbCommand(myQuery);
                    // A null user is stored as an empty string; user is the only value in this
                    // insert passed as a parameter.
                    if (user == null)
                    {
                        myCommand.Parameters.Add("@user", OleDbType.Char, 255).Value = "";
                    }
                    else
                    {
                        myCommand.Parameters.Add("@user", OleDbType.Char, 255).Value = user;
                    }

                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();

                    // @@Identity returns the AutoNumber assigned on this same connection, so it
                    // must run before the connection is closed in finally. The (int) unboxing
                    // requires an Int32 scalar; any other type throws, is caught, and leaves
                    // compteur 0 even though the row was inserted.
                    string sqlSchreiben = "Select @@Identity"; // SQL-Code
                    myCommand.CommandText = sqlSchreiben;  // SQL-Statement setzen
                    // aktuellen Identitätswert holen, ist der EInfügewert des letzten Datensatzes
                    compteur = (int)myCommand.ExecuteScalar();
                    myCommand.Dispose();
                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("signaleChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }

            // Callers pass this value back to finChangementPourMediaItem as compteurJournalModif;
            // a 0 makes that method insert a fresh closed row instead of updating this one.
            return compteur;
        }


        /// <summary>
        /// dans le fichier base il y a un journal des changements envoyés sur le réseau.
        /// cette fonction nettoie le journal du média envoyé et terminé
        /// </summary>
        public void cleanJournalModif(int numID,int type)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                cleanJournalModifCE(numID,type);
                return;
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                cleanJournalModifSQL(numID,type);
                return;
            }

            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                // Deletion is a write, so this uses myConnectionString rather than the read
                // string.
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Removes every journal row for this numID and type, whatever the machine,
                    // user or done state, including rows other machines still hold open. DELETE *
                    // is Access SQL syntax.
                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM JournalModif WHERE (((JournalModif.numID)=" +numID.ToString() + ")"+ 
                                                              " AND ((JournalModif.type)="+ type.ToString()+"));");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("cleanJournalModif error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("cleanJournalModif: duration of SQL: " + duration.ToString() + "ms");
            }

            return;
        }

        /// <summary>
        /// Closes a journal entry. With a non-zero counter it sets unlockDate and done on that row;
        /// with 0 it inserts a row already locked and unlocked at the same second, so other
        /// machines still see the change. user reaches the CE and SQL variants but is not written
        /// on this OLE DB path.
        /// </summary>
        public void finChangementPourMediaItem(int compteurJournalModif,int done, int IDMachine, int numID, int type,string  user)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                finChangementPourMediaItemCE(compteurJournalModif, done,  IDMachine,  numID,  type, user);
                return;
            }
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                finChangementPourMediaItemSQL(compteurJournalModif, done, IDMachine, numID, type, user);
                return;
            }

            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            // myQuery is declared outside the try block so the catch can log the exact statement
            // that failed.
            string myQuery = "";
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    
                    DateTime dt = DateTime.Now;
                    string dsn = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    // Example: counter 0 inserts a row with lockDate equal to unlockDate equal to
                    // now; counter 42 runs UPDATE ... WHERE compteur=42. If no row 42 exists, the
                    // update changes nothing and nothing is logged.
                    if (compteurJournalModif == 0)
                    {
                        myQuery = "INSERT INTO JournalModif([IDMachine],[type],[numID],[lockDate],[unlockDate],[done]) VALUES (";
                        myQuery += "'" + IDMachine.ToString() + "',";
                        myQuery += "'" + type.ToString() + "',";
                        myQuery += "'" + numID.ToString() + "',";
                        myQuery += "#" + dsn + "#,";
                        myQuery += "#" + dsn + "#,";
                        // done is stored as given; verifieChangementPourMediaItem reports only
                        // done values 0 and 1, while the cherche methods look only at unlockDate.
                        myQuery += "'" + done.ToString()+"');";
                    }
                    else
                    {
                        myQuery = "UPDATE JournalModif SET";
                        myQuery += " JournalModif.[unlockDate]=#" + dsn + "#,JournalModif.[done]='" + done.ToString() + "'";
                        myQuery += " WHERE ((JournalModif.compteur)=" + compteurJournalModif.ToString() + ");";
                    }
                    OleDbCommand myCommand = new OleDbCommand(myQuery);

                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("finChangementPourMediaItem myQuery: " + myQuery);
                TVT.AjouteDebug("finChangementPourMediaItem error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("finChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }
      

            return;
        }

        /// <summary>
        /// Checks whether another machine holds or has changed item numID of this type. It returns
        /// "" when nothing matches, the stored user when the row read is still open (done 0), or
        /// the text "changed" when that row was closed with done 1 after dt.
        /// </summary>
        public string verifieChangementPourMediaItem(int IDMachine, int numID, int type, DateTime dt)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return verifieChangementPourMediaItemCE(IDMachine,  numID,  type,  dt);
            }
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return verifieChangementPourMediaItemSQL(IDMachine, numID, type, dt);
            }


            string user = "";
            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();

                    string myQuery = "SELECT JournalModif.[user],JournalModif.[done] FROM JournalModif WHERE (";

                    // The filter excludes this machine's own rows and keeps rows for the same type
                    // and numID that are either still open (done 0) or closed with done 1 and
                    // unlocked after dt; rows with any other done value never match.
                    myQuery+="((JournalModif.[IDMachine])<>"+IDMachine.ToString() + ") AND " +
                             "((JournalModif.[type])=" + type.ToString() + ") AND " +
                             "((JournalModif.[numID])=" + numID.ToString() + ") AND " +
							 "((((JournalModif.[done])=0)) OR ";

                    // dt is formatted to the second so the comparison is as precise as the stored
                    // unlockDate; the comparison is strict, so a row unlocked in the same second
                    // as dt is not reported.
                    string dsn = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "(((JournalModif.[unlockDate])>#" + dsn + "#) AND ((JournalModif.[done])=1) )));";

                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myData = myCommand.ExecuteReader();

                    // Only the first matching row is read and the query has no ORDER BY, so when
                    // both an open and a closed row match, which result comes back depends on the
                    // order the rows are returned.
                    if (myData.Read())
                    {
                        user = myData["user"].ToString();
                        string sdone = myData["done"].ToString();
                        // done is read as text and converted with myIntParse; only the value 1
                        // turns the result into "changed", otherwise the user name from the open
                        // row is kept.
                        if (myIntParse(sdone) == 1)
                        {
                            user = "changed";
                        }
                    }
                    myData.Close();
                    myData.Dispose();
                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
            }

            return user;
        }

        /// <summary>
        /// Quick existence test: true when at least one journal row from another machine, not of
        /// type RESET, was unlocked after dt. It runs the same filter as chercheChangements but
        /// stops at the first row and logs no duration.
        /// </summary>
        public bool chercheChangementsBool( int IDMachine,  DateTime dt)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return   chercheChangementsBoolCE(   IDMachine,   dt);
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return chercheChangementsBoolSQL(IDMachine, dt);
            }

            bool doit = false;
            
            OleDbConnection myConnection = null;
            
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();

                    string myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID] FROM JournalModif WHERE (";

                    // RESET rows are excluded, so a journal reset from another machine never
                    // counts as an item change here.
                    myQuery += "((JournalModif.[IDMachine])<>"+IDMachine.ToString() + ") AND " +
                               "((JournalModif.[type])<>"+((int)enumTypeModifJournal.RESET).ToString()+") AND ";

                    string dsn = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    // Strict comparison: with dt at 10:00:00 a row unlocked at 10:00:00 is not
                    // reported but one at 10:00:01 is; open rows with a NULL unlockDate never
                    // match.
                    myQuery += "((JournalModif.[unlockDate])>#" + dsn + "#));";

                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myData = myCommand.ExecuteReader();

                    if(myData.Read())
                    {
                        doit = true;
                    }
                    myData.Close();
                    myData.Dispose();
                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + Ex.Message);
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
            return doit;
        }


        /// <summary>
        /// Ajoute fin du 11/08/2018
        /// allChanges existe deja dans VTSEncodeRemoto
        /// ca renvoie la liste des modifs a appliquer sur les mediaItems 
        /// (allChanges ne sert que sur lencodeA appellera lors du changement des codecs)
        /// mais il faut avoir intégré les changements de moi même
        /// </summary>
        /// <param name="IDMachine">machine dont on ignore les propres changements</param>
        /// <param name="dt">date à partir de laquelle on cherche les changements</param>
        public List<changementsBase> chercheChangements(int IDMachine, DateTime dt)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return chercheChangementsCE(IDMachine, dt);
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return chercheChangementsSQL(IDMachine, dt);
            }

            // doit is created on the first row, so null means no changes or a failure before the
            // first row, never an empty list.
            List<changementsBase> doit = null;
            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();

                    // DISTINCT over type, numID and IDMachine merges repeated edits of one item by
                    // one machine into one entry, while the same item edited by two other machines
                    // yields two entries.
                    string myQuery = "SELECT DISTINCT JournalModif.[type],JournalModif.[numID],JournalModif.[IDMachine] FROM JournalModif WHERE (";

                    myQuery += "((JournalModif.[IDMachine])<>"+IDMachine.ToString() + ") AND " +
                               "((JournalModif.[type])<>" + ((int)enumTypeModifJournal.RESET).ToString() + ") AND ";
                    
                    string dsn = dt.ToString("yyyy-MM-dd HH:mm:ss");
                    myQuery += "((JournalModif.[unlockDate])>#" + dsn + "#));";

                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;

                    OleDbDataReader myData = myCommand.ExecuteReader();

                    while (myData.Read())
                    {
                        if(doit == null)
                        {
                            doit = new List<changementsBase>();
                        }
                        changementsBase change = new changementsBase();
                        // The values are read through ToString and converted with myIntParse
                        // rather than with typed getters.
                        string type = myData["type"].ToString();
                        string id = myData["numID"].ToString();
                        string cid = myData["IDMachine"].ToString();

                        change.type = myIntParse(type);
                        change.id = myIntParse(id);
                        change.IDMachine = myIntParse(cid);

                        // Each entry carries the machine that made the change, so the caller can
                        // tell edits from different machines apart.
                        doit.Add(change);

                    }

                    myData.Close();

                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("signaleChangementPourMediaItem error: " + Ex.Message);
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
               duration = (Environment.TickCount & Int32.MaxValue) - duration;
               TVT.AjouteDebug("verifieChangementPourMediaItem: duration of SQL: " + duration.ToString() + "ms");
           }
            return doit;
        }


        /// <summary>
        /// dans le fichier base il y a un journal des changements envoyés sur le réseau.
        /// cette fonction vide le journal et le journal des changements
        /// </summary>
        public void resetJournalModif()
        {
            // Empties both the Journal and JournalModif tables on whichever backend is selected.
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                resetJournalModifCE();
                return;
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                resetJournalModifSQL();
                return;
            }

            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();

                    // The two deletes run as separate statements without a transaction, so if the
                    // JournalModif delete fails, Journal is already empty.
                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM Journal;");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myCommand = new OleDbCommand("DELETE * FROM JournalModif;");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("resetJournalModif error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("resetJournalModif: duration of SQL: " + duration.ToString() + "ms");
            }

            return;
        }

        /// <summary>
        /// Deletes every row in Jobs, pending or done; on the OLE DB path it runs through
        /// myConnectionStringRead.
        /// </summary>
        public void clearJobs()
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                clearJobsCE();
                return;
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                clearJobsSQL();
                return;
            }

            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();

                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM Jobs;");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("clearJobs error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + duration.ToString() + "ms");
            }

            return;
        }

        /// <summary>
        /// Removes all information rows for one numId from RensDate, RensNum, RensString and
        /// RensMemo.
        /// </summary>
        public void clearInfosID(int id)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                clearInfosIDCE(id);
                return;
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                clearInfosIDSQL(id);
                return;
            }

            OleDbConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {

                    myConnection.Open();

                    // The four deletes run in this order as separate statements; a failure partway
                    // through leaves the later tables untouched, and its log line uses the
                    // clearJobs label.
                    OleDbCommand myCommand = new OleDbCommand("DELETE * FROM RensDate WHERE (((RensDate.numId)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myCommand = new OleDbCommand("DELETE * FROM RensNum WHERE (((RensNum.numId)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myCommand = new OleDbCommand("DELETE * FROM RensString WHERE (((RensString.numId)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    myCommand = new OleDbCommand("DELETE * FROM RensMemo WHERE (((RensMemo.numId)=" + id.ToString() + "));");
                    myCommand.Connection = myConnection;

                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (Exception Ex)
            {
                TVT.AjouteDebug("clearJobs error: " + Ex.Message);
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
                duration = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("clearJobs: duration of SQL: " + duration.ToString() + "ms");
            }

            return;
        }

        /// <summary>
        /// Finds the Serveurs row whose Company and key1 exactly match company and key and returns
        /// its compteur, or 0 when none matches. It then stamps Last Connexion with the current
        /// time, returned through dts, and stores myDatas in the URL column. It also sets problem
        /// from the Problem column and appends a running trace to message.
        /// </summary>
        public int findServeur(string key, string company, string myDatas, string url, ref string dts,ref int problem,ref string message)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return findServeurCE(key, company, myDatas, url, ref dts,ref problem, ref message);
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return findServeurSQL(key, company, myDatas, url, ref dts, ref problem, ref message);
            }

            int ID = 0;
            // dts is cleared first so a failed lookup hands back an empty stamp, which
            // findServeur1 will not match against a stored stamp.
            dts = "";
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();

                    string myQuery = "SELECT * FROM Serveurs;";
                    OleDbCommand myCommand;
                    OleDbDataReader myData;

                    string sKey = "";
                    string sCompany = "";
                    bool doit = false;
                    string problem2 = "";
                    // A non-empty url only decides whether this first scan runs; url is not used
                    // otherwise. When this scan finds nothing, or is skipped, the identical query
                    // runs again below with extra key details in message.
                    if (url != "")
                    {
                        myCommand = new OleDbCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myData = myCommand.ExecuteReader();
                        while (myData.Read())
                        {
                            sCompany = myData["Company"].ToString();
                            string sID = myData["compteur"].ToString();
                            // Company and key are compared with exact, case-sensitive string
                            // equality, and break keeps the first row that matches both.
                            if (company == sCompany)
                            {
                                sKey = myData["key1"].ToString();
                                message += "company Trouvée! company_url=" + company + " sKey=" + sKey + " key=" + key + "\r\n";
                                if (sKey == key)
                                {
                                    message += "même key!!\r\n";
                                    doit = true;
                                    ID = 0;
                                    try
                                    {
                                        // A compteur that cannot be parsed leaves ID at 0, which
                                        // later counts as not found and skips the Last Connexion
                                        // update.
                                        ID = myIntParse(sID);
                                    }
                                    catch
                                    { }
                                    problem2 = myData["Problem"].ToString();
                                    try
                                    {
                                        // problem keeps the caller's value when the Problem column
                                        // is empty or not an integer, since int.Parse throws and
                                        // the catch ignores it.
                                        problem = int.Parse(problem2);
                                    }
                                    catch
                                    { }
                                    break;
                                }
                                else
                                {
                                    message += "not the same key!\r\n";
                                }
                            }
                        }
                        myData.Close();
                        myData.Dispose();
                    }
                    if (!doit)
                    {
                        myCommand = new OleDbCommand(myQuery);
                        myCommand.Connection = myConnection;
                        myData = myCommand.ExecuteReader();
                        while (myData.Read())
                        {
                            sCompany = myData["Company"].ToString();
                            string sID = myData["compteur"].ToString();
                            if (company == sCompany)
                            {
                                sKey = myData["key1"].ToString();
                                if (sKey == key)
                                {
                                    message += "même key!!\r\n";
                                    doit = true;
                                    ID = 0;
                                    try
                                    {
                                        ID = myIntParse(sID);
                                    }
                                    catch
                                    { }
                                    problem2 = myData["Problem"].ToString();
                                    try
                                    {
                                        problem = int.Parse(problem2);
                                    }
                                    catch
                                    { }
                                    break;
                                }
                                else
                                {
                                    message += "not the same key!\r\n";
                                    message += "sKey=" + sKey + " key=" + key + "\r\n";
                                }
                            }
                        }
                        myData.Close();
                        myData.Dispose();
                    }
                    // Only a matched row with a non-zero ID is stamped; otherwise message records
                    // the zero ID and dts stays empty.
                    if (ID != 0)
                    {
                        DateTime dt = DateTime.Now;
                        CultureInfo Frc = new CultureInfo("fr-FR");
                        // The stamp is text: the date in dd/MM/yyyy with the French culture, then
                        // ToShortTimeString in the current thread culture, so the time part
                        // depends on machine settings. findServeur1 compares this exact text, so
                        // both must run with the same format.
                        dts = dt.ToString("dd/MM/yyyy", Frc) + " " + dt.ToShortTimeString();
                        myQuery = "UPDATE Serveurs SET Serveurs.[Last Connexion]='" + dts + "',Serveurs.[URL]=?";
                        myQuery += " WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                        myCommand = new OleDbCommand(myQuery);
                        myCommand.Connection = myConnection;
                        if (myDatas == null || myDatas == "")
                        {
                            myCommand.Parameters.Add("@URL", OleDbType.Char, 255).Value = "";
                        }
                        else
                        {
                            // The parameter size is twice the length plus one: a 40-character
                            // payload gets size 82, so the declared size always exceeds the string
                            // length instead of using the fixed 255 of the other parameters.
                            int maxLength = myDatas.Length;
                            maxLength++;
                            myCommand.Parameters.Add("@URL", OleDbType.Char, maxLength * 2).Value = myDatas;
                        }

                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                    else
                    {
                        message += "ID=0!!!\r\n";
                    }
                    if (!doit)
                    {
                        message += "doit=false!!!\r\n";
                        // With no match, ID is returned as 0 and the Serveurs table is left
                        // unchanged.
                        ID = 0;
                    }

                }
                else
                {
                    message += "myConnection is null\r\n";
                }
            }
            catch (Exception Ex)
            {
                // If the exception comes from the update after a match, ID is already set, so the
                // caller can receive a non-zero ID with an empty dts.
                error = "findServeur " + Ex.Message;
                message += " exception: " + Ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {

                        myConnection.Close();
                    }
                }
            }


            return ID;
        }

        /// <summary>
        /// au cas ou il y a eu un intervalle trop court est sur le meme ID (machine 1) que la machine 2 n'a pas pu s'inscrire
        /// on verifie si on est bien le dernier inscrit
        /// </summary>
        public bool findServeur1(int ID, string dts, ref string dtsBase, ref string name)
        {
            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVERCE)
            {
                return findServeur1CE(ID, dts, ref dtsBase, ref name);
            }

            if (TVT.typeDB == (int)enumTypeDatabase.SQLSERVER)
            {
                return findServeur1SQL(ID, dts, ref dtsBase, ref name);
            }

            // Returns true only when Last Connexion on row ID still equals the dts stamp this
            // machine wrote in findServeur. A later stamp by another machine changes the text and
            // gives false, although in cultures whose short time omits seconds, two stamps in the
            // same minute compare equal.
            bool doit = false;
            dtsBase = "";
            OleDbConnection myConnection = null;
            try
            {
                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {

                    myConnection.Open();

                    // The row is selected only by compteur; the company is read back into name
                    // instead of being checked.
                    string myQuery = "SELECT * FROM Serveurs WHERE ((Serveurs.compteur)=" + ID.ToString() + ");";
                    OleDbCommand myCommand;
                    OleDbDataReader myData;
                    
                    myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myData = myCommand.ExecuteReader();
                    if (myData.Read())
                    {
                        dtsBase = myData["Last Connexion"].ToString();
                        // Stamps are compared as plain strings, so the same format used in
                        // findServeur is needed for a match.
                        if (dtsBase == dts)    
                        {
                            doit = true;
                        }
                        // name is set only when the row exists; otherwise the caller's value is
                        // kept unchanged.
                        name = myData["Company"].ToString();
                    }
                    else
                    {
                        // A missing row leaves doit false and records the id in the shared error
                        // field, the same way as a query exception.
                        error = "findServeur1 error cannot find id="+ID.ToString();
                    }
                    myData.Close();
                    myData.Dispose();

                }
            }
            catch (Exception Ex)
            {
                error = "findServeur1 " + Ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                    {

                        myConnection.Close();
                    }
                }
            }


            return doit;
        }
    
    }
}
