/*
 * Maintains the local database, doing the work itself over OLE DB for the Access case and handing
 * the same requests to CE or SQL Server variants when TVT.typeDB selects one of those.
 * resetDatabase empties the working tables while keeping one company's rows, updateMILElt and
 * updateSLLElt write a masterLevel value into one row, and cleanBackupDatabase prunes dated backup
 * files. updateDatabaseDefinition brings an older file up to schema version 110 by driving
 * createTable and createField, which use DoesTableExist and DoesFieldExist so that each step only
 * adds what is missing. The schema helpers work on a connection the caller has already opened,
 * while the other methods open and close their own from myConnectionString. resetDatabase,
 * createField and the two update methods catch failures, log them through TVT.AjouteDebug and keep
 * the message in the error field; the schema checks and createTable let exceptions reach their
 * caller.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.IO;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Empties the working tables, keeping only the Companies and mainOptions rows that belong
        /// to myCompanyID. For CE and SQL Server the work goes to resetDatabaseCE or
        /// resetDatabaseSQL; the OLE DB branch below handles every other value of TVT.typeDB.
        /// </summary>
        public void resetDatabase(int myCompanyID)
        {
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    resetDatabaseCE(myCompanyID);
                    break;
                case TVTACCESS.SQLSERVER:
                    resetDatabaseSQL(myCompanyID);
                    break;
                // Any typeDB value other than CE and SQLSERVER lands here, not only the Access
                // one.
                default: // access
                    string mySQL;
                    OleDbConnection myConnection=null;
                    // Masking with Int32.MaxValue clears the sign bit, so the tick count used for
                    // the duration trace is never negative, even when Environment.TickCount itself
                    // is.
                    int startTime = Environment.TickCount & Int32.MaxValue;
                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Each table is emptied by its own command on the same open
                            // connection, and no transaction spans them. If one DELETE throws, the
                            // tables before it are already empty, the ones after it are left
                            // untouched, and control jumps to the catch below.
                            mySQL = "DELETE * FROM MediaItems;";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM RensDate;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM RensNum;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM RensString;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM RensMemo;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM Schedules;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM ScheduleLevels;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM ScheduleGroups;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM ScheduleElements;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM ScheduleElementItems;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            // Companies and mainOptions are the only filtered tables: rows whose
                            // id differs from myCompanyID go, and the caller's own row stays. With
                            // myCompanyID 7 the statement reads DELETE * FROM Companies WHERE
                            // ((Companies.companyID)<>7);
                            mySQL = "DELETE * FROM Companies WHERE ((Companies.companyID)<>" + myCompanyID.ToString() + ");";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM users;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM usersLog;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM usersOptions;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            // Same filter on mainOptions, but here the column is company_ID, not
                            // companyID.
                            mySQL = "DELETE * FROM mainOptions WHERE ((mainOptions.company_ID)<>" + myCompanyID.ToString() + ");";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM Journal;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM JournalModif;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                            mySQL = "DELETE * FROM Jobs;";
                            myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();


                        } //connexion
                    }

                    catch (System.Exception e)
                    {
                        // The message is kept in the error field for the caller to read and
                        // written to the debug log. Nothing is rethrown, so the caller sees a
                        // normal return either way.
                        error = e.Message;
                        TVT.AjouteDebug(error);
                    }
                    finally
                    {
                        // Runs on success and on failure. The connection is closed if Open
                        // succeeded, and disposed whenever the constructor had produced it.
                        if (myConnection != null)
                        {
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }

                    // Logged only when TVT.traceDuration is set. The figure covers opening the
                    // connection, every DELETE and the close in finally, whether or not one of
                    // them failed.
                    if (TVT.traceDuration)
                    {
                        int Duration = (Environment.TickCount & Int32.MaxValue) - startTime;
                        TVT.AjouteDebug("resetDatabase: duration of SQL: " + Duration.ToString() + "ms");
                    }

                    break;

            }

        }





        /// <summary>
        /// Answers whether the open connection's schema lists an entry named tblName. The
        /// restriction array follows the OLE DB Tables schema order (catalog, schema, table name),
        /// so only the name slot is filtered and the table type slot is left out. Nothing here
        /// catches, so a closed connection or a provider failure throws to the caller.
        /// </summary>
        public bool DoesTableExist(ref OleDbConnection myConnection, String tblName)
        {
            bool ret = false;
            string[] restrictions = { null, null, tblName };

            // GetSchema needs myConnection to be open already. The returned table is disposed
            // before returning, and only whether it had rows is kept.
            DataTable dt = myConnection.GetSchema("Tables", restrictions);

            if (dt.Rows.Count == 0)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            dt.Dispose();
            return ret;
        }

        /// <summary>
        /// Answers whether tblName has a column named fldName by reading at most one row through a
        /// data adapter and looking at the columns it builds. The adapter builds the columns from
        /// the result's schema even when the table has no rows, so an empty table still reports its
        /// fields. If tblName does not exist, Fill throws to the caller; createField catches it.
        /// </summary>
        public bool DoesFieldExist(ref OleDbConnection myConnection, String tblName, String fldName)
        {
            bool ret = false;

            DataTable schemaTable = new DataTable();

            // The table name goes into the SQL text as given, without brackets, so it must be a
            // name the provider accepts unquoted. TOP 1 limits the read because only the column
            // list matters.
            string sql = "Select TOP 1 * from " + tblName;

            OleDbDataAdapter da2 = new OleDbDataAdapter(sql, myConnection);
            // Fill opens the connection itself if it is closed and closes it again afterwards; an
            // already open connection is left open.
            da2.Fill(schemaTable);

            // IndexOf returns -1 when no column of that name was built, and that is the only case
            // reported as missing.
            int fieldIndex = schemaTable.Columns.IndexOf(fldName);

            if (fieldIndex == -1)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            schemaTable.Dispose();

            return ret;
        }

        /// <summary>
        /// Adds tableName with a single auto-numbered primary key column when the table is not
        /// listed yet. An existing table is left as it is, whatever its columns; all other columns
        /// come from later createField calls.
        /// </summary>
        public void createTable(ref OleDbConnection myConnection, String tableName, String indexName)
        {
            if (!DoesTableExist(ref myConnection, tableName))
            {
                // For tableName jobs and indexName compteur the statement is CREATE TABLE jobs
                // ([compteur] COUNTER CONSTRAINT ndxcompteur PRIMARY KEY); where COUNTER is the
                // Access auto-increment type. With no try/catch here, a failure reaches the
                // caller, and inside updateDatabaseDefinition it ends the whole upgrade at that
                // step.
                string mySQL = "CREATE TABLE " + tableName + " ([" + indexName + "] COUNTER CONSTRAINT ndx" + indexName + " PRIMARY KEY);";
                OleDbCommand myCommand = new OleDbCommand(mySQL);
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }         
        }

        /// <summary>
        /// Adds one column when it is missing. fieldType is placed verbatim after the column name,
        /// so it must be Access DDL type text such as Long, Memo, Text(255), Yes/No or datetime.
        /// </summary>
        public void createField(ref OleDbConnection myConnection, String tableName, String fieldName, String fieldType)
        {
            try
            {
                if (!DoesFieldExist(ref myConnection, tableName, fieldName))
                {
                    // Brackets around the field name let reserved or spaced names such as order,
                    // user and Last Connexion through. With tableName jobs, fieldName s1 and
                    // fieldType Text(255) this reads ALTER TABLE jobs ADD COLUMN [s1] Text(255);
                    string mySQL = "ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";";
                    OleDbCommand myCommand = new OleDbCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }
            catch (System.Exception e)
            {
                // Unlike createTable, failures stop here: the message is logged and kept in error,
                // and the caller goes on with its next step. This includes the case where the
                // table itself is missing, because DoesFieldExist then throws.
                error = e.Message;
                TVT.AjouteDebug(error);
            }
        }



        /************/
        public void updateMILElt(int compteur, int level)
        {
            // Writes level into the masterLevel column of the MediaItems row whose compteur
            // matches, after the same database-type dispatch as resetDatabase. The OLE DB branch
            // opens its own connection for this single statement.
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    updateMILEltCE(compteur, level);
                    break;
                case TVTACCESS.SQLSERVER:
                    updateMILEltSQL(compteur, level);
                    break;
                default: // access
                    OleDbConnection myConnection=null;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // With compteur 42 and level 3 the text is UPDATE MediaItems SET
                            // MediaItems.[masterLevel]='3' WHERE ((MediaItems.[compteur])=42); A
                            // compteur with no matching row changes nothing and raises no error.
                            string mySQL = "UPDATE MediaItems SET MediaItems.[masterLevel]='" + level.ToString() + "' WHERE ((MediaItems.[compteur])=" + compteur.ToString() + ");";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        } //connexion

                    }

                    catch (System.Exception e)
                    {
                        if (e.Message != null) TVT.AjouteDebug("updateMILEltCE1 error:" + e.Message);
                        // The message is logged and stored in error; the method still returns
                        // normally.
                        error = e.Message;
                    }
                    finally
                    {
                        // Closes the connection only if Open had succeeded. A failure in the
                        // constructor or in Open leaves nothing to close.
                        if (myConnection != null)
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    }


                    break;

            }

        }

        /************/
        public void updateSLLElt(int compteur, int level)
        {
            // Same steps as updateMILElt, applied to the ScheduleLevels table: the row whose
            // compteur matches gets the new masterLevel.
            switch (TVT.typeDB)
            {
                case TVTACCESS.CE:
                    updateSLLEltCE(compteur, level);
                    break;
                case TVTACCESS.SQLSERVER:
                    updateSLLEltSQL(compteur, level);
                    break;
                default: // access
                    OleDbConnection myConnection=null;

                    try
                    {
                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // With compteur 5 and level 2 this reads UPDATE ScheduleLevels SET
                            // ScheduleLevels.[masterLevel]='2' WHERE
                            // ((ScheduleLevels.[compteur])=5);
                            string mySQL = "UPDATE ScheduleLevels SET ScheduleLevels.[masterLevel]='" + level.ToString() + "' WHERE ((ScheduleLevels.[compteur])=" + compteur.ToString() + ");";
                            OleDbCommand myCommand = new OleDbCommand(mySQL);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();

                        } //connexion

                    }

                    catch (System.Exception e)
                    {
                        if (e.Message != null) TVT.AjouteDebug("updateMILEltCE1 error:" + e.Message);
                        error = e.Message;
                    }
                    finally
                    {
                        if (myConnection != null)
                            if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    }


                    break;

            }

        }



        /// <summary>
        /// Upgrades the schema of a file whose connection the caller has opened, up to version 110.
        /// The stored version comes from the first row of databaseVersion. When that version is
        /// lower than 110, or the table has no rows, every createTable and createField step below
        /// runs in turn and the version is then set to 110. Because each step first checks whether
        /// its table or column exists, the full list can be replayed on a file at any older version
        /// and only adds what is missing. A file already at 110 or above is left unchanged.
        /// </summary>
        public void updateDatabaseDefinition(ref OleDbConnection myConnection)
        {
            try
            {
                // Target schema version. A stored value below it triggers the upgrade list, and
                // this number is written back once the list completes. Raising it makes every file
                // at a lower value run the whole list again.
                int DB_VERSION = 110;
                 // queries..
                string mySQL = "SELECT * FROM databaseVersion;";
                OleDbCommand myCommand = new OleDbCommand(mySQL);
                myCommand.Connection = myConnection;

                int version = 0;
                int versionUpdated = 0;

                // If databaseVersion does not exist, ExecuteReader throws and the outer catch logs
                // it, so no upgrade step runs.
                OleDbDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    string st = myReader["version"].ToString();
                    // The version is read from the second column (ordinal 1) of the row. A NULL
                    // there leaves version at 0, which is below 110 and so triggers the upgrade.
                    // Only the first row returned is read.
                    if (!myReader.IsDBNull(1)) version = myReader.GetInt32(1);
                    // A stored 100 gives versionUpdated 1, for example, while a stored 110 or 120
                    // leaves it at 0 and skips every step below.
                    if (version < DB_VERSION)
                    {
                        versionUpdated = 1;
                    }


                }
                else
                {
                    // Only an empty databaseVersion table reaches this point, and it gets its
                    // first row here, holding 0 until the upgrade steps below have run.
                    mySQL = "INSERT INTO databaseVersion([version]) VALUES (";
                    mySQL += "'0');";
                    myCommand = new OleDbCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    // Setting the flag here makes a freshly seeded table run the same upgrade list
                    // as an outdated one, ending with its row raised from 0 to 110.
                    versionUpdated = 1;
                }

                if (versionUpdated == 1)
                {
                    // bufMemo1 is added to both options tables before the two UPDATE statements,
                    // so each has a column to write to. The later createField calls for bufMemo1
                    // find it already there and do nothing.
                    createField(ref myConnection, "mainOptions", "bufMemo1", "Memo");
                    createField(ref myConnection, "usersOptions", "bufMemo1", "Memo");
                    // mise a jour des champs memo pour eviter l'erreur "ntext in nvarchar..."
                    mySQL = "UPDATE mainOptions SET mainOptions.[bufMemo1]=?;";
                    // Sets bufMemo1 to an empty string on every row of mainOptions, since there is
                    // no WHERE clause.
                    myCommand = new OleDbCommand(mySQL);
                    // OLE DB binds parameters by position to each ?, not by name, so the @bufMemo1
                    // label does not decide which placeholder receives the value.
                    myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, 255).Value = "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    mySQL = "UPDATE usersOptions SET usersOptions.[bufMemo1]=?;";
                    myCommand = new OleDbCommand(mySQL);
                    myCommand.Parameters.Add("@bufMemo1", OleDbType.Char, 255).Value = "";
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    //Companies
                    createField(ref myConnection, "Companies", "key", "Memo");

                    //fields media items
                    createField(ref myConnection, "MediaItems", "company_ID", "Long");
                    // MediaItems has no createTable call in this list, and neither do mainOptions,
                    // usersOptions, users, Companies, ScheduleElements, ScheduleElementItems,
                    // ScheduleLevels, RensListeDef or RensFields. These tables must already be in
                    // the file; a missing one makes each of its createField calls log an error
                    // while the upgrade carries on.
                    createField(ref myConnection, "MediaItems", "flag", "Yes/No");
                    createField(ref myConnection, "MediaItems", "Duration", "Long");
                    createField(ref myConnection, "MediaItems", "paramSEI", "Memo");
                    createField(ref myConnection, "MediaItems", "condSEI", "Memo");
                    createField(ref myConnection, "MediaItems", "descriptionRTF", "Memo");

                    createField(ref myConnection, "MediaItems", "typeIDRens", "Long");
                    createField(ref myConnection, "MediaItems", "realName", "Text(255)");
                    createField(ref myConnection, "MediaItems", "created", "datetime");
                    createField(ref myConnection, "MediaItems", "encoded", "Long");

                    // fields media element
                    createField(ref myConnection, "ScheduleElements", "paramSE", "Memo");

                    // fields media element items
                    createField(ref myConnection, "ScheduleElementItems", "order", "Long");
                    createField(ref myConnection, "ScheduleElementItems", "condSEI", "Memo");
                    createField(ref myConnection, "ScheduleElementItems", "duration", "Long");
                    createField(ref myConnection, "ScheduleElementItems", "paramSEI", "Memo");

                    //ScheduleGroups
                    createTable(ref myConnection, "ScheduleGroups", "compteur");
                    // The createTable call just above has to come before these fields. createField
                    // on a table that is not there fails inside DoesFieldExist, and the failure is
                    // logged and skipped.
                    createField(ref myConnection, "ScheduleGroups", "level", "Long");
                    createField(ref myConnection, "ScheduleGroups", "name", "Text(50)");
                    createField(ref myConnection, "ScheduleGroups", "company_ID", "Long");
                    createField(ref myConnection, "ScheduleGroups", "dirType", "Long");
                    createField(ref myConnection, "ScheduleGroups", "Duration", "Long");

                    createField(ref myConnection, "ScheduleLevels", "paramSL", "Memo");

                    // mainOptions
                    createField(ref myConnection, "mainOptions", "bufMemo1", "Memo");
                    createField(ref myConnection, "mainOptions", "bufMemo2", "Memo");

                    // usersOptions
                    createField(ref myConnection, "usersOptions", "bufMemo1", "Memo");
                    createField(ref myConnection, "usersOptions", "bufMemo2", "Memo");

                    //users
                    createField(ref myConnection, "users", "startingLevel", "Long");
                    createField(ref myConnection, "users", "rightString", "Memo");

                    //ScheduleGroups
                    createField(ref myConnection, "ScheduleGroups", "title", "Text(255)");
                    createField(ref myConnection, "ScheduleGroups", "description", "Text(255)");
                    createField(ref myConnection, "ScheduleGroups", "paramSEI", "Memo");
                    createField(ref myConnection, "ScheduleGroups", "condSEI", "Memo");

                    //users
                    createField(ref myConnection, "users", "startingLevelDesigns", "Long");
                    createField(ref myConnection, "users", "startingLevelVideos", "Long");
                    createField(ref myConnection, "users", "startingLevelGroups", "Long");
                    createField(ref myConnection, "users", "startingLevelTemplates", "Long");

                    // RensCategory gets its key here and its first two columns right after; more
                    // RensCategory columns are added further down. That split order works because
                    // each createField call checks for its own column.
                    createTable(ref myConnection, "RensCategory", "compteur");
                    createField(ref myConnection, "RensCategory", "catNum", "Long");
                    createField(ref myConnection, "RensCategory", "catName", "Text(50)");

                    // job
                    createTable(ref myConnection, "jobs", "compteur");
                    createField(ref myConnection, "jobs", "typeJob", "Long");
                    createField(ref myConnection, "jobs", "doneJob", "Long");
                    createField(ref myConnection, "jobs", "errorJob", "Memo");
                    createField(ref myConnection, "jobs", "numID", "Long");
                    createField(ref myConnection, "jobs", "user", "Text(255)");
                    createField(ref myConnection, "jobs", "creationDate", "datetime");
                    createField(ref myConnection, "jobs", "effectiveDate", "datetime");
                    createField(ref myConnection, "jobs", "s1", "Text(255)");
                    createField(ref myConnection, "jobs", "s2", "Text(255)");
                    createField(ref myConnection, "jobs", "s3", "Text(255)");
                    createField(ref myConnection, "jobs", "s4", "Text(255)");
                    createField(ref myConnection, "jobs", "s5", "Text(255)");
                    createField(ref myConnection, "jobs", "s6", "Text(255)");
                    createField(ref myConnection, "jobs", "s7", "Text(255)");
                    createField(ref myConnection, "jobs", "s8", "Text(255)");
                    createField(ref myConnection, "jobs", "v1", "Long");
                    createField(ref myConnection, "jobs", "v2", "Long");
                    createField(ref myConnection, "jobs", "v3", "Long");
                    createField(ref myConnection, "jobs", "v4", "Long");
                    createField(ref myConnection, "jobs", "v5", "Long");
                    createField(ref myConnection, "jobs", "v6", "Long");
                    createField(ref myConnection, "jobs", "v7", "Long");
                    createField(ref myConnection, "jobs", "v8", "Long");

                    // log
                    createTable(ref myConnection, "Journal", "IDMachine");
                    createField(ref myConnection, "Journal", "user", "Text(255)");
                    createField(ref myConnection, "Journal", "connexionDate", "datetime");
                    createField(ref myConnection, "Journal", "exitDate", "datetime");
                    createField(ref myConnection, "Journal", "param", "Text(255)");
                    createField(ref myConnection, "Journal", "val", "Long");

                    // log
                    createTable(ref myConnection, "JournalModif", "compteur");
                    // JournalModif gets its own compteur key and keeps IDMachine as a plain Long
                    // column, whereas Journal above uses IDMachine itself as its auto-numbered
                    // key.
                    createField(ref myConnection, "JournalModif", "IDMachine", "Long");
                    createField(ref myConnection, "JournalModif", "type", "Long");
                    createField(ref myConnection, "JournalModif", "numID", "Long");
                    createField(ref myConnection, "JournalModif", "lockDate", "datetime");
                    createField(ref myConnection, "JournalModif", "unlockDate", "datetime");
                    createField(ref myConnection, "JournalModif", "done", "Long");
                    createField(ref myConnection, "JournalModif", "user", "Text(255)");

                    // liste static
                    createField(ref myConnection, "RensListeDef", "defaultValue", "Long");

                    // paramSEI
                    createField(ref myConnection, "RensFields", "paramSEI", "Memo");

                    // Notes
                    createTable(ref myConnection, "RensMemo", "compteur");
                    createField(ref myConnection, "RensMemo", "numID", "Long");
                    createField(ref myConnection, "RensMemo", "numeroChamp", "Long");
                    createField(ref myConnection, "RensMemo", "val", "Memo");

                    //RensCategory
                    createField(ref myConnection, "RensCategory", "catOrder", "Long");
                    createField(ref myConnection, "RensCategory", "catColor", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX0", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX1", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX2", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX3", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX4", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX5", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX6", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX7", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX8", "Long");
                    createField(ref myConnection, "RensCategory", "bufVX9", "Long");

                    createField(ref myConnection, "RensCategory", "bufVS0", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS1", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS2", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS3", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS4", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS5", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS6", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS7", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS8", "Text(255)");
                    createField(ref myConnection, "RensCategory", "bufVS9", "Text(255)");

                    //TVTServer
                    //profile
                    createTable(ref myConnection, "userProfiles", "compteur");
                    createField(ref myConnection, "userProfiles", "profile", "Text(255)");
                    createField(ref myConnection, "userProfiles", "profileName", "Text(255)");

                    //serveurs
                    createTable(ref myConnection, "Serveurs", "compteur");
                    createField(ref myConnection, "Serveurs", "Company", "Text(255)");
                    createField(ref myConnection, "Serveurs", "key1", "Text(255)");
                    createField(ref myConnection, "Serveurs", "key2", "Text(255)");
                    createField(ref myConnection, "Serveurs", "URL", "Text(255)");
                    createField(ref myConnection, "Serveurs", "Last Connexion", "Text(255)");
                    createField(ref myConnection, "Serveurs", "Problem", "Long");

                    //Companies
                    createField(ref myConnection, "Companies", "key1", "Long");

                    //users
                    createField(ref myConnection, "users", "startingLevelTemplates1", "Text(255)");

                    createField(ref myConnection, "users", "Admin", "Long");
                    createField(ref myConnection, "users", "referencedUser", "Long");

                    createField(ref myConnection, "users", "startingLevelDatabase", "Long");
                    
                    createField(ref myConnection, "users", "startingLevelTemplates1b", "Long");

                    //Applications
                    createTable(ref myConnection, "Applications", "compteur");
                    createField(ref myConnection, "Applications", "company_ID", "Long");
                    createField(ref myConnection, "Applications", "name", "Text(255)");
                    createField(ref myConnection, "Applications", "Bdds", "Text(255)");
                    createField(ref myConnection, "Applications", "Level", "Long");
                    createField(ref myConnection, "Applications", "Param1", "Memo");
                    createField(ref myConnection, "Applications", "Param2", "Memo");
                    createField(ref myConnection, "Applications", "Param3", "Memo");
                    createField(ref myConnection, "Applications", "Param4", "Memo");
                    createField(ref myConnection, "Applications", "Param5", "Memo");
                    createField(ref myConnection, "Applications", "dirType", "Long");

                    //ApplicationItems
                    createTable(ref myConnection, "ApplicationItems", "compteur");
                    createField(ref myConnection, "ApplicationItems", "dashboard", "Long");
                    createField(ref myConnection, "ApplicationItems", "type", "Long");
                    createField(ref myConnection, "ApplicationItems", "mid", "Long");
                    createField(ref myConnection, "ApplicationItems", "order", "Long");
                    createField(ref myConnection, "ApplicationItems", "name", "Text(255)");
                    createField(ref myConnection, "ApplicationItems", "Param1", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param2", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param3", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param4", "Memo");
                    createField(ref myConnection, "ApplicationItems", "Param5", "Memo");

                    createField(ref myConnection, "users", "dashboardNum", "Long");

                    //languages
                    createTable(ref myConnection, "Languages", "compteur");
                    createField(ref myConnection, "Languages", "name", "Text(50)");
                    createField(ref myConnection, "Languages", "extension", "Text(50)");
                    createField(ref myConnection, "Languages", "Default", "Long");
                    createField(ref myConnection, "Languages", "filename", "Text(255)");
                    createField(ref myConnection, "Languages", "order", "Long");

                    createField(ref myConnection, "users", "startingLevelDashboard", "Long");
                    createField(ref myConnection, "users", "startingLevelCommands", "Long");
                    createField(ref myConnection, "users", "startingLevelMD", "Long");


                    // scheduledJobs
                    createTable(ref myConnection, "scheduledJobs", "compteur");
                    createField(ref myConnection, "scheduledJobs", "company_ID", "Long");
                    createField(ref myConnection, "scheduledJobs", "level", "Long");
                    createField(ref myConnection, "scheduledJobs", "name", "Text(255)");
                    createField(ref myConnection, "scheduledJobs", "type", "Long");
                    createField(ref myConnection, "scheduledJobs", "recurType", "Long");
                    createField(ref myConnection, "scheduledJobs", "recurInterval", "Long");
                    createField(ref myConnection, "scheduledJobs", "beginDate", "datetime");
                    createField(ref myConnection, "scheduledJobs", "endDate", "datetime");
                    createField(ref myConnection, "scheduledJobs", "jobDate", "datetime");
                    createField(ref myConnection, "scheduledJobs", "lastExecuted", "datetime");
                    createField(ref myConnection, "scheduledJobs", "Param1", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param2", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param3", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param4", "Memo");
                    createField(ref myConnection, "scheduledJobs", "Param5", "Memo");


                    //MMessages
                    createTable(ref myConnection, "MMessages", "compteur");
                    createField(ref myConnection, "MMessages", "company_ID", "Long");
                    createField(ref myConnection, "MMessages", "name", "Text(255)");
                    createField(ref myConnection, "MMessages", "Bdds", "Text(255)");
                    createField(ref myConnection, "MMessages", "Level", "Long");
                    createField(ref myConnection, "MMessages", "Param1", "Memo");
                    createField(ref myConnection, "MMessages", "Param2", "Memo");
                    createField(ref myConnection, "MMessages", "Param3", "Memo");
                    createField(ref myConnection, "MMessages", "Param4", "Memo");
                    createField(ref myConnection, "MMessages", "Param5", "Memo");
                    createField(ref myConnection, "MMessages", "dirType", "Long");

                    //MMessageItems
                    createTable(ref myConnection, "MMessageItems", "compteur");
                    createField(ref myConnection, "MMessageItems", "dashboard", "Long");
                    createField(ref myConnection, "MMessageItems", "type", "Long");
                    createField(ref myConnection, "MMessageItems", "mid", "Long");
                    createField(ref myConnection, "MMessageItems", "order", "Long");
                    createField(ref myConnection, "MMessageItems", "name", "Text(255)");
                    createField(ref myConnection, "MMessageItems", "Param1", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param2", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param3", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param4", "Memo");
                    createField(ref myConnection, "MMessageItems", "Param5", "Memo");
                    createField(ref myConnection, "MMessageItems", "dt", "datetime");

                    createField(ref myConnection, "users", "startingLevelMessage", "Long");

                    // TVT9
                    createField(ref myConnection, "users", "param1", "Memo");
                    createField(ref myConnection, "users", "param2", "Memo");
                    createField(ref myConnection, "users", "param3", "Memo");
                    createField(ref myConnection, "users", "param4", "Memo");
                    createField(ref myConnection, "users", "param5", "Memo");

                    // TVT10
                    createTable(ref myConnection, "Licences", "compteur");
                    createField(ref myConnection, "Licences", "Level", "Long");
                    createField(ref myConnection, "Licences", "name", "Text(255)");
                    createField(ref myConnection, "Licences", "Param1", "Memo");
                    createField(ref myConnection, "Licences", "Param2", "Memo");
                    createField(ref myConnection, "Licences", "Param3", "Memo");
                    createField(ref myConnection, "ScheduleLevels", "ParamSL1", "Memo");
                    // bookingElt, Site and Room are created in that order. Site.bookingElt and
                    // Room.site are plain Long columns, and no constraint is declared between the
                    // tables.
                    createTable(ref myConnection, "bookingElt", "compteur");
                    createField(ref myConnection, "bookingElt", "company_ID", "Long");
                    createField(ref myConnection, "bookingElt", "filename", "Text(255)");
                    createField(ref myConnection, "bookingElt", "mode", "Long");
                    createField(ref myConnection, "bookingElt", "mode1", "Long");
                    createField(ref myConnection, "bookingElt", "Description", "Memo");
                    createField(ref myConnection, "bookingElt", "nbreJours", "Long");
                    createField(ref myConnection, "bookingElt", "nbreJours1", "Long");
                    createField(ref myConnection, "bookingElt", "url", "Text(255)");
                    createField(ref myConnection, "bookingElt", "user", "Text(255)");
                    createField(ref myConnection, "bookingElt", "password", "Text(255)");
                    createField(ref myConnection, "bookingElt", "logoID", "Long");
                    createField(ref myConnection, "bookingElt", "logo", "Text(255)");
                    createField(ref myConnection, "bookingElt", "calendarNum", "Long");
                    createField(ref myConnection, "bookingElt", "TVTKeyID", "Text(255)");
                    createField(ref myConnection, "bookingElt", "TVTKeyRoomListG", "Text(255)");

                    createField(ref myConnection, "bookingElt", "Flags1", "Long");
                    createField(ref myConnection, "bookingElt", "Flags2", "Long");

                    createField(ref myConnection, "bookingElt", "Param1", "Memo");
                    createField(ref myConnection, "bookingElt", "Param2", "Memo");
                    createField(ref myConnection, "bookingElt", "Param3", "Memo");
                    createField(ref myConnection, "bookingElt", "Param4", "Memo");
                    createField(ref myConnection, "bookingElt", "Param5", "Memo");

                    createTable(ref myConnection, "Site", "compteur");
                    createField(ref myConnection, "Site", "bookingElt", "Long");
                    createField(ref myConnection, "Site", "name", "Text(255)");
                    createField(ref myConnection, "Site", "Description", "Memo");

                    createField(ref myConnection, "Site", "Flags1", "Long");
                    createField(ref myConnection, "Site", "Flags2", "Long");

                    createField(ref myConnection, "Site", "Param1", "Memo");
                    createField(ref myConnection, "Site", "Param2", "Memo");
                    createField(ref myConnection, "Site", "Param3", "Memo");
                    createField(ref myConnection, "Site", "Param4", "Memo");
                    createField(ref myConnection, "Site", "Param5", "Memo");

                    createTable(ref myConnection, "Room", "compteur");
                    createField(ref myConnection, "Room", "site", "Long");
                    createField(ref myConnection, "Room", "name", "Text(255)");
                    createField(ref myConnection, "Room", "Description", "Memo");
                    createField(ref myConnection, "Room", "calendarName", "Text(255)");
                    createField(ref myConnection, "Room", "calendarID", "Text(255)");
                    createField(ref myConnection, "Room", "user", "Text(255)");
                    createField(ref myConnection, "Room", "password", "Text(255)");
                    createField(ref myConnection, "Room", "type", "Long");  // type of room 0 indoor, 1 outdoor
                    createField(ref myConnection, "Room", "capacity", "Long");

                    createField(ref myConnection, "Room", "Flags1", "Long");
                    createField(ref myConnection, "Room", "Flags2", "Long");

                    createField(ref myConnection, "Room", "logoID", "Long");
                    createField(ref myConnection, "Room", "logo", "Text(255)");
                    createField(ref myConnection, "Room", "mid", "Long");
                    createField(ref myConnection, "Room", "order", "Long");

                    createField(ref myConnection, "Room", "Param1", "Memo");
                    createField(ref myConnection, "Room", "Param2", "Memo");
                    createField(ref myConnection, "Room", "Param3", "Memo");
                    createField(ref myConnection, "Room", "Param4", "Memo");
                    createField(ref myConnection, "Room", "Param5", "Memo");

                    // TVT10 user levels
                    createField(ref myConnection, "MediaItems", "masterLevel", "Long");
                    // The masterLevel columns added to MediaItems just above and to ScheduleLevels
                    // below are the ones updateMILElt and updateSLLElt write into. On a file not
                    // yet upgraded, those updates fail and are only logged.
                    createField(ref myConnection, "users", "headLevelDesigns", "Long");
                    createField(ref myConnection, "users", "headLevelVideos", "Long");
                    createField(ref myConnection, "users", "headLevelTemplates", "Long");
                    createField(ref myConnection, "users", "headLevelDatabase", "Long");
                    createField(ref myConnection, "users", "headLevelTemplates1b", "Long");
                    createField(ref myConnection, "users", "headLevel", "Long");
                    createField(ref myConnection, "ScheduleLevels", "masterLevel", "Long");
                    createField(ref myConnection, "users", "bookingConfigurationNum", "Long");

                    // The version is written only after every step above has run. No WHERE
                    // clause, so every row of databaseVersion gets the new number.
                    mySQL = "UPDATE databaseVersion SET databaseVersion.[version]=" + DB_VERSION.ToString() + ";";
                    // If any createTable above threw, control is already in the catch and this
                    // line is never reached. The stored version then stays low, and the next call
                    // runs the whole list again.
                    myCommand = new OleDbCommand(mySQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }







            }
            catch (System.Exception e)
            {
                // Failures are only logged, so the caller gets no signal. The connection it passed
                // in stays open for it to close.
                TVT.AjouteDebug("updateDatabaseDefinition error:" + e.Message);
            }
        }




        /// <summary>
        /// Deletes dated backups from the backups folder under databasePath, keeping only the
        /// oldest one found in the checked window. It looks for names built from dbName, a
        /// yyyy-MM-dd date and the extension TVT.extDB, for each day from three to thirty days
        /// before now. Backups newer than three days or older than thirty are never examined.
        /// </summary>
        public void cleanBackupDatabase(string databasePath, string databaseName)
        {
            try
            {
                // Filled in the order the loop checks the days, so index 0 holds the most recent
                // date found and the last entry the oldest.
                System.Collections.Generic.List<string> BAKFiles = new System.Collections.Generic.List<string>();

                DateTime dt = DateTime.Now;

                // dbName is the part of databaseName before its last dot, for instance base for
                // base.mdb. With no dot, n is -1, Substring(0, -1) throws
                // ArgumentOutOfRangeException, and the catch below logs it without deleting
                // anything.
                int n = databaseName.LastIndexOf(".");
                string ext = databaseName.Substring(n + 1);
                string dbName = databaseName.Substring(0, n);

                // Starting two days back and subtracting a day before the first check makes three
                // days ago the first date examined. The 28 passes then reach thirty days ago.
                TimeSpan ts = new TimeSpan(2, 0, 0, 0, 0);
                dt = dt.Subtract(ts);

                for (int i = 0; i < 28; i++)
                {
                    ts = new TimeSpan(1, 0, 0, 0, 0);
                    dt = dt.Subtract(ts);

                    // For dbName base, each candidate is databasePath\backups\base-yyyy-MM-dd plus
                    // a dot and TVT.extDB. The date follows the local clock read from
                    // DateTime.Now.
                    string bakName = dbName + "-" + dt.ToString("yyyy-MM-dd") + '.' + TVT.extDB;
                    string fname2 = databasePath + @"\backups\" + bakName;
                    if (TVT.isFileExist(fname2))
                    {
                        BAKFiles.Add(fname2);
                    }

                }

                // With zero or one file there is nothing to delete. Backups found 3, 10 and 25
                // days back give a list ordered 3, 10, 25; the loop deletes the 3- and 10-day
                // files and keeps the 25-day one.
                if (BAKFiles.Count > 1)
                {
                    // Stops one short of the end so the last, oldest entry survives.
                    for (int i = 0; i < BAKFiles.Count - 1; i++)
                    {
                        System.IO.File.Delete(BAKFiles[i]);
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failed delete ends the loop at that file and leaves the rest of the list in
                // place; the error is logged and not rethrown.
                TVT.AjouteDebug("backupDatabase error:" + e.Message);
            }


        }






    }
}
