using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Loads every element of schedule ScheduleID ordered by StartTime, then fills each
        /// element's item list on the same connection. No matching rows gives an empty list, never
        /// null. On failure error is set and the list holds whatever was read before the exception,
        /// possibly elements whose items were not loaded.
        /// </summary>
        public List<SElement> getScheduleElementsSQL(int ScheduleID)
        {
            List<SElement> sel = new List<SElement>();
            SElement se = null;

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID)) ORDER BY ScheduleElements.StartTime;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;

                    cmd.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = ScheduleID;

                    SqlDataReader sdr = cmd.ExecuteReader();
                    while (sdr.Read())
                    {
                        se = readSElementSQL(sdr);
                        sel.Add(se);
                    }

                    // The reader is closed before the per-element item queries because a
                    // SqlConnection allows only one open data reader at a time unless multiple
                    // active result sets are enabled, and those queries reuse this connection.
                    sdr.Close();
                    sdr.Dispose();
                    cmd.Dispose();
                    if (sel.Count > 0)
                    {
                        // Each element costs one more query; for example a schedule with 3
                        // elements takes 1 + 3 = 4 round trips. readAllSEItemOfSElementSQL appends
                        // to the element's _seil rather than replacing it.
                        for (int i = 0; i < sel.Count; i++)
                        {
                            readAllSEItemOfSElementSQL(ref myConnection, sel[i]);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // The exception is neither rethrown nor sent to the debug log here, so callers
                // must check error to tell a failed load from an empty schedule.
                error = exp.Message;
            }
            finally
            {
                // Open may have thrown, so the connection is closed only when it is actually open,
                // and it is disposed either way.
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                    myConnection.Dispose();
                }
            }

            return sel;
        }
        /// <summary>
        /// Runs the same query as getScheduleElementsSQL but fills s.sel in place, using
        /// s.CompteurS as the schedule key, on a connection the caller opened. Exceptions are not
        /// caught here. s.sel must be non-null because rows are added to it. The check only decides
        /// whether to clear it first, so a reload replaces the elements instead of duplicating
        /// them.
        /// </summary>
        public void readAllSElementOfScheduleSQL(ref SqlConnection myConnection, Schedule s)
        {
            if (s.sel != null)
            {
                s.sel.Clear();
            }
            String sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=@ScheduleID)) ORDER BY ScheduleElements.StartTime;";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Connection = myConnection;

            cmd.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = s.CompteurS;

            SqlDataReader sdr = cmd.ExecuteReader();
            while (sdr.Read())
            {
                SElement se = readSElementSQL(sdr);
                s.sel.Add(se);
            }

            // Closing the reader first frees the connection for the item queries that follow.
            sdr.Close();
            sdr.Dispose();
            cmd.Dispose();
            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                {
                    readAllSEItemOfSElementSQL(ref myConnection, s.sel[i]);
                }
            }

        }
        /// <summary>
        /// Opens a read connection for readAllSElementOfScheduleSQL(ref ...) and closes it
        /// afterwards. On failure s.sel may be partly filled, and error holds the message, which is
        /// also written to the debug log.
        /// </summary>
        public void readAllSElementOfScheduleSQL(Schedule s)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    readAllSElementOfScheduleSQL(ref myConnection, s);

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("readAllSElementOfScheduleSQL error:" + error);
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
        /// Loads se's items on a dedicated read connection. On failure error is set and logged, and
        /// any items already appended stay in se._seil.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SElement se)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    readAllSEItemOfSElementSQL(ref myConnection, se);

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// Inserts se on its own connection. On success se.CompteurSE holds the new key. If the
        /// insert or the key read fails, CompteurSE keeps its previous value and error is set. This
        /// path writes no audit row.
        /// </summary>
        public void creeSElementSQL(ref SElement se)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSElementSQL(ref myConnection, ref se);

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// Saves an existing element's fields, then stamps its schedule (se.ScheduleID) as last
        /// modified at dt, both on one connection. If the update throws, the timestamp step is
        /// skipped.
        /// </summary>
        public void updateSElementSQL(ref SElement se, DateTime dt)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementSQL(ref myConnection, ref se);
                    updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, dt);
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        public void creeSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            String sql = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (@SEName,@maDate1,@maDate2,@scheduleID,@paramSE);";
            // A null SEName or paramSE is replaced with an empty string on se itself, so the
            // caller sees "" afterwards.
            if (se.SEName == null)
                se.SEName = "";
            if (se.paramSE == null)
                se.paramSE = "";
            SqlCommand cmd = new SqlCommand(sql);

            // The name is sent as NVarChar of size 50. Size -1 for paramSE maps to nvarchar(max).
            cmd.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName == null ? "" : se.SEName;
            cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            cmd.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            cmd.Parameters.Add("@scheduleID", SqlDbType.Int).Value = se.ScheduleID;
            cmd.Parameters.Add("@paramSE", SqlDbType.NVarChar, -1).Value = se.paramSE == null ? "" : se.paramSE;
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();
            // @@Identity returns the last identity value generated in this session, so the query
            // must run on the same open connection right after the insert; reusing cmd keeps that
            // connection. Convert.ToInt32 turns the numeric scalar into an int.
            sql = "Select @@Identity";

            cmd.CommandText = sql;
            se.CompteurSE = Convert.ToInt32(cmd.ExecuteScalar());

            cmd.Dispose();


        }
        /// <summary>
        /// Overwrites the name, times and paramSE of the row whose CompteurSE matches, and leaves
        /// ScheduleID unchanged (updateSElementLevelSQL is the method that moves an element). A
        /// CompteurSE matching no row updates nothing and raises no error, which is why
        /// updateSElementOuCreeSQL checks that the row exists first. Unlike the insert, a null
        /// paramSE is sent as "" but se itself is not changed.
        /// </summary>
        public void updateSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            String sql = "UPDATE ScheduleElements SET [SEName]=@SEName,[StartTime]=@maDate1,[EndTime]=@maDate2,[paramSE]=@paramSE WHERE (([CompteurSE])=@compteurSE);";
            if (se.SEName == null)
                se.SEName = "";
            SqlCommand cmd = new SqlCommand(sql);

            cmd.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName == null ? "" : se.SEName;
            cmd.Parameters.Add("@maDate1", SqlDbType.DateTime).Value = se._StartTime;
            cmd.Parameters.Add("@maDate2", SqlDbType.DateTime).Value = se._EndTime;
            cmd.Parameters.Add("@compteurSE", SqlDbType.Int).Value = se.CompteurSE;
            cmd.Parameters.Add("@paramSE", SqlDbType.NVarChar, -1).Value = se.paramSE == null ? "" : se.paramSE;
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();

            cmd.Dispose();


        }
        /// <summary>
        /// Moves an element to another schedule by rewriting only its ScheduleID to se.ScheduleID.
        /// Errors are stored in error without a debug log entry.
        /// </summary>
        public void updateSElementLevelSQL(SElement se)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    String sql = "UPDATE ScheduleElements SET [ScheduleID]=@ScheduleID WHERE (([CompteurSE])=@CompteurSE);";
                    SqlCommand cmd = new SqlCommand(sql);

                    cmd.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = se.ScheduleID;
                    cmd.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = se.CompteurSE;
                    cmd.Connection = myConnection;
                    cmd.ExecuteNonQuery();

                    cmd.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// Upserts se under scheduleID, logging for idUser when it is nonzero, then stamps schedule
        /// scheduleID as last modified at dt, all on one connection.
        /// </summary>
        public void updateSElementSQL(ref SElement se, int scheduleID, int idUser, DateTime dt)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementOuCreeSQL(ref myConnection, ref se, scheduleID, idUser);
                    updateScheduleLastModifiedSQL(ref myConnection, scheduleID, dt);
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// Saves se as an insert or an update, depending on its key and on whether the row still
        /// exists. CompteurSE 0 marks a new element: it takes scheduleID as parent and is inserted.
        /// A nonzero key is looked up and updated if found. Otherwise the element is inserted again
        /// and CompteurSE is replaced by the new key, so a missing 57 might become 212. In that
        /// reinsert case se.ScheduleID is used as is and scheduleID is ignored.
        /// </summary>
        public void updateSElementOuCreeSQL(ref SqlConnection myConnection, ref SElement se, int scheduleID, int idUser)
        {
            if (se.CompteurSE == 0)
            {
                // c'est un item à créer
                se.ScheduleID = scheduleID;
                creeSElementSQL(ref myConnection, ref se);

            }
            else
            {
                String sql = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=@CompteurSE));";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@CompteurSE", SqlDbType.Int).Value = se.CompteurSE;
                SqlDataReader sdr = cmd.ExecuteReader();
                // The reader is closed in both branches before the follow-up command runs on the
                // same connection.
                if (sdr.Read())
                {
                    sdr.Close(); sdr.Dispose(); cmd.Dispose();
                    updateSElementSQL(ref myConnection, ref se);
                }
                else
                {
                    sdr.Close(); sdr.Dispose(); cmd.Dispose();
                    creeSElementSQL(ref myConnection, ref se);

                }
            }
            // An audit row of type 2 is written only for a nonzero idUser. It comes after the
            // save, so idElt carries the final key, including a freshly generated one.
            if (idUser != 0)
            {
                logs l2 = new logs();
                l2.dt = DateTime.Now;
                l2.idElt = Convert.ToInt32(se.CompteurSE);
                l2.idUser = idUser;
                l2.type = 2;
                logsInsertSQL(myConnection, l2);
            }

        }
        /// <summary>
        /// Deletes element compteurSE and its items on a new read connection. Errors are stored in
        /// error without a debug log entry.
        /// </summary>
        public void detruitSElementSQL(int compteurSE, int idUser)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSElementSQL(ref myConnection, compteurSE, idUser);
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// Deletes the element row, then every item whose SEID points to it, then always logs a
        /// type 4 audit row, even when idUser is 0. Each statement takes effect on its own, so an
        /// exception in the item delete leaves the element already removed and its items still
        /// present. An ID matching no rows is not an error and still gets logged.
        /// </summary>
        public void detruitSElementSQL(ref SqlConnection myConnection, int compteurSE, int idUser)
        {
            AjouteDebugSQL("doit detruire SElement Compteur1:" + compteurSE.ToString());
            String sql = "DELETE FROM ScheduleElements WHERE ((CompteurSE)=@compteurSE);";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@compteurSE", SqlDbType.Int).Value = compteurSE;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            sql = "DELETE FROM ScheduleElementItems WHERE ((SEID)=@compteurSE);";
            cmd = new SqlCommand(sql);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@compteurSE", SqlDbType.Int).Value = compteurSE;
            cmd.ExecuteNonQuery();
            cmd.Dispose();

            logs l2 = new logs();
            l2.dt = DateTime.Now;
            l2.idElt = compteurSE;
            l2.idUser = idUser;
            l2.type = 4;
            logsInsertSQL(myConnection, l2);
        }
        /// <summary>
        /// Maps the current ScheduleElementItems row to an SEItem by column position 0 to 8, so the
        /// query must return every column in table order, as the SELECT * queries here do. A NULL
        /// column leaves the matching SEItem member at its default. Positions 5 and 7 are read as
        /// strings and the rest as ints.
        /// </summary>
        public SEItem readSEItemSQL(SqlDataReader myReader)
        {

            SEItem lSEItem = new SEItem();
            if (!myReader.IsDBNull(0)) lSEItem.CompteurSEI = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) lSEItem.SEID = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) lSEItem.MediaItemID = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) lSEItem.typeSEI = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) lSEItem.order = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) lSEItem._condSEI = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) lSEItem._duration = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) lSEItem._paramSEI = myReader.GetString(7);
            if (!myReader.IsDBNull(8)) lSEItem._FlagsWA = myReader.GetInt32(8);
            return lSEItem;

        }
        /// <summary>
        /// Appends the items of se (matched by SEID = se.CompteurSE) to se._seil in order1 order.
        /// The list is not cleared first, so calling this twice on one element duplicates its
        /// items. se._seil must be non-null, and exceptions reach the caller.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SqlConnection myConnection, SElement se)
        {

            int compteur = se.CompteurSE;
            String sql = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID ORDER BY order1;";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Connection = myConnection;

            cmd.Parameters.Add("@SEID", SqlDbType.Int).Value = compteur;
            SqlDataReader sdr = cmd.ExecuteReader();
            while (sdr.Read())
            {
                SEItem sei = readSEItemSQL(sdr);
                se._seil.Add(sei);
            }

            sdr.Close();
            sdr.Dispose();
            cmd.Dispose();

        }
        /// <summary>
        /// Returns the element with CompteurSE = ID without its items, or null when no row matches
        /// or the query fails. The loop keeps the last row read, so a key matching several rows
        /// yields the last one.
        /// </summary>
        public SElement getScheduleElementSQL(int ID)
        {
            SElement obj = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM ScheduleElements WHERE CompteurSE=@ID;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = ID;
                    SqlDataReader sdr = cmd.ExecuteReader();
                    while (sdr.Read())
                    {
                        obj = readSElementSQL(sdr);
                    }

                    sdr.Close();
                    sdr.Dispose();
                    cmd.Dispose();

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("getScheduleElementSQL error=" + exp.Message);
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

            return obj;
        }
        /// <summary>
        /// Works like getScheduleElementSQL but also loads the items on the same connection. If the
        /// element row is missing but items with SEID = ID exist, a bare SElement is created to
        /// hold them and gets CompteurSE = ID from the items' SEID. With neither, null is returned.
        /// </summary>
        public SElement getSElementSQL(int ID)
        {
            SElement obj = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String sql = "SELECT * FROM ScheduleElements WHERE CompteurSE=@ID;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;

                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = ID;

                    SqlDataReader sdr = cmd.ExecuteReader();
                    while (sdr.Read())
                    {
                        obj = readSElementSQL(sdr);
                    }

                    sdr.Close();
                    sdr.Dispose();
                    cmd.Dispose();
                    // The second command reuses the open connection once the first reader is
                    // closed. It filters on ID directly, not on obj, so it runs even when no
                    // element was found.
                    sql = "SELECT * FROM ScheduleElementItems WHERE SEID=@SEID ORDER BY order1;";
                    cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;

                    cmd.Parameters.Add("@SEID", SqlDbType.Int).Value = ID;
                    sdr = cmd.ExecuteReader();
                    while (sdr.Read())
                    {
                        if (obj == null)
                        {
                            obj = new SElement();
                        }
                        SEItem lSEItem = readSEItemSQL(sdr);
                        obj._seil.Add(lSEItem);
                        obj.CompteurSE = lSEItem.SEID;
                    }

                    sdr.Close();
                    sdr.Dispose();
                    cmd.Dispose();
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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

            return obj;
        }
        /// <summary>
        /// Returns the items of element compteur in order1 order, using a fresh read connection. A
        /// compteur of 0 returns null without touching the database. No match returns an empty
        /// list. A failure returns the items read so far, with error set.
        /// </summary>
        public List<SEItem> readAllSEItemOfSElementSQL(int compteur)
        {
            if (compteur == 0)
                return null;
            List<SEItem> lSEItem = new List<SEItem>();

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int SEID = compteur;
                    String sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=@SEID)) ORDER BY ScheduleElementItems.order1;";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Connection = myConnection;
                    cmd.Parameters.Add("@SEID", SqlDbType.Int).Value = SEID;
                    SqlDataReader sdr = cmd.ExecuteReader();
                    while (sdr.Read())
                    {
                        SEItem se = readSEItemSQL(sdr);
                        lSEItem.Add(se);
                    }

                    sdr.Close();
                    sdr.Dispose();
                    cmd.Dispose();

                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
            return lSEItem;
        }


        /// <summary>
        /// Inserts sei on a connection opened from myConnectionString, not the read string used by
        /// the element reads. It then logs a type 12 audit row with the new CompteurSEI if idUser
        /// is nonzero. If the insert throws, no audit row is written.
        /// </summary>
        public void creeSEItemSQL(ref SEItem sei, int idUser)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSEItemSQL(ref myConnection, ref sei);
                    if (idUser != 0)
                    {
                        logs l2 = new logs();
                        l2.dt = DateTime.Now;
                        l2.idElt = Convert.ToInt32(sei.CompteurSEI);
                        l2.idUser = idUser;
                        l2.type = 12;
                        logsInsertSQL(myConnection, l2);
                    }
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// Has the same shape as creeSEItemSQL but updates an existing item by CompteurSEI, and it
        /// also logs type 12 for a nonzero idUser.
        /// </summary>
        public void updateSEItemSQL(ref SEItem sei, int idUser)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSEItemSQL(ref myConnection, ref sei);
                    if (idUser != 0)
                    {
                        logs l2 = new logs();
                        l2.dt = DateTime.Now;
                        l2.idElt = Convert.ToInt32(sei.CompteurSEI);
                        l2.idUser = idUser;
                        l2.type = 12;
                        logsInsertSQL(myConnection, l2);
                    }
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        public void creeSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            String sql = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[FlagsWA],[paramSEI]) VALUES (@SEID,@MediaItemID,@typeSEI,@order,@condSEI,@duration,@FlagsWA,@paramSEI);";

            SqlCommand cmd = new SqlCommand(sql);

            cmd.Parameters.Add("@SEID", SqlDbType.Int).Value = sei.SEID;
            cmd.Parameters.Add("@MediaItemID", SqlDbType.Int).Value = sei.MediaItemID;
            cmd.Parameters.Add("@typeSEI", SqlDbType.Int).Value = sei.typeSEI;
            cmd.Parameters.Add("@order", SqlDbType.Int).Value = sei.order;
            cmd.Parameters.Add("@duration", SqlDbType.Int).Value = sei._duration;
            cmd.Parameters.Add("@FlagsWA", SqlDbType.Int).Value = sei._FlagsWA;
            cmd.Parameters.Add("@condSEI", SqlDbType.NVarChar, -1).Value = sei._condSEI == null ? "" : sei._condSEI;
            cmd.Parameters.Add("@paramSEI", SqlDbType.NVarChar, -1).Value = sei._paramSEI == null ? "" : sei._paramSEI;
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();

            sql = "Select @@Identity";

            cmd.CommandText = sql;
            sei.CompteurSEI = Convert.ToInt32(cmd.ExecuteScalar());

            cmd.Dispose();


        }
        /// <summary>
        /// Rewrites every item column except SEID, matching on CompteurSEI, so an item cannot
        /// change parent here. A key with no row updates nothing and raises no error.
        /// </summary>
        public void updateSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            String sql = "UPDATE ScheduleElementItems SET [MediaItemID]=@MediaItemID,[typeSEI]=@typeSEI,[order1]=@order,[condSEI]=@condSEI,[duration]=@duration,[FlagsWA]=@FlagsWA,[paramSEI]=@paramSEI WHERE (([CompteurSEI])=@CompteurSEI);";

            SqlCommand cmd = new SqlCommand(sql);

            cmd.Parameters.Add("@MediaItemID", SqlDbType.Int).Value = sei.MediaItemID;
            cmd.Parameters.Add("@typeSEI", SqlDbType.Int).Value = sei.typeSEI;
            cmd.Parameters.Add("@order", SqlDbType.Int).Value = sei.order;
            cmd.Parameters.Add("@duration", SqlDbType.Int).Value = sei._duration;
            cmd.Parameters.Add("@FlagsWA", SqlDbType.Int).Value = sei._FlagsWA;
            cmd.Parameters.Add("@CompteurSEI", SqlDbType.Int).Value = sei.CompteurSEI;
            cmd.Parameters.Add("@condSEI", SqlDbType.NVarChar, -1).Value = sei._condSEI == null ? "" : sei._condSEI;
            cmd.Parameters.Add("@paramSEI", SqlDbType.NVarChar, -1).Value = sei._paramSEI == null ? "" : sei._paramSEI;
            cmd.Connection = myConnection;
            cmd.ExecuteNonQuery();

            cmd.Dispose();


        }
        /// <summary>
        /// Item counterpart of updateSElementOuCreeSQL. CompteurSEI 0 sets SEID to the given parent
        /// and inserts. A nonzero key is updated if its row exists; otherwise the item is inserted
        /// again with a new CompteurSEI under its existing sei.SEID. The final key is written to
        /// the debug log in every case.
        /// </summary>
        public void updateSEItemOuCreeSQL(ref SqlConnection myConnection, ref SEItem sei, int SEID, int idUser)
        {
            if (sei.CompteurSEI == 0)
            {
                // c'est un item à créer
                sei.SEID = SEID;
                creeSEItemSQL(ref myConnection, ref sei);
            }
            else
            {
                String sql = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=@CompteurSEI));";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Connection = myConnection;
                cmd.Parameters.Add("@CompteurSEI", SqlDbType.Int).Value = sei.CompteurSEI;
                SqlDataReader sdr = cmd.ExecuteReader();
                if (sdr.Read())
                {
                    sdr.Close(); sdr.Dispose(); cmd.Dispose();
                    updateSEItemSQL(ref myConnection, ref sei);
                }
                else
                {
                    sdr.Close(); sdr.Dispose(); cmd.Dispose();
                    creeSEItemSQL(ref myConnection, ref sei);
                }
            }
            AjouteDebugSQL("updateSEItemOuCreeSQL:" + sei.CompteurSEI.ToString());
            // A type 3 audit row is written only for a nonzero idUser. Param1 records the media
            // item and type: MediaItemID 14 with typeSEI 2 gives "mei=14,typeSEI=2".
            if (idUser != 0)
            {
                logs l2 = new logs();
                l2.dt = DateTime.Now;
                l2.idElt = Convert.ToInt32(sei.CompteurSEI);
                l2.idUser = idUser;
                l2.type = 3;
                l2.Param1 = "mei=" + sei.MediaItemID.ToString()+",typeSEI="+sei.typeSEI.ToString();
                logsInsertSQL(myConnection, l2);
            }

        }
        /// <summary>
        /// Deletes one item by key and always logs a type 5 audit row. A key matching nothing
        /// deletes nothing but is still logged.
        /// </summary>
        public void detruitSEItemSQL(ref SqlConnection myConnection, int compteurSEI, int idUser)
        {
            AjouteDebugSQL("doit detruire SEItem Compteur2:" + compteurSEI.ToString());
            String sql = "DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=@compteurSEI);";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Connection = myConnection;
            cmd.Parameters.Add("@compteurSEI", SqlDbType.Int).Value = compteurSEI;
            cmd.ExecuteNonQuery();

            cmd.Dispose();

            logs l2 = new logs();
            l2.dt = DateTime.Now;
            l2.idElt = compteurSEI;
            l2.idUser = idUser;
            l2.type = 5;
            logsInsertSQL(myConnection, l2);
        }
        /// <summary>
        /// Opens a connection from myConnectionString for the item delete. Errors are stored in
        /// error and written to the debug log.
        /// </summary>
        public void detruitSEItemSQL(int compteurSEI, int idUser)
        {

            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSEItemSQL(ref myConnection, compteurSEI, idUser);
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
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
        /// <summary>
        /// Applies a valiseAModif batch on one connection in a fixed order: schedules with their
        /// nested elements and items, then standalone elements with their items, then standalone
        /// items, then deletes of elements, items and schedules. Saving parents before children
        /// lets generated keys flow down, so a schedule's CompteurS becomes its elements'
        /// ScheduleID and an element's CompteurSE becomes its items' SEID. No transaction is
        /// opened, so each statement takes effect as it runs. The first exception stops the rest of
        /// the batch, leaves earlier writes in place and is stored in error.
        /// </summary>
        public void effectueModifsSQL(valiseAModif vAM, int idUser)
        {
            AjouteDebugSQL("effectueModifs");
            int j, j2, j3;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    List<Schedule> sl = vAM.sl;
                    if (sl != null)
                    {
                        if (sl.Count > 0)
                        {
                            for (j = 0; j < sl.Count; j++)
                            {
                                Schedule s2 = sl[j];
                                if (s2 != null)
                                {
                                    // s2 is passed by ref, and its CompteurS is read right
                                    // afterwards as the parent key for its elements, so it must
                                    // hold the saved schedule's key once this call returns.
                                    updateScheduleOuCreeSQL(ref myConnection, ref s2, idUser);
                                    if (s2.sel != null)
                                    {
                                        if (s2.sel.Count > 0)
                                        {
                                            for (j2 = 0; j2 < s2.sel.Count; j2++)
                                            {
                                                SElement se = s2.sel[j2];
                                                // For example, a schedule saved as CompteurS 8
                                                // holding a new element (CompteurSE 0) that holds a
                                                // new item (CompteurSEI 0) gives an element insert
                                                // with ScheduleID 8 and, say, key 40, then an item
                                                // insert with SEID 40.
                                                updateSElementOuCreeSQL(ref myConnection, ref se, s2.CompteurS, idUser);
                                                if (se._seil != null)
                                                {
                                                    if (se._seil.Count > 0)
                                                    {
                                                        for (j3 = 0; j3 < se._seil.Count; j3++)
                                                        {
                                                            SEItem sei = se._seil[j3];

                                                            // Items whose lie flag is true are skipped in all
                                                            // three save loops of the batch and are never
                                                            // written here.
                                                            if (!sei.lie)
                                                            {
                                                                updateSEItemOuCreeSQL(ref myConnection, ref sei, se.CompteurSE, idUser);
                                                            }
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }

                    // Standalone elements keep their own ScheduleID as parent. After each one and
                    // its items are saved, that schedule is stamped as last modified at the
                    // current time, once per element even when several elements share a schedule.
                    List<SElement> se1 = vAM.se;
                    if (se1 != null)
                    {
                        if (se1.Count > 0)
                        {
                            for (j = 0; j < se1.Count; j++)
                            {
                                SElement se = se1[j];

                                updateSElementOuCreeSQL(ref myConnection, ref se, se.ScheduleID, idUser);
                                if (se._seil != null)
                                {
                                    if (se._seil.Count > 0)
                                    {
                                        for (j3 = 0; j3 < se._seil.Count; j3++)
                                        {
                                            SEItem sei = se._seil[j3];

                                            if (!sei.lie)
                                            {
                                                updateSEItemOuCreeSQL(ref myConnection, ref sei, se.CompteurSE, idUser);
                                            }
                                        }
                                    }
                                }

                                updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, DateTime.Now);
                            }
                        }
                    }

                    // Standalone items are saved under their own SEID, so a new item must already
                    // carry its parent element's key.
                    List<SEItem> sei1 = vAM.sei;
                    if (sei1 != null)
                    {
                        if (sei1.Count > 0)
                        {
                            for (j = 0; j < sei1.Count; j++)
                            {
                                SEItem sei = sei1[j];

                                if (!sei.lie)
                                {
                                    updateSEItemOuCreeSQL(ref myConnection, ref sei, sei.SEID, idUser);
                                }

                            }
                        }
                    }

                    // Deletes run only after every save. Each element delete also removes that
                    // element's items, so an item in SEItemAVirer whose element was just deleted
                    // is already gone; its delete affects no rows but is still logged.
                    if (vAM.SElementAVirer != null)
                    {
                        if (vAM.SElementAVirer.Count > 0)
                        {
                            for (int i = 0; i < vAM.SElementAVirer.Count; i++)
                            {
                                detruitSElementSQL(ref myConnection, vAM.SElementAVirer[i], idUser);
                            }
                        }
                    }
                    if (vAM.SEItemAVirer != null)
                    {
                        if (vAM.SEItemAVirer.Count > 0)
                        {
                            for (int i = 0; i < vAM.SEItemAVirer.Count; i++)
                            {
                                detruitSEItemSQL(ref myConnection, vAM.SEItemAVirer[i], idUser);
                            }
                        }
                    }
                    // Schedules are deleted last, each through detruitScheduleSQL on the shared
                    // connection.
                    if (vAM.ScheduleAVirer != null)
                    {
                        if (vAM.ScheduleAVirer.Count > 0)
                        {
                            for (int i = 0; i < vAM.ScheduleAVirer.Count; i++)
                            {
                                detruitScheduleSQL(ref myConnection, vAM.ScheduleAVirer[i], idUser, 0);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("effectueModifsCE: error:" + error);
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
            AjouteDebugSQL("effectueModifs fin");
        }



        /// <summary>
        /// Deletes schedule scheduleID through detruitScheduleSQL(ref ...) on a connection from
        /// myConnectionString. Errors are stored in error and written to the debug log, and a
        /// closing debug line is written whether or not it failed.
        /// </summary>
        public void detruitScheduleSQL(int scheduleID, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(this.myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitScheduleSQL(ref myConnection, scheduleID, idUser, 0);
                }
            }
            catch (Exception exp)
            {
                error = exp.Message;
                AjouteDebugSQL("detruitScheduleSQL: error:" + error);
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
            AjouteDebugSQL("detruitScheduleSQL fin");
        }


    }
}
