/*
 * Reads, writes and deletes schedules, their elements and the elements' items in a SQL Server
 * Compact database, plus a search-column filler and a guarded database reset. Schedules own
 * elements through ScheduleElements.ScheduleID, and elements own items through
 * ScheduleElementItems.SEID, so readers fill nested lists top-down and deletes remove children
 * before parents. Most methods work on a connection the caller has already opened and passed by
 * ref. The three entry points that open their own connection are effectueModifsCE,
 * deleteDatabaseCE and the int overload of readAllSEItemOfSElementCE. effectueModifsCE applies a
 * whole batch of inserts, updates and deletes in one fixed order on that single connection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TVTScheduler.localizations;
using TVTScheduler.models;
using TVTScheduler.Templates;
using System.IO.Compression;
namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Deletes one schedule along with every element and item under it, on an open connection.
        /// A counter of 0 is treated as "no schedule", and nothing is run.
        /// </summary>
        public void detruitScheduleCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, int compteurS)
        {
            // Exits before any query runs, so a schedule that was never saved (id 0) costs no
            // database round trip.
            if (compteurS == 0)
                return;
            TVT.AjouteDebug("doit detruire Schedule Compteur:" + compteurS.ToString());
            // Element ids must be collected before the element rows are deleted, because the item
            // deletes below find their rows only through those ids.
            string sSQL3 = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader;
            myReader = myCommand.ExecuteReader();
            List<int> liste = new List<int>();
            while (myReader.Read())
            {
                SElement se = readSElementCE(myReader);
                liste.Add(se.CompteurSE);
            }
            // The reader is closed before the DELETE commands run on the same connection, so no
            // reader is still open when the next command executes.
            myReader.Close();
            myReader.Dispose();
            if(liste.Count>0)
            {
                // Each element's items are removed with their own statement. Three elements give
                // three DELETEs on ScheduleElementItems before the element rows go.
                for(int i=0;i<liste.Count;i++)
                {
                    sSQL3 = "DELETE FROM ScheduleElementItems WHERE SEID=" + liste[i].ToString() + ";";
                    myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }
                
            }
            // Element rows go after their items and before the schedule row, so each delete runs
            // while its parent row still exists.
            sSQL3 = "DELETE FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            sSQL3 = "DELETE FROM Schedules WHERE ((CompteurS)=" + compteurS.ToString() + ");";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Maps the current reader row to an SElement by column position: 0 id, 1 name, 2 start, 3
        /// end, 4 schedule id, 5 parameter string. It depends on the column order of "SELECT
        /// ScheduleElements.*". A NULL column leaves that field at whatever default SElement gives
        /// it.
        /// </summary>
        public SElement readSElementCE(System.Data.SqlServerCe.SqlCeDataReader myReader)
        {
            SElement se = new SElement();
            
            if (myReader.IsDBNull(0) == false)
                se.CompteurSE = myReader.GetInt32(0);
            if (myReader.IsDBNull(1) == false)
                se.SEName= myReader.GetString(1);
            if (myReader.IsDBNull(2) == false)
                se._StartTime = myReader.GetDateTime(2);
            if (myReader.IsDBNull(3) == false)
                se._EndTime = myReader.GetDateTime(3);
            if (myReader.IsDBNull(4) == false)
                se.ScheduleID = myReader.GetInt32(4);
            if (myReader.IsDBNull(5) == false)
                se.paramSE = myReader.GetString(5);
            return se;
        }
        /// <summary>
        /// Appends every element of schedule s, ordered by StartTime, to s.sel, then loads each
        /// element's items. s.sel is not cleared first, so calling this twice for the same schedule
        /// lists every element twice.
        /// </summary>
        public void readAllSElementOfScheduleCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection,Schedule s)
        {

            string sSQL3 = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS.ToString() + ")) ORDER BY ScheduleElements.StartTime;";

            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);

            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SElement se = readSElementCE(myReader);
                s.sel.Add(se);
            }
            myReader.Close();
            myReader.Dispose();
            // Items are loaded only after the element reader has been closed, because each item
            // read opens its own reader on the same connection.
            if (s.sel.Count > 0)
            {
                for(int i=0;i<s.sel.Count;i++)
                {
                    readAllSEItemOfSElementCE(ref myConnection, s.sel[i]);
                }
            }
        }
        /// <summary>
        /// Inserts an element row and writes the new identity into se.CompteurSE, which the caller
        /// sees through ref. Start and end are stored to the minute: 14:05:37 is written as "…
        /// 14:05", so seconds are lost.
        /// </summary>
        public void creeSElementCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref SElement se)
        {
            string sSQL;
            string d = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            string f = se._EndTime.ToString("yyyy-MM-dd HH:mm");
            // The two "?" markers are positional. The parameters must be added in the same order
            // as the markers appear (SEName first, then paramSE), because the names given to
            // Parameters.Add play no part in matching.
            sSQL = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            sSQL = sSQL + "?,";
            sSQL = sSQL + "'" + d + "',";
            sSQL = sSQL + "'" + f + "',";
            // ScheduleID goes into the text as a quoted literal, not as a parameter.
            sSQL = sSQL + "'" + se.ScheduleID.ToString() + "',";
            sSQL = sSQL + "?);";

            TVT.AjouteDebug("creeSElement:" + sSQL);
            // A null name or parameter is replaced by "" on the element object itself, so after
            // the call the caller's instance holds "" instead of null.
            if (se.SEName == null)
                se.SEName = "";
            if (se.paramSE == null)
                se.paramSE = "";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL);
            // The name parameter is declared at 50 characters.
            myCommand.Parameters.Add("@SEName", System.Data.SqlDbType.NVarChar, 50).Value = se.SEName;
            // An empty parameter string gets a fixed size of 255.
            if (se.paramSE == null || se.paramSE == "")
                myCommand.Parameters.Add("@paramSE", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                // A non-empty parameter string is sized from its length: length plus one, doubled.
                // For example, a 10-character paramSE gives a declared size of (10+1)*2 = 22.
                int l = se.paramSE.Length;
                l++;
                myCommand.Parameters.Add("@paramSE", System.Data.SqlDbType.NVarChar, l * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // The same command object, still on the same connection, is reused to read @@Identity
            // right after the INSERT. The result is converted to int and becomes the element's
            // counter.
            string sSQL3 = "Select @@Identity";
            myCommand.CommandText = sSQL3;
            se.CompteurSE = Convert.ToInt32(myCommand.ExecuteScalar());

            myCommand.Dispose();
        }
        /// <summary>
        /// Rewrites name, start, end and parameter string of the row whose CompteurSE matches se.
        /// ScheduleID is not part of the SET, so this call never moves an element to another
        /// schedule.
        /// </summary>
        public void updateSElementCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref SElement se)
        {
            string sSQL;
            string d = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            string f = se._EndTime.ToString("yyyy-MM-dd HH:mm");
            sSQL = "UPDATE ScheduleElements SET [SEName]=?,";
            sSQL = sSQL + " [StartTime]='" + d + "',";
            sSQL = sSQL + " [EndTime]='" + f + "',";
            sSQL = sSQL + " [paramSE]=?";
            sSQL = sSQL + " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";

            TVT.AjouteDebug("updateSElement:" + sSQL);
            // Only SEName is normalised on the object here. A null paramSE stays null on se, while
            // the command still sends "".
            if (se.SEName == null)
                se.SEName = "";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL);
            // Parameter order must follow the "?" order: SEName, then paramSE. Sizes follow the
            // same rule as in creeSElementCE.
            myCommand.Parameters.Add("@SEName", System.Data.SqlDbType.NVarChar, 50).Value = se.SEName;
            if (se.paramSE == null || se.paramSE == "")
                myCommand.Parameters.Add("@paramSE", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int l = se.paramSE.Length;
                l++;
                myCommand.Parameters.Add("@paramSE", System.Data.SqlDbType.NVarChar, l * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Saves an element as an insert or an update. Id 0 means the element is new: it is
        /// attached to scheduleID and inserted.
        /// </summary>
        public void updateSElementOuCreeCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref SElement se,int scheduleID)
        {
            if(se.CompteurSE==0)
            {
                se.ScheduleID = scheduleID;
                creeSElementCE(ref myConnection, ref se);
                return;
            }
            // A non-zero id is looked up first. A match leads to an update, and no match leads to
            // an insert.
            string sSQL3 = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE.ToString() + "));";

            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);

            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader;
            myReader = myCommand.ExecuteReader();
            // The reader is closed before update or insert runs, so those commands never share the
            // connection with an open reader.
            if (myReader.Read())
            {
                myReader.Close();
                myReader.Dispose();
                updateSElementCE(ref myConnection, ref se);
                return;
            }
            myReader.Close();
            myReader.Dispose();
            // In this branch se.ScheduleID keeps its current value and the scheduleID argument is
            // not applied. The insert also gives the element a new identity, which replaces its
            // old CompteurSE.
            creeSElementCE(ref myConnection, ref se);
        }
        /// <summary>
        /// Removes one element row and then every item that points to it through SEID. Both
        /// statements run even if no element row matched.
        /// </summary>
        public void detruitSElementCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, int compteurSE)
        {
            TVT.AjouteDebug("doit detruire SElement Compteur:" + compteurSE.ToString());
            string sSQL3 = "DELETE FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE.ToString() + ");";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            sSQL3 = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE.ToString() + ");";
            myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Maps the current reader row to an SEItem by column position: 0 id, 1 owning element id,
        /// 2 media id, 3 type, 4 order, 5 condition, 6 duration, 7 parameter string. A NULL column
        /// leaves that field at its default.
        /// </summary>
        public SEItem readSEItemCE(System.Data.SqlServerCe.SqlCeDataReader myReader)
        {
            SEItem sei = new SEItem();
            if (myReader.IsDBNull(0) == false)
                sei.CompteurSEI = myReader.GetInt32(0);
            if (myReader.IsDBNull(1) == false)
                sei.SEID = myReader.GetInt32(1);
            if (myReader.IsDBNull(2) == false)
                sei.MediaItemID = myReader.GetInt32(2);
            if (myReader.IsDBNull(3) == false)
                sei.typeSEI= myReader.GetInt32(3);
            if (myReader.IsDBNull(4) == false)
                sei.order = myReader.GetInt32(4);
            if (myReader.IsDBNull(5) == false)
                sei._condSEI = myReader.GetString(5);
            if (myReader.IsDBNull(6) == false)
                sei._duration = myReader.GetInt32(6);
            if (myReader.IsDBNull(7) == false)
                sei._paramSEI = myReader.GetString(7);

            return sei;
        }
        /// <summary>
        /// Appends the items of element se, ordered by order1, to se._seil on the caller's
        /// connection. The list is not cleared first.
        /// </summary>
        public void readAllSEItemOfSElementCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection,SElement se)
        {
            int compteur = se.CompteurSE;
            string sSQL3 = "SELECT * FROM ScheduleElementItems WHERE SEID=" + compteur.ToString() + " ORDER BY order1;";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader;
            myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SEItem sei = readSEItemCE(myReader);
                se._seil.Add(sei);
            }
            myReader.Close();
            myReader.Dispose();
        }
        /// <summary>
        /// Standalone variant that opens its own connection from myConnectionStringRead and returns
        /// a fresh list. An id of 0 returns null, not an empty list, so callers must test for null.
        /// </summary>
        public List<SEItem> readAllSEItemOfSElementCE(int compteur)
        {
            if (compteur == 0)
                return null;
            List<SEItem> retour = new List<SEItem>();
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            // Clearing the sign bit keeps the tick count non-negative, so the measured duration is
            // the difference of two non-negative values.
            int tick0 = (System.Environment.TickCount & Int32.MaxValue);
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int temp = compteur;
                    string sSQL3 = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + temp.ToString() + ")) ORDER BY ScheduleElementItems.order1;";
                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
                    myCommand.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader myReader;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem sei = readSEItemCE(myReader);
                        retour.Add(sei);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Errors are not thrown to the caller. The message is kept in the error field and
                // the list is returned with whatever rows were read before the failure.
                error = exc.Message;
            }
            finally
            {
                // The connection is closed and disposed whether or not the query succeeded.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            if (TVT.traceDuration)
            {
                int tick1 = System.Environment.TickCount & Int32.MaxValue;
                int duree = tick1 - tick0;
                TVT.AjouteDebug("readAllSEItemOfSElement: duration of SQL: " + duree.ToString() + "ms");
            }
            return retour;
        }
        /// <summary>
        /// Inserts an item row and stores the new identity in sei.CompteurSEI, which the caller
        /// sees through ref. Numeric fields go into the text as quoted literals, and the two
        /// strings go in as positional parameters.
        /// </summary>
        public void creeSEItemCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref SEItem sei)
        {
            string sSQL;
            sSQL = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[paramSEI]) VALUES (";
            sSQL = sSQL + "'" + sei.SEID.ToString() + "',";
            sSQL = sSQL + "'" + sei.MediaItemID.ToString() + "',";
            sSQL = sSQL + "'" + sei.typeSEI.ToString() + "',";
            sSQL = sSQL + "'" + sei.order.ToString() + "',";
            sSQL = sSQL + "?,";
            sSQL = sSQL + "'" + sei._duration.ToString() + "',";
            sSQL = sSQL + "?);";

            TVT.AjouteDebug("creeSEItem:" + sSQL);
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL);
            // condSEI must be added before paramSEI, matching the order of the two "?" markers.
            // Each is sized 255 when empty, or (length+1)*2 otherwise; a 4-character condition
            // gives 10.
            if (sei._condSEI == null || sei._condSEI == "")
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int l = sei._condSEI.Length;
                l++;
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = sei._condSEI;
            }
            if (sei._paramSEI == null || sei._paramSEI == "")
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int l = sei._paramSEI.Length;
                l++;
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // @@Identity is read with the same command right after the INSERT to learn the item's
            // new counter.
            string sSQL3 = "Select @@Identity";
            myCommand.CommandText = sSQL3;
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }
        /// <summary>
        /// Rewrites media id, type, order, condition, duration and parameter string of the item
        /// whose CompteurSEI matches. SEID is not in the SET, so the item stays under its current
        /// element.
        /// </summary>
        public void updateSEItemCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref SEItem sei)
        {
            string sSQL;
            sSQL = "UPDATE ScheduleElementItems SET [MediaItemID]='" + sei.MediaItemID.ToString() + "',[typeSEI]='" + sei.typeSEI.ToString() + "',[order1]='" + sei.order.ToString() + "',[condSEI]=?,[duration]='" + sei._duration.ToString() + "',[paramSEI]=?";
            sSQL = sSQL + " WHERE (([CompteurSEI])=" + sei.CompteurSEI.ToString() + ");";

            TVT.AjouteDebug("updateSEItem:" + sSQL);

            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL);
            // Parameter order again follows the "?" markers: condSEI first, then paramSEI.
            if (sei._condSEI == null || sei._condSEI == "")
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int l = sei._condSEI.Length;
                l++;
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = sei._condSEI;
            }
            if (sei._paramSEI == null || sei._paramSEI == "")
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            else
            {
                int l = sei._paramSEI.Length;
                l++;
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, l * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Saves an item as an insert or an update. Id 0 means new: it is attached to element SEID
        /// and inserted.
        /// </summary>
        public void updateSEItemOuCreeCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, ref SEItem sei,int SEID)
        {
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItemCE(ref myConnection, ref sei);
                return;
            }
            // A non-zero id that is not found is inserted with its existing SEID, and the SEID
            // argument is ignored in that branch.
            string sSQL3 = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI.ToString() + "));";

            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);

            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader;
            myReader = myCommand.ExecuteReader();
            // The reader is closed before the follow-up command in either branch.
            if (myReader.Read())
            {
                myReader.Close();
                myReader.Dispose();
                updateSEItemCE(ref myConnection, ref sei);
                return;
            }
            myReader.Close();
            myReader.Dispose();
            creeSEItemCE(ref myConnection, ref sei);
        }
        /// <summary>
        /// Deletes a single item row by its counter, without touching the element it belongs to.
        /// </summary>
        public void detruitSEItemCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, int compteurSEI)
        {
            TVT.AjouteDebug("doit detruire SEItem Compteur:" + compteurSEI.ToString());
            string sSQL3 = "DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI.ToString() + ");";
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL3);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }
        /// <summary>
        /// Applies a whole batch of changes on one connection opened from myConnectionString. First
        /// come the schedules with their nested elements and items, then loose elements, then loose
        /// items. Deletes of elements, items and schedules follow, in that order. No transaction is
        /// opened here, so each statement stands on its own: an exception stops the rest of the
        /// batch, while statements that already ran remain.
        /// </summary>
        public void effectueModifsCE(valiseAModif vAM)
        {
            TVT.AjouteDebug("effectueModifs");
            int tick0 = (System.Environment.TickCount & Int32.MaxValue);
            int i, j, k;
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    List<Schedule> liste = vAM.sl;
                    if (liste != null && liste.Count>0)
                    {
                        for (i = 0; i < liste.Count; i++)
                        {
                            Schedule s = liste[i];
                            if (s != null)
                            {
                                // s.CompteurS is read only after this call, so an id that
                                // updateScheduleOuCreeCE writes into s is the one its elements are
                                // attached to.
                                updateScheduleOuCreeCE(ref myConnection, ref s);
                                if (s.sel != null && s.sel.Count > 0)
                                {
                                    for (j = 0; j < s.sel.Count; j++)
                                    {
                                        SElement se = s.sel[j];
                                        // The local se receives any new CompteurSE through ref,
                                        // and the items below are then attached to that id.
                                        updateSElementOuCreeCE(ref myConnection, ref se, s.CompteurS);
                                        if (se._seil != null && se._seil.Count > 0)
                                        {
                                            for (k = 0; k < se._seil.Count; k++)
                                            {
                                                SEItem sei = se._seil[k];
                                                // Items whose lie flag is true are skipped in every
                                                // save loop, so they are never written by this
                                                // method.
                                                if (sei.lie == false)
                                                    updateSEItemOuCreeCE(ref myConnection, ref sei, se.CompteurSE);
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    List<SElement> listeSE = vAM.se;
                    if (listeSE != null && listeSE.Count > 0)
                    {
                        for (i = 0; i < listeSE.Count; i++)
                        {
                            SElement se = listeSE[i];
                            // Loose elements keep the schedule id they already carry, so their
                            // owning schedule must already have its database id.
                            updateSElementOuCreeCE(ref myConnection, ref se, se.ScheduleID);
                            if (se._seil != null && se._seil.Count > 0)
                            {
                                for (k = 0; k < se._seil.Count; k++)
                                {
                                    SEItem sei = se._seil[k];
                                    if (sei.lie == false)
                                        updateSEItemOuCreeCE(ref myConnection, ref sei, se.CompteurSE);
                                }
                            }
                        }
                    }
                    List<SEItem> listeSEI = vAM.sei;
                    if (listeSEI != null && listeSEI.Count > 0)
                    {
                        for (i = 0; i < listeSEI.Count; i++)
                        {
                            SEItem sei = listeSEI[i];
                            // Loose items are saved under the SEID they already hold.
                            if (sei.lie == false)
                                updateSEItemOuCreeCE(ref myConnection, ref sei, sei.SEID);
                        }
                    }
                    // Deletes run after all saves, so an element listed for both saving and
                    // deletion ends up deleted.
                    if (vAM.SElementAVirer != null && vAM.SElementAVirer.Count > 0)
                    {
                        for (i = 0; i < vAM.SElementAVirer.Count; i++)
                        {
                            detruitSElementCE(ref myConnection, vAM.SElementAVirer[i]);
                        }
                    }
                    if (vAM.SEItemAVirer != null && vAM.SEItemAVirer.Count > 0)
                    {
                        for (i = 0; i < vAM.SEItemAVirer.Count; i++)
                        {
                            detruitSEItemCE(ref myConnection, vAM.SEItemAVirer[i]);
                        }
                    }
                    if (vAM.ScheduleAVirer != null && vAM.ScheduleAVirer.Count > 0)
                    {
                        for (i = 0; i < vAM.ScheduleAVirer.Count; i++)
                        {
                            // Schedule deletes come last. detruitScheduleCE also clears the
                            // schedule's remaining elements and items.
                            detruitScheduleCE(ref myConnection, vAM.ScheduleAVirer[i]);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The message is kept in error and logged. The method returns normally, so callers
                // learn of a failure only through that field.
                error = exc.Message;
                TVT.AjouteDebug("effectueModifsCE: error:" + error);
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
            if (TVT.traceDuration)
            {
                int tick1 = System.Environment.TickCount & Int32.MaxValue;
                int duree = tick1 - tick0;
                TVT.AjouteDebug("effectueModifs: duration of SQL: " + duree.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifs fin");
        }
        /// <summary>
        /// Resets the database for myCompanyID only when the Companies table holds at least two
        /// rows. It returns true when resetDatabase was called, and false otherwise.
        /// </summary>
        public bool deleteDatabaseCE(int myCompanyID)
        {
            System.Data.SqlServerCe.SqlCeConnection myConnection = null;
            int tick0 = (System.Environment.TickCount & Int32.MaxValue);
            int nbCompanies = 0;
            try
            {
                myConnection = new System.Data.SqlServerCe.SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string sSQL = "SELECT * FROM Companies;";

                    System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(sSQL);
                    myCommand.Connection = myConnection;
                    System.Data.SqlServerCe.SqlCeDataReader myReader;
                    // CloseConnection makes closing the reader also close the connection. The
                    // finally block checks the state before closing, so it does not close twice.
                    myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    while (myReader.Read())
                    {
                        nbCompanies += 1;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch
            {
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
            if (TVT.traceDuration)
            {
                int tick1 = System.Environment.TickCount & Int32.MaxValue;
                int duree = tick1 - tick0;
                TVT.AjouteDebug("deleteDatabase: duration of SQL: " + duree.ToString() + "ms");
            }
            // With one company, or none counted, nothing is reset. Two or more companies lead to
            // resetDatabase(myCompanyID).
            if (nbCompanies < 2)
                return false;
            this.resetDatabase(myCompanyID);
            return true;
        }

        /// <summary>
        /// Fills column colonne of one search result with that record's stored value for field
        /// search.numeroChamp. The value is read from the table that matches the field type. retour
        /// starts as source, and only columns[colonne] is assigned.
        /// </summary>
        public RechercheElementRes DoSearchCompleterCE(ref System.Data.SqlServerCe.SqlCeConnection myConnection, RechercheElementRes source,RechercheElementInfoT search,int colonne)
        {
            RechercheElementRes retour = source;
            string requete = "";
            // Type 1 reads RensNum.val, 2 reads RensString.datas, 6 reads RensMemo.val and 3 reads
            // RensDate.val. Any other type returns at once without running a query.
            switch (search.type)
            {
                case 1:// numerique
                    requete = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensNum.[numId])=" + source.id.ToString() + "))";
                    break;
                case 2:// texte
                    requete = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensString.[numId])=" + source.id.ToString() + "))";
                    break;
                case 6:// masque
                    requete = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensMemo.[numId])=" + source.id.ToString() + "))";
                    break;
                case 3:// date
                    requete = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensDate.[numId])=" + source.id.ToString() + "))";
                    break;
                default:
                    return retour;
            }
            System.Data.SqlServerCe.SqlCeCommand myCommand = new System.Data.SqlServerCe.SqlCeCommand(requete);
            myCommand.Connection = myConnection;
            System.Data.SqlServerCe.SqlCeDataReader myReader;
            myReader = myCommand.ExecuteReader();
            // Only the first matching row is used. When no row matches, columns[colonne] is left
            // as it was.
            if (myReader.Read())
            {
                // enregistrement existant
                RechercheElementResColumn rerc = new RechercheElementResColumn();
                rerc.id = retour.id;
                // Types 2 and 6 share the string read. A NULL value still stores a column object,
                // with only its id set.
                switch (search.type)
                {
                    case 1:
                        if (myReader.IsDBNull(0) == false)
                            rerc.valNum = myReader.GetInt32(0);
                        break;
                    case 2:
                    case 6:
                        if (myReader.IsDBNull(0) == false)
                            rerc.valString = myReader.GetString(0);
                        break;
                    case 3:
                        if (myReader.IsDBNull(0) == false)
                            rerc.valDate = myReader.GetDateTime(0);
                        break;
                }
                retour.columns[colonne] = rerc;
            }
            myReader.Close();
            myReader.Dispose();
            return retour;
        }
    }
}
