/*
 * Reads and writes a schedule's elements and items in a SQL Server Compact database, applies a
 * batched set of creates, updates and deletes in one pass, runs multi-query searches, and queues
 * jobs. Writers take a caller's open connection by ref and do one statement each. effectueModifsCE
 * opens one connection and runs them in order: schedules, then elements, then items, then
 * deletions. DoSearchCE runs a list of queries, merges their id results with AND/OR rules, then
 * fills sort columns, where needed through DoSearchCompleterCE. Public entry points open their own
 * connection from myConnectionString or myConnectionStringRead, record failures in error or the
 * debug log, and close the connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Data.SqlServerCe;
using System.Security.Cryptography;
using System.Web;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {
        /// <summary>
        /// Writes an SElement's name, start, end and paramSE back to the row whose CompteurSE
        /// matches; the caller owns the open connection and must keep it open for the call.
        /// </summary>
        public void updateSElementCE(ref SqlCeConnection myConnection, ref SElement se)
        {
            string myQuery;
            SqlCeCommand myCommand;

            // Times are stored to the minute only, so a start of 14:30:45 is written as '… 14:30'
            // and the seconds are lost on every update.
            string strTime = "yyyy-MM-dd HH:mm";
            string myStart = se._StartTime.ToString(strTime);
            string myEnd = se._EndTime.ToString(strTime);

            // The two ? markers are bound by position to the parameters added below, so SEName
            // must be added before paramSE to match their order in the text.
            myQuery = "UPDATE ScheduleElements SET [SEName]=?,";
            myQuery = myQuery + " [StartTime]='" + myStart + "',";
            myQuery = myQuery + " [EndTime]='" + myEnd + "',";
            myQuery = myQuery + " [paramSE]=?";
            myQuery = myQuery + " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";
            TELREVEX.AjouteDebug("updateSElement:" + myQuery);
            // A null name is replaced by "" on the caller's SElement itself (it is passed by ref),
            // not only in the command.
            if (se.SEName == null) se.SEName = "";
            myCommand = new SqlCeCommand(myQuery);
            myCommand.Parameters.Add("@SEName", SqlDbType.NVarChar, 50).Value = se.SEName;
            // Null and "" both store an empty string, so a null paramSE is never written as a
            // database NULL.
            if (se.paramSE == null || se.paramSE == "")
            {
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                // The parameter size is one more than the length, doubled: a 10-character paramSE
                // gives size 22.
                int myLength = se.paramSE.Length;
                myLength++;
                myCommand.Parameters.Add("@paramSE", SqlDbType.NVarChar, myLength * 2).Value = se.paramSE;
            }



            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Saves an SElement by choosing between insert and update: a zero CompteurSE means the
        /// element is new, any other value is probed in the table first.
        /// </summary>
        public void updateSElementOuCreeCE(ref SqlCeConnection myConnection, ref SElement se, int scheduleID)
        {
            // Only on this branch is ScheduleID set from the argument; the later insert for a
            // non-zero counter that is not found keeps the element's own ScheduleID.
            if (se.CompteurSE == 0)
            {
                se.ScheduleID = scheduleID;
                creeSElementCE(ref myConnection, ref se);
                return;
            }
            string myQuery;
            myQuery = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE.ToString() + "));";
            SqlCeCommand myCommand2;
            SqlCeDataReader myReader;
            myCommand2 = new SqlCeCommand(myQuery);
            myCommand2.Connection = myConnection;
            myReader = myCommand2.ExecuteReader();
            // A matching row means the element already exists, so it is updated; otherwise it is
            // inserted, even though it carries a non-zero counter.
            if (myReader.Read())
            { // le se exite on fait un UPDATE
                // The probe reader is closed and disposed before either branch issues its own
                // statement on the same connection.
                myReader.Close();
                myReader.Dispose();
                updateSElementCE(ref myConnection, ref se);
                return;
            }
            myReader.Close();
            myReader.Dispose();
            creeSElementCE(ref myConnection, ref se);
        }



        /// <summary>
        /// Deletes one SElement and then every ScheduleElementItems row whose SEID equals its
        /// counter; a counter with no rows leaves both tables unchanged.
        /// </summary>
        public void detruitSElementCE(ref SqlCeConnection myConnection, int compteurSE)
        {
            TELREVEX.AjouteDebug("doit detruire SElement Compteur:" + compteurSE.ToString());
            string myQuery;
            SqlCeCommand myCommand;
            myQuery = "DELETE FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE.ToString() + ");";
            myCommand = new SqlCeCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            // Items point to their element through SEID, so this second delete removes the
            // element's items along with it.
            myQuery = "DELETE FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE.ToString() + ");";
            myCommand = new SqlCeCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Builds an SEItem from the current reader row by column position, so the query must
        /// return ScheduleElementItems columns in the order CompteurSEI, SEID, MediaItemID,
        /// typeSEI, order1, condSEI, duration, paramSEI.
        /// </summary>
        public SEItem readSEItemCE(SqlCeDataReader myReader)
        {
            // A NULL column is skipped and leaves whatever the new SEItem holds for that field.
            SEItem sei = new SEItem();
            // on lit item
            if (myReader.IsDBNull(0) == false) sei.CompteurSEI = myReader.GetInt32(0);
            if (myReader.IsDBNull(1) == false) sei.SEID = myReader.GetInt32(1);
            if (myReader.IsDBNull(2) == false) sei.MediaItemID = myReader.GetInt32(2);
            if (myReader.IsDBNull(3) == false) sei.typeSEI = myReader.GetInt32(3);
            if (myReader.IsDBNull(4) == false) sei.order = myReader.GetInt32(4);
            if (myReader.IsDBNull(5) == false) sei._condSEI = myReader.GetString(5);
            if (myReader.IsDBNull(6) == false) sei._duration = myReader.GetInt32(6);
            if (myReader.IsDBNull(7) == false) sei._paramSEI = myReader.GetString(7);
            return sei;
        }

        /// <summary>
        /// Appends the element's items, sorted by order1, to se._seil on the caller's connection;
        /// it does not clear the list first, so calling it twice duplicates the items, and _seil
        /// must already exist.
        /// </summary>
        public void readAllSEItemOfSElementCE(ref SqlCeConnection myConnection, SElement se)
        {
            int compteurSE = se.CompteurSE;
            string myQuery;
            myQuery = "SELECT * FROM ScheduleElementItems WHERE SEID=" + compteurSE.ToString() + " ORDER BY order1;";
            SqlCeCommand myCommand;
            SqlCeDataReader myReader;
            myCommand = new SqlCeCommand(myQuery);
            myCommand.Connection = myConnection;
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
        /// Loads the items of the element with the given counter on a read connection of its own,
        /// sorted by order1.
        /// </summary>
        public List<SEItem> readAllSEItemOfSElementCE(int compteur)
        {
            // Zero returns null rather than an empty list; a counter with no items returns an
            // empty list.
            if (compteur == 0) return null;
            List<SEItem> res = new List<SEItem>();
            SqlCeConnection myConnection = null;
            // Clearing the sign bit keeps the tick count in 0..Int32.MaxValue; the later
            // difference gives the elapsed milliseconds for the trace.
            int timeStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int myCompteurSE = compteur;
                    string myQuery;
                    SqlCeCommand myCommand;
                    SqlCeDataReader myReader;
                    myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + myCompteurSE.ToString() + ")) ORDER BY ScheduleElementItems.order1;";
                    myCommand = new SqlCeCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem sei = readSEItemCE(myReader);
                        res.Add(sei);
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // A failure is only recorded in error; the list still comes back and holds any
                // items read before the failure.
                error = ex.Message;
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            // The duration is logged only when tracing is switched on, and is measured after the
            // connection has been closed.
            if (TELREVEX.traceDuration == true)
            {
                int tempsExec = (Environment.TickCount & Int32.MaxValue) - timeStart;
                TELREVEX.AjouteDebug("readAllSEItemOfSElement: duration of SQL: " + tempsExec.ToString() + "ms");
            }
            return res;
        }

        /// <summary>
        /// Inserts a new ScheduleElementItems row from sei and stores the generated counter back
        /// into sei.CompteurSEI, which the caller sees through ref.
        /// </summary>
        public void creeSEItemCE(ref SqlCeConnection myConnection, ref SEItem sei)
        {
            string myQuery;
            myQuery = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[paramSEI]) VALUES (";
            // The numeric fields are written as quoted text; only condSEI and paramSEI go through
            // the two ? parameters, in that order.
            myQuery = myQuery + "'" + sei.SEID.ToString() + "',";
            myQuery = myQuery + "'" + sei.MediaItemID.ToString() + "',";
            myQuery = myQuery + "'" + sei.typeSEI.ToString() + "',";
            myQuery = myQuery + "'" + sei.order.ToString() + "',";
            myQuery = myQuery + "?,";
            myQuery = myQuery + "'" + sei._duration.ToString() + "',";
            myQuery = myQuery + "?);";
            TELREVEX.AjouteDebug("creeSEItem:" + myQuery);

            SqlCeCommand myCommand;
            myCommand = new SqlCeCommand(myQuery);


            // As for paramSE, null or "" is stored as ""; a 2-character condSEI gets a parameter
            // size of (2 + 1) * 2 = 6.
            if (sei._condSEI == null || sei._condSEI == "")
            {
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int myLength = sei._condSEI.Length;
                myLength++;
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, myLength * 2).Value = sei._condSEI;
            }

            // 1.1.1 : gestion NULL...
            if (sei._paramSEI == null || sei._paramSEI == "")
            {
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int myLength = sei._paramSEI.Length;
                myLength++;
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, myLength * 2).Value = sei._paramSEI;
            }


            // The insert and the identity query must run on the same connection, as @@Identity
            // returns the last identity value generated on that connection.
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myQuery = "Select @@Identity";
            myCommand.CommandText = myQuery;
            // ExecuteScalar returns the single value of the identity query, converted here to the
            // new item counter.
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }

        /// <summary>
        /// Updates an existing item by CompteurSEI; SEID is not in the SET list, so an update never
        /// moves an item to another element.
        /// </summary>
        public void updateSEItemCE(ref SqlCeConnection myConnection, ref SEItem sei)
        {
            string myQuery;
            // The ? markers take condSEI and then paramSEI by position, so the two parameters
            // below must be added in that order.
            myQuery = "UPDATE ScheduleElementItems SET [MediaItemID]='" + sei.MediaItemID.ToString() + "',[typeSEI]='" + sei.typeSEI.ToString() + "',[order1]='" + sei.order.ToString() + "',[condSEI]=?,[duration]='" + sei._duration.ToString() + "',[paramSEI]=?";
            myQuery = myQuery + " WHERE (([CompteurSEI])=" + sei.CompteurSEI.ToString() + ");";
            TELREVEX.AjouteDebug("updateSEItem:" + myQuery);
            SqlCeCommand myCommand;
            myCommand = new SqlCeCommand(myQuery);
            // Null or "" is stored as an empty string; otherwise the size is (length + 1) * 2.
            if (sei._condSEI == null || sei._condSEI == "")
            {
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int myLength = sei._condSEI.Length;
                myLength++;
                myCommand.Parameters.Add("@condSEI", SqlDbType.NVarChar, myLength * 2).Value = sei._condSEI;
            }
            // 1.1.1 : gestion NULL...
            if (sei._paramSEI == null || sei._paramSEI == "")
            {
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int myLength = sei._paramSEI.Length;
                myLength++;
                myCommand.Parameters.Add("@paramSEI", SqlDbType.NVarChar, myLength * 2).Value = sei._paramSEI;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Saves an SEItem by choosing between insert and update, using the same rules as
        /// updateSElementOuCreeCE.
        /// </summary>
        public void updateSEItemOuCreeCE(ref SqlCeConnection myConnection, ref SEItem sei, int SEID)
        {
            // A new item (counter zero) takes the SEID passed in before insertion; an existing
            // item keeps its stored SEID whatever is passed.
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItemCE(ref myConnection, ref sei);
                return;
            }
            string myQuery;
            myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI.ToString() + "));";
            SqlCeCommand myCommand2;
            SqlCeDataReader myReader;
            myCommand2 = new SqlCeCommand(myQuery);
            myCommand2.Connection = myConnection;
            myReader = myCommand2.ExecuteReader();
            // A matching row means the item exists and is updated; a non-zero counter with no row
            // is inserted, with a new counter replacing the old one.
            if (myReader.Read())
            { // le se exite on fait un UPDATE
                // The probe reader is closed and disposed before the write runs on the same
                // connection.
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
        /// Deletes one item row by counter; no other table is touched.
        /// </summary>
        public void detruitSEItemCE(ref SqlCeConnection myConnection, int compteurSEI)
        {
            TELREVEX.AjouteDebug("doit detruire SEItem Compteur:" + compteurSEI.ToString());
            string myQuery;
            SqlCeCommand myCommand;
            myQuery = "DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI.ToString() + ");";
            myCommand = new SqlCeCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }


        /// <summary>
        /// Applies the saved changes in vAM on one connection, in a fixed order: schedules with
        /// their nested elements and items, then loose elements with their items, then loose items,
        /// then deletions of elements, items and schedules.
        /// </summary>
        public void effectueModifsCE(valiseAModif vAM)
        {
            TELREVEX.AjouteDebug("effectueModifs");
            int timeStart = Environment.TickCount & Int32.MaxValue;
            int i, j, k;
            SqlCeConnection myConnection = null;
            try
            {

                // Writes use myConnectionString, while the read methods use
                // myConnectionStringRead.
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // schedule
                    List<Schedule> sl = vAM.sl;
                    if (sl != null && sl.Count > 0)
                    {
                        for (i = 0; i < sl.Count; i++)
                        {
                            Schedule myCPSchedule = sl[i];
                            if (myCPSchedule != null)
                            {
                                // CompteurS is read after this call, so the nested elements
                                // receive whatever counter the schedule holds once it has been
                                // saved.
                                updateScheduleOuCreeCE(ref myConnection, ref myCPSchedule);
                                // schedule elements
                                if (myCPSchedule.sel != null && myCPSchedule.sel.Count > 0)
                                {
                                    for (j = 0; j < myCPSchedule.sel.Count; j++)
                                    {
                                        SElement myCPSE = myCPSchedule.sel[j];
                                        // Elements are saved after their schedule, so a new
                                        // element receives the schedule's counter as ScheduleID.
                                        updateSElementOuCreeCE(ref myConnection, ref myCPSE, myCPSchedule.CompteurS);
                                        // schedule elements items
                                        if (myCPSE._seil != null && myCPSE._seil.Count > 0)
                                        {
                                            for (k = 0; k < myCPSE._seil.Count; k++)
                                            {
                                                SEItem myCPSEItem = myCPSE._seil[k];
                                                // Items whose lie flag is set are skipped here, as
                                                // in every other loop of this method.
                                                if (!myCPSEItem.lie)
                                                    updateSEItemOuCreeCE(ref myConnection, ref myCPSEItem, myCPSE.CompteurSE);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // schedule elements
                    List<SElement> se = vAM.se;
                    if (se != null && se.Count > 0)
                    {
                        for (i = 0; i < se.Count; i++)
                        {
                            SElement myCPSE = se[i];
                            // A loose element passes its own ScheduleID, so a new one is linked to
                            // the schedule it already names.
                            updateSElementOuCreeCE(ref myConnection, ref myCPSE, myCPSE.ScheduleID);
                            // schedule elements items
                            if (myCPSE._seil != null && myCPSE._seil.Count > 0)
                            {
                                for (k = 0; k < myCPSE._seil.Count; k++)
                                {
                                    SEItem myCPSEItem = myCPSE._seil[k];
                                    if (!myCPSEItem.lie)
                                        updateSEItemOuCreeCE(ref myConnection, ref myCPSEItem, myCPSE.CompteurSE);
                                }
                            }
                        }
                    }
                    // schedule element items
                    List<SEItem> sei = vAM.sei;
                    if (sei != null && sei.Count > 0)
                    {
                        for (i = 0; i < sei.Count; i++)
                        {
                            // A loose item passes its own SEID, so a new one is created under the
                            // element it already names.
                            SEItem myCPSEI = sei[i];
                            // update que ceux qui ne sont pas lies à un SE
                            if (!myCPSEI.lie)
                                updateSEItemOuCreeCE(ref myConnection, ref myCPSEI, myCPSEI.SEID);
                        }
                    }
                    // Deletions run after all saves, so an element saved earlier in this call and
                    // also listed here ends up deleted.
                    if (vAM.SElementAVirer != null && vAM.SElementAVirer.Count > 0)
                    {
                        for (i = 0; i < vAM.SElementAVirer.Count; i++)
                        {
                            // Each element deletion also removes that element's items, so an item
                            // listed in both lists is deleted by the first pass and the later item
                            // delete finds no row.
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
                            detruitScheduleCE(ref myConnection, vAM.ScheduleAVirer[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining steps; no transaction is opened here, so
                // statements already run stay written and the error is kept in error and logged.
                error = ex.Message;
                TELREVEX.AjouteDebug("effectueModifsCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration == true)
            {
                int tempsExec = (Environment.TickCount & Int32.MaxValue) - timeStart;
                TELREVEX.AjouteDebug("effectueModifs: duration of SQL: " + tempsExec.ToString() + "ms");
            }
            TELREVEX.AjouteDebug("effectueModifs fin");
        }

        //-------------------------------------------------------
        // fonctions de recherche
        //-------------------------------------------------------
        public bool deleteDatabaseCE(int myCompanyID)
        {
            SqlCeConnection myConnection = null;
            int timeStart = Environment.TickCount & Int32.MaxValue;
            int countComp = 0;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery;
                    SqlCeCommand myCommand;
                    myQuery = "SELECT * FROM Companies;";
                    myCommand = new SqlCeCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader;
                    // CloseConnection makes closing the reader close the connection too, so
                    // finally usually finds it closed and only disposes it.
                    myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        countComp++;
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
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration == true)
            {
                int tempsExec = (Environment.TickCount & Int32.MaxValue) - timeStart;
                TELREVEX.AjouteDebug("deleteDatabase: duration of SQL: " + tempsExec.ToString() + "ms");
            }
            // With zero or one company the method stops here and returns false.
            if (countComp < 2) return false;
            resetDatabase(myCompanyID);
            return true;
        }

        /// <summary>
        /// Fills one column of a search result with the value of field search.numeroChamp for the
        /// result's id, read from the table that matches search.type.
        /// </summary>
        public RechercheElementRes DoSearchCompleterCE(ref SqlCeConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {
            RechercheElementRes res = source;
            string myQuery = "";
            // Types 1, 2, 6 and 3 read RensNum, RensString, RensMemo and RensDate; any other type
            // returns the source unchanged and runs no query.
            switch (search.type)
            {
                case 1: myQuery = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensNum.[numId])=" + source.id.ToString() + "))"; break;
                case 2: myQuery = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensString.[numId])=" + source.id.ToString() + "))"; break;
                case 6: myQuery = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensMemo.[numId])=" + source.id.ToString() + "))"; break;
                case 3: myQuery = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensDate.[numId])=" + source.id.ToString() + "))"; break;
                default: return res;
            }
            SqlCeCommand myCommand;
            SqlCeDataReader myReader;
            myCommand = new SqlCeCommand(myQuery);
            myCommand.Connection = myConnection;
            myReader = myCommand.ExecuteReader();
            // Only the first matching row is used; when no row matches, the column is left as it
            // was.
            if (myReader.Read())
            {
                RechercheElementResColumn c = new RechercheElementResColumn();
                c.id = res.id;
                // Types 2 and 6 both hold text and share one branch.
                switch (search.type)
                {
                    case 1: if (myReader.IsDBNull(0) == false) c.valNum = myReader.GetInt32(0); break;
                    case 2:
                    case 6: if (myReader.IsDBNull(0) == false) c.valString = myReader.GetString(0); break;
                    case 3: if (myReader.IsDBNull(0) == false) c.valDate = myReader.GetDateTime(0); break;
                }
                // res.columns must already hold at least colonne + 1 entries; DoSearchCE creates
                // the array before calling.
                res.columns[colonne] = c;
            }
            myReader.Close();
            myReader.Dispose();
            return res;
        }

        /// <summary>
        /// Runs each non-empty query in myQueryL and merges the id sets it returns; queries with
        /// sort set also record their second column so results can be sorted on it.
        /// </summary>
        public List<RechercheElementRes> DoSearchCE(List<RechercheElementInfoT> myQueryL)
        {
            string myQuery = "";
            List<int> res = null;
            RechercheElementRes rBid = new RechercheElementRes();
            Dictionary<int, RechercheElementRes> dico = new Dictionary<int, RechercheElementRes>();
            List<RechercheElementRes> finalRes = null;
            SqlCeConnection myConnection = null;
            int timeStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // Query i writes into column i of a result, so every columns array is sized to
                    // myQueryL.Count.
                    for (int i = 0; i < myQueryL.Count; i++)
                    {
                        // A query with empty text is skipped here and takes no part in the AND/OR
                        // merge; it may still fill a column in the second pass.
                        if (myQueryL[i].myQuery != "")
                        {
                            myQuery = myQueryL[i].myQuery;
                            SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                            myCommand.Connection = myConnection;
                            SqlCeDataReader myReader = myCommand.ExecuteReader();
                            List<int> res1 = new List<int>();
                            while (myReader.Read())
                            {
                                bool aSet = false;
                                int id = 0;
                                // Rows with a NULL id are dropped, and the sort value of a dropped
                                // row is not kept.
                                if (myReader.IsDBNull(0) == false)
                                {
                                    id = myReader.GetInt32(0);
                                    res1.Add(id);
                                    aSet = true;
                                }
                                // For a sort query the reader's second column holds the sort
                                // value, read by the query's type: int for 1, text for 2 and 6,
                                // date for 3.
                                if (aSet && myQueryL[i].sort != 0)
                                { // si c'est un tri on stocke la valeur dans un dico
                                    int type = myQueryL[i].type;
                                    RechercheElementResColumn c = new RechercheElementResColumn();
                                    c.id = id;
                                    switch (type)
                                    {
                                        case 1: if (myReader.IsDBNull(1) == false) c.valNum = myReader.GetInt32(1); break;
                                        case 2:
                                        case 6: if (myReader.IsDBNull(1) == false) c.valString = myReader.GetString(1); break;
                                        case 3: if (myReader.IsDBNull(1) == false) c.valDate = myReader.GetDateTime(1); break;
                                    }
                                    // One entry per id gathers the sort values of all queries, so
                                    // an id returned by queries 0 and 2 has columns 0 and 2
                                    // filled.
                                    if (dico.ContainsKey(id))
                                    {
                                        RechercheElementRes r = dico[id];
                                        r.columns[i] = c;
                                    }
                                    else
                                    {
                                        RechercheElementRes r = new RechercheElementRes();
                                        r.columns = new RechercheElementResColumn[myQueryL.Count];
                                        r.id = id;
                                        r.columns[i] = c;
                                        dico.Add(id, r);
                                    }
                                }

                            }
                            myReader.Close();
                            myReader.Dispose();
                            // andOr 0 is AND; any other value is OR.
                            if (myQueryL[i].andOr == 0)
                            { // and
                                // An AND query with no ids empties the whole result at once: res
                                // becomes null, the loop stops and the method returns null.
                                if (res1.Count == 0)
                                {
                                    res = null;
                                    break;
                                }
                                // The first query that returns ids sets the list; later AND
                                // queries keep only ids found in both, so {1,2,3} AND {2,3,4}
                                // gives {2,3}.
                                if (res == null)
                                {
                                    res = new List<int>();
                                    res.AddRange(res1);
                                }
                                else
                                {
                                    res.RemoveAll(elem => !res1.Contains(elem));
                                }
                            }
                            else
                            { // or
                                // An OR query with no ids leaves the result unchanged.
                                if (res1.Count == 0)
                                {
                                }
                                else
                                {
                                    if (res == null)
                                    {
                                        res = new List<int>();
                                        res.AddRange(res1);
                                    }
                                    else
                                    {
                                        // OR adds the ids not yet in the list and keeps the
                                        // existing order, so {2,3} OR {3,5} gives {2,3,5}.
                                        List<int> res3 = res1.FindAll(elem => !res.Contains(elem));
                                        foreach (int foutu in res3)
                                            res.Add(foutu);
                                    }
                                }
                            }
                        }
                    }
                    // finalRes stays null when no ids remain, so callers receive null, not an
                    // empty list, for an empty search.
                    if (res != null && res.Count > 0)
                    {
                        finalRes = new List<RechercheElementRes>();

                        // ajout du DICO à FinalRes
                        for (int i = 0; i < res.Count; i++)
                        {
                            if (dico.ContainsKey(res[i]))
                            {
                                finalRes.Add(dico[res[i]]);
                            }
                            else
                            {
                                RechercheElementRes r = new RechercheElementRes();
                                r.id = res[i];
                                finalRes.Add(r);
                            }
                        }
                        // nouvelle recherche pour les colonnes difficiles
                        // à obtenir comme le affaire
                        for (int i = 0; i < myQueryL.Count; i++)
                        {
                            // This second pass covers sort columns that have no query text of
                            // their own and fetches each value with one extra query per result
                            // row.
                            if (myQueryL[i].myQuery == "" && myQueryL[i].sort != 0 && myQueryL[i].type != 0)
                            {
                                for (int j = 0; j < finalRes.Count; j++)
                                {
                                    RechercheElementRes rj = finalRes[j];
                                    // Entries built without sort values have no columns array, so
                                    // one is created here, sized to the query count.
                                    if (rj.columns == null) rj.columns = new RechercheElementResColumn[myQueryL.Count];
                                    // The returned value is written back in place, so the list
                                    // keeps its order.
                                    finalRes[j] = DoSearchCompleterCE(ref myConnection, rj, myQueryL[i], i);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in the second pass leaves finalRes with the columns filled so far, and
                // that list is still returned.
                error = ex.Message;
                TELREVEX.AjouteDebug("DoSearchCE: error:" + error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration == true)
            {
                int tempsExec = (Environment.TickCount & Int32.MaxValue) - timeStart;
                TELREVEX.AjouteDebug("DoSearch: duration of SQL:" + tempsExec.ToString() + "ms");
            }
            return finalRes;
        }

        /// <summary>
        /// Runs a single query and returns the non-NULL ints of its first column in reader order.
        /// </summary>
        public List<int> DoSearchQueryCE(string myQuery)
        {
            List<int> res = null;
            // A null or empty query returns null without opening a connection.
            if (myQuery == null || myQuery == "") return null;
            SqlCeConnection myConnection = null;
            int timeStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCeCommand myCommand = new SqlCeCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        int id = 0;
                        if (myReader.IsDBNull(0) == false)
                        {
                            id = myReader.GetInt32(0);
                            // The list is created only when the first id arrives, so a query with
                            // no rows, or only NULL ids, returns null.
                            if (res == null)
                                res = new List<int>();
                            res.Add(id);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception ex)
            {
                // On failure the message is stored in error and logged, and any ids already read
                // are returned.
                error = ex.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration == true)
            {
                int tempsExec = (Environment.TickCount & Int32.MaxValue) - timeStart;
                TELREVEX.AjouteDebug("DoSearch: duration of SQL:" + tempsExec.ToString() + "ms");
            }
            return res;
        }

        /// <summary>
        /// Queues a job of type 1 for numID unless one with doneJob 0 already exists for it, so
        /// repeated calls before the job is done add only one row.
        /// </summary>
        public void createNewJobCE(int numID, string filename, int mustVLC, string serverFileName, int dirPictures)
        {
            SqlCeConnection myConnection = null;
            int timeStart = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlCeConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string myQuery = "";
                    SqlCeCommand myCommand;
                    bool go = true;
                    myQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" + numID.ToString() + ") );";
                    TELREVEX.AjouteDebug("createNewJob myQuery: " + myQuery);
                    myCommand = new SqlCeCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlCeDataReader myReader = myCommand.ExecuteReader();
                    // Any matching row means a pending job exists, and the insert is skipped.
                    if (myReader.Read() == true)
                    {
                        TELREVEX.AjouteDebug("createNewJob: Job is allready there for this ID!");
                        go = false;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    TELREVEX.AjouteDebug("createNewJob doit: " + go.ToString());
                    if (go == true)
                    {
                        myQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        // typeJob and doneJob are always 1 and 0; v2 holds mustVLC and v3 holds
                        // dirPictures.
                        myQuery = myQuery + "'1',";      // typeJob;
                        myQuery = myQuery + "'0',";                           // doneJob;
                        myQuery = myQuery + "'" + numID.ToString() + "',";                            // numID;
                        myQuery = myQuery + "'" + mustVLC.ToString() + "',";                            // v2; mustvlc
                        myQuery = myQuery + "'" + dirPictures.ToString() + "',";                            // v3; dirPictures
                        // The creation date uses the same minute-precision format as the schedule
                        // element times.
                        string mode = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        myQuery = myQuery + "'" + mode + "',";              

                        myQuery = myQuery + "?,";
                        myQuery = myQuery + "?);";
                        TELREVEX.AjouteDebug(myQuery);
                        myCommand = new SqlCeCommand(myQuery);
                        myCommand.Parameters.Add("@s1", SqlDbType.NVarChar, 255).Value = filename;
                        // A null or empty server file name is stored as an empty string; filename
                        // is passed on as given.
                        if (serverFileName == null || serverFileName == "")
                            myCommand.Parameters.Add("@s2", SqlDbType.NVarChar, 255).Value = "";
                        else
                            myCommand.Parameters.Add("@s2", SqlDbType.NVarChar, 255).Value = serverFileName;
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; unlike the other methods, error is not set.
                TELREVEX.AjouteDebug("createNewJob error:" + ex.Message);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }
            if (TELREVEX.traceDuration == true)
            {
                int tempsExec = (Environment.TickCount & Int32.MaxValue) - timeStart;
                TELREVEX.AjouteDebug("createNewJob: duration of SQL: " + tempsExec.ToString() + "ms");
            }
        }
    }
}
