/*
 * Reads and writes user groups and schedule data in SQL Server: schedules belong to a schedule
 * level (SLevel), elements point to a schedule (ScheduleID), and element items point to an element
 * (SEID). Each public method without a connection argument opens its own SqlConnection, calls the
 * overload that takes a ref connection, and on failure stores the exception message in error
 * before closing and disposing the connection in finally. The overloads that take a connection let
 * exceptions reach their caller, except where they catch them themselves. Copy and import create
 * each row and then run the matching update on the same object. They remap source ids to new ids
 * through the tempId fields, so levels must be handled before schedules, schedules before
 * elements, and elements before items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        #region usergroups
        /// <summary>
        /// Returns the user groups ordered by name. On any exception the message goes to error and
        /// the debug log, and the list built so far is returned, so the result may be partial or
        /// empty but is never null.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupListSQL()//gets the user groups in the database 
        {
            List<TVTUserGroup> myList = new List<TVTUserGroup>();
            SqlConnection myConnection = null;
            try
            {
                // Opens with the read connection string; the query only reads.
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myString = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";
                    SqlCommand myCommand = new SqlCommand(myString);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        TVTUserGroup p = new TVTUserGroup();
                        // Columns are read by position (0 id, 1 name, 2 description, 3 log); a
                        // null column leaves the default set by new TVTUserGroup.
                        if (!myReader.IsDBNull(0)) { p.Compteur = myReader.GetInt32(0); }
                        if (!myReader.IsDBNull(1)) { p.Name = myReader.GetString(1); }
                        if (!myReader.IsDBNull(2)) { p.description = myReader.GetString(2); }
                        if (!myReader.IsDBNull(3)) { p.log = myReader.GetInt32(3); }

                        // Rights[1] to Rights[39] come from columns 4 to 42, and Rights[0] is
                        // never set. The loop stops at the first null column and leaves later
                        // rights at their defaults: if column 6 is null, only Rights[1] and
                        // Rights[2] are filled. The row must have at least 43 columns and Rights
                        // at least 40 entries, otherwise the read throws, the catch ends the list,
                        // and the current group is not added.
                        int j = 0;
                        for (j = 1; j < 40; j++)
                        {
                            if (myReader.IsDBNull(3 + j)) break; else
                                p.Rights[j] = myReader.GetBoolean(3 + j);
                        }
                        myList.Add(p);
                    }
                    // The reader is closed before finally closes the connection.
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL("getTVTUserGroupListCE: error:" + error);
            }
            finally
            {
                // The connection may still be closed if Open threw, so it is closed only when open
                // and disposed in every case.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            return myList;
        }
        #endregion
        #region schedules
        /// <summary>
        /// Maps the reader's current row to a Schedule, so the caller must already have called Read
        /// on a query that returns the Schedules columns in table order. Columns 0 to 6 are read
        /// without null checks, so a null in any of them throws to the caller. Only column 7, the
        /// last-modified date, may be null, in which case lastModified keeps its default.
        /// </summary>
        public Schedule readScheduleSQL(SqlDataReader myReader)//reads a schedule from database
        {
            Schedule p = new Schedule();

            p.CompteurS = myReader.GetInt32(0);//the loaded id from database
            p.SName = myReader.GetString(1);//schedule name
            p.SDay = myReader.GetDateTime(2);//reafult date for schedule or start date
            p.SDefaultSchedule = myReader.GetInt32(3);//default schedule type
            p.SType = myReader.GetInt32(4);//schedule type
            p.SDValid = myReader.GetDateTime(5);//end date 
            p.SLevel = myReader.GetInt32(6);//the schedule level number
            if (!myReader.IsDBNull(7)) { p.lastModified = myReader.GetDateTime(7); }//scheule last modified
            // The two Trouve fields are reset to 0 on every schedule read from the database.
            p.STypeTrouve = 0;
            p.TrouveCompteurS = 0;
            return p;
        }
        /// <summary>
        /// Inserts s as a new Schedules row and writes the new row id back into s.CompteurS. Errors
        /// from the insert or the id query reach the caller. Errors while logging are swallowed, so
        /// a failed log does not fail the creation. An idUser of 0 skips logging.
        /// </summary>
        public void creeScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)//creates a schedule in database, idUser =0 means no log 
        {
            string myString = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[lastModifiedDate],[SLevel]) VALUES (";
            myString += "@SName,";
            myString += "@maDate1,";
            // The three integer fields are written as quoted literals that SQL Server converts to
            // the column type; the name and the dates go through parameters.
            myString += "'" + s.SDefaultSchedule.ToString() + "',";
            myString += "'" + s.SType.ToString() + "',";
            myString += "@maDate2,";
            myString += "@maDate3,";
            myString += "'" + s.SLevel.ToString() + "');";
            // A null name becomes an empty string before it is bound, and the caller's object is
            // changed too.
            if (s.SName == null) s.SName = "";
            SqlCommand myCommand = new SqlCommand(myString);
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            // lastModifiedDate is always the current time, not s.lastModified.
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // The id is read on the same connection right after the insert; ExecuteScalar returns
            // a numeric that Convert turns into the int id.
            myString = "Select @@Identity";
            myCommand.CommandText = myString;
            s.CompteurS = Convert.ToInt32(myCommand.ExecuteScalar());//affect Compteur
            myCommand.Dispose();//clean
            if (idUser != 0)
            {
                try
                {
                    logs SLog = new logs();
                    SLog.dt = DateTime.Now;
                    SLog.idElt = s.CompteurS;
                    SLog.idUser = idUser;
                    SLog.type = 1;
                    // The log text shows the start date as day/month/year with the fr-FR culture,
                    // for example "create schedule name=Morning date=05/03/2024,level=7".
                    System.Globalization.CultureInfo myCulture = new System.Globalization.CultureInfo("fr-FR");
                    SLog.Param1 = "create schedule name=" + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", myCulture) + ",level=" + s.SLevel.ToString();
                    logsInsertSQL(myConnection, SLog);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Opens its own connection for a single last-modified update. An id of 0 or less does
        /// nothing. The inner overload catches its own errors, so this catch only sees failures to
        /// open the connection.
        /// </summary>
        public void updateScheduleLastModifiedSQL(int id, DateTime dt)//update a schedule lastModified
        {
            if (id <= 0) return;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateScheduleLastModifiedSQL(ref myConnection, id, dt);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL("updateScheduleLastModifiedSQL error1:" + myException.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets only lastModifiedDate on the row whose CompteurS equals id. A missing row changes
        /// nothing without an error. Exceptions are written to the debug log and not rethrown, so
        /// the caller cannot tell whether the update succeeded.
        /// </summary>
        public void updateScheduleLastModifiedSQL(ref SqlConnection myConnection, int id, DateTime dt)//update a schedule lastModified
        {
            if (id <= 0) return;
            AjouteDebugSQL("updateScheduleLastModifiedSQL id=" + id.ToString());
            try
            {
                string myString = "UPDATE Schedules SET Schedules.[lastModifiedDate]=@maDate";
                myString += " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(myString);

                myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = dt;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();//clean
            }
            catch (Exception ex)
            {
                AjouteDebugSQL("updateScheduleLastModifiedSQL error:" + ex.Message);
            }
        }
        /// <summary>
        /// Rewrites every column of the row identified by s.CompteurS from s. If no row has that
        /// id, nothing changes and no error is raised. Errors from the update reach the caller,
        /// while errors in the optional log for a nonzero idUser are swallowed.
        /// </summary>
        public void updateScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)//updates a schedule in database
        {
            string myString = "UPDATE Schedules SET Schedules.[SName]=@SName,";
            myString += " Schedules.[SDay]=@maDate1,";
            myString += " Schedules.[SDefaultSchedule]='" + s.SDefaultSchedule.ToString() + "',";
            myString += " Schedules.[SType]='" + s.SType.ToString() + "',";
            myString += " Schedules.[SDValid]=@maDate2,";
            // As in the insert, lastModifiedDate becomes the current time, whatever s.lastModified
            // holds.
            myString += " Schedules.[lastModifiedDate]=@maDate3,";
            myString += " Schedules.[SLevel]='" + s.SLevel.ToString() + "'";
            myString += " WHERE ((Schedules.CompteurS)=" + s.CompteurS.ToString() + ");";
            if (s.SName == null) s.SName = "";
            SqlCommand myCommand = new SqlCommand(myString);
            myCommand.Parameters.Add("@maDate1", System.Data.SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add("@maDate2", System.Data.SqlDbType.DateTime).Value = s.SDValid;
            myCommand.Parameters.Add("@maDate3", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add("@SName", System.Data.SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();//clean
            if (idUser != 0)
            {
                try
                {
                    logs SLog = new logs();
                    SLog.dt = DateTime.Now;
                    SLog.idElt = s.CompteurS;
                    SLog.idUser = idUser;
                    SLog.type = 1;
                    System.Globalization.CultureInfo myCulture = new System.Globalization.CultureInfo("fr-FR");
                    // Uses the same fr-FR day/month/year date text as the creation log.
                    SLog.Param1 = "update schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", myCulture) + ",level=" + s.SLevel.ToString();
                    logsInsertSQL(myConnection, SLog); 
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// A CompteurS of 0 marks a schedule that is not yet stored: it is inserted and receives
        /// its new id in s.CompteurS. Any other value updates the existing row. Errors only set
        /// error and are not written to the debug log. The connection uses the read connection
        /// string even though this method writes.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref Schedule s, int idUser)// creates a schedule in database or updates a schedule in database
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    if (s.CompteurS == 0)
                    {
                        this.creeScheduleSQL(ref myConnection, ref s, idUser);
                    }
                    else
                    {
                        this.updateScheduleSQL(ref myConnection, ref s, idUser);
                    }
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Makes the same insert-or-update choice as the overload above, on the caller's open
        /// connection, and lets exceptions reach the caller.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)// creates a schedule in database or updates a schedule in database
        {
            if (s.CompteurS == 0)
            {
                this.creeScheduleSQL(ref myConnection, ref s, idUser);
            }
            else
            {
                this.updateScheduleSQL(ref myConnection, ref s, idUser);
            }
        }
        /// <summary>
        /// Deletes a schedule together with its elements and their items, and adds a type 6 log
        /// entry when idUser is nonzero. A nonzero except names one element that is left out: its
        /// row and its items stay, while the schedule row is still deleted. Example: with elements
        /// 10, 11 and 12 and except 11, the items of 10 and 12 go, then elements 10 and 12, then
        /// the schedule, and element 11 remains. A compteurS of 0 does nothing. Nothing here
        /// catches errors, including logging errors.
        /// </summary>
        public void detruitScheduleSQL(ref SqlConnection myConnection, int compteurS, int idUser, int except)//destroy a schedule  
        {
            if (compteurS == 0) return;
            AjouteDebugSQL("doit detruire Schedule Compteur:" + compteurS.ToString());
            string myString = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            SqlCommand myCommand = new SqlCommand(myString);
            myCommand.Connection = myConnection;
            // Element ids are collected first and the reader is closed before any delete, because
            // a SqlConnection without multiple active result sets cannot run another command while
            // a reader is open.
            SqlDataReader myReader = myCommand.ExecuteReader();
            List<int> mySEList = new List<int>();
            while (myReader.Read())
            {
                var p = readSElementSQL(myReader);
                if (except != 0)
                {
                    if (p.CompteurSE != except)
                    {
                        mySEList.Add(p.CompteurSE);
                    }
                }
                else
                {
                    mySEList.Add(p.CompteurSE);
                }
            }
            myReader.Close();
            myReader.Dispose();
            if (mySEList.Count > 0)
            {
                // For each element the items are deleted before the element row, and all elements
                // go before the schedule row, so children are always removed ahead of the rows
                // they reference.
                for (int i = 0; i < mySEList.Count; i++)
                {
                    myString = "DELETE FROM ScheduleElementItems WHERE SEID=" + mySEList[i].ToString() + ";";
                    {
                        SqlCommand myCommand1 = new SqlCommand(myString);
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();//clean
                    }

                    myString = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + mySEList[i].ToString() + "));";
                    SqlCommand myCommand2 = new SqlCommand(myString);
                    myCommand2.Connection = myConnection;
                    myCommand2.ExecuteNonQuery();
                    myCommand2.Dispose();//clean
                }
            }
            myString = "DELETE FROM Schedules WHERE ((CompteurS)=" + compteurS.ToString() + ");";
            SqlCommand myCommand3 = new SqlCommand(myString);
            myCommand3.Connection = myConnection;
            myCommand3.ExecuteNonQuery();
            myCommand3.Dispose();//clean
            if (idUser != 0)
            {
                logs SLog = new logs();
                SLog.dt = DateTime.Now;
                SLog.idElt = compteurS;
                SLog.idUser = idUser;
                SLog.type = 6;
                logsInsertSQL(myConnection, SLog);
            }
        }

        #endregion
        #region SchedelementselementSQL
        /// <summary>
        /// Opens a connection with the main connection string, runs the copy described on the
        /// overload below, and after it succeeds adds a type 12 log entry against the destination
        /// CompteurS when idUser is nonzero. Errors go to error and the debug log. If the copy
        /// fails part way, the rows already created stay.
        /// </summary>
        public void copyScheduleElementsSQL(int copyCompteurS, int CompteurS, int idUser, int mode = 0, int scheduleLevelDest = 0)// copies the content of copyCompteurS into CompteurS
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    copyScheduleElementsSQL(ref myConnection, copyCompteurS, CompteurS, idUser, mode, scheduleLevelDest);
                    if (idUser != 0)
                    {
                        logs SLog = new logs();
                        SLog.dt = DateTime.Now;
                        SLog.idElt = CompteurS;
                        SLog.idUser = idUser;
                        SLog.type = 12;
                        logsInsertSQL(myConnection, SLog);
                    }

                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL("copyScheduleElementsSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Opens a connection with the main connection string and runs the import into
        /// myParams.destScheduleLevel for company myCompanyID. Errors go to error and the debug
        /// log, and rows created before a failure stay in place.
        /// </summary>
        public void importerDatabasePartieSQL(exportDatabaseParameters myParams, int myCompanyID)// imports exported schedule data under the destination schedule level
        {
            AjouteDebugSQL("importerDatabasePartieSQL P1");
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    importerDatabasePartieSQL(ref myConnection, myParams,myCompanyID);
                }
                else
                {
                    AjouteDebugSQL("importerDatabasePartieSQL P2");
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL("importerDatabasePartieSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Opens a connection and fills the lists of myParams with the schedules, elements and
        /// items of schedule level compteurS. Errors go to error and the debug log, and the lists
        /// keep whatever was added before the failure.
        /// </summary>
        public void exportScheduleElementsSQL(exportDatabaseParameters myParams, int compteurS)// exports the schedules of schedule level compteurS
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    exportScheduleElementsSQL(ref myConnection, myParams, compteurS);
                }
            }
            catch (Exception myException)
            {
                error = myException.Message;
                AjouteDebugSQL("exportScheduleElementsSQL error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Recreates exported data under myParams.destScheduleLevel in five passes: levels, level
        /// parents, schedules, elements, items. Each pass turns the source ids from the export into
        /// the new ids of rows created earlier, using the tempId fields, and skips with a "not
        /// normal" debug line any record it cannot map. Nothing is rolled back if a later pass
        /// fails.
        /// </summary>
        public void importerDatabasePartieSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams, int myCompanyID)//imports exported schedule data under the destination schedule level
        {
            AjouteDebugSQL("importerDatabasePartieSQL");
            if (myParams != null)
            {
                if (myParams.scheduleLevels != null && myParams.scheduleLevels.Count > 0)
                {
                    // First pass: the source id goes into tempId and the source parent into
                    // tempLevelId, then a new sub level is created under the destination and its
                    // id replaces compteur. Every level starts under the destination and is moved
                    // in the next pass.
                    for (int i = 0; i < myParams.scheduleLevels.Count; i++) {
                        ScheduleLevels p = myParams.scheduleLevels[i];
                        myParams.scheduleLevels[i].tempId = p.compteur;
                        myParams.scheduleLevels[i].tempLevelId = p.level;
                        myParams.scheduleLevels[i].compteur = this.ScheduleLevelsAddSubLevelSQL(myCompanyID, myParams.destScheduleLevel, p.name,p.paramSL,myParams.destScheduleLevel);
                    }
                    AjouteDebugSQL("importerDatabasePartieSQL have created " + myParams.scheduleLevels.Count.ToString() + " schedule levels");
                    // Second pass picks the new parent. Example: with destination 100 and exported
                    // levels A (id 5, parent 2) and B (id 7, parent 5) that became 201 and 202,
                    // and scheduleLevelIDs [5], A's tempId 5 is in the list, so A goes under 100.
                    // B's tempLevelId 5 matches A's tempId, so B goes under 201.
                    for (int i = 0; i < myParams.scheduleLevels.Count; i++)
                    {
                        int myTemp = 0;
                        ScheduleLevels o = (ScheduleLevels)myParams.scheduleLevels[i];
                        // A parent of 0 is reported and attached to the destination.
                        if (o.level == 0)
                        {
                            myTemp = myParams.destScheduleLevel;
                            AjouteDebugSQL("!!! not normal importerDatabasePartieSQL head level found for "+o.name);
                        }
                        else
                        if (myParams.scheduleLevelIDs != null && myParams.scheduleLevelIDs.Count > 0)
                        {
                            // Levels whose source id is in scheduleLevelIDs were the roots of the
                            // export and are attached directly to the destination.
                            for (int j = 0; j < myParams.scheduleLevelIDs.Count; j++)
                            {
                                if (myParams.scheduleLevelIDs[j] == o.tempId)
                                {
                                    myTemp = myParams.destScheduleLevel;
                                    break;
                                }
                            }
                        }
                        if(myTemp== 0) {
                            // Any other level takes the new id of the exported level whose source
                            // id equals its source parent.
                            for (int j = 0; j < myParams.scheduleLevels.Count; j++)
                            {
                                if (myParams.scheduleLevels[j].tempId == o.tempLevelId)
                                {
                                    myTemp = myParams.scheduleLevels[j].compteur;
                                    break;
                                }
                            }
                        }
                        // If no parent is found, the level stays where the first pass created it,
                        // directly under the destination, and is not updated.
                        if (myTemp == 0) {
                            AjouteDebugSQL("!!! not normal1 importerDatabasePartieSQL for "+o.name);
                        }
                        else
                        {
                            // level becomes the new parent, and masterLevel is always the
                            // destination. Both update methods are called with 0 as their second
                            // argument.
                            o.level = myTemp;
                            o.masterLevel = myParams.destScheduleLevel;
                            this.ScheduleLevelsUpdateSQL(o, 0);
                            ScheduleLevelsUpdateLevelSQL(o, 0);
                        }
                    }


                }
                
                if (myParams.schedules != null && myParams.schedules.Count > 0)
                {
                    AjouteDebugSQL("myParams.schedules.Count=" + myParams.schedules.Count.ToString());
                    for (int i = 0; i < myParams.schedules.Count; i++)
                    {
                        int myTemp = 0;
                        Schedule r = (Schedule)myParams.schedules[i];
                        // Finds the level whose source id matches the schedule's source SLevel.
                        // The loop does not break, so if several match, the last one wins.
                        for (int j = 0; j < myParams.scheduleLevels.Count; j++)
                        {
                            if (myParams.scheduleLevels[j].tempId == r.SLevel)
                            {
                                myTemp = myParams.scheduleLevels[j].compteur;
                            }
                        }
                        if (myTemp == 0)
                        {
                            AjouteDebugSQL("!!! not normal2 importerDatabasePartieSQL SLevel=0 for " + r.CompteurS.ToString() + " level=" + r.SLevel.ToString() + " last Modified=" + r.lastModified.ToShortDateString());
                        }
                        else
                        {
                            // The source id and level are kept in tempId and tempLevelId before
                            // creeScheduleSQL replaces CompteurS with the new row id. The next
                            // pass matches elements through tempId. Passing 0 as idUser writes no
                            // log.
                            r.tempId = r.CompteurS;
                            r.tempLevelId = r.SLevel;
                            r.SLevel = myTemp;
                            creeScheduleSQL(ref myConnection, ref r, 0);
                            updateScheduleSQL(ref myConnection, ref r, 0);
                        }
                    }
                }
                if (myParams.selements != null && myParams.selements.Count > 0)
                {
                    AjouteDebugSQL("myParams.selements.Count=" + myParams.selements.Count.ToString());
                    for (int i = 0; i < myParams.selements.Count; i++)
                    {
                        int myTemp = 0;
                        int myTempScheduleId = 0;
                        SElement r = (SElement)myParams.selements[i];
                        // Finds the new schedule id and level of the element's source schedule
                        // through the tempId kept in the previous pass; as above, the last match
                        // wins.
                        for (int j = 0; j < myParams.schedules.Count; j++)
                        {
                            if (myParams.schedules[j].tempId == r.ScheduleID)
                            {
                                myTempScheduleId = myParams.schedules[j].CompteurS;
                                myTemp = myParams.schedules[j].SLevel;
                            }
                        }
                        if (myTempScheduleId == 0 || myTemp == 0)
                        {
                            AjouteDebugSQL("!!! not normal3 importerDatabasePartieSQL SLevel=0 for " + r.CompteurSE.ToString());
                        }
                        else
                        {
                            // tempId keeps the source element id so the items pass can find this
                            // element. That pass then takes CompteurSE, as set by creeSElementSQL,
                            // as the element's new id.
                            r.tempId = r.CompteurSE;
                            r.scheduleLevel = myTemp;
                            r.ScheduleID = myTempScheduleId;
                            creeSElementSQL(ref myConnection, ref r);
                            updateSElementSQL(ref myConnection, ref r);
                        }
                    }

                }
                // Media items map a source id in compteur to a destination id in tempId. Those
                // with tempId 0 are only reported here, and the items that use them are skipped in
                // the next pass.
                for (int i = 0; i < myParams.mediaItems.Count; i++)
                {
                    if (myParams.mediaItems[i].tempId == 0)
                    {
                        AjouteDebugSQL("!!! pas trouvé tempID for=" + myParams.mediaItems[i].compteur.ToString() + " name="+ myParams.mediaItems[i].name);
                    }
                }
                if (myParams.seitems != null && myParams.seitems.Count > 0)
                {
                    for (int i = 0; i < myParams.seitems.Count; i++)
                    {
                        int myTemp = 0;
                        int myTempScheduleId = 0;
                        int mySLevel = 0;
                        int myTempMediaId = 0;
                        SEItem r = (SEItem)myParams.seitems[i];
                        // Takes the element's new id, its new schedule id (kept in mySLevel) and
                        // its new level; an item needs all three nonzero and a mapped media id.
                        for (int j = 0; j < myParams.selements.Count; j++)
                        {
                            if (myParams.selements[j].tempId == r.SEID)
                            {
                                myTempScheduleId = myParams.selements[j].CompteurSE;
                                mySLevel = myParams.selements[j].ScheduleID;
                                myTemp = myParams.selements[j].scheduleLevel;
                            }
                        }
                        for (int j = 0; j < myParams.mediaItems.Count; j++)
                        {
                            if (myParams.mediaItems[j].compteur == r.MediaItemID)
                            {
                                myTempMediaId = myParams.mediaItems[j].tempId;
                                break;
                            }
                        }
                        if (mySLevel == 0 || myTemp == 0 || myTempScheduleId == 0)
                        {
                            AjouteDebugSQL("!!! not normal4 importerDatabasePartieSQL for "+r.CompteurSEI.ToString());
                        }
                        else
                        if (myTempMediaId == 0)
                        {
                            AjouteDebugSQL("!!! not normal5 importerDatabasePartieSQL MediaItemID=0 for " + r.CompteurSEI.ToString());
                        }
                        else
                        {
                            // Items are remapped to the new element, level and media, then created
                            // and rewritten with the same values.
                            r.scheduleLevel = myTemp;
                            r.SEID = myTempScheduleId;
                            r.MediaItemID = myTempMediaId;
                            creeSEItemSQL(ref myConnection, ref r);
                            updateSEItemSQL(ref myConnection, ref r);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends to the existing lists in myParams every schedule of level compteurS, the
        /// elements of those schedules and the items of those elements. The ids stay the source
        /// ids, which the import later uses as tempId keys. Schedule levels and media items are not
        /// collected here. A compteurS of 0 adds nothing.
        /// </summary>
        public void exportScheduleElementsSQL(ref SqlConnection myConnection, exportDatabaseParameters myParams, int compteurS)//exports the schedules, elements and items of schedule level compteurS, nothing if it is 0
        {
            if (compteurS == 0) return;
            AjouteDebugSQL("exportScheduleElementsSQL Compteur:" + compteurS.ToString());
            string myString = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + compteurS.ToString() + ");";
            SqlCommand myCommand = new SqlCommand(myString);
            myCommand.Connection = myConnection;
            SqlDataReader myReader = myCommand.ExecuteReader();
            List<Schedule> myScheduleList = new List<Schedule>();
            while (myReader.Read())
            {
                Schedule p = readScheduleSQL(myReader);
                // Each schedule goes both into the export and into a local list that drives the
                // element queries once this reader is closed.
                myParams.schedules.Add(p);
                myScheduleList.Add(p);
            }
            myReader.Close();
            myReader.Dispose();
            if (myScheduleList.Count > 0)
            {
                for (int i = 0; i < myScheduleList.Count; i++)
                {
                    Schedule sch = (Schedule)myScheduleList[i];
                    myString = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + sch.CompteurS.ToString() + "));";
                    myCommand = new SqlCommand(myString);
                    myCommand.Connection = myConnection;
                    // Each reader is closed before the next query runs, because the same
                    // connection serves every query.
                    myReader = myCommand.ExecuteReader();
                    List<SElement> mySEList = new List<SElement>();
                    while (myReader.Read())
                    {
                        var p = readSElementSQL(myReader);
                        mySEList.Add(p);
                        myParams.selements.Add(p);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (mySEList.Count > 0)
                    {
                        for (int k = 0; k < mySEList.Count; k++)
                        {
                            SElement se = (SElement)mySEList[k];
                            myString = "SELECT * FROM ScheduleElementItems WHERE SEID=" + se.CompteurSE.ToString() + ";";
                            myCommand = new SqlCommand(myString);
                            myCommand.Connection = myConnection;
                            myReader = myCommand.ExecuteReader();
                            while (myReader.Read())
                            {
                                var q = readSEItemSQL(myReader);
                                myParams.seitems.Add(q);
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Behaves in one of two ways. In mode 1, copyCompteurS and CompteurS are element ids, and
        /// the source element's items are appended to the destination element with
        /// scheduleLevelDest as their level. In any other mode, both are schedule level ids, and
        /// every schedule of the source level is cloned into the destination level with its
        /// elements and items. A copyCompteurS of 0 does nothing. Errors reach the caller, and rows
        /// created before an error stay.
        /// </summary>
        public void copyScheduleElementsSQL(ref SqlConnection myConnection, int copyCompteurS, int CompteurS, int idUser,int mode, int scheduleLevelDest) //copies Element CompteurSE into Element CompteurS
        {
            if (copyCompteurS == 0) return;
            AjouteDebugSQL("copyScheduleElementsSQL Compteur:" + copyCompteurS.ToString()+" mode="+mode.ToString());
            string myString;
            if (mode == 1)
            {
                // Finds the highest item order already in the destination element so the copies
                // come after it.
                myString = "SELECT * FROM ScheduleElementItems WHERE SEID=" + CompteurS.ToString() + ";";
                SqlCommand myCommand = new SqlCommand(myString);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                int maxOrder = 0;
                while (myReader.Read())
                {
                    var p = readSEItemSQL(myReader);
                    if (p.order > maxOrder) maxOrder = p.order;
                }
                myReader.Close();
                myReader.Dispose();
                // Example: existing orders 1, 4 and 2 give a maximum of 4, so three copied items
                // get orders 5, 6 and 7 in the order they were read. With an empty destination the
                // first copy gets order 1.
                maxOrder++;
                myString = "SELECT * FROM ScheduleElementItems WHERE SEID=" + copyCompteurS.ToString() + ";";
                myCommand = new SqlCommand(myString);
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                List<SEItem> mySIList = new List<SEItem>();
                while (myReader.Read())
                {
                    var p = readSEItemSQL(myReader);
                    mySIList.Add(p);
                }
                myReader.Close();
                myReader.Dispose();
                if (mySIList.Count > 0)
                {
                    for (int i = 0; i < mySIList.Count; i++)
                    {
                        SEItem p = (SEItem)mySIList[i];
                        p.order = maxOrder++;
                        p.SEID = CompteurS;
                        p.scheduleLevel = scheduleLevelDest;
                        creeSEItemSQL(ref myConnection, ref p);
                        updateSEItemSQL(ref myConnection, ref p);
                    }
                }
            }
            else
            {

                // Reads every schedule of the source level first, so its reader is closed before
                // any insert runs.
                myString = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + copyCompteurS.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(myString);
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                List<Schedule> myScheduleList = new List<Schedule>();
                while (myReader.Read())
                {
                    Schedule p = readScheduleSQL(myReader);
                    myScheduleList.Add(p);
                }
                myReader.Close();
                myReader.Dispose();
                if (myScheduleList.Count > 0)
                {
                    for (int i = 0; i < myScheduleList.Count; i++)
                    {
                        Schedule sch = (Schedule)myScheduleList[i];
                        // The source id is saved because creeScheduleSQL overwrites sch.CompteurS
                        // with the new row id, and the element query must still use the source
                        // schedule.
                        int myCompteurS = sch.CompteurS;
                        sch.SLevel = CompteurS;
                        // idUser is passed on, so a nonzero value writes one create log and one
                        // update log for each cloned schedule.
                        creeScheduleSQL(ref myConnection, ref sch, idUser);
                        updateScheduleSQL(ref myConnection, ref sch, idUser);
                        myString = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + myCompteurS.ToString() + "));";
                        myCommand = new SqlCommand(myString);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();
                        List<SElement> mySEList = new List<SElement>();
                        while (myReader.Read())
                        {
                            var p = readSElementSQL(myReader);
                            mySEList.Add(p);
                        }
                        myReader.Close();
                        myReader.Dispose();
                        if (mySEList.Count > 0)
                        {
                            for (int k = 0; k < mySEList.Count; k++)
                            {
                                SElement se = (SElement)mySEList[k];
                                // The source element id is saved before creeSElementSQL, and
                                // se.CompteurSE afterwards serves as the SEID of the copied items.
                                int mySELeCompteurSE = se.CompteurSE;
                                se.ScheduleID = sch.CompteurS;
                                creeSElementSQL(ref myConnection, ref se);
                                updateSElementSQL(ref myConnection, ref se);
                                myString = "SELECT * FROM ScheduleElementItems WHERE SEID=" + mySELeCompteurSE.ToString() + ";";
                                myCommand = new SqlCommand(myString);
                                myCommand.Connection = myConnection;
                                myReader = myCommand.ExecuteReader();
                                List<SEItem> mySIList = new List<SEItem>();
                                while (myReader.Read())
                                {
                                    var p = readSEItemSQL(myReader);
                                    mySIList.Add(p);
                                }
                                myReader.Close();
                                myReader.Dispose();
                                if (mySIList.Count > 0)
                                {
                                    for (int kk = 0; kk < mySIList.Count; kk++)
                                    {
                                        SEItem si = (SEItem)mySIList[kk];
                                        si.SEID = se.CompteurSE;
                                        // sch.SLevel was set to CompteurS above, so every copied
                                        // item is placed in the destination level.
                                        si.scheduleLevel = sch.SLevel;
                                        creeSEItemSQL(ref myConnection, ref si);
                                        updateSEItemSQL(ref myConnection, ref si);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Maps the current row of a ScheduleElements query by column position: 0 id, 1 name, 2
        /// start, 3 end, 4 schedule id, 5 parameters. Each column is checked for null, and a null
        /// column leaves the default of new SElement. The caller must have called Read, and the
        /// query must return the columns in table order, as the ScheduleElements.* queries in this
        /// class do.
        /// </summary>
        public SElement readSElementSQL(SqlDataReader myReader)//read a schedule elemennt from database
        {
            var p = new SElement();
            if (!myReader.IsDBNull(0)) { p.CompteurSE = myReader.GetInt32(0); }
            if (!myReader.IsDBNull(1)) { p.SEName = myReader.GetString(1); }
            if (!myReader.IsDBNull(2)) { p._StartTime = myReader.GetDateTime(2); }
            if (!myReader.IsDBNull(3)) { p._EndTime = myReader.GetDateTime(3); }
            if (!myReader.IsDBNull(4)) { p.ScheduleID = myReader.GetInt32(4); }
            if (!myReader.IsDBNull(5)) { p.paramSE = myReader.GetString(5); }

            return p;

        }

        #endregion
    }
}
