/*
 * Reads and writes scheduled jobs, languages, user groups and schedules in a SQL Server database
 * for the partial class TVToolsLocalDatabase. Each public method except ScheduledJobsDelete1SQL
 * opens its own SqlConnection, mostly on myConnectionStringRead for queries and on
 * myConnectionString for writes, and closes and disposes it in a finally block.
 * ScheduledJobsDelete1SQL instead runs on a connection the caller has already opened. Failures do
 * not propagate: most methods store the exception message in the shared error field, log it
 * through AjouteDebugSQL and return what they had built so far. Rows are mapped by column position
 * from SELECT *, so table column order is part of the contract, and chercheSemaineSQL builds a
 * per-day schedule list by calling trouveScheduleSQL and readAllSElementOfScheduleSQL over one
 * open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        //UPDATEUPDATE ScheduledJobs
        // **********************************************************************
        // ***********   ROUTINES FOR SQL ************************************
        // **********************************************************************

        public List<ScheduledJobs> getScheduledJobsListSQL(int company_ID)
        {
            // The caller always gets a list, never null; after an exception it holds the jobs read
            // before the failure.
            List<ScheduledJobs> ldi = new List<ScheduledJobs>();
            SqlConnection myConnection = null;
            try
            {
                // Reads go through myConnectionStringRead, while the insert, update and delete
                // methods below use myConnectionString.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQLq;
                    // Only jobs of the given company are returned, sorted by name; with no match
                    // the loop never runs and an empty list comes back.
                    mySQLq = "SELECT * FROM scheduledJobs WHERE ((scheduledJobs.company_ID)=@company_ID) ORDER BY scheduledJobs.name;";
                    SqlCommand myCmd = new SqlCommand(mySQLq);
                    myCmd.Connection = myConnection;
                    // The company id is bound as a typed Int parameter rather than spliced into
                    // the SQL text, so its value cannot change the statement.
                    myCmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        ScheduledJobs ldii = new ScheduledJobs();
                        // SELECT * is read by ordinal, so columns 0 to 15 must be, in order,
                        // compteur, company_ID, level, name, type, recurType, recurInterval, the
                        // four dates and Param1 to Param5. A NULL column leaves the matching field
                        // at whatever value a new ScheduledJobs already holds.
                        if (!dr.IsDBNull(0)) ldii.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) ldii.company_ID = dr.GetInt32(1);
                        if (!dr.IsDBNull(2)) ldii.level = dr.GetInt32(2);
                        if (!dr.IsDBNull(3)) ldii.name = dr.GetString(3);
                        if (!dr.IsDBNull(4)) ldii.type = dr.GetInt32(4);
                        if (!dr.IsDBNull(5)) ldii.recurType = dr.GetInt32(5);
                        if (!dr.IsDBNull(6)) ldii.recurInterval = dr.GetInt32(6);
                        if (!dr.IsDBNull(7)) ldii.beginDate = dr.GetDateTime(7);
                        if (!dr.IsDBNull(8)) ldii.endDate = dr.GetDateTime(8);
                        if (!dr.IsDBNull(9)) ldii.jobDate = dr.GetDateTime(9);
                        if (!dr.IsDBNull(10)) ldii.lastExecuted = dr.GetDateTime(10);
                        if (!dr.IsDBNull(11)) ldii.Param1 = dr.GetString(11);
                        if (!dr.IsDBNull(12)) ldii.Param2 = dr.GetString(12);
                        if (!dr.IsDBNull(13)) ldii.Param3 = dr.GetString(13);
                        if (!dr.IsDBNull(14)) ldii.Param4 = dr.GetString(14);
                        if (!dr.IsDBNull(15)) ldii.Param5 = dr.GetString(15);
                        ldi.Add(ldii);
                    }
                    // If an exception is thrown while reading, these lines are skipped and only
                    // the connection is released in the finally block.
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                }
            }
            catch (Exception ee)
            {
                // Exceptions are swallowed: the message goes into the shared error field, which
                // later failing calls overwrite, and into the debug log.
                error = ee.Message;
                AjouteDebugSQL("getScheduledJobsListCE: error:" + error);
            }
            finally
            {
                // The connection is closed only if Open succeeded, then disposed in every case,
                // including after a caught exception.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // A query with no match and a failed query both return an empty list; only the error
            // field tells them apart, and only if the caller cleared it beforehand.
            return ldi;
        }


        /// <summary>
        /// Overwrites every editable column of the job row whose compteur equals user.compteur;
        /// company_ID is not part of the SET list, so a job cannot move to another company through
        /// this method.
        /// </summary>
        public void ScheduledJobsUpdateSQL(ScheduledJobs user)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Null dates are replaced before binding, so this method never writes NULL
                    // into the date columns: a job with no endDate is stored with 1 January 2040,
                    // and missing beginDate, jobDate or lastExecuted with 1 January 2000. A later
                    // getScheduledJobsListSQL returns those dates, not null.
                    DateTime maDate1 = user.beginDate ?? new DateTime(2000, 1, 1);
                    DateTime maDate2 = user.endDate ?? new DateTime(2040, 1, 1);
                    DateTime maDate3 = user.jobDate ?? new DateTime(2000, 1, 1);
                    DateTime maDate4 = user.lastExecuted ?? new DateTime(2000, 1, 1);
                    string mySQL = "UPDATE scheduledJobs SET scheduledJobs.[name]=@name,scheduledJobs.[level]=@level,scheduledJobs.[type]=@type,scheduledJobs.[recurType]=@recurType,scheduledJobs.[recurInterval]=@recurInterval,scheduledJobs.[beginDate]=@maDate1,scheduledJobs.[endDate]=@maDate2,scheduledJobs.[jobDate]=@maDate3,scheduledJobs.[lastExecuted]=@maDate4,scheduledJobs.[Param1]=@Param1,scheduledJobs.[Param2]=@Param2,scheduledJobs.[Param3]=@Param3,scheduledJobs.[Param4]=@Param4,scheduledJobs.[Param5]=@Param5 WHERE ((scheduledJobs.compteur)=@compteur);";
                    SqlCommand myCmd = new SqlCommand(mySQL);
                    // Null strings are sent as empty strings, so after a save a null name or
                    // ParamN reads back as an empty string rather than null.
                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    myCmd.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                    myCmd.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    myCmd.Parameters.Add("@recurType", SqlDbType.Int).Value = user.recurType;
                    myCmd.Parameters.Add("@recurInterval", SqlDbType.Int).Value = user.recurInterval;
                    myCmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = maDate1;
                    myCmd.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = maDate2;
                    myCmd.Parameters.Add("@maDate3", SqlDbType.DateTime).Value = maDate3;
                    myCmd.Parameters.Add("@maDate4", SqlDbType.DateTime).Value = maDate4;
                    // A size of -1 declares the parameter as nvarchar(max), so Param1 to Param5
                    // are not limited to a fixed length, unlike name, which is declared with 255.
                    myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    // compteur is the key for the WHERE clause; SqlCommand binds parameters by
                    // name, so adding it last does not matter.
                    myCmd.Parameters.Add("@compteur", SqlDbType.Int).Value = user.compteur;
                    myCmd.Connection = myConnection;
                    // The affected-row count is ignored, so updating a compteur that matches no
                    // row looks to the caller exactly like a successful save.
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception ee)
            {
                error = ee.Message;
                AjouteDebugSQL("ScheduledJobsUpdate: error: " + error);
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
        /// Deletes on a connection the caller has opened and still owns: the method neither opens
        /// nor closes it and has no try block, so SQL errors reach the caller. An id of 0 deletes
        /// every row of scheduledJobs, for every company.
        /// </summary>
        public void ScheduledJobsDelete1SQL(ref SqlConnection myConnection, int id)
        {
            string mySQL;
            if (id == 0)
                mySQL = "DELETE FROM scheduledJobs;";
            else
                mySQL = "DELETE FROM scheduledJobs WHERE (((scheduledJobs.Compteur)=@id));";
            SqlCommand myCmd = new SqlCommand(mySQL);
            myCmd.Connection = myConnection;
            // @id is bound only for the filtered statement, because the delete-all text has no
            // placeholder.
            if (id != 0) myCmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            myCmd.ExecuteNonQuery();
            myCmd.Dispose();
        }


        /// <summary>
        /// Wraps ScheduledJobsDelete1SQL with its own write connection, so passing 0 here also
        /// clears the whole table.
        /// </summary>
        public void ScheduledJobsDeleteSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduledJobsDelete1SQL(ref myConnection, id);
                }
            }
            catch (Exception ee)
            {
                // Errors here are stored in error but not passed to AjouteDebugSQL.
                error = ee.Message;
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
        /// Inserts a job for company_ID with the same null replacements as ScheduledJobsUpdateSQL,
        /// then stores the new identity in user.compteur so the object can later be updated or
        /// deleted by key. The company id comes from the argument, not from user.company_ID.
        /// </summary>
        public void ScheduledJobsAddSQL(ScheduledJobs user, int company_ID)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // Same defaults as the update: a job added with only beginDate set stores
                    // jobDate and lastExecuted as 1 January 2000 and endDate as 1 January 2040.
                    DateTime maDate1 = user.beginDate ?? new DateTime(2000, 1, 1);
                    DateTime maDate2 = user.endDate ?? new DateTime(2040, 1, 1);
                    DateTime maDate3 = user.jobDate ?? new DateTime(2000, 1, 1);
                    DateTime maDate4 = user.lastExecuted ?? new DateTime(2000, 1, 1);
                    string mySQL = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (@company_ID,@level,@name,@type,@recurType,@recurInterval,@maDate1,@maDate2,@maDate3,@maDate4,@Param1,@Param2,@Param3,@Param4,@Param5);";
                    // The log entry is written before the insert runs, so it appears even when the
                    // insert then fails.
                    AjouteDebugSQL("ScheduledJobsAdd:" + user.name);
                    SqlCommand myCmd = new SqlCommand(mySQL);
                    myCmd.Parameters.Add("@company_ID", SqlDbType.Int).Value = company_ID;
                    myCmd.Parameters.Add("@level", SqlDbType.Int).Value = user.level;
                    myCmd.Parameters.Add("@type", SqlDbType.Int).Value = user.type;
                    myCmd.Parameters.Add("@recurType", SqlDbType.Int).Value = user.recurType;
                    myCmd.Parameters.Add("@recurInterval", SqlDbType.Int).Value = user.recurInterval;
                    myCmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = maDate1;
                    myCmd.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = maDate2;
                    myCmd.Parameters.Add("@maDate3", SqlDbType.DateTime).Value = maDate3;
                    myCmd.Parameters.Add("@maDate4", SqlDbType.DateTime).Value = maDate4;
                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    myCmd.Parameters.Add("@Param1", SqlDbType.NVarChar, -1).Value = user.Param1 ?? "";
                    myCmd.Parameters.Add("@Param2", SqlDbType.NVarChar, -1).Value = user.Param2 ?? "";
                    myCmd.Parameters.Add("@Param3", SqlDbType.NVarChar, -1).Value = user.Param3 ?? "";
                    myCmd.Parameters.Add("@Param4", SqlDbType.NVarChar, -1).Value = user.Param4 ?? "";
                    myCmd.Parameters.Add("@Param5", SqlDbType.NVarChar, -1).Value = user.Param5 ?? "";
                    myCmd.Connection = myConnection;
                    // If the insert throws, the identity query below is skipped and user.compteur
                    // keeps its previous value.
                    myCmd.ExecuteNonQuery();
                    // Puis reprend l'Index qu'on vient d'insérer :
                    mySQL = "Select @@Identity";
                    // The same command, and so the same connection and session, must be reused
                    // because @@Identity returns the last identity value generated in the current
                    // session; it has to run before the connection is closed.
                    myCmd.CommandText = mySQL;
                    // ExecuteScalar returns the identity as a numeric object, which
                    // Convert.ToInt32 turns into the int key; if the insert generated 57,
                    // user.compteur becomes 57.
                    user.compteur = Convert.ToInt32(myCmd.ExecuteScalar());
                    myCmd.Dispose();
                }
            }
            catch (Exception ee)
            {
                error = ee.Message;
                AjouteDebugSQL("ScheduledJobsAdd: error: " + error);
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

        //UPDATEUPDATE TELREVEXLangue
        // **********************************************************************
        // ***********   ROUTINES FOR SQL    **********************************
        // **********************************************************************

        public List<TELREVEXLangue> getTELREVEXLangueSQL()
        {
            // Always non-null; after an exception it holds the languages read before the failure,
            // or the seeded entry.
            List<TELREVEXLangue> ldi = new List<TELREVEXLangue>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQLq;
                    // Languages are ordered by the order1 column, which the loop reads from
                    // ordinal 5 into the order field.
                    mySQLq = "SELECT * FROM Languages ORDER BY Languages.order1;";
                    SqlCommand myCmd = new SqlCommand(mySQLq);
                    myCmd.Connection = myConnection;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        TELREVEXLangue ldii = new TELREVEXLangue();
                        // Ordinals 0 to 5 must be compteur, name, extension, Default, filename and
                        // order1, in that order, since SELECT * is mapped by position.
                        if (!dr.IsDBNull(0)) ldii.compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) ldii.name = dr.GetString(1);
                        if (!dr.IsDBNull(2)) ldii.extension = dr.GetString(2);
                        if (!dr.IsDBNull(3)) ldii.Default = dr.GetInt32(3);
                        if (!dr.IsDBNull(4)) ldii.filename = dr.GetString(4);
                        if (!dr.IsDBNull(5)) ldii.order = dr.GetInt32(5);
                        ldi.Add(ldii);
                    }
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                    // An empty Languages table is seeded with one row, so without an error the
                    // caller always gets at least one language. The read connection is closed
                    // first because the insert goes through the write connection string, and the
                    // variable is reused so the finally block releases the new connection.
                    if (ldi.Count == 0)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();

                        myConnection = new SqlConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            // Only name, extension and filename are supplied; Default and order1
                            // get whatever the table defines for an omitted column.
                            mySQLq = "INSERT INTO Languages([name],[extension],[filename]) VALUES (";
                            mySQLq += "@name,";
                            mySQLq += "@extension,";
                            mySQLq += "@filename);";
                            myCmd = new SqlCommand(mySQLq);
                            myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 50).Value = "Français";
                            myCmd.Parameters.Add("@extension", SqlDbType.NVarChar, 50).Value = "FR";
                            myCmd.Parameters.Add("@filename", SqlDbType.NVarChar, 50).Value = "France.png";
                            myCmd.Connection = myConnection;
                            myCmd.ExecuteNonQuery();
                            // The seeded entry is built by hand rather than read back: its
                            // compteur comes from @@Identity on the same connection, and the other
                            // fields repeat the inserted values.
                            mySQLq = "Select @@Identity";
                            myCmd.CommandText = mySQLq;
                            TELREVEXLangue xd = new TELREVEXLangue();
                            xd.compteur = Convert.ToInt32(myCmd.ExecuteScalar());
                            xd.name = "Français";
                            xd.extension = "FR";
                            xd.filename = "France.png";
                            // Only compteur, name, extension and filename are set on this entry;
                            // Default and order keep the values a new TELREVEXLangue starts with.
                            ldi.Add(xd);
                            myCmd.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If the seeding insert fails, the list stays empty and the message is logged.
                error = ex.Message;
                AjouteDebugSQL("getTELREVEXLangueCE: error:" + error);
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
            return ldi;
        }

        /// <summary>
        /// Saves a language list in one pass: entries with compteur 0 are inserted, all others are
        /// updated by compteur, then every entry in ldiD is deleted by compteur. Returns true when
        /// at least one insert completed.
        /// </summary>
        public bool TELREVEXLangueUpdateAllSQL(HeadTELREVEXLangue langues)
        {
            bool Nouveau = false;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // A null ldi skips straight to the deletions.
                    if (langues.ldi != null)
                        if (langues.ldi.Count > 0)
                        {
                            for (int i = 0; i < langues.ldi.Count; i++)
                            {
                                TELREVEXLangue langue = langues.ldi[i];
                                // compteur 0 marks an entry not yet stored; any other value is
                                // treated as an existing key, and if no row has it the UPDATE
                                // changes nothing without reporting it.
                                if (langue.compteur == 0)
                                {
                                    string mySQL = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (@default,@order,@name,@extension,@filename);";
                                    SqlCommand myCmd = new SqlCommand(mySQL);
                                    myCmd.Parameters.Add("@default", SqlDbType.Int).Value = langue.Default;
                                    myCmd.Parameters.Add("@order", SqlDbType.Int).Value = langue.order;
                                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = langue.name ?? "";
                                    myCmd.Parameters.Add("@extension", SqlDbType.NVarChar, 255).Value = langue.extension ?? "";
                                    myCmd.Parameters.Add("@filename", SqlDbType.NVarChar, 255).Value = langue.filename ?? "";
                                    myCmd.Connection = myConnection;
                                    myCmd.ExecuteNonQuery();
                                    mySQL = "Select @@Identity";
                                    myCmd.CommandText = mySQL;
                                    // The @@Identity value, read on the same connection right
                                    // after the insert, is stored in langue.compteur.
                                    langue.compteur = Convert.ToInt32(myCmd.ExecuteScalar());
                                    myCmd.Dispose();
                                    // Nouveau is set only after the identity was read, so it stays
                                    // false if the first insert fails.
                                    Nouveau = true;
                                }
                                else
                                {
                                    // The update rewrites all five editable columns, including
                                    // Default and order1, from the entry's current values.
                                    string mySQL = "UPDATE Languages SET Languages.[name]=@name,Languages.[Default]=@Default,Languages.[order1]=@order1,Languages.[extension]=@extension,Languages.[filename]=@filename WHERE ((Languages.Compteur)=@Compteur);";
                                    SqlCommand myCmd = new SqlCommand(mySQL);
                                    myCmd.Parameters.Add("@name", SqlDbType.NVarChar, 255).Value = langue.name ?? "";
                                    myCmd.Parameters.Add("@Default", SqlDbType.Int).Value = langue.Default;
                                    myCmd.Parameters.Add("@order1", SqlDbType.Int).Value = langue.order;
                                    myCmd.Parameters.Add("@extension", SqlDbType.NVarChar, -1).Value = langue.extension ?? "";
                                    myCmd.Parameters.Add("@filename", SqlDbType.NVarChar, -1).Value = langue.filename ?? "";

                                    myCmd.Parameters.Add("@Compteur", SqlDbType.Int).Value = langue.compteur;
                                    myCmd.Connection = myConnection;
                                    myCmd.ExecuteNonQuery();
                                    myCmd.Dispose();
                                }
                            }
                        }

                    // Deletions run after all inserts and updates, on the same connection, and use
                    // only the compteur of each ldiD entry.
                    if (langues.ldiD != null)
                        if (langues.ldiD.Count > 0)
                        {
                            for (int i = 0; i < langues.ldiD.Count; i++)
                            {
                                TELREVEXLangue langue = langues.ldiD[i];
                                string mySQL = "DELETE FROM Languages WHERE (((Languages.compteur)=@compteur));";
                                SqlCommand myCmd = new SqlCommand(mySQL);
                                myCmd.Connection = myConnection;
                                myCmd.Parameters.Add("@compteur", SqlDbType.Int).Value = langue.compteur;
                                myCmd.ExecuteNonQuery();
                                myCmd.Dispose();
                            }
                        }
                }
            }
            catch (Exception ee)
            {
                // No transaction wraps these statements: if one throws, those already executed
                // stay applied, the rest are skipped, and Nouveau is returned as it stood at that
                // point.
                error = ee.Message;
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
            // False also when ldi was null or empty or every entry already had a key.
            return Nouveau;
        }


        //UPDATEUPDATE TVTUES

        // **********************************************************************
        // ***********   ROUTINES FOR SQLE **********************************
        // **********************************************************************

        public List<TELREVEXUserGroup> getTELREVEXUserGroupListSQL()
        {
            // Returned even on error, holding the groups read before the failure.
            List<TELREVEXUserGroup> ldi = new List<TELREVEXUserGroup>();
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQLq;
                    // All groups are returned sorted by name, and each row is read by column
                    // position.
                    mySQLq = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";
                    SqlCommand myCmd = new SqlCommand(mySQLq);
                    myCmd.Connection = myConnection;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        TELREVEXUserGroup ldii = new TELREVEXUserGroup();
                        // Ordinals 0 to 3 are Compteur, Name, description and log; the right flags
                        // start at ordinal 4.
                        if (!dr.IsDBNull(0)) ldii.Compteur = dr.GetInt32(0);
                        if (!dr.IsDBNull(1)) ldii.Name = dr.GetString(1);
                        if (!dr.IsDBNull(2)) ldii.description = dr.GetString(2);
                        if (!dr.IsDBNull(3)) ldii.log = dr.GetInt32(3);
                        int j = 0;
                        // Ordinals 4 to 42 fill Rights[1] to Rights[39]; Rights[0] is never set
                        // here. The first NULL flag stops the loop, so it and every later flag
                        // keep the values Rights already held: a NULL at ordinal 10 leaves
                        // Rights[7] onward untouched.
                        for (j = 1; j < 40; j++)
                        {
                            if (!dr.IsDBNull(3 + j)) ldii.Rights[j] = dr.GetBoolean(3 + j);
                            else
                                break;
                        }
                        ldi.Add(ldii);
                    }
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                }
            }
            catch (Exception ee)
            {
                error = ee.Message;
                AjouteDebugSQL("getTELREVEXUserGroupListCE: error:" + error);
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
            return ldi;
        }


        //UPDATEUPDATE Schedules
        // **********************************************************************
        // ***********   ROUTINES FOR SQLE *************************
        // **********************************************************************

        // ChercheSemaine mode=0 semaine, mode=1 1 jour, mode=2 7 Jours
        public List<Schedule> chercheSemaineSQL(DateTime debutJournee, int levelID, int dayNumber, int mode)
        {
            SqlConnection myConnection = null;
            // Holds one entry per requested day in modes 0 and 2, with null for a day that has no
            // schedule; a mode other than 0, 1 or 2 leaves it empty.
            List<Schedule> Semaine = new List<Schedule>();
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    // One connection is opened for the whole lookup and passed by reference to
                    // trouveScheduleSQL and readAllSElementOfScheduleSQL, so every day is queried
                    // on it.
                    myConnection.Open();
                    // Mode 0 follows real calendar dates from debutJournee, mode 1 repeats one
                    // schedule found under a fixed key, and mode 2 walks the seven weekday keys of
                    // February 1900.
                    switch (mode)
                    {
                        case 0: // Semaine
                            for (int i = 0; i < dayNumber; i++)
                            {
                                // Day i is debutJournee plus i whole days; adding TicksPerDay
                                // keeps the time of day. A Wednesday start with dayNumber 3 gives
                                // Wednesday, Thursday and Friday.
                                long ticks = debutJournee.Ticks;
                                ticks = ticks + i * TimeSpan.TicksPerDay;
                                DateTime dt = new DateTime(ticks);
                                int dayOfWeek = (int)dt.DayOfWeek;
                                // DayOfWeek counts Sunday as 0; this shifts it so Monday is 0 and
                                // Sunday is 6: Sunday 0 becomes 6, Wednesday 3 becomes 2.
                                if (dayOfWeek == 0) dayOfWeek = 6; else dayOfWeek--;
                                // The lookup gets the date, the Monday-based day index and the
                                // level on the shared connection; a null result becomes a null day
                                // in the list.
                                Schedule H = trouveScheduleSQL(ref myConnection, dt, dayOfWeek, levelID);
                                if (H != null)
                                {
                                    // When a schedule with the same CompteurS was already found
                                    // for an earlier day, H is marked with STypeTrouve 4 and
                                    // TrouveCompteurS set to that earlier index, and the search
                                    // stops at the first match. If Monday at index 0 and Tuesday
                                    // share CompteurS 12, Tuesday gets TrouveCompteurS 0.
                                    int trouve = 0;
                                    if (Semaine.Count > 0)
                                    {
                                        for (int j = 0; j < Semaine.Count; j++)
                                        {
                                            if (Semaine[j] != null && H.CompteurS == Semaine[j].CompteurS)
                                            {
                                                H.STypeTrouve = 4;
                                                H.TrouveCompteurS = j;
                                                trouve = 1;
                                                break;
                                            }
                                        }
                                    }
                                    // Only the first occurrence of a schedule is passed to
                                    // readAllSElementOfScheduleSQL; repeats carry just the index
                                    // of that first entry.
                                    if (trouve == 0)
                                    {
                                        readAllSElementOfScheduleSQL(ref myConnection, H);
                                    }

                                    // H is appended whether or not it repeats an earlier schedule,
                                    // so index i of Semaine always corresponds to day i.
                                    Semaine.Add(H);
                                }
                                else
                                {
                                    Semaine.Add(null);
                                }
                            }
                            break;

                        case 1: // 1 Jour
                            {
                                // Mode 1 ignores debutJournee and does one lookup with the fixed
                                // date 1 January 1900 and day index -2. It adds at least one entry
                                // even when dayNumber is 0 or less, because the first Add runs
                                // before any loop.
                                DateTime dt1 = new DateTime(1900, 1, 1);
                                Schedule H = trouveScheduleSQL(ref myConnection, dt1, -2, levelID);
                                if (H != null)
                                {
                                    readAllSElementOfScheduleSQL(ref myConnection, H);
                                    Semaine.Add(H);
                                    // Every further day gets a copySchedule copy marked
                                    // STypeTrouve 4 with TrouveCompteurS 0, pointing back to the
                                    // first entry, so readAllSElementOfScheduleSQL runs only once;
                                    // with dayNumber 3 the list is H, copy, copy.
                                    if (dayNumber > 1)
                                    {
                                        for (int i = 1; i < dayNumber; i++)
                                        {
                                            Schedule H1 = H.copySchedule();
                                            H1.STypeTrouve = 4;
                                            H1.TrouveCompteurS = 0;
                                            Semaine.Add(H1);
                                        }
                                    }
                                }
                                else
                                {
                                    // In mode 1, a missing schedule yields one null entry per day.
                                    Semaine.Add(null);
                                    for (int i = 1; i < dayNumber; i++) Semaine.Add(null);
                                }
                            }
                            break;
                        case 2: // 7 jours
                            {
                                // A debutJournee that is none of the seven keys below leaves the
                                // start index at 0, the 1 February 1900 key.
                                int mementoIdx = 0;
                                if (debutJournee == new DateTime(1900, 2, 1)) mementoIdx = 0; // IDX LUN
                                if (debutJournee == new DateTime(1900, 2, 2)) mementoIdx = 1; // IDX MAR
                                if (debutJournee == new DateTime(1900, 2, 3)) mementoIdx = 2; // IDX MERC
                                if (debutJournee == new DateTime(1900, 2, 4)) mementoIdx = 3; // IDX JEUDI
                                if (debutJournee == new DateTime(1900, 2, 5)) mementoIdx = 4; // IDX VENDREDI
                                if (debutJournee == new DateTime(1900, 2, 6)) mementoIdx = 5; // IDX SAMEDI
                                if (debutJournee == new DateTime(1900, 2, 7)) mementoIdx = 6; // IDX DIMANCHE
                                for (int i = 0; i < dayNumber; i++)
                                {
                                    // Keys wrap around modulo 7: starting at 3 February 1900 with
                                    // dayNumber 7 gives indexes 2, 3, 4, 5, 6, 0, 1, which is 3 to
                                    // 7 February and then 1 and 2 February. With dayNumber above 7
                                    // the keys repeat, and those repeats are caught by the
                                    // CompteurS check below.
                                    int ii = (mementoIdx + i) % 7;
                                    DateTime dt1 = new DateTime(1900, 2, ii + 1);
                                    Schedule H = trouveScheduleSQL(ref myConnection, dt1, -2, levelID);
                                    if (H != null)
                                    {
                                        // Same repeat detection as in mode 0: an already present
                                        // CompteurS marks the entry with STypeTrouve 4 and the
                                        // earlier index instead of reading its elements again.
                                        int trouve = 0;
                                        if (Semaine.Count > 0)
                                        {
                                            for (int j = 0; j < Semaine.Count; j++)
                                            {
                                                if (Semaine[j] != null && H.CompteurS == Semaine[j].CompteurS)
                                                {
                                                    H.STypeTrouve = 4;
                                                    H.TrouveCompteurS = j;
                                                    trouve = 1;
                                                    break;
                                                }
                                            }
                                        }
                                        if (trouve == 0)
                                        {
                                            readAllSElementOfScheduleSQL(ref myConnection, H);
                                        }

                                        Semaine.Add(H);
                                    }
                                    else
                                    {
                                        Semaine.Add(null);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the list keeps the days already added, so it can be shorter than
                // dayNumber.
                error = e.Message;
                AjouteDebugSQL("dans ChercheSemaine Error:" + error);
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
            return Semaine;
        }


        // Ici on change le schedule hyper important, tous les Jours doivent tourner dans l'ordre, en alternance un par un Lundi. Mardi, etc, a toutes les sauvegardes cela donne un numero different.
        public void modifieScheduleDemoSQL(int id)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQL;
                    // Uses the local current date; DayOfWeek counts Sunday as 0, which is moved to
                    // 7 so Monday to Sunday become 1 to 7.
                    DateTime date1 = DateTime.Now;
                    int numeroJour = (int)date1.DayOfWeek;
                    if (numeroJour == 0) numeroJour = 7;
                    // The day number becomes a day of February 1900, the same keys
                    // chercheSemaineSQL mode 2 looks up: on a Wednesday, DayOfWeek 3 gives 3
                    // February 1900, and on a Sunday 7 February 1900.
                    date1 = new DateTime(1900, 2, numeroJour);
                    // Only SDay changes; if no schedule has CompteurS id, no row is affected and
                    // nothing is reported.
                    mySQL = "UPDATE Schedules SET Schedules.[SDay]=@maDate WHERE ((Schedules.CompteurS)=@compteurS);";
                    SqlCommand myCmd = new SqlCommand(mySQL);
                    myCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = date1;
                    myCmd.Parameters.Add("@compteurS", SqlDbType.Int).Value = id;
                    myCmd.Connection = myConnection;
                    myCmd.ExecuteNonQuery();
                    myCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("modifieScheduleDemo:" + error);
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

        // mais vu que c est le seul endroit ou on cherche il est plus sage de regrouper les deux
        public int trouveSiScheduleExisteSQL(DateTime date1, int levelID, bool mustDelete)
        {
            // Stays 0 when no schedule matches, so 0 means not found; it also stays 0 after an
            // error before the read.
            int result = 0;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQL;
                    // SDay must equal date1 exactly, time of day included, at the given level;
                    // only the first row returned is used.
                    mySQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=@levelID) );";
                    SqlCommand myCmd = new SqlCommand(mySQL);
                    myCmd.Connection = myConnection;
                    myCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = date1;
                    myCmd.Parameters.Add("@levelID", SqlDbType.Int).Value = levelID;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        // The CompteurS of the schedule readScheduleSQL maps from the current row
                        // becomes the result, as long as it is not null.
                        Schedule dashb = readScheduleSQL(dr);
                        if (dashb != null)
                        {
                            result = dashb.CompteurS;
                        }
                    }
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                    // With mustDelete set, the found schedule is removed through
                    // detruitScheduleSQL on a write connection. The read connection is closed and
                    // disposed first and the variable is reused, so the finally block releases the
                    // new connection.
                    if (mustDelete && result != 0)
                    {
                        if (myConnection.State == ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();

                        myConnection = new SqlConnection(myConnectionString);
                        myConnection.Open();
                        detruitScheduleSQL(ref myConnection, result, 0, 0);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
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
            // The id is returned even after a deletion, and also when detruitScheduleSQL throws,
            // in which case the message is in error.
            return result;
        }

        /// <summary>
        /// Reads one schedule without calling readAllSElementOfScheduleSQL: mode 1 looks it up by
        /// CompteurS, any other mode treats scheduleID as an SLevel and takes the first row at that
        /// level. Returns null when nothing matches or on error.
        /// </summary>
        public Schedule getScheduleSQL(int scheduleID, int mode)
        {
            Schedule schedule = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQL;
                    mySQL = "SELECT TOP 1 Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@scheduleID);";
                    if (mode == 1)
                    {
                        mySQL = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.CompteurS)=@scheduleID);";
                    }
                    SqlCommand myCmd = new SqlCommand(mySQL);
                    myCmd.Connection = myConnection;
                    myCmd.Parameters.Add("@scheduleID", SqlDbType.Int).Value = scheduleID;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    // Only the first row is read and mapped.
                    if (dr.Read())
                    {
                        schedule = readScheduleSQL(dr);
                    }
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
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
            return schedule;
        }

        /// <summary>
        /// Returns every schedule of the given level ordered by SDay, each as returned by
        /// readScheduleSQL, without calling readAllSElementOfScheduleSQL; on error the schedules
        /// read so far are returned.
        /// </summary>
        public List<Schedule> getAllSchedulesSQL(int scheduleLevel)
        {
            List<Schedule> schedules = new List<Schedule>();
            Schedule schedule = null;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string mySQL;
                    mySQL = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel) ORDER BY Schedules.SDay;";
                    SqlCommand myCmd = new SqlCommand(mySQL);
                    myCmd.Connection = myConnection;
                    myCmd.Parameters.Add("@SLevel", SqlDbType.Int).Value = scheduleLevel;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    while (dr.Read())
                    {
                        schedule = readScheduleSQL(dr);
                        schedules.Add(schedule);
                    }
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveSiScheduleExisteCE error=" + error.ToString());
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
            return schedules;
        }
        /// <summary>
        /// Opens its own connection and delegates to the overload that takes a connection by
        /// reference. It uses myConnectionString, not the read string, and on failure logs the
        /// message but leaves error unchanged and returns null.
        /// </summary>
        public Schedule trouveScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            Schedule result = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    result = trouveScheduleSQL(ref myConnection, curDate, numeroJour, levelID);
                }
            }
            catch (Exception e1)
            {
                AjouteDebugSQL("trouveScheduleSQ error: " + e1.Message);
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

        // Sans chercher de default a difference du trouveScheduleSQL Return NULL on this day
        public Schedule trouveExactScheduleSQL(DateTime curDate, int numeroJour, int levelID)
        {
            string mySQLq;
            Schedule result = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    // SDay must equal curDate exactly, time of day included, at the given level;
                    // if no row matches, the result stays null.
                    mySQLq = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=@levelID) ) ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCmd = new SqlCommand(mySQLq);
                    myCmd.Connection = myConnection;
                    myCmd.Parameters.Add("@maDate", SqlDbType.DateTime).Value = curDate;
                    myCmd.Parameters.Add("@levelID", SqlDbType.Int).Value = levelID;
                    SqlDataReader dr = myCmd.ExecuteReader();
                    if (dr.Read())
                    {
                        result = readScheduleSQL(dr);
                    }
                    dr.Close();
                    dr.Dispose();
                    myCmd.Dispose();
                    // A matching row with SDefaultSchedule not 0 is discarded, so the date is
                    // reported as having no schedule; only a non-default match has
                    // readAllSElementOfScheduleSQL run on the same open connection.
                    if (result != null)
                    {
                        if (result.SDefaultSchedule != 0)
                        {
                            result = null;
                        }
                        else
                        {
                            readAllSElementOfScheduleSQL(ref myConnection, result);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("trouveExactScheduleSQL error=" + error.ToString());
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
            // Null means no exact non-default schedule for that date, or an error, in which case
            // error holds the message.
            return result;
        }
    }
}
