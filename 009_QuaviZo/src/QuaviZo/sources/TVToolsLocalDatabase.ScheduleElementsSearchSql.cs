/*
 * Stores, loads and deletes schedule elements (table ScheduleElements) and their items (table
 * ScheduleElementItems), applies a batch of pending changes, runs ID searches and queues jobs, all
 * with SqlClient. Each public method that takes no connection opens its own SqlConnection, calls a
 * ref-connection overload that does the work, then closes and disposes the connection in finally.
 * Read paths use myConnectionStringRead and most write paths use myConnectionString. Exceptions
 * are caught and their message kept in the shared error field, so callers learn of failures only
 * through error or a null or partial result. Writes given a nonzero idUser also add a logs row
 * through logsInsertSQL on the same connection, and effectueModifsSQL chains the upsert and delete
 * helpers over a valiseAModif in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;


namespace QuaviZo.sources
{
    /// <summary>
    /// Utility class used to handle the 'TV tools database'
    /// </summary>
    public partial class TVToolsLocalDatabase
    {

        #region SQL SElements
        /// <summary>
        /// Opens a connection from myConnectionStringRead, hands it to the ref overload below, and
        /// keeps any failure (open or either DELETE) as a message in error instead of throwing.
        /// </summary>
        public void detruitSElementSQL(int compteurSE, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSElementSQL(ref myConnection, compteurSE, idUser);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            finally
            {
                // Runs on success and on failure alike: Close is called only when the connection
                // actually reached Open, and Dispose is always called on a created connection.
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
        /// Removes the element row whose CompteurSE matches, then every item whose SEID equals that
        /// same counter, since items point at their parent through SEID. The caller owns the
        /// connection and must pass it already open. There is no try here, so an exception
        /// propagates to the caller's handler, and if it occurs after the first DELETE the element
        /// row is already gone.
        /// </summary>
        public void detruitSElementSQL(ref SqlConnection myConnection, int compteurSE, int idUser)
        {
            TVT.AjouteDebug("doit detruire SElement Compteur:" + compteurSE.ToString());
            // compteurSE is an int, so its ToString yields only digits and an optional minus sign
            // in the statement text.
            SqlCommand myCommand = new SqlCommand("DELETE FROM ScheduleElements WHERE ((CompteurSE)=" + compteurSE.ToString() + ");");
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            SqlCommand myCommand2 = new SqlCommand("DELETE FROM ScheduleElementItems WHERE ((SEID)=" + compteurSE.ToString() + ");");
            myCommand2.Connection = myConnection;
            myCommand2.ExecuteNonQuery();
            myCommand2.Dispose();
            // An idUser of 0 means no log entry is written; any other value records log type 4
            // with idElt set to the removed element counter.
            if (idUser != 0)
            {
                logs lo = new logs();
                lo.dt = DateTime.Now;
                lo.idElt = compteurSE;
                lo.idUser = idUser;
                lo.type = 4;
                logsInsertSQL(myConnection, lo);
            }
        }

        /// <summary>
        /// Turns the reader's current row into an SEItem by column position, so SELECT * on
        /// ScheduleElementItems must deliver, in order: item counter, parent SEID, media item ID,
        /// item type, order, condition text, duration and parameter text. The caller must already
        /// have advanced the reader with a successful Read. A NULL column leaves the matching field
        /// at whatever value a new SEItem has.
        /// </summary>
        public SEItem readSEItemSQL(SqlDataReader myReader)
        {
            SEItem se = new SEItem();
            if (!myReader.IsDBNull(0))
            {
                se.CompteurSEI = (int)myReader.GetInt32(0);
            }

            if (!myReader.IsDBNull(1))
            {
                se.SEID = (int)myReader.GetInt32(1);
            }

            if (!myReader.IsDBNull(2))
            {
                se.MediaItemID = (int)myReader.GetInt32(2);
            }

            if (!myReader.IsDBNull(3))
            {
                se.typeSEI = (int)myReader.GetInt32(3);
            }

            if (!myReader.IsDBNull(4))
            {
                se.order = (int)myReader.GetInt32(4);
            }

            // GetString and GetInt32 do not convert between types, so a column of another SQL type
            // here throws InvalidCastException from the reader.
            if (!myReader.IsDBNull(5))
            {
                se._condSEI = (string)myReader.GetString(5);
            }

            if (!myReader.IsDBNull(6))
            {
                se._duration = (int)myReader.GetInt32(6);
            }

            if (!myReader.IsDBNull(7))
            {
                se._paramSEI = (string)myReader.GetString(7);
            }
            return se;
        }

        /// <summary>
        /// Appends the items of se to se._seil, sorted by order1, using the caller's open
        /// connection. The list is not cleared first, so calling this twice on the same element
        /// adds every item a second time. The reader is closed before returning, which frees the
        /// connection for the next command.
        /// </summary>
        public void readAllSEItemOfSElementSQL(ref SqlConnection myConnection, SElement se)
        {
            int compteur = se.CompteurSE;
            // Sorting by order1 makes the list order match the stored display order.
            SqlCommand myCommand = new SqlCommand("SELECT * FROM ScheduleElementItems WHERE SEID=" + compteur.ToString() + " ORDER BY order1;");
            myCommand.Connection = myConnection;
            SqlDataReader myReader = myCommand.ExecuteReader();
            while (myReader.Read())
            {
                SEItem se2 = readSEItemSQL(myReader);
                se._seil.Add(se2);
            }
            myReader.Close();
            myReader.Dispose();
        }

        //Recupere un SElement
        public SElement getScheduleElementSQL(int ID)
        {
            // Stays null when no row matches the ID. Only the element row is read here; unlike
            // getSElementSQL, no query for its items is run.
            SElement myRetour = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //Recupere le ScheduleElement
                    SqlCommand myCommand = new SqlCommand("SELECT * FROM ScheduleElements WHERE CompteurSE=" + ID.ToString());
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    // Every matching row is mapped, and each overwrites the previous one, so with
                    // several rows the last one read is returned.
                    while (myReader.Read())
                    {
                        myRetour = readSElementSQL(myReader);
                    }
                    myReader.Close();
                    myReader.Dispose();

                }
            }
            catch (Exception e)
            {
                // On failure the element read so far is still returned, which is null if the error
                // happened before the first row.
                error = e.Message;
                TVT.AjouteDebug("getScheduleElementSQL error=" + e.Message);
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
            return myRetour;
        }

        /// <summary>
        /// Loads the element and then its items over one connection. If the element row is missing
        /// but items with SEID equal to ID exist, a new SElement is built from the items alone.
        /// Example: ID 42 with no element row and 3 items gives a fresh SElement holding those 3
        /// items with CompteurSE 42. The result is null only when neither table has rows for the ID
        /// or an error occurs before any are read.
        /// </summary>
        public SElement getSElementSQL(int ID)
        {
            SElement myRetour = null;
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    //Recupere le ScheduleElement
                    string myQuery = "SELECT * FROM ScheduleElements WHERE CompteurSE=" + ID.ToString();
                    TVT.AjouteDebug("getScheduleElementSQL query=" + myQuery);
                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        myRetour = readSElementSQL(myReader);
                    }
                    // The first reader must be closed before the second ExecuteReader on the same
                    // connection, because SqlClient allows only one open reader per connection
                    // unless multiple active result sets are enabled.
                    myReader.Close();
                    myReader.Dispose();
                    // recupere les SEItems
                    myQuery = "SELECT * FROM ScheduleElementItems WHERE SEID=" + ID.ToString() + " ORDER BY order1;";
                    myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        // Creates the element only when the element query found nothing, so items
                        // then attach to an otherwise empty SElement.
                        if (myRetour == null)
                        {
                            myRetour = new SElement();
                        }
                        SEItem se2 = readSEItemSQL(myReader);
                        myRetour._seil.Add(se2);
                        // All rows share SEID equal to ID, so this leaves CompteurSE equal to ID
                        // whenever at least one item was read.
                        myRetour.CompteurSE = se2.SEID;
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                // The returned element may hold the element row and only some items if the failure
                // happened during the second read.
                error = e.Message;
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
            return myRetour;
        }


        /// <summary>
        /// Returns null for counter 0, which is treated as no element; for any other counter it
        /// returns a list, empty when no item matches. On a failure the list read so far is still
        /// returned, with the message in error.
        /// </summary>
        public List<SEItem> readAllSEItemOfSElementSQL(int compteur)
        {
            if (compteur == 0)
            {
                return null;
            }
            List<SEItem> myRetour = new List<SEItem>();
            SqlConnection myConnection = null;
            // Masking with Int32.MaxValue clears the sign bit so the tick value is never negative;
            // for example a TickCount of -5 becomes 2147483643. The end reading is masked the same
            // way before subtracting.
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    int SID = compteur;
                    // Selects only the ScheduleElementItems columns, keeping the positional layout
                    // readSEItemSQL expects.
                    SqlCommand myCommand = new SqlCommand("SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.SEID)=" + SID.ToString() + ")) ORDER BY ScheduleElementItems.order1;");
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        SEItem myseitem = readSEItemSQL(myReader);
                        myRetour.Add(myseitem);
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
                if (myConnection != null)
                {
                    if (myConnection.State == System.Data.ConnectionState.Open)
                    {
                        myConnection.Close();
                    }
                    myConnection.Dispose();
                }
            }
            // The logged time covers opening the connection as well as the query, and is written
            // only when TVT.traceDuration is set.
            if (TVT.traceDuration)
            {
                int td = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("readAllSEItemOfSElement: duration of SQL: " + td.ToString() + "ms");
            }
            return myRetour;
        }

        /// <summary>
        /// Inserts the item over a connection from myConnectionString; the ref overload writes the
        /// new identity into sei.CompteurSEI, which is then used as idElt in the log row of type
        /// 12.
        /// </summary>
        public void creeSEItemSQL(ref SEItem sei, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    creeSEItemSQL(ref myConnection, ref sei);

                    // Reached only if the insert did not throw, so a log entry is never written
                    // for a failed insert.
                    if (idUser != 0)
                    {
                        logs lo = new logs();
                        lo.dt = DateTime.Now;
                        lo.idElt = sei.CompteurSEI;
                        lo.idUser = idUser;
                        lo.type = 12;
                        logsInsertSQL(myConnection, lo);
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("updateLastModifScheduleGroupsSQL error:" + error);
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
        /// Same flow as creeSEItemSQL but updates an existing item by its CompteurSEI; the log
        /// entry also uses type 12.
        /// </summary>
        public void updateSEItemSQL(ref SEItem sei, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    updateSEItemSQL(ref myConnection, ref sei);

                    if (idUser != 0)
                    {
                        logs lo = new logs();
                        lo.dt = DateTime.Now;
                        lo.idElt = sei.CompteurSEI;
                        lo.idUser = idUser;
                        lo.type = 12;
                        logsInsertSQL(myConnection, lo);
                    }

                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("updateLastModifScheduleGroupsSQL error:" + error);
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



        public void creeSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            string maQuery = "INSERT INTO ScheduleElementItems([SEID],[MediaItemID],[typeSEI],[order1],[condSEI],[duration],[paramSEI]) VALUES (";
            maQuery = maQuery + "'" + sei.SEID.ToString() + "',";
            maQuery = maQuery + "'" + sei.MediaItemID.ToString() + "',";
            maQuery = maQuery + "'" + sei.typeSEI.ToString() + "',";
            maQuery = maQuery + "'" + sei.order.ToString() + "',";
            maQuery = maQuery + "@condSEI,";
            maQuery = maQuery + "'" + sei._duration.ToString() + "',";
            maQuery = maQuery + "@paramSEI);";
            TVT.AjouteDebug("creeSEItem:" + maQuery);
            SqlCommand myCommand = new SqlCommand(maQuery);
            // Null and empty are both stored as an empty string, never as NULL.
            if ((sei._condSEI == null) || (sei._condSEI == ""))
            {
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                // Declared size is twice the length plus one, e.g. "abc" gives (3 + 1) * 2 = 8,
                // which is always larger than the text itself.
                int len = sei._condSEI.Length;
                len++;
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, len * 2).Value = sei._condSEI;
            }
            if ((sei._paramSEI == null) || (sei._paramSEI == ""))
            {
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len = sei._paramSEI.Length;
                len++;
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, len * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            // @@Identity is scoped to the session, so running it on the same connection right
            // after the INSERT returns the identity from that insert; the command is reused and
            // its two parameters stay attached but are not referenced by the new text.
            maQuery = "Select @@Identity";
            myCommand.CommandText = maQuery;
            sei.CompteurSEI = Convert.ToInt32(myCommand.ExecuteScalar());
            myCommand.Dispose();
        }




        /// <summary>
        /// Rewrites every stored field except SEID for the row matching sei.CompteurSEI, so an
        /// update never moves an item to another element. If no row has that counter, zero rows
        /// change and nothing signals it.
        /// </summary>
        public void updateSEItemSQL(ref SqlConnection myConnection, ref SEItem sei)
        {
            string maQuery = "UPDATE ScheduleElementItems SET ";
            maQuery = maQuery + "[MediaItemID]='" + sei.MediaItemID.ToString() + "',";
            maQuery = maQuery + "[typeSEI]='" + sei.typeSEI.ToString() + "',";
            maQuery = maQuery + "[order1]='" + sei.order.ToString() + "',";
            maQuery = maQuery + "[condSEI]=@condSEI,";
            maQuery = maQuery + "[duration]='" + sei._duration.ToString() + "',";
            maQuery = maQuery + "[paramSEI]=@paramSEI";
            maQuery = maQuery + " WHERE (([CompteurSEI])=" + sei.CompteurSEI.ToString() + ");";
            TVT.AjouteDebug("updateSEItem:" + maQuery);
            SqlCommand myCommand = new SqlCommand(maQuery);
            // Same null-or-empty and sizing rules as in creeSEItemSQL, so an item written by
            // either method stores its text fields identically.
            if ((sei._condSEI == null) || (sei._condSEI == ""))
            {
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len = sei._condSEI.Length;
                len++;
                myCommand.Parameters.Add("@condSEI", System.Data.SqlDbType.NVarChar, len * 2).Value = sei._condSEI;
            }
            if ((sei._paramSEI == null) || (sei._paramSEI == ""))
            {
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, 255).Value = "";
            }
            else
            {
                int len = sei._paramSEI.Length;
                len++;
                myCommand.Parameters.Add("@paramSEI", System.Data.SqlDbType.NVarChar, len * 2).Value = sei._paramSEI;
            }
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
        }


        /// <summary>
        /// Upserts one item on the caller's connection. A counter of 0 marks a new item: its SEID
        /// is set from the argument and it is inserted. Otherwise the row is looked up by counter
        /// and updated if present, or inserted if absent. Example: CompteurSEI 0 with SEID argument
        /// 17 inserts the item under element 17 and fills CompteurSEI with the new identity.
        /// </summary>
        public void updateSEItemOuCreeSQL(ref SqlConnection myConnection, ref SEItem sei, int SEID, int idUser)
        {
            if (sei.CompteurSEI == 0)
            {
                sei.SEID = SEID;
                creeSEItemSQL(ref myConnection, ref sei);
            }
            else
            {
                SqlCommand myCommand = new SqlCommand("SELECT ScheduleElementItems.* FROM ScheduleElementItems WHERE (((ScheduleElementItems.CompteurSEI)=" + sei.CompteurSEI.ToString() + "));");
                myCommand.Connection = myConnection;
                SqlDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    // The reader is closed before the update runs, since the update executes
                    // another command on this same connection.
                    myReader.Close();
                    myReader.Dispose();
                    updateSEItemSQL(ref myConnection, ref sei);
                }
                else
                {
                    myReader.Close();
                    myReader.Dispose();
                    // In this branch the SEID argument is not applied, so the item is inserted
                    // under the SEID it already carries and gets a new counter in place of the one
                    // that was not found.
                    creeSEItemSQL(ref myConnection, ref sei);
                }
            }
            TVT.AjouteDebug("updateSEItemOuCreeSQL:" + sei.CompteurSEI.ToString());
            if (idUser != 0)
            {
                logs lo = new logs();
                lo.dt = DateTime.Now;
                lo.idElt = sei.CompteurSEI;
                lo.idUser = idUser;
                lo.type = 3;
                // Records the media item and type in a comma-separated form, e.g.
                // "mei=12,typeSEI=3".
                lo.Param1 = "mei=" + sei.MediaItemID.ToString() + ",typeSEI=" + sei.typeSEI.ToString();
                logsInsertSQL(myConnection, lo);
            }
        }

        /// <summary>
        /// Removes a single item by its counter on the caller's open connection and, for a nonzero
        /// idUser, writes log type 5 with that counter.
        /// </summary>
        public void detruitSEItemSQL(ref SqlConnection myConnection, int compteurSEI, int idUser)
        {
            TVT.AjouteDebug("doit detruire SEItem Compteur:" + compteurSEI.ToString());
            SqlCommand myCommand = new SqlCommand("DELETE FROM ScheduleElementItems WHERE ((CompteurSEI)=" + compteurSEI.ToString() + ");");
            myCommand.Connection = myConnection;
            myCommand.ExecuteNonQuery();
            myCommand.Dispose();
            if (idUser != 0)
            {
                logs lo = new logs();
                lo.dt = DateTime.Now;
                lo.idElt = compteurSEI;
                lo.idUser = idUser;
                lo.type = 5;
                logsInsertSQL(myConnection, lo);
            }
        }

        /// <summary>
        /// Opens a connection from myConnectionString for the ref overload above; failures end up
        /// in error and the debug trace.
        /// </summary>
        public void detruitSEItemSQL(int compteurSEI, int idUser)
        {
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitSEItemSQL(ref myConnection, compteurSEI, idUser);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("detruitSEItemSQLs: error:" + error);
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

        #endregion

        #region	SQL modif
        //Utilitaires pour les effects
        public void effectueModifsSQL(valiseAModif vAM, int idUser)
        {
            // Applies a whole valiseAModif over one connection without a transaction: the first
            // exception stops all later steps while earlier writes remain. Upserts come first in
            // the order schedules, their elements and items, loose elements, loose items; then
            // deletions of elements, items and schedules.
            TVT.AjouteDebug("effectueModifs");
            int ii, jj, kk;
            SqlConnection myConnection = null;
            // Start of the timing traced at the end when TVT.traceDuration is set.
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    // 1st :Schedule
                    List<Schedule> isl = vAM.sl;
                    if ((isl != null) && (isl.Count > 0))
                    {
                        for (ii = 0; ii < isl.Count; ii++)
                        {
                            Schedule iS = (Schedule)isl[ii];
                            if (iS != null)
                            {
                                // The schedule is passed by ref and its CompteurS is read
                                // afterwards, so its elements are written under the counter the
                                // schedule has after this upsert.
                                updateScheduleOuCreeSQL(ref myConnection, ref iS, idUser);
                                if (iS.sel != null)
                                {
                                    if (iS.sel.Count > 0)
                                    {
                                        for (jj = 0; jj < iS.sel.Count; jj++)
                                        {
                                            SElement se = (SElement)iS.sel[jj];
                                            // The element is passed by ref before its CompteurSE
                                            // is used as the parent of its items, so items follow
                                            // the element's counter as it stands after the upsert.
                                            updateSElementOuCreeSQL(ref myConnection, ref se, iS.CompteurS, idUser);
                                            if (se._seil != null)
                                            {
                                                if (se._seil.Count > 0)
                                                {
                                                    for (kk = 0; kk < se._seil.Count; kk++)
                                                    {
                                                        SEItem sei = (SEItem)se._seil[kk];
                                                        // Items whose lie flag is set are skipped and not
                                                        // written.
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
                    // 2nd: les SElements orphelins
                    //3rd: les SEI orphelins
                    List<SElement> isl2 = vAM.se;
                    // Loose elements are written under their own ScheduleID rather than a parent
                    // from the schedule list.
                    if ((isl2 != null) && (isl2.Count > 0))
                    {
                        for (ii = 0; ii < isl2.Count; ii++)
                        {
                            SElement se = (SElement)isl2[ii];
                            updateSElementOuCreeSQL(ref myConnection, ref se, se.ScheduleID, idUser);
                            if (se._seil != null)
                            {
                                if (se._seil.Count > 0)
                                {
                                    for (kk = 0; kk < se._seil.Count; kk++)
                                    {
                                        SEItem sei = (SEItem)se._seil[kk];
                                        if (!sei.lie)
                                        {
                                            updateSEItemOuCreeSQL(ref myConnection, ref sei, se.CompteurSE, idUser);
                                        }
                                    }
                                }
                            }
                            // Updates the owning schedule's last-modified time to now after each
                            // loose element, whether or not it had items.
                            updateScheduleLastModifiedSQL(ref myConnection, se.ScheduleID, DateTime.Now);
                        }
                    }
                    // Loose items are written under their own SEID, so a new item (counter 0) is
                    // attached to whatever element sei.SEID names.
                    List<SEItem> isl3 = vAM.sei;
                    if ((isl3 != null) && (isl3.Count > 0))
                    {
                        for (ii = 0; ii < isl3.Count; ii++)
                        {
                            SEItem sei = (SEItem)isl3[ii];
                            if (!sei.lie)
                            {
                                updateSEItemOuCreeSQL(ref myConnection, ref sei, sei.SEID, idUser);
                            }
                        }
                    }
                    // 4th: les SElement a  virer
                    if ((vAM.SElementAVirer != null) && (vAM.SElementAVirer.Count > 0))
                    {
                        // Deletions run only after all upserts. Deleting an element through
                        // detruitSElementSQL also removes every item whose SEID is its counter.
                        for (ii = 0; ii < vAM.SElementAVirer.Count; ii++)
                        {
                            detruitSElementSQL(ref myConnection, (int)vAM.SElementAVirer[ii], idUser);
                        }
                    }
                    // 5th: les SEItem a virer
                    if ((vAM.SEItemAVirer != null) && (vAM.SEItemAVirer.Count > 0))
                    {
                        for (ii = 0; ii < vAM.SEItemAVirer.Count; ii++)
                        {
                            detruitSEItemSQL(ref myConnection, (int)vAM.SEItemAVirer[ii], idUser);
                        }
                    }
                    // 6th: les Schedule a virer
                    if ((vAM.ScheduleAVirer != null) && (vAM.ScheduleAVirer.Count > 0))
                    {
                        for (ii = 0; ii < vAM.ScheduleAVirer.Count; ii++)
                        {
                            // Each schedule ID is handed to the ref overload with 0 as its last
                            // argument, the same value the public detruitScheduleSQL passes.
                            detruitScheduleSQL(ref myConnection, (int)vAM.ScheduleAVirer[ii], idUser, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure stops the remaining steps; the message goes to error and the debug
                // trace.
                error = e.Message;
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
                int td = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("effectueModifs: duration of SQL: " + td.ToString() + "ms");
            }
            TVT.AjouteDebug("effectueModifs fin");
        }

        #endregion

        #region Schedule SQL
        //Supprime un Schedule
        public void detruitScheduleSQL(int scheduleID, int idUser)
        {
            // Opens a connection from myConnectionString and calls the ref overload with 0 as its
            // last argument; failures are kept in error and traced.
            SqlConnection myConnection = null;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    detruitScheduleSQL(ref myConnection, scheduleID, idUser, 0);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("detruitScheduleSQL: error:" + error);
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
            TVT.AjouteDebug("detruitScheduleSQL fin");
        }
        #endregion

        #region Other SQL 
        /// <summary>
        /// Counts the rows of Companies, and only when there are at least two calls resetDatabase
        /// with myCompanyID and returns true. Example: 1 company returns false with nothing reset;
        /// 3 companies reset and return true. Any exception during the count is swallowed without
        /// setting error, and the count then holds however many rows were read before the failure.
        /// </summary>
        public bool deleteDatabaseSQL(int myCompanyID)
        {
            SqlConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            int compteur = 0;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("SELECT * FROM Companies;");
                    myCommand.Connection = myConnection;
                    // CommandBehavior.CloseConnection closes the connection when the reader
                    // closes, so the finally block usually finds it closed and only disposes it.
                    SqlDataReader myReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection);
                    while (myReader.Read())
                    {
                        compteur++;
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
                int td = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("deleteDatabase: duration of SQL: " + td.ToString() + "ms");
            }
            // resetDatabase runs after the connection has been disposed and outside the try, so
            // its exceptions reach the caller.
            if (compteur < 2)
            {
                return false;
            }

            resetDatabase(myCompanyID);
            return true;
        }

        #endregion
        #region RechercheElement SQL
        /// <summary>
        /// Fills one result column for source.id by reading a value from the table that search.type
        /// selects: 1 reads RensNum.val as int, 2 reads RensString.datas as string, 6 reads
        /// RensMemo.val as string, 3 reads RensDate.val as DateTime. Any other type returns source
        /// unchanged without a query. The same object is modified in place and returned;
        /// source.columns must be longer than colonne.
        /// </summary>
        public RechercheElementRes DoSearchCompleterSQL(ref SqlConnection myConnection, RechercheElementRes source, RechercheElementInfoT search, int colonne)
        {
            RechercheElementRes myRetour = source;
            string maQuery = "";
            switch (search.type)
            {
                case 1:
                    maQuery = "SELECT RensNum.[val] FROM RensNum WHERE (((RensNum.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensNum.[numId])=" + source.id.ToString() + "))";
                    break;
                case 2:
                    maQuery = "SELECT RensString.[datas] FROM RensString WHERE (((RensString.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensString.[numId])=" + source.id.ToString() + "))";
                    break;
                case 6:
                    maQuery = "SELECT RensMemo.[val] FROM RensMemo WHERE (((RensMemo.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensMemo.[numId])=" + source.id.ToString() + "))";
                    break;
                case 3:
                    maQuery = "SELECT RensDate.[val] FROM RensDate WHERE (((RensDate.[numeroChamp])=" + search.numeroChamp.ToString() + ") AND ((RensDate.[numId])=" + source.id.ToString() + "))";
                    break;
                default:
                    return myRetour;
            }
            SqlCommand myCommand = new SqlCommand(maQuery);
            myCommand.Connection = myConnection;
            SqlDataReader myReader = myCommand.ExecuteReader();
            // Only the first matching row is used; with no row the column slot keeps its previous
            // value, which is null for a freshly built result.
            if (myReader.Read())
            {
                RechercheElementResColumn rerc = new RechercheElementResColumn();
                rerc.id = myRetour.id;
                switch (search.type)
                {
                    case 1:
                        if (!myReader.IsDBNull(0))
                        {
                            rerc.valNum = myReader.GetInt32(0);
                        }
                        break;
                    case 2:
                    case 6:
                        if (!myReader.IsDBNull(0))
                        {
                            rerc.valString = myReader.GetString(0);
                        }
                        break;
                    case 3:
                        if (!myReader.IsDBNull(0))
                        {
                            rerc.valDate = myReader.GetDateTime(0);
                        }
                        break;
                }
                myRetour.columns[colonne] = rerc;
            }
            myReader.Close();
            myReader.Dispose();
            return myRetour;
        }
        /// <summary>
        /// Runs each non-empty query, whose column 0 must be an int ID, and combines the ID sets in
        /// list order: and intersects, or unions. When sort is nonzero, column 1 is also read as
        /// that entry's sort value. Example: A (and) gives [1,2,3], B (and) gives [2,3,4], so res
        /// is [2,3]; then C (or) gives [5,2], so res is [2,3,5]. Entries with empty text but
        /// nonzero sort and type are filled afterwards per result ID via DoSearchCompleterSQL.
        /// </summary>
        public List<RechercheElementRes> DoSearchSQL(List<RechercheElementInfoT> myQueryL)
        {
            List<int> res = null;
            RechercheElementRes myRetour = new RechercheElementRes();
            Dictionary<int, RechercheElementRes> dicoRetour = new Dictionary<int, RechercheElementRes>();
            List<RechercheElementRes> listDico = null;
            SqlConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();
                    {
                        // A null myQueryL makes this Count throw inside the try, so the method
                        // reports it through error and returns null.
                        for (int ii = 0; ii < myQueryL.Count; ii++)
                        {
                            if (myQueryL[ii].myQuery != "")
                            {
                                SqlCommand myCommand = new SqlCommand(myQueryL[ii].myQuery);
                                myCommand.Connection = myConnection;
                                SqlDataReader myReader = myCommand.ExecuteReader();
                                List<int> res1 = new List<int>();
                                while (myReader.Read())
                                {
                                    bool hasResult = false;
                                    int idSite = 0;
                                    if (!myReader.IsDBNull(0))
                                    {
                                        idSite = myReader.GetInt32(0);
                                        res1.Add(idSite);
                                        hasResult = true;
                                    }
                                    // Rows whose column 0 is NULL are skipped entirely, both for
                                    // the ID set and for the sort value.
                                    if (hasResult)
                                    {
                                        // Recupere promo resultat
                                        if (myQueryL[ii].sort != 0)
                                        {
                                            // The type picks how column 1 is read, with the same
                                            // codes as DoSearchCompleterSQL: 1 int, 2 and 6
                                            // string, 3 DateTime; other types leave the column
                                            // value empty.
                                            int ty = myQueryL[ii].type;
                                            RechercheElementResColumn rerc = new RechercheElementResColumn();
                                            rerc.id = idSite;
                                            switch (ty)
                                            {
                                                case 1:
                                                    if (!myReader.IsDBNull(1))
                                                    {
                                                        rerc.valNum = myReader.GetInt32(1);
                                                    }
                                                    break;
                                                case 2:
                                                case 6:
                                                    if (!myReader.IsDBNull(1))
                                                    {
                                                        rerc.valString = myReader.GetString(1);
                                                    }
                                                    break;
                                                case 3:
                                                    if (!myReader.IsDBNull(1))
                                                    {
                                                        rerc.valDate = myReader.GetDateTime(1);
                                                    }
                                                    break;
                                            }
                                            // One RechercheElementRes per ID collects the sort
                                            // values from all queries, each stored at the index of
                                            // its query.
                                            if (dicoRetour.ContainsKey(idSite))
                                            {
                                                dicoRetour[idSite].columns[ii] = rerc;
                                            }
                                            else
                                            {
                                                RechercheElementRes rer = new RechercheElementRes();
                                                // The column array has one slot per query, so index
                                                // ii is always in range and unfilled slots stay
                                                // null.
                                                rer.columns = new RechercheElementResColumn[myQueryL.Count];
                                                rer.id = idSite;
                                                rer.columns[ii] = rerc;
                                                dicoRetour.Add(idSite, rer);
                                            }
                                        }
                                    }
                                }
                                myReader.Close();
                                myReader.Dispose();
                                // The reader is closed above before the next query runs, since
                                // this connection allows only one open reader at a time.
                                if (myQueryL[ii].andOr == RechercheElementInfoT.andOrT.and)
                                {
                                    if (res1.Count == 0)
                                    {
                                        // An and query with no hits empties the whole result: res
                                        // becomes null and the loop stops, so later queries,
                                        // including or ones, are not run.
                                        res = null;
                                        break;
                                    }
                                    else
                                    {
                                        // When nothing has filled res yet, the first query with
                                        // hits seeds it, whether it is an and or an or query.
                                        if (res == null)
                                        {
                                            res = new List<int>();
                                            res.AddRange(res1);
                                        }
                                        else
                                        {
                                            // Keeps only the IDs present in both lists, in res's
                                            // existing order; Contains scans res1 for each
                                            // element.
                                            res.RemoveAll(delegate (Int32 elem)
                                            {
                                                return !res1.Contains(elem);
                                            });
                                        }
                                    }
                                }
                                else
                                {
                                    // An or query with no hits leaves res unchanged.
                                    if (res1.Count != 0)
                                    {
                                        if (res == null)
                                        {
                                            res = new List<int>();
                                            res.AddRange(res1);
                                        }
                                        else
                                        {
                                            // Appends the IDs of res1 that res does not hold yet,
                                            // so earlier IDs keep their positions and new ones
                                            // follow in res1 order.
                                            foreach (int id in res1.FindAll(delegate (Int32 elem) { return !res.Contains(elem); }))
                                            {
                                                res.Add(id);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (res != null)
                    {
                        if (res.Count > 0)
                        {
                            // Results follow the order of res; IDs that gathered no sort value get
                            // an entry with empty columns.
                            listDico = new List<RechercheElementRes>();
                            for (int ll = 0; ll < res.Count; ll++)
                            {
                                if (dicoRetour.ContainsKey(res[ll]))
                                {
                                    listDico.Add(dicoRetour[res[ll]]);
                                }
                                else
                                {
                                    RechercheElementRes rer = new RechercheElementRes();
                                    rer.columns = new RechercheElementResColumn[myQueryL.Count];
                                    rer.id = res[ll];
                                    listDico.Add(rer);
                                }
                            }
                            // the operations that need to be done in the DB
                            for (int ii = 0; ii < myQueryL.Count; ii++)
                            {
                                // Column-only entries carry no query of their own; each one's
                                // values are fetched one ID at a time on the same connection.
                                if ((myQueryL[ii].myQuery == "") && (myQueryL[ii].sort != 0) && (myQueryL[ii].type != 0))
                                {
                                    for (int jj = 0; jj < listDico.Count; jj++)
                                    {
                                        // DoSearchCompleterSQL returns the same object it was
                                        // given, so this assignment keeps the list entry while its
                                        // column ii is filled.
                                        listDico[jj] = DoSearchCompleterSQL(ref myConnection, listDico[jj], myQueryL[ii], ii);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug("DoSearchCE: error:" + error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + td.ToString() + "ms");
            }
            // Null when an and query had no hits, when no query gave any ID, or when an error
            // happened before the list was built; an error during the column fill returns the list
            // partly filled.
            return listDico;
        }

        /// <summary>
        /// Runs the given query text unchanged and returns column 0 of each row as an int, in
        /// reader order, skipping NULLs. Null is returned for a null or empty query, for a query
        /// with no non-NULL ID, and on failure after the message is kept in error.
        /// </summary>
        public List<int> DoSearchQuerySQL(string myQuery)
        {
            List<int> myRetour = null;
            if ((myQuery == null) || (myQuery == ""))
            {
                return null;
            }
            SqlConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionStringRead);
                if (myConnection != null)
                {
                    myConnection.Open();

                    SqlCommand myCommand = new SqlCommand(myQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    while (myReader.Read())
                    {
                        int idSite = 0;
                        if (!myReader.IsDBNull(0))
                        {
                            idSite = myReader.GetInt32(0);
                            // The list is created only at the first ID, so an empty result is null
                            // rather than an empty list.
                            if (myRetour == null)
                            {
                                myRetour = new List<int>();
                            }
                            myRetour.Add(idSite);
                        }
                    }
                    myReader.Close();
                    myReader.Dispose();
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                TVT.AjouteDebug(error);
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
                int td = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("DoSearch: duration of SQL:" + td.ToString() + "ms");
            }
            return myRetour;
        }
        #endregion

        #region JOBS
        /// <summary>
        /// Queues one job of typeJob 1 for numID unless an unfinished one (doneJob 0) already
        /// exists for it. The new row stores mustVLC in v2, dirPictures in v3, the current time as
        /// creationDate, filename in s1 and serverFileName in s2.
        /// </summary>
        public void createNewJobSQL(int numID, string filename, int mustVLC, string serverFileName, int dirPictures)
        {
            SqlConnection myConnection = null;
            int t0 = Environment.TickCount & Int32.MaxValue;
            try
            {
                myConnection = new SqlConnection(myConnectionString);
                if (myConnection != null)
                {
                    myConnection.Open();
                    string maQuery = "";
                    SqlCommand myCommand;
                    bool doit = true;
                    // SI le job allready exist =>
                    maQuery = "SELECT jobs.[numID] FROM jobs WHERE ( ((jobs.[typeJob])=1) AND ((jobs.[doneJob])=0) AND ((jobs.[numID])=" + numID.ToString() + ") );";
                    TVT.AjouteDebug("createNewJob myQuery: " + maQuery);
                    myCommand = new SqlCommand(maQuery);
                    myCommand.Connection = myConnection;
                    SqlDataReader myReader = myCommand.ExecuteReader();
                    if (myReader.Read())
                    {
                        TVT.AjouteDebug("createNewJob: Job is allready there for this ID!");
                        doit = false;
                    }
                    myReader.Close();
                    myReader.Dispose();
                    TVT.AjouteDebug("createNewJob doit: " + doit.ToString());
                    if (doit)
                    {
                        maQuery = "INSERT INTO jobs([typeJob],[doneJob],[numID],[v2],[v3],[creationDate],[s1],[s2]) VALUES (";
                        maQuery = maQuery + "'1',";
                        maQuery = maQuery + "'0',";
                        maQuery = maQuery + "'" + numID.ToString() + "',";
                        maQuery = maQuery + "'" + mustVLC.ToString() + "',";
                        maQuery = maQuery + "'" + dirPictures.ToString() + "',";
                        maQuery = maQuery + "@maDate,";
                        maQuery = maQuery + "@s1,";
                        maQuery = maQuery + "@s2);";
                        TVT.AjouteDebug(maQuery);
                        myCommand = new SqlCommand(maQuery);
                        myCommand.Parameters.Add("@maDate", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                        myCommand.Parameters.Add("@s1", System.Data.SqlDbType.NVarChar, 255).Value = filename;
                        // A null or empty server file name is stored as an empty string.
                        if ((serverFileName == null) || (serverFileName == ""))
                        {
                            myCommand.Parameters.Add("@s2", System.Data.SqlDbType.NVarChar, 255).Value = "";
                        }
                        else
                        {
                            myCommand.Parameters.Add("@s2", System.Data.SqlDbType.NVarChar, 255).Value = serverFileName;
                        }
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only traced here; unlike the other methods, error is not set.
                TVT.AjouteDebug("createNewJob error:" + e.Message);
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
            // Timing covers the check and the insert together and is traced only when
            // TVT.traceDuration is set.
            if (TVT.traceDuration)
            {
                int td = (Environment.TickCount & Int32.MaxValue) - t0;
                TVT.AjouteDebug("createNewJob: duration of SQL: " + td.ToString() + "ms");
            }
        }
        #endregion


    }
}
