/*
 * Loads, saves, deletes, copies and moves schedules, together with their schedule elements and
 * element items, in a SQL Server database. Each method runs one step at a time on one
 * SqlConnection. Every reader is drained into a list and closed before the next command runs on
 * that connection. Wrapper overloads open their own connection, call the overload that takes a
 * connection by ref, and always close and dispose it in finally. The import overload rebuilds ids
 * from one database in another by keeping each row's old id in tempId before an insert gives it a
 * new id, then matching child rows against those tempIds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;



namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Picks the schedule that applies to curDate for one level, trying three tiers in order
        /// and stopping at the first hit. First an exact special day, which may redirect to another
        /// schedule. Then the most recent weekday schedule on or before curDate. Then the most
        /// recent standard schedule. STypeTrouve on the result records the tier: 1 for a redirected
        /// special day, 2 for a weekday, 3 for a standard day. A plain special day keeps the 0 set
        /// by readScheduleSQL. Returns null when no tier matches or when a query throws before any
        /// match.
        /// </summary>
        public Schedule trouveScheduleSQL(ref SqlConnection myConnection, DateTime curDate, int numeroJour, int levelID)
        {
            string query;
            Schedule s = null;
            try
            {
                if (s == null)
                {
                    //cherche journee speciale
                    query = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)=@maDate) AND ((Schedules.SLevel)=@SLevel) ) ORDER BY Schedules.SDay DESC;";
                    // The first tier matches SDay exactly on the full DateTime, so a curDate that
                    // carries a time of day only matches rows stored with that same time.
                    SqlCommand myCommand = new SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = levelID;
                    // The reader is closed and disposed before any other command runs on
                    // myConnection, because a SqlConnection without multiple active result sets
                    // accepts only one open reader at a time.
                    SqlDataReader myReader12 = myCommand.ExecuteReader();
                    if (myReader12.Read())
                    {
                        s = readScheduleSQL(myReader12);
                    }
                    myReader12.Close();
                    myReader12.Dispose();
                    myCommand.Dispose();


                    // A nonzero SDefaultSchedule means the special-day row does not hold a program
                    // of its own. It only points, by CompteurS, at the schedule to use on that
                    // day.
                    if ((s != null) && (s.SDefaultSchedule != 0))
                    {
                        //alors il y a deux programmations, l'une forcee sur un choix
                        //cherche programation forcée sur cette journée
                        int trouveCompteurS = s.CompteurS;//on stocke la valeur trouvee avant de la changer
                        query = "SELECT Schedules.* FROM Schedules WHERE (((Schedules.CompteurS)=@CompteurS));";
                        myCommand = new System.Data.SqlClient.SqlCommand(query);
                        myCommand.Connection = myConnection;
                        // Parsing the ToString of an int gives back the same value, so the
                        // parameter is simply SDefaultSchedule, the CompteurS of the target row.
                        myCommand.Parameters.Add("@CompteurS", System.Data.SqlDbType.Int).Value = int.Parse(s.SDefaultSchedule.ToString());
                        myReader12 = myCommand.ExecuteReader();
                        if (myReader12.Read())
                        {
                            s = readScheduleSQL(myReader12);
                            // These two assignments come after readScheduleSQL on purpose, because
                            // that method resets both fields to 0.
                            s.STypeTrouve = 1;
                            s.TrouveCompteurS = trouveCompteurS;
                        }
                        else
                        {
                            // A dangling pointer records a message in error and clears s. The
                            // search then goes on to the weekday and standard tiers instead of
                            // returning nothing.
                            error = "DB ERROR (trouveScheduleCourant): cannot find schedule id:" + s.SDefaultSchedule.ToString();
                            s = null;
                        }
                        myReader12.Close();
                        myReader12.Dispose();
                        myCommand.Dispose();
                    }
                }
                // A numeroJour of -2 skips the weekday tier entirely, so only the standard tier
                // can still supply a schedule.
                if ((s == null) && (numeroJour != -2))//-2 comprend avant premier jour semaine, pour -1 (journee rang)
                {
                    #region Code
                    // Weekday rows are stored with SType equal to numeroJour plus 2. For example,
                    // numeroJour 3 searches SType 5, and numeroJour 0 searches SType 2.
                    int jourSpecial = 2 + numeroJour;
                    // Ordering by SDay descending with TOP 1 returns the newest schedule that
                    // started on or before curDate. Rows with a later SDay are not yet in force.
                    query = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=@SType)  AND ((Schedules.SLevel)=@SLevel))" +
                        "ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCommand2 = new System.Data.SqlClient.SqlCommand(query);
                    myCommand2.Connection = myConnection;
                    myCommand2.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand2.Parameters.Add("@SType", System.Data.SqlDbType.Int).Value = jourSpecial;
                    myCommand2.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = levelID;
                    SqlDataReader myReader2 = myCommand2.ExecuteReader();
                    if (myReader2.Read())
                    {
                        s = readScheduleSQL(myReader2);
                        if (s != null)
                        {
                            s.STypeTrouve = 2;
                            // An SDValid equal to 1 January 1901 marks a schedule with no end
                            // date. Any other value is an expiry date that gets compared with
                            // curDate.
                            DateTime d = new DateTime(1901, 1, 1);
                            if (s.SDValid != d)
                            {
                                // An expired match is dropped rather than replaced by an older row
                                // of the same type, so the search falls straight to the standard
                                // tier. For example, SDValid of the 10th and a curDate of the 12th
                                // gives null here.
                                if (s.SDValid < curDate)//la date dans schedule n'est plus bonne, journee standard
                                    s = null;
                            }
                        }
                    }

                    myReader2.Close();
                    myReader2.Dispose();
                    myCommand2.Dispose();
                    #endregion Code
                }
                #region code
                // The standard tier is the fallback for any day, stored as SType 1. It applies the
                // same newest-on-or-before rule and the same expiry check as the weekday tier.
                if (s == null)//  cherchejourstandard
                {
                    query = "SELECT TOP 1 Schedules.* FROM Schedules WHERE (((Schedules.SDay)<=@maDate) AND ((Schedules.SType)=1)  AND ((Schedules.SLevel)=@SLevel))" +
                        "ORDER BY Schedules.SDay DESC;";
                    SqlCommand myCommand3 = new System.Data.SqlClient.SqlCommand(query);
                    myCommand3.Connection = myConnection;
                    myCommand3.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = curDate;
                    myCommand3.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = levelID;
                    SqlDataReader myReader3 = myCommand3.ExecuteReader();
                    if (myReader3.Read())
                    {
                        s = readScheduleSQL(myReader3);
                        if (s != null)
                        {
                            s.STypeTrouve = 3;
                            DateTime d = new DateTime(1901, 1, 1);
                            if (s.SDValid != d)
                            {
                                if (s.SDValid < curDate)//la date dans schedule n'est plus bonne, il n'existe pas de journee standard
                                    s = null;
                            }
                        }
                    }
                    myReader3.Close();
                    myReader3.Dispose();
                    myCommand3.Dispose();
                }
                #endregion Code
            }
            catch (Exception e)
            {
                // Any exception from the three tiers lands here. The message goes into error and
                // the debug log, and s is returned as it stood when the exception was thrown.
                error = e.Message;
                AjouteDebugSQL("trouveScheduleCE error=" + error.ToString());
            }
            return s;
        }

        /// <summary>
        /// remplit Schedule avec infos de la db
        /// </summary>
        /// <param name="myReader"></param>
        public Schedule readScheduleSQL(SqlDataReader myReader)
        {
            // Maps one row of Schedules.* by column position, so the table's column order must
            // stay CompteurS, SName, SDay, SDefaultSchedule, SType, SDValid, SLevel,
            // lastModifiedDate. Columns 0 to 6 are read without null checks, so a NULL in any of
            // them throws.
            Schedule s = new Schedule();
            s.CompteurS = myReader.GetInt32(0);
            s.SName = myReader.GetString(1);
            s.SDay = myReader.GetDateTime(2);
            s.SDefaultSchedule = myReader.GetInt32(3);
            s.SType = myReader.GetInt32(4);
            s.SDValid = myReader.GetDateTime(5);
            s.SLevel = myReader.GetInt32(6);
            // Only the last-modified column may be NULL. When it is, lastModified keeps the
            // default value from the Schedule constructor.
            if (!myReader.IsDBNull(7)) s.lastModified = myReader.GetDateTime(7);
            // Both search markers start at 0 on every freshly read row. trouveScheduleSQL sets
            // them afterwards, and only for the tier that matched.
            s.STypeTrouve = 0;
            s.TrouveCompteurS = 0;
            return s;
        }
        /// <summary>
        /// Inserts s as a new Schedules row and writes the id the database assigned back into
        /// s.CompteurS. Because s is passed by ref, the caller sees the new id. Any prior CompteurS
        /// value is ignored by the insert. Database errors from the insert propagate to the caller.
        /// </summary>
        public void creeScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            string query = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[lastModifiedDate],[SLevel]) VALUES (@SName,@maDate1,@SDefaultSchedule,@SType,@maDate2,@maDate3,@SLevel);";


            // A null name becomes an empty string on the object itself. The caller's Schedule
            // therefore also sees "" after the call.
            if (s.SName == null) s.SName = "";
            SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(query);
            // A size of -1 declares the parameter as NVARCHAR(MAX), so the name is sent without
            // length truncation.
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, -1).Value = s.SName == null ? "" : s.SName;//MAX NVarChar Length
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@SDefaultSchedule", System.Data.SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@SType", System.Data.SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            // The modification stamp is always the current local time at insert. The lastModified
            // value held in s is not written.
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = s.SLevel;

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // The same command object is reused for the identity query. Its leftover parameters
            // are still attached, but the new text does not refer to them.
            query = "Select @@Identity";
            myCommand.CommandText = query;


            //trouver ID de la schedule inseree
            int myID = 0;
            // @@Identity returns the last identity value created in this session, and the insert
            // just ran on this same connection. Convert.ToInt32 turns the returned numeric value
            // into the new CompteurS.
            myID = System.Convert.ToInt32(myCommand.ExecuteScalar());

            s.CompteurS = myID;
            myCommand.Dispose();

            // An idUser of 0 means no audit entry. Internal callers such as the import path pass
            // 0.
            if (idUser != 0)
            {
                // Logging failures are swallowed, so a failed log entry never undoes or reports
                // against an insert that already succeeded.
                try
                {
                    logs mylog = new logs();
                    mylog.dt = System.DateTime.Now;
                    mylog.idElt = s.CompteurS;
                    mylog.idUser = idUser;
                    mylog.type = 1;
                    // The log text formats the day as day/month/year with a French culture, so the
                    // entry reads the same whatever culture the server runs under.
                    System.Globalization.CultureInfo provider_t2 = new System.Globalization.CultureInfo("fr-FR");
                    mylog.Param1 = "create schedule name=" + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", provider_t2) + ",level=" + s.SLevel.ToString();
                    logsInsertSQL(myConnection, mylog);
                }
                catch { }
            }

        }

        /// <summary>
        /// update uniquement la date de modification
        /// </summary>
        public void updateScheduleLastModifiedSQL(int id, DateTime dt)
        {
            // Ids of zero or below never name a stored schedule, so no connection is opened for
            // them.
            if (id <= 0) return;
            SqlConnection myConnection = null;
            try 
            { 

                // This overload owns its connection. It opens one from the read connection string,
                // delegates to the ref overload, and the finally block closes and disposes it even
                // when Open or the update throws.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateScheduleLastModifiedSQL(ref myConnection, id, dt);
                }
            }
            catch (Exception e) { error = e.Message;
                AjouteDebugSQL("updateScheduleLastModifiedSQL error1:" + e.Message);
            }
            finally
            {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }  
        }
        /// <summary>
        /// update uniquement la date de modification
        /// </summary>
        public void updateScheduleLastModifiedSQL(ref SqlConnection myConnection, int id, DateTime dt)
        {
            // The same guard sits here, so callers that already hold a connection can also pass 0
            // safely.
            if (id <= 0) return;
            AjouteDebugSQL("updateScheduleLastModifiedSQL id=" + id.ToString());
            try
            {
                // Only lastModifiedDate changes. The value is the caller's dt, not the current
                // time. An id that matches no row updates nothing and raises no error.
                string query = "UPDATE Schedules SET Schedules.[lastModifiedDate]=@maDate WHERE ((Schedules.CompteurS)=@compteurS);";


                SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(query);
                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                myCommand.Parameters.Add("@compteurS", System.Data.SqlDbType.Int).Value = id;
                myCommand.Connection = myConnection;

                myCommand.ExecuteNonQuery();
                myCommand.Dispose();



            }
            catch (Exception e) { AjouteDebugSQL("updateScheduleLastModifiedSQL error:" + e.Message); }
        }

        /// <summary>
        /// Overwrites every stored column of the row whose CompteurS equals s.CompteurS with the
        /// values in s. If no row has that id, nothing changes and no error is raised.
        /// </summary>
        public void updateScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            string query = "UPDATE Schedules SET Schedules.[SName]=@SName,Schedules.[SDay]=@maDate1,Schedules.[SDefaultSchedule]=@sDefaultSchedule,Schedules.[SType]=@sType,Schedules.[SDValid]=@maDate2,Schedules.[lastModifiedDate]=@maDate3,Schedules.[SLevel]=@sLevel WHERE ((Schedules.CompteurS)=@compteurS);";
            if (s.SName == null) s.SName = "";


            SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(query);
            // The name parameter is sized at 50 characters here, while the insert path declares it
            // without a length limit.
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName == null ? "" : s.SName;
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@sDefaultSchedule", System.Data.SqlDbType.Int).Value = s.SDefaultSchedule;
            myCommand.Parameters.Add("@sType", System.Data.SqlDbType.Int).Value = s.SType;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            // As on insert, the stamp is the current time rather than s.lastModified.
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@sLevel", System.Data.SqlDbType.Int).Value = s.SLevel;
            // The WHERE key is the only place CompteurS is used. It is never written, so an update
            // cannot change a row's id.
            myCommand.Parameters.Add("@compteurS", System.Data.SqlDbType.Int).Value = s.CompteurS;
            myCommand.Connection = myConnection;

            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // The audit entry uses the same log type 1 as creation. Only the text, "update" versus
            // "create", tells them apart.
            if (idUser != 0)
            {
                try
                {
                    logs mylog = new logs();
                    mylog.dt = System.DateTime.Now;
                    mylog.idElt = s.CompteurS;
                    mylog.idUser = idUser;
                    mylog.type = 1;
                    System.Globalization.CultureInfo provider_t2 = new System.Globalization.CultureInfo("fr-FR");
                    mylog.Param1 = "update schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", provider_t2) + ",level=" + s.SLevel.ToString();
                    logsInsertSQL(myConnection, mylog);
                }
                catch { }
            }

        }

        /// <summary>
        /// Saves s on a connection it opens itself. Any failure, including from the insert or
        /// update, is caught and leaves only its message in error, so callers must check error to
        /// see that nothing was saved.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref Schedule s, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // A CompteurS of 0 means the schedule has never been stored. Insert gives it
                    // an id, and any other value updates the row with that id.
                    if (s.CompteurS == 0)
                    {
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                    }
                    else
                    {
                        updateScheduleSQL(ref myConnection, ref s, idUser);
                    }

                }
            }
            catch (Exception e) { error = e.Message; }
            finally
            {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                } 
            }


        }


        /// <summary>
        /// Same insert-or-update choice on a caller-supplied connection. There is no catch here, so
        /// errors reach the caller.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
           
            if (s.CompteurS == 0)
            {
                creeScheduleSQL(ref myConnection, ref s, idUser);
            }
            else
            {
                updateScheduleSQL(ref myConnection, ref s, idUser);
            }
        }



        /// <summary>
        /// Deletes a schedule together with its elements and their items, children first. The
        /// except argument names one element id to leave in place. An except of 0 means every
        /// element goes.
        /// </summary>
        public void detruitScheduleSQL(ref SqlConnection myConnection, int compteurS, int idUser, int except)
        {
            // CompteurS 0 never names a stored schedule, so nothing is deleted and nothing is
            // logged.
            if (compteurS == 0) return;

            //on doit detruire les items avant la schedule
            AjouteDebugSQL("doit detruire Schedule Compteur:" + compteurS.ToString());

            //trouver selements appartenant a cet event
            string query = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
            SqlCommand command = new System.Data.SqlClient.SqlCommand(query);
            command.Connection = myConnection;
            command.Parameters.Add("@ScheduleID", System.Data.SqlDbType.Int).Value = compteurS;
            // Element ids are gathered into a list first, and the reader is closed before
            // deleting, because no other command may run on this connection while the reader is
            // open.
            SqlDataReader myReader1 = command.ExecuteReader();

            List<Int32> selementIds = new List<Int32>();
            while (myReader1.Read())
            {
                SElement el = readSElementSQL(myReader1);

                // Only the id column is needed from each row, but readSElementSQL is used to read
                // the whole element anyway.
                if (except != 0)
                {
                    if (el.CompteurSE != except)
                    {
                        selementIds.Add(el.CompteurSE);
                    }
                }
                else
                {
                    selementIds.Add(el.CompteurSE);
                }

            }
            myReader1.Close();
            myReader1.Dispose();
            command.Dispose();

            // For each element, its items are deleted before the element itself, so no item row is
            // left pointing at an element that has gone.
            if (selementIds.Count > 0)
            {
                for (int n = 0; n < selementIds.Count; n++)
                {

                    query = "DELETE FROM ScheduleElementItems WHERE SEID=@SEID;";
                    command = new System.Data.SqlClient.SqlCommand(query);
                    command.Connection = myConnection;
                    command.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = selementIds[n];
                    command.ExecuteNonQuery();
                    command.Dispose();

                    //delete selement
                    query = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=@CompteurSE));";
                    command = new System.Data.SqlClient.SqlCommand(query);
                    command.Connection = myConnection;
                    command.Parameters.Add("@CompteurSE", System.Data.SqlDbType.Int).Value = selementIds[n];
                    command.ExecuteNonQuery();
                    command.Dispose();

                }
            }


            //delete schedule
            query = "DELETE FROM Schedules WHERE ((CompteurS)=@compteurS);";
            // The schedule row goes last, after its collected elements.
            command = new System.Data.SqlClient.SqlCommand(query);
            command.Connection = myConnection;
            command.Parameters.Add("@compteurS", System.Data.SqlDbType.Int).Value = compteurS;
            command.ExecuteNonQuery();
            command.Dispose();

            // The delete log uses type 6 and carries only the deleted id. It is not wrapped in a
            // try, so a logging error propagates after all the deletes have already run.
            if (idUser != 0)
            {
                //create log
                logs mylog = new logs();
                mylog.dt = System.DateTime.Now;
                mylog.idElt = compteurS;
                mylog.idUser = idUser;
                mylog.type = 6;
                logsInsertSQL(myConnection, mylog);
            }


        }

        /// <summary>
        /// copyCompteurS contient les element a copier
        /// </summary>
        /// <param name="copyCompteurS"></param>
        /// <param name="CompteurS"></param>
        public void copyScheduleElementsSQL(int copyCompteurS, int CompteurS, int idUser, int mode=0, int scheduleLevelDest=0)
        {
            //n'importe quel exception, on se sauve le 
            SqlConnection myConnection = null;
            // Runs the copy on a connection it opens from myConnectionString, which is not the
            // read connection string used by the update wrappers above. Exceptions end up in error
            // and the debug log.
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    copyScheduleElementsSQL(ref myConnection, copyCompteurS, CompteurS, idUser, mode, scheduleLevelDest);

                    // One log entry of type 12 is written against the destination id, and only
                    // after the copy completes without throwing. Inside the copy, creeScheduleSQL
                    // may log each created schedule separately with type 1.
                    if (idUser != 0)
                    {
                        //create log
                        logs mylog = new logs();
                        mylog.dt = System.DateTime.Now;
                        mylog.idElt = CompteurS;
                        mylog.idUser = idUser;
                        mylog.type = 12;
                        logsInsertSQL(myConnection, mylog);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("copyScheduleElementsSQL error:" + error);
            }
            finally
            {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }




        /// <summary>
        /// Opens a connection and runs the import below on it. Failures are only recorded in error
        /// and the debug log, so whatever rows were inserted before the failure stay in the
        /// database.
        /// </summary>
        public void importerDatabasePartieSQL(exportDatabaseParameters myParams, int myCompanyID)
        {
            AjouteDebugSQL("importerDatabasePartieSQL P1");
            //n'importe quel exception, on se sauve le 
            SqlConnection myConnection = null;
            try
            {

                // A new SqlConnection is never null, so the else branch that logs P2 cannot run.
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    importerDatabasePartieSQL(ref myConnection, myParams, myCompanyID);
                }
                else AjouteDebugSQL("importerDatabasePartieSQL P2");
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("importerDatabasePartieSQL error:" + error);
            }
            finally
            {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }


        /// <summary>
        /// Opens a connection and collects one level's schedules, elements and items into myParams.
        /// Errors go to error and the debug log, and the lists keep whatever was added before the
        /// failure.
        /// </summary>
        public void exportScheduleElementsSQL(exportDatabaseParameters myParams, int compteurS)
        {

            //n'importe quel exception, on se sauve le 
            SqlConnection myConnection = null;
            try
            {

                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    exportScheduleElementsSQL(ref myConnection, myParams,compteurS);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                AjouteDebugSQL("exportScheduleElementsSQL error:" + error);
            }
            finally
            {
                if (myConnection != null) {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                } 
            }
        }




        /// <summary>
        /// Recreates exported levels, schedules, elements and items under
        /// myParams.destScheduleLevel, in that order, so each stage can find its parent's new id.
        /// Every record keeps its old id in tempId and gets a new id from its insert. Children are
        /// matched against the parent lists by tempId. A record whose parent cannot be matched is
        /// logged with "not normal" and skipped, and the rest of the import goes on.
        /// </summary>
        public void importerDatabasePartieSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams,int myCompanyID)
        {

            AjouteDebugSQL("importerDatabasePartieSQL");
            if (myParams != null)
            {

                if (myParams.scheduleLevels != null)
                {
                    if (myParams.scheduleLevels.Count > 0)
                    {
                        for (int n = 0; n < myParams.scheduleLevels.Count; n++)
                        {
                            // The first pass only creates the levels. Their parent links are fixed
                            // in the second pass, once every level has a new id that can be looked
                            // up.
                            ScheduleLevels sl = myParams.scheduleLevels[n];

                            // tempId keeps the exported level id and tempLevelId keeps its
                            // exported parent id. Both are needed later, after compteur is
                            // overwritten with the new id.
                            myParams.scheduleLevels[n].tempId = sl.compteur;
                            myParams.scheduleLevels[n].tempLevelId = sl.level;
                            // Each level is first created directly under the destination level.
                            // The next loop moves it under its correct new parent.
                            myParams.scheduleLevels[n].compteur = ScheduleLevelsAddSubLevelSQL(myCompanyID,myParams.destScheduleLevel, sl.name, sl.paramSL, myParams.destScheduleLevel);
                        }
                        AjouteDebugSQL("importerDatabasePartieSQL have created "+myParams.scheduleLevels.Count.ToString()+" schedule levels");
                        //on corrige les schedules levels level
                        for (int n = 0; n < myParams.scheduleLevels.Count; n++)
                        {
                            int levelIdToSet = 0;
                            ScheduleLevels sl = myParams.scheduleLevels[n];
                            //preparent par le squelette initial
                            if (sl.level == 0)
                            {
                                // An exported level with parent 0 is a root. It is attached to the
                                // destination level and flagged in the log.
                                levelIdToSet = myParams.destScheduleLevel;
                                AjouteDebugSQL("!!! not normal importerDatabasePartieSQL head level found for "+sl.name);
                            }
                            else
                            {
                                // Levels whose exported id appears in scheduleLevelIDs are hung
                                // directly under the destination level.
                                if (myParams.scheduleLevelIDs != null)
                                if (myParams.scheduleLevelIDs.Count > 0)
                                {
                                    for (int m = 0; m < myParams.scheduleLevelIDs.Count; m++)
                                    {
                                        if (myParams.scheduleLevelIDs[m] == sl.tempId)
                                        {
                                            levelIdToSet = myParams.destScheduleLevel;
                                            break;
                                        }
                                    }

                                }

                            }

                            // Any other level takes the new id of the imported level whose
                            // exported id equals its old parent. For example, a level whose old
                            // parent 7 became new level 40 gets level 40.
                            if (levelIdToSet == 0)
                            {
                                for (int j = 0; j < myParams.scheduleLevels.Count; j++)
                                {
                                    if (myParams.scheduleLevels[j].tempId == sl.tempLevelId)
                                    {
                                        levelIdToSet = myParams.scheduleLevels[j].compteur;
                                        break;
                                    }
                                }
                            }

                            // A parent outside the exported set leaves levelIdToSet at 0, and that
                            // level stays under the destination level from the first pass.
                            if (levelIdToSet == 0)
                            {
                                AjouteDebugSQL("!!! not normal1 importerDatabasePartieSQL for " + sl.name);
                            }
                            else
                            {
                                // masterLevel is set to the destination level for every level that
                                // is updated here.
                                sl.level = levelIdToSet;
                                sl.masterLevel = myParams.destScheduleLevel;
                                ScheduleLevelsUpdateSQL(sl, 0);
                                ScheduleLevelsUpdateLevelSQL(sl, 0);//on doit ici mettre a jour true sur la destination chosie
                            }
                        }
                    }
                
                }


                //on cree les schedules
                if (myParams.schedules != null)
                if (myParams.schedules.Count > 0)
                {
                    AjouteDebugSQL("myParams.schedules.Count="+myParams.schedules.Count.ToString());
                    for (int n=0;n<myParams.schedules.Count;n++)
                    {
                        int levelIdToSet = 0;
                        Schedule s = myParams.schedules[n];                      
                        // Finds the new id of the schedule's exported level. There is no break, so
                        // if several levels share the same tempId, the last one in the list wins.
                        for (int j = 0; j < myParams.scheduleLevels.Count;j++ )
                        {
                            if (myParams.scheduleLevels[j].tempId == s.SLevel)
                            {
                                levelIdToSet = myParams.scheduleLevels[j].compteur;                                
                            }
                        }
                        if (levelIdToSet == 0)
                        {
                            AjouteDebugSQL("!!! not normal2 importerDatabasePartieSQL SLevel=0 for " + s.CompteurS.ToString()+" level=" + s.SLevel.ToString()+" last Modified="+s.lastModified.ToShortDateString());                            
                        }
                        else
                        {
                            // tempId and tempLevelId are filled before the insert, because
                            // creeScheduleSQL replaces CompteurS with the new id. The element
                            // stage needs the old id to find this schedule.
                            s.tempId = s.CompteurS;
                            s.tempLevelId = s.SLevel;
                            s.SLevel = levelIdToSet;                            
                            // Idle audit is turned off with idUser 0. The update then rewrites the
                            // same row through its new CompteurS.
                            creeScheduleSQL(ref myConnection, ref s,0);
                            updateScheduleSQL(ref myConnection, ref s, 0);
                        }
                    }

   
                  
                }
                //on cree les selements
                if (myParams.selements != null)
                if (myParams.selements.Count > 0)
                {
                    AjouteDebugSQL("myParams.selements.Count=" + myParams.selements.Count.ToString());
                    for (int n = 0; n < myParams.selements.Count; n++)
                    {
                        int levelIdToSet = 0;
                        int scheduleIdToSet = 0;
                        SElement el = myParams.selements[n];
                        // Finds the element's schedule by the schedule's exported id. It takes
                        // both the new schedule id and that schedule's already remapped level.
                        for (int j = 0; j < myParams.schedules.Count; j++)
                        {
                            if (myParams.schedules[j].tempId == el.ScheduleID)
                            {
                                scheduleIdToSet = myParams.schedules[j].CompteurS;
                                levelIdToSet = myParams.schedules[j].SLevel;
                            }
                        }
                        // If the schedule was skipped earlier, its CompteurS still holds the
                        // exported id, but its tempId was never set. The match fails, and the
                        // element is skipped too.
                        if ((scheduleIdToSet == 0)||(levelIdToSet==0))
                        {
                            AjouteDebugSQL("!!! not normal3 importerDatabasePartieSQL SLevel=0 for " + el.CompteurSE.ToString());
                        }
                        else
                        {
                            // The exported element id is kept in tempId before the insert, so the
                            // item stage can find it.
                            el.tempId = el.CompteurSE;
                            el.scheduleLevel = levelIdToSet;
                            el.ScheduleID = scheduleIdToSet;                           
                            creeSElementSQL(ref myConnection, ref el);
                            updateSElementSQL(ref myConnection, ref el);
                        }
                    }
                }
   
                //on verifie les tempId des medias
                for (int n = 0; n < myParams.mediaItems.Count;n++ )
                {
                    // A zero tempId marks a media item with no known destination id. Any item that
                    // uses it is skipped later with "not normal5". This loop only logs; it does
                    // not skip anything itself.
                    if (myParams.mediaItems[n].tempId == 0)
                    {
                        AjouteDebugSQL("!!! pas trouvé tempID for=" + myParams.mediaItems[n].compteur.ToString()+" name="+myParams.mediaItems[n].name);
                    }
                }
				
				//on cree les seitems
                if (myParams.seitems != null)
                if (myParams.seitems.Count > 0)
                {
                    // Each item needs three remapped values from its element: the new element id,
                    // the new schedule id and the level. It also needs the media's destination id.
                    for (int n = 0; n < myParams.seitems.Count; n++)
                    {
                        int levelIdToSet = 0;
                        int scheduleIdToSet = 0;
                        int selementLevelToSet = 0;
                        int mediaLevelToSet = 0;
                        SEItem se = myParams.seitems[n];

                        // Here scheduleIdToSet receives the element's new CompteurSE and
                        // levelIdToSet receives its new ScheduleID. Only the first of the two is
                        // written into the item, and the second is used only in the check below.
                        for (int j = 0; j < myParams.selements.Count; j++)
                        {
                            if (myParams.selements[j].tempId == se.SEID)
                            {
                                scheduleIdToSet = myParams.selements[j].CompteurSE;
                                levelIdToSet = myParams.selements[j].ScheduleID;
                                selementLevelToSet = myParams.selements[j].scheduleLevel; 
                            }
                        }

                        // Media are matched by their exported id, compteur. Their tempId holds the
                        // id the item should reference in the destination.
                        for (int j = 0; j < myParams.mediaItems.Count; j++)
                        {
                            if (myParams.mediaItems[j].compteur == se.MediaItemID)
                            {
                                mediaLevelToSet = myParams.mediaItems[j].tempId;                                
                                break;
                            }
                        }

                       
                        // A zero in any of the three element values means the item's element was
                        // not imported, so the item is skipped.
                        if ((scheduleIdToSet == 0)||(levelIdToSet==0)||(selementLevelToSet==0))
                        {
                            AjouteDebugSQL("!!! not normal4 importerDatabasePartieSQL for " + se.CompteurSEI.ToString());                            
                        }
                        else
                        {
                            if (mediaLevelToSet == 0)
                            {
                                AjouteDebugSQL("!!! not normal5 importerDatabasePartieSQL MediaItemID=0 for " + se.CompteurSEI.ToString());                                
                            }
                            else
                            {
                                {
                                    // The item takes the element's level, the new element id and
                                    // the destination media id. It is then inserted and rewritten
                                    // through its new id.
                                    se.scheduleLevel = selementLevelToSet;
                                    se.SEID = scheduleIdToSet;
                                    se.MediaItemID = mediaLevelToSet;                                    
                                    creeSEItemSQL(ref myConnection, ref se);
                                    updateSEItemSQL(ref myConnection, ref se);
                                }
                            }
                        }
                    }
                }               
            }
        }

        /// <summary>
        /// Appends to myParams.schedules, selements and seitems every schedule whose SLevel equals
        /// compteurS, then every element of those schedules, then every item of those elements. The
        /// lists must already exist. Ids stay as stored, and the import path reads them back as
        /// tempIds.
        /// </summary>
        public void exportScheduleElementsSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams, int compteurS)
        {
            // A compteurS of 0 adds nothing to any of the three lists.
            if (compteurS == 0) return;
            AjouteDebugSQL("exportScheduleElementsSQL Compteur:" + compteurS.ToString());

            //on va chercher les schedules de ce level et les recupe dans myParams.schedules
            string query;
            SqlCommand myCommand;
            SqlDataReader myReader12;
            List<Schedule> mySchedules = new List<Schedule>();

            // Despite its name, compteurS is matched against SLevel, so it stands for a level id,
            // not a schedule id.
            query = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel);";
            myCommand = new System.Data.SqlClient.SqlCommand(query);
            myCommand.Connection = myConnection;
            myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = compteurS;
            myReader12 = myCommand.ExecuteReader();
            while (myReader12.Read())
            {
                Schedule s = readScheduleSQL(myReader12);
                // Each schedule goes both into the export list and into a local list. The local
                // list drives the element queries after this reader is closed.
                myParams.schedules.Add(s);
                mySchedules.Add(s);
            }
            myReader12.Close();
            myReader12.Dispose();
            myCommand.Dispose();
            // Each schedule's elements are read in a separate query, because the schedule reader
            // is already closed at this point.
            if (mySchedules.Count > 0)
            {
                for (int n = 0; n < mySchedules.Count; n++)
                {
                    Schedule s = mySchedules[n];
                    int compteurAux = s.CompteurS;
                    query = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
                    myCommand = new System.Data.SqlClient.SqlCommand(query);
                    myCommand.Connection = myConnection;
                    myCommand.Parameters.Add("@ScheduleID", System.Data.SqlDbType.Int).Value = s.CompteurS;
                    myReader12 = myCommand.ExecuteReader();
                    List<SElement> mySelements = new List<SElement>();
                    while (myReader12.Read())
                    {
                        SElement se = readSElementSQL(myReader12);
                        mySelements.Add(se);
                        // Elements are added in schedule order. Import finds them by tempId, so
                        // their order in the list does not matter there.
                        myParams.selements.Add(se);
                    }
                    myReader12.Close();
                    myReader12.Dispose();
                    myCommand.Dispose();

                    if (mySelements.Count > 0)
                    {
                        for (int m = 0; m < mySelements.Count; m++)
                        {
                            SElement se = mySelements[m];
                            int compteurAux2 = se.CompteurSE;

                            // Items are read per element once the element reader is closed, and
                            // they are added straight to the export list.
                            query = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                            myCommand = new System.Data.SqlClient.SqlCommand(query);
                            myCommand.Connection = myConnection;
                            myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = se.CompteurSE;
                            myReader12 = myCommand.ExecuteReader();

                            List<SEItem> seis = new List<SEItem>();
                            while (myReader12.Read())
                            {
                                SEItem sei = readSEItemSQL(myReader12);
                                myParams.seitems.Add(sei);
                            }
                            myReader12.Close();
                            myReader12.Dispose();
                            myCommand.Dispose();
                        }
                    }
                }

            }

        }




        /// <param name="copyCompteurS"></param>
        /// <param name="CompteurS"></param>
        /// <param name="mode">0=copie schedule 1=copie items</param>
        public void copyScheduleElementsSQL(ref SqlConnection myConnection, int copyCompteurS, int CompteurS, int idUser, int mode, int scheduleLevelDest)
        {

            // A source id of 0 copies nothing.
            if (copyCompteurS == 0) return;
            AjouteDebugSQL("copyScheduleElementsSQL Compteur:" + copyCompteurS.ToString() + " mode=" + mode.ToString());
            // In mode 1, both id arguments are element ids, and scheduleLevelDest becomes the
            // level of each copied item.
            if (mode == 1)
            {
                //on veut juste copier les items d'un SElement vers une autre selement de même id

                //get last order in destination SElement
                string query = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                SqlCommand myCommand = new System.Data.SqlClient.SqlCommand(query);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = CompteurS;
                SqlDataReader myReader = myCommand.ExecuteReader();
                // Finds the largest order among the destination's existing items. Copied items are
                // numbered after it so they sort to the end.
                int lastOrder = 0;
                while (myReader.Read())
                {
                    SEItem si = readSEItemSQL(myReader);
                    if (si.order > lastOrder) lastOrder = si.order;
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();
                // Copies start at the maximum plus one. For example, existing orders 1, 2 and 5
                // give 6, so three copied items get 6, 7 and 8. An empty destination starts at 1.
                lastOrder++;



                // All source items are loaded and the reader is closed before any insert, since
                // inserts need the same connection.
                query = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                myCommand = new System.Data.SqlClient.SqlCommand(query);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = copyCompteurS;
                myReader = myCommand.ExecuteReader();

                List<SEItem> seisCopy = new List<SEItem>();
                while (myReader.Read())
                {
                    SEItem sei = readSEItemSQL(myReader);
                    seisCopy.Add(sei);
                }
                myReader.Close();
                myReader.Dispose();
                myCommand.Dispose();

                if (seisCopy.Count > 0)
                {
                    for (int n = 0; n < seisCopy.Count; n++)
                    {
                        SEItem sei = seisCopy[n];
                        // The post-increment gives this item the current number and advances the
                        // counter for the next one. Source items keep their relative sequence, but
                        // gaps between their old order values are not kept.
                        sei.order = lastOrder++;
                        sei.SEID = CompteurS;
                        // The copy is re-parented to the destination element and then inserted.
                        // The update that follows rewrites it through its new id.
                        sei.scheduleLevel = scheduleLevelDest;
                        creeSEItemSQL(ref myConnection, ref sei);
                        updateSEItemSQL(ref myConnection, ref sei);
                    }
                }
            }
            else
            {
                //on cherche le schedule mother
                string query;
                SqlCommand myCommand;
                SqlDataReader myReader12;

                List<Schedule> mySchedules = new List<Schedule>();

                // In the level-copy path, copyCompteurS is the source level id and CompteurS is
                // the destination level id.
                query = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=@SLevel);";
                myCommand = new System.Data.SqlClient.SqlCommand(query);
                myCommand.Connection = myConnection;
                myCommand.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = copyCompteurS;
                myReader12 = myCommand.ExecuteReader();
                while (myReader12.Read())
                {
                    Schedule s = readScheduleSQL(myReader12);
                    mySchedules.Add(s);
                }
                myReader12.Close();
                myReader12.Dispose();
                myCommand.Dispose();
                if (mySchedules.Count > 0)
                {
                    for (int n = 0; n < mySchedules.Count; n++)
                    {
                        Schedule s = mySchedules[n];
                        // compteurAux keeps the source schedule id. The create call below
                        // overwrites s.CompteurS with the new row's id, and the element query must
                        // still use the old one.
                        int compteurAux = s.CompteurS;                       

                        //correctly write new schedule for destination
                        s.SLevel = CompteurS;
                        // Inserting s gives it a new CompteurS. The update then rewrites the new
                        // row, and each call logs a type 1 entry when idUser is nonzero.
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                        updateScheduleSQL(ref myConnection, ref s, idUser);


                        query = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID));";
                        myCommand = new System.Data.SqlClient.SqlCommand(query);
                        myCommand.Connection = myConnection;
                        // The ScheduleID parameter is declared with a size of -1. This has no
                        // effect on an Int parameter, and the value is the source schedule id.
                        myCommand.Parameters.Add("@ScheduleID", System.Data.SqlDbType.Int, -1).Value = compteurAux;
                        myReader12 = myCommand.ExecuteReader();
                        List<SElement> mySelements = new List<SElement>();
                        // HasRows only guards the loop. An empty result leaves mySelements empty
                        // and skips the element copy.
                        if (myReader12.HasRows)
                        {
                            while (myReader12.Read())
                            {
                                SElement se = readSElementSQL(myReader12);
                                mySelements.Add(se);
                            }
                        }
                        myReader12.Close();
                        myReader12.Dispose();
                        myCommand.Dispose();

                        if (mySelements.Count > 0)
                        {
                            for (int m = 0; m < mySelements.Count; m++)
                            {
                                SElement se = mySelements[m];
                                // compteurAux2 holds the source element id, read before se is
                                // passed by ref to creeSElementSQL. It is used to select the
                                // source element's items.
                                int compteurAux2 = se.CompteurSE;
                                
                                //correctly assign a new owner to this element
                                se.ScheduleID = s.CompteurS;
                                // The element copy points at the new schedule and is inserted and
                                // then updated. After that, se.CompteurSE is what the copied items
                                // get as their SEID.
                                creeSElementSQL(ref myConnection, ref se);
                                updateSElementSQL(ref myConnection, ref se);


                                query = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID;";
                                myCommand = new System.Data.SqlClient.SqlCommand(query);
                                myCommand.Connection = myConnection;
                                // Items are loaded from the source element and the reader is
                                // closed before they are inserted under the copied element.
                                myCommand.Parameters.Add("@SEID", System.Data.SqlDbType.Int).Value = compteurAux2;
                                myReader12 = myCommand.ExecuteReader();

                                List<SEItem> seis = new List<SEItem>();
                                while (myReader12.Read())
                                {
                                    SEItem sei = readSEItemSQL(myReader12);
                                    seis.Add(sei);
                                }
                                myReader12.Close();
                                myReader12.Dispose();
                                myCommand.Dispose();
                                if (seis.Count > 0)
                                {
                                    for (int n2 = 0;n2< seis.Count; n2++)
                                    {
                                        SEItem sei = seis[n2];
                                        // Each item is re-parented to the new element and takes
                                        // the destination level from s.SLevel, which was set to
                                        // CompteurS above.
                                        sei.SEID = se.CompteurSE;
                                        sei.scheduleLevel = s.SLevel;

                                        creeSEItemSQL(ref myConnection, ref sei);
                                        updateSEItemSQL(ref myConnection, ref sei);

                                    }
                                }

                            }
                        }
                    }

                }
            }

        }




        /// <summary>
        /// Maps one ScheduleElements row by column position: id, name, start time, end time,
        /// schedule id and parameter text. Columns after the sixth are not read.
        /// </summary>
        public SElement readSElementSQL(SqlDataReader myReader)
        {
            SElement se = new SElement();

            //mettre a jour myConnectionEdit si "read" est modifie
            if (!myReader.IsDBNull(0)) se.CompteurSE = myReader.GetInt32(0);//mettre a jour myConnectionEdit si "read" est modifie
            // Every column is checked for NULL, so a NULL field leaves that property at the value
            // the SElement constructor gave it instead of throwing.
            if (!myReader.IsDBNull(1)) se.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2)) se._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3)) se._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4)) se.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) se.paramSE = myReader.GetString(5);
            
            return se;
        }


    }
}
