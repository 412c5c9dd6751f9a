/*
 * Keeps language, user-group, schedule, schedule-element and element-item rows in SQL Server in
 * step with in-memory objects. Most public methods open their own SqlConnection, pass it to an
 * overload that takes an open connection by ref, store any exception message in the shared error
 * field, and close and dispose the connection in finally. Each insert is followed by "Select
 * @@Identity" on the same command, so the new key is written back into compteur, CompteurS or
 * CompteurSE, and later updates and copies depend on that key. When idUser is nonzero, a logs row
 * is written through logsInsertSQL on the same connection. The copy routines read source
 * schedules, elements and items, point them at new parents, and insert them as new rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Azure.Core;
using Azure.Identity;
using Chilkat;
using Newtonsoft.Json;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Net.Http;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Saves the dashboard's language lists in one pass. Entries in ldi with compteur 0 are
        /// inserted and receive their identity. Other entries in ldi are updated by compteur.
        /// Entries in ldiD are deleted by compteur. The result is true only if at least one insert
        /// ran, so a call that only updates or deletes returns false. No transaction is used, so
        /// rows written before an exception stay in the database, and load keeps whatever value it
        /// had when the exception was thrown.
        /// </summary>
        public bool TVTLangueUpdateAllSQL(HeadTVTLangue dashboard)
        {
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue keeps the start tick non-negative. The duration below is
            // masked the same way so the subtraction still works after TickCount wraps.
            int ticks = Environment.TickCount & Int32.MaxValue;
            bool load = false;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    if (dashboard.ldi != null && dashboard.ldi.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldi.Count; i++)
                        {
                            TVTLangue s = dashboard.ldi[i];
                            String myInsert;
                            SqlCommand myCommand;
                            // A compteur of 0 marks an entry that has no database row yet, so it
                            // takes the insert branch.
                            if (s.compteur == 0)
                            {
                                // Default and order go into the SQL text as quoted literals built
                                // with ToString. The three text columns are bound as NVarChar(255)
                                // parameters.
                                myInsert = "INSERT INTO Languages([Default],[order1],[name],[extension],[filename]) VALUES (";
                                myInsert += "'" + s.Default.ToString() + "',";
                                myInsert += "'" + s.order.ToString() + "',";
                                myInsert += '@' + "name,";
                                myInsert += '@' + "extension,";
                                myInsert += '@' + "filename);";
                                myCommand = new SqlCommand(myInsert);
                                myCommand.Parameters.Add('@' + "name", SqlDbType.NVarChar, 255).Value = s.name;
                                myCommand.Parameters.Add('@' + "extension", SqlDbType.NVarChar, 255).Value = s.extension;
                                myCommand.Parameters.Add('@' + "filename", SqlDbType.NVarChar, 255).Value = s.filename;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();

                                // The same command and connection are reused so @@Identity reads
                                // the identity created by the insert that just ran in this
                                // session. The parameters stay attached to the command but the
                                // query does not use them.
                                myInsert = "Select @@Identity";
                                myCommand.CommandText = myInsert;
                                // Writing the new key back into the entry means the next call for
                                // this entry takes the update branch and does not insert a second
                                // row.
                                s.compteur = Convert.ToInt32(myCommand.ExecuteScalar());
                                myCommand.Dispose();
                                load = true;
                            }
                            else
                            {
                                // The update matches the row by compteur alone. Here extension and
                                // filename are bound with size 4000, while the insert branch uses
                                // 255.
                                myInsert = "UPDATE Languages SET Languages.[name]=" + '@' + "name";
                                myInsert += ",Languages.[Default]='" + s.Default.ToString() + "'";
                                myInsert += ",Languages.[order1]='" + s.order.ToString() + "'";
                                myInsert += ",Languages.[extension]=" + '@' + "extension";
                                myInsert += ",Languages.[filename]=" + '@' + "filename";
                                myInsert += " WHERE ((Languages.Compteur)=" + s.compteur.ToString() + ");";

                                myCommand = new SqlCommand(myInsert);
                                myCommand.Parameters.Add('@' + "name", SqlDbType.NVarChar, 255).Value = s.name;
                                myCommand.Parameters.Add('@' + "extension", SqlDbType.NVarChar, 4000).Value = s.extension;
                                myCommand.Parameters.Add('@' + "filename", SqlDbType.NVarChar, 4000).Value = s.filename;

                                myCommand.Connection = myConnection;
                                myCommand.ExecuteNonQuery();
                                myCommand.Dispose();
                            }
                        }
                    }
                    // Deletes run after all inserts and updates. Only compteur is read from each
                    // ldiD entry.
                    if (dashboard.ldiD != null && dashboard.ldiD.Count > 0)
                    {
                        for (int i = 0; i < dashboard.ldiD.Count; i++)
                        {
                            TVTLangue s = dashboard.ldiD[i];
                            String myInsert = "DELETE FROM Languages WHERE (((Languages.compteur)=" + s.compteur.ToString() + "));";
                            SqlCommand myCommand = new SqlCommand(myInsert);
                            myCommand.Connection = myConnection;
                            myCommand.ExecuteNonQuery();
                            myCommand.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // The message is kept in error and the method goes on to finally, then returns
                // load as it stood at the moment of failure.
                error = e.Message;
            }
            finally
            {

                // Cleanup runs in finally so the connection is closed and disposed on both the
                // success path and the failure path.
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
                int ticks2 = Environment.TickCount & Int32.MaxValue;
                // Example of a wrap: ticks is 2147483640 and ticks2 is 5 once the counter has
                // wrapped. 5 - 2147483640 overflows to 0x8000000D, and the mask gives 13 ms, which
                // is 7 ticks up to Int32.MaxValue, 1 tick to 0, then 5 more.
                int duration = ((int)(ticks2 - ticks) & Int32.MaxValue);
                TVT.AjouteDebug("TVTDashboardUpdate: duration of SQL: " + duration + "ms");
            }
            return (load);
        }
        /// <summary>
        /// Reads every usersgroups row ordered by name and maps columns by position. Column 0 goes
        /// to Compteur, 1 to Name, 2 to description and 3 to log, and later columns go into Rights.
        /// On an exception the message is stored in error and logged, and the groups added up to
        /// that point are returned.
        /// </summary>
        public List<TVTUserGroup> getTVTUserGroupListSQL()
        {
            List<TVTUserGroup> l = new List<TVTUserGroup>();
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myInsert = "SELECT * FROM usersgroups ORDER BY usersgroups.name;";

                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        TVTUserGroup t = new TVTUserGroup();
                        if (!myReader.IsDBNull(0))
                        {
                            t.Compteur = myReader.GetInt32(0);
                        }
                        if (!myReader.IsDBNull(1))
                        {
                            t.Name = myReader.GetString(1);
                        }
                        if (!myReader.IsDBNull(2))
                        {
                            t.description = myReader.GetString(2);
                        }
                        if (!myReader.IsDBNull(3))
                        {
                            t.log = myReader.GetInt32(3);
                        }
                        int i = 0;
                        // Column 3+i goes into Rights[i]. For example, i=1 reads column 4 into
                        // Rights[1], and i=39 reads column 42 into Rights[39]; Rights[0] is never
                        // set here. Reading stops at the first null column, and the remaining
                        // Rights keep their default values. The table must have at least 43
                        // columns and Rights must accept index 39. Otherwise an exception ends the
                        // whole read, and the groups collected so far are returned.
                        for (i = 1; i < 40; i++)
                        {
                            if (myReader.IsDBNull(3 + i))
                            {
                                break;
                            }
                            t.Rights[i] = myReader.GetBoolean(3 + i);
                        }
                        l.Add(t);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("getTVTUserGroupListCE: error:" + error);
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
                int ticks2 = Environment.TickCount & Int32.MaxValue;
                int duration = ((int)(ticks2 - ticks) & Int32.MaxValue);
                TVT.AjouteDebug("getTVTUserGroupList: duration of SQL: " + duration + "ms");
            }
            return (l);
        }
        /// <summary>
        /// Builds a Schedule from the reader's current row, so the caller must already have called
        /// Read. Columns 0 to 6 are read without null checks, so a null in any of them throws to
        /// the caller. lastModified is set only when column 7 is not null. Column positions follow
        /// the Schedules table's column order as returned by SELECT *. STypeTrouve and
        /// TrouveCompteurS always start at 0.
        /// </summary>
        public Schedule readScheduleSQL(SqlDataReader myReader)
        {
            Schedule TVTS = new Schedule();
            TVTS.CompteurS = myReader.GetInt32(0);
            TVTS.SName = myReader.GetString(1);
            TVTS.SDay = myReader.GetDateTime(2);
            TVTS.SDefaultSchedule = myReader.GetInt32(3);
            TVTS.SType = myReader.GetInt32(4);
            TVTS.SDValid = myReader.GetDateTime(5);
            TVTS.SLevel = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7))
            {
                TVTS.lastModified = myReader.GetDateTime(7);
            }
            TVTS.STypeTrouve = 0;
            TVTS.TrouveCompteurS = 0;
            return (TVTS);
        }
        /// <summary>
        /// Inserts s into Schedules on an open connection the caller supplies, with
        /// lastModifiedDate set to the current local time. It then writes the new identity into
        /// s.CompteurS, which the caller sees because s is passed by ref. Errors from the insert
        /// reach the caller. Errors while logging are caught and dropped.
        /// </summary>
        public void creeScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            String myInsert = "INSERT INTO Schedules([SName],[SDay],[SDefaultSchedule],[SType],[SDValid],[lastModifiedDate],[SLevel]) VALUES (";
            myInsert += '@' + "SName,";
            myInsert += '@' + "maDate1,";
            myInsert += "'" + s.SDefaultSchedule.ToString() + "',";
            myInsert += "'" + s.SType.ToString() + "',";
            myInsert += '@' + "maDate2,";
            myInsert += '@' + "maDate3,";
            myInsert += "'" + s.SLevel.ToString() + "');";

            // A parameter whose Value is null is treated as not supplied, so a null name is
            // changed to empty text on the caller's object before binding.
            if (s.SName == null)
            {
                s.SName = "";
            }
            SqlCommand myCommand = new SqlCommand(myInsert);

            myCommand.Parameters.Add('@' + "maDate1", SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add('@' + "maDate2", SqlDbType.DateTime).Value = s.SDValid;
            myCommand.Parameters.Add('@' + "maDate3", SqlDbType.DateTime).Value = DateTime.Now;
            // The name is bound with size 50, so a longer value is cut to that length when it is
            // sent.
            myCommand.Parameters.Add('@' + "SName", SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            myInsert = "Select @@Identity";
            myCommand.CommandText = myInsert;
            s.CompteurS = Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();
            // The log is written only for a real user id. The empty catch keeps a logging failure
            // from turning a schedule that was created into an error for the caller.
            if (idUser != 0)
            {
                try
                {
                    logs l = new logs();
                    l.dt = DateTime.Now;
                    l.idElt = s.CompteurS;
                    l.idUser = idUser;
                    l.type = (int)constLOGS.logsScheduleCreate;
                    // The date goes into the log text with the fr-FR culture and the pattern
                    // dd/MM/yyyy, so the day comes first and the parts are separated by slashes.
                    CultureInfo frFR = new CultureInfo("fr-FR");
                    l.Param1 = "create schedule name=" + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", frFR) + ",level=" + s.SLevel.ToString();

                    logsInsertSQL(myConnection, l);
                }
                catch
                {

                }

            }
        }
        /// <summary>
        /// Opens a connection and stamps the schedule's lastModifiedDate. An id of zero or below is
        /// ignored before any connection is opened. Only failures to open the connection reach this
        /// catch, because the overload it calls handles its own errors.
        /// </summary>
        public void updateScheduleLastModifiedSQL(int id, DateTime dt)
        {
            if (id <= 0)
            {
                return;
            }
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    updateScheduleLastModifiedSQL(ref myConnection, id, dt);

                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("updateScheduleLastModifiedSQL error1:" + e.Message);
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
        }
        /// <summary>
        /// Sets lastModifiedDate to dt on the Schedules row whose CompteurS equals id, using the
        /// open connection. Exceptions are caught here and only written to the debug trace. Callers
        /// never see a failure, and error is not set.
        /// </summary>
        public void updateScheduleLastModifiedSQL(ref SqlConnection myConnection, int id, DateTime dt)
        {
            if (id <= 0)
            {
                return;
            }
            TVT.AjouteDebug("updateScheduleLastModifiedSQL id=" + id.ToString());
            try
            {
                String myInsert = "UPDATE Schedules SET Schedules.[lastModifiedDate]=" + '@' + "maDate";
                myInsert += " WHERE ((Schedules.CompteurS)=" + id.ToString() + ");";
                SqlCommand myCommand = new SqlCommand(myInsert);

                myCommand.Parameters.Add('@' + "maDate", SqlDbType.DateTime).Value = dt;
                myCommand.Connection = myConnection;
                myCommand.ExecuteNonQuery();

                myCommand.Dispose();

            }
            catch (System.Exception e)
            {
                TVT.AjouteDebug("updateScheduleLastModifiedSQL error:" + e.Message);
            }
        }
        /// <summary>
        /// Overwrites every column of the Schedules row matched by s.CompteurS and sets
        /// lastModifiedDate to the current time. SLevel, SType and SDefaultSchedule are written as
        /// quoted literals. When idUser is nonzero, a log entry of type logsScheduleCreate is
        /// written with text starting with "update schedule". Logging failures are dropped.
        /// </summary>
        public void updateScheduleSQL(ref SqlConnection myConnection, ref Schedule s, int idUser)
        {
            String myInsert = "UPDATE Schedules SET Schedules.[SName]=" + '@' + "SName,";
            myInsert += " Schedules.[SDay]=" + '@' + "maDate1,";
            myInsert += " Schedules.[SDefaultSchedule]='" + s.SDefaultSchedule.ToString() + "',";
            myInsert += " Schedules.[SType]='" + s.SType.ToString() + "',";
            myInsert += " Schedules.[SDValid]=" + '@' + "maDate2,";
            myInsert += " Schedules.[lastModifiedDate]=" + '@' + "maDate3,";
            myInsert += " Schedules.[SLevel]='" + s.SLevel.ToString() + "'";
            myInsert += " WHERE ((Schedules.CompteurS)=" + s.CompteurS.ToString() + ");";
            // The traced text holds the parameter names, not the values bound to them.
            TVT.AjouteDebug("updateSchedule:" + myInsert);
            if (s.SName == null)
            {
                s.SName = "";
            }
            SqlCommand myCommand = new SqlCommand(myInsert);

            myCommand.Parameters.Add('@' + "maDate1", SqlDbType.DateTime).Value = s.SDay;
            myCommand.Parameters.Add('@' + "maDate2", SqlDbType.DateTime).Value = s.SDValid;
            myCommand.Parameters.Add('@' + "maDate3", SqlDbType.DateTime).Value = DateTime.Now;
            myCommand.Parameters.Add('@' + "SName", SqlDbType.NVarChar, 50).Value = s.SName;
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            myCommand.Dispose();
            if (idUser != 0)
            {
                try
                {
                    logs l = new logs();
                    l.dt = DateTime.Now;
                    l.idElt = s.CompteurS;
                    l.idUser = idUser;
                    l.type = (int)constLOGS.logsScheduleCreate;
                    CultureInfo frFR = new CultureInfo("fr-FR");
                    l.Param1 = "update schedule " + s.SName + " date=" + s.SDay.ToString("dd/MM/yyyy", frFR) + ",level=" + s.SLevel.ToString();
                    logsInsertSQL(myConnection, l);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Opens a connection and saves s. A CompteurS of 0 means the schedule is inserted; any
        /// other value means it is updated. Because s is passed by ref, the caller sees the new
        /// CompteurS after an insert. Exceptions are recorded in error and not rethrown.
        /// </summary>
        public void updateScheduleOuCreeSQL(ref Schedule s, int idUser)
        {
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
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
            catch (System.Exception e)
            {
                error = e.Message;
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
        }
        /// <summary>
        /// Does the same insert-or-update choice as the method above, but on a connection the
        /// caller has already opened. Exceptions reach the caller.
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
        /// Deletes a schedule in three steps. First the items of each of its elements, then each
        /// element, then the schedule row, and finally a logsScheduleDelete entry when idUser is
        /// nonzero. Children go before their parent, so no item row is left pointing at an element
        /// that was removed. A nonzero except names one CompteurSE whose element and items are left
        /// in place. A compteurS of 0 does nothing.
        /// </summary>
        public void detruitScheduleSQL(ref SqlConnection myConnection, int compteurS, int idUser, int except)
        {
            if (compteurS == 0)
            {
                return;
            }
            TVT.AjouteDebug("doit detruire Schedule Compteur:" + compteurS.ToString());
            //destraction des ScheduleElement fille
            String myInsert;
            SqlCommand myCommand;
            SqlDataReader myReader;

            myInsert = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            myCommand = new SqlCommand(myInsert);
            myCommand.Connection = myConnection;
            // The elements are gathered into a list and the reader is closed before any DELETE
            // runs, because the connection cannot run another command while a SqlDataReader is
            // open on it.
            myReader = myCommand.ExecuteReader();
            List<SElement> l = new List<SElement>();
            while (myReader.Read())
            {
                SElement s = readSElementSQL(myReader);
                // For example, with except = 57 the element whose CompteurSE is 57 is never added
                // to the list, so neither it nor its items are deleted. With except = 0 every
                // element is deleted.
                if (except != 0)
                {
                    if (s.CompteurSE != except)
                    {

                        l.Add(s);
                    }
                }
                else
                {
                    l.Add(s);
                }
            }
            myReader.Close();
            myReader.Dispose();
            if (l.Count > 0)
            {
                for (int i = 0; i < l.Count; i++)
                {
                    SElement se = l[i];

                    myInsert = "DELETE FROM " + "ScheduleElementItems" + " WHERE " + "SEID" + "=" + se.CompteurSE.ToString() + ";";
                    myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                    myInsert = "DELETE FROM " + "ScheduleElements" + " WHERE (((" + "ScheduleElements" + ".CompteurSE)=" + se.CompteurSE.ToString() + "));";
                    myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
            }

            myInsert = "DELETE FROM " + "Schedules" + " WHERE ((CompteurS)=" + compteurS.ToString() + ");";
            myCommand = new SqlCommand(myInsert);

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            myCommand.Dispose();
            // This log write has no try/catch around it. A failure here reaches the caller after
            // the schedule has already been deleted.
            if (idUser != 0)
            {
                logs l1 = new logs();
                l1.dt = DateTime.Now;
                l1.idElt = compteurS;
                l1.idUser = idUser;
                l1.type = (int)constLOGS.logsScheduleDelete;
                logsInsertSQL(myConnection, l1);
            }
        }
        /// <summary>
        /// Opens a connection from myConnectionString and runs the copy. When idUser is nonzero it
        /// then writes a logsScheduleCopyMix entry whose idElt is the target CompteurS. Any
        /// exception, including one partway through the copy, is recorded in error. Rows already
        /// copied stay in the database.
        /// </summary>
        public void copyScheduleElementsSQL(int copyCompteurS, int CompteurS, int idUser, int mode = 0)
        {
            SqlConnection myConnection = null;

            try
            {
                myConnection = new SqlConnection(myConnectionString);

                if (myConnection != null)
                {
                    myConnection.Open();
                    copyScheduleElementsSQL(ref myConnection, copyCompteurS, CompteurS, idUser, mode);
                    if (idUser != 0)
                    {
                        logs l = new logs();
                        l.dt = DateTime.Now;
                        l.idElt = CompteurS;
                        l.idUser = idUser;
                        l.type = (int)constLOGS.logsScheduleCopyMix;
                        logsInsertSQL(myConnection, l);
                    }
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("copyScheduleElementsSQL error:" + error);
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
        }
        /// <summary>
        /// Copies schedule content on an open connection. With mode 1, copyCompteurS is a source
        /// schedule id, and its elements and their items are copied under the schedule CompteurS.
        /// With any other mode, copyCompteurS is an SLevel value: every schedule at that level is
        /// copied to level CompteurS, together with its elements and items. A copyCompteurS of 0
        /// copies nothing.
        /// </summary>
        public void copyScheduleElementsSQL(ref SqlConnection myConnection, int copyCompteurS, int CompteurS, int idUser, int mode)
        {
            if (copyCompteurS == 0)
            {
                return;
            }
            TVT.AjouteDebug("copyScheduleElementsSQL Compteur:" + copyCompteurS.ToString());
            if (mode == 1)
            {
                //une seul schedule a ete demande
                //copy schedule Element du premier parent
                int idSch = copyCompteurS;
                String myInsert;
                SqlCommand myCommand;
                SqlDataReader myReader;

                myInsert = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + idSch.ToString() + "));";
                myCommand = new SqlCommand(myInsert);
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                List<SElement> lSE = new List<SElement>();
                while (myReader.Read())
                {
                    SElement s = readSElementSQL(myReader);

                    lSE.Add(s);
                }
                // The reader is closed before any insert, because the connection cannot run
                // another command while it is open.
                myReader.Close();
                myReader.Dispose();
                if (lSE.Count > 0)
                {
                    for (int i = 0; i < lSE.Count; i++)
                    {

                        SElement se1 = lSE[i];
                        // The source key must be kept here, because creeSElementSQL overwrites
                        // CompteurSE with the new identity. For example, source element 12 becomes
                        // element 30. Its items are then read with SEID 12 and inserted with SEID
                        // 30.
                        int idSE = se1.CompteurSE;
                        se1.ScheduleID = CompteurS;
                        creeSElementSQL(ref myConnection, ref se1);
                        updateSElementSQL(ref myConnection, ref se1);

                        myInsert = "SELECT * FROM " + "ScheduleElementItems" + " WHERE " + "SEID" + "=" + idSE.ToString() + ";";
                        myCommand = new SqlCommand(myInsert);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();

                        // The items are read into a list so the reader can be closed before they
                        // are inserted.
                        List<SEItem> lse = new List<SEItem>();
                        while (myReader.Read())
                        {
                            SEItem se = readSEItemSQL(myReader);
                            lse.Add(se);
                        }
                        myReader.Close();
                        myReader.Dispose();
                        if (lse.Count > 0)
                        {
                            for (int j = 0; j < lse.Count; j++)
                            {
                                SEItem se = lse[j];

                                // Each item is pointed at the new element's key before it is
                                // inserted, so the copy is attached to the copied element and not
                                // to the source.
                                se.SEID = se1.CompteurSE;
                                creeSEItemSQL(ref myConnection, ref se);
                                updateSEItemSQL(ref myConnection, ref se);
                            }
                        }
                    }
                }
            }
            else
            {
                String myInsert;
                SqlCommand myCommand;
                SqlDataReader myReader;
                //copy dans le level cible Schedule
                myInsert = "SELECT Schedules.* FROM Schedules WHERE ((Schedules.SLevel)=" + copyCompteurS.ToString() + ");";
                myCommand = new SqlCommand(myInsert);
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                List<Schedule> l = new List<Schedule>();
                while (myReader.Read())
                {
                    // readScheduleSQL throws on a null in columns 0 to 6, and that ends the whole
                    // copy.
                    Schedule s1 = readScheduleSQL(myReader);
                    l.Add(s1);
                }

                myReader.Close();
                myReader.Dispose();
                if (l.Count > 0)
                {
                    for (int i = 0; i < l.Count; i++)
                    {
                        Schedule s = l[i];


                        //on a lu tous les parent
                        int idSch = s.CompteurS;
                        s.SLevel = CompteurS;
                        // When idUser is nonzero, the create and the update each write their own
                        // log entry, so every copied schedule adds two log rows.
                        creeScheduleSQL(ref myConnection, ref s, idUser);
                        updateScheduleSQL(ref myConnection, ref s, idUser);

                        //copy schedule Element du premier parent
                        myInsert = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + idSch.ToString() + "));";
                        myCommand = new SqlCommand(myInsert);
                        myCommand.Connection = myConnection;
                        myReader = myCommand.ExecuteReader();
                        List<SElement> lSE = new List<SElement>();
                        while (myReader.Read())
                        {
                            SElement s1 = readSElementSQL(myReader);

                            lSE.Add(s1);
                        }
                        myReader.Close();
                        myReader.Dispose();
                        if (lSE.Count > 0)
                        {
                            for (int j = 0; j < lSE.Count; j++)
                            {

                                SElement se1 = lSE[j];
                                int idSE = se1.CompteurSE;
                                // s.CompteurS now holds the new schedule's key, which was set by
                                // creeScheduleSQL above.
                                se1.ScheduleID = s.CompteurS;
                                creeSElementSQL(ref myConnection, ref se1);
                                updateSElementSQL(ref myConnection, ref se1);

                                myInsert = "SELECT * FROM " + "ScheduleElementItems" + " WHERE " + "SEID" + "=" + idSE.ToString() + ";";
                                myCommand = new SqlCommand(myInsert);
                                myCommand.Connection = myConnection;
                                myReader = myCommand.ExecuteReader();
                                List<SEItem> lse = new List<SEItem>();
                                while (myReader.Read())
                                {
                                    SEItem se = readSEItemSQL(myReader);
                                    lse.Add(se);
                                }
                                myReader.Close();
                                myReader.Dispose();
                                if (lse.Count > 0)
                                {
                                    for (int k = 0; k < lse.Count; k++)
                                    {
                                        SEItem se = lse[k];

                                        // The item is re-parented to the copied element's new
                                        // CompteurSE, which creeSElementSQL set.
                                        se.SEID = se1.CompteurSE;
                                        creeSEItemSQL(ref myConnection, ref se);
                                        updateSEItemSQL(ref myConnection, ref se);


                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
        //s'occupe des SElement
        public SElement readSElementSQL(SqlDataReader myReader)
        {
            // Maps the current row by position: 0 to CompteurSE, 1 to SEName, 2 and 3 to the start
            // and end times, 4 to ScheduleID and 5 to paramSE. A null column leaves that field at
            // the SElement default. Items are not loaded here.
            SElement s = new SElement();
            if (!myReader.IsDBNull(0))
            {
                s.CompteurSE = myReader.GetInt32(0);
            }
            if (!myReader.IsDBNull(1))
            {
                s.SEName = myReader.GetString(1);

            }
            if (!myReader.IsDBNull(2))
            {
                s._StartTime = myReader.GetDateTime(2);
            }
            if (!myReader.IsDBNull(3))
            {
                s._EndTime = myReader.GetDateTime(3);
            }
            if (!myReader.IsDBNull(4))
            {
                s.ScheduleID = myReader.GetInt32(4);
            }
            if (!myReader.IsDBNull(5))
            {
                s.paramSE = myReader.GetString(5);
            }
            return (s);
        }

        /// <summary>
        /// Returns the elements of one schedule ordered by StartTime, with each element's items
        /// loaded on the same connection. On an exception the message goes to error, and the list
        /// is returned as far as it was filled.
        /// </summary>
        public List<SElement> getScheduleElementsSQL(int ScheduleID)
        {
            List<SElement> l = new List<SElement>();
            SElement s = null;
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    String myInsert = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + ScheduleID.ToString() + ")) ORDER BY ScheduleElements.StartTime;";
                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        s = readSElementSQL(myReader);
                        l.Add(s);
                    }
                    myReader.Close();
                    myReader.Dispose();
                    if (l.Count > 0)
                    {
                        // Items are loaded only after the element reader is closed, because the
                        // connection can serve one open reader at a time.
                        for (int i = 0; i < l.Count; i++)
                        {
                            readAllSEItemOfSElementSQL(ref myConnection, l[i]);

                        }

                    }

                }
            }
            catch (Exception e)
            {
                error = e.Message;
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
            return (l);
        }
        /// <summary>
        /// Appends the schedule's elements, ordered by StartTime, to s.sel without clearing it, so
        /// calling it twice adds the same elements again. Items are then loaded for every entry in
        /// s.sel, including entries that were there before the call. s.sel must not be null.
        /// </summary>
        public void readAllSElementOfScheduleSQL(ref SqlConnection myConnection, Schedule s)
        {
            String myInsert = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS.ToString() + ")) ORDER BY ScheduleElements.StartTime;";
            SqlCommand myCommand = new SqlCommand(myInsert);
            myCommand.Connection = myConnection;
            SqlDataReader myReader = myCommand.ExecuteReader();

            while (myReader.Read())
            {
                SElement ss = readSElementSQL(myReader);

                s.sel.Add(ss);
            }
            myReader.Close();
            myReader.Dispose();
            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                {
                    readAllSEItemOfSElementSQL(ref myConnection, s.sel[i]);
                }
            }
        }
        /// <summary>
        /// Opens its own connection to load one element's items. Errors are recorded in error and
        /// in the debug trace, and are not rethrown.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SElement se)
        {
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    readAllSEItemOfSElementSQL(ref myConnection, se);

                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("readAllSEItemOfSElementSQL error:" + error);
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
        }
        /// <summary>
        /// Inserts one element on a connection opened from myConnectionStringRead. The new key
        /// reaches the caller through the ref parameter. Errors stay in error and the debug trace.
        /// </summary>
        public void creeSElementSQL(ref SElement se)
        {
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSElementSQL(ref myConnection, ref se);

                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("creeSElementSQL error:" + error);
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


        }
        /// <summary>
        /// Saves the element's fields and then stamps dt on its parent schedule, both on one
        /// connection. The stamp is skipped when se.ScheduleID is zero or below.
        /// </summary>
        public void updateSElementSQL(ref SElement se, DateTime dt)
        {
            SqlConnection myConnection = null;
            int ticks = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementSQL(ref myConnection, ref se);
                    updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, dt);

                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("updateSElement error:" + error);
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
        }
        /// <summary>
        /// Inserts se on an open connection and writes the new identity into se.CompteurSE.
        /// ScheduleID goes into the SQL text as a quoted literal. A null SEName or paramSE is
        /// changed to empty text on the caller's object first.
        /// </summary>
        public void creeSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            String myInsert = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            myInsert += '@' + "SEName,";
            myInsert += '@' + "maDate1,";
            myInsert += '@' + "maDate2,";
            myInsert += "'" + se.ScheduleID.ToString() + "',";
            myInsert += '@' + "paramSE);";
            TVT.AjouteDebug("creeSElement:" + myInsert);
            if (se.SEName == null)
            {
                se.SEName = "";
            }
            if (se.paramSE == null)
            {
                se.paramSE = "";
            }
            SqlCommand myCommand = new SqlCommand(myInsert);

            myCommand.Parameters.Add('@' + "maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add('@' + "maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add('@' + "SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            // Empty paramSE is sent with size 255. Otherwise the size is twice the length plus
            // one, so the value is never cut. For example, a 100-character paramSE gives a size of
            // 202.
            if (se.paramSE == null || se.paramSE == "")
            {
                myCommand.Parameters.Add('@' + "paramSE", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int size = (se.paramSE.Length) + 1;
                myCommand.Parameters.Add('@' + "paramSE", SqlDbType.NVarChar, size * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // The same command and session are reused so @@Identity returns the key from this
            // insert.
            myInsert = "Select @@Identity";
            myCommand.CommandText = myInsert;
            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();

        }
        /// <summary>
        /// Rewrites the name, times and paramSE of the row matched by se.CompteurSE. ScheduleID is
        /// not changed. A null paramSE is sent as empty text through the branch below, and
        /// se.paramSE itself is left as it is.
        /// </summary>
        public void updateSElementSQL(ref SqlConnection myConnection, ref SElement se)
        {
            String myInsert = "UPDATE " + "ScheduleElements" + " SET [SEName]=" + '@' + "SEName,";
            myInsert += " [StartTime]=" + '@' + "maDate1,";
            myInsert += " [EndTime]=" + '@' + "maDate2,";
            myInsert += " [paramSE]=" + '@' + "paramSE";
            myInsert += " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";
            if (se.SEName == null)
            {
                se.SEName = "";
            }
            SqlCommand myCommand = new SqlCommand(myInsert);

            myCommand.Parameters.Add('@' + "maDate1", SqlDbType.DateTime).Value = se._StartTime;
            myCommand.Parameters.Add('@' + "maDate2", SqlDbType.DateTime).Value = se._EndTime;
            myCommand.Parameters.Add('@' + "SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            if (se.paramSE == null || se.paramSE == "")
            {
                myCommand.Parameters.Add('@' + "paramSE", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int size = (se.paramSE.Length) + 1;
                myCommand.Parameters.Add('@' + "paramSE", SqlDbType.NVarChar, size * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            myCommand.Dispose();

        }
        /// <summary>
        /// Moves an existing element to se.ScheduleID by rewriting only that column. The parent
        /// schedules' lastModifiedDate is not touched. Errors are recorded only in error.
        /// </summary>
        public void updateSElementLevelSQL(SElement se)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    String myInsert = "UPDATE " + "ScheduleElements" + " SET [ScheduleID]='" + se.ScheduleID.ToString() + "'";
                    myInsert += " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";
                    TVT.AjouteDebug("updateSElementLevel:" + myInsert);
                    SqlCommand myCommand = new SqlCommand(myInsert);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();

                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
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
        }
        /// <summary>
        /// Saves or creates the element and then stamps dt on schedule scheduleID, both on one
        /// connection. Exceptions are recorded in error.
        /// </summary>
        public void updateSElementSQL(ref SElement se, int scheduleID, int idUser, DateTime dt)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);

                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSElementOuCreeSQL(ref myConnection, ref se, scheduleID, idUser);
                    updateScheduleLastModifiedSQL(ref myConnection, scheduleID, dt);
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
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

        }
        /// <summary>
        /// A CompteurSE of 0 means the element is attached to scheduleID and inserted. Otherwise
        /// the method checks that the row still exists. If it does, the element is updated and its
        /// ScheduleID is kept, so scheduleID is ignored. If the row is gone, the element is
        /// inserted again with the ScheduleID it already holds and receives a new CompteurSE.
        /// </summary>
        public void updateSElementOuCreeSQL(ref SqlConnection myConnection, ref SElement se, int scheduleID, int idUser)
        {
            if (se.CompteurSE == 0)
            {
                se.ScheduleID = scheduleID;
                creeSElementSQL(ref myConnection, ref se);
            }
            else
            {
                //recherche si SE pas cree par d'autre
                SqlCommand myCommand;
                String myInsert;
                SqlDataReader myReader;
                myInsert = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE.ToString() + "));";
                myCommand = new SqlCommand(myInsert);
                myCommand.Connection = myConnection;
                myReader = myCommand.ExecuteReader();
                // In both branches the reader is closed before the next command, because the
                // connection cannot run another command while it is open.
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
                    creeSElementSQL(ref myConnection, ref se);
                }
            }
            // The log records the element's key after the save, so it is the new key whenever an
            // insert happened. The write is not in a try/catch, so a logging failure reaches the
            // caller.
            if (idUser != 0)
            {
                logs l = new logs();
                l.dt = DateTime.Now;
                l.idElt = se.CompteurSE;
                l.idUser = idUser;
                l.type = (int)constLOGS.logsScheduleElementUpdate;
                logsInsertSQL(myConnection, l);
            }
        }
    }
}
