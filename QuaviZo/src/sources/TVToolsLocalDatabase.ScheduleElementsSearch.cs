/*
 * Stores and loads a three-level hierarchy of schedules, their ScheduleElements (linked by
 * ScheduleID) and their ScheduleElementItems (linked by SEID) over OLE DB, and runs multi-query
 * searches that return record ids with optional sort columns. The public entry points
 * (effectueModifs, DoSearch, DoSearchQuery, deleteDatabase and the int overload of
 * readAllSEItemOfSElement) first switch on TELREVEX.typeDB and hand the CE and SQLSERVER cases to
 * other methods; otherwise they open, use and close their own OleDbConnection. The helpers take an
 * already open connection by ref and never close it. Creation reads back the new autonumber with
 * @@Identity, and effectueModifs passes that id on as the parent key of the next level down.
 * Deletion of a whole schedule removes items, then elements, then the schedule row.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlServerCe;

namespace QuaviZo.sources
{
    public partial class TVToolsLocalDatabase
    {

        /// <summary>
        /// Deletes one schedule and everything under it on the caller's open connection. An id of 0
        /// returns at once without touching the database. Element ids are collected and the reader
        /// is closed before any DELETE runs, so no reader is still open on the connection while the
        /// deletes execute.
        /// </summary>
        public void detruitSchedule(ref System.Data.OleDb.OleDbConnection myConnection, int compteurS)
        {
            if (compteurS == 0) return;

            TELREVEX.AjouteDebug("doit detruire Schedule Compteur:" + compteurS.ToString());

            // Whole rows are read through readSElement only to take CompteurSE from them, so
            // column 0 of ScheduleElements must hold the element id.
            string myQuery = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            System.Collections.Generic.List<int> myList = new System.Collections.Generic.List<int>();
            while (myReader.Read())
            {
                SElement se = readSElement(myReader);
                myList.Add(se.CompteurSE);
            }
            myReader.Close();
            myReader.Dispose();

            if (myList.Count > 0)
            {

                // One DELETE per element id. For example, elements 7 and 9 give two statements,
                // each removing the items whose SEID matches.
                for (int i = 0; i < myList.Count; i++)
                {
                    myQuery = "DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + myList[i].ToString() + ");";
                    myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                }

            }

            // Element rows are removed only after their items, and before the schedule row itself.
            myQuery = "DELETE * FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + compteurS.ToString() + "));";
            myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            myQuery = "DELETE * FROM Schedules WHERE ((CompteurS)=" + compteurS.ToString() + ");";
            myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

        }

        /// <summary>
        /// Maps one ScheduleElements row onto a new SElement by column position 0 to 5, so the
        /// table's column order must match these indexes. A NULL column leaves that field at the
        /// value a new SElement already has. A non-NULL column must already hold the type that is
        /// read (Int32, String or DateTime), because the typed getters do not convert.
        /// </summary>
        public SElement readSElement(System.Data.OleDb.OleDbDataReader myReader)
        {

            SElement myR = new SElement();

            if (!myReader.IsDBNull(0)) myR.CompteurSE = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) myR.SEName = myReader.GetString(1);
            if (!myReader.IsDBNull(2)) myR._StartTime = myReader.GetDateTime(2);
            if (!myReader.IsDBNull(3)) myR._EndTime = myReader.GetDateTime(3);
            if (!myReader.IsDBNull(4)) myR.ScheduleID = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) myR.paramSE = myReader.GetString(5);

            return myR;
        }

        /// <summary>
        /// Appends the schedule's elements to s.sel, ordered by StartTime. It then loads each
        /// element's items. The list is not cleared first, so s.sel must already exist, and calling
        /// this twice for the same schedule adds the elements twice.
        /// </summary>
        public void readAllSElementOfSchedule(ref System.Data.OleDb.OleDbConnection myConnection, Schedule s)
        {

            string myQuery = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.ScheduleID)=" + s.CompteurS.ToString() + ")) ORDER BY ScheduleElements.StartTime;";
            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SElement se = readSElement(myReader);
                s.sel.Add(se);
            }
            myReader.Close();
            myReader.Dispose();
            // Items are loaded only after the element reader is closed, with one query per element
            // through the ref-connection overload of readAllSEItemOfSElement.
            if (s.sel.Count > 0)
            {
                for (int i = 0; i < s.sel.Count; i++)
                {
                    readAllSEItemOfSElement(ref myConnection, s.sel[i]);
                }
            }
        }

        /// <summary>
        /// Inserts one element and writes its new autonumber back into se.CompteurSE, which callers
        /// then use as the SEID of its items. The dates go into the SQL text as #...# literals and
        /// ScheduleID as a quoted literal, while SEName and paramSE go through the two ?
        /// placeholders. OLE DB fills these placeholders in the order the parameters are added, not
        /// by the @ names.
        /// </summary>
        public void creeSElement(ref System.Data.OleDb.OleDbConnection myConnection, ref SElement se)
        {

            // Only minutes are kept: a start time of 14:30:45 is written as 14:30.
            var d1 = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            var d2 = se._EndTime.ToString("yyyy-MM-dd HH:mm");

            string myQuery = "INSERT INTO ScheduleElements([SEName],[StartTime],[EndTime],[ScheduleID],[paramSE]) VALUES (";
            myQuery += "?,";
            myQuery += "#" + d1 + "#,";
            myQuery += "#" + d2 + "#,";
            myQuery += "'" + se.ScheduleID.ToString() + "',";
            myQuery += "?);";

            TELREVEX.AjouteDebug("creeSElement:" + myQuery);

            // Null texts are replaced on the caller's own object, so after the call se holds empty
            // strings instead of nulls.
            if (se.SEName == null) se.SEName = "";
            if (se.paramSE == null) se.paramSE = "";

            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Parameters.Add("@SEName", System.Data.OleDb.OleDbType.Char, 50).Value = se.SEName;
            // An empty paramSE is bound with size 255. A non-empty one is bound with size (Length
            // + 1) * 2; for example, "abc" gives (3 + 1) * 2 = 8.
            if (se.paramSE == null || se.paramSE == "")
            {
                myCommand.Parameters.Add("@paramSE", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                int iLength = se.paramSE.Length; iLength++; myCommand.Parameters.Add("@paramSE", System.Data.OleDb.OleDbType.Char, iLength * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // The same command, with its two parameters still attached, is reused to read
            // @@Identity. On this connection that returns the autonumber the INSERT has just
            // produced. The cast requires the scalar to come back as an Int32.
            myQuery = "Select @@Identity";
            myCommand.CommandText = myQuery;
            se.CompteurSE = (int)myCommand.ExecuteScalar();
            myCommand.Dispose();

        }

        /// <summary>
        /// Rewrites name, start, end and paramSE of the row whose CompteurSE matches se, using the
        /// same encoding as creeSElement. ScheduleID is not in the SET list, so this never moves an
        /// element to another schedule. If no row matches, the statement changes nothing and raises
        /// no error here.
        /// </summary>
        public void updateSElement(ref System.Data.OleDb.OleDbConnection myConnection, ref SElement se)
        {

            var d1 = se._StartTime.ToString("yyyy-MM-dd HH:mm");
            var d2 = se._EndTime.ToString("yyyy-MM-dd HH:mm");

            string myQuery = "UPDATE ScheduleElements SET [SEName]=?,";
            myQuery += " [StartTime]=#" + d1 + "#,";
            myQuery += " [EndTime]=#" + d2 + "#,";
            myQuery += " [paramSE]=?";
            myQuery += " WHERE (([CompteurSE])=" + se.CompteurSE.ToString() + ");";

            TELREVEX.AjouteDebug("updateSElement:" + myQuery);

            // Only SEName is replaced on se here. A null paramSE is caught by the test below and
            // bound as an empty string, but se itself keeps the null.
            if (se.SEName == null) se.SEName = "";
            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Parameters.Add("@SEName", System.Data.OleDb.OleDbType.Char, 50).Value = se.SEName;
            if (se.paramSE == null || se.paramSE == "")
            {
                myCommand.Parameters.Add("@paramSE", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                int iLength = se.paramSE.Length; iLength++; myCommand.Parameters.Add("@paramSE", System.Data.OleDb.OleDbType.Char, iLength * 2).Value = se.paramSE;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Chooses between insert and update. A CompteurSE of 0 marks an element never stored: it
        /// is given scheduleID and inserted. Otherwise the row is looked up by id. If found, it is
        /// updated. If not found, it is inserted under the ScheduleID it already carries (the
        /// scheduleID argument is not applied on that path) and receives a new CompteurSE.
        /// </summary>
        public void updateSElementOuCree(ref System.Data.OleDb.OleDbConnection myConnection, ref SElement se, int scheduleID)
        {
            if (se.CompteurSE == 0)
            {
                se.ScheduleID = scheduleID;
                creeSElement(ref myConnection, ref se);
            }
            else
            {
                string myQuery = "SELECT ScheduleElements.* FROM ScheduleElements WHERE (((ScheduleElements.CompteurSE)=" + se.CompteurSE.ToString() + "));";
                OleDbCommand myCommand = new OleDbCommand(myQuery);
                myCommand.Connection = myConnection;
                OleDbDataReader myReader = myCommand.ExecuteReader();
                // The reader is closed in both branches before the update or insert runs, so the
                // existence check does not keep a reader open on the connection.
                if (myReader.Read())
                {
                    myReader.Close();
                    myReader.Dispose();
                    updateSElement(ref myConnection, ref se);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    creeSElement(ref myConnection, ref se);
                }
            }
        }

        /// <summary>
        /// Removes one element row and then the items whose SEID equals that id. Both statements
        /// run even when no such rows exist.
        /// </summary>
        public void detruitSElement(ref System.Data.OleDb.OleDbConnection myConnection, int compteurSE)
        {

            TELREVEX.AjouteDebug("doit detruire SElement Compteur:" + compteurSE.ToString());

            string myQuery = "DELETE * FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE.ToString() + ");";
            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

            myQuery = "DELETE * FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE.ToString() + ");";
            myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

        }

        /// <summary>
        /// Builds an SEItem from one ScheduleElementItems row by column position 0 to 7; NULL
        /// columns keep the new object's own values. Positions 5 and 7 must be text and the others
        /// Int32.
        /// </summary>
        public SEItem readSEItem(System.Data.OleDb.OleDbDataReader myReader)
        {

            SEItem myR = new SEItem();

            if (!myReader.IsDBNull(0)) myR.CompteurSEI = myReader.GetInt32(0);
            if (!myReader.IsDBNull(1)) myR.SEID = myReader.GetInt32(1);
            if (!myReader.IsDBNull(2)) myR.MediaItemID = myReader.GetInt32(2);
            if (!myReader.IsDBNull(3)) myR.typeSEI = myReader.GetInt32(3);
            if (!myReader.IsDBNull(4)) myR.order = myReader.GetInt32(4);
            if (!myReader.IsDBNull(5)) myR._condSEI = myReader.GetString(5);
            if (!myReader.IsDBNull(6)) myR._duration = myReader.GetInt32(6);
            if (!myReader.IsDBNull(7)) myR._paramSEI = myReader.GetString(7);

            return myR;
        }

        /// <summary>
        /// Appends the element's items to se._seil in ascending [order]. Like
        /// readAllSElementOfSchedule, it does not clear the list first, and the list must already
        /// exist.
        /// </summary>
        public void readAllSEItemOfSElement(ref System.Data.OleDb.OleDbConnection myConnection, SElement se)
        {

            int i = se.CompteurSE;
            string myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + i.ToString() + ")) ORDER BY ScheduleElementItems.order;";
            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SEItem sei = readSEItem(myReader);
                se._seil.Add(sei);

            }
            myReader.Close();
            myReader.Dispose();
        }

        /// <summary>
        /// Opens its own read connection (myConnectionStringRead) and returns the items of one
        /// element sorted by [order]. The CE and SQLSERVER cases are dispatched before the zero
        /// test, so a compteur of 0 returns null only on the OLE DB path. Otherwise the result is
        /// never null: an exception leaves the rows read so far in the list and stores the message
        /// in error.
        /// </summary>
        public System.Collections.Generic.List<SEItem> readAllSEItemOfSElement(int compteur)
        {

            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE: return this.readAllSEItemOfSElementCE(compteur);
                case TVTACCESS.SQLSERVER: return this.readAllSEItemOfSElementSQL(compteur);
            }

            if (compteur == 0) return null;

            System.Collections.Generic.List<SEItem> sei = new System.Collections.Generic.List<SEItem>();

            OleDbConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit, so the start tick stays
            // non-negative. The later subtraction gives the elapsed milliseconds.
            int tD = System.Environment.TickCount & Int32.MaxValue;

            try
            {

                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    int i = compteur;
                    string myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + i.ToString() + ")) ORDER BY ScheduleElementItems.order;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem sei2 = readSEItem(myReader);
                        sei.Add(sei2);

                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // The connection is closed only if Open succeeded, and it is disposed in every
                // case, including after an exception.
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            // The elapsed time is passed to TELREVEX.AjouteDebug only when TELREVEX.traceDuration
            // is set.
            if (TELREVEX.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - tD;
                TELREVEX.AjouteDebug("readAllSEItemOfSElement: duration of SQL: " + duration.ToString() + "ms");
            }

            return sei;

        }

        /// <summary>
        /// Inserts one item and stores its new autonumber in sei.CompteurSEI. SEID, MediaItemID,
        /// typeSEI, order and duration go into the SQL text as quoted literals. condSEI and
        /// paramSEI fill the two ? marks in that order, so the order of the two Parameters.Add
        /// calls below must stay the same as the order of the placeholders.
        /// </summary>
        public void creeSEItem(ref System.Data.OleDb.OleDbConnection myConnection, ref SEItem sei)
        {

            string myQuery = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order],[condSEI],[duration],[paramSEI]) VALUES (";
            myQuery += "'" + sei.SEID.ToString() + "',";
            myQuery += "'" + sei.MediaItemID.ToString() + "',";
            myQuery += "'" + sei.typeSEI.ToString() + "',";
            myQuery += "'" + sei.order.ToString() + "',";
            myQuery += "?,";
            myQuery += "'" + sei._duration.ToString() + "',";
            myQuery += "?);";

            TELREVEX.AjouteDebug("creeSEItem:" + myQuery);

            OleDbCommand myCommand = new OleDbCommand(myQuery);

            // The same size rule as for elements applies: empty or null gives 255, otherwise
            // (Length + 1) * 2. Unlike creeSElement, the caller's sei keeps any null value.
            if (sei._condSEI == null || sei._condSEI == "")
            {
                myCommand.Parameters.Add("@condSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                int iLength = sei._condSEI.Length; iLength++; myCommand.Parameters.Add("@condSEI", System.Data.OleDb.OleDbType.Char, iLength * 2).Value = sei._condSEI;
            }

            if (sei._paramSEI == null || sei._paramSEI == "")
            {
                myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                int iLength = sei._paramSEI.Length; iLength++; myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, iLength * 2).Value = sei._paramSEI;
            }


            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();

            // The command is reused, parameters and all, to read the autonumber the INSERT just
            // produced on this connection.
            myQuery = "Select @@Identity";
            myCommand.CommandText = myQuery;
            sei.CompteurSEI = (int)myCommand.ExecuteScalar();
            myCommand.Dispose();

        }

        /// <summary>
        /// Rewrites every field of the item matched by CompteurSEI except SEID, so an update never
        /// moves an item to another element. condSEI and paramSEI are bound to the two ? marks in
        /// the order they are added.
        /// </summary>
        public void updateSEItem(ref System.Data.OleDb.OleDbConnection myConnection, ref SEItem sei)
        {

            string myQuery = "UPDATE ScheduleElementItems SET [MediaItemID]='" + sei.MediaItemID.ToString() + "',[typeSEI]='" + sei.typeSEI.ToString() + "',[order]='" + sei.order.ToString() + "',[condSEI]=?,[duration]='" + sei._duration.ToString() + "',[paramSEI]=?";
            myQuery += " WHERE (([CompteurSEI])=" + sei.CompteurSEI.ToString() + ");";

            TELREVEX.AjouteDebug("updateSEItem:" + myQuery);

            OleDbCommand myCommand = new OleDbCommand(myQuery);
            if (sei._condSEI == null || sei._condSEI == "")
            {
                myCommand.Parameters.Add("@condSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                int iLength = sei._condSEI.Length; iLength++; myCommand.Parameters.Add("@condSEI", System.Data.OleDb.OleDbType.Char, iLength * 2).Value = sei._condSEI;
            }

            if (sei._paramSEI == null || sei._paramSEI == "")
            {
                myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, 255).Value = "";
            }
            else
            {
                int iLength = sei._paramSEI.Length; iLength++; myCommand.Parameters.Add("@paramSEI", System.Data.OleDb.OleDbType.Char, iLength * 2).Value = sei._paramSEI;
            }

            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();

        }

        /// <summary>
        /// Insert-or-update for items, following the same pattern as updateSElementOuCree. Only a
        /// new item (CompteurSEI 0) gets the given SEID. An item whose id is no longer in the table
        /// is inserted again under its own SEID and receives a new CompteurSEI.
        /// </summary>
        public void updateSEItemOuCree(ref System.Data.OleDb.OleDbConnection myConnection, ref SEItem sei, int SEID)
        {
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItem(ref myConnection, ref sei);
            }
            else
            {
                string myQuery = "SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI.ToString() + "));";
                OleDbCommand myCommand = new OleDbCommand(myQuery);
                myCommand.Connection = myConnection;
                OleDbDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    myReader.Close();
                    myReader.Dispose();
                    updateSEItem(ref myConnection, ref sei);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    creeSEItem(ref myConnection, ref sei);
                }
            }
        }

        /// <summary>
        /// Removes the single item row whose CompteurSEI matches; its element is left untouched.
        /// </summary>
        public void detruitSEItem(ref System.Data.OleDb.OleDbConnection myConnection, int compteurSEI)
        {

            TELREVEX.AjouteDebug("doit detruire SEItem Compteur:" + compteurSEI.ToString());

            string myQuery = "DELETE * FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI.ToString() + ");";
            OleDbCommand myCommand = new OleDbCommand(myQuery);
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }

        /// <summary>
        /// Applies one batch of changes on a single write connection (myConnectionString). The
        /// order is: schedules with their nested elements and items, then standalone elements, then
        /// standalone items, then deletion of elements, items and schedules. This method opens no
        /// transaction. An exception ends the rest of the batch, records its message in error and
        /// passes it to AjouteDebug, while the statements that already ran stay applied.
        /// </summary>
        public void effectueModifs(valiseAModif vAM, int idUser)
        {

            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE: effectueModifsCE(vAM); break;
                case TVTACCESS.SQLSERVER: effectueModifsSQL(vAM, idUser); break;
                default:

                    TELREVEX.AjouteDebug("effectueModifs");

                    OleDbConnection myConnection = null;
                    int ti = System.Environment.TickCount & Int32.MaxValue;

                    // The same counters are shared by every loop below. Each loop resets its
                    // counter when it starts, so this sharing is harmless.
                    int a, b, c;

                    try
                    {

                        myConnection = new OleDbConnection(myConnectionString);

                        if (myConnection != null)
                        {

                            myConnection.Open();

                            System.Collections.Generic.List<Schedule> sl = vAM.sl;
                            if (sl != null && sl.Count > 0)
                            {
                                for (a = 0; a < sl.Count; a++)
                                {
                                    Schedule s = sl[a];
                                    if (s != null)
                                    {
                                        // After this call, s.CompteurS is passed as the schedule
                                        // id for the elements below, so a newly created schedule
                                        // has to come back from this call with its id set.
                                        updateScheduleOuCree(ref myConnection, ref s);

                                        if (s.sel != null && s.sel.Count > 0)
                                        {

                                            for (b = 0; b < s.sel.Count; b++)
                                            {

                                                SElement se = s.sel[b];

                                                // se.CompteurSE is read after this call and becomes
                                                // the SEID for its items. A new element therefore
                                                // links its items to the id just returned by
                                                // @@Identity.
                                                updateSElementOuCree(ref myConnection, ref se, s.CompteurS);

                                                if (se._seil != null && se._seil.Count > 0)
                                                {

                                                    for (c = 0; c < se._seil.Count; c++)
                                                    {
                                                        SEItem sei = se._seil[c];
                                                        // Items whose lie flag is true are skipped and are
                                                        // neither inserted nor updated here.
                                                        if (sei.lie == false)
                                                        {
                                                            updateSEItemOuCree(ref myConnection, ref sei, se.CompteurSE);
                                                        }
                                                    }

                                                }

                                            }

                                        }

                                    }
                                }


                            }

                            System.Collections.Generic.List<SElement> ll = vAM.se;
                            if (ll != null && ll.Count > 0)
                            {
                                for (a = 0; a < ll.Count; a++)
                                {

                                    SElement se = ll[a];

                                    // Standalone elements use their own ScheduleID as the parent,
                                    // so they must already carry it when they are new.
                                    updateSElementOuCree(ref myConnection, ref se, se.ScheduleID);

                                    if (se._seil != null && se._seil.Count > 0)
                                    {

                                        for (c = 0; c < se._seil.Count; c++)
                                        {
                                            SEItem sei = se._seil[c];
                                            if (sei.lie == false)
                                            {
                                                updateSEItemOuCree(ref myConnection, ref sei, se.CompteurSE);
                                            }
                                        }

                                    }
                                }
                            }

                            System.Collections.Generic.List<SEItem> ls = vAM.sei;
                            if (ls != null && ls.Count > 0)
                            {
                                for (a = 0; a < ls.Count; a++)
                                {
                                    SEItem sei = ls[a];
                                    if (sei.lie == false)
                                    {
                                        // Standalone items likewise rely on the SEID they already
                                        // carry.
                                        updateSEItemOuCree(ref myConnection, ref sei, sei.SEID);
                                    }
                                }
                            }


                            // Deletions run only after all saves, so an id listed for removal is
                            // deleted even if the same batch has just written it.
                            if (vAM.SElementAVirer != null && vAM.SElementAVirer.Count > 0)
                            {
                                for (a = 0; a < vAM.SElementAVirer.Count; a++)
                                {
                                    detruitSElement(ref myConnection, vAM.SElementAVirer[a]);
                                }

                            }

                            if (vAM.SEItemAVirer != null && vAM.SEItemAVirer.Count > 0)
                            {
                                for (a = 0; a < vAM.SEItemAVirer.Count; a++)
                                {
                                    detruitSEItem(ref myConnection, vAM.SEItemAVirer[a]);
                                }

                            }

                            if (vAM.ScheduleAVirer != null && vAM.ScheduleAVirer.Count > 0)
                            {

                                for (a = 0; a < vAM.ScheduleAVirer.Count; a++)
                                {
                                    detruitSchedule(ref myConnection, vAM.ScheduleAVirer[a]);

                                }


                            }

                        }
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                        TELREVEX.AjouteDebug("localDatabase effectueModifs " + error);
                    }
                    finally
                    {
                        if (myConnection != null)
                        {
                            if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                            myConnection.Dispose();
                        }
                    }

                    if (TELREVEX.traceDuration)
                    {
                        int durationSql = (System.Environment.TickCount & Int32.MaxValue) - ti;
                        TELREVEX.AjouteDebug("effectueModifs: duration of SQL: " + durationSql.ToString() + "ms");
                    }

                    TELREVEX.AjouteDebug("effectueModifs fin");

                    break;
            }
        }

        /// <summary>
        /// Resets the data of one company, but only when the Companies table holds at least two
        /// rows. updateDatabaseDefinition runs on the open connection before the count. Any
        /// exception in the counting is swallowed, which leaves the count at 0, so the method then
        /// returns false without resetting anything.
        /// </summary>
        public bool deleteDatabase(int myCompanyID)
        {

            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE: return deleteDatabaseCE(myCompanyID);
                case TVTACCESS.SQLSERVER: return deleteDatabaseSQL(myCompanyID);
            }

            OleDbConnection myConnection = null;
            int tD = System.Environment.TickCount & Int32.MaxValue;
            int nbrCompanies = 0;

            try
            {

                // Creation/ouverture de la database

                myConnection = new OleDbConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();

                    updateDatabaseDefinition(ref myConnection);

                    string myQuery = "SELECT * FROM Companies;";
                    OleDbCommand myCommand = new OleDbCommand(myQuery);
                    myCommand.Connection = myConnection;
                    // CloseConnection makes closing the reader also close the connection. The
                    // finally block checks State first, so the connection is not closed a second
                    // time.
                    OleDbDataReader myReader = myCommand.ExecuteReader(System.Data.CommandBehavior.CloseConnection);

                    while (myReader.Read())
                    {
                        nbrCompanies++;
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
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - tD;
                TELREVEX.AjouteDebug("deleteDatabase: duration of SQL: " + duration.ToString() + "ms");
            }
            // With 0 or 1 companies nothing is reset and false is returned. With 2 or more,
            // resetDatabase runs on myCompanyID and the method returns true.
            if (nbrCompanies < 2)
            {
                return false;
            }

            this.resetDatabase(myCompanyID);

            return true;

        }

        /// <summary>
        /// Fills column colonne of one search result with the value of field numeroChamp for record
        /// source.id. The table is chosen by search.type: 1 reads RensNum as Int32, 2 reads
        /// RensString and 6 reads RensMemo as text, 3 reads RensDate as a date, and any other type
        /// returns source unchanged without a query. res is the same object as source, so source is
        /// changed in place, and source.columns must already have more than colonne slots.
        /// </summary>
        public RechercheElementRes DoSearchCompleter(ref OleDbConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {

            RechercheElementRes res = source;
            string myQuery = "";
            switch (search.type)
            {
                case 1:
                    myQuery = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensNum.[numId])=" + source.id.ToString() + "))";
                    break;
                case 2:
                    myQuery = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensString.[numId])=" + source.id.ToString() + "))";
                    break;
                case 6:
                    myQuery = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensMemo.[numId])=" + source.id.ToString() + "))";
                    break;
                case 3:
                    myQuery = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensDate.[numId])=" + source.id.ToString() + "))";
                    break;
                default:
                    return res;

            }

            OleDbCommand myCommand = new OleDbCommand(myQuery);

            myCommand.Connection = myConnection;
            OleDbDataReader myReader = myCommand.ExecuteReader();

            // Only the first matching row is used. When there is none, the column keeps its
            // previous content, which is null for arrays built by DoSearch.
            if (myReader.Read())
            {
                RechercheElementResColumn col1 = new RechercheElementResColumn();
                col1.id = res.id;
                switch (search.type)
                {
                    case 1:
                        if (!myReader.IsDBNull(0)) col1.valNum = myReader.GetInt32(0);
                        break;
                    case 2:
                    case 6:
                        if (!myReader.IsDBNull(0)) col1.valString = myReader.GetString(0);
                        break;
                    case 3:
                        if (!myReader.IsDBNull(0)) col1.valDate = myReader.GetDateTime(0);
                        break;

                }

                // The new column replaces whatever the slot held; a NULL database value leaves the
                // matching field of col1 unset.
                res.columns[colonne] = col1;
            }
            myReader.Close();
            myReader.Dispose();

            return res;

        }

        /// <summary>
        /// Runs every non-empty query in myQueryL on one read connection. Each query must return
        /// the record id in column 0 and, when its sort is non-zero, a sort value in column 1. An
        /// entry with andOr 0 intersects its ids with the result so far, and any other value adds
        /// the ids not yet present. If the result is still null, an entry of either kind simply
        /// starts it. Example: {3,5,8} AND, then {5,9} OR gives {3,5,8,9}, then {8,9} AND gives
        /// {8,9}. The result is null when no id survives or when an exception occurs.
        /// </summary>
        public System.Collections.Generic.List<RechercheElementRes> DoSearch(System.Collections.Generic.List<RechercheElementInfoT> myQueryL)
        {

            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE: return this.DoSearchCE(myQueryL);
                case TVTACCESS.SQLSERVER: return this.DoSearchSQL(myQueryL);
            }

            string myQuery = "";

            System.Collections.Generic.List<int> res = null;

            RechercheElementRes res2 = new RechercheElementRes();
            // res4 maps each id to the sort columns read for it, indexed by the position of the
            // query in myQueryL. It also keeps ids that a later AND removes from res, but only ids
            // still in res reach the output.
            System.Collections.Generic.Dictionary<int, RechercheElementRes> res4 = new System.Collections.Generic.Dictionary<int, RechercheElementRes>();

            System.Collections.Generic.List<RechercheElementRes> res3 = null;

            OleDbConnection myConnection = null;
            int tD = System.Environment.TickCount & Int32.MaxValue;

            try
            {

                // Creation/ouverture de la database

                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    for (int i = 0; i < myQueryL.Count; i++)
                    {

                        // Entries with an empty query produce no ids. They are filled after the
                        // combining step through DoSearchCompleter.
                        if (myQueryL[i].myQuery != "")
                        {

                            myQuery = myQueryL[i].myQuery;
                            OleDbCommand myCommand = new OleDbCommand(myQuery);
                            myCommand.Connection = myConnection;
                            OleDbDataReader myReader = myCommand.ExecuteReader();

                            System.Collections.Generic.List<int> res1 = new System.Collections.Generic.List<int>();

                            while (myReader.Read())
                            {
                                bool readId = false;
                                int r = 0;
                                if (!myReader.IsDBNull(0))
                                {
                                    r = myReader.GetInt32(0);
                                    res1.Add(r);
                                    readId = true;
                                }

                                // A row whose id is NULL adds nothing, not even a sort column.
                                if (readId && myQueryL[i].sort != 0)
                                {
                                    int t = myQueryL[i].type;
                                    RechercheElementResColumn col1 = new RechercheElementResColumn();
                                    col1.id = r;
                                    switch (t)
                                    {
                                        case 1:
                                            if (!myReader.IsDBNull(1)) col1.valNum = myReader.GetInt32(1);
                                            break;
                                        case 2:
                                        case 6:
                                            if (!myReader.IsDBNull(1)) col1.valString = myReader.GetString(1);
                                            break;
                                        case 3:
                                            if (!myReader.IsDBNull(1)) col1.valDate = myReader.GetDateTime(1);
                                            break;

                                    }

                                    // The same id found by several queries shares one
                                    // RechercheElementRes, with each query writing its own slot i.
                                    // A repeated id within one query overwrites that slot with the
                                    // later row.
                                    if (res4.ContainsKey(r))
                                    {
                                        RechercheElementRes res5 = res4[r];
                                        res5.columns[i] = col1;

                                    }
                                    else
                                    {
                                        RechercheElementRes res6 = new RechercheElementRes();
                                        res6.columns = new RechercheElementResColumn[myQueryL.Count];
                                        res6.id = r;
                                        res6.columns[i] = col1;
                                        res4.Add(r, res6);
                                    }

                                }

                            }
                            myReader.Close();
                            myReader.Dispose();

                            // Besides emptying the result, the break below skips every remaining
                            // query and the whole output step, so DoSearch returns null.
                            if (myQueryL[i].andOr == 0)
                            {
                                // Un AND elimine tous les r non trouves
                                if (res1.Count == 0)
                                {
                                    res = null;
                                    break;
                                }
                                if (res == null)
                                {
                                    res = new System.Collections.Generic.List<int>();
                                    res.AddRange(res1);
                                }
                                else
                                {
                                    // Keeps only the ids that the current query also returned.
                                    res.RemoveAll(elem => !res1.Contains(elem));
                                }

                            }
                            else
                            {

                                // Un OR ajoute tous les r trouves
                                if (res1.Count > 0)
                                {
                                    if (res == null)
                                    {
                                        res = new System.Collections.Generic.List<int>();
                                        res.AddRange(res1);
                                    }
                                    else
                                    {
                                        // Ids already in res are not added again, so the OR step
                                        // itself introduces no repeats.
                                        System.Collections.Generic.List<int> res01 = res1.FindAll(elem => !res.Contains(elem));
                                        foreach (int j in res01)
                                        {
                                            res.Add(j);
                                        }
                                    }
                                }

                            }

                        }

                    }

                    // Output follows the order of res. Ids without stored sort columns get an
                    // entry whose column array is sized to myQueryL but left empty.
                    if (res != null && res.Count > 0)
                    {

                        res3 = new System.Collections.Generic.List<RechercheElementRes>();

                        for (int i = 0; i < res.Count; i++)
                        {

                            if (res4.ContainsKey(res[i]))
                            {
                                res3.Add(res4[res[i]]);
                            }
                            else
                            {
                                RechercheElementRes res5 = new RechercheElementRes();
                                res5.columns = new RechercheElementResColumn[myQueryL.Count];
                                res5.id = res[i];
                                res3.Add(res5);
                            }
                        }

                        // Entries with an empty query but with non-zero sort and type act as extra
                        // columns. Each one costs one DoSearchCompleter query per result, run on
                        // the still-open connection.
                        for (int i = 0; i < myQueryL.Count; i++)
                        {
                            if (myQueryL[i].myQuery == "" && myQueryL[i].sort != 0 && myQueryL[i].type != 0)
                            {
                                for (int j = 0; j < res3.Count; j++)
                                {
                                    res3[j] = this.DoSearchCompleter(ref myConnection, res3[j], myQueryL[i], i);
                                }
                            }
                        }

                    }

                }

            }
            catch (Exception e)
            {
                error = e.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }


            if (TELREVEX.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - tD;
                TELREVEX.AjouteDebug("DoSearch: duration of SQL:" + duration.ToString() + "ms");
            }

            return res3;

        }

        /// <summary>
        /// Executes one id query on the read connection and returns the non-NULL Int32 values of
        /// column 0, in the order the rows arrive. Null is returned for a null or empty query, for
        /// a query with no usable rows and after an exception (its message goes to error and
        /// AjouteDebug), so callers must test for null rather than for an empty list. The CE and
        /// SQLSERVER cases are dispatched before the empty-query test.
        /// </summary>
        public System.Collections.Generic.List<int> DoSearchQuery(string myQuery)
        {

            switch (TELREVEX.typeDB)
            {
                case TVTACCESS.CE: return this.DoSearchQueryCE(myQuery);
                case TVTACCESS.SQLSERVER: return this.DoSearchQuerySQL(myQuery);
            }

            System.Collections.Generic.List<int> res = null;

            if (myQuery == null || myQuery == "") return null;

            OleDbConnection myConnection = null;
            int tD = System.Environment.TickCount & Int32.MaxValue;

            try
            {

                // Creation/ouverture de la database

                myConnection = new OleDbConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    OleDbCommand myCommand = new OleDbCommand(myQuery);

                    myCommand.Connection = myConnection;
                    OleDbDataReader myReader = myCommand.ExecuteReader();

                    while (myReader.Read())
                    {
                        int r = 0;
                        if (!myReader.IsDBNull(0))
                        {
                            r = myReader.GetInt32(0);
                            // The list is created only when the first non-NULL id arrives, which
                            // is why a query without such rows yields null instead of an empty
                            // list.
                            if (res == null) res = new System.Collections.Generic.List<int>();
                            res.Add(r);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();

                }

            }
            catch (Exception e)
            {
                error = e.Message;
                TELREVEX.AjouteDebug(error);
            }
            finally
            {
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open) myConnection.Close();
                    myConnection.Dispose();
                }
            }

            if (TELREVEX.traceDuration)
            {
                int duration = (System.Environment.TickCount & Int32.MaxValue) - tD;
                TELREVEX.AjouteDebug("DoSearch: duration of SQL:" + duration.ToString() + "ms");
            }

            return res;

        }

    }
}
