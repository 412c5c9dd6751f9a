/*
 * Reads and writes rows of a SQL Server Compact database for scheduled jobs, languages, user
 * groups, schedules and schedule elements, inside a partial class that also holds the connection
 * strings and an error field. Public methods without a connection parameter open their own
 * connection from myConnectionString (myConnectionStringRead for the list reads), store any
 * exception message in error, and close and dispose the connection in finally. Methods taking a
 * ref SqlCeConnection expect an already open connection and let exceptions reach their caller.
 * Text values go through positional ? parameters, while numbers and dates are written into the SQL
 * text as quoted literals, dates formatted yyyy-MM-dd HH:mm. Inserts read the new key back with
 * Select @@Identity on the same connection and store it on the passed object, and the
 * self-contained methods log elapsed milliseconds through TVT.AjouteDebug when TVT.traceDuration
 * is set.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;


namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes every column of the scheduledJobs row whose compteur equals user.compteur. If no
        /// row matches, nothing changes and no error is raised. Any exception is caught, stored in
        /// error and logged, so the caller never sees it thrown.
        /// </summary>
        public void ScheduledJobsUpdateCE(ScheduledJobs user)
        {
            SqlCeConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit so the start tick is non-negative.
            // The elapsed time is a later masked reading minus this one, for example 1250 - 1000 =
            // 250 ms.
            int duration = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    // Open is the first call that can fail for a bad connection string or database
                    // file; the catch below handles it, and finally sees a connection that is not
                    // Open and only disposes it.
                    myConnection.Open();
                    string sqlString;
                    SqlCeCommand myCommand;

                    // Null dates become fixed defaults: begin, jobDate and lastExecuted become
                    // 2000-01-01 00:00 and end becomes 2040-01-01 00:00. The format keeps only
                    // minutes, so 14:30:59 is stored as "14:30".
                    DateTime myDateTimeBegin = user.beginDate ?? new DateTime(2000, 1, 1);
                    string sqlDateTimeStringBegin = (myDateTimeBegin).ToString("yyyy-MM-dd HH:mm");
                    DateTime myDateTimeEnd = user.endDate ?? new DateTime(2040, 1, 1);
                    string sqlDateTimeStringEnd = (myDateTimeEnd).ToString("yyyy-MM-dd HH:mm");
                    DateTime myDateTimeJobDate = user.jobDate ?? new DateTime(2000, 1, 1);
                    string sqlDateTimeStringJobDate = (myDateTimeJobDate).ToString("yyyy-MM-dd HH:mm");
                    DateTime myDateTimelastExecuted = user.lastExecuted ?? new DateTime(2000, 1, 1);
                    string sqlDateTimeStringlastExecuted = (myDateTimelastExecuted).ToString("yyyy-MM-dd HH:mm");

                    // The ? markers are positional: name is the first marker and Param1 to Param5
                    // are the last five, in that order. The Parameters.Add calls below must stay
                    // in the same order.
                    sqlString = "UPDATE scheduledJobs SET scheduledJobs.[name]=?";
                    // level, type, recurType and recurInterval are written as quoted text of their
                    // ToString value rather than as parameters.
                    sqlString = sqlString + ",scheduledJobs.[level]=" + "'" + user.level.ToString() + "'";
                    sqlString = sqlString + ",scheduledJobs.[type]=" + "'" + user.type.ToString() + "'";
                    sqlString = sqlString + ",scheduledJobs.[recurType]=" + "'" + user.recurType.ToString() + "'";
                    sqlString = sqlString + ",scheduledJobs.[recurInterval]=" + "'" + user.recurInterval.ToString() + "'";
                    sqlString = sqlString + ",scheduledJobs.[beginDate]=" + "'" + sqlDateTimeStringBegin + "'";
                    sqlString = sqlString + ",scheduledJobs.[endDate]=" + "'" + sqlDateTimeStringEnd + "'";
                    sqlString = sqlString + ",scheduledJobs.[jobDate]=" + "'" + sqlDateTimeStringJobDate + "'";
                    sqlString = sqlString + ",scheduledJobs.[lastExecuted]=" + "'" + sqlDateTimeStringlastExecuted + "'";
                    sqlString = sqlString + ",scheduledJobs.[Param1]=?";
                    sqlString = sqlString + ",scheduledJobs.[Param2]=?";
                    sqlString = sqlString + ",scheduledJobs.[Param3]=?";
                    sqlString = sqlString + ",scheduledJobs.[Param4]=?";
                    sqlString = sqlString + ",scheduledJobs.[Param5]=?";
                    // The target row is selected by compteur, written unquoted into the WHERE
                    // clause.
                    sqlString = sqlString + " WHERE ((scheduledJobs.compteur)=" + user.compteur.ToString() + ");";

                    myCommand = new SqlCeCommand(sqlString);
                    // A null string is sent as an empty string. name is declared NVarChar 255 and
                    // each ParamN NVarChar 4000.
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5 ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    // The command is disposed only on the success path; the connection is closed
                    // and disposed in finally whether or not an exception occurred.
                    myCommand.Dispose();
                }
            }
            catch (Exception ex)
            {
                // error is only assigned here and is not reset on success, so a caller reading it
                // after a successful call may still see an older message.
                error = ex.Message;
                TVT.AjouteDebug("ScheduledJobsUpdate: error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    // Close is called only when Open succeeded; Dispose runs in every case where
                    // the constructor returned.
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                // The difference is taken only when tracing is on. The start tick was taken before
                // the connection was opened, so the logged time includes opening and closing.
                int duration1 = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("ScheduledJobsUpdate: duration of SQL: " + duration1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Deletes from scheduledJobs on a caller-supplied open connection. An id of 0 deletes
        /// every row in the table; any other id deletes only the row whose Compteur equals it.
        /// Exceptions are not caught here.
        /// </summary>
        public void ScheduledJobsDelete1CE(ref SqlCeConnection myConnection, int id)
        {
            string sqlString;
            if (id == 0)
                sqlString = "DELETE FROM scheduledJobs;";
            else sqlString = "DELETE FROM scheduledJobs WHERE (((scheduledJobs.Compteur)=" + id.ToString() + "));";

            SqlCeCommand myCommand = new SqlCeCommand(sqlString);

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }


        /// <summary>
        /// Opens its own connection and runs ScheduledJobsDelete1CE, so an id of 0 empties the
        /// whole scheduledJobs table. An exception is stored in error but, unlike the update and
        /// add paths, is not logged.
        /// </summary>
        public void ScheduledJobsDeleteCE(
            int id)
        {
            SqlCeConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    ScheduledJobsDelete1CE(ref myConnection, id);
                }
            }

            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duration1 = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("ScheduledJobsDelete: duration of SQL: " + duration1.ToString() + "ms");
            }
        }

        /// <summary>
        /// Inserts a scheduledJobs row for company_ID and writes the generated key into
        /// user.compteur. If any step fails, user.compteur keeps the value it had before the call.
        /// </summary>
        public void ScheduledJobsAddCE(ScheduledJobs user, int company_ID)
        {
            SqlCeConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;

            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sqlString;
                    SqlCeCommand myCommand;

                    // The same null-date defaults as the update path: 2000-01-01 for begin,
                    // jobDate and lastExecuted, 2040-01-01 for end.
                    DateTime myDateTimeBegin = user.beginDate ?? new DateTime(2000, 1, 1);
                    string sqlDateTimeStringBegin = (myDateTimeBegin).ToString("yyyy-MM-dd HH:mm");
                    DateTime myDateTimeEnd = user.endDate ?? new DateTime(2040, 1, 1);
                    string sqlDateTimeStringEnd = (myDateTimeEnd).ToString("yyyy-MM-dd HH:mm");
                    DateTime myDateTimeJobDate = user.jobDate ?? new DateTime(2000, 1, 1);
                    string sqlDateTimeStringJobDate = (myDateTimeJobDate).ToString("yyyy-MM-dd HH:mm");
                    DateTime myDateTimelastExecuted = user.lastExecuted ?? new DateTime(2000, 1, 1);
                    string sqlDateTimeStringlastExecuted = (myDateTimelastExecuted).ToString("yyyy-MM-dd HH:mm");

                    // The VALUES list follows this column list: company_ID and level as literals,
                    // then name as the first ?, then four literals and four dates, then Param1 to
                    // Param5 as the last five ?.
                    sqlString = "INSERT INTO scheduledJobs([company_ID],[level],[name],[type],[recurType],[recurInterval],[beginDate],[endDate],[jobDate],[lastExecuted],[Param1],[Param2],[Param3],[Param4],[Param5]) VALUES (";
                    sqlString = sqlString + "'" + company_ID.ToString() + "',";
                    sqlString = sqlString + "'" + user.level.ToString() + "',";
                    sqlString = sqlString + "?,";
                    sqlString = sqlString + "'" + user.type.ToString() + "',";
                    sqlString = sqlString + "'" + user.recurType.ToString() + "',";
                    sqlString = sqlString + "'" + user.recurInterval.ToString() + "',";
                    sqlString = sqlString + "'" + sqlDateTimeStringBegin + "',";
                    sqlString = sqlString + "'" + sqlDateTimeStringEnd + "',";
                    sqlString = sqlString + "'" + sqlDateTimeStringJobDate + "',";
                    sqlString = sqlString + "'" + sqlDateTimeStringlastExecuted + "',";
                    sqlString = sqlString + "?,";
                    sqlString = sqlString + "?,";
                    sqlString = sqlString + "?,";
                    sqlString = sqlString + "?,";
                    sqlString = sqlString + "?);";


                    // Logs the job name before the insert runs, so the log entry appears even if
                    // the insert then fails.
                    TVT.AjouteDebug("ScheduledJobsAdd:" + user.name);
                    myCommand = new SqlCeCommand(sqlString);
                    myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name ?? "";
                    myCommand.Parameters.Add("@Param1", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param1 ?? "";
                    myCommand.Parameters.Add("@Param2", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param2 ?? "";
                    myCommand.Parameters.Add("@Param3", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param3 ?? "";
                    myCommand.Parameters.Add("@Param4", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param4 ?? "";
                    myCommand.Parameters.Add("@Param5", System.Data.SqlDbType.NVarChar, 4000).Value = user.Param5 ?? "";

                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();

                    // Reusing the command on the same open connection right after the insert makes
                    // @@Identity return the key generated by that insert. Convert.ToInt32 turns
                    // the scalar into the int key.
                    sqlString = "Select @@Identity";
                    myCommand.CommandText = sqlString;
                    user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());

                    myCommand.Dispose();
                }
            }

            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("ScheduledJobsAdd: error: " + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duration1 = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("ScheduledJobsAdd: duration of SQL: " + duration1.ToString() + "ms");
            }
        }



        /// <summary>
        /// Returns every Languages row ordered by order1. If the table is empty, it inserts one
        /// default language and returns a list holding only that row. Reading uses the read
        /// connection string, and seeding switches to the write connection string.
        /// </summary>
        public List<TVTLangue> getTVTLangueCE()
        {
            List<TVTLangue> outList = new List<TVTLangue>();
            SqlCeConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sqlString = "SELECT * FROM Languages ORDER BY Languages.order1;";
                    SqlCeCommand myCommand = new SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;

                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTLangue user = new TVTLangue();
                        // Columns are read by position, 0 to 5 as compteur, name, extension,
                        // Default, filename and order, so the table's column order must match. A
                        // null column leaves that field at its initial value.
                        if (!myReader.IsDBNull(0)) user.compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) user.extension = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) user.Default = myReader.GetInt32(3);
                        if (!myReader.IsDBNull(4)) user.filename = myReader.GetString(4);
                        if (!myReader.IsDBNull(5)) user.order = myReader.GetInt32(5);
                        outList.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();

                    // An empty table triggers seeding. The read connection is closed and disposed
                    // first, and the method then opens a new one on myConnectionString for the
                    // insert.
                    if (outList.Count == 0)
                    {
                        if (myConnection.State == System.Data.ConnectionState.Open)
                            myConnection.Close();
                        myConnection.Dispose();
                        // Reassigning myConnection hands this second connection to the finally
                        // block, which closes and disposes it. The first connection was already
                        // disposed just above.
                        myConnection = new SqlCeConnection(myConnectionString);
                        if (myConnection != null)
                        {
                            myConnection.Open();

                            sqlString = "INSERT INTO Languages([name],[extension],[filename]) VALUES (";
                            sqlString = sqlString + "?,";
                            sqlString = sqlString + "?,";
                            sqlString = sqlString + "?);";

                            myCommand = new SqlCeCommand(sqlString);
                            // Only name, extension and filename are inserted, so Default and
                            // order1 get whatever the table gives them. On the returned object,
                            // Default and order are not set either.
                            myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 50).Value = "Français";
                            myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 50).Value = "FR";
                            myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 50).Value = "France.png";
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            sqlString = "Select @@Identity";
                            myCommand.CommandText = sqlString;

                            TVTLangue user = new TVTLangue();
                            // The key generated by the seeding insert becomes the compteur of the
                            // single returned language.
                            user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                            user.name = "Français";
                            user.extension = "FR";
                            user.filename = "France.png";
                            outList.Add(user);

                            myCommand.Dispose();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getTVTLangueCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duration1 = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("getTVTDashboardList: duration of SQL: " + duration1.ToString() + "ms");
            }

            // When an exception occurs, the list holds only the rows added before the failure,
            // possibly none.
            return outList;
        }

        /// <summary>
        /// Applies a batch to Languages on one connection. Each item in ldi with compteur 0 is
        /// inserted and the others are updated by compteur, then every item in ldiD is deleted by
        /// compteur. The statements are not grouped in a transaction here, so an exception leaves
        /// the earlier statements applied, skips the rest and is stored in error.
        /// </summary>
        public bool TVTLangueUpdateAllCE(HeadTVTLangue langues)
        {
            SqlCeConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            // The flag becomes true after the first successful insert. It is returned even if a
            // later statement fails.
            bool newLangue = false;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // create or update
                    if (langues.ldi != null && langues.ldi.Count > 0)
                    {
                        for (int i = 0; i < langues.ldi.Count; i++)
                        {
                            TVTLangue user = langues.ldi[i];
                            string sqlString;
                            SqlCeCommand myCommand;
                            // compteur 0 marks a language not yet stored; any other value is taken
                            // as an existing row key.
                            if (user.compteur == 0)
                            {
                                sqlString = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (";
                                // Default and order are written as quoted literals ahead of the
                                // three ? markers. name, extension and filename must be added in
                                // that order.
                                sqlString = sqlString + "'" + user.Default.ToString() + "',";
                                sqlString = sqlString + "'" + user.order.ToString() + "',";
                                sqlString = sqlString + "?,";
                                sqlString = sqlString + "?,";
                                sqlString = sqlString + "?);";

                                myCommand = new SqlCeCommand(sqlString);
                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 255).Value = user.extension;
                                myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 255).Value = user.filename;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                sqlString = "Select @@Identity";
                                myCommand.CommandText = sqlString;
                                // The new key is written to compteur on the TVTLangue read from
                                // ldi.
                                user.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();
                                newLangue = true;
                            }

                            else
                            {
                                // name is the first ? marker, and extension and filename come
                                // after the two literals. This matches the order of the three
                                // Parameters.Add calls below.
                                sqlString = "UPDATE Languages SET Languages.[name]=?";
                                sqlString = sqlString + ",Languages.[Default]=" + "'" + user.Default.ToString() + "'";
                                sqlString = sqlString + ",Languages.[order1]=" + "'" + user.order.ToString() + "'";
                                sqlString = sqlString + ",Languages.[extension]=?";
                                sqlString = sqlString + ",Languages.[filename]=?";
                                sqlString = sqlString + " WHERE ((Languages.Compteur)=" + user.compteur.ToString() + ");";

                                myCommand = new SqlCeCommand(sqlString);
                                myCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 255).Value = user.name;
                                myCommand.Parameters.Add("@extension", System.Data.SqlDbType.NVarChar, 4000).Value = user.extension;
                                myCommand.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar, 4000).Value = user.filename;
                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                myCommand.Dispose();
                            }

                        }
                    } // update

                    // delete
                    if (langues.ldiD != null && langues.ldiD.Count > 0)
                    {
                        for (int i = 0; i < langues.ldiD.Count; i++)
                        {
                            TVTLangue user = langues.ldiD[i];
                            // Deletion uses only compteur from each ldiD item; the other fields
                            // are ignored.
                            string sqlString = "DELETE FROM Languages WHERE (((Languages.compteur)=" + user.compteur.ToString() + "));";

                            SqlCeCommand myCommand = new SqlCeCommand(sqlString);

                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }

                }
            }

            catch (Exception ex)
            {
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duration1 = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration1.ToString() + "ms");
            }

            // Returns whether at least one language was inserted during this call.
            return newLangue;
        }


        /// <summary>
        /// Reads every usersgroups row ordered by name into TVTUserGroup objects. Columns 0 to 3
        /// give Compteur, Name, description and log, and the columns after them fill Rights.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupListCE()
        {
            List<TVTUserGroup> outList = new List<TVTUserGroup>();
            SqlCeConnection myConnection = null;
            int duration = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    string sqlString = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";
                    SqlCeCommand myCommand = new SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;

                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTUserGroup user = new TVTUserGroup();
                        if (!myReader.IsDBNull(0)) user.Compteur = myReader.GetInt32(0);
                        if (!myReader.IsDBNull(1)) user.Name = myReader.GetString(1);
                        if (!myReader.IsDBNull(2)) user.description = myReader.GetString(2);
                        if (!myReader.IsDBNull(3)) user.log = myReader.GetInt32(3);
                        // The loop reads columns 4 to 42 into Rights[1] to Rights[39] and stops at
                        // the first null column; Rights[0] is never set here. For example, if
                        // columns 4 to 9 hold values and column 10 is null, Rights[1] to Rights[6]
                        // are filled and the loop stops at c = 7. With no null earlier, the row
                        // must have at least 43 columns, otherwise the read past the last one
                        // throws, the catch records the error and the list holds only the earlier
                        // groups.
                        int c = 0;
                        c = 1;
                        for (; c < 40; c++)
                        {
                            if (!myReader.IsDBNull(3 + c)) user.Rights[c] = myReader.GetBoolean(3 + c); else
                            {
                                break;
                            }
                        }

                        outList.Add(user);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                TVT.AjouteDebug("getTVTUserGroupListCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TVT.traceDuration)
            {
                int duration1 = (Environment.TickCount & Int32.MaxValue) - duration;
                TVT.AjouteDebug("getTVTUserGroupList: duration of SQL: " + duration1.ToString() + "ms");
            }
            return outList;
        }


        /// <summary>
        /// Maps the reader's current row to a new Schedule by column position 0 to 6. The reader
        /// must already be on a row. No column is checked for null, so a null value in any of them
        /// throws. STypeTrouve and TrouveCompteurS always start at 0.
        /// </summary>
        public Schedule readScheduleCE(SqlCeDataReader myReader)
        {
            Schedule s = new Schedule();
            s.CompteurS = myReader.GetInt32(0);
            s.SName = myReader.GetString(1);
            s.SDay = myReader.GetDateTime(2);
            s.SDefaultSchedule = myReader.GetInt32(3);
            s.SType = myReader.GetInt32(4);
            s.SDValid = myReader.GetDateTime(5);
            s.SLevel = myReader.GetInt32(6);
            s.STypeTrouve = 0;
            s.TrouveCompteurS = 0;
            return s;
        }


        /// <summary>
        /// creeSchedule créé un nouvel enregistrement dans la table Schedules
        /// seul les champs suivant sont prit en compte en entrée: SName, SDay, SDefaultSchedule
        /// SType, SDValid, SLevel
        /// La valeur dans CompteurS est mis à jour à la sortie.
        /// </summary>
        /// <param name="myConnection"> connection ouverte</param>
        /// <param name="s">schedule à ajouter</param>

        public void creeScheduleCE(ref SqlCeConnection myConnection,
             ref Schedule s)
        {
            string sqlString;
            // SDay and SDValid must hold a value: a null one makes .Value throw before any SQL
            // runs. Both are cut to minute precision.
            string sqlDateTimeString = (s.SDay as DateTime?).Value.ToString("yyyy-MM-dd HH:mm");
            string sqlDateTimeStringUntil = (s.SDValid as DateTime?).Value.ToString("yyyy-MM-dd HH:mm");
            sqlString = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[SLevel]) VALUES (";
            sqlString = sqlString + "?,";
            sqlString = sqlString + "'" + sqlDateTimeString + "',";
            sqlString = sqlString + "'" + s.SDefaultSchedule.ToString() + "',";
            sqlString = sqlString + "'" + s.SType.ToString() + "',";
            sqlString = sqlString + "'" + sqlDateTimeStringUntil + "',";
            sqlString = sqlString + "'" + s.SLevel.ToString() + "');";

            // The logged text contains the dates and numbers but not SName, which is sent as a
            // parameter.
            TVT.AjouteDebug("creeSchedule:" + sqlString);

            // A null SName is replaced by an empty string on the caller's object itself, because s
            // is passed by ref.
            if (s.SName == null) s.SName = "";
            SqlCeCommand myCommand = new SqlCeCommand(sqlString);
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            sqlString = "Select @@Identity";
            myCommand.CommandText = sqlString;
            // The new key is stored in s.CompteurS. Since s is passed by ref, the caller sees it
            // and a later updateScheduleOuCreeCE call updates this row instead of inserting again.
            s.CompteurS = Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();
        }


        /// <summary>
        /// Overwrites all six data columns of the Schedules row whose CompteurS matches
        /// s.CompteurS. It has the same SDay and SDValid preconditions and the same SName handling
        /// as creeScheduleCE, and exceptions are not caught.
        /// </summary>
        public void updateScheduleCE(ref SqlCeConnection myConnection, ref Schedule s)
        {

            string sqlString;
            string sqlDateTimeString = (s.SDay as DateTime?).Value.ToString("yyyy-MM-dd HH:mm");
            string sqlDateTimeStringUntil = (s.SDValid as DateTime?).Value.ToString("yyyy-MM-dd HH:mm");

            sqlString = "UPDATE Schedules SET Schedules.[SName]=?,";
            sqlString = sqlString + " Schedules.[SDay]=" + "'" + sqlDateTimeString + "',";
            sqlString = sqlString + " Schedules.[SDefaultSchedule]=" + "'" + s.SDefaultSchedule.ToString() + "',";
            sqlString = sqlString + " Schedules.[SType]=" + "'" + s.SType.ToString() + "',";
            sqlString = sqlString + " Schedules.[SDValid]=" + "'" + sqlDateTimeStringUntil + "',";
            sqlString = sqlString + " Schedules.[SLevel]=" + "'" + s.SLevel.ToString() + "'";
            sqlString = sqlString + " WHERE ((Schedules.CompteurS)=" + s.CompteurS.ToString() + ");";

            TVT.AjouteDebug("updateSchedule:" + sqlString);

            if (s.SName == null) s.SName = "";
            SqlCeCommand myCommand = new SqlCeCommand(sqlString);
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        public void updateScheduleOuCreeCE(ref SqlCeConnection myConnection, ref Schedule s)
        {
            // CompteurS 0 means the schedule was never stored, so it is inserted; any other value
            // updates the existing row.
            if (s.CompteurS == 0)
            {
                creeScheduleCE(ref myConnection, ref s);
            }
            else
            {
                updateScheduleCE(ref myConnection, ref s);
            }
        }

   

        /// <summary>
        /// Deletes a schedule and everything under it on an open connection, working bottom-up:
        /// first the ScheduleElementItems of each element, then the ScheduleElements, then the
        /// Schedules row. A compteurS of 0 returns without touching the database. Exceptions are
        /// not caught, and if one occurs partway, the deletes already done stay applied.
        /// </summary>
        public void detruitScheduleCE(ref SqlCeConnection myConnection, int compteurS)
        {
            if (compteurS == 0) return;
            TVT.AjouteDebug("doit detruire Schedule Compteur:" + compteurS.ToString());

            // il faut d'abord détruire chaques élément de ScheduleID dans la table ScheduleItems en cascade
            string sqlString = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            SqlCeCommand myCommand = new SqlCeCommand(sqlString);
            myCommand.Connection = myConnection;
            SqlCeDataReader myReader = myCommand.ExecuteReader();

            // Element keys are collected first, and the reader is closed before any delete runs.
            // The items are found through these keys, which would no longer be available once the
            // elements themselves were deleted.
            List<int> compteurSE = new List<int>();
            while (myReader.Read())
            {
                // readSElementCE maps the row by position, which is why the query selects
                // ScheduleElements.* in table column order.
                SElement SE = readSElementCE(myReader);

                compteurSE.Add(SE.CompteurSE);
            }
            myReader.Close();
            myReader.Dispose();
            if (compteurSE.Count > 0)
            {
                for (int i = 0; i < compteurSE.Count; i++)
                {
                    // One DELETE runs per element key. For example, three elements mean three
                    // statements here, each removing all items of one element.
                    sqlString = "DELETE FROM ScheduleElementItems WHERE SEID=" + compteurSE[i].ToString() + ";";
                    myCommand = new SqlCeCommand(sqlString);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

            sqlString = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            myCommand = new SqlCeCommand(sqlString);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // détruit l'enregistrement maintenant
            sqlString = "DELETE FROM Schedules WHERE ((CompteurS)=" + compteurS.ToString() + ");";
            myCommand = new SqlCeCommand(sqlString);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Maps the current row by position: 0 to 5 as CompteurSE, SEName, _StartTime, _EndTime,
        /// ScheduleID and paramSE. A null column leaves that field at its initial value.
        /// </summary>
        public SElement readSElementCE(SqlCeDataReader myReader)
        {
            SElement se = new SElement();

            if (!myReader.IsDBNull(0)) se.CompteurSE = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) se.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2)) se._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3)) se._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4)) se.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) se.paramSE = myReader.GetString(5);
            return se;
        }
        /// <summary>
        /// readAllSElementOfSchedule Lit tous les ScheduleElements correspondant 
        /// à la valeur de ScheduleID
        /// </summary>
        /// <param name="myConnection"> connection ouverte</param>
        /// <param name="s">schedule dont on lit les éléments</param>

        public void readAllSElementOfScheduleCE(ref SqlCeConnection myConnection, Schedule s)
        {
            // Appends the schedule's elements to s.sel in StartTime order without clearing it
            // first, so calling twice on the same Schedule duplicates the elements. s.sel must
            // already exist.
            string sqlString = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS.ToString() + ")) ORDER BY ScheduleElements.StartTime;";
            SqlCeCommand myCommand = new SqlCeCommand(sqlString);
            myCommand.Connection = myConnection;
            SqlCeDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                SElement SE = readSElementCE(myReader);
                s.sel.Add(SE);
            }
            myReader.Close();
            myReader.Dispose();

            // lit les SEItem de chaques SEID
            if (s.sel.Count > 0)
            {
                for (int j = 0; j < s.sel.Count; j++)
                {
                    // Items are loaded only after the element reader above is closed, with one
                    // call per element.
                    readAllSEItemOfSElementCE(ref myConnection, s.sel[j]);
                }
            }
        }

        /// <summary>
        /// creeSElement créé un nouvel enregistrement dans la table ScheduleElements
        /// seul les champs suivant sont prit en compte en entrée: SEName, StartTime, 
        /// EndTime, ScheduleID, paramSE
        /// La valeur dans CompteurSE est mis à jour à la sortie.
        /// </summary>
        /// <param name="myConnection"> connection ouverte</param>
        /// <param name="se">Scheduleelement à ajouter</param>

        public void creeSElementCE(ref SqlCeConnection myConnection,
             ref SElement se)
        {
            string sqlString;


            // _StartTime and _EndTime must hold values: a null one makes .Value throw before
            // anything is inserted.
            string sqlDateTimeStringS = (se._StartTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm");
            string sqlDateTimeStringE = (se._EndTime as DateTime?).Value.ToString("yyyy-MM-dd HH:mm");

            sqlString = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            sqlString = sqlString + "?,";
            sqlString = sqlString + "'" + sqlDateTimeStringS + "',";
            sqlString = sqlString + "'" + sqlDateTimeStringE + "',";
            // ScheduleID links the element to its parent schedule and is written as a quoted
            // literal; SEName and paramSE fill the two ? markers in that order.
            sqlString = sqlString + "'" + se.ScheduleID.ToString() + "',";
            sqlString = sqlString + "?);";

            TVT.AjouteDebug("creeSElement:" + sqlString);

            // Null SEName and paramSE are replaced by empty strings on the element itself, which
            // the caller sees through ref.
            if (se.SEName == null) se.SEName = "";
            if (se.paramSE == null) se.paramSE = "";
            SqlCeCommand myCommand = new SqlCeCommand(sqlString);

            myCommand.Parameters.Add("@SEName", System.Data.SqlDbType.NVarChar, 50).Value = se.SEName;

            // Because of the replacement above, paramSE is never null here. An empty value is sent
            // with size 255, and otherwise the size is (Length + 1) * 2; for example, a
            // 10-character paramSE gives ll = 11 and a declared size of 22.
            if (se.paramSE == null || se.paramSE == "")
            {
                myCommand.Parameters.Add("@paramSE", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int ll = se.paramSE.Length;
                ll++;
                myCommand.Parameters.Add("@paramSE", System.Data.SqlDbType.NVarChar, ll * 2).Value = se.paramSE;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            sqlString = "Select @@Identity";
            myCommand.CommandText = sqlString;
            // The generated key is stored in se.CompteurSE, which the caller sees through ref.
            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();
        }
    }
}
