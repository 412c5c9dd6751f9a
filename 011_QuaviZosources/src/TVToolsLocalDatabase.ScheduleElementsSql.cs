/*
 * Data access for schedule elements (rows of ScheduleElements) and their items (rows of
 * ScheduleElementItems, linked by SEID) on SQL Server. Public wrappers open their own
 * SqlConnection, call a core overload that takes the open connection by ref, and close and dispose
 * it in finally. On failure they keep ex.Message in the shared error field and return what they
 * have. Readers on a connection are closed before the next command runs on it, so child items are
 * only loaded once the element reader is finished. Writes that carry a nonzero idUser, and all
 * deletes, also add a row through logsInsertSQL on the same connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Returns the elements of one schedule, ordered by StartTime, each with its items filled
        /// in. If opening or reading throws, the elements read so far are still returned and error
        /// holds the message.
        /// </summary>
        public List<SElement> getScheduleElementsSQL(int ScheduleID)
        {
            List<SElement> schedElt = new List<SElement>();
            SElement? SElt = null;
            SqlDataReader? myReader = null;
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // ScheduleID is an int, so its ToString text is placed directly in the WHERE
                    // clause.
                    myReader = new SqlCommand("SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + ScheduleID.ToString() + ")) ORDER BY ScheduleElements.StartTime;", myConnection).ExecuteReader();
                    while (myReader.Read())
                    {
                        SElt = readSElementSQL(myReader);
                        schedElt.Add(SElt);
                    }
                    // The reader is closed before any item query, because the item loads reuse
                    // this same connection and need it free.
                    myReader.Close();
                    myReader.Dispose();
                    // Second pass: each element's items are appended to its _seil by
                    // readAllSEItemOfSElementSQL, one query per element.
                    if (schedElt.Count > 0)
                        for (int i = 0; i < schedElt.Count; i++)
                            readAllSEItemOfSElementSQL(ref myConnection, schedElt[i]);
                }
            }
            catch (Exception ex)
            {
                // An exception only sets error; callers must check it, because the returned list
                // may be empty or partly filled.
                error = ex.Message;
            }
            finally
            {
                // The connection is closed only if it reached Open, and it is disposed in every
                // case, including when Open itself threw.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return schedElt;
        }

        /// <summary>
        /// Fills s.sel with the elements whose ScheduleID equals s.CompteurS, then loads each one's
        /// items. The caller owns the open connection, and any exception goes to the caller. Rows
        /// are appended, so anything already in s.sel stays there.
        /// </summary>
        public void readAllSElementOfScheduleSQL(ref SqlConnection myConnection, Schedule s)
        {
            SqlDataReader myReader = new SqlCommand("SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS.ToString() + ")) ORDER BY ScheduleElements.StartTime;", myConnection).ExecuteReader();
            while (myReader.Read())
            {
                SElement SElt = readSElementSQL(myReader);
                s.sel.Add(SElt);
            }
            myReader.Close();
            myReader.Dispose();
            // Items are read only after the element reader is closed, for the same
            // one-reader-per-connection reason as in getScheduleElementsSQL.
            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                    readAllSEItemOfSElementSQL(ref myConnection, s.sel[i]);
            }
        }

        /// <summary>
        /// Opens a read connection just to append the items of se to se._seil. Failures are kept in
        /// error and also passed to AjouteDebugSQL.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SElement se)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    readAllSEItemOfSElementSQL(ref myConnection, se);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("readAllSEItemOfSElementSQL error:" + error);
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
        /// Wrapper that opens a connection on myConnectionStringRead and inserts se through the
        /// core overload, which writes the new key back into se.CompteurSE.
        /// </summary>
        public void creeSElementSQL(ref SElement se)
        {			
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSElementSQL(ref myConnection, ref se);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("creeSElementSQL error:" + error);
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
        /// Saves se's name, times and paramSE, then stamps dt as the last modification of the
        /// schedule se.ScheduleID. Both run on one connection; if the update throws, the stamp is
        /// skipped.
        /// </summary>
        public void updateSElementSQL(ref SElement se, DateTime dt)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementSQL(ref myConnection, ref se);
                    //we update the schedule
                    updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, dt);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateSElement error:" + error);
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
        /// Inserts se as a new ScheduleElements row and sets se.CompteurSE to the identity the
        /// server generated. The caller must pass an open connection.
        /// </summary>
        public void creeSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            string strSQL = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            strSQL += "@SEName,";
            strSQL += "@maDate1,";
            strSQL += "@maDate2,";
            // ScheduleID goes into the SQL as quoted text, e.g. 7 becomes '7'; the other values
            // are bound parameters.
            strSQL += "'" + se.ScheduleID.ToString() + "',";
            strSQL += "@paramSE);";
            // Null SEName and paramSE are replaced with "" on se itself, so the caller sees this
            // change after the call.
            if (se.SEName == null) se.SEName = "";
            if (se.paramSE == null) se.paramSE = "";
            SqlCommand myCommand = new SqlCommand(strSQL);

            myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            // Empty paramSE is bound with size 255. Otherwise the size is (length + 1) * 2, e.g.
            // "abc" gives (3 + 1) * 2 = 8.
            if (se.paramSE == null || se.paramSE == "")
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int tempLength = se.paramSE.Length;
                tempLength = tempLength + 1;
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, tempLength * 2).Value = se.paramSE;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // The same command object and connection are reused for SELECT @@IDENTITY, so the
            // session's last identity, produced by the INSERT just run, is read back.
            strSQL = "Select @@Identity";
            myCommand.CommandText = strSQL;
            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }


        /// <summary>
        /// Rewrites SEName, StartTime, EndTime and paramSE of the row whose CompteurSE equals
        /// se.CompteurSE. ScheduleID is left as it is. If no row matches, nothing changes and no
        /// error is raised.
        /// </summary>
        public void updateSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            string strSQL= "UPDATE ScheduleElements SET [SEName]=@SEName," +
                " [StartTime]=@maDate1," +
                " [EndTime]=@maDate2," +
                " [paramSE]=@paramSE" +
                " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";

            // Only SEName is replaced with "" here. A null paramSE is handled below by binding ""
            // without changing se.
            if (se.SEName == null) se.SEName = "";

            SqlCommand myCommand = new SqlCommand(strSQL);
            myCommand.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            if (se.paramSE == null || se.paramSE == "")
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int tempLength = se.paramSE.Length;
                tempLength = tempLength + 1;
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, tempLength * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Moves an element to another schedule by rewriting only its ScheduleID to se.ScheduleID.
        /// The SQL text is sent to AjouteDebugSQL before it runs, and an exception only sets error.
        /// </summary>
        public void updateSElementLevelSQL(SElement se)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string strSQL = "UPDATE ScheduleElements SET [ScheduleID]='" + se.ScheduleID.ToString() + "'";
                    strSQL += " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";
                    AjouteDebugSQL("updateSElementLevel:" + strSQL);
                    SqlCommand myCommand = new SqlCommand(strSQL);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Saves se with the insert-or-update logic below for scheduleID, logging as idUser. It
        /// then stamps dt on that schedule's last modification, all on one read connection.
        /// </summary>
        public void updateSElementSQL(ref SElement se,int scheduleID, int idUser, DateTime dt)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementOuCreeSQL(ref myConnection, ref se,scheduleID,idUser);
                    // we update the schedule
                    updateScheduleLastModifiedSQL(ref myConnection, scheduleID, dt);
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Insert-or-update for one element. CompteurSE 0 always means a new row that takes
        /// scheduleID. A nonzero key is looked up first: if the row exists it is updated, otherwise
        /// it is inserted and se.CompteurSE is replaced by the new identity.
        /// </summary>
        public void updateSElementOuCreeSQL(ref SqlConnection myConnection, ref SElement se,int scheduleID, int idUser)
        {
            // cas particulier : nouveau SElement
            if (se.CompteurSE == 0)
            {
                se.ScheduleID = scheduleID;
                creeSElementSQL(ref myConnection, ref se);
            }
            else
            {
                // This existence check only reads whether a row exists. The reader is closed on
                // both branches before another command runs on the connection.
                SqlDataReader myReader = new SqlCommand("SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE.ToString() + "));", myConnection).ExecuteReader();
                if (myReader.Read())
                {
                    myReader.Close();
                    myReader.Dispose();
                    updateSElementSQL(ref myConnection, ref se);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    // On this insert path, se keeps the ScheduleID it already had; the scheduleID
                    // argument is assigned only on the CompteurSE == 0 path.
                    creeSElementSQL(ref myConnection, ref se);
                }
            }
            // The log is written after the save, so idElt is the final CompteurSE, including a
            // newly generated one.
            if (idUser != 0) // on ne log pas quand c'est l'admin a 0
            {
                logs l = new logs();
                l.dt = DateTime.Now;
                l.idElt = se.CompteurSE;
                l.idUser = idUser;
                l.type = 2; // update schedule element
                logsInsertSQL(myConnection, l);
            }
        }

        /// <summary>
        /// Opens a read connection and deletes the element and all its items. An exception only
        /// sets error.
        /// </summary>
        public void detruitSElementSQL(int compteurSE,int idUser)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSElementSQL(ref myConnection, compteurSE,idUser);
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the element row, then every item row whose SEID points to it, then logs the
        /// removal for idUser. Unlike the save paths, this runs even when idUser is 0.
        /// </summary>
        public void detruitSElementSQL(ref SqlConnection myConnection, int compteurSE, int idUser)
        {
            AjouteDebugSQL("doit detruire SElement Compteur1:" + compteurSE.ToString());

            string strSQL = "DELETE FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE.ToString() + ");";
            SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // Items are matched by their SEID to the removed element's key, not by their own
            // CompteurSEI.
            strSQL = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE.ToString() + ");";
            myCommand = new SqlCommand(strSQL, myConnection);
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            // If either DELETE throws, the exception goes to the caller before this log entry is
            // written.
            logs l = new logs();
            l.dt = DateTime.Now;
            l.idElt = compteurSE;
            l.idUser = idUser;
            l.type = 4; // remove schedule element
            logsInsertSQL(myConnection, l);
        }


        /// <summary>
        /// Maps the current reader row to an SEItem by column position 0 to 8. This relies on
        /// SELECT * returning ScheduleElementItems columns in that order. A NULL column leaves the
        /// matching SEItem field at its default.
        /// </summary>
        public SEItem readSEItemSQL(SqlDataReader myReader)
        {
            SEItem sei = new SEItem();
            if (!myReader.IsDBNull(0)) sei.CompteurSEI = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) sei.SEID = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) sei.MediaItemID = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) sei.typeSEI = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) sei.order = myReader.GetInt32(4);
            // Position 7 is read as paramSEI and position 8 as FlagsWA. The INSERT statement lists
            // these two the other way round, which works because it names its columns.
            if (!myReader.IsDBNull(5)) sei._condSEI = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) sei._duration = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) sei._paramSEI = myReader.GetString(7);
            if (!myReader.IsDBNull(8)) sei._FlagsWA = myReader.GetInt32(8);
            return sei;
        }
        // cf synchElt : rq : parfois on n'a pas l'element dans le local
        public void readAllSEItemOfSElementSQL(ref SqlConnection myConnection, SElement se)
        {
            // Appends the items of se, ordered by order1, to se._seil without clearing it first,
            // so calling it twice duplicates them. The caller supplies the open connection and
            // receives any exception.
            int compteur = se.CompteurSE;
            SqlDataReader myReader = new SqlCommand("SELECT * FROM ScheduleElementItems WHERE SEID=" + compteur.ToString() + " ORDER BY order1;", myConnection).ExecuteReader();
            while (myReader.Read())
            {
                SEItem sei = readSEItemSQL(myReader);
                se._seil.Add(sei);
            }
            myReader.Close();
            myReader.Dispose();
        }
        /// <summary>
        /// Returns the element with CompteurSE equal to ID, without its items. It returns null if
        /// no row matches or the read fails; a failure is also sent to AjouteDebugSQL.
        /// </summary>
        public SElement getScheduleElementSQL(int ID)
        {
            SElement? SElt = null;
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlDataReader myReader = new SqlCommand("SELECT * FROM ScheduleElements WHERE CompteurSE=" + ID.ToString(), myConnection).ExecuteReader();
                    // A while loop is used, so if several rows matched, the last one read is the
                    // one returned.
                    while (myReader.Read())
                    {
                        SElt = readSElementSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }				
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("getScheduleElementSQL error=" + ex.Message);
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
            return SElt;
        }
        /// <summary>
        /// Returns the element with CompteurSE equal to ID together with its items, read on the
        /// same connection after the element reader is closed.
        /// </summary>
        public SElement getSElementSQL(int ID)
        {
            SElement? SElt = null;
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlDataReader myReader = new SqlCommand("SELECT * FROM ScheduleElements WHERE CompteurSE=" + ID.ToString(), myConnection).ExecuteReader();
                    while (myReader.Read())
                    {
                        SElt = readSElementSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    // Items are looked up by SEID = ID whether or not the element row was found.
                    myReader = new SqlCommand("SELECT * FROM ScheduleElementItems WHERE SEID=" + ID.ToString() + " ORDER BY order1;", myConnection).ExecuteReader();
                    while (myReader.Read())
                    {
                        // When items exist but the element row does not, a bare SElement is built
                        // from the items alone, e.g. ID 15 with two orphan items gives a new
                        // SElement with CompteurSE 15 and both items in _seil.
                        if (SElt == null)
                            SElt = new SElement();
                        SEItem SElti = readSEItemSQL(myReader);
                        SElt._seil.Add(SElti);
                        // Each item sets CompteurSE to its own SEID, which always equals ID here
                        // because of the WHERE clause.
                        SElt.CompteurSE = SElti.SEID;
                    }
                    myReader.Close();
                    myReader.Dispose();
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            return SElt;
        }


        // cf synchElt : rq : parfois on n'a pas l'element dans le local
        public List<SEItem> readAllSEItemOfSElementSQL(int compteur)
        {
            // Returns null for key 0. Any other key gives a new list of that element's items
            // ordered by order1; the list is empty when there are none or when the read fails,
            // with the message kept in error.
            if (compteur == 0)
                return null;
            List<SEItem> listSEI = new List<SEItem>();
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int idC = compteur;
                    SqlDataReader myReader = new SqlCommand("SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + idC.ToString() + ")) ORDER BY ScheduleElementItems.order1;", myConnection).ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem se = readSEItemSQL(myReader);
                        listSEI.Add(se);
                    }
                    myReader.Close();
                    myReader.Dispose();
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
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // A failure after some rows were read still returns those rows.
            return listSEI;
        }
        /// <summary>
        /// Inserts sei as a new item on a connection built from myConnectionString, not the read
        /// string, and logs it when idUser is nonzero. The element's last-modified value is not
        /// touched.
        /// </summary>
        public void creeSEItemSQL(ref SEItem sei, int idUser)
        {			
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    creeSEItemSQL(ref myConnection, ref sei);

                    // on suppose qu'on cree uniquement lorsque qu'on charge un media existant
                    // donc ça ne change pas le lastmodif de scheduleElement


                    // logs
                    if (idUser != 0) // on ne log pas quand c'est l'admin a 0
                    {
                        // sei.CompteurSEI already holds the new identity here, because
                        // creeSEItemSQL writes it back before this runs.
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = sei.CompteurSEI;
                        l.idUser = idUser;
                        l.type = 12; // update schedule element item
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateLastModifScheduleGroupsSQL error:" + error);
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
        /// Updates sei on a myConnectionString connection and logs it when idUser is nonzero. The
        /// owning schedule's last-modified value is not updated here.
        /// </summary>
        public void updateSEItemSQL(ref SEItem sei, int idUser)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    updateSEItemSQL(ref myConnection, ref sei);

                    // logs
                    if (idUser != 0) // on ne log pas quand c'est l'admin a 0
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = sei.CompteurSEI;
                        l.idUser = idUser;
                        l.type = 12; // update schedule element item
                        logsInsertSQL(myConnection, l);
                    }
                    // on ne change pas le lastmodif du scheduleElement car on
                    // a pas le scheduleid (l'info est uniquement dans schedule)


                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("updateLastModifScheduleGroupsSQL error:" + error);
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
        /// Inserts sei into ScheduleElementItems and writes the generated identity back into
        /// sei.CompteurSEI. The caller must pass an open connection.
        /// </summary>
        public void creeSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            string strSQL = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[FlagsWA],[paramSEI]) VALUES (";

            // The integer fields are written as quoted literals, e.g. order 3 becomes '3'. Only
            // condSEI and paramSEI are bound as parameters.
            strSQL += "'" + sei.SEID.ToString() + "',";
            strSQL += "'" + sei.MediaItemID.ToString() + "',";
            strSQL += "'" + sei.typeSEI.ToString() + "',";
            strSQL += "'" + sei.order.ToString() + "',";
            strSQL += "@condSEI,";
            strSQL += "'" + sei._duration.ToString() + "',";
            strSQL += "'" + sei._FlagsWA.ToString() + "',";
            strSQL += "@paramSEI);";
            SqlCommand myCommand = new SqlCommand(strSQL);
            // The condSEI and paramSEI sizes follow the same rule as paramSE: 255 when empty,
            // otherwise (length + 1) * 2, e.g. 10 characters give 22.
            if (sei._condSEI == null || sei._condSEI == "")
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int tempLength = sei._condSEI.Length;
                tempLength = tempLength + 1;
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, tempLength * 2).Value = sei._condSEI;
            }
            if (sei._paramSEI == null || sei._paramSEI == "")
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int tempLength = sei._paramSEI.Length;
                tempLength = tempLength + 1;
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, tempLength * 2).Value = sei._paramSEI;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // The identity is read on the same command and connection, right after the INSERT, as
            // in creeSElementSQL.
            strSQL = "Select @@Identity";
            myCommand.CommandText = strSQL;
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// <summary>
        /// Rewrites every item field except SEID for the row with key sei.CompteurSEI, so an item
        /// cannot be moved to another element here. A key with no row changes nothing.
        /// </summary>
        public void updateSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            string strSQL = "UPDATE ScheduleElementItems SET [MediaItemID]='" + sei.MediaItemID.ToString() +
                "',[typeSEI]='" + sei.typeSEI.ToString() +
                "',[order1]='" + sei.order.ToString() +
                "',[condSEI]=@condSEI" +
                ",[duration]='" + sei._duration.ToString() +
                "',[FlagsWA]='" + sei._FlagsWA.ToString() +
                "',[paramSEI]=@paramSEI" +
                " WHERE (([CompteurSEI])=" + sei.CompteurSEI.ToString() + ");";
            SqlCommand myCommand = new SqlCommand(strSQL);
            if (sei._condSEI == null || sei._condSEI == "")
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int tempLength = sei._condSEI.Length;
                tempLength = tempLength + 1;
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, tempLength * 2).Value = sei._condSEI;
            }
            if (sei._paramSEI == null || sei._paramSEI == "")
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int tempLength = sei._paramSEI.Length;
                tempLength = tempLength + 1;
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, tempLength * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Insert-or-update for one item, following the same rules as updateSElementOuCreeSQL. Key
        /// 0 inserts the item under SEID; a missing nonzero key also inserts, keeping sei's current
        /// SEID; an existing key updates.
        /// </summary>
        public void updateSEItemOuCreeSQL(ref SqlConnection myConnection, ref SEItem sei, int SEID, int idUser)
        {
            // cas particulier : nouveau SEItem
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItemSQL(ref myConnection, ref sei);
            }
            else
            {
                // The reader only tests whether the row exists and is closed before the update or
                // insert reuses the connection.
                SqlDataReader myReader = new SqlCommand("SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI.ToString() + "));", myConnection).ExecuteReader();
                if (myReader.Read())
                {
                    myReader.Close();
                    myReader.Dispose();
                    updateSEItemSQL(ref myConnection, ref sei);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    creeSEItemSQL(ref myConnection, ref sei);
                }
            }


            // The debug trace is written for every save, including those done for idUser 0.
            AjouteDebugSQL("updateSEItemOuCreeSQL:" + sei.CompteurSEI.ToString());
            // The log entry carries the final item key plus Param1 text, e.g. MediaItemID 42 and
            // typeSEI 1 give "mei=42,typeSEI=1".
            if (idUser != 0) // on ne log pas quand c'est l'admin a 0
            {
                logs l = new logs();
                l.dt = DateTime.Now;
                l.idElt = sei.CompteurSEI;
                l.idUser = idUser;
                l.type = 3; // update schedule element item
                l.Param1 = "mei=" + sei.MediaItemID.ToString() + ",typeSEI=" + sei.typeSEI.ToString();
                logsInsertSQL(myConnection, l);
            }
        }

        /// <summary>
        /// Deletes one item by its own key and always logs the removal for idUser. The caller
        /// supplies the open connection and receives any exception.
        /// </summary>
        public void detruitSEItemSQL(ref SqlConnection myConnection,int compteurSEI, int idUser)
        {
            AjouteDebugSQL("doit detruire SEItem Compteur2:" + compteurSEI.ToString());

            string strSQL = "DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI.ToString() + ");";
            SqlCommand myCommand = new SqlCommand(strSQL, myConnection);
            myCommand.ExecuteNonQuery();

            myCommand.Dispose();

            logs l = new logs();
            l.dt = DateTime.Now;
            l.idElt = compteurSEI;
            l.idUser = idUser;
            l.type = 5; // remove schedule element item
            logsInsertSQL(myConnection, l);
        }
        /// <summary>
        /// Opens a myConnectionString connection to delete one item; a failure sets error and is
        /// sent to AjouteDebugSQL.
        /// </summary>
        public void detruitSEItemSQL(int compteurSEI, int idUser)
        {
            SqlConnection? myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSEItemSQL(ref myConnection, compteurSEI,idUser);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                AjouteDebugSQL("detruitSEItemSQLs: error:" + error);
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
    }
}
